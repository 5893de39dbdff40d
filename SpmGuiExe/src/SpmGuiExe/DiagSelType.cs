/*
 * Names three diagram selection kinds: none, a partition, or a bound.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace SpmGuiExe
{
	internal enum DiagSelType
	{
		None,
		Partition,
		Bound
	}
}
