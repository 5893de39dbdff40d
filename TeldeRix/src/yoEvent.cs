using System;

namespace TeldeRix
{
	#region CellEvent, RowEvent
	public delegate void CellEventHandler(object sender, CellEventArgs e);
	/// <summary>
	/// Row and Col are fixed when the event is raised.
	/// </summary>
	public class CellEventArgs : EventArgs
	{
		public readonly int Row;
		public readonly int Col;

		public CellEventArgs(int row, int col)
		{
			this.Row = row;
			this.Col = col;
		}
	}
	#endregion

	#region EditCellEvent
	public delegate void EditCellEventHandler(object sender, EditCellEventArgs e);
	public class EditCellEventArgs : CellEventArgs
	{
		public readonly string Value;
		/// <summary>
		/// Listeners set this to true to reject the edit; Value is read-only.
		/// </summary>
		public bool Cancel;

		public EditCellEventArgs(string value, int row, int col)
			: base(row, col)
		{
			this.Value = value;
		}
	}
	#endregion
}
