/*
 * Keeps the satellite map version current from a remote settings document, opens device windows
 * from the list menus, and handles quick-command buttons when the device lists lose focus.
 * getM1FleetSettings first applies the version stored in the app config, then downloads JSON on a
 * background worker, and on completion sets the provider version and writes it back to the config
 * file. The reset methods share one pattern: clear the list's change flag, map button slots 1 to 4
 * to setting IDs through StaticFields.QuickCommandButtonsSettings, then copy each matching
 * setting's State into Command1State to Command4State, using 0 when none matches. They read
 * devSelected or selectedTreeItem, so one must be set before they run.
 */
#region References
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Provider;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using Xceed.Wpf.DataGrid;
#endregion
namespace Pelvotra.M1.Win.Client {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        #region Private Methods
        /// <summary>
        /// Runs in two phases: a synchronous read of the stored version, then an asynchronous
        /// download whose result is applied on completion.
        /// </summary>
        private void getM1FleetSettings() {
            // Load settings
            if(ConfigurationManager.AppSettings["gmapsattelliteversion"] != null) {
                // Applying the stored value at once means maps use the last known version even if
                // the download below fails or has not finished yet.
                GoogleSatelliteMapProvider.BASE_VERSION = ConfigurationManager.AppSettings["gmapsattelliteversion"].ToString();
            }

            // DoWork runs off the UI thread, so it only downloads; parsing and the config write
            // happen in RunWorkerCompleted, which is raised on the thread that started the worker.
            BackgroundWorker workerCheckVersion = new BackgroundWorker();
            workerCheckVersion.DoWork += (sender, e) => {
                string remoteVersion = null;
                using(WebClient client = new WebClient()) {
                    try {
                        // Every download failure is caught and logged here, so DoWork never throws
                        // and e.Result is null whenever nothing usable arrived.
                        string rawContent = client.DownloadString(StaticFields.M1FleetSettingsUrl);
                        if(!string.IsNullOrEmpty(rawContent)) {
                            remoteVersion = rawContent;
                        }
                    }
                    catch(Exception exc) {
                        objMainLogging.Error("Cannot download M1FE Settings: " + exc.Message);
                    }
                }
                // Null for a failed or empty download; the completion handler treats both the same
                // and stops.
                e.Result = remoteVersion;
            };
            workerCheckVersion.RunWorkerCompleted += (sender, e) => {
                // Broken connection, skip
                string remoteVersion = (string)e.Result;
                // An empty string is rejected as well as null, since DownloadString can return ""
                // without throwing.
                if(string.IsNullOrEmpty(remoteVersion)) {
                    return;
                }

                // Broken JSON, skip
                JObject json;
                try {
                    // Malformed JSON raises JsonReaderException, which is logged before the
                    // handler returns without changing anything.
                    json = JObject.Parse(remoteVersion);
                }
                catch(Newtonsoft.Json.JsonReaderException exc) {
                    objMainLogging.Error("Cannot parse M1FE Settings: " + exc.Message);
                    return;
                }
                // A missing "gmsversion" key gives a null token, which the string cast turns into
                // null, so the version is left unchanged.
                string gmsVersion = (string)json["gmsversion"];
                if(string.IsNullOrEmpty(gmsVersion)) {
                    return;
                }

                // Only the file name of the running assembly is passed on, not its full path.
                string assemblyName = System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location);

                // The provider version is set before the save, so a failed save still leaves the
                // running application on the new version for this session.
                try {
                    // Set in application
                    GoogleSatelliteMapProvider.BASE_VERSION = gmsVersion;

                    // Save settings
                    System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(assemblyName);
                    // KeyValueConfigurationCollection.Add on an existing key appends the new value
                    // after a comma, so the old entry is removed first to keep a single value.
                    config.AppSettings.Settings.Remove("gmapsattelliteversion");
                    config.AppSettings.Settings.Add("gmapsattelliteversion", gmsVersion);
                    // Writes the .config file; errors such as a missing write permission land in
                    // the catch below and are only logged.
                    config.Save();
                }
                catch(Exception exc) {
                    objMainLogging.Error("Error on MainWindow.getM1FleetSettings.RunWorkerCompletedEventArgs: " + exc.Message + " " + exc.StackTrace);
                }
            };

            // Lets do this!
            workerCheckVersion.RunWorkerAsync();
        }
        /// <summary>
        /// The clicked menu item's name decides the target: mnuGroupAccount assigns the selected
        /// group, mnuAccount the selected device; if neither matches, the dialog opens with neither
        /// set.
        /// </summary>
        private void h_tmPelvotraList_AccountAssign(object sender, RoutedEventArgs e) {
            AssignAccount aa = new AssignAccount();
            if(devGroupSelected != null && ((MenuItem)sender).Name == "mnuGroupAccount") {
                aa.DeviceGroup = devGroupSelected;
            }
            else if(devSelected != null && ((MenuItem)sender).Name == "mnuAccount") {
                aa.Device = devSelected;
            }
            aa.Owner = this;
            // Both lists are reloaded only when the dialog returns true, so a cancelled assignment
            // leaves them untouched.
            if(aa.ShowDialog().Value) {
                ProcessPelvotraList();
                ProcessAssetList();
            }
        }
        /// <summary>
        /// Opens a non-modal window with the selected device and the current start and end filters,
        /// taken at the moment of the click.
        /// </summary>
        private void h_tmPelvotraList_AnalogClick(object sender, RoutedEventArgs e) {
            AnalogDataReading adr = new AnalogDataReading {
                SelectedDevice = devSelected,
                StartFilter = dtStartFilter,
                EndFilter = dtEndFilter
            };
            adr.Show();
        }
        /// <summary>
        /// Same pattern as the analog window: non-modal, seeded with the device and the date filter
        /// values of that moment.
        /// </summary>
        private void h_tmPelvotraList_TempSensorClick(object sender, RoutedEventArgs e) {
            TempSensorReading tsr = new TempSensorReading() {
                SelectedDevice = devSelected,
                StartFilter = dtStartFilter,
                EndFilter = dtEndFilter,
            };

            tsr.Show();
        }

        /// <summary>
        /// Joins the first two entries of dbStatus into one message; dbStatus needs at least two
        /// entries or this throws.
        /// </summary>
        private void h_bwCheckSizeDB_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            MessageBox.Show(dbStatus[0] + dbStatus[1]);
        }

        /// <summary>
        /// Sets up an MTOM binding whose buffer size and maximum received size both equal
        /// int.MaxValue (2147483647).
        /// </summary>
        private void h_bwCheckSizeDB_DoWork(object sender, DoWorkEventArgs e) {
            EndpointAddress CoreService = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = System.Text.Encoding.UTF8;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = 2147483647;
        }

        /// <summary>
        /// Rebinds the activity list view to the alActivityDevice collection.
        /// </summary>
        private void UpdateLActivityDevice() {
            lvActivityDevice.ItemsSource = alActivityDevice;
        }
        /// <summary>
        /// Prompts once when either the main or the alerted list holds unsent quick-command
        /// changes, then always reverts the multiple quick-button selection to stored values.
        /// </summary>
        private void h_tmPelvotraList_LostFocus(object sender, RoutedEventArgs e) {
            bool bTL = tmPelvotraList.HasChanges, bTA = tmPelvotraAlerted.HasChanges;

            if(bTL || bTA) {
                // The flag is set before the message box, so a nested LostFocus raised while the
                // prompt is showing skips the prompt.
                if(!bAlreadyDetectedChanges) {
                    bAlreadyDetectedChanges = true;
                    // Yes sends each list that has changes; No discards both by reloading states
                    // from the selected device's stored settings.
                    if(MessageBox.Show(FindResource("MadeChangesInDevice").ToString(),FindResource("Warning").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {
                        if(bTL) {
                            tmPelvotraList.trigger_btnSend_Click(this, null);
                        }
                        if(bTA) {
                            tmPelvotraAlerted.trigger_btnSend_Click(this, null);
                        }
                    }
                    else {
                        tmPelvotraList_reset();
                        tmPelvotraAlerted_reset();
                    }
                }
            }

            // Revert everything to db values
            tmPelvotraList_resetMultipleQB();

            // Cleared at the end so the next focus loss can prompt again.
            bAlreadyDetectedChanges = false;
        }

        /// <summary>
        /// Restores the main list's four button states from devSelected's stored quick-button
        /// settings and clears its change flag.
        /// </summary>
        private void tmPelvotraList_reset() {
            // Holds the stored device setting found for each of the four button slots; null when
            // the device has none for that slot.
            RL_Device_GlobalSetting dvgs1, dvgs2, dvgs3, dvgs4;
            try {
                tmPelvotraList.ResetHasChanges();

                // Get state
                int nQBId1 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 1).Select(p => p.ID).FirstOrDefault();
                // Each slot number (1 to 4) maps to a setting ID; an unconfigured slot yields 0
                // from FirstOrDefault.
                int nQBId2 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 2).Select(p => p.ID).FirstOrDefault();
                int nQBId3 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 3).Select(p => p.ID).FirstOrDefault();
                int nQBId4 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 4).Select(p => p.ID).FirstOrDefault();

                // With slot 2 mapped to ID 0 because it is unconfigured, dvgs2 matches only a
                // device setting whose SettingsID is 0, usually none, giving state 0.
                dvgs1 = devSelected.QuickButtonsSettings.Where(dvgbl => dvgbl.SettingsID == nQBId1).FirstOrDefault();
                dvgs2 = devSelected.QuickButtonsSettings.Where(dvgbl => dvgbl.SettingsID == nQBId2).FirstOrDefault();
                dvgs3 = devSelected.QuickButtonsSettings.Where(dvgbl => dvgbl.SettingsID == nQBId3).FirstOrDefault();
                dvgs4 = devSelected.QuickButtonsSettings.Where(dvgbl => dvgbl.SettingsID == nQBId4).FirstOrDefault();
                // State is stored as text and parsed here; only NullReferenceException is caught,
                // so a non-numeric State propagates to the caller.
                if(dvgs1 != null) {
                    tmPelvotraList.Command1State = int.Parse(dvgs1.State);
                }
                else {
                    tmPelvotraList.Command1State = 0;
                }
                if(dvgs2 != null) {
                    tmPelvotraList.Command2State = int.Parse(dvgs2.State);
                }
                else {
                    tmPelvotraList.Command2State = 0;
                }
                if(dvgs3 != null) {
                    tmPelvotraList.Command3State = int.Parse(dvgs3.State);
                }
                else {
                    tmPelvotraList.Command3State = 0;
                }
                if(dvgs4 != null) {
                    tmPelvotraList.Command4State = int.Parse(dvgs4.State);
                }
                else {
                    tmPelvotraList.Command4State = 0;
                }
            }
            catch(NullReferenceException nreexc) {
                // Reached when devSelected or its settings are null; ResetHasChanges has already
                // run, and any states assigned before the failure stay set.
                objMainLogging.Error("An error occured while tmPelvotraList_reset: " + nreexc.Message + nreexc.StackTrace);
            }
        }
        /// <summary>
        /// Same restore as the main list, for the alerted list, still reading from devSelected.
        /// </summary>
        private void tmPelvotraAlerted_reset() {
            RL_Device_GlobalSetting dvgs1, dvgs2, dvgs3, dvgs4;
            try {
                tmPelvotraAlerted.ResetHasChanges();

                // Get state
                int nQBId1 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 1).Select(p => p.ID).FirstOrDefault();
                int nQBId2 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 2).Select(p => p.ID).FirstOrDefault();
                int nQBId3 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 3).Select(p => p.ID).FirstOrDefault();
                int nQBId4 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 4).Select(p => p.ID).FirstOrDefault();

                dvgs1 = devSelected.QuickButtonsSettings.Where(dvgbl => dvgbl.SettingsID == nQBId1).FirstOrDefault();
                dvgs2 = devSelected.QuickButtonsSettings.Where(dvgbl => dvgbl.SettingsID == nQBId2).FirstOrDefault();
                dvgs3 = devSelected.QuickButtonsSettings.Where(dvgbl => dvgbl.SettingsID == nQBId3).FirstOrDefault();
                dvgs4 = devSelected.QuickButtonsSettings.Where(dvgbl => dvgbl.SettingsID == nQBId4).FirstOrDefault();
                if(dvgs1 != null) {
                    tmPelvotraAlerted.Command1State = int.Parse(dvgs1.State);
                }
                else {
                    tmPelvotraAlerted.Command1State = 0;
                }
                if(dvgs2 != null) {
                    tmPelvotraAlerted.Command2State = int.Parse(dvgs2.State);
                }
                else {
                    tmPelvotraAlerted.Command2State = 0;
                }
                if(dvgs3 != null) {
                    tmPelvotraAlerted.Command3State = int.Parse(dvgs3.State);
                }
                else {
                    tmPelvotraAlerted.Command3State = 0;
                }
                if(dvgs4 != null) {
                    tmPelvotraAlerted.Command4State = int.Parse(dvgs4.State);
                }
                else {
                    tmPelvotraAlerted.Command4State = 0;
                }
            }
            catch(NullReferenceException nreexc) {
                objMainLogging.Error("An error occured on tmPelvotraAlerted_reset: " + nreexc.Message + nreexc.StackTrace);
            }
        }

        /// <summary>
        /// Delegates to the shared tree reset with the vehicle list.
        /// </summary>
        private void tmVehicleList_reset() {
            tmAssetList_reset(tmVehicleList);
        }
        /// <summary>
        /// Works for any tree list passed in, but always reads the stored states from
        /// selectedTreeItem, not from devSelected.
        /// </summary>
        private void tmAssetList_reset(TMTreeVehicles tmList) {
            RL_Device_GlobalSetting dvgs1, dvgs2, dvgs3, dvgs4;
            try {
                tmList.ResetHasChanges();

                // Get state
                int nQBId1 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 1).Select(p => p.ID).FirstOrDefault();
                int nQBId2 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 2).Select(p => p.ID).FirstOrDefault();
                int nQBId3 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 3).Select(p => p.ID).FirstOrDefault();
                int nQBId4 = StaticFields.QuickCommandButtonsSettings.Where(p => p.AppSettingsValue == 4).Select(p => p.ID).FirstOrDefault();

                // Uses the tree item's QuickButtonSettings collection; the same ID 0 fallback for
                // unconfigured slots applies as in the device resets.
                dvgs1 = selectedTreeItem.QuickButtonSettings.Where(dvgbl => dvgbl.SettingsID == nQBId1).FirstOrDefault();
                dvgs2 = selectedTreeItem.QuickButtonSettings.Where(dvgbl => dvgbl.SettingsID == nQBId2).FirstOrDefault();
                dvgs3 = selectedTreeItem.QuickButtonSettings.Where(dvgbl => dvgbl.SettingsID == nQBId3).FirstOrDefault();
                dvgs4 = selectedTreeItem.QuickButtonSettings.Where(dvgbl => dvgbl.SettingsID == nQBId4).FirstOrDefault();
                if(dvgs1 != null) {
                    tmList.Command1State = int.Parse(dvgs1.State);
                }
                else {
                    tmList.Command1State = 0;
                }
                if(dvgs2 != null) {
                    tmList.Command2State = int.Parse(dvgs2.State);
                }
                else {
                    tmList.Command2State = 0;
                }
                if(dvgs3 != null) {
                    tmList.Command3State = int.Parse(dvgs3.State);
                }
                else {
                    tmList.Command3State = 0;
                }
                if(dvgs4 != null) {
                    tmList.Command4State = int.Parse(dvgs4.State);
                }
                else {
                    tmList.Command4State = 0;
                }
            }
            catch(NullReferenceException nreexc) {
                // The message names the vehicle list whichever tree list was passed; a null
                // selectedTreeItem ends here after the change flag was already cleared.
                objMainLogging.Error("An error occured on tmVehicleList_reset: " + nreexc.Message + nreexc.StackTrace);
            }
        }
        #endregion
    }
}
