/*
 * Sets up one isolated GPRS server instance for a test. Each instance gets a temp folder holding a
 * copy of the Debug build, fresh device and fleet ports, and a log listener port, all written into
 * the copy's config before Start launches mono-service. The database is shared by every run. The
 * static Migrated field ensures M1FleetV3 exists before first use, and ResetDatabase empties it
 * between runs. The call order is: ResetDatabase, construct, optionally AddFirmware, Start, talk
 * through Client connections, then Dispose, which stops the process and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Pelvotra.M1.Tests.GprsServer
{
    /// <summary>
    /// One run of the GPRS server under mono-service, from a copy of its build folder with its
    /// own config and ports, against the SQL Server stand-in (database M1FleetV3, made by the CLI's
    /// RunDbMigrations where it is missing; the test classes run one after another).
    /// </summary>
    public sealed class GprsRun : ServiceRun, IDisposable
    {
        /// <summary>
        /// Imei is the IMEI of the Device row that ResetDatabase inserts. SenderId is the sender
        /// that Packets writes into each framed header by default.
        /// </summary>
        public const string DbName = "M1FleetV3";
        public const string Imei = "356000012345678";
        public const uint SenderId = 12345678;

        /// <summary>
        /// This static initializer runs Migrate. The constructor and ResetDatabase both read the
        /// field, which guarantees the database exists before either of them touches it.
        /// </summary>
        private static readonly object Migrated = Migrate();

        /// <summary>
        /// Each run gets its own folder under the temp path with an eight-hex-character suffix.
        /// This keeps the logs, archive, lock file and service copy separate from every other run.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "m1gprs-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        /// <summary>
        /// The device listener and fleet broadcast ports are chosen when the run is constructed and
        /// written into the config below, so each run listens on its own ports.
        /// </summary>
        public readonly int DevicePort = FreePort();
        public readonly int FleetPort = FreePort();
        public readonly LogListener Log = new LogListener();
        private Process _service;

        public string ServiceDir { get { return Path.Combine(Dir, "svc"); } }

        public static string BuildDir { get { return Path.Combine(Programs.Root, "Pelvotra.M1.Gateway.GPRSServer", "bin", "Debug"); } }


        private static object Migrate()
        {
            Programs.EnsureM1FleetV3();
            return DbName;
        }

        /// <summary>Copies the build and writes its config; settings given (key, value, ...) override the defaults here.</summary>
        public GprsRun(params string[] settings)
        {
            GC.KeepAlive(Migrated);
            CopyDir(BuildDir, ServiceDir);
            // Defaults written into the copied config. The database password is stored encrypted
            // through Utility.EncryptRij with the Configuration constants, not as plain text. The
            // short outbox interval (1000 ms) and packet-part wait (3 s) keep the tests fast.
            var values = new Dictionary<string, string>
            {
                { "serverportlisten", DevicePort.ToString() },
                { "portfwddatabroadcast", FleetPort.ToString() },
                { "portlogbroadcast", Log.Port.ToString() },
                { "dumplog", Path.Combine(Dir, "logs") },
                { "archivelog", Path.Combine(Dir, "archive") },
                { "dbname", DbName },
                { "dbpassword", Pelvotra.M1.Security.Utility.EncryptRij(Programs.SaPassword, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256) },
                { "outbox_check_interval_ms", "1000" },
                { "wait_packet_parts_seconds", "3" },
            };
            // Settings are read as key and value pairs. A trailing key with no value is ignored,
            // and a key given twice keeps its last value. For example, ("automatic_add", "1",
            // "max_unknown_device_message_count", "5") overrides two entries.
            for (int i = 0; i + 1 < settings.Length; i += 2)
            {
                values[settings[i]] = settings[i + 1];
            }
            string config = Path.Combine(ServiceDir, "Pelvotra.M1.Gateway.GPRSServer.exe.config");
            var xml = new XmlDocument();
            xml.Load(config);
            foreach (var kv in values)
            {
                // Every key, whether a default or an override, must already exist as an add
                // element under appSettings. A missing key leaves node null and SetAttribute
                // throws, so an override cannot introduce a new setting.
                var node = (XmlElement)xml.SelectSingleNode("/configuration/appSettings/add[@key='" + kv.Key + "']");
                node.SetAttribute("value", kv.Value);
            }
            xml.Save(config);
        }

        /// <summary>Empties the tables the runs fill and adds the test device (Truck1, Asia/Manila).</summary>
        public static int ResetDatabase()
        {
            GC.KeepAlive(Migrated);
            foreach (string table in new[] { "RL_Zone_LocationReport_Transaction", "RL_Zone_Device", "ZonePoints", "Zone", "RL_LocationReport_TempSensor", "TempSensor",
                "M2M_ReportCompact", "MainReport", "InfoReport", "TripReport", "DeviceLatestReport", "DeviceOdometer", "LocationReport", "DeviceDriver",
                "OutboundSMS", "SysLogs", "RL_Modem_Device", "Device" })
            {
                // The tables are emptied in the listed order, with Device last after every table
                // listed before it.
                Exec("DELETE FROM " + table);
            }
            // Also removes the GlobalSettings rows of type 4, the type the SMTP test inserts its
            // mail server under, so that setting does not carry over into later runs.
            Exec("DELETE FROM GlobalSettings WHERE AppSettingsType = 4");
            Exec("INSERT INTO Device (IMEI, Name, Password, Mobile_No, Firmware, DateTimeCreated, DateTimeLastModified, Enabled, Flag, DeviceType, CommMedium, TimeZone) " +
                 "VALUES (@p0, 'Truck1', '0000', '+15550009999', '1.0.9', @p1, @p1, 1, 1, 2, 1, 'Asia/Manila')", Imei, new DateTime(2026, 1, 1, 8, 0, 0));
            // The device row is recreated on every reset, so its ID changes. It is read back by
            // IMEI and returned for tests that query by Device_ID.
            return Convert.ToInt32(Scalar("SELECT ID FROM Device WHERE IMEI = @p0", Imei));
        }

        /// <summary>Puts a firmware file in the copy's fw/ folder (before Start).</summary>
        public void AddFirmware(string name, byte[] content)
        {
            // The fw folder must already exist in the build output; WriteAllBytes does not create
            // it.
            File.WriteAllBytes(Path.Combine(ServiceDir, "fw", name), content);
        }

        /// <summary>Starts the service with mono-service in the foreground and waits until it runs (ServerComponent 1003 = 2, listener up).</summary>
        public void Start()
        {
            // --no-daemon keeps mono-service in the foreground as this process's child. -l puts
            // the lock file inside the run folder, and -d makes the copied build the service's
            // directory.
            var info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(Dir, "svc.lock") + " -d:" + ServiceDir + " Pelvotra.M1.Gateway.GPRSServer.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = ServiceDir,
            };
            // MONO_IOMAP=all makes Mono resolve paths case-insensitively and accept backslashes,
            // so Windows-style paths resolve on Linux.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            _service = Process.Start(info);
            // The service counts as ready only when both conditions hold: the ServerComponent row
            // for 1003 reads 2, and a TCP connect to the device port succeeds. These are polled
            // for up to 60 seconds.
            if (!Until(() => Equals(Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1003"), 2) && Accepts(DevicePort), 60))
            {
                // On timeout, collects the last status seen (or the SQL error text), the listener
                // state and whether the process exited. It then kills the process and throws with
                // the main log attached.
                string seen;
                try { seen = "status " + Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1003"); } catch (SqlException e) { seen = e.Message; }
                seen += ", listener " + Accepts(DevicePort) + ", exited " + _service.HasExited;
                try { _service.Kill(); } catch { }
                throw new InvalidOperationException("GPRS server did not start (" + seen + "):\n" + MainLog);
            }
        }

        /// <summary>Stops the service as mono-service does on SIGTERM (OnStop) and waits for its end.</summary>
        public bool Stop()
        {
            // Returns false when the service was never started or has already exited, which lets
            // Dispose call Stop unconditionally.
            if (_service == null || _service.HasExited)
            {
                return false;
            }
            // SIGTERM is sent through the kill command. The return value says whether the process
            // ended within 60 seconds.
            Process.Start("kill", "-TERM " + _service.Id).WaitForExit();
            return _service.WaitForExit(60000);
        }

        /// <summary>
        /// Read through ReadShared because the running service may still hold the log file open.
        /// </summary>
        public string MainLog { get { return ReadShared(Path.Combine(Dir, "logs", "gatewaygprs.log")); } }

        public Client Device() { return new Client(DevicePort); }

        public Client Fleet() { return new Client(FleetPort); }

        public void Dispose()
        {
            // Each step is guarded separately, so one failure still lets the later steps close the
            // log listener and delete the folder. Kill is the fallback when Stop times out.
            try { Stop(); } catch { }
            try { if (_service != null && !_service.HasExited) _service.Kill(); } catch { }
            Log.Dispose();
            try { Directory.Delete(Dir, true); } catch { }
        }

        /// <summary>
        /// Probes the port by connecting and closing at once. A refused connection surfaces as
        /// SocketException and gives false.
        /// </summary>
        private static bool Accepts(int port)
        {
            try
            {
                using (var c = new TcpClient())
                {
                    c.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>A TCP connection to the device port or the fleet link.</summary>
        public sealed class Client : IDisposable
        {
            /// <summary>
            /// One TcpClient per Client, connected to loopback in the constructor. Its 10-second
            /// receive timeout applies until Receive sets its own.
            /// </summary>
            private readonly TcpClient _tcp = new TcpClient();

            public Client(int port)
            {
                _tcp.Connect(IPAddress.Loopback, port);
                _tcp.ReceiveTimeout = 10000;
            }

            public void Send(byte[] data)
            {
                _tcp.GetStream().Write(data, 0, data.Length);
            }

            public void Send(string text)
            {
                Send(Encoding.ASCII.GetBytes(text));
            }

            /// <summary>The next bytes the server sends, or null when none come in time or the server closed the connection.</summary>
            public byte[] Receive(int timeoutMs = 20000)
            {
                // The timeout is set on every call, so each call replaces whatever timeout the
                // previous one set.
                _tcp.ReceiveTimeout = timeoutMs;
                var buffer = new byte[8192];
                try
                {
                    // A single Read returns whatever has arrived, up to 8192 bytes, not one whole
                    // message. A count of 0 means the server closed, and a timeout surfaces as
                    // IOException; both return null.
                    int n = _tcp.GetStream().Read(buffer, 0, buffer.Length);
                    return n <= 0 ? null : buffer.Take(n).ToArray();
                }
                catch (IOException)
                {
                    return null;
                }
            }

            public string ReceiveText(int timeoutMs = 20000)
            {
                byte[] b = Receive(timeoutMs);
                return b == null ? null : Encoding.ASCII.GetString(b);
            }

            /// <summary>Text received until it contains what is expected (or the time is up).</summary>
            public string ReceiveUntil(string expected, int seconds = 15)
            {
                var sb = new StringBuilder();
                var end = DateTime.Now.AddSeconds(seconds);
                // Reads in one-second slices and appends until the text contains expected or the
                // deadline passes. The result can hold more than expected, or lack it on timeout.
                while (DateTime.Now < end && !sb.ToString().Contains(expected))
                {
                    string s = ReceiveText(1000);
                    if (s != null) sb.Append(s);
                }
                return sb.ToString();
            }

            /// <summary>True when the server has closed the connection.</summary>
            public bool IsClosedByServer(int seconds = 10)
            {
                var end = DateTime.Now.AddSeconds(seconds);
                while (DateTime.Now < end)
                {
                    try
                    {
                        _tcp.ReceiveTimeout = 1000;
                        // A count of 0 means the server closed the connection. Any data that does
                        // arrive is discarded and the loop keeps waiting.
                        int n = _tcp.GetStream().Read(new byte[256], 0, 256);
                        if (n <= 0) return true;
                    }
                    catch (IOException e)
                    {
                        // A TimedOut or WouldBlock socket error only means nothing arrived within
                        // the slice, so the loop tries again. Any other IOException, such as a
                        // reset, counts as closed.
                        if (!(e.InnerException is SocketException) || ((SocketException)e.InnerException).SocketErrorCode != SocketError.TimedOut && ((SocketException)e.InnerException).SocketErrorCode != SocketError.WouldBlock)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            public void Dispose()
            {
                _tcp.Close();
            }
        }
    }
}
