/*
 * Asks for the name of a staging table with the same structure as a partitioned table and creates
 * it for one partition. The constructor checks the zero-based partitionID against the scheme's
 * filegroup count, then fills in the description and a default name using the one-based partition
 * number. On OK the name is rejected if it is empty or already a table; otherwise a Switcher
 * creates the table, with a failure handler attached only for that call. The dialog closes with OK
 * only when the Switcher reports no error, and a failure shows the table, scheme and function
 * scripts alongside the SQL error.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpmEngine;
using SpmEngine.Operators;

#endregion

namespace SpmGuiExe
{
	/// <summary>
	/// Dialog that creates a staging table for a partition of a partitioned table.
	/// </summary>
	internal class StagingTableForm : Form
	{
		private System.Windows.Forms.TextBox textTable;
		private System.Windows.Forms.GroupBox bevelBottom;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelDescription;

		/// <summary>
		/// A new Switcher is made on each OK click and kept in this field so operator_Failed can
		/// add its Description.
		/// </summary>
		private Switcher switcher;

		private readonly Database Db;
		/// <summary>
		/// Zero-based; users see PartitionID+1, and the same one-based number goes to the Switcher.
		/// </summary>
		private readonly int PartitionID;
		private readonly DbTable Table;
		private System.Windows.Forms.Label labelTableName;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public StagingTableForm(Database db, DbTable table, int partitionID)
		{
			Db = db;
			Table = table;
			// The valid range is 0 to the filegroup count minus one: with 4 filegroups, 0 through
			// 3 are accepted and 4 throws.
			if (partitionID < 0 || partitionID >= Table.PartitionScheme.Filegroups.Count)
				throw new IndexOutOfRangeException(
					string.Format("partitionID={0}, partitions count={1}", partitionID.ToString(), Table.PartitionScheme.Filegroups.Count));
			PartitionID = partitionID;

			InitializeComponent();
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			LinkHandlers();

			labelDescription.Text = 
				string.Format("The new table will have the same structure as the {0} table. "
				+ "It will be possible to populate the new table with data and switch it into the {0} table as "
				+ "the partition {1}."
				, Table.FullName, PartitionID+1);

			// Example: table Sales with partitionID 2 gives "Sales_partition3"; the
			// schema-qualified name goes to Db.GetFreeName, and the schema is placed in front of
			// its result.
			string tableName = Table.Name + "_partition" + (PartitionID+1).ToString();
			textTable.Text = 
				Table.Schema + "." + Db.GetFreeName(Table.Schema + "." + tableName, typeof(DbTable));
		}

		/// <summary>
		/// F1 raises HelpRequested here: Mono's X11 driver sends no WM_HELP for it.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Returning true marks F1 as handled, so it is not processed further.
			if (keyData == Keys.F1)
			{
				OnHelpRequested(new HelpEventArgs(MousePosition));
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.textTable = new System.Windows.Forms.TextBox();
			this.bevelBottom = new System.Windows.Forms.GroupBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelDescription = new System.Windows.Forms.Label();
			this.labelTableName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textTable
			// 
			this.textTable.Location = new System.Drawing.Point(20, 110);
			this.textTable.Name = "textTable";
			this.textTable.Size = new System.Drawing.Size(255, 21);
			this.textTable.TabIndex = 2;
			// 
			// bevelBottom
			// 
			this.bevelBottom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.bevelBottom.Location = new System.Drawing.Point(0, 152);
			this.bevelBottom.Name = "bevelBottom";
			this.bevelBottom.Size = new System.Drawing.Size(462, 2);
			this.bevelBottom.TabIndex = 43;
			this.bevelBottom.TabStop = false;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(220, 167);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(90, 23);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "&Create Table";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(322, 167);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// labelDescription
			// 
			this.labelDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.labelDescription.Location = new System.Drawing.Point(20, 20);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(375, 60);
			this.labelDescription.TabIndex = 0;
			// 
			// labelTableName
			// 
			this.labelTableName.AutoSize = true;
			this.labelTableName.Location = new System.Drawing.Point(20, 90);
			this.labelTableName.Name = "labelTableName";
			this.labelTableName.Size = new System.Drawing.Size(103, 13);
			this.labelTableName.TabIndex = 1;
			this.labelTableName.Text = "Staging table name:";
			// 
			// StagingTableForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(414, 203);
			this.Controls.Add(this.labelTableName);
			this.Controls.Add(this.bevelBottom);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.textTable);
			this.Controls.Add(this.labelDescription);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StagingTableForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Create Staging Table for Partition";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void LinkHandlers()
		{
			buttonOK.Click += new EventHandler(buttonOK_Click);
			HelpRequested += new HelpEventHandler(Form_HelpRequested);
		}

		private void Form_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			CommonUI.HelpInvoker.Inst.ShowHelpTopic("ObjectActions/CreateStagingTable.htm");
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// Trimmed, so a name of only spaces counts as empty.
			string s = textTable.Text.Trim();
			if (s.Length==0)
			{
				MessageBox.Show(this, "Enter a name for the table that will be created.", ApplicationInfo.ProductName, 
					MessageBoxButtons.OK, MessageBoxIcon.Information);		
				textTable.Focus();
				return;
			}
			
			ObjKey key = Db.ParseName(s);
			// Any non-null entry under the parsed key's FullName means the name is taken; focus
			// goes back to the text box so the user can change it.
			if (Db.Tables[key.FullName] != null)
			{
				MessageBox.Show(this, string.Format("The {0} table already exists in the database", key.FullName), ApplicationInfo.ProductName, 
					MessageBoxButtons.OK, MessageBoxIcon.Information);		
				textTable.Focus();
				return;
			}

			switcher = new Switcher(Db, Table);
			// The handler is attached only for CreateTemplateTable and detached right after it, so
			// only failures from this call open the error dialog.
			SqlExEventHandler h = new SqlExEventHandler(operator_Failed);
			switcher.Failed += h;
			switcher.CreateTemplateTable(PartitionID+1, key);
			switcher.Failed -= h;
			// On error the dialog stays open, so the user can change the name and retry with a new
			// Switcher.
			if (!switcher.WasError)
			{
				DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void operator_Failed(object sender, SqlExEventArgs e)
		{
			// Builds the context text for the error dialog: the switcher's description, then the
			// table, partition scheme and partition function, each as a "--" name line followed by
			// its creation script.
			string sysErrorInfo = string.Empty;
			if (switcher != null)
				sysErrorInfo += "--" + switcher.Description + Environment.NewLine;
			sysErrorInfo +=
				"--" + Table.FullName + Environment.NewLine + Table.CreationScript + Environment.NewLine + 
				"--" + Table.PartitionScheme.Name + Environment.NewLine + Table.PartitionScheme.CreationScript + Environment.NewLine +
				"--" + Table.PartitionScheme.Function.Name + Environment.NewLine + Table.PartitionScheme.Function.CreationScript;

			SqlErrorForm.Show(this, e.Info, sysErrorInfo);
		}

	}
}
