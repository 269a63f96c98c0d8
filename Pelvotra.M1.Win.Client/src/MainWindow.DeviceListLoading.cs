/*
 * Loads the device and device-group lists on a background worker and hands them to the UI, and
 * also sets up the two maps and the device activity filter. The DoWork handler redraws zones and
 * landmarks, fetches quick command settings, groups and devices from the core and business
 * services, and places each DeviceDisplay into a group display. RunWorkerCompleted then binds the
 * list, starts the activity worker and starts zone and landmark loading. InitializeMap gives both
 * maps the same tile provider and starting position. FillActivity attaches ActivityFilter to the
 * activity list's default view, and the filter is evaluated again each time that view is
 * refreshed.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Pelvotra.M1.Business;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using Xceed.Wpf.Toolkit;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region BackgroundWorker
        #region Get Pelvotra Devices BW

        /// <summary>
        /// Runs on the worker thread. bFillDevice keeps a second run from loading while one is
        /// already in progress. All four service clients are closed in the finally block, and the
        /// live tracking worker is started only when the try block succeeds or ends through the
        /// NullReferenceException path.
        /// </summary>
        private void h_bwGetPelvotraDevices_DoWork(object sender, DoWorkEventArgs e)
        {
            // These are declared before the try so the finally block can pass all four to
            // Utilities.CloseClients, including when the method leaves before they are created.
            MiveRio.DeviceServiceClient devSClient = null;
            MiveRio.DeviceGroupServiceClient dgSClient = null;
            MelraVex.AssetServiceClient assetSClient = null;
            MiveRio.SystemServiceClient systemSClient = null;
            try
            {
                // Zones and landmarks are drawn through Dispatcher.Invoke because this handler
                // runs off the UI thread. Each Invoke waits until the marker is drawn, and this
                // happens on every run, even when the load below is skipped.
                if (bShowZone)
                    foreach (var z in zoneList)
                        Dispatcher.Invoke(new Action<Zone>(DisplayZoneOnMapLiveTrack), z);

                if (bShowLD)
                    foreach (var ld in ldList)
                        Dispatcher.Invoke(new Action<CustomLandmark>(DisplayLDMarkerOnMapLiveTrack), ld);

                // This is cleared before the bFillDevice check, so a skipped run still leaves the
                // assigned group list empty.
                devGroupDisplayAssigned.Clear();
                // When a load is already running, returning here also skips the live tracking
                // start at the end of the method. The finally block still runs.
                if (bFillDevice)
                    return; 
                
                // The flag is set before any service call and reset to false on success and in
                // both catch blocks.
                bFillDevice = true;
                
                // New lists are created on each run. Below, devAssignedDisplayList receives every
                // loaded device, while this method adds nothing to devUnassignedDisplayList.
                devUnassignedDisplayList = new List<DeviceDisplay>();
                devAssignedDisplayList = new List<DeviceDisplay>();
                var hostCoreAddr = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                var hostBusinessAddr = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                // One binding is shared by all four clients. It uses MTOM encoding, 30-minute send
                // and receive timeouts, and Int32.MaxValue for the buffer, message and array
                // limits.
                BasicHttpBinding webServiceBinding = new BasicHttpBinding();
                webServiceBinding.MessageEncoding = WSMessageEncoding.Mtom;
                webServiceBinding.UseDefaultWebProxy = true;
                webServiceBinding.TextEncoding = Encoding.UTF8;
                webServiceBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                webServiceBinding.SendTimeout = new TimeSpan(0, 30, 0);
                webServiceBinding.MaxBufferSize = Int32.MaxValue;
                webServiceBinding.MaxReceivedMessageSize = Int32.MaxValue;
                webServiceBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
                // The device, group and system clients use the core host address. The asset client
                // uses the business host address.
                devSClient = new MiveRio.DeviceServiceClient(webServiceBinding, hostCoreAddr);
                dgSClient = new MiveRio.DeviceGroupServiceClient(webServiceBinding, hostCoreAddr);
                assetSClient = new MelraVex.AssetServiceClient(webServiceBinding, hostBusinessAddr);
                systemSClient = new MiveRio.SystemServiceClient(webServiceBinding, hostCoreAddr);

                // Both setting lists are stored in StaticFields, replacing whatever was cached
                // before.
                StaticFields.QuickCommandButtonsSettings = systemSClient.GetGlobalSettings(3, DateTime.Now).ToList();
                StaticFields.SMTPSettings = systemSClient.GetGlobalSettings(4, DateTime.Now).ToList();
                
                // With no quick command settings, only tmPelvotraList is relabelled, using the
                // default resource text plus the button number, for example the DefCommandLabel
                // text followed by "2". The other lists keep their current labels.
                if (StaticFields.QuickCommandButtonsSettings.Count <= 0)
                {
                    tmPelvotraList.Command1Label = FindResource("DefCommandLabel") + "1";
                    tmPelvotraList.Command2Label = FindResource("DefCommandLabel") + "2";
                    tmPelvotraList.Command3Label = FindResource("DefCommandLabel") + "3";
                    tmPelvotraList.Command4Label = FindResource("DefCommandLabel") + "4";
                }
                else
                {
                    // Each button takes the first setting whose AppSettingsValue equals its slot
                    // number, 1 to 4. A missing slot gets a placeholder GlobalSetting with the
                    // default label, so settings holding only values 1 and 3 give buttons 2 and 4
                    // their default text.
                    var qCmdBtn1 = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 1).FirstOrDefault() ?? new Pelvotra.M1.Core.GlobalSetting { CurrentDescription = FindResource("DefCommandLabel") + "1" };
                    var qCmdBtn2 = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 2).FirstOrDefault() ?? new Pelvotra.M1.Core.GlobalSetting { CurrentDescription = FindResource("DefCommandLabel") + "2" };
                    var qCmdBtn3 = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 3).FirstOrDefault() ?? new Pelvotra.M1.Core.GlobalSetting { CurrentDescription = FindResource("DefCommandLabel") + "3" };
                    var qCmdBtn4 = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 4).FirstOrDefault() ?? new Pelvotra.M1.Core.GlobalSetting { CurrentDescription = FindResource("DefCommandLabel") + "4" };

                    // For Pelvotra List
                    tmPelvotraList.Command1Label = qCmdBtn1.CurrentDescription;
                    tmPelvotraList.Command2Label = qCmdBtn2.CurrentDescription;
                    tmPelvotraList.Command3Label = qCmdBtn3.CurrentDescription;
                    tmPelvotraList.Command4Label = qCmdBtn4.CurrentDescription;

                    // For Vehicle List
                    if (tmVehicleList != null)
                    {
                        // The vehicle, personnel, others and alerted lists are relabelled only
                        // when they are not null, while tmPelvotraList is written without a check.
                        tmVehicleList.Command1Label = qCmdBtn1.CurrentDescription;
                        tmVehicleList.Command2Label = qCmdBtn2.CurrentDescription;
                        tmVehicleList.Command3Label = qCmdBtn3.CurrentDescription;
                        tmVehicleList.Command4Label = qCmdBtn4.CurrentDescription;
                    }

                    // For Personnel List
                    if (tmPersonnelList != null)
                    {
                        tmPersonnelList.Command1Label = qCmdBtn1.CurrentDescription;
                        tmPersonnelList.Command2Label = qCmdBtn2.CurrentDescription;
                        tmPersonnelList.Command3Label = qCmdBtn3.CurrentDescription;
                        tmPersonnelList.Command4Label = qCmdBtn4.CurrentDescription;
                    }

                    // For Others
                    if (tmOthersList != null)
                    {
                        tmOthersList.Command1Label = qCmdBtn1.CurrentDescription;
                        tmOthersList.Command2Label = qCmdBtn2.CurrentDescription;
                        tmOthersList.Command3Label = qCmdBtn3.CurrentDescription;
                        tmOthersList.Command4Label = qCmdBtn4.CurrentDescription;
                    }

                    // Alerted List
                    if (tmPelvotraAlerted != null)
                    {
                        tmPelvotraAlerted.Command1Label = qCmdBtn1.CurrentDescription;
                        tmPelvotraAlerted.Command2Label = qCmdBtn2.CurrentDescription;
                        tmPelvotraAlerted.Command3Label = qCmdBtn3.CurrentDescription;
                        tmPelvotraAlerted.Command4Label = qCmdBtn4.CurrentDescription;
                    }
                }


                // Per-device setting rows are kept only when their SettingsID is one of the quick
                // command setting IDs. The result is stored in arrRLDeviceGlobalSettings and later
                // split per device by DevID.
                var nQBIds = StaticFields.QuickCommandButtonsSettings.Select(x => x.ID).ToList();
                var arrRLDevGlobalSettings = systemSClient.GetRLDeviceGlobalSettings(0, DateTime.Now);

                arrRLDeviceGlobalSettings = arrRLDevGlobalSettings
                    .Where(dvgset => nQBIds.Contains(dvgset.SettingsID.Value)).ToList();

                // These are the groups for the logged-in user. They are also cached in
                // StaticFields.CacheKnownDevGroups.
                var devblAssigned = dgSClient.GetAllDeviceGroups(StaticFields.LoggedUser.User_ID);

                StaticFields.CacheKnownDevGroups = devblAssigned.ToList();

                // nViewDevFilter chooses the service call: 0 uses GetAllDevices, 1 uses
                // GetAllAssignedDevices and 2 uses GetAllUnassignedDevice, each for m_nUserId.
                Device[] devices = null;

                //Filter Devices List to Display Previouly Wanted To Display
                switch (nViewDevFilter)
                {
                    case 0:
                        devices = devSClient.GetAllDevices(m_nUserId, DateTime.Now);
                        break;
                    case 1:
                        devices = devSClient.GetAllAssignedDevices(m_nUserId, DateTime.Now);
                        break;
                    case 2:
                        devices = devSClient.GetAllUnassignedDevice(m_nUserId, DateTime.Now);
                        break;

                }

                // The device count and the cached device list both come from this single result.
                nDeviceCount = devices.Count();
                StaticFields.CacheKnownDevs = devices.ToList();

                // Each group is copied into two separate Device_Group and DeviceGroupDisplay
                // objects, one for devGroupDisplayAssigned and one for devGroupUnassigned. This
                // means the device collection and the IsChecked value of one copy never touch the
                // other.
                foreach (var item in devblAssigned)
                {
                    var dgCore = new Device_Group();
                    dgCore.ID = item.ID;
                    dgCore.Name = item.Name;
                    dgCore.Description = item.Description;
                    dgCore.DateTimeCreated = item.DateTimeCreated;
                    dgCore.DateTimeLastModified = item.DateTimeLastModified;
                    dgCore.IconFile = item.IconFile;
                    dgCore.Account_ID = item.Account_ID;

                    var dgDisplay = new DeviceGroupDisplay();
                    dgDisplay.Device_GroupCore = dgCore;

                    devGroupDisplayAssigned.Add(dgDisplay);

                    var dgCoreUn = new Device_Group();
                    dgCoreUn.ID = item.ID;
                    dgCoreUn.Name = item.Name;
                    dgCoreUn.Description = item.Description;
                    dgCoreUn.DateTimeCreated = item.DateTimeCreated;
                    dgCoreUn.DateTimeLastModified = item.DateTimeLastModified;
                    dgCoreUn.IconFile = item.IconFile;
                    dgCoreUn.Account_ID = item.Account_ID;

                    var dgDisplayUn = new DeviceGroupDisplay();
                    dgDisplayUn.Device_GroupCore = dgCoreUn;

                    devGroupUnassigned.Add(dgDisplayUn);
                }

                // A catch-all "Ungroup" entry with ID -1 and the default group icon is built twice
                // and appended to both group lists after the real groups. Devices whose Group_ID
                // matches no loaded group are collected here.
                Device_Group dgCoreUngrp = new Device_Group();
                dgCoreUngrp.IconFile = c_sImageDefaultGroup;
                dgCoreUngrp.Name = "Ungroup";
                dgCoreUngrp.ID = -1;

                var dgAssignedUngrp = new DeviceGroupDisplay();
                dgAssignedUngrp.Device_GroupCore = dgCoreUngrp;

                Device_Group dgCoreUngrpUn = new Device_Group();
                dgCoreUngrpUn.IconFile = c_sImageDefaultGroup;
                dgCoreUngrpUn.Name = "Ungroup";
                dgCoreUngrpUn.ID = -1;

                var dgUnAssignedUngrp = new DeviceGroupDisplay();
                dgUnAssignedUngrp.Device_GroupCore = dgCoreUngrpUn;

                devGroupDisplayAssigned.Add(dgAssignedUngrp);

                devGroupUnassigned.Add(dgUnAssignedUngrp);


                // All device IDs go to the asset service in one call, rather than one call per
                // device.
                var arrDevIds = devices.Select(d => d.ID).ToArray();

                var arrAssetsServ = assetSClient.GetAssignedAssetFromDeviceList(arrDevIds, m_nUserId);

                foreach (var dvAss in devices)
                {
                    // Every device is marked IsAssigned and given only the quick button settings
                    // whose DevID equals its own ID. ActivityChanged is wired so that activity
                    // updates reach h_dvc_ActivityChanged.
                    DeviceDisplay devDisplay = new DeviceDisplay() { DeviceCore = dvAss, QuickButtonsSettings = arrRLDeviceGlobalSettings.Where(dqb => dqb.DevID == dvAss.ID).ToList(), IsAssigned = true };

                    devDisplay.ActivityChanged += h_dvc_ActivityChanged;

                    // The first asset whose CurrentAssignedDeviceId equals the device ID is
                    // attached. With no match the text is the Unassigned resource, otherwise it is
                    // the Assigned resource followed by ":".
                    Asset assetAssignedMI = arrAssetsServ.Where(a => a.CurrentAssignedDeviceId == dvAss.ID).FirstOrDefault();

                    devDisplay.AssetCoreAssigned = assetAssignedMI;
                    if (assetAssignedMI == null)
                        devDisplay.AssignedString = FindResource("Unassigned").ToString();
                    else
                        devDisplay.AssignedString = FindResource("Assigned").ToString() + ":";

                    // A group's Devices collection is created the first time a device is added to
                    // it. Both branches also add the device to devAssignedDisplayList, so each
                    // loaded device appears there once.
                    var gTemp = devGroupDisplayAssigned.Where(dgrps => dgrps.ID == devDisplay.Group_ID).FirstOrDefault();
                    // if group not null, add to another group list
                    if( gTemp != null )
                    {
                        if( gTemp.Devices == null )
                            gTemp.Devices = new ObservableCollectionExt<DeviceDisplay>();

                        devDisplay.Group = gTemp;

                        gTemp.Devices.Add(devDisplay);
                        devAssignedDisplayList.Add(devDisplay);
                    }
                    else // default
                    {
                        if (dgAssignedUngrp.Devices == null)
                            dgAssignedUngrp.Devices = new ObservableCollectionExt<DeviceDisplay>();

                        devDisplay.Group = dgAssignedUngrp;

                        dgAssignedUngrp.Devices.Add(devDisplay);
                        devAssignedDisplayList.Add(devDisplay);
                    }
                }
                // bFirstFill is cleared only on this success path.
                bFillDevice = false;
                bFirstFill = false;
            }
            catch (NullReferenceException nex)
            {
                // A null reference resets the flag, calls FillUnassignedPelvotra and logs the
                // error. The exception is not rethrown, so the live tracking start below still
                // runs.
                bFillDevice = false;
                FillUnassignedPelvotra();
                objMainLogging.Error("An null ref error occurred at MainWindow.FillUnassignedPelvotra(). " +
                    nex.Message + nex.StackTrace);
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and rethrown. The BackgroundWorker then passes them
                // to RunWorkerCompleted through its Error property, and the live tracking start
                // below is skipped.
                bFillDevice = false;
                objMainLogging.Error("An error occurred at MainWindow.FillUnassignedPelvotra(). " +
                    ex.Message + ex.StackTrace);
                throw ex;
            }
            finally
            {
                Utilities.CloseClients(devSClient, dgSClient, assetSClient, systemSClient);
            }

            // The live tracking worker is started only if it exists and is not already busy.
            if (bwLiveTracking != null && bwLiveTracking.IsBusy == false)
            {
                bwLiveTracking.RunWorkerAsync();
            }


        }

        /// <summary>
        /// Runs after DoWork ends, including when DoWork rethrew. It binds the device list on the
        /// UI thread, starts the activity worker if it is idle, adjusts the live-track zoom, and
        /// then starts zone and landmark loading.
        /// </summary>
        private void h_bwGetPelvotraDevices_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Display Pelvotra
            Dispatcher.Invoke(new Action(SetPelvotraListBinding));
            

            if (bwGetDeviceActivity != null && bwGetDeviceActivity.IsBusy == false)
            {
                bwGetDeviceActivity.RunWorkerAsync();
            }

            Dispatcher.Invoke(new Action(IncrementLiveTrackZoom));

            StartGetZoneLD();
        }
        #endregion


        #endregion

        /// <summary>
        /// Init Map At Start
        /// </summary>
        private void InitializeMap()
        {
            // When no provider has been chosen, OpenStreetMap is stored as the shared provider for
            // both maps.
            if (StaticFields.MapBaseProvider == null)
                StaticFields.MapBaseProvider = GMap.NET.MapProviders.OpenStreetMapProvider.Instance;

            // Both maps start at the coordinates that Utilities derives from the PC's current
            // country settings.
            var gPoint = Utilities.GetCoordinatesCurrentCountryPCSettings();

            // This blue 16-point Arial text appears on tiles that cannot be loaded.
            MainMap.EmptyTileText = new FormattedText("Not found...",
                System.Globalization.CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight,
                new Typeface("Arial"), 16, System.Windows.Media.Brushes.Blue);
            MainMap.Position = gPoint;
            MainMap.MaxZoom = 20;
            MainMap.IgnoreMarkerOnMouseWheel = true;
            MainMap.DragButton = System.Windows.Input.MouseButton.Left;

            // The exact type comparison means only CustomLocalMapTileProvider itself is configured
            // here. It reads png tiles from CustomMapLocationFolder and falls back to
            // OpenStreetMap only when WithBaseMap is set.
            if (((object)StaticFields.MapBaseProvider).GetType() == typeof(GMap.NET.MapProviders.CustomLocalMapTileProvider))
            {
                ((GMap.NET.MapProviders.CustomLocalMapTileProvider)(object)StaticFields.MapBaseProvider).LocalFolderLocation = StaticFields.CustomMapLocationFolder;

                if (StaticFields.WithBaseMap)
                {
                    ((GMap.NET.MapProviders.CustomLocalMapTileProvider)(object)StaticFields.MapBaseProvider).OtherProvider = GMap.NET.MapProviders.OpenStreetMapProvider.Instance;
                }
                else
                {
                    ((GMap.NET.MapProviders.CustomLocalMapTileProvider)(object)StaticFields.MapBaseProvider).OtherProvider = null;
                }

                ((GMap.NET.MapProviders.CustomLocalMapTileProvider)(object)StaticFields.MapBaseProvider).FileExtension = "png";
            }

            // MainMap also applies the grid line setting. The live-track map gets the same
            // provider and position, left-button dragging and zoom 8.
            MainMap.MapProvider = StaticFields.MapBaseProvider;
            MainMap.ShowTileGridLines = StaticFields.ShowGridLines;

            MainMap_LiveTrack.DragButton = System.Windows.Input.MouseButton.Left;
            MainMap_LiveTrack.Zoom = 8;
            MainMap_LiveTrack.Position = gPoint;
            MainMap_LiveTrack.MapProvider = StaticFields.MapBaseProvider;

            // Each call adds another zoom handler to both maps, so a second call would subscribe
            // the handlers twice.
            MainMap.OnMapZoomChanged += new GMap.NET.MapZoomChanged(h_MainMap_OnMapZoomChanged);
            MainMap_LiveTrack.OnMapZoomChanged += new GMap.NET.MapZoomChanged(h_MainMap_LiveTrack_OnMapZoomChanged);
        }

        /// <summary>
        /// Fill Device Activity
        /// </summary>
        private void FillActivity()
        {
            try
            {
                // The source is set to null before alActivityDevice is assigned, so the list
                // rebinds even when it is the same object. The default view then gets
                // ActivityFilter. Any error is only logged.
                lvActivityDevice.ItemsSource = null;
                lvActivityDevice.ItemsSource = alActivityDevice;
                activityView = (CollectionView)CollectionViewSource.GetDefaultView(lvActivityDevice.ItemsSource);
                activityView.Filter = ActivityFilter;
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.FillActivity. " + ex.Message);
            }
        }

        /// <summary>
        /// An item must pass the active/inactive choice first and then the text search.
        /// </summary>
        private bool ActivityFilter(object item)
        {
            bool bShow = true;

            // Index 1 keeps only active devices and index 2 only inactive ones. Any other index
            // keeps all of them.
            switch (cboShowActiveInactive.SelectedIndex)
            {
                case 1:
                    bShow = (item as DeviceActivity).IsActive;
                    break;
                case 2:
                    bShow = !(item as DeviceActivity).IsActive;
                    break;
            }

            if (!bShow)
                return false;

            // An empty search box, or filter index 0, shows every item that passed the active
            // check.
            if (String.IsNullOrEmpty(txtDeviceActivitySearch.Text) || cboDeviceActivityFilter.SelectedIndex == 0)
                return true;

            // The match is a case-insensitive substring test on TLD (1), device name (2), last
            // report type text (3) or group name (4). For example, "TRU" with index 2 becomes
            // "tru" and matches "Truck 7". Any other index hides the item.
            switch (cboDeviceActivityFilter.SelectedIndex)
            {
                case 0:
                    return true;
                case 1:
                    return (item as DeviceActivity).TLD.ToLower().Contains(txtDeviceActivitySearch.Text.ToLower());
                case 2:
                    return (item as DeviceActivity).DeviceName.ToLower().Contains(txtDeviceActivitySearch.Text.ToLower());
                case 3:
                    return (item as DeviceActivity).LastMessageReportType.ToString().ToLower().Contains(txtDeviceActivitySearch.Text.ToLower());
                case 4:
                    return (item as DeviceActivity).GroupName.ToLower().Contains(txtDeviceActivitySearch.Text.ToLower());
                default:
                    return false;
            }
        }
    }
}
