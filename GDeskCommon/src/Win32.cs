using System;
using System.Runtime.InteropServices;

namespace G.DeskCommon
{
    /// <summary>
    /// Window messages and user32 calls used between program instances.
    /// </summary>
    public class Win32
    {
        public enum WM
        {
            WM_COPYDATA = 0x4A,
            WM_SYSCOMMAND = 0x112
        }

        public class Win32API
        {
            public const int SC_CLOSE = 0xF060;

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr FindWindow(string className, string windowName);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
        }
    }

    /// <summary>
    /// WM_COPYDATA payload; lpData carries the message text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }
}
