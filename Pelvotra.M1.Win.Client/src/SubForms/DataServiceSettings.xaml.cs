/*
 * Settings window that only loads its XAML-defined components and has no code-behind logic of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client.SubForms
{
    /// <summary>
    /// Interaction logic for DataServiceSettings.xaml
    /// </summary>
    public partial class DataServiceSettings : Window
    {
        public DataServiceSettings()
        {
            InitializeComponent();
        }

    }
}
