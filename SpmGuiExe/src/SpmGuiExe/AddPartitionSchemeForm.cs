/*
 * Runs a three-step dialog that builds a new partition scheme for a database: pick an existing
 * partition function, map its ranges to filegroups in the embedded SchemeControl, then name the
 * scheme. The Step property drives the UI by switching panels, button captions and title, while
 * the OK/Next handler checks the current step and advances. The scheme is built from SchemeControl
 * at the Ranges step and rebuilt with the final name at Finish. Closing with OK is refused if the
 * database already holds a scheme of that name, and callers read the result through GetScheme.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SpmEngine;

namespace SpmGuiExe {
	/// <summary>
	/// Wizard to help DBA setup partition functions and schemes.
	/// </summary>
	internal class AddPartitionSchemeForm : TemplateForm {
		/// <summary>
		/// Steps in partition function configuration work flow.
		/// </summary>
		private enum WizardStep {
			/// <summary>
			/// Order matters: the value is cast to an index into panels and compared with &gt; to
			/// enable Back.
			/// </summary>
			Function,
			Ranges,
			Finish
		}

		/// <summary>
		/// Stays null until the user moves past the Ranges step.
		/// </summary>
		private PartitionScheme Scheme = null;

		private PartitionFunction Function;

		private Database Db;

		private WizardStep _Step;
		
		private Panel panelFunction;
		private Label labelFunctions;
		private ListView listFunctions;
		private Panel panelRanges;
		private SchemeControl schemeControl;
		private Button buttonBack;
		private Button buttonOK;
		private Button buttonCancel;
		private Panel panelFinish;
		private TextBox textName;
		private Label labelName;
		private ColumnHeader colFuncName;
		private ColumnHeader colDataType;
		private Label labelRanges;
		private IContainer components;

		/// <summary>
		/// Setting Step is the only place the UI is brought in line with the wizard position, so
		/// steps must change through it, not through _Step.
		/// </summary>
		private WizardStep Step {
			get {
				return _Step;
			}

			set {
				_Step = value;

				if (_Step == WizardStep.Finish) {
					buttonOK.Text = "Finish";
				} else {
					buttonOK.Text = "&Next";
				}

				buttonBack.Enabled = (_Step > WizardStep.Function);

				ShowPanel((int) _Step);

				Title = GetStepTitle();

				FocusFirstElement();
			} // set
		} // Step

		private string GetStepTitle() {
			switch (Step) {
				case WizardStep.Function:
					return "Select which partition function the new scheme should use";
				case WizardStep.Ranges:
					return "Map partition ranges to filegroups";
				case WizardStep.Finish:
					return "Confirm creating partition scheme";
				default:
					throw new NotSupportedException(((int) Step).ToString());
			} // switch
		} // GetStepTitle

		/// <summary>
		/// Set once the first list item has been auto-selected, so coming back with Back keeps the
		/// user's own selection.
		/// </summary>
		private bool bVisited;

		protected override void FocusFirstElement() {
			switch (Step) {
				case WizardStep.Function:
					listFunctions.Focus();
					// If the list could not take focus or is empty, nothing is selected and the
					// base focus logic is skipped.
					if (listFunctions.Focused && listFunctions.Items.Count > 0) {
						if (bVisited) {
							return;
						} else {
							listFunctions.Items[0].Focused = true;
							listFunctions.Items[0].Selected = true;
							bVisited = true;
							return;
						}
					}
					break;
				default:
					base.FocusFirstElement();
					break;
			} // switch
		} // FocusFirstElement

		public AddPartitionSchemeForm(Database db) {
			Db = db;

			// Required for Windows Form Designer support
			InitializeComponent();

			AcceptButton = buttonOK;
			CancelButton = buttonCancel;

			Initialize();
			schemeControl.Initialize(Db);
			LinkHandlers();

			// Must be assigned before Step is first set, since the Step setter shows a panel from
			// this array; its order mirrors WizardStep.
			panels = new Panel[] { panelFunction, panelRanges, panelFinish };

			// tabFunction
			if (Db.Functions.Count > 0) {
				foreach (PartitionFunction f in Db.Functions.Values) {
					System.Windows.Forms.ListViewItem lvi;
					lvi = new ListViewItem(new string[] {f.Name, f.Parameter.ParameterToString(false)});
					listFunctions.Items.Add(lvi);
				}
			}

			// tabScheme
			textName.Text = Db.GetDefaultName(typeof(PartitionScheme));

			// Wizard
			Step = WizardStep.Function;
		} // AddPartitionSchemeForm ctor

		private void LinkHandlers() {
			//
			// Event Handlers
			//
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.Form_HelpRequested);
			Closing += new CancelEventHandler(Form_Closing);
			buttonOK.Click += new EventHandler(buttonOK_Click);
			buttonBack.Click += new EventHandler(buttonBack_Click);
			listFunctions.DoubleClick += new EventHandler(listFunctions_DoubleClick);
		} // LinkHandlers

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose( disposing );
		} // Dispose
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.panelFunction = new System.Windows.Forms.Panel();
			this.listFunctions = new System.Windows.Forms.ListView();
			this.colFuncName = new System.Windows.Forms.ColumnHeader();
			this.colDataType = new System.Windows.Forms.ColumnHeader();
			this.labelFunctions = new System.Windows.Forms.Label();
			this.panelRanges = new System.Windows.Forms.Panel();
			this.schemeControl = new SpmGuiExe.SchemeControl();
			this.labelRanges = new System.Windows.Forms.Label();
			this.buttonBack = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.panelFinish = new System.Windows.Forms.Panel();
			this.textName = new System.Windows.Forms.TextBox();
			this.labelName = new System.Windows.Forms.Label();
			this.panelFunction.SuspendLayout();
			this.panelRanges.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.schemeControl)).BeginInit();
			this.panelFinish.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelFunction
			// 
			this.panelFunction.Controls.Add(this.listFunctions);
			this.panelFunction.Controls.Add(this.labelFunctions);
			this.panelFunction.Location = new System.Drawing.Point(0, 40);
			this.panelFunction.Name = "panelFunction";
			this.panelFunction.Size = new System.Drawing.Size(525, 360);
			this.panelFunction.TabIndex = 0;
			// 
			// listFunctions
			// 
			this.listFunctions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.colFuncName,
																							 this.colDataType});
			this.listFunctions.FullRowSelect = true;
			this.listFunctions.GridLines = true;
			this.listFunctions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listFunctions.HideSelection = false;
			this.listFunctions.Location = new System.Drawing.Point(30, 35);
			this.listFunctions.MultiSelect = false;
			this.listFunctions.Name = "listFunctions";
			this.listFunctions.Size = new System.Drawing.Size(460, 205);
			this.listFunctions.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listFunctions.TabIndex = 1;
			this.listFunctions.UseCompatibleStateImageBehavior = false;
			this.listFunctions.View = System.Windows.Forms.View.Details;
			// 
			// colFuncName
			// 
			this.colFuncName.Text = "Partiton Function";
			this.colFuncName.Width = 210;
			// 
			// colDataType
			// 
			this.colDataType.Text = "Partitioning Column";
			this.colDataType.Width = 162;
			// 
			// labelFunctions
			// 
			this.labelFunctions.AutoSize = true;
			this.labelFunctions.Location = new System.Drawing.Point(30, 20);
			this.labelFunctions.Name = "labelFunctions";
			this.labelFunctions.Size = new System.Drawing.Size(98, 13);
			this.labelFunctions.TabIndex = 0;
			this.labelFunctions.Text = "Partition functions:";
			// 
			// panelRanges
			// 
			this.panelRanges.Controls.Add(this.schemeControl);
			this.panelRanges.Controls.Add(this.labelRanges);
			this.panelRanges.Location = new System.Drawing.Point(0, 40);
			this.panelRanges.Name = "panelRanges";
			this.panelRanges.Size = new System.Drawing.Size(525, 360);
			this.panelRanges.TabIndex = 0;
			// 
			// schemeControl
			// 
			this.schemeControl.Location = new System.Drawing.Point(30, 35);
			this.schemeControl.Name = "schemeControl";
			this.schemeControl.Size = new System.Drawing.Size(460, 315);
			this.schemeControl.TabIndex = 3;
			// 
			// labelRanges
			// 
			this.labelRanges.AutoSize = true;
			this.labelRanges.Location = new System.Drawing.Point(30, 20);
			this.labelRanges.Name = "labelRanges";
			this.labelRanges.Size = new System.Drawing.Size(154, 13);
			this.labelRanges.TabIndex = 4;
			this.labelRanges.Text = "Partition ranges and filegroups";
			// 
			// buttonBack
			// 
			this.buttonBack.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonBack.Location = new System.Drawing.Point(275, 420);
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Size = new System.Drawing.Size(75, 27);
			this.buttonBack.TabIndex = 5;
			this.buttonBack.Text = "&Back";
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(350, 420);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 27);
			this.buttonOK.TabIndex = 6;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(435, 420);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 27);
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = "Cancel";
			// 
			// panelFinish
			// 
			this.panelFinish.Controls.Add(this.textName);
			this.panelFinish.Controls.Add(this.labelName);
			this.panelFinish.Location = new System.Drawing.Point(0, 40);
			this.panelFinish.Name = "panelFinish";
			this.panelFinish.Size = new System.Drawing.Size(525, 360);
			this.panelFinish.TabIndex = 0;
			// 
			// textName
			// 
			this.textName.Location = new System.Drawing.Point(205, 15);
			this.textName.Name = "textName";
			this.textName.Size = new System.Drawing.Size(190, 21);
			this.textName.TabIndex = 1;
			// 
			// labelName
			// 
			this.labelName.AutoSize = true;
			this.labelName.Location = new System.Drawing.Point(30, 18);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(143, 13);
			this.labelName.TabIndex = 3;
			this.labelName.Text = "New partition scheme name:";
			// 
			// AddPartitionSchemeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(524, 458);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.buttonBack,
																		  this.buttonOK,
																		  this.buttonCancel,
																		  this.panelRanges,
																		  this.panelFinish,
																		  this.panelFunction});
			this.Name = "AddPartitionSchemeForm";
			this.Text = "New Partition Scheme";
			this.panelFunction.ResumeLayout(false);
			this.panelFunction.PerformLayout();
			this.panelRanges.ResumeLayout(false);
			this.panelRanges.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.schemeControl)).EndInit();
			this.panelFinish.ResumeLayout(false);
			this.panelFinish.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		public PartitionScheme GetScheme() {
			return Scheme;
		} // GetScheme

		private void buttonOK_Click(object sender, System.EventArgs e) {
			switch (Step) {
				case WizardStep.Function:
					if (listFunctions.SelectedItems.Count == 0) {
						MessageBox.Show(this,
							"Select which partition function the new scheme should use",
							ApplicationInfo.ProductName,
							MessageBoxButtons.OK,
							MessageBoxIcon.Information);
					} else {
						// The first column holds the function name, which keys Db.Functions.
						string funcName = listFunctions.SelectedItems[0].Text;
						Function = Db.Functions[funcName];

						schemeControl.ApplyFunction(Function, "PRIMARY");

						Step = Step + 1;
					} // if
					break;
				case WizardStep.Ranges:
					// Built here with the current name, then rebuilt at Finish because the name
					// can still be edited on the last panel.
					Scheme = schemeControl.GetScheme(Function.Name, textName.Text.Trim());

					Step = Step + 1;
					break;
				case WizardStep.Finish:
					if (textName.Text.Trim().Length == 0) {
						MessageBox.Show("Specify new partition scheme name",
							ApplicationInfo.ProductName);
					} else {
						Scheme = schemeControl.GetScheme(Function.Name, textName.Text.Trim());
						// Setting DialogResult closes the modal dialog, which runs Form_Closing
						// for the duplicate-name check.
						DialogResult = DialogResult.OK;
					} // if
					break;
				default:
					break;
			}
		} // buttonOK_Click

		private void buttonBack_Click(object sender, System.EventArgs e) {
			if (Step > WizardStep.Function) {
				Step = Step - 1;
			}
		}

		private void listFunctions_DoubleClick(object sender, System.EventArgs e) {
			// Double-clicking a function acts as pressing Next.
			buttonOK_Click(buttonOK, new EventArgs());
		}

		private void Form_Closing(object sender, CancelEventArgs e) {
			if (DialogResult == DialogResult.OK) {
				// Scheme was set just before DialogResult became OK; a name already in Db.Schemes
				// cancels the close so the user can rename it.
				if (Db.Schemes[Scheme.Name] != null) {
					MessageBox.Show(String.Format("The {0} partition scheme already exists in the database.",
						Scheme.Name),
						ApplicationInfo.ProductName,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Cancel = true;
				}
			} // if
		} // Form_Closing

		private void Form_HelpRequested(object sender, HelpEventArgs hlpevent) {
			CommonUI.HelpInvoker.Inst.ShowHelpTopic("CreateSchemeWizard/cswOverview.htm");
		}
	} // AddPartitionSchemeForm class
} // SpmGuiExe namespace
