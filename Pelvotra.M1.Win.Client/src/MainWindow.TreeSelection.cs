/*
 * Keeps the main window's device and asset trees, map markers, report list and filters in step
 * with the current tree selection. SetPelvotraListBinding reapplies the remembered device, group
 * and checked IDs after the assigned-device tree is rebound. The selection handler writes those
 * IDs back as the user clicks. The selection handler branches on the exact runtime type of the new
 * tree item. It resets paging, enables buttons through the security token, starts loading records
 * and flags the matching map markers. A background worker loads reports by an integer argument and
 * binds them when it completes, while the filter helpers copy check boxes and date/time pickers
 * into fields for later queries.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Pelvotra.M1.Win.Client {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {

        /// <summary>
        /// Reapplies remembered UI state to the assigned-device tree after its data is set.
        /// nLastDevIdSelected reselects a device and expands its group, and nLastCheckedItems
        /// re-checks devices. With nothing remembered, one group is expanded by default. When
        /// devGroupDisplayAssigned is null the tree is left alone, but the vehicle count label is
        /// still written.
        /// </summary>
        private void SetPelvotraListBinding() {
            
            try {
                if(devGroupDisplayAssigned != null) {
                    try {
                        // The direct call is tried first; if it throws, the same call is retried
                        // through the window's Dispatcher, which runs it on the UI thread.
                        tmPelvotraList.ShowHideLoading(true);
                    } catch {
                        this.Dispatcher.Invoke(new Action<bool>(tmPelvotraList.ShowHideLoading), true);
                    }
                    // An ID of 0 means no device is remembered. A non-zero ID that matches no
                    // entry in devAssignedDisplayList leaves devSelected null and nothing
                    // selected.
                    if(nLastDevIdSelected != 0) {
                        devSelected = devAssignedDisplayList.Where(d => d.ID == nLastDevIdSelected).FirstOrDefault();
                        if(devSelected != null) {
                            devSelected.IsSelected = true;
                            // The device's group is found by matching DeviceCore.Group_ID against
                            // group IDs and expanded, so the reselected device is visible in the
                            // tree.
                            DeviceGroupDisplay devGrp = devGroupDisplayAssigned.Where(d => d.ID == devSelected.DeviceCore.Group_ID).FirstOrDefault();
                            if(devGrp != null) {
                                devGrp.IsExpanded = true;
                            }
                        }
                    }
                    // Default expansion applies only when neither a device ID nor a group ID is
                    // remembered and there are at least two groups.
                    if(nLastDevIdSelected == 0 && nLastDevGroupIdSelected == 0 && devGroupDisplayAssigned.Count() > 1) {
                        // The first group is expanded if it holds between 1 and 20 devices;
                        // otherwise the last group is. Example: first group with 35 devices and
                        // second with 4 expands the second; first with 12 and second with 4
                        // expands the first. An empty or null first group also falls to the last.
                        if(devGroupDisplayAssigned.Count() > 0 &&
                           devGroupDisplayAssigned[0] != null &&
                           devGroupDisplayAssigned[0].Devices != null &&
                           devGroupDisplayAssigned[0].Devices.Count <= 20 &&
                           devGroupDisplayAssigned[0].Devices.Count >= 1) {

                            devGroupDisplayAssigned[0].IsExpanded = true;

                        } else {
                            devGroupDisplayAssigned[devGroupDisplayAssigned.Count() - 1].IsExpanded = true;
                        }
                    }
                    // Each remembered checked ID is looked up in devAssignedDisplayList, and IDs
                    // no longer present are skipped without error.
                    if(nLastCheckedItems.Count() > 0) {
                        foreach(int nDevId in nLastCheckedItems) {
                            DeviceDisplay h_Dev = devAssignedDisplayList.Where(d => d.ID == nDevId).FirstOrDefault();
                            if(h_Dev != null) {
                                h_Dev.IsChecked = true;
                            }
                        }
                    }
                }
                // Vehicle Count
                lblVehicleCount.Text = nDeviceCount.ToString();
            } catch(Exception ex) {
                // The message and stack trace are logged before the exception is rethrown, so
                // callers still receive it.
                objMainLogging.Error("An error occurred at MainWindow.SetPelvotraListBinding. " + ex.Message + ex.StackTrace);

                throw ex;
            }
        }

        /// <summary>
        /// Handles selection changes raised by the device and asset trees. The exact runtime type
        /// of e.NewValue picks one of four branches: asset group, asset, device group or device.
        /// Because GetType is compared for equality, subclasses of these display types match no
        /// branch. Those items, like all others, still reach the centering and menu update at the
        /// end.
        /// </summary>
        private void h_tmVehicleList_SelectedDeviceAssetChanged(object sender, RoutedPropertyChangedEventArgs<Object> e) {
            bIsAutoRefresh = true;
            if (objCurrentFuelValueChartDisplay != null)
            {
                // Any fuel chart left from the previous selection is cleared before the new item
                // is handled.
                objCurrentFuelValueChartDisplay.Clear();
            }
            // The TextChanged handler is detached while the page box is reset to 0 and reattached
            // afterwards, so the reset does not run the page-change handler.
            this.txtCurrentPage.TextChanged -= new TextChangedEventHandler(this.h_txtCurrentPage_TextChanged);
            nCurrentPage = 0;
            nRecordDisplayStartRow = 0;
            this.txtCurrentPage.Text = "0";
            this.txtCurrentPage.TextChanged += new TextChangedEventHandler(this.h_txtCurrentPage_TextChanged);

            // A null NewValue returns right after the paging reset, leaving buttons, markers and
            // menus as they were.
            if(e.NewValue == null) {
                return;
			}
			
			if(e.NewValue.GetType() == typeof(AssetGroupDisplay)) {

				// Selected new group
                lrpDisplayReports = null;
                // Binding null empties the report list, and a localized prompt asking for a device
                // is shown in its place.
                lbMainReports.BindListBox(lrpDisplayReports);
                lbMainReports.ShowNoReportsFound(this.FindResource("PleaseSelectDevice").ToString());

                assGroupSelected = (AssetGroupDisplay)e.NewValue;
                devSelected = null;
                selectedTreeItem = null;
                // Edit and delete of an asset group require a positive group ID and then the
                // edit-group permission. The device/asset edit buttons stay off while any group is
                // selected.
                if(assGroupSelected.AssetGroupCore.ID > 0) {
                    this.btnEditGroup.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseEditGroup_AssetControl).ToString());
                    this.btnDeleteGroup.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseEditGroup_AssetControl).ToString());

                    this.btnEditDevAsset.IsEnabled = false;
                    this.btnDelDevAsset.IsEnabled = false;
				} else {
                    this.btnEditGroup.IsEnabled = false;
                    this.btnDeleteGroup.IsEnabled = false;

                    this.btnEditDevAsset.IsEnabled = false;
                    this.btnDelDevAsset.IsEnabled = false;
                }
                // Fuel tab, outbox, export and control center stay disabled while an asset group
                // is selected.
                this.tbFuel.IsEnabled = false;
                
                this.btnOutbox.IsEnabled = false;
                this.btnExportDeviceReport.IsEnabled = false;

                this.btnControlCenter.IsEnabled = false;

            } else if(e.NewValue.GetType() == typeof(BusinessDisplayObject)) {

                this.btnEditGroup.IsEnabled = false;
                this.btnDeleteGroup.IsEnabled = false;

                this.btnEditDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseEditDevice_AssetControl).ToString());
                this.btnDelDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseEditDevice_AssetControl).ToString());

                lbMainReports.ShowHideLoading(false);

                // selectedTreeItem is read later by EnableDisableRecordOptions and by the
                // centering code at the end of this handler.
                selectedTreeItem = (BusinessDisplayObject)e.NewValue;
                this.btnOutbox.IsEnabled = true;
                this.btnExportDeviceReport.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.ExportDeviceReports).ToString());
                

                this.btnControlCenter.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseControlCenter).ToString());
                // Record loading for the asset starts here, before the fuel and marker updates
                // below.
                StartDisplayDeviceRecords(selectedTreeItem);

                // Fuel records are fetched and the fuel tab enabled only when AssetCore.Type is 0.
                // For any other type the tab is disabled, and if it was the open tab, the reports
                // tab is selected instead so a disabled tab is not left showing.
                if(selectedTreeItem.AssetCore.Type == 0) {
                    GetFuelRecords();
                    this.tbFuel.IsEnabled = true;
                } else {
                    this.tbFuel.IsEnabled = false;
                    if(this.tbFuel.IsSelected) {
                        this.tbReports.IsSelected = true;
                    }
                }

                // This overrides the control center setting made above. Without an assigned
                // DeviceCore the button is off whatever the permission.
                if(selectedTreeItem.DeviceCore != null) {
                    btnControlCenter.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseControlCenter).ToString());
                } else {
                    btnControlCenter.IsEnabled = false;
                }

                // The sender's type decides which tree is reset; a sender of any other type resets
                // neither.
                if(sender is TMTreeVehicles) {
                    tmAssetList_reset((TMTreeVehicles)sender);
                } else if(sender is TMTreeAlertedAsset) {
                    tvAlertedAsset_reset();
                }
                // Every CustomMarker on the main map is flagged selected when its DeviceIdOwner
                // equals the asset's ID and unselected otherwise, and each gets the global
                // BlinkSelected setting.
                for(int markerIndex = 0; markerIndex < MainMap.Markers.Count; markerIndex++) {
                    if(MainMap.Markers[markerIndex].Shape.GetType() == typeof(CustomMarker)) {
                        if(((CustomMarker)MainMap.Markers[markerIndex].Shape).DeviceIdOwner != selectedTreeItem.AssetCore.ID) {
                            ((CustomMarker)MainMap.Markers[markerIndex].Shape).BlinkSelected = StaticFields.BlinkSelected;
                            ((CustomMarker)MainMap.Markers[markerIndex].Shape).IsDeviceSelected = false;
                        } else {
                            ((CustomMarker)MainMap.Markers[markerIndex].Shape).BlinkSelected = StaticFields.BlinkSelected;
                            ((CustomMarker)MainMap.Markers[markerIndex].Shape).IsDeviceSelected = true;
                        }
                    }
                }

                // With centering on, the live-track map moves to the marker owned by this asset
                // ID. The loop does not stop at a match, so with several matches the last one
                // wins.
                if(bCenterSelectedDevice) {
                    // Center map on selected device
                    for(int markerIndex = 0; markerIndex < MainMap_LiveTrack.Markers.Count; markerIndex++) {
                        if(MainMap_LiveTrack.Markers[markerIndex].Shape.GetType() == typeof(CustomMarker) && ((CustomMarker)MainMap_LiveTrack.Markers[markerIndex].Shape).DeviceIdOwner == selectedTreeItem.AssetCore.ID) {
                            MainMap_LiveTrack.Position = MainMap_LiveTrack.Markers[markerIndex].Position;
                        }
                    }
                }

                ShowAllCheckedItemsAsset();
            } else if(e.NewValue.GetType() == typeof(DeviceGroupDisplay)) {

                lrpDisplayReports = null;
                lbMainReports.BindListBox(lrpDisplayReports);
                lbMainReports.ShowNoReportsFound(this.FindResource("PleaseSelectDevice").ToString());

                // Storing the group ID in nLastDevGroupIdSelected stops SetPelvotraListBinding
                // from applying default group expansion on the next rebind.
                devGroupSelected = (DeviceGroupDisplay)e.NewValue;
                devSelected = null;
                selectedTreeItem = null;

                nLastDevGroupIdSelected = devGroupSelected.ID;
                // Editing a device group needs a positive group ID and either a user with no
                // Account_ID or a group whose Account_ID equals the user's; the edit-group
                // permission then decides. Example: user Account_ID 5 and group Account_ID 7
                // disables both buttons.
                if(devGroupSelected.Device_GroupCore.ID > 0 &&
                   (StaticFields.LoggedUser.Account_ID == null ||
                    StaticFields.LoggedUser.Account_ID != null &&
                    devGroupSelected.Device_GroupCore.Account_ID == StaticFields.LoggedUser.Account_ID)) {
                    this.btnEditGroup.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseEditGroup_AssetControl).ToString());
                    this.btnDeleteGroup.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseEditGroup_AssetControl).ToString());

                    this.btnEditDevAsset.IsEnabled = false;
                    this.btnDelDevAsset.IsEnabled = false;
                } else {
                    this.btnEditGroup.IsEnabled = false;
                    this.btnDeleteGroup.IsEnabled = false;

                    this.btnEditDevAsset.IsEnabled = false;
                    this.btnDelDevAsset.IsEnabled = false;
                }
                this.tbFuel.IsEnabled = false;
                this.btnOutbox.IsEnabled = false;
                this.btnExportDeviceReport.IsEnabled = false;

                this.btnControlCenter.IsEnabled = false;

            } else if(e.NewValue.GetType() == typeof(DeviceDisplay)) {

                this.btnEditGroup.IsEnabled = false;
                this.btnDeleteGroup.IsEnabled = false;

                this.btnEditDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseEditDevice_AssetControl).ToString());
                this.btnDelDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseEditDevice_AssetControl).ToString());

                lbMainReports.ShowHideLoading(false);

                // devSelected and nLastDevIdSelected are both set, so SetPelvotraListBinding can
                // reselect this device after the tree is rebuilt.
                devSelected = (DeviceDisplay)e.NewValue;

                nLastDevIdSelected = devSelected.ID;

                // Only the tree that raised the event is reset; other senders reset neither list.
                if(sender is TMTreePelvotra) {
                    tmPelvotraList_reset();
                } else if(sender is TMTreeAlertedPelvotra) {
                    tmPelvotraAlerted_reset();
                }

                tmPelvotraList_resetMultipleQB();

                StartDisplayDeviceRecords(devSelected);
                this.btnOutbox.IsEnabled = true;
                // The multi-device outbox button follows whether any devices are currently checked
                // in the list.
                this.btnOutboxMulti.IsEnabled = tmPelvotraList.HasCheckedItems;

                this.btnExportDeviceReport.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.ExportDeviceReports).ToString());

                this.btnControlCenter.IsEnabled = StaticFields.SecToken.HasAccess(((int)SecTokenValue.UseControlCenter).ToString());

                // For a device, the fuel tab depends on its assigned asset: it is enabled only
                // when an asset is assigned and that asset's Type is 0.
                if(devSelected.AssetCoreAssigned != null &&
                   devSelected.AssetCoreAssigned.Type == 0) {
                    GetFuelRecords();
                    this.tbFuel.IsEnabled = true;
                } else {
                    this.tbFuel.IsEnabled = false;
                    if(this.tbFuel.IsSelected) {
                        this.tbReports.IsSelected = true;
                    }
                }

                // Main-map markers are flagged selected when DeviceIdOwner equals the device's
                // DeviceCore.ID. Unlike the asset branch, markers with a null Shape are skipped,
                // and BlinkSelected is left unchanged.
                for(int markerIndex = 0; markerIndex < MainMap.Markers.Count; markerIndex++) {
                    if(MainMap.Markers[markerIndex].Shape != null &&
                       MainMap.Markers[markerIndex].Shape.GetType() == typeof(CustomMarker)) {
                        if(((CustomMarker)MainMap.Markers[markerIndex].Shape).DeviceIdOwner != devSelected.DeviceCore.ID) {
                            ((CustomMarker)MainMap.Markers[markerIndex].Shape).IsDeviceSelected = false;
                        } else {
                            ((CustomMarker)MainMap.Markers[markerIndex].Shape).IsDeviceSelected = true;
                        }
                    }
                }

                //Get previously Checked Items and show markers for them.
                ShowAllCheckedItemAssignedDevice();
            }

            //Already selected device...go to it's position (this shows current position w/o the trace)
            //Or already selected assets group, the last position
            if(bCenterSelectedDevice) {
                // On the device tab only devSelected drives centering; on any other tab
                // selectedTreeItem does. With neither set, the map is not moved.
                if(tbPelvotraList.IsSelected) {
                    if(devSelected != null && bCenterSelectedDevice) {
                        for(int markerIndex = 0; markerIndex < MainMap_LiveTrack.Markers.Count; markerIndex++) {
                            if(MainMap_LiveTrack.Markers[markerIndex].Shape != null &&
                               MainMap_LiveTrack.Markers[markerIndex].Shape.GetType() == typeof(CustomMarker) &&
                               ((CustomMarker)MainMap_LiveTrack.Markers[markerIndex].Shape).DeviceIdOwner == devSelected.DeviceCore.ID) {
                                MainMap_LiveTrack.Position = MainMap_LiveTrack.Markers[markerIndex].Position;
                            }
                        }
                    }
                } else if(selectedTreeItem != null && bCenterSelectedDevice) {
                    for(int markerIndex = 0; markerIndex < MainMap_LiveTrack.Markers.Count; markerIndex++) {
                        if(MainMap_LiveTrack.Markers[markerIndex].Shape.GetType() == typeof(CustomMarker) && ((CustomMarker)MainMap_LiveTrack.Markers[markerIndex].Shape).DeviceIdOwner == selectedTreeItem.AssetCore.ID) {
                            MainMap_LiveTrack.Position = MainMap_LiveTrack.Markers[markerIndex].Position;
                        }
                    }
                }
            }
            // Menu and button state is recomputed last from whichever list tab is open, so it can
            // override the edit/delete button settings made in the branches above.
            EnableDisableRecordOptions();
        }
        #region BackgroundWorker
        //Thread background Worker
        private void h_bwSelectedAsset_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            // Results are shown only when the work was not cancelled and the worker is idle. If
            // bShowDisconnectedOnReportsList is set, the list is emptied and a disconnected
            // message shown. Otherwise lrpDisplayReports is bound, and a null or empty list shows
            // the no-reports message.
            if(e.Cancelled == false && bwSelectedAsset.IsBusy == false) {
                if(bShowDisconnectedOnReportsList) {
                    lbMainReports.BindListBox(null);
                    lbMainReports.ShowHideLoading(true);
                    lbMainReports.ShowNoReportsFound(this.FindResource("NoReportsRetrievedDisconnected").ToString());
                } else {
                    if(lrpDisplayReports != null) {
                        lbMainReports.BindListBox(lrpDisplayReports);
                        if(lrpDisplayReports.Count() <= 0) {
                            lbMainReports.ShowNoReportsFound(this.FindResource("NoReportsFound").ToString());
                        }
                    } else {
                        lbMainReports.ShowNoReportsFound(this.FindResource("NoReportsFound").ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread: the argument's string form is parsed as an int and handed to
        /// DisplayReports. A non-numeric argument makes Int32.Parse throw, and BackgroundWorker
        /// then reports that through RunWorkerCompletedEventArgs.Error.
        /// </summary>
        private void h_bwSelectedAsset_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            if(e.Cancel == false) {
                DisplayReports(Int32.Parse(e.Argument.ToString()));
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds _selectedReportTypesFilter from scratch on each call: each checked box adds its
        /// report type codes, and some boxes add a whole family. A box whose IsChecked is null
        /// counts as unchecked. Example: with only chkSpeedAlert and chkIdleAlarm checked, the list
        /// gets the four speeding codes and the four idle-alarm codes, eight entries.
        /// </summary>
        private void SetCustomFilter()
        {
            _selectedReportTypesFilter = new List<int>();

            if (chkInfoAlert.IsChecked != null && (bool)chkInfoAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.Info);
            if (chkTripAlert.IsChecked != null && (bool)chkTripAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.Trip);
            if (chkTripStartAlert.IsChecked != null && (bool)chkTripStartAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.TripStart);
            if (chkMotionAlarmAlert.IsChecked != null && (bool)chkMotionAlarmAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.MotionAlarm);
            if (chkPowerAlert.IsChecked != null && (bool)chkPowerAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.Power);
            if (chkIgnitionAlert.IsChecked != null && (bool)chkIgnitionAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.IgnitionOn);
            if (chkIgnitionOff.IsChecked != null && (bool)chkIgnitionOff.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.IgnitionOff);
            if (chkSensorAlert.IsChecked != null && (bool)chkSensorAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.SensorAlert);
            if (chkSOSAlert.IsChecked != null && (bool)chkSOSAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.SOS);
            if (chkSOSAlert.IsChecked != null && (bool)chkSOSAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.SOS);


            if(chkSpeedAlert.IsChecked != null && (bool)chkSpeedAlert.IsChecked) {
                _selectedReportTypesFilter.Add((int)ReportType.Speeding);
                _selectedReportTypesFilter.Add((int)ReportType.Speeding120);
                _selectedReportTypesFilter.Add((int)ReportType.Speeding80);
                _selectedReportTypesFilter.Add((int)ReportType.Speeding100);
            }
            if (chkStoppedAlert.IsChecked != null && (bool)chkStoppedAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.DeviceStopped);
            if (chkMovingAlert.IsChecked != null && (bool)chkMovingAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.DeviceMoving);
            if (chkParkedAlert.IsChecked != null && (bool)chkParkedAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.DeviceParked);
            if (chkZoneAlert.IsChecked != null && (bool)chkZoneAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.ZoneViolated);
            if (chkAccel.IsChecked != null && (bool)chkAccel.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.Accel);
            if (chkDecel.IsChecked != null && (bool)chkDecel.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.Decel);
            if (chkMovingAlert.IsChecked != null && (bool)chkMovingAlert.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.DeviceMoving);

            if (chkIdleAlarm.IsChecked != null && (bool)chkIdleAlarm.IsChecked)
            {
                _selectedReportTypesFilter.Add((int)ReportType.IdleAlarm);
                _selectedReportTypesFilter.Add((int)ReportType.IdleAlarmOff);
                _selectedReportTypesFilter.Add((int)ReportType.IdleAlarmOn);
                _selectedReportTypesFilter.Add((int)ReportType.IdleAlarmStart);
            }
            if (chkTiltAlarm.IsChecked != null && (bool) chkTiltAlarm.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.TiltAlarm);
            if (chkCustomAlarmOff.IsChecked != null && (bool)chkCustomAlarmOff.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.CustomAlarmOff);
            if (chkCustomAlarmOn.IsChecked != null && (bool)chkCustomAlarmOn.IsChecked)
                _selectedReportTypesFilter.Add((int) ReportType.CustomAlarmOn);
            if (chkInputOn.IsChecked !=null && (bool)chkInputOn.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.InputOn);
            if (chkInputOff.IsChecked != null && (bool)chkInputOff.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.InputOff);

            if (chkScheduledDrivingOn.IsChecked != null && (bool)chkScheduledDrivingOn.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.ScheduleDrivingOn);
            if (chkScheduledDrivingOff.IsChecked != null && (bool)chkScheduledDrivingOff.IsChecked)
                _selectedReportTypesFilter.Add((int)ReportType.ScheduleDrivingOff);
        }

        /// <summary>
        /// Restores the check boxes from the last applied filter, dropping edits made since
        /// SetCustomFilter ran; does nothing before any filter has been applied. Each grouped box
        /// is tested by one member of its group: chkSpeedAlert by Speeding and chkIdleAlarm by
        /// IdleAlarm. SetCustomFilter always adds those together with the rest of their group.
        /// </summary>
        private void CancelCustomFilter()
        {
            if (_selectedReportTypesFilter == null) return;
            chkInfoAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.Info);
            chkTripAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.Trip);
            chkTripStartAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.TripStart);
            chkMotionAlarmAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.MotionAlarm);
            chkPowerAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.Power);
            chkIgnitionAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.IgnitionOn);
            chkIgnitionOff.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.IgnitionOff);
            chkSensorAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.SensorAlert);
            chkStoppedAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.DeviceStopped);
            chkSOSAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.SOS);
            chkSpeedAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.Speeding);
            chkMovingAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.DeviceMoving);
            chkParkedAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.DeviceParked);
            chkZoneAlert.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.ZoneViolated);
            chkAccel.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.Accel);
            chkDecel.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.Decel);
            chkIdleAlarm.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.IdleAlarm);
            chkTiltAlarm.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.TiltAlarm);
            chkCustomAlarmOff.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.CustomAlarmOff);
            chkCustomAlarmOn.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.CustomAlarmOn);
            chkInputOn.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.InputOn);
            chkInputOff.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.InputOff);
            chkScheduledDrivingOn.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.ScheduleDrivingOn);
            chkScheduledDrivingOff.IsChecked = _selectedReportTypesFilter.Contains((int)ReportType.ScheduleDrivingOff);
        }

        /// <summary>
        /// Joins each date picker's date with its time picker's hour and minute, seconds fixed at
        /// 0, into dtStartFilter and dtEndFilter. Example: a start time of 14:27 yields the chosen
        /// start day at 14:27:00. All four pickers are read through .Value with no null check, so
        /// each must hold a value.
        /// </summary>
        private void SetDateTimeFilter()
        {
            dtStartFilter = new DateTime(
                                dtFilterStartDate.SelectedDate.Value.Year,
                                dtFilterStartDate.SelectedDate.Value.Month,
                                dtFilterStartDate.SelectedDate.Value.Day,
                                tpckStart.Value.Value.Hour,
                                tpckStart.Value.Value.Minute,
                                0);

            dtEndFilter = new DateTime(dtFilterEndDate.SelectedDate.Value.Year,
                                            dtFilterEndDate.SelectedDate.Value.Month,
                                            dtFilterEndDate.SelectedDate.Value.Day,
                                            tpckEnd.Value.Value.Hour,
                                            tpckEnd.Value.Value.Minute,
                                            0);
        }
    }
}

#pragma warning restore 1591
