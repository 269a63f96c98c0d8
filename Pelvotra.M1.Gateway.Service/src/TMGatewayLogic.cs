/*
 * Drains the outbound SMS table onto the attached modems and routes service events to
 * notifications and the main log. ProcessOutbox and ProcessOutbox2 each load pending rows through
 * a new LINQ to SQL context, oldest first. They match each row's Sender against the IMEI of a
 * controller's attached modem, send the row, and write RetryNo, Status and QueueRef back through
 * that same context. ProcessOutbox first tries to bring up unattached modems that pending messages
 * name as sender, by calling DetectModemOnPort. Both set bIsProcessingOutbox while they run, and
 * send failures go through LogAndNotify, which notifies through the first found modem and then
 * logs by event kind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using mCore;
using NLog;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Gateway.Service
{
    public partial class TMGateway : ServiceBase
    {
        #region Process Outbox
        /// <summary>
        /// One pass over the outbox for the controllers in arrCommsController. It first tries to
        /// attach missing sender modems, then sends each remaining message on the controller whose
        /// modem IMEI equals its Sender.
        /// </summary>
        private void ProcessOutbox()
        {
            try
            {
                bIsProcessingOutbox = true;
                // The pending rows are tracked by this context, so the later SubmitChanges calls
                // persist the RetryNo, Status and QueueRef values set on those same objects.
                var linqCommunicationDataContext =
                    new LINQ_SQL_CommunicationDataContext(m_sGlobalConnectionString);
                // Picks rows in status 0 or 3 with RetryNo below 6, skipping the #GPRSServer#
                // sender. Because every pass raises RetryNo, a row drops out of this query once it
                // reaches 6.
                List<OutboundSMS> pendingList =
                    (from outb in linqCommunicationDataContext.OutboundSMS
                     where (outb.Status == 0 || outb.Status == 3) && outb.RetryNo < 6 && outb.Sender != "#GPRSServer#"
                     orderby outb.DateCreated ascending
                     select outb).ToList();


                if (pendingList == null)
                {
                    bIsProcessingOutbox = false;
                    return;
                }

                if (pendingList.Count() <= 0)
                {
                    bIsProcessingOutbox = false;
                    return;
                }
                else
                {
                    // Parallel arrays: index i holds the IMEI and the port of the modem attached
                    // to controller i.
                    var sConnectedIMEI = new String[arrCommsController.Count()];
                    var sConnectedComPort = new String[arrCommsController.Count()];

                    for (var index = 0; index < arrCommsController.Count(); index++)
                    {
                        sConnectedIMEI[index] = this.arrCommsController[index].AttachedModem.IMEI;
                        sConnectedComPort[index] = this.arrCommsController[index].AttachedModem.Port;
                    }

                    // Known modems whose IMEI and port both differ from every attached modem;
                    // these are the ones that could still be brought up.
                    var modemsForSMS =
                        (from md in this.DBcomm.Modems
                         where sConnectedIMEI.Contains(md.IMEI) == false && sConnectedComPort.Contains(md.Port) == false
                         select md).ToArray();


                    // Pending messages whose sender IMEI is not on any attached modem.
                    var smsNoModem =
                      (from smsmsg in pendingList
                       where sConnectedIMEI.Contains(smsmsg.Sender) == false
                       select smsmsg).ToList();

                    // Ports already tried in this pass. sAllCom lists the COM ports present on the
                    // machine, so a modem row only qualifies if its port exists.
                    var lstTrialConnections = new List<string>();
                    string[] sAllCom = HardwareUtilities.GetAllComPorts();


                    if (smsNoModem != null && smsNoModem.Count() > 0)
                    {
                        for (int i = 0; i < smsNoModem.Count; i++)
                        {
                            var smsnomodem = smsNoModem[i];

                            // A port is tried at most once per pass. Example: two pending messages
                            // from unattached sender A on COM5. The first calls
                            // DetectModemOnPort("A", "COM5") and stays pending; the second finds
                            // COM5 already tried and is dropped.
                            var modemConnect =
                                (from m in modemsForSMS
                                 where m.IMEI == smsnomodem.Sender &&
                                       lstTrialConnections.Contains(m.Port) == false
                                       && sAllCom.Contains(m.Port)
                                 select m).FirstOrDefault();

                            if (modemConnect != null)
                            {
                                DetectModemOnPort(modemConnect.IMEI, modemConnect.Port);
                                lstTrialConnections.Add(modemConnect.Port);
                            }
                            else
                            {
                                // The message is removed only from the in-memory list, so its row
                                // is left unchanged and is picked again on the next pass.
                                pendingList.Remove(smsnomodem);
                            }
                        }
                    }
                }

                // The count can be zero here after the removals above; then nothing is logged and
                // the pass ends.
                if (pendingList.Count > 0)
                {
                    objMainLogging.Info(FormatMessage(2003, "ProcessingOutbox"));
                    CreateSysLog(2003, string.Empty, string.Empty);
                }
                else
                {
                    bIsProcessingOutbox = false;
                    return;
                }

                // Controllers are the outer loop, so each pending message is visited once per
                // controller with an attached modem.
                foreach (CommController commController in this.arrCommsController)
                {
                    if (commController.AttachedModem != null)
                    {
                        foreach (OutboundSMS smsmsg in pendingList)
                        {
                            if (commController.AttachedModem.IMEI == smsmsg.Sender)
                            {
                                string sQueue = string.Empty;

                                try
                                {
                                    try
                                    {
                                        // A missing RetryNo counts as 0. The attempt is counted
                                        // and Status set to Queued before the send, so a
                                        // successful send is saved as Queued with the attempt
                                        // included.
                                        if (!smsmsg.RetryNo.HasValue)
                                        {
                                            smsmsg.RetryNo = 0;
                                        }
                                        smsmsg.RetryNo = (smsmsg.RetryNo + 1);
                                        smsmsg.Status = (Int32)ESMSstatus.Queued;
                                        sQueue = commController.SendMessage(smsmsg);
                                        // The returned queue reference is stored on the row. An
                                        // empty or null reference counts as a controller failure:
                                        // it raises SendErrorCount, runs ProcessSendError, and
                                        // throws into the catch below so the row is marked as an
                                        // error.
                                        if (sQueue != null && sQueue.Length > 0)
                                        {
                                            smsmsg.QueueRef = sQueue;
                                        }
                                        else
                                        {
                                            //no queue id was returned means, we somehow failed to pass an sms in a queue, log that the controller didn't work
                                            commController.SendErrorCount += 1;
                                            ProcessSendError(commController);
                                            throw new Exception("Queue reference key is empty.");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // An SMSDeleteException leaves the row as Queued and is
                                        // not reported. Any other failure sets Status to Error and
                                        // reports event 3020 with the sender and destination.
                                        if (ex.GetType() != typeof(SMSDeleteException))
                                        {
                                            smsmsg.Status = (Int32)ESMSstatus.Error;
                                            this.LogAndNotify(ENotificationEvent.GPRSError, this.FormatCustomMessage(3020, smsmsg.Modem.IMEI + ": " + string.Format(this.m_rmMainResxManager.GetString("UnableToSendSMS"), smsmsg.Sender)), m_rmMainResxManager.GetString("Error"));
                                            CreateSysLog(3020, smsmsg.Sender + ":" + smsmsg.Destination, ex.Message);
                                            NLog.Common.InternalLogger.Info(string.Format("Unable to send outbound sms. {0}", ex.Message));
                                        }
                                    }
                                    // Saves this message's changes. ContinueOnConflict lets LINQ
                                    // to SQL try every pending update before it reports conflicts.
                                    // The 200 ms pause follows each sent message, so ten messages
                                    // for one modem add two seconds.
                                    linqCommunicationDataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                                    Thread.Sleep(200);
                                }
                                catch (Exception ex)
                                {
                                    this.LogAndNotify(ENotificationEvent.GPRSError, this.FormatCustomMessage(3020, smsmsg.Modem.IMEI + ": " + string.Format(this.m_rmMainResxManager.GetString("UnableToSendSMS"), smsmsg.Sender)), m_rmMainResxManager.GetString("Error"));
                                    CreateSysLog(3020, smsmsg.Sender + ":" + smsmsg.Destination, ex.Message);
                                    NLog.Common.InternalLogger.Info(string.Format("Unable to send outbound sms. {0}", ex.Message));
                                    continue;
                                }
                            }
                            else
                            {
                                // Each controller whose modem is not the sender also adds one to
                                // RetryNo and saves at once. Example: with three controllers and a
                                // sender matching the second, RetryNo rises by three in one pass,
                                // so a row starting at 0 stops being picked after its second pass.
                                if (!smsmsg.RetryNo.HasValue)
                                    smsmsg.RetryNo = 0;
                                smsmsg.RetryNo = (smsmsg.RetryNo + 1);
                                linqCommunicationDataContext.SubmitChanges();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the per-message handling ends the whole pass and is recorded
                // under code 9001.
                this.LogAndNotify(ENotificationEvent.GPRSError, m_rmMainResxManager.GetString("UnableToSendSMS") + ex.Message, m_rmMainResxManager.GetString("Error"));
                NLog.Common.InternalLogger.Info(string.Format("Unable to send outbound sms. {0}", ex.Message));
                CreateSysLog(9001, string.Empty, ex.Message);
                bIsProcessingOutbox = false;
                return;
            }
            bIsProcessingOutbox = false;
        }

        /// <summary>
        /// Same selection and send loop as ProcessOutbox, but it sends through the V2 controllers
        /// in arrV2CommController with SendMessageToQueue and tries no modem detection first.
        /// </summary>
        private void ProcessOutbox2()
        {
            try
            {
                bIsProcessingOutbox = true;
                var linqCommunicationDataContext =
                    new LINQ_SQL_CommunicationDataContext(m_sGlobalConnectionString);
                List<OutboundSMS> pendingList =
                    (from outb in linqCommunicationDataContext.OutboundSMS
                     where (outb.Status == 0 || outb.Status == 3) && outb.RetryNo < 6 && outb.Sender != "#GPRSServer#"
                     orderby outb.DateCreated ascending
                     select outb).ToList();


                if (pendingList == null)
                {
                    bIsProcessingOutbox = false;
                    return;
                }

                if (pendingList.Count() <= 0)
                {
                    bIsProcessingOutbox = false;
                    return;
                }
                else
                {
                    var sConnectedIMEI = new String[arrCommsController.Count()];
                    var sConnectedComPort = new String[arrCommsController.Count()];

                    for (var index = 0; index < arrCommsController.Count(); index++)
                    {
                        sConnectedIMEI[index] = this.arrCommsController[index].AttachedModem.IMEI;
                        sConnectedComPort[index] = this.arrCommsController[index].AttachedModem.Port;
                    }

                    var modemsForSMS =
                        (from md in this.DBcomm.Modems
                         where sConnectedIMEI.Contains(md.IMEI) == false && sConnectedComPort.Contains(md.Port) == false
                         select md).ToArray();


                    var smsNoModem =
                      (from smsmsg in pendingList
                       where sConnectedIMEI.Contains(smsmsg.Sender) == false
                       select smsmsg).ToList();


                }

                if (pendingList.Count > 0)
                {
                    objMainLogging.Info(FormatMessage(2003, "ProcessingOutbox"));
                    CreateSysLog(2003, string.Empty, string.Empty);
                }
                else
                {
                    bIsProcessingOutbox = false;
                    return;
                }

                // Controllers are the outer loop here as well, so the per-controller RetryNo
                // increments in the else branch apply the same way as in ProcessOutbox.
                foreach (V2CommController v2commController in this.arrV2CommController)
                {
                    if (v2commController.AttachedModem != null)
                    {
                        foreach (OutboundSMS smsmsg in pendingList)
                        {
                            if (v2commController.AttachedModem.IMEI == smsmsg.Sender)
                            {
                                string sQueue = string.Empty;

                                try
                                {
                                    try
                                    {
                                        if (!smsmsg.RetryNo.HasValue)
                                        {
                                            smsmsg.RetryNo = 0;
                                        }
                                        smsmsg.RetryNo = (smsmsg.RetryNo + 1);
                                        smsmsg.Status = (Int32)ESMSstatus.Queued;
                                        sQueue = v2commController.SendMessageToQueue(smsmsg);
                                        // Unlike ProcessOutbox, an empty or null reference raises
                                        // no error: the row is saved as Queued with RetryNo raised
                                        // and QueueRef left unchanged.
                                        if (sQueue != null && sQueue.Length > 0)
                                        {
                                            smsmsg.QueueRef = sQueue;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex.GetType() != typeof(SMSDeleteException))
                                        {
                                            smsmsg.Status = (Int32)ESMSstatus.Error;
                                            this.LogAndNotify(ENotificationEvent.GPRSError, this.FormatCustomMessage(3020, smsmsg.Modem.IMEI + ": " + string.Format(this.m_rmMainResxManager.GetString("UnableToSendSMS"), smsmsg.Sender)), m_rmMainResxManager.GetString("Error"));
                                            CreateSysLog(3020, smsmsg.Sender + ":" + smsmsg.Destination, ex.Message);
                                            NLog.Common.InternalLogger.Info(string.Format("Unable to send outbound sms. {0}", ex.Message));
                                        }
                                    }
                                    linqCommunicationDataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                                    Thread.Sleep(200);
                                }
                                catch (Exception ex)
                                {
                                    this.LogAndNotify(ENotificationEvent.GPRSError, this.FormatCustomMessage(3020, smsmsg.Modem.IMEI + ": " + string.Format(this.m_rmMainResxManager.GetString("UnableToSendSMS"), smsmsg.Sender)), m_rmMainResxManager.GetString("Error"));
                                    CreateSysLog(3020, smsmsg.Sender + ":" + smsmsg.Destination, ex.Message);
                                    NLog.Common.InternalLogger.Info(string.Format("Unable to send outbound sms. {0}", ex.Message));
                                    continue;
                                }
                            }
                            else
                            {
                                if (!smsmsg.RetryNo.HasValue)
                                    smsmsg.RetryNo = 0;
                                smsmsg.RetryNo = (smsmsg.RetryNo + 1);
                                linqCommunicationDataContext.SubmitChanges();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogAndNotify(ENotificationEvent.GPRSError, m_rmMainResxManager.GetString("UnableToSendSMS") + ex.Message, m_rmMainResxManager.GetString("Error"));
                NLog.Common.InternalLogger.Info(string.Format("Unable to send outbound sms. {0}", ex.Message));
                CreateSysLog(9001, string.Empty, ex.Message);
                bIsProcessingOutbox = false;
                return;
            }
            finally
            {
                // The finally block clears the flag on every exit, including the early returns
                // inside the try block and an exception thrown from the catch.
                bIsProcessingOutbox = false;
            }

        }
        #endregion

        #region Notifications

        /// <summary>
        /// Sends only the email form of a notification, through a ServiceNotifications object built
        /// from the first found modem, DBcomm and the configured notification settings. It writes
        /// nothing to the main log unless the send fails.
        /// </summary>
        private void NotifyEmail(ENotificationEvent eNotifyEvent, string sMessage, string sSubjectSuffix)
        {
            // The enum's zero value means no notification is sent.
            if (eNotifyEvent != 0)
            {
                try
                {
                    // Without a first found modem nothing is sent and nothing is logged.
                    if (m_objFirstModemFound != null)
                    {
                        ServiceNotifications objServiceNotification =
                            new ServiceNotifications
                            {
                                ModemSender = m_objFirstModemFound,
                                LinqCommunication = DBcomm,
                                NotifySettings = tmServConfig.NotificationSettings
                            };

                        objServiceNotification.TryNotifyEmail(eNotifyEvent, sMessage, sSubjectSuffix);
                    }
                }
                catch (Exception ex)
                {
                    // A failed notification is logged as an error under code 3013 and does not
                    // propagate, so callers can report errors from inside their own catch blocks.
                    string sLogMessage = string.Format("{0} : {1}", m_rmMainResxManager.GetString("ErrorSendingEmail"), ex.Message);
                    objMainLogging.Error(this.FormatCustomMessage(Convert.ToInt32("3013"), sLogMessage));
                }
            }
        }

        /// <summary>
        /// Sends a notification through TryNotify in the same way as NotifyEmail, then writes
        /// sMessage to the main log according to the event kind. The local log step runs even when
        /// no notification could be sent.
        /// </summary>
        private void LogAndNotify(ENotificationEvent eNotifyEvent, string sMessage, string sSubjectSuffix)
        {
            if (eNotifyEvent != 0)
            {
                try
                {
                    if (m_objFirstModemFound != null)
                    {
                        ServiceNotifications objServiceNotification =
                            new ServiceNotifications
                            {
                                ModemSender = m_objFirstModemFound,
                                LinqCommunication = DBcomm,
                                NotifySettings = tmServConfig.NotificationSettings
                            };

                        objServiceNotification.TryNotify(eNotifyEvent, sMessage, sSubjectSuffix);
                    }
                }
                catch (Exception ex)
                {
                    string sLogMessage = string.Format("{0} : {1}", m_rmMainResxManager.GetString("ErrorSendingEmail"), ex.Message);
                    objMainLogging.Error(this.FormatCustomMessage(Convert.ToInt32("3013"), sLogMessage));
                }
            }

            // SymbolError and GpsSerialError are logged as errors. GhostPowerSave, GPRSError and
            // GPRSSmsFail are logged as info. Any other event is not written to the main log here.
            if (eNotifyEvent.Equals(ENotificationEvent.SymbolError))
            {
                objMainLogging.Error(sMessage);
            }
            else if (eNotifyEvent.Equals(ENotificationEvent.GpsSerialError))
            {
                objMainLogging.Error(sMessage);
            }
            else if (eNotifyEvent.Equals(ENotificationEvent.GhostPowerSave) ||
                      eNotifyEvent.Equals(ENotificationEvent.GPRSError) ||
                      eNotifyEvent.Equals(ENotificationEvent.GPRSSmsFail))
            {
                objMainLogging.Info(sMessage);
            }
        }

        /// <summary>
        /// Same as LogAndNotify except that the notification goes through TryNotifyEmail. It
        /// differs from NotifyEmail only by the local log step that follows.
        /// </summary>
        private void LogAndNotifyEmail(ENotificationEvent eNotifyEvent, string sMessage, string sSubjectSuffix)
        {
            if (eNotifyEvent != 0)
            {
                try
                {
                    if (m_objFirstModemFound != null)
                    {
                        ServiceNotifications objServiceNotification =
                            new ServiceNotifications
                            {
                                ModemSender = m_objFirstModemFound,
                                LinqCommunication = DBcomm,
                                NotifySettings = tmServConfig.NotificationSettings
                            };

                        objServiceNotification.TryNotifyEmail(eNotifyEvent, sMessage, sSubjectSuffix);

                    }
                }
                catch (Exception ex)
                {
                    string sLogMessage = string.Format("{0} : {1}", m_rmMainResxManager.GetString("ErrorSendingEmail"), ex.Message);
                    objMainLogging.Error(this.FormatCustomMessage(Convert.ToInt32("3013"), sLogMessage));
                }
            }

            if (eNotifyEvent.Equals(ENotificationEvent.SymbolError))
            {
                objMainLogging.Error(sMessage);
            }
            else if (eNotifyEvent.Equals(ENotificationEvent.GpsSerialError))
            {
                objMainLogging.Error(sMessage);
            }
            else if (eNotifyEvent.Equals(ENotificationEvent.GhostPowerSave) ||
                      eNotifyEvent.Equals(ENotificationEvent.GPRSError) ||
                      eNotifyEvent.Equals(ENotificationEvent.GPRSSmsFail))
            {
                objMainLogging.Info(sMessage);
            }
        }
        #endregion

    }
}
