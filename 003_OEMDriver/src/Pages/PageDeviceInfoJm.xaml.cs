/*
 * Shows a device's connection type and battery state on a themed info page. The constructor binds
 * the profile combo box to the device and the battery label to the page itself, so the
 * BatteryLevel, BatteryColor, ChargeImageData and ShowCharge properties drive the battery display.
 * On load the page draws the current battery state straight from the device, then the connection
 * state, and then subscribes to the global battery callback; unloading removes that subscription.
 * Battery reports are ignored unless they are for the device the page currently holds.
 */
using BelteTor;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OEMDriver.Pages
{

    /// <summary>
    /// 设备信息
    /// </summary>
    public partial class PageDeviceInfoJm : PageDeviceInfo
    {


        public PageDeviceInfoJm(MainWindow win, DeviceBase device)
        {
            this.InitializeComponent();
            // InitPage must run after InitializeComponent because it sets data contexts and
            // resource references on the named controls that InitializeComponent creates.
            this.InitPage(win, device);

            // Subscribing in Loaded and unsubscribing in Unloaded keeps the static
            // Global.BatteryCallback from holding a handler for a page that is no longer shown.
            this.Loaded += new RoutedEventHandler(this.PageDeviceInfo_Loaded);
            this.Unloaded += new RoutedEventHandler(this.PageDeviceInfo_Unloaded);

        }

        #region 属性

        private int _batteryLevel;
        public int BatteryLevel
        {
            get { return _batteryLevel; }
            set { this.SetValue(ref _batteryLevel, value); }
        }

        private string _batteryColor = "#00C000";
        public string BatteryColor
        {
            get { return _batteryColor; }
            set { this.SetValue(ref _batteryColor, value); }
        }

        /// <summary>
        /// Holds geometry path data for the charge glyph; the battery methods switch it between
        /// path strings depending on the reported status.
        /// </summary>
        private string _chargeImageData = "M6,0 L0,9 L3,9 L2,16 L8,7 L5,7 z";

        public string ChargeImageData
        {
            get { return _chargeImageData; }
            set { this._chargeImageData = value; this.NotifyPropertyChanged("ChargeImageData"); }
        }

        /// <summary>
        /// Starts hidden and becomes visible only when a status of 1 or 2 arrives.
        /// </summary>
        private Visibility _showCharge = Visibility.Hidden;
        public Visibility ShowCharge
        {
            get { return _showCharge; }
            set { this.SetValue(ref _showCharge, value); }
        }
        #endregion

        #region 事件

        private void PageDeviceInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // 更新电池信息
            if (_device is IBattery)
            {
                // The current state is pushed once before subscribing, so the display is correct
                // without waiting for the next battery report.
                this.BatteryCallback(
                    this._device,
                    (_device as IBattery).BatteryStatus,
                    (_device as IBattery).BatteryLevel);
            }
            ShowConnectionState();
            Global.BatteryCallback += this.BatteryCallback;
        }
        private void PageDeviceInfo_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.BatteryCallback -= this.BatteryCallback;
        }
        #endregion

        #region 方法
        private void InitPage(MainWindow win, DeviceBase device)
        {
            _mainWnd = win;
            _device = device;
            cmbbProfile.DataContext = _device;
            // The battery label binds to this page, so its bindings resolve against the properties
            // above rather than against the device.
            lbBattery.DataContext = this;

            // SetResourceReference links a property to a resource key instead of a fixed value, so
            // these colours and texts follow later theme or language switches.
            lbBattery.SetResourceReference(Control.ForegroundProperty, "Theme.Color.FontColor");

            tbProductMode.SetResourceReference(TextBlock.ForegroundProperty, "Theme.Color.FontColor");
            tbProfile.SetResourceReference(TextBlock.ForegroundProperty, "Theme.Color.FontColor");
            cmbbProfile.SetResourceReference(Control.ForegroundProperty, "Theme.Color.FontColor");

            cmbbProfile.SetResourceReference(Control.BackgroundProperty, "Theme.Color.ThirdBackground");

            tbProfile.SetResourceReference(TextBlock.TextProperty, "LangKey.Profile");

        }

        /// <summary>
        /// Changes which device's battery reports are accepted and redraws the connection state;
        /// battery values are not refreshed here.
        /// </summary>
        public override void RefreshDeviceInfo(DeviceBase device)
        {
            _device = device;
            this.ShowConnectionState();
        }

        public void ShowConnectionState()
        {
            // With no device, the labels and icon keep whatever they showed before.
            if (_device != null)
            {
                if (_device.HasBattery)
                {
                    // 切换状态时，显示电池
                    if (_device.IsWirelessDevice)
                    {
                        if (_device is INearLink)
                        {
                            // Only the text changes here; the connection icon keeps its previous
                            // image.
                            tbProductMode.SetResourceReference(TextBlock.TextProperty, "LangKey.ConnectionNearLink");
                        }
                        else
                        {
                            tbProductMode.SetResourceReference(TextBlock.TextProperty, "LangKey.ConnectionWireless");
                            imgConnect.SetResourceReference(Image.SourceProperty, "Theme.Connection.Wireless");
                        }
                    }
                    else if (_device.IsBtDevice)
                    {
                        tbProductMode.SetResourceReference(TextBlock.TextProperty, "LangKey.ConnectionBluetooth");
                        imgConnect.SetResourceReference(Image.SourceProperty, "Theme.Connection.Bluetooth");

                    }
                    else
                    {
                        tbProductMode.SetResourceReference(TextBlock.TextProperty, "LangKey.ConnectionWired");
                        imgConnect.SetResourceReference(Image.SourceProperty, "Theme.Connection.Wired");


                    }

                    // Setting the width to 40 or 0 together with the visibility makes the label
                    // take up or release its layout space.
                    lbBattery.Visibility = Visibility.Visible;
                    lbBattery.Width = 40;
                }
                else
                {
                    // A device without a battery is always labelled and drawn as wired.
                    tbProductMode.SetResourceReference(TextBlock.TextProperty, "LangKey.ConnectionWired");
                    imgConnect.SetResourceReference(Image.SourceProperty, "Theme.Connection.Wired");
                    lbBattery.Visibility = Visibility.Collapsed;
                    lbBattery.Width = 0;
                }
            }
        }
        #region 自定义方法

        /// <summary>
        /// Handler for Global.BatteryCallback; reports for any other device object are dropped by
        /// reference comparison. With LowLevel 20: level 90 gives #00C000, level 50 gives #0000FF,
        /// and level 20 gives #FF0000 because the test is strictly greater.
        /// </summary>
        private void BatteryCallback(BelteTor.DeviceBase device, byte status, byte level)
        {
            if (device != _device)
            {
                return;
            }
            this.BatteryLevel = level;
            // The colour is chosen against this device's low threshold.
            if (device is BelteTor.IBattery battery)
            {
                // Hiding first means that for a battery device any status other than 1 or 2 leaves
                // the glyph hidden.
                ShowCharge = Visibility.Hidden;
                if (level > battery.LowLevel)
                {
                    if (level > 80)
                    {
                        BatteryColor = "#00C000";
                    }
                    else
                    {
                        BatteryColor = "#0000FF";
                    }
                }
                else
                {
                    BatteryColor = "#FF0000";
                }
            }

            switch (status)
            {
                case 0:
                    this.ShowCharge = Visibility.Hidden;
                    break;
                case 1:
                    // Statuses 1 and 2 replace the level colour with #00C000 whatever the level
                    // is.
                    ChargeImageData = "M6,0 L0,9 L3,9 L2,16 L8,7 L5,7 z";
                    ShowCharge = Visibility.Visible;
                    BatteryColor = "#00C000";
                    break;
                case 2:
                    ChargeImageData = "M8,0 L1,7 L4,7 L0,11 L3,11 L0,16 L7,9 L4,9 L8,5 L5,5z";
                    ShowCharge = Visibility.Visible;
                    BatteryColor = "#00C000";
                    break;
            }
        }

        /// <summary>
        /// Applies the same level colour rule as BatteryCallback, but keeps that colour while
        /// charging, uses a different path for status 1, and leaves ShowCharge unchanged for
        /// statuses other than 0, 1 and 2.
        /// </summary>
        public void SetBatteryInfo(DeviceBase device, byte status, byte level)
        {
            if (device == _device)
            {
                BatteryLevel = level;
                if (device is IBattery battery)
                {
                    if (level > battery.LowLevel)
                    {
                        if (level > 80)
                        {
                            BatteryColor = "#00C000";
                        }
                        else
                        {
                            BatteryColor = "#0000FF";
                        }
                    }
                    else
                    {
                        BatteryColor = "#FF0000";
                    }
                }


                switch (status)
                {
                    case 0:
                        this.ShowCharge = Visibility.Hidden;
                        break;
                    case 1:
                        ChargeImageData = "M20,0 L7,15 L15,19 L7,30 L23,17 L15,12 z";
                        ShowCharge = Visibility.Visible;
                        break;
                    case 2:
                        ChargeImageData = "M8,0 L1,7 L4,7 L0,11 L3,11 L0,16 L7,9 L4,9 L8,5 L5,5z";
                        ShowCharge = Visibility.Visible;
                        break;
                }
            }
        }
        #endregion
        #endregion
    }
}
