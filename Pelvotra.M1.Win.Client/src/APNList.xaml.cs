using System.Windows;
using System.Windows.Controls;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for APNList.xaml
    /// </summary>
    public partial class APNList : Window
    {
        public APNList()
        {
            InitializeComponent();
        }
    }
}
