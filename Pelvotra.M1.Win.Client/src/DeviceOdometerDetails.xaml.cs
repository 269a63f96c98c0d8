using System.Data;
using System.Windows;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>The odometer report rows of one device, as the report service returned them for the odometer summary.</summary>
    public partial class DeviceOdometerDetails : Window
    {
        public DeviceOdometerDetails(Device device, DataTable odometerReports)
        {
            InitializeComponent();
            if (odometerReports != null)
            {
                dgDetails.ItemsSource = odometerReports.DefaultView;
            }
        }

        private void h_btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
