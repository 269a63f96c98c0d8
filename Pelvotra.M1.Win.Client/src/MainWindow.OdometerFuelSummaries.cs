/*
 * Builds the per-device summary grids for trips, parked time, odometer, analog fuel and monthly
 * analog fuel, and also handles report-list refreshes, group edit and delete, map zoom and
 * mouse-leave events, and importing. Each summary loader is run by a background worker's DoWork
 * handler; the matching RunWorkerCompleted handler closes genProgressDialog. A loader replaces its
 * observable collection and queues the list-view binding on the dispatcher. It then builds one row
 * per checked device in devAssignedDisplayList, logging and skipping any device that throws. Last,
 * it queues enabling the export button if any row was added. Trip and parked loaders page location
 * reports from the core service over the shared dtStartFilterSummary to dtEndFilterSummary range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Policy;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using GMap.NET.MapProviders;
using System.ComponentModel;
using IO = System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using NLog;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Newtonsoft.Json;
using Pelvotra.M1.Core;
using TMBusiness=Pelvotra.M1.Win.Client.MelraVex;
using TMCore=Pelvotra.M1.Win.Client.MiveRio;
using TMReport = Pelvotra.M1.Win.Client.TMReportService;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Win.Client.TMReportService;
using System.Windows.Markup;
using System.Timers;
using WPF.MDI;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Contains the trip reports for a given date range and specified devices or asset/personnel/other
        /// for display in the trip summary report
        /// </summary>
        private void GetTripReportSummaryDataForDisplay() {

            // The binding uses MTOM with UTF-8 and raises the buffer and message limits to
            // int.MaxValue, so a 1000-report page is not rejected for size. One client serves
            // every checked device and is closed only after the loop.
            EndpointAddress coreEndpointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            BasicHttpBinding coreBasicHttpBinding = new BasicHttpBinding() {
                MessageEncoding = WSMessageEncoding.Mtom,
                UseDefaultWebProxy = true,
                TextEncoding = System.Text.Encoding.UTF8,
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = 2147483647,
            };
            LocationReportServiceClient coreLocationReportServiceClient = new LocationReportServiceClient(coreBasicHttpBinding,coreEndpointAddress);

            // A new collection is made on every run, so rows from an earlier run are dropped once
            // the list view is rebound to it.
            _tripSummaries = new ObservableCollectionExt<SummaryTripDisplay>();

            //Do it on the UI thread
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                  System.Windows.Threading.DispatcherPriority.Background,
                                  new Action(() => {
                                      // Controls belong to the UI thread, so this work is queued
                                      // with BeginInvoke at Background priority. The worker does
                                      // not wait for it, so rows may already be in the collection
                                      // when the binding happens. Details and export stay disabled
                                      // while the new results load.
                                      lvSummaryTripReport.ItemsSource = _tripSummaries;
                                      btnViewTripDetails.IsEnabled = false;
                                      btnExportTripMonitoringSummary.IsEnabled = false;
                                  }));

            // Where is lazy and is evaluated as the loop enumerates. Only devices whose IsChecked
            // equals true are kept, so a device that is not checked gets no row.
            IEnumerable<DeviceDisplay> checkedDevices = devAssignedDisplayList.Where(d => d.IsChecked == true);

            foreach (DeviceDisplay device in checkedDevices)
            {

                if (genProgressDialog != null)
                {
                    // The progress text resets to the device name alone with a zero position and
                    // total before that device's count is known.
                    this.setGeneralProgressDescription(this.FindResource("RetrievingReports").ToString() + " Device: " + device.Name, 0, 0);
                }

                try
                {
                    List<LocationReport> lrReports = new List<LocationReport>();

                    // This assigns the group's core object onto the device's core object in place.
                    // The change stays on the DeviceDisplay after this method returns.
                    device.DeviceCore.Device_Group = device.Group.Device_GroupCore;
                    SummaryTripDisplay temp = null;

                    //Set-up paging
                    int pagingCursor = 0;
                    // Each service call asks for at most 1000 reports, starting at pagingCursor.
                    int pagingLimit = 1000;

                    // This local is always true, so info reports are excluded here. It is separate
                    // from the bExcludeInfoReports field that the checkbox handlers set.
                    bool bExcludeInfoReports = true;

                    // The count is used only for the "cursor/count" progress text. The paging loop
                    // does not stop on it; it stops on an empty page.
                    int count = coreLocationReportServiceClient.GetCountFilteredLocationReportDevice(device.DeviceCore.ID, dtStartFilterSummary, dtEndFilterSummary, new int[] { (int)LocationReportType.Trip });

                    this.setGeneralProgressDescription(this.FindResource("RetrievingReports").ToString() + " Device: " + device.Name + " " + pagingCursor.ToString() + "/" + count.ToString(), pagingCursor, count);

                    LocationReport[] locReports = null;
                    // The loop pages until the service returns null or an empty array. For
                    // example, 2350 matching trips come back as pages of 1000, 1000 and 350. A
                    // fourth call returns nothing, which ends the loop with the cursor at 2350.
                    do
                    {
                        locReports = coreLocationReportServiceClient.GetFilteredLocationReportDevice(device.DeviceCore.ID, pagingCursor, pagingLimit, dtStartFilterSummary, dtEndFilterSummary, new int[] { (int)LocationReportType.Trip }, bExcludeInfoReports);

                        if (locReports != null && locReports.Count() > 0)
                        {
                            lrReports.AddRange(locReports);
                        }

                        // The cursor moves by the number of rows actually returned, not by
                        // pagingLimit. After a short final page it points just past the last
                        // report.
                        pagingCursor += (locReports != null) ? locReports.Count() : 0;

                        this.setGeneralProgressDescription(this.FindResource("RetrievingReports").ToString() + " Device: " + device.Name + " " + pagingCursor.ToString() + "/" + count.ToString(), pagingCursor, count);

                    } while (locReports != null && locReports.Count() > 0);

                    // The summary row is built from every page collected for this device, and is
                    // added only if all service calls succeeded.
                    temp = new SummaryTripDisplay(device.DeviceCore, lrReports.ToList());
                    _tripSummaries.Add(temp);
                }
                catch (Exception exc)
                {
                    // An exception from the count call, a page call or the summary constructor
                    // skips this device. Reports already fetched for it are discarded, and the
                    // loop moves on to the next device.
                    objMainLogging.Error("Error getting trip summary: " + exc.Message + " " + exc.StackTrace);
                }
            }
            // The client is closed once, after every checked device has been processed.
            Utilities.CloseClients(coreLocationReportServiceClient);

            //Do it on the UI thread
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                  System.Windows.Threading.DispatcherPriority.Background,
                                  new Action(() => {
                                      // Export is enabled only when at least one device produced a
                                      // row. The check runs on the dispatcher after the queued
                                      // binding, because both calls share the same priority.
                                      if (_tripSummaries.Count > 0) {
                                          btnExportTripMonitoringSummary.IsEnabled = true;
                                      }
                                  }));
        }

        /// <summary>
        /// The dialog is closed only if one exists. The summary rows were already added during the
        /// work.
        /// </summary>
        private void h_workerTripReportSummary_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

            if (genProgressDialog != null)
            {
                genProgressDialog.Close();
            }
        }

        /// <summary>
        /// Runs on the worker thread. The loader below touches controls only through the
        /// dispatcher.
        /// </summary>
        private void h_workerParkedSummary_DoWork(object sender, DoWorkEventArgs e) {
            GetParkedSummaryDataForDisplay();
        }

        /// <summary>
        /// Closes the shared progress dialog if one exists.
        /// </summary>
        private void h_workerParkedSpeedingSummary_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

            if (genProgressDialog != null)
            {
                genProgressDialog.Close();
            }

        }

        /// <summary>
        /// Contains the parked reports for a given date range and for specified devices or for asset/personnel/other
        /// for display in the parked report
        /// </summary>
        private void GetParkedSummaryDataForDisplay() {

            // The same core binding settings as the trip loader. The client is closed after all
            // devices.
            EndpointAddress coreEndpointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            BasicHttpBinding coreBasicHttpBinding = new BasicHttpBinding() {
                MessageEncoding = WSMessageEncoding.Mtom,
                UseDefaultWebProxy = true,
                TextEncoding = System.Text.Encoding.UTF8,
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = 2147483647,
            };
            LocationReportServiceClient coreLocationReportServiceClient = new LocationReportServiceClient(coreBasicHttpBinding, coreEndpointAddress);

            // A fresh collection is made, and the list view is rebound to it on the dispatcher.
            _parkedSummaries = new ObservableCollectionExt<SummaryParkedReportDisplay>();

            //Do it on the UI thread
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                  System.Windows.Threading.DispatcherPriority.Background,
                                  new Action(() => {
                                      lvSummaryParkedReports.ItemsSource = _parkedSummaries;
                                      btnViewParkedReportDetails.IsEnabled = false;
                                      btnExportParkedMonitoringSummary.IsEnabled = false;
                                  }));

            IEnumerable<DeviceDisplay> checkedDevices = devAssignedDisplayList.Where(d => d.IsChecked == true);

            foreach (DeviceDisplay device in checkedDevices)
            {

                if (genProgressDialog != null)
                {
                    this.setGeneralProgressDescription(this.FindResource("RetrievingReports").ToString() + " Device: " + device.Name, 0, 0);
                }

                try
                {
                    List<LocationReport> lrReports = new List<LocationReport>();

                    device.DeviceCore.Device_Group = device.Group.Device_GroupCore;

                    SummaryParkedReportDisplay temp = null;

                    //Set-up paging
                    int pagingCursor = 0;
                    int pagingLimit = 1000;

                    bool bExcludeInfoReports = true;

                    // The count covers three parked report types together. The page query below
                    // passes the same three types, so the progress total and the pages describe
                    // the same set of reports.
                    int count = coreLocationReportServiceClient.GetCountFilteredLocationReportDevice(device.DeviceCore.ID, dtStartFilterSummary, dtEndFilterSummary, new int[] { (int)LocationReportType.Parked, (int)LocationReportType.HighCostParked, (int)LocationReportType.VeryHighCostParked });

                    this.setGeneralProgressDescription(this.FindResource("RetrievingReports").ToString() + " Device: " + device.Name + " " + pagingCursor.ToString() + "/" + count.ToString(), pagingCursor, count);

                    LocationReport[] locReports = null;
                    do
                    {
                        // Paging works as in the trip loader: the cursor advances by the rows
                        // returned, and an empty or null page ends the loop.
                        locReports = coreLocationReportServiceClient.GetFilteredLocationReportDevice(device.DeviceCore.ID, pagingCursor, pagingLimit, dtStartFilterSummary, dtEndFilterSummary, new int[] { (int)LocationReportType.Parked, (int)LocationReportType.HighCostParked, (int)LocationReportType.VeryHighCostParked }, bExcludeInfoReports);

                        if (locReports != null && locReports.Count() > 0)
                        {
                            lrReports.AddRange(locReports);
                        }

                        pagingCursor += (locReports != null) ? locReports.Count() : 0;

                        this.setGeneralProgressDescription(this.FindResource("RetrievingReports").ToString() + " Device: " + device.Name + " " + pagingCursor.ToString() + "/" + count.ToString(), pagingCursor, count);

                    } while (locReports != null && locReports.Count() > 0);

                    // The collected reports and the literal 50 are passed to the row constructor.
                    // The row is added only if every call for this device succeeded.
                    temp = new SummaryParkedReportDisplay(device.DeviceCore, lrReports.ToList(), 50);
                    _parkedSummaries.Add(temp);
                }
                catch (Exception exc)
                {
                    // A failing device is logged and gets no parked row. Later devices are still
                    // processed.
                    objMainLogging.Error("Error getting parked summary: " + exc.Message + " " + exc.StackTrace);
                }
            }
            Utilities.CloseClients(coreLocationReportServiceClient);

            //Do it on the UI thread
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                  System.Windows.Threading.DispatcherPriority.Background,
                                  new Action(() => {
                                      if (_parkedSummaries.Count > 0) {
                                          btnExportParkedMonitoringSummary.IsEnabled = true;
                                      }
                                  }));
        }

        /// <summary>
        /// Runs the odometer loader on the worker thread.
        /// </summary>
        private void h_workerOdometerSummary_DoWork(object sender, DoWorkEventArgs e) {
            GetOdometerSummaryDataForDisplay();
        }

        /// <summary>
        /// Closes the progress dialog once the odometer loader returns.
        /// </summary>
        private void h_workerOdometerSummary_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

            if (genProgressDialog != null)
            {
                genProgressDialog.Close();
            }
        }

        /// <summary>
        /// Grid to display summary of total odometer readings per device
        /// </summary>
        private void GetOdometerSummaryDataForDisplay() {

            // This binding targets the report service address and does not set UseDefaultWebProxy,
            // unlike the core service bindings in this file.
            EndpointAddress reportEndpointAddress = new EndpointAddress(StaticFields.ServiceReportHostAddress);
            BasicHttpBinding reportBasicHttpBinding = new BasicHttpBinding() {
                MessageEncoding = WSMessageEncoding.Mtom,
                TextEncoding = System.Text.Encoding.UTF8,
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = 2147483647,
            };
            ReportGenServiceClient reportGenServiceClient = new ReportGenServiceClient(reportBasicHttpBinding, reportEndpointAddress);

            _odometerSummaries = new ObservableCollectionExt<SummaryOdometerReportDisplay>();
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() => {
                                    lvSummaryOdometer.ItemsSource = _odometerSummaries;
                                    btnViewOdometerReportDetails.IsEnabled = false;
                                    btnExportOdometerSummary.IsEnabled = false;
                                }));

            IEnumerable<DeviceDisplay> checkedDevices = devAssignedDisplayList.Where(d => d.IsChecked == true);
            foreach (DeviceDisplay device in checkedDevices)
            {

                if (genProgressDialog != null)
                {
                    // This progress update goes through Dispatcher.Invoke, which blocks the worker
                    // until SetGeneralProgressDescriptionValue runs on the UI thread with a value
                    // of 0.
                    this.Dispatcher.Invoke(new Action<string, double>(this.SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString() + " Device: " + device.Name, 0);
                }

                try
                {
                    int deviceId = device.DeviceCore.ID;
                    // Minutes are the finest unit kept, so seconds in the filter range are
                    // dropped. In a custom format, '/' stands for the current culture's date
                    // separator.
                    string startDateTime = dtStartFilterSummary.ToString("yyyy/MM/dd HH:mm");
                    string endDateTime = dtEndFilterSummary.ToString("yyyy/MM/dd HH:mm");

                    // The query selects each odometer row for this device in the range and divides
                    // the rounded values by 1000. The left join keeps rows that have no
                    // initial-odometer record. For those rows, ISNULL makes ComputedOdo the
                    // odometer part alone. For example, an initial value of 12,000,000 and an
                    // odometer value of 345,000 give 12000 + 345 = 12345.
                    string query = @"select
                        b.DateTime,
                        (Round(b.FixOdometerValue,0) / 1000) as FixOdometer,
                        (round(b.OdometerValue,0) / 1000) as Odometer,
                        (Round(di.OdoValue,0) / 1000) as [InitialOdo],
                        (ISNULL((Round(di.OdoValue,0) / 1000), 0) + (Round(b.OdometerValue,0) / 1000)) as [ComputedOdo]
                        from device a inner join DeviceOdometer b on a.ID = b.device_id left join DeviceInitialOdometer di on di.InitialOdoID = b.InitialOdoReference where a.id = " + deviceId + " AND DateTime >= '" + startDateTime + "' AND DateTIme <= '" + endDateTime + "'";

                    // The query text is sent as-is to the report service, and the DataTable it
                    // returns is passed straight to the row constructor.
                    DataTable report = reportGenServiceClient.GetReport(query);

                    SummaryOdometerReportDisplay summaryRow = new SummaryOdometerReportDisplay(device.DeviceCore, report);
                    _odometerSummaries.Add(summaryRow);
                }
                catch (Exception exc)
                {
                    objMainLogging.Error("Error getting odometer summary: " + exc.Message + " " + exc.StackTrace);
                }
            }
            // The report client is closed after every device has been processed.
            Utilities.CloseClients(reportGenServiceClient);

            //Do it on the UI thread
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                  System.Windows.Threading.DispatcherPriority.Background,
                                  new Action(() => {
                                      if (_odometerSummaries.Count > 0) {
                                          btnExportOdometerSummary.IsEnabled = true;
                                      }
                                  }));
        }

        private void h_workerAnalogFuelSummary_DoWork(object sender, DoWorkEventArgs e) {
            GetAnalogFuelSummaryDataForDisplay();
        }

        private void h_workerAnalogFuelSummary_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

            if (genProgressDialog != null)
            {
                genProgressDialog.Close();
            }
        }

        /// <summary>
        /// Grid to display summary of total fuel consumed per device
        /// </summary>
        private void GetAnalogFuelSummaryDataForDisplay() {

            // No service client is created here. Each SummaryAnalogFuelDisplay gathers its own
            // data through the calls below.
            _analogFuelSummaries = new ObservableCollectionExt<SummaryAnalogFuelDisplay>();
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() => {
                                    lvSummaryAnalogFuel.ItemsSource = _analogFuelSummaries;
                                    btnViewAnalogFuelDetails.IsEnabled = false;
                                    btnExportAnalogFuelSummary.IsEnabled = false;
                                }));

            IEnumerable<DeviceDisplay> checkedDevices = devAssignedDisplayList.Where(d => d.IsChecked == true);
            foreach (DeviceDisplay device in checkedDevices)
            {
                try
                {
                    SummaryAnalogFuelDisplay summaryRow = new SummaryAnalogFuelDisplay(device.DeviceCore, dtStartFilterSummary, dtEndFilterSummary);
                    // FuelCost is copied only when a cost unit is set. FuelCostUnit is always
                    // assigned, even when it is null.
                    if (_fuelCostUnit != null) { summaryRow.FuelCost = _fuelCost; }
                    summaryRow.FuelCostUnit = _fuelCostUnit;
                    // GetReportDisplaySync and then GetVerifiedFuelReadings run in this order
                    // before the row is added. An exception from either skips this device.
                    summaryRow.GetReportDisplaySync();
                    summaryRow.GetVerifiedFuelReadings();
                    _analogFuelSummaries.Add(summaryRow);
                }
                catch (Exception exc)
                {
                    objMainLogging.Error("Error getting analog fuel summary: " + exc.Message + " " + exc.StackTrace);
                }
            }

            //Do it on the UI thread
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                  System.Windows.Threading.DispatcherPriority.Background,
                                  new Action(() => {
                                      if (_analogFuelSummaries.Count > 0) {
                                          btnExportAnalogFuelSummary.IsEnabled = true;
                                      }
                                  }));
        }

        private void h_workerAnalogMonthlyFuelSummary_DoWork(object sender, DoWorkEventArgs e) {
            GetAnalogMonthlyFuelSummaryDataForDisplay();
        }

        private void h_workerAnalogMonthlyFuelSummary_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

            if (genProgressDialog != null)
            {
                genProgressDialog.Close();
            }
        }

        /// <summary>
        /// Grid to display summary of monthly total fuel consumed per device
        /// </summary>
        private void GetAnalogMonthlyFuelSummaryDataForDisplay()
        {
            // The monthly average always divides by 12, whatever months have readings.
            int monthsInYear = 12;
            _analogMonthlyFuelSummaries = new ObservableCollectionExt<SummaryAnalogFuelDisplay>();
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() => {
                                    lvSummaryAnalogMonthlyFuel.ItemsSource = _analogMonthlyFuelSummaries;
                                    btnViewAnalogMonthlyFuelDetails.IsEnabled = false;
                                    btnExportAnalogMonthlyFuelSummary.IsEnabled = false;
                                }));

            IEnumerable<DeviceDisplay> checkedDevices = devAssignedDisplayList.Where(d => d.IsChecked == true);
            // The range covers the whole filter year, from 1 January 00:00:00 to 31 December
            // 23:59:59.
            DateTime dtYearStart = new DateTime(this.analogMonthlyYearFilter, 1, 1, 0, 0, 0);
            DateTime dtYearEnd = new DateTime(this.analogMonthlyYearFilter, 12, 31, 23, 59, 59);

            foreach (DeviceDisplay device in checkedDevices)
            {
                try
                {
                    SummaryAnalogFuelDisplay summaryRow = new SummaryAnalogFuelDisplay(device.DeviceCore, dtYearStart, dtYearEnd);
                    // The setup and readings are loaded before the monthly total is computed from
                    // this row.
                    summaryRow.GetAnalogFuelSetup();
                    summaryRow.GetAnalogReadings();
                    summaryRow.TotalMonthlyFuelConsumption = Math.Round(DeviceAnalogMonthlyDetails.GetTotalFuelConsumedMonthly(summaryRow, this.analogMonthlyYearFilter), 2);
                    // The average is the rounded total divided by 12 and rounded again. For
                    // example, a total of 1234.56 gives 102.88.
                    summaryRow.AverageMonthlyFuelConsumption = Math.Round(summaryRow.TotalMonthlyFuelConsumption / (double)monthsInYear, 2);
                    _analogMonthlyFuelSummaries.Add(summaryRow);
                }
                catch (Exception exc)
                {
                    objMainLogging.Error("Error getting analog monthly fuel summary: " + exc.Message + " " + exc.StackTrace);
                }
            }

            //Do it on the UI thread
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                  System.Windows.Threading.DispatcherPriority.Background,
                                  new Action(() => {
                                      if (_analogMonthlyFuelSummaries.Count > 0) {
                                          btnExportAnalogMonthlyFuelSummary.IsEnabled = true;
                                      }
                                  }));
        }

        /// <summary>
        /// Totals distance, trip time and idle time over location reports into avs, and derives
        /// fuel consumed from the distance. Only reports with exactly one trip report add to the
        /// time totals. Every report with a non-null TripReports list adds its first trip to the
        /// distance sum.
        /// </summary>
        private void GetTotalTripValuesForValueChart(LocationReport[] lrReports, ref AssetValueChartDisplay avs) {

            List<TripReport> reportTripsObj = new List<TripReport>();
            TimeSpan tsIdleTimeTotal = new TimeSpan();
            TimeSpan tsTimeTraveledTotal = new TimeSpan();
            foreach (LocationReport locReport in lrReports)
            {
                //Loops through all location reports returned. I know that will always be one tripreport per location report returned.
                //I'm just using this to be safe. I still need to get the distances from the tripreport array, since the location report is not always populated with the best distance.
                if (locReport.TripReports == null) { continue; }
                // An exception for one report is logged, and that report's times and distance are
                // both left out. Its totals are added, and its trip is listed, only after both
                // time strings parse.
                try
                {
                    // Both times stay zero when a report has more than one trip report, or none.
                    TimeSpan locReportTimeSpan = new TimeSpan();
                    TimeSpan locReportTimeSpan1 = new TimeSpan();

                    //Lets look to see if we can do some calculations instead of getting it from the database.
                    if (locReport.TripReports.Count == 1)
                    {
                        //Get and calcluate Idle Time.
                        CultureInfo myCIintl = new CultureInfo("en-US");
                        // A null Idle_Time falls back to "00:00". That text splits into two parts,
                        // so TryParse reads it as zero.
                        string tsTime = "00:00";
                        // Every ".00" is removed, so "01:15:30.00" becomes "01:15:30".
                        if (locReport.TripReports[0].Idle_Time != null) { tsTime = (locReport.TripReports[0].Idle_Time.Contains(".00")) ? locReport.TripReports[0].Idle_Time.Replace(".00", "") : locReport.TripReports[0].Idle_Time; }

                        string[] tsTimeSpan = tsTime.Split(':'); //Try and format the string so it will parse and not error out.
                        if (tsTimeSpan.Length == 3)
                        {
                            // Three parts are read as hours, minutes and seconds; "01:15:30" gives
                            // 1 h 15 min 30 s. A non-numeric part makes Int32.Parse throw, which
                            // is caught below.
                            locReportTimeSpan = new TimeSpan(Int32.Parse(tsTimeSpan[0]), Int32.Parse(tsTimeSpan[1]), Int32.Parse(tsTimeSpan[2]));
                        }
                        else
                        {
                            // Other shapes go through TryParse with en-US. On failure it sets the
                            // span to zero, so the report adds nothing to the idle time.
                            TimeSpan.TryParse(tsTime, myCIintl, out locReportTimeSpan);
                        }

                        //Get and calcluate Trip Time.
                        string ttTime = "00:00";
                        // Trip time is cleaned and parsed the same way as idle time.
                        if (locReport.TripReports[0].Trip_Time != null) { ttTime = (locReport.TripReports[0].Trip_Time.Contains(".00")) ? locReport.TripReports[0].Trip_Time.Replace(".00", "") : locReport.TripReports[0].Trip_Time; }

                        string[] ttTimeSpan = ttTime.Split(':'); //Try and format the string so it will parse and not error out.
                        if (ttTimeSpan.Length == 3)
                        {
                            locReportTimeSpan1 = new TimeSpan(Int32.Parse(ttTimeSpan[0]), Int32.Parse(ttTimeSpan[1]), Int32.Parse(ttTimeSpan[2]));
                        }
                        else
                        {
                            TimeSpan.TryParse(ttTime, myCIintl, out locReportTimeSpan1);
                        }

                        // The totals are added only after both strings parse, so an exception
                        // leaves this report out of both totals.
                        tsIdleTimeTotal = tsIdleTimeTotal.Add(locReportTimeSpan);
                        tsTimeTraveledTotal = tsTimeTraveledTotal.Add(locReportTimeSpan1);
                    }
                    // FirstOrDefault returns null for an empty list. Nulls are filtered out when
                    // the distances are summed.
                    reportTripsObj.Add(locReport.TripReports.FirstOrDefault());
                }
                catch (Exception exc)
                {
                    objMainLogging.Error("Error occurred while computing idle time: " + exc.Message + " " + exc.StackTrace);
                }
            }

            // Trip distances that have a value are summed and divided by 1000. For example, trips
            // of 12,000 and 8,000 give 20.
            avs.SumDistance = ((Double)reportTripsObj.AsEnumerable().Where(t => t != null && t.Trip_Distance.HasValue).Sum(o => o.Trip_Distance.Value)) / 1000;
            // With a rate of 10, a SumDistance of 20 gives 2 fuel consumed. A rate of zero or
            // below gives 0 and avoids dividing by zero.
            if (avs.FuelConsumptionRate > 0)
            {
                avs.FuelConsumed = (double)avs.SumDistance / avs.FuelConsumptionRate;
            }
            else
            {
                avs.FuelConsumed = 0.0;
            }

            // Trip time is stored in total hours, and idle time in total minutes.
            avs.SumTripTime = tsTimeTraveledTotal.TotalHours;
            avs.SumIdleTime = tsIdleTimeTotal.TotalMinutes;
        }

        /// <summary>
        /// Reloads the displayed records using the current filters.
        /// </summary>
        private void h_btnRefreshLocationReport_Click(object sender, RoutedEventArgs e) {
            InitDisplayRecorts();
        }

        /// <summary>
        /// Stores the checkbox state in the field, then reloads the records.
        /// </summary>
        private void h_chkExcludeInfoReport_Checked(object sender, RoutedEventArgs e) {

            bExcludeInfoReports = true;
            InitDisplayRecorts();
        }

        /// <summary>
        /// Clears the field, then reloads the records.
        /// </summary>
        private void h_chkExcludeInfoReport_Unchecked(object sender, RoutedEventArgs e) {

            bExcludeInfoReports = false;
            InitDisplayRecorts();
        }

        /// <summary>
        /// Reads the report-type and landmark filters, then starts loading records for the item
        /// selected in the active tab's tree or for devSelected. Map markers are then marked so
        /// that only the selected owner's markers are selected.
        /// </summary>
        private void InitDisplayRecorts() {

            // With no report type selected, the filter becomes -1.
            if (cboFilterReportType.SelectedValue == null) { nSelectedReportTypeFilter = -1; }
            else { nSelectedReportTypeFilter = (int)cboFilterReportType.SelectedValue; }
            this.sLandmarkFilter = txtFilterLandmark.Text;
            
            TMTreeVehicles tmTreeVehicle = null;
            
            // The tree comes from whichever of the vehicle, personnel or other tabs is selected.
            // With none of these tabs selected, it stays null and the devSelected branch is used.
            if (this.tbVehicleList.IsSelected)
            {
                tmTreeVehicle = this.tmVehicleList;
            }
            else if (this.tbPersonnelList.IsSelected)
            {
                tmTreeVehicle = this.tmPersonnelList;
            }
            else if (this.tbOtherList.IsSelected)
            {
                tmTreeVehicle = this.tmOthersList;
            }

            if (tmTreeVehicle != null)
            {
                
                // When a tree tab is active but nothing in it is selected, the method returns
                // before the page reset and the marker update.
                if (tmTreeVehicle.NewSelectedObject == null) { return; }

                // The page number is reset to "0" before records load for the new selection.
                this.txtCurrentPage.Text = "0";

                // GetType is compared to an exact type, so an instance of a derived type matches
                // neither branch.
                if (tmTreeVehicle.NewSelectedObject.GetType() == typeof(AssetGroupDisplay))
                {
                    AssetGroupDisplay agSelected = (AssetGroupDisplay)tmTreeVehicle.NewSelectedObject;
                }
                else if (tmTreeVehicle.NewSelectedObject.GetType() == typeof(BusinessDisplayObject))
                {
                    // The loading indicator is hidden before loading starts for the selected
                    // business object.
                    lbMainReports.ShowHideLoading(false);

                    selectedTreeItem = (BusinessDisplayObject)tmTreeVehicle.NewSelectedObject;
                    StartDisplayDeviceRecords(selectedTreeItem);

                    // Each CustomMarker is marked selected only when its DeviceIdOwner equals the
                    // selected asset's ID; all others are cleared.
                    for (int i = 0; i < MainMap.Markers.Count; i++)
                    {
                        if (MainMap.Markers[i].Shape.GetType() == typeof(CustomMarker))
                        {
                            if (((CustomMarker)MainMap.Markers[i].Shape).DeviceIdOwner != selectedTreeItem.AssetCore.ID)
                            {
                                ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = false;
                            }
                            else
                            {
                                ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = true;
                            }
                        }
                    }
                }
            }
            else if (devSelected != null)
            {
                // Group edit and delete are disabled while a single device is shown.
                btnEditGroup.IsEnabled = false;
                btnDeleteGroup.IsEnabled = false;
                lbMainReports.ShowHideLoading(false);
                StartDisplayDeviceRecords(devSelected);
                // Same marking as above, keyed on the device ID. This loop skips markers whose
                // Shape is null.
                for (int i = 0; i < MainMap.Markers.Count; i++)
                {
                    if (MainMap.Markers[i].Shape != null)
                    {
                        if (MainMap.Markers[i].Shape.GetType() == typeof(CustomMarker))
                        {
                            if (((CustomMarker)MainMap.Markers[i].Shape).DeviceIdOwner != devSelected.DeviceCore.ID)
                            {
                                ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = false;
                            }
                            else
                            {
                                ((CustomMarker)MainMap.Markers[i].Shape).IsDeviceSelected = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens AddGroup in edit mode for the selected group of the active tab. When the dialog is
        /// accepted, it reloads the matching list.
        /// </summary>
        private void h_btnEditGroup_Click(object sender, RoutedEventArgs e) {
            // Without either selected group, the user is warned and no dialog opens.
            if (this.devGroupSelected == null && this.assGroupSelected == null)
            {
                System.Windows.MessageBox.Show(this, FindResource("MsgPleaseSelectGroup").ToString(), FindResource("EditGroup").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            AddGroup frmGroup = new AddGroup();

            frmGroup.Owner = this;
            frmGroup.RecordMaintenanceMode = ERecordMaintenaceMode.Edit;

            // processMode records the tab at the time the dialog opened. That value picks which
            // list to reload after the dialog closes.
            int processMode = 0;
            if (this.tbPelvotraList.IsSelected)
            {
                frmGroup.DeviceGroupToEdit = this.devGroupSelected.Device_GroupCore;
                frmGroup.TypeMode = (int)AddGroup.EditGroupTypeMode.PelvotraList;
                processMode = (int)AddGroup.EditGroupTypeMode.PelvotraList;
            }
            else if (this.tbVehicleList.IsSelected)
            {
                frmGroup.AssetGroupToEdit = this.assGroupSelected.AssetGroupCore;
                frmGroup.TypeMode = (int)AddGroup.EditGroupTypeMode.Vehicles;
                processMode = (int)AddGroup.EditGroupTypeMode.Vehicles;
            }
            else if (this.tbPersonnelList.IsSelected)
            {
                frmGroup.AssetGroupToEdit = this.assGroupSelected.AssetGroupCore;
                frmGroup.TypeMode = (int)AddGroup.EditGroupTypeMode.Personnel;
                processMode = (int)AddGroup.EditGroupTypeMode.Personnel;
            }
            else if (this.tbOtherList.IsSelected)
            {
                frmGroup.AssetGroupToEdit = this.assGroupSelected.AssetGroupCore;
                frmGroup.TypeMode = (int)AddGroup.EditGroupTypeMode.Other;
                processMode = (int)AddGroup.EditGroupTypeMode.Other;
            }

            // Value is true only when the dialog closed with a true result. Any other result
            // reloads nothing.
            if (frmGroup.ShowDialog().Value)
            {
                // The device-group tab reloads the device list. The three asset tabs all reload
                // the asset list.
                switch (processMode)
                {
                    case (int)AddGroup.EditGroupTypeMode.PelvotraList:
                        ProcessPelvotraList();
                        break;
                    case (int)AddGroup.EditGroupTypeMode.Vehicles:
                    case (int)AddGroup.EditGroupTypeMode.Personnel:
                    case (int)AddGroup.EditGroupTypeMode.Other:
                        ProcessAssetList();
                        break;
                }
            }
        }

        /// <summary>
        /// Deletes the selected group after a Yes/No confirmation that defaults to No.
        /// bIsTabPelvotraSelected chooses between a device group on the core service and an asset
        /// group on the business service.
        /// </summary>
        private void h_btnDeleteGroup_Click(object sender, RoutedEventArgs e) {
            if (this.bIsTabPelvotraSelected)
            {
                if (System.Windows.MessageBox.Show(this, FindResource("QuestionDeleteGroup").ToString(), FindResource("DeleteGroup").ToString(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, System.Windows.MessageBoxOptions.None) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Service errors are logged and shown to the user. The list is then not
                        // reloaded.
                        EndpointAddress coreEndpointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                        BasicHttpBinding coreBasicHttpBinding = new BasicHttpBinding() {
                            MessageEncoding = WSMessageEncoding.Mtom,
                            UseDefaultWebProxy = true,
                            TextEncoding = System.Text.Encoding.UTF8,
                            MaxBufferSize = int.MaxValue,
                            MaxReceivedMessageSize = 2147483647,
                        };
                        DeviceServiceClient coreDeviceServiceClient = new DeviceServiceClient(coreBasicHttpBinding, coreEndpointAddress);
                        DeviceGroupServiceClient coreDeviceGroupServiceClient = new DeviceGroupServiceClient(coreBasicHttpBinding, coreEndpointAddress);


                        // The deletion happens first. The list is reloaded only if the
                        // device-group tab is still selected.
                        coreDeviceGroupServiceClient.DeleteDeviceGroup(this.devGroupSelected.Device_GroupCore);

                        if (this.tbPelvotraList.IsSelected) { ProcessPelvotraList(); }
                    }
                    catch (Exception exc)
                    {
                        objMainLogging.Error("An error occurred at MainWindow.h_btnDeleteGroup_Click. " + exc.Message + " " + exc.StackTrace);
                        System.Windows.MessageBox.Show(this, exc.Message, FindResource("DeleteGroup").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else
            {
                if (System.Windows.MessageBox.Show(this, FindResource("QuestionDeleteGroup").ToString(), FindResource("DeleteGroup").ToString(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, System.Windows.MessageBoxOptions.None) == MessageBoxResult.Yes)
                {

                    try
                    {
                        // The business service address is used for asset groups. A successful
                        // delete is always followed by reloading the asset list.
                        EndpointAddress businessEndpointAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                        BasicHttpBinding businessBasicHttpBinding = new BasicHttpBinding() {
                            MessageEncoding = WSMessageEncoding.Mtom,
                            UseDefaultWebProxy = true,
                            TextEncoding = System.Text.Encoding.UTF8,
                            MaxBufferSize = int.MaxValue,
                            MaxReceivedMessageSize = 2147483647,
                        };
                        TMBusiness.AssetGroupServiceClient businessAssetGroupServiceClient = new TMBusiness.AssetGroupServiceClient(businessBasicHttpBinding, businessEndpointAddress);

                        businessAssetGroupServiceClient.DeleteAssetGroup(this.assGroupSelected.AssetGroupCore);
                        ProcessAssetList();
                    }
                    catch (Exception exc)
                    {
                        objMainLogging.Error("An error occurred at MainWindow.h_btnDeleteGroup_Click. " + exc.Message + " " + exc.StackTrace);
                        System.Windows.MessageBox.Show(this, exc.Message, FindResource("DeleteGroup").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Map zoom changed, redraw zones
        /// </summary>
        void h_MainMap_OnMapZoomChanged() {

            // Each circle zone is redrawn for the new zoom of MainMap.
            foreach (CircleZone oCircle in circles)
            {
                Utilities.UpdateCircle(oCircle, MainMap);
            }
        }

        /// <summary>
        /// Does the same as the handler above, but for the live-track map and its own circle list.
        /// </summary>
        void h_MainMap_LiveTrack_OnMapZoomChanged() {
            foreach (CircleZone oCircle in circleLiveTrack)
            {
                Utilities.UpdateCircle(oCircle, MainMap_LiveTrack);
            }
        }

        private void h_MainMap_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            // Only the coordinate label of the map the mouse left is cleared.
            if (sender == MainMap)
            {
                lblMouseCoordinates.Content = string.Empty;
            }
            else if (sender == MainMap_LiveTrack)
            {
                lblMouseCoordinates1.Content = string.Empty;
            }
        }

        /// <summary>
        /// Opens the import dialog owned by this window. When it is accepted, both the device list
        /// and the asset list are reloaded.
        /// </summary>
        private void h_MnuImportFrmPrevious_Click(object sender, RoutedEventArgs e) {
            ImportPrevious frmImportPrevious = new ImportPrevious();
            frmImportPrevious.Owner = this;

            if (frmImportPrevious.ShowDialog().Value)
            {
                ProcessPelvotraList();
                ProcessAssetList();
            }
        }
    }
}
