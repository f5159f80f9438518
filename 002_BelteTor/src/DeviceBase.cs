/*
 * Base class for the application's HID peripherals: it holds a device's identity, product
 * attributes, capability flags and profile collections, and provides static discovery and hot-plug
 * routines. ScanDevice loads each DLL listed in ProductDllPaths, sorts the DeviceBase subclasses
 * it finds into wired and wireless type lists with their packed VID/PID values, lets
 * UsbHidDeviceBase open matching devices, and then asks each dongle to enumerate its wireless
 * devices. DeviceArrival and DeviceRemove reuse those type lists to add or drop a single device by
 * VID/PID, and they route wireless types through the dongles. Per-device state centres on
 * ObscProfiles, ObscProfileBackup and sel_profile_id: changing the selection saves it to the INI
 * file, reapplies LED settings and switches the active profile on the hardware. Profiles are
 * mirrored to XML files under profileDirectory, and deep copies are made by binary serialization,
 * with UBinder resolving the types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using ToolLibrary;
using UiLibrary;
using UsbHidDevice;
using System.Windows.Media.Imaging;
using LangLibrary;

namespace BelteTor
{
    /// <summary>
    /// Marked serializable because Clone, ObjectToBytes and BytesToObject run device-related object
    /// graphs through BinaryFormatter, which needs every type in the graph to be serializable.
    /// </summary>
    [Serializable]
    public abstract class DeviceBase : NotificationBase
    {
        /// <summary>
        /// Static, so one collection is shared by every device instance rather than kept per
        /// device; the same holds for the two macro collections below.
        /// </summary>
        public static ObservableCollection<TextBase> ObscTexts = new ObservableCollection<TextBase>();
        public static ObservableCollection<MacroPackage> ObscMacroPkg = new ObservableCollection<MacroPackage>();
        /// <summary>
        /// Binding counts on these entries are reset all together by ClearMacroBindingCount.
        /// </summary>
        public static ObservableCollection<MacroInfo> ObscMacroInfo = new ObservableCollection<MacroInfo>();

        public bool IsSupportDriverFunc = true;
        public bool IsFirstInSupportDriver = true;

        public DeviceBase()
        {
        }

        /// <summary>
        /// Sets only the identifiers. No HID handle or path is attached, so HidDevice stays null
        /// and CloseDevice has nothing to close.
        /// </summary>
        public DeviceBase(ushort vid, ushort pid)
        {
            Vid = vid;
            Pid = pid;
        }

        /// <summary>
        /// deviceObject must be a UsbHidDeviceBase. The 'as' cast yields null for any other type,
        /// and reading FilePath on the next lines would then throw a NullReferenceException.
        /// </summary>
        public DeviceBase(ushort vid, ushort pid, object deviceObject)
        {
            Vid = vid;
            Pid = pid;
            UsbHidDeviceBase hidDevice = deviceObject as UsbHidDeviceBase;
            HidDevice = hidDevice;
            DevicePath = hidDevice.FilePath;
            // The path and physical-name lists are copied into new lists, so later changes to the
            // HID object's own lists do not show up here.
            DevicePaths = new List<string>(hidDevice.Paths);
            PhysicalNames = new List<string>(hidDevice.phNames);
            // A freshly constructed device starts with both the Fn-pressed and the new-plug flags
            // cleared.
            IsFnButtonPressed = IsNewPlug = false;
        }

        ~DeviceBase()
        {
        }

        #region Device Properties
        #region Api Interface, Default:false
        /// <summary>
        /// Hardware API that each concrete device must supply. The Get methods read state from the
        /// device into this object, the Copy methods take already-read state from another instance,
        /// and the Save methods write state back.
        /// </summary>
        public abstract bool SaveMacros();
        public abstract void SetDeviceMode(DeviceMode mode);
        public abstract void GetDeviceMode(ref byte mode);
        public abstract bool GetHardWare();
        public abstract bool CopyHardWare(DeviceBase device);
        public abstract bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false);
        /// <summary>
        /// Overload that targets a given profile and layer instead of the current selection; with
        /// saveImmediately left false, the caller decides when to save.
        /// </summary>
        public abstract bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false);
        public abstract bool GetProfiles();
        public abstract bool CopyProfiles(DeviceBase device);
        public abstract bool SaveProfiles();
        public abstract bool ResetProfile(byte profileId);
        public abstract bool NoticeResetProfile(byte profileId);
        public abstract bool IsUnstorability(KeyButtonUnit Param, ProfileBase profile);
        #endregion

        #region Vid & Pid
        private ushort _vid;
        public ushort Vid
        {
            set { _vid = value; }
            get { return _vid; }
        }

        private ushort _pid;
        public ushort Pid
        {
            set { _pid = value; }
            get { return _pid; }
        }

        private string _devicePath;
        public string DevicePath
        {
            set { _devicePath = value; }
            get { return _devicePath; }
        }

        private List<string> _devicePaths;
        public List<string> DevicePaths
        {
            set { _devicePaths = value; }
            get { return _devicePaths; }
        }

        private List<string> _physicalNames;
        public List<string> PhysicalNames
        {
            set { _physicalNames = value; }
            get { return _physicalNames; }
        }
        #endregion

        #region ProductAttribute
        private bool _isFnButtonPressed;
        public bool IsFnButtonPressed
        {
            set 
            { 
                _isFnButtonPressed = value;
            }
            get { return _isFnButtonPressed; }
        }

        private bool _isNewPlug;
        public bool IsNewPlug
        {
            set { _isNewPlug = value; }
            get { return _isNewPlug; }
        }

        private BitmapImage _productImage;
        public BitmapImage ProductImage
        {
            set { _productImage = value; }
            get { return _productImage; }
        }

        private string _productName;
        public virtual string ProductName
        {
            set { _productName = value; }
            get { return _productName; }
        }

        /// <summary>
        /// Name reported for firmware purposes; it falls back to ProductName unless a subclass
        /// overrides it.
        /// </summary>
        public virtual string FwProductName
        {
            get { return ProductName; }
        }

        private string _productInfo;
        public string ProductInfo
        {
            set { _productInfo = value; }
            get { return _productInfo; }
        }

        private int _fwVersion;
        public int FwVersion
        {
            set { _fwVersion = value; }
            get { return _fwVersion; }
        }

        /// <summary>
        /// Returns a fixed executable file name for the firmware updater; subclasses may override
        /// it with their own tool.
        /// </summary>
        public virtual string FwUpdateTool
        {
            get { return "LANBERIO_Device_FirmwareUpdater.exe"; }
        }

        public virtual int SwVersion
        {
            get { return 0; }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            set { _serialNumber = value; }
            get { return _serialNumber; }
        }

        private DeviceType _deviceType;
        public DeviceType DevType
        {
            set { _deviceType = value; }
            get { return _deviceType; }
        }

        private FirmwareType _fwType;
        public FirmwareType FwType
        {
            set { _fwType = value; }
            get { return _fwType; }
        }

        private IniOperator _ini;
        public IniOperator Ini
        {
            set { _ini = value; }
            get { return _ini; }
        }

        private UsbHidDeviceBase _hidDevice;
        public UsbHidDeviceBase HidDevice
        {
            set { _hidDevice = value; }
            get { return _hidDevice; }
        }

        private int _picWidthFront;
        public int PicWidthFront
        {
            set { _picWidthFront = value; }
            get { return _picWidthFront; }
        }

        private int _picHeightFront;
        public int PicHeightFront
        {
            set { _picHeightFront = value; }
            get { return _picHeightFront; }
        }

        private int _picWidthSide;
        public int PicWidthSide
        {
            set { _picWidthSide = value; }
            get { return _picWidthSide; }
        }

        private int _picHeightSide;
        public int PicHeightSide
        {
            set { _picHeightSide = value; }
            get { return _picHeightSide; }
        }

        /// <summary>
        /// The capability flags below are not stored. Each one tests which marker interfaces the
        /// concrete device class implements, so adding an interface to a subclass switches the
        /// matching feature on.
        /// </summary>
        public bool IsSupportDpi
        {
            get
            {
                return this is IDpi;
            }
        }

        public bool IsSupportLed
        {
            get
            {
                // A device can implement ILed and still report no LED support here, because
                // Bluetooth devices are excluded.
                return (this is ILed && !(this is IBluetooth));
            }
        }

        public bool IsLedDevice
        {
            get
            {
                return this is ILed;
            }
        }

        public bool IsWirelessDevice
        {
            get
            {
                return this is IWireless;
            }
        }

        public bool IsBtDevice
        {
            get
            {
                return this is IBluetooth;
            }
        }

        public bool HasBattery
        {
            get
            {
                return this is IBattery;
            }
        }

        public bool IsSupportDpiLed
        {
            get
            {
                return this is IDpiLed;
            }
        }

        public bool IsSupportLifted
        {
            get
            {
                // True when either of the two lift-off interfaces is implemented.
                return (this is ILifted || this is ILiftedJm);
            }
        }

        /// <summary>
        /// Auto-property with no backing logic; it is false until a caller or subclass sets it.
        /// </summary>
        public virtual bool IsSupprotLongDistanceMode
        {
            set;
            get;
        }

        private bool _isSupportNotification = true;
        public bool IsSupportNotification
        {
            set { _isSupportNotification = value; }
            get { return _isSupportNotification; }
        }

        public virtual bool IsEnableReportRateEdit
        {
            get { return true; }
        }

        private bool _isSupportResponseTime;
        public virtual bool IsSupportResponseTime
        {
            set { _isSupportResponseTime = value; }
            get { return _isSupportResponseTime; }
        }

        public virtual bool IsJxFirmware
        {
            get { return true; }
        }

        private string _productLink = "https://www.lanberio.com/";
        public string ProductLink
        {
            get { return _productLink; }
        }

        public virtual bool IsSupportLcdOpenSwitch
        {
            get { return false; }
        }

        public bool IsSupportSensor
        {
            get
            {
                return this is ISensor;
            }
        }

        public bool IsSupportSensorCalibrate
        {
            get
            {
                return this is ISensorCalibrate;
            }
        }

        /// <summary>
        /// Not virtual and always false, so subclasses cannot change it by overriding.
        /// </summary>
        public bool HasLcd
        {
            get
            {
                return false;
            }
        }

        private string DEEPSEEK_LINK = "www.deepseek.com";
        /// <summary>
        /// Returns the fixed address held in the private field above; subclasses may override it.
        /// </summary>
        public virtual string Ai_Website
        {
            get
            {
                return DEEPSEEK_LINK;
            }
        }

        private bool _isActive = true;
        public bool IsActive
        {
            set { _isActive = value; }
            get { return _isActive; }
        }

        /// <summary>
        /// Sends the message to the debug output under a fixed tag that identifies this class.
        /// </summary>
        public static void DebugString(string value)
        {
            DebugEx.DebugString("TgDeviceBase", value);
        }

        /// <summary>
        /// Compares two byte arrays element by element. It returns false when either argument is
        /// null, including when both are null, and also when the lengths differ. For example, {1,2}
        /// against {1,2} gives true and {1,2} against {1,3} gives false.
        /// </summary>
        public static bool EqualsBytes(byte[] obj, byte[] target)
        {
            if (null == obj && null != target)
                return false;

            if (null != obj && null == target)
                return false;

            if (null == obj && null == target)
                return false;

            if (obj.Length != target.Length)
                return false;

            for (int i = 0; i < obj.Length; i++)
            {
                if (obj[i] != target[i])
                    return false;
            }

            return true;
        }

        #endregion
        #endregion
        #region Not Need Properties
        /// <summary>
        /// Static list of product DLL paths that ScanDevice loads device types from; it is shared
        /// by all instances.
        /// </summary>
        private static List<string> s_productDllPaths = new List<string>();
        public static List<string> ProductDllPaths
        {
            set { s_productDllPaths = value; }
            get { return s_productDllPaths; }
        }

        /// <summary>
        /// Stores a copy of the list, so later edits to the caller's list do not change which DLLs
        /// get scanned.
        /// </summary>
        public static void SetDllPath(List<string> dllPaths)
        {
            ProductDllPaths = new List<string>(dllPaths);
        }

        /// <summary>
        /// Rebuilds every device collection from scratch. Existing handles are closed, the type and
        /// VID/PID lists are refilled from the product DLLs, the HID layer opens matching devices,
        /// and each dongle then adds its wireless devices. The collections are passed by ref
        /// because devices is replaced with a new instance at the end.
        /// </summary>
        public static void ScanDevice(ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> devices, 
            ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> dongles, 
            ref List<uint> vidPids, 
            ref List<Type> types, 
            ref List<Type> wlTypes, 
            ref List<int> listNotSupport)
        {
            //先扫描主设备
            foreach (DeviceBase item in devices)
            {
                // Open handles are released before the lists are cleared; once they are gone from
                // the collections, nothing else here references them.
                item.CloseDevice();
            }
            devices.Clear();
            // The dongle count is taken before clearing. Zero means no dongle was known before
            // this scan, and that fact is passed on to each dongle's own ScanDevice call.
            int dongleCount = dongles.Count();
            foreach (DeviceBase item in dongles)
            {
                item.CloseDevice();
            }
            dongles.Clear();

            List<DeviceBase> tgDevices = new List<DeviceBase>();
            // The output lists are cleared so that each scan reports only the types found in this
            // pass.
            vidPids.Clear();
            types.Clear();
            wlTypes.Clear();
            foreach (string dllPath in ProductDllPaths)
            {
                Assembly assm;
                try
                {
                    assm = Assembly.LoadFrom(dllPath);
                    if (null != assm)
                    {
                        Type[] types2 = assm.GetTypes();
                        foreach (Type t in types2)
                        {
                            if (t.IsSubclassOf(typeof(DeviceBase)))
                            {
                                // Wireless types are not instantiated or matched by VID/PID here;
                                // they are only collected, and the dongles resolve them later.
                                if (typeof(IWireless).IsAssignableFrom(t))
                                {
                                    wlTypes.Add(t);
                                }
                                else if (!typeof(IWireless).IsAssignableFrom(t))
                                {
                                    DeviceBase device = Activator.CreateInstance(t) as DeviceBase;
                                    // A dongle whose ConnectablePid holds exactly one element
                                    // equal to zero is skipped. It is not registered as a
                                    // scannable type and gets no VID/PID entry.
                                    if (device is IDongle && ((IDongle)device).ConnectablePid.Length == 1 && ((IDongle)device).ConnectablePid[0] == 0x0)
                                        continue;

                                    types.Add(t);
                                    object instance = assm.CreateInstance(t.FullName);
                                    // GetVidPid is called through reflection on a second instance
                                    // created by name. It returns Vid in the high 16 bits and Pid
                                    // in the low 16 bits, and the result is recorded alongside the
                                    // type at the same index.
                                    var obj = t.GetMethod("GetVidPid").Invoke(instance, null);
                                    vidPids.Add((uint)obj);
                                }

                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    DebugString(string.Format("{0}, dll path ={1}", e.Message, dllPath));
                    continue;
                }
            }

            // The HID layer enumerates the attached devices, creates instances of the collected
            // types in tgDevices, and records unsupported entries in listNotSupport.
            UsbHidDeviceBase.ScanDevice(ref tgDevices, types, ref listNotSupport);

            List<DeviceBase> lstDevice = new List<DeviceBase>();
            foreach (DeviceBase tg in tgDevices)
            {
                // The opened devices are split by role: dongles go straight into the dongles
                // collection, and all others are collected for the final device list.
                if (tg is IDongle)
                {
                    dongles.Add(tg);
                }
                else
                {
                    lstDevice.Add(tg);
                }
            }

            foreach (IDongle dongle in dongles)
            {
                // Each dongle appends the wireless devices it can reach to lstDevice, using the
                // wireless types gathered above. The flag is true only when the previous scan had
                // no dongles.
                dongle.ScanDevice(ref lstDevice, wlTypes, (0 == dongleCount));
            }
            devices = new System.Collections.ObjectModel.ObservableCollection<DeviceBase>(lstDevice);
        }

        /// <summary>
        /// Handles a hot-plug arrival for one VID/PID. type 0 searches the wired type list and type
        /// 1 the wireless list, and any other value returns at once. The new instance, if one is
        /// created, comes back in newDevice, and devices is replaced without duplicates.
        /// </summary>
        public static void DeviceArrival(ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> devices, 
            ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> dongles, 
            List<Type> devTypes, List<Type> wlTypes, ref DeviceBase newDevice, uint vid, uint pid, int type)
        {
            List<Type> types = new List<Type>();

            List<Type> typesArray;
            switch (type)
            {
                case 0:
                    typesArray = devTypes; break;
                case 1:
                    typesArray = wlTypes; break;
                default:
                    return;
            }
            foreach (Type t in typesArray)
            {
                Type t1 = t;
                // Walks up the base chain until it reaches DeviceBase or a class that reports
                // IWireless or IBluetooth. GetInterface also sees inherited interfaces, so a type
                // implementing either one stops at itself. A type that implements IBluetooth
                // without IWireless fits neither branch below and is ignored.
                while (null != t1.BaseType && t1 != typeof(DeviceBase) && null == t1.GetInterface("IWireless") && null == t1.GetInterface("IBluetooth"))
                {
                    t1 = t1.BaseType;
                }
                if (t1 == typeof(DeviceBase))
                {
                    // A throwaway instance is created only to read the default Vid and Pid of the
                    // type.
                    DeviceBase device = Activator.CreateInstance(t) as DeviceBase;
                    if (device.Vid == vid && device.Pid == pid)
                    {
                        // Every matching wired type is collected, with no break, except dongles
                        // whose ConnectablePid is exactly {0}.
                        if (device is IDongle && ((IDongle)device).ConnectablePid.Length == 1 && ((IDongle)device).ConnectablePid[0] == 0x0)
                            continue;
                        else
                            types.Add(t);
                    }
                }
                else if (null != t1.GetInterface("IWireless"))
                {
                    DeviceBase device = Activator.CreateInstance(t) as DeviceBase;
                    if (device.Vid != vid || device.Pid != pid)
                    {
                        continue;
                    }
                    else
                    {
                        // For wireless types only the first match is taken.
                        types.Add(t);
                        break;
                    }
                }
            }

            if (types.Count > 0)
            {
                // A single wireless match is handed to the dongles instead of the HID layer,
                // because only a dongle can create the wireless device instance.
                if (1 == types.Count && null != types[0].GetInterface("IWireless"))
                {
                    foreach (IDongle dongle in dongles)
                    {
                        if (null != dongle)
                        {
                            // newDevice is passed by ref to each dongle in turn, so a later dongle
                            // sees the value left by an earlier one.
                            dongle.DeviceArrival(ref newDevice, types[0]);
                            if (null != newDevice)
                            {
                                List<DeviceBase> lstDevice = new List<DeviceBase>();
                                foreach (DeviceBase dev in devices)
                                {
                                    // Drops any other wireless entry with the same serial number
                                    // and the same IsActive state as the new device, so a
                                    // reconnect replaces the old entry. For example, an old entry
                                    // with serial "A1" and IsActive true is removed when a new
                                    // device with serial "A1" and IsActive true arrives.
                                    if (dev.IsWirelessDevice && dev != newDevice && dev.SerialNumber.CompareTo(newDevice.SerialNumber) == 0 && dev.IsActive == newDevice.IsActive)
                                    {
                                        DebugString("------------------------------------>Pos1 : device=" + dev);
                                    }
                                    else
                                    {
                                        lstDevice.Add(dev);
                                    }
                                }
                                devices = new System.Collections.ObjectModel.ObservableCollection<DeviceBase>(lstDevice);
                            }
                        }
                    }
                }
                else
                {
                    // Wired arrivals, or several matching types, go to the HID layer, which may
                    // add the new device to devices and return it in newDevice.
                    UsbHidDeviceBase.DeviceArrival(devices, types, ref newDevice);
                    if (null != newDevice)
                    {
                        List<DeviceBase> lstDevice = new List<DeviceBase>();
                        foreach (DeviceBase dev in devices)
                        {
                            // Same de-duplication as in the wireless branch, but applied to every
                            // entry, not just wireless ones: matching entries are left out of the
                            // rebuilt list.
                            if (dev != newDevice && dev.SerialNumber.CompareTo(newDevice.SerialNumber) == 0 && dev.IsActive == newDevice.IsActive)
                            {
                            }
                            else
                            {
                                lstDevice.Add(dev);
                            }
                        }
                        devices = new System.Collections.ObjectModel.ObservableCollection<DeviceBase>(lstDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a hot-plug removal for one VID/PID, picking and classifying types the same way
        /// as DeviceArrival. Wireless removals are delegated to the dongles. A removed dongle also
        /// takes its wireless devices out of devices, and any other wired removal is left to the
        /// HID layer to prune.
        /// </summary>
        public static void DeviceRemove(ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> devices, 
            ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> dongles, 
            List<Type> devTypes, List<Type> wlTypes, uint vid, uint pid, int type)
        {
            List<Type> types = new List<Type>();

            List<Type> typesArray;
            switch (type)
            {
                case 0:
                    typesArray = devTypes; break;
                case 1:
                    typesArray = wlTypes; break;
                default:
                    return;
            }
            foreach (Type t in typesArray)
            {
                Type t1 = t;
                while (null != t1.BaseType && t1 != typeof(DeviceBase) && null == t1.GetInterface("IWireless") && null == t1.GetInterface("IBluetooth"))
                {
                    t1 = t1.BaseType;
                }
                if (t1 == typeof(DeviceBase))
                {
                    DeviceBase device = Activator.CreateInstance(t) as DeviceBase;
                    if (device.Vid != vid || device.Pid != pid)
                    {
                        continue;
                    }
                    else
                    {
                        // Matching dongle types keep being collected, so several dongle classes
                        // that share a VID/PID can all be checked, while the first plain wired
                        // match ends the search.
                        if (device is IDongle)
                        {
                            if(((IDongle)device).ConnectablePid.Length == 1 && ((IDongle)device).ConnectablePid[0] == 0x0)
                                continue;
                            else
                                types.Add(t);
                        }                            
                        else
                        {
                            types.Add(t);
                            break;
                        }
                    }
                }
                else if (null != t1.GetInterface("IWireless"))
                {
                    DeviceBase device = Activator.CreateInstance(t) as DeviceBase;
                    if (device.Vid != vid || device.Pid != pid)
                    {
                        continue;
                    }
                    else
                    {
                        types.Add(t);
                        break;
                    }
                }
            }

            if (types.Count > 0)
            {
                if (1 == types.Count && null != types[0].GetInterface("IWireless"))
                {
                    foreach (IDongle dongle in dongles)
                    {
                        // Each dongle gets the chance to remove the wireless device from devices.
                        // devices is passed by ref, so it may come back as a new collection.
                        dongle.DeviceRemove(ref devices, types[0]);
                    }
                }
                else
                {
                    foreach (Type t in types)
                    {
                        if (typeof(IDongle).IsAssignableFrom(t)) // 无线设备
                        {
                            // Loops over a copy of dongles, because the HID call below can replace
                            // or change the collection while the loop is running.
                            foreach (IDongle dongle in (new List<DeviceBase>(dongles)))
                            {
                                // Only a dongle whose runtime type is exactly t is handled;
                                // instances of subclasses or base classes do not match.
                                if (t == dongle.GetType())
                                {
                                    List<DeviceBase> lstAllDevs = new List<DeviceBase>(dongles);
                                    // The HID layer prunes dongles that are no longer attached.
                                    // Comparing against the earlier snapshot then shows which
                                    // instances were removed.
                                    UsbHidDeviceBase.DeviceRemove(ref dongles);
                                    List<DeviceBase> lstRmvDevs = new List<DeviceBase>();
                                    foreach (DeviceBase dev in lstAllDevs)
                                    {
                                        bool flag = false;
                                        foreach (DeviceBase tg in dongles)
                                        {
                                            if (dev == tg)
                                            {
                                                flag = true;
                                            }
                                        }
                                        if (false == flag)
                                        {
                                            // Each dongle that disappeared has its handle closed
                                            // before it is collected for the cleanup of its
                                            // wireless devices.
                                            dev.CloseDevice();
                                            lstRmvDevs.Add(dev);
                                        }
                                    }

                                    //移除无线设备
                                    {
                                        // Loops over a copy so that entries can be removed from
                                        // devices inside the loop.
                                        List<DeviceBase> lstDev = new List<DeviceBase>(devices);
                                        foreach (DeviceBase dev in lstRmvDevs)
                                        {
                                            if (null != dev && dev.Vid == vid && dev.Pid == pid)
                                            {
                                                foreach (DeviceBase fdev in lstDev)
                                                {
                                                    // Wireless devices share their dongle's DevicePath,
                                                    // so every entry with the removed dongle's path is
                                                    // dropped from devices.
                                                    if (fdev.DevicePath.CompareTo(dev.DevicePath) == 0)
                                                        devices.Remove(fdev);
                                                }
                                            }
                                        }
                                    }
                                    // Stops after the first dongle of this type has been
                                    // processed.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // For a non-dongle type the HID layer works out which entry in devices
                            // to drop; the loop ends after this call.
                            UsbHidDeviceBase.DeviceRemove(ref devices);
                            break;
                        }
                    }
                }
            }
        }


        #region Virtual Function   
        #region Data Directory
        /// <summary>
        /// The base version creates nothing and reports success. Devices that keep files override
        /// it to fill in the directory fields below.
        /// </summary>
        public virtual bool CreateDataDirectory(string homeDirectiory) { return true; }

        /// <summary>
        /// Takes over another instance's directory paths and opens a new IniOperator on the same
        /// config file, so both objects read and write the same settings. It always returns true.
        /// </summary>
        public virtual bool CopyDataDirectory(DeviceBase device)
        {
            dataDirectory = device.dataDirectory;
            profileDirectory = device.profileDirectory;
            macroDirectory = device.macroDirectory;
            configFilePath = device.configFilePath;
            Ini = new IniOperator(configFilePath);
            return true;
        }

        /// <summary>
        /// These four path fields are filled by CreateDataDirectory or CopyDataDirectory. Profile
        /// storage uses profileDirectory, and the INI file lives at configFilePath.
        /// </summary>
        public string dataDirectory;
        public string profileDirectory;
        public string macroDirectory;
        public string configFilePath;
        #endregion
        #region Buttons & Labels
        private KeyButtonParamBase _currentButton;
        public KeyButtonParamBase CurrentButton
        {
            set
            {
                // The value is stored through the base class's SetValue helper instead of being
                // assigned directly.
                SetValue(ref _currentButton, value, true);
            }

            get
            {
                return _currentButton;
            }
        }
        /// <summary>
        /// Key buttons shown in the normal layer and in the Fn layer, each with matching label
        /// parameter lists below.
        /// </summary>
        public ObservableCollection<KeyButtonParamBase> ObscKeyButtons = new ObservableCollection<KeyButtonParamBase>();
        public ObservableCollection<KeyButtonParamBase> ObscFnKeyButtons = new ObservableCollection<KeyButtonParamBase>();
        public List<LabelParamBase> ListLabelParams = new List<LabelParamBase>();
        public List<LabelParamBase> ListFnLabelParams = new List<LabelParamBase>();
        #endregion

        /// <summary>
        /// Key response-time hooks; the base versions do nothing and report success.
        /// </summary>
        public virtual bool GetKeyResponseTime(ProfileBase profile, ref byte time) { return true; }
        public virtual bool SetKeyResponseTime(ProfileBase profile, byte time) { return true; }
        /// <summary>
        /// LED region (selection index) whose custom map the LED page edits; 0 is the main region.
        /// </summary>
        public int CurLedArea { get; set; }
        /// <summary>
        /// Turns the custom-map editing state of an LED region on (1) or off (0). Devices without
        /// such a state have nothing to change and return false.
        /// </summary>
        public virtual bool SetLedCustomState(byte profileId, byte ledArea, byte state) { return false; }
        /// <summary>
        /// Makes the live profile the new backup. The previous backup is kept in _profileTemp so
        /// that SetFunctionBackup can undo the change, and the new backup is also written to disk.
        /// sel_profile_id must be a valid index in both ObscProfiles and ObscProfileBackup.
        /// </summary>
        public virtual bool SetFunctionDefault()
        {
            _profileTemp = Clone(ObscProfileBackup[sel_profile_id]);
            ObscProfileBackup[sel_profile_id] = Clone(ObscProfiles[sel_profile_id]);
            BackupHarddiskProfile(sel_profile_id, ObscProfileBackup[sel_profile_id]);
            return true;
        }

        /// <summary>
        /// Undo for SetFunctionDefault. It puts the saved backup back in memory only (the disk copy
        /// is not rewritten) and clears _profileTemp, so a second call does nothing.
        /// </summary>
        public virtual bool SetFunctionBackup()
        {
            if (null != _profileTemp)
            {
                ObscProfileBackup[sel_profile_id] = Clone(_profileTemp);
                _profileTemp = null;
            }
            return true;
        }

        protected ProfileBase _profileTemp;
        /// <summary>
        /// Number of profiles the device memory holds; the base value is 6 and subclasses may
        /// override it.
        /// </summary>
        public virtual uint MAX_MEMORY_PROFILE { get { return 0x06; } }

        /// <summary>
        /// Fn layer index currently being edited; a profile change resets it to 0.
        /// </summary>
        public byte sel_fn_layer;

        /// <summary>
        /// Device-side ProfileId of the selected profile. It falls back to 1 when nothing is
        /// selected or the ProfileId is 0: a profile with ProfileId 3 gives 3, and no current
        /// profile gives 1.
        /// </summary>
        public virtual byte sel_profile
        {
            get
            {
                int id;
                if(null != CurrentProfile && CurrentProfile.ProfileId > 0)
                {
                    id = CurrentProfile.ProfileId;
                }
                else
                {
                    id = 1;
                }
                return (byte)id;
            }
        }
        protected int _sel_profile_id;
        public virtual int sel_profile_id
        {
            set
            {
                // Setting the same value again does nothing, so no notification and no hardware
                // call happen.
                if (_sel_profile_id == value)
                    return;
                if (value >= 0)
                {
                    int oldValue = _sel_profile_id;
                    _sel_profile_id = value;
                    NotifyPropertyChanged("sel_profile_id");
                    // sel_profile is read after the new index is stored, so it reports the newly
                    // selected profile's ProfileId.
                    ProfileSelectedChangedFunc(sel_profile, value, oldValue);
                }
                else
                {
                    // A negative index is stored without a notification or a hardware switch;
                    // CurrentProfile then returns null.
                    _sel_profile_id = value;
                }
            }

            get
            {
                return _sel_profile_id;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the list is null or empty or the index is out of
        /// range. CurrentProfileBackup below has no such checks.
        /// </summary>
        public ProfileBase CurrentProfile
        {
            get
            {
                if (null == ObscProfiles || 0 == ObscProfiles.Count)
                    return null;
                if (sel_profile_id < 0 || sel_profile_id >= ObscProfiles.Count)
                    return null;
                return ObscProfiles[sel_profile_id];
            }
        }

        public ProfileBase CurrentProfileBackup
        {
            get
            {
                return ObscProfileBackup[sel_profile_id];
            }
        }

        /// <summary>
        /// Converts a list index into the profile's device-side ProfileId; the index must be valid.
        /// </summary>
        public byte SelectedIdToProfileId(int selectedId)
        {
            return ObscProfiles[selectedId].ProfileId;
        }
        public delegate void ProfileSelectedChangedEvent(byte profileID, int selectedId, int oldId);
        /// <summary>
        /// Raised at the end of ProfileSelectedChangedFunc, after the hardware profile has been
        /// switched.
        /// </summary>
        public ProfileSelectedChangedEvent ProfileSelectedChanged;

        /// <summary>
        /// Carries out a selection change. It resets the Fn layer, saves the new index under
        /// Profile/ID in the INI file, and reapplies LED settings when the index really changed. It
        /// then switches the hardware profile and raises ProfileSelectedChanged.
        /// </summary>
        protected virtual void ProfileSelectedChangedFunc(byte profileId, int selectedId, int oldSelId)
        {
            if (selectedId >= 0)
            {
                sel_fn_layer = 0;
                // old_profile_id stays 0 when there was no earlier selection (oldSelId negative),
                // so SetProfileActive compares the new ProfileId against 0.
                byte old_profile_id = 0;
                if (oldSelId >= 0)
                {
                    Ini.SetValue("Profile", "ID", selectedId.ToString());
                    if (selectedId != oldSelId)
                    {
                        CheckAndSetLed(ObscProfiles[selectedId]);
                    }
                    old_profile_id = ObscProfiles[oldSelId].ProfileId;
                }

                SetProfileActive(profileId, old_profile_id);
                if (null != ProfileSelectedChanged)
                {
                    ProfileSelectedChanged(profileId, selectedId, oldSelId);
                }
            }
        }

        public bool IsManualSetProfile = false;
        /// <summary>
        /// Skips all hardware I/O when the old and new ProfileIds match. Otherwise it reads the
        /// active profile from the device and writes only if it differs, setting IsManualSetProfile
        /// before the write. A failed read returns false without writing.
        /// </summary>
        protected virtual bool SetProfileActive(byte profileId, byte oldId)
        {
            bool bRet = true;
            if (profileId != oldId)
            {
                byte id = 0;
                bRet = HidDevice.GetProfileActive(ref id);
                if (bRet && id != profileId)
                {
                    IsManualSetProfile = true;
                    bRet = HidDevice.SetProfileActive(profileId);
                }
            }
            return bRet;
        }

        private ProfileBase _profileDefault;
        public virtual ProfileBase ProfileDefalut
        {
            set { _profileDefault = value; }
            get { return _profileDefault; }
        }

        /// <summary>
        /// Loads the default profile from the first manifest resource of the given assembly whose
        /// name contains DefaultProfile.xml. If there is no such resource or its stream is null, an
        /// empty ProfileBase is returned.
        /// </summary>
        protected ProfileBase GetDefaultParam(Assembly assm)
        {
            ProfileBase defalutProfile = new ProfileBase();
            foreach (string res in assm.GetManifestResourceNames())
            {
                if (res.Contains("DefaultProfile.xml"))
                {
                    System.IO.Stream stream = assm.GetManifestResourceStream(res);
                    if (null != stream)
                    {
                        defalutProfile = XmlHelper.DecodeXmlFromResource<ProfileBase>(stream);
                        break;
                    }
                }
            }
            return defalutProfile;
        }


        #region profile
        public bool IsManualSetDpi = false;
        public bool IsManualSetLed = false;
        public ObservableCollection<ProfileBase> ObscProfiles
        {
            set 
            {
                _obscProfiles = value;
                NotifyPropertyChanged("ObscProfiles");                
            }
            get { return _obscProfiles; }
        }
        /// <summary>
        /// Public backing field; assigning it directly skips the ObscProfiles change notification.
        /// </summary>
        public ObservableCollection<ProfileBase> _obscProfiles = new ObservableCollection<ProfileBase>();
        /// <summary>
        /// Backup copy of each profile, at the same index as ObscProfiles; SetFunctionDefault and
        /// SetFunctionBackup swap entries here.
        /// </summary>
        public ObservableCollection<ProfileBase> ObscProfileBackup = new ObservableCollection<ProfileBase>();

        private ObservableCollection<ProfileInfomation> _obscProfileInfo = new ObservableCollection<ProfileInfomation>();
        public ObservableCollection<ProfileInfomation> ObscProfileInfo
        {
            set 
            { 
                _obscProfileInfo = value;
                NotifyPropertyChanged("ObscProfileInfo");
            }
            get 
            { 
                return _obscProfileInfo; 
            }
        }
        #endregion

        private ObservableCollection<FrameSubPage> _obscPages = new ObservableCollection<FrameSubPage>();
        /// <summary>
        /// Unlike ObscProfiles, the setter raises no change notification.
        /// </summary>
        public ObservableCollection<FrameSubPage> ObscPages
        {
            set 
            { 
                _obscPages = value; 
            }
            get 
            { 
                return _obscPages; 
            }
        }

        public int PreHidButtonFlag = 0;
        /// <summary>
        /// Reads every profile file under profileDirectory and turns each one into a device profile
        /// through CreateProfile. A file that cannot be decoded or converted is deleted and
        /// rewritten at the same path with a copy of ProfileDefalut, so the result still has one
        /// entry per file. Returns true when at least one profile was loaded.
        /// </summary>
        protected bool GetHardDiskProfile(out ObservableCollection<ProfileBase> hdProfiles)
        {
            hdProfiles = new ObservableCollection<ProfileBase>();
            List<string> lstPath;
            FileOperator.FindFiles(out lstPath, profileDirectory, ProfileBase.FILE_EXT, true, true, false);
            foreach (string path in lstPath)
            {
                try
                {
                    ProfileBase profile = XmlHelper.DecodeXml<ProfileBase>(path);
                    hdProfiles.Add(CreateProfile(profile));
                    // Waits briefly between files while the profiles are being loaded.
                    TimerEx.Delay(1);
                }
                catch
                {
                    File.Delete(path);
                    ProfileBase profile = CreateProfile(ProfileDefalut);
                    hdProfiles.Add(profile);
                    XmlHelper.SaveObjectAsXml<ProfileBase>(profile.Standardization(), path);
                }
            }
            return hdProfiles.Count > 0;
        }

        /// <summary>
        /// LED and sensor re-apply hooks; the base versions do nothing and report success.
        /// </summary>
        public virtual bool CheckAndSetSensor(ProfileBase Param) { return true; }

        public virtual bool CheckAndSetLed(ProfileBase Param) { return true; }

        /// <summary>
        /// Writes the profile in its standardized form to a file named after the list index with
        /// two digits; index 3 becomes 03 plus the profile extension inside profileDirectory.
        /// </summary>
        public void BackupHarddiskProfile(int selectedId, ProfileBase profile)
        {
            string path = String.Format(@"{0}\{1:D2}.{2}", profileDirectory, selectedId, ProfileBase.FILE_EXT);
            ProfileBase pfl = profile.Standardization();
            XmlHelper.SaveObjectAsXml<ProfileBase>(pfl, path);
        }

        public void BackupHarddiskProfiles(ObservableCollection<ProfileBase> profiles)
        {
            foreach (ProfileBase profile in profiles)
            {
                // This overload names each file after profile.ID instead of a list index, using
                // the same two-digit format.
                string path = String.Format(@"{0}\{1:D2}.{2}", profileDirectory, profile.ID, ProfileBase.FILE_EXT);
                ProfileBase pfl = profile.Standardization();
                XmlHelper.SaveObjectAsXml<ProfileBase>(pfl, path);
            }
        }

        /// <summary>
        /// Deletes the file for one id if it exists; a missing file is not an error.
        /// </summary>
        public void DeleteHarddiskProfile(int id)
        {
            string path = String.Format(@"{0}\{1:D2}.{2}", profileDirectory, id, ProfileBase.FILE_EXT);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Deletes every profile-extension file found under the given directory, not under
        /// profileDirectory.
        /// </summary>
        public void DeleteAllHarddiskProfile(string dirPath)
        {
            List<string> lstPath;
            FileOperator.FindFiles(out lstPath, dirPath, ProfileBase.FILE_EXT, true, true, false);
            foreach (string path in lstPath)
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Profile factories that subclasses override; the base versions return null.
        /// </summary>
        public virtual ProfileBase CreateProfile(int id, byte profileId, string name, bool isOnBoard)
        {
            return null;
        }

        public virtual ProfileBase CreateProfile(ProfileBase profile)
        {
            return null;
        }

        public virtual void CheckMacroFunction() { }

        /// <summary>
        /// Resets the binding count of every macro in the shared static list back to zero.
        /// </summary>
        public static void ClearMacroBindingCount()
        {
            foreach (MacroInfo mi in ObscMacroInfo)
                mi.Binding = 0;
        }
        #endregion
        #endregion
        #region Basic Function
        public virtual int BootAnimationTime { get { return 0; } }

        /// <summary>
        /// Only wired devices close their HID handle here; for wireless devices HidDevice is left
        /// open.
        /// </summary>
        public virtual void CloseDevice()
        {
            if (null != HidDevice && !IsWirelessDevice)
            {
                HidDevice.CloseDeviceHandle();
            }
        }

        protected virtual void Release() { }

        /// <summary>
        /// The base Free only closes the device.
        /// </summary>
        public virtual void Free()
        {
            CloseDevice();
        }

        /// <summary>
        /// Packs the IDs into one value, with Vid in the high 16 bits and Pid in the low 16. Vid
        /// 0x1234 and Pid 0x5678 give 0x12345678. ScanDevice calls this through reflection.
        /// </summary>
        public uint GetVidPid()
        {
            return (uint)((Vid << 16) | Pid);
        }

        public string GetProductName()
        {
            return ProductName;
        }

        /// <summary>
        /// Deep copy by binary round trip. The binder is set after Serialize, so it only affects
        /// Deserialize, where UBinder resolves each type by name. realObject and everything it
        /// references must be serializable.
        /// </summary>
        public T Clone<T>(T realObject)
        {
            using (Stream objectStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(objectStream, realObject);
                formatter.Binder = newBinder();
                objectStream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(objectStream);
            }
        }

        /// <summary>
        /// Serializes obj with the device's binder. On failure it shows the exception message in a
        /// message box and returns null.
        /// </summary>
        public byte[] ObjectToBytes(object obj)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = newBinder();
                    bf.Serialize(ms, obj);
                    return ms.GetBuffer();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Reverse of ObjectToBytes. Errors, including those from a null or malformed array, are
        /// shown in a message box and null is returned.
        /// </summary>
        public object BytesToObject(byte[] Bytes)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(Bytes))
                {
                    BinaryFormatter bFormatter = new BinaryFormatter();
                    bFormatter.Binder = newBinder();
                    return bFormatter.Deserialize(ms);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Casts the int to LangKey and looks up the text for the current language.
        /// </summary>
        public string GetLanguageString(int langKey)
        {
            return Language.GetText((LangKey)langKey);
        }

        /// <summary>
        /// Virtual so that subclasses can supply their own type resolution for the binary
        /// deserialization used above.
        /// </summary>
        public virtual System.Runtime.Serialization.SerializationBinder newBinder()
        {
            return new UBinder();
        }
        #endregion
        #region LED Effect Function
        public virtual bool IsSupportMouseVirtualLed { get { return true; } }
        #endregion

    }

    public class UBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Ignores the recorded assembly name and looks up typeName only in the assembly that
        /// contains this binder; Assembly.GetType returns null when the type is not there.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            return Assembly.GetExecutingAssembly().GetType(typeName);
        }
    }    
}
