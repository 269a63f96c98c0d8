/*
 * Reads pages of undeleted location reports for one asset or device within an inclusive date
 * window and fills each report with display fields: a reference number from its sequence, the
 * driver's name and id, named temperature readings, and its trip, main, info and compact detail
 * rows. The instance methods spread a request over the data contexts returned by
 * GetLocationReportDataAccess, one query per context. They carry the skip offset and the remaining
 * page length from one context to the next and stop once the page is full. The static methods do
 * the work against a single context, drop reports that have no detail rows, and set a one-minute
 * Expires header on the current web response. Every failure is logged and rethrown as a
 * FaultException with code DataReadError.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using System.Data.Linq.SqlClient;
using System.Data.Linq;
using System.Linq.Expressions;
using Pelvotra.M1.Configuration;
using System.Linq;
using Pelvotra.M1.Business;
using System.ServiceModel.Web;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark, IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        #region Static Methods
        /// <summary>
        /// Paged query for one asset against one context that the caller supplies. Skip and Take
        /// run after sorting by actual time and then received time, both descending, so reports
        /// with equal actual times stay in arrival order. Reports without detail rows are dropped
        /// after paging, so a page can hold fewer than nNumberOfRecords reports even when more
        /// matching rows exist.
        /// </summary>
        public static IList<LocationReport> GetLocationReportAssetStatic(int AssetID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                
                // Both date bounds are inclusive, and a DeleteFlag of null counts as not deleted.
                var ReportList = (from lrs in (objLnkDataAccess.GetTable<LocationReport>())
                                  where lrs.AssetId == AssetID && (lrs.DateTime_Actual >= dtStart && lrs.DateTime_Actual <= dtEnd) && (lrs.DeleteFlag == null || lrs.DeleteFlag == false)
                                  select lrs).OrderByDescending(o => o.DateTime_Actual).ThenByDescending(o => o.DateTime_Received).Skip(nStartRow).Take(nNumberOfRecords);


                // Enumerating the query runs it. Each report is then completed with its own
                // lookups: one driver query, plus one sensor query per stored reading.
                foreach (var rpt in ReportList)
                {
                    // Reports with an SMSId get RefId from Sequence when it has a value, and
                    // IsGPRS is set to false. Reports without an SMSId get an empty FullSMS
                    // instead.
                    if (rpt.SMSId != null)
                    {
                        bool IsGPRS = false;
                       
                        if (rpt.Sequence != null)
                        {
                            rpt.RefId = (int)rpt.Sequence;
                        }

                        rpt.IsGPRS = IsGPRS;
                    }
                    else
                        rpt.FullSMS = string.Empty;

                    // DriverID holds the key of a DeviceDrivers row. The lookup copies that row's
                    // DriverID and DriverName, and an unknown key leaves both fields as they were.
                    if (rpt.DriverID != null)
                    {
                        var mDriver = (from driver in objLnkDataAccess.DeviceDrivers
                                       where driver.ID == (int)rpt.DriverID
                                       select driver).FirstOrDefault();

                        if (mDriver != null)
                        {
                            rpt.DriverActualID = mDriver.DriverID;
                            rpt.DriverName = mDriver.DriverName;
                        }

                    }

                    // Each stored reading is matched to the TempSensors row whose ID equals its
                    // SensorID. Readings with no matching sensor are left out, and
                    // TempSensorsDisplay stays null when none match.
                    var tempsList = rpt.RL_LocationReport_TempSensors.ToList();
                    if (tempsList != null && tempsList.Count > 0)
                    {
                        foreach (var temp in tempsList)
                        {
                            var tempName = (from tempname in objLnkDataAccess.TempSensors
                                            where tempname.ID == temp.SensorID
                                            select tempname).FirstOrDefault();
                            if (tempName != null)
                            {
                                if (rpt.TempSensorsDisplay == null)
                                {
                                    rpt.TempSensorsDisplay = new List<TempSensor>();
                                }
                                TempSensor newTemp = new TempSensor();
                                newTemp.ID = tempName.ID;
                                newTemp.SensorID = tempName.SensorID;
                                newTemp.SensorName = tempName.SensorName;
                                newTemp.SensorValue = (int)temp.SensorValue;
                                rpt.TempSensorsDisplay.Add(newTemp);
                            }
                        }
                    }
                    // The four detail sets are loaded here, while the context is in use, so the
                    // filter below and the caller both see their rows.
                    rpt.TripReports.Load();
                    rpt.MainReports.Load();
                    rpt.InfoReports.Load();
                    rpt.M2M_ReportCompacts.Load();
                    
                   
                    // This runs after the lookup above, so when the DeviceDriver association is
                    // present, its name and id replace the values copied from the DeviceDrivers
                    // query.
                    if (rpt.DeviceDriver != null)
                    {
                       rpt.DriverName = rpt.DeviceDriver.DriverName;
                       rpt.DriverActualID = rpt.DeviceDriver.DriverID;
                    }
                }

                // Keeps only reports that have at least one trip, main, info or compact row.
                var finalReportList =
                        ReportList
                                       .Where(ls => ls.InfoReports.Count > 0 || ls.MainReports.Count > 0 || ls.TripReports.Count > 0 || ls.M2M_ReportCompacts.Count > 0);


                // The value is an HTTP date. The time is converted to UTC because the pattern
                // writes a literal GMT, and the invariant culture keeps day and month names in
                // English whatever the server culture.
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires",
              DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                return finalReportList.ToList();
            }
            catch (Exception ex)
            {
                // The client receives only the message, as the fault reason; the stack trace stays
                // in the log.
                _objMainLogging.Error("Error at MiveRio.GetLocationReportAssetStatic: " + ex.Message + " " + ex.StackTrace);
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new System.ServiceModel.FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Device query across several contexts. With one context, the page is read directly. With
        /// several, each context's count decides whether the remaining offset reaches into it.
        /// Example, assuming every report has detail rows: counts 30 and 50, nStartRow 20 and 20
        /// records. The first context gives its rows 20 to 29 (10 reports), nStartRow drops to 0
        /// and nNumberOfRecords to 10, and the second context supplies the other 10.
        /// </summary>
        public IList<LocationReport> GetLocationReportDevice(int DeviceID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, bool bIncludeAssetReport)
        {
            try
            {
                List<LINQ_SQL_CoreDataContext> objLnkDataAccess = GetLocationReportDataAccess(dtStart, dtEnd);

                List<LocationReport> reportsList = new List<LocationReport>();
                // The requested page length is kept here because nNumberOfRecords shrinks as
                // contexts contribute.
                int totalRecordsAllowed = nNumberOfRecords;

                if (objLnkDataAccess.Count == 1)
                {
                    IList<LocationReport> reports = GetLocationReportDeviceStatic(DeviceID, nStartRow, nNumberOfRecords, dtStart, dtEnd, bIncludeAssetReport, objLnkDataAccess.FirstOrDefault());
                    reportsList.AddRange(reports);
                }
                else
                {
                    foreach (LINQ_SQL_CoreDataContext objLnkData in objLnkDataAccess)
                    {
                        int cnt = GetTotalRecordsLocationReportsDeviceStatic(DeviceID, dtStart, dtEnd, objLnkData);
                        // r is the number of this context's rows left after the offset. Zero or
                        // less means the offset skips all of them, so no report query runs for
                        // this context.
                        int r = cnt - nStartRow;
                        if (r > 0)
                        {
                            IList<LocationReport> reports = GetLocationReportDeviceStatic(DeviceID, nStartRow, nNumberOfRecords, dtStart, dtEnd, bIncludeAssetReport, objLnkData);
                            // The next context is asked only for the number of reports still
                            // missing.
                            nNumberOfRecords -= reports.Count;
                            reportsList.AddRange(reports);

                            // Once the requested length is reached, the gathered reports are
                            // re-sorted newest first across contexts, and the remaining contexts
                            // are not visited.
                            if (reportsList.Count >= totalRecordsAllowed)
                            {
                                reportsList = reportsList.OrderByDescending(x => x.DateTime_Actual).ToList();
                                break;
                            }
                        }

                        // The offset moves past this context's rows and is floored at zero, so
                        // once it is used up, later contexts start from their first row. Example:
                        // nStartRow 40 with counts 30 and 50 skips the first context and starts
                        // the second at its row 10.
                        nStartRow -= cnt;
                        if (nStartRow < 0)
                            nStartRow = 0;
                    }
                }

                return reportsList;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportDevice: " + ex.Message + " " + ex.StackTrace);
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new System.ServiceModel.FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Single-context worker for GetLocationReportDevice. It repeats the steps of the asset
        /// version but selects reports by Device_ID.
        /// </summary>
        public static IList<LocationReport> GetLocationReportDeviceStatic(int DeviceID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, bool bIncludeAssetReport, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
               
                // Same inclusive window and deleted-flag rule as the asset query: newest actual
                // time first, with received time as tie-breaker.
                var ReportList = (from lrs in (objLnkDataAccess.GetTable<LocationReport>())
                                  where lrs.Device_ID == DeviceID && (lrs.DateTime_Actual >= dtStart && lrs.DateTime_Actual <= dtEnd) && (lrs.DeleteFlag == null || lrs.DeleteFlag == false)
                                  select lrs).OrderByDescending(o => o.DateTime_Actual).ThenByDescending(o => o.DateTime_Received).Skip(nStartRow).Take(nNumberOfRecords);

                foreach (var rpt in ReportList)
                {
                    // SMS reports take RefId from Sequence when it is set and get IsGPRS false;
                    // other reports get an empty FullSMS.
                    if (rpt.SMSId != null)
                    {
                        bool IsGPRS = false;
                     
                        if (rpt.Sequence != null)
                        {
                            rpt.RefId = (int)rpt.Sequence;
                        }

                        rpt.IsGPRS = IsGPRS;
                    }
                    else
                        rpt.FullSMS = string.Empty;

                    // Driver fields come from the DeviceDrivers row whose ID equals DriverID; if
                    // no row matches, they stay unchanged.
                    if (rpt.DriverID != null)
                    {
                        var mDriver = (from driver in objLnkDataAccess.DeviceDrivers
                                       where driver.ID == (int)rpt.DriverID
                                       select driver).FirstOrDefault();

                        if (mDriver != null)
                        {
                            rpt.DriverActualID = mDriver.DriverID;
                            rpt.DriverName = mDriver.DriverName;
                        }

                    }

                    // Readings whose sensor row is missing are skipped, and the display list is
                    // created only on the first match.
                    var tempsList = rpt.RL_LocationReport_TempSensors.ToList();
                    if (tempsList != null && tempsList.Count > 0)
                    {
                        foreach (var temp in tempsList)
                        {
                            var tempName = (from tempname in objLnkDataAccess.TempSensors
                                            where tempname.ID == temp.SensorID
                                            select tempname).FirstOrDefault();
                            if (tempName != null)
                            {
                                if (rpt.TempSensorsDisplay == null)
                                {
                                    rpt.TempSensorsDisplay = new List<TempSensor>();
                                }
                                TempSensor newTemp = new TempSensor();
                                newTemp.ID = tempName.ID;
                                newTemp.SensorID = tempName.SensorID;
                                newTemp.SensorName = tempName.SensorName;
                                newTemp.SensorValue = (int)temp.SensorValue;
                                rpt.TempSensorsDisplay.Add(newTemp);
                            }
                        }
                    }
                    // The detail sets are loaded so the filter at the end can count their rows.
                    rpt.TripReports.Load();
                    rpt.MainReports.Load();
                    rpt.InfoReports.Load();
                    rpt.M2M_ReportCompacts.Load();
                    // This is assigned after the DeviceDrivers lookup, so the association's values
                    // take precedence when it is present.
                    if (rpt.DeviceDriver != null)
                    {
                        rpt.DriverName = rpt.DeviceDriver.DriverName;
                        rpt.DriverActualID = rpt.DeviceDriver.DriverID;
                    }
                }

                // Reports with no detail rows of any of the four kinds are dropped after paging,
                // so the page can come back short.
                var finalReportList =
                        ReportList
                                       .Where(ls => ls.InfoReports.Count > 0 || ls.MainReports.Count > 0 || ls.TripReports.Count > 0 || ls.M2M_ReportCompacts.Count > 0);



                // Lets the response be cached for one minute, with the same date format as the
                // asset version.
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires",
               DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                return finalReportList.ToList();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetLocationReportDeviceStatic: " + ex.Message + " " + ex.StackTrace);
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new System.ServiceModel.FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Like GetLocationReportDevice, but limited to the listed report types and able to run in
        /// either time order. Per-context counts come from
        /// GetCountFilteredLocationReportDeviceStatic, so the offset carried across contexts uses
        /// the same type filter that selects the rows. isAscending is also passed to
        /// GetLocationReportDataAccess.
        /// </summary>
        public IList<LocationReport> GetFilteredLocationReportDevice(int DeviceID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, List<int> reportTypes, bool isAscending)
        {
            try
            {
                List<LINQ_SQL_CoreDataContext> objLnkDataAccess = GetLocationReportDataAccess(dtStart, dtEnd, isAscending);

                List<LocationReport> reportsList = new List<LocationReport>();
                int totalRecordsAllowed = nNumberOfRecords;

                if (objLnkDataAccess.Count == 1)
                {
                    IList<LocationReport> reports = GetFilteredLocationReportDeviceStatic(DeviceID, nStartRow, nNumberOfRecords, dtStart, dtEnd, reportTypes, isAscending, objLnkDataAccess.FirstOrDefault());
                    reportsList.AddRange(reports);
                }
                else
                {
                    foreach (LINQ_SQL_CoreDataContext objLnkData in objLnkDataAccess)
                    {
                        int cnt = GetCountFilteredLocationReportDeviceStatic(DeviceID, dtStart, dtEnd, reportTypes, objLnkData);
                        int r = cnt - nStartRow;
                        if (r > 0)
                        {
                            IList<LocationReport> reports = GetFilteredLocationReportDeviceStatic(DeviceID, nStartRow, nNumberOfRecords, dtStart, dtEnd, reportTypes, isAscending, objLnkData);
                            nNumberOfRecords -= reports.Count;
                            reportsList.AddRange(reports);

                            if (reportsList.Count >= totalRecordsAllowed)
                            {
                                // The final re-sort follows the requested direction, so the merged
                                // page keeps the order each context returned.
                                if (isAscending)
                                    reportsList = reportsList.OrderBy(x => x.DateTime_Actual).ToList();
                                else
                                    reportsList = reportsList.OrderByDescending(x => x.DateTime_Actual).ToList();

                                break;
                            }
                        }

                        // The offset is carried across contexts and floored at zero, as in
                        // GetLocationReportDevice.
                        nStartRow -= cnt;
                        if (nStartRow < 0)
                            nStartRow = 0;
                    }
                }

                return reportsList;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetFilteredLocationReportDevice: " + ex.Message + " " + ex.StackTrace);
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new System.ServiceModel.FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Unlike the two readers above, this one materializes the query with ToList before
        /// completing any report, so the detail filter at the end runs in memory over the loaded
        /// sets. The type list becomes part of the SQL condition through Contains.
        /// </summary>
        public static IList<LocationReport> GetFilteredLocationReportDeviceStatic(int DeviceID, int nStartRow, int nNumberOfRecords, DateTime dtStart, DateTime dtEnd, List<int> reportTypes, bool isAscending, LINQ_SQL_CoreDataContext objLnkDataAccess)
        {
            try
            {
                List<LocationReport> objResponse = null;

                // Ascending order puts the oldest actual time first, with received time ascending
                // as tie-breaker; the else branch is its exact mirror.
                if (isAscending)
                {
                    objResponse = (from lrs in (objLnkDataAccess.GetTable<LocationReport>())
                                   where lrs.Device_ID == DeviceID
                                   && reportTypes.Contains((int)lrs.Type)
                                   && (lrs.DateTime_Actual >= dtStart && lrs.DateTime_Actual <= dtEnd)
                                   && (lrs.DeleteFlag == null || lrs.DeleteFlag == false)
                                   select lrs).OrderBy(o => o.DateTime_Actual).ThenBy(o => o.DateTime_Received).Skip(nStartRow).Take(nNumberOfRecords).ToList();
                }
                else
                {
                    objResponse = (from lrs in (objLnkDataAccess.GetTable<LocationReport>())
                                   where lrs.Device_ID == DeviceID
                                   && reportTypes.Contains((int)lrs.Type)
                                   && (lrs.DateTime_Actual >= dtStart && lrs.DateTime_Actual <= dtEnd)
                                   && (lrs.DeleteFlag == null || lrs.DeleteFlag == false)
                                   select lrs).OrderByDescending(o => o.DateTime_Actual).ThenByDescending(o => o.DateTime_Received).Skip(nStartRow).Take(nNumberOfRecords).ToList();
                }

               
                foreach (var rpt in objResponse)
                {
                    

                    // SMS reports get RefId from Sequence when it is set, and IsGPRS false; others
                    // get an empty FullSMS.
                    if (rpt.SMSId != null)
                    {
                        bool IsGPRS = false;
                        
                        if (rpt.Sequence != null)
                        {
                            rpt.RefId = (int)rpt.Sequence;
                        }

                        rpt.IsGPRS = IsGPRS;
                    }
                    else
                        rpt.FullSMS = string.Empty;


                    // Driver name and id are copied from the matching DeviceDrivers row and
                    // replaced below when DeviceDriver is present.
                    if (rpt.DriverID != null)
                    {
                        var mDriver = (from driver in objLnkDataAccess.DeviceDrivers
                                       where driver.ID == (int)rpt.DriverID
                                       select driver).FirstOrDefault();

                        if (mDriver != null)
                        {
                            rpt.DriverActualID = mDriver.DriverID;
                            rpt.DriverName = mDriver.DriverName;
                        }

                    }

                    // Builds TempSensorsDisplay only from readings whose sensor row exists.
                    var tempsList = rpt.RL_LocationReport_TempSensors.ToList();
                    if (tempsList != null && tempsList.Count > 0)
                    {
                        foreach (var temp in tempsList)
                        {
                            var tempName = (from tempname in objLnkDataAccess.TempSensors
                                            where tempname.ID == temp.SensorID
                                            select tempname).FirstOrDefault();
                            if (tempName != null)
                            {
                                if (rpt.TempSensorsDisplay == null)
                                {
                                    rpt.TempSensorsDisplay = new List<TempSensor>();
                                }
                                TempSensor newTemp = new TempSensor();
                                newTemp.ID = tempName.ID;
                                newTemp.SensorID = tempName.SensorID;
                                newTemp.SensorName = tempName.SensorName;
                                newTemp.SensorValue = (int)temp.SensorValue;
                                rpt.TempSensorsDisplay.Add(newTemp);
                            }
                        }
                    }
                    // The detail sets are loaded for the filter below and for the returned
                    // reports.
                    rpt.TripReports.Load();
                    rpt.MainReports.Load();
                    rpt.InfoReports.Load();
                    rpt.M2M_ReportCompacts.Load();
                    if (rpt.DeviceDriver != null)
                    {
                        rpt.DriverName = rpt.DeviceDriver.DriverName;
                        rpt.DriverActualID = rpt.DeviceDriver.DriverID;
                    }

                }

                // Runs in memory over the page already read, so a page can come back shorter than
                // requested.
                var finalReportList = objResponse.Where(ls => ls.InfoReports.Count > 0 || ls.MainReports.Count > 0 || ls.TripReports.Count > 0 || ls.M2M_ReportCompacts.Count > 0);

                // Sets the same one-minute Expires header, in the same date format, as the other
                // readers.
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Expires",
               DateTime.Now.AddMinutes(1).ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                return finalReportList.ToList();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetFilteredLocationReportDeviceStatic: " + ex.Message + " " + ex.StackTrace);
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new System.ServiceModel.FaultCode("DataReadError"));
            }
        }

        /// <summary>
        /// Sums the per-context counts over every context GetLocationReportDataAccess returns for
        /// the window, using the same type filter as the paged reads. The order of the contexts
        /// does not affect the sum.
        /// </summary>
        public int GetCountFilteredLocationReportDevice(int DeviceID, DateTime dtStart, DateTime dtEnd, List<int> reportTypes)
        {
            try
            {
                List<LINQ_SQL_CoreDataContext> objLnkDataAccess = GetLocationReportDataAccess(dtStart, dtEnd);

                int totalRecordCount = 0;
                foreach (LINQ_SQL_CoreDataContext objLnkData in objLnkDataAccess)
                {
                    totalRecordCount += GetCountFilteredLocationReportDeviceStatic(DeviceID, dtStart, dtEnd, reportTypes, objLnkData);
                }

                return totalRecordCount;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetCountFilteredLocationReportDevice: " + ex.Message + " " + ex.StackTrace);
                throw new System.ServiceModel.FaultException(new System.ServiceModel.FaultReason(ex.Message), new System.ServiceModel.FaultCode("DataReadError"));
            }
        }
        #endregion

       
    }
}
