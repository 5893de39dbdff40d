using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using SpmEngine;

namespace SpmGuiExe {
	/// <summary>
	/// Picks the server, the login and the database (CommonUI.OneSource). The servers come from the
	/// saved list, most recent first; SaveServer puts a server on it once a connection succeeded.
	/// </summary>
	internal class ConnectForm : TemplateForm {
		private CommonUI.OneSource oneSource;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private System.ComponentModel.Container components = null;

		private ConnectInfo info;

		public ConnectForm() {
			InitializeComponent();
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			ServersList servers = new ServersList();
			servers.Load();
			oneSource.SetServers(servers);
			// An empty server selects the first saved one with its login.
			oneSource.SetInfo(new ConnectInfo());
			buttonOK.Click += new EventHandler(buttonOK_Click);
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
			this.oneSource = new CommonUI.OneSource();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// oneSource
			// 
			this.oneSource.Location = new System.Drawing.Point(20, 46);
			this.oneSource.Name = "oneSource";
			this.oneSource.Size = new System.Drawing.Size(320, 200);
			this.oneSource.TabIndex = 0;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(185, 272);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "Connect";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(270, 272);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// ConnectForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.ClientSize = new System.Drawing.Size(362, 308);
			this.Controls.Add(this.oneSource);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Name = "ConnectForm";
			this.Text = "Connect";
			this.Title = "Connect to SQL Server";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// The dialog closes only with a server, a login (SQL authentication) and a database.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e) {
			if (!oneSource.ValidateSource()) return;
			info = oneSource.GrabSource();
			DialogResult = DialogResult.OK;
		}

		public ConnectInfo GetInfo() {
			return info;
		}

		/// <summary>
		/// Puts the server with its login (empty for Windows authentication) first on the saved
		/// list, so the next Connect offers it.
		/// </summary>
		public static void SaveServer(ConnectInfo ci) {
			ServersList servers = new ServersList();
			servers.Load();
			servers.SetPair(ci.Server, ci.WinAuth ? string.Empty : ci.Login);
			servers.Save();
		}
	}
}
