/*
 * A fixed dialog base that paints a white title band at the top and a separator above a bottom
 * strip, with both heights scaled by Painting.ScaleFactor in the constructor. Subclasses fill
 * panels, switch between them with ShowPanel and read the visible one through CurrentPanel. On
 * first activation, focus moves into that panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SpmGuiExe
{
	internal class TemplateForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Height of the bottom strip, measured up from the form's bottom edge; OnPaint draws the
        /// separator at Height - BOTTOMH.
        /// </summary>
        protected int BOTTOMH;
        private int TOPH;

        private string _Title="";

        private System.ComponentModel.Container components = null;

        public TemplateForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // The scaled value is truncated and then 1 is added: with ScaleFactor 1.5, BOTTOMH =
            // (int)121.5 + 1 = 122 and TOPH = (int)52.5 + 1 = 53.
            BOTTOMH = (int)(81 * Painting.ScaleFactor) + 1;
            TOPH = (int)(35 * Painting.ScaleFactor) + 1;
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



        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TemplateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(479, 313);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TemplateForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

        }

        /// <summary>
        /// F1 raises HelpRequested here: Mono's X11 driver sends no WM_HELP for it.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            if (keyData == Keys.F1) {
                OnHelpRequested(new HelpEventArgs(MousePosition));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Repaints only while visible; a hidden form shows the new title when it next paints.
        /// </summary>
        public string Title { get { return _Title; } set { _Title = value; if (Visible) Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            Console.WriteLine(CurrentAutoScaleDimensions.Width);
            Console.WriteLine(CurrentAutoScaleDimensions.Height);
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // Band and lines span the form's full Width, and the bottom line is placed from the
            // form's Height rather than the client size.
            g.FillRectangle(Brushes.White, 0, 0, Width, TOPH);
            g.DrawLine(SystemPens.ControlDark, 0, TOPH, Width, TOPH);
            g.DrawLine(SystemPens.ControlDark, 0, Height - BOTTOMH, Width, Height - BOTTOMH);
            g.DrawString(_Title, Painting.Fonts.Tahoma10Bold, SystemBrushes.ControlText, 12, 12);
        }

        protected Panel[] panels;

        protected virtual void FocusFirstElement() {
            Panel p = CurrentPanel;
            if (p != null) {
                foreach (Control c in p.Controls) {
                    // Unchecked radio buttons are skipped so focus lands on the selected option of
                    // a group.
                    if (c is RadioButton && ((RadioButton)c).Checked == false) continue;
                    if (c.TabStop && c.CanFocus) {
                        c.Focus();
                        break;
                    }
                }
            }
        }

        protected void ShowPanel(int panelIndex) {
            // Out-of-range indexes are ignored and the current panel stays shown; panels must
            // already be assigned.
            if (panelIndex < 0 || panelIndex >= this.panels.Length) return;
            Panel panel = this.panels[panelIndex];
            panel.Visible = true;
            panel.BringToFront();
            for (int i = 0; i < this.panels.Length; i++) {
                if (this.panels[i] != panel) this.panels[i].Visible = false;
            }
        }

        protected Panel CurrentPanel {
            get {
                if (panels != null) {
                    foreach (Panel p in panels) {
                        // If several panels are visible, the earliest in the array wins.
                        if (p.Visible) return p;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Limits FocusFirstElement to the first activation, so returning to the form keeps the
        /// user's focus where it was.
        /// </summary>
        bool bActivated = false;
        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            if (!bActivated) {
                this.FocusFirstElement();
                bActivated = true;
            }
        }
    
        public void Initialize() {
        
        }
        
    }
}
