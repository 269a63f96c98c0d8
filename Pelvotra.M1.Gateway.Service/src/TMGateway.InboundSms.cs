/*
 * Turns each received SMS into stored location reports. The sender is matched to a flagged Device
 * by the tail of its mobile number, a language file is chosen, and ReportParser parses the text.
 * Timestamp rules are applied, the SMS is saved under its receiving modem, and the report goes
 * into the core database. Parsed reports also drive landmark updates, email alerts, zone entry and
 * exit transactions, sensor and scheduled-driving processing, and an optional forward to
 * third-party hosts. A message that cannot be matched, parsed or saved, or when so configured is
 * dated too far ahead, counts as dumped; too many dumps in a row or within a time window stop the
 * message server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceProcess;
using System.Configuration;
using System.IO;

using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;

using System.Reflection;


using System.Text;

using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using System.Net.Sockets;

using System.Diagnostics;

using System.Drawing;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;

using Pelvotra.M1.Security;

using System.Resources;

using System.Net.NetworkInformation;
using System.Net.Mime;
using Pelvotra.M1.IntraComm;
using System.Linq.Expressions;
using System.Linq;

namespace Pelvotra.M1.Gateway.Service
{
    public partial class TMGateway : ServiceBase
    {
        #region [ Event Handlers ]

        /// <summary>
        /// Runs once per received SMS. Exceptions are logged, emailed and rethrown to the caller
        /// after the finally block has recorded the message as dumped.
        /// </summary>
        private void h_TMGateway_NewMessageReceived(object sender, NewMessageEventArgs nwa)
        {
            // bProcessSuccessful is the switch the finally block reads: false means the message is
            // logged as dumped and counted. bFutureDumped marks the early return for a
            // future-dated report, which counts itself and must not reset the consecutive-dump
            // counter.
            bool bProcessSuccessful = false;
            bool bFutureDumped = false;
            Asset assetInfo = null;

            // V2 controllers stamp their last-received time before any other work, so this happens
            // even for messages that are later dumped.
            try
            {
                //Update when last msg was recieved
                if (sender.GetType() == typeof(V2CommController))
                {
                    ((V2CommController)sender).LastMsgReceivedTimeStamp = DateTime.Now;
                }

                // These contexts are built from sDBConnectionString for this message only. The
                // local DBcore hides the field of the same name, which is reached only through
                // this.DBcore in the zone-report step.
                LINQ_SQL_CommunicationDataContext DBcomms = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                LINQ_SQL_CoreDataContext DBcore = new LINQ_SQL_CoreDataContext(sDBConnectionString);
                LINQ_SQL_BusinessDataContext DBbus = new LINQ_SQL_BusinessDataContext(sDBConnectionString);

                LocationReport lr = null;
                LocationReport lrParent = null;
                // Every parse, landmark and zone step uses this trimmed text, while logs and the
                // SMS row keep the untrimmed MessageText.
                string strMessageText = nwa.SMSMessage.MessageText.ToString().Trim();

                LanguageFile languageFile = null;
                Device sender_dev = null;

                ReportParser rp = null;

                if (DBcore != null && DBbus != null)
                {
                    // SMS source no since its nice to us what created the message ;) //
                    string SMSSourceNo = nwa.SMSMessage.Sender;
                    string senderMobilNoCompare = string.Empty;
                    // Senders longer than 9 characters lose their first two characters before
                    // matching. For example, '639171234567' becomes '9171234567', which matches a
                    // Mobile_No of '09171234567' by suffix; shorter senders match as they are.
                    if (SMSSourceNo.Length > 9)
                    {
                        senderMobilNoCompare = SMSSourceNo.Substring(2);
                    }
                    else
                    {
                        senderMobilNoCompare = SMSSourceNo;
                    }

                    // Only devices with Flag set are considered, and the first suffix match wins
                    // if several numbers share that ending.
                    sender_dev = DBcore.GetTable<Device>().Where(d => d.Mobile_No.EndsWith(senderMobilNoCompare) && d.Flag == true).FirstOrDefault();
                    string[] alertTypes = null;
                    string sendTo = string.Empty;
                    if (sender_dev != null)
                    {
                        if (sender_dev.Alerts != null)
                        {
                            // Alerts is a '|' list: entries without '@' are report type codes,
                            // later compared with lr.Type as text, and the first entry containing
                            // '@' is the email recipient. Codes '3' and '16' plus one '@' entry
                            // give alertTypes {'3','16'} and sendTo set to that entry. With no '@'
                            // entry, sendTo stays empty and no email is sent.
                            alertTypes = sender_dev.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Where(o => o.Contains("@") == false).ToArray();
                            if (sender_dev.Alerts.Contains("@"))
                            {
                                sendTo = sender_dev.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Where(o => o.Contains("@")).FirstOrDefault();
                            }
                        }

                        // The asset comes only from the device's current link; without one,
                        // reports are saved without an AssetId.
                        RL_Asset_Device lnkAssetDevice = DBbus.GetTable<RL_Asset_Device>().Where(assetdev => assetdev.Device_ID == sender_dev.ID && assetdev.IsCurrent == true).FirstOrDefault();

                        if (lnkAssetDevice != null)
                        {
                            assetInfo = DBbus.GetTable<Asset>().Where(asset => asset.ID == lnkAssetDevice.Asset_ID).FirstOrDefault();
                        }

                        /////Check for other language file.
                        languageFile = StaticLanguageFiles.Where(o => o.Name == sender_dev.Language).FirstOrDefault();
                        // No loaded language file has the device's Language name, so the LF folder
                        // is scanned for a file whose name contains 'ENGLISH' in any case. If
                        // several match, the last one listed wins. The file is loaded from disk
                        // for this message only and is not added to StaticLanguageFiles.
                        if (languageFile == null)
                        {
                            //Check for English;
                            DirectoryInfo LFDirectory = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LF"));
                            FileInfo[] arrLFFiles = LFDirectory.GetFiles("*.lf");

                            foreach (FileInfo lf1 in arrLFFiles)
                            {
                                if (lf1.Name.ToUpper().Contains("ENGLISH"))
                                {
                                    languageFile = new LanguageFile(lf1.FullName);
                                }
                            }
                        }

                        // Without any language file the message is not parsed and
                        // bProcessSuccessful stays false, so it is dumped.
                        if (languageFile != null)
                        {
                            // A new parser per message gets all loaded language files, with the
                            // chosen one as its primary language.
                            rp = new ReportParser();
                            rp.LanguageFilesToUse = StaticLanguageFiles;
                            rp.Language = languageFile;

                            // The temperature literals are reread from configuration on every
                            // message and copied to fields, with the alarm literals defaulting to
                            // empty. _hasTempsensorLiterals is set to true here and not cleared in
                            // this handler.
                            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["tempsensor_literals"]))
                            {
                                _tempsensorLiterals = ConfigurationManager.AppSettings["tempsensor_literals"].ToString();
                                _tempsensorAlarmLiterals = (ConfigurationManager.AppSettings["tempsensor_alarm_literals"] ?? string.Empty);

                                rp.TempSensorLiterals = _tempsensorLiterals;
                                rp.TempSensorAlarmLiterals = _tempsensorAlarmLiterals;

                                _hasTempsensorLiterals = true;
                            }

                            // A language file whose name contains 'ARABIC' switches the parser to
                            // right-to-left reading.
                            if (languageFile.Name.ToUpper().Contains("ARABIC"))
                            {
                                rp.RightToLeft = true;
                            }

                            // Info is the type the parser gives text it could not classify. With
                            // ascii_mode '1' such a result is retried after encoding to ASCII with
                            // an empty replacement, which drops every non-ASCII character, e.g.
                            // 'Café: 5' becomes 'Caf: 5'.
                            lr = rp.Parse(strMessageText, sender_dev.ID);

                            // Default language parsing failed to translate it in to anything other than Info (type 0).
                            if (lr.Type == (int)EReportType.Info && ConfigurationManager.AppSettings["ascii_mode"] == "1")
                            {
                                // Forcing ASCII Convertion (Best Effort)
                                string smsMessageAscii = Encoding.ASCII.GetString(Encoding.Convert(
                                    Encoding.UTF8,
                                    Encoding.GetEncoding(Encoding.ASCII.EncodingName, new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback()),
                                    Encoding.UTF8.GetBytes(strMessageText)));

                                // Parse again
                                lr = rp.Parse(smsMessageAscii, sender_dev.ID);
                            }

                            if (lr != null)
                            {
                                // Acceleration and deceleration reports get two extra checks.
                                // Latitude is taken from the first main report; a missing report
                                // or an unparsable value leaves it at 0.
                                if (lr.Type == (int)EReportType.Accel || lr.Type == (int)EReportType.Decel)
                                {
                                    float locationReportLatitude = 0f;
                                    MainReport mReport = lr.MainReports.Count > 0 ? lr.MainReports[0] : null;

                                    if (mReport != null && !float.TryParse(mReport.Latitude, out locationReportLatitude))
                                    {
                                        locationReportLatitude = 0f;
                                    }

                                    // check for valid location send time
                                    if (!accelDecelValidTimerangeCheck(lr, DBcore))
                                    {
                                        // A send time outside the valid range discards the report:
                                        // lr becomes null, nothing is saved and the message is
                                        // dumped.
                                        lr = null;
                                    }

                                    // use coordinate from previous message
                                    if (lr != null && locationReportLatitude == 0f)
                                    {
                                        // A zero latitude, including the no-main-report case,
                                        // makes the report borrow coordinates from an earlier
                                        // message.
                                        getCoordFromPreviousMessage(lr, DBcore);
                                    }
                                }
                            }

                            if (lr != null)
                            {
                                //extract LMD if it is infoReport
                                if (lr.Type == (int)EReportType.Info && lr.InfoReports[0].Info_Details.ToLower().Contains("listplaces"))
                                {
                                    // An Info report whose first info detail mentions 'listplaces'
                                    // carries the device's place list. It is synced into
                                    // CustomLandmarks one entry at a time, with a submit after
                                    // each change.
                                    List<CustomLandmark> landmarkList = rp.TryParseListPlaces(strMessageText, sender_dev.ID);
                                    foreach (CustomLandmark customLandmark in landmarkList)
                                    {
                                        // A record at the same coordinates under another name
                                        // (case-insensitive) is renamed. Otherwise a record with
                                        // the same name is moved to the new coordinates and
                                        // radius, assigned to this device and enabled. A landmark
                                        // is added only when both name and position are unseen.
                                        CustomLandmark recordExist = DBcore.CustomLandmarks.Where(c => (c.PlaceName.ToLower() != customLandmark.PlaceName.ToLower()) && (c.Latitude == customLandmark.Latitude && c.Longitude == customLandmark.Longitude)).FirstOrDefault();
                                        if (recordExist != null)
                                        {
                                            recordExist.PlaceName = customLandmark.PlaceName;
                                            DBcore.SubmitChanges();
                                        }
                                        else
                                        {
                                            CustomLandmark sameNameRecord = DBcore.CustomLandmarks.Where(c => c.PlaceName.ToLower() == customLandmark.PlaceName.ToLower()).FirstOrDefault();
                                            if (sameNameRecord == null)
                                            {
                                                DBcore.CustomLandmarks.InsertOnSubmit(customLandmark);
                                                DBcore.SubmitChanges();
                                            }
                                            else
                                            {
                                                sameNameRecord.Latitude = customLandmark.Latitude;
                                                sameNameRecord.Longitude = customLandmark.Longitude;
                                                sameNameRecord.DeviceID = sender_dev.ID;
                                                sameNameRecord.IsEnabled = true;
                                                sameNameRecord.Radius = customLandmark.Radius;
                                                DBcore.SubmitChanges();
                                            }
                                        }
                                    }
                                }

                                // alertTypes is non-null whenever Alerts is, which the first
                                // checks ensure. The flag is set when the report type as text
                                // appears in it, so type 16 matches code '16'. Email goes out only
                                // with a recipient and smtpGlobal present; its CurrentValue is
                                // split on ';' and passed on as the setup.
                                if (sender_dev.Alerts != null && sender_dev.Alerts.Length > 0 && alertTypes.Contains(lr.Type.ToString()))
                                {
                                    lr.AlertFlag = true;
                                    if (sendTo.Length > 0 && smtpGlobal != null)
                                    {
                                        string[] setup = smtpGlobal.CurrentValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                        SendEmailAlert("Alert: " + sender_dev.Name, strMessageText, sendTo, setup);
                                    }
                                }

                                if (assetInfo != null)
                                {
                                    lr.AssetId = assetInfo.ID;
                                }

                                // Success is declared as soon as a report exists, before anything
                                // is saved; a later exception clears it in the catch, so the
                                // message is still dumped.
                                bProcessSuccessful = true;

                                if (lr != null)
                                {
                                    if (lr.Type == (int)EReportType.Info)
                                    {
                                        // Has firmware report?
                                        if (rp.IsFirmwareResponse(strMessageText))
                                        {
                                            // A firmware reply updates the device's IMEI and
                                            // Firmware plus the location directory and language
                                            // file details. Those values are 'name,version' pairs:
                                            // 'Main,3' sets name 'Main' and version '3', while a
                                            // value without a comma sets only the name and keeps
                                            // the old version. The device row is saved by the next
                                            // SubmitChanges on the local DBcore.
                                            sender_dev.IMEI = rp.GetVersionDetails("IMEI", strMessageText);
                                            sender_dev.Firmware = rp.GetVersionDetails("Firmware", strMessageText);

                                            string sLD = rp.GetVersionDetails("LocationDirectory", strMessageText);
                                            string sLF = rp.GetVersionDetails("LanguageFile", strMessageText);

                                            string[] getInfoLD = sLD.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                            string[] getInfoLF = sLF.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                            if (getInfoLD.Length > 1)
                                            {
                                                sender_dev.LD_Name = getInfoLD[0];
                                                sender_dev.LD_Version = getInfoLD[1];
                                            }
                                            else
                                            {
                                                sender_dev.LD_Name = sLD;
                                            }

                                            if (getInfoLF.Length > 1)
                                            {
                                                sender_dev.LF_Name = getInfoLF[0];
                                                sender_dev.LF_Version = getInfoLF[1];
                                            }
                                            else
                                            {
                                                sender_dev.LF_Name = sLF;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            objMainLogging.Error("The required Language File was not found.");
                        }
                    }
                    else
                    {
                        bProcessSuccessful = false;
                        objMainLogging.Error("Device not found: " + nwa.SMSMessage.Sender);
                    }

                    if (bProcessSuccessful)
                    {
                        ////Insert SMS to Modem////
                        if (DBcomms != null)
                        {
                            try
                            {
                                // The SMS is attached to the modem that received it, found by that
                                // modem's IMEI. An unknown modem throws further down, which is
                                // emailed and rethrown so the message is dumped.
                                Modem mdm = DBcomms.GetTable<Modem>().Where(d => d.IMEI == nwa.SMSMessage.Modem.IMEI).FirstOrDefault();

                                if (mdm != null)
                                {
                                    // The SMS row is saved first and its Msg_ID then copied to the
                                    // report. DateTime_Received is in UTC, while the future and
                                    // history checks below compare DateTime_Actual with local
                                    // time.
                                    mdm.InboundSMS.Add(nwa.SMSMessage);
                                    DBcomms.SubmitChanges();

                                    lr.DateTime_Received = DateTime.UtcNow;
                                    lr.SMSId = nwa.SMSMessage.Msg_ID;

                                    // A missing device time takes the received time. A January
                                    // time while the server is in another month is treated as a
                                    // reset device clock and replaced: 1 January reported in March
                                    // becomes the received time.
                                    if (lr.DateTime_Actual == null)
                                    {
                                        lr.DateTime_Actual = lr.DateTime_Received;
                                    }
                                    else
                                    {
                                        // Fix if device changes hardware clock info to system default (Jan 1 2000 for Wavecom for example)
                                        if (lr.DateTime_Actual.Value.Month == 1 && DateTime.Now.Month != 1)
                                        {
                                            lr.DateTime_Actual = lr.DateTime_Received;
                                        }
                                        else if (ConfigurationManager.AppSettings["futuretimestamp_useservertime"].ToString() == "1")
                                        {
                                            //server time is used, check if message when if is before maximum allowed for future time.
                                            int allowedDays = int.Parse(ConfigurationManager.AppSettings["userservertime_futuretimedays_allowance"].ToString());
                                            // With futuretimestamp_useservertime '1', a time more
                                            // than the allowance ahead is replaced and logged, but
                                            // the report is kept. With an allowance of 2 days, a
                                            // time 3.5 days ahead becomes the received time, while
                                            // one 1.5 days ahead stays. These setting keys must
                                            // exist: a missing one makes ToString throw and the
                                            // message is dumped.
                                            if (lr.DateTime_Actual > DateTime.Now && (lr.DateTime_Actual.Value.Subtract(DateTime.Now)).TotalDays > allowedDays)
                                            {

                                                lr.DateTime_Actual = lr.DateTime_Received;

                                                if (objMainLogging != null)
                                                {
                                                    if (strMessageText != null)
                                                    {
                                                        objMainLogging.Info("Message is dated in the future: " + nwa.SMSMessage.Sender
                                                            + " - " + nwa.SMSMessage.MessageText);
                                                    }
                                                }

                                            }
                                        }
                                        else
                                        {
                                            // With that setting off and bSaveFutureReports false,
                                            // a report beyond the same allowance is not stored at
                                            // all, although its SMS row was already saved above.
                                            if (!bSaveFutureReports)
                                            {
                                                //Dump the message, hide the incorrect secpos time.
                                                int allowedDays = int.Parse(ConfigurationManager.AppSettings["userservertime_futuretimedays_allowance"].ToString());
                                                if (lr.DateTime_Actual > DateTime.Now && (lr.DateTime_Actual.Value.Subtract(DateTime.Now)).TotalDays > allowedDays)
                                                {
                                                    #region Dump Message for Future (Dump Partition)
                                                    // The SMS log line is pipe-separated as
                                                    // IMEI|sender|text, the same layout the finally
                                                    // block writes for other dumps.
                                                    objSMSLogging.Trace(string.Format("{0}|{1}|{2}", nwa.SMSMessage.Modem.IMEI, nwa.SMSMessage.Sender, nwa.SMSMessage.MessageText));

                                                    if (nwa.IsNewNotification)
                                                        objMainLogging.Info(FormatCustomMessage(4005, nwa.SMSMessage.Modem.Port + ":nw [" + nwa.SMSMessage.TimeStamp.ToString() + "]" + m_rmMainResxManager.GetString("MessageDumped") + "(" + nwa.SMSMessage.Sender + ") - " + nwa.SMSMessage.MessageText));
                                                    else
                                                        objMainLogging.Info(FormatCustomMessage(4005, nwa.SMSMessage.Modem.Port + ":rd [" + nwa.SMSMessage.TimeStamp.ToString() + "]" + m_rmMainResxManager.GetString("MessageDumped") + "(" + nwa.SMSMessage.Sender + ") - " + nwa.SMSMessage.MessageText));

                                                    if (objMainLogging != null)
                                                    {
                                                        objMainLogging.Info("Message is dated in the future: " + nwa.SMSMessage.Sender
                                                            + " - " + nwa.SMSMessage.MessageText);

                                                        CreateSysLog((int)ETMGatewayEventType.EventSMSMessageDumped, nwa.SMSMessage.Sender, string.Empty);

                                                        // bProcessSuccessful is already true here, so
                                                        // finally will not count this dump; it is counted in
                                                        // place, and bFutureDumped stops finally from
                                                        // resetting the counter.
                                                        dumpMessageCounter = dumpMessageCounter + 1;
                                                        objMainLogging.Info("Dumped Message Count: " + dumpMessageCounter);
                                                        dumpedMessageEventTime.Add(DateTime.Now);

                                                        // There are two stop rules:
                                                        // restartOnContinuousDumpedCount consecutive dumps,
                                                        // or restartOnMaxDumpedCountForGivenSec dumps within
                                                        // the last restartOnMaxDumpedCountInSec seconds. A
                                                        // value of 0 disables a rule, and the window rule is
                                                        // checked only when the count rule does not fire.
                                                        if (restartOnContinuousDumpedCount > 0 && dumpMessageCounter >= restartOnContinuousDumpedCount)
                                                        {
                                                            dumpMessageCounter = 0;
                                                            // Stop Msg Server //
                                                            stopMessageServer("Max dump message. Stopping Message Server.");
                                                        }
                                                        else if (restartOnMaxDumpedCountForGivenSec > 0 && restartOnMaxDumpedCountInSec > 0)
                                                        {
                                                            // Sliding window: entries older than the window are
                                                            // removed, then the rest are counted. With a 60 s
                                                            // window and a limit of 5, dumps at 0, 10, 20, 30
                                                            // and 40 s stop the server at 40 s; by 70 s the 0 s
                                                            // entry is removed first. Elapsed time is truncated
                                                            // to whole seconds, so an entry 60.9 s old still
                                                            // counts.
                                                            DateTime currDateTime = DateTime.Now;
                                                            List<DateTime> toRemoveFromDumpedMessageEventTime = new List<DateTime>();
                                                            foreach (DateTime messageEventTime in dumpedMessageEventTime)
                                                            {
                                                                TimeSpan messageTimeElapsedSpan = currDateTime - messageEventTime;
                                                                int messageTimeElapsed = (int)messageTimeElapsedSpan.TotalSeconds;
                                                                if (messageTimeElapsed > restartOnMaxDumpedCountInSec)
                                                                {
                                                                    // keep track of which elements to remove
                                                                    // no in-loop modification of iterator object needed
                                                                    toRemoveFromDumpedMessageEventTime.Add(messageEventTime);
                                                                }
                                                            }

                                                            foreach (DateTime messageEventTimeRemove in toRemoveFromDumpedMessageEventTime)
                                                            {
                                                                dumpedMessageEventTime.Remove(messageEventTimeRemove);
                                                            }

                                                            if (dumpedMessageEventTime.Count >= restartOnMaxDumpedCountForGivenSec)
                                                            {
                                                                // Stop Msg Server //
                                                                stopMessageServer("Max dump message for " + restartOnMaxDumpedCountInSec + " s. Stopping Message Server.");
                                                            }
                                                        }
                                                    }
                                                    #endregion

                                                    // Returning here still runs finally.
                                                    bFutureDumped = true;
                                                    return;
                                                }

                                            }
                                        }

                                    }

                                    //server time is used, check if message time is after maximum allowed for historic time.
                                    if (ConfigurationManager.AppSettings["historytimestamp_useservertime"].ToString() == "1")
                                    {
                                        //use server time
                                        int allowedDays = int.Parse(ConfigurationManager.AppSettings["userservertime_historytimedays_allowance"].ToString());
                                        // With historytimestamp_useservertime '1', times older
                                        // than the allowance are replaced by the received time.
                                        // With 30 days allowed, a report dated 45 days ago is
                                        // stored with the received time.
                                        DateTime allowedTime = DateTime.Now.AddDays(-1 * allowedDays);
                                        if (lr.DateTime_Actual < allowedTime)
                                        {
                                            lr.DateTime_Actual = lr.DateTime_Received;

                                            if (objMainLogging != null)
                                            {
                                                if (strMessageText != null)
                                                {
                                                    objMainLogging.Error("Message is dated in the past: " + strMessageText);
                                                }
                                            }

                                        }
                                    }

                                    if (bUseCustomInfoAsName == true)
                                    {
                                        // With bUseCustomInfoAsName set, the parsed Name field
                                        // becomes the device's CustomInfo unless it is empty or
                                        // equals a fixed default name, compared
                                        // case-insensitively.
                                        if (rp.GetFieldValue("Name").Length > 0 && rp.GetFieldValue("Name").ToUpper() != "PELVOTRA")
                                        {
                                            sender_dev.CustomInfo = rp.GetFieldValue("Name");
                                        }
                                    }

                                    // The submitted insert gives lr its ID, which the zone
                                    // transaction, ProcessCurrentActivity and the third-party
                                    // query read afterwards.
                                    DBcore.LocationReports.InsertOnSubmit(lr);
                                    DBcore.SubmitChanges();

                                    // Zone Report
                                    if (lr.Type == 16)
                                    {
                                        //report is a zone report
                                        if (rp.GetFieldValue("UserLocation").Length > 0)
                                        {
                                            try
                                            {
                                                // Type 16 is a zone report. When the parser found a
                                                // UserLocation, ProcessZoneReport resolves it to a
                                                // zone ID and a transaction is written with the
                                                // parser's AdditionalParam as ZoneType. This step
                                                // goes through the class-level DBcore, not the local
                                                // context, and a failure is only emailed.
                                                RL_Zone_LocationReport_Transaction trans = new RL_Zone_LocationReport_Transaction();
                                                trans.DevID = sender_dev.ID;
                                                trans.ZoneID = ProcessZoneReport(rp.GetFieldValue("UserLocation"));
                                                trans.TransactionDateTime = lr.DateTime_Actual;
                                                trans.ZoneType = rp.AdditionalParam;
                                                trans.ReportID = lr.ID;

                                                this.DBcore.RL_Zone_LocationReport_Transactions.InsertOnSubmit(trans);
                                                this.DBcore.SubmitChanges();
                                            }
                                            catch (Exception ex)
                                            {
                                                NotifyEmail(ENotificationEvent.Error, ex.Message + "\n" + ex.StackTrace, "Msg Server Alert - Zone");
                                            }
                                        }
                                    }


                                    int insertedLocationReportID = lr.ID;
                                    // ProcessCurrentActivity runs only for a report that received
                                    // a positive ID from the insert.
                                    if (insertedLocationReportID > 0)
                                    {
                                        ProcessCurrentActivity(lr, nwa.SMSMessage);
                                    }

                                    // Zone checks run for every report type other than Info and
                                    // NearestLocation, once per zone assigned to the device.
                                    if ((lr.Type != (int)EReportType.Info) && (lr.Type != (int)EReportType.NearestLocation))
                                    {

                                        IQueryable<RL_Zone_Device> zoneAssignments = DBcore.RL_Zone_Devices.Where(rlzdev => rlzdev.DeviceID == sender_dev.ID);

                                        if ((zoneAssignments != null) && (zoneAssignments.ToArray().Length > 0))
                                        {
                                            foreach (RL_Zone_Device entry in zoneAssignments.ToArray())
                                            {
                                                // A zone is a polygon when it has two or more points
                                                // (X latitude, Y longitude) or a circle of
                                                // ZoneRadius around its single point; a zone with no
                                                // points is skipped.
                                                IQueryable<ZonePoint> zonePoints = DBcore.ZonePoints.Where(zpt => zpt.ZoneID == entry.ZoneID);

                                                Zone thisZone = DBcore.Zones.Where(zn => zn.ID == entry.ZoneID).FirstOrDefault();

                                                IQueryable<RL_Zone_LocationReport_Transaction> zoneTransactions = DBcore.RL_Zone_LocationReport_Transactions.Where(ztrans => ztrans.DevID == sender_dev.ID && ztrans.ZoneID == entry.ZoneID);
                                                RL_Zone_LocationReport_Transaction lastTransaction = zoneTransactions.OrderByDescending(z => z.TransactionDateTime).FirstOrDefault();


                                                List<PointF> polygonPointsList = new List<PointF>();

                                                if (zonePoints.Count() > 0)
                                                {
                                                    Polygon polyGon = null;
                                                    bool wasInside = false;

                                                    //this is a polygon
                                                    if (zonePoints.Count() > 1)
                                                    {
                                                        foreach (ZonePoint polyPoint in zonePoints)
                                                        {
                                                            // X = latitude, Y = longitude
                                                            polygonPointsList.Add(new PointF(float.Parse(polyPoint.Latitude.Value.ToString()), float.Parse(polyPoint.Longitude.Value.ToString())));
                                                        }

                                                        polyGon = new Polygon(polygonPointsList.ToArray());
                                                    }

                                                    //get last state
                                                    int lastWasInside = 0;

                                                    // The previous state is the ZoneType of the newest
                                                    // transaction for this device and zone; with none it
                                                    // stays 0.
                                                    if (lastTransaction != null)
                                                    {
                                                        lastWasInside = lastTransaction.ZoneType.Value;
                                                    }
                                                    //this is a zone
                                                    if (polyGon != null)
                                                    {
                                                        // Both containment tests use the first main report's
                                                        // coordinates, parsed from their text form.
                                                        wasInside = polyGon.PointInPolygon(float.Parse(lr.MainReports[0].Latitude.ToString()), float.Parse(lr.MainReports[0].Longitude.ToString()));
                                                    }
                                                    else
                                                    {
                                                        ZonePoint zoneLocationCenter = zonePoints.First();

                                                        wasInside = Polygon.IsInsideCircle(double.Parse(thisZone.ZoneRadius.ToString()), double.Parse(lr.MainReports[0].Latitude.ToString()), double.Parse(lr.MainReports[0].Longitude.ToString()), double.Parse(zoneLocationCenter.Latitude.ToString()), double.Parse(zoneLocationCenter.Longitude.ToString()));
                                                    }

                                                    // A transaction is written only on a change the
                                                    // assignment asks for. Entering needs assignment In
                                                    // or Both and a previous state of Out; leaving needs
                                                    // Out or Both and a previous state of In. A zone
                                                    // with no history always records its first state.
                                                    // For example, previous Out, now inside, with
                                                    // assignment Out writes nothing.
                                                    if ((wasInside && lastWasInside == (int)EZoneTypeReport.Out && ((entry.AssignType.Value == (int)EZoneTypeReport.Both) || (entry.AssignType.Value == (int)EZoneTypeReport.In)))
                                                        || (!wasInside && lastWasInside == (int)EZoneTypeReport.In && ((entry.AssignType.Value == (int)EZoneTypeReport.Both) || (entry.AssignType.Value == (int)EZoneTypeReport.Out)))
                                                        || lastWasInside == 0)
                                                    {

                                                        RL_Zone_LocationReport_Transaction Ztrans = new RL_Zone_LocationReport_Transaction();
                                                        Ztrans.ZoneID = entry.ZoneID;
                                                        Ztrans.DevID = sender_dev.ID;
                                                        Ztrans.ZoneType = wasInside ? (int)EZoneTypeReport.In : (int)EZoneTypeReport.Out;
                                                        // Transaction time is the server's local time, not
                                                        // the report time.
                                                        Ztrans.TransactionDateTime = DateTime.Now;

                                                        DBcore.RL_Zone_LocationReport_Transactions.InsertOnSubmit(Ztrans);
                                                        DBcore.SubmitChanges();


                                                        // A second report is built by rewriting the text.
                                                        // Everything up to and including the first ':' is
                                                        // kept, then the Zone and Type_1 words from the
                                                        // language file are added, followed by the text
                                                        // starting two characters after that ':'. 'AB:
                                                        // 12,34' becomes 'AB: <Zone> <Type_1>, 12,34'.
                                                        string zoneSignifier = languageFile.Entries[(int)ELanguageValue.Zone].ToString();
                                                        string type1 = languageFile.Entries[(int)ELanguageValue.Type_1].ToString();
                                                        string info = strMessageText.Substring(0, strMessageText.IndexOf(':') + 1);

                                                        string remainder = strMessageText.Substring(strMessageText.IndexOf(':') + 2);

                                                        string zoneCompleteMessageTextCustom = info + " " + zoneSignifier + " " + type1 + ", " + remainder;

                                                        lrParent = rp.Parse(zoneCompleteMessageTextCustom, sender_dev.ID);

                                                        if (lrParent != null)
                                                        {
                                                            // The derived report shares the SMS ID and gets its
                                                            // own UTC received time. Only the missing-time and
                                                            // January rules apply to it, not the future or
                                                            // history allowances.
                                                            lrParent.DateTime_Received = DateTime.UtcNow;
                                                            lrParent.SMSId = lr.SMSId;

                                                            if (lrParent.DateTime_Actual == null)
                                                            {
                                                                lrParent.DateTime_Actual = lrParent.DateTime_Received;
                                                            }
                                                            // Fix if device changes hardware clock info to system default (Jan 1 2000 for Wavecom for example)
                                                            else if (lrParent.DateTime_Actual.Value.Month == 1)
                                                            {
                                                                if (DateTime.Now.Month != 1)
                                                                {
                                                                    lrParent.DateTime_Actual = lrParent.DateTime_Received;
                                                                }
                                                            }

                                                            // Zone transitions raise an alert when code '16' is
                                                            // in the device's alert list; the email carries the
                                                            // original message text.
                                                            if (alertTypes != null && alertTypes.Contains("16"))
                                                            {
                                                                lrParent.AlertFlag = true;
                                                                if (sendTo.Length > 0 && smtpGlobal != null)
                                                                {
                                                                    string[] setup = smtpGlobal.CurrentValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                                                    SendEmailAlert("Alert: " + sender_dev.Name, strMessageText, sendTo, setup);
                                                                }
                                                            }

                                                            if (assetInfo != null)
                                                            {
                                                                lrParent.AssetId = assetInfo.ID;
                                                            }

                                                            // Saved in two steps: the insert gives lrParent its
                                                            // ID, and a second submit writes that ID into the
                                                            // zone transaction.
                                                            DBcore.LocationReports.InsertOnSubmit(lrParent);
                                                            DBcore.SubmitChanges();

                                                            Ztrans.ReportID = lrParent.ID;
                                                            DBcore.SubmitChanges();

                                                            int insertedParentLocationReportID = lrParent.ID;
                                                            if (insertedParentLocationReportID > 0)
                                                            {
                                                                // The derived report has no SMS of its own, so none
                                                                // is passed.
                                                                ProcessCurrentActivity(lrParent, null);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    //Process the Temperature Legacy - in this case the TemperatureSensor_ Type does not exist. Using main location report.
                                    try {
                                        // Temperature errors are only logged and never fail the
                                        // message. ProcessOdoAnalogSetup below is not wrapped, so
                                        // an exception there reaches the catch handlers after the
                                        // report has already been saved.
                                        ProcessTemperatureSensorLegacy(strMessageText, lr, sender_dev, rp, DBcore);
                                    }
                                    catch (Exception ex) 
                                    {
                                        objMainLogging.Info("Failed to parse temperature sensor legacy report: " + ex.Message);
                                    }


                                    //Process the OdoAnalog Sensor parsing?
                                    ProcessOdoAnalogSetup(strMessageText, lr, sender_dev, rp, DBcore);

                                    //Process Scheduled Driving Distance
                                    if (bIsScheduledDrivingEnabled == true && lr != null)
                                    {
                                        // Runs only when scheduled driving is enabled and the
                                        // report type is in the moving or stopped type lists.
                                        if (_listMovingReportTypes.Contains(lr.Type) || _listStoppedReportTypes.Contains(lr.Type))
                                        {
                                            ProcessScheduledDriving(lr, sender_dev);
                                        }
                                    }

                                    if (tmServConfig.ThirdPartyCommSettings.IsEnabled)
                                    {
                                        try
                                        {
                                            //User is using the data again to Post to other system.
                                            DataTable dtResultSet = new DataTable();

                                            // The postdata setting is a SQL query template whose
                                            // {0} receives the new report ID. It runs on its own
                                            // connection, built like TryConnectToDb's but with the
                                            // default timeout and without MARS.
                                            string strQuery = string.Format(ConfigurationManager.AppSettings["postdata"].ToString(), lr.ID.ToString());

                                            SqlConnectionStringBuilder conBuilder = new SqlConnectionStringBuilder();
                                            conBuilder.DataSource = tmServConfig.DBConnectionSettings.Server;
                                            conBuilder.InitialCatalog = tmServConfig.DBConnectionSettings.DatabaseName;

                                            if (tmServConfig.DBConnectionSettings.UseIntegratedSecurity)
                                            {
                                                conBuilder.IntegratedSecurity = tmServConfig.DBConnectionSettings.UseIntegratedSecurity;
                                            }
                                            else
                                            {
                                                conBuilder.UserID = tmServConfig.DBConnectionSettings.Username;
                                                conBuilder.Password = Utility.DecryptRij(tmServConfig.DBConnectionSettings.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);
                                            }



                                            using (SqlConnection sconSql = new SqlConnection(conBuilder.ConnectionString))
                                            {
                                            sconSql.Open();
                                            SqlCommand com = new SqlCommand(strQuery, sconSql);
                                            SqlDataAdapter sda = new SqlDataAdapter(com);
                                            sda.Fill(dtResultSet);

                                            sconSql.Close();
                                            }

                                            StringBuilder sbRow = new StringBuilder();

                                            // The result is flattened into comma-separated text,
                                            // with DateTime columns formatted by
                                            // postdatadateformat. One row holding 'A', 5 and a
                                            // date gives 'A,5,<formatted date>'. An empty result
                                            // leaves the payload empty, and the empty payload is
                                            // still sent.
                                            if (dtResultSet.Rows.Count > 0)
                                            {
                                                //itterate rows and columns

                                                int cCount = dtResultSet.Columns.Count;
                                                int currCount = 0;

                                                foreach (DataRow dr in dtResultSet.Rows)
                                                {
                                                    foreach (DataColumn col in dtResultSet.Columns)
                                                    {

                                                        currCount++;
                                                        if (col.DataType == typeof(DateTime))
                                                        {
                                                            sbRow.Append(DateTime.Parse(dr[col].ToString()).ToString(ConfigurationManager.AppSettings["postdatadateformat"].ToString()));
                                                        }
                                                        else
                                                        {
                                                            sbRow.Append(dr[col].ToString());
                                                        }
                                                        if (currCount != cCount)
                                                        {
                                                            sbRow.Append(",");
                                                        }

                                                    }
                                                }


                                            }

                                            TMThirdPartyCommunicationSettings thirdpartycomm = tmServConfig.ThirdPartyCommSettings;
                                            foreach (string hostStringTemp in thirdpartycomm.PostDataTo)
                                            {
                                                // Each PostDataTo entry is 'host:port': 'relay:5000'
                                                // gives host 'relay' and port 5000. Protocol 'UDP'
                                                // in any case selects UDP, anything else TCP. The
                                                // payload is ASCII-encoded, so non-ASCII characters
                                                // become '?'.
                                                string[] address = hostStringTemp.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                                                TMIntraDataPost HostRTSP = new TMIntraDataPost();

                                                if (tmServConfig.ThirdPartyCommSettings.Protocol.ToUpper() == "UDP")
                                                {
                                                    HostRTSP.SendData(Encoding.ASCII.GetBytes(sbRow.ToString()), address[0], int.Parse(address[1]), System.Net.Sockets.ProtocolType.Udp);
                                                }
                                                else
                                                {
                                                    HostRTSP.SendData(Encoding.ASCII.GetBytes(sbRow.ToString()), address[0], int.Parse(address[1]), System.Net.Sockets.ProtocolType.Tcp);
                                                }

                                            }



                                        }
                                        catch (Exception ex)
                                        {
                                            // A posting failure is logged and emailed but leaves
                                            // the message counted as processed.
                                            objMainLogging.Error("Unable to post data."+ ex.Message);
                                            NotifyEmail(ENotificationEvent.Error, ex.Message + "\n" + ex.StackTrace, "Msg Server Alert - Unable to Post Data");
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached when the receiving modem has no row; the catch below
                                    // emails and rethrows it.
                                    throw new Exception("Cannot insert new SMS in the table. Modem not found in DB.");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Inner failures are emailed here and again by the outer catch,
                                // which also logs them and marks the message dumped.
                                NotifyEmail(ENotificationEvent.Error, ex.Message + "\n" + ex.StackTrace, "Msg Server Alert - Inner Exception");
                                throw ex;
                            }
                        }

                        // Processed log lines tag new notifications with 'nw' and other messages
                        // with 'rd' after the port.
                        if (nwa.IsNewNotification)
                            objMainLogging.Info(FormatCustomMessage(4004, nwa.SMSMessage.Modem.Port + ":nw [" + nwa.SMSMessage.TimeStamp.ToString() + "]" + m_rmMainResxManager.GetString("MessageProcessed") + "(" + nwa.SMSMessage.Sender + ") - " + nwa.SMSMessage.MessageText));
                        else
                            objMainLogging.Info(FormatCustomMessage(4004, nwa.SMSMessage.Modem.Port + ":rd [" + nwa.SMSMessage.TimeStamp.ToString() + "]" + m_rmMainResxManager.GetString("MessageProcessed") + "(" + nwa.SMSMessage.Sender + ") - " + nwa.SMSMessage.MessageText));

                        CreateSysLog((int)ETMGatewayEventType.EventSMSMessageProcessed, nwa.SMSMessage.Sender, string.Empty);
                    }
                }
                else
                {
                    objMainLogging.Error("Connection to database unstable.");
                }
            }
            catch (Exception ex)
            {
                // Logs in English, emails, clears success and rethrows; finally runs before the
                // exception leaves and records the dump.
                SwitchCultureInfo(true);
                LogAndNotify(ENotificationEvent.Error, FormatMessage(666, "FatalErrorOccured"), m_rmMainResxManager.GetString("Error"));
                objMainLogging.Error("Unable to process message. " + ex.Message + " - " + ex.StackTrace);
                NLog.Common.InternalLogger.Error("Unable to process message. " + ex.Message + " - " + ex.StackTrace);
                SwitchCultureInfo(false);
                bProcessSuccessful = false;

                NotifyEmail(ENotificationEvent.Error, ex.Message + "\n" + ex.StackTrace, "Msg Server Alert - Unable to Process");
                throw ex;
            }
            finally
            {
                // Every unsuccessful outcome ends here: unknown device, missing language file, no
                // report, a discarded report or an exception. The message goes to the SMS log as
                // IMEI|sender|text and counts toward both stop rules.
                if (!bProcessSuccessful)
                {
                    objSMSLogging.Trace(string.Format("{0}|{1}|{2}", nwa.SMSMessage.Modem.IMEI, nwa.SMSMessage.Sender, nwa.SMSMessage.MessageText));

                    if (nwa.IsNewNotification)
                        objMainLogging.Info(FormatCustomMessage(4005, nwa.SMSMessage.Modem.Port + ":nw [" + nwa.SMSMessage.TimeStamp.ToString() + "]" + m_rmMainResxManager.GetString("MessageDumped") + "(" + nwa.SMSMessage.Sender + ") - " + nwa.SMSMessage.MessageText));
                    else
                        objMainLogging.Info(FormatCustomMessage(4005, nwa.SMSMessage.Modem.Port + ":rd [" + nwa.SMSMessage.TimeStamp.ToString() + "]" + m_rmMainResxManager.GetString("MessageDumped") + "(" + nwa.SMSMessage.Sender + ") - " + nwa.SMSMessage.MessageText));

                    CreateSysLog((int)ETMGatewayEventType.EventSMSMessageDumped, nwa.SMSMessage.Sender, string.Empty);

                    dumpMessageCounter = dumpMessageCounter + 1;
                    objMainLogging.Info("Dumped Message Count: " + dumpMessageCounter);
                    dumpedMessageEventTime.Add(DateTime.Now);

                    // Same stop rules as for future-dated dumps; reaching the consecutive limit
                    // resets the counter before stopping.
                    if (dumpMessageCounter >= restartOnContinuousDumpedCount && restartOnContinuousDumpedCount > 0)
                    {
                        dumpMessageCounter = 0;
                        // Stop Msg Server //
                        stopMessageServer("Max dump message. Stopping Message Server.");
                    }
                    else if (restartOnMaxDumpedCountForGivenSec > 0 && restartOnMaxDumpedCountInSec > 0)
                    {
                        // Window pruning and counting work as in the future-dump branch.
                        DateTime currDateTime = DateTime.Now;
                        List<DateTime> toRemoveFromDumpedMessageEventTime = new List<DateTime>();
                        foreach (DateTime messageEventTime in dumpedMessageEventTime)
                        {
                            TimeSpan messageTimeElapsedSpan = currDateTime - messageEventTime;
                            int messageTimeElapsed = (int)messageTimeElapsedSpan.TotalSeconds;
                            if (messageTimeElapsed > restartOnMaxDumpedCountInSec)
                            {
                                // keep track of which elements to remove
                                // no in-loop modification of iterator object needed
                                toRemoveFromDumpedMessageEventTime.Add(messageEventTime);
                            }
                        }

                        foreach (DateTime messageEventTimeRemove in toRemoveFromDumpedMessageEventTime)
                        {
                            dumpedMessageEventTime.Remove(messageEventTimeRemove);
                        }

                        if (dumpedMessageEventTime.Count >= restartOnMaxDumpedCountForGivenSec)
                        {
                            // Stop Msg Server //
                            stopMessageServer("Max dump message for " + restartOnMaxDumpedCountInSec + " s. Stopping Message Server.");
                        }
                    }
                }
                else if (!bFutureDumped)
                {
                    // A normally processed message, other than a future-dated dump, ends the run
                    // of consecutive dumps.
                    dumpMessageCounter = 0;
                }
            }
        }

        #endregion
    }
}
