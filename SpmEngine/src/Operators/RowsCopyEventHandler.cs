/*
 * Declares the handler type for events that carry RowsCopyEventArgs.
 */
using System.Data.SqlClient;
namespace SpmEngine.Operators {
    public delegate void RowsCopyEventHandler(object sender, RowsCopyEventArgs e);
}
