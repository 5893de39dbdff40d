/*
 * A user control that edits one DbIndex's key columns, their sort orders and its storage, using a
 * grid and a storage combo box. Initialize stores the index, a source index to reset to, the
 * database, an aligning column and the current storage, then DisplayIndex loads the grid. Each
 * button, combo change or row move edits the grid and then calls UpdateIndex. UpdateIndex rebuilds
 * the index's columns from the grid, refreshes the button states and raises IndexChanged. While
 * bNowInit is set, UpdateIndex returns at once, so filling controls from code never writes
 * half-loaded state back into the index.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using TeldeRix;
using SpmEngine;

namespace SpmGuiExe
{
	/// <summary>
	/// Summary description for IndexControl.
	/// </summary>
	internal class IndexControl : System.Windows.Forms.UserControl
	{
		private const string S_ASC  = "Ascending";
		private const string S_DESC = "Descending";

		private DbIndex Index;
		private DbIndex SourceIndex;
		private Database Db;
		private DbColumn Parameter;
		private string DataSpace;

		private EventHandler indexChangedHandler;
		/// <summary>
		/// True while code, not the user, is changing the grid or combo; UpdateIndex checks it so
		/// SelectedIndexChanged raised by those changes doesn't rebuild the index or fire
		/// IndexChanged.
		/// </summary>
		private bool bNowInit = false;

		public event System.EventHandler IndexChanged
		{
			add    {indexChangedHandler += value;}
			remove {indexChangedHandler -= value;}
		}

		#region Windows Form stuff
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox groupIndex;
		private System.Windows.Forms.Button buttonResetIndex;
		private System.Windows.Forms.Button buttonAlignIndex;
		private System.Windows.Forms.ComboBox comboSpace;
		private System.Windows.Forms.Label labelIndexDataSpace;
		private System.Windows.Forms.Button buttonDown;
		private System.Windows.Forms.Button buttonUp;
		private TeldeRix.yoGrid grid;
		private System.Windows.Forms.Label labelIndexColumns;

		public IndexControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			LinkHandlers();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupIndex = new System.Windows.Forms.GroupBox();
			this.buttonResetIndex = new System.Windows.Forms.Button();
			this.buttonAlignIndex = new System.Windows.Forms.Button();
			this.comboSpace = new System.Windows.Forms.ComboBox();
			this.labelIndexDataSpace = new System.Windows.Forms.Label();
			this.buttonDown = new System.Windows.Forms.Button();
			this.buttonUp = new System.Windows.Forms.Button();
			this.grid = new TeldeRix.yoGrid();
			this.labelIndexColumns = new System.Windows.Forms.Label();
			this.groupIndex.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// groupIndex
			// 
			this.groupIndex.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.buttonResetIndex,
																					 this.buttonAlignIndex,
																					 this.comboSpace,
																					 this.labelIndexDataSpace,
																					 this.buttonDown,
																					 this.buttonUp,
																					 this.grid,
																					 this.labelIndexColumns});
			this.groupIndex.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupIndex.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupIndex.Location = new System.Drawing.Point(0, 0);
			this.groupIndex.Name = "groupIndex";
			this.groupIndex.Size = new System.Drawing.Size(485, 155);
			this.groupIndex.TabIndex = 0;
			this.groupIndex.TabStop = false;
			// 
			// buttonResetIndex
			// 
			this.buttonResetIndex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonResetIndex.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonResetIndex.Location = new System.Drawing.Point(395, 123);
			this.buttonResetIndex.Name = "buttonResetIndex";
			this.buttonResetIndex.Size = new System.Drawing.Size(80, 25);
			this.buttonResetIndex.TabIndex = 8;
			this.buttonResetIndex.Text = "&Reset Index";
			// 
			// buttonAlignIndex
			// 
			this.buttonAlignIndex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAlignIndex.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAlignIndex.Location = new System.Drawing.Point(310, 123);
			this.buttonAlignIndex.Name = "buttonAlignIndex";
			this.buttonAlignIndex.Size = new System.Drawing.Size(80, 25);
			this.buttonAlignIndex.TabIndex = 7;
			this.buttonAlignIndex.Text = "&Align Index";
			// 
			// comboSpace
			// 
			this.comboSpace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.comboSpace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboSpace.Location = new System.Drawing.Point(85, 110);
			this.comboSpace.Name = "comboSpace";
			this.comboSpace.Size = new System.Drawing.Size(155, 21);
			this.comboSpace.TabIndex = 6;
			// 
			// labelIndexDataSpace
			// 
			this.labelIndexDataSpace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labelIndexDataSpace.AutoSize = true;
			this.labelIndexDataSpace.Location = new System.Drawing.Point(35, 113);
			this.labelIndexDataSpace.Name = "labelIndexDataSpace";
			this.labelIndexDataSpace.Size = new System.Drawing.Size(47, 16);
			this.labelIndexDataSpace.TabIndex = 5;
			this.labelIndexDataSpace.Text = "&Storage:";
			// 
			// buttonDown
			// 
			this.buttonDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDown.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDown.Location = new System.Drawing.Point(430, 68);
			this.buttonDown.Name = "buttonDown";
			this.buttonDown.Size = new System.Drawing.Size(45, 20);
			this.buttonDown.TabIndex = 4;
			this.buttonDown.Text = "&Down";
			// 
			// buttonUp
			// 
			this.buttonUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonUp.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonUp.Location = new System.Drawing.Point(430, 45);
			this.buttonUp.Name = "buttonUp";
			this.buttonUp.Size = new System.Drawing.Size(45, 20);
			this.buttonUp.TabIndex = 3;
			this.buttonUp.Text = "&Up";
			// 
			// grid
			// 
			this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grid.CurrentCol = -1;
			this.grid.CurrentRow = -1;
			this.grid.Location = new System.Drawing.Point(85, 25);
			this.grid.Name = "grid";
			this.grid.Size = new System.Drawing.Size(340, 80);
			this.grid.TabIndex = 2;
			// 
			// labelIndexColumns
			// 
			this.labelIndexColumns.AutoSize = true;
			this.labelIndexColumns.Location = new System.Drawing.Point(5, 29);
			this.labelIndexColumns.Name = "labelIndexColumns";
			this.labelIndexColumns.Size = new System.Drawing.Size(80, 16);
			this.labelIndexColumns.TabIndex = 1;
			this.labelIndexColumns.Text = "Index &columns:";
			// 
			// IndexControl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupIndex});
			this.Name = "IndexControl";
			this.Size = new System.Drawing.Size(485, 155);
			this.groupIndex.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void LinkHandlers()
		{
			buttonResetIndex.Click += new EventHandler(buttonResetIndex_Click);
			buttonAlignIndex.Click += new EventHandler(buttonAlignIndex_Click);
			buttonUp.Click         += new EventHandler(buttonUp_Click);
			buttonDown.Click       += new EventHandler(buttonDown_Click);
			grid.CurCellChanged    += new EventHandler(grid_CurCellChanged);
			comboSpace.SelectedIndexChanged += new EventHandler(comboSpace_SelectedIndexChanged);
		}

		public void Initialize(DbIndex index, DbIndex sourceIndex, Database db, DbColumn parameter, string dataSpace)
		{
			Index       = index;
			SourceIndex = sourceIndex;
			Db          = db;
			Parameter   = parameter;
			DataSpace   = dataSpace;

			// The list is filled only on the first call, and later calls just move the selection.
			// Entry 0 is the table-scheme choice that the align handler selects, and the filegroup
			// names follow it.
			if (comboSpace.Items.Count == 0)
			{
				comboSpace.Items.Add ("<table scheme>");
				foreach (FileGroup group in Db.Filegroups)
					comboSpace.Items.Add (group.Name);
			}

			DisplayIndex();
		}

		private void DisplayIndex()
		{
			bNowInit = true;

			groupIndex.Text = Index.Definition + " " + Index.Name;
			// IndexOf gives -1 when DataSpace is not in the list, which leaves the combo with no
			// selection.
			comboSpace.SelectedIndex = comboSpace.Items.IndexOf(DataSpace);

			grid.BeginInit();
			// The two grid columns are created only once; later calls just clear the rows. Column
			// 1 is a drop-down limited to S_ASC and S_DESC, the same text UpdateIndex compares
			// against.
			if (grid.Columns.Count == 0)
			{
				grid.Columns.Add (new yoColumn("Column Name", 150));
				grid.Columns.Add (new yoColumn("Sort Order", 100, EditType.ComboBoxList, true));
				grid.Columns[1].ComboItems = new string[]{S_ASC, S_DESC};
			}
			grid.Clear();
			grid.EndInit();

			// Included columns get no grid row; UpdateIndex rebuilds the key columns from the grid
			// and keeps the included ones after them.
			foreach (DbIndex.IndexColumn col in Index.Columns)
			if (!col.Included)
				grid.AddRow(col.Name, col.Desc? S_DESC: S_ASC);

			SetUpDownEnables();
			SetAlignResetEnables();

			bNowInit = false;
		}

		private void buttonResetIndex_Click(object sender, EventArgs e)
		{
			// Reset edits a clone of the source index rather than SourceIndex itself, then
			// redisplays it and calls UpdateIndex so listeners see the reset.
			this.Index    = SourceIndex.Clone();
			this.DataSpace = Index.Space.Name;
			DisplayIndex();
			UpdateIndex();
		}

		private void buttonAlignIndex_Click(object sender, EventArgs e)
		{
			// The aligning column is added at most once; when the index already has it, only the
			// storage is set to the table scheme.
			if (Index.ContainsColumn(Parameter.Name, false))
			{
				comboSpace.SelectedIndex = 0;
				return;
			}

			// A primary key cannot take a nullable column, so alignment stops with a message.
			if (Index.Type == IndexType.PrimaryKey && this.Parameter.Nullable)
			{
				MessageBox.Show ("Cannot define PRIMARY KEY constraint on nullable column", ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			// The combo handler still records DataSpace here, but its UpdateIndex returns early,
			// so the index is rebuilt only once, after the row is added.
			bNowInit = true;
			grid.AddRow(Parameter.Name, S_ASC);
			comboSpace.SelectedIndex = 0;
			bNowInit = false;

			UpdateIndex();
		}

		/// <summary>
		/// Swaps row iRow with the row above it, cell text by cell text across every grid column.
		/// It returns false and changes nothing when there is no row above or iRow is past the end;
		/// with 3 rows, Up on row 0 (iRow 0) and Down on row 2 (iRow 3) both fail.
		/// </summary>
		private bool ExchangeRows (int iRow)
		{
			if (iRow <= 0 || iRow >= grid.RowCount)
				return false;
	
			for (int i=0; i<grid.Columns.Count; i++)
			{
				string sTemp     = grid[iRow, i].Text;
				grid[iRow, i].Text = grid[iRow-1, i].Text;
				grid[iRow-1, i].Text = sTemp;
			}
			return true;
		}

		private void buttonUp_Click(object sender, EventArgs e)
		{
			if (ExchangeRows (grid.CurrentRow))
			{
				grid.CurrentRow --;
				SetUpDownEnables();
				UpdateIndex();
				this.grid.Focus();
			}
		}

		private void buttonDown_Click(object sender, EventArgs e)
		{
			// Moving row r down is done by swapping row r+1 up, and the selection then follows to
			// r+1.
			if (ExchangeRows(grid.CurrentRow + 1))
			{
				grid.CurrentRow ++;
				SetUpDownEnables();
				UpdateIndex();
				this.grid.Focus();
			}
		}

		private void grid_CurCellChanged (object sender, EventArgs e)
		{
			SetUpDownEnables();
		}

		private void SetUpDownEnables()
		{
			int iRow   = grid.CurrentRow;
			int iCount = grid.RowCount;
			// Up needs a row above and Down needs a row below, and CurrentRow -1 turns both off.
			// With 3 rows and row 2 current, Up is on and Down is off.
			buttonUp.Enabled   = (iRow >  0 && iRow <  iCount);
			buttonDown.Enabled = (iRow >= 0 && iRow <  iCount - 1);
		}

		private void SetAlignResetEnables()
		{
			// Align stays enabled until both of its effects already hold: the aligning column is
			// in the index and the storage is entry 0.
			buttonAlignIndex.Enabled = !Index.ContainsColumn(Parameter.Name, false) || comboSpace.SelectedIndex != 0;
			buttonResetIndex.Enabled = !Index.IsEquals(SourceIndex);
		}

		private void comboSpace_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The entry's text becomes DataSpace, so entry 0 stores its placeholder text rather
			// than a filegroup name.
			DataSpace = comboSpace.Text;
			UpdateIndex();
		}

		private void UpdateIndex()
		{
			// re-set information according to current grid contents
			
			if (bNowInit)
				return;

			// Key columns are rebuilt from the grid in display order, so grid order is key order.
			// Included columns have no row and are put back after them.
			ArrayList included = new ArrayList();
			foreach (DbIndex.IndexColumn col in Index.Columns)
				if (col.Included)
					included.Add(col);
			Index.Columns.Clear();
			for (int i=0; i<grid.RowCount; i++)
			{
				string  sColumn = grid[i, 0].Text;
				// Sort order is read back from the cell text, so only S_DESC gives true. The last
				// argument is true only for the aligning column's row.
				Index.AddColumn(sColumn, grid[i, 1].Text == S_DESC, false, sColumn == Parameter.Name);
			}
			Index.Columns.AddRange(included);

			SetUpDownEnables();
			SetAlignResetEnables();

			if (indexChangedHandler != null)
				indexChangedHandler (this, new EventArgs());
		}

		public DbIndex GetIndex()
		{
			return Index;
		}

		public string GetDataSpace()
		{
			return DataSpace;
		}

	}
}
