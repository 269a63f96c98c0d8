/*
 * Connects the main window's controls to work in other parts of the class and in other windows.
 * Progress values reach the UI thread through the Dispatcher, and DisplayReports, which runs on a
 * worker, leaves its page in lrpDisplayReports and its page count in the page text box. Commands
 * go to the GPRS server as one pipe-separated ASCII message. The receive side keeps itself going:
 * each completed receive posts the next one until the server closes the connection or an error
 * occurs. The exports share AskExportFile, which returns the chosen path without its extension;
 * the CSV writers append ".csv", while the Excel writers save under the name they are given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using GMap.NET.WindowsPresentation;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Handlers and helpers the main window's parts call: the progress dialog texts, the GPRS command path, the
    /// report date filters and the menu items that open their windows.
    /// </summary>
    public partial class MainWindow
    {
        #region Progress

        /// <summary>
        /// Does nothing while no progress dialog is open, so callers don't need to check.
        /// </summary>
        private void SetGeneralProgressDescriptionValue(string sDescription, double dProgress)
        {
            if (genProgressDialog != null)
            {
                genProgressDialog.Description = sDescription;
                genProgressDialog.Progress = dProgress;
            }
        }

        private void SetGeneralProgressTitleValue(string sTitle)
        {
            if (genProgressDialog != null)
            {
                genProgressDialog.Title = sTitle;
            }
        }

        /// <summary>Shows the description and nCurrent of nTotal on the progress dialog (from any thread).</summary>
        private void setGeneralProgressDescription(string sDescription, int nCurrent, int nTotal)
        {
            // Gives nCurrent as a percent of nTotal; for example, 3 of 12 gives 25. A zero or
            // negative total gives 0 rather than an infinite or NaN value.
            double dProgress = nTotal > 0 ? (double)nCurrent * 100 / nTotal : 0;
            // Invoke runs the update on the UI thread and blocks the caller until it is done.
            this.Dispatcher.Invoke(new Action<string, double>(SetGeneralProgressDescriptionValue), sDescription, dProgress);
        }

        #endregion

        #region GPRS

        /// <summary>
        /// Sends a command to a device through the GPRS server, as the device settings windows do: "cmd|last 8 IMEI
        /// digits|gprs,command|user". The GPRS server chooses the framing for the device's type itself
        /// (bIsPocketType is the caller's DeviceType == 4 check). False when the server connection failed.
        /// </summary>
        private bool SendToGprs(bool bIsPocketType, string sLast8IMEI, string sCommand)
        {
            try
            {
                // Adds the "gprs," prefix unless the command already starts with "gprs" in any
                // letter case: "reboot" becomes "gprs,reboot", while "GPRS,reboot" is kept. With
                // last digits 12345678 and user 7, the message sent is
                // "cmd|12345678|gprs,reboot|7".
                string sBody = sCommand.ToLower().StartsWith("gprs") ? sCommand : "gprs," + sCommand;
                // ASCII encoding turns any non-ASCII character into '?'.
                byte[] bToSend = Encoding.ASCII.GetBytes(string.Format("cmd|{0}|{1}|{2}", sLast8IMEI, sBody, StaticFields.LoggedUser.User_ID.ToString()));
                // A true result only means Send returned without throwing.
                StaticFields.SocketGprsServer.Send(bToSend, bToSend.Length, SocketFlags.None);
                return true;
            }
            catch (SocketException ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.SendToGprs. " + ex.Message);
                // Only native error 10054 shows the lost-connection warning; other socket errors
                // are just logged. Both failure paths fall through to false.
                if (ex.NativeErrorCode.Equals(10054))
                {
                    MessageBox.Show(this.FindResource("LoseGprsConnection").ToString(), this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.SendToGprs. " + ex.Message);
            }
            return false;
        }

        #endregion

        #region Filters

        /// <summary>
        /// Applies the filter only once both dates and both times are set, so a half-filled filter
        /// is ignored.
        /// </summary>
        private void h_DateTimefilte_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtFilterStartDate.SelectedDate.HasValue && dtFilterEndDate.SelectedDate.HasValue && tpckStart.Value.HasValue && tpckEnd.Value.HasValue)
            {
                SetDateTimeFilter();
            }
        }

        private void h_tcpckFilter_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The date handler never reads its event argument, so null is passed.
            h_DateTimefilte_SelectedDateChanged(sender, null);
        }

        /// <summary>
        /// Each picker updates only its own bound: the start becomes midnight of its day, and the
        /// end becomes 23:59:00 of its day.
        /// </summary>
        private void h_DateTimefilteSummary_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == dtStartSummaryData && dtStartSummaryData.SelectedDate.HasValue)
            {
                dtStartFilterSummary = new DateTime(dtStartSummaryData.SelectedDate.Value.Year, dtStartSummaryData.SelectedDate.Value.Month, dtStartSummaryData.SelectedDate.Value.Day, 0, 0, 0);
            }
            else if (sender == dtEndSummaryData && dtEndSummaryData.SelectedDate.HasValue)
            {
                dtEndFilterSummary = new DateTime(dtEndSummaryData.SelectedDate.Value.Year, dtEndSummaryData.SelectedDate.Value.Month, dtEndSummaryData.SelectedDate.Value.Day, 23, 59, 0);
            }
        }

        /// <summary>
        /// Only the first character of the typed text is checked.
        /// </summary>
        private void h_txtInactivityValue_PreviewINput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!Char.IsNumber(e.Text, 0))
                e.Handled = true;
        }

        private void h_popSMS_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            popSMS.IsOpen = false;
        }

        #endregion

        #region Menu

        /// <summary>
        /// These menu windows open modally and are owned by the main window, so each stays above it
        /// and blocks it until closed.
        /// </summary>
        private void mnUserGroup_Click(object sender, RoutedEventArgs e)
        {
            UserGroup frm = new UserGroup();
            frm.Owner = this;
            frm.ShowDialog();
        }

        private void mnuUser_Click(object sender, RoutedEventArgs e)
        {
            UserMaintenance frm = new UserMaintenance();
            frm.Owner = this;
            frm.ShowDialog();
        }

        private void mnuChangePwd_Click(object sender, RoutedEventArgs e)
        {
            ChangePassword frm = new ChangePassword();
            frm.Owner = this;
            frm.ShowDialog();
        }

        /// <summary>
        /// The modem list window is kept in fModemList rather than in a local variable.
        /// </summary>
        private void mnuModem_Click(object sender, RoutedEventArgs e)
        {
            fModemList = new FullModemList();
            fModemList.Owner = this;
            fModemList.ShowDialog();
        }

        /// <summary>
        /// The zone and landmark menu items both open the same map data editor.
        /// </summary>
        private void h_mnuZoneData_Click(object sender, RoutedEventArgs e)
        {
            h_MnuMapData_Click(sender, e);
        }

        private void h_MnuLandmarkData_Click(object sender, RoutedEventArgs e)
        {
            h_MnuMapData_Click(sender, e);
        }

        private void h_mnuOdo_Click(object sender, RoutedEventArgs e)
        {
            OdometerByDevice frm = new OdometerByDevice();
            frm.Owner = this;
            frm.ShowDialog();
        }

        private void h_mnuHelpContent_Click(object sender, RoutedEventArgs e)
        {
            HelpTips frm = new HelpTips();
            frm.Owner = this;
            frm.ShowDialog();
        }

        private void h_lnkUpdate_Click(object sender, RoutedEventArgs e)
        {
            h_mnuItemUpdatesAvailable_Click(sender, e);
        }

        private void h_lnkLogout_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before Close, so it is already true while the window's closing
            // events run.
            bLogOut = true;
            Close();
        }

        #endregion

        #region Start-up fills

        /// <summary>The searches of the device activity list (ActivityFilter reads the index: none, TLD, name, last report type, group).</summary>
        private void FillDeviceActivitySearch()
        {
            cboDeviceActivityFilter.Items.Clear();
            cboDeviceActivityFilter.Items.Add(this.FindResource("None").ToString());
            cboDeviceActivityFilter.Items.Add(this.FindResource("TLD").ToString());
            cboDeviceActivityFilter.Items.Add(this.FindResource("Name").ToString());
            cboDeviceActivityFilter.Items.Add(this.FindResource("LastReportType").ToString());
            cboDeviceActivityFilter.Items.Add(this.FindResource("Group").ToString());
            // Index 0 is "None". The order of the items matters, because the filter reads the
            // index.
            cboDeviceActivityFilter.SelectedIndex = 0;
        }

        /// <summary>The device views of the device tree (nViewDevFilter).</summary>
        private void FillViewDeviceFilter()
        {
            // The keys are the filter enum values stored as boxed ints. Binding a Hashtable yields
            // DictionaryEntry items, which is why Value is displayed and Key is the selected
            // value.
            Hashtable htViewDeviceFilter = new Hashtable();

            htViewDeviceFilter.Add((int)EnumDeviceFilter.ALL, this.FindResource("AllDevices"));
            htViewDeviceFilter.Add((int)EnumDeviceFilter.ASSIGNED, this.FindResource("AssignedDevices"));
            htViewDeviceFilter.Add((int)EnumDeviceFilter.UNASSIGNED, this.FindResource("UnassignedDevices"));

            cboViewDeviceFilter.ItemsSource = htViewDeviceFilter;
            cboViewDeviceFilter.DisplayMemberPath = "Value";
            cboViewDeviceFilter.SelectedValuePath = "Key";
        }

        private void h_cboViewDeviceFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is null while nothing is chosen, for example before ItemsSource is
            // set, and the int cast below would fail then.
            if (cboViewDeviceFilter.SelectedValue == null)
                return;

            // Unboxes the Hashtable key back to the filter value before the device list is rebuilt
            // with it.
            nViewDevFilter = (int)cboViewDeviceFilter.SelectedValue;
            ProcessPelvotraList();
        }

        /// <summary>The application settings' blink of the selected report marker, on the markers shown.</summary>
        private void SetBlinkSelected()
        {
            // Only markers drawn with a CustomMarker shape take the setting.
            foreach (GMapMarker objMarker in MainMap.Markers)
            {
                if (objMarker.Shape is CustomMarker)
                {
                    ((CustomMarker)objMarker.Shape).BlinkSelected = StaticFields.BlinkSelected;
                }
            }
        }

        /// <summary>The application settings' tile grid lines on both maps.</summary>
        private void SetMapGridLine()
        {
            // Both maps follow the same grid setting.
            MainMap.ShowTileGridLines = StaticFields.ShowGridLines;
            MainMap_LiveTrack.ShowTileGridLines = StaticFields.ShowGridLines;
        }

        #endregion

        #region GPRS server

        /// <summary>
        /// Starts reading the GPRS server connection. The server sends the fleet monitors its notices ("con|" the
        /// connected devices, "upg|" firmware progress); this window shows none of them, so they are read and
        /// dropped, which keeps the server's sends from piling up. A closed connection ends the reading; the method
        /// timer reconnects (h_objMethodTimer_Elapsed).
        /// </summary>
        private void BeginRecievedFromGprsServer()
        {
            // There is nothing to read without a connected socket, and the loop stays stopped
            // until it is started again after a reconnect.
            if (StaticFields.SocketGprsServer == null || !StaticFields.SocketGprsServer.Connected)
                return;

            try
            {
                // Each receive gets a fresh buffer; its contents are never read.
                byte[] bBuffer = new byte[8192];
                // The socket is passed as the state object, so the callback ends the receive on
                // that same socket even if StaticFields.SocketGprsServer has been replaced in the
                // meantime.
                StaticFields.SocketGprsServer.BeginReceive(bBuffer, 0, bBuffer.Length, SocketFlags.None, h_GprsServerReceived, StaticFields.SocketGprsServer);
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.BeginRecievedFromGprsServer. " + ex.Message);
            }
        }

        private void h_GprsServerReceived(IAsyncResult ar)
        {
            try
            {
                Socket objSocket = (Socket)ar.AsyncState;
                // A count above 0 posts the next receive. A count of 0 means the server closed the
                // connection, which ends the loop; a logged exception ends it as well.
                if (objSocket.EndReceive(ar) > 0)
                {
                    BeginRecievedFromGprsServer();
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.h_GprsServerReceived. " + ex.Message);
            }
        }

        #endregion

        #region Window and lists

        private void h_MainWindow_LostFocus(object sender, RoutedEventArgs e)
        {
            popSMS.IsOpen = false;
        }

        private void h_MainWindow_Deactivated(object sender, EventArgs e)
        {
            popSMS.IsOpen = false;
        }

        private void h_tmSubTabPelvotra_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from lists and combo boxes inside the tabs, so only a
            // change raised by the sub-tab control itself reloads the reports.
            if (e.OriginalSource == tmSubTabPelvotra)
            {
                InitDisplayRecorts();
            }
        }

        private void h_btnRefreshDevice_Click(object sender, RoutedEventArgs e)
        {
            ProcessPelvotraList();
            ProcessAssetList();
        }

        private void GridSplitter_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void GridSplitter_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Setting the cursor to null lets the elements under the mouse choose it again.
            this.Cursor = null;
        }

        private void h_txtFilterLandmark_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                InitDisplayRecorts();
            }
        }

        /// <summary>While the mouse is over the report list it does not refresh (see h_MainWindow_Loaded).</summary>
        private void h_grbLocationReports_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The flag check means the text is rewritten once each time the mouse enters the list,
            // not on every move.
            if (bIsAutoRefresh)
            {
                txtAutoRefresh.Text = this.FindResource("Refresh").ToString() + ": " + this.FindResource("Off").ToString().ToUpper();
                bIsAutoRefresh = false;
            }
        }

        private void h_grbLocationReports_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the list turns auto refresh back on.
            txtAutoRefresh.Text = this.FindResource("Refresh").ToString() + ": " + this.FindResource("On").ToString().ToUpper();
            bIsAutoRefresh = true;
        }

        private void h_mnuClear_Click(object sender, RoutedEventArgs e)
        {
            h_btnClearMarkers_Click(sender, e);
        }

        private void h_lbMainReports_ReportSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PlotToDetailMap();
        }

        /// <summary>
        /// Draws the loaded zones and landmarks on the main map only, each as far as its own show
        /// flag allows; the live tracking map isn't touched here.
        /// </summary>
        private void h_bwGetZones_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (zoneList != null && bShowZone)
            {
                foreach (Zone zn in zoneList)
                {
                    DisplayZoneOnMap(zn);
                }
            }

            if (ldList != null && bShowLD)
            {
                foreach (CustomLandmark ld in ldList)
                {
                    DisplayLDMarkerOnMap(ld);
                }
            }
        }

        #endregion

        #region Live tracking

        private void h_btnFindLiveTracking_Click(object sender, RoutedEventArgs e)
        {
            // Brings the live tracking tab forward, then starts a refresh unless one is already
            // running.
            tbLiveTracking.IsSelected = true;
            h_btnRefreshLiveTracking_Click(sender, e);
        }

        private void h_chkUseReportIconLiveTrack_Checked(object sender, RoutedEventArgs e)
        {
            h_btnRefreshLiveTracking_Click(sender, e);
        }

        /// <summary>Opens the one-map-per-device live tracking window over the checked devices.</summary>
        private void h_btnViewIndividualLiveTracking_Click(object sender, RoutedEventArgs e)
        {
            // A closed window is no longer loaded, so a new one is made and given the live map's
            // provider, its map mode and the device activity list; a window that is still open is
            // reused as it is.
            if (fLiveTracking == null || !fLiveTracking.IsLoaded)
            {
                fLiveTracking = new IndividualLiveTracking();
                fLiveTracking.MapProvider = MainMap_LiveTrack.MapProvider;
                fLiveTracking.MapMode = MainMap_LiveTrack.Manager.Mode;
                fLiveTracking.DeviceActivities = alActivityDevice;
            }

            // Checked devices from both lists are added once each; devices added earlier stay even
            // if they are now unchecked.
            foreach (var d in devAssignedDisplayList.Where(d => d.IsChecked).Concat(devUnassignedDisplayList.Where(d => d.IsChecked)))
            {
                if (fLiveTracking.DeviceSelected.Contains(d) == false)
                {
                    fLiveTracking.DeviceSelected.Add(d);
                }
            }

            // The window is shown first, and only then builds its maps and fills them with
            // activity.
            fLiveTracking.Show();
            fLiveTracking.LoadWindows();
            fLiveTracking.RefreshDeviceActivity();
        }

        #endregion

        #region Exports

        /// <summary>
        /// Asks for a file name and returns it with the extension removed; for example,
        /// D:\exports\trips.csv gives D:\exports\trips. Returns null when the dialog is cancelled.
        /// </summary>
        private string AskExportFile(string sFilter)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = sFilter;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(saveFileDialog.FileName), System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.FileName));
            }
            return null;
        }

        private void h_btnExportDeviceTripSummary_Click(object sender, RoutedEventArgs e)
        {
            string sFile = AskExportFile("CSV (*.csv)|*.csv");
            if (sFile != null) ExportTripReportSummary(sFile);
        }

        private void h_btnExportIdleTimeSummary_Click(object sender, RoutedEventArgs e)
        {
            string sFile = AskExportFile("CSV (*.csv)|*.csv");
            if (sFile != null) ExportIdleTimeSummary(sFile);
        }

        private void h_btnExportOverSpeedingSummary_Click(object sender, RoutedEventArgs e)
        {
            string sFile = AskExportFile("CSV (*.csv)|*.csv");
            if (sFile != null) ExportOverSpeedingSummary(sFile);
        }

        private void h_btnExportTripMonitoringSummary_Click(object sender, RoutedEventArgs e)
        {
            string sFile = AskExportFile("CSV (*.csv)|*.csv");
            if (sFile != null) ExportTripMonitoringSummary(sFile);
        }

        /// <summary>Writes the device activity list as the window shows it (name, group, TLD, last report type).</summary>
        private void h_btnExportPelvotraDevicesActivity_Click(object sender, RoutedEventArgs e)
        {
            string sFile = AskExportFile("CSV (*.csv)|*.csv");
            if (sFile == null)
                return;

            try
            {
                // Writes UTF-8 with append set to false, so an existing file of that name is
                // overwritten.
                using (StreamWriter sw = new StreamWriter(sFile + ".csv", false, Encoding.UTF8))
                {
                    sw.WriteLine(Utilities.CsvLine(this.FindResource("Name").ToString(), this.FindResource("Group").ToString(),
                        this.FindResource("TLD").ToString(), this.FindResource("LastReportType").ToString()));
                    // When activityView exists, the rows follow it, so the file holds the list as
                    // filtered and sorted on screen; otherwise every entry of alActivityDevice is
                    // written.
                    foreach (DeviceActivity act in activityView != null ? activityView.Cast<DeviceActivity>() : alActivityDevice)
                    {
                        // A report type with no value is written as an empty field.
                        sw.WriteLine(Utilities.CsvLine(act.DeviceName, act.GroupName, act.TLD,
                            act.LastMessageReportType.HasValue ? act.LastMessageReportType.Value.ToString() : string.Empty));
                    }
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.h_btnExportPelvotraDevicesActivity_Click. " + ex.Message);
            }
        }

        private void h_mnuExportAllDevices_Click(object sender, RoutedEventArgs e)
        {
            // Assigned devices are written first, then unassigned ones, each in list order.
            ExportDeviceList(devAssignedDisplayList.Concat(devUnassignedDisplayList));
        }

        private void h_mnuExportSelectedDevices_Click(object sender, RoutedEventArgs e)
        {
            ExportDeviceList(devAssignedDisplayList.Concat(devUnassignedDisplayList).Where(d => d.IsChecked));
        }

        private void h_mnuExportSelectedDevices_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs when the menu item loads and enables the export only while at least one device
            // is checked.
            mnuDevicesExportSelected.IsEnabled = devAssignedDisplayList.Concat(devUnassignedDisplayList).Any(d => d.IsChecked);
        }

        /// <summary>Writes the devices' records (name, IMEI, mobile number) as MultiDeviceFeeder reads them back.</summary>
        private void ExportDeviceList(IEnumerable<DeviceDisplay> devices)
        {
            string sFile = AskExportFile("CSV (*.csv)|*.csv");
            if (sFile == null)
                return;

            try
            {
                using (StreamWriter sw = new StreamWriter(sFile + ".csv", false, Encoding.UTF8))
                {
                    // No header line is written; each row holds name, IMEI and mobile number.
                    foreach (DeviceDisplay d in devices)
                    {
                        sw.WriteLine(Utilities.CsvLine(d.DeviceCore.Name, d.DeviceCore.IMEI, d.DeviceCore.Mobile_No));
                    }
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.ExportDeviceList. " + ex.Message);
            }
        }

        #endregion

        #region Report list

        /// <summary>
        /// Reads the page of reports (nRecordDisplayStartRow, nRecordDisplayPerPage) of the selected device, or of the
        /// selected asset on the asset tabs, between the filter dates, into lrpDisplayReports for
        /// h_bwSelectedAsset_RunWorkerCompleted; sets the page count. Runs on the selected-asset worker.
        /// </summary>
        private void DisplayReports(int nID)
        {
            try
            {
                System.ServiceModel.EndpointAddress conAddress = new System.ServiceModel.EndpointAddress(StaticFields.ServiceCoreHostAddress);
                // The binding comes from Utilities with int.MaxValue as its size.
                System.ServiceModel.BasicHttpBinding bind = Utilities.CreateMtomBinding(int.MaxValue);
                MiveRio.LocationReportServiceClient client = new MiveRio.LocationReportServiceClient(bind, conAddress);

                int nTotalRecords;
                LocationReport[] lrReports;
                // The device tab queries by device ID and the asset tabs by asset ID; both use the
                // same start row, page size and filter dates.
                if (bIsTabPelvotraSelected)
                {
                    nTotalRecords = client.GetTotalRecordsLocationReportsDevice(nID, dtStartFilter, dtEndFilter);
                    lrReports = client.GetLocationReportDevice(nID, nRecordDisplayStartRow, nRecordDisplayPerPage, dtStartFilter, dtEndFilter, true);
                }
                else
                {
                    nTotalRecords = client.GetTotalRecordsLocationReportsAsset(nID, dtStartFilter, dtEndFilter);
                    lrReports = client.GetLocationReportAsset(nID, nRecordDisplayStartRow, nRecordDisplayPerPage, dtStartFilter, dtEndFilter);
                }

                List<LocationReportDisplay> lstDisplay = new List<LocationReportDisplay>();
                // A null answer is treated as an empty page.
                foreach (LocationReport lr in lrReports ?? new LocationReport[0])
                {
                    // A report with info reports becomes an info row built from its first info
                    // report, or is dropped when info reports are excluded. Otherwise, a report
                    // with main reports becomes a row built from its first main report. A report
                    // with neither is skipped.
                    if (lr.InfoReports.Count > 0)
                    {
                        if (!bExcludeInfoReports)
                        {
                            InfoReportDisplay irDisplay = new InfoReportDisplay();
                            irDisplay.LocationReportCore = lr;
                            irDisplay.InfoReportCore = lr.InfoReports[0];
                            lstDisplay.Add(irDisplay);
                        }
                    }
                    else if (lr.MainReports.Count > 0)
                    {
                        MainReportDisplay mrdDisplay = new MainReportDisplay();
                        mrdDisplay.LocationReportCore = lr;
                        mrdDisplay.MainReportCore = lr.MainReports[0];
                        lstDisplay.Add(mrdDisplay);
                    }
                }

                lrpDisplayReports = lstDisplay.ToArray();
                // A successful load clears the disconnected note on the report list.
                bShowDisconnectedOnReportsList = false;

                // The page count rounds up: 95 records at 20 per page gives (95 + 19) / 20 = 5,
                // and 0 records gives 0.
                int nMaxPage = (nTotalRecords + nRecordDisplayPerPage - 1) / nRecordDisplayPerPage;
                // The text box belongs to the UI thread, while this method runs on the worker.
                this.Dispatcher.Invoke(new Action(() => { txtMaxPage.Text = nMaxPage.ToString(); }));
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.DisplayReports. " + ex.Message);
                lrpDisplayReports = null;
                bShowDisconnectedOnReportsList = true;
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.DisplayReports. " + ex.Message);
                lrpDisplayReports = null;
            }
        }

        #endregion

        /// <summary>Shows the trips and alarms of the selection, as the report filter's "Trips and alarms" line does.</summary>
        private void h_btnTrip_Click(object sender, RoutedEventArgs e)
        {
            // Setting SelectedValue changes the combo's selection just as a user pick would, and
            // raises its SelectionChanged.
            cboFilterReportType.SelectedValue = (int)ECommonReportType.TripsAndAlarms;
        }

        private void mnuQBSettings_Click(object sender, RoutedEventArgs e)
        {
            QuickCommandSettings frmQBSettings = new QuickCommandSettings();
            frmQBSettings.Owner = this;
            frmQBSettings.ShowDialog();
        }

        #region Summary exports (parked, odometer, analog fuel)

        private void h_btnExportParkedMonitoringSummary_Click(object sender, RoutedEventArgs e)
        {
            string sFile = AskExportFile("CSV (*.csv)|*.csv");
            // The file name is asked for before the summaries are checked; with no summaries
            // loaded, nothing is written.
            if (sFile == null || _parkedSummaries == null)
                return;

            try
            {
                using (StreamWriter sw = new StreamWriter(sFile + ".csv", false, Encoding.UTF8))
                {
                    // The header is fixed English text, unlike the activity export, which uses the
                    // resource names. Counts and times are turned into text with + "".
                    sw.WriteLine("Name,Group,Total Parked Time,Average Parked Time,Max Parked Time,Count,Last Parked,Last Parked Duration");
                    foreach (SummaryParkedReportDisplay parked in _parkedSummaries)
                    {
                        sw.WriteLine(Utilities.CsvLine(parked.DeviceName, parked.DeviceGroupName, parked.TotalParkedTime, parked.AverageParkedTime,
                            parked.MaxParkedTime, parked.CountParkedTime + "", parked.LastParkedTime + "", parked.LastParkedDuration));
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are logged with their stack trace and shown to the user.
                objMainLogging.Error("Error on MainWindow.h_btnExportParkedMonitoringSummary_Click: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }

        private void h_btnExportOdometerSummary_Click(object sender, RoutedEventArgs e)
        {
            string sFile = AskExportFile("CSV (*.csv)|*.csv");
            if (sFile == null || _odometerSummaries == null)
                return;

            try
            {
                using (StreamWriter sw = new StreamWriter(sFile + ".csv", false, Encoding.UTF8))
                {
                    // This header is also fixed English text, with one column for each value
                    // written below.
                    sw.WriteLine("Name,Group,Start Odometer,Last Odometer,Total Distance,Period,Count");
                    foreach (SummaryOdometerReportDisplay odo in _odometerSummaries)
                    {
                        sw.WriteLine(Utilities.CsvLine(odo.DeviceName, odo.DeviceGroupName, odo.StartOdometer + "", odo.LastOdometer + "",
                            odo.TotalDistance + "", odo.ReportStartEndDateTime, odo.ReportCount + ""));
                    }
                }
            }
            catch (Exception exc)
            {
                objMainLogging.Error("Error on MainWindow.h_btnExportOdometerSummary_Click: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>One sheet: each device's fuel used in the summary period, with its cost.</summary>
        private void ExportAnalogFuelSummary(string sFileName)
        {
            // With no summaries loaded, nothing is saved.
            if (_analogFuelSummaries == null)
                return;

            try
            {
                // The workbook exists only in memory until SaveAs writes it.
                using (OfficeOpenXml.ExcelPackage p = new OfficeOpenXml.ExcelPackage())
                {
                    OfficeOpenXml.ExcelWorksheet ws = p.Workbook.Worksheets.Add("Fuel Consumption");
                    // Row 1 is a title with the summary range as yyyy/MM/dd, row 2 holds the
                    // headers and the data starts at row 3; EPPlus cell indexes are 1-based.
                    ws.Cells["A1"].Value = "Fuel Consumption (" + dtStartFilterSummary.ToString("yyyy/MM/dd") + " - " + dtEndFilterSummary.ToString("yyyy/MM/dd") + ")";
                    string[] headers = { "Name", "Total Fuel Consumed", "Unit", "Fuel Cost", "Total Cost", "Cost Unit" };
                    for (int i = 0; i < headers.Length; i++)
                        ws.Cells[2, i + 1].Value = headers[i];

                    int row = 3;
                    foreach (SummaryAnalogFuelDisplay fuel in _analogFuelSummaries)
                    {
                        ws.Cells[row, 1].Value = fuel.DeviceName;
                        ws.Cells[row, 2].Value = fuel.TotalFuelConsumed;
                        ws.Cells[row, 3].Value = fuel.FuelUnit;
                        ws.Cells[row, 4].Value = fuel.FuelCost;
                        ws.Cells[row, 5].Value = fuel.TotalFuelCost;
                        ws.Cells[row, 6].Value = fuel.FuelCostUnit;
                        row++;
                    }
                    // Saves under the name it was given, without adding an extension.
                    p.SaveAs(new FileInfo(sFileName));
                }
            }
            catch (Exception exc)
            {
                objMainLogging.Error("Error on MainWindow.ExportAnalogFuelSummary: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>One sheet: each device's fuel used per month of the filter year, its total and monthly average.</summary>
        private void ExportAnalogMonthlyFuelSummary(string sFileName)
        {
            if (_analogMonthlyFuelSummaries == null)
                return;

            try
            {
                using (OfficeOpenXml.ExcelPackage p = new OfficeOpenXml.ExcelPackage())
                {
                    OfficeOpenXml.ExcelWorksheet ws = p.Workbook.Worksheets.Add("Monthly Fuel Consumption");
                    // The title carries the filter year.
                    ws.Cells["A1"].Value = "Monthly Fuel Consumption " + analogMonthlyYearFilter;
                    ws.Cells[2, 1].Value = "Name";
                    int row = 3;
                    foreach (SummaryAnalogFuelDisplay fuel in _analogMonthlyFuelSummaries)
                    {
                        ws.Cells[row, 1].Value = fuel.DeviceName;
                        int col = 2;
                        // Month columns start at column 2. The month headers on row 2 are written
                        // again with each device's row, so each device's month count decides where
                        // its Total and Monthly Average columns fall.
                        foreach (MonthlyAnalogFuelReadings month in DeviceAnalogMonthlyDetails.GetMonthlyFuelReadings(fuel, analogMonthlyYearFilter))
                        {
                            ws.Cells[2, col].Value = month.MonthStr;
                            ws.Cells[row, col].Value = month.TotalFuel;
                            col++;
                        }
                        ws.Cells[2, col].Value = "Total";
                        ws.Cells[row, col].Value = fuel.TotalMonthlyFuelConsumption;
                        ws.Cells[2, col + 1].Value = "Monthly Average";
                        ws.Cells[row, col + 1].Value = fuel.AverageMonthlyFuelConsumption;
                        row++;
                    }
                    p.SaveAs(new FileInfo(sFileName));
                }
            }
            catch (Exception exc)
            {
                objMainLogging.Error("Error on MainWindow.ExportAnalogMonthlyFuelSummary: " + exc.Message + " " + exc.StackTrace);
                MessageBox.Show(exc.Message);
            }
        }

        #endregion
    }
}
