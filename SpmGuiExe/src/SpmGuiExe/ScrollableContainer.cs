/*
 * Hosts a single child control and scrolls it by moving the child to negative offsets equal to the
 * scroll bar values. SetSize takes the child's full size and creates each scroll bar the first
 * time it is needed, laying it over the container's edge. It then shows or hides each bar by
 * comparing that size with the container's own. Adding a second control that is not a scroll bar
 * throws.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SpmEngine;

namespace SpmGuiExe {
	/// <summary>
	/// Contains some control to allow for scrolling to small to allow full pass
	/// through window.
	/// </summary>
	internal class ScrollableContainer : System.Windows.Forms.UserControl {
		/// <summary>
		/// When true, a reset starts the horizontal bar at its rightmost reachable position rather
		/// than at 0.
		/// </summary>
		public bool PinToRight;

		private VScrollBar vertScroller;
		private HScrollBar horScroller;
		private Control Child;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ScrollableContainer() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		} // Dispose
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
		}
		#endregion

		public void SetSize( Size size, bool reset ) {
			bool bUseHorScroll = size.Width > this.Width;
			bool bUseVertScroll = size.Height > this.Height;

			if (bUseHorScroll && (horScroller == null)) {
				horScroller = new HScrollBar();
				horScroller.Anchor = ((AnchorStyles) (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
				horScroller.Location = new System.Drawing.Point(0, this.Height - horScroller.Height);
				horScroller.Width = this.Width;
				// The field is assigned before Controls.Add so OnControlAdded recognises the bar
				// and does not take it for the child.
				this.Controls.Add(horScroller);
				horScroller.BringToFront();

				horScroller.ValueChanged +=new EventHandler(horScroller_ValueChanged);
			}

			if (horScroller != null) {
				if (reset) {
					horScroller.Maximum = size.Width;
					if (bUseHorScroll) {
						horScroller.LargeChange = this.Width;
					}
					if (PinToRight) {
						// The highest value a user can reach is Maximum - LargeChange + 1: a width
						// of 200 and content of 500 give 500 - 200 + 1 = 301, so the child's Left
						// becomes -301.
						horScroller.Value = horScroller.Maximum - horScroller.LargeChange + 1;
					} else {
						horScroller.Value = 0;
					}
				}
				// An existing bar is kept but hidden once the content fits again.
				horScroller.Visible = bUseHorScroll;
			}

			if (bUseVertScroll && (vertScroller == null)) {
				vertScroller = new VScrollBar();
				vertScroller.Anchor = ((AnchorStyles) (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right));
				vertScroller.Location = new Point(this.Width - vertScroller.Width, 0);
				vertScroller.Height = this.Height;
				this.Controls.Add(vertScroller);
				vertScroller.BringToFront();

				vertScroller.ValueChanged +=new EventHandler(vertScroller_ValueChanged);
			}

			if (vertScroller != null) {
				if (reset) {
					vertScroller.Value = 0;
					vertScroller.Maximum = size.Height;
				}
				vertScroller.Visible = bUseVertScroll;
				if (bUseVertScroll) {
					vertScroller.LargeChange = this.Height;
				}
			}
		} // SetSize

		protected override void OnControlAdded(ControlEventArgs e) {
			if ((e.Control != vertScroller) && (e.Control != horScroller))
			{
				if (Child != null) {
					// Only one child is supported; a second one is rejected with its type and name
					// in the message.
					throw new NotSupportedException(Child.GetType().ToString() + " " + Child.Name);
				}
				Child = e.Control;
			}
			base.OnControlAdded(e);
		} // OnControlAdded

		private void horScroller_ValueChanged(object sender, EventArgs e)
		{
			// The negative offset shifts the child left so the scrolled-to part shows at the
			// container's edge.
			if ( Child != null )
				Child.Left = -horScroller.Value;
		}

		private void vertScroller_ValueChanged(object sender, EventArgs e)
		{
			if ( Child != null )
				Child.Top = -vertScroller.Value;
		}

	} // ScrollableContainer
} // SpmGuiExe namespace
