/*
 * Scripts whole dialog sequences as a queue of steps, each a predicate on a form and an action on
 * it. A 50 ms WinForms timer checks the topmost visible form. When the head step accepts that
 * form, the timer dequeues the step and posts its action with BeginInvoke. The constructor
 * connects without any dialog by opening a Database on the server's info and refreshing. Tests
 * queue steps with Then and ThenMessage before the menu click that opens the modal form, and steps
 * queued inside an action wait for the dialogs that action opens. Assert.Empty(steps) at the end
 * checks that every scripted dialog appeared.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SpmEngine;
using SpmEngine.Tests;
using Xunit;

namespace SpmGuiExe.Tests
{
	/// <summary>
	/// New partition function, new partition scheme and Partition Table, each run from the main
	/// form's menu and answered dialog by dialog, against the SQL Server stand-in (in-process, seed).
	/// </summary>
	public class FunctionSchemePartitionTests : IDisposable
	{
		readonly StandIn server = new StandIn();
		readonly MainForm form;
		readonly SpmEnvironment env;
		/// <summary>
		/// Steps run first in, first out, matching the order in which the dialogs appear.
		/// </summary>
		readonly Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> steps = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();
		readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
		readonly List<string> messages = new List<string>();

		public FunctionSchemePartitionTests()
		{
			// The topmost visible form gets the next step once it is of the step's kind.
			timer.Tick += (s, e) =>
			{
				// The last visible entry of OpenForms is taken as the form on top.
				Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
				// A step that does not accept the current form stays at the head, so nothing runs
				// until its form is shown.
				if (top == null || steps.Count == 0 || !steps.Peek().Key(top)) return;
				Action<Form> act = steps.Dequeue().Value;
				// Run outside the tick, so that a dialog the step opens gets the next tick.
				top.BeginInvoke((MethodInvoker)(() => act(top)));
			};
			timer.Start();
			form = MainWindow.Open(out env);
			// Open is asserted to return null, which the test takes as a successful connection.
			env.Db = new Database(server.Info());
			Assert.Null(env.Db.Open());
			env.Refresh();
			// Sets the connected state directly, since no Connect dialog runs here.
			env.StateChanger.State = UiState.Connected;
		}

		public void Dispose()
		{
			// The timer goes first so no tick fires against a disposed form.
			timer.Dispose();
			form.Dispose();
			server.Dispose();
		}

		void Then<T>(Action<T> act) where T : Form
		{
			// Requiring DialogResult None keeps a form that has already been answered, and is
			// closing, from taking a step meant for the next form of the same type.
			steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T && f.DialogResult == DialogResult.None, f => act((T)f)));
		}

		/// <summary>The next message box: its text is kept and it is closed.</summary>
		void ThenMessage()
		{
			// Matched by type name and read through a private field, because the message box form
			// is not a type the tests can name.
			steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f.GetType().Name == "MessageBoxForm", f =>
			{
				messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
				f.Close();
			}));
		}

		static T Find<T>(Control c, string name) where T : Control
		{
			return (T)c.Controls.Find(name, true)[0];
		}

		static void Click(Control c, string button)
		{
			Find<Button>(c, button).PerformClick();
		}

		static void WaitFor(Func<bool> done)
		{
			// Messages are pumped so background work and UI updates can finish; after 60 seconds
			// the assertion fails the test.
			DateTime end = DateTime.Now.AddSeconds(60);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		static object[] Bounds(PartitionFunction f)
		{
			// Copies the bounds into an array so xUnit can compare them with an expected array.
			return Enumerable.Range(0, f.Bounds.Count).Select(i => f.Bounds[i]).ToArray();
		}

		[Fact]
		public void NewFunctionsFromATypedListAndARegularRangeAppearWithTheirBounds()
		{
			// The type page, then the list style. Bounds are entered out of order (500, 50, 5000)
			// and come back sorted as 50, 500, 5000. The empty name makes the final OK raise the
			// message that ThenMessage records, and the form stays open.
			Then<AddPartitionFunctionForm>(f =>
			{
				var types = Find<ComboBox>(f, "comboTypes");
				types.SelectedIndex = types.FindStringExact("int");
				Click(f, "buttonOK");
				Click(f, "buttonChangeRangeStyle");
				foreach (string bound in new[] { "500", "50", "5000" })
				{
					Find<TextBox>(f, "textInput").Text = bound;
					Click(f, "buttonAdd");
				}
				Find<RadioButton>(f, "radioLeft").Checked = true;
				Click(f, "buttonOK");
				Find<TextBox>(f, "textName").Text = "";
				Click(f, "buttonOK");
			});
			ThenMessage();
			// Matches the same wizard again, still open with DialogResult None, and finishes it
			// under a valid name.
			Then<AddPartitionFunctionForm>(f =>
			{
				Find<TextBox>(f, "textName").Text = "pfIntList";
				Click(f, "buttonOK");
			});
			form.menuActionsAddFunction.PerformClick();
			Assert.Equal(new[] { "Specify partition function name." }, messages);
			PartitionFunction list = env.Db.Functions["pfIntList"];
			Assert.Equal(BoundarySide.Left, list.BoundarySide);
			Assert.Equal(new object[] { 50, 500, 5000 }, Bounds(list));
			Assert.Same(list, form.boxObjects.SelectedObject);

			// The default type keeps the regular range control on this page without a style
			// switch. A count of 4 steps of size 3 from the start gives five bounds: the start and
			// start plus 3, 6, 9 and 12 months.
			Then<AddPartitionFunctionForm>(f =>
			{
				Click(f, "buttonOK");
				var range = Find<RegularRangeControl>(f, "controlRegularRange");
				range.Controls.OfType<DateTimePicker>().Single().Value = new DateTime(2024, 1, 1);
				Find<TextBox>(range, "textSize").Text = "3";
				Find<TextBox>(range, "textCount").Text = "4";
				Click(f, "buttonOK");
				Find<TextBox>(f, "textName").Text = "pfQuarters";
				Click(f, "buttonOK");
			});
			form.menuActionsAddFunction.PerformClick();
			PartitionFunction dates = env.Db.Functions["pfQuarters"];
			// No side was chosen, so the function is expected to default to RIGHT.
			Assert.Equal(BoundarySide.Right, dates.BoundarySide);
			Assert.Equal(new object[] { new DateTime(2024, 1, 1), new DateTime(2024, 4, 1), new DateTime(2024, 7, 1), new DateTime(2024, 10, 1), new DateTime(2025, 1, 1) }, Bounds(dates));

			// float: a bound typed with a dot where the culture's decimal mark is a comma, and a
			// regular range whose size is below one.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Then<AddPartitionFunctionForm>(f =>
			{
				var types = Find<ComboBox>(f, "comboTypes");
				types.SelectedIndex = types.FindStringExact("float");
				Click(f, "buttonOK");
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				// Typed with a dot while the culture's decimal mark is a comma; the stored 2.5
				// shows the input is not read with the comma culture.
				Find<TextBox>(f, "textInput").Text = "2.5";
				Click(f, "buttonAdd");
				Thread.CurrentThread.CurrentCulture = culture;
				Click(f, "buttonOK");
				Find<TextBox>(f, "textName").Text = "pfFloatList";
				Click(f, "buttonOK");
			});
			form.menuActionsAddFunction.PerformClick();
			Assert.Equal(new object[] { 2.5 }, Bounds(env.Db.Functions["pfFloatList"]));
			Then<AddPartitionFunctionForm>(f =>
			{
				var types = Find<ComboBox>(f, "comboTypes");
				types.SelectedIndex = types.FindStringExact("float");
				Click(f, "buttonOK");
				// Unlike the float list above, this one switches to the regular range style.
				Click(f, "buttonChangeRangeStyle");
				var range = Find<RegularRangeControl>(f, "controlRegularRange");
				Find<TextBox>(range, "textSize").Text = "0.5";
				Find<TextBox>(range, "textCount").Text = "2";
				Click(f, "buttonOK");
				Find<TextBox>(f, "textName").Text = "pfHalves";
				Click(f, "buttonOK");
			});
			form.menuActionsAddFunction.PerformClick();
			// Size 0.5 and count 2 from a start of 0 give count + 1 = 3 bounds: 0, 0.5 and 1.0.
			Assert.Equal(new object[] { 0.0, 0.5, 1.0 }, Bounds(env.Db.Functions["pfHalves"]));
			Assert.Empty(steps);
		}

		[Fact]
		public void NewSchemeAppearsWithTheFilegroupsChosenAndATakenNameIsRefused()
		{
			Then<AddPartitionSchemeForm>(f =>
			{
				// pfOrders has three bounds, so the grid has four rows.
				Find<ListView>(f, "listFunctions").Items.Cast<ListViewItem>().Single(i => i.Text == "pfOrders").Selected = true;
				Click(f, "buttonOK");
				var grid = Find<SchemeControl>(f, "schemeControl");
				// Row 0 keeps PRIMARY and rows 1 to 3 get FG1 to FG3, which gives the expected
				// PRIMARY FG1 FG2 FG3.
				for (int i = 1; i < grid.RowCount; i++)
					grid[i, 1].Text = "FG" + i;
				Click(f, "buttonOK");
				Find<TextBox>(f, "textName").Text = "psOrders";
				Click(f, "buttonOK");
			});
			ThenMessage();
			// After the refused name the same scheme form is still open and gets a free name.
			Then<AddPartitionSchemeForm>(f =>
			{
				Find<TextBox>(f, "textName").Text = "psNew";
				Click(f, "buttonOK");
			});
			form.menuActionsAddScheme.PerformClick();
			Assert.Equal(new[] { "The psOrders partition scheme already exists in the database." }, messages);
			PartitionScheme scheme = env.Db.Schemes["psNew"];
			Assert.Equal("pfOrders", scheme.Function.Name);
			Assert.Equal(new[] { "PRIMARY", "FG1", "FG2", "FG3" }, scheme.Filegroups.Cast<string>());
			Assert.Same(scheme, form.boxObjects.SelectedObject);
			Assert.Empty(steps);
		}

		/// <summary>Partition Table from the table step to the names step: a new scheme gets count
		/// ranges from the MIN found, an existing scheme is picked by name; indexes edits the
		/// Indexes step.</summary>
		void Wizard(PartitionForm f, string table, string key, string existing, int count, Action<ListView> indexes = null)
		{
			// Runs inside a step action on the UI thread. Each PerformClick that opens a modal box
			// returns only after the timer has answered that box.
			Find<ListView>(f, "listTables").Items.Cast<ListViewItem>().Single(i => i.Text == table).Selected = true;
			Click(f, "buttonOK");
			Find<ListView>(f, "listColumns").Items.Cast<ListViewItem>().Single(i => i.Text == key).Selected = true;
			Click(f, "buttonOK");
			// The Indexes page is visible only for some tables; when it is, its OK shows a
			// confirmation that the queued step answers with Yes.
			if (Find<ListView>(f, "listIndexes").Visible)
			{
				if (indexes != null)
					indexes(Find<ListView>(f, "listIndexes"));
				// Queued before the click so the box finds its step waiting.
				Then<CommonUI.CheckMsgBox>(m => m.Controls.OfType<Button>().Single(b => b.Text == "&Yes").PerformClick());
				Click(f, "buttonOK");
			}
			if (existing != null)
			{
				Find<RadioButton>(f, "radioExisting").Checked = true;
				Find<ListView>(f, "listSchemes").Items.Cast<ListViewItem>().Single(i => i.Text == existing).Selected = true;
				Click(f, "buttonOK");
				return;
			}
			Click(f, "buttonOK");
			// OK stays disabled while the key's MIN and MAX are fetched; pumping until it is
			// enabled again lets that search finish.
			WaitFor(() => Find<Button>(f, "buttonOK").Enabled);
			Find<TextBox>(f, "textCount").Text = count.ToString();
			Click(f, "buttonOK");
			Click(f, "buttonOK");
		}

		long[] Rows(string table)
		{
			DbTable t = env.Db.Tables[table];
			// GetPartitionsInfo is asserted to return null, taken as a successful reload, before
			// the counts are read.
			Assert.Null(t.GetPartitionsInfo(env.Db));
			return Enumerable.Range(0, t.Partitions.Count).Select(i => t.Partitions[i].RowsCount).ToArray();
		}

		[Fact]
		public void PartitioningKeepsPrimaryAndForeignKeysTakesAnExistingSchemeAndRefusesANullKey()
		{
			string title = null;
			Then<PartitionForm>(f =>
			{
				// MIN of CustomerId is 1, and count 3 gives count + 1 = 4 bounds (1 to 4). That
				// makes five partitions, and the one below 1 is empty.
				Wizard(f, "dbo.Customers", "CustomerId", null, 3);
				Click(f, "buttonOK");
				// The run works in the background; the OK button turns into Finish when it ends,
				// and the title then holds the outcome.
				WaitFor(() => Find<Button>(f, "buttonOK").Text == "Finish");
				title = f.Title;
				Click(f, "buttonOK");
			});
			form.menuActionsPartitionTable.PerformClick();
			Assert.Equal("The partitioning is successfully complete.", title);
			DbTable customers = env.Db.Tables["dbo.Customers"];
			Assert.Same(customers, form.boxObjects.SelectedObject);
			Assert.Equal(new object[] { 1, 2, 3, 4 }, Bounds(customers.PartitionScheme.Function));
			Assert.Equal(new long[] { 0, 1, 1, 1, 1 }, Rows("dbo.Customers"));
			Assert.Equal("PK_Customers", customers.PrimaryKeyConstraint.Name);
			Assert.True(customers.PrimaryKeyConstraint.Clustered);
			Assert.Contains(customers.Indexes.Cast<DbIndex>(), i => i.Name == "UX_Customers_Name");
			// The foreign key that references Customers must still point at the reloaded table.
			Assert.Contains(env.Db.ForeignKeys.Cast<DbForeignKey>(), k => k.Name == "FK_Invoices_Customers" && k.RefTable == customers);

			// On the Indexes step an index with an included column goes to FG2, and another is
			// left out.
			server.Exec("CREATE INDEX [IX_Invoices_Customer] ON [dbo].[Invoices] ([CustomerId]) INCLUDE ([Total])");
			server.Exec("CREATE INDEX [IX_Invoices_Total] ON [dbo].[Invoices] ([Total])");
			env.Refresh();
			string storage = null;
			Then<PartitionForm>(f =>
			{
				Wizard(f, "dbo.Invoices", "InvoiceId", "psOrders", 0, list =>
				{
					ListViewItem row = list.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "IX_Invoices_Customer");
					row.Selected = true;
					// Picking FG2 for the selected row should show in that row's storage column,
					// read just below.
					Find<ComboBox>(f, "comboSpace").SelectedItem = "FG2";
					storage = row.SubItems[3].Text;
					list.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "IX_Invoices_Total").Checked = false;
				});
				Click(f, "buttonOK");
				WaitFor(() => Find<Button>(f, "buttonOK").Text == "Finish");
				title = f.Title;
				Click(f, "buttonOK");
			});
			form.menuActionsPartitionTable.PerformClick();
			Assert.Equal("The partitioning is successfully complete.", title);
			Assert.Equal("psOrders", env.Db.Tables["dbo.Invoices"].PartitionScheme.Name);
			// Every invoice key falls below 100, so all 4 rows land in psOrders' first partition.
			Assert.Equal(new long[] { 4, 0, 0, 0 }, Rows("dbo.Invoices"));
			Assert.Contains(env.Db.ForeignKeys.Cast<DbForeignKey>(), k => k.Name == "FK_Invoices_Customers" && k.Table == env.Db.Tables["dbo.Invoices"]);
			// 547 is the SQL Server constraint-conflict error: customer 99 does not exist, so the
			// foreign key is still enforced.
			Assert.Equal(547, Assert.Throws<SqlException>(() => server.Exec("INSERT INTO [dbo].[Invoices] VALUES (5, 99, 1.00)")).Number);
			Assert.Equal("FG2", storage);
			DbIndex[] indexes = env.Db.Tables["dbo.Invoices"].Indexes.Cast<DbIndex>().ToArray();
			Assert.Contains(indexes.Single(i => i.Name == "IX_Invoices_Customer").Columns.Cast<DbIndex.IndexColumn>(), c => c.Name == "Total" && c.Included);
			Assert.DoesNotContain(indexes, i => i.Name == "IX_Invoices_Total");

			Then<PartitionForm>(f =>
			{
				// Events' key column allows NULL. The refusal message is queued inside this step
				// before the OK that raises it.
				Wizard(f, "dbo.Events", "Happened", null, 3);
				ThenMessage();
				Click(f, "buttonOK");
				// Captured before Cancel; it shows the wizard never got past its start.
				title = Find<Button>(f, "buttonOK").Text;
				Click(f, "buttonCancel");
			});
			form.menuActionsPartitionTable.PerformClick();
			Assert.Equal("&Start", title);
			Assert.Equal(new[] { "The partitioning cannot be performed because the column used as the partitioning key allows NULL-values." }, messages);
			Assert.False(env.Db.Tables["dbo.Events"].Partitioned);

			// A scheme made elsewhere under the name given: the run fails, and the database has
			// its FULL recovery model back.
			server.Exec("CREATE PARTITION SCHEME [psTaken] AS PARTITION [pfOrders] ALL TO ([PRIMARY])");
			string error = null;
			Then<PartitionForm>(f =>
			{
				Wizard(f, "dbo.Sales", "SaleId", null, 3);
				Find<TextBox>(f, "textSchemeName").Text = "psTaken";
				// The run fails on the taken name; the SQL error form is closed after its text is
				// kept.
				Then<SqlErrorForm>(e => { error = Find<Label>(e, "labelError").Text; e.Close(); });
				Click(f, "buttonOK");
				WaitFor(() => Find<Button>(f, "buttonOK").Text == "Finish");
				title = f.Title;
				Click(f, "buttonOK");
			});
			form.menuActionsPartitionTable.PerformClick();
			Assert.Equal("The partitioning failed.", title);
			Assert.Contains("psTaken", error);
			Assert.False(env.Db.Tables["dbo.Sales"].Partitioned);
			// The reader is disposed by using; column 0 holds the recovery model name.
			using (var r = (System.Data.IDataReader)env.Db.ExecuteScriptReader("SELECT databasepropertyex('SpmDemo', 'recovery')"))
			{
				Assert.True(r.Read());
				Assert.Equal("FULL", r[0]);
			}

			// A failed search for the key's extremes offers the Get Extreme Values button again.
			server.Exec("CREATE TABLE [dbo].[Gone]([Id] int NOT NULL)");
			env.Refresh();
			string limits = null;
			Then<PartitionForm>(f =>
			{
				// Gone is in the loaded metadata, then dropped after the column step, so the
				// search for the key's extremes fails with a SQL error.
				Find<ListView>(f, "listTables").Items.Cast<ListViewItem>().Single(i => i.Text == "dbo.Gone").Selected = true;
				Click(f, "buttonOK");
				// Gone has only the Id column.
				Find<ListView>(f, "listColumns").Items[0].Selected = true;
				Click(f, "buttonOK");
				server.Exec("DROP TABLE [dbo].[Gone]");
				Then<SqlErrorForm>(e => e.Close());
				Click(f, "buttonOK");
				WaitFor(() => Find<Button>(f, "buttonOK").Enabled);
				var button = Find<Button>(f, "buttonControl");
				// Null if the button stays hidden, so the assertion below also checks that it is
				// visible.
				limits = button.Visible ? button.Text : null;
				Click(f, "buttonCancel");
			});
			form.menuActionsPartitionTable.PerformClick();
			Assert.Equal("Get &Extreme Values", limits);
			Assert.Empty(steps);
		}

		[Fact]
		public void PartitioningATableOfTheTrialSizeLimitIsRefused()
		{
			// 2560 used pages (20 MB) is the trial limit: 2600 rows of a char(8000) column pass it.
			server.Exec("CREATE TABLE [dbo].[Big]([Id] int NOT NULL PRIMARY KEY, [Pad] char(8000) NULL)");
			// Batches of 1000, 1000 and 600 rows, 2600 in all, each within SQL Server's 1000-row
			// limit for one VALUES list.
			for (int k = 0; k < 3; k++)
				server.Exec("INSERT INTO [dbo].[Big] ([Id]) VALUES " + string.Join(", ", Enumerable.Range(k * 1000, k < 2 ? 1000 : 600).Select(i => "(" + i + ")")));
			env.Refresh();
			// Counts taken before the run show that the refused run leaves no function, scheme or
			// table behind.
			int functions = env.Db.Functions.Count, schemes = env.Db.Schemes.Count, tables = env.Db.Tables.Count;
			string title = null, message = null;
			Then<PartitionForm>(f =>
			{
				Wizard(f, "dbo.Big", "Id", null, 3);
				Click(f, "buttonOK");
				WaitFor(() => Find<Button>(f, "buttonOK").Text == "Finish");
				title = f.Title;
				var label = Find<Label>(f, "labelCurrentAction");
				// The message is read only while the label is shown.
				message = label.Visible ? label.Text : null;
				Click(f, "buttonOK");
			});
			form.menuActionsPartitionTable.PerformClick();
			Assert.Equal("The partitioning was not performed", title);
			Assert.Equal("In the trial version you cannot partition tables that are more than 20 Mb in size.", message);
			Assert.Equal(new[] { functions, schemes, tables }, new[] { env.Db.Functions.Count, env.Db.Schemes.Count, env.Db.Tables.Count });
			Assert.False(env.Db.Tables["dbo.Big"].Partitioned);
			Assert.Empty(steps);
		}
	}
}
