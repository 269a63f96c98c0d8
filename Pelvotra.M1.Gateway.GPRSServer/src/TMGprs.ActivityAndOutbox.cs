/*
 * Keeps each device's latest-report pointers current, delivers queued outbound commands to
 * connected GPRS devices, and wires up the GPRS server and the SMTP setting at startup.
 * ProcessCurrentActivity compares an incoming report with three cached latest reports (location,
 * received, status). For each slot the report supersedes, it updates reportCache and, unless batch
 * mode is on, the DeviceLatestReport row. A poll timer adds pending and resend-due OutboundSMS
 * rows to the shared outboundSms list, then passes every server connection to the per-connection
 * sender, which sends the first queued item for that device and removes it from the list. Both
 * timer handlers disable their timer while they run, so ticks do not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Timers;
using System.Resources;
using System.Collections;
using System.Globalization;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO.Compression;
using NodaTime;
using NLog;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using Pelvotra.M1.Network;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Commons;
using Newtonsoft.Json;

namespace Pelvotra.M1.Gateway.GPRSServer
{
    partial class TMGprs : System.ServiceProcess.ServiceBase
    {
        #region Latest Device Report

        /// <summary>
        /// Which slots change depends on whether a location entry is cached. With none, the device
        /// gets a new DeviceLatestReport row. Otherwise the location, status and received slots are
        /// each checked on their own. Every failure is logged and swallowed, so the caller never
        /// sees an exception.
        /// </summary>
        private void ProcessCurrentActivity(Pelvotra.M1.Core.LocationReport lrToInsert)
        {
            try
            {
                if (lrToInsert == null)
                {
                    // A null report has no device id to key the cache on, so it is logged and
                    // skipped.
                    objMainLogging.Error("Cannot update Device latest report.LR to insert is null");
                    return;
                }
                //We will check the received report against the latest ones... 
                //if at least one is newer we are going to update the cache
                LocationReport lrLastLocation;
                LocationReport lrLastReceived;
                LocationReport lrLastStatus;
                // These templates are filled with String.Format, where a repeated {1} puts one
                // report id into several columns. The Status variant also fills
                // LastStatusReportID, for a first report that is a status info report.
                string sInsertNewRecord = "INSERT INTO DeviceLatestReport  ([Device_ID],[LastLocationReportID],[LastReportReceivedID]) VALUES({0},{1},{1})";
                string sInsertNewRecordStatus = "INSERT INTO DeviceLatestReport  ([Device_ID],[LastLocationReportID],[LastReportReceivedID],[LastStatusReportID]) VALUES({0},{1},{1},{1})";
                string sUpdateLocationRecord = "UPDATE DeviceLatestReport SET LastLocationReportID = {0} WHERE Device_ID = {1}";
                string sUpdateReceivedRecord = "UPDATE DeviceLatestReport SET LastReportReceivedID = {0} WHERE Device_ID = {1}";
                string sUpdateStatusRecord = "UPDATE DeviceLatestReport SET LastStatusReportID = {0} where Device_ID = {1}";

                // All branches below share this one connection. Each opens it only when needed and
                // closes it in its finally, so a later branch can open it again.
                SqlConnection TempConn = new SqlConnection(sTempConnString);
                SqlCommand TempCmd;

                // Load the latest reports from cache
                try
                {
                    // The three slots share the device id and differ only by key suffix.
                    lrLastLocation = reportCache.GetReport(lrToInsert.Device_ID, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);
                    lrLastReceived = reportCache.GetReport(lrToInsert.Device_ID, ReportCache.CURRENT_REP_KEY_SUFFIX);
                    lrLastStatus = reportCache.GetReport(lrToInsert.Device_ID, ReportCache.CURRENT_STAT_KEY_SUFFIX);
                }
                catch (Exception exCache)
                {
                    // Without the cached state nothing can be compared, so nothing is written.
                    objMainLogging.Error("Cannot load Device latest report from cache." + exCache.Message);
                    return;
                }

                // A cached location takes the update path below, which uses only UPDATE
                // statements. The else branch inserts the row instead.
                if (lrLastLocation != null)
                {
                    // Update cache if newer
                    if (lrToInsert.DateTime_Actual != null && lrLastLocation.DateTime_Actual != null && (lrToInsert.DateTime_Actual >= lrLastLocation.DateTime_Actual || lrLastLocation.DateTime_Actual == null))
                    {
                        // Only types numerically above EReportType.Info can replace the last
                        // location; Info reports never move it on this path.
                        if (lrToInsert.Type > (int)EReportType.Info)
                        {
                            try
                            {
                                // Update location in cache and store to database
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);
                                // When _batchProcessDeviceLatestReports is set, only the cache
                                // changes and no SQL runs.
                                if (!_batchProcessDeviceLatestReports)
                                {
                                    TempCmd = new SqlCommand(String.Format(sUpdateLocationRecord, lrToInsert.ID.ToString(), lrToInsert.Device_ID.ToString()), TempConn);
                                    if (TempConn.State != ConnectionState.Open)
                                        TempConn.Open();
                                    // Zero affected rows means no DeviceLatestReport row exists
                                    // for the device even though a location is cached. This is
                                    // only logged; no row is inserted.
                                    if (TempCmd.ExecuteNonQuery() == 0)
                                    {
                                        objMainLogging.Error("Cannot update Device latest report. No rows affected for last location report with ID " + lrToInsert.ID.ToString());
                                    }
                                }

                            }
                            catch (Exception ex2)
                            {
                                objMainLogging.Error("Cannot update Device latest location." + ex2.Message);

                            }
                            finally
                            {
                                if (TempConn.State != ConnectionState.Closed)
                                    TempConn.Close();
                            }
                        }
                    }

                    // Decides whether the report also becomes the last status report. The flag
                    // only ever goes from false to true, so any single matching language file is
                    // enough.
                    bool bTypeIsAlarm = false;
                    if (lrLastStatus != null)
                    {
                        // With a cached status, the report must be at least as new by device time.
                        // It must also be an Info report or have a battery voltage in its first
                        // compact row.
                        if (lrToInsert.DateTime_Actual != null && lrLastStatus.DateTime_Actual != null && lrToInsert.DateTime_Actual >= lrLastStatus.DateTime_Actual)
                        {
                            if (lrToInsert.Type == (int)EReportType.Info || (lrToInsert.M2M_ReportCompacts.Count > 0 && lrToInsert.M2M_ReportCompacts[0].Battery_Voltage != null))
                            {
                                // Inside this check a report without info reports is never marked,
                                // even when its first compact row has a battery voltage.
                                if (lrToInsert.InfoReports != null && lrToInsert.InfoReports.Count > 0)
                                {
                                    foreach (LanguageFile lanChanCounter in StaticLanguageFiles)
                                    {
                                        // Matches when the first info text contains, preceded by a
                                        // space, the Channel1Counter command word of this language
                                        // file, ignoring case. A battery voltage in the first
                                        // compact row also matches.
                                        if ((lrToInsert.InfoReports != null && lrToInsert.InfoReports.Count > 0 && lrToInsert.InfoReports[0].Info_Details.ToLower().Contains(" " + lanChanCounter.Commands[(int)LanguageFile.eCommands.Channel1Counter].ToLower().ToString())) || (lrToInsert.M2M_ReportCompacts != null && lrToInsert.M2M_ReportCompacts.Count > 0 && lrToInsert.M2M_ReportCompacts[0].Battery_Voltage != null))
                                        {
                                            bTypeIsAlarm = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no cached status there is no time comparison: the same two tests as
                        // above decide alone.
                        foreach (LanguageFile lanChanCounter in StaticLanguageFiles)
                        {
                            if ((lrToInsert.InfoReports != null && lrToInsert.InfoReports.Count > 0 && lrToInsert.InfoReports[0].Info_Details.ToLower().Contains(" " + lanChanCounter.Commands[(int)LanguageFile.eCommands.Channel1Counter].ToLower().ToString())) || (lrToInsert.M2M_ReportCompacts != null && lrToInsert.M2M_ReportCompacts.Count > 0 && lrToInsert.M2M_ReportCompacts[0].Battery_Voltage != null))
                            {
                                bTypeIsAlarm = true;
                            }
                        }
                    }

                    if (bTypeIsAlarm)
                    {
                        // Update status in cache and store to database
                        try
                        {
                            // The row count is not checked here, unlike the location update.
                            reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_STAT_KEY_SUFFIX);
                            if (!_batchProcessDeviceLatestReports)
                            {
                                if (TempConn.State != ConnectionState.Open)
                                    TempConn.Open();
                                TempCmd = new SqlCommand(String.Format(sUpdateStatusRecord, lrToInsert.ID.ToString(), lrToInsert.Device_ID.ToString()), TempConn);
                                TempCmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex4)
                        {
                            objMainLogging.Error("Cannot update Device latest location." + ex4.Message);
                        }
                        finally
                        {
                            if (TempConn.State != ConnectionState.Closed)
                                TempConn.Close();
                        }
                    }

                    // This slot compares DateTime_Received, the server arrival time, rather than
                    // device time. An older report that arrives later therefore still becomes the
                    // last received one.
                    if (lrLastReceived != null)
                    {
                        // Update received in cache and store to database
                        if (lrToInsert.DateTime_Received != null && lrLastReceived.DateTime_Received != null && lrToInsert.DateTime_Received >= lrLastReceived.DateTime_Received)
                        {
                            try
                            {
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_REP_KEY_SUFFIX);
                                if (!_batchProcessDeviceLatestReports)
                                {
                                    TempCmd = new SqlCommand(String.Format(sUpdateReceivedRecord, lrToInsert.ID.ToString(), lrToInsert.Device_ID.ToString()), TempConn);
                                    if (TempConn.State != ConnectionState.Open)
                                        TempConn.Open();
                                    TempCmd.ExecuteNonQuery();
                                }
                            }
                            catch (Exception ex3)
                            {
                                objMainLogging.Error("Cannot update Device latest report." + ex3.Message);
                            }
                            finally
                            {
                                if (TempConn.State != ConnectionState.Closed)
                                    TempConn.Close();
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Store to database and cache
                        SqlCommand insertCmd;
                        // A first report whose info text contains ": status: " (ignoring case)
                        // fills all three columns and cache slots. Any other first report fills
                        // only location and received, whatever its type.
                        if (lrToInsert.Type == (int)EReportType.Info && lrToInsert.InfoReports != null && lrToInsert.InfoReports.Count > 0 && lrToInsert.InfoReports[0].Info_Details.ToLower().Contains(": status: "))
                        {
                            insertCmd = new SqlCommand(String.Format(sInsertNewRecordStatus, lrToInsert.Device_ID.ToString(), lrToInsert.ID.ToString(), lrToInsert.ID.ToString()), TempConn);
                            if (lrToInsert != null)
                            {
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_REP_KEY_SUFFIX);
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_STAT_KEY_SUFFIX);
                            }
                        }
                        else
                        {
                            insertCmd = new SqlCommand(String.Format(sInsertNewRecord, lrToInsert.Device_ID.ToString(), lrToInsert.ID.ToString()), TempConn);
                            if (lrToInsert != null)
                            {
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_REP_KEY_SUFFIX);
                            }
                        }
                        // The cache is filled before the insert runs. In batch mode, or when the
                        // insert fails, the cache still holds the report.
                        if (!_batchProcessDeviceLatestReports)
                        {
                            if (TempConn.State != ConnectionState.Open)
                                TempConn.Open();
                            insertCmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        objMainLogging.Error("Cannot insert Device latest report." + ex.Message);
                    }
                    finally
                    {
                        if (TempConn.State != ConnectionState.Closed)
                            TempConn.Close();
                    }
                }
            }
            catch (Exception exProc)
            {
                // Catches whatever the inner try blocks do not handle.
                objMainLogging.Error("Cannot process Device latest report." + exProc.Message);
            }
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Each tick reloads the outbox, then tries one send per connected client.
        /// </summary>
        private void h_tmPollOutboxForGprs_Elapsed(object sender, ElapsedEventArgs e)
        {
            tmPollOutboxForGprs.Enabled = false;

            // resendDelay is in seconds. For example, 120 at 10:00:00 gives oldestDate 09:58:00,
            // so a status 5 item sent at 09:57 is picked up again.
            int resendDelay = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["outbound_no_confirm_resend_time"].ToString());
            int maxTime = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["maxseconds_outbound_in_queue"].ToString());

            try
            {
                var oldestDate = DateTime.Now.Subtract(new TimeSpan(0, 0, resendDelay));
                var dcComm = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                // Selects two kinds of rows. The first is status 0 or 3 rows from the
                // "#GPRSServer#" sender. The second is status 5 rows from any sender whose
                // DateSent is older than the resend delay. Both kinds need RetryNo of 5 or less,
                // and each send adds one to RetryNo.
                var queryO = (from ot in dcComm.OutboundSMS
                              where (ot.Sender == "#GPRSServer#" && (ot.Status == 0 || ot.Status == 3) && ot.RetryNo <= 5)
                                 || (ot.Status == 5 && ot.RetryNo <= 5 && ot.DateSent != null && ot.DateSent <= oldestDate)
                              select ot).ToList();

                // Adds only rows whose Msg_ID is not already queued, so repeated ticks do not
                // queue an item twice.
                var newOutbox = queryO.Where(o => outboundSms.All(no => no.Msg_ID != o.Msg_ID)).ToList();
                if (newOutbox != null && newOutbox.Count() > 0)
                {
                    outboundSms.AddRange(newOutbox);
                }
                // Logs the counts only when logbytes is above zero and the query found rows.
                if (Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["logbytes"].ToString()) > 0)
                    if (queryO != null)
                        if (queryO.Count() > 0)
                            objMainLogging.Info("Outbox content: NEW: " + outboundSms.Where(o => o.Status == 0).Count() +
                            " RESENDING: " + outboundSms.Where(o => o.Status == 5).Count() +
                            " NEWLY ADDED: " + newOutbox.Count());
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Cannot get outbound SMS." + ex.Message);
            }

            // Loops over a copy of the connection list, so connections that join or leave
            // meanwhile do not break the loop.
            if (_objMainGPRS != null)
            {
                foreach (M1GprsClientConnection conn in _objMainGPRS.ClientConnections.ToList())
                {
                    h_tmPollNextOutboxItemForGprs_Connection(conn);
                }
            }

            tmPollOutboxForGprs.Enabled = true;
        }

        /// <summary>
        /// Sends at most one queued item to one connection per call. Items that are not sent stay
        /// in outboundSms for the next tick.
        /// </summary>
        private void h_tmPollNextOutboxItemForGprs_Connection(M1GprsClientConnection conn)
        {
            // Without a session id the connection cannot be matched to a queued item.
            if (conn == null || conn.IsDisconnected || conn.SessionID == null || conn.SessionID.Length == 0)
            {
                return;
            }

            int resendDelay = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["outbound_no_confirm_resend_time"].ToString());
            int maxTime = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["maxseconds_outbound_in_queue"].ToString());

            try
            {
                var dcComm = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);

                // Queued items match on the last eight characters of the session id, compared
                // exactly with Destination. For example, "351234567890123" gives "67890123"; an id
                // shorter than eight is used whole.
                string imei = conn.SessionID.Substring(Math.Max(0, conn.SessionID.Length - 8));

                // Only the first queued item for this device is handled on this call.
                OutboundSMS ouTemp = outboundSms.Where(ot => ot.Destination == imei).FirstOrDefault();
                if (ouTemp == null)
                    return;

                // Re-reads the row in this call's data context, so dcComm.SubmitChanges saves the
                // changes made below.
                var queryAllOt = from ot in dcComm.OutboundSMS
                                 where (ot.Msg_ID == ouTemp.Msg_ID)
                                 select ot;

                OutboundSMS ou = queryAllOt.FirstOrDefault();

                // The same guid goes into QueueRef and to StartSend, tying the sent data to the
                // row.
                var guid = System.Guid.NewGuid().ToString();
                ou.QueueRef = guid;

                if (conn != null && !conn.IsDisconnected)
                {
                    // A busy connection leaves the item queued. SubmitChanges is not reached, so
                    // the new QueueRef is not saved either.
                    if (conn.IsSending)
                    {
                        objMainLogging.Info(conn.RemoteEndPoint + " - Connection is still busy. Command will be sent later.");
                        return;
                    }

                    byte[] outData = null;
                    Device dev = null;

                    LINQ_SQL_CoreDataContext dcDB = new LINQ_SQL_CoreDataContext(sDBConnectionString);
                    try
                    {
                        // Finds a Flag = 1 device whose IMEI ends with Destination, using LIKE
                        // with a leading %. If none matches, nothing is sent and the item stays
                        // queued.
                        dev = dcDB.ExecuteQuery<Device>("SELECT * FROM DEVICE WHERE Flag = 1 and IMEI is not null and IMEI like {0}", "%" + ou.Destination).FirstOrDefault();
                        if (dev != null)
                        {
                            ou.RetryNo = ou.RetryNo + 1;
                            ou.Status = 2;
                            // Device type 4 gets a framed console command with confirmation. So do
                            // types 2 and 3 when their firmware contains neither "1.0.8" nor
                            // "1.0.7" and use_109_sending is "1". All other devices get the plain
                            // ASCII message text.
                            if (dev.DeviceType == 4 ||
                                ((dev.DeviceType == 2 || dev.DeviceType == 3) &&
                                dev.Firmware != null && !dev.Firmware.Contains("1.0.8") && !dev.Firmware.Contains("1.0.7") && ConfigurationManager.AppSettings["use_109_sending"] == "1"))
                            {
                                // Destination must parse as an int, and its four bytes go into the
                                // frame. Eight decimal digits stay below Int32.MaxValue
                                // (2,147,483,647). A parse failure throws and is logged by the
                                // outer catch.
                                var iSendToo = int.Parse(ou.Destination);
                                outData = CreateConsoleCommand(ou.Msg_ID, BitConverter.GetBytes(iSendToo), ou.MessageText, true);
                                ou.Status = (int)ESMSstatus.SendingCommandConfirmationRequired;
                            }
                            else
                            {
                                outData = System.Text.Encoding.ASCII.GetBytes(ou.MessageText);
                                ou.Status = (int)ESMSstatus.SendingCommand;
                            }

                            // Status, retry count and send time are saved before sending. DateSent
                            // is the base from which the resend query measures the delay.
                            ou.DateSent = DateTime.Now;
                            dcComm.SubmitChanges();
                            conn.StartSend(outData, guid);
                            objMainLogging.Info(FormatCustomMessage(4003, conn.RemoteEndPoint + " - " + m_rmMainResxManager.GetString("SentMessage") + " (" + ou.Destination + ") " + BitConverter.ToString(outData)));
                            objMainLogging.Info(FormatCustomMessage(4003, conn.RemoteEndPoint + " - " + m_rmMainResxManager.GetString("SentMessage") + " (" + ou.Destination + ") " + ou.MessageText));
                            // Removes the queued copy by reference. A resend comes back only
                            // through the poll query.
                            outboundSms.Remove(ouTemp);
                        }
                    }
                    finally
                    {
                        if (dcDB != null)
                            dcDB.Dispose();
                    }
                }
                else
                {
                    ou.Status = (int)ESMSstatus.NotSent;
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Cannot send next outbound command to device." + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same disable, run, re-enable pattern as the outbox poll.
        /// </summary>
        private void h_tmPollDevConnections_Elapsed(object sender, ElapsedEventArgs e)
        {
            tmPollDevConnections.Enabled = false;
            SendM1CurrentDeviceConnections();
            tmPollDevConnections.Enabled = true;
        }
        #endregion
        #region Initialization Functions


        /// <summary>
        /// A configured IP of "#default" (any case) uses the constructor that takes only the port.
        /// All handlers are attached before Start, so events raised once listening begins reach
        /// them.
        /// </summary>
        private void InitializeGPRSServer()
        {
            try
            {

                // Start GPRS server  
                if (tmServConfig.IPMain.ToLower() != "#default")
                {
                    _objMainGPRS = new M1GprsServer(tmServConfig.IPMain, tmServConfig.PortMain);
                }
                else
                {
                    _objMainGPRS = new M1GprsServer(tmServConfig.PortMain);
                }

                _objMainGPRS.BackLog = tmServConfig.BackLog;
                objMainLogging.Info("Max Socket Queue: " + _objMainGPRS.BackLog);
                _objMainGPRS.GprsStartError += new OnGprsStartError(h_objMainGPRS_GprsStartError);
                _objMainGPRS.GprsClientError += new OnGprsClientError(h_objMainGPRS_GprsClientError);
                _objMainGPRS.GprsStarted += new OnGprsStarted(h_objMainGPRS_GprsStarted);
                _objMainGPRS.GprsClientAccepted += new OnGprsClientConnectionAccepted(h_objMainGPRS_GprsClientAccepted);
                _objMainGPRS.GprsClientDataReceived += new OnGprsClientDataReceived(h_objMainGPRS_GprsClientDataReceived);
                _objMainGPRS.GprsClientDisconnected += new OnGprsClientDisconnected(h_objMainGPRS_GprsClientDisconnected);
                _objMainGPRS.GprsClientDataSent += new OnGprsClientDataSent(h_objMainGPRS_GprsClientDataSent);
                _objMainGPRS.GprsClientFileUploadProgressChanged += new OnGprsFileUploadProgressChanged(h_objMainGPRS_GprsClientFileUploadProgressChanged); // File upload progress changed
                _objMainGPRS.GprsClientSendError += new OnGprsClientDataSendError(h_objMainGPRS_GprsClientSendError);
                // Start listening
                _objMainGPRS.Start();
            }
            catch (Exception exStart)
            {
                objMainLogging.Error("Cannot start GPRS server." + exStart.Message);
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            }

        }

        /// <summary>
        /// Loads the GlobalSettings row with AppSettingsType 4 into smtpGlobal. smtpGlobal stays
        /// null when no row matches or the query fails.
        /// </summary>
        private void InitSMTPGlobal()
        {
            try
            {
                smtpGlobal = null;
                LINQ_SQL_CoreDataContext dcDatabase;
                dcDatabase = new LINQ_SQL_CoreDataContext(sDBConnectionString);
                smtpGlobal = dcDatabase.ExecuteQuery<GlobalSetting>("SELECT * FROM GlobalSettings where AppSettingsType = {0}", 4).FirstOrDefault();
            }
            catch (Exception exp)
            {
                objMainLogging.Error("Error checking global values: " + exp.Message);
            }
        }
        #endregion
    }
}
