/*
 * Carries the result of a database listing, either an error message or the server's major version
 * with DatabaseInfo entries. Each entry turns into a display label that includes its state.
 */
using System;
using System.Data.SqlClient;
using System.Collections;

namespace SpmEngine {
  public class ServerInfo {
    public readonly string ErrorMessage;
    public readonly byte Version;
    public readonly ArrayList Databases;

    /// <summary>
    /// From ConnectInfo, success comes with an empty error and a list; failure comes with the
    /// message, version 0 and a null list.
    /// </summary>
    public ServerInfo(string error, byte version, ArrayList databases) {
      ErrorMessage = error;
      Version = version;
      Databases = databases;
    }
  }
  public class DatabaseInfo {
    public readonly string Name;
    /// <summary>
    /// Online and writable are the defaults, and entries built without catalog state keep them.
    /// </summary>
    public SqlServerDbState State = SqlServerDbState.Online;    //default
    public bool Readonly = false;
    public DatabaseInfo(string name) {
      Name = name;
    }

    public override string ToString() {
      string state = string.Empty;
      switch (State) {
        case SqlServerDbState.Restoring:
          state = "restoring";
          break;
        case SqlServerDbState.Recovering:
          state = "recovering";
          break;
        case SqlServerDbState.RecoveryPending:
          state = "recovery pending";
          break;
        case SqlServerDbState.Suspect:
          state = "suspect";
          break;
        case SqlServerDbState.Emergency:
          state = "Emergency";
          break;
        case SqlServerDbState.Offline:
          state = "offline";
          break;
        case SqlServerDbState.Online:
        default:
          // Read only shows only for online or unlisted states, and other states replace it,
          // giving for example db1 (offline).
          state = Readonly? "read only": string.Empty;
          break;
      }
      if (state.Length > 0) {
        state = Name + " (" + state + ")";
      } else {
        state = Name;
      }
      return state;
    }
  }
}
