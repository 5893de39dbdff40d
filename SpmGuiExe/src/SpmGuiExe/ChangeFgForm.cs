/*
 * Dialog that moves the data of one partition of a partition scheme into another filegroup of the
 * database. The constructor lists the database's filegroups and preselects the partition's current
 * one. The OK handler checks the choice and index alignment, then runs the move on a worker
 * thread. Progress and failure come back from FilegroupChanger events and are marshalled to the UI
 * thread with Invoke. NeedFilegroup is set on the UI thread before the worker starts, and the
 * worker reads it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

using SpmEngine;
using SpmEngine.Operators;
using CommonUI;

namespace SpmGuiExe
{
	class ChangeFgForm : Form
	{		
		/// <summary>
		/// Non-null only while a move is running or has just failed; Cancel uses it to abort the
		/// worker.
		/// </summary>
		private Thread thread = null;
		private FilegroupChanger fgChanger = null;

		readonly Database Db;
		readonly int PartitionID;
		readonly PartitionScheme Scheme;		
		FileGroup NeedFilegroup;

		private ComboBox comboFgs;
		private GroupBox bevelBottom;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private Label labelDescription;
		private ProgressBar progressCopy;
		private System.ComponentModel.Container components = null;

		public ChangeFgForm(Database db, PartitionScheme scheme, int partitionID)
		{
			Db = db;
			Scheme = scheme;
			// Valid values run from 0 to Filegroups.Count - 1, so with 4 filegroups a partitionID
			// of 4 throws.
			if (!(partitionID >= 0 && partitionID < Scheme.Filegroups.Count))
				throw new IndexOutOfRangeException(String.Format("partitionID={0}, partitions count={1}", partitionID.ToString(), Scheme.Filegroups.Count));
			PartitionID = partitionID;

			InitializeComponent();

			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			LinkHandlers();			

			labelDescription.Text = String.Format("Put the data of the partition range {0} into the filegroup:", Scheme.GetRange(PartitionID));
			foreach (FileGroup fg in Db.Filegroups)
				comboFgs.Items.Add(fg.Name);
			// If the current filegroup name is not in the list, IndexOf gives -1 and nothing is
			// selected.
			comboFgs.SelectedIndex = comboFgs.Items.IndexOf(Scheme.Filegroups[PartitionID]);			
		}

		/// <summary>
		/// F1 raises HelpRequested here: Mono's X11 driver sends no WM_HELP for it.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.F1)
			{
				OnHelpRequested(new HelpEventArgs(MousePosition));
				// Returning true marks F1 as handled, so the key is not processed further.
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.comboFgs = new ComboBox();
			this.bevelBottom = new System.Windows.Forms.GroupBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelDescription = new Label();
			this.progressCopy = new ProgressBar();
			this.SuspendLayout();
			
			// comboFgs
			//
			this.comboFgs.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboFgs.Location = new System.Drawing.Point(25, 65);
			this.comboFgs.Size = new System.Drawing.Size(180, 21);
			this.comboFgs.Name = "comboFgs";
			this.comboFgs.TabIndex = 0;

			// labelDescription
			//
			this.labelDescription.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.labelDescription.Location = new System.Drawing.Point(25, 20);
			this.labelDescription.Size = new System.Drawing.Size(285, 30);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.TabIndex = 44;

			// bevelBottom
			//
			this.bevelBottom.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right);
			this.bevelBottom.Location = new System.Drawing.Point(0, 112);
			this.bevelBottom.Size = new System.Drawing.Size(382, 2);
			this.bevelBottom.TabStop = false;			
			this.bevelBottom.Name = "bevelBottom";
			this.bevelBottom.TabIndex = 43;
						
			// buttonOK
			//
			this.buttonOK.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			this.buttonOK.Location = new System.Drawing.Point(125, 127);
			this.buttonOK.FlatStyle = FlatStyle.System;
			this.buttonOK.Size = new System.Drawing.Size(105, 23);
			this.buttonOK.Text = "Change Filegroup";
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 41;
			
			// buttonCancel
			//
			this.buttonCancel.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			this.buttonCancel.FlatStyle = FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(242, 127);
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 42;

			// progressCopy
			//
			this.progressCopy.Location = new System.Drawing.Point(25, 127);
			this.progressCopy.Size = new System.Drawing.Size(83, 23);
			this.progressCopy.Name = "progressCopy";
			this.progressCopy.TabIndex = 45;
			this.progressCopy.Visible = false;

			// ChangeFgForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
			this.ClientSize = new System.Drawing.Size(334, 163);
			this.Controls.Add(this.progressCopy);
			this.Controls.Add(this.labelDescription);
			this.Controls.Add(this.bevelBottom);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.comboFgs);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Change Filegroup";
			this.Name = "ChangeFgForm";
			this.ResumeLayout(false);
		}
		
		private void LinkHandlers()
		{
			buttonOK.Click += new EventHandler(buttonOK_Click);
			buttonCancel.Click += new EventHandler(buttonCancel_Click);			
			HelpRequested += new HelpEventHandler(Form_HelpRequested);
		}		

		private void Form_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			HelpInvoker.Inst.ShowHelpTopic(@"ObjectActions/ChangeFg.htm");
		}

		#endregion Windows Form Designer generated code		

		private void buttonOK_Click(object sender, EventArgs e)
		{
			NeedFilegroup = Db.Filegroups[comboFgs.Text];
			// An unknown name or the partition's current filegroup needs no move, so the dialog
			// just closes with OK.
			if (NeedFilegroup == null || NeedFilegroup.Name == Scheme.Filegroups[PartitionID])
			{
				DialogResult = DialogResult.OK;
				Close();
				return;
			}

			string tables = String.Empty;
			int tableCount = 0;
			foreach(DbTable tbl in Db.Tables.Values)
			{
				// Only tables stored on this scheme are counted and checked.
				if (tbl.Space == Scheme)
				{
					tableCount++;
					tables += tbl.FullName + ", ";
					foreach(DbIndex ind in tbl.Indexes)
						if (ind.Space.Name != tbl.Space.Name)
						{
							MessageBox.Show
								(
								String.Format("The {0} table has the {1} index which is not aligned with it, so you cannot move this table to a different filegroup.", tbl.FullName, ind.Name), 
								ApplicationInfo.ProductName,
								MessageBoxButtons.OK,
								MessageBoxIcon.Exclamation);
							return;
						}
				}
			}
			// With two or more tables on the scheme, the user must confirm that all of their
			// partitions will move.
			if (tableCount > 1)
			{
				DialogResult res = MessageBox.Show
					(
					String.Format("The partition scheme {0} is used by the {1} table(s), that is why the data of their partitions will be moved to the {2} filegroup.", Scheme.Name, tables, comboFgs.Text), 
					ApplicationInfo.ProductName,
					MessageBoxButtons.OKCancel,
					MessageBoxIcon.Exclamation);
				if (res != DialogResult.OK)
					return;
			}

			// Disabling these stops a second worker from starting while one is running; OnFail
			// enables them again.
			comboFgs.Enabled = false;
			buttonOK.Enabled = false;

			thread = new Thread(new ThreadStart(DoIt));
			thread.CurrentCulture = CultureInfo.InvariantCulture;
			thread.Start();			
		}		

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			if (thread != null)
			{
				// Abort is followed by Join so the worker has stopped before the dialog closes.
				thread.Abort();
				thread.Join();
			}
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Runs on the worker thread, so it must not touch controls directly. The handlers are
		/// attached only for the length of ChangeFileGroup.
		/// </summary>
		private void DoIt()
		{			
			fgChanger = new FilegroupChanger(Db, Scheme);
			
			SqlExEventHandler sqlExEventHandler = new SqlExEventHandler(operator_Failed);
			RowsCopyEventHandler rowsCopyEventHandler = new RowsCopyEventHandler(operator_RowsCopied);
			fgChanger.Failed += sqlExEventHandler;
			fgChanger.RowsCopied += rowsCopyEventHandler;
			fgChanger.ChangeFileGroup(PartitionID, NeedFilegroup);
			fgChanger.RowsCopied -= rowsCopyEventHandler;
			fgChanger.Failed -= sqlExEventHandler;

			if (!fgChanger.WasError)
				Invoke(new VoidDel(OnSuccess));			
		}

		private void operator_RowsCopied(object sender, RowsCopyEventArgs e)
		{
			RowsCopyEventHandler del = new RowsCopyEventHandler(OnRowsCopied);
			// Invoke blocks the worker until the progress bar is updated on the UI thread.
			Invoke(del, new object[] { sender, e });
		}

		private void OnRowsCopied(object sender, RowsCopyEventArgs e) 
		{
			if (!progressCopy.Visible)
			{
				progressCopy.Visible = true;
			}
			// The multiply comes before the divide, so fractions are not truncated to zero:
			// Current 250 and Maximum 1000 give 25000 / 1000 = 25.
			progressCopy.Value = (int)(100L * e.Current / e.Maximum);
		}

		private void operator_Failed(object sender, SqlExEventArgs e)
		{
			VoidDelSqlError del = new VoidDelSqlError(OnFail);
			Invoke(del, new object[] { e.Info });
		}

		private void OnFail(SqlErrorInfo errorInfo)
		{
			progressCopy.Visible = false;
			thread = null;
			// Re-enabling the controls lets the user pick another filegroup and try again.
			comboFgs.Enabled = true;
			buttonOK.Enabled = true;
			string statements;
			if (fgChanger == null)
				statements = String.Empty;
			else
			{
				// Each object is headed by a "--" comment line with its name, and its creation
				// script follows.
				statements = "--" + fgChanger.Description + Environment.NewLine;
				statements += "--" + Scheme.Name + Environment.NewLine + Scheme.CreationScript + Environment.NewLine;
				statements += "--" + Scheme.Function.Name + Environment.NewLine + Scheme.Function.CreationScript + Environment.NewLine;
				foreach (DbTable tbl in fgChanger.Tables)
					statements += "--" + tbl.FullName + Environment.NewLine + tbl.CreationScript + Environment.NewLine;
			}
			SqlErrorForm.Show(this, errorInfo, statements);
		}

		private void OnSuccess()
		{
			progressCopy.Visible = false;
			thread = null;
			DialogResult = DialogResult.OK;
			Close();
		}	
	}
}
