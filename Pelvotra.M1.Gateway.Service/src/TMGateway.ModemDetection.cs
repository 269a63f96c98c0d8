/*
 * Probes COM ports for modems on request and runs the timer-driven update and outbox checks. Three
 * probes build controllers the same way initModems does. DetectModemAllComPorts resets every
 * stored modem and tries all OS ports. DetectModemOnListOnly tries only ports with no inactive
 * stored row. GetModemNoAndInitializeModemConnection calls DetectModemOnPort for each stored modem
 * whose port no controller holds. Every probe rethrows errors, so the first failing port ends the
 * scan and its caller handles the exception. ApplyStatusInDB writes the gateway's status and
 * assembly version to ServerComponents, the table the update timer handler polls.
 */
#region Using directives

using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Net;
using System.IO.Compression;
using System.Timers;
using System.Data;
using System.Data.Linq;
using System.Reflection;
using System.Resources;
using NLog;
using mCore;

using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;
using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using Pelvotra.M1.IntraComm;
using Pelvotra.M1.Communication;

#endregion

namespace Pelvotra.M1.Gateway.Service
{
    public partial class TMGateway : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// TSG2 - added for multiple comport handling
        /// This function detects all the modems that is availibale ie. not already present in the inactive database.
        /// This is mainly use to speed up the detection process.
        /// </summary>
        private void DetectModemOnListOnly()
        {
            string[] arrAllComs;
            string[] arrPortNameDistinct;
            int nFixedScanCtr;
            try
            {
                // Retrieve the modem list in the database and compare it to the port retrieved from the OS
                arrAllComs = HardwareUtilities.GetAllComPorts();
                // Select only those ports that are not active. Because we already know that they are basically not modems
                IEnumerable<string> conComPorts = (from s in DBcomm.Modems where s.Active == false select s.Port).Distinct().AsEnumerable();
                // A port is skipped if any stored row for it is inactive; ports with no stored
                // row, or only active rows, are probed. conComPorts is a deferred query, so each
                // Contains call runs it again for that OS port.
                arrPortNameDistinct = (from c in arrAllComs where conComPorts.Contains(c) == false select c).ToArray();

                // The count is fixed before the loop. The controllers that existed at this point
                // are disconnected again for every new port and stay in arrCommsController.
                // Controllers added inside the loop are never disconnected by it.
                int nExistingCount = (arrCommsController != null) ? arrCommsController.Count : 0;
                foreach (string sNewCom in arrPortNameDistinct)
                {
                    // Scan first the existing COM connected devices, disconnect it so that when the communication controller tries
                    // to dispose or finalize the serial port it won't not try to release a serial port that is forcefwully removed.
                    if (arrCommsController != null && arrCommsController.Count > 0)
                    {
                        for (nFixedScanCtr = 0; nFixedScanCtr < nExistingCount; nFixedScanCtr++)
                        {
                            arrCommsController[nFixedScanCtr].Disconnect();
                        }
                    }
                    // Connect to the new modem
                    try
                    {
                        //v3
                        if (ConfigurationManager.AppSettings["mcenabled"] != null && ConfigurationManager.AppSettings["mcenabled"] == "1")
                        {
                            CommController newModem = new CommController();
                            newModem.InboxReadInterval = this.tmServConfig.ReadModemInterval;
                            newModem.ModemNotificationSettingsChanged += new DModemNotificationSettingsChanged(h_ctrl_ModemNotificationSettingsChanged);
                            newModem.ModemDetectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            newModem.NewMessageReceived += new DNewMessageReceived(h_TMGateway_NewMessageReceived);
                            newModem.MessageSending += new DMessageSending(h_TMGateway_MessageSending);
                            newModem.MessageSent += new DMessageSent(h_TMGateway_MessageSent);
                            newModem.ModemFound += new DModemFound(h_TMGateway_ModemFound);
                            //default modem settings
                            mCore.BaudRate ePortBaudRate = EDefBaudRate;
                            Modem dModem = (from m in DBcomm.Modems 
                                            where m.Port != "GPRS"
                                            && m.Port == sNewCom 
                                            select m).FirstOrDefault();
                            if (dModem != null)
                            {
                                // The stored row is re-read with OverwriteCurrentValues so a baud
                                // rate changed elsewhere is used. With no row, or no value,
                                // EDefBaudRate stays.
                                DBcomm.Refresh(RefreshMode.OverwriteCurrentValues, dModem);
                                if (dModem.BaudRate.HasValue)
                                {
                                    ePortBaudRate = (mCore.BaudRate)dModem.BaudRate.Value;
                                }
                            }

                            // The controller is kept only when InitializeModem does not return
                            // false.
                            if (newModem.InitializeModem(sNewCom, ePortBaudRate, DataBits.EIGHTBITS, StopBits.ONE, Parity.NO_PARITY, FlowControl.None) != false)
                            {
                                arrCommsController.Add(newModem);
                            }
                        }
                        else
                        {
                            //v2
                            V2CommController newModem = new V2CommController(sNewCom, (int)EDefBaudRate, 8, 300, 300);
                            // The V2 path opens at EDefBaudRate and passes 300, 300 where
                            // initModems passes 2000, 2000.
                            newModem.ModemDetectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            newModem.ModemDisconnectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            newModem.LogEnabled = true;
                            newModem.ATCommandSent += new LogATSent(h_v2commController_ATCommandSent);
                            newModem.ATResponseReceived += new LogATReceived(h_v2commController_ATResponseReceived);
                            newModem.ModemFound += new DModemFound(h_TMGateway_ModemFound);
                            newModem.NewMessageReceived += new DNewMessageReceived(h_v2commController_NewMessageReceived);
                            newModem.MessageSending += new DOutboxSending(h_v2commController_MessageSending);
                            newModem.MessageSent += new DOutboxSent(h_v2commController_MessageSent);
                            newModem.OnNoResponse += new DCommmTimeOutNoResponse(h_v2commController_OnNoResponse);
                            newModem.OnNoMsgReceivedTimeout += new DCommmTimeOutNoResponse(h_v2commController_OnNoMsgReceivedTimeout);
                            newModem.OnModemError += new DCommmGeneralError(h_v2commController_OnGeneralModemError);

                            // The controller is tracked in detectedV2CommController while it
                            // initializes and moves to arrV2CommController only on success.
                            lock (detectedV2CommController)
                            {
                                detectedV2CommController.Add(newModem);
                            }

                            if (newModem.InitializeModem() == true)
                            {
                                lock (detectedV2CommController)
                                {
                                    detectedV2CommController.Remove(newModem);
                                }

                                arrV2CommController.Add(newModem);
                            }
                        }
                        //v3 END
                    }
                    catch (Exception ex)
                    {
                        // Rethrowing ends the foreach, so ports after a failing one are not tried
                        // in this call.
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs a full rescan. It disconnects every CommController and marks every stored modem
        /// except the '#GPRSServer#' record inactive. Then it tries each OS port at EDefBaudRate.
        /// </summary>
        private void DetectModemAllComPorts()
        {
            int nFixedScanCtr;
            try
            {
                // Scan first the existing COM connected devices, disconnect it so that when the communication controller tries
                // to dispose or finalize the serial port it won't not try to release a serial port that is forcefwully removed.
                if (arrCommsController != null && arrCommsController.Count > 0)
                {
                    // Disconnected controllers are not removed, so arrCommsController keeps them
                    // next to any new controller added for the same port.
                    for (nFixedScanCtr = 0; nFixedScanCtr < arrCommsController.Count; nFixedScanCtr++)
                    {
                        arrCommsController[nFixedScanCtr].Disconnect();
                    }
                }

                if (DBcomm != null)
                {
                    // Unlike initModems, this filter is by IMEI, so a row on port 'GPRS' with any
                    // other IMEI is also reset. Each row is submitted on its own.
                    IQueryable<Modem> dMods = from dALL in DBcomm.Modems where dALL.IMEI != "#GPRSServer#" select dALL;
                    foreach (Modem mModem in dMods)
                    {
                        mModem.Active = false;
                        DBcomm.SubmitChanges();
                    }
                }

                string[] arrAllComs = HardwareUtilities.GetAllComPorts();

                var arrPortName = (from c in arrAllComs
                                   select c).ToArray();

                foreach (string sPort in arrPortName)
                {
                    try
                    {
                        //v3
                        if (ConfigurationManager.AppSettings["mcenabled"] != null && ConfigurationManager.AppSettings["mcenabled"] == "1")
                        {
                            CommController newModem = new CommController();
                            newModem.InboxReadInterval = this.tmServConfig.ReadModemInterval;
                            newModem.ModemNotificationSettingsChanged += new DModemNotificationSettingsChanged(h_ctrl_ModemNotificationSettingsChanged);
                            newModem.ModemDetectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            newModem.NewMessageReceived += new DNewMessageReceived(h_TMGateway_NewMessageReceived);
                            newModem.MessageSending += new DMessageSending(h_TMGateway_MessageSending);
                            newModem.MessageSent += new DMessageSent(h_TMGateway_MessageSent);
                            newModem.ModemFound += new DModemFound(h_TMGateway_ModemFound);

                            // No stored baud rate is read here; every port opens at EDefBaudRate
                            // with 8 data bits, one stop bit, no parity and no flow control.
                            if (newModem.InitializeModem(sPort, EDefBaudRate, DataBits.EIGHTBITS, StopBits.ONE, Parity.NO_PARITY, FlowControl.None) != false)
                            {
                                arrCommsController.Add(newModem);
                            }
                        }
                        else
                        {
                            //v2
                            V2CommController newModem = new V2CommController(sPort, (int)EDefBaudRate, 8, 300, 300);
                            // Same V2 wiring and timeouts as DetectModemOnListOnly.
                            newModem.ModemDetectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            newModem.ModemDisconnectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            newModem.LogEnabled = true;
                            newModem.ATCommandSent += new LogATSent(h_v2commController_ATCommandSent);
                            newModem.ATResponseReceived += new LogATReceived(h_v2commController_ATResponseReceived);
                            newModem.ModemFound += new DModemFound(h_TMGateway_ModemFound);
                            newModem.NewMessageReceived += new DNewMessageReceived(h_v2commController_NewMessageReceived);
                            newModem.MessageSending += new DOutboxSending(h_v2commController_MessageSending);
                            newModem.MessageSent += new DOutboxSent(h_v2commController_MessageSent);
                            newModem.OnNoResponse += new DCommmTimeOutNoResponse(h_v2commController_OnNoResponse);
                            newModem.OnNoMsgReceivedTimeout += new DCommmTimeOutNoResponse(h_v2commController_OnNoMsgReceivedTimeout);
                            newModem.OnModemError += new DCommmGeneralError(h_v2commController_OnGeneralModemError);

                            lock (detectedV2CommController)
                            {
                                detectedV2CommController.Add(newModem);
                            }

                            // On success the controller moves from detectedV2CommController to
                            // arrV2CommController; on failure it stays where it is.
                            if (newModem.InitializeModem() == true)
                            {
                                lock (detectedV2CommController)
                                {
                                    detectedV2CommController.Remove(newModem);
                                }

                                arrV2CommController.Add(newModem);
                            }
                        }
                        //v3 END
                    }
                    catch (Exception ex)
                    {
                        // The first failure ends the scan. In h_tmModemDetect_Elapsed the finally
                        // block first writes status 2, and then the outer catch logs the error.
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Connects the modems known in the database (by their IMEI and port) that no controller holds yet.
        /// </summary>
        private void GetModemNoAndInitializeModemConnection()
        {
            // ToList materializes the rows, so the loop is not reading a live query while
            // DetectModemOnPort queries and submits through the same DBcomm context.
            List<Modem> knownModems = (from m in DBcomm.Modems where m.IMEI != "#GPRSServer#" && m.Port != "GPRS" select m).ToList();

            foreach (Modem m in knownModems)
            {
                // A stored modem is skipped when either controller list already has a controller
                // attached on its port. With two rows on COM4, the second is skipped only if the
                // first connected.
                if (arrCommsController.Any(c => c.AttachedModem != null && c.AttachedModem.Port == m.Port)
                    || arrV2CommController.Any(c => c.AttachedModem != null && c.AttachedModem.Port == m.Port))
                {
                    continue;
                }

                // Exceptions from DetectModemOnPort are not caught here, so one failure stops the
                // rest of the stored modems.
                DetectModemOnPort(m.IMEI, m.Port);
            }
        }

        /// <summary>
        /// Reconnects one stored modem. It takes the baud rate from the row with this IMEI and
        /// port, marks every row with this IMEI inactive, then builds a controller on sPort. With
        /// no DBcomm it does nothing.
        /// </summary>
        private void DetectModemOnPort(string sIMEI, string sPort)
        {
            try
            {
                if (DBcomm != null)
                {

                    // Every row sharing the IMEI is reset, not only the one on sPort. For example,
                    // IMEI X stored on COM3 and COM7, called with COM3, takes COM3's baud rate and
                    // marks both rows inactive. If several rows on sPort have a baud rate, the
                    // last one read wins; if none has one, EDefBaudRate stays.
                    IQueryable<Modem> dMods = from dMod in DBcomm.Modems where dMod.IMEI == sIMEI && dMod.IMEI != "#GPRSServer#" select dMod;
                    int nBaudRate = (int)EDefBaudRate;
                    foreach (Modem mModem in dMods)
                    {
                        if (mModem.Port == sPort)
                        {
                            if (mModem.BaudRate.HasValue)
                                nBaudRate = mModem.BaudRate.Value;
                        }
                        mModem.Active = false;
                        try
                        {
                            // Each row is submitted on its own. A ChangeConflictException is
                            // ignored so a concurrent edit does not block the reconnect; any other
                            // error is rethrown.
                            DBcomm.SubmitChanges(System.Data.Linq.ConflictMode.ContinueOnConflict);
                        }
                        catch (Exception iex)
                        {
                            if (iex.GetType() != typeof(System.Data.Linq.ChangeConflictException))
                            {
                                throw iex;
                            }
                        }
                    }

                    try
                    {
                        //v3
                        if (ConfigurationManager.AppSettings["mcenabled"] != null && ConfigurationManager.AppSettings["mcenabled"] == "1")
                        {
                            CommController newModem = new CommController();
                            newModem.InboxReadInterval = this.tmServConfig.ReadModemInterval;
                            newModem.ModemNotificationSettingsChanged += new DModemNotificationSettingsChanged(h_ctrl_ModemNotificationSettingsChanged);
                            newModem.ModemDetectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            newModem.NewMessageReceived += new DNewMessageReceived(h_TMGateway_NewMessageReceived);
                            newModem.MessageSending += new DMessageSending(h_TMGateway_MessageSending);
                            newModem.MessageSent += new DMessageSent(h_TMGateway_MessageSent);
                            newModem.ModemFound += new DModemFound(h_TMGateway_ModemFound);

                            // Both controller kinds open at nBaudRate here, unlike the other
                            // probes, where the V2 path always uses EDefBaudRate.
                            if (newModem.InitializeModem(sPort, (mCore.BaudRate)nBaudRate, DataBits.EIGHTBITS, StopBits.ONE, Parity.NO_PARITY, FlowControl.None) != false)
                            {
                                arrCommsController.Add(newModem);
                            }
                        }
                        else
                        {
                            //v2
                            V2CommController newModem = new V2CommController(sPort, nBaudRate, 8, 300, 300);
                            newModem.ModemDetectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            newModem.ModemDisconnectionError += new DModemDetectionError(h_TMGateway_ModemDetectionError);
                            newModem.LogEnabled = true;
                            newModem.ATCommandSent += new LogATSent(h_v2commController_ATCommandSent);
                            newModem.ATResponseReceived += new LogATReceived(h_v2commController_ATResponseReceived);
                            newModem.ModemFound += new DModemFound(h_TMGateway_ModemFound);
                            newModem.NewMessageReceived += new DNewMessageReceived(h_v2commController_NewMessageReceived);
                            newModem.MessageSending += new DOutboxSending(h_v2commController_MessageSending);
                            newModem.MessageSent += new DOutboxSent(h_v2commController_MessageSent);
                            newModem.OnNoResponse += new DCommmTimeOutNoResponse(h_v2commController_OnNoResponse);
                            newModem.OnNoMsgReceivedTimeout += new DCommmTimeOutNoResponse(h_v2commController_OnNoMsgReceivedTimeout);
                            newModem.OnModemError += new DCommmGeneralError(h_v2commController_OnGeneralModemError);

                            lock (detectedV2CommController)
                            {
                                detectedV2CommController.Add(newModem);
                            }

                            // Same tracking as the other probes: detectedV2CommController during
                            // initialization, arrV2CommController on success.
                            if (newModem.InitializeModem() == true)
                            {
                                lock (detectedV2CommController)
                                {
                                    detectedV2CommController.Remove(newModem);
                                }

                                arrV2CommController.Add(newModem);
                            }
                        }
                        //v3 END
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Event Handlers

        #region Updating and Output Processing
        /// <summary>
        /// Represents the method that will handle updates processing of the server.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_tmUpdatesProcessor_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is one-shot, so this handler decides whether polling goes on.
            // UpdatePending disables the timer, logs, moves the status to UpdateDownloading and
            // submits. Any other status, including null, re-enables it. With no
            // DBcore_UpdateProcessor, or no Gateway row, neither branch runs and the timer is not
            // re-enabled.
            if (this.DBcore_UpdateProcessor != null)
            {
                // KeepChanges reloads the rows so a status set by another process is seen on this
                // pass.
                this.DBcore_UpdateProcessor.Refresh(RefreshMode.KeepChanges, this.DBcore_UpdateProcessor.ServerComponents);
                ServerComponent sDBUpdateStatus = (from sv in this.DBcore_UpdateProcessor.ServerComponents where sv.SystemServerID == (int)EServerID.Gateway select sv).FirstOrDefault();
                if (sDBUpdateStatus != null)
                {
                    if (sDBUpdateStatus.CurrentStatus == (int)Pelvotra.M1.Security.SystemStatus.UpdatePending && sDBUpdateStatus.CurrentStatus != null)
                    {
                        this.tmUpdatesProcessor.Enabled = false;
                        LogAndNotify(ENotificationEvent.UpdatesDownload,
                            FormatMessage((int)ESysMessageID.UpdatesDownloading, "DownloadingUpdates"),
                            m_rmMainResxManager.GetString("DownloadingUpdates"));
                        // After this submit, the Gateway row no longer reads UpdatePending.
                        sDBUpdateStatus.CurrentStatus = (int)Pelvotra.M1.Security.SystemStatus.UpdateDownloading;
                        this.DBcore_UpdateProcessor.SubmitChanges();
                    }
                    else if (sDBUpdateStatus.CurrentStatus != (int)Pelvotra.M1.Security.SystemStatus.UpdatePending || sDBUpdateStatus.CurrentStatus == null)
                    {
                        this.tmUpdatesProcessor.Enabled = true;
                    }
                }
            }
        }

        private void h_webDownloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Logs only at multiples of c_SENDERROR_INCREMENT above the increment itself. With an
            // increment of 10, progress of 20 and 30 is logged, but 10 and 25 are not.
            if (e.ProgressPercentage > c_SENDERROR_INCREMENT && e.ProgressPercentage % c_SENDERROR_INCREMENT == 0)
            {
                this.objMainLogging.Info(FormatMessage((int)ESysMessageID.UpdatesDownloading, "DownloadingUpdates") + " " + e.ProgressPercentage.ToString() + "%");
            }
        }
        #endregion Updating and Output Processing

        #region Unhandled Exception Trappings
        private void h_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }
        #endregion Unhandled Exception Trappings

        #region Outbox Processing and Modem Detection Scanning
        private void h_tmOutboxProcessor_Elapsed(object sender, ElapsedEventArgs e)
        {
            // While bModemDetection is true the handler returns without touching Enabled. Because
            // the timer does not auto-reset, it does not fire again until something enables it.
            if (!bModemDetection)
            {
                tmOutboxProcessor.Enabled = false;

                // bIsProcessingOutbox skips a pass that would overlap a running one, yet the timer
                // is still re-enabled below, so polling continues.
                if (!bIsProcessingOutbox)
                {
                    // Same switch as the probes: mcenabled set to '1' runs ProcessOutbox, and any
                    // other value runs ProcessOutbox2.
                    if (ConfigurationManager.AppSettings["mcenabled"] != null && ConfigurationManager.AppSettings["mcenabled"] == "1")    
                        ProcessOutbox();
                    else
                        ProcessOutbox2();
                }
                tmOutboxProcessor.Enabled = true;
            }
        }
        #endregion Outbox Processing and Modem Detection Scanning
        #endregion Event Handlers

        #region Supportive Functions

        /// <summary>
        /// This method applies the server's current service status
        /// to the server's database if this server is logged into
        /// the central database.
        /// </summary>
        /// <param name="nStatus">Service status code as specified in the Pelvotra.M1.Security.SystemStatus enumeration</param>
        private void ApplyStatusInDB(int nStatus)
        {
            // Writes nStatus and the running assembly's version to the Gateway row, and creates
            // the row if it is missing. With no DBcore_UpdateStatus nothing happens. Database
            // errors are logged, not thrown, so the finally blocks in h_tmModemDetect_Elapsed do
            // not raise from here.
            try
            {
                if (this.DBcore_UpdateStatus != null)
                {
                    ServerComponent sDBUpdateStatus = (from sv in this.DBcore_UpdateStatus.ServerComponents where sv.SystemServerID == (int)EServerID.Gateway select sv).FirstOrDefault();
                    if (sDBUpdateStatus != null)
                    {
                        // OverwriteCurrentValues reloads the row before the update, so the submit
                        // changes only the status and version fields.
                        this.DBcore_UpdateStatus.Refresh(RefreshMode.OverwriteCurrentValues, sDBUpdateStatus);
                        sDBUpdateStatus.CurrentStatus = nStatus;
                        sDBUpdateStatus.CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        this.DBcore_UpdateStatus.SubmitChanges();
                    }
                    else
                    {
                        // Create the entry
                        ServerComponent sDBUpdatesNewStatus = new ServerComponent();
                        sDBUpdatesNewStatus.SystemServerID = (int)EServerID.Gateway;
                        sDBUpdatesNewStatus.CurrentStatus = nStatus;
                        sDBUpdatesNewStatus.CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        this.DBcore_UpdateStatus.ServerComponents.InsertOnSubmit(sDBUpdatesNewStatus);
                        this.DBcore_UpdateStatus.SubmitChanges();
                    }
                }
            }
            catch (Exception e)
            {
                this.objMainLogging.Error("Error accessing database: " + e.Message);
            }
        }
        #endregion Supportive Functions
    }
}
