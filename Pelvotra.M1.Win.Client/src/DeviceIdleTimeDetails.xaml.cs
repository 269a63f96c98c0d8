using System.Collections.Generic;
using System.Windows;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>The idle periods of one device that the idle time summary counted.</summary>
    public partial class DeviceIdleTimeDetails : Window
    {
        public DeviceIdleTimeDetails(Device device, List<LocationReportIdleDetails> idleDetails)
        {
            InitializeComponent();
            lvDetails.ItemsSource = idleDetails;
        }

        private void h_btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
