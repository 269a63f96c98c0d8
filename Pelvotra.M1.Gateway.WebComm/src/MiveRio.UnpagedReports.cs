/*
 * Serves location-report reads for the web gateway: counts and unpaged lists of a device's or
 * asset's reports whose DateTime_Actual lies in an inclusive range, leaving out rows whose
 * DeleteFlag is true. Each instance method that spans a date range asks
 * GetLocationReportDataAccess for a list of data contexts and calls the matching static method
 * once per context. It then joins the lists or adds up the counts in that list order. The static
 * methods take the context as a parameter and do the querying, and they log through the shared
 * static logger and rethrow failures as a FaultException with code DataReadError. The two M2M
 * analog lookups at the end have no such wrapping. Several methods add to the current outgoing web
 * response an Expires header set one minute ahead in UTC and written as an HTTP date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Linq.Expressions;

using System.ServiceModel;
using System.ServiceModel.Web;

using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using Pelvotra.M1.Security;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Communication;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService,
        IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService,
        IZoneService, ICustomLandmark, IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        #region Static Methods

        /// <summary>
        /// Counts one device's non-deleted reports whose Type is in reportTypes and whose
        /// DateTime_Actual lies between dtStart and dtEnd, both ends included, in the single
        /// context given. The Count runs on the query, so no report rows are loaded. Unlike
        /// GetTotalRecordsLocationReportsDeviceStatic, it also filters by Type.
        /// </summary>
        public static Int32 GetCountFilteredLocationReportDeviceStatic(Int32 DeviceID, DateTime dtStart, DateTime dtEnd, List<int> reportTypes,
            LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                // A null DeleteFlag counts as not deleted, so only rows explicitly flagged true
                // are excluded.
                Int32 nCount = objLnkDataAccess.GetTable<LocationReport>().Where(lrs => lrs.Device_ID == DeviceID &&
                                                                                        reportTypes.Contains(lrs.Type) &&
                                                                                        lrs.DateTime_Actual >= dtStart &&
                                                                                        lrs.DateTime_Actual <= dtEnd &&
                                                                                        (lrs.DeleteFlag == null || lrs.DeleteFlag == false)
                                                                                        ).Count();

                //Add so client it will not cache the resturned message
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                return nCount;
            }
            catch (Exception E)
            {
                _objMainLogging.Error("Error at MiveRio.GetCountFilteredLocationReportDeviceStatic: " + E.Message + " " + E.StackTrace);
                // Only the exception's message reaches the client, inside a fault with code
                // DataReadError; the stack trace goes to the log alone.
                throw new FaultException(new FaultReason(E.Message), new FaultCode("DataReadError"));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Unlike the device variant, this reads only the instance's own _objLnkDataAccess context,
        /// not the per-range contexts. It attaches a detail row to each report before returning.
        /// Reports come newest first by DateTime_Actual, with ties broken by DateTime_Received,
        /// newest first.
        /// </summary>
        public IList<LocationReport> GetLocationReportAssetNoPaging(Int32 AssetID, DateTime dtStart, DateTime dtEnd)
        {
            try
            {
                InitializeDataAccess();
                var lrsQuery = _objLnkDataAccess.GetTable<LocationReport>().Where<LocationReport>(lrs =>  lrs.AssetId == AssetID &&
                                                                 lrs.DateTime_Actual >= dtStart &&
                                                                 lrs.DateTime_Actual <= dtEnd &&
                                                                 (lrs.DeleteFlag == null || lrs.DeleteFlag == false)
                                                                 ).OrderByDescending(o => o.DateTime_Actual).ThenByDescending(o => o.DateTime_Received);

                // Enumerating the query runs it, and each report then needs its own detail lookup.
                // For N reports that is up to 2N + 1 queries, because other types may also try the
                // M2M table.
                foreach (LocationReport rpt in lrsQuery)
                {
                    EReportType enumReportType = (EReportType)rpt.Type;
                    Boolean bIsGPRS = false;
                    // When Sequence has a value it is copied into RefId; otherwise RefId keeps
                    // whatever the entity already held.
                    if (rpt.Sequence.HasValue)
                        rpt.RefId = rpt.Sequence.Value;

                    // IsGPRS is always set to false here, because bIsGPRS is never changed after
                    // it is declared.
                    rpt.IsGPRS = bIsGPRS;
                    // The report's Type picks the detail table to search, matched on Report_ID
                    // equal to the report's ID; only the first match is attached.
                    switch (enumReportType)
                    {
                        case EReportType.Trip:
                            TripReport TempTripRpt = _objLnkDataAccess.GetTable<TripReport>().Where(trp => trp.Report_ID == rpt.ID).FirstOrDefault();
                            if (TempTripRpt != null)
                                rpt.TripReports.Add(TempTripRpt);
                            break;
                        case EReportType.Info:
                            InfoReport TempInfoRpt = _objLnkDataAccess.GetTable<InfoReport>().Where(inf => inf.Report_ID == rpt.ID).FirstOrDefault();
                            if (TempInfoRpt != null)
                                rpt.InfoReports.Add(TempInfoRpt);
                            break;
                        // LTFRBMessage reports get no detail row at all.
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            // Any other type first looks for a MainReport and falls back to
                            // M2M_ReportCompact only when none exists, so this code attaches at
                            // most one of the two.
                            MainReport TempMainRpt = _objLnkDataAccess.GetTable<MainReport>().Where(mn => mn.Report_ID == rpt.ID).FirstOrDefault();
                            if (TempMainRpt != null)
                            {
                                rpt.MainReports.Add(TempMainRpt);
                            }
                            else
                            {
                                M2M_ReportCompact TempMainRptM2M = _objLnkDataAccess.GetTable<M2M_ReportCompact>().Where(m2m => m2m.Report_ID == rpt.ID).FirstOrDefault();
                                if (TempMainRptM2M != null)
                                    rpt.M2M_ReportCompacts.Add(TempMainRptM2M);
                            }
                            break;
                    }
                }

                //Add so client it will not cache the resturned message
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                //Return the generated LocationReport;
                return lrsQuery.OrderByDescending(o => o.DateTime_Actual).ToList<LocationReport>();
            }
            catch (Exception E)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportAssetNoPaging: " + E.Message + " " + E.StackTrace);
                throw new FaultException(new FaultReason(E.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Joins results from every context GetLocationReportDataAccess returns for the range. Each
        /// context's block is sorted newest first, but the blocks are simply appended in list order
        /// and the whole list is not sorted again.
        /// </summary>
        public IList<LocationReport> GetLocationReportDeviceNoPaging(Int32 DeviceID, DateTime dtStart, DateTime dtEnd, Boolean bIncludeAssetReport)
        {
            try
            {
                List<LINQ_SQL_CoreDataContext> lstOLinqSQL = GetLocationReportDataAccess(dtStart, dtEnd);
                List<LocationReport> lstLR = new List<LocationReport>();
                foreach(LINQ_SQL_CoreDataContext objCoreDataContext in lstOLinqSQL)
                {
                    IList<LocationReport> lstTempLR = GetLocationReportDeviceNoPagingStatic(DeviceID, dtStart, dtEnd, bIncludeAssetReport, objCoreDataContext);

                    lstLR.AddRange(lstTempLR);
                }

                return lstLR;
            }
            catch (Exception E)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportDeviceNoPaging: " + E.Message + " " + E.StackTrace);
                throw new FaultException(new FaultReason(E.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Returns a device's non-deleted reports in the range, newest first, and drops any report
        /// that lacks the detail rows its Type needs. Unlike the asset variant, it queries no
        /// detail tables itself and checks the entity's TripReports, InfoReports, MainReports and
        /// M2M_ReportCompacts collections.
        /// </summary>
        public static IList<LocationReport> GetLocationReportDeviceNoPagingStatic(Int32 DeviceID, DateTime dtStart, DateTime dtEnd, Boolean bIncludeAssetReport, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                var lrsQuery = objLnkDataAccess.GetTable<LocationReport>().Where<LocationReport>(lrs => lrs.Device_ID == DeviceID &&
                                                                 lrs.DateTime_Actual >= dtStart &&
                                                                 lrs.DateTime_Actual <= dtEnd &&
                                                                 (lrs.DeleteFlag == null || lrs.DeleteFlag == false)
                                                                 ).OrderByDescending(o => o.DateTime_Actual).ThenByDescending(o => o.DateTime_Received);

                List<LocationReport> lstReports = new List<LocationReport>();
                foreach (LocationReport rpt in lrsQuery)
                {
                    EReportType enumReportType = (EReportType)rpt.Type;
                    Boolean bIsGPRS = false;
                    if (rpt.Sequence.HasValue)
                        rpt.RefId = rpt.Sequence.Value;

                    rpt.IsGPRS = bIsGPRS;
                    // Rules by Type: Trip needs at least one TripReport and Info at least one
                    // InfoReport. LTFRBMessage is always kept. Any other type needs a MainReport
                    // or, failing that, an M2M_ReportCompact. Example: a Trip report with no
                    // TripReports hits continue and never reaches lstReports.
                    switch (enumReportType)
                    {
                        case EReportType.Trip:
                            if (rpt.TripReports.Count() <= 0)
                                continue;
                            break;
                        case EReportType.Info:
                            if (rpt.InfoReports.Count() <= 0)
                                continue;
                            break;
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            if (rpt.MainReports.Count() <= 0)
                            {
                                if (rpt.M2M_ReportCompacts.Count() <= 0)
                                    continue;
                            }
                            break;
                    }
                    // Only reports that passed their type's check get here, because continue
                    // inside the switch moves straight on to the next report.
                    lstReports.Add(rpt);
                }

                return lstReports;
            }
            catch (Exception E)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportDeviceNoPagingStatic: " + E.Message + " " + E.StackTrace);
                throw new FaultException(new FaultReason(E.Message), new FaultCode("DataReadError"));
            }
        }


        /// <summary>
        /// Looks up one inbound SMS by Msg_ID in the communication context _objLnkCommDataAccess,
        /// not the report context. Returns its text and fills the out parameters with its
        /// MessageNumber (0 when null) and whether its SequenceNumber equals 3.
        /// </summary>
        public String GetFullStringMessage(Int32 smsID, out Boolean bIsGprs, out Int32 nMsgId)
        {
            try
            {
                InitializeDataAccess();
                InboundSMS isms = _objLnkCommDataAccess.GetTable<InboundSMS>().Where<InboundSMS>(insms => insms.Msg_ID == smsID).FirstOrDefault();
                //Add so client it will not cache the resturned message
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));
                // A missing message is not an error: the caller gets an empty string, nMsgId 0 and
                // bIsGprs false, and the Expires header has already been added.
                if (isms != null)
                {
                    nMsgId = isms.MessageNumber.HasValue ? isms.MessageNumber.Value : 0;
                    // True only when SequenceNumber is present and exactly 3; a null or any other
                    // value gives false.
                    bIsGprs = isms.SequenceNumber.HasValue && isms.SequenceNumber.Value == 3;
                    return isms.MessageText;
                }
                nMsgId = 0;
                bIsGprs = false;
                return String.Empty;
            }
            catch (Exception E)
            {
                _objMainLogging.Error("Error at MiveRio.GetFullStringMessage: " + E.Message + " " + E.StackTrace);
                bIsGprs = false;
                nMsgId = 0;
                throw new FaultException(new FaultReason(E.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Adds up the per-context asset counts for the range; for example, if two contexts return
        /// 12 and 5, the result is 17.
        /// </summary>
        public Int32 GetTotalRecordsLocationReportsAsset(Int32 AssetID, DateTime dtStart, DateTime dtEnd)
        {
            try
            {
                List<LINQ_SQL_CoreDataContext> lstOLinqSQL = GetLocationReportDataAccess(dtStart, dtEnd);
                Int32 nCount = 0;
                foreach (LINQ_SQL_CoreDataContext objCoreDataContext in lstOLinqSQL)
                {
                    // Each static call also adds its own Expires header to the same response, once
                    // per context.
                    nCount += GetTotalRecordsLocationReportsAssetStatic(AssetID, dtStart, dtEnd, objCoreDataContext);
                }
                return nCount;
            }
            catch (Exception E)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsLocationReportsAsset: " + E.Message + " " + E.StackTrace);
                throw new FaultException(new FaultReason(E.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Counts one asset's non-deleted reports in the inclusive range in a single context; the
        /// ordering on the query does not change the count.
        /// </summary>
        public static Int32 GetTotalRecordsLocationReportsAssetStatic(Int32 AssetID, DateTime dtStart, DateTime dtEnd,
            LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                var lrsQuery = objLnkDataAccess.GetTable<LocationReport>().Where<LocationReport>(lrs => lrs.AssetId == AssetID &&
                                                                 lrs.DateTime_Actual >= dtStart &&
                                                                 lrs.DateTime_Actual <= dtEnd &&
                                                                 (lrs.DeleteFlag == null || lrs.DeleteFlag == false)
                                                                 ).OrderByDescending(o => o.DateTime_Actual).ThenByDescending(o => o.DateTime_Received);

                //Add so client it will not cache the resturned message
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                return lrsQuery.Count<LocationReport>();
            }
            catch (Exception E)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsLocationReportsAssetStatic: " + E.Message + " " + E.StackTrace);
                throw new FaultException(new FaultReason(E.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Device counterpart of GetTotalRecordsLocationReportsAsset, adding up the per-context
        /// device counts in the same way.
        /// </summary>
        public Int32 GetTotalRecordsLocationReportsDevice(Int32 DeviceID, DateTime dtStart, DateTime dtEnd)
        {
            try
            {
                List<LINQ_SQL_CoreDataContext> lstOLinqSQL = GetLocationReportDataAccess(dtStart, dtEnd);
                Int32 nCount = 0;
                foreach (LINQ_SQL_CoreDataContext objCoreDataContext in lstOLinqSQL)
                {
                    nCount += GetTotalRecordsLocationReportsDeviceStatic(DeviceID, dtStart, dtEnd, objCoreDataContext);
                }
                return nCount;
            }
            catch (Exception E)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsLocationReportsDevice: " + E.Message + " " + E.StackTrace);
                throw new FaultException(new FaultReason(E.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Same count as the asset static method but filtered by Device_ID. Unlike
        /// GetCountFilteredLocationReportDeviceStatic, it applies no Type filter.
        /// </summary>
        public static Int32 GetTotalRecordsLocationReportsDeviceStatic(Int32 DeviceID, DateTime dtStart, DateTime dtEnd,
            LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                var lrsQuery = objLnkDataAccess.GetTable<LocationReport>().Where<LocationReport>(lrs => lrs.Device_ID == DeviceID &&
                                                                 lrs.DateTime_Actual >= dtStart &&
                                                                 lrs.DateTime_Actual <= dtEnd &&
                                                                 (lrs.DeleteFlag == null || lrs.DeleteFlag == false)
                                                                 ).OrderByDescending(o => o.DateTime_Actual).ThenByDescending(o => o.DateTime_Received);

                //Add so client it will not cache the resturned message
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                return lrsQuery.Count<LocationReport>();
            }
            catch (Exception E)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsLocationReportsDeviceStatic: " + E.Message + " " + E.StackTrace);
                throw new FaultException(new FaultReason(E.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Joins the per-context results of GetLocationReportAssetInBetweenDatesStatic in context
        /// order, with no sorting or removal of duplicates after the merge.
        /// </summary>
        public IList<LocationReport> GetLocationReportAssetInBetweenDates(Int32 AssetId, DateTime dtStart, DateTime dtEnd)
        {
            try
            {
                List<LINQ_SQL_CoreDataContext> lstOLinqSQL = GetLocationReportDataAccess(dtStart, dtEnd);
                List<LocationReport> lstLR = new List<LocationReport>();
                foreach (LINQ_SQL_CoreDataContext objCoreDataContext in lstOLinqSQL)
                {
                    IList<LocationReport> lstTempLR = GetLocationReportAssetInBetweenDatesStatic(AssetId, dtStart, dtEnd, objCoreDataContext);
                    lstLR.AddRange(lstTempLR);
                }
                return lstLR;
            }
            catch (Exception E)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportAssetInBetweenDates: " + E.Message + " " + E.StackTrace);
                throw new FaultException(new FaultReason(E.Message), new FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Finds the latest non-deleted report of Type 1000 or 1001 for the device at or before dt,
        /// or null if there is none, then loads its M2M_ReportCompacts so the returned entity
        /// carries them. It runs only against _objLnkDataAccess and has no try block, so exceptions
        /// reach the caller unlogged and unwrapped.
        /// </summary>
        public LocationReport GetM2MAnalogReportBefore(Int32 deviceId, DateTime dt)
        {
            InitializeDataAccess();
            var lrs = _objLnkDataAccess.GetTable<LocationReport>().Where(pLrs => pLrs.Device_ID == deviceId && pLrs.DateTime_Actual <= dt && (pLrs.Type == 1000 || pLrs.Type == 1001) && (pLrs.DeleteFlag == null || pLrs.DeleteFlag == false)).OrderByDescending(o => o.DateTime_Actual).FirstOrDefault<LocationReport>();
            if (lrs != null)
            {
                lrs.M2M_ReportCompacts.Load();
            }

            return lrs;
        }

        /// <summary>
        /// Mirror of GetM2MAnalogReportBefore: ascending order picks the earliest matching report
        /// at or after dt. A report stamped exactly at dt is returned by both methods.
        /// </summary>
        public LocationReport GetM2MAnalogReportAfter(Int32 deviceId, DateTime dt)
        {
            InitializeDataAccess();
            var lrs = _objLnkDataAccess.GetTable<LocationReport>().Where(pLrs => pLrs.Device_ID == deviceId && pLrs.DateTime_Actual >= dt && (pLrs.Type == 1000 || pLrs.Type == 1001) && (pLrs.DeleteFlag == null || pLrs.DeleteFlag == false)).OrderBy(o => o.DateTime_Actual).FirstOrDefault<LocationReport>();
            if (lrs != null)
            {
                lrs.M2M_ReportCompacts.Load();
            }

            return lrs;
        }
        #endregion
    }
}
