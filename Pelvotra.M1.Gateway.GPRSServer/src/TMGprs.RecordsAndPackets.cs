/*
 * Helpers of the GPRS service class that register devices not yet known, build framed binary
 * packets and keep related database rows current. Unknown IMEIs are counted in a bounded list
 * shared across calls, and a device is created only after repeated sightings. It is then written
 * through the core, communication and security data contexts and cached in the shared device list.
 * Both packet builders write the same leading 16 header bytes ahead of the payload: version,
 * sequence, payload protocol, total length, reserved, payload CRC-16 and sender ID. The remaining
 * methods find or create zones, temperature sensors and drivers, classify firmware strings, close
 * duplicate sessions, confirm outbound messages and send HTML email alerts with map links.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using NLog;
using NLog.Config;

using Pelvotra.M1.Network;
using System.Configuration;
using System.Diagnostics;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Security;
using Pelvotra.M1.Commons;

namespace Pelvotra.M1.Gateway.GPRSServer
{
    partial class TMGprs : ServiceBase
    {
        /// <summary>
        /// Returns the new device, or null in three cases: automatic adding is off, this IMEI has
        /// not been seen often enough, or any step threw. bypassCounter skips the sighting
        /// threshold but not the setting check.
        /// </summary>
        Device AddUnknownDevice(string sIMEI,bool bypassCounter)
        {
            try
            {
                // A missing automatic_add setting leaves adding enabled; only a present value
                // other than "1" turns it off.
                if (ConfigurationManager.AppSettings["automatic_add"] != null && ConfigurationManager.AppSettings["automatic_add"].ToString() != "1") return null;
                // Every call records a sighting, even when the threshold is later met. Once the
                // list reaches sUnkownIMEIMaxCount the oldest entry is dropped, so with a maximum
                // of 100 the list holds 99 entries after this step.
                sUnkownIMEICounter.Add(sIMEI);
                if (sUnkownIMEICounter.Count >= sUnkownIMEIMaxCount)
                {
                    sUnkownIMEICounter.RemoveAt(0);
                }

                // Counts this IMEI's sightings in the window, ignoring case; a third sighting (or
                // bypassCounter) triggers the add.
                var ourCheck = (from s in sUnkownIMEICounter where s.ToUpper() == sIMEI.ToUpper() select s).ToArray();
                if (ourCheck.Count() >= 3 || bypassCounter)
                {
                    // Clears every entry for this IMEI, so a later unknown sighting of the same
                    // IMEI starts counting from zero again.
                    for (int i = 0; i < ourCheck.Count(); i++)
                    {
                        sUnkownIMEICounter.RemoveAll(s => s.ToUpper() == sIMEI.ToUpper());
                    }

                    //add new device 
                    Core.Device objNewDevice = new Core.Device();

                    // The stored IMEI carries a "000" prefix while Name keeps the raw value as
                    // received.
                    objNewDevice.IMEI = "000" + sIMEI;
                    objNewDevice.Name = sIMEI;
                    objNewDevice.Mobile_No = "Unknown";
                    objNewDevice.Password = "0000";
                    objNewDevice.DateTimeCreated = DateTime.Now;
                    objNewDevice.DateTimeLastModified = DateTime.Now;
                    objNewDevice.Flag = true;
                    objNewDevice.Enabled = true;
                    objNewDevice.CommMedium = 1;

                    Pelvotra.M1.Communication.SysLog newSysLog = new SysLog();
                    newSysLog.EventDateTime = DateTime.Now;
                    newSysLog.EventID = 9103;
                    newSysLog.Parameters = "settings - new";

                    RL_Modem_Device rlModemDevice = new RL_Modem_Device();
                    // Before insertion objNewDevice.ID still holds its default; the
                    // database-assigned value is copied in after the first SubmitChanges.
                    rlModemDevice.Device_ID = objNewDevice.ID;
                    rlModemDevice.IMEI = "#GPRSServer#";

                    // Each data context submits on its own, with no transaction spanning them. If
                    // a later step throws, rows already stored stay in place while the method
                    // still returns null.
                    using (Pelvotra.M1.Core.LINQ_SQL_CoreDataContext myCOREDataContext = new Pelvotra.M1.Core.LINQ_SQL_CoreDataContext(sDBConnectionString))
                    {
                        myCOREDataContext.Devices.InsertOnSubmit(objNewDevice);
                        myCOREDataContext.SubmitChanges();
                        // The device row now exists, so its generated ID can link the modem
                        // relation row.
                        rlModemDevice.Device_ID = objNewDevice.ID;

                        myCOREDataContext.RL_Modem_Devices.InsertOnSubmit(rlModemDevice);
                        myCOREDataContext.SubmitChanges();
                    }

                    using (Pelvotra.M1.Communication.LINQ_SQL_CommunicationDataContext myCOMMDataContext = new Pelvotra.M1.Communication.LINQ_SQL_CommunicationDataContext(sDBConnectionString))
                    {
                        myCOMMDataContext.SysLogs.InsertOnSubmit(newSysLog);
                        myCOMMDataContext.SubmitChanges();
                    }

                    // The device enters the in-memory list before the permission step. If the
                    // permission writes fail, it stays cached even though null is returned.
                    _devices.Add(objNewDevice);

                    //**add permission
                    Permission newPermission = new Permission();
                    newPermission.Access_Type = 4;
                    // The permission points at the device through its ID rendered as text.
                    newPermission.Access_Value = objNewDevice.ID.ToString();
                    
                    using (LINQ_SQL_SecurityDataContext mySEClinqSQL = new LINQ_SQL_SecurityDataContext(sDBConnectionString))
                    {
                        mySEClinqSQL.Permissions.InsertOnSubmit(newPermission);
                        mySEClinqSQL.SubmitChanges();
                        //Add Permission into Administrator group
                        string sqlGetUserGroup = "select top 1 * from user_group where user_group_desc = 'Administrators'";
                        // If no Administrators group exists this yields null; the next line then
                        // throws, and the catch logs it.
                        var ourUserGroup = mySEClinqSQL.ExecuteQuery<User_Group>(sqlGetUserGroup).ToList().FirstOrDefault();
                        RL_UserGroup_Permission userGroupPermission = new RL_UserGroup_Permission();
                        userGroupPermission.UserGroup_ID = ourUserGroup.User_Group_ID;
                        // Access_ID is read here because the submit above has assigned it to the
                        // new permission.
                        userGroupPermission.Access_ID = newPermission.Access_ID;
                        userGroupPermission.Enabled = true;

                        mySEClinqSQL.RL_UserGroup_Permissions.InsertOnSubmit(userGroupPermission);
                        mySEClinqSQL.SubmitChanges();
                    }

                    objMainLogging.Info(FormatCustomMessage(4004, "(" + sIMEI + " ) device was added automatically"));

                    return objNewDevice;
                }
            }
            catch (Exception exc)
            {
                // The message, stack trace and IMEI are logged, and the caller receives null.
                objMainLogging.Error(FormatCustomMessage(4010, "Error occured while adding (" + sIMEI + ") device automatically.") + exc.Message + exc.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Builds a 20-byte header followed by the payload unchanged. The CRC covers only the
        /// payload, and the length field counts header plus payload. For a 10-byte payload the
        /// message is 30 bytes with length 30. A total above 65535 wraps in the ushort cast.
        /// SenderID must hold at least 4 bytes or Array.Copy throws.
        /// </summary>
        byte[] CreateM2MACK(uint nSequenceNumber, byte[] SenderID, byte[] Payload)
        {
            Crc16Ccitt crc16 = new Crc16Ccitt(InitialCrcValue.NonZero1);
            // Only the first two checksum bytes are placed in the header, at offset 10.
            byte[] crc16Bytes = crc16.ComputeChecksumBytes(Payload);


            //create the header
            byte[] completeMessage = new byte[20 + Payload.Length];
            byte[] header = new byte[20];

            // ProtocolVersion - 2 bytes
            byte[] ProtocolVersion = new byte[2];
            // Header fields go through both Utilities helpers before copying, while Reserved and
            // SentTime use BitConverter alone, which follows the machine byte order.
            ProtocolVersion = Utilities.ReverseByteOrder(BitConverter.GetBytes(Utilities.ReverseBytes((ushort)1)));
            Array.Copy(ProtocolVersion, 0, header, 0, 2);

            // SequenceNumber - 2 bytes
            byte[] SequenceNumber = new byte[2];
            SequenceNumber = Utilities.ReverseByteOrder(BitConverter.GetBytes(Utilities.ReverseBytes((ushort)nSequenceNumber)));
            Array.Copy(SequenceNumber, 0, header, 2, 2);

            // PayloadProtocol - 2 bytes
            byte[] PayloadProtocol = new byte[2];
            PayloadProtocol = Utilities.ReverseByteOrder(BitConverter.GetBytes(Utilities.ReverseBytes((ushort)255)));
            Array.Copy(PayloadProtocol, 0, header, 4, 2);


            // PayloadLength - 2 bytes
            ushort PayloadLength = (ushort)(20 + Payload.Length);
            byte[] PayloadLengthBytes = new byte[2];
            PayloadLengthBytes = Utilities.ReverseByteOrder(BitConverter.GetBytes(Utilities.ReverseBytes(PayloadLength)));
            Array.Copy(PayloadLengthBytes, 0, header, 6, 2);

            // Reserved - 2 bytes
            byte[] ReservedBytes = new byte[2];
            ReservedBytes = BitConverter.GetBytes((ushort)0);  //this is a number but read is as little endian always!
            Array.Copy(ReservedBytes, 0, header, 8, 2);

            // CRC16(Payload) - 2 bytes

            Array.Copy(crc16Bytes, 0, header, 10, 2);

            // SenderID - 4 bytes
            Array.Copy(SenderID, 0, header, 12, 4);

            // SentTime
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Seconds since the Unix epoch in UTC, truncated to an int and written at offsets 16
            // to 19.
            TimeSpan fromEpoch = DateTime.Now.ToUniversalTime() - unixEpoch;
            int SecondsFromStart = (int)fromEpoch.TotalSeconds;
            byte[] SendTimeBytes = new byte[4];
            SendTimeBytes = BitConverter.GetBytes(SecondsFromStart);
            Array.Copy(SendTimeBytes, 0, header, 16, 4);



            Array.Copy(header, 0, completeMessage, 0, header.Length);
            Array.Copy(Payload, 0, completeMessage, header.Length, Payload.Length);
            return completeMessage;

        }

        /// <summary>
        /// Sends one separate message per recipient, each through its own SMTP client with a
        /// 30-second timeout. The catch sits outside the loop, so a failure stops delivery to all
        /// remaining recipients. An unparsable port likewise fails before any message is sent.
        /// </summary>
        void SendEmailAlert(string Subject, string Body, string sEmail, string smtpAddress, string smtpUser, string smtpPassword, string smtpPort,bool bUseSSL)
        {
            try
            {
                // Empty entries such as a trailing ';' are dropped; an empty string sends nothing.
                string[] emails = sEmail.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                int iCount = emails.Length;

                for (int i = 0; i < iCount; i++)
                {
                    // A server without authentication has no user; the recipient then stands as the sender.
                    using (System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(smtpUser.Length > 0 ? smtpUser : emails[i], emails[i]))
                    {
                    message.IsBodyHtml = true;
                    message.Body = Body;
                    message.Subject = Subject;

                    using (System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(smtpAddress, int.Parse(smtpPort)))
                    {
                    client.Timeout = 30000;
                    client.EnableSsl = bUseSSL;
                    client.UseDefaultCredentials = false;
                    // Credentials are always set, even when smtpUser is empty.
                    client.Credentials = new System.Net.NetworkCredential(smtpUser, smtpPassword);
                    client.Send(message);
                    }
                    }
                }
            }
            catch (Exception exc1)
            {
                objMainLogging.Error("Unable to send email to " + sEmail + ". " + exc1.Message + " - " + exc1.StackTrace);               
                if (exc1.InnerException != null)
                {
                    // Logs the inner message together with the outer exception's stack trace.
                    objMainLogging.Error("Email sending error details: " + exc1.InnerException.Message + "=" + exc1.StackTrace);
                }
            }
        }

        /// <summary>
        /// Compares only with the last sequence number stored for this sender. The sequence 5, 6, 5
        /// reports the second 5 as new, and only an immediate repeat counts as processed. Every new
        /// number replaces the stored one.
        /// </summary>
        bool IsSequenceNumberProcessedAlready(string senderId, uint dataSequenceNumber)
        {
            if (latestReceived.ContainsKey(senderId))
            {
                uint latest = 0;
                if (latestReceived.TryGetValue(senderId, out latest))
                {
                    if (dataSequenceNumber == latest) return true;
                    else
                    {
                        latestReceived[senderId] = dataSequenceNumber;
                        return false;
                    }
                }
            }
            else
            {
                // The first packet from a sender is never treated as a duplicate.
                latestReceived.Add(senderId,dataSequenceNumber);
                return false;
            }
            
            // Reached only when TryGetValue fails for a key that ContainsKey just reported.
            return false;
        }

        /// <summary>
        /// Returns the zone ID, creating the zone when no case-insensitive name match exists.
        /// Returns 0 when any exception occurs, since the catch swallows it.
        /// </summary>
        int ProcessZoneReport(string sZoneName)
        {
            try
            {
                using (Pelvotra.M1.Core.LINQ_SQL_CoreDataContext myCOREDataContext = new Pelvotra.M1.Core.LINQ_SQL_CoreDataContext(sDBConnectionString))
                {
                    var ourZones = myCOREDataContext.Zones.Where(zn => zn.ZoneName.ToLower() == sZoneName.ToLower()).FirstOrDefault();
                    if (ourZones == null)
                    {
                        Pelvotra.M1.Core.Zone newZone = new Pelvotra.M1.Core.Zone();
                        newZone.ZoneName = sZoneName;

                        myCOREDataContext.Zones.InsertOnSubmit(newZone);
                        myCOREDataContext.SubmitChanges();

                        // Re-reads the zone by name to obtain its ID after the insert.
                        var z = myCOREDataContext.Zones.Where(zn => zn.ZoneName.ToLower() == sZoneName.ToLower()).FirstOrDefault(); ;

                        return z.ID;
                    }
                    else
                    {
                        return ourZones.ID;
                    }

                }
            }
            catch (Exception exc)
            {
                
            }
            return 0;
        }            

        /// <summary>
        /// Fills DeviceType for devices that have firmware but no type yet, and saves every change
        /// in a single SubmitChanges. Firmware without a dot, or a string the classifier rejects,
        /// leaves the type null, so such devices are picked up again on the next run.
        /// </summary>
        void UpdateDeviceType()
        {
            try
            {
                using (Pelvotra.M1.Core.LINQ_SQL_CoreDataContext myCOREDataContext = new Pelvotra.M1.Core.LINQ_SQL_CoreDataContext(sDBConnectionString))
                {                 
                    var ourDevices = (from dv in myCOREDataContext.Devices where dv.DeviceType == null && dv.Firmware != null select dv);
                    foreach (var ourDevice in ourDevices)
                    {
                        if (ourDevice.Firmware != null && ourDevice.Firmware.Contains("."))
                        {
                            ourDevice.DeviceType = GetDeviceTypeFromFWVersion(ourDevice.Firmware);
                        }
                    }
                    myCOREDataContext.SubmitChanges();
                }
            }
            catch (Exception exc)
            {
                objMainLogging.Error("Unable to update device type. " + exc.Message);
            }
        }

        int? GetDeviceTypeFromFWVersion(string fwVersion)
        {
            string[] fwVersionTokens = fwVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (fwVersionTokens.Length == 2)
            {
                return 1;
            }
            else if (fwVersionTokens.Length == 3)
            {
                // possible combined firmware , phase or version
                if (fwVersionTokens[0].ToLower().StartsWith("p")) return 3;
                else if (fwVersionTokens[0].ToLower().StartsWith("v")) return 4;
                else return 2;
            }
            else
                return null;
        }
        
        /// <summary>
        /// Wraps the command, ending in CRLF, in an 8-byte payload prefix, then adds the same
        /// 20-byte header as the ACK with payload protocol 14. Header bytes 16 to 19 stay zero
        /// because no sent time is written. For the ASCII command "AB", the content is 4 bytes, the
        /// payload 12 and the message 32.
        /// </summary>
        byte[] CreateConsoleCommand(int SequenceNumber, byte[] SenderID, string command, bool isASCII)
        {           
            byte[] cmdContent;
            if (isASCII)
            {
                cmdContent = System.Text.Encoding.ASCII.GetBytes(command + "\r\n");
            }
            else
            {
                cmdContent = System.Text.Encoding.UTF8.GetBytes(command + "\r\n");
            }
           
            byte[] Payload = new byte[8 + cmdContent.Length];

            // This length counts the command bytes only, not the 8-byte prefix.
            Array.Copy(BitConverter.GetBytes((ushort)cmdContent.Length), 0, Payload, 0, 2); //payload length without header

            // Write Unit type 
            Array.Copy(BitConverter.GetBytes((ushort)1), 0, Payload, 2, 2);

            // Write Version
            Array.Copy(BitConverter.GetBytes((uint)0), 0, Payload, 4, 1);

            // Write Character set
            if (isASCII)
            {
                // The character-set byte is 1 for ASCII and 2 for UTF-8, matching the encoding
                // chosen above.
                Array.Copy(BitConverter.GetBytes((uint)1), 0, Payload, 5, 1);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes((uint)2), 0, Payload, 5, 1);
            }

            // Write flag 1
            Array.Copy(BitConverter.GetBytes((byte)0), 0, Payload, 6, 1);

            // Write flag 2
            Array.Copy(BitConverter.GetBytes((byte)0), 0, Payload, 7, 1);

            Array.Copy(cmdContent, 0, Payload, 8, cmdContent.Length);

            Crc16Ccitt crc16 = new Crc16Ccitt(InitialCrcValue.NonZero1);
            // The CRC is computed after the payload is fully filled, so the prefix bytes are
            // covered too.
            byte[] crc16Bytes = crc16.ComputeChecksumBytes(Payload);

            //create the header
            byte[] header = new byte[20];

            // ProtocolVersion - 2 bytes
            byte[] ProtocolVersion = new byte[2];
            ProtocolVersion = Utilities.ReverseByteOrder(BitConverter.GetBytes(Utilities.ReverseBytes((ushort)1)));
            Array.Copy(ProtocolVersion, 0, header, 0, 2);

            // SequenceNumber - 2 bytes
            byte[] SequenceNumberBytes = new byte[2];
            SequenceNumberBytes = Utilities.ReverseByteOrder(BitConverter.GetBytes(Utilities.ReverseBytes((ushort)SequenceNumber)));
            Array.Copy(SequenceNumberBytes, 0, header, 2, 2);

            // PayloadProtocol - 2 bytes
            byte[] PayloadProtocol = new byte[2];
            PayloadProtocol = Utilities.ReverseByteOrder(BitConverter.GetBytes(Utilities.ReverseBytes((ushort)14)));
            Array.Copy(PayloadProtocol, 0, header, 4, 2);


            // PayloadLength - 2 bytes
            ushort PayloadLength = (ushort)(20 + Payload.Length);
            byte[] PayloadLengthBytes = new byte[2];
            PayloadLengthBytes = Utilities.ReverseByteOrder(BitConverter.GetBytes(Utilities.ReverseBytes((ushort)PayloadLength)));
            Array.Copy(PayloadLengthBytes, 0, header, 6, 2);

            // Reserved - 2 bytes
            byte[] ReservedBytes = new byte[2];
            ReservedBytes = BitConverter.GetBytes((ushort)0);  //this is a number but read is as little endian always!
            Array.Copy(ReservedBytes, 0, header, 8, 2);

            // CRC16(Payload) - 2 bytes

            Array.Copy(crc16Bytes, 0, header, 10, 2);

            // SenderID - 4 bytes
            Array.Copy(SenderID, 0, header, 12, 4);

            byte[] completeMessage = new byte[header.Length + Payload.Length];
            Array.Copy(header, 0, completeMessage, 0, header.Length);
            Array.Copy(Payload, 0, completeMessage, header.Length, Payload.Length);
            return completeMessage;
        }
        
        /// <summary>
        /// Adds a driver to the sytem and
        /// maps the driver's name and ID to ID system wide
        /// </summary>
        /// <param name="driverName">The name of the driver</param>
        /// <param name="driverID">The driver's identifications number</param>
        /// <returns>
        /// The internal ID
        /// </returns>
        public int AddDriver(string driverName, string driverID)
        {
           try
           {
               using (LINQ_SQL_CoreDataContext myCOREDataContext = new LINQ_SQL_CoreDataContext(sDBConnectionString))
               {
                   DeviceDriver d = new DeviceDriver();
                   d.DriverID = driverID;
                   d.DriverName = driverName;

                   myCOREDataContext.DeviceDrivers.InsertOnSubmit(d);

                   myCOREDataContext.SubmitChanges();
                   return d.ID;
               }
           }
           catch( Exception exc)
           {
               throw exc;
           }       
        }

        /// <summary>
        /// Matches existing sensors by SensorID ignoring case and returns that ID unchanged,
        /// without updating the name. Otherwise it inserts a sensor and returns its generated ID.
        /// Errors propagate to the caller.
        /// </summary>
        int ProcessTempSensor(string sensorName, string sensorID)
        {
            try
            {
                using (Pelvotra.M1.Core.LINQ_SQL_CoreDataContext myCOREDataContext = new Pelvotra.M1.Core.LINQ_SQL_CoreDataContext(sDBConnectionString))
                {
                    var ourTempSensor = myCOREDataContext.TempSensors.Where(tmps => tmps.SensorID.ToUpper() == sensorID.ToUpper()).FirstOrDefault();
                    if (ourTempSensor != null)
                    {
                        return ourTempSensor.ID;
                    }
                    else
                    {
                        Pelvotra.M1.Core.TempSensor newSensor = new Pelvotra.M1.Core.TempSensor();
                        newSensor.SensorID = sensorID;
                        newSensor.SensorName = sensorName;
                        myCOREDataContext.TempSensors.InsertOnSubmit(newSensor);
                        myCOREDataContext.SubmitChanges();
                        return newSensor.ID;
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Disconnects every connection that shares this session ID except the given connection, so
        /// a reconnecting unit keeps only its newest link. An exception stops the scan and is
        /// logged.
        /// </summary>
        void CheckOldConnectionAndDisconnect(string SessionID, string ConnectionID)
        {
            try
            {
                for (int i = 0; i < _objMainGPRS.ClientConnections.Count; i++)
                {
                    if (_objMainGPRS.ClientConnections[i] != null && _objMainGPRS.ClientConnections[i].SessionID == SessionID && _objMainGPRS.ClientConnections[i].ID != ConnectionID)
                    {

                        _objMainGPRS.DisconnectClient(_objMainGPRS.ClientConnections[i]);
                    }
                }
            }
            catch (Exception exc)
            {
                objMainLogging.Error("Unable to disconnect old connection." + exc.Message);
            }

        }

        /// <summary>
        /// Sets status 6 on the outbound message with this Msg_ID; an unknown ID changes nothing
        /// and logs nothing.
        /// </summary>
        void ConfirmOutboundMessage(int nID)
        {
            try
            {
                using (Pelvotra.M1.Communication.LINQ_SQL_CommunicationDataContext myDataContext = new Pelvotra.M1.Communication.LINQ_SQL_CommunicationDataContext(sDBConnectionString))
                {
                    var ourMessage =System.Linq.Queryable.FirstOrDefault<OutboundSMS>(System.Linq.Queryable.Where<OutboundSMS>(myDataContext.OutboundSMS, ou => ou.Msg_ID == nID));
                    if (ourMessage != null)
                    {
                        ourMessage.Status = 6;
                        myDataContext.SubmitChanges();
                    }
                }
            }
            catch (Exception exc)
            {
                objMainLogging.Error("Unable to change status of outbound message " + nID.ToString() + " to confirmed. " + exc.Message);
            }
        }

        /// <summary>
        /// Appends Google Maps and OpenStreetMap links only when both coordinates are non-zero.
        /// Invariant culture keeps a dot as the decimal separator, giving 52.5 rather than 52,5 on
        /// servers with other regional settings.
        /// </summary>
        string GenerateHTMLEmailAlert(string description, float latitude, float longigute)
        {
            string result = description;
            if (latitude != 0 && longigute != 0)
            {
                result += "<br/>Google Link: <a href=\"http://maps.google.com/maps?q=" + latitude.ToString(CultureInfo.InvariantCulture) + "," + longigute.ToString(CultureInfo.InvariantCulture) + "&z=15\">http://maps.google.com/maps?q=" + latitude.ToString(CultureInfo.InvariantCulture) + "," + longigute.ToString(CultureInfo.InvariantCulture) + "&z=15</a>";
                result += "<br/> Openstreetmap Link: <a href=\"http://www.openstreetmap.org/?mlat=" + latitude.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longigute.ToString(CultureInfo.InvariantCulture) + "&zoom=13\">http://www.openstreetmap.org/?mlat=" + latitude.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longigute.ToString(CultureInfo.InvariantCulture) + "&zoom=13</a>";
            }
            return result;
        }

        /// <summary>
        /// Builds links for two positions, each after its own description. Unlike the
        /// single-position overload, it never checks for zero coordinates.
        /// </summary>
        string GenerateHTMLEmailAlert(string description1, string description2, float latitude1, float longigute1, float latitude2, float longitude2)
        {
            string result = description1;
            result += "<br/>Google Link: <a href=\"http://maps.google.com/maps?q=" + latitude1.ToString(CultureInfo.InvariantCulture) + "," + longigute1.ToString(CultureInfo.InvariantCulture) + "&z=15\">http://maps.google.com/maps?q=" + latitude1.ToString(CultureInfo.InvariantCulture) + "," + longigute1.ToString(CultureInfo.InvariantCulture) + "&z=15</a>";
            result += "<br/> Openstreetmap Link: <a href=\"http://www.openstreetmap.org/?mlat=" + latitude1.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longigute1.ToString(CultureInfo.InvariantCulture) + "&zoom=13\">http://www.openstreetmap.org/?mlat=" + latitude1.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longigute1.ToString(CultureInfo.InvariantCulture) + "&zoom=13</a>";
            result += "<br/>" + description2 + "<br/>Google Link: <a href=\"http://maps.google.com/maps?q=" + latitude2.ToString(CultureInfo.InvariantCulture) + "," + longitude2.ToString(CultureInfo.InvariantCulture) + "&z=15\">http://maps.google.com/maps?q=" + latitude2.ToString(CultureInfo.InvariantCulture) + "," + longitude2.ToString(CultureInfo.InvariantCulture) + "&z=15</a>";
            result += "<br/> Openstreetmap Link: <a href=\"http://www.openstreetmap.org/?mlat=" + latitude2.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longitude2.ToString(CultureInfo.InvariantCulture) + "&zoom=13\">http://www.openstreetmap.org/?mlat=" + latitude2.ToString(CultureInfo.InvariantCulture) + "&mlon=" + longitude2.ToString(CultureInfo.InvariantCulture) + "&zoom=13</a>";
            return result;
        }

    }
}
