/*
 * Handles the device trees' quick command buttons and the dialogs opened from the main window.
 * There are four button slots. Each slot is the StaticFields.QuickCommandButtonsSettings entry
 * whose AppSettingsValue is 1 to 4, and each device's stored state for it is the selected tree
 * item's QuickButtonSettings row with that setting's ID. Sending a GPRS command compares the
 * trees' button states with those rows. It sends the ON or OFF command of each changed button and
 * writes all four states back through the core service. Resetting does the reverse: it copies the
 * stored rows back onto the tree. Focus loss asks whether to send or drop pending tree changes.
 * UpdateDevice pushes an edited device to the device service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.ServiceModel;
using Microsoft.Win32;
using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using NLog;
using System.Diagnostics;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Win.Client.MiveRio;
using System.Security.Cryptography.X509Certificates;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /* Method for alerted asset quick buttons */
        private void tvAlertedAsset_reset()
        {
            // Puts the alerted-asset tree's four button states back to what the selected item has
            // stored, clearing the tree's change flag first.
            try
            {
                tvAlertedAsset.ResetHasChanges();
                // A slot with no matching global setting gives ID 0 from FirstOrDefault, so no
                // device row will match it and its state falls back to 0 below.
                int nQBId1 = (from dvgs in StaticFields.QuickCommandButtonsSettings where dvgs.AppSettingsValue == 1 select dvgs.ID).FirstOrDefault();
                int nQBId2 = (from dvgs in StaticFields.QuickCommandButtonsSettings where dvgs.AppSettingsValue == 2 select dvgs.ID).FirstOrDefault();
                int nQBId3 = (from dvgs in StaticFields.QuickCommandButtonsSettings where dvgs.AppSettingsValue == 3 select dvgs.ID).FirstOrDefault();
                int nQBId4 = (from dvgs in StaticFields.QuickCommandButtonsSettings where dvgs.AppSettingsValue == 4 select dvgs.ID).FirstOrDefault();

                // The device's own row for the slot's setting, matched by SettingsID; null when
                // the device has never stored a state for that button.
                RL_Device_GlobalSetting dvgbl1 = (from dvgbl in selectedTreeItem.QuickButtonSettings where dvgbl.SettingsID == nQBId1 select dvgbl).FirstOrDefault();
                RL_Device_GlobalSetting dvgbl2 = (from dvgbl in selectedTreeItem.QuickButtonSettings where dvgbl.SettingsID == nQBId2 select dvgbl).FirstOrDefault();
                RL_Device_GlobalSetting dvgbl3 = (from dvgbl in selectedTreeItem.QuickButtonSettings where dvgbl.SettingsID == nQBId3 select dvgbl).FirstOrDefault();
                RL_Device_GlobalSetting dvgbl4 = (from dvgbl in selectedTreeItem.QuickButtonSettings where dvgbl.SettingsID == nQBId4 select dvgbl).FirstOrDefault();

                // A stored State string is parsed as the button state, e.g. "1" gives 1 and "0"
                // gives 0; a device with no stored row gets state 0.
                if (dvgbl1 != null)
                {
                    tvAlertedAsset.Command1State = int.Parse(dvgbl1.State);
                }
                else
                {
                    tvAlertedAsset.Command1State = 0;
                }

                if (dvgbl2 != null)
                {
                    tvAlertedAsset.Command2State = int.Parse(dvgbl2.State);
                }
                else
                {
                    tvAlertedAsset.Command2State = 0;
                }

                if (dvgbl3 != null)
                {
                    tvAlertedAsset.Command3State = int.Parse(dvgbl3.State);
                }
                else
                {
                    tvAlertedAsset.Command3State = 0;
                }

                if (dvgbl4 != null)
                {
                    tvAlertedAsset.Command4State = int.Parse(dvgbl4.State);
                }
                else
                {
                    tvAlertedAsset.Command4State = 0;
                }
            }
            catch (NullReferenceException nullref)
            {
                // A NullReferenceException, such as when no tree item is selected, is logged;
                // buttons already set before it keep their new states.
                objMainLogging.Error("An error occured on tmAlertedAsset_reset: " + nullref.Message + nullref.StackTrace);
            }
        }

        /* Event handler on LostFocus. Detect if there are any changes made by user */
        private void h_tmVehicleList_LostFocus(object sender, RoutedEventArgs e)
        {
            // All three lists' change flags are read before any send or reset, so each list is
            // handled by the state it had when focus left.
            bool bVehicleHasChanges = tmVehicleList.HasChanges;
            bool bPersonnelHasChanges = tmPersonnelList.HasChanges;
            bool bOthersHasChanges = tmOthersList.HasChanges;

            if(bVehicleHasChanges ||
                bPersonnelHasChanges ||
                bOthersHasChanges)
            {
                // The flag is set before the message box is shown, so a nested call of this
                // handler while the box is open finds it true and does not prompt again.
                if (!bAlreadyDetectedChanges)
                {
                    bAlreadyDetectedChanges = true;
                    // Yes sends each changed list's pending states through that list's own Send
                    // button handler. No restores all three lists from stored states, whether or
                    // not each one had changes.
                    if (MessageBox.Show((string)this.FindResource("MadeChangesInDevice"),
                       (string)this.FindResource("Warning"),
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                        == MessageBoxResult.Yes)
                    {
                        if (bVehicleHasChanges)
                        {
                            tmVehicleList.trigger_btnSend_Click(this, null);
                        }
                        if (bPersonnelHasChanges)
                        {
                            tmPersonnelList.trigger_btnSend_Click(this, null);
                        }
                        if (bOthersHasChanges)
                        {
                            tmOthersList.trigger_btnSend_Click(this, null);
                        }
                    }
                    else
                    {
                        //Reset tmList
                        tmVehicleList_reset();
                        //Reset tmPelvotra
                        tmAssetList_reset(tmPersonnelList);
                        tmAssetList_reset(tmOthersList);
                    }
                }
            }
            // The flag is cleared on every exit, so the next focus loss with pending changes
            // prompts again.
            bAlreadyDetectedChanges = false;
        }

        /* Event handler on lbMainReports_ContextMenu _SetAdditionalInfoClick */
        void h_lbMainReports_SetAdditionalInfoClick(object sender, RoutedEventArgs e)
        {
            // Needs a selected report; the report is handed to the dialog, and only a true dialog
            // result leads to a refresh.
            if (lbMainReports.SelectedValue != null)
            {
                LocationReportOtherInfo locationreportOtherInfo = new LocationReportOtherInfo();
                locationreportOtherInfo.LocationReportToUpdate = (LocationReportDisplay)lbMainReports.SelectedValue;
                Boolean successAdds = (Boolean)locationreportOtherInfo.ShowDialog();
                if (successAdds == true)
                {
                    try
                    {
                        //Refresh the messages counter bar
                        if (bwDisplayRecentMessageServerActivity != null && !bwDisplayRecentMessageServerActivity.IsBusy)
                        {
                            bwDisplayRecentMessageServerActivity.RunWorkerAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        objMainLogging.Error("An error occured on MainWindow.h_lbMainReports_SetAdditionalInfoClick: " + ex.Message + ex.StackTrace);
                    }
                }
            }
        }
        /* Event handler on mnuItemUpdatesAvailable_Click */
        private void h_mnuItemUpdatesAvailable_Click(object sender, RoutedEventArgs e)
        {
            // Opens the component status window in update mode, showing the update status list
            // kept in StaticFields.
            SystemComponentStatus scs = new SystemComponentStatus();
            scs.ForUpdate = true;
            scs.UpdateStatusComponents = StaticFields.UpdateStatus;
            scs.ShowDialog();
        }
        /* Event handler on tmPelvotra_ItemEditStateClick */
        private void h_tmPelvotraList_ItemEditStatClick(object sender, RoutedEventArgs e)
        {
            // Editing needs a selected device; when the edit dialog returns true, both device
            // lists are rebuilt so the edited details show.
            if(devSelected != null)
            {
                DeviceCustomInfo dciEdit = new DeviceCustomInfo();
                dciEdit.Owner = this;
                dciEdit.DeviceCoreEdit = devSelected.DeviceCore;
                if ((bool)dciEdit.ShowDialog())
                {
                    ProcessPelvotraList();
                    ProcessAssetList();
                }
            }
        }
        /* Event handler on h_tmVehicleList_SendGPRSClick */
        private void h_tmVehicleList_SendGPRSClick(object sender, SendCommandEventArgs e)
        {
            // Sends the typed command to the selected device. If the sending tree has pending
            // button changes, it then sends each changed button's ON or OFF command and stores all
            // four states on the server. Nothing happens when no item or device is selected.
            if (selectedTreeItem != null && selectedTreeItem.DeviceCore != null)
            {
                // A device without a type gets a warning and no command, because its DeviceType ==
                // 4 test supplies the first argument of every SendToGprs call below.
                if (!selectedTreeItem.DeviceCore.DeviceType.HasValue)
                {
                    System.Windows.MessageBox.Show("Cannot send a command. Please set a device type for: " + selectedTreeItem.DeviceCore.Name, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Commands address the device by the last 8 characters of its IMEI, e.g.
                // "123456789012345" gives "89012345". A shorter IMEI goes to the else branch,
                // which restores the tree's states and warns.
                if (selectedTreeItem.DeviceCore.IMEI.Length >= 8)
                {
                    SendToGprs(selectedTreeItem.DeviceCore.DeviceType == 4, selectedTreeItem.DeviceCore.IMEI.Substring(selectedTreeItem.DeviceCore.IMEI.Length - 8), e.Message);

                    //Save DVGS states Only in case of the Quick command buttons for stationary states.
                    bool bTripActive = sender is TMTreeVehicles && ((TMTreeVehicles)sender).HasChanges;
                    // Only a sender with pending changes starts the button handling; any other
                    // sender just sends the typed command.
                    bool bStatioanryActive = sender is TMTreeAlertedAsset && ((TMTreeAlertedAsset)sender).HasChanges;
                    if(bTripActive || bStatioanryActive)
                    {
                        // States are saved through the core service, over a binding with MTOM
                        // encoding and buffer and message limits of Int32.MaxValue.
                        EndpointAddress endpointAddressCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

                        BasicHttpBinding bascoreBinding = new BasicHttpBinding();
                        bascoreBinding.MessageEncoding = WSMessageEncoding.Mtom;
                        bascoreBinding.UseDefaultWebProxy = true;
                        bascoreBinding.TextEncoding = System.Text.Encoding.UTF8;
                        bascoreBinding.MaxBufferSize = Int32.MaxValue;
                        bascoreBinding.MaxReceivedMessageSize = 2147483647; // 2gb, just made the max value.

                            SystemServiceClient sscService = new SystemServiceClient(bascoreBinding, endpointAddressCore);
                            // All four slots must be present in QuickCommandButtonsSettings, since
                            // gs1 to gs4 are read below through gsN.ID and their commands with no
                            // null check.
                            GlobalSetting gs1 = (from cx in StaticFields.QuickCommandButtonsSettings where cx.AppSettingsValue == 1 select cx).FirstOrDefault();
                            GlobalSetting gs2 = (from cx in StaticFields.QuickCommandButtonsSettings where cx.AppSettingsValue == 2 select cx).FirstOrDefault();
                            GlobalSetting gs3 = (from cx in StaticFields.QuickCommandButtonsSettings where cx.AppSettingsValue == 3 select cx).FirstOrDefault();
                            GlobalSetting gs4 = (from cx in StaticFields.QuickCommandButtonsSettings where cx.AppSettingsValue == 4 select cx).FirstOrDefault();
                            RL_Device_GlobalSetting dvgs1 = (from dx in selectedTreeItem.QuickButtonSettings where dx.SettingsID == gs1.ID select dx).FirstOrDefault();
                            RL_Device_GlobalSetting dvgs2 = (from dx in selectedTreeItem.QuickButtonSettings where dx.SettingsID == gs2.ID select dx).FirstOrDefault();
                            RL_Device_GlobalSetting dvgs3 = (from dx in selectedTreeItem.QuickButtonSettings where dx.SettingsID == gs3.ID select dx).FirstOrDefault();
                            RL_Device_GlobalSetting dvgs4 = (from dx in selectedTreeItem.QuickButtonSettings where dx.SettingsID == gs4.ID select dx).FirstOrDefault();
                            List<string> cmdList = new List<string>();

                            if (sender is TMTreeVehicles)
                            {
                                TMTreeVehicles treebtn = (TMTreeVehicles)sender;
                                // A button's command is sent only when its state differs from the
                                // stored one. With no stored row, it is sent only when the new
                                // state is 1. For example, stored "1" and new 0 sends the OFF
                                // command. No row and new 0 sends nothing, and no row and new 1
                                // sends the ON command.
                                if (dvgs1 == null || dvgs1.State != treebtn.Command1State.ToString())
                                {
                                    if (dvgs1 != null || treebtn.Command1State.ToString() == "1")
                                    {
                                        cmdList.Add(treebtn.Command1State == 1 ? gs1.AssociateONCommand : gs1.AssocaiteOFFCommand);
                                    }
                                }
                                if (dvgs2 == null || dvgs2.State != treebtn.Command2State.ToString())
                                {
                                    if (dvgs2 != null || treebtn.Command2State.ToString() == "1")
                                    {
                                        cmdList.Add(treebtn.Command2State == 1 ? gs2.AssociateONCommand : gs2.AssocaiteOFFCommand);
                                    }
                                }
                                if (dvgs3 == null || dvgs3.State != treebtn.Command3State.ToString())
                                {
                                    if (dvgs3 != null || treebtn.Command3State.ToString() == "1")
                                    {
                                        cmdList.Add(treebtn.Command3State == 1 ? gs3.AssociateONCommand : gs3.AssocaiteOFFCommand);
                                    }
                                }
                                if (dvgs4 == null || dvgs4.State != treebtn.Command4State.ToString())
                                {
                                    if (dvgs4 != null || treebtn.Command4State.ToString() == "1")
                                    {
                                        cmdList.Add(treebtn.Command4State == 1 ? gs4.AssociateONCommand : gs4.AssocaiteOFFCommand);
                                    }
                                }
                                // The changed buttons' commands go out after the typed command, in
                                // slot order 1 to 4, using the same IMEI suffix.
                                foreach (string cmd in cmdList)
                                {
                                    SendToGprs(selectedTreeItem.DeviceCore.DeviceType == 4, selectedTreeItem.DeviceCore.IMEI.Substring(selectedTreeItem.DeviceCore.IMEI.Length - 8), cmd);
                                }
                                // All four states are written, changed or not, each stamped with
                                // the local time. The lists are then rebuilt and the tree's change
                                // flag is cleared, so these states count as saved.
                                sscService.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, gs1.ID, treebtn.Command1State.ToString(), DateTime.Now);
                                sscService.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, gs2.ID, treebtn.Command2State.ToString(), DateTime.Now);
                                sscService.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, gs3.ID, treebtn.Command3State.ToString(), DateTime.Now);
                                sscService.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, gs4.ID, treebtn.Command4State.ToString(), DateTime.Now);
                                ProcessAssetList();
                                treebtn.ResetHasChanges();
                            }
                            else
                            {
                                // The alerted-asset tree goes through the same compare, send and
                                // store steps as the vehicle tree, reading its own Command1State
                                // to Command4State.
                                if (sender is TMTreeAlertedAsset)
                                {
                                    TMTreeAlertedPelvotra treect = (TMTreeAlertedPelvotra)sender;
                                    if (dvgs1 == null || dvgs1.State != treect.Command1State.ToString())
                                    {
                                        if (dvgs1 != null || treect.Command1State.ToString() == "1")
                                        {
                                            cmdList.Add(treect.Command1State == 1 ? gs1.AssociateONCommand : gs1.AssocaiteOFFCommand);
                                        }
                                    }
                                    if (dvgs2 == null || dvgs2.State != treect.Command2State.ToString())
                                    {
                                        if (dvgs2 != null || treect.Command2State.ToString() == "1")
                                        {
                                            cmdList.Add(treect.Command2State == 1 ? gs2.AssociateONCommand : gs2.AssocaiteOFFCommand);
                                        }
                                    }
                                    if (dvgs3 == null || dvgs3.State != treect.Command3State.ToString())
                                    {
                                        if (dvgs3 != null || treect.Command3State.ToString() == "1")
                                        {
                                            cmdList.Add(treect.Command3State == 1 ? gs3.AssociateONCommand : gs3.AssocaiteOFFCommand);
                                        }
                                    }
                                    if (dvgs4 == null || dvgs4.State != treect.Command4State.ToString())
                                    {
                                        if (dvgs4 != null || treect.Command4State.ToString() == "1")
                                        {
                                            cmdList.Add(treect.Command4State == 1 ? gs4.AssociateONCommand : gs4.AssocaiteOFFCommand);
                                        }
                                    }
                                    foreach (string cmd in cmdList)
                                    {
                                        SendToGprs(selectedTreeItem.DeviceCore.DeviceType == 4, selectedTreeItem.DeviceCore.IMEI.Substring(selectedTreeItem.DeviceCore.IMEI.Length - 8), cmd);
                                    }
                                    sscService.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, gs1.ID, treect.Command1State.ToString(), DateTime.Now);
                                    sscService.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, gs2.ID, treect.Command2State.ToString(), DateTime.Now);
                                    sscService.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, gs3.ID, treect.Command3State.ToString(), DateTime.Now);
                                    sscService.InsertRLDeviceGlobaSettings(selectedTreeItem.DeviceCore.ID, gs4.ID, treect.Command4State.ToString(), DateTime.Now);
                                    ProcessAssetList();
                                    treect.ResetHasChanges();
                                }
                            }
                            sscService.Close();

                    }
                    
                }
                else
                {
                    // Without a usable IMEI, the sending tree's states are rolled back to the
                    // stored ones before the warning, so the buttons don't show states that were
                    // never sent.
                    if (sender is TMTreeVehicles)
                    {
                        tmAssetList_reset((TMTreeVehicles)sender);
                    }
                    else if (sender is TMTreeAlertedAsset)
                    {
                        tvAlertedAsset_reset();
                    }
                    MessageBox.Show(this, selectedTreeItem.DeviceCore.Name + ": " + (string)this.FindResource("InfoDeviceGPRSOnly"),
                        (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                
            }
        }
        /// <summary>
        /// Sends an edited device to the device service; any failure is logged with the device's
        /// name, or an empty name when it has none, and is not rethrown.
        /// </summary>
        private void UpdateDevice(Device dev)
        {
            DeviceServiceClient dsCoreService = null;
            try
            {
                EndpointAddress endpointAddressCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress endpointAddressBusiness = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                // Timeouts are ten minutes, and messages are limited to 655360 bytes, which is 640
                // KiB.
                BasicHttpBinding basbusinessBinding = new BasicHttpBinding();
                basbusinessBinding.SendTimeout = TimeSpan.FromMinutes(10);
                basbusinessBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                basbusinessBinding.MessageEncoding = WSMessageEncoding.Mtom;
                basbusinessBinding.UseDefaultWebProxy = true;
                basbusinessBinding.TextEncoding = System.Text.Encoding.UTF8;
                basbusinessBinding.MaxBufferSize = 655360;
                basbusinessBinding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding bascoreBinding = new BasicHttpBinding();
                bascoreBinding.SendTimeout = TimeSpan.FromMinutes(10);
                basbusinessBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                bascoreBinding.MessageEncoding = WSMessageEncoding.Mtom;
                bascoreBinding.UseDefaultWebProxy = true;
                bascoreBinding.TextEncoding = System.Text.Encoding.UTF8;
                bascoreBinding.MaxBufferSize = 655360;
                bascoreBinding.MaxReceivedMessageSize = 655360;

                dsCoreService = new MiveRio.DeviceServiceClient(basbusinessBinding, endpointAddressCore);
                dsCoreService.UpdateDevice(dev);
                dsCoreService.Close();
            }
            catch (Exception ex)
            {
                string devStr = (dev != null) && (dev.Name != null) ? dev.Name : "";
                objMainLogging.Error("Failed to update device " + devStr + ". " + ex.Message);
            }
            finally
            {
                // If the call or Close threw, the channel can still be open or faulted; Abort
                // releases it without the Close handshake. After a clean Close the state is Closed
                // and nothing more is done.
                if (dsCoreService != null && dsCoreService.State != CommunicationState.Closed)
                {
                    dsCoreService.Abort();
                }
            }
        }
    }
}
