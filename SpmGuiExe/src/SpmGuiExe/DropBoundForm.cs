/*
 * Confirms and performs the removal of one boundary value from a partition function. The
 * constructor resolves the function, and a scheme if there is one, from a function, scheme or
 * table object. It then builds a read-only description that names the affected schemes and tables,
 * with bold value spans, and draws a merge diagram. OK runs the merge script on a worker thread
 * and marshals the outcome back through Invoke to OnFail or OnSuccess. Cancel aborts and joins
 * that worker before closing, so the thread field is the state shared between the handlers and the
 * callbacks.
 */
namespace SpmGuiExe
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Globalization;
	using System.Threading;
	using SpmEngine;

	internal class DropBoundForm : TemplateForm
	{
		private readonly PartitionFunction Function;
		private readonly Database Db;
		private readonly int BoundID;
		private MergeReflector reflector;
		private readonly PartitionScheme Scheme;

		public DropBoundForm(Database db, TopDbObject dbObject, int boundID)
		{
			Db = db;
			if (dbObject == null) throw new NullReferenceException("dbObject");
			if (dbObject is PartitionFunction)
			{
				Scheme = null;
				Function = (PartitionFunction)dbObject;
			}
			else if (dbObject is PartitionScheme)
			{
				Scheme = (PartitionScheme)dbObject;
				Function = Scheme.Function;
			}
			else if (dbObject is DbTable)
			{
				// A table contributes its PartitionScheme, whose Function is dereferenced at once.
				Scheme = ((DbTable)dbObject).PartitionScheme;
				Function = Scheme.Function;
			}
			else
				throw new InvalidCastException(dbObject.GetType().ToString());
			BoundID = boundID;

			InitializeComponent();
			AcceptButton = this.buttonOK;
			CancelButton = this.buttonCancel;
			LinkHandlers();

			// console text
			int partitionID = (Function.BoundarySide == BoundarySide.Left)
				? BoundID : BoundID + 1;
			// The partition is BoundID when the boundary side is Left and BoundID + 1 otherwise.
			// For example, bound 2 gives partition 2 or 3. Its condition text becomes the last
			// bold value.
			string conds = Function.GetConditionForPartition(partitionID);

			string schemes = string.Empty;
			string tables = string.Empty;
			int schemeCount = 0;
			int tableCount = 0;

			// Collects the comma-separated names of every scheme built on this function.
			foreach (PartitionScheme scheme in Db.Schemes.Values)
				if (scheme.Function == Function)
				{
					schemeCount++;
					schemes += scheme.FullName + ", ";
				}
			// Drops the trailing ", ", so "A, B, " becomes "A, B". An empty list stays empty.
			if (schemes.Length > 0) schemes = schemes.Remove(schemes.Length - 2, 2);

			// Only tables whose storage space is a scheme over this same function count as
			// affected.
			foreach (DbTable table in Db.Tables.Values)
				if (table.Space is PartitionScheme && ((PartitionScheme)table.Space).Function == Function)
				{
					tableCount++;
					tables += table.FullName + ", ";
				}
			if (tables.Length > 0) tables = tables.Remove(tables.Length - 2, 2);

			// These fixed fragments interleave with the values in texts: txt[0], texts[0], txt[1],
			// texts[1] and so on. With six fragments and five values, the text ends on txt[5].
			string[] txt = new string[] {
											"You are going to remove the boundary ", // 0
											" of the ", // 1
											" partition function.\nThis change will affect the ", // 2 + scheme part
											null, // 3 'and' part
											". Any values that exist in the range ", // 4
											" will be merged into one of the remaining partitions." }; // 5

			// With no schemes nothing is appended, and the scheme name list is empty as well.
			switch (schemeCount)
			{
				case 0:
					break;
				case 1:
					txt[2] += " partition scheme ";
					break;
				default:
					txt[2] += " partition schemes ";
					break;
			}
			// " and " appears only when both schemes and tables are listed.
			if (tableCount > 0 && schemeCount > 0) txt[3] = " and ";
			else txt[3] = string.Empty;
			switch (tableCount)
			{
				case 1:
					txt[3] += " partitioned table ";
					break;
				case 0:
					break;
				default:
					txt[3] += " partitioned tables ";
					break;
			}

			// The order must match the gaps between the txt fragments: bound value, function name,
			// schemes, tables, condition.
			string[] texts = new string[] {
											  GenOptions.Inst.ValueToString(Function.Bounds[BoundID], Function.Parameter.SqlType, FormatType.Display), // 0
											  Function.FullName,
											  schemes,
											  tables,
											  conds};
			LinkArea[] links = new LinkArea[texts.Length];

			string text = string.Empty;
			// Each link records where its value starts in the growing text. For example, if the
			// text so far has length n and the value is "100", the link is (n, 3).
			for (int i = 0; i < Math.Max(texts.Length, txt.Length); i++)
			{
				if (i < txt.Length) text += txt[i];
				if (i < texts.Length)
				{
					links[i] = new LinkArea(text.Length, texts[i].Length);
					text += texts[i];
				}
			}
			labelDescription.Text = text;

			// formatting console text
			Font f = new Font(labelDescription.Font, FontStyle.Bold);
			// Each value span is set to bold; an empty list gives a zero-length span.
			foreach (LinkArea link in links)
			{
				labelDescription.SelectionStart = link.Start;
				labelDescription.SelectionLength = link.Length;
				labelDescription.SelectionFont = f;
			}
			DrawDiagram();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// The diagram is released with its bitmap, which the picture box does not dispose.
			if (disposing && reflector != null)
			{
				if (reflector.BackImage != null)
					reflector.BackImage.Dispose();
				reflector.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.labelDescription = new RichTextBox();
			this.picBox = new PictureBox();
			((ISupportInitialize)(this.picBox)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			this.buttonOK.FlatStyle = FlatStyle.System;
			this.buttonOK.Location = new Point(257, 253);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 44;
			this.buttonOK.Text = "Drop Bound";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			this.buttonCancel.FlatStyle = FlatStyle.System;
			this.buttonCancel.Location = new Point(342, 253);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 45;
			this.buttonCancel.Text = "Cancel";
			// 
			// labelDescription
			// 
			this.labelDescription.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
			this.labelDescription.BackColor = SystemColors.Control;
			this.labelDescription.BorderStyle = BorderStyle.None;
			this.labelDescription.DetectUrls = false;
			this.labelDescription.Location = new Point(20, 116);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.ReadOnly = true;
			this.labelDescription.Size = new Size(395, 110);
			this.labelDescription.TabIndex = 49;
			this.labelDescription.Text = "";
			// 
			// picBox
			// 
			this.picBox.Location = new Point(0, 35);
			this.picBox.Name = "picBox";
			this.picBox.Size = new Size(435, 62);
			this.picBox.TabIndex = 50;
			this.picBox.TabStop = false;
			// 
			// DropBoundForm
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new Size(434, 289);
			this.Controls.Add(this.picBox);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelDescription);
			this.Name = "DropBoundForm";
			this.Text = "Remove Boundary";
			this.Title = "Remove Boundary";
			((ISupportInitialize)(this.picBox)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Runs after InitializeComponent, because the buttons must already exist.
		/// </summary>
		private void LinkHandlers()
		{
			this.buttonOK.Click += new EventHandler(buttonOK_Click);
			this.buttonCancel.Click += new EventHandler(buttonCancel_Click);
			this.HelpRequested += new HelpEventHandler(Form_HelpRequested);
		}

		/// <summary>
		/// A scheme-based diagram is used when a scheme was resolved from a scheme or a table;
		/// otherwise the diagram is function-only. Its bitmap is released in Dispose.
		/// </summary>
		private void DrawDiagram()
		{
			if (Scheme != null)
				reflector = new MergeReflector(Db, Scheme, BoundID);
			else
				reflector = new MergeReflector(Db, Function, BoundID);
			reflector.SetSettings(picBox.Size, Font);
			picBox.Image = reflector.BackImage;
		}

		private void Form_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			CommonUI.HelpInvoker.Inst.ShowHelpTopic("ObjectActions/DropBoundary.htm");
		}

		/// <summary>
		/// Disabling OK keeps a second worker from starting. The invariant culture governs
		/// culture-sensitive formatting on the worker thread.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			this.buttonOK.Enabled = false;
			thread = new Thread(this.thread_func);
			thread.CurrentCulture = CultureInfo.InvariantCulture;
			thread.Start();
		}

		/// <summary>
		/// Join waits for the aborted worker to end before the form closes. thread is null when no
		/// run has started or a callback has already cleared it.
		/// </summary>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			if (thread != null)
			{
				thread.Abort();
				thread.Join();
			}
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Set by OK and cleared on the UI thread by OnFail or OnSuccess.
		/// </summary>
		private Thread thread;

		/// <summary>
		/// Builds the merge script for the bound value and executes it off the UI thread. Invoke is
		/// needed because the callbacks touch the form.
		/// </summary>
		private void thread_func()
		{
			// creating script
			string script = Function.MergeScript(Function.Bounds[BoundID]);
			// executing script
			SqlErrorInfo err = Db.ExecuteScriptNonQuery(script);

			if (err != null)
				this.Invoke(new VoidDelSqlError(this.OnFail), new object[] { err });
			else
				this.Invoke(new VoidDel(this.OnSuccess));
		}

		/// <summary>
		/// Shows the SQL error together with the function's creation script, and leaves the dialog
		/// open.
		/// </summary>
		private void OnFail(SqlErrorInfo errorInfo)
		{
			thread = null;
			SqlErrorForm.Show(this, errorInfo, Function.CreationScript);
		}

		private void OnSuccess()
		{
			thread = null;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.RichTextBox labelDescription;
		private System.Windows.Forms.PictureBox picBox;
		private System.ComponentModel.Container components = null;
	}
}
