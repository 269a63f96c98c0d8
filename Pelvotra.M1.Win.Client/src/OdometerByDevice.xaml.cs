/*
 * Shows the latest odometer reading of each device the user may access. For a selected device it
 * also shows the full reading history and, when the "showcurrenttripodo" setting is "1", the
 * distance driven since the device's last initial odometer. Every load builds a report service
 * client, sends a SQL text through GetReport and binds the returned DataTable to a grid. List,
 * history and trip queries run on BackgroundWorker threads, while the trip odometer upsert and the
 * initial odometer insert run on the UI thread. DeviceAccessIds must be set before the window
 * loads, because the first query is built from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;
using NLog;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Data;
using System.Data.OleDb;
using System.Configuration;
using System.Diagnostics;
using System.Xml.Linq;
using System.Windows.Media.Animation;
using System.Collections;
using System.Text.RegularExpressions;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Win.Client.TMReportService;
using System.Data.SqlClient;
using System.Xml.XPath;
using OfficeOpenXml.Style.XmlAccess;
using OfficeOpenXml;
using OfficeOpenXml.Table;
using OfficeOpenXml.Style;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using System.Windows.Documents;
using System.Globalization;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for OdometerByDevice.xaml
    /// </summary>
    public partial class OdometerByDevice : Window
    {
        /// <summary>
        /// Device ids the user may see; set through DeviceAccessIds and read by the list worker to
        /// build the IN list of its query.
        /// </summary>
        private int[] devIds;
        /// <summary>
        /// Latest reading per device, written on the list worker thread and bound to grdDevicesOdo
        /// only after the worker completes.
        /// </summary>
        private DataTable dtAllOdo;
        /// <summary>
        /// Reading history of the selected device, written by the history worker and bound when it
        /// completes; replaced on each selection.
        /// </summary>
        private DataTable dtDevOdoHistory;
        /// <summary>
        /// Last trip odometer table; the completed handler reads the table from e.Result rather
        /// than from this field.
        /// </summary>
        private DataTable dtDevTripOdo;

        /// <summary>
        /// Id of the device whose details are shown. It is read by the history worker, the stale
        /// check of the trip result, the trip upsert and the initial odometer insert, and it keeps
        /// its last value when the selection is cleared.
        /// </summary>
        private int nSelectedDeviceId;
        /// <summary>
        /// Header currently sorted on, with its adorner below; the sort handler always sets the two
        /// together, so _curAdorner is non-null whenever _curSortCol is.
        /// </summary>
        private GridViewColumnHeader _curSortCol = null;
        private SortAdorner _curAdorner = null;

        /// <summary>
        /// Cleared when the service answers the trip upsert with a FaultException; after that no
        /// further upserts are tried while this window stays open.
        /// </summary>
        private bool _hasDeviceTripOdo = true;

        public OdometerByDevice()
        {
            InitializeComponent();

            objMainLogging = TMClientSettings.Logger;
        }

        /// <summary>
        /// Must be assigned before the window's load handler runs; an empty array leaves the device
        /// list empty because the query is then skipped.
        /// </summary>
        public int[] DeviceAccessIds
        {
            get { return devIds; }
            set { devIds = value; }
        }

        #region Form and Control Events

        /// <summary>
        /// Sets both pickers to the current time and starts the device list load in the background.
        /// It hides the trip odometer fields unless the setting, after trimming, is exactly "1".
        /// </summary>
        private void h_OdometerWindow_Load(object sender, RoutedEventArgs e)
        {
            dtFilterStartDate.SelectedDate = DateTime.Now;
            tpckEnd.Value = DateTime.Now;

            BackgroundWorker bwGetOdos = new BackgroundWorker();
            bwGetOdos.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetOdos_RunWorkerCompleted);
            bwGetOdos.DoWork += new DoWorkEventHandler(h_bwGetOdos_DoWork);
            bwGetOdos.RunWorkerAsync();

            this.grdDevicesOdo.SelectionChanged += new SelectionChangedEventHandler(h_grdDevicesOdo_SelectionChanged);

            //check app setting
            if (ConfigurationManager.AppSettings["showcurrenttripodo"] == null || ConfigurationManager.AppSettings["showcurrenttripodo"].ToString().Trim() != "1")
            {
                this.txtLastInitialOdoLabel.Visibility = System.Windows.Visibility.Collapsed;
                this.txtLastInitialOdo.Visibility = System.Windows.Visibility.Collapsed;
                this.txtTotalTripDistanceLabel.Visibility = System.Windows.Visibility.Collapsed;
                this.txtTotalTripDistance.Visibility = System.Windows.Visibility.Collapsed;
                this.txtComputedTotalTripDistanceLabel.Visibility = System.Windows.Visibility.Collapsed;
                this.txtComputedTotalTripDistance.Visibility = System.Windows.Visibility.Collapsed;
            }
           
        }

        #region Filter devices list

        /// <summary>
        /// Runs on a worker thread, so it touches only fields and not controls; the table reaches
        /// the UI through dtAllOdo.
        /// </summary>
        private void h_bwGetOdos_DoWork(object sender, DoWorkEventArgs e)
        {
            //build consumed service
            EndpointAddress endpoint = new EndpointAddress(StaticFields.ServiceReportHostAddress);

            // Every service call in this window repeats this binding setup: MTOM encoding and
            // maximum sizes, so that large report tables fit in one message.
            BasicHttpBinding basicHTTPBinding = new BasicHttpBinding();
            basicHTTPBinding.MessageEncoding = WSMessageEncoding.Mtom;
            basicHTTPBinding.TextEncoding = System.Text.UTF8Encoding.UTF8;
            basicHTTPBinding.MaxBufferSize = Int32.MaxValue;
            basicHTTPBinding.MaxReceivedMessageSize = 2147483647;

            ReportGenServiceClient client = new ReportGenServiceClient(basicHTTPBinding, endpoint);

            string sDevIds = string.Empty;
            // Joins the ids with commas and then drops the trailing one, e.g. {3, 7, 9} gives
            // "3,7,9," and then "3,7,9".
            foreach (int id in devIds)
            {
                sDevIds += id.ToString() + ",";
            }
            if (sDevIds.EndsWith(","))
            {
                sDevIds = sDevIds.Remove(sDevIds.Length - 1, 1);
            }

            // With no ids the query is not sent and dtAllOdo stays null, so the grid stays
            // unbound.
            if (!string.IsNullOrEmpty(sDevIds))
            {
                // The derived table finds each device's newest DeviceOdometer DateTime, and the
                // join keeps only the rows at that time. Devices without readings are absent, and
                // two readings sharing the newest time give two rows. Values are divided by 1000
                // to match the km labels, and ComputedOdo adds the referenced initial odometer,
                // which is NULL when that reference finds no row.
                string sql = @"select a.id as DevID, a.name as DevName, b.DateTime, 
                            (Round(b.FixOdometerValue,0) / 1000) as FixOdometer, 
                            (round(b.OdometerValue,0) / 1000) as Odometer , (Round(di.OdoValue,0) / 1000) as [InitialOdo],
                            ((Round(di.OdoValue,0) / 1000) + (Round(b.OdometerValue,0) / 1000)) as [ComputedOdo] from device a inner join 
                            DeviceOdometer b on a.ID = b.device_id
                            inner join (    select a.id, max(b.DateTime) as maxdate from device a inner join
                            DeviceOdometer b on a.ID = b.device_id
                            group by a.ID ) tm on a.ID = tm.id and b.DateTime = tm.MaxDate
                            left join DeviceInitialOdometer di on di.InitialOdoID = b.InitialOdoReference 
                             where a.id in (" + sDevIds + ")";

                dtAllOdo = client.GetReport(sql);
            }

            Utilities.CloseClients(client);
        }

        private void h_bwGetOdos_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Errors thrown in DoWork arrive here on the UI thread; they are logged with their
            // stack trace, and only a short message is shown.
            if (e.Error != null)
            {
                objMainLogging.Error("An error occurred at OdometerByDevice while loading the odometer list " + e.Error.Message + e.Error.StackTrace);
                MessageBox.Show("Unable to load odometer list.");
                return;
            }

            if (dtAllOdo != null)
            {
                // Binding a DataView lets the name filter set RowFilter and the sort handler add
                // SortDescriptions on the same rows.
                DataView viewOdos = dtAllOdo.AsDataView();
                grdDevicesOdo.ItemsSource = viewOdos;
            }
        }

        #endregion

        #region Odo List Panel includes Odo History Panel

        /// <summary>
        /// Fills the detail fields from the selected row and clears the trip fields and the history
        /// grid. It then starts the history load and, when enabled, the trip odometer load for
        /// nSelectedDeviceId.
        /// </summary>
        private void h_grdDevicesOdo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DataRowView sr = grdDevicesOdo.SelectedItem as DataRowView;
            if (sr != null)
            {
                nSelectedDeviceId = int.Parse(sr["DevID"].ToString());
                txtDevice.Text = sr["DevName"].ToString();
                // A NULL odometer is shown as "0 km"; any other value gets " km" appended.
                txtFixOdo.Text = sr["FixOdometer"] == DBNull.Value ? "0 km" : sr["FixOdometer"].ToString() + " km";
                txtOdo.Text = sr["Odometer"] == DBNull.Value ? "0 km" : sr["Odometer"].ToString() + " km";
                txtDT.Text = sr["DateTime"].ToString();
                txtTotalTripDistance.Text = "";
                txtComputedTotalTripDistance.Text = "";
                txtLastInitialOdo.Text = "";
                grdOdoHistory.ItemsSource = null;
                btnExportDeviceOdometer.IsEnabled = true;
            }

            //Get Odometer History
            BackgroundWorker bwDevOdos = new BackgroundWorker();
            // Runs even when the selection is empty, e.g. after the filter hides the selected row,
            // and then loads the device stored last.
            bwDevOdos.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetDevOdos_RunWorkerCompleted);
            bwDevOdos.DoWork += new DoWorkEventHandler(h_bwGetDevOdos_DoWork);
            bwDevOdos.RunWorkerAsync();

            //Get Trip Initial Odo
            if (ConfigurationManager.AppSettings["showcurrenttripodo"] != null && ConfigurationManager.AppSettings["showcurrenttripodo"].ToString().Trim() == "1")
            {
                BackgroundWorker bwDevTripOdo = new BackgroundWorker();
                bwDevTripOdo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetDevTripOdo_RunWorkerCompleted);
                bwDevTripOdo.DoWork += new DoWorkEventHandler(h_bwGetDevTripOdo_DoWork);
                // The device id is passed as the worker argument so the result can be matched to
                // the selection when it comes back.
                bwDevTripOdo.RunWorkerAsync(nSelectedDeviceId);
            }
        }

        private void h_bwGetDevOdos_DoWork(object sender, DoWorkEventArgs e)
        {
            EndpointAddress endpoint = new EndpointAddress(StaticFields.ServiceReportHostAddress);

            BasicHttpBinding basicHTTPBinding = new BasicHttpBinding();
            basicHTTPBinding.MessageEncoding = WSMessageEncoding.Mtom;
            basicHTTPBinding.TextEncoding = System.Text.UTF8Encoding.UTF8;
            basicHTTPBinding.MaxBufferSize = Int32.MaxValue;
            basicHTTPBinding.MaxReceivedMessageSize = 2147483647;

            ReportGenServiceClient client = new ReportGenServiceClient(basicHTTPBinding, endpoint);

            // Returns all readings of the device, newest first, each with the initial odometer it
            // refers to and their sum as ComputedOdo. InitialOdo and ComputedOdo are NULL for
            // readings whose reference matches no row.
            string sql =
                @"select do.id, do.Device_ID, do.[DateTime],Round(do.FixOdometerValue,0) / 1000 as FixOdometer, 
                            Round(do.OdometerValue,0) / 1000 As Odometer, di.InitialOdoID,
                            Round(di.OdoValue,0) / 1000 as InitialOdo,
                            ((Round(di.OdoValue,0) / 1000) + (Round(do.OdometerValue,0) / 1000)) as [ComputedOdo] from DeviceOdometer do left join
                            DeviceInitialOdometer di on di.InitialOdoID = do.InitialOdoReference
                            where do.Device_ID = " + nSelectedDeviceId.ToString() + " Order by do.[DateTime] desc";

            dtDevOdoHistory = client.GetReport(sql);
            Utilities.CloseClients(client);
        }

        /// <summary>
        /// Binds the history table to the grid once the worker has ended.
        /// </summary>
        private void h_bwGetDevOdos_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (dtDevOdoHistory != null)
            {
                DataView viewDevOdos = dtDevOdoHistory.AsDataView();
                grdOdoHistory.ItemsSource = viewDevOdos;
            }
        }
        #endregion

        #region Trip Odometer and current odo panel
        private void h_bwGetDevTripOdo_DoWork(object sender, DoWorkEventArgs e)
        {
            // Uses the argument rather than nSelectedDeviceId, so the query and the id returned
            // with it refer to the same device.
            int nDeviceId = (int)e.Argument;
            EndpointAddress endpoint = new EndpointAddress(StaticFields.ServiceReportHostAddress);

            BasicHttpBinding basicHTTPBinding = new BasicHttpBinding();
            basicHTTPBinding.MessageEncoding = WSMessageEncoding.Mtom;
            basicHTTPBinding.TextEncoding = System.Text.UTF8Encoding.UTF8;
            basicHTTPBinding.MaxBufferSize = Int32.MaxValue;
            basicHTTPBinding.MaxReceivedMessageSize = 2147483647;

            ReportGenServiceClient client = new ReportGenServiceClient(basicHTTPBinding, endpoint);

            // The TOP 1 subquery picks the device's initial odometer record with the newest
            // DateTime_Effective, with the highest InitialOdoID breaking ties. The Trip_Distance
            // of Type 1 trip reports dated after that time is summed. With no such record no row
            // comes back; with no later trips, TripOdo and ComputedTripOdo are NULL while
            // InitialOdo is still set.
            string sql = @"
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

            // Every {0} in the query becomes the device id; the text holds no other braces, which
            // string.Format would also read as placeholders.
            string sqlFormatted = string.Format(sql, nDeviceId.ToString());

            dtDevTripOdo = client.GetReport(sqlFormatted);
            Utilities.CloseClients(client);
            // The id travels with the table so the completed handler can drop results for a device
            // that is no longer selected.
            e.Result = new object[] { nDeviceId, dtDevTripOdo };
        }

        /// <summary>
        /// Shows each trip value, or "---" when it is empty, and stores the total in
        /// DeviceTripOdometer when a trip distance exists.
        /// </summary>
        private void h_bwGetDevTripOdo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string sTripOdo = "";
            string sComputedTripOdo = "";
            string sInitialOdo = "";
            string sDateTimeReportEnd = "";

            string sNotApplicable = "---";

            // On a worker error the result is treated as missing, so all three fields show "---".
            object[] result = e.Error == null ? (object[])e.Result : null;
            // A result for another device means the user moved on while the query ran; it is
            // discarded so it cannot overwrite the newer device's fields.
            if (result != null && (int)result[0] != nSelectedDeviceId)
                return;
            DataTable dtTripOdo = result != null ? (DataTable)result[1] : null;

            if (dtTripOdo != null && dtTripOdo.Rows.Count > 0)
            {
                // The query joins one device row to at most one initial odometer record, so it
                // yields at most one row.
                DataRow rItem = dtTripOdo.Rows[0];

                sTripOdo = rItem["TripOdo"].ToString();
                sComputedTripOdo = rItem["ComputedTripOdo"].ToString();
                sInitialOdo = rItem["InitialOdo"].ToString();
                sDateTimeReportEnd = rItem["DateTime_TripReport"].ToString();
            }

            txtTotalTripDistance.Text = string.IsNullOrEmpty(sTripOdo) ? sNotApplicable : sTripOdo;
            txtComputedTotalTripDistance.Text = string.IsNullOrEmpty(sComputedTripOdo) ? sNotApplicable : sComputedTripOdo;
            txtLastInitialOdo.Text = string.IsNullOrEmpty(sInitialOdo) ? sNotApplicable : sInitialOdo;

            // INSERT TO DEVICE TRIP ODO
            if (!string.IsNullOrEmpty(sTripOdo) && _hasDeviceTripOdo)
            {
                // Runs only when a trip distance was found and the service has not yet rejected
                // the upsert. The SQL inserts a DeviceTripOdometer row when the device has none
                // and otherwise updates it, so each device keeps a single row.
                try
                {
                    EndpointAddress endpoint = new EndpointAddress(StaticFields.ServiceReportHostAddress);

                    BasicHttpBinding basicHTTPBinding = new BasicHttpBinding();
                    basicHTTPBinding.MessageEncoding = WSMessageEncoding.Mtom;
                    basicHTTPBinding.TextEncoding = System.Text.UTF8Encoding.UTF8;
                    basicHTTPBinding.MaxBufferSize = Int32.MaxValue;
                    basicHTTPBinding.MaxReceivedMessageSize = 2147483647;

                    ReportGenServiceClient client = new ReportGenServiceClient(basicHTTPBinding, endpoint);

                    string sqlDeviceTripOdoEdit = "IF (NOT EXISTS(SELECT ID FROM DeviceTripOdometer WHERE Device_ID = {0})) BEGIN INSERT INTO DeviceTripOdometer (Device_ID, DateTime_TripReport, TotalOdometer) VALUES ({0}, '{1}', {2}) END ELSE BEGIN UPDATE DeviceTripOdometer SET DateTime_TripReport = '{1}', TotalOdometer = {2} WHERE Device_ID = {0} END ";

                    // The date is written as yyyy-MM-ddTHH:mm:ss and the distance in round-trip
                    // format, both in the invariant culture, so the SQL text does not depend on
                    // the user's locale. For example, 12.5 stays "12.5" even where the local
                    // separator is a comma.
                    string sqlDeviceTripOdoEditFormatted = string.Format(sqlDeviceTripOdoEdit, nSelectedDeviceId.ToString(), DateTime.Parse(sDateTimeReportEnd).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), double.Parse(sTripOdo).ToString("R", CultureInfo.InvariantCulture));

                    // GetReport carries the statement to the service; its returned table is not
                    // used.
                    client.GetReport(sqlDeviceTripOdoEditFormatted);
                    Utilities.CloseClients(client);
                }
                catch (FaultException)
                {
                    // In this case the service does not support the DeviceTripOdometer functions, so we mute the system
                    this._hasDeviceTripOdo = false;
                }
            }
        }
        #endregion

        #region Set Initial Odometer

        /// <summary>
        /// Stores an initial odometer for the selected device, effective at the date from
        /// dtFilterStartDate combined with the time from tpckEnd. The call is synchronous on the UI
        /// thread, and the button stays disabled until it returns.
        /// </summary>
        private void h_btnSetOdo_Click(object sender, RoutedEventArgs e)
        {
            this.btnSetOdo.IsEnabled = false;
            try
            {
                EndpointAddress endpoint = new EndpointAddress(StaticFields.ServiceReportHostAddress);

                BasicHttpBinding basicHTTPBinding = new BasicHttpBinding();
                basicHTTPBinding.MessageEncoding = WSMessageEncoding.Mtom;
                basicHTTPBinding.TextEncoding = System.Text.UTF8Encoding.UTF8;
                basicHTTPBinding.MaxBufferSize = Int32.MaxValue;
                basicHTTPBinding.MaxReceivedMessageSize = 2147483647;

                ReportGenServiceClient client = new ReportGenServiceClient(basicHTTPBinding, endpoint);

                // Takes year, month and day from the date picker and hour, minute and second from
                // the time picker; a missing date or time makes .Value throw, and the catch below
                // reports that as a failure.
                DateTime dtStartEndDate = new DateTime(dtFilterStartDate.SelectedDate.Value.Year, dtFilterStartDate.SelectedDate.Value.Month, dtFilterStartDate.SelectedDate.Value.Day, tpckEnd.Value.Value.Hour, tpckEnd.Value.Value.Minute, tpckEnd.Value.Value.Second);

                // The text is parsed in the current culture, which matches the separator the key
                // filter lets through. It is multiplied by 1000 into the unit the queries divide
                // by 1000 to show km, e.g. "12.5" is sent as 12500.
                client.InsertInitialOdoReading(nSelectedDeviceId, float.Parse(txtInitOdo.Text) * 1000, dtStartEndDate);
                Utilities.CloseClients(client);

                MessageBox.Show("Initial odometer value has been set. The odometer values will be automatically computed.");
            }
            catch (Exception)
            {
                // Any failure, including text that is not a number, gives this same message and
                // nothing is logged.
                MessageBox.Show("Unable to set initial odometer.");
            }

            // Re-enabled after both outcomes, since the catch does not rethrow.
            this.btnSetOdo.IsEnabled = true;
        }

        /// <summary>
        /// Lets through digits from both the main row and the numpad, editing and arrow keys, Tab,
        /// and the numpad decimal key. The period or comma key passes only when it is the current
        /// culture's decimal separator; every other key is swallowed by setting Handled.
        /// </summary>
        private void h_txtOdo_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Decimal
                || (e.Key == Key.OemPeriod && CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".") || (e.Key == Key.OemComma && CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ","))
                e.Handled = false;
            else
                e.Handled = true;
        }

        #endregion

        #region List Sorting
        /// <summary>
        /// The header's Tag must hold the DataView column to sort on, e.g. "DevName". Clicking the
        /// column that is already ascending sorts it descending. Any other click, including a third
        /// click on the same column, sorts ascending.
        /// </summary>
        private void h_grdDevicesOdo_SortClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = sender as GridViewColumnHeader;
            string sortBy = column.Tag as string;

            if (_curSortCol != null)
            {
                // The old arrow and sort are removed before the new ones are added, so at most one
                // column is sorted and marked at a time.
                AdornerLayer.GetAdornerLayer(_curSortCol).Remove(_curAdorner);
                grdDevicesOdo.Items.SortDescriptions.Clear();
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            if (_curSortCol == column && _curAdorner.Direction == newDir)
                newDir = ListSortDirection.Descending;

            _curSortCol = column;
            _curAdorner = new SortAdorner(_curSortCol, newDir);
            AdornerLayer.GetAdornerLayer(_curSortCol).Add(_curAdorner);
            grdDevicesOdo.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
        }
        #endregion
       
        #endregion

        #region Button Clicks

        /// <summary>
        /// Asks for a target file and exports the device list to it; cancelling the dialog does
        /// nothing.
        /// </summary>
        private void h_btnExportDeviceLatestOdometerList_Click(object sender, RoutedEventArgs e)
        {
            //Get file full name, path, extension, etc
            //SaveFileDialog propogates the initialDirectory from
            //your previous use, so this should be remembered based on the user
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = @"Excel 2007/2010 (*.xlsx)|*.xlsx";

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // ChangeExtension with null strips the chosen extension, e.g. "odo.xlsx" becomes
                // "odo", because the export appends .csv, .xlsx and .xls itself.
                string fileName = Path.ChangeExtension(sfd.FileName, null);
                ExportDeviceLatestOdometerList(fileName);
            }
        }

        /// <summary>
        /// Same flow for the selected device's history; the export button is enabled once a row of
        /// the device list has been selected.
        /// </summary>
        private void h_btnExportDeviceOdometer_Click(object sender, RoutedEventArgs e)
        {
            //Get file full name, path, extension, etc
            //SaveFileDialog propogates the initialDirectory from
            //your previous use, so this should be remembered based on the user
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = @"Excel 2007/2010 (*.xlsx)|*.xlsx";

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = Path.ChangeExtension(sfd.FileName, null);
                ExportDeviceOdometer(fileName);
            }
        }

        #endregion

        #region Export Methods

        /// <summary>
        /// Writes the shown rows of the device list to a CSV file, converts it to .xlsx and, when
        /// enabled, to .xls, then opens the .xlsx file. The CSV file stays beside the others.
        /// </summary>
        private void ExportDeviceLatestOdometerList(string sFileName)
        {
            objMainLogging.Info("START EXPORT DEVICE LATEST ODOMETER LIST");

            string filename = sFileName + ".csv";
            // With no rows nothing is written and the end message is not logged.
            if (grdDevicesOdo == null || grdDevicesOdo.Items.Count == 0)
                return;

            GridView gridView = (GridView)grdDevicesOdo.View;

            using (System.IO.StreamWriter output = new System.IO.StreamWriter(filename))
            {
                //write headers
                output.Write("\"ID\"");
                output.Write(",");
                output.Write("\"Name\"");
                output.Write(",");
                output.Write("\"DateTime\"");
                output.Write(",");
                output.Write("\"Odometer (km)\"");
                output.Write(",");
                output.Write("\"Initial Odo (km)\"");
                output.Write(",");
                output.WriteLine("\"Computed Odo (km)\"");

                //write rows
                foreach (DataRowView row in grdDevicesOdo.Items)
                {
                    // Items is the grid's view, so the export follows the current name filter and
                    // sort order.
                    List<string> cells = new List<string>();

                    cells.Add("\"" + row["DevID"].ToString() + "\"");
                    // Every value is wrapped in double quotes, and the name also has its inner
                    // quotes doubled, e.g. My "Van" becomes "My ""Van""".
                    cells.Add("\"" + row["DevName"].ToString().Replace("\"", "\"\"") + "\"");
                    cells.Add("\"" + row["DateTime"].ToString() + "\"");
                    cells.Add("\"" + row["Odometer"].ToString() + "\"");
                    cells.Add("\"" + row["InitialOdo"].ToString() + "\"");
                    cells.Add("\"" + row["ComputedOdo"].ToString() + "\"");

                    string gridRow = String.Join(",", cells);

                    output.WriteLine(gridRow);
                }

                output.Close();

            }

            // The sheet is filled from the CSV written above, so the file must be closed first,
            // which the using block ensures.
            CreateXLSXFromCSV(sFileName + ".csv", sFileName + ".xlsx", "Device Latest Odometer");

            CreateXLSFromCSV(sFileName + ".csv", sFileName + ".xls", "Device Latest Odometer");

            try
            {
                // The .xlsx path is handed to the shell so that the application registered for
                // that file type opens it; a failure is only logged.
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo(sFileName + ".xlsx");
                process.Start();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at OdometerByDevice.ExportDeviceLatestOdometerList while starting process " + ex.Message + ex.StackTrace);
            }

            objMainLogging.Info("END EXPORT DEVICE LATEST ODOMETER LIST");
        }

        /// <summary>
        /// Same flow as the device list export, applied to the history grid. The device name from
        /// txtDevice goes only into the sheet name, not into the rows.
        /// </summary>
        private void ExportDeviceOdometer(string sFileName)
        {
            objMainLogging.Info("START EXPORT DEVICE ODOMETER HISTORY");

            if (grdOdoHistory == null || grdOdoHistory.Items.Count == 0)
                return;
            string filename = sFileName + ".csv";
            string deviceName = "";
            if (!string.IsNullOrEmpty(txtDevice.Text))
                deviceName = txtDevice.Text;
            GridView gridView = (GridView)grdOdoHistory.View;

            using (System.IO.StreamWriter output = new System.IO.StreamWriter(filename))
            {
                //write headers
                output.Write("\"DateTime\"");
                output.Write(",");
                output.Write("\"FixOdometer (km)\"");
                output.Write(",");
                output.Write("\"Odometer (km)\"");
                output.Write(",");
                output.Write("\"Initial Odo (km)\"");
                output.Write(",");
                output.WriteLine("\"Computed (km)\"");

                //write rows
                foreach (DataRowView row in grdOdoHistory.Items)
                {
                    List<string> cells = new List<string>();

                    cells.Add("\"" + row["DateTime"].ToString() + "\"");
                    cells.Add("\"" + row["FixOdometer"].ToString() + "\"");
                    cells.Add("\"" + row["Odometer"].ToString() + "\"");
                    cells.Add("\"" + row["InitialOdo"].ToString() + "\"");
                    cells.Add("\"" + row["ComputedOdo"].ToString() + "\"");

                    string gridRow = String.Join(",", cells);

                    output.WriteLine(gridRow);
                }

                output.Close();

            }

            CreateXLSXFromCSV(sFileName + ".csv", sFileName + ".xlsx", deviceName + " Latest Odometer");
            CreateXLSFromCSV(sFileName + ".csv", sFileName + ".xls", deviceName + " Latest Odometer");


            try
            {
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo(sFileName + ".xlsx");
                process.Start();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at OdometerByDevice.ExportDeviceOdometer while starting process " + ex.Message + ex.StackTrace);
            }

            objMainLogging.Info("END EXPORT DEVICE ODOMETER HISTORY");
        }

        #endregion

        #region Export XLSX and XLS Methods

        /// <summary>
        /// Loads the CSV into a new worksheet named by sDeviceName, starting at A1, with the first
        /// line as the table header and the Medium28 table style. It then fits the column widths
        /// and saves the package to the given path.
        /// </summary>
        private void CreateXLSXFromCSV(string sCSVFileName, string sXLSXFileName, string sDeviceName)
        {
            try
            {
                ExcelPackage excelPackage = new ExcelPackage();

                ExcelWorksheet workSheet = excelPackage.Workbook.Worksheets.Add(sDeviceName);

                ExcelTextFormat csvFormat = new ExcelTextFormat();
                // The comma delimiter and double-quote qualifier match the CSV written by the
                // export methods, so a quoted value containing a comma stays in one cell.
                csvFormat.Delimiter = ',';
                csvFormat.TextQualifier = '"';

                workSheet.Cells["A1"].LoadFromText(new System.IO.FileInfo(sCSVFileName), csvFormat, OfficeOpenXml.Table.TableStyles.Medium28, true);

                ExcelNamedStyleXml namedStyleDate = excelPackage.Workbook.Styles.CreateNamedStyle("TableDate");
                namedStyleDate.Style.Numberformat.Format = "YYYY/MM/DD";

                ExcelNamedStyleXml namedStyleNumber = excelPackage.Workbook.Styles.CreateNamedStyle("TableNumber");
                namedStyleNumber.Style.Numberformat.Format = "###0.00000";

                // Dimension is the used range, which always includes at least the header row the
                // callers write.
                workSheet.Cells[workSheet.Dimension.Address].AutoFitColumns();

                excelPackage.SaveAs(new System.IO.FileInfo(sXLSXFileName));
                excelPackage.Dispose();


            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        private void CreateXLSFromCSV(string sCSVFileName, string sXLSFileName, string sDeviceName)
        {
            // Builds the .xls file only when the "export_create_xls" setting is exactly "1"; the
            // CSV is read through NPOIUtilities when it exists, and the records are passed on for
            // conversion.
            if (ConfigurationManager.AppSettings["export_create_xls"] != null && ConfigurationManager.AppSettings["export_create_xls"] == "1")
            {
                try
                {
                    IEnumerable<string[]> csvRecords = null;

                    if (System.IO.File.Exists(sCSVFileName))
                    {
                        csvRecords = NPOIUtilities.ReadCsv(sCSVFileName, ',');
                    }

                    NPOIUtilities.ConvertWithNPOI(sXLSFileName, sDeviceName, csvRecords);
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
        }

        #endregion

        #region Device List Filter

        /// <summary>
        /// Filters the device list on a name substring; an empty text clears the filter. Before the
        /// list has loaded there is no DataView and the text is ignored.
        /// </summary>
        private void h_txtDeviceFilter_TextChanged(object sender, EventArgs e)
        {
            string sDeviceName = txtDeviceFilter.Text;
            DataView dv = (DataView)grdDevicesOdo.ItemsSource;
            if (dv == null)
                return;

            if (!string.IsNullOrEmpty(sDeviceName))
            {
                // The value is escaped first, e.g. "50%" gives the filter DevName LIKE '%50[%]%',
                // so the percent sign is matched literally.
                dv.RowFilter = string.Format("DevName LIKE '%{0}%'", EscapeLikeValue(sDeviceName));
            }
            else
            {
                dv.RowFilter = "";
            }
        }

        /// <summary>
        /// Wraps [, ], % and *, which the DataView LIKE syntax treats as wildcards or brackets, in
        /// brackets. It doubles single quotes, which would otherwise end the string literal, e.g.
        /// O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '[':
                    case ']':
                    case '%':
                    case '*':
                        sb.Append('[').Append(ch).Append(']');
                        break;
                    case '\'':
                        sb.Append("''");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        #endregion

        #region Variables area

        /// <summary>
        /// Set from TMClientSettings.Logger in the constructor and used for load errors and for the
        /// start, end and failure messages of the exports.
        /// </summary>
        private NLog.Logger objMainLogging;
        #endregion
    }
}
