namespace TeldeRix
{
	#region 상수
	/// <summary>
	/// Chooses the editor a column uses; None is the column default.
	/// </summary>
	public enum EditType
	{
		None, TextBox, ComboBox, ComboBoxList, TextButton
	}
	#endregion
}
