// Stand-in for Microsoft SQL Server: a TDS server that runs the statements on SQLite.
// This file: T-SQL built-in functions registered on each SQLite connection, and CONVERT/CAST.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Functions
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Object IDs here come from a hash of the lowercased name, so a name always maps to the
        /// same ID, unlike SQL Server, which assigns an ID when an object is created.
        /// </summary>
        public static int ObjId(string name)
        {
            uint h = 2166136261;
            foreach (char c in name.ToLowerInvariant()) h = (h ^ c) * 16777619;
            return (int)(h & 0x3FFFFFFF) + 1000;
        }

        static string Part(object p)
        {
            string s = Convert.ToString(p, Inv).ToLowerInvariant();
            return s switch
            {
                "yy" or "yyyy" => "year", "qq" or "q" => "quarter", "mm" or "m" => "month", "dy" or "y" => "dayofyear", "dd" or "d" => "day",
                "wk" or "ww" => "week", "dw" or "w" => "weekday", "hh" => "hour", "mi" or "n" => "minute", "ss" or "s" => "second",
                "ms" => "millisecond", _ => s
            };
        }

        static DateTime D(object v) => Conv.ToDate(v);

        static object DateAdd(object part, object n, object d)
        {
            if (n == null || d == null) return null;
            var t = D(d); double x = Conv.ToDouble(n); int i = (int)Math.Truncate(x);
            // An unrecognised date part, including microsecond and nanosecond, adds days in this
            // stub, unlike SQL Server, which rejects invalid parts and adds microseconds or
            // nanoseconds for those parts.
            return Conv.DateText(Part(part) switch
            {
                "year" => t.AddYears(i), "quarter" => t.AddMonths(3 * i), "month" => t.AddMonths(i), "week" => t.AddDays(7 * i),
                "hour" => t.AddHours(i), "minute" => t.AddMinutes(i), "second" => t.AddSeconds(i), "millisecond" => t.AddMilliseconds(i),
                _ => t.AddDays(i)
            });
        }

        static object DateDiff(object part, object a, object b)
        {
            if (a == null || b == null) return null;
            DateTime x = D(a), y = D(b);
            long Floor(DateTime t, long unit) => t.Ticks / unit;
            return Part(part) switch
            {
                "year" => (long)(y.Year - x.Year),
                "quarter" => (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3)),
                "month" => (long)((y.Year * 12 + y.Month) - (x.Year * 12 + x.Month)),
                "week" => (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).Days / 7),
                "hour" => Floor(y, TimeSpan.TicksPerHour) - Floor(x, TimeSpan.TicksPerHour),
                "minute" => Floor(y, TimeSpan.TicksPerMinute) - Floor(x, TimeSpan.TicksPerMinute),
                "second" => Floor(y, TimeSpan.TicksPerSecond) - Floor(x, TimeSpan.TicksPerSecond),
                "millisecond" => Floor(y, TimeSpan.TicksPerMillisecond) - Floor(x, TimeSpan.TicksPerMillisecond),
                _ => (long)(y.Date - x.Date).TotalDays
            };
        }

        static object DatePart(object part, object d)
        {
            if (d == null) return null;
            var t = D(d);
            // Week and weekday always count from Sunday in this stub, unlike SQL Server, which
            // follows the session's SET DATEFIRST.
            return (long)(Part(part) switch
            {
                "year" => t.Year, "quarter" => (t.Month - 1) / 3 + 1, "month" => t.Month, "dayofyear" => t.DayOfYear,
                "week" => Inv.Calendar.GetWeekOfYear(t, CalendarWeekRule.FirstDay, DayOfWeek.Sunday), "weekday" => (int)t.DayOfWeek + 1,
                "hour" => t.Hour, "minute" => t.Minute, "second" => t.Second, "millisecond" => t.Millisecond, _ => t.Day
            });
        }

        static readonly Dictionary<int, string> Styles = new Dictionary<int, string>
        {
            [1] = "MM/dd/yy", [101] = "MM/dd/yyyy", [2] = "yy.MM.dd", [102] = "yyyy.MM.dd", [3] = "dd/MM/yy", [103] = "dd/MM/yyyy", [4] = "dd.MM.yy",
            [104] = "dd.MM.yyyy", [5] = "dd-MM-yy", [105] = "dd-MM-yyyy", [106] = "dd MMM yyyy", [107] = "MMM dd, yyyy", [8] = "HH:mm:ss", [108] = "HH:mm:ss",
            [10] = "MM-dd-yy", [110] = "MM-dd-yyyy", [11] = "yy/MM/dd", [111] = "yyyy/MM/dd", [12] = "yyMMdd", [112] = "yyyyMMdd", [114] = "HH:mm:ss:fff",
            [20] = "yyyy-MM-dd HH:mm:ss", [120] = "yyyy-MM-dd HH:mm:ss", [21] = "yyyy-MM-dd HH:mm:ss.fff", [121] = "yyyy-MM-dd HH:mm:ss.fff",
            [23] = "yyyy-MM-dd", [126] = "yyyy-MM-ddTHH:mm:ss.fff", [127] = "yyyy-MM-ddTHH:mm:ss.fff", [0] = "MMM d yyyy h:mmtt", [100] = "MMM d yyyy h:mmtt",
        };

        /// <summary>CONVERT/CAST to a T-SQL type, producing the value as it is stored in SQLite.</summary>
        public static object ConvertTo(string type, object v, object style)
        {
            if (v == null || v is DBNull) return null;
            type = (type ?? "").ToLowerInvariant().Trim();
            string name = type.Split('(')[0].Trim();
            int size = type.Contains('(') && int.TryParse(type.Split('(', ',')[1].TrimEnd(')').Trim(), out var n) ? n : 0;
            int? st = style == null ? null : (int)Conv.ToLong(style);
            switch (name)
            {
                case "int": case "bigint": case "smallint": case "tinyint":
                    // A string such as "1.5" is truncated to 1 in this stub, unlike SQL Server,
                    // which raises a conversion error when converting it to int.
                    if (v is string s0) { s0 = s0.Trim(); return long.TryParse(s0, NumberStyles.Integer, Inv, out var l) ? l : (long)Math.Truncate(double.Parse(s0, Inv)); }
                    return v is double dd ? (long)Math.Truncate(dd) : v is byte[] ? throw new InvalidCastException("binary to int") : Conv.ToLong(v);
                case "bit":
                    if (v is string sb) { sb = sb.Trim(); return sb.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : sb.Equals("false", StringComparison.OrdinalIgnoreCase) ? 0L : (Conv.ToDouble(sb) != 0 ? 1L : 0L); }
                    return Conv.ToDouble(v) != 0 ? 1L : 0L;
                case "float": case "real": return Conv.ToDouble(v is string sf ? sf.Trim() : v);
                case "decimal": case "numeric": case "money": case "smallmoney":
                    {
                        int scale = name.Contains("money") ? 4 : type.Contains(',') && int.TryParse(type.Split(',')[1].TrimEnd(')').Trim(), out var sc) ? sc : 0;
                        // Decimal and money values pass through a double in this stub, so digits
                        // beyond about 15 are lost, unlike SQL Server, which keeps exact values up
                        // to 38 digits.
                        double x = Math.Round(Conv.ToDouble(v is string sd ? sd.Trim() : v), scale, MidpointRounding.AwayFromZero);
                        return scale == 0 && Math.Abs(x) < 9e15 ? (object)(long)x : x;
                    }
                case "datetime": case "smalldatetime": case "datetime2": case "date":
                    {
                        DateTime t;
                        if (v is string ds)
                        {
                            ds = ds.Trim();
                            if (!(st.HasValue && Styles.TryGetValue(st.Value, out var f) && DateTime.TryParseExact(ds, f, Inv, DateTimeStyles.AllowWhiteSpaces, out t)))
                                t = DateTime.Parse(ds, Inv, DateTimeStyles.AllowWhiteSpaces);
                        }
                        else t = D(v);
                        return Conv.DateText(name == "date" ? t.Date : name == "smalldatetime" ? t.AddSeconds(-t.Second).AddMilliseconds(-t.Millisecond) : t);
                    }
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
                    {
                        string r;
                        if (st.HasValue && v is string dv && DateTime.TryParse(dv, Inv, DateTimeStyles.None, out var dt) && Styles.TryGetValue(st.Value, out var f)) r = dt.ToString(f, Inv);
                        else r = v is double dbl ? dbl.ToString(Math.Abs(dbl) >= 1e6 ? "0.#####e+0" : "0.######", Inv) : Conv.ToText(v);
                        if (size == 0 && (name.EndsWith("char")) && !type.Contains('(')) size = 30;
                        return size > 0 && r.Length > size ? r.Substring(0, size) : r;
                    }
                case "uniqueidentifier": return Guid.Parse(Conv.ToText(v)).ToString("D").ToUpperInvariant();
                // Every string becomes UTF-16 bytes and every number becomes 8 little-endian bytes
                // in this stub, unlike SQL Server, which uses the source type's own encoding and
                // size, big-endian for integers.
                case "varbinary": case "binary": case "image": return v is byte[] ? v : v is string vs ? System.Text.Encoding.Unicode.GetBytes(vs) : BitConverter.GetBytes(Conv.ToLong(v));
                default: return v;
            }
        }

        static void F(SqliteConnection c, string name, Func<object[], object> f, bool det = true) =>
            c.CreateFunction<object>(name, (object[] a) => f(a.Select(x => x is DBNull ? null : x).ToArray()) ?? DBNull.Value, det);
        static object Map1(object[] a, Func<double, double> f) => a[0] == null ? null : (object)f(Conv.ToDouble(a[0]));
        static object Arg(object[] a, int i) => i < a.Length ? a[i] : null;

        public static void Register(SqliteConnection c, Session s, Server srv)
        {
            F(c, "getdate", a => Conv.DateText(DateTime.Now), false);
            F(c, "sysdatetime", a => Conv.DateText(DateTime.Now), false);
            F(c, "getutcdate", a => Conv.DateText(DateTime.UtcNow), false);
            F(c, "sysutcdatetime", a => Conv.DateText(DateTime.UtcNow), false);
            F(c, "dateadd", a => DateAdd(a[0], a[1], a[2]));
            F(c, "datediff", a => DateDiff(a[0], a[1], a[2]));
            F(c, "datepart", a => DatePart(a[0], a[1]));
            F(c, "datename", a => a[1] == null ? null : Part(a[0]) switch { "month" => D(a[1]).ToString("MMMM", Inv), "weekday" => D(a[1]).DayOfWeek.ToString(), _ => Conv.ToText(DatePart(a[0], a[1])) });
            F(c, "year", a => DatePart("year", a[0]));
            F(c, "month", a => DatePart("month", a[0]));
            F(c, "day", a => DatePart("day", a[0]));
            F(c, "isdate", a => a[0] is string ds && DateTime.TryParse(ds, Inv, DateTimeStyles.None, out _) ? 1L : 0L);
            F(c, "isnumeric", a => a[0] is long || a[0] is double || (a[0] is string ns && double.TryParse(ns, NumberStyles.Any, Inv, out _)) ? 1L : 0L);
            F(c, "len", a => a[0] == null ? null : (object)(long)Conv.ToText(a[0]).TrimEnd(' ').Length);
            // Every value that is neither binary nor a string counts as 8 bytes, and every string
            // counts as 2 bytes per character, unlike SQL Server, which reports the real storage
            // size of the type, such as 4 for int.
            F(c, "datalength", a => a[0] == null ? null : (object)(long)(a[0] is byte[] b ? b.Length : a[0] is string t ? t.Length * 2 : 8));
            F(c, "charindex", a =>
            {
                if (a[0] == null || a[1] == null) return null;
                int start = Math.Max(1, (int)Conv.ToLong(Arg(a, 2) ?? 1L)); string h = Conv.ToText(a[1]);
                return start > h.Length ? 0L : (long)(h.IndexOf(Conv.ToText(a[0]), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            });
            F(c, "tsql_left", a => a[0] == null || a[1] == null ? null : Conv.ToText(a[0]) is var l && l.Length > Conv.ToLong(a[1]) ? l.Substring(0, (int)Math.Max(0, Conv.ToLong(a[1]))) : Conv.ToText(a[0]));
            F(c, "tsql_right", a => a[0] == null || a[1] == null ? null : Conv.ToText(a[0]) is var r && r.Length > Conv.ToLong(a[1]) ? r.Substring(r.Length - (int)Math.Max(0, Conv.ToLong(a[1]))) : Conv.ToText(a[0]));
            F(c, "space", a => a[0] == null ? null : new string(' ', (int)Conv.ToLong(a[0])));
            F(c, "replicate", a => a[0] == null || a[1] == null ? null : string.Concat(Enumerable.Repeat(Conv.ToText(a[0]), (int)Conv.ToLong(a[1]))));
            F(c, "reverse", a => a[0] == null ? null : new string(Conv.ToText(a[0]).Reverse().ToArray()));
            F(c, "str", a => a[0] == null ? null : Math.Round(Conv.ToDouble(a[0]), (int)Conv.ToLong(Arg(a, 2) ?? 0L)).ToString("F" + Conv.ToLong(Arg(a, 2) ?? 0L), Inv).PadLeft((int)Conv.ToLong(Arg(a, 1) ?? 10L)));
            F(c, "concat", a => string.Concat(a.Select(Conv.ToText)));
            F(c, "quotename", a => a[0] == null ? null : "[" + Conv.ToText(a[0]).Replace("]", "]]") + "]");
            F(c, "newid", a => Guid.NewGuid().ToString("D").ToUpperInvariant(), false);
            F(c, "floor", a => Map1(a, Math.Floor));
            F(c, "ceiling", a => Map1(a, Math.Ceiling));
            F(c, "sqrt", a => Map1(a, Math.Sqrt));
            F(c, "square", a => Map1(a, x => x * x));
            F(c, "exp", a => Map1(a, Math.Exp));
            F(c, "log10", a => Map1(a, Math.Log10));
            F(c, "log", a => a.Length > 1 && a[1] != null ? Map1(a, x => Math.Log(x, Conv.ToDouble(a[1]))) : Map1(a, Math.Log));
            F(c, "power", a => a[0] == null || a[1] == null ? null : (object)Math.Pow(Conv.ToDouble(a[0]), Conv.ToDouble(a[1])));
            F(c, "sign", a => a[0] == null ? null : (object)(long)Math.Sign(Conv.ToDouble(a[0])));
            F(c, "pi", a => Math.PI);
            F(c, "tsql_convert", a => ConvertTo(Conv.ToText(a[0]), a[1], Arg(a, 2)));
            F(c, "serverproperty", a => srv.Property(Conv.ToText(a[0])), false);
            F(c, "fulltextserviceproperty", a => 0L);
            F(c, "databasepropertyex", a => (Conv.ToText(a[1]) ?? "").ToLowerInvariant() switch
            {
                "status" => srv.DbFile(Conv.ToText(a[0])) != null ? "ONLINE" : null, "recovery" => "SIMPLE", "collation" => "SQL_Latin1_General_CP1_CI_AS",
                "updateability" => "READ_WRITE", "useraccess" => "MULTI_USER", "version" => 706L, _ => null
            }, false);
            F(c, "db_name", a => a.Length == 0 || a[0] == null ? s.Db : srv.Databases().FirstOrDefault(x => x.id == Conv.ToLong(a[0])).name, false);
            F(c, "db_id", a => a.Length == 0 || a[0] == null ? srv.Databases().First(x => x.name.Equals(s.Db, StringComparison.OrdinalIgnoreCase)).id
                                   : (object)srv.Databases().FirstOrDefault(x => x.name.Equals(Conv.ToText(a[0]), StringComparison.OrdinalIgnoreCase)).id is int id && id > 0 ? id : null, false);
            F(c, "user_name", a => s.Login == "sa" ? "dbo" : s.Login, false);
            F(c, "suser_sname", a => s.Login, false);
            F(c, "suser_name", a => s.Login, false);
            F(c, "host_name", a => Environment.MachineName, false);
            // Always returns an empty string in this stub, unlike SQL Server, which returns the
            // application name the client sent at login.
            F(c, "app_name", a => "", false);
            F(c, "error_message", a => s.LastError?.Message, false);
            F(c, "error_number", a => (long?)s.LastError?.Number, false);
            F(c, "error_severity", a => (long?)s.LastError?.Class, false);
            F(c, "error_state", a => (long?)s.LastError?.State, false);
            // The line is fixed at 1 here and the procedure is always null, unlike SQL Server,
            // which reports where the error was raised.
            F(c, "error_line", a => s.LastError == null ? null : (object)1L, false);
            F(c, "error_procedure", a => null, false);
            // These checks always report access or membership in this stub, unlike SQL Server,
            // which checks the caller's actual permissions and roles.
            F(c, "has_dbaccess", a => 1L); F(c, "is_member", a => 1L); F(c, "is_srvrolemember", a => 1L);
            F(c, "object_id", a =>
            {
                if (a[0] == null) return null;
                var parts = Sql.Tokenize(Conv.ToText(a[0])).Where(x => x.IsName).ToList();
                if (parts.Count == 0) return null;
                string n = parts[^1].V;
                return s.Objects.TryGetValue(n, out var type) && (a.Length < 2 || a[1] == null || Conv.ToText(a[1]).Trim().Equals(type, StringComparison.OrdinalIgnoreCase)) ? ObjId(n) : (object)null;
            }, false);
            F(c, "object_name", a => a[0] == null ? null : s.Objects.Keys.FirstOrDefault(k => ObjId(k) == Conv.ToLong(a[0])), false);
            F(c, "objectproperty", a =>
            {
                if (a[0] == null) return null;
                string n = s.Objects.Keys.FirstOrDefault(k => ObjId(k) == Conv.ToLong(a[0]));
                if (n == null) return null;
                string type = s.Objects[n];
                // An unknown property name gives 0 in this stub, unlike SQL Server, which returns
                // NULL for an invalid property.
                return (Conv.ToText(a[1]) ?? "").ToLowerInvariant() switch
                {
                    "isprocedure" => type == "P" ? 1L : 0L, "isusertable" or "istable" => type == "U" ? 1L : 0L, "isview" => type == "V" ? 1L : 0L,
                    "isexecuted" => type == "P" ? 1L : 0L, _ => 0L
                };
            }, false);
        }
    }
}
