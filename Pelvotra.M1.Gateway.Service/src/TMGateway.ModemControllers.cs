/*
 * Brings up the service's serial modems and reacts to their events. initModems chooses the COM
 * ports to try from the modem-detection setting, the database and the OS, and marks stored modems
 * inactive. It then builds one controller per port, a CommController or a V2CommController
 * depending on the mcenabled app setting, and wires the controller's events to the handlers below.
 * Last, it starts three one-shot timers: outbox processing, update checks and modem re-detection.
 * The V2 handlers log AT traffic, record send results in the OutboundSMS table and may call Stop()
 * when a restart flag is set. The modem-detect timer drops controllers whose port has vanished and
 * runs a rescan when the ServerComponents status row asks for one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Timers;
using Pelvotra.M1.Business;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using System.Configuration;
using NLog;
using System.Resources;
using Pelvotra.M1.Security;
using System.Diagnostics;
using System.Threading;
using System.Data.Linq;
using mCore;
using System.Xml.Linq;
using User = Pelvotra.M1.Security.User;

namespace Pelvotra.M1.Gateway.Service
{
    public partial class TMGateway : ServiceBase
    {
        #region Private Methods

        #region Server Main Initializer
        private void initModems()
        {
            try
            {

                CreateSysLog(1016, string.Empty, string.Empty);

                // Stays set for the whole scan. h_tmOutboxProcessor_Elapsed does nothing while
                // this flag is true, so outbox sends do not run while ports are being probed here.
                bModemDetection = true;

                // Starts from every port the OS reports. This list is used as it is whenever no
                // narrower list is chosen below.
                arrComPorts = HardwareUtilities.GetAllComPorts();
                sComPortDetected = arrComPorts.ToList<string>();

                List<string> listSupportModems = null;

                // An empty, 'default' or 'selected' setting limits probing to the distinct ports
                // of stored modem rows, leaving out the '#GPRSServer#' record.
                if (string.IsNullOrEmpty(_modemDetection) || _modemDetection == "default" || _modemDetection == "selected")
                {
                    listSupportModems = (from md in DBcomm.Modems where md.IMEI != "#GPRSServer#" select md.Port).Distinct().Select(cms => cms).ToList<string>();
                }
                else if (_modemDetection == "all")
                {
                    // 'all' leaves the list null, so every OS port is probed.
                    listSupportModems = null;
                }
                else if (_modemDetection.ToUpper().Contains("COM"))
                {
                    listSupportModems = new List<string>();
                    string[] arrPortsTmp = this._modemDetection.Split(new char[] { '|' });
                    foreach (string s in arrPortsTmp)
                    {
                        string strPortTmp = s.Trim().ToUpper();
                        if (!string.IsNullOrEmpty(strPortTmp) && strPortTmp.Trim().Contains("COM"))
                            listSupportModems.Add(strPortTmp);
                    }
                }

                // An empty list, such as when no modems are stored, falls back to the OS ports
                // instead of probing nothing. Chosen ports need not exist on this machine, because
                // failures are caught port by port below.
                if (listSupportModems != null && listSupportModems.Count() > 0)
                {
                    arrComPorts = null;
                    arrComPorts = new string[listSupportModems.Count()];
                    int i = 0;
                    foreach (string s in listSupportModems)
                    {
                        arrComPorts[i] = s;
                        i++;
                    }
                }

                Thread.Sleep(500);

                if (this.DBcomm != null)
                {
                    // Resets Active on every stored modem whose port is not 'GPRS' before probing.
                    // The changes are submitted one row at a time.
                    var DALL = from dALL in DBcomm.Modems
                               where dALL.Port != "GPRS"
                               select dALL;

                    foreach (Modem m in DALL)
                    {
                        m.Active = false;
                        DBcomm.SubmitChanges();
                    }
                }

                // Each port has its own try block, so a failing port is logged and the loop moves
                // on to the next one.
                for (int i = 0; i < arrComPorts.Length; i++)
                {
                    try
                    {
                        // Only the exact value '1' selects the CommController stack. Any other
                        // value, or a missing key, selects V2CommController.
                        if (System.Configuration.ConfigurationManager.AppSettings["mcenabled"] != null && System.Configuration.ConfigurationManager.AppSettings["mcenabled"] == "1")
                        {
                            CommController ctrl = new CommController();
                            ctrl.InboxReadInterval = tmServConfig.ReadModemInterval;
                            ctrl.ModemNotificationSettingsChanged += new DModemNotificationSettingsChanged(h_ctrl_ModemNotificationSettingsChanged);
                            ctrl.ModemDetectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            ctrl.NewMessageReceived += new DNewMessageReceived(h_TMGateway_NewMessageReceived);
                            ctrl.MessageSending += new DMessageSending(h_TMGateway_MessageSending);
                            ctrl.MessageSent += new DMessageSent(h_TMGateway_MessageSent);
                            ctrl.ModemFound += new DModemFound(h_TMGateway_ModemFound);

                            // The stored row for this port supplies the baud rate. With no row, or
                            // a null BaudRate, EDefBaudRate is used.
                            Modem m = DBcomm.Modems.Where(mdem => mdem.Port != "GPRS" && mdem.Port == arrComPorts[i]).FirstOrDefault();
                            BaudRate portBaudRate = this.EDefBaudRate;

                            if (m != null)
                            {
                                if (m.BaudRate != null)
                                    portBaudRate = (BaudRate)m.BaudRate.Value;
                            }

                            // A controller is kept in arrCommsController only when InitializeModem
                            // returns true; a failed one is dropped.
                            if (ctrl.InitializeModem(arrComPorts[i], portBaudRate, DataBits.Data8, StopBits.StopBits1, Parity.None, FlowControl.None))
                            {
                                arrCommsController.Add(ctrl);
                            }
                        }
                        else
                        {
                            // On this path the V2 controller always opens at EDefBaudRate and
                            // never reads the stored per-port baud rate.
                            V2CommController ctrl = new V2CommController(arrComPorts[i], (int)this.EDefBaudRate, 8, 2000, 2000);
                            ctrl.ModemDetectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            ctrl.ModemDisconnectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            ctrl.LogEnabled = true;
                            ctrl.ATCommandSent += new LogATSent(h_v2commController_ATCommandSent);
                            ctrl.ATResponseReceived += new LogATReceived(h_v2commController_ATResponseReceived);
                            ctrl.ModemFound += new DModemFound(h_TMGateway_ModemFound);
                            ctrl.NewMessageReceived += new DNewMessageReceived(h_v2commController_NewMessageReceived);
                            ctrl.MessageSending += new DOutboxSending(h_v2commController_MessageSending);
                            ctrl.MessageSent += new DOutboxSent(h_v2commController_MessageSent);
                            ctrl.OnNoResponse += new DCommmTimeOutNoResponse(h_v2commController_OnNoResponse);
                            ctrl.OnNoMsgReceivedTimeout += new DCommmTimeOutNoResponse(h_v2commController_OnNoMsgReceivedTimeout);
                            ctrl.OnModemError += new DCommmGeneralError(h_v2commController_OnGeneralModemError);

                            // The controller sits in detectedV2CommController, under that list's
                            // lock, while InitializeModem runs. On success it moves to
                            // arrV2CommController; on failure it stays in
                            // detectedV2CommController.
                            lock (detectedV2CommController)
                            {
                                detectedV2CommController.Add(ctrl);
                            }

                            if (ctrl.InitializeModem())
                            {
                                lock (detectedV2CommController)
                                {
                                    detectedV2CommController.Remove(ctrl);
                                }
                                this.arrV2CommController.Add(ctrl);
                            }
                        }
                    }
                    catch (System.Exception exPort)
                    {
                        objMainLogging.Error(string.Format("Error occured on initializing modem on port {0}. {1} - {2}", arrComPorts[i], exPort.Message, exPort.StackTrace));
                    }
                }

                // Cleared once every port has been tried, which lets the outbox timer handler do
                // its work again.
                bModemDetection = false;

                Thread.Sleep(1000);

                CreateSysLog(1017, string.Empty, string.Empty);

                Thread.Sleep(1000);
                this.InitializeThirdPartyComm();

                // All three timers use AutoReset false, so each fires once and its handler must
                // set Enabled back to true to keep it running. The outbox runs 5 s after each
                // pass, the update check after 30 s and modem detection after 2 s.
                tmOutboxProcessor = new System.Timers.Timer();
                tmOutboxProcessor.AutoReset = false;
                tmOutboxProcessor.Interval = 5000;
                tmOutboxProcessor.Elapsed += new System.Timers.ElapsedEventHandler(h_tmOutboxProcessor_Elapsed);
                tmOutboxProcessor.Enabled = true;

                tmUpdatesProcessor = new System.Timers.Timer();
                tmUpdatesProcessor.AutoReset = false;
                tmUpdatesProcessor.Interval = 30000;
                tmUpdatesProcessor.Elapsed += new System.Timers.ElapsedEventHandler(h_tmUpdatesProcessor_Elapsed);
                tmUpdatesProcessor.Enabled = true;

                tmModemDetect = new System.Timers.Timer();
                tmModemDetect.AutoReset = false;
                tmModemDetect.Interval = 2000;
                tmModemDetect.Elapsed += new System.Timers.ElapsedEventHandler(h_tmModemDetect_Elapsed);
                tmModemDetect.Enabled = true;
            }
            catch (Exception Ex)
            {
                // The culture switch brackets only the notification and log calls. An exception
                // that reaches here ends initModems without starting any of the timers.
                SwitchCultureInfo(true);
                LogAndNotify(ENotificationEvent.Error, FormatMessage(666, "FatalErrorOccured"), m_rmMainResxManager.GetString("Error"));
                CreateSysLog(666, string.Empty, Ex.Message);
                NLog.Common.InternalLogger.Error(string.Format("Error occured on initializing modems. {0} - {1}", Ex.Message, Ex.StackTrace));
                SwitchCultureInfo(false);
            }
        }
        #endregion

        /// <summary>
        /// Fills the report-type code lists with fixed values and reads three optional alert
        /// strings from appSettings. A missing key leaves the matching field unchanged.
        /// </summary>
        private void initListReportTypes()
        {
            this._listMovingReportTypes = new List<int> { 2, 12 };
            this._listStoppedReportTypes = new List<int> { 1, 13 };
            this._listScheduledDrivingReportTypes = new List<int> { 2002, 2003 };

            if (System.Configuration.ConfigurationManager.AppSettings["scheduled_driving_alarm_on_string"] != null)
            {
                this._strScheduledDrivingAlertOn = System.Configuration.ConfigurationManager.AppSettings["scheduled_driving_alarm_on_string"].ToString();
            }

            if (System.Configuration.ConfigurationManager.AppSettings["scheduled_driving_alarm_off_string"] != null)
            {
                this._strScheduledDrivingAlertOff = System.Configuration.ConfigurationManager.AppSettings["scheduled_driving_alarm_off_string"].ToString();
            }

            if (System.Configuration.ConfigurationManager.AppSettings["odometer_alarm_string"] != null)
            {
                this._strOdometerAlarm = System.Configuration.ConfigurationManager.AppSettings["odometer_alarm_string"].ToString();
            }

        }

        #region Events
        /// <summary>
        /// Raised by a V2 controller. The timeoutminutesnomsg setting and the sender's port are
        /// used only for the log text before Stop() is called.
        /// </summary>
        private void h_v2commController_OnNoMsgReceivedTimeout(object sender)
        {
            LogAndNotify(ENotificationEvent.Error, "No msg received timeout occured.", m_rmMainResxManager.GetString("Error"));

            // Only the exact value '1' stops the service; with any other value it keeps running
            // after the notification.
            if (System.Configuration.ConfigurationManager.AppSettings["restartnomessagereceived"] != null && System.Configuration.ConfigurationManager.AppSettings["restartnomessagereceived"].ToString() == "1")
            {
                objMainLogging.Info(((V2CommController)sender).Port + " no SMS message received in " + System.Configuration.ConfigurationManager.AppSettings["timeoutminutesnomsg"].ToString() + " minute(s). Stopping server.");

                Stop();
            }
        }

        private void h_v2commController_OnGeneralModemError(object sender, Exception ex)
        {
            string port = "";

            // A sender of any other type leaves the port empty, so the notification reads 'Modem
            // Error .'.
            if (sender is V2CommController)
                port = ((V2CommController)sender).Port;
            
            LogAndNotify(ENotificationEvent.Error, "Modem Error " + port + ".", m_rmMainResxManager.GetString("Error"));

            // The IO-error script runs before the optional Stop(), so it runs even when the
            // service is about to stop.
            executeScriptOnModemIOError(sender, port, ex);

            if (System.Configuration.ConfigurationManager.AppSettings["restartonmodemerror"] != null && System.Configuration.ConfigurationManager.AppSettings["restartonmodemerror"].ToString() == "1")
            {
                Stop();
            }
        }

        private void h_v2commController_OnNoResponse(object sender)
        {
       
            // While InitCount is below 4 the silent controller is re-initialized. Once the count
            // reaches 4 the handler logs, and with restartaftermodemtimeout set to '1' it stops
            // the service. Any exception here, including a failed cast of the sender, is swallowed
            // by the empty catch.
            try
            {
                if (((V2CommController)sender).InitCount < 4)
                {
                    // A failed re-initialization disposes the controller. Setting tmCtrl to null
                    // clears only this local variable, so the instance remains in whatever list
                    // holds it.
                    if (!((V2CommController)sender).InitializeModem())
                    {
                        if (sender is V2CommController)
                        {
                            V2CommController tmCtrl = (V2CommController)sender;
                            tmCtrl.Dispose();
                            tmCtrl = null;
                        }
                    }
                }
                else
                {
                    LogAndNotify(ENotificationEvent.Error, "No AT response occured.", m_rmMainResxManager.GetString("Error"));

                    if (System.Configuration.ConfigurationManager.AppSettings["restartaftermodemtimeout"] != null && System.Configuration.ConfigurationManager.AppSettings["restartaftermodemtimeout"].ToString() == "1")
                    {
                        Stop();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void h_v2commController_MessageSent(object sender, MessageSentEventArgs ea)
        {
            try
            {
                // Opens its own data context for each event, so it shares no tracked state with
                // DBcomm or the timer contexts.
                using (LINQ_SQL_CommunicationDataContext DB = new LINQ_SQL_CommunicationDataContext(m_sGlobalConnectionString))
                {
                    var o = DB.GetTable<OutboundSMS>();

                    // The outbound row is matched by the QueueRef carried on the sent SMS. If
                    // nothing matches, the handler ends without logging anything.
                    OutboundSMS outb = o.Where(outbox => outbox.QueueRef == ea.SMSSent.QueueRef).FirstOrDefault();

                    if (outb == null)
                        return;

                    // An ErrorCode of 4001 or more counts as a failure and sets Status 3 without a
                    // DateSent. Any lower code, such as 0 or 4000, sets Status 4 and stamps
                    // DateSent. RetryNo goes up by one in both cases.
                    if (ea.ErrorCode >= 4001)
                        outb.Status = 3;
                    else
                    {
                        outb.Status = 4;
                        outb.DateSent = DateTime.Now;
                    }
                    outb.RetryNo = outb.RetryNo + 1;
                    // ContinueOnConflict tries every change before reporting conflicts. A conflict
                    // still throws and ends up in the catch below.
                    DB.SubmitChanges(ConflictMode.ContinueOnConflict);
                    if (ea.ErrorCode >= 4001)
                    { 
                        LogAndNotifyEmail(ENotificationEvent.Error, FormatMessage(3020, "UnableToSendSMS") + "(" + outb.MessageText + ")" + string.Empty, "UnableToSendSMS");
                        
                        CreateSysLog(3020, string.Empty, string.Empty); 
                        NLog.Common.InternalLogger.Info(string.Format("Unable to send outbound sms. {0}", ea.ErrorCode));
                    }
                    else
                    {
                        objMainLogging.Info(string.Format("{0}:{1}", FormatMessage(4003, "SentMessage"), " " + ea.SMSSent.Destination + " - " + outb.MessageText));

                        CreateSysLog(4003, ea.SMSSent.Destination, string.Empty);
                    }
                }
            }
            catch (System.Exception exOBsent)
            {
                // Failures are logged with their line breaks removed and are not rethrown to the
                // controller.
                NLog.Common.InternalLogger.Error(FormatMessage(3020, "UnableToSendSMS") + exOBsent.Message.Replace("\r\n", string.Empty));
            }
        }

        private void h_v2commController_MessageSending(object sender, MessageSentEventArgs ea)
        {
            objMainLogging.Info(string.Format("{0}:{1}", FormatMessage(4002, "SendingMessage"), " " + ea.SMSSent.Destination + " " + ea.SMSSent.MessageText));

            CreateSysLog(4002, ea.SMSSent.Destination, string.Empty);
        }

        /// <summary>
        /// Forwards to the CommController handler, so messages from both controller kinds follow
        /// the same path.
        /// </summary>
        private void h_v2commController_NewMessageReceived(object sender, NewMessageEventArgs nwa)
        {
            h_TMGateway_NewMessageReceived(sender, nwa);
        }

        private void h_v2commController_ATResponseReceived(object sender, string ATResponse)
        {
            if (System.Configuration.ConfigurationManager.AppSettings["logat"] != null && System.Configuration.ConfigurationManager.AppSettings["logat"].ToString() == "1")
            {
                // Splits on CRLF and drops empty pieces, so '\r\nOK\r\n' logs a single line, 'OK'.
                // A '|' already in the response also splits it. Each logged line is followed by a
                // sleep of nDelayLogResponse on the thread that raised the event.
                string[] strResponse = ATResponse.Replace("\r\n", "|").Split(new Char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string s in strResponse)
                {
                    objMainLogging.Info(FormatCustomMessage(4010, ((V2CommController)sender).Port + ": <--- " + s));
                    Thread.Sleep(nDelayLogResponse);
                }
            }
        }

        private void h_v2commController_ATCommandSent(object sender, string ATCommand)
        {
            if (System.Configuration.ConfigurationManager.AppSettings["logat"] != null && System.Configuration.ConfigurationManager.AppSettings["logat"].ToString() == "1")
            {
                // Carriage returns are removed so each command logs on one line.
                objMainLogging.Info(FormatCustomMessage(4013, ((V2CommController)sender).Port + ": ---> " + ATCommand.Replace("\r", string.Empty)));
            }
        }

        /// <summary>
        /// Reports the outcome of the modem's notification setup. Both branches cast the sender to
        /// CommController and read its AttachedModem.
        /// </summary>
        private void h_ctrl_ModemNotificationSettingsChanged(object sender, bool IsOK)
        {
            if (IsOK)
            {
                objMainLogging.Info(FormatCustomMessage(1018, ((CommController)sender).AttachedModem.Port + " (" + ((CommController)sender).AttachedModem.IMEI + ") " + m_rmMainResxManager.GetString("SetModemNotifyOK")));
            }
            else
            {
                objMainLogging.Info(FormatCustomMessage(1018, ((CommController)sender).AttachedModem.Port + " (" + ((CommController)sender).AttachedModem.IMEI + ") " + m_rmMainResxManager.GetString("SetModemNotifyFailed")));
            }
        }

        private void h_tmModemDetect_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The one-shot timer stays disabled for the whole pass, so passes never overlap. It is
            // re-enabled after the catch, so an exception does not stop later passes.
            tmModemDetect.Enabled = false;

            try
            {
                if (DBcore_ModemDetect != null)
                {
                    // Takes a fresh OS port list to find controllers whose port has disappeared.
                    string[] arrPortsTmp = HardwareUtilities.GetAllComPorts();

                    if (this.arrCommsController != null && this.arrCommsController.Count > 0)
                    {
                        // Removing an entry shifts the later ones down, so i-- re-checks the same
                        // index. With [A, B, C] and B gone at i = 1, i drops to 0, the loop raises
                        // it back to 1 and C is checked next. Only arrCommsController is checked
                        // here.
                        for (int i = 0; i < arrCommsController.Count; i++)
                        {
                            if (!arrPortsTmp.Contains(arrCommsController[i].AttachedModem.Port))
                            {
                                string strRemovedPort = arrCommsController[i].AttachedModem.Port;
                                arrCommsController[i].Disconnect();
                                arrCommsController.Remove(arrCommsController[i]);
                                // After the controller is disconnected and removed, every stored
                                // row on that port, except the '#GPRSServer#' record, is marked
                                // inactive.
                                var d = from m in DBcomm.Modems
                                        where m.Port == strRemovedPort && m.IMEI != "#GPRSServer#"
                                        select m;

                                foreach (Modem md in d)
                                {
                                    md.Active = false;
                                    DBcomm.SubmitChanges();
                                }
                                i--;
                            }
                        }
                    }

                    // KeepChanges reloads ServerComponents so a status written elsewhere is seen,
                    // while pending local edits are kept.
                    DBcore_ModemDetect.Refresh(System.Data.Linq.RefreshMode.KeepChanges, DBcore_ModemDetect.ServerComponents);
                    ServerComponent ss = DBcore_ModemDetect.ServerComponents.Where(sv => sv.SystemServerID == 1001).FirstOrDefault();

                    if (ss != null)
                    {
                        // CurrentStatus.Value throws on a null status; that exception goes to the
                        // outer catch and is logged.
                        switch (ss.CurrentStatus.Value)
                        {
                            // Status 12 scans every COM port, and status 11 reconnects only stored
                            // modems that no controller holds yet. In both cases ApplyStatusInDB
                            // is called with 13 before the work and with 2 in finally, so the 2 is
                            // written even when detection throws.
                            case 12:
                                ApplyStatusInDB(13);
                                try
                                {
                                    CreateSysLog(1016, string.Empty, string.Empty);
                                    DetectModemAllComPorts();
                                }
                                finally
                                {
                                    ApplyStatusInDB(2);
                                }
                                break;
                            case 11:
                                ApplyStatusInDB(13);
                                try
                                {
                                    CreateSysLog(1016, string.Empty, string.Empty);
                                    GetModemNoAndInitializeModemConnection();
                                }
                                finally
                                {
                                    ApplyStatusInDB(2);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exDetect)
            {
                objMainLogging.Error(string.Format("Error occured on modem detection. {0} - {1}", exDetect.Message, exDetect.StackTrace));
            }

            tmModemDetect.Enabled = true;
        }
        #endregion

        
        #endregion
    }
}
