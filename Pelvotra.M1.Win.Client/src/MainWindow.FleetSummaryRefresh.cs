/*
 * Computes the fleet report summaries for the summary tabs, on a background thread, behind a modal
 * progress dialog. The refresh click handler picks a summary by the name of the selected tab and
 * starts a BackgroundWorker whose DoWork fills a shared result field. It then blocks in ShowDialog
 * on genProgressDialog, which the matching RunWorkerCompleted handler closes. Each worker method
 * builds its own WCF LocationReportServiceClient, queries every checked asset or device over the
 * dtStartFilterSummary to dtEndFilterSummary range, and closes the client in a finally block. Idle
 * and speeding data is fetched in pages of 1000 until an empty page comes back. Grid bindings and
 * button states are changed through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Reports Summary

        #region events

        /// <summary>
        /// Dispatches the refresh to one of eight summaries. Every branch follows the same
        /// sequence: create a progress dialog, wire DoWork and RunWorkerCompleted, start the
        /// worker, then show the dialog modally.
        /// </summary>
        private void h_btnRefreshSummaryData_Click(object sender, RoutedEventArgs e)
        {
            // The tab's Name picks the summary to compute. A tab whose name matches none of the
            // branches makes the click do nothing.
            TabItem currentSelectedTab = (TabItem)tmSummaryItems.SelectedItem;
            if (currentSelectedTab.Name == "tbSummaryTrip")
            {
                // The dialog is stored in the shared genProgressDialog field. The DoWork code
                // updates its description through that field, and the completed handler closes it
                // through the same field.
                genProgressDialog = new GeneralProgress();
                genProgressDialog.IsInderminate = true;
                BackgroundWorker workerFleetSummary = new BackgroundWorker();
                workerFleetSummary.DoWork += new DoWorkEventHandler(h_workerFleetSummary_DoWork);
                workerFleetSummary.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_workerFleetSummary_RunWorkerCompleted);
                // The worker is started before ShowDialog. BackgroundWorker posts
                // RunWorkerCompleted back to this UI thread, and this click handler is still
                // running, so the completion can only be processed inside the dialog's message
                // loop. The Close therefore always happens after the dialog is shown, and it makes
                // ShowDialog return.
                workerFleetSummary.RunWorkerAsync();
                // Setting the owner and centering it only affects placement. The dialog is modal
                // over this window until the worker finishes.
                genProgressDialog.Owner = this;
                genProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                genProgressDialog.ShowDialog();
            }
            else if (currentSelectedTab.Name == "tbSummaryIdleTime")
            {
                genProgressDialog = new GeneralProgress();
                genProgressDialog.IsInderminate = true;
                BackgroundWorker workerIdleTimeSummary = new BackgroundWorker();
                workerIdleTimeSummary.DoWork += new DoWorkEventHandler(h_workerIdleTimeSummary_DoWork);
                workerIdleTimeSummary.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_workerIdleTimeSummary_RunWorkerCompleted);
                workerIdleTimeSummary.RunWorkerAsync();
                genProgressDialog.Owner = this;
                genProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                genProgressDialog.ShowDialog();
            }
            else if (currentSelectedTab.Name == "tbSummaryOverSpeeding")
            {
                genProgressDialog = new GeneralProgress();
                genProgressDialog.IsInderminate = true;
                BackgroundWorker workerOverSpeedingSummary = new BackgroundWorker();
                workerOverSpeedingSummary.DoWork += new DoWorkEventHandler(h_workerOverSpeedingSummary_DoWork);
                workerOverSpeedingSummary.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_workerOverSpeedingSummary_RunWorkerCompleted);
                workerOverSpeedingSummary.RunWorkerAsync();
                genProgressDialog.Owner = this;
                genProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                genProgressDialog.ShowDialog();
            }
            else if (currentSelectedTab.Name == "tbSummaryTripReport")
            {
                genProgressDialog = new GeneralProgress();
                genProgressDialog.IsInderminate = true;
                BackgroundWorker workerTripReportSummary = new BackgroundWorker();
                workerTripReportSummary.DoWork += new DoWorkEventHandler(h_workerTripReportSummary_DoWork);
                workerTripReportSummary.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_workerTripReportSummary_RunWorkerCompleted);
                workerTripReportSummary.RunWorkerAsync();
                genProgressDialog.Owner = this;
                genProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                genProgressDialog.ShowDialog();
            }
            else if (currentSelectedTab.Name == "tbSummaryParkedReports")
            {
                genProgressDialog = new GeneralProgress();
                genProgressDialog.IsInderminate = true;
                BackgroundWorker workerParkedSummary = new BackgroundWorker();
                workerParkedSummary.DoWork += new DoWorkEventHandler(h_workerParkedSummary_DoWork);
                workerParkedSummary.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_workerParkedSpeedingSummary_RunWorkerCompleted);
                workerParkedSummary.RunWorkerAsync();
                genProgressDialog.Owner = this;
                genProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                genProgressDialog.ShowDialog();
            }
            else if (currentSelectedTab.Name == "tbSummaryOdometer")
            {
                genProgressDialog = new GeneralProgress();
                genProgressDialog.IsInderminate = true;
                BackgroundWorker workerOdometerSummary = new BackgroundWorker();
                workerOdometerSummary.DoWork += new DoWorkEventHandler(h_workerOdometerSummary_DoWork);
                workerOdometerSummary.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_workerOdometerSummary_RunWorkerCompleted);
                workerOdometerSummary.RunWorkerAsync();
                genProgressDialog.Owner = this;
                genProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                genProgressDialog.ShowDialog();
            }
            else if (currentSelectedTab.Name == "tbSummaryAnalogFuel")
            {
                genProgressDialog = new GeneralProgress();
                genProgressDialog.IsInderminate = true;
                BackgroundWorker workerAnalogFuelSummary = new BackgroundWorker();
                workerAnalogFuelSummary.DoWork += new DoWorkEventHandler(h_workerAnalogFuelSummary_DoWork);
                workerAnalogFuelSummary.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_workerAnalogFuelSummary_RunWorkerCompleted);
                workerAnalogFuelSummary.RunWorkerAsync();
                genProgressDialog.Owner = this;
                genProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                genProgressDialog.ShowDialog();
            }
            else if (currentSelectedTab.Name == "tbSummaryAnalogMonthlyFuel")
            {
                genProgressDialog = new GeneralProgress();
                genProgressDialog.IsInderminate = true;
                BackgroundWorker workerAnalogMonthlyFuelSummary = new BackgroundWorker();
                workerAnalogMonthlyFuelSummary.DoWork += new DoWorkEventHandler(h_workerAnalogMonthlyFuelSummary_DoWork);
                workerAnalogMonthlyFuelSummary.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_workerAnalogMonthlyFuelSummary_RunWorkerCompleted);
                workerAnalogMonthlyFuelSummary.RunWorkerAsync();
                genProgressDialog.Owner = this;
                genProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                genProgressDialog.ShowDialog();
            }
        }
        #endregion

        /// <summary>
        /// Runs on the UI thread once the trip summary worker ends. The dialog is closed first so
        /// that an error message box is not stacked on the progress dialog.
        /// </summary>
        private void h_workerFleetSummary_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (genProgressDialog != null)
                genProgressDialog.Close();
            // Any exception that escapes GetTripSummaryDataForDisplay arrives here as e.Error. It
            // is logged with its stack trace and shown, and the chart is not rebound, so the
            // previous chart stays on screen.
            if (e.Error != null)
            {
                objMainLogging.Error("Error while computing trip: " + e.Error.Message + " " + e.Error.StackTrace);
                MessageBox.Show(e.Error.Message);
                return;
            }
            // Binds the chart from objCurrentNoTripAssetValueChartDisplay, which the worker fully
            // rebuilt before this handler could run.
            BindChartNoTrips();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions thrown by the called method are captured by
        /// BackgroundWorker and reach the completed handler as e.Error.
        /// </summary>
        private void h_workerFleetSummary_DoWork(object sender, DoWorkEventArgs e)
        {
            GetTripSummaryDataForDisplay();
        }

        /// <summary>
        /// Get trip summary for displaying in gui.
        /// if pelvotra devices tab is not selected, loop through the checked assets and get their location reports
        /// otherwise loop through the checked assigned and unassigned devices and get their location reports
        /// </summary>
        private void GetTripSummaryDataForDisplay()
        {
            // The binding uses MTOM encoding, the system proxy and UTF-8. Both size quotas are
            // raised to int.MaxValue so that large report arrays are not rejected by the default
            // 65536-byte limit.
            EndpointAddress objEndPardAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            BasicHttpBinding myhttpWsBinding = new BasicHttpBinding();
            myhttpWsBinding.MessageEncoding = WSMessageEncoding.Mtom;
            myhttpWsBinding.UseDefaultWebProxy = true;
            myhttpWsBinding.TextEncoding = System.Text.Encoding.UTF8;
            myhttpWsBinding.MaxBufferSize = int.MaxValue;
            myhttpWsBinding.MaxReceivedMessageSize = int.MaxValue;
            // A new client is created on every call and is released in the finally block, whether
            // the loop completes or throws.
            LocationReportServiceClient myTMLocationReportClient = new LocationReportServiceClient(myhttpWsBinding, objEndPardAddress);

            // A single variable is reused for each item's report array. It is reassigned before
            // every use.
            LocationReport[] tmSportM1LocationReport = null;
            try
            {

            // Replaces the previous results with an empty list. Items whose query fails are
            // missing from the chart rather than kept from an earlier refresh.
            objCurrentNoTripAssetValueChartDisplay = new List<AssetValueChartDisplay>();

            // When the Pelvotra devices tab is not selected, checked businesses are summarised by
            // asset ID. Otherwise the checked assigned devices are summarised first, then the
            // checked unassigned ones, each by device ID.
            if (!bIsTabPelvotraSelected)
            {

                var assignedBusinessList = bussDisplayList.Where(bst => bst.IsChecked);
                foreach (BusinessDisplayObject iAssignedDisplayObject in assignedBusinessList)
                {
                    AssetValueChartDisplay newAssetValueChart = new AssetValueChartDisplay();
                    newAssetValueChart.Name = iAssignedDisplayObject.DisplayString;
                    newAssetValueChart.AssetID = iAssignedDisplayObject.AssetCore.ID;

                    // Fetches every location report of the asset in the date range in one unpaged
                    // call, with filter None and an empty string argument.
                    tmSportM1LocationReport = myTMLocationReportClient.GetLocationReportAssetInBetweenDatesAndOtherFilterNoPaging(iAssignedDisplayObject.AssetCore.ID, dtStartFilterSummary,dtEndFilterSummary, (int)GlobalLibrary.LocationReportFilter.None,
                        string.Empty);
                    newAssetValueChart.Trips = tmSportM1LocationReport;

                    // NoTrip is the count of returned reports converted to double. For example, 37
                    // reports give NoTrip 37.0.
                    newAssetValueChart.NoTrip = (double)tmSportM1LocationReport.Count();

                    // A fuel rate is only set for vehicle assets that have VehicleCore. A null
                    // FuelRate gives 0, and non-vehicle assets keep the object's default.
                    if (iAssignedDisplayObject.AssetCore.Type == (int)AssetType.Vehicle && iAssignedDisplayObject.VehicleCore != null)
                    {
                        if (iAssignedDisplayObject.VehicleCore.FuelRate != null)
                        {
                            newAssetValueChart.FuelConsumptionRate = iAssignedDisplayObject.VehicleCore.FuelRate.Value;
                        }
                        else
                        {
                            newAssetValueChart.FuelConsumptionRate = 0;
                        }
                    }

                    // The chart entry is passed by ref so that both helpers can set values on it
                    // before it is added. Purchased fuel is looked up by asset ID and date range,
                    // and the trip totals come from the reports just fetched.
                    GetTotalFuelPurchased(iAssignedDisplayObject.AssetCore.ID, dtStartFilterSummary, dtEndFilterSummary, ref newAssetValueChart);
                    GetTotalTripValuesForValueChart(tmSportM1LocationReport, ref newAssetValueChart);

                    // This asset loop has no per-item try block. The first failing asset ends the
                    // whole DoWork, and the completed handler then shows the error instead of
                    // binding the partial list.
                    objCurrentNoTripAssetValueChartDisplay.Add(newAssetValueChart);
                }
            }
            else
            {
                var assignedItems = devAssignedDisplayList.Where(d => d.IsChecked);
                foreach (DeviceDisplay iAssignedDisplayObject in assignedItems)
                {
                    // Progress text is pushed synchronously onto the UI thread with
                    // Dispatcher.Invoke because the dialog belongs to that thread. The value
                    // argument stays 0.
                    if (genProgressDialog != null)
                    {
                        this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), (string)FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name
                                                   , 0);
                    }
                    // A failure for one device is logged and that device is skipped. The loop
                    // continues with the next checked device.
                    try
                    {
                        AssetValueChartDisplay newAssetValueChart = new AssetValueChartDisplay();
                        newAssetValueChart.Name = iAssignedDisplayObject.Name;
                        // In the device branches AssetID holds the device's ID, not an asset ID.
                        newAssetValueChart.AssetID = iAssignedDisplayObject.DeviceCore.ID;

                        tmSportM1LocationReport = myTMLocationReportClient.GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPaging(iAssignedDisplayObject.DeviceCore.ID, dtStartFilterSummary,dtEndFilterSummary, (int)GlobalLibrary.LocationReportFilter.None, string.Empty);

                        newAssetValueChart.Trips = tmSportM1LocationReport;

                        newAssetValueChart.NoTrip = (double)tmSportM1LocationReport.Count();

                        // Purchased fuel and the fuel rate are only gathered when the device is
                        // assigned to an asset. The purchase lookup uses that asset's ID, not the
                        // device ID.
                        if (iAssignedDisplayObject.AssetCoreAssigned != null)
                        {
                            GetTotalFuelPurchased(iAssignedDisplayObject.AssetCoreAssigned.ID, dtStartFilterSummary, dtEndFilterSummary, ref newAssetValueChart);
                           
                            if (iAssignedDisplayObject.AssetCoreAssigned.Type == (int)AssetType.Vehicle)
                            {
                                // Only the first entry of Vehicles is read. If its FuelRate is
                                // null, the rate is left at the object's default, unlike the asset
                                // branch, which sets 0 explicitly.
                                if (iAssignedDisplayObject.AssetCoreAssigned.Vehicles[0].FuelRate != null)
                                {
                                    newAssetValueChart.FuelConsumptionRate = iAssignedDisplayObject.AssetCoreAssigned.Vehicles[0].FuelRate.Value;
                                }
                            }
                        }

                        GetTotalTripValuesForValueChart(tmSportM1LocationReport, ref newAssetValueChart);

                        objCurrentNoTripAssetValueChartDisplay.Add(newAssetValueChart);

                    }
                    catch (Exception ex)
                    {
                        //expect that the device is not exist anymore
                        objMainLogging.Error("Error while computing trip: " + ex.Message + " " + ex.StackTrace);
                    }

                }

                // Unassigned devices have no asset, so their entries get only the report count and
                // the trip totals, with no fuel data.
                var unassigned = devUnassignedDisplayList.Where(d => d.IsChecked);
                foreach (DeviceDisplay iAssignedDisplayObject in unassigned)
                {
                    try
                    {
                        // Here the progress update sits inside the try block, so a failure while
                        // formatting the text only skips this device.
                        if (genProgressDialog != null)
                        {
                            this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), (string)FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name
                                                       , 0);
                        }

                        AssetValueChartDisplay newAssetValueChart = new AssetValueChartDisplay();
                        newAssetValueChart.Name = iAssignedDisplayObject.Name;
                        newAssetValueChart.AssetID = iAssignedDisplayObject.DeviceCore.ID;

                        tmSportM1LocationReport = myTMLocationReportClient.GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPaging(iAssignedDisplayObject.DeviceCore.ID, dtStartFilterSummary, dtEndFilterSummary, (int)GlobalLibrary.LocationReportFilter.None, string.Empty);

                        newAssetValueChart.Trips = tmSportM1LocationReport;

                        newAssetValueChart.NoTrip = (double)tmSportM1LocationReport.Count();
                        GetTotalTripValuesForValueChart(tmSportM1LocationReport, ref newAssetValueChart);

                        objCurrentNoTripAssetValueChartDisplay.Add(newAssetValueChart);

                    }
                    catch (Exception ex)
                    {
                        //expect that the device is not exist anymore
                        objMainLogging.Error("Error while computing average trip: " + ex.Message + " " + ex.StackTrace);
                    }

                }

            }
            }
            finally
            {
                // Closes the client on both the normal path and the exception path.
                Utilities.CloseClients(myTMLocationReportClient);
            }
        }
        #endregion
        
        #region Free to choose idle summary period

        /// <summary>
        /// Builds one idle time summary per checked assigned device. For each device it pages
        /// through the relevant location reports and hands them to SummaryIdleTimeDisplay along
        /// with the idle threshold from the filter fields.
        /// </summary>
        private void GetIdleTimeSummaryDataForDisplay()
        {
            EndpointAddress objEndPardAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            BasicHttpBinding myhttpWsBinding = new BasicHttpBinding();
            myhttpWsBinding.MessageEncoding = WSMessageEncoding.Mtom;
            myhttpWsBinding.UseDefaultWebProxy = true;
            myhttpWsBinding.TextEncoding = System.Text.Encoding.UTF8;
            myhttpWsBinding.MaxBufferSize = int.MaxValue;
            myhttpWsBinding.MaxReceivedMessageSize = int.MaxValue;
            LocationReportServiceClient myTMLocationReportClient = new LocationReportServiceClient(myhttpWsBinding, objEndPardAddress);

            try
            {
            // A fresh collection is created for each run. It is assigned here on the worker thread
            // before the UI binding below is queued.
            this._idleTimeSummaries = new ObservableCollectionExt<SummaryIdleTimeDisplay>();
            int idleDays;
            // Each of the four filter strings falls back to 0 when it is empty or not an integer.
            if (!int.TryParse(idleFilterDays, out idleDays))
            {
                idleDays = 0;
            }
            int idleHours;
            if (!int.TryParse(idleFilterHours, out idleHours))
            {
                idleHours = 0;
            }
            int idleMinutes;
            if (!int.TryParse(idleFilterMinutes, out idleMinutes))
            {
                idleMinutes = 0;
            }
            int idleSeconds;
            if (!int.TryParse(idleFilterSeconds, out idleSeconds))
            {
                idleSeconds = 0;
            }
            // TimeSpan normalises overflowing parts. For example, days "1", hours "30", minutes
            // "x" and seconds "5" give 2.06:00:05.
            TimeSpan idleFilterTime = new TimeSpan(idleDays, idleHours, idleMinutes, idleSeconds);


            // BeginInvoke queues the binding at Background priority and does not wait for it. View
            // details and export are disabled until the run is over.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                    new Action(() =>
                                        {
                                            this.lvSummaryIdleTime.ItemsSource = this._idleTimeSummaries;
                                            this.btnViewDetails.IsEnabled = false;
                                            this.btnExportIdleTimeSummary.IsEnabled = false;

                                        }));

            var assignedItems = devAssignedDisplayList.Where(d => d.IsChecked);
            foreach (DeviceDisplay iAssignedDisplayObject in assignedItems)
            {
                if (genProgressDialog != null)
                {
                    this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), (string)FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name
                                               , 0);
                }


                try
                {
                    var idleReportData = new List<LocationReport>();

                    SummaryIdleTimeDisplay newIdleTimeSummary = null;
                    // Attaches the display group's core object to the device before the device is
                    // handed to the summary.
                    iAssignedDisplayObject.DeviceCore.Device_Group = iAssignedDisplayObject.Group.Device_GroupCore;
                    // Paging state: rowFrom is the offset of the next page, each page asks for up
                    // to 1000 rows, and reports are sorted by time ascending.
                    int rowFrom = 0;
                    int rowSize = 1000;
                    bool sortByDateTimeAscending = true;

                    // Mode 1 works from ignition and movement start and stop reports. Any other
                    // mode works from digital signal change and analog sensor events.
                    if (StaticFields.IdleTimeIgnitionAndMovementMode == 1)
                    {
                        // The count is used only as the denominator of the progress text and bar.
                        // It does not control the paging loop.
                        int iTotalLocationReportFiltered = myTMLocationReportClient.GetCountFilteredLocationReportDevice(iAssignedDisplayObject.DeviceCore.ID,dtStartFilterSummary,dtEndFilterSummary, new int[] {(int) LocationReportType.IgnitionOff,
                                (int) LocationReportType.IgnitionOn,
                                (int) LocationReportType.MovementEndStop,
                                (int) LocationReportType.MovementStop2,
                                (int) LocationReportType.MovementStop,
                                (int) LocationReportType.MovementStopContinue ,
                                (int) LocationReportType.MovementStopContinue2,
                                (int) LocationReportType.MovementStopContinue3,
                                (int) LocationReportType.MovementStart});

                        //set progress
                        setGeneralProgressDescription(FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name + " " + rowFrom.ToString() + "/" + iTotalLocationReportFiltered.ToString(), rowFrom, iTotalLocationReportFiltered);

                        LocationReport[] tmpLocationReports;
                        //retrieve reports
                        do
                        {
                            tmpLocationReports = null;
                            // The loop stops only on a null or empty page, not on a short one. For
                            // example, 2350 matching reports give pages of 1000, 1000 and 350,
                            // then an empty fourth call, leaving rowFrom at 2350.
                            tmpLocationReports = myTMLocationReportClient.GetFilteredLocationReportDevice(iAssignedDisplayObject.DeviceCore.ID, rowFrom, rowSize,dtStartFilterSummary,dtEndFilterSummary, 
                                      new int[] {
                                        (int)LocationReportType.IgnitionOff,
                                        (int)LocationReportType.IgnitionOn,
                                        (int)LocationReportType.MovementEndStop,
                                        (int)LocationReportType.MovementStop2,
                                        (int)LocationReportType.MovementStop,
                                        (int)LocationReportType.MovementStopContinue ,
                                        (int)LocationReportType.MovementStopContinue2,
                                        (int)LocationReportType.MovementStopContinue3,
                                        (int)LocationReportType.MovementStart
                                       }, sortByDateTimeAscending);

                            if (tmpLocationReports != null && tmpLocationReports.Count() > 0)
                            {
                                idleReportData.AddRange(tmpLocationReports);

                            }
                            // The offset advances by the number of rows actually received, so a
                            // short page is not skipped over.
                            rowFrom += (tmpLocationReports != null) ? tmpLocationReports.Count() : 0;
                            setGeneralProgressDescription(FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name + " " + rowFrom.ToString() + "/" + iTotalLocationReportFiltered.ToString(), rowFrom, iTotalLocationReportFiltered);
                        }
                        while (tmpLocationReports != null && tmpLocationReports.Count() > 0);
                        
                        // The summary is built from all collected reports, the idle threshold, and
                        // the mode matching the report types that were fetched.
                        newIdleTimeSummary = new SummaryIdleTimeDisplay(iAssignedDisplayObject.DeviceCore
                                        , idleReportData.ToList<LocationReport>()
                                        ,idleFilterTime
                                        , SummaryIdleTimeDisplayMode.IgnitionAndMovementReports);
                    }
                    else
                    {
                        // Same count and page scheme as the mode 1 branch, with only the two
                        // sensor event types.
                        int iTotalLocationReportFiltered = myTMLocationReportClient.GetCountFilteredLocationReportDevice(iAssignedDisplayObject.DeviceCore.ID, dtStartFilterSummary, dtEndFilterSummary,
                                new int[] { (int)LocationReportType.DigitalSignalChange,(int)LocationReportType.AnalogSensorEvent});

                        //set progress
                        setGeneralProgressDescription(FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name + " " + rowFrom.ToString() + "/" + iTotalLocationReportFiltered.ToString(), rowFrom, iTotalLocationReportFiltered);

                        LocationReport[] tmpLocationReports;
                        //retrieve reports
                        do
                        {
                            tmpLocationReports = null;
                            tmpLocationReports = myTMLocationReportClient.GetFilteredLocationReportDevice(iAssignedDisplayObject.DeviceCore.ID, rowFrom, rowSize, dtStartFilterSummary, dtEndFilterSummary,
                                        new int[] {
                                        (int)LocationReportType.DigitalSignalChange,
                                        (int)LocationReportType.AnalogSensorEvent
                                       }, sortByDateTimeAscending);

                            if (tmpLocationReports != null && tmpLocationReports.Count() > 0)
                            {
                                idleReportData.AddRange(tmpLocationReports);

                            }
                            rowFrom += (tmpLocationReports != null) ? tmpLocationReports.Count() : 0;
                            setGeneralProgressDescription(FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name + " " + rowFrom.ToString() + "/" + iTotalLocationReportFiltered.ToString(), rowFrom, iTotalLocationReportFiltered);
                        }
                        while (tmpLocationReports != null && tmpLocationReports.Count() > 0);


                        // Unlike the mode 1 branch, the accumulated list itself is passed here,
                        // not a copy made with ToList.
                        newIdleTimeSummary = new SummaryIdleTimeDisplay(iAssignedDisplayObject.DeviceCore
                                        , idleReportData
                                        ,idleFilterTime
                                        , SummaryIdleTimeDisplayMode.IdleReports);
                    }

                    // Only devices whose fetch and construction succeeded are added. For a failed
                    // device, its partial report list is discarded with it.
                    this._idleTimeSummaries.Add(newIdleTimeSummary);

                }
                catch (Exception ex)
                {
                    // Per-device failures are logged and swallowed, so the worker itself completes
                    // normally.
                    objMainLogging.Error("Error getting idle time summary: " + ex.Message + " " + ex.StackTrace);
                }
            }
            // Export is enabled only when at least one device produced a summary. The view details
            // button stays disabled here.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                    new Action(() =>
                                    {
                                        if(this._idleTimeSummaries.Count > 0)
                                        {
                                            this.btnExportIdleTimeSummary.IsEnabled = true;
                                        }
                                    }));
            }
            finally
            {
                Utilities.CloseClients(myTMLocationReportClient);
            }
        }

        /// <summary>
        /// Builds one speeding summary per checked assigned device, using the same paging scheme as
        /// the idle summary. The speed limit is taken from the speedingMaxSpeedKm filter when it
        /// parses.
        /// </summary>
        private void GetOverSpeedingSummaryDataForDisplay()
        {
            EndpointAddress objEndPardAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            BasicHttpBinding myhttpWsBinding = new BasicHttpBinding();
            myhttpWsBinding.MessageEncoding = WSMessageEncoding.Mtom;
            myhttpWsBinding.UseDefaultWebProxy = true;
            myhttpWsBinding.TextEncoding = System.Text.Encoding.UTF8;
            myhttpWsBinding.MaxBufferSize = int.MaxValue;
            myhttpWsBinding.MaxReceivedMessageSize = int.MaxValue;
            LocationReportServiceClient myTMLocationReportClient = new LocationReportServiceClient(myhttpWsBinding, objEndPardAddress);

            try
            {
            // A fresh collection is created for each run and bound to the over-speeding list by
            // the queued UI action below.
            this._speedingSummaries = new ObservableCollectionExt<SummarySpeedingDisplay>();


            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                    new Action(() =>
                                    {
                                        this.lvSummaryOverSpeeding.ItemsSource = this._speedingSummaries;
                                        this.btnViewSpeedingDetails.IsEnabled = false;
                                        this.btnExportOverSpeedingSummary.IsEnabled = false;

                                    }));

            //set pelvotra speed limit parameter
            try
            {
                // sl starts at the current limit, but it is only written back when
                // speedingMaxSpeedKm parses. For example, "90" sets the global limit to 90, while
                // "abc" leaves it unchanged.
                int sl = StaticFields.SpeedMovement_SpeedingLimit;
                if (int.TryParse(speedingMaxSpeedKm, out sl))
                {
                    // StaticFields is static, so the new limit stays in effect after this summary
                    // for any other code that reads it.
                    StaticFields.SpeedMovement_SpeedingLimit = sl;
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error while setting speed limit for over speeding summary: " + ex.Message + " " + ex.StackTrace);
            }
            var assignedItems = devAssignedDisplayList.Where(d => d.IsChecked);
            foreach (DeviceDisplay iAssignedDisplayObject in assignedItems)
            {
                if (genProgressDialog != null)
                {
                    // This progress update calls setGeneralProgressDescription directly rather
                    // than through Dispatcher.Invoke, with 0 for both numeric arguments.
                    this.setGeneralProgressDescription(FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name
                                               , 0,0);
                }

                try
                {
                    var speedingReports = new List<LocationReport>();
                    iAssignedDisplayObject.DeviceCore.Device_Group = iAssignedDisplayObject.Group.Device_GroupCore;
                    SummarySpeedingDisplay speedingSummary = null;
                    int rowFrom = 0;
                    int rowSize = 1000;
                    bool sortByDateTimeAscending = true;

                    // Mode 1 uses movement stop reports only. Any other mode also includes
                    // speeding start, continue and end reports and marks the summary as
                    // SpeedReports.
                    if (StaticFields.SpeedMovementMode == 1)
                    {
                        // The count is used only for the progress text and bar. Paging ends on the
                        // first null or empty page.
                        int iTotalLocationReportFiltered = myTMLocationReportClient.GetCountFilteredLocationReportDevice(iAssignedDisplayObject.DeviceCore.ID, dtStartFilterSummary, dtEndFilterSummary, new int[] {
                                                        (int) LocationReportType.MovementStop,
                                                        (int) LocationReportType.MovementStopContinue,
                                                        (int) LocationReportType.MovementStopContinue2,
                                                        (int) LocationReportType.MovementStopContinue3});

                        //set progress
                        setGeneralProgressDescription(FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name + " " + rowFrom.ToString() + "/" + iTotalLocationReportFiltered.ToString(), rowFrom, iTotalLocationReportFiltered);

                        LocationReport[] tmpLocationReports;
                        //retrieve reports
                        do
                        {
                            tmpLocationReports = null;
                            tmpLocationReports = myTMLocationReportClient.GetFilteredLocationReportDevice(iAssignedDisplayObject.DeviceCore.ID, rowFrom, rowSize, dtStartFilterSummary, dtEndFilterSummary,
                                      new int[] {  
                                                        (int)LocationReportType.MovementStop,
                                                        (int)LocationReportType.MovementStopContinue ,
                                                        (int)LocationReportType.MovementStopContinue2,
                                                        (int)LocationReportType.MovementStopContinue3
                                       }, sortByDateTimeAscending);

                            if (tmpLocationReports != null && tmpLocationReports.Count() > 0)
                            {
                                speedingReports.AddRange(tmpLocationReports);

                            }
                            // Advances the offset by the rows received. For example, 1000 then 420
                            // rows give offsets 1000 and 1420, and a further empty page ends the
                            // loop.
                            rowFrom += (tmpLocationReports != null) ? tmpLocationReports.Count() : 0;
                            setGeneralProgressDescription(FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name + " " + rowFrom.ToString() + "/" + iTotalLocationReportFiltered.ToString(), rowFrom, iTotalLocationReportFiltered);
                        }
                        while (tmpLocationReports != null && tmpLocationReports.Count() > 0);

                        // The summary receives the global limit after the optional update above.
                        speedingSummary = new SummarySpeedingDisplay(iAssignedDisplayObject.DeviceCore
                                        , speedingReports.ToList<LocationReport>()
                                        , StaticFields.SpeedMovement_SpeedingLimit
                                        , SummarySpeedingDisplayMode.MovementReports);
                    }
                    else
                    {
                        // The count is requested with the same type list as the page queries
                        // below, so the progress denominator matches what is fetched.
                        int iTotalLocationReportFiltered = myTMLocationReportClient.GetCountFilteredLocationReportDevice(iAssignedDisplayObject.DeviceCore.ID, dtStartFilterSummary, dtEndFilterSummary,
                                new int[] {
                                        (int) LocationReportType.MovementStop,
                                        (int)LocationReportType.SpeedingStart,
                                        (int)LocationReportType.SpeedingContinue,
                                        (int)LocationReportType.SpeedingEnd,
                                        (int) LocationReportType.MovementStopContinue,
                                        (int) LocationReportType.MovementStopContinue2,
                                        (int) LocationReportType.MovementStopContinue3
                                
                                });

                        //set progress
                        setGeneralProgressDescription(FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name + " " + rowFrom.ToString() + "/" + iTotalLocationReportFiltered.ToString(), rowFrom, iTotalLocationReportFiltered);

                        LocationReport[] tmpLocationReports;
                        //retrieve reports
                        do
                        {
                            tmpLocationReports = null;
                            tmpLocationReports = myTMLocationReportClient.GetFilteredLocationReportDevice(iAssignedDisplayObject.DeviceCore.ID, rowFrom, rowSize, dtStartFilterSummary, dtEndFilterSummary,
                                new int[] {
                                        (int) LocationReportType.MovementStop,
                                        (int)LocationReportType.SpeedingStart,
                                        (int)LocationReportType.SpeedingContinue,
                                        (int)LocationReportType.SpeedingEnd,
                                        (int) LocationReportType.MovementStopContinue,
                                        (int) LocationReportType.MovementStopContinue2,
                                        (int) LocationReportType.MovementStopContinue3}, sortByDateTimeAscending);

                            if (tmpLocationReports != null && tmpLocationReports.Count() > 0)
                            {
                                speedingReports.AddRange(tmpLocationReports);

                            }
                            rowFrom += (tmpLocationReports != null) ? tmpLocationReports.Count() : 0;
                            setGeneralProgressDescription(FindResource("RetrievingReports").ToString() + " Device: " + iAssignedDisplayObject.Name + " " + rowFrom.ToString() + "/" + iTotalLocationReportFiltered.ToString(), rowFrom, iTotalLocationReportFiltered);
                        }
                        while (tmpLocationReports != null && tmpLocationReports.Count() > 0);


                        // Uses the same limit as the other branch; only the mode flag and the
                        // report types differ.
                        speedingSummary = new SummarySpeedingDisplay(iAssignedDisplayObject.DeviceCore
                                        , speedingReports.ToList<LocationReport>()
                                        , StaticFields.SpeedMovement_SpeedingLimit
                                        , SummarySpeedingDisplayMode.SpeedReports);
                    }

                    this._speedingSummaries.Add(speedingSummary);

                }
                catch (Exception ex)
                {
                    // Failures are logged per device and that device is left out of the
                    // collection.
                    objMainLogging.Error("Error getting speeding summary: " + ex.Message + " " + ex.StackTrace);
                }

            }
            // Export is enabled only when at least one device produced a summary. View speeding
            // details stays disabled.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                     new Action(() =>
                                     {
                                         if(_speedingSummaries.Count > 0)
                                         {
                                             btnExportOverSpeedingSummary.IsEnabled = true;
                                         }
                                     }));
            }
            finally
            {
                Utilities.CloseClients(myTMLocationReportClient);
            }
        }
        

        /// <summary>
        /// Runs the idle summary on the worker thread.
        /// </summary>
        private void h_workerIdleTimeSummary_DoWork(object sender, DoWorkEventArgs e)
        {
            GetIdleTimeSummaryDataForDisplay();
        }

        /// <summary>
        /// This handler does not read e.Error. Per-device errors are already logged inside the
        /// worker, and closing the dialog is what returns the ShowDialog call in the click handler.
        /// </summary>
        private void h_workerIdleTimeSummary_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //close the generalprogress dialog
            if (genProgressDialog != null)
                genProgressDialog.Close();
        }

        /// <summary>
        /// Runs the speeding summary on the worker thread.
        /// </summary>
        private void h_workerOverSpeedingSummary_DoWork(object sender, DoWorkEventArgs e)
        {
            GetOverSpeedingSummaryDataForDisplay();
        }

        /// <summary>
        /// Only closes the dialog. The speeding results reach the list through the collection bound
        /// during the run.
        /// </summary>
        private void h_workerOverSpeedingSummary_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //close the generalprogress dialog
            if (genProgressDialog != null)
                genProgressDialog.Close();
        }

        /// <summary>
        /// Runs the trip report summary on the worker thread for the tbSummaryTripReport tab.
        /// </summary>
        private void h_workerTripReportSummary_DoWork(object sender, DoWorkEventArgs e)
        {
            GetTripReportSummaryDataForDisplay();
        }
        #endregion

    }
}
