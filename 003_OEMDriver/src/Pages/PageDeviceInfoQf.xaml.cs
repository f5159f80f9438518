/*
 * Shows a device's connection mode and battery state on an info page. The constructor stores the
 * window and device and ties controls to theme and language resources. On load, the page pushes
 * the device's stored battery reading through BatteryCallback, picks the connection text and icon,
 * then subscribes to Global.BatteryCallback; it unsubscribes on unload. BatteryCallback and
 * SetBatteryInfo both turn a status and level into the BatteryLevel, BatteryColor, ChargeImageData
 * and ShowCharge properties. Both ignore readings for any device other than the one held in
 * _device, which RefreshDeviceInfo can replace.
 */
using System.Windows;
using System.Windows.Controls;
using BelteTor;

namespace OEMDriver.Pages
{
    /// <summary>
    /// PageDeviceInfoQf.xaml 的交互逻辑
    /// </summary>
    public partial class PageDeviceInfoQf : PageDeviceInfo
    {
        public PageDeviceInfoQf( MainWindow win, DeviceBase device )
        {
            InitializeComponent();

            // InitPage has to run after InitializeComponent, because it touches the named controls
            // that InitializeComponent creates.
            InitPage( win, device );
            
            // The subscription to Global.BatteryCallback is made in Loaded and undone in Unloaded,
            // so the static event holds no handler for this page while the page is not shown.
            Loaded += PageDeviceInfo_Loaded;
            Unloaded += PageDeviceInfo_Unloaded;
        }

        /// <summary>
        /// These battery properties are the state behind the battery label, whose DataContext
        /// InitPage sets to this page; each setter goes through SetValue.
        /// </summary>
        private int _batteryLevel;
        public int BatteryLevel
        {
            get => _batteryLevel;
            set => SetValue( ref _batteryLevel, value );
        }

        private string _batteryColor = "#00C000";
        public string BatteryColor
        {
            get => _batteryColor;
            set => SetValue( ref _batteryColor, value );
        }

        /// <summary>
        /// Starts as the same geometry string that BatteryCallback applies for status 1.
        /// </summary>
        private string _chargeImageData = "M6,0 L0,9 L3,9 L2,16 L8,7 L5,7 z";
        public string ChargeImageData
        {
            get => _chargeImageData;
            set => SetValue( ref _chargeImageData, value );
        }

        /// <summary>
        /// Starts hidden, and only statuses 1 and 2 in the battery methods make it visible.
        /// </summary>
        private Visibility _showCharge = Visibility.Hidden;
        public Visibility ShowCharge
        {
            get => _showCharge;
            set => SetValue( ref _showCharge, value );
        }

        private void PageDeviceInfo_Loaded( object sender, RoutedEventArgs e )
        {
            // Seeds the display with the reading already stored on the device, so a value shows
            // before any event arrives; a device that does not implement IBattery gets no initial
            // reading.
            if ( _device is IBattery ibat )
            {
                 this.BatteryCallback(
                    _device, 
                    ibat.BatteryStatus, 
                    ibat.BatteryLevel 
                );
            }

            ShowConnectionState();
            Global.BatteryCallback += BatteryCallback;
        }

        private void PageDeviceInfo_Unloaded( object sender, RoutedEventArgs e )
        {
            Global.BatteryCallback -= BatteryCallback;
        }

        private void InitPage( MainWindow win, DeviceBase device )
        {
            _mainWnd = win;
            _device = device;

            // The profile combo box binds to the device itself, while the battery label binds to
            // this page's own properties.
            cmbbProfile.DataContext = _device;

            lbBattery.DataContext = this;
            // SetResourceReference links these properties to dynamic resources, so replacing
            // "Theme.Color.FontColor" or "LangKey.Profile" in the resources updates the controls
            // without any code here.
            lbBattery.SetResourceReference( Label.ForegroundProperty, "Theme.Color.FontColor" );
            tbProductMode.SetResourceReference( TextBlock.ForegroundProperty, "Theme.Color.FontColor" );
            tbProfile.SetResourceReference( TextBlock.ForegroundProperty, "Theme.Color.FontColor" );

            cmbbProfile.SetResourceReference( ComboBox.ForegroundProperty, "Theme.Color.FontColor" );
            cmbbProfile.SetResourceReference( ComboBox.BackgroundProperty, "Theme.Color.ThirdBackground" );

            tbProfile.SetResourceReference( TextBlock.TextProperty, "LangKey.Profile" );
        }

        public override void RefreshDeviceInfo( DeviceBase device )
        {
            // Swaps the shown device and redraws the connection state; the battery values stay as
            // they were until the next callback for the new device.
            _device = device;
            ShowConnectionState();
        }

        public void ShowConnectionState()
        {
            // A null device leaves every control unchanged.
            if ( _device != null )
            {
                // Branch order matters: a battery device is checked for wireless first, then
                // Bluetooth, and otherwise shows as wired. A device without a battery always shows
                // as wired, whatever IsWirelessDevice or IsBtDevice say.
                if ( _device.HasBattery )
                {
                    if ( _device.IsWirelessDevice )
                    {
                        // The NearLink case sets only the text and leaves imgConnect on whatever
                        // source it already had.
                        if ( _device is INearLink )
                        {
                            tbProductMode.SetResourceReference( TextBlock.TextProperty, "LangKey.ConnectionNearLink" );
                        }
                        else
                        {
                            tbProductMode.SetResourceReference( TextBlock.TextProperty, "LangKey.ConnectionWireless" );

                            imgConnect.SetResourceReference( Image.SourceProperty, "Theme.Connection.Wireless" );
                        }
                    }
                    else if ( _device.IsBtDevice )
                    {
                        tbProductMode.SetResourceReference( TextBlock.TextProperty, "LangKey.ConnectionBluetooth" );
                        
                        imgConnect.SetResourceReference( Image.SourceProperty, "Theme.Connection.Bluetooth" );
                    }
                    else
                    {
                        tbProductMode.SetResourceReference( TextBlock.TextProperty, "LangKey.ConnectionWired" );
                        
                        imgConnect.SetResourceReference( Image.SourceProperty, "Theme.Connection.Wired" );
                    }

                    // The label's Width is changed together with its Visibility because Hidden
                    // alone keeps the label's layout space; a width of 0 makes it take none.
                    lbBattery.Visibility = Visibility.Visible;
                    lbBattery.Width = 40;
                }
                else
                {
                    tbProductMode.SetResourceReference( TextBlock.TextProperty, "LangKey.ConnectionWired" );
                    
                    imgConnect.SetResourceReference( Image.SourceProperty, "Theme.Connection.Wired" );

                    lbBattery.Visibility = Visibility.Hidden;
                    lbBattery.Width = 0;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the device is the one this page shows. Colour is worked out from
        /// that device.
        /// </summary>
        private void BatteryCallback( DeviceBase device, byte status, byte level )
        {
            if ( device != _device )
            {
                return;
            }

            // level is a byte, so BatteryLevel takes 0 to 255 exactly as received, with no
            // clamping.
            BatteryLevel = level;
            if ( device is IBattery b )
            {
                ShowCharge = Visibility.Hidden;
                // Above LowLevel and above 80 gives #00C000, above LowLevel up to 80 gives
                // #0000FF, and at or below LowLevel gives #FF0000. For example, with LowLevel 20,
                // a level of 81 gives #00C000, 80 gives #0000FF and 20 gives #FF0000.
                if ( level > b.LowLevel )
                {
                    if ( level > 80 )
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

            // Status 0 hides the charge mark. Statuses 1 and 2 each pick a geometry, show it and
            // override the level colour with #00C000. Any other status keeps the colour set above
            // and, for a device that is not IBattery, leaves ShowCharge unchanged.
            switch ( status )
            {
                case 0:
                    ShowCharge = Visibility.Hidden;
                    return;

                case 1:
                    ChargeImageData = "M6,0 L0,9 L3,9 L2,16 L8,7 L5,7 z";
                    ShowCharge = Visibility.Visible;
                    BatteryColor = "#00C000";
                    return;

                case 2:
                    ChargeImageData = "M8,0 L1,7 L4,7 L0,11 L3,11 L0,16 L7,9 L4,9 L8,5 L5,5z";
                    ShowCharge = Visibility.Visible;
                    BatteryColor = "#00C000";
                    return;
            }
        }

        /// <summary>
        /// Public counterpart of BatteryCallback with the same device check and colour thresholds.
        /// Here statuses 1 and 2 set the geometry and visibility but keep the level-based colour,
        /// and ShowCharge is reset only by status 0.
        /// </summary>
        public void SetBatteryInfo( DeviceBase device, byte status, byte level )
        {
            if ( device == _device )
            {
                BatteryLevel = level;
                if ( device is IBattery b )
                {
                    if ( level > b.LowLevel )
                    {
                        if ( level > 80 )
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

                switch ( status )
                {
                    case 0:
                        ShowCharge = Visibility.Hidden;
                        return;

                    case 1:
                        ChargeImageData = "M20,0 L7,15 L15,19 L7,30 L23,17 L15,12 z";
                        ShowCharge = Visibility.Visible;
                        return;
                    
                    case 2:
                        ChargeImageData = "M8,0 L1,7 L4,7 L0,11 L3,11 L0,16 L7,9 L4,9 L8,5 L5,5z";
                        ShowCharge = Visibility.Visible;
                        return;
                }
            }
        }
    }
}
