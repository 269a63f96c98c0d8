/*
 * Builds the whole main window in code rather than markup: every control is a field created by its
 * own initializer, and InitializeComponent arranges those fields into a three-row, two-column root
 * grid. The grid holds the menu on top, a navigation panel and an information tab control in the
 * middle row, and a status bar at the bottom. Each Build method takes fields that already exist,
 * attaches their event handlers, nests them in panels and returns the finished panel for its
 * caller to place. The helpers at the end create stack panels, fill menus, set grid positions,
 * build charts and add list columns whose header clicks all go to one sort handler. A WPF element
 * can have only one parent, so a field placed in one panel cannot also be added to another without
 * first being removed.
 */
#region USING DIRECTIVES

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

#endregion

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Layout of the main window
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Layout Elements

        /// <summary>
        /// Assigned this at the start of InitializeComponent and then used there to wire the
        /// window's own events; it stays null until InitializeComponent runs.
        /// </summary>
        internal MainWindow Window;
        /// <summary>
        /// Field initializers run before any constructor body, so every control below already
        /// exists when the Build methods reference it; InitializeComponent only arranges and wires
        /// them. LayoutRoot becomes the window's Content once all its children are in place.
        /// </summary>
        internal Grid LayoutRoot = new Grid();
        /// <summary>
        /// Plays the alarm sound. The MediaTimeline in the alert storyboard targets this element,
        /// and it is added to LayoutRoot without a grid position.
        /// </summary>
        internal MediaElement media2 = new MediaElement();

        /// <summary>
        /// Menu items that BuildMenu nests under File, Records, Settings, Tools and Help. Items
        /// that no other code needs to reach, such as Exit, are created as locals in BuildMenu
        /// instead of being fields.
        /// </summary>
        internal MenuItem mnuFile = new MenuItem();
        internal MenuItem mnuRecords = new MenuItem();
        internal MenuItem mnuPelvotraRecord = new MenuItem();
        internal MenuItem mnuAddPelvotra = new MenuItem();
        internal MenuItem mnuEditPelvotra = new MenuItem();
        internal MenuItem mnuDeletePelvotra = new MenuItem();
        internal MenuItem mnuAddMultipleDevice = new MenuItem();
        internal MenuItem mnuVehicle = new MenuItem();
        internal MenuItem mnuAddVehicle = new MenuItem();
        internal MenuItem mnuEditVehicle = new MenuItem();
        internal MenuItem mnuDelVehicle = new MenuItem();
        internal MenuItem mnuAssignTMVehicle = new MenuItem();
        internal MenuItem mnuUnassignTMVehicle = new MenuItem();
        internal MenuItem mnuPersonnel = new MenuItem();
        internal MenuItem mnuAddPersonnel = new MenuItem();
        internal MenuItem mnuEditPersonnel = new MenuItem();
        internal MenuItem mnuDelPersonnel = new MenuItem();
        internal MenuItem mnuAssignTMPersonnel = new MenuItem();
        internal MenuItem mnuUnassignTMPersonnel = new MenuItem();
        internal MenuItem mnuOtherAsset = new MenuItem();
        internal MenuItem mnuAddOtherAsset = new MenuItem();
        internal MenuItem mnuEditOtherAsset = new MenuItem();
        internal MenuItem mnuDelOtherAsset = new MenuItem();
        internal MenuItem mnuAssignTMOtherAsset = new MenuItem();
        internal MenuItem mnuUnassignTMOtherAsset = new MenuItem();
        internal MenuItem mnuSettings = new MenuItem();
        internal MenuItem mnuAppSettings = new MenuItem();
        internal MenuItem mnuQButtons = new MenuItem();
        internal MenuItem mnuAccounts = new MenuItem();
        internal MenuItem mnuUserGroup = new MenuItem();
        internal MenuItem mnuUser = new MenuItem();
        internal MenuItem mnuChangePassword = new MenuItem();
        internal MenuItem mnuModem = new MenuItem();
        internal MenuItem mnuTools = new MenuItem();
        internal MenuItem mnuImportFrmPrevious = new MenuItem();
        internal MenuItem mnuFleetData = new MenuItem();
        internal MenuItem mnuDevices = new MenuItem();
        internal MenuItem mnuDevicesExportSelected = new MenuItem();
        internal MenuItem mnuOdo = new MenuItem();
        internal MenuItem mnuHelp = new MenuItem();
        internal MenuItem mnuWelcome = new MenuItem();
        internal MenuItem mnuAbout = new MenuItem();
        internal MenuItem mnuHelpContent = new MenuItem();

        /// <summary>
        /// Left-hand navigation: tmMainTab holds the device, vehicle, personnel, other-asset and
        /// alert tabs, and the search box and button sit in a strip below it.
        /// </summary>
        internal TabControl tmMainTab = new TabControl();
        internal TabItem tbPelvotraList = new TabItem();
        internal TabControl tmSubTabPelvotra = new TabControl();
        internal TabItem tbAssigned = new TabItem();
        internal TabItem tbUnassigned = new TabItem();
        internal TMTreePelvotraUnassigned tmUnassignedPelvotraList = new TMTreePelvotraUnassigned();
        internal ComboBox cboViewDeviceFilter = new ComboBox();
        internal TMTreePelvotra tmPelvotraList = new TMTreePelvotra();
        internal TextBlock lblVehicleCount = new TextBlock();
        internal TextBlock lblRefreshDevices = new TextBlock();
        internal CheckBox chkChekAll = new CheckBox();
        internal TabItem tbVehicleList = new TabItem();
        internal TMTreeVehicles tmVehicleList = new TMTreeVehicles();
        internal TabItem tbPersonnelList = new TabItem();
        internal TMTreeVehicles tmPersonnelList = new TMTreeVehicles();
        internal TabItem tbOtherList = new TabItem();
        internal TMTreeVehicles tmOthersList = new TMTreeVehicles();
        internal TabItem tbAlerts = new TabItem();
        /// <summary>
        /// Used as the header of the alerts tab and as the target of the blinking opacity
        /// animation, so the tab header itself flashes.
        /// </summary>
        internal Image imgAlertIndicator = new Image();
        internal TabItem tbAlertedPelvotra = new TabItem();
        internal TMTreeAlertedPelvotra tmPelvotraAlerted = new TMTreeAlertedPelvotra();
        internal TabItem tbAlertedAsset = new TabItem();
        internal TMTreeAlertedAsset tvAlertedAsset = new TMTreeAlertedAsset();
        internal TextBox txtMainSearch = new TextBox();
        internal Button btnMainSearch = new Button();

        /// <summary>
        /// Right-hand information tab control. Its tabs are reports, fuel, live tracking and fleet
        /// summary, at indexes 0 to 3.
        /// </summary>
        internal TabControl tbInformation = new TabControl();
        internal TabItem tbReports = new TabItem();
        internal GridSplitter grdsplitMap = new GridSplitter();
        /// <summary>
        /// Shows the full SMS text with a copy button. The popup is added to the reports grid, but
        /// a Popup draws its child in its own window, so its grid cell does not set where it
        /// appears.
        /// </summary>
        internal Popup popSMS = new Popup();
        internal TextBlock lblFullSMS = new TextBlock();
        internal Button btnCopySmsToClipboard = new Button();
        internal CheckBox chkExcludeInfoReport = new CheckBox();
        internal DatePicker dtFilterStartDate = new DatePicker();
        internal DatePicker dtFilterEndDate = new DatePicker();
        internal ComboBox cboFilterReportType = new ComboBox();
        /// <summary>
        /// Report-type filter popup. Each check box below is paired with one image, and each pair
        /// forms one row of the popup.
        /// </summary>
        internal Popup popReportFilter = new Popup();
        internal CheckBox chkStoppedAlert = new CheckBox();
        internal Image imgStopped = new Image();
        internal CheckBox chkMovingAlert = new CheckBox();
        internal Image imgMoving = new Image();
        internal CheckBox chkParkedAlert = new CheckBox();
        internal Image imgParked = new Image();
        internal CheckBox chkTripAlert = new CheckBox();
        internal Image imgTrip = new Image();
        internal CheckBox chkTripStartAlert = new CheckBox();
        internal Image imgTripStart = new Image();
        internal CheckBox chkInfoAlert = new CheckBox();
        internal Image imgInfo = new Image();
        internal CheckBox chkSensorAlert = new CheckBox();
        internal Image imgSensor = new Image();
        internal CheckBox chkIgnitionAlert = new CheckBox();
        internal Image imgIgnition = new Image();
        internal CheckBox chkIgnitionOff = new CheckBox();
        internal Image imgIgnitionOff = new Image();
        internal CheckBox chkMotionAlarmAlert = new CheckBox();
        internal Image imgMotionAlarm = new Image();
        internal CheckBox chkSOSAlert = new CheckBox();
        internal Image imgSOS = new Image();
        internal CheckBox chkPowerAlert = new CheckBox();
        internal Image imgPower = new Image();
        internal CheckBox chkSpeedAlert = new CheckBox();
        internal Image imgSpeed = new Image();
        internal CheckBox chkZoneAlert = new CheckBox();
        internal Image imgZone = new Image();
        internal CheckBox chkIdleAlarm = new CheckBox();
        internal CheckBox chkTiltAlarm = new CheckBox();
        internal Image imgIdleAlarm = new Image();
        internal Image imgDecel = new Image();
        internal CheckBox chkDecel = new CheckBox();
        internal Image imgAcel = new Image();
        internal CheckBox chkAccel = new CheckBox();
        internal Image imgTiltAlarm = new Image();
        internal CheckBox chkCustomAlarmOn = new CheckBox();
        internal Image imgCustomAlarmOn = new Image();
        internal CheckBox chkCustomAlarmOff = new CheckBox();
        internal Image imgCustomAlarmOff = new Image();
        internal Image imgInputOn = new Image();
        internal CheckBox chkInputOn = new CheckBox();
        internal Image imgInputOff = new Image();
        internal CheckBox chkInputOff = new CheckBox();
        internal Image imgScheduledDrivingOn = new Image();
        internal CheckBox chkScheduledDrivingOn = new CheckBox();
        internal Image imgScheduledDrivingOff = new Image();
        internal CheckBox chkScheduledDrivingOff = new CheckBox();
        internal Button btnOkReportfilterOk = new Button();
        internal Button btnReportfilterCancel = new Button();
        internal TextBox txtFilterLandmark = new TextBox();
        internal Button btnExportDeviceReport = new Button();
        internal Button btnOutbox = new Button();
        internal Button btnOutboxMulti = new Button();
        internal Button btnRefreshLocationReport = new Button();
        internal Button btnControlCenter = new Button();
        internal Button btnExportCheckedDevice = new Button();
        internal Button btnTrip = new Button();
        internal TextBox txtCurrentPage = new TextBox();
        internal TextBox txtMaxPage = new TextBox();
        internal Button btnReportsMoveFirst = new Button();
        internal Button btnReportsMovePrev = new Button();
        internal Button btnReportsMoveNext = new Button();
        internal Button btnReportsMoveLast = new Button();
        internal GroupBox mapgroup = new GroupBox();
        internal Map MainMap = new Map();
        internal Button czuZoomUp = new Button();
        internal Slider sliderZoom = new Slider();
        internal Button czuZoomDown = new Button();
        internal GroupBox grbLocationReports = new GroupBox();
        internal TMReportsListBox lbMainReports = new TMReportsListBox();
        internal ComboBox cboMapType = new ComboBox();
        internal Button btnClearMarkers = new Button();
        internal ComboBox cboClearMarkerType = new ComboBox();
        internal Button btnPrefetchMapCache = new Button();
        internal Button btnZoomToArea = new Button();
        internal Button btnCaptureMap = new Button();
        internal Label lblMouseCoordinates = new Label();
        internal Label lblZoomSeparate = new Label();
        internal Label lblZoom = new Label();
        internal ComboBox cboMapModeType_Copy = new ComboBox();
        internal TextBlock txtAutoRefresh = new TextBlock();
        /// <summary>
        /// Start and end time pickers from the Xceed toolkit. Both raise the same ValueChanged
        /// handler, which gets the changed picker as its sender.
        /// </summary>
        internal Xceed.Wpf.Toolkit.TimePicker tpckStart = new Xceed.Wpf.Toolkit.TimePicker();
        internal Xceed.Wpf.Toolkit.TimePicker tpckEnd = new Xceed.Wpf.Toolkit.TimePicker();

        /// <summary>
        /// Fuel tab controls: a date range, the fuel list, three charts, record buttons and paging.
        /// </summary>
        internal TabItem tbFuel = new TabItem();
        internal DatePicker dtFuelStartSummaryData = new DatePicker();
        internal DatePicker dtFuelEndSummaryData = new DatePicker();
        internal Button btnFuelRefreshSummaryData = new Button();
        internal ListView lvFuelList = new ListView();
        internal Chart chrtFuelRecords = new Chart();
        internal TextBlock txtSummaryDateRangeFuel = new TextBlock();
        internal ColumnSeries chrtcolFuelRecords = new ColumnSeries();
        internal Button btnAddFuelRecord = new Button();
        internal Button btnEditFuel = new Button();
        internal Button btnDeleteFuel = new Button();
        internal TextBox txtFuelCurrentPage = new TextBox();
        internal TextBox txtFuelMaxPage = new TextBox();
        internal Button btnFuelMoveFirst = new Button();
        internal Button btnFuelMovePrev = new Button();
        internal Button btnFuelMoveNext = new Button();
        internal Button btnFuelMoveLast = new Button();
        internal Chart chart1 = new Chart();
        internal TextBlock textBlock1 = new TextBlock();
        internal ColumnSeries columnSeries1 = new ColumnSeries();
        internal Chart chrtFuelCost = new Chart();
        internal TextBlock txtSummaryDateRangeFuel1 = new TextBlock();
        internal ColumnSeries chrtcolFuelCost = new ColumnSeries();

        /// <summary>
        /// Live-tracking tab: a second map with its own zoom controls, search and filter toolbars,
        /// and the device activity list.
        /// </summary>
        internal TabItem tbLiveTracking = new TabItem();
        internal GroupBox mapgroup_livetrack = new GroupBox();
        internal Map MainMap_LiveTrack = new Map();
        internal Button czuZoomUp_LiveTrack = new Button();
        internal Slider sliderZoom_LiveTrack = new Slider();
        internal Button czuZoomDown_LiveTrack = new Button();
        internal Label lblLastRefresh = new Label();
        internal ComboBox cboDeviceActivityFilter_LiveTracking = new ComboBox();
        internal AutoCompleteBox txtLivetrackingSearch = new AutoCompleteBox();
        internal CheckBox chkAutoPanAndZoom = new CheckBox();
        internal ComboBox cboLiveTrackingAutoZoomOptions = new ComboBox();
        internal Button btnRefreshLiveTracking = new Button();
        internal Label lblMouseCoordinates1 = new Label();
        internal Label lblZoomSeparate1 = new Label();
        internal Label lblZoom1 = new Label();
        internal Button btnIndividualLiveTracking = new Button();
        internal ComboBox cboMapTypeLive = new ComboBox();
        internal CheckBox chkUseReportIconLiveTrack = new CheckBox();
        internal Button btnFindLiveTracking = new Button();
        internal ListView lvActivityDevice = new ListView();
        /// <summary>
        /// Header object of the fourth column in the activity list. It is a field so that other
        /// code can refer to that column's header directly.
        /// </summary>
        internal GridViewColumnHeader lvActivityLastMessageReceivedDateTime = new GridViewColumnHeader();
        internal TextBox txtInactivityValue = new TextBox();
        internal ComboBox cboInactivityType = new ComboBox();
        internal Button btnApplyInactivity = new Button();
        internal TextBlock tbActiveCount = new TextBlock();
        internal TextBox txtDeviceActivitySearch = new TextBox();
        internal ComboBox cboDeviceActivityFilter = new ComboBox();
        internal ComboBox cboShowActiveInactive = new ComboBox();
        internal Button btnExportPelvotraDevicesActivity = new Button();

        /// <summary>
        /// Fleet summary tab: a chart page, seven list pages, and one control group per page in the
        /// filter strip above them.
        /// </summary>
        internal TabItem tbFleetSummary = new TabItem();
        internal TabControl tmSummaryItems = new TabControl();
        internal TabItem tbSummaryTrip = new TabItem();
        internal ScrollViewer scrollViewer = new ScrollViewer();
        internal Chart chrtNoOfTrips = new Chart();
        internal TextBlock txtSummaryDateRangeNoOfTrips = new TextBlock();
        internal ColumnSeries chrtcolTotalTrips = new ColumnSeries();
        internal Chart chrtDistance = new Chart();
        internal TextBlock txtSummaryDateRangeDistance = new TextBlock();
        internal ColumnSeries chrtcolDistance = new ColumnSeries();
        internal Chart chrtTripTime = new Chart();
        internal TextBlock txtSummaryDateRangeTripTime = new TextBlock();
        internal ColumnSeries chrtcolTripTime = new ColumnSeries();
        internal Chart chrtIdleTime = new Chart();
        internal TextBlock txtSummaryDateRangeIdleTime = new TextBlock();
        internal ColumnSeries chrtcolIdleTime = new ColumnSeries();
        internal Chart chrtFuel = new Chart();
        internal TextBlock txtSummaryDateRangeFuelConsumed = new TextBlock();
        internal ColumnSeries chrtcolFuelConsumedVehicle = new ColumnSeries();
        internal Chart chrtFuelPurchased = new Chart();
        internal TextBlock txtSummaryDateRangeFuelPurchased = new TextBlock();
        internal ColumnSeries chrtcolFuelPurchasedVehicle = new ColumnSeries();
        internal TabItem tbSummaryIdleTime = new TabItem();
        internal ListView lvSummaryIdleTime = new ListView();
        internal TabItem tbSummaryOverSpeeding = new TabItem();
        internal ListView lvSummaryOverSpeeding = new ListView();
        /// <summary>
        /// The column objects placed at indexes 3 and 7 of the overspeeding list. They are fields
        /// so that other code can address those two columns directly.
        /// </summary>
        internal GridViewColumn lvSummaryOverSpeedingTotalDistance = new GridViewColumn();
        internal GridViewColumn lvSummaryOverSpeedingTotalTotalFuelConsumption = new GridViewColumn();
        internal TabItem tbSummaryTripReport = new TabItem();
        internal ListView lvSummaryTripReport = new ListView();
        internal TabItem tbSummaryParkedReports = new TabItem();
        internal ListView lvSummaryParkedReports = new ListView();
        internal TabItem tbSummaryOdometer = new TabItem();
        internal ListView lvSummaryOdometer = new ListView();
        internal TabItem tbSummaryAnalogFuel = new TabItem();
        internal ListView lvSummaryAnalogFuel = new ListView();
        internal TabItem tbSummaryAnalogMonthlyFuel = new TabItem();
        internal ListView lvSummaryAnalogMonthlyFuel = new ListView();
        internal DatePicker dtStartSummaryData = new DatePicker();
        internal DatePicker dtEndSummaryData = new DatePicker();
        internal Label lblSelectedDateRangeSummary = new Label();
        internal Button btnRefreshSummaryData = new Button();
        internal Label txtChartSize = new Label();
        internal Slider sliderChartSize = new Slider();
        internal Button btnExportTripSummary = new Button();
        internal StackPanel stckIdleTimeControl = new StackPanel();
        internal Button btnViewDetails = new Button();
        internal Button btnExportIdleTimeSummary = new Button();
        internal TextBlock txtIdleFilterDurationLabel = new TextBlock();
        internal TextBox txtIdleFilterDays = new TextBox();
        internal TextBlock txtIdleFilterDaysLabel = new TextBlock();
        internal TextBox txtIdleFilterHours = new TextBox();
        internal TextBlock txtIdleFilterHoursLabel = new TextBlock();
        internal TextBox txtIdleFilterMinutes = new TextBox();
        internal TextBlock txtIdleFilterMinutesLabel = new TextBlock();
        internal TextBox txtIdleFilterSeconds = new TextBox();
        internal TextBlock txtIdleFilterSecondsLabel = new TextBlock();
        internal StackPanel stckSpeedingControl = new StackPanel();
        internal Button btnViewSpeedingDetails = new Button();
        internal Button btnExportOverSpeedingSummary = new Button();
        internal TextBlock txtSpeedingMaxSpeedLabel = new TextBlock();
        internal TextBox txtSpeedingMaxSpeed = new TextBox();
        internal TextBlock txtSpeedingMaxSpeedUnit = new TextBlock();
        internal StackPanel stckTripDetails = new StackPanel();
        internal Button btnViewTripDetails = new Button();
        internal Button btnExportTripMonitoringSummary = new Button();
        internal StackPanel stckParkedReportControl = new StackPanel();
        internal Button btnViewParkedReportDetails = new Button();
        internal Button btnExportParkedMonitoringSummary = new Button();
        internal StackPanel stckOdometerControl = new StackPanel();
        internal Button btnViewOdometerReportDetails = new Button();
        internal Button btnExportOdometerSummary = new Button();
        internal StackPanel stckAnalogFuelControl = new StackPanel();
        internal Button btnViewAnalogFuelDetails = new Button();
        internal Button btnExportAnalogFuelSummary = new Button();
        internal ComboBox cboFilterOdometerSummary = new ComboBox();
        internal Button btnShowAnalogSummarySettings = new Button();
        internal TextBlock txtFuelCostLabel = new TextBlock();
        internal TextBox txtFuelCost = new TextBox();
        internal TextBlock txtFuelCostUnitLabel = new TextBlock();
        internal TextBox txtFuelCostUnit = new TextBox();
        internal StackPanel stckAnalogMonthlyFuelControl = new StackPanel();
        internal TextBlock txtAnalogMonthlyYearFilterLabel = new TextBlock();
        internal TextBox txtAnalogMonthlyYearFilter = new TextBox();
        internal Button btnViewAnalogMonthlyFuelDetails = new Button();
        internal Button btnExportAnalogMonthlyFuelSummary = new Button();
        internal Button btnShowMonthlyAnalogSummarySettings = new Button();

        /// <summary>
        /// Device, asset and group action buttons, docked under the navigation tabs in
        /// BuildNavigationPanel.
        /// </summary>
        internal Button btnDelDevAsset = new Button();
        internal Button btnAddDevAsset = new Button();
        internal Button btnEditDevAsset = new Button();
        internal Button btnDeleteGroup = new Button();
        internal Button btnAddGroup = new Button();
        internal Button btnEditGroup = new Button();
        /// <summary>
        /// Popup showing an asset's name, icon and type, stacked vertically. It is added to
        /// LayoutRoot without a grid position.
        /// </summary>
        internal Popup popDeviceAssetAssignment = new Popup();
        internal TextBlock lblDeviceAssetName = new TextBlock();
        internal Image imgAssetIcon = new Image();
        internal TextBlock lblDeviceAssetType = new TextBlock();

        /// <summary>
        /// Status bar items. BuildStatusBar lays them out left to right in a different order from
        /// the one they are declared in here.
        /// </summary>
        internal Image imgModemConnection = new Image();
        internal Label lblModemConnectionStatus = new Label();
        internal TextBlock txtMessageServerLastActivity = new TextBlock();
        internal TextBlock lblVersion = new TextBlock();
        internal AutoCompleteBox autoCompleteBox1 = new AutoCompleteBox();
        internal AutoCompleteBox autoCompleteBox2 = new AutoCompleteBox();
        internal TextBlock txtMsgServerStatus = new TextBlock();
        internal TextBlock txtCommServerStatus = new TextBlock();
        internal TextBlock txtLogOut = new TextBlock();
        internal Hyperlink lnkLogOUt = new Hyperlink();
        internal TextBlock lblUsername = new TextBlock();
        internal TextBlock lblUpdatesAvailable = new TextBlock();
        internal Hyperlink lnkUpdate = new Hyperlink();

        #endregion

        #region Layout

        /// <summary>
        /// Hooks the window's Loaded, LostFocus, Deactivated and Closing events, then sets
        /// LayoutRoot to three rows (Auto, star, Auto) and two columns (Auto, star). The storyboard
        /// is stored under the key ImageAlertAnimation, so any lookup has to use that exact string.
        /// media2 and the asset popup get no position and default to row 0, column 0. The menu and
        /// status bar span both columns. Content is assigned last, once the tree is complete.
        /// Running this twice would re-add parented elements and throw.
        /// </summary>
        private void InitializeComponent()
        {
            Window = this;
            Window.Loaded += h_MainWindow_Loaded;
            Window.LostFocus += h_MainWindow_LostFocus;
            Window.Deactivated += h_MainWindow_Deactivated;
            Window.Closing += h_MainWindow_Closing;

            LayoutRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            LayoutRoot.RowDefinitions.Add(new RowDefinition());
            LayoutRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            LayoutRoot.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            LayoutRoot.ColumnDefinitions.Add(new ColumnDefinition());

            LayoutRoot.Children.Add(media2);
            Resources.Add("ImageAlertAnimation", BuildAlertAnimation());

            Menu mainMenu = BuildMenu();
            Grid.SetColumnSpan(mainMenu, 2);
            AddToGrid(LayoutRoot, mainMenu, 0, 0);

            AddToGrid(LayoutRoot, BuildNavigationPanel(), 1, 0);
            AddToGrid(LayoutRoot, BuildInformationTabs(), 1, 1);

            popDeviceAssetAssignment.Child = Stack(Orientation.Vertical, lblDeviceAssetName, imgAssetIcon, lblDeviceAssetType);
            LayoutRoot.Children.Add(popDeviceAssetAssignment);

            StackPanel statusBar = BuildStatusBar();
            Grid.SetColumnSpan(statusBar, 2);
            AddToGrid(LayoutRoot, statusBar, 2, 0);

            Content = LayoutRoot;
        }

        /// <summary>The alerts' storyboard: the alert indicator blinks; the second child plays, on media2,
        /// the alarm sound whose Source ShowHideAlertedDevices sets.</summary>
        private Storyboard BuildAlertAnimation()
        {
            // Opacity runs from 1 to 0 over half a second, and AutoReverse brings it back over
            // another half second, so one blink lasts one second. RepeatBehavior.Forever repeats
            // the blink until the storyboard is stopped.
            DoubleAnimation blink = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.5)));
            blink.AutoReverse = true;
            blink.RepeatBehavior = RepeatBehavior.Forever;
            // SetTarget is given the element object itself rather than a name, so this storyboard
            // resolves its targets without needing a name scope.
            Storyboard.SetTarget(blink, imgAlertIndicator);
            Storyboard.SetTargetProperty(blink, new PropertyPath(UIElement.OpacityProperty));

            // A MediaTimeline drives the MediaElement it targets, so beginning or stopping the
            // storyboard starts or stops the sound together with the blink.
            MediaTimeline sound = new MediaTimeline();
            Storyboard.SetTarget(sound, media2);

            // Both children start together when the storyboard begins. Because the blink repeats
            // forever, the storyboard as a whole never completes on its own.
            Storyboard animation = new Storyboard();
            animation.Children.Add(blink);
            animation.Children.Add(sound);
            return animation;
        }

        /// <summary>
        /// Attaches the click handlers and nests the menu items. Each AddItems call fills one
        /// submenu in argument order. The Records submenus are completed before they are added to
        /// mnuRecords, and the top-level items are added to the Menu last. Several items share one
        /// handler, and a shared handler receives the clicked MenuItem as its sender.
        /// </summary>
        private Menu BuildMenu()
        {
            // Exit is a local rather than a field, so after this method returns it can be reached
            // only through mnuFile.Items.
            MenuItem mnuExit = new MenuItem();
            mnuExit.Click += h_mnuExit_Click;
            AddItems(mnuFile, mnuExit);

            mnuRecords.ContextMenuOpening += h_mnuRecords_ContextMenuOpening;

            mnuAddPelvotra.Click += h_mnuAddPelvotra_Click;
            mnuEditPelvotra.Click += h_mnuEditPelvotra_Click;
            mnuDeletePelvotra.Click += mnuDeletePelvotra_Click;
            mnuAddMultipleDevice.Click += h_mnuAddMultipleDev_Click;
            AddItems(mnuPelvotraRecord, mnuAddPelvotra, mnuEditPelvotra, mnuDeletePelvotra, mnuAddMultipleDevice);

            // The delete, assign and unassign items for vehicles, personnel and other assets all
            // use the same three handlers. The sender, which is the clicked MenuItem, is the only
            // thing here that tells the three asset kinds apart.
            mnuAddVehicle.Click += h_mnuAddVehicle_Click;
            mnuEditVehicle.Click += h_mnuEditVehicle_Click;
            mnuDelVehicle.Click += h_mnuDeleteAsset_Click;
            mnuAssignTMVehicle.Click += h_AssignPelvotra_Click;
            mnuUnassignTMVehicle.Click += h_UnassignPelvotra_Click;
            AddItems(mnuVehicle, mnuAddVehicle, mnuEditVehicle, mnuDelVehicle, mnuAssignTMVehicle, mnuUnassignTMVehicle);

            mnuAddPersonnel.Click += h_mnuAddPersonnel_Click;
            mnuEditPersonnel.Click += h_mnuEditPersonnel_Click;
            mnuDelPersonnel.Click += h_mnuDeleteAsset_Click;
            mnuAssignTMPersonnel.Click += h_AssignPelvotra_Click;
            mnuUnassignTMPersonnel.Click += h_UnassignPelvotra_Click;
            AddItems(mnuPersonnel, mnuAddPersonnel, mnuEditPersonnel, mnuDelPersonnel, mnuAssignTMPersonnel, mnuUnassignTMPersonnel);

            mnuAddOtherAsset.Click += h_mnuAddOtherAsset_Click;
            mnuEditOtherAsset.Click += h_mnuEditOtherAsset_Click;
            mnuDelOtherAsset.Click += h_mnuDeleteAsset_Click;
            mnuAssignTMOtherAsset.Click += h_AssignPelvotra_Click;
            mnuUnassignTMOtherAsset.Click += h_UnassignPelvotra_Click;
            AddItems(mnuOtherAsset, mnuAddOtherAsset, mnuEditOtherAsset, mnuDelOtherAsset, mnuAssignTMOtherAsset, mnuUnassignTMOtherAsset);

            // The Pelvotra record submenu and the three asset submenus were filled above, so
            // mnuRecords receives complete branches. The argument order is the order in which they
            // are displayed.
            AddItems(mnuRecords, mnuPelvotraRecord, mnuVehicle, mnuPersonnel, mnuOtherAsset);

            mnuAppSettings.Click += mnuAppSettings_Click;
            mnuQButtons.Click += mnuQBSettings_Click;
            mnuAccounts.Click += mnuAccounts_Click;
            mnuUserGroup.Click += mnUserGroup_Click;
            mnuUser.Click += mnuUser_Click;
            mnuChangePassword.Click += mnuChangePwd_Click;
            mnuModem.Click += mnuModem_Click;
            // Seven settings items, each with its own handler, shown under mnuSettings in this
            // order.
            AddItems(mnuSettings, mnuAppSettings, mnuQButtons, mnuAccounts, mnuUserGroup, mnuUser, mnuChangePassword, mnuModem);

            mnuImportFrmPrevious.Click += h_MnuImportFrmPrevious_Click;

            // The zone and landmark items are locals like Exit; only their parent, mnuFleetData,
            // is a field.
            MenuItem mnuZoneData = new MenuItem();
            mnuZoneData.Click += h_mnuZoneData_Click;
            MenuItem mnuLandmarkData = new MenuItem();
            mnuLandmarkData.Click += h_MnuLandmarkData_Click;
            AddItems(mnuFleetData, mnuZoneData, mnuLandmarkData);

            // Export-all is a local, while export-selected is a field and also handles Loaded as
            // well as Click, so other code can reach the export-selected item.
            MenuItem mnuDevicesExportAll = new MenuItem();
            mnuDevicesExportAll.Click += h_mnuExportAllDevices_Click;
            mnuDevicesExportSelected.Click += h_mnuExportSelectedDevices_Click;
            mnuDevicesExportSelected.Loaded += h_mnuExportSelectedDevices_Loaded;
            AddItems(mnuDevices, mnuDevicesExportAll, mnuDevicesExportSelected);

            mnuOdo.Click += h_mnuOdo_Click;
            // mnuImportFrmPrevious, wired earlier, becomes the first Tools item. mnuFleetData and
            // mnuDevices are added already filled.
            AddItems(mnuTools, mnuImportFrmPrevious, mnuFleetData, mnuDevices, mnuOdo);

            mnuWelcome.Click += mnuWelcome_Click;
            mnuAbout.Click += h_MnuAbout_Click;
            mnuHelpContent.Click += h_mnuHelpContent_Click;
            AddItems(mnuHelp, mnuWelcome, mnuAbout, mnuHelpContent);

            // The top-level order is File, Records, Settings, Tools, Help. InitializeComponent
            // later makes this Menu span both grid columns.
            Menu menu = new Menu();
            menu.Items.Add(mnuFile);
            menu.Items.Add(mnuRecords);
            menu.Items.Add(mnuSettings);
            menu.Items.Add(mnuTools);
            menu.Items.Add(mnuHelp);
            return menu;
        }

        /// <summary>
        /// Builds the left column: a tab control of device and asset trees, with a search strip and
        /// a row of action buttons below it. A DockPanel docks its children in the order they are
        /// added, so the buttons, added first, sit at the very bottom and the search strip sits
        /// just above them. tmMainTab is added last and left undocked, so with LastChildFill at its
        /// default of true it fills the remaining space.
        /// </summary>
        private DockPanel BuildNavigationPanel()
        {
            tmMainTab.SelectionChanged += h_tmMainTab_SelectionChanged;

            tmSubTabPelvotra.SelectionChanged += h_tmSubTabPelvotra_SelectionChanged;
            // tmPelvotraList is not placed inside tbAssigned. It sits in the stack below the
            // sub-tab strip, so it stays visible whichever sub-tab is selected.
            tbUnassigned.Content = tmUnassignedPelvotraList;
            tmSubTabPelvotra.Items.Add(tbAssigned);
            tmSubTabPelvotra.Items.Add(tbUnassigned);

            cboViewDeviceFilter.SelectionChanged += h_cboViewDeviceFilter_SelectionChanged;

            // The refresh control is a Hyperlink inline inside the lblRefreshDevices TextBlock.
            // The Click handler is on the Hyperlink, so only a click on the link text raises it.
            Hyperlink lnkRefreshDevice = new Hyperlink();
            lnkRefreshDevice.Click += h_btnRefreshDevice_Click;
            lblRefreshDevices.Inlines.Add(lnkRefreshDevice);

            // Checked and Unchecked go to separate handlers. Setting IsChecked from code raises
            // these events just as a user click does.
            chkChekAll.Checked += h_chkChekAll_Checked;
            chkChekAll.Unchecked += h_chkChekAll_Unchecked;

            // Vertical order, top to bottom: sub-tab strip, device filter, assigned tree, vehicle
            // count, refresh link, check-all box.
            tbPelvotraList.Content = Stack(Orientation.Vertical, tmSubTabPelvotra, cboViewDeviceFilter, tmPelvotraList,
                lblVehicleCount, lblRefreshDevices, chkChekAll);

            tbVehicleList.Content = tmVehicleList;
            tbPersonnelList.Content = tmPersonnelList;
            tbOtherList.Content = tmOthersList;

            // The header is the alert indicator image, so the blink animation from
            // BuildAlertAnimation flashes this tab's header.
            tbAlerts.Header = imgAlertIndicator;
            tbAlertedPelvotra.Content = tmPelvotraAlerted;
            tbAlertedAsset.Content = tvAlertedAsset;
            // The nested tab control is a local while its two tabs are fields, so other code can
            // reach the alerted tabs but not the control that holds them.
            TabControl alertTabs = new TabControl();
            alertTabs.Items.Add(tbAlertedPelvotra);
            alertTabs.Items.Add(tbAlertedAsset);
            tbAlerts.Content = alertTabs;

            // Tab indexes follow this order: 0 devices, 1 vehicles, 2 personnel, 3 other assets, 4
            // alerts. Any code that selects or tests these tabs by index depends on this order.
            tmMainTab.Items.Add(tbPelvotraList);
            tmMainTab.Items.Add(tbVehicleList);
            tmMainTab.Items.Add(tbPersonnelList);
            tmMainTab.Items.Add(tbOtherList);
            tmMainTab.Items.Add(tbAlerts);

            btnMainSearch.Click += h_btnMainSearch_Click;

            // Six buttons for device or asset actions and group actions, each with its own
            // handler.
            btnDelDevAsset.Click += h_btnDelete_Click;
            btnAddDevAsset.Click += h_btnAddDevAsset_Click;
            btnEditDevAsset.Click += h_btnEditDevAsset_Click;
            btnDeleteGroup.Click += h_btnDeleteGroup_Click;
            btnAddGroup.Click += h_btnAddGroup_Click;
            btnEditGroup.Click += h_btnEditGroup_Click;

            StackPanel buttons = Stack(Orientation.Horizontal, btnDelDevAsset, btnAddDevAsset, btnEditDevAsset,
                btnDeleteGroup, btnAddGroup, btnEditGroup);
            // Both strips dock to the bottom. Of two bottom-docked children, the one added to the
            // panel first ends up lower.
            DockPanel.SetDock(buttons, Dock.Bottom);
            StackPanel search = Stack(Orientation.Horizontal, txtMainSearch, btnMainSearch);
            DockPanel.SetDock(search, Dock.Bottom);

            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(search);
            panel.Children.Add(tmMainTab);
            return panel;
        }

        /// <summary>
        /// Fills the right-hand tab control. Each Build*Tab call wires that tab's handlers and
        /// returns its content. Tabs are added as reports, fuel, live tracking and fleet summary,
        /// giving indexes 0 to 3. The field tbInformation itself is returned, so
        /// InitializeComponent places the same instance that other code refers to.
        /// </summary>
        private TabControl BuildInformationTabs()
        {
            tbReports.Content = BuildReportsTab();
            tbFuel.Content = BuildFuelTab();
            tbLiveTracking.Content = BuildLiveTrackingTab();
            tbFleetSummary.Content = BuildFleetSummaryTab();

            tbInformation.Items.Add(tbReports);
            tbInformation.Items.Add(tbFuel);
            tbInformation.Items.Add(tbLiveTracking);
            tbInformation.Items.Add(tbFleetSummary);
            return tbInformation;
        }

        /// <summary>
        /// Builds the reports tab as a six-row grid: filter toolbar, map toolbar, map, splitter,
        /// location report list and paging row, plus two popups. Rows 2 and 4 are star rows that
        /// share the leftover height. The splitter sits in the Auto row between them, and those are
        /// the two rows it resizes. Controls are fields wired here and then positioned with Stack
        /// and AddToGrid.
        /// </summary>
        private Grid BuildReportsTab()
        {
            grdsplitMap.MouseEnter += GridSplitter_MouseEnter;
            grdsplitMap.MouseLeave += GridSplitter_MouseLeave;

            btnCopySmsToClipboard.Click += h_btnCopySmsToClipboard_Click;
            // The SMS popup holds the full text and a copy button. It stays closed until some code
            // sets its IsOpen property.
            popSMS.Child = Stack(Orientation.Vertical, lblFullSMS, btnCopySmsToClipboard);

            // The two states of the exclude-info box have separate handlers. The start and end
            // date pickers share one handler, and the two time pickers share another, so only the
            // sender tells start apart from end.
            chkExcludeInfoReport.Checked += h_chkExcludeInfoReport_Checked;
            chkExcludeInfoReport.Unchecked += h_chkExcludeInfoReport_Unchecked;
            dtFilterStartDate.SelectedDateChanged += h_DateTimefilte_SelectedDateChanged;
            dtFilterEndDate.SelectedDateChanged += h_DateTimefilte_SelectedDateChanged;
            cboFilterReportType.SelectionChanged += h_cboFilterReportType_SelectionChanged;
            tpckStart.ValueChanged += h_tcpckFilter_ValueChanged;
            tpckEnd.ValueChanged += h_tcpckFilter_ValueChanged;

            popReportFilter.MouseLeave += h_popFilter_MouseLeave;
            btnOkReportfilterOk.Click += h_btnReportFilterOk_Click;
            btnReportfilterCancel.Click += h_btnReportFilterCancel_Click;
            // Twenty-four rows each pair a report-type check box with its icon, followed by the OK
            // and Cancel row. The argument order is the display order, top to bottom.
            popReportFilter.Child = Stack(Orientation.Vertical,
                Stack(Orientation.Horizontal, chkStoppedAlert, imgStopped),
                Stack(Orientation.Horizontal, chkMovingAlert, imgMoving),
                Stack(Orientation.Horizontal, chkParkedAlert, imgParked),
                Stack(Orientation.Horizontal, chkTripAlert, imgTrip),
                Stack(Orientation.Horizontal, chkTripStartAlert, imgTripStart),
                Stack(Orientation.Horizontal, chkInfoAlert, imgInfo),
                Stack(Orientation.Horizontal, chkSensorAlert, imgSensor),
                Stack(Orientation.Horizontal, chkIgnitionAlert, imgIgnition),
                Stack(Orientation.Horizontal, chkIgnitionOff, imgIgnitionOff),
                Stack(Orientation.Horizontal, chkMotionAlarmAlert, imgMotionAlarm),
                Stack(Orientation.Horizontal, chkSOSAlert, imgSOS),
                Stack(Orientation.Horizontal, chkPowerAlert, imgPower),
                Stack(Orientation.Horizontal, chkSpeedAlert, imgSpeed),
                Stack(Orientation.Horizontal, chkZoneAlert, imgZone),
                Stack(Orientation.Horizontal, chkIdleAlarm, imgIdleAlarm),
                Stack(Orientation.Horizontal, chkTiltAlarm, imgTiltAlarm),
                Stack(Orientation.Horizontal, chkDecel, imgDecel),
                Stack(Orientation.Horizontal, chkAccel, imgAcel),
                Stack(Orientation.Horizontal, chkCustomAlarmOn, imgCustomAlarmOn),
                Stack(Orientation.Horizontal, chkCustomAlarmOff, imgCustomAlarmOff),
                Stack(Orientation.Horizontal, chkInputOn, imgInputOn),
                Stack(Orientation.Horizontal, chkInputOff, imgInputOff),
                Stack(Orientation.Horizontal, chkScheduledDrivingOn, imgScheduledDrivingOn),
                Stack(Orientation.Horizontal, chkScheduledDrivingOff, imgScheduledDrivingOff),
                Stack(Orientation.Horizontal, btnOkReportfilterOk, btnReportfilterCancel));

            // The landmark filter handles both text changes and key presses.
            txtFilterLandmark.TextChanged += h_txtFilterLandmark_TextChanged;
            txtFilterLandmark.KeyDown += h_txtFilterLandmark_KeyDown;
            // btnExportDeviceReport and btnExportCheckedDevice share one handler, and btnOutbox
            // and btnOutboxMulti share another. In each pair the handler receives the clicked
            // button as its sender.
            btnExportDeviceReport.Click += h_btnExportDeviceReport_Click;
            btnOutbox.Click += h_btnOutBox_Click;
            btnOutboxMulti.Click += h_btnOutBox_Click;
            btnRefreshLocationReport.Click += h_btnRefreshLocationReport_Click;
            btnControlCenter.Click += h_btnControlCenter_Click;
            btnExportCheckedDevice.Click += h_btnExportDeviceReport_Click;
            btnTrip.Click += h_btnTrip_Click;

            // The current-page box has four handlers. PreviewTextInput runs before typed text
            // reaches the box, so a handler can mark the event Handled to keep characters out. The
            // max-page box shares that same preview handler.
            txtCurrentPage.TextChanged += h_txtCurrentPage_TextChanged;
            txtCurrentPage.LostFocus += h_txtCurrentPage_LostFocus;
            txtCurrentPage.PreviewTextInput += h_Pages_PreviewTextInput;
            txtCurrentPage.KeyUp += h_Page_KeyUp;
            txtMaxPage.PreviewTextInput += h_Pages_PreviewTextInput;
            txtMaxPage.TextChanged += h_txtMaxPage_TextChanged;
            // Reports paging uses one handler per button. Fuel paging, by contrast, sends all four
            // of its buttons to a single handler.
            btnReportsMoveFirst.Click += h_btnReportsMoveFirst_Click;
            btnReportsMovePrev.Click += h_btnReportsMovePrev_Click;
            btnReportsMoveNext.Click += h_btnReportsMoveNext_Click;
            btnReportsMoveLast.Click += h_btnReportsMoveLast_Click;

            // These zoom handlers are also used by the live-tracking map's buttons and slider, so
            // the sender is what identifies which map's control fired.
            czuZoomUp.Click += czuZoomUp_Click;
            sliderZoom.ValueChanged += h_sliderZoom_ValueChanged;
            czuZoomDown.Click += czuZoomDown_Click;
            // The map and the zoom stack are both children of one single-cell grid. Children later
            // in the collection render on top, so the zoom controls are drawn over the map.
            Grid mapGrid = new Grid();
            mapGrid.Children.Add(MainMap);
            mapGrid.Children.Add(Stack(Orientation.Vertical, czuZoomUp, sliderZoom, czuZoomDown));
            mapgroup.Content = mapGrid;

            // The group box around the report list handles mouse move and mouse leave.
            grbLocationReports.MouseMove += h_grbLocationReports_MouseMove;
            grbLocationReports.MouseLeave += h_grbLocationReports_MouseLeave;
            // The Clear item is a local. Its context menu opens on right-click over lbMainReports.
            MenuItem mnuClear = new MenuItem();
            mnuClear.Click += h_mnuClear_Click;
            ContextMenu reportsContextMenu = new ContextMenu();
            reportsContextMenu.Items.Add(mnuClear);
            lbMainReports.ContextMenu = reportsContextMenu;
            grbLocationReports.Content = lbMainReports;

            // Map toolbar handlers. cboMapType shares its selection handler with cboMapTypeLive on
            // the live-tracking tab.
            cboMapType.SelectionChanged += h_cboMapType_SelectionChanged;
            btnClearMarkers.Click += h_btnClearMarkers_Click;
            btnPrefetchMapCache.Click += h_btnPrefetchMapCache_Click;
            btnZoomToArea.Click += btnZoomToArea_Click;
            btnCaptureMap.Click += btnCapture_Click;
            cboMapModeType_Copy.SelectionChanged += h_cboMapMode_SelectionChanged;

            // Row heights by index: 0 Auto filter bar, 1 Auto map toolbar, 2 star map, 3 Auto
            // splitter, 4 star report list, 5 Auto paging. Both star rows have weight 1, so
            // leftover height is split evenly until the splitter is dragged; for example, 600
            // pixels left over gives the map and the list 300 each.
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Filter toolbar order: exclude-info box, start date, start time, end date, end time,
            // report type, landmark text, then the action buttons.
            AddToGrid(grid, Stack(Orientation.Horizontal, chkExcludeInfoReport, dtFilterStartDate, tpckStart,
                dtFilterEndDate, tpckEnd, cboFilterReportType, txtFilterLandmark, btnExportDeviceReport, btnOutbox,
                btnOutboxMulti, btnRefreshLocationReport, btnControlCenter, btnExportCheckedDevice, btnTrip), 0, 0);
            AddToGrid(grid, Stack(Orientation.Horizontal, cboMapType, btnClearMarkers, cboClearMarkerType,
                btnPrefetchMapCache, btnZoomToArea, btnCaptureMap, lblMouseCoordinates, lblZoomSeparate, lblZoom,
                cboMapModeType_Copy, txtAutoRefresh), 1, 0);
            // Rows 2 to 4 have to stay consecutive with the splitter in the middle. A GridSplitter
            // resizes the rows next to it, so moving it to another row changes which rows it
            // resizes.
            AddToGrid(grid, mapgroup, 2, 0);
            AddToGrid(grid, grdsplitMap, 3, 0);
            AddToGrid(grid, grbLocationReports, 4, 0);
            AddToGrid(grid, Stack(Orientation.Horizontal, btnReportsMoveFirst, btnReportsMovePrev, txtCurrentPage,
                txtMaxPage, btnReportsMoveNext, btnReportsMoveLast), 5, 0);
            // Both popups are added with no row set, so they fall in row 0. A Popup shows its
            // child in its own window, so that cell does not decide where the popup appears.
            grid.Children.Add(popSMS);
            grid.Children.Add(popReportFilter);
            return grid;
        }

        /// <summary>
        /// Builds the fuel tab as one vertical stack. From top to bottom it holds the date range
        /// and refresh button, the fuel list, the records chart, a row of record and paging
        /// buttons, and two more charts side by side. The two date pickers share one handler. All
        /// four paging buttons go to h_btnNavigateButton_Click, which receives the clicked button
        /// as its sender.
        /// </summary>
        private StackPanel BuildFuelTab()
        {
            dtFuelStartSummaryData.SelectedDateChanged += h_DateTimeFuel_SelectedDateChanged;
            dtFuelEndSummaryData.SelectedDateChanged += h_DateTimeFuel_SelectedDateChanged;
            btnFuelRefreshSummaryData.Click += h_btnRefereshFuelData_Click;
            lvFuelList.SelectionChanged += h_lvFuel_SelectionChanged;

            btnAddFuelRecord.Click += h_btnAddFuel_Click;
            btnEditFuel.Click += h_btnEditFuel_Click;
            btnDeleteFuel.Click += h_btnDeleteFuel_Click;

            // The fuel current-page box handles only focus loss and preview input, not every text
            // change as the reports page box does.
            txtFuelCurrentPage.LostFocus += h_txtFuelCurrentPage_LostFocus;
            txtFuelCurrentPage.PreviewTextInput += h_txtFuelCurrentPage_PreviewTextInput;
            btnFuelMoveFirst.Click += h_btnNavigateButton_Click;
            btnFuelMovePrev.Click += h_btnNavigateButton_Click;
            btnFuelMoveNext.Click += h_btnNavigateButton_Click;
            btnFuelMoveLast.Click += h_btnNavigateButton_Click;

            // BuildChart returns the chart it was given, so each call can sit inline in the stack
            // arguments.
            return Stack(Orientation.Vertical,
                Stack(Orientation.Horizontal, dtFuelStartSummaryData, dtFuelEndSummaryData, btnFuelRefreshSummaryData),
                lvFuelList,
                BuildChart(chrtFuelRecords, txtSummaryDateRangeFuel, chrtcolFuelRecords),
                Stack(Orientation.Horizontal, btnAddFuelRecord, btnEditFuel, btnDeleteFuel,
                    btnFuelMoveFirst, btnFuelMovePrev, txtFuelCurrentPage, txtFuelMaxPage, btnFuelMoveNext, btnFuelMoveLast),
                Stack(Orientation.Horizontal,
                    BuildChart(chart1, textBlock1, columnSeries1),
                    BuildChart(chrtFuelCost, txtSummaryDateRangeFuel1, chrtcolFuelCost)));
        }

        /// <summary>
        /// Builds the live-tracking tab as a vertical stack. It holds a second map with its own
        /// zoom controls, two toolbars, the device activity list, and a row of inactivity and
        /// filter controls. Several handlers are shared with the reports tab or among this tab's
        /// own controls, and in each case the sender identifies the control that fired.
        /// </summary>
        private StackPanel BuildLiveTrackingTab()
        {
            czuZoomUp_LiveTrack.Click += czuZoomUp_Click;
            sliderZoom_LiveTrack.ValueChanged += h_sliderZoom_ValueChanged;
            czuZoomDown_LiveTrack.Click += czuZoomDown_Click;
            // Same overlay arrangement as the reports map: the zoom stack is drawn over
            // MainMap_LiveTrack in a single grid cell.
            Grid mapGrid = new Grid();
            mapGrid.Children.Add(MainMap_LiveTrack);
            mapGrid.Children.Add(Stack(Orientation.Vertical, czuZoomUp_LiveTrack, sliderZoom_LiveTrack, czuZoomDown_LiveTrack));
            mapgroup_livetrack.Content = mapGrid;

            // The live-tracking activity filter, the activity-list filter and the active/inactive
            // selector all raise h_cboDeviceActivityFilter_Changed.
            cboDeviceActivityFilter_LiveTracking.SelectionChanged += h_cboDeviceActivityFilter_Changed;
            // Populating is raised when the AutoCompleteBox needs suggestions for the typed text,
            // and SelectionChanged is raised when one of them is picked.
            txtLivetrackingSearch.Populating += h_livetrackingSearch_Populating;
            txtLivetrackingSearch.SelectionChanged += h_livetracking_SelectionChanged;
            chkAutoPanAndZoom.Checked += h_chkAutoPanAndZoom_Checked;
            chkAutoPanAndZoom.Unchecked += h_chkAutoPanAndZoom_Unchecked;
            cboLiveTrackingAutoZoomOptions.SelectionChanged += h_cboLiveTrackingAutoZoomOptions_SelectionChanged;
            btnRefreshLiveTracking.Click += h_btnRefreshLiveTracking_Click;
            btnIndividualLiveTracking.Click += h_btnViewIndividualLiveTracking_Click;
            cboMapTypeLive.SelectionChanged += h_cboMapType_SelectionChanged;
            // Checked and Unchecked go to the same handler, so it has to read IsChecked to learn
            // the new state.
            chkUseReportIconLiveTrack.Checked += h_chkUseReportIconLiveTrack_Checked;
            chkUseReportIconLiveTrack.Unchecked += h_chkUseReportIconLiveTrack_Checked;
            btnFindLiveTracking.Click += h_btnFindLiveTracking_Click;

            // Eight columns: three plain ones, then the column whose header is
            // lvActivityLastMessageReceivedDateTime at index 3, then four more. Every header,
            // including that one, raises lvActivity_SortClick when clicked.
            GridView activityView = new GridView();
            AddSortableColumns(activityView, 3);
            AddSortableColumn(activityView, new GridViewColumn(), lvActivityLastMessageReceivedDateTime);
            AddSortableColumns(activityView, 4);
            lvActivityDevice.View = activityView;

            // cboInactivityType shares its selection handler with cboFilterReportType on the
            // reports tab and with cboFilterOdometerSummary on the summary tab.
            txtInactivityValue.PreviewTextInput += h_txtInactivityValue_PreviewINput;
            cboInactivityType.SelectionChanged += h_cboFilterReportType_SelectionChanged;
            btnApplyInactivity.Click += h_btnApplyInactivity_Click;
            txtDeviceActivitySearch.TextChanged += h_txtDeviceActivitySearch_TextChanged;
            cboDeviceActivityFilter.SelectionChanged += h_cboDeviceActivityFilter_Changed;
            cboShowActiveInactive.SelectionChanged += h_cboDeviceActivityFilter_Changed;
            btnExportPelvotraDevicesActivity.Click += h_btnExportPelvotraDevicesActivity_Click;

            // Vertical order: map, search toolbar, coordinates and map-type toolbar, activity
            // list, inactivity and filter row.
            return Stack(Orientation.Vertical,
                mapgroup_livetrack,
                Stack(Orientation.Horizontal, lblLastRefresh, cboDeviceActivityFilter_LiveTracking, txtLivetrackingSearch,
                    chkAutoPanAndZoom, cboLiveTrackingAutoZoomOptions, btnRefreshLiveTracking),
                Stack(Orientation.Horizontal, lblMouseCoordinates1, lblZoomSeparate1, lblZoom1, btnIndividualLiveTracking,
                    cboMapTypeLive, chkUseReportIconLiveTrack, btnFindLiveTracking),
                lvActivityDevice,
                Stack(Orientation.Horizontal, txtInactivityValue, cboInactivityType, btnApplyInactivity, tbActiveCount,
                    txtDeviceActivitySearch, cboDeviceActivityFilter, cboShowActiveInactive, btnExportPelvotraDevicesActivity));
        }

        /// <summary>
        /// Builds the fleet summary tab. A strip of date filters and per-page control groups is
        /// docked on top, and below it is a tab control with the chart page and seven list pages.
        /// Every list gets its columns through AddSortableColumns, so their headers also go to
        /// lvActivity_SortClick. The eight pages are added in order, giving indexes 0 (charts) to 7
        /// (monthly analog fuel).
        /// </summary>
        private DockPanel BuildFleetSummaryTab()
        {
            tmSummaryItems.SelectionChanged += h_tmSummaryItems_SelectionChanged;

            // Six charts in a WrapPanel inside the scroll viewer. They flow left to right, wrap to
            // a new line when the width runs out, and the scroll viewer handles any overflow.
            WrapPanel charts = new WrapPanel();
            charts.Children.Add(BuildChart(chrtNoOfTrips, txtSummaryDateRangeNoOfTrips, chrtcolTotalTrips));
            charts.Children.Add(BuildChart(chrtDistance, txtSummaryDateRangeDistance, chrtcolDistance));
            charts.Children.Add(BuildChart(chrtTripTime, txtSummaryDateRangeTripTime, chrtcolTripTime));
            charts.Children.Add(BuildChart(chrtIdleTime, txtSummaryDateRangeIdleTime, chrtcolIdleTime));
            charts.Children.Add(BuildChart(chrtFuel, txtSummaryDateRangeFuelConsumed, chrtcolFuelConsumedVehicle));
            charts.Children.Add(BuildChart(chrtFuelPurchased, txtSummaryDateRangeFuelPurchased, chrtcolFuelPurchasedVehicle));
            scrollViewer.Content = charts;
            tbSummaryTrip.Content = scrollViewer;

            // Each list page follows the same pattern: a left-button-down handler on the tab item,
            // double-click and selection handlers on the list, and a view with a fixed number of
            // sortable columns, seven here.
            tbSummaryIdleTime.MouseLeftButtonDown += tbSummaryIdleTime_MouseLeftButtonDown;
            lvSummaryIdleTime.MouseDoubleClick += lvSummaryIdleTime_DoubleClick;
            lvSummaryIdleTime.SelectionChanged += h_lvSummaryIdleTime_SelectionChanged;
            lvSummaryIdleTime.View = AddSortableColumns(new GridView(), 7);
            tbSummaryIdleTime.Content = lvSummaryIdleTime;

            tbSummaryOverSpeeding.MouseLeftButtonDown += tbSummaryOverSpeeding_MouseLeftButtonDown;
            lvSummaryOverSpeeding.MouseDoubleClick += lvSummaryOverSpeeding_DoubleClick;
            lvSummaryOverSpeeding.SelectionChanged += h_lvSummarySpeeding_SelectionChanged;
            // Column layout by index: 0 to 2 plain, 3 the total-distance column field, 4 to 6
            // plain, 7 the fuel-consumption column field, eight columns in all.
            GridView overSpeedingView = new GridView();
            AddSortableColumns(overSpeedingView, 3);
            AddSortableColumn(overSpeedingView, lvSummaryOverSpeedingTotalDistance, new GridViewColumnHeader());
            AddSortableColumns(overSpeedingView, 3);
            AddSortableColumn(overSpeedingView, lvSummaryOverSpeedingTotalTotalFuelConsumption, new GridViewColumnHeader());
            lvSummaryOverSpeeding.View = overSpeedingView;
            tbSummaryOverSpeeding.Content = lvSummaryOverSpeeding;

            tbSummaryTripReport.MouseLeftButtonDown += tbSummaryTripReport_MouseLeftButtonDown;
            lvSummaryTripReport.MouseDoubleClick += lvSummaryTripReport_DoubleClick;
            lvSummaryTripReport.SelectionChanged += h_lvSummaryTrip_SelectionChanged;
            // Column counts for the remaining lists: trip report 8, parked 6, odometer 6, analog
            // fuel 2, monthly analog fuel 4.
            lvSummaryTripReport.View = AddSortableColumns(new GridView(), 8);
            tbSummaryTripReport.Content = lvSummaryTripReport;

            tbSummaryParkedReports.MouseLeftButtonDown += tbSummaryParkedReports_MouseLeftButtonDown;
            lvSummaryParkedReports.MouseDoubleClick += lvSummaryParkedReports_DoubleClick;
            lvSummaryParkedReports.SelectionChanged += h_lvSummaryParkedReports_SelectionChanged;
            lvSummaryParkedReports.View = AddSortableColumns(new GridView(), 6);
            tbSummaryParkedReports.Content = lvSummaryParkedReports;

            tbSummaryOdometer.MouseLeftButtonDown += tbSummaryOdometer_MouseLeftButtonDown;
            lvSummaryOdometer.MouseDoubleClick += lvSummaryOdometer_DoubleClick;
            lvSummaryOdometer.SelectionChanged += h_lvSummaryOdometer_SelectionChanged;
            lvSummaryOdometer.View = AddSortableColumns(new GridView(), 6);
            tbSummaryOdometer.Content = lvSummaryOdometer;

            // The analog fuel and monthly analog fuel tab items use
            // tbSummaryOdometer_MouseLeftButtonDown, the same handler as the odometer tab item.
            tbSummaryAnalogFuel.MouseLeftButtonDown += tbSummaryOdometer_MouseLeftButtonDown;
            lvSummaryAnalogFuel.MouseDoubleClick += lvSummaryAnalogFuel_DoubleClick;
            lvSummaryAnalogFuel.SelectionChanged += h_lvSummaryAnalogFuel_SelectionChanged;
            lvSummaryAnalogFuel.View = AddSortableColumns(new GridView(), 2);
            tbSummaryAnalogFuel.Content = lvSummaryAnalogFuel;

            tbSummaryAnalogMonthlyFuel.MouseLeftButtonDown += tbSummaryOdometer_MouseLeftButtonDown;
            lvSummaryAnalogMonthlyFuel.MouseDoubleClick += lvSummaryAnalogMonthlyFuel_DoubleClick;
            lvSummaryAnalogMonthlyFuel.SelectionChanged += h_lvSummaryAnalogMonthlyFuel_SelectionChanged;
            lvSummaryAnalogMonthlyFuel.View = AddSortableColumns(new GridView(), 4);
            tbSummaryAnalogMonthlyFuel.Content = lvSummaryAnalogMonthlyFuel;

            tmSummaryItems.Items.Add(tbSummaryTrip);
            tmSummaryItems.Items.Add(tbSummaryIdleTime);
            tmSummaryItems.Items.Add(tbSummaryOverSpeeding);
            tmSummaryItems.Items.Add(tbSummaryTripReport);
            tmSummaryItems.Items.Add(tbSummaryParkedReports);
            tmSummaryItems.Items.Add(tbSummaryOdometer);
            tmSummaryItems.Items.Add(tbSummaryAnalogFuel);
            tmSummaryItems.Items.Add(tbSummaryAnalogMonthlyFuel);

            // The two summary date pickers share one handler. The refresh and export-trip buttons
            // sit in the same filter strip.
            dtStartSummaryData.SelectedDateChanged += h_DateTimefilteSummary_SelectedDateChanged;
            dtEndSummaryData.SelectedDateChanged += h_DateTimefilteSummary_SelectedDateChanged;
            btnRefreshSummaryData.Click += h_btnRefreshSummaryData_Click;
            btnExportTripSummary.Click += h_btnExportDeviceTripSummary_Click;

            btnViewDetails.Click += btnViewDetails_Click;
            btnExportIdleTimeSummary.Click += h_btnExportIdleTimeSummary_Click;
            txtIdleFilterDays.TextChanged += txtIdleFilterDays_TextChanged;
            txtIdleFilterHours.TextChanged += txtIdleFilterHours_TextChanged;
            txtIdleFilterMinutes.TextChanged += txtIdleFilterMinutes_TextChanged;
            txtIdleFilterSeconds.TextChanged += txtIdleFilterSeconds_TextChanged;
            // AddChildren fills the field panel stckIdleTimeControl in argument order: view,
            // export, duration label, then the day, hour, minute and second boxes, each followed
            // by its label.
            AddChildren(stckIdleTimeControl, btnViewDetails, btnExportIdleTimeSummary, txtIdleFilterDurationLabel,
                txtIdleFilterDays, txtIdleFilterDaysLabel, txtIdleFilterHours, txtIdleFilterHoursLabel,
                txtIdleFilterMinutes, txtIdleFilterMinutesLabel, txtIdleFilterSeconds, txtIdleFilterSecondsLabel);

            // Speeding group: view and export buttons, then the max-speed box between its label
            // and its unit.
            btnViewSpeedingDetails.Click += btnViewSpeedingDetails_Click;
            btnExportOverSpeedingSummary.Click += h_btnExportOverSpeedingSummary_Click;
            txtSpeedingMaxSpeed.TextChanged += txtSpeedingMaxSpeed_TextChanged;
            AddChildren(stckSpeedingControl, btnViewSpeedingDetails, btnExportOverSpeedingSummary,
                txtSpeedingMaxSpeedLabel, txtSpeedingMaxSpeed, txtSpeedingMaxSpeedUnit);

            btnViewTripDetails.Click += btnViewTripDetails_Click;
            btnExportTripMonitoringSummary.Click += h_btnExportTripMonitoringSummary_Click;
            AddChildren(stckTripDetails, btnViewTripDetails, btnExportTripMonitoringSummary);

            btnViewParkedReportDetails.Click += btnViewParkedReportDetails_Click;
            btnExportParkedMonitoringSummary.Click += h_btnExportParkedMonitoringSummary_Click;
            AddChildren(stckParkedReportControl, btnViewParkedReportDetails, btnExportParkedMonitoringSummary);

            btnViewOdometerReportDetails.Click += btnViewOdometerReportDetails_Click;
            btnExportOdometerSummary.Click += h_btnExportOdometerSummary_Click;
            AddChildren(stckOdometerControl, btnViewOdometerReportDetails, btnExportOdometerSummary);

            btnViewAnalogFuelDetails.Click += btnViewAnalogFuelDetails_Click;
            btnExportAnalogFuelSummary.Click += h_btnExportAnalogFuelSummary_Click;
            // cboFilterOdometerSummary is placed in the analog fuel group and shares the
            // report-type selection handler.
            cboFilterOdometerSummary.SelectionChanged += h_cboFilterReportType_SelectionChanged;
            btnShowAnalogSummarySettings.Click += h_btnShowAnalogSummarySettings_Click;
            txtFuelCost.TextChanged += txtFuelCost_TextChanged;
            txtFuelCostUnit.TextChanged += txtFuelCostUnit_TextChanged;
            // txtFuelCostUnit handles Loaded as well as TextChanged.
            txtFuelCostUnit.Loaded += h_txtFuelCostunit_Loaded;
            AddChildren(stckAnalogFuelControl, btnViewAnalogFuelDetails, btnExportAnalogFuelSummary,
                cboFilterOdometerSummary, btnShowAnalogSummarySettings, txtFuelCostLabel, txtFuelCost,
                txtFuelCostUnitLabel, txtFuelCostUnit);

            txtAnalogMonthlyYearFilter.TextChanged += txtAnalogMonthlyYearFilter_TextChanged;
            btnViewAnalogMonthlyFuelDetails.Click += btnViewAnalogMonthlyFuelDetails_Click;
            btnExportAnalogMonthlyFuelSummary.Click += h_btnExportAnalogMonthlyFuelSummary_Click;
            // The monthly analog settings button uses the same handler as the analog settings
            // button.
            btnShowMonthlyAnalogSummarySettings.Click += h_btnShowAnalogSummarySettings_Click;
            AddChildren(stckAnalogMonthlyFuelControl, txtAnalogMonthlyYearFilterLabel, txtAnalogMonthlyYearFilter,
                btnViewAnalogMonthlyFuelDetails, btnExportAnalogMonthlyFuelSummary, btnShowMonthlyAnalogSummarySettings);

            // All seven control groups sit side by side in one horizontal strip after the dates
            // and the chart-size slider. Nothing in this method sets their Visibility.
            StackPanel filters = Stack(Orientation.Horizontal, dtStartSummaryData, dtEndSummaryData,
                lblSelectedDateRangeSummary, btnRefreshSummaryData, txtChartSize, sliderChartSize, btnExportTripSummary,
                stckIdleTimeControl, stckSpeedingControl, stckTripDetails, stckParkedReportControl,
                stckOdometerControl, stckAnalogFuelControl, stckAnalogMonthlyFuelControl);
            // Docked to the top and added first. tmSummaryItems is added last with no dock, so it
            // fills the rest.
            DockPanel.SetDock(filters, Dock.Top);

            DockPanel panel = new DockPanel();
            panel.Children.Add(filters);
            panel.Children.Add(tmSummaryItems);
            return panel;
        }

        /// <summary>
        /// Builds the bottom status bar as one horizontal stack, laid out left to right in argument
        /// order. It wires the modem status label, the two autocomplete boxes and the logout and
        /// update links.
        /// </summary>
        private StackPanel BuildStatusBar()
        {
            // The same handler is attached to both MouseDoubleClick and MouseDown, so it runs on
            // any mouse-button press over the label, not only on double clicks.
            lblModemConnectionStatus.MouseDoubleClick += h_lbModemConnectionStatus_MouseDoubleClick;
            lblModemConnectionStatus.MouseDown += h_lbModemConnectionStatus_MouseDoubleClick;

            // Both autocomplete boxes share the same Populating and SelectionChanged handlers, and
            // the sender tells them apart.
            autoCompleteBox1.Populating += h_autocompletebox_Populating;
            autoCompleteBox1.SelectionChanged += h_autocompletebox_SelectionChanged;
            autoCompleteBox2.Populating += h_autocompletebox_Populating;
            autoCompleteBox2.SelectionChanged += h_autocompletebox_SelectionChanged;

            // The logout and update links are Hyperlink inlines inside TextBlocks, like the
            // refresh link in the navigation panel, so only the link text reacts to clicks.
            lnkLogOUt.Click += h_lnkLogout_Click;
            txtLogOut.Inlines.Add(lnkLogOUt);

            lnkUpdate.Click += h_lnkUpdate_Click;
            lblUpdatesAvailable.Inlines.Add(lnkUpdate);

            return Stack(Orientation.Horizontal, imgModemConnection, lblModemConnectionStatus,
                txtMessageServerLastActivity, lblVersion, autoCompleteBox1, autoCompleteBox2, txtMsgServerStatus,
                txtCommServerStatus, txtLogOut, lblUsername, lblUpdatesAvailable);
        }

        #endregion

        #region Layout Helpers

        /// <summary>
        /// Creates a StackPanel of the given orientation holding the children in argument order,
        /// with the first child at the top or left. With no children it returns an empty panel. A
        /// child that already has a parent makes Children.Add throw InvalidOperationException.
        /// </summary>
        private static StackPanel Stack(Orientation orientation, params UIElement[] children)
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = orientation;
            AddChildren(panel, children);
            return panel;
        }

        /// <summary>
        /// Appends each child to an existing panel in argument order. Stack uses it for new panels,
        /// and the summary tab uses it directly to fill field panels such as stckIdleTimeControl.
        /// </summary>
        private static void AddChildren(StackPanel panel, params UIElement[] children)
        {
            foreach (UIElement child in children)
                panel.Children.Add(child);
        }

        /// <summary>
        /// Appends menu items to their parent in argument order, which is the order they appear in
        /// the submenu.
        /// </summary>
        private static void AddItems(MenuItem parent, params MenuItem[] items)
        {
            foreach (MenuItem item in items)
                parent.Items.Add(item);
        }

        /// <summary>
        /// Sets the attached Grid.Row and Grid.Column values, then adds the element. Grid clamps an
        /// index beyond its definitions to the last row or column; for example, row 5 in
        /// LayoutRoot's three rows would land in row 2. Column span is not set here;
        /// InitializeComponent sets it beforehand for the menu and the status bar.
        /// </summary>
        private static void AddToGrid(Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        /// <summary>
        /// Uses the given TextBlock as the chart's Title object and appends the single column
        /// series, then returns the same chart so calls can be nested inline inside panel
        /// arguments.
        /// </summary>
        private static Chart BuildChart(Chart chart, TextBlock title, ColumnSeries series)
        {
            chart.Title = title;
            chart.Series.Add(series);
            return chart;
        }

        /// <summary>
        /// Adds count columns, each with a new header wired to the sort handler, and returns the
        /// view so it can be assigned inline. A count of 0 or less adds nothing.
        /// </summary>
        private GridView AddSortableColumns(GridView view, int count)
        {
            for (int i = 0; i < count; i++)
                AddSortableColumn(view, new GridViewColumn(), new GridViewColumnHeader());
            return view;
        }

        /// <summary>
        /// Every sortable column in this class passes through here: the header's Click goes to
        /// lvActivity_SortClick, the header becomes the column's Header, and the column is appended
        /// to the end of the view. Callers pass in their own column or header object when other
        /// code needs to reach it, as with lvActivityLastMessageReceivedDateTime.
        /// </summary>
        private void AddSortableColumn(GridView view, GridViewColumn column, GridViewColumnHeader header)
        {
            header.Click += lvActivity_SortClick;
            column.Header = header;
            view.Columns.Add(column);
        }

        #endregion
    }
}
