// Stand-in for SQL Server (not the real product): the in-memory server behind the stand-in's
// wire protocol — databases, logins and sessions (SPID, current database, transaction, batch
// variables, bulk-copy target); it starts from a seed file of T-SQL batches separated by GO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn.Engine
{
    public sealed class Server : ISqlEngine
    {
        /// <summary>One lock for the whole server: batches and bulk loads run one at a time.</summary>
        public readonly object Sync = new object();
        public List<Db> Databases = new List<Db>();
        public readonly List<Login> Logins = new List<Login>();
        short nextSpid = 51;

        public Server(string seedPath)
        {
            foreach (var n in new[] { "master", "tempdb", "model", "msdb" }) AddDatabase(n).System = true;
            if (seedPath == null) return;
            string text = File.ReadAllText(seedPath);
            var s = new Session(this, 50, "sa", "master");
            foreach (var batch in Regex.Split(text, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length == 0) continue;
                var err = s.Execute(batch).OfType<ErrorReply>().FirstOrDefault();
                if (err != null) throw new InvalidDataException(string.Format("{0}: error {1}: {2}\n{3}", seedPath, err.Number, err.Message, batch.Trim()));
            }
            s.Close();
        }

        public Db FindDb(string name)
        {
            return Databases.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public Db AddDatabase(string name)
        {
            var db = new Db { Name = name, Id = Databases.Count == 0 ? 1 : Databases.Max(d => d.Id) + 1, Created = DateTime.Now };
            Databases.Add(db);
            return db;
        }

        public ISqlSession Login(string user, string password, string database, out ErrorReply error)
        {
            lock (Sync)
            {
                error = null;
                var login = Logins.FirstOrDefault(l => string.Equals(l.Name, user, StringComparison.OrdinalIgnoreCase));
                if (login == null || login.Password != password)
                {
                    error = new ErrorReply(18456, 14, 1, "Login failed for user '" + user + "'.");
                    return null;
                }
                string dbName = string.IsNullOrEmpty(database) ? login.DefaultDatabase : database;
                var db = FindDb(dbName);
                if (db == null)
                {
                    error = new ErrorReply(4060, 11, 1, "Cannot open database \"" + dbName + "\" requested by the login. The login failed.");
                    return null;
                }
                return new Session(this, nextSpid++, login.Name, db.Name);
            }
        }
    }

    public sealed class Session : ISqlSession
    {
        public readonly Server Server;
        public readonly string LoginName;
        public string DbName;
        public bool FmtOnly;
        public BulkTarget Bulk;
        int tranCount;
        List<Db> snapshot;
        readonly Dictionary<string, Tuple<SqlType, object>> vars = new Dictionary<string, Tuple<SqlType, object>>(StringComparer.OrdinalIgnoreCase);
        readonly short spid;

        public Session(Server server, short spid, string login, string db)
        {
            Server = server; this.spid = spid; LoginName = login; DbName = db;
        }

        public short Spid { get { return spid; } }
        public string Database { get { return DbName; } }
        public Db Db { get { return Server.FindDb(DbName) ?? Server.FindDb("master"); } }
        public int TranCount { get { return tranCount; } }

        public IList<Reply> Execute(string batch)
        {
            lock (Server.Sync)
            {
                vars.Clear();
                var replies = new List<Reply>();
                List<List<Token>> stmts;
                try { stmts = Lexer.Split(Lexer.Lex(batch ?? "")); }
                catch (SqlErr e) { replies.Add(new ErrorReply(e.Number, e.Class, 1, e.Message)); return replies; }
                bool skip = false;
                foreach (var st in stmts)
                {
                    if (skip) { skip = false; continue; }
                    var c = new Cursor(st, batch);
                    try
                    {
                        if (c.Accept("IF"))
                        {
                            var cond = ExprParser.Parse(c);
                            if (!c.AtEnd) throw c.Syntax();
                            skip = Eval.Truth(cond, new Ctx(this)) != true;
                            continue;
                        }
                        Statements.Run(this, c, replies);
                    }
                    catch (SqlErr e) { replies.Add(new ErrorReply(e.Number, e.Class, 1, e.Message)); break; }
                    catch (Exception e) { replies.Add(new ErrorReply(50000, 16, 1, "Internal error of the SQL Server stand-in: " + e.GetType().Name + ": " + e.Message)); break; }
                }
                return replies;
            }
        }

        public IList<ColumnInfo> BulkTargetColumns
        {
            get
            {
                lock (Server.Sync)
                {
                    if (Bulk == null) return null;
                    var t = Server.FindDb(Bulk.Db)?.FindTable(Bulk.Schema, Bulk.Table);
                    if (t == null) return null;
                    return Bulk.Columns.Select(n =>
                    {
                        var col = t.Col(n);
                        var ci = col.Type.ToColumnInfo(col.Name, col.Nullable);
                        ci.Identity = col.Identity;
                        return ci;
                    }).ToList();
                }
            }
        }

        public Reply BulkLoad(IList<object[]> rows)
        {
            lock (Server.Sync)
            {
                if (Bulk == null) return new ErrorReply(4022, 16, 1, "Bulk load data was expected but not sent. The batch will be terminated.");
                try { return new RowCount(Statements.BulkRows(this, Bulk, rows)); }
                catch (SqlErr e) { return new ErrorReply(e.Number, e.Class, 1, e.Message); }
                catch (Exception e) { return new ErrorReply(50000, 16, 1, "Internal error of the SQL Server stand-in: " + e.GetType().Name + ": " + e.Message); }
            }
        }

        public void Close()
        {
            lock (Server.Sync)
            {
                if (tranCount > 0) Rollback();
            }
        }

        // ---------------------------------------------------------------- transactions

        public void Begin()
        {
            if (tranCount == 0) snapshot = Server.Databases.Select(d => d.Clone()).ToList();
            tranCount++;
        }

        public void Commit()
        {
            if (tranCount == 0) throw new SqlErr(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--tranCount == 0) snapshot = null;
        }

        /// <summary>Restores every database as it was at the outermost BEGIN TRANSACTION.</summary>
        public void Rollback()
        {
            if (tranCount == 0) throw new SqlErr(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            // Rollback puts back the copies of every database taken at the outermost BEGIN, so
            // changes other sessions made since then are undone too. SQL Server undoes only this
            // transaction's own work.
            Server.Databases = snapshot;
            snapshot = null;
            tranCount = 0;
        }

        // ---------------------------------------------------------------- variables

        public void Declare(string name, SqlType type, object value)
        {
            if (vars.ContainsKey(name)) throw new SqlErr(134, "The variable name '" + name + "' has already been declared. Variable names must be unique within a query batch or stored procedure.");
            vars[name] = Tuple.Create(type, value);
        }

        public void SetVar(string name, object value)
        {
            Tuple<SqlType, object> v;
            if (!vars.TryGetValue(name, out v)) throw new SqlErr(137, "Must declare the scalar variable \"" + name + "\".");
            vars[name] = Tuple.Create(v.Item1, v.Item1.Convert(value));
        }

        public object GetVar(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "@@spid": return spid;
                case "@@trancount": return tranCount;
                case "@@microsoftversion": return 0x0F0007D0;
                case "@@version": return "SQL Server stand-in 15.0.2000.5 (in-memory, not the real product)";
                case "@@servername": return Environment.MachineName;
                case "@@language": return "us_english";
                // @@ERROR always reads 0 in this stub, unlike SQL Server, where it holds the error
                // number of the last statement.
                case "@@error": return 0;
                // @@ROWCOUNT always reads 0 in this stub, unlike SQL Server, where it holds the
                // number of rows the last statement affected.
                case "@@rowcount": return 0;
                // @@IDENTITY is always NULL in this stub, unlike SQL Server, where it holds the
                // last identity value inserted in the session.
                case "@@identity": return null;
                // @@OPTIONS gives a fixed number here whatever SET options the session has, unlike
                // SQL Server, where it follows them.
                case "@@options": return 5496;
            }
            Tuple<SqlType, object> v;
            if (!vars.TryGetValue(name, out v)) throw new SqlErr(137, "Must declare the scalar variable \"" + name + "\".");
            return v.Item2;
        }

        public SqlType VarType(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "@@spid": return SqlType.Of("smallint");
                case "@@trancount":
                case "@@microsoftversion":
                case "@@error":
                case "@@rowcount":
                case "@@options":
                    return SqlType.Of("int");
                case "@@version": return SqlType.Make("nvarchar", 300, null);
                case "@@servername":
                case "@@language":
                    return SqlType.Make("nvarchar", 128, null);
                case "@@identity": return SqlType.Make("numeric", 38, 0);
            }
            Tuple<SqlType, object> v;
            if (!vars.TryGetValue(name, out v)) throw new SqlErr(137, "Must declare the scalar variable \"" + name + "\".");
            return v.Item1;
        }
    }
}
