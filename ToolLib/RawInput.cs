using System;
using System.Runtime.InteropServices;

namespace ToolLibrary
{
    /// <summary>
    /// Raw input (WM_INPUT) through the user32 API: registering for HID top-level collections,
    /// reading one message's data and naming the device that sent it.
    /// </summary>
    public static class RawInput
    {
        public enum DeviceType : uint
        {
            RIM_TYPEMOUSE = 0,
            RIM_TYPEKEYBOARD = 1,
            RIM_TYPEHID = 2,
        }

        public const uint RIM_TYPEKEYBOARD = (uint)DeviceType.RIM_TYPEKEYBOARD;

        private const uint RIDEV_REMOVE = 0x00000001;
        private const uint RIDEV_INPUTSINK = 0x00000100;
        private const uint RID_INPUT = 0x10000003;
        private const uint RIDI_DEVICENAME = 0x20000007;
        private const ushort VENDOR_USAGE_PAGE = 0xFF00;

        [StructLayout(LayoutKind.Sequential)]
        private struct RAWINPUTDEVICE
        {
            public ushort usUsagePage;
            public ushort usUsage;
            public uint dwFlags;
            public IntPtr hwndTarget;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] pRawInputDevices, uint uiNumDevices, uint cbSize);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetRawInputData(IntPtr hRawInput, uint uiCommand, IntPtr pData, ref uint pcbSize, uint cbSizeHeader);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint GetRawInputDeviceInfo(IntPtr hDevice, uint uiCommand, IntPtr pData, ref uint pcbSize);

        /// <summary>
        /// Sends WM_INPUT for each collection to hWnd. Each entry holds the usage in its high word
        /// and the usage page in its low word, e.g. 0x00020001 for the mouse (page 1, usage 2).
        /// Vendor-defined collections (page 0xFF00 and above) are received in the background
        /// too, so device notifications arrive while the window is minimised; mouse and keyboard
        /// input only while the window is in front.
        /// </summary>
        public static bool Register(IntPtr hWnd, uint[] usagePageUsage)
        {
            RAWINPUTDEVICE[] devices = new RAWINPUTDEVICE[usagePageUsage.Length];
            for (int i = 0; i < usagePageUsage.Length; i++)
            {
                devices[i].usUsagePage = (ushort)(usagePageUsage[i] & 0xFFFF);
                devices[i].usUsage = (ushort)(usagePageUsage[i] >> 16);
                devices[i].dwFlags = devices[i].usUsagePage >= VENDOR_USAGE_PAGE ? RIDEV_INPUTSINK : 0;
                devices[i].hwndTarget = hWnd;
            }
            return RegisterRawInputDevices(devices, (uint)devices.Length, (uint)Marshal.SizeOf(typeof(RAWINPUTDEVICE)));
        }

        /// <summary>
        /// Stops raw input for the collections, given as in Register.
        /// </summary>
        public static bool Unregister(int[] usagePageUsage)
        {
            RAWINPUTDEVICE[] devices = new RAWINPUTDEVICE[usagePageUsage.Length];
            for (int i = 0; i < usagePageUsage.Length; i++)
            {
                devices[i].usUsagePage = (ushort)(usagePageUsage[i] & 0xFFFF);
                devices[i].usUsage = (ushort)((uint)usagePageUsage[i] >> 16);
                devices[i].dwFlags = RIDEV_REMOVE;
                devices[i].hwndTarget = IntPtr.Zero;
            }
            return RegisterRawInputDevices(devices, (uint)devices.Length, (uint)Marshal.SizeOf(typeof(RAWINPUTDEVICE)));
        }

        /// <summary>
        /// Reads the data of one WM_INPUT message (lParam is its HRAWINPUT) into raw. HID data
        /// beyond RAWHID.MAX_DATA bytes is cut off. Returns false when the data can't be read.
        /// </summary>
        public static unsafe bool ProcessMessage(IntPtr lParam, ref RAWINPUT raw)
        {
            uint headerSize = (uint)Marshal.SizeOf(typeof(RAWINPUTHEADER));
            uint size = 0;
            if (GetRawInputData(lParam, RID_INPUT, IntPtr.Zero, ref size, headerSize) != 0 || size < headerSize)
            {
                return false;
            }
            IntPtr buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                if (GetRawInputData(lParam, RID_INPUT, buffer, ref size, headerSize) != size)
                {
                    return false;
                }
                raw = new RAWINPUT();
                raw.header = (RAWINPUTHEADER)Marshal.PtrToStructure(buffer, typeof(RAWINPUTHEADER));
                long capacity = sizeof(RAWINPUT) - RAWINPUT.DATA_OFFSET;
                long count = Math.Min(size - headerSize, capacity);
                fixed (RAWMOUSE* data = &raw.mouse)
                {
                    Buffer.MemoryCopy((byte*)buffer + headerSize, data, capacity, count);
                }
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The interface path of the device that sent raw, e.g. "\\?\HID#VID_1234&amp;PID_5678...",
        /// or an empty string.
        /// </summary>
        public static string GetRawDevicePath(RAWINPUT raw)
        {
            uint chars = 0;
            GetRawInputDeviceInfo(raw.header.hDevice, RIDI_DEVICENAME, IntPtr.Zero, ref chars);
            if (chars == 0)
            {
                return string.Empty;
            }
            IntPtr buffer = Marshal.AllocHGlobal((int)chars * 2);
            try
            {
                if ((int)GetRawInputDeviceInfo(raw.header.hDevice, RIDI_DEVICENAME, buffer, ref chars) <= 0)
                {
                    return string.Empty;
                }
                string path = Marshal.PtrToStringUni(buffer);
                // Older systems report the NT form "\??\"; SetupAPI paths use "\\?\".
                if (path.StartsWith(@"\??\"))
                {
                    path = @"\\?\" + path.Substring(4);
                }
                return path;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
