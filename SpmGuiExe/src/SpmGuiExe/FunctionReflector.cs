/*
 * Draws a partition function as a horizontal strip on a cached bitmap and maps mouse positions on
 * it to a selected bound or partition. CreateOutline places every bound, either evenly or in
 * proportion to value differences, records its x in BoundOffsets and draws it. ReactMouse then
 * hit-tests against those stored positions. Every selection change accepted by SetSubObject
 * rebuilds the whole bitmap.
 */
using System;
using System.Drawing;

using SpmEngine;

namespace SpmGuiExe
{
	/// <summary>
	/// Представление функции-секционирования.
	/// </summary>
	internal class FunctionReflector : BaseReflector
	{
		/// <summary>
		/// The offsets array is sized once here, so the function's bound count must still match it
		/// whenever CreateOutline runs.
		/// </summary>
		public FunctionReflector(PartitionFunction function) : base(function)
		{
			this.BoundOffsets = new int[function.Bounds.Count];
		}

		#region Interaction

		/// <summary>
		/// Outside the vertical band 48..127 the selection is cleared. Otherwise the nearest bound
		/// is selected if it lies within DX (10) pixels, else the partition on the clicked side of
		/// it. With offsets 100 and 200: x=105 selects bound 0 and x=30 selects partition 0. At
		/// x=150 the distances tie, bound 0 is kept because the comparison is strict, and partition
		/// 1 is selected.
		/// </summary>
		public override bool ReactMouse(int x, int y)
		{
			// не попали в полосу, которая соединяет бэунды?
			if ((this.Function.Bounds.Count == 0) || (y > BAND_BOTTOM) || (y < BAND_TOP))
				return SetSubObject(DiagSelType.None, -1);

			int minDistIndex = -1;
			int minDist = int.MaxValue;
			bool LEFT = true; // мы оказались левее ай-того метки?
			for (int i = 0; i < Function.Bounds.Count; i++)
			{
				int dist = BoundOffsets[i] - x;
				if (Math.Abs(dist) < minDist)
				{
					LEFT = (x < BoundOffsets[i]);
					minDistIndex = i;
					minDist = Math.Abs(dist);
				}
			}

			if (minDist < DX)
				return SetSubObject(DiagSelType.Bound, minDistIndex);
			else if (LEFT)
				return SetSubObject(DiagSelType.Partition, minDistIndex);
			else
				return SetSubObject(DiagSelType.Partition, minDistIndex + 1);
		}

		public override object SelectedObject { get { return _selObject; } }

		public override int SelectedObjectIndex { get { return _selObjIndex; } }

		public override DiagSelType SelectedObjectType { get { return _selObjType; } }

		/// <summary>
		/// Returns false, with no redraw, when the same type and index are already selected. Only a
		/// bound selection with a non-negative index stores a SelectedObject; every other case
		/// leaves it null.
		/// </summary>
		public override bool SetSubObject(DiagSelType type, int index)
		{
			if (_selObjIndex == index && _selObjType == type)
				return false;

			_selObjIndex = index;
			_selObjType = type;

			switch (type)
			{
				case DiagSelType.Bound:
					if (index >= 0)
						_selObject = Function.Bounds[index];
					else
						_selObject = null;
					break;

				default:
					_selObject = null;
					break;
			}

			CreateOutline();
			return true;
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Пересчитывает все.
		/// </summary>
		protected override void CreateOutline()
		{
			// The previous bitmap is disposed and a new one is made at least MIN_HEIGHT (157)
			// tall.
			int myWidth = this.SuggestedSize.Width;
			int myHeight = Math.Max(this.SuggestedSize.Height, MIN_HEIGHT);
			if (this.BackImage != null)
				this.BackImage.Dispose();

			this.BackImage = new Bitmap(myWidth, myHeight);

			Graphics g = Graphics.FromImage(BackImage);
			g.FillRectangle(Painting.Brushes.DiagBackBrush, 0, 0, BackImage.Width, BackImage.Height);

			// The background is filled before these checks, so a missing function or font, or a
			// function with no bounds, still yields a blank strip.
			if (Function == null || Font == null)
				{ g.Dispose(); return; }

			if (Function.Bounds.Count == 0)
				{ g.Dispose(); return; }

			DrawLegend(g);

			// тонкая прямая
			g.DrawLine(Painting.Pens.FuncHor, DX, DY, myWidth - DX, DY);

			// оцениваем смещения бэундов
			bool linearScale = GenOptions.Inst.CanIncDec(Function.Parameter);
			int gaps = Function.Bounds.Count + 1; // sections count
			if (linearScale == false)
			{
				// делим пространство на N равных секций, рисуем бэунды разграничивая их
				int div = myWidth - (PADDING<<1);
				// For width 300, div is 280; three bounds give four gaps, so step is 70 and
				// offset0 is 80, placing the bounds at 80, 150 and 220.
				int step = div / gaps;
				int offset0 = (myWidth - div)/2 + step;

				for (int i=0; i < Function.Bounds.Count; i++)
				{
					int offset = offset0 + i*step;
					BoundOffsets[i] = offset;
					DrawBound(g, i);
				}
			}
			else
			{
				// делим пространство пропорционально
				int div = 4*(myWidth - (PADDING<<1))/5; // все пространство

				object first = Function.Bounds[0];
				object last = Function.Bounds[Function.Bounds.Count - 1];
				object diff = GenOptions.Inst.GetDiff(first, last, Function.Parameter.SqlType);
				
				// Uses four fifths of the padded width, centred: width 300 gives div 224 and a
				// start at 38, while a single bound goes to the middle at 150.
				int offset0;
				if (Function.Bounds.Count == 1)
					offset0 = myWidth >> 1;
				else
					offset0 = (myWidth - div) >> 1;

				for (int i = 0; i < Function.Bounds.Count; i++)
				{
					object bound = Function.Bounds[i];
					object currDiff = GenOptions.Inst.GetDiff(first, bound, Function.Parameter.SqlType);

					// для первой ставим нулевой офсет
					int offset;
					// If the first and last bounds do not differ, every bound sits at the start
					// offset; otherwise Scale maps each bound's difference from the first into div
					// pixels.
					if (GenOptions.Inst.IsZero(diff))
						offset = offset0;
					else
						offset = offset0 + GenOptions.Inst.Scale(div, currDiff, diff);

					BoundOffsets[i] = offset; // запоминаем
					DrawBound(g, i);
				}
			}

			if (_selObjType == DiagSelType.Partition && _selObjIndex >= 0)
				DrawSelectedRange(g);
			g.Dispose();
		}

		/// <summary>
		/// Frames in FuncMarks are 5x9 pixels and 6 pixels apart: 0 is right selected, 1 left
		/// selected, 2 right unselected and 3 left unselected. Left marks sit 6 pixels left of dx,
		/// right marks 2 pixels right of it.
		/// </summary>
		private void DrawSideMark(Graphics g, bool selected, bool left, int dx, int dy)
		{
			int index = (left) ? 1 : 0;
			if (!selected)
				index += 2;

			// draw image
			if (left)
			{
				dx -= 6;
			}
			else
			{
				dx += 2;
			}

			Image img = Painting.Images.FuncMarks;
			if (img != null)
				g.DrawImage(img, new Rectangle(dx, dy, 5, 9), new Rectangle(6*index, 0, 5, 9), GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Partition k spans from bound k-1 to bound k. Partition 0 starts at DX, and partition
		/// Count ends DX pixels before the right edge. The three lines at y 99..101 thicken the
		/// base line drawn at DY.
		/// </summary>
		private void DrawSelectedRange(Graphics g)
		{
			int item1X, item2X;
			bool hasLeft = (_selObjIndex > 0);
			if (hasLeft)
				item1X = BoundOffsets[_selObjIndex - 1];
			else
				item1X = DX;

			bool hasRight = (_selObjIndex < Function.Bounds.Count);
			if (hasRight)
				item2X = BoundOffsets[_selObjIndex];
			else
				item2X = BackImage.Width - DX;
			for (int y = 99; y <= 101; y++)
			{
				g.DrawLine(Painting.Pens.Link, item1X, y, item2X, y);
			}
		}

		private void DrawLegend(Graphics g)
		{
			int x = 5, y = 5;
			g.DrawRectangle(Painting.Pens.FuncHor, x, y, 211, 20);

			x += 20;
			DrawSideMark(g, true, true, x, y + 6);
			g.DrawString("LEFT-function", Painting.Fonts.Tahoma8, Painting.Brushes.DiagFontBrush,
				x + 3, y + 4);
			
			x = 5 + 100;
			DrawSideMark(g, true, false, x, y + 6);
			g.DrawString("RIGHT-function", Painting.Fonts.Tahoma8, Painting.Brushes.DiagFontBrush,
				x + 13, y + 4);
		}

		/// <summary>
		/// SpecifyBound runs before penBound, fontBoundNumber, brushBoundText and selectionBound
		/// are read below. Each bound gets a vertical stroke from y 73 to 127, a side mark at y 104
		/// chosen by BoundarySide, and a one-based label such as "1." at y 137.
		/// </summary>
		protected override void DrawBound(Graphics g, int index)
		{
			SpecifyBound(index);
			int dx = BoundOffsets[index], dy = 53;

			// рисуем непосредственно метку бэунда
			g.DrawLine(penBound, dx, 73, dx, 127);
			DrawSideMark(g, (this.selectionBound != DiagSelType.None), 
				Function.BoundarySide == BoundarySide.Left, dx, 104);
			g.DrawString(string.Concat((index+1).ToString(), "."), fontBoundNumber, 
				brushBoundText, dx + 3, 137, Painting.Sfs.CenterCenter);

			DrawBoundText(g, index, dx, dy);
		}

		#endregion

		private int[] BoundOffsets;

		private const int DX = 10;
		private const int DY = 100;
		private const int PADDING = 10;


		#region Vars

		object _selObject;
		DiagSelType _selObjType;
		int _selObjIndex = -1;
		private const int BAND_TOP = 48;
		private const int BAND_BOTTOM = 127;
		private const int bottomOffset = 30;
		private const int MIN_HEIGHT = 157;
		const int HMARK = 27;

		#endregion
	}
}
