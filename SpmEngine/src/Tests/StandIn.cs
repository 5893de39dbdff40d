using System;
using System.Data.SqlClient;
using System.IO;

namespace SpmEngine.Tests
{
	/// <summary>
	/// The SQL Server stand-in (stubs/SqlServerStandIn), started in-process on a free port with the
	/// shipped seed; the engine's and the program's tests connect to it.
	/// </summary>
	public sealed class StandIn : IDisposable
	{
		readonly SqlServerStandIn.TdsServer server;

		public StandIn()
		{
			string seed = Path.Combine(Path.GetDirectoryName(typeof(StandIn).Assembly.Location), "seed.sql");
			server = new SqlServerStandIn.TdsServer(new SqlServerStandIn.Engine.Server(seed), 0);
			server.Start();
		}

		/// <summary>The server name a user types: 127.0.0.1,PORT.</summary>
		public string Host { get { return "127.0.0.1," + server.Port; } }

		/// <summary>The seed's SQL login on the given database.</summary>
		public ConnectInfo Info(string database = "SpmDemo", string password = "Spm#Demo1")
		{
			var ci = new ConnectInfo();
			ci.Server = Host; ci.Login = "spm"; ci.Password = password; ci.Database = database;
			return ci;
		}

		/// <summary>Runs one statement on SpmDemo as the seed's SQL login.</summary>
		public void Exec(string sql)
		{
			using (var c = new SqlConnection("server=" + Host + ";database=SpmDemo;User ID=spm;Password=Spm#Demo1;pooling=false"))
			{
				c.Open();
				new SqlCommand(sql, c).ExecuteNonQuery();
			}
		}

		public void Dispose() { server.Stop(); }
	}
}
