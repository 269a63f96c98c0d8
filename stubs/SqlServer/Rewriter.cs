// Stand-in for Microsoft SQL Server: a TDS server that runs the statements on SQLite.
// This file: the T-SQL tokenizer and the rewriting of T-SQL text into SQLite text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum K { Word, Name, Var, Str, Num, Hex, Op, LP, RP, Comma, Dot, Semi }

    class Tok
    {
        public K K; public string V; public int Pos;
        public Tok(K k, string v, int pos = -1) { K = k; V = v; Pos = pos; }
        public bool Is(string w) => K == K.Word && string.Equals(V, w, StringComparison.OrdinalIgnoreCase);
        public bool IsAny(params string[] ws) => K == K.Word && ws.Any(w => string.Equals(V, w, StringComparison.OrdinalIgnoreCase));
        public bool IsName => K == K.Word || K == K.Name;
        public string Up => V.ToUpperInvariant();
        public override string ToString() => Render(this);

        public static string Render(Tok t) => t.K switch
        {
            K.Name => "\"" + t.V.Replace("\"", "\"\"") + "\"",
            K.Str => "'" + t.V.Replace("'", "''") + "'",
            K.Hex => "X'" + t.V + "'",
            _ => t.V
        };
    }

    static class Sql
    {
        /// <summary>Splits T-SQL text into tokens, dropping comments.</summary>
        public static List<Tok> Tokenize(string s)
        {
            var r = new List<Tok>(); int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < n);
                    continue;
                }
                int start = i;
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                    r.Add(new Tok(K.Name, sb.ToString(), start)); continue;
                }
                // The N prefix is dropped, so N'..' and '..' become the same SQLite string,
                // whereas SQL Server types the first as nvarchar and the second as varchar.
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    var sb = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                    r.Add(new Tok(K.Str, sb.ToString(), start)); continue;
                }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                    string hex = s.Substring(start + 2, i - start - 2); if (hex.Length % 2 == 1) hex = "0" + hex;
                    r.Add(new Tok(K.Hex, hex, start)); continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                    r.Add(new Tok(K.Num, s.Substring(start, i - start), start)); continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#' || c == '@' || c == '$')
                {
                    i++; while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '@' || s[i] == '$')) i++;
                    string w = s.Substring(start, i - start);
                    r.Add(new Tok(c == '@' ? K.Var : K.Word, w, start)); continue;
                }
                i++;
                switch (c)
                {
                    case '(': r.Add(new Tok(K.LP, "(", start)); break;
                    case ')': r.Add(new Tok(K.RP, ")", start)); break;
                    case ',': r.Add(new Tok(K.Comma, ",", start)); break;
                    case '.': r.Add(new Tok(K.Dot, ".", start)); break;
                    case ';': r.Add(new Tok(K.Semi, ";", start)); break;
                    default:
                        string op = c.ToString();
                        if (i < n && "<>=!|".IndexOf(s[i]) >= 0 && "<>!=|+-*/".IndexOf(c) >= 0 && !(c == '=' && s[i] != '=')) op += s[i++];
                        r.Add(new Tok(K.Op, op, start)); break;
                }
            }
            return r;
        }

        /// <summary>Index of the parenthesis that closes the one at <paramref name="lp"/>.</summary>
        public static int Close(List<Tok> t, int lp)
        {
            int d = 0;
            for (int i = lp; i < t.Count; i++) { if (t[i].K == K.LP) d++; else if (t[i].K == K.RP && --d == 0) return i; }
            return t.Count - 1;
        }

        public static string Text(IEnumerable<Tok> toks)
        {
            var sb = new StringBuilder(); Tok prev = null;
            foreach (var t in toks)
            {
                if (prev != null && !(t.K == K.Dot || prev.K == K.Dot || t.K == K.RP || t.K == K.Comma || prev.K == K.LP || (t.K == K.LP && prev.K == K.Word))) sb.Append(' ');
                sb.Append(Tok.Render(t)); prev = t;
            }
            return sb.ToString();
        }

        /// <summary>Raw type text ("nvarchar(50)") from tokens; MAX becomes -1 so SQLite accepts it.</summary>
        public static string TypeText(List<Tok> t, int from, int to)
        {
            var sb = new StringBuilder();
            for (int i = from; i < to; i++) sb.Append(t[i].K == K.Word && t[i].Is("max") ? "-1" : t[i].K == K.Comma ? "," : t[i].V);
            return sb.ToString().ToLowerInvariant();
        }

        public static bool IsTextType(string decl)
        {
            decl = (decl ?? "").ToLowerInvariant();
            return decl.Contains("char") || decl.Contains("text") || decl == "xml" || decl == "sysname" || decl.StartsWith("uniqueidentifier");
        }

        static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "TABLOCK", "TABLOCKX", "PAGLOCK", "READPAST", "XLOCK", "READCOMMITTED", "REPEATABLEREAD", "SERIALIZABLE", "NOWAIT" };
        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "AS", "ON", "THEN", "ELSE", "WHEN", "END", "CASE", "SET", "VALUES", "IN", "IS", "LIKE",
          "BETWEEN", "ORDER", "GROUP", "BY", "HAVING", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "UNION", "ALL", "DISTINCT", "INTO", "NULL", "EXISTS", "ASC", "DESC" };
        static readonly HashSet<string> TextFuncs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "ltrim", "rtrim", "trim", "upper", "lower", "substring", "substr", "replace", "tsql_left", "tsql_right", "char", "nchar", "space", "replicate",
          "str", "db_name", "user_name", "suser_sname", "newid", "concat", "reverse", "quotename", "datename", "host_name", "app_name" };

        /// <summary>Rewrites one T-SQL statement (or expression) into SQLite text.</summary>
        public static string Rewrite(List<Tok> src, IRewriteCtx ctx)
        {
            var t = new List<Tok>(src);
            // 1. table and query hints: WITH (NOLOCK), (NOLOCK), OPTION (...)
            for (int i = 0; i < t.Count; i++)
            {
                // Table hints such as NOLOCK, UPDLOCK or SERIALIZABLE and any OPTION (...) clause
                // are removed and have no effect here, whereas SQL Server applies them to locking,
                // isolation and query planning.
                if (t[i].K == K.LP && i + 2 < t.Count && t[i + 1].K == K.Word && Hints.Contains(t[i + 1].V))
                {
                    int e = Close(t, i); int s = i > 0 && t[i - 1].Is("WITH") ? i - 1 : i;
                    t.RemoveRange(s, e - s + 1); i = s - 1;
                }
                else if (t[i].Is("OPTION") && i + 1 < t.Count && t[i + 1].K == K.LP) { int e = Close(t, i + 1); t.RemoveRange(i, e - i + 1); i--; }
            }
            // 2. DELETE TOP (n) / UPDATE TOP (n): limit through rowid
            if (t.Count > 2 && t[0].IsAny("DELETE", "UPDATE") && t[1].Is("TOP"))
            {
                var lim = TakeTop(t, 1);
                int setAt = t.FindIndex(x => x.Is("SET")), from = t[0].Is("DELETE") ? (t[1].Is("FROM") ? 2 : 1) : 1;
                if (t[0].Is("DELETE") && !t[1].Is("FROM")) t.Insert(1, new Tok(K.Word, "FROM"));
                if (t[0].Is("DELETE")) from = 2;
                int tableEnd = from; while (tableEnd + 1 < t.Count && (t[tableEnd + 1].K == K.Dot || t[tableEnd].K == K.Dot)) tableEnd++;
                var table = t.GetRange(from, tableEnd - from + 1);
                int where = -1, depth = 0;
                for (int i = Math.Max(setAt, from); i < t.Count; i++) { if (t[i].K == K.LP) depth++; else if (t[i].K == K.RP) depth--; else if (depth == 0 && t[i].Is("WHERE")) { where = i; break; } }
                var cond = where < 0 ? new List<Tok>() : t.GetRange(where, t.Count - where);
                if (where >= 0) t.RemoveRange(where, t.Count - where);
                t.AddRange(Tokenize("WHERE rowid IN (SELECT rowid FROM")); t.AddRange(table); t.AddRange(cond);
                t.Add(new Tok(K.Word, "LIMIT")); t.AddRange(lim); t.Add(new Tok(K.RP, ")"));
            }
            // 3. SELECT TOP n -> LIMIT n at the end of that SELECT
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("TOP") || i == 0) continue;
                int s = i - 1; if (t[s].IsAny("DISTINCT", "ALL")) s--;
                if (s < 0 || !t[s].Is("SELECT")) continue;
                var lim = TakeTop(t, i);
                int depth = 0, j = i;
                for (; j < t.Count; j++)
                {
                    if (t[j].K == K.LP) depth++;
                    else if (t[j].K == K.RP) { if (depth == 0) break; depth--; }
                    else if (depth == 0 && (t[j].IsAny("UNION", "EXCEPT", "INTERSECT") || t[j].K == K.Semi)) break;
                }
                t.Insert(j, new Tok(K.Word, "LIMIT")); t.InsertRange(j + 1, lim);
            }
            // 4. names, functions, variables, literals
            var o = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.IsName && !(i > 0 && t[i - 1].K == K.Dot) && !(k.K == K.Word && i + 1 < t.Count && t[i + 1].K == K.LP))
                {
                    var parts = new List<Tok> { k }; int j = i;
                    while (j + 1 < t.Count && t[j + 1].K == K.Dot)
                    {
                        if (j + 2 < t.Count && t[j + 2].IsName) { parts.Add(t[j + 2]); j += 2; }
                        else if (j + 2 < t.Count && t[j + 2].K == K.Dot) { parts.Add(new Tok(K.Name, "dbo")); j += 1; }
                        else if (j + 2 < t.Count && t[j + 2].K == K.Op && t[j + 2].V == "*") { parts.Add(t[j + 2]); j += 2; }
                        else break;
                    }
                    o.AddRange(MapName(parts, ctx)); i = j; continue;
                }
                if (k.K == K.Word && i + 1 < t.Count && t[i + 1].K == K.LP)
                {
                    string f = k.V.ToLowerInvariant(); int rp = Close(t, i + 1);
                    if (f == "cast" || f == "try_cast" || f == "convert" || f == "try_convert")
                    {
                        int sep = -1, d = 0;
                        for (int x = i + 2; x < rp; x++)
                        {
                            if (t[x].K == K.LP) d++; else if (t[x].K == K.RP) d--;
                            else if (d == 0 && (f.EndsWith("cast") ? t[x].Is("AS") : t[x].K == K.Comma)) { sep = x; break; }
                        }
                        if (sep > 0)
                        {
                            List<Tok> type, val, rest = new List<Tok>();
                            if (f.EndsWith("cast")) { val = t.GetRange(i + 2, sep - i - 2); type = t.GetRange(sep + 1, rp - sep - 1); }
                            else
                            {
                                type = t.GetRange(i + 2, sep - i - 2); int c2 = -1; d = 0;
                                for (int x = sep + 1; x < rp; x++) { if (t[x].K == K.LP) d++; else if (t[x].K == K.RP) d--; else if (d == 0 && t[x].K == K.Comma) { c2 = x; break; } }
                                val = t.GetRange(sep + 1, (c2 < 0 ? rp : c2) - sep - 1);
                                if (c2 > 0) rest = t.GetRange(c2, rp - c2);
                            }
                            var nt = new List<Tok> { new Tok(K.Word, "tsql_convert"), new Tok(K.LP, "("), new Tok(K.Str, TypeText(type, 0, type.Count)), new Tok(K.Comma, ",") };
                            nt.AddRange(val); nt.AddRange(rest); nt.Add(new Tok(K.RP, ")"));
                            t.RemoveRange(i, rp - i + 1); t.InsertRange(i, nt); i--; continue;
                        }
                    }
                    if ((f == "dateadd" || f == "datediff" || f == "datepart" || f == "datename") && t[i + 2].K == K.Word)
                        t[i + 2] = new Tok(K.Str, t[i + 2].V.ToLowerInvariant());
                    // SCOPE_IDENTITY() becomes SQLite's last_insert_rowid(), which gives 0 rather
                    // than NULL when the connection has inserted no row, and gives the rowid of
                    // the last insert into any table, not only one with an identity column.
                    if (f == "scope_identity") { o.Add(new Tok(K.Word, "last_insert_rowid")); continue; }
                    if (f.StartsWith("#")) { o.Add(new Tok(K.Name, k.V)); continue; }
                    string nf = f switch { "isnull" => "ifnull", "left" => "tsql_left", "right" => "tsql_right", "count_big" => "count", _ => null };
                    o.Add(nf != null ? new Tok(K.Word, nf) : k); continue;
                }
                if (k.K == K.Var)
                {
                    if (k.V.StartsWith("@@")) { o.Add(ctx.SystemVar(k.V.Substring(2).ToUpperInvariant())); continue; }
                    o.Add(new Tok(K.Var, k.V.ToLowerInvariant())); continue;
                }
                if (k.Is("CURRENT_TIMESTAMP")) { o.AddRange(Tokenize("getdate()")); continue; }
                // A string literal shaped like a date, such as '01/31/2020', is replaced wherever
                // it appears by the stored text form '2020-01-31 00:00:00'. So SELECT '01/31/2020'
                // returns different text than SQL Server, which keeps the literal as written.
                if (k.K == K.Str && Conv.NormDate(k.V) is string nd) { o.Add(new Tok(K.Str, nd)); continue; }
                o.Add(k);
            }
            // 5. '+' on strings -> '||'
            var chain = new Dictionary<int, bool>(); int dep = 0;
            for (int i = 0; i < o.Count; i++)
            {
                var k = o[i];
                if (k.K == K.LP) { dep++; chain[dep] = false; continue; }
                if (k.K == K.RP) { dep--; continue; }
                if (k.K == K.Op && k.V == "+")
                {
                    // '+' becomes concatenation when either neighbour looks like text, so 1 + '2'
                    // gives '12' here, while SQL Server converts the string to int and gives 3.
                    bool txt = (chain.TryGetValue(dep, out var c) && c) || IsText(o, i - 1, true, ctx) || IsText(o, i + 1, false, ctx);
                    if (txt) { o[i] = new Tok(K.Op, "||"); chain[dep] = true; }
                    continue;
                }
                if (k.K == K.Comma || k.K == K.Semi || (k.K == K.Op && "-*/%".IndexOf(k.V[0]) < 0) || (k.K == K.Word && Keywords.Contains(k.V))) chain[dep] = false;
            }
            // 6. select items that are CONVERT/CAST keep that type in the result metadata
            if (o.Count > 0 && o[0].Is("SELECT"))
            {
                var hints = new List<string>(); int d = 0, start = 1;
                for (int i = 1; i <= o.Count; i++)
                {
                    bool end = i == o.Count || (d == 0 && o[i].IsAny("FROM", "INTO", "WHERE", "UNION", "ORDER", "GROUP", "LIMIT"));
                    if (i < o.Count && o[i].K == K.LP) d++; else if (i < o.Count && o[i].K == K.RP) d--;
                    if (end || (d == 0 && o[i].K == K.Comma))
                    {
                        string h = null;
                        if (start + 2 < i && o[start].Is("tsql_convert") && o[start + 2].K == K.Str && Close(o, start + 1) is int c && (c == i - 1 || c == i - 2 || (c == i - 3 && o[c + 1].Is("AS"))))
                            h = o[start + 2].V;
                        else if (start + 2 < i && o[start].Is("newid")) h = "uniqueidentifier";
                        hints.Add(h); start = i + 1;
                    }
                    if (end) break;
                }
                ctx.TypeHints(hints);
            }
            return Text(o);
        }

        static List<Tok> TakeTop(List<Tok> t, int at)
        {
            List<Tok> lim; int end;
            if (t[at + 1].K == K.LP) { end = Close(t, at + 1); lim = t.GetRange(at + 1, end - at); }
            else { end = at + 1; lim = new List<Tok> { t[at + 1] }; }
            // TOP (n) PERCENT is refused with error 102, whereas SQL Server returns that share of
            // the rows.
            if (end + 1 < t.Count && t[end + 1].Is("PERCENT")) throw new SqlError(102, 15, "TOP ... PERCENT is not supported by the stand-in.");
            // WITH TIES is dropped, so only n rows come back, whereas SQL Server also returns the
            // rows that tie with the last one on the ORDER BY.
            if (end + 2 < t.Count && t[end + 1].Is("WITH") && t[end + 2].Is("TIES")) end += 2;
            t.RemoveRange(at, end - at + 1);
            return lim;
        }

        static bool IsText(List<Tok> o, int i, bool left, IRewriteCtx ctx)
        {
            if (i < 0 || i >= o.Count) return false;
            var k = o[i];
            if (k.K == K.Str) return true;
            if (k.K == K.Var) return ctx.VarIsText(k.V);
            if (left && k.K == K.RP)
            {
                int d = 0, j = i;
                for (; j >= 0; j--) { if (o[j].K == K.RP) d++; else if (o[j].K == K.LP && --d == 0) break; }
                if (j > 0 && o[j - 1].K == K.Word) return FuncIsText(o, j - 1);
                return j >= 0 && IsText(o, j + 1, false, ctx);
            }
            if (!left && k.K == K.LP) return IsText(o, i + 1, false, ctx);
            if (k.K == K.Word && i + 1 < o.Count && o[i + 1].K == K.LP) return FuncIsText(o, i);
            if (k.IsName)
            {
                if (!left) while (i + 2 < o.Count && o[i + 1].K == K.Dot && o[i + 2].IsName) i += 2;
                return ctx.ColumnIsText(o[i].V);
            }
            return false;
        }

        static bool FuncIsText(List<Tok> o, int i)
        {
            if (o[i].Is("tsql_convert") && i + 2 < o.Count && o[i + 2].K == K.Str) return IsTextType(o[i + 2].V);
            return TextFuncs.Contains(o[i].V);
        }

        static readonly HashSet<string> Legacy = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "sysobjects", "sysdatabases", "syslogins" };

        /// <summary>Maps a dotted name: brackets, dbo., db.dbo.object (attached database), sys.* and INFORMATION_SCHEMA.*.</summary>
        static IEnumerable<Tok> MapName(List<Tok> p, IRewriteCtx ctx)
        {
            string S(int i) => p[i].V;
            bool Eq(int i, string w) => string.Equals(p[i].V, w, StringComparison.OrdinalIgnoreCase);
            Tok N(Tok x) => x.K == K.Word && x.V.StartsWith("#") ? new Tok(K.Name, x.V) : x.K == K.Word && x.V.StartsWith("@") ? new Tok(K.Var, x.V.ToLowerInvariant()) : x;
            IEnumerable<Tok> Join(params Tok[] xs) { for (int i = 0; i < xs.Length; i++) { if (i > 0) yield return new Tok(K.Dot, "."); yield return N(xs[i]); } }
            Tok Sys(string obj, string db) => new Tok(K.Name, ctx.SysTable(obj, db));
            var sysDot = new Tok(K.Word, "sys");

            if (p.Count == 1)
            {
                if (p[0].K == K.Word && Legacy.Contains(S(0))) return Join(sysDot, Sys(S(0), null));
                return Join(p[0]);
            }
            if (p.Count == 2)
            {
                if (Eq(0, "dbo")) return p[1].K == K.Word && Legacy.Contains(S(1)) ? Join(sysDot, Sys(S(1), null)) : Join(p[1]);
                if (Eq(0, "sys") || Eq(0, "INFORMATION_SCHEMA")) return Join(sysDot, Sys((Eq(0, "sys") ? "" : "information_schema_") + S(1), null));
                return Join(p[0], p[1]);
            }
            int first = 0;
            if (Eq(0, "dbo")) return Join(p.Skip(1).ToArray());
            if (!ctx.DatabaseExists(S(0))) throw new SqlError(208, 16, $"Invalid object name '{string.Join(".", p.Select(x => x.V))}'.");
            string db = S(0); first = 1;
            // Only the database part decides the mapping, because the schema part is skipped. So
            // db.other.t resolves as db.dbo.t would, while SQL Server looks the object up in the
            // named schema.
            var rest = p.Skip(first + 1).ToList();
            if (Eq(first, "sys") || Eq(first, "INFORMATION_SCHEMA") || (rest[0].K == K.Word && Legacy.Contains(rest[0].V)))
            {
                string obj = (Eq(first, "INFORMATION_SCHEMA") ? "information_schema_" : "") + rest[0].V;
                return Join(new[] { sysDot, Sys(obj, db) }.Concat(rest.Skip(1)).ToArray());
            }
            string schema = ctx.SchemaFor(db);
            return schema == null ? Join(rest.ToArray()) : Join(new[] { new Tok(K.Name, schema) }.Concat(rest).ToArray());
        }
    }

    interface IRewriteCtx
    {
        bool VarIsText(string name);
        bool ColumnIsText(string column);
        bool DatabaseExists(string db);
        /// <summary>null when db is the current database, else the name it is attached under.</summary>
        string SchemaFor(string db);
        /// <summary>Name of the sys table filled before the statement runs.</summary>
        string SysTable(string obj, string db);
        Tok SystemVar(string name);
        void TypeHints(List<string> hints);
    }
}
