/*
 * Declares the command-line switches that CommandLine binds into an Options instance, plus the
 * ETask enumeration of tasks the tool can run. Each property carries its own short and long switch
 * names, help text and, for flags and counts, a default used when the switch is absent. The chosen
 * task arrives as raw text in Task; how it maps to an ETask value and which other options a task
 * needs are left to the code that reads these properties.
 */
using CommandLine;
using CommandLine.Text;

namespace Pelvotra.M1.CLITools
{
    public class Options
    {
        /// <summary>
        /// Every member has an explicit number, so a task keeps its value regardless of its
        /// position in the list; no member uses 13, and Help sits apart at 100.
        /// </summary>
        public enum ETask
        {
            BackupDb = 1,
            RestoreBackup = 2,
            CreateDbArchiveSP = 3,
            ArchiveOldData = 4,
            CreateDbRemoveOldDataSP = 5,
            RemoveAdvanceReports = 6,
            CreateDbArchive = 7,
            DefragmentDb = 8,
            UpdateDbArchiveReferencedTables = 9,
            TruncateTempTables = 10,
            RemoveOldData = 11,
            DisableAllM1FETasks = 12,
            EnableAllM1FETasks = 14,
            StartServiceCommServer = 15,
            StopServiceCommServer = 16,
            StartServiceMessageServer = 17,
            StopServiceMessageServer = 18,
            StartServiceGprsServer = 19,
            StopServiceGprsServer = 20,
            StartAllM1FEServices = 21,
            StopAllM1FEServices = 22,
            BackupM1FEConfigs = 23,
            CreateIndexes = 24,
            InitNewArchiveDb = 25,
            CheckArchiveTableDb = 26,
            PromptCurrentArchiveDb = 27,
            UpdateArchiveDbReportDates = 28,
            CheckDatabaseSize = 29,
            CheckArchiveDatabaseSize = 30,
            CheckDatabaseEdition = 31,
            NormalizeArchiveDbs = 32,
            CheckArchiveIndexes = 33,
			GenerateDbPasswordHash = 34,
			ApplyDbPasswordHash = 35,
			CreateWatchdogTask = 36,
			CreateSmsGatewayRestartTask = 37,
			CreateGprsGatewayRestartTask = 38,
			ResetFleetGatewayDbUser = 39,
            RunDbMigrations = 40,
            Help = 100,
        }

        /// <summary>
        /// Kept as a string rather than ETask, so the parser accepts any text here and checking it
        /// is up to the caller.
        /// </summary>
        [Option(shortName: 't', longName: "task", HelpText = "Task to be performed")]
        public string Task { get; set; }

        /// <summary>
        /// Short name 'h' belongs to the host, not to help.
        /// </summary>
        [Option(shortName: 'h', longName: "dbhost", HelpText = "DB Host")]
        public string DbHost { get; set; }

        [Option(shortName: 'u', longName: "dbusername", HelpText = "DB User Name")]
        public string DbUserName { get; set; }

        [Option(shortName: 'p', longName: "dbpassword", HelpText = "DB Password")]
        public string DbPassword { get; set; }

        /// <summary>
        /// Short names are case-sensitive: 'D' is the database name while 'd' is the destination
        /// path.
        /// </summary>
        [Option(shortName: 'D', longName: "dbname", HelpText = "DB Name")]
        public string DbName { get; set; }

        [Option(shortName: 'c', longName: "dbinitialcatalog", HelpText = "DB Initial Catalog")]
        public string DbInitialCatalog { get; set; }

        /// <summary>
        /// Nullable so that a missing switch stays null and can be told apart from an explicit 0.
        /// </summary>
        [Option(longName: "dbconnectiontimeout", HelpText = "DB Connection Timeout in seconds")]
        public int? DbConnectionTimeout { get; set; }

        [Option(longName: "dbcommandtimeout", HelpText = "DB Command Timeout in seconds")]
        public int? DbCommandTimeout { get; set; }

        [Option(shortName: 's', longName: "source", HelpText = "Source Path")]
        public string SourcePath { get; set; }

        [Option(shortName: 'f', longName: "sourcefile", HelpText = "Source File")]
        public string SourceFilename {get; set;}

        [Option(shortName: 'd', longName: "destination", HelpText = "Destination path")]
        public string DestinationPath { get; set; }

        [Option(shortName: 'o', longName: "destinationfile", HelpText = "Destination File")]
        public string DestinationFilename { get; set; }

        /// <summary>
        /// Only meaningful for tasks that work across two databases; DbName then acts as the
        /// source.
        /// </summary>
        [Option(longName: "destinationdb", HelpText = "Destination database if task requires second database. dbname automatically used as the source.")]
        public string DestDb { get; set; }

        [Option(longName: "startdate", HelpText = "The start date if task requires date range")]
        public string StartDate { get; set; }

        [Option(longName: "enddate", HelpText = "The end date if task requires date range")]
        public string EndDate { get; set; }

        /// <summary>
        /// Left as text because it may hold either an ISO date or a relative phrase, so parsing
        /// happens where the value is used.
        /// </summary>
        [Option(longName: "date", HelpText = "The date when a date needed for the task. All date should be in format yyyy-mm-dd. You can also specify relative dates like 'prev 1 month', '1 day' or 'prev 1 year'")]
        public string Dt { get; set; }

        /// <summary>
        /// Defaults to false, so deleting or archiving tasks run only when this flag is given
        /// explicitly.
        /// </summary>
        [Option(longName: "confirmdelete", DefaultValue = false, HelpText = "Must be specified to confirm that data will actually be deleted/archived")]
        public bool ConfirmDelete { get; set; }

        /// <summary>
        /// A value of 0 places no limit on the number of loops.
        /// </summary>
        [Option(longName: "iterations", DefaultValue = 0, HelpText = "The maximum iterations for looping through SQL commands to avoid program getting stuck if there is too much data to be processed. 0 means no max iterations,will continue until done processing al.")]
        public int Iterations { get; set; }

        /// <summary>
        /// Without this flag, defragmenting reorganizes indexes rather than rebuilding them.
        /// </summary>
        [Option(longName: "rebuild", DefaultValue = false, HelpText = "Specify rebuild for defragmenting indexes. If not specified, uses reorganize option with online.")]
        public bool IsRebuild { get; set; }

        /// <summary>
        /// When set, login uses the Windows account, and the user name and password options are not
        /// what authenticates.
        /// </summary>
        [Option(longName: "windowsauth", DefaultValue = false, HelpText = "Specify windowsauth to login using windows authentication.")]
        public bool IsWindowsAuthentication { get; set; }

        [Option(longName: "auto", DefaultValue = false, HelpText = "Used in archiving operation to automatically manage archive databases. Only requires a call to ArchiveOldData.")]
        public bool IsAuto { get; set; }

        /// <summary>
        /// Measured in megabytes; the integer default 8000 is stored as a double.
        /// </summary>
        [Option(longName: "archivesizelimit", DefaultValue = 8000, HelpText = "Limit of the size of archive database in MB. Example: 8000.")]
        public double ArchiveDatabaseSizeLimit { get; set; }
    }
}
