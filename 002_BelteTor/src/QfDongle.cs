/*
 * Models a 2.4G wireless receiver that builds wireless peripheral objects on a copy of its own HID
 * connection and keeps a connection record in ConnectParam. The scan and arrival methods create
 * each candidate type once without arguments to read its Pid, check that Pid against
 * ConnectablePid, and then construct the real device around a QfUsbHidDevice copy carrying that
 * Pid. The three-argument constructor starts a background worker that polls once per second while
 * no connected record exists. When CheckActive(0) succeeds on two polls in a row, the worker
 * reports progress, and ProgressChanged raises WirelessDeviceChangedNotifycation. CloseDevice
 * stops that worker before it closes the handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ToolLibrary;

namespace BelteTor
{
    /// <summary>
    /// 2.4G无线接收器基类，继承自QfDeviceBase
    /// </summary>
    public class QfDongle : QfDeviceBase, IDongle
    {
        /// <summary>
        /// ProgressChanged passes only vid and pid, so isArrived is always left at its default of
        /// true.
        /// </summary>
        public delegate void WirelessDeviceChanged(ushort vid, ushort pid, bool isArrived = true);
        public WirelessDeviceChanged WirelessDeviceChangedNotifycation;
        /// <summary>
        /// StopFindDevice sets this flag and StartFindDevice clears it; the polling loop checks it
        /// on every pass and again just before reporting.
        /// </summary>
        private bool _exitFlag;
        /// <summary>
        /// While this is true, the loop keeps sleeping and checking for exit but skips probing, and
        /// checkTimes keeps its value.
        /// </summary>
        private bool _isPauseFind;
        /// <summary>
        /// Holds one element, which is 0 unless a subclass overrides ConnectablePid;
        /// ProgressChanged reads index 0.
        /// </summary>
        private ushort[] _connectablePid = new ushort[1];
        /// <summary>
        /// ScanDevice and DeviceArrival clear this list before they add, so it holds at most one
        /// record.
        /// </summary>
        private List<ConnectParameter> _connectParam = new List<ConnectParameter>();
        private BackgroundWorker _findDeviceBgWorker = new BackgroundWorker();
        /// <summary>
        /// Set when the worker finishes; nothing in this class waits on it.
        /// </summary>
        private AutoResetEvent _doneEvent = new AutoResetEvent(false);
        
        /// <summary>
        /// This constructor does not start the polling worker; only the three-argument one does.
        /// </summary>
        public QfDongle(ushort vid, ushort pid) : base(vid, pid)
        {
            DevType = DeviceType.Dongle;
        }

        public QfDongle(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Dongle;
            InitFindDeviceBackgroundWorker();
        }

        /// <summary>
        /// Dongle可以连接的Pid
        /// </summary>
        public virtual ushort[] ConnectablePid
        {
            get
            {
                return this._connectablePid;
            }
        }
        /// <summary>
        /// 保存每个无线外设的连接状态
        /// </summary>
        public List<ConnectParameter> ConnectParam
        {
            get
            {
                return _connectParam;
            }
            set
            {
                _connectParam = value;
            }
        }

        public bool IsHandleValid 
        {
            get
            {
                return HidDevice.IsHandleValid;
            }
        }

        /// <summary>
        /// 获取Dongle固件版本号
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        public override bool GetFirmwareVer(ref byte[] ver)
        {
            return HidDevice.GetDongleFirmwareVer(ref ver);
        }
        
        /// <summary>
        /// 扫描可以连接Dongle的无线外设
        /// </summary>
        /// <param name="devices">保存设备变量</param>
        /// <param name="types">需要扫描的设备List</param>
        /// <param name="isFirst">保留参数</param>
        public void ScanDevice(ref List<DeviceBase> devices, List<Type> types, bool isFirst)
        {
            // Clearing first makes the record reflect only this scan; if CheckActive(1) fails, the
            // list stays empty, so the polling loop keeps probing.
            ConnectParam.Clear();
            if (HidDevice.CheckActive(1))
            {
                // One record is shared by all matching types, so the last IWireless match decides
                // its Vid and Pid. If no match is IWireless, the record is still added with the
                // values ConnectParameter starts with.
                ConnectParameter cp = new ConnectParameter();
                foreach (Type type in types)
                {
                    // This throwaway instance only supplies Pid and QfDevType; Activator throws if
                    // the type has no public parameterless constructor.
                    QfDevice device = Activator.CreateInstance(type) as QfDevice;
                    if (device != null && ConnectablePid.Contains(device.Pid) && this.QfDevType == device.QfDevType)
                    {
                        //连接无线设备的时候横跨了Dongle和无线设备，设备VID可能不一致
                        UsbHidDevice.QfUsbHidDevice dev = new UsbHidDevice.QfUsbHidDevice(HidDevice);
                        dev.Pid = device.Pid;
                        // Any match is added to devices, but only IWireless devices get the dongle
                        // name, path and a filled record.
                        DeviceBase qdev = Activator.CreateInstance(type, new object[] { dev }) as DeviceBase;
                        if (qdev is IWireless ir)
                        {
                            ir.DongleName = ProductName;
                            ir.DonglePath = DevicePath;
                            cp.Vid = device.Vid;
                            cp.Pid = device.Pid;
                            // Status 1 marks the peripheral as connected; the polling loop stops
                            // probing while the single record has this status.
                            cp.Status = 1;
                        }
                        devices.Add(qdev);
                    }
                }
                ConnectParam.Add(cp);
            }
        }

        /// <summary>
        /// 检查dongle与无线设备是否存在链接信息
        /// </summary>
        public void CheckWirelessConnect()
        {
            // The result is discarded; the call is made only for its effect on the device.
            HidDevice.CheckActive(1);
        }

        /// <summary>
        /// Unlike ScanDevice, this does not compare QfDevType and it uses CheckActive(0). The ref
        /// device is left unchanged when the Pid does not match, the probe fails, or the result is
        /// not IWireless.
        /// </summary>
        public void DeviceArrival(ref DeviceBase device, Type type)
        {
            DeviceBase deviceEntry = Activator.CreateInstance(type) as DeviceBase;
            if (ConnectablePid.Contains(deviceEntry.Pid))
            {
                UsbHidDevice.QfUsbHidDevice dev = new UsbHidDevice.QfUsbHidDevice(HidDevice);
                dev.Pid = deviceEntry.Pid;
                if (HidDevice.CheckActive(0))
                {
                    QfDevice p = Activator.CreateInstance(type, new object[] { dev }) as QfDevice;
                    if (p is IWireless ir)
                    {
                        // The list is replaced only when a wireless device was actually built,
                        // keeping a single record.
                        ConnectParam.Clear();
                        ConnectParameter cp = new ConnectParameter();
                        ir.DongleName = this.ProductName;
                        ir.DonglePath = this.DevicePath;
                        cp.Vid = deviceEntry.Vid;
                        cp.Pid = deviceEntry.Pid;
                        cp.Status = 1;
                        ConnectParam.Add(cp);
                        device = p; SetPcDriverState(true, false);
                    }
                }
            }
        }

        /// <summary>
        /// There is no break after a match, so a later matching type overwrites device and
        /// ConnectParam, and the last match wins.
        /// </summary>
        public void DeviceArrival(ref DeviceBase device, List<Type> listType)
        {
            foreach (var type in listType)
            {
                DeviceBase deviceEntry = Activator.CreateInstance(type) as DeviceBase;
                if (ConnectablePid.Contains(deviceEntry.Pid))
                {
                    UsbHidDevice.QfUsbHidDevice dev = new UsbHidDevice.QfUsbHidDevice(HidDevice);
                    dev.Pid = deviceEntry.Pid;
                    if (HidDevice.CheckActive(0))
                    {
                        QfDevice p = Activator.CreateInstance(type, new object[] { dev }) as QfDevice;
                        if (p is IWireless ir)
                        {
                            ConnectParam.Clear();
                            ConnectParameter cp = new ConnectParameter();
                            ir.DongleName = this.ProductName;
                            ir.DonglePath = this.DevicePath;
                            cp.Vid = deviceEntry.Vid;
                            cp.Pid = deviceEntry.Pid;
                            cp.Status = 1;
                            ConnectParam.Add(cp);
                            device = p; 
                            SetPcDriverState(true, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes at most one device, the first whose Pid equals the recorded Pid, and only when
        /// the given type has that Pid too. The search runs on a copy, and clearing ConnectParam
        /// afterwards lets polling resume probing.
        /// </summary>
        public void DeviceRemove(ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> devices, Type type)
        {
            List<bool> listDelete = new List<bool>();
            foreach (DeviceBase device in devices)
            {
                listDelete.Add(false);
            }

            List<DeviceBase> devicesTemp = new List<DeviceBase>(devices);
            if (ConnectParam.Count > 0)
            {
                var device1 = devicesTemp.FirstOrDefault(d => d.Pid == ConnectParam[0].Pid);
                if (device1 != null && (Activator.CreateInstance(type) as DeviceBase).Pid == device1.Pid)
                {
                    devices.Remove(device1);
                    ConnectParam.Clear();
                }
            }
        }

        /// <summary>
        /// Goes through CloseDevice so the worker is stopped before the handle closes.
        /// </summary>
        public override void Free()
        {
            this.CloseDevice();
        }

        public bool GetDeviceInfo(ref byte cid, ref byte mid, ref byte type)
        {
            return HidDevice.GetDeviceInfo(ref cid, ref mid, ref type);
        }

        /// <summary>
        /// 初始化扫描无线设备的线程
        /// </summary>
        public void InitFindDeviceBackgroundWorker()
        {
            // Cancellation support lets StopFindDevice call CancelAsync, and progress support is
            // required because ReportProgress throws without it.
            this._findDeviceBgWorker.WorkerSupportsCancellation = true;
            this._findDeviceBgWorker.WorkerReportsProgress = true;
            this._findDeviceBgWorker.DoWork += new DoWorkEventHandler(this.findDeviceBgWorker_DoWork);
            this._findDeviceBgWorker.ProgressChanged += new ProgressChangedEventHandler(this.findDeviceBgWorker_ProgressChanged);
            this._findDeviceBgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.findDeviceBgWorker_RunWorkerCompleted);

            _findDeviceBgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Waits for a running worker to finish by checking IsBusy between TimerEx.Delay(100)
        /// calls, then restarts polling.
        /// </summary>
        private void StartFindDevice()
        {
            //等工作者线程结束
            if (_findDeviceBgWorker != null &&
                _findDeviceBgWorker.IsBusy != false)
            {
                // Cancel the asynchronous operation.
                if (_findDeviceBgWorker.WorkerSupportsCancellation == true)
                {
                    _findDeviceBgWorker.CancelAsync();
                }
                while (_findDeviceBgWorker.IsBusy != false)
                    TimerEx.Delay(100);
            }

            // The flag must be cleared before restarting, otherwise the new loop would exit at
            // once.
            _exitFlag = false;
            _findDeviceBgWorker.RunWorkerAsync();
        }
        public void PauseFindDevice(bool isPause)
        {
            _isPauseFind = isPause;
        }
        private void StopFindDevice()
        {
            // The flag is set before waiting, so the loop ends even if it misses
            // CancellationPending, since it checks the flag at the top and before reporting.
            _exitFlag = true;
            //等工作者线程结束
            if (_findDeviceBgWorker != null &&
                _findDeviceBgWorker.IsBusy != false)
            {
                // Cancel the asynchronous operation.
                if (_findDeviceBgWorker.WorkerSupportsCancellation == true)
                {
                    _findDeviceBgWorker.CancelAsync();
                }
                while (_findDeviceBgWorker.IsBusy != false)
                    TimerEx.Delay(100);
            }
        }

        public override void CloseDevice()
        {
            // Stopping first keeps the worker from calling CheckActive after the handle has been
            // closed.
            StopFindDevice();
            SetPcDriverState(false, false);
            if (HidDevice != null)
            {
                HidDevice.CloseDeviceHandle();
            }
        }

        #region "findDeviceBgWorker消息"
        private void findDeviceBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Counts consecutive successful CheckActive(0) probes; any failure resets it to 0.
            byte checkTimes = 0;            //检测次数
            while (!_exitFlag)
            {
                if (worker.CancellationPending == true)
                {
                    break;
                }
                // An invalid handle ends the loop for good; nothing here restarts it except
                // StartFindDevice.
                if (!IsHandleValid)
                {
                    break;
                }
                // Exit is checked only before this sleep and before reporting, so a stop request
                // can wait about a second.
                Thread.Sleep(1000);
                if (!_isPauseFind)
                {
                    // Exactly one record with Status 1 means a peripheral is connected, so probing
                    // is skipped and the count is reset.
                    if (ConnectParam.Count == 1)
                    {
                        if (ConnectParam[0].Status == 1)
                        {
                            checkTimes = 0;
                            continue;
                        }
                    }
                    if (HidDevice.CheckActive(0)) checkTimes++;
                    else checkTimes = 0;

                    // For example, success then success gives 2 and reports once, then resets.
                    // Success, failure, success gives only 1, so at least two polls about a second
                    // apart are needed.
                    if (checkTimes >= 2)
                    {
                        // A stop may have been requested during the sleep or the probe, so this
                        // check avoids reporting after it.
                        if (_exitFlag)
                            break;
                        worker.ReportProgress(1);
                        checkTimes = 0;
                    }
                }                
            }
        }

        private void findDeviceBgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Only progress value 1 is used. It announces the dongle's Vid with the first
            // connectable Pid.
            if (e.ProgressPercentage == 1)         //dongle 有无线外设添加
            {
                if (WirelessDeviceChangedNotifycation != null)
                {
                    WirelessDeviceChangedNotifycation(this.Vid, ConnectablePid[0]);
                }               
            }
        }

        private void findDeviceBgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs however the loop ended: the exit flag, cancellation, or an invalid handle.
            if (sender is BackgroundWorker worker)
            {
                _doneEvent.Set();
            }
        }
        #endregion
    }
}
