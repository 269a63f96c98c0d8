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
    /// One run of the GPRS server (006) under mono-service, from a copy of its build folder with its
    /// own config and ports, against the SQL Server stand-in (database M1FleetV3, made by the CLI's
    /// RunDbMigrations, which always migrates M1FleetV3; the test classes run one after another).
    /// </summary>
    public sealed class GprsRun : IDisposable
    {
        public const string DbName = "M1FleetV3";
        public const string Imei = "356000012345678";
        public const uint SenderId = 12345678;

        private static readonly object Migrated = Migrate();

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "m1gprs-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly int DevicePort = FreePort();
        public readonly int FleetPort = FreePort();
        public readonly LogListener Log = new LogListener();
        private Process _service;

        public string ServiceDir { get { return Path.Combine(Dir, "svc"); } }

        public static string BuildDir { get { return Path.Combine(Programs.Root, "006_PelvotraM1GatewayGPRSServer", "bin", "Debug"); } }

        public static string ConnectionString
        {
            get { return "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=sa;Password=" + Programs.SaPassword + ";Connect Timeout=30"; }
        }

        private static object Migrate()
        {
            string output;
            Programs.Run(Programs.Cli, "-t RunDbMigrations -D " + DbName + " " + Programs.DbArgs, out output);
            return output;
        }

        /// <summary>Copies the build and writes its config; settings given (key, value, ...) override the defaults here.</summary>
        public GprsRun(params string[] settings)
        {
            GC.KeepAlive(Migrated);
            CopyDir(BuildDir, ServiceDir);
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
            for (int i = 0; i + 1 < settings.Length; i += 2)
            {
                values[settings[i]] = settings[i + 1];
            }
            string config = Path.Combine(ServiceDir, "Pelvotra.M1.Gateway.GPRSServer.exe.config");
            var xml = new XmlDocument();
            xml.Load(config);
            foreach (var kv in values)
            {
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
                Exec("DELETE FROM " + table);
            }
            Exec("DELETE FROM GlobalSettings WHERE AppSettingsType = 4");
            Exec("INSERT INTO Device (IMEI, Name, Password, Mobile_No, Firmware, DateTimeCreated, DateTimeLastModified, Enabled, Flag, DeviceType, CommMedium, TimeZone) " +
                 "VALUES (@p0, 'Truck1', '0000', '+15550009999', '1.0.9', @p1, @p1, 1, 1, 2, 1, 'Asia/Manila')", Imei, new DateTime(2026, 1, 1, 8, 0, 0));
            return Convert.ToInt32(Scalar("SELECT ID FROM Device WHERE IMEI = @p0", Imei));
        }

        /// <summary>Puts a firmware file in the copy's fw/ folder (before Start).</summary>
        public void AddFirmware(string name, byte[] content)
        {
            File.WriteAllBytes(Path.Combine(ServiceDir, "fw", name), content);
        }

        /// <summary>Starts the service with mono-service in the foreground and waits until it runs (ServerComponent 1003 = 2, listener up).</summary>
        public void Start()
        {
            var info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(Dir, "svc.lock") + " -d:" + ServiceDir + " Pelvotra.M1.Gateway.GPRSServer.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = ServiceDir,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            _service = Process.Start(info);
            if (!Until(() => Equals(Scalar("SELECT CurrentStatus FROM ServerComponent WHERE SystemServerID = 1003"), 2) && Accepts(DevicePort), 60))
            {
                throw new InvalidOperationException("GPRS server did not start:\n" + MainLog);
            }
        }

        /// <summary>Stops the service as mono-service does on SIGTERM (OnStop) and waits for its end.</summary>
        public bool Stop()
        {
            if (_service == null || _service.HasExited)
            {
                return false;
            }
            Process.Start("kill", "-TERM " + _service.Id).WaitForExit();
            return _service.WaitForExit(60000);
        }

        public string MainLog { get { return ReadShared(Path.Combine(Dir, "logs", "gatewaygprs.log")); } }

        public Client Device() { return new Client(DevicePort); }

        public Client Fleet() { return new Client(FleetPort); }

        public void Dispose()
        {
            try { Stop(); } catch { }
            try { if (_service != null && !_service.HasExited) _service.Kill(); } catch { }
            Log.Dispose();
            try { Directory.Delete(Dir, true); } catch { }
        }

        // ---- database ----

        public static object Scalar(string sql, params object[] args)
        {
            using (var con = new SqlConnection(ConnectionString))
            using (var cmd = Command(con, sql, args))
            {
                con.Open();
                object o = cmd.ExecuteScalar();
                return o == DBNull.Value ? null : o;
            }
        }

        public static void Exec(string sql, params object[] args)
        {
            using (var con = new SqlConnection(ConnectionString))
            using (var cmd = Command(con, sql, args))
            {
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public static List<object[]> Rows(string sql, params object[] args)
        {
            var rows = new List<object[]>();
            using (var con = new SqlConnection(ConnectionString))
            using (var cmd = Command(con, sql, args))
            {
                con.Open();
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row.Select(v => v == DBNull.Value ? null : v).ToArray());
                    }
                }
            }
            return rows;
        }

        private static SqlCommand Command(SqlConnection con, string sql, object[] args)
        {
            var cmd = new SqlCommand(sql, con);
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return cmd;
        }

        // ---- helpers ----

        public static bool Until(Func<bool> condition, int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                try
                {
                    if (condition()) return true;
                }
                catch (SqlException) { }
                Thread.Sleep(250);
            }
            return condition();
        }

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

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string ReadShared(string path)
        {
            if (!File.Exists(path)) return string.Empty;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var r = new StreamReader(fs))
            {
                return r.ReadToEnd();
            }
        }

        private static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
            {
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            }
            foreach (string d in Directory.GetDirectories(from))
            {
                CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
            }
        }

        /// <summary>A TCP connection to the device port or the fleet link.</summary>
        public sealed class Client : IDisposable
        {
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
                _tcp.ReceiveTimeout = timeoutMs;
                var buffer = new byte[8192];
                try
                {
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
                        int n = _tcp.GetStream().Read(new byte[256], 0, 256);
                        if (n <= 0) return true;
                    }
                    catch (IOException e)
                    {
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

        /// <summary>A plain SMTP receiver on loopback: keeps the mails it is given.</summary>
        public sealed class SmtpSink : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly List<string> _mails = new List<string>();

            public SmtpSink()
            {
                _listener.Start();
                new Thread(() =>
                {
                    while (true)
                    {
                        TcpClient c;
                        try { c = _listener.AcceptTcpClient(); } catch { return; }
                        new Thread(() => Serve(c)) { IsBackground = true }.Start();
                    }
                }) { IsBackground = true }.Start();
            }

            public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

            public string All { get { lock (_mails) return string.Join("\n", _mails); } }

            private void Serve(TcpClient client)
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var r = new StreamReader(stream, Encoding.ASCII);
                    var w = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    w.WriteLine("220 localhost");
                    string line;
                    while ((line = r.ReadLine()) != null)
                    {
                        string u = line.ToUpperInvariant();
                        if (u.StartsWith("DATA"))
                        {
                            w.WriteLine("354 end with .");
                            var mail = new StringBuilder();
                            while ((line = r.ReadLine()) != null && line != ".") mail.AppendLine(line);
                            lock (_mails) _mails.Add(mail.ToString());
                            w.WriteLine("250 queued");
                        }
                        else if (u.StartsWith("QUIT"))
                        {
                            w.WriteLine("221 bye");
                            return;
                        }
                        else
                        {
                            w.WriteLine("250 ok");
                        }
                    }
                }
            }

            public void Dispose() { _listener.Stop(); }
        }

        /// <summary>Listens where the service broadcasts its log lines and keeps what arrives.</summary>
        public sealed class LogListener : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly StringBuilder _text = new StringBuilder();
            private volatile bool _stopped;

            public LogListener()
            {
                _listener.Start();
                new Thread(Accept) { IsBackground = true }.Start();
            }

            public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

            public string Text { get { lock (_text) return _text.ToString(); } }

            private void Accept()
            {
                while (!_stopped)
                {
                    TcpClient c;
                    try { c = _listener.AcceptTcpClient(); } catch { return; }
                    new Thread(() =>
                    {
                        var buffer = new byte[4096];
                        try
                        {
                            int n;
                            while ((n = c.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                            {
                                lock (_text) _text.Append(Encoding.UTF8.GetString(buffer, 0, n));
                            }
                        }
                        catch { }
                    }) { IsBackground = true }.Start();
                }
            }

            public void Dispose()
            {
                _stopped = true;
                _listener.Stop();
            }
        }
    }
}
