/*
 * Wraps a few User32 and kernel32 calls and window-message constants for Windows Forms code, and
 * opens the product's compiled HTML help in hh.exe. BeginUpdate and EndUpdate send WM_SETREDRAW
 * and must be called as a pair on the same handle. HelpInvoker is a single shared instance that
 * first closes an open help viewer for this product and then starts a new one.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SpmEngine;

namespace CommonUI
{
    internal class WinAPI
    {
        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int uMsg, int wParam, int lParam);

        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam);

        [DllImport("User32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Call EndUpdate with the same handle once the changes are done, or the window stays
        /// without repainting.
        /// </summary>
        public static void BeginUpdate(IntPtr handle)
        {
            // Stop redrawing
            SendMessage(handle, WM_SETREDRAW, 0, 0);
        }

        public static void EndUpdate(IntPtr handle)
        {
            // turn redrawing back on
            SendMessage(handle, WM_SETREDRAW, 1, 0);
        }

        [DllImport("kernel32.dll", CharSet=CharSet.Auto)]
        public static extern uint RegisterApplicationRestart(string pszCommandline, int dwFlags);

        public const int WM_XBUTTONDOWN = 0x020B;
        public const int WM_XBUTTONUP = 0x020C;

        public const int XBUTTON1 = 0x0001;
        public const int XBUTTON2 = 0x0002;

        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_MAXIMIZE = 0xF030;
        public const int SC_RESTORE = 0xF120;

        private const int WM_SETREDRAW = 11;

        public const int WM_EXITSIZEMOVE = 0x0232;

        public const int WM_QUERYENDSESSION = 0x0011;
        public const int ENDSESSION_CLOSEAPP = 0x00000001;
    }

    /// <summary>
    /// Displays HTML help topic.
    /// </summary>
    internal class HelpInvoker
    {
        /// <summary>
        /// The only instance; the private constructor below stops any other from being created.
        /// </summary>
        public static readonly HelpInvoker Inst = new HelpInvoker ();

        private HelpInvoker ()
        {

        }

        public void ShowHelpTopic (string topic)
        {
            // Kills only the first hh process whose main window title contains the product name,
            // so one help window for this product is replaced; an InvalidOperationException, such
            // as one from a process that exits while being read, is ignored so help still opens.
            try
            {
                System.Diagnostics.Process[] plst;
                plst =  System.Diagnostics.Process.GetProcessesByName ("hh");
                foreach (System.Diagnostics.Process proc in plst)
                {
                    if (proc.MainWindowTitle.IndexOf (ApplicationInfo.ProductName) >= 0)
                    {
                        proc.Kill ();
                        break;
                    }
                }
            }
            catch (InvalidOperationException) { }
            
            string fileName = helpPath;

            // A null or empty topic opens the help file at its default page; otherwise "::/" plus
            // the topic names a page inside it, e.g. topic "a.htm" gives
            // mk:@MSITStore:<helpPath>::/a.htm.
            if (topic == null || topic.Length == 0)
                System.Diagnostics.Process.Start ("hh.exe", "mk:@MSITStore:" + fileName);
            else
                System.Diagnostics.Process.Start ("hh.exe", "mk:@MSITStore:" + fileName + "::/" + topic);
        }

        /// <summary>
        /// Computed once, when the singleton is created, from the executable's folder and the
        /// configured help file name.
        /// </summary>
        private string helpPath = System.IO.Path.Combine(Application.StartupPath, ApplicationInfo.HelpFile);

    }
}
