namespace TeldeRix
{
	#region 상수
	/// <summary>
	/// Chooses the editor a column uses; None is the column default.
	/// </summary>
	public enum EditType
	{
		None, TextBox, ComboBox, ComboBoxList, TextButton,
		// Other names callers use for the drop-down list that takes no typed text.
		List = ComboBoxList, DropList = ComboBoxList
	}
	#endregion
}
