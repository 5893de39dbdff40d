/*
 * The constructor copies the options into the controls, clamping each timeout to its control's
 * range: login 0 to 3600 and query 0 to 86400. The OK click copies the control values back. OK
 * carries DialogResult.OK, so the click handler runs before ShowDialog returns.
 */
namespace SpmGuiExe
{
	using System;
	using System.Windows.Forms;
	using SpmEngine;

	/// <summary>
	/// Tools > Options. Edits the [SavedField] fields of EnvOptions; OK writes them back into the
	/// options object and the caller saves them (Env.SaveOptions). Cancel leaves them as they were.
	/// </summary>
	internal class OptionsForm : TemplateForm
	{
		private readonly EnvOptions options;

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.CheckBox checkPseudoRight;
		private System.Windows.Forms.Label labelLoginTimeout;
		private System.Windows.Forms.NumericUpDown numericLoginTimeout;
		private System.Windows.Forms.Label labelQueryTimeout;
		private System.Windows.Forms.NumericUpDown numericQueryTimeout;

		private System.ComponentModel.Container components = null;

		public OptionsForm(EnvOptions options)
		{
			InitializeComponent();
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			buttonOK.Click += new EventHandler(buttonOK_Click);

			this.options = options;
			checkPseudoRight.Checked = options.PseudoRight;
			// The value is clamped because NumericUpDown throws outside Minimum..Maximum. For
			// example, a stored 5000 shows as 3600 and is written back as 3600 on OK.
			numericLoginTimeout.Value = Math.Max(numericLoginTimeout.Minimum, Math.Min(numericLoginTimeout.Maximum, options.LoginTimeout));
			numericQueryTimeout.Value = Math.Max(numericQueryTimeout.Minimum, Math.Min(numericQueryTimeout.Maximum, options.QueryTimeout));
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.checkPseudoRight = new System.Windows.Forms.CheckBox();
			this.labelLoginTimeout = new System.Windows.Forms.Label();
			this.numericLoginTimeout = new System.Windows.Forms.NumericUpDown();
			this.labelQueryTimeout = new System.Windows.Forms.Label();
			this.numericQueryTimeout = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.numericLoginTimeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericQueryTimeout)).BeginInit();
			this.SuspendLayout();
			// 
			// checkPseudoRight
			// 
			this.checkPseudoRight.Location = new System.Drawing.Point(20, 48);
			this.checkPseudoRight.Name = "checkPseudoRight";
			this.checkPseudoRight.Size = new System.Drawing.Size(360, 32);
			this.checkPseudoRight.TabIndex = 0;
			this.checkPseudoRight.Text = "&Show RIGHT partition functions as LEFT ones (boundaries shifted down)";
			// 
			// labelLoginTimeout
			// 
			this.labelLoginTimeout.AutoSize = true;
			this.labelLoginTimeout.Location = new System.Drawing.Point(20, 92);
			this.labelLoginTimeout.Name = "labelLoginTimeout";
			this.labelLoginTimeout.TabIndex = 1;
			this.labelLoginTimeout.Text = "&Login timeout, seconds:";
			// 
			// numericLoginTimeout
			// 
			this.numericLoginTimeout.Location = new System.Drawing.Point(280, 90);
			this.numericLoginTimeout.Maximum = new decimal(3600);
			this.numericLoginTimeout.Name = "numericLoginTimeout";
			this.numericLoginTimeout.Size = new System.Drawing.Size(80, 21);
			this.numericLoginTimeout.TabIndex = 2;
			// 
			// labelQueryTimeout
			// 
			this.labelQueryTimeout.AutoSize = true;
			this.labelQueryTimeout.Location = new System.Drawing.Point(20, 122);
			this.labelQueryTimeout.Name = "labelQueryTimeout";
			this.labelQueryTimeout.TabIndex = 3;
			this.labelQueryTimeout.Text = "&Query timeout, seconds (0 - no limit):";
			// 
			// numericQueryTimeout
			// 
			this.numericQueryTimeout.Location = new System.Drawing.Point(280, 120);
			this.numericQueryTimeout.Maximum = new decimal(86400);
			this.numericQueryTimeout.Name = "numericQueryTimeout";
			this.numericQueryTimeout.Size = new System.Drawing.Size(80, 21);
			this.numericQueryTimeout.TabIndex = 4;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(225, 190);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 5;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(310, 190);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "Cancel";
			// 
			// OptionsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.ClientSize = new System.Drawing.Size(400, 226);
			this.Controls.Add(this.checkPseudoRight);
			this.Controls.Add(this.labelLoginTimeout);
			this.Controls.Add(this.numericLoginTimeout);
			this.Controls.Add(this.labelQueryTimeout);
			this.Controls.Add(this.numericQueryTimeout);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Name = "OptionsForm";
			this.Text = "Options";
			this.Title = "Options";
			((System.ComponentModel.ISupportInitialize)(this.numericLoginTimeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericQueryTimeout)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// LoginTimeout goes into the connection string of the next connection, QueryTimeout
			// into the command of the next connection (DbAdapter.Open).
			options.PseudoRight = checkPseudoRight.Checked;
			// The controls show no decimal places, so the cast drops nothing.
			options.LoginTimeout = (int)numericLoginTimeout.Value;
			options.QueryTimeout = (int)numericQueryTimeout.Value;
		}
	}
}
