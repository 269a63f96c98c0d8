/*
 * Runs the main window's toolbar and menu handlers that open the add and edit dialogs for devices
 * and assets, and polls server services to keep the modem, message-server and communication-server
 * status current. DisplayModemsConnection and DisplayRecentMessageServerActivity call the web
 * services and leave their results in shared fields: the modem flags, objLogs and the refresh
 * flags. SetModemStatusDisplay and StartDisplayMessageServerActivity then turn those fields into
 * labels and images, so each reads what the matching poll stored last. UI work in the polling
 * methods goes through Dispatcher.Invoke, so it reaches the window's thread whatever thread calls
 * them. Each service client is aborted in a finally block.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ServiceModel;
using System.Configuration;
using System.Text;
using System.Globalization;
using System.Diagnostics;

using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using NLog;
using System.Collections.Generic;
using System.Windows.Markup;

namespace Pelvotra.M1.Win.Client
{
    #region [Main]

    public partial class MainWindow : Window
    {

        #region [Click events - menu and buttons]


        /// <summary>
        /// Chooses the dialog by the first enabled menu, in this order: device record, vehicle,
        /// personnel, other asset. When several menus are enabled, only the first matching branch
        /// runs. Each add-device dialog here ends with the same check: on OK with neither
        /// AssetAdded nor AssetSelected set, the new device has no asset, so the Unassigned tab is
        /// selected.
        /// </summary>
        private void h_btnAddDevAsset_Click(object sender, RoutedEventArgs e)
        {
            if (this.mnuPelvotraRecord.IsEnabled)
            {
                AddDevice frmAddDevice = new AddDevice();
                frmAddDevice.Owner = this;
                frmAddDevice.RecordMaintenanceMode = ERecordMaintenaceMode.Add;

                // The group chosen in the device tree is passed by name. With no group chosen, the
                // property is left unset.
                if (this.devGroupSelected != null)
                {
                    frmAddDevice.PreSelectedGroup = this.devGroupSelected.Name;
                }

                if (frmAddDevice.ShowDialog().Value)
                {
                    if (frmAddDevice.AssetAdded == null && frmAddDevice.AssetSelected == null)
                    {
                        this.tbUnassigned.IsSelected = true;
                    }
                }
            }
            else if (this.mnuVehicle.IsEnabled)
            {
                AddAsset frmAddAsset = new AddAsset();
                frmAddAsset.Owner = this;
                frmAddAsset.IsFromAddDevice = false;
                frmAddAsset.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
                // The add path passes the asset type as a raw 0, 1 or 2 per branch, while the edit
                // handlers pass EAssetType members.
                frmAddAsset.InitialSelectedAssetType = 0;

                if (this.assGroupSelected != null)
                {
                    frmAddAsset.AssetGroup = this.assGroupSelected.AssetGroupCore;
                }

                // GetValueOrDefault treats a cancelled dialog as false. The follow-up device
                // dialog opens only after a save-and-add-device choice, and it is preloaded with
                // the asset record that was just saved.
                if (frmAddAsset.ShowDialog().GetValueOrDefault() && frmAddAsset.IsSaveAndAddDevice)
                {
                    AddDevice frmAddDevice = new AddDevice();
                    frmAddDevice.Owner = this;
                    frmAddDevice.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
                    frmAddDevice.AssetSelected = frmAddAsset.AssetRecord;

                    if (frmAddDevice.ShowDialog().Value)
                    {
                        if (frmAddDevice.AssetAdded == null && frmAddDevice.AssetSelected == null)
                        {
                            this.tbUnassigned.IsSelected = true;
                        }
                    }
                }

            }
            else if (this.mnuPersonnel.IsEnabled)
            {
                AddAsset frmAddAsset = new AddAsset();
                frmAddAsset.Owner = this;
                frmAddAsset.IsFromAddDevice = false;
                frmAddAsset.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
                frmAddAsset.InitialSelectedAssetType = 1;

                if (this.assGroupSelected != null)
                {
                    frmAddAsset.AssetGroup = this.assGroupSelected.AssetGroupCore;
                }

                if (frmAddAsset.ShowDialog().GetValueOrDefault() && frmAddAsset.IsSaveAndAddDevice)
                {
                    AddDevice frmAddDevice = new AddDevice();
                    frmAddDevice.Owner = this;
                    frmAddDevice.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
                    frmAddDevice.AssetSelected = frmAddAsset.AssetRecord;

                    if (frmAddDevice.ShowDialog().Value)
                    {
                        if (frmAddDevice.AssetAdded == null && frmAddDevice.AssetSelected == null)
                        {
                            this.tbUnassigned.IsSelected = true;
                        }
                    }
                }

            }
            else if (this.mnuOtherAsset.IsEnabled)
            {
                AddAsset frmAddAsset = new AddAsset();
                frmAddAsset.Owner = this;
                frmAddAsset.IsFromAddDevice = false;
                frmAddAsset.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
                frmAddAsset.InitialSelectedAssetType = 2;

                if (this.assGroupSelected != null)
                {
                    frmAddAsset.AssetGroup = this.assGroupSelected.AssetGroupCore;
                }

                if (frmAddAsset.ShowDialog().GetValueOrDefault() && frmAddAsset.IsSaveAndAddDevice)
                {
                    AddDevice frmAddDevice = new AddDevice();
                    frmAddDevice.Owner = this;
                    frmAddDevice.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
                    frmAddDevice.AssetSelected = frmAddAsset.AssetRecord;

                    if (frmAddDevice.ShowDialog().Value)
                    {
                        if (frmAddDevice.AssetAdded == null && frmAddDevice.AssetSelected == null)
                        {
                            this.tbUnassigned.IsSelected = true;
                        }
                    }
                }

            }
        }

        #region [mnuEditVehicle]
        /// <summary>
        /// Opens the asset dialog in edit mode on the device and asset of the selected tree item.
        /// It reloads both the device list and the asset list only when the dialog closes with OK.
        /// </summary>
        private void h_mnuEditVehicle_Click(object sender, RoutedEventArgs e)
        {            
            AddAsset frmAddAsset = new AddAsset();
            frmAddAsset.Owner = this;
            frmAddAsset.IsFromAddDevice = false;
            frmAddAsset.RecordMaintenanceMode = ERecordMaintenaceMode.Edit;
            frmAddAsset.InitialSelectedAssetType = (int)EAssetType.Vehicle;
            frmAddAsset.DeviceRecord = this.selectedTreeItem.DeviceCore;
            frmAddAsset.AssetRecord = this.selectedTreeItem.AssetCore;

            if (frmAddAsset.ShowDialog().GetValueOrDefault())
            {
                this.ProcessPelvotraList();
                this.ProcessAssetList(); 
                
            }
        } 
        #endregion

        #region [mnuEditPersonnel]
        /// <summary>
        /// Same steps as the vehicle edit handler, using EAssetType.Person.
        /// </summary>
        private void h_mnuEditPersonnel_Click(object sender, RoutedEventArgs e)
        {
           AddAsset frmAddAsset = new AddAsset();
            frmAddAsset.Owner = this;
            frmAddAsset.IsFromAddDevice = false;
            frmAddAsset.RecordMaintenanceMode = ERecordMaintenaceMode.Edit;
            frmAddAsset.InitialSelectedAssetType = (int)EAssetType.Person;
            frmAddAsset.DeviceRecord = this.selectedTreeItem.DeviceCore;
            frmAddAsset.AssetRecord = this.selectedTreeItem.AssetCore;

            if (frmAddAsset.ShowDialog().GetValueOrDefault())
            {
                this.ProcessPelvotraList();
                this.ProcessAssetList(); 
            }
        } 
        #endregion

        #region [mnuEditOtherAsset]
        /// <summary>
        /// Same steps as the vehicle edit handler, using EAssetType.Other.
        /// </summary>
        private void h_mnuEditOtherAsset_Click(object sender, RoutedEventArgs e)
        {
          AddAsset frmAddAsset = new AddAsset();
            frmAddAsset.Owner = this;
            frmAddAsset.IsFromAddDevice = false;
            frmAddAsset.RecordMaintenanceMode = ERecordMaintenaceMode.Edit;
            frmAddAsset.InitialSelectedAssetType = (int)EAssetType.Other;
            frmAddAsset.DeviceRecord = this.selectedTreeItem.DeviceCore;
            frmAddAsset.AssetRecord = this.selectedTreeItem.AssetCore;

            if (frmAddAsset.ShowDialog().GetValueOrDefault())
            {
                this.ProcessPelvotraList();
                this.ProcessAssetList(); 
            }
        } 
        #endregion

        /// <summary>
        /// On the asset tab, the asset dialog is created first and its type is taken from whichever
        /// edit menu is enabled, checking vehicle first. On the device tab, the device dialog edits
        /// the selected device and its assigned asset instead. Only the asset path reloads the
        /// lists on OK.
        /// </summary>
        private void h_btnEditDevAsset_Click(object sender, RoutedEventArgs e)
        {
            AddAsset frmAddAsset = new AddAsset();
            if (!this.bIsTabPelvotraSelected)
            {
                if (this.mnuEditVehicle.IsEnabled)
                {
                    frmAddAsset.Owner = this;
                    frmAddAsset.IsFromAddDevice = false;
                    frmAddAsset.RecordMaintenanceMode = ERecordMaintenaceMode.Edit;
                    frmAddAsset.InitialSelectedAssetType = (int)EAssetType.Vehicle;
                    frmAddAsset.DeviceRecord = this.selectedTreeItem.DeviceCore;
                    frmAddAsset.AssetRecord = this.selectedTreeItem.AssetCore;
                }
                else if (this.mnuEditPersonnel.IsEnabled)
                {
                    frmAddAsset.Owner = this;
                    frmAddAsset.IsFromAddDevice = false;
                    frmAddAsset.RecordMaintenanceMode = ERecordMaintenaceMode.Edit;
                    frmAddAsset.InitialSelectedAssetType = (int)EAssetType.Person;
                    frmAddAsset.DeviceRecord = this.selectedTreeItem.DeviceCore;
                    frmAddAsset.AssetRecord = this.selectedTreeItem.AssetCore;
                }
                else if (this.mnuEditOtherAsset.IsEnabled)
                {
                    frmAddAsset.Owner = this;
                    frmAddAsset.IsFromAddDevice = false;
                    frmAddAsset.RecordMaintenanceMode = ERecordMaintenaceMode.Edit;
                    frmAddAsset.InitialSelectedAssetType = (int)EAssetType.Other;
                    frmAddAsset.DeviceRecord = this.selectedTreeItem.DeviceCore;
                    frmAddAsset.AssetRecord = this.selectedTreeItem.AssetCore;
                }

                if (frmAddAsset.ShowDialog().GetValueOrDefault())
                {
                    this.ProcessPelvotraList();
                    this.ProcessAssetList(); 
                }
            }                                                               
            else
            {
               AddDevice frmAddDevice = new AddDevice();                    
                    frmAddDevice.Owner = this;
                    frmAddDevice.RecordMaintenanceMode = ERecordMaintenaceMode.Edit;
                    frmAddDevice.DeviceToUpdate = this.devSelected.DeviceCore;
                    frmAddDevice.AssetToUpdate = this.devSelected.AssetCoreAssigned;

                    if (frmAddDevice.ShowDialog().Value)
                    {
                        if (frmAddDevice.AssetAdded == null && frmAddDevice.AssetSelected == null)
                        {
                            this.tbUnassigned.IsSelected = true;
                        }
                    }
            }

        }
        /// <summary>
        /// Returns at once when no device is selected. A NullReferenceException raised while
        /// building or showing the dialog is logged and swallowed. Any other exception is logged
        /// and thrown again to the caller.
        /// </summary>
        private void h_mnuEditPelvotra_Click(object sender, RoutedEventArgs e)
        {
            if (devSelected == null)
                return;
           

            try
            {
                AddDevice frmAddDevice = new AddDevice();

                frmAddDevice.Owner = this;
                frmAddDevice.RecordMaintenanceMode = ERecordMaintenaceMode.Edit;
                frmAddDevice.DeviceToUpdate = this.devSelected.DeviceCore;
                frmAddDevice.AssetToUpdate = this.devSelected.AssetCoreAssigned;

                if (frmAddDevice.ShowDialog().Value)
                {
                    if (frmAddDevice.AssetAdded == null && frmAddDevice.AssetSelected == null)
                    {
                        this.tbUnassigned.IsSelected = true;
                    }
                }
            }
            catch (NullReferenceException NullEx)
            {
                this.objMainLogging.Error("NullReferenceException on MainWindow.h_mnuEditPelvotra_Click: " + NullEx.Message + " " + NullEx.StackTrace);
            }
            catch (Exception ex)
            {
                this.objMainLogging.Error("Error on MainWindow.h_mnuEditPelvotra_Click: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        #region  [Add multiple devices]
        /// <summary>
        /// The multi-device dialog is shown without an owner and its result is ignored, so no list
        /// is reloaded afterwards.
        /// </summary>
        private void h_mnuAddMultipleDev_Click(object sender, RoutedEventArgs e)
        {
            MultiDeviceFeeder frmMultiAdd = new MultiDeviceFeeder();
            frmMultiAdd.ShowDialog();
        }
        #endregion

        #region  [Exit]
        private void h_mnuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #endregion

        /// <summary>
        /// Formats the localized WarningSize text with the size in GB to two decimals; for example,
        /// 4.0625 becomes 4.06. The digits and separators follow the current culture.
        /// </summary>
        private void InvokeDBSizeWarning(float nGBValue)
        {           
            MessageBox.Show(string.Format(this.FindResource("WarningSize").ToString(), nGBValue.ToString("N2")), this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning); 
        }
        

        /// <summary>
        /// Polls the server for component status and for the user's modems, then updates shared
        /// state: the daily database size warning, the modem flags that SetModemStatusDisplay
        /// reads, and bRefreshModemConn. Errors are logged and swallowed. Both clients are aborted
        /// in the finally block rather than closed.
        /// </summary>
        private void DisplayModemsConnection()
        {
            MiveRio.RL_Modem_Device_ServiceClient client = null;
            MiveRio.ServerComponentServiceClient scClient = null;
            try
            {
                String sMessage = "";
                String sImagePath = string.Empty;

                EndpointAddress objBusinessCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objBusinessEndpoint = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                // MTOM encoding and size limits raised to Int32.MaxValue let large replies, such
                // as the modem DataTable, pass the binding's default message-size quota.
                BasicHttpBinding serviceBinding = new BasicHttpBinding();

                serviceBinding.MessageEncoding = WSMessageEncoding.Mtom;
                serviceBinding.UseDefaultWebProxy = true;
                serviceBinding.TextEncoding = Encoding.UTF8;
                serviceBinding.MaxBufferSize = Int32.MaxValue;
                serviceBinding.MaxReceivedMessageSize = Int32.MaxValue;

                BasicHttpBinding serviceBinding1 = new BasicHttpBinding();

                serviceBinding1.MessageEncoding = WSMessageEncoding.Mtom;
                serviceBinding1.UseDefaultWebProxy = true;
                serviceBinding1.TextEncoding = Encoding.UTF8;
                serviceBinding1.MaxBufferSize = Int32.MaxValue;
                serviceBinding1.MaxReceivedMessageSize = Int32.MaxValue;

                // Both clients share one binding and the core service address.
                client = new MiveRio.RL_Modem_Device_ServiceClient(
                    serviceBinding, objBusinessCore);

                scClient = new MiveRio.ServerComponentServiceClient(
                    serviceBinding, objBusinessCore);

                ServerComponent[] sc = null;
                 
                // The status call has its own try block, so a failure there is only logged and
                // leaves sc null. The modem query below still runs.
                try
                {
         
                    sc = scClient.GetServerComponentStatus();    
                    // bDateTimeWarningDB holds the day of the month of the last size check. The
                    // check runs again when today's day number differs (for example, last run on
                    // the 14th, now the 15th) or while the cached size is still empty.
                    if (bDateTimeWarningDB != System.DateTime.Now.Day || string.IsNullOrEmpty(StaticFields.DatabaseServerSize))
                    {                       
                        // Only users named admin or administrator have the database size read and
                        // compared. The status of the first component returned is the one used.
                        bool booAdminUser = StaticFields.LoggedUser != null && (StaticFields.LoggedUser.Username == "admin" || StaticFields.LoggedUser.Username == "administrator");

                        if (sc.Length > 0)
                        {
                            if (booAdminUser && sc[0].DataSize != null)
                            {
                                StaticFields.DatabaseServerSize = sc[0].DataSize;
                          
                                // Data and index sizes are added in MB and then divided by 1024.
                                // For example, 900 MB of data and 200 MB of index give 1100 MB,
                                // about 1.07 GB, which triggers the warning when dbsizewarning is
                                // 1.
                                int dbsize = sqlSizeToMB(StaticFields.DatabaseServerSize);
                                if (!string.IsNullOrEmpty(sc[0].IndexSize))
                                {
                                    dbsize = dbsize + sqlSizeToMB(sc[0].IndexSize);
                                }
                                float dbsizegb = ((float)dbsize / 1024);
                                StaticFields.DatabaseServerVersion = sc[0].DatabaseVersion;
                                // The warning applies only when the reported version contains
                                // EXPRESS in any letter case and the dbsizewarning app setting
                                // exists. The setting is parsed with the invariant culture, so a
                                // dot is read as the decimal separator, as in 9.5.
                                if (StaticFields.DatabaseServerVersion.ToUpper().Contains("EXPRESS") && System.Configuration.ConfigurationManager.AppSettings["dbsizewarning"] != null)
                                {
                                    float warning = float.Parse(System.Configuration.ConfigurationManager.AppSettings["dbsizewarning"].ToString(),
                                        System.Globalization.CultureInfo.InvariantCulture);
                                    if (dbsizegb >= warning)
                                    {
                                        // The message box is shown through the window's
                                        // dispatcher. Invoke waits until the delegate returns,
                                        // which is after the box is dismissed.
                                        Dispatcher.Invoke(new Action<float>(InvokeDBSizeWarning), dbsizegb);                                        
                                    }
                                }
                            }
                        }
                        bDateTimeWarningDB = System.DateTime.Now.Day;
                    }
                   
                }
                catch(Exception ex)
                {
                    objMainLogging.Error("An error occurred at MainWindow.DisplayModemsConnection. " + ex.Message);
                }
                

                // While the message server reports ModemDetecting, the status text and icon are
                // set to connecting and the method returns before querying modems. The modem flags
                // and bRefreshModemConn keep their previous values in that case.
                if (sc != null)
                {
                    ServerComponent swe = sc.Where<ServerComponent>(s => s.SystemServerID == (Int32)ESystemServer.MessageServer).FirstOrDefault();
                    if (swe != null && swe.CurrentStatus == (Int32)ESystemComponentStatus.ModemDetecting)
                    {                                           
                        sModemStatusValue = "Connecting to modem(s)...";
                        sModemIcon = "/images/modem_disconnected.png";
                        return;
                    }
                }

                // A null table is logged as an error, but the text and icon are still set to
                // connected before returning. The flags stay unchanged.
                DataTable data = client.GetModems(StaticFields.LoggedUser.User_ID);

                if (data == null)
                {
                     sModemStatusValue = "Modem(s) connected...";
                        sModemIcon = "/images/modem_connected.png";
                    objMainLogging.Error("An error occurred at MainWindow.DisplayModemsConnection. Modem data is null.");
                    return;
                }

                // Only rows whose Active column equals 1 count. DataTable.Select returns an empty
                // array when no row matches.
                drModem = data.Select("Active = 1");

                if (drModem != null && drModem.Count() > 0)
                {
                    // At most one modem flag ends up set. A single active row with the
                    // #GPRSSERVER# IMEI means GPRS only. Several rows including that IMEI mean
                    // modem plus GPRS. Rows without it mean modem only, and no rows clear all
                    // three flags. The IMEI comparison ignores letter case.
                    if (drModem.Count() == 1 && drModem[0]["IMEI"].ToString().ToUpper() == "#GPRSSERVER#")
                    {
                        bModemGPRSConnected = false;
                        bModemConnected = false;
                        bGprsConnected = true;
                        sModemIcon = "/images/modem_connected.png";


                    }
                    else
                    {
                        if (drModem.Count() >= 1)
                        {
                            //check if any modem is gprs connected
                            bool bModemGPRSIndevice = false;
                            foreach (DataRow dr in drModem)
                            {
                                if (dr["IMEI"].ToString().ToUpper() == "#GPRSSERVER#")
                                {
                                    bModemGPRSIndevice = true;
                                    break;
                                }
                            }

                            if (bModemGPRSIndevice)
                            {
                                bModemGPRSConnected = true;
                                bGprsConnected = false;
                                bModemConnected = false;
                            }
                            else
                            {
                                bModemGPRSConnected = false;
                                bModemConnected = true;
                                bGprsConnected = false;
                            }
                        }
                    }
                }
                else
                {
                    bGprsConnected = false;
                    bModemGPRSConnected = false;
                    bModemConnected = false;
                }

                // bRefreshModemConn is set whenever the active count differs from the previous
                // poll, for example 2 and then 3. SetModemStatusDisplay uses the flag to reload an
                // open modem list.
                if (nKnownConnectedModems != drModem.Count())
                {
                    bRefreshModemConn = true;

                }
                else
                {
                    bRefreshModemConn = false;
                }

                // The count is stored for comparison on the next poll.
                if (drModem != null && drModem.Count() > 0)
                {
                    nKnownConnectedModems = drModem.Count();
                }
                else
                {
                    nKnownConnectedModems = 0;
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.DisplayModemsConnection. " + ex.Message);
            }
            finally
            {
                if (client != null) client.Abort();
                if (scClient != null) scClient.Abort();
            }
        }
        /// <summary>
        /// Converts a string of the form "&lt;integer&gt; &lt;unit&gt;" into whole megabytes. With
        /// exactly two space-separated parts and an integer first part, MB returns the number and
        /// GB multiplies it by 1024 (2 GB gives 2048). KB divides by 1024 using integer division,
        /// so 1500 KB gives 1 and 512 KB gives 0. Any other unit returns the number unchanged. Any
        /// other shape, or a non-integer number such as 1.5, gives 0.
        /// </summary>
        public int sqlSizeToMB(string strSize)
        {
            int iReturn = 0;
            string[] data = strSize.Split(new char[] { ' ' });
            if (data.Length == 2)
            {
                int iTest = 0;
                if (int.TryParse(data[0], out iTest))
                {
                    iReturn = iTest;
                    string sType = data[1].ToString().ToUpper().Trim();
                    if (sType == "MB")
                    {
                        return iReturn;
                    }
                    else if (sType == "KB")
                    {
                        return (iReturn / 1024);
                    }
                    else if (sType == "GB")
                    {
                        return (iReturn * 1024);
                    }
                }
            }
            return iReturn;
        }
        
        /// <summary>
        /// Both parameters are reassigned here from the modem flags. The icon shows connected when
        /// any flag is set. The message checks run in order and the last true one wins: GPRS over
        /// modem-plus-GPRS over modem over disconnected. Errors are logged and swallowed.
        /// </summary>
        private void SetModemStatusDisplay(String sMessage, String sImagePath)
        {
            try
            {
                if (this.bGprsConnected ||
                    this.bModemConnected || this.bModemGPRSConnected)
                {
                    sImagePath = "/images/modem_connected.png";
                }
                else
                {
                    sImagePath = "/images/modem_disconnected.png";
                }

                sMessage = this.FindResource("ModemStatusDisconnected").ToString();

                if (this.bModemConnected)
                    sMessage = this.FindResource("ModemStatusConnected").ToString();

                if (this.bModemGPRSConnected)
                    sMessage = this.FindResource("GPRSModemConnected").ToString();

                if (this.bGprsConnected)
                    sMessage = this.FindResource("GprsStatusConnected").ToString();

                lblModemConnectionStatus.Content = sMessage;
                lblModemConnectionStatus.ToolTip = sMessage;

                // The path is resolved with a siteoforigin pack URI, so the images folder is
                // looked up beside the application's launch location rather than in compiled
                // resources.
                if (sImagePath.Length > 0)
                    imgModemConnection.Source = new BitmapImage(new Uri("pack://siteoforigin:,,," + sImagePath));

                // When the last poll saw a change in the active modem count and the modem list
                // window has been opened, that window reloads its list.
                if (this.bRefreshModemConn)
                {
                    if (this.fModemList != null)
                    {
                        fModemList.GetModemList();
                    }
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.SetModemStatusDisplay. " + ex.Message);
            }
        }
        private void SetMsgServerActivityStatusDisplay(string sDisplay)
        {
            txtMessageServerLastActivity.Text = sDisplay;
        }
        /// <summary>
        /// Opens the full modem list only for users whose security token grants LockedDevices
        /// access. The dialog is kept in fModemList, which SetModemStatusDisplay uses for its
        /// refresh.
        /// </summary>
        private void h_lbModemConnectionStatus_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (StaticFields.SecToken.HasAccess(ETransactions.LockedDevices.ToString()))
            {
                fModemList = new FullModemList();
                fModemList.Owner = this;
                fModemList.ShowDialog();
            }
            else
            {
                MessageBox.Show(this.FindResource("AccessDenied").ToString(), this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void SetMsgServerStatus(string sText, string sVersion)
        {
            txtMsgServerStatus.Text = sText + " (" + sVersion + ") ";
        }
        /// <summary>
        /// Appends the core service address, lower-cased and with miverio.svc removed, after the
        /// status and version.
        /// </summary>
        private void SetCommServerStatus(string sText, string sVersion)
        {
            txtCommServerStatus.Text = sText + " (" + sVersion + ") - " +
                StaticFields.ServiceCoreHostAddress.ToLower().Replace("miverio.svc", "");
        }

        /// <summary>
        /// Turns the logs that DisplayRecentMessageServerActivity last stored in objLogs into the
        /// activity label, the server status labels and several flags; the first entry is the one
        /// shown. With no logs, or when the first entry's ID equals the one handled on the previous
        /// call, the label shows the current time with the no-activity text and nLastEventID is
        /// reset to 0.
        /// </summary>
        private void StartDisplayMessageServerActivity()
        {
            if (objLogs == null)
            {
                nLastEventID = 0;
                this.Dispatcher.Invoke(new Action<string>(SetMsgServerActivityStatusDisplay),
                                       DateTime.Now.ToString() + " - " + this.FindResource("MsgServerActivityNone").ToString());


                return;
            }

            if (objLogs.Length == 0)
            {
                // Only this empty-array branch swallows errors from the dispatcher call; the null
                // branch above does not.
                try
                {
                    nLastEventID = 0;
                    this.Dispatcher.Invoke(new Action<string>(SetMsgServerActivityStatusDisplay),
                                          DateTime.Now.ToString() + " - " + this.FindResource("MsgServerActivityNone").ToString());
                }
                catch
                {
                }

                return;
            }

            
                // bRefreshLiveTracking is raised only when some entry in the batch is a
                // received-message event and the first entry's ID is new. nLastIDRefreshedState
                // stops the same first entry from raising it again.
                var data = from dobj in objLogs where dobj.EventID.Value == (Int32)ESysLogEventCode.EventMessageReceived select dobj;
                if (data != null && data.Count() > 0 && nLastIDRefreshedState != objLogs[0].ID)
                {
                    this.bRefreshLiveTracking = true;
                    this.nLastIDRefreshedState = objLogs[0].ID;
                }

                nLastEventID = objLogs[0].EventID.Value;

                // The server status labels and the activity text are updated only when the first
                // entry's ID is new since the previous call. The ID is then stored in
                // nLastIDCheck.
                if (objLogs[0].ID != nLastIDCheck)
                {

                    //  for Server Status
                    if (this.servesStatus != null)
                    {

                        // The message and communication server entries are found by
                        // SystemServerID. Any status code other than stopped, starting or running
                        // leaves the text empty, so the label then shows only the version in
                        // brackets.
                        ServerComponent swe = servesStatus.Where<ServerComponent>
                                            (sv1 => sv1.SystemServerID == (Int32)ESystemServer.MessageServer).FirstOrDefault();
                        if (swe != null)
                        {
                            string sStatus = string.Empty;
                            switch (swe.CurrentStatus.Value)
                            {
                                case (Int32)ESystemComponentStatus.Stopped:
                                    sStatus = "Stopped";
                                    break;

                                case (Int32)ESystemComponentStatus.Starting:
                                    sStatus = "Starting";
                                    break;

                                case (Int32)ESystemComponentStatus.Running:
                                    sStatus = "Running";
                                    break;

                            }

                            this.Dispatcher.Invoke(new Action<string, string>(SetMsgServerStatus), sStatus, swe.CurrentVersion);
                        }

                        ServerComponent cme = servesStatus.Where<ServerComponent>
                                            (sv1 => sv1.SystemServerID == (Int32)ESystemServer.CommunicationServer).FirstOrDefault();
                        if (cme != null)
                        {

                            string sStatus = string.Empty;
                            switch (cme.CurrentStatus.Value)
                            {
                                case (Int32)ESystemComponentStatus.Stopped:
                                    sStatus = "Stopped";
                                    break;

                                case (Int32)ESystemComponentStatus.Starting:
                                    sStatus = "Starting";
                                    break;

                                case (Int32)ESystemComponentStatus.Running:
                                    sStatus = "Running";
                                    break;

                            }

                            this.Dispatcher.Invoke(new Action<string, string>(SetCommServerStatus), sStatus, cme.CurrentVersion);
                               
                        }
                        
                    }                   

                nLastIDCheck = objLogs[0].ID;

                // The first entry's event sets the flags. Modem detecting marks detection as
                // started. A received message shows the formatted message and returns. Any other
                // event clears bMessageReceived, and the detection-finished and server-started
                // events also mark detection as finished.
                if (objLogs[0].EventID == (Int32)ESysLogEventCode.EventModemDetecting)
                {
                    bModemDetectingStarted = true;
                    bMessageReceived = false;
                   
                }
                else if (objLogs[0].EventID == (Int32)ESysLogEventCode.EventMessageReceived)
                {
                    string sMessage = FormatDisplayMsgActivity(objLogs[0]);
                    this.Dispatcher.Invoke(new Action<string>(SetMsgServerActivityStatusDisplay), sMessage);

                    if (objLogs.Length > 0)
                    {
                        // Reports are asked to refresh at most once per message timestamp. The
                        // refresh passes the entry's Parameters, and the timestamp is remembered
                        // in dtLastMessageRefreshFromLog.
                        if (this.dtLastMessageRefreshFromLog != objLogs[0].EventDateTime.Value)
                        {

                            CheckAndTriggerReportsDisplayRefresh(objLogs[0].Parameters);

                            this.dtLastMessageRefreshFromLog = objLogs[0].EventDateTime.Value;
                        }
                    }

                    // Returning here skips the general activity display below, because this branch
                    // has already shown its message.
                    return;
                }
                else
                {
                    this.bMessageReceived = false;
                    if (objLogs[0].EventID == (Int32)ESysLogEventCode.EventModemDetectionFinshed ||
                        objLogs[0].EventID == (Int32)ESysLogEventCode.EventServerStarted)
                        bModemDetectingFinished = true;
                }

                string sDisplay = FormatDisplayMsgActivity(objLogs[0]);
                this.Dispatcher.Invoke(new Action<string>(SetMsgServerActivityStatusDisplay), sDisplay);

            }
            else
            {
                nLastEventID = 0;
                this.Dispatcher.Invoke(new Action<string>(SetMsgServerActivityStatusDisplay),
                                          DateTime.Now.ToString() + " - " + this.FindResource("MsgServerActivityNone").ToString());
            }
        }

        /// <summary>
        /// Fetches recent system logs into objLogs for StartDisplayMessageServerActivity. It also
        /// reloads the device and asset lists when the server's last device-group update time
        /// moves. Unlike DisplayModemsConnection, this method logs errors and throws them again,
        /// after both clients are aborted in the finally block.
        /// </summary>
        private void DisplayRecentMessageServerActivity()
        {
            MiveRio.SystemServiceClient objSystemClient = null;
            MiveRio.ServerComponentServiceClient objScClient = null;
            try
            {
                EndpointAddress objBusinessCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objBusinessEndpoint = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding serviceBinding = new BasicHttpBinding();
                // The open, send and receive timeouts are all 30 minutes on this binding.
                serviceBinding.OpenTimeout = new TimeSpan(0, 30, 0);
                serviceBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                serviceBinding.SendTimeout = new TimeSpan(0, 30, 0);
                serviceBinding.MessageEncoding = WSMessageEncoding.Mtom;
                serviceBinding.UseDefaultWebProxy = true;
                serviceBinding.TextEncoding = Encoding.UTF8;
                serviceBinding.MaxBufferSize = Int32.MaxValue;
                serviceBinding.MaxReceivedMessageSize = Int32.MaxValue;

                BasicHttpBinding serviceBinding1 = new BasicHttpBinding();
                serviceBinding1.OpenTimeout = new TimeSpan(0, 30, 0);
                serviceBinding1.ReceiveTimeout = new TimeSpan(0, 30, 0);
                serviceBinding1.SendTimeout = new TimeSpan(0, 30, 0);
                serviceBinding1.MessageEncoding = WSMessageEncoding.Mtom;
                serviceBinding1.UseDefaultWebProxy = true;
                serviceBinding1.TextEncoding = Encoding.UTF8;
                serviceBinding1.MaxBufferSize = Int32.MaxValue;
                serviceBinding1.MaxReceivedMessageSize = Int32.MaxValue;

                objSystemClient = new MiveRio.SystemServiceClient(
                    serviceBinding, objBusinessCore);

                objScClient = new MiveRio.ServerComponentServiceClient(
                    serviceBinding, objBusinessCore);

              
                // Logs are requested with the arguments 0 and 10 over the last 40 seconds. The
                // result replaces objLogs whatever it contains.
                SysLog[] LogList = objSystemClient.GetSysLogs(0, 10, DateTime.Now.Subtract(new TimeSpan(0, 0, 0, 40, 0)),
                    DateTime.Now);
                objLogs = LogList;


                // for assets refresh
                DateTime? dtMax = objSystemClient.GetLastDevGroupUpdateLogs(DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0, 0)),
                    DateTime.Now);


                // The first non-null update time is only stored as a baseline, along with the
                // local time in dtLastUpdateServerNotEqualtoCheck; no reload happens on that call.
                if (dtMax != null)
                {
                    if (this.dtLastUpdateServer == null)
                    {
                        this.dtLastUpdateServer = dtMax;
                        this.dtLastUpdateServerNotEqualtoCheck = DateTime.Now;
                    }
                    else
                    {
                        // A changed time reloads the lists when it is at least
                        // devicerefreshchangeintervalminutes away from the stored time, or when
                        // that many local minutes have passed since the baseline time was
                        // recorded. With an interval of 5 and 10:00 stored, a new time of 10:07
                        // reloads at once, while 10:02 waits until 5 local minutes have passed. A
                        // missing or non-integer setting throws, and the error is logged and
                        // rethrown.
                        if (this.dtLastUpdateServer != dtMax)
                        {                    
                            if (dtMax.Value.Subtract(this.dtLastUpdateServer.Value).Duration().TotalMinutes >=
                                Int32.Parse(ConfigurationManager.AppSettings["devicerefreshchangeintervalminutes"].ToString()))
                            {
                                this.dtLastUpdateServer = dtMax;
                                this.ProcessPelvotraList(true);
                                this.ProcessAssetList();
                            }
                            else if (DateTime.Now.Subtract(this.dtLastUpdateServerNotEqualtoCheck).Duration().TotalMinutes >=
                                Int32.Parse(ConfigurationManager.AppSettings["devicerefreshchangeintervalminutes"].ToString()))
                            {

                                this.dtLastUpdateServer = dtMax;
                                this.ProcessPelvotraList(true);
                                this.ProcessAssetList();

                                this.dtLastUpdateServerNotEqualtoCheck = DateTime.Now;
                            }
                        }
                    }
                }               
            }
            catch (Exception ex)
            {
                this.objMainLogging.Error("An error occurred at MainWindow.DisplayRecentMessageServerActivity. " + ex.Message);
                throw ex;
            }
            finally
            {
                if (objSystemClient != null) objSystemClient.Abort();
                if (objScClient != null) objScClient.Abort();
            }
        }

        /// <summary>
        /// Acts only when bShowClientConnectionError is set. On a communication error, the
        /// reconnect dialog is shown modally: OK discards it, and any other result sets bLogOut,
        /// starts a new process from the application's resource assembly location, and shuts this
        /// one down. Without a communication error, the dialog is shown modelessly with
        /// GPRSDisconnOnly set.
        /// </summary>
        private void InvokeClose()
        {
            if (bShowClientConnectionError)
            {
                this.rc = new Reconnecting();
                this.rc.GPRSDisconnOnly = !this.bISCommConnError;
                if (this.bISCommConnError)
                {
                    if (rc.ShowDialog().Value)
                    {
                        this.rc = null;
                    }
                    else
                    {
                        bLogOut = true;

                        Process.Start(System.Windows.Application.ResourceAssembly.Location);
                        System.Windows.Application.Current.Shutdown();
                    }
                }
                else
                {
                    rc.Show();
                }
            }
        }
    }
    #endregion
}
