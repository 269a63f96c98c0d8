/*
 * Turns incoming location reports into alarm state changes and stores each change as a new alert
 * report. ProcessCustomAlarm reads the device's current custom alarm state, then switches it on
 * when every configured report-type group matches, or off when an "off" type arrives.
 * ProcessScheduledDrivingThreadSafe runs ProcessScheduledDriving one report at a time per device;
 * that method raises or clears an alarm when a report falls inside one of the inverted time
 * ranges. Both paths copy position data from the triggering report into a new LocationReport, pass
 * it to IsAnAlert (which sets AlertFlag and may send an e-mail), insert it through a short-lived
 * data context, and refresh reportCache so the next report sees the new state. CheckAndAdjustTime
 * separately rewrites a report's month and day from the cached real-time report or from
 * neighbouring sequence numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Timers;
using System.Configuration;
using System.Data;
using Pelvotra.M1.Network;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Business;
using NLog;
using Newtonsoft.Json;

namespace Pelvotra.M1.Gateway.GPRSServer
{
    internal partial class TMGprs : ServiceBase
    {
        /// <summary>
        /// Reads the current custom alarm state from the newest report of Type 2000 (on) or 2001
        /// (off), using the cache first and the database second. When the alarm is on, an incoming
        /// type named in custom_alarm_off_value turns it off. When it is off, every '|' group of
        /// custom_alarm_filter must have, as its newest report, a type listed in the matching group
        /// of custom_alarm_on_value. Exceptions are logged and swallowed.
        /// </summary>
        private void ProcessCustomAlarm(LocationReport LRReference, Device dev)
        {
            try
            {
                // Each call opens its own data context, which the using block disposes, so nothing
                // tracked here outlives the call.
                using (LINQ_SQL_CoreDataContext DBcore_Local = new LINQ_SQL_CoreDataContext(sDBConnectionString))
                {
                bool currentAlarmStatus = false;
                bool changeAlarmStatus = false;
                LocationReport lastCustomAlarm = null;
                // Only read after being overwritten from a found alarm report.
                DateTime lastCustomAlarmDate = DateTime.Now;

                string reportTypesConfigs = System.Configuration.ConfigurationManager.AppSettings["custom_alarm_filter"];
                string statusTypesOn = System.Configuration.ConfigurationManager.AppSettings["custom_alarm_on_value"];
                string statusTypesOff = System.Configuration.ConfigurationManager.AppSettings["custom_alarm_off_value"];
                // Group i of the filter is paired with group i of the on values, so
                // custom_alarm_on_value needs at least as many '|' groups as custom_alarm_filter.
                string[] strAllReportTypes = reportTypesConfigs.Split(new char[] { '|' });
                string[] strAlarmStatusOn = statusTypesOn.Split(new char[] { '|' });
                EReportType eLocationReport = (EReportType)LRReference.Type;

                // Case-insensitive substring test over the whole unsplit setting, so separators
                // are ignored and a type name contained in a longer configured name also passes.
                if (!reportTypesConfigs.ToLower().Contains(((EReportType)eLocationReport).ToString().ToLower()))
                {
                    if (bIsLogBytes)
                    {
                        objMainLogging.Info("Skipped custom alarm checking: " + ((EReportType)eLocationReport).ToString());
                    }

                    return;
                }

                try
                {
                    // Stores the incoming report under its per-type key before any lookup, so the
                    // group check below sees it as the newest report of its type.
                    reportCache.CacheIfNewer(LRReference, dev.ID, "_CURRENT_CUSTOMALARM_REF_" + ((EReportType)LRReference.Type).ToString());

                    // When the key exists, its cached value is used even if it is null; the
                    // database is queried only when the key is missing.
                    if (reportCache.HasKey(dev.ID, ReportCache.CURRENT_CUSTOM_ALARM_KEY_SUFFIX))
                    {
                        lastCustomAlarm = reportCache.GetReport(dev.ID, ReportCache.CURRENT_CUSTOM_ALARM_KEY_SUFFIX);
                    }

                    if (lastCustomAlarm == null && !reportCache.HasKey(dev.ID, ReportCache.CURRENT_CUSTOM_ALARM_KEY_SUFFIX))
                    {
                        // Fetches the newest report of Type 2000 or 2001 for this device; the
                        // result is cached so later calls skip the query.
                        string strExecQuery = "SELECT TOP 1 * FROM LocationReport where (Type = " + 2000 + " or Type=" + 2001 + ") and Device_ID = " + LRReference.Device_ID + " ORDER BY Datetime_Actual desc ";
                        lastCustomAlarm = DBcore_Local.ExecuteQuery<LocationReport>(strExecQuery).ToList().FirstOrDefault();

                        reportCache.CacheIfNewer(lastCustomAlarm, dev.ID, ReportCache.CURRENT_CUSTOM_ALARM_KEY_SUFFIX);
                    }

                    if (lastCustomAlarm != null)
                    {
                        if (lastCustomAlarm.Type == 2000)
                        {
                            // Current Custom Alarm is ON
                            currentAlarmStatus = true;
                        }
                        else
                        {
                            // Current Custom Alarm is OFF
                            currentAlarmStatus = false;
                        }

                        lastCustomAlarmDate = (DateTime)lastCustomAlarm.DateTime_Actual;

                        // Reports older than the current alarm state are ignored, so a late,
                        // out-of-order report cannot flip the state back.
                        if (LRReference.DateTime_Actual < lastCustomAlarmDate)
                        {
                            if (bIsLogBytes)
                            {
                                objMainLogging.Info("Skipped checking since datetime is older than current custom alarm status.");
                            }

                            return;
                        }
                    }
                    else
                    {
                        // No Custom Alarm whatsoever, assume it is OFF
                        currentAlarmStatus = false;
                    }
                }
                catch (Exception)
                {
                    // A failure while reading the state ends processing with no change.
                    objMainLogging.Error("Unable to retrieve last custom alarm status.");
                    return;
                }

                if (bIsLogBytes)
                {
                    objMainLogging.Info("Current custom alarm status:" + currentAlarmStatus.ToString());
                }

                // If current status is on, check if need to change to off
                if (currentAlarmStatus)
                {
                    // Uses the same case-insensitive substring test as the filter check, this time
                    // against the off setting.
                    if (statusTypesOff.ToLower().Contains(((EReportType)eLocationReport).ToString().ToLower()))
                    {
                        changeAlarmStatus = true;

                        if (bIsLogBytes)
                        {
                            objMainLogging.Info("Custom alarm change: OFF");
                        }
                    }
                }
                else
                {
                    // The alarm turns on only if every group matches. Example: with filter
                    // "A,B|C,D" and on values "A|C", the newest of A/B must be A and the newest of
                    // C/D must be C; then iFoundTypes is 2, which equals iLoopTimes.
                    int iLoopTimes = strAllReportTypes.Length;
                    int iFoundTypes = 0;

                    List<int[]> lsAllReportTypes = new List<int[]>(strAllReportTypes.Length);

                    for (int i = 0; i < strAllReportTypes.Length; i++)
                    {
                        // Empty entries are dropped, so a trailing comma is harmless. Enum.Parse
                        // throws on a name that is not an EReportType, and the outer catch logs
                        // it.
                        string[] strArrReportTypes = strAllReportTypes[i].Split(new char[] { ',' } , StringSplitOptions.RemoveEmptyEntries);
                        string[] keysArray = new string[strArrReportTypes.Length];
                        int[] iAllReportTypes = new int[strArrReportTypes.Length];

                        for (int y=0; y < strArrReportTypes.Length; y++)
                        {
                            EReportType lrType = (EReportType)System.Enum.Parse(typeof(EReportType), strArrReportTypes[y]);
                            iAllReportTypes[y] = (int)lrType;
                            // Prefixes dev.ID to the same suffix that CacheIfNewer receives with
                            // dev.ID as a separate argument.
                            keysArray[y] = dev.ID + "_CURRENT_CUSTOMALARM_REF_" + ((EReportType)lrType).ToString();
                        }

                        LocationReport lrReceived = null;
                        lrReceived = reportCache.GetLatestReportFromKeys(keysArray);

                        if (lrReceived == null)
                        {
                            // Database fallback that returns the newest report of any type in this
                            // group. A hit is cached under its own per-type key.
                            string strSelectSQL = "SELECT TOP(1) * FROM LocationReport WHERE Type IN (" + string.Join(", ", iAllReportTypes) + ") AND Device_ID = " + LRReference.Device_ID + " ORDER BY DateTime_Actual DESC";
                            lrReceived = DBcore_Local.ExecuteQuery<LocationReport>(strSelectSQL).ToList().FirstOrDefault();

                            if (lrReceived != null)
                            {
                                reportCache.CacheIfNewer(lrReceived, dev.ID, "_CURRENT_CUSTOMALARM_REF_" + ((EReportType)lrReceived.Type).ToString());
                            }
                        }

                        if (lrReceived == null)
                        {
                            // A group with no report at all stops the loop, which leaves
                            // iFoundTypes below iLoopTimes, so the alarm stays off.
                            break;
                        }

                        if (bIsLogBytes)
                        {
                            objMainLogging.Info("Custom alarm check: Query " + i.ToString() + " return: " + ((EReportType)lrReceived.Type).ToString());
                        }

                        // This is an exact, lowercased name comparison within the group, unlike
                        // the substring tests used for the filter and off settings.
                        string[] strArrAlarmStrStatus = strAlarmStatusOn[i].ToLower().Split(new char[] { ',' });

                        if (strArrAlarmStrStatus.Contains(((EReportType)lrReceived.Type).ToString().ToLower()))
                        {
                            iFoundTypes++;
                        }

                    }

                    // If all conditions matched, put on alarm status
                    if (iFoundTypes == iLoopTimes)
                    {
                        changeAlarmStatus = true;

                        if (bIsLogBytes)
                        {
                            objMainLogging.Info("Custom alarm change: ON");
                        }
                    }
                }

                // Change Alarm Status
                if (changeAlarmStatus)
                {

                    // The alarm report takes its times and device from the triggering report. It
                    // is marked as GPRS.
                    MainReport mrNew = new MainReport();
                    LocationReport lrNew = new LocationReport();
                    lrNew.DateTime_Actual = LRReference.DateTime_Actual;
                    lrNew.Device_ID = LRReference.Device_ID;
                    lrNew.DateTime_Received = LRReference.DateTime_Received;
                    lrNew.IsGPRS = true;
                    

                    // The new type is the opposite of the current state: on writes 2001 (off), and
                    // off writes 2000 (on).
                    if (currentAlarmStatus)
                    {
                        // Set OFF Alarm
                        lrNew.Type = 2001;
                        // If the setting is missing, ToString throws, and the outer catch logs it
                        // without storing anything.
                        lrNew.HeaderString = System.Configuration.ConfigurationManager.AppSettings["custom_alarm_Off_string"].ToString();
                    }
                    else
                    {
                        // Set ON Alarm
                        lrNew.Type = 2000;
                        lrNew.HeaderString = System.Configuration.ConfigurationManager.AppSettings["custom_alarm_On_string"].ToString();
                    }

                    // Trip reports take the end position of their first TripReport, without
                    // Direction or Speed. Other reports copy their first MainReport; if they have
                    // none, the alarm is stored without position.
                    if (LRReference.Type == (int)EReportType.Trip)
                    {
                        TripReport TRReference = LRReference.TripReports[0];
                        mrNew.Bearing = TRReference.End_Bearing;
                        mrNew.Distance = TRReference.End_Distance;
                        mrNew.Landmark = TRReference.End_Landmark;
                        mrNew.Latitude = TRReference.End_Latitude;
                        mrNew.Longitude = TRReference.End_Longitude;
                        lrNew.MainReports.Add(mrNew);
                    }
                    else
                    {
                        if (LRReference.MainReports.Count > 0)
                        {
                            mrNew.Bearing = LRReference.MainReports[0].Bearing;
                            mrNew.Distance = LRReference.MainReports[0].Distance;
                            mrNew.Landmark = LRReference.MainReports[0].Landmark;
                            mrNew.Latitude = LRReference.MainReports[0].Latitude;
                            mrNew.Longitude = LRReference.MainReports[0].Longitude;
                            mrNew.Direction = LRReference.MainReports[0].Direction;
                            mrNew.Speed = LRReference.MainReports[0].Speed;

                            lrNew.MainReports.Add(mrNew);
                        }
                    }

                    // Called before InsertOnSubmit, so the AlertFlag it sets is saved with the
                    // row. Its return value is not used.
                    IsAnAlert(DBcore_Local, lrNew, lrNew.HeaderString + "(" + dev.Name + ")",
                        lrNew.HeaderString + ", " + LRReference.FullSMS, dev);

                    // Store Report
                    DBcore_Local.LocationReports.InsertOnSubmit(lrNew);
                    // After the insert is committed, the cache is refreshed under the alarm-state
                    // key so the next report reads the new state without a query.
                    DBcore_Local.SubmitChanges();

                    // Refresh Cache
                    reportCache.CacheIfNewer(lrNew, ReportCache.CURRENT_CUSTOM_ALARM_KEY_SUFFIX);
                }
            }
             } catch (Exception ex) {
                // Catches anything not handled above, including failures in the group loop, the
                // insert and the alert step.
                objMainLogging.Error("An error occured while processing custom alarm. " + ex.Message);
            }

        }

        private void ProcessZoneChecking(LocationReport LRReference, Device dev)
        {
        }

        /// <summary>
        /// Takes the dictionary lock only long enough to fetch or create the device's own lock
        /// object. Reports for different devices run in parallel, while reports for one device run
        /// one at a time. This keeps the read-check-insert of the alarm state in
        /// ProcessScheduledDriving from interleaving for that device.
        /// </summary>
        private void ProcessScheduledDrivingThreadSafe(LocationReport LRReference, Device dev)
        {
            object lockScheduledDriving;

            lock (_dictScheduledDrivingLocks)
            {
                if (!_dictScheduledDrivingLocks.TryGetValue(dev.ID, out lockScheduledDriving))
                {
                    lockScheduledDriving = new object();
                    _dictScheduledDrivingLocks.AddOrUpdate(dev.ID, lockScheduledDriving);
                }
            }

            lock (lockScheduledDriving)
            {
                if (bIsLogBytes)
                {
                    objMainLogging.Info("Scheduled Driving, Started Processing " + LRReference.ID + ", " + dev.ID + ": " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                ProcessScheduledDriving(LRReference, dev);

                if (bIsLogBytes)
                {
                    objMainLogging.Info("Scheduled Driving, Ended Processing " + LRReference.ID + ", " + dev.ID + ": " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }
            }
        }

        /// <summary>
        /// Does nothing unless the device's extra settings enable scheduled driving. It locates the
        /// inverted time range that contains the report's offset within the week, then reads the
        /// latest scheduled-driving report in that window (cache first, then database). A moving
        /// report writes ScheduledDrivingAlarmOn when the alarm is not already on; a stopped report
        /// writes ScheduledDrivingAlarmOff only while it is on. No report is written when nothing
        /// changes.
        /// </summary>
        private void ProcessScheduledDriving(LocationReport LRReference, Device dev)
        {
            using (LINQ_SQL_CoreDataContext DBcore_Local = new LINQ_SQL_CoreDataContext(sDBConnectionString))
            {
                if (dev.ExtraSettings == null || !dev.ExtraSettings.IsScheduledDrivingEnabled)
                {
                    return;
                }

                if (bIsLogBytes)
                {
                    objMainLogging.Info("Scheduled Driving, Device Settings: " + dev.OtherSettings);
                }

                DateTime utcDateTimeActual = (DateTime) LRReference.DateTime_Actual; ;

                if (bIsLogBytes)
                {
                    objMainLogging.Info("Scheduled Driving, LRReference: " + LRReference.ID + ", " + utcDateTimeActual.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                
                TimeSpan utcTimeSpan = utcDateTimeActual.TimeOfDay;

                utcTimeSpan = utcTimeSpan.Add(new TimeSpan(TimeRange.DayOfWeekToInt(utcDateTimeActual.DayOfWeek), 0, 0, 0));

                // Placeholders {1} and {2} are filled with the window bounds further down. Both
                // bounds are exclusive, and only the newest matching report is returned.
                string strSQL = "SELECT TOP(1) * FROM LocationReport WHERE Device_ID = {0} AND Type IN ("
                    + string.Join(", ", _listScheduledDrivingReportTypes) + ") AND DateTime_Actual > '{1}' and DateTime_Actual < '{2}' ORDER BY DateTime_Actual DESC";

                bool bIsAlert = false;
                // Alarms can only arise inside ranges returned by TimeRange.Invert applied to the
                // device's configured TimeRanges.
                List<TimeRange> listInvertedTimeRanges = TimeRange.Invert(dev.ExtraSettings.TimeRanges.ToList());
                int utcDoWInt = TimeRange.DayOfWeekToInt(utcDateTimeActual.DayOfWeek);
                // The offset counts the day index as whole days plus the time of day. For example,
                // day index 2 at 14:30 gives 2.14:30:00.
                TimeSpan utcMinuteOfWeek = new TimeSpan(utcDoWInt, 0, 0, 0) + utcDateTimeActual.TimeOfDay;
                // If no inverted range contains the report time, trMatched is null and the method
                // ends without writing anything.
                TimeRange trMatched = TimeRange.GetTimeRangeWithin(utcMinuteOfWeek, listInvertedTimeRanges);

                if (trMatched != null && bIsLogBytes)
                {
                    objMainLogging.Info("Scheduled Driving, Selected TimeRange: " + trMatched.ToString());
                }

                if (trMatched != null)
                {
                    // Turns the matched range into concrete start and end times around the
                    // report's own time. These become the query bounds.
                    DateTime utcStartDateTime = TimeRange.GetPreviousDateTimeFromTimeSpan(utcDateTimeActual, trMatched.Start);
                    DateTime utcEndDateTime = TimeRange.GetEndDateTimeFromTimeSpan(utcDateTimeActual, trMatched.End);
                    // The key carries the window's start day, hour and minute, so each occurrence
                    // of a window keeps its own state. For example, a start at 22:00 on day 5 adds
                    // "_5_22_0".
                    string strKey = ReportCache.CURRENT_SCHEDULED_DRIVING_ALARM_KEY_SUFFIX + "_" + utcStartDateTime.Day.ToString() + "_" + utcStartDateTime.Hour.ToString() + "_" + utcStartDateTime.Minute.ToString();

                    LocationReport currentAlarm = null;

                    // The cached value is used even if it is null. Otherwise the window is queried
                    // once and the result is handed to the cache.
                    if (reportCache.HasKey(LRReference.Device_ID, strKey))
                    {
                        currentAlarm = reportCache.GetReport(LRReference.Device_ID, strKey);
                    }
                    else
                    {
                        string strFormattedSQL = string.Format(strSQL, LRReference.Device_ID, utcStartDateTime.ToString("yyyy-MM-dd HH:mm:ss"), utcEndDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        currentAlarm = DBcore_Local.ExecuteQuery<LocationReport>(strFormattedSQL).ToList().FirstOrDefault();

                        reportCache.CacheIfNewer(currentAlarm, LRReference.Device_ID, strKey);
                    }
                    
                    // Moving types request the on state and stop early if it is already on.
                    // Stopped types continue only while the alarm is on. Any other type is
                    // ignored.
                    if (_listMovingReportTypes.Contains(LRReference.Type))
                    {
                        bIsAlert = true;

                        if (currentAlarm != null && currentAlarm.Type == (int)EReportType.ScheduledDrivingAlarmOn)
                        {
                            return;
                        }
                    }
                    else if (_listStoppedReportTypes.Contains(LRReference.Type))
                    {
                        bIsAlert = false;

                        if (currentAlarm == null || currentAlarm.Type != (int)EReportType.ScheduledDrivingAlarmOn) {
                            return;
                        }
                        else if (currentAlarm != null && currentAlarm.Type == (int)EReportType.ScheduledDrivingAlarmOff)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }

                    if (currentAlarm != null)
                    {
                        // An alarm is not written for a report that is no older-than-current, so
                        // replays and out-of-order reports change nothing.
                        if (currentAlarm.DateTime_Actual.Value >= LRReference.DateTime_Actual.Value)
                        {
                            return;
                        }
                    }
                    
                    MainReport mrNew = new MainReport();
                    LocationReport lrNew = new LocationReport();
                    lrNew.DateTime_Actual = LRReference.DateTime_Actual;
                    lrNew.Device_ID = LRReference.Device_ID;
                    lrNew.DateTime_Received = LRReference.DateTime_Received;
                    lrNew.IsGPRS = true;
                    // bIsAlert is true only on the moving path, so it selects both the type and
                    // the header text.
                    lrNew.Type = bIsAlert ? (int)EReportType.ScheduledDrivingAlarmOn : (int)EReportType.ScheduledDrivingAlarmOff;
                    lrNew.HeaderString = bIsAlert ? _strScheduledDrivingAlertOn : _strScheduledDrivingAlertOff;
                    
                    // Trip reports take the end position of their first TripReport.
                    if (LRReference.Type == (int)EReportType.Trip)
                    {
                        TripReport TRReference = LRReference.TripReports[0];
                        mrNew.Bearing = TRReference.End_Bearing;
                        mrNew.Distance = TRReference.End_Distance;
                        mrNew.Landmark = TRReference.End_Landmark;
                        mrNew.Latitude = TRReference.End_Latitude;
                        mrNew.Longitude = TRReference.End_Longitude;
                        lrNew.MainReports.Add(mrNew);
                    }
                    else
                    {
                        if (LRReference.MainReports.Count > 0)
                        {
                            mrNew.Bearing = LRReference.MainReports[0].Bearing;
                            mrNew.Distance = LRReference.MainReports[0].Distance;
                            mrNew.Landmark = LRReference.MainReports[0].Landmark;
                            mrNew.Latitude = LRReference.MainReports[0].Latitude;
                            mrNew.Longitude = LRReference.MainReports[0].Longitude;
                            mrNew.Direction = LRReference.MainReports[0].Direction;
                            mrNew.Speed = LRReference.MainReports[0].Speed;

                            lrNew.MainReports.Add(mrNew);
                        }
                        else
                        {
                            // A non-trip report without MainReports ends here with nothing stored,
                            // unlike the custom alarm path, which stores the alarm without
                            // position.
                            return;
                        }
                    }
                    
                    // Runs before the insert so the AlertFlag it sets is saved. The return value
                    // is ignored.
                    IsAnAlert(DBcore_Local, lrNew, lrNew.HeaderString + "(" + dev.Name + ")", lrNew.HeaderString + ", " + LRReference.FullSMS, dev);

                    DBcore_Local.LocationReports.InsertOnSubmit(lrNew);
                    DBcore_Local.SubmitChanges();

                    // These lines only log the sorted, normalized and inverted ranges next to the
                    // stored alarm, for diagnosis.
                    if (bIsLogBytes)
                    {
                        List<TimeRange> listTimeRanges = dev.ExtraSettings.TimeRanges.ToList();
                        List<TimeRange> listTimeRangesSorted = TimeRange.SortAsc(listTimeRanges);
                        List<TimeRange> listTimeRangesNormalized = TimeRange.Normalize(listTimeRangesSorted);
                        objMainLogging.Info("Scheduled Driving Sorted: " + TimeRange.ToString(listTimeRangesSorted));
                        objMainLogging.Info("Scheduled Driving Normalized: " + TimeRange.ToString(listTimeRangesNormalized));
                        objMainLogging.Info("Scheduled Driving Inverse: " + TimeRange.ToString(listInvertedTimeRanges));
                        objMainLogging.Info("Scheduled Driving Detected: DateTime_Actual " + lrNew.DateTime_Actual.Value.ToString("yyyy-MM-dd HH:mm:ss")
                            + ", DateTime_Received " + lrNew.DateTime_Received.Value.ToString("yyyy-MM-dd HH:mm:ss") + ", LR Reference " + LRReference.ID + ", Device " + dev.ID + " " + dev.Name);
                    }

                    // Updates the window's cached state so the next report in this window sees the
                    // new alarm without querying.
                    reportCache.CacheIfNewer(lrNew, strKey);
                    return;
                }
            }

        }
        /// <summary>
        /// dev.Alerts is split on '|': entries without '@' are report type numbers that raise
        /// alerts, and the first entry containing '@' is the e-mail recipient. A report is an alert
        /// when its Type, as a string, is listed, or when it has Type 0 and already carries
        /// AlertFlag. Example: with Alerts holding "2000|2001" plus one '@' entry, a Type 2001
        /// report becomes an alert and is mailed to that entry. Returns false otherwise or on any
        /// exception.
        /// </summary>
        private bool IsAnAlert(LINQ_SQL_CoreDataContext DBcore_Local, LocationReport lr, String Subject, String sMessage, Device dev)
        {
            try
            {
                String[] arrSetAlert = null;
                String sEmailAlert = String.Empty;

                // Type 0 reports that arrive already flagged count as alerts even when the device
                // lists no alert types.
                Boolean bAlarmReceived = ((lr != null) && (lr.Type == 0) && (lr.AlertFlag == true));

                if (dev.Alerts != null)
                {
                    String[] arrAllowedAlerts = dev.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    arrSetAlert = arrAllowedAlerts.Where(o => (!o.Contains("@"))).ToArray<string>();
                    if (dev.Alerts.Contains("@"))
                    {
                        String[] arrMoreSettings = dev.Alerts.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        sEmailAlert = arrMoreSettings.Where(o => (o.Contains("@"))).FirstOrDefault<string>();
                    }
                }

                if ((dev.Alerts != null && dev.Alerts.Length > 0) || bAlarmReceived)
                {

                    if (((arrSetAlert != null) && arrSetAlert.Contains(lr.Type.ToString())) || bAlarmReceived)
                    {
                        lr.AlertFlag = true;

                        // sEmailAlert stays empty when no entry contains '@', so no mail is sent;
                        // the report is still flagged and true is returned.
                        if (((sEmailAlert.Length > 0) && (smtpGlobal != null)))
                        {
                            // With five or more ';' fields, the first five go to SendEmailAlert in
                            // order, the fifth parsed as bool. With fewer, fields 0, 1 and 2 fill
                            // the first, fourth and fifth mail arguments, and empty strings fill
                            // the second and third. Fewer than three fields throw, and the catch
                            // logs the error.
                            String[] arrSmtp = smtpGlobal.CurrentValue.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                            float fLatitude = 0, fLongitude = 0;

                            // Coordinates stay 0 when the report has neither kind of row. When
                            // both exist, the MainReports values overwrite the compact ones.
                            if (lr.M2M_ReportCompacts.Count >= 1)
                            {
                                fLatitude = float.Parse(lr.M2M_ReportCompacts[0].Latitude.Value.ToString());
                            }

                            if (lr.MainReports.Count >= 1)
                            {
                                // float.Parse follows the current culture, so a string that cannot
                                // be parsed throws and the method returns false.
                                fLatitude = float.Parse(lr.MainReports[0].Latitude);
                            }

                            if (lr.M2M_ReportCompacts.Count >= 1)
                            {
                                fLongitude = float.Parse(lr.M2M_ReportCompacts[0].Longitude.Value.ToString());
                            }

                            if (lr.MainReports.Count >= 1)
                            {
                                fLongitude = float.Parse(lr.MainReports[0].Longitude);
                            }

                            string sEmailText = GenerateHTMLEmailAlert(sMessage, fLatitude, fLongitude);

                            if (arrSmtp.Length >= 5)
                            {
                                SendEmailAlert(Subject, sEmailText, sEmailAlert, arrSmtp[0], arrSmtp[1], arrSmtp[2], arrSmtp[3], bool.Parse(arrSmtp[4]));
                            }
                            else
                            {
                                SendEmailAlert(Subject, sEmailText, sEmailAlert, arrSmtp[0], "", "", arrSmtp[1], bool.Parse(arrSmtp[2]));
                            }

                        }

                        return true;
                    }
                }

            }
            catch (Exception e)
            {
                objMainLogging.Error("Error checking if report is an alert: " + e.Message + " " + e.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Returns true at once when save_adjusted_date is "0", and also when no real-time report
        /// is cached. Otherwise it replaces the received report's month and day, keeping its year
        /// and time of day, using one of three sources. If the report's sequence is newer but its
        /// time is earlier, it uses the cached real-time report. If its sequence is at most
        /// sequence_no_difference_check behind, it also uses the real-time report. Otherwise it
        /// uses the reports one sequence number below and above. Returns false only when that last
        /// case cannot decide.
        /// </summary>
        private Boolean CheckAndAdjustTime(LocationReport lrReceived, Device dev)
        {
            if (ConfigurationManager.AppSettings["save_adjusted_date"] == "0")
            {
                return true;
            }

            // This context is used only for the neighbour lookups by sequence number.
            LINQ_SQL_CoreDataContext DBcore = new LINQ_SQL_CoreDataContext(sDBConnectionString);
            LocationReport lrRealTime = reportCache.GetReport(lrReceived.Device_ID, ReportCache.CURRENT_REP_KEY_SUFFIX);

            Boolean bAdjusted = false;

            if (lrRealTime != null)
            {
                DateTime dtOriginalTimeStamp = (DateTime)lrReceived.DateTime_Actual;
                DateTime dtRealTimeStamp = (DateTime)lrRealTime.DateTime_Actual;

                // Combines the received year and time of day with the real-time month and day. For
                // example, a received stamp of 00:10 paired with a real-time report from the 7th
                // at 23:50 gives the 7th at 00:10.
                DateTime dtAdjusted = new DateTime(lrReceived.DateTime_Actual.Value.Year, dtRealTimeStamp.Month, dtRealTimeStamp.Day, lrReceived.DateTime_Actual.Value.Hour, lrReceived.DateTime_Actual.Value.Minute, lrReceived.DateTime_Actual.Value.Second);

                    // A null Sequence on either side makes both lifted comparisons false, which
                    // sends the report to the neighbour lookup. The "newer" branch adjusts only
                    // when the received time is earlier than the real-time time.
                    if (lrReceived.Sequence > lrRealTime.Sequence && lrReceived.Sequence != null && lrRealTime.Sequence != null)//incoming is newer
                    {
                        if (lrReceived.DateTime_Actual < lrRealTime.DateTime_Actual)
                        {
                            lrReceived.DateTime_Actual = dtAdjusted;
                            bAdjusted = true;
                        }

                        // Adds a day when the adjusted hour is earlier than the real-time hour. In
                        // the example, 00:10 after 23:50 means midnight has passed, so the result
                        // becomes the 8th at 00:10.
                        if (bAdjusted && lrReceived.DateTime_Actual.Value.Hour < lrRealTime.DateTime_Actual.Value.Hour)
                        {
                            lrReceived.DateTime_Actual = lrReceived.DateTime_Actual.Value.AddDays(1);
                        }
                    }
                    else if (lrRealTime.Sequence - lrReceived.Sequence <= int.Parse(ConfigurationManager.AppSettings["sequence_no_difference_check"].ToString()))
                    {
                        // This branch covers an equal sequence or one up to the configured
                        // difference behind. It takes the real-time date without any day roll.
                        lrReceived.DateTime_Actual = dtAdjusted;
                        bAdjusted = true;
                    }
                    else
                    {
                        // Looks up the DateTime_Actual of the same device's reports with
                        // SequenceNumber one lower and one higher. FirstOrDefault yields null when
                        // no such report exists.
                        DateTime? dtBelow = DBcore.LocationReports.Where(reps => reps.SequenceNumber == lrReceived.SequenceNumber - 1 && reps.Device_ID == lrReceived.Device_ID).Select(reps => reps.DateTime_Actual).FirstOrDefault();
                        DateTime? dtUp = DBcore.LocationReports.Where(reps => reps.SequenceNumber == lrReceived.SequenceNumber +1 && reps.Device_ID == lrReceived.Device_ID).Select(reps => reps.DateTime_Actual).FirstOrDefault();

                        if (dtBelow != null && dtUp != null)
                        {
                            // Adjusts only when both neighbours share the same year, month and
                            // day. Their date is then taken, with the received year and time of
                            // day kept.
                            if (dtBelow.Value.Month == dtUp.Value.Month && dtBelow.Value.Day == dtUp.Value.Day && dtBelow.Value.Year == dtUp.Value.Year)
                            {
                                lrReceived.DateTime_Actual = new DateTime(lrReceived.DateTime_Actual.Value.Year, dtBelow.Value.Month, dtBelow.Value.Day, lrReceived.DateTime_Actual.Value.Hour, lrReceived.DateTime_Actual.Value.Minute, lrReceived.DateTime_Actual.Value.Second);
                                bAdjusted = true;
                            }
                            else
                            {
                                objMainLogging.Warn("Incorrect report date found but not adjusted. Dates of other sequence number is not equal");
                                return false;
                            }

                            // The day roll uses the lower neighbour's hour as its reference,
                            // matching the rule applied to the real-time case above.
                            if (bAdjusted && lrReceived.DateTime_Actual.Value.Hour < dtBelow.Value.Hour)
                            {
                                lrReceived.DateTime_Actual = lrReceived.DateTime_Actual.Value.AddDays(1);
                            }
                        }
                        else
                        {
                            objMainLogging.Warn("Incorrect report date found but not adjusted. Cannot find above and/or below reports.");
                            return false;
                        }
                    }

                    // Logs the device name, sequence, original stamp and new stamp for each
                    // adjustment.
                    if (bAdjusted)
                    {
                        objMainLogging.Info(string.Format("{0}: Datetime Adjustment detected: SEQ NO: {1} from {2} to {3}",
                            dev.Name, lrReceived.Sequence.ToString(), dtOriginalTimeStamp.ToString("yyyy-MM-dd HH:mm:ss"),
                            lrReceived.DateTime_Actual.Value.ToString("yyyy-MM-dd HH:mm:ss")));

                        if (ConfigurationManager.AppSettings["save_adjusted_date"] == "0")
                        {
                            lrReceived.DateTime_Actual = dtOriginalTimeStamp;
                            objMainLogging.Info("Skipped date adjustment.");
                        }
                    }
                    // Adjusted or not, the real-time path reaches here only when no neighbour
                    // check failed.
                    return true;
                
            }
            // No cached real-time report means the received time is kept as is.
            return true;
        }
    }
}
