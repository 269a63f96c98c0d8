// Stand-in for Microsoft SQL Server: a TDS server that runs the statements on SQLite.
// This file: the TDS 7.4 wire protocol (packets, PRELOGIN, LOGIN7, tokens, RPC parameters, column types).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>An error or message raised while running statements; sent as an ERROR or INFO token.</summary>
    class SqlError : Exception
    {
        public int Number; public byte Class, State;
        public SqlError(int number, int cls, string msg, int state = 1) : base(msg) { Number = number; Class = (byte)cls; State = (byte)state; }
    }

    enum ST { Int, BigInt, SmallInt, TinyInt, Bit, Float, Real, Decimal, DateTime, NVarChar, VarBinary, Guid }

    /// <summary>One column of a result set as it is described to the client.</summary>
    class Col
    {
        public string Name = ""; public ST T; public int Size; public byte Prec = 18, Scale; public bool Identity;
        public bool Max => (T == ST.NVarChar || T == ST.VarBinary) && (Size < 0 || Size > (T == ST.NVarChar ? 4000 : 8000));

        /// <summary>Maps a declared T-SQL type ("nvarchar(50)", "decimal(18,2)", "datetime") to a wire type.</summary>
        public static Col FromDecl(string decl)
        {
            if (string.IsNullOrEmpty(decl)) return null;
            string d = decl.Trim().ToLowerInvariant(), name = d, args = "";
            int p = d.IndexOf('(');
            if (p >= 0) { name = d.Substring(0, p).Trim(); args = d.Substring(p + 1).TrimEnd(')', ' '); }
            string[] a = args.Split(',');
            int N(int i, int def) => i >= a.Length ? def : int.TryParse(a[i].Trim(), out var v) ? v : a[i].Trim() == "max" ? -1 : def;
            var c = new Col();
            switch (name)
            {
                case "int": c.T = ST.Int; break;
                case "bigint": c.T = ST.BigInt; break;
                case "smallint": c.T = ST.SmallInt; break;
                case "tinyint": c.T = ST.TinyInt; break;
                case "bit": c.T = ST.Bit; break;
                case "float": case "double": c.T = ST.Float; break;
                case "real": c.T = ST.Real; break;
                case "decimal": case "numeric": c.T = ST.Decimal; c.Prec = (byte)N(0, 18); c.Scale = (byte)N(1, 0); break;
                // money and smallmoney are described as decimal(19,4), whereas SQL Server sends
                // them with their own money wire types.
                case "money": case "smallmoney": c.T = ST.Decimal; c.Prec = 19; c.Scale = 4; break;
                // date, datetime2 and smalldatetime are all described as datetime, keeping only
                // its 1/300 s precision, whereas SQL Server sends each with its own wire type.
                case "datetime": case "smalldatetime": case "datetime2": case "date": c.T = ST.DateTime; break;
                // char and varchar columns are described as nvarchar and sent as UTF-16, unlike
                // SQL Server, which sends varchar as single-byte text in the column's collation.
                case "char": case "varchar": case "nchar": case "nvarchar": case "sysname": c.T = ST.NVarChar; c.Size = N(0, name == "sysname" ? 128 : 1); break;
                // time is described here as nvarchar(max) text, not as SQL Server's time type.
                case "text": case "ntext": case "xml": case "time": c.T = ST.NVarChar; c.Size = -1; break;
                case "binary": case "varbinary": c.T = ST.VarBinary; c.Size = N(0, 1); break;
                case "image": c.T = ST.VarBinary; c.Size = -1; break;
                case "timestamp": case "rowversion": c.T = ST.VarBinary; c.Size = 8; break;
                case "uniqueidentifier": c.T = ST.Guid; break;
                default: return null;   // INTEGER/TEXT/REAL/BLOB: an expression; typed from its values
            }
            return c;
        }

        static readonly System.Text.RegularExpressions.Regex DateRx =
            new System.Text.RegularExpressions.Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?$");

        /// <summary>Types an expression column from the values it holds.</summary>
        public static Col FromValues(List<object[]> rows, int i)
        {
            bool anyInt = false, anyReal = false, anyText = false, anyBlob = false, allDate = true, big = false; int maxLen = 0;
            foreach (var r in rows)
            {
                switch (r[i])
                {
                    case null: case DBNull _: break;
                    case long l: anyInt = true; if (l > int.MaxValue || l < int.MinValue) big = true; break;
                    case double _: anyReal = true; break;
                    case string s: anyText = true; maxLen = Math.Max(maxLen, s.Length); if (!DateRx.IsMatch(s)) allDate = false; break;
                    case byte[] b: anyBlob = true; maxLen = Math.Max(maxLen, b.Length); break;
                }
            }
            // Expression columns are typed from the rows they return, so a result that is empty or
            // holds only NULLs is described as int, and a column of date-shaped strings as
            // datetime. SQL Server types an expression from its definition, not its values.
            if (anyText) return allDate && !anyInt && !anyReal ? new Col { T = ST.DateTime } : new Col { T = ST.NVarChar, Size = maxLen > 4000 ? -1 : 4000 };
            if (anyBlob) return new Col { T = ST.VarBinary, Size = -1 };
            if (anyReal) return new Col { T = ST.Float };
            return new Col { T = big ? ST.BigInt : ST.Int };
        }
    }

    /// <summary>Builds a tabular-result message out of TDS tokens.</summary>
    class TokenWriter
    {
        public readonly MemoryStream Ms = new MemoryStream();
        int lastDone = -1;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        public const string ServerName = "SQLSTANDIN";

        public void B(int v) => Ms.WriteByte((byte)v);
        public void U16(int v) { B(v); B(v >> 8); }
        public void I32(int v) { U16(v); U16(v >> 16); }
        public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
        public void Bytes(byte[] b) => Ms.Write(b, 0, b.Length);
        public void Uni(string s) => Bytes(Encoding.Unicode.GetBytes(s));
        public void BVar(string s) { s ??= ""; if (s.Length > 255) s = s.Substring(0, 255); B(s.Length); Uni(s); }
        public void UsVar(string s) { s ??= ""; if (s.Length > 32000) s = s.Substring(0, 32000); U16(s.Length); Uni(s); }

        /// <summary>Writes a token whose body length (ushort) precedes the body.</summary>
        void Sized(int token, Action body)
        {
            B(token); long at = Ms.Position; U16(0); body();
            long end = Ms.Position; Ms.Position = at; U16((int)(end - at - 2)); Ms.Position = end;
        }

        public void LoginAck() => Sized(0xAD, () =>
        {
            B(1); Bytes(new byte[] { 0x74, 0, 0, 4 }); BVar("Microsoft SQL Server"); Bytes(new byte[] { 11, 0, 0x1B, 0x59 });
        });
        public void EnvDatabase(string newDb, string oldDb) => Sized(0xE3, () => { B(1); BVar(newDb); BVar(oldDb); });
        public void EnvPacketSize(int size) => Sized(0xE3, () => { B(4); BVar(size.ToString()); BVar(size.ToString()); });
        public void EnvCollation() => Sized(0xE3, () => { B(7); B(5); Bytes(Collation); B(0); });
        public void EnvTran(int type, long id) => Sized(0xE3, () =>
        {
            B(type);
            if (type == 8) { B(8); I64(id); B(0); } else { B(0); B(8); I64(id); }
        });
        public void Message(bool error, int number, int cls, int state, string msg, string proc = "") => Sized(error ? 0xAA : 0xAB, () =>
        {
            // The line number is always sent as 1, whereas SQL Server reports the line of the
            // batch or procedure where the message arose.
            I32(number); B(state); B(cls); UsVar(msg); BVar(ServerName); BVar(proc); I32(1);
        });
        public void ReturnStatus(int v) { B(0x79); I32(v); }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF); MORE is set now and cleared on the last one.</summary>
        public void Done(int token, int status, int curCmd, long count)
        {
            lastDone = (int)Ms.Position; B(token); U16(status | 1); U16(curCmd); I64(count);
        }
        public void Finish(int token)
        {
            if (lastDone < 0) Done(token, 0, 0, 0);
            var buf = Ms.GetBuffer(); buf[lastDone + 1] &= 0xFE;
        }
        public void MarkError() { if (lastDone >= 0) Ms.GetBuffer()[lastDone + 1] |= 2; }

        public void ColMetadata(List<Col> cols)
        {
            B(0x81); U16(cols.Count);
            foreach (var c in cols)
            {
                I32(0); U16(c.Identity ? 0x19 : 0x09);
                switch (c.T)
                {
                    case ST.Int: B(0x26); B(4); break;
                    case ST.BigInt: B(0x26); B(8); break;
                    case ST.SmallInt: B(0x26); B(2); break;
                    case ST.TinyInt: B(0x26); B(1); break;
                    case ST.Bit: B(0x68); B(1); break;
                    case ST.Float: B(0x6D); B(8); break;
                    case ST.Real: B(0x6D); B(4); break;
                    // Decimal values always take 17 bytes here, whatever the precision, whereas
                    // SQL Server sizes them by precision as 5, 9, 13 or 17 bytes.
                    case ST.Decimal: B(0x6A); B(17); B(c.Prec); B(c.Scale); break;
                    case ST.DateTime: B(0x6F); B(8); break;
                    case ST.Guid: B(0x24); B(16); break;
                    case ST.NVarChar: B(0xE7); U16(c.Max ? 0xFFFF : Math.Max(1, c.Size) * 2); Bytes(Collation); break;
                    case ST.VarBinary: B(0xA5); U16(c.Max ? 0xFFFF : Math.Max(1, c.Size)); break;
                }
                BVar(c.Name);
            }
        }

        public void Row(List<Col> cols, object[] vals)
        {
            B(0xD1);
            for (int i = 0; i < cols.Count; i++) Value(cols[i], vals[i]);
        }

        void Value(Col c, object v)
        {
            bool nul = v == null || v is DBNull;
            switch (c.T)
            {
                case ST.Int: case ST.BigInt: case ST.SmallInt: case ST.TinyInt:
                    {
                        int n = c.T == ST.Int ? 4 : c.T == ST.BigInt ? 8 : c.T == ST.SmallInt ? 2 : 1;
                        if (nul) { B(0); return; }
                        long l = Conv.ToLong(v); B(n);
                        if (n == 8) I64(l); else if (n == 4) I32((int)l); else if (n == 2) U16((int)l); else B((int)l);
                        return;
                    }
                case ST.Bit: if (nul) B(0); else { B(1); B(Conv.ToLong(v) != 0 ? 1 : 0); } return;
                case ST.Float: if (nul) B(0); else { B(8); I64(BitConverter.DoubleToInt64Bits(Conv.ToDouble(v))); } return;
                case ST.Real: if (nul) B(0); else { B(4); Bytes(BitConverter.GetBytes((float)Conv.ToDouble(v))); } return;
                case ST.Decimal:
                    {
                        if (nul) { B(0); return; }
                        decimal d = Math.Round(Conv.ToDecimal(v), c.Scale);
                        decimal unscaled = decimal.Truncate(Math.Abs(d) * Pow10(c.Scale));
                        int[] bits = decimal.GetBits(unscaled);
                        B(17); B(d < 0 ? 0 : 1); I32(bits[0]); I32(bits[1]); I32(bits[2]); I32(0);
                        return;
                    }
                case ST.DateTime:
                    {
                        if (nul) { B(0); return; }
                        DateTime t = Conv.ToDate(v);
                        var span = t - new DateTime(1900, 1, 1);
                        int days = (int)Math.Floor(span.TotalDays);
                        long ticks = (long)Math.Round((t - new DateTime(1900, 1, 1).AddDays(days)).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (ticks >= 25920000) { days++; ticks = 0; }
                        B(8); I32(days); I32((int)ticks); return;
                    }
                case ST.Guid:
                    if (nul) { B(0); return; }
                    B(16); Bytes(v is byte[] gb && gb.Length == 16 ? gb : Guid.Parse(Convert.ToString(v, CultureInfo.InvariantCulture)).ToByteArray()); return;
                case ST.NVarChar:
                    {
                        byte[] b = nul ? null : Encoding.Unicode.GetBytes(v is byte[] raw ? Encoding.UTF8.GetString(raw) : Conv.ToText(v));
                        if (c.Max) Plp(b); else if (b == null) U16(0xFFFF); else { U16(b.Length); Bytes(b); }
                        return;
                    }
                case ST.VarBinary:
                    {
                        byte[] b = nul ? null : v as byte[] ?? Encoding.UTF8.GetBytes(Conv.ToText(v));
                        if (c.Max) Plp(b); else if (b == null) U16(0xFFFF); else { U16(b.Length); Bytes(b); }
                        return;
                    }
            }
        }

        void Plp(byte[] b)
        {
            if (b == null) { I64(-1); return; }
            I64(b.Length);
            if (b.Length > 0) { I32(b.Length); Bytes(b); }
            I32(0);
        }

        static decimal Pow10(int n) { decimal r = 1; while (n-- > 0) r *= 10; return r; }
    }

    /// <summary>Value conversions between SQLite storage (long, double, string, byte[]) and CLR values.</summary>
    static class Conv
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public static long ToLong(object v) => v switch
        {
            long l => l, int i => i, double d => (long)d, bool b => b ? 1 : 0, decimal m => (long)m,
            string s => long.TryParse(s, NumberStyles.Integer, Inv, out var l) ? l : (long)double.Parse(s, Inv),
            _ => Convert.ToInt64(v, Inv)
        };
        public static double ToDouble(object v) => v is string s ? double.Parse(s, Inv) : Convert.ToDouble(v, Inv);
        public static decimal ToDecimal(object v) => v is string s ? decimal.Parse(s, NumberStyles.Float, Inv) : v is double d ? (decimal)d : Convert.ToDecimal(v, Inv);
        public static DateTime ToDate(object v)
        {
            if (v is DateTime t) return t;
            if (v is long || v is double) return new DateTime(1900, 1, 1).AddDays(ToDouble(v));
            return DateTime.Parse(Convert.ToString(v, Inv), Inv, DateTimeStyles.AllowWhiteSpaces);
        }
        /// <summary>The text form a datetime is stored in (sorts and compares as text), rounded as SQL Server's datetime
        /// is to 1/300 s, so that the value a client reads (see Write's ST.DateTime) and sends back compares equal.</summary>
        public static string DateText(DateTime t)
        {
            t = t.Date.AddMilliseconds(Math.Round(Math.Round(t.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond) * 10 / 3.0));
            return t.ToString(t.Millisecond != 0 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", Inv);
        }
        static readonly System.Text.RegularExpressions.Regex DateLit = new System.Text.RegularExpressions.Regex(
            @"^(\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d\d(:\d\d(\.\d+)?)?( ?[AaPp][Mm])?)?|\d{4}-\d\d-\d\d[ T]\d\d:\d\d(:\d\d(\.\d+)?)?)$");
        /// <summary>A date literal ('01/31/2020 10:00:00', '2020-01-31T10:00') in the stored text form, else null.</summary>
        public static string NormDate(string s) => DateLit.IsMatch(s) && DateTime.TryParse(s, Inv, DateTimeStyles.None, out var t) ? DateText(t) : null;
        public static string ToText(object v) => v switch
        {
            null => null, DBNull _ => null, double d => d.ToString("R", Inv), DateTime t => DateText(t),
            byte[] b => "0x" + Convert.ToHexString(b), _ => Convert.ToString(v, Inv)
        };
    }

    /// <summary>One client connection at the packet level; after a MARS login every TDS packet travels inside an SMP
    /// (session multiplexing) packet whose 16-byte header names the session.</summary>
    class TdsStream
    {
        readonly Stream s; readonly object writeLock = new object();
        public int PacketSize = 4096;
        public bool MarsRequested, Mars;
        class Smp { public uint Seq, Window = 4; public MemoryStream Buf = new MemoryStream(); public byte Type, Status; }
        readonly Dictionary<int, Smp> sessions = new Dictionary<int, Smp>();
        public TdsStream(Stream s) { this.s = s; }

        /// <summary>Reads one whole message (all packets up to end-of-message); null at end of stream.</summary>
        public byte[] Read(out byte type, out byte status, out int sid)
        {
            sid = -1;
            if (Mars)
                while (true)
                {
                    var h = new byte[16];
                    if (!Fill(h, 16) || h[0] != 0x53) { type = status = 0; return null; }
                    int flags = h[1]; sid = BitConverter.ToUInt16(h, 2); uint seq = BitConverter.ToUInt32(h, 8);
                    var body = new byte[BitConverter.ToInt32(h, 4) - 16];
                    if (!Fill(body, body.Length)) { type = status = 0; return null; }
                    Smp m;
                    lock (writeLock) { if (!sessions.TryGetValue(sid, out m)) sessions[sid] = m = new Smp(); }
                    if (flags == 0x04) { lock (writeLock) sessions.Remove(sid); continue; }
                    if (flags != 0x08) continue;
                    if (seq + 2 >= m.Window) lock (writeLock) { m.Window = seq + 16; SmpHeader(sid, m, 0x02, 0); s.Flush(); }
                    m.Type = body[0]; m.Status |= (byte)(body[1] & ~1); m.Buf.Write(body, 8, body.Length - 8);
                    if ((body[1] & 1) == 0) continue;
                    type = m.Type; status = m.Status; var msg = m.Buf.ToArray();
                    m.Buf = new MemoryStream(); m.Status = 0;
                    return msg;
                }
            var ms = new MemoryStream(); type = 0; status = 0;
            var th = new byte[8];
            while (true)
            {
                if (!Fill(th, 8)) return null;
                type = th[0]; status |= (byte)(th[1] & ~1);
                var body = new byte[Math.Max(0, ((th[2] << 8) | th[3]) - 8)];
                if (!Fill(body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
                if ((th[1] & 1) != 0) return ms.ToArray();
            }
        }

        bool Fill(byte[] b, int n)
        {
            int got = 0;
            while (got < n) { int r = s.Read(b, got, n - got); if (r <= 0) return false; got += r; }
            return true;
        }

        void SmpHeader(int sid, Smp m, byte flags, int len)
        {
            var h = new byte[16]; h[0] = 0x53; h[1] = flags;
            BitConverter.GetBytes((ushort)sid).CopyTo(h, 2); BitConverter.GetBytes(16 + len).CopyTo(h, 4);
            BitConverter.GetBytes(flags == 0x08 ? m.Seq++ : m.Seq).CopyTo(h, 8); BitConverter.GetBytes(m.Window).CopyTo(h, 12);
            s.Write(h, 0, 16);
        }

        public void Send(byte type, byte[] data, int len, int sid = -1)
        {
            int max = PacketSize - 8, off = 0; byte id = 1;
            lock (writeLock)
            {
                do
                {
                    int n = Math.Min(max, len - off);
                    if (sid >= 0) { if (!sessions.TryGetValue(sid, out var m)) sessions[sid] = m = new Smp(); SmpHeader(sid, m, 0x08, n + 8); }
                    var h = new byte[] { type, (byte)(off + n >= len ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, id++, 0 };
                    s.Write(h, 0, 8); s.Write(data, off, n); off += n;
                } while (off < len);
                s.Flush();
            }
        }
        public void Send(TokenWriter w, int sid = -1) => Send(4, w.Ms.GetBuffer(), (int)w.Ms.Length, sid);
    }

    /// <summary>Reads the fields of client messages.</summary>
    class Reader
    {
        public readonly byte[] D; public int P;
        public Reader(byte[] d, int p = 0) { D = d; P = p; }
        public bool End => P >= D.Length;
        public int B() => D[P++];
        public int U16() { int v = D[P] | D[P + 1] << 8; P += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(D, P); P += 4; return v; }
        public long I64() { long v = BitConverter.ToInt64(D, P); P += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(D, P, b, 0, n); P += n; return b; }
        public string Uni(int chars) { var s = Encoding.Unicode.GetString(D, P, chars * 2); P += chars * 2; return s; }
        public string BVar() => Uni(B());
        /// <summary>
        /// ALL_HEADERS, including any transaction descriptor, is skipped unread, whereas SQL Server
        /// uses that descriptor to tie the request to a transaction.
        /// </summary>
        public void SkipAllHeaders() { if (D.Length >= 4) { int n = BitConverter.ToInt32(D, P); if (n >= 4 && n <= D.Length) P += n; } }

        /// <summary>Reads one RPC parameter (TYPE_INFO and value) into a value SQLite can bind, with its T-SQL type.</summary>
        public object Param(out string typeName)
        {
            int t = B(); typeName = "sql_variant";
            switch (t)
            {
                case 0x26: { B(); int n = B(); typeName = n == 8 ? "bigint" : "int"; return n == 0 ? null : n == 1 ? (long)B() : n == 2 ? (long)(short)U16() : n == 4 ? (long)I32() : (object)I64(); }
                case 0x30: typeName = "int"; return (long)B();
                case 0x34: typeName = "int"; return (long)(short)U16();
                case 0x38: typeName = "int"; return (long)I32();
                case 0x7F: typeName = "bigint"; return I64();
                case 0x32: typeName = "bit"; return (long)(B() != 0 ? 1 : 0);
                case 0x68: { B(); typeName = "bit"; int n = B(); return n == 0 ? null : (object)(long)(B() != 0 ? 1 : 0); }
                case 0x3E: typeName = "float"; return BitConverter.Int64BitsToDouble(I64());
                case 0x3B: typeName = "float"; return (double)BitConverter.ToSingle(Bytes(4), 0);
                case 0x6D: { B(); typeName = "float"; int n = B(); return n == 0 ? null : n == 4 ? (double)BitConverter.ToSingle(Bytes(4), 0) : (object)BitConverter.Int64BitsToDouble(I64()); }
                case 0x3C: case 0x7A: case 0x6E:
                    {
                        int n = t == 0x3C ? 8 : t == 0x7A ? 4 : (B() * 0 + B()); typeName = "money";
                        if (n == 0) return null;
                        long raw = n == 4 ? I32() : ((long)I32() << 32) | (uint)I32();
                        // Money parameters are bound as double, so amounts past about 15
                        // significant digits lose exactness, whereas SQL Server keeps money exact
                        // to four decimal places.
                        return (double)(raw / 10000m);
                    }
                case 0x6A: case 0x6C:
                    {
                        B(); B(); int scale = B(); typeName = "decimal"; int n = B();
                        if (n == 0) return null;
                        bool pos = B() == 1; var mag = Bytes(n - 1);
                        var big = new System.Numerics.BigInteger(mag, isUnsigned: true);
                        decimal dv = (decimal)big; for (int i = 0; i < scale; i++) dv /= 10;
                        // Decimal parameters are likewise bound as double and lose exactness
                        // beyond about 15 significant digits, whereas SQL Server keeps them exact.
                        return (double)(pos ? dv : -dv);
                    }
                case 0x3D: case 0x3A: case 0x6F:
                    {
                        int n = t == 0x3D ? 8 : t == 0x3A ? 4 : (B() * 0 + B()); typeName = "datetime";
                        if (n == 0) return null;
                        var epoch = new DateTime(1900, 1, 1);
                        if (n == 4) { int days = U16(); int mins = U16(); return Conv.DateText(epoch.AddDays(days).AddMinutes(mins)); }
                        int d = I32(); uint ticks = (uint)I32();
                        return Conv.DateText(epoch.AddDays(d).AddMilliseconds(Math.Round(ticks * 10 / 3.0)));
                    }
                case 0x28: { typeName = "datetime"; int n = B(); if (n == 0) return null; var b = Bytes(3); return Conv.DateText(DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16)); }
                case 0x2A: case 0x2B:
                    {
                        int scale = B(), n = B(); typeName = "datetime";
                        if (n == 0) return null;
                        var tb = Bytes(n - 3 - (t == 0x2B ? 2 : 0)); long units = 0; for (int i = tb.Length - 1; i >= 0; i--) units = units << 8 | tb[i];
                        for (int i = scale; i < 7; i++) units *= 10;
                        var db = Bytes(3); var dt = DateTime.MinValue.AddDays(db[0] | db[1] << 8 | db[2] << 16).AddTicks(units);
                        if (t == 0x2B) dt = dt.AddMinutes((short)U16());
                        return Conv.DateText(dt);
                    }
                case 0x24: { B(); typeName = "uniqueidentifier"; int n = B(); return n == 0 ? null : new Guid(Bytes(16)).ToString("D").ToUpperInvariant(); }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    {
                        bool wide = t == 0xE7 || t == 0xEF; typeName = wide ? "nvarchar" : "varchar";
                        int max = U16(); P += 5;
                        byte[] b = max == 0xFFFF ? PlpBytes() : ShortBytes();
                        // The parameter's collation bytes are skipped and non-Unicode text is
                        // always decoded as Latin-1, whereas SQL Server decodes it with the code
                        // page of the sent collation.
                        return b == null ? null : wide ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    }
                case 0xA5: case 0xAD: { typeName = "varbinary"; int max = U16(); return max == 0xFFFF ? PlpBytes() : ShortBytes(); }
                case 0x63: case 0x23: case 0x22:
                    {
                        I32(); if (t != 0x22) P += 5; typeName = t == 0x22 ? "varbinary" : "nvarchar";
                        int n = I32(); if (n < 0) return null; var b = Bytes(n);
                        return t == 0x22 ? b : t == 0x63 ? Encoding.Unicode.GetString(b) : (object)Encoding.Latin1.GetString(b);
                    }
                default: throw new SqlError(8016, 16, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Parameter type 0x{t:X2} is not supported by the stand-in.");
            }
        }

        byte[] ShortBytes() { int n = U16(); return n == 0xFFFF ? null : Bytes(n); }
        byte[] PlpBytes()
        {
            long total = I64(); if (total == -1) return null;
            var ms = new MemoryStream();
            while (true) { int n = I32(); if (n == 0) break; ms.Write(D, P, n); P += n; }
            return ms.ToArray();
        }
    }
}
