/*
 * Keeps the main window's find, export and outbox buttons, map markers, live-tracking window and
 * multi-selection quick buttons in step with the checked entries in the device and asset lists. It
 * also sends report double-clicks and globe-icon clicks to PlotToDetailMap. It finishes the
 * background workers that load assets and unassigned devices by applying their results to list
 * bindings through the window dispatcher. nLastCheckedItems is shared between the handlers: the
 * device handler rebuilds it from the checked devices, and the asset handler reads it while
 * rebuilding nLastCheckedAssets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Data;

using Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using System.Windows.Shapes;
using Pelvotra.M1.Security;
using GMap.NET.WindowsPresentation;
using System.Windows.Threading;
using System.ServiceModel;
using NLog;

namespace Pelvotra.M1.Win.Client
{
    public partial class MainWindow : Window
    {
        #region Events
        /// <summary>
        /// Runs whenever an entry in the assigned-device list is checked or unchecked, and rebuilds
        /// all dependent UI state from the current checked set rather than from the single entry
        /// that changed.
        /// </summary>
        void h_tmPelvotraList_ItemChecked(object sender, RoutedEventArgs e)
        {
            int nChecked = this.devAssignedDisplayList.Where(o => o.IsChecked).Count();

            tmPelvotraList.CheckedItemsCount = nChecked;
            if (tmPelvotraList.HasCheckedItems)
            {
                // HasAccess takes the privilege as the string form of its integer enum value, so a
                // button is enabled only if the user's security token grants that privilege.
                btnFindLiveTracking.IsEnabled = StaticFields.SecToken.HasAccess(((int)Privilege.LivetrackingView).ToString());                
                btnFindLiveTracking.Content = tmPelvotraList.MultipleFindString;
                btnExportCheckedDevice.IsEnabled = StaticFields.SecToken.HasAccess(((int)Privilege.DeviceExport).ToString());                
                // The multi-device outbox button follows the export permission in this handler.
                btnOutboxMulti.IsEnabled = btnExportCheckedDevice.IsEnabled;
                
                txtLivetrackingSearch.IsEnabled = true;
            }
            else
            {
                txtLivetrackingSearch.IsEnabled = false;
                btnExportCheckedDevice.IsEnabled = false;
                btnOutboxMulti.IsEnabled = false;
                // Replaces the list with a new empty one, so the Clear further down finds it
                // already empty.
                nLastCheckedItems = new List<int>();
                btnFindLiveTracking.IsEnabled = false;
                btnFindLiveTracking.Content = this.FindResource("Find").ToString();
            }

            // Starting the worker only when it is idle matters, because RunWorkerAsync on a busy
            // BackgroundWorker throws InvalidOperationException.
            if (bwLiveTracking != null && !bwLiveTracking.IsBusy)
                  bwLiveTracking.RunWorkerAsync();

           
            // manage marker visibility on map
            var checkedDevices = devAssignedDisplayList.Where(d => d.IsChecked).ToArray();
            var uncheckedDevices = devAssignedDisplayList.Where(d => d.IsChecked == false).ToArray();
            if (uncheckedDevices != null && uncheckedDevices.Count() > 0)
            {
                // For each unchecked device, only the first CustomMarker owned by that device ID
                // is removed; this pass does not look at IsAsset.
                foreach (var dvRemove in uncheckedDevices)
                {
                    var existingMarker = MainMap_LiveTrack.Markers.Where(
                        m => m.Shape != null &&
                             m.Shape.GetType() == typeof(CustomMarker) &&
                             ((CustomMarker)m.Shape).DeviceIdOwner == dvRemove.DeviceCore.ID)
                        .FirstOrDefault();

                    if (existingMarker != null)
                        MainMap_LiveTrack.Markers.Remove(existingMarker);
                }
            }
            var checkedIDs = new int[checkedDevices.Count()];
            nLastCheckedItems.Clear();
            if (checkedDevices.Count() > 0)
            {
                for (var i = 0; i < checkedDevices.Count(); i++)
                {
                    if (!nLastCheckedItems.Contains(checkedDevices[i].DeviceCore.ID))
                    {
                        nLastCheckedItems.Add(checkedDevices[i].DeviceCore.ID);
                        // When a duplicate device ID is skipped, its slot keeps the default 0, so
                        // checkedIDs can hold zeros alongside the real IDs.
                        checkedIDs[i] = checkedDevices[i].DeviceCore.ID;
                    }
                }
                // Second pass: removes every device marker whose owner is not among the checked
                // IDs, while asset markers (IsAsset) stay on the map.
                var markersRemove = MainMap_LiveTrack.Markers.Where(
                    mrk => mrk.Shape != null &&
                    mrk.Shape.GetType() == typeof(CustomMarker) &&
                    !checkedIDs.Contains(((CustomMarker)mrk.Shape).DeviceIdOwner) &&
                    !((CustomMarker)mrk.Shape).IsAsset).ToArray();

                for (var i = 0; i < markersRemove.Count(); i++)
                {
                    MainMap_LiveTrack.Markers.Remove(markersRemove[i]);
                }
            }

            // The live-tracking window is updated only while it is shown, and only by adding
            // checked entries from the assigned and unassigned lists that it does not already
            // hold; unchecking nothing here removes entries from it.
            if (fLiveTracking != null && fLiveTracking.IsVisible)
            {
                var checkedPelvotra = devAssignedDisplayList.Where(d => d.IsChecked);
                var checkedOtherDevices = devUnassignedDisplayList.Where(d => d.IsChecked);
                foreach (var dv in checkedPelvotra)
                {
                    if (!fLiveTracking.DeviceSelected.Contains(dv))
                    {
                        fLiveTracking.DeviceSelected.Add(dv);
                    }
                }
                foreach (var dv in checkedOtherDevices)
                {
                    if (!fLiveTracking.DeviceSelected.Contains(dv))
                    {
                        fLiveTracking.DeviceSelected.Add(dv);
                    }
                }
                // The window is reloaded first, and its device activity is refreshed afterwards
                // against the updated selection.
                fLiveTracking.LoadWindows();
                fLiveTracking.RefreshDeviceActivity();
            }

            // QUICK BUTTONS:
            tmPelvotraList_resetMultipleQB(checkedDevices);
        }
        /// <summary>
        /// Overload that recomputes the quick-button states from the assigned devices that are
        /// currently checked.
        /// </summary>
        private void tmPelvotraList_resetMultipleQB()
        {
            var selectedDevices = devAssignedDisplayList.Where(d => d.IsChecked).ToArray();
            tmPelvotraList_resetMultipleQB(selectedDevices);
        }
        private void tmPelvotraList_resetMultipleQB(DeviceDisplay[] devs)
        {
            try
            {
                // Both overloads reset the list's change flag before recomputing.
                tmPelvotraList.ResetHasChanges();
                //1. Get ID of quick buttons
                int nQBId1 = (from dvgs in StaticFields.QuickCommandButtonsSettings
                              where dvgs.AppSettingsValue == 1
                              select dvgs.ID).FirstOrDefault();
                // If no setting has the given AppSettingsValue, FirstOrDefault yields 0, and that
                // ID is then matched against the devices' SettingsID values.
                int nQBId2 = (from dvgs in StaticFields.QuickCommandButtonsSettings
                              where dvgs.AppSettingsValue == 2
                              select dvgs.ID).FirstOrDefault();
                int nQBId3 = (from dvgs in StaticFields.QuickCommandButtonsSettings
                              where dvgs.AppSettingsValue == 3
                              select dvgs.ID).FirstOrDefault();
                int nQBId4 = (from dvgs in StaticFields.QuickCommandButtonsSettings
                              where dvgs.AppSettingsValue == 4
                              select dvgs.ID).FirstOrDefault();
                // A state starts at 1 and any device can drop it to 0, so a button ends up 1 only
                // when every selected device has that setting with a state parsing to a non-zero
                // value.
                int nQB1Status = 1;
                int nQB2Status = 1;
                int nQB3Status = 1;
                int nQB4Status = 1;

                if (devs.Count() > 0)
                {
                    for (int i = 0; i < devs.Count(); i++)
                    {
                        DeviceDisplay db = devs[i];
                        List<RL_Device_GlobalSetting> qbsetttings1 = db.QuickButtonsSettings;
                        RL_Device_GlobalSetting newDevGSettings1 = qbsetttings1.Where(dvgbl => dvgbl.SettingsID == nQBId1 && dvgbl.SettingsID != null).FirstOrDefault();
                        List<RL_Device_GlobalSetting> qbsetttings2 = db.QuickButtonsSettings;
                        RL_Device_GlobalSetting newDevGSettings2 = qbsetttings2.Where(dvgbl => dvgbl.SettingsID == nQBId2 && dvgbl.SettingsID != null).FirstOrDefault();
                        List<RL_Device_GlobalSetting> qbsetttings3 = db.QuickButtonsSettings;
                        RL_Device_GlobalSetting newDevGSettings3 = qbsetttings3.Where(dvgbl => dvgbl.SettingsID == nQBId3 && dvgbl.SettingsID != null).FirstOrDefault();
                        List<RL_Device_GlobalSetting> qbsetttings4 = db.QuickButtonsSettings;
                        RL_Device_GlobalSetting newDevGSettings4 = qbsetttings4.Where(dvgbl => dvgbl.SettingsID == nQBId4 && dvgbl.SettingsID != null).FirstOrDefault();

                        // Example: two devices whose setting-1 states are "1" and "0" give
                        // nQB1Status 0; a device with no matching setting also gives 0. A
                        // non-numeric State makes int.Parse throw a FormatException, which the
                        // catch below does not handle.
                        if (newDevGSettings1 == null || int.Parse(newDevGSettings1.State) == 0) nQB1Status = 0;
                        if (newDevGSettings2 == null || int.Parse(newDevGSettings2.State) == 0) nQB2Status = 0;
                        if (newDevGSettings3 == null || int.Parse(newDevGSettings3.State) == 0) nQB3Status = 0;
                        if (newDevGSettings4 == null || int.Parse(newDevGSettings4.State) == 0) nQB4Status = 0;
                    }
                }
                else
                {
                    // With no devices selected, all four quick buttons are reported as off.
                    nQB1Status = 0;
                    nQB2Status = 0;
                    nQB3Status = 0;
                    nQB4Status = 0;
                }
                
                tmPelvotraList.Command1MultState = nQB1Status;
                tmPelvotraList.Command2MultState = nQB2Status;
                tmPelvotraList.Command3MultState = nQB3Status;
                tmPelvotraList.Command4MultState = nQB4Status;
            }

            catch (NullReferenceException ex)
            {
                // Only NullReferenceException is caught and logged here; any other exception
                // reaches the caller.
                objMainLogging.Error("An error occured while tmPelvotraList_resetMultipleQB: " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles checks in the asset lists, but its behaviour depends on which tab is active: on
        /// the device tab it reads only the device list's state.
        /// </summary>
        void h_tmVehicleList_ItemChecked(object sender, RoutedEventArgs e)
        {
            if (bIsTabPelvotraSelected)
            {

                if (tmPelvotraList.HasCheckedItems)
                {
                    btnFindLiveTracking.IsEnabled = StaticFields.SecToken.HasAccess(((int)Privilege.LivetrackingView).ToString());
                    btnFindLiveTracking.Content = tmPelvotraList.MultipleFindString;
       
                    btnExportCheckedDevice.IsEnabled = StaticFields.SecToken.HasAccess(((int)Privilege.DeviceExport).ToString());
                }
                else
                {
                    btnFindLiveTracking.IsEnabled = false;
                    btnFindLiveTracking.Content = this.FindResource("Find").ToString();
                    btnExportCheckedDevice.IsEnabled = false;
                }
            }
            else
            {
                // Off the device tab, the vehicle, personnel and other asset lists are combined
                // into one selection.
                if (tmVehicleList.HasCheckedItems || tmPersonnelList.HasCheckedItems || tmOthersList.HasCheckedItems)
                {
                    btnFindLiveTracking.IsEnabled = true;

                    // Example: 2 checked vehicles, 1 person and 0 others give nTotal 3 and a
                    // caption such as "Find 3 Assets", built from the "Find" and "Assets"
                    // resources.
                    int nTotal = tmVehicleList.CheckedItemsCount + tmPersonnelList.CheckedItemsCount + tmOthersList.CheckedItemsCount;
                    btnFindLiveTracking.Content = this.FindResource("Find").ToString() + " " + nTotal + " " + this.FindResource("Assets").ToString();
                    
                    // Even if a list reports checked items, a total of zero or less still disables
                    // find and export.
                    if (nTotal <= 0)
                    {
                        btnFindLiveTracking.IsEnabled = false;
                        btnExportCheckedDevice.IsEnabled = false;
                    }
                    else
                    {
                        btnFindLiveTracking.IsEnabled = StaticFields.SecToken.HasAccess(((int)Privilege.LivetrackingView).ToString());
                        btnExportCheckedDevice.IsEnabled = StaticFields.SecToken.HasAccess(((int)Privilege.DeviceExport).ToString());
                    }

           
                    // Outbox stays enabled if either the export permission or the outbox privilege
                    // allows it.
                    btnOutboxMulti.IsEnabled = btnExportCheckedDevice.IsEnabled || StaticFields.SecToken.HasAccess(((int)Privilege.Outbox).ToString());

                    var bussDisDisplayListChecked = bussDisplayList.Where(d => d.IsChecked).ToArray();
                    nLastCheckedAssets.Clear();
                    // Adds the asset ID of each checked entry whose device ID is not in
                    // nLastCheckedItems, so nLastCheckedItems must already hold the checked device
                    // IDs.
                    for (int i = 0; i < bussDisDisplayListChecked.Count(); i++)
                    {
                        if (!nLastCheckedItems.Contains(bussDisDisplayListChecked[i].DeviceCore.ID))
                            nLastCheckedAssets.Add(bussDisDisplayListChecked[i].AssetCore.ID);
                    }
                    // As in the device handler, checked asset entries are only added to the
                    // visible live-tracking window and never taken away.
                    if (fLiveTracking != null && fLiveTracking.IsVisible)
                    {
                        var checkedPelvotra = bussDisplayList.Where(d => d.IsChecked);
                        foreach (var dv in checkedPelvotra)
                        {
                            if (!fLiveTracking.BussDeviceSelected.Contains(dv))
                            {
                                fLiveTracking.BussDeviceSelected.Add(dv);
                            }
                        }
                        fLiveTracking.LoadWindows();
                        fLiveTracking.RefreshDeviceActivity();
                    }

                }
                else
                {
                    btnExportCheckedDevice.IsEnabled = false;
                    btnOutboxMulti.IsEnabled = false;

                    btnFindLiveTracking.IsEnabled = false;
                    btnFindLiveTracking.Content = this.FindResource("Find").ToString();
                }
            }


            // Runs on every path, on both tabs and whether or not anything is checked.
            ShowAllCheckedItemsAsset();
        }

        void h_tmPelvotraList_SelectedDeviceAssetChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Any failure while plotting is shown to the user with its stack trace and logged with the
        /// message only.
        /// </summary>
        void h_lbMainReports_ReportDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PlotToDetailMap();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace);
                objMainLogging.Error("An error occurred at h_lbMainReports_ReportDoubleClick. " + ex.Message);
            }
        }

        /// <summary>
        /// Same handling as the report double-click, triggered from the globe icon instead.
        /// </summary>
        void h_lbMainReports_MapGlobeIconMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PlotToDetailMap();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace);
                objMainLogging.Error("An error occurred at h_lbMainReports_MapGlobeIconMouseDown. " + ex.Message);
            }
        }

        /// <summary>
        /// get assets
        /// </summary>
        void h_bwGetAssets_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Dispatcher.Invoke waits until SetAssetListBinding has run on the window's UI thread
            // before this handler returns.
            this.Dispatcher.Invoke(new Action(
                delegate
                {
                    SetAssetListBinding();
                }), null);
        }

        /// <summary>
        /// get assets
        /// </summary>
        void h_bwGetAssets_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so FillAssets should only load data; the binding is
            // applied afterwards in the completed handler.
            FillAssets();
        }

        /// <summary>
        /// Get Unassigned Pelvotra list via background worker
        /// </summary>
        void h_bwGetUnassignedPelvotra_DoWork(object sender, DoWorkEventArgs e)
        {
            // Any non-null argument, whatever its value, selects the refresh path.
            if (e.Argument == null)
            {
                // normal idle behaviour           
                FillUnassignedPelvotra();
            }
            else
            {
                // refresh behaviour
                FillUnassignedPelvotra(true);
            }
        }

        /// <summary>
        /// Get Unassigned Pelvotra list via background worker
        /// </summary>
        void h_bwGetUnassignedPelvotra_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The list binding is applied before the device-activity worker starts, so that worker
            // runs after the new device list has been bound.
            this.Dispatcher.Invoke(new Action(
                delegate
                {

                    SetPelvotraListBinding();
                }), null);

            // The worker is started only when idle, which avoids the exception RunWorkerAsync
            // throws on a busy worker.
            if (bwGetDeviceActivity != null && !bwGetDeviceActivity.IsBusy)
                bwGetDeviceActivity.RunWorkerAsync();

            // Zoom is incremented on the UI thread, after which StartGetZoneLD runs on the thread
            // running this handler.
            this.Dispatcher.Invoke(new Action(
                delegate
                {
                    IncrementLiveTrackZoom();
                }), null);
            StartGetZoneLD();
        }

        #endregion
    }
}
