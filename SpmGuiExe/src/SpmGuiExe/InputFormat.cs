/*
 * Enumerates accepted input formats, from bits and hex to numbers, GUIDs and dates.
 */
using System;
using System.Windows.Forms;

namespace SpmGuiExe
{
	enum InputFormat
	{
		All,
		Bit,
		Hex,
		String,
		UnsignedIntNumber,
		IntNumber,
		FloatNumber,
		UnsignedFloatNumber,
		Guid,
		Date
	}
}
