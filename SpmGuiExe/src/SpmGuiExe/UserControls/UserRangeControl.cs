/*
 * Lets the user build an ordered list of boundary values of one SQL type, typed into a filtered
 * text box or picked from a date picker. SetParameterType must be called before input is used,
 * since it creates the BoundsContainer and chooses the active input box. Add and Remove keep the
 * container and the visible list in the same order, index for index. Each of them raises
 * RangeChanged after updating both.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpmEngine;

namespace SpmGuiExe.UserControls
{
	internal class UserRangeControl : System.Windows.Forms.UserControl
	{
		public UserRangeControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			LinkHandlers();

			// The picker's range and custom format are fixed here; IsInputBoxEmpty treats MinDate
			// as the empty value.
			this.dtInput.MaxDate = new DateTime(2078, 12, 31);
			this.dtInput.MinDate = new DateTime(1900, 01, 01);
			this.dtInput.CustomFormat = GenOptions.Inst.DateTimeFormat;
			this.dtInput.Format = DateTimePickerFormat.Custom;
		}


		private void LinkHandlers()
		{
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			this.listBounds.SelectedIndexChanged += new System.EventHandler(this.listBounds_SelectedIndexChanged);
			this.textInput.TextChanged += new System.EventHandler(this.CheckInput);
			this.textInput.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textInput_KeyDown);
			this.textInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textInput_KeyPress);
			this.dtInput.ValueChanged += new System.EventHandler(this.CheckInput);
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


		private System.Windows.Forms.TextBox textInput;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.ListBox listBounds;
		private System.Windows.Forms.Control boxInput;
		private System.Windows.Forms.DateTimePicker dtInput;
		private System.ComponentModel.Container components = null;


		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textInput = new System.Windows.Forms.TextBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.listBounds = new System.Windows.Forms.ListBox();
			this.dtInput = new System.Windows.Forms.DateTimePicker();
			this.SuspendLayout();
			// 
			// textInput
			// 
			this.textInput.AcceptsReturn = true;
			this.textInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textInput.Location = new System.Drawing.Point(0, 0);
			this.textInput.Multiline = true;
			this.textInput.Name = "textInput";
			this.textInput.Size = new System.Drawing.Size(205, 21);
			this.textInput.TabIndex = 0;
			// 
			// buttonAdd
			// 
			this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAdd.Enabled = false;
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAdd.Location = new System.Drawing.Point(210, 0);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(70, 23);
			this.buttonAdd.TabIndex = 1;
			this.buttonAdd.Text = "&Add";
			// 
			// buttonRemove
			// 
			this.buttonRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonRemove.Enabled = false;
			this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonRemove.Location = new System.Drawing.Point(210, 25);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(70, 23);
			this.buttonRemove.TabIndex = 2;
			this.buttonRemove.Text = "R&emove";
			// 
			// listBounds
			// 
			this.listBounds.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listBounds.Location = new System.Drawing.Point(0, 25);
			this.listBounds.Name = "listBounds";
			this.listBounds.Size = new System.Drawing.Size(205, 160);
			this.listBounds.TabIndex = 3;
			// 
			// dtInput
			// 
			this.dtInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.dtInput.Location = new System.Drawing.Point(0, 0);
			this.dtInput.Name = "dtInput";
			this.dtInput.Size = new System.Drawing.Size(205, 20);
			this.dtInput.TabIndex = 0;
			// 
			// UserRangeControl
			// 
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.listBounds);
			this.Controls.Add(this.dtInput);
			this.Controls.Add(this.textInput);
			this.Name = "UserRangeControl";
			this.Size = new System.Drawing.Size(285, 195);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		public void SetParameterType(SqlDataType type)
		{
			// The container, and with it the listed bounds, is replaced only when the type
			// changes. Calling again with the same type keeps the bounds and only resets the input
			// box.
			if (_Bounds == null || _Bounds.SqlType != type)
			{
				_Bounds = new BoundsContainer(type);
				listBounds.Items.Clear();
			}

			_InputFormat = InputProcessing.GetInputFormat(type);

			switch (type)
			{
				case SqlDataType.DateTime:
				case SqlDataType.SmallDateTime:
					boxInput = dtInput;
					dtInput.Visible = true;
					textInput.Visible = false;
					break;
				default:
					boxInput = textInput;
					textInput.Visible = true;
					dtInput.Visible = false;
					break;
			}

			ClearInputBox();
		}

		public BoundsContainer GetBounds()
		{
			return _Bounds;
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			if (IsInputBoxEmpty())
				return;

			string errorMessage;
			// ParseInput signals failure through a non-empty errorMessage; the message is shown
			// and nothing is added.
			object val = InputProcessing.ParseInput(boxInput, _Bounds.SqlType, out errorMessage);

			if (errorMessage.Length > 0)
			{
				MessageBox.Show(errorMessage);
				return;
			}

			_Bounds.AddBound(val);
			// The list is rebuilt from the container rather than appended to, so its order follows
			// wherever the container placed the new value.
			this.listBounds.Items.Clear();

			// заполняем список
			int newSelIndex = -1;
			for (int i = 0; i < _Bounds.Count; i++)
			{
				object bound = _Bounds[i];
				string boundStr = GenOptions.Inst.ValueToString(bound, _Bounds.SqlType); // переводим в строку
				this.listBounds.Items.Add(boundStr);

				// список отсортирован - выбираем тот бэунд, который мы ввели
				if (bound == val)
					newSelIndex = i;
			}

			ClearInputBox();

			boxInput.Focus();

			// The new entry is found by reference comparison; if no element is that same object,
			// the last item is selected instead.
			if (newSelIndex < 0)
				newSelIndex = _Bounds.Count - 1;

			this.listBounds.SelectedIndex = newSelIndex;

			OnBoundsChanged();
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			if (this.listBounds.SelectedItems.Count == 0)
				return;

			// The same index is removed from the container and the list, which relies on both
			// being in the same order.
			int selIndex = this.listBounds.SelectedIndices[0];
			
			// удаляем
			_Bounds.RemoveAt(selIndex);

			// обновляем список
			bool hadFocus = this.buttonRemove.Focused;
			this.listBounds.Items.RemoveAt(selIndex);
			// After removing the last entry, the selection moves to the new last one; for example,
			// removing index 4 of 5 selects index 3.
			if (this.listBounds.Items.Count > 0)
			{
				// исправляем выборку 
				if (selIndex >= this.listBounds.Items.Count)
					selIndex = this.listBounds.Items.Count - 1;

				this.listBounds.SelectedIndex = selIndex;
			}

			// работаем с фокусом
			if (hadFocus)
			{
				// The selection change can disable buttonRemove through
				// listBounds_SelectedIndexChanged, in which case focus goes to the input box.
				if (buttonRemove.Enabled)
					buttonRemove.Focus();
				else
					this.boxInput.Focus();
			}

			OnBoundsChanged();
		}

		private void CheckInput(object sender, EventArgs e)
		{
			buttonAdd.Enabled = !IsInputBoxEmpty();
		}

		private void listBounds_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.buttonRemove.Enabled = (this.listBounds.SelectedItems.Count > 0);
		}

		/// <summary>
		/// Return adds the input through buttonAdd_Click, which ignores its arguments. Up and Down
		/// move the list selection one step without wrapping, and select the first item when none
		/// is selected.
		/// </summary>
		private void textInput_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Return:
					buttonAdd_Click(null, null);
					break;

				case Keys.Up:
				case Keys.Down: // выбираем другой элемент списка
					if (this.listBounds.Items.Count == 0)
						break;

					if (this.listBounds.SelectedItems.Count == 0)
					{
						this.listBounds.SelectedIndex = 0;
						break;
					}

					int selIndex = this.listBounds.SelectedIndices[0];
					if (e.KeyCode == Keys.Down)
						selIndex++;
					else
						selIndex--;

					if (selIndex >= this.listBounds.Items.Count ||
						selIndex < 0)
						break;

					this.listBounds.SelectedIndex = selIndex;
					break;
			}
		}

		private void textInput_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Setting Handled drops each keystroke that CanPass rejects for the current input
			// format.
			e.Handled = !InputProcessing.CanPass(e.KeyChar, _InputFormat);
		}

		private event EventHandler rangeChanged;
		/// <summary>
		/// Custom accessors expose the private rangeChanged field, which OnBoundsChanged raises
		/// with this control as sender.
		/// </summary>
		public event EventHandler RangeChanged
		{
			add { this.rangeChanged += value; }
			remove { this.rangeChanged -= value; }
		}

		private void OnBoundsChanged()
		{
			if (this.rangeChanged != null)
				this.rangeChanged(this, new EventArgs());
		}

		private void ClearInputBox()
		{
			// Resetting the picker sets 1 January of the current year; resetting the text box
			// empties it.
			if (IsDateEdited)
			{
				DateTime now = DateTime.Now;
				dtInput.Value = new DateTime(now.Year, 1, 1);
			}
			else
				textInput.Text = string.Empty;
		}

		private bool IsInputBoxEmpty()
		{
			// A picker counts as empty only at MinDate, and a text box only when it holds nothing
			// but whitespace.
			if (IsDateEdited)
				return dtInput.Value == dtInput.MinDate;
			else
				return textInput.Text.Trim().Length == 0;
		}

		private bool IsDateEdited { get { return boxInput == dtInput; } }

		#region Vars

		private BoundsContainer _Bounds;

		private InputFormat _InputFormat;

		#endregion
	}
}
