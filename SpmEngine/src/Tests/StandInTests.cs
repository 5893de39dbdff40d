/*
 * Reads the list of databases and the catalog from the server that StandIn starts with the shipped
 * seed. xUnit builds a new instance for each test, so each test starts its own server in the field
 * initializer and stops it in Dispose. The test first lists databases through ConnectInfo, then
 * checks a failed login, then creates a scheme and reads the whole catalog through Database. The
 * scheme must exist before RetrieveInfo runs.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace SpmEngine.Tests
{
	/// <summary>The engine's catalog reads against the SQL Server stand-in holding the shipped seed.</summary>
	public class StandInTests : IDisposable
	{
		readonly StandIn server = new StandIn();

		public void Dispose() { server.Dispose(); }

		ConnectInfo Info(string database, string password) { return server.Info(database, password); }

		[Fact]
		public void DatabasesAndCatalogReadBackAndAWrongPasswordIs18456()
		{
			ServerInfo si = Info("SpmDemo", "Spm#Demo1").RetrieveDatabases();
			Assert.Equal(string.Empty, si.ErrorMessage);
			Assert.True(si.Version >= 9);
			// ToDictionary throws if two databases share a name.
			var dbs = si.Databases.Cast<DatabaseInfo>().ToDictionary(d => d.Name);
			Assert.True(dbs["SpmArchive"].Readonly);
			Assert.False(dbs["SpmDemo"].Readonly);

			// Open returns null on success; on failure its Exception carries the server's error
			// number, and 18456 is SQL Server's login failure.
			using (var bad = new Database(Info("SpmDemo", "wrong")))
				Assert.Equal(18456, bad.Open().Exception.Number);

			// ALL TO maps every partition of pfOrders to PRIMARY; its three bounds give four
			// partitions, hence the four filegroup entries checked below.
			server.Exec("CREATE PARTITION SCHEME psAll AS PARTITION pfOrders ALL TO ([PRIMARY])");
			using (var db = new Database(Info("SpmDemo", "Spm#Demo1")))
			{
				Assert.Null(db.Open());
				Assert.True(db.RetrieveInfo());
				Assert.Equal("spm", db.SystemUser);

				PartitionFunction f = db.Functions["pfOrders"];
				Assert.Equal(BoundarySide.Right, f.BoundarySide);
				Assert.Equal(SqlDataType.Int, f.Parameter.SqlType);
				Assert.Equal(new object[] { 100, 200, 300 }, Enumerable.Range(0, f.Bounds.Count).Select(i => f.Bounds[i]));
				PartitionScheme s = db.Schemes["psOrders"];
				Assert.Same(f, s.Function);
				Assert.Equal("FG1 FG2 FG3 FG4", string.Join(" ", s.Filegroups.Cast<string>()));
				Assert.Equal(4, db.Schemes["psAll"].Filegroups.Count);
				Assert.NotNull(db.Filegroups["PRIMARY"]);
				Assert.NotNull(db.Filegroups["FG4"]);

				// Tables are looked up by schema and name joined with a dot.
				DbTable orders = db.Tables["dbo.Orders"];
				Assert.Same(s, orders.Space);
				Assert.Equal("OrderId", orders.PartitioningColumn.Name);
				DbTable customers = db.Tables["dbo.Customers"];
				Assert.False(customers.Partitioned);
				Assert.Equal("CustomerId Name City", string.Join(" ", Enumerable.Range(0, customers.Columns.Count).Select(i => customers.Columns[i].Name)));
				// Identity holds the increment, so a value of 1 marks an identity column.
				Assert.Equal(1m, customers.Columns["CustomerId"].Identity);
				Assert.Equal("nvarchar(50)", customers.Columns["Name"].ParameterToString(false));
				Assert.True(customers.Columns["City"].Nullable);
				Assert.True(db.Tables["dbo.Sales"].Columns["Total"].Persisted);
				Assert.Equal(IndexType.PrimaryKey, customers.PrimaryKeyConstraint.Type);
				Assert.True(customers.PrimaryKeyConstraint.Clustered);
				Assert.Equal("CustomerId", customers.PrimaryKeyConstraint.ColumnsToString(false, false));
				Assert.Contains(customers.Indexes.Cast<DbIndex>(), i => i.Name == "UX_Customers_Name" && i.Unique && !i.Clustered);
				DbForeignKey fk = db.ForeignKeys.Cast<DbForeignKey>().Single();
				Assert.Equal("FK_Invoices_Customers", fk.Name);
				Assert.Same(db.Tables["dbo.Invoices"], fk.Table);
				Assert.Same(customers, fk.RefTable);
				Assert.Equal("CustomerId", fk.ColumnsToString(true, false));

				// GetPartitionsInfo returns null on success and fills Partitions in order; the
				// four counts match the four partitions of pfOrders.
				Assert.Null(orders.GetPartitionsInfo(db));
				Assert.Equal(new long[] { 2, 3, 1, 2 }, Enumerable.Range(0, orders.Partitions.Count).Select(i => orders.Partitions[i].RowsCount));
			}
		}
	}
}
