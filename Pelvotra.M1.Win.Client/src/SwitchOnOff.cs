using System.Windows.Controls.Primitives;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>An on/off switch: a toggle button, on or off (never undetermined), whose Checked/Unchecked the screens handle.</summary>
    public class SwitchOnOff : ToggleButton
    {
        public SwitchOnOff()
        {
            base.IsChecked = false;
            Content = "OFF";
            Checked += (s, e) => Content = "ON";
            Unchecked += (s, e) => Content = "OFF";
        }

        public new bool IsChecked
        {
            get { return base.IsChecked == true; }
            set { base.IsChecked = value; }
        }
    }
}
