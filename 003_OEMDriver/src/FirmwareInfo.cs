/*
 * Builds one bindable row that describes a connected device's firmware, using a
 * BelteTor.DeviceBase and the current language and theme. The constructor does all the work once.
 * It derives a one-based index, a display name by device type, an icon path, a dotted version
 * string, localized button captions, a background color and the visibility of the update marker.
 * Nothing is recomputed later if the device, language or theme changes. Every property except
 * FwType writes through SetValue from ToolLibrary.NotificationBase, and the ID setter also
 * rewrites Index so the two stay in step.
 */
using System;

namespace OEMDriver
{
    /// <summary>
    /// 固件信息
    /// </summary>
    public class FirmwareInfo : ToolLibrary.NotificationBase
    {
        /// <summary>
        /// id is the row's zero-based position. device must not be null because every step reads
        /// from it. hasUpdate only drives HasUpdate.
        /// </summary>
        public FirmwareInfo(int id, BelteTor.DeviceBase device, bool hasUpdate)
        {
            this.ID = id;
            // Same value as the ID setter below sets: Index is id + 1, so the shown number
            // is one-based (id 0 shows "1").
            this.Index = string.Format("{0}", id + 1);
            this.FwType = device.FwType;
            // Dfu rows read "<ProductName> Bootloader". Mouse and Keyboard rows append a localized
            // type word. Dongle and any other type show the product name alone.
            if (device.DevType == BelteTor.DeviceType.Dfu)
            {
                this.Info = string.Format("{0} Bootloader", device.ProductName);
            }
            else if (device.DevType == BelteTor.DeviceType.Mouse)
            {
                // The type word comes from the device's own GetLanguageString, not from
                // LangLibrary.Language, which the version and button captions below use.
                this.Info = string.Format("{0} {1}", device.ProductName, device.GetLanguageString((UInt16)LangLibrary.LangKey.Mouse));
            }
            else if (device.DevType == BelteTor.DeviceType.Keyboard)
            {
                this.Info = string.Format("{0} {1}", device.ProductName, device.GetLanguageString((UInt16)LangLibrary.LangKey.Keyboard));
            }
            else if (device.DevType == BelteTor.DeviceType.Dongle)
            {
                this.Info = string.Format("{0}", device.ProductName);
            }
            else
            {
                this.Info = string.Format("{0}", device.ProductName);
            }
            // Formatting through {0} stores an empty string rather than null when the device has
            // no path.
            this.DevicePath = string.Format("{0}", device.DevicePath);

            bool isResetEnabled = true;
            // Reset is turned off only for a device whose Pid is 0xFFFA; every other Pid keeps it
            // on.
            if (device.Pid == 0xFFFA)
            {
                isResetEnabled = false;
            }

            this.ResetEnabled = isResetEnabled;
            // UpdateEnabled is false whatever hasUpdate says; that flag only reaches HasUpdate.
            this.UpdateEnabled = false;
            // Only the four listed device types get an icon; any other type leaves Icon null.
            if (device.DevType == BelteTor.DeviceType.Mouse)
            {
                this.Icon = "pack://application:,,,/UiLib;Component/images/common/mouse.png";
            }
            else if (device.DevType == BelteTor.DeviceType.Keyboard)
            {
                this.Icon = "pack://application:,,,/UiLib;Component/images/common/keyboard.png";
            }
            else if (device.DevType == BelteTor.DeviceType.Dongle)
            {
                this.Icon = "pack://application:,,,/UiLib;Component/images/common/dongle.png";
            }
            else if (device.DevType == BelteTor.DeviceType.Dfu)
            {
                this.Icon = "pack://application:,,,/UiLib;Component/images/common/dfu.png";
            }

            // Only the low three bytes of FwVersion are shown, highest first, so 0x00010203
            // becomes "<Version text> : 1.2.3" and any bits above bit 23 are dropped.
            this.FwVersion = string.Format("{0} : {1}.{2}.{3}",
                LangLibrary.Language.GetText(LangLibrary.LangKey.Version),
                (device.FwVersion >> 16) & 0xFF,
                (device.FwVersion >> 8) & 0xFF,
                (device.FwVersion & 0xFF)
                );

            this.Reset = LangLibrary.Language.GetText(LangLibrary.LangKey.Reset);
            this.Update = LangLibrary.Language.GetText(LangLibrary.LangKey.Update);

            // Theme modes other than Dark and Light leave BkgColor null.
            if (Global.theme.Mode == UiLibrary.ThemeColorIndex.Dark)
            {
                this.BkgColor = "#434343";
            }
            else if (Global.theme.Mode == UiLibrary.ThemeColorIndex.Light)
            {
                this.BkgColor = "#656565";
            }

            // Hidden rather than Collapsed keeps the marker's layout space when there is no
            // update.
            this.HasUpdate = hasUpdate ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// A plain auto-property that is copied from the device once; unlike the others it does not
        /// go through SetValue.
        /// </summary>
        public BelteTor.FirmwareType FwType
        {
            get;
            set;
        }

        private int _id;
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                // Index is refreshed before the id itself, so a row set to ID 4 shows "5".
                Index = string.Format("{0}", value + 1);
                SetValue(ref _id, value);
            }
        }

        private string _index;
        public string Index
        {
            get
            {
                return _index;
            }
            set
            {
                SetValue(ref _index, value);
            }
        }

        private string _fwVersion;
        /// <summary>
        /// 固件版本
        /// </summary>
        public string FwVersion
        {
            get
            {
                return _fwVersion;
            }
            set
            {
                SetValue(ref _fwVersion, value);
            }
        }

        private string _info;
        /// <summary>
        /// 信息
        /// </summary>
        public string Info
        {
            get
            {
                return _info;
            }
            set
            {
                SetValue(ref _info, value);
            }
        }

        private string _devicePath;
        /// <summary>
        /// 设备路径
        /// </summary>
        public string DevicePath
        {
            get
            {
                return _devicePath;
            }
            set
            {
                SetValue(ref _devicePath, value);
            }
        }

        private string _icon;
        /// <summary>
        /// 图标路径
        /// </summary>
        public string Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                SetValue(ref _icon, value);
            }
        }

        private string _reset;
        /// <summary>
        /// 重启文字
        /// </summary>
        public string Reset
        {
            get
            {
                return _reset;
            }
            set
            {
                SetValue(ref _reset, value);
            }
        }

        private string _update;
        /// <summary>
        /// 升级文字
        /// </summary>
        public string Update
        {
            get
            {
                return _update;
            }
            set
            {
                SetValue(ref _update, value);
            }
        }

        private bool _resetEnabled;
        /// <summary>
        /// 重置功能是否可用
        /// </summary>
        public bool ResetEnabled
        {
            get
            {
                return _resetEnabled;
            }
            set
            {
                SetValue(ref _resetEnabled, value);
            }
        }

        private bool _updateEnabled;
        /// <summary>
        /// 升级功能是否可用
        /// </summary>
        public bool UpdateEnabled
        {
            get
            {
                return _updateEnabled;
            }
            set
            {
                SetValue(ref _updateEnabled, value);
            }
        }

        private string _bkgColor;
        /// <summary>
        /// 背景颜色
        /// </summary>
        public string BkgColor
        {
            get
            {
                return _bkgColor;
            }
            set
            {
                SetValue(ref _bkgColor, value);
            }
        }

        /// <summary>
        /// Starts Hidden, so the marker is off unless the constructor is told there is an update.
        /// </summary>
        private System.Windows.Visibility _hasUpdate = System.Windows.Visibility.Hidden;
        /// <summary>
        /// 提示图标
        /// </summary>
        public System.Windows.Visibility HasUpdate
        {
            get
            {
                return _hasUpdate;
            }
            set
            {
                SetValue(ref _hasUpdate, value, false);
            }
        }
    }
}
