/*
 * Tracks the UI's connection state: unknown, connected or disconnected.
 */
using System.Windows.Forms;
using System.Data.SqlClient;

namespace SpmGuiExe
{
	internal enum UiState
	{
		Unknown,
		Connected,
		DisConnected
	}
}
