namespace SpmEngine {
    /// <summary>
    /// A method without parameters and result.
    /// </summary>
    public delegate void VoidDel();

    /// <summary>
    /// A method receiving a result object.
    /// </summary>
    public delegate void VoidDelResult(object result);

    /// <summary>
    /// A method receiving the information about an SQL error.
    /// </summary>
    public delegate void VoidDelSqlError(SqlErrorInfo errorInfo);

    /// <summary>
    /// A method receiving a text.
    /// </summary>
    public delegate void VoidStringDel(string text);
}
