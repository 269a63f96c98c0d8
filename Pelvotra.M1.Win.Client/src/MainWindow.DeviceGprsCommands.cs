/*
 * Event handlers on the main window that push text commands to devices shown in the device trees.
 * Each device's CommMedium picks the channel: GPRS, addressed by the last eight characters of the
 * IMEI, or SMS through SendCommand. The bulk handler works over every checked entry of
 * devAssignedDisplayList and gathers the names of failing devices into one warning, while the
 * single-device handler acts on devSelected. When the sending tree reports HasChanges, both
 * handlers compare the tree's four quick-button states with the device's stored
 * QuickButtonsSettings, send the ON or OFF command for each slot that differs, write all four
 * states back through a SystemServiceClient and clear the tree's change flag. The other handlers
 * forward menu clicks to the existing edit, add and send routines, or load device activity on a
 * background worker.
 */
using System;
using System.Text;
using System.Timers;
using System.Net.Mail;
using System.Data;
using System.Data.Linq;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls.DataVisualization.Charting;
using Microsoft.Win32;
using System.Windows.Documents;
using Xceed.Wpf.DataGrid;

using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using System.Runtime.CompilerServices;


namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        #region Event handling methods
        /// <summary>
        /// Sends e.Message to every checked device and then, if the sending tree has quick-button
        /// changes, syncs those buttons for the same devices; names of devices that could not be
        /// reached are shown in one warning at the end.
        /// </summary>
        private void h_tmPelvotraList_SendMultipleGPRSClick(object sender, SendCommandEventArgs e)
        {
            // The query is lazy, so it is evaluated again by the second loop and reads IsChecked
            // at that moment.
            var selectedDevices = devAssignedDisplayList.Where(dvs => dvs.IsChecked == true);

            // Holds device names for the final warning; a device can fail in both loops but the
            // second loop checks Contains, so each name appears at most once.
            ArrayList errList = new ArrayList();

            // An empty message skips only this plain send; the quick-button sync below still runs.
            if (!string.IsNullOrEmpty(e.Message))
            {
                foreach (DeviceDisplay tm in selectedDevices)
                {
                    if (tm.CommMedium == 1 || tm.CommMedium == 2)
                    {
                        // ToUpper makes the placeholder check case-insensitive, so "unknown" and
                        // "Unknown" are rejected too.
                        if (tm.DeviceCore.IMEI.ToUpper() == "UNKNOWN")
                        {
                            errList.Add(tm.DeviceCore.Name);
                        }
                        else if (tm.DeviceCore.DeviceType.HasValue && tm.DeviceCore.IMEI.Length >= 8)
                        {
                            // The flag is true only for DeviceType 4; the address is the IMEI's
                            // last eight characters, e.g. "356938035643809" gives Substring(7) =
                            // "35643809".
                            bool sendOk = SendToGprs(tm.DeviceCore.DeviceType == 4, tm.DeviceCore.IMEI.Substring(tm.DeviceCore.IMEI.Length - 8), e.Message);

                            if (!sendOk)
                            {
                                errList.Add(tm.DeviceCore.Name);
                            }
                        }
                        else
                        {
                            // Reached when DeviceType has no value or the IMEI is shorter than
                            // eight characters.
                            errList.Add(tm.DeviceCore.Name);
                        }
                    }
                    else if (tm.CommMedium == 0 || tm.CommMedium == 3)
                    {
                        // A null, blank, whitespace-only or "unknown" (any case) mobile number
                        // counts as unreachable over SMS.
                        if (tm.Mobile_No == null || tm.Mobile_No.Trim().Length == 0 || tm.Mobile_No.Trim().ToLower() == "unknown")
                        {
                            errList.Add(tm.DeviceCore.Name);
                        }
                        else if (!SendCommand(tm, e.Message, null, true))
                        {
                            errList.Add(tm.DeviceCore.Name);
                        }
                    }
                    else
                    {
                        // Any CommMedium other than 0 to 3 has no send path and is reported as a
                        // failure.
                        errList.Add(tm.DeviceCore.Name);
                    }
                }
            }

            // The type test runs before the cast, so any other sender gives false and the sync
            // block is skipped.
            bool hasChangesPelvotra = (sender is TMTreePelvotra) && ((TMTreePelvotra)sender).HasChanges;
            bool hasChangesAlerted = (sender is TMTreeAlertedPelvotra) && ((TMTreeAlertedPelvotra)sender).HasChanges;

            if (hasChangesPelvotra || hasChangesAlerted)
            {
                // A fresh client is built per click with MTOM encoding, UTF-8 text, the default
                // web proxy and both size limits at Int32.MaxValue.
                EndpointAddress endPt = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
                basicHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
                basicHttpBinding.UseDefaultWebProxy = true;
                basicHttpBinding.TextEncoding = Encoding.UTF8;
                basicHttpBinding.MaxBufferSize = Int32.MaxValue;
                basicHttpBinding.MaxReceivedMessageSize = 2147483647;
                SystemServiceClient svr = new SystemServiceClient(basicHttpBinding, endPt);

                // The four quick-button slots are the global settings whose AppSettingsValue is 1,
                // 2, 3 or 4; FirstOrDefault takes the first match for each.
                GlobalSetting gs1 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 1).FirstOrDefault();
                GlobalSetting gs2 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 2).FirstOrDefault();
                GlobalSetting gs3 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 3).FirstOrDefault();
                GlobalSetting gs4 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 4).FirstOrDefault();

                foreach (DeviceDisplay tm in selectedDevices)
                {
                    {
                        bool sendOk = true;
                        // The device's stored record for each slot, or null when the device has
                        // never stored one.
                        RL_Device_GlobalSetting devMeta1 = tm.QuickButtonsSettings.Where(dx => dx.SettingsID == gs1.ID).FirstOrDefault();
                        RL_Device_GlobalSetting devMeta2 = tm.QuickButtonsSettings.Where(dx => dx.SettingsID == gs2.ID).FirstOrDefault();
                        RL_Device_GlobalSetting devMeta3 = tm.QuickButtonsSettings.Where(dx => dx.SettingsID == gs3.ID).FirstOrDefault();
                        RL_Device_GlobalSetting devMeta4 = tm.QuickButtonsSettings.Where(dx => dx.SettingsID == gs4.ID).FirstOrDefault();
                        List<string> cmdList = new List<string>();

                        if (sender is TMTreePelvotra)
                        {
                            TMTreePelvotra treeT = (TMTreePelvotra)sender;

                            // A slot is sent when its stored State differs from the tree's state,
                            // or when nothing is stored and the tree says 1. Example: stored "0"
                            // and tree 1 sends; nothing stored and tree 0 sends nothing.
                            if ((devMeta1 != null && devMeta1.State != treeT.Command1MultState.ToString()) ||
                                (devMeta1 == null && treeT.Command1MultState.ToString() == "1"))
                            {
                                // State 1 picks the ON command; any other value picks the OFF
                                // command.
                                cmdList.Add(treeT.Command1MultState == 1 ? gs1.AssociateONCommand : gs1.AssocaiteOFFCommand);
                            }

                            if ((devMeta2 != null && devMeta2.State != treeT.Command2MultState.ToString()) ||
                                (devMeta2 == null && treeT.Command2MultState.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command2MultState == 1 ? gs2.AssociateONCommand : gs2.AssocaiteOFFCommand);
                            }

                            if ((devMeta3 != null && devMeta3.State != treeT.Command3MultState.ToString()) ||
                                (devMeta3 == null && treeT.Command3MultState.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command3MultState == 1 ? gs3.AssociateONCommand : gs3.AssocaiteOFFCommand);
                            }

                            if ((devMeta4 != null && devMeta4.State != treeT.Command4MultState.ToString()) ||
                                (devMeta4 == null && treeT.Command4MultState.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command4MultState == 1 ? gs4.AssociateONCommand : gs4.AssocaiteOFFCommand);
                            }

                            // GPRS here reads tm.IMEI and has no DeviceType check; the && stops a
                            // short IMEI from reaching Substring. A CommMedium outside 0 to 3
                            // leaves cmdOk true.
                            foreach (string scmd in cmdList)
                            {
                                bool cmdOk = true;

                                if (tm.CommMedium == 1 || tm.CommMedium == 2) // GPRS / GPRS + SMS
                                {
                                    cmdOk = tm.IMEI.Length >= 8 && SendToGprs(tm.DeviceCore.DeviceType == 4, tm.IMEI.Substring(tm.IMEI.Length - 8), scmd);
                                }
                                else if (tm.CommMedium == 0 || tm.CommMedium == 3) // SMS / SMS + GPRS
                                {
                                    cmdOk = SendCommand(tm, scmd, null, true);
                                }

                                if (!cmdOk)
                                {
                                    sendOk = false;
                                    // The Contains check keeps a device that fails several
                                    // commands, or already failed above, listed once.
                                    if (!errList.Contains(tm.DeviceCore.Name))
                                    {
                                        errList.Add(tm.DeviceCore.Name);
                                    }
                                }
                            }

                            // All four states are stored, changed or not, but only when every
                            // command for this device succeeded; after a failure the old stored
                            // states stay, so a later sync compares against them again.
                            if (sendOk)
                            {
                                svr.InsertRLDeviceGlobaSettings(tm.ID, gs1.ID, treeT.Command1MultState.ToString(), DateTime.Now);
                                svr.InsertRLDeviceGlobaSettings(tm.ID, gs2.ID, treeT.Command2MultState.ToString(), DateTime.Now);
                                svr.InsertRLDeviceGlobaSettings(tm.ID, gs3.ID, treeT.Command3MultState.ToString(), DateTime.Now);
                                svr.InsertRLDeviceGlobaSettings(tm.ID, gs4.ID, treeT.Command4MultState.ToString(), DateTime.Now);
                            }

                            // The flag is cleared inside the device loop, but the loop branches on
                            // the sender's type rather than HasChanges, so later devices are still
                            // processed.
                            treeT.ResetHasChanges();
                        }
                        else if (sender is TMTreeAlertedPelvotra)
                        {
                            TMTreeAlertedPelvotra treeT = (TMTreeAlertedPelvotra)sender;

                            // The alerted tree supplies CommandNState where the main tree supplies
                            // CommandNMultState; the slot rule is otherwise the same.
                            if ((devMeta1 != null && devMeta1.State != treeT.Command1State.ToString()) ||
                                (devMeta1 == null && treeT.Command1State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command1State == 1 ? gs1.AssociateONCommand : gs1.AssocaiteOFFCommand);
                            }

                            if ((devMeta2 != null && devMeta2.State != treeT.Command2State.ToString()) ||
                                (devMeta2 == null && treeT.Command2State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command2State == 1 ? gs2.AssociateONCommand : gs2.AssocaiteOFFCommand);
                            }

                            if ((devMeta3 != null && devMeta3.State != treeT.Command3State.ToString()) ||
                                (devMeta3 == null && treeT.Command3State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command3State == 1 ? gs3.AssociateONCommand : gs3.AssocaiteOFFCommand);
                            }

                            if ((devMeta4 != null && devMeta4.State != treeT.Command4State.ToString()) ||
                                (devMeta4 == null && treeT.Command4State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command4State == 1 ? gs4.AssociateONCommand : gs4.AssocaiteOFFCommand);
                            }

                            foreach (string scmd in cmdList)
                            {
                                bool cmdOk = true;

                                if (tm.CommMedium == 1 || tm.CommMedium == 2) // GPRS / GPRS + SMS
                                {
                                    cmdOk = tm.IMEI.Length >= 8 && SendToGprs(tm.DeviceCore.DeviceType == 4, tm.IMEI.Substring(tm.IMEI.Length - 8), scmd);
                                }
                                else if (tm.CommMedium == 0 || tm.CommMedium == 3) // SMS / SMS + GPRS
                                {
                                    cmdOk = SendCommand(tm, scmd, null, true);
                                }

                                if (!cmdOk)
                                {
                                    sendOk = false;
                                    if (!errList.Contains(tm.DeviceCore.Name))
                                    {
                                        errList.Add(tm.DeviceCore.Name);
                                    }
                                }
                            }

                            if (sendOk)
                            {
                                svr.InsertRLDeviceGlobaSettings(tm.ID, gs1.ID, treeT.Command1State.ToString(), DateTime.Now);
                                svr.InsertRLDeviceGlobaSettings(tm.ID, gs2.ID, treeT.Command2State.ToString(), DateTime.Now);
                                svr.InsertRLDeviceGlobaSettings(tm.ID, gs3.ID, treeT.Command3State.ToString(), DateTime.Now);
                                svr.InsertRLDeviceGlobaSettings(tm.ID, gs4.ID, treeT.Command4State.ToString(), DateTime.Now);
                            }

                            treeT.ResetHasChanges();
                        }
                    }
                }


                // Called once, after every selected device has been handled.
                ProcessPelvotraList();  //refresh treeview just for progress animation

                // Close on a faulted channel throws in WCF, so a faulted client is aborted
                // instead.
                if (svr.State == CommunicationState.Faulted)
                    svr.Abort();
                else
                    svr.Close();
            }

            {
                if (errList.Count > 0)
                {
                    // Names are joined with a comma after each one, e.g. "A,B,".
                    string sErrMsg = string.Empty;

                    foreach (string s in errList)
                    {
                        sErrMsg += s + ",";
                    }

                    MessageBox.Show("Cannot send to some devices: " + sErrMsg, "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void h_tmVehicleList_MultipleFindClick(object sender, RoutedEventArgs e)
        {
            // Passes "FIND" in capitals to the two-argument SendCommand.
            SendCommand("FIND", true);
        }

        private void h_bwGetDeviceActivity_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a worker thread, so GetDeviceActivity runs off the WPF UI thread.
            GetDeviceActivity();
        }

        /// <summary>
        /// Sends e.Message over GPRS to devSelected and, if that succeeds and the sending tree has
        /// quick-button changes, sends the changed slots and stores all four states. Does nothing
        /// when no device is selected.
        /// </summary>
        private void h_tmPelvotraList_SendGPRSClick(object sender, SendCommandEventArgs e)
        {
            if (devSelected != null)
            {
                // Returns before tmPelvotraList_resetMultipleQB, so the multiple quick-button
                // state is left as it was.
                if (!devSelected.DeviceCore.DeviceType.HasValue)
                {
                    MessageBox.Show("Cannot send command. Please set a device type for: " + devSelected.DeviceCore.Name, "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // An IMEI shorter than eight characters cannot be addressed over GPRS and goes to
                // the else branch.
                if (devSelected.IMEI.Length >= 8)
                {
                    // Uses the same addressing as the bulk handler: DeviceType 4 flag and the
                    // IMEI's last eight characters.
                    bool sendOk = SendToGprs(devSelected.DeviceCore.DeviceType == 4, devSelected.IMEI.Substring(devSelected.IMEI.Length - 8), e.Message);

                    if (!sendOk)
                    {
                        MessageBox.Show("Cannot send to device: " + devSelected.DeviceCore.Name, "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                    // A device on medium 3 is switched to 2 and saved through UpdateDevice
                    // whenever this branch runs, even when the send above failed.
                    if (devSelected.CommMedium == 3)
                    {
                        devSelected.CommMedium = 2;
                        UpdateDevice(devSelected.DeviceCore);
                    }

                    bool hasChangesPelvotra = (sender is TMTreePelvotra) && ((TMTreePelvotra)sender).HasChanges;
                    bool hasChangesAlerted = (sender is TMTreeAlertedPelvotra) && ((TMTreeAlertedPelvotra)sender).HasChanges;

                    // The quick-button sync runs only when the main message was delivered.
                    if (sendOk && (hasChangesPelvotra || hasChangesAlerted))
                    {
                        EndpointAddress endPt = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                        BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
                        basicHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
                        basicHttpBinding.UseDefaultWebProxy = true;
                        basicHttpBinding.TextEncoding = Encoding.UTF8;
                        basicHttpBinding.MaxBufferSize = Int32.MaxValue;
                        basicHttpBinding.MaxReceivedMessageSize = 2147483647;
                        SystemServiceClient svr = new SystemServiceClient(basicHttpBinding, endPt);

                        GlobalSetting gs1 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 1).FirstOrDefault();
                        GlobalSetting gs2 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 2).FirstOrDefault();
                        GlobalSetting gs3 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 3).FirstOrDefault();
                        GlobalSetting gs4 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == 4).FirstOrDefault();

                        // Each lookup is the device's stored record for that slot, or null if none
                        // is stored.
                        RL_Device_GlobalSetting devMeta1 = devSelected.QuickButtonsSettings.Where(dx => dx.SettingsID == gs1.ID).FirstOrDefault();
                        RL_Device_GlobalSetting devMeta2 = devSelected.QuickButtonsSettings.Where(dx => dx.SettingsID == gs2.ID).FirstOrDefault();
                        RL_Device_GlobalSetting devMeta3 = devSelected.QuickButtonsSettings.Where(dx => dx.SettingsID == gs3.ID).FirstOrDefault();
                        RL_Device_GlobalSetting devMeta4 = devSelected.QuickButtonsSettings.Where(dx => dx.SettingsID == gs4.ID).FirstOrDefault();
                        List<string> cmdList = new List<string>();

                        if (sender is TMTreePelvotra)
                        {
                            TMTreePelvotra treeT = (TMTreePelvotra)sender;

                            // Both tree types read CommandNState in this handler; the rule is the
                            // one used in the bulk handler: a stored state that differs, or no
                            // stored state and the tree says 1.
                            if ((devMeta1 != null && devMeta1.State != treeT.Command1State.ToString()) ||
                                (devMeta1 == null && treeT.Command1State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command1State == 1 ? gs1.AssociateONCommand : gs1.AssocaiteOFFCommand);
                            }

                            if ((devMeta2 != null && devMeta2.State != treeT.Command2State.ToString()) ||
                                (devMeta2 == null && treeT.Command2State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command2State == 1 ? gs2.AssociateONCommand : gs2.AssocaiteOFFCommand);
                            }

                            if ((devMeta3 != null && devMeta3.State != treeT.Command3State.ToString()) ||
                                (devMeta3 == null && treeT.Command3State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command3State == 1 ? gs3.AssociateONCommand : gs3.AssocaiteOFFCommand);
                            }

                            if ((devMeta4 != null && devMeta4.State != treeT.Command4State.ToString()) ||
                                (devMeta4 == null && treeT.Command4State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command4State == 1 ? gs4.AssociateONCommand : gs4.AssocaiteOFFCommand);
                            }

                            // Slot commands always go over GPRS whatever the CommMedium, and their
                            // results are not checked.
                            foreach (string scmd in cmdList)
                            {
                                SendToGprs(devSelected.DeviceCore.DeviceType == 4, devSelected.IMEI.Substring(devSelected.IMEI.Length - 8), scmd);
                            }

                            // All four states are stored whether or not the slot commands above
                            // went through.
                            svr.InsertRLDeviceGlobaSettings(devSelected.ID, gs1.ID, treeT.Command1State.ToString(), DateTime.Now);
                            svr.InsertRLDeviceGlobaSettings(devSelected.ID, gs2.ID, treeT.Command2State.ToString(), DateTime.Now);
                            svr.InsertRLDeviceGlobaSettings(devSelected.ID, gs3.ID, treeT.Command3State.ToString(), DateTime.Now);
                            svr.InsertRLDeviceGlobaSettings(devSelected.ID, gs4.ID, treeT.Command4State.ToString(), DateTime.Now);

                            // Runs before the change flag is cleared.
                            ProcessPelvotraList();  //refresh treeview just for progress animation
                            treeT.ResetHasChanges();
                        }
                        else if (sender is TMTreeAlertedPelvotra)
                        {
                            TMTreeAlertedPelvotra treeT = (TMTreeAlertedPelvotra)sender;

                            if ((devMeta1 != null && devMeta1.State != treeT.Command1State.ToString()) ||
                                (devMeta1 == null && treeT.Command1State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command1State == 1 ? gs1.AssociateONCommand : gs1.AssocaiteOFFCommand);
                            }

                            if ((devMeta2 != null && devMeta2.State != treeT.Command2State.ToString()) ||
                                (devMeta2 == null && treeT.Command2State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command2State == 1 ? gs2.AssociateONCommand : gs2.AssocaiteOFFCommand);
                            }

                            if ((devMeta3 != null && devMeta3.State != treeT.Command3State.ToString()) ||
                                (devMeta3 == null && treeT.Command3State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command3State == 1 ? gs3.AssociateONCommand : gs3.AssocaiteOFFCommand);
                            }

                            if ((devMeta4 != null && devMeta4.State != treeT.Command4State.ToString()) ||
                                (devMeta4 == null && treeT.Command4State.ToString() == "1"))
                            {
                                cmdList.Add(treeT.Command4State == 1 ? gs4.AssociateONCommand : gs4.AssocaiteOFFCommand);
                            }

                            foreach (string scmd in cmdList)
                            {
                                SendToGprs(devSelected.DeviceCore.DeviceType == 4, devSelected.IMEI.Substring(devSelected.IMEI.Length - 8), scmd);
                            }

                            svr.InsertRLDeviceGlobaSettings(devSelected.ID, gs1.ID, treeT.Command1State.ToString(), DateTime.Now);
                            svr.InsertRLDeviceGlobaSettings(devSelected.ID, gs2.ID, treeT.Command2State.ToString(), DateTime.Now);
                            svr.InsertRLDeviceGlobaSettings(devSelected.ID, gs3.ID, treeT.Command3State.ToString(), DateTime.Now);
                            svr.InsertRLDeviceGlobaSettings(devSelected.ID, gs4.ID, treeT.Command4State.ToString(), DateTime.Now);

                            ProcessPelvotraList();  //refresh treeview just for progress animation
                            treeT.ResetHasChanges();
                        }
                        // The client is handed to the shared helper rather than closed or aborted
                        // here.
                        Utilities.CloseClients(svr);
                    }
                }
                else
                {
                    // Both trees' quick-button states are reset before the resource-based warning
                    // that the device is GPRS-only.
                    tmPelvotraList_reset();
                    tmPelvotraAlerted_reset();
                    MessageBox.Show(this, devSelected.Name + ": " + this.FindResource("InfoDeviceGPRSOnly").ToString(), this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                // Runs for every selected device except the early return for a missing device
                // type.
                tmPelvotraList_resetMultipleQB();
            }
        }

        private void h_tmUnassignedPelvotraList_ItemEditClick(object sender, RoutedEventArgs e)
        {
            // Delegates to the edit handler with the same sender and arguments.
            h_btnEditDevAsset_Click(sender, e);
        }

        private void h_tmPelvotraList_ItemEditClick(object sender, RoutedEventArgs e)
        {
            // Same edit handler as the unassigned list uses.
            h_btnEditDevAsset_Click(sender, e);
        }

        private void h_tmPelvotraList_GroupAddNewItemClick(object sender, RoutedEventArgs e)
        {
            // Delegates adding a device to the add handler with the same sender and arguments.
            h_btnAddDevAsset_Click(sender, e);
        }

        private void h_tmPelvotraList_SendMultipleCommandClick(object sender, SendCommandEventArgs e)
        {
            // The tree's message text goes unchanged to the two-argument SendCommand.
            SendCommand(e.Message, true);
        }

        private void h_tmPelvotraList_MultipleFindClick(object sender, RoutedEventArgs e)
        {
            // Passes "Find" as written, in mixed case, to the two-argument SendCommand.
            SendCommand("Find", true);
        }
        #endregion



        #region Public methods
        #endregion
    }
}
