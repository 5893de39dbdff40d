/*
 * Collects the boundary values for a new partition function through two child input controls, only
 * one of which is visible at a time. SetParameter prepares the children for the chosen SQL type
 * and picks the starting input mode. Change events from the visible child and the side radio
 * buttons all lead to UpdatePreview, which reads the bounds from the active child into _Bounds and
 * renders them for the selected side. GetFunction reads the bounds again and combines them with
 * the name, side and stored parameter into a PartitionFunction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using SpmEngine;

namespace SpmGuiExe
{
	/// <summary>
	/// Boundary-value page: the values are entered either one by one (user range) or at even steps
	/// (regular range), and the control shows a live preview of the resulting partitions for the
	/// chosen LEFT or RIGHT side.
	/// </summary>
	internal class RangesControl : UserControl
	{
		#region -- Designer Section --

		#region Fields

		/// <summary>
		/// Set only by ChangeRangeStyle. It picks which child UpdatePreview and GetFunction read.
		/// It starts false, which matches the designer leaving only the user range control visible.
		/// </summary>
		internal bool IsRegularRange;
		/// <summary>
		/// Holds the last bound set read. Every UpdatePreview and GetFunction call overwrites it,
		/// and RangesIsCreated reports on it.
		/// </summary>
		private BoundsContainer _Bounds;
		/// <summary>
		/// Assigned only by a non-null SetParameter call, and passed into every PartitionFunction
		/// that GetFunction builds.
		/// </summary>
		private DbColumn Parameter;
		/// <summary>
		/// Set after the first SetParameter call so the mode chosen by the user is kept when the
		/// parameter step is revisited.
		/// </summary>
		private bool WasVisited;

		private System.Windows.Forms.Label labelPreview;
		private System.Windows.Forms.TextBox textPreview;
		internal SpmGuiExe.UserControls.UserRangeControl controlUserRange;
		private System.Windows.Forms.RadioButton radioRight;
		private System.Windows.Forms.RadioButton radioLeft;
		internal RegularRangeControl controlRegularRange;
		private System.Windows.Forms.Button buttonChangeRangeStyle;
		private System.Windows.Forms.Label labelRangesDescription;
		private SpmGuiExe.UserControls.SubTitleControl subTitleBounds;
		private SpmGuiExe.UserControls.SubTitleControl subTitleBoundSide;
		private SpmGuiExe.UserControls.SubTitleControl subTitlePreview;

		#endregion

		#region Constructor

		public RangesControl()
		{
			this.InitializeComponent();
			this.LinkHandlers();
		}

		#endregion

		#region LinkHandlers

		private void LinkHandlers()
		{
			this.buttonChangeRangeStyle.Click += new EventHandler(buttonChangeRangeStyle_Click);
			this.controlUserRange.RangeChanged += new EventHandler(ranges_Changed);
			this.controlRegularRange.RangeChanged += new EventHandler(ranges_Changed);
			// Only the LEFT button is wired. The two radio buttons share a parent, so checking
			// RIGHT unchecks LEFT and still raises this event.
			this.radioLeft.CheckedChanged += new EventHandler(radioLeft_CheckedChanged);
		}

		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

        #region Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RangesControl));
			this.labelPreview = new System.Windows.Forms.Label();
			this.textPreview = new System.Windows.Forms.TextBox();
			this.radioRight = new System.Windows.Forms.RadioButton();
			this.radioLeft = new System.Windows.Forms.RadioButton();
			this.buttonChangeRangeStyle = new System.Windows.Forms.Button();
			this.labelRangesDescription = new System.Windows.Forms.Label();
			this.controlRegularRange = new SpmGuiExe.RegularRangeControl();
			this.subTitleBounds = new SpmGuiExe.UserControls.SubTitleControl();
			this.subTitleBoundSide = new SpmGuiExe.UserControls.SubTitleControl();
			this.subTitlePreview = new SpmGuiExe.UserControls.SubTitleControl();
			this.controlUserRange = new SpmGuiExe.UserControls.UserRangeControl();
			this.SuspendLayout();
			// 
			// labelPreview
			// 
			this.labelPreview.AutoSize = true;
			this.labelPreview.Location = new System.Drawing.Point(45, 213);
			this.labelPreview.Name = "labelPreview";
			this.labelPreview.Size = new System.Drawing.Size(56, 13);
			this.labelPreview.TabIndex = 8;
			this.labelPreview.Text = "Partitions:";
			// 
			// textPreview
			// 
			this.textPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textPreview.BackColor = System.Drawing.SystemColors.Control;
			this.textPreview.Location = new System.Drawing.Point(105, 210);
			this.textPreview.Multiline = true;
			this.textPreview.Name = "textPreview";
			this.textPreview.ReadOnly = true;
			this.textPreview.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textPreview.Size = new System.Drawing.Size(370, 120);
			this.textPreview.TabIndex = 9;
			this.textPreview.WordWrap = false;
			// 
			// radioRight
			// 
			this.radioRight.AutoSize = true;
			this.radioRight.Checked = true;
			this.radioRight.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioRight.Location = new System.Drawing.Point(163, 166);
			this.radioRight.Name = "radioRight";
			this.radioRight.Size = new System.Drawing.Size(147, 18);
			this.radioRight.TabIndex = 6;
			this.radioRight.TabStop = true;
			this.radioRight.Text = "&RIGHT partition function";
			// 
			// radioLeft
			// 
			this.radioLeft.AutoSize = true;
			this.radioLeft.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioLeft.Location = new System.Drawing.Point(18, 166);
			this.radioLeft.Name = "radioLeft";
			this.radioLeft.Size = new System.Drawing.Size(139, 18);
			this.radioLeft.TabIndex = 5;
			this.radioLeft.Text = "&LEFT partition function";
			// 
			// buttonChangeRangeStyle
			// 
			this.buttonChangeRangeStyle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonChangeRangeStyle.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonChangeRangeStyle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.buttonChangeRangeStyle.Image = ((System.Drawing.Image)(resources.GetObject("buttonChangeRangeStyle.Image")));
			this.buttonChangeRangeStyle.Location = new System.Drawing.Point(365, 40);
			this.buttonChangeRangeStyle.Name = "buttonChangeRangeStyle";
			this.buttonChangeRangeStyle.Size = new System.Drawing.Size(110, 23);
			this.buttonChangeRangeStyle.TabIndex = 3;
			this.buttonChangeRangeStyle.Text = "Change &Input Mode";
			// 
			// labelRangesDescription
			// 
			this.labelRangesDescription.AutoSize = true;
			this.labelRangesDescription.Location = new System.Drawing.Point(15, 20);
			this.labelRangesDescription.Name = "labelRangesDescription";
			this.labelRangesDescription.Size = new System.Drawing.Size(60, 13);
			this.labelRangesDescription.TabIndex = 1;
			this.labelRangesDescription.Text = "Description";
			// 
			// controlRegularRange
			// 
			this.controlRegularRange.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.controlRegularRange.Location = new System.Drawing.Point(15, 40);
			this.controlRegularRange.Name = "controlRegularRange";
			this.controlRegularRange.Size = new System.Drawing.Size(290, 105);
			this.controlRegularRange.TabIndex = 2;
			this.controlRegularRange.Visible = false;
			// 
			// subTitleBounds
			// 
			this.subTitleBounds.Caption = "Boundary values";
			this.subTitleBounds.Location = new System.Drawing.Point(0, 0);
			this.subTitleBounds.Name = "subTitleBounds";
			this.subTitleBounds.Size = new System.Drawing.Size(496, 20);
			this.subTitleBounds.TabIndex = 0;
			this.subTitleBounds.TabStop = false;
			// 
			// subTitleBoundSide
			// 
			this.subTitleBoundSide.Caption = "Partition function type";
			this.subTitleBoundSide.Location = new System.Drawing.Point(0, 145);
			this.subTitleBoundSide.Name = "subTitleBoundSide";
			this.subTitleBoundSide.Size = new System.Drawing.Size(496, 20);
			this.subTitleBoundSide.TabIndex = 4;
			this.subTitleBoundSide.TabStop = false;
			// 
			// subTitlePreview
			// 
			this.subTitlePreview.Caption = "Preview";
			this.subTitlePreview.Location = new System.Drawing.Point(0, 190);
			this.subTitlePreview.Name = "subTitlePreview";
			this.subTitlePreview.Size = new System.Drawing.Size(496, 20);
			this.subTitlePreview.TabIndex = 7;
			this.subTitlePreview.TabStop = false;
			// 
			// controlUserRange
			// 
			this.controlUserRange.Location = new System.Drawing.Point(15, 40);
			this.controlUserRange.Name = "controlUserRange";
			this.controlUserRange.Size = new System.Drawing.Size(295, 105);
			this.controlUserRange.TabIndex = 2;
			// 
			// RangesControl
			// 
			this.Controls.Add(this.labelRangesDescription);
			this.Controls.Add(this.buttonChangeRangeStyle);
			this.Controls.Add(this.radioRight);
			this.Controls.Add(this.radioLeft);
			this.Controls.Add(this.labelPreview);
			this.Controls.Add(this.textPreview);
			this.Controls.Add(this.controlRegularRange);
			this.Controls.Add(this.subTitleBounds);
			this.Controls.Add(this.subTitleBoundSide);
			this.Controls.Add(this.subTitlePreview);
			this.Controls.Add(this.controlUserRange);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.Name = "RangesControl";
			this.Size = new System.Drawing.Size(485, 330);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

        #endregion

		#region Events handler


		private void buttonChangeRangeStyle_Click(object sender, EventArgs e)
		{
			// The visible child control decides the current mode, so pressing the button toggles
			// between the two modes.
			this.ChangeRangeStyle(!this.controlRegularRange.Visible);
			this.UpdatePreview();
		}

		private void ChangeRangeStyle(bool regular)
		{
			// The flag and the child visibility are set together. The toggle button reads Visible
			// while UpdatePreview reads IsRegularRange, and both must name the same mode.
			this.IsRegularRange = regular;

			this.controlUserRange.Visible = !regular;
			this.controlRegularRange.Visible = regular;

			if (!regular)
			{
				this.labelRangesDescription.Text = "Enter boundary values that define the partitions";
			}
			else
			{
				this.labelRangesDescription.Text = "Set size, number and extreme values for the partitions";
			}
		}

		public void SetParameter(DbColumn parameter)
		{
			// A null parameter leaves the previous state untouched.
			if (parameter == null)
			{
				return;
			}

			this.Parameter = parameter;

			// The user range control receives the type on every call. The regular range control
			// receives it only for the types listed below.
			this.controlUserRange.SetParameterType(parameter.SqlType);

			switch (this.Parameter.SqlType)
			{
				// For these types the default mode on the first visit is one-by-one entry, with
				// even steps available.
				case SqlDataType.TinyInt:
				case SqlDataType.SmallInt:
				case SqlDataType.Real:
				case SqlDataType.Money:
				case SqlDataType.Float:
				case SqlDataType.Decimal:
				case SqlDataType.Numeric:
				case SqlDataType.SmallMoney:
					{
						this.controlRegularRange.SetParameterType(Parameter);

						this.buttonChangeRangeStyle.Visible = true;

						if (!this.WasVisited)
						{
							// Example: the first visit with SmallInt starts in one-by-one mode. If
							// the user switches to even steps, goes Back and keeps SmallInt,
							// WasVisited keeps even steps.
							this.ChangeRangeStyle(false);
						}
						break;
					}
				// For these types the default mode on the first visit is even steps.
				case SqlDataType.Int:
				case SqlDataType.SmallDateTime:
				case SqlDataType.DateTime:
				case SqlDataType.BigInt:
					{
						this.controlRegularRange.SetParameterType(Parameter);

						this.buttonChangeRangeStyle.Visible = true;

						if (!this.WasVisited)
						{
							this.ChangeRangeStyle(true);
						}
						break;
					}
				// Other types support only one-by-one entry, so the mode button is hidden and that
				// mode is forced on every visit.
				default:
					{
						this.buttonChangeRangeStyle.Visible = false;
						// Unlike the cases above, this runs even when WasVisited is set.
						this.ChangeRangeStyle(false);
						break;
					}
			}

			// Refreshes the preview after the type and mode may have changed, since neither change
			// raises RangeChanged here.
			this.UpdatePreview();

			this.WasVisited = true;
		}

		private void ranges_Changed(object sender, EventArgs e)
		{
			// The Visible test is what tells the active child from the hidden one, because both
			// children share this handler.
			Control control = sender as Control;
			// Only the visible input control updates the preview; events from the hidden one are
			// ignored.
			if (sender == null || !control.Visible)
			{
				return;
			}

			this.UpdatePreview();
		}

		private void UpdatePreview()
		{
			if (!this.IsRegularRange)
			{
				this._Bounds = this.controlUserRange.GetBounds();
			}
			else
			{
				this._Bounds = this.controlRegularRange.GetBounds();
			}

			// A null bound set clears the preview.
			if (this._Bounds != null)
			{
				// RIGHT is used whenever LEFT is unchecked, which is also the designer default.
				this.textPreview.Text = this._Bounds.GetPreviewRanges(this.radioLeft.Checked ? BoundarySide.Left : BoundarySide.Right);
			}
			else
			{
				this.textPreview.Text = String.Empty;
			}
		}

		private void radioLeft_CheckedChanged(object sender, EventArgs e)
		{
			this.UpdatePreview();
		}

		#endregion

		public PartitionFunction GetFunction(String name)
		{
			// Bounds are read again here rather than taken from the last preview, so the values
			// are current.
			if (!this.IsRegularRange)
			{
				this._Bounds = this.controlUserRange.GetBounds();
			}
			else
			{
				this._Bounds = this.controlRegularRange.GetBounds();
			}

			// The side is read at call time, so a radio change made after the last preview still
			// applies.
			PartitionFunction result = new PartitionFunction(name, this.radioLeft.Checked ? BoundarySide.Left : BoundarySide.Right, this.Parameter, this._Bounds);
			return result;
		}

		public void FocusFirstControl()
		{
			// This uses the same Visible test as the mode toggle, so focus lands on the active
			// input.
			if (this.controlUserRange.Visible)
			{
				this.controlUserRange.Focus();
			}
			else
			{
				this.controlRegularRange.Focus();
			}
		}

		public bool RangesIsCreated
		{
			get
			{
				// False when no bounds have been read yet or the bound set is empty.
				if (this._Bounds == null || this._Bounds.Count == 0)
				{
					return false;
				}
				return true;
			}
		}
	}
}
