/*
 * Shows an About dialog with the product name and version and, when a customer company is set, the
 * license holder, the license text and a license ID read from the registry, plus a button that
 * copies that ID to the clipboard. The constructor builds the controls, wires the copy handler,
 * colors the two captions, and then calls AdjustForm. AdjustForm sets LicenseID before the dialog
 * can be shown. Without a license, it hides the license area and shortens the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SpmEngine;
namespace SpmGuiExe
{
	class AboutForm : Form
	{
		/// <summary>
		/// Holds the value that buttonCopyID_Click copies and textLicenseID shows. AdjustForm sets
		/// it from the registry, or to an empty string when no license is present.
		/// </summary>
		private String LicenseID;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Button buttonCopyID;
		private System.Windows.Forms.Label labelRegisteredTo1;
		private FrameControl frameRegistered;
		private System.Windows.Forms.TextBox textLicenseID;
		private System.Windows.Forms.Label textLicenseText;
		private System.Windows.Forms.Label textLicenseHolder;
		private System.Windows.Forms.Label labelLicenseID;
		private System.Windows.Forms.Label labelLicenseText;
		private System.Windows.Forms.Label labelLicenseHolder;
		private System.Windows.Forms.Label labelRegisteredTo2;
		private System.ComponentModel.Container components;

		public AboutForm()
		{
			InitializeComponent();

			// Enter and Esc both go to the Close button, so either key closes the dialog with
			// DialogResult.OK.
			AcceptButton = bOK;
			CancelButton = bOK;

			this.LinkHandlers();

			var color = Painting.Colors.FormFont;
			labelRegisteredTo1.ForeColor = color;
			labelRegisteredTo2.ForeColor = color;

			// Must run after InitializeComponent, because it writes to controls created there. It
			// replaces the "xxx" placeholder texts in both branches.
			this.AdjustForm();
		}

		private void LinkHandlers()
		{
			buttonCopyID.Click += new System.EventHandler(this.buttonCopyID_Click);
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
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
			this.labelVersion = new System.Windows.Forms.Label();
			this.bOK = new System.Windows.Forms.Button();
			this.buttonCopyID = new System.Windows.Forms.Button();
			this.labelRegisteredTo1 = new System.Windows.Forms.Label();
			this.labelRegisteredTo2 = new System.Windows.Forms.Label();
			this.frameRegistered = new SpmGuiExe.FrameControl();
			this.labelLicenseID = new System.Windows.Forms.Label();
			this.labelLicenseText = new System.Windows.Forms.Label();
			this.labelLicenseHolder = new System.Windows.Forms.Label();
			this.textLicenseHolder = new System.Windows.Forms.Label();
			this.textLicenseID = new System.Windows.Forms.TextBox();
			this.textLicenseText = new System.Windows.Forms.Label();
			this.frameRegistered.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelVersion
			// 
			this.labelVersion.AutoSize = true;
			this.labelVersion.BackColor = System.Drawing.Color.White;
			this.labelVersion.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.labelVersion.Location = new System.Drawing.Point(158, 58);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(51, 16);
			this.labelVersion.TabIndex = 2;
			this.labelVersion.Text = "Version";
			// 
			// bOK
			// 
			this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bOK.Location = new System.Drawing.Point(333, 341);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(75, 23);
			this.bOK.TabIndex = 0;
			this.bOK.Text = "Close";
			// 
			// buttonCopyID
			// 
			this.buttonCopyID.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCopyID.Location = new System.Drawing.Point(219, 341);
			this.buttonCopyID.Name = "buttonCopyID";
			this.buttonCopyID.Size = new System.Drawing.Size(108, 23);
			this.buttonCopyID.TabIndex = 88;
			this.buttonCopyID.Text = "Copy &License ID";
			this.buttonCopyID.UseVisualStyleBackColor = true;
			// 
			// labelRegisteredTo1
			// 
			this.labelRegisteredTo1.AutoSize = true;
			this.labelRegisteredTo1.BackColor = System.Drawing.Color.White;
			this.labelRegisteredTo1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.labelRegisteredTo1.Location = new System.Drawing.Point(12, 279);
			this.labelRegisteredTo1.Name = "labelRegisteredTo1";
			this.labelRegisteredTo1.Size = new System.Drawing.Size(92, 13);
			this.labelRegisteredTo1.TabIndex = 13;
			this.labelRegisteredTo1.Text = "The program is";
			// 
			// labelRegisteredTo2
			// 
			this.labelRegisteredTo2.AutoSize = true;
			this.labelRegisteredTo2.BackColor = System.Drawing.Color.White;
			this.labelRegisteredTo2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.labelRegisteredTo2.Location = new System.Drawing.Point(12, 295);
			this.labelRegisteredTo2.Name = "labelRegisteredTo2";
			this.labelRegisteredTo2.Size = new System.Drawing.Size(71, 13);
			this.labelRegisteredTo2.TabIndex = 15;
			this.labelRegisteredTo2.Text = "licensed to:";
			// 
			// frameRegistered
			// 
			this.frameRegistered.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.frameRegistered.BackColor = System.Drawing.Color.White;
			this.frameRegistered.Controls.Add(this.labelLicenseID);
			this.frameRegistered.Controls.Add(this.labelLicenseText);
			this.frameRegistered.Controls.Add(this.labelLicenseHolder);
			this.frameRegistered.Controls.Add(this.textLicenseHolder);
			this.frameRegistered.Controls.Add(this.textLicenseID);
			this.frameRegistered.Controls.Add(this.textLicenseText);
			this.frameRegistered.Location = new System.Drawing.Point(113, 275);
			this.frameRegistered.Name = "frameRegistered";
			this.frameRegistered.Size = new System.Drawing.Size(295, 55);
			this.frameRegistered.TabIndex = 14;
			// 
			// labelLicenseID
			// 
			this.labelLicenseID.AutoSize = true;
			this.labelLicenseID.Location = new System.Drawing.Point(29, 36);
			this.labelLicenseID.Name = "labelLicenseID";
			this.labelLicenseID.Size = new System.Drawing.Size(60, 13);
			this.labelLicenseID.TabIndex = 15;
			this.labelLicenseID.Text = "License ID:";
			// 
			// labelLicenseText
			// 
			this.labelLicenseText.AutoSize = true;
			this.labelLicenseText.Location = new System.Drawing.Point(43, 20);
			this.labelLicenseText.Name = "labelLicenseText";
			this.labelLicenseText.Size = new System.Drawing.Size(46, 13);
			this.labelLicenseText.TabIndex = 14;
			this.labelLicenseText.Text = "License:";
			// 
			// labelLicenseHolder
			// 
			this.labelLicenseHolder.AutoSize = true;
			this.labelLicenseHolder.Location = new System.Drawing.Point(9, 4);
			this.labelLicenseHolder.Name = "labelLicenseHolder";
			this.labelLicenseHolder.Size = new System.Drawing.Size(80, 13);
			this.labelLicenseHolder.TabIndex = 13;
			this.labelLicenseHolder.Text = "License Holder:";
			// 
			// textLicenseHolder
			// 
			this.textLicenseHolder.AutoSize = true;
			this.textLicenseHolder.Location = new System.Drawing.Point(87, 4);
			this.textLicenseHolder.Name = "textLicenseHolder";
			this.textLicenseHolder.Size = new System.Drawing.Size(25, 13);
			this.textLicenseHolder.TabIndex = 10;
			this.textLicenseHolder.Text = "xxx";
			// 
			// textLicenseID
			// 
			this.textLicenseID.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textLicenseID.BackColor = System.Drawing.Color.White;
			this.textLicenseID.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textLicenseID.Location = new System.Drawing.Point(89, 36);
			this.textLicenseID.Name = "textLicenseID";
			this.textLicenseID.ReadOnly = true;
			this.textLicenseID.Size = new System.Drawing.Size(199, 14);
			this.textLicenseID.TabIndex = 12;
			this.textLicenseID.TabStop = false;
			this.textLicenseID.Text = "xxx";
			// 
			// textLicenseText
			// 
			this.textLicenseText.AutoSize = true;
			this.textLicenseText.Location = new System.Drawing.Point(87, 20);
			this.textLicenseText.Name = "textLicenseText";
			this.textLicenseText.Size = new System.Drawing.Size(25, 13);
			this.textLicenseText.TabIndex = 11;
			this.textLicenseText.Text = "xxx";
			// 
			// AboutForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(429, 376);
			this.Controls.Add(this.labelRegisteredTo2);
			this.Controls.Add(this.frameRegistered);
			this.Controls.Add(this.labelRegisteredTo1);
			this.Controls.Add(this.buttonCopyID);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.bOK);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.frameRegistered.ResumeLayout(false);
			this.frameRegistered.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private void buttonCopyID_Click(object sender, EventArgs e)
		{
			// LicenseID is assigned in both branches of AdjustForm, which the constructor runs, so
			// this copies an empty string when no license is shown.
			Clipboard.SetDataObject(LicenseID);
		}

		private void AdjustForm()
		{
			Text = "About " + ApplicationInfo.ProductName;
			labelVersion.Text = "Version " + ApplicationInfo.Version;

			// A license counts as present only when CustomerCompany is non-null and non-empty.
			var licPresent = ApplicationInfo.CustomerCompany != null	// If license info not initialized in build
								&& ApplicationInfo.CustomerCompany.Length > 0;

			// The copy button, the frame and both captions are shown or hidden together.
			buttonCopyID.Visible =
			frameRegistered.Visible =
			labelRegisteredTo1.Visible =
			labelRegisteredTo2.Visible = licPresent;

			if (licPresent) 
			{
				// The RegistryWork instance is disposed right after the single read. String.Empty
				// is passed to GetString as the default argument.
				using(var reg = new RegistryWork())
					LicenseID = reg.GetString("LicenseID", String.Empty);
				textLicenseHolder.Text = ApplicationInfo.CustomerCompany;
				textLicenseText.Text = ApplicationInfo.LicenseText;
				textLicenseID.Text = LicenseID;
			}
			else
			{
				LicenseID = String.Empty;

				textLicenseHolder.Text = String.Empty;
				textLicenseText.Text = String.Empty;
				textLicenseID.Text = String.Empty;

				// Shrinking the form cuts off the license area. The two buttons are anchored to
				// the bottom, so they move up with the edge.
				this.Height = 335;
			}
		}
	}
}
