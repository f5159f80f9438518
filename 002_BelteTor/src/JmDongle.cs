/*
 * Drives a wireless receiver through its HidDevice and turns paired device types into device
 * objects. ScanDevice and the two DeviceArrival overloads create instances of the types whose Pid
 * is in ConnectablePid, give each a copy of the receiver's HID device retargeted to that Pid, and
 * record the link state in ConnectParam. A BackgroundWorker, started only by the three-argument
 * constructor, checks the receiver once a second and raises WirelessDeviceChangedNotifycation
 * after two active checks in a row. It skips checks while paused or while ConnectParam holds a
 * single Connected entry. DeviceRemove marks that entry Disconnected, which lets polling resume,
 * and CloseDevice stops the worker before releasing the handle.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using UsbHidDevice;

namespace BelteTor
{
    /// <summary>
    /// Represents a wireless receiver. A background worker polls it once a second, and
    /// WirelessDeviceChangedNotifycation is raised when a paired device appears to come online,
    /// and, from the receiver's off-line notice (JmDeviceBase), when it goes off.
    /// </summary>
    public class JmDongle : JmDeviceBase, IDongle
    {
        /// <summary>
        /// Set only by StopFindDevice; once true, the worker loop ends and nothing here restarts
        /// it.
        /// </summary>
        private bool _exitFlag = false;
        /// <summary>
        /// While true, the worker still wakes every second but runs no checks and leaves its
        /// counter as it was.
        /// </summary>
        private bool _isPauseFind = false;
        public delegate void WirelessDeviceChanged(ushort vid, ushort pid, bool isArrived = true);
        public WirelessDeviceChanged WirelessDeviceChangedNotifycation;

        /// <summary>
        /// One element, zero by default. The ProgressChanged handler reads element 0, so an
        /// override must return at least one entry.
        /// </summary>
        private ushort[] _connectablePid = new ushort[1];
        public virtual ushort[] ConnectablePid { get { return _connectablePid; } }

        /// <summary>
        /// ScanDevice and DeviceArrival each clear this list and leave one entry. The worker treats
        /// exactly one Connected entry as meaning there is nothing to look for.
        /// </summary>
        public List<ConnectParameter> ConnectParam { set; get; } = new List<ConnectParameter>();

        private BackgroundWorker _findDeviceBgWorker = new BackgroundWorker();
        /// <summary>
        /// Signalled when the worker completes.
        /// </summary>
        private AutoResetEvent _doneEvent = new AutoResetEvent(false);

        /// <summary>
        /// This constructor does not start the worker, so an instance built this way never raises
        /// arrival notices.
        /// </summary>
        public JmDongle(ushort vid, ushort pid) : base(vid, pid) { DevType = DeviceType.Dongle; }

        public JmDongle(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Dongle;
            InitFindDeviceBackgroundWorker();
        }

        public bool IsHandleValid { get { return HidDevice.IsHandleValid; } }

        public override bool GetFirmwareVer(ref byte[] ver)
        {
            return HidDevice.GetDongleFirmwareVer(ref ver);
        }

        public void ScanDevice(ref List<DeviceBase> devices, List<System.Type> types, bool isFirst)
        {
            ConnectParam.Clear();

            // Queried once per scan, so every matched wireless device gets the same IsActive value
            // and the record gets the same status.
            bool status = HidDevice.CheckActive(1);
            // One record for the whole scan. If several wireless types match, the last one's Vid
            // and Pid remain. If none match, an empty record is still added after the loop.
            ConnectParameter connect = new ConnectParameter();

            foreach (var item in types)
            {
                // This throwaway instance is only used to read Pid and JmDevType. Types that are
                // not JmDevice are skipped.
                var obj = System.Activator.CreateInstance(item) as JmDevice;
                if (obj == null) continue;

                if ((this.ConnectablePid.Contains(obj.Pid)) && (this.JmDevType == obj.JmDevType))
                {
                    // Each device gets its own wrapper around the receiver's HID device, with Pid
                    // set to the paired device's Pid.
                    var hidDevice = new JmUsbHidDevice(HidDevice);
                    hidDevice.Pid = obj.Pid;

                    var device = System.Activator.CreateInstance(item, new object[] { hidDevice }) as DeviceBase;
                    IWireless iDevice = device as IWireless;
                    if (iDevice != null)
                    {
                        iDevice.DongleName = this.ProductName;
                        iDevice.DonglePath = this.DevicePath;
                        device.IsActive = status;
                        connect.Vid = obj.Vid;
                        connect.Pid = obj.Pid;
                        connect.Status = status ? (int)DeviceState.Connected : (int)DeviceState.Disconnected;
                    }

                    // Non-wireless matches are added too, but their IsActive keeps its constructed
                    // value and nothing is recorded for them.
                    devices.Add(device);
                }
            }

            ConnectParam.Add(connect);
        }

        public void DeviceArrival(ref DeviceBase device, System.Type type)
        {
            DeviceBase obj = System.Activator.CreateInstance(type) as DeviceBase;

            // The type must derive from DeviceBase; otherwise obj is null and reading Pid throws.
            if (!(this.ConnectablePid.Contains(obj.Pid))) return;

            JmUsbHidDevice hidDevice = new JmUsbHidDevice(HidDevice);
            hidDevice.Pid = obj.Pid;

            // A device is built only when the receiver reports active. Otherwise the caller's
            // device reference stays unchanged.
            if (HidDevice.CheckActive((byte)DeviceState.Disconnected))
            {
                var dev = System.Activator.CreateInstance(type, new object[] { hidDevice }) as JmDevice;
                IWireless iDevice = dev as IWireless;
                if (iDevice != null)
                {
                    // Clearing the list leaves it describing only this arrival, and the Connected
                    // status makes the worker stop polling.
                    ConnectParam.Clear();
                    ConnectParameter connect = new ConnectParameter();
                    iDevice.DongleName = this.ProductName;
                    iDevice.DonglePath = this.DevicePath;
                    connect.Vid = obj.Vid;
                    connect.Pid = obj.Pid;
                    connect.Status = (int)DeviceState.Connected;
                    ConnectParam.Add(connect);

                    device = dev;
                    device.IsActive = true;
                }
            }
        }

        public void DeviceArrival(ref DeviceBase device, List<System.Type> listType)
        {
            // Every type that passes the checks overwrites device and ConnectParam, so the last
            // matching type in listType wins.
            foreach (var item in listType)
            {
                DeviceBase obj = System.Activator.CreateInstance(item) as DeviceBase;

                if (!(this.ConnectablePid.Contains(obj.Pid))) continue;

                JmUsbHidDevice hidDevice = new JmUsbHidDevice(HidDevice);
                hidDevice.Pid = obj.Pid;

                if (HidDevice.CheckActive((byte)DeviceState.Disconnected))
                {
                    var dev = System.Activator.CreateInstance(item, new object[] { hidDevice }) as JmDevice;
                    IWireless iDevice = dev as IWireless;
                    if (iDevice != null)
                    {
                        ConnectParam.Clear();
                        ConnectParameter connect = new ConnectParameter();
                        iDevice.DongleName = this.ProductName;
                        iDevice.DonglePath = this.DevicePath;
                        connect.Vid = obj.Vid;
                        connect.Pid = obj.Pid;
                        connect.Status = (int)DeviceState.Connected;
                        ConnectParam.Add(connect);

                        device = dev;
                        device.IsActive = true;
                    }
                }
            }
        }

        public void DeviceRemove(ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> devices, System.Type type)
        {
            List<bool> actives = new List<bool>();
            foreach (var item in devices)
            {
                actives.Add(false);
            }

            List<DeviceBase> deviceList = new List<DeviceBase>(devices);

            if (ConnectParam.Count > 0)
            {
                // Only the first record is considered, and it is matched by Pid against a snapshot
                // of the collection.
                var device = deviceList.FirstOrDefault(d => d.Pid == ConnectParam[0].Pid);
                if (device != null)
                {
                    var obj = System.Activator.CreateInstance(type) as DeviceBase;
                    // Nothing changes unless the given type's Pid equals the recorded one.
                    if (obj.Pid == device.Pid)
                    {
                        device.IsActive = false;
                        // The entry is copied out, changed and stored back, so the update lands in
                        // the list whether ConnectParameter is a struct or a class. The
                        // Disconnected status makes the worker resume polling.
                        var connect = ConnectParam[0];
                        connect.Status = (int)DeviceState.Disconnected;
                        ConnectParam[0] = connect;
                    }
                }
            }
        }

        public override void Free()
        {
            // Goes through CloseDevice so the worker stops before the handle is released.
            CloseDevice();
        }

        public bool GetDeviceInfo(ref byte cid, ref byte mid, ref byte type)
        {
            return HidDevice.GetDeviceInfo(ref cid, ref mid, ref type);
        }

        public void InitFindDeviceBackgroundWorker()
        {
            // StopFindDevice's CancelAsync needs cancellation support. ReportProgress needs
            // progress reporting, and it is the worker's only way to reach the ProgressChanged
            // handler.
            this._findDeviceBgWorker.WorkerSupportsCancellation = true;
            this._findDeviceBgWorker.WorkerReportsProgress = true;
            this._findDeviceBgWorker.DoWork += new DoWorkEventHandler(findDeviceBgWorker_DoWork);
            this._findDeviceBgWorker.ProgressChanged += new ProgressChangedEventHandler(findDeviceBgWorker_ProgressChanged);
            this._findDeviceBgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(findDeviceBgWorker_RunWorkerCompleted);

            // Polling starts during construction.
            this._findDeviceBgWorker.RunWorkerAsync();
        }

        public void PauseFindDevice(bool isPause)
        {
            _isPauseFind = isPause;
        }

        private void StopFindDevice()
        {
            // Set before cancelling so that both the loop condition and the report guard see the
            // stop at once.
            _exitFlag = true;

            if ((_findDeviceBgWorker != null) && _findDeviceBgWorker.IsBusy)
            {
                if (_findDeviceBgWorker.WorkerSupportsCancellation)
                {
                    _findDeviceBgWorker.CancelAsync();
                }

                // Blocks the caller in 100 ms steps until DoWork returns. Because of the worker's
                // one-second sleep, this can take about a second.
                while (_findDeviceBgWorker.IsBusy)
                {
                    ToolLibrary.TimerEx.Delay(100);
                }
            }
        }

        public override void CloseDevice()
        {
            this.StopFindDevice();

            if (this.HidDevice != null)
            {
                // The worker was already stopped, so the loop cannot call CheckActive on a freed
                // handle.
                this.HidDevice.Free();
                this.HidDevice.CloseDeviceHandle();
            }
        }

        private void findDeviceBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var bw = sender as BackgroundWorker;
            // Counts consecutive active checks. It is a byte, but it is reset at 2, so it never
            // grows large.
            byte activePollCount = 0;
            // The loop also ends by itself once the handle stops being valid.
            while (!this._exitFlag && !bw.CancellationPending && IsHandleValid)
            {
                Thread.Sleep(1000);

                if (!this._isPauseFind)
                {
                    // A single Connected record means a device is already attached: polling is
                    // skipped and the counter cleared.
                    if (ConnectParam.Count == 1)
                    {
                        if (ConnectParam[0].Status == (int)DeviceState.Connected)
                        {
                            activePollCount = 0;
                            continue;
                        }
                    }

                    // Trace: active, active gives counts 1 and 2, then a report and a reset to 0.
                    // Active, inactive, active gives 1, 0, 1 and no report. While the receiver
                    // stays active and nothing records Connected, a notice repeats about every two
                    // seconds.
                    bool isActive = this.HidDevice.CheckActive((byte)DeviceState.Disconnected);
                    if (isActive)
                    {
                        activePollCount++;
                    }
                    else
                    {
                        activePollCount = 0;
                    }

                    // The exit check keeps a report from going out after StopFindDevice has begun.
                    if (activePollCount >= 2 && !this._exitFlag)
                    {
                        bw.ReportProgress((int)DeviceState.Connected);
                        activePollCount = 0;
                    }
                }
            }
            DebugString($"========> findDeviceBgWorker_DoWork end, device={this}");
        }

        private void findDeviceBgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Connected is the only value the worker ever reports.
            if (e.ProgressPercentage == (int)DeviceState.Connected)
            {
                if (WirelessDeviceChangedNotifycation != null)
                {
                    // Sends the receiver's Vid with the first connectable Pid. isArrived takes its
                    // default of true, so this path only announces arrivals.
                    WirelessDeviceChangedNotifycation.Invoke(Vid, ConnectablePid[0]);
                }
            }
        }

        private void findDeviceBgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var bw = sender as BackgroundWorker;
            if (bw != null)
            {
                // Signals that the worker has finished.
                _doneEvent.Set();
            }
        }
    }
}
