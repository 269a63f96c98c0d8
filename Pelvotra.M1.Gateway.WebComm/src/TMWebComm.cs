/*
 * Runs the gateway as a service host. On start it builds the NLog file logger, opens a LINQ to SQL
 * context and records its status in the ServerComponents row with SystemServerID 1002. It then
 * opens four WCF hosts that share one configured base address and one HTTP-or-HTTPS choice. After
 * that, two one-shot System.Timers timers take over: one polls that status row every 10 seconds
 * until it reads 3, and the other reloads the ArchiveDbs table into the static archive cache about
 * every 10 minutes. Both timer handlers run on pool threads and share the single data context, so
 * they serialize on dataAccessLock; stopping closes whichever hosts exist and writes status 0.
 */
namespace Pelvotra.M1.Gateway.WebComm
{
    using System;
    using Pelvotra.M1.Core;
    using Pelvotra.M1.Business;
    using System.ServiceProcess;
    using System.ServiceModel;
    using System.Security;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Data;
    using System.Data.Linq;
    using System.Data.SqlClient;
    using System.Collections.Generic;
    using System.Threading;
    using System.Net;
    using Pelvotra.M1.Configuration;
    using Pelvotra.M1.Security;
    using System.Timers;
    using NLog;
    using NLog.Targets;
    using NLog.Config;
    using System.Linq;

    public partial class TMWebComm : ServiceBase
    {
        private ServiceHost m_objMiveRioHost = null;
        private ServiceHost m_objMelraVexHost = null;
        private ServiceHost m_objTMReportServiceHost = null;
        private ServiceHost m_objTMSecurityServiceHost = null;
        private LINQ_SQL_CoreDataContext _objLnkDataAccess;
        private LINQ_SQL_SecurityDataContext _objLnkSecDataAccess;
        /// <summary>
        /// Set once in OnStart and read by every Create*Host method to pick transport security and
        /// the matching metadata endpoint, so it must be assigned before any host is created.
        /// </summary>
        private static bool _isHttpsEnabled = false;

        /// <summary>
        /// Built once by InitializeLogging. Most methods here log through it without a null check,
        /// so logging has to be set up before data access or host creation.
        /// </summary>
        private static Logger objMainLogging = null;
        private System.Timers.Timer tmUpdatesProcessor;
        private System.Timers.Timer tmRefreshArchiveDatabase;
        /// <summary>
        /// Guards _objLnkDataAccess between the two timer handlers, which can run at the same time
        /// on different pool threads; a LINQ to SQL DataContext is not meant for concurrent use.
        /// </summary>
        private readonly object dataAccessLock = new object();

        #region archive db thread safe access members

        /// <summary>
        /// Shared archive cache. This instance is also the lock object for every read and write in
        /// the ArchiveDbCache part, so replacing it would split that lock.
        /// </summary>
        static List<ArchiveDb> archiveDb = new List<ArchiveDb>();

        /// <summary>
        /// Core logger.
        /// </summary>
        public static NLog.Logger MainLogger
        {
            get { return objMainLogging; }
        }

        #endregion


        public TMWebComm()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Only the exact value "1", after trimming, turns HTTPS on. This read sits outside the
            // try, so a missing key fails the start before any logger exists.
            _isHttpsEnabled = ConfigurationManager.AppSettings["httpsEnabled"].ToString().Trim() == "1";
            try
            {
                // Logging comes first because data access, the status writes and host creation all
                // log through objMainLogging.
                InitializeLogging();
                this.InitializeDataAccess();
                // Status 1 is written before any host opens and 2 only after all four have opened,
                // so a start that fails partway leaves 1 in the row.
                this.ApplyStatusInDB(1);

                objMainLogging.Info("Starting...");

                objMainLogging.Info("Creating Core Service...");
                // Each Create method rethrows on failure, which aborts the rest of OnStart; hosts
                // that already opened stay open.
                CreateMiveRioHost();

                objMainLogging.Info("Creating Business Service...");
                CreateMelraVexHost();

                objMainLogging.Info("Creating Security Service...");
                CreateTMSecurityServiceHost();

                objMainLogging.Info("Creating Report Service...");
                CreateTMReportServiceHost();

                // Mono's ServiceHost.Open leaves an ambient transaction on this thread; the status
                // update below would enlist in it and never be committed.
                System.Transactions.Transaction.Current = null;

                this.ApplyStatusInDB(2);

                // AutoReset false makes the timer fire once per enable. The handler re-enables it
                // at entry, which gives a 10-second poll that it can end by switching the timer
                // off.
                tmUpdatesProcessor = new System.Timers.Timer();
                tmUpdatesProcessor.AutoReset = false;
                tmUpdatesProcessor.Interval = 10000;

                tmUpdatesProcessor.Elapsed += new ElapsedEventHandler(h_tmUpdatesProcessor_Elapsed);
                tmUpdatesProcessor.Enabled = true;

                // The first archive load runs synchronously on the start thread.
                // tmRefreshArchiveDatabase is still null at this point, so the handler's disable
                // and re-enable steps are skipped and the timer below is started only once.
                h_tmRefreshArchiveDatabase_Elapsed(null, null);
                //kick off the archives refresh
                if (tmRefreshArchiveDatabase == null)
                {
                    tmRefreshArchiveDatabase = new System.Timers.Timer();
                    tmRefreshArchiveDatabase.AutoReset = false;
                    // Also one-shot: the handler disables it on entry and re-enables it in
                    // finally, so each reload begins 10 minutes after the previous one ended and
                    // two runs never overlap.
                    tmRefreshArchiveDatabase.Interval = 600000; //10 minutes

                    tmRefreshArchiveDatabase.Elapsed += new ElapsedEventHandler(h_tmRefreshArchiveDatabase_Elapsed);
                    tmRefreshArchiveDatabase.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                if (objMainLogging != null)
                {
                    objMainLogging.Error("Error starting service: " + ex.Message + " " + ex.StackTrace);
                }

                // Rethrowing makes the service controller report the start as failed instead of
                // running with some hosts missing.
                throw ex;
            }

            objMainLogging.Info("Sevice Started.");
        }


        /// <summary>
        /// Log settings read by InitializeLogging on each call; only the first call that reaches
        /// the builder below uses them to create the logger.
        /// </summary>
        static TMCommServerSettings tmServConfig;
        private static void InitializeLogging()
        {

            try
            {
                // Load errors are swallowed. If the settings were never loaded, tmServConfig is
                // null and the LogDirectory read below throws, which reaches OnStart's catch
                // before any logger exists.
                tmServConfig = TMCommServerSettings.FromConfig();
            }
            catch (Exception) { }

            // The logger is built once per process, so later calls only re-read the settings.
            if (objMainLogging != null) return;

            // For NLog.4
            LoggingConfiguration config = new LoggingConfiguration();
            // Makes NLog failures, such as an unwritable log directory, throw into the caller
            // instead of being dropped.
            LogManager.ThrowExceptions = true;

            //Configure file target
            FileTarget fLog = new FileTarget();

            //log file
            fLog.FileName = Path.Combine(tmServConfig.LogDirectory, "comm.log");

            //archived file
            fLog.ArchiveFileName = Path.Combine(tmServConfig.LogDirectory, "comm_archive_{#######}.log");

            //update the rules
            if (tmServConfig.ArchiveSettings.ArchiveMethod == EArchiveLogType.Size)
            {
                // Roll-over on size
                fLog.ArchiveEvery = NLog.Targets.FileArchivePeriod.None;
                // Example: ArchiveMaxSize 512 gives 524288 bytes, so comm.log rolls over once it
                // passes 512 KB.
                fLog.ArchiveAboveSize = tmServConfig.ArchiveSettings.ArchiveMaxSize * 1024;//otherwise it remains in Kbs
            }
            else
            {
                // Roll-over on time
                fLog.ArchiveEvery = tmServConfig.ArchiveSettings.ArchivePeriod;
            }

            fLog.EnableFileDelete = true; //NOTE this works, even surpassed max files, the first are deleted

            // Rolling numbering gives the newest archive the lowest number and shifts older ones
            // up; once MaxArchiveFiles is exceeded, the oldest archive is deleted.
            fLog.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Rolling;
            fLog.MaxArchiveFiles = tmServConfig.ArchiveSettings.ArchiveMaxFile;

            fLog.CreateDirs = true;

            //Specify the layout of message
            fLog.Layout = "${longdate} | ${level}|${message}";

            //Add file target
            fLog.Name = "fLog";

            config.AddTarget("fLog", fLog);

            // Define rules
            LoggingRule Rule2 = new LoggingRule("TMCommServer", LogLevel.Info, fLog);
            // Only loggers named TMCommServer at Info or above reach the file, which matches the
            // name requested below.
            config.LoggingRules.Add(Rule2);

            // Activate the configuration
            objMainLogging = LogManager.GetLogger("TMCommServer");
            // Assigning Configuration applies the target and rule to loggers already obtained,
            // including objMainLogging.
            LogManager.Configuration = config;

        }

        /// <summary>
        /// Checks the server component status and stops polling once an update is requested.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_tmUpdatesProcessor_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Re-enabled before any database work, so polling goes on every 10 seconds unless the
            // status check below switches it off.
            tmUpdatesProcessor.Enabled = true;
            // The lock covers the whole if block that follows, keeping the archive refresh off the
            // shared context meanwhile.
            lock (dataAccessLock)
            if (_objLnkDataAccess != null)
            {
                // The context caches entity objects, so without this refresh a status changed in
                // the database by another process would not be seen; KeepChanges keeps any unsaved
                // local edits.
                _objLnkDataAccess.Refresh(RefreshMode.KeepChanges, _objLnkDataAccess.ServerComponents);
                //look for a give row
                var cr = _objLnkDataAccess.ServerComponents.Where(sv => sv.SystemServerID == 1002).FirstOrDefault();
                if (cr != null)
                {
                    // Status 3 ends polling: the timer stays disabled and 5 is written back, so
                    // the check does not run again in this process. Any other value, or no row,
                    // keeps polling.
                    if (cr.CurrentStatus ==  3 && cr.CurrentStatus != null)//to update
                    {
                        tmUpdatesProcessor.Enabled = false;
                        cr.CurrentStatus = 5;
                        _objLnkDataAccess.SubmitChanges();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the archive databases and updates the local archive list.
        /// </summary>
        private void h_tmRefreshArchiveDatabase_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (objMainLogging != null) objMainLogging.Info("Refresh archive database elapsed.");
            // Disabling on entry stops a pending tick from firing while this run is in progress.
            if (tmRefreshArchiveDatabase != null) tmRefreshArchiveDatabase.Enabled = false;
            // Held for the whole run, including the cache update, so the lock order is
            // dataAccessLock first, then archiveDb.
            lock (dataAccessLock)
            try
            {
                // Retried on every run, so a context that failed to open at start is created once
                // the database becomes reachable.
                this.InitializeDataAccess();

                List<ArchiveDb> objAchrs = null;
                try
                {
                    // Rows come back newest NewestReportDate first, so records new to the cache
                    // are appended in that order.
                    if (_objLnkDataAccess != null)
                    {
                        //load archive dbs
                        objAchrs = (from db in this._objLnkDataAccess.ArchiveDbs
                                    select db)
                                                      .OrderByDescending(x => x.NewestReportDate)
                                                      .ToList();

                        if (objAchrs == null) objMainLogging.Info("ArchiveDBs is null");
                        else objMainLogging.Info("ArchiveDBs count: " + objAchrs.Count);
                        // An empty table is turned into null like a failed query, so
                        // AddOrUpdateArchiveDb only logs and the cache keeps what it had.
                        if (objAchrs != null && objAchrs.Count == 0)
                        {
                            objAchrs = null;
                        }
                    }
                }
                catch(Exception ex)
                {
                    objMainLogging.Error("Error at inner h_tmRefreshArchiveDatabase_Elapsed: " + ex.Message + " " + ex.StackTrace);

                    objAchrs = null;
                }

                AddOrUpdateArchiveDb(objAchrs);
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error at h_tmRefreshArchiveDatabase_Elapsed: " + ex.Message + " " + ex.StackTrace);
            }
            finally
            {
                // Runs on success and failure alike, so one bad reload does not stop later ones.
                objMainLogging.Info("Done archive db updating. Enabling timer.");
                //always enable the timer
                if (tmRefreshArchiveDatabase != null)
                {
                    tmRefreshArchiveDatabase.Enabled = true;
                    objMainLogging.Info("Time enabled.");
                }
            }
        }

        private string sDownloadUpdate = String.Empty;

        private string ProcessUpdatesDownloadLocation(string sPath)
        {
            string sFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string sExtractDir = "updates";

            if (!Directory.Exists(Path.Combine(sFolder, sExtractDir)))
            {
                try
                {
                    Directory.CreateDirectory(Path.Combine(sFolder, sExtractDir));
                }
                catch
                {
                }
            }

            string[] sVersion = sPath.Split('/');
            string sFinalVersion = "unknown version " + DateTime.Now.ToString(@"MMddyyyyHHmmss");

            Version vVersion;

            // The version comes from the segment before the file name; Length > 1 ensures that
            // segment exists.
            if (sVersion != null && sVersion.Length > 1 && sVersion[sVersion.Length - 2].Length > 0)
            {
                vVersion = new Version();
                if (Version.TryParse(sVersion[sVersion.Length - 2], out vVersion))
                {
                    sFinalVersion = vVersion.ToString();
                    try
                    {
                        Directory.CreateDirectory(Path.Combine(sFolder, sExtractDir, vVersion.ToString()));
                    }
                    catch
                    {
                    }
                }
            }

            string sDownloadFilename = Path.GetFileName(sPath);
            // A path ending in a separator has no file name; then an empty string is returned
            // instead of a path.
            if (sDownloadFilename.Length > 0)
            {
                try { Directory.CreateDirectory(Path.Combine(sFolder, sExtractDir, sFinalVersion)); }
                catch { }
                return (Path.Combine(sFolder, sExtractDir, sFinalVersion, sDownloadFilename));
            }
            else
            {
                return string.Empty;
            }

        }

        private void h_webDownloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage > 10)
            {
                int mod = e.ProgressPercentage % 10;
            }
        }

        /// <summary>
        /// Writes nStatus and the running assembly version to the ServerComponents row with
        /// SystemServerID 1002, inserting that row when it does not exist. Errors are logged with
        /// the message only and not rethrown, so a database outage does not block starting or
        /// stopping; with no context the call does nothing.
        /// </summary>
        private void ApplyStatusInDB(int nStatus)
        {
            try
            {
                InitializeDataAccess();
                if (_objLnkDataAccess != null)
                {
                    //look for a give row
                    var cr = _objLnkDataAccess.ServerComponents.Where(sv => sv.SystemServerID == 1002).FirstOrDefault();
                    if (cr != null)
                    {
                        cr.CurrentStatus = nStatus;
                        cr.CurrentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        _objLnkDataAccess.SubmitChanges();
                    }
                    else
                    {
                        ServerComponent sc = new ServerComponent();
                        sc.SystemServerID = 1002;
                        sc.CurrentStatus = nStatus;
                        sc.CurrentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                        _objLnkDataAccess.ServerComponents.InsertOnSubmit(sc);
                        _objLnkDataAccess.SubmitChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error accessing database: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the shared context once and reuses it afterwards. On failure it logs and leaves
        /// _objLnkDataAccess null, which callers treat as having no database.
        /// </summary>
        private void InitializeDataAccess()
        {
            try
            {
                if (this._objLnkDataAccess == null)
                {
                    // Update connection string to use decrypted password
                    TMDBConnectionSettings objDBSettings = TMDBConnectionSettings.FromConfig();

                    SqlConnectionStringBuilder conStrBuilder = new SqlConnectionStringBuilder();
                    conStrBuilder.DataSource = objDBSettings.Server;
                    conStrBuilder.InitialCatalog = objDBSettings.DatabaseName;

                    // Integrated security sends no user name or password; otherwise the stored
                    // password is passed through Utility.DecryptRij with the configured constants
                    // before it goes into the connection string.
                    if (objDBSettings.UseIntegratedSecurity)
                    {
                        conStrBuilder.IntegratedSecurity = objDBSettings.UseIntegratedSecurity;
                    }
                    else
                    {
                        conStrBuilder.UserID = objDBSettings.Username;
                        conStrBuilder.Password = Pelvotra.M1.Security.Utility.DecryptRij(objDBSettings.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);
                    }

                    this._objLnkDataAccess = new LINQ_SQL_CoreDataContext(conStrBuilder.ConnectionString);
                    objMainLogging.Info("Data access initialized.");
                }
                else
                {
                    objMainLogging.Info("Data access already initialized.");
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Failed to Intialize Data Access: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the business host at the base address plus melravex.svc, with eight contracts on
        /// that one address and binding, and a mex endpoint when no metadata behavior is
        /// configured.
        /// </summary>
        private void CreateMelraVexHost()
        {
            try
            {
                // Path.Combine adds the platform separator only when the base lacks a trailing
                // one, so the servicehosturi setting is expected to end with '/'.
                string sServiceHostUrl = Path.Combine(ConfigurationManager.AppSettings["servicehosturi"].ToString(), "melravex.svc");

                Uri objServiceHostUrl = new Uri(sServiceHostUrl);

                BasicHttpBinding serviceBinding = null;
                if (_isHttpsEnabled)
                {
                    // Transport mode needs an https base address, so the httpsEnabled flag and the
                    // configured URI have to agree or Open fails.
                    serviceBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                }
                else
                    serviceBinding = new BasicHttpBinding();

                serviceBinding.MessageEncoding = WSMessageEncoding.Mtom;
                serviceBinding.TextEncoding = System.Text.Encoding.UTF8;
                // Size limits are raised to Int32.MaxValue for large MTOM payloads; of the four
                // hosts, only this one also raises the array length quota below.
                serviceBinding.MaxBufferSize = Int32.MaxValue;
                serviceBinding.MaxReceivedMessageSize = 2147483647;
                serviceBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;

                m_objMelraVexHost = new ServiceHost(typeof(MelraVex), objServiceHostUrl);

                System.ServiceModel.Description.ServiceMetadataBehavior metadataBehavior = m_objMelraVexHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceMetadataBehavior>();

                // A metadata behavior from the config file takes precedence; only without one are
                // HTTP(S) GET and a mex endpoint at the relative address mex added.
                if (metadataBehavior == null)
                {
                    metadataBehavior = new System.ServiceModel.Description.ServiceMetadataBehavior();
                    if (_isHttpsEnabled)
                        metadataBehavior.HttpsGetEnabled = true;
                    else
                        metadataBehavior.HttpGetEnabled = true;

                    m_objMelraVexHost.Description.Behaviors.Add(metadataBehavior);
                    if (_isHttpsEnabled)
                        m_objMelraVexHost.AddServiceEndpoint("IMetadataExchange", System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpsBinding(), "mex");
                    else
                        m_objMelraVexHost.AddServiceEndpoint("IMetadataExchange", System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpBinding(), "mex");
                }

                m_objMelraVexHost.AddServiceEndpoint(typeof(IAssetService), serviceBinding, objServiceHostUrl);
                m_objMelraVexHost.AddServiceEndpoint(typeof(IAssetGroupService), serviceBinding, objServiceHostUrl);
                m_objMelraVexHost.AddServiceEndpoint(typeof(IVehicleService), serviceBinding, objServiceHostUrl);
                m_objMelraVexHost.AddServiceEndpoint(typeof(IPersonnelService), serviceBinding, objServiceHostUrl);
                m_objMelraVexHost.AddServiceEndpoint(typeof(IOtherService), serviceBinding, objServiceHostUrl);
                m_objMelraVexHost.AddServiceEndpoint(typeof(IRL_Asset_Device), serviceBinding, objServiceHostUrl);
                m_objMelraVexHost.AddServiceEndpoint(typeof(IFuelRecordService), serviceBinding, objServiceHostUrl);
                m_objMelraVexHost.AddServiceEndpoint(typeof(ILicenseService), serviceBinding, objServiceHostUrl);

                // Open binds the address; a port in use or a scheme mismatch throws here and is
                // rethrown to OnStart.
                m_objMelraVexHost.Open();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Failed to create Business Service: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Built the same way as CreateMelraVexHost, serving only IReportGenService at
        /// tmreportservice.svc.
        /// </summary>
        private void CreateTMReportServiceHost()
        {
            try
            {
                string sServiceHostUrl = Path.Combine(ConfigurationManager.AppSettings["servicehosturi"].ToString(), "tmreportservice.svc");

                Uri objServiceHostUrl = new Uri(sServiceHostUrl);

                BasicHttpBinding serviceBinding = null;
                if (_isHttpsEnabled)
                {
                    serviceBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                }
                else
                    serviceBinding = new BasicHttpBinding();
                
                serviceBinding.MessageEncoding = WSMessageEncoding.Mtom;
                serviceBinding.TextEncoding = System.Text.Encoding.UTF8;
                serviceBinding.MaxBufferSize = Int32.MaxValue;
                serviceBinding.MaxReceivedMessageSize = 2147483647;

                m_objTMReportServiceHost = new ServiceHost(typeof(TMReportService), objServiceHostUrl);

                System.ServiceModel.Description.ServiceMetadataBehavior metadataBehavior = m_objTMReportServiceHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceMetadataBehavior>();

                if (metadataBehavior == null)
                {
                    metadataBehavior = new System.ServiceModel.Description.ServiceMetadataBehavior();
                    if (_isHttpsEnabled)
                        metadataBehavior.HttpsGetEnabled = true;
                    else
                        metadataBehavior.HttpGetEnabled = true;

                    m_objTMReportServiceHost.Description.Behaviors.Add(metadataBehavior);
                    if (_isHttpsEnabled)
                        m_objTMReportServiceHost.AddServiceEndpoint("IMetadataExchange", System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpsBinding(), "mex");
                    else
                        m_objTMReportServiceHost.AddServiceEndpoint("IMetadataExchange", System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpBinding(), "mex");
                }

                m_objTMReportServiceHost.AddServiceEndpoint(typeof(IReportGenService), serviceBinding, objServiceHostUrl);

                m_objTMReportServiceHost.Open();

            }
            catch (Exception ex)
            {
                objMainLogging.Error("Failed to create Report Service: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Core host at miverio.svc, opened first in OnStart; its eleven contracts share one
        /// address and one binding.
        /// </summary>
        private void CreateMiveRioHost()
        {
            try
            {
                string sServiceHostUrl = Path.Combine(ConfigurationManager.AppSettings["servicehosturi"].ToString(), "miverio.svc");

                Uri objServiceHostUrl = new Uri(sServiceHostUrl);

                BasicHttpBinding serviceBinding = null;
                if (_isHttpsEnabled)
                {
                    serviceBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                }
                else
                    serviceBinding = new BasicHttpBinding();
                serviceBinding.MessageEncoding = WSMessageEncoding.Mtom;
                serviceBinding.TextEncoding = System.Text.Encoding.UTF8;
                serviceBinding.MaxBufferSize = Int32.MaxValue;
                serviceBinding.MaxReceivedMessageSize = 2147483647;

                m_objMiveRioHost = new ServiceHost(typeof(MiveRio), objServiceHostUrl);

                System.ServiceModel.Description.ServiceMetadataBehavior metadataBehavior = m_objMiveRioHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceMetadataBehavior>();

                if (metadataBehavior == null)
                {
                    metadataBehavior = new System.ServiceModel.Description.ServiceMetadataBehavior();
                    if (_isHttpsEnabled)
                        metadataBehavior.HttpsGetEnabled = true;
                    else
                        metadataBehavior.HttpGetEnabled = true;

                    m_objMiveRioHost.Description.Behaviors.Add(metadataBehavior);
                    if (_isHttpsEnabled)
                        m_objMiveRioHost.AddServiceEndpoint("IMetadataExchange", System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpsBinding(), "mex");
                    else
                        m_objMiveRioHost.AddServiceEndpoint("IMetadataExchange", System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpBinding(), "mex");
                }

                m_objMiveRioHost.AddServiceEndpoint(typeof(IDeviceService), serviceBinding, objServiceHostUrl);
                m_objMiveRioHost.AddServiceEndpoint(typeof(IDeviceGroupService), serviceBinding, objServiceHostUrl);
                m_objMiveRioHost.AddServiceEndpoint(typeof(ILocationReportService), serviceBinding, objServiceHostUrl);
                m_objMiveRioHost.AddServiceEndpoint(typeof(IRL_Modem_Device_Service), serviceBinding, objServiceHostUrl);
                m_objMiveRioHost.AddServiceEndpoint(typeof(ISystemService), serviceBinding, objServiceHostUrl);
                m_objMiveRioHost.AddServiceEndpoint(typeof(IZoneService), serviceBinding, objServiceHostUrl);
                m_objMiveRioHost.AddServiceEndpoint(typeof(ICustomLandmark), serviceBinding, objServiceHostUrl);
                
                m_objMiveRioHost.AddServiceEndpoint(typeof(IServerComponentService), serviceBinding, objServiceHostUrl);
                m_objMiveRioHost.AddServiceEndpoint(typeof(IAPNService), serviceBinding, objServiceHostUrl);

                m_objMiveRioHost.AddServiceEndpoint(typeof(IMsgService), serviceBinding, objServiceHostUrl);
                m_objMiveRioHost.AddServiceEndpoint(typeof(IDeviceAnalogFuelSetup), serviceBinding, objServiceHostUrl);

                m_objMiveRioHost.Open();

            }
            catch (Exception ex)
            {
                objMainLogging.Error("Failed to create Core Service: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Security host at tmsecurityservice.svc serving only IUserService, built the same way as
        /// the other hosts.
        /// </summary>
        private void CreateTMSecurityServiceHost()
        {
            try
            {
                string sServiceHostUrl = Path.Combine(ConfigurationManager.AppSettings["servicehosturi"].ToString(), "tmsecurityservice.svc");

                Uri objServiceHostUrl = new Uri(sServiceHostUrl);

                BasicHttpBinding serviceBinding = null;
                if (_isHttpsEnabled)
                {
                    serviceBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                }
                else
                    serviceBinding = new BasicHttpBinding();
                serviceBinding.MessageEncoding = WSMessageEncoding.Mtom;
                serviceBinding.TextEncoding = System.Text.Encoding.UTF8;
                serviceBinding.MaxBufferSize = Int32.MaxValue;
                serviceBinding.MaxReceivedMessageSize = 2147483647;

                m_objTMSecurityServiceHost = new ServiceHost(typeof(TMSecurityService), objServiceHostUrl);

                System.ServiceModel.Description.ServiceMetadataBehavior metadataBehavior = m_objTMSecurityServiceHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceMetadataBehavior>();

                if (metadataBehavior == null)
                {
                    metadataBehavior = new System.ServiceModel.Description.ServiceMetadataBehavior();
                    if (_isHttpsEnabled)
                        metadataBehavior.HttpsGetEnabled = true;
                    else
                        metadataBehavior.HttpGetEnabled = true;

                    m_objTMSecurityServiceHost.Description.Behaviors.Add(metadataBehavior);
                    if (_isHttpsEnabled)
                        m_objTMSecurityServiceHost.AddServiceEndpoint("IMetadataExchange", System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpsBinding(), "mex");
                    else
                        m_objTMSecurityServiceHost.AddServiceEndpoint("IMetadataExchange", System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpBinding(), "mex");
                }

                m_objTMSecurityServiceHost.AddServiceEndpoint(typeof(IUserService), serviceBinding, objServiceHostUrl);

                m_objTMSecurityServiceHost.Open();
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Failed to create Security Service: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Skips hosts that were never created, so it can also run after a partial start.
        /// </summary>
        protected override void OnStop()
        {
            if (m_objMiveRioHost != null)
            {
                m_objMiveRioHost.Close();
            }
            if (m_objMelraVexHost != null)
            {
                m_objMelraVexHost.Close();
            }
            if (m_objTMReportServiceHost != null)
            {
                m_objTMReportServiceHost.Close();
            }
            if (m_objTMSecurityServiceHost != null)
            {
                m_objTMSecurityServiceHost.Close();
            }

            // The status is written after the hosts close; ApplyStatusInDB swallows database
            // errors, so stopping does not fail on them.
            this.ApplyStatusInDB(0);
        }
    }
}
