/*
 * Collects a new boundary value for one partition of a partition function and, for each partition
 * scheme that uses that function, a filegroup for the new partition, then runs the split on a
 * worker thread. The constructor resolves the function from a function, scheme or table, gathers
 * the schemes whose Function is the same object, builds the bound editor and filegroup chooser,
 * and draws a preview diagram. The OK button parses and checks the input, fills Filegroups in step
 * with Schemes, and starts DoIt. DoIt reports back to the UI thread through Invoke, to OnSuccess
 * or OnFail; Cancel aborts and joins a worker that is still running.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

using SpmEngine;
using SpmEngine.Operators;

using CommonUI;
using TeldeRix;

namespace SpmGuiExe
{
	internal class SplitRangeForm : TemplateForm
	{
		private readonly Database Db;
		private readonly PartitionFunction Function;

		private readonly int PartitionID;
		/// <summary>
		/// Set on the UI thread in buttonOK_Click before the worker starts, then read by DoIt on
		/// the worker.
		/// </summary>
		private IComparable NewBound;

		private readonly InputFormat boundInputFormat;

		/// <summary>
		/// Filegroups[i] is the filegroup chosen for Schemes[i], so both must keep the same order
		/// and length.
		/// </summary>
		private readonly List<PartitionScheme> Schemes;
		private readonly string[] Filegroups;

		/// <summary>
		/// Non-null while a worker may still be running; OnFail and OnSuccess reset it so Cancel
		/// does not abort a finished thread.
		/// </summary>
		private Thread thread;

		#region Controls

		/// <summary>
		/// Either a DateTimePicker or a TextBox, created at runtime and placed over the hidden
		/// textBound.
		/// </summary>
		private Control boxBound;

		private RangeSplitter rangeSplitter;

		private SplitRangeReflector reflector;

		/// <summary>
		/// Created only when more than one scheme uses the function; otherwise it stays null.
		/// </summary>
		private yoGrid grid;
		private Button buttonOK;
		private Button buttonCancel;
		private TextBox textBound;
		private ComboBox comboFgs;
		private Label labelFgs;
		private TextBox labelRange;
		private Label labelActionDescription;
		private Label labelNewBound;

		private PictureBox picBox;

		private System.ComponentModel.Container components = null;

		#endregion

		#region Startup control code

		public SplitRangeForm(Database db, TopDbObject dbObject, int PartitionID)
		{
			this.Db = db;

			if(dbObject == null)
				throw new System.NullReferenceException("dbObject");

			if(dbObject is PartitionFunction)
				this.Function = (PartitionFunction)dbObject;
			else if(dbObject is PartitionScheme)
				this.Function = ((PartitionScheme)dbObject).Function;
			else if(dbObject is DbTable)
				this.Function = ((DbTable)dbObject).Function;
			else
				throw new System.ArgumentException(dbObject.GetType().ToString());  

			boundInputFormat = InputProcessing.GetInputFormat(Function.Parameter.SqlType);

			// PartitionID may equal Bounds.Count because n boundaries give n+1 partitions; with 3
			// bounds, IDs 0 to 3 pass and 4 is rejected.
			if(PartitionID < 0 || PartitionID > Function.Bounds.Count)
				throw new System.ArgumentException(
                    string.Format("bounds count={0}, PartitionID={1}", 
                    Function.Bounds.Count, PartitionID)
                );

			this.PartitionID = PartitionID;

			this.Schemes = new List<PartitionScheme>();
			foreach(PartitionScheme schema in Db.Schemes.Values)
				if(schema.Function == this.Function)
					Schemes.Add(schema);

			this.Filegroups = new string[Schemes.Count];

			InitializeComponent();
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;

			// CreateFgManager needs boxBound.Bottom when no scheme exists, and DrawDiagram reads
			// comboFgs or the grid, so this order matters.
			CreateBoxBound();
			CreateFgManager();

			labelRange.Text = Function.GetConditionForPartition(this.PartitionID);

			LinkHandlers ();
			Initialize();
			DrawDiagram();
		}

		/// <summary>
		/// With no scheme the preview shows the function alone; with one it uses the combo's
		/// filegroup; with several it shows the scheme in the grid's current row and that row's
		/// filegroup cell.
		/// </summary>
		private void DrawDiagram()
		{
			if(Schemes == null || Schemes.Count == 0)
				reflector = new SplitRangeReflector(Db, Function, PartitionID);

			if(Schemes.Count == 1)
			{
				reflector = new SplitRangeReflector(Db, Schemes[0], PartitionID);
				reflector.NewFg = comboFgs.Text;
			}
			else if(Schemes.Count > 1 && grid.CurrentRow >= 0)
			{
				reflector = new SplitRangeReflector(Db, Schemes[grid.CurrentRow], PartitionID);
				reflector.NewFg = grid[grid.CurrentRow, 1].Text;
			}

			// The settings go in before BackImage is read so the image fits the picture box and
			// font.
			reflector.SetSettings(picBox.Size, this.Font);
			picBox.Image = reflector.BackImage;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		private void InitializeComponent()
		{
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelRange = new System.Windows.Forms.TextBox();
            this.textBound = new System.Windows.Forms.TextBox();
            this.comboFgs = new System.Windows.Forms.ComboBox();
            this.labelFgs = new System.Windows.Forms.Label();
            this.labelActionDescription = new System.Windows.Forms.Label();
            this.labelNewBound = new System.Windows.Forms.Label();
            this.picBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picBox)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(157, 325);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 6;
            this.buttonOK.Text = "Split Range";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(242, 325);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.Text = "Cancel";
            // 
            // labelRange
            // 
            this.labelRange.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelRange.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelRange.Location = new System.Drawing.Point(20, 130);
            this.labelRange.Multiline = true;
            this.labelRange.Name = "labelRange";
            this.labelRange.ReadOnly = true;
            this.labelRange.Size = new System.Drawing.Size(297, 30);
            this.labelRange.TabIndex = 1;
            this.labelRange.TabStop = false;
            // 
            // textBound
            // 
            this.textBound.Location = new System.Drawing.Point(20, 183);
            this.textBound.Name = "textBound";
            this.textBound.Size = new System.Drawing.Size(170, 21);
            this.textBound.TabIndex = 3;
            this.textBound.Visible = false;
            // 
            // comboFgs
            // 
            this.comboFgs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFgs.Location = new System.Drawing.Point(20, 248);
            this.comboFgs.Name = "comboFgs";
            this.comboFgs.Size = new System.Drawing.Size(170, 21);
            this.comboFgs.TabIndex = 5;
            // 
            // labelFgs
            // 
            this.labelFgs.Location = new System.Drawing.Point(20, 218);
            this.labelFgs.Name = "labelFgs";
            this.labelFgs.Size = new System.Drawing.Size(297, 30);
            this.labelFgs.TabIndex = 4;
            this.labelFgs.Text = "Select the filegroup to hold the new partition:";
            // 
            // labelActionDescription
            // 
            this.labelActionDescription.AutoSize = true;
            this.labelActionDescription.Location = new System.Drawing.Point(20, 113);
            this.labelActionDescription.Name = "labelActionDescription";
            this.labelActionDescription.Size = new System.Drawing.Size(162, 13);
            this.labelActionDescription.TabIndex = 0;
            this.labelActionDescription.Text = "You are going to split the range:";
            // 
            // labelNewBound
            // 
            this.labelNewBound.AutoSize = true;
            this.labelNewBound.Location = new System.Drawing.Point(20, 167);
            this.labelNewBound.Name = "labelNewBound";
            this.labelNewBound.Size = new System.Drawing.Size(153, 13);
            this.labelNewBound.TabIndex = 2;
            this.labelNewBound.Text = "Enter the new boundary value";
            // 
            // picBox
            // 
            this.picBox.Location = new System.Drawing.Point(0, 35);
            this.picBox.Name = "picBox";
            this.picBox.Size = new System.Drawing.Size(336, 62);
            this.picBox.TabIndex = 8;
            this.picBox.TabStop = false;
            // 
            // SplitRangeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(334, 361);
            this.Controls.Add(this.picBox);
            this.Controls.Add(this.textBound);
            this.Controls.Add(this.comboFgs);
            this.Controls.Add(this.labelActionDescription);
            this.Controls.Add(this.labelFgs);
            this.Controls.Add(this.labelRange);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelNewBound);
            this.Name = "SplitRangeForm";
            this.ShowIcon = false;
            this.Text = "Split Range";
            this.Title = "Split Range";
            ((System.ComponentModel.ISupportInitialize)(this.picBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}


		#endregion

		#region Link handlers

		private void LinkHandlers ()
		{
			comboFgs.SelectedIndexChanged += new EventHandler (comboFgs_SelectedIndexChanged);

			buttonOK.Click += new EventHandler(buttonOK_Click);
			buttonCancel.Click += new EventHandler(buttonCancel_Click);

			HelpRequested += new HelpEventHandler (Form_HelpRequested);
		}

		/// <summary>
		/// The reflector is kept and only its new filegroup changes, so the image is refreshed
		/// without rebuilding it.
		/// </summary>
		private void comboFgs_SelectedIndexChanged(object sender, EventArgs e)
		{
			reflector.NewFg = comboFgs.Text;
			picBox.Image = reflector.BackImage;
		}

		#endregion

		#region

		private void Form_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			HelpInvoker.Inst.ShowHelpTopic("ObjectActions/Split.htm");
		}

		/// <summary>
		/// The editor is prefilled with the bound that GetBoundForPartition returns for true, or
		/// for false when the first is null.
		/// </summary>
		private void CreateBoxBound ()
		{
			// the boundary value for this range
			object boundValue = 
                Function.GetBoundForPartition(PartitionID, true);

			// or for next
			if(boundValue == null)
				boundValue = 
                    Function.GetBoundForPartition(PartitionID, false);

			switch(Function.Parameter.SqlType)
			{
				// Date types get a picker; every other type gets a text box whose keys are
				// filtered by textBound_KeyPress.
				case SqlDataType.SmallDateTime:
                case SqlDataType.DateTime:
				{
					DateTimePicker pk = new DateTimePicker();
					pk.CustomFormat = GenOptions.Inst.DateTimeFormat;
					pk.Format = DateTimePickerFormat.Custom;

					// A SmallDateTime parameter keeps to its range; a DateTime one keeps the
					// picker's own limits.
					if(Function.Parameter.SqlType == SqlDataType.SmallDateTime)
					{
						pk.MaxDate = new DateTime (2078,12,31);
						pk.MinDate = new DateTime (1900,1,1);
					}

					// The cast assumes a date-typed function returns its bounds as DateTime.
					if(boundValue != null)
						pk.Value = (DateTime)boundValue;
					else
						pk.Value = DateTime.Today;

					boxBound = pk;
					break;
				}
				default:
				{
					TextBox tb = new TextBox();
					tb.MaxLength = 
                        InputProcessing.GetMaxLength(Function.Parameter);

					if(boundValue != null)
						tb.Text = GenOptions.Inst.ValueToString(boundValue, Function.Parameter.SqlType, FormatType.Input);
					tb.KeyPress += new KeyPressEventHandler(textBound_KeyPress);
					boxBound = tb;
					break;
				}
			}

			// The new control takes the hidden textBound's place and tab position; textBound
			// itself stays invisible.
			boxBound.Bounds = textBound.Bounds;
			boxBound.TabIndex = textBound.TabIndex;

			Controls.Add(boxBound);
			boxBound.BringToFront();
		}

		private void CreateFgManager ()
		{
			if(Schemes.Count == 0)
			{
				labelFgs.Visible = false;
				comboFgs.Visible = false;
				// The form shrinks so its last visible control ends 20 pixels above the BOTTOMH
				// area; with Height 400, BOTTOMH 60 and Bottom 204, freeH is 116 and Height
				// becomes 284.
				int freeH = Height - BOTTOMH - boxBound.Bottom - 20;
				Height -= freeH;	
					
				return;
			}
			else 
			{
				string[] Fgs = new string[Db.Filegroups.Count];
				for(int i=0; i<Db.Filegroups.Count ; i++)
					Fgs[i] = Db.Filegroups[i].Name;

				if(Schemes.Count == 1)
				{
					comboFgs.Items.AddRange(Fgs);
					// The scheme's current filegroup for this partition is preselected.
					comboFgs.Text = Schemes[0].Filegroups[PartitionID];
					
					int freeH = Height - BOTTOMH - comboFgs.Bottom - 20;
					Height -= freeH;
				}
				else
				{
					comboFgs.Visible = false;

					grid = new yoGrid();
					grid.CurCellChanged += new EventHandler(grid_CurCellChanged);
					grid.CellTextChanged += new CellEventHandler(grid_CellTextChanged);
					// The form grows by one row height for each scheme beyond the first.
					Height += grid.RowHeight*(Schemes.Count-1);

					int h = Height - BOTTOMH - comboFgs.Top - 20;
					int w = buttonCancel.Right - comboFgs.Left;
					grid.Bounds = new Rectangle(comboFgs.Location, new Size(w, h));
					grid.TabIndex = comboFgs.TabIndex;

					grid.Columns.Add(new yoColumn("Scheme", 200));
					yoColumn fgCol = new yoColumn("Filegroup", 150, EditType.ComboBoxList, true); 
					grid.Columns.Add(fgCol);
					fgCol.DockFill = true;
					fgCol.ComboItems = Fgs;
					grid.Clear();

					grid.EndInit();

					for(int i=0; i<Schemes.Count; i++)
					{
						PartitionScheme sch = Schemes[i];
						// Row i matches Schemes[i]; DrawDiagram and buttonOK_Click both rely on
						// that when they index the grid by row.
						grid.AddRow(sch.Name, sch.Filegroups[PartitionID]);
					}

					Controls.Add(grid);
				}
			}
		}

		/// <summary>
		/// Editing a cell or moving to another row can change the scheme or filegroup shown, so the
		/// whole preview is rebuilt.
		/// </summary>
		private void grid_CellTextChanged(object sender, CellEventArgs e)
		{
			DrawDiagram();
		}

		private void grid_CurCellChanged(object sender, EventArgs e)
		{
			DrawDiagram();
		}

		private void textBound_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Setting Handled drops any key that CanPass rejects for the parameter's input format.
			e.Handled = !InputProcessing.CanPass(e.KeyChar, boundInputFormat);
		}

		#endregion

		#region Split Range code

		private void buttonOK_Click(object sender, EventArgs e)
		{
			string errMessage;
			NewBound = InputProcessing.ParseInput (boxBound, Function.Parameter.SqlType, out errMessage);
			
			// A non-empty errMessage means parsing failed, and the form stays open for correction.
			if(errMessage.Length > 0)
			{
				MessageBox.Show(
                    errMessage, 
					ApplicationInfo.ProductName, 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Hand
                );
				return;
			}

			if(!Function.IsValidNewBoundForRange(PartitionID, NewBound))
			{
				// The condition is shown with x as the placeholder for the entered value.
				MessageBox.Show(
                    "Enter the value that meets the criteria " + Function.GetConditionForPartition(PartitionID, true, "x", false),
                    ApplicationInfo.ProductName, 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Exclamation
                );
				return;
			}

			// With no scheme the array is empty, so the check loop below does nothing and the
			// split runs without filegroups.
			switch(Schemes.Count)
			{
				case 1:
					Filegroups[0] = comboFgs.Text;
					break;
				case 0:
					break;	
				default:
                    for(int i=0; i<Schemes.Count; i++)
                    {
                        Filegroups[i] = grid[i,1].Text;
                    }
					break;
			}

			for(int i=0; i<Schemes.Count; i++)
			{
				if(Filegroups[i] == null || Filegroups[i].Length == 0)
				{
					MessageBox.Show("Specify which filegroup should hold the new partition.", 
                        ApplicationInfo.ProductName, 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Asterisk);
					return;
				}
			}

			// OK stays disabled so a second split cannot start while the worker runs; OnFail
			// enables it again.
			buttonOK.Enabled = false;
			thread = new Thread (new ThreadStart (DoIt));
			// Culture-sensitive formatting on the worker then uses the invariant culture instead
			// of the user's.
			thread.CurrentCulture = CultureInfo.InvariantCulture;
			thread.Start ();
		}

		/// <summary>
		/// A running worker is aborted and waited for before the dialog closes, so no later Invoke
		/// reaches a closed form.
		/// </summary>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			if(thread != null)
			{
				thread.Abort ();
				thread.Join ();
			}

			DialogResult = DialogResult.Cancel;
			Close ();
		}

		/// <summary>
		/// Runs on the worker thread. Failed is subscribed only for the duration of SplitRange, and
		/// success is reported only when WasError is false.
		/// </summary>
		private void DoIt()
		{
			rangeSplitter = new RangeSplitter(Db, Function, Schemes, Filegroups);
			
			SqlExEventHandler del = new SqlExEventHandler(operator_Failed);
			rangeSplitter.Failed += del;
			rangeSplitter.SplitRange(PartitionID, NewBound);
			rangeSplitter.Failed -= del;

			if(!rangeSplitter.WasError)
				Invoke(new VoidDel(OnSuccess));
		}

		private void operator_Failed(object sender, SqlExEventArgs e)
		{
			// Failed arrives on the worker thread, so OnFail is marshalled to the UI thread and
			// the worker waits until it returns.
			Invoke(new VoidDelSqlError(OnFail), new object[]{e.Info});
		}

		private void OnFail(SqlErrorInfo errorInfo)
		{
			// The worker is finished, so Cancel must not abort or join it, and OK may try again.
			thread = null;
			buttonOK.Enabled = true;

			// The error form receives the splitter's description as a comment line, the function's
			// creation script, and then each scheme's name as a comment followed by its creation
			// script.
			string additionalInformation = string.Empty;

			if(rangeSplitter != null)
				additionalInformation += "--" + this.rangeSplitter.Description + Environment.NewLine;

			additionalInformation += this.Function.CreationScript + Environment.NewLine;
			foreach(PartitionScheme schema in this.Schemes)
			{
				additionalInformation += "--" + schema.Name + Environment.NewLine;
				additionalInformation += schema.CreationScript;
			}

			SqlErrorForm.Show(this, errorInfo, additionalInformation);
		}

		private void OnSuccess()
		{
			// Cleared first so the Close that follows does not try to abort this thread.
			thread = null;
			DialogResult = DialogResult.OK;
			Close ();
		}

		#endregion
	}
}
