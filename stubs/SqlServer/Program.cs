// Stand-in for Microsoft SQL Server: a TDS server that runs the statements on SQLite.
// This file: the console program (arguments, listener, one thread per connection, PRELOGIN/LOGIN7 and
// request dispatch) and the server-wide catalogue (database files, logins, BACKUP and RESTORE).
//
//   dotnet SqlServer.dll --data DIR --sa-password PWD [--port 1433] [--edition "Express Edition (64-bit)"]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 1433; string data = null, sa = Environment.GetEnvironmentVariable("SA_PASSWORD"), edition = "Express Edition (64-bit)";
            for (int i = 0; i + 1 < args.Length; i += 2)
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--sa-password": sa = args[i + 1]; break;
                    case "--edition": edition = args[i + 1]; break;
                    default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
                }
            if (data == null || string.IsNullOrEmpty(sa))
            {
                Console.Error.WriteLine("usage: SqlServer --data DIR --sa-password PASSWORD [--port 1433] [--edition TEXT]");
                return 2;
            }
            var srv = new Server(Path.GetFullPath(data), sa, edition);
            // Only the loopback address is bound, so clients on other machines cannot connect,
            // unlike SQL Server, which can accept remote TCP connections.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, data in {srv.Dir}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(srv, client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(Server srv, TcpClient client)
        {
            Session session = null;
            try
            {
                client.NoDelay = true;
                var ts = new TdsStream(client.GetStream());
                // A reader thread queues the client's messages, so that an attention (cancel) sent while a
                // statement runs can interrupt it at once.
                var queue = new System.Collections.Concurrent.BlockingCollection<(byte[] d, byte type, byte status, int sid)>();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var m = ts.Read(out byte mt, out byte ms, out int sid);
                            if (m == null) { session?.Cancel(); break; }
                            if (mt == 0x06 && session != null) session.Cancel();
                            if (mt == 0x12) ts.MarsRequested = PreLoginMars(m);
                            queue.Add((m, mt, ms, sid));
                            if (mt == 0x10) ts.Mars = ts.MarsRequested;   // the client multiplexes everything after LOGIN7
                        }
                    }
                    catch (Exception) { }
                    queue.CompleteAdding();
                }) { IsBackground = true }.Start();
                foreach (var (d, type, status, sid) in queue.GetConsumingEnumerable())
                {
                    var w = new TokenWriter();
                    switch (type)
                    {
                        case 0x12: ts.Send(4, PreLogin(ts.MarsRequested), 26 + 9); continue;
                        case 0x10:
                            session = Login(srv, d, ts, w);
                            ts.Send(w);
                            if (session == null) return;
                            continue;
                        case 0x06: session?.Uncancel(); w.Done(0xFD, 0x20, 0, 0); w.Finish(0xFD); ts.Send(w, sid); continue;
                    }
                    if (session == null) return;
                    if ((status & 0x08) != 0) session.Reset((status & 0x10) != 0);
                    var r = new Reader(d); r.SkipAllHeaders();
                    if (type == 0x01)
                    {
                        string sql = Encoding.Unicode.GetString(d, r.P, d.Length - r.P);
                        if (Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") != null) Console.WriteLine($"[{session.Db}] {sql}");
                        session.RunBatch(sql, w); w.Finish(0xFD);
                    }
                    else if (type == 0x03)
                    {
                        while (!r.End)
                        {
                            int len = r.U16(); string name = len == 0xFFFF ? r.U16().ToString() : r.Uni(len);
                            r.U16();
                            var args = new List<(string, string, object)>();
                            try
                            {
                                while (!r.End && r.D[r.P] != 0xFF && r.D[r.P] != 0x80)
                                {
                                    string pn = r.BVar(); r.B();
                                    var v = r.Param(out var tn); args.Add((pn, tn, v));
                                }
                            }
                            catch (SqlError e) { w.Message(true, e.Number, e.Class, 1, e.Message); w.Done(0xFE, 2, 0, 0); break; }
                            if (Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") != null) Console.WriteLine($"[{session.Db}] rpc {name} {string.Join(", ", args.Select(a => $"{a.Item1}={a.Item3}"))}");
                            session.RunRpc(name, args, w);
                            if (!r.End) r.B();
                        }
                        w.Finish(0xFE);
                    }
                    else if (type == 0x0E) { session.Tran(r.U16(), w); w.Finish(0xFD); }
                    else { w.Done(0xFD, 0, 0, 0); w.Finish(0xFD); }
                    ts.Send(w, sid);
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine("connection error: " + e); }
            finally { session?.Dispose(); client.Close(); }
        }

        static bool PreLoginMars(byte[] d)
        {
            for (int p = 0; p + 5 <= d.Length && d[p] != 0xFF; p += 5)
                if (d[p] == 4) { int off = d[p + 1] << 8 | d[p + 2]; return off < d.Length && d[off] == 1; }
            return false;
        }

        /// <summary>PRELOGIN answer: version 11.0.7001, encryption not supported, no instance, MARS as the client asked.</summary>
        static byte[] PreLogin(bool mars)
        {
            var b = new byte[26 + 9]; int data = 26, p = 0;
            void Opt(byte token, int len) { b[p++] = token; b[p++] = (byte)(data >> 8); b[p++] = (byte)data; b[p++] = 0; b[p++] = (byte)len; data += len; }
            // The encryption option always answers that encryption is not supported, even when the
            // client asks for it, whereas SQL Server can negotiate TLS at this step.
            Opt(0, 6); Opt(1, 1); Opt(2, 1); Opt(3, 0); Opt(4, 1); b[p] = 0xFF;
            new byte[] { 11, 0, 0x1B, 0x59, 0, 0, 2, 0, (byte)(mars ? 1 : 0) }.CopyTo(b, 26);
            return b;
        }

        static Session Login(Server srv, byte[] d, TdsStream ts, TokenWriter w)
        {
            string Field(int at) { int off = BitConverter.ToUInt16(d, at), len = BitConverter.ToUInt16(d, at + 2); return Encoding.Unicode.GetString(d, off, len * 2); }
            int packet = BitConverter.ToInt32(d, 8);
            string user = Field(40), db = Field(68);
            var pw = new byte[BitConverter.ToUInt16(d, 46) * 2]; Array.Copy(d, BitConverter.ToUInt16(d, 44), pw, 0, pw.Length);
            for (int i = 0; i < pw.Length; i++) { int x = pw[i] ^ 0xA5; pw[i] = (byte)(((x & 0x0F) << 4) | (x >> 4)); }
            string password = Encoding.Unicode.GetString(pw);
            bool integrated = (d[25] & 0x80) != 0;
            // Integrated (Windows) authentication is always refused with error 18452, whereas SQL
            // Server can accept such logins.
            var err = integrated ? new SqlError(18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.") : srv.CheckLogin(user, password, ref db);
            if (err != null)
            {
                if (err.Number != 18456 && err.Number != 18452) w.Message(true, err.Number, err.Class, 1, err.Message);
                w.Message(true, err.Number == 18452 ? 18452 : 18456, 14, 1, err.Number == 18452 ? err.Message : $"Login failed for user '{user}'.");
                w.Done(0xFD, 2, 0, 0); w.Finish(0xFD);
                Console.WriteLine($"login refused: '{user}' ({err.Message})");
                return null;
            }
            var s = new Session(srv, srv.CanonicalLogin(user), db);
            if (packet >= 512 && packet <= 32767) ts.PacketSize = packet;
            w.EnvDatabase(s.Db, "master"); w.Message(false, 5701, 0, 2, $"Changed database context to '{s.Db}'.");
            w.EnvCollation(); w.LoginAck(); w.EnvPacketSize(ts.PacketSize);
            w.Done(0xFD, 0, 0, 0); w.Finish(0xFD);
            return s;
        }
    }

    /// <summary>Server-wide state: the data folder with one SQLite file per database, and the logins kept in master.</summary>
    class Server
    {
        public readonly string Dir; readonly string sa, edition;
        readonly object gate = new object();
        long schemaVersion;
        static readonly string[] SystemDbs = { "master", "tempdb", "model", "msdb" };
        public string VersionText => $"Microsoft SQL Server 2012 (SP4) - 11.0.7001.0 (X64) {edition} (SQLite stand-in)";

        public Server(string dir, string sa, string edition)
        {
            Dir = dir; this.sa = sa; this.edition = edition;
            Directory.CreateDirectory(dir);
            using var m = OpenDb("master");
        }

        public long SchemaVersion => Interlocked.Read(ref schemaVersion);
        public void Touch() => Interlocked.Increment(ref schemaVersion);

        public string DbFile(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (SystemDbs.Contains(name, StringComparer.OrdinalIgnoreCase)) return Path.Combine(Dir, name.ToLowerInvariant() + ".db");
            return Directory.GetFiles(Dir, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
        }
        public string CanonicalDb(string name)
        {
            var f = DbFile(name);
            return f == null ? name : SystemDbs.Contains(name, StringComparer.OrdinalIgnoreCase) ? name.ToLowerInvariant() : Path.GetFileNameWithoutExtension(f);
        }
        public List<(string name, int id)> Databases()
        {
            var user = Directory.GetFiles(Dir, "*.db").Select(Path.GetFileNameWithoutExtension)
                .Where(n => !SystemDbs.Contains(n, StringComparer.OrdinalIgnoreCase)).OrderBy(n => File.GetCreationTimeUtc(DbFile(n))).ThenBy(n => n);
            // Database ids are recomputed on every call from the system names followed by the user
            // files in creation order, so dropping a database renumbers the ones after it, unlike
            // SQL Server, where a database keeps its database_id.
            return SystemDbs.Concat(user).Select((n, i) => (n, i + 1)).ToList();
        }

        public SqliteConnection OpenDb(string name)
        {
            var path = DbFile(name) ?? throw new SqlError(911, 16, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
            var c = new SqliteConnection($"Data Source={path};Pooling=False;Default Timeout=60");
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=60000;" +
                "CREATE TABLE IF NOT EXISTS __tsql_meta(k TEXT PRIMARY KEY, v TEXT);" +
                "CREATE TABLE IF NOT EXISTS __tsql_procs(name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT);" +
                "CREATE TABLE IF NOT EXISTS __tsql_users(name TEXT PRIMARY KEY COLLATE NOCASE, login TEXT COLLATE NOCASE, roles TEXT);" +
                (name.Equals("master", StringComparison.OrdinalIgnoreCase) ? "CREATE TABLE IF NOT EXISTS __tsql_logins(name TEXT PRIMARY KEY COLLATE NOCASE, password TEXT, default_db TEXT, disabled INTEGER DEFAULT 0);" : "") +
                $"INSERT OR IGNORE INTO __tsql_meta(k, v) VALUES ('logical', '{name.Replace("'", "''")}');";
            cmd.ExecuteNonQuery();
            return c;
        }

        public Dictionary<string, string> Meta(Session s, string pfx) =>
            s.Rows($"SELECT k, v FROM {pfx}__tsql_meta").ToDictionary(r => (string)r[0], r => (string)r[1], StringComparer.OrdinalIgnoreCase);

        public object Property(string p) => (p ?? "").ToLowerInvariant() switch
        {
            "edition" => edition, "productversion" => "11.0.7001.0", "productlevel" => "SP4", "engineedition" => edition.Contains("Express") ? 4L : 2L,
            "machinename" or "servername" => TokenWriter.ServerName, "instancename" => null, "collation" => "SQL_Latin1_General_CP1_CI_AS",
            "isfulltextinstalled" => 0L, "isintegratedsecurityonly" => 0L, "isclustered" => 0L, _ => null
        };

        // ---------------------------------------------------------------- databases
        public void CreateDatabase(string name, string logical)
        {
            lock (gate)
            {
                if (DbFile(name) != null) throw new SqlError(1801, 16, $"Database '{name}' already exists. Choose a different database name.");
                if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) throw new SqlError(102, 15, $"Incorrect syntax near '{name}'.");
                File.WriteAllBytes(Path.Combine(Dir, name + ".db"), Array.Empty<byte>());
                using var c = OpenDb(name);
                using var cmd = c.CreateCommand(); cmd.CommandText = "UPDATE __tsql_meta SET v = @v WHERE k = 'logical'"; cmd.Parameters.AddWithValue("@v", logical); cmd.ExecuteNonQuery();
            }
        }

        public void DropDatabase(string name, bool ifExists, string current)
        {
            lock (gate)
            {
                var f = DbFile(name);
                if (f == null || SystemDbs.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    if (ifExists && f == null) return;
                    throw new SqlError(3701, 11, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.");
                }
                // Only the calling session's current database is checked, so a database that
                // another connection is using can still be dropped, whereas SQL Server refuses the
                // drop while any connection uses it.
                if (CanonicalDb(name).Equals(current, StringComparison.OrdinalIgnoreCase)) throw new SqlError(3702, 16, $"Cannot drop database \"{name}\" because it is currently in use.");
                foreach (var x in new[] { f, f + "-wal", f + "-shm" }) if (File.Exists(x)) File.Delete(x);
            }
        }

        // ---------------------------------------------------------------- logins
        T Master<T>(Func<SqliteCommand, T> f)
        {
            lock (gate) { using var c = OpenDb("master"); using var cmd = c.CreateCommand(); return f(cmd); }
        }
        public string CanonicalLogin(string user) => user.Equals("sa", StringComparison.OrdinalIgnoreCase) ? "sa" :
            Master(c => { c.CommandText = "SELECT name FROM __tsql_logins WHERE name = @n"; c.Parameters.AddWithValue("@n", user); return c.ExecuteScalar() as string ?? user; });
        public bool LoginExists(string user) => user.Equals("sa", StringComparison.OrdinalIgnoreCase) ||
            Master(c => { c.CommandText = "SELECT count(*) FROM __tsql_logins WHERE name = @n"; c.Parameters.AddWithValue("@n", user); return (long)c.ExecuteScalar() > 0; });
        public List<(string name, bool disabled, string db, int id)> Logins() => Master(c =>
        {
            c.CommandText = "SELECT name, disabled, default_db FROM __tsql_logins ORDER BY rowid";
            var r = new List<(string, bool, string, int)> { ("sa", false, "master", 1) };
            using var rd = c.ExecuteReader(); int id = 256;
            while (rd.Read()) r.Add((rd.GetString(0), rd.GetInt64(1) != 0, rd.IsDBNull(2) ? "master" : rd.GetString(2), id++));
            return r;
        });

        public void Login(string op, string name, string password, string defDb, bool? enabled) => Master(c =>
        {
            c.Parameters.AddWithValue("@n", name); c.Parameters.AddWithValue("@p", (object)password ?? DBNull.Value); c.Parameters.AddWithValue("@d", (object)defDb ?? DBNull.Value);
            c.CommandText = "SELECT count(*) FROM __tsql_logins WHERE name = @n";
            bool exists = (long)c.ExecuteScalar() > 0 || name.Equals("sa", StringComparison.OrdinalIgnoreCase);
            if (op == "CREATE")
            {
                if (exists) throw new SqlError(15025, 16, $"The server principal '{name}' already exists.");
                c.CommandText = "INSERT INTO __tsql_logins(name, password, default_db) VALUES (@n, @p, @d)";
            }
            else
            {
                if (!exists) throw new SqlError(15151, 16, $"Cannot {op.ToLowerInvariant()} the login '{name}', because it does not exist or you do not have permission.");
                if (name.Equals("sa", StringComparison.OrdinalIgnoreCase)) throw new SqlError(15151, 16, "The sa login is set by the stand-in's --sa-password option.");
                c.CommandText = op == "DROP" ? "DELETE FROM __tsql_logins WHERE name = @n" :
                    "UPDATE __tsql_logins SET password = coalesce(@p, password), default_db = coalesce(@d, default_db)" + (enabled.HasValue ? $", disabled = {(enabled.Value ? 0 : 1)}" : "") + " WHERE name = @n";
            }
            return c.ExecuteNonQuery();
        });

        /// <summary>Checks a SQL login; null when it may connect (db is set to the database to open).</summary>
        public SqlError CheckLogin(string user, string password, ref string db)
        {
            string u = user;
            var row = u.Equals("sa", StringComparison.OrdinalIgnoreCase) ? new object[] { sa, "master", 0L } : Master(c =>
            {
                c.CommandText = "SELECT password, default_db, disabled FROM __tsql_logins WHERE name = @n"; c.Parameters.AddWithValue("@n", u);
                using var r = c.ExecuteReader(); return r.Read() ? new object[] { r.GetValue(0), r.GetValue(1), r.GetValue(2) } : null;
            });
            if (row == null || !(row[0] as string ?? "").Equals(password) || (long)row[2] != 0) return new SqlError(18456, 14, $"Login failed for user '{user}'.");
            if (string.IsNullOrEmpty(db)) db = row[1] as string ?? "master";
            if (DbFile(db) == null) return new SqlError(4060, 11, $"Cannot open database \"{db}\" requested by the login. The login failed.");
            try { CheckAccess(user, CanonicalDb(db), false); } catch (SqlError e) { return e; }
            db = CanonicalDb(db);
            return null;
        }

        public void CheckAccess(string login, string db, bool use)
        {
            if (login.Equals("sa", StringComparison.OrdinalIgnoreCase) || db.Equals("master", StringComparison.OrdinalIgnoreCase) || db.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) return;
            using var c = OpenDb(db); using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT count(*) FROM __tsql_users WHERE login = @l"; cmd.Parameters.AddWithValue("@l", login);
            if ((long)cmd.ExecuteScalar() > 0) return;
            throw use ? new SqlError(916, 14, $"The server principal \"{login}\" is not able to access the database \"{db}\" under the current security context.")
                      : new SqlError(4060, 11, $"Cannot open database \"{db}\" requested by the login. The login failed.");
        }

        // ---------------------------------------------------------------- BACKUP / RESTORE
        static string Opt(List<Tok> t, Session s, string word)
        {
            int i = t.FindIndex(x => x.Is(word));
            return i < 0 ? null : i + 2 < t.Count && t[i + 1].V == "=" ? s.EvalText(t[i + 2]) : "";
        }

        public void Backup(Session s, List<Tok> t, TokenWriter w)
        {
            const string Abort = "BACKUP DATABASE is terminating abnormally.";
            if (!t[1].Is("DATABASE")) throw new SqlError(3013, 16, "Only BACKUP DATABASE is supported by the SQL Server stand-in.");
            string db = t[2].K == K.Var ? s.EvalText(t[2]) : t[2].V;
            int di = t.FindIndex(x => x.Is("DISK"));
            string path = s.EvalText(t[di + 2]);
            var src = DbFile(db);
            if (src == null) { w.Message(true, 911, 16, 11, $"Database '{db}' does not exist. Make sure that the name is entered correctly."); throw new SqlError(3013, 16, Abort); }
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(dir)) { w.Message(true, 3201, 16, 1, $"Cannot open backup device '{path}'. Operating system error 3(The system cannot find the path specified.)."); throw new SqlError(3013, 16, Abort); }
            bool init = t.Any(x => x.IsAny("INIT", "FORMAT"));
            // SQL Server appends a new backup set to an existing media file when INIT is not
            // given, but here an existing file without INIT or FORMAT is refused.
            if (File.Exists(path))
            {
                if (!init) { w.Message(true, 3266, 16, 1, $"The backup data at the end of \"{path}\" is incorrectly formatted. Backup sets on the media might be damaged and unusable. The SQL Server stand-in keeps one backup per file: use WITH INIT to overwrite it."); throw new SqlError(3013, 16, Abort); }
                File.Delete(path);
            }
            long pages;
            using (var c = OpenDb(db))
            {
                using var cmd = c.CreateCommand();
                cmd.CommandText = "PRAGMA wal_checkpoint(FULL)"; cmd.ExecuteNonQuery();
                cmd.CommandText = "VACUUM INTO @p"; cmd.Parameters.AddWithValue("@p", path);
                try { cmd.ExecuteNonQuery(); }
                catch (SqliteException e) { w.Message(true, 3201, 16, 1, $"Cannot open backup device '{path}'. Operating system error 5({e.Message})."); throw new SqlError(3013, 16, Abort); }
                cmd.CommandText = "PRAGMA page_count"; pages = (long)cmd.ExecuteScalar();
            }
            string logical = Logical(path) ?? db;
            // STATS yields a single 100 percent message, whereas SQL Server reports progress at
            // each interval (every 10 percent by default).
            if (Opt(t, s, "STATS") != null) w.Message(false, 3211, 0, 1, "100 percent processed.");
            w.Message(false, 4035, 0, 1, $"Processed {pages} pages for database '{CanonicalDb(db)}', file '{logical}' on file 1.");
            // The elapsed time is fixed at 0.010 s rather than measured, so the rate depends only
            // on the page count; for example, 128 pages gives 128 * 8 / 1024 / 0.01 = 100.000
            // MB/sec.
            w.Message(false, 3014, 0, 1, $"BACKUP DATABASE successfully processed {pages} pages in 0.010 seconds ({pages * 8 / 1024.0 / 0.01:0.000} MB/sec).");
            w.Done(0xFD, 0, 0, 0);
        }

        static string Logical(string file)
        {
            try
            {
                using var c = new SqliteConnection($"Data Source={file};Mode=ReadOnly;Pooling=False"); c.Open();
                using var cmd = c.CreateCommand(); cmd.CommandText = "SELECT v FROM __tsql_meta WHERE k = 'logical'";
                return cmd.ExecuteScalar() as string;
            }
            catch { return null; }
        }

        public void Restore(Session s, List<Tok> t, TokenWriter w)
        {
            const string Abort = "RESTORE DATABASE is terminating abnormally.";
            string kind = t[1].Up;
            int di = t.FindIndex(x => x.Is("DISK"));
            string path = s.EvalText(t[di + 2]);
            if (!File.Exists(path)) { w.Message(true, 3201, 16, 2, $"Cannot open backup device '{path}'. Operating system error 2(The system cannot find the file specified.)."); throw new SqlError(3013, 16, Abort); }
            string logical = Logical(path);
            if (logical == null) { w.Message(true, 3241, 16, 1, $"The media family on device '{path}' is incorrectly formed. SQL Server cannot process this media family."); throw new SqlError(3013, 16, Abort); }
            if (kind == "FILELISTONLY" || kind == "VERIFYONLY")
            {
                // VERIFYONLY only checks that the file opens as SQLite and holds a logical name
                // row, whereas SQL Server checks the backup set's contents.
                if (kind == "VERIFYONLY") { w.Message(false, 3262, 0, 1, "The backup set on file 1 is valid."); return; }
                // FILELISTONLY returns just these four columns, while SQL Server's result set also
                // has size, file id, LSN and other columns.
                var cols = new[] { "LogicalName", "PhysicalName", "Type", "FileGroupName" }.Select(n => new Col { Name = n, T = ST.NVarChar, Size = 260 }).ToList();
                w.ColMetadata(cols);
                w.Row(cols, new object[] { logical, path, "D", "PRIMARY" }); w.Row(cols, new object[] { logical + "_log", path, "L", null });
                w.Done(0xFD, 0x10, 0xC1, 2); return;
            }
            if (kind != "DATABASE") throw new SqlError(3013, 16, "Only RESTORE DATABASE, FILELISTONLY and VERIFYONLY are supported by the SQL Server stand-in.");
            string db = t[2].K == K.Var ? s.EvalText(t[2]) : t[2].V;
            // MOVE clauses are only checked against the logical names, and their target paths are
            // ignored, because the database is always written into the data folder; SQL Server
            // would place the files at the given paths.
            for (int i = 0; i < t.Count; i++)
                if (t[i].Is("MOVE"))
                {
                    string ln = s.EvalText(t[i + 1]);
                    if (!ln.Equals(logical, StringComparison.OrdinalIgnoreCase) && !ln.Equals(logical + "_log", StringComparison.OrdinalIgnoreCase))
                    {
                        w.Message(true, 3234, 16, 2, $"Logical file '{ln}' is not part of database '{db}'. Use RESTORE FILELISTONLY to list the logical file names.");
                        throw new SqlError(3013, 16, Abort);
                    }
                }
            lock (gate)
            {
                var existing = DbFile(db);
                if (existing != null && !t.Any(x => x.Is("REPLACE")))
                {
                    w.Message(true, 3154, 16, 4, $"The backup set holds a backup of a database other than the existing '{CanonicalDb(db)}' database.");
                    throw new SqlError(3013, 16, Abort);
                }
                if (existing != null && SystemDbs.Contains(db, StringComparer.OrdinalIgnoreCase)) throw new SqlError(3108, 16, "RESTORE of a system database is not supported by the SQL Server stand-in.");
                string target = existing ?? Path.Combine(Dir, db + ".db");
                foreach (var x in new[] { target + "-wal", target + "-shm" }) if (File.Exists(x)) File.Delete(x);
                File.Copy(path, target, true);
            }
            long pages;
            using (var c = OpenDb(db)) { using var cmd = c.CreateCommand(); cmd.CommandText = "PRAGMA page_count"; pages = (long)cmd.ExecuteScalar(); }
            Touch();
            if (Opt(t, s, "STATS") != null) w.Message(false, 3211, 0, 1, "100 percent processed.");
            w.Message(false, 4035, 0, 1, $"Processed {pages} pages for database '{db}', file '{logical}' on file 1.");
            w.Message(false, 3014, 0, 1, $"RESTORE DATABASE successfully processed {pages} pages in 0.010 seconds ({pages * 8 / 1024.0 / 0.01:0.000} MB/sec).");
            w.Done(0xFD, 0, 0, 0);
        }
    }
}
