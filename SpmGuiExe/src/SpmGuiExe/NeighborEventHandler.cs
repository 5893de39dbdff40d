/*
 * Declares the handler signature for events carrying NeighborEventArgs.
 */
using System;

namespace SpmGuiExe
{
	internal delegate void NeighborEventHandler(object sender, NeighborEventArgs e);
}
