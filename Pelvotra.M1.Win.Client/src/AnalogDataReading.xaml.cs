/*
 * Shows one device's analog readings between StartFilter and EndFilter as time and value pairs. On
 * load it pulls every location report of the device through GetDeviceReports and takes the first
 * MainReport of each. SummaryAnalogFuelDisplay.GetAnalogDataFromIdleInfoDetails then parses that
 * report's Info_Details. A report becomes a row only when it yields both a reading and an actual
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The analog readings of the selected device in the main window's date filter: the readings its reports
    /// carry in Info_Details, read from the core service (GetLocationReportDevice).
    /// </summary>
    public partial class AnalogDataReading : Window
    {
        public AnalogDataReading()
        {
            InitializeComponent();
        }

        public DeviceDisplay SelectedDevice { get; set; }

        public DateTime StartFilter { get; set; }

        public DateTime EndFilter { get; set; }

        private void h_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The caller must set SelectedDevice before showing the window; without it the list
            // stays empty and the title is unchanged.
            if (SelectedDevice == null)
            {
                return;
            }
            Title = SelectedDevice.DeviceCore.Name + " - " + Title;
            try
            {
                List<KeyValuePair<DateTime, double>> readings = new List<KeyValuePair<DateTime, double>>();
                // Rows keep the order in which the service returns the reports; nothing here sorts
                // them.
                foreach (LocationReport rep in GetDeviceReports(SelectedDevice.DeviceCore.ID, StartFilter, EndFilter))
                {
                    MainReport mainRep = rep.MainReports != null ? rep.MainReports.FirstOrDefault() : null;
                    double? analog = mainRep != null ? SummaryAnalogFuelDisplay.GetAnalogDataFromIdleInfoDetails(mainRep.Info_Details) : null;
                    if (analog.HasValue && rep.DateTime_Actual.HasValue)
                    {
                        readings.Add(new KeyValuePair<DateTime, double>(rep.DateTime_Actual.Value, analog.Value));
                    }
                }
                lvReadings.ItemsSource = readings;
            }
            catch (Exception exc)
            {
                TMClientSettings.Logger.Error("Error on AnalogDataReading: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>All reports of a device between two times, page by page.</summary>
        internal static List<LocationReport> GetDeviceReports(int nDeviceID, DateTime dtStart, DateTime dtEnd)
        {
            BasicHttpBinding binding = Utilities.CreateMtomBinding(int.MaxValue);
            LocationReportServiceClient client = new LocationReportServiceClient(binding, new EndpointAddress(StaticFields.ServiceCoreHostAddress));

            List<LocationReport> reports = new List<LocationReport>();
            // The count is asked once, then pages of 500 are read from offset 0. For example, a
            // count of 1200 gives requests at 0, 500 and 1000, and the last returns up to 200
            // reports.
            int nCount = client.GetTotalRecordsLocationReportsDevice(nDeviceID, dtStart, dtEnd);
            const int nPage = 500;
            for (int nCursor = 0; nCursor < nCount; nCursor += nPage)
            {
                LocationReport[] page = client.GetLocationReportDevice(nDeviceID, nCursor, nPage, dtStart, dtEnd, false);
                // A null or empty page ends the loop early, so the result may hold fewer than
                // nCount reports.
                if (page == null || page.Length == 0)
                {
                    break;
                }
                reports.AddRange(page);
            }
            return reports;
        }

        private void h_btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
