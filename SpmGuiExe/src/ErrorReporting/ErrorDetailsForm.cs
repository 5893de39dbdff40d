/*
 * Shows a modal error-details dialog with a tree of pages on the left. Selecting a page either
 * fills one shared read-only text box or switches to a form for the user's name, e-mail and
 * comment. Each constructor stores the section texts and adds a tree node only for a section that
 * has text. Selecting a node runs tree_AfterSelect, which sets the text and calls ShowPanel. OK
 * closes the dialog with DialogResult.OK. When the form was built from SqlErrorInfo, OK first
 * packs the user's input into an ErrorMessage and shows a SendingForm.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpmEngine;

namespace ErrorReporting {
    internal class ErrorDetailsForm : Form {
        private readonly Exception Exception;
        private readonly string CurrentScript;
        private readonly string ObjDescription;
        private readonly string ErrorInfoText;
        private readonly string EnvInfoText;
        private TreeNode nodeScript;
        private TreeNode nodeObjDescription;
        private TreeNode nodeEnvInfo;
        private TreeNode nodeComment;
        private TreeNode nodeErrorInfo;
        private Panel[] panels;
        private readonly bool CanSendReport;

        /// <summary>
        /// InitializeComponent must run before the panels array is built, because the panel fields
        /// are null until then. The designer lays out the wide "Send Error Report" button, so the
        /// non-sending case shrinks it to 75 px and moves it right, keeping its right edge at 422.
        /// </summary>
        private ErrorDetailsForm(bool canSend, Exception exception) {
            Exception = exception;
            CanSendReport = canSend;
            InitializeComponent();
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            panels = new[] {panelGeneral, panelComment};
            if (CanSendReport) {
                buttonOK.Bounds = new Rectangle(310, 387, 112, 23);
                buttonOK.Text = "Send Error Report";
            } else {
                buttonOK.Bounds = new Rectangle(347, 387, 75, 23);
                buttonOK.Text = "OK";
            }
            LinkHandlers();
        }

        /// <summary>
        /// A form built from an ErrorMessage cannot send, and it never shows script or object
        /// pages. The tree font is bold, but each node given the form's regular Font shows in
        /// regular weight. "Your comment" has no NodeFont, so it alone stays bold.
        /// </summary>
        internal ErrorDetailsForm(ErrorMessage message) : this(false, message.Exception) {
            ErrorInfoText = message.ErrorToString();
            EnvInfoText = ErrorMessage.EnvironmentInfo;

            tree.BeginUpdate();
            tree.Font = new Font(tree.Font, FontStyle.Bold);

            // If the error text is empty, nodeErrorInfo stays null. ShowDialog(false) then sets
            // SelectedNode to null, so no page is selected at first.
            if (ErrorInfoText != null && ErrorInfoText.Length > 0) {
                nodeErrorInfo = tree.Nodes.Add("Error info");
                nodeErrorInfo.NodeFont = Font;
            }

            nodeEnvInfo = tree.Nodes.Add("Environment info");
            nodeEnvInfo.NodeFont = Font;

            nodeComment = tree.Nodes.Add("Your comment");

            tree.EndUpdate();
        }

        /// <summary>
        /// A null errorInfo passes a null Exception and leaves script, details and description
        /// null. In that case only the environment and comment nodes appear.
        /// </summary>
        internal ErrorDetailsForm(SqlErrorInfo errorInfo) : this(true, errorInfo == null ? null : errorInfo.Exception) {
            EnvInfoText = ErrorMessage.EnvironmentInfo;
            if (errorInfo != null) {
                CurrentScript = errorInfo.Script;
                ErrorInfoText = errorInfo.ExceptionDetails;
                ObjDescription = errorInfo.Description;
            }
            tree.BeginUpdate();
            tree.Font = new Font(tree.Font, FontStyle.Bold);

            if (ErrorInfoText != null && ErrorInfoText.Length > 0) {
                nodeErrorInfo = tree.Nodes.Add("Error info");
                nodeErrorInfo.NodeFont = Font;
            }
            
            if (CurrentScript != null && CurrentScript.Length > 0) {
                nodeScript = tree.Nodes.Add("Script to execute");
                nodeScript.NodeFont = Font;
            }

            if (ObjDescription != null && ObjDescription.Length > 0) {
                nodeObjDescription = tree.Nodes.Add("Object description");
                nodeObjDescription.NodeFont = Font;
            }
            
            nodeEnvInfo = tree.Nodes.Add("Environment info");
            nodeEnvInfo.NodeFont = Font;

            nodeComment = tree.Nodes.Add("Your comment");

            tree.EndUpdate();
            // If nodeErrorInfo is null, nothing is selected here. ShowDialog sets the selection
            // again anyway.
            tree.SelectedNode = nodeErrorInfo;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private GroupBox bevelBottom;
        private Button buttonOK;
        private Button buttonCancel;
        private TreeView tree;
        private Panel panelGeneral;
        private TextBox textGeneral;
        private Panel panelComment;
        private Label labelName;
        private TextBox textName;
        private TextBox textMail;
        private Label labelMail;
        private TextBox textComment;
        private Label labelComment;
        private Container components;

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            bevelBottom = new GroupBox();
            buttonOK = new Button();
            buttonCancel = new Button();
            tree = new TreeView();
            panelGeneral = new Panel();
            textGeneral = new TextBox();
            panelComment = new Panel();
            textComment = new TextBox();
            labelComment = new Label();
            textMail = new TextBox();
            labelMail = new Label();
            textName = new TextBox();
            labelName = new Label();
            panelGeneral.SuspendLayout();
            panelComment.SuspendLayout();
            SuspendLayout();

            // 
            // bevelBottom
            // 
            bevelBottom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            bevelBottom.Location = new Point(0, 372);
            bevelBottom.Name = "bevelBottom";
            bevelBottom.Size = new Size(574, 2);
            bevelBottom.TabIndex = 2;
            bevelBottom.TabStop = false;
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.FlatStyle = FlatStyle.System;
            buttonOK.Location = new Point(310, 387);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(112, 23);
            buttonOK.TabIndex = 3;
            buttonOK.Text = "Send Error Report";
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.FlatStyle = FlatStyle.System;
            buttonCancel.Location = new Point(432, 387);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 4;
            buttonCancel.Text = "Cancel";
            // 
            // tree
            // 
            tree.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            tree.HideSelection = false;
            tree.Location = new Point(15, 15);
            tree.Name = "tree";
            tree.Scrollable = false;
            tree.ShowLines = false;
            tree.ShowPlusMinus = false;
            tree.ShowRootLines = false;
            tree.Size = new Size(150, 345);
            tree.TabIndex = 0;
            // 
            // panelGeneral
            // 
            panelGeneral.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left |
                                  AnchorStyles.Right;
            panelGeneral.Controls.Add(textGeneral);
            panelGeneral.Location = new Point(175, 15);
            panelGeneral.Name = "panelGeneral";
            panelGeneral.Size = new Size(335, 345);
            panelGeneral.TabIndex = 1;
            // 
            // textGeneral
            // 
            textGeneral.Dock = DockStyle.Fill;
            textGeneral.Location = new Point(0, 0);
            textGeneral.Multiline = true;
            textGeneral.Name = "textGeneral";
            textGeneral.ReadOnly = true;
            textGeneral.ScrollBars = ScrollBars.Both;
            textGeneral.Size = new Size(335, 345);
            textGeneral.TabIndex = 1;
            // 
            // panelComment
            // 
            panelComment.Anchor =
                AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelComment.Controls.Add(textComment);
            panelComment.Controls.Add(labelComment);
            panelComment.Controls.Add(textMail);
            panelComment.Controls.Add(labelMail);
            panelComment.Controls.Add(textName);
            panelComment.Controls.Add(labelName);
            panelComment.Location = new Point(175, 15);
            panelComment.Name = "panelComment";
            panelComment.Size = new Size(335, 345);
            panelComment.TabIndex = 1;
            // 
            // textComment
            // 
            textComment.Dock = DockStyle.Bottom;
            textComment.Location = new Point(0, 95);
            textComment.Multiline = true;
            textComment.Name = "textComment";
            textComment.Size = new Size(335, 250);
            textComment.TabIndex = 5;
            // 
            // labelComment
            // 
            labelComment.AutoSize = true;
            labelComment.Location = new Point(0, 80);
            labelComment.Name = "labelComment";
            labelComment.Size = new Size(75, 13);
            labelComment.TabIndex = 4;
            labelComment.Text = "Your &comment";
            // 
            // textMail
            // 
            textMail.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textMail.Location = new Point(0, 55);
            textMail.Name = "textMail";
            textMail.Size = new Size(335, 21);
            textMail.TabIndex = 3;
            // 
            // labelMail
            // 
            labelMail.AutoSize = true;
            labelMail.Location = new Point(0, 40);
            labelMail.Name = "labelMail";
            labelMail.Size = new Size(60, 13);
            labelMail.TabIndex = 2;
            labelMail.Text = "Your &e-mail";
            // 
            // textName
            // 
            textName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textName.Location = new Point(0, 15);
            textName.Name = "textName";
            textName.Size = new Size(335, 21);
            textName.TabIndex = 1;
            // 
            // labelName
            // 
            labelName.AutoSize = true;
            labelName.Location = new Point(0, 0);
            labelName.Name = "labelName";
            labelName.Size = new Size(58, 13);
            labelName.TabIndex = 0;
            labelName.Text = "Your &name";
            // 
            // ErrorDetailsForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(524, 423);
            Controls.Add(tree);
            Controls.Add(bevelBottom);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            Controls.Add(panelGeneral);
            Controls.Add(panelComment);
            Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ErrorDetailsForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Error Details";
            panelGeneral.ResumeLayout(false);
            panelGeneral.PerformLayout();
            panelComment.ResumeLayout(false);
            panelComment.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private void LinkHandlers() {
            tree.AfterSelect += tree_AfterSelect;
            buttonOK.Click += buttonOK_Click;
        }

        /// <summary>
        /// Both panels sit at the same bounds (175,15, 335×345), so exactly the chosen one is made
        /// visible and the other hidden.
        /// </summary>
        private void ShowPanel(Panel panel) {
            foreach (var p in panels)
                p.Visible = p == panel;
        }

        /// <summary>
        /// Nodes are matched by reference against the stored fields. A section whose node was never
        /// created stays null and cannot match a real node. Choosing the comment node leaves
        /// textGeneral as it was.
        /// </summary>
        private void tree_AfterSelect(object sender, TreeViewEventArgs e) {
            if (e.Node == nodeErrorInfo) {
                textGeneral.Text = ErrorInfoText;
            } else if (e.Node == nodeObjDescription) {
                textGeneral.Text = ObjDescription;
            } else if (e.Node == nodeScript) {
                textGeneral.Text = CurrentScript;
            } else if (e.Node == nodeEnvInfo) {
                textGeneral.Text = EnvInfoText;
            }

            if (e.Node == nodeComment)
                ShowPanel(panelComment);
            else
                ShowPanel(panelGeneral);
        }

        /// <summary>
        /// Sets the starting page before the dialog opens, so AfterSelect has already filled the
        /// text or chosen the panel.
        /// </summary>
        public DialogResult ShowDialog(bool onCommentPage) {
            if (onCommentPage)
                tree.SelectedNode = nodeComment;
            else
                tree.SelectedNode = nodeErrorInfo;

            return base.ShowDialog();
        }

        /// <summary>
        /// DialogResult is set before sending, so the caller sees OK even after the sending dialog
        /// runs.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
            if (CanSendReport) {
                var errorSender = new ErrorSender();
                // The report is rebuilt from the stored exception and the user's fields.
                // ErrorInfoText and EnvInfoText are not copied into it here.
                var message = new ErrorMessage(Exception);
                message.UserComment = UserComment;
                message.UserName = UserName;
                message.UserEmail = UserMail;
                message.ObjDefinition = ObjDescription;
                message.Script = CurrentScript;
                // The sending dialog runs modally and is disposed before this form closes.
                using (var f = new SendingForm(errorSender, message)) {
                    f.ShowDialog();
                }
            }

            Close();
        }

        #region Public properties
        /// <summary>
        /// These properties read and write the text boxes directly, so a caller can prefill them
        /// before ShowDialog and read them afterwards.
        /// </summary>
        public string UserComment {
            get { return textComment.Text; }
            set { textComment.Text = value; }
        }

        public string UserMail {
            get { return textMail.Text; }
            set { textMail.Text = value; }
        }

        public string UserName {
            get { return textName.Text; }
            set { textName.Text = value; }
        }
        #endregion
    }
}
