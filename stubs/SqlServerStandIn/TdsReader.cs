// Stand-in for SQL Server (not the real product): reads the client's TDS requests (packets,
// LOGIN7, RPC parameters, BULK LOAD rows) for the stand-in server.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>A TYPE_INFO as the client sent it.</summary>
    internal sealed class TdsType
    {
        public byte Type;
        public int Len;
        public byte Prec, Scale;
    }

    internal static class TdsReader
    {
        /// <summary>Reads one message, packets reassembled until EOM; false when the client is gone.</summary>
        public static bool ReadMessage(Stream s, out byte type, out byte[] payload)
        {
            var ms = new MemoryStream();
            var h = new byte[8];
            type = 0;
            payload = null;
            do
            {
                // Only the end-of-message bit of the status byte is looked at, so a
                // RESETCONNECTION flag is ignored in this stub, whereas SQL Server resets the
                // session state when a request carries it.
                if (!ReadFull(s, h, 8)) return false;
                type = h[0];
                var b = new byte[(h[2] << 8 | h[3]) - 8];
                if (!ReadFull(s, b, b.Length)) return false;
                ms.Write(b, 0, b.Length);
            } while ((h[1] & 1) == 0);
            payload = ms.ToArray();
            return true;
        }

        static bool ReadFull(Stream s, byte[] b, int n)
        {
            for (int got = 0, k; got < n; got += k)
                if ((k = s.Read(b, got, n - got)) <= 0) return false;
            return true;
        }

        /// <summary>A LOGIN7 string by its offset/length pair at <paramref name="at"/>; the password
        /// is decoded (XOR 0xA5, then nibbles swapped).</summary>
        public static string LoginString(byte[] p, int at, bool password)
        {
            int off = BitConverter.ToUInt16(p, at), n = BitConverter.ToUInt16(p, at + 2) * 2;
            var b = new byte[n];
            Buffer.BlockCopy(p, off, b, 0, n);
            if (password)
                for (int i = 0; i < n; i++)
                {
                    int x = b[i] ^ 0xA5;
                    b[i] = (byte)((x << 4 | x >> 4) & 0xFF);
                }
            return Encoding.Unicode.GetString(b);
        }

        /// <summary>A reader positioned after ALL_HEADERS (SQL batch, RPC, TransMgr).</summary>
        public static BinaryReader AfterHeaders(byte[] p)
        {
            var r = new BinaryReader(new MemoryStream(p));
            // The headers are skipped unread, so a transaction descriptor has no effect in this
            // stub, unlike SQL Server, which uses it.
            r.BaseStream.Position = r.ReadInt32();
            return r;
        }

        public static string BVar(BinaryReader r) { return Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)); }

        public static bool More(BinaryReader r) { return r.BaseStream.Position < r.BaseStream.Length; }

        static int FixedLen(byte t)
        {
            switch (t)
            {
                case 0x1F: return 0;
                case 0x30: case 0x32: return 1;
                case 0x34: return 2;
                case 0x38: case 0x3A: case 0x3B: case 0x7A: return 4;
                case 0x3C: case 0x3D: case 0x3E: case 0x7F: return 8;
                default: return -1;
            }
        }

        public static TdsType ReadTypeInfo(BinaryReader r)
        {
            var t = new TdsType { Type = r.ReadByte() };
            switch (t.Type)
            {
                case 0x6A: case 0x6C: t.Len = r.ReadByte(); t.Prec = r.ReadByte(); t.Scale = r.ReadByte(); break;
                case 0x28: break;
                case 0x29: case 0x2A: case 0x2B: t.Scale = r.ReadByte(); break;
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: t.Len = r.ReadByte(); break;
                case 0xA5: case 0xAD: t.Len = r.ReadUInt16(); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Len = r.ReadUInt16(); r.ReadBytes(5); break;
                case 0x22: case 0x62: t.Len = r.ReadInt32(); break;
                case 0x23: case 0x63: t.Len = r.ReadInt32(); r.ReadBytes(5); break;
                default:
                    // Types with no case here, such as xml, user-defined types and table-valued
                    // parameters, throw, which ends the connection, while SQL Server accepts them.
                    if (FixedLen(t.Type) < 0) throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2"));
                    break;
            }
            return t;
        }

        /// <summary>One value of type <paramref name="t"/> as a CLR object; null for NULL.</summary>
        public static object ReadValue(BinaryReader r, TdsType t)
        {
            int n = FixedLen(t.Type);
            if (n >= 0) return Decode(t, r.ReadBytes(n));
            if (t.Type == 0x62)
            {
                n = r.ReadInt32();
                if (n == 0) return null;
                var b = new TdsType { Type = r.ReadByte() };
                int props = r.ReadByte();
                if (b.Type == 0x6A || b.Type == 0x6C) { b.Prec = r.ReadByte(); b.Scale = r.ReadByte(); }
                else if (b.Type >= 0x29 && b.Type <= 0x2B) b.Scale = r.ReadByte();
                else r.ReadBytes(props);
                return Decode(b, r.ReadBytes(n - 2 - props));
            }
            if (t.Type >= 0x80 && t.Len == 0xFFFF)
            {
                if (r.ReadUInt64() == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                for (int k; (k = r.ReadInt32()) != 0; ) ms.Write(r.ReadBytes(k), 0, k);
                return Decode(t, ms.ToArray());
            }
            if (t.Type >= 0x80) { n = r.ReadUInt16(); if (n == 0xFFFF) n = -1; }
            else if (t.Type == 0x22 || t.Type == 0x23 || t.Type == 0x63) n = r.ReadInt32();
            else { n = r.ReadByte(); if (n == 0) n = -1; }
            return n < 0 ? null : Decode(t, r.ReadBytes(n));
        }

        static object Decode(TdsType t, byte[] d)
        {
            switch (t.Type)
            {
                case 0x1F: return null;
                case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                    return d.Length == 1 ? d[0] : d.Length == 2 ? BitConverter.ToInt16(d, 0)
                        : d.Length == 4 ? BitConverter.ToInt32(d, 0) : (object)BitConverter.ToInt64(d, 0);
                case 0x32: case 0x68: return d[0] != 0;
                case 0x3B: case 0x3E: case 0x6D:
                    return d.Length == 4 ? BitConverter.ToSingle(d, 0) : (object)BitConverter.ToDouble(d, 0);
                case 0x3C: case 0x7A: case 0x6E:
                    return (d.Length == 4 ? BitConverter.ToInt32(d, 0)
                        : (long)BitConverter.ToInt32(d, 0) << 32 | BitConverter.ToUInt32(d, 4)) / 10000m;
                case 0x3A: case 0x3D: case 0x6F:
                    return d.Length == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2))
                        : new SqlDateTime(BitConverter.ToInt32(d, 0), BitConverter.ToInt32(d, 4)).Value;
                case 0x6A: case 0x6C:
                    var bits = new int[4];
                    for (int i = 0; i < (d.Length - 1) / 4; i++) bits[i] = BitConverter.ToInt32(d, 1 + 4 * i);
                    return new SqlDecimal(t.Prec, t.Scale, d[0] == 1, bits).Value;
                case 0x28: return new DateTime(0).AddDays(d[0] | d[1] << 8 | d[2] << 16);
                case 0x2A:
                    long time = 0;
                    for (int i = d.Length - 4; i >= 0; i--) time = time << 8 | d[i];
                    int days = d[d.Length - 3] | d[d.Length - 2] << 8 | d[d.Length - 1] << 16;
                    return new DateTime(0).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - t.Scale));
                case 0x24: return new Guid(d);
                case 0xA7: case 0xAF: case 0x23: return TdsWriter.Ansi.GetString(d);
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(d);
                case 0xA5: case 0xAD: case 0x22: return d;
                // time (0x29) and datetimeoffset (0x2B) pass ReadTypeInfo but throw here, though
                // SQL Server accepts both as parameter types.
                default: throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2"));
            }
        }

        /// <summary>The rows of a BULK LOAD message (COLMETADATA, ROWs, DONE), each in the order of
        /// <paramref name="target"/> (matched by name; missing columns NULL), or as sent if it is null.</summary>
        public static List<object[]> ReadBulk(byte[] p, IList<ColumnInfo> target)
        {
            var r = new BinaryReader(new MemoryStream(p));
            var rows = new List<object[]>();
            if (r.ReadByte() != 0x81) return rows;
            var types = new TdsType[r.ReadUInt16()];
            var map = new int[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                r.ReadInt32(); r.ReadUInt16();
                types[i] = ReadTypeInfo(r);
                string name = BVar(r);
                map[i] = i;
                if (target != null)
                {
                    map[i] = -1;
                    for (int j = 0; j < target.Count; j++)
                        if (string.Equals(target[j].Name, name, StringComparison.OrdinalIgnoreCase)) map[i] = j;
                }
            }
            while (More(r))
            {
                byte token = r.ReadByte();
                if (token != 0xD1 && token != 0xD2) break;
                byte[] nulls = token == 0xD2 ? r.ReadBytes((types.Length + 7) / 8) : null;
                var row = new object[target != null ? target.Count : types.Length];
                for (int i = 0; i < types.Length; i++)
                {
                    object v = nulls != null && (nulls[i >> 3] & 1 << (i & 7)) != 0 ? null : ReadValue(r, types[i]);
                    if (map[i] >= 0) row[map[i]] = v;
                }
                rows.Add(row);
            }
            return rows;
        }
    }
}
