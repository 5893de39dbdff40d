namespace SpmEngine {
    using System;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Index type.
    /// </summary>
    public enum IndexType {
        /// <summary>
        /// Only PrimaryKey is treated specially in table scripts; a clustered PrimaryKey is written
        /// inline in CREATE TABLE.
        /// </summary>
        PrimaryKey,
        UniqueConstraint,
        Statistics,
        Index
    }

    /// <summary>
    /// Provides the event, the delegate and the sequence of the SqlExEventHandler events.
    /// </summary>
    public delegate void SqlExEventHandler(object sender, SqlExEventArgs e);
}
