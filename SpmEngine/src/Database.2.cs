namespace SpmEngine {
    using System;
    using System.Data.SqlClient;

    /// <summary>
    /// Values are stored explicitly, so a member's number stays the same if members are reordered.
    /// Unknown is zero, so a default-initialised value reads as Unknown.
    /// </summary>
    public enum SqlDataType {
        UniqueIdentifier = 0x24,
        TinyInt = 0x30,
        SmallInt = 0x34,
        Int = 0x38,
        SmallDateTime = 0x3a,
        Real = 0x3b,
        Money = 60,
        DateTime = 0x3d,
        Float = 0x3e,
        SqlVariant = 0x62,
        Bit = 0x68,
        Decimal = 0x6a,
        Numeric = 0x6c,
        SmallMoney = 0x7a,
        BigInt = 0x7f,
        VarBinary = 0xa5,
        VarChar = 0xa7,
        Binary = 0xad,
        Char = 0xaf,
        NVarChar = 0xe7,
        NChar = 0xef,
        Unknown = 0,
        // Other spellings used by the GUI, each equal to the member above.
        None = Unknown,
        Variant = SqlVariant,
        DbTinyInt = TinyInt,
        DbSmallInt = SmallInt,
        DbInt = Int,
        DbBigInt = BigInt,
        DbReal = Real,
        DbFloat = Float,
        DbMoney = Money,
        DbSmallMoney = SmallMoney,
        DbDecimal = Decimal,
        DbNumeric = Numeric,
        DbDateTime = DateTime,
        DbSmallDateTime = SmallDateTime,
        tinyint = TinyInt,
        smallint = SmallInt,
        @int = Int,
        bigint = BigInt,
        real = Real,
        @float = Float,
        money = Money,
        smallmoney = SmallMoney,
        @decimal = Decimal,
        numeric = Numeric,
        datetime = DateTime,
        smalldatetime = SmallDateTime
    }

    /// <summary>
    /// Enumerates the possible boundary types.
    /// </summary>
    public enum LimitType {
        /// <summary>
        /// Left limit.
        /// </summary>
        Min,
        /// <summary>
        /// Right limit.
        /// </summary>
        Max,
        /// <summary>
        /// Both left and right limits.
        /// </summary>
        MinMax,
        /// <summary>
        /// The GUI's name for MinMax.
        /// </summary>
        ALWAYS = MinMax
    }
}
