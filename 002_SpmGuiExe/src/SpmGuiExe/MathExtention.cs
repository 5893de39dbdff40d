using System;

namespace SpmGuiExe
{
	/// <summary>
	/// Carries the names of the lower and upper neighbours.
	/// </summary>
	internal class NeighborEventArgs : EventArgs
	{
		public string LowerName;
		public string UpperName;
	};
	internal delegate void NeighborEventHandler(object sender, NeighborEventArgs e);
}
