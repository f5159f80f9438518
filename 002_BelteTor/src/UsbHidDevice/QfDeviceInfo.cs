using System.Collections.Generic;

namespace UsbHidDevice
{
    /// <summary>
    /// Paths, handles and report caps for one device grouped under ParentPath.
    /// </summary>
    public class QfDeviceInfo
    {
        public string ParentPath;
        public int HandleWrite;
        public int HandleRead;
        public string DevicePathWrite;
        public string DevicePathRead;
        public int FeatureReportLength;
        public int InputReportLength;
        public ushort UsagePage;
        public ushort Usage;
        public List<string> DevicePath = new List<string>();
        public List<string> PhysicalName = new List<string>();

        public QfDeviceInfo(string parent)
        {
            ParentPath = parent;
        }
        /// <summary>
        /// True only when both handles are nonzero. A value of -1 counts as set.
        /// </summary>
        public bool Check()
        {
            return HandleWrite != 0 && HandleRead != 0;
        }
    }
}
