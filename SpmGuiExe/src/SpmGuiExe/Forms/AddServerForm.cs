/*
 * Dialog that asks for a server name. OK stays disabled until the box holds non-whitespace text,
 * and Enter and Escape map to OK and Cancel. After the dialog closes with OK, the caller reads the
 * trimmed name from ServerName.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SpmGuiExe.Forms {
	internal class AddServerForm : TemplateForm {
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelServerName;
		private System.Windows.Forms.TextBox textServerName;

		private System.ComponentModel.Container components = null;

		public AddServerForm() {
			InitializeComponent();
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			LinkHandlers();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// This method is required for Windows Forms designer support. Do not change the
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelServerName = new System.Windows.Forms.Label();
			this.textServerName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Enabled = false;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(185, 141);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 44;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(270, 141);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 45;
			this.buttonCancel.Text = "Cancel";
			// 
			// labelServerName
			// 
			this.labelServerName.AutoSize = true;
			this.labelServerName.Location = new System.Drawing.Point(39, 60);
			this.labelServerName.Name = "labelServerName";
			this.labelServerName.Size = new System.Drawing.Size(73, 13);
			this.labelServerName.TabIndex = 0;
			this.labelServerName.Text = "&Server Name:";
			// 
			// textServerName
			// 
			this.textServerName.Location = new System.Drawing.Point(42, 76);
			this.textServerName.Name = "textServerName";
			this.textServerName.Size = new System.Drawing.Size(238, 21);
			this.textServerName.TabIndex = 1;
			// 
			// AddServerForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.ClientSize = new System.Drawing.Size(362, 177);
			this.Controls.Add(this.textServerName);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelServerName);
			this.Name = "AddServerForm";
			this.Text = "Add Server";
			this.Title = "Add Server";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Called after InitializeComponent, since the handlers need the text box to exist.
		/// </summary>
		private void LinkHandlers() {
			textServerName.TextChanged += new EventHandler(textServerName_TextChanged);
			textServerName.KeyDown += new KeyEventHandler(textServerName_KeyDown);
		}

		// prevent the semicolon key from working
		private void textServerName_KeyDown(object sender, KeyEventArgs e) {
			if(e.KeyCode==Keys.OemSemicolon) {
				e.SuppressKeyPress = true;
			}
		}

		private void textServerName_TextChanged(object sender, EventArgs e) {
			// Whitespace-only input counts as empty, matching the trimming done in ServerName.
			buttonOK.Enabled = textServerName.Text.Trim().Length>0;
		}

		public string ServerName {
			get {
				return textServerName.Text.Trim();
			}
		}

	}
}
