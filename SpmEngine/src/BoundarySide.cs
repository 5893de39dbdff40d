namespace SpmEngine {
    using System.Data.SqlClient;

    /// <summary>
    /// The boundary type: left or right.
    /// </summary>
    public enum BoundarySide { Left, Right }
}
