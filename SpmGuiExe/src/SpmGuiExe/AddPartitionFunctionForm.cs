/*
 * Runs a three-step wizard that collects a partition function's parameter type, its ranges and a
 * name, then hands the built PartitionFunction to the caller through GetFunction. The Step
 * property drives it: setting it shows the matching panel, relabels the OK button as Next or
 * Finish, toggles Back and sets the title. Each Next click copies data forward from the current
 * step's control before advancing. Closing with OK is refused until a name is entered.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SqlClient;

using SpmEngine;
using SpmGuiExe.UserControls;
using CommonUI;

namespace SpmGuiExe
{
	internal class AddPartitionFunctionForm : TemplateForm
	{
		#region -- Designer Section --

		#region WizardStep

		/// <summary>
		/// Values double as indexes into the panels array built in the constructor, so the enum
		/// order must match the panel order: 0 is the parameter panel, 1 the ranges panel, 2 the
		/// finish panel.
		/// </summary>
		private enum WizardStep
		{
			Parameter = 0,
			Ranges,
			Finish
		}

		#endregion

		#region Fields

		private Database _Db;

		private AddPartitionFunctionForm.WizardStep _Step;

		private System.Windows.Forms.Panel panelFinish;
		private System.Windows.Forms.TextBox textSummary;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonBack;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.Panel panelRanges;
		private RangesControl rangesControl;
		private SpmGuiExe.UserControls.SubTitleControl subTitleType;
		private System.Windows.Forms.Label labelParameterDescription;
		private System.Windows.Forms.TextBox textName;
		private FunctionParameterControl parameterControl;
		private System.Windows.Forms.Panel panelParameter;

		#endregion

		#region Properties

		private AddPartitionFunctionForm.WizardStep Step
		{
			get
			{
				return this._Step;
			}
			set
			{
				this._Step = value;
				// ShowPanel receives the step as an index, so panels must already be assigned
				// before the first Step assignment.
				this.ShowPanel((int)this._Step);

				switch (this._Step)
				{
					case WizardStep.Finish:
						{
							// Fills a name only when the box is blank, so a name typed earlier
							// survives Back then Next. Leaving the parameter step clears the box,
							// so Parameter, Ranges, Finish proposes a fresh default name.
							if (this.textName.Text.Length == 0)
							{
								this.textName.Text = this._Db.GetDefaultName(typeof(PartitionFunction));
							}
							break;
						}
				}

				if (this._Step == WizardStep.Finish)
				{
					// On Finish the OK button closes the dialog through its DialogResult.
					// buttonOK_Click sees OK and returns without advancing, and Form_Closing then
					// checks the name.
					this.buttonOK.DialogResult = DialogResult.OK;
					this.buttonOK.Text = "Finish";
				}
				else
				{
					this.buttonOK.DialogResult = DialogResult.None;
					this.buttonOK.Text = "&Next";
				}

				// Back is disabled on the first step, which keeps buttonBack_Click from stepping
				// below Parameter.
				this.buttonBack.Enabled = (this._Step > WizardStep.Parameter);

				this.Title = this.GetStepTitle();
			}
		}

		#endregion

		#region GetStepTitle

		private string GetStepTitle()
		{
			switch (this.Step)
			{
				case WizardStep.Parameter:
					{
						return "Specify partition function parameter";
					}
				case WizardStep.Ranges:
					{
						return "Specify partition ranges";
					}
				case WizardStep.Finish:
					{
						return "Confirm creating partition function";
					}
				default:
					{
						// Reached only for a value outside the three declared steps; the message
						// carries its numeric value.
						throw new System.NotSupportedException(((int)this.Step).ToString());
					}
			}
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

		#region Constructor

		public AddPartitionFunctionForm(Database db)
		{
			this._Db = db;

			this.InitializeComponent();
			this.Initialize();
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;

			this.buttonOK.Text = "&Next";

			// The order here matches the WizardStep values, and it is set before Step so the
			// setter's ShowPanel call has panels to show.
			this.panels = new Panel[] { this.panelParameter, this.panelRanges, this.panelFinish};
			this.LinkHandlers();

			// This also resets buttonOK's DialogResult to None, replacing the OK value set by the
			// designer.
			this.Step = WizardStep.Parameter;

			// Collations are loaded on the database before the parameter control is initialized
			// from that same database.
			db.RetrieveCollations();
			this.parameterControl.Initialize(db);
			
		}

		#endregion

		#region LinkHandlers

		public void LinkHandlers()
		{
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.Form_HelpRequested);
			this.Closing += new CancelEventHandler(this.Form_Closing);
			this.buttonOK.Click += new EventHandler(buttonOK_Click);
			this.buttonBack.Click += new EventHandler(buttonBack_Click);
		}

		#endregion

        #region Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
			this.panelParameter = new System.Windows.Forms.Panel();
			this.labelParameterDescription = new System.Windows.Forms.Label();
			this.parameterControl = new SpmGuiExe.FunctionParameterControl();
			this.subTitleType = new SpmGuiExe.UserControls.SubTitleControl();
			this.panelFinish = new System.Windows.Forms.Panel();
			this.textName = new System.Windows.Forms.TextBox();
			this.labelName = new System.Windows.Forms.Label();
			this.textSummary = new System.Windows.Forms.TextBox();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonBack = new System.Windows.Forms.Button();
			this.panelRanges = new System.Windows.Forms.Panel();
			this.rangesControl = new SpmGuiExe.RangesControl();
			this.panelParameter.SuspendLayout();
			this.panelFinish.SuspendLayout();
			this.panelRanges.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelParameter
			// 
			this.panelParameter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.panelParameter.Controls.Add(this.labelParameterDescription);
			this.panelParameter.Controls.Add(this.parameterControl);
			this.panelParameter.Controls.Add(this.subTitleType);
			this.panelParameter.Location = new System.Drawing.Point(0, 40);
			this.panelParameter.Name = "panelParameter";
			this.panelParameter.Size = new System.Drawing.Size(525, 360);
			this.panelParameter.TabIndex = 0;
			// 
			// labelParameterDescription
			// 
			this.labelParameterDescription.Location = new System.Drawing.Point(30, 40);
			this.labelParameterDescription.Name = "labelParameterDescription";
			this.labelParameterDescription.Size = new System.Drawing.Size(470, 35);
			this.labelParameterDescription.TabIndex = 2;
			this.labelParameterDescription.Text = "Specify the data type of the table column that will be used as the partitioning k" +
				"ey.";
			// 
			// parameterControl
			// 
			this.parameterControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.parameterControl.Location = new System.Drawing.Point(30, 75);
			this.parameterControl.Name = "parameterControl";
			this.parameterControl.Size = new System.Drawing.Size(330, 85);
			this.parameterControl.TabIndex = 1;
			// 
			// subTitleType
			// 
			this.subTitleType.Caption = "Partition function parameter";
			this.subTitleType.Location = new System.Drawing.Point(30, 15);
			this.subTitleType.Name = "subTitleType";
			this.subTitleType.Size = new System.Drawing.Size(470, 20);
			this.subTitleType.TabIndex = 0;
			this.subTitleType.TabStop = false;
			// 
			// panelFinish
			// 
			this.panelFinish.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.panelFinish.Controls.Add(this.textName);
			this.panelFinish.Controls.Add(this.labelName);
			this.panelFinish.Controls.Add(this.textSummary);
			this.panelFinish.Location = new System.Drawing.Point(0, 40);
			this.panelFinish.Name = "panelFinish";
			this.panelFinish.Size = new System.Drawing.Size(525, 360);
			this.panelFinish.TabIndex = 0;
			// 
			// textName
			// 
			this.textName.Location = new System.Drawing.Point(182, 15);
			this.textName.Name = "textName";
			this.textName.Size = new System.Drawing.Size(155, 21);
			this.textName.TabIndex = 2;
			// 
			// labelName
			// 
			this.labelName.AutoSize = true;
			this.labelName.Location = new System.Drawing.Point(30, 18);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(146, 13);
			this.labelName.TabIndex = 1;
			this.labelName.Text = "New partition function name:";
			// 
			// textSummary
			// 
			this.textSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textSummary.BackColor = System.Drawing.SystemColors.Control;
			this.textSummary.Location = new System.Drawing.Point(30, 45);
			this.textSummary.Multiline = true;
			this.textSummary.Name = "textSummary";
			this.textSummary.ReadOnly = true;
			this.textSummary.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textSummary.Size = new System.Drawing.Size(470, 305);
			this.textSummary.TabIndex = 3;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(435, 420);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 27);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(350, 420);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 27);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			// 
			// buttonBack
			// 
			this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonBack.Location = new System.Drawing.Point(275, 420);
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Size = new System.Drawing.Size(75, 27);
			this.buttonBack.TabIndex = 2;
			this.buttonBack.Text = "&Back";
			// 
			// panelRanges
			// 
			this.panelRanges.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panelRanges.Controls.Add(this.rangesControl);
			this.panelRanges.Location = new System.Drawing.Point(0, 40);
			this.panelRanges.Name = "panelRanges";
			this.panelRanges.Size = new System.Drawing.Size(525, 360);
			this.panelRanges.TabIndex = 34;
			// 
			// rangesControl
			// 
			this.rangesControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.rangesControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.rangesControl.Location = new System.Drawing.Point(30, 15);
			this.rangesControl.Name = "rangesControl";
			this.rangesControl.Size = new System.Drawing.Size(470, 335);
			this.rangesControl.TabIndex = 0;
			// 
			// AddPartitionFunctionForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(524, 458);
			this.Controls.Add(this.buttonBack);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.panelFinish);
			this.Controls.Add(this.panelParameter);
			this.Controls.Add(this.panelRanges);
			this.Name = "AddPartitionFunctionForm";
			this.Text = "New Partition Function";
			this.panelParameter.ResumeLayout(false);
			this.panelFinish.ResumeLayout(false);
			this.panelFinish.PerformLayout();
			this.panelRanges.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		#region Events handler


		private void buttonOK_Click( object sender, EventArgs e )
		{
			if (this.buttonOK.DialogResult == DialogResult.OK)
			{
				return;
			}

			switch (this.Step)
			{
				case WizardStep.Parameter:
					// Hands the chosen parameter type to the ranges step and clears the name so
					// the Finish step proposes a default.
					this.rangesControl.SetParameter(parameterControl.GetParameter());
					this.textName.Text = String.Empty;
					break;
				case WizardStep.Ranges:
					// Builds a temporary unnamed function only to render the summary; the named
					// one is built later by GetFunction.
					PartitionFunction function = this.rangesControl.GetFunction(String.Empty);
					this.textSummary.Text = function.GetSummary();
					break;
			}

			// Advances by enum arithmetic. Finish is never incremented here because a click on
			// that step returns early above.
			this.Step = this.Step + 1;
		}

		private void buttonBack_Click( object sender, EventArgs e )
		{
			this.Step = this.Step - 1;
		}

		/// <summary>
		/// Meant for use after the dialog returns OK. It uses the trimmed name, which Form_Closing
		/// has checked is non-empty.
		/// </summary>
		public PartitionFunction GetFunction()
		{
			return this.rangesControl.GetFunction(this.textName.Text.Trim());
		}
		#endregion

		private void Form_Closing(object sender, CancelEventArgs e)
		{
			// Cancel and other non-OK closes skip validation.
			if (this.DialogResult != DialogResult.OK)
			{
				return;
			}

			if (this.textName.Text.Trim().Length == 0)
			{
				MessageBox.Show("Specify partition function name.", ApplicationInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				this.textName.Focus();
				// Cancelling keeps the dialog open on the Finish step so a name can be typed. A
				// whitespace-only name counts as empty.
				e.Cancel = true;
			}
		}

        private void Form_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
            string topicPath;
            switch (this.Step)
            {
                case WizardStep.Parameter: topicPath = "CreateFunctionWizard/cfwParameter.htm"; break;
                case WizardStep.Ranges: topicPath = "CreateFunctionWizard/cfwRanges.htm"; break;
                // The Finish step falls back to the overview topic.
                default: topicPath = "CreateFunctionWizard/cfwOverview.htm"; break;
            }
            HelpInvoker.Inst.ShowHelpTopic( topicPath );
        }

	}
}
