/*
 * Paints a partition scheme diagram onto BackImage: the partition function's bound lines, a
 * filegroup strip, and one band for each table stored on the scheme. The constructor collects and
 * sorts those tables. Prepare sets PartitionsCount, and CreateOutline uses that count to size and
 * paint the bitmap. SetSubObject maps a selected bound or partition to the function bound or
 * filegroup at that index and rebuilds the outline only when the selection changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Drawing.Drawing2D;

using SpmEngine;

namespace SpmGuiExe
{
	internal class SchemeReflector: BaseBarReflector
	{
		private const int MIN_TABLE_H	=  100;
		private const int SEP_H			=   17;
		private const int FIRST_TABLE_INDENT = 3;

		private readonly ArrayList Tables;
		/// <summary>
		/// Height of one table band, set in CreateOutline before any drawing, so DrawBound can
		/// extend bound lines through every band.
		/// </summary>
		private int TABLE_AREA_HEIGHT = 0;
		private object selected_object;

		public SchemeReflector (Database db, PartitionScheme scheme) : base (db, scheme)
		{
			Tables = new ArrayList();
			foreach (DbTable table in db.Tables.Values)
			if (table.Space == scheme)
				Tables.Add(table);

			// Sorting uses the tables' own comparison and fixes the top-to-bottom order of the
			// bands.
			Tables.Sort();
		}

		public override object Prepare()
		{
			if (Tables.Count > 0)
			{
				// Returns the first non-null partition info found. A table with a partition list
				// sets PartitionsCount along the way.
				foreach (DbTable table in Tables)
				{
					object info = table.GetPartitionsInfo (Db);
					if (table.Partitions != null)
						PartitionsCount = table.Partitions.Count;
	
					if (info != null)
						return info;
				}
			}
			
			// When no table returns info, the count comes from the scheme's filegroups, overriding
			// any count set in the loop.
			PartitionsCount = Scheme.Filegroups.Count;
			return null;
		}

		public override object SelectedObject { get {return selected_object;} }

		public override bool SetSubObject (DiagSelType type, int index)
		{
			bool result = base.SetSubObject (type, index);
			object newSel;
			if (result)
			{
				switch (type)
				{
					case DiagSelType.Bound:
						newSel = Function.Bounds[index];
						break;
					case DiagSelType.Partition:
						newSel = Scheme.Filegroups[index];
						break;
					default:
						newSel = null;
						break;
				}
			}
			else
				newSel = null;

			// Selection is compared by reference; true tells the caller that the selection changed
			// and the outline was rebuilt.
			if (newSel != selected_object)
			{
				selected_object = newSel;
				CreateOutline();
				return true;
			}
			return false;
		}

		protected override void CreateOutline()
		{
			// The width is a 20 margin, RW per partition, 15 between partitions and the scrollbar
			// width; for 4 partitions that is 20 + 4*RW + 45 plus the scrollbar.
			int iWidth	 = 20 + PartitionsCount * RW + (PartitionsCount - 1) * 15 + SystemInformation.VerticalScrollBarWidth;

			int iTabHeight	= SuggestedSize.Height;
			// A bitmap wider than the suggested area needs room for a horizontal scrollbar, so
			// that height is taken from the space for table bands.
			if (iWidth > SuggestedSize.Width)
				iTabHeight -= SystemInformation.HorizontalScrollBarHeight + 5;

			int pointsHeight	= 40 + BOUNDS_TEXT_H;

			if (Tables.Count == 0)
				TABLE_AREA_HEIGHT = 0;
			else
				TABLE_AREA_HEIGHT = (iTabHeight - 40 - pointsHeight) / Tables.Count;

			if (TABLE_AREA_HEIGHT < MIN_TABLE_H)
				TABLE_AREA_HEIGHT = MIN_TABLE_H;

			int iHeight  = pointsHeight + 40 + Tables.Count * TABLE_AREA_HEIGHT;
			if (iHeight < SuggestedSize.Height)
				iHeight = SuggestedSize.Height;

			if (iWidth < 300)
				iWidth = 300;

			if (BackImage != null)
				BackImage.Dispose();

			BackImage = new Bitmap (iWidth, iHeight);
			
			Graphics g = Graphics.FromImage(BackImage);
			g.FillRectangle (Painting.Brushes.DiagBackBrush, 0, 0, iWidth, iHeight);
			// With no scheme, font or bounds, the bitmap keeps only its background fill.
			if (Scheme == null || Font == null)
				{ g.Dispose(); return; }

			if (Scheme.Function.Bounds.Count == 0)
				{ g.Dispose(); return; }

			int i;
			for (i=0; i<Function.Bounds.Count; i++)
				DrawBound (g, i);

			Rectangle rc = new Rectangle(0, 20, iWidth, 40);
			DrawFilegroups (g, rc);

			// Bands start below the filegroup strip and the bound text, at the same offset
			// DrawBound uses, so their lines meet.
			int iTableTop = 60 + BOUNDS_TEXT_H + 3;
			foreach (DbTable table in Tables)
			{
				DrawTableSeparator(g, table, iTableTop + 5);
				rc = new Rectangle(0, iTableTop + SEP_H + 10, iWidth, TABLE_AREA_HEIGHT - SEP_H - 10);
				DrawTableDiagram(g, rc, table);
				g.DrawLine(Painting.Pens.TableBarBorder, 10, rc.Bottom, iWidth - 20, rc.Bottom);
				iTableTop += TABLE_AREA_HEIGHT;
			}
			g.Dispose();
		}

		protected override void DrawBound (Graphics g, int index)
		{
			SpecifyBound(index);
			// Each bound line crosses the filegroup strip (20 to 60) and then every table band.
			DrawBoundLine(g, index, 20, 60);

			int iTop = 60 + BOUNDS_TEXT_H + 3;
			foreach (DbTable table in Tables)
			{
				DrawBoundLine (g, index, iTop, iTop + TABLE_AREA_HEIGHT);
				iTop += TABLE_AREA_HEIGHT;
			}

			int iCenter = GetBoundOffset (index);
			int iTextTop = 70;
			DrawBoundText (g, index, iCenter, iTextTop);
		}

		private void DrawTableSeparator(Graphics g, DbTable table, int top)
		{
			string text_repr = table.FullName;
			int w = (int)g.MeasureString(text_repr, Font).Width;
			int rw = BackImage.Width - 20;
			// The box widens to fit a name longer than the bitmap's inner width.
			if (w > rw) rw = w;
			Rectangle rc = new Rectangle(10, top, rw, SEP_H);
			g.FillRectangle(Painting.Brushes.DiagBackBrush, rc);
			g.DrawRectangle(SystemPens.ControlDark, rc);

			g.DrawString (text_repr, Font, SystemBrushes.WindowText,
				rc.Left, rc.Top + rc.Height, Painting.Sfs.LeftBottom);
		}

	}
}
