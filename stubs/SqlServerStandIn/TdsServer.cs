// Stand-in for SQL Server (not the real product): the SQL Server wire protocol (TDS 7.4, no TLS)
// on 127.0.0.1, one thread per connection, in front of an ISqlEngine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class TdsServer
    {
        /// <summary>PRELOGIN reply: VERSION 15.0.2000, ENCRYPTION = NOT_SUP.</summary>
        static readonly byte[] PreloginReply = { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 };

        readonly ISqlEngine engine;
        readonly int port;
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpListener listener;
        volatile bool stopping;

        public TdsServer(ISqlEngine engine, int port)
        {
            this.engine = engine;
            this.port = port;
        }

        /// <summary>The port listened on; with port 0 the free port chosen, after Start.</summary>
        public int Port { get; private set; }

        public void Start()
        {
            // Binds to the loopback address only, so no other machine can connect, unlike SQL
            // Server, which listens on its configured network interfaces.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "tds-accept" }.Start();
        }

        public void Stop()
        {
            stopping = true;
            listener.Stop();
            lock (clients)
                foreach (var c in clients) c.Close();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    lock (clients) clients.Add(c);
                    new Thread(() => Serve(c)) { IsBackground = true, Name = "tds-conn" }.Start();
                }
            }
            catch (Exception ex)
            {
                if (!stopping) Log(0, "accept failed: " + ex.Message);
            }
        }

        static void Log(short spid, string text) { Console.Error.WriteLine("[" + spid + "] " + text); }

        void Serve(TcpClient client)
        {
            ISqlSession session = null;
            short spid = 0;
            int packetSize = 4096;
            try
            {
                client.NoDelay = true;
                Stream s = client.GetStream();
                var w = new TdsWriter();
                byte type;
                byte[] p;
                while (TdsReader.ReadMessage(s, out type, out p))
                {
                    int size = packetSize;
                    switch (type)
                    {
                        case 0x12: w.Raw(PreloginReply); break;
                        case 0x10:
                            session = Login(p, w, ref packetSize);
                            if (session == null) { w.Send(s, size, 0); return; }
                            spid = session.Spid;
                            break;
                        case 0x01:
                            string batch = Encoding.Unicode.GetString(p, BitConverter.ToInt32(p, 0), p.Length - BitConverter.ToInt32(p, 0));
                            Log(spid, batch);
                            WriteReplies(w, Execute(session, batch), false);
                            break;
                        case 0x03:
                            string text = RpcText(p);
                            Log(spid, "rpc: " + text);
                            WriteReplies(w, Execute(session, text), true);
                            break;
                        case 0x07:
                            var rows = TdsReader.ReadBulk(p, session.BulkTargetColumns);
                            Log(spid, "bulk load: " + rows.Count + " rows");
                            Reply reply;
                            // Every engine call runs under this one lock, so sessions execute one
                            // at a time, where SQL Server runs the requests of different
                            // connections concurrently.
                            lock (engine) reply = session.BulkLoad(rows);
                            WriteReplies(w, new[] { reply }, false);
                            break;
                        // A transaction manager request gets a bare DONE with its payload unread;
                        // SQL Server begins, commits or rolls back the transaction and answers
                        // with an ENVCHANGE.
                        case 0x0E: w.Done(0xFD, 0, 0, 0); break;
                        // Attention is only acknowledged, since each request has finished before
                        // the next message is read; SQL Server stops the batch that is running.
                        case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                        default:
                            Log(spid, "unsupported request type 0x" + type.ToString("X2"));
                            w.Error(new ErrorReply(50000, 20, 1, "The stand-in does not support request type 0x" + type.ToString("X2") + "."));
                            w.Done(0xFD, 2, 0, 0);
                            break;
                    }
                    w.Send(s, size, spid);
                }
            }
            catch (Exception ex)
            {
                if (!stopping) Log(spid, "connection failed: " + ex);
            }
            finally
            {
                lock (clients) clients.Remove(client);
                client.Close();
                if (session != null) lock (engine) session.Close();
            }
        }

        /// <summary>LOGIN7 → engine.Login; on success the login reply, else ERROR 18456.</summary>
        ISqlSession Login(byte[] p, TdsWriter w, ref int packetSize)
        {
            // Only user name, password and database are read, so integrated Windows logins, which
            // SQL Server accepts, do not work with this stub.
            string user = TdsReader.LoginString(p, 40, false), db = TdsReader.LoginString(p, 68, false);
            ErrorReply error;
            ISqlSession session;
            lock (engine) session = engine.Login(user, TdsReader.LoginString(p, 44, true), db.Length == 0 ? null : db, out error);
            Log(session == null ? (short)0 : session.Spid, "login " + user + (session == null ? " failed" : " to " + session.Database));
            if (session == null)
            {
                w.Error(error ?? new ErrorReply(18456, 14, 1, "Login failed for user '" + user + "'."));
                w.Done(0xFD, 2, 0, 0);
                return null;
            }
            int requested = BitConverter.ToInt32(p, 8);
            if (requested >= 512 && requested <= 32767) packetSize = requested;
            w.EnvChange(1, session.Database, "master");
            w.EnvCollation();
            w.LoginAck();
            w.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            w.Done(0xFD, 0, 0, 0);
            return session;
        }

        IList<Reply> Execute(ISqlSession session, string text)
        {
            try
            {
                lock (engine) return session.Execute(text);
            }
            catch (Exception ex)
            {
                Log(session.Spid, "engine failed: " + ex);
                return new Reply[] { new ErrorReply(50000, 16, 1, "Stand-in engine failure: " + ex.Message) };
            }
        }

        /// <summary>Writes every reply in order: DONE tokens for a batch, DONEINPROC + RETURNSTATUS +
        /// DONEPROC for an RPC.</summary>
        static void WriteReplies(TdsWriter w, IList<Reply> replies, bool proc)
        {
            byte done = proc ? (byte)0xFF : (byte)0xFD;
            bool failed = false;
            for (int i = 0; i < replies.Count; i++)
            {
                int more = proc || i < replies.Count - 1 ? 1 : 0;
                var rs = replies[i] as ResultSet;
                var error = replies[i] as ErrorReply;
                if (rs != null)
                {
                    w.ColMetadata(rs.Columns);
                    foreach (object[] row in rs.Rows) w.Row(rs.Columns, row);
                    w.Done(done, more | 0x10, 0xC1, rs.Rows.Count);
                }
                else if (error != null)
                {
                    w.Error(error);
                    w.Done(done, more | 2, 0, 0);
                    failed = true;
                }
                else if (replies[i] is RowCount)
                    w.Done(done, more | 0x10, 0xC3, ((RowCount)replies[i]).Count);
            }
            if (proc)
            {
                w.ReturnStatus(failed ? 1 : 0);
                w.Done(0xFE, failed ? 2 : 0, 0, 0);
            }
            else if (replies.Count == 0) w.Done(0xFD, 0, 0, 0);
        }

        /// <summary>An RPC as SQL text: sp_executesql's statement with its parameters bound as
        /// literals, any other procedure as EXEC with literal arguments.</summary>
        static string RpcText(byte[] p)
        {
            BinaryReader r = TdsReader.AfterHeaders(p);
            int n = r.ReadUInt16();
            string proc = n != 0xFFFF ? Encoding.Unicode.GetString(r.ReadBytes(n * 2))
                : (n = r.ReadUInt16()) == 10 ? "sp_executesql" : "proc#" + n;
            r.ReadUInt16();
            var names = new List<string>();
            var values = new List<string>();
            var raw = new List<object>();
            while (TdsReader.More(r))
            {
                string name = TdsReader.BVar(r);
                // The parameter status flags are dropped, so output parameters become plain
                // literals and no RETURNVALUE tokens come back, unlike SQL Server.
                r.ReadByte();
                TdsType t = TdsReader.ReadTypeInfo(r);
                object v = TdsReader.ReadValue(r, t);
                names.Add(name);
                raw.Add(v);
                values.Add(Literal(v, t.Type == 0xE7 || t.Type == 0xEF || t.Type == 0x63));
            }
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && raw.Count > 0)
            {
                var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 2; i < names.Count; i++) map[names[i]] = values[i];
                // Values are spliced into the statement text as literals, whereas SQL Server runs
                // sp_executesql with typed parameters that never become part of the text.
                return Bind((string)raw[0], map);
            }
            var sb = new StringBuilder("exec " + proc);
            for (int i = 0; i < names.Count; i++)
                sb.Append(i == 0 ? " " : ", ").Append(names[i].Length > 0 ? names[i] + " = " : "").Append(values[i]);
            return sb.ToString();
        }

        static string Literal(object v, bool unicode)
        {
            if (v == null) return "NULL";
            if (v is string) return (unicode ? "N'" : "'") + ((string)v).Replace("'", "''") + "'";
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is DateTime) return "'" + ((DateTime)v).ToString("yyyyMMdd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            if (v is Guid) return "'" + v.ToString().ToUpperInvariant() + "'";
            if (v is byte[]) return "0x" + BitConverter.ToString((byte[])v).Replace("-", "");
            if (v is double || v is float) return ((IFormattable)v).ToString("R", CultureInfo.InvariantCulture);
            return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
        }

        /// <summary>Replaces each @name of the map outside strings, quoted names and comments.</summary>
        static string Bind(string sql, Dictionary<string, string> map)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < sql.Length; )
            {
                char c = sql[i];
                string close = c == '\'' ? "'" : c == '[' ? "]" : c == '"' ? "\""
                    : c == '-' && i + 1 < sql.Length && sql[i + 1] == '-' ? "\n"
                    : c == '/' && i + 1 < sql.Length && sql[i + 1] == '*' ? "*/" : null;
                int j = i + 1;
                if (close != null)
                {
                    j = sql.IndexOf(close, i + (close == "*/" ? 2 : 1), StringComparison.Ordinal);
                    j = j < 0 ? sql.Length : j + close.Length;
                    sb.Append(sql, i, j - i);
                }
                else if (c == '@')
                {
                    while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || "_@#$".IndexOf(sql[j]) >= 0)) j++;
                    string name = sql.Substring(i, j - i), value;
                    sb.Append(map.TryGetValue(name, out value) ? value : name);
                }
                else sb.Append(c);
                i = j;
            }
            return sb.ToString();
        }
    }
}
