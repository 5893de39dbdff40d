/*
 * Runs the range and switch commands through SpmEnvironment against an in-process SQL Server. Each
 * test connects by calling the private connect_body with the server info, so no Connect dialog
 * appears. A test selects an object, and optionally a partition or bound row, then registers
 * OnDialog handlers before ExecuteCommand or DeleteObject opens the modal form. The handlers reach
 * designer fields through Get and press OK, and OnMessageBox answers message boxes and counts them
 * in boxes so a test can assert how many appeared. Rows reloads partition info before reading row
 * counts.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SpmEngine;
using SpmEngine.Tests;
using static SpmGuiExe.Tests.MainWindow;
using Xunit;

namespace SpmGuiExe.Tests
{
	/// <summary>
	/// Split, remove boundary, change filegroup, switch out and in, staging table and delete, run
	/// through the main window's commands and forms against the SQL Server stand-in with its seed.
	/// </summary>
	public class RangeSwitchTests : IDisposable
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		readonly StandIn server = new StandIn();
		readonly MainForm form;
		readonly SpmEnvironment env;

		public RangeSwitchTests()
		{
			form = MainWindow.Open(out env);
			// Invoked through reflection because connect_body is not public.
			typeof(SpmEnvironment).GetMethod("connect_body", Any).Invoke(env, new object[] { server.Info() });
		}

		public void Dispose()
		{
			form.Dispose();
			server.Dispose();
		}

		/// <summary>
		/// Looks the field up on the runtime type, so it finds the designer fields of the derived
		/// form.
		/// </summary>
		static T Get<T>(object o, string field) { return (T)o.GetType().GetField(field, Any).GetValue(o); }
		static void Click(Form f) { Get<Button>(f, "buttonOK").PerformClick(); }

		/// <summary>Answers the next message box with the named button; counts the boxes answered.</summary>
		int boxes;
		/// <summary>
		/// Matches the box by type name and compares button texts with the &amp; accelerator
		/// removed.
		/// </summary>
		void OnMessageBox(string button)
		{
			OnDialog<Form>(f =>
			{
				boxes++;
				f.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
			}, f => f.GetType().Name == "MessageBoxForm");
		}

		DbTable Orders { get { return env.Db.Tables["dbo.Orders"]; } }

		/// <summary>
		/// A negative partition or bound leaves that grid's current row as it is.
		/// </summary>
		void Select(TopDbObject obj, int partition = -1, int bound = -1)
		{
			Control box = obj is PartitionFunction ? (Control)form.boxObjects.boxFunctions : form.boxObjects.boxTables;
			box.Select();
			box.Focus();
			Application.DoEvents();
			form.boxObjects.SelectedObject = obj;
			if (partition >= 0) form.listPartitions.CurrentRow = partition;
			if (bound >= 0) form.listBounds.CurrentRow = bound;
		}

		long[] Rows(string table)
		{
			DbTable t = env.Db.Tables[table];
			t.GetPartitionsInfo(env.Db);
			return Enumerable.Range(0, t.Partitions.Count).Select(i => t.Partitions[i].RowsCount).ToArray();
		}

		/// <summary>
		/// Bounds and Filegroups render the lists space-separated for one-line comparisons.
		/// </summary>
		string Bounds { get { var f = Orders.Function; return string.Join(" ", Enumerable.Range(0, f.Bounds.Count).Select(i => f.Bounds[i])); } }
		string Filegroups { get { return string.Join(" ", Orders.PartitionScheme.Filegroups.Cast<string>()); } }

		[Fact]
		public void SplitRefusesABoundOutsideTheRangeThenAddsItAndKeepsRowsInTheirPartitions()
		{
			// Partition 1 is 100 <= x < 200, holding 3 rows.
			Select(Orders, 1);
			OnDialog<SplitRangeForm>(f =>
			{
				Control bound = Get<Control>(f, "boxBound");
				// 250 lies outside that partition's range, so OK raises a message box, answered
				// and counted once, and the form stays open.
				bound.Text = "250";
				OnMessageBox("OK");
				Click(f);
				bound.Text = "160";
				Get<ComboBox>(f, "comboFgs").SelectedItem = "FG3";
				Click(f);
			});
			env.ExecuteCommand(CommandType.SplitRange);
			Assert.Equal(1, boxes);
			Assert.Equal("100 160 200 300", Bounds);
			Assert.Equal("FG1 FG2 FG3 FG3 FG4", Filegroups);
			// 160 splits the 3 rows into 1 below 160 and 2 from 160 up, and the new partition goes
			// on FG3.
			Assert.Equal(new long[] { 2, 1, 2, 1, 2 }, Rows("dbo.Orders"));
			Assert.Equal(5, form.listPartitions.RowCount);

			// A datetime function with a bound past 2078 opens the dialog and takes a later bound.
			server.Exec("CREATE PARTITION FUNCTION [pfDates] (datetime) AS RANGE RIGHT FOR VALUES ('21000101')");
			env.Refresh();
			Select(env.Db.Functions["pfDates"]);
			// Row 1 is the range above the only bound, where the later bound is split in.
			form.listFuncRanges.CurrentRow = 1;
			OnDialog<SplitRangeForm>(f => { Get<DateTimePicker>(f, "boxBound").Value = new DateTime(2150, 1, 1); Click(f); });
			env.ExecuteCommand(CommandType.SplitRange);
			Assert.Equal(new object[] { new DateTime(2100, 1, 1), new DateTime(2150, 1, 1) }, env.Db.Functions["pfDates"].Bounds.Cast<object>());
		}

		[Fact]
		public void RemovingABoundMergesItsTwoRanges()
		{
			// Bound row 0 is 100. Removing it merges the ranges below 100 (2 rows) and 100 to 200
			// (3 rows) into one of 5, and FG2 leaves the scheme.
			Select(Orders, -1, 0);
			OnDialog<DropBoundForm>(Click);
			env.ExecuteCommand(CommandType.DropBound);
			Assert.Equal("200 300", Bounds);
			Assert.Equal("FG1 FG3 FG4", Filegroups);
			Assert.Equal(new long[] { 5, 1, 2 }, Rows("dbo.Orders"));
		}

		[Fact]
		public void MiddleAndEdgePartitionsMoveToAnotherFilegroupWithAllRows()
		{
			// A check constraint, a foreign key and a trigger are added so the moves must keep
			// them; the 547 failures and the DROP TRIGGER below check that they are still there.
			server.Exec("ALTER TABLE [dbo].[Orders] ADD CONSTRAINT [CK_Orders_Amount] CHECK ([Amount] >= 0)");
			server.Exec("ALTER TABLE [dbo].[Orders] ADD CONSTRAINT [FK_Orders_Customers] FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customers]([CustomerId])");
			server.Exec("CREATE TRIGGER [dbo].[trOrders_Audit] ON [dbo].[Orders] AFTER INSERT AS SET NOCOUNT ON");
			// NULL partitioning values sit in the first partition, of a RIGHT and of a LEFT function.
			server.Exec("CREATE TABLE [dbo].[Notes]([NoteId] int NULL) ON [psOrders]([NoteId])");
			server.Exec("CREATE PARTITION FUNCTION [pfMarks] (int) AS RANGE LEFT FOR VALUES (100)");
			server.Exec("CREATE PARTITION SCHEME [psMarks] AS PARTITION [pfMarks] TO ([FG1], [FG2])");
			server.Exec("CREATE TABLE [dbo].[Marks]([MarkId] int NULL) ON [psMarks]([MarkId])");
			foreach (string table in new[] { "Notes", "Marks" })
				server.Exec("INSERT INTO [dbo].[" + table + "] VALUES (NULL), (5), (150)");
			env.Refresh();
			// Each move is a table, a partition row and a target filegroup: Orders partition 1 to
			// PRIMARY, Orders partition 0 to FG3, and Marks partition 0 to FG3.
			foreach (var move in new[] { Tuple.Create("dbo.Orders", 1, "PRIMARY"), Tuple.Create("dbo.Orders", 0, "FG3"), Tuple.Create("dbo.Marks", 0, "FG3") })
			{
				Select(env.Db.Tables[move.Item1], move.Item2);
				OnDialog<ChangeFgForm>(f =>
				{
					Get<ComboBox>(f, "comboFgs").SelectedItem = move.Item3;
					if (move.Item1 == "dbo.Orders") OnMessageBox("OK"); // psOrders holds Notes too
					Click(f);
				});
				env.ExecuteCommand(CommandType.ChangeFg);
				// Column 2 of the partitions grid shows the filegroup.
				Assert.Equal(move.Item3, form.listPartitions[move.Item2, 2].Text);
			}
			Assert.Equal("FG3 PRIMARY FG3 FG4", Filegroups);
			Assert.Equal(new long[] { 2, 3, 1, 2 }, Rows("dbo.Orders"));
			// In Notes, NULL and 5 sit in the first partition and 150 in the second; in Marks,
			// NULL and 5 sit at or below 100 and 150 above it.
			Assert.Equal(new long[] { 2, 1, 0, 0 }, Rows("dbo.Notes"));
			Assert.Equal(new long[] { 2, 1 }, Rows("dbo.Marks"));
			Assert.Equal("IX_Orders_Customer PK_Orders", string.Join(" ", Orders.Indexes.Cast<DbIndex>().Select(i => i.Name).OrderBy(n => n)));
			Assert.Equal(547, Assert.Throws<SqlException>(() => server.Exec("INSERT INTO [dbo].[Orders] VALUES (30, 99, 1.00)")).Number);
			Assert.Equal(547, Assert.Throws<SqlException>(() => server.Exec("INSERT INTO [dbo].[Orders] VALUES (40, 1, -5.00)")).Number);
			server.Exec("DROP TRIGGER [dbo].[trOrders_Audit]"); // refused with 3701 if it was not created again
		}

		[Fact]
		public void SwitchOutMovesRowsToANewTableAndSwitchInTakesThemBackAfterAStagingTable()
		{
			// Partition 1 holds 3 rows, which move to a new plain table.
			Select(Orders, 1);
			OnDialog<SwitchOffForm>(f =>
			{
				Get<RadioButton>(f, "radioSingleTable").Checked = true;
				Get<TextBox>(f, "textSingleTable").Text = "dbo.Orders_out";
				Click(f);
			});
			env.ExecuteCommand(CommandType.SwitchOff);
			Assert.Equal(new long[] { 2, 0, 1, 2 }, Rows("dbo.Orders"));
			Assert.Null(env.Db.GetRowsCount());
			Assert.Equal(3, env.Db.Tables["dbo.Orders_out"].RowsCount);

			// The switch-in form's link asks for a staging table first.
			Select(Orders, 1);
			// Calls the link's handler directly with null sender and arguments; it opens the
			// staging table form, which the next handler confirms.
			OnDialog<SwitchOnForm>(f => f.GetType().GetMethod("labelRecomendation_LinkClicked", Any).Invoke(f, new object[] { null, null }));
			OnDialog<StagingTableForm>(Click);
			env.ExecuteCommand(CommandType.SwitchIn);
			// The staging table is named for partition number 2, which is grid row 1, and is
			// placed on that partition's filegroup.
			DbTable staging = env.Db.Tables["dbo.Orders_partition2"];
			Assert.Equal("FG2", staging.Space.Name);

			Select(Orders, 1);
			OnDialog<SwitchOnForm>(f =>
			{
				foreach (ListViewItem item in Get<ListView>(f, "listTables").Items)
					item.Selected = item.Text == "dbo.Orders_out";
				Click(f);
			});
			env.ExecuteCommand(CommandType.SwitchIn);
			Assert.Equal(new long[] { 2, 3, 1, 2 }, Rows("dbo.Orders"));
			Assert.Null(env.Db.GetRowsCount());
			Assert.Equal(0, env.Db.Tables["dbo.Orders_out"].RowsCount);
		}

		[Fact]
		public void SwitchIntoPartitionedTablesAndDeletingDataLeaveThePartitionsAsAsked()
		{
			Select(Orders, 1);
			OnDialog<SwitchOffForm>(f =>
			{
				Get<RadioButton>(f, "radioSinglePartTable").Checked = true;
				Get<TextBox>(f, "textPartTable").Text = "dbo.Orders2";
				Click(f);
			});
			env.ExecuteCommand(CommandType.SwitchOff);
			Assert.Equal(new long[] { 2, 0, 1, 2 }, Rows("dbo.Orders"));
			// The 3 switched rows land in the middle partition of the new partitioned table.
			Assert.Equal(new long[] { 0, 3, 0 }, Rows("dbo.Orders2"));

			// Back into the other partitioned table, the partition its range covers.
			Select(env.Db.Tables["dbo.Orders2"], 1);
			// Two OK presses accept the defaults, which send the rows back to the partition of
			// Orders that covers their range.
			OnDialog<SwitchOffForm>(f => { Click(f); Click(f); });
			env.ExecuteCommand(CommandType.SwitchOff);
			Assert.Equal(new long[] { 2, 3, 1, 2 }, Rows("dbo.Orders"));
			Assert.Equal(new long[] { 0, 0, 0 }, Rows("dbo.Orders2"));

			// Row 3 is the 300 <= x partition with 2 rows, and deleting its data leaves it empty.
			Select(Orders, 3);
			OnDialog<SwitchOffForm>(f =>
			{
				Get<RadioButton>(f, "radioDelete").Checked = true;
				OnMessageBox("Yes");
				Click(f);
			});
			env.ExecuteCommand(CommandType.SwitchOff);
			Assert.Equal(new long[] { 2, 3, 1, 0 }, Rows("dbo.Orders"));
		}

		[Fact]
		public void DeleteDropsAnUnusedFunctionAndRefusesASchemeInUse()
		{
			// ExecuteScriptNonQuery is asserted to return null, taken as success, before the
			// metadata is refreshed.
			Assert.Null(env.Db.ExecuteScriptNonQuery("CREATE PARTITION FUNCTION [pfFree] (int) AS RANGE LEFT FOR VALUES (1)"));
			env.Refresh();
			Select(env.Db.Functions["pfFree"]);
			OnMessageBox("Yes");
			env.DeleteObject();
			Assert.Null(env.Db.Functions["pfFree"]);

			Select(Orders.PartitionScheme);
			// psOrders is still used by Orders, so deleting it brings an OK message instead of a
			// Yes confirmation; boxes then counts two.
			OnMessageBox("OK");
			env.DeleteObject();
			Assert.Equal(2, boxes);
			// The metadata is reloaded so the check sees what the server holds, and psOrders is
			// still there.
			Assert.True(env.Db.RetrieveInfo());
			Assert.NotNull(env.Db.Schemes["psOrders"]);
		}
	}
}
