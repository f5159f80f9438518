/*
 * Small value types passed around the device layer: a HID key event, a device's id and version
 * numbers, a connection change record and a vendor/product id pair. They only carry data and do no
 * checking, and as structs they are copied on assignment.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using ToolLibrary;

namespace BelteTor
{
    public struct HidKeyParameter
    {
        public bool IsKeyDown;
        public int Value;
        public int KeyId;

        public HidKeyParameter(int keyId, bool isKeyDown, int value)
        {
            KeyId = keyId;
            IsKeyDown = isKeyDown;
            Value = value;

        }
    }

   

    public struct DeviceBriefInfo
    {
        public uint Vidpid;
        public uint Version;
        public uint FwVersion;

        public DeviceBriefInfo(uint vidpid, uint version, uint fwVersion)
        {
            this.Vidpid = vidpid;
            this.Version = version;
            this.FwVersion = fwVersion;
        }

    }
    public struct ConnectParameter
    {
        /// <summary>
        /// Type code of a device change as DeviceBase.DeviceArrival/DeviceRemove take it: 0 a wired
        /// device, 1 a wireless device behind a receiver, 2 the receiver itself.
        /// </summary>
        public enum ConnType
        {
            WIRED = 0,
            WIRELESS = 1,
            RECEIVER = 2,
        }

        /// <summary>
        /// Status is a plain int holding the change code, so ConnType only names the expected
        /// values and any number can still be stored.
        /// </summary>
        int _status;
        int _vid;
        int _pid;

        public int Status { get { return _status; } set { _status = value; } }
        public int Vid { get { return _vid; } set { _vid = value; } }
        public int Pid { get { return _pid; } set { _pid = value; } }
    }

    public struct DeviceVidPid
    {
        int _vid;
        int _pid;

        public int Vid { get { return _vid; } set { _vid = value; } }
        public int Pid { get { return _pid; } set { _pid = value; } }
    }
}
