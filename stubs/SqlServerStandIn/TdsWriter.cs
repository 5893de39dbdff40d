// Stand-in for SQL Server (not the real product): builds the TDS reply tokens of the stand-in
// server and sends them split into packets.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>One reply (a token stream) under construction.</summary>
    internal sealed class TdsWriter
    {
        /// <summary>SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, CI/WI/KI, sort id 52.</summary>
        internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        internal static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        readonly MemoryStream buf = new MemoryStream();
        readonly BinaryWriter w;

        public TdsWriter() { w = new BinaryWriter(buf); }

        public void Raw(byte[] data) { w.Write(data); }

        /// <summary>Sends what was written as packets of type 4 (reply), EOM on the last one.</summary>
        public void Send(Stream s, int packetSize, short spid)
        {
            byte[] data = buf.ToArray();
            buf.SetLength(0);
            int pos = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(packetSize - 8, data.Length - pos);
                var p = new byte[n + 8];
                p[0] = 4;
                p[1] = (byte)(pos + n == data.Length ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
                p[4] = (byte)(spid >> 8); p[5] = (byte)spid; p[6] = id++;
                Buffer.BlockCopy(data, pos, p, 8, n);
                s.Write(p, 0, p.Length);
                pos += n;
            } while (pos < data.Length);
            s.Flush();
        }

        int Mark(byte token) { w.Write(token); w.Write((ushort)0); return (int)buf.Position; }

        void Patch(int start)
        {
            long end = buf.Position;
            buf.Position = start - 2;
            w.Write((ushort)(end - start));
            buf.Position = end;
        }

        void BVar(string s) { s = s ?? ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            int p = Mark(0xE3); w.Write(type); BVar(newValue); BVar(oldValue); Patch(p);
        }

        public void EnvCollation()
        {
            // The collation sent is always the fixed one; SQL Server sends the collation of the
            // actual database.
            int p = Mark(0xE3); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); Patch(p);
        }

        /// <summary>LOGINACK: SQL interface, TDS 7.4 (big-endian), server version 15.0.2000.</summary>
        public void LoginAck()
        {
            int p = Mark(0xAD);
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            BVar("SQL Server stand-in");
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Patch(p);
        }

        public void Error(ErrorReply e)
        {
            int p = Mark(0xAA);
            w.Write(e.Number); w.Write(e.State); w.Write(e.Class);
            string m = e.Message ?? "";
            w.Write((ushort)m.Length); w.Write(Encoding.Unicode.GetBytes(m));
            // Server name, procedure name and line number are fixed, while SQL Server reports its
            // own name, the procedure and the line where the error arose.
            BVar("127.0.0.1"); BVar(""); w.Write(1);
            Patch(p);
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(byte token, int status, int curCmd, long count)
        {
            w.Write(token); w.Write((ushort)status); w.Write((ushort)curCmd); w.Write(count);
        }

        public void ReturnStatus(int value) { w.Write((byte)0x79); w.Write(value); }

        public void ColMetadata(IList<ColumnInfo> cols)
        {
            w.Write((byte)0x81); w.Write((ushort)cols.Count);
            foreach (var c in cols)
            {
                w.Write(0);
                w.Write((ushort)((c.Nullable ? 1 : 0) | 0x08 | (c.Identity ? 0x10 : 0)));
                int len;
                byte t = Wire(c, out len);
                w.Write(t);
                if (t == 0x62) w.Write(8009);
                else if (t == 0x6A || t == 0x6C) { w.Write((byte)17); w.Write(Prec(c)); w.Write(c.Scale); }
                else if (t >= 0x80) { w.Write((ushort)len); if (IsText(t)) w.Write(Collation); }
                else if (!IsFixed(t)) w.Write((byte)len);
                BVar(c.Name);
            }
        }

        /// <summary>ROW, or NBCROW (null bitmap) when a value is NULL.</summary>
        public void Row(IList<ColumnInfo> cols, object[] row)
        {
            bool nbc = Array.Exists(row, IsNull);
            w.Write((byte)(nbc ? 0xD2 : 0xD1));
            if (nbc)
            {
                var bitmap = new byte[(cols.Count + 7) / 8];
                for (int i = 0; i < cols.Count; i++)
                    if (IsNull(row[i])) bitmap[i >> 3] |= (byte)(1 << (i & 7));
                w.Write(bitmap);
            }
            for (int i = 0; i < cols.Count; i++)
                if (!IsNull(row[i])) Value(cols[i], row[i]);
        }

        static bool IsNull(object v) { return v == null || v is DBNull; }

        void Value(ColumnInfo c, object v)
        {
            int len;
            byte t = Wire(c, out len);
            if (t == 0x62)
            {
                ColumnInfo b = VariantBase(v);
                byte bt = Wire(b, out len);
                byte[] props = bt == 0x6A ? new[] { Prec(b), b.Scale }
                    : bt == 0xE7 ? new byte[] { 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 }
                    : bt == 0xA5 ? new byte[] { 0x40, 0x1F } : new byte[0];
                byte[] vd = Data(b, v);
                w.Write(2 + props.Length + vd.Length); w.Write(bt); w.Write((byte)props.Length); w.Write(props); w.Write(vd);
                return;
            }
            byte[] d = Data(c, v);
            if (IsFixed(t)) w.Write(d);
            else if (t < 0x80) { w.Write((byte)d.Length); w.Write(d); }
            else if (len == 0xFFFF)
            {
                w.Write((long)d.Length);
                if (d.Length > 0) { w.Write(d.Length); w.Write(d); }
                w.Write(0);
            }
            else { w.Write((ushort)d.Length); w.Write(d); }
        }

        /// <summary>The sql_variant base type of a CLR value.</summary>
        static ColumnInfo VariantBase(object v)
        {
            ColType t = v is int ? ColType.Int : v is short ? ColType.SmallInt : v is byte ? ColType.TinyInt
                : v is long ? ColType.BigInt : v is bool ? ColType.Bit : v is decimal ? ColType.Decimal
                : v is double ? ColType.Float : v is float ? ColType.Real : v is DateTime ? ColType.DateTime
                : v is byte[] ? ColType.VarBinary : v is Guid ? ColType.UniqueIdentifier : ColType.NVarChar;
            var c = new ColumnInfo("", t, 8000, false);
            if (v is decimal)
            {
                var sd = new SqlDecimal((decimal)v);
                c.Precision = sd.Precision; c.Scale = sd.Scale;
            }
            return c;
        }

        static byte Prec(ColumnInfo c) { return c.Precision == 0 ? (byte)38 : c.Precision; }

        static bool IsText(byte t) { return t == 0xA7 || t == 0xAF || t == 0xE7 || t == 0xEF; }

        static bool IsFixed(byte t)
        {
            return t == 0x30 || t == 0x32 || t == 0x34 || t == 0x38 || t == 0x3A || t == 0x3B || t == 0x3C
                || t == 0x3D || t == 0x3E || t == 0x7A || t == 0x7F;
        }

        /// <summary>The TDS type of a column: fixed types for NOT NULL, nullable variants otherwise.</summary>
        static byte Wire(ColumnInfo c, out int len)
        {
            bool n = c.Nullable;
            len = c.Length;
            switch (c.Type)
            {
                case ColType.TinyInt: len = 1; return n ? (byte)0x26 : (byte)0x30;
                case ColType.SmallInt: len = 2; return n ? (byte)0x26 : (byte)0x34;
                case ColType.Int: len = 4; return n ? (byte)0x26 : (byte)0x38;
                case ColType.BigInt: len = 8; return n ? (byte)0x26 : (byte)0x7F;
                case ColType.Bit: len = 1; return n ? (byte)0x68 : (byte)0x32;
                case ColType.Money: len = 8; return n ? (byte)0x6E : (byte)0x3C;
                case ColType.SmallMoney: len = 4; return n ? (byte)0x6E : (byte)0x7A;
                case ColType.Float: len = 8; return n ? (byte)0x6D : (byte)0x3E;
                case ColType.Real: len = 4; return n ? (byte)0x6D : (byte)0x3B;
                case ColType.DateTime: len = 8; return n ? (byte)0x6F : (byte)0x3D;
                case ColType.SmallDateTime: len = 4; return n ? (byte)0x6F : (byte)0x3A;
                case ColType.Decimal: len = 17; return 0x6A;
                case ColType.Numeric: len = 17; return 0x6C;
                case ColType.UniqueIdentifier: len = 16; return 0x24;
                case ColType.SqlVariant: return 0x62;
            }
            if (len <= 0 || len > 8000) len = len == 0 ? 8000 : 0xFFFF;
            switch (c.Type)
            {
                case ColType.Char: return 0xAF;
                case ColType.VarChar: return 0xA7;
                case ColType.NChar: return 0xEF;
                case ColType.NVarChar: return 0xE7;
                case ColType.Binary: return 0xAD;
                default: return 0xA5;
            }
        }

        /// <summary>A value's bytes in its column's type, without length prefix.</summary>
        static byte[] Data(ColumnInfo c, object v)
        {
            switch (c.Type)
            {
                case ColType.TinyInt: return new[] { Convert.ToByte(v, Inv) };
                case ColType.SmallInt: return BitConverter.GetBytes(Convert.ToInt16(v, Inv));
                case ColType.Int: return BitConverter.GetBytes(Convert.ToInt32(v, Inv));
                case ColType.BigInt: return BitConverter.GetBytes(Convert.ToInt64(v, Inv));
                case ColType.Bit: return new[] { (byte)(Convert.ToBoolean(v, Inv) ? 1 : 0) };
                case ColType.Float: return BitConverter.GetBytes(Convert.ToDouble(v, Inv));
                case ColType.Real: return BitConverter.GetBytes(Convert.ToSingle(v, Inv));
                case ColType.SmallMoney:
                    return BitConverter.GetBytes(decimal.ToInt32(Math.Round(Convert.ToDecimal(v, Inv) * 10000)));
                case ColType.Money:
                    long m = decimal.ToInt64(Math.Round(Convert.ToDecimal(v, Inv) * 10000));
                    return Concat(BitConverter.GetBytes((int)(m >> 32)), BitConverter.GetBytes((int)m));
                case ColType.DateTime:
                    var sd = new SqlDateTime(Convert.ToDateTime(v, Inv));
                    return Concat(BitConverter.GetBytes(sd.DayTicks), BitConverter.GetBytes(sd.TimeTicks));
                case ColType.SmallDateTime:
                    long mins = (long)Math.Round((Convert.ToDateTime(v, Inv) - new DateTime(1900, 1, 1)).TotalMinutes,
                        MidpointRounding.AwayFromZero);
                    return Concat(BitConverter.GetBytes((ushort)(mins / 1440)), BitConverter.GetBytes((ushort)(mins % 1440)));
                case ColType.Decimal:
                case ColType.Numeric:
                    var dec = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v, Inv)), Prec(c), c.Scale);
                    var r = new byte[17];
                    r[0] = (byte)(dec.IsPositive ? 1 : 0);
                    for (int i = 0; i < 4; i++) Buffer.BlockCopy(BitConverter.GetBytes(dec.Data[i]), 0, r, 1 + 4 * i, 4);
                    return r;
                case ColType.UniqueIdentifier: return (v is Guid ? (Guid)v : new Guid(v.ToString())).ToByteArray();
                case ColType.Char:
                // varchar and char values are always encoded in code page 1252, whereas SQL Server
                // uses the code page of the column's collation.
                case ColType.VarChar: return Ansi.GetBytes(Convert.ToString(v, Inv));
                case ColType.NChar:
                case ColType.NVarChar: return Encoding.Unicode.GetBytes(Convert.ToString(v, Inv));
                default: return (byte[])v;
            }
        }

        static byte[] Concat(byte[] a, byte[] b)
        {
            var r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0); b.CopyTo(r, a.Length);
            return r;
        }
    }
}
