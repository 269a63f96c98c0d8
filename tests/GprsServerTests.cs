/*
 * Runs the GPRS server end to end. Most job tests reset the shared database and start a fresh
 * GprsRun, through Started or by hand when rows or firmware must be in place before Start. They
 * then send Packets over device and fleet connections and check the replies, plus the rows, files,
 * mails, UDP copies or RabbitMQ messages the server produces. The packet-rule tests mostly call
 * the server's M1Data, M2MParser and Crc16Ccitt types directly; the last one goes back to a
 * running server. Every run uses the same database, so the tests depend on running one after
 * another.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Pelvotra.M1.Network;
using Pelvotra.M1.Tests.GprsServer;
using Xunit;

namespace Pelvotra.M1.Tests
{
    /// <summary>
    /// The GPRS server run with mono-service against the SQL Server stand-in, driven over TCP
    /// as devices and the fleet monitor drive it: its jobs, then the packet rules they rest on.
    /// </summary>
    public class GprsServerTests
    {
        /// <summary>
        /// "Truck1" matches the device name that ResetDatabase inserts. The time field is what
        /// Moving_At replaces, and the report has no year.
        /// </summary>
        private const string Moving = "Truck1: Moving, 0.50 km N of Makati, Metro Manila, PH, 14.554729, 121.024445, N 40 km/h, 10:15:30 Dec 18";

        /// <summary>
        /// Resets the database before the server starts, so the server sees only the fresh test
        /// device.
        /// </summary>
        private static GprsRun Started(params string[] settings)
        {
            GprsRun.ResetDatabase();
            var run = new GprsRun(settings);
            run.Start();
            return run;
        }

        private static string Moving_At(string time)
        {
            // Changes only the time and keeps the rest of the report, so the reports differ in
            // time alone.
            return Moving.Replace("10:15:30", time);
        }

        // ---- jobs ----

        [Fact]
        public void StartsAndStopsUnderMonoServiceAndBroadcastsItsLog()
        {
            using (var run = Started())
            {
                // The Modem row "#GPRSServer#" reads active while the service runs and inactive
                // after Stop.
                Assert.Equal(true, GprsRun.Scalar("SELECT Active FROM Modem WHERE IMEI = '#GPRSServer#'"));
                Assert.True(GprsRun.Until(() => run.Log.Text.Contains("Service started successfully"), 20), "log broadcast: " + run.Log.Text);

                Assert.True(run.Stop());
                // CurrentStatus goes back to 0 after a clean stop, whereas Start waited for 2.
                Assert.Equal(0, GprsRun.Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1003"));
                Assert.Equal(false, GprsRun.Scalar("SELECT Active FROM Modem WHERE IMEI = '#GPRSServer#'"));
            }
        }

        [Fact]
        public void TextReportIsStoredInDeviceTimeAndAcknowledged()
        {
            using (var run = Started())
            using (var device = run.Device())
            {
                // After a reset, the test device is the only row in Device.
                int devId = Convert.ToInt32(GprsRun.Scalar("SELECT ID FROM Device"));
                device.Send(Packets.Text(Moving, 2));
                // A text report's acknowledgement echoes its sequence: sequence 2 gives
                // "gprs,ack,2".
                Assert.Equal("gprs,ack,2", device.ReceiveText());

                // The moving text report is stored as type 12.
                var report = GprsRun.Rows("SELECT ID, Type, DateTime_Actual, Generated_Utc FROM LocationReport WHERE Device_ID = @p0", devId).Single();
                Assert.Equal(12, report[1]);
                var actual = (DateTime)report[2];
                // The time written in the report text is kept unchanged in DateTime_Actual.
                Assert.Equal(new TimeSpan(10, 15, 30), actual.TimeOfDay);
                Assert.Equal(actual.AddHours(-8), report[3]);  // Asia/Manila
                // The latitude is stored as text, exactly as the report wrote it.
                Assert.Equal("14.554729", GprsRun.Scalar("SELECT Latitude FROM MainReport WHERE Report_ID = @p0", report[0]));
                Assert.Equal(report[0], GprsRun.Scalar("SELECT LastLocationReportID FROM DeviceLatestReport WHERE Device_ID = @p0", devId));
            }
        }

        [Fact]
        public void PingIsAnsweredBadPacketsGetNackAndTheSixthClosesTheConnection()
        {
            using (var run = Started())
            using (var device = run.Device())
            {
                device.Send(Packets.Framed(Encoding.ASCII.GetBytes("PING"), 1));
                Assert.Equal("gprs,ack,ping", device.ReceiveText());

                // Five bad-CRC packets (sequences 11 to 15) each get "gprs,nack", and none of them
                // stores a report.
                for (int i = 1; i <= 5; i++)
                {
                    device.Send(Packets.Framed(Encoding.ASCII.GetBytes(Moving + " EOF"), (ushort)(10 + i), badCrc: true));
                    Assert.Equal("gprs,nack", device.ReceiveText());
                }
                Assert.Equal(0, GprsRun.Scalar("SELECT COUNT(*) FROM LocationReport"));
                // The sixth bad packet is still answered with a nack, after which the server
                // closes the connection.
                device.Send(Packets.Framed(Encoding.ASCII.GetBytes(Moving + " EOF"), 16, badCrc: true));
                Assert.Equal("gprs,nack", device.ReceiveText());
                Assert.True(device.IsClosedByServer());
            }
        }

        [Fact]
        public void M2MReportIsStoredWithDriverSensorOdometerAndAcknowledged()
        {
            // The UDP socket is bound before the server starts, so the forwarded copy is not
            // missed. Port 49310 is fixed and must be free on the machine.
            using (var copies = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 49310)))
            using (var run = Started("navigilfwd", "1", "navigilfwd_address", "127.0.0.1"))
            using (var device = run.Device())
            {
                var fix = new DateTime(2026, 3, 1, 4, 0, 0, DateTimeKind.Utc);
                device.Send(Packets.M2MReport1001(7, fix, "DRV001", "28FF0011223344AA", 2150, 123456));
                byte[] ack = device.Receive();
                // The acknowledgement is a 20-byte header plus a 4-byte payload, 24 bytes in all.
                // Payload protocol 255 sits at offset 4, the payload begins with the acknowledged
                // sequence 7, and the header CRC at offset 10 covers those 4 payload bytes.
                Assert.Equal(24, ack.Length);
                Assert.Equal(255, BitConverter.ToUInt16(ack, 4));   // payload protocol: acknowledgement
                Assert.Equal(7, BitConverter.ToUInt16(ack, 20));    // of packet 7
                Assert.Equal(Packets.Crc(ack.Skip(20).ToArray()), BitConverter.ToUInt16(ack, 10));

                // Storage continues after the acknowledgement is sent. The DeviceOdometer row is
                // awaited before any table is read.
                Assert.True(GprsRun.Until(() => Equals(GprsRun.Scalar("SELECT COUNT(*) FROM DeviceOdometer"), 1), 10), run.MainLog);
                var report = GprsRun.Rows("SELECT ID, Type, DateTime_Actual, DriverID FROM LocationReport WHERE Type = 1001").Single();
                Assert.Equal(1001, report[1]);
                // The fix at 04:00 UTC is stored as 12:00, the device's local time.
                Assert.Equal(new DateTime(2026, 3, 1, 12, 0, 0), report[2]);
                Assert.Equal("DRV001", GprsRun.Scalar("SELECT DriverID FROM DeviceDriver WHERE ID = @p0", report[3]));
                // The odometer value is stored in metres, unchanged, in both M2M_ReportCompact and
                // DeviceOdometer.
                Assert.Equal(123456, GprsRun.Scalar("SELECT OdometerData FROM M2M_ReportCompact WHERE Report_ID = @p0", report[0]));
                // The M2M sensor value 2150 is stored as sent, whereas the text report test below
                // sees 4.5 stored as 450.
                Assert.Equal(2150.0, Convert.ToDouble(GprsRun.Scalar("SELECT r.SensorValue FROM RL_LocationReport_TempSensor r JOIN TempSensor t ON t.ID = r.SensorID WHERE r.ReportID = @p0 AND t.SensorID = '28FF0011223344AA'", report[0])));
                Assert.Equal(123456.0, Convert.ToDouble(GprsRun.Scalar("SELECT OdometerValue FROM DeviceOdometer")));

                // the UDP copy of the packet goes to the configured address
                copies.Client.ReceiveTimeout = 5000;
                var from = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                // The forwarded datagram carries the sequence at offset 2, the same place the
                // framed header holds it.
                Assert.Equal(7, BitConverter.ToUInt16(copies.Receive(ref from), 2));
            }
        }

        [Fact]
        public void FleetLinkQueuesACommandThatTheOutboxSendsAndTheDeviceConfirms()
        {
            using (var run = Started())
            using (var device = run.Device())
            using (var fleet = run.Fleet())
            {
                // A ping makes the device's connection known to the server, which announces it on
                // the fleet link as "con|" followed by the sender id.
                device.Send(Packets.Framed(Encoding.ASCII.GetBytes("PING"), 1));
                Assert.Equal("gprs,ack,ping", device.ReceiveText());
                Assert.Contains("con|" + GprsRun.SenderId, fleet.ReceiveUntil("con|"));

                // A fleet command has the form cmd|sender|text. The outbox sends the text as-is to
                // the device and sets the OutboundSMS status to 4.
                fleet.Send("cmd|" + GprsRun.SenderId + "|gprs,version");
                Assert.Equal("gprs,version", device.ReceiveText(15000));
                Assert.True(GprsRun.Until(() => Equals(GprsRun.Scalar("SELECT Status FROM OutboundSMS WHERE MessageText = 'gprs,version'"), 4), 10), "not dispatched");

                int msgId = Convert.ToInt32(GprsRun.Scalar("SELECT Msg_ID FROM OutboundSMS"));
                // The device acknowledges using the row's Msg_ID, truncated to ushort, as the
                // command sequence. The status then becomes 6.
                device.Send(Packets.M2MCommandAck(2, (ushort)msgId));
                Assert.True(GprsRun.Until(() => Equals(GprsRun.Scalar("SELECT Status FROM OutboundSMS"), 6), 10), "not confirmed");
            }
        }

        [Fact]
        public void M2Mv2PacketIsStoredAndAcknowledged()
        {
            using (var run = Started())
            using (var device = run.Device())
            {
                device.Send(Packets.M2Mv2(31, GprsRun.SenderId, new DateTime(2026, 3, 1, 4, 0, 0, DateTimeKind.Utc), 14.5, 121.0));
                byte[] ack = device.Receive();
                // The acknowledgement declares length 8 and carries sequence 31 in bytes 4 and 5.
                // Those six bytes are followed by their own CRC at offset 6.
                Assert.Equal(new byte[] { 0x02, 0x81, 8, 0, 31, 0 }, ack.Take(6).ToArray());
                Assert.Equal(Packets.Crc(ack, 6), BitConverter.ToUInt16(ack, 6));
                // M2Mv2 reports are stored as type 1200, again converted to the device's local
                // time.
                Assert.Equal(new DateTime(2026, 3, 1, 12, 0, 0), GprsRun.Scalar("SELECT DateTime_Actual FROM LocationReport WHERE Type = 1200"));
            }
        }

        [Fact]
        public void DeviceLogUploadLandsInDevlogsAndIsAcknowledged()
        {
            using (var run = Started())
            using (var device = run.Device())
            {
                device.Send(Packets.Framed(Encoding.ASCII.GetBytes("log start\n"), 1, 3, logType: 1));
                // Each log packet is answered with the single byte 6.
                Assert.Equal(new byte[] { 6 }, device.Receive());
                device.Send(Packets.Framed(Encoding.ASCII.GetBytes("gps fix lost\n"), 2, 2, logType: 1));
                Assert.Equal(new byte[] { 6 }, device.Receive());

                // The upload lands under devlogs/<IMEI> as exactly one APPLog_<IMEI>_*.txt file.
                // That file holds only the second packet's text.
                string file = Directory.GetFiles(Path.Combine(run.ServiceDir, "devlogs", GprsRun.Imei), "APPLog_" + GprsRun.Imei + "_*.txt").Single();
                Assert.Equal("gps fix lost\n", File.ReadAllText(file));
            }
        }

        [Fact]
        public void FirmwareIsUploadedInPacketsWithProgressOnTheFleetLink()
        {
            // Reset and construction are done by hand because the firmware must be in fw before
            // Start.
            GprsRun.ResetDatabase();
            using (var run = new GprsRun())
            {
                var firmware = new byte[1200];
                new Random(5).NextBytes(firmware);
                // The first four bytes hold the TargetDevice.T22 value; the rest are random bytes
                // from fixed seed 5, so every run sends the same image.
                BitConverter.GetBytes((uint)TargetDevice.T22).CopyTo(firmware, 0);
                run.AddFirmware("t22.fw", firmware);
                run.Start();
                using (var fleet = run.Fleet())
                using (var device = run.Device())
                {
                    device.Send(Packets.Text("Truck1: fw,start", 1));
                    var received = new MemoryStream();
                    for (int n = 0; n < 3; n++)
                    {
                        byte[] packet = device.Receive();
                        while (packet[0] != 'F') packet = device.Receive();   // the report's ack comes between
                        // Firmware packet layout: packet index from 0 at offset 2, packet count at
                        // 4, data length at 6, data from offset 8, and the CRC of the data right
                        // after it. The 1200 bytes arrive as 3 packets.
                        Assert.Equal(n, BitConverter.ToUInt16(packet, 2));
                        Assert.Equal(3, BitConverter.ToUInt16(packet, 4));
                        int length = BitConverter.ToUInt16(packet, 6);
                        Assert.Equal(Packets.Crc(packet.Skip(8).Take(length).ToArray()), BitConverter.ToUInt16(packet, 8 + length));
                        received.Write(packet, 8, length);
                        // The next packet is requested with unframed text, "fw,next," followed by
                        // the packet number.
                        device.Send("fw,next," + (n + 1));
                    }
                    Assert.Equal(firmware, received.ToArray());
                    // Progress arrives on the fleet link as "upg|<sender>::t22.fw|k/3,", and the
                    // test reads until it sees 3/3.
                    string progress = fleet.ReceiveUntil("|3/3,");
                    Assert.Contains("upg|" + GprsRun.SenderId + "::t22.fw|1/3,", progress);
                    Assert.Contains("upg|" + GprsRun.SenderId + "::t22.fw|3/3,", progress);
                }
            }
        }

        [Fact]
        public void UnknownDeviceIsAddedOnItsThirdMessage()
        {
            using (var run = Started("automatic_add", "1", "max_unknown_device_message_count", "5"))
            using (var device = run.Device())
            {
                string report = "Van9: Parked, Makati, Metro Manila, PH, 14.554729, 121.024445, 10:15:30 Dec 18";
                // Sender 87654321 has no device row. Its first two reports get no reply within 1.5
                // seconds and add no Device row.
                for (ushort i = 1; i <= 2; i++)
                {
                    device.Send(Packets.Text(report, i, 87654321));
                    Assert.Null(device.Receive(1500));
                    Assert.Null(GprsRun.Scalar("SELECT ID FROM Device WHERE Name = '87654321'"));
                }
                device.Send(Packets.Text(report, 3, 87654321));
                // The added device is named after the sender id, and its IMEI is 00087654321.
                Assert.True(GprsRun.Until(() => GprsRun.Scalar("SELECT IMEI FROM Device WHERE Name = '87654321'") as string == "00087654321", 10));
            }
        }

        [Fact]
        public void LtfrbPacketIsDroppedByTheExpiryCheck()
        {
            using (var run = Started("auto_add_unknown_ltfrb_device", "1"))
            using (var device = run.Device())
            {
                // The test device is given LTFRB id LT1, the id the unframed text packet below
                // carries.
                GprsRun.Exec("UPDATE Device SET LTFRB_ID = 'LT1'");
                device.Send("ID#LT1+TM#10:15:30+DT#2026-03-01+LT#14.5+LN#121.0+AT#10+SP#40+CO#90");
                // The unframed text gets no reply within 2 seconds. The following ping shows the
                // connection is still open, and no report is stored.
                Assert.Null(device.Receive(2000));
                device.Send(Packets.Framed(Encoding.ASCII.GetBytes("PING"), 1));
                Assert.Equal("gprs,ack,ping", device.ReceiveText());
                Assert.Equal(0, GprsRun.Scalar("SELECT COUNT(*) FROM LocationReport"));
            }
        }

        [Fact]
        public void ReportEnteringAnAssignedZoneWritesTheTransactionAndZoneReport()
        {
            int devId = GprsRun.ResetDatabase();
            // The zone, its single point and its assignment to the device are inserted before the
            // server starts. The point lies a fraction of a thousandth of a degree from the
            // report's position.
            GprsRun.Exec("INSERT INTO Zone (ZoneName, ZoneRadius, DateTimeCreated) VALUES ('Office', 1.0, GETDATE())");
            object zoneId = GprsRun.Scalar("SELECT ID FROM Zone");
            GprsRun.Exec("INSERT INTO ZonePoints (ZoneID, Latitude, Longitude) VALUES (@p0, 14.5547, 121.0244)", zoneId);
            GprsRun.Exec("INSERT INTO RL_Zone_Device (ZoneID, DeviceID, AssignType) VALUES (@p0, @p1, 0)", zoneId, devId);
            using (var run = new GprsRun())
            {
                run.Start();
                using (var device = run.Device())
                {
                    device.Send(Packets.Text(Moving, 2));
                    Assert.Equal("gprs,ack,2", device.ReceiveText());
                    // Waits for both the type 16 zone report and its transaction row before
                    // reading them.
                    Assert.True(GprsRun.Until(() => Equals(GprsRun.Scalar("SELECT COUNT(*) FROM LocationReport WHERE Type = 16"), 1)
                        && GprsRun.Scalar("SELECT ReportID FROM RL_Zone_LocationReport_Transaction") != null, 15), run.MainLog);
                    var transaction = GprsRun.Rows("SELECT ZoneID, ZoneType, ReportID FROM RL_Zone_LocationReport_Transaction").Single();
                    Assert.Equal(zoneId, transaction[0]);
                    Assert.Equal(1, transaction[1]);   // entered
                    Assert.Equal(GprsRun.Scalar("SELECT ID FROM LocationReport WHERE Type = 16"), transaction[2]);
                }
            }
        }

        [Fact]
        public void CustomAlarmTurnsOnAndOffWithTheConfiguredReports()
        {
            using (var run = Started("custom_alarm_enable", "1"))
            using (var device = run.Device())
            {
                // With custom_alarm_enable set, ignition on is stored as type 2000 "Custom Alarm:
                // On" and ignition off as type 2001 "Custom Alarm: Off".
                device.Send(Packets.Text("Truck1: Ignition On detected, Makati, Metro Manila, PH, 14.554729, 121.024445, N 0 km/h, 10:00:00 Dec 18", 2));
                Assert.Equal("gprs,ack,2", device.ReceiveText());
                Assert.True(GprsRun.Until(() => Equals(GprsRun.Scalar("SELECT HeaderString FROM LocationReport WHERE Type = 2000"), "Custom Alarm: On"), 10), run.MainLog);

                device.Send(Packets.Text("Truck1: Ignition Off detected, Makati, Metro Manila, PH, 14.554729, 121.024445, N 0 km/h, 10:30:00 Dec 18", 3));
                Assert.Equal("gprs,ack,3", device.ReceiveText());
                Assert.True(GprsRun.Until(() => Equals(GprsRun.Scalar("SELECT HeaderString FROM LocationReport WHERE Type = 2001"), "Custom Alarm: Off"), 10), run.MainLog);
            }
        }

        [Fact]
        public void DrivingOutsideTheScheduleRaisesTheScheduledDrivingAlert()
        {
            using (var run = Started("scheduled_driving_enable", "1"))
            {
                // driving allowed today 08:00-09:00 and 12:00-13:00 only (day 0 is Monday); the report is from 07:30,
                // before the day's first range: the closing range runs to next week's 08:00
                DateTime today = DateTime.Today;
                // DayOfWeek counts from Sunday as 0, and (d + 6) % 7 makes Monday 0. For example,
                // Sunday gives (0 + 6) % 7 = 6 and Monday gives (1 + 6) % 7 = 0.
                int day = ((int)today.DayOfWeek + 6) % 7;
                // Formats today as an abbreviated month name and a day, so the report falls on
                // today in the invariant culture.
                string date = today.ToString("MMM d", System.Globalization.CultureInfo.InvariantCulture);
                GprsRun.Exec("UPDATE Device SET OtherSettings = @p0", "{\"IsScheduledDrivingEnabled\":true,\"TimeRanges\":[{\"Start\":\"" + day + ".08:00:00\",\"End\":\"" + day + ".09:00:00\"},{\"Start\":\"" + day + ".12:00:00\",\"End\":\"" + day + ".13:00:00\"}]}");
                using (var device = run.Device())
                {
                    device.Send(Packets.Text(Moving_At("07:30:00").Replace("Dec 18", date), 2));
                    Assert.Equal("gprs,ack,2", device.ReceiveText());
                    Assert.True(GprsRun.Until(() => Equals(GprsRun.Scalar("SELECT HeaderString FROM LocationReport WHERE Type = 2002"), "Scheduled Driving Alert: On"), 10), run.MainLog);
                }

                // allowed 06:00-22:00 every day (given also as 06:00-09:00, the same start): a week of reports inside it on
                // one connection raise nothing, 23:00 does
                string daily = string.Join(",", Enumerable.Range(0, 7).Select(d => "{\"Start\":\"" + d + ".06:00:00\",\"End\":\"" + d + ".09:00:00\"},{\"Start\":\"" + d + ".06:00:00\",\"End\":\"" + d + ".22:00:00\"}"));
                GprsRun.Exec("UPDATE Device SET OtherSettings = @p0", "{\"IsScheduledDrivingEnabled\":true,\"TimeRanges\":[" + daily + "]}");
                using (var device = run.Device())
                {
                    // Eight reports from 10:00 to 10:07 (sequences 10 to 17) all fall inside the
                    // allowed range. Only the 23:00 report falls outside it.
                    for (ushort i = 0; i < 8; i++)
                    {
                        device.Send(Packets.Text(Moving_At("10:0" + i + ":00").Replace("Dec 18", date), (ushort)(10 + i)));
                        Assert.Equal("gprs,ack," + (10 + i), device.ReceiveText());
                    }
                    device.Send(Packets.Text(Moving_At("23:00:00").Replace("Dec 18", date), 20));
                    Assert.Equal("gprs,ack,20", device.ReceiveText());
                    // Two type 2002 rows are expected: the 07:30 alert from the first part, and
                    // the 23:00 alert.
                    Assert.True(GprsRun.Until(() => Equals(GprsRun.Scalar("SELECT COUNT(*) FROM LocationReport WHERE Type = 2002"), 2), 10), run.MainLog);
                    // The pause lets any late extra alert arrive before the latest alert time and
                    // the count are checked again.
                    System.Threading.Thread.Sleep(2000);
                    Assert.Equal(new TimeSpan(23, 0, 0), ((DateTime)GprsRun.Scalar("SELECT MAX(DateTime_Actual) FROM LocationReport WHERE Type = 2002")).TimeOfDay);
                    Assert.Equal(2, GprsRun.Scalar("SELECT COUNT(*) FROM LocationReport WHERE Type = 2002"));
                }
            }
        }

        [Fact]
        public void OdometerPastTheLimitRaisesOneOdometerAlert()
        {
            using (var run = Started("odometer_alarm_enable", "1"))
            using (var device = run.Device())
            {
                // The limit is 100.0 km. The report's 150000 metres reads as "150.0 km", which is
                // past the limit.
                GprsRun.Exec("UPDATE Device SET OtherSettings = @p0", "{\"IsOdometerLimitEnabled\":true,\"OdometerLimit\":100.0}");
                device.Send(Packets.M2MReport1001(7, DateTime.UtcNow.AddMinutes(-5), "", "0000000000000000", 0, 150000));
                Assert.NotNull(device.Receive());
                Assert.True(GprsRun.Until(() => Equals(GprsRun.Scalar("SELECT HeaderString FROM LocationReport WHERE Type = 0 AND AlertFlag = 1"), "Odometer Alert"), 10), run.MainLog);
                Assert.Contains("Odometer is now 150.0 km", (string)GprsRun.Scalar("SELECT Info_Details FROM InfoReport"));
                // After alerting, the server turns the limit off by writing IsOdometerLimitEnabled
                // false into the device's OtherSettings.
                Assert.True(GprsRun.Until(() => ((string)GprsRun.Scalar("SELECT OtherSettings FROM Device")).Contains("\"IsOdometerLimitEnabled\":false"), 10), run.MainLog);

                // a second report past the limit on the same connection raises no second alert
                device.Send(Packets.M2MReport1001(8, DateTime.UtcNow.AddMinutes(-4), "", "0000000000000000", 0, 160000));
                Assert.NotNull(device.Receive());
                // Waits for the second report's odometer row, so the alert count below is taken
                // after that report was processed.
                Assert.True(GprsRun.Until(() => Equals(GprsRun.Scalar("SELECT COUNT(*) FROM DeviceOdometer"), 2), 10), run.MainLog);
                System.Threading.Thread.Sleep(2000);
                Assert.Equal(1, GprsRun.Scalar("SELECT COUNT(*) FROM LocationReport WHERE Type = 0 AND AlertFlag = 1"));
            }
        }

        [Fact]
        public void TextReportWithTheTemperatureLiteralStoresItsSensorValue()
        {
            // These settings set the literal keys, so "Temp:" in the status text is read as a
            // sensor value.
            using (var run = Started("tempsensor_literals", "Temp", "tempsensor_alarm_literals", "Temp Alarm"))
            using (var device = run.Device())
            {
                device.Send(Packets.Text("Truck1: Status, GPS: 9%, GSM: 80%, GPRS: On, Battery: 100%, Temp: 4.5 C (28FF4A1B02000012), Reports: 0, 14.554729, 121.024445, 10:15:30 Dec 18", 2));
                Assert.Equal("gprs,ack,2", device.ReceiveText());
                Assert.True(GprsRun.Until(() => GprsRun.Scalar("SELECT r.SensorValue FROM RL_LocationReport_TempSensor r JOIN TempSensor t ON t.ID = r.SensorID WHERE t.SensorID = '28FF4A1B02000012'") != null, 10), run.MainLog);
                // The 4.5 reading is stored as 450, that is, multiplied by 100.
                Assert.Equal(450.0, Convert.ToDouble(GprsRun.Scalar("SELECT r.SensorValue FROM RL_LocationReport_TempSensor r JOIN LocationReport l ON l.ID = r.ReportID WHERE l.Type = 0")));
            }
        }

        [Fact]
        public void AlertReportSendsItsMailThroughSmtp()
        {
            using (var smtp = new SmtpSink())
            {
                GprsRun.ResetDatabase();
                // The device's Alerts value begins with 12, the type the Moving report is stored
                // as, followed by a recipient.
                GprsRun.Exec("UPDATE Device SET Alerts = '12|ops@example.com'");
                // The type 4 row holds host, account, password, port and a boolean separated by
                // semicolons, with the host and port pointing at the local SmtpSink.
                GprsRun.Exec("INSERT INTO GlobalSettings (AppSettingsType, AppSettingsValue, CurrentValue) VALUES (4, 1, @p0)", "127.0.0.1;gprs@example.com;secret;" + smtp.Port + ";false");
                using (var run = new GprsRun())
                {
                    run.Start();
                    using (var device = run.Device())
                    {
                        device.Send(Packets.Text(Moving, 2));
                        // The wait for the acknowledgement is longer here than the 20-second
                        // default.
                        Assert.Equal("gprs,ack,2", device.ReceiveText(30000));
                        Assert.True(GprsRun.Until(() => smtp.All.Contains("Alert: (Moving) Truck1"), 10), run.MainLog);
                        Assert.Equal(true, GprsRun.Scalar("SELECT AlertFlag FROM LocationReport"));
                    }
                }
            }
        }

        [Fact]
        public void StoredReportIsPublishedToRabbitMq()
        {
            // Requires a RabbitMQ broker on loopback with the guest account. The queue is purged
            // first so that BasicGet returns only this run's message.
            var factory = new RabbitMQ.Client.ConnectionFactory { HostName = "127.0.0.1", UserName = "guest", Password = "guest" };
            using (var mq = factory.CreateConnection())
            using (var channel = mq.CreateModel())
            {
                channel.QueuePurge("zone_in_queue");
                using (var run = Started("mq_enabled", "1"))
                using (var device = run.Device())
                {
                    Assert.True(GprsRun.Until(() => run.MainLog.Contains("Service started successfully"), 10));
                    System.Threading.Thread.Sleep(2000);   // the channel is opened beside the start
                    device.Send(Packets.Text(Moving, 2));
                    Assert.Equal("gprs,ack,2", device.ReceiveText());

                    RabbitMQ.Client.BasicGetResult message = null;
                    // With autoAck set to true, the message is removed from the queue as it is
                    // read.
                    Assert.True(GprsRun.Until(() => (message = channel.BasicGet("zone_in_queue", true)) != null, 10), run.MainLog);
                    var json = Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(message.Body.ToArray()));
                    Assert.Equal(GprsRun.Imei, (string)json["IMEI"]);
                    // timeStamp is the report's Generated_Utc formatted to whole seconds.
                    Assert.Equal(((DateTime)GprsRun.Scalar("SELECT Generated_Utc FROM LocationReport")).ToString("yyyy-MM-dd HH:mm:ss"), (string)json["timeStamp"]);
                    Assert.Equal("14.554729", (string)json["latitude"]);
                    Assert.Equal(12, (int)json["data"]["Type"]);
                }
            }
        }

        // ---- packet rules ----

        [Fact]
        public void Crc16CcittHasTheStandardCheckValue()
        {
            // "123456789" gives 0x29B1 and 0x31C3, the standard CRC-16 check values for start
            // values 0xFFFF and 0.
            Assert.Equal(0x29B1, new Crc16Ccitt(InitialCrcValue.NonZero1).ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(0x31C3, new Crc16Ccitt(InitialCrcValue.Zeros).ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void M1DataValidityFollowsHeaderLengthAndCrc()
        {
            byte[] good = Packets.Text(Moving, 9);
            var data = new M1Data(good, 4);
            Assert.True(data.IsValid);
            // The sender id comes back as the decimal string of the header's uint.
            Assert.Equal("12345678", data.SenderID);
            Assert.Equal(9u, data.SequenceNumber);
            Assert.True(data.NeedConfirmation);
            Assert.Equal(Moving, data.PayloadString);   // " EOF" is the terminator, not the text
            Assert.Equal(" EOF", Encoding.ASCII.GetString(data.BytesTerminator));

            // With only the checksum wrong, the header and length checks pass but IsValid is
            // false.
            var badCrc = new M1Data(Packets.Framed(Encoding.ASCII.GetBytes(Moving), 9, badCrc: true), 4);
            Assert.True(badCrc.IsValidHeader && badCrc.IsValidPacketLength);
            Assert.False(badCrc.IsValid);

            // The first 40 bytes of a longer packet have a valid header but the wrong length,
            // which is the case of a packet still arriving in parts.
            var part = new M1Data(good.Take(40).ToArray(), 4);
            Assert.True(part.IsValidHeader);
            Assert.False(part.IsValidPacketLength);

            // Thirty 'x' bytes pass neither the protocol check nor the header check.
            var junk = new M1Data(Encoding.ASCII.GetBytes(new string('x', 30)), 4);
            Assert.False(junk.IsValidProtocol || junk.IsValidHeader);
            // Four bytes are fewer than a header, and the constructor throws FormatException
            // instead of returning an invalid packet.
            Assert.Throws<FormatException>(() => new M1Data(Encoding.ASCII.GetBytes("PING"), 4));
        }

        [Fact]
        public void M2MFieldsAreReadByNameFromTheFormatsFile()
        {
            // Loads the formats from the build's copy of M2MFormats.txt; the lookups on M2M fields
            // below come after it.
            M2MParser.LoadFormats(Path.Combine(GprsRun.BuildDir, "M2MFormats.txt"));
            var data = new M1Data(Packets.M2MReport1001(3, new DateTime(2026, 3, 1, 4, 0, 0, DateTimeKind.Utc), "DRV7", "28FF0011223344AA", -125, 42), 4);
            Assert.True(data.IsM2MFormat);
            Assert.Equal((ushort)1001, data.GetM2MFieldValue("msg_id"));
            // 14.554729 × 1e7 = 145547290, the integer the packet carries.
            Assert.Equal(145547290, data.GetM2MFieldValue("latitude"));
            Assert.Equal("DRV7", data.GetM2MFieldValue("driver_id"));
            Assert.Equal("28FF0011223344AA", data.GetM2MFieldValue("sensor1_id"));
            Assert.Equal((short)-125, data.GetM2MFieldValue("sensor1_value"));
            Assert.Equal(42u, data.GetM2MFieldValue("odometer_data"));
            Assert.Null(data.GetM2MField("no_such_field"));

            // Payload protocol 777 has no format, so the packet is still flagged as M2M but has no
            // fields.
            var unknown = new M1Data(Packets.Framed(new byte[10], 3, 777), 4);
            Assert.True(unknown.IsM2MFormat);
            Assert.Null(unknown.M2MDataFields);
        }

        [Fact]
        public void PacketPartsAreJoinedOnlyWithinTheWaitTime()
        {
            using (var run = Started("wait_packet_parts_seconds", "3"))
            using (var device = run.Device())
            {
                byte[] packet = Packets.Text(Moving, 2);
                // Thirty bytes are less than the whole packet, so nothing comes back within a
                // second. The remainder then completes the packet and it is acknowledged.
                device.Send(packet.Take(30).ToArray());
                Assert.Null(device.Receive(1000));
                device.Send(packet.Skip(30).ToArray());
                Assert.Equal("gprs,ack,2", device.ReceiveText());

                packet = Packets.Text(Moving_At("10:20:00"), 3);
                device.Send(packet.Take(30).ToArray());
                // The 4.5-second gap exceeds the 3-second part wait, so the parts are not joined.
                // The remainder alone gets a nack, and only the first report is stored.
                System.Threading.Thread.Sleep(4500);
                device.Send(packet.Skip(30).ToArray());
                Assert.Equal("gprs,nack", device.ReceiveText());
                Assert.Equal(1, GprsRun.Scalar("SELECT COUNT(*) FROM LocationReport"));
            }
        }
    }
}
