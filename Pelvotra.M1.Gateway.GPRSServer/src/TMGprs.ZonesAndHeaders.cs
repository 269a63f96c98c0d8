/*
 * Turns raw GPRS payloads into stored location reports and derives zone entry and exit events from
 * them. processHeaderData wraps a payload in M1Data and returns null for anything it handles
 * itself, such as pings, firmware wait text, junk bytes or invalid data. The LTFRB path matches
 * text with a regex, and the M2Mv2 path first reassembles fragmented packets per remote endpoint.
 * Each path builds a LocationReport, inserts it, updates current activity and publishes it; only
 * the LTFRB path queues zone checking. ProcessZoneChecking compares each report with the latest
 * stored zone transaction per device and zone, and writes a new transaction plus a derived report
 * when the state changes.
 */
using System;
using System.Net.Sockets;
using System.Resources;
using System.Data;
using System.Configuration;
using System.ServiceProcess;
using System.Text;
using System.Linq;
using NLog;
using System.Threading;
using Pelvotra.M1.Core;
using Pelvotra.M1.Network;
using Pelvotra.M1.Commons;
using Pelvotra.M1.Business;
using Pelvotra.M1.Communication;
using System.Collections.Generic;
using Newtonsoft.Json;
using RabbitMQ.Client;
using Pelvotra.M1.Commons.Constants;
using System.Drawing;

namespace Pelvotra.M1.Gateway.GPRSServer {
    internal partial class TMGprs : System.ServiceProcess.ServiceBase {

        /// <summary>
        /// For every zone linked to the device, decides whether the report's first position is
        /// inside the zone and compares that with the previous stored state. On a qualifying change
        /// it commits a new transaction, builds a derived report of type 16 that copies the
        /// position, runs alert checks, inserts the report, links the transaction to it, publishes
        /// it and updates current activity. One call can produce one derived report per linked
        /// zone.
        /// </summary>
        private void ProcessZoneChecking(Device dev, LocationReport lrReference, string sMessage, LanguageFile lfToUse, LINQ_SQL_CoreDataContext DBcore_Local, LINQ_SQL_BusinessDataContext DBbus_Local, M1GprsClientConnection gprsClientSender)
        {
            // Reports of type 0 or 1 leave immediately, so they never create zone transactions or
            // derived reports.
            if (lrReference.Type == 0 || lrReference.Type == 1)
            {
                return;
            }

            // Zone links, zone points and zone records come from the in-memory cache, not the
            // database; only the transaction history is queried.
            RL_Zone_Device[] rlzd_ar = _zoneCache.GetRLZonesForDeviceId(dev.ID).ToArray();
            LocationReport newLocationReport = null;
            Asset asset = null;
            if (rlzd_ar != null)
            {
                foreach (RL_Zone_Device rlzd in rlzd_ar)
                {
                    // Links without a zone id are skipped.
                    int? iZ = rlzd.ZoneID;
                    if (iZ != null)
                    {

                        List<ZonePoint> lzp_ar = _zoneCache.GetZonePointsForZoneId((int)iZ);
                        Zone zone = _zoneCache.GetZone((int)iZ);


                        //find last zone transaction
                        RL_Zone_LocationReport_Transaction latestZoneTransaction = (from ztrans in DBcore_Local.RL_Zone_LocationReport_Transactions
                                                                                    where
                                                                                    ztrans.DevID == dev.ID
                                                                                    && ztrans.ZoneID == iZ
                                                                                    orderby ztrans.TransactionDateTime descending
                                                                                    select ztrans).FirstOrDefault();

                        // The query above finds the newest transaction for this device and zone by
                        // TransactionDateTime; it supplies the previous state and, with the
                        // setting below, a time to compare against.
                        List<PointF> zonePoints = new List<PointF>();
                        // A zone with no points is skipped completely, with no transaction
                        // written.
                        if (lzp_ar.Count() > 0) {
                            Polygon polygonRef = null;
                            // Stays false when the report has neither main nor compact entries,
                            // which is then treated as being outside the zone.
                            bool bContains = false;
                            // if only more than one coordinate, it is supposed to be a rectangle and will require further processing
                            if (lzp_ar.Count() > 1) {
                                foreach (ZonePoint zp in lzp_ar) {
                                    // Latitude becomes X and longitude becomes Y, parsed through
                                    // strings into float; the PointInPolygon calls below pass the
                                    // report's position in the same order.
                                    zonePoints.Add(new PointF(float.Parse(zp.Latitude.Value.ToString()), float.Parse(zp.Longitude.Value.ToString())));
                                }
                                polygonRef = new Polygon(zonePoints.ToArray());
                            }


                            // Previous state: 0 when no transaction exists, otherwise the ZoneType
                            // of the newest transaction.
                            int iState = 0;


                            if (latestZoneTransaction != null) {

                                iState = (int) latestZoneTransaction.ZoneType;

                            }

                            // With generate_only_latest_zones set to "1", a report older than the
                            // newest stored transaction is judged against -1 instead of the stored
                            // state, so it is not compared with a state recorded after it.
                            if (ConfigurationManager.AppSettings["generate_only_latest_zones"] == "1") {

                                if (latestZoneTransaction != null && lrReference != null && latestZoneTransaction.TransactionDateTime != null && lrReference.DateTime_Actual != null && latestZoneTransaction.TransactionDateTime > lrReference.DateTime_Actual)
                                {
                                    iState = -1;
                                }

                            }

                            // Two or more points form a polygon; a single point is the centre of a
                            // circle with ZoneRadius. In both cases main reports take precedence
                            // over compact reports, and only the first entry is tested.
                            if (polygonRef != null) //is a rectangle
                            {
                                //processing rectangle
                                if (lrReference.MainReports.Count > 0) {
                                    bContains = polygonRef.PointInPolygon(float.Parse(lrReference.MainReports[0].Latitude.ToString()), float.Parse(lrReference.MainReports[0].Longitude.ToString()));
                                } else if (lrReference.M2M_ReportCompacts.Count > 0) {
                                    bContains = polygonRef.PointInPolygon(float.Parse(lrReference.M2M_ReportCompacts[0].Latitude.ToString()), float.Parse(lrReference.M2M_ReportCompacts[0].Longitude.ToString()));
                                }
                            } else //is a circle or rectangle with only one point defined
                            {
                                // The only point is the centre; ZoneRadius is passed as a double
                                // to Polygon.IsInsideCircle together with the report and centre
                                // coordinates.
                                ZonePoint zp = lzp_ar.First();

                                if (lrReference.MainReports.Count > 0) {
                                    bContains = Polygon.IsInsideCircle((double) zone.ZoneRadius, double.Parse(lrReference.MainReports[0].Latitude.ToString()), double.Parse(lrReference.MainReports[0].Longitude.ToString()), double.Parse(zp.Latitude.ToString()), double.Parse(zp.Longitude.ToString()));
                                } else if (lrReference.M2M_ReportCompacts.Count > 0) {
                                    bContains = Polygon.IsInsideCircle((double) zone.ZoneRadius, double.Parse(lrReference.M2M_ReportCompacts[0].Latitude.ToString()), double.Parse(lrReference.M2M_ReportCompacts[0].Longitude.ToString()), double.Parse(zp.Latitude.ToString()), double.Parse(zp.Longitude.ToString()));
                                }
                            }

                            // A change is saved when the device is now inside and the previous
                            // state is EXITSOUT (for ENTRYEXIT or ENTRYONLY), now outside and
                            // previously ENTRIESIN (for ENTRYEXIT or EXITONLY), or when the
                            // previous state is UNSET whatever the position. Example: in an
                            // ENTRYONLY zone, an entry saves ENTRIESIN. Leaving is not saved, so
                            // the state stays ENTRIESIN, and later re-entries match no case and
                            // produce no further events.
                            bool bSaveZone = false;

                            //EntryExit logic -> only save state if device was "stayed IN/OUT" - meaning that it was outside and then goes inside the zone (or vice verca)
                            if (bContains == true && iState == (int)ConstLibrary.ZoneType.EXITSOUT)
                            {
                                if (rlzd.AssignType == (int)ConstLibrary.ZoneAssignment.ENTRYEXIT || rlzd.AssignType == (int)ConstLibrary.ZoneAssignment.ENTRYONLY)
                                {
                                    bSaveZone = true; //Case 1 - bContains is true and iState is ExitsOut and ZoneAssignment is either ENTRYEXIT or ENTRYONLY
                                }
                            }

                            if (bContains == false && iState == (int)ConstLibrary.ZoneType.ENTRIESIN)
                            {
                                if (rlzd.AssignType == (int)ConstLibrary.ZoneAssignment.ENTRYEXIT || rlzd.AssignType == (int)ConstLibrary.ZoneAssignment.EXITONLY)
                                {
                                    bSaveZone = true; //Case 2 - bContains is false and iState is EntriesIn and ZoneAssignment is either ENTRYEXIT or EXITONLY
                                }
                            }

                            if (iState == (int) ConstLibrary.ZoneType.UNSET) {
                                bSaveZone = true; //nothing ever set/saved 
                            }

                            // Moves on to the next zone link; nothing is written for this zone.
                            if (!bSaveZone) {
                                continue; //NO EXIT, ENTRIES, Everything else STAY IN OUT
                            }

                            //save newly changed zone
                            RL_Zone_LocationReport_Transaction zoneTransaction = new RL_Zone_LocationReport_Transaction();
                            zoneTransaction.ZoneID = iZ;
                            zoneTransaction.DevID = dev.ID;
                            // The new state is taken from the position test alone: ENTRIESIN when
                            // inside, EXITSOUT when outside.
                            zoneTransaction.ZoneType = bContains ? (int)ConstLibrary.ZoneType.ENTRIESIN : (int)ConstLibrary.ZoneType.EXITSOUT;
                            // By default the server's local time is stored; with
                            // generate_only_latest_zones set to "1", the report's own
                            // DateTime_Actual replaces it. This keeps the comparison above in
                            // report time.
                            zoneTransaction.TransactionDateTime = System.DateTime.Now;

                            if (ConfigurationManager.AppSettings["generate_only_latest_zones"] == "1") {
                                zoneTransaction.TransactionDateTime = lrReference.DateTime_Actual;

                            }

                            // The transaction is committed before the derived report exists. If
                            // inserting the report fails, the transaction stays stored without a
                            // ReportID.
                            DBcore_Local.RL_Zone_LocationReport_Transactions.InsertOnSubmit(zoneTransaction);
                            DBcore_Local.SubmitChanges();

                            //Process the result of the Zone Crossing
                            string sZoneActionTypeText = lfToUse != null ? lfToUse.Entries[(int)ConstLibrary.iLanguageFileEntries.ZONECROSSING].ToString() : "";
                            // Both texts come from the language file when one is given and are
                            // empty otherwise.
                            string sZoneName = lfToUse != null ? lfToUse.Entries[(int)ConstLibrary.iLanguageFileEntries.ZONE].ToString() : "";
                            string sNewSmsHeader = "";
                            string sOriginalSMS = "";
                            // Splits a message at the first colon: for "AB/12: text" the header
                            // part is "AB/12:" and the rest starts two characters after the colon,
                            // giving "text".
                            if (!string.IsNullOrEmpty(sMessage) && sMessage.IndexOf(':') != -1) {
                                // format of MailForwarding message : CODE/IMEI:(SMS report...)

                                //Check to see that we have the separator
                                sNewSmsHeader = sMessage.Substring(0, sMessage.IndexOf(':') + 1);
                                sOriginalSMS = sMessage.Substring(sMessage.IndexOf(':') + 2);
                            }

                            // create message
                            // 
                            newLocationReport = new LocationReport();
                            // For example, with language texts X and Y and source header H, the
                            // new header is "X Y, H"; without a language file it starts with a
                            // space and a comma.
                            newLocationReport.HeaderString = sZoneActionTypeText + " " + sZoneName + ", " + lrReference.HeaderString;
                            // Event times are copied from the source report, so the derived report
                            // carries the time of the triggering position.
                            newLocationReport.DateTime_Actual = lrReference.DateTime_Actual;
                            newLocationReport.Generated_Utc = lrReference.Generated_Utc;
                            newLocationReport.DateTime_Received = newLocationReport.DateTime_Received;

                            newLocationReport.Type = 16;

                            newLocationReport.Device_ID = lrReference.Device_ID;
                            // A main report is copied only when exactly one exists. Otherwise the
                            // first compact entry is converted: its three names are joined with ",
                            // ", missing coordinates become "0" and a missing speed stays null.
                            // Two or more main reports with no compact entries give no position.
                            if (lrReference.MainReports.Count == 1) {
                                MainReport mainReport = new MainReport();
                                mainReport.Bearing = lrReference.MainReports[0].Bearing;
                                mainReport.Direction = lrReference.MainReports[0].Direction;
                                mainReport.Distance = lrReference.MainReports[0].Distance;
                                mainReport.Landmark = lrReference.MainReports[0].Landmark;
                                mainReport.Latitude = lrReference.MainReports[0].Latitude;
                                mainReport.Longitude = lrReference.MainReports[0].Longitude;
                                mainReport.Speed = lrReference.MainReports[0].Speed;
                                newLocationReport.MainReports.Add(mainReport);
                            } else if (lrReference.M2M_ReportCompacts.Count > 0) {
                                MainReport mainReport = new MainReport();
                                mainReport.Landmark = lrReference.M2M_ReportCompacts[0].Name1 + ", " + lrReference.M2M_ReportCompacts[0].Name2 + ", " + lrReference.M2M_ReportCompacts[0].Name3;
                                mainReport.Latitude = lrReference.M2M_ReportCompacts[0].Latitude.HasValue ? lrReference.M2M_ReportCompacts[0].Latitude.Value.ToString() : "0";
                                mainReport.Longitude = lrReference.M2M_ReportCompacts[0].Longitude.HasValue ? lrReference.M2M_ReportCompacts[0].Longitude.Value.ToString() : "0";
                                mainReport.Speed = lrReference.M2M_ReportCompacts[0].Speed.HasValue ? (double?)lrReference.M2M_ReportCompacts[0].Speed.GetValueOrDefault() : null;
                                newLocationReport.MainReports.Add(mainReport);
                            }

                            if (newLocationReport != null) {


                                // Insert directly since this shall be a little parallel
                                //
                                newLocationReport.DateTime_Received = DateTime.UtcNow;
                                // The receive time is set to UTC now just before insertion, and
                                // DateTime_Actual falls back to it when the source report had
                                // none.
                                newLocationReport.SMSId = lrReference.SMSId;
                                // Before inserting again, make sure we have a datetime_Actual 
                                // so we do not break anything
                                //

                                if (newLocationReport.DateTime_Actual == null) {
                                    newLocationReport.DateTime_Actual = newLocationReport.DateTime_Received;
                                }

                                // Scan for an existing assigned asset for the device
                                //
                                asset = getAssetForDevice(dev, DBbus_Local);
                                if (asset != null) {
                                    newLocationReport.AssetId = asset.ID;
                                }



                                // Scan for existing alert settings
                                //
                                IsAnAlert(DBcore_Local, newLocationReport,
                                          newLocationReport.HeaderString + "(" + dev.Name + ")",
                                          newLocationReport.HeaderString + ", " + lrReference.FullSMS,
                                          dev);

                                // Now insert the location report
                                //
                                DBcore_Local.LocationReports.InsertOnSubmit(newLocationReport);
                                // After a failed submit it waits 200 ms and submits once more. A
                                // second failure leaves ProcessZoneChecking, so any remaining zone
                                // links are not processed.
                                try {
                                    DBcore_Local.SubmitChanges();
                                } catch (Exception ex) {
                                    try {
                                        // Do a retry

                                        // Add a wait first to let the other transaction get done
                                        //
                                        Thread.Sleep(200);
                                        DBcore_Local.SubmitChanges();
                                    } catch (Exception iex) {
                                        throw iex;
                                    }
                                }
                                // Update the transaction
                                zoneTransaction.ReportID = newLocationReport.ID;


                                // ReportID can only be filled after the insert because the
                                // report's ID is assigned then; this third submit stores the link.
                                DBcore_Local.SubmitChanges();

                                // rabbit 
                                if (_mqChannel != null) {
                                    // The report is published once when the primary channel
                                    // exists.
                                    PublishMessage(dev, newLocationReport);
                                }

                                // The second channel only matters when the primary one is absent;
                                // the same PublishMessage call is used in both cases.
                                if (_mq2Channel != null && _mqChannel == null) {
                                    PublishMessage(dev, newLocationReport);
                                }


                                // Current activity is updated only for a report that received a
                                // positive ID.
                                if (newLocationReport.ID > 0) {
                                    ProcessCurrentActivity(newLocationReport);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs two parameterized SQL queries: the device's link with IsCurrent = 1, then the asset
        /// with that link's id. Returns null when either is missing; if several current links
        /// exist, the first row returned is used.
        /// </summary>
        private Asset getAssetForDevice(Device dev, LINQ_SQL_BusinessDataContext DBbus_Local) {
            Asset result = null;
            RL_Asset_Device rad = null;

            rad = DBbus_Local.ExecuteQuery<RL_Asset_Device>("SELECT * FROM RL_Asset_Device where Device_ID = {0} and IsCurrent = 1", dev.ID).FirstOrDefault();
            if (rad != null) {
                result = DBbus_Local.ExecuteQuery<Asset>("SELECT * FROM Asset where ID = {0}", rad.Asset_ID).FirstOrDefault();
            }

            return result;
        }

        #region protected/private methods

        /// <summary>
        /// Returns an M1Data only when the payload parses and is not empty. In every other case it
        /// returns null, meaning the caller has nothing to process. A constructor exception is the
        /// signal that the data is not in M1 format, and the catch block sorts such payloads into
        /// ping, firmware, junk or logged invalid data.
        /// </summary>
        private M1Data processHeaderData(M1GprsClientConnection gprsClientSender, EAGprsClientDataReceivedEventArgs edr) {
            M1Data mdata = null;

            // Stays the placeholder when there is no connected socket, so log lines still name a
            // sender.
            string sSenderEndPoint = M1GprsClientConnection.UNKNOWN_REMOTE_ENDPOINT;
            if (gprsClientSender != null && gprsClientSender.ConnectedSocket != null) {
                sSenderEndPoint = gprsClientSender.ConnectedSocket.RemoteEndPoint.ToString();
            }

            // This invalid data might be the FW newline try again sends
            //
            try {
                mdata = new M1Data(edr.Data, this.nTerminatorLen);

                // 7/15 : Sometimes we still get empty bytes sent back from the FWTT
                //
                if (mdata.BytesSource.Length == 0) {
                    // An empty parsed payload is returned as null without any logging.
                    return null;
                }
            } catch (Exception iex) {
                // Do a ping handling here before we detect it as invalid data
                if (Encoding.ASCII.GetString(edr.Data).ToUpper().Replace("\0", string.Empty) == "PING") {
                    sendPingResponse(gprsClientSender, mdata);
                    if (mdata != null) {
                        mdata.Dispose();
                        mdata = null;
                    }

                    return null;
                } else {
                    // Counted for every non-ping payload that failed to parse, including firmware
                    // wait text and junk that is later dropped silently.
                    gprsClientSender.InvalidDataCount++;

                    const int C_firstKB = 128;
                    byte[] firstKB = new byte[C_firstKB];
                    // At most the first 128 bytes are copied into a zero-filled buffer; shorter
                    // payloads leave zeros at the end.
                    Array.Copy(edr.Data, 0, firstKB, 0, Math.Min(C_firstKB, edr.Data.Length));

                    // Reversing the bytes before and after CleanUpBytesPadding applies that
                    // cleanup to the other end of the buffer before decoding.
                    string sFW = Encoding.ASCII.GetString(Utilities.ReverseByteOrder(Utilities.CleanUpBytesPadding(Utilities.ReverseByteOrder(firstKB)))).ToString();
                    // Text starting with "waiting" in any case starts a firmware upload of sMainFW
                    // on this connection instead of logging an error.
                    if (sFW.ToLower().StartsWith("waiting")) {
                        gprsClientSender.SetFWFile(sMainFW);
                        gprsClientSender.UploadFWBeginning();
                    } else {
                        // The CRC checks out but the data is not of the correct format
                        //
                        if (edr.Data.Length >= 3) {
                            // Any payload containing the terminator byte is logged as UCK, or MAX
                            // UCK when the connection reports IsMaxUCK, before the junk test
                            // below.
                            if (edr.Data.Contains((byte)M1Data.SimMessageTerminator.I)) {
                                // We are using the UCK handler
                                if (gprsClientSender.IsMaxUCK) {
                                    objMainLogging.Error(FormatCustomMessage(60001, sSenderEndPoint + " - MAX UCK " + Encoding.ASCII.GetString(edr.Data)));
                                } else {
                                    objMainLogging.Error(FormatCustomMessage(60001, sSenderEndPoint + " - UCK " + Encoding.ASCII.GetString(edr.Data)));
                                }
                            }

                            // because some of FW sends junked result
                            if (edr.Data[0] == (byte)M1Data.SimMessageTerminator.I ||
                                edr.Data[1] == (byte)M1Data.SimMessageTerminator.I ||
                                edr.Data[0] == 0) {
                                if (mdata != null) {
                                    mdata.Dispose();
                                    mdata = null;
                                }

                                return null;
                            }
                        }

                        // The remaining invalid payloads are logged with code 4005 and the
                        // exception message. The padding-stripped bytes are then written as hex to
                        // the SMS log and to the system log, along with the ASCII text of the
                        // reversed bytes.
                        objMainLogging.Error(FormatCustomMessage(4005, sSenderEndPoint + " - " + m_rmMainResxManager.GetString("GPRSBytesDisregarded") + " Invalid data format. " + iex.Message));

                        // Save some data to sql for analysis
                        byte[] bytesToLog = Utilities.CleanUpBytesPadding(edr.Data);

                        // Track short messages
                        objSMSLogging.Error(BitConverter.ToString(bytesToLog));

                        CreateSysLog(60001, BitConverter.ToString(bytesToLog), Encoding.ASCII.GetString(Utilities.ReverseByteOrder(bytesToLog)));
                    }

                    if (mdata != null) {
                        mdata.Dispose();
                        mdata = null;
                    }
                }
                return null;
            }

            return mdata;
        }

        /// <summary>
        /// True only for payloads longer than three bytes whose first three bytes match the fixed
        /// values.
        /// </summary>
        private bool isLTFRBHeader(EAGprsClientDataReceivedEventArgs edr) {
            return edr.Data.Length > 3 && edr.Data[0] == 0x49
                && edr.Data[1] == 0x44 && edr.Data[2] == 0x23;
        }

        private bool isM2Mv2Header(EAGprsClientDataReceivedEventArgs edr, string remoteEndPointString) {
            // The first byte must be 0x02 or 0x04 and the payload longer than three bytes.
            var isM2M = edr.Data.Length > 3 && (edr.Data[0] == 0x02 || edr.Data[0] == 0x04);

            // Runs on every check, even when the first byte does not match.
            hasIncompletePacketsM2Mv2(remoteEndPointString);

            // A pending partial non-M2Mv2 packet for the same endpoint makes this false, even when
            // the first byte matches.
            return isM2M && !hasIncompletePacketNonM2Mv2(remoteEndPointString);
        }

        /// <summary>
        /// Parses one LTFRB text message with the regex. A failed match, an unknown device, an
        /// unparseable date and time or any empty value among LT, LN, AT, SP and CO dumps the
        /// message to the log. Otherwise it stores a report of type 100000 with one compact entry
        /// and updates current activity. It then acknowledges the report, publishes it and queues
        /// zone checking with the English language file.
        /// </summary>
        private void processLTFRBHeaderData(M1GprsClientConnection gprsClientSender, EAGprsClientDataReceivedEventArgs edr, LINQ_SQL_CommunicationDataContext DBcomm_Local, LINQ_SQL_CoreDataContext DBcore_Local, LINQ_SQL_BusinessDataContext DBbus_Local) {

            var match = ReportParser.ParseLTFRBMessage(edr.Data);
            if (!match.Success || match.Groups["ID"] == null) {
                objMainLogging.Warn("Failed to parse LTFRB message");
                dumpLTFRBMessage(gprsClientSender, edr);
                return;
            }

            var identifier = match.Groups["ID"].Value.ToString();
            // The device is looked up by the ID group; a null result means the device is not
            // registered and the message is dumped.
            var device = getLTFRBDevice(gprsClientSender, identifier, DBcore_Local);
            if (device == null) {
                objMainLogging.Info("LTFRB Device not added");
                dumpLTFRBMessage(gprsClientSender, edr);
                return;
            }

            // Null when DT or TM is missing or does not match the expected format, which also
            // leads to a dump.
            var generatedUtc = getLTFRBDateTime(match);
            var latitudeStr = match.Groups["LT"] == null ? null : match.Groups["LT"].Value;
            var longitudeStr = match.Groups["LN"] == null ? null : match.Groups["LN"].Value;
            var altitudeStr = match.Groups["AT"] == null ? null : match.Groups["AT"].Value;
            var speedStr = match.Groups["SP"] == null ? null : match.Groups["SP"].Value;
            var bearingStr = match.Groups["CO"] == null ? null : match.Groups["CO"].Value;

            if (!generatedUtc.HasValue || string.IsNullOrEmpty(latitudeStr) || string.IsNullOrEmpty(longitudeStr)
            || string.IsNullOrEmpty(altitudeStr) || string.IsNullOrEmpty(speedStr) || string.IsNullOrEmpty(bearingStr)) {
                dumpLTFRBMessage(gprsClientSender, edr);
                return;
            }

            var lr = new LocationReport();
            lr.Device_ID = device.ID;
            lr.DateTime_Received = DateTime.UtcNow;
            lr.Generated_Utc = generatedUtc;
            // Local conversion uses the device and the UTC time already set on the report; the
            // future check below reads DateTime_Actual.
            ConvertGeneratedUtcToLocal(lr, device);
            lr.HeaderString = "";
            var m2m = new M2M_ReportCompact();
            m2m.Latitude = double.Parse(latitudeStr);
            m2m.Longitude = double.Parse(longitudeStr);
            m2m.Altitude = (int)double.Parse(altitudeStr);
            // Convert Kilometer/h to 0.1 meter/second
            m2m.Speed = (int)(double.Parse(speedStr)*10000/3600);
            m2m.Direction = (int)double.Parse(bearingStr);

            lr.Type = 100000;
            lr.M2M_ReportCompacts.Add(m2m);

            //don't save current report if it is too early in the future
            int iFutureIntervalAllowance;
            // Only when future reports are not allowed: the allowance in days is read from
            // configuration on each call. A report more than that far ahead of server local time
            // is logged and dropped. Example: with allowance 1, a report 1.5 days ahead is dropped
            // and one 0.5 days ahead is kept; past reports are always kept.
            if (bSaveFutureReports == false)
            {
                iFutureIntervalAllowance = int.Parse(ConfigurationManager.AppSettings["userservertime_futuretimedays_allowance"].ToString());
                if (lr.DateTime_Actual > System.DateTime.Now)
                {
                    if ((lr.DateTime_Actual.Value.Subtract(System.DateTime.Now)).TotalDays > iFutureIntervalAllowance)
                    {
                        objMainLogging.Warn(FormatCustomMessage(4005, "[" + device.Name + "] - " + m_rmMainResxManager.GetString("MessageDumped") + " - Future Report - " + device.Name + ": " + Encoding.ASCII.GetString(edr.Data)));
                        objSMSLogging.Warn(device.Name + ": " + Encoding.ASCII.GetString(edr.Data));
                        return;
                    }
                }
            }

            // The report is committed before current activity, acknowledgement and publishing, so
            // those steps see its assigned ID.
            DBcore_Local.LocationReports.InsertOnSubmit(lr);
            DBcore_Local.SubmitChanges();

            ProcessCurrentActivity(lr);
            processedLTFRBMessage(gprsClientSender, lr);

            PublishMessage(device, lr);

            try {
                var english = getEnglishLanguageFile();
                // Zone checking is queued rather than run here, and is skipped when disabled.
                // Failures while getting the language file or queuing are logged with the report
                // ID and not rethrown.
                if (!_disableZoneChecking) {
                    QueueProcessZoneChecking(device, lr, "", english);
                }
            } catch (Exception ex) {
                objMainLogging.Error("Error occurred while checking zone for report: " + lr.ID);
            }
        }

        /// <summary>
        /// Handles one M2Mv2 packet, possibly rebuilt from fragments cached per remote endpoint. A
        /// false result from checkIncompleteM2Mv2Packets means it must wait for more parts. A full
        /// packet with a bad length is disposed, and an unknown sender ends processing without an
        /// acknowledgement. A stored report is typed 1400 for a full IMEI and 1200 otherwise. It is
        /// then inserted, logged and published, and finally acknowledged to the device.
        /// </summary>
        private void processM2Mv2Data(M1GprsClientConnection gprsClientSender, EAGprsClientDataReceivedEventArgs edr, M1Data mdata, LINQ_SQL_CommunicationDataContext DBcomm_Local, LINQ_SQL_CoreDataContext DBcore_Local, LINQ_SQL_BusinessDataContext DBbus_Local)
        {
            var process = true;
            var sender = M1GprsClientConnection.UNKNOWN_REMOTE_ENDPOINT;
            if (gprsClientSender != null && gprsClientSender.ConnectedSocket != null) {
                sender = gprsClientSender.ConnectedSocket.RemoteEndPoint.ToString();
            }

            var tmp = new M2Mv2(edr.Data);

            EAGprsClientDataReceivedEventArgs newEdr;
            // newEdr may hold the combined bytes of earlier fragments plus this one, so everything
            // below parses it rather than edr.
            process = checkIncompleteM2Mv2Packets(gprsClientSender, edr, tmp, out newEdr);

            if (!process) {
                return;
            }

            var data = new M2Mv2(newEdr.Data);
            // A packet that matches the protocol but has the wrong length is discarded with the
            // reason "Incomplete Packet Parts".
            if (data.IsValidProtocol && !data.IsValidPacketLength) {
                disposeIncompletePacket(sender, null, "Incomplete Packet Parts", newEdr);
                return;
            }

            // The endpoint's cached fragments are cleared only when the combined packet is fully
            // valid.
            if (data.IsValid) {
                edr = newEdr;
                clearCachedPacket(sender);
            }

            var senderId = data.GetFullSenderId().ToString();
            // The sender id from the packet selects the device; without a match nothing is stored
            // and no acknowledgement is sent.
            var device = getDevice(gprsClientSender, senderId, DBcore_Local);

            if (device == null)
                return;

            // The connection's session is tagged with the packet's sender id before the raw data
            // is logged for the device.
            gprsClientSender.SessionID = senderId;
            DeviceLogger(device, mdata);

            var lr = data.GetLocationReport();
            // Local time is filled in only when the packet carried a UTC generation time.
            if (lr.Generated_Utc != null)
                ConvertGeneratedUtcToLocal(lr, device);

            if (data.IsFullImei) {
                lr.Type = 1400;
            } else {
                lr.Type = 1200;
            }
            
            if (device != null)
            lr.Device_ID = device.ID;

            DBcore_Local.LocationReports.InsertOnSubmit(lr);
            DBcore_Local.SubmitChanges();
            ProcessCurrentActivity(lr);

            objMainLogging.Info(FormatCustomMessage(4004, sender + " - " + m_rmMainResxManager.GetString("MessageProcessed") + device.Name + ": " + lr.DateTime_Actual.Value.ToString("yyyy-MM-dd HH:mm:ss")));

            PublishMessage(device, lr);

            // The acknowledgement is built and sent only after the report is stored and published,
            // so a failure in those steps means the device receives no ACK.
            var response = data.GetAckMessage();
            objMainLogging.Info("Message: " + BitConverter.ToString(response));
            
            // Send back the ACK message
            gprsClientSender.StartSend(response, string.Empty);
        }

        /// <summary>
        /// Joins the DT and TM groups with a space and parses them exactly with
        /// _ltfrbDateTimeFormat using the invariant culture. The result is marked as UTC without
        /// shifting its value, and a failed parse returns null.
        /// </summary>
        private DateTime? getLTFRBDateTime(System.Text.RegularExpressions.Match m) {
            DateTime? result = null;

            var dateStr = m.Groups["DT"] == null ? null : m.Groups["DT"].Value.ToString();
            var timeStr = m.Groups["TM"] == null ? null : m.Groups["TM"].Value.ToString();

            if (dateStr == null || timeStr == null) {
                return null;
            }

            var combined = string.Format("{0} {1}", dateStr, timeStr);

            DateTime dt;
            if(DateTime.TryParseExact(combined, _ltfrbDateTimeFormat, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out dt)) {
                result = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            }

            return result;
        }

        /// <summary>
        /// Looks the id up in NodaTime's TZDB provider. An empty id returns null, and an id the
        /// provider does not know is logged and also gives null instead of an exception.
        /// </summary>
        private NodaTime.DateTimeZone getDateTimeZoneProvider(string timeZoneId) {

            if (string.IsNullOrEmpty(timeZoneId))
                return null;

            NodaTime.DateTimeZone provider = null;

            try {
                provider = NodaTime.DateTimeZoneProviders.Tzdb[timeZoneId];
            } catch (Exception ex) {
                objMainLogging.Error("Timezone not supported: " + timeZoneId);
            }

            return provider;
        }

        /// <summary>
        /// Writes the raw bytes as hex twice: a warning with code 4005 and an info line with code
        /// 4001 that adds the endpoint and a name. The name is the detected device name when
        /// present, otherwise the LTFRB_ID of the connection's Device identity.
        /// </summary>
        private void dumpLTFRBMessage(M1GprsClientConnection gprsClientSender, EAGprsClientDataReceivedEventArgs edr) {
            string sdName = "";
            string sender = "Unknown";

            if (gprsClientSender != null && gprsClientSender.ConnectedSocket != null) {
                sender = gprsClientSender.ConnectedSocket.RemoteEndPoint.ToString();
            }

            if (!string.IsNullOrEmpty(gprsClientSender.DetectedDeviceName)) {
                sdName = " [" + gprsClientSender.DetectedDeviceName + "] - ";
            } else if (gprsClientSender.DeviceIdentity != null && gprsClientSender.DeviceIdentity is Device) {
                var device = (Device)gprsClientSender.DeviceIdentity;
                sdName = " [" + device.LTFRB_ID + "] - ";
            }

            objMainLogging.Warn(FormatCustomMessage(4005, m_rmMainResxManager.GetString("MessageDumped") + BitConverter.ToString(edr.Data)));
            objMainLogging.Info(FormatCustomMessage(4001, sender + " - " + sdName + BitConverter.ToString(edr.Data)));
        }

        #endregion
    }
}
