/*
 * Lists one device's temperature sensor readings over a date range. The caller sets
 * SelectedDevice, StartFilter and EndFilter before showing the window, and on load each report's
 * sensors become rows paired with the report's actual time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>The temperature sensor readings (TempSensorsDisplay) of the selected device's reports in the main window's date filter.</summary>
    public partial class TempSensorReading : Window
    {
        public TempSensorReading()
        {
            InitializeComponent();
        }

        public DeviceDisplay SelectedDevice { get; set; }

        public DateTime StartFilter { get; set; }

        public DateTime EndFilter { get; set; }

        private void h_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a device the window stays empty and keeps its plain title.
            if (SelectedDevice == null)
            {
                return;
            }
            Title = SelectedDevice.DeviceCore.Name + " - " + Title;
            try
            {
                List<KeyValuePair<DateTime, TempSensor>> readings = new List<KeyValuePair<DateTime, TempSensor>>();
                foreach (LocationReport rep in AnalogDataReading.GetDeviceReports(SelectedDevice.DeviceCore.ID, StartFilter, EndFilter))
                {
                    // Reports lacking sensor data or an actual time are skipped, since every row
                    // needs a time.
                    if (rep.TempSensorsDisplay == null || !rep.DateTime_Actual.HasValue)
                    {
                        continue;
                    }
                    foreach (TempSensor sensor in rep.TempSensorsDisplay)
                    {
                        // One row per sensor, so a report carrying three sensors yields three rows
                        // with the same time.
                        readings.Add(new KeyValuePair<DateTime, TempSensor>(rep.DateTime_Actual.Value, sensor));
                    }
                }
                lvReadings.ItemsSource = readings;
            }
            catch (Exception exc)
            {
                // A failed query is logged and shown, and the list stays unfilled.
                TMClientSettings.Logger.Error("Error on TempSensorReading: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }

        private void h_btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
