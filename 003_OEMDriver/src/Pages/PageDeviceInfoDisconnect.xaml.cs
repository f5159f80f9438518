/*
 * Shows the device info panel for a device that is not active. The constructor stores the window
 * and device and ties both text blocks' foreground to a theme resource. After that, each Loaded
 * event and each RefreshDeviceInfo call binds their text to the wireless-connection and offline
 * language resources, but only while a device is set. Battery level, colour, charge-icon geometry
 * and charge-icon visibility are exposed as properties whose setters go through SetValue.
 */
using OEMDriver.Controller;
using BelteTor;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolLibrary;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// PageDeviceInfoDisconnect.xaml 的交互逻辑
    /// </summary>
    public partial class PageDeviceInfoDisconnect : PageDeviceInfo
    {
        /// <summary>
        /// Backing fields for the four properties below: level 0, green colour, hidden charge icon.
        /// </summary>
        private int _batteryLevel = 0;
        private string _batteryColor = "#00C000";
        /// <summary>
        /// Path geometry markup (move and line commands closed by z) used as the default for
        /// ChargeImageData.
        /// </summary>
        private string _chargeImageData = "M6,0 L0,9 L3,9 L2,16 L8,7 L5,7 z";
        private Visibility _showCharge = Visibility.Hidden;

        public PageDeviceInfoDisconnect(MainWindow win, DeviceBase device)
        {
            // InitializeComponent must run first, because InitPage uses the named text blocks that
            // it creates.
            InitializeComponent();
            InitPage(win, device);

            // Loaded can fire each time the page is shown in a frame, so the status texts are
            // reapplied on every display.
            this.Loaded += new RoutedEventHandler(PageDeviceInfoJm_Loaded);
            this.Unloaded += new RoutedEventHandler(PageDeviceInfoJm_Unloaded);
        }
        
        public int BatteryLevel
        {
            get
            {
                return _batteryLevel;
            }
            set
            {
                SetValue<int>(ref _batteryLevel, value, true);
            }
        }

        public string BatteryColor
        {
            get
            {
                return _batteryColor;
            }
            set
            {
                SetValue<string>(ref _batteryColor, value, true);
            }
        }

        public string ChargeImageData
        {
            get
            {
                return _chargeImageData;
            }
            set
            {
                SetValue<string>(ref _chargeImageData, value, true);
            }
        }

        public Visibility ShowCharge
        {
            get
            {
                return _showCharge;
            }
            set
            {
                SetValue<Visibility>(ref _showCharge, value, true);
            }
        }

        private void PageDeviceInfoJm_Loaded(object sender, RoutedEventArgs e)
        {
            ShowConnectionState();
        }

        private void PageDeviceInfoJm_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #region 交互页面配置
        private void InitPage(MainWindow win, DeviceBase device)
        {
            _mainWnd = win;
            _device = device;

            // SetResourceReference keeps a live link to the resource, so a theme change recolours
            // the text without code here.
            tbConnectStatus.SetResourceReference(TextBlock.ForegroundProperty, "Theme.Color.FontColor");
            tbOffline.SetResourceReference(TextBlock.ForegroundProperty, "Theme.Color.FontColor");
        }
        /// <summary>
        /// Called by the hosting page when device data changes; it swaps the stored device and
        /// reapplies the status texts.
        /// </summary>
        public override void RefreshDeviceInfo(DeviceBase device)
        {
            _device = device;
            ShowConnectionState();
        }
        public void ShowConnectionState()//显示连接状态
        {
            // With a null device the text blocks keep whatever text they already had.
            if (_device != null)
            {
                // Dynamic resource keys, so switching the language resources updates these texts
                // in place.
                tbConnectStatus.SetResourceReference(TextBlock.TextProperty, "LangKey.ConnectionWireless");
                tbOffline.SetResourceReference(TextBlock.TextProperty, "LangKey.Offline");
            }
        }
        #endregion
    }
}
