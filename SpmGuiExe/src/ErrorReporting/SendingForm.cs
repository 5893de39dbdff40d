/*
 * The form owns one BackgroundWorker. OnShown starts it, DoWork calls SendReport off the UI
 * thread, and RunWorkerCompleted runs back on the UI thread to show the result and enable Close.
 * Save Report uses the same sender and message, so it works before, during or after sending.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace ErrorReporting {
    /// <summary>
    /// Sends the report as soon as it is shown (ErrorSender.SendReport, on a worker thread) and
    /// shows the receiver's reply; "Save Report..." writes the same report to a file the user picks.
    /// </summary>
    internal class SendingForm : Form {
        private readonly ErrorSender Sender;
        private readonly ErrorMessage Message;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public SendingForm(ErrorSender sender, ErrorMessage message) {
            Sender = sender;
            Message = message;
            InitializeComponent();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private Label labelStatus;
        private TextBox textReply;
        private Button buttonSave;
        private Button buttonClose;
        private System.ComponentModel.Container components;

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            labelStatus = new Label();
            textReply = new TextBox();
            buttonSave = new Button();
            buttonClose = new Button();
            SuspendLayout();
            // 
            // labelStatus
            // 
            labelStatus.Location = new System.Drawing.Point(12, 12);
            labelStatus.Name = "labelStatus";
            labelStatus.Size = new System.Drawing.Size(390, 20);
            labelStatus.TabIndex = 0;
            labelStatus.Text = "Sending the error report, please wait...";
            // 
            // textReply
            // 
            textReply.Location = new System.Drawing.Point(12, 36);
            textReply.Multiline = true;
            textReply.Name = "textReply";
            textReply.ReadOnly = true;
            textReply.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            textReply.Size = new System.Drawing.Size(390, 90);
            textReply.TabIndex = 1;
            // 
            // buttonSave
            // 
            buttonSave.FlatStyle = FlatStyle.System;
            buttonSave.Location = new System.Drawing.Point(12, 138);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new System.Drawing.Size(100, 23);
            buttonSave.TabIndex = 2;
            buttonSave.Text = "&Save Report...";
            buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonClose
            // 
            buttonClose.DialogResult = DialogResult.OK;
            buttonClose.Enabled = false;
            buttonClose.FlatStyle = FlatStyle.System;
            buttonClose.Location = new System.Drawing.Point(312, 138);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size(90, 23);
            buttonClose.TabIndex = 3;
            buttonClose.Text = "Close";
            // 
            // SendingForm
            // 
            AcceptButton = buttonClose;
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            CancelButton = buttonClose;
            ClientSize = new System.Drawing.Size(414, 173);
            Controls.Add(labelStatus);
            Controls.Add(textReply);
            Controls.Add(buttonSave);
            Controls.Add(buttonClose);
            Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SendingForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Report Sending";
            ResumeLayout(false);
        }

        #endregion

        protected override void OnShown(System.EventArgs e) {
            base.OnShown(e);
            // The worker is started here rather than in the constructor, so the window is already
            // visible while the report is sent.
            worker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e) {
            e.Result = Sender.SendReport(Message);
        }

        /// <summary>
        /// SendReport returns the receiver's reply, or its own failure text when nothing was sent.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // The user can close the form from the title bar while sending. The worker still
            // completes later, and touching controls of the disposed form would throw.
            if (IsDisposed)
                return;
            labelStatus.Text = "Reply of the report receiver:";
            textReply.Text = (string)e.Result;
            // Close stays disabled until a reply is shown.
            buttonClose.Enabled = true;
            buttonClose.Focus();
        }

        private void buttonSave_Click(object sender, System.EventArgs e) {
            using (var dlg = new SaveFileDialog()) {
                dlg.FileName = "ErrorReport.txt";
                dlg.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                // Saving is separate from sending and does not wait for the worker.
                Sender.SaveReport(dlg.FileName, Message);
            }
        }
    }
}
