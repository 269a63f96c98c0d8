/*
 * Shows one page of outbound SMS for a single device or a set of devices within a date range, with
 * paging, column sorting and Excel export. DisplayOutbox works out the start row from nCurrentPage
 * and fetches that page and the total count from the message service. It binds the page, forces a
 * descending DateCreated sort and updates the max page box. The paging buttons and arrow keys only
 * rewrite txtCurrentPage, and that box's TextChanged handler clamps the value and reloads, so
 * every page change runs through it. The caller sets DeviceToShow or DevicesToShow and the date
 * filters before the window loads. Export writes the currently loaded page to an xlsx file and
 * opens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Data;
using System.Windows.Input;
using System.ServiceModel;

using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Core;
using NLog;
using Pelvotra.M1.Configuration;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Documents;
using System.IO;
using System.Diagnostics;

namespace Pelvotra.M1.Win.Client {
    public partial class Outbox : System.Windows.Window {

        #region private variables
        /// <summary>
        /// Page size, used both for the service's start row and for the page count.
        /// </summary>
        private int nRecordDisplayPerPage = 100;
        private Device dev;
        private DateTime dtStartFilter, dtEndFilter;
        private GridViewColumnHeader _CurSortCol = null;
        private SortAdorner _CurAdorner = null;
        private int nRecordDisplayStartRow;
        /// <summary>
        /// Page numbers start at 1; 0 means there is no page yet, and the query then starts at row
        /// 0.
        /// </summary>
        private int nCurrentPage;
        private List<Device> devs;
        private Logger objMainLogging;
        /// <summary>
        /// Holds only the last page loaded, not every record; export writes exactly this table.
        /// </summary>
        private DataTable dtFullOutbound = new DataTable();
        #endregion

        /// <summary>
        /// Read only when DeviceToShow is null.
        /// </summary>
        public List<Device> DevicesToShow {
            get {
                return devs;
            }
            set {
                devs = value;
            }
        }
        /// <summary>
        /// The setter reads dev.Name for the title, so assigning null throws.
        /// </summary>
        public Device DeviceToShow {
            get {
                return dev;
            }
            set {
                dev = value;
                this.Title = this.FindResource("OutboxWindowTitle").ToString() + ": " + dev.Name;
            }
        }
        /// <summary>
        /// Also pushes the value into the date picker, whose SelectedDateChanged handler writes the
        /// same value back.
        /// </summary>
        public DateTime DateTimeStartFilter {
            get {
                return dtStartFilter;
            }
            set {
                dtFilterStartDate.SelectedDate = value;
                dtStartFilter = value;
            }
        }
        public DateTime DateTimeEndFilter {
            get {
                return dtEndFilter;
            }
            set {
                dtFilterEndDate.SelectedDate = value;
                dtEndFilter = value;
            }
        }
        public Outbox() {
            InitializeComponent();
        }

        /// <summary>
        /// Must run after the Loaded handler has set objMainLogging, because every step logs
        /// through it.
        /// </summary>
        private void DisplayOutbox() {
            if (nCurrentPage != 0) {
                // Pages are 1-based, so with 100 rows per page, page 3 starts at row 200.
                nRecordDisplayStartRow = (nRecordDisplayPerPage * nCurrentPage) - nRecordDisplayPerPage;
            }
            else {
                nRecordDisplayStartRow = 0;
            }
            objMainLogging.Info("Outbox.DisplayOutbox, Start Row: " + nRecordDisplayStartRow);
            int nTotalRecordCount = 0;
            EndpointAddress addr = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            BasicHttpBinding serviceBinding = new BasicHttpBinding();
            serviceBinding.MessageEncoding = WSMessageEncoding.Mtom;
            serviceBinding.UseDefaultWebProxy = true;
            serviceBinding.TextEncoding = System.Text.Encoding.UTF8;
            serviceBinding.MaxBufferSize = int.MaxValue;
            serviceBinding.MaxReceivedMessageSize = 2147483647;

            var Serv = new MsgServiceClient(serviceBinding, addr);
            int nUserID;
            // Users named ADMIN or ADMINISTRATOR in any case, or holding access right "2018", are
            // sent as -2 instead of their own user ID.
            if (StaticFields.LoggedUser.Username.ToUpper()=="ADMIN" || StaticFields.LoggedUser.Username.ToUpper()=="ADMINISTRATOR" || StaticFields.SecToken.HasAccess("2018"))
            {
                nUserID=-2;
            }
            else
            {
                nUserID = StaticFields.LoggedUser.User_ID;
            }
            objMainLogging.Info("Outbox.DisplayOutbox, User ID: " + nUserID);
            
            DataTable dtOutgoing = new DataTable();
            try {
                if (dev != null) {
                    // Each device is keyed by Mobile_No unless that is empty or "unknown" in any
                    // case, in which case its IMEI is used.
                    dtOutgoing = Serv.GetOutBoundSMS(dtStartFilter, dtEndFilter, nRecordDisplayStartRow, nRecordDisplayPerPage, (dev.Mobile_No.ToLower() == "unknown" || dev.Mobile_No.Length <= 0 ? dev.IMEI : dev.Mobile_No), nUserID);
                    if (dtOutgoing != null && dtOutgoing.Rows != null) {
                        objMainLogging.Info("Outbox.DisplayOutbox, outbound messages received: " + dtOutgoing.Rows.Count);
                    }
                    nTotalRecordCount = Serv.GetOutBoundSMSCount(dtStartFilter, dtEndFilter, (dev.Mobile_No.ToLower() == "unknown" || dev.Mobile_No.Length <= 0 ? dev.IMEI : dev.Mobile_No), nUserID);
                    objMainLogging.Info("Outbox.DisplayOutbox, outbound total records: " + nTotalRecordCount);
                }
                else {
                    // When neither a device nor a device list is set, no call is made, so an empty
                    // table and a total of 0 are shown.
                    if (devs != null && devs.Count > 0) {
                        string sDeviceList = string.Empty;
                        objMainLogging.Info("Outbox.DisplayOutbox, loading multiple devices outbox.");
                        foreach (Device d in devs) {
                            // Devices with number "123" and with number "unknown" and IMEI "999"
                            // give "123,999" once the trailing comma is removed.
                            sDeviceList += (d.Mobile_No.ToLower()=="unknown"  || d.Mobile_No.Length<=0 ? d.IMEI : d.Mobile_No) + ",";
                        }
                        if (sDeviceList.EndsWith(",")) {
                            sDeviceList = sDeviceList.Remove(sDeviceList.Length - 1);
                        }
                        objMainLogging.Info("Outbox.DisplayOutbox, devices " + sDeviceList);
                        dtOutgoing = Serv.GetOutBoundSMS(dtStartFilter, dtEndFilter, nRecordDisplayStartRow, nRecordDisplayPerPage, sDeviceList, nUserID);
                        if (dtOutgoing != null && dtOutgoing.Rows != null) {
                            objMainLogging.Info("Outbox.DisplayOutbox, outbound messages received: " + dtOutgoing.Rows.Count);
                        }
                        nTotalRecordCount = Serv.GetOutBoundSMSCount(dtStartFilter, dtEndFilter, sDeviceList, nUserID);
                        objMainLogging.Info("Outbox.DisplayOutbox, outbound total record: " + nTotalRecordCount);
                    }
                }
            }
            catch (Exception ex) {
                objMainLogging.Error("An error occurred at Outbox.DisplayFuelRecord: " + ex.Message + " " + ex.StackTrace);
                dtOutgoing = null;
            }
            finally {
                Utilities.CloseClients(Serv);
            }
            
            Binding myBindingActivities = new Binding();
            if (dtOutgoing != null) {
                if (dtOutgoing.Columns.Contains("DateCreated")) {
                    dtOutgoing.DefaultView.Sort = "DateCreated, DateSent asc";
                }
            }
            else {
                MessageBox.Show("Failed to load outbox. Please try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            lvOutbound.DataContext = dtOutgoing;
            // The pathless binding turns the table set as DataContext into the item source.
            lvOutbound.SetBinding(ListView.ItemsSourceProperty, myBindingActivities);

            dtFullOutbound = dtOutgoing;

            // Rounds the page count up, so 250 records give 2 full pages plus 1 for the remaining
            // 50, which is 3; 0 records give 0.
            int nPage = 0;
            if (nTotalRecordCount > 0) {
                nPage = nTotalRecordCount / nRecordDisplayPerPage;
                if (nTotalRecordCount % nRecordDisplayPerPage > 0) {
                    nPage += 1;
                }
            }
            // Each reload resets the sort to the DateCreated header, descending, whatever column
            // or direction the user had chosen.
            ListSortDirection direction = ListSortDirection.Ascending;
            GridViewColumnHeader header = grdhdDateCreated;
            string sortBy = header.Tag as string;
            if (_CurSortCol != null) {
                if (_CurAdorner != null) {
                    direction = _CurAdorner.Direction;
                }
                // The old arrow is removed before the new one is added, so only one header shows a
                // sort adorner.
                AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
                lvOutbound.Items.SortDescriptions.Clear();
            }
            direction = ListSortDirection.Descending;
            _CurSortCol = header;
            _CurAdorner = new SortAdorner(_CurSortCol, direction);
            AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
            lvOutbound.Items.SortDescriptions.Add(new SortDescription(sortBy, direction));
            objMainLogging.Info("Outbox.DisplayOutbox, invoke set max page.");
            // Runs SetMaxPage on the window's dispatcher and waits for it to finish.
            Dispatcher.Invoke(new Action<int>(SetMaxPage), nPage);



        }
        /// <summary>
        /// The header's Tag names the field to sort by. Clicking the same header while it is
        /// ascending switches to descending; clicking any other header, or the same one while
        /// descending, sorts ascending.
        /// </summary>
        private void lvActivity_SortClick(object sender, RoutedEventArgs e) {

            GridViewColumnHeader header = sender as GridViewColumnHeader;
            string sortBy = header.Tag as string;
            if (_CurSortCol != null) {
                AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
                lvOutbound.Items.SortDescriptions.Clear();
            }

            ListSortDirection direction = ListSortDirection.Ascending;
            if ((_CurSortCol == header) && (_CurAdorner.Direction == ListSortDirection.Ascending)) {
                direction = ListSortDirection.Descending;
            }

            _CurSortCol = header;
            _CurAdorner = new SortAdorner(_CurSortCol, direction);
            AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
            lvOutbound.Items.SortDescriptions.Add(new SortDescription(sortBy, direction));

        }



        #region private events
        /// <summary>
        /// The logger must be assigned before DisplayOutbox, which logs from its first step.
        /// </summary>
        private void h_Outbox_Loaded(object sender, RoutedEventArgs e) {
            objMainLogging = TMClientSettings.Logger;
            Utilities.SetLanguageResource(this, string.Empty);
            DisplayOutbox();
        }

        /// <summary>
        /// A cleared picker keeps the previous filter value, and a new date applies only on the
        /// next load, from Refresh or a page change.
        /// </summary>
        private void h_DateTimefilte_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
            if (sender == dtFilterStartDate) {
                dtStartFilter = dtFilterStartDate.SelectedDate ?? dtStartFilter;
            }
            if (sender == dtFilterEndDate) {
                dtEndFilter = dtFilterEndDate.SelectedDate ?? dtEndFilter;
            }
        }

        private void h_btnRefresh_Click(object sender, RoutedEventArgs e) {
            DisplayOutbox();
        }
        /// <summary>
        /// Every change to the page box reloads, including each keystroke: typing "12" loads page 1
        /// and then page 12. It returns early while txtMaxPage is not yet assigned.
        /// </summary>
        private void h_txtCurrentPage_TextChanged(object sender, TextChangedEventArgs e) {
            if (txtCurrentPage.Text.Length > 0) {
                if (txtMaxPage != null) {
                    if (nCurrentPage > int.Parse(txtMaxPage.Text)) {
                        nCurrentPage = int.Parse(txtMaxPage.Text);
                        txtCurrentPage.Text = nCurrentPage.ToString();
                    }
                }
                else {
                    return;
                }
                int nParsedPage;
                if (!int.TryParse(txtCurrentPage.Text, out nParsedPage)) {
                    return;
                }
                nCurrentPage = nParsedPage;
                // A page above the maximum rewrites the box, which re-enters this handler; with a
                // maximum of 3, typing 7 sets the box to "3" and loads page 3.
                if (nCurrentPage > int.Parse(txtMaxPage.Text)) {
                    txtCurrentPage.Text = txtMaxPage.Text;
                    return;
                }
                DisplayOutbox();
            }
        }
        /// <summary>
        /// Shows page 1 unless there are no pages; a reload happens only when the text actually
        /// changes.
        /// </summary>
        private void h_btnReportsMoveFirst_Click(object sender, RoutedEventArgs e) {
            if (txtCurrentPage.Text != "0") {
                txtCurrentPage.Text = "1";
            }
            else {
                txtCurrentPage.Text = "0";
            }
        }

        private void h_btnReportsMovePrev_Click(object sender, RoutedEventArgs e) {
            if (nCurrentPage > 1) {
                nCurrentPage--;
                txtCurrentPage.Text = nCurrentPage.ToString();
                return;
            }
            if (txtCurrentPage.Text != "0") {
                txtCurrentPage.Text = "1";
            }
            else {
                txtCurrentPage.Text = "0";
            }
        }

        /// <summary>
        /// At the last page this rewrites the box with the same text, which raises no change and
        /// causes no reload.
        /// </summary>
        private void h_btnReportsMoveNext_Click(object sender, RoutedEventArgs e) {
            if (nCurrentPage < int.Parse(txtMaxPage.Text)) {
                nCurrentPage++;
                txtCurrentPage.Text = nCurrentPage.ToString();
                return;
            }
            txtCurrentPage.Text = txtMaxPage.Text;
        }

        /// <summary>
        /// Does nothing when there are no pages.
        /// </summary>
        private void h_btnReportsMoveLast_Click(object sender, RoutedEventArgs e) {
            if (txtMaxPage.Text != "0") {
                nCurrentPage = int.Parse(txtMaxPage.Text);
                txtCurrentPage.Text = nCurrentPage.ToString();
            }
        }

        /// <summary>
        /// Corrects an out-of-range nCurrentPage when the box loses focus.
        /// </summary>
        private void h_txtCurrentPage_LostFocus(object sender, RoutedEventArgs e) {
            if (nCurrentPage > int.Parse(txtMaxPage.Text)) {
                nCurrentPage = int.Parse(txtMaxPage.Text);
                txtCurrentPage.Text = nCurrentPage.ToString();
            }
        }
        /// <summary>
        /// Rejects any typed text that is not all digits.
        /// </summary>
        private void h_Pages_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = !e.Text.All(char.IsNumber);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Up stops at the maximum page text and Down stops at 1 or 0; each change reloads through
        /// the page box's TextChanged handler.
        /// </summary>
        private void h_Page_KeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Up) {
                if (txtCurrentPage.Text.Length > 0 && txtCurrentPage.Text.All(char.IsNumber) && txtCurrentPage.Text != txtMaxPage.Text) {
                    txtCurrentPage.Text = (int.Parse(txtCurrentPage.Text) + 1).ToString();
                }
            }
            else {
                if (e.Key == Key.Down) {
                    if (txtCurrentPage.Text.Length > 0 && txtCurrentPage.Text.All(char.IsNumber)) {
                        if (txtCurrentPage.Text != "1" && txtCurrentPage.Text != "0") {
                            txtCurrentPage.Text = (int.Parse(txtCurrentPage.Text) - 1).ToString();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// With no pages, the current page is forced to 0, so the next query starts at row 0.
        /// </summary>
        private void h_txtMaxPage_TextChanged(object sender, TextChangedEventArgs e) {
            if (txtMaxPage.Text == "0") {
                txtCurrentPage.Text = "0";
            }
        }

        /// <summary>
        /// Moving the box from "0" to "1" raises TextChanged, so the first load is followed by a
        /// second fetch of page 1 from the same start row 0.
        /// </summary>
        private void SetMaxPage(int nPage) {
            txtMaxPage.Text = nPage.ToString();
            if (txtCurrentPage.Text == "0" && nPage > 0) {
                txtCurrentPage.Text = "1";
            }
        }

        private void h_btnExportDeviceReport_Click(object sender, RoutedEventArgs e)
        {

            if (dtFullOutbound == null)
            {
                return;
            }

            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog1.Filter = "Excel file (*.xlsx)|*.xlsx";
            try
            {

                if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string myFile = saveFileDialog1.FileName;
                    // The existing file is deleted first, because the package would otherwise open
                    // that workbook instead of creating a new one.
                    if (File.Exists(myFile)) File.Delete(myFile);

                    //Save the selected data in a new file
                    FileInfo excelFile = new FileInfo(myFile);


                    using (OfficeOpenXml.ExcelPackage package = new OfficeOpenXml.ExcelPackage(excelFile))
                    {
                        // Clone copies only the schema, and Status is retyped while the table is
                        // still empty, which DataTable allows, so it can hold the converter's
                        // text; only the seven named columns are filled. A non-numeric Status
                        // makes int.Parse throw, which is caught below.
                        DataTable dtReportsExport = dtFullOutbound.Clone();
                        dtReportsExport.Columns["Status"].DataType = typeof(string);
                        foreach (DataRow dr in dtFullOutbound.Rows)
                        {
                            OutboxStatusConverter outboxStatusConverter = new OutboxStatusConverter();
                            DataRow NewRow = dtReportsExport.NewRow();
                            NewRow["DateCreated"] = dr["DateCreated"];
                            NewRow["DateSent"] = dr["DateSent"];
                            NewRow["MessageText"] = dr["MessageText"];
                            NewRow["Status"] = outboxStatusConverter.Convert(int.Parse(dr["Status"].ToString()), typeof(string), null, null).ToString();
                            NewRow["Sender"] = dr["Sender"];
                            NewRow["User"] = dr["User"];
                            NewRow["Device"] = dr["Device"];
                            dtReportsExport.Rows.Add(NewRow);
                        }

                        OfficeOpenXml.ExcelWorksheet workSheet = package.Workbook.Worksheets.Add("Outbox");

                        workSheet.Cells["A1"].LoadFromDataTable(dtReportsExport, true, OfficeOpenXml.Table.TableStyles.None);
                        //Set date format for the column
                        workSheet.Column(1).Style.Numberformat.Format = "MM/dd/yyyy HH:mm:ss";
                        workSheet.Column(2).Style.Numberformat.Format = "MM/dd/yyyy HH:mm:ss";
                        // Dimension.Address spans every used cell, so all exported columns are
                        // auto-fitted.
                        OfficeOpenXml.ExcelRange rg = workSheet.Cells[workSheet.Dimension.Address];
                        rg.AutoFitColumns();
                        package.Save();

                    }

                    if (File.Exists(myFile))
                    {
                        try
                        {
                            // Opens the saved file with the program associated with .xlsx; a
                            // failure to launch is ignored because the file is already written.
                            Process p = new Process();
                            p.StartInfo = new ProcessStartInfo(myFile);
                            p.Start();

                        }
                        catch
                        { }
                    }

                
                }
            }
            catch (Exception ex)
            {
                // Any failure while saving is logged with its stack trace and reported to the user
                // as a warning.
                objMainLogging.Error("An error occurred at Outbox.h_btnExportDeviceReport_Click: " + ex.Message + " " + ex.StackTrace);
                MessageBox.Show("A problem was encountered while exporting reports. Please see the logs for more info.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion
    }
}
