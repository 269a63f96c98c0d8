/*
 * Holds the instance state of the main window's partial class. It keeps arrays of devices, asset
 * groups, reports, zones, landmarks, fuel records and logs, plus the current tree selection. It
 * also keeps three background workers and a timer, paging and sort state, observable summary
 * collections, and flags for connection, modem, alert and activity checks. Only private fields and
 * one constant are declared here, and their initial values set the starting state.
 */
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Media;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using Xceed.Wpf.Toolkit;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string c_sImageDefaultGroup = "/images/asset_icons/_def_group.png";

        // Logging
        private NLog.Logger objMainLogging;

        private GeneralProgress genProgressDialog;

        /// <summary>
        /// The array fields start null rather than empty, so any code reading them must test for
        /// null before use.
        /// </summary>
        private Device_Group[] devFullAssigned = null;

        private Device_Group[] devFullUnassigned = null;

        private Device_Group[] devUnassigned = null;

        private AssetGroupDisplay[] assetGroups = null;

        private LocationReport[] lrpReports;

        // approved - user logged off
        private bool bLogOut = false;

        private BackgroundWorker bwSelectedAsset = null;

        private BackgroundWorker bwLiveTracking = null;

        private BackgroundWorker bwGetDeviceActivity = null;

        private LocationReportDisplay[] lrpDisplayReports = null;

        /// <summary>
        /// The paging counters here and below start at 1, not 0, so the first row and first page
        /// are numbered one.
        /// </summary>
        private int nRecordDisplayStartRow = 1;

        private int nCurrentPage = 1;

        private int nCurrentFuelPage = 1;

        private BusinessDisplayObject selectedTreeItem = null;

        private DeviceDisplay devSelected = null;

        private AssetGroupDisplay assGroupSelected = null;

        private DeviceGroupDisplay devGroupSelected = null;

        /// <summary>
        /// Paired with _CurAdorner: the header of the current sort column and its SortAdorner, both
        /// null until a sort is set.
        /// </summary>
        private GridViewColumnHeader _CurSortCol;

        private SortAdorner _CurAdorner;

        private int zIndexCounter;

        private int nSelectedSummaryDataView = 0;

        private List<AssetValueChartDisplay> objCurrentNoTripAssetValueChartDisplay;

        private List<FuelValueChartDisplay> objCurrentFuelValueChartDisplay;

        private bool bExcludeInfoReports = false;

        /// <summary>
        /// One of the few flags here that start true, along with bFillDevice and bFirstFill.
        /// </summary>
        private bool bIsTabPelvotraSelected = true;

        private List<BusinessDisplayObject> bussDisplayList;

        private bool bAutoZoom = false;

        private int nTripColorCounter = 0;

        private bool bModemDetectingStarted = false;

        private bool bModemDetectingFinished = false;

        private bool bMessageReceived = false;

        private Utilities.InternetConnectionState_e ieFlags;

        private DateTime dtLastMessageRefreshFromLog;

        /// <summary>
        /// Starts at -1 rather than 0, like nLastEventID, nLastIDCheck, nLastIDRefreshedState,
        /// nLastDevIdSelected and nLastDevGroupIdSelected, so an id of 0 still differs from the
        /// starting value.
        /// </summary>
        private int nPreviousSelectedDevId = -1;

        private IndividualLiveTracking fLiveTracking;
        /// <summary>
        /// Written as System.Timers.Timer because System.Threading and System.Timers are both
        /// imported and each declares a Timer, so the short name would be ambiguous.
        /// </summary>
        private System.Timers.Timer objMethodTimer;

        private FuelRecord[] arrFuelRecords = null;

        private bool bCSVWritten = false;

        private int nLastEventID = -1;

        private int nLastIDCheck = -1;

        private bool bRefreshLiveTracking = false;

        private bool bFilterAlertedReportsOnly = false;

        private ServerComponent[] servesStatus = null;

        private Pelvotra.M1.Communication.SysLog[] objLogs = null;

        private Zone[] zoneList = null;

        private Pelvotra.M1.Core.ZonePoint[] zonePointList = null;

        private CustomLandmark[] ldList = null;

        private RL_Zone_Device[] zone_dev_list = null;

        private Device[] zoneDevice = null;

        private bool bShowClientConnectionError = false;

        private int nViewDevFilter = 0;

        private Reconnecting rc = null;

        /// <summary>
        /// Nullable, unlike the DateTime.MinValue start of dtLastUpdateServerNotEqualtoCheck below,
        /// so the two fields use different markers for no value yet.
        /// </summary>
        private DateTime? dtLastUpdateServer = null;

        private int nLastDevIdSelected = -1;

        private int nLastDevGroupIdSelected = -1;

        private bool bShowDisconnectedOnReportsList = false;

        private Boolean bIsDeviceActivityChecking = false;

        private Boolean bAlertDeviceNewRefresh = false;

        /// <summary>
        /// Each of the seven summary collections holds its own display type, except the two analog
        /// fuel fields, which share SummaryAnalogFuelDisplay.
        /// </summary>
        private ObservableCollectionExt<SummaryIdleTimeDisplay> _idleTimeSummaries;
        private ObservableCollectionExt<SummarySpeedingDisplay> _speedingSummaries;
        private ObservableCollectionExt<SummaryTripDisplay> _tripSummaries;
        private ObservableCollectionExt<SummaryParkedReportDisplay> _parkedSummaries;
        private ObservableCollectionExt<SummaryOdometerReportDisplay> _odometerSummaries;
        private ObservableCollectionExt<SummaryAnalogFuelDisplay> _analogFuelSummaries;
        private ObservableCollectionExt<SummaryAnalogFuelDisplay> _analogMonthlyFuelSummaries;

        private int[] nAccessibleLD = null; //accessible LD to user
        private DataRow[] drModem;

        private int analogDetailsDisplayMode = 0;

        private  String _fuelCostUnit;
        private  bool _hasDefaultCurrency;

        private bool bAlreadyDetectedChanges = false;

        private bool bHasRefreshedActivity = false;

        private bool bCheckAlertDone = false;
        private bool bCheckModemDone = false;
        private bool bCheckRecentActivityDone = false;

        /// <summary>
        /// Fully qualified because System.Windows.Data is not among the imports.
        /// </summary>
        private System.Windows.Data.CollectionView activityView;

        private bool bFillDevice = true;

        private bool bFirstFill = true;

        private bool bIsShowAllCheckedItem = false;

        private bool bGprsConnected = false;
        private bool bModemConnected = false;
        private bool bModemGPRSConnected = false;
        /// <summary>
        /// Declared int despite its b prefix, so it can hold more than two values; it starts at 0.
        /// </summary>
        private int bDateTimeWarningDB = 0;
        private int nLastIDRefreshedState = -1;
        /// <summary>
        /// DateTime.MinValue is earlier than any real timestamp, so a first comparison against a
        /// later time always finds this one older.
        /// </summary>
        private DateTime dtLastUpdateServerNotEqualtoCheck = DateTime.MinValue;

        private bool bShowZone = false;

        private bool bShowLD = false;

        private bool bISCommConnError = false;

        private bool isDBSizeAlmostFull = false;

        private String[] dbStatus = null;

        private int nDeviceCount = 0;

        private FullModemList fModemList = null;

        private int nKnownConnectedModems = 0;
        private bool bRefreshModemConn = false;
    }
}
