/*
 * Lists WPF's named colours, read by reflection, in a drop-down; SelectedColor reads the choice,
 * falling back to black, or selects a colour, adding an entry when no item has it.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>A drop-down of the named colours (ColorViewModel items); SelectedColor is the chosen one.</summary>
    public class TMColorpicker : ComboBox
    {
        public TMColorpicker()
        {
            ItemsSource = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => new ColorViewModel { Name = p.Name, Color = (Color)p.GetValue(null, null) }).ToList();
            DisplayMemberPath = "Name";
            SelectedIndex = 0;
        }

        public Color SelectedColor
        {
            get { return SelectedItem != null ? ((ColorViewModel)SelectedItem).Color : Colors.Black; }
            set
            {
                // The cast holds only because the constructor fills ItemsSource with a List; where
                // two names share a colour value, the first in the list is chosen.
                SelectedItem = ((System.Collections.Generic.List<ColorViewModel>)ItemsSource).FirstOrDefault(c => c.Color == value);
                if (SelectedItem == null)
                {
                    var custom = new ColorViewModel { Name = value.ToString(), Color = value };
                    ((System.Collections.Generic.List<ColorViewModel>)ItemsSource).Add(custom);
                    // A plain List raises no change notice, so the view is refreshed before the
                    // new entry is selected.
                    Items.Refresh();
                    SelectedItem = custom;
                }
            }
        }
    }
}
