/*
 * Loads the device, device-group and asset data that the main window's trees show, and fills two
 * of its combo boxes. FillUnassignedPelvotra calls the core and business services through
 * short-lived WCF clients. It updates the StaticFields caches and the quick-command labels, merges
 * fresh Device_Group and Device records into the existing group and device display objects, and
 * then starts bwLiveTracking. FillAssets builds the asset groups and business objects, and it
 * reuses StaticFields.QuickCommandButtonsSettings, which FillUnassignedPelvotra loads.
 * SetAssetListBinding then binds those groups to the three asset trees, and h_dvc_ActivityChanged,
 * hooked to each device display, also starts bwLiveTracking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Pelvotra.M1.Business;
using System.Windows.Interop;
using System.Linq.Expressions;
using System.Collections;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Win.Client.TMSecurityService;
using System.Timers;
using Pelvotra.M1.Win.Client.MelraVex;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using GMap.NET;
using System.IO.Ports;
using Xceed.Wpf.DataGrid;
using NLog;
using Xceed.Wpf.DataGrid.Markers;
using _BusinessServices = Pelvotra.M1.Win.Client.MelraVex;
using Xceed.Wpf.DataGrid.Views;
using Newtonsoft.Json;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        #region methodsns
        /// <summary>
        /// Refreshes the device groups and device displays from the services. Zones and landmarks
        /// are redrawn on every call, even on a call that returns early because a fill is already
        /// running. Both display lists are replaced with new lists, but only devAssignedDisplayList
        /// receives entries here, so devUnassignedDisplayList stays empty after this method.
        /// </summary>
        void FillUnassignedPelvotra(bool bRefreshDeviceListOnly)
        {
            #region Code
            try
            {
                // Dispatcher.Invoke runs each draw call on the window's UI thread and waits for it
                // to finish, so the drawing works whether this method runs on the UI thread or on
                // a worker.
                if (bShowZone)
                {
                    foreach (Zone item in zoneList)
                    {
                        this.Dispatcher.Invoke(new System.Action<Zone>(this.DisplayZoneOnMapLiveTrack), item);
                    }
                }

                if (bShowLD)
                {
                    foreach (CustomLandmark item in ldList)
                    {
                        this.Dispatcher.Invoke(new System.Action<CustomLandmark>(this.DisplayLDMarkerOnMapLiveTrack), item);
                    }
                }

                // bFillDevice guards against re-entry. A second call during a fill returns here,
                // after the map redraws and without starting bwLiveTracking. Every other exit path
                // below sets the flag back to false.
                if (bFillDevice) // check wether fill device has been running
                {
                    return;
                }
                else 
                {
                    bFillDevice = true; // set the flag as running.
                }
                this.devUnassignedDisplayList = new List<DeviceDisplay>();               
                this.devAssignedDisplayList = new List<DeviceDisplay>();

                EndpointAddress epaCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress epaBusiness = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                // Both service endpoints share this binding. MTOM encoding and the int.MaxValue
                // limits let large device and asset arrays come back without hitting the binding's
                // default size limits.
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;

                Pelvotra.M1.Win.Client.MiveRio.DeviceServiceClient clDevice = new Pelvotra.M1.Win.Client.MiveRio.DeviceServiceClient(binding, epaCore);

                MiveRio.DeviceGroupServiceClient clDevGrp = new Pelvotra.M1.Win.Client.MiveRio.DeviceGroupServiceClient(binding, epaCore);
                MelraVex.AssetServiceClient clAsset = new Pelvotra.M1.Win.Client.MelraVex.AssetServiceClient(binding, epaBusiness);
                SystemServiceClient clSystemCore = new SystemServiceClient(binding, epaCore);

                // Global settings of the COMMAND kind describe the quick command buttons. The list
                // is cached in StaticFields so that FillAssets can reuse its IDs.
                StaticFields.QuickCommandButtonsSettings = clSystemCore.GetGlobalSettings((int)EnumSettingsValue.COMMAND, (DateTime)System.DateTime.Now).ToList();

                if (StaticFields.QuickCommandButtonsSettings.Count > 0)
                {
                    // An AppSettingsValue of 1 to 4 picks the setting for each of the four
                    // buttons, and its CurrentDescription becomes that button's label on each list
                    // control that exists.
                    GlobalSetting CmdBtn1Setting = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 1).FirstOrDefault();
                    GlobalSetting CmdBtn2Setting = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 2).FirstOrDefault();
                    GlobalSetting CmdBtn3Setting = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 3).FirstOrDefault();
                    GlobalSetting CmdBtn4Setting = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 4).FirstOrDefault();

                    this.tmPelvotraList.Command1Label = CmdBtn1Setting.CurrentDescription;
                    this.tmPelvotraList.Command2Label = CmdBtn2Setting.CurrentDescription;
                    this.tmPelvotraList.Command3Label = CmdBtn3Setting.CurrentDescription;
                    this.tmPelvotraList.Command4Label = CmdBtn4Setting.CurrentDescription;

                    if (this.tmVehicleList != null)
                    {
                        this.tmVehicleList.Command1Label = CmdBtn1Setting.CurrentDescription;
                        this.tmVehicleList.Command2Label = CmdBtn2Setting.CurrentDescription;
                        this.tmVehicleList.Command3Label = CmdBtn3Setting.CurrentDescription;
                        this.tmVehicleList.Command4Label = CmdBtn4Setting.CurrentDescription;
                    }

                    if (this.tmPelvotraAlerted != null)
                    {
                        this.tmPelvotraAlerted.Command1Label = CmdBtn1Setting.CurrentDescription;
                        this.tmPelvotraAlerted.Command2Label = CmdBtn2Setting.CurrentDescription;
                        this.tmPelvotraAlerted.Command3Label = CmdBtn3Setting.CurrentDescription;
                    }
                }
                else
                {
                    // With no command settings, only tmPelvotraList gets labels. Each label is the
                    // DefCommandLabel resource text followed by the button number, so the third
                    // button shows that text plus 3.
                    this.tmPelvotraList.Command1Label = this.FindResource("DefCommandLabel") + "1";
                    this.tmPelvotraList.Command2Label = this.FindResource("DefCommandLabel") + "2";
                    this.tmPelvotraList.Command3Label = this.FindResource("DefCommandLabel") + "3";
                    this.tmPelvotraList.Command4Label = this.FindResource("DefCommandLabel") + "4";
                }

                // Keeps only the device-to-setting links whose SettingsID is one of the quick
                // command setting IDs. For example, with setting IDs {7, 9}, a link with
                // SettingsID 8 is dropped.
                List<int> nQBIds = StaticFields.QuickCommandButtonsSettings.Select(x => x.ID).ToList();
                RL_Device_GlobalSetting[] arrQBSettings = clSystemCore.GetRLDeviceGlobalSettings(0, System.DateTime.Now);
                arrRLDeviceGlobalSettings = arrQBSettings.Where(dvgset => nQBIds.Contains((int)dvgset.SettingsID)).ToList();


                #region DeviceGroup

                Device_Group[] dgrpsCore = clDevGrp.GetAllDeviceGroups(StaticFields.LoggedUser.User_ID);

                // The service array is cached as it is; the loop below gives the display objects
                // their own copies.
                StaticFields.CacheKnownDevGroups = dgrpsCore.ToList();

                Device[] unassignedDev = null;

                // nViewDevFilter chooses which device set the service returns. Despite its name,
                // unassignedDev holds whichever set was chosen, and any other filter value leaves
                // it null.
                switch (nViewDevFilter)
                {
                    case (int)EnumDeviceFilter.ALL:
                        unassignedDev = clDevice.GetAllDevices(this.m_nUserId, DateTime.Now);
                        break;

                    case (int)EnumDeviceFilter.ASSIGNED:
                        unassignedDev = clDevice.GetAllAssignedDevices(this.m_nUserId, DateTime.Now);
                        break;

                    case (int)EnumDeviceFilter.UNASSIGNED:
                        unassignedDev = clDevice.GetAllUnassignedDevice(this.m_nUserId, DateTime.Now);
                        break;
                }

                nDeviceCount = unassignedDev.Count();

                StaticFields.CacheKnownDevs = unassignedDev.ToList();

                // Merges each group from the service into both display collections, matching by
                // ID. A missing group gets a new DeviceGroupDisplay. An existing one keeps its
                // object and only has its Device_GroupCore replaced, so the same display objects
                // stay in the collections.
                foreach (Device_Group dgrp in dgrpsCore)
                {
                    var displayDGAssigned = devGroupDisplayAssigned.Where(dvGDisp => dvGDisp.Device_GroupCore.ID == dgrp.ID).FirstOrDefault();
                    var displayDGUnasgn = devGroupUnassigned.Where(dvGDisp => dvGDisp.Device_GroupCore.ID == dgrp.ID).FirstOrDefault();

                    // Each collection gets its own Device_Group copy, so the assigned and
                    // unassigned displays never share one core object.
                    Device_Group dgrpCore = new Device_Group();
                    dgrpCore.ID = dgrp.ID;
                    dgrpCore.Name = dgrp.Name;
                    dgrpCore.Description = dgrp.Description;
                    dgrpCore.DateTimeCreated = dgrp.DateTimeCreated;
                    dgrpCore.DateTimeLastModified = dgrp.DateTimeLastModified;
                    dgrpCore.IconFile = dgrp.IconFile;

                    if (displayDGAssigned == null)
                    {
                        displayDGAssigned = new DeviceGroupDisplay();
                        displayDGAssigned.Device_GroupCore = dgrpCore;
                        this.devGroupDisplayAssigned.Add(displayDGAssigned);
                    }
                    else
                    {
                        displayDGAssigned.Device_GroupCore = dgrpCore;
                    }


                    Device_Group dgrpCoreUnassigned = new Device_Group();
                    dgrpCoreUnassigned.ID = dgrp.ID;
                    dgrpCoreUnassigned.Name = dgrp.Name;
                    dgrpCoreUnassigned.Description = dgrp.Description;
                    dgrpCoreUnassigned.DateTimeCreated = dgrp.DateTimeCreated;
                    dgrpCoreUnassigned.DateTimeLastModified = dgrp.DateTimeLastModified;
                    dgrpCoreUnassigned.IconFile = dgrp.IconFile;

                    if (displayDGUnasgn == null)
                    {

                        displayDGUnasgn = new DeviceGroupDisplay();
                        displayDGUnasgn.Device_GroupCore = dgrpCoreUnassigned;
                        this.devGroupUnassigned.Add(displayDGUnasgn);
                    }
                    else
                    {
                        displayDGUnasgn.Device_GroupCore = dgrpCoreUnassigned;
                    }
                }

                // send the list of all the device ids that are shown in the live tracking window to the service
                // to get the list of all assets assigned to a device
                int[] showDevIds = unassignedDev.Select(d => d.ID).ToArray();
                // One call fetches the assets for all fetched devices, and each device's asset is
                // then matched locally by CurrentAssignedDeviceId. The clients are closed right
                // after this, because the rest of the method works only on data already fetched.
                Asset[] assignedAssets = clAsset.GetAssignedAssetFromDeviceList(showDevIds, m_nUserId);
                clDevice.Close();
                clDevGrp.Close();
                clAsset.Close();
                clSystemCore.Close();


                // Merges each fetched device into its group's Devices collection by device ID.
                // bNewGroup is true when the DeviceDisplay is newly created and must be added to
                // its group. Every device, new or reused, is added to devAssignedDisplayList.
                foreach (Pelvotra.M1.Core.Device dvAss in unassignedDev)
                {
                    bool bNewGroup = false;

                    // The group display is looked up by the device's Group_ID among the groups
                    // merged above.
                    DeviceGroupDisplay dpGroup = devGroupDisplayAssigned.Where(dgrps => dgrps.ID == dvAss.Group_ID).FirstOrDefault();


                    DeviceDisplay display = null;
                    if (dpGroup.Devices != null)
                    {
                        display = dpGroup.Devices.Where(dv => dv.ID == dvAss.ID).FirstOrDefault();

                        if (display == null)
                        {
                            bNewGroup = true;
                            display = new DeviceDisplay();
                        }
                    }
                    else
                    {
                        bNewGroup = true;
                        dpGroup.Devices = new ObservableCollectionExt<DeviceDisplay>();

                        display = new DeviceDisplay();
                    }

                    display.DeviceCore = dvAss;
                    display.QuickButtonsSettings = arrRLDeviceGlobalSettings.Where(dqb => dqb.DevID == dvAss.ID).ToList();
                    display.IsAssigned = true;
                    // Removing the handler before adding it keeps a reused display from holding it
                    // twice, which would run h_dvc_ActivityChanged twice for each change.
                    display.ActivityChanged -= h_dvc_ActivityChanged;
                    display.ActivityChanged += h_dvc_ActivityChanged;

                    Asset assignedAsset = assignedAssets.Where(a => a.CurrentAssignedDeviceId == dvAss.ID).FirstOrDefault();

                    display.AssetCoreAssigned = assignedAsset;

                    // IsAssigned is set to true above for every device, so AssignedString is what
                    // shows whether an asset is actually linked.
                    if (assignedAsset == null)
                    {
                        display.AssignedString = this.FindResource("Unassigned").ToString();
                    }
                    else
                    {
                        display.AssignedString = this.FindResource("Assigned").ToString() + ":";
                    }

                    if (bNewGroup)
                    {
                        display.Group = dpGroup;
                        dpGroup.Devices.Add(display);
                    }
                    devAssignedDisplayList.Add(display);
                }

                // The live-tracking worker is started only when idle, because RunWorkerAsync on a
                // busy BackgroundWorker throws InvalidOperationException.
                if (!this.bwLiveTracking.IsBusy)
                {
                    this.bwLiveTracking.RunWorkerAsync();
                }


                bFillDevice = false;

                #endregion
            }
            catch (NullReferenceException nfr)
            {
                // On a null reference, the flag is cleared and the parameterless
                // FillUnassignedPelvotra overload is called. Any other exception is logged and
                // rethrown after the flag is cleared.
                objMainLogging.Error("An nul ref error occurred at MainWindow.FillUnassignedPelvotra(bool). " + nfr.Message + nfr.StackTrace);
                bFillDevice = false;
                this.FillUnassignedPelvotra();

            }
            catch (System.Exception e)
            {
                objMainLogging.Error("An nul ref error occurred at MainWindow.FillUnassignedPelvotra(bool). " + e.Message + e.StackTrace);
                bFillDevice = false;
                throw e;
            }
            
            // Reached after a full run or after a handled null reference; it starts the worker if
            // the worker is still idle.
            if (this.bwLiveTracking != null && !this.bwLiveTracking.IsBusy)
            {
                this.bwLiveTracking.RunWorkerAsync();
            }
            #endregion
        }
        /// <summary>
        /// Records the Activity of the DeviceDisplay that raised the event in alActivityDevice,
        /// once per distinct value, and then starts bwLiveTracking if it is idle. The sender must
        /// be a DeviceDisplay. Any error is logged and rethrown, and in that case the worker is not
        /// started.
        /// </summary>
        void h_dvc_ActivityChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (!this.alActivityDevice.Contains(((DeviceDisplay)sender).Activity))
                    this.alActivityDevice.Add(((DeviceDisplay)sender).Activity); 
            }
            catch (System.Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.h_dvc_ActivityChanged. " + ex.Message);
                throw ex;
            }

            if (!this.bwLiveTracking.IsBusy)
            {
                this.bwLiveTracking.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Loads the asset groups and business objects through DataObjectRetrievalDisplay. That
        /// object is given the service addresses, the user ID and the localized plural names of the
        /// three asset kinds. The method then attaches quick-button settings to each object that
        /// has a device and re-checks the assets listed in nLastCheckedAssets.
        /// </summary>
        void FillAssets()
        {
            #region Code
            objMainLogging.Info("At MainWindows.FillAssets");
            EndpointAddress epaCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            EndpointAddress epaBusiness = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = Encoding.UTF8;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;

            Pelvotra.M1.Win.Client.MiveRio.DeviceServiceClient clDevice = new Pelvotra.M1.Win.Client.MiveRio.DeviceServiceClient(binding, epaCore);

            MiveRio.DeviceGroupServiceClient clDevGrp = new Pelvotra.M1.Win.Client.MiveRio.DeviceGroupServiceClient(binding, epaCore);
            MelraVex.AssetServiceClient clAsset = new Pelvotra.M1.Win.Client.MelraVex.AssetServiceClient(binding, epaBusiness);
            SystemServiceClient clSystemCore = new SystemServiceClient(binding, epaCore);
            DataObjectRetrievalDisplay data = new DataObjectRetrievalDisplay();
            data.BusinessServiceHostAddress = StaticFields.ServiceBusinessHostAddress;
            data.CoreServiceHostAddress = StaticFields.ServiceCoreHostAddress;
            data.UserId = this.m_nUserId;


            var sVehiclePlural = this.FindResource("VehiclePlural");
            var sPersonnelPlural = this.FindResource("PersonnelPlural");
            var sOtherPlural = this.FindResource("OthersPlural");

            data.VehiclePlural = sVehiclePlural.ToString();
            data.PersonnelPlural = sPersonnelPlural.ToString();
            data.OtherAssetPlural = sOtherPlural.ToString();

            this.assetGroups = data.GetAllAssetsAndDisplay();
            this.bussDisplayList = data.BussinessObjects;

            // Needs StaticFields.QuickCommandButtonsSettings to be loaded already, as
            // FillUnassignedPelvotra does.
            List<int> nQBIds = StaticFields.QuickCommandButtonsSettings.Select(x => x.ID).ToList();
            RL_Device_GlobalSetting[] arrQBSettings = clSystemCore.GetRLDeviceGlobalSettings(0, System.DateTime.Now);
            arrRLDeviceGlobalSettings = arrQBSettings.Where(dvgset => nQBIds.Contains((int)dvgset.SettingsID)).ToList();
            clDevice.Close();
            clDevGrp.Close();
            clAsset.Close();
            clSystemCore.Close();

            foreach(BusinessDisplayObject buss in this.bussDisplayList)
            {
                // Objects without a device keep their QuickButtonSettings unchanged.
                if (buss.DeviceCore != null)
                {
                    buss.QuickButtonSettings = arrRLDeviceGlobalSettings.Where(dqb => dqb.DevID == buss.DeviceCore.ID).ToList();
                }
            }


            // Restores check marks by asset ID; an ID with no matching object is ignored.
            if (nLastCheckedAssets.Count() > 0)
            {
                foreach (int nAssetID in nLastCheckedAssets)
                {
                    BusinessDisplayObject buss = this.bussDisplayList.Where(d => d.AssetCore.ID == nAssetID).FirstOrDefault();

                    if (buss != null)
                        buss.IsChecked = true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Fills the marker-clearing combo box from a Hashtable that maps a key to a localized
        /// label: 0 for all markers, 1 for active and 2 for inactive, with 0 selected. The box
        /// shows each entry's Value and selects by Key. A Hashtable does not keep insertion order,
        /// so the order of the items follows the table's own enumeration.
        /// </summary>
        private void FillClearMarkerType()
        {
            #region Code
            Hashtable ht = new Hashtable();

            ht.Add(2, this.FindResource("InactiveMarkers"));
            ht.Add(1, this.FindResource("ActiveMarkers"));
            ht.Add(0, this.FindResource("AllMarkers"));

            this.cboClearMarkerType.ItemsSource = ht;
            this.cboClearMarkerType.DisplayMemberPath = "Value";
            this.cboClearMarkerType.SelectedValuePath = "Key";

            this.cboClearMarkerType.SelectedValue = 0;
            #endregion
        }

        /// <summary>
        /// Fills the map-mode combo box the same way, keyed by EnumMapModes values, and selects
        /// SERVER_AND_CACHE by default.
        /// </summary>
        void FillMapMode()
        {
            #region Code
            Hashtable ht = new Hashtable();

            ht.Add((int)EnumMapModes.CACHE_ONLY, this.FindResource("CacheOnly"));
            ht.Add((int)EnumMapModes.SERVER_AND_CACHE, this.FindResource("ServerAndCache"));
            ht.Add((int)EnumMapModes.SERVER_ONLY, this.FindResource("ServerOnly"));
            
            this.cboMapModeType_Copy.ItemsSource = ht;
            this.cboMapModeType_Copy.DisplayMemberPath = "Value";
            this.cboMapModeType_Copy.SelectedValuePath = "Key";

            this.cboMapModeType_Copy.SelectedValue = (int)EnumMapModes.SERVER_AND_CACHE;
            #endregion
        }
        /// <summary>
        /// Binds each asset tree to the asset groups of its type that have at least one business
        /// object; groups with a null or empty BusinessObjectsDisplays are left out.
        /// </summary>
        private void SetAssetListBinding()
        {
            #region Code
            if (this.assetGroups != null)
            {
                var vehicles = assetGroups.Where(ass => ass.AssetGroupCore.Type == (int)(EnumAssetTypes.VEHICLES) && ass.BusinessObjectsDisplays != null && ass.BusinessObjectsDisplays.Count() > 0).ToArray();
                if (vehicles != null)
                {
                    // BindTree is first called directly. If it throws, for example when this runs
                    // off the UI thread, the same call is repeated on the UI thread through
                    // Dispatcher.Invoke.
                    try
                    {
                        this.tmVehicleList.BindTree(vehicles); 
                    }
                    catch
                    {
                        this.Dispatcher.Invoke(new System.Action<AssetGroupDisplay[]>(this.tmVehicleList.BindTree), new object[] { vehicles });
                    }
                }


                var personnels = assetGroups.Where(ass => ass.AssetGroupCore.Type == (int)(EnumAssetTypes.PERSONNEL) && ass.BusinessObjectsDisplays != null && ass.BusinessObjectsDisplays.Count() > 0).ToArray();
                if (personnels != null)
                {
                    try
                    {
                        this.tmPersonnelList.BindTree(personnels);
                    }
                    catch
                    {
                        this.Dispatcher.Invoke(new System.Action<AssetGroupDisplay[]>(this.tmPersonnelList.BindTree), new object[] { personnels });
                    }
                }

                var others = assetGroups.Where(ass => ass.AssetGroupCore.Type == (int)(EnumAssetTypes.OTHERS) && ass.BusinessObjectsDisplays != null && ass.BusinessObjectsDisplays.Count() > 0).ToArray();
                if (others != null)
                {
                    try
                    {
                        this.tmOthersList.BindTree(others);
                    }
                    catch
                    {
                        this.Dispatcher.Invoke(new System.Action<AssetGroupDisplay[]>(this.tmOthersList.BindTree), new object[] { others });
                    }
                }
            }

            // All three trees get ShowHideLoading(true), even when assetGroups is null and nothing
            // was bound.
            this.tmVehicleList.ShowHideLoading(true);
            this.tmPersonnelList.ShowHideLoading(true);
            this.tmOthersList.ShowHideLoading(true);
            #endregion
        }
        #endregion
    }
}
