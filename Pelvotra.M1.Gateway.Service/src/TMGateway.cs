/*
 * Holds the gateway service's shared state and its start-up sequence. OnStart reads optional app
 * settings and waits for the local SQL Server service. It then loads the shared string resources
 * and service settings and configures NLog. After that it checks the database, resets modem status
 * and loads languages, SMTP settings and current reports, then hands modem start-up to a
 * background thread. The status string and the ApplyStatusInDB values move through fixed stages. A
 * failure at any step is logged, sets the status to ERROR and is rethrown, so the start fails.
 * ProcessUpdatesDownloadLocation maps an update URL to a local folder named after its version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Timers;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Configuration;
using System.Reflection;
using System.Threading;
using System.Security.Cryptography;
using System.Resources;
using System.Data;
using System.Globalization;
using System.ServiceProcess;
//projects
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using Pelvotra.M1.IntraComm;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;
//nlog
using NLog;
using NLog.Common;
using NLog.Config;
using NLog.Targets;
//interop
using mCore;

namespace Pelvotra.M1.Gateway.Service
{
    public partial class TMGateway : ServiceBase
    {
        #region Fields
        /// <summary>
        /// Passed to ApplyStatusInDB as the status recorded after settings and languages are
        /// loaded.
        /// </summary>
        private const int c_SENDERROR_INCREMENT = 10;
        CultureInfo ciCurrentUICulture;
        ResourceManager m_rmMainResxManager;
        Logger objMainLogging;
        Logger objSMSLogging;
        TMServiceSettings tmServConfig;
        bool bIsProcessingOutbox;
        string[] arrComPorts;
        LINQ_SQL_CommunicationDataContext DBcomm;
        LINQ_SQL_BusinessDataContext     DBbus;
        LINQ_SQL_CoreDataContext         DBcore, DBcore_ModemDetect, DBcore_UpdateProcessor, DBcore_UpdateStatus;
        LanguageFile[] lfLanguages;
        NLog.LogLevel logSMSDump;
        System.Timers.Timer tmOutboxProcessor;
        System.Timers.Timer tmUpdatesProcessor;
        System.Timers.Timer tmModemDetect;
        /// <summary>
        /// Holds its default (year 1) until CheckModemInactivity first runs and sets it.
        /// </summary>
        DateTime dtLastCheckModemInactivity;
        Modem m_objFirstModemFound;
        int nMaxModemCount;
        TMIntraServer tmIntServer;
        FileSystemWatcher fileSystemWatcher;
        IntPtr deviceNotifyHandle;
        IntPtr deviceEventHandle;
        IntPtr directoryHandle;
        Win32.ServiceControlHandlerEx myCallback;
        bool bModemDetection;
        int nLastCheckNumModemDB;
        LINQ_SQL_SecurityDataContext     _objLnkSecDataAccess;
        bool bUseCustomInfoAsName;
        int dumpMessageCounter;
        GlobalSetting smtpGlobal;
        bool bSaveFutureReports;
        bool bIsScheduledDrivingEnabled;
        bool bIsOdometerAlarmEnabled;
        List<int> _listMovingReportTypes;
        List<int> _listStoppedReportTypes;
        List<int> _listScheduledDrivingReportTypes;
        ReportCache reportCache;
        string _modemDetection;
        int _accelDecelIgnoredTimerangeSec;
        bool _hasTempsensorLiterals;
        bool bRetryPermisionAlready;
        System.ComponentModel.IContainer components;
        /// <summary>
        /// Controller lists walked by CheckModemInactivity and CloseAllModems;
        /// detectedV2CommController is the one locked while disposing.
        /// </summary>
        List<CommController> arrCommsController = new List<CommController>();
        List<V2CommController> arrV2CommController = new List<V2CommController>();
        List<V2CommController> detectedV2CommController = new List<V2CommController>();
        string sDBConnectionString = string.Empty;
        string m_sGlobalConnectionString = string.Empty;
        List<LanguageFile> StaticLanguageFiles = new List<LanguageFile>();
        int nSendErrorMax = 10;
        bool bOkDisconnect = true;
        bool bOkConnect = true;
        List<string> sComPortDetected = new List<string>();
        string sDownloadUpdate = string.Empty;
        /// <summary>
        /// The number 115200 cast to BaudRate. It is replaced in OnStart when "defbaudrate" parses
        /// as an integer.
        /// </summary>
        BaudRate EDefBaudRate = (BaudRate)115200;
        /// <summary>
        /// Restart thresholds. These defaults remain unless the matching restart_on_* settings
        /// parse in OnStart.
        /// </summary>
        int restartOnContinuousDumpedCount = 10;
        int restartOnMaxDumpedCountForGivenSec = 10;
        int restartOnMaxDumpedCountInSec = 300;
        List<DateTime> dumpedMessageEventTime = new List<DateTime>();
        string _strScheduledDrivingAlertOn = "Scheduled Driving Alert: On";
        string _strScheduledDrivingAlertOff = "Scheduled Driving Alert: Off";
        string _strOdometerAlarm = "Odometer Alert";
        string _strOdometerAlarmOtherInfo = "(2004, Odometer Alert)";
        /// <summary>
        /// Overwritten in OnStart by the required "delay_log_response" setting.
        /// </summary>
        int nDelayLogResponse = 300;
        string _tempsensorLiterals = "";
        string _tempsensorAlarmLiterals = "";
        List<LocationReport> locReportCurrentLocation = new List<LocationReport>();
        List<LocationReport> locReportCurrentReport = new List<LocationReport>();
        List<LocationReport> locReportCurrentStatus = new List<LocationReport>();
        string sTempConnString = string.Empty;
        List<InboundSMS> smsReportCurrent = new List<InboundSMS>();
        #endregion
        /// <summary>
        /// The status starts as INITIALIZED; OnStart reads it to refuse a second start.
        /// </summary>
        public TMGateway() {
            CurrentServiceStatus = "INITIALIZED";
            InitializeComponent();
        }        
        /* LOGGING */
        void InitializeLogging() {
            //Initialize NLog logging
            LoggingConfiguration config = new LoggingConfiguration();
            // Errors inside NLog are thrown to the code that logs rather than being suppressed.
            NLog.LogManager.ThrowExceptions = true;

            #region Setup Main Logging
            FileTarget fLog = new FileTarget();
            fLog.FileName = Path.Combine(tmServConfig.LogDirectory, "gatewayservice.log");
            // {#######} is the archive-number placeholder, padded to seven digits, used with the
            // Rolling numbering set below.
            fLog.ArchiveFileName = Path.Combine(tmServConfig.ArchiveSettings.ArchiveLogDirectory, "gatewayservice_archive_{#######}.log");
            
            // Time-based archiving uses the configured period. Size-based archiving turns periods
            // off and multiplies ArchiveMaxSize by 1024, e.g. 500 becomes 512000 bytes.
            if (tmServConfig.ArchiveSettings.ArchiveMethod != EArchiveLogType.Size)
            {
                fLog.ArchiveEvery = tmServConfig.ArchiveSettings.ArchivePeriod;
            }
            else
            {
                fLog.ArchiveEvery = FileArchivePeriod.None;
                fLog.ArchiveAboveSize = tmServConfig.ArchiveSettings.ArchiveMaxSize * 1024;                
            }
            fLog.EnableFileDelete = true;
            fLog.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            fLog.MaxArchiveFiles = tmServConfig.ArchiveSettings.ArchiveMaxFile;
            fLog.CreateDirs = true;
            fLog.Layout = "${longdate} | ${level}|${message}";
            fLog.Name = "fLog";
            config.AddTarget("fLog", fLog);
            NetworkTarget nwLog = new NetworkTarget();
            // Lines are also streamed over TCP to a listener on the local machine at
            // LogPortBroadcast, using the same layout as the file.
            nwLog.Address = "tcp://127.0.0.1:" + tmServConfig.LogPortBroadcast;
            nwLog.KeepConnection = true;
            nwLog.Layout = "${longdate} | ${level}|${message}";
            nwLog.Name = "nwLog";
            config.AddTarget("nwLog", nwLog);

            // Both rules match only the logger named "TMGateway" at Info and above, so Trace and
            // Debug calls on objMainLogging reach neither target.
            LoggingRule rule1 = new LoggingRule("TMGateway", NLog.LogLevel.Info, fLog);
            LoggingRule rule2 = new LoggingRule("TMGateway", NLog.LogLevel.Info, nwLog);
            config.LoggingRules.Add(rule1);
            config.LoggingRules.Add(rule2);
            objMainLogging = NLog.LogManager.GetLogger("TMGateway");
            #endregion

            #region Setup SMS Logging
            FileTarget fSMS = new FileTarget();
            fSMS.FileName = Path.Combine(tmServConfig.LogDirectory, "smsdump.log");
            fSMS.ArchiveFileName = Path.Combine(tmServConfig.ArchiveSettings.ArchiveLogDirectory, "smsdump_archive_{#######}.log");
            if (tmServConfig.ArchiveSettings.ArchiveMethod != EArchiveLogType.Size)
            {
                fSMS.ArchiveEvery = tmServConfig.ArchiveSettings.ArchivePeriod;
            }
            else
            {
                fSMS.ArchiveEvery = FileArchivePeriod.None;
                fSMS.ArchiveAboveSize = tmServConfig.ArchiveSettings.ArchiveMaxSize * 1024;
            }
            fSMS.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            fSMS.CreateDirs = true;
            fSMS.Layout = "${longdate}|${message}";
            fSMS.Name = "fSMS";
            config.AddTarget("fSMS", fSMS);
            // The SMS dump logger writes every level from Trace up, and only to its own file.
            LoggingRule rule3 = new LoggingRule("TMSMSGatewaylog", NLog.LogLevel.Trace, fSMS);
            config.LoggingRules.Add(rule3);
            
            // Applied after all rules are added. NLog reconfigures loggers already handed out, so
            // objMainLogging from above also follows this configuration.
            NLog.LogManager.Configuration = config;
            // Only the exact string "true" sets the flag; any other value or a missing key leaves
            // it unchanged.
            if( System.Configuration.ConfigurationManager.AppSettings["UseDevNameCustomInfo"]!=null && System.Configuration.ConfigurationManager.AppSettings["UseDevNameCustomInfo"].ToString() =="true" ){
                bUseCustomInfoAsName = true;
            }
            objSMSLogging = NLog.LogManager.GetLogger("TMSMSGatewaylog");
            #endregion
        }

        void InitSMTPGlobal()
        {
            try
            {
                // Cleared first so a failed query leaves null rather than an older row. The query
                // takes the first GlobalSettings row with AppSettingsType 4, or null, and {0} is
                // sent as a parameter.
                smtpGlobal = null;
                // This local context hides the DBcore field of the same name.
                LINQ_SQL_CoreDataContext DBcore = new LINQ_SQL_CoreDataContext(sDBConnectionString);
                smtpGlobal = DBcore.ExecuteQuery<GlobalSetting>(@"SELECT * FROM GlobalSettings where AppSettingsType = {0}", 4).FirstOrDefault();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error accessing database: " + ex.Message);
            }
        }

        #region UPDATE

        string ProcessUpdatesDownloadLocation(string sPath)
        {
            // Files go under an "updates" folder next to the running assembly. Failures to create
            // folders are ignored.
            string locPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string update = "updates";

            if (!Directory.Exists(Path.Combine(locPath, update)))
            {
                try { Directory.CreateDirectory(Path.Combine(locPath, update)); }
                catch { }
            }

            string[] pathData = sPath.Split('/');
            string folder = "unknown version " + DateTime.Now.ToString("MMddyyyyHHmmss");
            if (pathData != null)
            {
                if (pathData[pathData.Length - 2].Length > 0)
                {
                    Version v = new Version();
                    if (Version.TryParse(pathData[pathData.Length - 2], out v))
                    {
                        folder = v.ToString();
                        try { Directory.CreateDirectory(Path.Combine(locPath, update, v.ToString())); }
                        catch { }
                    }
                }
            }
            
            // '/' counts as a separator on Windows, so this yields the last URL segment. A URL
            // ending in '/' gives an empty name, and the method returns an empty string.
            string executablePath = Path.GetFileName(sPath);
            if (executablePath.Length > 0)
            {
                try { Directory.CreateDirectory(Path.Combine(locPath, update, folder)); }
                catch { }
                return Path.Combine(locPath, update, folder, executablePath);
            }

            return string.Empty;
        }

        #endregion

        protected override void OnStart(string[] args)
        {
            // A start while already STARTING or STARTED does nothing. INITIALIZED and ERROR allow
            // an attempt.
            if (CurrentServiceStatus == "STARTED" || CurrentServiceStatus == "STARTING") return;
            CurrentServiceStatus = "STARTING";
            initListReportTypes();
            try
            {
                int countRetry = 0;
                System.Reflection.Assembly assembly;
                try
                {
                    // Starts the default local SQL Server instance if it is stopped, then polls
                    // once a second for up to 25 tries. Any exception here is ignored and start-up
                    // goes on.
                    using (ServiceController service = new ServiceController("MSSQLSERVER"))
                    {
                        if (service != null)
                        {
                            if (service.Status == ServiceControllerStatus.Stopped) service.Start();

                            while (service.Status != ServiceControllerStatus.Running && countRetry < 25)
                            {
                                Thread.Sleep(1000);
                                countRetry++;
                                service.Refresh();
                            }
                        }
                    }
                }
                catch (Exception ex) { }
                #region Begin: Custom BaudRate you can add any number
                int newBaudRate = 115200;
                // This setting is required: a missing key or a non-number throws, and the outer
                // catch then fails the start.
                nDelayLogResponse = int.Parse(ConfigurationManager.AppSettings["delay_log_response"].ToString());

                // Optional. Any integer that parses is cast to BaudRate, even one the enum does
                // not name.
                if (ConfigurationManager.AppSettings["defbaudrate"] != null)
                    if (Int32.TryParse(ConfigurationManager.AppSettings["defbaudrate"], out newBaudRate)) EDefBaudRate = (BaudRate)newBaudRate;
                #endregion End: Special application configuration

                // Each threshold keeps its field default when the setting is missing or not an
                // integer.
                if (ConfigurationManager.AppSettings["restart_on_continuous_dumped_count"] != null)
                {
                    Int32 cnt = 0;
                    if (Int32.TryParse(ConfigurationManager.AppSettings["restart_on_continuous_dumped_count"], out cnt)) restartOnContinuousDumpedCount = cnt;
                }

                if (ConfigurationManager.AppSettings["restart_on_max_dumped_count_for_given_sec"] != null)
                {
                    Int32 forSec = 0;
                    if (Int32.TryParse(ConfigurationManager.AppSettings["restart_on_max_dumped_count_for_given_sec"], out forSec)) restartOnMaxDumpedCountForGivenSec = forSec;
                }

                if (ConfigurationManager.AppSettings["restart_on_max_dumped_count_in_sec"] != null)
                {
                    Int32 inSec = 0;
                    if (Int32.TryParse(ConfigurationManager.AppSettings["restart_on_max_dumped_count_in_sec"], out inSec)) restartOnMaxDumpedCountInSec = inSec;
                }

                // These flags turn on only for the exact value "1"; nothing here turns them off.
                if (ConfigurationManager.AppSettings["save_future_reports"] == "1")
                {
                    bSaveFutureReports = true;
                }

                if (ConfigurationManager.AppSettings["scheduled_driving_enable"] == "1")
                {
                    bIsScheduledDrivingEnabled = true;
                }

                if (ConfigurationManager.AppSettings["odometer_alarm_enable"] == "1")
                {
                    bIsOdometerAlarmEnabled = true;
                }

                // A missing or non-numeric value gives zero.
                try { _accelDecelIgnoredTimerangeSec = int.Parse(ConfigurationManager.AppSettings["accel_decel_ignored_timerange_sec"].ToString()); }
                catch { _accelDecelIgnoredTimerangeSec = 0; }
                
                _modemDetection = ConfigurationManager.AppSettings["modem_detection"];
                sDownloadUpdate = string.Empty;

                Thread.Sleep(1000);
                ApplyStatusInDB(1);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(h_CurrentDomain_UnhandledException);
                ciCurrentUICulture = Thread.CurrentThread.CurrentCulture;                
                try
                {
                    // Localized strings come from Pelvotra.M1.Commons.dll next to the executable.
                    // If loading the strings or settings fails, the error goes to NLog's internal
                    // log under "logs" and the start fails, because normal logging is not set up
                    // yet.
                    assembly = System.Reflection.Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Pelvotra.M1.Commons.dll"));
                    m_rmMainResxManager = new System.Resources.ResourceManager("Pelvotra.M1.Commons.Strings", assembly);
                    tmServConfig = TMServiceSettings.FromConfig();                    
                }
                catch (Exception ex)
                {
                    InternalLogger.LogFile = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "logs\\gatewayservice_logger.nlog");
                    InternalLogger.Fatal("Unable to load service settings. {0} - {1}", ex.Message, ex.StackTrace);
                    throw;
                }
                // From here the internal log moves to the configured log directory.
                // InitializeLogging needs tmServConfig, so it must run after the load above.
                InternalLogger.LogFile = tmServConfig.LogDirectory + "\\gatewayservice_logger.nlog";
                //init logging
                InitializeLogging();                                
                objMainLogging.Info(FormatMessage(1010, "InitializeLogging"));                
                
                Thread.Sleep(500);
                
                //check if we can connect to the database
                objMainLogging.Info(FormatMessage(1011, "TryConnectToDB"));
                Thread.Sleep(500);                                
                TryConnectToDb();
                
                //detect the com ports
                objMainLogging.Info(FormatMessage(1012, "CheckingComPorts"));
                CreateSysLog(1012, string.Empty, string.Empty);
                // All modems except the "#GPRSServer#" entry are marked inactive before modem
                // start-up begins.
                ResetModemStatus();
                Thread.Sleep(500);

                //load languages
                LoadLanguageFiles();

                //load smtp settings
                InitSMTPGlobal();

                //insert basic settings in Global settings
                InsertGlobalSettings();
                           
                // The database status goes 1, then 10 here, then 2 once start-up succeeds.
                ApplyStatusInDB(c_SENDERROR_INCREMENT);

                //Get current location report
                GetCurrentLocationReport();

                // Modems start on a separate thread, so OnStart reports success and sets STARTED
                // without waiting for them.
                new Thread(() => initModems()) { Name = "initModems" }.Start();

                //start service in success                
                LogAndNotify(ENotificationEvent.ServiceStart, FormatMessage(1001, "ServiceStartedSuccessfully"), m_rmMainResxManager.GetString("ServiceStartedSuccessfully"));
                CreateSysLog(1001, string.Empty, string.Empty);
                ApplyStatusInDB(2);
                CurrentServiceStatus = "STARTED";
                executeScriptOnServiceStart();
                base.OnStart(args);
            }
            catch (Exception ex)
            {
                // objMainLogging is still null when the failure came before InitializeLogging, so
                // then only the internal log records the error.
                if (objMainLogging != null)
                    objMainLogging.Error("Error starting service: " + ex.Message + " " + ex.StackTrace);

                SwitchCultureInfo(true);
                InternalLogger.Error(string.Format("Error occured on starting service. {0} - {1}", ex.Message, ex.StackTrace));
                SwitchCultureInfo(false);                
                // ERROR lets a later OnStart try again. The rethrow makes the service start fail.
                CurrentServiceStatus = "ERROR";
                throw ex;
            }
        }
    }
}
