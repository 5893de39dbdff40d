/*
 * Builds the trial notice from one reading of ApplicationInfo.DaysForTest, taken when the form is
 * created. That number picks the title and text, whether Continue exists, and which button Enter
 * presses. When the form is shown with ShowDialog, Continue ends it with OK and Close or Escape
 * ends it with Cancel. Buy Now passes the expired flag to UrlController.Inst.BuyNow. Activate
 * opens ActivateForm modally over this form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SpmEngine;
using SpmGuiExe.Activation;

namespace SpmGuiExe
{
	/// <summary>
	/// Evaluation notice shown while the program is not activated: the days left of the trial
	/// (ApplicationInfo.DaysForTest), Buy Now and Activate. Continue closes the form with OK only
	/// while days remain; with none left the form offers no way on.
	/// </summary>
	internal class TrialForm : Form
	{
		private readonly bool Expired;
		private readonly int Days;

		internal Label labelTitle;
		internal Label labelDays;
		internal Label labelText;
		internal Button buttonBuy;
		internal Button buttonActivate;
		internal Button buttonContinue;
		internal Button buttonClose;

		/// <summary>
		/// expired only chooses the page Buy Now opens; the days left decide whether Continue is
		/// offered.
		/// </summary>
		public TrialForm(bool expired)
		{
			Expired = expired;
			Days = ApplicationInfo.DaysForTest();

			InitializeComponent();

			Text = ApplicationInfo.ProductName;
			Icon = Painting.Images.MainIcon;
			if (Days > 0)
			{
				labelTitle.Text = "Thank you for evaluating " + ApplicationInfo.ProductName;
				// The plural s is dropped only for exactly one: Days 1 gives "1 more day", Days 3
				// gives "3 more days"; labelDays below uses the same rule.
				labelText.Text = string.Format("You can evaluate {0} for {1} more day{2}. To use it after that, buy a license and activate the program with the license ID and activation code you receive.",
					ApplicationInfo.ProductName, Days, Days == 1 ? string.Empty : "s");
			}
			else
			{
				labelTitle.Text = "The evaluation period has ended";
				labelText.Text = string.Format("To go on using {0}, buy a license and activate the program with the license ID and activation code you receive.",
					ApplicationInfo.ProductName);
			}
			labelDays.Text = string.Format("{0} day{1} left", Days, Days == 1 ? string.Empty : "s");

			buttonContinue.Visible = Days > 0;
			buttonContinue.Enabled = Days > 0;
			// With zero or fewer days left, Continue is both hidden and disabled, so Enter and the
			// first focus go to Buy Now instead.
			AcceptButton = (Days > 0) ? buttonContinue : buttonBuy;
			ActiveControl = (Control)AcceptButton;
			// buttonClose carries DialogResult.Cancel, so Escape and the Close button both end the
			// dialog with Cancel without a click handler.
			CancelButton = buttonClose;

			buttonBuy.Click += new EventHandler(buttonBuy_Click);
			buttonActivate.Click += new EventHandler(buttonActivate_Click);
			buttonContinue.Click += new EventHandler(buttonContinue_Click);
		}

		private void InitializeComponent()
		{
			this.labelTitle = new Label();
			this.labelDays = new Label();
			this.labelText = new Label();
			this.buttonBuy = new Button();
			this.buttonActivate = new Button();
			this.buttonContinue = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new Font("Tahoma", 10F, FontStyle.Bold);
			this.labelTitle.Location = new Point(12, 12);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new Size(396, 20);
			this.labelTitle.TabIndex = 0;
			// 
			// labelDays
			// 
			this.labelDays.Font = new Font("Tahoma", 14.25F, FontStyle.Bold);
			this.labelDays.ForeColor = Painting.Colors.Link;
			this.labelDays.Location = new Point(12, 40);
			this.labelDays.Name = "labelDays";
			this.labelDays.Size = new Size(396, 28);
			this.labelDays.TabIndex = 1;
			// 
			// labelText
			// 
			this.labelText.Location = new Point(12, 76);
			this.labelText.Name = "labelText";
			this.labelText.Size = new Size(396, 56);
			this.labelText.TabIndex = 2;
			// 
			// buttonBuy
			// 
			this.buttonBuy.Location = new Point(12, 148);
			this.buttonBuy.Name = "buttonBuy";
			this.buttonBuy.Size = new Size(90, 25);
			this.buttonBuy.TabIndex = 3;
			this.buttonBuy.Text = "&Buy Now";
			// 
			// buttonActivate
			// 
			this.buttonActivate.Location = new Point(108, 148);
			this.buttonActivate.Name = "buttonActivate";
			this.buttonActivate.Size = new Size(90, 25);
			this.buttonActivate.TabIndex = 4;
			this.buttonActivate.Text = "&Activate...";
			// 
			// buttonContinue
			// 
			this.buttonContinue.Location = new Point(222, 148);
			this.buttonContinue.Name = "buttonContinue";
			this.buttonContinue.Size = new Size(90, 25);
			this.buttonContinue.TabIndex = 5;
			this.buttonContinue.Text = "&Continue";
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = DialogResult.Cancel;
			this.buttonClose.Location = new Point(318, 148);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new Size(90, 25);
			this.buttonClose.TabIndex = 6;
			this.buttonClose.Text = "Close";
			// 
			// TrialForm
			// 
			this.ClientSize = new Size(420, 185);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.labelDays);
			this.Controls.Add(this.labelText);
			this.Controls.Add(this.buttonBuy);
			this.Controls.Add(this.buttonActivate);
			this.Controls.Add(this.buttonContinue);
			this.Controls.Add(this.buttonClose);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TrialForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		private void buttonBuy_Click(object sender, EventArgs e)
		{
			UrlController.Inst.BuyNow(Expired);
		}

		private void buttonActivate_Click(object sender, EventArgs e)
		{
			// A finished activation restarts the program from ActivateForm itself.
			using (ActivateForm af = new ActivateForm())
			{
				af.ShowDialog(this);
			}
		}

		private void buttonContinue_Click(object sender, EventArgs e)
		{
			// The click handler checks Days again, so it can return OK only while trial days
			// remain.
			if (Days > 0)
			{
				DialogResult = DialogResult.OK;
			}
		}
	}
}
