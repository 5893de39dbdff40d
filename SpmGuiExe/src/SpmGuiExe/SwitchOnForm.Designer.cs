#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpmEngine;
using SpmEngine.Operators;
using CommonUI;
using System.Drawing;
using System.Diagnostics;

#endregion

namespace SpmGuiExe
{
	internal partial class SwitchOnForm
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button buttonBack;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Panel panelPartitions;
		private System.Windows.Forms.Panel panelTables;
		private System.Windows.Forms.Label labelSelectPartition;
		private System.Windows.Forms.ListView listPartitions;
		private System.Windows.Forms.ColumnHeader columnNumber;
		private System.Windows.Forms.ColumnHeader columnRange;
		private System.Windows.Forms.ColumnHeader columnFilegroup;
		private System.Windows.Forms.ColumnHeader columnRows;
		private LinkLabel labelRecomendation;
		private System.Windows.Forms.Label labelTables;
		private System.Windows.Forms.ListView listTables;
		private System.Windows.Forms.Panel boxColorPartition;
		private System.Windows.Forms.ColumnHeader colTable;
		private System.Windows.Forms.ColumnHeader colFilegroup;
		private System.Windows.Forms.ColumnHeader colRows;
		private Label labelPartitionsComment;
		private Button buttonCancel;


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.buttonBack = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelPartitions = new System.Windows.Forms.Panel();
            this.labelPartitionsComment = new System.Windows.Forms.Label();
            this.boxColorPartition = new System.Windows.Forms.Panel();
            this.labelSelectPartition = new System.Windows.Forms.Label();
            this.listPartitions = new System.Windows.Forms.ListView();
            this.columnNumber = new System.Windows.Forms.ColumnHeader();
            this.columnRange = new System.Windows.Forms.ColumnHeader();
            this.columnFilegroup = new System.Windows.Forms.ColumnHeader();
            this.columnRows = new System.Windows.Forms.ColumnHeader();
            this.panelTables = new System.Windows.Forms.Panel();
            this.labelRecomendation = new System.Windows.Forms.LinkLabel();
            this.labelTables = new System.Windows.Forms.Label();
            this.listTables = new System.Windows.Forms.ListView();
            this.colTable = new System.Windows.Forms.ColumnHeader();
            this.colFilegroup = new System.Windows.Forms.ColumnHeader();
            this.colRows = new System.Windows.Forms.ColumnHeader();
            this.panelPartitions.SuspendLayout();
            this.panelTables.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonBack.Location = new System.Drawing.Point(275, 370);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(75, 27);
            this.buttonBack.TabIndex = 1;
            this.buttonBack.Text = "&Back";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(350, 370);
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
            this.buttonCancel.Location = new System.Drawing.Point(435, 370);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 27);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            // 
            // panelPartitions
            // 
            this.panelPartitions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.panelPartitions.Controls.Add(this.labelPartitionsComment);
            this.panelPartitions.Controls.Add(this.boxColorPartition);
            this.panelPartitions.Controls.Add(this.labelSelectPartition);
            this.panelPartitions.Controls.Add(this.listPartitions);
            this.panelPartitions.Location = new System.Drawing.Point(0, 40);
            this.panelPartitions.Name = "panelPartitions";
            this.panelPartitions.Size = new System.Drawing.Size(525, 311);
            this.panelPartitions.TabIndex = 0;
            // 
            // labelPartitionsComment
            // 
            this.labelPartitionsComment.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelPartitionsComment.AutoSize = true;
            this.labelPartitionsComment.Location = new System.Drawing.Point(38, 294);
            this.labelPartitionsComment.Name = "labelPartitionsComment";
            this.labelPartitionsComment.Size = new System.Drawing.Size(233, 13);
            this.labelPartitionsComment.TabIndex = 6;
            this.labelPartitionsComment.Text = "Partitions in which the data cannot be switched";
            // 
            // boxColorPartition
            // 
            this.boxColorPartition.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.boxColorPartition.Location = new System.Drawing.Point(25, 296);
            this.boxColorPartition.Name = "boxColorPartition";
            this.boxColorPartition.Size = new System.Drawing.Size(10, 10);
            this.boxColorPartition.TabIndex = 5;
            // 
            // labelSelectPartition
            // 
            this.labelSelectPartition.Location = new System.Drawing.Point(25, 30);
            this.labelSelectPartition.Name = "labelSelectPartition";
            this.labelSelectPartition.Size = new System.Drawing.Size(475, 15);
            this.labelSelectPartition.TabIndex = 1;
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
            this.listPartitions.Location = new System.Drawing.Point(25, 48);
            this.listPartitions.MultiSelect = false;
            this.listPartitions.Name = "listPartitions";
            this.listPartitions.Size = new System.Drawing.Size(475, 242);
            this.listPartitions.TabIndex = 2;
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
            // panelTables
            // 
            this.panelTables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelTables.Controls.Add(this.labelRecomendation);
            this.panelTables.Controls.Add(this.labelTables);
            this.panelTables.Controls.Add(this.listTables);
            this.panelTables.Location = new System.Drawing.Point(0, 40);
            this.panelTables.Name = "panelTables";
            this.panelTables.Size = new System.Drawing.Size(525, 315);
            this.panelTables.TabIndex = 0;
            // 
            // labelRecomendation
            // 
            this.labelRecomendation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelRecomendation.LinkArea = new System.Windows.Forms.LinkArea(98, 8);
            this.labelRecomendation.Location = new System.Drawing.Point(60, 250);
            this.labelRecomendation.Name = "labelRecomendation";
            this.labelRecomendation.Size = new System.Drawing.Size(365, 45);
            this.labelRecomendation.TabIndex = 1;
            this.labelRecomendation.Text = "---";
            this.labelRecomendation.UseCompatibleTextRendering = true;
            // 
            // labelTables
            // 
            this.labelTables.Location = new System.Drawing.Point(25, 30);
            this.labelTables.Name = "labelTables";
            this.labelTables.Size = new System.Drawing.Size(475, 15);
            this.labelTables.TabIndex = 2;
            this.labelTables.Text = "---";
            // 
            // listTables
            // 
            this.listTables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listTables.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTable,
            this.colFilegroup,
            this.colRows});
            this.listTables.FullRowSelect = true;
            this.listTables.GridLines = true;
            this.listTables.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listTables.HideSelection = false;
            this.listTables.Location = new System.Drawing.Point(25, 48);
            this.listTables.MultiSelect = false;
            this.listTables.Name = "listTables";
            this.listTables.Size = new System.Drawing.Size(475, 187);
            this.listTables.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listTables.TabIndex = 3;
            this.listTables.UseCompatibleStateImageBehavior = false;
            this.listTables.View = System.Windows.Forms.View.Details;
            // 
            // colTable
            // 
            this.colTable.Text = "Table";
            this.colTable.Width = 238;
            // 
            // colFilegroup
            // 
            this.colFilegroup.Text = "Filegroup";
            this.colFilegroup.Width = 124;
            // 
            // colRows
            // 
            this.colRows.Text = "Rows";
            // 
            // SwitchOnForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(524, 408);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.panelTables);
            this.Controls.Add(this.panelPartitions);
            this.MinimumSize = new System.Drawing.Size(440, 295);
            this.Name = "SwitchOnForm";
            this.Text = "Switch Data in";
            this.panelPartitions.ResumeLayout(false);
            this.panelPartitions.PerformLayout();
            this.panelTables.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
