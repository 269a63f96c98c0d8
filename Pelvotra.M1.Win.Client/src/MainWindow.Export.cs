/*
 * Exports the location reports of one device or asset to CSV files: an optional header file that
 * summarises the device, and a content file with one row per report. Summary values come from the
 * window's display lists, the selected tree item and the odometer and last-trip helpers. Reports
 * are fetched page by page through service clients that share one HTTP binding and endpoint, and
 * are collected into a single list before any row is written. Each row's columns depend on the
 * report type. Retrieval loops and the row loop each give up after ten failed attempts. Progress
 * goes to the general progress dialog through the window's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pelvotra.M1.Win.Client
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Writes "&lt;sFileNameContent&gt;.csv", plus "&lt;sFileNameHeader&gt;.csv" when a header
        /// name is given, and returns the device, header lines and fetched reports. For an asset,
        /// nDeviceID is the asset ID. The total-count calls use dtXStart and dtXEnd, while the page
        /// calls read the fields dtStartFilter and dtEndFilter, so both pairs must be set before
        /// calling. sXLandmark must not be null because its Length is read.
        /// </summary>
        private ExportedDeviceData ExportAssetDeviceReports(string sFileNameHeader, string sFileNameContent, System.DateTime dtXStart, System.DateTime dtXEnd, int nDeviceID, bool bIsAsset, int eFilterReportType, string sXLandmark, bool bIsAlertsOnly)
        { 
            // Stays null on the early returns for an asset export with no tree selection, so
            // callers must handle a null result.
            ExportedDeviceData CurrentExportedDeviceData = null;

            // Opened before the try so the finally block can dispose it on every path. Passing
            // false overwrites any existing file, and Encoding.UTF8 writes a byte-order mark at
            // the start.
            System.IO.StreamWriter swFileContent = new System.IO.StreamWriter(sFileNameContent + ".csv", false, System.Text.Encoding.UTF8);
            try
            {
                // Failure counter shared by every paging loop and by the row-writing loop; each of
                // them resets it to zero before it starts.
                int nCountReport = 0;
                // Limit on failures: ten failed page requests end a retrieval loop, and ten failed
                // rows end the writing loop.
                int nRetryCount = 10;
                System.IO.StreamWriter swFileHeader = null;
                // Left null when no header file is written, and passed on as null into the
                // returned ExportedDeviceData.
                System.Collections.Generic.List<string> lsHeaderInformation = null;

                // Set only when a matching display object is found; otherwise the result carries a
                // null device.
                Pelvotra.M1.Core.Device MyDevice = null;
                
                #region Header File
                // The whole summary block, including odometer and last-trip lookups, is skipped
                // when the header file name is null or empty.
                if (!System.String.IsNullOrEmpty(sFileNameHeader))
                {
                    swFileHeader = new System.IO.StreamWriter(sFileNameHeader + ".csv", false, System.Text.Encoding.UTF8);
                    int nDeviceIDTemp = nDeviceID;

                    // For an asset, nDeviceID is matched against AssetCore.ID below, so the
                    // odometer and last-trip lookups switch to the ID of the device on the
                    // selected tree item.
                    if (bIsAsset && selectedTreeItem != null && selectedTreeItem.DeviceCore != null)
                        nDeviceIDTemp = selectedTreeItem.DeviceCore.ID;

                    string sDeviceName = "";
                    string sAssetPlateNo = "";
                    string sCompanyName = "";
                    string sAssigneeInformation = "";
                    string sOdometerInformation = "";
                    // Both odometers and the last trip report are looked up with the possibly
                    // substituted ID, not the raw nDeviceID.
                    float tOdometer = getOdometerForDevice(nDeviceIDTemp);
                    float tTripOdometer = getTripOdometerForDevice(nDeviceIDTemp);
                    Pelvotra.M1.Core.LocationReport MyLocationReport = geLastTripReportForDevice(nDeviceIDTemp);
                    string sLastTripReport = "";

                    #region Operations to get each header or information
                    DeviceDisplay deviceDisplay = null;
                    BusinessDisplayObject assetDisplay = null;
                    if (!bIsAsset)
                    {
                        // Matches the device by ID in the assigned-device list. If none matches,
                        // the name stays empty and MyDevice stays null, but the header file is
                        // still written.
                        deviceDisplay = (from DeviceDisplay dx in devAssignedDisplayList where dx.ID == nDeviceID select dx).ToList<DeviceDisplay>().FirstOrDefault<DeviceDisplay>();
                        if (deviceDisplay != null)
                        {
                            sDeviceName = deviceDisplay.Name;
                            MyDevice = deviceDisplay.DeviceCore;
                        }
                    }
                    else if (bIsAsset && selectedTreeItem != null && selectedTreeItem.DeviceCore != null)
                    {
                        // The asset is only checked for existence in the business list; the name
                        // and device come from the selected tree item, not from the matched asset.
                        assetDisplay = (from BusinessDisplayObject asset in bussDisplayList where asset.AssetCore.ID == nDeviceID select asset).ToList<BusinessDisplayObject>().FirstOrDefault<BusinessDisplayObject>();
                        if (assetDisplay != null)
                        {
                            sDeviceName = selectedTreeItem.DeviceCore.Name;
                            MyDevice = selectedTreeItem.DeviceCore;
                        }
                    }

                    Pelvotra.M1.Business.Vehicle defaultSelectedVehicle = null;
                    if (!bIsAsset && deviceDisplay != null && deviceDisplay.AssetCoreAssigned != null)
                    {
                        // Only the first vehicle of the assigned asset supplies the plate number,
                        // escaped so that commas in it stay inside one cell.
                        defaultSelectedVehicle = deviceDisplay.AssetCoreAssigned.Vehicles.FirstOrDefault<Pelvotra.M1.Business.Vehicle>();
                        if (defaultSelectedVehicle != null)
                            sAssetPlateNo = Utilities.EscapeForCSV(defaultSelectedVehicle.PlateNo);
                    }
                    else if (bIsAsset && selectedTreeItem != null && selectedTreeItem.AssetCore != null)
                    {
                        defaultSelectedVehicle = selectedTreeItem.AssetCore.Vehicles.FirstOrDefault<Pelvotra.M1.Business.Vehicle>();
                        if (defaultSelectedVehicle != null)
                            sAssetPlateNo = Utilities.EscapeForCSV(defaultSelectedVehicle.PlateNo);
                    }

                    if (!bIsAsset && deviceDisplay != null && deviceDisplay.Group_ID > 0)
                    {
                        // Looks the company name up in the cached device groups by the display's
                        // Group_ID. Group_ID of zero or less leaves the company cell empty.
                        Pelvotra.M1.Core.Device_Group deviceGroupCore = (from Pelvotra.M1.Core.Device_Group grp in StaticFields.CacheKnownDevGroups where grp.ID == deviceDisplay.Group_ID select grp).FirstOrDefault<Pelvotra.M1.Core.Device_Group>();
                        sCompanyName = Utilities.EscapeForCSV(deviceGroupCore.Name);
                    }
                    else if (bIsAsset && selectedTreeItem != null && selectedTreeItem.DeviceCore != null)
                    { 
                        if (selectedTreeItem.DeviceCore.Group_ID > 0 && selectedTreeItem.DeviceCore.Group_ID != null)
                        {
                            Pelvotra.M1.Core.Device_Group deviceGroupCore = (from Pelvotra.M1.Core.Device_Group grp in StaticFields.CacheKnownDevGroups where grp.ID == selectedTreeItem.DeviceCore.Group_ID select grp).FirstOrDefault<Pelvotra.M1.Core.Device_Group>();
                            sCompanyName = Utilities.EscapeForCSV(deviceGroupCore.Name);
                        }
                    }

                    // Custom info from the device core becomes the assignee cell. It is escaped
                    // when the header lines are built, not here.
                    if (!bIsAsset && deviceDisplay != null && !System.String.IsNullOrEmpty(deviceDisplay.DeviceCore.CustomInfo))
                        sAssigneeInformation = deviceDisplay.DeviceCore.CustomInfo;
                    else if (bIsAsset && selectedTreeItem != null && selectedTreeItem.DeviceCore != null && !System.String.IsNullOrEmpty(selectedTreeItem.DeviceCore.CustomInfo))
                        sAssigneeInformation = selectedTreeItem.DeviceCore.CustomInfo;
                    #endregion

                    // Not escaped, so the comma inside splits it across cells. For example,
                    // "Device Odo: 1200.5, Current Trip Odo: 30" fills "Device Odo: 1200.5" and "
                    // Current Trip Odo: 30" after the "Odometer:" label. The floats are formatted
                    // with the current culture.
                    sOdometerInformation = "Device Odo: " + tOdometer + ", Current Trip Odo: " + tTripOdometer;

                    #region Operations for System Odometer and Trip Odometer
                    // A last-trip summary is produced only when the last report carries at least
                    // one trip report; only the first trip report is used.
                    if (MyLocationReport != null && MyLocationReport.TripReports.Count > 0)
                    {
                        // The display wrapper supplies the formatted landmark, time and duration
                        // values that the raw trip core does not expose.
                        TripReportDisplay tritTemp = new TripReportDisplay();
                        tritTemp.TripReportCore = MyLocationReport.TripReports[0];
                        // Builds a line of several cells. The start and end groups are wrapped in
                        // double quotes, so each landmark with its latitude and longitude stays in
                        // a single cell despite the commas inside it.
                        sLastTripReport = "Received: " + MyLocationReport.DateTime_Received.ToString() + ",Date and Time: " + MyLocationReport.DateTime_Actual.Value.ToString() + ",\"Start: " + tritTemp.Start_LandmarkDisplay + "," + tritTemp.TripReportCore.Start_Latitude.ToString() + "," + tritTemp.TripReportCore.Start_Longitude.ToString() + "\",\"End: " + tritTemp.End_LandmarkDisplay + "," + tritTemp.TripReportCore.End_Latitude.ToString() + "," + tritTemp.TripReportCore.End_Longitude.ToString() + "\",Start Time: " + tritTemp.Start_Time + ",End Time: " + tritTemp.End_Time + ",Total Time: " + tritTemp.Trip_TimeDisplay + ",Idle Time: " + tritTemp.Idle_TimeDisplay + ",Distance: " + tritTemp.Trip_Distance.ToString() + ",Max Speed: " + tritTemp.Max_Speed.ToString() + ",Avg Speed: " + tritTemp.Avg_Speed.ToString();
                    }
                    #endregion

                    #region Writing to Header File
                    if (!System.String.IsNullOrEmpty(sFileNameHeader))
                    {
                        // Six lines, each a label cell followed by its value. The assignee is the
                        // only value escaped at this point; the plate and company were escaped
                        // when they were read.
                        lsHeaderInformation = new System.Collections.Generic.List<string>()
                    {
                        "Device Name:," + sDeviceName,
                        "Plate No:," + sAssetPlateNo,
                        "Company:," + sCompanyName,
                        "Assignee:," + Utilities.EscapeForCSV(sAssigneeInformation),
                        "Odometer:," + sOdometerInformation,
                        "Last Trip Report:," + sLastTripReport
                    };

                        foreach (string sHeader in lsHeaderInformation)
                        {
                            swFileHeader.Write(sHeader);
                            swFileHeader.WriteLine();
                        }

                        // The header file is finished and closed here, before the content file
                        // gets any data.
                        swFileHeader.Close();
                    }
	                #endregion
                }
                #endregion

                #region Content File
                #region Headers
                // Header row of the content file, with 22 columns in a fixed order that every data
                // row below must match. The first two titles are literal and the rest come from
                // window resources, so a missing resource key throws and aborts the export.
                swFileContent.Write("SequenceNo");
                swFileContent.Write(",");
                swFileContent.Write("Received");
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColDateTime").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColReportType").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColAlertStatus").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColAlertComments").ToString());

                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColLocStart").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColCoordStartLat").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColCoordStartLong").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColMovDirection").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColMovSpeed").ToString());

                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColEndLocation").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColEndCoordLat").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColEndCoordLong").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColStartTime").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColEndTime").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColTripTotalTime").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColTripIdleTime").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColTripDistance").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColTripMaxSpeed").ToString());
                swFileContent.Write(",");
                swFileContent.Write(this.FindResource("ExportColTripAvgSpeed").ToString());
                swFileContent.Write(",");
                // WriteLine on the last title ends the header row, which is written even if no
                // reports are found later.
                swFileContent.WriteLine(this.FindResource("ExportColOtherInfo").ToString());
                #endregion

                #region Data Retrieval for Content File
                // Resets the dialog to 0% with the retrieval message. Invoke runs the update on
                // the window's dispatcher thread.
                if (genProgressDialog != null)
                    this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString(), 0);

                // All service clients share this binding. The one-day send and receive timeouts
                // allow very long requests. MTOM encoding is used, and both size limits are raised
                // to Int32.MaxValue so that large report pages are not rejected by WCF's default
                // 65536-byte message limit.
                System.ServiceModel.EndpointAddress endPointAddress = new System.ServiceModel.EndpointAddress(StaticFields.ServiceCoreHostAddress);
                System.ServiceModel.BasicHttpBinding basicHttpBinding = new System.ServiceModel.BasicHttpBinding();
                basicHttpBinding.ReceiveTimeout = new TimeSpan(1, 0, 0, 0);
                basicHttpBinding.SendTimeout = new TimeSpan(1, 0, 0, 0);
                basicHttpBinding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                basicHttpBinding.UseDefaultWebProxy = true;
                basicHttpBinding.TextEncoding = System.Text.Encoding.UTF8;
                basicHttpBinding.MaxBufferSize = Int32.MaxValue; // 2147483647 bytes
                basicHttpBinding.MaxReceivedMessageSize = (long)Int32.MaxValue;

                Pelvotra.M1.Win.Client.MiveRio.DeviceServiceClient DeviceMyServices = new Pelvotra.M1.Win.Client.MiveRio.DeviceServiceClient(basicHttpBinding, endPointAddress);
                Pelvotra.M1.Win.Client.MiveRio.DeviceGroupServiceClient DevGroupServices = new Pelvotra.M1.Win.Client.MiveRio.DeviceGroupServiceClient(basicHttpBinding, endPointAddress);
                Pelvotra.M1.Win.Client.MiveRio.LocationReportServiceClient LocationReportServices = new Pelvotra.M1.Win.Client.MiveRio.LocationReportServiceClient(basicHttpBinding, endPointAddress);
                
                // Every fetched report is held in memory until all pages are in; writing starts
                // only after retrieval finishes.
                List<Pelvotra.M1.Core.LocationReport> MyLocationReportList = new List<Pelvotra.M1.Core.LocationReport>();
                Pelvotra.M1.Core.LocationReport[] MyLocationReport__;

                // Joins the selected report types into a comma list, for example {1, 16, 0}
                // becomes "1,16,0" after the trailing comma is trimmed. With no selection it is
                // "-1". Only the filtered device branch sends this value.
                string sFilteredReportTypes = string.Empty;
                StringBuilder sbFilteredReportTypes = new StringBuilder();
                if (_selectedReportTypesFilter != null && _selectedReportTypesFilter.Count > 0)
                {
                    foreach (int nFilteredItem in _selectedReportTypesFilter)
                    {
                        sbFilteredReportTypes.Append(nFilteredItem);
                        sbFilteredReportTypes.Append(",");
                    }
                    sFilteredReportTypes = sbFilteredReportTypes.ToString();
                    if (sFilteredReportTypes.ToString().EndsWith(","))
                        sFilteredReportTypes = sFilteredReportTypes.Substring(0, sFilteredReportTypes.Length - 1);
                } 
                else
                {
                    sFilteredReportTypes = "-1";
                }

                // With no landmark text and a report type of -1, reports are fetched unfiltered.
                // Any other combination takes the filtered branch further down.
                if (sXLandmark.Length == 0 && eFilterReportType == -1)
                {
                    if (bIsAsset)
                    {
                        // An asset export with no tree selection closes the content file, leaving
                        // only its header row, and returns null.
                        if (selectedTreeItem == null)
                        {
                            swFileContent.Close();
                            return CurrentExportedDeviceData;
                        }
                        else
                        {
                            // For an asset with bIsAlertsOnly set, nothing is fetched, so the
                            // content file holds only its header row.
                            if (!bIsAlertsOnly)
                            {
                                int nProgress = 0;
                                int nPage = StaticFields.ExportMaxRetrieveCount;
                                int nTotalCountReport = 0;
                                // The total count bounds the paging loop and is the denominator
                                // for the progress percentage.
                                nTotalCountReport = LocationReportServices.GetTotalRecordsLocationReportsAsset(nDeviceID, dtXStart, dtXEnd);

                                int nCurrentCount = 0;
                                nCountReport = 0;
                                // Ends when all counted reports are fetched or after ten failures.
                                // A failed page does not advance nCurrentCount, so the same offset
                                // is requested again.
                                while (nCurrentCount < nTotalCountReport && nCountReport < nRetryCount)
                                {
                                    try
                                    {
                                        if (nCurrentCount + 1 < nTotalCountReport)
                                            nPage = StaticFields.ExportMaxRetrieveCount;

                                        // Asks for 100 records starting at offset nCurrentCount.
                                        MyLocationReport__ = LocationReportServices.GetLocationReportAsset(nDeviceID, nCurrentCount, 100, dtStartFilter, dtEndFilter);

                                        // An empty page jumps the offset to the total, which ends
                                        // the loop when the service returns fewer records than it
                                        // counted.
                                        if (MyLocationReport__.Count() == 0)
                                            nCurrentCount = nTotalCountReport;
                                        else
                                            nCurrentCount += MyLocationReport__.Count();

                                        // The loop condition guarantees a positive total here, so
                                        // there is no division by zero. For example, 250 of 1000
                                        // gives 25.
                                        nProgress = (int)(((double)nCurrentCount / (double)nTotalCountReport) * 100.0);
                                        if (genProgressDialog != null)
                                            this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString() + " " + nCurrentCount.ToString() + "/" + nTotalCountReport.ToString(), nProgress);

                                        foreach (Pelvotra.M1.Core.LocationReport oLocationReport in MyLocationReport__)
                                        {
                                            MyLocationReportList.Add(oLocationReport);
                                        }
                                    }
                                    catch (System.Exception Ex1)
                                    {
                                        // Logs the failure and counts it toward the limit of ten;
                                        // the loop then retries the same offset.
                                        objMainLogging.Error("An error occurred at MainWindow.ExportAssetDeviceReports Ex1. " + Ex1.Message + Ex1.StackTrace);
                                        nCountReport++;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!bIsAlertsOnly)
                        {
                            int nTotalCountReport = 0;
                            // Unfiltered device count over dtXStart to dtXEnd.
                            nTotalCountReport = LocationReportServices.GetTotalRecordsLocationReportsDevice(nDeviceID, dtXStart, dtXEnd);

                            int nCurrentCount = 0;
                            if (genProgressDialog != null)
                                this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString(), 0);

                            int nProgress = 0;

                            int nActualCount = StaticFields.ExportMaxRetrieveCount;

                            nCountReport = 0;
                            while (nCurrentCount < nTotalCountReport && nCountReport < nRetryCount)
                            {
                                try
                                {
                                    // Requests ExportMaxRetrieveCount while at least two records
                                    // remain, and the exact remainder otherwise. For example, with
                                    // a total of 501 and a maximum of 500, the first page starts
                                    // at 0 and asks for 500, then at offset 500 it asks for 1.
                                    if (nCurrentCount + 1 < nTotalCountReport)
                                        nActualCount = StaticFields.ExportMaxRetrieveCount;
                                    else
                                        nActualCount = nTotalCountReport - nCurrentCount;

                                    // Fetches one page of device reports; the records returned are
                                    // appended to the list below.
                                    MyLocationReport__ = LocationReportServices.GetLocationReportDevice(nDeviceID, nCurrentCount, nActualCount, dtStartFilter, dtEndFilter, true);

                                    // Handles an empty page the same way as the asset loop, so a
                                    // short result set cannot loop forever.
                                    if (MyLocationReport__.Count() == 0)
                                        nCurrentCount = nTotalCountReport;
                                    else
                                        nCurrentCount += MyLocationReport__.Count();

                                    // Progress percentage, for example 400 of 1600 gives 25.
                                    nProgress = (int)(((double)nCurrentCount / (double)nTotalCountReport) * 100.0);
                                    if (genProgressDialog != null)
                                        this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString() + " " + nCurrentCount.ToString() + "/" + nTotalCountReport.ToString(), nProgress);

                                    foreach (Pelvotra.M1.Core.LocationReport oLocationReport in MyLocationReport__)
                                    {
                                        MyLocationReportList.Add(oLocationReport);
                                    }
                                }
                                catch (System.Exception Ex2)
                                {
                                    objMainLogging.Error("An error occurred at MainWindow.ExportAssetDeviceReports Ex2. " + Ex2.Message + Ex2.StackTrace);
                                    nCountReport++;
                                }
                            }
                        }
                        else
                        {
                            // Alerts-only device export makes a single call with no paging or
                            // progress updates, and replaces the list with its result.
                            MyLocationReportList = LocationReportServices.GetAlertLocationReportDeviceInOtherFilter(nDeviceID, 0, 0, eFilterReportType, sXLandmark).ToList<Pelvotra.M1.Core.LocationReport>();
                        }
                    }
                }
                else
                {
                    if (bIsAsset)
                    {
                        if (selectedTreeItem == null)
                        {
                            swFileContent.Close();
                            return CurrentExportedDeviceData;
                        }
                        else
                        {
                            // This filtered asset path uses the same count and page calls as the
                            // unfiltered asset path; the report-type and landmark filters are not
                            // passed to them.
                            int nCountReportTemp = LocationReportServices.GetTotalRecordsLocationReportsAsset(nDeviceID, dtXStart, dtXEnd);
                            
                            int nCurrentCount = 0;
                            if (genProgressDialog != null)
                                this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString(), 0);

                            int nProgress = 0;

                            int nPageToRetrieve = StaticFields.ExportMaxRetrieveCount;
                            nCountReport = 0;
                            while (nCurrentCount < nCountReportTemp && nCountReport < nRetryCount)
                            {
                                try
                                {
                                    // Same page-size rule as the device loop: the full page size
                                    // while two or more records remain, and the exact remainder
                                    // otherwise.
                                    if (nCurrentCount + 1 < nCountReportTemp)
                                        nPageToRetrieve = StaticFields.ExportMaxRetrieveCount;
                                    else
                                        nPageToRetrieve = nCountReportTemp - nCurrentCount;

                                    MyLocationReport__ = LocationReportServices.GetLocationReportAsset(nDeviceID, nCurrentCount, nPageToRetrieve, dtStartFilter, dtEndFilter);
                                    // Added before the empty check; an empty page adds nothing and
                                    // then forces the loop to end.
                                    nCurrentCount += MyLocationReport__.Count();

                                    if (MyLocationReport__.Count() == 0)
                                        nCurrentCount = nCountReportTemp;

                                    // Percentage of the asset total fetched so far, shown beside
                                    // the running count.
                                    nProgress = (int)(((double)nCurrentCount / (double)nCountReportTemp) * 100.0);
                                    if (genProgressDialog != null)
                                        this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString() + " " + nCurrentCount.ToString() + "/" + nCountReportTemp.ToString(), nProgress);

                                    foreach (Pelvotra.M1.Core.LocationReport oLocationReport in MyLocationReport__)
                                    {
                                        MyLocationReportList.Add(oLocationReport);
                                    }
                                }
                                catch (System.Exception Ex3)
                                {
                                    // Logs and counts the failure; the offset is unchanged, so the
                                    // page is retried.
                                    objMainLogging.Error("An error occurred at MainWindow.ExportAssetDeviceReports Ex3. " + Ex3.Message + Ex3.StackTrace);
                                    nCountReport++;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!bIsAlertsOnly)
                        {
                            int nTotalCountReport = 0;
                            // The filtered count takes the report type, the window field
                            // sLandmarkFilter and the joined type list, so the total matches what
                            // the filtered page call below returns.
                            nTotalCountReport = LocationReportServices.GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilter(nDeviceID, 0, 100, dtXStart, dtXEnd, eFilterReportType, sLandmarkFilter, sFilteredReportTypes);
                            
                            int nCurrentCount = 0;
                            if (genProgressDialog != null)
                                this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString(), 0);

                            int nProgress = 0;

                            int nPageToRetrieve = StaticFields.ExportMaxRetrieveCount;
                            nCountReport = 0;
                            // Ends when all counted reports are fetched or after ten failed
                            // requests.
                            while (nCurrentCount < nTotalCountReport && nCountReport < nRetryCount)
                            {
                                try
                                {
                                    if (nCurrentCount + 1 < nTotalCountReport)
                                        nPageToRetrieve = StaticFields.ExportMaxRetrieveCount;
                                    else
                                        nPageToRetrieve = nTotalCountReport - nCurrentCount;

                                    // Sends the same filters as the count call, using the current
                                    // offset and page size.
                                    MyLocationReport__ = LocationReportServices.GetLocationReportDeviceInBetweenDatesAndOtherFilter(nDeviceID, nCurrentCount, nPageToRetrieve, dtStartFilter, dtEndFilter, eFilterReportType, sLandmarkFilter, sFilteredReportTypes);
                                    nCurrentCount += MyLocationReport__.Count();

                                    // An empty page ends the loop even when fewer records arrived
                                    // than counted.
                                    if (MyLocationReport__.Count() == 0)
                                        nCurrentCount = nTotalCountReport;

                                    nProgress = (int)(((double)nCurrentCount / (double)nTotalCountReport) * 100.0);
                                    if (genProgressDialog != null)
                                        this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), this.FindResource("RetrievingReports").ToString() + " " + nCurrentCount.ToString() + "/" + nTotalCountReport.ToString(), nProgress);

                                    foreach (Pelvotra.M1.Core.LocationReport oLocationReport in MyLocationReport__)
                                    {
                                        MyLocationReportList.Add(oLocationReport);
                                    }
                                }
                                catch (System.Exception Ex4)
                                {
                                    objMainLogging.Error("An error occurred at MainWindow.ExportAssetDeviceReports Ex4. " + Ex4.Message + Ex4.StackTrace);
                                    nCountReport++;
                                }
                            }
                        }
                        else
                        {
                            // Same single alerts call as the unfiltered device branch, again with
                            // no paging.
                            MyLocationReportList = LocationReportServices.GetAlertLocationReportDeviceInOtherFilter(nDeviceID, 0, 0, eFilterReportType, sXLandmark).ToList<Pelvotra.M1.Core.LocationReport>();
                        }
                    }
                } 
                #endregion

                #region Write for Content File
                // Denominator for write progress. When the list is empty the loop below never
                // runs, so no division by zero happens.
                int MyLocationReportListCount = MyLocationReportList.Count();
                int nCountProcessed = 0;
                double nProgressValue = 0;

                // Used only for type-16 reports, with one service call per such row.
                Pelvotra.M1.Win.Client.MiveRio.ZoneServiceClient ZoneServices = new Pelvotra.M1.Win.Client.MiveRio.ZoneServiceClient(basicHttpBinding, endPointAddress);

                // From here the counter counts rows that failed to write, not failed requests.
                nCountReport = 0;
                foreach (Pelvotra.M1.Core.LocationReport oLocationReportTemp in MyLocationReportList)
                {
                    try
                    {
                        // The first three cells are the sequence, the received time and the actual
                        // time. If either time is null, .Value throws and the row-level catch
                        // below ends the partial line.
                        swFileContent.Write(oLocationReportTemp.Sequence);
                        swFileContent.Write(",");
                        swFileContent.Write(Utilities.EscapeForCSV(oLocationReportTemp.DateTime_Received.Value.ToString()));
                        swFileContent.Write(",");
                        swFileContent.Write(Utilities.EscapeForCSV(oLocationReportTemp.DateTime_Actual.Value.ToString()));
                        swFileContent.Write(",");

                        // For type 16, the report's zone transaction is looked up and the zone
                        // name from zoneList is appended, giving "<HeaderString> (<ZoneName>) ".
                        // The plain header string is written when the transaction, the list or the
                        // zone is missing.
                        if (oLocationReportTemp.Type == 16)
                        {
                            Pelvotra.M1.Core.RL_Zone_LocationReport_Transaction zoneTrans = ZoneServices.GetSingleZoneTransaction(oLocationReportTemp.ID);
                            if (zoneTrans != null && zoneList != null)
                            {
                                Pelvotra.M1.Core.Zone zone = zoneList.Where(z => z.ID == zoneTrans.ZoneID).FirstOrDefault();
                                if (zone != null)
                                {
                                    swFileContent.Write(Utilities.EscapeForCSV(oLocationReportTemp.HeaderString + " (" + zone.ZoneName + ") "));
                                }
                                else
                                {
                                    swFileContent.Write(Utilities.EscapeForCSV(oLocationReportTemp.HeaderString));
                                }
                            }
                            else
                            {
                                swFileContent.Write(Utilities.EscapeForCSV(oLocationReportTemp.HeaderString));
                            }
                        }
                        else
                        {
                            swFileContent.Write(Utilities.EscapeForCSV(oLocationReportTemp.HeaderString));
                        }

                        swFileContent.Write(",");

                        // AlertFlag is a nullable bool: true writes "Not Confirmed", false writes
                        // "Confirmed", and null leaves the alert-status cell empty.
                        if (oLocationReportTemp.AlertFlag == true)
                            swFileContent.Write("Not Confirmed");
                        else if (oLocationReportTemp.AlertFlag == false)
                            swFileContent.Write("Confirmed");

                        swFileContent.Write(",");

                        // The comments cell is filled only for reports that carry an alert flag.
                        if (oLocationReportTemp.AlertFlag != null)
                            swFileContent.Write(Utilities.EscapeForCSV(oLocationReportTemp.OtherInfo));

                        swFileContent.Write(",");

                        // The remaining columns depend on the type: 1 fills the trip columns, 0
                        // puts info details in the last column, and any other type fills the start
                        // location, direction and speed.
                        switch (oLocationReportTemp.Type)
                        {
                            case 1: //Trip Report
                                {
                                    // Fills start landmark, latitude and longitude, leaves
                                    // direction and speed empty, then writes the end location,
                                    // times, durations, distance and speeds. The final comma
                                    // leaves the other-info cell empty.
                                    try
                                    {
                                        TripReportDisplay sTempReport = new TripReportDisplay();
                                        // Only the first trip report is exported. An empty list
                                        // throws an exception that is not a null reference, so it
                                        // reaches the row-level catch instead of the one below.
                                        sTempReport.TripReportCore = oLocationReportTemp.TripReports[0];

                                        swFileContent.Write(Utilities.EscapeForCSV(sTempReport.Start_LandmarkDisplay));
                                        swFileContent.Write(",");
                                        swFileContent.Write(sTempReport.TripReportCore.Start_Latitude.ToString());
                                        swFileContent.Write(",");
                                        swFileContent.Write(sTempReport.TripReportCore.Start_Longitude.ToString());
                                        swFileContent.Write(",");
                                        swFileContent.Write(",");
                                        swFileContent.Write(",");
                                        swFileContent.Write(Utilities.EscapeForCSV(sTempReport.End_LandmarkDisplay));
                                        swFileContent.Write(",");
                                        swFileContent.Write(sTempReport.TripReportCore.End_Latitude.ToString());
                                        swFileContent.Write(",");
                                        swFileContent.Write(Utilities.EscapeForCSV(sTempReport.TripReportCore.End_Longitude.ToString()));
                                        swFileContent.Write(",");
                                        swFileContent.Write(Utilities.EscapeForCSV(sTempReport.Start_Time));
                                        swFileContent.Write(",");
                                        swFileContent.Write(Utilities.EscapeForCSV(sTempReport.End_Time));
                                        swFileContent.Write(",");
                                        swFileContent.Write(Utilities.EscapeForCSV(sTempReport.Trip_TimeDisplay));
                                        swFileContent.Write(",");
                                        swFileContent.Write(Utilities.EscapeForCSV(sTempReport.Idle_TimeDisplay));
                                        swFileContent.Write(",");
                                        swFileContent.Write(sTempReport.Trip_Distance.ToString());
                                        swFileContent.Write(",");
                                        swFileContent.Write(sTempReport.Max_Speed.ToString());
                                        swFileContent.Write(",");
                                        swFileContent.Write(sTempReport.Avg_Speed.ToString());
                                        swFileContent.Write(",");
                                    }
                                    catch (System.NullReferenceException Ex)
                                    {
                                        // Only null references are handled here. The row is still
                                        // ended by the WriteLine after the catch, so it may have
                                        // fewer cells.
                                        objMainLogging.Error("An error occurred at MainWindow.ExportAssetDeviceReports Trip Report. " + Ex.Message);
                                    }

                                    swFileContent.WriteLine(System.String.Empty);
                                    break;
                                }
                            case 0: //Info Report
                                {
                                    // When the bExcludeInfoReports field is set, info rows keep
                                    // only their first six cells.
                                    if (!bExcludeInfoReports)
                                    {
                                        InfoReportDisplay sInfoReport = new InfoReportDisplay();

                                        // Fifteen commas skip the location and trip columns, so
                                        // the details land in column 22, the other-info column.
                                        swFileContent.Write(",,,,,,,,,,,,,,,");

                                        if (oLocationReportTemp.InfoReports.Count > 0)
                                        {
                                            sInfoReport.InfoReportCore = oLocationReportTemp.InfoReports[0];

                                            // Removes CRLF pairs so that multi-line details do not
                                            // split the CSV row; only the first info report is
                                            // used.
                                            swFileContent.WriteLine(Utilities.EscapeForCSV(sInfoReport.InfoDetails.Replace("\r\n", "")));
                                        }
                                        else
                                            swFileContent.WriteLine(",");
                                    }
                                    else
                                    {
                                        swFileContent.WriteLine(System.String.Empty);
                                    }
                                    break;
                                }
                            default:
                                {
                                    // A main report is used first; M2M compact reports are tried
                                    // only when there are none.
                                    if (oLocationReportTemp.MainReports.Count > 0)
                                    {
                                        MainReportDisplay singleMainReportDisplay = new MainReportDisplay();
                                        singleMainReportDisplay.MainReportCore = oLocationReportTemp.MainReports[0];

                                        // Fills landmark, latitude, longitude, direction and
                                        // speed, then pads the end-location and trip columns with
                                        // empty cells before ending the row.
                                        swFileContent.Write(Utilities.EscapeForCSV(singleMainReportDisplay.LandmarkDisplay));
                                        swFileContent.Write(",");
                                        swFileContent.Write(singleMainReportDisplay.MainReportCore.Latitude.ToString());
                                        swFileContent.Write(",");
                                        swFileContent.Write(singleMainReportDisplay.MainReportCore.Longitude.ToString());
                                        swFileContent.Write(",");
                                        if (singleMainReportDisplay.Direction != null)
                                            swFileContent.Write(Utilities.EscapeForCSV(singleMainReportDisplay.Direction));
                                        swFileContent.Write(",");
                                        if (singleMainReportDisplay.Speed.ToString() != null)
                                            swFileContent.Write(singleMainReportDisplay.Speed.ToString());
                                        swFileContent.Write(",");
                                        //End-Location
                                        swFileContent.Write(",");
                                        swFileContent.Write(",");
                                        //Trip Info
                                        swFileContent.Write(",,,,,,,,,");

                                        swFileContent.WriteLine(System.String.Empty);
                                    }
                                    else if (oLocationReportTemp.M2M_ReportCompacts.Count > 0)
                                    {
                                        // Same layout as the main-report branch, but reads
                                        // M2MReportCore and DirectionDisplay.
                                        M2MReportDisplay singleMainReportDisplay = new M2MReportDisplay();
                                        singleMainReportDisplay.M2MReportCore = oLocationReportTemp.M2M_ReportCompacts[0];

                                        swFileContent.Write(Utilities.EscapeForCSV(singleMainReportDisplay.LandmarkDisplay));
                                        swFileContent.Write(",");
                                        swFileContent.Write(singleMainReportDisplay.M2MReportCore.Latitude.ToString());
                                        swFileContent.Write(",");
                                        swFileContent.Write(singleMainReportDisplay.M2MReportCore.Longitude.ToString());
                                        swFileContent.Write(",");
                                        if (singleMainReportDisplay.DirectionDisplay != null)
                                            swFileContent.Write(Utilities.EscapeForCSV(singleMainReportDisplay.DirectionDisplay));
                                        swFileContent.Write(",");
                                        if (singleMainReportDisplay.Speed.ToString() != null)
                                            swFileContent.Write(singleMainReportDisplay.Speed.ToString());
                                        swFileContent.Write(",");
                                        //End-Location
                                        swFileContent.Write(",");
                                        swFileContent.Write(",");
                                        //Trip Info
                                        swFileContent.Write(",,,,,,,,,");

                                        swFileContent.WriteLine(System.String.Empty);
                                    }

                                    break;
                                }
                        }

                        // Counts only rows written without an exception, for example 50 of 200
                        // gives 25.0. The dialog shows the exporting message with this value.
                        nCountProcessed++;
                        nProgressValue = (((double)nCountProcessed / (double)MyLocationReportListCount) * 100.0);
                        if (genProgressDialog != null)
                            this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), this.FindResource("ExportingReports").ToString(), nProgressValue);

                    }
                    catch (System.Exception Ex)
                    {
                        // Ends the partial line so the next report starts on a new row, logs the
                        // error and counts it toward the limit.
                        swFileContent.WriteLine(System.String.Empty);
                        objMainLogging.Error("An error occurred at MainWindow.ExportAssetDeviceReports Ex5. " + Ex.Message);
                        nCountReport++;
                    }

                    // After ten failed rows, writing stops. Rows already written stay in the file,
                    // and the method still returns normally with the full report list.
                    if (nCountReport >= nRetryCount)
                        break;
                }

                #endregion

                // Finishes the content file before the result is built. The later Dispose on the
                // closed writer does nothing more.
                swFileContent.Close();

                // The report list includes reports whose rows failed or were skipped. The header
                // lines are null when no header file was requested.
                CurrentExportedDeviceData = (new ExportedDeviceData(MyDevice, lsHeaderInformation, MyLocationReportList));
                #endregion
            }
            catch (System.Exception Ex)
            {
                // The stack trace is logged here because throw Ex restarts the rethrown
                // exception's trace at this method.
                objMainLogging.Error("An error occurred at MainWindow.ExportAssetDeviceReports for single device. " + Ex.Message + Ex.StackTrace);
                throw Ex;
            }
            finally
            {
                // Runs on every exit, including the early asset returns and the rethrow, so the
                // content file handle is released.
                if (swFileContent != null)
                    ((IDisposable)swFileContent).Dispose();
            }

            // Returns null only on the early asset returns; otherwise it returns the data built
            // after the content file was closed.
            return CurrentExportedDeviceData;
        }
    }
}
