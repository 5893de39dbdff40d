// Stand-in for SQL Server (not the real product): the in-memory catalog and rows of the stand-in
// server, SQL types and value conversions.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn.Engine
{
    /// <summary>A server error, raised while a statement runs; the batch stops there.</summary>
    public sealed class SqlErr : Exception
    {
        public readonly int Number;
        public readonly byte Class;
        public SqlErr(int number, string message, byte @class = 16) : base(message) { Number = number; Class = @class; }
    }

    /// <summary>A SQL type as declared: base name, length, precision, scale, collation.</summary>
    public sealed class SqlType
    {
        public string Name;        // lower-case base name
        public int Length;         // characters or bytes as declared; -1 for max
        public byte Precision;
        public byte Scale;
        public string Collation;

        sealed class Info
        {
            public ColType Col; public byte Id; public short Len; public byte Prec; public byte Scale;
            public Info(ColType c, byte id, short len, byte p, byte s) { Col = c; Id = id; Len = len; Prec = p; Scale = s; }
        }

        /// <summary>
        /// Only these base types, plus sysname, are known. Types SQL Server accepts, such as date,
        /// time, datetime2, datetimeoffset, text, ntext, image and xml, raise error 2715 in this
        /// stub.
        /// </summary>
        static readonly Dictionary<string, Info> Types = new Dictionary<string, Info>(StringComparer.OrdinalIgnoreCase)
        {
            { "tinyint", new Info(ColType.TinyInt, 48, 1, 3, 0) },
            { "smallint", new Info(ColType.SmallInt, 52, 2, 5, 0) },
            { "int", new Info(ColType.Int, 56, 4, 10, 0) },
            { "bigint", new Info(ColType.BigInt, 127, 8, 19, 0) },
            { "bit", new Info(ColType.Bit, 104, 1, 1, 0) },
            { "decimal", new Info(ColType.Decimal, 106, 0, 18, 0) },
            { "numeric", new Info(ColType.Numeric, 108, 0, 18, 0) },
            { "money", new Info(ColType.Money, 60, 8, 19, 4) },
            { "smallmoney", new Info(ColType.SmallMoney, 122, 4, 10, 4) },
            { "float", new Info(ColType.Float, 62, 8, 53, 0) },
            { "real", new Info(ColType.Real, 59, 4, 24, 0) },
            { "datetime", new Info(ColType.DateTime, 61, 8, 23, 3) },
            { "smalldatetime", new Info(ColType.SmallDateTime, 58, 4, 16, 0) },
            { "char", new Info(ColType.Char, 175, 0, 0, 0) },
            { "varchar", new Info(ColType.VarChar, 167, 0, 0, 0) },
            { "nchar", new Info(ColType.NChar, 239, 0, 0, 0) },
            { "nvarchar", new Info(ColType.NVarChar, 231, 0, 0, 0) },
            { "binary", new Info(ColType.Binary, 173, 0, 0, 0) },
            { "varbinary", new Info(ColType.VarBinary, 165, 0, 0, 0) },
            { "uniqueidentifier", new Info(ColType.UniqueIdentifier, 36, 16, 0, 0) },
            { "sql_variant", new Info(ColType.SqlVariant, 98, 8016, 0, 0) },
        };

        public const string DefaultCollation = "SQL_Latin1_General_CP1_CI_AS";

        public static bool IsKnown(string name) { return Types.ContainsKey(name) || string.Equals(name, "sysname", StringComparison.OrdinalIgnoreCase); }

        /// <summary>Makes a type from its name and the numbers in parentheses (null when absent).</summary>
        public static SqlType Make(string name, int? a, int? b)
        {
            if (string.Equals(name, "sysname", StringComparison.OrdinalIgnoreCase)) { name = "nvarchar"; a = 128; }
            Info info;
            if (!Types.TryGetValue(name, out info))
                throw new SqlErr(2715, string.Format("Column, parameter, or variable #1: Cannot find data type {0}.", name));
            var t = new SqlType { Name = name.ToLowerInvariant(), Precision = info.Prec, Scale = info.Scale };
            // Lengths, precision and scale are taken without range checks, so varchar(9000) or
            // decimal(50,60) are accepted here. SQL Server rejects a length over 8000, a precision
            // over 38 and a scale above the precision.
            if (t.IsString || t.IsBinary) t.Length = a ?? 1;
            else if (t.Name == "decimal" || t.Name == "numeric") { t.Precision = (byte)(a ?? 18); t.Scale = (byte)(b ?? 0); }
            else if (t.Name == "float" && a.HasValue && a.Value <= 24) { t.Name = "real"; t.Precision = 24; }
            if (t.IsString) t.Collation = DefaultCollation;
            return t;
        }
        public static SqlType Of(string name) { return Make(name, null, null); }

        Info I { get { return Types[Name]; } }
        public ColType ColType { get { return I.Col; } }
        public byte SystemTypeId { get { return I.Id; } }
        public bool IsString { get { return Name == "char" || Name == "varchar" || Name == "nchar" || Name == "nvarchar"; } }
        public bool IsUnicode { get { return Name == "nchar" || Name == "nvarchar"; } }
        public bool IsBinary { get { return Name == "binary" || Name == "varbinary"; } }
        public bool IsDecimal { get { return Name == "decimal" || Name == "numeric" || Name == "money" || Name == "smallmoney"; } }

        /// <summary>max_length as the catalog shows it (bytes; -1 for max).</summary>
        public short MaxLength
        {
            get
            {
                if (IsString || IsBinary) return (short)(Length < 0 ? -1 : (IsUnicode ? Length * 2 : Length));
                if (Name == "decimal" || Name == "numeric") return (short)(Precision <= 9 ? 5 : Precision <= 19 ? 9 : Precision <= 28 ? 13 : 17);
                return I.Len;
            }
        }

        public SqlType Clone() { return (SqlType)MemberwiseClone(); }

        public ColumnInfo ToColumnInfo(string name, bool nullable)
        {
            return new ColumnInfo(name, ColType, IsDecimal && (Name == "decimal" || Name == "numeric") ? 17 : MaxLength, nullable)
            { Precision = Precision, Scale = Scale, Collation = Collation };
        }

        public string ToSql()
        {
            if (IsString || IsBinary) return Name + "(" + (Length < 0 ? "max" : Length.ToString(CultureInfo.InvariantCulture)) + ")";
            if (Name == "decimal" || Name == "numeric") return string.Format(CultureInfo.InvariantCulture, "{0}({1},{2})", Name, Precision, Scale);
            return Name;
        }

        public bool SameAs(SqlType o)
        {
            return o != null && Name == o.Name && Length == o.Length && Precision == o.Precision && Scale == o.Scale
                && string.Equals(Collation, o.Collation, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Converts a value to this type's stored CLR form (null for NULL).</summary>
        public object Convert(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is SqlGuid) v = ((SqlGuid)v).Value;
            try
            {
                switch (Name)
                {
                    case "tinyint": return checked((byte)Num(v));
                    case "smallint": return checked((short)Num(v));
                    case "int": return checked((int)Num(v));
                    case "bigint": return checked((long)Num(v));
                    case "bit": return v is string ? ParseBit((string)v) : Num(v) != 0;
                    case "decimal":
                    case "numeric":
                    case "money":
                    case "smallmoney":
                        {
                            decimal d = v is double || v is float ? (decimal)System.Convert.ToDouble(v) : Num(v);
                            // exactly the type's scale: adding a zero of that scale widens, rounding narrows
                            d = Math.Round(d + new decimal(0, 0, 0, false, Scale), Scale, MidpointRounding.AwayFromZero);
                            // Only decimal and numeric get a range check here. Money and
                            // smallmoney values beyond their SQL Server ranges are stored instead
                            // of raising an arithmetic overflow.
                            if ((Name == "decimal" || Name == "numeric") && Precision - Scale < 29)
                            {
                                decimal lim = 1; for (int i = 0; i < Precision - Scale; i++) lim *= 10;
                                if (Math.Abs(d) >= lim) throw new OverflowException();
                            }
                            return d;
                        }
                    case "float": return v is string ? double.Parse((string)v, CultureInfo.InvariantCulture) : System.Convert.ToDouble(v is bool ? (object)((bool)v ? 1 : 0) : v, CultureInfo.InvariantCulture);
                    case "real": return v is string ? float.Parse((string)v, CultureInfo.InvariantCulture) : System.Convert.ToSingle(v is bool ? (object)((bool)v ? 1 : 0) : v, CultureInfo.InvariantCulture);
                    case "datetime":
                    case "smalldatetime":
                        {
                            // A number is not accepted as a date here, while SQL Server converts
                            // one to a datetime as a count of days from its base date. Dates
                            // before 1753, or outside 1900 to 2079 for smalldatetime, are also
                            // kept here, where SQL Server reports an out-of-range value.
                            DateTime d = v is DateTime ? (DateTime)v : v is string ? ParseDate((string)v) : throw new InvalidCastException();
                            if (Name == "smalldatetime")
                            {
                                var m = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0);
                                if (d.Second * 1000 + d.Millisecond >= 29999) m = m.AddMinutes(1);
                                d = m;
                            }
                            // datetime keeps the parsed milliseconds unchanged in this stub,
                            // whereas SQL Server rounds them to steps of .000, .003 or .007
                            // seconds.
                            return d;
                        }
                    case "char":
                    case "varchar":
                    case "nchar":
                    case "nvarchar":
                        {
                            // Characters outside code page 1252 stay in a char or varchar value
                            // here, while SQL Server replaces them with '?' under this default
                            // collation.
                            string s = v is string ? (string)v : v is byte[] ? Encoding.GetEncoding(1252).GetString((byte[])v) : Values.ToText(v);
                            if (Length >= 0 && s.TrimEnd(' ').Length > Length) throw new SqlErr(8152, "String or binary data would be truncated.");
                            if (Length >= 0 && s.Length > Length) s = s.Substring(0, Length);
                            if ((Name == "char" || Name == "nchar") && s.Length < Length) s = s.PadRight(Length);
                            return s;
                        }
                    case "binary":
                    case "varbinary":
                        {
                            byte[] b = v is byte[] ? (byte[])v : v is Guid ? ((Guid)v).ToByteArray() : v is string ? Encoding.GetEncoding(1252).GetBytes((string)v) : IntBytes(v);
                            if (Length >= 0 && b.Length > Length) throw new SqlErr(8152, "String or binary data would be truncated.");
                            if (Name == "binary" && b.Length < Length) { var p = new byte[Length]; Array.Copy(b, p, b.Length); b = p; }
                            return b;
                        }
                    case "uniqueidentifier":
                        if (v is Guid) return v;
                        if (v is string) return new Guid(((string)v).Trim());
                        if (v is byte[] && ((byte[])v).Length == 16) return new Guid((byte[])v);
                        throw new InvalidCastException();
                    case "sql_variant":
                        return v;
                }
            }
            catch (SqlErr) { throw; }
            catch (OverflowException)
            {
                throw new SqlErr(8115, string.Format("Arithmetic overflow error converting {0} to data type {1}.", Values.TypeName(v), Name));
            }
            catch (Exception)
            {
                throw new SqlErr(245, string.Format("Conversion failed when converting the {0} value '{1}' to data type {2}.", Values.TypeName(v), Values.ToText(v), Name));
            }
            throw new SqlErr(50000, "The SQL Server stand-in cannot convert to type " + Name + ".");
        }

        static bool ParseBit(string s)
        {
            s = s.Trim();
            if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
            return decimal.Parse(s, CultureInfo.InvariantCulture) != 0;
        }

        static decimal Num(object v)
        {
            if (v is bool) return (bool)v ? 1 : 0;
            // Strings are parsed with NumberStyles.Float, so '1.5' converts to int as 1 and '1e2'
            // as 100. SQL Server fails the conversion of such strings to an integer type.
            if (v is string) return decimal.Parse(((string)v).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            if (v is byte[])
            {
                long r = 0; foreach (byte x in (byte[])v) r = (r << 8) | x; return r;
            }
            if (v is double || v is float)
            {
                double d = System.Convert.ToDouble(v);
                return (decimal)Math.Truncate(d);
            }
            if (v is DateTime || v is Guid) throw new InvalidCastException();
            decimal m = System.Convert.ToDecimal(v, CultureInfo.InvariantCulture);
            return m;
        }

        static byte[] IntBytes(object v)
        {
            if (v is int) { var b = BitConverter.GetBytes((int)v); Array.Reverse(b); return b; }
            if (v is long) { var b = BitConverter.GetBytes((long)v); Array.Reverse(b); return b; }
            if (v is short) { var b = BitConverter.GetBytes((short)v); Array.Reverse(b); return b; }
            if (v is byte) return new[] { (byte)v };
            throw new InvalidCastException();
        }

        static readonly string[] DateFormats =
        {
            "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff", "yyyyMMdd HH:mm:ss.ff", "yyyyMMdd HH:mm:ss.f", "yyyyMMdd HH:mm",
            "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss.ff", "yyyy-MM-dd HH:mm:ss.f", "yyyy-MM-dd HH:mm",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss.fffffff",
        };
        public static DateTime ParseDate(string s)
        {
            return DateTime.ParseExact(s.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }

    /// <summary>Value comparison and keys, the way the server's default collation compares.</summary>
    public static class Values
    {
        public static bool IsNumeric(object v)
        {
            return v is byte || v is short || v is int || v is long || v is decimal || v is double || v is float || v is bool;
        }

        public static string TypeName(object v)
        {
            if (v is string) return "varchar";
            if (v is int) return "int";
            if (v is long) return "bigint";
            if (v is short) return "smallint";
            if (v is byte) return "tinyint";
            if (v is decimal) return "numeric";
            if (v is double) return "float";
            if (v is float) return "real";
            if (v is DateTime) return "datetime";
            if (v is Guid) return "uniqueidentifier";
            if (v is byte[]) return "varbinary";
            if (v is bool) return "bit";
            return v == null ? "NULL" : v.GetType().Name;
        }

        public static string ToText(object v)
        {
            if (v == null) return "NULL";
            if (v is DateTime) { var d = (DateTime)v; return d.ToString(d.Millisecond != 0 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
            if (v is byte[]) return "0x" + BitConverter.ToString((byte[])v).Replace("-", "");
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is Guid) return ((Guid)v).ToString().ToUpperInvariant();
            if (v is IFormattable) return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
            return v.ToString();
        }

        static readonly CompareInfo Ci = CultureInfo.InvariantCulture.CompareInfo;

        /// <summary>Compares two non-null values of comparable kinds.</summary>
        public static int Compare(object a, object b)
        {
            if (a is SqlGuid) a = ((SqlGuid)a).Value;
            if (b is SqlGuid) b = ((SqlGuid)b).Value;
            if (IsNumeric(a) && IsNumeric(b))
            {
                if (a is double || a is float || b is double || b is float)
                    return System.Convert.ToDouble(Bool(a), CultureInfo.InvariantCulture).CompareTo(System.Convert.ToDouble(Bool(b), CultureInfo.InvariantCulture));
                return System.Convert.ToDecimal(Bool(a), CultureInfo.InvariantCulture).CompareTo(System.Convert.ToDecimal(Bool(b), CultureInfo.InvariantCulture));
            }
            if (a is string && b is string)
                return Ci.Compare(((string)a).TrimEnd(' '), ((string)b).TrimEnd(' '), CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth);
            if (a is DateTime || b is DateTime)
                return ((DateTime)SqlType.Of("datetime").Convert(a)).CompareTo((DateTime)SqlType.Of("datetime").Convert(b));
            if (a is Guid || b is Guid)
                return new SqlGuid((Guid)SqlType.Of("uniqueidentifier").Convert(a)).CompareTo(new SqlGuid((Guid)SqlType.Of("uniqueidentifier").Convert(b)));
            if (a is byte[] && b is byte[])
            {
                var x = (byte[])a; var y = (byte[])b;
                for (int i = 0; i < Math.Min(x.Length, y.Length); i++) if (x[i] != y[i]) return x[i].CompareTo(y[i]);
                return x.Length.CompareTo(y.Length);
            }
            if (IsNumeric(a) && b is string) return Compare(a, SqlType.Of("float").Convert(b));
            if (a is string && IsNumeric(b)) return Compare(SqlType.Of("float").Convert(a), b);
            throw new SqlErr(402, string.Format("The data types {0} and {1} are incompatible in the comparison operator.", TypeName(a), TypeName(b)));
        }

        static object Bool(object v) { return v is bool ? ((bool)v ? 1 : 0) : v; }

        /// <summary>A key under which equal values (as the collation sees them) coincide.</summary>
        public static string Key(object v)
        {
            if (v == null) return "\u0001";
            if (IsNumeric(v)) return v is double || v is float ? System.Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToDecimal(Bool(v)).ToString("0.############################", CultureInfo.InvariantCulture);
            if (v is string) return ((string)v).TrimEnd(' ').ToUpperInvariant();
            if (v is DateTime) return ((DateTime)v).Ticks.ToString(CultureInfo.InvariantCulture);
            return ToText(v);
        }
    }

    public sealed class Column
    {
        public string Name;
        public int Id;
        public SqlType Type;
        public bool Nullable = true;
        public bool Identity;
        public decimal Seed = 1, Increment = 1;
        public string ComputedText;   // "(expr)" for computed columns
        public bool Persisted;
        public string DefaultText;    // "(expr)"
        public bool RowGuidCol;
        public Column Clone() { var c = (Column)MemberwiseClone(); c.Type = Type.Clone(); return c; }
    }

    public sealed class IndexKey
    {
        public string Column;
        public bool Desc;
    }

    public sealed class Index
    {
        public string Name;            // null only for the heap entry, which is not stored here
        public int IndexId;
        public int ObjectId;           // constraint object id for PK / UQ
        public bool Clustered, Unique, PrimaryKey, UniqueConstraint;
        public List<IndexKey> Keys = new List<IndexKey>();
        public List<string> Included = new List<string>();
        public string Space;           // filegroup or scheme
        public string PartCol;         // scheme column, null on a filegroup
        public bool PadIndex, IgnoreDupKey, AllowRowLocks = true, AllowPageLocks = true, Disabled;
        public byte FillFactor;
        public DateTime Created;
        public bool IsConstraint { get { return PrimaryKey || UniqueConstraint; } }
        public Index Clone()
        {
            var i = (Index)MemberwiseClone();
            i.Keys = Keys.Select(k => new IndexKey { Column = k.Column, Desc = k.Desc }).ToList();
            i.Included = new List<string>(Included);
            return i;
        }
    }

    public sealed class ForeignKey
    {
        public string Name;
        public int ObjectId;
        public List<string> Columns = new List<string>();
        public string RefSchema, RefTable;
        public List<string> RefColumns = new List<string>();
        public bool DeleteCascade, UpdateCascade, Disabled, NotTrusted;
        public DateTime Created;
        public ForeignKey Clone()
        {
            var f = (ForeignKey)MemberwiseClone();
            f.Columns = new List<string>(Columns); f.RefColumns = new List<string>(RefColumns);
            return f;
        }
    }

    public sealed class Check
    {
        public string Name;
        public int ObjectId;
        public string Definition;      // "(expr)" as sys.check_constraints shows it
        public bool Disabled, NotTrusted, SystemNamed;
        public DateTime Created;
        public Check Clone() { return (Check)MemberwiseClone(); }
    }

    public sealed class Trigger
    {
        public string Name;
        public int ObjectId;
        public string Definition;      // the whole CREATE TRIGGER text
        public DateTime Created;
        public Trigger Clone() { return (Trigger)MemberwiseClone(); }
    }

    public sealed class DefaultConstraint
    {
        public string Name; public int ObjectId; public string Column;
        public DefaultConstraint Clone() { return (DefaultConstraint)MemberwiseClone(); }
    }

    public sealed class Table
    {
        public string Schema, Name;
        public int ObjectId;
        public List<Column> Columns = new List<Column>();
        public string Space;           // filegroup or scheme of the heap / clustered index
        public string PartCol;
        public List<Index> Indexes = new List<Index>();
        public List<ForeignKey> ForeignKeys = new List<ForeignKey>();
        public List<Check> Checks = new List<Check>();
        public List<Trigger> Triggers = new List<Trigger>();
        public List<DefaultConstraint> Defaults = new List<DefaultConstraint>();
        /// <summary>Rows per partition (index 0 = partition 1); one entry on a filegroup.</summary>
        public List<List<object[]>> Parts = new List<List<object[]>>();
        public decimal IdentityCurrent;
        public bool IdentityUsed;
        public bool IdentityInsert;
        public DateTime Created, Modified;
        public string FullName { get { return Schema + "." + Name; } }
        public Index Clustered { get { return Indexes.FirstOrDefault(i => i.Clustered); } }
        public Index PrimaryKey { get { return Indexes.FirstOrDefault(i => i.PrimaryKey); } }

        public int ColumnIndex(string name)
        {
            for (int i = 0; i < Columns.Count; i++) if (string.Equals(Columns[i].Name, name, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public Column Col(string name) { int i = ColumnIndex(name); return i < 0 ? null : Columns[i]; }
        public IEnumerable<object[]> AllRows { get { return Parts.SelectMany(p => p); } }
        public long RowCount { get { return Parts.Sum(p => (long)p.Count); } }

        public Table Clone()
        {
            var t = (Table)MemberwiseClone();
            t.Columns = Columns.Select(c => c.Clone()).ToList();
            t.Indexes = Indexes.Select(i => i.Clone()).ToList();
            t.ForeignKeys = ForeignKeys.Select(f => f.Clone()).ToList();
            t.Checks = Checks.Select(c => c.Clone()).ToList();
            t.Triggers = Triggers.Select(c => c.Clone()).ToList();
            t.Defaults = Defaults.Select(c => c.Clone()).ToList();
            t.Parts = Parts.Select(p => new List<object[]>(p)).ToList();
            return t;
        }
    }

    public sealed class PFunction
    {
        public string Name;
        public int Id;
        public SqlType Param;
        public bool Right;
        public List<object> Bounds = new List<object>();
        public DateTime Created;

        /// <summary>0-based partition of a value: NULL goes to the first partition.</summary>
        public int PartitionOf(object v)
        {
            if (v == null) return 0;
            int i = 0;
            if (Right) { while (i < Bounds.Count && Values.Compare(v, Bounds[i]) >= 0) i++; }
            else { while (i < Bounds.Count && Values.Compare(v, Bounds[i]) > 0) i++; }
            return i;
        }

        public PFunction Clone()
        {
            var f = (PFunction)MemberwiseClone(); f.Param = Param.Clone(); f.Bounds = new List<object>(Bounds); return f;
        }
    }

    public sealed class PScheme
    {
        public string Name;
        public int Id;
        public string Function;
        public List<string> Filegroups = new List<string>();
        public string NextUsed;
        public PScheme Clone() { var s = (PScheme)MemberwiseClone(); s.Filegroups = new List<string>(Filegroups); return s; }
    }

    public sealed class Db
    {
        public string Name;
        public int Id;
        public bool ReadOnly;
        public bool System;
        public string Recovery = "FULL";
        public string Collation = SqlType.DefaultCollation;
        public DateTime Created;
        public List<string> Schemas = new List<string> { "dbo" };
        public List<string> Filegroups = new List<string> { "PRIMARY" };
        public List<PFunction> Functions = new List<PFunction>();
        public List<PScheme> Schemes = new List<PScheme>();
        public List<Table> Tables = new List<Table>();
        public int NextObjectId = 245575913;
        public int NextDataSpaceId = 65601;
        public int NextFunctionId = 65536;

        public int NewObjectId() { int id = NextObjectId; NextObjectId += 16000057; if (NextObjectId < 0) NextObjectId = 1000003; return id; }

        public Table FindTable(string schema, string name)
        {
            return Tables.FirstOrDefault(t => string.Equals(t.Schema, schema, StringComparison.OrdinalIgnoreCase) && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }
        public PFunction FindFunction(string name) { return Functions.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public PScheme FindScheme(string name) { return Schemes.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public string FindFilegroup(string name) { return Filegroups.FirstOrDefault(f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase)); }
        public int FilegroupId(string name) { return Filegroups.FindIndex(f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase)) + 1; }

        public PFunction FunctionOfScheme(string scheme)
        {
            var s = FindScheme(scheme); return s == null ? null : FindFunction(s.Function);
        }

        /// <summary>Filegroup of a partition (0-based) of a data space.</summary>
        public string FilegroupOf(string space, int part)
        {
            var s = FindScheme(space);
            if (s == null) return FindFilegroup(space) ?? space;
            return part < s.Filegroups.Count ? s.Filegroups[part] : null;
        }

        /// <summary>Every schema-scoped object name of a schema, for the duplicate-name check.</summary>
        public bool ObjectExists(string schema, string name)
        {
            foreach (var t in Tables.Where(x => string.Equals(x.Schema, schema, StringComparison.OrdinalIgnoreCase)))
            {
                if (Eq(t.Name, name)) return true;
                if (t.Indexes.Any(i => i.IsConstraint && Eq(i.Name, name))) return true;
                if (t.ForeignKeys.Any(f => Eq(f.Name, name)) || t.Checks.Any(c => Eq(c.Name, name))
                    || t.Triggers.Any(c => Eq(c.Name, name)) || t.Defaults.Any(c => Eq(c.Name, name))) return true;
            }
            return false;
        }
        static bool Eq(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        public Db Clone()
        {
            var d = (Db)MemberwiseClone();
            d.Schemas = new List<string>(Schemas);
            d.Filegroups = new List<string>(Filegroups);
            d.Functions = Functions.Select(f => f.Clone()).ToList();
            d.Schemes = Schemes.Select(s => s.Clone()).ToList();
            d.Tables = Tables.Select(t => t.Clone()).ToList();
            return d;
        }
    }

    public sealed class Login
    {
        public string Name, Password, DefaultDatabase = "master";
    }
}
