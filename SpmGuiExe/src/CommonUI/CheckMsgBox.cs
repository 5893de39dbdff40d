/*
 * Shows a modal message dialog with an information icon, a wrapped message, a "don't show again"
 * checkbox and a row of buttons built from a MessageBoxButtons value. The constructor runs the
 * designer layout, then the MessageText setter measures the text and sets the form height, and
 * only then are the buttons and checkbox placed in the bottom strip, since their positions depend
 * on that height. Closing is blocked unless a button was clicked or the current DialogResult
 * matches a button's result. Callers read DontShowInFuture after showing the dialog to learn the
 * checkbox state.
 */
namespace CommonUI {
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;

internal class CheckMsgBox : System.Windows.Forms.Form {
	private const int button_area_height = 38;
	private Button [] bs;
	/// <summary>
	/// Set by any button's Click handler so that CheckMsgBox_Closing lets the close go ahead
	/// without checking DialogResult.
	/// </summary>
	private bool closedByButton;
	private int StringHeight;
	public string HelpTopic = string.Empty;
	private System.Windows.Forms.CheckBox checkAgain;
	private System.Windows.Forms.Label labelText;
	private System.Windows.Forms.GroupBox bevelBottom;
	private System.ComponentModel.Container components = null;

	public CheckMsgBox (string displayText, MessageBoxButtons buttons) {
		InitializeComponent ();
		this.Text = SpmEngine.ApplicationInfo.ProductName;
		MessageText = displayText;
		switch (buttons) {
		case MessageBoxButtons.OK:
			bs = new Button [1];
			bs [0] = new Button ();
			bs [0].Text = "OK";
			bs [0].DialogResult = DialogResult.OK;
			break;
		case MessageBoxButtons.OKCancel:
			bs = new Button [2];
			bs [0] = new Button ();
			bs [0].Text = "OK";
			bs [0].DialogResult = DialogResult.OK;
			bs [1] = new Button ();
			bs [1].Text = "Cancel";
			bs [1].DialogResult = DialogResult.Cancel;
			break;
		case MessageBoxButtons.YesNo:
			bs = new Button [2];
			bs [0] = new Button ();
			bs [0].Text = "&Yes";
			bs [0].DialogResult = DialogResult.Yes;
			bs [1] = new Button ();
			bs [1].Text = "&No";
			bs [1].DialogResult = DialogResult.No;
			break;
		case MessageBoxButtons.YesNoCancel:
			bs = new Button [3];
			bs [0] = new Button ();
			bs [0].Text = "&Yes";
			bs [0].DialogResult = DialogResult.Yes;
			bs [1] = new Button ();
			bs [1].Text = "&No";
			bs [1].DialogResult = DialogResult.No;
			bs [2] = new Button ();
			bs [2].Text = "Cancel";
			bs [2].DialogResult = DialogResult.Cancel;
			break;
		// The remaining MessageBoxButtons values are not supported.
		default:
			// The message is just the enum name, for example "AbortRetryIgnore".
			throw new System.Exception (buttons.ToString ());
		}
		// Key events go to the focused control, so Ctrl+C is hooked on every button as well as the
		// checkbox.
		foreach (Button b in bs)
			b.KeyDown += new KeyEventHandler (Element_KeyDown);
		int n = bs.Length;
		int distance_between_buttons = 8;
		// X position of the first button, which is 10 pixels right of the checkbox so the buttons
		// sit beside it in the same strip.
		int cwidth = checkAgain.Right + 10;
		// At design size cwidth is 13 + 187 + 10 = 210, so two default 75-pixel buttons give 210 +
		// 150 + 24 = 384.
		this.Width = cwidth + n * bs [0].Width + (n + 1) * distance_between_buttons;
		for (int i = 0; i < bs.Length; i++) {
			bs [i].FlatStyle = System.Windows.Forms.FlatStyle.System;
			// Centers each button vertically in the bottom 38-pixel strip; this relies on
			// MessageText having already set the form height.
			bs [i].Location = new Point (cwidth + i * (bs[0].Width + distance_between_buttons), this.ClientRectangle.Height - button_area_height + (button_area_height - bs [i].Height) / 2);
			// Indices start at 2, after the label (0) and the checkbox (1).
			bs [i].TabIndex = 2 + i;
			bs [i].Visible = true;
			bs [i].Click += new EventHandler (button_Click);
			this.Controls.Add (bs [i]);
			// An OK button becomes AcceptButton, so Enter presses it, and a Cancel button becomes
			// CancelButton, so Esc presses it; with YesNo neither is set.
			switch (bs [i].DialogResult) {
			case DialogResult.OK:
				AcceptButton = bs [i];
				break;
			case DialogResult.Cancel:
				CancelButton = bs [i];
				break;
			default:
				break;
			}
		}
		// Moves the checkbox from its designer Top of 120 into the same vertical band as the
		// buttons.
		checkAgain.Top = this.ClientRectangle.Height - button_area_height + (button_area_height - checkAgain.Height) / 2;
		// Reset to None so the Closing check starts with no result that could match a button.
		DialogResult = DialogResult.None;
	}

	protected override void Dispose (bool disposing) {
		if (disposing) {
			if (components != null) {
				components.Dispose ();
			}
		}
		base.Dispose (disposing);
	}

	/// <summary>
	/// Design-time layout; the label height, form height and checkbox Top set here are later
	/// overwritten by MessageText and the constructor.
	/// </summary>
	private void InitializeComponent() {
		this.checkAgain = new System.Windows.Forms.CheckBox();
		this.labelText = new System.Windows.Forms.Label();
		this.bevelBottom = new System.Windows.Forms.GroupBox();
		this.SuspendLayout();
		// 
		// checkAgain
		// 
		this.checkAgain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
		this.checkAgain.FlatStyle = System.Windows.Forms.FlatStyle.System;
		this.checkAgain.Location = new System.Drawing.Point(13, 120);
		this.checkAgain.Name = "checkAgain";
		this.checkAgain.Size = new System.Drawing.Size(187, 24);
		this.checkAgain.TabIndex = 1;
		this.checkAgain.Text = "   Don\'t show this dialog box again";
		this.checkAgain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Element_KeyDown);
		// 
		// labelText
		// 
		this.labelText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.labelText.Location = new System.Drawing.Point(58, 24);
		this.labelText.Name = "labelText";
		this.labelText.Size = new System.Drawing.Size(238, 60);
		this.labelText.TabIndex = 0;
		this.labelText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// bevelBottom
		// 
		this.bevelBottom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.bevelBottom.Location = new System.Drawing.Point(-15, 108);
		this.bevelBottom.Name = "bevelBottom";
		this.bevelBottom.Size = new System.Drawing.Size(335, 2);
		this.bevelBottom.TabIndex = 2;
		this.bevelBottom.TabStop = false;
		// 
		// CheckMsgBox
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		this.ClientSize = new System.Drawing.Size(304, 146);
		this.Controls.Add(this.bevelBottom);
		this.Controls.Add(this.labelText);
		this.Controls.Add(this.checkAgain);
		this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "CheckMsgBox";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Closing += new System.ComponentModel.CancelEventHandler(this.CheckMsgBox_Closing);
		this.Activated += new System.EventHandler(this.CheckMsgBox_Activated);
		this.Paint += new System.Windows.Forms.PaintEventHandler(this.CheckMsgBox_Paint);
		this.ResumeLayout(false);

	}

	void Element_KeyDown (object sender, KeyEventArgs e) {
		if ((e.KeyCode == Keys.C) && e.Control) {
			// Copy current dialog text to clipboard
			string s = "";
			string dash = "";
			for (int i = 0; i < 27; i++)
				dash += "-";
			dash += System.Environment.NewLine;
			// With YesNo the copied text is a dash line, the title, a dash line, the message, a
			// dash line, "Yes   No   " and a final dash line; the ampersands are stripped from the
			// button texts.
			s = dash + this.Text + System.Environment.NewLine + dash + labelText.Text + System.Environment.NewLine + dash;
			string but = "";
			foreach (Button b in bs)
				but += b.Text.Replace("&", "") + "   ";
			s += but + System.Environment.NewLine + dash;
			Clipboard.SetDataObject (s);
		}
	}

	private string MessageText { set {
		this.labelText.Text = value;
		// Resets the label to 57 pixels so that the growth test below always compares against the
		// same base height.
		this.labelText.Height = 57;
		System.Drawing.Graphics g = labelText.CreateGraphics ();
		CharacterRange [] cr = {new CharacterRange (0, value.Length)};
		StringFormat strFmt = new StringFormat ();
		strFmt.SetMeasurableCharacterRanges (cr);
		// Measures within the label's width and a 2000-pixel height, so the text wraps as it does
		// in the label and its height is not clipped.
		Region [] rgn = g.MeasureCharacterRanges (labelText.Text, labelText.Font, new Rectangle (0, 0, labelText.Width, 2000), strFmt);
		RectangleF rect = rgn [0].GetBounds (g);
		rgn [0].Dispose ();
		strFmt.Dispose ();
		g.Dispose ();
		int h = (int) Math.Round (rect.Height);
		StringHeight = h;
		// The label grows only when the measured text comes within 10 pixels of its 57-pixel
		// height; a measured 60 gives a label of 80 and a form of 150.
		if (h >= labelText.Height - 10)
			labelText.Height = h + 20;
		labelText.Top = 0;
		// Adds 70 pixels for the bevel and the button strip; a label left at 57 gives a form
		// height of 127.
		this.Height = labelText.Height + 70;
	} }

	public bool DontShowInFuture {
		get {
			// Still readable after the dialog has closed, because it only reads the checkbox
			// state.
			return checkAgain.Checked;
		}
	}

	/// <summary>
	/// Closing that did not come from a button click is cancelled unless the current DialogResult
	/// equals one of the buttons' results; title-bar close and Alt+F4 therefore work only when such
	/// a button exists.
	/// </summary>
	private void CheckMsgBox_Closing (object sender, CancelEventArgs e)
	{
		if (closedByButton)
			return;
		bool b = false;
		foreach (Button bu in bs)
			if (bu.DialogResult == DialogResult) {
				b = true;
				break;
			}
		if (!b)
			e.Cancel = true;
	}

	private void CheckMsgBox_Activated (object sender, EventArgs e)
	{
		// Gives the first button (OK or Yes) the focus each time the form is activated.
		bs [0].Focus ();
	}

	private void button_Click(object sender, EventArgs e)
	{
		// The form closes after this click is handled, so the flag is already set when Closing
		// runs.
		closedByButton = true;
	}

	private void CheckMsgBox_Paint(object sender, PaintEventArgs e)
	{
		Rectangle cr = this.ClientRectangle;
		cr.Height -= button_area_height;
		Icon icon = SystemIcons.Information;
		// Centers the icon in the margin left of the label and in the area above the buttons.
		int x = (labelText.Left - icon.Width) / 2;
		int y = (this.ClientRectangle.Height - button_area_height - icon.Height) / 2;
		e.Graphics.DrawIcon (icon, x, y);
	}
}
}
