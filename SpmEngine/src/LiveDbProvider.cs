namespace SpmEngine {
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Hands out the SqlClient objects through which ConnectInfo reaches the server.
    /// </summary>
    public class LiveDbProvider {
        public static readonly LiveDbProvider Inst = new LiveDbProvider();

        private LiveDbProvider() {
        }

        public IDbConnection CreateConnection(string connectionString) {
            return new SqlConnection(connectionString);
        }

        public IDbCommand CreateCommand(string commandText, IDbConnection connection) {
            return new SqlCommand(commandText, (SqlConnection)connection);
        }
    }
}
