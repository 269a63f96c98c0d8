/*
 * Implements a command-line maintenance tool for a SQL Server fleet database. Main wires up the
 * log callback and error handlers, sets up file logging and parses the arguments into Options. Run
 * then copies any supplied connection settings onto one shared static DbUtilities and dispatches
 * the named task. Each task method is a thin step over DbUtilities, TaskUtilities or
 * FileUtilities, and several chain others, such as full archive initialization, batched archiving
 * of old LocationReport rows, and the migration flow. Archive bookkeeping lives in an Archive
 * table in M1FleetV3, written with SQL text built by string.Format. Messages go through log, which
 * writes to the NLog logger once it exists and to the replaceable console callback that
 * DbUtilities also receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System.Reflection;
using System.Timers;
using NLog.Common;
using CommandLine;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;
using System.Threading;
using System.Data.SqlClient;
using Microsoft.Win32.TaskScheduler;
using System.IO;

namespace Pelvotra.M1.CLITools
{
    /// <summary>
    /// All state is static, so task methods, event handlers and the SetLogger and SetDbUtilities
    /// hooks share one DbUtilities instance and one logger.
    /// </summary>
    public class Program
    {

        /// <summary>
        /// The single settings and connection holder used by every task. Run changes its properties
        /// before any task starts, and SetDbUtilities can replace it, in which case values set
        /// earlier stay on the old instance.
        /// </summary>
        private static DbUtilities _dbUtilities = new DbUtilities();

        public delegate void LogCallback(string message);
        /// <summary>
        /// Set only by DoArchiveOldData in auto mode. InitNewArchiveDbCb receives just a sender and
        /// EventArgs, so it reads the options from here. It stays null in every other path.
        /// </summary>
        private static Options GlobalOptions = null;

        /// <summary>
        /// The default callback prints each message to the console. The OnLogCallback property can
        /// replace it, and its setter pushes the replacement to DbUtilities as well.
        /// </summary>
        private static event LogCallback _onLogCallback = delegate(string message)
        {
            Console.WriteLine(message);
        };

        /// <summary>
        /// Null until InitializeLogging runs or SetLogger is called. Because log checks for null,
        /// messages sent before then only reach the callback.
        /// </summary>
        private static Logger _objMainLogging;

        /// <summary>
        /// Loaded in InitializeLogging. It supplies the log directory and the rotation settings for
        /// the file target.
        /// </summary>
        private static TMDbToolsSettings tmServConfig;

        /// <summary>
        /// The callbacks are registered before parsing, so DbUtilities messages and fatal errors
        /// are routed for every task. Logging is initialized before the unhandled-exception handler
        /// is attached, because that handler writes to the logger.
        /// </summary>
        static void Main(string[] args)
        {

            var parsedOptions = new Options();
            // Usage text and parse errors go to standard error.
            var parser = new CommandLine.Parser(with => with.HelpWriter = Console.Error);

            // Subscribes the current console callback to the DbUtilities log event. A later
            // assignment through the OnLogCallback property replaces that callback rather than
            // adding to it.
            DbUtilities.OnLogCallback += _onLogCallback;

            // A fatal error raised by this DbUtilities instance ends the process through
            // FatalErrorOccurredCb with exit code 5.
            _dbUtilities.OnFatalErrorOccurred += FatalErrorOccurredCb;

            InitializeLogging();
          
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;

            // In strict mode the parser calls the supplied action on invalid arguments, which
            // exits with code -2. Run is therefore only reached with a populated Options.
            if (parser.ParseArgumentsStrict(args, parsedOptions, () => Environment.Exit(-2)))
            {
                Run(parsedOptions);
            }

        }


        /// <summary>
        /// Copies only the options that were supplied, so DbUtilities keeps its own values for a
        /// missing host, credentials, names or timeouts. It then maps the Task string to an ETask
        /// and calls the matching handler.
        /// </summary>
        public static void Run(Options options)
        {
            
            // Help is the fallback whenever the task name is missing or cannot be parsed.
            Options.ETask task = Options.ETask.Help;

            /*
             *  Database Settings
             */
            if (!string.IsNullOrEmpty(options.DbHost))
            {
                _dbUtilities.SQLServerName = options.DbHost;
            }

            if (!string.IsNullOrEmpty(options.DbPassword))
            {
                _dbUtilities.DbPassword = options.DbPassword;
            }

            if (!string.IsNullOrEmpty(options.DbUserName))
            {
                _dbUtilities.UserName = options.DbUserName;
            }

            if (!string.IsNullOrEmpty(options.DbName))
            {
                _dbUtilities.DbName = options.DbName;
            }

            if (!string.IsNullOrEmpty(options.DbInitialCatalog))
            {
                _dbUtilities.InitialCatalog = options.DbInitialCatalog;
            }

            // Both timeouts are nullable. ConnectionTimeout needs an int cast, while
            // CommandTimeout is assigned unchanged.
            if (options.DbConnectionTimeout != null)
            {
                _dbUtilities.ConnectionTimeout = (int)options.DbConnectionTimeout;
            }

            if (options.DbCommandTimeout != null)
            {
                _dbUtilities.CommandTimeout = options.DbCommandTimeout;
            }

            // Unlike the settings above, these two are copied every time, overwriting whatever
            // DbUtilities already held.
            _dbUtilities.ArchiveDatabaseSizeLimit = (int)options.ArchiveDatabaseSizeLimit;
            _dbUtilities.UseWindowsAuthentication = options.IsWindowsAuthentication;



            /*
             *  Task Selection
             */
            try
            {
                // The parse ignores case, so "backupdb" selects BackupDb. A null or unknown name
                // throws and is caught below. A numeric string is also accepted by Enum.Parse.
                task = (Options.ETask)Enum.Parse(typeof(Options.ETask), options.Task, ignoreCase: true);

                if(task != Options.ETask.RunDbMigrations)
                {
                    log(options.Task);
                }
              
            }
            catch (Exception)
            {
                // Help has no case of its own in the switch, so it reaches the default branch,
                // which lists the task names.
                task = Options.ETask.Help;
            }


            switch (task)
            {

                case Options.ETask.BackupDb:
                    DoBackupDatabase(options);
                    break;

                case Options.ETask.RestoreBackup:
                    DoRestoreArchiveBackup(options);
                    break;

                case Options.ETask.CreateDbArchive:
                    DoCreateDbArchive(options);
                    break;

                case Options.ETask.DefragmentDb:
                    DoDefragmentDb(options);
                    break;

                case Options.ETask.UpdateDbArchiveReferencedTables:
                    DoUpdateDbArchiveReferencedTables(options);
                    break;

                case Options.ETask.ArchiveOldData:
                    DoArchiveOldData(options);
                    break;

                case Options.ETask.RemoveOldData:
                    DoRemoveOldData(options);
                    break;

                case Options.ETask.CreateDbArchiveSP:
                    DoCreateDbArchiveSP(options);
                    break;

                case Options.ETask.CreateDbRemoveOldDataSP:
                    DoCreateDbRemoveOldDataSP(options);
                    break;

                case Options.ETask.RemoveAdvanceReports:
                    DoRemoveAdvanceReports(options);
                    break;

                case Options.ETask.TruncateTempTables:
                    DoTruncateTempTables(options);
                    break;

                case Options.ETask.EnableAllM1FETasks:
                    DoEnableAllM1FETasks(options);
                    break;

                case Options.ETask.DisableAllM1FETasks:
                    DoDisableAllM1FETasks(options);
                    break;

                case Options.ETask.StartServiceCommServer:
                    DoStartServiceCommServer(options);
                    break;

                case Options.ETask.StopServiceCommServer:
                    DoStopServiceCommServer(options);
                    break;

                case Options.ETask.StartServiceMessageServer:
                    DoStartServiceMessageServer(options);
                    break;

                case Options.ETask.StopServiceMessageServer:
                    DoStopServiceMessageServer(options);
                    break;
                case Options.ETask.StartServiceGprsServer:
                    DoStartServiceGprsServer(options);
                    break;

                case Options.ETask.StopServiceGprsServer:
                    DoStopServiceGprsServer(options);
                    break;

                case Options.ETask.StartAllM1FEServices:
                    DoStartAllM1FEServices(options);
                    break;

                case Options.ETask.StopAllM1FEServices:
                    DoStopAllM1FEServices(options);
                    break;

                case Options.ETask.BackupM1FEConfigs:
                    DoBackupM1FEConfigs(options);
                    break;

                case Options.ETask.CreateIndexes:
                    DoCreateIndexes(options);
                    break;

                case Options.ETask.InitNewArchiveDb:
                    DoInitNewArchiveDb(options);
                    break;

                case Options.ETask.CheckArchiveTableDb:
                    CheckArchiveTableDb(options);
                    break;

                case Options.ETask.PromptCurrentArchiveDb:
                    DoPromptCurrentArchiveDb(options);
                    break;

                case Options.ETask.UpdateArchiveDbReportDates:
                    UpdateArchiveDbReportDates(options);
                    break;

                case Options.ETask.CheckDatabaseSize:
                    DoCheckDatabaseSize(options);
                    break;

                case Options.ETask.CheckArchiveDatabaseSize:
                    DoCheckArchivedDatabaseSize(options);
                    break;

                case Options.ETask.CheckDatabaseEdition:
                    DoCheckDatabaseEdition(options);
                    break;

                case Options.ETask.NormalizeArchiveDbs:
                    DoNormalizeArchiveDbs(options);
                    break;

                case Options.ETask.CheckArchiveIndexes:
                    DoCheckArchiveIndexes(options);
                    break;

                case Options.ETask.GenerateDbPasswordHash:
                    DoGenerateDbPasswordHash(options);
                    break;

                case Options.ETask.ApplyDbPasswordHash:
                    DoApplyDbPassword(options);
                    break;

                case Options.ETask.ResetFleetGatewayDbUser:
                    DoResetFleetGatewayDbUser(options);
                    break;

                case Options.ETask.CreateWatchdogTask:
                    DoCreateWatchdogTask(options);
                    break;

                case Options.ETask.CreateSmsGatewayRestartTask:
                    DoCreateSmsGatewayRestartTask(options);
                    break;
                case Options.ETask.CreateGprsGatewayRestartTask:
                    DoCreateGprsGatewayRestartTask(options);
                    break;
                case Options.ETask.RunDbMigrations:
                    DoRunDbMigration(options);
                    break;

                // Reached by Help and by any parsed value that has no case above.
                default:
                    ShowTaskChoices();
                    break;
            }

        }


        /// <summary>
        /// Prints every ETask name, Help included, one per line with a tab prefix, followed by a
        /// hint about the -h option.
        /// </summary>
        private static void ShowTaskChoices()
        {
            
            Console.WriteLine("Please specify one of the following tasks:");
            Array etasks = Enum.GetValues(typeof(Options.ETask));
            foreach (Options.ETask t in etasks)
            {
                string name = Enum.GetName(t.GetType(), t);
                Console.WriteLine("\t" + name);
            }

            Console.WriteLine();
            Console.WriteLine("Use -h option to check other params");
            Console.WriteLine();
            
        }


        /// <summary>
        /// Builds an NLog configuration with one rotating file target under the configured log
        /// directory. It binds the TMDbTool logger to that target at Info and above, then shares
        /// the logger with DbUtilities.
        /// </summary>
        public static void InitializeLogging()
        {

            try
            {
                // A failed settings load is swallowed and leaves tmServConfig unchanged. If it is
                // still null, the Path.Combine calls below throw.
                tmServConfig = TMDbToolsSettings.FromConfig();

            }
            catch (Exception)
            {
               
            }

            // Returns early when a logger already exists, for example one injected with SetLogger,
            // so the configuration below is built at most once. The settings load above still runs
            // on every call.
            if (_objMainLogging != null)
            {
                return;
            }

            LoggingConfiguration config = new NLog.Config.LoggingConfiguration();
            // Makes NLog raise its internal errors as exceptions instead of suppressing them.
            LogManager.ThrowExceptions = true;

            FileTarget fileLogger = new FileTarget();

            fileLogger.FileName = Path.Combine(tmServConfig.LogDirectory, "dbtools.log");
            // The {#######} placeholder gives each archive a seven-digit number. With the Rolling
            // numbering set below, the newest archive takes the lowest number, such as
            // dbtools_archive_0000000.log.
            fileLogger.ArchiveFileName = Path.Combine(tmServConfig.LogDirectory, "dbtools_archive_{#######}.log");
  
            Pelvotra.M1.Configuration.TMArchiveSettings archiveSettings = tmServConfig.ArchiveSettings;
                        
            // Size-based rotation turns off time-based archiving. ArchiveMaxSize is multiplied by
            // 1024, so a setting of 500 rotates the file once it grows past 512000 bytes.
            if (archiveSettings.ArchiveMethod == EArchiveLogType.Size)
            {
                fileLogger.ArchiveEvery = NLog.Targets.FileArchivePeriod.None;
                fileLogger.ArchiveAboveSize = tmServConfig.ArchiveSettings.ArchiveMaxSize * 1024;
            }
            else
            {
                // Otherwise the file rotates on the configured period, and no size limit is set.
                fileLogger.ArchiveEvery = tmServConfig.ArchiveSettings.ArchivePeriod;
            }
                        
            fileLogger.EnableFileDelete = true;
            fileLogger.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Rolling;
            // Archives beyond this count are deleted, which EnableFileDelete allows.
            fileLogger.MaxArchiveFiles = tmServConfig.ArchiveSettings.ArchiveMaxFile;
            fileLogger.CreateDirs = true;

            // Each line reads as timestamp, " | ", level, "|", message.
            fileLogger.Layout = "${longdate}" + " | " + "${level}" + "|" + "${message}";
            fileLogger.Name = "fLog";

            config.AddTarget("fLog", fileLogger);

            // global logger
            NLog.Config.LoggingRule rule1 = new LoggingRule("TMDbTool", LogLevel.Info, fileLogger);
            // Only the logger named TMDbTool writes to the file, from Info level upward.
            config.LoggingRules.Add(rule1);
                 
            _objMainLogging = LogManager.GetLogger("TMDbTool");
           
            // DbUtilities logs through this same logger instance.
            _dbUtilities.ObjMainLogging = _objMainLogging;
            
            // Assigning Configuration activates the rules. Loggers obtained earlier, like the one
            // above, pick them up.
            NLog.LogManager.Configuration = config;

        }




        /// <summary>
        /// Backs up the main database to a .bak file in backup_db beside the executable. A
        /// destination path or file name overrides the default, and an existing file is never
        /// overwritten.
        /// </summary>
        public static void DoBackupDatabase(Options options)
        {

            // CodeBase is a file URI. UriBuilder.Path followed by unescaping turns it into a local
            // path, so %20 becomes a space.
            string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            System.UriBuilder uriBuilder = new System.UriBuilder(assemblyPath);
            string fiLePath = System.Uri.UnescapeDataString(uriBuilder.Path);

            // The default name carries today's date as yyyyMMdd. Two runs on the same day
            // therefore target the same file, and the second one fails the existence check.
            string outFileName = "M1FLEETV3_" + DateTime.Now.ToString("yyyyMMdd") + ".bak";

            string _outputPath = Path.Combine((Path.GetDirectoryName(fiLePath)), "backup_db");

            if (!string.IsNullOrEmpty(options.DestinationPath))
            {
                _outputPath = options.DestinationPath;
            }
            if (!string.IsNullOrEmpty(options.DestinationFilename))
            {
                outFileName = options.DestinationFilename;
            }

            string dbBackupPath = Path.Combine(_outputPath, outFileName);

            // Creates the folder if needed. A failure here is only logged, and the method still
            // goes on to the file check.
            if (DoCheckDirectory(_outputPath))
            {
                log("Checking directory...");
            }

            // DoCheckFile returns false when the file already exists or the path cannot be
            // resolved, and either case aborts with an exception.
            if (!DoCheckFile(dbBackupPath))
            {
                log("Path is invalid...");
                throw new Exception("Path is invalid...");
            }

            log("Starting backup...");

            _dbUtilities.BackupDatabase(dbBackupPath);

        }


        /// <summary>
        /// Restores a backup into an archive database named M1FE_ARCHV_ plus today's yyyyMMdd by
        /// default. The source folder and file are overridden only when both SourcePath and
        /// SourceFilename are given. The same both-or-neither rule applies to the destination pair.
        /// </summary>
        public static void DoRestoreArchiveBackup(Options options)
        {

            string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            System.UriBuilder uriBuilder = new System.UriBuilder(assemblyPath);
            string fiLePath = System.Uri.UnescapeDataString(uriBuilder.Path);

            string backupDir = Path.GetDirectoryName(fiLePath);
            // A fixed default backup file name, used when no source pair is supplied.
            string fileName = "m1fleetv3_archive_20170313.bak";

            string destDb = "M1FE_ARCHV_" +DateTime.Now.ToString("yyyyMMdd").ToString();

            // By default restored files go to _archive beside the executable.
            string backupdestDir = Path.Combine((Path.GetDirectoryName(fiLePath)), "_archive");
            string backupdestFileName = destDb;

            if(!string.IsNullOrEmpty(options.SourcePath) && !string.IsNullOrEmpty(options.SourceFilename))
            {
                backupDir = options.SourcePath;
                fileName = options.SourceFilename;
                log("Restore Dir Source: " + backupDir);
                log("Restore File Srouce: " + fileName);
            }
            if(!string.IsNullOrEmpty(options.DestinationPath) && !string.IsNullOrEmpty(options.DestinationFilename))
            {
                backupdestDir = options.DestinationPath;
                backupdestFileName = options.DestinationFilename;
                log("Restore Dir Dest: " + backupdestDir);
                log("Restore File Dest: " + backupdestFileName);
            }

            // DestDb overrides the database name on its own, independently of the path pairs.
            if (!string.IsNullOrEmpty(options.DestDb))
            {
                destDb = options.DestDb;
            }

            _dbUtilities.RestoreArchiveBackup(backupDir, fileName, destDb, backupdestDir, destDb);
        }

        /// <summary>
        /// Handler for the DbUtilities OnInitNewArchiveDbCallback event. The event carries no
        /// options, so it passes GlobalOptions, which DoArchiveOldData stored, to
        /// DoInitNewArchiveDb.
        /// </summary>
        public static void InitNewArchiveDbCb(object sender, EventArgs e)
        {
            DoInitNewArchiveDb(GlobalOptions);
        }

        /// <summary>
        /// Exit code 5 marks a fatal DbUtilities error. Bad arguments exit with -2 and unhandled
        /// exceptions with 10.
        /// </summary>
        public static void FatalErrorOccurredCb(object sender, EventArgs e)
        {
            int ExitCode = 5; // Unspecified error.

            log("Fatal Error has occurred. Exiting abnormally.");
            System.Environment.Exit(ExitCode);

        }

        /// <summary>
        /// Creates the archive database, makes sure the Archive reference table exists, and
        /// registers the new database as the current archive.
        /// </summary>
        public static void DoCreateDbArchive(Options options)
        {
            log("Creating new archive database...");


            // In auto mode DestDb is ignored and the dated name is always used, that is
            // M1FE_ARCHV_ followed by today's yyyyMMdd.
            string destDB = "M1FE_ARCHV_" + DateTime.Now.ToString("yyyyMMdd").ToString();
            if (!options.IsAuto && !string.IsNullOrEmpty(options.DestDb))
            {
                destDB = options.DestDb;
            }

            _dbUtilities.CreateArchiveDatabase(destDB);
            _dbUtilities.CreateArchiveReferenceTable();

            // With isCurrent true, every existing row is first set to IsCurrent = 0, so afterwards
            // only the new row has IsCurrent set to 1.
            InsertNewArchiveDb(destDB, isCurrent: true);

        }

        public static void DoDefragmentDb(Options options)
        {

            _dbUtilities.DefragmentDatabase(options.IsRebuild);
        }

        /// <summary>
        /// Chooses the target database in this order: DestDb if given, otherwise the archive
        /// currently marked current, otherwise the dated default name.
        /// </summary>
        public static void DoUpdateDbArchiveReferencedTables(Options options)
        {
            log("Updating referenced tables of archives.");

            string destDB = "M1FE_ARCHV_" + DateTime.Now.ToString("yyyyMMdd").ToString();
            if (!string.IsNullOrEmpty(options.DestDb))
            {
                destDB = options.DestDb;
            }
            else
            {
                string currArchiveDb = _dbUtilities.GetCurrentArchiveDb();
                if (!string.IsNullOrEmpty(currArchiveDb))
                {
                    destDB = currArchiveDb;
                }
            }

            _dbUtilities.UpdateDbArchiveReferencedTables(destDB);


        }


        /// <summary>
        /// Uses the same target choice as DoUpdateDbArchiveReferencedTables but also accepts null
        /// options. DoArchiveOldData passes null to force the lookup of the current archive.
        /// </summary>
        public static void DoCreateDbArchiveSP(Options options)
        {
            log("Checking archiving stored procedures");

            string destDB = "M1FE_ARCHV_" + DateTime.Now.ToString("yyyyMMdd").ToString();
            if (options != null && !string.IsNullOrEmpty(options.DestDb))
            {
                destDB = options.DestDb;
            }
            else
            {
                string currArchiveDb = _dbUtilities.GetCurrentArchiveDb();
                if (!string.IsNullOrEmpty(currArchiveDb))
                {
                    destDB = currArchiveDb;
                }
            }

            _dbUtilities.CreateArchiveDataSP(destDB);


        }

        public static void DoCreateDbRemoveOldDataSP(Options options)
        {
            _dbUtilities.CreateRemoveOldDataSP();

        }


        public static void DoRemoveAdvanceReports(Options options)
        {

            _dbUtilities.RemoveAdvanceReports();
        }


        public static void DoTruncateTempTables(Options options)
        {

            _dbUtilities.TruncateTempTables();

        }


        /// <summary>
        /// Moves LocationReport rows dated before the given date out of the main database in
        /// estimated batches of 10000. In auto mode it also refreshes the archive stored procedures
        /// and reference tables beforehand, and afterwards it normalizes the archives and updates
        /// their recorded date ranges.
        /// </summary>
        public static void DoArchiveOldData(Options options)
        {

            // Auto mode subscribes InitNewArchiveDbCb, which lets DbUtilities trigger
            // DoInitNewArchiveDb through the event. It then rebuilds the archive stored procedures
            // for the current archive by passing null options.
            if(options.IsAuto)
            {
                GlobalOptions = options;
                _dbUtilities.OnInitNewArchiveDbCallback += InitNewArchiveDbCb;
                DoCreateDbArchiveSP(options: null);
            }


            // This message is written straight to the console, so it bypasses the log file and the
            // callback.
            if (string.IsNullOrEmpty(options.Dt))
            {
                Console.WriteLine("Please specify the date using --date option.");
                return;
            }

            // Accepts either yyyy-MM-dd or a relative form such as "PREV 1 YEAR"; see
            // GetDateFromString.
            DateTime? dt = GetDateFromString(options.Dt);

            if (dt == null)
            {
                log("Invalid date.");
                return;
            }

            int iterations = options.Iterations;

            // Only dates before today are accepted. Today or any later date throws instead of
            // returning.
            if (dt >= DateTime.Now.Date)
            {
                throw new Exception("Can't continue with archive. Date is invalid.");
            }

            log("Last date to save: " + ((DateTime)dt).ToString("yyyy-MM-dd"));


            string tableName = "LocationReport";
            // The batch size is used only to estimate the number of iterations. DbUtilities
            // receives the count, not the size.
            int batchSize = 10000;

            int totalReports = _dbUtilities.GetReportTotalCount(_dbUtilities.DbName, tableName, (DateTime)dt);
            log("Total reports to archive: " + totalReports);

            // Zero means derive the count. For example, 25001 rows divided by 10000 gives 2.5001,
            // which rounds up to 3 iterations, and 0 rows gives 0 iterations.
            if(iterations == 0)
            {
                double i = (double)totalReports / (double)batchSize;
              
                iterations = (int)Math.Ceiling(i);
            }

            log("Iterations: " + iterations);

            if(options.IsAuto)
            {
                // The reference tables in the target archive are brought up to date before any
                // rows move.
                DoUpdateDbArchiveReferencedTables(options);
            }

            _dbUtilities.ArchiveOldData((DateTime)dt, options.ConfirmDelete, iterations);


            // After the move, auto mode normalizes the archives and recomputes the oldest and
            // newest report dates stored for each one.
            if(options.IsAuto)
            {
                DoNormalizeArchiveDbs(options);
                UpdateArchiveDbReportDates(options);
            }

            log("Archiving finished");
        }


        /// <summary>
        /// Uses the same date parsing, future-date check and iteration estimate as
        /// DoArchiveOldData, but calls RemoveOldData and has no auto-mode steps. Here the
        /// missing-date message goes through log.
        /// </summary>
        public static void DoRemoveOldData(Options options)
        {
            if (string.IsNullOrEmpty(options.Dt))
            {
                log("Please specify the date using --date option.");
                return;
            }

            DateTime? dt = GetDateFromString(options.Dt);

            if (dt == null)
            {
                log("Invalid date.");
                return;
            }

            int iterations = options.Iterations;

            if (dt >= DateTime.Now.Date)
            {
                throw new Exception("Can't continue with archive. Date is invalid.");
            }


            log("Last date to save: " + ((DateTime)dt).ToString("yyyy-MM-dd"));

            string tableName = "LocationReport";
            int batchSize = 10000;

            int totalReports = _dbUtilities.GetReportTotalCount(_dbUtilities.DbName, tableName, (DateTime)dt);
            log("Total reports to delete: " + totalReports);

            if (iterations == 0)
            {
                double i = (double)totalReports / (double)batchSize;

                iterations = (int)Math.Ceiling(i);
            }

            log("Iterations: " + iterations);
            _dbUtilities.RemoveOldData((DateTime)dt, options.ConfirmDelete, iterations);
        }



        public static void DoEnableAllM1FETasks(Options options)
        {
            TaskUtilities.EnableAllM1FETasks();

        }


        public static void DoDisableAllM1FETasks(Options options)
        {
            TaskUtilities.DisableAllM1FETasks();
        }


        public static void DoStartServiceCommServer(Options options)
        {
            TaskUtilities.StartTMWebComm();

        }

        public static void DoStopServiceCommServer(Options options)
        {
            TaskUtilities.StopTMWebComm();

        }


        public static void DoStartServiceMessageServer(Options options)
        {
            TaskUtilities.StartTMGateway();

        }

        public static void DoStopServiceMessageServer(Options options)
        {
            TaskUtilities.StopTMGateway();

        }


        public static void DoStartServiceGprsServer(Options options)
        {
            TaskUtilities.StartTMGprs();

        }

        public static void DoStopServiceGprsServer(Options options)
        {
            TaskUtilities.StopTMGprs();

        }

        /// <summary>
        /// Starts the services first and then enables the scheduled tasks. DoStopAllM1FEServices
        /// also stops the services first and disables the tasks afterwards.
        /// </summary>
        public static void DoStartAllM1FEServices(Options options)
        {

            TaskUtilities.StartAllM1FEServices();
            TaskUtilities.EnableAllM1FETasks();
        }

        public static void DoStopAllM1FEServices(Options options)
        {
            TaskUtilities.StopAllM1FEServices();
            TaskUtilities.DisableAllM1FETasks();
        }

        /// <summary>
        /// Copies the config files to backup_conf beside the executable. The result of the
        /// directory check is ignored, so a failure to create the folder is only logged.
        /// </summary>
        public static void DoBackupM1FEConfigs(Options options)
        {

            string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            System.UriBuilder uriBuilder = new System.UriBuilder(assemblyPath);
            string fiLePath = System.Uri.UnescapeDataString(uriBuilder.Path);

            string outputPath = Path.Combine((Path.GetDirectoryName(fiLePath)), "backup_conf");

            // create dirs if needed
            DoCheckDirectory(outputPath);

            // FileUtilities decides which files are copied.
            FileUtilities.BackupM1FEConfigFiles(outputPath);

        }


        public static void DoCreateIndexes(Options options)
        {
            log("Creating indexes for main database.");
            _dbUtilities.CreateIndexes();
        }


        /// <summary>
        /// Runs the full archive setup in order. It registers existing databases in the Archive
        /// table, creates and marks a new current archive, copies reference tables into it, builds
        /// its stored procedures, and then creates indexes on the main database and on every
        /// archive. When DestDb is absent, the later steps resolve their target through the current
        /// archive, which DoCreateDbArchive has just set.
        /// </summary>
        public static void DoInitNewArchiveDb(Options options)
        {
            CheckArchiveTableDb(options);
            DoCreateDbArchive(options);
            DoUpdateDbArchiveReferencedTables(options);
            DoCreateDbArchiveSP(options);
            DoCreateIndexes(options);
            DoCheckArchiveIndexes(options);
        }


        /// <summary>
        /// Makes sure the Archive table exists. It then adds a row, not marked current, for each
        /// database returned for the fleet_gateway user that GetExistingDbs does not already list.
        /// </summary>
        public static void CheckArchiveTableDb(Options options)
        {
            log("Checking archive record table.");

            // check that archive table is present
            _dbUtilities.CreateArchiveReferenceTable();

            string fleetGatewayUsername = "fleet_gateway";
            List<string> dbs = _dbUtilities.GetDatabaseListWithUser(fleetGatewayUsername);
            List<string> archivedDbs = _dbUtilities.GetExistingDbs();

            // List.Contains compares strings by ordinal, so names that differ only in case count
            // as new databases.
            List<string> newDbs = dbs.Cast<string>().Where(db => !archivedDbs.Contains(db)).ToList();
            foreach (string dbName in newDbs)
            {
                InsertNewArchiveDb(dbName, isCurrent: false);
            }

        }


        /// <summary>
        /// Adds an Archive row for dbName holding the oldest and newest LocationReport dates found
        /// in that database. The DBTable column is always LocationReport.
        /// </summary>
        public static void InsertNewArchiveDb(string dbName, bool isCurrent)
        {
            string sqlQueryTemplate = @"USE M1FleetV3 INSERT INTO Archive (DBName, DBTable, OldestReportDate, NewestReportDate, IsCurrent) VALUES ('{0}', 'LocationReport', {1}, {2}, {3})";

            string tableName = "LocationReport";

            if (isCurrent)
            {
                // Runs before the insert, so the row added below is the only one marked current.
                string updateQuery = "USE M1FleetV3 UPDATE Archive SET IsCurrent = 0";
                _dbUtilities.ExecuteSqlCommand(updateQuery);
            }

            DateTime? oldestReportDate = _dbUtilities.GetReportDate(dbName, tableName, isOldest: true);
            DateTime? newestReportDate = _dbUtilities.GetReportDate(dbName, tableName, isOldest: false);

            // A database with no reports stores NULL. Otherwise the date is quoted in the form
            // yyyy-MM-dd HH:mm:ss, which gives whole seconds only.
            string oldestResultDateTimeString = (oldestReportDate == null) ? "NULL" : "'" + ((DateTime)oldestReportDate).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            string newestResultDateTimeString = (newestReportDate == null) ? "NULL" : "'" + ((DateTime)newestReportDate).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            // A non-current row stores NULL rather than 0 in IsCurrent. The readers in
            // DoPromptCurrentArchiveDb treat a blank value as false.
            string isCurrentDbArg = (isCurrent) ? "1" : "NULL";

            // Only the database name is escaped, by doubling single quotes, so a'b becomes a''b.
            // The date arguments are either NULL or quoted already.
            string sqlQuery = string.Format(sqlQueryTemplate, EscapeSqlLiteral(dbName), oldestResultDateTimeString, newestResultDateTimeString, isCurrentDbArg);

            _dbUtilities.ExecuteSqlCommand(sqlQuery);
        }

        /// <summary>
        /// Recomputes the date range for every database returned by GetExistingDbs, with one UPDATE
        /// per database matched by DBName.
        /// </summary>
        public static void UpdateArchiveDbReportDates(Options options)
        {
            log("Updating archived table records.");
            List<string> dbs = _dbUtilities.GetExistingDbs();

            string sqlQueryTemplate = @"USE M1FleetV3 UPDATE Archive SET OldestReportDate = {0}, NewestReportDate = {1} WHERE DBName = '{2}'";

            string tableName = "LocationReport";

            foreach (string dbName in dbs)
            {

                DateTime? oldestReportDate = _dbUtilities.GetReportDate(dbName, tableName, isOldest: true);
                DateTime? newestReportDate = _dbUtilities.GetReportDate(dbName, tableName, isOldest: false);

                string oldestResultDateTimeString = (oldestReportDate == null) ? "NULL" : "'" + ((DateTime)oldestReportDate).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                string newestResultDateTimeString = (newestReportDate == null) ? "NULL" : "'" + ((DateTime)newestReportDate).ToString("yyyy-MM-dd HH:mm:ss") + "'";

                string sqlQuery = string.Format(sqlQueryTemplate, oldestResultDateTimeString, newestResultDateTimeString, EscapeSqlLiteral(dbName));

                _dbUtilities.ExecuteSqlCommand(sqlQuery);
            }
        }

        /// <summary>
        /// Runs an interactive loop. It lists the Archive rows numbered from 1 with [x] beside
        /// current ones, reads a number, toggles IsCurrent on that row and redraws. Blank input or
        /// 0 ends the loop. Toggling does not clear the other rows, so several archives can end up
        /// marked current here.
        /// </summary>
        public static void DoPromptCurrentArchiveDb(Options options)
        {

            string sqlQuery = "USE M1FleetV3 SELECT DISTINCT DBName, IsCurrent FROM Archive";

            string linefmt = "{0}:\t{1} {2}";

            string prompt = "";
            int archiveId = 0;
            System.Data.DataTable dt = null;
            do
            {
                try
                {
                    // On the first pass the prompt is empty, so the conversion throws and
                    // archiveId stays 0. Later non-numeric input also throws and is ignored the
                    // same way.
                    archiveId = Convert.ToInt32(prompt);
                }
                catch
                {
                    prompt = "";
                }

                // Only numbers from 1 to the row count act, so 2 selects dt.Rows[1]. The table
                // here is the one from the previous listing, before it is queried again below.
                if (archiveId > 0 && dt != null && archiveId <= dt.Rows.Count)
                {
                    archiveId -= 1;

                    string dbName = dt.Rows[archiveId]["DBName"].ToString();
                    string isCurrentString = dt.Rows[archiveId]["IsCurrent"].ToString();
                    // A blank (NULL) IsCurrent counts as false, so toggling that row sets it to 1.
                    bool isCurrent = (!(string.IsNullOrWhiteSpace(isCurrentString)) && Convert.ToBoolean(isCurrentString));

                    setCurrentArchiveDb(dbName, isCurrent: !isCurrent);
                }
                // Reset so each entered number is applied only once.
                archiveId = 0;


                int count = 1;
                // Re-queried on every pass, so the listing shows the toggle that was just applied.
                dt = _dbUtilities.Query(sqlQuery);
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    var dbName = row["DBName"].ToString();
                    var isCurrentStr = string.IsNullOrWhiteSpace(row["IsCurrent"].ToString()) ? "False" : row["IsCurrent"].ToString();
                    var isCurrent = Convert.ToBoolean(isCurrentStr) ? "[x]" : "[ ]";

                    var outString = string.Format(linefmt, count, isCurrent, dbName);
                    Console.WriteLine(outString);

                    count += 1;
                }
                Console.Write("Enter the number to toggle as current archive: ");
                prompt = Console.ReadLine();

            } while (!string.IsNullOrWhiteSpace(prompt) && prompt.Trim() != "0");
        }


        public static void DoCheckDatabaseSize(Options options)
        {

            // Logs the size of the main database as GetDbSize returns it.
            int sizeMega = _dbUtilities.GetDbSize(_dbUtilities.DbName);

            log("Database Size: " + sizeMega);
        }

        public static void DoCheckArchivedDatabaseSize(Options options)
        {

            // Logs the size of every database returned by GetExistingDbs, one tab-separated line
            // each.
            List<string> dbs = _dbUtilities.GetExistingDbs();

            foreach (string dbName in dbs)
            {
                int sizeMega = _dbUtilities.GetDbSize(dbName);
                log("Database Name:\t" + dbName + "\t" + "Database Size:\t" + sizeMega);
            }
        }

        public static void DoCheckDatabaseEdition(Options options)
        {

            string e = _dbUtilities.GetDbEdition();
            log("Database Edition: " + e);
        }


        public static void DoNormalizeArchiveDbs(Options options)
        {
            log("Normalizing the archives.");
            _dbUtilities.NormalizeArchiveDbs();
        }

        /// <summary>
        /// Calls CreateRequiredIndexes once for each database returned by GetExistingDbs.
        /// </summary>
        public static void DoCheckArchiveIndexes(Options options)
        {

            log("Creating indexes for archive databases.");
            List<string> dbs = _dbUtilities.GetExistingDbs();
            foreach (string dbName in dbs)
            {
                _dbUtilities.CreateRequiredIndexes(dbName);
            }
        }

        public static void DoDeleteArchiveDb(Options options)
        {
        }

        public static void DoGenerateDbPasswordHash(Options options)
        {
            string hash = GenerateDbPasswordHash(options);
            log(string.Format("Hash: {0}", hash));

        }

        /// <summary>
        /// Encrypts the DbPassword option with EncryptRij and the shared Constants.
        /// resolveDbAccessFromServerComponents recovers the password with DecryptRij and the same
        /// parameters, so the two calls must stay in step.
        /// </summary>
        public static string GenerateDbPasswordHash(Options options)
        {
            string password = options.DbPassword;
            string encStr = Utility.EncryptRij(password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);


            return encStr;
        }


        /// <summary>
        /// Writes the encrypted password as the dbpassword appSetting of every component config
        /// that FileUtilities can open. Calling Remove before Add keeps a single entry, and configs
        /// returned as null are skipped.
        /// </summary>
        public static void DoApplyDbPassword(Options options)
        {
            string hash = GenerateDbPasswordHash(options);

            foreach (string asm in FileUtilities.PELVOTRA_ASSEMBLIES)
            {
                var config = FileUtilities.GetConfig(asm);
                if (config != null)
                {
                    config.AppSettings.Settings.Remove("dbpassword");
                    config.AppSettings.Settings.Add("dbpassword", hash);
                    config.Save();
                }
            }

        }

        /// <summary>
        /// Recreates the fleet_gateway login and user from scratch. It drops the server login and
        /// then the database user, and creates the login, then a user with the dbo default schema,
        /// then db_owner membership. The user is created FOR the login, so the login must exist
        /// first.
        /// </summary>
        public static void DoResetFleetGatewayDbUser(Options options)
        {
            _dbUtilities.ExecuteSqlCommand("USE [MASTER] DROP LOGIN [fleet_gateway]");
            _dbUtilities.ExecuteSqlCommand("USE [M1FleetV3] DROP User fleet_gateway");
            _dbUtilities.ExecuteSqlCommand("USE [MASTER] CREATE LOGIN fleet_gateway WITH PASSWORD = '<fleet-gateway-password>'");
            _dbUtilities.ExecuteSqlCommand("USE [M1FleetV3] CREATE USER [fleet_gateway] FOR LOGIN [fleet_gateway] WITH DEFAULT_SCHEMA=[dbo]");
            _dbUtilities.ExecuteSqlCommand("USE [M1FleetV3] EXEC sp_addrolemember 'db_owner', [fleet_gateway]");
        }



        /// <summary>
        /// Sets IsCurrent to 1 or 0 on rows whose DBName matches. In the template the name is {0}
        /// and the flag is {1}.
        /// </summary>
        public static void setCurrentArchiveDb(string dbName, bool isCurrent)
        {
            string sqlQueryTemplate = @"USE M1FleetV3 UPDATE Archive SET IsCurrent = {1} WHERE DBName = '{0}'";

            string isCurrentArg = (isCurrent) ? "1" : "0";

            string sqlQuery = string.Format(sqlQueryTemplate, EscapeSqlLiteral(dbName), isCurrentArg);

            _dbUtilities.ExecuteSqlCommand(sqlQuery);
        }


        /// <summary>
        /// Creates the directory and any missing parents. It returns true when the directory
        /// already exists as well. It returns false, after logging a message, when the path is
        /// invalid or creation fails.
        /// </summary>
        public static bool DoCheckDirectory(string dir)
        {
            try
            {
                var dirInfo = Path.GetFullPath(dir);
                Directory.CreateDirectory(dirInfo);

                return true;
            }
            catch (Exception e)
            {
                log("Error while checking directory: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns true only when no file exists at the path. GetFullPath raises an exception for
        /// an invalid path, which is logged and results in false.
        /// </summary>
        public static bool DoCheckFile(string file)
        {
            try
            {
                var dirInfo = Path.GetFullPath(file);
                return !File.Exists(file);
            }
            catch (Exception e)
            {
                log("Error while checking directory: " + e.Message);
            }

            return false;
        }

        public static void DoCreateWatchdogTask(Options options)
        {
            TaskUtilities.CreateWatchdogTask();
        }

        public static void DoCreateSmsGatewayRestartTask(Options options)
        {
            TaskUtilities.CreateSmsGatewayRestartTask();
        }

        public static void DoCreateGprsGatewayRestartTask(Options options)
        {
            TaskUtilities.CreateGprsGatewayRestartTask();
        }

        /// <summary>
        /// Runs the install-style migration flow. It quiets DbUtilities output, fixes the database
        /// name to M1FleetV3, and tests the supplied host or falls back to credentials read from
        /// component configs. It then creates the database if it is absent, runs every migration
        /// script and seeds a newly created database. Finally it always registers the maintenance
        /// tasks and waits for Enter.
        /// </summary>
        public static void DoRunDbMigration(Options options)
        {
            // Clears the DbUtilities callback directly rather than through the property.
            // DbUtilities messages therefore stop reaching the console, while log in this class
            // still prints.
            DbUtilities.OnLogCallback = null;
            System.Threading.Thread.Sleep(500);
            
            // Overrides any DbName set by Run. CreateDb still checks options.DbName, not this
            // value.
            _dbUtilities.DbName = "M1FleetV3";

            bool hasConnection = false;

            // Without a host option the supplied connection settings are never tested, and
            // credentials come only from the component configs.
            if (options.DbHost != null)
            {
                hasConnection = _dbUtilities.TestDatabaseConnection();
            }

            if (!hasConnection)
            {
                // Overwrites the server, user and password on _dbUtilities with each config's
                // values until one of them connects.
                hasConnection = resolveDbAccessFromServerComponents();
            }

            if (hasConnection)
            {
                Console.WriteLine("Running database migrations.");
                Console.WriteLine("If you quit now, you can run database migrations again from M1FE Tools.");
                System.Threading.Thread.Sleep(2000);
                bool error = false;
                try
                {
                    log("Migrating SQL Server " + _dbUtilities.SQLServerName);


                    // CreateDb runs before MigrateDb, so a new database gets the base schema
                    // first. Seed data is loaded only after the migrations, and only for a
                    // database created in this run.
                    bool newDb = CreateDb(options);
                    MigrateDb(options);

                    if (newDb)
                    {
                        _dbUtilities.RunResourceFile(@"Resources\database_scripts\seed.sql");
                    }
                }
                catch (Exception e)
                {
                    // Any exception skips the remaining steps in the try block but not the
                    // scheduled-task creation below.
                    error = true;
                    log("Database migration failed: " + e.Message);
                }

                if (!error)
                {
                    log("Database migrated successfully");
                }
            }
            else
            {
                log("No connection info to database.");
                log("For new installations, please open M1FE Tools and create a new database.");
                log("You can also update and migrate existing database by opening the tools.");
            }


            // Runs whether or not a connection was found and whether or not the migration failed.
            CreateMaintenanceTasks(options);

            Console.Write("Press any key to continue.");
            // ReadLine waits for Enter rather than any key.
            Console.ReadLine();
        }

        /// <summary>
        /// Logs first and then creates the watchdog, SMS gateway restart and GPRS gateway restart
        /// tasks through TaskUtilities.
        /// </summary>
        public static void CreateMaintenanceTasks(Options options)
        {
            log("Created scheduled tasks for system maintenance");
            DoCreateWatchdogTask(options);
            DoCreateSmsGatewayRestartTask(options);
            DoCreateGprsGatewayRestartTask(options);
        }

        /// <summary>
        /// Returns true only when DbName was supplied and HasDatabase reports it missing. In that
        /// case the schema script runs and the fleet_gateway login and user are reset. A null
        /// DbName skips creation entirely.
        /// </summary>
        public static bool CreateDb(Options options)
        {
            if (options.DbName != null && !_dbUtilities.HasDatabase(options.DbName))
            {
                _dbUtilities.RunResourceFile(@"Resources\database_scripts\M1FleetV3.Database.sql");
                DoResetFleetGatewayDbUser(options);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the table scripts in the listed order. The License script doubles as a connection
        /// test: a false result stops before any other script runs. The return values of all later
        /// scripts are not checked, so one failing script does not stop the rest.
        /// </summary>
        public static void MigrateDb(Options options)
        {
            log("Running migrations");

            bool hasConnection = _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.License.Table.sql");
            if (!hasConnection)
            {
                log("Database connection failed. Check that you have correct permissions to manage the database.");
                return;
            }

            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.Permission.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.AssetCategory.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.AssetGroup.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.Asset.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.OtherAsset.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.Personnel.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.Vehicle.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_Vehicle_Personnel.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.CustomLandmark.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.Device_Group.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.Device.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.FuelRecord.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.Modem.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.InboundSMS.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.OutboundSMS.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.LocationReport.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.InfoReport.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.MainReport.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.TripReport.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.M2M_ReportCompact.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_Asset_Device.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_Modem_Device.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.User_Group.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.User.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_User_Permissions.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.SysLogs.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.Zone.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.ZonePoints.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_Zone_Device.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_Zone_LocationReport_Transaction.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.ServerComponent.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.AccessPointName.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_User_UserGroup.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_UserGroup_Permission.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.GlobalSettings.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_Device_GlobalSettings.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.DeviceLatestReport.Table.sql");

            // migrations
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.AddColumnDevice.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_CustomLandmark_Device.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.DeviceInitialOdometer.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.DeviceOdometer.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.DeviceCloud.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.DeviceDriver.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.TempSensor.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_LocationReport_TempSensor.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.UpdateDeviceOdometer.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.SetInitialOdoId.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.Account.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.RL_Account_Modem.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.DeviceAnalogFuelSetup.Table.sql");
            // Runs after every table and column script above, so all the objects exist when it
            // runs.
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\index.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\migration_401.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.PasswordHistory.Table.sql");
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\dbo.Session.Table.sql");

            // inserts
            _dbUtilities.RunResourceFile(@"Resources\database_scripts\insert_user.sql");

            log("Running migrations done");
        }



        #region helpers

         

        /// <summary>
        /// Returns an exact yyyy-MM-dd date, or today shifted by a signed number of years, months
        /// or days. PREV becomes a minus sign, so "PREV 3 MONTH" becomes "-3 MONTH" and yields
        /// today minus three months. YEAR is checked before MONTH, and MONTH before DAY. A keyword
        /// with no number returns today, and anything else returns null. Callers screen out null
        /// and empty input first.
        /// </summary>
        public static DateTime? GetDateFromString(string datestr)
        {
            // Today at midnight, so relative results carry no time of day.
            DateTime date = DateTime.Today;
            string formatStr = "yyyy-MM-dd";
            string YEAR = "YEAR";
            string MONTH = "MONTH";
            string DAY = "DAY";
            string SIGNEDNUM = @"-?\d+";

            DateTime parsed;
            // The exact format is parsed with the invariant culture, so "2024-1-5" fails here and
            // falls through to the keyword checks.
            if (DateTime.TryParseExact(datestr, formatStr, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsed))
            {
                date = parsed;
                return date;
            }

            // The match ignores case and also consumes one optional whitespace character after
            // PREV.
            datestr = System.Text.RegularExpressions.Regex.Replace(datestr, "PREV\\s?", "-", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Trim();
            if (datestr.ToUpper().Contains(YEAR))
            {
                // Takes the first signed integer anywhere in the text, so "-1 YEAR" gives -1. A
                // number too large for int fails TryParse and leaves the date at today.
                string mstr = System.Text.RegularExpressions.Regex.Match(datestr, SIGNEDNUM).Value;
                int m = 0;
                if (int.TryParse(mstr, out m))
                {
                    date = date.AddYears(m);
                }

                return date;
            }
            else if (datestr.ToUpper().Contains(MONTH))
            {
                string mstr = System.Text.RegularExpressions.Regex.Match(datestr, SIGNEDNUM).Value;
                int m = 0;
                if (int.TryParse(mstr, out m))
                {
                    date = date.AddMonths(m);
                }

                return date;
            }
            else if (datestr.ToUpper().Contains(DAY))
            {
                string dstr = System.Text.RegularExpressions.Regex.Match(datestr, SIGNEDNUM).Value;
                int d = 0;
                if (int.TryParse(dstr, out d))
                {
                    date = date.AddDays(d);
                }
                return date;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL string literal. Null passes
        /// through unchanged, and string.Format renders it as empty.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Logs the exception and each inner exception at Fatal level with stack traces. If that
        /// logging throws, the error message is logged instead. In either case it waits two seconds
        /// and exits with code 10.
        /// </summary>
        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
                _objMainLogging.Fatal("Exception: " + ex.Message + "\r\n" +
                    ex.StackTrace);
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    _objMainLogging.Fatal("Inner Exception: " + ex.Message + "\r\n" +
                        ex.StackTrace);
                }
            }
            catch (Exception exc)
            {
                _objMainLogging.Error(exc.Message);
            }
            Thread.Sleep(2000);
            Environment.Exit(10);
        }

        #endregion
        /// <summary>
        /// Sends each message to the file logger when it exists and to the current callback when
        /// one is set. With the default callback that means both the log file and the console.
        /// </summary>
        private static void log(string s)
        {
            if (_objMainLogging != null)
            {
                _objMainLogging.Info(s);
            }
            if (OnLogCallback != null)
            {
                OnLogCallback(s);
            }
        }

        /// <summary>
        /// Only this class's log uses the injected logger. If it is set before InitializeLogging,
        /// that method returns early, and DbUtilities never receives it as ObjMainLogging.
        /// </summary>
        public static void SetLogger(Logger l)
        {
            _objMainLogging = l;
        }

        /// <summary>
        /// The event subscription made in Main stays on the original instance, so the new instance
        /// has no FatalErrorOccurred handler unless one is added.
        /// </summary>
        public static void SetDbUtilities(DbUtilities dbUtilities)
        {
            _dbUtilities = dbUtilities;
        }

        public static DbUtilities GetDbUtilities()
        {
            return _dbUtilities;
        }

        /// <summary>
        /// The setter replaces the callback in both this class and DbUtilities, so assigning null
        /// silences console output from both.
        /// </summary>
        public static LogCallback OnLogCallback
        {
            get
            {
                return _onLogCallback;
            }
            set
            {
                _onLogCallback = value;
                DbUtilities.OnLogCallback = OnLogCallback;
            }
        }



        /// <summary>
        /// Tries each config in FileUtilities.PELVOTRA_ASSEMBLIES order. It reads dbservername,
        /// dbusername and the encrypted dbpassword, and decrypts the password with the parameters
        /// GenerateDbPasswordHash uses. It stops at the first config whose credentials connect. A
        /// config missing any of those keys throws on .Value.
        /// </summary>
        private static bool resolveDbAccessFromServerComponents()
        {
            foreach (string asm in FileUtilities.PELVOTRA_ASSEMBLIES)
            {
                var config = FileUtilities.GetConfig(asm);
                if (config != null)
                {
                    _dbUtilities.SQLServerName = config.AppSettings.Settings["dbservername"].Value.ToString();
                    _dbUtilities.UserName = config.AppSettings.Settings["dbusername"].Value.ToString();
                    string dbpw = config.AppSettings.Settings["dbpassword"].Value.ToString();
                    _dbUtilities.DbPassword = Pelvotra.M1.Security.Utility.DecryptRij(dbpw, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);

                    if (_dbUtilities.TestDatabaseConnection())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
