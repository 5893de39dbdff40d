/*
 * Asks the user after a failure whether to send an error report, and holds the name, mail and
 * comment that go with it. The Details and Add Comment buttons both call ShowDetails, passing
 * false and true respectively. ShowDetails opens a details dialog on the same Message and copies
 * the three user fields into and back out of it.
 */
using System.Windows.Forms;

namespace ErrorReporting {
    /// <summary>
    /// First dialog after a failure. OK means send and Cancel means don't send. The caller reads
    /// the three user fields afterwards.
    /// </summary>
    internal class PrepareForm : Form {
        private readonly ErrorMessage Message;
        /// <summary>
        /// This default is copied into the details form's name box, so it is what gets sent unless
        /// the user changes it.
        /// </summary>
        public string UserName = "Anonymous";
        /// <summary>
        /// UserComment and UserMail start as null and stay null unless a details dialog is closed
        /// with OK.
        /// </summary>
        public string UserComment;
        public string UserMail;

        public PrepareForm(ErrorMessage message) {
            Message = message;
            InitializeComponent();
            // This must run after InitializeComponent, because that method sets a generic title
            // which would otherwise replace this one.
            labelTitle.Text = SpmEngine.ApplicationInfo.ProductName +
                              " has encountered a problem. We are sorry for the inconvenience.";
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private Button buttonNo;
        private Button buttonOK;
        private Button buttonDetails;
        private Label labelTitle;
        private TextBox textLog;
        private Label labelBoldBodyText;
        private Label labelBody;
        private Label label1Message;
        private Panel panelTop;
        private GroupBox bevelTop;
        private Button buttonMessage;
        private System.ComponentModel.Container components;

        #region Windows Form Designer generated code

        /// <summary>
        /// Layout is suspended while the controls are configured and added, then resumed, so
        /// positions are computed once. Setting AcceptButton and CancelButton makes Enter choose
        /// Send and Escape choose Don't Send.
        /// </summary>
        private void InitializeComponent() {
            buttonNo = new Button();
            labelTitle = new Label();
            buttonOK = new Button();
            textLog = new TextBox();
            labelBoldBodyText = new Label();
            labelBody = new Label();
            buttonDetails = new Button();
            label1Message = new Label();
            panelTop = new Panel();
            bevelTop = new GroupBox();
            buttonMessage = new Button();
            panelTop.SuspendLayout();
            SuspendLayout();
            // 
            // buttonNo
            // 
            buttonNo.DialogResult = DialogResult.Cancel;
            buttonNo.FlatStyle = FlatStyle.System;
            buttonNo.Location = new System.Drawing.Point(325, 170);
            buttonNo.Name = "buttonNo";
            buttonNo.Size = new System.Drawing.Size(90, 24);
            buttonNo.TabIndex = 1;
            buttonNo.Text = "Don't Send";
            // 
            // labelTitle
            // 
            labelTitle.BackColor = System.Drawing.Color.White;
            labelTitle.Location = new System.Drawing.Point(20, 24);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new System.Drawing.Size(312, 32);
            labelTitle.TabIndex = 3;
            labelTitle.Text = "The program has encountered a problem. We are sorry for the inconvenience.";
            labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonOK
            // 
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.FlatStyle = FlatStyle.System;
            buttonOK.Location = new System.Drawing.Point(205, 170);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(112, 23);
            buttonOK.TabIndex = 0;
            buttonOK.Text = "Send Error Report";
            // 
            // textLog
            // 
            textLog.Location = new System.Drawing.Point(20, 215);
            textLog.Multiline = true;
            textLog.Name = "textLog";
            textLog.ReadOnly = true;
            textLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            textLog.Size = new System.Drawing.Size(395, 130);
            textLog.TabIndex = 2;
            // 
            // labelBoldBodyText
            // 
            labelBoldBodyText.AutoSize = true;
            labelBoldBodyText.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            labelBoldBodyText.Location = new System.Drawing.Point(20, 8);
            labelBoldBodyText.Name = "labelBoldBodyText";
            labelBoldBodyText.Size = new System.Drawing.Size(211, 14);
            labelBoldBodyText.TabIndex = 6;
            labelBoldBodyText.Text = "Please tell as about this problem.";
            // 
            // labelBody
            // 
            labelBody.Location = new System.Drawing.Point(20, 72);
            labelBody.Name = "labelBody";
            labelBody.Size = new System.Drawing.Size(395, 38);
            labelBody.TabIndex = 7;
            labelBody.Text = "We have created an error report that you can send to help us improve SQL Partition Manager. We will treat this report as confidential and anonymous.";
            // 
            // buttonDetails
            // 
            buttonDetails.FlatStyle = FlatStyle.System;
            buttonDetails.Location = new System.Drawing.Point(20, 170);
            buttonDetails.Name = "buttonDetails";
            buttonDetails.Size = new System.Drawing.Size(80, 23);
            buttonDetails.TabIndex = 4;
            buttonDetails.Text = "Show &Details";
            buttonDetails.Click += new System.EventHandler(this.bDetails_Click);
            // 
            // label1Message
            // 
            label1Message.Location = new System.Drawing.Point(20, 120);
            label1Message.Name = "label1Message";
            label1Message.Size = new System.Drawing.Size(295, 40);
            label1Message.TabIndex = 11;
            label1Message.Text = "If you have additional comments, please add any comments you feel may help us diagnose this problem.";
            // 
            // panelTop
            // 
            panelTop.BackColor = System.Drawing.Color.White;
            panelTop.Controls.Add(labelBoldBodyText);
            panelTop.Controls.Add(labelTitle);
            panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            panelTop.Location = new System.Drawing.Point(0, 0);
            panelTop.Name = "panelTop";
            panelTop.Size = new System.Drawing.Size(434, 64);
            panelTop.TabIndex = 12;
            // 
            // bevelTop
            // 
            bevelTop.Dock = System.Windows.Forms.DockStyle.Top;
            bevelTop.Location = new System.Drawing.Point(0, 64);
            bevelTop.Name = "bevelTop";
            bevelTop.Size = new System.Drawing.Size(434, 2);
            bevelTop.TabIndex = 13;
            bevelTop.TabStop = false;
            // 
            // buttonMessage
            // 
            buttonMessage.FlatStyle = FlatStyle.System;
            buttonMessage.Location = new System.Drawing.Point(325, 120);
            buttonMessage.Name = "buttonMessage";
            buttonMessage.Size = new System.Drawing.Size(90, 23);
            buttonMessage.TabIndex = 3;
            buttonMessage.Text = "&Add Comment...";
            buttonMessage.Click += new System.EventHandler(this.buttonMessage_Click);
            // 
            // PrepareForm
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            CancelButton = buttonNo;
            ClientSize = new System.Drawing.Size(434, 208);
            Controls.Add(buttonMessage);
            Controls.Add(bevelTop);
            Controls.Add(panelTop);
            Controls.Add(label1Message);
            Controls.Add(buttonNo);
            Controls.Add(buttonDetails);
            Controls.Add(labelBody);
            Controls.Add(textLog);
            Controls.Add(buttonOK);
            Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PrepareForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Report Sending";
            panelTop.ResumeLayout(false);
            panelTop.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private void bDetails_Click(object sender, System.EventArgs e) {
            ShowDetails(false);
        }

        private void buttonMessage_Click(object sender, System.EventArgs e) {
            ShowDetails(true);
        }

        /// <summary>
        /// Edits are copied back only when the details dialog returns OK, so Cancel keeps the
        /// earlier values. That dialog is built with sending off, so its OK only closes it.
        /// </summary>
        private void ShowDetails(bool onCommentPage) {
            // Each click builds a fresh dialog seeded from the current fields, so values accepted
            // earlier reappear, and the using block disposes it on either path.
            using (var form = new ErrorDetailsForm(Message)) {
                form.UserComment = UserComment;
                form.UserName = UserName;
                form.UserMail = UserMail;
                if (form.ShowDialog(onCommentPage) != DialogResult.OK)
                    return;
                UserComment = form.UserComment;
                UserName = form.UserName;
                UserMail = form.UserMail;
            }
        }
    }
}
