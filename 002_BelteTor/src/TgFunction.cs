/*
 * Declares cdecl imports from the native TgFunction.dll for app paths, byte encryption, process
 * checks, auto-launch, mouse precision and a splash screen. Each import sets SetLastError, so
 * Marshal.GetLastWin32Error holds the native error after a call.
 */
using System;
using System.Runtime.InteropServices;

namespace BelteTor
{
    public class TgFunction
    {
        /// <summary>
        /// Both arguments pass by reference, so the native side can write back a pointer and a
        /// length for the caller to read.
        /// </summary>
        [DllImport(@"TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void GetAppDirectory(ref IntPtr dst, ref int len);

        /// <summary>
        /// src is passed as a pointer to its elements with len as its count, and dst by reference
        /// so the native side can set it; Decrypt below takes the same shape.
        /// </summary>
        [DllImport(@"TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void Encrypt(byte[] src, int len, ref IntPtr dst);

        [DllImport(@"TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void Decrypt(byte[] src, int len, ref IntPtr dst);

        [DllImport(@"TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern bool GetForgroundProcessPath(ref IntPtr dst, ref int len);

        /// <summary>
        /// CharSet.Unicode marshals name as a UTF-16 string, and the bool result is read as a
        /// 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(@"TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool CheckProgress(string name);

        [DllImport(@"TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern bool SetMousePrecision(bool bSet);

        [DllImport(@"TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int GetAutoLanchMode(IntPtr key);

        [DllImport(@"TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern bool SetAutoLanchMode(int mode, IntPtr key, IntPtr path);

        [DllImport(@"TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int sleep(int nfds, IntPtr readfds, IntPtr writefds, IntPtr exceptfds, int timeout);

        [DllImport(@"TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern bool isValidAddress(int lp, uint nBytes);

        [DllImport("TgFunction.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern void Splash(string exePath, bool show, int theme);
    }
}
