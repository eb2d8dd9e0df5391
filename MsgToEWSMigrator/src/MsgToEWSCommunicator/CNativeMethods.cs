using System;
using System.Runtime.InteropServices;

namespace MsgToEWSCommunicator
{
    /// <summary>
    /// Win32 window lookup, used only by Program.MsgTest; it works on Windows alone.
    /// </summary>
    internal static class CNativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref CMessagePasser.COPYDATASTRUCT lParam);
    }
}
