/*
 * Keeps a device's latest location, latest received report and latest status report in step across
 * three places: the DeviceLatestReport table, the keyed reportCache and the in-memory lists.
 * GetCurrentLocationReport rebuilds reportCache and smsReportCurrent from the database, and
 * ProcessCurrentActivity then moves each pointer forward as newer reports arrive.
 * IsExistingOnLatestReportCache compares an incoming SMS with those lists to spot a repeat of the
 * latest report. ProcessScheduledDriving writes a synthetic alarm report when a device moves or
 * stops outside its scheduled driving times. It passes that report to IsAnAlert, which matches
 * report types against the device's alert list and e-mails through SendEmailAlert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Diagnostics;
using System.Net.Mail;
using System.Net;
using NLog;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using System.Data.SqlClient;

namespace Pelvotra.M1.Gateway.Service
{
    public partial class TMGateway : System.ServiceProcess.ServiceBase
    {
        #region Communication Gateway procedures

        /// <summary>
        /// Inserts into Device Latest Report
        /// </summary>
        /// <param name="lrToInsert"></param>
        /// <param name="sms"></param>
        private void ProcessCurrentActivity(LocationReport lrToInsert, InboundSMS sms)
        {
            // The outer try logs any exception that is not caught below, so the caller never sees
            // a failure from this method.
            try
            {
                if (lrToInsert == null)
                {
                    objMainLogging.Error("Cannot update Device latest report.LR to insert is null");
                    return;
                }
                // Both lists must already be loaded. If either is null, nothing is written,
                // neither to the table nor to the caches.
                if (locReportCurrentLocation == null || locReportCurrentReport == null)
                {
                    objMainLogging.Error("Cannot update Device latest report.List is empty.");
                    return;
                }


                LocationReport lrCurrentLoc = null;
                LocationReport lrCurrentRep = null;
                LocationReport lrCurrentStatus = null;
                // Any failure while reading the cache is logged as a warning and the whole report
                // is skipped. It is not retried.
                try
                {
                  lrCurrentLoc = reportCache.GetReport(lrToInsert.Device_ID, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);
                  lrCurrentRep = reportCache.GetReport(lrToInsert.Device_ID, ReportCache.CURRENT_REP_KEY_SUFFIX);
                  lrCurrentStatus = reportCache.GetReport(lrToInsert.Device_ID, ReportCache.CURRENT_STAT_KEY_SUFFIX);

                }catch(Exception)
                {
                    objMainLogging.Warn("Refreshing device latest reports...");
                    return;
                }

                // insQ points both the location and the received columns at the new report.
                // insQStatus also sets the status column. Each UPDATE moves one column only.
                string insQ = "INSERT INTO DeviceLatestReport  ([Device_ID],[LastLocationReportID],[LastReportReceivedID]) VALUES(@deviceId,@reportId,@reportId)";
                string insQStatus = "INSERT INTO DeviceLatestReport  ([Device_ID],[LastLocationReportID],[LastReportReceivedID],[LastStatusReportID]) VALUES(@deviceId,@reportId,@reportId,@reportId)";
                string updateQ = "UPDATE DeviceLatestReport SET LastLocationReportID = @reportId WHERE Device_ID = @deviceId";
                string updateRQ = "UPDATE DeviceLatestReport SET LastReportReceivedID = @reportId WHERE Device_ID = @deviceId";
                string updateSQ = "UPDATE DeviceLatestReport SET LastStatusReportID = @reportId where Device_ID = @deviceId";

                // One connection is opened and closed around each command in turn, so each step's
                // failure is logged on its own and the steps after it still run.
                SqlConnection connTemp = new SqlConnection(sTempConnString);

                // The cached current location comes from rows joined to DeviceLatestReport, or
                // from an insert made below. A hit therefore leads to UPDATEs only, and a miss
                // leads to a first INSERT for the device.
                if (lrCurrentLoc != null)
                {
                    // Both reports need an actual time, and the new one must not be earlier. For
                    // example, with a cached 10:00 report, an incoming 09:59 report leaves the
                    // location as it is, but it is still checked for status and received below.
                    if (lrToInsert.DateTime_Actual != null && lrCurrentLoc.DateTime_Actual != null && (lrToInsert.DateTime_Actual >= lrCurrentLoc.DateTime_Actual || lrCurrentLoc.DateTime_Actual == null))
                    {
                        // Only report types whose number is at or above EReportType.Trip can
                        // become the latest location.
                        if (lrToInsert.Type >= (int)EReportType.Trip)
                        {
                            try
                            {
                              reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);

                                SqlCommand sqlCommandUpdateLoc = new SqlCommand(updateQ, connTemp);
                                sqlCommandUpdateLoc.Parameters.AddWithValue("@reportId", lrToInsert.ID);
                                sqlCommandUpdateLoc.Parameters.AddWithValue("@deviceId", lrToInsert.Device_ID);

                                if(connTemp.State != System.Data.ConnectionState.Open )
                                {
                                    connTemp.Open();
                                }

                                sqlCommandUpdateLoc.ExecuteNonQuery();                            
                            }
                            catch (Exception eUpd)
                            {
                                objMainLogging.Error("Cannot update Device latest location." + eUpd.Message);
                            }
                            finally
                            {
                                if (connTemp.State != System.Data.ConnectionState.Closed)
                                {
                                    connTemp.Close();
                                }
                            }

                            // The list entry is swapped after the try, so the swap happens whether
                            // or not the UPDATE succeeded.
                            locReportCurrentLocation.Remove(lrCurrentLoc);
                            locReportCurrentLocation.Add(lrToInsert);
                        }
                    }

                    // With a cached status, the new report must be no older, must be an Info
                    // report or carry a battery voltage, and must either have "Status: " in its
                    // first info detail or carry a battery voltage. Without a cached status, only
                    // the last of these conditions applies.
                    bool bInclude = false;
                    if (lrCurrentStatus != null)
                    {
                        if (lrToInsert.DateTime_Actual != null && lrCurrentStatus.DateTime_Actual != null && lrToInsert.DateTime_Actual >= lrCurrentStatus.DateTime_Actual &&
                            (lrToInsert.Type == (int)EReportType.Info || (lrToInsert.M2M_ReportCompacts.Count > 0 && lrToInsert.M2M_ReportCompacts[0].Battery_Voltage != null))
                            && ((lrToInsert.InfoReports != null && lrToInsert.InfoReports.Count > 0 && lrToInsert.InfoReports[0].Info_Details.Contains("Status: ")) || (lrToInsert.M2M_ReportCompacts != null && lrToInsert.M2M_ReportCompacts.Count > 0 && lrToInsert.M2M_ReportCompacts[0].Battery_Voltage != null)))
                        {
                            bInclude = true;
                        }
                    }
                    else if ((lrToInsert.InfoReports != null && lrToInsert.InfoReports.Count > 0 && lrToInsert.InfoReports[0].Info_Details.Contains("Status: ")) ||
                        (lrToInsert.M2M_ReportCompacts != null && lrToInsert.M2M_ReportCompacts.Count > 0 && lrToInsert.M2M_ReportCompacts[0].Battery_Voltage != null))
                    {
                        bInclude = true;
                    }

                    if (bInclude)
                    {
                        try
                        {
                            reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_STAT_KEY_SUFFIX);

                            SqlCommand sqlCommandUpdateLoc = new SqlCommand(updateSQ, connTemp);
                            sqlCommandUpdateLoc.Parameters.AddWithValue("@reportId", lrToInsert.ID);
                            sqlCommandUpdateLoc.Parameters.AddWithValue("@deviceId", lrToInsert.Device_ID);

                            if (connTemp.State != System.Data.ConnectionState.Open)
                            {
                                connTemp.Open();
                            }

                            sqlCommandUpdateLoc.ExecuteNonQuery();
                               

                        }
                        catch (Exception eUpd)
                        {
                            objMainLogging.Error("Cannot update Device latest location." + eUpd.Message);
                        }
                        finally
                        {
                            if (connTemp.State != System.Data.ConnectionState.Closed)
                            {
                                connTemp.Close();
                            }
                        }

                        // When no status was cached, lrCurrentStatus is null, so nothing is
                        // removed and the report is simply added.
                        locReportCurrentStatus.Remove(lrCurrentStatus);
                        locReportCurrentStatus.Add(lrToInsert);
                    }

                    // The received pointer is compared on DateTime_Received rather than on the
                    // actual time, so a late-arriving old report can still become the latest
                    // received.
                    if (lrCurrentRep != null)
                    {
                        if (lrToInsert.DateTime_Received != null && lrCurrentRep.DateTime_Received != null)
                        {
                            if (lrToInsert.DateTime_Received >= lrCurrentRep.DateTime_Received)
                            {
                                try
                                {
                                    
                                    reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_REP_KEY_SUFFIX);
                                    SqlCommand sqlCommandUpdateRep = new SqlCommand(updateRQ, connTemp);
                                    sqlCommandUpdateRep.Parameters.AddWithValue("@reportId", lrToInsert.ID);
                                    sqlCommandUpdateRep.Parameters.AddWithValue("@deviceId", lrToInsert.Device_ID);
                                    if(connTemp.State != System.Data.ConnectionState.Open)
                                    {
                                        connTemp.Open();   
                                    }
                                    sqlCommandUpdateRep.ExecuteNonQuery();
                                                                                                  
                                }
                                catch (Exception eUpd)
                                {
                                    objMainLogging.Error("Cannot update Device latest report." + eUpd.Message);
                                }
                                finally
                                {
                                    if (connTemp.State != System.Data.ConnectionState.Closed)
                                    {
                                        connTemp.Close();
                                    }
                                }

                                // The SMS that produced the previous received report is replaced
                                // by this one. This keeps smsReportCurrent matched with
                                // locReportCurrentReport for IsExistingOnLatestReportCache. If
                                // that SMS is not found, the list is left unchanged.
                                if (smsReportCurrent != null && sms != null)
                                {
                                    InboundSMS smsFind = smsReportCurrent.Where(smsR => smsR.Msg_ID == lrCurrentRep.SMSId).FirstOrDefault();
                                    if (smsFind != null)
                                    {
                                        smsReportCurrent.Remove(smsFind);
                                        smsReportCurrent.Add(sms);
                                    }
                                }

                                locReportCurrentReport.Remove(lrCurrentRep);
                                locReportCurrentReport.Add(lrToInsert);
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        SqlCommand sqlCommand;

                        // The first report for a device also fills the status column when it is an
                        // Info report whose first detail contains "status: " in any letter case.
                        if (lrToInsert.Type == (int)EReportType.Info && lrToInsert.InfoReports != null && lrToInsert.InfoReports.Count > 0 && lrToInsert.InfoReports[0].Info_Details.ToLower().Contains("status: "))
                        {
                            sqlCommand = new SqlCommand(insQStatus, connTemp);

                            if (lrToInsert != null)
                            {
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_REP_KEY_SUFFIX);
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_STAT_KEY_SUFFIX);
                            }
                        }
                        else
                        {
                            sqlCommand = new SqlCommand(insQ, connTemp);

                            if (lrToInsert != null)
                            {
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);
                                reportCache.CacheIfNewer(lrToInsert, ReportCache.CURRENT_REP_KEY_SUFFIX);
                            }
                        }

                        sqlCommand.Parameters.AddWithValue("@deviceId", lrToInsert.Device_ID);
                        sqlCommand.Parameters.AddWithValue("@reportId", lrToInsert.ID);

                        if (connTemp.State != System.Data.ConnectionState.Open)
                        {
                            connTemp.Open();
                        }

                        sqlCommand.ExecuteNonQuery();
                        // These adds come after ExecuteNonQuery, so a failed INSERT throws past
                        // them and leaves the lists unchanged. The status list is not filled on
                        // this path.
                        locReportCurrentReport.Add(lrToInsert);
                        locReportCurrentLocation.Add(lrToInsert);

                        if (sms != null)
                        {
                            smsReportCurrent.Add(sms);
                        }
                    }
                    catch (Exception eUpd)
                    {
                        objMainLogging.Error("Cannot insert Device latest report." + eUpd.Message);
                    }
                    finally
                    {
                        if (connTemp.State != System.Data.ConnectionState.Closed)
                        {
                            connTemp.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error processing current activity: " + ex.Message);                
            }

        }

        /// <summary>
        /// Returns true only when an SMS with the same text, ignoring case and surrounding spaces,
        /// is among the latest SMSs and the latest received report built from it has exactly this
        /// actual time. In every other case it returns false, including when the lists are not
        /// loaded or an error occurs.
        /// </summary>
        private bool IsExistingOnLatestReportCache(string sMessage, DateTime dtActualDateTime)
        {
            try
            {
                if (smsReportCurrent != null)
                {
                    // Only the first SMS with matching text is considered.
                    InboundSMS objFind = smsReportCurrent.Where(loc => loc.MessageText.Trim().ToLower() == sMessage.Trim().ToLower()).FirstOrDefault();

                    if (objFind != null)
                    {
                        LocationReport latest = locReportCurrentReport.Where(loc => loc.SMSId == objFind.Msg_ID).FirstOrDefault();
                        if (latest == null)
                        {
                            return false;
                        }
                        else
                        {
                            if (latest.DateTime_Actual == dtActualDateTime)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                objMainLogging.Error("Unable to check if report is existing on cache.");
                return false;
            }
        }

        private void GetCurrentLocationReport()
        {
            try
            {

                // A fresh cache replaces the old one before the queries run. If a query fails, the
                // old cache is gone and the new one holds whatever was filled before the failure.
                reportCache = new ReportCache();

                using (LINQ_SQL_CommunicationDataContext dbComLoc = new LINQ_SQL_CommunicationDataContext(sDBConnectionString))
                using (LINQ_SQL_CommunicationDataContext dbComSMS = new LINQ_SQL_CommunicationDataContext(sDBConnectionString))
                {

                // Each query joins on one column of DeviceLatestReport, giving per device the
                // report that the column points to. Each list is then cached under its own key
                // suffix.
                List<LocationReport> locationCurLoc = dbComLoc.ExecuteQuery<LocationReport>("SELECT a.* FROM LocationReport a INNER JOIN DeviceLatestReport b on a.[ID] = b.LastLocationReportID").ToList();
                List<LocationReport> locationCurRep = dbComLoc.ExecuteQuery<LocationReport>("SELECT a.* FROM LocationReport a INNER JOIN DeviceLatestReport b on a.[ID] = b.LastReportReceivedID").ToList();
                List<LocationReport> locationCurStatus = dbComLoc.ExecuteQuery<LocationReport>("SELECT a.* FROM LocationReport a INNER JOIN DeviceLatestReport b on a.[ID] = b.LastStatusReportID").ToList();

                reportCache.CacheLocationReportByDeviceId(locationCurLoc, ReportCache.CURRENT_LOCATION_KEY_SUFFIX);
                reportCache.CacheLocationReportByDeviceId(locationCurRep, ReportCache.CURRENT_REP_KEY_SUFFIX);
                reportCache.CacheLocationReportByDeviceId(locationCurStatus, ReportCache.CURRENT_STAT_KEY_SUFFIX);
                // The latest SMSs are those behind each device's latest received report, found
                // through the report's SMSId.
                smsReportCurrent = dbComSMS.ExecuteQuery<InboundSMS>("SELECT b.* FROM DeviceLatestReport c " + 
                                                                                "\tinner join LocationReport a on c.LastReportReceivedID = a.ID " +
                                                                                "\tinner join InboundSMS b on a.SMSId = b.Msg_ID;").ToList();
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error checking latest reports: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks up a zone by name, ignoring case, and inserts it when missing. The insert is read
        /// back by name to get its generated ID. Any exception returns 0, so 0 stands for failure.
        /// </summary>
        private int ProcessZoneReport(string sZoneName)
        {
            try
            {
                Zone FoundZoneByName = DBcore.Zones.Where(zn => zn.ZoneName.ToLower() == sZoneName.ToLower()).FirstOrDefault();
                if (FoundZoneByName == null)
                {
                    Zone NewZone = new Zone();
                    NewZone.ZoneName = sZoneName;
                    DBcore.Zones.InsertOnSubmit(NewZone);
                    DBcore.SubmitChanges();
                    Zone FoundZoneByNameAfterInsert = DBcore.Zones.Where(zn => zn.ZoneName.ToLower() == sZoneName.ToLower()).FirstOrDefault();
                    return FoundZoneByNameAfterInsert.ID;
                }
                else
                {
                    return FoundZoneByName.ID;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Works only for devices with scheduled driving enabled in ExtraSettings. At most one On
        /// alarm and one Off alarm are written per unscheduled window, each linked to the previous
        /// qualifying report.
        /// </summary>
        private void ProcessScheduledDriving(LocationReport LRReference, Device dev)
        {
            using (LINQ_SQL_CoreDataContext coreContext = new LINQ_SQL_CoreDataContext(sDBConnectionString))
            {
                if (dev.ExtraSettings == null || !dev.ExtraSettings.IsScheduledDrivingEnabled)
                {
                    return;
                }

                DateTime lrTime = (DateTime)LRReference.DateTime_Actual;
                // convert the current day to a "distance from Monday"
                // as ranges are defined as "distance from Monday"
                TimeSpan ts = lrTime.TimeOfDay;
                ts = ts.Add(new TimeSpan(TimeRange.DayOfWeekToInt(lrTime.DayOfWeek), 0, 0, 0));

                // {0}, {1} and {2} are filled by ExecuteQuery as SQL parameters. The query returns
                // the newest report of the listed types strictly between the window start and the
                // window end.
                string sqlQuery = "SELECT TOP(1) * FROM LocationReport WHERE Device_ID = {0} " + 
                    "AND Type IN (" + string.Join(", ", _listScheduledDrivingReportTypes) + ") " +
                    "AND DateTime_Actual > {1} and DateTime_Actual < {2} ORDER BY DateTime_Actual DESC";

                bool bAlarmShouldBeMoving = false;

                // find the timeranges that are not our "scheduled driving" times
                List<TimeRange> ranges = TimeRange.Invert(dev.ExtraSettings.TimeRanges.ToList());
                
                // see if we are in an "invertly scheduled" (and therein unscheduled) timeframe
                // first, get the current day + timeofday in "distance from Monday" form
                int v = TimeRange.DayOfWeekToInt(lrTime.DayOfWeek);
                // The report's time is expressed as days from the week start plus time of day. For
                // example, if DayOfWeekToInt gives 2 for a 14:30 report, ts2 is 2 days 14:30.
                TimeSpan ts2 = new TimeSpan(v, 0, 0, 0) + lrTime.TimeOfDay;

                // try finding an "inverted" timerange, if found, its not scheduled and so now
                //  is the time to do our check
                TimeRange tr = TimeRange.GetTimeRangeWithin(ts2, ranges);
                // A non-null tr means the report falls inside one of the inverted ranges, that is,
                // outside every scheduled driving time. Inside a scheduled time, nothing is done.
                if (tr != null)
                {
                    //scheduled driving is "off", look at a previous report to see if this is an erroneous
                    //"stop" message

                    /* set the end time to either yesterday or the day before based on distance from Monday
                     * (the tr start value will be midnight (since its actually the end of an earlier day), and then 
                     * the (day) distance from monday so we can differentiate two midnight trs (i.e. between sundays and mondays) */
                    DateTime lrEnd = TimeRange.GetPreviousDateTimeFromTimeSpan(lrTime, tr.Start);
                    DateTime endTime = TimeRange.GetEndDateTimeFromTimeSpan(lrTime, tr.End);

                    // The key names the window by the day, hour and minute of its start. For
                    // example, a window starting on the 5th at 18:00 gets "_5_18_0". The previous
                    // report for a window is therefore queried once, and later reports in the same
                    // window read it from the cache.
                    string cacheKey = ReportCache.CURRENT_SCHEDULED_DRIVING_ALARM_KEY_SUFFIX + "_" + lrEnd.Day.ToString() + "_" + lrEnd.Hour.ToString() + "_" + lrEnd.Minute.ToString();

                    LocationReport lrPrevious = null;

                    if (reportCache.HasKey(LRReference.Device_ID, cacheKey))
                    {
                        lrPrevious = reportCache.GetReport(LRReference.Device_ID, cacheKey);
                    }
                    else
                    {
                        lrPrevious = coreContext.ExecuteQuery<LocationReport>(sqlQuery, LRReference.Device_ID, lrEnd, endTime).ToList().FirstOrDefault();
                        reportCache.CacheIfNewer(lrPrevious, LRReference.Device_ID, cacheKey);

                    }

                    // now we have our previous report, we see if the current incoming report is a moving or a stopped report
                    if (_listMovingReportTypes.Contains(LRReference.Type))
                    {
                        // A moving report while the alarm is already On for this window adds
                        // nothing, so only one On alarm is written.
                        bAlarmShouldBeMoving = true;
                        if (lrPrevious != null && lrPrevious.Type == (int)EReportType.ScheduledDrivingAlarmOn)
                        {
                            return;
                        }
                    }
                    else if (_listStoppedReportTypes.Contains(LRReference.Type))
                    {
                        bAlarmShouldBeMoving = false;

                        // A stopped report leads to an Off alarm only when the last alarm in the
                        // window is On. Otherwise the method returns.
                        bool bHaventMoved = (lrPrevious != null && lrPrevious.Type == (int)EReportType.ScheduledDrivingAlarmOn);

                        if (!bHaventMoved)
                        {
                            return;
                        }
                        
                        if (lrPrevious != null && lrPrevious.Type == (int)EReportType.ScheduledDrivingAlarmOff)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // we have an unknown report type
                        return;
                    }

                    if (lrPrevious != null)
                    {
                        // An incoming report that is not later than the previous one is ignored,
                        // so reports arriving out of order cannot write an alarm.
                        if (lrPrevious.DateTime_Actual.Value >= LRReference.DateTime_Actual.Value)
                        {
                            return;
                        }
                    }

                        MainReport m = new MainReport();

                        LocationReport lrHaventMoved = new LocationReport();
                        lrHaventMoved.DateTime_Actual = LRReference.DateTime_Actual;
                        lrHaventMoved.Device_ID = LRReference.Device_ID;
                        lrHaventMoved.DateTime_Received = LRReference.DateTime_Received;
                        lrHaventMoved.IsGPRS = true;
                        // Moving outside the schedule gives an On alarm, and stopping after that
                        // gives an Off alarm. Each uses its matching header text.
                        lrHaventMoved.Type = bAlarmShouldBeMoving ? (int)EReportType.ScheduledDrivingAlarmOn : (int)EReportType.ScheduledDrivingAlarmOff;
                        lrHaventMoved.HeaderString = bAlarmShouldBeMoving ? _strScheduledDrivingAlertOn : _strScheduledDrivingAlertOff;

                        // we simply grab the location from the previous report
                        if (LRReference.Type == (int)EReportType.Trip)
                        {
                            // A trip report lends the end position of its first trip. Other
                            // reports lend their first main report. A report with neither gets no
                            // alarm.
                            TripReport tripReference = LRReference.TripReports[0];
                            m.Bearing = tripReference.End_Bearing;
                            m.Distance = tripReference.End_Distance;
                            m.Landmark = tripReference.End_Landmark;
                            m.Latitude = tripReference.End_Latitude;
                            m.Longitude = tripReference.End_Longitude;
                            lrHaventMoved.MainReports.Add(m);
                        }
                        else if (LRReference.MainReports.Count > 0)
                        {
                            m.Bearing = LRReference.MainReports[0].Bearing;
                            m.Distance = LRReference.MainReports[0].Distance;
                            m.Landmark = LRReference.MainReports[0].Landmark;
                            m.Latitude = LRReference.MainReports[0].Latitude;
                            m.Longitude = LRReference.MainReports[0].Longitude;
                            m.Direction = LRReference.MainReports[0].Direction;
                            m.Speed = LRReference.MainReports[0].Speed;
                            lrHaventMoved.MainReports.Add(m);
                        }
                        else
                        {
                            return;
                        }
                        
                        // IsAnAlert runs before the insert, so the AlertFlag it may set is saved
                        // with the new row.
                        IsAnAlert(coreContext, lrHaventMoved, (lrHaventMoved.HeaderString + "(" + dev.Name + ")"), lrHaventMoved.HeaderString + ", " + LRReference.FullSMS, dev);

                        // The alarm is saved and then cached under the window key, so the next
                        // report in this window finds it as lrPrevious.
                        coreContext.LocationReports.InsertOnSubmit(lrHaventMoved);
                        coreContext.SubmitChanges();
                        reportCache.CacheIfNewer(lrHaventMoved, cacheKey);
                }
            }
        }

        /// <summary>
        /// Sends an alert e-mail with the parts of the SMTP setting: "server;user;password;port;ssl",
        /// or "server;port;ssl" for a server without authentication.
        /// </summary>
        private void SendEmailAlert(string Subject, string Body, string sEmail, string[] smtpArr)
        {
            // Five or more parts mean "server;user;password;port;ssl". Fewer mean
            // "server;port;ssl" with an empty user and password. For example, "host;25;false"
            // sends on port 25 without SSL. The indexing and bool.Parse are outside any try here,
            // so a malformed setting throws to the caller.
            if (smtpArr.Length >= 5)
                SendEmailAlert(Subject, Body, sEmail, smtpArr[0], smtpArr[1], smtpArr[2], smtpArr[3], bool.Parse(smtpArr[4]));
            else
                SendEmailAlert(Subject, Body, sEmail, smtpArr[0], "", "", smtpArr[1], bool.Parse(smtpArr[2]));
        }

        /// <summary>
        /// Sends an alert e-mail to one or more ';'-separated recipients.
        /// </summary>
        private void SendEmailAlert(string Subject, string Body, string sEmail, string smtpAddress, string smtpUser, string smtpPassword, string smtpPort, bool bUseSSL)
        {
            // The try encloses the whole loop, so one failed send ends it and later recipients get
            // nothing. The failure is logged with the full recipient string.
            try
            {
                // Empty entries from doubled or trailing ';' are dropped. Each remaining recipient
                // gets its own message.
                string [] arrEmails = sEmail.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries  );

                foreach (string emailMul in arrEmails)
                {
                    // A server without authentication has no user; the recipient then stands as the sender.
                    using (MailMessage objMail = new MailMessage(smtpUser.Length > 0 ? smtpUser : emailMul, emailMul))
                    using (SmtpClient objSMTP = new SmtpClient(smtpAddress, int.Parse(smtpPort)))
                    {
                        objMail.Body = Body;
                        objMail.IsBodyHtml = true;
                        objMail.Subject = Subject;

                        // Credentials are set even when user and password are empty, as with the
                        // three-part setting.
                        objSMTP.Credentials = new NetworkCredential(smtpUser, smtpPassword);
                        objSMTP.EnableSsl = bUseSSL;
                        objSMTP.Send(objMail);
                    }
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Unable to send email to " + sEmail +". " + ex.Message);
            }
        }

        /// <summary>
        /// The device's Alerts field is '|'-separated: entries without '@' are report type numbers,
        /// and the first entry containing '@' is the e-mail target. The method returns true and
        /// sets lr.AlertFlag when the report's type is listed or the report is an Info report
        /// already flagged. It e-mails only when there is a target and a global SMTP setting.
        /// </summary>
        private bool IsAnAlert(LINQ_SQL_CoreDataContext DBcore_Local, LocationReport lr, string Subject, string sMessage, Device dev)
        {
            try
            {

                string[] arrAlerts = null;
                string sEmail = string.Empty;

                bool flagIsAlert = (lr != null && lr.Type == (int)EReportType.Info && lr.AlertFlag == true);
                if (dev.Alerts != null)
                {
                    string[] sAlerts = dev.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    arrAlerts = sAlerts.Where(o => !o.Contains("@")).ToArray();

                    if (dev.Alerts.Contains("@"))
                    {
                        string [] sAlertsSP = dev.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        sEmail = sAlertsSP.Where(o => o.Contains("@")).FirstOrDefault() ;                        
                    }
                }

                if ((dev.Alerts != null && dev.Alerts.Length > 0) || flagIsAlert)
                {
                    // Types are compared as text. For example, Alerts "3|7|…" matches a report
                    // whose Type is 7, but not one whose Type is 17.
                    bool isExisting = (arrAlerts != null) && (arrAlerts.Contains(lr.Type.ToString()));
                    if (isExisting || flagIsAlert)
                    {
                        lr.AlertFlag = true;
                        if (sEmail.Length > 0)
                        {
                            if (smtpGlobal != null)
                            {
                                string[] smtpArr = smtpGlobal.CurrentValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                                // Coordinates stay 0 when the report has neither kind of
                                // sub-report. When both exist, the main report is parsed last and
                                // its values are used.
                                float lat = 0;
                                float lng = 0;

                                if (lr.M2M_ReportCompacts.Count >= 1)
                                    lat = float.Parse(lr.M2M_ReportCompacts[0].Latitude.Value.ToString());

                                if (lr.MainReports.Count >= 1)
                                    lat = float.Parse(lr.MainReports[0].Latitude);

                                if (lr.M2M_ReportCompacts.Count >= 1)
                                    lng = float.Parse(lr.M2M_ReportCompacts[0].Longitude.Value.ToString());

                                if (lr.MainReports.Count >= 1)
                                    lng = float.Parse(lr.MainReports[0].Longitude);

                                string sBody = GenerateHTMLEmailAlert(sMessage, lat, lng);

                                SendEmailAlert(Subject, sBody, sEmail, smtpArr);
                            }
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and false is returned, even if AlertFlag was already set
                // above.
                objMainLogging.Error("Error checking if report is an alert: " + ex.Message + " " + ex.StackTrace);
            }
            return false;
        }
        #endregion


    }
}
