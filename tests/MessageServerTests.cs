/*
 * xUnit tests that start the gateway service for each test through GatewayRun. They feed it SMS
 * files and UDP commands, then check database rows, the modem's sent folder, mail caught by the
 * SMTP sink, and the main, dump and broadcast logs. Started empties the tables the service writes
 * and builds a run with its setting overrides. It lets an optional callback seed rows before the
 * service starts, then waits until the modem row is active and ServerComponent 1001 reports status
 * 2. The schema is prepared once through the static Prepared field. Small helpers build report
 * texts in the devices' format, insert the test device and count rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Pelvotra.M1.Tests.MessageServer;
using Xunit;

namespace Pelvotra.M1.Tests
{
    /// <summary>
    /// The message server run with mono-service against the stand-in GSM modem and the SQL
    /// Server stand-in: its jobs, then the rules they rest on.
    /// </summary>
    public class MessageServerTests
    {
        private const string DeviceMobile = "+15550004444";
        /// <summary>
        /// Set by a static initializer, so PrepareSchema runs once for the class rather than once
        /// per test.
        /// </summary>
        private static readonly object Prepared = PrepareSchema();

        /// <summary>The schema and seed rows, made by the CLI's own migrations task.</summary>
        private static object PrepareSchema()
        {
            // Only the side effect counts; the null return just gives the static field something
            // to hold.
            Programs.EnsureM1FleetV3();
            return null;
        }

        /// <summary>Clears what the message server's earlier runs left and sets the modem up as new.</summary>
        private static void CleanDatabase()
        {
            // Reading Prepared forces the static initialization, and so the schema, before any
            // DELETE runs.
            GC.KeepAlive(Prepared);
            // Rows tied to '#GPRSServer#' are kept. For OutboundSMS the IS NULL test is needed as
            // well, because a NULL Sender never satisfies <> and would otherwise survive.
            GatewayRun.Exec("DELETE FROM Modem WHERE IMEI <> '#GPRSServer#'");
            GatewayRun.Exec("DELETE FROM OutboundSMS WHERE Sender IS NULL OR Sender <> '#GPRSServer#'");
            GatewayRun.Exec("DELETE FROM InboundSMS");
            GatewayRun.Exec("DELETE FROM MainReport");
            GatewayRun.Exec("DELETE FROM InfoReport");
            GatewayRun.Exec("DELETE FROM LocationReport");
            GatewayRun.Exec("DELETE FROM DeviceLatestReport");
            // Removes only devices whose number starts with +1555, the range every number in these
            // tests uses.
            GatewayRun.Exec("DELETE FROM Device WHERE Mobile_No LIKE '+1555%'");
            // Type 4 is the setting the alert test inserts with the SMTP details, so each test
            // starts without it.
            GatewayRun.Exec("DELETE FROM GlobalSettings WHERE AppSettingsType = 4");
        }

        /// <summary>Starts a run and waits until the stand-in modem is found and the server is running (status 2).</summary>
        private static GatewayRun Started(params string[] settings)
        {
            return Started(null, settings);
        }

        /// <summary>
        /// prepare runs after the config is written and the modem is up but before Start. Rows it
        /// inserts, such as the device and the SMTP setting, are therefore present when the service
        /// first reads them.
        /// </summary>
        private static GatewayRun Started(Action<GatewayRun> prepare, params string[] settings)
        {
            CleanDatabase();
            var run = new GatewayRun(settings);
            if (prepare != null)
            {
                prepare(run);
            }
            run.Start();
            // Equals against a boxed true means NULL, false or a missing row all keep the wait
            // going. Limits of 90 and then 30 are passed to Until, and each failure message
            // carries the main log.
            Assert.True(GatewayRun.Until(() => Equals(GatewayRun.Scalar("SELECT Active FROM Modem WHERE IMEI = @p0", GatewayRun.ModemImei), true), 90), "modem not found:\n" + run.MainLog);
            // Equals with a boxed int 2 matches only when the column comes back as an Int32
            // holding 2.
            Assert.True(GatewayRun.Until(() => Equals(GatewayRun.Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1001"), 2), 30), "not running:\n" + run.MainLog);
            return run;
        }

        private static int AddDevice(string alerts)
        {
            // One timestamp from Now, bound once as @p2, fills both DateTimeCreated and
            // DateTimeLastModified.
            GatewayRun.Exec("INSERT INTO Device (Name, Mobile_No, Password, Enabled, Flag, Alerts, DateTimeCreated, DateTimeLastModified) VALUES ('Van 7', @p0, '1234', 1, 1, @p1, @p2, @p2)", DeviceMobile, (object)alerts, Now);
            // The ID lookup by number relies on CleanDatabase having removed earlier devices with
            // this number.
            return Convert.ToInt32(GatewayRun.Scalar("SELECT ID FROM Device WHERE Mobile_No = @p0", DeviceMobile));
        }

        /// <summary>A report as the devices send it: "<name>: <header>, <landmark>, <lat>,<long>, <dir> <speed> <unit>, <hh:mm:ss> <Mon> <day>".</summary>
        private static string Report(string header, DateTime at)
        {
            // The time goes out as HH:mm:ss, then the three-letter month and the day without a
            // leading zero, with no year. InvariantCulture keeps the month names English whatever
            // the machine's culture.
            return "Van 7: " + header + ", Main Street, Springfield, 40.712800,-74.006000, N 52 km/h, " + at.ToString("HH:mm:ss MMM d", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Now to the second, as the programs' own rows hold it.</summary>
        private static DateTime Now
        {
            // Drops the part below one second. Ticks % TicksPerSecond is that fraction, so
            // 12:00:00.750 becomes 12:00:00.000.
            get { DateTime now = DateTime.Now; return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)); }
        }

        private static int Count(string sql, params object[] args)
        {
            return Convert.ToInt32(GatewayRun.Scalar(sql, args));
        }

        // ---------------------------------------------------------------- jobs

        [Fact]
        public void StartAndStopMoveServerComponentThroughItsStatesResetModemsAndMailTheStop()
        {
            using (var run = Started())
            {
                // After SIGTERM the component status must be 0, the modem row inactive, and a mail
                // containing "1002 : " must arrive within the limit.
                Assert.True(run.Stop(), "mono-service did not stop");
                Assert.Equal(0, GatewayRun.Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1001"));
                Assert.Equal(false, GatewayRun.Scalar("SELECT Active FROM Modem WHERE IMEI = @p0", GatewayRun.ModemImei));
                Assert.True(GatewayRun.Until(() => run.Smtp.All.Contains("1002 : "), 10), "no stop e-mail: " + run.Smtp.All);
            }
        }

        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void ModemDetectionWritesTheModemRowAndRunsAgainOnRequest(string mcenabled)
        {
            // Both values of mcenabled must still detect the modem and handle requests 12 and 11.
            using (var run = Started("mcenabled", mcenabled))
            {
                // Single throws unless exactly one Modem row has this IMEI, so duplicates from
                // detection fail the test here.
                var row = GatewayRun.Rows("SELECT Port, CurrentMobileNo, Manufacturer FROM Modem WHERE IMEI = @p0", GatewayRun.ModemImei).Single();
                Assert.Equal(GatewayRun.ModemLink, row[0]);
                Assert.Equal(GatewayRun.ModemNumber, row[1]);
                Assert.Equal("STANDIN", row[2]);

                // 12: detect on every port again.
                int found = CountOf(run.MainLog, "2002 : ");
                // The count of "2002 : " lines taken just before is the baseline. A larger count
                // after status 12 shows detection ran again, and the return to status 2 shows the
                // request finished.
                GatewayRun.Exec("UPDATE ServerComponent SET CurrentStatus = 12 WHERE SystemServerID = 1001");
                Assert.True(GatewayRun.Until(() => CountOf(run.MainLog, "2002 : ") > found, 60), "request 12 found no modem:\n" + run.MainLog);
                Assert.True(GatewayRun.Until(() => Equals(GatewayRun.Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1001"), 2), 30), "request 12 did not end:\n" + run.MainLog);

                // 11: connect the modems the table knows, here one just added on its port with no IMEI yet.
                run.StartModem("/dev/ttyUSB48", "356938035643817", "+15550100002", Path.Combine(run.Dir, "inbox2"), Path.Combine(run.Dir, "sent2"));
                // The row has IMEI 'UNKNOWN2' and Active 0 on the second modem's port. After
                // request 11, the IMEI the second modem was started with must be active and no
                // 'UNKNOWN2' row may remain.
                GatewayRun.Exec("INSERT INTO Modem (IMEI, Port, BaudRate, CurrentMobileNo, Active) VALUES ('UNKNOWN2', '/dev/ttyUSB48', 115200, '+15550100002', 0)");
                GatewayRun.Exec("UPDATE ServerComponent SET CurrentStatus = 11 WHERE SystemServerID = 1001");
                Assert.True(GatewayRun.Until(() => Equals(GatewayRun.Scalar("SELECT Active FROM Modem WHERE IMEI = '356938035643817'"), true), 60), "request 11 found no modem:\n" + run.MainLog);
                Assert.Equal(0, Count("SELECT COUNT(*) FROM Modem WHERE IMEI = 'UNKNOWN2'"));
                Assert.True(GatewayRun.Until(() => Equals(GatewayRun.Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1001"), 2), 30), "request 11 did not end:\n" + run.MainLog);
            }
        }

        /// <summary>The SMTP setting with a user, and without one (a server without authentication).</summary>
        [Theory]
        [InlineData("127.0.0.1;alerts@localhost;secret;{0};False")]
        [InlineData("127.0.0.1;;;{0};False")]
        public void ReportSmsIsStoredWithItsRowsAndAnAlertIsMailed(string smtp)
        {
            // Assigned inside the prepare callback, which Started runs before the service starts,
            // so the value is set before the using body reads it.
            int device = 0;
            using (var run = Started(r =>
            {
                device = AddDevice("12|fleet@localhost");
                GatewayRun.Exec("INSERT INTO GlobalSettings (AppSettingsType, AppSettingsValue, CurrentValue) VALUES (4, 1, @p0)", string.Format(smtp, r.Smtp.Port));
            }))
            {
                run.Receive(DeviceMobile, Report("Moving", DateTime.Now));

                // Once the LocationReport row exists, the linked rows are checked. MainReport is
                // found by Report_ID with a latitude starting 40.7128, and InboundSMS by the SMSId
                // stored in the report, from this sender.
                Assert.True(GatewayRun.Until(() => Count("SELECT COUNT(*) FROM LocationReport WHERE Device_ID = @p0", device) == 1, 60), run.MainLog);
                var report = GatewayRun.Rows("SELECT ID, Type, SMSId, AlertFlag FROM LocationReport WHERE Device_ID = @p0", device).Single();
                Assert.Equal(1, Count("SELECT COUNT(*) FROM MainReport WHERE Report_ID = @p0 AND Latitude LIKE '40.7128%'", report[0]));
                Assert.Equal(1, Count("SELECT COUNT(*) FROM InboundSMS WHERE Msg_ID = @p0 AND Sender = @p1", report[2], DeviceMobile));
                // Polled rather than read once, since this row may be written after the
                // LocationReport row.
                Assert.True(GatewayRun.Until(() => Count("SELECT COUNT(*) FROM DeviceLatestReport WHERE Device_ID = @p0 AND LastLocationReportID = @p1", device, report[0]) == 1, 10));
                Assert.Equal(true, report[3]);
                // AlertFlag must be set on the report, and the mail text must contain "Alert: Van
                // 7".
                Assert.True(GatewayRun.Until(() => run.Smtp.All.Contains("Alert: Van 7"), 20), run.Smtp.All);
            }
        }

        [Fact]
        public void TripAndDisableReportsAreStoredWithTheirTimesAndTypes()
        {
            int device = 0;
            using (var run = Started(r => device = AddDevice("")))
            {
                // The trip text carries its own fields. The test expects Trip_Time "01:30" from
                // the field "1:30" and Idle_Time "00:05" from "0:05".
                string at = DateTime.Now.ToString("HH:mm:ss MMM d", System.Globalization.CultureInfo.InvariantCulture);
                run.Receive(DeviceMobile, "Van 7: Trip report, 08:00 Main Street, Springfield, 40.712800,-74.006000, 09:30 Elm Road, Springfield, 40.750000,-74.000000, 1:30, 12.5 km, 80 km/h, 40 km/h, 0:05, " + at);
                run.Receive(DeviceMobile, Report("Disable, Enabled", DateTime.Now));

                // Both messages must give LocationReport rows; the trip's extra row is reached
                // through TripReport.Report_ID.
                Assert.True(GatewayRun.Until(() => Count("SELECT COUNT(*) FROM LocationReport WHERE Device_ID = @p0", device) == 2, 60), run.MainLog);
                var trip = GatewayRun.Rows("SELECT Trip_Time, Idle_Time FROM TripReport t JOIN LocationReport l ON l.ID = t.Report_ID WHERE l.Device_ID = @p0", device).Single();
                Assert.Equal("01:30", trip[0]);
                Assert.Equal("00:05", trip[1]);
                // The "Disable, Enabled" header must be stored with type EReportType.DisableOff.
                Assert.Equal(1, Count("SELECT COUNT(*) FROM LocationReport WHERE Device_ID = @p0 AND Type = @p1", device, (int)Pelvotra.M1.Core.EReportType.DisableOff));
            }
        }

        [Fact]
        public void SmsFromAnUnknownSenderIsDumped()
        {
            using (var run = Started())
            {
                run.Receive("+15550009999", "who am I");
                // The expected dump line is the modem IMEI, sender and text joined by '|', with no
                // LocationReport row written.
                Assert.True(GatewayRun.Until(() => run.DumpLog.Contains(GatewayRun.ModemImei + "|+15550009999|who am I"), 60), run.MainLog);
                Assert.Equal(0, Count("SELECT COUNT(*) FROM LocationReport"));
            }
        }

        [Fact]
        public void OutboxSmsIsSentThroughTheModemAndMarkedSent()
        {
            using (var run = Started())
            {
                // Dated by GETDATE(): today at .276 s, off SQL Server's 1/300-second grid.
                GatewayRun.Exec("INSERT INTO OutboundSMS (Sender, Destination, MessageText, DateCreated, Status, RetryNo, User_ID) VALUES (@p0, @p1, 'COORD,ON', DATEADD(ms, 276, CAST(CAST(GETDATE() AS date) AS datetime)), 0, 0, 1)", GatewayRun.ModemImei, DeviceMobile);
                // The message must first appear in the sent folder, then Status must reach 4 with
                // DateSent filled. Assert.Single shows it went to this number only once.
                Assert.True(GatewayRun.Until(() => run.SentMessages().Any(m => m[0] == DeviceMobile && m[1] == "COORD,ON"), 60), run.MainLog);
                Assert.True(GatewayRun.Until(() => Equals(GatewayRun.Scalar("SELECT Status FROM OutboundSMS WHERE Destination = @p0", DeviceMobile), 4), 20), run.MainLog);
                Assert.Single(run.SentMessages(), m => m[0] == DeviceMobile);
                Assert.NotNull(GatewayRun.Scalar("SELECT DateSent FROM OutboundSMS WHERE Destination = @p0", DeviceMobile));
            }
        }

        [Fact]
        public void IntraServerAddsDevicesAndQueuesTheirMessages()
        {
            using (var run = Started())
            {
                // "AD;number;password" must add the device with that password and queue the setup
                // text from the modem's IMEI.
                Send(run, "AD;+15550005555;4321");
                Assert.True(GatewayRun.Until(() => Count("SELECT COUNT(*) FROM Device WHERE Mobile_No = '+15550005555' AND Password = '4321'") == 1, 20), run.MainLog);
                Assert.True(GatewayRun.Until(() => Count("SELECT COUNT(*) FROM OutboundSMS WHERE Destination = '+15550005555' AND MessageText = 'OWNER,4321>COORD,ON>COORD,DEC>VERSION' AND Sender = @p0", GatewayRun.ModemImei) == 1, 20));

                // "SN;number;text" must pass the text straight through to the modem.
                Send(run, "SN;+15550005555;STATUS");
                Assert.True(GatewayRun.Until(() => run.SentMessages().Any(m => m[0] == "+15550005555" && m[1] == "STATUS"), 60), run.MainLog);
            }
        }

        [Fact]
        public void StoredReportIsPostedToTheThirdPartyAddress()
        {
            using (var run = Started())
            {
                // Added while the service is already running, with null alerts.
                int device = AddDevice(null);
                run.Receive(DeviceMobile, Report("Moving", DateTime.Now));
                // With a 60000 ms ReceiveTimeout, Receive throws instead of blocking forever when
                // nothing is posted.
                run.PostListener.Client.ReceiveTimeout = 60000;
                IPEndPoint from = null;
                string posted = Encoding.ASCII.GetString(run.PostListener.Receive(ref from));
                object id = GatewayRun.Scalar("SELECT ID FROM LocationReport WHERE Device_ID = @p0", device);
                // The datagram must start with the new report's ID, then the device ID, each
                // followed by a comma.
                Assert.StartsWith(id + "," + device + ",", posted);
            }
        }

        [Fact]
        public void LiveLogLinesReachTheBroadcastListener()
        {
            using (var run = Started())
            {
                // Log.Text is what the broadcast listener received. "2002 : " is awaited, and
                // "1010 : " must already be there by then.
                Assert.True(GatewayRun.Until(() => run.Log.Text.Contains("2002 : "), 20), run.Log.Text);
                Assert.Contains("1010 : ", run.Log.Text);
            }
        }

        // ---------------------------------------------------------------- rules

        [Fact]
        public void FutureReportTakesTheServerTimeWhenUseServerTimeIsOn()
        {
            // An allowance of 0 days makes a report stamped 3 hours ahead count as future. With
            // server time on, the stored time must be earlier than now plus 1 hour.
            using (var run = Started("futuretimestamp_useservertime", "1", "userservertime_futuretimedays_allowance", "0"))
            {
                int device = AddDevice(null);
                run.Receive(DeviceMobile, Report("Moving", DateTime.Now.AddHours(3)));
                Assert.True(GatewayRun.Until(() => Count("SELECT COUNT(*) FROM LocationReport WHERE Device_ID = @p0", device) == 1, 60), run.MainLog);
                var actual = (DateTime)GatewayRun.Scalar("SELECT DateTime_Actual FROM LocationReport WHERE Device_ID = @p0", device);
                Assert.True(actual < DateTime.Now.AddHours(1), actual.ToString("s"));
            }
        }

        [Fact]
        public void FutureReportIsDumpedWhenUseServerTimeIsOffAndFutureReportsAreNotSaved()
        {
            // With server time off and future reports not saved, the first future report must go
            // to the dump log as "sender|text". The count of 2 makes the second dump in a row stop
            // the server, which shows as status 0.
            using (var run = Started("futuretimestamp_useservertime", "0", "save_future_reports", "0", "userservertime_futuretimedays_allowance", "0", "restart_on_continuous_dumped_count", "2"))
            {
                int device = AddDevice(null);
                string text = Report("Moving", DateTime.Now.AddHours(3));
                run.Receive(DeviceMobile, text);
                Assert.True(GatewayRun.Until(() => run.DumpLog.Contains(DeviceMobile + "|" + text), 60), run.MainLog);
                Assert.Equal(0, Count("SELECT COUNT(*) FROM LocationReport WHERE Device_ID = @p0", device));

                // the second dump in a row reaches the restart count: the server stops itself
                run.Receive(DeviceMobile, Report("Moving", DateTime.Now.AddHours(4)));
                Assert.True(GatewayRun.Until(() => Equals(GatewayRun.Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1001"), 0), 60), run.MainLog);
            }
        }

        [Fact]
        public void OldReportTakesTheServerTimeWhenHistoryUseServerTimeIsOn()
        {
            // A report 60 days old is past the 30-day allowance, so with server time on the stored
            // time must fall within the last 2 days.
            using (var run = Started("historytimestamp_useservertime", "1", "userservertime_historytimedays_allowance", "30"))
            {
                int device = AddDevice(null);
                run.Receive(DeviceMobile, Report("Moving", DateTime.Now.AddDays(-60)));
                Assert.True(GatewayRun.Until(() => Count("SELECT COUNT(*) FROM LocationReport WHERE Device_ID = @p0", device) == 1, 60), run.MainLog);
                var actual = (DateTime)GatewayRun.Scalar("SELECT DateTime_Actual FROM LocationReport WHERE Device_ID = @p0", device);
                Assert.True(actual > DateTime.Now.AddDays(-2), actual.ToString("s"));
            }
        }

        [Fact]
        public void SecondAccelerationAlertInsideTheIgnoredRangeIsDropped()
        {
            // With a 60-second ignored range, the first alert at now minus 5 minutes is stored.
            // The second, 20 s later, falls inside the range and is dropped. The "Moving" report
            // 30 s after the first is stored, giving 2.
            using (var run = Started("accel_decel_ignored_timerange_sec", "60"))
            {
                int device = AddDevice(null);
                DateTime at = DateTime.Now.AddMinutes(-5);
                run.Receive(DeviceMobile, Report("Hard acceleration", at));
                Assert.True(GatewayRun.Until(() => Count("SELECT COUNT(*) FROM LocationReport WHERE Device_ID = @p0", device) == 1, 60), run.MainLog);
                run.Receive(DeviceMobile, Report("Hard acceleration", at.AddSeconds(20)));
                run.Receive(DeviceMobile, Report("Moving", at.AddSeconds(30)));
                Assert.True(GatewayRun.Until(() => Count("SELECT COUNT(*) FROM LocationReport WHERE Device_ID = @p0", device) == 2, 60), run.MainLog);
                // The 3-second pause gives a wrongly stored third row time to appear before the
                // count is checked again.
                System.Threading.Thread.Sleep(3000);
                Assert.Equal(2, Count("SELECT COUNT(*) FROM LocationReport WHERE Device_ID = @p0", device));
            }
        }

        [Fact]
        public void FailedSendIsRetriedUntilTheRetryCountRunsOut()
        {
            using (var run = Started())
            {
                // 'no-number' is not a phone number, so each send attempt is expected to fail.
                GatewayRun.Exec("INSERT INTO OutboundSMS (Sender, Destination, MessageText, DateCreated, Status, RetryNo, User_ID) VALUES (@p0, 'no-number', 'COORD,ON', @p1, 0, 0, 1)", GatewayRun.ModemImei, Now);
                // RetryNo is awaited up to 6, then an 8-second pause shows it stops there. Status
                // must be 3, RetryNo exactly 6, and nothing in the sent folder.
                Assert.True(GatewayRun.Until(() => Convert.ToInt32(GatewayRun.Scalar("SELECT RetryNo FROM OutboundSMS WHERE Destination = 'no-number'")) >= 6, 90), run.MainLog);
                System.Threading.Thread.Sleep(8000);
                var row = GatewayRun.Rows("SELECT Status, RetryNo FROM OutboundSMS WHERE Destination = 'no-number'").Single();
                Assert.Equal(3, row[0]);
                Assert.Equal(6, row[1]);
                Assert.Empty(run.SentMessages());
            }
        }

        [Fact]
        public void IntraMessagesWithMissingFieldsOrUnknownCommandsQueueNothing()
        {
            using (var run = Started())
            {
                // The AD message lacks its password field and must log "Error adding a device.";
                // the unknown XX command must only be logged as received.
                Send(run, "AD;+15550006666");
                Send(run, "XX;+15550006666;hello");
                Assert.True(GatewayRun.Until(() => run.MainLog.Contains("Error adding a device."), 20), run.MainLog);
                Assert.True(GatewayRun.Until(() => run.MainLog.Contains("Data received: XX;"), 20), run.MainLog);
                // Neither message may leave a device or an outbound row for the number.
                Assert.Equal(0, Count("SELECT COUNT(*) FROM Device WHERE Mobile_No = '+15550006666'"));
                Assert.Equal(0, Count("SELECT COUNT(*) FROM OutboundSMS WHERE Destination = '+15550006666'"));
            }
        }

        private static void Send(GatewayRun run, string message)
        {
            using (var udp = new UdpClient())
            {
                byte[] data = Encoding.ASCII.GetBytes(message);
                // Waits for "initialized." before sending, since a UDP datagram sent before the
                // service listens is lost with no error.
                Assert.True(GatewayRun.Until(() => run.MainLog.Contains("initialized."), 60), run.MainLog);
                udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, run.IntraPort));
            }
        }

        private static int CountOf(string text, string part)
        {
            int n = 0, i = 0;
            // Counts matches that do not overlap, because the search resumes after each one:
            // "aaaa" with "aa" gives 2, not 3. part must not be empty, since an empty match never
            // advances i.
            while ((i = text.IndexOf(part, i, StringComparison.Ordinal)) >= 0) { n++; i += part.Length; }
            return n;
        }
    }
}
