/*
 * Identifies a unit in firmware-update mode from its own attribute report. Given a TgUsbHidDevice,
 * the constructor reads a 14-byte attribute block and decodes the firmware version and a pid from
 * it. It then loads the assemblies in ProductDllPaths in order and instantiates their DeviceBase
 * subclasses that implement neither IWireless nor IBluetooth, stopping at the first one with the
 * same vid and that pid. That class supplies ProductName and FwProductName.
 */
using System;
using System.Reflection;
using ToolLibrary;
using UsbHidDevice;

namespace BelteTor {
    public class TgDFU : TgDeviceBase {

        public TgDFU() {
            DevType = DeviceType.Dfu;
        }

        /// <summary>
        /// Stays empty unless the attribute constructor finds a matching product class.
        /// </summary>
        private string _fwProductName = "";
        public override string FwProductName {
            get {
                return _fwProductName;
            }
        }

        /// <summary>
        /// deviceObject must be a TgUsbHidDevice, or the cast yields null and the next line throws.
        /// If the attribute read fails, this constructor does not assign FwVersion, ProductName or
        /// ProductInfo.
        /// </summary>
        public TgDFU(object deviceObject) {
            DevType = DeviceType.Dfu;

            HidDevice = deviceObject as TgUsbHidDevice;
            this.Vid = HidDevice.Vid;
            this.Pid = HidDevice.Pid;
            this.DevicePath = HidDevice.FilePath;
            byte[] attribute = new byte[14];
            if (HidDevice.GetDfuAttribute(ref attribute)) {
                // Bytes 0 to 2 are read high byte first, so {0x01, 0x02, 0x03} gives 0x010203.
                this.FwVersion = (int)attribute[0] * 0x10000
                    + (int)attribute[1] * 0x100
                    + (int)attribute[2];
                // Bytes 3 and 4, high byte first, give the pid that product classes are matched
                // against; this.Pid keeps the HID device's own pid.
                ushort pid = (ushort)((ushort)attribute[3] * 0x100
                    + (ushort)attribute[4]);
                bool find = false;
                foreach (string productDllPath in ProductDllPaths) {
                    try {
                        Assembly assembly = Assembly.LoadFrom(productDllPath);
                        if (null != assembly) {
                            Type[] subclassTypes = assembly.GetTypes();
                            foreach (Type type in subclassTypes) {
                                Type t = type;
                                // The walk stops at DeviceBase, or earlier at any type
                                // implementing IWireless or IBluetooth, so only classes that reach
                                // DeviceBase with neither interface pass the check below.
                                while (null != t.BaseType) {
                                    if (t == typeof(DeviceBase)) {
                                        break;
                                    }
                                    if (null != t.GetInterface("IWireless")) {
                                        break;
                                    }
                                    if (null != t.GetInterface("IBluetooth")) {
                                        break;
                                    }
                                    t = t.BaseType;
                                }

                                if (t == typeof(DeviceBase)) {
                                    // Requires a public parameterless constructor; otherwise
                                    // Activator throws, and the catch logs the error and rethrows
                                    // it, aborting construction.
                                    DeviceBase instance = Activator.CreateInstance(type) as DeviceBase;
                                    if (instance.Vid == Vid && instance.Pid == pid) {
                                        ProductName = $"{instance.ProductName}";
                                        _fwProductName = $"{instance.FwProductName}";
                                        find = true;
                                        break;
                                    }
                                }
                            }

                            if (find) {
                                break;
                            }
                        }
                    }
                    catch (Exception ex) {
                        DebugString($"{ex.Message}");
                        throw;
                    }
                }

                ProductInfo = $"{ProductName}";
            }
        }
    }
}
