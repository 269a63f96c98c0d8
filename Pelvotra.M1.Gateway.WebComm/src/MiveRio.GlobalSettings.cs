/*
 * Serves system-wide reads and writes: the latest report of every device with its typed detail
 * rows attached, global settings, per-device setting values, alert clearing on location reports,
 * and analog fuel setup. The two latest-report methods read report IDs through DeviceLatestReport
 * and batch-load MainReport, TripReport, InfoReport and M2M_ReportCompact rows with one IN query
 * per table. They then attach each detail row to its LocationReport by Report_ID, according to the
 * report type. Settings writes stage changes on _objLnkDataAccess and a SysLog entry on
 * _objLnkCommDataAccess, then submit the two contexts one after the other, as separate commits.
 * Errors are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Configuration;
using System.ServiceModel;
using NLog;
using Pelvotra.M1.Security;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using System.Data.SqlClient;

namespace Pelvotra.M1.Gateway.WebComm
{
    public partial class MiveRio :  IDeviceService, IDeviceGroupService, ILocationReportService,
        IRL_Modem_Device_Service, ISystemService, IZoneService, ICustomLandmark, IServerComponentService, IAPNService, IMsgService, IDeviceAnalogFuelSetup
    {
        #region Public Methods

        #region ISystemService Members

        /// <summary>
        /// Get the last location report of every device.
        /// </summary>
        /// <param name="dt">Not used.</param>
        /// <returns>List of location reports.</returns>
        public IList<LocationReport> GetAllLastLocationReport(DateTime dt)
        {
            try
            {
                // DeviceLatestReport supplies a LastLocationReportID per row, and the join turns
                // those IDs into full LocationReport rows.
                string query = "SELECT a.* FROM LocationReport a INNER JOIN DeviceLatestReport b on a.[ID] = b.LastLocationReportID";
                string queryInfoReport = "SELECT * FROM TripReport where Report_ID in ({0})";
                string queryMainReport = "SELECT * From MainReport where Report_ID in ({0})";
                string queryInfoTblReport = "SELECT * From InfoReport where Report_ID in ({0})";
                string queryM2M_Report = "SELECT * From M2M_ReportCompact where Report_ID in ({0})";

                InitializeDataAccess();
                IList<LocationReport> locReports = _objLnkDataAccess.ExecuteQuery<LocationReport>(query).ToList();
                var queryLocRptIds = locReports.Select(lr => lr.ID).ToList();
                // Joins the IDs into a comma-separated list, e.g. 12,15,40, which is placed into
                // each IN clause below.
                string sLocRptIds = String.Join(",", queryLocRptIds);

                // With no latest reports the ID list is empty; returning here avoids sending IN ()
                // to the database, which is not valid SQL.
                if (sLocRptIds == null || sLocRptIds.Length == 0)
                    return new List<LocationReport>();

                // Each detail table is read once for all reports, and the loop below matches rows
                // in memory instead of querying once per report.
                IList<MainReport> mainReports = _objLnkDataAccess.ExecuteQuery<MainReport>(String.Format(queryMainReport, sLocRptIds)).ToList();
                IList<TripReport> tripReports = _objLnkDataAccess.ExecuteQuery<TripReport>(String.Format(queryInfoReport, sLocRptIds)).ToList();
                IList<M2M_ReportCompact> m2mReports = _objLnkDataAccess.ExecuteQuery<M2M_ReportCompact>(String.Format(queryM2M_Report, sLocRptIds)).ToList();
                IList<InfoReport> infoReports = _objLnkDataAccess.ExecuteQuery<InfoReport>(String.Format(queryInfoTblReport, sLocRptIds)).ToList();

                foreach (var rpt in locReports)
                {
                    // The stored numeric Type is cast to EReportType to choose which detail table
                    // applies.
                    EReportType type = (EReportType)rpt.Type;
                    bool bGPRS = false;
                    // RefId takes the Sequence value when there is one; otherwise RefId keeps
                    // whatever value it already had.
                    if (rpt.Sequence != null) rpt.RefId = (int)rpt.Sequence;
                    // IsGPRS is set to false for every report here.
                    rpt.IsGPRS = bGPRS;

                    switch (type)
                    {
                        case EReportType.Trip:
                            // Only the first matching trip row is attached, even if several rows
                            // share the Report_ID.
                            var locTmpInfoReport = tripReports.Where(trp => trp.Report_ID == rpt.ID).FirstOrDefault();
                            if (locTmpInfoReport != null) rpt.TripReports.Add(locTmpInfoReport);
                            break;
                        case EReportType.Info:
                            var genTmpInfoReport = infoReports.Where(inf => inf.Report_ID == rpt.ID).FirstOrDefault();
                            if (genTmpInfoReport != null) rpt.InfoReports.Add(genTmpInfoReport);
                            break;
                        // LTFRBMessage reports get nothing attached in this loop.
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            // Any other type looks for a MainReport first. Only when none is found
                            // does it fall back to a database query for that one report's
                            // M2M_ReportCompact row.
                            var mainReport = mainReports.Where(mn => mn.Report_ID == rpt.ID).FirstOrDefault();
                            if (mainReport != null)
                                rpt.MainReports.Add(mainReport);
                            else
                            {
                                var m2mGenericReport = _objLnkDataAccess.GetTable<M2M_ReportCompact>().Where(m2m => m2m.Report_ID == rpt.ID).FirstOrDefault();
                                if (m2mGenericReport != null)
                                    rpt.M2M_ReportCompacts.Add(m2mGenericReport);
                            }
                            break;
                    }
                }

                // Keeps only reports that have at least one row in any of the four detail
                // collections.
                var locRptsToReturn = locReports.Where(ls => ls.InfoReports.Count > 0 || ls.MainReports.Count > 0 || ls.TripReports.Count > 0 || ls.M2M_ReportCompacts.Count > 0);
                return locRptsToReturn.ToList();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAllLastLocationReport: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Get the last received report of every device.
        /// </summary>
        /// <param name="dt">Not used.</param>
        /// <returns>List of location reports.</returns>
        public IList<LocationReport> GetAllLastReport(DateTime dt)
        {
            try
            {
                // Same flow as GetAllLastLocationReport, but the join uses LastReportReceivedID
                // instead of LastLocationReportID.
                string query = "SELECT a.* FROM LocationReport a INNER JOIN DeviceLatestReport b on a.[ID] = b.LastReportReceivedID";
                string queryInfoReport = "SELECT * FROM TripReport where Report_ID in ({0})";
                string queryMainReport = "SELECT * From MainReport where Report_ID in ({0})";
                string queryInfoTblReport = "SELECT * From InfoReport where Report_ID in ({0})";
                string queryM2M_Report = "SELECT * From M2M_ReportCompact where Report_ID in ({0})";

                InitializeDataAccess();

                IList<LocationReport> locReports = _objLnkDataAccess.ExecuteQuery<LocationReport>(query).ToList();

                // An empty result is only logged as a warning; the empty-ID check below then
                // returns an empty list.
                if (locReports == null || locReports.Count == 0)
                {
                    _objMainLogging.Warn("No device activity latest location reports");
                }

                //get the IDs()
                var queryLocRptIds = locReports.Select(lr => lr.ID).ToList();
                string sLocRptIds = String.Join(",", queryLocRptIds);

                // Returning here avoids sending an empty IN list to the database.
                if (sLocRptIds == null || sLocRptIds.Length == 0)
                    return new List<LocationReport>();

                // One query per detail table, reusing the same ID list for each.
                IList<MainReport> mainReports = _objLnkDataAccess.ExecuteQuery<MainReport>(String.Format(queryMainReport, sLocRptIds)).ToList();
                IList<TripReport> tripReports = _objLnkDataAccess.ExecuteQuery<TripReport>(String.Format(queryInfoReport, sLocRptIds)).ToList();
                IList<M2M_ReportCompact> m2mReports = _objLnkDataAccess.ExecuteQuery<M2M_ReportCompact>(String.Format(queryM2M_Report, sLocRptIds)).ToList();
                IList<InfoReport> infoReports = _objLnkDataAccess.ExecuteQuery<InfoReport>(String.Format(queryInfoTblReport, sLocRptIds)).ToList();

                foreach (var rpt in locReports)
                {
                    EReportType type = (EReportType)rpt.Type;
                    bool bGPRS = false;
                    if (rpt.Sequence != null) rpt.RefId = (int)rpt.Sequence;
                    rpt.IsGPRS = bGPRS;

                    // Same per-type attachment rules as in GetAllLastLocationReport.
                    switch (type)
                    {
                        case EReportType.Trip:
                            var locTmpInfoReport = tripReports.Where(trp => trp.Report_ID == rpt.ID).FirstOrDefault();
                            if (locTmpInfoReport != null) rpt.TripReports.Add(locTmpInfoReport);
                            break;
                        case EReportType.Info:
                            var genTmpInfoReport = infoReports.Where(inf => inf.Report_ID == rpt.ID).FirstOrDefault();
                            if (genTmpInfoReport != null) rpt.InfoReports.Add(genTmpInfoReport);
                            break;
                        case EReportType.LTFRBMessage:
                            break;
                        default:
                            var mainReport = mainReports.Where(mn => mn.Report_ID == rpt.ID).FirstOrDefault();
                            if (mainReport != null)
                                rpt.MainReports.Add(mainReport);
                            else
                            {
                                var m2mGenericReport = _objLnkDataAccess.GetTable<M2M_ReportCompact>().Where(m2m => m2m.Report_ID == rpt.ID).FirstOrDefault();
                                if (m2mGenericReport != null)
                                    rpt.M2M_ReportCompacts.Add(m2mGenericReport);
                            }
                            break;
                    }
                }

                // Reports that got no detail row of any kind are dropped from the result.
                var locRptsToReturn = locReports.Where(ls => ls.InfoReports.Count > 0 || ls.MainReports.Count > 0 || ls.TripReports.Count > 0
                    || ls.M2M_ReportCompacts.Count > 0);
                return locRptsToReturn.ToList();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetAllLastReport: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Get application global settings.
        /// </summary>
        /// The type of global settings to retrieve (ie: APSensor, Gateway, etc).
        /// <returns>List of global settings.</returns>
        public IList<Pelvotra.M1.Core.GlobalSetting> GetGlobalSettings(int nType, DateTime dt)
        {
            try
            {
                InitializeDataAccess();
                // Matches on AppSettingsType equal to nType only; dt plays no part in the query.
                var varGlobalSettings = _objLnkDataAccess.GlobalSettings.Where(obj => obj.AppSettingsType == nType);
                return varGlobalSettings.ToList();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetGlobalSettings: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Update the application global settings.
        /// </summary>
        /// A Global Setting object.
        public void UpdateGlobalSettings(Pelvotra.M1.Core.GlobalSetting GSetting, DateTime dt)
        {
            try
            {
                InitializeDataAccess();
                // Looks the setting up by ID. When none is found, the else branch inserts a new
                // row instead, so the input's ID is not copied onto it.
                var varGlobalSetting = _objLnkDataAccess.GlobalSettings.Where(obj => obj.ID == GSetting.ID).FirstOrDefault();

                if (varGlobalSetting != null)
                {
                    // Copies the six editable fields; ID and any other columns keep their stored
                    // values.
                    varGlobalSetting.AppSettingsType = GSetting.AppSettingsType;
                    varGlobalSetting.AppSettingsValue = GSetting.AppSettingsValue;
                    varGlobalSetting.AssocaiteOFFCommand = GSetting.AssocaiteOFFCommand;
                    varGlobalSetting.AssociateONCommand = GSetting.AssociateONCommand;
                    varGlobalSetting.CurrentDescription = GSetting.CurrentDescription;
                    varGlobalSetting.CurrentValue = GSetting.CurrentValue;

                    // Stages an audit SysLog entry with event ID 9103 and the setting ID in
                    // Parameters, on the communication context.
                    SysLog sysLog = new SysLog();
                    sysLog.EventDateTime = DateTime.Now;
                    sysLog.EventID = 9103;
                    sysLog.Parameters = "settings - " + GSetting.ID.ToString();
                    _objLnkCommDataAccess.SysLogs.InsertOnSubmit(sysLog);

                    // The settings context is submitted first. If it throws, the SysLog entry is
                    // not written; if the second submit throws, the settings change is already
                    // stored.
                    _objLnkDataAccess.SubmitChanges();
                    _objLnkCommDataAccess.SubmitChanges();
                }
                else
                {
                    // Builds a fresh entity from the six fields rather than inserting the caller's
                    // object.
                    var varNewGlobalSetting = new Pelvotra.M1.Core.GlobalSetting();
                    varNewGlobalSetting.AppSettingsType = GSetting.AppSettingsType;
                    varNewGlobalSetting.AppSettingsValue = GSetting.AppSettingsValue;
                    varNewGlobalSetting.AssocaiteOFFCommand = GSetting.AssocaiteOFFCommand;
                    varNewGlobalSetting.AssociateONCommand = GSetting.AssociateONCommand;
                    varNewGlobalSetting.CurrentDescription = GSetting.CurrentDescription;
                    varNewGlobalSetting.CurrentValue = GSetting.CurrentValue;

                    SysLog sysLog = new SysLog();
                    sysLog.EventDateTime = DateTime.Now;
                    sysLog.EventID = 9103;
                    // The new-row path logs "settings - new", because there is no stored ID to
                    // record yet.
                    sysLog.Parameters = "settings - new";
                    _objLnkCommDataAccess.SysLogs.InsertOnSubmit(sysLog);
                    
                    _objLnkDataAccess.GlobalSettings.InsertOnSubmit(varNewGlobalSetting);

                    // Same order as the update path: settings first, then the log.
                    _objLnkDataAccess.SubmitChanges();
                    _objLnkCommDataAccess.SubmitChanges();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.UpdateGlobalSettings: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Inserts a new global setting into the database.
        /// </summary>
        /// The global settings to insert.
        public void InsertGlobalSettings(Pelvotra.M1.Core.GlobalSetting settings, DateTime dt)
        {
            try
            {
                InitializeDataAccess();
                // Builds a fresh entity, so only the six copied fields come from the input and any
                // ID on it is ignored.
                Pelvotra.M1.Core.GlobalSetting globSettings = new Pelvotra.M1.Core.GlobalSetting();
                globSettings.AppSettingsType = settings.AppSettingsType;
                globSettings.AppSettingsValue = settings.AppSettingsValue;
                globSettings.AssocaiteOFFCommand = settings.AssocaiteOFFCommand;
                globSettings.AssociateONCommand = settings.AssociateONCommand;
                globSettings.CurrentDescription = settings.CurrentDescription;
                globSettings.CurrentValue = settings.CurrentValue;

                SysLog sysLog = new SysLog();
                sysLog.EventDateTime = DateTime.Now;
                sysLog.EventID = 9103;
                sysLog.Parameters = "settings - new";
                // Every insert logs event 9103 with "settings - new", the same text the upsert's
                // insert path uses.
                _objLnkCommDataAccess.SysLogs.InsertOnSubmit(sysLog);

                _objLnkDataAccess.GlobalSettings.InsertOnSubmit(globSettings);
                
                // The two contexts commit separately, the settings row first.
                _objLnkDataAccess.SubmitChanges();
                _objLnkCommDataAccess.SubmitChanges();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.InsertGlobalSettings: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Get RL_Device_GlobalSettings.
        /// </summary>
        /// The device whose settings to retrieve; all settings when not positive.
        /// <returns>List of device global settings.</returns>
        public IList<RL_Device_GlobalSetting> GetRLDeviceGlobalSettings(int deviceID, DateTime dt)
        {
            try
            {
                InitializeDataAccess();
                // A positive deviceID narrows the result to that device.
                if (deviceID > 0)
                {
                    var varRLDeviceGlobalSettings = _objLnkDataAccess.RL_Device_GlobalSettings.Where(d => d.DevID == deviceID);
                    return varRLDeviceGlobalSettings.ToList();
                }
                else
                {
                    return _objLnkDataAccess.RL_Device_GlobalSettings.ToList();
                }
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.GetRLDeviceGlobalSettings: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Inserts RL_Device_GlobalSettings, replacing any existing one for the device and setting.
        /// </summary>
        public void InsertRLDeviceGlobaSettings(int deviceID, int settingsID, string sValue, DateTime dt)
        {
            try
            {
                InitializeDataAccess();

                // Existing rows for the same device and setting are staged for deletion. Because
                // the delete and the insert go through one SubmitChanges, one row remains for the
                // pair.
                var varRLDeviceGlobalSettings = _objLnkDataAccess.RL_Device_GlobalSettings.Where(d => d.DevID == deviceID && d.SettingsID == settingsID);
                _objLnkDataAccess.RL_Device_GlobalSettings.DeleteAllOnSubmit(varRLDeviceGlobalSettings);

                RL_Device_GlobalSetting rlDevGlobSetting = new RL_Device_GlobalSetting();
                rlDevGlobSetting.DevID = deviceID;
                rlDevGlobSetting.SettingsID = settingsID;
                // The value is stored in State as given, with no parsing or checks.
                rlDevGlobSetting.State = sValue;

                SysLog sysLog = new SysLog();
                sysLog.EventDateTime = DateTime.Now;
                sysLog.EventID = 9103;
                sysLog.Parameters = "settings - new";
                // The audit entry goes to the communication context and is submitted after the
                // settings context.
                _objLnkCommDataAccess.SysLogs.InsertOnSubmit(sysLog);

                _objLnkDataAccess.RL_Device_GlobalSettings.InsertOnSubmit(rlDevGlobSetting);
                _objLnkDataAccess.SubmitChanges();
                _objLnkCommDataAccess.SubmitChanges();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.InsertRLDeviceGlobaSettings: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Clear the location alerts with associated flags.
        /// </summary>
        /// The device ids that we are interested in.
        /// The CI to set the OtherInfo to.
        public void SetAlertedLocReports_OtherInfo_Clear(int[] devids, string sCustomInfo)
        {
            try
            {
                InitializeDataAccess();

                // Loads every alerted report of the listed devices into memory. An empty array
                // matches nothing, and the submit then has no changes.
                List<LocationReport> locReports = _objLnkDataAccess.LocationReports.Where(loc => devids.Contains(loc.Device_ID) && loc.AlertFlag == true).ToList();
                foreach (LocationReport locRpt in locReports)
                {
                    // Each report gets the caller's text in OtherInfo and has its alert flag
                    // cleared; all of them are saved by the one SubmitChanges below.
                    locRpt.OtherInfo = sCustomInfo;
                    locRpt.AlertFlag = false;
                }
                _objLnkDataAccess.SubmitChanges();
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.SetAlertedLocReports_OtherInfo_Clear: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Delegates to SetAlertedLocReports_OtherInfo_Clear with the same devices and text.
        /// </summary>
        public void SetAlertedLocReports_OtherInfo_Clear_ByUser(int[] devids, string sCustomInfo, int userID)
        {
            SetAlertedLocReports_OtherInfo_Clear(devids, sCustomInfo);
        }

        public void ReadOdometer(DateTime dtStart, DateTime dtEnd, int DeviceID)
        {

        }

        /// <param name="devOdo"></param>
        public void UpdateOdometerReading(DeviceOdometer devOdo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates or updates the analog fuel setup of one device, keyed by Device_ID.
        /// </summary>
        public DeviceAnalogFuelSetup UpdateDeviceAnalogFuelSetup(DeviceAnalogFuelSetup deviceAnalogFuelSetup)
        {
            try
            {
                InitializeDataAccess();
                // SingleOrDefault throws if more than one setup exists for the device, and that
                // ends in a DataReadError fault.
                DeviceAnalogFuelSetup deviceAnalogFuelSetupResult =
                    _objLnkDataAccess.GetTable<DeviceAnalogFuelSetup>().Where(dv => dv.Device_ID == deviceAnalogFuelSetup.Device_ID).SingleOrDefault();

                if (deviceAnalogFuelSetupResult == null)
                {
                    // The caller's own object is inserted, and it is also what the method returns
                    // on this path.
                    _objLnkDataAccess.DeviceAnalogFuelSetups.InsertOnSubmit(deviceAnalogFuelSetup);
                }
                else
                {
                    // Only the range, unit, voltage and analog range fields are copied.
                    // DateTimeModified is set to the server's local time, not taken from the
                    // input.
                    deviceAnalogFuelSetupResult.MinFuelRange = deviceAnalogFuelSetup.MinFuelRange;
                    deviceAnalogFuelSetupResult.MaxFuelRange = deviceAnalogFuelSetup.MaxFuelRange;
                    deviceAnalogFuelSetupResult.FuelUnit = deviceAnalogFuelSetup.FuelUnit;
                    deviceAnalogFuelSetupResult.MinVoltage = deviceAnalogFuelSetup.MinVoltage;
                    deviceAnalogFuelSetupResult.MaxVoltage = deviceAnalogFuelSetup.MaxVoltage;
                    deviceAnalogFuelSetupResult.AnalogRange = deviceAnalogFuelSetup.AnalogRange;
                    deviceAnalogFuelSetupResult.DateTimeModified = DateTime.Now;
                }
                    
                _objLnkDataAccess.SubmitChanges();
                // Returns the stored entity when it was updated, or the inserted input otherwise.
                return deviceAnalogFuelSetupResult ?? deviceAnalogFuelSetup;
            }
            catch (Exception ex)
            {
                _objMainLogging.Error("Error at MiveRio.UpdateDeviceAnalogFuelSetup: " + ex.Message + " " + ex.StackTrace);
                throw new FaultException(new FaultReason(ex.Message), new FaultCode("DataReadError"));
            }
        }
        #endregion
        #endregion
    }
}
