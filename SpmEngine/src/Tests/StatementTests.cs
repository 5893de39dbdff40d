/*
 * Runs RangeSplitter and Switcher against a fresh server for each test, built from the seed, so
 * changes never carry over between tests. The constructor opens the database and reads its
 * catalog. Rows rereads both the catalog and the partition stats, so each check sees the server's
 * state after the operator has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpmEngine.Operators;
using Xunit;

namespace SpmEngine.Tests
{
	/// <summary>Engine operators run against the SQL Server stand-in holding the shipped seed.</summary>
	public class StatementTests : IDisposable
	{
		readonly StandIn server = new StandIn();
		readonly Database db;

		public StatementTests()
		{
			db = new Database(server.Info());
			Assert.Null(db.Open());
			Assert.True(db.RetrieveInfo());
		}

		public void Dispose() { db.Close(); server.Dispose(); }

		long[] Rows(string table)
		{
			Assert.True(db.RetrieveInfo());
			DbTable t = db.Tables[table];
			Assert.Null(t.GetPartitionsInfo(db));
			return Enumerable.Range(0, t.Partitions.Count).Select(i => t.Partitions[i].RowsCount).ToArray();
		}

		RangeSplitter Splitter()
		{
			PartitionFunction f = db.Functions["pfOrders"];
			// FG3 is passed as the filegroup for the partition that a split creates.
			return new RangeSplitter(db, f, new List<PartitionScheme> { db.Schemes["psOrders"] }, new[] { "FG3" });
		}

		[Fact]
		public void SplitAddsTheBoundAndMovesTheRows()
		{
			RangeSplitter rs = Splitter();
			// Splitting at 160 cuts the partition holding 100 to 200 in two: its three rows become
			// 1 and 2, and the new partition lands on FG3.
			rs.SplitRange(1, 160);
			Assert.False(rs.WasError);
			Assert.Equal(new long[] { 2, 1, 2, 1, 2 }, Rows("dbo.Orders"));
			Assert.Equal(new object[] { 100, 160, 200, 300 }, Enumerable.Range(0, 4).Select(i => db.Functions["pfOrders"].Bounds[i]));
			Assert.Equal("FG1 FG2 FG3 FG3 FG4", string.Join(" ", db.Schemes["psOrders"].Filegroups.Cast<string>()));
		}

		[Fact]
		public void SwitchOutMovesAPartitionToANewTable()
		{
			var sw = new Switcher(db, db.Tables["dbo.Orders"]);
			// The number is 1-based: partition 2 is the one at index 1 holding three rows, and the
			// new table is created on its filegroup, FG2.
			sw.SwitchOff(2, new ObjKey("dbo", "Orders_p2"));
			Assert.False(sw.WasError);
			Assert.Equal(new long[] { 2, 0, 1, 2 }, Rows("dbo.Orders"));
			DbTable t = db.Tables["dbo.Orders_p2"];
			Assert.False(t.Partitioned);
			Assert.Equal("FG2", t.Space.Name);
			Assert.Null(db.GetRowsCount());
			Assert.Equal(3, t.RowsCount);
		}

		[Fact]
		public void RefusedStatementComesBackAsSqlExceptionAndRollsBack()
		{
			RangeSplitter rs = Splitter();
			SqlErrorInfo error = null;
			rs.Failed += (s, e) => error = e.Info;
			// 200 is already a bound, so the server refuses the split; Failed reports it, and the
			// rows and filegroups stay as they were.
			rs.SplitRange(2, 200);
			Assert.True(rs.WasError);
			Assert.NotNull(error.Exception);
			Assert.Equal(new long[] { 2, 3, 1, 2 }, Rows("dbo.Orders"));
			Assert.Equal(4, db.Schemes["psOrders"].Filegroups.Count);
		}
	}
}
