using System.Drawing;
using System.Windows.Forms;

namespace SpmGuiExe.UserControls
{
	/// <summary>
	/// Etched horizontal separator line across the middle of the control.
	/// </summary>
	internal class LineControl : UserControl
	{
		public LineControl()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);
			TabStop = false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int y = (Height - 2) / 2;
			e.Graphics.DrawLine(SystemPens.ControlDark, 0, y, Width, y);
			e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, y + 1, Width, y + 1);
		}
	}
}
