/*
 * Filters and parses text typed into WinForms input controls according to a SQL column type.
 * GetInputFormat and GetMaxLength choose the key filter and length limit for a type, and CanPass
 * applies that filter to each keystroke. The Get* helpers read a control's trimmed text and fall
 * back to 0 for empty or unparsable input. ParseInput converts the text to a typed value and
 * reports failures through its out parameter.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Windows.Forms;

using SpmEngine;

namespace SpmGuiExe
{
	internal class InputProcessing
	{
		/// <summary>
		/// Any type not listed here, for example one with no case below, throws
		/// NotSupportedException, so callers must handle only the listed types.
		/// </summary>
		public static InputFormat GetInputFormat( SqlDataType type )
		{
			switch ( type )
			{
				case SqlDataType.Binary:
				case SqlDataType.VarBinary:
					return InputFormat.Hex;

				case SqlDataType.Char:
				case SqlDataType.NChar:
				case SqlDataType.VarChar:
				case SqlDataType.NVarChar:
					return InputFormat.String;

				case SqlDataType.Decimal:
				case SqlDataType.Numeric:
				case SqlDataType.Float:
				case SqlDataType.Money:
				case SqlDataType.Real:
				case SqlDataType.SmallMoney:
					return InputFormat.FloatNumber;

				case SqlDataType.BigInt:
				case SqlDataType.Int:
				case SqlDataType.SmallInt:
					return InputFormat.IntNumber;

				case SqlDataType.TinyInt:
					return InputFormat.UnsignedIntNumber;

				case SqlDataType.Bit:
					return InputFormat.Bit;

				case SqlDataType.DateTime:
				case SqlDataType.SmallDateTime:
					return InputFormat.Date;

				case SqlDataType.UniqueIdentifier:
					return InputFormat.Guid;

				case SqlDataType.SqlVariant:
					return InputFormat.All;
				
				default:
					throw new NotSupportedException( type.ToString() );
			}
		}

		public static bool CanPass( char c, InputFormat format )
		{
			// Backspace always passes, so that the user can delete text under every format.
			if ( c == (char)8 )
				return true;

			switch ( format )
			{
				case InputFormat.UnsignedIntNumber:
					if ( ( c < '0' ) || ( c > '9' ) ) return false;
					break;

				// A minus sign is accepted in any position; a misplaced one is caught later when
				// the text is parsed.
				case InputFormat.IntNumber:
					if ( ( c < '0' ) || ( c > '9' ) )
						if ( c != '-' )
							return false;
					break;

				case InputFormat.FloatNumber:
					if ( ( c < '0' ) || ( c > '9' ) )
						if ( c != '-' && c != '.' )
							return false;
					break;

				case InputFormat.All:
					break;

				case InputFormat.Bit:
					if ( c != '0' && c != '1' ) return false;
					break;

				case InputFormat.Hex:
					if ( ( c < '0' ) || ( c > '9' ) )
						if ( ( c < 'A' ) || ( c > 'F' ) )
							if ( ( c < 'a' ) || ( c > 'f' ) )
								return false;
					break;

				// Hex digits plus the dash, so text in the 8-4-4-4-12 layout can be typed.
				case InputFormat.Guid:
					if ( ( c != '-' ) && ( ( c < '0' ) || ( c > '9' ) ) )
						if ( ( c < 'A' ) || ( c > 'F' ) )
							if ( ( c < 'a' ) || ( c > 'f' ) )
								return false;
					break;
			}
			return true;
		}

		/// <summary>
		/// The limits fit the widest text for each type: "-2147483648" is 11 characters, "-32768"
		/// is 6, "255" is 3, and a dashed GUID is 36. All other types, BigInt included, get 32767.
		/// </summary>
		public static int GetMaxLength( SqlDataType type )
		{
			switch ( type )
			{
				case SqlDataType.Int: return 11;
				case SqlDataType.SmallInt: return 6;
				case SqlDataType.TinyInt: return 3;
				case SqlDataType.UniqueIdentifier: return 36;
				default: return 32767;
			}
		}

		/// <summary>
		/// Character columns use their declared length when it is positive; a zero or negative
		/// length falls back to the type-based limit.
		/// </summary>
		public static int GetMaxLength( DbColumn column )
		{
			switch ( column.SqlType )
			{
				case SqlDataType.NChar:
				case SqlDataType.NVarChar:
				case SqlDataType.Char:
				case SqlDataType.VarChar:
					if ( column.Length > 0 )
						return column.Length;
					break;
			}
	
			return GetMaxLength( column.SqlType );
		}

		public static int GetInt( Control box )
		{
			string str = box.Text.Trim();
			
			if ( str.Length == 0 )
				return 0;

			// Rejects a minus sign after the first character and a lone minus, e.g. "5-3" or "-"
			// both give 0.
			if ( str.IndexOf( '-', 1 ) > 0 || str == "-" )
				return 0;

			try
			{
				return int.Parse( str );
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Empty text and any parse failure or overflow both return 0, so the caller cannot tell a
		/// typed "0" from invalid input.
		/// </summary>
		public static long GetLong( Control box )
		{
			string str = box.Text.Trim();
			
			if ( str.Length == 0 )
				return 0;

			try
			{
				return long.Parse( str );
			}
			catch
			{
				return 0;
			}
		}

		public static double GetDouble( Control box )
		{
			string str = box.Text.Trim();
			
			if ( str.Length == 0 )
				return 0;

			// The key filter lets only a dot through as the decimal mark, whatever the culture; a
			// comma is refused rather than read as a group separator.
			try
			{
				return double.Parse( str, NumberStyles.Float, CultureInfo.InvariantCulture );
			}
			catch
			{
				return 0;
			}
		}

		public static decimal GetDecimal( Control box )
		{
			string str = box.Text.Trim();
			
			if ( str.Length == 0 )
				return 0;

			// The key filter lets only a dot through as the decimal mark, whatever the culture; a
			// comma is refused rather than read as a group separator.
			try
			{
				return decimal.Parse( str, NumberStyles.Float, CultureInfo.InvariantCulture );
			}
			catch
			{
				return 0;
			}
		}

		public static short GetShort( Control box )
		{
			string str = box.Text.Trim();
			
			if ( str.Length == 0 )
				return 0;

			try
			{
				return short.Parse( str );
			}
			catch
			{
				return 0;
			}
		}

		public static byte GetByte( Control box )
		{
			string str = box.Text.Trim();
			
			if ( str.Length == 0 )
				return 0;

			try
			{
				return byte.Parse( str );
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns a boxed value of the column's type, or null with error set when the text cannot
		/// be parsed or is out of range.
		/// </summary>
		public static IComparable ParseInput( Control box, SqlDataType type, out string error )
		{
			error = string.Empty;
			try
			{
				// A date picker's value is returned before the type switch, so the DateTime types
				// reach the throw below only when the control is not a picker.
				if ( box is DateTimePicker )
					return ( (DateTimePicker)box ).Value;
	
				string text = box.Text.Trim();

				switch( type )
				{
					case SqlDataType.Char:
					case SqlDataType.NChar:
					case SqlDataType.VarChar:
					case SqlDataType.NVarChar:
						return text;
			
					case SqlDataType.TinyInt:
						return byte.Parse( text );
			
					case SqlDataType.SmallInt:
						return short.Parse( text );
			
					case SqlDataType.Int:
						return int.Parse( text );
			
					case SqlDataType.BigInt:
						return long.Parse( text );
			
					case SqlDataType.Money:
					case SqlDataType.SmallMoney:
					case SqlDataType.Decimal:
					case SqlDataType.Numeric:
						// The key filter lets only a dot through as the decimal mark, whatever
						// the culture; a comma is refused rather than read as a group separator.
						return decimal.Parse( text, NumberStyles.Float, CultureInfo.InvariantCulture );
			
					case SqlDataType.Float:
					case SqlDataType.Real:
						return double.Parse( text, NumberStyles.Float, CultureInfo.InvariantCulture );
			
					// Parses the text as an int first, so "2" sets the error message and returns
					// int 0 instead of a bool, while non-numeric text goes to the FormatException
					// handler.
					case SqlDataType.Bit:
						int bitVal = int.Parse( text );
						switch ( bitVal )
						{
							case 0: return false;
							case 1: return true;
							default: error = "Fields of the bit type may have only 0 or 1 as value"; return 0;
						}
			
					case SqlDataType.Binary:
					case SqlDataType.VarBinary:
						return GenOptions.Inst.ParseHex( text );
			
					case SqlDataType.UniqueIdentifier:
						return new SqlGuid( text );

					// Reached for these types only when the control is not a date picker; this
					// exception is not caught below and reaches the caller.
					case SqlDataType.DateTime:
					case SqlDataType.SmallDateTime:
					case SqlDataType.SqlVariant:
						throw new NotSupportedException( ( (int)type ).ToString() );
			
					default:
						return 0;
				}
			}
			catch ( FormatException e )
			{
				// Only format and overflow failures are turned into an error string; any other
				// exception propagates unchanged.
				error = e.Message;
				return null;
			}
			catch ( OverflowException e )
			{
				error = e.Message;
				return null;
			}
		}
	}
}
