/*
 * Polls the server on a timer and handles device-list events in the main window. A timer callback
 * disables itself, reconnects the GPRS socket if needed, and starts fresh background workers for
 * modem status, recent server activity and alerted devices. Each worker's completion handler sets
 * a done flag and hands display updates to the Dispatcher. Quick-command clicks send the text
 * command, then compare each toggle with the device's stored state and send only the commands that
 * changed before saving all states through the service client. Group check handlers push a checked
 * state to every matching vehicle or device, and the unassigned-list handler keeps map markers and
 * the live-tracking window in step with the checked devices.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GMap.NET.WindowsPresentation;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;
using GMap.NET;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.DataVisualization.Charting.Primitives;
using System.Windows.Shapes;
using Microsoft.VisualBasic;
using NLog;
using GMap.NET.MapProviders;
using Xceed.Wpf.DataGrid;

using Newtonsoft.Json;
using System.Web;
using System.Windows.Controls.Primitives;
using MapColor = System.Windows.Media.Color;
using System.Diagnostics;

#endregion

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Device Commands Events

        /// <summary>
        /// Runs up to three stages in order: send the free-text message, switch a GPRS device to
        /// UDP, then apply changed quick-command toggles. A failed send in the first or third stage
        /// returns at once, so the later stages do not run.
        /// </summary>
        private void h_tmPelvotraList_SendCommandClick(object sender, SendCommandEventArgs e)
        {
            // Every stage works on the selected device, so with no selection the click does
            // nothing.
            if (devSelected != null)
            {
                // An empty message skips the free-text send, and control goes straight to the
                // medium switch and toggle stages.
                if (e.Message.Length > 0)
                {
                    // The delegate resets only the tree that raised the event, then the shared
                    // multiple-quick-button state. A false return from SendCommand aborts the
                    // whole handler.
                    if(!SendCommand(e.Message, false,delegate
                        {
                            if (sender is TMTreePelvotra)
                            {
                                tmPelvotraList_reset();
                            }
                            else if (sender is TMTreeAlertedPelvotra)
                            {
                                tmPelvotraAlerted_reset();
                            }
                            
                            tmPelvotraList_resetMultipleQB();
                        }
                    ))
                    {
                        return;
                    }
                }
                // A device set to GPRS is moved to UDP and saved through UpdateDevice before any
                // quick commands are sent. A device on any other medium is left unchanged.
                if (devSelected.CommMedium == (int)CommMediumTypes.Gprs)
                {
                    devSelected.CommMedium = (int)CommMediumTypes.Udp;

                    UpdateDevice(devSelected.DeviceCore);
                }

                // Each flag is true only when the sender is that tree type and reports unsaved
                // toggles. A sender of any other type leaves both flags false, so no service
                // client is created.
                bool hasChangesTreeCommand = sender is TMTreePelvotra && ((TMTreePelvotra)sender).HasChanges;
                bool hasChangesAlertedCommand = sender is TMTreeAlertedPelvotra && ((TMTreeAlertedPelvotra)sender).HasChanges;
                if (hasChangesTreeCommand || hasChangesAlertedCommand)
                {
                    var endpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

                    // Uses an MTOM, UTF-8 binding with buffer and message limits at Int32.MaxValue
                    // (2147483647), so large responses are not rejected for size.
                    var binding = new BasicHttpBinding
                                      {
                                          MessageEncoding = WSMessageEncoding.Mtom,
                                          UseDefaultWebProxy = true,
                                          TextEncoding = Encoding.UTF8,
                                          MaxBufferSize = Int32.MaxValue,
                                          MaxReceivedMessageSize = 2147483647
                                      };
                    var tmService = new MiveRio.SystemServiceClient(binding, endpoint);
                    // The try/finally makes sure the client is closed or aborted even when a send
                    // returns early or a service call throws.
                    try
                    {

                    // Finds the global quick-command settings for the four OFF slots. The fourth
                    // slot may be missing, and that case is null-checked below.
                    var command1 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == (int)QuickCommandSettingIndex.OFF1).FirstOrDefault();
                    var command2 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == (int)QuickCommandSettingIndex.OFF2).FirstOrDefault();
                    var command3 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == (int)QuickCommandSettingIndex.OFF3).FirstOrDefault();
                    var command4 = StaticFields.QuickCommandButtonsSettings.Where(cx => cx.AppSettingsValue == (int)QuickCommandSettingIndex.OFF4).FirstOrDefault();

                    // Looks up the state stored for this device for each slot. A null result means
                    // no state has ever been saved for that slot.
                    var dbCmd1 = devSelected.QuickButtonsSettings.Where(dx => dx.SettingsID == command1.ID).FirstOrDefault();
                    var dbCmd2 = devSelected.QuickButtonsSettings.Where(dx => dx.SettingsID == command2.ID).FirstOrDefault();
                    var dbCmd3 = devSelected.QuickButtonsSettings.Where(dx => dx.SettingsID == command3.ID).FirstOrDefault();
                    // The fourth lookup runs only when the fourth setting exists, so dbCmd4 stays
                    // null otherwise.
                    RL_Device_GlobalSetting dbCmd4 = null;
                    if (command4 != null)
                        dbCmd4 = devSelected.QuickButtonsSettings.Where(dx => dx.SettingsID == command4.ID).FirstOrDefault();


                    // Collects the device commands to send, in slot order 1 to 4.
                    List<string> sFinalCommandList = new List<string>();
                    //TmTree
                    if (sender is TMTreePelvotra)
                    {
                        var quickCommand = (TMTreePelvotra)sender;
                        // A slot is queued when its stored state differs from the toggle, or when
                        // nothing is stored and the toggle is on. Example: stored "0" and toggle 1
                        // queues AssociateONCommand. Stored "1" and toggle 0 queues
                        // AssocaiteOFFCommand. No stored row and toggle 0 queues nothing.
                        if ((dbCmd1 != null && dbCmd1.State != quickCommand.Command1State.ToString()) ||
                            (dbCmd1 == null && quickCommand.Command1State.ToString() == "1"))
                            sFinalCommandList.Add(quickCommand.Command1State == 1 ? command1.AssociateONCommand : command1.AssocaiteOFFCommand);
                        if ((dbCmd2 != null && dbCmd2.State != quickCommand.Command2State.ToString()) ||
                            (dbCmd2 == null && quickCommand.Command2State.ToString() == "1"))
                            sFinalCommandList.Add(quickCommand.Command2State == 1 ? command2.AssociateONCommand : command2.AssocaiteOFFCommand);
                        if ((dbCmd3 != null && dbCmd3.State != quickCommand.Command3State.ToString()) ||
                            (dbCmd3 == null && quickCommand.Command3State.ToString() == "1"))
                            sFinalCommandList.Add(quickCommand.Command3State == 1 ? command3.AssociateONCommand : command3.AssocaiteOFFCommand);
                        // The fourth slot also needs command4 to exist before an unstored toggle
                        // that is on can queue a command.
                        if ((dbCmd4 != null && dbCmd4.State != quickCommand.Command4State.ToString()) ||
                            (dbCmd4 == null && command4 != null && quickCommand.Command4State.ToString() == "1"))
                            sFinalCommandList.Add(quickCommand.Command4State == 1 ? command4.AssociateONCommand : command4.AssocaiteOFFCommand);

                        // Commands go out one by one. The first failed send returns before any
                        // state is saved, so stored states change only after every queued send
                        // succeeds.
                        foreach (var c in sFinalCommandList)
                        {
                            if (!SendCommand(c, false, delegate()
                            {
                                tmPelvotraList_reset();
                                tmPelvotraList_resetMultipleQB();
                            }))
                                return;
                        }

                        // Saves the current state of every slot, not just the changed ones, all
                        // stamped with the same local time. This keeps the next comparison in step
                        // with the toggles.
                        tmService.InsertRLDeviceGlobaSettings(devSelected.ID, command1.ID, quickCommand.Command1State.ToString(), DateTime.Now);
                        tmService.InsertRLDeviceGlobaSettings(devSelected.ID, command2.ID, quickCommand.Command2State.ToString(), DateTime.Now);
                        tmService.InsertRLDeviceGlobaSettings(devSelected.ID, command3.ID, quickCommand.Command3State.ToString(), DateTime.Now);
                        if (command4 != null)
                            tmService.InsertRLDeviceGlobaSettings(devSelected.ID, command4.ID, quickCommand.Command4State.ToString(), DateTime.Now);


                        // Reloads the device list and clears the tree's change flag, so a second
                        // click without new toggles sends nothing.
                        ProcessPelvotraList();
                        quickCommand.ResetHasChanges();
                    }
                    //TmTreeAlerted
                    else if (sender is TMTreeAlertedPelvotra)
                    {
                        var quickCommand = (TMTreeAlertedPelvotra)sender;

                        // Same change test as the main tree, applied to the alerted-devices tree's
                        // toggles.
                        if ((dbCmd1 != null && dbCmd1.State != quickCommand.Command1State.ToString()) ||
                            (dbCmd1 == null && quickCommand.Command1State.ToString() == "1"))
                            sFinalCommandList.Add(quickCommand.Command1State == 1 ? command1.AssociateONCommand : command1.AssocaiteOFFCommand);
                        if ((dbCmd2 != null && dbCmd2.State != quickCommand.Command2State.ToString()) ||
                            (dbCmd2 == null && quickCommand.Command2State.ToString() == "1"))
                            sFinalCommandList.Add(quickCommand.Command2State == 1 ? command2.AssociateONCommand : command2.AssocaiteOFFCommand);
                        if ((dbCmd3 != null && dbCmd3.State != quickCommand.Command3State.ToString()) ||
                            (dbCmd3 == null && quickCommand.Command3State.ToString() == "1"))
                            sFinalCommandList.Add(quickCommand.Command3State == 1 ? command3.AssociateONCommand : command3.AssocaiteOFFCommand);
                        if ((dbCmd4 != null && dbCmd4.State != quickCommand.Command4State.ToString()) ||
                            (dbCmd4 == null && command4 != null && quickCommand.Command4State.ToString() == "1"))
                            sFinalCommandList.Add(quickCommand.Command4State == 1 ? command4.AssociateONCommand : command4.AssocaiteOFFCommand);

                        // A failed send resets the alerted tree and the shared quick-button state,
                        // and stops before any state is saved.
                        foreach (var c in sFinalCommandList)
                        {
                            if (!SendCommand(c, false, delegate()
                            {
                                tmPelvotraList_resetMultipleQB();
                                tmPelvotraAlerted_reset();
                            }))
                                return;
                        }

                        // Saves all slot states for the device once every queued command has been
                        // sent.
                        tmService.InsertRLDeviceGlobaSettings(devSelected.ID, command1.ID, quickCommand.Command1State.ToString(), DateTime.Now);
                        tmService.InsertRLDeviceGlobaSettings(devSelected.ID, command2.ID, quickCommand.Command2State.ToString(), DateTime.Now);
                        tmService.InsertRLDeviceGlobaSettings(devSelected.ID, command3.ID, quickCommand.Command3State.ToString(), DateTime.Now);
                        if (command4 != null)
                            tmService.InsertRLDeviceGlobaSettings(devSelected.ID, command4.ID, quickCommand.Command4State.ToString(), DateTime.Now);

                        ProcessPelvotraList();
                        quickCommand.ResetHasChanges();
                    }
                    }
                    finally
                    {
                        // A faulted WCF channel is aborted, because Close would throw on it. Any
                        // other state gets a normal Close.
                        if (tmService.State == CommunicationState.Faulted)
                            tmService.Abort();
                        else
                            tmService.Close();
                    }
                }
            }
        }

        #endregion

        #region Devices Events

        /// <devdoc>
        ///    <para>Sends the message to the gprs server using the commands sent</para>
        /// </devdoc>
        private void h_tmPelvotraList_FindClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends the fixed "Find" command to the selected device. Without a selection the click
            // is ignored.
            if (devSelected != null)
            {
                SendCommand("Find",false);
            }
        }

        #endregion Devices Events

        #region Methods And Events

        /// <summary>
        /// Moves the end-date filter to today after midnight. It only does this while the mouse is
        /// not over the window, so it does not change the filter under the user's hands.
        /// </summary>
        private void CheckDayChanges()
        {
            if (!IsMouseOver)
            {
                // Runs only during the hour starting at midnight. It compares just the day of the
                // month. Example: at 00:15 on the 5th with an end date of the 4th, the filter is
                // set to now and the records reload.
                if (DateTime.Now.Hour == 0)
                {
                    if (dtFilterEndDate.SelectedDate.HasValue && DateTime.Now.Day != dtFilterEndDate.SelectedDate.Value.Day)
                    {
                        dtFilterEndDate.SelectedDate = DateTime.Now;
                        InitDisplayRecorts();
                    }
                }
            }
        }

        /// <summary>
        /// Each pass starts at most one new worker per task and reuses none that are still running.
        /// </summary>
        private void h_objMethodTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                #region Communication

                // Turning the timer off first stops a slow pass from overlapping the next Elapsed
                // event. Both the normal path and the catch turn it back on.
                objMethodTimer.Enabled = false;

                // Reconnects to the GPRS server whenever the socket reports it is not connected.
                if (StaticFields.SocketGprsServer.Connected == false)
                {
                    BeginRecievedFromGprsServer();
                }

                // Each finished worker is replaced with a new one and its handlers are wired
                // again. A busy worker is left alone for this tick, and a null field is never
                // filled in here.
                if (bwModemStatus != null)
                {
                    if (bwModemStatus.IsBusy == false)
                    {
                        bwModemStatus = new BackgroundWorker();
                        bwModemStatus.DoWork += h_bwModemStatus_DoWork;
                        bwModemStatus.RunWorkerCompleted += h_bwModemStatus_RunWorkerCompleted;

                        bwModemStatus.RunWorkerAsync();
                    }
                }

                #endregion

                #region Recent Server Activity

                // Same replace-and-start pattern for the recent server activity worker.
                if (bwDisplayRecentMessageServerActivity != null)
                {
                    if (bwDisplayRecentMessageServerActivity.IsBusy == false)
                    {
                        bwDisplayRecentMessageServerActivity = new BackgroundWorker();
                        bwDisplayRecentMessageServerActivity.DoWork +=
                            h_bwDisplayRecentMessageServerActivity_DoWork;
                        bwDisplayRecentMessageServerActivity.RunWorkerCompleted +=
                            h_bwDisplayRecentMessageServerActivity_RunWorkerCompleted;

                        bwDisplayRecentMessageServerActivity.RunWorkerAsync();
                    }
                }

                #endregion

                #region Alert Devices

                // Same replace-and-start pattern for the alerted devices worker.
                if (bwAlertedDevices != null)
                {
                    if (bwAlertedDevices.IsBusy == false)
                    {
                        bwAlertedDevices = new BackgroundWorker();
                        bwAlertedDevices.DoWork += h_bwAlertedDevices_DoWork;
                        bwAlertedDevices.RunWorkerCompleted += h_bwAlertedDevices_RunWorkerCompleted;

                        bwAlertedDevices.RunWorkerAsync();
                    }
                }

                #endregion

                #region Device Activity

                // Runs on the timer thread itself, after the three workers have been started.
                GetDeviceActivity();

                #endregion

                // Turns the timer back on and forces a garbage collection. Any exception here is
                // swallowed so the outer catch does not log it.
                try
                {
                    objMethodTimer.Enabled = true;
                    GC.Collect();
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                // Turns the timer back on even after a failure, so polling goes on, then logs only
                // the exception message.
                objMethodTimer.Enabled = true;
                objMainLogging.Error("An error occured at h_objMethodTimer_Elapsed. " + ex.Message);
            }
        }

        /// <summary>
        /// Marks the alert check finished. It queues ShowHideAlertedDevices on the UI thread only
        /// when a refresh is flagged or some devices are alerted.
        /// </summary>
        private void h_bwAlertedDevices_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bCheckAlertDone = true;
            if (bAlertDeviceNewRefresh || devAlerteds.Count > 0)
            {
                Dispatcher.BeginInvoke(new Action(ShowHideAlertedDevices));
            }
        }

        private void h_bwAlertedDevices_DoWork(object sender, DoWorkEventArgs e)
        {
            // Clears the done flag before the work starts and logs any exception instead of
            // letting it reach the worker.
            bCheckAlertDone = false;
            try
            {
                ShowAlertedDevices();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at h_bwAlertedDevices_DoWork while showing alerted devices. " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the activity-done flag, then loads recent activity, logging rather than
        /// rethrowing any failure.
        /// </summary>
        private void h_bwDisplayRecentMessageServerActivity_DoWork(object sender, DoWorkEventArgs e)
        {
            bCheckRecentActivityDone = false;
            try
            {
                DisplayRecentMessageServerActivity();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at h_bwDisplayRecentMessageServerActivity_DoWork whil displaying recent message server activity. " + ex.Message);
            }
        }

        /// <summary>
        /// Restarts the activity display, decides whether activity counts as refreshed, starts live
        /// tracking when asked, and queues RecomputeActivity.
        /// </summary>
        private void h_bwDisplayRecentMessageServerActivity_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            StartDisplayMessageServerActivity();

            // Activity counts as refreshed only when the last event was a DeviceInfo event, unless
            // live-tracking refresh overrides it below.
            if (nLastEventID == (int)EventTypes.DeviceInfo)
            {
                bHasRefreshedActivity = true;
            }
            else
                bHasRefreshedActivity = false;

            // A pending live-tracking refresh forces the refreshed flag to true. It reuses the
            // existing bwLiveTracking worker, starting it only when idle, instead of creating a
            // new one.
            if (bRefreshLiveTracking)
            {
                bHasRefreshedActivity = true;
                if (bwLiveTracking != null)
                {
                    if (bwLiveTracking.IsBusy == false)
                    {
                        bwLiveTracking.RunWorkerAsync();
                    }
                }
            }
            Dispatcher.BeginInvoke(new Action(RecomputeActivity));
            // The done flag is set last, after RecomputeActivity has been queued.
            bCheckRecentActivityDone = true;
 
        }

        /// <summary>
        /// Sets the modem-done flag, then pushes the status text and icon to the display through a
        /// synchronous Dispatcher call.
        /// </summary>
        private void h_bwModemStatus_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                bCheckModemDone = true;
                Dispatcher.Invoke(new Action<string, string>(SetModemStatusDisplay), sModemStatusValue, sModemIcon);
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at h_bwModemStatus_RunWorkerCompleted. " + ex.Message);
                // If the Dispatcher call throws, the display method is called directly on the
                // current thread as a fallback.
                SetModemStatusDisplay(sModemStatusValue, sModemIcon);
            }
        }

        /// <summary>
        /// Clears the modem-done flag, then refreshes the modem connection data, logging any
        /// exception.
        /// </summary>
        private void h_bwModemStatus_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                bCheckModemDone = false;
                DisplayModemsConnection();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at h_bwModemStatus_DoWork. " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the settings dialog modally for the selected device. Both device and asset lists
        /// reload only when the dialog returns true.
        /// </summary>
        private void h_tmPelvotraList_ControlCenterClick(object sender, RoutedEventArgs e)
        {
            if (devSelected != null)
            {
                IDeviceSettings o = getDeviceSettingsWindow();
                o.Owner = this;
                o.DeviceToUpdate = devSelected.DeviceCore;
                if (o.ShowDialog().Value)
                {
                    ProcessPelvotraList();
                    ProcessAssetList();
                }
            }
        }

        private void h_tmPelvotraList_AnalogFuelCalibrationClick(object sender, RoutedEventArgs e)
        {
            if (devSelected != null)
            {
                showAnalogFuelCalibration(devSelected.DeviceCore);
            }
        }

        /// <summary>
        /// Opens the analog fuel setup window without blocking and subscribes AnalogSettingsUpdated
        /// to its settings-updated event.
        /// </summary>
        private void showAnalogFuelCalibration(Device device)
        {
            var o = new DeviceAnalogFuelSetupDialog();
            o.Owner = this;
            o.OnSettingsUpdated += AnalogSettingsUpdated;
            o.DeviceToUpdate = device;
            o.Show();
        }

        #region New 20/02/2013

        #region PelvotraList Assigned Device

        /// <summary>
        /// The sender must be a boxed int holding a group ID. A value above zero unchecks assets in
        /// that group. Zero or below unchecks assets with no group.
        /// </summary>
        private void h_tmVehicleList_ItemGroupUnchecked(object sender, RoutedEventArgs e)
        {
            if ((int) sender > 0)
            {
                var buss = from dgrp in bussDisplayList where dgrp.AssetCore.Group == (int)sender select dgrp;
                foreach (var b in buss)
                {
                    b.IsChecked = false;
                }
            }
            else
            {
                var buss = from dgrp in bussDisplayList where dgrp.AssetCore.Group == null select dgrp;
                foreach (var b in buss)
                {
                    b.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Mirror of the uncheck handler: a positive ID checks assets in that group, and any other
        /// value checks ungrouped assets.
        /// </summary>
        private void h_tmVehicleList_ItemGroupChecked(object sender, RoutedEventArgs e)
        {

            if ((int)sender > 0)
            {
                var buss = from dgrp in bussDisplayList where dgrp.AssetCore.Group == (int)sender select dgrp;
                foreach (var b in buss)
                {
                    b.IsChecked = true;
                }
            }
            else
            {
                var buss = from dgrp in bussDisplayList where dgrp.AssetCore.Group == null select dgrp;
                foreach (var b in buss)
                {
                    b.IsChecked = true;
                }
            }

        }

        /// <summary>
        /// The sender must be a boxed int group ID. Every device in each matching assigned group is
        /// unchecked, and groups with a null device list are skipped.
        /// </summary>
        private void h_tmPelvotraList_ItemGroupUnchecked(object sender, RoutedEventArgs e)
        {
            var device = from dgrp in devGroupDisplayAssigned where dgrp.ID == (int)sender select dgrp;

            foreach (var d in device)
            {
                if (d.Devices != null)
                {
                    foreach (var de in d.Devices)
                    {
                        de.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Checks every device in each assigned group whose ID matches the boxed int sender.
        /// </summary>
        private void h_tmPelvotraList_ItemGroupChecked(object sender, RoutedEventArgs e)
        {
            var device = from dgrp in devGroupDisplayAssigned where dgrp.ID == (int) sender select dgrp;

            foreach (var d in device)
            {
                if (d.Devices != null)
                {
                    foreach (var de in d.Devices)
                    {
                        de.IsChecked = true;
                    }
                }
            }
        }

        #endregion PelvotraList Assigned Device

        #region PelvotraList UnassignedDevice

        /// <summary>
        /// Checks every device in each unassigned group whose ID matches the sender, skipping
        /// groups with no device list.
        /// </summary>
        private void h_tmUnassignedPelvotraList_ItemGroupChecked(object sender, RoutedEventArgs e)
        {
            var device = from dgrp in devGroupUnassigned where dgrp.ID == (int) sender select dgrp;

            foreach (var d in device)
            {
                if (d.Devices != null)
                {
                    foreach (var de in d.Devices)
                    {
                        de.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Unchecks every device in each unassigned group whose ID matches the sender.
        /// </summary>
        private void h_tmUnassignedPelvotraList_ItemGroupUnchecked(object sender, RoutedEventArgs e)
        {
            var device = from dgrp in devGroupUnassigned where dgrp.ID == (int)sender select dgrp;

            foreach (var d in device)
            {
                if (d.Devices != null)
                {
                    foreach (var de in d.Devices)
                    {
                        de.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the Find button, starts live tracking if idle, removes map markers for devices
        /// that are no longer shown, and syncs the live-tracking window.
        /// </summary>
        private void h_tmUnassignedPelvotraList_ItemChecked(object sender, RoutedEventArgs e)
        {
            // With items checked, the button is enabled only if the user holds the live-tracking
            // view privilege, and it shows the multi-find text. With nothing checked it is
            // disabled and reset to the Find resource.
            if (tmUnassignedPelvotraList.HasCheckedItems)
            {
                btnFindLiveTracking.IsEnabled = StaticFields.SecToken.HasAccess(((int) Privilege.LivetrackingView).ToString());
                btnFindLiveTracking.Content = tmUnassignedPelvotraList.MultipleFindString;
            }
            else
            {
                btnFindLiveTracking.IsEnabled = false;
                btnFindLiveTracking.Content = FindResource("Find").ToString();
            }

            if (bwLiveTracking != null)
            {
                if (bwLiveTracking.IsBusy == false)
                {
                    bwLiveTracking.RunWorkerAsync();
                }
            }

            var devListChecked = devUnassignedDisplayList.Where(d => d.IsChecked).ToArray(); // get all checked items
            var devListUnchecked = devUnassignedDisplayList.Where(d => !d.IsChecked).ToArray(); // get all unchecked items

            //REMOVE unchecked devices on map
            if (devListUnchecked != null && devListUnchecked.Count() > 0)
            {
                // For each unchecked device, removes only the first marker whose shape is exactly
                // CustomMarker and owned by that device.
                for (int i = 0; i < devListUnchecked.Length; i++)
                {
                    var dvRemove = devListUnchecked[i];
                    var objRemoveMarker =
                        MainMap_LiveTrack.Markers.Where(
                            m =>m.Shape.GetType() == typeof(CustomMarker) && ((CustomMarker) m.Shape).DeviceIdOwner == dvRemove.DeviceCore.ID).
                            FirstOrDefault();

                    if (objRemoveMarker != null)
                    {
                        MainMap_LiveTrack.Markers.Remove(objRemoveMarker);
                    }
                }
            }

            //REMOVE devices on map
            int[] checkedIDs = new int[devListChecked.Count()];

            // When some devices are checked, removes every non-asset CustomMarker whose owner is
            // not in the checked set, including markers of devices outside this list. Example:
            // checked IDs {7, 9}: a device marker for 12 is removed, and an asset marker is kept.
            // With nothing checked this step is skipped.
            if (devListChecked.Count() > 0)
            {
                for (int cntr = 0; cntr < devListChecked.Count(); cntr++)
                    checkedIDs[cntr] = devListChecked[cntr].DeviceCore.ID;
                var objMarkerToBeRemove =
                    MainMap_LiveTrack.Markers.Where(
                        mrk =>
                        mrk.Shape.GetType() == typeof (CustomMarker) &&
                        !checkedIDs.Contains(((CustomMarker) mrk.Shape).DeviceIdOwner)&&!((CustomMarker)mrk.Shape).IsAsset).ToArray();

                for (int cntr = 0; cntr < objMarkerToBeRemove.Count(); cntr++)
                {
                    MainMap_LiveTrack.Markers.Remove(objMarkerToBeRemove[cntr]);
                }
            }

            // Only a visible live-tracking window is updated. Checked assigned and unassigned
            // devices are added if not already present, and unchecked devices are not removed from
            // it.
            if (fLiveTracking != null && fLiveTracking.IsVisible)
            {
                var devChecked = devAssignedDisplayList.Where(d => d.IsChecked);
                var uDevChecked = devUnassignedDisplayList.Where(d => d.IsChecked);

                foreach (var d in devChecked)
                {
                    if (fLiveTracking.DeviceSelected.Contains(d) == false)
                    {
                        fLiveTracking.DeviceSelected.Add(d);
                    }
                }

                foreach (var d in uDevChecked)
                {
                    if (fLiveTracking.DeviceSelected.Contains(d) == false)
                    {
                        fLiveTracking.DeviceSelected.Add(d);
                    }
                }
                // Reloads the window's views and device activity after the selection list has been
                // extended.
                fLiveTracking.LoadWindows();
                fLiveTracking.RefreshDeviceActivity();
            }
        }

        #endregion PelvotraList UnassignedDevice

        #endregion

        #endregion Methods And Events
    }
}
