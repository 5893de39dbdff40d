/*
 * Drives the main form through its File and Actions menus against an in-process SQL Server, one
 * fresh server and main window per test. Modal dialogs are answered through OnDialog, which polls
 * the open forms on a timer. Each handler must therefore be registered before the click that opens
 * its dialog, since ShowDialog blocks until the dialog closes. The saved servers list is loaded
 * before the form opens and written back on Dispose, which undoes the entry a successful connect
 * stores.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using ErrorReporting;
using SpmEngine;
using SpmEngine.Tests;
using static SpmGuiExe.Tests.MainWindow;
using TeldeRix;
using Xunit;

namespace SpmGuiExe.Tests
{
	/// <summary>
	/// Connect, browse, refresh and disconnect through the main form's menus against the SQL Server
	/// stand-in (stubs/SqlServerStandIn, started in-process on a free port with its seed).
	/// </summary>
	public class ConnectTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance of this class for every test, so each test gets its own
		/// server with its seed data.
		/// </summary>
		readonly StandIn server = new StandIn();
		readonly string host;
		readonly MainForm form;
		readonly SpmEnvironment env;
		readonly ServersList savedServers = new ServersList();

		public ConnectTests()
		{
			host = server.Host;
			// Loaded before the form opens, so this copy holds the list as it stood before the
			// test touched it.
			savedServers.Load();
			form = MainWindow.Open(out env);
		}

		public void Dispose()
		{
			form.Dispose();
			server.Dispose();
			// Runs after the form and server are gone, so the list loaded at construction is what
			// is left on disk.
			savedServers.Save();
		}

		static T Find<T>(Control c, string name) where T : Control
		{
			// Searches the whole child tree and takes the first match; a missing name throws on
			// the index, which fails the test.
			return (T)c.Controls.Find(name, true)[0];
		}

		/// <summary>File > Connect: fills the dialog as a user would (the database list comes from
		/// the server), then connects with the given password. Returns the database list.</summary>
		string[] Connect(string password)
		{
			string[] dbs = null;
			// Queued before the menu click below; the timer ticks inside the dialog's modal loop,
			// and the handler fills the dialog there.
			OnDialog<ConnectForm>(cf =>
			{
				var src = Find<OneSource>(cf, "oneSource");
				src.comboServer.Text = host;
				src.radioSql.Checked = true;
				src.textLogin.Text = "spm";
				// Refresh is done with the correct password so the database list always loads; the
				// password under test is set only afterwards.
				src.textPwd.Text = "Spm#Demo1";
				Find<Button>(src, "buttonRefresh").PerformClick();
				var combo = Find<ComboBox>(src, "comboDbs");
				dbs = combo.Items.Cast<object>().Select(o => o.ToString()).ToArray();
				// IndexOf gives -1 when SpmDemo is missing, which leaves no database picked.
				combo.SelectedIndex = Array.IndexOf(dbs, "SpmDemo");
				src.textPwd.Text = password;
				Find<Button>(cf, "buttonOK").PerformClick();
			});
			// Returns only after the dialog has closed, so dbs has been filled by then.
			form.menuFileConnect.PerformClick();
			return dbs;
		}

		/// <summary>Selects an object in the tree as a click does (the box has the focus).</summary>
		void Select(TopDbObject obj)
		{
			// Functions live in the functions box and every other object in the tables box. That
			// box is focused and pending messages are processed before SelectedObject is set, so
			// selection handlers see the same focus a mouse click gives.
			EntitiesContainer box = obj is PartitionFunction ? form.boxObjects.boxFunctions : form.boxObjects.boxTables;
			box.Select();
			box.Focus();
			Application.DoEvents();
			form.boxObjects.SelectedObject = obj;
		}

		static string[] Rows(yoGrid grid, int col)
		{
			// Text of one column for every row, in grid order.
			return Enumerable.Range(0, grid.RowCount).Select(r => grid[r, col].Text).ToArray();
		}

		[Fact]
		public void ConnectListsDatabasesShowsTreeAndSavesServer()
		{
			string[] dbs = Connect("Spm#Demo1");
			Assert.Contains("SpmArchive (read only)", dbs);
			Assert.Contains("SpmDemo", dbs);
			Assert.True(form.menuFileDisconnect.Enabled);
			Assert.Equal(host, form.sbServer.Text);
			// The user label is expected to start with the login and an opening parenthesis.
			Assert.StartsWith("spm (", form.sbUser.Text);
			Assert.Equal("SpmDemo", form.sbDatabase.Text);
			DbTable orders = env.Db.Tables.Values.Cast<DbTable>().Single(t => t.Name == "Orders");
			Assert.Equal("psOrders", orders.PartitionScheme.Name);

			// A connect form opened after a successful connect should come up with the server,
			// login and SQL authentication just used.
			using (var next = new ConnectForm())
			{
				var src = Find<OneSource>(next, "oneSource");
				Assert.Equal(host, src.comboServer.Text);
				Assert.Equal("spm", src.textLogin.Text);
				Assert.True(src.radioSql.Checked);

				// Refresh keeps the database picked.
				string picked = null;
				// src belongs to next, so the handler works on the dialog that ShowDialog opens
				// below.
				OnDialog<ConnectForm>(cf =>
				{
					src.textPwd.Text = "Spm#Demo1";
					Find<Button>(src, "buttonRefresh").PerformClick();
					var combo = Find<ComboBox>(src, "comboDbs");
					combo.SelectedIndex = Array.IndexOf(dbs, "SpmDemo");
					// The second Refresh reloads the list; picked shows whether the selection
					// survived it.
					Find<Button>(src, "buttonRefresh").PerformClick();
					picked = combo.SelectedItem?.ToString();
					// Closing the dialog ends ShowDialog so the assertion can run.
					cf.Close();
				});
				next.ShowDialog();
				Assert.Equal("SpmDemo", picked);
			}
		}

		[Fact]
		public void WrongPasswordShowsLoginErrorAndStaysDisconnected()
		{
			string shown = null, details = null;
			// The error form's handler registers its own handler for the details form before
			// pressing Details, because that press opens a second modal dialog.
			OnDialog<SqlErrorForm>(ef =>
			{
				shown = Find<Label>(ef, "labelError").Text;
				OnDialog<ErrorDetailsForm>(df =>
				{
					details = Find<TextBox>(df, "textGeneral").Text;
					df.Close();
				});
				Find<Button>(ef, "buttonDetails").PerformClick();
				ef.Close();
			});
			// The login error dialog appears during the connect and is answered by the handler
			// above.
			Connect("wrong");
			Assert.Equal("Login failed for user 'spm'.", shown);
			// 18456 is the SQL Server error number for a failed login.
			Assert.Contains("Msg 18456", details);
			Assert.False(form.menuFileDisconnect.Enabled);
			Assert.False(form.boxObjects.Enabled);
		}

		[Fact]
		public void TableSchemeAndFunctionShowTheirBoundsRangesFilegroupsRowsColumnsIndexes()
		{
			// Created before connecting, so the loaded metadata already contains pfWide.
			server.Exec("CREATE PARTITION FUNCTION pfWide (int) AS RANGE RIGHT FOR VALUES (0, 3000000, 6000000)");
			Connect("Spm#Demo1");
			// The diagram places bounds millions apart in their order.
			Select(env.Db.Functions["pfWide"]);
			// Reads the private reflector field and its private BoundOffsets array. If either name
			// changes, GetField returns null and the test throws.
			object reflector = typeof(Diagrammatizer).GetField("reflector", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.Diagrammatizer);
			int[] at = (int[])reflector.GetType().GetField("BoundOffsets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reflector);
			Assert.True(at[0] < at[1] && at[1] < at[2], string.Join(" ", at));

			DbTable orders = env.Db.Tables.Values.Cast<DbTable>().Single(t => t.Name == "Orders");
			Select(orders);
			// Three bounds (100, 200, 300) give four ranges, one per partition row.
			Assert.Equal(new[] { "x < 100", "100 <= x < 200", "200 <= x < 300", "300 <= x" }, Rows(form.listPartitions, 1));
			Assert.Equal(new[] { "FG1", "FG2", "FG3", "FG4" }, Rows(form.listPartitions, 2));
			Assert.Equal(new[] { "100", "200", "300" }, Rows(form.listBounds, 1));
			Assert.Equal(new[] { "OrderId", "CustomerId", "Amount" }, Rows(form.listTableColumns, 1));
			Assert.Equal(new[] { "PK_Orders", "IX_Orders_Customer" }, Rows(form.listTableIndexes, 0));
			// Seed row counts per partition: values below 100 hold 2 rows, 100 to 200 hold 3, and
			// so on.
			Assert.Equal(new long[] { 2, 3, 1, 2 }, Enumerable.Range(0, orders.Partitions.Count).Select(i => orders.Partitions[i].RowsCount));

			// A partition picked in the grid fills the selected-object panel.
			form.listPartitions.CurrentRow = 1;
			Assert.Equal("100", Find<TextBox>(form.boxSelectedObj, "textLower").Text);
			Assert.Equal("200", Find<TextBox>(form.boxSelectedObj, "textUpper").Text);
			Assert.Equal("3", Find<TextBox>(form.boxSelectedObj, "textRecords").Text);

			Select(orders.PartitionScheme);
			Assert.Equal(new[] { "FG1", "FG2", "FG3", "FG4" }, Rows(form.listPartitions, 2));
			Select(orders.PartitionScheme.Function);
			Assert.Equal(new[] { "x < 100", "100 <= x < 200", "200 <= x < 300", "300 <= x" }, Rows(form.listFuncRanges, 1));

			// History: back to the scheme and the table, forward to the scheme.
			env.ViewPrevious();
			Assert.Same(orders.PartitionScheme, form.boxObjects.SelectedObject);
			Assert.True(form.tabsScheme.Visible);
			env.ViewPrevious();
			Assert.Same(orders, form.boxObjects.SelectedObject);
			Assert.True(form.tabsTable.Visible);
			env.ViewNext();
			Assert.Same(orders.PartitionScheme, form.boxObjects.SelectedObject);
			Assert.True(form.tabsScheme.Visible);
		}

		[Fact]
		public void RefreshKeepsSelectionAndDisconnectEnds()
		{
			Connect("Spm#Demo1");
			DbTable orders = env.Db.Tables.Values.Cast<DbTable>().Single(t => t.Name == "Orders");
			Select(orders);
			form.listPartitions.Select();
			form.listPartitions.Focus();
			// Row 0 is the x < 100 partition, which held 2 rows.
			form.listPartitions.CurrentRow = 0;
			int keys = env.Db.ForeignKeys.Count;
			// Key 50 falls below 100, so the first partition's count goes from 2 to 3.
			server.Exec("INSERT INTO [dbo].[Orders] VALUES (50, 1, 1.00)");
			form.menuActionsRefresh.PerformClick();
			TopDbObject now = form.boxObjects.SelectedObject;
			// Refresh reloads the objects, so the selected object is a new instance matched by its
			// full name.
			Assert.NotSame(orders, now);
			Assert.Equal(orders.FullName, now.FullName);
			Assert.Equal(0, form.listPartitions.CurrentRow);
			Assert.Equal("3", Find<TextBox>(form.boxSelectedObj, "textRecords").Text);
			// Refresh must not add foreign keys to the ones already loaded.
			Assert.Equal(keys, env.Db.ForeignKeys.Count);

			form.menuFileDisconnect.PerformClick();
			Assert.False(form.menuFileDisconnect.Enabled);
			Assert.False(form.boxObjects.Enabled);
		}
	}
}
