/*
 * Distinguishes the two neighbor directions: upper and lower.
 */
using System.Windows.Forms;
using System.Data.SqlClient;

namespace SpmGuiExe
{
	enum Neighbor
	{
		Upper,
		Lower
	}
}
