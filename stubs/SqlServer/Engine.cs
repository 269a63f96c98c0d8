// Stand-in for Microsoft SQL Server: a TDS server that runs the statements on SQLite.
// This file: one client session; splits batches into statements and runs them (variables, IF/WHILE,
// procedures, transactions) on the session's SQLite connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    class Var { public string Type; public object Value; public Var(string t, object v) { Type = t; Value = v; } }

    abstract class Node { }
    class Stmt : Node { public List<Tok> T; }
    class Block : Node { public List<Node> Body = new List<Node>(); }
    class IfNode : Node { public List<Tok> Cond; public Node Then, Else; }
    class WhileNode : Node { public List<Tok> Cond; public Node Body; }
    class TryNode : Node { public Node Try, Catch; }

    /// <summary>Splits a T-SQL batch into statements; T-SQL needs no semicolons, so statement keywords start new ones.</summary>
    class Parser
    {
        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "USE", "SET", "DECLARE", "EXEC", "EXECUTE", "IF", "WHILE", "BEGIN",
          "RETURN", "PRINT", "TRUNCATE", "BACKUP", "RESTORE", "WITH", "COMMIT", "ROLLBACK", "RAISERROR", "BREAK", "CONTINUE", "MERGE", "GRANT",
          "DENY", "REVOKE", "DBCC", "CHECKPOINT", "WAITFOR", "SAVE", "GO", "OPEN", "FETCH", "CLOSE", "DEALLOCATE", "THROW" };
        readonly List<Tok> t; int p;
        public Parser(List<Tok> toks) { t = toks; }

        public List<Node> All() { var r = new List<Node>(); while (p < t.Count) { if (t[p].K == K.Semi) { p++; continue; } r.Add(One()); } return r; }

        Node One()
        {
            var k = t[p];
            if (k.Is("BEGIN") && p + 1 < t.Count && t[p + 1].Is("TRY"))
            {
                p += 2; var tr = BlockUntil("TRY"); Expect("BEGIN"); Expect("CATCH"); var ca = BlockUntil("CATCH");
                return new TryNode { Try = tr, Catch = ca };
            }
            if (k.Is("BEGIN") && !(p + 1 < t.Count && t[p + 1].IsAny("TRAN", "TRANSACTION", "DISTRIBUTED"))) { p++; return BlockUntil(null); }
            if (k.IsAny("IF", "WHILE"))
            {
                p++; int s = p, depth = 0;
                while (p < t.Count && (p == s || depth > 0 || !(t[p].K == K.Word && Starts.Contains(t[p].V))))
                { if (t[p].K == K.LP) depth++; else if (t[p].K == K.RP) depth--; p++; }
                var cond = t.GetRange(s, p - s);
                if (p >= t.Count) throw new SqlError(102, 15, "Incorrect syntax near the end of the batch.");
                var body = One();
                if (k.Is("WHILE")) return new WhileNode { Cond = cond, Body = body };
                while (p < t.Count && t[p].K == K.Semi) p++;
                Node els = null;
                if (p < t.Count && t[p].Is("ELSE")) { p++; els = One(); }
                return new IfNode { Cond = cond, Then = body, Else = els };
            }
            return Simple();
        }

        Block BlockUntil(string endWord)
        {
            var b = new Block();
            while (p < t.Count && !t[p].Is("END")) { if (t[p].K == K.Semi) { p++; continue; } b.Body.Add(One()); }
            p++; if (endWord != null) Expect(endWord);
            return b;
        }
        void Expect(string w) { if (p < t.Count && t[p].Is(w)) p++; else throw new SqlError(102, 15, $"Incorrect syntax near '{(p < t.Count ? t[p].V : w)}'."); }

        Stmt Simple()
        {
            int s = p; string kind = t[p].Up; p++;
            string k1 = p < t.Count ? t[p].Up : "";
            if ((kind == "CREATE" || kind == "ALTER") && (k1 == "PROC" || k1 == "PROCEDURE" || k1 == "VIEW" || k1 == "FUNCTION" || k1 == "TRIGGER"))
            { p = t.Count; return new Stmt { T = t.GetRange(s, p - s) }; }
            int depth = 0, caseDepth = 0; bool seenSet = false, seenBody = false, seenValues = false;
            for (; p < t.Count; p++)
            {
                var k = t[p];
                if (k.K == K.LP) { depth++; continue; }
                if (k.K == K.RP) { depth--; continue; }
                if (depth > 0) continue;
                if (k.K == K.Semi) break;
                if (k.Is("CASE")) { caseDepth++; continue; }
                if (k.Is("END")) { if (caseDepth > 0) { caseDepth--; continue; } break; }
                if (k.Is("ELSE") && caseDepth == 0) break;
                if (k.Is("VALUES")) seenValues = true;
                if (k.K != K.Word || !Starts.Contains(k.V)) continue;
                var prev = t[p - 1];
                if (k.Is("SELECT") && prev.IsAny("UNION", "ALL", "EXCEPT", "INTERSECT")) continue;
                if (kind == "INSERT" && !seenValues && !seenBody && k.IsAny("SELECT", "EXEC", "EXECUTE", "WITH")) { seenBody = true; continue; }
                if (kind == "UPDATE" && !seenSet && k.Is("SET")) { seenSet = true; continue; }
                if (kind == "ALTER" && k.Is("SET")) continue;
                if (kind == "WITH" && !seenBody && k.IsAny("SELECT", "INSERT", "UPDATE", "DELETE")) { seenBody = true; continue; }
                if ((kind == "GRANT" || kind == "DENY" || kind == "REVOKE") && !prev.IsAny("TO", "FROM")) continue;
                if (k.Is("WITH") && !(p + 3 < t.Count && t[p + 1].IsName && ((t[p + 2].Is("AS") && t[p + 3].K == K.LP) || t[p + 2].K == K.LP))) continue;
                break;
            }
            var st = new Stmt { T = t.GetRange(s, Math.Min(p, t.Count) - s) };
            if (p < t.Count && t[p].K == K.Semi) p++;
            return st;
        }
    }

    class ReturnSignal : Exception { }
    class LoopSignal : Exception { public bool Break; }

    partial class Session : IRewriteCtx, IDisposable
    {
        readonly Server srv;
        public readonly string Login; readonly string loginDb;
        public string Db;
        public SqliteConnection C;
        TokenWriter W;
        readonly Dictionary<string, string> attached = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        List<Dictionary<string, Var>> scopes = new List<Dictionary<string, Var>> { new Dictionary<string, Var>() };
        int procDepth, tranCount; long tranId; bool nocount;
        long rowCount; int returnValue; public SqlError LastError;
        Dictionary<string, bool> textCols; long textColsVersion = -1;
        readonly List<(string obj, string db)> sysNeeded = new List<(string, string)>();

        public Session(Server srv, string login, string db) { this.srv = srv; Login = login; loginDb = Db = srv.CanonicalDb(db); Open(); }

        void Open()
        {
            C?.Dispose(); attached.Clear();
            C = srv.OpenDb(Db);
            Functions.Register(C, this, srv);
            Run("ATTACH DATABASE ':memory:' AS sys");
        }
        public void Dispose() { try { if (tranCount > 0) Run("ROLLBACK"); } catch { } C?.Dispose(); }

        // ---------------------------------------------------------------- entry points
        /// <summary>Runs a SQL batch and writes its tokens; errors end the batch with an ERROR token.</summary>
        public void RunBatch(string sql, TokenWriter w, Dictionary<string, Var> prms = null, int depth = 0)
        {
            W = w; procDepth = depth;
            scopes = new List<Dictionary<string, Var>> { prms ?? new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase) };
            // Any exception ends the rest of the batch here. SQL Server instead goes on with the
            // next statement after statement-level errors such as a constraint violation, unless
            // XACT_ABORT is on.
            try { ExecAll(new Parser(Sql.Tokenize(sql)).All()); }
            catch (ReturnSignal) { }
            catch (LoopSignal) { }
            catch (Exception e) { ReportError(e); }
        }

        volatile bool cancelled;
        public void Cancel() { cancelled = true; try { raw.sqlite3_interrupt(C.Handle); } catch { } }
        public void Uncancel() => cancelled = false;

        void ReportError(Exception e)
        {
            if (cancelled) return;
            var err = Map(e);
            if (Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") != null) Console.WriteLine($"  error {err.Number}: {(e is SqlError ? e.Message : e.ToString())}");
            W.Message(err.Class > 10, err.Number, err.Class, err.State, err.Message);
            W.Done(procDepth > 0 ? 0xFF : 0xFD, 2, 0, 0);
            if (err.Class > 10) LastError = err;
        }

        /// <summary>An RPC: sp_executesql (ProcID 10 or by name), a system procedure, or a stored procedure.</summary>
        public void RunRpc(string name, List<(string name, string type, object value)> args, TokenWriter w)
        {
            W = w; procDepth = 1; int status = 0;
            try
            {
                string n = name.ToLowerInvariant();
                if (n == "sp_executesql" || n == "10")
                {
                    if (args.Count == 0) throw new SqlError(201, 16, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                    var vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
                    // The second RPC argument, the parameter definition list, is skipped, so each
                    // variable takes its type from its RPC argument. SQL Server declares the
                    // parameters from that list.
                    foreach (var a in args.Skip(2)) vars[a.name] = new Var(a.type, a.value);
                    RunBatch(Convert.ToString(args[0].value), w, vars, 1);
                }
                else if (n == "sp_reset_connection") { }
                else
                {
                    scopes = new List<Dictionary<string, Var>> { new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase) };
                    var values = args.Select(a => (a.name, (object)a.value, (string)null)).ToList();
                    status = CallProc(name, values, inner: true);
                }
            }
            catch (Exception e) { ReportError(e); }
            W.ReturnStatus(status);
            W.Done(0xFE, 0, 0, 0);
        }

        public void Reset(bool keepTran)
        {
            if (!keepTran && tranCount > 0) { try { Run("ROLLBACK"); } catch { } tranCount = 0; }
            nocount = false;
            if (!string.Equals(Db, loginDb, StringComparison.OrdinalIgnoreCase)) { Db = loginDb; Open(); }
        }

        /// <summary>Transaction-manager requests (SqlTransaction): begin, commit, rollback.</summary>
        public void Tran(int req, TokenWriter w)
        {
            W = w;
            try
            {
                if (req == 5) { BeginTran(); w.EnvTran(8, ++tranId); }
                else if (req == 7) { long id = tranId; if (tranCount > 0) { tranCount = 0; Run("COMMIT"); } w.EnvTran(9, id); }
                else if (req == 8) { long id = tranId; if (tranCount > 0) { tranCount = 0; Run("ROLLBACK"); } w.EnvTran(10, id); }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (Exception e) { ReportError(e); }
        }

        // IMMEDIATE: the write lock is taken (waiting through busy_timeout) when the transaction begins, as SQL Server makes a
        // second writer wait; a deferred transaction that read first would fail at once on its first write after another commit.
        void BeginTran() { if (tranCount++ == 0) Run("BEGIN IMMEDIATE"); }

        // ---------------------------------------------------------------- control flow
        void ExecAll(List<Node> nodes) { foreach (var n in nodes) Exec(n); }

        void Exec(Node n)
        {
            switch (n)
            {
                case Block b: ExecAll(b.Body); break;
                case IfNode i: if (Truth(i.Cond)) Exec(i.Then); else if (i.Else != null) Exec(i.Else); break;
                case WhileNode wn:
                    while (Truth(wn.Cond))
                    {
                        try { Exec(wn.Body); }
                        catch (LoopSignal ls) { if (ls.Break) break; }
                    }
                    break;
                case TryNode tn:
                    try { Exec(tn.Try); }
                    catch (Exception e) when (!(e is ReturnSignal || e is LoopSignal)) { LastError = Map(e); Exec(tn.Catch); }
                    break;
                case Stmt s: ExecStmt(s.T); break;
            }
        }

        bool Truth(List<Tok> cond)
        {
            var v = Scalar("SELECT CASE WHEN " + Rw(cond) + " THEN 1 ELSE 0 END");
            return Conv.ToLong(v) == 1;
        }

        // ---------------------------------------------------------------- variables
        Var FindVar(string name)
        {
            name = name.ToLowerInvariant();
            for (int i = scopes.Count - 1; i >= 0; i--) if (scopes[i].TryGetValue(name, out var v)) return v;
            return null;
        }
        void SetVar(string name, object value)
        {
            var v = FindVar(name);
            if (v == null) { if (name.StartsWith("@@")) { scopes[0][name] = new Var("int", value); return; } throw new SqlError(137, 15, $"Must declare the scalar variable \"{name}\"."); }
            v.Value = value == null || value is DBNull ? null : Functions.ConvertTo(v.Type, value, null);
        }
        public bool VarIsText(string name) { var v = FindVar(name); return v != null && Sql.IsTextType(v.Type); }

        /// <summary>The variables in scope that the SQL text mentions, to bind as SQLite parameters.</summary>
        List<(string, object)> Params(string sql)
        {
            var r = new List<(string, object)>(); var seen = new HashSet<string>();
            for (int i = scopes.Count - 1; i >= 0; i--)
                foreach (var kv in scopes[i])
                    if (!kv.Key.StartsWith("@@") && seen.Add(kv.Key.ToLowerInvariant()) && sql.IndexOf(kv.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                        r.Add((kv.Key.ToLowerInvariant(), kv.Value.Value));
            return r;
        }

        // ---------------------------------------------------------------- SQLite access
        List<string> hints;
        public void TypeHints(List<string> h) => hints = h;
        string Rw(List<Tok> t)
        {
            sysNeeded.Clear(); hints = null; var s = Sql.Rewrite(t, this); FillSys();
            if (s.IndexOf("object", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Objects.Clear();
                foreach (var r in Rows("SELECT name, type FROM sqlite_master WHERE type IN ('table','view') AND name NOT LIKE '\\_\\_tsql%' ESCAPE '\\' UNION ALL SELECT name, type FROM temp.sqlite_master WHERE type = 'table' UNION ALL SELECT name, 'procedure' FROM __tsql_procs"))
                    Objects[(string)r[0]] = (string)r[1] == "table" ? "U" : (string)r[1] == "view" ? "V" : "P";
            }
            return s;
        }
        public readonly Dictionary<string, string> Objects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public int Run(string sql) { Query(sql); return changes; }
        public object Scalar(string sql) { var r = Query(sql).rows; return r.Count == 0 || r[0].Length == 0 || r[0][0] is DBNull ? null : r[0][0]; }
        public List<object[]> Rows(string sql) => Query(sql).rows;

        /// <summary>Runs one statement through the raw SQLite API, which keeps the full declared type ("decimal(18,2)") of each column.</summary>
        (List<object[]> rows, List<Col> cols) Query(string sql, List<string> typeHints = null)
        {
            var db = C.Handle;
            int rc = raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt st, out _);
            if (rc != raw.SQLITE_OK) SqliteException.ThrowExceptionForRC(rc, db);
            using (st)
            {
                var ps = Params(sql);
                foreach (var (pn, v) in ps)
                {
                    int ix = raw.sqlite3_bind_parameter_index(st, pn);
                    if (ix == 0) continue;
                    switch (v)
                    {
                        case null: raw.sqlite3_bind_null(st, ix); break;
                        case long l: raw.sqlite3_bind_int64(st, ix, l); break;
                        case double d: raw.sqlite3_bind_double(st, ix, d); break;
                        case byte[] b: raw.sqlite3_bind_blob(st, ix, b); break;
                        default: raw.sqlite3_bind_text(st, ix, Conv.ToText(v)); break;
                    }
                }
                for (int i = 1; i <= raw.sqlite3_bind_parameter_count(st); i++)
                    if (raw.sqlite3_bind_parameter_name(st, i).utf8_to_string() is string un && !ps.Any(p => p.Item1 == un))
                        throw new SqlError(137, 15, $"Must declare the scalar variable \"{un}\".");
                int n = raw.sqlite3_column_count(st);
                var rows = new List<object[]>();
                while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
                {
                    var row = new object[n];
                    for (int i = 0; i < n; i++)
                        row[i] = raw.sqlite3_column_type(st, i) switch
                        {
                            raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
                            raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
                            raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
                            raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
                            _ => DBNull.Value
                        };
                    rows.Add(row);
                }
                if (rc != raw.SQLITE_DONE) SqliteException.ThrowExceptionForRC(rc, db);
                var cols = new List<Col>();
                for (int i = 0; i < n; i++)
                {
                    var col = Col.FromDecl(raw.sqlite3_column_decltype(st, i).utf8_to_string()) ?? Col.FromDecl(typeHints != null && i < typeHints.Count ? typeHints[i] : null) ?? Col.FromValues(rows, i);
                    if (col.T == ST.NVarChar && !col.Max && rows.Any(x => x[i] is string s && s.Length > col.Size)) col.Size = rows.Max(x => x[i] is string s ? s.Length : 0);
                    string name = raw.sqlite3_column_name(st, i).utf8_to_string() ?? "";
                    col.Name = Regex.IsMatch(name, @"^[A-Za-z_#@$][\w#@$ ]*$") ? name : "";
                    cols.Add(col);
                }
                changes = raw.sqlite3_changes(db);
                return (rows, cols);
            }
        }
        int changes;

        void Send(List<Col> cols, List<object[]> rows)
        {
            W.ColMetadata(cols);
            foreach (var r in rows) W.Row(cols, r);
            Done(0xC1, rows.Count);
        }
        void Done(int curCmd, long count) { rowCount = count; W.Done(procDepth > 0 ? 0xFF : 0xFD, nocount || curCmd == 0 ? 0 : 0x10, curCmd, count); }
        void Info(int number, string msg) => W.Message(false, number, 0, 1, msg);

        public static SqlError Map(Exception e)
        {
            if (e is SqlError s) return s;
            string m = e.Message; Match x;
            if ((x = Regex.Match(m, @"no such table: (?:\w+\.)?([\w#$]+)")).Success) return new SqlError(208, 16, $"Invalid object name '{x.Groups[1].Value}'.");
            if ((x = Regex.Match(m, @"no such column: ([\w#$.""]+)")).Success) return new SqlError(207, 16, $"Invalid column name '{x.Groups[1].Value}'.");
            // Every SQLite UNIQUE failure is reported as error 2627 on a primary key in dbo. SQL
            // Server gives 2601 for a duplicate in a unique index and names the actual constraint
            // or index in the message.
            if ((x = Regex.Match(m, @"UNIQUE constraint failed: (\w+)")).Success) return new SqlError(2627, 14, $"Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object 'dbo.{x.Groups[1].Value}'.");
            if ((x = Regex.Match(m, @"NOT NULL constraint failed: (\w+)\.(\w+)")).Success) return new SqlError(515, 16, $"Cannot insert the value NULL into column '{x.Groups[2].Value}', table '{x.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
            if ((x = Regex.Match(m, @"(?:table|view) ""?(\w+)""? already exists")).Success) return new SqlError(2714, 16, $"There is already an object named '{x.Groups[1].Value}' in the database.");
            if ((x = Regex.Match(m, @"index ""?(\w+)""? already exists")).Success) return new SqlError(1913, 16, $"The operation failed because an index or statistics with name '{x.Groups[1].Value}' already exists.");
            if ((x = Regex.Match(m, @"near ""([^""]*)"": syntax error")).Success) return new SqlError(102, 15, $"Incorrect syntax near '{x.Groups[1].Value}'.");
            if ((x = Regex.Match(m, @"no such function: (\w+)")).Success) return new SqlError(195, 15, $"'{x.Groups[1].Value}' is not a recognized built-in function name.");
            if ((x = Regex.Match(m, @"parameters: (@\w+)")).Success) return new SqlError(137, 15, $"Must declare the scalar variable \"{x.Groups[1].Value}\".");
            if (m.Contains("database is locked") || m.Contains("busy")) return new SqlError(1222, 16, "Lock request time out period exceeded.");
            // Arithmetic overflow is reported as conversion error 245 here, where SQL Server
            // raises an arithmetic overflow error such as 8115.
            if (e is FormatException || e is InvalidCastException || e is OverflowException) return new SqlError(245, 16, "Conversion failed: " + m);
            return new SqlError(50000, 16, m);
        }

        // ---------------------------------------------------------------- IRewriteCtx
        public bool DatabaseExists(string db) => srv.DbFile(db) != null;
        public string SchemaFor(string db)
        {
            db = srv.CanonicalDb(db);
            if (string.Equals(db, Db, StringComparison.OrdinalIgnoreCase)) return null;
            if (!attached.TryGetValue(db, out var schema))
            {
                schema = db;
                using (var c = C.CreateCommand()) { c.CommandText = $"ATTACH DATABASE @f AS \"{schema}\""; c.Parameters.AddWithValue("@f", srv.DbFile(db)); c.ExecuteNonQuery(); }
                attached[db] = schema;
            }
            return schema;
        }
        public string SysTable(string obj, string db) { obj = obj.ToLowerInvariant(); sysNeeded.Add((obj, db)); return obj; }
        public Tok SystemVar(string name) => name switch
        {
            "ROWCOUNT" => new Tok(K.Num, rowCount.ToString()),
            "IDENTITY" => new Tok(K.Word, "last_insert_rowid()"),
            "ERROR" => new Tok(K.Num, "0"),
            "TRANCOUNT" => new Tok(K.Num, tranCount.ToString()),
            "SPID" => new Tok(K.Num, "51"),
            "VERSION" => new Tok(K.Str, srv.VersionText),
            "SERVERNAME" or "SERVICENAME" => new Tok(K.Str, TokenWriter.ServerName),
            "FETCH_STATUS" => new Tok(K.Num, "-1"),
            _ => FindVar("@@" + name.ToLowerInvariant()) is Var v ? new Tok(K.Num, Convert.ToString(v.Value)) : throw new SqlError(137, 15, $"Must declare the scalar variable \"@@{name}\".")
        };
        public bool ColumnIsText(string column)
        {
            if (textCols == null || textColsVersion != srv.SchemaVersion)
            {
                textColsVersion = srv.SchemaVersion; textCols = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                foreach (var r in Rows("SELECT p.name, p.type FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table','view')"))
                    textCols[(string)r[0]] = (textCols.TryGetValue((string)r[0], out var b) && b) || Sql.IsTextType(r[1] as string);
            }
            return textCols.TryGetValue(column, out var t) && t;
        }

        // ---------------------------------------------------------------- statements
        static string Nm(List<Tok> t, int i) => i < t.Count ? t[i].V : "";

        /// <summary>The object name at i: the last part of a dotted name; returns the index after it.</summary>
        static int ObjName(List<Tok> t, int i, out string db, out string name)
        {
            var parts = new List<string> { t[i].V };
            while (i + 1 < t.Count && t[i + 1].K == K.Dot) { if (i + 2 < t.Count && t[i + 2].K == K.Dot) { parts.Add("dbo"); i++; } else { parts.Add(t[i + 2].V); i += 2; } }
            name = parts[^1]; db = parts.Count >= 3 ? parts[^3] : null;
            return i + 1;
        }

        /// <summary>"schema." prefix for an object in db (empty for the current database).</summary>
        string Pfx(string db) { var s = db == null ? null : SchemaFor(db); return s == null ? "" : $"\"{s}\"."; }
        static string Q(string n) => "\"" + n.Replace("\"", "\"\"") + "\"";

        void ExecStmt(List<Tok> t)
        {
            if (t.Count == 0) return;
            string k0 = t[0].Up, k1 = t.Count > 1 && t[1].K == K.Word ? t[1].Up : "";
            switch (k0)
            {
                // These statements do nothing here. SQL Server applies the permission change, runs
                // the DBCC command, writes a checkpoint or, for WAITFOR, actually waits.
                case "GO": case "GRANT": case "DENY": case "REVOKE": case "DBCC": case "CHECKPOINT": case "WAITFOR": return;
                case "USE": Use(t[1].V); return;
                // Of the SET options only NOCOUNT has an effect, besides variable assignment.
                // Others such as XACT_ABORT or IDENTITY_INSERT are accepted and ignored, while SQL
                // Server honors them.
                case "SET":
                    if (t[1].K == K.Var)
                    {
                        int eq = 2; string op = t[eq].V;
                        object v = Eval(t.GetRange(eq + 1, t.Count - eq - 1));
                        if (op.Length == 2) v = Scalar($"SELECT @a {(op[0] == '+' && VarIsText(t[1].V) ? "||" : op[0].ToString())} @b".Replace("@a", Lit(FindVar(t[1].V)?.Value)).Replace("@b", Lit(v)));
                        SetVar(t[1].V, v);
                    }
                    else if (k1 == "NOCOUNT") nocount = t[2].Is("ON");
                    return;
                case "DECLARE": Declare(t); return;
                case "SELECT": case "WITH": Select(t); return;
                case "INSERT": case "UPDATE": case "DELETE": case "MERGE": Dml(t); return;
                case "CREATE": case "ALTER": case "DROP": Ddl(t, k0, k1); return;
                case "EXEC": case "EXECUTE": ExecProc(t); return;
                case "RETURN": returnValue = t.Count > 1 ? (int)Conv.ToLong(Eval(t.GetRange(1, t.Count - 1)) ?? 0L) : 0; throw new ReturnSignal();
                case "BREAK": case "CONTINUE": throw new LoopSignal { Break = k0 == "BREAK" };
                case "PRINT": Info(0, Conv.ToText(Eval(t.GetRange(1, t.Count - 1))) ?? ""); return;
                case "RAISERROR": case "THROW": RaiseError(t); return;
                case "BEGIN": BeginTran(); return;
                case "COMMIT": if (tranCount > 0 && --tranCount == 0) Run("COMMIT"); return;
                case "ROLLBACK": if (tranCount > 0) { tranCount = 0; Run("ROLLBACK"); } return;
                // SAVE TRANSACTION sets no savepoint, and the ROLLBACK case above ignores any
                // savepoint name and undoes the whole transaction. SQL Server rolls back only to
                // the named savepoint and keeps the transaction open.
                case "SAVE": return;
                case "TRUNCATE":
                    {
                        ObjName(t, 2, out var db, out var name);
                        Run($"DELETE FROM {Pfx(db)}{Q(name)}");
                        if (Scalar($"SELECT count(*) FROM {Pfx(db)}sqlite_master WHERE name='sqlite_sequence'") is long n && n > 0) Run($"DELETE FROM {Pfx(db)}sqlite_sequence WHERE name='{name}'");
                        Done(0, 0); return;
                    }
                case "BACKUP": srv.Backup(this, t, W); return;
                case "RESTORE": srv.Restore(this, t, W); return;
                default: throw new SqlError(102, 15, $"Incorrect syntax near '{t[0].V}'.");
            }
        }

        static string Lit(object v) => v switch { null => "NULL", string s => "'" + s.Replace("'", "''") + "'", double d => d.ToString("R", System.Globalization.CultureInfo.InvariantCulture), _ => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) };

        object Eval(List<Tok> expr) => Scalar("SELECT " + Rw(expr));
        public string EvalText(Tok t) => t.K == K.Var ? Conv.ToText(FindVar(t.V)?.Value) : t.V;

        void Declare(List<Tok> t)
        {
            int i = 1;
            while (i < t.Count)
            {
                string name = t[i++].V.ToLowerInvariant();
                if (i < t.Count && t[i].Is("AS")) i++;
                if (i < t.Count && t[i].Is("TABLE")) throw new SqlError(102, 15, "Table variables are not supported by the stand-in.");
                int s = i, depth = 0;
                while (i < t.Count && !(depth == 0 && (t[i].K == K.Comma || (t[i].K == K.Op && t[i].V == "=")))) { if (t[i].K == K.LP) depth++; else if (t[i].K == K.RP) depth--; i++; }
                var v = new Var(Sql.TypeText(t, s, i), null);
                scopes[^1][name] = v;
                if (i < t.Count && t[i].V == "=")
                {
                    int e = ++i; depth = 0;
                    while (e < t.Count && !(depth == 0 && t[e].K == K.Comma)) { if (t[e].K == K.LP) depth++; else if (t[e].K == K.RP) depth--; e++; }
                    SetVar(name, Eval(t.GetRange(i, e - i))); i = e;
                }
                if (i < t.Count && t[i].K == K.Comma) i++;
            }
        }

        void RaiseError(List<Tok> t)
        {
            var args = new List<List<Tok>> { new List<Tok>() }; int depth = 0;
            for (int i = t[0].Is("THROW") ? 1 : 2; i < t.Count; i++)
            {
                if (t[i].K == K.LP) depth++; else if (t[i].K == K.RP) { if (--depth < 0) break; }
                if (depth == 0 && t[i].K == K.Comma) { args.Add(new List<Tok>()); continue; }
                args[^1].Add(t[i]);
            }
            if (t[0].Is("THROW"))
            {
                if (args[0].Count == 0) throw LastError ?? new SqlError(50000, 16, "");
                throw new SqlError((int)Conv.ToLong(Eval(args[0])), 16, Conv.ToText(Eval(args[1])), (int)Conv.ToLong(Eval(args[2])));
            }
            var first = Eval(args[0]);
            int sev = args.Count > 1 ? (int)Conv.ToLong(Eval(args[1])) : 16, state = args.Count > 2 ? (int)Conv.ToLong(Eval(args[2])) : 1;
            string msg = Conv.ToText(first);
            // Each format specifier is replaced by the next argument's plain text, with width,
            // precision and flags ignored. SQL Server's RAISERROR applies them as printf does.
            if (args.Count > 3) { var fa = args.Skip(3).Select(a => (object)Conv.ToText(Eval(a))).ToArray(); int n = 0; msg = Regex.Replace(msg, @"%[-+ 0#]*\d*(?:\.\d+)?[a-z]+", _ => n < fa.Length ? (string)fa[n++] : ""); }
            if (sev <= 10) { W.Message(false, 50000, sev, state, msg); return; }
            throw new SqlError(first is long num ? (int)num : 50000, sev, msg, state);
        }

        void Use(string db)
        {
            var canon = srv.CanonicalDb(db);
            if (srv.DbFile(canon) == null) throw new SqlError(911, 16, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
            srv.CheckAccess(Login, canon, true);
            if (string.Equals(canon, Db, StringComparison.OrdinalIgnoreCase)) { Info(5701, $"Changed database context to '{Db}'."); return; }
            if (tranCount > 0) throw new SqlError(3902, 16, "USE inside a transaction is not supported by the stand-in.");
            string old = Db; Db = canon; Open();
            W.EnvDatabase(Db, old); Info(5701, $"Changed database context to '{Db}'.");
        }

        void Select(List<Tok> t)
        {
            // SELECT @a = expr, ... : assignment
            bool assign = t[0].Is("SELECT") && t.Count > 2 && t[1].K == K.Var && t[2].K == K.Op && t[2].V == "=";
            if (assign)
            {
                var targets = new List<string>(); var q = new List<Tok> { t[0] }; int depth = 0;
                for (int i = 1; i < t.Count; i++)
                {
                    if (t[i].K == K.LP) depth++; else if (t[i].K == K.RP) depth--;
                    if (depth == 0 && t[i].K == K.Var && (t[i - 1].Is("SELECT") || t[i - 1].K == K.Comma) && i + 1 < t.Count && t[i + 1].V == "=") { targets.Add(t[i].V); i++; continue; }
                    q.Add(t[i]);
                }
                var rows = Rows(Rw(q));
                if (rows.Count > 0) for (int i = 0; i < targets.Count; i++) SetVar(targets[i], rows[^1][i]);
                rowCount = rows.Count; return;
            }
            int into = -1, dd = 0;
            for (int i = 0; i < t.Count; i++) { if (t[i].K == K.LP) dd++; else if (t[i].K == K.RP) dd--; else if (dd == 0 && t[i].Is("INTO")) { into = i; break; } else if (dd == 0 && t[i].Is("FROM")) break; }
            if (into > 0)
            {
                int after = ObjName(t, into + 1, out var db, out var name);
                var q = t.Take(into).Concat(t.Skip(after)).ToList();
                int n = Run($"CREATE {(name.StartsWith("#") ? "TEMP " : "")}TABLE {Pfx(db)}{Q(name)} AS {Rw(q)}");
                srv.Touch(); Done(0xC3, (long)Scalar($"SELECT count(*) FROM {Pfx(db)}{Q(name)}")); return;
            }
            if (t[0].Is("WITH"))
            {
                // a CTE in front of INSERT/UPDATE/DELETE: the first statement keyword outside the parentheses decides
                int d = 0; Tok main = null;
                foreach (var x in t.Skip(1)) { if (x.K == K.LP) d++; else if (x.K == K.RP) d--; else if (d == 0 && x.IsAny("SELECT", "INSERT", "UPDATE", "DELETE")) { main = x; break; } }
                if (main != null && !main.Is("SELECT")) { Dml(t, main.Up); return; }
            }
            string q1 = Rw(t); var (rs, cols) = Query(q1, hints);
            if (cols.Count > 0) Send(cols, rs); else Done(0, 0);
        }

        void Dml(List<Tok> t, string kind = null)
        {
            string k0 = kind ?? t[0].Up; string prefix = "";
            if (k0 == "INSERT" && t[0].Is("INSERT"))
            {
                int i = t[1].Is("INTO") ? 2 : 1;
                int after = ObjName(t, i, out var db, out var name);
                string pfx = Pfx(db);
                var meta = srv.Meta(this, pfx);
                if (meta.TryGetValue("ignoredup:" + name.ToLowerInvariant(), out _)) prefix = "INSERT OR IGNORE";
                if (after < t.Count && !(t[after].K == K.LP) && meta.TryGetValue("ident:" + name.ToLowerInvariant(), out var identCol) && !t[after].IsAny("DEFAULT"))
                {
                    var cols = Rows($"SELECT name FROM pragma_table_info('{name.Replace("'", "''")}', '{(pfx == "" ? "main" : pfx.Trim('.', '"'))}')")
                        .Select(r => (string)r[0]).Where(c => !c.Equals(identCol, StringComparison.OrdinalIgnoreCase)).ToList();
                    var ins = new List<Tok> { new Tok(K.LP, "(") };
                    foreach (var c in cols) { if (ins.Count > 1) ins.Add(new Tok(K.Comma, ",")); ins.Add(new Tok(K.Name, c)); }
                    ins.Add(new Tok(K.RP, ")"));
                    t = new List<Tok>(t); t.InsertRange(after, ins);
                }
            }
            string sql = Rw(t);
            if (prefix != "") sql = prefix + sql.Substring(6);
            int n = Run(sql);
            Done(k0 == "INSERT" ? 0xC3 : k0 == "DELETE" ? 0xC4 : 0xC5, n);
        }
    }
}
