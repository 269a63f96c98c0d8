/*
 * Sets up the shared data contexts and implements the remaining service operations on them:
 * location report reads, alert flag and report edits, zone maintenance, modem message rates and
 * outbound SMS pages. Most operations first call InitializeDataAccess. It creates the core,
 * security, communication and business contexts once, on one connection string, and keeps them in
 * instance fields for later calls. Date-window report reads instead loop over the contexts from
 * GetLocationReportDataAccess and merge the results, while alert reads and all edits use only the
 * core context in _objLnkDataAccess. Report filters run in SQL first; detail rows are then loaded
 * per report and matched against the landmark text in memory. Errors caught in the operations are
 * logged and rethrown as FaultException with code DataReadError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;

namespace Pelvotra.M1.Gateway.WebComm
{
    /// <summary>
    /// The members the other MiveRio parts call and the contract operations they declare without a body:
    /// data access set-up, the archive choice for a date range, device groups by id, the remaining
    /// location report, zone, modem and outbox operations.
    /// </summary>
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark, IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        #region Data access

        /// <summary>
        /// Each context is created only while its field is null, so after the first call this
        /// method changes nothing. All four contexts share sConnectionString and therefore reach
        /// the same database with the same credentials.
        /// </summary>
        private void InitializeDataAccess()
        {
            // sConnectionString is built once from getConnectionString and then reused, including
            // by GetModemInboundMessagePerMinute for its own SqlConnection.
            if (string.IsNullOrEmpty(sConnectionString))
            {
                // The parts that open their own SqlConnection from a context's Connection.ConnectionString
                // need the password kept in it once the context has opened its connection.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(getConnectionString());
                builder.PersistSecurityInfo = true;
                sConnectionString = builder.ConnectionString;
            }

            if (_objLnkDataAccess == null)
                _objLnkDataAccess = new LINQ_SQL_CoreDataContext(sConnectionString);
            if (_objLnkSecurity == null)
                _objLnkSecurity = new LINQ_SQL_SecurityDataContext(sConnectionString);
            if (_objLnkCommDataAccess == null)
                _objLnkCommDataAccess = new LINQ_SQL_CommunicationDataContext(sConnectionString);
            if (_objBusinessDataAccess == null)
                _objBusinessDataAccess = new Pelvotra.M1.Business.LINQ_SQL_BusinessDataContext(sConnectionString);
        }

        /// <summary>
        /// The current database first, then the archive databases that hold the start or the end date.
        /// </summary>
        private List<LINQ_SQL_CoreDataContext> GetLocationReportDataAccess(DateTime start, DateTime end)
        {
            return GetLocationReportDataAccess(start, end, false);
        }

        #endregion

        #region Device groups

        /// <summary>
        /// SingleOrDefault returns null for an unknown ID; if more than one group has the ID, it
        /// throws and the error is reported as a fault.
        /// </summary>
        public Device_Group GetDeviceGroupByID(int ID)
        {
            try
            {
                InitializeDataAccess();
                return _objLnkDataAccess.Device_Groups.Where(dg => dg.ID == ID).SingleOrDefault();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetDeviceGroupByID: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        #endregion

        #region Location reports

        /// <summary>
        /// Unpaged form: start row 0 and a length of int.MaxValue let the paged worker return every
        /// match in one list.
        /// </summary>
        public static IList<LocationReport> GetLocationReportAssetInBetweenDatesAndOtherFilterNoPagingStatic(int AssetId, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            // The type list the paged form takes is the trip type here, as its alert filter uses.
            return GetLocationReportAssetInBetweenDatesAndOtherFilterStatic(AssetId, 0, int.MaxValue, dtStart, dtEnd, nReportFilter, sLandmark, "(1)", objLnkDataAccess);
        }

        public static IList<LocationReport> GetLocationReportDeviceInBetweenDatesAndOtherFilterNoPagingStatic(int DevID, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            // Device form of the call above: row 0 and length int.MaxValue, with the type list
            // written as 1.
            return GetLocationReportDeviceInBetweenDatesAndOtherFilterStatic(DevID, 0, int.MaxValue, dtStart, dtEnd, nReportFilter, sLandmark, "1", objLnkDataAccess);
        }

        /// <summary>
        /// Sums the counts from each context for the window. nStartRow and nNumberOfRecords are
        /// handed to every per-context count unchanged.
        /// </summary>
        public int GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters)
        {
            try
            {
                int totalRecords = 0;
                foreach (LINQ_SQL_CoreDataContext objLnkData in GetLocationReportDataAccess(dtStart, dtEnd))
                {
                    totalRecords += GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilterStatic(AssetID, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters, objLnkData);
                }
                return totalRecords;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilter: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Each context returns all its matching asset reports. The merged list is then sorted
        /// newest first, because results arrive one context after another rather than in time
        /// order.
        /// </summary>
        public IList<LocationReport> GetLocationReportAssetInBetweenDatesAndOtherFiltersNoPaging(int AssetId, DateTime dtStart, DateTime dtEnd, int[] nReportFilter, string sLandmark)
        {
            try
            {
                List<LocationReport> reports = new List<LocationReport>();
                foreach (LINQ_SQL_CoreDataContext objLnkData in GetLocationReportDataAccess(dtStart, dtEnd))
                {
                    // The asset condition is applied here; GetFilteredReports adds the date
                    // window, types and landmark.
                    reports.AddRange(GetFilteredReports(objLnkData.LocationReports.Where(lrs => lrs.AssetId == AssetId), dtStart, dtEnd, nReportFilter, sLandmark, objLnkData));
                }
                return reports.OrderByDescending(lr => lr.DateTime_Actual).ToList();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportAssetInBetweenDatesAndOtherFiltersNoPaging: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Device form of the call above. AssetId is compared to Device_ID, and isDateTimeAsc sets
        /// both the direction passed to GetLocationReportDataAccess and the final sort.
        /// </summary>
        public IList<LocationReport> GetLocationReportDeviceInBetweenDatesAndOtherFiltersNoPaging(int AssetId, DateTime dtStart, DateTime dtEnd, int[] nReportFilter, string sLandmark, bool isDateTimeAsc)
        {
            try
            {
                List<LocationReport> reports = new List<LocationReport>();
                foreach (LINQ_SQL_CoreDataContext objLnkData in GetLocationReportDataAccess(dtStart, dtEnd, isDateTimeAsc))
                {
                    reports.AddRange(GetFilteredReports(objLnkData.LocationReports.Where(lrs => lrs.Device_ID == AssetId), dtStart, dtEnd, nReportFilter, sLandmark, objLnkData));
                }
                if (isDateTimeAsc)
                    return reports.OrderBy(lr => lr.DateTime_Actual).ToList();
                return reports.OrderByDescending(lr => lr.DateTime_Actual).ToList();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportDeviceInBetweenDatesAndOtherFiltersNoPaging: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Alert reads use only the core context, not the archive contexts. Landmark matching
        /// happens before paging, so the offset counts only matching reports. Example: 50 alerts of
        /// which 30 match; start row 20 and length 20 return the last 10 matches.
        /// </summary>
        public IList<LocationReport> GetAlertLocationReportAssetInOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark)
        {
            try
            {
                InitializeDataAccess();
                return PageReports(GetAlertReports(_objLnkDataAccess.LocationReports.Where(lrs => lrs.AssetId == AssetId), sLandmark), nStartRow, nNumberOfRecords);
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAlertLocationReportAssetInOtherFilter: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public IList<LocationReport> GetAlertLocationReportDeviceInOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark)
        {
            try
            {
                InitializeDataAccess();
                return PageReports(GetAlertReports(_objLnkDataAccess.LocationReports.Where(lrs => lrs.Device_ID == AssetId), sLandmark), nStartRow, nNumberOfRecords);
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAlertLocationReportDeviceInOtherFilter: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Counts the same list that GetAlertLocationReportAssetInOtherFilter pages, so the total
        /// agrees with the pages. Every alert report and its detail rows are loaded in order to
        /// count them.
        /// </summary>
        public int GetTotalRecordsAlertLocationReportsAssetOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark)
        {
            try
            {
                InitializeDataAccess();
                return GetAlertReports(_objLnkDataAccess.LocationReports.Where(lrs => lrs.AssetId == AssetID), sLandmark).Count;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsAlertLocationReportsAssetOtherFilter: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Device form of the count above, matching on Device_ID.
        /// </summary>
        public int GetTotalRecordsAlertLocationReportsDeviceOtherFilter(int AssetID, int nStartRow, int nNumberOfRecords, int nReportFilter, string sLandmark)
        {
            try
            {
                InitializeDataAccess();
                return GetAlertReports(_objLnkDataAccess.LocationReports.Where(lrs => lrs.Device_ID == AssetID), sLandmark).Count;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsAlertLocationReportsDeviceOtherFilter: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// The report is re-read by ID in the core context and only its AlertFlag changes. The
        /// passed object supplies nothing but its ID, and an unknown ID changes nothing.
        /// </summary>
        public void RemoveAlertFlag(LocationReport lr)
        {
            try
            {
                InitializeDataAccess();
                LocationReport objLocRp = _objLnkDataAccess.LocationReports.Where(lrp => lrp.ID == lr.ID).FirstOrDefault();
                if (objLocRp != null)
                {
                    objLocRp.AlertFlag = false;
                    _objLnkDataAccess.SubmitChanges();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.RemoveAlertFlag: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public void RemoveAlertFlagByUser(LocationReport lr, int userid)
        {
            RemoveAlertFlag(lr);
        }

        /// <summary>
        /// Only AssetId changes on the stored row; an ID not found in the core context is ignored.
        /// </summary>
        public void MoveToOtherAsset(LocationReport lr, int nNewAssetID)
        {
            try
            {
                InitializeDataAccess();
                LocationReport objLocRp = _objLnkDataAccess.LocationReports.Where(lrp => lrp.ID == lr.ID).FirstOrDefault();
                if (objLocRp != null)
                {
                    objLocRp.AssetId = nNewAssetID;
                    _objLnkDataAccess.SubmitChanges();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.MoveToOtherAsset: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Copies only OtherInfo from the passed report onto the stored one; other fields the
        /// client sends are not written.
        /// </summary>
        public void SetLocationReportOtherInfo(LocationReport lr)
        {
            try
            {
                InitializeDataAccess();
                LocationReport objLocRp = _objLnkDataAccess.LocationReports.Where(lrp => lrp.ID == lr.ID).FirstOrDefault();
                if (objLocRp != null)
                {
                    objLocRp.OtherInfo = lr.OtherInfo;
                    _objLnkDataAccess.SubmitChanges();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.SetLocationReportOtherInfo: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Undeleted reports between the dates, of the given types (all types when none given), that
        /// match the landmark, with their detail rows.
        /// </summary>
        private static List<LocationReport> GetFilteredReports(IQueryable<LocationReport> query, DateTime dtStart, DateTime dtEnd, int[] reportTypes, string sLandmark, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            // Both date bounds are inclusive, and a null DeleteFlag counts as not deleted.
            query = query.Where(lrs => lrs.DateTime_Actual >= dtStart && lrs.DateTime_Actual <= dtEnd && (lrs.DeleteFlag == null || lrs.DeleteFlag == false));
            // A null or empty type array means no type filter. Otherwise the array is copied into
            // a list, whose Contains call becomes an IN test in the SQL.
            if (reportTypes != null && reportTypes.Length > 0)
            {
                List<int> types = reportTypes.ToList();
                query = query.Where(lrs => types.Contains(lrs.Type));
            }
            // The query runs here. Landmark matching then needs each report's detail rows, so it
            // happens in memory.
            return LoadDetailsAndMatch(query.ToList(), sLandmark);
        }

        /// <summary>
        /// Undeleted alert reports, newest first, that match the landmark.
        /// </summary>
        private static List<LocationReport> GetAlertReports(IQueryable<LocationReport> query, string sLandmark)
        {
            // AlertFlag must be true, so null and false are both excluded. The list is
            // materialized, newest first with received time as tie-breaker, before any detail rows
            // are loaded.
            List<LocationReport> reports = query.Where(lrs => lrs.AlertFlag == true && (lrs.DeleteFlag == null || lrs.DeleteFlag == false))
                .OrderByDescending(o => o.DateTime_Actual).ThenByDescending(o => o.DateTime_Received).ToList();
            return LoadDetailsAndMatch(reports, sLandmark);
        }

        /// <summary>
        /// For each report, sets RefId from Sequence when it is set, sets IsGPRS to false and loads
        /// the four detail sets. A report is kept when the landmark is empty or any detail text
        /// contains it, ignoring case. For example, "depot" matches a main report whose Landmark is
        /// "North Depot", or a trip whose start or end landmark holds it. FullSMS and the driver
        /// fields are not set here.
        /// </summary>
        private static List<LocationReport> LoadDetailsAndMatch(List<LocationReport> reports, string sLandmark)
        {
            List<LocationReport> matching = new List<LocationReport>();
            foreach (LocationReport rpt in reports)
            {
                if (rpt.Sequence.HasValue)
                    rpt.RefId = rpt.Sequence.Value;
                rpt.IsGPRS = false;
                rpt.TripReports.Load();
                rpt.MainReports.Load();
                rpt.InfoReports.Load();
                rpt.M2M_ReportCompacts.Load();

                if (string.IsNullOrEmpty(sLandmark)
                    || rpt.MainReports.Any(m => ContainsText(m.Landmark, sLandmark))
                    || rpt.InfoReports.Any(i => ContainsText(i.Info_Details, sLandmark))
                    || rpt.TripReports.Any(t => ContainsText(t.Start_Landmark, sLandmark) || ContainsText(t.End_Landmark, sLandmark))
                    || rpt.M2M_ReportCompacts.Any(c => ContainsText(c.Name1, sLandmark) || ContainsText(c.Name2, sLandmark) || ContainsText(c.Name3, sLandmark)))
                {
                    matching.Add(rpt);
                }
            }
            return matching;
        }

        /// <summary>
        /// Case-insensitive ordinal substring test; a null value never matches.
        /// </summary>
        private static bool ContainsText(string value, string text)
        {
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// A page of the list; a page length of 0 or less returns the rest of the list.
        /// </summary>
        private static IList<LocationReport> PageReports(List<LocationReport> reports, int nStartRow, int nNumberOfRecords)
        {
            // A negative start row is treated as 0.
            IEnumerable<LocationReport> page = reports.Skip(Math.Max(nStartRow, 0));
            if (nNumberOfRecords > 0)
                page = page.Take(nNumberOfRecords);
            return page.ToList();
        }

        #endregion

        #region Zones

        /// <summary>
        /// Stamps the creation and last-modified times with local time, inserts the zone and
        /// returns the same object after the submit.
        /// </summary>
        public Zone AddZone(Zone zon)
        {
            try
            {
                InitializeDataAccess();
                zon.DateTimeCreated = DateTime.Now;
                zon.DateTimeLastModified = DateTime.Now;
                _objLnkDataAccess.Zones.InsertOnSubmit(zon);
                _objLnkDataAccess.SubmitChanges();
                return zon;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.AddZone: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Updates the zone and removes its points: the client inserts the new points after this call.
        /// </summary>
        public Zone UpdateZone(Zone zon)
        {
            try
            {
                InitializeDataAccess();
                Zone zoneEdit = _objLnkDataAccess.Zones.Where(z => z.ID == zon.ID).FirstOrDefault();
                // An unknown ID returns null and writes nothing.
                if (zoneEdit == null)
                    return null;

                // Only these fields are copied from the client's zone; DateTimeCreated and any
                // other columns keep their stored values.
                zoneEdit.ZoneName = zon.ZoneName;
                zoneEdit.ZoneDescription = zon.ZoneDescription;
                zoneEdit.ZoneColor = zon.ZoneColor;
                zoneEdit.ZoneRadius = zon.ZoneRadius;
                zoneEdit.Account_ID = zon.Account_ID;
                zoneEdit.DateTimeLastModified = DateTime.Now;

                // The point deletions and the field changes reach the database in a single
                // SubmitChanges.
                _objLnkDataAccess.ZonePoints.DeleteAllOnSubmit(_objLnkDataAccess.ZonePoints.Where(zp => zp.ZoneID == zon.ID));
                _objLnkDataAccess.SubmitChanges();
                return zoneEdit;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.UpdateZone: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public void DeleteZone(Zone zon)
        {
            try
            {
                InitializeDataAccess();
                Zone zoneDel = _objLnkDataAccess.Zones.Where(z => z.ID == zon.ID).FirstOrDefault();
                // Does nothing when the ID is unknown.
                if (zoneDel == null)
                    return;

                // The zone's points, zone-device links and zone transaction rows are deleted and
                // submitted first; the zone row follows in a second SubmitChanges. If that second
                // submit fails, the dependent rows are already gone.
                _objLnkDataAccess.ZonePoints.DeleteAllOnSubmit(_objLnkDataAccess.ZonePoints.Where(zp => zp.ZoneID == zon.ID));
                _objLnkDataAccess.RL_Zone_Devices.DeleteAllOnSubmit(_objLnkDataAccess.RL_Zone_Devices.Where(rl => rl.ZoneID == zon.ID));
                _objLnkDataAccess.RL_Zone_LocationReport_Transactions.DeleteAllOnSubmit(_objLnkDataAccess.RL_Zone_LocationReport_Transactions.Where(t => t.ZoneID == zon.ID));
                _objLnkDataAccess.SubmitChanges();

                _objLnkDataAccess.Zones.DeleteOnSubmit(zoneDel);
                _objLnkDataAccess.SubmitChanges();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.DeleteZone: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        #endregion

        #region Modems and outbox

        /// <summary>
        /// Average number of messages a modem received per minute, over the latest 200 received.
        /// </summary>
        public int GetModemInboundMessagePerMinute(string sIMEI)
        {
            try
            {
                InitializeDataAccess();
                // The innermost query takes 200 rows for the recipient and splits DateTimeReceived
                // into parts. The middle query counts rows per year, month, day and minute bucket,
                // and the outer query averages those counts. Example: 200 messages spread over 50
                // buckets average 4. SQL Server averages integer counts as an integer, so the
                // result parses as Int32.
                String strQry = "select Receipient, AVG(\"Items\") AS AVERAGE_ITEM " +
                                "FROM ( " +
                                "SELECT Receipient, YEAR, MONTH, day, minute, count(minute) AS \"Items\" " +
                                "FROM " +
                                "( SELECT TOP 200 Receipient, DATEPART(YEAR, DateTimeReceived) Year, " +
                                "DATEPART(MONTH, DateTimeReceived) Month, " +
                                "DATEPART(DAY, DateTimeReceived) Day, " +
                                "Datepart(MINUTE, DateTimeReceived) Minute " +
                                "FROM InboundSMS WHERE Receipient = @IMEI " +
                                ") temp " +
                                "group by Receipient, Year, Month, Day, Minute " +
                                ") TMP " +
                                "group by Receipient;";

                DataTable dt = new DataTable();
                // Uses sConnectionString, which InitializeDataAccess has just set; Fill opens and
                // closes the connection itself.
                using (SqlConnection conn = new SqlConnection(sConnectionString))
                {
                    SqlCommand cmd = new SqlCommand(strQry, conn);
                    // The IMEI is sent as a parameter, and a null one becomes an empty string.
                    cmd.Parameters.AddWithValue("@IMEI", sIMEI ?? string.Empty);
                    new SqlDataAdapter(cmd).Fill(dt);
                }

                // No row means no messages for that recipient, which is reported as 0.
                if (dt.Rows.Count == 1)
                    return Int32.Parse(dt.Rows[0]["AVERAGE_ITEM"].ToString());
                return 0;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetModemInboundMessagePerMinute: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// A page of the messages queued between the dates for the given numbers (comma separated),
        /// newest first, with the columns the outbox shows.
        /// </summary>
        public DataTable GetOutBoundSMS(DateTime dtStart, DateTime dtEnd, int nStartRow, int nNumberOfRecords, string sNumber, int nUserID)
        {
            try
            {
                InitializeDataAccess();
                // The column names and types are fixed. Every row fills all seven columns, with
                // DBNull for missing values.
                DataTable dtOutbound = new DataTable("OutboundSMS");
                dtOutbound.Columns.Add(new DataColumn("Sender", typeof(string)));
                dtOutbound.Columns.Add(new DataColumn("User", typeof(string)));
                dtOutbound.Columns.Add(new DataColumn("DateCreated", typeof(DateTime)));
                dtOutbound.Columns.Add(new DataColumn("DateSent", typeof(DateTime)));
                dtOutbound.Columns.Add(new DataColumn("Device", typeof(string)));
                dtOutbound.Columns.Add(new DataColumn("Status", typeof(int)));
                dtOutbound.Columns.Add(new DataColumn("MessageText", typeof(string)));

                // Sorting newest created first, then paging, runs in SQL before any per-row
                // lookup.
                List<OutboundSMS> page = GetOutBoundSMSQuery(dtStart, dtEnd, sNumber)
                    .OrderByDescending(o => o.DateCreated).Skip(nStartRow).Take(nNumberOfRecords).ToList();

                foreach (OutboundSMS sms in page)
                {
                    DataRow row = dtOutbound.NewRow();
                    row["Sender"] = sms.Sender;
                    // Each row makes one user query in the security context and one device query
                    // in the core context.
                    User user = sms.User_ID.HasValue ? _objLnkSecurity.Users.Where(u => u.User_ID == sms.User_ID.Value).FirstOrDefault() : null;
                    row["User"] = user != null ? (object)user.Username : DBNull.Value;
                    row["DateCreated"] = sms.DateCreated.HasValue ? (object)sms.DateCreated.Value : DBNull.Value;
                    row["DateSent"] = sms.DateSent.HasValue ? (object)sms.DateSent.Value : DBNull.Value;
                    // A destination can match a device by mobile number or by IMEI; when neither
                    // matches, the raw destination is shown.
                    Device dev = _objLnkDataAccess.Devices.Where(d => d.Mobile_No == sms.Destination || d.IMEI == sms.Destination).FirstOrDefault();
                    row["Device"] = dev != null ? dev.Name : sms.Destination;
                    row["Status"] = sms.Status.HasValue ? (object)sms.Status.Value : DBNull.Value;
                    row["MessageText"] = sms.MessageText;
                    dtOutbound.Rows.Add(row);
                }

                // Marks the rows as unchanged, so the table carries no pending additions.
                dtOutbound.AcceptChanges();
                return dtOutbound;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetOutBoundSMS: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public int GetOutBoundSMSCount(DateTime dtStart, DateTime dtEnd, string sNumber, int nUserID)
        {
            try
            {
                InitializeDataAccess();
                // Counts with the same query as GetOutBoundSMS, so the total matches its pages.
                return GetOutBoundSMSQuery(dtStart, dtEnd, sNumber).Count();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetOutBoundSMSCount: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        private IQueryable<OutboundSMS> GetOutBoundSMSQuery(DateTime dtStart, DateTime dtEnd, string sNumber)
        {
            // The number list is split on commas, trimmed and stripped of empty entries: "111,
            // ,222" gives 111 and 222. A null or blank sNumber yields an empty list, which no
            // Destination matches.
            List<string> numbers = (sNumber ?? string.Empty).Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
            // Both DateCreated bounds are inclusive.
            return _objLnkCommDataAccess.OutboundSMS.Where(o => o.DateCreated >= dtStart && o.DateCreated <= dtEnd && numbers.Contains(o.Destination));
        }

        #endregion
    }
}
