// Stand-in for Microsoft SQL Server: a TDS server that runs the statements on SQLite.
// This file: DDL, stored procedures, EXEC of system procedures, logins and users, and the sys.* /
// INFORMATION_SCHEMA views, which are filled into an in-memory "sys" schema before a statement reads them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    partial class Session
    {
        static List<List<Tok>> SplitTop(List<Tok> t, int from, int to)
        {
            var r = new List<List<Tok>> { new List<Tok>() }; int d = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].K == K.LP) d++; else if (t[i].K == K.RP) d--;
                if (d == 0 && t[i].K == K.Comma) { r.Add(new List<Tok>()); continue; }
                r[^1].Add(t[i]);
            }
            return r.Where(x => x.Count > 0).ToList();
        }

        List<Tok> ArgTokens(List<Tok> t) => t.Count == 1 && t[0].K == K.Name || (t.Count == 1 && t[0].K == K.Word && !t[0].IsAny("NULL", "DEFAULT")) ? new List<Tok> { new Tok(K.Str, t[0].V) } : t;
        string StrArg(List<Tok> t) => Conv.ToText(Eval(ArgTokens(t)));

        // ---------------------------------------------------------------- DDL
        void Ddl(List<Tok> t, string k0, string k1)
        {
            int i = 2; bool ifExists = false;
            if (k0 == "DROP" && t.Count > 3 && t[2].Is("IF") && t[3].Is("EXISTS")) { ifExists = true; i = 4; }
            string db, name;
            switch (k1)
            {
                case "DATABASE":
                    if (k0 == "CREATE")
                    {
                        int on = t.FindIndex(x => x.Is("NAME"));
                        srv.CreateDatabase(t[2].V, on > 0 && on + 2 < t.Count ? t[on + 2].V : t[2].V);
                    }
                    else if (k0 == "DROP") foreach (var part in SplitTop(t, i, t.Count)) srv.DropDatabase(part[0].V, ifExists, Db);
                    break;
                case "TABLE":
                    i = ObjName(t, i, out db, out name);
                    if (k0 == "CREATE") CreateTable(t, i, db, name);
                    else if (k0 == "DROP")
                    {
                        foreach (var part in SplitTop(t, t.FindIndex(x => x.Is("TABLE")) + (ifExists ? 3 : 1), t.Count))
                        {
                            ObjName(part, 0, out db, out name);
                            Run($"DROP TABLE {(ifExists ? "IF EXISTS " : "")}{Pfx(db)}{Q(name)}");
                            Run($"DELETE FROM {Pfx(db)}__tsql_meta WHERE k IN ('ident:{name.ToLowerInvariant()}','ignoredup:{name.ToLowerInvariant()}')");
                        }
                    }
                    else AlterTable(t, i, db, name);
                    break;
                case "UNIQUE": case "CLUSTERED": case "NONCLUSTERED": case "INDEX":
                    {
                        int ip = t.FindIndex(x => x.Is("INDEX"));
                        bool unique = t.Take(ip).Any(x => x.Is("UNIQUE"));
                        i = ip + 1 + (t[ip + 1].Is("IF") ? 2 : 0); ifExists |= t[ip + 1].Is("IF");
                        string idx = t[i].V;
                        if (k0 == "DROP")
                        {
                            if (t.Count > i + 1 && t[i + 1].K == K.Dot) idx = t[i + 2].V;
                            int on = t.FindIndex(x => x.Is("ON")); db = null;
                            if (on > 0) ObjName(t, on + 1, out db, out _);
                            Run($"DROP INDEX {(ifExists ? "IF EXISTS " : "")}{Pfx(db)}{Q(idx)}"); break;
                        }
                        int after = ObjName(t, i + 2, out db, out name);
                        // ALTER INDEX ... DISABLE does nothing here and other ALTER INDEX forms
                        // become REINDEX, unlike SQL Server, where a disabled index is neither
                        // used nor maintained until rebuilt.
                        if (idx.Equals("ALL", StringComparison.OrdinalIgnoreCase) || k0 == "ALTER") { if (k0 == "ALTER") Run(t.Any(x => x.Is("DISABLE")) ? "SELECT 1" : $"REINDEX {Pfx(db)}{Q(idx.Equals("ALL", StringComparison.OrdinalIgnoreCase) ? name : idx)}"); break; }
                        int rp = Sql.Close(t, after);
                        var cols = SplitTop(t, after + 1, rp).Select(c => Q(c[0].V) + (c.Count > 1 && c[1].Is("DESC") ? " DESC" : "")).ToList();
                        string where = "";
                        int w = t.FindIndex(rp, x => x.Is("WHERE"));
                        if (w > 0) { int e = t.FindIndex(w, x => x.IsAny("WITH", "ON")); where = " WHERE " + Sql.Rewrite(t.GetRange(w + 1, (e < 0 ? t.Count : e) - w - 1), this); }
                        if (IgnoreDup(t, rp)) SetMeta(db, "ignoredup:" + name.ToLowerInvariant(), "1");
                        // Only key columns are kept: INCLUDE is dropped and CLUSTERED has no
                        // effect, whereas SQL Server stores included columns and orders the table
                        // by a clustered index.
                        Run($"CREATE {(unique ? "UNIQUE " : "")}INDEX {Pfx(db)}{Q(idx)} ON {Q(name)} ({string.Join(", ", cols)}){where}");
                        break;
                    }
                case "PROC": case "PROCEDURE":
                    {
                        i = ObjName(t, i, out db, out name);
                        string pfx = Pfx(db);
                        if (k0 == "DROP")
                        {
                            foreach (var part in SplitTop(t, t.FindIndex(x => x.IsAny("PROC", "PROCEDURE")) + (ifExists ? 3 : 1), t.Count))
                            {
                                ObjName(part, 0, out db, out name);
                                if (Exec($"DELETE FROM {Pfx(db)}__tsql_procs WHERE name = @n", ("@n", name)) == 0 && !ifExists)
                                    throw new SqlError(3701, 11, $"Cannot drop the procedure '{name}', because it does not exist or you do not have permission.");
                            }
                            break;
                        }
                        int d = 0, asAt = -1;
                        for (int j = i; j < t.Count; j++) { if (t[j].K == K.LP) d++; else if (t[j].K == K.RP) d--; else if (d == 0 && t[j].Is("AS")) { asAt = j; break; } }
                        if (asAt < 0) throw new SqlError(102, 15, "Incorrect syntax near the end of the procedure.");
                        int pe = t.FindIndex(i, x => x.Is("WITH")); if (pe < 0 || pe > asAt) pe = asAt;
                        var ps = t.GetRange(i, pe - i); if (ps.Count > 0 && ps[0].K == K.LP && ps[^1].K == K.RP) ps = ps.GetRange(1, ps.Count - 2);
                        if (k0 == "CREATE" && Rows($"SELECT 1 FROM {pfx}__tsql_procs WHERE name = '{name.Replace("'", "''")}'").Count > 0)
                            throw new SqlError(2714, 16, $"There is already an object named '{name}' in the database.");
                        // The body is kept as text and parsed at first call, and ALTER of a
                        // missing procedure creates it; SQL Server checks syntax at CREATE and
                        // rejects ALTER of a procedure that does not exist.
                        Exec($"INSERT OR REPLACE INTO {pfx}__tsql_procs(name, params, body) VALUES (@n, @p, @b)",
                            ("@n", name), ("@p", Sql.Text(ps)), ("@b", Sql.Text(t.Skip(asAt + 1))));
                        break;
                    }
                case "VIEW":
                    i = ObjName(t, i, out db, out name);
                    if (k0 == "DROP") { Run($"DROP VIEW {(ifExists ? "IF EXISTS " : "")}{Pfx(db)}{Q(name)}"); break; }
                    if (k0 == "ALTER") Run($"DROP VIEW IF EXISTS {Pfx(db)}{Q(name)}");
                    Run($"CREATE VIEW {Pfx(db)}{Q(name)} AS {Sql.Rewrite(t.Skip(t.FindIndex(i, x => x.Is("AS")) + 1).ToList(), this)}");
                    break;
                case "LOGIN":
                    {
                        string login = t[2].V, pwd = null, defDb = null;
                        int pi = t.FindIndex(x => x.Is("PASSWORD")); if (pi > 0) pwd = StrArg(new List<Tok> { t[pi + 2] });
                        int di = t.FindIndex(x => x.Is("DEFAULT_DATABASE")); if (di > 0) defDb = t[di + 2].V;
                        srv.Login(k0, login, pwd, defDb, t.Any(x => x.Is("DISABLE")) ? false : t.Any(x => x.Is("ENABLE")) ? true : (bool?)null);
                        break;
                    }
                case "USER":
                    {
                        string user = t[i].V;
                        if (k0 == "CREATE")
                        {
                            int fi = t.FindIndex(x => x.Is("LOGIN"));
                            string login = fi > 0 ? t[fi + 1].V : t.Any(x => x.Is("WITHOUT")) ? null : user;
                            if (Rows($"SELECT 1 FROM __tsql_users WHERE name = '{user.Replace("'", "''")}'").Count > 0)
                                throw new SqlError(15023, 16, $"User, group, or role '{user}' already exists in the current database.");
                            if (login != null && !srv.LoginExists(login)) throw new SqlError(15007, 16, $"'{login}' is not a valid login or you do not have permission.");
                            Exec("INSERT INTO __tsql_users(name, login, roles) VALUES (@n, @l, '')", ("@n", user), ("@l", login));
                        }
                        else if (k0 == "DROP" && Exec("DELETE FROM __tsql_users WHERE name = @n", ("@n", user)) == 0 && !ifExists)
                            throw new SqlError(15151, 16, $"Cannot drop the user '{user}', because it does not exist or you do not have permission.");
                        break;
                    }
                case "ROLE":
                    // CREATE ROLE and DROP ROLE do nothing in this stub, unlike SQL Server, which
                    // creates and removes the role.
                    if (k0 == "ALTER" && t.Count > 5 && t[3].IsAny("ADD", "DROP")) RoleMember(t[2].V, t[5].V, t[3].Is("ADD"));
                    break;
                // These statements are accepted and do nothing here, whereas SQL Server creates
                // the schema or statistics or changes ownership.
                case "SCHEMA": case "AUTHORIZATION": case "STATISTICS": break;
                default: throw new SqlError(102, 15, $"{k0} {k1} is not supported by the SQL Server stand-in.");
            }
            srv.Touch(); Done(0, 0);
        }

        int Exec(string sql, params (string, object)[] ps)
        {
            using var c = C.CreateCommand(); c.CommandText = sql;
            foreach (var (n, v) in ps) c.Parameters.AddWithValue(n, v ?? DBNull.Value);
            return c.ExecuteNonQuery();
        }

        void SetMeta(string db, string k, string v) => Exec($"INSERT OR REPLACE INTO {Pfx(db)}__tsql_meta(k, v) VALUES (@k, @v)", ("@k", k), ("@v", v));

        static bool IgnoreDup(List<Tok> t, int from)
        {
            for (int j = from; j + 2 < t.Count; j++) if (t[j].Is("IGNORE_DUP_KEY") && t[j + 2].Is("ON")) return true;
            return false;
        }

        static readonly string[] ColWords = { "IDENTITY", "NOT", "NULL", "PRIMARY", "UNIQUE", "DEFAULT", "CONSTRAINT", "COLLATE", "REFERENCES", "CHECK", "ROWGUIDCOL", "SPARSE", "FOREIGN", "AS", "CLUSTERED", "NONCLUSTERED", "WITH", "ON" };

        class ColDef { public string Name, Type, Default; public bool Identity, NotNull, Pk, Unique; public long Seed = 1; }

        ColDef ParseCol(List<Tok> c)
        {
            var d = new ColDef { Name = c[0].V }; int i = 1;
            while (i < c.Count && !c[i].IsAny(ColWords)) i++;
            // A computed column (name AS expression) has no type before AS, so it becomes a plain
            // sql_variant column and its expression is skipped below, unlike SQL Server, which
            // computes the value.
            d.Type = Sql.TypeText(c, 1, i); if (d.Type == "") d.Type = "sql_variant";
            while (i < c.Count)
            {
                var k = c[i];
                // Only the seed is read, so values step by one here; SQL Server's IDENTITY(1000,
                // 5) gives 1000, 1005.
                if (k.Is("IDENTITY")) { d.Identity = true; if (i + 2 < c.Count && c[i + 1].K == K.LP) { d.Seed = long.Parse(c[i + 2].V); i = Sql.Close(c, i + 1); } }
                else if (k.Is("NOT") && i + 1 < c.Count && c[i + 1].Is("NULL")) { d.NotNull = true; i++; }
                else if (k.Is("PRIMARY")) { d.Pk = true; i++; }
                else if (k.Is("UNIQUE")) d.Unique = true;
                else if (k.IsAny("CONSTRAINT", "COLLATE")) i++;
                else if (k.Is("DEFAULT"))
                {
                    int s = ++i, depth = 0;
                    while (i < c.Count && (depth > 0 || !c[i].IsAny(ColWords) || i == s)) { if (c[i].K == K.LP) depth++; else if (c[i].K == K.RP) depth--; i++; }
                    d.Default = Sql.Rewrite(c.GetRange(s, i - s), this); continue;
                }
                else if (k.K == K.LP || k.IsAny("REFERENCES", "CHECK", "FOREIGN")) { while (i + 1 < c.Count && !c[i + 1].IsAny("NOT", "NULL", "DEFAULT", "CONSTRAINT", "PRIMARY", "UNIQUE", "IDENTITY")) i++; }
                i++;
            }
            return d;
        }

        static string ColSql(ColDef d, bool rowidPk)
        {
            if (rowidPk) return $"  {Q(d.Name)} INTEGER PRIMARY KEY AUTOINCREMENT";
            var sb = new StringBuilder($"  {Q(d.Name)} {d.Type}");
            if (d.NotNull && !d.Identity) sb.Append(" NOT NULL");
            if (d.Default != null) sb.Append($" DEFAULT ({d.Default})");
            // Every text column compares case-insensitively here, even one declared with a
            // case-sensitive collation such as Latin1_General_CS_AS, which SQL Server honours.
            if (Sql.IsTextType(d.Type)) sb.Append(" COLLATE NOCASE");
            return sb.ToString();
        }

        void CreateTable(List<Tok> t, int lp, string db, string name)
        {
            int rp = Sql.Close(t, lp); string pfx = Pfx(db);
            var cols = new List<ColDef>(); List<string> pk = null; var uniques = new List<List<string>>(); bool ignoreDup = IgnoreDup(t, lp);
            foreach (var item in SplitTop(t, lp + 1, rp))
            {
                int j = item[0].Is("CONSTRAINT") ? 2 : 0;
                if (item[j].IsAny("PRIMARY", "UNIQUE"))
                {
                    int g = item.FindIndex(x => x.K == K.LP);
                    var names = SplitTop(item, g + 1, Sql.Close(item, g)).Select(x => x[0].V).ToList();
                    if (item[j].Is("PRIMARY")) pk = names; else uniques.Add(names);
                }
                else if (!item[j].IsAny("FOREIGN", "CHECK")) cols.Add(ParseCol(item));
            }
            var ident = cols.FirstOrDefault(c => c.Identity);
            pk ??= cols.Where(c => c.Pk).Select(c => c.Name).ToList() is var l && l.Count > 0 ? l : null;
            // An IDENTITY column without another primary key becomes an INTEGER PRIMARY KEY here,
            // so it is unique and its declared type is replaced; in SQL Server identity alone adds
            // no key.
            bool rowid = ident != null && (pk == null || (pk.Count == 1 && pk[0].Equals(ident.Name, StringComparison.OrdinalIgnoreCase)));
            var lines = cols.Select(c => ColSql(c, rowid && c == ident)).ToList();
            if (pk != null && !rowid) lines.Add($"  PRIMARY KEY ({string.Join(", ", pk.Select(Q))})");
            lines.AddRange(uniques.Select(u => $"  UNIQUE ({string.Join(", ", u.Select(Q))})"));
            bool temp = name.StartsWith("#");
            Run($"CREATE {(temp ? "TEMP " : "")}TABLE {pfx}{Q(name)} (\n{string.Join(",\n", lines)}\n)");
            // In a # table an identity that is not the rowid key stays NULL here, while SQL Server
            // numbers it as in any table.
            if (temp) return;
            if (ident != null)
            {
                SetMeta(db, "ident:" + name.ToLowerInvariant(), ident.Name);
                // Here the identity is the copied rowid, so the seed is ignored: IDENTITY(100, 1)
                // starts at 1 in an empty table, not at 100 as in SQL Server.
                if (!rowid) Run($"CREATE TRIGGER {pfx}{Q("__tsql_ident_" + name)} AFTER INSERT ON {Q(name)} WHEN new.{Q(ident.Name)} IS NULL BEGIN UPDATE {Q(name)} SET {Q(ident.Name)} = new.rowid WHERE rowid = new.rowid; END");
                else if (ident.Seed != 1) Run($"INSERT INTO {pfx}sqlite_sequence(name, seq) VALUES ('{name.Replace("'", "''")}', {ident.Seed - 1})");
            }
            if (ignoreDup) SetMeta(db, "ignoredup:" + name.ToLowerInvariant(), "1");
        }

        void AlterTable(List<Tok> t, int a, string db, string name)
        {
            string tbl = Pfx(db) + Q(name);
            if (a < t.Count && t[a].Is("WITH")) a += 2;
            string op = a < t.Count ? t[a].Up : "";
            if (op == "ADD")
            {
                int j = a + 1; string cname = null;
                if (t[j].Is("CONSTRAINT")) { cname = t[j + 1].V; j += 2; }
                if (t[j].Is("DEFAULT"))
                {
                    int f = t.FindLastIndex(x => x.Is("FOR"));
                    SchemaEdit(db, name, t[f + 1].V, def => Regex.Replace(def, @" DEFAULT \((?>[^()]+|\((?<d>)|\)(?<-d>))*\)", "") + $" DEFAULT ({Sql.Rewrite(t.GetRange(j + 1, f - j - 1), this)})");
                }
                else if (t[j].IsAny("PRIMARY", "UNIQUE"))
                {
                    int g = t.FindIndex(j, x => x.K == K.LP);
                    var cols = SplitTop(t, g + 1, Sql.Close(t, g)).Select(x => Q(x[0].V));
                    if (IgnoreDup(t, g)) SetMeta(db, "ignoredup:" + name.ToLowerInvariant(), "1");
                    // A primary key added this way allows NULLs and a UNIQUE one more than one
                    // NULL, unlike SQL Server, which requires NOT NULL key columns and allows a
                    // single NULL under UNIQUE.
                    Run($"CREATE UNIQUE INDEX IF NOT EXISTS {Pfx(db)}{Q(cname ?? "UQ_" + name + "_" + Guid.NewGuid().ToString("N"))} ON {Q(name)} ({string.Join(", ", cols)})");
                }
                else if (!t[j].IsAny("FOREIGN", "CHECK"))
                {
                    foreach (var item in SplitTop(t, j, t.Count))
                    {
                        var d = ParseCol(item); string def = d.Default; d.Default = null;
                        if (d.Default == null && d.NotNull && def == null) d.NotNull = false;
                        // Added columns are always nullable here; with a default only the existing
                        // NULLs are filled, whereas SQL Server enforces NOT NULL on the new
                        // column.
                        bool nn = d.NotNull; d.NotNull = false;
                        Run($"ALTER TABLE {tbl} ADD COLUMN {ColSql(d, false).Trim()}");
                        if (def != null)
                        {
                            SchemaEdit(db, name, d.Name, s => s + $" DEFAULT ({def})");
                            if (nn) Run($"UPDATE {tbl} SET {Q(d.Name)} = ({def}) WHERE {Q(d.Name)} IS NULL");
                        }
                    }
                }
            }
            else if (op == "DROP")
            {
                if (t[a + 1].Is("COLUMN")) foreach (var c in SplitTop(t, a + 2, t.Count)) Run($"ALTER TABLE {tbl} DROP COLUMN {Q(c[0].V)}");
                else if (t[a + 1].Is("CONSTRAINT")) foreach (var c in SplitTop(t, a + 2, t.Count)) Run($"DROP INDEX IF EXISTS {Pfx(db)}{Q(c[0].V)}");
            }
            else if (op == "ALTER" && t[a + 1].Is("COLUMN"))
            {
                // Only the declared type text changes: nullability is ignored and stored values
                // are not converted, unlike SQL Server.
                int e = a + 3; while (e < t.Count && !t[e].IsAny("NULL", "NOT", "COLLATE")) e++;
                string type = Sql.TypeText(t, a + 3, e);
                SchemaEdit(db, name, t[a + 2].V, s => Regex.Replace(s, @"^(\s*,?\s*""(?:[^""]|"""")*""\s+)\S+", "${1}" + type));
            }
            else if (op == "REBUILD") { if (IgnoreDup(t, a)) SetMeta(db, "ignoredup:" + name.ToLowerInvariant(), "1"); }
            else if (op != "CHECK" && op != "NOCHECK" && op != "SET" && op != "ENABLE" && op != "DISABLE")
                throw new SqlError(102, 15, $"Incorrect syntax near '{op}'.");
        }

        /// <summary>Edits one column's definition in the stored CREATE TABLE text (defaults and declared types only).</summary>
        void SchemaEdit(string db, string table, string column, Func<string, string> edit)
        {
            string pfx = Pfx(db);
            var sql = Scalar($"SELECT sql FROM {pfx}sqlite_master WHERE type='table' AND name = '{table.Replace("'", "''")}' COLLATE NOCASE") as string;
            if (sql == null) throw new SqlError(4902, 16, $"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.");
            var m = Regex.Match(sql, $@"(?<=[(,]\s*)""{Regex.Escape(column.Replace("\"", "\"\""))}""", RegexOptions.IgnoreCase);
            if (!m.Success) throw new SqlError(4924, 16, $"ALTER TABLE ALTER COLUMN failed because column '{column}' does not exist in table '{table}'.");
            int end = m.Index, depth = 0; bool q = false;
            for (; end < sql.Length; end++)
            {
                char ch = sql[end];
                if (ch == '\'') q = !q;
                if (q) continue;
                if (ch == '(') depth++; else if (ch == ')') { if (depth-- == 0) break; } else if (ch == ',' && depth == 0) break;
            }
            while (end > m.Index && char.IsWhiteSpace(sql[end - 1])) end--;
            string newSql = sql.Substring(0, m.Index) + edit(sql.Substring(m.Index, end - m.Index)) + sql.Substring(end);
            long v = (long)Scalar($"PRAGMA {pfx}schema_version");
            Run($"PRAGMA {pfx}writable_schema=ON");
            try { Exec($"UPDATE {pfx}sqlite_master SET sql = @s WHERE type='table' AND name = @n COLLATE NOCASE", ("@s", newSql), ("@n", table)); }
            finally { Run($"PRAGMA {pfx}writable_schema=OFF"); }
            Run($"PRAGMA {pfx}schema_version={v + 1}");
        }

        // ---------------------------------------------------------------- EXEC and procedures
        void ExecProc(List<Tok> t)
        {
            int i = 1; string retVar = null;
            if (t.Count > 3 && t[1].K == K.Var && t[2].V == "=") { retVar = t[1].V; i = 3; }
            if (t[i].K == K.LP)
            {
                string sql = Conv.ToText(Eval(t.GetRange(i + 1, Sql.Close(t, i) - i - 1)));
                var saved = scopes; scopes = new List<Dictionary<string, Var>> { new Dictionary<string, Var>() };
                try { ExecAll(new Parser(Sql.Tokenize(sql)).All()); } finally { scopes = saved; }
                return;
            }
            int after = ObjName(t, i, out var db, out var name);
            var args = new List<(string, object, string)>();
            foreach (var a in SplitTop(t, after, t.Count))
            {
                string pn = null; var v = a;
                if (a.Count > 2 && a[0].K == K.Var && a[1].V == "=") { pn = a[0].V; v = a.GetRange(2, a.Count - 2); }
                string outVar = null;
                if (v.Count > 1 && v[^1].IsAny("OUTPUT", "OUT")) { v = v.GetRange(0, v.Count - 1); if (v.Count == 1 && v[0].K == K.Var) outVar = v[0].V; }
                args.Add((pn, v.Count == 1 && v[0].Is("DEFAULT") ? DefaultArg : Eval(ArgTokens(v)), outVar));
            }
            int status = CallProc(db == null ? name : db + ".dbo." + name, args, false);
            if (retVar != null) SetVar(retVar, (long)status);
            W.ReturnStatus(status); W.Done(0xFE, 0, 0, 0);
        }

        static readonly object DefaultArg = new object();
        readonly Dictionary<string, List<Node>> procCache = new Dictionary<string, List<Node>>();

        int CallProc(string fullName, List<(string name, object value, string outVar)> args, bool inner)
        {
            ObjName(Sql.Tokenize(fullName), 0, out var db, out var name);
            object A(int n) => n < args.Count ? args[n].value : null;
            string S(int n) => Conv.ToText(A(n));
            switch (name.ToLowerInvariant())
            {
                case "sp_executesql":
                    {
                        var decl = args.Count > 1 ? ParamDecl(S(1)) : new List<(string, string, List<Tok>, bool)>();
                        var vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
                        for (int k = 0; k < decl.Count; k++)
                        {
                            var a = args.Skip(2).Select((x, ix) => (x, ix)).FirstOrDefault(x => string.Equals(x.x.name, decl[k].Item1, StringComparison.OrdinalIgnoreCase) || (x.x.name == null && x.ix == k));
                            // A declared parameter not supplied is NULL here, unlike SQL Server,
                            // which raises error 8178.
                            vars[decl[k].Item1.ToLowerInvariant()] = new Var(decl[k].Item2, a.x.value == null ? null : Functions.ConvertTo(decl[k].Item2, a.x.value, null));
                        }
                        var saved = scopes; scopes = new List<Dictionary<string, Var>> { vars };
                        try { ExecAll(new Parser(Sql.Tokenize(S(0))).All()); } catch (ReturnSignal) { } finally { scopes = saved; }
                        // OUTPUT parameters of sp_executesql are not copied back in this stub,
                        // unlike SQL Server.
                        return 0;
                    }
                // An object name argument is ignored, so the whole database is reported, unlike
                // SQL Server, which then reports that table.
                case "sp_spaceused": SpaceUsed(); return 0;
                case "sp_recompile": Info(15070, $"Object '{S(0)}' was successfully marked for recompilation."); return 0;
                case "sp_addrolemember": case "sp_droprolemember": RoleMember(S(0), S(1), name.StartsWith("sp_add", StringComparison.OrdinalIgnoreCase)); return 0;
                case "sp_rename":
                    {
                        string[] p = S(0).Split('.').Select(x => x.Trim('[', ']')).ToArray();
                        // Any object type other than COLUMN is done as a table rename, so an INDEX
                        // rename, which SQL Server supports, becomes ALTER TABLE on the index
                        // name.
                        if ((S(2) ?? "").Equals("COLUMN", StringComparison.OrdinalIgnoreCase)) Run($"ALTER TABLE {Q(p[^2])} RENAME COLUMN {Q(p[^1])} TO {Q(S(1))}");
                        else Run($"ALTER TABLE {Q(p[^1])} RENAME TO {Q(S(1))}");
                        srv.Touch(); return 0;
                    }
                // These return 0 and change nothing here, whereas SQL Server applies the setting.
                case "sp_fulltext_database": case "sp_dboption": case "sp_dbcmptlevel": case "sp_changedbowner": case "sp_configure":
                case "sp_updatestats": case "sp_addsrvrolemember": case "sp_defaultdb": case "sp_reset_connection": return 0;
                case "sp_addlogin": srv.Login("CREATE", S(0), S(1), S(2), null); return 0;
                case "sp_droplogin": srv.Login("DROP", S(0), null, null, null); return 0;
                case "sp_password": srv.Login("ALTER", S(2), S(1), null, null); return 0;
            }
            string savedDb = null;
            if (db != null && !string.Equals(srv.CanonicalDb(db), Db, StringComparison.OrdinalIgnoreCase))
            {
                if (srv.DbFile(db) == null) throw new SqlError(2812, 16, $"Could not find stored procedure '{fullName}'.");
                savedDb = Db; Db = srv.CanonicalDb(db); Open();
            }
            try
            {
                var row = Rows($"SELECT params, body FROM __tsql_procs WHERE name = '{name.Replace("'", "''")}'").FirstOrDefault();
                if (row == null) throw new SqlError(2812, 16, $"Could not find stored procedure '{name}'.");
                var decl = ParamDecl((string)row[0]);
                var scope = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
                for (int k = 0; k < decl.Count; k++)
                {
                    var (pn, type, defTok, _) = decl[k];
                    // Named arguments matching no parameter and extra positional ones are ignored
                    // here, unlike SQL Server, which raises errors 8145 and 8144.
                    int ai = args.FindIndex(x => string.Equals(x.name, pn, StringComparison.OrdinalIgnoreCase));
                    if (ai < 0 && k < args.Count && args[k].name == null) ai = k;
                    object v;
                    if (ai >= 0 && args[ai].value != DefaultArg) v = args[ai].value;
                    else if (defTok != null) v = Eval(defTok);
                    else throw new SqlError(201, 16, $"Procedure or function '{name}' expects parameter '{pn}', which was not supplied.");
                    scope[pn.ToLowerInvariant()] = new Var(type, v == null ? null : Functions.ConvertTo(type, v, null));
                }
                string body = (string)row[1];
                if (!procCache.TryGetValue(body, out var nodes)) procCache[body] = nodes = new Parser(Sql.Tokenize(body)).All();
                var saved = scopes; int savedDepth = procDepth; bool savedNocount = nocount;
                scopes = new List<Dictionary<string, Var>> { scope }; procDepth = 1; returnValue = 0;
                try { ExecAll(nodes); } catch (ReturnSignal) { } finally { scopes = saved; procDepth = savedDepth; nocount = savedNocount; }
                // A positional OUTPUT argument such as EXEC p @x OUTPUT leaves @x unchanged here,
                // unlike SQL Server.
                foreach (var a in args.Where(x => x.outVar != null && x.name != null)) SetVar(a.outVar, scope[a.name.ToLowerInvariant()].Value);
                return returnValue;
            }
            finally { if (savedDb != null) { Db = savedDb; Open(); } }
        }

        static List<(string name, string type, List<Tok> def, bool output)> ParamDecl(string text)
        {
            var r = new List<(string, string, List<Tok>, bool)>();
            var t = Sql.Tokenize(text ?? "");
            foreach (var p in SplitTop(t, 0, t.Count))
            {
                int i = 1; if (i < p.Count && p[i].Is("AS")) i++;
                int s = i; while (i < p.Count && !(p[i].V == "=" || p[i].IsAny("OUTPUT", "OUT", "READONLY"))) i++;
                string type = Sql.TypeText(p, s, i); List<Tok> def = null;
                if (i < p.Count && p[i].V == "=") { int e = ++i; while (e < p.Count && !p[e].IsAny("OUTPUT", "OUT")) e++; def = p.GetRange(i, e - i); i = e; }
                r.Add((p[0].V, type, def, i < p.Count && p[i].IsAny("OUTPUT", "OUT")));
            }
            return r;
        }

        void RoleMember(string role, string member, bool add)
        {
            var row = Rows($"SELECT roles FROM __tsql_users WHERE name = '{member.Replace("'", "''")}'").FirstOrDefault();
            if (row == null) throw new SqlError(15410, 11, $"User or role '{member}' does not exist in this database.");
            var roles = ((string)row[0] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            // Any role name is accepted, so adding to a role that does not exist succeeds here,
            // unlike SQL Server, which raises an error.
            roles.RemoveAll(x => x.Equals(role, StringComparison.OrdinalIgnoreCase)); if (add) roles.Add(role);
            Exec("UPDATE __tsql_users SET roles = @r WHERE name = @n", ("@r", string.Join(",", roles)), ("@n", member));
        }

        void SpaceUsed()
        {
            long page = (long)Scalar("PRAGMA page_size"), count = (long)Scalar("PRAGMA page_count"), free = (long)Scalar("PRAGMA freelist_count");
            string file = srv.DbFile(Db); long fileBytes = new FileInfo(file).Length + (File.Exists(file + "-wal") ? new FileInfo(file + "-wal").Length : 0);
            long usedKb = (count - free) * page / 1024, indexKb = 0;
            try { indexKb = Conv.ToLong(Scalar("SELECT coalesce(sum(pgsize), 0) FROM dbstat WHERE name IN (SELECT name FROM sqlite_master WHERE type = 'index')")) / 1024; } catch { }
            string Mb(long bytes) => (bytes / 1048576.0).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " MB";
            Col V(string n, int size = 18) => new Col { Name = n, T = ST.NVarChar, Size = size };
            Send(new List<Col> { V("database_name", 128), V("database_size"), V("unallocated space") },
                new List<object[]> { new object[] { Db, Mb(Math.Max(fileBytes, count * page)), Mb(free * page) } });
            Send(new List<Col> { V("reserved"), V("data"), V("index_size"), V("unused") },
                new List<object[]> { new object[] { usedKb + " KB", (usedKb - indexKb) + " KB", indexKb + " KB", "0 KB" } });
        }

        // ---------------------------------------------------------------- sys.* and INFORMATION_SCHEMA
        static readonly Dictionary<string, string> SysDefs = new Dictionary<string, string>
        {
            ["databases"] = "name nvarchar(128), database_id int, create_date datetime, compatibility_level int, collation_name nvarchar(128), user_access_desc nvarchar(60), is_read_only bit, state int, state_desc nvarchar(60), recovery_model_desc nvarchar(60), owner_sid varbinary(85)",
            ["sysdatabases"] = "name nvarchar(128), dbid int, sid varbinary(85), mode int, status int, crdate datetime, filename nvarchar(260), cmptlevel int",
            ["server_principals"] = "name nvarchar(128), principal_id int, type nchar(1), type_desc nvarchar(60), is_disabled bit, default_database_name nvarchar(128), create_date datetime",
            ["syslogins"] = "name nvarchar(128), loginname nvarchar(128), dbname nvarchar(128), createdate datetime, isntname int, sysadmin int",
            ["database_principals"] = "name nvarchar(128), principal_id int, type nchar(1), type_desc nvarchar(60), default_schema_name nvarchar(128), create_date datetime, is_fixed_role bit, sid varbinary(85)",
            ["schemas"] = "name nvarchar(128), schema_id int, principal_id int",
            ["sysobjects"] = "name nvarchar(128), id int, xtype nchar(2), uid int, parent_obj int, crdate datetime, type nchar(2), category int, status int",
            ["objects"] = "name nvarchar(128), object_id int, schema_id int, parent_object_id int, type nchar(2), type_desc nvarchar(60), create_date datetime, modify_date datetime, is_ms_shipped bit",
            ["tables"] = "name nvarchar(128), object_id int, schema_id int, type nchar(2), type_desc nvarchar(60), create_date datetime",
            ["procedures"] = "name nvarchar(128), object_id int, schema_id int, type nchar(2), type_desc nvarchar(60), create_date datetime",
            ["columns"] = "object_id int, name nvarchar(128), column_id int, max_length int, is_nullable bit, is_identity bit",
            ["indexes"] = "object_id int, name nvarchar(128), index_id int, type int, type_desc nvarchar(60), is_unique bit, is_primary_key bit",
            ["information_schema_tables"] = "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), TABLE_TYPE varchar(10)",
            ["information_schema_columns"] = "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), COLUMN_NAME nvarchar(128), ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar(4000), IS_NULLABLE varchar(3), DATA_TYPE nvarchar(128), CHARACTER_MAXIMUM_LENGTH int, NUMERIC_PRECISION tinyint, NUMERIC_SCALE int",
        };

        void FillSys()
        {
            foreach (var (obj, db) in sysNeeded.Distinct().ToList())
            {
                if (!SysDefs.TryGetValue(obj, out var def)) throw new SqlError(208, 16, $"Invalid object name 'sys.{obj}'.");
                string pfx = db == null ? "" : Pfx(db), dbName = db == null ? Db : srv.CanonicalDb(db);
                Run($"CREATE TABLE IF NOT EXISTS sys.{Q(obj)} ({def})"); Run($"DELETE FROM sys.{Q(obj)}");
                var rows = new List<object[]>();
                // Every date column is filled with the current time here, not the creation time
                // SQL Server reports.
                string now = Conv.DateText(DateTime.Now);
                // Excluding sqlite_ names hides the automatic indexes of PRIMARY KEY and UNIQUE
                // constraints from sys.indexes, which SQL Server lists.
                var objs = Rows($"SELECT name, type, tbl_name FROM {pfx}sqlite_master WHERE name NOT LIKE '\\_\\_tsql%' ESCAPE '\\' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' UNION ALL SELECT name, 'procedure', name FROM {pfx}__tsql_procs");
                string T(object type) => (string)type switch { "table" => "U", "view" => "V", "procedure" => "P", _ => "IX" };
                var users = obj == "database_principals" ? Rows($"SELECT name, login, roles FROM {pfx}__tsql_users") : null;
                switch (obj)
                {
                    case "databases": case "sysdatabases":
                        foreach (var (n, id) in srv.Databases())
                            rows.Add(obj == "databases" ? new object[] { n, id, now, 110, "SQL_Latin1_General_CP1_CI_AS", "MULTI_USER", 0, 0, "ONLINE", "SIMPLE", null }
                                                        : new object[] { n, id, null, 0, 0, now, srv.DbFile(n), 110 });
                        break;
                    case "server_principals": case "syslogins":
                        foreach (var (n, dis, ddb, id) in srv.Logins())
                            rows.Add(obj == "syslogins" ? new object[] { n, n, ddb, now, 0, n == "sa" ? 1 : 0 } : new object[] { n, id, "S", "SQL_LOGIN", dis ? 1 : 0, ddb, now });
                        break;
                    case "database_principals":
                        {
                            // Only three of the nine fixed database roles that SQL Server lists
                            // are given here.
                            var all = new List<(string, int, string)> { ("public", 0, "R"), ("dbo", 1, "S"), ("guest", 2, "S"), ("INFORMATION_SCHEMA", 3, "S"), ("sys", 4, "S"), ("db_owner", 16384, "R"), ("db_datareader", 16390, "R"), ("db_datawriter", 16391, "R") };
                            all.AddRange(users.Select((u, ix) => ((string)u[0], 5 + ix, "S")));
                            foreach (var (n, id, type) in all)
                                rows.Add(new object[] { n, id, type, type == "R" ? "DATABASE_ROLE" : "SQL_USER", type == "R" ? null : "dbo", now, id >= 16384 || id == 0 ? 1 : 0, null });
                            break;
                        }
                    case "schemas": rows.Add(new object[] { "dbo", 1, 1 }); rows.Add(new object[] { "guest", 2, 2 }); rows.Add(new object[] { "INFORMATION_SCHEMA", 3, 3 }); rows.Add(new object[] { "sys", 4, 4 }); break;
                    case "sysobjects": case "objects": case "tables": case "procedures":
                        foreach (var o in objs)
                        {
                            string ty = T(o[1]); if (ty == "IX") continue;
                            if ((obj == "tables" && ty != "U") || (obj == "procedures" && ty != "P")) continue;
                            string desc = ty == "U" ? "USER_TABLE" : ty == "V" ? "VIEW" : "SQL_STORED_PROCEDURE";
                            int id = Functions.ObjId((string)o[0]);
                            rows.Add(obj == "sysobjects" ? new object[] { o[0], id, ty, 1, 0, now, ty, 0, 0 }
                                : obj == "objects" ? new object[] { o[0], id, 1, 0, ty, desc, now, now, 0 } : new object[] { o[0], id, 1, ty, desc, now });
                        }
                        break;
                    case "columns": case "information_schema_columns":
                        {
                            var meta = srv.Meta(this, pfx);
                            foreach (var o in objs.Where(x => T(x[1]) is "U" or "V"))
                                foreach (var c in Rows($"SELECT cid, name, type, \"notnull\", dflt_value FROM pragma_table_info('{((string)o[0]).Replace("'", "''")}', '{(pfx == "" ? "main" : pfx.Trim('.', '"'))}')"))
                                {
                                    var col = Col.FromDecl((string)c[2]) ?? new Col { T = ST.Int };
                                    string dt = Regex.Match((string)c[2] == "INTEGER" ? "int" : (string)c[2], @"^\w+").Value.ToLowerInvariant();
                                    // Other column types get max_length 0 here, unlike SQL Server,
                                    // which gives their storage size, e.g. 4 for int.
                                    int len = col.T == ST.NVarChar ? (col.Max ? -1 : col.Size) : col.T == ST.VarBinary ? (col.Max ? -1 : col.Size) : 0;
                                    bool ident = meta.TryGetValue("ident:" + ((string)o[0]).ToLowerInvariant(), out var ic) && ic.Equals((string)c[1], StringComparison.OrdinalIgnoreCase);
                                    int oid = Functions.ObjId((string)o[0]); long cid = (long)c[0] + 1; bool nullable = (long)c[3] == 0 && !ident;
                                    rows.Add(obj == "columns" ? new object[] { oid, c[1], cid, len, nullable ? 1 : 0, ident ? 1 : 0 }
                                        : new object[] { dbName, "dbo", o[0], c[1], cid, c[4], nullable ? "YES" : "NO", dt, len == 0 ? null : (object)len, col.T == ST.Decimal ? col.Prec : (object)null, col.T == ST.Decimal ? col.Scale : (object)null });
                                }
                            break;
                        }
                    case "indexes":
                        foreach (var o in objs.Where(x => T(x[1]) == "IX"))
                        {
                            var sql = Scalar($"SELECT sql FROM {pfx}sqlite_master WHERE name = '{((string)o[0]).Replace("'", "''")}'") as string ?? "";
                            // Every index shows as nonclustered with index_id 2 and no primary
                            // key, unlike SQL Server, which numbers indexes per table.
                            rows.Add(new object[] { Functions.ObjId((string)o[2]), o[0], 2, 2, "NONCLUSTERED", sql.StartsWith("CREATE UNIQUE", StringComparison.OrdinalIgnoreCase) ? 1 : 0, 0 });
                        }
                        break;
                    case "information_schema_tables":
                        foreach (var o in objs.Where(x => T(x[1]) is "U" or "V")) rows.Add(new object[] { dbName, "dbo", o[0], T(o[1]) == "U" ? "BASE TABLE" : "VIEW" });
                        break;
                }
                int ncol = def.Split(',').Length;
                string ins = $"INSERT INTO sys.{Q(obj)} VALUES ({string.Join(",", Enumerable.Range(0, ncol).Select(x => "@v" + x))})";
                foreach (var r in rows) { var ps = r.Select((v, ix) => ("@v" + ix, v)).ToArray(); Exec(ins, ps); }
            }
        }
    }
}
