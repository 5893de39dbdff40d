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
        Unknown = 0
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
        MinMax
    }
}
