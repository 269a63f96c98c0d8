/*
 * Code-behind for the search window. It builds the layout defined in the XAML and sets a new
 * GenSearchViewModel as the data context that the window's bindings read from.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data.OleDb;
using Pelvotra.M1.Business;
using System.Windows.Threading;
using Pelvotra.M1.Core;
using Microsoft.Win32;




namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for GenSearch.xaml
    /// </summary>
    public partial class GenSearch : Window
    {
        public GenSearch()
        {
            InitializeComponent();

            this.DataContext = new GenSearchViewModel();
        }
        private void h_Export_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
