/*
 * Application-wide message filter that turns side mouse button releases into navigation. While the
 * main form is the foreground window, X1 calls ViewPrevious and X2 calls ViewNext. It never
 * consumes a message; returning false lets normal processing continue.
 */
using System;
using System.Windows.Forms;

namespace SpmGuiExe
{
	/// <summary>
	/// Прицепка на боковые кнопки мыши.
	/// IMessageFilter вылавливает WM_XBUTTONUP и переходит назад/вперёд.
	/// </summary>
	internal class MessageFilter : IMessageFilter
	{
		public MessageFilter(SpmEnvironment environment, Form mainForm)
		{
			this.MainForm = mainForm;
			this.Env = environment;
		}

		public bool PreFilterMessage(ref Message m)
		{
			// WM_XBUTTONUP was sent then.
			if (m.Msg == CommonUI.WinAPI.WM_XBUTTONUP)
			{
				if (CommonUI.WinAPI.GetForegroundWindow() != this.MainForm.Handle)
					return false;

				switch ( HWord(m.WParam) )
				{
					case XBUTTON1:
						this.Env.ViewPrevious();
						break;
                    
					case XBUTTON2:
						this.Env.ViewNext();
						break;
				}
			}

			// pass the message through unscathed
			return false;
		}

		private short LWord(IntPtr param) { return (short)(param.ToInt32() & 0xFFFF); }
		/// <summary>
		/// Takes the high 16 bits of WParam, which name the X button: 0x00020000 gives 2, which
		/// matches XBUTTON2.
		/// </summary>
		private short HWord(IntPtr param) { return (short)((param.ToInt32() & 0xFFFF0000) / 0x10000); }

		private readonly SpmEnvironment Env;
		private readonly Form MainForm;

		#region Константы
    
		private const int XBUTTON1 = 1;
		private const int XBUTTON2 = 2;

		#endregion
	}
}
