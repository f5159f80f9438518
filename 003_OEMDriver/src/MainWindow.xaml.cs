/*
 * Runs the main window of a device configuration app: it shows a splash while it detects devices,
 * then builds a left strip of navigation buttons and, for each active device, a list of sub-pages
 * indexed by PageIndex that navigation reads from. A window message hook receives USB arrival and
 * removal broadcasts, HID raw-input reports and a device-switch message. It matches each report to
 * a device by path and hands it to a handler that updates the device's profile state (profile, LED
 * effect, brightness, wireless link, Win lock, DPI stage) and raises static events so open pages
 * can refresh. Battery polling runs through a shared BackgroundWorker whose callback fades a
 * warning in or out. Register needs the window handle from SourceInitialized, and CreateSubPage
 * must fill a device's page list before any page of that device is shown.
 */
using BelteTor;
using LangLibrary;
using OEMDriver.Pages;
using OEMDriver.Pages.PageModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using ToolLibrary;
using UiLibrary;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace OEMDriver
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region event define
        /// <summary>
        /// Signature for listeners told of a new DPI stage; the DPI handlers below pass the X and Y
        /// values read from that stage's pair in DpiValueList.
        /// </summary>
        public delegate void DeviceDpiChangedEvent(int dpi, int dpiY);
        /// <summary>
        /// Static so pages can subscribe without a reference to the window; it is raised only when
        /// the reporting device is Global.CurrDevice.
        /// </summary>
        public static DeviceDpiChangedEvent DpiChangedNotification;
        #endregion

        #region private field
        /// <summary>
        /// Captured in Register and reused by UnRegister to drop the USB notification registration,
        /// so Register must have run before closing.
        /// </summary>
        private IntPtr _hWnd;

        /// <summary>
        /// Created by the first InitialTray call and reused by every later one; it stays null until
        /// the window first goes to the tray.
        /// </summary>
        private Forms.NotifyIcon _notifyIcon;

        /// <summary>
        /// Replaced by a new PageHome when UpdateDeviceStatus finds the device list changed;
        /// LoadCurrentPage navigates to whichever instance is current at that moment.
        /// </summary>
        public PageHome HomePage;

        /// <summary>
        /// Recomputed from the device count that Global's arrival, removal, switch and selection
        /// calls return, and by LoadCurrentPage from whether a device was passed; GotoFunctionPage,
        /// SetCurrentDevice and UpdateDeviceStatus branch on it.
        /// </summary>
        public bool IsDeviceReady = false;

        /// <summary>
        /// Counts consecutive low battery reports; BatteryCallback shows the warning only once this
        /// passes 3, and any other report resets it to 0.
        /// </summary>
        private int _IgnoreTime;
        
        /// <summary>
        /// Set by ShowBatteryWarning and polled by the timer thread in ShowBatteryWarning_Completed
        /// to decide whether the warning should still fade out.
        /// </summary>
        private bool s_showBatteryWarning = false;
        #endregion

        #region public field

        /// <summary>
        /// Raised with the region ID and effect after an effect change reported by the device has
        /// been written back, and only when that device is the current one.
        /// </summary>
        public static PageLedRegion.LedParamChangedEvent LedEffectNotification;
        /// <summary>
        /// Raised by BacklitNotificationProc with the region ID and new brightness when the current
        /// device reports a brightness change.
        /// </summary>
        public static PageLedRegion.LedParamChangedEvent LedBrightnessChanged;
        public static PageLedRegion.LedParamChangedEvent LedSpeedChanged;

        /// <summary>
        /// Polled by the background loop in ShowNotification_Completed; a ShowNotification(show:
        /// true) call during its wait keeps the banner from fading out.
        /// </summary>
        private bool s_showNotification = false;
        #endregion

        #region constructor
        /// <summary>
        /// Wires lifetime, navigation and drag events, then calls ShowSplash, which blocks in a
        /// modal splash until initialization finishes; so by the time the constructor returns the
        /// window has been initialized and shown.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // SourceInitialized is the first point at which the window has a native handle, which
            // Register needs for device notifications and the message hook.
            SourceInitialized += MainWindow_SourceInitialized;
            Loaded += MainWindow_Loaded;
            Unloaded += MainWindow_Unloaded;

            // Lets FrameMain_Navigating veto journal navigation on the main frame.
            frameMain.Navigating += FrameMain_Navigating;

            // A left-button press on either area starts a window drag through
            // WindowDragArea_MouseDown.
            gdSystemBtnArea.MouseLeftButtonDown += WindowDragArea_MouseDown;
            gdBannerArea.MouseLeftButtonDown += WindowDragArea_MouseDown;

            //init UI
            ShowSplash();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // When the command line contains "-min", the window goes to the tray right after
            // loading instead of staying on screen.
            if (Global.CmdLine.Contains("-min"))
                InitialTray();

            Title = string.Format("{0}", "OEM Driver");
        }

        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The hook and render settings below act on the native window source behind this WPF
            // window.
            var source = PresentationSource.FromVisual(this) as HwndSource;
            // Switches composition for this window to software rendering only.
            source.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            // Registration needs the window handle, which exists from this event on.
            Register();
            Activate();

            // Plays the opening scale animation; when it ends, NormalSize_Completed fixes the size
            // at 1200×800 and centers the window.
            AnimationEffect.ScaleEasingAnimationShow(this, 0.500, 0.500, 0.0, 1.0, 5, new TimeSpan(0, 0, 0, 0, 250), NormalSize_Completed);
        }

        #endregion

        #region event methods

        /// <summary>
        /// Only new navigations, the ones this class starts with Navigate, go through; back,
        /// forward and refresh from the frame journal are cancelled so pages change only through
        /// the code here.
        /// </summary>
        private void FrameMain_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode != NavigationMode.New)
                e.Cancel = true;
        }
        #endregion

        #region Close device notification
        /// <summary>
        /// Removes the USB notification and raw-input registrations made by Register when the
        /// window closes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            UnRegister();
        }
        #endregion
        #region Device Notification Methods

        /// <summary>
        /// Subscribes the window handle to USB device-interface arrival and removal broadcasts and
        /// to raw input for the listed collections, then installs WndProc as a hook so those
        /// messages reach this class.
        /// </summary>
        private void Register()
        {
            var wnd = new WindowInteropHelper(this);
            _hWnd = wnd.Handle;

            HidControl.UsbControl.RegisterDevNotification(_hWnd, HidControl.UsbControl.GUID_DEVINTERFACE_USB_DEVICE);
            // Only reports from the collections registered here reach WndProc as WM_INPUT
            // messages.
            RawInput.Register(_hWnd, new uint[] {
                0x00020001,
                0x00060001,
                0x0002FF02,
                0x0001FF00,
            }); 

            // The hook is added to the source found from the same handle, so WndProc sees every
            // message sent to this window.
            HwndSource source = HwndSource.FromHwnd(_hWnd);
            source.AddHook(new HwndSourceHook(WndProc));

        }

        /// <summary>
        /// Reverses Register using the handle saved there.
        /// </summary>
        private void UnRegister()
        {
            HidControl.UsbControl.UnregisterDevNotification(_hWnd);
            RawInput.Unregister(new int[] { 0x00020001,
                0x00060001,
                0x0002FF02 });
        }

        #endregion
        #region Window ScaleAincetion
        /// <summary>
        /// Fixes the window at 1200×800 and uses equal margins to center it in the work area; for a
        /// 1920×1040 work area the margins are (1920−1200)/2 = 360 left and right and (1040−800)/2
        /// = 120 top and bottom.
        /// </summary>
        private void NormalSize_Completed(object sender, EventArgs e)
        {
            Width = 1200;
            Height = 800;
            var area = SystemParameters.WorkArea;
            Margin = new Thickness((area.Width - 1200) / 2, (area.Height - 800) / 2, (area.Width - 1200) / 2, (area.Height - 800) / 2);

        }

        /// <summary>
        /// DragMove needs the left button to be down, which holds because this handler is wired
        /// only to MouseLeftButtonDown.
        /// </summary>
        private void WindowDragArea_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Lays gridMaskDisable over the window; Hidden rather than Collapsed keeps its layout
        /// space when it is not shown.
        /// </summary>
        public void ShowUiMask(bool show)
        {
            gridMaskDisable.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Puts gdMainFrame above its siblings with z-index 1, or back at 0.
        /// </summary>
        public void SetMainFrameTop(bool top)
        {
            Panel.SetZIndex(gdMainFrame, top ? 1 : 0);
        }
        #endregion
        #region dialog call methods

        /// <summary>
        /// Hides the window, shows a modal splash and lets a worker thread drive initialization on
        /// the UI dispatcher; battery polling and device monitoring start only after the splash has
        /// closed.
        /// </summary>
        private void ShowSplash()
        {
            Hide();

            // The splash is built before the worker starts so the worker's lambda can reach it.
            DlgSplash splash = new DlgSplash(1000);
            // Each Dispatcher.Invoke blocks the worker until the UI work is done, so the order is
            // always initialize, close the splash, then show. The UI thread is inside
            // splash.ShowDialog's modal loop, which keeps running dispatcher work, so these calls
            // run while the splash is up.
            Thread th = new Thread((ThreadStart)(() =>
            {
                Dispatcher.Invoke((Action)(() => InitDialog()));

                // Closing goes through the splash's own Dispatcher; once the splash window closes,
                // the ShowDialog call below returns.
                splash.Dispatcher.Invoke(() => { splash.CloseWindow(); });

                Dispatcher.Invoke((Action)(() =>
                {
                    Show();
                    Activate();
                }));
            }));
            // A background thread does not keep the process alive if the app exits before it
            // finishes.
            th.IsBackground = true;
            th.SetApartmentState(ApartmentState.STA);
            th.Start();

            // Blocks the constructor here until the splash is closed by the worker.
            splash.ShowDialog();

            // Started only after InitDialog has set Global.BatteryCallback and Global.CurrDevice,
            // which the polling relies on.
            SetGetBatteryThread(true);

            Global.StartMonitorDevice();
        }

        /// <summary>
        /// Registers this window and its battery callback with Global, styles the title buttons,
        /// detects devices, builds the home page, navigation buttons and device pages, and finally
        /// shows Home; ShowSplash runs it on the UI thread.
        /// </summary>
        public void InitDialog()
        {
            //init components 
            Global.MainWnd = this;
            // Has to be set before SetGetBatteryThread starts polling, or battery results would
            // have no receiver.
            Global.BatteryCallback = BatteryCallback;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // The settings button binds to Global.updateInfo, the same object the Versions
            // navigation button binds to.
            btnSetting.DataContext = Global.updateInfo;
            // Resource references stay linked to their keys, so replacing the theme dictionary
            // recolors the buttons without rebuilding them.
            btnSetting.SetResourceReference(OneImageButtonEx.HoverColorProperty, "Theme.Color.SecondBackground");
            btnSetting.SetResourceReference(ImageButtonBase.TipBackColorProperty, "Theme.Color.ThirdBackground");
            btnSetting.SetResourceReference(ForegroundProperty, "Theme.Color.Foreground");
            // The tip refers to the language resource key for Settings rather than a fixed string,
            // so it follows the loaded language.
            btnSetting.SetResourceReference(ImageButtonBase.TipStringProperty, LangLibrary.Language.GetKeyString(LangKey.Settings));

            btnMin.SetResourceReference(OneImageButtonEx.HoverColorProperty, "Theme.Color.SecondBackground");
            btnMin.SetResourceReference(ImageButtonBase.TipBackColorProperty, "Theme.Color.ThirdBackground");
            btnMin.SetResourceReference(ForegroundProperty, "Theme.Color.Foreground");
            btnMin.SetResourceReference(ImageButtonBase.TipStringProperty, LangLibrary.Language.GetKeyString(LangKey.Minimize));

            btnMax.SetResourceReference(OneImageButtonEx.HoverColorProperty, "Theme.Color.SecondBackground");
            btnMax.SetResourceReference(ImageButtonBase.TipBackColorProperty, "Theme.Color.ThirdBackground");
            btnMax.SetResourceReference(ForegroundProperty, "Theme.Color.Foreground");
            btnMax.SetResourceReference(ImageButtonBase.TipStringProperty, LangLibrary.Language.GetKeyString(LangKey.Maximize));

            btnClose.SetResourceReference(OneImageButtonEx.HoverColorProperty, "Theme.Color.SecondBackground");
            btnClose.SetResourceReference(ImageButtonBase.TipBackColorProperty, "Theme.Color.ThirdBackground");
            btnClose.SetResourceReference(ForegroundProperty, "Theme.Color.Foreground");
            btnClose.SetResourceReference(ImageButtonBase.TipStringProperty, LangLibrary.Language.GetKeyString(LangKey.Close));

            // CheckDevice returns how many devices were found; any count above zero marks the
            // window ready.
            var cnt = Global.CheckDevice();
            IsDeviceReady = (cnt > 0);

            // HomePage has to exist before SetCurrentPage(Home) below navigates to it.
            HomePage = new PageHome(this, IsDeviceReady);

            // Buttons are built before SetCurrentPage so SetNavigateButtonStatus has children to
            // check and hide.
            CreateNavigateButton();

            // Device pages are built only when Global has a current device; with none,
            // SetCurrentPage receives null and only the Home and Versions buttons stay visible.
            if( Global.CurrDevice != null)
                CreateSubPage(); //init page

            // Home is the first page shown, whether or not a device is present.
            SetCurrentPage(PageIndex.Home, Global.CurrDevice);

        }
        /// <summary>
        /// Minimizes the window to the system tray; a left click on the tray icon restores it.
        /// </summary>
        private void InitialTray()
        {
            // If any tray setup step throws, such as loading the icon file, the icon is hidden,
            // the window closes and the exception is thrown on to the caller.
            try
            {
                // Shrinks the window; MinimizedTrayScaleAnimation_Completed collapses it once the
                // animation ends.
                AnimationEffect.ScaleEasingAnimationShow(this, 1, 1, 1, 0, 5, new TimeSpan(0, 0, 0, 0, 250), MinimizedTrayScaleAnimation_Completed);

                if (_notifyIcon == null)
                {
                    _notifyIcon = new Forms.NotifyIcon();

                    _notifyIcon.BalloonTipText = LangLibrary.Language.GetText(LangKey.RunningMinTray);
                    _notifyIcon.Text = string.Format("{0} {1}", "OEM", LangLibrary.Language.GetText(LangKey.DriverTitle));

                    // The tray icon is loaded from appico.ico in Global.AppDirectory.
                    _notifyIcon.Icon = new Icon(string.Format(@"{0}\appico.ico", Global.AppDirectory));
                    // Only the first call creates the icon and adds this handler, so repeated
                    // trips to the tray do not stack click handlers.
                    _notifyIcon.MouseClick += NotifyIcon_MouseClick;
                }

                // Made visible each time the window goes to the tray; a left click on it restores
                // the window and hides the icon again.
                _notifyIcon.Visible = true;

                // The balloon appears only on the first run: the flag is cleared in memory and
                // FirstRun is written as "0" in the System section of Global.Ini so later runs
                // skip it.
                if (Global.IsFirstRun)
                {
                    _notifyIcon.ShowBalloonTip(3000);
                    Global.IsFirstRun = false;
                    Global.Ini.SetValue("System", "FirstRun", "0");
                }
            }
            catch (Exception e)
            {
                _notifyIcon.Visible = false;
                Close();
                throw (e);
            }
        }

        /// <summary>
        /// A left click restores the window from the tray; a right click opens the NotifyIconMenu
        /// resource as a context menu. Other buttons do nothing.
        /// </summary>
        private void NotifyIcon_MouseClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                // The window has to be visible before the scale-up animation can be seen;
                // NomalTrayScaleAnimation_Completed then puts it back in the Normal state.
                Visibility = Visibility.Visible;

                AnimationEffect.ScaleEasingAnimationShow(this, 1, 1, 0, 1, 5, new TimeSpan(0, 0, 0, 0, 250), NomalTrayScaleAnimation_Completed);

                if (_notifyIcon != null)
                    _notifyIcon.Visible = false;
            }
            else if (e.Button == Forms.MouseButtons.Right)
            {
                // The Exit item's header is set from the current language each time the menu
                // opens, so it follows language changes made since the menu was first built.
                ContextMenu menu = (ContextMenu)FindResource("NotifyIconMenu");
                foreach (var item in menu.Items)
                {
                    if (item.GetType() == typeof(MenuItem) && ((MenuItem)item).Name == "MenuExit")
                        ((MenuItem)item).Header = LangLibrary.Language.GetText(LangKey.Exit);
                }
                // The application's main window is activated after the menu opens.
                menu.IsOpen = true;

                // 显示界面
                System.Windows.Application.Current.MainWindow.Activate();
            }
        }

        /// <summary>
        /// Covers the window with the mask while the modal settings dialog is open; the dialog
        /// receives this window and the current device, and the mask is removed when ShowDialog
        /// returns.
        /// </summary>
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            ShowUiMask(true);

            WndSettings dlgSettings = new WndSettings(this, Global.CurrDevice);
            dlgSettings.ShowDialog();

            ShowUiMask(false);
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            // Shrinks the window first; MinimizedScaleAnimation_Completed minimizes it once the
            // animation ends.
            AnimationEffect.ScaleEasingAnimationShow(this, 0, 1, 1, 0, 5, new TimeSpan(0, 0, 0, 0, 250), MinimizedScaleAnimation_Completed);
        }

        /// <summary>
        /// After minimizing, a zero-length animation resets the scale, so the window comes back at
        /// full size when restored from the taskbar.
        /// </summary>
        private void MinimizedScaleAnimation_Completed(object sender, EventArgs e)
        {
            WindowState = WindowState.Minimized;
            AnimationEffect.ScaleEasingAnimationShow(this, 0.500, 0.500, 0.0, 1.0, 5, new TimeSpan(0, 0, 0, 0, 0));
        }

        /// <summary>
        /// Collapses the window after the tray shrink, then resets its scale instantly while it is
        /// hidden.
        /// </summary>
        private void MinimizedTrayScaleAnimation_Completed(object sender, EventArgs e)
        {
            Visibility = Visibility.Collapsed;
            AnimationEffect.ScaleEasingAnimationShow(this, 0.500, 0.500, 0.0, 1.0, 5, new TimeSpan(0, 0, 0, 0, 0));
        }

        /// <summary>
        /// Ends the restore from the tray by returning to the Normal state after the scale-up
        /// animation.
        /// </summary>
        private void NomalTrayScaleAnimation_Completed(object sender, EventArgs e)
        {            
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Toggles between filling the work area and a centered 1200×800 window. Which way it goes
        /// depends on whether the current size equals the work area, not on WindowState.
        /// </summary>
        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            var area = SystemParameters.WorkArea;

            if (Width != area.Width || Height != area.Height)
            {
                // The window is collapsed while its position and size change and made visible
                // again afterwards.
                Visibility = Visibility.Collapsed;

                Left = 0.0;
                Top = 0.0;
                Width = area.Width;
                Height = area.Height;

                // Swaps the button image and tip resource keys so the button offers Restore while
                // the window fills the work area.
                btnMax.SetResourceReference(ImageButton.NormalImageProperty, "Theme.System.NormalSize");
                btnMax.SetResourceReference(ImageButtonBase.TipStringProperty, "LangKey.Restore");

                Visibility = Visibility.Visible;
            }
            else
            {
                // Centers the restored window; for a 1536×824 work area, Left = (1536−1200)/2 =
                // 168 and Top = (824−800)/2 = 12.
                Left = (area.Width - 1200) / 2;
                Top = (area.Height - 800) / 2;
                Width = 1200;
                Height = 800;

                btnMax.SetResourceReference(ImageButton.NormalImageProperty, "Theme.System.Maximized");
                btnMax.SetResourceReference(ImageButtonBase.TipStringProperty, "LangKey.Maximize");
            }
        }

        /// <summary>
        /// Global.exitMode decides what the close button does: in Exit mode, pending saves are
        /// waited for and the window closes after its shrink animation; in any other mode it goes
        /// to the tray.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Global.exitMode.Mode == ExitModeIndex.Exit)
            {
                Global.WaitForSave(this);
                AnimationEffect.ScaleEasingAnimationShow(this, 0.5, 0.5, 1, 0, 5, new TimeSpan(0, 0, 0, 0, 250), CloseWindowScaleAnimation_Completed);
            }
            else
            {
                InitialTray();
            }
        }

        /// <summary>
        /// Closes the window once the close animation has finished.
        /// </summary>
        private void CloseWindowScaleAnimation_Completed(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The tray icon is hidden before closing so it is removed together with the window.
        /// </summary>
        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            _notifyIcon.Visible = false;
            Close();
        }
        #endregion

        #region Navigation methods

        /// <summary>
        /// Builds one radio button for each PageIndex value below Max, with ID set to the index, so
        /// a button's ID is also its index into a device's ObscPages and into
        /// NavigationPage.PageStringKey. The strip is cleared first so a repeated call does not add
        /// duplicates.
        /// </summary>
        public void CreateNavigateButton()
        {
            spNavigate.Children.Clear();
            for (int index = 0; index < (int)PageIndex.Max; index++)
            {
                ImageRadioButton radio;
                // The Versions button is the tip variant, bound to Global.updateInfo.
                if (index == (int)PageIndex.Versions)
                {
                    radio = new ImageTipRadioButton();
                    radio.DataContext = Global.updateInfo;
                }
                else
                {
                    radio = new ImageRadioButton();
                }
                radio.ID = index;
                radio.Width = 56;
                radio.Height = 56;
                radio.SetResourceReference(BackgroundProperty, "Theme.Color.ThirdBackground");
                radio.SetResourceReference(ForegroundProperty, "Theme.Color.Foreground");
                // Versions shares its index with DPICalibration in PageStringKey; its tip is the
                // version text.
                radio.SetResourceReference(ImageRadioButtonBase.TipStringProperty, index == (int)PageIndex.Versions ? LangLibrary.Language.GetKeyString(LangKey.Version) : LangLibrary.Language.GetKeyString(NavigationPage.PageStringKey[index]));
                // Image keys come from the enum name; for the Home index they are
                // "Theme.Navigate.Home" normally and on hover, and "Theme.Navigate.Home.Pressed"
                // when checked.
                radio.SetResourceReference(ImageRadioButton.NormalImageProperty, string.Format("Theme.Navigate.{0}", (PageIndex)index));
                radio.SetResourceReference(ImageRadioButton.HoverImageProperty, string.Format("Theme.Navigate.{0}", (PageIndex)index));
                radio.SetResourceReference(ImageRadioButton.CheckedImageProperty, string.Format("Theme.Navigate.{0}.Pressed", (PageIndex)index));
                radio.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
                radio.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");

                radio.IsEnabled = true;
                radio.TipVerticalOffset = 16;
                radio.TipPlacement = System.Windows.Controls.Primitives.PlacementMode.Right;
                radio.Margin = new Thickness(0, 6, 0, 0);

                // Every button forwards its Checked event to NavigateRadioButton_Checked, which
                // reads the page from the button's ID.
                radio.Checked += delegate (object sender, RoutedEventArgs e)
                {
                    //navigate to where radio button checked
                    NavigateRadioButton_Checked(sender, e);
                };

                spNavigate.Children.Add(radio);
            }
        }

        /// <summary>
        /// Only a focused button navigates, so the IsChecked changes that SetNavigateButtonStatus
        /// makes on unfocused buttons do not trigger a second page load.
        /// </summary>
        private void NavigateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radio = sender as ImageRadioButton;

            if (radio != null && radio.IsFocused)
            {
                // The load is queued back onto the UI dispatcher from a new thread, so it cannot
                // run until the UI thread has finished the current Checked handler.
                var th = new Thread(() => this.Dispatcher.Invoke((Action)(() => LoadCurrentPage((PageIndex)radio.ID, Global.CurrDevice))));

                th.Start();
            }
        }


        /// <summary>
        /// Checks only the button whose ID equals pageId. With no device, a device without
        /// driver-function support or an inactive one, only Home and Versions stay visible;
        /// otherwise a button also shows when the device has a non-null page in ObscPages at its
        /// ID. That second case indexes ObscPages by every button ID, so it needs the list that
        /// CreateSubPage builds.
        /// </summary>
        private void SetNavigateButtonStatus(PageIndex pageId, DeviceBase device)
        {
            if (device == null || device.IsSupportDriverFunc == false || device.IsActive == false)
            {
                foreach (ImageRadioButton child in spNavigate.Children)
                {
                    child.IsChecked = (child.ID == (int)pageId) ? true : false;
                    child.Visibility = (child.ID == (int)PageIndex.Home || child.ID == (int)PageIndex.Versions) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            else
            {
                foreach (ImageRadioButton child in spNavigate.Children)
                {
                    child.IsChecked = (child.ID == (int)pageId) ? true : false;
                    child.Visibility = (child.ID == (int)PageIndex.Home || child.ID == (int)PageIndex.Versions || device.ObscPages[child.ID] != null) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Builds pages for every device in Global.AllDevices; devices whose list is already filled
        /// are left as they are.
        /// </summary>
        public void CreateSubPage()
        {
            foreach (DeviceBase device in Global.AllDevices)
            {
                CreateSubPage(device);
            }
        }
        /// <summary>
        /// Fills a device's ObscPages only when the list is empty and the device is active, so an
        /// inactive device gets its pages on a later call once it is active, and repeat calls do
        /// nothing. Slot 0 stays null for Home, which uses the shared HomePage. Each family branch
        /// then adds exactly eleven entries in the same order; for example, slot 2 holds the
        /// function page and slot 8 the macro page in all three families.
        /// </summary>
        public void CreateSubPage(DeviceBase device)
        {
            if (device.ObscPages.Count == 0 && device.IsActive == true)
            {
                device.ObscPages.Add(null);
                // Each check in this branch adds exactly one entry, so later pages keep their slot
                // whichever way the check goes.
                if (device.FwType == FirmwareType.Togran)
                {
                    // A key travel page is created only for devices implementing ITravel;
                    // GotoFunctionPage sends those devices to the KeyTravel page.
                    if(device is ITravel)
                    {
                        device.ObscPages.Add(new PageKeyTravelTg(this, device));
                    }
                    else
                    {
                        device.ObscPages.Add(null);
                    }

                    device.ObscPages.Add(new PageFunctionTg(this, device));

                    if (device is ITgTravel || device is ITgTravelV2)
                    {
                        device.ObscPages.Add(null);
                    }
                    else
                    {
                        device.ObscPages.Add(null);
                    }

                    if (device.IsSupportDpi)
                    {
                        device.ObscPages.Add(null);
                    }
                    else
                    {
                        device.ObscPages.Add(null);
                    }

                    if (device.IsSupportLed)
                    {
                        device.ObscPages.Add(new PageLedTg(this, device));
                    }
                    else
                    {
                        device.ObscPages.Add(null);
                    }

                    if (device.HasLcd)
                        device.ObscPages.Add(null);
                    else
                        device.ObscPages.Add(null);

                    if (device is IBattery && ((TgDevice)device).ReportId == 10)
                    {
                        device.ObscPages.Add(null);
                    }
                    else
                        device.ObscPages.Add(null);

                    device.ObscPages.Add(new PageMacroTg(this, device));
                    device.ObscPages.Add(null);
                    device.ObscPages.Add(null);
                    if (device.IsSupportSensorCalibrate)
                    {
                        device.ObscPages.Add(null);
                    }
                    else
                    {
                        device.ObscPages.Add(null);
                    }
                }
                else if (device.FwType == FirmwareType.Jm)
                {
                    device.ObscPages.Add(null);
                    device.ObscPages.Add(new PageFunctionJm(this, device));
                    device.ObscPages.Add(null);
                    device.ObscPages.Add(new PageDpiJm(this, device));
                    if (device.IsSupportLed)
                    {
                        device.ObscPages.Add(new PageLedJm(this, device));
                    }
                    else
                    {
                        device.ObscPages.Add(null);
                    }
                    device.ObscPages.Add(null); //light
                    // Battery devices get an energy page: the JmV2 page when IsSupportSetSleep is
                    // false, and PageEnergyJm when it is true.
                    if (device is IBattery)
                    {
                        if ((device as JmDevice).IsSupportSetSleep == false)
                        {
                            device.ObscPages.Add(new PageEnergyJmV2(this, device));
                        }
                        else
                        {
                            device.ObscPages.Add(new PageEnergyJm(this, device));
                        }
                    }
                    else
                    {
                        device.ObscPages.Add(null);
                    }
                    device.ObscPages.Add(new PageMacroJm(this, device));
                    device.ObscPages.Add(null); //lcd
                    device.ObscPages.Add(null); //monitor
                    device.ObscPages.Add(null); //calibrate
                }
                else if (device.FwType == FirmwareType.Qf)
                {
                    device.ObscPages.Add(null);
                    device.ObscPages.Add(new PageFunctionQf(this, device));
                    device.ObscPages.Add(null);
                    device.ObscPages.Add(new PageDpiQf(this, device));
                    if (device.IsSupportLed)
                    {
                        device.ObscPages.Add(new PageLedQf(this, device));
                    }
                    else
                    {
                        device.ObscPages.Add(null);
                    }
                    device.ObscPages.Add(null);//light
                    if (device is IBattery)
                    {
                        device.ObscPages.Add(new PageEnergyQf(this, device));
                    }
                    else
                    {
                        device.ObscPages.Add(null);
                    }
                    device.ObscPages.Add(new PageMacroQf(this, device));
                    device.ObscPages.Add(null);//lcd
                    device.ObscPages.Add(null);//monitor
                    device.ObscPages.Add(null); //calibrate
                }
                // A family without a branch above (Ws) has no pages of its own; its slots stay
                // empty so that every button ID still has an entry.
                while (device.ObscPages.Count < (int)PageIndex.Advance)
                {
                    device.ObscPages.Add(null);
                }

                // Two entries are appended after the padding, so the list ends at
                // PageIndex.Advance + 2 entries, or longer if a branch went past Advance.
                device.ObscPages.Add(null); //version
                device.ObscPages.Add(null); //version
            }
        }

        /// <summary>
        /// Forwards device information to the home page once it exists.
        /// </summary>
        public void RefreshDeviceInfo(DeviceBase device)
        {
            if (HomePage != null)
            {
                HomePage.RefreshDeviceInfo(device);
            }
        }

        /// <summary>
        /// Updates which buttons are checked and visible first, then loads the page.
        /// </summary>
        public void SetCurrentPage(PageIndex pageId, DeviceBase device)
        {
            SetNavigateButtonStatus(pageId, device);
            LoadCurrentPage(pageId, device);
        }

        /// <summary>
        /// With a NavigationPage already showing, the current page is asked to unload and given
        /// NavigatePageFunc plus the target, so the switch happens through that callback; choosing
        /// Home while already on Home reloads it directly. With nothing shown yet, it navigates
        /// directly. A page other than Home needs a device whose ObscPages is filled.
        /// </summary>
        private void LoadCurrentPage(PageIndex pageId, DeviceBase device)
        {
            // Readiness follows whether a device was passed, so SetCurrentPage(Home, null) marks
            // the window not ready.
            IsDeviceReady = device != null;

            var currentPage = frameMain.Content as NavigationPage;

            if (currentPage != null)
            {
                if (pageId == PageIndex.Home)
                {
                    if (currentPage is PageHome)
                    {
                        // Navigating to the same HomePage again and calling LoadPage refreshes it
                        // in place.
                        frameMain.Navigate(HomePage);
                        HomePage.LoadPage();
                    }
                    else
                    {
                        currentPage.UnloadPage(NavigatePageFunc, HomePage);
                    }
                }
                else
                {
                    // The target slot can be null; NavigatePageFunc ignores null, and the frame
                    // then stays where it is.
                    currentPage.UnloadPage(NavigatePageFunc, device.ObscPages[(int)pageId]);
                }
            }
            else
            {
                if (pageId == PageIndex.Home)
                {
                    frameMain.Navigate(HomePage);
                    HomePage.LoadPage();
                }
                else
                {
                    frameMain.Navigate(device.ObscPages[(int)pageId]);
                    device.ObscPages[(int)pageId].LoadPage();
                }
            }
        }

        /// <summary>
        /// Callback handed to UnloadPage; a null page is ignored, otherwise the frame navigates to
        /// the page and loads it.
        /// </summary>
        public void NavigatePageFunc(UiLibrary.FrameSubPage page)
        {
            if (page != null)
            {
                frameMain.Navigate(page);
                page.LoadPage();
            }
        }

        /// <summary>
        /// Opens KeyTravel for ITravel devices and Function for the rest, but only when the window
        /// is ready and the current device is active.
        /// </summary>
        public void GotoFunctionPage()
        {
            if (IsDeviceReady && Global.CurrDevice.IsActive == true)
            {
                if (Global.CurrDevice is ITravel)
                {
                    SetCurrentPage(PageIndex.KeyTravel, Global.CurrDevice);
                }
                else
                {
                    SetCurrentPage(PageIndex.Function, Global.CurrDevice);
                }
            }
        }
        #endregion

        #region device method

        /// <summary>
        /// Receiver-type connections are ignored. changeType is compared with
        /// Global.DEVICE_CHANGED: on arrival the device count is refreshed and pages are built, on
        /// removal only the count is refreshed, and any other value does nothing.
        /// </summary>
        public void TogranDeviceChanged(int changeType, uint vid, uint pid, int devType)
        {
            if (devType == (int)ConnectParameter.ConnType.RECEIVER)
                return;

            if (changeType == (int)Global.DEVICE_CHANGED.ARRIVAL)
            {
                var cnt = Global.CheckDeviceArrival(vid, pid, devType);
                IsDeviceReady = cnt > 0;
                // The device that came (or came back active) gets its pages before a page of it
                // is shown.
                CreateSubPage();
            }
            else if (changeType == (int)Global.DEVICE_CHANGED.REMOVOAL)
            {
                var cnt = Global.CheckDeviceRemove(vid, pid, devType);
                IsDeviceReady = cnt > 0;
            }
        }

        /// <summary>
        /// Picks the current device again only when devices are ready; the count it returns updates
        /// readiness.
        /// </summary>
        public void SetCurrentDevice()
        {
            if (IsDeviceReady)
            {
                var cnt = Global.SetCurrentDevice();
                IsDeviceReady = cnt > 0;
            }
        }

        /// <summary>
        /// Treats the device list as unchanged only when PreviousDevices and AllDevices have the
        /// same count and the same serial number at every position. For example, [A, B] against [B,
        /// A] counts as changed because positions are compared. If unchanged, the visible page is
        /// refreshed in place; if changed, the home page and device pages are rebuilt and Home is
        /// shown.
        /// </summary>
        public void UpdateDeviceStatus()
        {
            bool isEqual = false;
            if (Global.PreviousDevices.Count == Global.AllDevices.Count)
            {
                isEqual = true;
                var pos = 0;
                foreach (var prev in Global.PreviousDevices)
                {
                    // A nonzero CompareTo means the serial numbers differ at this position, which
                    // ends the comparison.
                    if (prev.SerialNumber.CompareTo(Global.AllDevices[pos].SerialNumber) != 0)
                    {
                        isEqual = false;
                        break;
                    }
                    pos++;
                }
            }

            if (isEqual)
            {
                if (IsDeviceReady)
                {
                    var setPage = frameMain.Content as NavigationPage;
                    if (setPage != null)
                    {
                        // The page still belongs to the current device: if that device went
                        // inactive the window returns Home, otherwise the page reloads its
                        // parameters and the buttons are refreshed.
                        if (Global.CurrDevice == setPage.CurrentDevice)
                        {
                            if (Global.CurrDevice.IsActive == false)
                            {
                                SetCurrentPage(PageIndex.Home, Global.CurrDevice);
                            }
                            else
                            {
                                setPage.InitParam(this, Global.CurrDevice);
                                SetNavigateButtonStatus(setPage.PageId, Global.CurrDevice);
                            }
                        }
                        else
                        {
                            // The current device changed: the same page ID is opened for the new
                            // device, except Lcd, which falls back to Home.
                            SetCurrentPage((setPage.PageId == PageIndex.Lcd) ? PageIndex.Home : setPage.PageId, Global.CurrDevice);
                        }
                    }
                }
            }
            else
            {
                // The home page is rebuilt with the current readiness before CreateSubPage adds
                // pages for any new device.
                HomePage = new PageHome(this, IsDeviceReady);

                CreateSubPage();

                if (IsDeviceReady)
                {
                    SetCurrentPage(PageIndex.Home, Global.CurrDevice);
                }
                else
                {
                    SetCurrentPage(PageIndex.Home, null);
                }
            }
        }

        public void ChoosingDevice(int id)
        {
            if (Global.CurrDevice != null)
            {
                var pos = id;

                var prevId = Global.SelectedDeviceId;
            }
            else
            {
                return;
            }
        }
        /// <summary>
        /// Marshals onto the UI thread when called from elsewhere, so starting and stopping the
        /// battery worker always runs on the dispatcher thread.
        /// </summary>
        public void SetGetBatteryThread(bool start)
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (start)
                    StartGetBatteryStatus();
                else
                    StopGetBatteryStatus();
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (start)
                        StartGetBatteryStatus();
                    else
                        StopGetBatteryStatus();
                });
            }
        }
        /// <summary>
        /// Cancels a running battery worker and polls IsBusy every 20 ms until it stops, then
        /// starts it again for the current device, passing that device as the worker argument.
        /// </summary>
        public void StartGetBatteryStatus()
        {
            if (Global.bkgwGetBatteryStatus != null && Global.bkgwGetBatteryStatus.IsBusy)
            {
                Global.bkgwGetBatteryStatus.CancelAsync();
                while (Global.bkgwGetBatteryStatus.IsBusy)
                {
                    TimerEx.Delay(20);
                }
            }

            // With no current device, or one without a battery, polling stays stopped after the
            // cancel above.
            if (Global.CurrDevice != null && Global.CurrDevice.HasBattery)
                Global.bkgwGetBatteryStatus.RunWorkerAsync(Global.CurrDevice);
        }

        /// <summary>
        /// Uses the same cancel-and-wait loop as StartGetBatteryStatus without starting a new run.
        /// </summary>
        public void StopGetBatteryStatus()
        {
            if (Global.bkgwGetBatteryStatus != null && Global.bkgwGetBatteryStatus.IsBusy)
            {
                Global.bkgwGetBatteryStatus.CancelAsync();
                while (Global.bkgwGetBatteryStatus.IsBusy)
                {
                    TimerEx.Delay(20);
                }
            }
        }
        /// <summary>
        /// Status 0 compares the level with the current device's LowLevel; statuses 1 and 2 hide
        /// the warning and reset the counter; other statuses are ignored. A level equal to LowLevel
        /// counts as low. With LowLevel 10 and four reports of 8 in a row, the counter goes 1, 2,
        /// 3, 4; the fourth passes 3, resets to 0 and shows the warning. A report of 15 in between
        /// resets the count and hides the warning.
        /// </summary>
        void BatteryCallback(DeviceBase device, byte status, byte level)
        {
            switch (status)
            {
                case 0:
                    // The low level is taken from Global.CurrDevice, not the device passed in; if
                    // the current device is not IBattery, the warning is hidden.
                    var curDev = Global.CurrDevice as IBattery;
                    if (curDev != null)
                    {
                        if (level > curDev.LowLevel)
                        {
                            _IgnoreTime = 0;
                            ShowBatteryWarning(device, false);//level above the low level hides the warning

                            break;
                        }
                        else
                        {
                            _IgnoreTime++;
                            if (_IgnoreTime > 3)
                            {
                                _IgnoreTime = 0;
                                ShowBatteryWarning(device, true); //level at or below the low level shows the warning
                                break;
                            }
                        }
                    }
                    else
                    {
                        _IgnoreTime = 0;
                        ShowBatteryWarning(device, false);
                    }
                    break;
                case 1:
                    _IgnoreTime = 0;
                    ShowBatteryWarning(device, false);
                    break;
                case 2:
                    _IgnoreTime = 0;
                    ShowBatteryWarning(device, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Records the requested state, then animates opacity from its current value to 1 or 0 over
        /// time milliseconds. A hide is skipped when the warning is already fully transparent.
        /// </summary>
        public void ShowBatteryWarning(DeviceBase device, bool show, double time = 1000)
        {
            s_showBatteryWarning = show;

            if (show)
            {
                AnimationEffect.AnimationShowNotification(gdBatteryWarning, gdBatteryWarning.Opacity, 1, time);
            }
            else
            {
                if(gdBatteryWarning.Opacity != 0)
                {
                    AnimationEffect.AnimationShowNotification(gdBatteryWarning, gdBatteryWarning.Opacity, 0, time);
                }
            }
        }

        /// <summary>
        /// Detaches itself from the clock so it runs once, clears the flag, and starts a background
        /// wait of up to 4000 ms in 20 ms steps. If no new show request set the flag meanwhile, the
        /// warning fades to 0 over 1000 ms on the UI thread.
        /// </summary>
        void ShowBatteryWarning_Completed(object sender, EventArgs e)
        {
            (sender as AnimationClock).Completed -= ShowBatteryWarning_Completed;

            s_showBatteryWarning = false;

            var th = new Thread(() =>
            {
                TimerEx.GetCurrentTime(out long startTime);

                while (!s_showBatteryWarning)
                {
                    Thread.Sleep(20);

                    TimerEx.GetTimeCost(startTime, out int timeCost);

                    if (timeCost >= 4000)
                        break;
                }
                if (!s_showBatteryWarning)
                {
                    this.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        AnimationEffect.AnimationShowNotification(gdBatteryWarning, gdBatteryWarning.Opacity, 0, 1000);
                    }));
                }
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Fades the battery warning from its current opacity to 0 over 200 ms.
        /// </summary>
        public void ClearNotification()
        {
            AnimationEffect.AnimationShowNotification(gdBatteryWarning, gdBatteryWarning.Opacity, 0, 200);
        }

        /// <summary>
        /// Byte 1 of the report is the notification code: 2 goes to the profile handler, 3 to
        /// brightness, 4 to light mode, 7 to the wireless link, 12 to Win lock and 15 to the
        /// lighting mode change. Other codes are ignored.
        /// </summary>
        private unsafe void TgNotificationProc(DeviceBase device, byte* data)
        {
            byte notification = data[1];

            switch (notification)
            {
                case 2:
                    {
                        ProfileNotificationProc(device, data);
                    }
                    break;
                case 3:
                    {
                        BacklitNotificationProc(device, data);
                    }
                    break;
                case 4:
                    {
                        LigntModeNotificationProc(device, data);
                    }
                    break;
                case 7:
                    {
                        WirelessNotificationProc(device, data);
                    }
                    break;
                case 12:
                    {
                        WinLockNotificationProc(device, data);
                    }
                    break;
                case 15:
                    {
                        LightngModeChangedNotificationProc(device, data);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A change the app made itself sets IsManualSetProfile; the echoed report is consumed once
        /// and the flag cleared. Otherwise byte 2 is a 1-based profile number: a value of 3 selects
        /// profile ID 2, and only if a profile with that ID exists and is not already selected.
        /// </summary>
        private unsafe void ProfileNotificationProc(DeviceBase device, byte* data)
        { 
            if (device.IsManualSetProfile)
            {
                device.IsManualSetProfile = false;
                return;
            }
            if (device.IsSupportNotification)
            {
                var changedProfile = data[2] - 1;
                if (device.sel_profile_id != changedProfile)
                {
                    foreach (var profile in device.ObscProfiles)
                    {
                        if (changedProfile == profile.ID)
                        {
                            device.sel_profile_id = changedProfile;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both paths work on region 0 of the current profile. An incoming effect of 18, or a
        /// stored effect of 128 or more, leaves the parameters untouched. On Jx firmware the new
        /// effect and a nonzero speed from byte 4 are adopted and written back. Otherwise an echo
        /// of the app's own change is consumed through IsManualSetLed: the same effect only updates
        /// the color list, and a different effect keeps the stored colors.
        /// </summary>
        private unsafe void LigntModeNotificationProc(DeviceBase device, byte* data)
        {
            if (device.IsJxFirmware == true)
            {
                int pos = 0;
                if (device.CurrentProfile.LedParams != null && device.CurrentProfile.LedParams.Count > 0)
                {
                    BelteTor.ProfileLedParam checkingLedParam = device.CurrentProfile.LedParams[pos];
                    BelteTor.ILed current = device as BelteTor.ILed;

                    if (checkingLedParam != null && current != null)
                    {
                        var newEffect = data[2];
                        if (newEffect != 18 && checkingLedParam.ActiveEffect < 128)
                        {
                            checkingLedParam.ActiveEffect = newEffect;
                            if (data[4] != 0)
                            {
                                checkingLedParam.Speed = data[4];
                            }
                            var regionId = checkingLedParam.RegionId;
                            // The effect is written with the parameter values just stored, and
                            // listeners are told only when the write succeeds.
                            if (current.SetLedEffect(regionId, checkingLedParam.ActiveEffect, checkingLedParam.Flag, checkingLedParam.Speed, checkingLedParam.ColorList,false)) {
                                if (LedEffectNotification != null && Global.CurrDevice == device)
                                    LedEffectNotification(checkingLedParam.RegionId, checkingLedParam.ActiveEffect);
                            }
                        }
                    }
                }
            }
            else
            {
                if (device.IsManualSetLed)
                {
                    device.IsManualSetLed = false;
                    return;
                }

                if (device.IsSupportNotification)
                {
                    var checkingLed = device as BelteTor.ILed;

                    if (checkingLed != null)
                    {
                        int pos = 0;
                        // Region 0 of the current profile's LED parameters is the one checked
                        // against the report.
                        BelteTor.ProfileLedParam checkingLedParam = device.CurrentProfile.LedParams[pos];
                        var currentRegionId = checkingLedParam.RegionId;

                        if (checkingLedParam != null)
                        {
                            byte newEffect = data[2];

                            // Byte 5 holds the number of colors in the report; zero leaves the
                            // list empty.
                            byte colorCnt = data[5];

                            if (checkingLedParam.ActiveEffect == newEffect)
                            {
                                if (newEffect != 18 && checkingLedParam.ActiveEffect < 128)
                                {
                                    List<byte> colorList = new List<byte>();
                                    if (colorCnt != 0)
                                    {
                                        // Color i occupies bytes 3i+6 to 3i+8, so a report with
                                        // two colors is read from bytes 6 to 11.
                                        for (int i = 0; i < colorCnt; i++)
                                        {
                                            colorList.Add(data[i * 3 + 6]);
                                            colorList.Add(data[i * 3 + 7]);
                                            colorList.Add(data[i * 3 + 8]);
                                        }
                                    }

                                    // The effect is written back, and listeners told, only when
                                    // the reported colors differ from the stored list.
                                    if (Enumerable.SequenceEqual(checkingLedParam.ColorList, colorList) == false)
                                    {
                                        checkingLedParam.ColorList = new List<byte>(colorList);

                                        if (checkingLed.SetLedEffect(currentRegionId, checkingLedParam.ActiveEffect, checkingLedParam.Flag, checkingLedParam.Speed, checkingLedParam.ColorList,false)) { 
                                            if (LedEffectNotification != null && Global.CurrDevice == device )
                                                LedEffectNotification(checkingLedParam.RegionId, checkingLedParam.ActiveEffect);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (newEffect != 18 && checkingLedParam.ActiveEffect < 128)
                                {
                                    checkingLedParam.ActiveEffect = newEffect;

                                    if (checkingLed.SetLedEffect(currentRegionId, checkingLedParam.ActiveEffect, checkingLedParam.Flag, checkingLedParam.Speed, checkingLedParam.ColorList,false)) { 
                                        if (LedEffectNotification != null && Global.CurrDevice == device)
                                            LedEffectNotification(checkingLedParam.RegionId, checkingLedParam.ActiveEffect);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on Jx firmware. It advances region 0 to the effect that NextLedEffect picks
        /// after the stored one, writes that effect and then the stored brightness for the selected
        /// profile, and raises the event only if the effect write succeeded.
        /// </summary>
        private unsafe void LightngModeChangedNotificationProc(DeviceBase device, byte* data)
        {
            if (device.IsJxFirmware == true)
            {
                int pos = 0;
                BelteTor.ProfileLedParam checkingLedParam = device.CurrentProfile.LedParams[pos];
                BelteTor.ILed current = device as BelteTor.ILed;

                if (checkingLedParam != null && current != null)
                {
                    byte newEffect = BelteTor.LedInterface.NextLedEffect(current,0,checkingLedParam.ActiveEffect);

                    checkingLedParam.ActiveEffect = newEffect;

                    var regionId = checkingLedParam.RegionId;
                    var result = current.SetLedEffect(regionId, checkingLedParam.ActiveEffect, checkingLedParam.Flag, checkingLedParam.Speed, checkingLedParam.ColorList,false);
                    current.SetLedBrigtness(device.sel_profile, checkingLedParam.RegionId, checkingLedParam.Brightness);
                    if (result)
                    {
                        if (LedEffectNotification != null && Global.CurrDevice == device)
                            LedEffectNotification(checkingLedParam.RegionId, checkingLedParam.ActiveEffect);
                    }
                }
            }
        }
        /// <summary>
        /// Byte 2 is the new brightness. It is saved for the selected profile and region 0 only
        /// when it differs from the stored value, and listeners hear of it only when the device is
        /// the current one.
        /// </summary>
        private unsafe void BacklitNotificationProc(DeviceBase device, byte* data)
        {
            if (device.IsSupportNotification)
            {
                var checkingLed = device as BelteTor.ILed;
                int pos = 0; //region id

                BelteTor.ProfileLedParam checkingLedParam = device.CurrentProfile.LedParams[pos];

                byte newBright = data[2];

                if (checkingLed != null && checkingLedParam != null)
                {
                    if (checkingLedParam.Brightness != newBright)
                    {
                        checkingLed.SaveBrightnessParam(device.sel_profile, checkingLedParam.RegionId, newBright);

                        if (LedBrightnessChanged != null && Global.CurrDevice == device)
                            LedBrightnessChanged(checkingLedParam.RegionId, newBright);
                    }
                }
            }
        }
        private unsafe void WirelessNotificationProc(DeviceBase device, byte* data)
        {
            // Only receivers are handled; any other device returns at once.
            BelteTor.TgDongle tdev = device as BelteTor.TgDongle;
            if (tdev == null)
            {
                return;
            }
            byte wirelessStatus = data[2];
            int id;
            if (wirelessStatus == 1) //device connect
            {
                // The connected device's ID is big-endian in bytes 4 and 5: bytes 0x12 and 0x34
                // give 0x1234.
                id = data[4] << 8 | data[5];
                // Only the first connection entry with that ID is checked, and an arrival is
                // awaited only if that entry is recorded as Disconnected.
                foreach (var conn in tdev.ConnectParam)
                {
                    if (conn.Pid == id)
                    {
                        if (conn.Status == (int)BelteTor.DeviceState.Disconnected)
                        {
                            Global.WaitForDeviceArrival(this, (uint)conn.Vid, (uint)id, (int)BelteTor.ConnectParameter.ConnType.WIRELESS);
                        }
                        break;
                    }
                }
            }
            else if (wirelessStatus == 2) //device disconnect
            {
                id = data[4] << 8 | data[5];
                // The index tracks the entry's position so it can be replaced within the list.
                int index = 0;
                foreach (var conn in tdev.ConnectParam)
                {
                    if (conn.Pid == id)
                    {
                        BelteTor.ConnectParameter empty = new BelteTor.ConnectParameter()
                        { Status = (int)BelteTor.DeviceState.Disconnected, Vid = conn.Vid, Pid = conn.Pid };
                        tdev.ConnectParam[index] = empty; //update the connecting status before some one call the function WaitForDeviceRemove


                        Global.WaitForDeviceRemove(this, (uint)conn.Vid, (uint)id, (int)BelteTor.ConnectParameter.ConnType.WIRELESS);

                        break;
                    }
                    index++;
                }
            }
        }
        /// <summary>
        /// Applies to keyboards only. Byte 2 equal to 1 means Win lock is on and byte 3 equal to 1
        /// means Mac mode; every profile is cloned, updated with both flags and copied back, even
        /// when nothing changed. A Win lock change takes precedence over a Mac mode change for the
        /// message shown.
        /// </summary>
        private unsafe void WinLockNotificationProc(DeviceBase device, byte* data)
        {
            var checkingDevice = device as BelteTor.TgKeyboard;

            if (checkingDevice != null)
            {
                var cnt = checkingDevice.ObscProfiles.Count;
                bool winLockChanged = false; bool macModeChanged = false;

                if (checkingDevice.IsWinLock != (data[2] == 1))
                {
                    checkingDevice.IsWinLock = (data[2] == 1);
                    winLockChanged = true;
                }

                if (checkingDevice.IsMacMode != (data[3] == 1))
                {
                    checkingDevice.IsMacMode = (data[3] == 1);
                    macModeChanged = true;
                }

                for (int i = 0; i < cnt; i++)
                {
                    var obj = checkingDevice.Clone(checkingDevice.ObscProfiles[i]);

                    checkingDevice.SetWinMacStatus(checkingDevice.IsWinLock, checkingDevice.IsMacMode, ref obj);

                    checkingDevice.ObscProfiles[i].Copy(obj);
                }

                if (winLockChanged)
                {
                    if (checkingDevice.IsWinLock)
                    {
                        // Passes NotificationIndex.None because ShowNotification returns at once
                        // for its WaitForSave default.
                        ShowNotification(LangLibrary.Language.GetText(LangKey.lockwin), true, Global.NotificationIndex.None);
                    }
                    else
                    {
                        ShowNotification(LangLibrary.Language.GetText(LangKey.unlockwin), true, Global.NotificationIndex.None);
                    }
                }
                else if (macModeChanged)
                {
                    ShowNotification(LangLibrary.Language.GetText(LangKey.change_Mode), true, Global.NotificationIndex.None);
                }

                //确定当前页面是否功能页面，是则更新显示状态
                if (Global.CurrDevice == checkingDevice)
                {
                    var curPage = frameMain.Content;
                    // The function page is refreshed only when it is the page showing and the
                    // device is the current one.
                    if (Global.CurrDevice.ObscPages[(int)PageIndex.Function] == curPage)
                    {
                        ((PageFunction)curPage).LanguageChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Calls carrying the WaitForSave id return at once. Otherwise the text is set and the
        /// banner fades to 1 or 0 over time milliseconds; a fade-in also starts the auto-hide in
        /// ShowNotification_Completed.
        /// </summary>
        public void ShowNotification(string note, bool show, Global.NotificationIndex ntfId = Global.NotificationIndex.WaitForSave, double time = 1000d)
        {
            if (ntfId == Global.NotificationIndex.WaitForSave)
                return;
            tbNotification.Text = note;

            s_showNotification = show;

            if (show)
            {
                AnimationEffect.AnimationShowNotification(gdNotification, gdNotification.Opacity, 1, time, ShowNotification_Completed);
            }
            else
            {
                AnimationEffect.AnimationShowNotification(gdNotification, gdNotification.Opacity, 0, time);
            }
        }

        /// <summary>
        /// Runs once per show: it detaches from the clock, clears the flag and waits up to 4000 ms
        /// in 20 ms steps. If no new show request arrives in that time, the banner fades to 0 over
        /// 1000 ms on the UI thread.
        /// </summary>
        void ShowNotification_Completed(object sender, EventArgs e)
        {
            (sender as AnimationClock).Completed -= ShowNotification_Completed;

            s_showNotification = false;

            var th = new Thread(() =>
            {
                long frequency = 0;
                TimerEx.QueryPerformanceFrequency(ref frequency);

                TimerEx.GetCurrentTime(out long startTime);

                while (!s_showNotification)
                {
                    Thread.Sleep(20);

                    // GetTimeCost measures the time since startTime, so the wait ends either on a
                    // new show request or after 4000 ms.
                    TimerEx.GetTimeCost(startTime, out int timeCost);

                    if (timeCost >= 4000)
                        break;
                }
                if (!s_showNotification)
                {
                    this.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        AnimationEffect.AnimationShowNotification(gdNotification, gdNotification.Opacity, 0, 1000);
                    }));
                }
            });
            th.IsBackground = true;
            th.Start();
        }
        /// <summary>
        /// Only reports with byte 6 equal to 1 are handled, and they go to the DPI handler.
        /// </summary>
        private unsafe void JmNotificationProc(DeviceBase device, byte* data)
        {
            if (data[6] == 1)
            {
                JmDpiNotificationProc(device, data);
            }
        }

        /// <summary>
        /// Queries the mouse for its 0-based DPI stage on the current profile instead of reading it
        /// from the report, and stores it as ActiveStage + 1. The parameters are saved on every
        /// report, but listeners are told only when the stage changed. DpiValueList holds X,Y
        /// pairs, so stage index 2 reads entries 4 and 5.
        /// </summary>
        private unsafe void JmDpiNotificationProc(DeviceBase device, byte* data)
        {
            var checkingDevice = device as BelteTor.JmMouse;

            if (checkingDevice != null && device.CurrentProfile != null)
            {
                byte dpiIndex = 0;//step id    
                if (checkingDevice.GetSensorDpiStage(device.CurrentProfile.ProfileId, ref dpiIndex))
                {
                    var checkingParam = device.CurrentProfile.DpiParam;
                    var lastIndex = checkingParam.ActiveStage;
                    checkingParam.ActiveStage = (byte)(dpiIndex + 1);

                    var newIndex = (byte)(dpiIndex + 1);

                    (device as IDpi).SaveSensorDpiParam(checkingParam.ActiveStage, checkingParam.DpiValueList, checkingParam.LevelCount);

                    if (lastIndex != newIndex)
                    {
                        var dpi = checkingParam.DpiValueList[dpiIndex * 2];
                        var dpiY = checkingParam.DpiValueList[dpiIndex * 2 + 1];

                        if (DpiChangedNotification != null && Global.CurrDevice == device)
                            DpiChangedNotification(dpi, dpiY);
                    }
                }
            }
        }
        /// <summary>
        /// As with the other family, only byte 6 equal to 1 leads to the DPI handler.
        /// </summary>
        private unsafe void QfNotificationProc(DeviceBase device, byte* data)
        {
            if (data[6] == 1)
            {
                QfDpiNotificationProc(device, data);
            }
        }

        /// <summary>
        /// Takes the 0-based stage from byte 7 of the report and only updates the in-memory
        /// parameters. A byte 7 of 1 sets ActiveStage to 2 and, if that changed, reports the DPI
        /// values at entries 2 and 3.
        /// </summary>
        private unsafe void QfDpiNotificationProc(DeviceBase device, byte* data)
        {
            var checkingDevice = device as BelteTor.QfMouse;

            if (checkingDevice != null && device.CurrentProfile != null)
            {
                byte dpiIndex = data[7];

                var checkingParam = device.CurrentProfile.DpiParam;
                var lastIndex = checkingParam.ActiveStage;
                checkingParam.ActiveStage = (byte)(dpiIndex + 1);

                var newIndex = (byte)(dpiIndex + 1);


                if (lastIndex != newIndex)
                {
                    var dpi = checkingParam.DpiValueList[dpiIndex * 2];
                    var dpiY = checkingParam.DpiValueList[dpiIndex * 2 + 1];

                    if (DpiChangedNotification != null && Global.CurrDevice == device)
                        DpiChangedNotification(dpi, dpiY);
                }
            }
        }

        /// <summary>
        /// 消息响应函数,处理USB热插拔消息
        /// </summary>
        /// <param name="hwnd">窗口句柄</param>
        /// <param name="msg">消息类型</param>
        /// <param name="wparam">消息包含的描述该消息的附加信息</param>
        /// <param name="lparam">消息包含的描述该消息的附加信息</param>
        /// <param name="handled">消息是否被处理</param>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            // The hook always returns zero and never sets handled, so every message still reaches
            // default processing.
            IntPtr retval = IntPtr.Zero;
            // HID reports are routed by size and leading bytes: 24 bytes starting with 4 go to the
            // Tg handler, 17 bytes starting 8, 10 go to Jm, and any size starting 9, 10 goes to
            // Qf. Raw input that is not HID goes to Global.RawInputDataArrived when a handler is
            // set.
            if (msg == HidControl.UsbControl.WM_INPUT)    //检测USB数据
            {
                RAWINPUT raw = new RAWINPUT();

                if (ToolLibrary.RawInput.ProcessMessage(lparam, ref raw))
                {
                    if (raw.header.dwType == (uint)RawInput.DeviceType.RIM_TYPEHID)
                    {
                        unsafe
                        {
                            // ptr points at the first byte of the HID report inside the RAWINPUT
                            // structure.
                            var ptr = &raw.hid.data;
                            if (raw.hid.dwSizHid == 24 && ptr[0] == 4)
                            {
                                // A device matches when any of its DevicePaths contains this raw
                                // device path, ignoring case; the first match receives the report
                                // and the search stops.
                                var devicePath = ToolLibrary.RawInput.GetRawDevicePath(raw);
                                // A wireless report (7) comes from a receiver, which is kept with
                                // the receivers; the devices behind it share its path.
                                foreach (var dev in (ptr[1] == 7 ? Global.WirelessDongles : Global.AllDevices))
                                {
                                    //Look for the device the send the message
                                    if (dev.DevicePaths.FirstOrDefault(item => item.IndexOf(devicePath, StringComparison.OrdinalIgnoreCase) >= 0)
                                        != null)
                                    {
                                        TgNotificationProc(dev, ptr);
                                        break;
                                    }
                                }
                            }
                            else if (raw.hid.dwSizHid == 17 && ptr[0] == 8 && ptr[1] == 10)
                            {
                                var devicePath = ToolLibrary.RawInput.GetRawDevicePath(raw);
                                foreach (var dev in Global.AllDevices)
                                {
                                    //Look for the device the send the message
                                    if (dev.DevicePaths.FirstOrDefault(item => item.IndexOf(devicePath, StringComparison.OrdinalIgnoreCase) >= 0)
                                        != null)
                                    {
                                        JmNotificationProc(dev, ptr);
                                        break;
                                    }
                                }
                            }
                            else if (ptr[0] == 9 && ptr[1] == 10)
                            {
                                var devicePath = ToolLibrary.RawInput.GetRawDevicePath(raw);
                                foreach (var dev in Global.AllDevices)
                                {
                                    //Look for the device the send the message
                                    if (dev.DevicePaths.FirstOrDefault(item => item.IndexOf(devicePath, StringComparison.OrdinalIgnoreCase) >= 0)
                                        != null)
                                    {
                                        QfNotificationProc(dev, ptr);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (Global.RawInputDataArrived != null)
                    {
                        Global.RawInputDataArrived(raw);
                    }

                }
            }
            else if (msg == HidControl.UsbControl.WM_DEVICECHANGE)   //USB设备状态变更
            {
                // Only arrival and remove-complete broadcasts are acted on.
                if (wparam.ToInt32() == HidControl.UsbControl.DEVICE_ARRIVAL || wparam.ToInt32() == HidControl.UsbControl.DEVICE_REMOVECOMPLETE)
                {
                    unsafe
                    {
                        // The broadcast is read as a generic header first so the device type can
                        // be checked before the interface path that follows it is read.
                        var broadcastHeader = (HidControl.UsbControl.DEV_BROADCAST_HDR*)lparam.ToPointer();
                        var dbh = broadcastHeader;
                        if (dbh != null && (HidControl.UsbControl.DEVTYP_DEVICEINTERFACE == broadcastHeader->dbch_devicetype))
                        {
                            var devPath = HidControl.UsbControl.GetDevPath(dbh);
                            var vid = HidControl.UsbControl.GetUsbVid(devPath);
                            var pid = HidControl.UsbControl.GetUsbPid(devPath);
                            // Packs VID above PID, so VID 0x1234 with PID 0x5678 gives 0x12345678;
                            // only pairs listed in Global.AllVidPid lead to an arrival or removal
                            // wait.
                            var vidpid = (vid << 16) | pid;

                            if (Global.AllVidPid.Contains(vidpid))
                            {
                                if (wparam.ToInt32() == HidControl.UsbControl.DEVICE_REMOVECOMPLETE)
                                {
                                    Global.WaitForDeviceRemove(this, vid, pid, (int)HidControl.UsbControl.DEV_TYPE.USB);
                                }
                                else if (wparam.ToInt32() == HidControl.UsbControl.DEVICE_ARRIVAL)
                                {
                                    Global.WaitForDeviceArrival(this, vid, pid, (int)HidControl.UsbControl.DEV_TYPE.USB);
                                }
                                // Logs the device path for every known device that arrives or is
                                // removed.
                                Global.DebugString($"*****Device Path={devPath}");
                            }
                        }

                    }
                }
            }
            else if (msg == BelteTor.Win32.UM_DEVICE_SWITCH)
            {
                // The switch runs on a new thread that invokes back onto the UI thread, so it
                // happens after WndProc returns. wparam is passed to Global.SwitchDevice, and the
                // window then updates readiness and shows Home for the current device.
                Thread thSwitch = new Thread((ThreadStart)(() =>
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        var cntInt = Global.SwitchDevice((int)wparam);
                        IsDeviceReady = cntInt > 0;

                        SetCurrentPage(PageIndex.Home, Global.CurrDevice);
                    }));
                }));
                thSwitch.Start();
            }

            return retval;
        }

        #endregion

    }
}
