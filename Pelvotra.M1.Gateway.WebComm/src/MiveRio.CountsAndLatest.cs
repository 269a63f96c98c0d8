/*
 * Counts location reports for an asset or a device within a time window, and returns the newest
 * report for an asset or device together with one linked detail row. The count methods build SQL
 * text with string.Format for the id, the type list and the two dates. The landmark text is bound
 * as a LIKE parameter that is matched against the four linked report tables. The per-device count
 * adds up one query per data context that GetLocationReportDataAccess returns for the window. The
 * single-report methods read the LocationReport row through _objLnkCommDataAccess and the linked
 * TripReport, InfoReport, MainReport or M2M_ReportCompact row through _objLnkDataAccess, after
 * InitializeDataAccess has run. Every successful read adds an Expires header one minute ahead, and
 * every failure is logged and rethrown as a FaultException with code "DataReadError".
 */
namespace Pelvotra.M1.Gateway.WebComm
{
    #region Using Directives
        using System;
        using System.Linq;
        using System.ServiceModel;
        using System.ServiceModel.Web;
        using System.Data.SqlClient;
        using Pelvotra.M1.Core;
        using NLog;
        using System.DirectoryServices.AccountManagement;
        using Pelvotra.M1.Security;
        using System.ServiceModel.Activation;
        using Pelvotra.M1.Communication;
        using System.Data.Linq;
    #endregion
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService,IZoneService,ICustomLandmark, IServerComponentService, IAPNService,IMsgService,IDeviceAnalogFuelSetup
    {
        /// <summary>
        /// Removes every character except digits, commas, parentheses, spaces and minus signs, so
        /// the type list can be formatted straight into an IN clause. For example "(3, 5)x;"
        /// becomes "(3, 5)". A null input returns null, and an empty input returns an empty string.
        /// </summary>
        private static string SanitizeReportFilters(string reportFilters)
        {
            if (reportFilters == null) return null;
            // Filtering keeps the characters in their original order, so a list such as "(-1,4)"
            // passes through unchanged.
            return new string(reportFilters.Where(c => char.IsDigit(c) || c == ',' || c == '(' || c == ')' || c == ' ' || c == '-').ToArray());
        }

        /// <summary>
        /// Counts the non-deleted LocationReport rows of one asset in a single data context whose
        /// DateTime_Actual lies within [dtStart, dtEnd] inclusive and whose ID has a linked row
        /// matching the landmark. nReportFilter selects the type rule: 1 uses the caller's list, 0
        /// uses type 1 or any row with an AlertFlag, and any other value applies no type rule.
        /// nStartRow and nNumberOfRecords do not enter the query.
        /// </summary>
        public static int GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilterStatic(int AssetID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                var sQuery = string.Empty;
                // The command runs on a new SqlConnection built from the context's connection
                // string, not on the context's own connection.
                SqlConnection _oLNKCnn = new SqlConnection(objLnkDataAccess.Connection.ConnectionString);

                // For filter 1 the template has "in {1}" with no surrounding parentheses, so
                // reportFilters must already carry them, for example "(3,5)". A bare "3,5" would
                // produce invalid SQL and end in the DataReadError fault.
                if (nReportFilter == 1)
                {
                    // The four IN subqueries are joined by OR, so a row is counted if its ID
                    // appears in any one of TripReport (start or end landmark), MainReport,
                    // InfoReport or M2M_ReportCompact (any of Name1 to Name3) with a matching
                    // value.
                    sQuery = @"SELECT COUNT(ID) FROM LocationReport WHERE
                                 AssetId = {0} AND [Type] in {1} AND DateTime_Actual >= '{2}' AND DateTime_Actual <= '{3}' AND (DeleteFlag is NULL OR DeleteFlag = 0) AND
                                ([ID] IN 
                                (SELECT Report_ID FROM TripReport WHERE (Start_Landmark like @Landmark or End_Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM MainReport WHERE (Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM InfoReport WHERE (Info_Details like @Landmark)) OR 
                                [ID] IN
                                (SELECT Report_ID From M2M_ReportCompact WHERE Name1 like @Landmark or Name2 like @Landmark or Name3 like @Landmark)
                                )";
                    // Both dates are written as "MM/dd/yyyy HH:mm:ss" inside quotes, so the
                    // comparison works to the second. For example, 5 March 2021 14:07:09 becomes
                    // '03/05/2021 14:07:09'.
                    sQuery = string.Format(sQuery, AssetID.ToString(), SanitizeReportFilters(reportFilters), dtStart.ToString("MM/dd/yyyy HH:mm:ss"),
                                                dtEnd.ToString("MM/dd/yyyy HH:mm:ss"));
                }
                else if (nReportFilter == 0)
                {
                    // Filter 0 adds "or [AlertFlag] is not null", so alert rows of any type are
                    // counted along with type 1.
                    sQuery = @"SELECT COUNT(ID) FROM LocationReport WHERE
                                 AssetId = {0} AND ([Type] in {1} or [AlertFlag] is not null) AND DateTime_Actual >= '{2}' AND DateTime_Actual <= '{3}' AND (DeleteFlag is NULL OR DeleteFlag = 0) AND
                                ([ID] IN 
                                (SELECT Report_ID FROM TripReport WHERE (Start_Landmark like @Landmark or End_Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM MainReport WHERE (Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM InfoReport WHERE (Info_Details like @Landmark)) OR 
                                [ID] IN
                                (SELECT Report_ID From M2M_ReportCompact WHERE Name1 like @Landmark or Name2 like @Landmark or Name3 like @Landmark)
                                )";
                    // The literal "(1)" fills the "in {1}" slot here, because this template has no
                    // parentheses of its own.
                    sQuery = string.Format(sQuery, AssetID.ToString(), "(1)", dtStart.ToString("MM/dd/yyyy HH:mm:ss"),
                                                dtEnd.ToString("MM/dd/yyyy HH:mm:ss"));
                }
                else
                {
                    // With no type placeholder, the dates move to {1} and {2}, and the Format call
                    // below passes exactly three arguments to match.
                    sQuery = @"SELECT COUNT(ID) FROM LocationReport WHERE
                                 AssetId = {0} AND DateTime_Actual >= '{1}' AND DateTime_Actual <= '{2}' AND (DeleteFlag is NULL OR DeleteFlag = 0) AND
                                ([ID] IN 
                                (SELECT Report_ID FROM TripReport WHERE (Start_Landmark like @Landmark or End_Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM MainReport WHERE (Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM InfoReport WHERE (Info_Details like @Landmark)) OR 
                                [ID] IN
                                (SELECT Report_ID From M2M_ReportCompact WHERE Name1 like @Landmark or Name2 like @Landmark or Name3 like @Landmark)
                                )";
                    sQuery = string.Format(sQuery, AssetID.ToString(), dtStart.ToString("MM/dd/yyyy HH:mm:ss"),
                                                dtEnd.ToString("MM/dd/yyyy HH:mm:ss"));
                }

                // The connection is new and therefore closed, so this check always opens it before
                // the command runs.
                if (_oLNKCnn.State == System.Data.ConnectionState.Closed)
                    _oLNKCnn.Open();

                SqlCommand cmdrequests = new SqlCommand(sQuery, _oLNKCnn);
                // The landmark is wrapped in % on both sides for a substring match. A null or
                // empty sLandmark gives "%%", which matches every non-null column value, so only
                // rows with at least one linked detail row are counted.
                cmdrequests.Parameters.AddWithValue("@Landmark", "%" + sLandmark + "%");
                SqlDataReader drrequests = cmdrequests.ExecuteReader();
                int nTotalRecords = 0;
                // COUNT returns exactly one row. The loop keeps the last value read, and if no row
                // came back the result would stay 0.
                while (drrequests.Read())
                {
                    // The scalar is parsed from its string form. COUNT never returns null, so the
                    // parse receives a number.
                    nTotalRecords = int.Parse(drrequests[0].ToString());
                }

                // The response may be cached for one minute. The time is converted to UTC and
                // formatted with the invariant culture in HTTP date form, for example "Fri, 05 Mar
                // 2021 14:08:09 GMT".
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                return nTotalRecords;
            }
            catch (Exception ex)
            {
                // The message and stack trace go to the log, while the client sees only the
                // message inside a fault with code "DataReadError".
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilterStatic: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns the device's report count across every data context that
        /// GetLocationReportDataAccess gives for the window, summing one count per context. Each
        /// per-context call also adds its own Expires header.
        /// </summary>
        public int GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilter(int DevID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters)
        {
            try
            {
                // The data access is picked by dtStart and dtEnd, so a window that spans several
                // contexts adds up several partial counts. If the sequence is empty, the total is
                // 0.
                var objLnkDataAccess = GetLocationReportDataAccess(dtStart, dtEnd);
                int totalRecords = 0;
                foreach (var objLnkDataAccess1 in objLnkDataAccess)
                {
                    // If any single context fails, the inner method has already logged and thrown
                    // a fault. That fault is caught below, logged again and wrapped in a new fault
                    // that carries the same message.
                    totalRecords += GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilterStatic(DevID, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters, objLnkDataAccess1);
                }

                return totalRecords;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilter: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Does the same as the asset count but matches on Device_ID. The difference is that this
        /// template wraps the type slot itself as "in ({1})", so callers pass a bare list here.
        /// </summary>
        public static int GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilterStatic(int DevID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                var sQuery = string.Empty;
                SqlConnection _oLNKCnn = new SqlConnection(objLnkDataAccess.Connection.ConnectionString);
                
                if (nReportFilter == 1)
                {
                    // Because of the "({1})" wrapping, reportFilters for filter 1 should be a bare
                    // list such as "3,5". A list that already has parentheses, such as "(3,5)",
                    // gives "((3,5))".
                    sQuery = @"SELECT COUNT(ID) FROM LocationReport WHERE
                                 Device_ID = {0} AND ([Type] in ({1})) AND DateTime_Actual >= '{2}' AND DateTime_Actual <= '{3}' AND (DeleteFlag is NULL OR DeleteFlag = 0) AND
                                ([ID] IN 
                                (SELECT Report_ID FROM TripReport WHERE (Start_Landmark like @Landmark or End_Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM MainReport WHERE (Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM InfoReport WHERE (Info_Details like @Landmark)) OR 
                                [ID] IN
                                (SELECT Report_ID From M2M_ReportCompact WHERE Name1 like @Landmark or Name2 like @Landmark or Name3 like @Landmark))";
                    // reportFilters.ToString() runs before sanitizing, so a null reportFilters
                    // with filter 1 throws here. That exception is then reported as the
                    // DataReadError fault.
                    sQuery = string.Format(sQuery, DevID.ToString(),SanitizeReportFilters(reportFilters.ToString()), dtStart.ToString("MM/dd/yyyy HH:mm:ss"),
                                                dtEnd.ToString("MM/dd/yyyy HH:mm:ss"));

                }
                else if (nReportFilter == 0)
                {
                    sQuery = @"SELECT COUNT(ID) FROM LocationReport WHERE
                                 Device_ID = {0} AND ([Type] in ({1}) or [AlertFlag] is not null) and DateTime_Actual >= '{2}' AND DateTime_Actual <= '{3}' AND (DeleteFlag is NULL OR DeleteFlag = 0) AND
                                ([ID] IN 
                                (SELECT Report_ID FROM TripReport WHERE (Start_Landmark like @Landmark or End_Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM MainReport WHERE (Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM InfoReport WHERE (Info_Details like @Landmark)) OR 
                                [ID] IN
                                (SELECT Report_ID From M2M_ReportCompact WHERE Name1 like @Landmark or Name2 like @Landmark or Name3 like @Landmark))";
                    // A bare "1" is passed here, since the template supplies the parentheses,
                    // giving "in (1)".
                    sQuery = string.Format(sQuery, DevID.ToString(),"1", dtStart.ToString("MM/dd/yyyy HH:mm:ss"),
                                                dtEnd.ToString("MM/dd/yyyy HH:mm:ss"));

                }
                else
                {
                    // This is the no-type branch: only the device, the date window, the delete
                    // flag and the landmark subqueries apply.
                    sQuery = @"SELECT COUNT(ID) FROM LocationReport WHERE
                                 Device_ID = {0} AND DateTime_Actual >= '{1}' AND DateTime_Actual <= '{2}' AND (DeleteFlag is NULL OR DeleteFlag = 0) AND
                                ([ID] IN 
                                (SELECT Report_ID FROM TripReport WHERE (Start_Landmark like @Landmark or End_Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM MainReport WHERE (Landmark like @Landmark)) OR
                                [ID] IN
                                (SELECT Report_ID FROM InfoReport WHERE (Info_Details like @Landmark)) OR 
                                [ID] IN
                                (SELECT Report_ID From M2M_ReportCompact WHERE Name1 like @Landmark or Name2 like @Landmark or Name3 like @Landmark))";
                    sQuery = string.Format(sQuery, DevID.ToString(), dtStart.ToString("MM/dd/yyyy HH:mm:ss"),
                                                dtEnd.ToString("MM/dd/yyyy HH:mm:ss"));

                }
                if (_oLNKCnn.State == System.Data.ConnectionState.Closed)
                    _oLNKCnn.Open();

                SqlCommand cmdrequests = new SqlCommand(sQuery, _oLNKCnn);
                // This uses the same substring pattern as the asset count. Null or empty sLandmark
                // becomes "%%".
                cmdrequests.Parameters.AddWithValue("@Landmark", "%" + sLandmark + "%");
                SqlDataReader drrequests = cmdrequests.ExecuteReader();
                int nTotalRecords = 0;
                while (drrequests.Read())
                {
                    // The single COUNT value becomes the result, and it stays 0 only if no row is
                    // read.
                    nTotalRecords = int.Parse(drrequests[0].ToString());
                }
                // This header is added on every call. When the per-device sum runs over several
                // contexts, the response gets one Expires entry per context.
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                return nTotalRecords;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilterStatic: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Queues the given report for insertion and submits it at once, then returns the same
        /// instance the caller passed in.
        /// </summary>
        public Pelvotra.M1.Core.LocationReport InsertLocationReport(Pelvotra.M1.Core.LocationReport lr)
        {
            try
            {
                InitializeDataAccess();
                // InsertOnSubmit only marks the entity; nothing reaches the database until
                // SubmitChanges on the next line.
                _objLnkDataAccess.LocationReports.InsertOnSubmit(lr);
                // SubmitChanges writes the row and refreshes any members the mapping marks as
                // database-generated on lr itself, so the returned object carries them.
                _objLnkDataAccess.SubmitChanges();
                return lr;

            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.InsertLocationReport: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        
        /// <summary>
        /// Returns the newest non-deleted report for the asset by DateTime_Actual, leaving out Info
        /// and LTFRBMessage types, with one linked detail row attached. It returns null if no
        /// report qualifies.
        /// </summary>
        public LocationReport GetCurrentLocationAsset(int nAssetID)
        {
            try
            {
                InitializeDataAccess();
                // Ordering by DateTime_Actual descending and then taking FirstOrDefault gives the
                // latest report by event time. If two reports share that time, which one comes
                // back is up to the database.
                var _objLocationReports = _objLnkCommDataAccess.GetTable<Pelvotra.M1.Core.LocationReport>()
                                            .Where(lrs => lrs.AssetId == nAssetID && lrs.Type!= (int)EReportType.Info&&lrs.Type != (int)EReportType.LTFRBMessage
                                                && (lrs.DeleteFlag==null ||lrs.DeleteFlag == false)).OrderByDescending(o => o.DateTime_Actual).FirstOrDefault();
                                                

                if (_objLocationReports != null)
                {
                    var nReportType = (EReportType)_objLocationReports.Type;
                    bool bIsGPRS = false;
                    // When Sequence has a value it is copied into RefId. Otherwise RefId keeps
                    // whatever value the entity loaded with.
                    if (_objLocationReports.Sequence != null) _objLocationReports.RefId = (Int32)_objLocationReports.Sequence;
                    // IsGPRS is always set to false on the returned report.
                    _objLocationReports.IsGPRS = bIsGPRS;
                    // The report type decides which detail table is read. Trip reads TripReport,
                    // Info reads InfoReport, LTFRBMessage reads nothing, and every other type
                    // reads MainReport. Only the first matching detail row is attached, and that
                    // row may be null if none exists.
                    switch (nReportType)
                    {
                        case EReportType.Trip:
                            var _objTripReports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.TripReport>()
                                            .Where(trp => trp.Report_ID == _objLocationReports.ID).FirstOrDefault();
                            _objLocationReports.TripReports.Add(_objTripReports);
                            break;
                        case EReportType.Info:
                            var _objInfoReports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.InfoReport>()
                                            .Where(inf => inf.Report_ID == _objLocationReports.ID).FirstOrDefault();
                            _objLocationReports.InfoReports.Add(_objInfoReports);
                            break;
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            var _objMainReports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.MainReport>()
                                            .Where(mn => mn.Report_ID == _objLocationReports.ID).FirstOrDefault();
                            _objLocationReports.MainReports.Add(_objMainReports);
                            break;
                    }
                    // The Expires header is set only when a report is found; the null result adds
                    // no header.
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));
                    return _objLocationReports;
                }
                else { return null; }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetCurrentLocationAsset: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Does the same as GetCurrentLocationAsset but matches on Device_ID. It returns the latest
        /// report by DateTime_Actual without Info and LTFRBMessage types, with one detail row
        /// attached, or null.
        /// </summary>
        public LocationReport GetCurrentLocationDevice(int nDevID)
        {
            try
            {
                InitializeDataAccess();
                // The same type and delete filters as the asset version apply, and again ordering
                // is by DateTime_Actual, the event time, not the receive time.
                var _objLocationReports = _objLnkCommDataAccess.GetTable<Pelvotra.M1.Core.LocationReport>()
                                            .Where(lrs => lrs.Device_ID == nDevID && lrs.Type != (int)EReportType.Info && lrs.Type != (int)EReportType.LTFRBMessage
                                            && (lrs.DeleteFlag == null || lrs.DeleteFlag == false)).OrderByDescending(o => o.DateTime_Actual).FirstOrDefault();


                if (_objLocationReports != null)
                {
                    var nReportType = (EReportType)_objLocationReports.Type;
                    bool bIsGPRS = false;
                    if (_objLocationReports.Sequence != null) _objLocationReports.RefId = (Int32)_objLocationReports.Sequence;
                    _objLocationReports.IsGPRS = bIsGPRS;
                    switch (nReportType)
                    {
                        case EReportType.Trip:
                            var _objTripReports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.TripReport>()
                                            .Where(trp => trp.Report_ID == _objLocationReports.ID).FirstOrDefault();
                            _objLocationReports.TripReports.Add(_objTripReports);
                            break;
                        case EReportType.Info:
                            var _objInfoReports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.InfoReport>()
                                            .Where(inf => inf.Report_ID == _objLocationReports.ID).FirstOrDefault();
                            _objLocationReports.InfoReports.Add(_objInfoReports);
                            break;
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            var _objMainReports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.MainReport>()
                                            .Where(mn => mn.Report_ID == _objLocationReports.ID).FirstOrDefault();
                            _objLocationReports.MainReports.Add(_objMainReports);
                            break;
                    }
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));
                    return _objLocationReports;
                }
                else { return null; }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetCurrentLocationDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns the device's most recently received non-deleted report of any type, with one
        /// detail row attached, or null when the device has none.
        /// </summary>
        public LocationReport GetLastReport(int nDevID)
        {
            try
            {
                InitializeDataAccess();
                // Unlike the current-location methods, this orders by DateTime_Received and keeps
                // every type, so an Info or LTFRBMessage report can be the one returned.
                var _objLocationReports = _objLnkCommDataAccess.GetTable<Pelvotra.M1.Core.LocationReport>()
                                            .Where(lrs => lrs.Device_ID == nDevID
                                                && (lrs.DeleteFlag==null||lrs.DeleteFlag == false)).OrderByDescending(o => o.DateTime_Received).FirstOrDefault();
                                        
                if (_objLocationReports != null)
                {
                    var nReportType = (EReportType)_objLocationReports.Type;
                    bool bIsGPRS = false;
                    if (_objLocationReports.Sequence != null) _objLocationReports.RefId = (Int32)_objLocationReports.Sequence;
                    _objLocationReports.IsGPRS = bIsGPRS;

                    switch (nReportType)
                    {
                        case EReportType.Trip:
                            var _objTripReports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.TripReport>()
                                            .Where(trp => trp.Report_ID == _objLocationReports.ID).FirstOrDefault();
                            _objLocationReports.TripReports.Add(_objTripReports);
                            break;
                        case EReportType.Info:
                            var _objInfoReports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.InfoReport>()
                                            .Where(inf => inf.Report_ID == _objLocationReports.ID).FirstOrDefault();
                            _objLocationReports.InfoReports.Add(_objInfoReports);
                            break;
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            // For types other than Trip, Info and LTFRBMessage, the MainReport row
                            // is tried first.
                            var _objMainReports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.MainReport>()
                                   .Where(mn => mn.Report_ID == _objLocationReports.ID).FirstOrDefault();
                            // The MainReport row is added only when one exists. Otherwise the
                            // M2M_ReportCompact table is tried instead, so at most one of the two
                            // is attached.
                            if (_objMainReports != null)
                            {
                                _objLocationReports.MainReports.Add(_objMainReports);
                            }
                            else
                            {
                                // This fallback reads the first M2M_ReportCompact row for the
                                // report. If neither table has a row, the report is returned with
                                // no detail attached.
                                var m2m_reports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.M2M_ReportCompact>()
                                   .Where(m2m => m2m.Report_ID == _objLocationReports.ID).FirstOrDefault();
                                if (m2m_reports != null)
                                    _objLocationReports.M2M_ReportCompacts.Add(m2m_reports);
                            }
                            break;
                    }
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));
                    return _objLocationReports;
                }
                else { return null; }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetLastReport: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns the device's most recently received non-deleted Trip report, with its TripReport
        /// row attached, or null if the device has no such report.
        /// </summary>
        public LocationReport GetLastTripReport(int nDevID)
        {
            try
            {
                InitializeDataAccess();
                // The type filter keeps only Trip rows, so no switch is needed and the TripReport
                // table is always the one read.
                var _objLocationReports = _objLnkCommDataAccess.GetTable<Pelvotra.M1.Core.LocationReport>()
                                            .Where(lrs => lrs.Device_ID == nDevID && lrs.Type == (int)EReportType.Trip
                                                && (lrs.DeleteFlag == null || lrs.DeleteFlag == false)).OrderByDescending(o => o.DateTime_Received).FirstOrDefault();


                if (_objLocationReports != null)
                {
                    var n = (EReportType)_objLocationReports.Type;
                    bool bIsGPRS = false;
                    if (_objLocationReports.Sequence != null) _objLocationReports.RefId = (Int32)_objLocationReports.Sequence;
                    _objLocationReports.IsGPRS = bIsGPRS;
                    // The first TripReport row for the report is attached. If none exists,
                    // FirstOrDefault yields null and that null is passed to Add.
                    Pelvotra.M1.Core.TripReport _objTripReports = _objLnkDataAccess.GetTable<Pelvotra.M1.Core.TripReport>()
                                    .Where(trp => trp.Report_ID == _objLocationReports.ID).FirstOrDefault();
                    _objLocationReports.TripReports.Add(_objTripReports);
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));
                    return _objLocationReports;
                }
                else { return null; }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetLastTripReport: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
    }
}
