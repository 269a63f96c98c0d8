/*
 * Drives the summary reports area of the main window. Switching summary tabs changes which filter
 * panel is shown. Selecting a row in a summary list enables that list's View Details and Export
 * buttons, and a double-click or View Details click opens a modal details window for the selected
 * row. Filter text boxes copy their raw or parsed values into window fields that other report code
 * reads later. getBatchReportsForDevice pages a device's location reports from the report service
 * and reports progress as it goes. The analog fuel handlers check calibration before showing
 * details, route Excel exports through a save dialog, and recompute fuel summaries when analog
 * settings change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Timers;
using WPF.MDI;
using System.ServiceModel;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region FilterChangeControl
        /// <summary>
        /// Every summary control is first reset to its default state, and then only the panel for
        /// the chosen tab is revealed, so switching tabs never leaves an earlier tab's panel
        /// visible. Tab names are compared as literal strings and must match the names set on the
        /// TabItems.
        /// </summary>
        private void h_tmSummaryItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tab = (TabControl)sender;
            TabItem selectedTab = (TabItem)tab.SelectedItem;

            stckIdleTimeControl.Visibility = System.Windows.Visibility.Hidden;
            stckSpeedingControl.Visibility = System.Windows.Visibility.Hidden;
            stckTripDetails.Visibility = System.Windows.Visibility.Hidden;
            sliderChartSize.Visibility = System.Windows.Visibility.Hidden;
            btnExportTripSummary.Visibility = System.Windows.Visibility.Hidden;
            stckParkedReportControl.Visibility = System.Windows.Visibility.Hidden;
            stckParkedReportControl.Visibility = System.Windows.Visibility.Hidden;
            txtChartSize.Visibility = System.Windows.Visibility.Hidden;
            stckOdometerControl.Visibility = System.Windows.Visibility.Hidden;
            stckAnalogFuelControl.Visibility = System.Windows.Visibility.Hidden;
            stckAnalogMonthlyFuelControl.Visibility = System.Windows.Visibility.Hidden;
            // The date pickers, range label and refresh button position are restored here because
            // the monthly fuel tab changes them. Without this reset they would stay hidden, and
            // the button would stay moved, after leaving that tab.
            dtStartSummaryData.Visibility = System.Windows.Visibility.Visible;
            dtEndSummaryData.Visibility = System.Windows.Visibility.Visible;
            lblSelectedDateRangeSummary.Visibility = System.Windows.Visibility.Visible;
            btnRefreshSummaryData.Margin = new Thickness(262, 13.6, 0, 0);

            if (selectedTab.Name == "tbSummaryIdleTime")
            {
                stckIdleTimeControl.Visibility = System.Windows.Visibility.Visible;
            }
            else if (selectedTab.Name == "tbSummaryOverSpeeding")
            {
                stckSpeedingControl.Visibility = System.Windows.Visibility.Visible;
            }
            else if (selectedTab.Name == "tbSummaryTripReport")
            {
                stckTripDetails.Visibility = System.Windows.Visibility.Visible;
            }
            else if (selectedTab.Name == "tbSummaryParkedReports")
            {
                stckParkedReportControl.Visibility = System.Windows.Visibility.Visible;
            }
            else if (selectedTab.Name == "tbSummaryOdometer")
            {
                stckOdometerControl.Visibility = System.Windows.Visibility.Visible;
            }
            else if (selectedTab.Name == "tbSummaryAnalogFuel")
            {
                stckAnalogFuelControl.Visibility = System.Windows.Visibility.Visible;
            }
            else if (selectedTab.Name == "tbSummaryAnalogMonthlyFuel")
            {
                // The monthly tab is filtered by analogMonthlyYearFilter instead of a date range,
                // so the date controls are hidden and the refresh button's left margin drops from
                // 262 to 0.
                dtStartSummaryData.Visibility = System.Windows.Visibility.Hidden;
                dtEndSummaryData.Visibility = System.Windows.Visibility.Hidden;
                lblSelectedDateRangeSummary.Visibility = System.Windows.Visibility.Hidden;
                btnRefreshSummaryData.Margin = new Thickness(0, 13.6, 0, 0);
                stckAnalogMonthlyFuelControl.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Any tab whose name matches none of the cases above gets the chart size slider,
                // its text and the trip summary export button.
                sliderChartSize.Visibility = System.Windows.Visibility.Visible;
                btnExportTripSummary.Visibility = System.Windows.Visibility.Visible;
                txtChartSize.Visibility = System.Windows.Visibility.Visible;
            }
        }
        #endregion

        #region eventHandlers
        #region mouseDoubleClick
        #region idletime
        /// <summary>
        /// The double-click and the View Details button both call
        /// viewDetailsOfSelectedIdleTimeItem, so both open the same window.
        /// </summary>
        private void lvSummaryIdleTime_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewDetailsOfSelectedIdleTimeItem();
        }
        #endregion
        #region tripReport
        private void lvSummaryTripReport_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewDetailsOfSelectedTripReportItem();
        }
        #endregion
        #endregion
        #region buttonClickDetails
        #region idletime

        /// <summary>
        /// Event handler for Idle Time View Details button.
        /// Invokes the view details for selected Idle time item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewDetails_Click(object sender, RoutedEventArgs e)
        {
            viewDetailsOfSelectedIdleTimeItem();
        }
        /// <summary>
        /// view details of selected Idle time item
        /// </summary>
        private void viewDetailsOfSelectedIdleTimeItem()
        {
            // ItemsSource is cast to the concrete collection type, so the list must be bound to an
            // ObservableCollectionExt<SummaryIdleTimeDisplay> or the cast throws. SelectedIndex is
            // -1 when no row is selected, and then nothing opens.
            ObservableCollectionExt<SummaryIdleTimeDisplay> lstIdleTimes = (ObservableCollectionExt<SummaryIdleTimeDisplay>)lvSummaryIdleTime.ItemsSource;
            int selectedIndex = lvSummaryIdleTime.SelectedIndex;
            if (selectedIndex >= 0)
            {
                SummaryIdleTimeDisplay selectedItem = lstIdleTimes[selectedIndex];
                List<LocationReportIdleDetails> selectedShownLocationReports = selectedItem.LocationReportIdleDetailsCore.Where((LocationReportIdleDetails rep) => rep.StartReportCore != null).ToList<LocationReportIdleDetails>(); //filter out the LocationReportIdleDetails that are currently shown in the grid

                // ShowDialog blocks until the details window closes, and Owner = this ties that
                // window to the main window. The title is the device name followed by a fixed
                // report suffix.
                DeviceIdleTimeDetails tmp = new DeviceIdleTimeDetails(selectedItem.DeviceCore, selectedShownLocationReports) { Owner = this, Title = selectedItem.DeviceCore.Name + " Idle Time Report" };
                tmp.ShowDialog();
            }

        }

        /// <summary>
        /// The four idle filter fields keep the text exactly as typed and do not parse it here. An
        /// empty or non-numeric entry is stored unchanged, and handling it is left to the code that
        /// reads these fields.
        /// </summary>
        private void txtIdleFilterDays_TextChanged(object sender, TextChangedEventArgs e)
        {
            idleFilterDays = ((TextBox)sender).Text;
        }

        private void txtIdleFilterHours_TextChanged(object sender, TextChangedEventArgs e)
        {
            idleFilterHours = ((TextBox)sender).Text;
        }

        private void txtIdleFilterMinutes_TextChanged(object sender, TextChangedEventArgs e)
        {
            idleFilterMinutes = ((TextBox)sender).Text;
        }

        private void txtIdleFilterSeconds_TextChanged(object sender, TextChangedEventArgs e)
        {
            idleFilterSeconds = ((TextBox)sender).Text;
        }

        /// <summary>
        /// This handler only ever enables the button. When the selection clears (SelectedIndex -1),
        /// the button keeps whatever state it had.
        /// </summary>
        private void h_lvSummaryIdleTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ObservableCollectionExt<SummaryIdleTimeDisplay> lstIdleTimes = (ObservableCollectionExt<SummaryIdleTimeDisplay>)lvSummaryIdleTime.ItemsSource;
            int selectedIndex = lvSummaryIdleTime.SelectedIndex;
            if (selectedIndex >= 0)
            {
                btnViewDetails.IsEnabled = true;
            }
        }
        #endregion idletime
        #region selectionChanged
        /// <summary>
        /// The speed limit is kept as text, like the idle filters, and is not parsed until it is
        /// used.
        /// </summary>
        private void txtSpeedingMaxSpeed_TextChanged(object sender, TextChangedEventArgs e)
        {
            speedingMaxSpeedKm = ((TextBox)sender).Text;
        }

        /// <summary>
        /// Each SelectionChanged handler from here on follows the same pattern: a selected row
        /// (index 0 or more) enables that tab's View Details and Export buttons, and clearing the
        /// selection changes nothing.
        /// </summary>
        private void h_lvSummarySpeeding_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ObservableCollectionExt<SummarySpeedingDisplay> lstOverspeedings = (ObservableCollectionExt<SummarySpeedingDisplay>)lvSummaryOverSpeeding.ItemsSource;
            int selectedIndex = lvSummaryOverSpeeding.SelectedIndex;
            if (selectedIndex >= 0)
            {
                btnViewSpeedingDetails.IsEnabled = true;
                btnExportOverSpeedingSummary.IsEnabled = true;
            }
        }

        private void h_lvSummaryTrip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ObservableCollectionExt<SummaryTripDisplay> lstTripReports = (ObservableCollectionExt<SummaryTripDisplay>)lvSummaryTripReport.ItemsSource;
            int selectedIndex = lvSummaryTripReport.SelectedIndex;
            if (selectedIndex >= 0)
            {
                btnViewTripDetails.IsEnabled = true;
                btnExportTripMonitoringSummary.IsEnabled = true;
            }
        }

        private void h_lvSummaryParkedReports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ObservableCollectionExt<SummaryParkedReportDisplay> lstParkedReports = (ObservableCollectionExt<SummaryParkedReportDisplay>)lvSummaryParkedReports.ItemsSource;
            int selectedIndex = lvSummaryParkedReports.SelectedIndex;
            if (selectedIndex >= 0)
            {
                btnViewParkedReportDetails.IsEnabled = true;
                btnExportParkedMonitoringSummary.IsEnabled = true;
            }
        }

        private void h_lvSummaryOdometer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ObservableCollectionExt<SummaryOdometerReportDisplay> lstReports = (ObservableCollectionExt<SummaryOdometerReportDisplay>)lvSummaryOdometer.ItemsSource;
            int selectedIndex = lvSummaryOdometer.SelectedIndex;
            if (selectedIndex >= 0)
            {
                btnViewOdometerReportDetails.IsEnabled = true;
                btnExportOdometerSummary.IsEnabled = true;
            }
        }

        private void h_lvSummaryAnalogFuel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ObservableCollectionExt<SummaryAnalogFuelDisplay> lstReports = (ObservableCollectionExt<SummaryAnalogFuelDisplay>)lvSummaryAnalogFuel.ItemsSource;
            int selectedIndex = lvSummaryAnalogFuel.SelectedIndex;
            if (selectedIndex >= 0)
            {
                btnViewAnalogFuelDetails.IsEnabled = true;
                btnExportAnalogFuelSummary.IsEnabled = true;
            }
        }

        /// <summary>
        /// The monthly list holds the same SummaryAnalogFuelDisplay type as the daily analog list,
        /// but it is a separate control with its own pair of buttons.
        /// </summary>
        private void h_lvSummaryAnalogMonthlyFuel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ObservableCollectionExt<SummaryAnalogFuelDisplay> lstReports = (ObservableCollectionExt<SummaryAnalogFuelDisplay>)lvSummaryAnalogMonthlyFuel.ItemsSource;
            int selectedIndex = lvSummaryAnalogMonthlyFuel.SelectedIndex;
            if (selectedIndex >= 0)
            {
                btnViewAnalogMonthlyFuelDetails.IsEnabled = true;
                btnExportAnalogMonthlyFuelSummary.IsEnabled = true;
            }
        }
        #endregion
        #region speedingSummary
        private void btnViewSpeedingDetails_Click(object sender, RoutedEventArgs e)
        {
            viewDetailsOfSelectedSpeedingItem();
        }
        private void lvSummaryOverSpeeding_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewDetailsOfSelectedSpeedingItem();
        }
        private void viewDetailsOfSelectedSpeedingItem()
        {
            // This follows the same flow as the idle time view: ItemsSource is cast, SelectedIndex
            // is checked, and a modal DeviceSpeedingDetails window opens with the device and its
            // filtered speeding entries.
            ObservableCollectionExt<SummarySpeedingDisplay> lstOverspeedings = (ObservableCollectionExt<SummarySpeedingDisplay>)lvSummaryOverSpeeding.ItemsSource;
            int selectedIndex = lvSummaryOverSpeeding.SelectedIndex;

            if (selectedIndex >= 0)
            {
                SummarySpeedingDisplay selectedItem = lstOverspeedings[selectedIndex];
                List<LocationReportSpeedingDetails> selectedShownLocationReports = selectedItem.LocationReportSpeedingDetails.Where((LocationReportSpeedingDetails rep) => rep.StartReportCore != null).ToList<LocationReportSpeedingDetails>(); //filter out the LocationReportSpeedingDetails that are currently shown in the grid

                DeviceSpeedingDetails tmp = new DeviceSpeedingDetails(selectedItem.DeviceCore, selectedShownLocationReports) { Owner = this, Title = selectedItem.DeviceCore.Name + " Over Speeding Report" };
                tmp.ShowDialog();
            }
        }

        #endregion
        #region triReport
        /// <summary>
        /// Event handler for Trip Report View Details button.
        /// Invokes the view details for selected trip report item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewTripDetails_Click(object sender, RoutedEventArgs e)
        {
            viewDetailsOfSelectedTripReportItem();
        }
        /// <summary>
        /// view details of selected trip report item
        /// </summary>
        private void viewDetailsOfSelectedTripReportItem()
        {
            ObservableCollectionExt<SummaryTripDisplay> lstTripReports = (ObservableCollectionExt<SummaryTripDisplay>)lvSummaryTripReport.ItemsSource;
            int selectedIndex = lvSummaryTripReport.SelectedIndex;
            if (selectedIndex >= 0)
            {
                SummaryTripDisplay selectedItem = lstTripReports[selectedIndex];
                // Unlike the idle, speeding and parked views, trip entries are kept when
                // LocationReportCore is non-null rather than when StartReportCore is.
                List<LocationReportTripDetails> selectedShownLocationReports = selectedItem.LocationReportTripDetails.Where((LocationReportTripDetails rep) => rep.LocationReportCore != null).ToList<LocationReportTripDetails>(); //filter out the LocationReportTripDetails that are currently shown in the grid

                DeviceTripReportDetails tmp = new DeviceTripReportDetails(selectedItem.DeviceCore, selectedShownLocationReports) { Owner = this, Title = selectedItem.DeviceCore.Name + " Trip Report" };
                tmp.ShowDialog();
            }

        }
        #endregion
        #region parkedReport
        private void btnViewParkedReportDetails_Click(object sender, RoutedEventArgs e)
        {
            viewDetailsOfSelectedParkedReportItem();
        }
        private void lvSummaryParkedReports_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewDetailsOfSelectedParkedReportItem();
        }

        /// <summary>
        /// view details of selected parked report item
        /// </summary>
        private void viewDetailsOfSelectedParkedReportItem()
        {
            ObservableCollectionExt<SummaryParkedReportDisplay> lstParkedReports = (ObservableCollectionExt<SummaryParkedReportDisplay>)lvSummaryParkedReports.ItemsSource;
            int selectedIndex = lvSummaryParkedReports.SelectedIndex;
            if (selectedIndex >= 0)
            {
                SummaryParkedReportDisplay selectedItem = lstParkedReports[selectedIndex];
                List<LocationReportParkedDetails> selectedShownLocationReports = selectedItem.LocationReportParkedDetails.Where((LocationReportParkedDetails rep) => rep.StartReportCore != null).ToList<LocationReportParkedDetails>(); //filter out the LocationReportParkedDetails that are currently shown in the grid

                DeviceParkedDetails tmp = new DeviceParkedDetails(selectedItem.DeviceCore, selectedShownLocationReports) { Owner = this, Title = selectedItem.DeviceCore.Name + " Parked Report" };
                tmp.ShowDialog();
            }

        }
        #endregion
        #endregion buttonClickDetails
        /// <summary>
        /// Retrieve all LocationReports for specified device in batches
        /// </summary>
        /// <param name="nDeviceID">selected device</param>
        /// <param name="reportTypes">reportTypes</param>
        /// <param name="dtXStart">start date</param>
        /// <param name="dtXEnd">end date</param>
        /// <returns>List of LocationReports</returns>
        private List<Pelvotra.M1.Core.LocationReport> getBatchReportsForDevice(int nDeviceID,
                                                            List<Pelvotra.M1.Core.EReportType> reportTypes,
                                                            DateTime dtXStart,
                                                            DateTime dtXEnd)
        {
            //retrieve reports for specified devices in batch
            List<Pelvotra.M1.Core.LocationReport> queriedReports = new List<Pelvotra.M1.Core.LocationReport>();
            Pelvotra.M1.Core.LocationReport[] currLocationReports;
            // Holds the percentage passed to the progress dialog, in the range 0 to 100.
            int progress = 0;
            
            #region get location reports

            //set service to use
            EndpointAddress endpointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            // One-day send and receive timeouts, MTOM encoding and int.MaxValue buffer and message
            // limits let a single batch call run long and return a large report array without the
            // binding rejecting it.
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.ReceiveTimeout = new TimeSpan(1, 0, 0, 0);
            binding.SendTimeout = new TimeSpan(1, 0, 0, 0);
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = System.Text.Encoding.UTF8;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = 2147483647L;

            // All three clients share one binding and endpoint, and the finally block closes them
            // together, so they are released even when a service call throws.
            DeviceServiceClient deviceWSC = null;
            DeviceGroupServiceClient deviceGroupWSC = null;
            LocationReportServiceClient locReportWSC = null;

            deviceWSC = new DeviceServiceClient(binding, endpointAddress);
            deviceGroupWSC = new DeviceGroupServiceClient(binding, endpointAddress);
            locReportWSC = new LocationReportServiceClient(binding, endpointAddress);
            try
            {

            int batchCount = StaticFields.ExportMaxRetrieveCount;
            int totalRetrieved = 0;

            // The total is fetched once, before any batch. It bounds the loop and is the
            // denominator of the progress percentage. If it is 0, the loop body never runs and an
            // empty list is returned, so the division below never sees zero.
            int count = locReportWSC.GetTotalRecordsLocationReportsAsset(nDeviceID, dtXStart, dtXEnd);
            // Dispatcher.Invoke runs the progress update on the window's UI thread, which lets
            // this method be called from a worker thread. Updates are skipped while
            // genProgressDialog is null.
            if (genProgressDialog != null)
                this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), (string)this.FindResource("RetrievingReports").ToString(), 0);
            //retrieving reports, eventlog has problem which is eventlog returns 0 after fetching 500 records
            while (totalRetrieved < count)
            {
                // A full batch of ExportMaxRetrieveCount is requested unless exactly one record is
                // left; then the request is for count - totalRetrieved, which is 1. Example with
                // count 1201 and a batch size of 500: offsets 0, 500 and 1000 each ask for 500,
                // and the loop stops once totalRetrieved reaches 1201 or more.
                if (totalRetrieved + 1 < count)
                    batchCount = StaticFields.ExportMaxRetrieveCount;
                else
                    batchCount = count - totalRetrieved;
                // totalRetrieved serves as the skip offset, so each call continues where the
                // previous batch stopped.
                currLocationReports = locReportWSC.GetLocationReportDevice(nDeviceID, 
                    totalRetrieved, 
                    batchCount, 
                    dtXStart, 
                    dtXEnd, 
                    true);
                // An empty batch sets totalRetrieved to count so the loop ends, even when the
                // service returns fewer records than its reported total.
                if (currLocationReports.Count() == 0) //meaning no more reports left
                    totalRetrieved = count;
                else
                    totalRetrieved += currLocationReports.Count();
                // This is the integer percentage fetched so far. For 500 of 1201 it is
                // (int)(0.4163 * 100) = 41.
                progress = (int)(((double)totalRetrieved / (double)count) * 100);
                if (genProgressDialog != null)
                    this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), (string)this.FindResource("RetrievingReports").ToString() + " " + totalRetrieved.ToString() + "/" + count.ToString(), progress);
                // Reports are appended in the order they are received, batch after batch.
                foreach (Pelvotra.M1.Core.LocationReport temp in currLocationReports)
                {
                    queriedReports.Add(temp);
                }
            }
            }
            finally
            {
                Utilities.CloseClients(deviceWSC, deviceGroupWSC, locReportWSC);
            }
            #endregion
            return queriedReports;
        }

        #region OdometerReport
        private void btnViewOdometerReportDetails_Click(object sender, RoutedEventArgs e)
        {
            viewDetailsOfSelectedOdometerReportItem();
        }
        private void lvSummaryOdometer_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewDetailsOfSelectedOdometerReportItem();
        }
        #endregion
        #region AnalogFuel
        private void lvSummaryAnalogFuel_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewDetailsOfSelectedAnalogFuelItem();
        }
        private void btnViewAnalogFuelDetails_Click(object sender, RoutedEventArgs e)
        {
            viewDetailsOfSelectedAnalogFuelItem();
        }

        #region MonthlyAnalog
        private void lvSummaryAnalogMonthlyFuel_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            viewDetailsOfSelectedMonthlyAnalogFuelItem();
        }
        private void btnViewAnalogMonthlyFuelDetails_Click(object sender, RoutedEventArgs e)
        {
            viewDetailsOfSelectedMonthlyAnalogFuelItem();
        }
        #endregion
        #endregion

        private void viewDetailsOfSelectedAnalogFuelItem()
        {
            ObservableCollectionExt<SummaryAnalogFuelDisplay> lstReports = (ObservableCollectionExt<SummaryAnalogFuelDisplay>)lvSummaryAnalogFuel.ItemsSource;
            int selectedIndex = lvSummaryAnalogFuel.SelectedIndex;

            if (selectedIndex >= 0)
            {
                SummaryAnalogFuelDisplay selectedItem = lstReports[selectedIndex];
                // In Raw display mode both calibration checks below are skipped and the details
                // window opens regardless.
                bool isInRawMode = analogDetailsDisplayMode == (int)DeviceAnalogDetailsMode.Raw;
                // Voltage is checked before range, so a device missing both shows only the voltage
                // message. Either case opens the calibration window for that device and returns
                // without showing details.
                if (selectedItem.IsMinMaxVoltageSet == false && !isInRawMode)
                {
                    MessageBox.Show("Analog min/max voltage not set.");
                    showAnalogFuelCalibration(selectedItem.DeviceCore);
                    return;
                }
                else if (selectedItem.IsMinMaxRangeSet == false && !isInRawMode)
                {
                    MessageBox.Show("Analog min/max range not set.");
                    showAnalogFuelCalibration(selectedItem.DeviceCore);
                    return;
                }
                // The display mode currently chosen in cboFilterOdometerSummary is passed on as a
                // DeviceAnalogDetailsMode together with the whole summary row.
                DeviceAnalogDetails tmp = new DeviceAnalogDetails(selectedItem, (DeviceAnalogDetailsMode)analogDetailsDisplayMode) { Owner = this, Title = selectedItem.DeviceCore.Name + " Fuel Consumption Report" };
                tmp.ShowDialog();
            }
        }

        /// <summary>
        /// This uses the Windows Forms SaveFileDialog with a single .xlsx filter. The export runs
        /// only when the user confirms with OK; cancelling does nothing.
        /// </summary>
        private void h_btnExportAnalogFuelSummary_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "Excel 2007/2010 (*.xlsx)|*.xlsx";
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string exportLocation = saveFileDialog.FileName;
                ExportAnalogFuelSummary(exportLocation);
            }
        }
        private void viewDetailsOfSelectedOdometerReportItem()
        {
            ObservableCollectionExt<SummaryOdometerReportDisplay> lstReports = (ObservableCollectionExt<SummaryOdometerReportDisplay>)lvSummaryOdometer.ItemsSource;
            int selectedIndex = lvSummaryOdometer.SelectedIndex;

            if (selectedIndex >= 0)
            {
                SummaryOdometerReportDisplay selectedItem = lstReports[selectedIndex];
                // The odometer view passes the row's OdometerReports as they are, with no
                // filtering step like the location-report views have.
                DeviceOdometerDetails tmp = new DeviceOdometerDetails(selectedItem.DeviceCore, selectedItem.OdometerReports) { Owner = this, Title = selectedItem.DeviceCore.Name + " Odometer Report" };
                tmp.ShowDialog();
            }
        }

        private void viewDetailsOfSelectedMonthlyAnalogFuelItem()
        {
            ObservableCollectionExt<SummaryAnalogFuelDisplay> lstReports = (ObservableCollectionExt<SummaryAnalogFuelDisplay>)lvSummaryAnalogMonthlyFuel.ItemsSource;
            int selectedIndex = lvSummaryAnalogMonthlyFuel.SelectedIndex;
            // The year is copied when the window opens, so later edits of the year box do not
            // change an already open window.
            int year = analogMonthlyYearFilter;
            if (selectedIndex >= 0)
            {
                SummaryAnalogFuelDisplay selectedItem = lstReports[selectedIndex];
                DeviceAnalogMonthlyDetails tmp = new DeviceAnalogMonthlyDetails(selectedItem, year) { Owner = this, Title = selectedItem.DeviceCore.Name + " Monthly Fuel Consumption" };
                tmp.ShowDialog();
            }
        }

        private void h_btnExportAnalogMonthlyFuelSummary_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "Excel 2007/2010 (*.xlsx)|*.xlsx";
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string exportLocation = saveFileDialog.FileName;
                ExportAnalogMonthlyFuelSummary(exportLocation);
            }
        }

        private void txtAnalogMonthlyYearFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TryParse sets year to 0 on failure, so the current year is assigned again
            // afterwards. For example, "20a4" or an empty box yields DateTime.Now.Year.
            int year = DateTime.Now.Year;
            if (int.TryParse(txtAnalogMonthlyYearFilter.Text, out year) == false)
            {
                year = DateTime.Now.Year;
            }
            analogMonthlyYearFilter = year;
        }
        private void txtFuelCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a parseable value updates _fuelCost; text such as "1.2x" leaves the previous
            // cost in place. Parsing follows the current culture's number format.
            double val;
            if (double.TryParse(txtFuelCost.Text, out val))
            {
                _fuelCost = val;
            }
        }

        private void txtFuelCostUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
            _fuelCostUnit = txtFuelCostUnit.Text;
        }

        /// <summary>
        /// The settings window is shown modeless with Show, so the main window stays usable.
        /// AnalogSettingsUpdated runs each time the window raises OnSettingsUpdated.
        /// </summary>
        private void h_btnShowAnalogSummarySettings_Click(object sender, RoutedEventArgs e)
        {
            AnalogSummarySettings settings = new AnalogSummarySettings();
            settings.Owner = this;
            settings.OnSettingsUpdated += AnalogSettingsUpdated;
            settings.Show();
        }
        void AnalogSettingsUpdated(object sender, RoutedEventArgs e)
        {
            //this handler deals with any changes the AnalogSummarySettings dialog may have applied to the device summaries.  If any devices 
            //are affected, it recomputes the verified readings and recomputes the average monthly consumption.
            Pelvotra.M1.Core.Device deviceToUpdate = null;
            // A DeviceAnalogFuelSetupDialog sender names a single device. Any other sender leaves
            // deviceToUpdate null, which makes every summary below be recomputed.
            if (sender is DeviceAnalogFuelSetupDialog)
            {
                DeviceAnalogFuelSetupDialog dlg = (DeviceAnalogFuelSetupDialog)sender;
                deviceToUpdate = dlg.DeviceToUpdate;
            }
            if (_analogFuelSummaries != null)
            {
                //if there is a specific device, just update that one device's summary display
                if (deviceToUpdate != null)
                {
                    // This takes the first summary whose DeviceCore == deviceToUpdate. When none
                    // matches, nothing is recomputed for this list.
                    SummaryAnalogFuelDisplay item = _analogFuelSummaries.Cast<SummaryAnalogFuelDisplay>().Where(s => s.DeviceCore == deviceToUpdate).ToList<SummaryAnalogFuelDisplay>().FirstOrDefault();
                    if (item != null)
                        item.RecomputeVerifiedFuelReadings();
                }
                //otherwise update all device summaries
                else
                {
                    foreach (SummaryAnalogFuelDisplay analogFuel in _analogFuelSummaries)
                    {
                        analogFuel.RecomputeVerifiedFuelReadings();
                    }
                }
            }

            if (_analogMonthlyFuelSummaries != null)
            {
                // The average always divides the yearly total by 12 months, regardless of how many
                // months have data.
                int month = 12;
                //if there is a specific device, just update that one device's summary display
                if (deviceToUpdate != null)
                {
                    SummaryAnalogFuelDisplay item = _analogMonthlyFuelSummaries.Cast<SummaryAnalogFuelDisplay>().Where(s => s.DeviceCore == deviceToUpdate).ToList<SummaryAnalogFuelDisplay>().FirstOrDefault();
                    if (item != null)
                    {
                        item.RecomputeVerifiedFuelReadings();
                        // RecomputeVerifiedFuelReadings runs before the total is computed. The
                        // total is rounded to two decimals before the average is taken from it: a
                        // total of 1234.567 becomes 1234.57, and 1234.57 / 12 rounds to 102.88.
                        item.TotalMonthlyFuelConsumption = Math.Round(DeviceAnalogMonthlyDetails.GetTotalFuelConsumedMonthly(item, analogMonthlyYearFilter),2);
                        item.AverageMonthlyFuelConsumption = Math.Round(item.TotalMonthlyFuelConsumption / month, 2);
                    }
                }
                //otherwise update all device summaries
                else
                {
                    foreach (SummaryAnalogFuelDisplay analogFuel in _analogMonthlyFuelSummaries)
                    {
                        analogFuel.RecomputeVerifiedFuelReadings();
                        analogFuel.TotalMonthlyFuelConsumption = Math.Round(DeviceAnalogMonthlyDetails.GetTotalFuelConsumedMonthly(analogFuel, analogMonthlyYearFilter),2);
                        analogFuel.AverageMonthlyFuelConsumption = Math.Round(analogFuel.TotalMonthlyFuelConsumption / month, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the unit box from _fuelCostUnit when the box loads. The TextChanged this raises
        /// stores the same value back into the field.
        /// </summary>
        public void h_txtFuelCostunit_Loaded(object sender, EventArgs e)
        {
            txtFuelCostUnit.Text = _fuelCostUnit;
        }
        #endregion

        /// <summary>
        /// Returns DeviceSettingsv2 only when _controlCenterVersion is 2. Any other value,
        /// including 0, gives DeviceSettings, and callers work through IDeviceSettings either way.
        /// </summary>
        private IDeviceSettings getDeviceSettingsWindow()
        {
            if (_controlCenterVersion == 2)
            {
                return new DeviceSettingsv2();
            }
            return new DeviceSettings();
        }
    }
}
