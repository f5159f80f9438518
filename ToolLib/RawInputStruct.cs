using System;
using System.Runtime.InteropServices;

namespace ToolLibrary
{
    /// <summary>
    /// RAWINPUTHEADER: 16 bytes in a 32-bit process, 24 in a 64-bit one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAWINPUTHEADER
    {
        public uint dwType;
        public uint dwSize;
        public IntPtr hDevice;
        public IntPtr wParam;
    }

    /// <summary>
    /// The usButtonFlags/usButtonData pair that shares its place with ulButtons in RAWMOUSE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAWMOUSEBUTTONS
    {
        public ushort usButtonFlags;
        public ushort usButtonData;
    }

    /// <summary>
    /// RAWMOUSE (24 bytes): the button union starts at offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct RAWMOUSE
    {
        [FieldOffset(0)]
        public ushort usFlags;
        [FieldOffset(4)]
        public uint ulButtons;
        [FieldOffset(4)]
        public RAWMOUSEBUTTONS buttonsStr;
        [FieldOffset(8)]
        public uint ulRawButtons;
        [FieldOffset(12)]
        public int lLastX;
        [FieldOffset(16)]
        public int lLastY;
        [FieldOffset(20)]
        public uint ulExtraInformation;
    }

    /// <summary>
    /// RAWKEYBOARD (16 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAWKEYBOARD
    {
        public ushort MakeCode;
        public ushort Flags;
        public ushort Reserved;
        public ushort VKey;
        public uint Message;
        public uint ExtraInformation;
    }

    /// <summary>
    /// RAWHID: dwCount reports of dwSizHid bytes each start at data. The native struct ends in a
    /// variable-length array; here room for MAX_DATA bytes follows data, so &amp;hid.data can be
    /// read as a byte pointer over the whole copied payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct RAWHID
    {
        public const int MAX_DATA = 1024;

        public uint dwSizHid;
        public uint dwCount;
        public byte data;
        private fixed byte _moreData[MAX_DATA - 1];
    }

    /// <summary>
    /// RAWINPUT: the header, then the mouse, keyboard or HID data in one union. The union sits at
    /// offset 24 (the 64-bit header size); RawInput.ProcessMessage copies the native data there
    /// from the header size of the running process, so 32-bit processes are served too.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct RAWINPUT
    {
        internal const int DATA_OFFSET = 24;

        [FieldOffset(0)]
        public RAWINPUTHEADER header;
        [FieldOffset(DATA_OFFSET)]
        public RAWMOUSE mouse;
        [FieldOffset(DATA_OFFSET)]
        public RAWKEYBOARD keyboard;
        [FieldOffset(DATA_OFFSET)]
        public RAWHID hid;
    }
}
