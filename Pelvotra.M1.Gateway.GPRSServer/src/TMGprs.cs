/*
 * Startup and background work for the GPRS gateway Windows service. OnStart reads app settings
 * into fields, falling back to defaults when a value is missing or invalid, then loads the string
 * resources and server settings. It then sets up logging, forwarding, the database connection,
 * language files, the GPRS server and the modem, and starts timers and background threads for zone
 * checking, device connection polling, outbox polling, message queues and the optional batch write
 * of latest reports. Device rows go into _devices and the latest location, received and status
 * reports go into reportCache. InitLastSequenceReceived and the batch timer read both of these, so
 * GetDeviceList and GetCurrentLocationReport must run before them. Byte payloads passed to
 * SendForward are sent as UDP datagrams when the navigilfwd setting is 1.
 */
using Newtonsoft.Json;
using NodaTime;
using NodaTime.Text;
using System;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Timers;
using System.Configuration;
using System.Configuration.Install;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.ComponentModel;
using System.Threading;
using System.Text;
using System.Data.Linq;
using NLog;
using NLog.Targets;
using Pelvotra.M1.Commons;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using Pelvotra.M1.Network;
using Pelvotra.M1.Security;
using RabbitMQ.Client;
using System.Data;

namespace Pelvotra.M1.Gateway.GPRSServer
    {
    /// <summary>
    /// TM 1 GPRS SERVER
    /// This is the main server that initialize the modem and start the GPRS SERVER
    /// to listen to the port defined in the TMGprsServerSettings, it will also poll
    /// for connected devices.
    /// </summary>
    partial class TMGprs : ServiceBase
        {
        /// <summary>
        /// Filled by TMGprsServerSettings.FromConfig in OnStart; an exception there is rethrown, so
        /// the service does not start without it.
        /// </summary>
        private TMGprsServerSettings tmServConfig;
        /// <summary>
        /// The resource manager for Strings to be used in the running of this program
        /// </summary>
        private ResourceManager m_rmMainResxManager;
        /// <summary>
        /// Logger object for SMS
        /// </summary>
        private NLog.Logger objSMSLogging;
        /// <summary>
        /// Logger object for GPRS Data general purpose transmission
        /// </summary>
        private NLog.Logger objMainLogging;
        /// <summary>
        /// Logger objcet for M2M - M2M invalid Logs
        /// </summary>
        private NLog.Logger objM2MInvalidLogging;
        /// <summary>
        /// Logger object for MQ
        /// </summary>
        private NLog.Logger objMQLogging;
        /// <summary>
        /// The GPRS SERVER listens to the port configured in TMGprsServerSettings
        /// </summary>
        private M1GprsServer _objMainGPRS;

        private List<LanguageFile> StaticLanguageFiles = new List<LanguageFile>();
        /// <summary>
        /// Connection string used by the direct SqlConnection work on DeviceLatestReport; it starts
        /// empty and must hold a value before those methods run.
        /// </summary>
        private String sTempConnString = String.Empty;
        /// <summary>
        /// Connection string given to the LINQ data contexts that read devices and location
        /// reports.
        /// </summary>
        private String sDBConnectionString = String.Empty;
        private CultureInfo ciCurrentUICulture;
        private List<M1FleetClientConnection> objM1FleetConnectionList = new List<Pelvotra.M1.Network.M1FleetClientConnection>();
        /// <summary>
        /// Full path of the one *.fw file in the fw folder beside the executable; it stays empty
        /// when the folder holds no such file or more than one.
        /// </summary>
        private String sMainFW = String.Empty;
        private IPEndPoint epFwdEP;
        private System.Net.Sockets.Socket socFwd;
        private List<Socket> socClientFwd = new List<Socket>();

        private int nFWDDataPortBroadCast;

        private System.Timers.Timer tmPollDevConnections;
        private System.Timers.Timer tmPollOutboxForGprs;
        private String sLastWriteLogFilename = String.Empty;
        bool bIsLogBytes;


        private List<String> arrOTAUnits = new List<string>();

        List<string> sUnkownIMEICounter = new List<string>();
        /// <summary>
        /// Falls back to 10 when max_unknown_device_message_count is missing, not a number or below
        /// 3.
        /// </summary>
        int sUnkownIMEIMaxCount = 10;

        DateTime dtLastRcvd = DateTime.Now;
        /// <summary>
        /// Minutes, read from nomsgtimeoutminutes; it is 30 when that setting cannot be parsed.
        /// </summary>
        Int32 nNoMsgTimeout = 30;

        bool bIsCustomAlarmEnabled = false;
        bool bIsScheduledDrivingEnabled = false;
        bool bIsOdometerAlarmEnabled = false;
        List<OutboundSMS> outboundSms = new List<OutboundSMS>();
        System.Timers.Timer _tmPollZoneRecords;
        bool _isStopping = false;

        private GlobalSetting smtpGlobal;
        /// <summary>
        /// This list and the two below are filled with fixed report type codes by
        /// initListReportTypes.
        /// </summary>
        private List<int> _listMovingReportTypes;
        private List<int> _listStoppedReportTypes;
        private List<int> _listScheduledDrivingReportTypes;
        /// <summary>
        /// Seconds from accel_decel_ignored_timerange_sec, with no range check; 0 when the setting
        /// is missing or invalid.
        /// </summary>
        int _accelDecelIgnoredTimerangeSec = 0;

        ZoneCache _zoneCache = new ZoneCache();
        private ConcurrentQueue<ZoneCheckingParams> _zoneCheckingQueue = new ConcurrentQueue<ZoneCheckingParams>();
        /// <summary>
        /// No lower bound is applied to the configured thread count.
        /// </summary>
        int _countZoneCheckingThreads = 1;
        /// <summary>
        /// Refresh period for zone records; configured values under 60 are raised to 60.
        /// </summary>
        int _zoneRecordsUpdatePeriodSec = 900;

        ReportCache reportCache;
        System.IO.FileInfo[] fiLanguages;
        bool bSaveFutureReports = false;
        private System.Net.Sockets.Socket _socketServerForward;
        private IPEndPoint _ipEPServerForward;
        bool bUseDevNameAsCustomInfo = false;
        /// <summary>
        /// Keyed by the last eight characters of a device IMEI, with the sequence of that device's
        /// latest received report as the value; InitLastSequenceReceived seeds it at startup.
        /// </summary>
        private Dictionary<string, uint> latestReceived = new Dictionary<string, uint>();
        /// <summary>
        /// Read from terminatorlength without a range check; 4 when the setting is missing or
        /// invalid.
        /// </summary>
        int nTerminatorLen = 4;
        /// <summary>
        /// Outbox check period in milliseconds
        /// </summary>
        int outboxCheckIntervalms = 5000;

        bool _batchProcessDeviceLatestReports = false;
        bool _clearDeviceLatestReportsOnStart = false;
        bool _enableDeviceLogger = false;
        List<Device> _devices = new List<Device>();
        int _batchProcessDeviceLatestReportsPeriodSec = 30; // min. 5 seconds 
        bool _disableSysLogs = false;
        System.Timers.Timer tmBatchProceessCurrentActivity;
        /// <summary>
        /// Lower bound of the batch window: cached reports received at or after this time are
        /// written. It advances only when a batch pass completes without an exception.
        /// </summary>
        DateTime _lastBatchProcessCurrentActivityDateTime = DateTime.Now;

        M1Dictionary<int, object> _dictScheduledDrivingLocks = new M1Dictionary<int, object>();
        M1Dictionary<string, Pelvotra.M1.Network.EAGprsClientDataReceivedEventArgs> _dictIncompletePackets = new M1Dictionary<string, Pelvotra.M1.Network.EAGprsClientDataReceivedEventArgs>();

        private bool _hasTempsensorLiterals;

        private string _strScheduledDrivingAlertOn = "Scheduled Driving Alert: On";
        private string _strScheduledDrivingAlertOff = "Scheduled Driving Alert: Off";
        private string _strOdometerAlarm = "Odometer Alert";
        /// <summary>
        /// The concatenation gives "(2004, Odometer Alert)"; unlike _strOdometerAlarm, this text is
        /// not replaced by the odometer_alarm_string setting.
        /// </summary>
        private string _strOdometerAlarmOtherInfo = "(" + 2004 + ", Odometer Alert)";

        /// <summary>
        /// Opened on a background thread in OnStart only when mq_enabled is 1; it stays null
        /// otherwise or when connecting fails.
        /// </summary>
        IConnection _mqConnection;
        IModel _mqChannel;

        /// <summary>
        /// A second, independent connection opened the same way when mq2_enabled is 1.
        /// </summary>
        IConnection _mq2Connection;
        IModel _mq2Channel;

        int _waitPacketPartsSeconds = 15; // seconds

        bool _autoAddLTFRBDevice = false;
        bool _disableZoneChecking = false;

        private string _tempsensorLiterals="";

        private string _tempsensorAlarmLiterals="";

        byte[] btTempHeader;

        Modem mdm;

        private System.ComponentModel.IContainer components;

        public TMGprs()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Records the culture of the service thread as it was at startup.
            ciCurrentUICulture = Thread.CurrentThread.CurrentCulture;

            // Registered before any other startup step, so unhandled exceptions on any thread,
            // including the threads started below, reach the handler.
            AppDomain.CurrentDomain.UnhandledException +=
               new UnhandledExceptionEventHandler(h_CurrentDomain_UnhandledException);

            initListReportTypes();

            try 
                {
                // A missing key makes ToString throw on null, and non-numeric text makes Parse
                // throw; both cases land in the catch and keep 30.
                nNoMsgTimeout = Int32.Parse(ConfigurationManager.AppSettings["nomsgtimeoutminutes"].ToString());
                }
            catch
                {
                nNoMsgTimeout = 30;
                }

            // These flags turn on only for the exact text "1"; any other value or a missing key
            // leaves them false.
            if (ConfigurationManager.AppSettings["logbytes"] == "1")
                {
                bIsLogBytes = true;
                }

            if (ConfigurationManager.AppSettings["custom_alarm_enable"] == "1")
            {
                bIsCustomAlarmEnabled = true;
            }

            if (ConfigurationManager.AppSettings["scheduled_driving_enable"] == "1")
            {
                bIsScheduledDrivingEnabled = true;
            }

            if (ConfigurationManager.AppSettings["odometer_alarm_enable"] == "1")
            {
                bIsOdometerAlarmEnabled = true;
            }

            if (ConfigurationManager.AppSettings["auto_add_unknown_ltfrb_device"] == "1")
            {
                _autoAddLTFRBDevice = true;
            }

            // The default time zone is overwritten only when the setting is non-empty.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["default_timezone"]))
            {
                _ltfrbDefaultDateTimeZone = ConfigurationManager.AppSettings["default_timezone"].ToString();
            }

            if (ConfigurationManager.AppSettings["disable_zone_checking"] == "1")
            {
                _disableZoneChecking = true;
            }

            try {
                nTerminatorLen = Int32.Parse(ConfigurationManager.AppSettings["terminatorlength"].ToString());
                }
            catch {
                nTerminatorLen = 4;
                }

            try {
                // A negative value falls back to 5000, but 0 is kept; with 0, no outbox timer is
                // created further down.
                outboxCheckIntervalms = Int32.Parse(ConfigurationManager.AppSettings["outbox_check_interval_ms"].ToString());
                if (outboxCheckIntervalms < 0) {
                    outboxCheckIntervalms = 5000;
                }
            }
            catch {
                outboxCheckIntervalms = 5000;
            }

            try {
                // Values below 3 count as invalid: for example, 2 becomes 10 while 3 stays 3.
                sUnkownIMEIMaxCount = Int32.Parse(ConfigurationManager.AppSettings["max_unknown_device_message_count"].ToString());
                if (sUnkownIMEIMaxCount < 3) {
                    sUnkownIMEIMaxCount = 10;
                }
            }
            catch {
                sUnkownIMEIMaxCount = 10;
            }

            if (ConfigurationManager.AppSettings["save_future_reports"] == "1")
                {
                bSaveFutureReports = true;
                }

            if (ConfigurationManager.AppSettings["batch_process_device_latest_reports"] == "1")
            {
                _batchProcessDeviceLatestReports = true;
            }

            try
            {
                // Values below 5 reset to 30 (for example, 4 becomes 30), so the later check of >=
                // 5 before creating the batch timer always passes.
                _batchProcessDeviceLatestReportsPeriodSec = Int32.Parse(ConfigurationManager.AppSettings["batch_process_device_latest_reports_period_sec"].ToString());
                if (_batchProcessDeviceLatestReportsPeriodSec < 5)
                {
                    _batchProcessDeviceLatestReportsPeriodSec = 30;
                }
            }
            catch
            {
                _batchProcessDeviceLatestReportsPeriodSec = 30;
            }

            if (ConfigurationManager.AppSettings["clear_device_latest_reports_on_start"] == "1")
            {
                _clearDeviceLatestReportsOnStart = true;
            }

            if (ConfigurationManager.AppSettings["disable_syslogs"] == "1")
            {
                _disableSysLogs = true;
            }

            if (ConfigurationManager.AppSettings["skip_fw_file_check"] == "1")
            {
                _skipFWFileCheck = true;
            }

            try
            {
                _accelDecelIgnoredTimerangeSec = Int32.Parse(ConfigurationManager.AppSettings["accel_decel_ignored_timerange_sec"].ToString());
            }
            catch
            {
                _accelDecelIgnoredTimerangeSec = 0;
            }

            Assembly myDLLAssembly;

            try
            {
                // The resource strings come from the Commons assembly in the executable's folder,
                // not from this assembly. Log messages below depend on m_rmMainResxManager, so a
                // failure here is rethrown and startup stops.
                myDLLAssembly = System.Reflection.Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Pelvotra.M1.Commons.dll"));
                m_rmMainResxManager = new ResourceManager("Pelvotra.M1.Commons.Strings", myDLLAssembly);

                tmServConfig = TMGprsServerSettings.FromConfig();
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                _waitPacketPartsSeconds = Int32.Parse(ConfigurationManager.AppSettings["wait_packet_parts_seconds"].ToString());
            }
            catch
            {
                _waitPacketPartsSeconds = 15; // 15 seconds
            }

            try
            {
                // A missing key throws in ToString and ends in the catch, which leaves device
                // logging off.
                _enableDeviceLogger = ConfigurationManager.AppSettings["enable_device_logger"].ToString() == "1";
            }
            catch
            {
                _enableDeviceLogger = false;
            }

            // Logging must exist before the first objMainLogging call below; none of the setting
            // reads above are logged.
            InitializeLogging();
            InitializeDataForward();

            objMainLogging.Info(FormatMessage(1100, "ServiceStarting"));
            objMainLogging.Info(FormatMessage(1010, "InitializeLogging"));

            // Runs before any of the queries below that read devices, language files or reports.
            TryConnectToDb();

            try
            {
                // A failure loading language files is only logged, and startup continues.
                LoadLanguageFiles();
            }
            catch (Exception ex1)
            {
                if (objMainLogging != null)
                {
                    objMainLogging.Error("Unable to load language files: " + ex1.Message);
                }
            }

            UpdateDeviceType();
            InitializeGPRSServer(); //This initialize as GPRS Server
            InitSMTPGlobal();

            try
            {
                _countZoneCheckingThreads = Int32.Parse(ConfigurationManager.AppSettings["count_zone_checking_threads"].ToString());
            }
            catch
            {
                _countZoneCheckingThreads = 1;
            }

            try
            {
                // For example, 30 becomes 60; a missing or non-numeric value gives 900, which
                // makes a 900 000 ms timer.
                _zoneRecordsUpdatePeriodSec = Int32.Parse(ConfigurationManager.AppSettings["zone_records_update_period_sec"].ToString());
                if (_zoneRecordsUpdatePeriodSec < 60)
                {
                    _zoneRecordsUpdatePeriodSec = 60;
                }
            }
            catch
            {
                _zoneRecordsUpdatePeriodSec = 900;
            }

            // Zone checking and its refresh timer start on their own thread, so OnStart does not
            // wait for them. If StartZoneChecking throws, the timer is never created and the error
            // is only logged.
            new System.Threading.Thread(() =>
            {
                try
                {
                    StartZoneChecking();
                    _tmPollZoneRecords = new System.Timers.Timer(_zoneRecordsUpdatePeriodSec * 1000);
                    _tmPollZoneRecords.AutoReset = true;
                    _tmPollZoneRecords.Elapsed += new ElapsedEventHandler(h_tmPollZoneRecordsUpdateElapsed);
                    _tmPollZoneRecords.Enabled = true;
                }
                catch (Exception ex)
                {

                    objMainLogging.Error("Unable to start zone checking: " + ex.Message);
                }
            }).Start();

            try
            {
                // If the query throws, _devices keeps its previous list, which at first is the
                // empty list from the field initializer.
                GetDeviceList();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Unable to get device list: " + ex.Message);
            }

            try
            {
                // Must follow GetDeviceList because it inserts one row per device that list
                // loaded.
                InitDeviceLatestReportTable();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Unable to initialize device latest reports: " + ex.Message);
            }

            try
            {
                objMainLogging.Info(FormatMessage(2013, "GPRSSetAsModem"));
                // The modem step is the only one whose failure is both logged and rethrown here,
                // so a modem failure stops the service from starting.
                ProcessModem(true);

                objMainLogging.Info(FormatCustomMessage(1000, m_rmMainResxManager.GetString("OK") + ": " + m_rmMainResxManager.GetString("GPRSSetAsModem")));
            }
            catch (Exception ex)
            {
                objMainLogging.Error(FormatCustomMessage(666, m_rmMainResxManager.GetString("Failed") + ": " + m_rmMainResxManager.GetString("GPRSSetAsModem") + " " + ex.Message));
                throw ex;
            }

            string sFWPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "fw");
      
            if (System.IO.Directory.Exists(sFWPath))
                {
                DirectoryInfo dirFt = new DirectoryInfo(sFWPath);
                FileInfo[] files = dirFt.GetFiles("*.fw");

                // More than one *.fw file is treated as ambiguous: no file is chosen and a warning
                // is logged. Exactly one file becomes sMainFW.
                if (files.Length > 1)
                    {
                    sMainFW = String.Empty;
                    objMainLogging.Warn(FormatCustomMessage(3019, "GPRSFWMultiple"));
                    }
                else
                    {
                    if (files.Length > 0)
                        {
                        sMainFW = files[0].FullName;
                        objMainLogging.Info(FormatCustomMessage(2019, m_rmMainResxManager.GetString("GPRSFWSet") + " " + sMainFW));
                        }
                    else
                        {
                        sMainFW = String.Empty;
                        }
                    }
                }

            try
                {
                // A failure to load formats is logged and startup continues.
                Pelvotra.M1.Network.M2MParser.LoadFormats();
                objMainLogging.Info("M2M Parser formats has been loaded.");
                }
            catch (Exception ex)
                {
                objMainLogging.Error("Error loading M2M Parser formats. " + ex.Message);
                }

            // AutoReset is false, so this fires once after 5 seconds unless its handler enables it
            // again.
            tmPollDevConnections = new System.Timers.Timer(5000);
            tmPollDevConnections.AutoReset = false;
            tmPollDevConnections.Elapsed += new ElapsedEventHandler(h_tmPollDevConnections_Elapsed);
            tmPollDevConnections.Enabled = true;

            // With an interval of 0, tmPollOutboxForGprs stays null.
            if (outboxCheckIntervalms > 0) {
                tmPollOutboxForGprs = new System.Timers.Timer(outboxCheckIntervalms);
                tmPollOutboxForGprs.AutoReset = true;
                tmPollOutboxForGprs.Elapsed += new ElapsedEventHandler(h_tmPollOutboxForGprs_Elapsed);
                tmPollOutboxForGprs.Enabled = true;
            }

            if ((_batchProcessDeviceLatestReportsPeriodSec >= 5) &&
                (_batchProcessDeviceLatestReports == true)
                )
            {
                // This timer is also one-shot; its handler turns it back on in its finally block,
                // so passes follow one another.
                tmBatchProceessCurrentActivity = new System.Timers.Timer(_batchProcessDeviceLatestReportsPeriodSec * 1000);
                tmBatchProceessCurrentActivity.AutoReset = false;
                tmBatchProceessCurrentActivity.Elapsed += new ElapsedEventHandler(h_tmBatchProcessCurrentActivity_Elapsed);
                tmBatchProceessCurrentActivity.Enabled = true;
            }

            if (ConfigurationManager.AppSettings["UseDevNameCustomInfo"] != null)
                {
                // This flag compares against the text "true", unlike the other flags above, which
                // compare against "1".
                if (ConfigurationManager.AppSettings["UseDevNameCustomInfo"].ToString() == "true")
                    {
                    bUseDevNameAsCustomInfo = true;
                    }
                }

            new System.Threading.Thread(() =>
            {
                try
                {
                    // A missing mq_enabled key throws here and goes to the catch, so the mq2
                    // connection is not attempted either.
                    if (ConfigurationManager.AppSettings["mq_enabled"].ToString() == "1")
                    {
                        _mqConnection = GetMQConnection();
                        _mqChannel = CreateMQChannel(_mqConnection, _exchangeName, _queueName, _routingKey);
                    }

                    if (ConfigurationManager.AppSettings["mq2_enabled"].ToString() == "1")
                    {
                        _mq2Connection = GetMQConnection2();
                        _mq2Channel = CreateMQChannel(_mq2Connection, _exchangeName2, _queueName2,_routingKey2);
                    }
                }
                catch(Exception ex)
                {
                    objMainLogging.Error("Error connecting to MQ: " + ex.Message);
                }

            }).Start();

            // Builds reportCache. InitLastSequenceReceived reads from that cache, so it must
            // follow this call.
            GetCurrentLocationReport();
            InitLastSequenceReceived();

            objMainLogging.Info(FormatMessage(1001, "ServiceStartedSuccessfully"));

            // Reached only when every step above that rethrows its exception has succeeded.
            ApplyStatusInDB(2);
        }

        /// <summary>
        /// Sends the bytes as one UDP datagram to the navigilfwd_address setting, or to a built-in
        /// address when that setting is missing, on port 49310. This happens only when navigilfwd
        /// is "1". Each call creates a new socket, which is closed either by OnSendForward or in
        /// the catch when the send fails right away.
        /// </summary>
        private void SendForward(byte[] _byteForward)
        {
            if (ConfigurationManager.AppSettings["navigilfwd"].ToString() == "1")
                {
                Socket forwardSocket = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, ProtocolType.Udp);
                System.Net.IPAddress ip = System.Net.IPAddress.Parse(ConfigurationManager.AppSettings["navigilfwd_address"] ?? "203.0.113.10");
                System.Net.IPEndPoint ipEN = new IPEndPoint(ip, 49310);

                try
                    {
                    forwardSocket.BeginSendTo(_byteForward, 0, _byteForward.Length, SocketFlags.None, ipEN, new AsyncCallback(OnSendForward), forwardSocket);
                    }
                catch (System.Exception ex)
                    {
                    forwardSocket.Close();
                    objMainLogging.Error("Unable to forward. " + ex.Message);
                    }
                }
        }

        /// <summary>
        /// Completion callback for the asynchronous send. The socket arrives through AsyncState,
        /// and the finally block closes it whether or not EndSendTo throws.
        /// </summary>
        private void OnSendForward(IAsyncResult ar)
            {
            objMainLogging.Info("M2M Data forwarded.");
                Socket sentSocket = (Socket)ar.AsyncState;
                try
                    {
                    sentSocket.EndSendTo(ar);
                    }
                finally
                    {
                    sentSocket.Close();
                    }
            }

        /// <summary>
        /// Replaces reportCache with a new cache and fills it with three sets of LocationReport
        /// rows, each chosen by joining DeviceLatestReport on a different ID column. Each set is
        /// stored under its own key suffix, so GetReport(deviceId, suffix) can return the latest
        /// location, received or status report separately. An exception is logged and leaves the
        /// new cache empty or partly filled.
        /// </summary>
        private void GetCurrentLocationReport()
        {
            try
            {
                reportCache = new ReportCache();
                LINQ_SQL_CommunicationDataContext dc = new LINQ_SQL_CommunicationDataContext(this.sDBConnectionString);
                List<LocationReport> locationReports = dc.ExecuteQuery<LocationReport>("SELECT a.* FROM LocationReport a INNER JOIN DeviceLatestReport b on a.[ID] = b.LastLocationReportID").ToList();

                List<LocationReport> receivedReports = dc.ExecuteQuery<LocationReport>("SELECT a.* FROM LocationReport a INNER JOIN DeviceLatestReport b on a.[ID] = b.LastReportReceivedID").ToList();
                
                List<LocationReport> statusReports = dc.ExecuteQuery<LocationReport>("SELECT a.* FROM LocationReport a INNER JOIN DeviceLatestReport b on a.[ID] = b.LastStatusReportID").ToList();

                reportCache.CacheLocationReportByDeviceId(locationReports, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);
                reportCache.CacheLocationReportByDeviceId(receivedReports, ReportCache.CURRENT_REP_KEY_SUFFIX);
                reportCache.CacheLocationReportByDeviceId(statusReports, ReportCache.CURRENT_STAT_KEY_SUFFIX);
                
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error checking latest reports: " + ex.Message);
            }
        }

        private void GetDeviceList()
        {
            LINQ_SQL_CoreDataContext dc = new LINQ_SQL_CoreDataContext(sDBConnectionString);
            // Keeps devices whose Enabled and Flag are each NULL or 1. The whole list is replaced
            // at once, and exceptions pass to the caller.
            _devices = dc.ExecuteQuery<Device>("SELECT * FROM Device WHERE (Enabled IS NULL OR Enabled = 1) AND (Flag IS NULL OR Flag = 1)").ToList();
        }

        /// <summary>
        /// Does nothing unless clear_device_latest_reports_on_start is set. When it is set, the
        /// method empties DeviceLatestReport and inserts one row per loaded device with only
        /// Device_ID filled, and it works from a snapshot of _devices.
        /// </summary>
        private void InitDeviceLatestReportTable(){
            if (_devices == null){
                return;
            }

            List<Device> _dev_copy = new List<Device>(_devices);

            if (_clearDeviceLatestReportsOnStart)
            {
                SqlConnection sqlConn = new SqlConnection(sTempConnString);
                sqlConn.Open();

                TruncateDeviceLatestReportTable(sqlConn);

                string strSql = "INSERT INTO DeviceLatestReport ([Device_ID]) VALUES ({0})";

                SqlCommand command;
                foreach (Device dev in _dev_copy)
                {
                    command = new SqlCommand(String.Format(strSql, dev.ID), sqlConn);
                    command.ExecuteNonQuery();
                }
                sqlConn.Close();
            }
        }

        /// <summary>
        /// Opens its own connection from sTempConnString and closes it after the truncate.
        /// </summary>
        private void TruncateDeviceLatestReportTable()
        {
            SqlConnection sqlConn = new SqlConnection(sTempConnString);
            sqlConn.Open();

            TruncateDeviceLatestReportTable(sqlConn);

            sqlConn.Close();
        }

        /// <summary>
        /// Uses the caller's connection, which must already be open.
        /// </summary>
        private void TruncateDeviceLatestReportTable(SqlConnection sqlConn)
        {
            string strSql = "TRUNCATE TABLE [DeviceLatestReport]";

            SqlCommand command = new SqlCommand(strSql, sqlConn);
            command.ExecuteNonQuery();
        }

        private void h_tmBatchProcessCurrentActivity_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is switched off during the pass and switched back on in the finally block;
            // since AutoReset is false, the next countdown starts only after this pass ends.
            tmBatchProceessCurrentActivity.Enabled = false;
            DateTime lastDT = _lastBatchProcessCurrentActivityDateTime;
            // Taken before the loop, so a report received while the pass runs is at or after the
            // next lastDT and is picked up by the following pass.
            DateTime currentDT = DateTime.Now;
            if ((_devices == null) || (reportCache == null))
            {
                // Nothing is loaded yet, so the pass is skipped and the window start stays where
                // it is.
                tmBatchProceessCurrentActivity.Enabled = true;
                return;
            }
            List<Device> _dev_copy = new List<Device>(_devices);

            string strUpdate = "UPDATE DeviceLatestReport SET [LastLocationReportID] = {1}, [LastReportReceivedID] = {2}, [LastStatusReportID] = {3} WHERE Device_ID = {0}";
            string strInsert = "INSERT INTO DeviceLatestReport ([Device_ID], [LastLocationReportID], [LastReportReceivedID], [LastStatusReportID]) VALUES ({0}, {1}, {2}, {3})";


            SqlConnection sqlConn = new SqlConnection(sTempConnString);
           
            try
            {
                if (sqlConn.State != System.Data.ConnectionState.Open)
                {
                    sqlConn.Open();
                }

                // A device row is written when any of its three cached reports was received at or
                // after lastDT. A report received exactly at lastDT qualifies, while one received
                // a second earlier does not.
                foreach (Device dev in _dev_copy)
                {
                    bool bProceed = false;
                    if (dev != null)
                    {
                        LocationReport currentLocationReport = reportCache.GetReport(dev.ID, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);
                        LocationReport currentReport = reportCache.GetReport(dev.ID, ReportCache.CURRENT_REP_KEY_SUFFIX);
                        LocationReport currentStatusReport = reportCache.GetReport(dev.ID, ReportCache.CURRENT_STAT_KEY_SUFFIX);

                        if ((currentLocationReport != null) && (currentLocationReport.DateTime_Received >= lastDT))
                        {
                            bProceed = true;
                        }
                        if ((currentReport != null) && (currentReport.DateTime_Received >= lastDT))
                        {
                            bProceed = true;
                        }
                        if ((currentStatusReport != null) && (currentStatusReport.DateTime_Received >= lastDT))
                        {
                            bProceed = true;
                        }

                        if (bProceed == true)
                        {
                            // A missing cached report is written as SQL NULL instead of an ID.
                            string currentLocationReportId = (currentLocationReport == null) ? "NULL" : currentLocationReport.ID.ToString();
                            string currentReportId = (currentReport == null) ? "NULL" : currentReport.ID.ToString();
                            string currentStatusReportId = (currentStatusReport == null) ? "NULL" : currentStatusReport.ID.ToString();

                            SqlCommand command = new SqlCommand(String.Format(strUpdate, dev.ID, currentLocationReportId, currentReportId, currentStatusReportId), sqlConn);
                            // Updates first. Zero affected rows means the device has no row yet,
                            // so the same values are inserted.
                            if (command.ExecuteNonQuery() == 0)
                            {
                                SqlCommand command2 = new SqlCommand(String.Format(strInsert, dev.ID, currentLocationReportId, currentReportId, currentStatusReportId), sqlConn);
                                command2.ExecuteNonQuery();
                            }
                        }
                    }
                }
                // Reached only when the loop finishes; after an exception the window keeps its old
                // start, and the same devices are tried again on the next pass.
                _lastBatchProcessCurrentActivityDateTime = currentDT;
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Unable to batch update device latest reports. " + ex.Message);
            }
            finally
            {
                tmBatchProceessCurrentActivity.Enabled = true;
                if ((sqlConn != null) && (sqlConn.State != System.Data.ConnectionState.Closed))
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Sets the fixed report type codes grouped as moving, stopped and scheduled driving. Three
        /// settings can replace the default alert texts, and a key that is present replaces its
        /// text even when the value is empty.
        /// </summary>
        private void initListReportTypes()
        {
            _listMovingReportTypes = new List<int>() { 2, 12 };
            _listStoppedReportTypes = new List<int>() { 1, 13 };
            _listScheduledDrivingReportTypes = new List<int>() { 2002, 2003 };

            if (ConfigurationManager.AppSettings["scheduled_driving_alarm_on_string"] != null)
            {
                _strScheduledDrivingAlertOn = ConfigurationManager.AppSettings["scheduled_driving_alarm_on_string"].ToString();
            }

            if (ConfigurationManager.AppSettings["scheduled_driving_alarm_off_string"] != null)
            {
                _strScheduledDrivingAlertOff = ConfigurationManager.AppSettings["scheduled_driving_alarm_off_string"].ToString();
            }


            if (ConfigurationManager.AppSettings["odometer_alarm_string"] != null)
            {
                _strOdometerAlarm = ConfigurationManager.AppSettings["odometer_alarm_string"].ToString();
            }
        }

        /// <summary>
        /// Seeds latestReceived with the Sequence of each device's cached latest received report.
        /// For example, IMEI 123456789012345 is keyed as 89012345. Devices with an empty IMEI, no
        /// cached report or a null Sequence get no entry. When two devices share the same last
        /// eight characters, only the first one's value is kept.
        /// </summary>
        private void InitLastSequenceReceived()
        {
            try
            {
                if (_devices == null)
                {
                    return;
                }

                List<Device> _dev_copy = new List<Device>(_devices);

                foreach (Device dev in _dev_copy)
                {

                    string imei = dev.IMEI;
                    if (String.IsNullOrEmpty(imei))
                    {
                        continue;
                    }

                    // An IMEI of eight characters or fewer is used whole as the key.
                    if (imei.Length > 8)
                    {
                        imei = imei.Substring(imei.Length - 8);
                    }
                    LocationReport rep = reportCache.GetReport(dev.ID, ReportCache.CURRENT_REP_KEY_SUFFIX);
                    if ((rep != null) && (!latestReceived.ContainsKey(imei)))
                    {

                        if (rep.Sequence != null)
                        {
                            latestReceived.Add(imei, (UInt32)rep.Sequence);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error checking last sequence received: " + ex.Message);
            }

        }


        #region ADDITIONAL METHODS
        #endregion
        }
    }
