/*
 * Gives the service tests their shared helpers: short-lived ADO.NET calls against M1FleetV3 on the
 * local SQL Server, polling, port and file utilities, and two loopback TCP sinks that collect what
 * a running service sends out. Each database helper opens and closes its own connection per call
 * and binds its arguments by position as @p0, @p1 and so on, so the SQL text must name its
 * parameters that way. SmtpSink and LogListener each bind a port chosen by the OS when constructed
 * and accept connections on background threads. Read Port after construction, give it to the
 * service, and read Mails, All or Text once the service has had time to send. Both sinks guard
 * their collected text with a lock, because every connection is served on its own thread.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Pelvotra.M1.Tests
{
    /// <summary>What the runs of the services under mono-service share: the database M1FleetV3 on the SQL Server stand-in, waits, ports and files.</summary>
    public abstract class ServiceRun
    {
        public static string ConnectionString
        {
            // The string is rebuilt on every access from Programs.SaPassword, so it follows
            // M1_SA_PASSWORD when that is set; the 30-second connect timeout covers a slow
            // database start.
            get { return "Data Source=127.0.0.1;Initial Catalog=M1FleetV3;User ID=sa;Password=" + Programs.SaPassword + ";Connect Timeout=30"; }
        }

        // ---- database ----

        public static object Scalar(string sql, params object[] args)
        {
            using (var con = new SqlConnection(ConnectionString))
            using (var cmd = Command(con, sql, args))
            {
                con.Open();
                object o = cmd.ExecuteScalar();
                // DBNull is turned into null, so callers test a NULL column with null; a query
                // that returns no rows also gives null from ExecuteScalar.
                return o == DBNull.Value ? null : o;
            }
        }

        public static int Exec(string sql, params object[] args)
        {
            using (var con = new SqlConnection(ConnectionString))
            using (var cmd = Command(con, sql, args))
            {
                con.Open();
                return cmd.ExecuteNonQuery();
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
                        // GetValues fills the array in column order; each DBNull is then mapped to
                        // null, as in Scalar, so every row comes back as plain objects.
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
                // Names follow argument order, e.g. Scalar("SELECT Name FROM Device WHERE ID =
                // @p0", 42) binds 42 to @p0; a null argument is sent as SQL NULL through
                // DBNull.Value.
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return cmd;
        }

        // ---- helpers ----

        public static bool Until(Func<bool> condition, int seconds)
        {
            // Polls every 250 ms until the deadline: seconds = 5 gives about 20 attempts. An
            // exception from the condition counts as false while waiting, but the last check after
            // the deadline is outside the try, so its exception reaches the caller.
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                try { if (condition()) return true; } catch { }
                Thread.Sleep(250);
            }
            return condition();
        }

        public static int FreePort(SocketType type = SocketType.Stream, ProtocolType protocol = ProtocolType.Tcp)
        {
            using (var s = new Socket(AddressFamily.InterNetwork, type, protocol))
            {
                // Binding to port 0 lets the OS pick an unused port, which is read back before the
                // socket is closed and the port released again.
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        internal static string ReadShared(string path)
        {
            // A missing file gives an empty string rather than an exception, so a caller can poll
            // a log before the service has created it.
            if (!File.Exists(path)) return string.Empty;
            // ReadWrite and Delete sharing lets the file be read while the service still has it
            // open for writing, or deletes or renames it.
            using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var r = new StreamReader(s))
            {
                return r.ReadToEnd();
            }
        }

        internal static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            // Files are overwritten in place, and subfolders are copied by recursion, so the whole
            // tree under from is mirrored into to.
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
            foreach (string d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }


    /// <summary>Takes the mails an SMTP client sends to it (test side of the notification e-mails).</summary>
    public sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 on loopback: the OS assigns the port, which Port reads from LocalEndpoint once
        /// the listener has started.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Mails = new List<string>();
        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public SmtpSink()
        {
            _listener.Start();
            // The accept loop runs until Dispose stops the listener, which makes AcceptTcpClient
            // throw and ends the thread.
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

        /// <summary>
        /// Plays just enough SMTP for a client: greets with 220, answers DATA with 354 and gathers
        /// lines up to a lone "." as one mail, answers QUIT with 221 and closes, and answers every
        /// other command, such as EHLO, MAIL FROM or RCPT TO, with 250.
        /// </summary>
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
                        // Locked because several clients may be served at once and a test may read
                        // All at the same moment.
                        lock (Mails) Mails.Add(mail.ToString());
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

        /// <summary>
        /// Mails are joined with a newline, so a test can search all of them with one Contains.
        /// </summary>
        public string All { get { lock (Mails) return string.Join("\n", Mails); } }

        public void Dispose() { _listener.Stop(); }
    }

    /// <summary>Listens where the service broadcasts its log lines and keeps what arrives.</summary>
    public sealed class LogListener : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly StringBuilder _text = new StringBuilder();
        /// <summary>
        /// Volatile so the accept thread sees the flag Dispose sets without a lock.
        /// </summary>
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
                // After Dispose stops the listener, AcceptTcpClient throws and the accept thread
                // returns.
                try { c = _listener.AcceptTcpClient(); } catch { return; }
                new Thread(() =>
                {
                    var buffer = new byte[4096];
                    try
                    {
                        int n;
                        // Each chunk is appended as it arrives until the sender closes its side;
                        // any read error simply ends that connection's thread.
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
