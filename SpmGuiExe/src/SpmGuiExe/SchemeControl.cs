/*
 * A two-column grid that pairs each range of a partition function with a filegroup and turns the
 * rows into a PartitionScheme. Initialize must run first to build the Range and Filegroup columns.
 * ApplyFunction then fills one row per range, and GetScheme reads the rows back, which needs a
 * function already stored by ApplyFunction.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpmEngine;
using TeldeRix;

namespace SpmGuiExe
{
	internal class SchemeControl : TeldeRix.yoGrid
	{
		public SchemeControl()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

		}

		#region Dispose

		// Clean up any resources being used.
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

		#endregion

		private System.ComponentModel.Container components = null;


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// SchemeControl
			// 
			this.Name = "SchemeControl";
			this.Size = new System.Drawing.Size(395, 190);
			this.ResumeLayout(false);

		}
		#endregion

		public void Initialize(Database db)
		{
			this.Columns.Clear();
			this.Columns.Add(new yoColumn("Range", 100));
			this.Columns.Add(new yoColumn("Filegroup", 80, EditType.ComboBox, true));

			// добавляем список файлгрупп в столбец
			string[] filegroups = new string[db.Filegroups.Count];
			for (int i=0; i<db.Filegroups.Count; i++)
				filegroups[i] = db.Filegroups[i].Name;

			this.BeginInit();

			// The filegroup names become the combo choices of column 1; they are set between
			// BeginInit and EndInit.
			this.Columns[1].ComboItems = filegroups;
			
			this.EndInit();
		}

		public void ApplyFunction(PartitionFunction function, string defaultFilegroup)
		{
			_Function = function;
			StringCollection ranges = function.GetRanges();
			this.BeginInit();
			this.Clear();
			this.EndInit();

			// Every row starts with defaultFilegroup. Afterwards the Range column is sized to the
			// width left over by the Filegroup column and a 10-pixel margin.
			for (int i=0; i<ranges.Count; i++)
			{
				object[] row = new object[2];
				row[0] = ranges[i];
				row[1] = defaultFilegroup;
				this.AddRow(row);
			}
			// выравниваем ширину
			this.AutoWidth(0, this.Width - this.Columns[1].Width - 10);
		}


		public PartitionScheme GetScheme(string functionName, string schemeName)
		{
			// Filegroups are appended in row order, so row i's filegroup pairs with range i. The
			// scheme receives a left-aligned clone of the function under functionName.
			PartitionScheme sch = new PartitionScheme(schemeName, _Function.CloneWithLeftAligning(functionName));
			for (int i=0; i<this.RowCount; i++)
			{
				sch.Filegroups.Add(this[i, 1].Text);
			}
			return sch;
		}


		#region Vars

		private PartitionFunction _Function;

		#endregion
	}
}
