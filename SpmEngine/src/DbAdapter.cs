using System.Data.SqlClient;
using System.Data;

namespace SpmEngine
{
    /// <summary>
    /// DataAdapter for database access.
    /// </summary>
    internal class DbAdapter
    {
        public readonly SqlConnection Connection;
        /// <summary>
        /// The connection string with the login; Connection.ConnectionString loses the password
        /// once open.
        /// </summary>
        public readonly string ConnectionString;
        private SqlCommand _Command;
        private bool CommandAborted;
        public DbAdapter(ConnectInfo ci)
        {
            Connection = new SqlConnection(ci.ConnectionString);
            ConnectionString = ci.ConnectionString;
        }
        public SqlErrorInfo Open()
        {
            try
            {
                Connection.Open();
                _Command = new SqlCommand();
                // One command object is reused for every script on this connection, so
                // CancelExecute always targets the current script.
                _Command.CommandTimeout = EnvOptions.Inst.QueryTimeout;
                _Command.Connection = Connection;
                return null;
            }
            catch (SqlException e)
            {
                return new SqlErrorInfo(e, string.Empty);
            }
        }
        public void Close()
        {
            if (Connection != null)
            {
                Connection.Close();
            }
        }
        /// <summary>
        /// Execute a script that returns no rows.
        /// </summary>
        /// <param name="script">script</param>
        /// <returns>null on success, otherwise error info</returns>
        public SqlErrorInfo ExecuteScriptNonQuery(string script)
        {
            CommandAborted = false;
            _Command.CommandText = script;
            try
            {
                // Reopens a connection that was closed since Open, so later scripts still run.
                if (Connection.State == ConnectionState.Closed) Connection.Open();
                _Command.ExecuteNonQuery();
            }
            catch (SqlException exc)
            {
                // Only SqlException becomes an error result; other exceptions still reach the
                // caller.
                return new SqlErrorInfo(exc, script);
            }
            return null;
        }
        /// <summary>
        /// Execute a script and return a reader.
        /// </summary>
        /// <param name="script">script</param>
        /// <returns>IDataReader on success, SqlErrorInfo on error, null if aborted</returns>
        internal object ExecuteScriptReader(string script)
        {
            CommandAborted = false;
            _Command.CommandText = script;
            try
            {
                if (Connection.State == ConnectionState.Closed) Connection.Open(); 
                IDataReader dr = _Command.ExecuteReader();
                // Set by CancelExecute on another thread. A reader from a cancelled command is
                // closed and null is returned.
                if (CommandAborted)
                {
                    if (dr != null) dr.Close();
                    return null;
                }
                return dr;
            }
            catch (SqlException exc)
            {
                return new SqlErrorInfo(exc, script);
            }
        }
        internal void CancelExecute()
        {
            CommandAborted = true;
            // The flag is set before Cancel, so an ExecuteReader that returns after cancellation
            // sees it.
            if (_Command != null) _Command.Cancel();
        }        
    }
}
