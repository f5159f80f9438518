/*
 * Builds the firmware and software update page, which lists each connected device with its
 * firmware update status and shows the software version. ShowFirmwareInfomation and DeviceChanged
 * both rebuild `devices` and the list view rows in step, so a row's id is its index in `devices`.
 * The per-row reset and update buttons raise static ListViewItemEventSetter events, which are
 * subscribed on Loaded and dropped on Unloaded. KeyboardDataArrived watches for a key chord that
 * leaves only charger firmware rows updatable.
 */
using BelteTor;
using LangLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using UiLibrary;
using UsbHidDevice;

namespace OEMDriver
{
    /// <summary>
    /// PageSettingsUpdate.xaml 的交互逻辑
    /// </summary>
    public partial class PageSettingsUpdate : NavigationPage
    {
        private Window _parentWindow;
        /// <summary>
        /// Kept parallel to the list view rows: entry id is the device shown in the row whose
        /// FirmwareInfo has that id, and btnUpdate_Click relies on this.
        /// </summary>
        public ObservableCollection<DeviceBase> devices = new ObservableCollection<DeviceBase>();
        /// <summary>
        /// Cleared whenever an update check reports no update or no connection.
        /// </summary>
        private bool queryVersion = false;
        /// <summary>
        /// Held between calls, so the Alt state from an earlier key event still applies when a
        /// later key arrives.
        /// </summary>
        private bool isAltPressed;

        public PageSettingsUpdate(Window window, DeviceBase device)
        {
            this.InitializeComponent();
            InitPage(window, device);
            this.Loaded += PageSettingsUpdate_Loaded;
            this.Unloaded += PageSettingsUpdate_Unloaded;
        }

        public override void PreInit()
        {

        }

        private void InitPage(Window window, DeviceBase device)
        {
            this._parentWindow = window;
        }

        private void PageSettingsUpdate_Loaded(object sender, RoutedEventArgs e)
        {
            // These are static events, so the page subscribes only while loaded; otherwise an
            // unloaded page would still receive clicks.
            ListViewItemEventSetter.DeviceResetButtonClick += this.btnReset_Click;
            ListViewItemEventSetter.DeviceUpdateButtonClick += this.btnUpdate_Click;
            LanguageChanged();
            InitPage();            
        }

        private void PageSettingsUpdate_Unloaded(object sender, RoutedEventArgs e)
        {
            ListViewItemEventSetter.DeviceResetButtonClick -= this.btnReset_Click;
            ListViewItemEventSetter.DeviceUpdateButtonClick -= this.btnUpdate_Click;
        }

        private void LanguageChanged()
        {
            this.ShowFirmwareInfomation();
            // Each byte of SwVersion is one part, highest byte first. For example, 0x01020304 is
            // shown as 1.2.3.4.
            lbSwVer.Content = string.Format("{0} : {1:D}.{2:D}.{3:D}.{4:D}", LangLibrary.Language.GetText(LangKey.SoftVersion), (Global.SwVersion >> 24) & 0xFF,
                (Global.SwVersion >> 16) & 0xFF, (Global.SwVersion >> 8) & 0xFF, Global.SwVersion & 0xFF);
            // The button text changes depending on whether a software update is already known.
            this.btnCheckUpdate.Content = Global.updateInfo.HasSwUpdate ? LangLibrary.Language.GetText(LangKey.CheckUpdateButton_1) :
                LangLibrary.Language.GetText(LangKey.CheckUpdateButton_0);
        }

        public void ShowFirmwareInfomation()
        {
            List<FirmwareInfo> lstFwInfo = new List<FirmwareInfo>();

            this.btnCheckUpdate.DataContext = Global.updateInfo;

            // `devices` is rebuilt from scratch on every call so its indices line up with the new
            // rows.
            devices.Clear();

            foreach (DeviceBase device in Global.AllDevices)
            {
                devices.Add(device);
            }

            List<UsbHidDeviceBase> dfus;
            UsbHidDeviceBase.ScanDfuDevice(out dfus);

            int id = 0;

            foreach (DeviceBase device in devices)
            {
                bool hasUpdate = false;

                // Looks for an update entry whose serial number matches the device. The first
                // match decides, and no match means no update.
                foreach (Global.UpdateInfo.UpdateParam param in Global.updateInfo.ListHasFwUpdate)
                {
                    if (param.SN.CompareTo(device.SerialNumber) == 0)
                    {
                        hasUpdate = param.HasUpdate;
                        break;
                    }
                }

                lstFwInfo.Add(new FirmwareInfo(id, device, hasUpdate));

                id ++;
            }

            // Dongles are appended after the devices, and only those with a pending update get a
            // row and an entry in `devices`.
            foreach (DeviceBase device in Global.WirelessDongles)
            {
                bool hasUpdate = false;

                foreach (Global.UpdateInfo.UpdateParam param in Global.updateInfo.ListHasFwUpdate)
                {
                    if (param.SN.CompareTo(device.SerialNumber) == 0)
                    {
                        hasUpdate = param.HasUpdate;
                        break;
                    }
                }

                if (hasUpdate)
                {
                    lstFwInfo.Add(new FirmwareInfo(id, device, hasUpdate));
                    devices.Add(device);
                    id++;
                }
            }
            // A new list is assigned rather than the old one changed, so the view picks up the
            // rows.
            this.lvDevice.ItemsSource = lstFwInfo;
        }

        public void InitPage()
        {
        }

        public void CheckSwUpdateCallback(bool connected, bool hasUpdate, bool update)
        {
            Global.DebugString(string.Format("------------------->CheckSwUpdateCallback, connected={0}, hasUpdate={1}, update={2}", connected, hasUpdate, update));
            // When the check connected and found an update meant to be installed now, the parent
            // window is closed. When it connected but found none, the list is refreshed and
            // queryVersion is cleared.
            if (connected)
            {
                this.ShowFirmwareInfomation();
                if (hasUpdate)
                {
                    if (update)   /// 在线更新软件
                    {
                        if (_parentWindow != null) _parentWindow.Close();
                    }
                }
                else
                {
                    queryVersion = false;
                }
            }
            else
            {
                queryVersion = false;
            }
        }

        private void btnCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the row id. Here it indexes Global.AllDevices, which
            // matches `devices` for rows that come from AllDevices.
            int id = Convert.ToInt32((sender as Button).Tag);

            Window window = new DlgMsgBox(string.Format("{0}", LangLibrary.Language.GetText(LangKey.MsgBoxUpdateFwProfileInfo)),
                Global.AllDevices[id].ProductName, DlgMsgBox.DlgType.YesNo);
            window.ShowInTaskbar = false;
            window.Owner = Global.MainWnd;

            // The profile is reset only if the user confirms the yes/no dialog.
            if (window.ShowDialog() == true)
            {
                Global.WaitForResetProfile(id, Global.MainWnd, true, false);
            }
        }

        /************************************************************************/
        /* 键盘快捷键控制
         /************************************************************************/
        public IntPtr KeyboardDataArrived(int vk, int usageId, ushort flags)
        {
            ParseKeyboardData(vk, usageId ,flags);

            // The result is always IntPtr.Zero; only the side effects of parsing matter.
            return IntPtr.Zero;
        }

        private void ParseKeyboardData(int correctedVKey, int usageId, ushort flags)
        {
            // Virtual keys 0x00 and 0xFF are dropped before any state changes.
            if (correctedVKey == 0xFF || correctedVKey == 0x00)
                return;

            // Bit 0 of flags set means key up, so isKeyDown is true only when that bit is clear.
            bool isKeyDown = ((flags & 1) == 1) ? false : true;

            // Either of these two usage IDs updates the Alt state, pressed on key down and
            // released on key up.
            if (226 == usageId || 230 == usageId)
            {
                this.isAltPressed = isKeyDown;
            }

            if (this.isAltPressed && 27 == usageId && isKeyDown)
            {
                List<FirmwareInfo> ls = this.lvDevice.ItemsSource as List<FirmwareInfo>;
                if (ls != null)
                {
                    foreach (FirmwareInfo info in ls)
                    {
                        // With Alt held and usage ID 27 pressed, every row is changed: charger
                        // firmware rows become updatable and all others become not updatable.
                        info.UpdateEnabled = info.FwType == FirmwareType.Charger ? true : false;
                    }
                }
            }
        }

        private void DeviceChanged()
        {
            // Clearing ItemsSource first detaches the old rows before the list is rebuilt the same
            // way as in ShowFirmwareInfomation.
            this.lvDevice.ItemsSource = null;

            List<FirmwareInfo> lstFwInfo = new List<FirmwareInfo>();

            devices.Clear();

            foreach (DeviceBase device in Global.AllDevices)
            {
                devices.Add(device);
            }

            List<UsbHidDeviceBase> dfus;
            UsbHidDeviceBase.ScanDfuDevice(out dfus);

            int id = 0;

            foreach (DeviceBase device in devices)
            {
                bool hasUpdate = false;

                foreach (Global.UpdateInfo.UpdateParam param in Global.updateInfo.ListHasFwUpdate)
                {
                    if (param.SN.CompareTo(device.SerialNumber) == 0)
                    {
                        hasUpdate = param.HasUpdate;
                        break;
                    }
                }

                lstFwInfo.Add(new FirmwareInfo(id, device, hasUpdate));

                id++;
            }

            foreach (DeviceBase device in Global.WirelessDongles)
            {
                bool hasUpdate = false;

                foreach (Global.UpdateInfo.UpdateParam param in Global.updateInfo.ListHasFwUpdate)
                {
                    if (param.SN.CompareTo(device.SerialNumber) == 0)
                    {
                        hasUpdate = param.HasUpdate;
                        break;
                    }
                }

                if (hasUpdate)
                {
                    lstFwInfo.Add(new FirmwareInfo(id, device, hasUpdate));
                    devices.Add(device);
                    id++;
                }
            }

            this.lvDevice.ItemsSource = lstFwInfo;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            int id = Convert.ToInt32((sender as Button).Tag);

            // Ids at or beyond the end of `devices` are ignored.
            if (id < devices.Count)
            {
                // Vid goes in the high 16 bits and Pid in the low 16. For example, Vid 0x1234 and
                // Pid 0x5678 give 0x12345678, which is then looked up in ListOnlineFWProduct.
                int pidVid = (devices[id].Vid << 16) | devices.ElementAt(id).Pid;

                if (Global.updateInfo.ListOnlineFWProduct.Contains(pidVid))
                {
                    int flags = 0; // net status
                    // For a product listed for online firmware, the only action taken here when
                    // the system reports a connection is a debug log line.
                    if (Win32.InternetGetConnectedState(out flags, 0))
                    {
                        Global.DebugString(string.Format("准备在线更新固件"));
                    }
                }
            }
        }

        public void FwFileDonloadCallback(int id)
        {
        }
    }
}
