/*
 * Exports the location reports of a list of devices into one CSV file. It writes a header row
 * first. For each device id it then picks one of several fetch strategies, based on the landmark
 * and report-type filters, the asset flag and the alerts-only flag. It pages the matching reports
 * from the location report web service into a list and writes one 23-column row per report.
 * Progress text and percentages go to the UI thread through the Dispatcher whenever
 * genProgressDialog is set. Window fields read along the way include the date and report-type
 * filters, selectedTreeItem, zoneList, bExcludeInfoReports and the logger.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Core;
using GMap.NET.WindowsPresentation;
using GMap.NET;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using WPF.MDI;
using System.Text;
using System.Data;
using System.IO;
using NLog;
using System.ServiceModel.Description;
using System.Web;
using System.Windows.Controls.DataVisualization;
using Microsoft.Expression.Drawing.Core;
using Pelvotra.M1.Security;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Diagnostics.CodeAnalysis;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Row order follows the order of DeviceIds, and each device's rows are grouped together.
        /// An empty landmark together with eFilterReportType of -1 selects the unfiltered queries.
        /// Failures inside the fetch and write loops are logged and counted, and each loop stops
        /// after ten of them. Any other exception is logged and rethrown, and the writer is closed
        /// in the finally block in every case.
        /// </summary>
        private void ExportCheckedDevicesReports(string sFileName, DateTime dtXStart, DateTime dtXEnd, int[] DeviceIds,
            bool bIsAsset, int eFilterReportType, String sXLandmark, bool bIsAlertsOnly)
        {
            // Declared outside the try so the finally block can still reach and close it.
            System.IO.StreamWriter filename = null;
            try
            {
                // One counter is shared by every loop below and reset before each one, so the
                // limit of ten failures applies per loop and per device, not to the whole export.
                int nRetry = 0;
                int nMaxRetry = 10;

                // The ".csv" extension is appended here, so a caller passing "out" gets "out.csv".
                // The file is overwritten rather than appended to, and Encoding.UTF8 makes the
                // writer emit a byte-order mark.
                filename = new System.IO.StreamWriter(sFileName + ".csv", false, System.Text.Encoding.UTF8);


                //Write Header for csv file
                filename.Write(this.FindResource("DeviceName").ToString());
                // The header has 23 columns. Most labels come from the window's resources, so they
                // follow the loaded resource dictionary, while SequenceNo and Received are literal
                // text. FindResource throws if a key is missing, and that aborts the export. Every
                // data row below must match this column order.
                filename.Write(",");
                filename.Write("SequenceNo");
                filename.Write(",");
                filename.Write("Received");
                filename.Write(",");
                filename.Write(this.FindResource("ExportColDateTime").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColReportType").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColAlertStatus").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColAlertComments").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColLocStart").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColCoordStartLat").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColCoordStartLong").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColMovDirection").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColMovSpeed").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColEndLocation").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColEndCoordLat").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColEndCoordLong").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColStartTime").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColEndTime").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColTripTotalTime").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColTripIdleTime").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColTripDistance").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColTripMaxSpeed").ToString());
                filename.Write(",");
                filename.Write(this.FindResource("ExportColTripAvgSpeed").ToString());
                filename.Write(",");
                // The header line ends with the OtherInfo column, so every data row has to write
                // exactly 22 separators before its line break.
                filename.WriteLine(this.FindResource("ExportColOtherInfo").ToString());

                if (genProgressDialog != null)
                {
                    // Dispatcher.Invoke runs the setter on the UI thread and waits for it, which
                    // lets this method run on a worker thread while the dialog updates.
                    this.Dispatcher.Invoke(new Action<String, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString(), 0);
                }

                Device objDevice;
                int deviceIndex = 0;
                // This endpoint and binding are shared by every service client created in this
                // method.
                EndpointAddress objEndpointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                BasicHttpBinding objBasicHTTPBinding = new BasicHttpBinding();
                // One-day send and receive timeouts let a long retrieval finish instead of hitting
                // the binding's much shorter defaults.
                objBasicHTTPBinding.ReceiveTimeout = new TimeSpan(1, 0, 0, 0);
                objBasicHTTPBinding.SendTimeout = new TimeSpan(1, 0, 0, 0);
                // MTOM encoding and the maximum buffer and message sizes allow large report arrays
                // in one response. int.MaxValue and 2147483647 are the same limit.
                objBasicHTTPBinding.MessageEncoding = WSMessageEncoding.Mtom;
                objBasicHTTPBinding.UseDefaultWebProxy = true;
                objBasicHTTPBinding.TextEncoding = System.Text.Encoding.UTF8;
                objBasicHTTPBinding.MaxBufferSize = int.MaxValue;
                objBasicHTTPBinding.MaxReceivedMessageSize = 2147483647;

                // The zone client is created once for the whole export, is used only for black
                // zone rows, and is closed after all devices are done.
                ZoneServiceClient objZoneServiceClient = new ZoneServiceClient(objBasicHTTPBinding, objEndpointAddress);
                foreach (int nDeviceID in DeviceIds)
                {
                    // A 1-based position used for the title, so the third of five ids shows "3 /
                    // 5".
                    deviceIndex++;

                    // The device is looked up in the local cache. When it is not there, the title
                    // is not updated and the name column falls back to the numeric id.
                    objDevice = StaticFields.CacheKnownDevs.Where(a => a.ID == nDeviceID).FirstOrDefault();
                    if (objDevice != null)
                    {
                        this.Dispatcher.Invoke(new Action<String>(SetGeneralProgressTitleValue), "Exporting reports of checked devices: " + deviceIndex.ToString() + " / " + DeviceIds.Count().ToString());
                    }



                    // These clients are created fresh for each device and closed at the end of
                    // that device's iteration.
                    DeviceServiceClient objDevClient = new DeviceServiceClient(objBasicHTTPBinding, objEndpointAddress);
                    DeviceGroupServiceClient objDevGroupClient = new DeviceGroupServiceClient(objBasicHTTPBinding, objEndpointAddress);
                    LocationReportServiceClient objLrClient = new LocationReportServiceClient(objBasicHTTPBinding, objEndpointAddress);

                    // Holds every fetched report for the current device. All fetching finishes
                    // before any of its rows are written.
                    List<LocationReport> lstLocReportExport = new List<LocationReport>();
                    string selectedLocReportTypes = string.Empty;

                    StringBuilder locReportsToOtherFilters = new StringBuilder();

                    // Turns the selected report types into a comma list. For example {3, 7}
                    // becomes "3,7," and is then trimmed to "3,7". A null or empty selection gives
                    // "-1" instead.
                    if (_selectedReportTypesFilter != null && _selectedReportTypesFilter.Count > 0)
                    {
                        foreach (int locReport in _selectedReportTypesFilter)
                        {
                            locReportsToOtherFilters.Append(locReport);
                            locReportsToOtherFilters.Append(",");
                        }
                        selectedLocReportTypes = locReportsToOtherFilters.ToString();
                        // Removes the single trailing comma that the loop above always leaves.
                        if (selectedLocReportTypes.ToString().EndsWith(","))
                        {
                            selectedLocReportTypes = selectedLocReportTypes.Substring(0, selectedLocReportTypes.Length - 1);
                        }
                    }
                    else
                    {
                        //If user doesn't select any report type then retrive all types of report
                        selectedLocReportTypes = "-1";
                    }

                    #region Export without filter other than date
                    // Picks the strategy. With no landmark and a report type of -1 only the date
                    // range applies; otherwise the filtered region below is used.
                    if (sXLandmark.Length == 0 && eFilterReportType == -1)
                    {
                        if (bIsAsset)
                        {
                            // This return leaves the whole export, not just this device. Rows
                            // already written stay in the file, and the finally block closes the
                            // writer.
                            if (selectedTreeItem == null) { return; }

                            // With bIsAlertsOnly set, this asset branch fetches nothing, so the
                            // device contributes no rows.
                            if (bIsAlertsOnly == false)
                            {
                                // The total count bounds the paging loop below.
                                int nTotlaRecords = objLrClient.GetTotalRecordsLocationReportsDevice(nDeviceID, dtXStart, dtXEnd);
                                // New code using chunk
                                int nIndex = 0;
                                nRetry = 0;
                                // The loop ends when the offset reaches the total or after ten
                                // failed calls. nRetry is never reset on success, so those ten
                                // failures need not be in a row.
                                while (nIndex < nTotlaRecords && nRetry < nMaxRetry)
                                {
                                    try
                                    {
                                        // Requests a fixed page of up to 100 reports starting at
                                        // offset nIndex.
                                        LocationReport[] objLocReport = objLrClient.GetLocationReportDevice(nDeviceID, nIndex, 100, dtStartFilter, dtEndFilter, true);
                                        nIndex += objLocReport.Count();
                                        // An empty page forces the loop to end. Without this, a
                                        // server returning fewer records than it counted would
                                        // keep the loop spinning.
                                        if (objLocReport.Count() == 0)
                                        {
                                            nIndex = nTotlaRecords;
                                        }

                                        foreach (LocationReport item in objLocReport)
                                        {
                                            lstLocReportExport.Add(item);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        objMainLogging.Error("An error occurred at MainWindow.ExportCheckedDevicesReports Ex1. " + ex.Message);
                                        // nIndex is left unchanged, so the next pass asks for the
                                        // same page again.
                                        nRetry++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (bIsAlertsOnly == false)
                            {
                                // Same paging as the asset branch, but the page size comes from
                                // StaticFields.ExportMaxRetrieveCount and progress is reported
                                // after each page.
                                int nTotlaRecords = objLrClient.GetTotalRecordsLocationReportsDevice(nDeviceID, dtXStart, dtXEnd);
                                int nIndex = 0;
                                if (genProgressDialog != null)
                                {
                                    this.Dispatcher.Invoke(new Action<String, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString(), 0);
                                }
                                int nCurrentPercent = 0;
                                int nMaxUpdateCount = StaticFields.ExportMaxRetrieveCount;
                                nRetry = 0;
                                while (nIndex < nTotlaRecords && nRetry < nMaxRetry)
                                {
                                    try
                                    {
                                        // Take a total of 1200 with a maximum of 500: offsets 0,
                                        // 500 and 1000 each request 500. The shorter count only
                                        // applies when nIndex equals total minus one, and then it
                                        // requests exactly 1.
                                        if ((nIndex + 1) < nTotlaRecords)
                                        {
                                            nMaxUpdateCount = StaticFields.ExportMaxRetrieveCount;
                                        }
                                        else
                                        {
                                            nMaxUpdateCount = nTotlaRecords - nIndex;
                                        }
                                        LocationReport[] objLocReport = objLrClient.GetLocationReportDevice(nDeviceID, nIndex, nMaxUpdateCount, dtStartFilter, dtEndFilter, true);

                                        // Advancing by the number actually returned means a short
                                        // page does not skip records, while an empty page ends the
                                        // loop.
                                        if (objLocReport.Count() == 0)
                                        {
                                            nIndex = nTotlaRecords;
                                        }
                                        else
                                        {
                                            nIndex += objLocReport.Count();
                                        }
                                        // The percentage is truncated to a whole number, so 500 of
                                        // 1200 reports 41.
                                        nCurrentPercent = (int)(((double)nIndex / (double)nTotlaRecords) * 100);

                                        if (genProgressDialog != null)
                                        {
                                            // Shows the running count, for example "500/1200",
                                            // next to the percentage.
                                            this.Dispatcher.Invoke(new Action<String, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString() + " " + nIndex.ToString() + "/" + nTotlaRecords.ToString(), nCurrentPercent);
                                        }

                                        foreach (LocationReport item in objLocReport)
                                        {
                                            lstLocReportExport.Add(item);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        objMainLogging.Error("An error occurred at MainWindow.ExportCheckedDevicesReports Ex2. " + ex.Message);
                                        nRetry++;
                                    }
                                }
                            }
                            else
                            {
                                // export alerts in a filter 
                                lstLocReportExport = objLrClient.GetAlertLocationReportDeviceInOtherFilter(nDeviceID, 0, 0, eFilterReportType, sXLandmark).ToList();
                            }

                        }
                    }
                    #endregion
                    #region Export with filters (other than date )
                    else
                    {
                        // The filtered asset branch pages the same way but calls the asset query,
                        // which takes no landmark or report-type arguments, and it does not check
                        // bIsAlertsOnly.
                        if (bIsAsset)
                        {
                            if (selectedTreeItem == null) { return; }

                            int nTotlaRecords = objLrClient.GetTotalRecordsLocationReportsDevice(nDeviceID, dtXStart, dtXEnd);
                            int nIndex = 0;
                            if (genProgressDialog != null)
                            {
                                this.Dispatcher.Invoke(new Action<String, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString(), 0);
                            }
                            int nCurrentPercent = 0;
                            int nMaxUpdateCount = StaticFields.ExportMaxRetrieveCount;
                            nRetry = 0;
                            while (nIndex < nTotlaRecords && nRetry < nMaxRetry)
                            {
                                try
                                {
                                    if ((nIndex + 1) < nTotlaRecords)
                                    {
                                        nMaxUpdateCount = StaticFields.ExportMaxRetrieveCount;
                                    }
                                    else
                                    {
                                        nMaxUpdateCount = nTotlaRecords - nIndex;
                                    }
                                    // Offsets passed to the asset query start at nIndex + 1, so
                                    // the first request asks for position 1, while the device
                                    // queries start at 0.
                                    LocationReport[] objLocReport = objLrClient.GetLocationReportAsset(nDeviceID, nIndex + 1, nMaxUpdateCount, dtStartFilter, dtEndFilter);
                                    // The offset advances before the empty check, which then
                                    // forces the loop to end when nothing came back.
                                    nIndex += objLocReport.Count();

                                    if (objLocReport.Count() == 0)
                                    {
                                        nIndex = nTotlaRecords;
                                    }

                                    nCurrentPercent = (int)(((double)nIndex / (double)nTotlaRecords) * 100);

                                    if (genProgressDialog != null)
                                    {
                                        this.Dispatcher.Invoke(new Action<String, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString() + " " + nIndex.ToString() + "/" + nTotlaRecords.ToString(), nCurrentPercent);
                                    }

                                    foreach (LocationReport item in objLocReport)
                                    {
                                        lstLocReportExport.Add(item);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    objMainLogging.Error("An error occurred at MainWindow.ExportCheckedDevicesReports Ex3. " + ex.Message);
                                    nRetry++;
                                }
                            }
                        }
                        else
                        {
                            if (bIsAlertsOnly == false)
                            {
                                // The count uses the report-type, landmark and report-type-list
                                // filters so that it matches the paged query below. The 0 and 100
                                // arguments are passed as shown.
                                int nTotlaRecords = objLrClient.GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilter(nDeviceID, 0, 100, dtXStart, dtXEnd, eFilterReportType, sLandmarkFilter, selectedLocReportTypes);
                                int nIndex = 0;
                                if (genProgressDialog != null)
                                {
                                    this.Dispatcher.Invoke(new Action<String, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString(), 0);
                                }
                                int nCurrentPercent = 0;
                                int nMaxUpdateCount = StaticFields.ExportMaxRetrieveCount;
                                nRetry = 0;
                                while (nIndex < nTotlaRecords && nRetry < nMaxRetry)
                                {
                                    try
                                    {
                                        if ((nIndex + 1) < nTotlaRecords)
                                        {
                                            nMaxUpdateCount = StaticFields.ExportMaxRetrieveCount;
                                        }
                                        else
                                        {
                                            nMaxUpdateCount = nTotlaRecords - nIndex;
                                        }
                                        // The page query repeats the same filters, so the loop
                                        // bound and the fetched records describe the same set.
                                        LocationReport[] objLocReport = objLrClient.GetLocationReportDeviceInBetweenDatesAndOtherFilter(nDeviceID, nIndex, nMaxUpdateCount, dtStartFilter, dtEndFilter, eFilterReportType, sLandmarkFilter, selectedLocReportTypes);

                                        nIndex += objLocReport.Count();
                                        if (objLocReport.Count() == 0)
                                        {
                                            nIndex = nTotlaRecords;
                                        }
                                        nCurrentPercent = (int)(((double)nIndex / (double)nTotlaRecords) * 100);

                                        if (genProgressDialog != null)
                                        {
                                            this.Dispatcher.Invoke(new Action<String, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString() + " " + nIndex.ToString() + "/" + nTotlaRecords.ToString(), nCurrentPercent);
                                        }

                                        foreach (LocationReport item in objLocReport)
                                        {
                                            lstLocReportExport.Add(item);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        objMainLogging.Error("An error occurred at MainWindow.ExportCheckedDevicesReports Ex4. " + ex.Message);
                                        nRetry++;
                                    }
                                }
                            }
                            else
                            {
                                // export alerts in a filter 
                                lstLocReportExport = objLrClient.GetAlertLocationReportDeviceInOtherFilter(nDeviceID, 0, 0, eFilterReportType, sXLandmark).ToList();
                            }
                        }
                    }
                    #endregion
                    #region Write CSV File with report info
                    // The count is used only for the write percentage. An empty list never enters
                    // the loop, so no division by zero happens.
                    int nMaxLocReport = lstLocReportExport.Count();
                    int nLocReportIndex = 0;
                    double dPerc = 0;
                    // From here nRetry counts rows whose writing threw, not failed service calls.
                    nRetry = 0;
                    foreach (LocationReport reportItem in lstLocReportExport)
                    {
                        try
                        {
                            // The cached device name is used when available, otherwise the numeric
                            // id.
                            filename.Write(Utilities.EscapeForCSV(objDevice != null ? objDevice.Name : nDeviceID.ToString()));
                            filename.Write(",");
                            filename.Write(reportItem.Sequence);
                            filename.Write(",");
                            // Received and actual times are formatted with DateTime.ToString under
                            // the current culture.
                            filename.Write(Utilities.EscapeForCSV(reportItem.DateTime_Received.Value.ToString()));
                            filename.Write(",");
                            filename.Write(Utilities.EscapeForCSV(reportItem.DateTime_Actual.Value.ToString()));
                            filename.Write(",");

                            #region Black zone report specific handling
                            // For black zone rows, the zone transaction is fetched by report id
                            // with one service call per such row. The zone name found in zoneList
                            // is then appended, giving for example "Header (Zone A) ". If the
                            // transaction or zone is missing, only the plain header text is
                            // written.
                            if (reportItem.Type == (int)ReportTypes.BlackZoneStartInReport)
                            {
                                var zoneTrans = objZoneServiceClient.GetSingleZoneTransaction(reportItem.ID);
                                if (zoneTrans != null)
                                {
                                    var lr = zoneList.Where(z => z.ID == zoneTrans.ZoneID).FirstOrDefault();
                                    if (lr != null)
                                    {
                                        filename.Write(Utilities.EscapeForCSV(reportItem.HeaderString + " (" + lr.ZoneName + ") "));
                                    }
                                    else
                                        filename.Write(Utilities.EscapeForCSV(reportItem.HeaderString));
                                }
                                else
                                    filename.Write(Utilities.EscapeForCSV(reportItem.HeaderString));
                            }
                            else
                                filename.Write(Utilities.EscapeForCSV(reportItem.HeaderString));
                            #endregion

                            filename.Write(",");
                            // AlertFlag is a nullable flag. True writes "Not Confirmed", false
                            // writes "Confirmed", and null leaves the cell empty.
                            if (reportItem.AlertFlag == true) { filename.Write("Not Confirmed"); }
                            else if (reportItem.AlertFlag == false)
                            {
                                filename.Write("Confirmed");
                            }
                            filename.Write(",");

                            // The comments column is filled only for alert rows, meaning those
                            // with a non-null flag.
                            if (reportItem.AlertFlag != null) { filename.Write(Utilities.EscapeForCSV(reportItem.OtherInfo)); }
                            filename.Write(",");

                            // The remaining 16 columns depend on the report type. Each branch
                            // writes 15 separators, which with the 7 already written gives 22 per
                            // row.
                            switch (reportItem.Type)
                            {
                                // Trip rows take the first trip entry. They leave the direction
                                // and speed cells empty, fill the end location, times, distance
                                // and speeds, and leave OtherInfo empty through the final comma.
                                case (int)ReportTypes.TripReport:
                                    try
                                    {
                                        TripReportDisplay objReportDisplay = new TripReportDisplay();
                                        objReportDisplay.TripReportCore = reportItem.TripReports[0];

                                        filename.Write(Utilities.EscapeForCSV(objReportDisplay.Start_LandmarkDisplay));
                                        filename.Write(",");
                                        filename.Write(objReportDisplay.TripReportCore.Start_Latitude.ToString());
                                        filename.Write(",");
                                        filename.Write(objReportDisplay.TripReportCore.Start_Longitude.ToString());
                                        filename.Write(",");
                                        filename.Write(",");
                                        filename.Write(",");
                                        filename.Write(Utilities.EscapeForCSV(objReportDisplay.End_LandmarkDisplay));
                                        filename.Write(",");
                                        filename.Write(objReportDisplay.TripReportCore.End_Latitude.ToString());
                                        filename.Write(",");
                                        filename.Write(Utilities.EscapeForCSV(objReportDisplay.TripReportCore.End_Longitude.ToString()));
                                        filename.Write(",");
                                        filename.Write(Utilities.EscapeForCSV(objReportDisplay.Start_Time));
                                        filename.Write(",");

                                        filename.Write(Utilities.EscapeForCSV(objReportDisplay.End_Time));

                                        filename.Write(",");
                                        filename.Write(Utilities.EscapeForCSV(objReportDisplay.Trip_TimeDisplay));
                                        filename.Write(",");
                                        filename.Write(Utilities.EscapeForCSV(objReportDisplay.Idle_TimeDisplay));

                                        filename.Write(",");
                                        filename.Write(objReportDisplay.Trip_Distance.ToString());
                                        filename.Write(",");
                                        filename.Write(objReportDisplay.Max_Speed.ToString());
                                        filename.Write(",");
                                        filename.Write(objReportDisplay.Avg_Speed.ToString());
                                        filename.Write(",");
                                    }
                                    catch (NullReferenceException ex)
                                    {
                                        objMainLogging.Error("An error occurred at MainWindow.ExportCheckedDevicesReports Trip Report." + ex.Message);
                                    }

                                    filename.WriteLine();

                                    break;
                                // Info rows skip 15 cells so their details land in the OtherInfo
                                // column. CRLF pairs are removed so the details stay on one CSV
                                // line.
                                case (int)ReportTypes.InfoReport:
                                    if (!bExcludeInfoReports)
                                    {
                                        InfoReportDisplay objInfoReportDisplay = new InfoReportDisplay();
                                        // Only the first info entry is exported. An empty
                                        // collection throws, and the per-row catch handles that.
                                        objInfoReportDisplay.InfoReportCore = reportItem.InfoReports[0];

                                        filename.Write(",,,,,,,,,,,,,,,");
                                        filename.WriteLine(Utilities.EscapeForCSV(objInfoReportDisplay.InfoDetails.Replace("\r\n", "")));
                                    }
                                    break;
                                default:
                                    // Main reports are preferred. Compact M2M reports are used
                                    // only when no main report exists.
                                    if (reportItem.MainReports.Count > 0)
                                    {
                                        MainReportDisplay objReportDisplay = new MainReportDisplay();
                                        objReportDisplay.MainReportCore = reportItem.MainReports[0];
                                        filename.Write(Utilities.EscapeForCSV(objReportDisplay.LandmarkDisplay));
                                        filename.Write(",");
                                        filename.Write(objReportDisplay.MainReportCore.Latitude.ToString());
                                        filename.Write(",");
                                        filename.Write(objReportDisplay.MainReportCore.Longitude.ToString());
                                        filename.Write(",");
                                        // A null direction leaves its cell empty while keeping the
                                        // column count.
                                        if (objReportDisplay.Direction != null)
                                        {
                                            filename.Write(Utilities.EscapeForCSV(objReportDisplay.Direction));
                                        }
                                        filename.Write(",");
                                        if (objReportDisplay.Speed.ToString() != null)
                                        {
                                            filename.Write(objReportDisplay.Speed.ToString());
                                        }
                                        // These commas leave the ten trip and OtherInfo columns
                                        // empty for main reports.
                                        filename.Write(",");
                                        filename.Write(",");
                                        filename.Write(",,,,,,,,,");
                                        filename.WriteLine();
                                    }
                                    else if (reportItem.M2M_ReportCompacts.Count > 0)
                                    {
                                        // Same layout as the main report branch, with the compact
                                        // report's own direction display.
                                        M2MReportDisplay objReportDisplay = new M2MReportDisplay();
                                        objReportDisplay.M2MReportCore = reportItem.M2M_ReportCompacts[0];
                                        filename.Write(Utilities.EscapeForCSV(objReportDisplay.LandmarkDisplay));
                                        filename.Write(",");
                                        filename.Write(objReportDisplay.M2MReportCore.Latitude.ToString());
                                        filename.Write(",");
                                        filename.Write(objReportDisplay.M2MReportCore.Longitude.ToString());
                                        filename.Write(",");
                                        if (objReportDisplay.DirectionDisplay != null)
                                        {
                                            filename.Write(Utilities.EscapeForCSV(objReportDisplay.DirectionDisplay));
                                        }
                                        filename.Write(",");
                                        if (objReportDisplay.Speed.ToString() != null)
                                        {
                                            filename.Write(objReportDisplay.Speed.ToString());
                                        }
                                        filename.Write(",");
                                        filename.Write(",");
                                        filename.Write(",,,,,,,,,");
                                        filename.WriteLine();
                                    }
                                    break;
                            }
                            nLocReportIndex++;
                            // The percentage is fractional here, so 25 of 200 rows gives 12.5.
                            dPerc = ((double)nLocReportIndex / (double)nMaxLocReport) * 100;
                            if (genProgressDialog != null)
                            {
                                this.Dispatcher.Invoke(new Action<String, double>(SetGeneralProgressDescriptionValue), this.FindResource("ExportingReports").ToString(), dPerc);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed row is logged and counted. Once ten rows have failed, the
                            // break below skips the device's remaining rows, and the export moves
                            // on to the next device.
                            objMainLogging.Error("An error occurred at MainWindow.ExportCheckedDevicesReports Ex5. " + ex.Message);
                            nRetry++;
                        }
                        if (nRetry >= nMaxRetry)
                        {
                            break;
                        }
                    }
                    #endregion
                    // Each device's clients are closed before the next device creates new ones.
                    objDevClient.Close();
                    objDevGroupClient.Close();
                    objLrClient.Close();
                }

                // The shared zone client and the writer are closed only after every device has
                // been processed.
                objZoneServiceClient.Close();
                filename.Close();
            }
            catch (Exception ex)
            {
                // The error is logged with its message only and then rethrown to the caller.
                objMainLogging.Error("An error occurred at MainWindow.ExportCheckedDevicesReports. " + ex.Message);
                throw ex;
            }
            finally
            {
                // Closes the writer after success, after an error, or after the early return.
                if (filename != null)
                {
                    filename.Close();
                }
            }
        }       
    }
}
