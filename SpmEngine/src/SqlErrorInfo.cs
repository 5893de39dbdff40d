/*
 * Defines event arguments for an integer value and for SQL error details. SqlErrorInfo holds
 * either a plain description or a SqlException together with the script that failed.
 */
using System;
using System.Data.SqlClient;
using System.Security.Permissions;

namespace SpmEngine {
  public class IntEventArgs : EventArgs {
    public readonly int Value;
    internal IntEventArgs(int value) {
      Value = value;
    }
  }

  public class SqlExEventArgs : EventArgs {
    public readonly SqlErrorInfo Info;

    internal SqlExEventArgs(SqlErrorInfo errorInfo) {
      Info = errorInfo;
    }
  }
  public class SqlErrorInfo {
    public readonly bool IsSqlError;
    public string Description;
    public string Script;
    public readonly SqlException Exception;

    /// <summary>
    /// Description-only errors leave Exception and Script null, so ExceptionDetails returns an
    /// empty string.
    /// </summary>
    internal SqlErrorInfo(string description) {
      IsSqlError = false;
      Description = description;
    }
    /// <summary>
    /// Description stays null here; it and Script remain writable after construction.
    /// </summary>
    internal SqlErrorInfo(SqlException ex, string script) {
      IsSqlError = true;
      Exception = ex;
      Script = script;
    }
    public string ExceptionDetails {
      get {
        string sRes = string.Empty;
        if (Exception != null) {
          // Each SqlError becomes a "Msg n, Level n, State n, Line n" header, followed by its
          // trimmed message and a blank line.
          foreach (SqlError err in Exception.Errors) {
            sRes += string.Format("Msg {0}, Level {1}, State {2}, Line {3}", err.Number, err.Class, err.State, err.LineNumber) + Environment.NewLine;
            sRes += "Message: " + err.Message.Trim() + Environment.NewLine + Environment.NewLine;
          }
        }
        return sRes;
      }
    }
  }
}
