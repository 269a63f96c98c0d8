/*
 * Persists values parsed from incoming device messages and runs configured external scripts for
 * the gateway service. Temperature readings, odometer readings and analog fuel setup values are
 * written through the caller's shared core data context. A stored odometer reading can trigger a
 * one-time odometer alarm report once it reaches the device's configured limit; the alarm borrows
 * coordinates from the device's last located report. Scripts named in app settings run on service
 * start, on service stop and on modem I/O errors. Modem detection errors are logged, and in
 * dynamic mode the failing controller is released and its modem marked inactive.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;

using System.Configuration;
using System.Resources;
using System.IO;
using System.IO.Ports;

using Pelvotra.M1.Communication;
using Pelvotra.M1.Core;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Business;

using NLog;
using NLog.Common;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Pelvotra.M1.Security;
namespace Pelvotra.M1.Gateway.Service
{
    public partial class TMGateway : ServiceBase
    {

        #region Methods

        /// <summary>
        /// Records one temperature reading for a location report. It acts only when the report is
        /// of Info type, temperature literals are configured and the message matches them
        /// case-insensitively.
        /// </summary>
        private void ProcessTemperatureSensorLegacy(string sMessage, LocationReport LRReference, Device device, ReportParser rpParse,
            LINQ_SQL_CoreDataContext DBcore_Local)
        {
            if (LRReference.Type == (int)EReportType.Info && _hasTempsensorLiterals
                && Regex.IsMatch(sMessage, _tempsensorLiterals, RegexOptions.IgnoreCase))
            {
                // The match must supply the named groups TempsensorID and TempsensorValue; if the
                // match fails, nothing is written.
                Match tempsensorMatch = ReportParser.GetTempSensorMatchFromStatus(sMessage, _tempsensorLiterals);
                if (tempsensorMatch.Success)
                {
                    String sensorIDStr = tempsensorMatch.Groups["TempsensorID"].ToString();
                    String valueStr = tempsensorMatch.Groups["TempsensorValue"].ToString();
                    double value = 0;

                    // If the value text does not parse, the reading is still stored, with a value
                    // of 0.
                    double.TryParse(valueStr, out value);

                    TempSensor tempObject = null;

                    // Sensors are keyed by their SensorID text; the first reading from an unknown
                    // ID creates a sensor row with no name.
                    tempObject = DBcore_Local.TempSensors.Where(tempDb => tempDb.SensorID == sensorIDStr).FirstOrDefault();
                    if (tempObject == null)
                    {
                        tempObject = new TempSensor();
                        tempObject.SensorName = null;
                        tempObject.SensorID = sensorIDStr;

                        DBcore_Local.TempSensors.InsertOnSubmit(tempObject);
                        // The new sensor is submitted immediately so that its database ID exists
                        // before the link row below refers to it.
                        DBcore_Local.SubmitChanges();
                    }

                    RL_LocationReport_TempSensor truckTemperature = new RL_LocationReport_TempSensor();

                    truckTemperature.SensorID = tempObject.ID;
                    // The reading is stored scaled by 100, so a reported 23.5 is saved as 2350.
                    truckTemperature.SensorValue = value * 100.0;
                    truckTemperature.ReportID = LRReference.ID;

                    DBcore_Local.RL_LocationReport_TempSensors.InsertOnSubmit(truckTemperature);
                    DBcore_Local.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Handles two kinds of message: a SystemStatus message yields odometer readings, and an
        /// analog setup message updates the device's analog fuel configuration. Other messages are
        /// ignored.
        /// </summary>
        private void ProcessOdoAnalogSetup(string sMessage, LocationReport LRReference, Device device, ReportParser rpParse,
            LINQ_SQL_CoreDataContext DBcore_Local)
        {
            // The check is case-insensitive, so any casing of "systemstatus" anywhere in the text
            // selects the odometer branch.
            if (sMessage.ToLower().Contains("systemstatus"))
            {
                double? odoValue = null;
                double? fixOdoValue = null;

                string fixOdometer = rpParse.TryParseSystemStatusGetField(sMessage, "FixOdometer").Trim();
                string odometer = rpParse.TryParseSystemStatusGetField(sMessage, "Odometer").Trim();
                // Each field is expected as a number followed by a unit, for example "12.5 km".
                // Splitting on spaces gives ["12.5", "km"].
                string[] fixOdoParts = fixOdometer.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[] odoParts = odometer.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // A field without a unit part leaves its value null; a non-numeric first part
                // makes double.Parse throw.
                if (fixOdoParts.Length > 1)
                {
                    if (fixOdoParts[1].ToLower().Contains("km"))
                    {
                        // Kilometres are converted to metres: "12.5 km" becomes 12500.
                        fixOdoValue = double.Parse(fixOdoParts[0]) * 1000;
                    }
                    else
                    {
                        // Any unit not containing "km" is treated as miles and converted at 1609.3
                        // metres per mile: "10 mi" becomes 16093.
                        fixOdoValue = double.Parse(fixOdoParts[0]) * 1609.3;

                    }
                }

                if (odoParts.Length > 1)
                {
                    if (odoParts[1].ToLower().Contains("km"))
                    {
                        odoValue = double.Parse(odoParts[0]) * 1000;
                    }
                    else
                    {
                        odoValue = double.Parse(odoParts[0]) * 1609.3;
                    }
                }


                // Called even when both values are null; insertOdometerData then skips the insert.
                insertOdometerData(DBcore_Local, device, LRReference, odoValue, fixOdoValue);
            }
            else if (rpParse.IsAnalogSetupMessage(sMessage))
            {
                // Each getter returns null, or an empty map, when the message lacks that setting,
                // so a message normally carries one setting.
                List<string> calibMap = rpParse.GetAnalogCalibrationMap(sMessage);
                double? minVoltage = rpParse.GetAnalogMinVoltage(sMessage);
                double? maxVoltage = rpParse.GetAnalogMaxVoltage(sMessage);
                double? minRange = rpParse.GetAnalogMinRange(sMessage);
                double? maxRange = rpParse.GetAnalogMaxRange(sMessage);
                string unit = rpParse.GetAnalogUnit(sMessage);

                // There is at most one setup row per device in practice; the parameterised query
                // takes the first row found for this device.
                var analogFuelSetup = DBcore_Local.ExecuteQuery<DeviceAnalogFuelSetup>(
                    "SELECT * FROM DeviceAnalogFuelSetup WHERE Device_ID = {0}", device.ID)
                    .FirstOrDefault();

                // A missing row is only queued for insert here; it is saved by the SubmitChanges
                // of whichever branch below runs.
                if (analogFuelSetup == null)
                {
                    analogFuelSetup = new DeviceAnalogFuelSetup();
                    analogFuelSetup.Device_ID = device.ID;
                    analogFuelSetup.DateTimeCreated = DateTime.Now;

                    DBcore_Local.DeviceAnalogFuelSetups.InsertOnSubmit(analogFuelSetup);
                }

                // Only the first setting present, in this priority order, is applied: calibration
                // map, min range, max range, min voltage, max voltage, unit. If none is present,
                // nothing is submitted.
                if (calibMap != null && calibMap.Count > 0)
                {
                    // Calibration entries are stored as one string joined by "|", so entries "a"
                    // and "b" become "a|b".
                    analogFuelSetup.AnalogRange = String.Join("|", calibMap);
                    analogFuelSetup.DateTimeModified = DateTime.Now;

                    DBcore_Local.SubmitChanges();
                }
                else if (minRange != null)
                {
                    analogFuelSetup.MinFuelRange = Convert.ToString(minRange);
                    analogFuelSetup.DateTimeModified = DateTime.Now;

                    DBcore_Local.SubmitChanges();
                }
                else if (maxRange != null)
                {
                    analogFuelSetup.MaxFuelRange = Convert.ToString(maxRange);
                    analogFuelSetup.DateTimeModified = DateTime.Now;

                    DBcore_Local.SubmitChanges();
                }
                else if (minVoltage != null)
                {
                    analogFuelSetup.MinVoltage = Convert.ToString(minVoltage);
                    analogFuelSetup.DateTimeModified = DateTime.Now;

                    DBcore_Local.SubmitChanges();
                }
                else if (maxVoltage != null)
                {
                    analogFuelSetup.MaxVoltage = Convert.ToString(maxVoltage);
                    analogFuelSetup.DateTimeModified = DateTime.Now;

                    DBcore_Local.SubmitChanges();
                }
                else if (unit != null)
                {
                    analogFuelSetup.DateTimeModified = DateTime.Now;
                    analogFuelSetup.FuelUnit = unit;

                    DBcore_Local.SubmitChanges();
                }
            }
        }

        

        /// <summary>
        /// Copies coordinates onto a report from the device's most recent earlier report that has a
        /// latitude. Errors are logged and swallowed, so the report is left unchanged on failure.
        /// </summary>
        private void getCoordFromPreviousMessage(LocationReport lr, LINQ_SQL_CoreDataContext DBcore_Local)
        {

            try
            {

                // Picks the single latest report of the same device at or before this report's
                // time whose main report has a non-null latitude other than '0'.
                string query = @"select * from locationreport where id in (select top(1) locationreport.id from LocationReport inner join MainReport on locationreport.ID = MainReport.Report_ID where Device_ID = {0} and DateTime_Actual <= {1} and (MainReport.Latitude is not null and MainReport.Latitude != '0') order by DateTime_Actual desc)";

                // The time is passed as text without fractional seconds. A null DateTime_Actual
                // throws here and ends in the catch block.
                LocationReport lrPrev = DBcore_Local.ExecuteQuery<LocationReport>(query, lr.Device_ID, lr.DateTime_Actual.Value.ToString("yyyy-MM-dd HH:mm:ss")).ToList().FirstOrDefault();

                if (lrPrev != null){
                    

                    // Only the first main report of each report is used.
                    MainReport start = lrPrev.MainReports.FirstOrDefault();
                    MainReport end = lr.MainReports.FirstOrDefault();

                    InfoReport info = lr.InfoReports.FirstOrDefault();

                    // If the target has a main report, the coordinates are copied into it.
                    // Otherwise, if it has an info report, they go into OtherInfo as
                    // "latitude,longitude". Odometer alarm reports take this second path.
                    if (start != null)
                    {
                        if (end != null)
                        {

                            end.Latitude = start.Latitude;
                            end.Longitude = start.Longitude;

                        }
                        else if (info != null)
                        {
                            lr.OtherInfo = start.Latitude + "," + start.Longitude;
                        }
                    }


                }

            }
            catch(Exception ex)
            {
                // Failures are logged only; callers carry on with the report as it is.
                objMainLogging.Error("Error occurred while getting previous coordinates: " + ex.Message);
            }


        }
  
        /// <summary>
        /// Inserts the odometer data in the DB.
        /// </summary>
        /// <param name="dbCore_Local">Global datacontext.</param>
        /// <param name="device">Device.</param>
        /// <param name="LRReference">Location Reference.</param>
        /// <param name="odo">Odometer value.</param>
        /// <param name="fixOdo">Fix Odometer value.</param>
        private void insertOdometerData(LINQ_SQL_CoreDataContext dbCore_Local, Device device,
            LocationReport LRReference, double? odo, double? fixOdo)
        {
            // The row is built before the check below so that ProcessOdometerAlert always receives
            // it, inserted or not.
            DeviceOdometer devOdo = new DeviceOdometer();
            devOdo.Device_ID = device.ID;
            devOdo.DateTime = LRReference.DateTime_Actual;
            devOdo.OdometerValue = odo;
            devOdo.FixOdometerValue = fixOdo;

            if (devOdo.FixOdometerValue.HasValue || devOdo.OdometerValue.HasValue)
            {
                dbCore_Local.DeviceOdometers.InsertOnSubmit(devOdo);
                dbCore_Local.SubmitChanges();
            }

            // The global alarm switch is checked here; the per-device switch is checked inside
            // ProcessOdometerAlert.
            if (bIsOdometerAlarmEnabled)
            {
                ProcessOdometerAlert(devOdo, LRReference, device);
            }
        }

        /// <summary>
        /// Raises an odometer alarm when the total distance reaches the device's limit, then turns
        /// the limit off so the alarm fires once. It works in its own data context, separate from
        /// the caller's.
        /// </summary>
        private void ProcessOdometerAlert(DeviceOdometer devOdo, LocationReport LRReference, Device device)
        {
            if (device.ExtraSettings == null || !device.ExtraSettings.IsOdometerLimitEnabled)
            {
                return;
            }

            // An ID of 0 means the row was not inserted by insertOdometerData, for example because
            // both values were null.
            if (devOdo.ID == 0)
                return;

            // The odometer row is read back through a new context so that InitialOdoReference
            // comes from the stored row.
            using (LINQ_SQL_CoreDataContext dbCore = new LINQ_SQL_CoreDataContext(sDBConnectionString))
            {
                var dbOdo = "SELECT * FROM DeviceOdometer WHERE ID = {0}";
                DeviceOdometer objOdo = dbCore.ExecuteQuery<DeviceOdometer>(dbOdo, devOdo.ID).FirstOrDefault();

                if (objOdo != null)
                {
                    if (objOdo.OdometerValue != null)
                    {
                        double dOdoValue = objOdo.OdometerValue.Value;

                        // Metres from the device are added to the referenced initial odometer
                        // value. If no value is found, FirstOrDefault yields 0.
                        if (objOdo.InitialOdoReference != null)
                        {
                            dbOdo = "SELECT OdoValue FROM DeviceInitialOdometer WHERE InitialOdoID = {0}";
                            double odoValue = dbCore.ExecuteQuery<double>(dbOdo, objOdo.InitialOdoReference.Value).FirstOrDefault();
                            dOdoValue = dOdoValue + odoValue; //added initial odo value
                        }

                        // Converts metres to kilometres for comparison with OdometerLimit, which
                        // is therefore in kilometres. For example, 150000 m plus an initial 50000
                        // m gives 200 km, which meets a limit of 200.
                        dOdoValue = dOdoValue / 1000;

                        if (dOdoValue >= device.ExtraSettings.OdometerLimit)
                        {
                            // Formats with one to two decimals: 200 becomes "200.0" and 200.456
                            // becomes "200.46".
                            string alertDetails = "Odometer is now {0:0.0#} km";
                            string formattedInfo = string.Format(alertDetails, dOdoValue);

                            InfoReport info = new InfoReport();

                            LocationReport cmdReport = new LocationReport();

                            cmdReport.DateTime_Actual = LRReference.DateTime_Actual;
                            cmdReport.Device_ID = LRReference.Device_ID;
                            cmdReport.DateTime_Received = LRReference.DateTime_Received;
                            cmdReport.IsGPRS = true;
                            cmdReport.Type = (int)EReportType.OdometerAlarm;
                            cmdReport.HeaderString = _strOdometerAlarm;

                            info.Info_Details = formattedInfo;

                            cmdReport.InfoReports.Add(info);

                            cmdReport.AlertFlag = true;

                            // The alarm report has an info report and no main report, so the
                            // earlier coordinates land in OtherInfo.
                            getCoordFromPreviousMessage(cmdReport, dbCore);

                            // Called before the report is inserted, with a subject naming the
                            // device and a body carrying the distance text.
                            IsAnAlert(dbCore, cmdReport, cmdReport.HeaderString + "(" + device.Name + ")", cmdReport.HeaderString + ", " + formattedInfo, device);

                            // The alarm is saved before the limit is disabled, so a failure while
                            // saving leaves the limit enabled.
                            dbCore.LocationReports.InsertOnSubmit(cmdReport);
                            dbCore.SubmitChanges();

                            // The device is re-read in this context so that the settings change is
                            // tracked and saved by this context's SubmitChanges.
                            var tempDevice =
                                        dbCore.ExecuteQuery<Device>("SELECT * FROM Device WHERE ID = {0}", device.ID)
                                            .FirstOrDefault();
                            if (tempDevice != null && tempDevice.ExtraSettings != null)
                            {
                                //disable limit after notifying
                                var oldOtherSettings = tempDevice.OtherSettings;
                                tempDevice.ExtraSettings.IsOdometerLimitEnabled = false;
                                tempDevice.SerializeExtraSettings();
                                var newOtherSettings = tempDevice.OtherSettings;
                                // OtherSettings becomes the result of
                                // DeviceExtraSettings.UpdateSettings applied to the newly
                                // serialized text and the text as it was before.
                                tempDevice.OtherSettings = DeviceExtraSettings.UpdateSettings(newOtherSettings,
                                    oldOtherSettings);
                                dbCore.SubmitChanges();

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stops the message server.
        /// </summary>
        /// <param name="message">Message.</param>
        private void stopMessageServer(string message)
        {
            // A null message stops the service without logging or notifying.
            if (message != null)
            {
                LogAndNotify(ENotificationEvent.ServiceRestart, "Service Restart : " + message, "Info");
            }
            // ServiceBase.Stop asks the service to stop.
            Stop();
        }

        /// <summary>
        /// Runs the script named by the execute_script_on_service_start setting. A missing or empty
        /// setting does nothing, and any error is logged at Info level and swallowed.
        /// </summary>
        private void executeScriptOnServiceStart()
        {
            try
            {
                // The stop and modem-error handlers below follow the same pattern, each with its
                // own setting key.
                string scriptPath = ConfigurationManager.AppSettings["execute_script_on_service_start"];

                if (string.IsNullOrEmpty(scriptPath))
                {
                    return;
                }

                LogAndNotify(ENotificationEvent.M1InformationalEvent, "Service Start Executing Script: " + scriptPath, "Info");

                executeScript(scriptPath);

            }
            catch (Exception ex)
            {
                objMainLogging.Info("Error on execute script on service start : " + ex.Message);
            }
        }




        /// <summary>
        /// Runs the script named by execute_script_on_service_stop, without arguments; errors are
        /// logged and do not prevent stopping.
        /// </summary>
        private void executeScriptOnServiceStop()
        {
            try
            {
                string scriptPath = ConfigurationManager.AppSettings["execute_script_on_service_stop"];

                if (string.IsNullOrEmpty(scriptPath))
                {
                    return;
                }

                LogAndNotify(ENotificationEvent.M1InformationalEvent, "Service Stop Executing Script: " + scriptPath, "Info");

                executeScript(scriptPath);

            }
            catch (Exception ex)
            {
                objMainLogging.Info("Error on execute script on service stop : " + ex.Message);
            }
        }

        /// <summary>
        /// Modem I/O error handler: runs the configured script, passing the port name and the
        /// exception message as two quoted arguments.
        /// </summary>
        private void executeScriptOnModemIOError(object sender, string portName, Exception exArg)
        {
            try
            {
                string scriptPath = ConfigurationManager.AppSettings["execute_script_on_service_modem_io_error"];

                if (string.IsNullOrEmpty(scriptPath))
                {
                    return;
                }

                LogAndNotify(ENotificationEvent.M1InformationalEvent, "Service Modem IO Executing Script: " + scriptPath, "Info");

                executeScript(scriptPath, new[] { portName, exArg.Message });

            }
            catch (Exception ex)
            {
                objMainLogging.Info("Error on execute script on modem IO error : " + ex.Message);
            }
        }
        
        /// <summary>
        /// Runs a script with no arguments.
        /// </summary>
        private void executeScript(string scriptPath)
        {
            executeScript(scriptPath, null);
        }

        /// <summary>
        /// Starts a script as a separate process and does not wait for it to exit; the script keeps
        /// running after the Process object is disposed.
        /// </summary>
        private void executeScript(string scriptPath, string[] args)
        {
            String stringArgs = "";

            // Null or empty args give an empty argument string.
            if (args != null && args.Length > 0)
            {
                // Each argument is stripped of newlines and trimmed, then quoted by the Windows
                // command-line rules. Backslashes before a quote are doubled and the quote is
                // escaped, so a\"b becomes a\\\"b. Trailing backslashes are doubled so they cannot
                // escape the closing quote, so C:\dir\ becomes "C:\dir\\". Arguments are separated
                // by single spaces, with one trailing space.
                foreach (var arg in args)
                {
                    // Sanitize the input
                    var newArg = arg.Replace(System.Environment.NewLine, String.Empty).Trim();
                    // Escape double quotes
                    newArg = Regex.Replace(newArg, @"(\\*)" + "\"", @"$1$1\" + "\"");
                    // Double trailing backslashes
                    newArg = "\"" + Regex.Replace(newArg, @"(\\+)$", @"$1$1") + "\"";
                    // Add it to the rest
                    stringArgs += newArg + " ";
                }    
            }
            
           
            // Relative script paths are resolved against the directory of the service assembly,
            // not the process's current directory.
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!Path.IsPathRooted(scriptPath))
            {
                scriptPath = Path.Combine(dir, scriptPath);
            }

            // The working directory is the script's own folder, so relative paths inside the
            // script resolve there.
            dir = Path.GetDirectoryName(scriptPath);

            using (Process process = new Process())
            {
            process.StartInfo.WorkingDirectory = dir;
            
            objMainLogging.Info("Args: " + stringArgs);

            process.StartInfo.Arguments = stringArgs;
            // Path.Combine with a single argument returns the path unchanged.
            process.StartInfo.FileName = Path.Combine(scriptPath);
            
            process.Start();
            }

            
        }
        
        /// <summary>
        /// Handles the modem detection error event.
        /// </summary>
        /// <param name="sender">Object raised event.</param>
        /// <param name="err">Event arguments.</param>
        private void h_TMGateway_ModemDetectionError(object sender,ModemDetectErrorEventArgs err)
        {
            // Only an mcenabled value of exactly "1" selects dynamic modem detection; a missing
            // value or any other value takes the static branch.
            if (global::System.Configuration.ConfigurationManager.AppSettings["mcenabled"] != null && global::System.Configuration.ConfigurationManager.AppSettings["mcenabled"] == "1")
            {
                #region if modem detection is dynamic

                if (objMainLogging != null)
                {
                    string msg = string.Format("{0} - {1}",err.Port + " : " + m_rmMainResxManager.GetString("NoModemFound"), err.Message);
                    LogAndNotify(ENotificationEvent.Warn, FormatCustomMessage(3003, msg), m_rmMainResxManager.GetString("Warning"));
                    CreateSysLog(3003, err.Port, string.Empty);
                    InternalLogger.Error(string.Format("({0}) - {1}", err.ErrorNumber, err.Message));
                    // The expected modem count is reduced only when the logger exists, since the
                    // decrement sits inside this check.
                    nMaxModemCount--;
                }

                //remove the controller to free up the port for dynamic detection
                if (arrCommsController != null)
                {
                    //mark the imei in db as inactive
                    try
                    {

                        // The controller is found by port for the database update, while the one
                        // removed below is the event sender, which must be a CommController or the
                        // casts throw.
                        var ctrl = arrCommsController.Where(cn => cn.AttachedModem.SerialPortName == err.Port).FirstOrDefault();
                        if(ctrl != null)
                        {

                            using (var DBcomm = new LINQ_SQL_CommunicationDataContext(sDBConnectionString))
                            using (var DBcore = new LINQ_SQL_CoreDataContext(sDBConnectionString))
                            using (var DBBus = new LINQ_SQL_BusinessDataContext(sDBConnectionString))
                            {

                            // Every modem row with the attached modem's IMEI is marked inactive.
                            List<Modem> mdLst = DBcomm.GetTable<Modem>().Where(d => d.IMEI == ctrl.AttachedModem.IMEI).ToList();
                            foreach (Modem m in mdLst)
                            {
                                m.Active = false;
                            }

                            DBcomm.SubmitChanges();
                            }
                        }
                        

                    }
                    catch (Exception ex)
                    {
                        InternalLogger.Error(FormatCustomMessage(3003, ex.Message));
                    }


                    // Removing and disposing the controller releases the serial port so that
                    // dynamic detection can try it again.
                    arrCommsController.Remove((CommController)sender);
                    ((CommController)sender).Dispose();
                }
                #endregion
            }
            else
            {
                #region if device detection is static

                // In static mode the error is only logged and notified; the controller stays in
                // the list.
                string msg = string.Format("{0} - {1}", err.Port + " : " + m_rmMainResxManager.GetString("NoModemFound"), err.Message);
                LogAndNotify(ENotificationEvent.Warn, FormatCustomMessage(3003, msg), m_rmMainResxManager.GetString("Warning"));
                CreateSysLog(3003, err.Port, string.Empty);
                InternalLogger.Error(string.Format("({0}) - {1}", err.ErrorNumber, err.Message));

                #endregion
            }
        }


        #endregion

    }

}
