using BelteTor;
using HidControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UsbHidDevice
{
    /// <summary>
    /// Base of the HID transports (Qf, Jm, Ws, Tg): what the scanner learnt about the device, and
    /// the members the device classes reach through DeviceBase.HidDevice.
    ///
    /// A transport overrides:
    ///   CloseDeviceHandle   when it holds more than Handle (the base closes Handle)
    ///   Free                when letting the device go takes more than closing the handles
    ///   GetProfileActive, SetProfileActive, SetProfileDelete, SetMacroName (both), CreatMacro, DeleteMacro,
    ///   ReadMacroData       the ones its device classes call: the base speaks no protocol and
    ///                       throws NotSupportedException
    ///
    /// The static scanner (ScanDevice, DeviceArrival, DeviceRemove, ScanDfuDevice) groups the
    /// present HID interfaces by their USB device (ParentPath), matches VID/PID against the
    /// plug-in types and builds the family's transport on the interfaces the transport declares:
    ///   Qf, Jm   QfUsbHidDevice.USAGE on USAGE_PAGE_WRITE (feature reports) and on
    ///            USAGE_PAGE_READ (input reports), handed over in a QfDeviceInfo
    ///   Ws, Tg   its public static USAGE_PAGE and USAGE; parameterless constructor, then Handle
    /// It then fills Vid, Pid, Ver, Manufacturer, ProductName, FilePath (the command interface),
    /// ParentPath, Paths and phNames (all interfaces of the device), and makes the device with its
    /// (object deviceObject) constructor. All paths are upper case. The Win32 calls are
    /// HidControl.UsbControl's; the transport files alias it as UsbHidCtrl.
    /// </summary>
    public class UsbHidDeviceBase
    {
        /// <summary>
        /// PID of a Tg device in firmware-update mode; the firmware page disables reset for it.
        /// </summary>
        public const ushort DFU_PID = 0xFFFA;

        public ushort Vid;
        public ushort Pid;
        /// <summary>
        /// Release number of the device (HID attributes), high byte first as Ver &gt;&gt; 8.
        /// </summary>
        public ushort Ver;
        public int Handle;
        public string Manufacturer = "";
        public string ProductName = "";
        public string FilePath = "";
        public string ParentPath = "";
        public List<string> Paths = new List<string>();
        public List<string> phNames = new List<string>();

        public UsbHidDeviceBase()
        {
        }

        /// <summary>
        /// Copies what the scanner learnt about the device, for a transport that shares its handle
        /// (a device behind a receiver). Paths and phNames are copied into new lists, so changing
        /// them on one instance does not affect the other.
        /// </summary>
        protected UsbHidDeviceBase(UsbHidDeviceBase hidDevice)
        {
            Handle = hidDevice.Handle;
            Vid = hidDevice.Vid;
            Pid = hidDevice.Pid;
            Manufacturer = hidDevice.Manufacturer;
            ProductName = hidDevice.ProductName;
            Paths = new List<string>(hidDevice.Paths);
            phNames = new List<string>(hidDevice.phNames);
            ParentPath = hidDevice.ParentPath;
            FilePath = hidDevice.FilePath;
        }

        /// <summary>
        /// Both 0 and -1 count as no handle; -1 afterwards makes a second call a no-op.
        /// </summary>
        public virtual void CloseDeviceHandle()
        {
            if (Handle != -1 && Handle != 0)
            {
                UsbControl.CloseHandle(Handle);
                Handle = -1;
            }
        }

        /// <summary>
        /// Lets the device go: closes what the transport opened.
        /// </summary>
        public virtual void Free()
        {
            CloseDeviceHandle();
        }

        public virtual bool GetProfileActive(ref byte profileId)
        {
            throw NotSupported();
        }

        public virtual bool SetProfileActive(byte profileId)
        {
            throw NotSupported();
        }

        /// <summary>
        /// Deletes a profile on the device; a device with fixed profile slots resets the slot.
        /// </summary>
        public virtual bool SetProfileDelete(byte profileId)
        {
            throw NotSupported();
        }

        public virtual bool SetMacroName(byte macroId, byte[] name, byte size)
        {
            throw NotSupported();
        }

        public virtual bool SetMacroName(byte macroId, string name)
        {
            throw NotSupported();
        }

        public virtual bool CreatMacro(byte macroId, ref byte[] name, byte nameLen, ref byte[] buf, uint size)
        {
            throw NotSupported();
        }

        public virtual bool DeleteMacro(byte macroId)
        {
            throw NotSupported();
        }

        public virtual byte[] ReadMacroData(byte macroId, ref uint size)
        {
            throw NotSupported();
        }

        private NotSupportedException NotSupported([CallerMemberName] string member = "")
        {
            return new NotSupportedException($"{GetType().Name} has no {member}");
        }

        #region Scanner

        /// <summary>
        /// Adds a device for every present USB device whose VID/PID one of types carries (the
        /// first of them that starts). A present device of a plug-in vendor that gets none (no
        /// type for its PID, or its interfaces can't be opened) is listed once in listNotSupport
        /// as (VID &lt;&lt; 16) | PID; a device in firmware-update mode is not.
        /// </summary>
        public static void ScanDevice(ref List<DeviceBase> devices, List<Type> types, ref List<int> listNotSupport)
        {
            Dictionary<Type, uint> vidPids = GetVidPids(types);
            foreach (List<UsbControl.HidInterface> group in GroupByDevice(UsbControl.EnumerateHidInterfaces()))
            {
                uint vidPid = (uint)((group[0].Vid << 16) | group[0].Pid);
                DeviceBase device = null;
                foreach (Type type in types)
                {
                    if (vidPids[type] == vidPid)
                    {
                        device = CreateDevice(type, group);
                        if (null != device)
                            break;
                    }
                }

                if (null != device)
                {
                    devices.Add(device);
                }
                else if (group[0].Pid != DFU_PID && vidPids.Values.Any(v => (v >> 16) == group[0].Vid)
                    && !listNotSupport.Contains((int)vidPid))
                {
                    listNotSupport.Add((int)vidPid);
                }
            }
        }

        /// <summary>
        /// Makes the device of one arrival: the first present device that one of types carries
        /// and whose interfaces no device in devices holds yet. It is added to devices and comes
        /// back in newDevice, which is null when there is none.
        /// </summary>
        public static void DeviceArrival(ObservableCollection<DeviceBase> devices, List<Type> types, ref DeviceBase newDevice)
        {
            newDevice = null;
            Dictionary<Type, uint> vidPids = GetVidPids(types);
            foreach (List<UsbControl.HidInterface> group in GroupByDevice(UsbControl.EnumerateHidInterfaces()))
            {
                if (devices.Any(d => group.Any(i => string.Equals(i.Path, d.DevicePath, StringComparison.OrdinalIgnoreCase))))
                    continue;
                uint vidPid = (uint)((group[0].Vid << 16) | group[0].Pid);
                foreach (Type type in types)
                {
                    if (vidPids[type] == vidPid)
                    {
                        newDevice = CreateDevice(type, group);
                        if (null != newDevice)
                        {
                            devices.Add(newDevice);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the devices whose path is no longer present. Devices without a path stay.
        /// </summary>
        public static void DeviceRemove(ref ObservableCollection<DeviceBase> devices)
        {
            HashSet<string> present = new HashSet<string>(UsbControl.EnumerateHidInterfaces().Select(i => i.Path), StringComparer.OrdinalIgnoreCase);
            List<DeviceBase> kept = devices.Where(d => string.IsNullOrEmpty(d.DevicePath) || present.Contains(d.DevicePath)).ToList();
            if (kept.Count != devices.Count)
            {
                devices = new ObservableCollection<DeviceBase>(kept);
            }
        }

        /// <summary>
        /// The Tg transports of the devices present in firmware-update mode (PID DFU_PID), open,
        /// for TgDFU.
        /// </summary>
        public static void ScanDfuDevice(out List<UsbHidDeviceBase> dfus)
        {
            dfus = new List<UsbHidDeviceBase>();
            foreach (List<UsbControl.HidInterface> group in GroupByDevice(UsbControl.EnumerateHidInterfaces()))
            {
                if (group[0].Pid == DFU_PID)
                {
                    UsbHidDeviceBase hidDevice = CreateTransport(typeof(TgDFU), group);
                    if (null != hidDevice)
                        dfus.Add(hidDevice);
                }
            }
        }

        /// <summary>
        /// (Vid &lt;&lt; 16) | Pid of each type, read from an instance made with its parameterless
        /// constructor.
        /// </summary>
        private static Dictionary<Type, uint> GetVidPids(List<Type> types)
        {
            Dictionary<Type, uint> vidPids = new Dictionary<Type, uint>();
            foreach (Type type in types)
            {
                vidPids[type] = (Activator.CreateInstance(type) as DeviceBase).GetVidPid();
            }
            return vidPids;
        }

        /// <summary>
        /// The interfaces of each USB device, in enumeration order. An interface whose parent
        /// can't be read stands alone.
        /// </summary>
        private static List<List<UsbControl.HidInterface>> GroupByDevice(List<UsbControl.HidInterface> interfaces)
        {
            return interfaces.GroupBy(i => string.IsNullOrEmpty(i.ParentPath) ? i.Path : i.ParentPath)
                .Select(g => g.ToList()).ToList();
        }

        private static UsbControl.HidInterface FindInterface(List<UsbControl.HidInterface> group, int usagePage, int usage)
        {
            return group.FirstOrDefault(i => i.UsagePage == usagePage && i.Usage == usage);
        }

        /// <summary>
        /// A device that doesn't start (its constructor throws) is left out with its handles
        /// closed, so that it can't stop the others.
        /// </summary>
        private static DeviceBase CreateDevice(Type type, List<UsbControl.HidInterface> group)
        {
            UsbHidDeviceBase hidDevice = CreateTransport(type, group);
            if (null == hidDevice)
                return null;
            try
            {
                return Activator.CreateInstance(type, hidDevice) as DeviceBase;
            }
            catch (Exception e)
            {
                UsbControl.DebugString($"{type.FullName} at {hidDevice.FilePath}: {(e.InnerException ?? e).Message}\n");
                hidDevice.CloseDeviceHandle();
                return null;
            }
        }

        /// <summary>
        /// Opens the interfaces the family of type uses and returns its transport, or null when
        /// the device lacks them or they can't be opened.
        /// </summary>
        private static UsbHidDeviceBase CreateTransport(Type type, List<UsbControl.HidInterface> group)
        {
            UsbHidDeviceBase hidDevice;
            UsbControl.HidInterface main;
            if (typeof(QfDeviceBase).IsAssignableFrom(type))
            {
                main = FindInterface(group, QfUsbHidDevice.USAGE_PAGE_WRITE, QfUsbHidDevice.USAGE);
                UsbControl.HidInterface read = FindInterface(group, QfUsbHidDevice.USAGE_PAGE_READ, QfUsbHidDevice.USAGE);
                if (null == main || null == read)
                    return null;
                QfDeviceInfo info = new QfDeviceInfo(main.ParentPath);
                info.DevicePathWrite = main.Path;
                info.DevicePathRead = read.Path;
                info.FeatureReportLength = main.FeatureReportLength;
                info.InputReportLength = read.InputReportLength;
                info.UsagePage = main.UsagePage;
                info.Usage = main.Usage;
                info.HandleWrite = UsbControl.OpenHidInterface(main.Path);
                info.HandleRead = UsbControl.OpenHidInterface(read.Path);
                if (!info.Check())
                {
                    if (0 != info.HandleWrite)
                        UsbControl.CloseHandle(info.HandleWrite);
                    if (0 != info.HandleRead)
                        UsbControl.CloseHandle(info.HandleRead);
                    return null;
                }
                hidDevice = typeof(JmDeviceBase).IsAssignableFrom(type) ? new JmUsbHidDevice(info) : new QfUsbHidDevice(info);
            }
            else
            {
                bool isWs = typeof(WsDeviceBase).IsAssignableFrom(type);
                if (isWs)
                    main = FindInterface(group, WsUsbHidDevice.USAGE_PAGE, WsUsbHidDevice.USAGE);
                else if (typeof(TgDeviceBase).IsAssignableFrom(type))
                    main = FindInterface(group, TgUsbHidDevice.USAGE_PAGE, TgUsbHidDevice.USAGE);
                else
                    return null;
                int handle = null == main ? 0 : UsbControl.OpenHidInterface(main.Path);
                if (0 == handle)
                    return null;
                hidDevice = isWs ? (UsbHidDeviceBase)new WsUsbHidDevice() : new TgUsbHidDevice();
                hidDevice.Handle = handle;
            }

            hidDevice.Vid = main.Vid;
            hidDevice.Pid = main.Pid;
            hidDevice.Ver = main.Ver;
            hidDevice.Manufacturer = main.Manufacturer;
            hidDevice.ProductName = main.ProductName;
            hidDevice.FilePath = main.Path;
            hidDevice.ParentPath = main.ParentPath;
            hidDevice.Paths = group.Select(i => i.Path).ToList();
            hidDevice.phNames = group.Select(i => i.PhysicalName).ToList();
            return hidDevice;
        }

        #endregion
    }
}
