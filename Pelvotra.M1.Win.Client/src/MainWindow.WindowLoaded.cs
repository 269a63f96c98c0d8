/*
 * Prepares the main window once WPF has loaded it. It reads the logged-in user, permission token,
 * language, units and quick-command settings from StaticFields, and uses them to set labels, menu
 * visibility and which controls are enabled. Every device and asset tree, and the report list, is
 * wired to a small set of shared handler families, so one handler often serves several trees. It
 * then sets default date ranges, limits the map type choices, and drops the maps to cache-only
 * tiles when no connection is found. Last, it starts the live-tracking background worker and binds
 * the assigned-device group collection. Order matters in a few places: language resources come
 * before every resource lookup, and the last tab is restored before the tab-change handler is
 * attached.
 */
#region Using Directives
using System;
using System.Linq;
using System.Data;
using System.Data.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using System.Windows.Media.Animation; 
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using Microsoft.Win32;

using Pelvotra.M1.Core;

using System.Security.Cryptography;
using System.Reflection;

using System.Data.SqlClient;
using System.Data.OleDb;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls.DataVisualization.Charting;
using Xceed.Wpf.DataGrid;


using Pelvotra.M1.Communication;
using System.Windows.Controls.Primitives;

using Xceed.Wpf.DataGrid.Views;

using System.ServiceProcess;
using System.ServiceModel;

using System.Net.NetworkInformation;
using Newtonsoft.Json;
#endregion

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Event Handlers
        /// <summary>
        /// Runs on the window's Loaded event. It dereferences StaticFields.LoggedUser and
        /// StaticFields.SecToken with no null checks, so both must be set before the window loads,
        /// or the first use throws NullReferenceException.
        /// </summary>
        void h_MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            getM1FleetSettings();

            bFirstFill = true;

            // The update label is shown only when UpdateStatus exists and its ClientUpdate flag is
            // true. A null status collapses the label, the same as a false flag, so a missing
            // update check never shows it.
            if (StaticFields.UpdateStatus != null)
            {
                if (StaticFields.UpdateStatus.ClientUpdate)
                    lblUpdatesAvailable.Visibility = System.Windows.Visibility.Visible;
                else
                    lblUpdatesAvailable.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
                lblUpdatesAvailable.Visibility = System.Windows.Visibility.Collapsed;

            // Copies the logged user's id into StaticFields.UserID, so later code can read the id
            // without going through LoggedUser.
            StaticFields.UserID = StaticFields.LoggedUser.User_ID;

            // The comparison lowercases the name first, so "Admin" and "ADMINISTRATOR" also get
            // the accounts menu. Every other user gets Hidden rather than Collapsed, which keeps
            // the menu's layout space.
            if (StaticFields.LoggedUser.Username.ToLower() == "admin" ||
                StaticFields.LoggedUser.Username.ToLower() == "administrator")
            {
                mnuAccounts.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                mnuAccounts.Visibility = System.Windows.Visibility.Hidden;
            }

            // Every FindResource call in this handler comes after this call and SetFlowDirection,
            // so those lookups read from the resources for the selected language.
            Utilities.SetLanguageResource(this, StaticFields.LanguageSelected);
            SetFlowDirection();

            // KPH and KM both use the "kph" resource and MPH uses "mph". Any other MeasurementType
            // value matches no case, so sMainSpeedDisplay keeps whatever value it already held.
            switch (StaticFields.MeasurementType)
            {
                case (int)UnitType.KPH:
                    sMainSpeedDisplay = this.FindResource("kph").ToString();
                    break;
                case (int)UnitType.KM:
                    sMainSpeedDisplay = this.FindResource("kph").ToString();
                    break;
                case (int)UnitType.MPH:
                    sMainSpeedDisplay = this.FindResource("mph").ToString();
                    break;
            }

            // With no quick-command settings, all four button labels fall back to the
            // DefCommandLabel resource text followed by the slot digit. FindResource returns an
            // object, so the + concatenates its string form with "1" to "4".
            if (StaticFields.QuickCommandButtonsSettings.Count <= 0)
            {
                tmPelvotraList.Command1Label = this.FindResource("DefCommandLabel") + "1";
                tmPelvotraList.Command2Label = this.FindResource("DefCommandLabel") + "2";
                tmPelvotraList.Command3Label = this.FindResource("DefCommandLabel") + "3";
                tmPelvotraList.Command4Label = this.FindResource("DefCommandLabel") + "4";
            }
            else
            {
                // Each slot takes the first setting whose AppSettingsValue equals the slot number,
                // so with duplicates the first one wins. A slot with no match gets an empty label
                // rather than the default. For example, settings for slots 1 and 3 only leave
                // buttons 2 and 4 blank.
                GlobalSetting globalSettingsObj1 = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 1).FirstOrDefault();
                GlobalSetting globalSettingsObj2 = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 2).FirstOrDefault();
                GlobalSetting globalSettingsObj3 = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 3).FirstOrDefault();
                GlobalSetting globalSettingsObj4 = StaticFields.QuickCommandButtonsSettings.Where(d => d.AppSettingsValue == 4).FirstOrDefault();

                tmPelvotraList.Command1Label = globalSettingsObj1 != null ? globalSettingsObj1.CurrentDescription : string.Empty;
                tmPelvotraList.Command2Label = globalSettingsObj2 != null ? globalSettingsObj2.CurrentDescription : string.Empty;
                tmPelvotraList.Command3Label = globalSettingsObj3 != null ? globalSettingsObj3.CurrentDescription : string.Empty;
                tmPelvotraList.Command4Label = globalSettingsObj4 != null ? globalSettingsObj4.CurrentDescription : string.Empty;
            }

            // Reads StaticFields.IsUpdatesAvailable, which is a separate flag from
            // UpdateStatus.ClientUpdate used for the label above. The menu item and the label can
            // therefore disagree. The item is built in code and appended to the end of the Help
            // menu.
            if (StaticFields.IsUpdatesAvailable)
            {
                System.Windows.Controls.MenuItem menuItemUpdatesAvailable = new System.Windows.Controls.MenuItem();
                menuItemUpdatesAvailable.Header = this.FindResource("Updates").ToString();
                menuItemUpdatesAvailable.Click += new RoutedEventHandler(h_mnuItemUpdatesAvailable_Click);
                mnuHelp.Items.Add(menuItemUpdatesAvailable);
            }

            lblUsername.Text = StaticFields.LoggedUser.Username;

            // Each permission check passes the enum member's integer value as a string to
            // SecToken.HasAccess. For example, if CanAddDevice had the value 3, the token would be
            // asked about "3". Denied controls stay visible but disabled.
            btnAddFuelRecord.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.DataEntry).ToString());
            btnAddGroup.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.CanAddDevice).ToString());
            btnAddDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.CanAddDevice).ToString());

            // The chained assignment gives all five add menus the result of one CanAddDevice
            // check. This is the same permission that gates btnAddGroup and btnAddDevAsset.
            mnuAddMultipleDevice.IsEnabled = mnuAddOtherAsset.IsEnabled = mnuAddPersonnel.IsEnabled = mnuAddVehicle.IsEnabled =
            mnuAddPelvotra.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.CanAddDevice).ToString());

            // Modem settings and the two user-management menus each depend on their own single
            // permission.
            mnuModem.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.CanSetModems).ToString());
            mnuUser.IsEnabled = mnuUserGroup.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.CanAddUser).ToString());

            mnuImportFrmPrevious.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.CanImportSystem).ToString());
            mnuFleetData.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.CanImportFleet).ToString());

            // Trip-summary export and app settings are gated separately, so a user may be able to
            // export reports without reaching settings, or the reverse.
            btnExportTripSummary.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.CanExportReports).ToString());
            mnuAppSettings.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.CanAccessAppSettings).ToString());

            mnuQButtons.IsEnabled = StaticFields.SecToken.HasAccess(((int)AdministratorPermission.CanSetQuickCommands).ToString());

            // The text is the "Refresh" resource, then ": ", then the "On" or "Off" resource in
            // upper case. bIsAutoRefresh is set in the same branch, so the flag and the text
            // always agree after load. When the group box does not hold mouse capture, refresh
            // starts On.
            if (grbLocationReports.IsMouseCaptured) //was true in the beginning always so it is manually set
            {
                txtAutoRefresh.Text = this.FindResource("Refresh").ToString() + ": " + this.FindResource("Off").ToString().ToUpper();
                bIsAutoRefresh = false;
            }
            else
            {
                txtAutoRefresh.Text = this.FindResource("Refresh").ToString() + ": " + this.FindResource("On").ToString().ToUpper();
                bIsAutoRefresh = true;
            }

            // The live-tracking Find button starts disabled, with its localized caption already
            // set.
            btnFindLiveTracking.IsEnabled = false;
            btnFindLiveTracking.Content = this.FindResource("Find").ToString();

            // Show is non-modal, so loading continues while the welcome window is open. That
            // window gets a reference back to this one through MainWin.
            if (StaticFields.ShowWelcome)
            {
                WelcomeWindow welcomeWin = new WelcomeWindow { MainWin = this };
                welcomeWin.Show();
            }

            // The last tab is restored before h_tbInformation_SelectionChanged is attached further
            // down, so this restore does not run that handler.
            tbInformation.SelectedIndex = StaticFields.LastTabSelected;

            // Empties the legend of each of the eight chart series.
            chrtcolDistance.LegendItems.Clear();
            chrtcolTotalTrips.LegendItems.Clear();
            chrtcolTripTime.LegendItems.Clear();
            chrtcolIdleTime.LegendItems.Clear();
            chrtcolFuelConsumedVehicle.LegendItems.Clear();
            chrtcolFuelCost.LegendItems.Clear();
            chrtcolFuelRecords.LegendItems.Clear();
            chrtcolFuelPurchasedVehicle.LegendItems.Clear();

            // Shows the version number of the executing assembly.
            lblVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString() ?? "";

            /*Tree View binding*/
            tmPelvotraAlerted.BindTree(devAlerteds);
            // The two alert trees are bound to their collections before any of their events are
            // wired below.
            tvAlertedAsset.BindTree(assAlerteds);

            // The timer is hooked up only if it was created before this point. Setting Enabled to
            // true starts it, so its Elapsed handler can fire while the rest of this method runs.
            if (objMethodTimer != null)
            {
                objMethodTimer.Elapsed += new System.Timers.ElapsedEventHandler(h_objMethodTimer_Elapsed);
                objMethodTimer.Enabled = true;
            }

            // Replaces the device activity collection with a new, empty one each time this handler
            // runs.
            alActivityDevice = new ObservableCollection<DeviceActivity>();

            // Gets the server time zone before the combo boxes and lists below are filled.
            GetServerTimeZone();

            InitOverSpeedingSummaryList();
            FillDeviceActivitySearch();

            FillLanguageCombo();
            FillFilterCombo();
            FillClearMarkerType();
            FillMapMode();

            FillViewDeviceFilter();

            FillActivity();
            // If InternetGetConnectedState reports no connection, or the call throws, both maps
            // and the map-mode combo switch to CacheOnly, so tiles come only from the local cache.
            // When connected, the mode is left as it was. ieFlags is passed by ref to receive the
            // connection flags.
            try
            {                
                bool Conn = Utilities.InternetGetConnectedState(ref ieFlags, 0);
                if (Conn == false)
                {
                    MainMap.Manager.Mode = AccessMode.CacheOnly;
                    MainMap_LiveTrack.Manager.Mode = AccessMode.CacheOnly;
                    cboMapModeType_Copy.SelectedValue = AccessMode.CacheOnly; 
                }
            }
            catch
            {
                MainMap.Manager.Mode = AccessMode.CacheOnly;
                MainMap_LiveTrack.Manager.Mode = AccessMode.CacheOnly;
                cboMapModeType_Copy.SelectedValue = AccessMode.CacheOnly;
            }

            FillLiveTrackComboView();
            FillInactivityType();

            // Selects the first device filter entry before ProcessAssetList runs.
            cboViewDeviceFilter.SelectedIndex = 0;

            ProcessAssetList();

            // This worker gets only a DoWork handler, and this method does not start it.
            bwGetDeviceActivity = new BackgroundWorker();
            bwGetDeviceActivity.DoWork += new DoWorkEventHandler(h_bwGetDeviceActivity_DoWork);

            // The h_tmVehicleList_* handlers are shared by the vehicle, personnel, other-asset and
            // alerted-asset trees, so any change to one of them affects all four. ItemUnchecked
            // uses the same handler as ItemChecked, so that handler must work out the new check
            // state itself.
            tmVehicleList.SelectedDeviceAssetChanged += new DSelectedDeviceAssetChanged(h_tmVehicleList_SelectedDeviceAssetChanged);
            tmVehicleList.ItemChecked += new RoutedEventHandler(h_tmVehicleList_ItemChecked);
            tmVehicleList.ItemUnchecked += new RoutedEventHandler(h_tmVehicleList_ItemChecked);
            tmVehicleList.ItemGroupChecked += new RoutedEventHandler(h_tmVehicleList_ItemGroupChecked);
            tmVehicleList.ItemGroupUnchecked += new RoutedEventHandler(h_tmVehicleList_ItemGroupUnchecked);
            tmVehicleList.FindClick += new RoutedEventHandler(h_tmVehicleList_FindClick);
            tmVehicleList.GroupFindClick += new RoutedEventHandler(h_tmVehicleList_GroupFindClick);
            tmVehicleList.SendCommandClick += new DSendCommand(h_tmVehicleList_SendCommandClick);
            tmVehicleList.GroupSendCommandClick += new DSendCommand(h_tmVehicleList_GroupSendCommandClick);
            tmVehicleList.ControlCenterClick += new RoutedEventHandler(h_tmVehicleList_ControlCenterClick);
            tmVehicleList.ClearAlertsClick += new RoutedEventHandler(h_tmVehicleList_ClearAlertsClick);
            tmVehicleList.AlertsClick += new RoutedEventHandler(h_tmVehicleList_AlertsClick);
            // Group add-item requests from the vehicle tree go to the same handler as those from
            // tmPelvotraList.
            tmVehicleList.GroupAddNewItemClick += new RoutedEventHandler(h_tmPelvotraList_GroupAddNewItemClick); //this is not a typo
            tmVehicleList.MultipleFindClick += new RoutedEventHandler(h_tmVehicleList_MultipleFindClick);
            tmVehicleList.SendGPRSClick += new DSendCommand(h_tmVehicleList_SendGPRSClick);
            tmVehicleList.LostFocus += new RoutedEventHandler(h_tmVehicleList_LostFocus);

            // Receives the same handlers as the vehicle tree, except that SendGPRSClick is not
            // subscribed for personnel.
            tmPersonnelList.SelectedDeviceAssetChanged += new DSelectedDeviceAssetChanged(h_tmVehicleList_SelectedDeviceAssetChanged);
            tmPersonnelList.ItemChecked += new RoutedEventHandler(h_tmVehicleList_ItemChecked);
            tmPersonnelList.ItemUnchecked += new RoutedEventHandler(h_tmVehicleList_ItemChecked);
            tmPersonnelList.ItemGroupChecked += new RoutedEventHandler(h_tmVehicleList_ItemGroupChecked);
            tmPersonnelList.ItemGroupUnchecked += new RoutedEventHandler(h_tmVehicleList_ItemGroupUnchecked);
            tmPersonnelList.FindClick += new RoutedEventHandler(h_tmVehicleList_FindClick);
            tmPersonnelList.GroupFindClick += new RoutedEventHandler(h_tmVehicleList_GroupFindClick);
            tmPersonnelList.SendCommandClick += new DSendCommand(h_tmVehicleList_SendCommandClick);
            tmPersonnelList.GroupSendCommandClick += new DSendCommand(h_tmVehicleList_GroupSendCommandClick);
            tmPersonnelList.ControlCenterClick += new RoutedEventHandler(h_tmVehicleList_ControlCenterClick);
            tmPersonnelList.ClearAlertsClick += new RoutedEventHandler(h_tmVehicleList_ClearAlertsClick);
            tmPersonnelList.AlertsClick += new RoutedEventHandler(h_tmVehicleList_AlertsClick);
            tmPersonnelList.GroupAddNewItemClick += new RoutedEventHandler(h_tmPelvotraList_GroupAddNewItemClick); //this is not a typo
            tmPersonnelList.MultipleFindClick += new RoutedEventHandler(h_tmVehicleList_MultipleFindClick);
            tmPersonnelList.LostFocus += new RoutedEventHandler(h_tmVehicleList_LostFocus);

            // Other assets are wired exactly like vehicles, including SendGPRSClick.
            tmOthersList.SelectedDeviceAssetChanged += new DSelectedDeviceAssetChanged(h_tmVehicleList_SelectedDeviceAssetChanged);
            tmOthersList.ItemChecked += new RoutedEventHandler(h_tmVehicleList_ItemChecked);
            tmOthersList.ItemUnchecked += new RoutedEventHandler(h_tmVehicleList_ItemChecked);
            tmOthersList.ItemGroupChecked += new RoutedEventHandler(h_tmVehicleList_ItemGroupChecked);
            tmOthersList.ItemGroupUnchecked += new RoutedEventHandler(h_tmVehicleList_ItemGroupUnchecked);
            tmOthersList.FindClick += new RoutedEventHandler(h_tmVehicleList_FindClick);
            tmOthersList.GroupFindClick += new RoutedEventHandler(h_tmVehicleList_GroupFindClick);
            tmOthersList.SendCommandClick += new DSendCommand(h_tmVehicleList_SendCommandClick);
            tmOthersList.GroupSendCommandClick += new DSendCommand(h_tmVehicleList_GroupSendCommandClick);
            tmOthersList.ControlCenterClick += new RoutedEventHandler(h_tmVehicleList_ControlCenterClick);
            tmOthersList.ClearAlertsClick += new RoutedEventHandler(h_tmVehicleList_ClearAlertsClick);
            tmOthersList.AlertsClick += new RoutedEventHandler(h_tmVehicleList_AlertsClick);
            tmOthersList.GroupAddNewItemClick += new RoutedEventHandler(h_tmPelvotraList_GroupAddNewItemClick); //this is not a typo
            tmOthersList.MultipleFindClick += new RoutedEventHandler(h_tmVehicleList_MultipleFindClick);
            tmOthersList.SendGPRSClick += new DSendCommand(h_tmVehicleList_SendGPRSClick);
            tmOthersList.LostFocus += new RoutedEventHandler(h_tmVehicleList_LostFocus);

            // Only selection changes reach the shared vehicle handler. Every other event goes to
            // the h_tmPelvotraList_* family, which adds items the asset trees do not have, such as
            // multiple-command, version-info, edit, sensor, analog and account-assign actions.
            tmPelvotraList.SelectedDeviceAssetChanged += new DSelectedDeviceAssetChanged(h_tmVehicleList_SelectedDeviceAssetChanged);
            tmPelvotraList.ItemChecked += new RoutedEventHandler(h_tmPelvotraList_ItemChecked);
            tmPelvotraList.ItemUnchecked += new RoutedEventHandler(h_tmPelvotraList_ItemChecked);
            tmPelvotraList.ItemGroupChecked += new RoutedEventHandler(h_tmPelvotraList_ItemGroupChecked);
            tmPelvotraList.ItemGroupUnchecked += new RoutedEventHandler(h_tmPelvotraList_ItemGroupUnchecked);
            tmPelvotraList.ControlCenterClick += new RoutedEventHandler(h_tmPelvotraList_ControlCenterClick);
            tmPelvotraList.AnalogFuelCalibrationClick += new RoutedEventHandler(h_tmPelvotraList_AnalogFuelCalibrationClick);
            tmPelvotraList.GroupFindClick += new RoutedEventHandler(h_tmPelvotraList_GroupFindClick);
            tmPelvotraList.GroupSendCommandClick += new DSendCommand(h_tmPelvotraList_GroupSendCommandClick);
            tmPelvotraList.MultipleFindClick += new RoutedEventHandler(h_tmPelvotraList_MultipleFindClick);
            tmPelvotraList.SendMultipleCommandClick += new DSendCommand(h_tmPelvotraList_SendMultipleCommandClick);
            tmPelvotraList.FindClick += new RoutedEventHandler(h_tmPelvotraList_FindClick);
            tmPelvotraList.SendCommandClick += new DSendCommand(h_tmPelvotraList_SendCommandClick);
            tmPelvotraList.AlertsClick += new RoutedEventHandler(h_tmPelvotraList_AlertsClick);
            tmPelvotraList.ClearAlertsClick += new RoutedEventHandler(h_tmPelvotraList_ClearAlertsClick);
            tmPelvotraList.VersionInfoClick += new RoutedEventHandler(h_tmPelvotraList_VersionInfoClick);
            tmPelvotraList.GroupAddNewItemClick += new RoutedEventHandler(h_tmPelvotraList_GroupAddNewItemClick);
            tmPelvotraList.ItemEditClick += new RoutedEventHandler(h_tmPelvotraList_ItemEditClick);
            tmPelvotraList.ItemEditStatClick += new RoutedEventHandler(h_tmPelvotraList_ItemEditStatClick);
            tmPelvotraList.SendGPRSClick += new DSendCommand(h_tmPelvotraList_SendGPRSClick);
            tmPelvotraList.SendMultipleGPRSClick += new DSendCommand(h_tmPelvotraList_SendMultipleGPRSClick);
            tmPelvotraList.TempSensorClick += new RoutedEventHandler(h_tmPelvotraList_TempSensorClick);
            tmPelvotraList.AnalogClick += new RoutedEventHandler(h_tmPelvotraList_AnalogClick);
            tmPelvotraList.AccountAssign += new RoutedEventHandler(h_tmPelvotraList_AccountAssign);
            tmPelvotraList.LostFocus += new RoutedEventHandler(h_tmPelvotraList_LostFocus);

            // Mirrors the tmPelvotraList wiring with the same handlers, but without analog fuel
            // calibration, temperature sensor, analog and account-assign subscriptions.
            tmPelvotraAlerted.SelectedDeviceAssetChanged += new DSelectedDeviceAssetChanged(h_tmVehicleList_SelectedDeviceAssetChanged);
            tmPelvotraAlerted.ItemChecked += new RoutedEventHandler(h_tmPelvotraList_ItemChecked);
            tmPelvotraAlerted.ItemUnchecked += new RoutedEventHandler(h_tmPelvotraList_ItemChecked);
            tmPelvotraAlerted.ItemGroupChecked += new RoutedEventHandler(h_tmPelvotraList_ItemGroupChecked);
            tmPelvotraAlerted.ItemGroupUnchecked += new RoutedEventHandler(h_tmPelvotraList_ItemGroupUnchecked);
            tmPelvotraAlerted.ControlCenterClick += new RoutedEventHandler(h_tmPelvotraList_ControlCenterClick);
            tmPelvotraAlerted.GroupFindClick += new RoutedEventHandler(h_tmPelvotraList_GroupFindClick);
            tmPelvotraAlerted.GroupSendCommandClick += new DSendCommand(h_tmPelvotraList_GroupSendCommandClick);
            tmPelvotraAlerted.MultipleFindClick += new RoutedEventHandler(h_tmPelvotraList_MultipleFindClick);
            tmPelvotraAlerted.SendMultipleCommandClick += new DSendCommand(h_tmPelvotraList_SendMultipleCommandClick);
            tmPelvotraAlerted.FindClick += new RoutedEventHandler(h_tmPelvotraList_FindClick);
            tmPelvotraAlerted.SendCommandClick += new DSendCommand(h_tmPelvotraList_SendCommandClick);
            tmPelvotraAlerted.AlertsClick += new RoutedEventHandler(h_tmPelvotraList_AlertsClick);
            tmPelvotraAlerted.ClearAlertsClick += new RoutedEventHandler(h_tmPelvotraList_ClearAlertsClick);
            tmPelvotraAlerted.VersionInfoClick += new RoutedEventHandler(h_tmPelvotraList_VersionInfoClick);
            tmPelvotraAlerted.GroupAddNewItemClick += new RoutedEventHandler(h_tmPelvotraList_GroupAddNewItemClick);
            tmPelvotraAlerted.ItemEditClick += new RoutedEventHandler(h_tmPelvotraList_ItemEditClick);
            tmPelvotraAlerted.ItemEditStatClick += new RoutedEventHandler(h_tmPelvotraList_ItemEditStatClick);
            tmPelvotraAlerted.SendGPRSClick += new DSendCommand(h_tmPelvotraList_SendGPRSClick);
            tmPelvotraAlerted.SendMultipleGPRSClick += new DSendCommand(h_tmPelvotraList_SendMultipleGPRSClick);
            tmPelvotraAlerted.LostFocus += new RoutedEventHandler(h_tmPelvotraList_LostFocus);


            // Uses the vehicle handler family, but without group add-item, multiple find, GPRS or
            // lost-focus subscriptions.
            tvAlertedAsset.SelectedDeviceAssetChanged += new DSelectedDeviceAssetChanged(h_tmVehicleList_SelectedDeviceAssetChanged);
            tvAlertedAsset.ItemChecked += new RoutedEventHandler(h_tmVehicleList_ItemChecked);
            tvAlertedAsset.ItemUnchecked += new RoutedEventHandler(h_tmVehicleList_ItemChecked);
            tvAlertedAsset.ItemGroupChecked += new RoutedEventHandler(h_tmVehicleList_ItemGroupChecked);
            tvAlertedAsset.ItemGroupUnchecked += new RoutedEventHandler(h_tmVehicleList_ItemGroupUnchecked);
            tvAlertedAsset.FindClick += new RoutedEventHandler(h_tmVehicleList_FindClick);
            tvAlertedAsset.GroupFindClick += new RoutedEventHandler(h_tmVehicleList_GroupFindClick);
            tvAlertedAsset.SendCommandClick += new DSendCommand(h_tmVehicleList_SendCommandClick);
            tvAlertedAsset.GroupSendCommandClick += new DSendCommand(h_tmVehicleList_GroupSendCommandClick);
            tvAlertedAsset.ControlCenterClick += new RoutedEventHandler(h_tmVehicleList_ControlCenterClick);
            tvAlertedAsset.ClearAlertsClick += new RoutedEventHandler(h_tmVehicleList_ClearAlertsClick);
            tvAlertedAsset.AlertsClick += new RoutedEventHandler(h_tmVehicleList_AlertsClick);

            // Check, group-check and edit events have their own unassigned-list handlers. The
            // remaining events reuse the tmPelvotraList handlers.
            tmUnassignedPelvotraList.SelectedDeviceAssetChanged += new DSelectedDeviceAssetChanged(h_tmVehicleList_SelectedDeviceAssetChanged);
            tmUnassignedPelvotraList.ItemChecked += new RoutedEventHandler(h_tmUnassignedPelvotraList_ItemChecked);
            tmUnassignedPelvotraList.VersionInfoClick += new RoutedEventHandler(h_tmPelvotraList_VersionInfoClick);
            tmUnassignedPelvotraList.ItemUnchecked += new RoutedEventHandler(h_tmUnassignedPelvotraList_ItemChecked);
            tmUnassignedPelvotraList.ItemGroupChecked += new RoutedEventHandler(h_tmUnassignedPelvotraList_ItemGroupChecked);
            tmUnassignedPelvotraList.ItemGroupUnchecked += new RoutedEventHandler(h_tmUnassignedPelvotraList_ItemGroupUnchecked);
            tmUnassignedPelvotraList.ControlCenterClick += new RoutedEventHandler(h_tmPelvotraList_ControlCenterClick);
            tmUnassignedPelvotraList.GroupFindClick += new RoutedEventHandler(h_tmPelvotraList_GroupFindClick);
            tmUnassignedPelvotraList.GroupSendCommandClick += new DSendCommand(h_tmPelvotraList_GroupSendCommandClick);
            tmUnassignedPelvotraList.FindClick += new RoutedEventHandler(h_tmPelvotraList_FindClick);
            tmUnassignedPelvotraList.SendCommandClick += new DSendCommand(h_tmPelvotraList_SendCommandClick);
            tmUnassignedPelvotraList.AlertsClick += new RoutedEventHandler(h_tmPelvotraList_AlertsClick);
            tmUnassignedPelvotraList.ClearAlertsClick += new RoutedEventHandler(h_tmPelvotraList_ClearAlertsClick);
            tmUnassignedPelvotraList.GroupAddNewItemClick += new RoutedEventHandler(h_tmPelvotraList_GroupAddNewItemClick);
            tmUnassignedPelvotraList.MultipleFindClick += new RoutedEventHandler(h_tmPelvotraList_MultipleFindClick);
            tmUnassignedPelvotraList.SendMultipleCommandClick += new DSendCommand(h_tmPelvotraList_SendMultipleCommandClick);
            tmUnassignedPelvotraList.ItemEditClick += new RoutedEventHandler(h_tmUnassignedPelvotraList_ItemEditClick);
            tmUnassignedPelvotraList.SendGPRSClick += new DSendCommand(h_tmPelvotraList_SendGPRSClick);

            // Connects the report list's selection, map-globe, double-click, SMS, delete, alert
            // and additional-info actions to their handlers.
            lbMainReports.ReportSelectionChanged += new OnReportsListSelectionChanged(h_lbMainReports_ReportSelectionChanged);
            lbMainReports.MapGlobeIconMouseDown += new OnReportMapGlobeClick(h_lbMainReports_MapGlobeIconMouseDown);
            lbMainReports.ReportDoubleClick += new OnReportDoubleClick(h_lbMainReports_ReportDoubleClick);
            lbMainReports.ViewSMSClick += new RoutedEventHandler(h_lbMainReports_ViewSMSClick);
            lbMainReports.DeleteReportClick += new RoutedEventHandler(h_lbMainReports_DeleteReportClick);
            lbMainReports.RemoveAlertClick += new RoutedEventHandler(h_lbMainReports_RemoveAlertClick);
            lbMainReports.MoveAlertClick += new RoutedEventHandler(h_lbMainReports_MoveAlertClick);
            lbMainReports.SetAdditionalInfoClick += new RoutedEventHandler(h_lbMainReports_SetAdditionalInfoClick);

            // The default report range ends now and starts three days earlier. The time pickers
            // widen it to full days. For example, a load at 10:30 on the 10th gives 00:00 on the
            // 7th through 23:59 on the 10th.
            dtFilterEndDate.SelectedDate = DateTime.Now;
            dtFilterStartDate.SelectedDate = DateTime.Now.Subtract(new TimeSpan(3, 0, 0, 0));

            tpckEnd.Value = new DateTime(dtFilterEndDate.SelectedDate.Value.Year, dtFilterEndDate.SelectedDate.Value.Month,
                dtFilterEndDate.SelectedDate.Value.Day, 23, 59, 00);

            // The fuel and summary ranges use the same three-day span but have no time pickers.
            dtFuelEndSummaryData.SelectedDate = DateTime.Now;
            dtFuelStartSummaryData.SelectedDate = DateTime.Now.Subtract(new TimeSpan(3, 0, 0, 0));

            dtEndSummaryData.SelectedDate = DateTime.Now;
            dtStartSummaryData.SelectedDate = DateTime.Now.Subtract(new TimeSpan(3, 0, 0, 0));

            // This reads only dtFilterStartDate, so setting the other ranges first does not change
            // its result.
            tpckStart.Value = new DateTime(dtFilterStartDate.SelectedDate.Value.Year, dtFilterStartDate.SelectedDate.Value.Month,
                dtFilterStartDate.SelectedDate.Value.Day, 00, 00, 00);



            // Only providers whose exact runtime type is one of these six are offered. Subclasses
            // of these types fail the GetType equality test. Where is lazy, so the list is
            // filtered when the combo box enumerates it.
            cboMapType.ItemsSource = GMap.NET.MapProviders.GMapProviders.List.Where(t =>
                 t.GetType() == typeof(GMap.NET.MapProviders.OpenStreetMapProvider) ||
                 t.GetType() == typeof(GMap.NET.MapProviders.GoogleMapProvider) ||
                 t.GetType() == typeof(GMap.NET.MapProviders.ArcGIS_Imagery_World_2D_MapProvider) ||
                 t.GetType() == typeof(GMap.NET.MapProviders.GoogleSatelliteMapProvider) ||
                 t.GetType() == typeof(GMap.NET.MapProviders.GoogleHybridMapProvider) ||
                 t.GetType() == typeof(GMap.NET.MapProviders.CustomLocalMapTileProvider));

            // Gives the live-tracking map the same six provider choices through its own separate
            // query.
            cboMapTypeLive.ItemsSource = GMap.NET.MapProviders.GMapProviders.List.Where(t =>
                 t.GetType() == typeof(GMap.NET.MapProviders.OpenStreetMapProvider) ||
                 t.GetType() == typeof(GMap.NET.MapProviders.GoogleMapProvider) ||
                 t.GetType() == typeof(GMap.NET.MapProviders.ArcGIS_Imagery_World_2D_MapProvider) ||
                 t.GetType() == typeof(GMap.NET.MapProviders.GoogleSatelliteMapProvider) ||
                 t.GetType() == typeof(GMap.NET.MapProviders.GoogleHybridMapProvider) ||
                 t.GetType() == typeof(GMap.NET.MapProviders.CustomLocalMapTileProvider));

            // App settings are applied before the map is initialized. The zoom assignment that
            // follows overrides any MainMap zoom set by these two calls.
            ApplyAppSettings();

            InitializeMap();

            MainMap.Zoom = (int)LocationZoom.CityDetailLow;

            BindChartNoTrips();

            // The live-tracking worker starts immediately. Its DoWork runs on a pool thread.
            // Because it is started from the UI thread, RunWorkerCompleted is raised back on the
            // UI thread.
            bwLiveTracking = new BackgroundWorker();
            bwLiveTracking.DoWork += new DoWorkEventHandler(h_bwLiveTracking_DoWork);
            bwLiveTracking.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwLiveTracking_RunWorkerCompleted);
            bwLiveTracking.RunWorkerAsync();

            // Until a device is chosen, the report list shows the localized "PleaseSelectDevice"
            // message instead of reports.
            lbMainReports.ShowNoReportsFound(this.FindResource("PleaseSelectDevice").ToString());

            // Attached only after the last tab was restored above, so only later tab changes reach
            // this handler.
            tbInformation.SelectionChanged += new SelectionChangedEventHandler(h_tbInformation_SelectionChanged);

            // A new, empty collection is bound to tmPelvotraList. If binding throws, the error and
            // its stack trace are logged and the same binding is tried again through
            // Dispatcher.Invoke. If that second attempt throws, the exception leaves this handler.
            devGroupDisplayAssigned = new ObservableCollectionExt<DeviceGroupDisplay>();
            try
            {
                tmPelvotraList.BindTree(devGroupDisplayAssigned); //object binding
            }
            catch (Exception exc)
            {
                objMainLogging.Error("An error occured while getting binding dev group display on h_MainWindow_Loaded. " + exc.Message + exc.StackTrace);
                Dispatcher.Invoke(new Action<ObservableCollectionExt<DeviceGroupDisplay>>(tmPelvotraList.BindTree),
                                         new object[] { devGroupDisplayAssigned });

            }
            /*recieve From Gprs Server form require this method for load*/
            BeginRecievedFromGprsServer();

            // These handlers are attached with method-group syntax, which gives the same delegate
            // types as the explicit new DoWorkEventHandler form used for the other workers.
            var worker = new BackgroundWorker();
            worker.DoWork += h_bwCheckSizeDB_DoWork;
            worker.RunWorkerCompleted += h_bwCheckSizeDB_RunWorkerCompleted;
        }
        #endregion
    }
}
