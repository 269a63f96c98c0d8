/*
 * Receives each data packet raised by a GPRS client connection and routes it by format.
 * Connections uploading firmware only log it, and LTFRB and M2M v2 packets go to their own
 * processors. The rest are parsed into M1Data, reassembled from per-endpoint pieces, rejected with
 * NACK, answered as pings, written as device log files, used to drive firmware transfer, or turned
 * into LocationReport rows. Stored reports then get alert emails, zone, temperature, odometer,
 * alarm and scheduled-driving processing, an ACK or NACK, any pending post-OTA command and a
 * background client-information send. CombineDevLogPath keeps device log files inside their base
 * folder.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Configuration.Install;
using System.Configuration;
using System.Collections;
using System.Reflection;
using System.ServiceProcess;
using System.Resources;

using Pelvotra.M1.Communication;
using Pelvotra.M1.Network;
using Pelvotra.M1.Core;
using Pelvotra.M1.Business;
using Pelvotra.M1.Commons;
using System.Dynamic;
using System.Net.Mail;
using System.Data.Linq;
#endregion

namespace Pelvotra.M1.Gateway.GPRSServer
{
    /// <summary>
    /// TMGprs Service Implementation
    /// </summary>
    internal partial class TMGprs : ServiceBase
    {
        #region Private Methods

        /// <summary>
        /// Runs on the connection's data event, where sender is the M1GprsClientConnection that
        /// received edr. Branches are checked in a fixed order and most end in a return, so a
        /// packet is handled by at most one of them. Moving a check changes which format wins when
        /// bytes match several. State shared with the rest of the service includes dtLastRcvd,
        /// sLastWriteLogFilename, mdm, arrOTAUnits, the per-endpoint incomplete packet cache and
        /// the server's ClientConnections list.
        /// </summary>
        private void h_objMainGPRS_GprsClientDataReceived(object sender, EAGprsClientDataReceivedEventArgs edr)
        {
            // Stays null until the English language file is looked up in the report path. It is
            // later replaced by the parser's language and handed to zone checking.
            LanguageFile langFile = null;

            // A null sender or null event args leaves the handler before any state, including
            // dtLastRcvd, is updated.
            if (sender == null || edr == null)
            {
                return;
            }

            // Created only when a report has to go through the text parser, so binary-only paths
            // never build a parser.
            ReportParser RPars = null;

            M1Data m1data = null;

            // Updated for every non-null event, even packets that are later discarded, so it marks
            // the last bytes received and not the last report stored.
            dtLastRcvd = DateTime.Now;
            string strMessage = string.Empty;

            // A direct cast throws InvalidCastException if any other non-null sender type raises
            // the event, so after this line gprsClientSender is never null.
            M1GprsClientConnection gprsClientSender = (M1GprsClientConnection)sender;
            
            // The three contexts stay null until a branch needs the database. Each branch creates
            // them from sDBConnectionString and disposes them itself before it returns.
            LINQ_SQL_CommunicationDataContext dbCommunication = null;
            LINQ_SQL_CoreDataContext dbCore = null;
            LINQ_SQL_BusinessDataContext dbBusiness = null;

            // This string is the key for the incomplete packet cache, so a connection without a
            // socket shares the UNKNOWN_REMOTE_ENDPOINT key with every other such connection.
            string strRemoteEndPoint = M1GprsClientConnection.UNKNOWN_REMOTE_ENDPOINT;
            if (gprsClientSender != null && gprsClientSender.ConnectedSocket != null)
            {
                strRemoteEndPoint = gprsClientSender.ConnectedSocket.RemoteEndPoint.ToString();
            }

            // Byte logging is on when the logbytes setting parses to a number above zero, e.g.
            // "1". The setting is read and parsed again for every packet.
            if (int.Parse(System.Configuration.ConfigurationManager.AppSettings["logbytes"].ToString()) > 0)
            {
                if (_objMainGPRS.ClientConnections != null)
                {
                    // Counts connections still open against those marked disconnected but still in
                    // the list.
                    objMainLogging.Info("Connections: ACTIVE: " +
                        _objMainGPRS.ClientConnections.Where(o => (o != null && !o.IsDisconnected)).Count().ToString() +
                        " FOR DISPOSAL: " + _objMainGPRS.ClientConnections.Where(o => o.IsDisconnected).Count().ToString());
                }

                // BitConverter.ToString renders the raw packet as dash-separated hex pairs, e.g.
                // bytes 0x67 and 0x70 become "67-70".
                objMainLogging.Info(FormatCustomMessage(MESSAGE_RECEIVED, strRemoteEndPoint + " - " + BitConverter.ToString(edr.Data)));
            }

            #region Custom Firmware Upload

            // While a firmware file is being pushed, every reply from the device belongs to the
            // transfer. It is only logged, and the handler returns without parsing it as a report.
            if (gprsClientSender.IsUploadingFile)
            {
                objMainLogging.Info(FormatCustomMessage(MESSAGE_RECEIVED, strRemoteEndPoint + " - " + BitConverter.ToString(edr.Data)));

                // This state only produces a warning; the connection stays open.
                if (gprsClientSender.IsMaxUCK)
                {
                    objMainLogging.Warn(FormatCustomMessage(MESSAGE_RECEIVED, strRemoteEndPoint + " - MAX UCK"));
                }

                // Reaching this state ends the transfer by closing the connection.
                if (gprsClientSender.IsMaxPlusPlus)
                {
                    objMainLogging.Warn(FormatCustomMessage(MESSAGE_RECEIVED, strRemoteEndPoint + " - MAX PLUS"));
                    gprsClientSender.CloseConnection();
                }

                // Like the previous check, this state closes the connection after the warning.
                if (gprsClientSender.IsMax_NonOtaBytes)
                {
                    objMainLogging.Warn(FormatCustomMessage(MESSAGE_RECEIVED, strRemoteEndPoint + " - MAX NON OTA BYTES"));
                    gprsClientSender.CloseConnection();
                }
                // The return sits outside the checks above, so no packet from an uploading
                // connection reaches report parsing, whatever its content.
                return;
            }

            #endregion

            #region LTFRB Processing

            // This check runs before the M2M v2 and M1 header checks, so a packet matching this
            // header is never parsed as another format.
            if (isLTFRBHeader(edr))
            {
                // When isNotExpired returns false, the packet is dropped with no reply and before
                // any database context is opened.
                if (!this.isNotExpired())
                {
                    return;
                }

                // The LTFRB processor gets all three contexts, created fresh for this packet.
                dbCommunication = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                dbCore = new LINQ_SQL_CoreDataContext(sDBConnectionString);
                dbBusiness = new LINQ_SQL_BusinessDataContext(sDBConnectionString);

                try
                {
                    // Any exception from the processor is logged and swallowed. The contexts below
                    // are then still disposed, and the handler ends normally.
                    processLTFRBHeaderData(gprsClientSender, edr, dbCommunication, dbCore, dbBusiness);
                }
                catch (Exception ee)
                {
                    objMainLogging.Error("LTFRB message cannot be processed: " + ee.Message + " " + ee.StackTrace);
                }

                if (dbCommunication != null) { dbCommunication.Dispose(); }
                if (dbCore != null) { dbCore.Dispose(); }
                if (dbBusiness != null) { dbBusiness.Dispose(); }

                return;
            }

            #endregion

            #region M2M V2 Processing

            // The second test sends follow-up bytes through this branch even without an M2M v2
            // header, as long as earlier pieces from the same remote endpoint are still cached.
            if (isM2Mv2Header(edr, strRemoteEndPoint) || hasIncompletePacketsM2Mv2(strRemoteEndPoint))
            {
                // As in the LTFRB branch, the contexts live only for this packet and are disposed
                // right after the try block.
                dbCommunication = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                dbCore = new LINQ_SQL_CoreDataContext(sDBConnectionString);
                dbBusiness = new LINQ_SQL_BusinessDataContext(sDBConnectionString);

                try
                {
                    // m1data is still null at this point, so the processor receives no M1Data from
                    // this handler.
                    processM2Mv2Data(gprsClientSender, edr, m1data, dbCommunication, dbCore, dbBusiness);

                    // Client information is sent on its own thread with a context created and
                    // disposed inside that thread. The handler disposes its own contexts right
                    // after this block and does not wait for the send.
                    var m2mClientInfoThread = new Thread(delegate ()
                    {
                        LINQ_SQL_CommunicationDataContext dbThreadCommunication = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                        try
                        {
                            // Here the information is sent as the Unit type, while the M1 ping
                            // path below uses the Device type.
                            gprsClientSender.SendClientInformation(ref dbThreadCommunication, bIsLogBytes, EClientInfoType.Unit);
                        }
                        finally
                        {
                            if (dbThreadCommunication != null) { dbThreadCommunication.Dispose(); }
                        }
                    });

                    // The thread starts only when the processor did not throw; on failure the
                    // catch below runs instead.
                    m2mClientInfoThread.Start();
                }
                catch (Exception ee)
                {
                    objMainLogging.Error("M2M message cannot be processed: " + ee.Message + " " + ee.StackTrace);

                    // Dropping the cached pieces for this endpoint keeps a failed packet from
                    // being joined onto the next one.
                    disposeIncompletePacket(strRemoteEndPoint, null, "Incomplete Packet Parts", edr);
                }

                if (dbCommunication != null) { dbCommunication.Dispose(); }
                if (dbCore != null) { dbCore.Dispose(); }
                if (dbBusiness != null) { dbBusiness.Dispose(); }
                return;
            }

            #endregion

            //parse header
            m1data = processHeaderData(gprsClientSender, edr);
            // When processHeaderData returns null, the handler returns without any reply of its
            // own.
            if (m1data == null)
            {
                return;
            }

            #region Incomplete Packets

            // An invalid M1Data may be one piece of a longer packet. checkIncompletePackets
            // decides this from the endpoint's cache and hands back, through edrProcess, the bytes
            // to parse again.
            if (!m1data.IsValid)
            {
                // The initial true is always overwritten by the call below.
                bool isIncompletePacket = true;
                EAGprsClientDataReceivedEventArgs edrProcess = null;
                isIncompletePacket = checkIncompletePackets(gprsClientSender, edr, m1data, out edrProcess);

                if (isIncompletePacket)
                {
                    try
                    {
                        // The candidate bytes are parsed again with the same terminator length
                        // used for normal packets.
                        m1data = new M1Data(edrProcess.Data, nTerminatorLen);

                        // No bytes means there is nothing to resolve yet. The handler waits for
                        // more data without logging or replying.
                        if (m1data.BytesSource.Length == 0) { return; }

                        // A valid header with the wrong length is still unfinished. The pieces are
                        // dropped with this reason, and the handler returns.
                        if (m1data.IsValidHeader && !m1data.IsValidPacketLength)
                        {
                            disposeIncompletePacket(strRemoteEndPoint, m1data, "Incomplete Packet Parts", edrProcess);
                            return;
                        }

                        // Only a complete, valid packet replaces edr and clears the cache. If it
                        // is still invalid, edr keeps the newest piece, and the bad packet section
                        // below decides what happens.
                        if (m1data.IsValid)
                        {
                            edr = edrProcess;
                            clearCachedPacket(strRemoteEndPoint);
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while parsing the joined bytes drops the cached pieces and
                        // ends handling of this packet.
                        disposeIncompletePacket(strRemoteEndPoint, m1data, "Can't resolve incomplete packet", edr);
                        return;
                    }
                }
                else
                {

                    // When the cache offers nothing to join, the invalid packet is dropped here
                    // and never reaches the NACK logic below.
                    disposeIncompletePacket(strRemoteEndPoint, m1data, "Incomplete Packet", edr);
                    return;
                }
            }

            #endregion Incomplete Packets

            #region Bad Packet

            // Only reached when reassembled bytes are still invalid. Such packets are answered
            // with NACK, kept waiting for more parts, or just logged, and then the handler
            // returns.
            if (!m1data.IsValid)
            {
                if (!gprsClientSender.IsUploadingFile)
                {
                    // Packets of at most six bytes that contain "+++" are only logged. Anything
                    // longer, or anything without "+++", goes through the NACK path.
                    if (!System.Text.Encoding.ASCII.GetString(edr.Data).Contains("+++") || edr.Data.Length > 6)
                    {
                        EAGprsClientDataReceivedEventArgs edrFromQueue = null;
                        // A cached piece for this endpoint means more parts may still arrive, so
                        // the packet is rejected only once the gap exceeds
                        // _waitPacketPartsSeconds. For example, with a limit of 10, a piece
                        // arriving 4 seconds after the cached one is left waiting.
                        bool hasQueuedData = _dictIncompletePackets.TryGetValue(strRemoteEndPoint, out edrFromQueue);
                        bool isDumpPacket = true;
                        if (hasQueuedData)
                        {
                            //Check if time exceed from current time and max packet time wait.
                            TimeSpan tsPacketParts = edrFromQueue.GetAbsoluteDiff(edr.Created);
                            // GetAbsoluteDiff measures the gap between the cached piece and this
                            // packet's Created time, whichever comes first.
                            isDumpPacket = tsPacketParts.TotalSeconds > this._waitPacketPartsSeconds;
                        }

                        if (isDumpPacket)
                        {
                            byte[] nack = System.Text.Encoding.ASCII.GetBytes("gprs,nack");
                            // The NACK is the plain ASCII text "gprs,nack", sent with an empty
                            // queue reference.
                            gprsClientSender.StartSend(nack, string.Empty);

                            objMainLogging.Info(FormatCustomMessage(MESSAGE_ACK, m_rmMainResxManager.GetString("SentMessage") + " - (" + gprsClientSender.RemoteEndPoint + ") - NACK"));

                            // The counter returns to zero only at the reset after the firmware
                            // start check. Invalid packets mixed with pings and device log
                            // messages therefore keep adding up, because those paths return before
                            // that reset.
                            gprsClientSender.InvalidDataCount += 1;

                            // The counter is raised before the test, so counts 1 to 5 pass and the
                            // sixth invalid packet closes the connection.
                            if (gprsClientSender.InvalidDataCount > 5)
                            {
                                //disconnect unnecessary connections
                                objMainLogging.Warn("Force disconnect. Max invalid data received reached.");
                                // The connection is closed, but the logging below still runs for
                                // this packet.
                                gprsClientSender.CloseConnection();
                            }

                            objMainLogging.Info(FormatCustomMessage(BAD_M1DATA, strRemoteEndPoint + " - " + m_rmMainResxManager.GetString("GPRSBytesDisregarded") + " - " + BitConverter.ToString(edr.Data)));

                            // The bytes are reversed and stripped of padding by the Utilities
                            // helpers, then written to the SMS log and the system log as hex. The
                            // system log also gets their text with the order reversed back.
                            byte[] bytesReversed = Utilities.CleanUpBytesPadding(Utilities.ReverseByteOrder(edr.Data));
                            objSMSLogging.Error(BitConverter.ToString(bytesReversed));

                            CreateSysLog(_SYSLOG_BAD_BYTES, BitConverter.ToString(bytesReversed), Encoding.ASCII.GetString(Utilities.ReverseByteOrder(bytesReversed)));
                        }

                        // m1data is released both after a NACK and while waiting for more parts.
                        if (m1data != null)
                        {
                            m1data.Dispose();
                            m1data = null;
                        }
                    }
                    else
                    {
                        objMainLogging.Info(strRemoteEndPoint + " - " + BitConverter.ToString(edr.Data));
                    }
                }
                // Every invalid packet ends here, whether it was NACKed, held for more parts or
                // only logged.
                return;
            }

            #endregion

            // A sender ID ties this socket to a device session. A connection not yet in the server
            // list is added after any older connection with the same session is closed.
            if (m1data.SenderID != null)
            {
                // The session ID is the sender ID, which later lets connections for the same
                // device be found by SessionID.
                gprsClientSender.SessionID = m1data.SenderID;

                if (!this._objMainGPRS.ClientConnections.Contains(gprsClientSender))
                {
                    // Called before Add, so the old connection for the session is closed before
                    // this one appears in the list.
                    CheckOldConnectionAndDisconnect(gprsClientSender.SessionID, gprsClientSender.ID);

                    this._objMainGPRS.ClientConnections.Add(gprsClientSender);

                    objMainLogging.Info("Added to list of connections...");
                }
            }

            // Runs for every valid packet, not only for newly added connections, passing this
            // connection's ID together with its session ID.
            CheckOldConnectionAndDisconnect(gprsClientSender.SessionID, gprsClientSender.ID);

            //Filter if message is IP Address PING
            if (m1data.PayloadString.ToUpper() == "PING")
            {
                // This check needs the payload to equal "PING" in any case. A ping padded with NUL
                // bytes fails it and is caught by the second ping filter after log processing,
                // which also looks up the device.
                sendPingResponse(gprsClientSender, m1data);

                if (gprsClientSender != null && m1data.SenderID != null)
                {
                    gprsClientSender.SessionID = m1data.SenderID;

                    // The handler does not wait for this send; it disposes m1data and returns
                    // straight after starting the thread.
                    var ipPingInfo = new Thread(delegate ()
                    {
                        gprsClientSender.SendClientInformation(ref dbCommunication);
                    });

                    ipPingInfo.Start();
                }

                if (m1data != null)
                {
                    m1data.Dispose();
                    m1data = null;
                }
                return;
            }

            // isReportProcessed decides the final NACK, the post-processing and the ACK. It
            // becomes true only when the text report path finishes its storage block without
            // throwing.
            bool isReportProcessed = false;
            // dev and lrToInsert are declared at method scope because the steps after the main
            // try, such as post-processing and the dumped-report logs, use them.
            Device dev = null;
            LocationReport lrToInsert = null;

            #region Normal Processing

            //Main processing of TCS Packets

            dbCommunication = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
            // These contexts are shared by log processing, the second ping filter and report
            // storage. Each early return below disposes them itself.
            dbCore = new LINQ_SQL_CoreDataContext(sDBConnectionString);
            dbBusiness = new LINQ_SQL_BusinessDataContext(sDBConnectionString);

            try
            {
                #region Log File Processing

                // Device log messages are written to text files in a devlogs folder next to the
                // service assembly. Files are grouped in one folder per device IMEI, or per sender
                // ID when the device is unknown.
                if (m1data.IsLogMsg)
                {
                    // dev may be null here, in which case the folder and file name use the sender
                    // ID.
                    dev = getDevice(gprsClientSender, m1data.SenderID, dbCore);

                    // A log index message starts a new file. It only sets a new path in
                    // sLastWriteLogFilename; its own payload is not written to any file.
                    if (m1data.IsFileLogIndex)
                    {
                        //create new log file
                        string strFolder = string.Empty;

                        // The folder is resolved from the executing assembly's location, so log
                        // files follow the service installation and not the current directory.
                        string strCurrPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                        //allow log files to be retrieved from web
                        string strPublicFilesPath = System.IO.Path.Combine(strCurrPath, "devlogs");
                        if (!System.IO.Directory.Exists(strPublicFilesPath))
                        {
                            System.IO.Directory.CreateDirectory(strPublicFilesPath);
                        }

                        if (dev != null)
                        {
                            // CombineDevLogPath throws if the IMEI resolves outside devlogs. The
                            // catch after this region logs that and ends handling of the log
                            // message.
                            strFolder = CombineDevLogPath(strPublicFilesPath, dev.IMEI);
                            gprsClientSender.DetectedDeviceName = dev.Name;
                        }
                        else
                        {
                            //if device is unknown
                            strFolder = CombineDevLogPath(strPublicFilesPath, m1data.SenderID);
                        }

                        if (!System.IO.Directory.Exists(strFolder))
                        {
                            System.IO.Directory.CreateDirectory(strFolder);
                        }

                        string strLogFilename = string.Empty;
                        string strLogType = string.Empty;
                        // A LogType outside the five listed cases leaves strLogType empty, so the
                        // file name then starts with an underscore.
                        switch (m1data.LogType)
                        {
                            case EDevLogType.APPLog:
                                strLogType = "APPLog";
                                break;
                            case EDevLogType.GSMLog:
                                strLogType = "GSMLog";
                                break;
                            case EDevLogType.GPRSLog:
                                strLogType = "GPRSLog";
                                break;
                            case EDevLogType.GPSLog:
                                strLogType = "GPSLog";
                                break;
                            case EDevLogType.DUMPLog:
                                strLogType = "DUMPLog";
                                break;
                        }

                        if (dev != null)
                        {
                            // Date and time parts have no zero padding, e.g. month 3, hour 9 and
                            // minute 7 appear as "3", "9" and "7". The result has the form
                            // type_IMEI_year-month-day_hour-minute-second.txt.
                            strLogFilename = strLogType + "_"
                                + dev.IMEI + "_"
                                + DateTime.Now.Year.ToString()
                                + "-" + DateTime.Now.Month.ToString()
                                + "-" + DateTime.Now.Day.ToString()
                                + "_" + DateTime.Now.Hour.ToString()
                                + "-" + DateTime.Now.Minute.ToString()
                                + "-" + DateTime.Now.Second.ToString()
                                + ".txt";

                            gprsClientSender.DetectedDeviceName = dev.Name;
                        }
                        else
                        {
                            //if device is unknown
                            strLogFilename = strLogType + "_"
                                + m1data.SenderID.ToString() + "_"
                                + DateTime.Now.Year.ToString()
                                + "-" + DateTime.Now.Month.ToString()
                                + "-" + DateTime.Now.Day.ToString()
                                + "_" + DateTime.Now.Hour.ToString()
                                + "-" + DateTime.Now.Minute.ToString()
                                + "-" + DateTime.Now.Second.ToString()
                                + ".txt";
                        }

                        string strLogCompletePath = CombineDevLogPath(strFolder, strLogFilename);
                        // sLastWriteLogFilename is a field of the service, not of the connection.
                        // The next non-index log message from any device appends to the file
                        // chosen most recently here.
                        this.sLastWriteLogFilename = strLogCompletePath;
                    }
                    else
                    {
                        // Non-index log messages append to the current file. If no file has been
                        // chosen yet, one is created with the same naming rules as above.
                        if (this.sLastWriteLogFilename.Length == 0)
                        {
                            //create new log file
                            string strFolder = string.Empty;

                            string strCurrPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                            //allow log files to be retrieved from web
                            string strPublicFilesPath = System.IO.Path.Combine(strCurrPath, "devlogs");
                            if (!System.IO.Directory.Exists(strPublicFilesPath))
                            {
                                System.IO.Directory.CreateDirectory(strPublicFilesPath);
                            }

                            if (dev != null)
                            {
                                strFolder = CombineDevLogPath(strPublicFilesPath, dev.IMEI);
                            }
                            else
                            {
                                //if device is unknown
                                strFolder = CombineDevLogPath(strPublicFilesPath, m1data.SenderID);
                            }

                            if (!System.IO.Directory.Exists(strFolder))
                            {
                                System.IO.Directory.CreateDirectory(strFolder);
                            }

                            string strLogFilename = string.Empty;
                            string strLogType = string.Empty;
                            switch (m1data.LogType)
                            {
                                case EDevLogType.APPLog:
                                    strLogType = "APPLog";
                                    break;
                                case EDevLogType.GSMLog:
                                    strLogType = "GSMLog";
                                    break;
                                case EDevLogType.GPRSLog:
                                    strLogType = "GPRSLog";
                                    break;
                                case EDevLogType.GPSLog:
                                    strLogType = "GPSLog";
                                    break;
                                case EDevLogType.DUMPLog:
                                    strLogType = "DUMPLog";
                                    break;
                            }

                            if (dev != null)
                            {
                                strLogFilename = strLogType + "_"
                                    + dev.IMEI + "_"
                                    + DateTime.Now.Year.ToString()
                                    + "-" + DateTime.Now.Month.ToString()
                                    + "-" + DateTime.Now.Day.ToString()
                                    + "_" + DateTime.Now.Hour.ToString()
                                    + "-" + DateTime.Now.Minute.ToString()
                                    + "-" + DateTime.Now.Second.ToString()
                                    + ".txt";
                            }
                            else
                            {
                                //if device is unknown
                                strLogFilename = strLogType + "_"
                                    + m1data.SenderID.ToString() + "_"
                                    + DateTime.Now.Year.ToString()
                                    + "-" + DateTime.Now.Month.ToString()
                                    + "-" + DateTime.Now.Day.ToString()
                                    + "_" + DateTime.Now.Hour.ToString()
                                    + "-" + DateTime.Now.Minute.ToString()
                                    + "-" + DateTime.Now.Second.ToString()
                                    + ".txt";
                            }

                            string strLogCompletePath = CombineDevLogPath(strFolder, strLogFilename);
                            this.sLastWriteLogFilename = strLogCompletePath;
                        }

                        // With append set to true, StreamWriter creates the file if it is missing
                        // and adds the payload text as it is, with no line break added.
                        StreamWriter writer = new StreamWriter(this.sLastWriteLogFilename, true);
                        writer.Write(m1data.PayloadString);
                        writer.Close();
                    }

                    objMainLogging.Info("Log file data: " + m1data.PayloadString);
                    objMainLogging.Info("Log file: " + this.sLastWriteLogFilename);

                    // A single 0x06 byte acknowledges each log message, index or not, after it has
                    // been written.
                    gprsClientSender.StartSend(new byte[] { 0x06 }, string.Empty);

                    // DeviceLogger receives dev even when it is null for an unknown sender.
                    DeviceLogger(dev, m1data);

                    if (m1data != null) { m1data.Dispose(); m1data = null; }

                    if (dbCommunication != null) { dbCommunication.Dispose(); }
                    if (dbCore != null) { dbCore.Dispose(); }
                    if (dbBusiness != null) { dbBusiness.Dispose(); }

                    return;
                }
                #endregion Log File Processing

            }
            catch (Exception ee)
            {
                // An error in log processing is logged. A log message then stops here, while any
                // other message goes on to the ping filter.
                objMainLogging.Error(ee.Message + " - " + ee.StackTrace);

                if (m1data != null && m1data.IsLogMsg)
                {
                    return;
                }
            }


            //Filter if message is 'ping'
            if (m1data.PayloadString.Replace("\0", string.Empty).ToUpper() == "PING")
            {
                // This filter removes NUL bytes before comparing, so "PING" followed by zero
                // padding is accepted here. The reply is given the device found by getDevice.
                dev = getDevice(gprsClientSender, m1data.SenderID, dbCore);

                // Unlike the first ping filter, this reply passes the looked-up device, which may
                // be null for an unknown sender.
                sendPingResponse(gprsClientSender, m1data, dev);

                if (m1data.SenderID != null)
                {
                    gprsClientSender.SessionID = m1data.SenderID;
                }

                // Any other connection already holding this session ID is disconnected, leaving
                // this socket as the only one for the sender.
                var devList = _objMainGPRS.ClientConnections.Where(o => o.SessionID == m1data.SenderID && o != gprsClientSender);

                foreach (M1GprsClientConnection d in devList)
                {
                    _objMainGPRS.DisconnectClient(d);
                }

                if (gprsClientSender != null)
                {
                    // Client information is sent as the Device type on a thread with its own
                    // context, because the handler disposes its contexts right after starting it.
                    var ipPingInfo = new Thread(delegate ()
                    {
                        LINQ_SQL_CommunicationDataContext dbThreadCommunication = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                        try
                        {
                            gprsClientSender.SendClientInformation(ref dbThreadCommunication, bIsLogBytes, EClientInfoType.Device, dev);
                        }
                        finally
                        {
                            if (dbThreadCommunication != null) { dbThreadCommunication.Dispose(); }
                        }
                    });

                    ipPingInfo.Start();
                }

                DeviceLogger(dev, m1data);

                if (m1data != null) { m1data.Dispose(); m1data = null; }

                if (dbCommunication != null) { dbCommunication.Dispose(); }
                if (dbCore != null) { dbCore.Dispose(); }
                if (dbBusiness != null) { dbBusiness.Dispose(); }

                return;
            }


            // A firmware transfer starts only when the payload contains "fw,start" in any case and
            // CheckFWForDevice allows it for this sender. The "fw,start" text has two comma parts,
            // so the packet also falls through the three-part test below.
            bool isFirmwareStart = m1data.PayloadString.Length > 0 && m1data.PayloadString.ToLower().Contains("fw,start") && CheckFWForDevice(m1data.SenderID);
            if (isFirmwareStart)
            {
                // The file is set before UploadFWBeginning, which starts the transfer using it.
                // Later packets then take the upload branch at the top of the handler.
                gprsClientSender.SetFWFile(sMainFW);
                gprsClientSender.UploadFWBeginning();
            }

            // Reaching this point counts as a good packet, so the invalid data counter used for
            // forced disconnects starts again at zero.
            gprsClientSender.InvalidDataCount = 0;

            #region Firmware Update

            // A payload starting with "fw" that splits into exactly three comma-separated parts
            // continues a transfer from the number in the third part. For example, "fw,x,37" calls
            // ContinueFW(37).
            if (m1data.PayloadString.StartsWith("fw"))
            {
                string[] FWString = m1data.PayloadString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (FWString.Length == 3)
                {
                    // int.Parse needs the third part to be a plain integer; any other text throws.
                    int nCurrentBGFW = int.Parse(FWString[2]);

                    gprsClientSender.SetFWFile(sMainFW);
                    gprsClientSender.ContinueFW(nCurrentBGFW);

                    DeviceLogger(dev, m1data);

                    // Firmware continuation messages are never stored as reports.
                    if (m1data != null) { m1data.Dispose(); m1data = null; }
                    return;
                }
            }
            #endregion


            //Check if we can process the coming byte data

            string strRawMessage = m1data.PayloadString;

            // payloadBytes is a lazy query over the non-zero bytes; Count() below walks it. A
            // payload of only zero bytes therefore gives a count of 0.
            IEnumerable<byte> payloadBytes = m1data.Payload.Where(bit => bit != 0);

            bool isEmptyPayload = payloadBytes != null && payloadBytes.Count() == 0;

            // && binds tighter than ||, so the test reads (not M2M and empty) or null. An all-zero
            // text payload is logged as blank and dropped, while an M2M packet with an all-zero
            // payload goes on.
            if (!m1data.IsM2MFormat && isEmptyPayload || payloadBytes == null)
            {
                objMainLogging.Info(FormatCustomMessage(MESSAGE_RECEIVED, m_rmMainResxManager.GetString("MessageReceived") + " - " + m1data.SenderID + ": (blank bytes)"));
                if (m1data != null)
                {
                    DeviceLogger(dev, m1data);
                    m1data.Dispose();
                    m1data = null;
                }
                return;
            }

            try
            {
                #region Language Processing
                // langFile is still null here, because nothing in the handler has set it yet, so
                // the English file is always looked up. A FileInfo whose name contains "ENGLISH"
                // in any case is matched to a loaded LanguageFile by full path, and the last match
                // wins.
                if (langFile == null)
                {
                    foreach (FileInfo fi in fiLanguages)
                    {
                        if (fi.Name.ToUpper().Contains("ENGLISH"))
                        {
                            foreach (LanguageFile lf in StaticLanguageFiles)
                            {
                                if (lf.FilePath == fi.FullName)
                                {
                                    langFile = lf;
                                }
                            }
                        }
                    }
                }

                #endregion Language Processing

                #region Device Processing

                // The device found for an earlier packet is cached on the connection, so later
                // packets skip the database lookup.
                if (gprsClientSender.DeviceIdentity != null)
                {
                    dev = (Device)gprsClientSender.DeviceIdentity;
                }

                if (dev == null)
                {
                    // The lookup matches a device with Flag 1 whose IMEI ends with the sender ID.
                    // For example, sender ID "12345678" matches IMEI "358000012345678". If several
                    // rows match, the first row returned is used.
                    dev = dbCore.ExecuteQuery<Device>("SELECT * FROM Device where IMEI is not null and Flag = 1 and IMEI like {0}", "%" + m1data.SenderID).FirstOrDefault();

                    // An unknown sender's text is parsed with device ID 0 only to decide how it is
                    // registered. The report parsed here is replaced before anything is stored.
                    if (dev == null)
                    {
                        if (RPars == null)
                        {
                            // The parser is built here only for unknown senders; known devices get
                            // theirs later in the text path.
                            RPars = new ReportParser();
                            RPars.LanguageFilesToUse = StaticLanguageFiles;
                            InitReportParser(ref RPars);
                        }

                        if (langFile != null)
                        {
                            RPars.Language = langFile;
                        }

                        lrToInsert = null;
                        try
                        {
                            if (!string.IsNullOrEmpty(strRawMessage))
                            {
                                // Parse errors are logged at Info level and then handled like a
                                // message that could not be parsed.
                                lrToInsert = RPars.Parse(strRawMessage, 0);
                            }
                        }
                        catch (Exception ee)
                        {
                            objMainLogging.Info("New device sending data. " + ee.Message);
                        }

                        // An unparsable first message still registers the sender as an unknown
                        // device and caches it on the connection, so the next packet finds it.
                        // Nothing is stored or acknowledged for this packet.
                        if (lrToInsert == null)
                        {
                            objMainLogging.Warn(FormatCustomMessage(BAD_M1DATA, strRemoteEndPoint + "[" + gprsClientSender.DetectedDeviceName + "] - " + m_rmMainResxManager.GetString("MessageDumped") + m1data.SenderID + ": " + m1data.PayloadString));

                            // The false argument is passed in both registration calls in this
                            // block.
                            dev = AddUnknownDevice(m1data.SenderID, false);

                            gprsClientSender.DeviceIdentity = dev;

                            if (dbCommunication != null) { dbCommunication.Dispose(); }
                            if (dbCore != null) { dbCore.Dispose(); }
                            if (dbBusiness != null) { dbBusiness.Dispose(); }

                            if (m1data != null) { DeviceLogger(dev, m1data); m1data.Dispose(); m1data = null; }
                            return;
                        }

                        // The parser's language is kept for the rest of this packet's processing.
                        langFile = RPars.Language;

                        // A CloudID report tries to parse the cloud ID before the sender is
                        // registered. Other report types are registered the same way without that
                        // step.
                        if (lrToInsert.Type == (int)EReportType.CloudID)
                        {
                            RPars.TryParseCloudID(strRawMessage);

                            dev = AddUnknownDevice(m1data.SenderID, false);
                            gprsClientSender.DeviceIdentity = dev;
                        }
                        else
                        {
                            dev = AddUnknownDevice(m1data.SenderID, false);
                            gprsClientSender.DeviceIdentity = dev;
                        }

                        if (dev != null && !string.IsNullOrEmpty(dev.LF_Name))
                        {
                            RPars.DeviceLFName = dev.LF_Name;
                        }
                    }

                    // Both the cached and the looked-up device end up on the connection. A device
                    // with a known type has the parser set up again for that type.
                    gprsClientSender.DeviceIdentity = dev;

                    if (dev != null && dev.DeviceType != null)
                    {
                        InitReportParser(ref RPars, dev);
                    }
                }

                Asset ass = null;

                // Without a device nothing is stored: isReportProcessed stays false, and the
                // packet is logged as dumped near the end.
                if (dev != null)
                {
                    gprsClientSender.DetectedDeviceName = dev.Name;

                    // M2M binary packets are handled entirely inside this block and return before
                    // the text parser runs. The exception is console messages with msg_id 14,
                    // whose text is passed on to the text path.
                    if (m1data.IsM2MFormat)
                    {
                        // The packet length is read from the header as a 16-bit integer in the
                        // host's byte order. For example, bytes 0x40 and 0x00 give 64 on a
                        // little-endian host, and that many bytes of the source are copied.
                        int nPacketLen = BitConverter.ToInt16(m1data.Header.BytesPacketLength, 0);

                        byte[] bytes_temp = new byte[nPacketLen];
                        Array.Copy(m1data.BytesSource, 0, bytes_temp, 0, bytes_temp.Length);

                        // The copied packet is forwarded before any check on its fields, so even
                        // packets dropped below are forwarded.
                        SendForward(bytes_temp);

                        // The ACK is built from the sequence number, the sender ID bytes and a
                        // four-byte block: the first two sequence number bytes followed by two
                        // zero bytes.
                        byte[] reply = CreateM2MACK(m1data.SequenceNumber, m1data.Header.BytesSenderID, new byte[] { m1data.Header.BytesSequenceNumber[0], m1data.Header.BytesSequenceNumber[1], 0, 0 });

                        // A packet whose fields could not be decoded is still acknowledged, then
                        // logged as unhandled and dropped.
                        if (m1data.M2MDataFields == null)
                        {
                            gprsClientSender.StartSend(reply, string.Empty);

                            objMainLogging.Info(FormatCustomMessage(MESSAGE_RECEIVED, strRemoteEndPoint + " - " + BitConverter.ToString(m1data.BytesSource)));
                            objMainLogging.Info(FormatCustomMessage(MESSAGE_RECEIVED, strRemoteEndPoint + " - UNHANDLED M2M DATA FORMAT"));

                            if (dbCommunication != null) { dbCommunication.Dispose(); }
                            if (dbCore != null) { dbCore.Dispose(); }
                            if (dbBusiness != null) { dbBusiness.Dispose(); }

                            DeviceLogger(dev, m1data);

                            if (m1data != null) { m1data.Dispose(); m1data = null; }
                            return;
                        }

                        // msg_id 255 is the one value that gets no ACK. It carries a msg_reference
                        // that confirms an outbound command, and the packet then ends without a
                        // report.
                        if (m1data.M2MDataFields != null && (ushort)m1data.GetM2MFieldValue("msg_id") != 255)
                        {
                            gprsClientSender.StartSend(reply, string.Empty);
                        }
                        else
                        {
                            // The field name is compared in lower case, so the stored name may use
                            // any case.
                            var field = m1data.M2MDataFields.Where(fld => (fld.Name.ToLower() == "msg_reference")).FirstOrDefault();

                            if (field != null)
                            {
                                // The reference value is turned into text and parsed as an int
                                // before the outbound message is confirmed.
                                ConfirmOutboundMessage(int.Parse(field.Value.ToString()));

                                objMainLogging.Info(FormatCustomMessage(MESSAGE_RECEIVED, strRemoteEndPoint + "ACK FOR COMMAND (" + BitConverter.ToString(field.BytesSource) + ")"));
                            }

                            DeviceLogger(dev, m1data);
                            if (m1data != null) { m1data.Dispose(); m1data = null; }
                            return;
                        }

                        var triggerField = m1data.M2MDataFields.Where(fld => (fld.Name.ToLower() == "report_trigger")).FirstOrDefault();

                        // Triggers above the maxreport_trigger setting are dropped, after the ACK
                        // already sent above. For example, with a limit of 40, trigger 41 is
                        // dropped.
                        if (triggerField != null && (ushort)m1data.GetM2MFieldValue("report_trigger") > ushort.Parse(System.Configuration.ConfigurationManager.AppSettings["maxreport_trigger"].ToString()))
                        {
                            objMainLogging.Error(FormatCustomMessage(BAD_M1DATA, strRemoteEndPoint + " - " + m_rmMainResxManager.GetString("GPRSBytesDisregarded") + " Report trigger not yet supported: " + ((ushort)m1data.GetM2MFieldValue("report_trigger")).ToString()));

                            // The payload is decoded as UTF-16 text for the system log entry.
                            CreateSysLog(60002, m1data.SenderID, Encoding.Unicode.GetString(m1data.Payload));

                            if (dbCommunication != null) { dbCommunication.Dispose(); }
                            if (dbCore != null) { dbCore.Dispose(); }
                            if (dbBusiness != null) { dbBusiness.Dispose(); }

                            DeviceLogger(dev, m1data);
                            if (m1data != null) { m1data.Dispose(); m1data = null; }
                            return;
                        }

                        // From here the M2M fields are mapped onto a new LocationReport for this
                        // device.
                        lrToInsert = new LocationReport();
                        lrToInsert.Device_ID = dev.ID;
                        lrToInsert.DateTime_Received = DateTime.UtcNow; //server time recieved - actual timestamp is in the message

                        var msgIDField = m1data.M2MDataFields.Where(fld => (fld.Name.ToLower() == "msg_id")).FirstOrDefault();
                        // SMSId holds the packet sequence number; Sequence is set from the same
                        // number before storing.
                        lrToInsert.SMSId = int.Parse(m1data.SequenceNumber.ToString());

                        var tsField = m1data.M2MDataFields.Where(fld => (fld.Name.ToLower() == "fix_timestamp")).FirstOrDefault();

                        // fix_timestamp is converted by Utilities.GetActualTimeStampUTC and marked
                        // as UTC before ConvertGeneratedUtcToLocal is applied with the device.
                        if (tsField != null)
                        {
                            DateTime dtINFO = Utilities.GetActualTimeStampUTC((UInt32)tsField.Value);
                            dtINFO = DateTime.SpecifyKind(dtINFO, DateTimeKind.Utc);

                            lrToInsert.Generated_Utc = dtINFO;

                            ConvertGeneratedUtcToLocal(lrToInsert, dev);
                        }

                        // HeaderString is the EM2MReportTrigger name of the trigger value. A value
                        // with no matching member becomes its number as text, and packets without
                        // a trigger are labelled "Info".
                        var typeField = m1data.M2MDataFields.Where(fld => (fld.Name.ToLower() == "report_trigger")).FirstOrDefault();
                        if (typeField != null)
                        {
                            lrToInsert.HeaderString = ((EM2MReportTrigger)(ushort)typeField.Value).ToString();
                        }
                        else
                        {
                            lrToInsert.HeaderString = "Info";
                        }

                        bool isConsoleMessage = false;

                        // Only the listed msg_id values become compact location reports; msg_id 14
                        // carries console text, and every other id is dropped without storing. A
                        // missing msg_id field leads to the Info branch instead.
                        if (msgIDField != null)
                        {
                            if ((ushort)msgIDField.Value == 256
                                || (ushort)msgIDField.Value == 257
                                || (ushort)msgIDField.Value == 258
                                || (ushort)msgIDField.Value == 1000
                                || (ushort)msgIDField.Value == 1001)
                            {
                                // The compact record copies the decoded fields one by one and is
                                // attached to the report at the end of this branch.
                                var m2mcompact = new M2M_ReportCompact();
                                m2mcompact.Report_Trigger = (int)(ushort)m1data.GetM2MFieldValue("report_trigger");
                                m2mcompact.State_Flag = (int)(ushort)m1data.GetM2MFieldValue("state_flags");

                                try
                                {
                                    // Coordinates arrive as integers scaled by 10^7, e.g.
                                    // 145678900 gives 14.56789. They are first read as uint; if
                                    // that cast fails, the catch reads them as int, which also
                                    // keeps negative values.
                                    m2mcompact.Latitude = double.Parse(((uint)m1data.GetM2MFieldValue("latitude") * 0.0000001).ToString());
                                    m2mcompact.Longitude = double.Parse(((uint)m1data.GetM2MFieldValue("longitude") * 0.0000001).ToString());
                                }
                                catch
                                {
                                    m2mcompact.Latitude = double.Parse(((int)m1data.GetM2MFieldValue("latitude") * 0.0000001).ToString());
                                    m2mcompact.Longitude = double.Parse(((int)m1data.GetM2MFieldValue("longitude") * 0.0000001).ToString());
                                }

                                // Each remaining field is cast straight to its expected type. A
                                // missing field or one of another type throws, and the outer catch
                                // then logs the whole packet as a processing error.
                                m2mcompact.Altitude = (int)(ushort)m1data.GetM2MFieldValue("altitude");
                                m2mcompact.Satellite_Fix = (int)(ushort)m1data.GetM2MFieldValue("satellite_fix");
                                m2mcompact.Satellite_Track = (int)(ushort)m1data.GetM2MFieldValue("satellite_track");
                                m2mcompact.GPS_Antenna_State = (int)(ushort)m1data.GetM2MFieldValue("gps_antenna_state");
                                m2mcompact.Speed = (int)(ushort)m1data.GetM2MFieldValue("speed");
                                m2mcompact.Direction = (int)(ushort)m1data.GetM2MFieldValue("direction");
                                // The uint value goes through text into int.Parse, which throws
                                // OverflowException above 2,147,483,647.
                                m2mcompact.Distance = int.Parse(((uint)m1data.GetM2MFieldValue("distance")).ToString());
                                m2mcompact.Battery_Voltage = (int)(ushort)m1data.GetM2MFieldValue("battery_voltage");
                                m2mcompact.Battery_ChargerStatus = (int)(ushort)m1data.GetM2MFieldValue("battery_charger_status");
                                m2mcompact.Fix_TimeStamp = int.Parse(((uint)m1data.GetM2MFieldValue("fix_timestamp")).ToString());
                                m2mcompact.Status_Flag = (int)(ushort)m1data.GetM2MFieldValue("status_flags");
                                m2mcompact.GSM_MCC = (int)(ushort)m1data.GetM2MFieldValue("gsm_mcc");
                                m2mcompact.GSM_MNC = (int)(ushort)m1data.GetM2MFieldValue("gsm_mnc");
                                m2mcompact.GSM_LAC = (int)(ushort)m1data.GetM2MFieldValue("gsm_lac");
                                m2mcompact.GSM_CID = (int)(ushort)m1data.GetM2MFieldValue("gsm_cid");
                                m2mcompact.GSM_NetworkStat = (int)(ushort)m1data.GetM2MFieldValue("gsm_network_status");
                                m2mcompact.GSM_ModuleTemp = (int)(ushort)m1data.GetM2MFieldValue("gsm_module_temp");
                                m2mcompact.Max_Speed = (int)(ushort)m1data.GetM2MFieldValue("max_speed");
                                m2mcompact.Min_Speed = (int)(ushort)m1data.GetM2MFieldValue("min_speed");
                                m2mcompact.Reserved = (int)(ushort)m1data.GetM2MFieldValue("reserved");
                                m2mcompact.TLD_RefID = (int)(ushort)m1data.GetM2MFieldValue("tld_ref_id");
                                m2mcompact.Bearing = (int)(ushort)m1data.GetM2MFieldValue("bearing_ref");
                                m2mcompact.Distance_Ref = int.Parse(((uint)m1data.GetM2MFieldValue("distance_ref")).ToString());

                                // The name and country fields are optional text and are copied
                                // only when present.
                                if (m1data.GetM2MFieldValue("name1") != null)
                                {
                                    m2mcompact.Name1 = m1data.GetM2MFieldValue("name1").ToString();
                                }

                                if (m1data.GetM2MFieldValue("name2") != null)
                                {
                                    m2mcompact.Name2 = m1data.GetM2MFieldValue("name2").ToString();
                                }

                                if (m1data.GetM2MFieldValue("name3") != null)
                                {
                                    m2mcompact.Name3 = m1data.GetM2MFieldValue("name3").ToString();
                                }

                                if (m1data.GetM2MFieldValue("country_code") != null)
                                {
                                    m2mcompact.Country_Code = m1data.GetM2MFieldValue("country_code").ToString();
                                }

                                #region Driver ID

                                // A driver ID whose bytes Utilities.IsEmptyArrayBytes does not
                                // treat as empty is matched, ignoring case, against DeviceDriver.
                                var field = m1data.GetM2MField("driver_id");

                                if (field != null)
                                {
                                    if (!Utilities.IsEmptyArrayBytes(field.BytesSource))
                                    {
                                        string strNewDriver = ((object)field.Value).ToString();

                                        DeviceDriver drv = null;
                                        drv = dbCore.ExecuteQuery<DeviceDriver>("SELECT * FROM DeviceDriver where UPPER(DriverID) = {0}", strNewDriver.ToUpper()).FirstOrDefault();

                                        if (drv != null)
                                        {
                                            lrToInsert.DriverID = drv.ID;
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // An unknown driver ID is added through AddDriver.
                                                // If that fails, the report is stored without a
                                                // driver.
                                                int nNewDrvID = this.AddDriver(null, strNewDriver);
                                                lrToInsert.DriverID = nNewDrvID;
                                            }
                                            catch (Exception)
                                            {
                                                objMainLogging.Error("Unable to insert new driver: " + strNewDriver);
                                            }
                                        }
                                    }
                                }
                                #endregion Driver ID

                                #region Analog Data
                                // ushort.MaxValue (65535) means there is no analog reading, so
                                // only other values are stored.
                                if (m1data.GetM2MFieldValue("analog_data") != null
                                    && (ushort)m1data.GetM2MFieldValue("analog_data") != ushort.MaxValue)
                                {
                                    m2mcompact.AnalogData = (Int32)(ushort)m1data.GetM2MFieldValue("analog_data"); //convert to int
                                }
                                #endregion Analog Data

                                #region Odometer
                                if (m1data.GetM2MFieldValue("odometer_data") != null)
                                {
                                    // Convert.ToInt32 throws OverflowException for odometer values
                                    // above 2,147,483,647, which ends processing of the packet
                                    // through the outer catch.
                                    UInt32 nOdoValue = (UInt32)m1data.GetM2MFieldValue("odometer_data");
                                    m2mcompact.OdometerData = Convert.ToInt32(nOdoValue);
                                }
                                #endregion Odometer

                                #region Temp Sensor 1
                                // Each temperature sensor is added only when its ID bytes are not
                                // empty. ProcessTempSensor turns the ID text into a sensor
                                // reference, and the reading is taken as a signed 16-bit value, so
                                // negative readings keep their sign.
                                field = m1data.GetM2MField("sensor1_id");

                                if (field != null)
                                {
                                    if (!Utilities.IsEmptyArrayBytes(field.BytesSource))
                                    {
                                        string strTempSensor1ID = ((object)field.Value).ToString();

                                        int nSensorRefId = 0;
                                        // One temperature row per sensor is added to the report,
                                        // so up to three can be stored with it.
                                        nSensorRefId = ProcessTempSensor(null, strTempSensor1ID);

                                        Int16 nTemp1SensorValue = (Int16)m1data.GetM2MFieldValue("sensor1_value");
                                        var tempSensor = new RL_LocationReport_TempSensor() { SensorID = nSensorRefId, SensorValue = nTemp1SensorValue };

                                        lrToInsert.RL_LocationReport_TempSensors.Add(tempSensor);
                                    }
                                }
                                #endregion Temp Sensor 1

                                #region Temp Sensor 2
                                field = m1data.GetM2MField("sensor2_id");

                                // Sensor 2 checks the field value for null before its bytes, then
                                // follows the same steps as sensors 1 and 3.
                                if (m1data.GetM2MFieldValue("sensor2_id") != null && !Utilities.IsEmptyArrayBytes(field.BytesSource))
                                {
                                    string strTempSensor2ID = ((object)field.Value).ToString();

                                    int nSensorRefId = 0;
                                    nSensorRefId = ProcessTempSensor(null, strTempSensor2ID);

                                    Int16 nTemp2SensorValue = (Int16)m1data.GetM2MFieldValue("sensor2_value");
                                    var tempSensor = new RL_LocationReport_TempSensor() { SensorID = nSensorRefId, SensorValue = nTemp2SensorValue };

                                    lrToInsert.RL_LocationReport_TempSensors.Add(tempSensor);
                                }
                                #endregion Temp Sensor 2

                                #region Temp Sensor 3
                                field = m1data.GetM2MField("sensor3_id");

                                if (field != null)
                                {
                                    if (!Utilities.IsEmptyArrayBytes(field.BytesSource))
                                    {
                                        string strTempSensor3ID = ((object)field.Value).ToString();

                                        int nSensorRefId = 0;
                                        nSensorRefId = ProcessTempSensor(null, strTempSensor3ID);

                                        Int16 nTemp3SensorValue = (Int16)m1data.GetM2MFieldValue("sensor3_value");
                                        var tempSensor = new RL_LocationReport_TempSensor() { SensorID = nSensorRefId, SensorValue = nTemp3SensorValue };

                                        lrToInsert.RL_LocationReport_TempSensors.Add(tempSensor);
                                    }
                                }
                                #endregion Temp Sensor 3

                                #region SOS button
                                // Trigger 28 marks the report as SOS. Otherwise the report type is
                                // the msg_id itself, e.g. msg_id 256 stores type 256.
                                field = m1data.GetM2MField("report_trigger");

                                if (field != null
                                    && (ushort)m1data.GetM2MFieldValue("report_trigger") == 28)
                                {
                                    lrToInsert.Type = (int)EReportType.SOS;
                                    lrToInsert.HeaderString = "SOS Button";
                                }
                                else
                                {
                                    lrToInsert.Type = (int)(ushort)msgIDField.Value;
                                }
                                #endregion SOS button

                                // The compact record is saved together with the report when the
                                // report is inserted.
                                lrToInsert.M2M_ReportCompacts.Add(m2mcompact);
                            }
                            else if ((ushort)msgIDField.Value == 14)
                            {
                                // The console field's value replaces strRawMessage, so the text
                                // parser below reads the console line instead of the binary
                                // payload.
                                var consoleField = m1data.M2MDataFields.Where(fld => (fld.Name.ToLower() == "console")).FirstOrDefault();

                                strRawMessage = ((object)consoleField.Value).ToString();

                                // A console message of only CR LF carries no text and is dropped.
                                if (strRawMessage == "\r\n")
                                {
                                    DeviceLogger(dev, m1data);
                                    if (m1data != null) { m1data.Dispose(); m1data = null; }
                                    return;
                                }

                                //console text is parsed as a normal report
                                isConsoleMessage = true;
                            }
                            else
                            {
                                // Any msg_id outside the handled values is dropped without a
                                // report.
                                DeviceLogger(dev, m1data);
                                if (m1data != null) { m1data.Dispose(); m1data = null; }
                                if (dbCommunication != null) { dbCommunication.Dispose(); }
                                if (dbCore != null) { dbCore.Dispose(); }
                                if (dbBusiness != null) { dbBusiness.Dispose(); }
                                return;
                            }
                        }
                        else
                        {
                            // Without a msg_id field the report is stored as Info. If the info
                            // text parses as a cloud ID, a DeviceClouds row with flag 0 is saved
                            // at once, before the report itself.
                            lrToInsert.Type = (int)EReportType.Info;
                            var infoReport = new InfoReport();
                            infoReport.Info_Details = strMessage;

                            //check if it has cloud id
                            var dcTemp = RPars.TryParseCloudID(infoReport.Info_Details);

                            if (dcTemp != null)
                            {
                                dcTemp.Device_Id = lrToInsert.Device_ID;
                                dcTemp.DateCreated = DateTime.Now;
                                dcTemp.Flag = 0;
                                dbCore.DeviceClouds.InsertOnSubmit(dcTemp);
                                dbCore.SubmitChanges();
                            }

                            lrToInsert.InfoReports.Add(infoReport);
                        }

                        // Console messages skip storage here and fall through to the text path.
                        // Every other M2M report is stored and returns inside this block.
                        if (!isConsoleMessage)
                        {
                            string strM2MAlertsEmail = string.Empty;

                            string[] strM2MAlertTypes = { };
                            if (dev.Alerts != null)
                            {
                                // dev.Alerts is a '|' separated list of report type numbers plus
                                // an email entry. For example, "3|7|<email>" gives alert types "3"
                                // and "7", and the first entry containing '@' is the recipient.
                                strM2MAlertTypes = dev.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Where(o => !o.Contains("@")).ToArray();

                                if (dev.Alerts.Contains("@"))
                                {
                                    strM2MAlertsEmail = dev.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Where(o => o.Contains("@")).FirstOrDefault();
                                }
                            }

                            // An alert is raised when the report's type number is in the list. The
                            // flag is set even when no email can be sent.
                            if (dev.Alerts != null && dev.Alerts.Length > 0 && strM2MAlertTypes.Contains(lrToInsert.Type.ToString()))
                            {
                                lrToInsert.AlertFlag = true;

                                if (strM2MAlertsEmail.Length > 0)
                                {
                                    if (smtpGlobal != null)
                                    {
                                        // The global SMTP setting is split on ';'. With five or
                                        // more parts, parts 0 to 4 are passed, the last parsed as
                                        // bool. With fewer, part 0 is passed, then two empty
                                        // strings, then parts 1 and 2, the last parsed as bool.
                                        string[] mailParams = smtpGlobal.CurrentValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                                        double dLat = 0;
                                        double dLong = 0;

                                        // Coordinates for the email come from the compact record
                                        // if there is one, otherwise from the first main report,
                                        // and otherwise stay 0.
                                        if (lrToInsert.M2M_ReportCompacts.Count > 0)
                                        {
                                            dLat = lrToInsert.M2M_ReportCompacts[0].Latitude.Value;
                                        }
                                        else if (lrToInsert.MainReports.Count > 0)
                                        {
                                            dLat = double.Parse(lrToInsert.MainReports[0].Latitude);
                                        }

                                        if (lrToInsert.M2M_ReportCompacts.Count > 0)
                                        {
                                            dLong = lrToInsert.M2M_ReportCompacts[0].Longitude.Value;
                                        }
                                        else if (lrToInsert.MainReports.Count > 0)
                                        {
                                            dLong = double.Parse(lrToInsert.MainReports[0].Longitude);
                                        }

                                        if (mailParams.Length >= 5)
                                        {
                                            string strHTMLTable = GenerateHTMLEmailAlert(strRawMessage, float.Parse(dLat.ToString()), float.Parse(dLong.ToString()));
                                            SendEmailAlert("Alert: (" + ((EReportType)lrToInsert.Type).ToString() + ") " + dev.Name, strHTMLTable, strM2MAlertsEmail, mailParams[0], mailParams[1], mailParams[2], mailParams[3], bool.Parse(mailParams[4]));
                                        }
                                        else
                                        {
                                            string strHTMLTable = GenerateHTMLEmailAlert(strRawMessage, float.Parse(dLat.ToString()), float.Parse(dLong.ToString()));
                                            SendEmailAlert("Alert: (" + ((EReportType)lrToInsert.Type).ToString() + ") " + dev.Name, strHTMLTable, strM2MAlertsEmail, mailParams[0], string.Empty, string.Empty, mailParams[1], bool.Parse(mailParams[2]));
                                        }
                                    }
                                }
                            }

                            // Sequence is set before the duplicate check, so a stored report keeps
                            // the packet's sequence number.
                            lrToInsert.Sequence = int.Parse(m1data.SequenceNumber.ToString());

                            // A repeated sequence number from the same sender is not inserted
                            // again, but logging, activity and client information below still run.
                            if (!IsSequenceNumberProcessedAlready(m1data.SenderID, m1data.SequenceNumber))
                            {
                                dbCore.LocationReports.InsertOnSubmit(lrToInsert);
                                dbCore.SubmitChanges();

                                // Odometer history is written only after the report is saved, and
                                // insertOdometerData receives the saved report together with the
                                // reading.
                                if (lrToInsert != null && lrToInsert.M2M_ReportCompacts.FirstOrDefault() != null)
                                {
                                    if (lrToInsert.M2M_ReportCompacts.FirstOrDefault().OdometerData != null)
                                    {
                                        var mainReport = lrToInsert.M2M_ReportCompacts.FirstOrDefault();
                                        insertOdometerData(dbCore, dev, lrToInsert, mainReport.OdometerData, null);
                                    }
                                }
                            }

                            objMainLogging.Info(FormatCustomMessage(MESSAGE_PROCESSED, strRemoteEndPoint + " - " +
                                m_rmMainResxManager.GetString("MessageProcessed") + dev.Name
                                + ": (" + ((object)msgIDField.Value).ToString() + ") " + m1data.Header.GetActualTimeStamp().ToLocalTime().ToString() + " "));

                            // The system log keeps at most the last eight characters of the sender
                            // ID, e.g. "123456789012345" is logged as "89012345".
                            if ((m1data.SenderID.Length > 8))
                            {
                                CreateSysLog(_SYSLOG_MESSAGE_PROCESSED, m1data.SenderID.Substring(m1data.SenderID.Length - 8, 8), string.Empty);
                            }
                            else
                            {
                                CreateSysLog(_SYSLOG_MESSAGE_PROCESSED, m1data.SenderID, string.Empty);
                            }

                            // Activity processing runs only for a report with a positive ID.
                            if (lrToInsert.ID > 0)
                            {
                                ProcessCurrentActivity(lrToInsert);
                            }

                            // Client information is sent on its own thread, with a context the
                            // thread creates and disposes itself.
                            if (gprsClientSender != null)
                            {
                                var ipPingInfo = new Thread(delegate ()
                                {
                                    LINQ_SQL_CommunicationDataContext dbThreadCommunication = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                                    try
                                    {
                                        gprsClientSender.SendClientInformation(ref dbThreadCommunication);
                                    }
                                    finally
                                    {
                                        if (dbThreadCommunication != null) { dbThreadCommunication.Dispose(); }
                                    }
                                });
                                ipPingInfo.Start();
                            }

                            DeviceLogger(dev, m1data);

                            if (dbCommunication != null) { dbCommunication.Dispose(); }
                            if (dbCore != null) { dbCore.Dispose(); }
                            if (dbBusiness != null) { dbBusiness.Dispose(); }

                            if (m1data != null) { m1data.Dispose(); m1data = null; }

                            // Stored M2M reports end here, so the text-path post-processing, final
                            // ACK, OTA command and zone checks do not run for them.
                            return;
                        }
                    }

                    #region Retrieve Alerts
                    // Alert types and the alert email are read from dev.Alerts in the same way as
                    // in the M2M path.
                    string strAlertsEmail = string.Empty;

                    string strAlerts = string.Empty;
                    string[] strAlertTypesTemp = { };
                    if (dev.Alerts != null)
                    {
                        strAlertTypesTemp = dev.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Where(o => !o.Contains("@")).ToArray();

                        if (dev.Alerts.Contains("@"))
                        {
                            strAlertsEmail = dev.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Where(o => o.Contains("@")).FirstOrDefault();
                        }
                    }

                    #endregion Retrieve Alerts

                    // The asset is looked up through the business context and attached to the
                    // report after alerts are handled.
                    ass = getAssetForDevice(dev, dbBusiness);

                    // A known device that reaches this point without a parser gets one set up for
                    // its device type and language file name.
                    if (RPars == null)
                    {
                        RPars = new ReportParser();
                        RPars.LanguageFilesToUse = StaticLanguageFiles;
                        InitReportParser(ref RPars, dev);

                        if (dev != null && !string.IsNullOrEmpty(dev.LF_Name))
                        {
                            RPars.DeviceLFName = dev.LF_Name;
                        }
                    }

                    if (langFile != null)
                    {
                        RPars.Language = langFile;
                    }

                    // The text report is parsed for the device's ID. A null result means the text
                    // was not understood and leads to the dumped-report branch below.
                    lrToInsert = RPars.Parse(strRawMessage, dev.ID);

                    // Info reports from packets with invalid encoding keep only the text that
                    // M1Data.CleanPayloadString leaves.
                    if (lrToInsert != null && lrToInsert.Type == (int)EReportType.Info && !m1data.IsValidEncoding)
                    {
                        var infoReport = lrToInsert.InfoReports.First();
                        infoReport.Info_Details = M1Data.CleanPayloadString(infoReport.Info_Details);
                    }

                    // A report that carries its own actual time gets its UTC time from
                    // ConvertLocalToGeneratedUtc with the device.
                    if (lrToInsert != null && lrToInsert.DateTime_Actual != null && dev != null)
                    {
                        ConvertLocalToGeneratedUtc(lrToInsert, dev);
                    }

                    #region Set Coordinates for Debug location reports
                    if (lrToInsert != null)
                    {
                        if (lrToInsert.Type == (int)EReportType.Accel || lrToInsert.Type == (int)EReportType.Decel)
                        {
                            float fLat = 0;
                            // Only the first main report's latitude is checked. A missing report
                            // or unparsable text leaves fLat at 0.
                            MainReport mRept = lrToInsert.MainReports.Count > 0 ? lrToInsert.MainReports[0] : null;

                            if (mRept != null)
                            {
                                if (!float.TryParse(mRept.Latitude, out fLat))
                                {
                                    fLat = 0;
                                }
                            }

                            // The time range check can drop an Accel or Decel report entirely by
                            // setting lrToInsert to null.
                            if (!accelDecelValidTimerangeCheck(lrToInsert, dbCore))
                            {
                                lrToInsert = null;
                            }

                            if (lrToInsert != null && fLat == 0)
                            {
                                // A kept report with latitude 0 takes its coordinates from the
                                // previous message.
                                getCoordFromPreviousMessage(lrToInsert, dbCore);
                            }
                        }
                    }
                    #endregion

                    // The parser's language is kept for zone checking later on.
                    langFile = RPars.Language;

                    // A text message that could not be parsed is logged as dumped and written
                    // whole to the SMS log. It is not stored.
                    if (lrToInsert == null)
                    {
                        objMainLogging.Warn(FormatCustomMessage(BAD_M1DATA,
                            strRemoteEndPoint + "[" + gprsClientSender.DetectedDeviceName + "] - " + m_rmMainResxManager.GetString("MessageDumped") + dev.Name + ": " + m1data.PayloadString));
                        //store whole string in SMS DB Log File

                        objSMSLogging.Warn(dev.Name + ": " + m1data.PayloadString);

                        try
                        {
                            if (dev != null)
                            {
                                // The device still gets an ACK as "gprs,ack," plus the sequence
                                // number, e.g. sequence 42 sends "gprs,ack,42".
                                byte[] msgAck = System.Text.Encoding.ASCII.GetBytes("gprs,ack," + m1data.SequenceNumber.ToString());
                                gprsClientSender.StartSend(msgAck, string.Empty);

                                objMainLogging.Info(FormatCustomMessage(MESSAGE_ACK, m_rmMainResxManager.GetString("SentMessage") + " - (" + gprsClientSender.RemoteEndPoint + ") - ACK," + m1data.SequenceNumber.ToString()));
                            }
                        }
                        catch (Exception ee)
                        {
                            objMainLogging.Info("Error" + m_rmMainResxManager.GetString("SentMessage") + " - (" + gprsClientSender.RemoteEndPoint + ") - ACK," + m1data.SequenceNumber.ToString() + ee.Message);
                        }

                        if (dbCommunication != null) { dbCommunication.Dispose(); }
                        if (dbCore != null) { dbCore.Dispose(); }
                        if (dbBusiness != null) { dbBusiness.Dispose(); }

                        if (m1data != null) { DeviceLogger(dev, m1data); m1data.Dispose(); m1data = null; }

                        return;
                    }

                    #region Driver RFID Creation

                    // Driver reports whose details contain "listplaces" update custom landmarks.
                    // Each place is matched by lower-case name and device, then inserted or
                    // overwritten, and linked to the device once.
                    if (lrToInsert.Type == (int)EReportType.Driver)
                    {
                        if (lrToInsert.InfoReports[0].Info_Details.ToLower().Contains("listplaces"))
                        {
                            var customLandmarks = RPars.TryParseListPlaces(strRawMessage, dev.ID);

                            if (customLandmarks != null)
                            {
                                foreach (CustomLandmark cl in customLandmarks)
                                {
                                    CustomLandmark clExisting = dbCore.ExecuteQuery<CustomLandmark>("SELECT * FROM CustomLandmark where LOWER(PlaceName) = {0} and DeviceID = {1}",
                                        cl.PlaceName.ToLower(), dev.ID).FirstOrDefault();

                                    int nLDID = 0;
                                    if (clExisting == null)
                                    {
                                        // A new landmark is submitted at once, so its ID can be
                                        // read back for the link row.
                                        dbCore.CustomLandmarks.InsertOnSubmit(cl);
                                        dbCore.SubmitChanges();

                                        nLDID = cl.ID;
                                    }
                                    else
                                    {
                                        clExisting.Latitude = cl.Latitude;
                                        clExisting.Longitude = cl.Longitude;
                                        clExisting.DeviceID = dev.ID;
                                        clExisting.IsEnabled = true;
                                        clExisting.Radius = cl.Radius;
                                        dbCore.SubmitChanges();

                                        nLDID = clExisting.ID;
                                    }

                                    int nCheckIsExisting = 0;
                                    // The link row is added only when no row already joins this
                                    // device and landmark, so repeated lists do not create
                                    // duplicate links.
                                    nCheckIsExisting = dbCore.ExecuteQuery<int>("SELECT COUNT(*) FROM RL_CustomLandmark_Device WHERE Device_ID = {0} and LD_ID = {1}", dev.ID, nLDID).FirstOrDefault();

                                    if (nCheckIsExisting == 0)
                                    {
                                        RL_CustomLandmark_Device clDevice = new RL_CustomLandmark_Device();
                                        clDevice.Device_ID = dev.ID;
                                        clDevice.LD_ID = nLDID;

                                        dbCore.RL_CustomLandmark_Devices.InsertOnSubmit(clDevice);
                                        dbCore.SubmitChanges();
                                    }
                                }
                            }
                        }
                    }

                    #endregion Driver RFID Creation

                    // For text reports the alert body depends on the type. Info alerts send the
                    // raw text, Trip alerts a table with start and end coordinates, and others a
                    // table with the first main report's coordinates.
                    if (dev.Alerts != null && dev.Alerts.Length > 0 && strAlertTypesTemp.Contains(lrToInsert.Type.ToString()))
                    {
                        lrToInsert.AlertFlag = true;

                        if (lrToInsert.Type == (int)EReportType.Info)
                        {
                            strAlerts = strRawMessage;
                        }
                        else if (lrToInsert.Type == (int)EReportType.Trip)
                        {
                            strAlerts = GenerateHTMLEmailAlert(strRawMessage, strRawMessage, float.Parse(lrToInsert.TripReports[0].Start_Latitude), float.Parse(lrToInsert.TripReports[0].Start_Longitude), float.Parse(lrToInsert.TripReports[0].End_Latitude), float.Parse(lrToInsert.TripReports[0].End_Longitude));
                        }
                        else
                        {
                            strAlerts = GenerateHTMLEmailAlert(strRawMessage, float.Parse(lrToInsert.MainReports[0].Latitude), float.Parse(lrToInsert.MainReports[0].Longitude));
                        }

                        // Email is sent only when dev.Alerts held an address and the global SMTP
                        // setting exists. Its parts are passed in the same way as in the M2M path.
                        if (strAlertsEmail.Length > 0 && smtpGlobal != null)
                        {
                            string[] mailParams = smtpGlobal.CurrentValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                            if (mailParams.Length >= 5)
                            {
                                SendEmailAlert("Alert: (" + ((EReportType)lrToInsert.Type).ToString() + ") " + dev.Name, strAlerts, strAlertsEmail, mailParams[0], mailParams[1], mailParams[2], mailParams[3], bool.Parse(mailParams[4]));
                            }
                            else
                            {
                                SendEmailAlert("Alert: (" + ((EReportType)lrToInsert.Type).ToString() + ") " + dev.Name, strAlerts, strAlertsEmail, mailParams[0], string.Empty, string.Empty, mailParams[1], bool.Parse(mailParams[2]));
                            }
                        }
                    }

                    if (ass != null)
                    {
                        lrToInsert.AssetId = ass.ID;
                    }

                    // A cloud ID already held by another device is saved with flag 3, a new one
                    // with flag 0, and one already held by this device is skipped.
                    if (lrToInsert.Type == (int)EReportType.CloudID)
                    {
                        var devCloud = RPars.TryParseCloudID(strRawMessage);
                        if (devCloud != null)
                        {
                            bool cloudStatus = false;
                            // The cloud ID comparison is done in lower case, so IDs differing only
                            // in case count as the same.
                            var result = dbCore.DeviceClouds.Where(dc => dc.Cloud_Id.ToLower() == devCloud.Cloud_Id.ToLower()).FirstOrDefault();

                            devCloud.Device_Id = lrToInsert.Device_ID;
                            devCloud.DateCreated = DateTime.Now;

                            if (result != null && result.Device_Id != lrToInsert.Device_ID)
                            {
                                //set duplicate
                                devCloud.Flag = 3;
                                cloudStatus = true;
                            }
                            else if (result == null)
                            {
                                //set testing
                                devCloud.Flag = (0);
                                cloudStatus = true;
                            }

                            if (cloudStatus)
                            {
                                dbCore.DeviceClouds.InsertOnSubmit(devCloud);
                                dbCore.SubmitChanges();

                                objMainLogging.Info(FormatCustomMessage(MESSAGE_PROCESSED, strRemoteEndPoint + " - " + m_rmMainResxManager.GetString("MessageProcessed") + " - " + dev.Name + ": CLOUD ID (processed)..."));
                            }
                            else
                            {
                                objMainLogging.Info(FormatCustomMessage(MESSAGE_PROCESSED, strRemoteEndPoint + " - " + m_rmMainResxManager.GetString("MessageProcessed") + " - " + dev.Name + ": CLOUD ID (skipped)..."));
                            }
                        }
                    }

                    // A firmware version response reloads the device row in this context and
                    // refreshes its IMEI, firmware, device type, location directory and language
                    // file details.
                    if (RPars.IsFirmwareResponse(strRawMessage))
                    {
                        var devToUpdate = dbCore.ExecuteQuery<Device>("SELECT * FROM Device WHERE ID = {0}", dev.ID).First();

                        devToUpdate.IMEI = RPars.GetVersionDetails("IMEI", strRawMessage);
                        devToUpdate.Firmware = RPars.GetVersionDetails("Firmware", strRawMessage);
                        // The device type is worked out again from the new firmware string, so it
                        // follows the version just reported.
                        devToUpdate.DeviceType = GetDeviceTypeFromFWVersion(devToUpdate.Firmware); //get device type after update
                        string strLocDir = RPars.GetVersionDetails("LocationDirectory", strRawMessage);
                        string strLang = RPars.GetVersionDetails("LanguageFile", strRawMessage);

                        // Directory and language values are "name,version" pairs, e.g. "X,2" sets
                        // name X and version 2. A value without a comma sets only the name and
                        // keeps the stored version.
                        string[] arrLocDir = strLocDir.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        string[] arrLang = strLang.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (arrLocDir.Length > 1)
                        {
                            devToUpdate.LD_Name = arrLocDir[0];
                            devToUpdate.LD_Version = arrLocDir[1];
                        }
                        else
                        {
                            devToUpdate.LD_Name = strLocDir;
                        }
                        if (arrLang.Length > 1)
                        {
                            devToUpdate.LF_Name = arrLang[0];
                            devToUpdate.LF_Version = arrLang[1];
                        }
                        else
                        {
                            devToUpdate.LF_Name = strLang;
                        }

                        dbCore.SubmitChanges();
                    }

                    #region Create System Modem

                    if (mdm == null)
                    {
                        // mdm is a field, so the system modem row with IMEI "#GPRSServer#" is
                        // looked up once and reused for later packets. While the row is missing no
                        // report is stored, yet isReportProcessed still becomes true below.
                        mdm = dbCommunication.ExecuteQuery<Modem>("SELECT * FROM Modem WHERE IMEI = {0}", "#GPRSServer#").FirstOrDefault();
                    }

                    if (mdm != null)
                    {
                        lrToInsert.DateTime_Received = DateTime.UtcNow;
                        if (lrToInsert.DateTime_Actual == null)
                        {
                            if (m1data != null)
                            {
                                // With no actual time in the report, the time from the packet
                                // header is used.
                                lrToInsert.DateTime_Actual = m1data.Header.GetActualTimeStamp();
                            }
                            else
                            {
                                lrToInsert.DateTime_Actual = lrToInsert.DateTime_Received;
                            }
                        }
                        else
                        {
                            // When futuretimestamp_useservertime is "1", a time more than the
                            // allowed days ahead is replaced by the server receive time. For
                            // example, with an allowance of 2, a report dated 3 days ahead gets
                            // the receive time.
                            if (System.Configuration.ConfigurationManager.AppSettings["futuretimestamp_useservertime"].ToString() == "1")
                            {
                                int nUserServerFutureAllowance = int.Parse(System.Configuration.ConfigurationManager.AppSettings["userservertime_futuretimedays_allowance"].ToString());

                                if (lrToInsert.DateTime_Actual > DateTime.Now)
                                {
                                    TimeSpan tsDiff = lrToInsert.DateTime_Actual.Value - DateTime.Now;

                                    if (tsDiff.TotalDays > nUserServerFutureAllowance)
                                    {
                                        lrToInsert.DateTime_Actual = lrToInsert.DateTime_Received;

                                        if (objMainLogging != null && strRawMessage != null)
                                        {
                                            objMainLogging.Error("Message is dated in the future: " + strRawMessage);
                                        }
                                    }
                                }
                            }
                            else if (!bSaveFutureReports)
                            {
                                // Otherwise, unless bSaveFutureReports is set, a report beyond the
                                // same allowance is dropped. It is logged as dumped, acknowledged
                                // under the EOF rule below, and the handler returns.
                                int nFutureTimestampLimit = int.Parse(System.Configuration.ConfigurationManager.AppSettings["userservertime_futuretimedays_allowance"].ToString());
                                if (lrToInsert.DateTime_Actual > DateTime.Now)
                                {
                                    TimeSpan tsDiff = lrToInsert.DateTime_Actual.Value - DateTime.Now;

                                    if (tsDiff.TotalDays > nFutureTimestampLimit)
                                    {
                                        if (dev == null)
                                        {
                                            objMainLogging.Warn(FormatCustomMessage(BAD_M1DATA, strRemoteEndPoint + "[" + m1data.SenderID + "] - " + m_rmMainResxManager.GetString("MessageDumped") + " - Future Report - " + m1data.SenderID + ": " + m1data.PayloadString));

                                            objSMSLogging.Warn(m1data.SenderID + ": " + m1data.PayloadString);
                                        }
                                        else
                                        {
                                            objMainLogging.Warn(FormatCustomMessage(BAD_M1DATA, strRemoteEndPoint + "[" + gprsClientSender.DetectedDeviceName + "] - " + m_rmMainResxManager.GetString("MessageDumped") + " - Future Report - " + dev.Name + ": " + m1data.PayloadString));

                                            objSMSLogging.Warn(dev.Name + ": " + m1data.PayloadString);
                                        }

                                        //message hasn't been processed but still need to send message
                                        if (dev != null && m1data.NeedConfirmation && !m1data.IsM2MFormat)
                                        {
                                            //send ack for blocked ack on discarded messages (see last section which blocked acks for discarded messages)
                                            if ((m1data.BytesTerminator != null && Encoding.ASCII.GetString(m1data.BytesTerminator).Contains("EOF"))
                                                || (!Encoding.ASCII.GetString(m1data.BytesTerminator).Contains("EOF") && gprsClientSender.LastDiregardedMsgID == m1data.SequenceNumber))
                                            {
                                                // An ACK is sent when the terminator contains "EOF",
                                                // or when this sequence number is the one whose ACK
                                                // was last withheld. For example, sequence 17
                                                // without EOF is first withheld and recorded; a
                                                // repeat of 17 is then acknowledged and the record
                                                // is reset to 0.
                                                try
                                                {
                                                    byte[] msgAck = System.Text.Encoding.ASCII.GetBytes("gprs,ack," + m1data.SequenceNumber.ToString());
                                                    gprsClientSender.StartSend(msgAck, string.Empty);

                                                    objMainLogging.Info(FormatCustomMessage(MESSAGE_ACK, m_rmMainResxManager.GetString("SentMessage") + " - (" + gprsClientSender.RemoteEndPoint + ") - ACK," + m1data.SequenceNumber.ToString()));
                                                    gprsClientSender.LastDiregardedMsgID = 0;
                                                }
                                                catch (Exception ee)
                                                {
                                                    objMainLogging.Info("Error" + m_rmMainResxManager.GetString("SentMessage") + " - (" + gprsClientSender.RemoteEndPoint + ") - ACK," + m1data.SequenceNumber.ToString() + ee.Message);
                                                }
                                            }
                                            else
                                            {
                                                // Withheld ACKs are remembered per connection, so
                                                // the next copy of the same sequence number gets
                                                // acknowledged.
                                                gprsClientSender.LastDiregardedMsgID = m1data.SequenceNumber;

                                                objMainLogging.Warn("ACK Disregarded, " + m1data.SequenceNumber.ToString());
                                            }
                                        }

                                        if (gprsClientSender != null)
                                        {
                                            var ipPingInfo = new Thread(delegate ()
                                            {
                                                LINQ_SQL_CommunicationDataContext dbThreadCommunication = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                                                try
                                                {
                                                    gprsClientSender.SendClientInformation(ref dbThreadCommunication);
                                                }
                                                finally
                                                {
                                                    if (dbThreadCommunication != null) { dbThreadCommunication.Dispose(); }
                                                }
                                            });
                                            ipPingInfo.Start();
                                        }

                                        if (dbCommunication != null) { dbCommunication.Dispose(); }
                                        if (dbCore != null) { dbCore.Dispose(); }
                                        if (dbBusiness != null) { dbBusiness.Dispose(); }

                                        if (m1data != null)
                                        {
                                            DeviceLogger(dev, m1data);
                                            m1data.Dispose();
                                            m1data = null;
                                        }
                                        return;
                                    }
                                }
                            }

                            // Separately from the future checks, a historytimestamp_useservertime
                            // value of "1" replaces times older than the allowed days with the
                            // receive time. For example, an allowance of 30 replaces any report
                            // dated before now minus 30 days.
                            if (System.Configuration.ConfigurationManager.AppSettings["historytimestamp_useservertime"].ToString() == "1")
                            {
                                int nUserServerHistoryAllowance = int.Parse(System.Configuration.ConfigurationManager.AppSettings["userservertime_historytimedays_allowance"].ToString());
                                DateTime dtServerHistoryAllowance = DateTime.Now.AddDays((-1) * nUserServerHistoryAllowance);

                                if (lrToInsert.DateTime_Actual < dtServerHistoryAllowance)
                                {
                                    lrToInsert.DateTime_Actual = lrToInsert.DateTime_Received;
                                    if (objMainLogging != null && strRawMessage != null)
                                    {
                                        objMainLogging.Error("Message is dated in the past: " + strRawMessage);
                                    }
                                }
                            }
                        }

                        lrToInsert.Sequence = int.Parse(m1data.SequenceNumber.ToString());

                        if (lrToInsert.DeviceDriver != null)
                        {
                            /*driver object might already be in DB context, update the driver object instead of inserting the object that was just created in this context*/
                            DeviceDriver devDriver = dbCore.DeviceDrivers.Where(drv => drv.DriverID.ToUpper() == lrToInsert.DeviceDriver.DriverID.ToUpper()).FirstOrDefault();
                            // Drivers are matched by upper-case driver ID. An existing row gets
                            // the new name and replaces the parsed driver on the report.
                            if (devDriver != null)
                            {
                                devDriver.DriverName = lrToInsert.DeviceDriver.DriverName;
                                lrToInsert.DeviceDriver = devDriver;
                            }
                            else
                            {
                                DeviceDriver dvrToInsert = lrToInsert.DeviceDriver;
                                // A driver not yet in the database is queued for insertion and
                                // saved with the report.
                                dbCore.DeviceDrivers.InsertOnSubmit(dvrToInsert);
                            }

                            objMainLogging.Info("Location report found with Driver id...");
                        }

                        // The same sequence number from the same sender is inserted at most once.
                        // Zone, activity and publishing below still run for a duplicate.
                        if (!IsSequenceNumberProcessedAlready(m1data.SenderID, m1data.SequenceNumber))
                        {
                            #region Force Adjust Time


                            // Time adjustment applies only when check_old_firmware_datetime is "1"
                            // and the device firmware, in lower case, is in the comma-separated
                            // check_old_firware_values list. A NullReferenceException there is
                            // logged, and the report is stored unadjusted.
                            if (ConfigurationManager.AppSettings["check_old_firmware_datetime"] == "1")
                            {
                                string[] strAdjustFWs = ConfigurationManager.AppSettings["check_old_firware_values"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                if (dev.Firmware != null && strAdjustFWs.Contains(dev.Firmware.ToLower()))
                                {
                                    try
                                    {
                                        CheckAndAdjustTime(lrToInsert, dev);
                                    }
                                    catch (NullReferenceException)
                                    {
                                        objMainLogging.Warn("Failed to adjust date and time for report");
                                    }
                                }
                            }
                            #endregion Force Adjust Time

                            // DoCheckLowPowerLocation runs on the report just before it is queued
                            // for insertion.
                            DoCheckLowPowerLocation(lrToInsert);

                            dbCore.LocationReports.InsertOnSubmit(lrToInsert);
                            // A failed SubmitChanges is retried once after 200 ms. A second
                            // failure is rethrown to the outer catch, which logs it and leaves
                            // isReportProcessed false.
                            try
                            {
                                dbCore.SubmitChanges();
                            }
                            catch (Exception ee)
                            {
                                objMainLogging.Error(FormatCustomMessage(LINQ_ERROR, ee.Message));
                                try
                                {
                                    System.Threading.Thread.Sleep(200);
                                    dbCore.SubmitChanges();
                                }
                                catch (Exception eee)
                                {
                                    objMainLogging.Error(FormatCustomMessage(LINQ_ERROR, eee.Message));
                                    throw eee;
                                }
                            }
                        }

                        #region Process Zone Entry Transaction
                        // Zone reports with a UserLocation field also record a zone transaction
                        // tied to the stored report's ID. A failure there is only logged.
                        if (lrToInsert != null && lrToInsert.Type == (int)EReportType.Zone)
                        {
                            if (RPars.GetFieldValue("UserLocation").Length > 0)
                            {
                                try
                                {
                                    RL_Zone_LocationReport_Transaction rl_ZLRT = new RL_Zone_LocationReport_Transaction();
                                    rl_ZLRT.DevID = dev.ID;
                                    // ProcessZoneReport turns the UserLocation text into the zone
                                    // ID for the transaction.
                                    rl_ZLRT.ZoneID = ProcessZoneReport(RPars.GetFieldValue("UserLocation"));
                                    rl_ZLRT.TransactionDateTime = lrToInsert.DateTime_Actual;
                                    rl_ZLRT.ZoneType = RPars.AdditionalParam; //used for entry exit zone - 0- entry 1-exit
                                    rl_ZLRT.ReportID = lrToInsert.ID;
                                    dbCore.RL_Zone_LocationReport_Transactions.InsertOnSubmit(rl_ZLRT);
                                    dbCore.SubmitChanges();
                                }
                                catch (Exception)
                                {
                                    objMainLogging.Error("Failed to save zone transaction for device: " + dev.ID + " and location report: " + lrToInsert.ID);
                                }
                            }
                        }
                        #endregion Process Zone Entry Transaction

                        if (lrToInsert.ID > 0)
                        {
                            // Activity processing runs only for a report with a positive ID.
                            ProcessCurrentActivity(lrToInsert);
                        }


                        // PublishMessage runs for every report that reaches this point, including
                        // one skipped as a duplicate.
                        PublishMessage(dev, lrToInsert);
                    }

                    // Set once a device is known and no exception occurred, whether or not the
                    // system modem row existed.
                    isReportProcessed = true;

                    #endregion Create System Modem
                }
                else
                {
                    isReportProcessed = false;
                }

                #endregion
            }
            catch (Exception ee)
            {
                // Any exception in the processing block is logged with the sender and payload.
                // isReportProcessed is still false, so the NACK check below applies.
                objMainLogging.Warn(FormatCustomMessage(4010,
                    m_rmMainResxManager.GetString("MessageProcessingError") + " - " + m1data.SenderID + ": " + m1data.PayloadString + " - " + ee.Message + " - " + ee.StackTrace));
                objSMSLogging.Warn(m1data.SenderID + ": " + m1data.PayloadString + " - " + ee.Message);
            }

            // A NACK is sent only for unprocessed packets whose protocol version byte is above 1,
            // from a known device whose firmware string does not contain "1.07". For example,
            // version byte 2 with firmware "1.08" gets "gprs,nack".
            if (!isReportProcessed && m1data.Header.BytesProtocolVersion[0] > 1 && dev != null && dev.Firmware != null && !dev.Firmware.Contains("1.07"))
            {
                byte[] bytNack = System.Text.Encoding.ASCII.GetBytes("gprs,nack");
                gprsClientSender.StartSend(bytNack, string.Empty);

                objMainLogging.Info(FormatCustomMessage(MESSAGE_ACK, m_rmMainResxManager.GetString("SentMessage") + " - (" + gprsClientSender.RemoteEndPoint + ") - NACK,"));
            }

            if (m1data == null)
            {
                return;
            }

            // Post-processing runs only for processed reports from a known device. Zone checking
            // and legacy temperature each have their own catch; the remaining steps share one, so
            // an error there skips the steps after it.
            if (isReportProcessed && dev != null)
            {
                try
                {
                    if (!_disableZoneChecking)
                    {
                        // Zone checking is queued rather than run here, and receives the raw text,
                        // language file and connection.
                        QueueProcessZoneChecking(dev, lrToInsert, strRawMessage, langFile, gprsClientSender);
                    }
                }
                catch (Exception)
                {
                    objMainLogging.Error("Error occurred while checking zone for report: " + lrToInsert.ID);
                }

                //Process the Temperature Legacy - in this case the TemperatureSensor_ Type does not exist. Using main location report.
                try {
                    // The legacy temperature parse reads the raw text with the same parser and
                    // core context used for the report.
                    ProcessTemperatureSensorLegacy(strRawMessage, lrToInsert, dev, RPars, dbCore);
                }
                catch (Exception ex)
                {
                    objMainLogging.Info("Failed to parse temperature sensor legacy report: " + ex.Message);
                }

                try
                {
                    // Odometer and analog setup also read the raw text with the same parser and
                    // core context.
                    ProcessOdoAnalogSetup(strRawMessage, lrToInsert, dev, RPars, dbCore);

                    gprsClientSender.DetectedDeviceName = dev.Name;

                    if (m1data.PayloadString != string.Empty)
                    {
                        objMainLogging.Info(FormatCustomMessage(MESSAGE_PROCESSED, strRemoteEndPoint + "[" + gprsClientSender.DetectedDeviceName + "] - " + m_rmMainResxManager.GetString("MessageProcessed") + " - " + dev.Name + ": " + m1data.PayloadString));
                    }
                    else if (strRawMessage != string.Empty)
                    {
                        objMainLogging.Info(FormatCustomMessage(MESSAGE_PROCESSED, strRemoteEndPoint + "[" + gprsClientSender.DetectedDeviceName + "] - " + m_rmMainResxManager.GetString("MessageProcessed") + " - " + dev.Name + ": " + strRawMessage));
                    }

                    if (bIsCustomAlarmEnabled)
                    {
                        if (bIsLogBytes)
                        {
                            objMainLogging.Info("Custom alarm processing begin.");
                        }

                        // Custom alarms run only when bIsCustomAlarmEnabled is set, and log a
                        // start line only when byte logging is on.
                        ProcessCustomAlarm(lrToInsert, dev);
                    }

                    if (bIsScheduledDrivingEnabled && lrToInsert != null)
                    {
                        if (bIsLogBytes)
                        {
                            objMainLogging.Info("Scheduled driving processing begin.");
                        }

                        if (_listMovingReportTypes.Contains(lrToInsert.Type) || _listStoppedReportTypes.Contains(lrToInsert.Type))
                        {
                            // Scheduled driving runs on a Task only for report types in the moving
                            // or stopped lists, so the handler does not wait for it.
                            Task.Factory.StartNew(() => ProcessScheduledDrivingThreadSafe(lrToInsert, dev));
                        }
                    }

                    // Unlike the M2M path, this system log entry uses the full sender ID.
                    CreateSysLog(_SYSLOG_MESSAGE_PROCESSED, m1data.SenderID, string.Empty);
                }
                catch (Exception ee)
                {
                    string strDevnameTemp = "";
                    if (dev != null)
                    {
                        strDevnameTemp = dev.Name;
                    }

                    objMainLogging.Error("Error occurred while post processing report for " + strDevnameTemp + ": " + ee.Message + " " + ee.StackTrace);
                }
            }

            else if (dev == null)
            {
                // Unprocessed packets are logged as dumped under the sender ID when no device is
                // known, otherwise under the device name.
                objMainLogging.Warn(FormatCustomMessage(BAD_M1DATA, strRemoteEndPoint + "[" + m1data.SenderID + "] - " + m_rmMainResxManager.GetString("MessageDumped") + " - " + m1data.SenderID + ": " + m1data.PayloadString));
                objSMSLogging.Warn(m1data.SenderID + ": " + m1data.PayloadString);
            }
            else
            {
                objMainLogging.Warn(FormatCustomMessage(BAD_M1DATA, strRemoteEndPoint + "[" + gprsClientSender.DetectedDeviceName + "] - " + m_rmMainResxManager.GetString("MessageDumped") + " - " + dev.Name + ": " + m1data.PayloadString));
                objSMSLogging.Warn(dev.Name + ": " + m1data.PayloadString);
            }

            // Text packets that asked for confirmation are acknowledged only after processing,
            // with the same EOF and withheld-sequence rule as the future-report path. This check
            // also treats a null terminator as not containing "EOF".
            if (isReportProcessed && m1data.NeedConfirmation && !m1data.IsM2MFormat)
            {
                //send ack for blocked ack on discarded messages (see last section which blocked acks for discarded messages)
                if ((m1data.BytesTerminator != null && Encoding.ASCII.GetString(m1data.BytesTerminator).Contains("EOF"))
                    || ((m1data.BytesTerminator == null || !Encoding.ASCII.GetString(m1data.BytesTerminator).Contains("EOF")) && gprsClientSender.LastDiregardedMsgID == m1data.SequenceNumber))
                {
                    try
                    {
                        byte[] msgAck = System.Text.Encoding.ASCII.GetBytes("gprs,ack," + m1data.SequenceNumber.ToString());
                        // The ACK text is "gprs,ack," followed by the sequence number.
                        gprsClientSender.StartSend(msgAck, string.Empty);

                        objMainLogging.Info(FormatCustomMessage(MESSAGE_ACK,
                            m_rmMainResxManager.GetString("SentMessage") + " - (" + gprsClientSender.RemoteEndPoint + ") - ACK," + m1data.SequenceNumber.ToString()));
                        gprsClientSender.LastDiregardedMsgID = 0;
                    }
                    catch (Exception ee)
                    {
                        objMainLogging.Info("Error" + m_rmMainResxManager.GetString("SentMessage") + " - (" + gprsClientSender.RemoteEndPoint + ") - ACK," + m1data.SequenceNumber.ToString() + ee.Message);
                    }
                }
                else
                {
                    gprsClientSender.LastDiregardedMsgID = m1data.SequenceNumber;

                    objMainLogging.Warn("ACK Disregarded, " + m1data.SequenceNumber.ToString());
                }
            }

            // Senders listed in arrOTAUnits get one follow-up command. It is "gprs,v" by default,
            // or "gprs," plus the trimmed post_ota_commands setting, e.g. a setting of "reset"
            // sends "gprs,reset".
            if (arrOTAUnits.Contains(m1data.SenderID))
            {
                string strCmdString = "gprs,v";
                if ((System.Configuration.ConfigurationManager.AppSettings["post_ota_commands"] != null)
                    && (System.Configuration.ConfigurationManager.AppSettings["post_ota_commands"].Trim().Length > 0))
                {
                    strCmdString = "gprs," + System.Configuration.ConfigurationManager.AppSettings["post_ota_commands"].Trim();
                }

                byte[] gAck = System.Text.Encoding.ASCII.GetBytes(strCmdString);
                string g = Guid.NewGuid().ToString();

                // The command is recorded as an OutboundSMS with status 0, retry 0 and a new GUID
                // as QueueRef. The same GUID is passed to StartSend with the bytes.
                OutboundSMS newOSMS = new OutboundSMS();
                newOSMS.User_ID = 1;
                newOSMS.Status = 0;
                newOSMS.Destination = m1data.SenderID;
                newOSMS.DateCreated = DateTime.Now;
                newOSMS.MessageText = strCmdString;
                newOSMS.Sender = "#GPRSServer#";
                newOSMS.RetryNo = 0;
                newOSMS.QueueRef = g;
                dbCommunication.OutboundSMS.InsertOnSubmit(newOSMS);
                // dbCommunication is still open here; it is disposed only after this block.
                dbCommunication.SubmitChanges();

                gprsClientSender.StartSend(gAck, g);

                // Removing the sender after sending means the command goes out once, on the first
                // later packet that reaches this step.
                arrOTAUnits.Remove(m1data.SenderID);
            }

            // Each packet that reaches the end sends client information on its own thread, with a
            // context created and disposed inside that thread.
            if (gprsClientSender != null)
            {
                var tCloudInfo = new Thread(delegate ()
                {
                    LINQ_SQL_CommunicationDataContext dbThreadCommunication = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                    try
                    {
                        gprsClientSender.SendClientInformation(ref dbThreadCommunication);
                    }
                    finally
                    {
                        if (dbThreadCommunication != null) { dbThreadCommunication.Dispose(); }
                    }
                });
                tCloudInfo.Start();
            }

            // DeviceLogger runs while m1data is still alive, before it is disposed below.
            if (m1data != null)
            {
                DeviceLogger(dev, m1data);
            }


            if (dbCommunication != null) { dbCommunication.Dispose(); }
            if (dbCore != null) { dbCore.Dispose(); }
            if (dbBusiness != null) { dbBusiness.Dispose(); }

            if (m1data != null) { m1data.Dispose(); m1data = null; }

            #endregion
        }

        /// <summary>
        /// Resolves strName under strBase and throws IOException when the result falls outside that
        /// folder. For example, base "C:\svc\devlogs" with name "123" gives "C:\svc\devlogs\123",
        /// while "..\x" resolves to "C:\svc\x" and throws.
        /// </summary>
        private static string CombineDevLogPath(string strBase, string strName)
        {
            // The base gets exactly one trailing separator, so a sibling folder such as "devlogs2"
            // cannot pass the prefix test.
            string strFullBase = System.IO.Path.GetFullPath(strBase).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            // A rooted strName replaces the base in Path.Combine, and GetFullPath collapses "."
            // and ".." segments, so the prefix test sees the real target.
            string strFullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(strFullBase, strName));
            // The prefix comparison ignores case.
            if (!strFullPath.StartsWith(strFullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Log path is outside of folder " + strBase + ": " + strName);
            }
            return strFullPath;
        }

        #endregion Private Methods
    }
}
