/*
 * Builds the Energy tab pages for three device layouts and declares an abstract base for Function
 * tab pages. Each Energy page constructor loads its XAML, then stores the main window and device,
 * fills its frames based on what the device supports, and attaches Loaded and Unloaded handlers. A
 * device implementing IBattery gets battery frames. A device reporting IsSupportDpiLed gets a DPI
 * LED frame; otherwise that frame is hidden and the battery frame is widened over its columns.
 * PageEnergyJmV2 shows no battery manager frame and also stretches the battery frame across rows.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace OEMDriver.Pages
{
    /// <summary>
    ///     PageEnergyQf
    /// </summary>
    public partial class PageEnergyQf
    {
        #region Field

        #endregion

        #region Property

        /// <summary>
        /// All three Energy pages report the same PageIndex.Energy value.
        /// </summary>
        public override PageIndex PageId => PageIndex.Energy;

        #endregion

        #region private
        public PageEnergyQf( MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            // InitializeComponent must run before InitPage, because InitPage uses the named frames
            // that the XAML creates; in the other order those fields would still be null.
            InitializeComponent();
            InitPage(mainWindow,device);
            Loaded += PageAdvanceJm_Loaded;
            Unloaded += PageAdvanceJm_Unloaded;
        }
        #endregion

        /// <summary>
        /// The as-cast gives null if _mainWnd holds something other than a MainWindow, and the
        /// property is meaningful only after InitPage has set _mainWnd.
        /// </summary>
        private MainWindow _mainWindow => _mainWnd as MainWindow;

        #region Advance Events

        private void PageAdvanceJm_Loaded( object sender, System.Windows.RoutedEventArgs e )
        {

        }

        private void PageAdvanceJm_Unloaded( object sender, System.Windows.RoutedEventArgs e )
        {
        }

        private void InitPage(MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            _mainWnd = mainWindow;
            _device = device;
            // The battery frames are created only when the device implements IBattery; otherwise
            // frameBattery and frameBatteryManager are left without content.
            if (_device is BelteTor.IBattery)
            {
                // The _device and _mainWindow fields must be set above first, since each frame takes
                // them at construction.
                frameBattery.Navigate(new BatteryFrame(_mainWindow, _device, true));
                frameBatteryManager.Navigate(new BatteryManageFrame(_mainWindow, _device, true));
            }

            // With DPI LED support, the DPI LED frame is shown and the battery frame keeps its
            // XAML span.
            if (_device.IsSupportDpiLed)
            {
                ParamFrame frame = new DpiLedFrame(_mainWindow, _device,false);
                frameDpiLed.Navigate(frame);
            }
            else
            {
                // Hidden still reserves the frame's layout space, unlike Collapsed, so the battery
                // frame's column span is widened to cover that area.
                frameDpiLed.Visibility = System.Windows.Visibility.Hidden;
                // This widening happens whether or not the device is an IBattery, so an empty
                // battery frame can also be stretched.
                Grid.SetColumnSpan(frameBattery, 5);
            }
        }
        #endregion
    }

    /// <summary>
    ///     PageEnergyJm
    /// </summary>
    public partial class PageEnergyJm
    {
        #region Field

        #endregion

        #region Property

        public override PageIndex PageId => PageIndex.Energy;

        #endregion

        #region private
        public PageEnergyJm( MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            InitializeComponent();
            InitPage(mainWindow,device);
            Loaded += PageAdvanceJm_Loaded;
            Unloaded += PageAdvanceJm_Unloaded;
        }
        #endregion

        private MainWindow _mainWindow => _mainWnd as MainWindow;

        #region Advance Events

        private void PageAdvanceJm_Loaded( object sender, System.Windows.RoutedEventArgs e )
        {

        }

        private void PageAdvanceJm_Unloaded( object sender, System.Windows.RoutedEventArgs e )
        {
        }

        /// <summary>
        /// The logic is the same as PageEnergyQf.InitPage, and the frame names must exist in this
        /// page's XAML.
        /// </summary>
        private void InitPage(MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            _mainWnd = mainWindow;
            _device = device;
            if (_device is BelteTor.IBattery)
            {
                frameBattery.Navigate(new BatteryFrame(_mainWindow, _device, true));
                frameBatteryManager.Navigate(new BatteryManageFrame(_mainWindow, _device, true));
            }

            if (_device.IsSupportDpiLed)
            {
                ParamFrame frame = new DpiLedFrame(_mainWindow, _device,false);
                frameDpiLed.Navigate(frame);
            }
            else
            {
                frameDpiLed.Visibility = System.Windows.Visibility.Hidden;
                Grid.SetColumnSpan(frameBattery, 5);
            }
        }
        #endregion
    }

    /// <summary>
    ///     PageEnergyJmV2
    /// </summary>
    public partial class PageEnergyJmV2
    {
        #region Field

        #endregion

        #region Property

        public override PageIndex PageId => PageIndex.Energy;

        #endregion

        #region private
        public PageEnergyJmV2( MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            InitializeComponent();
            InitPage(mainWindow,device);
            Loaded += PageAdvanceJm_Loaded;
            Unloaded += PageAdvanceJm_Unloaded;
        }
        #endregion

        private MainWindow _mainWindow => _mainWnd as MainWindow;

        #region Advance Events

        private void PageAdvanceJm_Loaded( object sender, System.Windows.RoutedEventArgs e )
        {

        }

        private void PageAdvanceJm_Unloaded( object sender, System.Windows.RoutedEventArgs e )
        {
        }

        private void InitPage(MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            _mainWnd = mainWindow;
            _device = device;
            // Only the battery status frame is added here; this layout has no battery manager
            // frame.
            if (_device is BelteTor.IBattery)
            {
                frameBattery.Navigate(new BatteryFrame(_mainWindow, _device, true));
            }

            if (_device.IsSupportDpiLed)
            {
                ParamFrame frame = new DpiLedFrame(_mainWindow, _device,false);
                frameDpiLed.Navigate(frame);
            }
            else
            {
                frameDpiLed.Visibility = System.Windows.Visibility.Hidden;
                Grid.SetColumnSpan(frameBattery, 5);
                // Unlike the other two pages, this one also sets a row span of 7, so the battery
                // frame grows downward as well as sideways when the DPI LED frame is hidden.
                Grid.SetRowSpan(frameBattery, 7);
            }
        }
        #endregion
    }

    /// <summary>
    ///     PageFunction
    /// </summary>
    public abstract class PageFunction : NavigationPage
    {
        #region Field

        #endregion

        #region Property

        /// <summary>
        /// タブインデックス
        /// </summary>
        public override PageIndex PageId => PageIndex.Function;


        #endregion

        #region public

        #endregion

        #region private

        #endregion

        /// <summary>
        /// Every concrete Function page must implement both hooks. LanguageChanged is public so
        /// outside code can call it, and ThemeChanged is protected.
        /// </summary>
        public abstract void LanguageChanged();
        protected abstract void ThemeChanged();
    }
}
