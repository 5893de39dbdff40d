/*
 * Draws a partitioned table as a bar diagram into BackImage: a filegroup strip, the table's
 * partitions, and a line with a label for each bound. The constructor needs the table and the
 * function reached through its partition scheme. SetSubObject turns a diagram selection into the
 * matching bound or partition object and rebuilds the image only when the selection changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using SpmEngine;

namespace SpmGuiExe
{
	internal class TableReflector : BaseBarReflector
	{
		const int LOWER_DY = 7;

		private readonly DbTable Table;

		private object selected_object;

		#region Construct & prepare

		public TableReflector(Database db, DbTable table) : base(db, table.PartitionScheme)
		{
			this.Table = table;
			if(Table == null)
				throw new NullReferenceException("Table");

			if(Function == null)
				throw new NullReferenceException(
                    string.Concat("Partition function for table " , table.FullNameQuoted)
                );
		}

		public override object Prepare()
		{
			if(Table == null || Db == null)
				return string.Empty;

			// PartitionsCount is updated only when Table.Partitions is non-null; otherwise the
			// earlier count stays.
			object info = Table.GetPartitionsInfo(Db);

			if(Table.Partitions != null)
				PartitionsCount = Table.Partitions.Count;
			
			return info;
		}

		public override object SelectedObject 
		{
			get {
				return selected_object;
			}
		}

		public override bool SetSubObject(DiagSelType type, int index)
		{
			// Returns true only when the selected object changed; a failed base selection clears
			// it.
			bool res = base.SetSubObject (type, index);

			object new_obj;
			if(res)
			{
				switch(type)
				{
					case DiagSelType.Bound:
					
						new_obj = Function.Bounds[index];
						break;
					
					case DiagSelType.Partition:
						new_obj = Table.Partitions[index];
						break;
					
					default:
						new_obj = null;
						break;
				}
			}
			else
				new_obj = null;

			// The comparison is by reference, so selecting the same bound or partition again does
			// not redraw.
			if(new_obj != selected_object)
			{
				selected_object = new_obj;
				CreateOutline ();
				return true;
			}

			return false;
		}

		#endregion

		#region Painting

		protected override void CreateOutline ()
		{
			int count_p = (Table == null || Table.Partitions == null) ? 0 : Table.Partitions.Count;

			// There is a 20-pixel margin, RW plus 14 pixels for each partition, and room for a
			// vertical scrollbar; with 3 partitions and an RW of 50, that is 212 pixels plus the
			// scrollbar.
			int W_FG = 20 + count_p*RW + count_p*14 + SystemInformation.VerticalScrollBarWidth;
			int H_FG = SuggestedSize.Height;

			// An image wider than the suggested size will show a horizontal scrollbar, so its
			// height is taken off.
			if(W_FG > SuggestedSize.Width)
				H_FG -= SystemInformation.HorizontalScrollBarHeight;

			if(H_FG < 1) H_FG = 1;

			if(BackImage != null) BackImage.Dispose ();

			BackImage = new Bitmap (W_FG, H_FG);
			Graphics g = Graphics.FromImage(BackImage);
			
			g.FillRectangle (Painting.Brushes.DiagBackBrush, 0, 0, W_FG, H_FG);

			if(Table == null || Table.Partitions == null)
				{ g.Dispose(); return; }

			if(Font == null)
				{ g.Dispose(); return; }

			// Layout runs bottom-up: the bound texts sit LOWER_DY above the bottom edge, the
			// 40-pixel filegroup strip sits above them, and the table diagram fills from y 20 to 5
			// pixels above the strip.
			Rectangle r = new Rectangle (0, H_FG - 40 - LOWER_DY - BOUNDS_TEXT_H, W_FG, 40);
			DrawFilegroups(g, r);

			int pic_height = H_FG - 20 - LOWER_DY - 40 - 5 - BOUNDS_TEXT_H;
			r = new Rectangle(0, 20, W_FG, pic_height);
			DrawTableDiagram (g, r, Table);

			for(int i=0; i<Function.Bounds.Count; i++)
				DrawBound (g, i);
			g.Dispose();
		}

		protected override void DrawBound(Graphics g, int index)
		{
			SpecifyBound(index);

			int lowY = BackImage.Height - LOWER_DY - BOUNDS_TEXT_H;
			
			DrawBoundLine (g, index, 20, lowY);

			int boundX = GetBoundOffset(index);
			int boundY = lowY + 10;

			DrawBoundText (g, index, boundX, boundY);
		}

		#endregion

	}
}
