/*
 * Sets up the service's NLog targets, checks the SQL Server connection, and handles the TCP
 * channel that fleet-monitor clients connect to and send commands through. objMainLogging is
 * assigned only in InitializeLogging, so that method has to run before the others that log through
 * it. sDBConnectionString is set only when TryConnectToDb succeeds, and every method that builds a
 * data context depends on it. Accepted sockets are wrapped in M1FleetClientConnection objects
 * whose DataReceived events reach h_m1_DataReceived, which parses pipe-separated "cmd" packets and
 * stores an OutboundSMS row for a matching connected device. SendM1CurrentDeviceConnections sends
 * the connected GPRS sessions back to each fleet client, and the remaining helpers keep modem,
 * status, syslog and auto-added device rows in the database.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Pelvotra.M1.Network;
using System.IO;
using System.Configuration.Install;
using System.Configuration;
using System.ServiceProcess;
using System.Data.SqlClient;
using Pelvotra.M1.Business;
using Pelvotra.M1.Commons;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using System.Resources;
using System.Reflection;
using Pelvotra.M1.Security;
using System.Security.Cryptography;
using NLog;
using System.Net.Cache;
using NLog.Config;



namespace Pelvotra.M1.Gateway.GPRSServer
{
	partial class TMGprs : ServiceBase
	{
        private void InitializeLogging()
        {
            
            // All targets and rules are collected here and applied in one step through
            // LogManager.Configuration at the end of the method. Loggers fetched earlier in the
            // method pick up the new configuration at that point.
            NLog.Config.LoggingConfiguration objTemp = new NLog.Config.LoggingConfiguration();

            // With ThrowExceptions on, NLog failures such as an unwritable log path reach the
            // caller of the logging method instead of being swallowed.
            LogManager.ThrowExceptions = true;

            NLog.Targets.FileTarget objFileTarget = new NLog.Targets.FileTarget();
            
            // Main logging
            objFileTarget.FileName = Path.Combine(tmServConfig.LogDirectory, "gatewaygprs.log");
            // NLog replaces {#######} with the archive number padded to seven digits. With the
            // Sequence numbering set below, archives are numbered 0000000, 0000001 and so on.
            objFileTarget.ArchiveFileName = Path.Combine(tmServConfig.ArchiveSettings.ArchiveLogDirectory, "gatewaygprs_archive_{#######}.log");
          
            //check archive logging setting
            if (tmServConfig.ArchiveSettings.ArchiveMethod == EArchiveLogType.Size)
            {
                // In size mode, time-based rolling is switched off so that only the file size
                // triggers an archive.
                objFileTarget.ArchiveEvery = NLog.Targets.FileArchivePeriod.None;
                // ArchiveMaxSize is multiplied by 1024, so the configured value is in kilobytes.
                // For example, 500 rolls the file at 512000 bytes.
                objFileTarget.ArchiveAboveSize = tmServConfig.ArchiveSettings.ArchiveMaxSize * 1024;
            }
            else
            {
                // In period mode ArchiveAboveSize is left at its default, so only the configured
                // period triggers archiving.
                objFileTarget.ArchiveEvery = tmServConfig.ArchiveSettings.ArchivePeriod;
            
            }

            objFileTarget.EnableFileDelete = true;
            objFileTarget.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Sequence;
            // When this count is exceeded, NLog removes the oldest archives.
            objFileTarget.MaxArchiveFiles = tmServConfig.ArchiveSettings.ArchiveMaxFile;
            
            objFileTarget.CreateDirs = true;
            // The file target and the viewer target below use the same layout, so the viewer shows
            // the same lines as the file.
            objFileTarget.Layout = "${longdate} | ${level}|${message}";

            objFileTarget.Name = "fLog";

            NLog.Targets.NetworkTarget objViewerTarget = new NLog.Targets.NetworkTarget();
            // The viewer target always connects to loopback on the configured port, so the log
            // viewer has to listen on the same machine.
            objViewerTarget.Address = "tcp://127.0.0.1:" + tmServConfig.LogPortBroadcast.ToString();
            // KeepConnection reuses one TCP connection for successive messages instead of
            // connecting for each write.
            objViewerTarget.KeepConnection = true;
            objViewerTarget.Layout = "${longdate} | ${level}|${message}";
            objViewerTarget.Name = "nwLog";


            objTemp.AddTarget("fLog", objFileTarget);
            objTemp.AddTarget("nwLog", objViewerTarget);
            
            // Both rules match only the logger named "TMGprs" at Info and above. Each Info or
            // higher message goes to the file and to the viewer, and Debug and Trace calls on
            // objMainLogging are dropped.
            NLog.Config.LoggingRule objFileRule = new NLog.Config.LoggingRule("TMGprs", NLog.LogLevel.Info, objFileTarget);
            NLog.Config.LoggingRule objviewrRule = new NLog.Config.LoggingRule("TMGprs", NLog.LogLevel.Info, objViewerTarget);

            objTemp.LoggingRules.Add(objFileRule);
            objTemp.LoggingRules.Add(objviewrRule);

            // The logger name has to match the rule name exactly, or its messages reach no target.
            objMainLogging = LogManager.GetLogger("TMGprs");
            //----------------------------------

            // Submit sms logging
            NLog.Targets.FileTarget objSMSTarget = new NLog.Targets.FileTarget();
            // This file is archived monthly and at most 30 archives are kept.
            objSMSTarget.FileName = Path.Combine(tmServConfig.LogDirectory, "datadump.log");
            objSMSTarget.ArchiveFileName = Path.Combine(tmServConfig.ArchiveSettings.ArchiveLogDirectory, "datadump_archive_{#######}.log");
            objSMSTarget.ArchiveEvery = NLog.Targets.FileArchivePeriod.Month;
            objSMSTarget.MaxArchiveFiles = 30;
            objSMSTarget.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Sequence;
            objSMSTarget.CreateDirs = true;
            objSMSTarget.Layout = "${longdate}|${message}";
            objSMSTarget.Name = "fSMS";

            objTemp.AddTarget("fSMS", objSMSTarget);
            // The rule starts at Trace, so every level logged through objSMSLogging reaches
            // datadump.log. Each logger name here appears in only one rule, so the loggers do not
            // mix into each other's files.
            NLog.Config.LoggingRule objSMSRule = new NLog.Config.LoggingRule("TMGatewayGPRSlog", NLog.LogLevel.Trace, objSMSTarget);
            objTemp.LoggingRules.Add(objSMSRule);

            objSMSLogging = LogManager.GetLogger("TMGatewayGPRSlog");
            //----------------------------------------


            // M2M LOG INVALID
            NLog.Targets.FileTarget objM2MInvalidTarget = new NLog.Targets.FileTarget();
            objM2MInvalidTarget.FileName = Path.Combine(tmServConfig.LogDirectory, "m2minvalid.log");
            objM2MInvalidTarget.ArchiveFileName = Path.Combine(tmServConfig.ArchiveSettings.ArchiveLogDirectory, "m2minvalid_archive_{#######}.log");
          
            // The invalid-M2M log also rolls monthly and keeps 30 archives.
            objM2MInvalidTarget.ArchiveEvery = NLog.Targets.FileArchivePeriod.Month;
            objM2MInvalidTarget.MaxArchiveFiles = 30;
            objM2MInvalidTarget.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Sequence;
            objM2MInvalidTarget.CreateDirs = true;
            objM2MInvalidTarget.Layout = "${longdate}|${message}";
            objM2MInvalidTarget.Name = "fM2M";

            objTemp.AddTarget("fM2M", objM2MInvalidTarget);
            NLog.Config.LoggingRule objM2MInvalidRule = new NLog.Config.LoggingRule("TM_M2Mlog", NLog.LogLevel.Trace, objM2MInvalidTarget);
            objTemp.LoggingRules.Add(objM2MInvalidRule);

            // objM2MInvalidLogging writes only to m2minvalid.log.
            objM2MInvalidLogging = LogManager.GetLogger("TM_M2Mlog");
            
            //------------------


            //  MQ LOG
            NLog.Targets.FileTarget objMQTarget = new NLog.Targets.FileTarget();
            objMQTarget.FileName = Path.Combine(tmServConfig.LogDirectory, "mq.log");
            objMQTarget.ArchiveFileName = Path.Combine(tmServConfig.ArchiveSettings.ArchiveLogDirectory, "mq_archive_{#######}.log");
         
            // The MQ log rolls daily, so its 30 archives cover about a month.
            objMQTarget.ArchiveEvery = NLog.Targets.FileArchivePeriod.Day;
            objMQTarget.EnableFileDelete = true;
            objMQTarget.MaxArchiveFiles = 30;
            objMQTarget.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Sequence;
            objMQTarget.CreateDirs = true;
            objMQTarget.Layout = "${longdate}|${message}";
            objMQTarget.Name = "fMQ";

            objTemp.AddTarget("fMQ", objMQTarget);
            NLog.Config.LoggingRule objMQRule = new NLog.Config.LoggingRule("TMGPRSMQlog", NLog.LogLevel.Trace, objMQTarget);
            objTemp.LoggingRules.Add(objMQRule);

            // objMQLogging writes only to mq.log.
            objMQLogging = LogManager.GetLogger("TMGPRSMQlog");
            //----------------------------------

            
         
            LogManager.Configuration = objTemp;

                        
        }

        private string FormatMessage(int nID, string sMessage)
        {
            string sTemp = "{0} : {1}";

            // sMessage is a resource key, not the text itself. For example, (2001,
            // "ConnectToDBSuccessful") gives "2001 : " followed by the resource string. An unknown
            // key makes GetString return null, which string.Format renders as empty.
            return string.Format(sTemp, nID.ToString(), m_rmMainResxManager.GetString(sMessage));

          
        }

        private string FormatCustomMessage(int nID, string sMessage)
        {
            string sTemp = "{0} : {1}";

            // Same "ID : text" shape as FormatMessage, but the text is used as given, for messages
            // built at runtime such as exception text.
            return string.Format(sTemp, nID.ToString(), sMessage);
        }




        private void OnAccept(IAsyncResult ar)
        {

            try
            {
                // EndAccept completes the pending accept started on socFwd and returns the socket
                // of the new fleet client.
                Socket fwdClientSoc = socFwd.EndAccept(ar);

                // The raw socket is also kept in socClientFwd, alongside the wrapper created
                // below.
                socClientFwd.Add(fwdClientSoc);

                //Hook event handler
                M1FleetClientConnection objM1FleetClient = new M1FleetClientConnection(fwdClientSoc, 512);
                // The handlers are attached before StartReceiveData is called, so data that
                // arrives after receiving starts already has a handler.
                objM1FleetClient.DataReceived += new OnGprsClientDataReceived(h_m1_DataReceived);
                objM1FleetClient.DataSent += new Network.OnGprsClientDataSent(h_m1_DataSent);

                // SendM1CurrentDeviceConnections sends to every connection in this list.
                objM1FleetConnectionList.Add(objM1FleetClient);

                objM1FleetClient.StartReceiveData();


                // Each completed accept starts the next one, so only one accept is pending at a
                // time.
                socFwd.BeginAccept(new AsyncCallback(OnAccept), null);


            }
            catch (Exception ex)
            {
                // Thrown on from this callback, the failure would end the service.
                objMainLogging.Error("Error accepting a data forward connection: " + ex.Message);
            }
        }
        private void OnDataForward(IAsyncResult ar)
        {
            try
            {
                // The socket comes back as the state object passed to BeginSend, which lets one
                // callback serve any forwarded socket.
                Socket sok = (Socket) ar.AsyncState;
                // EndSend completes the asynchronous send, and a send failure surfaces as an
                // exception here.
                sok.EndSend(ar);
               

            }
            catch (Exception ex)
            {
               
                throw ex;
            }


        }

      

        private void TryConnectToDb()
        {
            SqlConnection cnt = null;
           
            try
            {

               // The connection string is built from the configured DB settings rather than read
               // whole from configuration.
               SqlConnectionStringBuilder objBuilder = new SqlConnectionStringBuilder();
             
                //build up connection strings
                objBuilder.DataSource = tmServConfig.DBConnectionSettings.Server;
                objBuilder.InitialCatalog = tmServConfig.DBConnectionSettings.DatabaseName;
                // Integrated security is set only when enabled. UserID and Password are still
                // filled in below in both cases.
                if(tmServConfig.DBConnectionSettings.UseIntegratedSecurity)
			    {
				    objBuilder.IntegratedSecurity = tmServConfig.DBConnectionSettings.UseIntegratedSecurity;
                }
                    // In SqlClient a ConnectTimeout of 0 means no limit, so the test Open below
                    // can wait indefinitely for the server.
                    objBuilder.ConnectTimeout = 0;
                    objBuilder.UserID = tmServConfig.DBConnectionSettings.Username;
                    // The configured password is stored encrypted and is decrypted here with the
                    // fixed Rij constants before it goes into the connection string.
                    objBuilder.Password = Utility.DecryptRij(tmServConfig.DBConnectionSettings.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);
                // MARS lets several readers stay open at once on one connection.
                objBuilder.MultipleActiveResultSets = true;


                // sTempConnString is written before the test, so it holds the string even when the
                // connection then fails.
                sTempConnString = objBuilder.ConnectionString;


                cnt = new SqlConnection(objBuilder.ConnectionString);
                cnt.Open();

                // The connection is closed at once because its only job is to prove that the
                // server and database can be reached.
                if (cnt != null && cnt.State == System.Data.ConnectionState.Open)
                {
                    cnt.Close();
                }

                // sDBConnectionString is assigned only after a successful open, so the data
                // contexts are built from a string that has worked once.
                sDBConnectionString = objBuilder.ConnectionString;
                objMainLogging.Info(FormatMessage(2001, "ConnectToDBSuccessful"));


            }
            catch (Exception ex)
            {
                // A failed step after Open could leave the test connection open, so it is closed
                // before the failure is logged.
                if (cnt != null && cnt.State == System.Data.ConnectionState.Open)
                {
                    cnt.Close();
                }

                // The logger may not exist yet if this runs before InitializeLogging. The
                // exception is then passed on, so the caller sees the failure.
                if (objMainLogging != null)
                {
                    objMainLogging.Info(FormatCustomMessage(3001, "UnableToConnectToDB " + ex.Message));
                }
                throw ex;
            }

        }

        private void ProcessModem(bool bIsActive)
        {
            try
            {
                LINQ_SQL_CommunicationDataContext objDB = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);

                // The server represents itself as a Modem row marked by the fixed IMEI
                // "#GPRSServer#", and the first such row is used.
                Modem objModem = objDB.Modems.Where(md => md.IMEI == "#GPRSServer#").FirstOrDefault();

                // This is an upsert: a row is inserted when none exists, otherwise the existing
                // row's Active flag is updated. One SubmitChanges saves either case.
                if (objModem == null)
                {
                    objModem = new Modem();
                    objModem.Port = "GPRS";
                    objModem.IMEI = "#GPRSServer#";
                    objModem.Active = bIsActive;

                    objDB.Modems.InsertOnSubmit(objModem);


                }
                else
                {
                    objModem.Active = bIsActive;
                    objModem.Port = "GPRS";
                    objModem.IMEI = "#GPRSServer#";

                }
                objDB.SubmitChanges();

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        private void LoadLanguageFiles()
        {
            objMainLogging.Info(FormatMessage(1015, "LoadingLanguage"));

            //Load language files
            string sPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LF");

            // The LF folder sits next to the executing assembly. If it is missing, GetFiles throws
            // before the loop and the exception reaches the caller.
            DirectoryInfo diPath = new DirectoryInfo(sPath);
            // The list of found files is kept in the fiLanguages field.
            fiLanguages = diPath.GetFiles("*.lf");

            for (int nCntr = 0; nCntr < fiLanguages.Length; nCntr++)
            {
                

                // Each file is loaded in its own try, so a file that fails is logged and the loop
                // goes on with the next.
                try
                {
                StaticLanguageFiles.Add(new LanguageFile(fiLanguages[nCntr].FullName));
                // Produces a line such as "1015 : <LanguageLoaded> name.lf. (<OK>)", with both
                // words taken from resources.
                objMainLogging.Info(FormatCustomMessage(1015, string.Format(m_rmMainResxManager.GetString("LanguageLoaded") + 
                    " {0}. (" + m_rmMainResxManager.GetString("OK") + ")", 
                    fiLanguages[nCntr].Name)));
                }
                catch (Exception exp)
                {
                    objMainLogging.Error("Failed to load language files.");
                }

            }

        }


        private void h_m1_DataReceived(object sender, EAGprsClientDataReceivedEventArgs edr)
        {
            // The buffer is reversed before CleanUpBytesPadding and reversed back before decoding,
            // so the text keeps its original byte order.
            byte[] sourceBytes = Utilities.CleanUpBytesPadding(Utilities.ReverseByteOrder(edr.Data));

            try
            {
                // An empty buffer left after the cleanup is ignored.
                if (sourceBytes.Length > 0)
                {
                    string sData = Encoding.ASCII.GetString(Utilities.ReverseByteOrder(sourceBytes));

                    // Expected form is "cmd|<target>|<message>[|<repeat>]". For example,
                    // "cmd|12345678|status|3" gives target "12345678", message "status" and repeat
                    // 3.
                    if (sData.Contains("|"))
                    {
                        string[] sPacket = sData.Split('|');

                        // Packets with three or more parts take the cmd path. Of the shorter
                        // packets, only two-part "fw" packets get any handling.
                        if (sPacket.Length >= 3)
                        {
                            if (sPacket[0].ToLower() == "cmd")
                            {
                                string sWhereToSend = sPacket[1];
                                string sMessage = sPacket[2];

                                int nTimesToRepeat = 1;
                                // The repeat count is read only when there are exactly four parts.
                                // With five or more parts it stays 1, and a non-numeric value also
                                // falls back to 1.
                                if (sPacket.Length == 4)
                                {
                                    try
                                    {
                                        nTimesToRepeat = int.Parse(sPacket[3]);
                                    }
                                    catch
                                    {
                                        nTimesToRepeat = 1;
                                    }
                                }


                                // The target is matched as a substring of SessionID and the first
                                // match wins. A short target such as "5678" matches any session
                                // that contains it.
                                M1GprsClientConnection objConn = _objMainGPRS.ClientConnections.Where(c => c != null 
                                    && c.SessionID != null 
                                    && c.SessionID.Contains(sWhereToSend)).FirstOrDefault();

                                // Messages containing both "fw" and "update" must pass
                                // CheckFWForDevice, or the packet is dropped without a reply.
                                if (sMessage.Contains("fw") && sMessage.Contains("update"))
                                {
                                    if (!this.CheckFWForDevice(sWhereToSend))
                                    {
                                        return;
                                    }
                                }

                                // With no connected session for the target, nothing is stored.
                                if (objConn != null)
                                {

                                    byte[] SendBytes = null;

                                    LINQ_SQL_CoreDataContext objDevice = new LINQ_SQL_CoreDataContext(sDBConnectionString);
                                    // The device also has to have an IMEI containing the target
                                    // and Flag set to true. Otherwise no row is written.
                                    Device objInternalDevice = objDevice.Devices.Where(dv => dv.IMEI != null
                                        && dv.IMEI.Contains(sWhereToSend)
                                        && dv.Flag == true).FirstOrDefault();

                                    if (objInternalDevice != null)
                                    {
                                        // A new GUID string becomes the row's QueueRef.
                                        Guid messageGuid = Guid.NewGuid();

                                        string messageId = messageGuid.ToString();

                                        OutboundSMS objCMDSMS = new OutboundSMS();

                                        // The repeat count is stored in the User_ID column. Status
                                        // and RetryNo start at 0.
                                        objCMDSMS.User_ID = nTimesToRepeat;
                                        objCMDSMS.Status = 0;
                                        objCMDSMS.Destination = sWhereToSend;
                                        objCMDSMS.DateCreated = DateTime.Now;
                                        objCMDSMS.MessageText = sMessage;
                                        objCMDSMS.Sender = "#GPRSServer#";

                                        objCMDSMS.RetryNo = 0;

                                        objCMDSMS.QueueRef = messageId;

                                        LINQ_SQL_CommunicationDataContext objCmdDb = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                                        objCmdDb.OutboundSMS.InsertOnSubmit(objCMDSMS);
                                        // The row is saved before the device-type branch, so it is
                                        // recorded whichever path follows, even if that path then
                                        // throws.
                                        objCmdDb.SubmitChanges();

                                        // Pocket devices, and T23 or T23Premimum devices that pass
                                        // the firmware text check, are sent through
                                        // CreateConsoleCommand. Other devices take the else
                                        // branch.
                                        if (objInternalDevice.DeviceType == (int)EDeviceType.Pocket
                                        || ((objInternalDevice.DeviceType == (int)EDeviceType.T23 || objInternalDevice.DeviceType == (int)EDeviceType.T23Premimum) && (objInternalDevice.Firmware != null && objInternalDevice.Firmware.Contains("1.0.8")&& objInternalDevice.Firmware.Contains("1.0.7") ) ))
                                        {
                                            // int.Parse throws on a non-numeric target. That
                                            // exception is rethrown by the outer catch after the
                                            // OutboundSMS row has already been saved.
                                            int messageSn = int.Parse(sWhereToSend);

                                            // BitConverter.GetBytes gives the four bytes of the
                                            // int in machine order. On little-endian hardware 1000
                                            // becomes E8 03 00 00.
                                            CreateConsoleCommand(objCMDSMS.Msg_ID, BitConverter.GetBytes(messageSn), sMessage, true);
                                        }
                                        else
                                        {
                                            // Other devices get the message text encoded as ASCII
                                            // bytes.
                                            SendBytes = Encoding.ASCII.GetBytes(sMessage);
                                        }



                                    }

                                }
                            }
                        }
                        else
                        {
                            if (sPacket.Length == 2)
                            {
                                if (sPacket[0].ToLower() == "fw")
                                {
                                    string sWhereToSend = sPacket[1];

                                    // The "fw" form matches SessionID exactly, unlike the
                                    // substring match used for cmd packets.
                                    M1GprsClientConnection objConn = _objMainGPRS.ClientConnections.Where(c => c != null && c.SessionID == sWhereToSend).FirstOrDefault();

                                }

                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return;
        }

        /// <summary>
        /// Empty handler, attached to each fleet connection in OnAccept.
        /// </summary>
        private void h_m1_DataSent(object sender, Network.EAGprsClientDataSentEventArgs eds)
        {
        }

      
       

        private void SendM1CurrentDeviceConnections()
        {
            try
            {
                StringBuilder sConnectedMobiles = new StringBuilder();
                if (_objMainGPRS.ClientConnections != null)
                {
                    foreach (M1GprsClientConnection objClient in _objMainGPRS.ClientConnections)
                    {
                        if (objClient != null)
                        {

                            // SessionIDs longer than 8 characters are shortened to their last 8
                            // and followed by ", ". For example, "359710041234567890" gives
                            // "34567890, ".
                            if (objClient.SessionID != null && objClient.SessionID.Length > 8)
                            {
                                sConnectedMobiles.Append(objClient.SessionID.Substring(objClient.SessionID.Length - 8, 8) + ", ");
                            }
                            else
                            {
                                // Shorter IDs are appended whole with a bare ",". A null SessionID
                                // contributes just ",".
                                sConnectedMobiles.Append(objClient.SessionID + ",");
                            }

                        }
                    }
                }
                //Send to fleet monitor
                if (objM1FleetConnectionList != null)
                {
                    foreach (M1FleetClientConnection objClient in objM1FleetConnectionList)
                    {
                        // Every fleet client gets the same "con|" message, and the list keeps its
                        // trailing separator.
                        byte[] sData = Encoding.ASCII.GetBytes("con|" + sConnectedMobiles.ToString());
                        objClient.StartSend(sData);
                    }

                }
            }
            catch (Exception ex)
            {
            }

        }


        private void CreateSysLog(int nEventID,  string sParameters, string sOtherInfo)
        {
            // With _disableSysLogs set, nothing is written and no old rows are purged.
            if (_disableSysLogs == true)
            {
                return;
            }

            try
            {                
                DateTime dtNow = DateTime.Now;
                SysLog objSyslog = new SysLog();
                
                objSyslog.EventID = nEventID;
                objSyslog.EventDateTime = dtNow;
                // Empty arguments leave Parameters and OtherInfo at their default values instead
                // of storing an empty string.
                if(sParameters != string.Empty)
                    objSyslog.Parameters = sParameters;
                if(sOtherInfo != string.Empty)
                    objSyslog.OtherInfo = sOtherInfo;
                
                using (LINQ_SQL_CommunicationDataContext db = new LINQ_SQL_CommunicationDataContext(sDBConnectionString))
                {
                    //delete rec of 1 month old
                    db.ExecuteCommand("DELETE from SysLogs where EventDateTime <= DATEADD(month,-1,getdate())");

                    db.SysLogs.InsertOnSubmit(objSyslog);
                    db.SubmitChanges();
                }



            }
            catch (Exception ex)
            {
            }
        }

        private void ApplyStatusInDB(int nStatus)
        {
            try
            {
                LINQ_SQL_CoreDataContext db = new LINQ_SQL_CoreDataContext(sDBConnectionString);

                if (db != null)
                {
                    // The component row is keyed by the fixed SystemServerID 1003 and is updated,
                    // or inserted when missing.
                    ServerComponent objComponent = db.ServerComponents.Where(sv => sv.SystemServerID == 1003).FirstOrDefault();
                    
                    if (objComponent != null)
                    {
                        objComponent.CurrentStatus = nStatus;
                        objComponent.CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();                       
                        db.SubmitChanges();
                        
                    }
                    else
                    {
                        objComponent = new ServerComponent();
                        objComponent.SystemServerID = 1003;
                        objComponent.CurrentStatus = nStatus;
                        objComponent.CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();                      
                        
                        db.ServerComponents.InsertOnSubmit(objComponent);
                        db.SubmitChanges();
                    }
                }
            }
            catch (Exception err)
            {
                // Failures are only logged under message 3020 and are not rethrown to the caller.
                objMainLogging.Error(FormatCustomMessage(3020, m_rmMainResxManager.GetString("GPRSStartError") + " "  + err.Message));
            }


        }
        
        private Device addUnknownLTFRBDevice(string ltfrbID)
        {
            try
            {
                // Returns null without touching the database when auto-adding is switched off.
                if (!_autoAddLTFRBDevice)
                {
                    return null;
                }
                    
                    // The new device gets placeholder IMEI and mobile values. The LTFRB ID serves
                    // as both its name and its LTFRB_ID.
                    Device objDevice = new Device();
                    objDevice.IMEI = "Unknown";
                    objDevice.Name = ltfrbID;
                    objDevice.Mobile_No = "Unknown";
                    objDevice.Password = "0000";
                    objDevice.DateTimeCreated = DateTime.Now;
                    objDevice.DateTimeLastModified = DateTime.Now;
                    objDevice.Flag = true;
                    objDevice.Enabled = true;
                    objDevice.CommMedium = (int)ECommunicationMedium.GPRS;
                    objDevice.LTFRB_ID = ltfrbID;

                    SysLog objSysLog = new SysLog();
                    objSysLog.EventDateTime = DateTime.Now;
                    objSysLog.EventID = 9103;
                    objSysLog.Parameters = "settings - new";

                    using (LINQ_SQL_CoreDataContext db = new LINQ_SQL_CoreDataContext(sDBConnectionString))
                    {

                        // The device is inserted first, in the core context, and the syslog row is
                        // written afterwards in a separate context. The two are separate submits,
                        // not one transaction.
                        db.Devices.InsertOnSubmit(objDevice);
                        db.SubmitChanges();
                    }


                    using (LINQ_SQL_CommunicationDataContext db = new LINQ_SQL_CommunicationDataContext(sDBConnectionString))
                    {
                        db.SysLogs.InsertOnSubmit(objSysLog);
                        db.SubmitChanges();
                    }


                    // The device is added to the in-memory _devices list so later lookups in this
                    // process find it without reloading.
                    _devices.Add(objDevice);

                
                    Permission newperm = new Permission();
                    newperm.Access_Type = 4;
                    // Access_Value holds the device ID as text, read after the Devices insert has
                    // been submitted.
                    newperm.Access_Value = objDevice.ID.ToString();

                    using (LINQ_SQL_SecurityDataContext db = new LINQ_SQL_SecurityDataContext(sDBConnectionString))
                    {

                        db.Permissions.InsertOnSubmit(newperm);

                        db.SubmitChanges();
                    }

                    objMainLogging.Info(FormatCustomMessage(4004, "(" + ltfrbID + " ) device was added automatically"));

                    return objDevice;
            }
            catch (Exception ex)
            {
                // Errors are logged with the message and stack trace, and the method then returns
                // null, as it does when auto-add is off.
                objMainLogging.Error(FormatCustomMessage(4010, "Error occured while adding (" + ltfrbID + ") device automatically.") + ex.Message + ex.StackTrace);
                
            }
            return null;
        }
	}
}
