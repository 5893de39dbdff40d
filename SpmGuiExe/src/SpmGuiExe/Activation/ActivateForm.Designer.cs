namespace SpmGuiExe.Activation
{
    partial class ActivateForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivateForm));
            this.bevelBottom = new System.Windows.Forms.GroupBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.bevelTop = new System.Windows.Forms.GroupBox();
            this.TopPanel = new System.Windows.Forms.Panel();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.textLicenseID = new System.Windows.Forms.TextBox();
            this.labelLicenseID = new System.Windows.Forms.Label();
            this.labelPwd = new System.Windows.Forms.Label();
            this.labelLicense = new System.Windows.Forms.Label();
            this.comboLicense = new System.Windows.Forms.ComboBox();
            this.grid = new TeldeRix.yoGrid();
            this.labelServers = new System.Windows.Forms.Label();
            this.buttonRemoveServer = new System.Windows.Forms.Button();
            this.buttonAddServer = new System.Windows.Forms.Button();
            this.textPwd = new System.Windows.Forms.TextBox();
            this.textServerName = new System.Windows.Forms.TextBox();
            this.labelServerName = new System.Windows.Forms.Label();
            this.stateImages = new System.Windows.Forms.ImageList(this.components);
            this.TopPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.SuspendLayout();
            // 
            // bevelBottom
            // 
            this.bevelBottom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bevelBottom.Location = new System.Drawing.Point(0, 317);
            this.bevelBottom.Name = "bevelBottom";
            this.bevelBottom.Size = new System.Drawing.Size(544, 2);
            this.bevelBottom.TabIndex = 46;
            this.bevelBottom.TabStop = false;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(317, 332);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 10;
            this.buttonOK.Text = "Activate";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(402, 332);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 11;
            this.buttonCancel.Text = "Cancel";
            // 
            // bevelTop
            // 
            this.bevelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.bevelTop.Location = new System.Drawing.Point(0, 70);
            this.bevelTop.Name = "bevelTop";
            this.bevelTop.Size = new System.Drawing.Size(494, 2);
            this.bevelTop.TabIndex = 48;
            this.bevelTop.TabStop = false;
            // 
            // TopPanel
            // 
            this.TopPanel.BackColor = System.Drawing.SystemColors.Window;
            this.TopPanel.Controls.Add(this.labelTitle);
            this.TopPanel.Controls.Add(this.labelDescription);
            this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopPanel.Location = new System.Drawing.Point(0, 0);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new System.Drawing.Size(494, 70);
            this.TopPanel.TabIndex = 47;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelTitle.Location = new System.Drawing.Point(20, 5);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(125, 13);
            this.labelTitle.TabIndex = 6;
            this.labelTitle.Text = "<Activate program>";
            // 
            // labelDescription
            // 
            this.labelDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDescription.Location = new System.Drawing.Point(20, 25);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(412, 40);
            this.labelDescription.TabIndex = 5;
            this.labelDescription.Text = "---";
            // 
            // textLicenseID
            // 
            this.textLicenseID.Location = new System.Drawing.Point(108, 90);
            this.textLicenseID.Name = "textLicenseID";
            this.textLicenseID.Size = new System.Drawing.Size(255, 21);
            this.textLicenseID.TabIndex = 1;
            // 
            // labelLicenseID
            // 
            this.labelLicenseID.AutoSize = true;
            this.labelLicenseID.Location = new System.Drawing.Point(42, 93);
            this.labelLicenseID.Name = "labelLicenseID";
            this.labelLicenseID.Size = new System.Drawing.Size(60, 13);
            this.labelLicenseID.TabIndex = 0;
            this.labelLicenseID.Text = "License &ID:";
            // 
            // labelPwd
            // 
            this.labelPwd.AutoSize = true;
            this.labelPwd.Location = new System.Drawing.Point(17, 120);
            this.labelPwd.Name = "labelPwd";
            this.labelPwd.Size = new System.Drawing.Size(85, 13);
            this.labelPwd.TabIndex = 2;
            this.labelPwd.Text = "Activation &code:";
            // 
            // labelLicense
            // 
            this.labelLicense.AutoSize = true;
            this.labelLicense.Location = new System.Drawing.Point(56, 147);
            this.labelLicense.Name = "labelLicense";
            this.labelLicense.Size = new System.Drawing.Size(46, 13);
            this.labelLicense.TabIndex = 4;
            this.labelLicense.Text = "&License:";
            // 
            // comboLicense
            // 
            this.comboLicense.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboLicense.FormattingEnabled = true;
            this.comboLicense.Items.AddRange(new object[] {
            "1 Server License",
            "2 Server License",
            "5 Server License",
            "10 Server License"});
            this.comboLicense.Location = new System.Drawing.Point(108, 144);
            this.comboLicense.Name = "comboLicense";
            this.comboLicense.Size = new System.Drawing.Size(255, 21);
            this.comboLicense.TabIndex = 5;
            // 
            // grid
            // 
            this.grid.CurrentCol = -1;
            this.grid.CurrentRow = -1;
            this.grid.Location = new System.Drawing.Point(108, 171);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(255, 121);
            this.grid.TabIndex = 7;
            this.grid.WholeRow = true;
            // 
            // labelServers
            // 
            this.labelServers.AutoSize = true;
            this.labelServers.Location = new System.Drawing.Point(54, 174);
            this.labelServers.Name = "labelServers";
            this.labelServers.Size = new System.Drawing.Size(48, 13);
            this.labelServers.TabIndex = 6;
            this.labelServers.Text = "&Servers:";
            // 
            // buttonRemoveServer
            // 
            this.buttonRemoveServer.Location = new System.Drawing.Point(369, 200);
            this.buttonRemoveServer.Name = "buttonRemoveServer";
            this.buttonRemoveServer.Size = new System.Drawing.Size(106, 23);
            this.buttonRemoveServer.TabIndex = 9;
            this.buttonRemoveServer.Text = "&Remove Server";
            this.buttonRemoveServer.UseVisualStyleBackColor = true;
            // 
            // buttonAddServer
            // 
            this.buttonAddServer.Location = new System.Drawing.Point(369, 171);
            this.buttonAddServer.Name = "buttonAddServer";
            this.buttonAddServer.Size = new System.Drawing.Size(106, 23);
            this.buttonAddServer.TabIndex = 8;
            this.buttonAddServer.Text = "&Add Server...";
            this.buttonAddServer.UseVisualStyleBackColor = true;
            // 
            // textPwd
            // 
            this.textPwd.Location = new System.Drawing.Point(108, 117);
            this.textPwd.Name = "textPwd";
            this.textPwd.Size = new System.Drawing.Size(255, 21);
            this.textPwd.TabIndex = 3;
            // 
            // textServerName
            // 
            this.textServerName.Location = new System.Drawing.Point(108, 171);
            this.textServerName.Name = "textServerName";
            this.textServerName.Size = new System.Drawing.Size(255, 21);
            this.textServerName.TabIndex = 7;
            // 
            // labelServerName
            // 
            this.labelServerName.AutoSize = true;
            this.labelServerName.Location = new System.Drawing.Point(29, 174);
            this.labelServerName.Name = "labelServerName";
            this.labelServerName.Size = new System.Drawing.Size(73, 13);
            this.labelServerName.TabIndex = 6;
            this.labelServerName.Text = "Server Name:";
            // 
            // stateImages
            // 
            this.stateImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateImages.ImageStream")));
            this.stateImages.TransparentColor = System.Drawing.Color.Transparent;
            this.stateImages.Images.SetKeyName(0, "add_16.png");
            this.stateImages.Images.SetKeyName(1, "security-locked_16.png");
            this.stateImages.Images.SetKeyName(2, "sub_16.png");
            this.stateImages.Images.SetKeyName(3, "arrow-back_16.png");
            this.stateImages.Images.SetKeyName(4, "add_16.png");
            // 
            // ActivateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(494, 368);
            this.Controls.Add(this.buttonAddServer);
            this.Controls.Add(this.buttonRemoveServer);
            this.Controls.Add(this.labelServers);
            this.Controls.Add(this.textPwd);
            this.Controls.Add(this.textLicenseID);
            this.Controls.Add(this.labelPwd);
            this.Controls.Add(this.labelLicenseID);
            this.Controls.Add(this.bevelTop);
            this.Controls.Add(this.TopPanel);
            this.Controls.Add(this.bevelBottom);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelLicense);
            this.Controls.Add(this.comboLicense);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.labelServerName);
            this.Controls.Add(this.textServerName);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivateForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.TopPanel.ResumeLayout(false);
            this.TopPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox bevelBottom;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox bevelTop;
        private System.Windows.Forms.Panel TopPanel;
        protected System.Windows.Forms.Label labelTitle;
        protected System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Label labelLicenseID;
        private System.Windows.Forms.TextBox textLicenseID;
        private System.Windows.Forms.Label labelPwd;
        private System.Windows.Forms.Label labelLicense;
        private System.Windows.Forms.ComboBox comboLicense;
        private TeldeRix.yoGrid grid;
        private System.Windows.Forms.Label labelServers;
        private System.Windows.Forms.Button buttonRemoveServer;
        private System.Windows.Forms.Button buttonAddServer;
        private System.Windows.Forms.TextBox textPwd;
        private System.Windows.Forms.TextBox textServerName;
        private System.Windows.Forms.Label labelServerName;
        private System.Windows.Forms.ImageList stateImages;

    }
}
