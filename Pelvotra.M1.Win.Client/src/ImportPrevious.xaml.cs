/*
 * Imports device groups, devices and, optionally, stored messages from a chosen .mdb file into the
 * core and business services, with the work done on a BackgroundWorker. Choosing a file, by
 * browsing or typing, stores the path and enables Begin. Begin locks the inputs and starts the
 * worker. DoWork reads the old tables through Utilities, runs ProcessDevices, and then runs
 * ProcessMessages if a modem was obtained and reports are included. Both phases append
 * ImportDetails rows to the collection shown in lvProgress and push progress to the UI thread
 * through Dispatcher.Invoke. The phases share the counters, the status label and the flags
 * bModemAssigned and bIsImportRunning, and the completion handler reads those flags to pick its
 * outcome.
 */
using System;
using System.Data;
using System.Linq;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using System.ServiceModel;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Win.Client.MelraVex;

using System.IO;
using System.Reflection;
using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using Pelvotra.M1.Communication;
using System.Text;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for ImportPrevious.xaml
    /// </summary>
    public partial class ImportPrevious : Window
    {
        /// <summary>
        /// Assigned only by the TextChanged handler when the text ends in ".mdb", and read by the
        /// worker thread when the import starts.
        /// </summary>
        private string sMDBPath = string.Empty;
        /// <summary>
        /// Bound to lvProgress in the Loaded handler; each import step appends one row describing
        /// the object, the action and the result.
        /// </summary>
        private ObservableCollectionExt<ImportDetails> alArrayListImportResult = new ObservableCollectionExt<ImportDetails>();

        public ImportPrevious()
        {
            InitializeComponent();
            // Called again in the Loaded handler after the language resources are applied, so the
            // texts shown during an import come from the active language.
            SetLiteralValues();
        }

        #region Private declarations
        string sLiteralDevice = string.Empty;
        string sLiteralSuccess = string.Empty;
        string sLiteralFailed = string.Empty;
        string sLiteralSkipped = string.Empty;
        /// <summary>
        /// Stays empty, so rows marked Skipped carry an empty Result.
        /// </summary>
        string sLiteralInfoDataExisting = string.Empty;
        string sLiteralDeviceGroup = string.Empty;
        string sLiteralReport = string.Empty;
        string sLiteralProcess = string.Empty;
        string sLiteralImportDevices = string.Empty;
        string sLiteralImportMessages = string.Empty;
        /// <summary>
        /// Used as the title prefix by SetProgressStatus; DoWork switches it between the device and
        /// message phases.
        /// </summary>
        string sCurrentStatusLabel = string.Empty;
        #endregion

        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Returns true only after a completed import, because bImportDone is set only by the
            // success path of RunWorkerCompleted.
            this.DialogResult = bImportDone;
        }

        private void h_btnImportBegin_Click(object sender, RoutedEventArgs e)
        {
            // Locks the path and hides Begin so the file cannot change and a second worker cannot
            // start while this run is active.
            txtMDBPath.IsEnabled = false;
            btnBrowseMDB.IsEnabled = false;
            lvProgress.IsEnabled = true;
            pbExportProgress.Visibility = Visibility.Visible;
            btnImportBegin.Visibility = Visibility.Collapsed;

            // The worker has no progress reporting or cancellation; progress reaches the UI
            // through Dispatcher.Invoke from the processing methods.
            bwExportWorker = new BackgroundWorker();
            bwExportWorker.DoWork+=new DoWorkEventHandler(h_bwExportWorker_DoWork);
            bwExportWorker.RunWorkerCompleted+=new RunWorkerCompletedEventHandler(h_bwExportWorker_RunWorkerCompleted);

            bwExportWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Defaults to true and is kept in step with chkInclude by its Checked and Unchecked
        /// handlers.
        /// </summary>
        private bool bIncludeReports = true;

        /// <summary>
        /// Filled from the colon-separated string returned by GetRecommendedModemAvailable; sIMEI
        /// is the value used for each modem-device assignment.
        /// </summary>
        string sComPort = string.Empty;
        string sIMEI = string.Empty;
        string sModem = string.Empty;

        /// <summary>
        /// Runs on a pool thread, so any exception thrown here or in the processing methods ends up
        /// in e.Error of RunWorkerCompleted.
        /// </summary>
        private void h_bwExportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Set on the worker thread and cleared on each of the three paths in
                // RunWorkerCompleted; while it is true, the Closing handler blocks the window from
                // closing.
                bIsImportRunning = true;
                DataTable dt_OldGroups = Utilities.GetGroupsFromOldM1DB(sMDBPath);
                DataTable dt_OldDevices = Utilities.GetDevicesFromOldM1DB(sMDBPath);

                // Serves as the denominator of the device-phase percentage; with zero rows the
                // loop never runs, so no division by zero takes place.
                nTotalCount = dt_OldDevices.Rows.Count;

                sCurrentStatusLabel = sLiteralImportDevices;

                ProcessDevices(dt_OldDevices, dt_OldGroups);

                // Without a modem, the message phase is skipped, and the completion handler
                // reports NoModemFound and closes the window.
                if (!bModemAssigned) return;

                if (bIncludeReports)
                {
                    DataTable dt_OldReports = null;

                    // If the after-date option was checked but no date was picked, dtAfterDate
                    // keeps its default DateTime value.
                    if (!bIncludeReportsAfterDate)
                    {
                        dt_OldReports = Utilities.GetReportsFromOldM1DB(sMDBPath);
                    }
                    else
                    {
                        dt_OldReports = Utilities.GetReportsFromOldM1DB(sMDBPath, dtAfterDate);
                    }

                    // Both counters restart so the message phase runs from 0 to 100 percent on its
                    // own, e.g. 10 of 50 reports gives 20%.
                    nTotalCount = dt_OldReports.Rows.Count;
                    nCurrentProgressCount = 0;

                    sCurrentStatusLabel = sLiteralImportMessages;
                    ProcessMessages(dt_OldReports);
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack, so the failure still reaches
                // RunWorkerCompleted as e.Error.
                throw;
            }
        }

        /// <summary>
        /// FindResource throws if a key is missing, so every key listed here must exist in the
        /// window's resources.
        /// </summary>
        private void SetLiteralValues()
        { 
            sLiteralDeviceGroup = FindResource("DeviceGroup").ToString();
            sLiteralDevice = FindResource("Devices").ToString();
            sLiteralSuccess = FindResource("Imported").ToString();
            sLiteralFailed = FindResource("Failed").ToString();
            sLiteralSkipped = FindResource("Skipped").ToString();
            sLiteralProcess = FindResource("Processed").ToString();
            sLiteralReport = FindResource("Reports").ToString();
            sLiteralImportDevices = FindResource("ImportingDevicesStatus").ToString();
            sLiteralImportMessages = FindResource("ImportingMessagesStatus").ToString();
            sLiteralInfoDataExisting = string.Empty;
        }


        private void h_bwExportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On failure, the error text is shown and the window stays open, and bImportDone stays
            // false so Cancel returns false.
            if (e.Error != null)
            {
                this.bIsImportRunning = false;
                MessageBox.Show(this, e.Error.Message, FindResource("Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (!bModemAssigned)
            {
                MessageBox.Show(this, FindResource("NoModemFound").ToString(), FindResource("Error").ToString(),
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                // The flag is cleared before Close, because the Closing handler would otherwise
                // cancel the close.
                this.bIsImportRunning = false;
                this.Close();
                return;
            }
            
            // Success path: the user can still read the list, and a later Cancel returns true.
            this.bIsImportRunning = false;
            bImportDone = true;
            MessageBox.Show(this, FindResource("ImportComplete").ToString(), this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void h_btnBrowseMDB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the dialog in the application's folder under common application data if
                // that folder exists, and otherwise in common application data itself.
                string sCommonAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string sM1AppDataDir = Path.Combine(sCommonAppDataPath, @"pelvotra\m1 fleet\");

                if (!Directory.Exists(sM1AppDataDir))
                {
                    sM1AppDataDir = sCommonAppDataPath;
                }

                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Multiselect = false;
                ofd.Filter = "Access Files|*.mdb|All Files|*.*";
                ofd.InitialDirectory = sM1AppDataDir;

                bool? bResult = ofd.ShowDialog(this);
                // Setting the text raises TextChanged, and that handler is what stores sMDBPath
                // and enables Begin.
                if (bResult.Value)
                {
                    txtMDBPath.Text = ofd.FileName;
                }
            }
            catch (Exception)
            {
                // Any failure while building or showing the dialog only shows a generic message.
                MessageBox.Show("Error", this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void h_txtMDBPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            // EndsWith is case-sensitive here, so a path ending in ".MDB" leaves Begin disabled.
            if (txtMDBPath.Text.EndsWith(".mdb"))
            {
                btnImportBegin.IsEnabled = true;
                chkInclude.IsEnabled = true;
                chkIncludeAllReports.IsChecked = true;
                sMDBPath = txtMDBPath.Text;
            }
            else
            {
                // The previously stored sMDBPath is kept, but Begin stays disabled until the text
                // again ends in ".mdb".
                btnImportBegin.IsEnabled = false;
                chkInclude.IsEnabled = false;
                chkIncludeAllReports.IsEnabled = false;
                chkIncludeReportsAfterDate.IsEnabled = false;
            }
        }

        private void AddImportActionToUICollection(ImportDetails impt)
        {
            alArrayListImportResult.Add(impt);
        }

        /// <summary>
        /// Set by ProcessDevices from the recommended-modem lookup, and read afterwards by DoWork
        /// and RunWorkerCompleted.
        /// </summary>
        bool bModemAssigned = false;

        /// <summary>
        /// Builds the service clients, obtains a modem, and then imports each device row. For each
        /// row it maps the columns, finds or creates the group, skips devices that already exist,
        /// and otherwise adds the device, its asset, the typed asset record and both links. Every
        /// path through a row advances the progress counter once.
        /// </summary>
        private void ProcessDevices(DataTable dtDevices, DataTable dtGroups)
        {
            EndpointAddress ea_core = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            EndpointAddress ea_business = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

            // Both bindings use MTOM with UTF-8 and allow messages up to 655360 bytes (640 ×
            // 1024).
            BasicHttpBinding bi_core = new BasicHttpBinding();
            bi_core.MessageEncoding = WSMessageEncoding.Mtom;
            bi_core.UseDefaultWebProxy = true;
            bi_core.TextEncoding = Encoding.UTF8;
            bi_core.MaxBufferSize = 655360;
            bi_core.MaxReceivedMessageSize = 655360;

            BasicHttpBinding bi_business = new BasicHttpBinding();
            bi_business.MessageEncoding = WSMessageEncoding.Mtom;
            bi_business.UseDefaultWebProxy = true;
            bi_business.TextEncoding = Encoding.UTF8;
            bi_business.MaxBufferSize = 655360;
            bi_business.MaxReceivedMessageSize = 655360;

            // Device, group and modem-link clients use the core endpoint; the asset-related
            // clients use the business endpoint.
            DeviceServiceClient dsc = new DeviceServiceClient(bi_core,ea_core);
            DeviceGroupServiceClient dgsc = new DeviceGroupServiceClient(bi_core, ea_core);

            VehicleServiceClient vsc = new VehicleServiceClient(bi_business, ea_business);
            PersonnelServiceClient psc = new PersonnelServiceClient(bi_business, ea_business);
            AssetServiceClient asc = new AssetServiceClient(bi_business, ea_business);
            AssetGroupServiceClient agsc = new AssetGroupServiceClient(bi_business, ea_business);
            OtherServiceClient osc = new OtherServiceClient(bi_business, ea_business);
            RL_Asset_DeviceClient radsc = new RL_Asset_DeviceClient(bi_business, ea_business);

            RL_Modem_Device_ServiceClient rmdsc = new RL_Modem_Device_ServiceClient(bi_core, ea_core);

            try
            {
            // Both lists are fetched again inside the loop before each lookup, so groups created
            // for earlier rows are found for later ones.
            Device_Group[] dgs = dgsc.GetAllDeviceGroups(StaticFields.LoggedUser.User_ID);
            AssetGroup[] ags = agsc.GetAllAssetGroup(string.Empty, 1);

            string sRecommendedModem = rmdsc.GetRecommendedModemAvailable();

            // A null result means no modem is available; the early return still runs the finally
            // block, which closes the clients.
            bModemAssigned = (sRecommendedModem != null);
            if (!bModemAssigned)
            {
                sIMEI = string.Empty;
                return;
            }

            if (bModemAssigned)
            {
                // Expects at least three parts, as in "A:B:C" giving port A, IMEI B and modem C;
                // with fewer parts an IndexOutOfRangeException ends the import.
                string[] sModemDetails = sRecommendedModem.Split(':');

                sComPort = sModemDetails[0];
                sIMEI = sModemDetails[1];
                sModem = sModemDetails[2];
            }

            foreach (DataRow dr in dtDevices.Rows)
            {
                bool bForceAddAssetDevice = false;
                string sGroupName = string.Empty;
                Device d = new Device();
                d.Flag = true;
                d.Name = dr["Name"].ToString();
                d.Password = dr["Password"].ToString();
                d.Mobile_No = dr["Number"].ToString();

                // bool.Parse accepts only "True" or "False" in any case; other text throws outside
                // any inner try, which aborts the whole import.
                d.IsTripReport = bool.Parse(dr["Trip"].ToString());
                d.IsTripStart = bool.Parse(dr["TripStart"].ToString());
                d.IsZone = bool.Parse(dr["Zone"].ToString());

                d.IsSpeed = bool.Parse(dr["Speed"].ToString());

                d.IsSensorOn = bool.Parse(dr["SensorOn"].ToString());
                d.IsSensorOff = bool.Parse(dr["SensorOff"].ToString());

                d.Zone_Name = (dr["ZoneName"] != DBNull.Value) ? dr["ZoneName"].ToString() : null;
                // DBNull or an empty value gives 0. AllowDecimalPoint accepts "25" or "25.0" as
                // 25, but "25.5" throws, as does a sign or whitespace, since only the decimal
                // point is allowed.
                d.Zone_DistanceValue = (int?)((dr["ZoneDistance"] != DBNull.Value) ? int.Parse(dr["ZoneDistance"].ToString().Length > 0 ? dr["ZoneDistance"].ToString() : "0", System.Globalization.NumberStyles.AllowDecimalPoint) : 0);

                d.Speed_MaxValue = (int?)((dr["MaxSpeed"] != DBNull.Value) ? int.Parse(dr["MaxSpeed"].ToString().Length > 0 ? dr["MaxSpeed"].ToString() : "0", System.Globalization.NumberStyles.AllowDecimalPoint) : 0);

                d.IsPower = bool.Parse(dr["Power"].ToString());
                d.IsSpeed = bool.Parse(dr["Speed"].ToString());
                d.IsIgnition = bool.Parse(dr["Ignition"].ToString());

                d.IsPeriodicFind = bool.Parse(dr["PeriodicFind"].ToString());
                // Parsed with the current culture's number format; DBNull or empty gives 0.
                d.PF_Distance = (double?)((dr["Distance"] != DBNull.Value) ? double.Parse(dr["Distance"].ToString().Length > 0 ? dr["Distance"].ToString() : "0") : 0);

                // A group is attached only when Grp_ID is non-null, at least 0, and matches
                // exactly one group row; otherwise the device gets no Group_ID and the asset gets
                // no asset group.
                if (dr["Grp_ID"] != DBNull.Value)
                {
                    if (int.Parse(dr["Grp_ID"].ToString()) >= 0)
                    {
                        // Grp_ID has already passed int.Parse, so the filter expression is a plain
                        // numeric comparison.
                        DataRow[] drGroup = dtGroups.Select("Grp_ID = " + dr["Grp_ID"].ToString());
                        if (drGroup.Length == 1)
                        {
                            ImportDetails dgItem = new ImportDetails();
                            Device_Group dg = new Device_Group();
                            dg.Name = drGroup[0]["Grp_Description"].ToString();
                            sGroupName = dg.Name;
                            dg.DateTimeCreated = DateTime.Now;
                            dg.DateTimeLastModified = DateTime.Now;

                            dg.IconFile = @"/images/asset_icons/_def_group.png";

                            Device_Group dgAdded = null;
                            dgs = dgsc.GetAllDeviceGroups(StaticFields.LoggedUser.User_ID);
                            // Names are compared case-insensitively, so an existing group is
                            // reused and listed as Skipped instead of being created again.
                            Device_Group dgStgInDB = (from dgrp in dgs where dgrp.Name.ToUpper() == drGroup[0]["Grp_Description"].ToString().ToUpper() select dgrp).FirstOrDefault();
                            if (dgStgInDB != null)
                            {
                                dgAdded = dgStgInDB;
                                dgItem.ObjectType = this.sLiteralDeviceGroup;
                                dgItem.ObjectName = drGroup[0]["Grp_Description"].ToString();
                                dgItem.Action = sLiteralSkipped;
                                dgItem.Result = sLiteralInfoDataExisting;
                            }
                            else
                            {
                                dgAdded = dgsc.AddDeviceGroup(dg);
                                dgItem.ObjectType = this.sLiteralDeviceGroup;
                                dgItem.ObjectName = drGroup[0]["Grp_Description"].ToString();
                                dgItem.Action = sLiteralSuccess;
                            }
                            this.alArrayListImportResult.Add(dgItem);

                            // The ID comes from either the matched group or the group returned by
                            // AddDeviceGroup.
                            d.Group_ID = dgAdded.ID;
                            // Marks this device's asset to be placed in an asset group of the same
                            // name.
                            bForceAddAssetDevice = true;
                        }
                    }
                }

                ImportDetails impt = new ImportDetails();
                impt.ObjectType = sLiteralDevice;
                impt.ObjectName = d.Name;

                // A match on either the name or the phone number counts as existing, and the name
                // match wins when both are found.
                Device devExists = dsc.GetDeviceByName(d.Name);
                Device devExists2 = dsc.GetDeviceByPhone(d.Mobile_No);

                if ((devExists != null) || (devExists2 != null))
                {
                    // For an existing device, no asset, asset group or modem link is created; the
                    // row is only listed as Skipped.
                    d = (devExists == null) ? devExists2 : devExists;
                    impt.Action = sLiteralSkipped;
                    impt.Result = sLiteralInfoDataExisting;
                    alArrayListImportResult.Add(impt);
                    nCurrentProgressCount++;
                    Dispatcher.Invoke(new Action<double>(this.SetProgressStatus),
                        ((double)nCurrentProgressCount / (double)nTotalCount) * 100);
                }
                else
                {
                    // If AddDevice fails, a Failed row is listed, progress advances, and the loop
                    // moves to the next device.
                    try
                    {
                        d.ID = dsc.AddDevice(d,StaticFields.LoggedUser.User_ID).ID;
                        impt.Action = sLiteralSuccess;
                    }
                    catch (Exception Ex)
                    {
                        impt.Action = sLiteralFailed;
                        impt.Result = Ex.Message;
                        alArrayListImportResult.Add(impt);
                        nCurrentProgressCount++;
                        Dispatcher.Invoke(new Action<double>(this.SetProgressStatus),
                            ((double)nCurrentProgressCount / (double)nTotalCount) * 100);
                        continue;
                    }
                    // The Imported row is added only after the device is saved and d.ID holds the
                    // new ID needed for the links below.
                    alArrayListImportResult.Add(impt);

                    try
                    {
                        Pelvotra.M1.Business.Asset asset = new Pelvotra.M1.Business.Asset();
                        asset.Flag = true;

                        if (bForceAddAssetDevice)
                        {
                            AssetGroup assetGroup = new AssetGroup();
                            assetGroup.Name = sGroupName;
                            int nType = 0;

                            // FAMILY maps to type 1, BRIEFCASE to type 2 and any other icon to
                            // type 0; for FAMILY, asset.Type is set by the switch below.
                            if (dr["Icon"].ToString().ToUpper() == "FAMILY") { assetGroup.Type = 1; nType = 1; }
                            else if (dr["Icon"].ToString().ToUpper() == "BRIEFCASE") { assetGroup.Type = 2; asset.Type = 2; nType = 2; }
                            else { assetGroup.Type = 0; asset.Type = 0; nType = 0; }

                            assetGroup.IconFile = @"/images/asset_icons/_def_group.png";
                            assetGroup.Flag = true;

                            ags = agsc.GetAllAssetGroup(string.Empty, 1);
                            // A match needs both the name and the type, so the same group name
                            // used with different icon kinds produces separate asset groups.
                            AssetGroup astgAdded = (from astgrp in ags where (astgrp.Name.ToUpper() == sGroupName.ToUpper()) && (astgrp.Type == nType) select astgrp).FirstOrDefault();
                            AssetGroup foundAstGrpInDB = null;
                            if (astgAdded != null)
                            {
                                foundAstGrpInDB = astgAdded;
                                asset.Group = foundAstGrpInDB.ID;
                            }
                            else
                            {
                                foundAstGrpInDB = agsc.AddAssetGroup(assetGroup);
                                asset.Group = foundAstGrpInDB.ID;
                            }
                        }

                        // For an icon that is not listed, IconFile stays unset and Type keeps
                        // whatever the group block above assigned.
                        switch(dr["Icon"].ToString().ToUpper())
                        {
	                        case "FAMILY": 
                                asset.IconFile = @"/images/asset_icons/_def_personnel.png";
                                asset.Type = 1;
                                break;
                            case "BRIEFCASE": 
                                asset.IconFile = @"/images/asset_icons/_def_other.png";
                                asset.Type = 2;
                                break;
                            case "CAR": 
                                asset.IconFile = @"/images/asset_icons/_def_car.png"; 
                                asset.Type = 0;
                                break;
                            case "BIKE": 
                                asset.IconFile = @"/images/asset_icons/_def_bike.png"; 
                                asset.Type = 0;
                                break;
                            case "TRUCK": 
                                asset.IconFile = @"/images/asset_icons/_def_truck.png";
                                asset.Type = 0;
                                break;
                            case "BOAT": 
                                asset.IconFile = @"/images/asset_icons/_def_boat.png";
                                asset.Type = 0;
                                break;
                        }
                        Pelvotra.M1.Business.Asset assetSaved = asc.AddAsset(asset);

                        // Type 0 creates a Vehicle, 1 a Personnel record and 2 an OtherAsset, each
                        // named from the old Name column; if the saved asset has no Type, none is
                        // created.
                        if (assetSaved.Type.HasValue)
                        {
                            switch (assetSaved.Type.Value)
                            {
                                case 0: Vehicle v = new Vehicle();
                                        v.Asset_ID = assetSaved.ID;
                                        v.PlateNo = dr["Name"].ToString();
                                        v.Flag = true;
                                        vsc.AddVehicle(v);
                                        break;

                                case 1: Personnel p = new Personnel();
                                        p.Asset_ID = assetSaved.ID;
                                        p.FirstName = dr["Name"].ToString();
                                        p.Alias = dr["Name"].ToString();
                                        p.Flag = true;
                                        psc.AddPersonnel(p);
                                        break;

                                case 2: OtherAsset o = new OtherAsset();
                                        o.Asset_ID = assetSaved.ID;
                                        o.Name = dr["Name"].ToString();
                                        o.UID = dr["Name"].ToString();
                                        o.Flag = true;
                                        osc.AddOtherAsset(o);
                                        break;
                            }
                        }
                        // Uses d with the ID set by AddDevice, so the link refers to the newly
                        // added device.
                        radsc.AddAssetDeviceAssignment(assetSaved, d);

                        // Always true at this point, because the method returned earlier when no
                        // modem was available.
                        if (bModemAssigned)
                        {
                            rmdsc.AddModemDeviceAssignment(d.ID, sIMEI);
                        }

                        nCurrentProgressCount++;

                        // The percentage is the rows handled so far over the total, e.g. 3 of 12
                        // gives 25.
                        Dispatcher.Invoke(new Action<double>(this.SetProgressStatus),
                            ((double)nCurrentProgressCount / (double)nTotalCount) * 100);

                        // The list scrolls to the newest row only on this full-success path.
                        Dispatcher.Invoke(new Action(this.ScrollToLast));
                    }
                    catch (Exception Ex)
                    {
                        // The device is already saved and listed as Imported, so a failure in the
                        // asset steps adds a second, Failed row for the same device.
                        ImportDetails imptFailed = new ImportDetails();
                        imptFailed.ObjectType = sLiteralDevice;
                        imptFailed.ObjectName = d.Name;
                        imptFailed.Action = sLiteralFailed;
                        imptFailed.Result = Ex.Message;
                        alArrayListImportResult.Add(imptFailed);
                        nCurrentProgressCount++;
                        Dispatcher.Invoke(new Action<double>(this.SetProgressStatus),
                            ((double)nCurrentProgressCount / (double)nTotalCount) * 100);
                    }
                }
            }
            }
            finally
            {
                // Runs on normal completion, on the early return and on any exception, so all nine
                // clients are closed each time.
                Utilities.CloseClients(dsc, dgsc, vsc, psc, asc, agsc, osc, radsc, rmdsc);
            }
        }

        int nTotalCount = 0;
        int nCurrentProgressCount = 0;
        /// <summary>
        /// Becomes true only after a successful run, and is returned as DialogResult by Cancel.
        /// </summary>
        bool bImportDone = false;
        bool bIsImportRunning = false;

        bool bIncludeReportsAfterDate = false;
        /// <summary>
        /// Set only when the date picker has a selected date.
        /// </summary>
        DateTime dtAfterDate;

        /// <summary>
        /// The language resources are applied before the texts are re-read, so the result list and
        /// the title use the loaded language.
        /// </summary>
        private void h_ImportPrevious_Loaded(object sender, RoutedEventArgs e)
        {
            Utilities.SetLanguageResource(this, string.Empty);
            SetLiteralValues();
            lvProgress.ItemsSource = this.alArrayListImportResult;
        }

        private void h_ImportDetails_Closing(object sender, CancelEventArgs e)
        {
            if (bIsImportRunning)
            {
                // Cancels any close while the worker is running, so the window cannot close in the
                // middle of an import.
                e.Cancel = true;
            }
        }

        BackgroundWorker bwExportWorker;

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke. Math.Round rounds halves to even, so
        /// 12.5 is shown as "(12%)".
        /// </summary>
        private void SetProgressStatus(double dValue)
        {
            pbExportProgress.Value = dValue;
            this.Title = sCurrentStatusLabel + " (" + Math.Round(dValue) + "%)";
        }

        private void ScrollToLast()
        {
            // Guards against indexing into an empty list.
            if (lvProgress.Items.Count > 0)
            {
                lvProgress.ScrollIntoView(lvProgress.Items[lvProgress.Items.Count - 1]);
            }
        }

        /// <summary>
        /// For each stored message, finds the device by the sender number and a language file to
        /// parse with. It then stores the inbound SMS, fixes the report times and inserts the
        /// location report. Every row advances progress, but only rows whose device was found are
        /// listed.
        /// </summary>
        private void ProcessMessages(DataTable dtMessages)
        {
            try
            {
                EndpointAddress ea_core = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress ea_business = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding bi_core = new BasicHttpBinding();
                bi_core.MessageEncoding = WSMessageEncoding.Mtom;
                bi_core.UseDefaultWebProxy = true;
                bi_core.TextEncoding = Encoding.UTF8;
                bi_core.MaxBufferSize = 655360;
                bi_core.MaxReceivedMessageSize = 655360;

                BasicHttpBinding bi_business = new BasicHttpBinding();
                bi_business.MessageEncoding = WSMessageEncoding.Mtom;
                bi_business.UseDefaultWebProxy = true;
                bi_business.TextEncoding = Encoding.UTF8;
                bi_business.MaxBufferSize = 655360;
                bi_business.MaxReceivedMessageSize = 655360;

                DeviceServiceClient dsc = new DeviceServiceClient(bi_core, ea_core);
                
                AssetServiceClient asc = new AssetServiceClient(bi_business,ea_business);
                LocationReportServiceClient lrsc = new LocationReportServiceClient(bi_core,ea_core);

                MsgServiceClient msgsc = new MsgServiceClient(bi_core,ea_core);

                try
                {
                LocationReport lrReport;
                bool bAddReport;
                foreach (DataRow oDataRow in dtMessages.Rows)
                {
                    bAddReport = false;
                    lrReport = null;

                    string sMobileNo = oDataRow["Number"].ToString();
                    string sOldMobileNo;

                    sOldMobileNo = string.Empty;
                    if (sMobileNo.Length > 9)
                    {
                        sOldMobileNo = sMobileNo.Substring(2);
                    }

                    // The lookup uses the full Number value.
                    Device devMsg = dsc.GetDeviceByPhone(sMobileNo);
                    if (devMsg != null)
                    {
                        // May be null, in which case the report is inserted without an AssetId.
                        Pelvotra.M1.Business.Asset asset = asc.GetAssignedAssetFromDevice(devMsg.ID, StaticFields.UserID);
                        LanguageFile lf = null;
                        // Matches the device's LF_Name against the loaded files
                        // case-insensitively; a null LF_Name stops the search and falls through to
                        // the English fallback.
                        for (int nLoop = 0; nLoop < StaticFields.LoadedLFs.Count; nLoop++ )
                        {
                            if (devMsg.LF_Name == null) break;
                            if(devMsg.LF_Name.ToUpper() == StaticFields.LoadedLFs[nLoop].Name.ToUpper())
                            {
                                lf = StaticFields.LoadedLFs[nLoop];
                                break;
                            }
                        }

                        if (lf == null)
                        {
                            // Falls back to the *.lf files in the LF folder next to the
                            // executable, and the last file whose name contains ENGLISH wins. If
                            // that folder is missing, GetFiles throws and the import ends with an
                            // error.
                            DirectoryInfo di = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LF"));
                            FileInfo[] lfInfoArray = di.GetFiles("*.lf");

                            foreach (FileInfo lfInfo in lfInfoArray)
                            {
                                if (lfInfo.Name.ToUpper().Contains("ENGLISH"))
                                {
                                    lf = new LanguageFile(lfInfo.FullName);
                                }
                            }

                        }

                        // Without any language file the message is not parsed, and the row is
                        // listed as Skipped.
                        if (lf != null)
                        {
                            ReportParser rp = new ReportParser();
                            rp.Language = lf;

                            rp.LanguageFilesToUse = StaticFields.LoadedLFs;
                            string sMessageContent = oDataRow["Message"].ToString();
                            lrReport = rp.Parse(sMessageContent, devMsg.ID);
                            bAddReport = true;

                            if (asset != null)
                            {
                                lrReport.AssetId = asset.ID;
                            }
                        }
                    }
                    else
                    {
                        bAddReport = false;
                    }

                    ImportDetails impt = new ImportDetails();
                    if (bAddReport)
                    {
                        MiveRio.InboundSMS inboundSms = new MiveRio.InboundSMS();
                        // DateCreated is parsed with the current culture and MessageID as an
                        // Int32; either can throw for unexpected text.
                        inboundSms.DateTimeReceived = DateTime.Parse(oDataRow["DateCreated"].ToString());
                        inboundSms.Sender = oDataRow["Number"].ToString();
                        inboundSms.MessageText = oDataRow["Message"].ToString();
                        inboundSms.Receipient = null;
                        inboundSms.ReferenceNumber = Int32.Parse(oDataRow["MessageID"].ToString());
                        
                        // The returned SMS supplies Msg_ID and the received time copied into the
                        // report.
                        inboundSms = msgsc.InsertInboundSMS(inboundSms);

                        lrReport.DateTime_Received = inboundSms.DateTimeReceived;
                        lrReport.SMSId = inboundSms.Msg_ID;

                        DateTime dtActual = DateTime.Parse(oDataRow["DateCreated"].ToString());
                        // When the parsed time's year differs from the year of the stored
                        // DateCreated, the whole stored value replaces the parsed one.
                        if (lrReport.DateTime_Actual.HasValue && dtActual.Year != lrReport.DateTime_Actual.Value.Year)
                        {
                            lrReport.DateTime_Actual = dtActual;
                        }
                        // A report with no parsed time takes the SMS received time.
                        if (!lrReport.DateTime_Actual.HasValue)
                        {
                            lrReport.DateTime_Actual = inboundSms.DateTimeReceived;
                        }

                        lrsc.InsertLocationReport(lrReport);

                        impt.Action = this.sLiteralProcess;
                        impt.ObjectName = devMsg.Name;
                        impt.ObjectType = this.sLiteralReport;
                        impt.Result = inboundSms.MessageText;
                    }
                    else if (devMsg != null)
                    {
                        impt.Action = this.sLiteralSkipped;
                        impt.ObjectName = devMsg.Name;
                        impt.ObjectType = this.sLiteralReport;
                        impt.Result = oDataRow["Message"].ToString();
                    }

                    // Counted for every row, including rows whose device was not found, so the
                    // percentage still reaches 100.
                    nCurrentProgressCount++;

                    // Rows whose sender has no matching device produce no visible row.
                    if (devMsg != null)
                    {
                        this.alArrayListImportResult.Add(impt);
                    }

                    Dispatcher.Invoke(new Action<double>(this.SetProgressStatus),
                            ((double)nCurrentProgressCount / (double)nTotalCount) * 100);

                    Dispatcher.Invoke(new Action(this.ScrollToLast));
                }
                }
                finally
                {
                    Utilities.CloseClients(dsc, asc, lrsc, msgsc);
                }
            }
            catch
            {
                // Rethrows, so DoWork passes the failure to RunWorkerCompleted.
                throw;
            }
        }

        private void h_chkInclude_Checked(object sender, RoutedEventArgs e)
        {
            // The Checked and Unchecked handlers both copy the checkbox's current state, so
            // bIncludeReports always follows it.
            bIncludeReports = chkInclude.IsChecked.Value;
        }

        private void h_chkInclude_Unchecked(object sender, RoutedEventArgs e)
        {
            bIncludeReports = chkInclude.IsChecked.Value;
        }

        private void h_chkIncludeReportsAfterDate_Checked(object sender, RoutedEventArgs e)
        {
            // Makes DoWork use the report query filtered by dtAfterDate.
            bIncludeReportsAfterDate = true;
        }

        private void h_dtFilterReportsAfterDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the picker keeps the previously selected date.
            if (dtFilterReportsAfterDate.SelectedDate.HasValue)
                dtAfterDate = dtFilterReportsAfterDate.SelectedDate.Value;
        }

        private void h_chkInclude_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when chkInclude's IsEnabled changes, and enables both report options only
            // when chkInclude is enabled and checked at that moment.
            chkIncludeAllReports.IsEnabled = chkInclude.IsEnabled && chkInclude.IsChecked.Value;
            chkIncludeReportsAfterDate.IsEnabled = chkInclude.IsEnabled && chkInclude.IsChecked.Value;
        }
    }
}
