/*
 * Serves the modem side of the gateway: it stores inbound and outbound SMS records, reports which
 * modem a device is assigned to, lists modems with their device counts, picks a lightly loaded
 * modem, and moves a device to a new modem. It also chooses which databases, live and archive,
 * cover a date range, and builds the SQL connection strings they need. Each public operation calls
 * InitializeDataAccess first and then uses shared contexts: _objLnkDataAccess for devices and
 * assignments, _objLnkCommDataAccess for modems and SMS, and _objLnkSecurity for account access.
 * On any exception they log the message and stack trace and rethrow a FaultException with code
 * "DataReadError". Modems are returned to callers as "port:IMEI:alias" strings, and a device's
 * active assignment is the RL_Modem_Device row with IsCurrent set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Data;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using System.Linq.Expressions;
using Pelvotra.M1.Security;
using NLog;
using Pelvotra.M1.Configuration;
using System.Data.SqlClient;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio: IDeviceService,
        IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark
        , IServerComponentService
        , IAPNService
        , IMsgService
        , IDeviceAnalogFuelSetup
    {
        /// <summary>
        /// Returns the contexts to search for a report window, in the order they should be read.
        /// When isAsc is true, archives are sorted oldest-first by NewestReportDate and the live
        /// context comes last. When it is false, the live context comes first and the archives
        /// follow in the order GetArhiveDbs returns them.
        /// </summary>
        private List<LINQ_SQL_CoreDataContext> GetLocationReportDataAccess(DateTime start, DateTime end, bool isAsc)
        {
            List<LINQ_SQL_CoreDataContext> tempReturn = new List<LINQ_SQL_CoreDataContext>();

            List<ArchiveDb> archivedDbs = null;

            // Must run before _objLnkDataAccess is added to the list, so the live context exists
            // by then.
            InitializeDataAccess();

            if (isAsc)
            {
                archivedDbs = TMWebComm.GetArhiveDbs().OrderBy(x => x.NewestReportDate).ToList();
            }
            else
            {
                tempReturn.Add(_objLnkDataAccess);

                archivedDbs = TMWebComm.GetArhiveDbs();
            }

            if (archivedDbs != null)
            {
                foreach (ArchiveDb db in archivedDbs)
                {
                    // An archive missing either date bound can't be matched against the window, so
                    // it is never included.
                    if (db.OldestReportDate.HasValue && db.NewestReportDate.HasValue)
                    {
                        // An archive is skipped only when the window misses it completely. It is
                        // kept if start falls inside it, end falls inside it, or the window spans
                        // it. For example, archive Jan 1–Jan 31 with window Feb 1–Feb 10 is
                        // skipped, while window Jan 20–Feb 10 keeps it because start is inside.
                        if (!(start >= db.OldestReportDate.GetValueOrDefault() && start <= db.NewestReportDate.GetValueOrDefault())
                            && !(end >= db.OldestReportDate.GetValueOrDefault() && end <= db.NewestReportDate.GetValueOrDefault())
                            && !(start <= db.OldestReportDate.GetValueOrDefault() && end >= db.NewestReportDate.GetValueOrDefault()))
                        {
                            continue;
                        }

                        // This opens a new context per archive, and an archive with an empty
                        // DBName yields null, which is still added to the list.
                        LINQ_SQL_CoreDataContext tempContext = GetLocationReportDataAccess(db);
                        tempReturn.Add(tempContext);
                    }
                }
            }

            if (isAsc)
            {
                tempReturn.Add(_objLnkDataAccess);
            }

            return tempReturn;
        }

        /// <summary>
        /// Creates a context for an archive database on the same server as the live one, using the
        /// configured credentials. Returns null when db is null or has no DBName.
        /// </summary>
        private LINQ_SQL_CoreDataContext GetLocationReportDataAccess(ArchiveDb db)
        {

            LINQ_SQL_CoreDataContext returnDb = null;

            if (db != null && !String.IsNullOrEmpty(db.DBName))
            {
                returnDb = new LINQ_SQL_CoreDataContext(getConnectionString(db.DBName));
            }

            return returnDb;
        }

        #region Methods and Procedures
        /// <summary>
        /// All three overloads end in the last one. This one targets the configured database, while
        /// the dbName overload keeps the server and credentials but switches the catalog, as
        /// archive access does.
        /// </summary>
        private string getConnectionString()
        {
            return getConnectionString(tmConnString, tmConnString.DatabaseName);
        }

        private string getConnectionString(string dbName)
        {
            return getConnectionString(tmConnString, dbName);
        }

        /// <summary>
        /// The parameter hides the field of the same name, so callers choose which settings to use.
        /// Integrated Security is set only when enabled, but the user ID and the decrypted password
        /// are set in every case.
        /// </summary>
        private string getConnectionString(TMDBConnectionSettings tmConnString, string dbName)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder esb = new System.Data.SqlClient.SqlConnectionStringBuilder();

            esb.DataSource = tmConnString.Server;
            esb.InitialCatalog = dbName;

            if (tmConnString.UseIntegratedSecurity)
            {
                esb.IntegratedSecurity = tmConnString.UseIntegratedSecurity;
            }

            esb.UserID = tmConnString.Username;
            // The stored password is decrypted with Utility.DecryptRij using the constants from
            // Pelvotra.M1.Configuration.Constants, so the configured value has to be in that
            // encrypted form.
            esb.Password = Utility.DecryptRij(tmConnString.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);

            // ConnectTimeout is in seconds, so 1800 lets the connection attempt wait up to 30
            // minutes before failing.
            esb.ConnectTimeout = 1800;

            return esb.ConnectionString;
        }

        
        #endregion

        #region Inbound SMS
        /// <summary>
        /// Inserts the given record and commits at once. It returns the same instance, which LINQ
        /// to SQL refreshes with any database-generated values on submit.
        /// </summary>
        public InboundSMS InsertInboundSMS(InboundSMS sms)
        {
            try
            {
                InitializeDataAccess();

                this._objLnkCommDataAccess.InboundSMS.InsertOnSubmit(sms);
                this._objLnkCommDataAccess.SubmitChanges();

                return sms;
            }
            catch (System.Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.InsertInboundSMS: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion

        #region Outbound SMS
        /// <summary>
        /// Queues a new outgoing message with the modem IMEI as sender, Status 0 and RetryNo 0,
        /// stamped with local server time.
        /// </summary>
        public int InsertOutboundSMS(string sSMS, string sModemIMEI, string sDestination, int nUserId)
        {
            try
            {
                InitializeDataAccess();

                OutboundSMS sms = new OutboundSMS();
                sms.User_ID = nUserId;
                sms.Sender = sModemIMEI;
                sms.MessageText = sSMS;
                sms.Destination = sDestination;
                sms.DateCreated = DateTime.Now;
                sms.Status = 0;
                sms.RetryNo = 0;

                this._objLnkCommDataAccess.OutboundSMS.InsertOnSubmit(sms);
                this._objLnkCommDataAccess.SubmitChanges();

                // Msg_ID is read after SubmitChanges, because that is when LINQ to SQL fills in a
                // database-generated key.
                return sms.Msg_ID;
            }
            catch (System.Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.InsertOutboundSMS: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion

        #region Modem Management
        /// <summary>
        /// Has three outcomes: null when the device has no current assignment, an empty string when
        /// the assigned IMEI matches no modem, and otherwise "port:IMEI:alias". Callers can tell
        /// "unassigned" and "modem missing" apart this way.
        /// </summary>
        public string GetCurrentModemAssignment(int nDeviceID, int nUserID)
        {
            try
            {
                InitializeDataAccess();

                // If several rows are marked current for the device, FirstOrDefault takes
                // whichever the database returns first.
                RL_Modem_Device rlmodemdev = this._objLnkDataAccess.RL_Modem_Devices.Where(rlmdm => rlmdm.IsCurrent == true && rlmdm.Device_ID == nDeviceID).FirstOrDefault();

                if (rlmodemdev != null)
                {
                    // The assignment and the modem live in different contexts, so this is a second
                    // query. IMEIs are compared case-insensitively by upper-casing both sides.
                    Modem modem = this._objLnkCommDataAccess.Modems.Where(md => md.IMEI.ToUpper() == rlmodemdev.IMEI.ToUpper()).FirstOrDefault();

                    if (modem != null)
                    {
                        return modem.Port.ToString() + ":" + modem.IMEI + ":" + modem.GetModemAlias();
                    }

                    return string.Empty;
                }

                return null;
            }
            catch (System.Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetCurrentModemAssignment: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns the current assignment rows for all given devices in a single query. A null
        /// array makes AddRange throw, and that error surfaces as the fault below.
        /// </summary>
        public IList<RL_Modem_Device> GetRlModemDeviceByDeviceIds(int[] deviceIds, int nUserID)
        {
            try
            {
                InitializeDataAccess();

                List<int> devids = new List<int>();
                // Copying into a List lets LINQ to SQL turn Contains into an IN clause. Rows with
                // a null Device_ID are excluded before the Value access.
                devids.AddRange(deviceIds);

                List<RL_Modem_Device> rlmodemdevColl = this._objLnkDataAccess.RL_Modem_Devices.Where(rlmdm => rlmdm.IsCurrent == true && rlmdm.Device_ID != null && devids.Contains(rlmdm.Device_ID.Value)).ToList();

                return rlmodemdevColl;
            }
            catch (System.Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetRlModemDeviceByDeviceIds: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }


        /// <summary>
        /// Returns every device currently assigned to the IMEI, whatever its Flag or Enabled state.
        /// </summary>
        public IList<Device> GetAllModemAssignedDevices(string sIMEI)
        {
            try
            {
                InitializeDataAccess();

                // ExecuteQuery passes sIMEI as a SQL parameter in place of {0}; the value is not
                // pasted into the text.
                string query = "SELECT * FROM Device WHERE [ID] IN (SELECT Device_ID from RL_Modem_Device where IsCurrent = 1 and IMEI = {0})";

                IList<Device> deviceCol = this._objLnkDataAccess.ExecuteQuery<Device>(query, sIMEI).ToList();

                return deviceCol;
            }
            catch (System.Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAllModemAssignedDevices: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Counts only devices that are currently on the modem and have Flag and Enabled each equal
        /// to 1 or NULL. Rows are loaded and counted in memory. Both modem listings call this once
        /// per modem.
        /// </summary>
        public int GetDeviceCountModem(string sIMEI)
        {
            try
            {
                InitializeDataAccess();

                string query = "SELECT * FROM Device WHERE [ID] IN (SELECT Device_ID from RL_Modem_Device where IsCurrent = 1 and IMEI = {0}) AND (([Flag] = 1 OR [Flag] IS NULL) AND ([Enabled] = 1 OR [Enabled] IS NULL))";

                IList<Device> deviceCol = this._objLnkDataAccess.ExecuteQuery<Device>(query, sIMEI).ToList();

                return deviceCol.Count();
            }
            catch (System.Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetDeviceCountModem: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns the first active modem whose average inbound load is at most 30 messages per
        /// minute. If no modem qualifies, it returns the first active modem, and if there are no
        /// active modems it returns null.
        /// </summary>
        public string GetRecommendedModemAvailable()
        {
            try
            {
                Boolean bValid = false;
                InitializeDataAccess();

                IQueryable<Modem> modemColl = this._objLnkCommDataAccess.Modems.Where(mdm => mdm.Active == true);

                DataTable dt = new DataTable();
                // The query takes TOP 200 InboundSMS rows with no ORDER BY, so the server picks
                // which rows are sampled. It counts messages per recipient per
                // year/month/day/minute bucket, then averages those counts per recipient. For
                // example, 40 messages in one minute and 20 in another average to 30, which passes
                // the limit.
                String strQry = "select Receipient, AVG(\"Items\") AS AVERAGE_ITEM " +
                                "FROM ( " +
                                "SELECT Receipient, YEAR, MONTH, day, minute, count(minute) AS \"Items\" " +
                                "FROM " +
                                "( SELECT TOP 200 Receipient, DATEPART(YEAR, DateTimeReceived) Year, " +
                                "DATEPART(MONTH, DateTimeReceived) Month, " +
                                "DATEPART(DAY, DateTimeReceived) Day, " +
                                "Datepart(MINUTE, DateTimeReceived) Minute " +
                                "FROM InboundSMS " +
                                ") temp " +
                                "group by Receipient, Year, Month, Day, Minute " +
                                ") TMP " +
                                "group by Receipient;";

                // Runs on its own SqlConnection built from the live context's connection string,
                // so it goes straight to SQL Server. The using blocks dispose the adapter, command
                // and connection.
                using (SqlConnection conn = new SqlConnection(this._objLnkDataAccess.Connection.ConnectionString))
                using (SqlCommand cmd = new SqlCommand(strQry, conn))
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    conn.Open();
                    da.Fill(dt);
                    conn.Close();
                }

                foreach (Modem m in modemColl)
                {
                    // A modem with no rows in the sample, or an IMEI that doesn't match exactly
                    // one row, is skipped here and can only be chosen by the fallback.
                    DataRow[] rows = dt.Select("Receipient = '" + m.IMEI + "'");

                    if (rows.Length == 1)
                    {
                        // SQL Server's AVG over an integer count returns an integer, so the value
                        // parses as Int32.
                        if (Int32.Parse(rows[0]["AVERAGE_ITEM"].ToString()) <= 30){
                       
                            bValid = true;
                            return m.Port.ToString() + ":" + m.IMEI + ":" + m.GetModemAlias();
                        }
                    }
                }

                // Only reached when no modem met the threshold. The modem query runs again here
                // and the first active modem in database order is returned.
                if (!bValid && modemColl.Count() > 0)
                {
                    Modem m = modemColl.FirstOrDefault();
                    return m.Port.ToString() + ":" + m.IMEI + ":" + m.GetModemAlias();
                }

                return null;
            }
            catch (System.Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetModemInboundMessagePerMinute: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Builds a "Modems" table with IMEI, port, alias, device count and active flag. Users
        /// without an account see all active modems with a non-empty IMEI that contains no "+".
        /// Users with an account see only the IMEIs linked to that account, plus the "#GPRSServer#"
        /// entry even when it isn't linked.
        /// </summary>
        public DataTable GetModems(int nUserID)
        {
            try
            {
                InitializeDataAccess();
                DataTable dtModems = new DataTable();

                TMSecurityService securityService = new TMSecurityService();

                Nullable<int> nAccountID = securityService.GetAccountID(nUserID);
                dtModems.TableName = "Modems";

                dtModems.Columns.Add(new DataColumn("IMEI", typeof(string)));
                dtModems.Columns.Add(new DataColumn("ComPort", typeof(string)));
                dtModems.Columns.Add(new DataColumn("Modem", typeof(string)));
                dtModems.Columns.Add(new DataColumn("NoDevices", typeof(string)));
                dtModems.Columns.Add(new DataColumn("Active", typeof(bool)));

                List<Modem> modemCollection = new List<Modem>();

                if (!nAccountID.HasValue)
                {
                    modemCollection = this._objLnkCommDataAccess.Modems.Where(mds => mds.Active == true && mds.IMEI.Length > 0 && !mds.IMEI.Contains("+")).ToList<Modem>();
                }
                else
                {
                    // The account's IMEIs are loaded first because they come from the security
                    // context, and one LINQ to SQL query can't join tables from two contexts.
                    List<string> modemAccess = (from rl in this._objLnkSecurity.RL_Account_Modems
                                                where rl.Account_ID == nAccountID.Value
                                                select rl.IMEI).ToList<string>();

                    modemCollection = (from mds in this._objLnkCommDataAccess.Modems
                                       where mds.Active == true && mds.IMEI.Length > 0 && ((!mds.IMEI.Contains("+") && modemAccess.Contains(mds.IMEI)) || mds.IMEI == "#GPRSServer#")
                                       select mds).ToList<Modem>();
                }

                foreach (Modem mds in modemCollection)
                {
                    DataRow rowModems = dtModems.NewRow();

                    rowModems["IMEI"] = mds.IMEI;
                    rowModems["ComPort"] = mds.Port;
                    rowModems["Modem"] = mds.GetModemAlias();
                    // Runs one count query per modem. The int result is stored in a string column.
                    rowModems["NoDevices"] = GetDeviceCountModem(mds.IMEI);
                    rowModems["Active"] = mds.Active;
                    dtModems.Rows.Add(rowModems);
                }

                // Marks all rows unchanged, so callers receive the table with no pending Added
                // state.
                dtModems.AcceptChanges();

                return dtModems;
            }
            catch (System.Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetModems: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Same as GetModems except the account branch has no "#GPRSServer#" exception. Every modem
        /// listed here must be in the account's access list and contain no "+".
        /// </summary>
        public DataTable GetAllModems(int nUserID)
        {
            try
            {
                InitializeDataAccess();
                DataTable dtModems = new DataTable();

                dtModems.TableName = "Modems";

                dtModems.Columns.Add(new DataColumn("IMEI", typeof(string)));
                dtModems.Columns.Add(new DataColumn("ComPort", typeof(string)));
                dtModems.Columns.Add(new DataColumn("Modem", typeof(string)));
                dtModems.Columns.Add(new DataColumn("NoDevices", typeof(string)));
                dtModems.Columns.Add(new DataColumn("Active", typeof(bool)));


                TMSecurityService securityService = new TMSecurityService();
                Nullable<int> nAccountID = securityService.GetAccountID(nUserID);

                List<Modem> modemCollection = new List<Modem>();

                if (!nAccountID.HasValue)
                {
                    modemCollection = this._objLnkCommDataAccess.Modems.Where(mds => mds.Active == true && mds.IMEI.Length > 0 && !mds.IMEI.Contains("+")).ToList<Modem>();
                }
                else
                {
                    List<string> modemAccess = (from rl in this._objLnkSecurity.RL_Account_Modems
                                                where rl.Account_ID == nAccountID.Value
                                                select rl.IMEI).ToList<string>();

                    modemCollection = (from mds in this._objLnkCommDataAccess.Modems
                                       where mds.Active == true && mds.IMEI.Length > 0 && !mds.IMEI.Contains("+") && modemAccess.Contains(mds.IMEI)
                                       select mds).ToList<Modem>();
                }

                foreach (Modem mds in modemCollection)
                {
                    DataRow rowModems = dtModems.NewRow();

                    rowModems["IMEI"] = mds.IMEI;
                    rowModems["ComPort"] = mds.Port;
                    rowModems["Modem"] = mds.GetModemAlias();
                    rowModems["NoDevices"] = GetDeviceCountModem(mds.IMEI);
                    rowModems["Active"] = mds.Active;
                    dtModems.Rows.Add(rowModems);
                }

                dtModems.AcceptChanges();

                return dtModems;
            }
            catch (System.Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAllModems: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion

        #region Device Management
        /// <summary>
        /// Makes the given modem the device's current one. Every existing current row for the
        /// device is set to IsCurrent false and kept as history, and a new current row is inserted.
        /// There is no check that the IMEI belongs to a modem, and reassigning to the same modem
        /// still adds a new row.
        /// </summary>
        public RL_Modem_Device AddModemDeviceAssignment(int nDeviceID, string sModemIMEI)
        {
            try
            {
                InitializeDataAccess();
                RL_Modem_Device rlmodemdev = new RL_Modem_Device();
                rlmodemdev.Device_ID = nDeviceID;
                rlmodemdev.IMEI = sModemIMEI;
                rlmodemdev.IsCurrent = true;

                IQueryable<RL_Modem_Device> changeAssgn = this._objLnkDataAccess.RL_Modem_Devices.Where(rlas => rlas.Device_ID == nDeviceID && rlas.IsCurrent == true);

                // Enumerating runs the query and brings the rows under change tracking, so the
                // flag changes are saved by the same SubmitChanges.
                foreach (RL_Modem_Device rl in changeAssgn)
                {
                    rl.IsCurrent = false;
                }

                this._objLnkDataAccess.RL_Modem_Devices.InsertOnSubmit(rlmodemdev);

                // The updates and the insert are sent in one SubmitChanges, which LINQ to SQL
                // wraps in a transaction, so either all of them are saved or none are.
                this._objLnkDataAccess.SubmitChanges();

                return rlmodemdev;
            }
            catch (System.Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.AddModemDeviceAssignment: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion
    }
}
