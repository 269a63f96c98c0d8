/*
 * Queries the report service for three things about a device: its current odometer, its odometer
 * counted from the latest initial-odometer baseline, and its newest trip report. It also holds the
 * window's handlers for group check-all, map capture, the accounts dialog, the custom report
 * filter popup, the activity search box and the live-tracking search box. Each query method builds
 * its own report client, sends a SQL string to GetReport, closes the client in a finally block and
 * reads only the first returned row. The activity and live-tracking handlers work on
 * alActivityDevice and devAssignedDisplayList. They refresh the filtered activity view that
 * FillActivity creates.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Threading;


using System.Drawing;
using System.Diagnostics;

using System.Linq;
using System.Text;

using WPF.MDI;

using System.Data;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Windows.Markup;
using System.Xml.Serialization;
using System.Windows.Media;
using Microsoft.Win32;

using System.ServiceModel.Security;
using System.ServiceModel.Configuration;

using NLog;

using System.Resources;

using Pelvotra.M1.Core;

using Pelvotra.M1.Security;





using GMap.NET;
using GMap.NET.WindowsPresentation;

using Pelvotra.M1.Win.Client.TMReportService;

using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.HSSF.Record;
using NPOI.HSSF;
using Newtonsoft.Json;
using System.Timers;
namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region methods

        /// <summary>
        /// Returns the ComputedOdo value from the device's newest odometer row. If no table or no
        /// row comes back, it returns 0.
        /// </summary>
        private float getOdometerForDevice(int deviceID)
        {
            var odo = new DataTable();
            var odometerValue = 0f;
            TMReportService.ReportGenServiceClient serviceReport = null;
            if (serviceReport == null)
            {
                // The binding uses MTOM, UTF-8 and Int32.MaxValue buffer and message limits. Each
                // call opens a new client, and that client is closed after the single query.
                var address = new EndpointAddress(StaticFields.ServiceReportHostAddress);
                var binding = new BasicHttpBinding
                {
                    MessageEncoding = WSMessageEncoding.Mtom,
                    TextEncoding = Encoding.UTF8,
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue

                };
                serviceReport = new TMReportService.ReportGenServiceClient(binding, address);
            }

            // The inner subquery finds the newest DeviceOdometer DateTime for each device, and the
            // join keeps only that row for the requested ID. Each value is rounded and then
            // divided by 1000. ComputedOdo adds the initial value, or 0 through ISNULL when no
            // DeviceInitialOdometer row matches InitialOdoReference. For example, OdoValue 12000
            // and OdometerValue 3000 give 12 + 3 = 15.
            string myQuery = @"select a.id as DevID, a.name as DevName, b.DateTime, 
                            (Round(b.FixOdometerValue,0) / 1000) as FixOdometer, 
                            (round(b.OdometerValue,0) / 1000) as Odometer , (Round(di.OdoValue,0) / 1000) as [InitialOdo],
                            (ISNULL((Round(di.OdoValue,0) / 1000), 0) + (Round(b.OdometerValue,0) / 1000)) as [ComputedOdo] from device a inner join 
                            DeviceOdometer b on a.ID = b.device_id
                            inner join (    select a.id, max(b.DateTime) as maxdate from device a inner join
                            DeviceOdometer b on a.ID = b.device_id
                            group by a.ID ) tm on a.ID = tm.id and b.DateTime = tm.MaxDate
                            left join DeviceInitialOdometer di on di.InitialOdoID = b.InitialOdoReference 
                             where a.id = " + deviceID;

            // GetReport exceptions are not caught here. They reach the caller after the finally
            // block has closed the client.
            try
            {
                odo = serviceReport.GetReport(myQuery);
            }
            finally
            {
                Utilities.CloseClients(serviceReport);
            }

            if (odo != null)
            {
                var option = (from DataRow odoDr in odo.Rows
                              select odoDr).FirstOrDefault();

                if (option != null)
                {
                    // Because the initial value is wrapped in ISNULL, ComputedOdo is null only
                    // when OdometerValue is null. In that case InitialOdo is used, and if that is
                    // also null the result stays 0.
                    object compOdo = option["ComputedOdo"];
                    if (compOdo == DBNull.Value)
                        compOdo = option["InitialOdo"];
                    if (compOdo != DBNull.Value)
                        odometerValue = Convert.ToSingle(compOdo);
                }
            }
            return odometerValue;
        }


        /// <summary>
        /// Returns the latest initial odometer plus the trip distances recorded after it took
        /// effect. It falls back to the initial value, or to 0, when parts are missing.
        /// </summary>
        private float getTripOdometerForDevice(int deviceID)
        {
            var odo = new DataTable();
            var odometerValue = 0f;
            TMReportService.ReportGenServiceClient serviceReport = null;
            if (serviceReport == null)
            {
                var address = new EndpointAddress(StaticFields.ServiceReportHostAddress);
                var binding = new BasicHttpBinding
                {
                    MessageEncoding = WSMessageEncoding.Mtom,
                    TextEncoding = Encoding.UTF8,
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue

                };
                serviceReport = new TMReportService.ReportGenServiceClient(binding, address);
            }

            // The baseline is the device's DeviceInitialOdometer row with the latest
            // DateTime_Effective, with ties broken by the highest InitialOdoID. The trip part sums
            // Trip_Distance over Type 1 location reports that have a TripReport and whose
            // DateTime_Actual is later than that baseline. For example, a baseline of 50000 with
            // trips of 1200 and 800 gives 50 + Round(2000)/1000 = 52.
            string myQuery = @"
                            select 
                            (Round(trip.TotalTrip_Distance,0) / 1000) as [TripOdo], 
                            ((Round(di.OdoValue,0) / 1000) + (Round(trip.TotalTrip_Distance,0) / 1000)) as [ComputedTripOdo],
                            (Round(di.OdoValue,0) / 1000) as [InitialOdo],
                            trip.TotalTrip_DateTime as [DateTime_TripReport]
                            from device a 
                            inner join
                            (
                                SELECT TOP 1 DeviceInitialOdometer.* FROM DeviceInitialOdometer
                                RIGHT JOIN
                                (select Device_ID, Max(DateTime_Effective) as MaxDateTime_Effective from DeviceInitialOdometer WHERE Device_ID = {0} Group BY Device_ID) as LastDeviceInitialOdometer
                                ON DeviceInitialOdometer.Device_ID = LastDeviceInitialOdometer.Device_ID AND DeviceinitialOdometer.DateTime_Effective = LastDeviceInitialOdometer.MaxDateTime_Effective
                                ORDER BY DateTime_Effective DESC, InitialOdoID DESC
                            )
                            di on a.ID = di.Device_ID
                            left join
                            (  					
								select
									SUM(ISNULL(Trip_Distance, 0)) as TotalTrip_Distance,
                                    MAX(DateTime_Actual) as TotalTrip_DateTIme,
									Device_ID
								from locationreport
								inner join TripReport on locationreport.ID = tripreport.Report_ID
								left join
                                (
                                    select di.DateTime_Effective as OdoDateTime, di.DateTime_Effective, a.ID as DevID from device a
                                    inner join
                                    (
										SELECT TOP 1 DeviceInitialOdometer.* FROM DeviceInitialOdometer
										RIGHT JOIN
										(select Device_ID, Max(DateTime_Effective) as MaxDateTime_Effective from DeviceInitialOdometer WHERE Device_ID = {0} Group BY Device_ID) as LastDeviceInitialOdometer
										ON DeviceInitialOdometer.Device_ID = LastDeviceInitialOdometer.Device_ID AND DeviceinitialOdometer.DateTime_Effective = LastDeviceInitialOdometer.MaxDateTime_Effective
										ORDER BY DateTime_Effective DESC, InitialOdoID DESC
                                    )
                                    di ON a.ID = di.Device_ID
                                )
                            as triptotal on triptotal.DevID = Device_ID
								where DateTime_Actual > triptotal.DateTime_Effective and Type = 1 and device_id = {0}
                                GROUP BY Device_ID
                            )
                            as trip on trip.Device_ID = di.Device_ID where a.ID = {0}";

            // The query uses {0} in four places, and one Format call fills all of them. It
            // contains no other braces, which string.Format would otherwise read as placeholders.
            string query = string.Format(myQuery, deviceID.ToString());
            try
            {
                odo = serviceReport.GetReport(query);
            }
            finally
            {
                Utilities.CloseClients(serviceReport);
            }

            if (odo != null)
            {
                var option = (from DataRow odoDr in odo.Rows
                              select odoDr).FirstOrDefault();

                if (option != null)
                {
                    // With no trips after the baseline, the left join leaves the sum null and
                    // ComputedTripOdo is null, so InitialOdo is returned. A device with no
                    // DeviceInitialOdometer row gets no row at all and returns 0.
                    object compOdo = option["ComputedTripOdo"];
                    if (compOdo == DBNull.Value)
                        compOdo = option["InitialOdo"];
                    if (compOdo != DBNull.Value)
                        odometerValue = Convert.ToSingle(compOdo);
                }
            }
            return odometerValue;
        }
        /// <summary>
        /// Returns null when GetReport gives no table. With an empty table it returns a
        /// LocationReport with default values. Otherwise it returns the newest location report that
        /// has a trip report, holding that one trip.
        /// </summary>
        private LocationReport geLastTripReportForDevice(int deviceID)
        {
            var odo = new DataTable();
            LocationReport loc = null;
            TripReport trp = null;

            TMReportService.ReportGenServiceClient serviceReport = null;
            if (serviceReport == null)
            {
                var address = new EndpointAddress(StaticFields.ServiceReportHostAddress);
                var binding = new BasicHttpBinding
                {
                    MessageEncoding = WSMessageEncoding.Mtom,
                    TextEncoding = Encoding.UTF8,
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue

                };
                serviceReport = new TMReportService.ReportGenServiceClient(binding, address);
            }

            // The inner join drops location reports without a trip row. TOP(1) with ORDER BY
            // DateTime_Actual DESC keeps the newest one. The two tables' IDs are aliased
            // LocationReportID and TripReportID so both can be read from the same row.
            string myQuery =
             @"SELECT TOP(1)
                             LocationReport.ID AS LocationReportID,
                             LocationReport.Device_ID AS Device_ID,
                             LocationReport.Type AS Type,
                             LocationReport.HeaderString AS HeaderString,
                             LocationReport.DateTime_Received AS DateTime_Received,
                             LocationReport.DateTime_Actual AS DateTime_Actual,
                             LocationReport.IsOldPositionFlag AS IsOldPositionFlag,
                             LocationReport.NearestLocationStrings AS NearestLocationStrings,
                             LocationReport.SMSId AS SMSId,
                             LocationReport.AssetId AS AssetId,
                             LocationReport.DeleteFlag AS DeleteFlag,
                             LocationReport.AlertFlag AS AlertFlag,
                             LocationReport.OtherInfo AS OtherInfo,
                             LocationReport.Sequence AS Sequence,
                             LocationReport.DriverID AS DriverID,
                             LocationReport.SequenceNumber AS SequenceNumber,
                             TripReport.ID AS TripReportID,
                             TripReport.Report_ID AS Report_ID,
                             TripReport.Start_Time AS Start_Time,
                             TripReport.Start_Distance AS Start_Distance,
                             TripReport.Start_Bearing AS Start_Bearing,
                             TripReport.Start_Landmark AS Start_Landmark,
                             TripReport.Start_Latitude AS Start_Latitude,
                             TripReport.Start_Longitude AS Start_Longitude,
                             TripReport.End_Time AS End_Time,
                             TripReport.End_Distance AS End_Distance,
                             TripReport.End_Bearing AS End_Bearing,
                             TripReport.End_Landmark AS End_Landmark,
                             TripReport.End_Latitude AS End_Latitude,
                             TripReport.End_Longitude AS End_Longitude,
                             TripReport.Avg_Speed AS Avg_Speed,
                             TripReport.Max_Speed AS Max_Speed,
                             TripReport.Trip_Time AS Trip_Time,
                             TripReport.Idle_Time AS Idle_Time,
                             TripReport.Trip_Distance AS Trip_Distance
                             from locationreport inner join tripreport on locationreport.id = tripreport.report_id WHERE Device_ID = " + deviceID + " ORDER BY DateTime_Actual DESC";

            try
            {
                odo = serviceReport.GetReport(myQuery);
            }
            finally
            {
                Utilities.CloseClients(serviceReport);
            }

            if (odo != null)
            {
                var option = (from DataRow rep in odo.Rows
                              select rep).FirstOrDefault();
                // Both objects are created before the row check, so an empty result still returns
                // a LocationReport, with no trip added.
                loc = new LocationReport();
                trp = new TripReport();

                if (option != null)
                {
                    // ID, Device_ID and Type are unboxed directly and so must arrive as non-null
                    // Int32 values. The other columns are checked with IsNull before they are
                    // read.
                    loc.ID = (int)option["LocationReportID"];
                    loc.Device_ID = (int)option["Device_ID"];
                    loc.Type = (int)option["Type"];
                    loc.HeaderString = option.IsNull("HeaderString") ? "" : option["HeaderString"].ToString();
                    // The dates are read by parsing the column's ToString text. A null value stays
                    // null.
                    loc.DateTime_Received = !option.IsNull("DateTime_Received") ? (DateTime?)DateTime.Parse(option["DateTime_Received"].ToString()) : null;
                    loc.DateTime_Actual = !option.IsNull("DateTime_Actual") ? (DateTime?)DateTime.Parse(option["DateTime_Actual"].ToString()) : null;
                    loc.IsOldPositionFlag = !option.IsNull("IsOldPositionFlag") ? Convert.ToBoolean(option["IsOldPositionFlag"]) : false;
                    loc.NearestLocationStrings = option.IsNull("NearestLocationStrings") ? "" : option["NearestLocationStrings"].ToString();
                    // A null SMSId or AssetId becomes 0. A null DeleteFlag, Sequence, DriverID or
                    // SequenceNumber stays null, null text becomes "" and a null IsOldPositionFlag
                    // or AlertFlag becomes false.
                    loc.SMSId = option.IsNull("SMSId") ? (int?)0 : (int?)option["SMSId"];
                    loc.AssetId = option.IsNull("AssetId") ? (int?)0 : Convert.ToInt32(option["AssetId"]);
                    loc.DeleteFlag = !option.IsNull("DeleteFlag") ? Convert.ToBoolean(option["DeleteFlag"]) : (bool?)null;
                    loc.AlertFlag = !option.IsNull("AlertFlag") ? Convert.ToBoolean(option["AlertFlag"]) : false;
                    loc.OtherInfo = option.IsNull("OtherInfo") ? "" : option["OtherInfo"].ToString();
                    loc.Sequence = !option.IsNull("Sequence") ? (int?)option["Sequence"] : null;
                    loc.DriverID = !option.IsNull("DriverID") ? (int?)option["DriverID"] : null;
                    loc.SequenceNumber = !option.IsNull("SequenceNumber") ? (int?)option["SequenceNumber"] : null;
                    // Trip fields follow the same pattern: times, bearings, landmarks and
                    // coordinates are strings with "" for null, and distances and speeds are
                    // doubles with 0 for null.
                    trp.ID = option.IsNull("TripReportID") ? 0 : (int)option["TripReportID"];
                    trp.Report_ID = option.IsNull("Report_ID") ? (int?)0 : (int?)option["Report_ID"];
                    trp.Start_Time = option.IsNull("Start_Time") ? "" : option["Start_Time"].ToString();
                    trp.Start_Distance = option.IsNull("Start_Distance") ? 0 : Convert.ToDouble(option["Start_Distance"]);
                    trp.Start_Bearing = option.IsNull("Start_Bearing") ? "" : option["Start_Bearing"].ToString();
                    trp.Start_Landmark = option.IsNull("Start_Landmark") ? "" : option["Start_Landmark"].ToString();
                    trp.Start_Latitude = option.IsNull("Start_Latitude") ? "" : option["Start_Latitude"].ToString();
                    trp.Start_Longitude = option.IsNull("Start_Longitude") ? "" : option["Start_Longitude"].ToString();
                    trp.End_Time = option.IsNull("End_Time") ? "" : option["End_Time"].ToString();
                    trp.End_Distance = option.IsNull("End_Distance") ? 0 : Convert.ToDouble(option["End_Distance"]);
                    trp.End_Bearing = option.IsNull("End_Bearing") ? "" : option["End_Bearing"].ToString();
                    trp.End_Landmark = option.IsNull("End_Landmark") ? "" : option["End_Landmark"].ToString();
                    trp.End_Latitude = option.IsNull("End_Latitude") ? "" : option["End_Latitude"].ToString();
                    trp.End_Longitude = option.IsNull("End_Longitude") ? "" : option["End_Longitude"].ToString();
                    trp.Avg_Speed = option.IsNull("Avg_Speed") ? 0 : Convert.ToDouble(option["Avg_Speed"]);
                    trp.Max_Speed = option.IsNull("Max_Speed") ? 0 : Convert.ToDouble(option["Max_Speed"]);
                    trp.Trip_Time = option.IsNull("Trip_Time") ? "" : option["Trip_Time"].ToString();
                    trp.Idle_Time = option.IsNull("Idle_Time") ? "" : option["Idle_Time"].ToString();
                    trp.Trip_Distance = option.IsNull("Trip_Distance") ? 0 : Convert.ToDouble(option["Trip_Distance"]);
                    // Only the single trip from this row is added to the location report.
                    loc.TripReports.Add(trp);

                }
            }
            return loc;
        }

        #region Event Handlers

        /// <summary>
        /// Sets IsChecked to true on every group display in devGroupDisplayAssigned. The unchecked
        /// handler below sets each one back to false.
        /// </summary>
        private void h_chkChekAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (DeviceGroupDisplay gDis in devGroupDisplayAssigned)
            {
                gDis.IsChecked = true;
            }
        }

        private void h_chkChekAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (DeviceGroupDisplay gDis in devGroupDisplayAssigned)
            {
                gDis.IsChecked = false;
            }
        }

        // Click event for the Capture button
        // Exports the main map view to an image file and opens it
        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            // The dialog suggests "Map.png" and offers the png, jpg, gif, bmp and tif formats.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = "Map";
            dialog.DefaultExt = ".png";
            dialog.Filter = "Portable Network Graphics (.png)|*.png|Joint Photographic Experts Group (.jpg)|*.jpg|Graphics Interchange Format (.gif)|*.gif|Windows Bitmap (.bmp)|*.bmp|Tagged Image File Format (.tif)|*.tif?";

            // ShowDialog returns a nullable bool. Only true continues, so cancelling or closing
            // the dialog does nothing.
            Nullable<bool> result = dialog.ShowDialog();
            if (result == true)
            {
                // The map is rendered at its current size at 96 DPI. The int casts drop fractions,
                // so an ActualWidth of 800.6 gives an image 800 pixels wide.
                RenderTargetBitmap target = new RenderTargetBitmap(
                    (int)(MainMap.ActualWidth),
                    (int)(MainMap.ActualHeight), 96, 96,
                    PixelFormats.Pbgra32);

                target.Render(MainMap);

                // The encoder is chosen from the lowercased extension. Any other extension, such
                // as ".jpeg", returns here without writing a file, although the map has already
                // been rendered.
                string ext = System.IO.Path.GetExtension(dialog.FileName).ToLower();

                BitmapEncoder encoder;

                if (ext == ".gif")
                    encoder = new GifBitmapEncoder();
                else if (ext == ".png")
                    encoder = new PngBitmapEncoder();
                else if (ext == ".jpg")
                    encoder = new JpegBitmapEncoder();
                else if (ext == ".bmp")
                    encoder = new BmpBitmapEncoder();
                else if (ext == ".tif")
                    encoder = new TiffBitmapEncoder();
                else
                    return;

                encoder.Frames.Add(BitmapFrame.Create(target));
                // File.Create replaces an existing file. The using block closes the stream before
                // the file is opened below.
                using (Stream fs = File.Create(dialog.FileName))
                {
                    encoder.Save(fs);
                }

                // The saved file name is passed to a new process so the image is opened right
                // after saving.
                var processStart = new ProcessStartInfo(dialog.FileName);
                var process = new Process
                {
                    StartInfo = processStart
                };
                process.Start();

            }
        }

        private void mnuAccounts_Click(object sender, RoutedEventArgs e)
        {
            // The accounts window is shown modally, with this window as its owner.
            Account objAccount = new Account();
            objAccount.Owner = this;

            objAccount.ShowDialog();
        }

        #region customfilter
        /// <summary>
        /// Preselects the custom report filter type before opening the popup.
        /// </summary>
        private void h_btnShowReportFilterCustom_Click(object sender, RoutedEventArgs e)
        {
            cboFilterReportType.SelectedValue = (int)ReportType.ReportFilterCustom;
            popReportFilter.IsOpen = true;
        }
        private void h_btnReportFilterOk_Click(object sender, RoutedEventArgs e)
        {
            // The filter is set before the popup closes and before InitDisplayRecorts reloads the
            // reports, so the reload sees the new filter.
            SetCustomFilter();
            popReportFilter.IsOpen = false;
            InitDisplayRecorts();
        }
        private void h_btnReportFilterCancel_Click(object sender, RoutedEventArgs e)
        {
            // Calls CancelCustomFilter and closes the popup without reloading the reports.
            CancelCustomFilter();
            popReportFilter.IsOpen = false;
        }
        private void h_popFilter_MouseLeave(object sender, MouseEventArgs e)
        {
            // Moving the mouse off the popup only closes it. The filter is neither applied nor
            // cancelled.
            popReportFilter.IsOpen = false;
        }
        #endregion customFilter

        #region DeviceActivity
        private void h_txtDeviceActivitySearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Each keystroke reruns ActivityFilter over the whole activity list.
            RefreshDeviceActivityView();
        }
        private void h_cboDeviceActivityFilter_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //Disable TextBox for option "NONE"
            if (cboDeviceActivityFilter.SelectedIndex == 0)
            {
                // Index 0 makes ActivityFilter ignore the search text, so the box is disabled for
                // that choice.
                txtDeviceActivitySearch.IsEnabled = false;
            }
            else
            {
                txtDeviceActivitySearch.IsEnabled = true;
            }

            RefreshDeviceActivityView();
        }
        /// <summary>
        /// Refreshing the default view reruns ActivityFilter. The null check covers the case where
        /// no ItemsSource has been bound yet.
        /// </summary>
        private void RefreshDeviceActivityView()
        {
            if (System.Windows.Data.CollectionViewSource.GetDefaultView(lvActivityDevice.ItemsSource) != null)
            {
                System.Windows.Data.CollectionViewSource.GetDefaultView(lvActivityDevice.ItemsSource).Refresh();
            }
        }
        #endregion DeviceAcitity

        #region Livetracking
        /// <summary>
        /// Suggestions come only from activities of checked devices in devAssignedDisplayList. They
        /// match on device name (0), TLD (1) or last report type text (2), case-insensitively.
        /// Every case sets ValueMemberPath to DeviceName, so choosing a suggestion puts the device
        /// name in the box, which is what the selection handler below matches. Any other index
        /// leaves the earlier suggestions in place.
        /// </summary>
        private void h_livetrackingSearch_Populating(object sender, System.Windows.Controls.PopulatingEventArgs e)
        {
            List<int> checkedDevices = new List<int>(devAssignedDisplayList.Where(d => d.IsChecked).Select(d => d.DeviceCore.ID));
            List<DeviceActivity> filteredList = null;
            switch (cboDeviceActivityFilter_LiveTracking.SelectedIndex)
            {
                case 0: //DeviceName
                    filteredList = new List<DeviceActivity>(alActivityDevice
                            .Where(act => checkedDevices.Contains(act.DeviceCore.ID) &&
                                act.DeviceName.ToLower().Contains(txtLivetrackingSearch.Text.ToLower())));

                    this.txtLivetrackingSearch.ValueMemberPath = "DeviceName";
                    this.txtLivetrackingSearch.ItemsSource = filteredList;
                    break;

                case 1://TLD
                    filteredList = new List<DeviceActivity>(alActivityDevice
                         .Where(act => checkedDevices.Contains(act.DeviceCore.ID) &&
                             act.TLD.ToLower().Contains(txtLivetrackingSearch.Text.ToLower())));

                    this.txtLivetrackingSearch.ValueMemberPath = "DeviceName";
                    this.txtLivetrackingSearch.ItemsSource = filteredList;
                    break;

                case 2: //Last Report Type
                    filteredList = new List<DeviceActivity>(alActivityDevice
                      .Where(act => checkedDevices.Contains(act.DeviceCore.ID) &&
                          act.LastMessageReportType.ToString().ToLower().Contains(txtLivetrackingSearch.Text.ToLower())));

                    this.txtLivetrackingSearch.ValueMemberPath = "DeviceName";
                    this.txtLivetrackingSearch.ItemsSource = filteredList;
                    break;
                default: return;
            }
        }
        #endregion Livetracking

        private void h_livetracking_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Auto pan and zoom is unchecked before the map is moved to the chosen device.
            chkAutoPanAndZoom.IsChecked = false;
            List<DeviceDisplay> assExtDev = new List<DeviceDisplay>(devAssignedDisplayList);
            DeviceActivity act = null;
            try
            {
                List<int> checkedDevices = new List<int>(assExtDev.Where(d => d.IsChecked).Select(d => d.DeviceCore.ID));
                // Finds the first checked device whose name equals the box text, ignoring case. If
                // nothing matches, act stays null and the map does not move.
                act = alActivityDevice.Where(act1 => checkedDevices.Contains(act1.DeviceCore.ID) && act1.DeviceName.ToLower() == txtLivetrackingSearch.Text.ToLower())
                        .FirstOrDefault();
            }
            catch (Exception exc1)
            {
                objMainLogging.Error("An error occurred at MainWindow.h_livetracking_SelectionChanged. " + exc1.Message + " " + exc1.StackTrace);
                throw exc1;
            }

            if (act != null)
            {
                if (act.LastDetectedLocation != null)
                {
                    try
                    {
                        // A location from the first MainReport is preferred. Otherwise the end
                        // coordinates of the first trip report are used. Either way the map zooms
                        // to its MaxZoom.
                        if ((act.LastDetectedLocation.MainReports != null) && (act.LastDetectedLocation.MainReports.Count() > 0))
                        {
                            // double.Parse uses the current culture. If either coordinate cannot
                            // be parsed, the FormatException is logged below and the map keeps its
                            // position.
                            double dLat = double.Parse(act.LastDetectedLocation.MainReports[0].Latitude);
                            double dLongi = double.Parse(act.LastDetectedLocation.MainReports[0].Longitude);
                            PointLatLng lastLocation = new PointLatLng(dLat, dLongi);
                            MainMap_LiveTrack.Position = lastLocation;
                            MainMap_LiveTrack.Zoom = MainMap_LiveTrack.MaxZoom;
                        }
                        else if ((act.LastDetectedLocation.TripReports != null) && (act.LastDetectedLocation.TripReports.Count() > 0))
                        {
                            double dLat = double.Parse(act.LastDetectedLocation.TripReports[0].End_Latitude);
                            double dLongi = double.Parse(act.LastDetectedLocation.TripReports[0].End_Longitude);
                            PointLatLng lastLocation = new PointLatLng(dLat, dLongi);
                            MainMap_LiveTrack.Position = lastLocation;
                            MainMap_LiveTrack.Zoom = MainMap_LiveTrack.MaxZoom;
                        }
                    }
                    catch (FormatException exc)
                    {
                        objMainLogging.Error("A FormatException occurred at MainWindow.h_livetracking_SelectionChanged. " + exc.Message + " " + exc.StackTrace);
                    }
                    catch (Exception exc1)
                    {
                        // Any other exception is logged with its stack trace and rethrown to the
                        // caller.
                        objMainLogging.Error("An error occurred at MainWindow.h_livetracking_SelectionChanged. " + exc1.Message + " " + exc1.StackTrace);
                        throw exc1;
                    }
                }
            }

        }

        private void tbSummaryIdleTime_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void tbSummaryOverSpeeding_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void tbSummaryTripReport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void tbSummaryParkedReports_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void tbSummaryOdometer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion event handlers
        #endregion methods
    }
}
