namespace SpmEngine {
    using System.Data.SqlClient;
    using SpmEngine.Operators;

    /// <summary>
    /// Provides the event, the delegate and the sequence of the IntEventHandler events.
    /// </summary>
    public delegate void IntEventHandler(object sender, IntEventArgs e);
}
