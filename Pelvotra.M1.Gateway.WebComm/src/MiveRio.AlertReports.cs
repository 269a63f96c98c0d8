/*
 * Serves alert location reports and keeps the per-device latest-report pointers consistent when a
 * report is deleted. Deletion sets DeleteFlag through the LINQ context, then uses a plain
 * SqlConnection to repoint DeviceLatestReport rows that referenced the report. The two alert
 * readers page newest-first over non-deleted reports with AlertFlag true, attach each report's
 * detail row by its EReportType, and set a one-minute Expires header on the web response. The two
 * count methods give totals over the asset and device filters for paging. Failures are logged with
 * their stack trace and rethrown as DataReadError faults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Pelvotra.M1.Security;
using Pelvotra.M1.Core;
using System.ServiceModel.Discovery;
using Pelvotra.M1.Configuration;
using System.Collections;
using NLog;
using System.ServiceModel.Web;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio : IDeviceService, IDeviceGroupService, ILocationReportService, IRL_Modem_Device_Service, ISystemService, IZoneService,
                ICustomLandmark, IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        #region LocationReports
        public void DeleteLocationReport(int nReportID)
        {
            try
            {
                InitializeDataAccess();
                string nDeviceID = string.Empty;
                // A missing report is not treated as an error here: nothing is flagged and
                // nDeviceID stays empty.
                LocationReport objLocRp = _objLnkDataAccess.LocationReports.Where(lrp => lrp.ID == nReportID).FirstOrDefault();
                if (objLocRp != null)
                {
                    nDeviceID = objLocRp.Device_ID.ToString();
                    // The row is kept and only marked deleted; the readers in this class treat
                    // DeleteFlag false or null as a live report.
                    objLocRp.DeleteFlag = true;
                    // Committed before the pointer repair below, so the flag is already stored
                    // when replacement reports are looked up.
                    _objLnkDataAccess.SubmitChanges();
                }
                // The LINQ context reference is dropped here; the rest of the method works through
                // its own SqlConnection.
                _objLnkDataAccess = null;
                // Find the device, and update the report IDs  to the latest valid ones.
                using (SqlConnection conn = new SqlConnection(getConnectionString()))
                {
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                    // Finds latest-report rows that point at the deleted report through either
                    // pointer column.
                    string objSql = @"SELECT * from DeviceLatestReport WHERE LastLocationReportID = @ReportID or LastReportReceivedID = @ReportID;";
                    SqlCommand objCmd = new SqlCommand(objSql, conn);
                    objCmd.Parameters.AddWithValue("@ReportID", nReportID);
                    SqlDataReader objRd = objCmd.ExecuteReader();
                    string nDevID = string.Empty;
                    string nCurrentLocationID = string.Empty;
                    string nLastReportReceivedID = string.Empty;
                    // If several rows match, the values from the last row read are the ones kept.
                    while (objRd.Read())
                    {
                        nDevID = objRd[0].ToString(); // DevID
                        nCurrentLocationID = objRd[2].ToString(); //DeviceLatestReport.LastLocationReportID
                        nLastReportReceivedID = objRd[3].ToString(); //DeviceLatestReport.LastReportReceivedID
                    }
                    // The reader is closed before the same connection is reused for the UPDATE
                    // commands below.
                    objRd.Close();
                    string objInsert = string.Empty;

                    // A DBNull column reads as an empty string, and so does a column when no row
                    // matched, so in both cases the pointer is recomputed too. Example: deleting
                    // report 500 with LastLocationReportID 500 and LastReportReceivedID 510 runs
                    // only this first update.
                    if (nReportID.ToString() == nCurrentLocationID || nCurrentLocationID == string.Empty)
                    {
                        // GetCurrentLocationDevice supplies the replacement; when it returns null,
                        // the stored pointer is left as it is.
                        LocationReport rp = GetCurrentLocationDevice(int.Parse(nDeviceID.ToString()));
                        if (rp != null)
                        {
                            objInsert = "UPDATE DeviceLatestReport SET [LastLocationReportID] = @ReportID WHERE [Device_ID] = @DeviceID";
                            SqlCommand objCmd2 = new SqlCommand(objInsert, conn);
                            objCmd2.Parameters.AddWithValue("@ReportID", rp.ID);
                            objCmd2.Parameters.AddWithValue("@DeviceID", int.Parse(nDeviceID));
                            objCmd2.ExecuteNonQuery();
                        }
                    }
                    // The same rule applies to the last-received pointer, with GetLastReport as
                    // the replacement source.
                    if (nReportID.ToString() == nLastReportReceivedID || nLastReportReceivedID == string.Empty)
                    {

                        LocationReport rpt = GetLastReport(int.Parse(nDeviceID.ToString()));
                        if (rpt != null)
                        {
                            objInsert = "UPDATE DeviceLatestReport SET [LastReportReceivedID] = @ReportID WHERE [Device_ID] = @DeviceID";
                            SqlCommand objCmd2 = new SqlCommand(objInsert, conn);
                            objCmd2.Parameters.AddWithValue("@ReportID", rpt.ID);
                            objCmd2.Parameters.AddWithValue("@DeviceID", int.Parse(nDeviceID));
                            objCmd2.ExecuteNonQuery();
                        }
                    }
                    if (conn.State != System.Data.ConnectionState.Closed) conn.Close();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.DeleteLocationReport: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }

        #endregion
        #region LocationReportsAlert

        public IList<LocationReport> GetAlertLocationReportAsset(int AssetID, int nStartRow, int nNumberOfRecords)
        {
            System.Diagnostics.Debug.WriteLine(this.GetType().ToString());
            try
            {
                InitializeDataAccess();
                // Sorting happens before paging. With nStartRow 20 and nNumberOfRecords 10, this
                // selects the 21st to 30th newest alerts of the asset. The query is still deferred
                // and runs when the loop below enumerates it.
                IQueryable<LocationReport> objLocRpList = _objLnkDataAccess.GetTable<LocationReport>().Where(lrs => lrs.AssetId == AssetID && (lrs.DeleteFlag == false || lrs.DeleteFlag == null) && (lrs.AlertFlag == true)).OrderByDescending(o => o.DateTime_Actual).Skip(nStartRow).Take(nNumberOfRecords);

                #region Init Fields
                foreach (LocationReport rpt in objLocRpList)
                {
                    // Type is cast straight to EReportType. Every value other than Trip, Info and
                    // LTFRBMessage takes the default branch.
                    EReportType nReportType = (EReportType)rpt.Type;
                    Boolean nIsGprs = false;
                    // RefId mirrors Sequence when it has a value; IsGPRS is always false in this
                    // method.
                    if (rpt.Sequence != null) { rpt.RefId = rpt.Sequence.Value; }
                    rpt.IsGPRS = nIsGprs;
                    #region Types
                    switch (nReportType)
                    {
                        case EReportType.Trip:
                            TripReport tp = _objLnkDataAccess.GetTable<TripReport>().Where(trp => trp.Report_ID == rpt.ID).FirstOrDefault();
                            // At most one TripReport is looked up per report, matched by
                            // Report_ID.
                            rpt.TripReports.Add(tp);
                            break;
                        case EReportType.Info:
                            InfoReport inf = _objLnkDataAccess.GetTable<InfoReport>().Where(ir => ir.Report_ID == rpt.ID).FirstOrDefault();
                            rpt.InfoReports.Add(inf);
                            break;
                        // LTFRBMessage reports get no detail row.
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            // Any other type tries MainReport first and falls back to
                            // M2M_ReportCompact. When neither exists, nothing is attached.
                            MainReport mn = _objLnkDataAccess.GetTable<MainReport>().Where(mr => mr.Report_ID == rpt.ID).FirstOrDefault();
                            if (mn != null)
                            {
                                rpt.MainReports.Add(mn);
                            }
                            else
                            {
                                M2M_ReportCompact m2m = _objLnkDataAccess.GetTable<M2M_ReportCompact>().Where(mc => mc.Report_ID == rpt.ID).FirstOrDefault();
                                if (m2m != null)
                                {
                                    rpt.M2M_ReportCompacts.Add(m2m);
                                }
                            }
                            break;
                    }
                    #endregion
                }
                // Lets clients and proxies cache the response for one minute. The invariant
                // culture keeps day and month names in the English HTTP date form whatever the
                // server locale.
                WebOperationContext.Current.OutgoingResponse.Headers.Add(
                             "Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString(
                                      "ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                // Enumerating the query again sends it to the database a second time, with the
                // descending sort applied over the paged rows.
                return objLocRpList.OrderByDescending(o => o.DateTime_Actual).ToList<LocationReport>();
                #endregion
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAlertLocationReportAsset: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

        }

        public IList<LocationReport> GetAlertLocationReportDevice(int DevID, int nStartRow, int nNumberOfRecords)
        {
            System.Diagnostics.Debug.WriteLine(this.GetType().ToString());

            try
            {
                InitializeDataAccess();
                // Same paging as the asset variant, with DateTime_Received breaking ties between
                // reports that share an actual time.
                IQueryable<LocationReport> objLocRpList = _objLnkDataAccess.GetTable<LocationReport>().Where(lrs => lrs.Device_ID == DevID && (lrs.DeleteFlag == false || lrs.DeleteFlag == null) && (lrs.AlertFlag == true)).OrderByDescending(o => o.DateTime_Actual).ThenByDescending(o => o.DateTime_Received).Skip(nStartRow).Take(nNumberOfRecords);

                #region Init Fields
                foreach (LocationReport rpt in objLocRpList)
                {
                    EReportType nReportType = (EReportType)rpt.Type;
                    // DriverID holds a DeviceDriver row ID. When that row exists, its DriverID and
                    // DriverName are copied onto the report; otherwise both stay unset.
                    if (rpt.DriverID != null)
                    {
                        DeviceDriver drv = _objLnkDataAccess.DeviceDrivers.Where(driver => driver.ID == rpt.DriverID.Value).FirstOrDefault();
                        if (drv != null)
                        {
                            rpt.DriverActualID = drv.DriverID;
                            rpt.DriverName = drv.DriverName;
                        }
                    }
                    #region Temp Sensors
                    // Each relation row pairs a sensor with the value recorded for this report.
                    List<RL_LocationReport_TempSensor> objRLTmpList = rpt.RL_LocationReport_TempSensors.ToList<RL_LocationReport_TempSensor>();
                    if (objRLTmpList != null && objRLTmpList.Count > 0)
                    {
                        foreach (RL_LocationReport_TempSensor temp in objRLTmpList)
                        {
                            TempSensor objTempSen = _objLnkDataAccess.TempSensors.Where(tempname => tempname.ID == temp.SensorID).FirstOrDefault();
                            if (objTempSen != null)
                            {
                                // TempSensorsDisplay is created only when at least one sensor is
                                // found, so a report without matching sensors keeps it null.
                                if (rpt.TempSensorsDisplay == null)
                                {
                                    rpt.TempSensorsDisplay = new List<TempSensor>();
                                }
                                // A new TempSensor is built instead of writing SensorValue onto
                                // the looked-up one. This leaves the shared sensor object
                                // unchanged and gives each report its own reading.
                                TempSensor objTemper = new TempSensor();
                                objTemper.ID = objTempSen.ID;
                                objTemper.SensorID = objTempSen.SensorID;
                                objTemper.SensorName = objTempSen.SensorName;
                                objTemper.SensorValue = temp.SensorValue.Value;
                                rpt.TempSensorsDisplay.Add(objTemper);
                            }
                        }
                    }
                    #endregion
                    #region Types
                    // Detail rows are attached by the same type rules as in
                    // GetAlertLocationReportAsset.
                    switch (nReportType)
                    {
                        case EReportType.Trip:
                            TripReport tp = _objLnkDataAccess.GetTable<TripReport>().Where(trp => trp.Report_ID == rpt.ID).FirstOrDefault();
                            rpt.TripReports.Add(tp);
                            break;
                        case EReportType.Info:
                            InfoReport inf = _objLnkDataAccess.GetTable<InfoReport>().Where(ir => ir.Report_ID == rpt.ID).FirstOrDefault();
                            rpt.InfoReports.Add(inf);
                            break;
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            MainReport mn = _objLnkDataAccess.GetTable<MainReport>().Where(mr => mr.Report_ID == rpt.ID).FirstOrDefault();
                            if (mn != null)
                            {
                                rpt.MainReports.Add(mn);
                            }
                            else
                            {
                                M2M_ReportCompact m2m = _objLnkDataAccess.GetTable<M2M_ReportCompact>().Where(mc => mc.Report_ID == rpt.ID).FirstOrDefault();
                                if (m2m != null)
                                {
                                    rpt.M2M_ReportCompacts.Add(m2m);
                                }
                            }
                            break;
                    }
                    #endregion
                }
                WebOperationContext.Current.OutgoingResponse.Headers.Add(
                             "Expires", DateTime.Now.AddMinutes(1).ToUniversalTime().ToString(
                                      "ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture));

                // The final sort uses only DateTime_Actual and replaces the ordering of the paged
                // query.
                return objLocRpList.OrderByDescending(o => o.DateTime_Actual).ToList<LocationReport>();
                #endregion
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAlertLocationReportDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }

        }
        public int GetTotalRecordsAlertLocationReportsAsset(int AssetID)
        {
            try
            {
                InitializeDataAccess();
                // Uses the same filter as GetAlertLocationReportAsset without paging, so the
                // result is the total that page requests step through.
                IOrderedQueryable<LocationReport> objLocRpList = _objLnkDataAccess.GetTable<LocationReport>().Where(lrs => lrs.AssetId == AssetID && (lrs.DeleteFlag == false || lrs.DeleteFlag == null) && (lrs.AlertFlag == true)).OrderByDescending(o => o.DateTime_Actual);

                return objLocRpList.Count();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsAlertLocationReportsAsset: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        public int GetTotalRecordsAlertLocationReportsDevice(int DeviceID, bool bIncludeAssetReport)
        {
            try
            {
                InitializeDataAccess();
                // Counts over the same filter as GetAlertLocationReportDevice.
                IOrderedQueryable<LocationReport> objLocRpList = _objLnkDataAccess.GetTable<LocationReport>().Where(lrs => lrs.Device_ID == DeviceID && (lrs.DeleteFlag == false || lrs.DeleteFlag == null) && (lrs.AlertFlag == true) && (lrs.AlertFlag == true)).OrderByDescending(o => o.DateTime_Actual);

                return objLocRpList.Count();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetTotalRecordsAlertLocationReportsDevice: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion
    }
}
