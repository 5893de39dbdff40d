using System;

namespace TeldeRix
{
	#region Row, Cell
	public class yoCell
	{
		public string Text = string.Empty;
		public int ImageIndex = -1;

		public yoCell() { }
	}

	public class yoRow
	{
		private yoCell[] _Cells;

		internal yoRow(yoGrid grid)
		{
			// A grid with no column collection gives a row with zero cells.
			int colCount = grid.Columns == null ? 0 : grid.Columns.Count;

			_Cells = new yoCell[colCount];

			for (int col = 0; col < colCount; col++)
			{
				_Cells[col] = new yoCell();
			}
		}
				
		public yoCell this[int col]
		{
			get { return _Cells[col]; }
		}

		internal void SetTexts(params object[] values)
		{
			// Extra values are ignored, and cells past the last value keep their old text.
			for (int col = 0; col < Math.Min(values.Length, _Cells.Length); col++)
			{
				object o = values[col];

				// A null value clears the cell to an empty string.
				if (o == null)
					_Cells[col].Text = string.Empty;
				else
					_Cells[col].Text = values[col].ToString();
			}
		}
	}
	#endregion
}
