using System.Windows;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The readings behind one line of the analog fuel summary: the raw analog readings (volts) in Raw mode,
    /// otherwise the fuel levels under the device's calibration.
    /// </summary>
    public partial class DeviceAnalogDetails : Window
    {
        public DeviceAnalogDetails(SummaryAnalogFuelDisplay summary, DeviceAnalogDetailsMode mode)
        {
            InitializeComponent();
            lvDetails.ItemsSource = mode == DeviceAnalogDetailsMode.Raw ? summary.AnalogReadings : summary.VerifiedFuelReadings;
        }

        private void h_btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
