/*
 * Builds a plain-text error report from a caught exception, with the chain of inner exceptions,
 * environment details and optional user-supplied fields. The caller constructs it with the
 * exception, fills in the public user, script and object-definition fields, and then calls
 * ToString to get the full report. The environment values are static and are shared by every
 * instance.
 */
namespace ErrorReporting
{
	using System;

	using SpmEngine;

	internal class ErrorMessage
	{
		/// <summary>
		/// Computed once when the type initializes, so every report within one process shows the
		/// same environment values.
		/// </summary>
		public static readonly string WindowsVersion = Environment.OSVersion.ToString();
		public static readonly string NetVersion = Environment.Version.ToString( 4 );
		public static readonly string AppName = ApplicationInfo.ProductName + " " + ApplicationInfo.Version;
		public static readonly int PackageID = ApplicationInfo.PackageID;
		public readonly Exception Exception;
		public string UserName;
		public string UserEmail;
		public string UserComment;
		public string Script;
		public string ObjDefinition;

		public ErrorMessage( Exception exception )
		{
			Exception = exception;
		}

		public string ErrorText
		{
			get
			{
				Exception exception = Exception;
				string text = string.Empty;
				int extCounter = 0;
				// Walks outer to inner; the first entry gets no prefix and inner ones are numbered
				// from 1, e.g. an outer exception wrapping one inner gives "Type: msg" then a new
				// line with "1).Type: msg".
				while ( exception != null ) // printing an information about caused exceptions
				{
					if ( text.Length > 0 )
						text += Environment.NewLine;
					if ( extCounter > 0 )
						text += extCounter + ").";
					extCounter++;
					text += exception.GetType().ToString() + ": " + exception.Message;
					exception = exception.InnerException;
				}
				return text;
			}
		}

		public string ErrorTrace
		{
			get
			{
				Exception exception = Exception;
				string text = string.Empty;
				int extCounter = 0;
				// Numbered the same way as ErrorText, so entry N of the trace pairs with entry N
				// of the message list.
				while ( exception != null ) // printing an information about caused exceptions
				{
					if ( text.Length > 0 )
						text += Environment.NewLine;
					if ( extCounter > 0 )
						text += extCounter + ").";
					extCounter++;
					text += exception.StackTrace;
					exception = exception.InnerException;
				}
				return text;
			}
		}
  
		public static string EnvironmentInfo
		{
			get
			{
				return string.Format( "Windows version: {0}\r\n", WindowsVersion ) +
					string.Format( ".NET Framework version: {0}\r\n", NetVersion ) +
					string.Format( "Application code name: {0} ({1})\r\n", AppName, PackageID );
			}
		}

		/// <summary>
		/// Covers only the outermost exception, unlike ToString, which includes every inner
		/// exception.
		/// </summary>
		public string ErrorToString()
		{
			return string.Format( "Error message:\r\n{0}\r\n", Exception.Message ) +
				string.Format( "Error trace:\r\n{0}\r\n", Exception.StackTrace );
		}

		public override string ToString()
		{
			string msg = string.Empty;

			msg += string.Format( "Error message:\r\n{0}\r\n", ErrorText );
			msg += string.Format( "Error stack trace:\r\n{0}\r\n", ErrorTrace );

			msg += EnvironmentInfo;

			// The script and object-definition sections are left out when they are null or empty,
			// while the three user lines are always written, with an empty value if the field is
			// null.
			if ( Script != null && Script.Length > 0 )
				msg += string.Format( "Executed script:\r\n{0}\r\n", Script );
			if ( ObjDefinition != null && ObjDefinition.Length > 0 )
				msg += string.Format( "Object definition:\r\n{0}\r\n", ObjDefinition );

			msg += string.Format( "User name: {0}\r\n", UserName );
			msg += string.Format( "User e-mail: {0}\r\n", UserEmail );
			msg += string.Format( "User comment:\r\n{0}\r\n", UserComment );

			return msg;
		}
 	}
}
