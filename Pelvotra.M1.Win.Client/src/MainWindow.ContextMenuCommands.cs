/*
 * Handles the main window's context-menu commands for the device list, the vehicle (asset) tree
 * and the main reports list, and runs the live-tracking background worker. Most handlers act on
 * selection state held in shared fields (devSelected, selectedTreeItem, assGroupSelected,
 * devGroupSelected). They open a modal dialog, and only if the user accepts it do they call window
 * helpers such as SendCommand, ClearAssetDeviceAlerts, UpdateDevice or RemoveLocationAlert, then
 * refresh the affected lists. The single-vehicle send-command handler also compares the tree's
 * quick-command button states with the states stored for the device, sends the matching ON/OFF
 * commands and saves the new states through a SystemServiceClient proxy. DoWork chooses which
 * checked items to show, and RunWorkerCompleted updates the refresh label and the map view through
 * the Dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;
using NLog;
using GMap.NET.MapProviders;
using System.ServiceModel;
using Pelvotra.M1.Communication;
using System.Linq;
using System.ServiceModel.Channels;
using Pelvotra.M1.Business;
using System.Windows.Input;
using System.Windows.Threading;
namespace Pelvotra.M1.Win.Client
{   
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region MainWindowInit-Unload

       

        /// <summary>
        /// Acts only while the Pelvotra tab is selected. When the dialog is accepted with a device
        /// selected, only the IMEI is copied back, and the matching entry in devAssignedDisplayList
        /// (matched by DeviceCore.ID) is given the selected device's DeviceCore.
        /// </summary>
        void h_tmPelvotraList_VersionInfoClick(object sender, RoutedEventArgs e)
        {
            if (bIsTabPelvotraSelected)
            {
                DeviceVersion cDev = new DeviceVersion();
                cDev.Owner = this;
                // With no selection the dialog still opens with no DeviceRecord, and the
                // devSelected check at 66 skips the write-back.
                if (devSelected != null)
                    cDev.DeviceRecord = devSelected.DeviceCore;
                if (cDev.ShowDialog().Value && devSelected != null)
                {
                    devSelected.DeviceCore.IMEI = cDev.DeviceRecord.IMEI;
                    // devAssignedDisplayList can hold its own DeviceDisplay for the same device,
                    // so it is updated as well to keep that list in step with the selected item.
                    DeviceDisplay d1 = devAssignedDisplayList.Where(d => d.DeviceCore.ID == devSelected.DeviceCore.ID).FirstOrDefault();
                    if (d1 != null)
                        d1.DeviceCore = devSelected.DeviceCore;
                }
                    
            }
        }

        /// <summary>
        /// Moves the selected location report to an asset chosen in AssetList, then reloads the
        /// report displays through InitDisplayRecorts so the moved report shows its new owner.
        /// </summary>
        void h_lbMainReports_MoveAlertClick(object sender, RoutedEventArgs e)
        {
            AssetList asList = new AssetList();
            // Mode is an int property, so the OpenMode value is cast; Select mode makes the dialog
            // return the chosen asset in AssetRecord.
            asList.Mode = (int)AssetList.OpenMode.Select;
            asList.Owner = this;
            if (asList.ShowDialog().Value)
            {
                Asset asset = asList.AssetRecord;
                MoveLocationReportToAsset(((LocationReportDisplay)lbMainReports.SelectedItem).LocationReportCore,
                    asset.ID);
                InitDisplayRecorts();
            }
        }
        /// <summary>
        /// Opens the alert history for the device behind the selected vehicle tree item; nothing is
        /// refreshed afterward.
        /// </summary>
        void h_tmVehicleList_AlertsClick(object sender, RoutedEventArgs e)
        {
            if (selectedTreeItem != null)
            {

                DeviceAlerts alerts = new DeviceAlerts();
                alerts.Owner = this;
                alerts.DeviceCore = selectedTreeItem.DeviceCore;
                alerts.ShowDialog();
            }
        }
        /// <summary>
        /// Clears the alerts of the device behind the selected tree item. Once assAlerteds is
        /// empty, selection moves to the vehicle list tab.
        /// </summary>
        void h_tmVehicleList_ClearAlertsClick(object sender, RoutedEventArgs e)
        {
            if (selectedTreeItem != null)
            {
                ClearAssetDeviceAlerts(selectedTreeItem.DeviceCore.ID, false);
                if (assAlerteds.Count <= 0)
                {
                    tbVehicleList.IsSelected = true;
                }
            }
        }
        /// <summary>
        /// Opens the device settings window for the selected tree item's device. Both the Pelvotra
        /// and asset lists are rebuilt only if the dialog is accepted.
        /// </summary>
        void h_tmVehicleList_ControlCenterClick(object sender, RoutedEventArgs e)
        {
            if (selectedTreeItem != null)
            {
                // getDeviceSettingsWindow returns the window through the IDeviceSettings
                // interface, so Owner, DeviceToUpdate and ShowDialog are used through that
                // interface.
                IDeviceSettings dvSettings = getDeviceSettingsWindow();
                dvSettings.Owner = this;
                dvSettings.DeviceToUpdate = selectedTreeItem.DeviceCore;
                if (dvSettings.ShowDialog().Value)
                {
                    ProcessPelvotraList();
                    ProcessAssetList();
                }
            }
        }
        /// <summary>
        /// Sends the same message to every business object in the selected asset group, one call
        /// each; SendCommand's return values are ignored, so one failure does not stop the rest.
        /// </summary>
        void h_tmVehicleList_GroupSendCommandClick(object sender, SendCommandEventArgs e)
        {
            if (assGroupSelected != null)
            {
                foreach (BusinessDisplayObject bsssDisp in assGroupSelected.BusinessObjectsDisplays)
                {
                    SendCommand(bsssDisp, e.Message);
                }
            }
        }
        /// <summary>
        /// Runs in three stages: send the typed message, adjust CommMedium, then sync the
        /// quick-command buttons. An empty message skips only the first stage. A false result from
        /// SendCommand returns at once, so the later stages never run after a failed send. The
        /// callback resets whichever tree raised the event.
        /// </summary>
        void h_tmVehicleList_SendCommandClick(object sender, SendCommandEventArgs e)
        {
            if (selectedTreeItem != null)
            {
                if (e.Message.Length > 0)
                {
                    if (!SendCommand(selectedTreeItem, e.Message, () =>
                    {
                        if (sender is TMTreeVehicles)
                            tmAssetList_reset((TMTreeVehicles)sender);
                        else if (sender is TMTreeAlertedAsset)
                            tvAlertedAsset_reset();
                    }))
                        return;
                }
                // A CommMedium of 2 is changed to 3 and saved with UpdateDevice; any other value
                // is left as it is.
                if (selectedTreeItem.CommMedium == 2)
                {
                    selectedTreeItem.CommMedium = 3;
                    UpdateDevice(selectedTreeItem.DeviceCore);
                }
                // Only TMTreeVehicles and TMTreeAlertedAsset report HasChanges. A sender of any
                // other type, or one with no pending changes, skips the quick-button sync and
                // opens no proxy.
                bool bChanges = sender is TMTreeVehicles && ((TMTreeVehicles)sender).HasChanges;
                bool bChangesAA = sender is TMTreeAlertedAsset && ((TMTreeAlertedAsset)sender).HasChanges;
                if (bChanges || bChangesAA)
                {
                    // The binding uses MTOM with UTF-8 text, and both size limits are set to
                    // int.MaxValue (2147483647). The proxy is closed in the finally block even if
                    // a call below throws.
                    EndpointAddress eAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                    BasicHttpBinding bHttpBinding = new BasicHttpBinding();
                    bHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
                    bHttpBinding.UseDefaultWebProxy = true;
                    bHttpBinding.TextEncoding = Encoding.UTF8;
                    bHttpBinding.MaxBufferSize = int.MaxValue;
                    bHttpBinding.MaxReceivedMessageSize = 2147483647;
                    SystemServiceClient proxy = new Pelvotra.M1.Win.Client.MiveRio.SystemServiceClient(bHttpBinding, eAddress);
                    try
                    {

                    // Each quick-command slot 1 to 4 is the global setting whose AppSettingsValue
                    // equals the slot number. Slot 4 is optional: its lookup and every later use
                    // are guarded by settCmd4 != null.
                    GlobalSetting settCmd1 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 1).FirstOrDefault();
                    GlobalSetting settCmd2 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 2).FirstOrDefault();
                    GlobalSetting settCmd3 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 3).FirstOrDefault();
                    GlobalSetting settCmd4 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 4).FirstOrDefault();
                    // cmdStateN is the state stored for this device and slot, or null if no state
                    // was ever saved for it.
                    RL_Device_GlobalSetting cmdState1 = selectedTreeItem.QuickButtonSettings.Where(dx => dx.SettingsID == settCmd1.ID).FirstOrDefault();
                    RL_Device_GlobalSetting cmdState2 = selectedTreeItem.QuickButtonSettings.Where(dx => dx.SettingsID == settCmd2.ID).FirstOrDefault();
                    RL_Device_GlobalSetting cmdState3 = selectedTreeItem.QuickButtonSettings.Where(dx => dx.SettingsID == settCmd3.ID).FirstOrDefault();
                    RL_Device_GlobalSetting cmdState4 = null;
                    if (settCmd4 != null)
                        cmdState4 = selectedTreeItem.QuickButtonSettings.Where(dx => dx.SettingsID == settCmd4.ID).FirstOrDefault();
                    List<string> lstDeviceAssoc = new List<string>();
                    if (sender is TMTreeVehicles)
                    {
                        TMTreeVehicles trVeh = (TMTreeVehicles)sender;
                        // A command is queued only when the tree state differs from the stored
                        // one. With no stored record it is queued only when the new state is 1.
                        // Example: nothing stored and state 0 queues nothing; stored "1" and state
                        // 0 queues AssocaiteOFFCommand; stored "0" and state 1 queues
                        // AssociateONCommand.
                        if (cmdState1 == null || cmdState1.State != trVeh.Command1State.ToString())
                            if (cmdState1 != null || trVeh.Command1State.ToString() == "1")
                                lstDeviceAssoc.Add(trVeh.Command1State == 1 ? settCmd1.AssociateONCommand : settCmd1.AssocaiteOFFCommand);
                        if (cmdState2 == null || cmdState2.State != trVeh.Command2State.ToString())
                            if (cmdState2 != null || trVeh.Command2State.ToString() == "1")
                                lstDeviceAssoc.Add(trVeh.Command2State == 1 ? settCmd2.AssociateONCommand : settCmd2.AssocaiteOFFCommand);
                        if (cmdState3 == null || cmdState3.State != trVeh.Command3State.ToString())
                            if (cmdState3 != null || trVeh.Command3State.ToString() == "1")
                                lstDeviceAssoc.Add(trVeh.Command3State == 1 ? settCmd3.AssociateONCommand : settCmd3.AssocaiteOFFCommand);
                        if (settCmd4 != null && (cmdState4 == null || cmdState4.State != trVeh.Command4State.ToString()))
                            if (cmdState4 != null || trVeh.Command4State.ToString() == "1")
                                lstDeviceAssoc.Add(trVeh.Command4State == 1 ? settCmd4.AssociateONCommand : settCmd4.AssocaiteOFFCommand);
                        // Queued commands go out in slot order through the string overload of
                        // SendCommand. A failure resets the vehicle tree but does not stop the
                        // remaining sends or the saves below.
                        foreach (string strCmd in lstDeviceAssoc)
                            SendCommand(strCmd, false, () =>
                            {
                                tmAssetList_reset((TMTreeVehicles)sender);
                            });

                        // All slots are saved with the current local time, changed or not, so the
                        // next comparison at 185 sees these states. ResetHasChanges runs last, so
                        // a later click with no edits skips this block.
                        proxy.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, settCmd1.ID, trVeh.Command1State.ToString(), DateTime.Now);
                        proxy.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, settCmd2.ID, trVeh.Command2State.ToString(), DateTime.Now);
                        proxy.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, settCmd3.ID, trVeh.Command3State.ToString(), DateTime.Now);
                        if (settCmd4 != null)
                            proxy.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, settCmd4.ID, trVeh.Command4State.ToString(), DateTime.Now);
                        ProcessAssetList();
                        trVeh.ResetHasChanges();
                    }
                    else if (sender is TMTreeAlertedAsset)
                    {
                        // Same comparison and save as the vehicle-tree branch, but the values come
                        // from the alerted-asset tree, and failed sends reset it through
                        // tvAlertedAsset_reset.
                        TMTreeAlertedAsset aaTreeVeh = (TMTreeAlertedAsset)sender;
                        if (cmdState1 == null || cmdState1.State != aaTreeVeh.Command1State.ToString())
                            if (cmdState1 != null || aaTreeVeh.Command1State.ToString() == "1")
                                lstDeviceAssoc.Add(aaTreeVeh.Command1State == 1 ? settCmd1.AssociateONCommand : settCmd1.AssocaiteOFFCommand);
                        if (cmdState2 == null || cmdState2.State != aaTreeVeh.Command2State.ToString())
                            if (cmdState2 != null || aaTreeVeh.Command2State.ToString() == "1")
                                lstDeviceAssoc.Add(aaTreeVeh.Command2State == 1 ? settCmd2.AssociateONCommand : settCmd2.AssocaiteOFFCommand);
                        if (cmdState3 == null || cmdState3.State != aaTreeVeh.Command3State.ToString())
                            if (cmdState3 != null || aaTreeVeh.Command3State.ToString() == "1")
                                lstDeviceAssoc.Add(aaTreeVeh.Command3State == 1 ? settCmd3.AssociateONCommand : settCmd3.AssocaiteOFFCommand);
                        if (settCmd4 != null && (cmdState4 == null || cmdState4.State != aaTreeVeh.Command4State.ToString()))
                            if (cmdState4 != null || aaTreeVeh.Command4State.ToString() == "1")
                                lstDeviceAssoc.Add(aaTreeVeh.Command4State == 1 ? settCmd4.AssociateONCommand : settCmd4.AssocaiteOFFCommand);
                        foreach (string strCmd in lstDeviceAssoc)
                            SendCommand(strCmd, false, () =>
                            {
                                tvAlertedAsset_reset();
                            });

                        proxy.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, settCmd1.ID, aaTreeVeh.Command1State.ToString(), DateTime.Now);
                        proxy.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, settCmd2.ID, aaTreeVeh.Command2State.ToString(), DateTime.Now);
                        proxy.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, settCmd3.ID, aaTreeVeh.Command3State.ToString(), DateTime.Now);
                        if (settCmd4 != null)
                            proxy.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, settCmd4.ID, aaTreeVeh.Command4State.ToString(), DateTime.Now);
                        ProcessAssetList();
                        aaTreeVeh.ResetHasChanges();
                    }
                    }
                    finally
                    {
                        // Runs whether the sends and saves succeed or throw, so the proxy is
                        // released on every path through the try block.
                        Utilities.CloseClients(proxy);
                    }

                }
            }
        }
        /// <summary>
        /// Sends "Find" to every business object in the selected asset group, one call each.
        /// </summary>
        void h_tmVehicleList_GroupFindClick(object sender, RoutedEventArgs e)
        {
            if (assGroupSelected != null)
            {
                foreach (BusinessDisplayObject bsssDisp in assGroupSelected.BusinessObjectsDisplays)
                {
                    SendCommand(bsssDisp, "Find");
                }
            }
        }
        /// <summary>
        /// Only checks that a tree item is selected; the two-argument overload called here takes no
        /// target of its own.
        /// </summary>
        void h_tmVehicleList_FindClick(object sender, RoutedEventArgs e)
        {
            if (selectedTreeItem != null)
                SendCommand("Find", false);
        }

        /// <summary>
        /// Sends each device in the selected group through its channel. CommMedium IMAPT or Both
        /// goes through SendCommand. Any other device goes through SendToGprs, using the last 8
        /// characters of its IMEI, but only when the IMEI is longer than 8 characters. Devices
        /// outside both cases are skipped without notice.
        /// </summary>
        void h_tmPelvotraList_GroupSendCommandClick(object sender, SendCommandEventArgs e)
        {
            if (devGroupSelected != null)
            {
                if (devGroupSelected.Devices != null)
                {
                    ArrayList alDevices = new ArrayList();
                    foreach (DeviceDisplay dDisp in devGroupSelected.Devices)
                    {
                        if (dDisp.CommMedium == (int)CommMedium.IMAPT
                            || dDisp.CommMedium == (int)CommMedium.Both)
                            SendCommand(dDisp, e.Message);
                        else if (dDisp.IMEI.Length > 8)
                        {
                            // The first SendToGprs argument is true only when DeviceType equals
                            // Co2Device. A device with no DeviceType is not sent to; its name is
                            // collected for the warning below.
                            if (dDisp.DeviceCore.DeviceType != null)
                                SendToGprs(dDisp.DeviceCore.DeviceType.HasValue && dDisp.DeviceCore.DeviceType == (int)DeviceTypeEnum.Co2Device, 
                                    dDisp.IMEI.Substring(dDisp.IMEI.Length - 8), e.Message);
                            else
                                alDevices.Add(dDisp.DeviceCore.Name);
                        }
                    }
                    
                    if (alDevices.Count > 0)
                    {
                        // Names are joined with a trailing comma, e.g. "A,B,". One warning covers
                        // all the devices that were skipped.
                        string strDevices = string.Empty;
                        foreach (string strDev in alDevices)
                            strDevices += strDev + ",";
                        MessageBox.Show("Cannot send to some devices. Please set a device type for: "
                            + strDevices, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    
                }
            }
        }
        /// <summary>
        /// Same routing, device-type check and warning as the group send handler, with "Find" as
        /// the fixed message.
        /// </summary>
        void h_tmPelvotraList_GroupFindClick(object sender, RoutedEventArgs e)
        {
            if (devGroupSelected != null)
            {
                if (devGroupSelected.Devices != null)
                {
                    ArrayList alDevices = new ArrayList();
                    foreach (DeviceDisplay dDisp in devGroupSelected.Devices)
                    {
                        if (dDisp.CommMedium == (int)CommMedium.IMAPT
                            || dDisp.CommMedium == (int)CommMedium.Both)
                            SendCommand(dDisp, "Find");
                        else if (dDisp.IMEI.Length > 8)
                        {
                            if (dDisp.DeviceCore.DeviceType != null)
                                SendToGprs(dDisp.DeviceCore.DeviceType.HasValue && dDisp.DeviceCore.DeviceType == (int)DeviceTypeEnum.Co2Device, dDisp.IMEI.Substring(dDisp.IMEI.Length - 8), "Find");
                            else
                                alDevices.Add(dDisp.DeviceCore.Name);
                        }
                    }
                    if (alDevices.Count > 0)
                    {
                        string strDevices = string.Empty;
                        foreach (string strDev in alDevices)
                            strDevices += strDev + ",";
                        MessageBox.Show("Cannot send to some devices. Please set a device type for: "
                            + strDevices, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }
        /// <summary>
        /// After the alert info dialog is accepted, the alert is removed through
        /// RemoveLocationAlert. AlertFlag is cleared on the report, and IsAnAlert is cleared on the
        /// matching entry in lrpDisplayReports.
        /// </summary>
        void h_lbMainReports_RemoveAlertClick(object sender, RoutedEventArgs e)
        {
            if (lbMainReports.SelectedValue != null)
            {
                LocationReportDisplay lrpdisp = null;
                lrpdisp = (LocationReportDisplay)lbMainReports.SelectedValue;
                LocationReportOtherInfo infoLoc = new LocationReportOtherInfo();
                infoLoc.LocationReportToUpdate = lrpdisp;
                if (infoLoc.ShowDialog().Value)
                {
                    RemoveLocationAlert(lrpdisp.LocationReportCore);
                    lrpdisp.LocationReportCore.AlertFlag = false;
                    LocationReportDisplay loc = lrpDisplayReports.Where(l => l.LocationReportCore.ID == lrpdisp.ID).FirstOrDefault();
                    if (loc != null)
                    {
                        // IsAnAlert is only reset when the selected display has a value there; a
                        // null leaves the list entry unchanged.
                        if (lrpdisp.IsAnAlert != null)
                            loc.IsAnAlert = false;
                    }
                }
            }
            // Runs even when nothing was selected or the dialog was cancelled, so the device list
            // tab is selected whenever devAlerteds is empty.
            if (devAlerteds.Count <= 0)
                tbPelvotraList.IsSelected = true;
        }
        /// <summary>
        /// Acts only while the device list or alerts tab is selected. The dialog receives a
        /// one-element ID list. On accept, the alerts are cleared, HasAlerts is reset and the
        /// device is removed from devAlerteds.
        /// </summary>
        void h_tmPelvotraList_ClearAlertsClick(object sender, RoutedEventArgs e)
        {
            if (tbPelvotraList.IsSelected || tbAlerts.IsSelected)
            {
                if (devSelected != null)
                {
                    List<int> ids = new List<int>();
                    ids.Add(devSelected.ID);
                    LocationReportOtherInfo infoLoc = new LocationReportOtherInfo();
                    infoLoc.AlertedDevicesIDs = ids;
                    if (infoLoc.ShowDialog().Value)
                    {
                        ClearAssetDeviceAlerts(devSelected.DeviceCore.ID, false);
                        // The entry in devAlerteds is matched by DeviceCore.ID rather than by
                        // reference, so another DeviceDisplay for the same device is still found
                        // and removed.
                        DeviceDisplay dlr = devAlerteds.Where(d => devSelected.DeviceCore.ID == d.DeviceCore.ID).FirstOrDefault();
                        devSelected.HasAlerts = false;
                        if (dlr != null)
                            devAlerteds.Remove(dlr);
                        if (devAlerteds.Count <= 0)
                            tbPelvotraList.IsSelected = true;
                    }
                }
            }
        }
        /// <summary>
        /// Opens the alert history for the selected device; devSelected being null makes this a
        /// no-op.
        /// </summary>
        void h_tmPelvotraList_AlertsClick(object sender, RoutedEventArgs e)
        {
            if (devSelected != null)
            {
                DeviceAlerts alerts = new DeviceAlerts();
                alerts.Owner = this;
                alerts.DeviceCore = devSelected.DeviceCore;
                alerts.ShowDialog();
            }
        }
        #endregion
        #region LiveTracker
        /// <summary>
        /// Wrapped as parameterless or single-argument methods so RunWorkerCompleted can pass them
        /// to Dispatcher.Invoke as Action delegates.
        /// </summary>
        void ZoomAndCenterMarkers()
        {            
            MainMap_LiveTrack.ZoomAndCenterMarkers(null);
        }
        void SetPositionMap(PointLatLng ptCenter)
        {
            MainMap_LiveTrack.Position = ptCenter;
        }
        /// <summary>
        /// Always refreshes the last-refresh label. Only when bAutoPanAnzoom is set does it also
        /// zoom to all markers (bAutoZoom), center on the selected asset (bCenterSelectedDevice),
        /// or both. Each UI change goes through Dispatcher.Invoke.
        /// </summary>
        void h_bwLiveTracking_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(DisplayLastRefresh), null);
            if (bAutoPanAnzoom)
            {
                if (bAutoZoom)
                    this.Dispatcher.Invoke(new Action(ZoomAndCenterMarkers), null);
                if (bCenterSelectedDevice && selectedTreeItem != null)
                {
                    // Only CustomMarker shapes carry DeviceIdOwner. It is compared with the
                    // selected item's AssetCore.ID, and the first match centers the map; the break
                    // ends the search there.
                    var markerAsset = MainMap_LiveTrack.Markers.Where(dm => dm.Shape.GetType() == typeof(CustomMarker));
                    foreach (GMapMarker marker in markerAsset)
                    {
                        if (marker.Shape.GetType() == typeof(CustomMarker) && ((CustomMarker)(marker.Shape)).DeviceIdOwner == selectedTreeItem.AssetCore.ID)
                        {
                            PointLatLng ptCenter = marker.Position;
                            this.Dispatcher.Invoke(new Action<PointLatLng>(SetPositionMap), ptCenter);
                            break;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// The label shows the "LastRefresh" resource, a space, and the current local time in the
        /// current culture's format. FindResource throws if the key cannot be found.
        /// </summary>
        void DisplayLastRefresh()
        {
            lblLastRefresh.Content = this.FindResource("LastRefresh") + " " + DateTime.Now.ToString();
        }

        /// <summary>
        /// Runs on the worker thread. It shows the checked assigned devices when the Pelvotra tab
        /// is selected and the checked assets otherwise. fLiveTracking.RefreshDeviceActivity runs
        /// synchronously on the window's dispatcher thread.
        /// </summary>
        void h_bwLiveTracking_DoWork(object sender, DoWorkEventArgs e)
        {
            if (bIsTabPelvotraSelected)
                ShowAllCheckedItemAssignedDevice();
            else
                ShowAllCheckedItemsAsset();
            if (fLiveTracking != null)
                this.Dispatcher.Invoke(new Action(fLiveTracking.RefreshDeviceActivity), null);
        }
        #endregion

        /// <summary>
        /// Deletes the report selected in lbMainReports by its LocationReportCore.ID; nothing
        /// happens when no report is selected.
        /// </summary>
        void h_lbMainReports_DeleteReportClick(object sender, RoutedEventArgs e)
        {
            if (lbMainReports.SelectedValue != null)
            {
                LocationReportDisplay lrpdisp = null;
                lrpdisp = (LocationReportDisplay)lbMainReports.SelectedValue;
                DeleteReport(lrpdisp.LocationReportCore.ID);
            }
        }
        /// <summary>
        /// The MouseLeave handler is removed before it is added. Removing a handler that is not
        /// attached does nothing, so repeated clicks leave exactly one subscription.
        /// </summary>
        void h_lbMainReports_ViewSMSClick(object sender, RoutedEventArgs e)
        {
            
            popSMS.MouseLeave -= new System.Windows.Input.MouseEventHandler(h_popSMS_MouseLeave);
            popSMS.IsOpen = true;
            popSMS.MouseLeave += new MouseEventHandler(h_popSMS_MouseLeave);

        }
    }
}
