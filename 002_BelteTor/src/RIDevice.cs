/*
 * Describes one raw-input device: its handle, vid, pid and ver numbers, a devId, its type, an
 * inline path block, and mouse, keyboard and HID data records.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BelteTor
{
    public struct RIDevice
    {
        public IntPtr Handle { get; set; }
        public uint vid;
        public uint pid;
        public uint ver;
        public int devId;
        
        private RIDeviceType deviceType; public RIDeviceType DeviceType { get { return deviceType; } set { deviceType = value; } }

		/// <summary>
		/// Declared 512 bytes long around a single char, so the path lives inline starting at
		/// FixedElementField.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Size = 512)]
		[UnsafeValueType]
		public struct DevicePathBuffer
		{
			public char FixedElementField;
		}
        
        public DevicePathBuffer DevicePath;
        
        public RIMouseData mouseData;
        
        public RIKeyboardData kbData;
        
        public RIHidData HidData;
    }
}
