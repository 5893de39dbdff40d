/*
 * A WinForms user control for entering an evenly spaced range of partition bounds for one column:
 * a start value, a partition size and a partition count, with a read-only finish value computed
 * from them. SetParameterType must be called first. It stores the column, picks input rules by SQL
 * type, builds the start editor and fills in defaults. Edits to the count, size, unit or start
 * recalculate the finish through get_upper_bound and raise RangeChanged. GetBounds returns count +
 * 1 bounds, and SetBounds fills the inputs from a known lower and upper value.
 */
namespace SpmGuiExe {
	using System;
	using System.Windows.Forms;
	using SpmEngine;

	internal class RegularRangeControl : System.Windows.Forms.UserControl {
		private const int YSTEP = 25;
		public event System.EventHandler RangeChanged;
		/// <summary>
		/// The numeric values match the item order of comboDatePeriod, so a SelectedIndex converts
		/// directly to a TimeMeasure and back.
		/// </summary>
		private enum TimeMeasure : int {
			Minutes = 0x0,
			Hours = 0x1,
			Days = 0x2,
			Weeks = 0x3,
			Months = 0x4,
			Years = 0x5,
		} // TimeMeasure

		/// <summary>
		/// Key filter for textSize: whole numbers for integer and date columns, fractional numbers
		/// for floating and decimal columns.
		/// </summary>
		private InputFormat formatSize;
		/// <summary>
		/// Key filter for a text-box start editor, taken from the column's SQL type.
		/// </summary>
		private InputFormat formatStart;
		private SpmEngine.DbColumn Parameter;
		/// <summary>
		/// True for DateTime and SmallDateTime columns. It decides whether textStart is a
		/// DateTimePicker and whether sizes are counted in time units.
		/// </summary>
		private bool IsDateEdited;
		/// <summary>
		/// Created at run time by CreateControls, either as a DateTimePicker or as a TextBox, so
		/// readers cast it by IsDateEdited.
		/// </summary>
		private System.Windows.Forms.Control textStart;
		/// <summary>
		/// Reused by GetBounds between calls, and cleared rather than recreated.
		/// </summary>
		private SpmEngine.BoundsContainer _Bounds;
		private System.Windows.Forms.Label labelStart;
		private System.Windows.Forms.Label labelFinish;
		private System.Windows.Forms.TextBox textFinish;
		private System.Windows.Forms.Label labelSize;
		private System.Windows.Forms.Label labelCount;
		private System.Windows.Forms.ComboBox comboDatePeriod;
		private System.Windows.Forms.TextBox textCount;
		private System.Windows.Forms.TextBox textSize;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Set while code fills several inputs at once, so their change events do not each
		/// recompute the finish and raise RangeChanged.
		/// </summary>
		private bool dont_raise_rangeChanged;

		public RegularRangeControl() {
			InitializeComponent();
			// Set before LinkHandlers so it raises no range_Changed. At this point Parameter is
			// still null, and CalculateFinish would fail on it.
			comboDatePeriod.SelectedIndex = (int)TimeMeasure.Months; // default months
			LinkHandlers();
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
	
			base.Dispose(disposing);
		}

		/// <summary>
		/// Rows sit at y 0, 25, 50 and 75 for size, count, start and finish. The start row's editor
		/// is added later by CreateControls.
		/// </summary>
		private void InitializeComponent() {
			this.labelStart = new System.Windows.Forms.Label();
			this.labelFinish = new System.Windows.Forms.Label();
			this.textSize = new System.Windows.Forms.TextBox();
			this.textCount = new System.Windows.Forms.TextBox();
			this.comboDatePeriod = new System.Windows.Forms.ComboBox();
			this.textFinish = new System.Windows.Forms.TextBox();
			this.labelSize = new System.Windows.Forms.Label();
			this.labelCount = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelStart
			// 
			this.labelStart.AutoSize = true;
			this.labelStart.Location = new System.Drawing.Point(51, 53);
			this.labelStart.Name = "labelStart";
			this.labelStart.Size = new System.Drawing.Size(35, 13);
			this.labelStart.TabIndex = 5;
			this.labelStart.Text = "S&tart:";
			// 
			// labelFinish
			// 
			this.labelFinish.AutoSize = true;
			this.labelFinish.Location = new System.Drawing.Point(48, 78);
			this.labelFinish.Name = "labelFinish";
			this.labelFinish.Size = new System.Drawing.Size(38, 13);
			this.labelFinish.TabIndex = 7;
			this.labelFinish.Text = "&Finish:";
			// 
			// textSize
			// 
			this.textSize.Location = new System.Drawing.Point(90, 0);
			this.textSize.Name = "textSize";
			this.textSize.Size = new System.Drawing.Size(55, 21);
			this.textSize.TabIndex = 1;
			// 
			// textCount
			// 
			this.textCount.Location = new System.Drawing.Point(90, 25);
			this.textCount.MaxLength = 3;
			this.textCount.Name = "textCount";
			this.textCount.Size = new System.Drawing.Size(155, 21);
			this.textCount.TabIndex = 4;
			// 
			// comboDatePeriod
			// 
			this.comboDatePeriod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboDatePeriod.Items.AddRange(new object[] {
																"minutes",
																"hours",
																"days",
																"weeks",
																"months",
																"years"});
			this.comboDatePeriod.Location = new System.Drawing.Point(150, 0);
			this.comboDatePeriod.Name = "comboDatePeriod";
			this.comboDatePeriod.Size = new System.Drawing.Size(95, 21);
			this.comboDatePeriod.TabIndex = 2;
			this.comboDatePeriod.Visible = false;
			// 
			// textFinish
			// 
			this.textFinish.Location = new System.Drawing.Point(90, 75);
			this.textFinish.Name = "textFinish";
			this.textFinish.ReadOnly = true;
			this.textFinish.Size = new System.Drawing.Size(155, 21);
			this.textFinish.TabIndex = 8;
			// 
			// labelSize
			// 
			this.labelSize.AutoSize = true;
			this.labelSize.Location = new System.Drawing.Point(14, 3);
			this.labelSize.Name = "labelSize";
			this.labelSize.Size = new System.Drawing.Size(72, 13);
			this.labelSize.TabIndex = 0;
			this.labelSize.Text = "Partition &size:";
			// 
			// labelCount
			// 
			this.labelCount.AutoSize = true;
			this.labelCount.Location = new System.Drawing.Point(0, 28);
			this.labelCount.Name = "labelCount";
			this.labelCount.Size = new System.Drawing.Size(86, 13);
			this.labelCount.TabIndex = 3;
			this.labelCount.Text = "Partitions &count:";
			// 
			// RegularRangeControl
			// 
			this.Controls.Add(this.textFinish);
			this.Controls.Add(this.comboDatePeriod);
			this.Controls.Add(this.textSize);
			this.Controls.Add(this.labelStart);
			this.Controls.Add(this.labelFinish);
			this.Controls.Add(this.textCount);
			this.Controls.Add(this.labelCount);
			this.Controls.Add(this.labelSize);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.Name = "RegularRangeControl";
			this.Size = new System.Drawing.Size(285, 105);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void LinkHandlers() {
			comboDatePeriod.SelectedIndexChanged += new System.EventHandler(this.range_Changed);
			textCount.TextChanged += new System.EventHandler(this.range_Changed);
			textSize.TextChanged += new System.EventHandler(this.range_Changed);
			textCount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textCount_KeyPress);
			textSize.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textSize_KeyPress);
		}

		/// <summary>
		/// Parameter is assigned only here, and GetBounds, SetBounds, StartValue and SizeValue read
		/// Parameter.SqlType. This must therefore run before any of them.
		/// </summary>
		public void SetParameterType(SpmEngine.DbColumn parameter) {
			Parameter = parameter;
			switch(Parameter.SqlType) {
				case SqlDataType.SmallDateTime:
				case SqlDataType.DateTime:
					IsDateEdited = true;
					break;
				default:
					IsDateEdited = false;
					break;
			}
			formatStart = InputProcessing.GetInputFormat(Parameter.SqlType);
			// Date columns fall into the integer group because their size is a whole number of
			// minutes, days, months and so on.
			switch(Parameter.SqlType) {
				case SpmEngine.SqlDataType.TinyInt:
				case SpmEngine.SqlDataType.SmallInt:
				case SpmEngine.SqlDataType.Int:
				case SpmEngine.SqlDataType.BigInt:
				case SpmEngine.SqlDataType.SmallDateTime:
				case SpmEngine.SqlDataType.DateTime:
				default:
					formatSize = InputFormat.UnsignedIntNumber;
					break;
				case SpmEngine.SqlDataType.Real:
				case SpmEngine.SqlDataType.Money:
				case SpmEngine.SqlDataType.Float:
				case SpmEngine.SqlDataType.Decimal:
				case SpmEngine.SqlDataType.Numeric:
				case SpmEngine.SqlDataType.SmallMoney:
					formatSize = InputFormat.UnsignedFloatNumber;
					break;
			}
			CreateControls();
			CalculateFinish();
		}

		/// <summary>
		/// Suppresses change events for the whole setup. The single CalculateFinish in
		/// SetParameterType then shows the result.
		/// </summary>
		private void CreateControls() {
			dont_raise_rangeChanged = true;
			if(IsDateEdited) {
				// Narrows the size box to leave room for the unit combo beside it, with a 5-pixel
				// gap.
				textSize.Width = textFinish.Width - 5 - comboDatePeriod.Width;
			} else {
				textSize.Width = textFinish.Width;
			}
			textSize.MaxLength = InputProcessing.GetMaxLength(Parameter);
			if(IsDateEdited) {
				DateTimePicker picker = new DateTimePicker();
				System.DateTime now = System.DateTime.Now;
				// The picker starts on the first day of the current month.
				picker.Value = new System.DateTime(now.Year, now.Month, 1);
				picker.Format = DateTimePickerFormat.Custom;
				picker.CustomFormat = GenOptions.Inst.DateTimeFormat;
				picker.ValueChanged += new System.EventHandler(this.range_Changed);
				textStart = picker;
			} else {
				System.Windows.Forms.TextBox textStartTmp = new System.Windows.Forms.TextBox();
				textStartTmp.Text = "0";
				textStartTmp.MaxLength = InputProcessing.GetMaxLength(Parameter);
				textStartTmp.TextChanged += new System.EventHandler(this.range_Changed);
				// Start values in a text box are filtered by formatStart, the column's own input
				// format.
				textStartTmp.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textFinish_KeyPress);
				textStart = textStartTmp;
			}
			textStart.Location = new System.Drawing.Point(textSize.Left, 50);
			textStart.TabIndex = labelStart.TabIndex + 1;
			textStart.Size = textFinish.Size;
			this.Controls.Add(textStart);
			textStart.BringToFront();
			comboDatePeriod.Visible = IsDateEdited;
			// Default ranges: 12 partitions of 1 month for dates, or 10 partitions with a size
			// chosen by the width of the integer or numeric type.
			if(IsDateEdited) {
				textCount.Text = "12";
				textSize.Text = "1";
			} else {
				textCount.Text = "10";
				switch(Parameter.SqlType) {
					case SpmEngine.SqlDataType.TinyInt:
						textSize.Text = "10";
						break;
					case SpmEngine.SqlDataType.SmallInt:
					case SpmEngine.SqlDataType.Real:
					case SpmEngine.SqlDataType.Money:
					case SpmEngine.SqlDataType.Float:
					case SpmEngine.SqlDataType.Decimal:
					case SpmEngine.SqlDataType.Numeric:
					case SpmEngine.SqlDataType.SmallMoney:
						textSize.Text = "1000";
						break;
					case SpmEngine.SqlDataType.Int:
						textSize.Text = "10000";
						break;
					case SpmEngine.SqlDataType.BigInt:
						textSize.Text = "1000000";
						break;
					default:
						break;
				}
			}
			dont_raise_rangeChanged = false;
		}

		/// <summary>
		/// The finish is the bound at index count, which is start + count × size. For example,
		/// start 0, size 1000 and count 10 give 10000.
		/// </summary>
		private void CalculateFinish() {
			int partitionsCount = InputProcessing.GetInt(textCount);
			object value = get_upper_bound(partitionsCount);
			if(value is System.DateTime) {
				textFinish.Text = ((System.DateTime)value).ToString(GenOptions.Inst.DateTimeFormat);
			} else {
				textFinish.Text = value.ToString();
			}
		}

		/// <summary>
		/// The single handler for every input change. It is ignored while dont_raise_rangeChanged
		/// is set, and otherwise refreshes the finish before notifying listeners.
		/// </summary>
		private void range_Changed(object sender, System.EventArgs e) {
			if(dont_raise_rangeChanged) {
				return;
			}
			CalculateFinish();
			if(RangeChanged != null) {
				RangeChanged(this, new System.EventArgs());
			}
		}

		private void textCount_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			// Setting Handled to true drops the typed character, so only characters allowed by the
			// format reach the box.
			e.Handled = !InputProcessing.CanPass(e.KeyChar, InputFormat.UnsignedIntNumber);
		}

		private void textSize_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			e.Handled = !InputProcessing.CanPass(e.KeyChar, formatSize);
		}

		private void textFinish_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			e.Handled = !InputProcessing.CanPass(e.KeyChar, formatStart);
		}


		/// <summary>
		/// Returns bounds for indices 0 through count, which is count + 1 values. For example,
		/// start 0, size 10 and count 3 give 0, 10, 20, 30. A zero size yields only the start
		/// value.
		/// </summary>
		public SpmEngine.BoundsContainer GetBounds() {
			if(_Bounds == null) {
				_Bounds = new SpmEngine.BoundsContainer(Parameter.SqlType);
			} else {
				_Bounds.Clear();
			}
			int count = InputProcessing.GetInt(textCount);
			// The size is read in the column's own type, so a fractional size such as 0.5 is not
			// taken as zero.
			double step = Convert.ToDouble(SizeValue);
			if(step == 0) {
				_Bounds.AddBound(get_upper_bound(0));
				return _Bounds;
			}
			object val;
			for(int partitionID = 0; partitionID <= count; partitionID++) {
				val = get_upper_bound(partitionID);
				_Bounds.AddBound(val);
			}			
			return _Bounds;
		}


		/// <summary>
		/// Computes start + partitionID × size in the column's own type. For dates, the offset is
		/// partitionID × size units of the selected measure. For example, Months with size 3 at
		/// index 2 adds 6 months. Weeks are added as 7-day steps.
		/// </summary>
		private object get_upper_bound(int partitionID) {
			if(IsDateEdited) {
				int size = InputProcessing.GetInt(textSize);
				int offset = partitionID * size;
				System.DateTime value = ((System.Windows.Forms.DateTimePicker)textStart).Value;
				switch((TimeMeasure)comboDatePeriod.SelectedIndex) {
					case TimeMeasure.Minutes:
						value = value.AddMinutes(offset);
						break;
					case TimeMeasure.Hours:
						value = value.AddHours(offset);
						break;
					case TimeMeasure.Days:
						value = value.AddDays(offset);
						break;
					case TimeMeasure.Weeks:
						value = value.AddDays(7 * offset);
						break;
					case TimeMeasure.Months:
						value = value.AddMonths(offset);
						break;
					case TimeMeasure.Years:
						value = value.AddYears(offset);
						break;
				}
				return value;				
			}
			switch(Parameter.SqlType) {
				case SpmEngine.SqlDataType.TinyInt:
					byte btsize = InputProcessing.GetByte(textSize);
					byte btstart = InputProcessing.GetByte(textStart);
					// Arithmetic runs in int and a result above 255 stays at 255, the top of the
					// type; e.g. start 250, size 10, index 1 gives 255.
					return (byte)Math.Min(btstart + partitionID * btsize, byte.MaxValue);
				case SpmEngine.SqlDataType.SmallInt:
					short stsize = InputProcessing.GetShort(textSize);
					short ststart = InputProcessing.GetShort(textStart);
					return (short)(ststart + partitionID * stsize);
				case SpmEngine.SqlDataType.Int:
					int itsize = InputProcessing.GetInt(textSize);
					int itstart = InputProcessing.GetInt(textStart);
					return itstart + partitionID * itsize;
				case SpmEngine.SqlDataType.BigInt:
					long lnsize = InputProcessing.GetLong(textSize);
					long lngstart = InputProcessing.GetLong(textStart);
					return (long)(lngstart + partitionID * lnsize);
				case SpmEngine.SqlDataType.Real:
				case SpmEngine.SqlDataType.Float:
					double dbsize = InputProcessing.GetDouble(textSize);
					double dbstart = InputProcessing.GetDouble(textStart);
					return (double)(dbstart + partitionID * dbsize);
				case SpmEngine.SqlDataType.Money:
				case SpmEngine.SqlDataType.Decimal:
				case SpmEngine.SqlDataType.Numeric:
				case SpmEngine.SqlDataType.SmallMoney:
					decimal dsize = InputProcessing.GetDecimal(textSize);
					decimal dstart = InputProcessing.GetDecimal(textStart);
					return dstart + partitionID * dsize;
				default:
					throw new System.NotSupportedException(((int)Parameter.SqlType).ToString());
			}
		}


		/// <summary>
		/// Normalises both dates to the first of their month and counts the months spanned, with
		/// both ends included. For example, a lower value mid-month and an upper value two months
		/// later give 3. Up to 36 months uses monthly partitions. Up to 60 months uses 3-month
		/// partitions, with count = months / 3 rounded down, so 50 gives 16. Above that it uses
		/// yearly partitions with count = months / 12, so 100 gives 8.
		/// </summary>
		public void SetBounds(object lower, object upper) {
			dont_raise_rangeChanged = true;
			switch(Parameter.SqlType) {
				case SpmEngine.SqlDataType.SmallDateTime:
				case SpmEngine.SqlDataType.DateTime:
					System.DateTime start = (System.DateTime)lower;
					start = new System.DateTime(start.Year, start.Month, 1);
					System.DateTime finish = (System.DateTime)upper;
					finish = new System.DateTime(finish.Year, finish.Month, 1);
					finish = finish.AddMonths(1);
					int monthsCount = 0;
					while(start < finish) {
						finish = finish.AddMonths(-1);
						monthsCount++;
					}
					TimeMeasure time;
					int counter;
					int step;
					if(monthsCount <= 36) {
						step = 1;
						time = TimeMeasure.Months;
						counter = monthsCount;
					} else if(monthsCount <= 60) {
						step = 3;
						time = TimeMeasure.Months;
						counter = monthsCount / 3;
					} else {
						step = 1;
						time = TimeMeasure.Years;
						counter = monthsCount / 12;
					}
					textSize.Text = step.ToString();
					comboDatePeriod.SelectedIndex = (int)time;
					((System.Windows.Forms.DateTimePicker)textStart).Value = start;
					textCount.Text = counter.ToString();
					break;
				// Integer ranges always get 10 partitions, and the size is rounded up so they
				// cover the span. For example, lower 0 and upper 95 give 9.5, which rounds up to
				// 10.
				case SpmEngine.SqlDataType.Int:
					int itLenth = (int)upper - (int)lower;
					textStart.Text = lower.ToString();
					textCount.Text = "10";
					textSize.Text = System.Math.Ceiling(itLenth / 10.0).ToString();
					break;
				case SpmEngine.SqlDataType.BigInt:
					long ltLength = (long)upper - (long)lower;
					textStart.Text = lower.ToString();
					textCount.Text = "10";
					textSize.Text = System.Math.Ceiling(ltLength / 10.0).ToString();
					break;
				// Other types leave the inputs unchanged and raise no event.
				default:
					dont_raise_rangeChanged = false;
					return;
			}
			// The flag is cleared first so that the one explicit call below recomputes the finish
			// and raises RangeChanged once.
			dont_raise_rangeChanged = false;
			range_Changed(this, new System.EventArgs());			
		}

		/// <summary>
		/// Boxes the start value in the CLR type matching the column, with a DateTime for date
		/// columns.
		/// </summary>
		public object StartValue {
			get {
				if(IsDateEdited) {
					return ((System.Windows.Forms.DateTimePicker)textStart).Value;
				}
				switch(Parameter.SqlType) {
					case SpmEngine.SqlDataType.TinyInt:
						return InputProcessing.GetByte(textStart);
					case SpmEngine.SqlDataType.SmallInt:
						return InputProcessing.GetShort(textStart);
					case SpmEngine.SqlDataType.Int:
						return InputProcessing.GetInt(textStart);
					case SpmEngine.SqlDataType.BigInt:
						return InputProcessing.GetLong(textStart);
					case SpmEngine.SqlDataType.Real:
					case SpmEngine.SqlDataType.Float:
						return InputProcessing.GetDouble(textStart);
					case SpmEngine.SqlDataType.Money:
					case SpmEngine.SqlDataType.Decimal:
					case SpmEngine.SqlDataType.Numeric:
					case SpmEngine.SqlDataType.SmallMoney:
						return InputProcessing.GetDecimal(textStart);
					default:
						throw new System.NotSupportedException(((int)Parameter.SqlType).ToString());
				}
			}
		}

		/// <summary>
		/// For date columns this is the whole number of time units, not a duration. Otherwise it is
		/// boxed in the column's CLR type.
		/// </summary>
		public object SizeValue {
			get {
				if(IsDateEdited) {
					return InputProcessing.GetInt(textSize);
				}
				switch(Parameter.SqlType) {
					case SpmEngine.SqlDataType.TinyInt:
						return InputProcessing.GetByte(textSize);
					case SpmEngine.SqlDataType.SmallInt:
						return InputProcessing.GetShort(textSize);
					case SpmEngine.SqlDataType.Int:
						return InputProcessing.GetInt(textSize);
					case SpmEngine.SqlDataType.BigInt:
						return InputProcessing.GetLong(textSize);
					case SpmEngine.SqlDataType.Real:
					case SpmEngine.SqlDataType.Float:
						return InputProcessing.GetDouble(textSize);
					case SpmEngine.SqlDataType.Money:
					case SpmEngine.SqlDataType.Decimal:
					case SpmEngine.SqlDataType.Numeric:
					case SpmEngine.SqlDataType.SmallMoney:
						return InputProcessing.GetDecimal(textSize);
					default:
						throw new System.NotSupportedException(((int)Parameter.SqlType).ToString());
				}
			}
		}

		/// <summary>
		/// The selected unit index, ordered as in TimeMeasure: 0 for minutes through 5 for years.
		/// </summary>
		public int Measure {
			get {
				return comboDatePeriod.SelectedIndex;
			}
		}



	}
}
