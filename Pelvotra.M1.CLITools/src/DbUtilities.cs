using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.IO;

namespace Pelvotra.M1.CLITools
{
    /// <summary>
    /// Each instance holds one set of connection settings, and every method reads them when it is
    /// called, so changing a property affects only later calls. There is no long-lived connection:
    /// most methods open a new one for their own work and close it before returning.
    /// </summary>
    public class DbUtilities
    {
        //member variables
        private string _dbPassword = "<db-password>";
        /// <summary>
        /// Becomes the connection's data source. "(local)" addresses the default instance on the
        /// same machine.
        /// </summary>
        private string _sqlServerName = "(local)";
        private string _userName = "sa";
        /// <summary>
        /// Catalog the connection starts in. Scripts and queries reach other databases with USE
        /// statements or three-part names, so this can stay master.
        /// </summary>
        private string _initialCatalog = "master";

        /// <summary>
        /// Main database. Scripts' whole-word M1FleetV3 placeholder is rewritten to this name, and
        /// backup, cleanup, defragmenting and the archive and cleanup procedures act on it.
        /// GetCurrentArchiveDb, GetExistingDbs and NormalizeArchiveDbs instead write M1FleetV3
        /// directly in their query text.
        /// </summary>
        private string _dbName = "M1FleetV3";
        private bool _useWindowsAuthentication = false;
        /// <summary>
        /// Copied into the connection string's ConnectTimeout by both static GetConnection
        /// overloads.
        /// </summary>
        private int _connectionTimeout = 60;        //in seconds
        /// <summary>
        /// When null, each caller supplies its own default: 3600 in GetSqlCommand, and 14400 in
        /// ArchiveOldData and the pair overload of NormalizeArchiveDbs. CreateIndexes,
        /// DefragmentDatabase and CreateRequiredIndexes store 3600 here when it is null. From then
        /// on that value overrides those defaults for every later call on this instance, including
        /// the 4-hour archive passes.
        /// </summary>
        private int? _commandTimeout = null;        //in seconds

        /// <summary>
        /// Optional logger. log() and the unlogged branch of ExecuteSqlCommands skip it when it is
        /// null.
        /// </summary>
        private NLog.Logger _objMainLogging;
        /// <summary>
        /// With Multiline, ^ matches at the start of every line, so Split cuts a script wherever a
        /// line begins with GO in any letter case and drops those two letters. For example, "USE
        /// x\nGO\nSELECT 1" becomes "USE x\n" and "\nSELECT 1".
        /// </summary>
        private Regex _regexSQL = new Regex("^GO", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>
        /// Compared only in isBeyondDatabaseLimit, against GetDbSize's data-plus-index total, which
        /// is in megabytes.
        /// </summary>
        private double _archiveDatabaseSizeLimit = 8000; // 8 gb
        public delegate void InitNewArchiveDbCallback(object sender, EventArgs e);
        /// <summary>
        /// Raised by ArchiveOldData when the current archive database is at or over the size limit,
        /// or before the first pass when its size cannot be determined. Right after the handlers
        /// return, ArchiveOldData re-reads the current archive name, so a handler is expected to
        /// make a new Archive row current.
        /// </summary>
        public event InitNewArchiveDbCallback OnInitNewArchiveDbCallback;

        public delegate void FatalErrorOccurred(object sender, EventArgs e);
        /// <summary>
        /// Raised by OnInfoMessage with null EventArgs just before it throws for a server message
        /// above severity 10.
        /// </summary>
        public event FatalErrorOccurred OnFatalErrorOccurred;

        public string DbPassword
        {
            get
            {
                return _dbPassword;
            }
            set
            {
                _dbPassword = value;
            }
        }

        public string SQLServerName
        {
            get
            {
                return _sqlServerName;
            }
            set
            {
                _sqlServerName = value;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        public string DbName
        {
            get
            {
                return _dbName;
            }
            set
            {
                _dbName = value;
            }
        }

        public string InitialCatalog
        {
            get
            {
                return _initialCatalog;
            }
            set
            {
                _initialCatalog = value;
            }

        }

        public int ConnectionTimeout
        {
            get
            {
                return _connectionTimeout;
            }
            set
            {
                _connectionTimeout = value;
            }
        }

        public int? CommandTimeout
        {
            get
            {
                return _commandTimeout;
            }
            set
            {
                _commandTimeout = value;
            }
        }

        public bool UseWindowsAuthentication
        {
            get
            {
                return _useWindowsAuthentication;
            }
            set
            {
                _useWindowsAuthentication = value;
            }
        }

        public NLog.Logger ObjMainLogging
        {
            get
            {
                return _objMainLogging;
            }
            set
            {
                _objMainLogging = value;
            }
        }

        // In megabytes
        public double ArchiveDatabaseSizeLimit
        {
            get
            {
                return _archiveDatabaseSizeLimit;
            }
            set
            {
                _archiveDatabaseSizeLimit = value;
            }
        }

        /// <summary>
        /// Returns an unopened connection. Callers open it, or let GetSqlCommand open it. The auth
        /// flag picks integrated security or the stored user name and password, and both variants
        /// start in InitialCatalog.
        /// </summary>
        public SqlConnection GetConnection()
        {
            if (_useWindowsAuthentication)
            {
                return GetConnection(this.SQLServerName, this.InitialCatalog, this.ConnectionTimeout);
            }
            else
            {
                return GetConnection(this.DbPassword, this.SQLServerName, this.UserName, this.InitialCatalog, this.ConnectionTimeout);
            }
        }

        // Creates Sql Command with default timeout
        public SqlCommand GetSqlCommand(string sql)
        {
            // Each call creates a fresh connection, which the next overload opens. The caller must
            // close it through command.Connection, as GetDbSize does with its using blocks.
            SqlConnection conn = this.GetConnection();
            SqlCommand command = GetSqlCommand(sql, conn);
            return command;
        }

        // Creates Sql Command with provided connection
        public SqlCommand GetSqlCommand(string sql, SqlConnection connection)
        {
            // Sets the command timeout and opens the connection if needed, so callers can execute
            // the command at once. The connection stays owned by the caller.
            SqlCommand command = new SqlCommand(sql, connection);

            // An explicit CommandTimeout wins; otherwise every command made here gets 3600
            // seconds. Callers such as ArchiveOldData overwrite this afterwards.
            if (_commandTimeout.HasValue)
            {
                command.CommandTimeout = _commandTimeout.Value;
            }
            else
            {
                command.CommandTimeout = 3600;      // default 3600 seconds
            }

            // Only the Closed state triggers Open. An already-open connection passed in by a
            // caller is reused as is.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            return command;
        }


        /// <summary>
        /// Writes a full backup of DbName to current_dir, which is used as the complete target file
        /// path, not a folder. Server progress and errors arrive as info messages handled by
        /// OnInfoMessage. Returns true when the statement completes; any failure surfaces as an
        /// exception.
        /// </summary>
        public bool BackupDatabase(string current_dir)
        {
            SqlConnection sqlconn = this.GetConnection();
            // With this flag set, ADO.NET routes server errors of severity 16 or lower to the
            // InfoMessage event instead of throwing them. OnInfoMessage then decides which of them
            // are fatal.
            sqlconn.FireInfoMessageEventOnUserErrors = true;
            sqlconn.InfoMessage += new SqlInfoMessageEventHandler(OnInfoMessage);
            string backupDescription = "Backup Description: ";
            string backupName = "Backup Name: ";

            if (sqlconn.State == ConnectionState.Closed)
            {
                sqlconn.Open();
            }            

            // Every piece is quoted. For example, DbName "M1FleetV3" and path "D:\b.bak" give:
            // BACKUP DATABASE [M1FleetV3] TO DISK='D:\b.bak' WITH DESCRIPTION = 'Backup
            // Description: ', name = 'Backup Name: ', stats = 1. Here stats = 1 asks the server
            // for a progress message at every percent.
            SqlCommand command = GetSqlCommand(string.Format("BACKUP DATABASE {0} " +
                                 "TO DISK={1} " +
                                 "WITH DESCRIPTION = {2}, " +
                                 "name = {3}, " +
                                 "stats = 1",
                                 QuoteIdentifier(_dbName),
                                 QuoteString(current_dir),
                                 QuoteString(backupDescription),
                                 QuoteString(backupName)), sqlconn);

            using (command)
            {
                log("Backup started.");
                command.ExecuteNonQuery();
            }

            // These lines run only when ExecuteNonQuery returns normally. They detach the handler
            // and reset the flag on this connection.
            sqlconn.Close();
            sqlconn.InfoMessage -= new SqlInfoMessageEventHandler(OnInfoMessage);
            sqlconn.FireInfoMessageEventOnUserErrors = false;
            return true;
        }

        /// <summary>
        /// Walks every message in the batch. Messages of severity 10 or below, such as the backup's
        /// percentage lines, are logged as info. The first message above 10 is logged, raises
        /// OnFatalErrorOccurred and is thrown as an Exception, so later messages in the same
        /// collection are not processed.
        /// </summary>
        void OnInfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            foreach (SqlError err in e.Errors)
            {
                if (err.Class > 10)
                {                   
                    log("Fatal Error: " + err.Message);
                    if(OnFatalErrorOccurred != null)
                    {
                        OnFatalErrorOccurred(this, null);
                    }
                    throw new Exception(err.Message);
                }
                else
                {
                    log("Info: " + err.Message);
                }
            }
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket, so the name stays one
        /// identifier. For example, a]b becomes [a]]b], and null becomes [].
        /// </summary>
        private string QuoteIdentifier(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Makes a T-SQL string literal by doubling single quotes. For example, O'Neil becomes
        /// 'O''Neil', and null becomes ''.
        /// </summary>
        private string QuoteString(string text)
        {
            return "'" + (text ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Restores the backup file srcDir\srcDBBackup as database dbName. It relocates the
        /// backup's logical files, named after DbName and DbName + "_Log", into destDir. For
        /// example, with DbName M1FleetV3, destDir D:\Data and destDBName Arc1, the files go to
        /// D:\Data\Arc1_DATA.mdf and D:\Data\Arc1_LOG.ldf.
        /// </summary>
        public bool RestoreArchiveBackup(string srcDir, string srcDBBackup, string dbName, string destDir, string destDBName)
        {
            SqlConnection sqlconn = this.GetConnection();
            string strFullSource = Path.Combine(srcDir, srcDBBackup);
            string strSql = "RESTORE DATABASE " + QuoteIdentifier(dbName) +
                " FROM DISK=" + QuoteString(strFullSource) + " WITH MOVE " + QuoteString(_dbName) + " TO " + QuoteString(Path.Combine(destDir, destDBName + "_DATA.mdf")) 
                + ",  MOVE " + QuoteString(_dbName + "_Log") + " TO " + QuoteString(Path.Combine(destDir, destDBName + "_LOG.ldf"));

            log(strSql);
            SqlCommand command = GetSqlCommand(strSql, sqlconn);
            // Fixed at 3600 seconds here, replacing whatever timeout GetSqlCommand applied from
            // CommandTimeout.
            command.CommandTimeout = 3600;      // default 3600 seconds
            if (sqlconn.State == ConnectionState.Closed)
            {
                sqlconn.Open();
            }

            command.ExecuteNonQuery();
            sqlconn.Close();

            return true;
        }

        /// <summary>
        /// Uses fleet_gateway as the login name granted access to the new database.
        /// </summary>
        public bool CreateArchiveDatabase(string dbName)
        {
            return CreateArchiveDatabase(dbName, "fleet_gateway");
        }

        /// <summary>
        /// Builds a new archive database from the bundled scripts, then grants the user access and
        /// rebuilds the report and lookup tables. If a database of that name already exists,
        /// nothing is run and only a message is logged. Returns true either way:
        /// ExecuteSqlCommand's false results are not checked, so a failed script shows only in the
        /// log.
        /// </summary>
        public bool CreateArchiveDatabase(string destDbName, string username)
        {
            if (!IsDbExisting(destDbName))
            {                
                //create db
                string createDbSql = ResolveCommandsSource(@"Resources\M1FleetV3.Database.sql");
                // Whole-word, case-insensitive replacement of the placeholder. Because \b does not
                // fall between a letter and an underscore, text such as M1FleetV3_Log stays
                // unchanged. Scripts run in the listed order, database first, then the tables.
                createDbSql = ReplaceStrings(createDbSql, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createDbSql, false);                         
                
                //create account
                string createAccountSql = ResolveCommandsSource(@"Resources\dbo.Account.sql");
                createAccountSql = ReplaceStrings(createAccountSql, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createAccountSql, false);                     
                
                //create device group
                string createDeviceGroup = ResolveCommandsSource(@"Resources\dbo.Device_Group.Table.sql");
                createDeviceGroup = ReplaceStrings(createDeviceGroup, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createDeviceGroup, false);

                //create device
                string createDevice = ResolveCommandsSource(@"Resources\dbo.Device.Table.sql");
                createDevice = ReplaceStrings(createDevice, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createDevice, false);
                
                //create zone
                string createZone = ResolveCommandsSource(@"Resources\dbo.Zone.Table.sql");
                createZone = ReplaceStrings(createZone, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createZone, false);

                //create temp sensor
                string createTempSensor = ResolveCommandsSource(@"Resources\dbo.TempSensor.Table.sql");
                createTempSensor = ReplaceStrings(createTempSensor, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createTempSensor, false);                     
               
                //create LocationReport table
                string createLocationReport = ResolveCommandsSource(@"Resources\dbo.LocationReport.Table.sql");
                createLocationReport = ReplaceStrings(createLocationReport, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createLocationReport, false);                     
                
                //create InfoReport table
                string createInfoReport = ResolveCommandsSource(@"Resources\dbo.InfoReport.Table.sql");
                createInfoReport = ReplaceStrings(createInfoReport, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createInfoReport, false);                     
                
                //create MainReport table
                string createMainReport = ResolveCommandsSource(@"Resources\dbo.MainReport.Table.sql");
                createMainReport = ReplaceStrings(createMainReport, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createMainReport, false);                     
                
                //create TripReport table
                string createTripReport = ResolveCommandsSource(@"Resources\dbo.TripReport.Table.sql");
                createTripReport = ReplaceStrings(createTripReport, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createTripReport, false);                     
                
                //create ReportCompact table
                string createReportCompact = ResolveCommandsSource(@"Resources\dbo.M2M_ReportCompact.Table.sql");
                createReportCompact = ReplaceStrings(createReportCompact, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createReportCompact, false);

                //create RL_LocationReport_TempSensor table
                string createRLLocationReportTempSensor = ResolveCommandsSource(@"Resources\dbo.RL_LocationReport_TempSensor.Table.sql");
                createRLLocationReportTempSensor = ReplaceStrings(createRLLocationReportTempSensor, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createRLLocationReportTempSensor, false);

                //create RL_Zone_LocationReport_Transaction table
                string createRLZoneLocationReportTransaction = ResolveCommandsSource(@"Resources\dbo.RL_Zone_LocationReport_Transaction.Table.sql");
                createRLZoneLocationReportTransaction = ReplaceStrings(createRLZoneLocationReportTransaction, "M1FleetV3", destDbName, true);
                ExecuteSqlCommand(createRLZoneLocationReportTransaction, false);

                //add user to db
                AddSqlUserToDb(destDbName, username);

                //rebuild to allow duplicate
                string rebuildToAllowDuplicate1 = "ALTER TABLE [" + destDbName + "].[dbo].[LocationReport] REBUILD WITH (IGNORE_DUP_KEY = ON)";
                // IGNORE_DUP_KEY = ON makes inserts into these tables' unique indexes drop
                // duplicate-key rows with a warning instead of failing the whole insert statement.
                // The name is placed inside brackets without QuoteIdentifier.
                ExecuteSqlCommand(rebuildToAllowDuplicate1, false);                              

                string rebuildToAllowDuplicate2 = "ALTER TABLE [" + destDbName + "].[dbo].[Inforeport] REBUILD WITH (IGNORE_DUP_KEY = ON)";
                ExecuteSqlCommand(rebuildToAllowDuplicate2, false);                             

                string rebuildToAllowDuplicate3 = "ALTER TABLE [" + destDbName + "].[dbo].[MainReport] REBUILD WITH (IGNORE_DUP_KEY = ON)";
                ExecuteSqlCommand(rebuildToAllowDuplicate3, false);                              

                string rebuildToAllowDuplicate4 = "ALTER TABLE [" + destDbName + "].[dbo].[TripReport] REBUILD WITH (IGNORE_DUP_KEY = ON)";
                ExecuteSqlCommand(rebuildToAllowDuplicate4, false);                              

                string rebuildToAllowDuplicate5 = "ALTER TABLE [" + destDbName + "].[dbo].[M2M_ReportCompact] REBUILD WITH (IGNORE_DUP_KEY = ON)";
                ExecuteSqlCommand(rebuildToAllowDuplicate5, false);                              

                string rebuildToAllowDuplicate6 = "ALTER TABLE [" + destDbName + "].[dbo].[Zone] REBUILD WITH (IGNORE_DUP_KEY = ON)";
                ExecuteSqlCommand(rebuildToAllowDuplicate6, false);                              

                string rebuildToAllowDuplicate7 = "ALTER TABLE [" + destDbName + "].[dbo].[TempSensor] REBUILD WITH (IGNORE_DUP_KEY = ON)";
                ExecuteSqlCommand(rebuildToAllowDuplicate7, false);

                string rebuildToAllowDuplicate8 = "ALTER TABLE [" + destDbName + "].[dbo].[RL_LocationReport_TempSensor] REBUILD WITH (IGNORE_DUP_KEY = ON)";
                ExecuteSqlCommand(rebuildToAllowDuplicate8, false);

                string rebuildToAllowDuplicate9 = "ALTER TABLE [" + destDbName + "].[dbo].[RL_Zone_LocationReport_Transaction] REBUILD WITH (IGNORE_DUP_KEY = ON)";
                ExecuteSqlCommand(rebuildToAllowDuplicate9, false);
            }
            else
            {
                log(String.Format("Database {0} already exist.", destDbName));
            }

            return true;
        }

        /// <summary>
        /// Runs the clone scripts that copy the account, device group, device, temp sensor and zone
        /// data from DbName into an existing archive database. A missing archive only logs "not
        /// found", and the method still returns true.
        /// </summary>
        public bool UpdateDbArchiveReferencedTables(string destDbName)
        {           
            if (IsDbExisting(destDbName))
            {                                
                //copy account
                string saveAccountSql = ResolveCommandsSource(@"Resources\CloneTableAccount.sql");
                // The two replacements must stay in this order. The first, whole-word, turns a
                // bare M1FleetV3 into DbName but leaves M1FleetV3_Archive alone, because the
                // underscore prevents a word boundary. The second then turns M1FleetV3_Archive
                // into the archive name.
                saveAccountSql = ReplaceStrings(saveAccountSql, "M1FleetV3", _dbName, true);
                saveAccountSql = ReplaceStrings(saveAccountSql, "M1FleetV3_Archive", destDbName, true);
                ExecuteSqlCommand(saveAccountSql, false);

                //copy device group
                string saveDeviceGroup = ResolveCommandsSource(@"Resources\CloneTableDeviceGroup.sql");
                saveDeviceGroup = ReplaceStrings(saveDeviceGroup, "M1FleetV3", _dbName, true);
                saveDeviceGroup = ReplaceStrings(saveDeviceGroup, "M1FleetV3_Archive", destDbName, true);
                ExecuteSqlCommand(saveDeviceGroup, false);

                //copy device
                string saveDevice = ResolveCommandsSource(@"Resources\CloneTableDevices.sql");
                saveDevice = ReplaceStrings(saveDevice, "M1FleetV3", _dbName, true);
                saveDevice = ReplaceStrings(saveDevice, "M1FleetV3_Archive", destDbName, true);
                ExecuteSqlCommand(saveDevice, false);

                //copy temp sensor
                string saveTempSensor = ResolveCommandsSource(@"Resources\CloneTempSensorTable.sql");
                saveTempSensor = ReplaceStrings(saveTempSensor, "M1FleetV3", _dbName, true);
                saveTempSensor = ReplaceStrings(saveTempSensor, "M1FleetV3_Archive", destDbName, true);
                ExecuteSqlCommand(saveTempSensor, false);

                //copy zone
                string saveZone = ResolveCommandsSource(@"Resources\CloneZoneTable.sql");
                saveZone = ReplaceStrings(saveZone, "M1FleetV3", _dbName, true);
                saveZone = ReplaceStrings(saveZone, "M1FleetV3_Archive", destDbName, true);
                ExecuteSqlCommand(saveZone, false);
            }
            else
            {
                log(String.Format("Database {0} not found.", destDbName));
            }

            return true;
        }

        public bool CreateArchiveReferenceTable()
        {
            // This script gets no placeholder substitution, so it runs against whatever database
            // the script text itself names.
            string sqlClone = ResolveCommandsSource(@"Resources\dbo.Archive.sql");
            return ExecuteSqlCommand(sqlClone, false);
        }

        public bool ArchiveOldData(DateTime dt, bool commitArchive)
        {
            // A maxCount of 0 means there is no cap on the number of passes.
            return ArchiveOldData(dt, commitArchive, 0);
        }

        /// <summary>
        /// Calls the ArchiveOldData stored procedure in DbName repeatedly until it returns a value
        /// under 1000, or until maxCount passes have run when maxCount is above 0. Between passes
        /// it checks whether the current archive database has reached the size limit and raises
        /// OnInitNewArchiveDbCallback to switch to a new one. The archive name is not passed to the
        /// procedure; it only drives these size checks. Returns true unless an exception is thrown.
        /// </summary>
        public bool ArchiveOldData(DateTime dt, bool commitArchive, int maxCount)
        {
            // Only the date is passed to the procedure, so the time of day in dt is dropped.
            string sqlDate = dt.ToString("yyyy-MM-dd");
            string newline = System.Environment.NewLine;

            // Stop threshold. A pass whose return value is under 1000 ends the loop.
            int count_compare = 1000;
            string isCommit = commitArchive == true ? "1" : "0";
            string strCurrentArchiveDb = GetCurrentArchiveDb();         
                                                
            SqlConnection conn = this.GetConnection();
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            #region Recompile sp command
            // Runs before the loop. sp_recompile marks the procedure so the server builds a fresh
            // plan on its next execution, and the reader is closed at once so the same connection
            // can run the main command.
            string recompilenCommand = @"
                USE " + QuoteIdentifier(_dbName) + newline +
                @"
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                EXEC sp_recompile N'ArchiveOldData'
            ";
            SqlCommand reCompilesp = GetSqlCommand(recompilenCommand, conn);
            SqlDataReader recompileread = reCompilesp.ExecuteReader();
            recompileread.Close();
            #endregion

            // The procedure's integer return value is selected as a one-row, one-column result,
            // which the loop reads as reader[0].
            string strSql = "DECLARE     @return_value int " + newline +
                "EXEC        @return_value = [dbo].[ArchiveOldData] " + newline +
                " @LastDateToSave = '" + sqlDate + "', " + newline +
                " @CommitArchive = " + isCommit + newline +
                "SELECT @return_value as return_value";

            //check dest db limit
            bool? destDbLimitExceeded = isBeyondDatabaseLimit(strCurrentArchiveDb);
            // Before the first pass, either an unknown size (null, when there is no current
            // archive name or the size lookup failed) or a size at the limit raises the callback.
            // Inside the loop, only a definite true does.
            if (!destDbLimitExceeded.HasValue || (destDbLimitExceeded.HasValue && destDbLimitExceeded.Value == true))
            {
                //call delegate to execute creation of destination db 
                if(OnInitNewArchiveDbCallback != null)                
                {
                    OnInitNewArchiveDbCallback(this, null);
                    strCurrentArchiveDb = GetCurrentArchiveDb();
                }
            }                       
     
            SqlCommand command = GetSqlCommand(strSql, conn);
            if (_commandTimeout.HasValue)
            {
                command.CommandTimeout = _commandTimeout.Value;
            }
            else
            {
                // 14400 seconds is four hours per pass. It applies only when CommandTimeout is
                // null.
                command.CommandTimeout = 14400;      // default 4 hours
            }

            int iRet = 0;
            int counter = 0;
            bool doDeleteNext = true;

            log("Archiving about to start.");
            do
            {
                // Each pass re-executes the same command text on the same open connection.
                SqlDataReader reader = command.ExecuteReader();
                using (reader)
                {
                    while (reader.Read())
                    {
                        int parsedInt = 0;
                        // A non-numeric or NULL return value counts as 0. That is under the
                        // threshold, so the loop stops.
                        if (int.TryParse(reader[0].ToString(), out parsedInt))
                        {
                            iRet = parsedInt;
                        }
                        else
                        {
                            iRet = 0;
                        }

                        // With commitArchive false, the procedure still runs with @CommitArchive =
                        // 0, and looping still follows its return value. This message is logged on
                        // every pass.
                        if (!commitArchive)
                        {
                            log("Not archiving. Please set --confirmdelete flag to confirm.");
                        }
                        
                        if (iRet < count_compare)
                        {
                            doDeleteNext = false;
                        }

                        counter++;
                        log("Progress: " + counter + " / " + maxCount);
                        // For example, with maxCount 3 the passes count 1, 2, 3, and the third
                        // sets the stop flag even if the return value is still 1000 or more.
                        if (maxCount > 0 && counter >= maxCount)
                        {
                            doDeleteNext = false;
                        }

                        //check dest db limit
                        destDbLimitExceeded = isBeyondDatabaseLimit(strCurrentArchiveDb);
                        // Only leaves the row loop early. The switch to a new archive database
                        // happens in the check after the reader closes.
                        if (destDbLimitExceeded.HasValue && destDbLimitExceeded.Value == true)
                        {
                            break;
                        }
                    }

                    reader.Close();
                }

                //check dest db limit
                destDbLimitExceeded = isBeyondDatabaseLimit(strCurrentArchiveDb);
                // A database at the limit gets the callback before the next pass, and the name is
                // re-read so later checks measure the new archive. Without subscribers, passes
                // continue into the same database.
                if (destDbLimitExceeded.HasValue && destDbLimitExceeded.Value == true)
                {
                    if (OnInitNewArchiveDbCallback != null)
                    {
                        OnInitNewArchiveDbCallback(this, null);
                        strCurrentArchiveDb = GetCurrentArchiveDb();
                    }
                }
            } while (doDeleteNext);
            log("Archiving stopped");
            conn.Close();

            return true;
        }

        
        /// <summary>
        /// A maxCount of 0 means there is no cap on the number of passes.
        /// </summary>
        public bool RemoveOldData(DateTime dt, bool commitDelete)
        {
            return RemoveOldData(dt, commitDelete, 0);
        }

        public bool RemoveOldData(DateTime dt, bool commitDelete, int maxCount)
        {   
            string sqlDate = dt.ToString("yyyy-MM-dd");
            string newline = System.Environment.NewLine;  

            int count_compare = 1000;
            string isCommit = commitDelete == true ? "1" : "0";
                      
            SqlConnection conn = this.GetConnection();
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }

            #region Recompile sp command
            // Forces a fresh plan for RemoveOldData in DbName before the passes start. The reader
            // is closed so the connection is free for the main command.
            string recompilenCommand = @"
                USE " + QuoteIdentifier(_dbName) + newline + "" +
               @"
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                EXEC sp_recompile N'RemoveOldData'
            ";
            SqlCommand reCompilesp = GetSqlCommand(recompilenCommand, conn);
            SqlDataReader recompileread = reCompilesp.ExecuteReader();
            recompileread.Close();
            #endregion

            // Only the date part of dt reaches the procedure, as a quoted yyyy-MM-dd literal.
            string strSql = "DECLARE     @return_value int " + newline +
                "EXEC        @return_value = [dbo].[RemoveOldData] " + newline +
                " @LastDateToSave = '" + sqlDate + "', " + newline +
                " @CommitDelete = " + isCommit + newline +
                "SELECT @return_value as return_value";
            
            SqlCommand command = GetSqlCommand(strSql, conn);
            if (_commandTimeout.HasValue)
            {
                command.CommandTimeout = _commandTimeout.Value;
            }
            else
            {
                command.CommandTimeout = 3600;      // default 3600 seconds
            }

            int iLastCount = 0;
            int counter = 0;
            bool doDeleteNext = true;
            do
            {
                SqlDataReader reader = command.ExecuteReader();
                using (reader)
                {
                    while (reader.Read())
                    {
                        int parsedInt = 0;
                        if (int.TryParse(reader[0].ToString(), out parsedInt))
                        {
                            iLastCount = parsedInt;
                        }
                        else
                        {
                            iLastCount = 0;
                        }

                        // A return value under 1000, including an unparsable one read as 0, ends
                        // the loop after this pass.
                        if (iLastCount < count_compare)
                        {
                            doDeleteNext = false;
                        }
                        counter++;
                        log("Progress: " + counter);

                        if (maxCount > 0 && counter >= maxCount)
                        {
                            doDeleteNext = false;
                        }
                    }

                    reader.Close();
                }
            } while (doDeleteNext);

            conn.Close();
     
            return true;
        }

        /**
         * Creates important indexes for clone database
         */ 
        public bool CreateIndexes()
        {
            // The 3600 stored here stays on the instance and becomes the timeout for every later
            // command it creates.
            if (!_commandTimeout.HasValue)
            {
                _commandTimeout = 3600;
            }

            // Runs the index script against DbName, replacing the script's whole-word M1FleetV3
            // placeholder. The result of ExecuteSqlCommand is ignored, so the method returns true
            // even if a batch failed.
            string sqlIndex = ResolveCommandsSource(@"Resources\create_important_indexes.sql");
            sqlIndex = ReplaceStrings(sqlIndex, "M1FleetV3", _dbName, true);
            ExecuteSqlCommand(sqlIndex, false);

            return true;
        }

        /**
         * Adds sql user fleet_gateway to specified dn
         */ 
        public bool AddSqlUserToDb(string destDbName, string username)
        {
            // The database placeholder is replaced first, then the whole-word login placeholder
            // fleet_gateway becomes username. The combined batches run unlogged to the callback.
            string sqlUser = ResolveCommandsSource(@"Resources\fleetgateway.User.sql");
            sqlUser = ReplaceStrings(sqlUser, "M1FleetV3", destDbName, true);
            sqlUser = ReplaceStrings(sqlUser, "fleet_gateway", username, true);
            ExecuteSqlCommand(sqlUser, false);

            return true;
        }

        public bool DefragmentDatabase()
        {
            // Defaults to a full REBUILD of every index.
            return DefragmentDatabase(true);
        }

        /// <summary>
        /// Builds one ALTER INDEX ALL statement per base table of DbName and runs them all on a
        /// single connection. true means REBUILD; false means the lighter REORGANIZE. Returns false
        /// if any statement failed, though the remaining statements still run.
        /// </summary>
        public bool DefragmentDatabase(bool isRebuild)
        {
            bool bRet = true;
            List<string> arrTables = GetTablesFromDatabase();

            List<string> sqls = new List<string>();
            // Must stay first. Every statement runs on the same connection, so this USE sets the
            // database for each ALTER INDEX after it. For example, tables A and B give: USE
            // [M1FleetV3], ALTER INDEX ALL ON [A] REBUILD, ALTER INDEX ALL ON [B] REBUILD.
            sqls.Add(String.Format("USE [{0}]", _dbName));
            string rebuildOrReorganize = isRebuild ? "REBUILD": "REORGANIZE";

            string strSql;
            foreach (string strTable in arrTables)
            {
                strSql = String.Format("ALTER INDEX ALL ON [{0}] {1}", strTable, rebuildOrReorganize);
                sqls.Add(strSql);
            }

            // The 3600 stored here is kept on the instance after this call.
            if (!_commandTimeout.HasValue)
            {
                _commandTimeout = 3600;      // default 3600 seconds
            }            

            {
                SqlConnection sqlConn = this.GetConnection();
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                // Uses the logging overload, so each ALTER statement is also sent to the log
                // callback.
                bRet = ExecuteSqlCommands(sqls.ToArray(), sqlConn);

                sqlConn.Close();
                return bRet;
            }            
        }

        /// <summary>
        /// Installs ArchiveOldData in DbName, replacing any existing copy. M1FleetV3 becomes DbName
        /// first, then M1FleetV3_Archive becomes destDbName; the whole-word rule keeps the first
        /// replacement from touching the longer name. The returned value reports whether every
        /// batch succeeded.
        /// </summary>
        public bool CreateArchiveDataSP(string destDbName)
        {
            //create SP 
            string spName = "ArchiveOldData";
            string sqlFilePath = "Resources\\ArchiveOldData.sql";

            DropStoredProcedureIfExists(spName);

            string sqlArchive = ResolveCommandsSource(sqlFilePath);           
            sqlArchive = ReplaceStrings(sqlArchive, "M1FleetV3", _dbName, true);
            sqlArchive = ReplaceStrings(sqlArchive, "M1FleetV3_Archive", destDbName, true);
            return ExecuteSqlCommand(sqlArchive, false);
        }


        /// <summary>
        /// Installs NormalizeArchive pointing at two archives. M1FleetV3_NewArchive becomes
        /// sourceDbName and M1FleetV3_OldArchive becomes destDbName. The old copy is dropped from
        /// sourceDbName, the database NormalizeArchiveDbs switches to before recompiling and
        /// calling the procedure.
        /// </summary>
        public bool CreateNormalizeArchiveSP(string sourceDbName, string destDbName)
        {
            //create SP 
            string spName = "NormalizeArchive";
            string sqlFilePath = "Resources\\NormalizeArchive.sql";

            DropStoredProcedureIfExists(spName, sourceDbName);

            string sqlArchive = ResolveCommandsSource(sqlFilePath);
            sqlArchive = ReplaceStrings(sqlArchive, "M1FleetV3_NewArchive", sourceDbName, true);
            sqlArchive = ReplaceStrings(sqlArchive, "M1FleetV3_OldArchive", destDbName, true);
            return ExecuteSqlCommand(sqlArchive, false);
        }

        /// <summary>
        /// Installs RemoveOldData in DbName, dropping any existing copy first, with the script's
        /// M1FleetV3 placeholder set to DbName.
        /// </summary>
        public bool CreateRemoveOldDataSP()
        {
            //create SP 
            string spName = "RemoveOldData";
            string sqlFilePath = "Resources\\RemoveOldData.sql";

            DropStoredProcedureIfExists(spName);

            string sqlArchive = ResolveCommandsSource(sqlFilePath);
            sqlArchive = ReplaceStrings(sqlArchive, "M1FleetV3", _dbName, true);
            return ExecuteSqlCommand(sqlArchive, false);
        }

        //removes report with advanced date time
        public bool RemoveAdvanceReports()
        {          
            // The script's M1FleetV3 placeholder is set to DbName. The result reports whether
            // every batch succeeded.
            string sqlRemoveBadData = "Resources\\delete_future_reports.sql";
            string result = ResolveCommandsSource(sqlRemoveBadData);        
            result = ReplaceStrings(result, "M1FleetV3", _dbName, true);            
            return ExecuteSqlCommand(result, false);           
        }

        /// <summary>
        /// Empties the Syslogs and Session tables of DbName and returns false if any statement
        /// failed.
        /// </summary>
        public bool TruncateTempTables()
        {
            string query;
            string[] tables = new string[] { "Syslogs", "Session" };

            // All the lines form one batch without GO, so the USE applies to both TRUNCATE
            // statements on the same connection. Example: "USE [M1FleetV3]", "TRUNCATE TABLE
            // Syslogs", "TRUNCATE TABLE Session", one per line.
            query = String.Format("USE {0}", QuoteIdentifier(this._dbName)) + Environment.NewLine;
            foreach (string s in tables)
            {
                query = query + String.Format("TRUNCATE TABLE {0}", s) + Environment.NewLine;
            }
          
            return ExecuteSqlCommand(query);
        }

        /// <summary>
        /// General form of the procedure installers. It drops spName from DbName, then runs sqlFile
        /// with the M1FleetV3 placeholder replaced. Unlike those installers, it sends each batch to
        /// the log callback.
        /// </summary>
        public bool CreateStoredProcedure(string spName, string sqlFile)
        {
            DropStoredProcedureIfExists(spName);

            string strSql = ResolveCommandsSource(sqlFile);
            strSql = ReplaceStrings(strSql, "M1FleetV3", _dbName, true);

            return ExecuteSqlCommand(strSql);
        }

        /// <summary>
        /// Drops the procedure from DbName.
        /// </summary>
        public bool DropStoredProcedureIfExists(string spName)
        {
            return DropStoredProcedureIfExists(spName, _dbName);
        }

        /// <summary>
        /// Drops dbo.spName from dbName if a procedure with that name exists there. Returns false
        /// if either batch failed.
        /// </summary>
        public bool DropStoredProcedureIfExists(string spName, string dbName)
        {
            // The GO line makes ExecuteSqlCommand split this into two batches on one connection.
            // The USE batch runs first and its database stays selected for the IF EXISTS batch.
            // OBJECTPROPERTY limits the drop to procedures, so a table of the same name is left
            // alone.
            string script = @"USE {0}" + Environment.NewLine +
                "GO" + Environment.NewLine +
                "IF EXISTS ( SELECT * " + Environment.NewLine +
                "FROM   sysobjects " + Environment.NewLine +
                "WHERE  id = object_id(N'[dbo].[{1}]') " + Environment.NewLine +
                "and OBJECTPROPERTY(id, N'IsProcedure') = 1 )" + Environment.NewLine +
                "BEGIN" + Environment.NewLine +
                "DROP PROCEDURE [dbo].[{1}]" + Environment.NewLine +
                "END";

            // {0} receives the bracketed database name. Both {1} spots receive spName as given,
            // without QuoteIdentifier.
            script = String.Format(script, QuoteIdentifier(dbName), spName);

            return ExecuteSqlCommand(script, false);
        }

        /// <summary>
        /// Counts databases with exactly this name in sys.databases and returns true when the count
        /// is above zero. The comparison follows the server's collation.
        /// </summary>
        public bool IsDbExisting(string dbName)
        {
            SqlConnection conn = this.GetConnection();
            string strSQL = "SELECT COUNT(*) FROM sys.databases where name = " + QuoteString(dbName);

            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }

            SqlCommand cmd = GetSqlCommand(strSQL, conn);
            SqlDataReader sosReader = cmd.ExecuteReader();

            // COUNT(*) always yields one row, so the loop body runs once. It returns true on that
            // row or falls through to false.
            while (sosReader.Read())
            {
                if (Int32.Parse(sosReader[0].ToString()) > 0)
                {
                    return true;
                }
            }
            sosReader.Close();
            return false;
        }

        public List<string> GetTablesFromDatabase()
        {
            var tables = new List<string>();
          
            SqlConnection conn = this.GetConnection();

            // The three-part INFORMATION_SCHEMA name reads DbName's tables whatever database the
            // connection is using. BASE TABLE leaves views out.
            string strSQL = "SELECT TABLE_NAME FROM " + QuoteIdentifier(this._dbName) + ".INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'";

            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }

            SqlCommand cmd = GetSqlCommand(strSQL, conn);
            SqlDataReader sosReader = cmd.ExecuteReader();

            while (sosReader.Read())
            {
                string tableName = (string)sosReader[0].ToString();
                tables.Add(tableName);
            }
            sosReader.Close();
            return tables;
        }

        /*
         * Executes SQL Command using give source
         * Return true if executed properly, false otherwise
         */
        public bool ExecuteSqlCommand(string command)
        {
            // Logs every batch to both the logger and the log callback.
            return ExecuteSqlCommand(command, true);
        }

        /// <summary>
        /// Cuts the script into batches at lines starting with GO and runs them in order on one new
        /// connection, which is closed afterwards. Returns false if any batch threw; later batches
        /// still run.
        /// </summary>
        public bool ExecuteSqlCommand(string command, bool isLogged)
        {
            SqlConnection sqlConn = this.GetConnection();

            string[] commands = _regexSQL.Split(command);
            if (sqlConn.State == ConnectionState.Closed)
            {
                sqlConn.Open();
            }

            // The batches share this connection, so a USE in an early batch stays in effect for
            // the batches after it.
            bool bRet = ExecuteSqlCommands(commands, sqlConn, isLogged);
            sqlConn.Close();
            return bRet;
        }

        public bool ExecuteSqlCommands(string[] commands, SqlConnection sqlConn)
        {
            return ExecuteSqlCommands(commands, sqlConn, true);
        }

        /// <summary>
        /// Runs each non-empty string as a separate batch on the given open connection. It catches
        /// and logs each failure, then moves on to the next string. The returned flag is true only
        /// if none failed.
        /// </summary>
        public bool ExecuteSqlCommands(string[] commands, SqlConnection sqlConn, bool isLogged)
        {
            bool bRet = true;
            foreach (string strCommand in commands)
            {
                // Skips the empty strings Split produces, for example before a GO on a script's
                // first line.
                if (!string.IsNullOrEmpty(strCommand))
                {
                    // Strings already split by ExecuteSqlCommand yield a single piece here. Arrays
                    // built elsewhere, such as DefragmentDatabase's, may still contain GO lines
                    // and are split further.
                    string[] cmds = _regexSQL.Split(strCommand);

                    if (cmds.Length > 1)
                    {
                        // The recursive call is placed first so it still runs after an earlier
                        // failure; && would otherwise skip it. That recursion uses the logging
                        // overload regardless of isLogged.
                        bRet = ExecuteSqlCommands(cmds, sqlConn) && bRet;
                        continue;
                    }

                    SqlCommand command = GetSqlCommand(strCommand, sqlConn);
                    using (command)
                    {
                        try
                        {
                            command.CommandText = strCommand;
                            command.CommandType = CommandType.Text;

                            // Without an explicit CommandTimeout, the 3600 seconds set by
                            // GetSqlCommand stays in place.
                            if (_commandTimeout.HasValue)
                            {
                                command.CommandTimeout = this._commandTimeout.Value;
                            }

                            // When isLogged is false, the text still goes to the NLog logger, but
                            // the log callback is skipped, because log() writes to both.
                            if (isLogged)
                            {
                                log(String.Format("Executing: \r\n {0}", strCommand));
                            }
                            else
                            {
                                if (_objMainLogging != null)
                                {
                                    _objMainLogging.Info(String.Format("Executing: \r\n {0}", strCommand));
                                }
                            }
                            command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // Any exception, including the one OnInfoMessage throws, is caught
                            // here. It marks the overall result false without stopping the
                            // remaining batches.
                            log(String.Format("Error during command execution: {0}. {1}", ex.Message, ex.StackTrace));
                            bRet = false;
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Tries an embedded resource of that name first. Only if that returns null does it read
        /// the name as a file path, which throws if the file is also missing.
        /// </summary>
        public string ResolveCommandsSource(string source)
        {
            string commands = GetCommandsFromResource(source);
            if (commands == null)
            {
                commands = GetCommandsFromFile(source);
            }

            return commands;
        }

        /// <summary>
        /// Reads a whole script file after trimming surrounding spaces from the path. Any failure
        /// is rethrown as a plain Exception carrying only the original message.
        /// </summary>
        public string GetCommandsFromFile(string file)
        {
            string commands = null;

            try
            {
                file = file.Trim();
                using (StreamReader reader = File.OpenText(file))
                {
                    // Read each stream from the below command  
                    commands = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return commands;
        }

        /// <summary>
        /// Looks for an embedded resource and returns its full text, or null when it cannot be
        /// read, after printing the reason to the console.
        /// </summary>
        private static string GetCommandsFromResource(string name)
        {
            string strRes = string.Empty;
            try
            {
                // Names starting with Resources, in any letter case, have their backslashes turned
                // into dots to match manifest resource names. For example,
                // Resources\dbo.Account.sql becomes Resources.dbo.Account.sql.
                if (name.ToUpper().StartsWith("RESOURCES"))
                {
                    name = name.Replace("\\", ".");
                }

                // executing assembly 
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                // Resource names are prefixed with the assembly's simple name, giving <assembly
                // name>.Resources.dbo.Account.sql.
                strRes = currentAssembly.GetName().Name + "." + name;

                //the path inside the assembly
                Stream s = currentAssembly.GetManifestResourceStream(currentAssembly.GetName().Name + "." + name);

                // Read each stream from the below command
                StreamReader reader = new StreamReader(s);
                string commands = reader.ReadToEnd();

                return commands;
            }
            catch (Exception ex)
            {
                // A missing resource makes GetManifestResourceStream return null. The StreamReader
                // constructor then throws, and this handler turns that into a null result so
                // ResolveCommandsSource falls back to the file path.
                Console.WriteLine("Not found on resource file: " + ex.Message + ". " + strRes);
            }

            return null;
        }

        /// <summary>
        /// pattern is used as a regular expression, not as literal text, and matching ignores case.
        /// With matchWord, \b on both sides stops partial matches. For example, replacing M1FleetV3
        /// with Arc1 in "USE M1FleetV3; M1FleetV3_Archive" gives "USE Arc1; M1FleetV3_Archive".
        /// </summary>
        public string ReplaceStrings(string haystack, string pattern, string replacement, bool matchWord)
        {
            string textToFind = matchWord ? String.Format("\\b{0}\\b", pattern) : pattern;
            return Regex.Replace(haystack, textToFind, replacement, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Applies the same replacement to each string, returning a new array in the same order.
        /// </summary>
        public string[] ReplaceStrings(string[] haystack, string pattern, string replacement, bool matchWord)
        {
            string textToFind = matchWord ? String.Format("\\b{0}\\b", pattern) : pattern;
            return haystack.Select(s =>
                {
                    return Regex.Replace(s, textToFind, replacement, RegexOptions.IgnoreCase);
                }
            ).ToArray();
        }

        #region Static functions
        /// <summary>
        /// Builds a Windows-authentication connection, which sends no user name or password. The
        /// connection is returned unopened.
        /// </summary>
        public static SqlConnection GetConnection(string sqlServerName, string initialCatalog, int connectionTimeout)
        {
            SqlConnectionStringBuilder objCM = new SqlConnectionStringBuilder
            {
                DataSource = sqlServerName,
                InitialCatalog = initialCatalog,
                ConnectTimeout = connectionTimeout,
                IntegratedSecurity = true
            };

            return new SqlConnection(objCM.ConnectionString);
        }

        /// <summary>
        /// Builds a SQL-authentication connection from the given user name and password. The
        /// connection is returned unopened.
        /// </summary>
        public static SqlConnection GetConnection(string password, string sqlServerName, string username,
            string initialCatalog, int connectionTimeout)
        {
            SqlConnectionStringBuilder objCM = new SqlConnectionStringBuilder
            {
                DataSource = sqlServerName,
                UserID = username,
                InitialCatalog = initialCatalog,
                Password = password,
                ConnectTimeout = connectionTimeout,
                IntegratedSecurity = false
            };

            return new SqlConnection(objCM.ConnectionString);
        }
        #endregion 

        /**
         * Returns a list that has all the db names
         */
        public List<string> GetDatabaseList()
        {
            var tables = new List<string>();

            SqlConnection conn = this.GetConnection();

            // Reads from the master catalog, whatever catalog the connection starts in. Names come
            // back in the server's order.
            string strSQL = "SELECT name FROM master.dbo.sysdatabases";

            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }

            SqlCommand cmd = GetSqlCommand(strSQL, conn);
            SqlDataReader sosReader = cmd.ExecuteReader();

            while (sosReader.Read())
            {
                string tableName = (string)sosReader[0].ToString();
                tables.Add(tableName);
            }
            sosReader.Close();
            return tables;
        }

        /// <summary>
        /// Same check as IsDbExisting, but through Query, which closes its connection. A count that
        /// cannot be parsed returns false.
        /// </summary>
        public bool HasDatabase(string dbname)
        {
            string strSQL = "SELECT COUNT(*) FROM sys.databases where name = " + QuoteString(dbname);
            DataTable dt = Query(strSQL);

            foreach (DataRow row in dt.Rows)
            {
                try
                {
                    if (Int32.Parse(row[0].ToString()) > 0)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }

        /**
         * Executes query and returns record datatable
         */
        public DataTable Query(string command)
        {
            // Opens a new connection, loads every row of the first result set into a DataTable,
            // and closes the connection. The caller gets a disconnected table and may dispose it.
            SqlConnection conn = this.GetConnection();

            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }

            SqlCommand cmd = GetSqlCommand(command, conn);
            SqlDataReader sosReader = cmd.ExecuteReader();

            DataTable objTable = new DataTable();
            objTable.Load(sosReader);
            sosReader.Close();
            conn.Close();

            return objTable;
        }

        /**
         * Returns databases with specified user
         */
        public List<string> GetDatabaseListWithUser(string user)
        {
            // Checks every database on the server except the IGNORED_DATABASES entries.
            var dblist = GetDatabaseList();
            return GetDatabaseListWithUser(dblist, user);
        }

        /**
         * Returns databases with specified user amont the provided databases
         */
        public List<string> GetDatabaseListWithUser(List<string> dblist, string user)
        {
            SqlConnection conn = this.GetConnection();
            // One reused connection. Each query's USE switches that connection to the next
            // database before counting principals named user. For example, [Arc1] and
            // 'fleet_gateway' give: USE [Arc1] SELECT COUNT(*) FROM sys.database_principals WHERE
            // name = 'fleet_gateway'.
            string strSQL = " USE {0} SELECT COUNT(*) FROM sys.database_principals " +
				" WHERE name = {1} ";

            var listfleetgateway = new List<string> ();

            #region open connection
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            #endregion

            foreach (var strDB in dblist)
            {
                // The match is exact and case-sensitive against the four names in
                // IGNORED_DATABASES.
                if (IGNORED_DATABASES.Contains(strDB) == true)     // skip ignore db
                    continue;

                string strNewSql = String.Format(strSQL, QuoteIdentifier(strDB), QuoteString(user));

                SqlCommand cmd = GetSqlCommand(strNewSql, conn);
                SqlDataReader sosReader = cmd.ExecuteReader();

                while (sosReader.Read())
                {
                    string strCount = (string)sosReader[0].ToString();

                    int count = 0;
                    // A database is kept when at least one principal has that name.
                    if (Int32.TryParse(strCount, out count) && count >= 1)
                    {
                        listfleetgateway.Add(strDB);
                    }                   
                }
                sosReader.Close();
            }
          
            return listfleetgateway;
        }

        //returns db size in mb
        public int GetDbSize(string dbName)
        {
            // Includes index space in the total.
            return GetDbSize(dbName, true);
        }
        /// <summary>
        /// Returns DbName-independent size, in whole megabytes, of the named database from
        /// sp_spaceused: data, plus index_size when asked. Returns 0 if the procedure does not
        /// return exactly two result sets.
        /// </summary>
        public int GetDbSize(string dbName, bool includeIndexSize)
        {
            int iDbSize = 0;

            // Without arguments, sp_spaceused reports on the current database. Its first result
            // set holds the database name and size; the second holds reserved, data, index_size
            // and unused.
            string strSQL = String.Format("USE {0} EXEC sp_spaceused", QuoteIdentifier(dbName));
            // This overload opens a separate connection. Disposing cmd.Connection closes it when
            // the block ends.
            using (SqlCommand cmd = GetSqlCommand(strSQL))
            using (cmd.Connection)
            {
                DataSet ds = new DataSet();
                var sda = new SqlDataAdapter(cmd);
                sda.Fill(ds);
                if (ds.Tables.Count == 2)
                {
                    DataTable dt = ds.Tables[1];
                    // For example, data "5120 KB" gives 5, and index_size "2048 KB" adds 2, for a
                    // total of 7.
                    string strDataSize = dt.Rows[0]["data"].ToString();
                    iDbSize = sqlSizeToMB(strDataSize);

                    if (includeIndexSize)
                    {
                        string strIndexSize = dt.Rows[0]["index_size"].ToString();
                        iDbSize += sqlSizeToMB(strIndexSize);
                    }
                }
            }

            return iDbSize;
        }

        /// <summary>
        /// Converts an sp_spaceused value such as "123 KB" into whole megabytes. The text must be a
        /// number, one space, and a unit. Anything else returns 0, and an unknown unit returns the
        /// number unchanged.
        /// </summary>
        public int sqlSizeToMB(string strSize)
        {
            int sizeInMb = 0;
            var sizes = strSize.Split(new char[] { ' ' });
            if (sizes.Length == 2)
            {
                int iSize = 0;
                if (int.TryParse(sizes[0], out iSize))
                {
                    sizeInMb = iSize;
                    var unit = sizes[1].ToString().ToUpper().Trim();

                    if (unit == "MB")
                    {
                        return sizeInMb;
                    }
                    else if (unit == "KB")
                    {
                        // Integer division rounds down, so "123 KB" gives 0 and "2047 KB" gives 1.
                        return sizeInMb / 1024;
                    }
                    else if (unit == "GB")
                    {
						// "2 GB" gives 2048.
						return sizeInMb * 1024;
                    }
                }
            }
            return sizeInMb;
        }

        /// <summary>
        /// Returns the server's edition text, or UNKNOWN if the query returns no rows. The edition
        /// is taken from the last row read.
        /// </summary>
        public string GetDbEdition()
        {
            string retVal = "UNKNOWN";
            string strSQL = "select serverproperty('Edition')";
            DataTable dt = Query(strSQL);

            foreach (DataRow row in dt.Rows)
            {
                retVal = row[0].ToString();
            }

            return retVal;
        }

        /// <summary>
        /// Returns true only when the database is at or above ArchiveDatabaseSizeLimit and the
        /// edition text contains Express. The check is case-sensitive, so on any other edition the
        /// result is false. Returns null for an empty name or any failure while measuring.
        /// </summary>
        public bool? isBeyondDatabaseLimit(string dbName)
        {
            if (String.IsNullOrEmpty(dbName))
            {
                return null;
            }

            try
            {
                Int32 iDbSize = GetDbSize(dbName);
                string edition = GetDbEdition();

                // For example, with a limit of 8000, an 8000 MB Express database gives true, while
                // 7999 MB gives false.
                if (Convert.ToDouble(iDbSize) >= _archiveDatabaseSizeLimit && edition.Contains("Express"))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                log("Error at isBeyondDatabaseLimit: " + ex.Message + " " + ex.StackTrace);
            }

            // Reached only after the catch has logged an error. Null tells ArchiveOldData that the
            // size is unknown.
            return null;
        }

        /*
         * Returns archive database name that is set as current
         */ 
        public string GetCurrentArchiveDb()
        {
            // Returns the DBName of the newest row, by DateTimeCreated, that has IsCurrent = 1 in
            // the Archive table of M1FleetV3. Returns null when there is no such row or the query
            // fails.
            try
            {
                string strSQL = "USE M1FleetV3 SELECT DBName FROM Archive Where IsCurrent = 1 ORDER BY DateTimeCreated DESC";
                using (DataTable dt = Query(strSQL))
                {
                    if (dt.Rows.Count > 0)
                    {
                        return dt.Rows[0]["DBName"].ToString();
                    }
                }
            }
            catch (SqlException ex)
            {
                // SQL Server error 208 means an object name could not be resolved, here the
                // missing Archive table. It is logged as there being no archive yet rather than as
                // an error.
                if (ex.Number == 208)
                {
                    //InvalidObjectName
                    log("No archive database detected");
                }
                else
                {
                    log("Error at GetCurrentArchiveDb: " + ex.Message + " " + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                log("Error at GetCurrentArchiveDb: " + ex.Message + " " + ex.StackTrace);
            }

            return null;
        }

        public List<string> GetExistingDbs()
        {
            var arrDbs = new List<string>();

            try
            {
                // Distinct archive names recorded in M1FleetV3's Archive table. Any error is
                // logged and gives an empty list.
                string strSQL = "USE M1FleetV3 SELECT DISTINCT DBName FROM Archive";
                using (DataTable dt = Query(strSQL))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        arrDbs.Add(dr["DBName"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                log("Error at GetExistingDbs: " + ex.Message + " " + ex.StackTrace);
            }

            return arrDbs;
        }


        /// <summary>
        /// Returns DateTime_Actual of the oldest row (isOldest true) or the newest row (isOldest
        /// false) in db.table, counting only rows after IGNORED_OLD_REPORT_DATETIME. Returns null
        /// if the table is empty or does not exist.
        /// </summary>
        public DateTime? GetReportDate(string db, string table, bool isOldest)
        {
            string strSql = @"USE {0}
                                     SELECT TOP 1 * FROM {1}
                                     WHERE DateTime_Actual > '{2}'
                                     ORDER BY DateTime_Actual {3}";

            // Ascending order puts the oldest row first, descending the newest, and TOP 1 keeps
            // that row alone.
            string desc = isOldest == true ? "ASC" : "DESC";
            string strFinalSql = String.Format(strSql,
                            QuoteIdentifier(db),
                            QuoteIdentifier(table),
                            IGNORED_OLD_REPORT_DATETIME.ToString("yyyy-MM-dd HH:mm:ss"),
                            desc
                        );

            DateTime? reportDate = null;
                     
            try
            {
                using (DataTable results = Query(strFinalSql))
                {
                    foreach (DataRow dr in results.Rows)
                    {
                        DateTime dt;
                        // A value that does not parse leaves the result null.
                        if (DateTime.TryParse(dr["DateTime_Actual"].ToString(), out dt))
                        {
                            reportDate = dt;
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                string strErr = "Error at GetReportDate: " + ex.Message + " " + ex.StackTrace;
                // A missing table (error 208) yields null. The message goes to the console and the
                // logger but not to the log callback. Any other SQL error is logged and rethrown.
                if (ex.Number == 208)
                {
                    reportDate = null;
                    Console.WriteLine(strErr);
                    if (_objMainLogging != null)
                    {
                        _objMainLogging.Info(strErr);
                    }
                }
                else
                {
                    log(strErr);
                    throw ex;
                }
            }

            return reportDate;
        }

        //count only records that are less than the specified date
        public int GetReportTotalCount(string dbName, string tableName, DateTime lastDate)
        {
            // Counts rows of dbName.tableName strictly before lastDate, compared to the second.
            // Returns 0 when the count cannot be read.
            int retCount = 0;
            string strSql = "USE {0} SELECT COUNT(ID) AS Count FROM {1} WHERE DateTime_Actual < '{2}'";
            string strFinalSql = String.Format(strSql, QuoteIdentifier(dbName), QuoteIdentifier(tableName), lastDate.ToString("yyyy-MM-dd HH:mm:ss"));

            using(DataTable results = Query(strFinalSql))
            {
                if (results.Rows.Count > 0)
                {
                    string strCount = results.Rows[0]["Count"].ToString();

                    int nCount = 0;
                    if (int.TryParse(strCount, out nCount))
                    {
                        retCount = nCount;
                    }
                }
            }          
 
            return retCount;
        }

        /// <summary>
        /// Writes the message to the NLog logger at Info level and to the static log callback, each
        /// only if it is set.
        /// </summary>
        private void log(string s)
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
        /// Static, so every DbUtilities instance logs to the same subscribers.
        /// </summary>
        private static event Program.LogCallback _onLogCallback;

        /// <summary>
        /// The getter returns the combined delegate of all subscribers, or null.
        /// </summary>
        public static Program.LogCallback OnLogCallback
        {
            get
            {
                return _onLogCallback;
            }
            // Assigning a non-null delegate adds it to the existing ones instead of replacing
            // them, so two assignments make both run. Assigning null clears them all.
            set
            {
                if (value == null)
                {
                    _onLogCallback = null;
                }
                else
                {
                    _onLogCallback += value;
                }
            }
        }

        public static void ClearLogCallback()
        {
            _onLogCallback = null;
        }

        /// <summary>
        /// Skipped by GetDatabaseListWithUser when looking for databases that contain a given user.
        /// </summary>
        private static string[] IGNORED_DATABASES = new string[] { "master", "model", "msdb", "M1FleetV3" };
        /// <summary>
        /// Cutoff for GetReportDate: rows at or before this moment are ignored when finding the
        /// oldest or newest report.
        /// </summary>
        private static DateTime IGNORED_OLD_REPORT_DATETIME = new DateTime(2000, 1, 1);

        /**
         * Gets the date and time of archive db's newest and oldest report date record. 
         * And call normalize on them
         */
        public bool NormalizeArchiveDbs()
        {
            // Orders the archive databases by their latest NewestReportDate, newest first, and
            // normalizes each adjacent pair. Databases with no non-null NewestReportDate are left
            // out. A failed listing query leaves the list empty, and the method returns true
            // without doing anything. Results of the pair calls are not checked.
            try
            {
                string olderDb = null;
                string currentDb = null;

                //get existing dbs
                var arrDbs = new List<string>();
                try
                {
                    // GROUP BY already gives one row per DBName, and MaxNewestReportDate orders
                    // the groups from the most recent archive to the oldest.
                    string strSQL = "USE M1FleetV3 SELECT DISTINCT DBName, Max(NewestReportDate) as MaxNewestReportDate " +
                    "FROM Archive " +
                    "Where NewestReportDate IS NOT NULL " +
                    "GROUP BY DBName " +
                    "ORDER BY MaxNewestReportDate DESC";

                    using (DataTable dt = Query(strSQL))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            arrDbs.Add(dr["DBName"].ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    log("Error at GetExistingDbs: " + ex.Message + " " + ex.StackTrace);
                }
                
                foreach (string db in arrDbs)
                {
                    //first item? keep it as the newer db
                    if (String.IsNullOrEmpty(currentDb))
                    {
                        currentDb = db;
                        continue;
                    }

                    //normalize each db against the next older one
                    //ex. db1 - newest, db2 , db3 - oldest
                    //proceed in normalizing db1 and db2, then db2 and db3
                    olderDb = db;
                    // Each database is paired with the next older one and then becomes the newer
                    // side of the next pair. For example, with db1, db2 and db3, the pairs are
                    // db1/db2, then db2/db3.
                    NormalizeArchiveDbs(currentDb, olderDb);

                    //select the next db set
                    currentDb = olderDb;
                }
                
            }
            catch (Exception ex)
            {
                log("Error at NormalizeArchiveDbs1: " + ex.Message + " " + ex.StackTrace);
                return false;
            }

            return true;
        }

        /**
         * Gets the date and time of an db's newest and oldest report date record. 
         * Scans then from oldest records. the the findings are found on newest db, 
         * put items to old db. after scanning this, new db became old
         */
        public bool NormalizeArchiveDbs(string archiveDbNewer, string archiveDbOlder)
        {
            // Uses the newest LocationReport date in the older archive as a cutoff. It then runs
            // NormalizeArchive in the newer archive for up to ceil(count / 10000) passes, where
            // count is the number of newer-archive rows before that cutoff. Returns false for an
            // empty name or an older archive with no reports, and true when there is nothing to do
            // or the passes finish.
            if (String.IsNullOrEmpty(archiveDbNewer) || String.IsNullOrEmpty(archiveDbOlder))
            {
                log("Warning. Can't proceed, db name is empty.");
                return false;
            }
            
            string actualReportTable = "LocationReport";
            // Used only to work out the pass cap. The per-pass stop threshold is compareCount,
            // 1000.
            int count_compare = 10000;

            // false means newest. The older archive's most recent report date becomes
            // @LastDateToSave, with its time of day kept.
            var actualDateRecord = GetReportDate(archiveDbOlder, actualReportTable, false);
            if (!actualDateRecord.HasValue)
            {
                //reports has no value
                return false;
            }

            log("Checking archive database: " + archiveDbNewer);
            // Installed before counting. It runs even if the count later shows that nothing needs
            // normalizing.
            CreateNormalizeArchiveSP(archiveDbNewer, archiveDbOlder);

            string sqlDate = actualDateRecord.Value.ToString("yyyy-MM-dd HH:mm:ss");
            string newline = System.Environment.NewLine;
            var compareCount = 1000;
            string isCommit = "1";

            var totalTableCount = GetReportTotalCount(archiveDbNewer, actualReportTable, actualDateRecord.Value);
            log("Total reports to normalize: " + totalTableCount);
            if (totalTableCount == 0)
            {   
                //nothing to normalize.
                return true;
            }

            // For example, 25000 rows gives 2.5, rounded up to 3 passes. Any count of 1 or more
            // gives at least 1, so the cap is always active here.
            double dIterations = ((double)totalTableCount / (double)count_compare);
            int maxCount = (int)Math.Ceiling(dIterations);
            log("Iterations: " + maxCount);
            
            SqlConnection conn = this.GetConnection();
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }

            #region Recompile sp command
            // Recompiles NormalizeArchive in the newer archive, the database
            // CreateNormalizeArchiveSP dropped it from, after switching the connection there with
            // USE.
            string recompilenCommand = @"
                USE " + QuoteIdentifier(archiveDbNewer) + newline + "" +
               @"
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                EXEC sp_recompile N'NormalizeArchive'
            ";
            SqlCommand reCompilesp = GetSqlCommand(recompilenCommand, conn);
            SqlDataReader recompileread = reCompilesp.ExecuteReader();
            recompileread.Close();
            #endregion

            // This batch runs on the connection the recompile step left in the newer archive
            // database, so it calls that database's procedure. @CommitArchive is always 1 here.
            string strSql = "DECLARE     @return_value int " + newline +
                "EXEC        @return_value = [dbo].[NormalizeArchive] " + newline +
                " @LastDateToSave = '" + sqlDate + "', " + newline +
                " @CommitArchive = " + isCommit + newline +
                "SELECT @return_value as return_value";
            
            SqlCommand command = GetSqlCommand(strSql, conn);
            if (_commandTimeout.HasValue)
            {
                command.CommandTimeout = _commandTimeout.Value;
            }
            else
            {
                command.CommandTimeout = 14400;      // default 4 hours
            }

            int lastBatchNumberInserted = 0;
            int counter = 0;
            bool doNormalizeNext = true;

            log("Normalizing...");
            do
            {
                SqlDataReader reader = command.ExecuteReader();
                using (reader)
                {
                    while (reader.Read())
                    {
                        int parsedInt = 0;
                        if (int.TryParse(reader[0].ToString(), out parsedInt))
                        {
                            lastBatchNumberInserted = parsedInt;
                        }
                        else
                        {
                            lastBatchNumberInserted = 0;
                        }
                      
                        // A pass returning under 1000, or a value that does not parse and is read
                        // as 0, ends normalizing.
                        if (lastBatchNumberInserted < compareCount)
                        {
                            doNormalizeNext = false;
                        }

                        counter++;
                        log("Progress: " + counter + " / " + maxCount);
                        // The pass cap from the row count also ends the loop, even while passes
                        // keep returning 1000 or more.
                        if (maxCount > 0 && counter >= maxCount)
                        {
                            doNormalizeNext = false;
                        }

                    }

                    reader.Close();
                }
            } while (doNormalizeNext);

            conn.Close();
            return true;
        }

        /// <summary>
        /// Runs the index script against dbName instead of DbName. If CommandTimeout is null, it
        /// stores 3600 there for the rest of the instance's life.
        /// </summary>
        public bool CreateRequiredIndexes(string dbName)
        {
            bool result = false;
         
            if (!_commandTimeout.HasValue)
            {
                _commandTimeout = 3600;
            }

            string sqlIndex = ResolveCommandsSource(@"Resources\create_important_indexes.sql");
            sqlIndex = ReplaceStrings(sqlIndex, "M1FleetV3", dbName, true);

            try
            {
                // ExecuteSqlCommands catches errors from the batches themselves. SqlExceptions
                // reach the handler below only from outside that loop, such as when opening the
                // connection.
                result = ExecuteSqlCommand(sqlIndex, false);
            }
            catch (SqlException ex)
            {
                string strErr = "Error at CreateRequiredIndexes: " + ex.Message + " " + ex.StackTrace;
                // Error 208, an object name not found, is reported and gives false. Any other
                // SqlException is rethrown.
                if (ex.Number == 208)
                {
                    Console.WriteLine(strErr);
                    if (_objMainLogging != null)
                    {
                        _objMainLogging.Info(strErr);
                    }
                    return false;
                }
                else
                {
                    throw ex;
                }
            }

            return result;
        }

        /**
         * Runs a resource (in sql format) file to database
         */
        public bool RunResourceFile(string path)
        {
            // Runs any script, from a resource or a file, against DbName and returns whether every
            // batch succeeded. A missing script or other exception is logged as an error and
            // returns false.
            try
            {
                string sql = ResolveCommandsSource(path);
                sql = ReplaceStrings(sql, "M1FleetV3", _dbName, true);
                bool ok = ExecuteSqlCommand(sql, false);
                return ok;
            }
            catch (Exception ex)
            {   
                _objMainLogging.Error(ex.Message + ": " + ex.StackTrace);  
            }

            return false;
        }
     
        /// <summary>
        /// Opens and closes a connection with the current settings. Returns true if the open
        /// succeeded, otherwise logs the error and returns false. The using block disposes the
        /// connection on both paths.
        /// </summary>
        public bool TestDatabaseConnection()
        {
            using (SqlConnection conn = this.GetConnection())
            {
                try
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }

                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    log("Connection Error: " + ex.Message);
                }
            }
            return false;
        }
    }


}
