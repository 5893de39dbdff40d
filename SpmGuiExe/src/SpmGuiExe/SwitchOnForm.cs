/*
 * A two-step wizard dialog that moves a nonpartitioned table's data into an empty partition of a
 * partitioned target table. The constructor loads the partitions and the candidate tables. If the
 * given partition index is valid and empty, the dialog opens at the table step; otherwise it opens
 * at the partition step. OK runs MayIncStep, which checks the current step and records PartitionID
 * or SourceTable. On the table step OK calls PerformSwitch, and success sets DialogResult to OK.
 * The recommendation link closes the dialog with NeedStagingTable set and DialogResult None, which
 * sets it apart from a completed switch.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpmEngine;
using SpmEngine.Operators;
using CommonUI;

#endregion

namespace SpmGuiExe
{
	partial class SwitchOnForm: TemplateForm
	{
		/// <summary>
		/// These are subitem indices in the order LoadPartitions builds each row; MayIncStep reads
		/// the rows count through PARTITION_ROWS.
		/// </summary>
		private const int PARTITION_N = 0;
		private const int PARTITION_RANGE = 1;
		private const int PARTITION_FG = 2;
		private const int PARTITION_ROWS = 3;
		/// <summary>
		/// This is the subitem index of the table's full name in listTables, which MayIncStep uses
		/// as the key into Db.Tables.
		/// </summary>
		private const int TABLE_NAME = 0;

		/// <summary>
		/// The order matters: the Step setter enables Back only above Partitions, and
		/// ShowPanel((int)_Step) maps 0 and 1 onto the panels array built in the constructor.
		/// </summary>
		enum WizardStep { Partitions, Tables };

		private Switcher switcher;

		private readonly DbTable TargetTable;
		private DbTable SourceTable;

		private readonly Database Db;

		/// <summary>
		/// This is a zero-based index into TargetTable.Partitions; PerformSwitch passes PartitionID
		/// + 1. A negative value means no partition is preselected.
		/// </summary>
		public int PartitionID;

		private bool _NeedStagingTable;

		private WizardStep _Step;

		public SwitchOnForm(Database db, DbTable table, int partitionID)
		{
			TargetTable = table;
			this.Db = db;
			PartitionID = partitionID;

			InitializeComponent();

			labelRecomendation.Text = string.Format("If you don't have a table with data to switch it into the {0} table as a partition, you should create such a table first and populate it with data.",
				TargetTable.FullName);
			
			labelSelectPartition.Text = string.Format("Partitions in the {0} table", TargetTable.FullName);
			labelTables.Text = string.Format("Nonpartitioned tables with the same structure as the {0} table", TargetTable.FullName);

			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			// This array must follow WizardStep order so that ShowPanel picks the panel matching
			// the step.
			this.panels = new Panel[] { panelPartitions, panelTables };

			boxColorPartition.BackColor = Color.Gray;

			LinkHandlers();
			Initialize();
			LoadPartitions();
			LoadTables();
			// For example, partitionID 2 on a table whose third partition has 0 rows selects that
			// row and opens the table step. An index that is out of range, or points to a
			// partition holding rows, starts at the partition step.
			if (PartitionID >= 0 && PartitionID < TargetTable.Partitions.Count && TargetTable.Partitions[PartitionID].RowsCount == 0)
			{
				listPartitions.Items[PartitionID].Selected = true;
				listPartitions.Items[PartitionID].Focused = true;
				Step = WizardStep.Tables;
			}
			else
				Step = WizardStep.Partitions;
		}

		private void LinkHandlers()
		{
			this.buttonBack.Click += new EventHandler(buttonBack_Click);
			this.buttonOK.Click += new EventHandler(buttonOK_Click);
			this.listPartitions.DoubleClick += new EventHandler(listPartitions_DoubleClick);
			this.labelRecomendation.LinkClicked += new LinkLabelLinkClickedEventHandler(labelRecomendation_LinkClicked);
			this.panelTables.Paint += new PaintEventHandler(panelTables_Paint);
			this.HelpRequested += new HelpEventHandler(Form_HelpRequested);
		}

		private void Form_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			HelpInvoker.Inst.ShowHelpTopic("ObjectActions/SwitchIn.htm");
		}

		public bool NeedStagingTable
		{
			get { return _NeedStagingTable; }
		}

		/// <summary>
		/// On the partition step with no preselected partition, the first row is selected only if
		/// the list actually took focus and has items.
		/// </summary>
		protected override void FocusFirstElement()
		{
			switch (Step)
			{
				case WizardStep.Tables:
					this.listTables.Focus();
					break;
				case WizardStep.Partitions:
					this.listPartitions.Focus();
					if (this.listPartitions.Focused &&
						PartitionID < 0 && 
						listPartitions.Items.Count > 0)
					{
						listPartitions.Items[0].Focused = true;
						listPartitions.Items[0].Selected = true;
					}
					break;
				default:
					base.FocusFirstElement();
					break;
			}
		}


		private string GetStepTitle()
		{
			switch (_Step)
			{
				case WizardStep.Partitions: return "Choose target partition";
				case WizardStep.Tables: return "Specify the table that should be switched in";
				default: return string.Empty;
			}
		}

		/// <summary>
		/// Each assignment refreshes the Back state, the OK caption, the visible panel, the title
		/// and the focus, so Step-- from Back fully restores the partition step.
		/// </summary>
		private WizardStep Step
		{
			get { return _Step; }
			set
			{
				_Step = value;
				this.buttonBack.Enabled = (_Step > WizardStep.Partitions);

				if (_Step == WizardStep.Tables)
					this.buttonOK.Text = "&Switch";
				else
					this.buttonOK.Text = "&Next";

				ShowPanel((int)_Step);
				Title = GetStepTitle();
				FocusFirstElement();
			}
		}


		private void buttonBack_Click(object sender, EventArgs e)
		{
			Step--;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// When the button carries DialogResult.OK, the form closes through that result, so the
			// wizard logic is skipped.
			if (buttonOK.DialogResult == DialogResult.OK)
				return;

			if (!MayIncStep()) return;

			if (this.Step == WizardStep.Tables)
			{
				if (PerformSwitch())
					this.DialogResult = DialogResult.OK;
			}
			else
				this.Step = Step + 1;
		}

		/// <summary>
		/// A double-click on a selected partition acts like pressing OK.
		/// </summary>
		private void listPartitions_DoubleClick(object sender, EventArgs e)
		{
			if (listPartitions.SelectedItems.Count > 0)
				buttonOK_Click(buttonOK, new EventArgs());
		}

		/// <summary>
		/// This refreshes the partition info from Db before reading it. The cast assumes
		/// TargetTable.Space is a PartitionScheme. Partitions that hold rows are drawn gray, and
		/// the gray legend is shown only when at least one such partition exists.
		/// </summary>
		private void LoadPartitions()
		{
			listPartitions.Items.Clear();
			TargetTable.GetPartitionsInfo(Db);

			bool existNotEmptyPartitions = false;
			ListViewItem[] items = new ListViewItem[TargetTable.Partitions.Count];
			PartitionInfo pi;
			PartitionScheme scheme = (PartitionScheme)TargetTable.Space;
			for (int i = 0; i < TargetTable.Partitions.Count;i++)
			{
				pi = TargetTable.Partitions[i];
				items[i] = new ListViewItem(new string[] {
					(i+1).ToString(),
					scheme.GetRange(i),
					scheme.Filegroups[i],
					pi.RowsCount.ToString()
				});

				if (pi.RowsCount > 0)
				{
					items[i].ForeColor = Color.Gray;
					existNotEmptyPartitions = true;
				}
			}
			listPartitions.Items.AddRange(items);

			boxColorPartition.Visible = existNotEmptyPartitions;
			labelPartitionsComment.Visible = existNotEmptyPartitions;
		}

		/// <summary>
		/// Only nonpartitioned tables other than the target are listed, and only those whose
		/// CanSwitchPartitionTo returns an empty message. Because listTables sorts ascending, item
		/// 0 is the first name alphabetically.
		/// </summary>
		private void LoadTables()
		{
			listTables.Items.Clear();
			
			ListViewItem item;
			DbObject fg;
			foreach(DbTable table in Db.Tables.Values)
			{
				if (!table.Partitioned && table != TargetTable)
				{
					fg = table.Space;
					item = new ListViewItem(new string[] {
						table.FullName,
						fg.Name,
						table.RowsCount.ToString()
					});

					if (table.CanSwitchPartitionTo(TargetTable).Length <= 0)
						listTables.Items.Add(item);
				}
			}

			if (listTables.Items.Count > 0)
			{
				listTables.Items[0].Selected = true;
				listTables.Items[0].Focused = true;
			}
		}

		private bool MayIncStep()
		{
			switch (Step)
			{
				case WizardStep.Partitions:
					if (listPartitions.SelectedItems.Count == 0)
					{
						MessageBox.Show(
							"Specify the partition in which the data will be switched.",
							ApplicationInfo.ProductName,
							MessageBoxButtons.OK,
							MessageBoxIcon.Asterisk
						);
						listPartitions.Focus();
						return false;
					}
					ListViewItem item = listPartitions.SelectedItems[0];
					// The rows column holds RowsCount.ToString(), so any text other than "0" means
					// the partition already has data.
					if (item.SubItems[PARTITION_ROWS].Text != "0")
					{
						MessageBox.Show(
							string.Format("Since the partition #{0} already contains data, you cannot switch data into it.", listPartitions.SelectedIndices[0] + 1),
							ApplicationInfo.ProductName,
							MessageBoxButtons.OK,
							MessageBoxIcon.Asterisk
						);
						listPartitions.Focus();
						return false;
					}
					PartitionID = listPartitions.SelectedIndices[0];
					break;
				case WizardStep.Tables:
					if (listTables.SelectedItems.Count == 0)
					{
						MessageBox.Show(
							"Specify the table with data that should be switched into the partition.",
							ApplicationInfo.ProductName,
							MessageBoxButtons.OK,
							MessageBoxIcon.Asterisk
						);
						listTables.Focus();
						return false;
					}
					// The compatibility check is repeated here so the exact reason is shown if the
					// selected table can no longer be switched.
					string tableName = listTables.SelectedItems[0].SubItems[TABLE_NAME].Text;
					SourceTable = Db.Tables[tableName];
					string error = SourceTable.CanSwitchPartitionTo(TargetTable);
					if (error.Length > 0)
					{
						MessageBox.Show(
							string.Format("Cannot switch in the {0} table as a partition, because {1}", SourceTable.FullName, error),
							ApplicationInfo.ProductName,
							MessageBoxButtons.OK,
							MessageBoxIcon.Asterisk
						);
						listTables.Focus();
						return false;
					}

					break;
			}

			return true;
		}

		/// <summary>
		/// The Failed handler is attached only for the duration of SwitchIn, and the result is read
		/// from WasError. The partition number passed on is one-based.
		/// </summary>
		private bool PerformSwitch()
		{
			switcher = new Switcher(Db, TargetTable);
			SqlExEventHandler handler = new SqlExEventHandler(operator_Failed);
			switcher.Failed += handler;
			switcher.SwitchIn(SourceTable, PartitionID + 1);
			switcher.Failed -= handler;

			return !switcher.WasError;
		}


		/// <summary>
		/// This builds a header of SQL comment lines ("--") followed by the creation scripts of the
		/// target table, its partition scheme and its partition function, and shows them with the
		/// error details.
		/// </summary>
		private void operator_Failed(object sender, SqlExEventArgs e)
		{
			string header = string.Empty;
			if (switcher != null)
				header += "--" + switcher.Description + Environment.NewLine;
			
			header += "--" + TargetTable.FullName 
				+ Environment.NewLine + TargetTable.CreationScript
				+ Environment.NewLine + "--" + TargetTable.PartitionScheme.Name
				+ Environment.NewLine + TargetTable.PartitionScheme.CreationScript
				+ Environment.NewLine + "--" + TargetTable.PartitionScheme.Function.Name
				+ Environment.NewLine + TargetTable.PartitionScheme.Function.CreationScript;
			SqlErrorForm.Show(this, e.Info, header);
		}

		private void labelRecomendation_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			_NeedStagingTable = true;
			DialogResult = DialogResult.None;
			Close();
		}

		/// <summary>
		/// This draws a 24x24 information icon aligned with the left edge of the table list, beside
		/// the recommendation label.
		/// </summary>
		private void panelTables_Paint(object sender, PaintEventArgs e)
		{
			Icon icon = SystemIcons.Information;
			Rectangle rect = new Rectangle(listTables.Left, labelRecomendation.Top + 3, 24, 24);

			e.Graphics.DrawIcon(icon, rect);
		}
	}
}
