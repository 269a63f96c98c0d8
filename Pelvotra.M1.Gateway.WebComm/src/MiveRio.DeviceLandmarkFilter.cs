/*
 * Builds paged location-report lists for a device, filtered by date range, report type and a
 * landmark text search. The static query method formats raw SQL whose CTE numbers the matching
 * reports newest first and keeps one page of row numbers. It then attaches each report's driver
 * details and one child record chosen by its report type. Reports that end up with no child record
 * are dropped from the result. The asset variant runs its query against each data context returned
 * for the date range and concatenates the results. Two helpers prepare caller text before it is
 * placed into the SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using System.ServiceProcess;

using System.Configuration.Install;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Data;

using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using Pelvotra.M1.Security;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark, IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        #region Device Reports

        #region ILocationReportService Members

        /// <summary>
        /// DevId, dates and paging numbers are formatted into the SQL text, and sLandmark and
        /// reportFilters pass through EscapeSqlLiteral and SanitizeIdList first.
        /// </summary>
        public static IList<LocationReport> GetLocationReportDeviceInBetweenDatesAndOtherFilterStatic(int DevId, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark, string reportFilters, Pelvotra.M1.Core.LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                string sSQL = string.Empty;
                // The landmark is matched with LIKE '%text%' against main, info, trip and M2M
                // report fields, so a null or empty landmark does not narrow the search.
                string sSafeLandmark = EscapeSqlLiteral(sLandmark);

                // nReportFilter 1 limits report types to the reportFilters list, 0 keeps type 1 or
                // any report with an AlertFlag, and any other value applies no type filter, so its
                // placeholders are numbered one lower.
                if (nReportFilter == 1)
                {
                    sSQL = @"WITH LR as
                            (
	                                SELECT ROW_NUMBER() OVER (ORDER BY [DateTime_Actual] Desc) AS Rw, [ID], [DateTime_Actual], [Device_ID] 
	                                FROM LocationReport	
	                                Where ([ID] in (SELECT Report_ID from MainReport where [Landmark] like '%{0}%') or [ID] in (
	                                SELECT Report_ID from InfoReport where [Info_Details] Like '%{0}%') or [ID] IN (
	                                SELECT Report_ID from TripReport where [Start_Landmark] like '%{0}%' or [End_Landmark] like '%{0}%') or [ID] in
	                                (SELECT Report_ID from M2M_ReportCompact where [Name1] like '%{0}%' or [Name2] like '%{0}%' or [Name3] like '%{0}%')
                                    ) and ([TYPE] in ({1})) and ([Device_ID] = {2}) and
	                                [DateTime_Actual] BETWEEN '{3}' and '{4}'
                            )
                                    SELECT t2.[ID], t2.[Device_ID], t2.[Type],t2.[HeaderString],t2.[DateTime_Received],
                                    t2.[Datetime_Actual], t2.[IsOldPositionFlag], t2.[NearestLocationStrings],t2.[SMSId],t2.[AssetID],t2.[DeleteFlag],t2.[AlertFlag],t2.[OtherInfo], t2.[SequenceNumber], t2.[Sequence], t2.[DriverID]
                                    From LR t1 Inner Join dbo.LocationReport t2 on t1.[ID] = t2.[ID]
                                    WHERE (t1.Rw BETWEEN {5} and {6}) 
                                    ORDER BY t1.DateTime_Actual DESC";
                    // Paging is 1-based and inclusive. For example, nStartRow 20 and
                    // nNumberOfRecords 10 select row numbers 21 through 30, and dates use a
                    // yyyy-MM-dd HH:mm:ss format with inclusive BETWEEN.
                    sSQL = string.Format(sSQL, sSafeLandmark, SanitizeIdList(reportFilters), DevId.ToString(), dtStart.ToString("yyyy-MM-dd HH:mm:ss"), dtEnd.ToString("yyyy-MM-dd HH:mm:ss"), (nStartRow + 1).ToString(), (nStartRow + nNumberOfRecords).ToString());
                }
                else if (nReportFilter == 0)
                {
                    sSQL = @"WITH LR as
                            (
	                                SELECT ROW_NUMBER() OVER (ORDER BY [DateTime_Actual] Desc) AS Rw, [ID], [DateTime_Actual], [Device_ID] 
	                                FROM LocationReport	
	                                Where ([ID] in (SELECT Report_ID from MainReport where [Landmark] like '%{0}%') or [ID] in (
	                                SELECT Report_ID from InfoReport where [Info_Details] Like '%{0}%') or [ID] IN (
	                                SELECT Report_ID from TripReport where [Start_Landmark] like '%{0}%' or [End_Landmark] like '%{0}%') or [ID] in
	                                (SELECT Report_ID from M2M_ReportCompact where [Name1] like '%{0}%' or [Name2] like '%{0}%' or [Name3] like '%{0}%')
                                    ) and ([TYPE] in ({1}) or ([AlertFlag] is not null)) and ([Device_ID] = {2}) and
	                                [DateTime_Actual] BETWEEN '{3}' and '{4}'
                            )
                                    SELECT t2.[ID], t2.[Device_ID], t2.[Type],t2.[HeaderString],t2.[DateTime_Received],
                                    t2.[Datetime_Actual], t2.[IsOldPositionFlag], t2.[NearestLocationStrings],t2.[SMSId],t2.[AssetID],t2.[DeleteFlag],t2.[AlertFlag],t2.[OtherInfo], t2.[SequenceNumber], t2.[Sequence], t2.[DriverID]
                                    From LR t1 Inner Join dbo.LocationReport t2 on t1.[ID] = t2.[ID]
                                    WHERE (t1.Rw BETWEEN {5} and {6}) 
                                    ORDER BY t1.DateTime_Actual DESC";
                    sSQL = string.Format(sSQL, sSafeLandmark, "1", DevId.ToString(), dtStart.ToString("yyyy-MM-dd HH:mm:ss"), dtEnd.ToString("yyyy-MM-dd HH:mm:ss"), (nStartRow + 1).ToString(), (nStartRow + nNumberOfRecords).ToString());
                }
                else
                {
                    sSQL = @"WITH LR as
                            (
	                                SELECT ROW_NUMBER() OVER (ORDER BY [DateTime_Actual] Desc) AS Rw, [ID], [DateTime_Actual], [Device_ID] 
	                                FROM LocationReport	
	                                Where ([ID] in (SELECT Report_ID from MainReport where [Landmark] like '%{0}%') or [ID] in (
	                                SELECT Report_ID from InfoReport where [Info_Details] Like '%{0}%') or [ID] IN (
	                                SELECT Report_ID from TripReport where [Start_Landmark] like '%{0}%' or [End_Landmark] like '%{0}%') or [ID] in
	                                (SELECT Report_ID from M2M_ReportCompact where [Name1] like '%{0}%' or [Name2] like '%{0}%' or [Name3] like '%{0}%')
                                    ) and ([Device_ID] = {1}) and
	                                [DateTime_Actual] BETWEEN '{2}' and '{3}'
                            )
                                    SELECT t2.[ID], t2.[Device_ID], t2.[Type],t2.[HeaderString],t2.[DateTime_Received],
                                    t2.[Datetime_Actual], t2.[IsOldPositionFlag], t2.[NearestLocationStrings],t2.[SMSId],t2.[AssetID],t2.[DeleteFlag],t2.[AlertFlag],t2.[OtherInfo], t2.[SequenceNumber], t2.[Sequence], t2.[DriverID]
                                    From LR t1 Inner Join dbo.LocationReport t2 on t1.[ID] = t2.[ID]
                                    WHERE (t1.Rw BETWEEN {4} and {5}) 
                                    ORDER BY t1.DateTime_Actual DESC";
                    sSQL = string.Format(sSQL, sSafeLandmark, DevId.ToString(), dtStart.ToString("yyyy-MM-dd HH:mm:ss"), dtEnd.ToString("yyyy-MM-dd HH:mm:ss"), (nStartRow + 1).ToString(), (nStartRow + nNumberOfRecords).ToString());
                }

                // The result rows come back ordered by DateTime_Actual descending, matching the
                // order used for ROW_NUMBER.
                List<LocationReport> list = new List<LocationReport>();

                if (nReportFilter > -1)
                    list = objLnkDataAccess.ExecuteQuery<LocationReport>(sSQL).ToList<LocationReport>();
                else
                    list = objLnkDataAccess.ExecuteQuery<LocationReport>(sSQL).ToList<LocationReport>();

                bool isGPRS = false;

                foreach (LocationReport rpt in list)
                {
                    // The trip, main and info collections are cleared so each report carries only
                    // the single child attached below.
                    rpt.TripReports.Clear();
                    rpt.MainReports.Clear();
                    rpt.InfoReports.Clear();
                    isGPRS = false;

                    // RefId takes Sequence only when Sequence has a value, and otherwise keeps
                    // whatever it already held.
                    if (rpt.Sequence.HasValue == true)
                        rpt.RefId = rpt.Sequence.Value;

                    rpt.IsGPRS = isGPRS;

                    EReportType reportType = (EReportType)rpt.Type;

                    // Add driver info
                    if (rpt.DriverID != null)
                    {
                        DeviceDriver driver = objLnkDataAccess.DeviceDrivers.Where(drv => drv.ID == rpt.DriverID.Value).FirstOrDefault();
                        if (driver != null)
                        {
                            rpt.DriverActualID = driver.DriverID;
                            rpt.DriverName = driver.DriverName;
                        }
                    }

                    // Trip and Info reports load their matching child tables, LTFRBMessage loads
                    // none, and every other type tries MainReport first and falls back to
                    // M2M_ReportCompact.
                    switch (reportType)
                    {
                        case EReportType.Trip:
                            TripReport trip = objLnkDataAccess.GetTable<TripReport>().Where(trp => (trp.Report_ID == rpt.ID)).FirstOrDefault();
                            if (trip != null)
                                rpt.TripReports.Add(trip);
                            break;
                        case EReportType.Info:
                            InfoReport irpt = objLnkDataAccess.GetTable<InfoReport>().Where(inf => inf.Report_ID == rpt.ID).FirstOrDefault();
                            if (irpt != null)
                                rpt.InfoReports.Add(irpt);
                            break;
                        case EReportType.LTFRBMessage:
                            break;

                        default:
                            MainReport mReport = objLnkDataAccess.GetTable<MainReport>().Where(mn => (mn.Report_ID == rpt.ID)).FirstOrDefault();
                            if (mReport != null)
                                rpt.MainReports.Add(mReport);
                            else
                            {
                                M2M_ReportCompact m2mRpt = objLnkDataAccess.GetTable<M2M_ReportCompact>().Where(m2m => (m2m.Report_ID == rpt.ID)).FirstOrDefault();
                                if (m2mRpt != null)
                                    rpt.M2M_ReportCompacts.Add(m2mRpt);
                            }
                            break;
                    }
                }

                // Keeps only reports with at least one attached child, so a report with no child
                // row in any of these tables is left out.
                var listResults = from ls in list
                                  where (ls.InfoReports.Count > 0 || ls.MainReports.Count > 0 || ls.TripReports.Count > 0 || ls.M2M_ReportCompacts.Count > 0)
                                  select ls;

                // Sets an Expires header one minute ahead, formatted in GMT with the invariant
                // culture, so HTTP caches may reuse the response for that minute.
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1d).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));
                return listResults.ToList<LocationReport>();
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportDeviceInBetweenDatesAndOtherFilterStatic: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError")); 
            }
        }

        public IList<LocationReport> GetLocationReportAssetInBetweenDatesAndOtherFilterNoPaging(int AssetId, DateTime dtStart, DateTime dtEnd, int nReportFilter, string sLandmark)
        {
            try
            {
                // GetLocationReportDataAccess supplies the data contexts for the date range, and
                // each one is queried with the same arguments.
                List<Pelvotra.M1.Core.LINQ_SQL_CoreDataContext> lnkDataAccessList = GetLocationReportDataAccess(dtStart, dtEnd);

                List<LocationReport> listResults = new List<LocationReport>();

                foreach (Pelvotra.M1.Core.LINQ_SQL_CoreDataContext lnkDataAccess in lnkDataAccessList)
                {
                    IList<LocationReport> iResults = MiveRio.GetLocationReportAssetInBetweenDatesAndOtherFilterNoPagingStatic(AssetId, dtStart, dtEnd, nReportFilter, sLandmark, lnkDataAccess);
                    // Results are appended in context order with no re-sorting across contexts.
                    listResults.AddRange(iResults);
                }

                return listResults;
            }
            catch (Exception e)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportAssetInBetweenDatesAndOtherFilterNoPaging: " + e.Message + " " + e.StackTrace);
                throw new FaultException(new FaultReason(e.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Doubles single quotes so the text stays inside a quoted SQL literal; for example, O'Neil
        /// becomes O''Neil, and null becomes an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Keeps only digits, commas, spaces and hyphens, so "1,2;x" becomes "1,2", while null is
        /// returned unchanged.
        /// </summary>
        private static string SanitizeIdList(string value)
        {
            if (value == null)
                return null;

            return new string(value.Where(c => char.IsDigit(c) || c == ',' || c == ' ' || c == '-').ToArray());
        }
    }
}
