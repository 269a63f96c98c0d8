/*
 * Watches modems for periods with no inbound messages, listens for third-party commands over a
 * socket, and does small clean-up tasks for the gateway service. CheckModemInactivity reads its
 * schedule from the notification settings. It then queries InboundSMS for each attached modem over
 * the window since the previous check, and raises a ModemInactivity notification when a modem
 * received nothing. InitializeThirdPartyComm builds a TMIntraServer from the configured address
 * and protocol and sends its DataReceived events to a handler. That handler parses
 * semicolon-separated commands into device inserts and OutboundSMS rows. ResetModemStatus and
 * CloseAllModems mark modems inactive in the database and dispose the V2 controllers.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

using NLog;
using NLog.Targets;

using Pelvotra;
using Pelvotra.M1.Gateway.Service;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;
using Pelvotra.M1.IntraComm;

#endregion

namespace Pelvotra.M1.Gateway.Service
{
    /// <summary>SMS Gateway NT Service </summary>
    /// <created>17-01-2007 09:38:26</created>
    public partial class TMGateway : ServiceBase
    {
        #region Class Methods

      

        #region Check Modem Inactivity
        /// <summary>checks the modems for inactivity (no incomming messages since the last period check)</summary>
        private void CheckModemInactivity()
        {
            try
            {
                // Returns only when no CommController exists and detection is on. With detection
                // off and an empty list, the loop does nothing but the timestamp below is still
                // advanced.
                if (arrCommsController.Count <= 0 && bModemDetection == true)
                {
                    return;
                }
                
                // StringData holds '|'-separated groups. The fifth group (index 4) is a comma list
                // of active flag, period value and period unit, e.g. "1,2,1" means check every 2
                // hours. Empty groups are dropped, so an empty group earlier in the string shifts
                // the index. A missing group or non-numeric value throws into the catch below, and
                // nothing is checked on that call.
                string[] sNotifEvents = tmServConfig.NotificationSettings.StringData.Split(
                    new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                string[] paramModemInactivityCheck = sNotifEvents[4].Split(
                    new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                //Periodic Time Check Settings
                int nInactivityCheckActivated = int.Parse(paramModemInactivityCheck[0]); //1-Activated | 0-deactivated
                int nPeriodicTimeValue = int.Parse(paramModemInactivityCheck[1]);
                int nPeriodicTimeUnits = int.Parse(paramModemInactivityCheck[2]); //0-Minutes | 1-Hours | 2-days
                // Stays zero when the unit is not 0, 1 or 2, so the check is then due on every
                // call.
                TimeSpan timeSpanDifferenceCheck = new TimeSpan(0, 0, 0, 0, 0);
                
                //The checking Time  range
                var modemInactiveInterval = new { dtCheckValue = DateTime.Now };

                // Year 1 means the field still holds its default DateTime, so the first call
                // starts the window now.
                if( this.dtLastCheckModemInactivity.Year == 1)
                    this.dtLastCheckModemInactivity = DateTime.Now;

                //check if the checkin time has come
                // and there are controllers started
                foreach (CommController commCont in this.arrCommsController)
                {
                    // Starts empty so the variable exists before a modem is known. Controllers
                    // without an AttachedModem are skipped below.
                    var outerModemVar = new
                    {
                        sModemIMEI = ""
                    };

                    if (commCont.AttachedModem != null)
                    {
                        outerModemVar = new
                        {
                            sModemIMEI = commCont.AttachedModem.IMEI
                        };

                        string sModemAlias = commCont.AttachedModem.GetModemAlias();
                        string sPort = commCont.AttachedModem.Port;

                        // With the check deactivated, the schedule is skipped and each call checks
                        // every modem over the window since the previous call.
                        if (nInactivityCheckActivated == 1)
                        {           
                            switch (nPeriodicTimeUnits)
                            {
                                case 0: //minutes
                                    timeSpanDifferenceCheck = new TimeSpan(0, nPeriodicTimeValue, 0);
                                    break;
                                case 1: //hours
                                    timeSpanDifferenceCheck = new TimeSpan(nPeriodicTimeValue, 0, 0);
                                    break;
                                case 2://days
                                    timeSpanDifferenceCheck = new TimeSpan(nPeriodicTimeValue, 0, 0, 0);
                                    break;
                            }
                            // Example: last check 10:00 and a period of 2 hours gives 12:00. A
                            // call at 11:30 returns, and a call at 12:05 goes on to query.
                            DateTime timerCheckAdded = this.dtLastCheckModemInactivity.Add(timeSpanDifferenceCheck);

                            // This return leaves the whole method, not just this modem, and skips
                            // the timestamp update, so the schedule keeps counting from the last
                            // completed check.
                            if (DateTime.Now < timerCheckAdded)
                            {
                                //modem not checked yet
                                return;
                            }
                            else
                            {
                                //take the interval from last inactivity warning
                                //from previous check and current check
                               modemInactiveInterval = new { 
                                    dtCheckValue = DateTime.Now 
                               };
                            }
                        }
                        // Deferred LINQ to SQL query for messages whose recipient is this modem's
                        // IMEI and whose receive time lies between the last check and the window
                        // end, both inclusive. It runs when Count() is called.
                        var iCountMessages = (from insms in this.DBcomm.InboundSMS
                                              where
                                              insms.DateTimeReceived
                                              >= this.dtLastCheckModemInactivity
                                              && insms.DateTimeReceived
                                              <= modemInactiveInterval.dtCheckValue
                                              &&
                                              insms.Receipient == outerModemVar.sModemIMEI
                                              select insms);

                        // No message in the window means the modem is reported. The text adds the
                        // window start, the window end (12-hour "hh" without AM/PM) and "(port)
                        // alias - IMEI" to the localized 2004 message.
                        if (iCountMessages.Count() == 0)
                        {
                            string strModemAdditionalInfo = "(" + sPort + ") " + sModemAlias + " - " + outerModemVar.sModemIMEI;
                            string strNotificationMsg = FormatMessage(2004, "ModemInactive") +
                                "({0} - {1}: ({2}))";
                            //EMAIL NOTIFICAITON
                            LogAndNotify(ENotificationEvent.ModemInactivity,
                                string.Format(strNotificationMsg, 
                                    this.dtLastCheckModemInactivity.ToString("MM/dd/yyyy hh:mm"),
                                    modemInactiveInterval.dtCheckValue.ToString("MM/dd/yyyy hh:mm"),
                                    strModemAdditionalInfo),
                                m_rmMainResxManager.GetString("Warning"));
                        }
                    }
                }
                // Reached only after every modem has been checked, so an early return or an
                // exception leaves the previous window start in place.
                this.dtLastCheckModemInactivity = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller never sees an exception from this method.
                objMainLogging.Error(string.Format("Error checking modem inactivity. {0}",ex.Message));
            }
        }
        #endregion
        #region Third party communication

        /// <summary>Initialize and start listening for third party data</summary>
        private void InitializeThirdPartyComm()
        {
            TMThirdPartyCommunicationSettings tmThirdPartyComm = this.tmServConfig.ThirdPartyCommSettings;

            // When third-party communication is disabled, tmIntServer is not created or assigned
            // here.
            if (tmThirdPartyComm.IsEnabled)
            {
                this.tmIntServer = new  TMIntraServer();
                TMThirdPartyCommunicationSettings tm3rdSett = tmServConfig.ThirdPartyCommSettings;
                // ListenDataFrom is "address:port", e.g. "*:5000" listens on every interface at
                // port 5000. Any other number of parts leaves address and port unset. A bad
                // address or port is logged as a warning and setup continues.
                string[] sData = tm3rdSett.ListenDataFrom.Split(new char[1] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (sData.Length == 2)
                {
                    if (sData[0] == "*")
                    {
                        this.tmIntServer.ListeningIP = IPAddress.Any;
                        this.tmIntServer.Port = int.Parse(sData[1]);
                    }
                    else
                    {
                        try
                        {
                            this.tmIntServer.ListeningIP = IPAddress.Parse(sData[0]);
                            this.tmIntServer.Port = int.Parse(sData[1]);
                        }
                        catch (Exception)
                        {
                            LogAndNotify(ENotificationEvent.Warn, "Cannot process listening ip config", "Third Party Comm Error");
                        }
                    }
                }
                TMThirdPartyCommunicationSettings tmM2MComm = tmServConfig.ThirdPartyCommSettings;
                // Only the exact lowercase "udp" selects UDP; every other value, including "UDP",
                // gives TCP.
                if (tmM2MComm.Protocol == "udp")
                {
                    this.tmIntServer.Protocol = ProtocolType.Udp;
                }
                else
                {
                    this.tmIntServer.Protocol = ProtocolType.Tcp;
                }
                //initialize and start tcp receiver
                this.tmIntServer.Initialize();
                // Every received payload from this server is routed to
                // h_tmIntraServer_DataReceived.
                this.tmIntServer.DataReceived += new OnDataReceived(h_tmIntraServer_DataReceived);
                objMainLogging.Info("Listening to " + tmServConfig.ThirdPartyCommSettings.ListenDataFrom + " initialized.");
            }
        }

        /// <summary>Received data from ThirdPartyCommSystem, only SMS for gateway supported at the moment</summary>
        private void h_tmIntraServer_DataReceived(object sender, TMIntraDataEventArgs eda)
        {
            //construct string
            string recived_string = Encoding.ASCII.GetString(eda.BytesReceived);
            objMainLogging.Info("Data received: " + recived_string);
            //custom protocol implementation
            string[] elements = recived_string.Split(';');

            // The payload is decoded as ASCII and split on ';'. "AD;<number>;<password>" adds a
            // device and queues its set-up SMS, and "SN;<number>;<text>" queues <text> to
            // <number>. The command word is case-insensitive, and any other command is ignored.
            if (elements[0].ToUpper() == "AD")
            {
                try
                {
                    // AD does not check the element count, so a short payload throws inside this
                    // try and is only logged. A failed insert also skips the SMS.
                    AddDevice(elements[1], elements[2]);
                    // One SMS carries all set-up commands joined by '>', e.g. password abc gives
                    // "OWNER,abc>COORD,ON>COORD,DEC>VERSION".
                    SendMessageToDevice(elements[1], "OWNER," + elements[2] + ">COORD,ON>COORD,DEC>VERSION");
                    objMainLogging.Info("Device manually added.");
                }
                catch (Exception){
                    objMainLogging.Error("Error adding a device.");
                }

            }
            else if (elements[0].ToUpper() == "SN" && elements.Length >= 3)
            {
                // There is no try block here, so a database error propagates to whatever raised
                // DataReceived.
                SendMessageToDevice(elements[1], elements[2]);
            }
        }

        /// <summary>Add new device to the system for backup </summary>
        private void AddDevice(string sNumber, string sPassword)
        {
            try
            {
                //Create new device and set all the parameters
                Device newDevice = new Device();
                // The IMEI is not known from the command, so a fixed placeholder is stored. Only
                // the mobile number and password come from the payload.
                newDevice.IMEI = "UNKNOWN";
                newDevice.Mobile_No = sNumber;
                newDevice.Password = sPassword;
                newDevice.Enabled = true;
                newDevice.Flag = true;
                newDevice.DateTimeCreated = DateTime.Now;
                newDevice.DateTimeLastModified = DateTime.Now;

                //Insert on submit
                DBcore.Devices.InsertOnSubmit(newDevice);
                // Saved immediately through DBcore; any exception is rethrown to the caller, which
                // logs it.
                DBcore.SubmitChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>Send Back Message from Operation Center Application</summary>
        private void SendMessageToDevice(string sNumber, string sMessage)
        {
            try
            {
                // Queues rather than sends: a row goes into OutboundSMS with status 0, retry count
                // 0, user 1, and the modem held in m_objFirstModemFound.
                OutboundSMS oSMS = new OutboundSMS();
                oSMS.DateCreated = DateTime.Now;
                oSMS.Status = 0;
                oSMS.User_ID = 1;
                oSMS.Modem = m_objFirstModemFound;
                oSMS.Destination = sNumber;
                oSMS.MessageText = sMessage;
                oSMS.RetryNo = 0;

                DBcomm.OutboundSMS.InsertOnSubmit(oSMS);
                DBcomm.SubmitChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region System Event Log
        private void CreateSysLog(int nEventID, string sParameters, string sOtherInfo)
        {
        }

        private void CreateSysLog(int nEventID, string sParameters)
        {
            // The shorter overloads forward to the three-argument form and fill missing text with
            // empty strings.
            CreateSysLog(nEventID, sParameters, string.Empty);
        }

        private void CreateSysLog(int nEventID)
        {
            CreateSysLog(nEventID, string.Empty, string.Empty);
        }

        /// <summary>Updates modem status after broken connection or other errors</summary>
        private void ResetModemStatus()
        {
            try
            {
                // Every modem row except the "#GPRSServer#" entry is set inactive and saved in one
                // SubmitChanges. A failure is only logged.
                var tblModems = from md in DBcomm.Modems
                            where md.IMEI != "#GPRSServer#"
                            select md;
                foreach (Modem md in tblModems)
                {
                    md.Active = false;
                }
                this.DBcomm.SubmitChanges();
              
            }
            catch (Exception ex)
            {
                this.objMainLogging.Error("Cannot reset modem status: " + ex.Message);
            }
        }

        #endregion
        #region Clean Task

        private void CloseAllModems()
        {
            // detectedV2CommController is disposed under its own lock, while arrV2CommController
            // is walked without one. Null entries are skipped, and neither list is emptied.
            lock (this.detectedV2CommController)
            {
                foreach (V2CommController v2CommController in this.detectedV2CommController)
                {
                    if (v2CommController != null)
                    {
                        v2CommController.Dispose();
                    }
                }
            }
            foreach (V2CommController v2CommController in this.arrV2CommController)
            {
                if (v2CommController != null)
                {
                    v2CommController.Dispose();
                }
            }
        }
        #endregion
        #endregion
    }
}
