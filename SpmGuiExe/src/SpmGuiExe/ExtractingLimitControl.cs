/*
 * Queries the minimum and maximum of one table column on a background thread and shows both values
 * in bold in a read-only rich text box, next to a button that starts or stops the query.
 * SetObjects and Initialize must be called before StartGettingLimits, because the worker and the
 * callbacks read Table, Parameter, Db and ctrlRanges. The worker runs the generated script and
 * passes its result back to the UI thread through Invoke into OnGetLimits. OnGetLimits updates the
 * display, pushes bounds to the regular range editor and caches the limits per table and column in
 * hashStates, so LoadState can show them again without a query. While a query runs, every control
 * in ControlledControls is disabled.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Data;

using SpmEngine;
using SpmEngine.Operators;
using static SpmGuiExe.Painting;

namespace SpmGuiExe
{
	/// <summary>
	/// Shows the minimum and maximum values of a partitioning column.
	/// </summary>
	internal class ExtractingLimitControl : System.Windows.Forms.UserControl
	{
		Database Db;
		DbTable Table;
		DbColumn Parameter;
		RangesControl ctrlRanges;

		public System.Windows.Forms.Control[] ControlledControls;
		/// <summary>
		/// Cached limits for one column; the Regular fields are only written when the ranges
		/// control was in regular mode at save time.
		/// </summary>
		class RangesStepState
		{
			public object LowerTableValue;
			public object UpperTableValue;
			public object RegularStart; 
			public int RegularMeasure; 
			public object RegularSize;
			public bool IsRegularRange;
		}
		/// <summary>
		/// Created on the first SaveState call and keyed by Table.FullName + "." + Parameter.Name;
		/// while it is null, LoadState returns false.
		/// </summary>
		Hashtable hashStates;


		public ExtractingLimitControl()
		{
			InitializeComponent();
			this.buttonControl.Click +=new EventHandler(buttonControl_Click);
		}

		public void SetObjects(DbTable table, DbColumn parameter)
		{
			Table = table;
			Parameter = parameter;
		}

		public void Initialize(Database db, RangesControl ctrlRanges)
		{
			this.ctrlRanges = ctrlRanges;
			Db = db;
		}

		/// <summary>
		/// Decides whether a button click stops the running query or starts a new one; it is set by
		/// StartGettingLimits and cleared by OnGetLimits or by a stop click.
		/// </summary>
		bool is_now_extracting;
		Thread thread_get_limits;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ExtractingLimitControl));
			this.buttonControl = new System.Windows.Forms.Button();
			this.labelLimitValues = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// buttonControl
			// 
			this.buttonControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonControl.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.buttonControl.Image = ((System.Drawing.Image)(resources.GetObject("buttonControl.Image")));
			this.buttonControl.Location = new System.Drawing.Point(365, 0);
			this.buttonControl.Name = "buttonControl";
			this.buttonControl.Size = new System.Drawing.Size(110, 23);
			this.buttonControl.TabIndex = 34;
			this.buttonControl.Text = "&Stop";
			// 
			// labelLimitValues
			// 
			this.labelLimitValues.BackColor = System.Drawing.SystemColors.Control;
			this.labelLimitValues.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.labelLimitValues.Location = new System.Drawing.Point(0, 0);
			this.labelLimitValues.Name = "labelLimitValues";
			this.labelLimitValues.ReadOnly = true;
			this.labelLimitValues.Size = new System.Drawing.Size(345, 30);
			this.labelLimitValues.TabIndex = 33;
			this.labelLimitValues.TabStop = false;
			this.labelLimitValues.Text = "";
			// 
			// ExtractingLimitControl
			// 
			this.Controls.Add(this.buttonControl);
			this.Controls.Add(this.labelLimitValues);
			this.Name = "ExtractingLimitControl";
			this.Size = new System.Drawing.Size(485, 30);
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.Button buttonControl;
		private System.Windows.Forms.RichTextBox labelLimitValues;
		private System.ComponentModel.Container components = null;

		private void buttonControl_Click(object sender, System.EventArgs e)
		{
			if(is_now_extracting)
			{
				// Stopping stores null limits for this column, so a later LoadState shows the
				// prompt text rather than older values.
				Db.CancelExecute();
				SetPageEnabled(true);
				this.buttonControl.Text = "Get &Extreme Values";
				SaveState(null, null);
				is_now_extracting = false;
			}
			else
			{
				StartGettingLimits();
			}
		}

		public void StartGettingLimits()
		{
			is_now_extracting = true;
			SetButtonVisible(true);
			this.buttonControl.Text = "&Stop";
			this.labelLimitValues.Text = "Searching minimum and maximum values for a partitioning column...";
			SetPageEnabled(false);

			thread_get_limits = new Thread(new ThreadStart(this.get_limits_func));
			// Any culture-dependent formatting done on this thread while the script is built
			// follows invariant rules, not the user's locale.
			thread_get_limits.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			thread_get_limits.Start();		
		}

	
		void get_limits_func()
		{
			ShortScripter scripter = new ShortScripter();
			string sqlLimit = scripter.GetLimitsScript(Table, this.Parameter, LimitType.MinMax);
			object dr = Db.ExecuteScriptReader(sqlLimit);
			// Invoke blocks the worker until OnGetLimits has run on the UI thread, which is
			// required because the handler touches controls.
			Invoke(new VoidDelResult(OnGetLimits), new object[] { dr });
		}


		private void OnGetLimits(object result)
		{
			thread_get_limits = null;
			is_now_extracting = false;
			SetButtonVisible(false);
			SetPageEnabled(true);

			// A failed query arrives as SqlErrorInfo instead of a reader. It is shown with the Get
			// Extreme Values button to try again, and nothing is saved, so any earlier cached state
			// for this column is kept.
			if(result is SqlErrorInfo)
			{	
				DisplayLimits(null, null);
				SqlErrorForm.Show(this, (SqlErrorInfo)result, string.Empty);
				return;
			}
		
			object min = null;
			object max = null;
			// The reader is disposed after its first row; an empty result returns here, so nothing
			// is displayed or cached.
			using(IDataReader dr = (IDataReader)result)
			{
				if(dr != null)
				{
					if(!dr.Read())
						return;
					min = dr["min"];
					max = dr["max"];
				}
			}

			DisplayLimits(min, max);
			
			// SQL MIN over no rows yields NULL, which arrives as DBNull; such a result is
			// displayed and saved but is not pushed as bounds.
			if(min != null && !(min is System.DBNull) && this.ctrlRanges.IsRegularRange)
			{
				this.ctrlRanges.controlRegularRange.SetBounds(min, max);
			}
			
			SaveState(min, max);
		}


		private void DisplayLimits(object lower, object upper)
		{			
			// hiding contol and set text
			if(lower == null || upper == null)
			{
				this.labelLimitValues.Text = string.Format("Click on the Get Extreme Values button to get minimum and maximum values for the {0} column", Parameter.Name);
				this.SetButtonVisible(true);
				this.buttonControl.Text = "Get &Extreme Values";

			}
			else
			{
				SetButtonVisible(false);
								
				string min = SpmEngine.GenOptions.Inst.ValueToString(lower, this.Parameter.SqlType,  FormatType.Display);
				string max = SpmEngine.GenOptions.Inst.ValueToString(upper, this.Parameter.SqlType,  FormatType.Display);
				string[] parts = new string[] 
				{ "Minimum table value: ", min, "\nMaximum table value: ", max };

				string label = parts[0] + parts[1] + parts[2] + parts[3];
				
				this.labelLimitValues.Text = label;

				// Only the two values are bolded: with min "5", characters 21 to 22 follow the
				// 21-character prefix; max runs from label.Length minus its own length to the end.
				this.labelLimitValues.SelectionStart = parts[0].Length;
				this.labelLimitValues.SelectionLength = parts[1].Length;
				this.labelLimitValues.SelectionFont = Fonts.Tahoma8Bold;

				this.labelLimitValues.SelectionStart = label.Length - parts[3].Length;
				this.labelLimitValues.SelectionLength = parts[3].Length;
				this.labelLimitValues.SelectionFont = Fonts.Tahoma8Bold;
			}
		}

		private void SetButtonVisible(bool visible)
		{
			this.buttonControl.Visible = visible;
			if(visible) // resize control
			{
				// With the designer layout this is 365 - 10 - 0 = 355, leaving a 10-pixel gap
				// before the button.
				this.labelLimitValues.Width = this.buttonControl.Left - 10 - this.labelLimitValues.Left;
			}
			else
			{
				this.labelLimitValues.Width = this.Width;
			}
		}

		void SetPageEnabled(bool enabled)
		{
			if(this.ControlledControls == null)
				return;
			foreach(Control c in ControlledControls)
				c.Enabled = enabled;
		}

		private void SaveState(object lower, object upper)
		{
			if(hashStates == null)
				hashStates = new Hashtable();

			string fname = Table.FullName + "." + Parameter.Name;
			RangesStepState state = hashStates[fname] as RangesStepState;
			if(state == null)
			{
				state = new RangesStepState();
				hashStates.Add(fname, state);
			}
			state.LowerTableValue = lower;
			state.UpperTableValue = upper;
			// When the range is not regular, the Regular fields keep whatever an earlier save
			// stored.
			state.IsRegularRange = ctrlRanges.IsRegularRange;
			
			// some values in regular range
			if(state.IsRegularRange)
			{
				state.RegularMeasure = this.ctrlRanges.controlRegularRange.Measure;
				state.RegularSize = this.ctrlRanges.controlRegularRange.SizeValue;
				state.RegularStart = this.ctrlRanges.controlRegularRange.StartValue;
			}

		}

		/// <summary>
		/// Restores only the displayed limits, not the regular range values; true means a cached
		/// entry existed for the current table and column.
		/// </summary>
		public bool LoadState()
		{
			if(this.hashStates == null)
				return false;
			string fname = Table.FullName + "." + Parameter.Name;
			RangesStepState state = hashStates[fname] as RangesStepState;
			if(state != null)
			{
				DisplayLimits(state.LowerTableValue, state.UpperTableValue);
				return true;
			}
			else
				return false;
		}

	}
}
