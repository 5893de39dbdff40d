/*
 * Modal dialog that puts the server's error lines in a label and the caller's text in a read-only
 * box, shrinking the window when that text is empty. Show builds the dialog, runs it modally and
 * disposes it. ErrorText produces the label text and is internal so it can be called without
 * opening the dialog. The Details handler may copy the caller's text into the shared error info
 * before opening the details form.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using ErrorReporting;
using SpmEngine;

namespace SpmGuiExe {
	/// <summary>
	/// Shows the server's error above the text the caller passes (a message or the scripts of the
	/// objects involved). Details opens ErrorDetailsForm, where a report can be sent.
	/// </summary>
	internal class SqlErrorForm : Form {
		private System.Windows.Forms.PictureBox pictureIcon;
		private System.Windows.Forms.Label labelError;
		private System.Windows.Forms.TextBox textInfo;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonDetails;

		private System.ComponentModel.Container components = null;

		private readonly SqlErrorInfo Info;
		private readonly string InfoText;

		private SqlErrorForm(SqlErrorInfo info, string text) {
			Info = info;
			// A null text becomes empty, so the Length checks here and in the Details handler need
			// no null test.
			InfoText = text == null ? string.Empty : text;
			InitializeComponent();
			AcceptButton = buttonOK;
			CancelButton = buttonOK;
			Text = ApplicationInfo.ProductName;
			labelError.Text = ErrorText(info);
			textInfo.Text = InfoText;
			// Without a text the box is left out and the buttons move up.
			if (InfoText.Length == 0) {
				textInfo.Visible = false;
				// For example, a 235 pixel client height becomes 235 - 110 - 8 = 117, and the
				// bottom-anchored buttons follow the lower edge up.
				ClientSize = new Size(ClientSize.Width, ClientSize.Height - textInfo.Height - 8);
			}
			buttonDetails.Click += new EventHandler(buttonDetails_Click);
		}

		/// <summary>
		/// The owner may be a form or a control; the result is not used by any caller.
		/// </summary>
		public static void Show(IWin32Window owner, SqlErrorInfo info, string text) {
			// The using disposes the form after ShowDialog returns, because closing a modal form
			// does not dispose it.
			using (SqlErrorForm f = new SqlErrorForm(info, text)) {
				f.ShowDialog(owner);
			}
		}

		/// <summary>
		/// One line per server message (Errors[i].Message, which Mono does not repeat), or the
		/// description of an error that did not come from the server.
		/// </summary>
		internal static string ErrorText(SqlErrorInfo info) {
			if (info == null) return string.Empty;
			if (info.Exception == null) return info.Description;
			string s = string.Empty;
			foreach (SqlError err in info.Exception.Errors) {
				// The newline goes only between messages, so two errors give two lines with no
				// trailing break.
				if (s.Length > 0) s += Environment.NewLine;
				s += err.Message.Trim();
			}
			return s;
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.pictureIcon = new System.Windows.Forms.PictureBox();
			this.labelError = new System.Windows.Forms.Label();
			this.textInfo = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonDetails = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// pictureIcon
			// 
			this.pictureIcon.Image = System.Drawing.SystemIcons.Error.ToBitmap();
			this.pictureIcon.Location = new System.Drawing.Point(14, 14);
			this.pictureIcon.Name = "pictureIcon";
			this.pictureIcon.Size = new System.Drawing.Size(32, 32);
			this.pictureIcon.TabStop = false;
			// 
			// labelError
			// 
			this.labelError.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.labelError.Location = new System.Drawing.Point(58, 14);
			this.labelError.Name = "labelError";
			this.labelError.Size = new System.Drawing.Size(370, 58);
			this.labelError.TabIndex = 0;
			// 
			// textInfo
			// 
			this.textInfo.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.textInfo.BackColor = System.Drawing.SystemColors.Window;
			this.textInfo.Location = new System.Drawing.Point(14, 80);
			this.textInfo.Multiline = true;
			this.textInfo.Name = "textInfo";
			this.textInfo.ReadOnly = true;
			this.textInfo.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textInfo.Size = new System.Drawing.Size(414, 110);
			this.textInfo.TabIndex = 1;
			this.textInfo.WordWrap = false;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(353, 200);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			// 
			// buttonDetails
			// 
			this.buttonDetails.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.buttonDetails.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDetails.Location = new System.Drawing.Point(14, 200);
			this.buttonDetails.Name = "buttonDetails";
			this.buttonDetails.Size = new System.Drawing.Size(75, 23);
			this.buttonDetails.TabIndex = 3;
			this.buttonDetails.Text = "&Details...";
			// 
			// SqlErrorForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(442, 235);
			this.Controls.Add(this.pictureIcon);
			this.Controls.Add(this.labelError);
			this.Controls.Add(this.textInfo);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonDetails);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SqlErrorForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// The caller's text goes to the report as the object description of a server error.
		/// </summary>
		private void buttonDetails_Click(object sender, EventArgs e) {
			// This sets Description on the caller's SqlErrorInfo object itself, so the change
			// remains after the dialog closes.
			if (Info.IsSqlError && InfoText.Length > 0) Info.Description = InfoText;
			using (ErrorDetailsForm f = new ErrorDetailsForm(Info)) {
				f.ShowDialog(false);
			}
		}
	}
}
