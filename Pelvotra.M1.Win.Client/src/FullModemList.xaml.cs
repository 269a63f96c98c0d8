/*
 * A window that loads the logged-in user's modems from a core service, shows them in a ListView,
 * and reports the chosen modem's IMEI, name and COM port to whoever opened it as a dialog.
 * GetModemList is the shared refresh: it fills dtModems, rebuilds the grid columns, drops rows
 * whose IMEI is '#GPRSServer#', binds the table and reselects the row matching sIMEI. The
 * selection handler writes sIMEI, sModem and sPort, which the delete button and the public
 * properties then read. Add, delete and the two component buttons call the service and then run
 * GetModemList again. objMainLogging is only assigned in the Loaded handler, and the add handler's
 * error logging relies on it.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using System.Collections.Generic;
using NLog;
using Core = Pelvotra.M1.Core;
using Pelvotra.M1.Configuration;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for FullModemList.xaml
    /// </summary>
    public partial class FullModemList : Window
    {
        /// <summary>
        /// Set by a caller before the list loads to preselect a modem, overwritten on each
        /// selection, and cleared after a delete.
        /// </summary>
        string sIMEI = string.Empty;
        string sModem = string.Empty;
        string sPort = string.Empty;

        /// <summary>
        /// Null until GetModemList first succeeds, after which it holds the service table minus the
        /// '#GPRSServer#' rows; btnAdd_Click also reads it to collect the COM ports already in use.
        /// </summary>
        DataTable dtModems;
        Logger objMainLogging;

        #region ========== Public Properties ==========

        public string SelectedIMEI
        {
            get { return sIMEI; }
            set { sIMEI = value; }
        }

        public string SelectedModem
        {
            get { return sModem; }
            set { sModem = value; }
        }

        public string SelectedPort
        {
            get { return sPort;}
            set { sPort = value; }
        }
        
        #endregion
        #region ========== Ctors ==========

        public FullModemList()
        {
            InitializeComponent();
        }

        #endregion
        #region ========== Public Methods ==========
        
        /// <summary>
        /// Every call replaces dtModems and the grid view entirely, so it can be rerun after any
        /// change. Exceptions from the service or the table are passed on to the caller.
        /// </summary>
        public void GetModemList()
        {
            try
            {
	            EndpointAddress endPointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessEndPointAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
	            //Core client connection
	            System.ServiceModel.BasicHttpBinding httpBindingCore = new System.ServiceModel.BasicHttpBinding();
	            httpBindingCore.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
	            httpBindingCore.UseDefaultWebProxy = true;
	            httpBindingCore.TextEncoding = System.Text.Encoding.UTF8;
	            // Kept equal to MaxReceivedMessageSize, because a buffered basic HTTP binding
	            // needs the two to match; a reply over 655360 bytes makes the call fail.
	            httpBindingCore.MaxBufferSize = 655360;
	            httpBindingCore.MaxReceivedMessageSize = 655360;

				System.ServiceModel.BasicHttpBinding httpBindingBusiness = new System.ServiceModel.BasicHttpBinding();
				httpBindingBusiness.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
				httpBindingBusiness.UseDefaultWebProxy = true;
				httpBindingBusiness.TextEncoding = System.Text.Encoding.UTF8;
				httpBindingBusiness.MaxBufferSize = 655360;
				httpBindingBusiness.MaxReceivedMessageSize = 655360;

                //get the list of modems
                MiveRio.RL_Modem_Device_ServiceClient objGSMClient = new MiveRio.RL_Modem_Device_ServiceClient(httpBindingCore, endPointAddress);
                try
                {
                    // The list is scoped to the logged-in user's ID, so StaticFields.LoggedUser
                    // must already be set.
                    dtModems = objGSMClient.GetAllModems(StaticFields.LoggedUser.User_ID);
                }
                finally
                {
                    // Closing in finally releases the channel even when GetAllModems throws.
                    Utilities.CloseClients(objGSMClient);
                }

	            //Populate the ListView
                GridView gView = new GridView();

                // Each column binds to a table column by name and takes its header from the
                // resource with that same key, so renaming a column means changing both the
                // binding and the resource.
                GridViewColumn active = new GridViewColumn();
                active.Header = FindResource("Active").ToString();
                active.DisplayMemberBinding = new Binding("Active");
                gView.Columns.Add(active);

                GridViewColumn port = new GridViewColumn();
                port.Header = FindResource("ComPort").ToString();
                port.DisplayMemberBinding = new Binding("ComPort");
                gView.Columns.Add(port);
                
                GridViewColumn imei = new GridViewColumn();
                imei.Header = FindResource("IMEI").ToString();
                imei.DisplayMemberBinding = new Binding("IMEI");
                gView.Columns.Add(imei);

                GridViewColumn modem = new GridViewColumn();
                modem.Header = FindResource("Modem");
                modem.DisplayMemberBinding = new Binding("Modem");
                gView.Columns.Add(modem);

                GridViewColumn devices = new GridViewColumn();
                devices.Header = FindResource("NoDevices").ToString();
                devices.DisplayMemberBinding = new Binding("NoDevices");
                gView.Columns.Add(devices);
                
                // Assigning a new GridView replaces the old one, so repeated refreshes do not
                // stack up duplicate columns.
                lvProgress.View = gView;

                // Rows with this IMEI are never shown or selectable, so they are removed from the
                // table before it is bound.
                DataRow[] drGPRSServers = dtModems.Select("IMEI = '#GPRSServer#'");

                if (drGPRSServers != null && drGPRSServers.Length > 0)
                {
                    // Select returns a separate array, so removing rows from the table while
                    // walking that array skips none of them.
                    for(int idx = 0; idx < drGPRSServers.Length;idx++)
                    {
                        dtModems.Rows.Remove(drGPRSServers[idx]);
                    }
                }

                dtModems.AcceptChanges();

                // A Binding with no path takes the DataContext itself, so ItemsSource becomes
                // dtModems and the items are the DataRowViews of its default view.
                Binding binding = new Binding();
                lvProgress.DataContext = dtModems;
                lvProgress.SetBinding(ItemsControl.ItemsSourceProperty, binding);
                            
                if (sIMEI.Length > 0)
                {
                    // Single quotes are doubled so an IMEI containing an apostrophe still forms a
                    // valid filter, and the second condition keeps the '#GPRSServer#' value from
                    // matching.
                    DataRow[] drSelectedModem = dtModems.Select("IMEI ='" + sIMEI.Replace("'", "''") + "' and IMEI <> '#GPRSServer#'");

                    if (drSelectedModem != null && drSelectedModem.Length > 0)
                    {
                        // The ListView holds DataRowViews rather than DataRows, so the view
                        // wrapping the found row is looked up. Adding it raises SelectionChanged,
                        // which then sets sIMEI, sModem and sPort from that row.
                        lvProgress.SelectedItems.Add(dtModems.DefaultView.Cast<DataRowView>().First(drv => drv.Row == drSelectedModem[0]));
                    }
                    
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region======= Form Load =======

        /// <summary>
        /// Sets the logger and language resources before loading, then enables Delete only when a
        /// preselected IMEI matched a row.
        /// </summary>
        private void h_ModemList_Loaded(object sender, RoutedEventArgs e)
        {
            objMainLogging = TMClientSettings.Logger;
            Utilities.SetLanguageResource(this, string.Empty);

            //Get the list of modems
            GetModemList();

            //control the events of the list
            if (lvProgress.SelectedIndex < 0)
            {
                btnDelete.IsEnabled = false;
            }
            else
            {
                btnDelete.IsEnabled = true;
            }
        }

        private void h_lvModem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is read. When an item is only deselected, the three fields
            // keep their old values, but Delete is still disabled because SelectedIndex is -1.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                sIMEI = ((DataRowView)e.AddedItems[0])["IMEI"].ToString();
                sModem = ((DataRowView)e.AddedItems[0])["Modem"].ToString();
                sPort = ((DataRowView)e.AddedItems[0])["ComPort"].ToString();
            }

            //control the events of the list
            if (lvProgress.SelectedIndex < 0)
            {
                btnDelete.IsEnabled = false;
            }
            else
            {
                btnDelete.IsEnabled = true;
            }
        }

        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog, and the caller then reads
        /// SelectedIMEI, SelectedModem and SelectedPort.
        /// </summary>
        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion

        /// <summary>
        /// After the user confirms, looks up the server component whose SystemServerID is 1001 and
        /// sets its CurrentStatus to 12; if no such component exists, nothing is updated.
        /// </summary>
        private void btnCheckAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show(FindResource("ModemConnectionWillReset").ToString(),
                    this.Title,MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
	                EndpointAddress endPointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                    EndpointAddress businessEndPointAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
	                //Core client connection
	                System.ServiceModel.BasicHttpBinding httpBindingCore = new System.ServiceModel.BasicHttpBinding();
	                httpBindingCore.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
	                httpBindingCore.UseDefaultWebProxy = true;
	                httpBindingCore.TextEncoding = System.Text.Encoding.UTF8;
	                httpBindingCore.MaxBufferSize = 655360;
	                httpBindingCore.MaxReceivedMessageSize = 655360;

	                System.ServiceModel.BasicHttpBinding httpBindingBusiness = new System.ServiceModel.BasicHttpBinding();
	                httpBindingBusiness.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
	                httpBindingBusiness.UseDefaultWebProxy = true;
	                httpBindingBusiness.TextEncoding = System.Text.Encoding.UTF8;
	                httpBindingBusiness.MaxBufferSize = 655360;
	                httpBindingBusiness.MaxReceivedMessageSize = 655360;

	                MiveRio.ServerComponentServiceClient objClient = new MiveRio.ServerComponentServiceClient(httpBindingCore, endPointAddress);
	                try
	                {
	                Core.ServerComponent[] arComp = objClient.GetServerComponentStatus();
					var toLaunch = arComp.Where(idx => idx.SystemServerID == 1001).FirstOrDefault();
					if (toLaunch != null)
					{
					toLaunch.CurrentStatus = 12;
					objClient.UpdateServerComponentStatus(toLaunch);
					}
	                }
	                finally
	                {
	                    Utilities.CloseClients(objClient);
	                }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks for a COM port, mobile number and baud rate, adds the modem through the service,
        /// sets component 1001 to status 11 and reloads the list.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            COMPortListSelection frm = new COMPortListSelection();
            frm.Owner = this;

            List<string> lstExisting = new List<string>();

            if (dtModems != null)
            {
                foreach (DataRow drModem in dtModems.Rows)
                {
                    lstExisting.Add(drModem["ComPort"].ToString());
                }
            }

            // Passes the ports of every modem currently in the table, including any already in
            // use, on to the port selection dialog.
            frm.ExistingComs = lstExisting;

            // A cancelled dialog returns false, and then nothing is sent to the service.
            if (frm.ShowDialog().Value)
            {
	            string sComPort = frm.SelectedPort;
                string sMobile = frm.MobileNumber;
                int nBaudRate = frm.BaudRate;

                EndpointAddress endPointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessEndPointAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
				//Core client connection
				System.ServiceModel.BasicHttpBinding httpBindingCore = new System.ServiceModel.BasicHttpBinding();
				httpBindingCore.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
				httpBindingCore.UseDefaultWebProxy = true;
				httpBindingCore.TextEncoding = System.Text.Encoding.UTF8;
				httpBindingCore.MaxBufferSize = 655360;
				httpBindingCore.MaxReceivedMessageSize = 655360;

	            System.ServiceModel.BasicHttpBinding httpBindingBusiness = new System.ServiceModel.BasicHttpBinding();
	            httpBindingBusiness.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
	            httpBindingBusiness.UseDefaultWebProxy = true;
	            httpBindingBusiness.TextEncoding = System.Text.Encoding.UTF8;
	            httpBindingBusiness.MaxBufferSize = 655360;
	            httpBindingBusiness.MaxReceivedMessageSize = 655360;

                MiveRio.RL_Modem_Device_ServiceClient objClient = new MiveRio.RL_Modem_Device_ServiceClient(httpBindingCore, endPointAddress);
				MiveRio.ServerComponentServiceClient objCompclient = new MiveRio.ServerComponentServiceClient(httpBindingCore, endPointAddress);
                try
                {
                // SqlException and FaultException from AddNewModem are logged and swallowed, so
                // the status update and the refresh below still run after a failed add.
                try
                {
	                objClient.AddNewModem(sComPort, nBaudRate, sMobile);
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    objMainLogging.Error("Error at FullModemList.btnAdd_Click: " + ex.Message + " " + 
                        ex.Number + " " + ex.StackTrace);
                    // Error 2627 is the case treated as a duplicate and shown as
                    // ModemAlreadyAdded; any other SQL error number is only logged.
                    if (ex.Number == 2627)
                    {
                        MessageBox.Show(FindResource("ModemAlreadyAdded").ToString(), FindResource("Warning").ToString(),
                            MessageBoxButton.OK,MessageBoxImage.Exclamation);
                    }
                }
                catch (System.ServiceModel.FaultException ex)
                {
                    objMainLogging.Error("Error at FullModemList.btnAdd_Click: " + ex.Message + " " + ex.StackTrace);
                }
                //refresh the list in the modem manager
	            Core.ServerComponent[] arComp = objCompclient.GetServerComponentStatus();
				var toLaunch = arComp.Where(idx => idx.SystemServerID == 1001).FirstOrDefault();
				// The status is written only when it is not already 11, and a null status also
				// counts as not 11. For example, status 12 becomes 11, while a status of 11 causes
				// no update call.
				if (toLaunch != null && ((toLaunch.CurrentStatus != 11) || (toLaunch.CurrentStatus == null)))
				{
					toLaunch.CurrentStatus = 11;
					objCompclient.UpdateServerComponentStatus(toLaunch);
				}
				// The list is reloaded whether or not AddNewModem succeeded.
				GetModemList();
                }
                finally
                {
                    Utilities.CloseClients(objClient, objCompclient);
                }
            }
        }

        /// <summary>
        /// Deleting needs a destination modem: RemoveModem receives the selected IMEI and an IMEI
        /// picked in ModemList.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show(FindResource("MoveModemRecords").ToString(), FindResource("Delete").ToString(), 
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    string sDestinationIMEI = string.Empty;

                    // With no selected IMEI, the method returns quietly even though the user
                    // confirmed.
                    if (sIMEI.Length <= 0)
                    {
                        return;
                    }
                    //show a form with the list of modems to select
                    ModemList frm = new ModemList();
                    frm.Owner = this;
                    // Keeps the modem being deleted out of the destination choices.
                    frm.ExcludedIMEI = sIMEI;

                    if (frm.ShowDialog().Value)
                    {
                        sDestinationIMEI = frm.SelectedIMEI;
                    }
                    else
                    {
                        return;
                    }

                    EndpointAddress endPointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                    EndpointAddress businessEndPointAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
	                //Core client connection
	                System.ServiceModel.BasicHttpBinding httpBindingCore = new System.ServiceModel.BasicHttpBinding();
	                httpBindingCore.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
	                httpBindingCore.UseDefaultWebProxy = true;
	                httpBindingCore.TextEncoding = System.Text.Encoding.UTF8;
	                httpBindingCore.MaxBufferSize = 655360;
	                httpBindingCore.MaxReceivedMessageSize = 655360;

					System.ServiceModel.BasicHttpBinding httpBindingBusiness = new System.ServiceModel.BasicHttpBinding();
					httpBindingBusiness.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
					httpBindingBusiness.UseDefaultWebProxy = true;
					httpBindingBusiness.TextEncoding = System.Text.Encoding.UTF8;
					httpBindingBusiness.MaxBufferSize = 655360;
					httpBindingBusiness.MaxReceivedMessageSize = 655360;

                    MiveRio.RL_Modem_Device_ServiceClient objClient = new MiveRio.RL_Modem_Device_ServiceClient(httpBindingCore, endPointAddress);
                    try
                    {
                        objClient.RemoveModem(sIMEI, sDestinationIMEI);
                    }
                    finally
                    {
                        Utilities.CloseClients(objClient);
                    }
                    // The fields are cleared before the refresh so GetModemList does not try to
                    // reselect the removed modem.
                    sIMEI = string.Empty;
                    sModem = string.Empty;
                    sPort = string.Empty;

                    //refresh the list in the modem manager
                    GetModemList();
                }
            }
            catch (Exception)
            {
                // Any exception in this handler, including one from the refresh, ends up as the
                // CannotDeleteModem message.
                MessageBox.Show(FindResource("CannotDeleteModem").ToString(), Title, 
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Sets component 1001 to status 11 and reloads the list only when the status actually
        /// changed; if it is already 11, neither the update nor the refresh happens.
        /// </summary>
        private void btnConnectKnown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
	            System.ServiceModel.BasicHttpBinding httpBindingCore = new System.ServiceModel.BasicHttpBinding();
	            httpBindingCore.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
	            httpBindingCore.UseDefaultWebProxy = true;
	            httpBindingCore.TextEncoding = System.Text.Encoding.UTF8;
	            httpBindingCore.MaxBufferSize = 655360;
	            httpBindingCore.MaxReceivedMessageSize = 655360;

	            EndpointAddress endPointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessEndPointAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

				MiveRio.ServerComponentServiceClient objClient = new MiveRio.ServerComponentServiceClient(httpBindingCore, endPointAddress);
				try
				{
				Core.ServerComponent[] arComp = objClient.GetServerComponentStatus();
				var toLaunch = arComp.Where(idx => idx.SystemServerID == 1001).FirstOrDefault();
				if (toLaunch != null && ((toLaunch.CurrentStatus != 11) || (toLaunch.CurrentStatus == null)))
				{
					toLaunch.CurrentStatus = 11;
					objClient.UpdateServerComponentStatus(toLaunch);
					GetModemList();
				}
				}
				finally
				{
					Utilities.CloseClients(objClient);
				}

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
