/*
 * Reads location reports for an asset or device over a date range, optionally narrowed by landmark
 * text and report type. Paged reads are spread across the data contexts that
 * GetLocationReportDataAccess returns for that range. The instance methods walk those contexts in
 * order, count matches in each to convert the global start row into a local one, and join pages
 * until the requested count is reached. The static reader runs a row-numbered SQL query with the
 * landmark as a parameter, attaches drivers and type-specific detail rows, and drops reports left
 * without detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Pelvotra.M1.Business;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Web;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService,
                                IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark, IServerComponentService,
                                IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        /// <summary>
        /// All queries go through objLnkDataAccess, so the caller chooses which database is read.
        /// </summary>
        public static IList<LocationReport> GetLocationReportAssetInBetweenDatesStatic(int AssetId, DateTime dtStart, DateTime dtEnd, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                // Both date bounds are exclusive here, unlike the BETWEEN in the filtered query
                // below. Newest reports come first, and received time breaks ties.
                var lrs = from rpts in objLnkDataAccess.GetTable<LocationReport>()
                          where
                          rpts.AssetId == AssetId &&
                          ((rpts.DateTime_Actual > dtStart) && (rpts.DateTime_Actual < dtEnd))
                          && ((rpts.DeleteFlag == null) || (rpts.DeleteFlag == false))
                          orderby (rpts.DateTime_Actual) descending, (rpts.DateTime_Received) descending
                          select rpts;

                // Enumerating lrs runs the query; the query runs again for the list returned at
                // the end.
                foreach (LocationReport rpt in lrs)
                {
                    EReportType ErType = (EReportType)rpt.Type;

                    bool bIsGPRS = false;

                    if (rpt.Sequence.HasValue)
                        rpt.RefId = rpt.Sequence.Value;

                    rpt.IsGPRS = bIsGPRS;

                    // Load reads the three associations from the database before the switch adds a
                    // detail row to them.
                    rpt.TripReports.Load();
                    rpt.MainReports.Load();
                    rpt.InfoReports.Load();

                    // Trip and Info reports take their own table, LTFRBMessage reports take
                    // nothing, and every other type tries MainReport and then M2M_ReportCompact.
                    switch (ErType)
                    {
                        case EReportType.Trip:
                            TripReport ltrips = objLnkDataAccess.GetTable<TripReport>().Where(trp => trp.Report_ID == rpt.ID).FirstOrDefault();

                            if (ltrips != null)
                                rpt.TripReports.Add(ltrips);
                            break;
                        case EReportType.Info:
                            InfoReport linfo = objLnkDataAccess.GetTable<InfoReport>().Where(inf => inf.Report_ID == rpt.ID).FirstOrDefault();

                            if (linfo != null)
                                rpt.InfoReports.Add(linfo);
                            break;
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            MainReport mreps = objLnkDataAccess.GetTable<MainReport>().Where(mn => mn.Report_ID == rpt.ID).FirstOrDefault();

                            if (mreps != null)
                            {
                                rpt.MainReports.Add(mreps);
                            }
                            else
                            {
                                M2M_ReportCompact m2mrptc = objLnkDataAccess.GetTable<M2M_ReportCompact>().Where(m2m => m2m.Report_ID == rpt.ID).FirstOrDefault();

                                if (m2mrptc != null)
                                    rpt.M2M_ReportCompacts.Add(m2mrptc);
                            }
                            break;
                    }
                }

                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                return lrs.ToList();
            }
            catch (Exception ex)
            {
                // _objMainLogging is used from a static method, so it is a static member of
                // MiveRio.
                _objMainLogging.Error("Error at MiveRio.GetLocationReportAssetInBetweenDatesStatic: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public IList<LocationReport> GetLocationReportAssetInBetweenDatesAndOtherFilter(int AssetId, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters)
        {
            try
            {
                // The contexts to read for this date range come from GetLocationReportDataAccess.
                // With none, the loop below never runs and an empty list is returned.
                var objDataAccessList = GetLocationReportDataAccess(dtStart, dtEnd);

                List<LocationReport> lst_locationReport = new List<LocationReport>();
                // Keeps the originally requested page size, because nNumberOfRecords shrinks as
                // rows are gathered.
                int totalNumberOfRecords = nNumberOfRecords;
                
                // With a single context, the page is read directly and no totals are needed.
                if (objDataAccessList.Count == 1)
                {
                    var lrs = GetLocationReportAssetInBetweenDatesAndOtherFilterStatic(AssetId, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters, objDataAccessList.FirstOrDefault());
                    lst_locationReport.AddRange(lrs);
                }
                else
                {
                    foreach (var objDataAccess in objDataAccessList)
                    {
                        // The context's matching total, minus nStartRow, tells how many of its
                        // rows lie at or after the start row. Example: nStartRow 25, page 10,
                        // totals 30 then 50. In the first context, 30-25=5, so rows 26 to 35 are
                        // requested and 5 return; nStartRow then becomes 0. In the second context,
                        // rows 1 to 5 fill the page.
                        int nTotalRecords = GetTotalRecordsLocationReportsAssetBetweenDatesAndOtherFilterStatic(AssetId, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters, objDataAccess);
                        int nCheckRequiredRecords = nTotalRecords - nStartRow;

                        if (nCheckRequiredRecords > 0)
                        {
                            var lrs = GetLocationReportAssetInBetweenDatesAndOtherFilterStatic(AssetId, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters, objDataAccess);
                            // Subtracts the rows actually returned. These can be fewer than
                            // requested because the static reader drops reports without detail
                            // rows.
                            nNumberOfRecords -= lrs.Count;
                            lst_locationReport.AddRange(lrs);

                            // Sorting happens only on this early exit. When the contexts run out
                            // first, the list keeps the order in which the contexts were read.
                            if (lst_locationReport.Count >= totalNumberOfRecords)
                            {
                                lst_locationReport = lst_locationReport.OrderByDescending(x => { return x.DateTime_Actual; }).ToList();
                                break;
                            }
                        }
                        
                        // A context whose rows all lie before the start still has its total taken
                        // from nStartRow. Clamping at 0 makes later contexts read from their first
                        // row.
                        nStartRow -= nTotalRecords;
                        if (nStartRow < 0)
                            nStartRow = 0;
                    }
                }
                
                return lst_locationReport;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportAssetInBetweenDatesAndOtherFilter: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public static IList<LocationReport> GetLocationReportAssetInBetweenDatesAndOtherFilterStatic(int AssetId, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                string cmdSql = string.Empty;
                // Keeps only digits, commas, parentheses and spaces from reportFilters, with null
                // treated as empty; for example "(2, 5)x" becomes "(2, 5)". The result fills IN
                // {1} as written, so it is expected to be a parenthesized list.
                string sTypeList = new string((reportFilters ?? string.Empty).Where(c => (c >= '0' && c <= '9') || c == ',' || c == '(' || c == ')' || c == ' ').ToArray());

                // A value of 1 restricts Type to sTypeList, 0 keeps Type 1 or any row with
                // AlertFlag set, and any other value applies no type condition. In every template,
                // the doubled braces survive string.Format as {0}, which ExecuteQuery binds to the
                // landmark. A report matches when any of its MainReport, InfoReport, TripReport or
                // M2M_ReportCompact text columns contains the landmark; an empty landmark gives
                // '%%' and matches any non-null text.
                if (nReportFilter == 1)
                {
                    //Information, Main and Trip Reports + All reports

                    cmdSql = @"WITH LR as
                            (
	                                SELECT ROW_NUMBER() OVER (ORDER BY [DateTime_Actual] Desc) AS Rw, [ID], [DateTime_Actual], [AssetId] 
	                                FROM LocationReport	
	                                Where ([ID] in (SELECT Report_ID from MainReport where [Landmark] like '%' + {{0}} + '%') or [ID] in (
	                                SELECT Report_ID from InfoReport where [Info_Details] Like '%' + {{0}} + '%') or [ID] IN (
	                                SELECT Report_ID from TripReport where [Start_Landmark] like '%' + {{0}} + '%' or [End_Landmark] like '%' + {{0}} + '%') or [ID] in
	                                (SELECT Report_ID from M2M_ReportCompact where [Name1] like '%' + {{0}} + '%' or [Name2] like '%' + {{0}} + '%' or [Name3] like '%' + {{0}} + '%')
                                    ) and ([TYPE] IN {1}) and ([AssetId] = {2}) and
	                                [DateTime_Actual] BETWEEN '{3}' and '{4}'
                            )
                                    SELECT t2.[ID], t2.[Device_ID], t2.[Type],t2.[HeaderString],t2.[DateTime_Received],
                                    t2.[Datetime_Actual], t2.[IsOldPositionFlag], t2.[NearestLocationStrings],t2.[SMSId],t2.[AssetID],t2.[DeleteFlag],t2.[AlertFlag],t2.[OtherInfo],t2.[DriverID]
                                    From LR t1 Inner Join dbo.LocationReport t2 on t1.[ID] = t2.[ID]
                                    WHERE (t1.Rw BETWEEN {5} and {6}) 
                                    ORDER BY t1.DateTime_Actual DESC";

                    // Index 0 of these arguments is not referenced because {{0}} is escaped. The
                    // row window is 1-based and inclusive: nStartRow 20 and nNumberOfRecords 10
                    // give Rw 21 to 30, counted newest first. Dates are written as yyyy-MM-dd
                    // HH:mm:ss text and compared with BETWEEN, so both ends are included.
                    cmdSql = string.Format(cmdSql, new object[] { sLandmark, sTypeList, AssetId.ToString(), dtStart.ToString("yyyy-MM-dd HH:mm:ss"), dtEnd.ToString("yyyy-MM-dd HH:mm:ss"), (nStartRow + 1).ToString(), (nStartRow + nNumberOfRecords).ToString() });
                }
                else if (nReportFilter == 0)
                {
                    //Alert Only + Alert next
                    cmdSql = @"WITH LR as
                            (
	                                SELECT ROW_NUMBER() OVER (ORDER BY [DateTime_Actual] Desc) AS Rw, [ID], [DateTime_Actual], [AssetId] 
	                                FROM LocationReport	
	                                Where ([ID] in (SELECT Report_ID from MainReport where [Landmark] like '%' + {{0}} + '%') or [ID] in (
	                                SELECT Report_ID from InfoReport where [Info_Details] Like '%' + {{0}} + '%') or [ID] IN (
	                                SELECT Report_ID from TripReport where [Start_Landmark] like '%' + {{0}} + '%' or [End_Landmark] like '%' + {{0}} + '%') or [ID] in
	                                (SELECT Report_ID from M2M_ReportCompact where [Name1] like '%' + {{0}} + '%' or [Name2] like '%' + {{0}} + '%' or [Name3] like '%' + {{0}} + '%')
                                    ) and ([TYPE] IN {1} or ([AlertFlag] is not null)) and ([AssetId] = {2}) and
	                                [DateTime_Actual] BETWEEN '{3}' and '{4}'
                            )
                                    SELECT t2.[ID], t2.[Device_ID], t2.[Type],t2.[HeaderString],t2.[DateTime_Received],
                                    t2.[Datetime_Actual], t2.[IsOldPositionFlag], t2.[NearestLocationStrings],t2.[SMSId],t2.[AssetID],t2.[DeleteFlag],t2.[AlertFlag],t2.[OtherInfo],t2.[DriverID]
                                    From LR t1 Inner Join dbo.LocationReport t2 on t1.[ID] = t2.[ID]
                                    WHERE (t1.Rw BETWEEN {5} and {6}) 
                                    ORDER BY t1.DateTime_Actual DESC";

                    // The type list is fixed to (1) in this branch, so reportFilters has no
                    // effect.
                    cmdSql = string.Format(cmdSql, new object[] { sLandmark, "(1)", AssetId.ToString(), dtStart.ToString("yyyy-MM-dd HH:mm:ss"), dtEnd.ToString("yyyy-MM-dd HH:mm:ss"), (nStartRow + 1).ToString(), (nStartRow + nNumberOfRecords).ToString() });
                }
                else
                {
                    cmdSql = @"WITH LR as
                            (
	                                SELECT ROW_NUMBER() OVER (ORDER BY [DateTime_Actual] Desc) AS Rw, [ID], [DateTime_Actual], [AssetId] 
	                                FROM LocationReport	
	                                Where ([ID] in (SELECT Report_ID from MainReport where [Landmark] like '%' + {{0}} + '%') or [ID] in (
	                                SELECT Report_ID from InfoReport where [Info_Details] Like '%' + {{0}} + '%') or [ID] IN (
	                                SELECT Report_ID from TripReport where [Start_Landmark] like '%' + {{0}} + '%' or [End_Landmark] like '%' + {{0}} + '%') or [ID] in
	                                (SELECT Report_ID from M2M_ReportCompact where [Name1] like '%' + {{0}} + '%' or [Name2] like '%' + {{0}} + '%' or [Name3] like '%' + {{0}} + '%')
                               ) and ([AssetId] = {1}) and
	                                [DateTime_Actual] BETWEEN '{2}' and '{3}'
                            )
                                    SELECT t2.[ID], t2.[Device_ID], t2.[Type],t2.[HeaderString],t2.[DateTime_Received],
                                    t2.[Datetime_Actual], t2.[IsOldPositionFlag], t2.[NearestLocationStrings],t2.[SMSId],t2.[AssetID],t2.[DeleteFlag],t2.[AlertFlag],t2.[OtherInfo],t2.[DriverID]
                                    From LR t1 Inner Join dbo.LocationReport t2 on t1.[ID] = t2.[ID]
                                    WHERE (t1.Rw BETWEEN {4} and {5}) 
                                    ORDER BY t1.DateTime_Actual DESC";

                    // Without a type condition, the indexes shift down by one: AssetId is {1} and
                    // the window bounds are {4} and {5}.
                    cmdSql = string.Format(cmdSql, new object[] { sLandmark, AssetId.ToString(), dtStart.ToString("yyyy-MM-dd HH:mm:ss"), dtEnd.ToString("yyyy-MM-dd HH:mm:ss"), (nStartRow + 1).ToString(), (nStartRow + nNumberOfRecords).ToString() });
                }

                List<LocationReport> lrs = new List<LocationReport>();

                if (nReportFilter > -1)
                {
                    // ExecuteQuery binds sLandmark, with null turned into an empty string, as the
                    // parameter for every {0} left in the text.
                    lrs = objLnkDataAccess.ExecuteQuery<LocationReport>(cmdSql, new object[] { sLandmark ?? string.Empty }).ToList();
                }
                else
                {
                    lrs = objLnkDataAccess.ExecuteQuery<LocationReport>(cmdSql, new object[] { sLandmark ?? string.Empty }).ToList();
                }

                foreach (LocationReport rpt in lrs)
                {
                    // TripReports, MainReports and InfoReports start empty before the switch below
                    // attaches a detail row.
                    rpt.TripReports.Clear();
                    rpt.MainReports.Clear();
                    rpt.InfoReports.Clear();

                    bool bIsGPRS = false;

                    // RefId mirrors Sequence when it has a value; IsGPRS is always false here.
                    if (rpt.Sequence.HasValue)
                        rpt.RefId = rpt.Sequence.Value;

                    rpt.IsGPRS = bIsGPRS;

                    EReportType ErType = (EReportType)rpt.Type;
                    
                    // DriverID is a DeviceDriver row ID. When that row is found, its DriverID and
                    // DriverName are copied onto the report.
                    if (rpt.DriverID.HasValue)
                    {
                        DeviceDriver objDriver = objLnkDataAccess.DeviceDrivers.Where(driver => driver.ID == rpt.DriverID.Value).FirstOrDefault();

                        if (objDriver != null)
                        {
                            rpt.DriverActualID = objDriver.DriverID;
                            rpt.DriverName = objDriver.DriverName;
                        }
                    }
                    switch (ErType)
                    {
                        case EReportType.Trip:
                            TripReport ltrips = objLnkDataAccess.GetTable<TripReport>().Where(trp => trp.Report_ID == rpt.ID).FirstOrDefault();

                            if (ltrips != null)
                                rpt.TripReports.Add(ltrips);
                            break;
                        case EReportType.Info:
                            InfoReport linfo = objLnkDataAccess.GetTable<InfoReport>().Where(inf => inf.Report_ID == rpt.ID).FirstOrDefault();

                            if (linfo != null)
                                rpt.InfoReports.Add(linfo);
                            break;
                        // LTFRBMessage reports receive no detail row, so the filter below drops
                        // them.
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            MainReport mreps = objLnkDataAccess.GetTable<MainReport>().Where(mn => mn.Report_ID == rpt.ID).FirstOrDefault();

                            if (mreps != null)
                            {
                                rpt.MainReports.Add(mreps);
                            }
                            else
                            {
                                M2M_ReportCompact m2mrptc = objLnkDataAccess.GetTable<M2M_ReportCompact>().Where(m2m => m2m.Report_ID == rpt.ID).FirstOrDefault();

                                if (m2mrptc != null)
                                    rpt.M2M_ReportCompacts.Add(m2mrptc);
                            }
                            break;
                    }
                }

                // Keeps only reports that received a detail row, so a page can hold fewer than
                // nNumberOfRecords reports. The page joining in the callers counts only the
                // reports actually returned.
                var outputLrs = lrs.Where(ls => ls.InfoReports.Count() > 0 || ls.MainReports.Count() > 0 || ls.TripReports.Count() > 0 || ls.M2M_ReportCompacts.Count() > 0);

                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                return outputLrs.ToList();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportAssetInBetweenDatesAndOtherFilterStatic: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        public IList<LocationReport> GetLocationReportDeviceInBetweenDatesAndOtherFilter(int DevId, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters)
        {
            try
            {
                // Device counterpart of the asset method above. It walks the contexts and shifts
                // the start row the same way, using the device static reader and total counter.
                var objDataAccessList = GetLocationReportDataAccess(dtStart, dtEnd);

                int totalNumberOfRecords = nNumberOfRecords;
                List<LocationReport> lst_locationReport = new List<LocationReport>();

                if (objDataAccessList.Count == 1)
                {
                    var lrs = GetLocationReportDeviceInBetweenDatesAndOtherFilterStatic(DevId, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters, objDataAccessList.FirstOrDefault());
                    lst_locationReport.AddRange(lrs);
                }
                else
                {
                    foreach (var objDataAccess in objDataAccessList)
                    {
                        int nTotalRecords = GetTotalRecordsLocationReportsDeviceBetweenDatesAndOtherFilterStatic(DevId, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters, objDataAccess);
                        int nCheckRequiredRecords = nTotalRecords - nStartRow;

                        if (nCheckRequiredRecords > 0)
                        {
                            var lrs = GetLocationReportDeviceInBetweenDatesAndOtherFilterStatic(DevId, nStartRow, nNumberOfRecords, dtStart, dtEnd, nReportFilter, sLandmark, reportFilters, objDataAccess);
                            // The count drops by the rows actually returned, as in the asset
                            // variant.
                            nNumberOfRecords -= lrs.Count;
                            lst_locationReport.AddRange(lrs);

                            if (lst_locationReport.Count >= totalNumberOfRecords)
                            {
                                lst_locationReport = lst_locationReport.OrderByDescending(x => { return x.DateTime_Actual; }).ToList();
                                break;
                            }
                        }
                        
                        // Each context's total is taken from the start row, clamped at 0, so later
                        // contexts read from the correct local offset.
                        nStartRow -= nTotalRecords;
                        if (nStartRow < 0)
                            nStartRow = 0;
                    }
                }
                
                return lst_locationReport;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportDeviceInBetweenDatesAndOtherFilter: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
    }
}
