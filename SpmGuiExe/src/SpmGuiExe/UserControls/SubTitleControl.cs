/*
 * Draws a bold caption centred vertically and then an etched line of two pixel rows from 4 pixels
 * past the caption to the right edge. Setting Caption repaints the control, and ResizeRedraw
 * repaints it on every resize.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SpmGuiExe.UserControls
{
	/// <summary>
	/// Section caption of a wizard page: the caption in bold, then a line to the right edge.
	/// </summary>
	internal class SubTitleControl : UserControl
	{
		private string _Caption = string.Empty;

		public SubTitleControl()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		public string Caption
		{
			get { return _Caption; }
			set
			{
				_Caption = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Font font = Painting.Fonts.Tahoma8Bold;
			SizeF size = e.Graphics.MeasureString(_Caption, font);
			using (Brush brush = new SolidBrush(Painting.Colors.Fonts))
			{
				e.Graphics.DrawString(_Caption, font, brush, 0, (Height - size.Height) / 2);
			}
			int x = (int)size.Width + 4;
			int y = Height / 2;
			// The line is skipped when the caption leaves no room: a 100-pixel caption in a
			// 90-pixel control gives x = 104.
			if (x < Width)
			{
				e.Graphics.DrawLine(SystemPens.ControlDark, x, y, Width, y);
				e.Graphics.DrawLine(SystemPens.ControlLightLight, x, y + 1, Width, y + 1);
			}
		}
	}
}
