/*
 * Provides a user control that shows a Diagrammatizer inside a ScrollableContainer, which sits in
 * a FrameControl docked to fill the control. The container is inset one pixel on each side of the
 * frame and anchored to all edges, so it resizes with the frame.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;

using SpmEngine;

namespace SpmGuiExe
{
	internal class DiagramPanel : System.Windows.Forms.UserControl
	{
		#region -- Designer Section --

		/// <summary>
		/// Internal, so other code in the assembly can reach the hosted diagram.
		/// </summary>
		internal Diagrammatizer diagrammatizer;

		#region Constructor

		public DiagramPanel()
		{
			this.InitializeComponent();
			// Set after InitializeComponent so the shared painting background color replaces the
			// designer default.
			this.BackColor = Painting.Colors.Back;
		}

		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.frame = new SpmGuiExe.FrameControl();
			this.scrollableContainer = new SpmGuiExe.ScrollableContainer();
			this.diagrammatizer = new SpmGuiExe.Diagrammatizer();
			this.frame.SuspendLayout();
			this.scrollableContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// frame
			// 
			this.frame.Controls.Add(this.scrollableContainer);
			this.frame.Dock = System.Windows.Forms.DockStyle.Fill;
			this.frame.Location = new System.Drawing.Point(0, 0);
			this.frame.Name = "frame";
			this.frame.Size = new System.Drawing.Size(150, 150);
			this.frame.TabIndex = 0;
			// 
			// scrollableContainer
			// 
			this.scrollableContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.scrollableContainer.Controls.Add(this.diagrammatizer);
			this.scrollableContainer.Location = new System.Drawing.Point(1, 1);
			this.scrollableContainer.Name = "scrollableContainer";
			this.scrollableContainer.Size = new System.Drawing.Size(148, 148);
			this.scrollableContainer.TabIndex = 1; 
			// 
			// diagrammatizer
			// 
			this.diagrammatizer.Location = new System.Drawing.Point(0, 0);
			this.diagrammatizer.Name = "diagrammatizer";
			this.diagrammatizer.Size = new System.Drawing.Size(146, 146);
			this.diagrammatizer.TabIndex = 0;
			this.diagrammatizer.TabStop = false;
			// 
			// DiagramPanel
			// 
			this.Controls.Add(this.frame);
			this.Name = "DiagramPanel";
			this.frame.ResumeLayout(false);
			this.scrollableContainer.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        private SpmGuiExe.FrameControl frame;
        private SpmGuiExe.ScrollableContainer scrollableContainer;

		#endregion
	}
}
