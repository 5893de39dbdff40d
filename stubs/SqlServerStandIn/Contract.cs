// Stand-in for SQL Server (not the real product): the seam between the wire protocol (Tds*.cs)
// and the in-memory server (Engine/*.cs).
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>SQL types the stand-in sends and stores.</summary>
    public enum ColType
    {
        TinyInt, SmallInt, Int, BigInt, Bit, Decimal, Numeric, Money, SmallMoney, Float, Real,
        DateTime, SmallDateTime, Char, VarChar, NChar, NVarChar, Binary, VarBinary, UniqueIdentifier, SqlVariant
    }

    /// <summary>A column of a result set or of a table.</summary>
    public sealed class ColumnInfo
    {
        public string Name;
        public ColType Type;
        /// <summary>Length in bytes for char/binary types (nvarchar(50) = 100); -1 for (max).</summary>
        public int Length;
        public byte Precision;
        public byte Scale;
        public bool Nullable = true;
        public bool Identity;
        /// <summary>Collation name for character columns; null for the server's default.</summary>
        public string Collation;

        public ColumnInfo() { }
        public ColumnInfo(string name, ColType type, int length = 0, bool nullable = true)
        {
            Name = name; Type = type; Length = length; Nullable = nullable;
        }
    }

    /// <summary>One item of a batch's reply, in order.</summary>
    public abstract class Reply { }

    /// <summary>A result set. Values are CLR objects (int, short, byte, long, bool, decimal, double,
    /// float, DateTime, string, byte[], Guid); null or DBNull for NULL. A SqlVariant column sends
    /// each value with the SQL type of its CLR type.</summary>
    public sealed class ResultSet : Reply
    {
        public readonly List<ColumnInfo> Columns = new List<ColumnInfo>();
        public readonly List<object[]> Rows = new List<object[]>();
    }

    /// <summary>A statement's affected-row count (DONE with COUNT).</summary>
    public sealed class RowCount : Reply
    {
        public readonly long Count;
        public RowCount(long count) { Count = count; }
    }

    /// <summary>A server error (ERROR token). The batch stops after it.</summary>
    public sealed class ErrorReply : Reply
    {
        public readonly int Number;
        public readonly byte Class;
        public readonly byte State;
        public readonly string Message;
        public ErrorReply(int number, byte @class, byte state, string message)
        {
            Number = number; Class = @class; State = state; Message = message;
        }
    }

    /// <summary>The in-memory server. The implementation is Engine.Server(string seedPath).</summary>
    public interface ISqlEngine
    {
        /// <summary>Checks the SQL login; on success returns the session, else null and the error
        /// (18456, class 14).</summary>
        ISqlSession Login(string user, string password, string database, out ErrorReply error);
    }

    /// <summary>One connection's session.</summary>
    public interface ISqlSession
    {
        short Spid { get; }
        string Database { get; }
        /// <summary>Runs a SQL batch; every reply in order. Logged to stderr by the caller.</summary>
        IList<Reply> Execute(string batch);
        /// <summary>Columns of the table named by the last "insert bulk" batch (null if none).</summary>
        IList<ColumnInfo> BulkTargetColumns { get; }
        /// <summary>Stores the rows of a BULK LOAD into the "insert bulk" target; RowCount or ErrorReply.</summary>
        Reply BulkLoad(IList<object[]> rows);
        /// <summary>The connection closed: an open transaction is rolled back.</summary>
        void Close();
    }
}
