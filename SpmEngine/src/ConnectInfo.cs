/*
 * Builds SQL Server connection strings from the stored server, database and credential fields, and
 * lists the server's databases. RetrieveDatabases connects to master, reads the major version,
 * chooses a catalog query by that version and wraps each named row in a DatabaseInfo inside a
 * ServerInfo. Any exception yields a ServerInfo that carries only the error message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Collections;

namespace SpmEngine {
  public class ConnectInfo {
    public bool WinAuth;
    public string Login;
    public string Password;
    public string Database;
    public string Server;

    /// <summary>
    /// The common part turns off pooling and persisted security info and takes its timeout from
    /// EnvOptions.LoginTimeout. The database argument lets the same fields target either Database
    /// or master.
    /// </summary>
    private string get_conn_string(string database) {
      const string sConnTimeout = "Connection Timeout={0};";
      const string sPooling = "pooling=false;";

      string conn_string = "Persist Security Info=false;"
            + string.Format(CultureInfo.InvariantCulture, sConnTimeout, EnvOptions.Inst.LoginTimeout)
            + sPooling + string.Format("Application Name={0};", ApplicationInfo.ProductName);


      // WinAuth selects integrated Windows security; otherwise Login and Password go into the
      // string. In both formats {0} is the server and {1} the database.
      if (WinAuth) {
        conn_string += String.Format(CultureInfo.InvariantCulture, "Integrated Security=SSPI;" + "database={1};server={0};", Server, database);
      } else {
        conn_string += string.Format(CultureInfo.InvariantCulture, "User ID={2};Password={3};" + "database={1};server={0};",
          Server, database, Login, Password);
      }

      return conn_string;
    }
    internal string ConnectionString {
      get { return get_conn_string(Database); }
    }
    internal string ConnectionStringMaster {
      get { return get_conn_string("master"); }
    }

    public ServerInfo RetrieveDatabases() {
      IDbConnection conn = null;
      try {
        conn = LiveDbProvider.Inst.CreateConnection(ConnectionStringMaster);
        conn.Open();
        IDbCommand cmd = LiveDbProvider.Inst.CreateCommand("select @@microsoftversion", conn);
        int res = (int) cmd.ExecuteScalar();

        // The top byte of @@microsoftversion is the major version; for example 0x0A000FA0 >> 24
        // gives 10.
        res >>= 24;
        byte version = (byte) res;

        // Below version 9 only names are read, so those DatabaseInfo objects keep their default
        // Online, writable state.
        if (version < 9) {
          cmd = LiveDbProvider.Inst.CreateCommand("select [name] from sysdatabases order by [name]", conn);
        } else {
          cmd = LiveDbProvider.Inst.CreateCommand("select [name], is_read_only, state from sys.databases order by [name]", conn);          
        }
        IDataReader reader = cmd.ExecuteReader();
        ArrayList coll = new ArrayList();
        while (reader.Read()) {
          string name = reader["name"] as string;
          if (name != null) {
            DatabaseInfo info = new DatabaseInfo(name);
            if (version >= 9) {
              object oTmp = reader["is_read_only"];
              // The type checks skip DBNull or unexpected types and leave the defaults in place.
              if (oTmp is bool) {
                info.Readonly = (bool)oTmp;
              }
              oTmp = reader["state"];
              if (oTmp is byte) {
                info.State = (SqlServerDbState)(byte)oTmp;
              } 
            }
            coll.Add(info);
          }
        }
        if (reader != null) {
          reader.Close();
        }

        return new ServerInfo(string.Empty, version, coll);

      } catch (Exception ex) {
        // Version 0 and a null list mark failure, so callers must check ErrorMessage or Databases
        // before use.
        return new ServerInfo(ex.Message, 0, null);
      } finally {
        if (conn != null) {
          conn.Close();
        }
      }
    }
  }
}
