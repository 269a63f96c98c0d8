/*
 * Sets up the main window's shared state and its startup work. Field initializers hold the default
 * filters, page sizes, background workers and working collections. The constructor reads the
 * logger and the logged-in user, builds the XAML tree, applies optional app settings for the poll
 * interval, currency and control-center version, then creates the polling timer and loads the
 * icons. The remaining methods start background work: clearing live-track device markers before
 * fetching unassigned devices, fetching assets, and asking the core service for its time zone.
 * Several of them can run off the UI thread, so they reach the UI through the Dispatcher.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows.Media.Animation;
using WPF.MDI;
using System.Windows;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Security;

namespace Pelvotra.M1.Win.Client
{
    public partial class MainWindow
    {
        #region Private Members

        private bool bLiveTrackReportIconUse = true;
        private System.Collections.Generic.List<GeneralProgress> gpbUploading = new System.Collections.Generic.List<GeneralProgress>();
        private System.Windows.Controls.SoundPlayerAction spAlarmPlayer = new System.Windows.Controls.SoundPlayerAction();
        private string m_sServiceCoreHostAddress = StaticFields.ServiceCoreHostAddress;
        private string m_sServiceBusinessHostAddress = StaticFields.ServiceCoreHostAddress;
        /// <summary>
        /// Five fixed colours, so any index used to pick one must stay between 0 and 4.
        /// </summary>
        private System.Windows.Media.Color[] c_TripColors = new System.Windows.Media.Color[]
                                                                {
                                                                    System.Windows.Media.Colors.Red, System.Windows.Media.Colors.Yellow, System.Windows.Media.Colors.Green,
                                                                    System.Windows.Media.Colors.Pink, System.Windows.Media.Colors.Blue
                                                                };
        private ObservableCollectionExt<DeviceGroupDisplay> devGroupDisplayAssigned = new ObservableCollectionExt<DeviceGroupDisplay>();
        private ObservableCollectionExt<DeviceGroupDisplay> devGroupUnassigned = new ObservableCollectionExt<DeviceGroupDisplay>();
        /// <summary>
        /// The initial 1 is overwritten in the constructor with the logged-in user's ID, before
        /// InitializeComponent runs.
        /// </summary>
        private int m_nUserId = 1;

        /// <summary>
        /// Each initializer reads the clock separately, so every start and end pair begins at
        /// nearly the same instant rather than spanning a day.
        /// </summary>
        private DateTime dtStartFilter = DateTime.Now;
        private DateTime dtEndFilter = DateTime.Now;
        private DateTime dtStartFuelFilter = DateTime.Now;
        private DateTime dtEndFuelFilter = DateTime.Now;
        private DateTime dtStartFilterSummary = DateTime.Now;
        private DateTime dtEndFilterSummary = DateTime.Now;
        /// <summary>
        /// Paging defaults are 20 rows for general reports and 100 rows for fuel reports.
        /// </summary>
        private int nRecordDisplayPerPage = 20;
        private int nFuelRecordDisplayPerPage = 100;
        private string sSelectedNameTV = string.Empty;
        private string sLastSelectedReport = string.Empty;
        private System.Collections.Generic.List<Configuration.Language> langs = new System.Collections.Generic.List<Configuration.Language>();

        private string sLandmarkFilter = string.Empty;
        private int nSelectedReportTypeFilter = -1;

        private DateTime dtSummaryStart = DateTime.Now;
        private DateTime dtSummaryEnd = DateTime.Now;
        private System.Collections.Generic.List<DeviceDisplay> devAssignedDisplayList = new System.Collections.Generic.List<DeviceDisplay>();
        private System.Collections.Generic.List<DeviceDisplay> devUnassignedDisplayList = new System.Collections.Generic.List<DeviceDisplay>();
        private bool bCenterSelectedDevice = true;
        private bool bAutoPanAnzoom = true;

        private bool bIsAutoRefresh = true;

        private System.Collections.ObjectModel.ObservableCollection<DeviceActivity> alActivityDevice = new System.Collections.ObjectModel.ObservableCollection<DeviceActivity>();

        private int nInactivityValue = 7;
        private int nInactivityType = 1;
        private ObservableCollectionExt<DeviceDisplay> devAlerteds = new ObservableCollectionExt<DeviceDisplay>();
        private ObservableCollectionExt<BusinessDisplayObject> assAlerteds = new ObservableCollectionExt<BusinessDisplayObject>();
        private string sFileNameExport = string.Empty;
        private bool bAutoPanAndZoomMarker = true;

        #region Modem Status

        /// <summary>
        /// This worker and the two below are created once per window. RunWorkerAsync throws if a
        /// BackgroundWorker is still busy, so a second job can't be queued on one of them while the
        /// first is running.
        /// </summary>
        System.ComponentModel.BackgroundWorker bwModemStatus = new System.ComponentModel.BackgroundWorker();
        private string sModemStatusValue = string.Empty, sModemIcon = string.Empty;
        #endregion

        #region Recent Messages w/in Server Time
        System.ComponentModel.BackgroundWorker bwDisplayRecentMessageServerActivity = new System.ComponentModel.BackgroundWorker();
        #endregion

        #region Alerted Devices
        System.ComponentModel.BackgroundWorker bwAlertedDevices = new System.ComponentModel.BackgroundWorker();
        #endregion

        #region Zones
        /// <summary>
        /// A working list of zones that lives next to the zone-fetch worker. It is kept per window
        /// instance.
        /// </summary>
        private System.Collections.Generic.List<Core.Zone> zoneListTemp = new System.Collections.Generic.List<Core.Zone>();
        System.ComponentModel.BackgroundWorker bwGetZones = new System.ComponentModel.BackgroundWorker();
        #endregion

        #region Device Settings / Read
        private System.Collections.Generic.List<Core.RL_Device_GlobalSetting> arrRLDeviceGlobalSettings =
            new System.Collections.Generic.List<Core.RL_Device_GlobalSetting>();
        #endregion

        #region Alert bool
        /// <summary>
        /// These lists of checked item and asset IDs are kept between alert checks. They start
        /// empty for each new window.
        /// </summary>
        private System.Collections.Generic.List<int> nLastCheckedItems = new System.Collections.Generic.List<int>();
        private System.Collections.Generic.List<int> nLastCheckedAssets = new System.Collections.Generic.List<int>();
        #endregion

        private string sMainSpeedDisplay = string.Empty;
        /// <summary>
        /// The change-check poll interval in seconds. The constructor may replace this default of
        /// 15 from app settings and multiplies the value by 1000 for the timer.
        /// </summary>
        private int nCheckChangesTimerSecond = 15;
        private System.Collections.Generic.List<int> _selectedReportTypesFilter = new System.Collections.Generic.List<int>();

        /// <summary>
        /// The year is captured once at construction, so the monthly analog filter does not move to
        /// the new year while the window stays open.
        /// </summary>
        private int analogMonthlyYearFilter = DateTime.Now.Year;
        /// <summary>
        /// Null means no fuel cost has been entered yet, which is different from a cost of zero.
        /// </summary>
        private double? _fuelCost = null;
        private int _controlCenterVersion = 1;

        private System.Collections.Generic.List<int> nOldArrayIdsWithAlerts = new System.Collections.Generic.List<int>();
        private System.Collections.Generic.List<CircleZone> circles = new System.Collections.Generic.List<CircleZone>();
        private System.Collections.Generic.List<CircleZone> circleLiveTrack = new System.Collections.Generic.List<CircleZone>();
        private byte[] byteFromGprs = new byte[128];
        private GeneralProgress gp = new GeneralProgress();
        private string idleFilterDays = "0";
        private string idleFilterHours = "0";
        private string idleFilterMinutes = "0";
        private string idleFilterSeconds = "0";
        /// <summary>
        /// Concatenating with an empty string turns the configured speeding limit into its text
        /// form once, when the window is created.
        /// </summary>
        private string speedingMaxSpeedKm = string.Empty + StaticFields.SpeedMovement_SpeedingLimit;

        #endregion

        public MainWindow()
        {
            // Both values are set before InitializeComponent, so handlers that fire while the XAML
            // tree loads already see them.
            objMainLogging = TMClientSettings.Logger;
            m_nUserId = StaticFields.LoggedUser.User_ID;

            InitializeComponent();
            try
            {
                // WPF allows OverrideMetadata only once per type in a process. A second MainWindow
                // built later therefore lands in the catch and only logs, and the 20 fps default
                // from the first call stays in force.
                Timeline.DesiredFrameRateProperty.OverrideMetadata(
                    typeof(Timeline),
                    new FrameworkPropertyMetadata { DefaultValue = 20 });  // our default value
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occured while getting desired frame rate property: " + ex.Message);
            }

            // If the key is missing, the default of 15 s stays. A value that doesn't parse, such
            // as "abc", falls back to 5 s, not 15. A value of "30" gives the timer 30 × 1000 =
            // 30000 ms.
            if (System.Configuration.ConfigurationManager.AppSettings["checkchangespollseconds"] != null)
            {
                try
                {
                    nCheckChangesTimerSecond = int.Parse(System.Configuration.ConfigurationManager.AppSettings["checkchangespollseconds"].ToString());
                }
                catch
                {
                    nCheckChangesTimerSecond = 5;
                }
            }

            if (System.Configuration.ConfigurationManager.AppSettings["defaultcurrency"] != null)
            {
                // Because of Trim, a blank or whitespace-only value counts as absent. A non-blank
                // value marks the currency as configured and shows it as the fuel cost unit.
                string s = System.Configuration.ConfigurationManager.AppSettings["defaultcurrency"].ToString().Trim();
                if (!string.IsNullOrEmpty(s))
                {
                    this._hasDefaultCurrency = true;
                    this._fuelCostUnit = s;
                    this.txtFuelCostUnit.Text = this._fuelCostUnit;
                }
            }

            if (System.Configuration.ConfigurationManager.AppSettings["controlcenterversion"] != null)
            {
                // A missing, blank or non-integer value leaves the version at 1.
                string s = System.Configuration.ConfigurationManager.AppSettings["controlcenterversion"].ToString().Trim();
                if (!string.IsNullOrEmpty(s))
                {
                    try
                    {
                        this._controlCenterVersion = int.Parse(s);
                    }
                    catch
                    {
                        this._controlCenterVersion = 1;
                    }
                }
            }

            // Without a configured currency, the four fuel-cost controls are collapsed. With one,
            // they keep the visibility the XAML gives them.
            if(!this._hasDefaultCurrency)
            {
                this.txtFuelCostLabel.Visibility = Visibility.Collapsed;
                this.txtFuelCost.Visibility = Visibility.Collapsed;
                this.txtFuelCostUnitLabel.Visibility = Visibility.Collapsed;
                this.txtFuelCostUnit.Visibility = Visibility.Collapsed;
            }

            // The timer is only created here, with no handler and no start. System.Timers.Timer
            // rejects intervals of zero or below, so a poll setting of 0 or a negative value makes
            // this line throw.
            objMethodTimer = new System.Timers.Timer(nCheckChangesTimerSecond * 1000);
            // siteoforigin resolves the images from the application's launch folder. app.ico and
            // alert.png must therefore be deployed there as loose files, not as embedded
            // resources.
            string strSource = "pack://siteoforigin:,,,";
            this.Icon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(strSource + "/images/app.ico"));
            imgAlertIndicator.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(strSource + "/images/alert.png"));

            // The year box starts at the current year, which matches the analogMonthlyYearFilter
            // initializer.
            txtAnalogMonthlyYearFilter.Text = DateTime.Now.Year.ToString();


            objMainLogging.Info("Main Window Initialized");
        }

        /// <summary>
        /// This property and the one below are read-only views of flags that other code in the
        /// class sets. Nothing in this file changes them.
        /// </summary>
        public bool IsLogOut
        {
            get { return bLogOut; }
        }

        public bool ShowClientConnectionError
        {
            get { return bShowClientConnectionError; }
        }

        /// <summary>
        /// The loading indicator is hidden through the Dispatcher, so this overload can be called
        /// from a worker thread.
        /// </summary>
        private void ProcessPelvotraList()
        {
            this.Dispatcher.Invoke(new System.Action<bool>(tmPelvotraList.ShowHideLoading), new object[] { false });
            // Only markers whose shape is exactly CustomMarker are selected, because GetType
            // equality skips subclasses. The ToList snapshot lets the loop remove items from the
            // same collection it queried.
            var pelvotrasOnMap = MainMap_LiveTrack.Markers.Where(o => (o.Shape != null) && (o.Shape.GetType() == typeof(CustomMarker))).ToList();
            for (int i = 0; i < pelvotrasOnMap.Count; i++)
            {
                try
                {
                    MainMap_LiveTrack.Markers.Remove(pelvotrasOnMap[i]);
                }
                catch (Exception ex)
                {
                    // If a direct removal throws, the same removal is retried on the UI thread and
                    // the first error is then logged.
                    this.Dispatcher.Invoke(new System.Func<GMap.NET.WindowsPresentation.GMapMarker, bool>(MainMap_LiveTrack.Markers.Remove), new object[] { pelvotrasOnMap[i] });
                    objMainLogging.Error("An error occured while removing live tracking markers at ProcessPelvotraList. " + ex.Message);
                }
            }

            // Each call creates a fresh worker, so overlapping refreshes each run their own fetch.
            // Here the DoWork handler receives no argument, so e.Argument is null.
            System.ComponentModel.BackgroundWorker bwUnassignedDevicesChecker = new System.ComponentModel.BackgroundWorker();
            bwUnassignedDevicesChecker.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwGetUnassignedPelvotra_DoWork);
            bwUnassignedDevicesChecker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(h_bwGetUnassignedPelvotra_RunWorkerCompleted);
            bwUnassignedDevicesChecker.RunWorkerAsync();
        }

        /// <summary>
        /// Clears the markers the same way as the parameterless overload, but leaves the loading
        /// indicator alone. The worker always gets true as its argument.
        /// </summary>
        private void ProcessPelvotraList(bool bRefreshOnly)
        {
            var pelvotrasOnMap = MainMap_LiveTrack.Markers.Where(o => (o.Shape != null) && (o.Shape.GetType() == typeof(CustomMarker))).ToList();
            for (int i = 0; i < pelvotrasOnMap.Count; i++)
            {
                try
                {
                    MainMap_LiveTrack.Markers.Remove(pelvotrasOnMap[i]);
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(new System.Func<GMap.NET.WindowsPresentation.GMapMarker, bool>(MainMap_LiveTrack.Markers.Remove), new object[] { pelvotrasOnMap[i] });
                    objMainLogging.Error("An error occured while removing live tracking markers at ProcessPelvotraList(bool). " + ex.Message);
                }
            }

            System.ComponentModel.BackgroundWorker bwUnassignedDevicesChecker = new System.ComponentModel.BackgroundWorker();
            bwUnassignedDevicesChecker.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwGetUnassignedPelvotra_DoWork);
            bwUnassignedDevicesChecker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(h_bwGetUnassignedPelvotra_RunWorkerCompleted);
            bwUnassignedDevicesChecker.RunWorkerAsync(true);
        }

        /// <summary>
        /// Hides the vehicle list's loading indicator through the Dispatcher, then starts a fresh
        /// worker for the asset fetch. No markers are removed here.
        /// </summary>
        private void ProcessAssetList()
        {
            this.Dispatcher.Invoke(new System.Action<bool>(tmVehicleList.ShowHideLoading), new object[] { false });

            System.ComponentModel.BackgroundWorker bwUnassignedAssetsChecker = new System.ComponentModel.BackgroundWorker();
            bwUnassignedAssetsChecker.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwGetAssets_DoWork);
            bwUnassignedAssetsChecker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(h_bwGetAssets_RunWorkerCompleted);
            bwUnassignedAssetsChecker.RunWorkerAsync();
        }

        /// <summary>
        /// No completion handler is attached. The result reaches the UI only through the Dispatcher
        /// call inside DoWork, and a failure only through the log.
        /// </summary>
        private void GetServerTimeZone()
        {
            System.ComponentModel.BackgroundWorker bwServerTz = new System.ComponentModel.BackgroundWorker();
            bwServerTz.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwGetServerTimeZone_DoWork);
            bwServerTz.RunWorkerAsync();
        }
        private void h_bwGetServerTimeZone_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            MiveRio.ServerComponentServiceClient proxy = null;
            try
            {
                // The binding is built in code against the core host address. Both size limits are
                // int.MaxValue (2147483647). In buffered transfer mode WCF requires MaxBufferSize
                // to equal MaxReceivedMessageSize, so change the two together.
                EndpointAddress endpoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
                basicHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
                basicHttpBinding.UseDefaultWebProxy = true;
                basicHttpBinding.TextEncoding = System.Text.Encoding.UTF8;
                basicHttpBinding.MaxBufferSize = int.MaxValue;
                basicHttpBinding.MaxReceivedMessageSize = 2147483647L;

                proxy = new MiveRio.ServerComponentServiceClient(basicHttpBinding, endpoint);
                string sServerTimeZone = proxy.GetServerTimeZoneInfo();

                // A null reply leaves StaticFields.ServerTimeZoneInfo as it was. A malformed
                // string makes FromSerializedString throw, and the catch logs that only at Debug
                // level.
                if (sServerTimeZone != null)
                {
                    StaticFields.ServerTimeZoneInfo = TimeZoneInfo.FromSerializedString(sServerTimeZone);
                    DeviceActivity.SetServerTimeZoneInfo(sServerTimeZone);
                    objMainLogging.Info("Time Zone: " + sServerTimeZone);

                    // This code runs on the worker thread, so the tooltip is changed through the
                    // Dispatcher. The old tooltip is logged before it is replaced.
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        objMainLogging.Info("TIMEZONE Tooltip: " + lvActivityLastMessageReceivedDateTime.ToolTip);
                        lvActivityLastMessageReceivedDateTime.ToolTip = "Detected time zone for received date time is in " + StaticFields.ServerTimeZoneInfo.DisplayName;
                    }));
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Debug("Time Zone Error: " + ex.Message);
            }
            finally
            {
                // The client is closed on success and on failure. proxy is still null if the
                // binding setup or the client constructor threw.
                Utilities.CloseClients(proxy);
            }
        }

        private void InitOverSpeedingSummaryList()
        {
            // In speed-movement mode 1 the distance and fuel columns are removed from the
            // over-speeding grid. This matches the columns ExportOverSpeedingSummary leaves out of
            // its CSV in that mode.
            if (StaticFields.SpeedMovementMode == 1)
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    System.Windows.Controls.GridView gridView = (System.Windows.Controls.GridView)this.lvSummaryOverSpeeding.View;
                    gridView.Columns.Remove(this.lvSummaryOverSpeedingTotalDistance);
                    gridView.Columns.Remove(this.lvSummaryOverSpeedingTotalTotalFuelConsumption);
                }));
            }
        }

        
    }
}
