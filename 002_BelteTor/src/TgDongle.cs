/*
 * Represents a wireless dongle that reports which paired devices are linked to it, and turns that
 * report into device objects. ScanDevice, both DeviceArrival overloads and DeviceRemove follow one
 * pattern: read the connect status, poll until it changes or eight tries pass, then parse a count
 * byte followed by three-byte slot entries. Each of them clears and rebuilds ConnectParam, so it
 * reflects only the most recent call. Each device reached through the dongle gets its own
 * TgUsbHidDevice copied from the dongle's handle, with SetTargetDevice given its 1-based slot
 * number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UsbHidDevice;
using ToolLibrary;

namespace BelteTor {
    public class TgDongle : TgDeviceBase, IDongle {
        public TgDongle(ushort vid, ushort pid) : base(vid, pid) {
            DevType = DeviceType.Dongle;
        }

        public TgDongle(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject) {
            DevType = DeviceType.Dongle;
        }

        /// <summary>
        /// Defaults to a single zero entry; subclasses can override the property to list other
        /// pids.
        /// </summary>
        private ushort[] _connectablePid = { 0x0000 };
        public virtual ushort[] ConnectablePid {
            get { return _connectablePid; }
        }

        /// <summary>
        /// ScanDevice, DeviceArrival and DeviceRemove clear and refill this list with one entry per
        /// reported slot, connected or not; a failed status read leaves it empty.
        /// </summary>
        private List<ConnectParameter> _connectParam = new List<ConnectParameter>();
        public List<ConnectParameter> ConnectParam {
            get {
                return _connectParam;
            }
            set {
                _connectParam = value;
            }
        }

        /// <summary>
        /// Appends a device for every connected slot whose pid matches one of the types. Each type
        /// needs both a parameterless constructor, used only to read Vid and Pid, and one taking a
        /// TgUsbHidDevice. When isFirst is set, only the single read after the one-second wait is
        /// used.
        /// </summary>
        public void ScanDevice(ref List<DeviceBase> devices, List<Type> types, bool isFirst) {
            bool result;
            byte[] pData = new byte[128];
            byte[] oData = new byte[128];

            TimerEx.Delay(1000);
            result = HidDevice.GetWirelessConnectStatus(ref pData, pData.Length);

            // The polling below stops as soon as a reading differs from this baseline, or after
            // eight more reads, which adds up to about 1.6 s of delays.
            Buffer.BlockCopy(pData, 0, oData, 0, pData.Length);// Save to oData first
            int retryCnt = 0;

            for (bool cmp = true; !isFirst && cmp && (retryCnt < 8); retryCnt++) {
                result = HidDevice.GetWirelessConnectStatus(ref pData, pData.Length);
                cmp = pData.AsEnumerable().SequenceEqual(oData.AsEnumerable());
                TimerEx.Delay(200);
            }

            ConnectParam.Clear();
            if (result) {
                // Byte 0 is the slot count, followed by three bytes per slot: status, pid high
                // byte, pid low byte. With {2, 1, 0x00, 0x37, 0, 0x11, 0x31}, slot 1 is connected
                // with pid 0x0037 and slot 2 is not connected, with pid 0x1131. The 128-byte
                // buffer fits at most 42 slots.
                int count = pData[0];
                int targetVid = 0x2605;
                for (int i = 0; i < count; i++) {
                    int index = i * 3 + 1;
                    ConnectParameter connectParameter = new ConnectParameter();
                    connectParameter.Status = pData[index];
                    connectParameter.Vid = 0x2605;
                    int targetPid = pData[index + 1] << 8 | pData[index + 2];
                    connectParameter.Pid = targetPid;
                    // Zero status means disconnected; only connected slots produce devices, and
                    // every matching type yields its own device.
                    if (pData[index] != 0) {
                        foreach (Type type in types) {
                            DeviceBase config = Activator.CreateInstance(type) as DeviceBase;
                            if ((config.Vid == targetVid) && (config.Pid == targetPid)) {
                                // Each device gets its own copy of the dongle's handle, with
                                // SetTargetDevice given the 1-based slot number i + 1.
                                TgUsbHidDevice hidDevice = new TgUsbHidDevice(HidDevice);
                                hidDevice.SetTargetDevice(i + 1);
                                DeviceBase device = Activator.CreateInstance(type, hidDevice) as DeviceBase;
                                IWireless iWireless = device as IWireless;
                                if (null != iWireless) {
                                    iWireless.DongleName = ProductName;
                                    iWireless.DonglePath = DevicePath;
                                }
                                devices.Add(device);
                            }
                        }
                    }

                    ConnectParam.Add(connectParameter);
                }
            }
        }

        /// <summary>
        /// Works like ScanDevice but skips the initial one-second wait and always polls; the
        /// 65-byte buffer fits at most 21 slots. The device is replaced for each connected slot
        /// matching type, so the last match wins, and it is left as passed in when nothing matches.
        /// DongleName and DonglePath are not set here.
        /// </summary>
        public virtual void DeviceArrival(ref DeviceBase device, Type type) {
            bool result;
            byte[] pData = new byte[65];
            byte[] oData = new byte[65];

            result = HidDevice.GetWirelessConnectStatus(ref pData, pData.Length);
            Buffer.BlockCopy(pData, 0, oData, 0, pData.Length);// Save to oData first
            int retryCnt = 0;

            for (bool cmp = true; cmp && (retryCnt < 8); retryCnt++) {
                result = HidDevice.GetWirelessConnectStatus(ref pData, pData.Length);
                cmp = pData.AsEnumerable().SequenceEqual(oData.AsEnumerable());
                TimerEx.Delay(200);
            }

            ConnectParam.Clear();
            if (result) {
                int count = pData[0];
                int targetVid = 0x2605;
                for (int i = 0; i < count; i++) {
                    int index = i * 3 + 1;
                    ConnectParameter connectParameter = new ConnectParameter();
                    connectParameter.Status = pData[index];
                    connectParameter.Vid = 0x2605;
                    int targetPid = pData[index + 1] << 8 | pData[index + 2];
                    connectParameter.Pid = targetPid;
                    if (pData[index] != 0) {
                        DeviceBase config = Activator.CreateInstance(type) as DeviceBase;
                        if ((config.Vid == targetVid) && (config.Pid == targetPid)) {
                            TgUsbHidDevice hidDevice = new TgUsbHidDevice(HidDevice);
                            hidDevice.SetTargetDevice(i + 1);
                            device = Activator.CreateInstance(type, hidDevice) as DeviceBase;
                        }
                    }

                    ConnectParam.Add(connectParameter);
                }
            }
        }

        /// <summary>
        /// Works like the single-type overload, but tries every type in listType for each connected
        /// slot; the last matching slot and type pair decides the device.
        /// </summary>
        public virtual void DeviceArrival(ref DeviceBase device, List<Type> listType) {
            bool result;
            byte[] pData = new byte[65];
            byte[] oData = new byte[65];

            result = HidDevice.GetWirelessConnectStatus(ref pData, pData.Length);
            Buffer.BlockCopy(pData, 0, oData, 0, pData.Length);// Save to oData first
            int retryCnt = 0;

            for (bool cmp = true; cmp && (retryCnt < 8); retryCnt++) {
                result = HidDevice.GetWirelessConnectStatus(ref pData, pData.Length);
                cmp = pData.AsEnumerable().SequenceEqual(oData.AsEnumerable());
                TimerEx.Delay(200);
            }

            ConnectParam.Clear();
            if (result) {
                int count = pData[0];
                int targetVid = 0x2605;
                for (int i = 0; i < count; i++) {
                    int index = i * 3 + 1;
                    ConnectParameter connectParameter = new ConnectParameter();
                    connectParameter.Status = pData[index];
                    connectParameter.Vid = 0x2605;
                    int targetPid = pData[index + 1] << 8 | pData[index + 2];
                    connectParameter.Pid = targetPid;
                    if (pData[index] != 0) {
                        foreach (Type type in listType) {
                            DeviceBase config = Activator.CreateInstance(type) as DeviceBase;
                            if ((config.Vid == targetVid) && (config.Pid == targetPid)) {
                                TgUsbHidDevice hidDevice = new TgUsbHidDevice(HidDevice);
                                hidDevice.SetTargetDevice(i + 1);
                                device = Activator.CreateInstance(type, hidDevice) as DeviceBase;
                            }
                        }
                    }

                    ConnectParam.Add(connectParameter);
                }
            }
        }

        /// <summary>
        /// Removes from devices each entry that the status report lists as disconnected: it must
        /// have the same vid and pid, and a DevicePath equal, by culture-sensitive CompareTo, to
        /// this dongle's DevicePath in upper case.
        /// </summary>
        public void DeviceRemove(ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> devices, Type type) {
            // checkIn runs parallel to devices and oldDevices; the collection is not changed until
            // the final loop, so the indexes stay aligned.
            List<bool> checkIn = new List<bool>();
            foreach (DeviceBase item in devices) {
                checkIn.Add(false);
            }

            List<DeviceBase> oldDevices = new List<DeviceBase>(devices);

            bool result;
            byte[] pData = new byte[65];
            byte[] oData = new byte[65];


            result = HidDevice.GetWirelessConnectStatus(ref pData, pData.Length);
            Buffer.BlockCopy(pData, 0, oData, 0, pData.Length);// Save to oData first
            int retryCnt = 0;

            for (bool cmp = true; cmp && (retryCnt < 8); retryCnt++) {
                result = HidDevice.GetWirelessConnectStatus(ref pData, pData.Length);
                cmp = pData.AsEnumerable().SequenceEqual(oData.AsEnumerable());
                TimerEx.Delay(200);
            }

            ConnectParam.Clear();
            if (result) {
                int count = pData[0];
                int targetVid = 0x2605;
                for (int i = 0; i < count; i++) {
                    int index = i * 3 + 1;
                    ConnectParameter connectParameter = new ConnectParameter();
                    connectParameter.Status = pData[index];
                    connectParameter.Vid = 0x2605;
                    int targetPid = pData[index + 1] << 8 | pData[index + 2];
                    connectParameter.Pid = targetPid;
                    if (pData[index] == 0) {
                        object config = Activator.CreateInstance(type);
                        for (int j = 0; j < devices.Count; j++) {
                            // Only the first match per disconnected slot is marked, so duplicates
                            // in devices are removed one per slot.
                            if (devices[j].Vid == targetVid && devices[j].Pid == targetPid && DevicePath.ToUpper(CultureInfo.InvariantCulture).CompareTo(devices[j].DevicePath) == 0) {
                                checkIn[j] = true;
                                break;
                            }
                        }

                    }
                    ConnectParam.Add(connectParameter);
                }
            }

            // Removing by reference through the snapshot avoids index shifts in the live
            // collection as items are removed.
            for (int i = 0; i < oldDevices.Count; i++) {
                if (checkIn[i]) {
                    devices.Remove(oldDevices[i]);
                }
            }
        }
        /// <summary>
        /// Releasing a dongle only closes its device handle.
        /// </summary>
        public override void Free() {
            CloseDevice();
        }
    }
}
