using System;
using System.Runtime.InteropServices;

namespace BelteTor
{
    /// <summary>
    /// The Windows calls and constants used outside the HID transport.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Private window message that asks the main window to switch to another device; the
        /// device index travels in wParam. Taken from the WM_USER range.
        /// </summary>
        public const int WM_USER = 0x0400;
        public const int UM_DEVICE_SWITCH = WM_USER + 1;

        /// <summary>
        /// RAWKEYBOARD.Flags: the key went up, and the key carries the E0 prefix.
        /// </summary>
        public const int RI_KEY_BREAK = 0x01;
        public const int RI_KEY_E0 = 0x02;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        public static extern short GetKeyState(uint nVirtKey);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PostMessagePtr(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// WPARAM and LPARAM are pointer-sized, so the int arguments are widened before the call.
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            return PostMessagePtr(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam));
        }

        [DllImport("wininet.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool InternetGetConnectedState(out int flags, int reserved);
    }
}
