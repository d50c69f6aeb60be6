// Stand-in for Microsoft SQL Server: TDS 7.4 packets and tokens (MS-TDS), the part SqlClient uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    enum TdsKind { Int1, Int2, Int4, Int8, Bit, Dec, Flt4, Flt8, DateTime, Date, NVarChar, NChar, VarBin, Guid }

    class TdsColumn
    {
        public string Name, BaseTable, BaseColumn;
        public TdsKind Kind;
        public int Size, Precision, Scale;
        public bool Nullable = true, Identity, Key, Updatable;
        public bool Max => (Kind == TdsKind.NVarChar && (Size > 4000 || Size <= 0)) || (Kind == TdsKind.VarBin && (Size > 8000 || Size <= 0));
        /// <summary>
        /// Always 17, so every decimal value goes out in the widest form, whereas SQL Server picks
        /// 5, 9, 13 or 17 bytes from the column's precision.
        /// </summary>
        public int DecLen => 17;
    }

    class TdsMessage
    {
        public byte Type, Status;
        public byte[] Data;
    }

    class TdsStream
    {
        readonly NetworkStream net;
        public int PacketSize = 4096;
        public TdsStream(NetworkStream s) { net = s; }

        void ReadExact(byte[] b, int off, int len)
        {
            while (len > 0)
            {
                int n = net.Read(b, off, len);
                if (n <= 0) throw new EndOfStreamException();
                off += n; len -= n;
            }
        }

        public TdsMessage Read()
        {
            var ms = new MemoryStream();
            var h = new byte[8];
            var m = new TdsMessage();
            bool first = true;
            while (true)
            {
                ReadExact(h, 0, 8);
                int len = (h[2] << 8) | h[3];
                var body = new byte[len - 8];
                ReadExact(body, 0, body.Length);
                ms.Write(body, 0, body.Length);
                if (first) { m.Type = h[0]; m.Status = h[1]; first = false; }
                if ((h[1] & 1) != 0) break;
            }
            m.Data = ms.ToArray();
            return m;
        }

        public void Send(byte type, byte[] data)
        {
            int max = PacketSize - 8, off = 0; byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - off);
                var p = new byte[n + 8];
                p[0] = type; p[1] = (byte)(off + n >= data.Length ? 1 : 0);
                // Bytes 4 to 7 of the header stay zero, so the SPID in every packet is 0 here,
                // while SQL Server puts the session's SPID in the packets it sends.
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
                Buffer.BlockCopy(data, off, p, 8, n);
                net.Write(p, 0, p.Length);
                off += n;
            } while (off < data.Length);
        }
    }

    /// <summary>Builds a response token stream.</summary>
    class TokenWriter
    {
        public readonly MemoryStream Ms = new MemoryStream();
        readonly BinaryWriter w;
        /// <summary>
        /// Every character column is described with this one collation, whereas SQL Server sends
        /// the collation each column actually has.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
        public TokenWriter() { w = new BinaryWriter(Ms, Encoding.Unicode); }
        public long Length => Ms.Length;
        public byte[] Take() { var b = Ms.ToArray(); Ms.SetLength(0); return b; }

        public void B(byte b) => w.Write(b);
        public void U16(int v) => w.Write((ushort)v);
        public void I32(int v) => w.Write(v);
        public void I64(long v) => w.Write(v);
        public void Bytes(byte[] b) => w.Write(b);
        public void BVarChar(string s) { s ??= ""; B((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { s ??= ""; U16(s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        void Token(byte t, Action<TokenWriter> body)
        {
            var tw = new TokenWriter(); body(tw);
            var b = tw.Take(); B(t); U16(b.Length); Bytes(b);
        }

        public void EnvChange(byte type, string newV, string oldV) => Token(0xE3, t => { t.B(type); t.BVarChar(newV); t.BVarChar(oldV); });
        public void EnvChangeBytes(byte type, byte[] newV, byte[] oldV) => Token(0xE3, t =>
        {
            t.B(type); t.B((byte)newV.Length); t.Bytes(newV); t.B((byte)oldV.Length); t.Bytes(oldV);
        });

        public void LoginAck() => Token(0xAD, t =>
        {
            // The acknowledgment carries the same fixed version bytes whatever the LOGIN7 request
            // asked for, while SQL Server answers with the TDS version it agreed to use.
            t.B(1); t.Bytes(new byte[] { 0x74, 0, 0, 4 }); t.BVarChar("Microsoft SQL Server"); t.Bytes(new byte[] { 15, 0, 0x10, 0 });
        });

        public void Error(int number, string msg, byte cls = 16, int line = 1) => Token(0xAA, t =>
        {
            // State is always 1 and the procedure name always empty, while SQL Server reports the
            // real state and the procedure the error came from.
            t.I32(number); t.B(1); t.B(cls); t.UsVarChar(msg.Length > 4000 ? msg.Substring(0, 4000) : msg);
            t.BVarChar("belvatro"); t.BVarChar(""); t.I32(line);
        });

        public void Info(string msg) => Token(0xAB, t => { t.I32(0); t.B(1); t.B(0); t.UsVarChar(msg); t.BVarChar("belvatro"); t.BVarChar(""); t.I32(1); });

        public const int DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;
        /// <summary>
        /// Unless the caller passes curCmd, every DONE token reports the same command code, while
        /// SQL Server reports the kind of statement that finished.
        /// </summary>
        public void Done(int status, long count, byte token = 0xFD, int curCmd = 0xC1) { B(token); U16(status); U16(curCmd); I64(count); }

        public void ReturnStatus(int v) { B(0x79); I32(v); }

        public void ColMetadata(IList<TdsColumn> cols)
        {
            B(0x81); U16(cols.Count);
            foreach (var c in cols)
            {
                I32(0);
                int flags = (c.Nullable ? 1 : 0) | (c.Updatable ? 0x08 : 0) | (c.Identity ? 0x10 : 0);
                U16(flags);
                TypeInfo(c);
                BVarChar(c.Name);
            }
        }

        void TypeInfo(TdsColumn c)
        {
            switch (c.Kind)
            {
                case TdsKind.Int1: B(0x26); B(1); break;
                case TdsKind.Int2: B(0x26); B(2); break;
                case TdsKind.Int4: B(0x26); B(4); break;
                case TdsKind.Int8: B(0x26); B(8); break;
                case TdsKind.Bit: B(0x68); B(1); break;
                case TdsKind.Dec: B(0x6A); B((byte)c.DecLen); B((byte)c.Precision); B((byte)c.Scale); break;
                case TdsKind.Flt4: B(0x6D); B(4); break;
                case TdsKind.Flt8: B(0x6D); B(8); break;
                case TdsKind.DateTime: B(0x6F); B(8); break;
                case TdsKind.Date: B(0x28); break;
                case TdsKind.Guid: B(0x24); B(16); break;
                case TdsKind.NVarChar: B(0xE7); U16(c.Max ? 0xFFFF : Math.Max(1, c.Size) * 2); Bytes(Collation); break;
                case TdsKind.NChar: B(0xEF); U16(Math.Max(1, c.Size) * 2); Bytes(Collation); break;
                case TdsKind.VarBin: B(0xA5); U16(c.Max ? 0xFFFF : Math.Max(1, c.Size)); break;
            }
        }

        public void TabName(IList<string> tables)
        {
            var tw = new TokenWriter();
            foreach (var t in tables) { tw.B(1); tw.UsVarChar(t); }
            var b = tw.Take(); B(0xA4); U16(b.Length); Bytes(b);
        }

        public void ColInfo(IList<TdsColumn> cols, IList<string> tables)
        {
            var tw = new TokenWriter();
            for (int i = 0; i < cols.Count; i++)
            {
                var c = cols[i];
                int tn = string.IsNullOrEmpty(c.BaseTable) ? 0 : tables.IndexOf(c.BaseTable) + 1;
                bool diff = tn > 0 && !string.IsNullOrEmpty(c.BaseColumn) && c.BaseColumn != c.Name;
                tw.B((byte)(i + 1)); tw.B((byte)tn);
                tw.B((byte)((tn == 0 ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (diff ? 0x20 : 0)));
                if (diff) tw.BVarChar(c.BaseColumn);
            }
            var b = tw.Take(); B(0xA5); U16(b.Length); Bytes(b);
        }

        public void Row(IList<TdsColumn> cols, object[] vals)
        {
            B(0xD1);
            for (int i = 0; i < cols.Count; i++) Value(cols[i], vals[i]);
        }

        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        void Value(TdsColumn c, object v)
        {
            bool isNull = v == null || v is DBNull;
            // SqlClient reads NOT NULL int/bit/float/datetime columns as the fixed-length types: no length byte then
            bool fixedLen = !c.Nullable && c.Kind is TdsKind.Int1 or TdsKind.Int2 or TdsKind.Int4 or TdsKind.Int8 or TdsKind.Bit or TdsKind.Flt4 or TdsKind.Flt8 or TdsKind.DateTime;
            if (fixedLen && isNull) { v = c.Kind == TdsKind.DateTime ? Base1900 : 0; isNull = false; }
            void Len(int n) { if (!fixedLen) B((byte)n); }
            switch (c.Kind)
            {
                case TdsKind.Int1: if (isNull) B(0); else { Len(1); B(Convert.ToByte(v)); } break;
                case TdsKind.Int2: if (isNull) B(0); else { Len(2); w.Write(Convert.ToInt16(v)); } break;
                case TdsKind.Int4: if (isNull) B(0); else { Len(4); w.Write(v is ulong ul ? (int)ul : v is long l ? (int)l : Convert.ToInt32(v)); } break;
                case TdsKind.Int8: if (isNull) B(0); else { Len(8); w.Write(Convert.ToInt64(v)); } break;
                case TdsKind.Bit: if (isNull) B(0); else { Len(1); B((byte)(ToBool(v) ? 1 : 0)); } break;
                case TdsKind.Flt4: if (isNull) B(0); else { Len(4); w.Write(Convert.ToSingle(v)); } break;
                case TdsKind.Flt8: if (isNull) B(0); else { Len(8); w.Write(Convert.ToDouble(v)); } break;
                case TdsKind.Dec:
                    if (isNull) { B(0); break; }
                    {
                        decimal d = Math.Round(Convert.ToDecimal(v), c.Scale);
                        var bits = decimal.GetBits(d);
                        var mag = new System.Numerics.BigInteger(new decimal(bits[0], bits[1], bits[2], false, 0) * 1m);
                        int sc = (bits[3] >> 16) & 0xFF;
                        mag *= System.Numerics.BigInteger.Pow(10, c.Scale - sc);
                        var mb = mag.ToByteArray();
                        B((byte)c.DecLen); B((byte)(d < 0 ? 0 : 1));
                        var outb = new byte[c.DecLen - 1];
                        Array.Copy(mb, outb, Math.Min(mb.Length, outb.Length));
                        Bytes(outb);
                    }
                    break;
                case TdsKind.DateTime:
                    if (isNull) { B(0); break; }
                    {
                        var dt = ToDate(v);
                        var days = (int)(dt.Date - Base1900).TotalDays;
                        var ticks = (long)Math.Round((dt - dt.Date).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (ticks >= 25920000) { days++; ticks = 0; }
                        Len(8); I32(days); w.Write((uint)ticks);
                    }
                    break;
                case TdsKind.Date:
                    if (isNull) { B(0); break; }
                    {
                        int days = (int)(ToDate(v).Date - DateTime.MinValue).TotalDays;
                        B(3); B((byte)days); B((byte)(days >> 8)); B((byte)(days >> 16));
                    }
                    break;
                case TdsKind.Guid:
                    if (isNull) { B(0); break; }
                    B(16); Bytes(v is Guid g ? g.ToByteArray() : Guid.Parse(v.ToString()).ToByteArray());
                    break;
                case TdsKind.NVarChar:
                case TdsKind.NChar:
                    {
                        byte[] b = isNull ? null : Encoding.Unicode.GetBytes(ToText(v));
                        if (c.Max) Plp(b);
                        else if (b == null) U16(0xFFFF);
                        else
                        {
                            int lim = Math.Max(1, c.Size) * 2;
                            if (c.Kind == TdsKind.NChar && b.Length < lim) { var pad = Encoding.Unicode.GetBytes(new string(' ', (lim - b.Length) / 2)); var nb = new byte[lim]; b.CopyTo(nb, 0); pad.CopyTo(nb, b.Length); b = nb; }
                            if (b.Length > lim) Array.Resize(ref b, lim);
                            U16(b.Length); Bytes(b);
                        }
                    }
                    break;
                case TdsKind.VarBin:
                    {
                        byte[] b = isNull ? null : v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString());
                        if (c.Max) Plp(b);
                        else if (b == null) U16(0xFFFF);
                        else { if (b.Length > c.Size) Array.Resize(ref b, c.Size); U16(b.Length); Bytes(b); }
                    }
                    break;
            }
        }

        void Plp(byte[] b)
        {
            if (b == null) { I64(-1); return; }
            I64(b.Length);
            if (b.Length > 0) { I32(b.Length); Bytes(b); }
            I32(0);
        }

        public static bool ToBool(object v) => v is bool b ? b : v is byte[] ba ? ba.Length > 0 && ba[ba.Length - 1] != 0 : Convert.ToInt64(v) != 0;
        public static DateTime ToDate(object v) => v is DateTime d ? d : v is DateOnly dd ? dd.ToDateTime(TimeOnly.MinValue) : v is MySqlConnector.MySqlDateTime md ? (md.IsValidDateTime ? md.GetDateTime() : new DateTime(1900, 1, 1)) : Convert.ToDateTime(v, System.Globalization.CultureInfo.InvariantCulture);
        public static string ToText(object v) => v switch
        {
            string s => s,
            byte[] b => Encoding.UTF8.GetString(b),
            DateTime d => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            _ => v.ToString()
        };
    }

    /// <summary>Reads values from a request (RPC parameters, LOGIN7 fields).</summary>
    class TdsReader
    {
        public readonly byte[] D; public int P;
        public TdsReader(byte[] d, int p = 0) { D = d; P = p; }
        public bool Eof => P >= D.Length;
        public byte B() => D[P++];
        public ushort U16() { var v = BitConverter.ToUInt16(D, P); P += 2; return v; }
        public int I32() { var v = BitConverter.ToInt32(D, P); P += 4; return v; }
        public long I64() { var v = BitConverter.ToInt64(D, P); P += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(D, P, b, 0, n); P += n; return b; }
        public string UStr(int chars) { var s = Encoding.Unicode.GetString(D, P, chars * 2); P += chars * 2; return s; }
        public string BVarChar() => UStr(B());
        public string UsVarChar() => UStr(U16());

        public void SkipAllHeaders()
        {
            // Only the total length is read to jump past ALL_HEADERS; the transaction descriptor
            // inside is never looked at, whereas SQL Server ties the request to that transaction.
            if (D.Length >= 4) { int total = BitConverter.ToInt32(D, 0); if (total >= 4 && total <= D.Length) P = total; }
        }

        byte[] Plp()
        {
            ulong total = (ulong)I64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            while (true) { int n = I32(); if (n == 0) break; ms.Write(D, P, n); P += n; }
            return ms.ToArray();
        }

        /// <summary>Reads TYPE_INFO and the value of one RPC parameter.</summary>
        public object TypedValue(out string sqlType)
        {
            byte t = B();
            switch (t)
            {
                case 0x26: { B(); int n = B(); sqlType = "int"; if (n == 0) return null; return n == 1 ? (object)D[P++] : n == 2 ? (object)(short)U16() : n == 4 ? I32() : (object)I64(); }
                case 0x68: { B(); int n = B(); sqlType = "bit"; if (n == 0) return null; return B() != 0; }
                case 0x6D: { B(); int n = B(); sqlType = "float"; if (n == 0) return null; var v = n == 4 ? BitConverter.ToSingle(D, P) : BitConverter.ToDouble(D, P); P += n; return v; }
                case 0x6E: { B(); int n = B(); sqlType = "money"; if (n == 0) return null; long raw = n == 4 ? I32() : ((long)I32() << 32) | (uint)I32(); return raw / 10000m; }
                case 0x6F: { B(); int n = B(); sqlType = "datetime"; if (n == 0) return null; if (n == 4) { int d = U16(), m = U16(); return new DateTime(1900, 1, 1).AddDays(d).AddMinutes(m); } int days = I32(); uint tk = (uint)I32(); return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(tk * (TimeSpan.TicksPerSecond / 300.0))); }
                case 0x6A: case 0x6C:
                    {
                        B(); B(); int scale = B(); int n = B(); sqlType = "decimal"; if (n == 0) return null;
                        int sign = B(); var mag = new System.Numerics.BigInteger(Bytes(n - 1), true);
                        var v = (decimal)mag / (decimal)System.Numerics.BigInteger.Pow(10, scale);
                        return sign == 0 ? -v : v;
                    }
                case 0x28: { int n = B(); sqlType = "date"; if (n == 0) return null; int days = D[P] | D[P + 1] << 8 | D[P + 2] << 16; P += 3; return DateTime.MinValue.AddDays(days); }
                case 0x2A: case 0x29: case 0x2B:
                    {
                        int scale = B(); int n = B(); sqlType = "datetime"; if (n == 0) return null;
                        int tl = n - (t == 0x29 ? 0 : 3) - (t == 0x2B ? 2 : 0);
                        long ticks = 0; for (int i = 0; i < tl; i++) ticks |= (long)D[P + i] << (8 * i); P += tl;
                        for (int i = scale; i < 7; i++) ticks *= 10;
                        if (t == 0x29) return new TimeSpan(ticks);
                        int days = D[P] | D[P + 1] << 8 | D[P + 2] << 16; P += 3;
                        // The two offset bytes are skipped, so a datetimeoffset parameter arrives
                        // as a DateTime at its stored UTC time without the offset, while SQL
                        // Server keeps the offset.
                        if (t == 0x2B) P += 2;
                        return DateTime.MinValue.AddDays(days).AddTicks(ticks);
                    }
                case 0x24: { B(); int n = B(); sqlType = "uniqueidentifier"; if (n == 0) return null; return new Guid(Bytes(16)); }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    {
                        // The five collation bytes are skipped, so non-Unicode text is always
                        // decoded as Latin-1, while SQL Server uses the code page of the collation
                        // that was sent.
                        int max = U16(); P += 5; bool uni = t == 0xE7 || t == 0xEF; sqlType = "nvarchar";
                        byte[] b;
                        if (max == 0xFFFF) b = Plp(); else { int n = U16(); b = n == 0xFFFF ? null : Bytes(n); }
                        return b == null ? null : uni ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    }
                case 0xA5: case 0xAD:
                    {
                        int max = U16(); sqlType = "varbinary";
                        if (max == 0xFFFF) return Plp();
                        int n = U16(); return n == 0xFFFF ? null : Bytes(n);
                    }
                case 0x63: case 0x23: case 0x22:
                    {
                        // TYPE_INFO: LONGLEN max length, collation (text types); the value of a parameter is a LONGLEN length and the bytes
                        I32(); if (t != 0x22) P += 5; sqlType = t == 0x22 ? "varbinary" : "nvarchar";
                        int n = I32(); if (n == -1) return null;
                        var b = Bytes(n);
                        return t == 0x22 ? b : t == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    }
                case 0x30: sqlType = "int"; return D[P++];
                case 0x32: sqlType = "bit"; return B() != 0;
                case 0x34: sqlType = "int"; return (short)U16();
                case 0x38: sqlType = "int"; return I32();
                case 0x7F: sqlType = "int"; return I64();
                case 0x3E: sqlType = "float"; { var v = BitConverter.ToDouble(D, P); P += 8; return v; }
                case 0x3B: sqlType = "float"; { var v = BitConverter.ToSingle(D, P); P += 4; return v; }
                case 0x1F: sqlType = "int"; return null;
                default: throw new NotSupportedException("TDS parameter type 0x" + t.ToString("X2") + " is not supported by the stand-in");
            }
        }
    }
}
