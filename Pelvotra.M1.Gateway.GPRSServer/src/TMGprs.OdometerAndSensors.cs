/*
 * Gathers service plumbing for the GPRS gateway: the data-forward listener, shutdown, device
 * lookup, ping replies, report-parser setup and firmware checks. It also turns temperature,
 * odometer and analog fuel setup messages into database rows. Odometer values pass from
 * ProcessOdoAnalogSetup through insertOdometerData to ProcessOdometerAlert. That last step rereads
 * the saved row, adds any initial offset, writes an alert report when the device's limit is
 * reached, and then turns the limit off. Most database work runs on a context passed in by the
 * caller, while CheckFWForDevice and ProcessOdometerAlert open their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Resources;
using System.Net;
using System.Net.Sockets;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Pelvotra.M1.Security;

//Lib
using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Network;
using Pelvotra.M1.Communication;
using System.Threading;

using NLog;

namespace Pelvotra.M1.Gateway.GPRSServer
{
    partial class TMGprs : ServiceBase
    {
        /// <summary>
        /// Listens for TCP on all IPv4 interfaces at tmServConfig.PortDataForwardBroadcast with a
        /// backlog of 100 and starts the first asynchronous accept, handled by OnAccept. Any
        /// failure closes the socket and leaves forwarding off without a log entry.
        /// </summary>
        public void InitializeDataForward()
        {
            nFWDDataPortBroadCast = tmServConfig.PortDataForwardBroadcast;
            try
            {
                epFwdEP = new IPEndPoint(IPAddress.Any, nFWDDataPortBroadCast);
                socFwd = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socFwd.Bind(epFwdEP);
                socFwd.Listen(100);

                socFwd.BeginAccept(new AsyncCallback(OnAccept), null);
            }
            catch (Exception)
            {
                //ignore socket already in use exception.
                if (socFwd != null)
                {
                    socFwd.Close();
                }
            }
        }

        /// <summary>
        /// Writes the exception's message and stack trace as Fatal, then always a second Fatal line
        /// for the first inner exception, whose text is empty when there is none.
        /// </summary>
        private void h_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception rootException = (Exception)e.ExceptionObject;

                objMainLogging.Fatal(rootException.Message + "\r\n" + rootException.StackTrace);
                
                //Log the innerexception if exist
                string innerExceptionMessage = rootException.InnerException != null ? rootException.InnerException.Message : "";
                string innerExceptionStacktrace = rootException.InnerException != null ? rootException.InnerException.StackTrace : "";
                objMainLogging.Fatal("Inner Exception. " + innerExceptionMessage + " " + innerExceptionStacktrace);
            }
            catch (Exception ex)
            {
                objMainLogging.Error(ex.Message);
            }
        }

		/// <summary>
		/// Sets _isStopping first so the zone-checking threads leave their loops. If ProcessModem
		/// throws, closeMQConnection is skipped, but the stop is still logged and
		/// ApplyStatusInDB(0) still runs.
		/// </summary>
		protected override void OnStop()
		{
            _isStopping = true;

			try
			{
				ProcessModem(false);
				closeMQConnection();
			}
			catch (Exception ex)
			{
				objMainLogging.Error(FormatCustomMessage(666, m_rmMainResxManager.GetString("Failed") + ": " + m_rmMainResxManager.GetString("GPRSSetAsModem") +
					" " + ex.Message));
			}

			objMainLogging.Info(FormatMessage(1002, "ServiceStopped"));
            this.ApplyStatusInDB(0);
		}

        /// <summary>
        /// Logs a processed message with code 4004: the remote endpoint or Unknown, a label from
        /// DetectedDeviceName or else the device's LTFRB_ID, and Generated_Utc to the second.
        /// </summary>
        private void processedLTFRBMessage(M1GprsClientConnection gprsClientSender, LocationReport lr)
        {
            string deviceToDisplay = "";
            string processName = "Unknown";
            if (gprsClientSender != null && gprsClientSender.ConnectedSocket != null)
            {
                processName = gprsClientSender.ConnectedSocket.RemoteEndPoint.ToString();
            }

            if (!string.IsNullOrEmpty(gprsClientSender.DetectedDeviceName))
            {
                deviceToDisplay = " [" + gprsClientSender.DetectedDeviceName + "] - ";
            }
            else if (gprsClientSender.DeviceIdentity != null && gprsClientSender.DeviceIdentity is Device)
            {
                Device d = (Device)gprsClientSender.DeviceIdentity;

                deviceToDisplay = " [" + d.LTFRB_ID + "] - ";
            }

            objMainLogging.Info(FormatCustomMessage(4004, processName + " - " + m_rmMainResxManager.GetString("MessageProcessed") + deviceToDisplay + ": " + lr.Generated_Utc.Value.ToString("yyyy-MM-dd HH:mm:ss")));            
        }

        /// <summary>
        /// Looks up a device by LTFRB_ID among rows with Flag 1 or null, and creates one through
        /// addUnknownLTFRBDevice when none exists and _autoAddLTFRBDevice is set. A found or
        /// created device becomes the connection's identity and detected name. An empty ID returns
        /// null without a query.
        /// </summary>
        private Device getLTFRBDevice(M1GprsClientConnection gprsClientSender, string ltfrbID, LINQ_SQL_CoreDataContext DBcore_Local)
        {
            if (string.IsNullOrEmpty(ltfrbID)) return null;

            Device Dev = null;

            string s = "SELECT * FROM Device WHERE LTFRB_ID = {0} and (Flag = 1 or Flag is null)";

            Dev = DBcore_Local.ExecuteQuery<Device>(s, ltfrbID).FirstOrDefault();

            if (Dev == null && _autoAddLTFRBDevice)
            {
                Dev = addUnknownLTFRBDevice(ltfrbID);
            }

            if (Dev != null)
            {
                gprsClientSender.DeviceIdentity = Dev;
                gprsClientSender.DetectedDeviceName = Dev.Name;
            }

            return Dev;
        }

        /// <summary>
        /// Matches the last 8 characters of senderID against IMEI endings among devices with Flag
        /// 1; e.g. ABCDEFGHIJ gives the pattern %CDEFGHIJ, and a shorter ID is used whole. One
        /// match is taken directly. Several matches are narrowed by the full senderID as the
        /// suffix. If nothing remains, AddUnknownDevice runs.
        /// </summary>
        private Device getDevice(M1GprsClientConnection gprsClientSender, string senderID, LINQ_SQL_CoreDataContext DBcore_Local)
        {
            Device Dev = null;
            
            string s = senderID.Substring(Math.Max(0, senderID.Length - 8));
            
            int cnt = DBcore_Local.ExecuteQuery<Device>("SELECT * FROM Device WHERE IMEI is not null and Flag = 1 and IMEI like {0}", "%" + s).Count();
            
            if (cnt == 1)
            {
                Dev = DBcore_Local.ExecuteQuery<Device>("SELECT * FROM Device WHERE IMEI is not null and Flag = 1 and IMEI like {0}", "%" + s).FirstOrDefault();
            }
            else if (cnt > 1)
            {
                Dev = DBcore_Local.ExecuteQuery<Device>("SELECT * FROM Device WHERE IMEI is not null and Flag = 1 and IMEI like {0}", "%" + senderID).FirstOrDefault();
            }

            if (Dev == null)
            {
                // The version request and the connection's detected name are set only on this
                // path, when AddUnknownDevice returns a device with no Firmware.
                Dev = AddUnknownDevice(senderID, false);
						if (Dev != null && Dev.Firmware == null)
						{
							byte[] buffer = Encoding.ASCII.GetBytes(@"gprs,version");
							gprsClientSender.StartSend(buffer, String.Empty);
							gprsClientSender.DetectedDeviceName = Dev.Name;
						}
						
            }

            return Dev;
        }

        private void sendPingResponse(M1GprsClientConnection gprsClientSender,M1Data mdata)
        {
            this.sendPingResponse(gprsClientSender, mdata, null);
        }

        /// <summary>
        /// Logs the ping with code 4001, labelled by device name or else the packet's sender ID,
        /// then replies with the ASCII text gprs,ack,ping and logs the acknowledgement with code
        /// 4003.
        /// </summary>
        private void sendPingResponse(M1GprsClientConnection gprsClientSender, M1Data mdata,Device dev)
        {
            string devDesc = "";
            string processName = "Unknown";

            if (gprsClientSender != null && gprsClientSender.ConnectedSocket != null)
            {
                processName = gprsClientSender.ConnectedSocket.RemoteEndPoint.ToString();
            }

            if (dev != null && !string.IsNullOrEmpty(dev.Name))
            {
                devDesc = " (" + dev.Name + ")";
            }
            else if (mdata != null && !string.IsNullOrEmpty(mdata.SenderID))
            {
                devDesc = " (" + mdata.SenderID + ")";
            }

            objMainLogging.Info(FormatCustomMessage(4001, processName + " - PING" + devDesc));

            byte [] buffer = Encoding.ASCII.GetBytes(@"gprs,ack,ping");
            gprsClientSender.StartSend(buffer, string.Empty);
						objMainLogging.Info(FormatCustomMessage(4003, m_rmMainResxManager.GetString("SentMessage") + " - (" + gprsClientSender.RemoteEndPoint + ") - ACK"));
        }

        /// <summary>
        /// Acts only on Info reports, and only after InitReportParser has set
        /// _hasTempsensorLiterals. The named groups TempsensorID and TempsensorValue supply the
        /// sensor and reading. An unknown sensor is inserted and submitted before the link row
        /// reads its ID. The reading is parsed with the current culture and stored times 100, so
        /// 23.45 becomes 2345 and unparseable text becomes 0.
        /// </summary>
        private void ProcessTemperatureSensorLegacy(string sMessage, LocationReport LRReference, Device device, ReportParser rpParse, LINQ_SQL_CoreDataContext DBcore_Local)
        {
            if (LRReference.Type == (int)EReportType.Info && _hasTempsensorLiterals)
            {
                if (Regex.IsMatch(sMessage, _tempsensorLiterals, RegexOptions.IgnoreCase))
                {
                    Match match = ReportParser.GetTempSensorMatchFromStatus(sMessage, _tempsensorLiterals);

                    if (match.Success)
                    {
                        string sensorIDStr = match.Groups["TempsensorID"].ToString();
                        string tempValue = match.Groups["TempsensorValue"].ToString();
                        double dTempValue = 0;
                        Double.TryParse(tempValue, out dTempValue);
                        TempSensor tempSensor = null;


                        tempSensor = DBcore_Local.TempSensors.FirstOrDefault(tempDb => tempDb.SensorID == sensorIDStr);

                        //Insert new Temp sensor to the Database
                        if (tempSensor == null)
                        {
                            tempSensor = new TempSensor();
                            tempSensor.SensorName = null;
                            tempSensor.SensorID = sensorIDStr;
                            DBcore_Local.TempSensors.InsertOnSubmit(tempSensor);
                            DBcore_Local.SubmitChanges();
                        }

                        //Insert temp sensor value to RL_LocationReport_TempSensor table
                        RL_LocationReport_TempSensor tslr = new RL_LocationReport_TempSensor();
                        tslr.SensorID = tempSensor.ID;
                        tslr.SensorValue = dTempValue * 100;
                        tslr.ReportID = LRReference.ID;
                        DBcore_Local.RL_LocationReport_TempSensors.InsertOnSubmit(tslr);
                        DBcore_Local.SubmitChanges();
                    } // if (match.Success)
                } // if (Regex.IsMatch(sMessage, _tempsensorLiterals, RegexOptions.IgnoreCase))
            }
        }

        /// <summary>
        /// A message containing systemstatus in any case yields the FixOdometer and Odometer
        /// fields. Each is read as a number followed by an optional unit. Otherwise an analog setup
        /// message upserts the device's DeviceAnalogFuelSetup row.
        /// </summary>
        private void ProcessOdoAnalogSetup(string sMessage, LocationReport LRReference, Device device, ReportParser rpParse, LINQ_SQL_CoreDataContext DBcore_Local)
        {
            if(sMessage.ToLower().Contains("systemstatus"))
            {
                double? odometer = null;
                double? fixOdometer = null;
                string strFixOdo = rpParse.TryParseSystemStatusGetField(sMessage, "FixOdometer").Trim();
                string strOdo = rpParse.TryParseSystemStatusGetField(sMessage, "Odometer").Trim();
                string[] arrFixOdo = strFixOdo.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[] arrOdo = strOdo.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // A km unit scales by 1000, while any other or missing unit scales by 1609.3. For
                // example, "12 km" stores 12000 and "10" stores 16093. An empty field stays null,
                // and a non-numeric first token makes double.Parse throw before anything is saved.
                if (arrFixOdo.Length > 0)
                {
                    if (arrFixOdo.Length > 1 && arrFixOdo[1].ToLower().Contains("km"))
                    {
                        fixOdometer = double.Parse(arrFixOdo[0]) * 1000;
                    }
                    else
                    {
                        fixOdometer = double.Parse(arrFixOdo[0]) * 1609.3;
                    }
                }

                if (arrOdo.Length > 0)
                {
                    if (arrOdo.Length > 1 && arrOdo[1].ToLower().Contains("km"))
                    {
                        odometer = double.Parse(arrOdo[0]) * 1000;
                    }
                    else
                    {
                        odometer = double.Parse(arrOdo[0]) * 1609.3;
                    }
                }

                // Called even when both values are null; the insert is then skipped, though the
                // alert check may still be entered.
                insertOdometerData(DBcore_Local, device, LRReference, odometer, fixOdometer);
            }
            else if (rpParse.IsAnalogSetupMessage(sMessage))
            {
                List<String> ranges = rpParse.GetAnalogCalibrationMap(sMessage);
                double? minVoltage = rpParse.GetAnalogMinVoltage(sMessage);
                double? maxVoltage = rpParse.GetAnalogMaxVoltage(sMessage);
                double? minFuelRange = rpParse.GetAnalogMinRange(sMessage);
                double? maxFuelRange = rpParse.GetAnalogMaxRange(sMessage);
                String fuelUnit = rpParse.GetAnalogUnit(sMessage);

                // A missing row is created with its creation time and queued; it reaches the
                // database only through one of the SubmitChanges calls below, so a message with no
                // recognised field saves nothing here.
                DeviceAnalogFuelSetup odoAnalog = DBcore_Local.ExecuteQuery<DeviceAnalogFuelSetup>("SELECT * FROM DeviceAnalogFuelSetup WHERE Device_ID = " + device.ID).FirstOrDefault();

                if (odoAnalog == null)
                {
                    odoAnalog = new DeviceAnalogFuelSetup();
                    odoAnalog.Device_ID = device.ID;
                    odoAnalog.DateTimeCreated = DateTime.Now;
                    DBcore_Local.DeviceAnalogFuelSetups.InsertOnSubmit(odoAnalog);
                }

                // Only the first present item in this chain is saved: ranges, min fuel range, max
                // fuel range, min voltage, max voltage, then unit. A message with both voltages
                // therefore stores only MinVoltage.
                if (ranges != null && ranges.Count > 0)
                {
                    odoAnalog.AnalogRange = String.Join("|", ranges);
                    odoAnalog.DateTimeModified = DateTime.Now;
                    DBcore_Local.SubmitChanges();
                }
                else if (minFuelRange.HasValue)
                {
                    odoAnalog.MinFuelRange = Convert.ToString(minFuelRange);
                    odoAnalog.DateTimeModified = DateTime.Now;
                    DBcore_Local.SubmitChanges();
                }
                else if (maxFuelRange.HasValue)
                {
                    odoAnalog.MaxFuelRange = Convert.ToString(maxFuelRange);
                    odoAnalog.DateTimeModified = DateTime.Now;
                    DBcore_Local.SubmitChanges();
                }
                else if (minVoltage.HasValue)
                {
                    odoAnalog.MinVoltage = Convert.ToString(minVoltage);
                    odoAnalog.DateTimeModified = DateTime.Now;
                    DBcore_Local.SubmitChanges();
                }
                else if (maxVoltage.HasValue)
                {
                    odoAnalog.MaxVoltage = Convert.ToString(maxVoltage);
                    odoAnalog.DateTimeModified = DateTime.Now;
                    DBcore_Local.SubmitChanges();
                }
                else if (fuelUnit != null)
                {
                    odoAnalog.DateTimeModified = DateTime.Now;
                    odoAnalog.FuelUnit = fuelUnit;
                    DBcore_Local.SubmitChanges();
                }
            }
        }
        /// <summary>
        /// Uses the device's newest report at or before this report's time with a non-null, non-"0"
        /// latitude; unlike DoCheckLowPowerLocation the bound is inclusive. The coordinates go into
        /// the first main report, or into OtherInfo as "latitude,longitude" when only an info part
        /// exists. Errors are logged and swallowed.
        /// </summary>
        private void getCoordFromPreviousMessage(LocationReport lr, LINQ_SQL_CoreDataContext DBcore_Local)
        {
            try
            {
                string s = "select * from locationreport where id in (select top(1) locationreport.id from LocationReport inner join MainReport on locationreport.ID = MainReport.Report_ID where Device_ID = {0} and DateTime_Actual <= '{1}' and (MainReport.Latitude is not null and MainReport.Latitude != '0') order by DateTime_Actual desc)";
                string query = string.Format(s, lr.Device_ID, lr.DateTime_Actual.Value.ToString("yyyy-MM-dd HH:mm:ss"));

                LocationReport locationReport = DBcore_Local.ExecuteQuery<LocationReport>(query).ToList().FirstOrDefault();

                if (locationReport != null)
                {
                    MainReport mainReportFromDB = locationReport.MainReports.FirstOrDefault();
                    MainReport mainReport = lr.MainReports.FirstOrDefault();
                    InfoReport infoReport = lr.InfoReports.FirstOrDefault();

                    if (mainReportFromDB != null)
                    {
                        if (mainReport != null)
                        {
                            mainReport.Latitude = mainReportFromDB.Latitude;
                            mainReport.Longitude = mainReportFromDB.Longitude;
                        }
                        else if (infoReport != null)
                        {
                            lr.OtherInfo = mainReportFromDB.Latitude + "," + mainReportFromDB.Longitude;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error occurred while getting previous coordinates: " + ex.Message);
            }
        }

        /// <summary>
        /// Logs each accepted connection with code 2015, the server's connection and disconnection
        /// counters, and the local:remote endpoints; exceptions are rethrown to the raiser.
        /// </summary>
        void h_objMainGPRS_GprsClientAccepted(object sender, EAGprsClientAcceptedEventArgs eac)
        {
            try
            {
                String _endpoints = eac.Client.ConnectedSocket.LocalEndPoint.ToString() + ":" + eac.Client.ConnectedSocket.RemoteEndPoint.ToString();

                objMainLogging.Info(FormatCustomMessage(2015, m_rmMainResxManager.GetString("GPRSConnectionEstablished") + " -- "+M1GprsServer.GPRSSERVER_CONNECTION_COUNT+", "+M1GprsServer.GPRSSERVER_DISCONNECTION_COUNT +" -- "+_endpoints));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Logs the start failure, blocks the raising thread for 5 seconds, then calls
        /// InitializeGPRSServer again; each further start error repeats this cycle.
        /// </summary>
        void h_objMainGPRS_GprsStartError(object sender, EAGprsStartErrorEventArgs eax)
        {
            objMainLogging.Error(FormatCustomMessage(3020, m_rmMainResxManager.GetString("GPRSStartError") + " " + eax.Message));

            Thread.Sleep(5000);

            this.InitializeGPRSServer();
        }

        void h_objMainGPRS_GprsStarted(object sender)
        {
            objMainLogging.Info(FormatMessage(2010, "GPRSStarted"));
        }

        void h_objMainGPRS_GprsClientError(object sender, string description)
        {
            objMainLogging.Error(FormatCustomMessage(3025, "Error Conn: " + description));
        }

        /// <summary>
        /// Sets language files and the logger on every call. Driver detection is enabled only when
        /// detect_driver is exactly "true" and driver_literals exists. A non-empty
        /// tempsensor_literals also sets the shared _tempsensorLiterals and _hasTempsensorLiterals
        /// that ProcessTemperatureSensorLegacy checks. A missing alarm setting becomes an empty
        /// string.
        /// </summary>
        void InitReportParser(ref ReportParser rpParse)
        {
           rpParse.LanguageFilesToUse = this.StaticLanguageFiles;
           rpParse.ObjMainLogging = objMainLogging;

            // Set driver detection literals.
            // Default is false
            if (ConfigurationManager.AppSettings["detect_driver"] != null && ConfigurationManager.AppSettings["detect_driver"].ToString() == "true")
            {
                if (ConfigurationManager.AppSettings["driver_literals"] != null)
                {
                    String driverliterals = ConfigurationManager.AppSettings["driver_literals"].ToString();
                    rpParse.DetectDriver = true;
                    rpParse.DriverLiterals = driverliterals;
                }
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["tempsensor_literals"]))
            {
                _tempsensorLiterals = ConfigurationManager.AppSettings["tempsensor_literals"].ToString();
                _tempsensorAlarmLiterals = ConfigurationManager.AppSettings["tempsensor_alarm_literals"] ?? string.Empty;

                rpParse.TempSensorLiterals = _tempsensorLiterals;
                rpParse.TempSensorAlarmLiterals = _tempsensorAlarmLiterals;
                _hasTempsensorLiterals = true;
            }
        }

        /// <summary>
        /// Also tags the parser with a type string: T22 for EDeviceType.T22, T23 for types 2 or 3,
        /// otherwise none. A null parser gets no settings at all.
        /// </summary>
        void InitReportParser(ref ReportParser rpParse, Device device)
        {
            if (rpParse != null)
            {
                InitReportParser(ref rpParse);

                if (device.DeviceType.HasValue)
                {
                    if (device.DeviceType == (int)EDeviceType.T22 && device.DeviceType.HasValue)
                    {
                        rpParse.DeviceTypeString = "T22";
                    }
                    else if (device.DeviceType == 2 || device.DeviceType == 3)
                    {
                        rpParse.DeviceTypeString = "T23";
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether sMainFW may go to the flagged device whose IMEI contains the given text.
        /// Firmware starting with P needs a T25 target and any other a T22 target. A mismatch
        /// stores an info report naming the file and returns false. No matching device, or any
        /// exception, also returns false, and _skipFWFileCheck skips the check entirely.
        /// </summary>
        private bool CheckFWForDevice(string IMEI)
        {
            if (_skipFWFileCheck)
            {
                //-- bypass check
                return true;
            }

            try
            {
                using (LINQ_SQL_CoreDataContext db = new LINQ_SQL_CoreDataContext(sDBConnectionString))
                {

                FWInfo fwInfo = new FWInfo(sMainFW);

                Device device = db.Devices.FirstOrDefault(dv => dv.IMEI != null && dv.IMEI.Contains(IMEI) && dv.Flag == true);

                if (device != null)
                {
                    // && binds tighter than ||, so this reads as (P firmware and target not T25)
                    // or (other firmware and target not T22).
                    if (device.Firmware.ToString().StartsWith("P") && fwInfo.TargetDevice != (uint)TargetDevice.T25 ||
                        !device.Firmware.ToString().StartsWith("P") && fwInfo.TargetDevice != (uint)TargetDevice.T22)
                    {
                        LocationReport lr = new LocationReport();
                        lr.Device_ID = device.ID;
                        lr.DateTime_Actual = DateTime.Now;
                        lr.DateTime_Received = DateTime.UtcNow;

                        InfoReport ir = new InfoReport();
                        FileInfo fi = new FileInfo(sMainFW);
                        ir.Info_Details = "Firmware file " + fi.Name + " to be uploaded is invalid for this device.";
                        lr.InfoReports.Add(ir);
                        db.LocationReports.InsertOnSubmit(lr);
                        db.SubmitChanges();

                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }

                return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region -- AccessibleDelegations --

        /// <summary>
        /// Dates the row at the report's actual time and saves it only when at least one value is
        /// present. The alert check runs whenever bIsOdometerAlarmEnabled is set; for an unsaved
        /// row it stops at the ID check, which expects 0.
        /// </summary>
        private void insertOdometerData(LINQ_SQL_CoreDataContext dbCore_Local, Device device, LocationReport LRReference,double? odo, double? fixOdo)
        {            
            DeviceOdometer odometer = new DeviceOdometer();
            odometer.Device_ID = device.ID;
            odometer.DateTime = LRReference.DateTime_Actual;
            odometer.OdometerValue = odo;
            odometer.FixOdometerValue = fixOdo;

            if ((odometer.FixOdometerValue ?? null) != null || (odometer.OdometerValue ?? null) != null)
            {
                dbCore_Local.DeviceOdometers.InsertOnSubmit(odometer);
                dbCore_Local.SubmitChanges();
            }
            if (bIsOdometerAlarmEnabled) //TD30953: Odometer alarm notification
                this.ProcessOdometerAlert(odometer, LRReference, device);
        }

        /// <summary>
        /// Needs the device's odometer limit enabled and a saved row, which is reread in a fresh
        /// context. For example, a stored 149500 plus an initial 1000 gives 150.5 after dividing by
        /// 1000. That meets a limit of 150 and yields "Odometer is now 150.5 km".
        /// </summary>
        private void ProcessOdometerAlert(DeviceOdometer devOdo, LocationReport LRReference,Device device)
        {
            if (device.ExtraSettings == null || !device.ExtraSettings.IsOdometerLimitEnabled)
            {
                return;
            }

            if (devOdo.ID == 0)
            {
                return;
            }

            using (LINQ_SQL_CoreDataContext db = new LINQ_SQL_CoreDataContext(sDBConnectionString))
            {
                string sQuery = string.Format("SELECT * FROM DeviceOdometer WHERE ID = {0}", devOdo.ID);
                DeviceOdometer odo = db.ExecuteQuery<DeviceOdometer>(sQuery).FirstOrDefault();

                if (odo != null)
                {
                    if (odo.OdometerValue != null)
                    {
                        double odoValue = odo.OdometerValue.Value;
            
                        if (odo.InitialOdoReference != null)
                        {
                            sQuery = string.Format("SELECT OdoValue FROM DeviceInitialOdometer WHERE InitialOdoID = {0}", odo.InitialOdoReference.Value);
                            // FirstOrDefault yields 0 when no initial row exists, so the offset
                            // then adds nothing.
                            double dInitOdoVal = db.ExecuteQuery<double>(sQuery).FirstOrDefault();
                            odoValue = odoValue + dInitOdoVal;
                        }

                        //convert to km
                        odoValue = (odoValue / 1000); 
                        
                        if (odoValue >= device.ExtraSettings.OdometerLimit)
                        {
                            string messageTemplate = "Odometer is now {0:0.0#} km";
                            string message = string.Format(messageTemplate, odoValue);

                            InfoReport ireport = new InfoReport();
                            LocationReport locReport = new LocationReport();
                            locReport.DateTime_Actual = LRReference.DateTime_Actual;
                            locReport.Device_ID = LRReference.Device_ID;
                            locReport.DateTime_Received = LRReference.DateTime_Received;
                            locReport.IsGPRS = true;
                            locReport.Type = (int)EReportType.Info;
                            locReport.HeaderString = _strOdometerAlarm;
                            ireport.Info_Details = message;
                            locReport.InfoReports.Add(ireport);
                            locReport.AlertFlag = true;

                            // The alert report takes coordinates from the previous report and
                            // passes through IsAnAlert before it is inserted.
                            this.getCoordFromPreviousMessage(locReport, db);
                            this.IsAnAlert(db, locReport, locReport.HeaderString + "(" + device.Name + ")", locReport.HeaderString + ", " + message, device);

                            db.LocationReports.InsertOnSubmit(locReport);
                            db.SubmitChanges();

                            // The device is reread and its extra settings are reserialised with
                            // the limit off. UpdateSettings combines that text with the original
                            // OtherSettings before saving. The in-memory device is switched off as
                            // well, so later readings skip the check until the limit is enabled
                            // again.
                            Device temp_device = db.ExecuteQuery<Device>("SELECT * FROM Device WHERE ID = " + device.ID).FirstOrDefault();
                            
                            if (temp_device != null)
                            {
                                if (temp_device.ExtraSettings != null)
                                {
                                    string origSettings = temp_device.OtherSettings;
                                    temp_device.ExtraSettings.IsOdometerLimitEnabled = false;
                                    temp_device.SerializeExtraSettings();
                                    string newSettings = temp_device.OtherSettings;
                                    temp_device.OtherSettings = DeviceExtraSettings.UpdateSettings(newSettings, origSettings);
                                    db.SubmitChanges();
                                }
                            }
                            device.ExtraSettings.IsOdometerLimitEnabled = false;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
