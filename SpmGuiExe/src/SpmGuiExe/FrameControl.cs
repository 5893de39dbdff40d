using System.Drawing;
using System.Windows.Forms;

namespace SpmGuiExe
{
	/// <summary>
	/// Container that draws a one-pixel frame along its edges; docked children keep inside it.
	/// </summary>
	internal class FrameControl : UserControl
	{
		public FrameControl()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);
			Padding = new Padding(1);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
		}
	}
}
