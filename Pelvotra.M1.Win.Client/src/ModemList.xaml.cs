/*
 * Shows modems fetched from a web service in a dialog and hands back the row the user picks. On
 * load, GetModemList calls GetAllModems when ExcludedIMEI is set and GetModems otherwise. It
 * builds four grid columns and binds the list to the returned table, dropping the excluded IMEI
 * and "GPRS" rows when an exclusion is set. If SelectedIMEI is set before the dialog opens, the
 * matching row is preselected. Selection changes copy IMEI, Modem and ComPort into the Selected*
 * properties, and OK or Cancel sets DialogResult so the caller can read them after ShowDialog.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Win.Client.MelraVex;
namespace Pelvotra.M1.Win.Client{
    public partial class ModemList : Window {

        private string sIMEI = string.Empty;
        private string sModem = string.Empty;
        private string sPort = string.Empty;
        /// <summary>
        /// Holds one IMEI, compared by equality in the row filter, so a comma-separated value would
        /// be treated as a single IMEI; whether it is empty also decides which service method is
        /// called.
        /// </summary>
        private string sExcludedIMEIList=string.Empty;

        public ModemList() {
            InitializeComponent();
        }

        #region public variable
        /// <summary>
        /// A value set before the dialog loads preselects the matching row; picking a row
        /// overwrites it.
        /// </summary>
        public string SelectedIMEI {
            get { return sIMEI; }
            set { sIMEI = value; }
        }
        public string SelectedModem {
            get { return sModem; }
            set { sModem = value; }
        }
        public string SelectedPort {
            get { return sPort; }
            set { sPort = value; }
        }

        public string ExcludedIMEI
        {
            get { return sExcludedIMEIList; }
            set { sExcludedIMEIList = value; }
        }
        
        #endregion

        #region private methods
        /// <summary>
        /// Runs once from the Loaded handler; the returned table's column names must match the four
        /// bindings and the IMEI, Modem and ComPort lookups in the selection handler.
        /// </summary>
        private void GetModemList() {
            try {
            
                System.ServiceModel.EndpointAddress addrEMC = new System.ServiceModel.EndpointAddress(StaticFields.ServiceCoreHostAddress);
                System.ServiceModel.EndpointAddress addrEBC = new System.ServiceModel.EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                System.ServiceModel.BasicHttpBinding basicBindingEMC = new System.ServiceModel.BasicHttpBinding();
                basicBindingEMC.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                basicBindingEMC.UseDefaultWebProxy = true;
                basicBindingEMC.TextEncoding = System.Text.Encoding.UTF8;
                // Responses over 655360 bytes make the call fail; the two limits are kept equal,
                // as buffered transfer in BasicHttpBinding requires.
                basicBindingEMC.MaxBufferSize = 655360;
                basicBindingEMC.MaxReceivedMessageSize = 655360;
                System.ServiceModel.BasicHttpBinding basicBindingEBC = new System.ServiceModel.BasicHttpBinding();
                basicBindingEBC.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                basicBindingEBC.UseDefaultWebProxy = true;
                basicBindingEBC.TextEncoding = System.Text.Encoding.UTF8;
                basicBindingEBC.MaxBufferSize = 655360;
                basicBindingEBC.MaxReceivedMessageSize = 655360;
                
                var modemDeviceServiceClient = new RL_Modem_Device_ServiceClient(basicBindingEMC, addrEMC);
                DataTable dtResult = new DataTable();
                // The finally block closes the client even when the service call throws, and the
                // exception then reaches the outer catch.
                try
                {
                    if (sExcludedIMEIList.Length > 0)
                    {
                        dtResult = modemDeviceServiceClient.GetAllModems(StaticFields.LoggedUser.User_ID);
                    }
                    else
                    {
                        dtResult = modemDeviceServiceClient.GetModems(StaticFields.LoggedUser.User_ID);
                    }
                }
                finally
                {
                    Utilities.CloseClients(modemDeviceServiceClient);
                }
                // Each column binds by name to a DataTable column, and its header text is read
                // from a resource with the same key; FindResource throws if a key is missing.
                GridView myGridView = new GridView();
                GridViewColumn modColrmnPortID = new GridViewColumn();
                modColrmnPortID.Header = this.FindResource("ComPort").ToString();
                modColrmnPortID.DisplayMemberBinding = new Binding("ComPort");
                myGridView.Columns.Add(modColrmnPortID);


                GridViewColumn modColrmnIMEI = new GridViewColumn();
                modColrmnIMEI.Header = this.FindResource("IMEI").ToString();
                modColrmnIMEI.DisplayMemberBinding = new Binding("IMEI");
                myGridView.Columns.Add(modColrmnIMEI);

                GridViewColumn modColrmnModem = new GridViewColumn();
                modColrmnModem.Header = this.FindResource("Modem");
                modColrmnModem.DisplayMemberBinding = new Binding("Modem");
                myGridView.Columns.Add(modColrmnModem);

                GridViewColumn modColrmnNoDevices = new GridViewColumn();
                modColrmnNoDevices.Header = this.FindResource("NoDevices").ToString();
                modColrmnNoDevices.DisplayMemberBinding = new Binding("NoDevices");
                myGridView.Columns.Add(modColrmnNoDevices);

                this.lvProgress.View = myGridView;
                // A binding with no path makes the list's items the DataContext itself, so
                // whichever table is assigned below becomes the item source.
                Binding myBindingModem = new Binding();
                if ( sExcludedIMEIList != string.Empty){
                    DataTable CloneTable = dtResult.Clone();
                    // Quotes are doubled so an IMEI containing an apostrophe cannot break the
                    // filter expression; for example, with exclusion "A1", rows A1, B2 and GPRS
                    // leave only B2 in the cloned table.
                    DataRow[] foundRows = dtResult.Select("IMEI <> '" + sExcludedIMEIList.Replace("'", "''") + "' AND IMEI <> 'GPRS'");
                    foundRows.CopyToDataTable(CloneTable, LoadOption.OverwriteChanges);
                    lvProgress.DataContext = CloneTable;
                } else {
                    lvProgress.DataContext = dtResult;
                }
                
                lvProgress.SetBinding(ListView.ItemsSourceProperty, myBindingModem);
                // The row is found in the full table, but its view item is looked up in the bound
                // table, so an IMEI that was filtered out selects nothing; adding the item raises
                // SelectionChanged, which fills SelectedModem and SelectedPort.
                if (sIMEI.Length > 0) {
                    DataRow[] foundRow = dtResult.Select("IMEI ='" + sIMEI.Replace("'", "''") + "'");
                    if (foundRow != null && foundRow.Length > 0) {
                        DataRowView drvFound = ((DataTable)lvProgress.DataContext).DefaultView.Cast<DataRowView>().FirstOrDefault(drv => drv["IMEI"].ToString() == foundRow[0]["IMEI"].ToString());
                        if (drvFound != null) lvProgress.SelectedItems.Add(drvFound);
                    }
                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }
        #endregion

        #region private events

        /// <summary>
        /// Language resources are applied before the list is built; an exception from GetModemList
        /// leaves this handler unhandled.
        /// </summary>
        private void h_ModemList_Loaded(object sender, RoutedEventArgs e) {
            Utilities.SetLanguageResource(this, string.Empty);
            GetModemList();
        }

        private void h_lvModem_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Events that only remove items keep the last values, so clearing the selection does
            // not clear SelectedIMEI.
            if (e.AddedItems.Count == 0) return;
            sIMEI = (((DataRowView)e.AddedItems[0])["IMEI"]).ToString();
            sModem = (((DataRowView)e.AddedItems[0])["Modem"]).ToString();
            
            sPort = (((DataRowView)e.AddedItems[0])["ComPort"]).ToString();

        }

        /// <summary>
        /// Setting DialogResult closes the dialog and becomes ShowDialog's return value.
        /// </summary>
        private void h_btnOk_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }

        private void h_btnCancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }

        #endregion

    }
}
