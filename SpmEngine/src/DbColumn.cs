namespace SpmEngine {
    using System;
    using System.Globalization;

    /// <summary>
    /// A table column or the parameter of a partition function. Length is the declared length
    /// (characters for the char types, -1 for max); the forms built from type names take the
    /// catalog's max_length in bytes.
    /// </summary>
    public class DbColumn : DbObject {
        public readonly SqlDataType SqlType;
        /// <summary>
        /// The type as named in the catalog: an alias type's own name, otherwise the system type.
        /// </summary>
        public readonly string TypeName;
        public readonly short Length;
        private readonly string baseTypeName;

        public bool Nullable;
        public short Precision;
        public short Scale;
        public string Collation;
        public string ComputedText;
        public string DefaultText;
        /// <summary>
        /// The identity increment; 0 when the column is not an identity column.
        /// </summary>
        public decimal Identity;
        public decimal Seed;
        public bool RowGuidCol;
        public bool Persisted;
        private bool xmlDocument;
        private string xmlSchemaCollection;

        public DbColumn(string name, SqlDataType type, short length)
            : base(name) {
            this.SqlType = type;
            this.TypeName = NameOf(type);
            this.baseTypeName = this.TypeName;
            this.Length = length;
        }

        public DbColumn(string name, string typeName, short length)
            : this(name, typeName, typeName, length) {
        }

        public DbColumn(string name, string typeName, string baseTypeName, short length)
            : base(name) {
            this.TypeName = typeName;
            this.baseTypeName = baseTypeName;
            this.SqlType = TypeOf(baseTypeName);
            this.Length = CharLength(this.SqlType, length);
        }

        /// <summary>
        /// The declared length from the catalog's max_length: half of it for nchar and nvarchar.
        /// </summary>
        internal static short CharLength(SqlDataType type, short bytes) {
            if (bytes > 0 && (type == SqlDataType.NChar || type == SqlDataType.NVarChar))
                return (short)(bytes / 2);
            return bytes;
        }

        private static string NameOf(SqlDataType type) {
            try {
                return GenOptions.Inst.TypeToString(type);
            } catch (NotSupportedException) {
                return string.Empty;
            }
        }

        private static SqlDataType TypeOf(string typeName) {
            foreach (SqlDataType type in Enum.GetValues(typeof(SqlDataType))) {
                if (type != SqlDataType.Unknown && string.Compare(NameOf(type), typeName, true, CultureInfo.InvariantCulture) == 0)
                    return type;
            }
            return SqlDataType.Unknown;
        }

        public void SetXmlSchema(bool isDocument, string schemaCollection) {
            this.xmlDocument = isDocument;
            this.xmlSchemaCollection = schemaCollection;
        }

        private bool IsAliasType {
            get { return string.Compare(this.TypeName, this.baseTypeName, true, CultureInfo.InvariantCulture) != 0; }
        }

        private bool HasLength {
            get {
                switch (this.SqlType) {
                    case SqlDataType.Char:
                    case SqlDataType.VarChar:
                    case SqlDataType.NChar:
                    case SqlDataType.NVarChar:
                    case SqlDataType.Binary:
                    case SqlDataType.VarBinary:
                        return true;
                    default:
                        return false;
                }
            }
        }

        private bool HasPrecision {
            get { return this.SqlType == SqlDataType.Decimal || this.SqlType == SqlDataType.Numeric; }
        }

        /// <summary>
        /// The types that take a fractional-seconds scale, e.g. datetime2(7).
        /// </summary>
        private bool HasTimeScale {
            get {
                switch (this.baseTypeName) {
                    case "time":
                    case "datetime2":
                    case "datetimeoffset":
                        return true;
                    default:
                        return false;
                }
            }
        }

        private string SizeText {
            get {
                if (this.IsAliasType)
                    return string.Empty;
                if (this.HasLength)
                    return this.Length < 0 ? "(max)" : string.Format(CultureInfo.InvariantCulture, "({0})", this.Length);
                if (this.HasPrecision)
                    return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", this.Precision, this.Scale);
                if (this.HasTimeScale)
                    return string.Format(CultureInfo.InvariantCulture, "({0})", this.Scale);
                if (this.xmlSchemaCollection != null)
                    return string.Format("({0} {1})", this.xmlDocument ? "DOCUMENT" : "CONTENT", this.xmlSchemaCollection);
                return string.Empty;
            }
        }

        public string ParameterToString(bool quoted) {
            return ParameterToString(quoted, quoted);
        }

        /// <summary>
        /// The type with its size, e.g. nvarchar(32) or decimal(18, 2); quoted writes the type
        /// name as an identifier, collation adds the COLLATE clause of a character type.
        /// </summary>
        public string ParameterToString(bool quoted, bool collation) {
            string text = (quoted ? GenOptions.Inst.FormatID(this.TypeName) : this.TypeName) + this.SizeText;
            if (collation && this.Collation != null && this.Collation.Length > 0)
                text += " COLLATE " + this.Collation;
            return text;
        }

        /// <summary>
        /// The column's text in CREATE TABLE, e.g. [id] [int] IDENTITY(1,1) NOT NULL.
        /// </summary>
        public string Definition {
            get {
                string text = this.NameQuoted + " ";
                if (this.ComputedText != null) {
                    text += "AS " + this.ComputedText;
                    if (this.Persisted) {
                        text += " PERSISTED";
                        if (!this.Nullable)
                            text += " NOT NULL";
                    }
                    return text;
                }
                text += ParameterToString(true, true);
                if (this.Identity != 0)
                    text += string.Format(CultureInfo.InvariantCulture, " IDENTITY({0},{1})", this.Seed, this.Identity);
                if (this.RowGuidCol)
                    text += " ROWGUIDCOL";
                text += this.Nullable ? " NULL" : " NOT NULL";
                return text;
            }
        }

        /// <summary>
        /// True when a partition function on this parameter fits the other column: same type,
        /// size and collation.
        /// </summary>
        public bool IsParametersEqual(DbColumn other) {
            if (other == null) return false;
            return this.SqlType == other.SqlType
                && string.Compare(this.baseTypeName, other.baseTypeName, true, CultureInfo.InvariantCulture) == 0
                && (!this.HasLength || this.Length == other.Length)
                && (!this.HasPrecision || this.Precision == other.Precision)
                && (!(this.HasPrecision || this.HasTimeScale) || this.Scale == other.Scale)
                && (string.IsNullOrEmpty(this.Collation) || string.IsNullOrEmpty(other.Collation)
                    || string.Compare(this.Collation, other.Collation, true, CultureInfo.InvariantCulture) == 0);
        }

        /// <summary>
        /// Why a partition cannot switch from this column's table to the target column's table;
        /// empty when the columns agree in everything SWITCH compares.
        /// </summary>
        public string CanSwitchPartitionTo(DbColumn target, string sourceTable, string targetTable) {
            string what = null, source = null, dest = null;
            if (this.ParameterToString(false, false) != target.ParameterToString(false, false)) {
                what = "data type";
                source = this.ParameterToString(false, false);
                dest = target.ParameterToString(false, false);
            } else if (this.Nullable != target.Nullable) {
                what = "nullability";
                source = this.Nullable ? "null" : "not null";
                dest = target.Nullable ? "null" : "not null";
            } else if (string.Compare(this.Collation ?? string.Empty, target.Collation ?? string.Empty, true, CultureInfo.InvariantCulture) != 0) {
                what = "collation";
                source = this.Collation;
                dest = target.Collation;
            } else if (this.ComputedText != target.ComputedText || this.Persisted != target.Persisted) {
                what = "computed definition";
                source = this.ComputedText == null ? "not computed" : this.ComputedText + (this.Persisted ? " PERSISTED" : string.Empty);
                dest = target.ComputedText == null ? "not computed" : target.ComputedText + (target.Persisted ? " PERSISTED" : string.Empty);
            } else if (this.RowGuidCol != target.RowGuidCol) {
                what = "ROWGUIDCOL property";
                source = this.RowGuidCol ? "ROWGUIDCOL" : "none";
                dest = target.RowGuidCol ? "ROWGUIDCOL" : "none";
            }
            if (what == null)
                return string.Empty;
            return string.Format("column {0} differs in {1}: {2} in table {3}, {4} in table {5}.",
                                 this.NameQuoted, what, source, sourceTable, dest, targetTable);
        }
    }
}
