/*
 * Handles the main window's outbox, device and asset assignment, soft deletion, map, settings and
 * fuel-record actions. Most actions follow one pattern: build Mtom-encoded BasicHttpBindings aimed
 * at the core or business service addresses in StaticFields, make one service call, and log then
 * rethrow any failure. The click handlers then call ProcessPelvotraList and ProcessAssetList to
 * reload the lists. Selection state is shared through devSelected (the chosen device row),
 * selectedTreeItem (the chosen asset item) and bIsTabPelvotraSelected, which decides which of the
 * two is used. ApplyAppSettings copies values from StaticFields into tabs, language resources,
 * maps, inactivity fields and the GPRS socket, and is rerun after the settings dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Pelvotra.M1.Core;
using NLog;
using Pelvotra.M1.Business;
using System.ServiceModel;
using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Win.Client.MiveRio;

using GMap.NET;
using GMap.NET.MapProviders;

namespace Pelvotra.M1.Win.Client
{    
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region btnOutbox_Click

        /// <summary>
        /// Opens the modal Outbox window for one device when the outbox button raised the event, or
        /// for every checked list item when another control did. The two top-level branches differ
        /// only in which checked list is read: devAssignedDisplayList on the device tab,
        /// bussDisplayList otherwise.
        /// </summary>
        private void h_btnOutBox_Click(object sender, RoutedEventArgs e)
        {
            if (bIsTabPelvotraSelected)
            {              
                if (sender == btnOutbox)
                {
                    // Each Outbox gets the main window's current date filter, so it opens with the
                    // same range as the main view.
                    Outbox objOutbox = new Outbox();
                    objOutbox.DateTimeStartFilter = dtStartFilter;
                    objOutbox.DateTimeEndFilter = dtEndFilter;

                    // devSelected takes priority; selectedTreeItem is used only when no device row
                    // is selected. If neither is set, DeviceToShow stays unset and nothing is
                    // logged.
                    if (devSelected != null)
                    {
                        objOutbox.DeviceToShow = devSelected.DeviceCore;                       
                    }
                    else if (selectedTreeItem != null)
                    {
                        objOutbox.DeviceToShow = selectedTreeItem.DeviceCore;                        
                    }

                    if(objOutbox.DeviceToShow != null)                  
                        objMainLogging.Info("Outbox Device To Show: " + objOutbox.DeviceToShow.Name);                   

                    // Setting Owner ties the dialog to this window; ShowDialog blocks here until
                    // the user closes it.
                    objOutbox.Owner = this;
                    objOutbox.ShowDialog();
                }
                else
                {
                    Outbox objOutbox = new Outbox();
                    objOutbox.DateTimeStartFilter = dtStartFilter;
                    objOutbox.DateTimeEndFilter = dtEndFilter;

                    // Only items whose IsChecked is true are included; with none checked,
                    // DevicesToShow is an empty list, not null.
                    DeviceDisplay[] dd = devAssignedDisplayList.Where(d => d.IsChecked == true).ToArray();
                    objOutbox.DevicesToShow = new List<Device>();
                    foreach (DeviceDisplay d in dd)
                    {
                        objOutbox.DevicesToShow.Add(d.DeviceCore);                        
                    }                    

                    // Entries may be null when a checked item has no DeviceCore; they are skipped
                    // in the log but stay in DevicesToShow.
                    foreach(Device d in objOutbox.DevicesToShow)
                    {
                        if (d != null)
                            objMainLogging.Info("Outbox Device To Show: " + d.Name);
                    }

                    objOutbox.Owner = this;
                    objOutbox.ShowDialog();   
                }
            }
            else
            {
                if (sender == btnOutbox)
                {
                    Outbox objOutbox = new Outbox();
                    objOutbox.DateTimeStartFilter = dtStartFilter;
                    objOutbox.DateTimeEndFilter = dtEndFilter;

                    if (devSelected != null)
                    {
                        objOutbox.DeviceToShow = devSelected.DeviceCore;
                    }
                    else if (selectedTreeItem != null)
                    {
                        objOutbox.DeviceToShow = selectedTreeItem.DeviceCore;
                    }

                    if(objOutbox.DeviceToShow!=null)
                        objMainLogging.Info("Outbox Device To Show: " + objOutbox.DeviceToShow.Name);                  

                    objOutbox.Owner = this;
                    objOutbox.ShowDialog();
                }
                else
                {
                    Outbox objOutbox = new Outbox();
                    objOutbox.DateTimeStartFilter = dtStartFilter;
                    objOutbox.DateTimeEndFilter = dtEndFilter;

                    // Asset-side variant: a checked asset with no assigned device adds a null
                    // DeviceCore to the list.
                    BusinessDisplayObject[] bsd = bussDisplayList.Where(d => d.IsChecked == true).ToArray();
                    objOutbox.DevicesToShow = new List<Device>();
                    foreach (BusinessDisplayObject d in bsd)
                    {
                        objOutbox.DevicesToShow.Add(d.DeviceCore);
                    }

                    foreach (Device d in objOutbox.DevicesToShow)
                    {
                        if (d != null)
                            objMainLogging.Info("Outbox Device To Show: " + d.Name);
                    }

                    objOutbox.Owner = this;
                    objOutbox.ShowDialog();   
                }
            }
        }

        #endregion

        /// <summary>
        /// Asks the core LocationReportService to move one location report to the asset whose ID is
        /// given. Any failure is logged and rethrown to the caller.
        /// </summary>
        private void MoveLocationReportToAsset(LocationReport lr, int nNewAssetID)
        {
            try
            {
                EndpointAddress coreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding basicHttpbinding = new BasicHttpBinding();
                basicHttpbinding.MessageEncoding = WSMessageEncoding.Mtom;
                basicHttpbinding.UseDefaultWebProxy = true;
                basicHttpbinding.TextEncoding = System.Text.Encoding.UTF8;
                basicHttpbinding.MaxBufferSize = Int32.MaxValue;
                // 2147483647 equals Int32.MaxValue, matching MaxBufferSize above.
                basicHttpbinding.MaxReceivedMessageSize = 2147483647;

                BasicHttpBinding basicHttpbindingBusiness = new BasicHttpBinding();
                basicHttpbindingBusiness.MessageEncoding = WSMessageEncoding.Mtom;
                basicHttpbindingBusiness.UseDefaultWebProxy = true;
                basicHttpbindingBusiness.TextEncoding = System.Text.Encoding.UTF8;
                basicHttpbindingBusiness.MaxBufferSize = Int32.MaxValue;
                basicHttpbindingBusiness.MaxReceivedMessageSize = 2147483647;

                MiveRio.DeviceServiceClient _devcient = new DeviceServiceClient(basicHttpbinding, coreServiceAddress);
                MiveRio.LocationReportServiceClient _locclient = new LocationReportServiceClient(basicHttpbinding, coreServiceAddress);
                try
                {
                    // Close runs only after a successful call; on an exception the channel is
                    // aborted instead, because closing a faulted WCF channel throws again.
                    _locclient.MoveToOtherAsset(lr, nNewAssetID);
                    _locclient.Close();
                }
                catch
                {
                    _locclient.Abort();
                    throw;
                }
                finally
                {
                    // The device client is never used for a call, so it is aborted in every case
                    // to release it.
                    _devcient.Abort();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here; the exception still goes to the caller.
                objMainLogging.Error("An error occurred at MainWindow.MoveLocationReportToAsset. " + ex.Message);
                throw ex;
            }
        }

        #region Map handler

        /// <summary>
        /// Double-click zooms in on the clicked spot. The mouse position is truncated to whole
        /// pixels, converted to latitude and longitude, made the map centre, and the zoom is raised
        /// by one level.
        /// </summary>
        private void h_MainMap_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(MainMap);
            PointLatLng point = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
            MainMap.Position = point;
            MainMap.Zoom = MainMap.Zoom + 1;
        }

        /// <summary>
        /// Same double-click zoom as the main map, applied to the live-track map.
        /// </summary>
        private void h_MainMap_LiveTrack_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(MainMap_LiveTrack);
            PointLatLng point = MainMap_LiveTrack.FromLocalToLatLng((int)p.X, (int)p.Y);
            MainMap_LiveTrack.Position = point;
            MainMap_LiveTrack.Zoom = MainMap_LiveTrack.Zoom + 1;
        }

        #endregion

        /// <summary>
        /// One handler serves both zoom sliders and tells them apart by sender. Each shows its
        /// value rounded to two decimals, so 12.3456 is shown as 12.35.
        /// </summary>
        private void h_sliderZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender == sliderZoom)
            {
                // The label may not exist yet when ValueChanged fires during initialisation, so
                // null is checked before use.
                if (lblZoom != null)
                    lblZoom.Content = Math.Round(sliderZoom.Value, 2);
            }
            else if (sender == sliderZoom_LiveTrack)
            {
                if (lblZoom1 != null)
                    lblZoom1.Content = Math.Round(sliderZoom_LiveTrack.Value, 2);
            }
        }

        #region App Settings

        /// <summary>
        /// ApplyAppSettings runs after the dialog closes, whatever the dialog returned, so the
        /// window always reflects the stored settings.
        /// </summary>
        private void mnuAppSettings_Click(object sender, RoutedEventArgs e)
        {
            ApplicationSettings frmApSetting = new ApplicationSettings();
            frmApSetting.Owner = this;
            frmApSetting.ShowDialog();
            ApplyAppSettings();
        }

        /// <summary>
        /// Copies the settings in StaticFields into the UI and connections. It rebuilds the tab
        /// set, reloads language resources, sets flow direction, map options, cache, provider and
        /// access mode, then inactivity values and the GPRS socket. It ends by redisplaying the
        /// reports.
        /// </summary>
        private void ApplyAppSettings()
        {
            // TabShown 1 shows the single device-list tab; any other value shows the vehicle,
            // personnel and other tabs instead. Autocomplete box 1 belongs to the first layout and
            // box 2 to the second.
            if (StaticFields.TabShown == 1)
            {
                // The alerts tab is removed first and re-added at the end, so it always ends up as
                // the last tab whatever was added before it.
                if (tmMainTab.Items.Contains(tbAlerts))
                    tmMainTab.Items.Remove(tbAlerts);

                if (tmMainTab.Items.Contains(tbVehicleList))
                    tmMainTab.Items.Remove(tbVehicleList);

                if (tmMainTab.Items.Contains(tbPersonnelList))
                    tmMainTab.Items.Remove(tbPersonnelList);

                if (tmMainTab.Items.Contains(tbOtherList))
                    tmMainTab.Items.Remove(tbOtherList);

                if (!tmMainTab.Items.Contains(tbPelvotraList))
                    tmMainTab.Items.Add(tbPelvotraList);

                // tbAlerts was removed above if present, so this Add cannot duplicate it.
                tmMainTab.Items.Add(tbAlerts);

                autoCompleteBox1.Visibility = System.Windows.Visibility.Visible;
                autoCompleteBox2.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                if (tmMainTab.Items.Contains(tbAlerts))
                    tmMainTab.Items.Remove(tbAlerts);

                if (tmMainTab.Items.Contains(tbPelvotraList))
                    tmMainTab.Items.Remove(tbPelvotraList);

                if (!tmMainTab.Items.Contains(tbVehicleList))
                    tmMainTab.Items.Add(tbVehicleList);

                if (!tmMainTab.Items.Contains(tbPersonnelList))
                    tmMainTab.Items.Add(tbPersonnelList);

                if (!tmMainTab.Items.Contains(tbOtherList))
                    tmMainTab.Items.Add(tbOtherList);
               
                tmMainTab.Items.Add(tbAlerts);

                autoCompleteBox2.Visibility = System.Windows.Visibility.Visible;
                autoCompleteBox1.Visibility = System.Windows.Visibility.Hidden;
            }

            // Language files are read from a Languages folder beside the executing assembly, named
            // by StaticFields.LanguageSelected. If that file is missing, both blocks are skipped
            // and the current language stays.
            string exeFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string folderLanguage = System.IO.Path.Combine(exeFolder, "Languages");
            string str = StaticFields.LanguageSelected;

            if (System.IO.File.Exists(System.IO.Path.Combine(folderLanguage, str)))
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(File.OpenRead(System.IO.Path.Combine(folderLanguage, str))))
                {
                    // The file is parsed as loose XAML and must have a ResourceDictionary as its
                    // root, or the cast throws.
                    ResourceDictionary rs = (ResourceDictionary)XamlReader.Load(sr.BaseStream);
                    // The Source is set to the siteoforigin languages URI so the removal test
                    // below finds this dictionary on the next call and replaces it.
                    rs.Source = new Uri(string.Format("pack://siteoforigin:,,,/languages/{0}", str));
                    for (int i = 0; i < this.Resources.MergedDictionaries.Count; i++)
                    {
                        ResourceDictionary r = this.Resources.MergedDictionaries[i];
                        // Matches any earlier language dictionary, whether given a relative
                        // "lang..." source or the pack URI used above.
                        if (r.Source.ToString().StartsWith("lang") || r.Source.ToString().StartsWith("pack://siteoforigin:,,,/languages/"))
                        {
                            this.Resources.MergedDictionaries.Remove(r);
                            // After Remove the next dictionary shifts into index i, so i is
                            // stepped back to avoid skipping it. With [A, lang1, lang2], removing
                            // lang1 at 1 moves lang2 to 1, which is tested next.
                            i--;
                        }
                    }
                    this.Resources.MergedDictionaries.Add(rs);

                }
            }

            // Same replacement as above, this time on the application-wide resources, so other
            // windows pick up the language as well as this one.
            if (System.IO.File.Exists(System.IO.Path.Combine(folderLanguage, str)))
            {
                using (StreamReader sr = new StreamReader(File.OpenRead(System.IO.Path.Combine(folderLanguage, str))))
                {
                    ResourceDictionary rs = (ResourceDictionary)XamlReader.Load(sr.BaseStream);
                    rs.Source = new Uri(string.Format("pack://siteoforigin:,,,/languages/{0}", str));
                    for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
                    {
                        ResourceDictionary r = Application.Current.Resources.MergedDictionaries[i];
                        if (r.Source.ToString().StartsWith("lang") || r.Source.ToString().StartsWith("pack://siteoforigin:,,,/languages/"))
                        {
                            Application.Current.Resources.MergedDictionaries.Remove(r);
                            i--;
                        }
                    }
                    Application.Current.Resources.MergedDictionaries.Add(rs);

                }
            }

            //set direction
            SetFlowDirection();

            //map
            bAutoPanAndZoomMarker = StaticFields.AutoZoomReportMap;

            // SetBlinkSelected and SetMapGridLine apply further display settings read from
            // StaticFields.
            SetBlinkSelected();
            SetMapGridLine();

            // An empty stored cache location is filled from the map's current one, so the
            // comparison below then finds no change.
            if (StaticFields.MapCacheLocation.Length <= 0)
            {
                StaticFields.MapCacheLocation = MainMap.CacheLocation;
            }

            // Both maps share one cache folder; they are only reassigned when the stored path
            // differs from the main map's.
            if (MainMap.CacheLocation != StaticFields.MapCacheLocation)
            {
                MainMap.CacheLocation = StaticFields.MapCacheLocation;
                MainMap_LiveTrack.CacheLocation = StaticFields.MapCacheLocation;
            }

            if (MainMap != null)
            {
                // With no provider stored yet, OpenStreetMap becomes the default and is written
                // back to StaticFields.
                if (StaticFields.MapBaseProvider == null)
                {
                    StaticFields.MapBaseProvider = GMap.NET.MapProviders.GMapProviders.OpenStreetMap;
                }

                // The provider and access mode are only replaced when the provider ID changes.
                // Keeping the same provider still refreshes the options of the custom local tile
                // provider below.
                if (MainMap.MapProvider.Id != StaticFields.MapBaseProvider.Id)
                {
                    MainMap.MapProvider = StaticFields.MapBaseProvider;
                    MainMap.Manager.Mode = StaticFields.MapAccessMode;
                }
                else if (StaticFields.MapBaseProvider.GetType() == typeof(CustomLocalMapTileProvider))
                {
                    (StaticFields.MapBaseProvider as CustomLocalMapTileProvider).LocalFolderLocation = StaticFields.CustomMapLocationFolder;
                    // WithBaseMap sets OpenStreetMap as the custom provider's OtherProvider;
                    // without it OtherProvider is null. Tiles are read with the png extension.
                    if (StaticFields.WithBaseMap)
                    {
                        (StaticFields.MapBaseProvider as CustomLocalMapTileProvider).OtherProvider = OpenStreetMapProvider.Instance;
                    }
                    else
                    {
                        (StaticFields.MapBaseProvider as CustomLocalMapTileProvider).OtherProvider = null;
                    }
                    (StaticFields.MapBaseProvider as CustomLocalMapTileProvider).FileExtension = "png";
                }
            }

            if (MainMap_LiveTrack != null)
            {
                // The live-track map only follows a change of provider ID; the local-tile options
                // above are set on the provider object itself.
                if (MainMap_LiveTrack.MapProvider.Id != StaticFields.MapBaseProvider.Id)
                {
                    MainMap_LiveTrack.MapProvider = StaticFields.MapBaseProvider;
                    MainMap_LiveTrack.Manager.Mode = StaticFields.MapAccessMode;
                }
            }

            cboMapType.SelectedItem = StaticFields.MapBaseProvider;

            // The combo's indices are in reverse order of this switch: CacheOnly 0, ServerAndCache
            // 1, ServerOnly 2. Any other mode leaves the selection unchanged.
            switch (StaticFields.MapAccessMode)
            {
                case AccessMode.ServerOnly:
                    {
                        cboMapModeType_Copy.SelectedIndex = 2;
                    }
                    break;
                case AccessMode.ServerAndCache:
                    {
                        cboMapModeType_Copy.SelectedIndex = 1;
                    }
                    break;
                case AccessMode.CacheOnly:
                    {
                        cboMapModeType_Copy.SelectedIndex = 0;
                    }
                    break;
            }

            //app setting
            txtInactivityValue.Text = StaticFields.InactivityValue.ToString();
            // The setting goes through the text box and is parsed back, so nInactivityValue
            // matches what the box shows.
            nInactivityValue = int.Parse(txtInactivityValue.Text);
            cboInactivityType.SelectedValue = StaticFields.InactivityType;
            // The combo must hold an int-typed value matching InactivityType, or the cast fails.
            nInactivityType = (int)cboInactivityType.SelectedValue;

            // Reconnects only when GPRS is enabled and there is no socket or it is disconnected; a
            // live connection is left alone.
            if (StaticFields.GPRSEnabled && (StaticFields.SocketGprsServer == null || !StaticFields.SocketGprsServer.Connected))
            {
                if (StaticFields.SocketGprsServer != null)
                    StaticFields.SocketGprsServer.Close();
                // The endpoint is rebuilt from the stored address and port each time, so changes
                // made in the settings dialog take effect.
                StaticFields.EPGprsServer = new IPEndPoint(IPAddress.Parse(StaticFields.IPAddressGPRSServer), StaticFields.PortGprs);
                StaticFields.SocketGprsServer = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    StaticFields.SocketGprsServer.Connect(StaticFields.EPGprsServer);
                    // Receiving starts only after Connect succeeds. A failed connect is logged,
                    // not rethrown, so the rest of the settings still apply.
                    BeginRecievedFromGprsServer();
                }
                catch (Exception ex)
                {
                    objMainLogging.Error("An error occurred at MainWindow connecting to the GPRS server. " + ex.Message);
                }
            }

            InitDisplayRecorts();
        }

        #endregion

        #region Pelvotra actions

        #region Assign Pelvotra

        /// <summary>
        /// Lets the user pick a device in the DeviceList dialog and assigns it to the selected
        /// asset. ShowDialog returns a nullable bool; only an explicit true leads to the assignment
        /// and the list reloads.
        /// </summary>
        private void h_AssignPelvotra_Click(object sender, RoutedEventArgs e)
        {
            DeviceList frmAssign = new DeviceList();
            frmAssign.Owner = this;
            bool? bShow = frmAssign.ShowDialog();
            if (bShow.HasValue && bShow.Value)
            {
                AssignPelvotraToSelectedAsset(frmAssign.DevSelected);
                ProcessPelvotraList();
                ProcessAssetList();
            }
        }

        /// <summary>
        /// Records the device as assigned to the asset in selectedTreeItem through the business
        /// service. Without a selected asset it returns without calling anything.
        /// </summary>
        private void AssignPelvotraToSelectedAsset(Device devicecore)
        {
            if (selectedTreeItem == null)
                return;

            try
            {
                EndpointAddress coreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding basicHttpbinding = new BasicHttpBinding();
                basicHttpbinding.MessageEncoding = WSMessageEncoding.Mtom;
                basicHttpbinding.UseDefaultWebProxy = true;
                basicHttpbinding.TextEncoding = System.Text.Encoding.UTF8;
                // 655360 bytes is 640 KiB; larger replies would fail on these bindings.
                basicHttpbinding.MaxBufferSize = 655360;
                basicHttpbinding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding httpBindingBusiness = new BasicHttpBinding();
                httpBindingBusiness.MessageEncoding = WSMessageEncoding.Mtom;
                httpBindingBusiness.UseDefaultWebProxy = true;
                httpBindingBusiness.TextEncoding = System.Text.Encoding.UTF8;
                httpBindingBusiness.MaxBufferSize = 655360;
                httpBindingBusiness.MaxReceivedMessageSize = 655360;

                // Only the business binding and address are used; the core binding built above
                // goes unused in this method.
                MelraVex.RL_Asset_DeviceClient _aaddclient = new RL_Asset_DeviceClient(httpBindingBusiness, businessServiceAddress);
                _aaddclient.AddAssetDeviceAssignment(selectedTreeItem.AssetCore, devicecore);
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.AssignPelvotraToSelectedAsset. " + ex.Message);
                throw ex;
            }
        }

        #endregion

        #region Unassign/Delete pelvotra

        /// <summary>
        /// Unassigns the device from the selected asset item, then reloads both lists so the change
        /// is shown.
        /// </summary>
        private void h_UnassignPelvotra_Click(object sender, RoutedEventArgs e)
        {
            if (selectedTreeItem == null)
                return;

            UnassignPelvotra(selectedTreeItem.AssetCore, selectedTreeItem.DeviceCore);
            ProcessPelvotraList();
            ProcessAssetList();
        }

        /// <summary>
        /// Asks the business service to disable the asset-device assignment. The selectedTreeItem
        /// check applies even though the asset and device arrive as arguments.
        /// </summary>
        private void UnassignPelvotra(Asset assetcore, Device devicecore)
        {
            if (selectedTreeItem == null)
                return;

            try
            {
                EndpointAddress coreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding basicHttpbinding = new BasicHttpBinding();
                basicHttpbinding.MessageEncoding = WSMessageEncoding.Mtom;
                basicHttpbinding.UseDefaultWebProxy = true;
                basicHttpbinding.TextEncoding = System.Text.Encoding.UTF8;
                basicHttpbinding.MaxBufferSize = 655360;
                basicHttpbinding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding httpBindingBusiness = new BasicHttpBinding();
                httpBindingBusiness.MessageEncoding = WSMessageEncoding.Mtom;
                httpBindingBusiness.UseDefaultWebProxy = true;
                httpBindingBusiness.TextEncoding = System.Text.Encoding.UTF8;
                httpBindingBusiness.MaxBufferSize = 655360;
                httpBindingBusiness.MaxReceivedMessageSize = 655360;

                MelraVex.RL_Asset_DeviceClient _aaddclient = new RL_Asset_DeviceClient(httpBindingBusiness, businessServiceAddress);
                _aaddclient.DisableAssetDeviceAssignment(assetcore, devicecore);
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.UnassignPelvotra. " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Soft-deletes a device: any asset assignment is disabled first, then the device is saved
        /// with Flag false. It returns early unless devSelected and its DeviceCore are set.
        /// </summary>
        private void DeleteDevice(DeviceDisplay dev)
        {
            if (devSelected == null || devSelected.DeviceCore == null)
                return;

            try
            {
                EndpointAddress coreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding httpBindingCore = new BasicHttpBinding();
                httpBindingCore.MessageEncoding = WSMessageEncoding.Mtom;
                httpBindingCore.UseDefaultWebProxy = true;
                httpBindingCore.TextEncoding = System.Text.Encoding.UTF8;
                httpBindingCore.MaxBufferSize = 655360;
                httpBindingCore.MaxReceivedMessageSize = 655360;

                BasicHttpBinding httpBindingBusiness = new BasicHttpBinding();
                httpBindingBusiness.MessageEncoding = WSMessageEncoding.Mtom;
                httpBindingBusiness.UseDefaultWebProxy = true;
                httpBindingBusiness.TextEncoding = System.Text.Encoding.UTF8;
                httpBindingBusiness.MaxBufferSize = 655360;
                httpBindingBusiness.MaxReceivedMessageSize = 655360;

                MelraVex.RL_Asset_DeviceClient _aaddclient = new RL_Asset_DeviceClient(httpBindingBusiness, businessServiceAddress);
                MiveRio.DeviceServiceClient _devclient = new DeviceServiceClient(httpBindingCore, coreServiceAddress);

                // Devices with no assigned asset skip the unassign call and go straight to the
                // flag update.
                if (dev.AssetCoreAssigned != null)
                    _aaddclient.DisableAssetDeviceAssignment(dev.AssetCoreAssigned, dev.DeviceCore);

                // The flag is set through devSelected while dev is sent; both callers pass
                // devSelected, so the flagged device is the one saved.
                devSelected.DeviceCore.Flag = false;
                _devclient.UpdateDevice(dev.DeviceCore);
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.DeleteDevice. " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Soft-deletes an asset: disables its device assignment when it has one, then saves the
        /// asset with Flag false. A null argument fails inside the try and is logged and rethrown
        /// like a service error.
        /// </summary>
        private void DeleteAsset(BusinessDisplayObject buss)
        {
            try
            {
                EndpointAddress coreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);


                BasicHttpBinding basicHttpbinding = new BasicHttpBinding();
                basicHttpbinding.MessageEncoding = WSMessageEncoding.Mtom;
                basicHttpbinding.UseDefaultWebProxy = true;
                basicHttpbinding.TextEncoding = System.Text.Encoding.UTF8;
                basicHttpbinding.MaxBufferSize = 655360;
                basicHttpbinding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding httpBindingBusiness = new BasicHttpBinding();
                httpBindingBusiness.MessageEncoding = WSMessageEncoding.Mtom;
                httpBindingBusiness.UseDefaultWebProxy = true;
                httpBindingBusiness.TextEncoding = System.Text.Encoding.UTF8;
                httpBindingBusiness.MaxBufferSize = 655360;
                httpBindingBusiness.MaxReceivedMessageSize = 655360;

                MelraVex.RL_Asset_DeviceClient _aaddclient = new RL_Asset_DeviceClient(httpBindingBusiness, businessServiceAddress);
                // Both clients use the business binding and address; the core binding is not used
                // here.
                MelraVex.AssetServiceClient _assetclient = new AssetServiceClient(httpBindingBusiness, businessServiceAddress);

                if (buss.DeviceCore != null)
                    _aaddclient.DisableAssetDeviceAssignment(buss.AssetCore, buss.DeviceCore);

                buss.AssetCore.Flag = false;
                _assetclient.UpdateAsset(buss.AssetCore);
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.DeleteAsset. " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Context-menu delete of the selected device. The Yes/No box defaults to No, so only an
        /// explicit Yes deletes; the texts come from the language resources.
        /// </summary>
        private void mnuDeletePelvotra_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, this.FindResource("QuestionDeleteDevice").ToString(),
            this.FindResource("Delete").ToString(),
            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
            == MessageBoxResult.Yes)
            {
                DeleteDevice(devSelected);
                ProcessPelvotraList();
                ProcessAssetList();
            }
        }

        /// <summary>
        /// Context-menu delete of the selected asset item, behind the same Yes/No confirmation.
        /// </summary>
        private void h_mnuDeleteAsset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, this.FindResource("QuestionDeleteAsset").ToString(),
            this.FindResource("Delete").ToString(),
            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
            == MessageBoxResult.Yes)
            {
                DeleteAsset(selectedTreeItem);
                ProcessPelvotraList();
                ProcessAssetList();
            }
        }

        /// <summary>
        /// The toolbar delete acts on the device when the device-list tab is selected and on the
        /// asset item otherwise. Unlike the menu handlers, it passes true to ProcessPelvotraList.
        /// </summary>
        private void h_btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (tbPelvotraList.IsSelected)
            {               
                if (MessageBox.Show(this, this.FindResource("QuestionDeleteDevice").ToString(),
            this.FindResource("Delete").ToString(),
            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
            == MessageBoxResult.Yes)
                {
                    DeleteDevice(devSelected);
                    ProcessPelvotraList(true);
                    ProcessAssetList();
                }
            }
            else
            {               
                if (MessageBox.Show(this, this.FindResource("QuestionDeleteAsset").ToString(),
            this.FindResource("Delete").ToString(),
            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
            == MessageBoxResult.Yes)
                {
                    DeleteAsset(selectedTreeItem);
                    ProcessPelvotraList(true);
                    ProcessAssetList();
                }
            }
        }

        #endregion

        #region Fuel

        /// <summary>
        /// Loads fuel records for the asset behind the current selection and date range, then
        /// refreshes paging, list, summary and, if present, the chart. Only assets of Type 0 are
        /// queried; any other type, or a selected device with no asset, returns without changing
        /// the display.
        /// </summary>
        private void GetFuelRecords()
        {
            try
            {
                // Stays 0 when nothing is selected on the active tab, and the query is then made
                // with asset ID 0.
                int nAssetIDToGet = 0;

                EndpointAddress coreServiceAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress businessServiceAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding basicHttpbinding = new BasicHttpBinding();
                basicHttpbinding.MessageEncoding = WSMessageEncoding.Mtom;
                basicHttpbinding.UseDefaultWebProxy = true;
                basicHttpbinding.TextEncoding = System.Text.Encoding.UTF8;
                basicHttpbinding.MaxBufferSize = 655360;
                basicHttpbinding.MaxReceivedMessageSize = 655360;
                BasicHttpBinding httpBindingBusiness = new BasicHttpBinding();
                httpBindingBusiness.MessageEncoding = WSMessageEncoding.Mtom;
                httpBindingBusiness.UseDefaultWebProxy = true;
                httpBindingBusiness.TextEncoding = System.Text.Encoding.UTF8;
                httpBindingBusiness.MaxBufferSize = 655360;
                httpBindingBusiness.MaxReceivedMessageSize = 655360;
                MelraVex.FuelRecordServiceClient _fuelclient = new FuelRecordServiceClient(httpBindingBusiness, businessServiceAddress);

                if (bIsTabPelvotraSelected)
                {
                    if (devSelected != null)
                    {
                        if (devSelected.AssetCoreAssigned == null)
                            return;

                        if (devSelected.AssetCoreAssigned.Type == 0)
                        {
                            nAssetIDToGet = devSelected.AssetCoreAssigned.ID;
                        }
                        else
                            return;
                    }
                }
                else
                {
                    if (selectedTreeItem != null)
                    {
                        if (selectedTreeItem.AssetCore.Type == 0)
                        {
                            nAssetIDToGet = selectedTreeItem.AssetCore.ID;
                        }
                        else
                            return;
                    }
                }

                try
                {
                    // A failed fetch is logged and replaced by an empty array, so the display
                    // steps below still run and show no records.
                    arrFuelRecords = _fuelclient.GetFuelRecord(nAssetIDToGet, dtStartFuelFilter, dtEndFuelFilter);
                }
                catch (Exception ex)
                {
                    objMainLogging.Error("An error occurred at MainWindow.h_btnDeleteFuel_Click while getting fuel record: " + ex.Message + " " + ex.StackTrace);
                    arrFuelRecords = new FuelRecord[0];
                }

                DisplayFuelPaging();
                SetBindingFuelList();
                GetFuelRecordSummaryData();

                // The chart is rebound only if a chart display object exists.
                if (objCurrentFuelValueChartDisplay != null)
                    BindChartFuel();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.h_btnDeleteFuel_Click. " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Counts fuel pages of 100 records and resets the current page box to 1. For 250 records,
        /// 250/100 is 2 and the remainder 50 adds one, giving 3. For 40 records it is 1, and with
        /// no records it is 0.
        /// </summary>
        private void DisplayFuelPaging()
        {
            int nPageMax = 0;

            if (arrFuelRecords != null && arrFuelRecords.Count() > 0)
            {
                txtFuelCurrentPage.Text = "1";
                if (arrFuelRecords.Count() / 100 > 0)
                {
                    nPageMax = arrFuelRecords.Count() / 100;
                    if (arrFuelRecords.Count() % 100 > 0)
                        nPageMax++;
                }
                else
                {
                    nPageMax = 1;
                }
            }

            txtFuelMaxPage.Text = nPageMax.ToString();
        }

        private void SetBindingFuelList()
        {
            if (arrFuelRecords == null)
                return;

            Binding binding = new Binding();
            // Skips nCurrentFuelPage records, then takes nFuelRecordDisplayPerPage. The binding
            // has no path, so ItemsSource binds to that DataContext slice itself.
            lvFuelList.DataContext = arrFuelRecords.Skip(nCurrentFuelPage).Take(nFuelRecordDisplayPerPage);
            lvFuelList.SetBinding(ListView.ItemsSourceProperty, binding);
        }

        /// <summary>
        /// The start filter becomes midnight of the chosen day and the end filter 23:59:00 of its
        /// day. Clearing a picker changes neither filter.
        /// </summary>
        private void h_DateTimeFuel_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == dtFuelStartSummaryData && dtFuelStartSummaryData.SelectedDate.HasValue)
            {
                dtStartFuelFilter = new DateTime(dtFuelStartSummaryData.SelectedDate.Value.Year, dtFuelStartSummaryData.SelectedDate.Value.Month, dtFuelStartSummaryData.SelectedDate.Value.Day, 0, 0, 0);
            }
            else if (sender == dtFuelEndSummaryData && dtFuelEndSummaryData.SelectedDate.HasValue)
            {
                dtEndFuelFilter = new DateTime(dtFuelEndSummaryData.SelectedDate.Value.Year, dtFuelEndSummaryData.SelectedDate.Value.Month, dtFuelEndSummaryData.SelectedDate.Value.Day, 23, 59, 0);
            }
        }
        #endregion
        #endregion
    }
}
