using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpmEngine;
using SpmEngine.Operators;
using CommonUI;

namespace SpmGuiExe {
    /// <summary>
    /// Allows to switch a partition out to a table.
    /// </summary>
    internal class SwitchOffForm : TemplateForm {
        private const int PARTITION_N = 0;
        private const int PARTITION_RANGE = 1;
        private const int PARTITION_FG = 2;
        private const int PARTITION_ROWS = 3;

        private const int TABLE_NAME = 0;
        private const int TABLE_COLNAME = 1;
        private const int TABLE_COLTYPE = 2;

        /// <summary>
        /// Steps of the wizard.
        /// </summary>
        private enum WizardStep {
            /// <summary>
            /// Choosing the partition to switch off.
            /// </summary>
            Partitions,

            /// <summary>
            /// Choosing what to do with the partition.
            /// </summary>
            HowDetach,

            /// <summary>
            /// Choosing the target partitioned table.
            /// </summary>
            PartitionedTables
        }

        private System.Windows.Forms.GroupBox boxTargetPartition;
        private System.Windows.Forms.Label textLowerBound;
        private System.Windows.Forms.Label labelLowerBound;
        private System.Windows.Forms.CheckBox checkSplitTargetPartition;
        private System.Windows.Forms.Label textUpperBound;
        private System.Windows.Forms.Label labelUpperBound; 
        private System.Windows.Forms.Label labelSingleTable;
        private System.Windows.Forms.TextBox textSingleTable;
        private System.Windows.Forms.TextBox textFunctionName;
        private System.Windows.Forms.Label labelFunctionName;
        private System.Windows.Forms.TextBox textSchemeName;
        private System.Windows.Forms.Label labelSchemeName;
        private System.Windows.Forms.Label labelPartTable;
        private System.Windows.Forms.TextBox textPartTable;
        private System.Windows.Forms.RadioButton radioSingleTable;
        private System.Windows.Forms.RadioButton radioAsPartition;
        private System.Windows.Forms.RadioButton radioDelete;
        private System.Windows.Forms.RadioButton radioSinglePartTable;
        private System.Windows.Forms.Label labelSelectPartition;
        private System.Windows.Forms.Button buttonBack;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Panel panelPartitions;
        private System.Windows.Forms.Panel panelHowDetach;
        private System.Windows.Forms.Panel panelPartitionedTables;
        private System.Windows.Forms.ListView listPartitions;
        private System.Windows.Forms.ColumnHeader columnNumber;
        private System.Windows.Forms.ColumnHeader columnRange;
        private System.Windows.Forms.ColumnHeader columnFilegroup;
        private System.Windows.Forms.ColumnHeader columnRows;
        private System.Windows.Forms.Label labelSelectTable;
        private IContainer components;

        private TeldeRix.yoGrid listPrtTables;
        private Switcher switcher;
        private WizardStep _Step;
        private readonly Database Db;
        private readonly DbTable Table;
        private DbTable TargetTable;
        private int SourcePartitionID;
        private int TargetPartitionID;
        private ObjKey targetTableKey;

        public SwitchOffForm(Database db, DbTable table, int partitionID) {
            Db = db;
            Table = table;

            if (Table == null) {
                throw new NullReferenceException("table");
            }

            SourcePartitionID = partitionID;

            InitializeComponent();

            labelSelectTable.Text = string.Format(
                "Appropriate partitioned tables in the database {0}", db.FullName
            );

            this.AcceptButton = buttonOK;
            this.CancelButton = buttonCancel;
            buttonOK.DialogResult = DialogResult.None;

            this.panels = new Panel[] { panelPartitions, panelHowDetach, panelPartitionedTables };

			labelSelectPartition.Text = string.Format("Partitions in the {0} table", table.FullName);
            LoadPartitions();
            LoadPartitionedTables();

            if (SourcePartitionID >= 0 && SourcePartitionID < Table.Partitions.Count && Table.Partitions[SourcePartitionID].RowsCount > 0) {
                listPartitions.Items[SourcePartitionID].Selected = true;
                listPartitions.Items[SourcePartitionID].Focused = true;
                this.Step = WizardStep.HowDetach;
            } else {
                this.Step = WizardStep.Partitions;
            }

			textFunctionName.Text = Db.GetFreeName(Table.PartitionScheme.Function.Name, typeof(PartitionFunction));
			textSchemeName.Text = Db.GetFreeName(Table.PartitionScheme.Name, typeof(PartitionScheme));
			textSingleTable.Text = Table.Schema + "." + Db.GetFreeName(Table.FullName, typeof(DbTable));
            textPartTable.Text = textSingleTable.Text;

            LinkHandlers();
            Initialize();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if(components != null) {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Initializes the form components.
        /// </summary>
        private void InitializeComponent() {
            this.buttonBack = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelPartitions = new System.Windows.Forms.Panel();
            this.labelSelectPartition = new System.Windows.Forms.Label();
            this.listPartitions = new System.Windows.Forms.ListView();
            this.columnNumber = new System.Windows.Forms.ColumnHeader();
            this.columnRange = new System.Windows.Forms.ColumnHeader();
            this.columnFilegroup = new System.Windows.Forms.ColumnHeader();
            this.columnRows = new System.Windows.Forms.ColumnHeader();
            this.panelHowDetach = new System.Windows.Forms.Panel();
            this.labelSingleTable = new System.Windows.Forms.Label();
            this.textSingleTable = new System.Windows.Forms.TextBox();
            this.textFunctionName = new System.Windows.Forms.TextBox();
            this.labelFunctionName = new System.Windows.Forms.Label();
            this.textSchemeName = new System.Windows.Forms.TextBox();
            this.labelSchemeName = new System.Windows.Forms.Label();
            this.labelPartTable = new System.Windows.Forms.Label();
            this.textPartTable = new System.Windows.Forms.TextBox();
            this.radioSingleTable = new System.Windows.Forms.RadioButton();
            this.radioAsPartition = new System.Windows.Forms.RadioButton();
            this.radioDelete = new System.Windows.Forms.RadioButton();
            this.radioSinglePartTable = new System.Windows.Forms.RadioButton();
            this.panelPartitionedTables = new System.Windows.Forms.Panel();
			this.listPrtTables = new TeldeRix.yoGrid();
            this.checkSplitTargetPartition = new System.Windows.Forms.CheckBox();
            this.boxTargetPartition = new System.Windows.Forms.GroupBox();
            this.textUpperBound = new System.Windows.Forms.Label();
            this.labelUpperBound = new System.Windows.Forms.Label();
            this.textLowerBound = new System.Windows.Forms.Label();
            this.labelLowerBound = new System.Windows.Forms.Label();
            this.labelSelectTable = new System.Windows.Forms.Label();
            this.panelPartitions.SuspendLayout();
            this.panelHowDetach.SuspendLayout();
            this.panelPartitionedTables.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listPrtTables)).BeginInit();
            this.boxTargetPartition.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonBack.Location = new System.Drawing.Point(330, 315);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(75, 27);
            this.buttonBack.TabIndex = 1;
            this.buttonBack.Text = "&Back";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(405, 315);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 27);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(490, 315);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 27);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            // 
            // panelPartitions
            // 
            this.panelPartitions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelPartitions.Controls.Add(this.labelSelectPartition);
            this.panelPartitions.Controls.Add(this.listPartitions);
            this.panelPartitions.Location = new System.Drawing.Point(0, 40);
            this.panelPartitions.Name = "panelPartitions";
            this.panelPartitions.Size = new System.Drawing.Size(580, 255);
            this.panelPartitions.TabIndex = 0;
            // 
            // labelSelectPartition
            // 
            this.labelSelectPartition.Location = new System.Drawing.Point(30, 20);
            this.labelSelectPartition.Name = "labelSelectPartition";
            this.labelSelectPartition.Size = new System.Drawing.Size(475, 15);
            this.labelSelectPartition.TabIndex = 3;
            this.labelSelectPartition.Text = "---";
            // 
            // listPartitions
            // 
            this.listPartitions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listPartitions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                        this.columnNumber,
                        this.columnRange,
                        this.columnFilegroup,
                        this.columnRows});
            this.listPartitions.FullRowSelect = true;
            this.listPartitions.GridLines = true;
            this.listPartitions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listPartitions.HideSelection = false;
            this.listPartitions.Location = new System.Drawing.Point(30, 35);
            this.listPartitions.MultiSelect = false;
            this.listPartitions.Name = "listPartitions";
            this.listPartitions.Size = new System.Drawing.Size(515, 210);
            this.listPartitions.TabIndex = 0;
            this.listPartitions.UseCompatibleStateImageBehavior = false;
            this.listPartitions.View = System.Windows.Forms.View.Details;
            // 
            // columnNumber
            // 
            this.columnNumber.Text = "N";
            this.columnNumber.Width = 27;
            // 
            // columnRange
            // 
            this.columnRange.Text = "Range";
            this.columnRange.Width = 238;
            // 
            // columnFilegroup
            // 
            this.columnFilegroup.Text = "Filegroup";
            this.columnFilegroup.Width = 124;
            // 
            // columnRows
            // 
            this.columnRows.Text = "Rows";
            // 
            // panelHowDetach
            // 
            this.panelHowDetach.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelHowDetach.Controls.Add(this.labelSingleTable);
            this.panelHowDetach.Controls.Add(this.textSingleTable);
            this.panelHowDetach.Controls.Add(this.textFunctionName);
            this.panelHowDetach.Controls.Add(this.labelFunctionName);
            this.panelHowDetach.Controls.Add(this.textSchemeName);
            this.panelHowDetach.Controls.Add(this.labelSchemeName);
            this.panelHowDetach.Controls.Add(this.labelPartTable);
            this.panelHowDetach.Controls.Add(this.textPartTable);
            this.panelHowDetach.Controls.Add(this.radioSingleTable);
            this.panelHowDetach.Controls.Add(this.radioAsPartition);
            this.panelHowDetach.Controls.Add(this.radioDelete);
            this.panelHowDetach.Controls.Add(this.radioSinglePartTable);
            this.panelHowDetach.Location = new System.Drawing.Point(0, 40);
            this.panelHowDetach.Name = "panelHowDetach";
            this.panelHowDetach.Size = new System.Drawing.Size(580, 255);
            this.panelHowDetach.TabIndex = 0;
            // 
            // labelSingleTable
            // 
            this.labelSingleTable.AutoSize = true;
            this.labelSingleTable.Enabled = false;
            this.labelSingleTable.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelSingleTable.Location = new System.Drawing.Point(81, 68);
            this.labelSingleTable.Name = "labelSingleTable";
            this.labelSingleTable.Size = new System.Drawing.Size(88, 13);
            this.labelSingleTable.TabIndex = 4;
            this.labelSingleTable.Text = "New table name:";
            // 
            // textSingleTable
            // 
            this.textSingleTable.Enabled = false;
            this.textSingleTable.Location = new System.Drawing.Point(175, 65);
            this.textSingleTable.Name = "textSingleTable";
            this.textSingleTable.Size = new System.Drawing.Size(210, 21);
            this.textSingleTable.TabIndex = 5;
            // 
            // textFunctionName
            // 
            this.textFunctionName.Enabled = false;
            this.textFunctionName.Location = new System.Drawing.Point(175, 140);
            this.textFunctionName.Name = "textFunctionName";
            this.textFunctionName.Size = new System.Drawing.Size(210, 21);
            this.textFunctionName.TabIndex = 9;
            // 
            // labelFunctionName
            // 
            this.labelFunctionName.AutoSize = true;
            this.labelFunctionName.Enabled = false;
            this.labelFunctionName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelFunctionName.Location = new System.Drawing.Point(51, 143);
            this.labelFunctionName.Name = "labelFunctionName";
            this.labelFunctionName.Size = new System.Drawing.Size(117, 13);
            this.labelFunctionName.TabIndex = 8;
            this.labelFunctionName.Text = "New partition &function:";
            // 
            // textSchemeName
            // 
            this.textSchemeName.Enabled = false;
            this.textSchemeName.Location = new System.Drawing.Point(175, 165);
            this.textSchemeName.Name = "textSchemeName";
            this.textSchemeName.Size = new System.Drawing.Size(210, 21);
            this.textSchemeName.TabIndex = 11;
            // 
            // labelSchemeName
            // 
            this.labelSchemeName.AutoSize = true;
            this.labelSchemeName.Enabled = false;
            this.labelSchemeName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelSchemeName.Location = new System.Drawing.Point(56, 168);
            this.labelSchemeName.Name = "labelSchemeName";
            this.labelSchemeName.Size = new System.Drawing.Size(114, 13);
            this.labelSchemeName.TabIndex = 10;
            this.labelSchemeName.Text = "New partition &scheme:";
            // 
            // labelPartTable
            // 
            this.labelPartTable.AutoSize = true;
            this.labelPartTable.Enabled = false;
            this.labelPartTable.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelPartTable.Location = new System.Drawing.Point(81, 118);
            this.labelPartTable.Name = "labelPartTable";
            this.labelPartTable.Size = new System.Drawing.Size(88, 13);
            this.labelPartTable.TabIndex = 6;
            this.labelPartTable.Text = "New table name:";
            // 
            // textPartTable
            // 
            this.textPartTable.Enabled = false;
            this.textPartTable.Location = new System.Drawing.Point(175, 115);
            this.textPartTable.Name = "textPartTable";
            this.textPartTable.Size = new System.Drawing.Size(210, 21);
            this.textPartTable.TabIndex = 7;
            // 
            // radioSingleTable
            // 
            this.radioSingleTable.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioSingleTable.Location = new System.Drawing.Point(35, 45);
            this.radioSingleTable.Name = "radioSingleTable";
            this.radioSingleTable.Size = new System.Drawing.Size(320, 19);
            this.radioSingleTable.TabIndex = 1;
            this.radioSingleTable.Text = "Switch out and turn into a standalone table";
            // 
            // radioAsPartition
            // 
            this.radioAsPartition.Checked = true;
            this.radioAsPartition.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioAsPartition.Location = new System.Drawing.Point(35, 20);
            this.radioAsPartition.Name = "radioAsPartition";
            this.radioAsPartition.Size = new System.Drawing.Size(320, 18);
            this.radioAsPartition.TabIndex = 0;
            this.radioAsPartition.TabStop = true;
            this.radioAsPartition.Text = "Switch the partition into another partitioned table";
            // 
            // radioDelete
            // 
            this.radioDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioDelete.Location = new System.Drawing.Point(35, 200);
            this.radioDelete.Name = "radioDelete";
            this.radioDelete.Size = new System.Drawing.Size(370, 18);
            this.radioDelete.TabIndex = 3;
            this.radioDelete.Text = "Remove the partition data";
            // 
            // radioSinglePartTable
            // 
            this.radioSinglePartTable.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioSinglePartTable.Location = new System.Drawing.Point(35, 95);
            this.radioSinglePartTable.Name = "radioSinglePartTable";
            this.radioSinglePartTable.Size = new System.Drawing.Size(405, 19);
            this.radioSinglePartTable.TabIndex = 2;
            this.radioSinglePartTable.Text = "Switch out and turn into a standalone partitioned table";
            // 
            // panelPartitionedTables
            // 
            this.panelPartitionedTables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelPartitionedTables.Controls.Add(this.listPrtTables);
            this.panelPartitionedTables.Controls.Add(this.checkSplitTargetPartition);
            this.panelPartitionedTables.Controls.Add(this.boxTargetPartition);
            this.panelPartitionedTables.Controls.Add(this.labelSelectTable);
            this.panelPartitionedTables.Location = new System.Drawing.Point(0, 40);
            this.panelPartitionedTables.Name = "panelPartitionedTables";
            this.panelPartitionedTables.Size = new System.Drawing.Size(580, 255);
            this.panelPartitionedTables.TabIndex = 0;
            // 
            // listPrtTables
            // 
            this.listPrtTables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listPrtTables.CurrentCol = -1;
            this.listPrtTables.CurrentRow = -1;
            this.listPrtTables.Location = new System.Drawing.Point(30, 35);
            this.listPrtTables.Name = "listPrtTables";
            this.listPrtTables.Size = new System.Drawing.Size(515, 96);
            this.listPrtTables.TabIndex = 3;
            // 
            // checkSplitTargetPartition
            // 
            this.checkSplitTargetPartition.AutoSize = true;
            this.checkSplitTargetPartition.Location = new System.Drawing.Point(30, 211);
            this.checkSplitTargetPartition.Name = "checkSplitTargetPartition";
            this.checkSplitTargetPartition.Size = new System.Drawing.Size(265, 17);
            this.checkSplitTargetPartition.TabIndex = 9;
            this.checkSplitTargetPartition.Text = "Split right-most range before switching partition in";
            this.checkSplitTargetPartition.UseVisualStyleBackColor = true;
            this.checkSplitTargetPartition.Visible = false;
            // 
            // boxTargetPartition
            // 
            this.boxTargetPartition.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.boxTargetPartition.Controls.Add(this.textUpperBound);
            this.boxTargetPartition.Controls.Add(this.labelUpperBound);
            this.boxTargetPartition.Controls.Add(this.textLowerBound);
            this.boxTargetPartition.Controls.Add(this.labelLowerBound);
            this.boxTargetPartition.Location = new System.Drawing.Point(30, 145);
            this.boxTargetPartition.Name = "boxTargetPartition";
            this.boxTargetPartition.Size = new System.Drawing.Size(355, 60);
            this.boxTargetPartition.TabIndex = 4;
            this.boxTargetPartition.TabStop = false;
            this.boxTargetPartition.Text = "Target partition";
            // 
            // textUpperBound
            // 
            this.textUpperBound.AutoSize = true;
            this.textUpperBound.Location = new System.Drawing.Point(109, 36);
            this.textUpperBound.Name = "textUpperBound";
            this.textUpperBound.Size = new System.Drawing.Size(58, 13);
            this.textUpperBound.TabIndex = 8;
            this.textUpperBound.Text = "(unknown)";
            // 
            // labelUpperBound
            // 
            this.labelUpperBound.AutoSize = true;
            this.labelUpperBound.Location = new System.Drawing.Point(9, 36);
            this.labelUpperBound.Name = "labelUpperBound";
            this.labelUpperBound.Size = new System.Drawing.Size(89, 13);
            this.labelUpperBound.TabIndex = 7;
            this.labelUpperBound.Text = "Upper boundary:";
            // 
            // textLowerBound
            // 
            this.textLowerBound.AutoSize = true;
            this.textLowerBound.Location = new System.Drawing.Point(109, 17);
            this.textLowerBound.Name = "textLowerBound";
            this.textLowerBound.Size = new System.Drawing.Size(58, 13);
            this.textLowerBound.TabIndex = 6;
            this.textLowerBound.Text = "(unknown)";
            // 
            // labelLowerBound
            // 
            this.labelLowerBound.AutoSize = true;
            this.labelLowerBound.Location = new System.Drawing.Point(9, 17);
            this.labelLowerBound.Name = "labelLowerBound";
            this.labelLowerBound.Size = new System.Drawing.Size(89, 13);
            this.labelLowerBound.TabIndex = 5;
            this.labelLowerBound.Text = "Lower boundary:";
            // 
            // labelSelectTable
            // 
            this.labelSelectTable.AutoSize = true;
            this.labelSelectTable.Location = new System.Drawing.Point(30, 20);
            this.labelSelectTable.Name = "labelSelectTable";
            this.labelSelectTable.Size = new System.Drawing.Size(19, 13);
            this.labelSelectTable.TabIndex = 2;
            this.labelSelectTable.Text = "---";
            // 
            // SwitchOffForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(579, 353);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.panelPartitionedTables);
            this.Controls.Add(this.panelPartitions);
            this.Controls.Add(this.panelHowDetach);
            this.Name = "SwitchOffForm";
            this.panelPartitions.ResumeLayout(false);
            this.panelHowDetach.ResumeLayout(false);
            this.panelHowDetach.PerformLayout();
            this.panelPartitionedTables.ResumeLayout(false);
            this.panelPartitionedTables.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.listPrtTables)).EndInit();
            this.boxTargetPartition.ResumeLayout(false);
            this.boxTargetPartition.PerformLayout();
            this.ResumeLayout(false);

        }

        protected override void FocusFirstElement() {
            switch (Step) {
                case WizardStep.Partitions:
                    listPartitions.Focus();

                    if (listPartitions.Focused && SourcePartitionID < 0 && listPartitions.Items.Count > 0) {
                        listPartitions.Items[0].Focused = true;
                        listPartitions.Items[0].Selected = true;
                    }
                    break;

                default:
                    base.FocusFirstElement();
                    break;
            }
        }

        private void LinkHandlers() {
            this.HelpRequested += new HelpEventHandler(Form_HelpRequested);
            this.buttonOK.Click += new EventHandler(buttonOK_Click);
            this.buttonBack.Click += new EventHandler(buttonBack_Click);
            this.listPartitions.DoubleClick += new EventHandler(listPartitions_DoubleClick);
            this.radioSinglePartTable.CheckedChanged += new EventHandler(radioMode_CheckedChanged);
            this.radioSingleTable.CheckedChanged += new EventHandler(radioMode_CheckedChanged);
            this.radioAsPartition.CheckedChanged += new EventHandler(radioMode_CheckedChanged);
            this.radioDelete.CheckedChanged += new EventHandler(radioMode_CheckedChanged);
            this.listPrtTables.CurCellChanged += new EventHandler(listPrtTables_CurCellChanged);
			this.checkSplitTargetPartition.CheckedChanged += new EventHandler(checkSplitTargetPartition_CheckedChanged);
        }

		private void checkSplitTargetPartition_CheckedChanged(object sender, EventArgs e) {
			FillTargetPartitionPanel();
		}

        private void listPrtTables_CurCellChanged(object sender, EventArgs e) {
            DetermineTargetTable();
			FillTargetPartitionPanel();
        }

        private void DetermineTargetTable() {
            if (listPrtTables.CurrentRow < 0) {
                TargetTable = null;
                targetTableKey = null;
                TargetPartitionID = -1;
                return;
            }

			string TableName = listPrtTables[listPrtTables.CurrentRow, TABLE_NAME].Text;
            TargetTable = Db.Tables[TableName];
            targetTableKey = new ObjKey(TargetTable.Name, TargetTable.Schema);
            TargetPartitionID = TargetTable.GetCoveredPartitionID(Table.Function, SourcePartitionID);
		}

        /// <summary>
        /// Fills the "Target partition" panel.
        /// </summary>
        private void FillTargetPartitionPanel() {
            if (TargetPartitionID < 0 || TargetTable == null) {
                boxTargetPartition.Enabled = false;
                checkSplitTargetPartition.Visible = false;
                textLowerBound.Text = "(unknown)";
				textUpperBound.Text = "(unknown)";
                return;
            }

			boxTargetPartition.Enabled = true;

			var fn = TargetTable.PartitionScheme.Function;

			// Determining and displaying the Lower boundary:

			object lo = fn.GetBoundForPartition(TargetPartitionID, true);

			textLowerBound.Text = (lo == null) ? "(none)" :
						GenOptions.Inst.ValueToString(lo, fn.Parameter.SqlType, FormatType.Script);

			// Determining and displaying the Upper boundary:

			object hi = fn.GetBoundForPartition(TargetPartitionID, false);

			checkSplitTargetPartition.Visible = (hi == null);
			if (hi == null && checkSplitTargetPartition.Checked && checkSplitTargetPartition.Visible) {
				// The target partition is right-most and has no upper boundary.
				// Emulate splitting the right-most range to show the upper
				// boundary the target partition will have after the split.

				hi = Table.Function.GetBoundForPartition(SourcePartitionID, false);
			}
			textUpperBound.Text = (hi == null) ? "(none)" :
						GenOptions.Inst.ValueToString(hi, fn.Parameter.SqlType, FormatType.Script);
		}

		private void Form_HelpRequested(object sender, HelpEventArgs hlpevent) {
			HelpInvoker.Inst.ShowHelpTopic("ObjectActions/SwitchOff.htm");
		}

		private WizardStep Step {
			get {
				return _Step;
			}
			set {
				_Step = value;

				buttonBack.Enabled = (_Step != WizardStep.Partitions);

				switch (_Step) {
					case WizardStep.PartitionedTables:
						buttonOK.Text = "Execute";
						break;

					case WizardStep.HowDetach:
						buttonOK.Text = radioAsPartition.Checked ? "&Next" : "&Execute";
						break;

					default:
						buttonOK.Text = "&Next";
						break;
				}

				ShowPanel((int)_Step);

				switch (_Step) {
					case WizardStep.Partitions:
						Title = "Choose which partition to switch off";
						break;

					case WizardStep.HowDetach:
						Title = "Specify actions to be performed on the partition";
						break;

					case WizardStep.PartitionedTables:
						Title = "Select the target table";
						break;
				}
			}
		}

		/// <summary>
		/// Validates if user's input is permissible for current step.
		/// </summary>
		/// <returns>Returns true if the user's input is permissible.</returns>
		private bool MayIncStep() {
			switch (Step) {
				case WizardStep.Partitions:
					if (listPartitions.SelectedItems.Count == 0) {
						MessageBox.Show(
							"Choose which partition to switch off", ApplicationInfo.ProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Asterisk
						);
						listPartitions.Focus();
						return false;
					}

					// Checks whether it is not an empty partition.

					ListViewItem item = listPartitions.SelectedItems[0];

					if (item.SubItems[PARTITION_ROWS].Text == "0") {
						MessageBox.Show(
							"Since there are no records in the partition, "+
							"you cannot switch it off.",
							ApplicationInfo.ProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Asterisk
						);
						listPartitions.Focus();
						return false;
					}

					SourcePartitionID = listPartitions.SelectedIndices[0];
					break;

				case WizardStep.PartitionedTables:
					if (listPrtTables.CurrentRow < 0 || TargetTable == null) {
						MessageBox.Show("Specify the target table to switch into the partition.",
										ApplicationInfo.ProductName,
										MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						listPrtTables.Focus();
						return false;
					}

					string err = Table.CanSwitchPartitionTo(TargetTable);

					if (err.Length > 0) {
						MessageBox.Show(
							string.Format(
								"Cannot switch the partition to the {0} table, because {1}",
								TargetTable.FullName, err
							),
							ApplicationInfo.ProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Exclamation
						);
						listPrtTables.Focus();
						return false;
					}

					if (TargetPartitionID < 0) {
						MessageBox.Show(
							string.Format(
								"Cannot switch the partition to the {0} table, because there "+
								"is no partition with boundary values that fit within those "+
								"of the source partition.", TargetTable.FullName
							),
							ApplicationInfo.ProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Exclamation
						);
						return false;
					}

					TargetTable.GetPartitionsInfo(Db);
					PartitionInfo targetPartition = TargetTable.Partitions[TargetPartitionID];

					if (targetPartition.RowsCount > 0) {
						string targetbounds = TargetTable.PartitionScheme.GetCondition(
							TargetPartitionID, TargetTable.PartitioningColumn.Name
						);

						string msg = string.Format(
							"Since the partition # {0} of the {1} table with the range {2} "+
							"is not empty, you cannot switch data from the {3} table into it.",
							TargetPartitionID+1, TargetTable.FullName, targetbounds, Table.FullName
						);

						MessageBox.Show(
							msg, ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation
						);

						return false;
					}
					break;

				case WizardStep.HowDetach:
					if (radioSingleTable.Checked) {
						string newTable = textSingleTable.Text.Trim();
						if (newTable.Length == 0) {
							MessageBox.Show("Enter a name for the table that will be created.", ApplicationInfo.ProductName,
											MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							this.textSingleTable.Focus();
							return false;
						}

						targetTableKey = Db.ParseName(newTable);
						if (Db.Tables[targetTableKey.FullName] != null) {
							MessageBox.Show(string.Format("The {0} table already exists in the database.", newTable), ApplicationInfo.ProductName,
											MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.textSingleTable.Focus();
							return false;
						}
					} else if (radioSinglePartTable.Checked) {
						string tbl = textPartTable.Text;
						string fn = textFunctionName.Text.Trim();
						string sn = textSchemeName.Text.Trim();

						if (tbl.Length == 0) {
							MessageBox.Show("Enter a name for the table that will be created.", ApplicationInfo.ProductName,
											MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							this.textPartTable.Focus();
							return false;
						}

						if (fn.Length == 0) {
							MessageBox.Show("Name the partition function that will be used by the new table", ApplicationInfo.ProductName,
											MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							this.textFunctionName.Focus();
							return false;
						}

						if (sn.Length == 0) {
							MessageBox.Show("Name the partition scheme that will be used by the new table", ApplicationInfo.ProductName,
											MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							this.textSchemeName.Focus();
							return false;
						}

						targetTableKey = Db.ParseName(tbl);
						if (Db.Tables[targetTableKey.FullName] != null) {
							MessageBox.Show(string.Format("The {0} table already exists in the database.", tbl), ApplicationInfo.ProductName,
											MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.textPartTable.Focus();
							return false;
						}

						if (Db.Functions[fn] != null) {
							MessageBox.Show(string.Format("The {0} partition function already exists in the database.", fn), ApplicationInfo.ProductName,
											MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.textFunctionName.Focus();
							return false;
						}

						if (Db.Schemes[sn] != null) {
							MessageBox.Show(string.Format("The {0} partition scheme already exists in the database.", sn), ApplicationInfo.ProductName,
											MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							this.textSchemeName.Focus();
							return false;
						}
					}
					break;
			}

			return true;
		}

		private void IncStep() {
			switch (Step) {
				default:
					Step = Step + 1;
					break;
			}
		}

		private void buttonOK_Click(object sender, EventArgs e) {
			if (buttonOK.DialogResult == DialogResult.OK) {
				return;
			}

			if (!MayIncStep()) {
				return;
			}

			bool performSwitch = false;
			switch (Step) {
				case WizardStep.PartitionedTables:
					performSwitch = true;
					break;

				case WizardStep.HowDetach:
					performSwitch = !radioAsPartition.Checked;
					break;
			}

			if (performSwitch) {
				if (PerformSwitch()) {
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
				return;
			}

			IncStep();

			switch (Step) {
				case WizardStep.PartitionedTables:
					DetermineTargetTable();
					FillTargetPartitionPanel();
					break;
			}

			FocusFirstElement();
		}

		private void buttonBack_Click(object sender, EventArgs e) {
			switch (Step) {
				default:
					Step = Step - 1;
					break;
			}

			FocusFirstElement();
		}

		private void CreateTablesList() {
			listPrtTables.WholeRow = true;
			listPrtTables.RowHeight = 16;
			listPrtTables.HeaderHeight = 22;
			
			listPrtTables.Columns.Add(new TeldeRix.yoColumn("Partitioned Table", 190));
			listPrtTables.Columns.Add(new TeldeRix.yoColumn("Partitioning Key", 150));
			listPrtTables.Columns.Add(new TeldeRix.yoColumn("Data Type", 125));

            listPrtTables.EndInit();
        }

        /// <summary>
        /// Loads partitions info from the table.
        /// </summary>
        private void LoadPartitions() {
            listPartitions.Items.Clear();

            Table.GetPartitionsInfo(Db);

            ListViewItem[] items = new ListViewItem[Table.Partitions.Count];

			PartitionInfo info;
			PartitionScheme sch = (PartitionScheme)Table.Space;
			for (int i = 0; i < Table.Partitions.Count; i++) {
				info = Table.Partitions[i];

				items[i] = new ListViewItem(
					new string[]{
						(i+1).ToString(), sch.GetRange(i),
						sch.Filegroups[i], info.RowsCount.ToString()
					}
				);

				if (info.RowsCount == 0)
					items[i].ForeColor = Color.Gray;
			}

			listPartitions.Items.AddRange(items);
		}

		private void LoadPartitionedTables() {
			List<DbTable> tables = new List<DbTable>();

			foreach (DbTable t in Db.Tables.Values) {
				if (t.Partitioned && t != Table && t.PartitioningColumn.IsParametersEqual(Table.PartitioningColumn)) {
					tables.Add(t);
				}
			}

			CreateTablesList();
			listPrtTables.Clear();

			listPrtTables.EndInit();

			for(int i = 0; i < tables.Count; i++) {
			    DbTable table = tables[i];
			    
			    listPrtTables.AddRow(
			        table.FullName,
			        table.PartitioningColumn.Name,
			        table.PartitioningColumn.ParameterToString(false)
			    );
			}

            if (tables.Count > 0) {
                listPrtTables.CurrentRow = 0;
            } else {
                listPrtTables.CurrentRow = -1;
            }
		}
		
		private void listPartitions_DoubleClick(object sender, EventArgs e) {
            if (listPartitions.SelectedItems.Count <= 0) {
                return;
            }

            buttonOK_Click(buttonOK, new EventArgs());
        }

        /// <summary>
        /// Switches the partition according to selected alternative.
        /// </summary>
        private bool PerformSwitch() {
            switcher = new Switcher(Db, Table);
            SqlExEventHandler fh = new SqlExEventHandler(operator_Failed);
            switcher.Failed += fh;

            if (radioSinglePartTable.Checked) {
                switcher.SwitchOff(SourcePartitionID + 1, targetTableKey, textFunctionName.Text.Trim(), textSchemeName.Text.Trim());
            } else if (radioSingleTable.Checked) {
                switcher.SwitchOff(SourcePartitionID + 1, targetTableKey);
            } else if (radioAsPartition.Checked) {
                switcher.SwitchOff(SourcePartitionID + 1, TargetTable, TargetPartitionID + 1, checkSplitTargetPartition.Visible && checkSplitTargetPartition.Checked);
            } else if (radioDelete.Checked) {
                var res = MessageBox.Show(this,
                                          "Вы уверены, что хотите удалить данные секции ХХ?",
                                          ApplicationInfo.ProductName,
                                          MessageBoxButtons.YesNo,
                                          MessageBoxIcon.Question
                                         );

                if (res != DialogResult.Yes) {
                    switcher.Failed -= fh;
                    return false;
                }

                switcher.DropPartitionData(SourcePartitionID + 1);
            }

            switcher.Failed -= fh;
            return !switcher.WasError;
        }

        /// <summary>
        /// The handler of the Failed event of the operator.
        /// </summary>
        private void operator_Failed(object sender, SqlExEventArgs e) {
			string commands = string.Empty;

            if (switcher != null) {
                commands = commands + "--" + switcher.Description + Environment.NewLine;
            }

            commands = commands +

                       "--" + Table.FullName + Environment.NewLine +
                       Table.CreationScript + Environment.NewLine +

                       "--" + Table.PartitionScheme.Name + Environment.NewLine +
                       Table.PartitionScheme.CreationScript + Environment.NewLine +

                       "--" + Table.PartitionScheme.Function.Name + Environment.NewLine +
                       Table.PartitionScheme.Function.CreationScript;

            SqlErrorForm.Show(this, e.Info, commands);
        }

        /// <summary>
        /// The handler of the CheckedChanged event of the selection control
        /// in the "How to detach" panel.
        /// </summary>
        private void radioMode_CheckedChanged(object sender, EventArgs e) {
            RadioButton radio = (RadioButton)sender;

            if (!radio.Checked) {
                return;
            }

            bool enabled = radioSinglePartTable.Checked;

            this.labelPartTable.Enabled = enabled;
            this.textPartTable.Enabled = enabled;
            this.labelFunctionName.Enabled = enabled;
            this.labelSchemeName.Enabled = enabled;
            this.textFunctionName.Enabled = enabled;
            this.textSchemeName.Enabled = enabled;

            enabled = radioSingleTable.Checked;

            this.labelSingleTable.Enabled = enabled;
            this.textSingleTable.Enabled = enabled;

            buttonOK.Text = radioAsPartition.Checked ? "&Next" : "&Execute";
        }
        
	}
}
