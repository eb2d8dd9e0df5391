using System;
using System.Runtime.InteropServices;

namespace MsgToEWSCommunicator
{
    /// <summary>
    /// Sends a string to another window with WM_COPYDATA; iMessage goes in dwData. Windows only,
    /// used by Program.MsgTest.
    /// </summary>
    internal static class CMessagePasser
    {
        private const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        public static long SendString(IntPtr hWnd, int iMessage, string text)
        {
            IntPtr lpData = Marshal.StringToHGlobalUni(text);
            try
            {
                COPYDATASTRUCT data = new COPYDATASTRUCT
                {
                    dwData = new IntPtr(iMessage),
                    cbData = (text.Length + 1) * 2,
                    lpData = lpData
                };
                return CNativeMethods.SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, ref data).ToInt64();
            }
            finally
            {
                Marshal.FreeHGlobal(lpData);
            }
        }
    }
}
