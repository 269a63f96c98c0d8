using System.Windows;

namespace Pelvotra.M1.Win.Client
{
    public partial class TMTreeAlertedAsset
    {
        /// <summary>
        /// Public entry that runs the same routing as the Send button (as TMTreePelvotra.trigger_btnSend_Click).
        /// </summary>
        public void trigger_btnSend_Click(object sender, RoutedEventArgs e)
        {
            h_btnSend_Click(sender, e);
        }
    }
}
