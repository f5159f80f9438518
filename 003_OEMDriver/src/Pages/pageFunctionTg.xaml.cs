/*
 * Code-behind for a WPF page where the user assigns a function to each key or button of a mouse or
 * keyboard, switches between the normal layer and the Fn layer, filters the key list, and sets the
 * report rate on keyboards that support it. InitPage, run from the constructor, builds the
 * function list, the filter combo, the reusable detail menus and a mouse or keyboard product page.
 * Loaded attaches the handlers and fades the page in, and the fade's end calls LanguageChanged to
 * load the key data. Selecting a key sets _device.CurrentButton. Choosing a function either writes
 * it to the device at once or opens a detail menu. The direct writes and the static
 * MenuBase.KeyButtonFunctionChanged event both lead to KeyButtonFunctionChanged, and
 * _device.sel_fn_layer decides which key list every step reads.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Media;
using System.Collections.Generic;
using BelteTor;
using LangLibrary;
using OEMDriver.Pages.FunctionMenu;
using UiLibrary;
using UsbHidDevice;

namespace OEMDriver.Pages
{
    /// <summary>
    /// PageFunctionTg.xaml 的交互逻辑
    /// </summary>
    public partial class PageFunctionTg : PageFunction
    {
        /// <summary>
        /// Detail menus built once in InitPage and reused for every key; SetDetailMenu navigates
        /// frameDetailMenu to one of them.
        /// </summary>
        private MenuKeyboardTg _kbdMenu;
        private MenuButton _btnMenu;
        private MenuDpi _dpiMenu;
        private MenuMacro _macroMenu;
        private MenuProfile _profileMenu;
        private MenuMultiMedia _multiMediaMenu;
        private MenuShortcut _shortcutMenu;
        private MenuDigitizer _digitizerMenu;

        /// <summary>
        /// Profile editor shown in framProfile; created once in InitPage.
        /// </summary>
        PageProfileConfig _profileConfigPage;

        /// <summary>
        /// Either a PageMouse or a PageKeyboard, chosen by DevType in InitPage; it draws the device
        /// picture and is refreshed after every function or profile change.
        /// </summary>
        private PageProduct pageProduct;

        /// <summary>
        /// Default/Custom mode bound to radioDefault and radioCustom; its RadioModeChanged event
        /// drives RaidoModeChanged once Loaded has subscribed.
        /// </summary>
        private UserMode fuctionMode = new UserMode();
        /// <summary>
        /// Button/Gesture display choice bound to radioButton and radioGesture; it is only used for
        /// devices that implement IGesture.
        /// </summary>
        private GestureShow gestureShow = new GestureShow();
        /// <summary>
        /// Blocks cmbbxReportRate_SelectionChanged from writing to the device while code sets the
        /// combo's selection. It starts false and becomes true only after a rate read from the
        /// device has matched an entry, so selections before that are not sent.
        /// </summary>
        bool _isManual = false;

        /// <summary>
        /// Items must stay in the order of the FunctionItem values, because selected indexes in
        /// lvBtnFunction are cast straight to FunctionItem and used to index this collection.
        /// </summary>
        public ObservableCollection<FunctionItemData> listFuntionItem;

        /// <summary>
        /// Cleared while the pointer is over a product button or a scrollbar, so
        /// scvProduct_PreviewMouseDown clears the key selection only for clicks on empty space.
        /// </summary>
        private bool _isMouseClickEnable = true;
        /// <summary>
        /// Starts at 255, so the first LanguageChanged call takes the full loading branch unless
        /// LangId itself is 255; after that it holds the language last loaded.
        /// </summary>
        private LanguageIndex _langIndex = (LanguageIndex)255;

        /// <summary>
        /// InitPage reads _device and _mainWindow, so both must already be set when it runs. The
        /// Loaded and Unloaded handlers then add and remove the event wiring each time the page
        /// enters or leaves the visual tree.
        /// </summary>
        public PageFunctionTg(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();
            Loaded += PageFunction_Loaded;
            Unloaded += PageFunction_Unloaded;
        }

        // 获取主窗口的实例
        private MainWindow _mainWindow => _mainWnd as MainWindow;

        // 界面的加载事件
        private void PageFunction_Loaded(object sender, RoutedEventArgs e)
        {
            // PageProduct, MenuBase, ScrollbarEventSetter, Global and ListViewItemEventSetter are
            // reached through type names, so these are static events. Loaded can fire more than
            // once, which is why each of these subscriptions has a matching removal in
            // PageFunction_Unloaded.
            PageProduct.keyButtonClick += KeyButton_Click;
            PageProduct.ButtonMouseEnter += Chkb_MouseEnter;
            PageProduct.ButtonMouseLeave += Chkb_MouseLeave;
            MenuBase.KeyButtonFunctionChanged += KeyButtonFunctionChanged;
            fuctionMode.RadioModeChanged += RaidoModeChanged;
            gestureShow.RadioGestureShowChanged += RaidoGestureShowChanged;
            cmbbDistribution.SelectionChanged += CmbbDistribution_SelectionChanged;
            cmbbSensorFnMode.SelectionChanged += CmbbSensorFnMode_SelectionChanged;
            lvDistribution.SelectionChanged += LvDistribution_SelectionChanged;

            BelteTor.DeviceBase device = this._device;
            // Wired devices are sent the LED custom state for the selected profile and current LED
            // area; wireless devices skip this call.
            if (null != device && !device.IsWirelessDevice)
            {
                device.SetLedCustomState((byte)device.sel_profile_id, (byte)device.CurLedArea, 0);
            }

            ScrollbarEventSetter.MouseEnter += Chkb_MouseEnter;
            ScrollbarEventSetter.MouseLeave += Chkb_MouseLeave;
            lvBtnFunction.SelectionChanged += LvBtnFunction_SelectionChanged;
            frameDetailMenu.Navigating += FrameDetailMenu_Navigating;
            scvProduct.PreviewMouseWheel += ScvProduct_PreviewMouseWheel;

            BelteTor.DeviceBase profileBase = this._device;
            // Unlike Unloaded, no null check is made here, so _device must be set before the page
            // loads.
            profileBase.ProfileSelectedChanged += ProfileSelectedChanged;

            Global.LanguageChanged += LanguageChanged;

            ListViewItemEventSetter.lvMouseButtonDownUpEvent += LvMouseLeftButtonDownEvent;

            // Queued at Render priority: opacity drops to 0.01, and a 10 ms animation that holds
            // that value ends in FadeOutCompleted. FadeOutCompleted fades the page to full opacity
            // and loads the key data.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
            {
                this.Opacity = 0.01;

                DoubleAnimation animation = new DoubleAnimation(0.01, new Duration(TimeSpan.FromMilliseconds(10)));
                animation.Completed += FadeOutCompleted;
                this.BeginAnimation(OpacityProperty, animation);
            }));

            // Reads the polling rate of the profile the device reports as active and selects the
            // matching "NNNHz" entry, so the combo shows the device's real rate each time the page
            // loads.
            if (null != this._device as TgKeyboard)
            {
                TgKeyboard keyboard = (TgKeyboard)this._device;
                if (keyboard.IsSupportReport)
                {
                    byte usbSpeed = 0;
                    byte rate = 0;
                    byte nProfileID = 0;
                    // This block is the last step of the handler, so returning here only skips the
                    // rate sync.
                    if (!keyboard.HidDevice.GetProfileActive(ref nProfileID))
                        return;
                    bool ret = keyboard.HidDevice.GetDevicePollingRate(nProfileID, ref usbSpeed, ref rate);
                    if (ret)
                    {
                        foreach (var item in keyboard.KeyboardReport)
                        {
                            if (item.Key == rate)
                            {
                                // _isManual is lowered around the assignment so that the selection
                                // change does not write the same rate back to the device.
                                _isManual = false;
                                cmbbxReportRate.SelectedItem = string.Format("{0}Hz", item.Value);
                                _isManual = true;
                            }
                        }
                    }
                }
            }
        }

        // 页面卸载事件
        private void PageFunction_Unloaded(object sender, RoutedEventArgs e)
        {
            // Reverses the subscriptions made in PageFunction_Loaded. The animation's Completed
            // handler is not removed here because FadeOutCompleted removes it itself.
            PageProduct.keyButtonClick -= KeyButton_Click;
            PageProduct.ButtonMouseEnter -= Chkb_MouseEnter;
            PageProduct.ButtonMouseLeave -= Chkb_MouseLeave;
            MenuBase.KeyButtonFunctionChanged -= KeyButtonFunctionChanged;
            fuctionMode.RadioModeChanged -= RaidoModeChanged;
            gestureShow.RadioGestureShowChanged -= RaidoGestureShowChanged;
            cmbbDistribution.SelectionChanged -= CmbbDistribution_SelectionChanged;
            cmbbSensorFnMode.SelectionChanged -= CmbbSensorFnMode_SelectionChanged;
            lvDistribution.SelectionChanged -= LvDistribution_SelectionChanged;
            ScrollbarEventSetter.MouseEnter -= Chkb_MouseEnter;
            ScrollbarEventSetter.MouseLeave -= Chkb_MouseLeave;
            lvBtnFunction.SelectionChanged -= LvBtnFunction_SelectionChanged;
            frameDetailMenu.Navigating -= FrameDetailMenu_Navigating;

            scvProduct.PreviewMouseWheel -= ScvProduct_PreviewMouseWheel;

            BelteTor.DeviceBase profileBase = this._device;
            if (null != profileBase)
            {
                profileBase.ProfileSelectedChanged -= ProfileSelectedChanged;
            }
            Global.LanguageChanged -= LanguageChanged;

            ListViewItemEventSetter.lvMouseButtonDownUpEvent -= LvMouseLeftButtonDownEvent;
        }


        public override void PreInit()
        {
            // Blocks the calling thread for 200 ms and does nothing else.
            System.Threading.Thread.Sleep(200);
        }

        public override void LoadPage()
        {
        }

        /// <summary>
        /// Runs when the 10 ms hold animation from Loaded finishes. It starts the 250 ms fade to
        /// full opacity and then loads or refreshes the key data through LanguageChanged.
        /// </summary>
        private void FadeOutCompleted(object sender, EventArgs e)
        {
            AnimationClock clock = sender as AnimationClock;
            // Detaches at once so the handler cannot run again if the clock completes a second
            // time.
            clock.Completed -= FadeOutCompleted;

            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
            {
                DoubleAnimation animation = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(250)));
                this.BeginAnimation(OpacityProperty, animation);
            }));

            // On the first load this takes the full branch, because _langIndex is still 255. On
            // later loads with the same language it takes the refresh branch, which also clears
            // the key selection.
            LanguageChanged();
        }

        /// <summary>
        /// Raised through the static ListViewItemEventSetter event for list items in general, so it
        /// first checks that the sender is the function list. LvBtnFunction_SelectionChanged never
        /// applies the five direct-action items, so this release handler is where they reach
        /// SetDetailMenu. That also lets a click on an already-selected item apply it again.
        /// </summary>
        public void LvMouseLeftButtonDownEvent(object sender, MouseButtonEventArgs e)
        {
            ListView lvSender = sender as ListView;
            //列表框
            if (null != lvSender && lvSender == lvBtnFunction)
            {
                // 处理鼠标左键按下事件
                int index = lvSender.SelectedIndex;
                // A click that leaves no function selected collapses the detail column to width 0
                // over 200 ms.
                if (-1 == index)
                {
                    AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 0, 200, new EventHandler(this.GridColumnWidthScale_Completed));
                    return;
                }

                if (-1 != this.lvDistribution.SelectedIndex)
                {
                    // The key id is read from the layer-0 list even in the Fn layer, so both lists
                    // must share indexes; SetDetailMenu itself works on _device.CurrentButton.
                    int keyId = this._device.ObscKeyButtons[this.lvDistribution.SelectedIndex].KeyId;
                    // The condition holds only for a button release, so a press never applies a
                    // function.
                    if (e.ButtonState != MouseButtonState.Pressed && MouseButtonState.Released == e.ButtonState)
                    {
                        switch (index)
                        {
                            case (int)FunctionItem.DefaultMode:
                            case (int)FunctionItem.Led:
                            case (int)FunctionItem.Disable:
                            case (int)FunctionItem.Fn:
                            case (int)FunctionItem.AIButton:
                                this.SetDetailMenu(index, keyId);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels back, forward and refresh navigation, so the detail frame only shows a menu that
        /// SetDetailMenu navigated to explicitly.
        /// </summary>
        private void FrameDetailMenu_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode != NavigationMode.New)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Paired with Chkb_MouseLeave: the flag is false only while the pointer is over a product
        /// button or a scrollbar.
        /// </summary>
        private void Chkb_MouseEnter(object sender, MouseEventArgs e)
        {
            this._isMouseClickEnable = false;
        }

        private void Chkb_MouseLeave(object sender, MouseEventArgs e)
        {
            this._isMouseClickEnable = true;
        }

        /// <summary>
        /// A press on empty product space clears the key selection, which also runs
        /// LvDistribution_SelectionChanged with -1, and collapses the detail column.
        /// </summary>
        private void scvProduct_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this._isMouseClickEnable)
            {
                this.lvDistribution.SelectedIndex = -1;
                AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 0, 200, new EventHandler(this.GridColumnWidthScale_Completed));
            }
        }

        public override void LanguageChanged()
        {
            // _device must implement IInputDevice; otherwise inputDevice is null and both branches
            // throw.
            IInputDevice inputDevice = this._device as IInputDevice;

            // Same language as last time: only text and button info are refreshed from parameters
            // already loaded, and the selection and detail column are cleared. A new language, or
            // the first call, reloads the function parameters and rebuilds the button info
            // instead.
            if (_langIndex == LangLibrary.Language.LangId)
            {
                inputDevice.RefreshFunctionParam();
                this.pageProduct.RefreshLabel<DeviceBase>(this._device);
                this.pageProduct.RefreshButtonInfo<DeviceBase>(this._device);

                // Setting -1 runs LvDistribution_SelectionChanged, which clears the product
                // highlight; the column width is also set directly so it is 0 at once, without
                // waiting for an animation.
                this.lvDistribution.SelectedIndex = -1;
                this.gdSub.ColumnDefinitions[0].Width = new GridLength(0);
            }
            else
            {
                // Stored before loading, so a later call with the same language takes the refresh
                // branch.
                _langIndex = LangLibrary.Language.LangId;
                inputDevice.GetFunctionParam();
                this.pageProduct.InitButtonInfo<DeviceBase>(this._device);
            }
        }

        protected override void ThemeChanged()
        {
        }

        // 菜单功能初始化
        private void InitPage()
        {
            // Runs once from the constructor, before Loaded wires any handlers, so selections and
            // modes set here do not reach this page's handlers. Order matters: the key list must
            // be bound and pageProduct created before the mode check and the profile page.
            IInputDevice mouse = this._device as IInputDevice;

            // ------------------------------------按键配置标题栏--------------------------------------------
            if (this._device.DevType == DeviceType.Mouse)
            {
                this.lbKeyConfig.SetResourceReference(Page.ContentProperty, "LangKey.ButtonSetting");
            }
            else
            {
                this.lbKeyConfig.SetResourceReference(Page.ContentProperty, "LangKey.KeySetting");
            }

            // ------------------------------------按键功能选项--------------------------------------------
            this.lvBtnFunction.DataContext = this;
            // Indexes 0 to 13 match FunctionItem. The last bool enables the item: DPI only when
            // the device supports DPI, lighting only for LED devices, and items 11 to 13 are
            // always disabled.
            this.listFuntionItem = new ObservableCollection<FunctionItemData>
            {
                new FunctionItemData(0,"LangKey.Default","Theme.FuntionItem.Default.Normal","Theme.FuntionItem.Default.Selected",true),
                new FunctionItemData(1,"LangKey.KeyboardFunction","Theme.FuntionItem.KeyboardFunction.Normal","Theme.FuntionItem.KeyboardFunction.Selected",true),
                new FunctionItemData(2,"LangKey.MouseFunction","Theme.FuntionItem.MouseFunction.Normal","Theme.FuntionItem.MouseFunction.Selected",true),
                new FunctionItemData(3,"LangKey.DpiSetting","Theme.FuntionItem.Dpi.Normal","Theme.FuntionItem.Dpi.Selected",(null != this._device && this._device.IsSupportDpi)),
                new FunctionItemData(4,"LangKey.Macro","Theme.FuntionItem.Macro.Normal","Theme.FuntionItem.Macro.Selected",true),
                new FunctionItemData(5,"LangKey.SwitchLighting","Theme.FuntionItem.Lighting.Normal","Theme.FuntionItem.Lighting.Selected",this._device.IsLedDevice),
                new FunctionItemData(6,"LangKey.SwitchProfile","Theme.FuntionItem.Profile.Normal","Theme.FuntionItem.Profile.Selected",true),
                new FunctionItemData(7,"LangKey.Multimedia","Theme.FuntionItem.Multimedia.Normal","Theme.FuntionItem.Multimedia.Selected",true),
                new FunctionItemData(8,"LangKey.WindowsShortcut","Theme.FuntionItem.WindowsShortcut.Normal","Theme.FuntionItem.WindowsShortcut.Selected",true),
                new FunctionItemData(9,"LangKey.Disable","Theme.FuntionItem.Disable.Normal","Theme.FuntionItem.Disable.Selected",true),
                new FunctionItemData(10,"LangKey.FnExternButton","Theme.FuntionItem.Fn.Normal","Theme.FuntionItem.Fn.Selected",true),
                new FunctionItemData(11,"LangKey.LanchProgram","Theme.FuntionItem.Program.Normal","Theme.FuntionItem.Program.Selected",false),
                new FunctionItemData(12,"LangKey.TextFunction","Theme.FuntionItem.Text.Normal","Theme.FuntionItem.Text.Selected",false),
                new FunctionItemData(13,"LangKey.DigitizerTouch","Theme.FuntionItem.Digitizer.Normal","Theme.FuntionItem.Digitizer.Selected",false)
            };
            this.lvBtnFunction.ItemsSource = this.listFuntionItem;

            // ------------------------------------按键列表--------------------------------------------
            this.cmbbDistribution.DataContext = this;
            ObservableCollection<KeyValuePair<string, int>> distrubutionItemSource;
            // The filter combo has two entries: index 0 shows all keys and index 1 only customized
            // keys. The code reads only the index; the int in each pair is not used by this page.
            if (this._device.DevType == DeviceType.Mouse)
            {
                distrubutionItemSource = new ObservableCollection<KeyValuePair<string, int>>()
                {
                    new KeyValuePair<string,int>("LangKey.AllButtons",(int)RadioFilter.All),
                    new KeyValuePair<string,int>("LangKey.CustomButtons",(int)RadioFilter.Custom)
                };
            }
            else
            {
                distrubutionItemSource = new ObservableCollection<KeyValuePair<string, int>>()
                {
                    new KeyValuePair<string,int>("LangKey.AllKeys",(int)RadioFilter.All),
                    new KeyValuePair<string,int>("LangKey.CustomKeys",(int)RadioFilter.Custom)
                };
            }
            this.cmbbDistribution.ItemsSource = distrubutionItemSource;
            // Selecting "all" before the SelectionChanged handler is attached means row heights
            // are set later by btnNormalMode_Click and the other handlers, not here.
            this.cmbbDistribution.SelectedIndex = 0;

            // ---------------------------------------文本-----------------------------------------------------
            this.lbDistribution.SetResourceReference(Page.ContentProperty, "LangKey.Assignment");
            this.lbProfile.SetResourceReference(Page.ContentProperty, "LangKey.Profiles");
            this.radioDefault.SetResourceReference(Page.ContentProperty, "LangKey.Default");
            this.radioCustom.SetResourceReference(Page.ContentProperty, "LangKey.Custom");

            this.radioButton.SetResourceReference(Page.ContentProperty, "LangKey.ShowButtonFunction");
            this.radioGesture.SetResourceReference(Page.ContentProperty, "LangKey.ShowGestureFunction");

            this.btnNormalMode.SetResourceReference(Page.ContentProperty, "LangKey.StandardMode");
            this.btnFnMode.SetResourceReference(Page.ContentProperty, "LangKey.FnMode");
            this.lbSensorFnMode.SetResourceReference(Page.ContentProperty, "LangKey.SensorFnMode");
            // -------------------------------------文本颜色-------------------------------------------------
            this.lbReportRate.SetResourceReference(Page.ForegroundProperty, "Theme.Color.FontColor");

            this.lbDistribution.SetResourceReference(Page.ForegroundProperty, "Theme.Color.Foreground");
            this.lbKeyConfig.SetResourceReference(Page.ForegroundProperty, "Theme.Color.Foreground");
            this.radioDefault.SetResourceReference(Page.ForegroundProperty, "Theme.Color.FontColor");
            this.radioCustom.SetResourceReference(Page.ForegroundProperty, "Theme.Color.FontColor");
            this.radioButton.SetResourceReference(Page.ForegroundProperty, "Theme.Color.FontColor");
            this.radioGesture.SetResourceReference(Page.ForegroundProperty, "Theme.Color.FontColor");
            this.lbSensorFnMode.SetResourceReference(Page.ForegroundProperty, "Theme.Color.FontColor");
            this.lbProfile.SetResourceReference(Page.ForegroundProperty, "Theme.Color.Foreground");

            this.radioDefault.SetResourceReference(Control.BorderBrushProperty, "Theme.Color.Foreground");
            this.radioCustom.SetResourceReference(Control.BorderBrushProperty, "Theme.Color.Foreground");
            this.radioButton.SetResourceReference(Control.BorderBrushProperty, "Theme.Color.Foreground");
            this.radioGesture.SetResourceReference(Control.BorderBrushProperty, "Theme.Color.Foreground");

            // --------------------------------------隐藏控件按钮性能-----------------------------------------
            this.btnContract.SetResourceReference(ImageButton.NormalImageProperty, "Theme.Common.Contract.Normal");
            this.btnContract.SetResourceReference(ImageButton.HoverImageProperty, "Theme.Common.Contract.Hover");
            this.btnContract.SetResourceReference(ImageButton.PressedImageProperty, "Theme.Common.Contract.Normal");

            this.btnExtand.SetResourceReference(ImageButton.NormalImageProperty, "Theme.Common.Extand.Normal");
            this.btnExtand.SetResourceReference(ImageButton.HoverImageProperty, "Theme.Common.Extand.Hover");
            this.btnExtand.SetResourceReference(ImageButton.PressedImageProperty, "Theme.Common.Extand.Normal");

            //回复率
            this.cmbbxReportRate.SetResourceReference(Control.ForegroundProperty, "Theme.Color.FontColor");
            this.cmbbxReportRate.SetResourceReference(Control.BackgroundProperty, "Theme.Color.ThirdBackground");

            // Initial layout: normal-layer buttons highlighted, and the Fn tip, sensor mode
            // controls and gesture choice hidden until btnFnMode_Click shows them.
            this.btnExtand.Visibility = Visibility.Hidden;
            this.btnTip.Visibility = Visibility.Hidden;
            this.SetFrontSideButtonState(true);

            this.lbSensorFnMode.Visibility = Visibility.Hidden;
            this.cmbbSensorFnMode.Visibility = Visibility.Hidden;
            this.spGestureShow.Visibility = Visibility.Hidden;

            // The radio buttons bind to the mode objects, so the objects' Mode setters and their
            // events are the single source of the selected mode.
            this.radioDefault.DataContext = this.fuctionMode;
            this.radioCustom.DataContext = this.fuctionMode;
            this.radioButton.DataContext = this.gestureShow;
            this.radioGesture.DataContext = this.gestureShow;

            // ------------------------------------------生成二级菜单------------------------------------
            this._kbdMenu = new MenuKeyboardTg(this._mainWindow, this._device);
            if (this._device as TgMouseV2 != null)
            {
                this._btnMenu = new MenuButtonTg(this._mainWindow, this._device);
            }
            else
            {
                this._btnMenu = new MenuButtonTg(this._mainWindow, this._device);
            }
            // Each menu receives the same main window and device, so they all edit
            // _device.CurrentButton, the key chosen in lvDistribution.
            this._dpiMenu = new MenuDpiTg(this._mainWindow, this._device);
            this._macroMenu = new MenuMacroTg(this._mainWindow, this._device);
            this._profileMenu = new MenuProfile(this._mainWindow, this._device);
            this._multiMediaMenu = new MenuMultiMedia(this._mainWindow, this._device);
            this._shortcutMenu = new MenuShortcut(this._mainWindow, this._device);
            this._digitizerMenu = new MenuDigitizer(this._mainWindow, this._device);
            // The detail column starts collapsed; it is widened to 174 or 350 only when a key and
            // a function are chosen.
            this.gdSub.ColumnDefinitions[0].Width = new GridLength(0);

            // Loads key functions from the device so that ObscKeyButtons holds the current
            // assignments before it is bound to the list.
            mouse.GetFunctionParam();
            this.lvDistribution.ItemsSource = this._device.ObscKeyButtons;

            // The product page and scroll height depend on DevType: 500 for a mouse and 400 for a
            // keyboard.
            if (this._device.DevType == DeviceType.Mouse)
            {
                this.pageProduct = new PageMouse(this._mainWindow, this._device);
                this.scvProduct.Height = 500;
            }
            else if (this._device.DevType == DeviceType.Keyboard)
            {
                this.pageProduct = new PageKeyboard(this._device);
                this.scvProduct.Height = 400;
            }
            // Starts the product picture in the normal layer, matching sel_fn_layer 0 and the
            // highlighted normal button.
            this.pageProduct.FnModeChanged(PageProduct.PAGE_MODE.Normal);
            this.frameProduct.Navigate(this.pageProduct);
            this._isMouseClickEnable = true;

            // 设置功能存在初始化模式
            this.fuctionMode.Mode = this.pageProduct.checkFunction() ? UserModeIndex.Custom : UserModeIndex.Default;

            // Called directly to start with the key settings column contracted to 0 and the expand
            // button visible.
            btnContract_Click(null, null);

            // ----------------------------------生成配置配置界面------------------------------
            _profileConfigPage = new PageProfileConfig(_mainWindow, this._device);
            this.framProfile.Navigate(_profileConfigPage);

            // ----------------------------------生成回报率初始化-----------------------------
            if (this._device as TgKeyboard != null)
            {
                TgKeyboard keyboard = (TgKeyboard)this._device;
                // Report-rate controls exist only for TgKeyboard devices with IsSupportReport; for
                // them the Default/Custom radios are moved left to make room.
                if (keyboard.IsSupportReport)
                {
                    this.lbReportRate.Visibility = Visibility.Visible;
                    this.cmbbxReportRate.Visibility = Visibility.Visible;
                    this.radioDefault.HorizontalAlignment = HorizontalAlignment.Left;
                    this.radioCustom.HorizontalAlignment = HorizontalAlignment.Left;
                    this.radioDefault.Margin = new Thickness(45, 0, 0, 0);
                    this.radioCustom.Margin = new Thickness(-120, 0, 0, 0);

                    // Each KeyboardReport pair maps a device rate code (Key) to a frequency
                    // (Value). The combo lists Value plus "Hz"; for example, a Value of 500 is
                    // shown as "500Hz".
                    List<string> strReport = new List<string>();
                    foreach (var item in keyboard.KeyboardReport)
                    {
                        strReport.Add(string.Format("{0}{1}", item.Value.ToString(), "Hz"));
                    }
                    this.cmbbxReportRate.ItemsSource = strReport;

                    byte usbSpeed = 0;
                    byte rate = 0;
                    // Reads the rate for sel_profile_id, whereas Loaded and ProfileSelectedChanged
                    // ask the device which profile is active; a matching entry is then selected
                    // with _isManual lowered.
                    bool ret = keyboard.HidDevice.GetDevicePollingRate((byte)this._device.sel_profile_id, ref usbSpeed, ref rate);
                    if (ret)
                    {
                        foreach (var item in keyboard.KeyboardReport)
                        {
                            if (item.Key == rate)
                            {
                                _isManual = false;
                                cmbbxReportRate.SelectedItem = string.Format("{0}Hz", item.Value);
                                _isManual = true;
                            }
                        }
                    }
                }
            }
        }
        
        // 滚动条滚轮
        private void ScvProduct_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Turns vertical wheel motion into horizontal scrolling: wheel up (positive Delta)
            // scrolls left by two lines, anything else scrolls right by two lines. Handled stops
            // the ScrollViewer's default vertical scroll.
            ScrollViewer scrollView = sender as ScrollViewer;
            if (e.Delta > 0)
            {
                scrollView.LineLeft();
                scrollView.LineLeft();
            }
            else
            {
                scrollView.LineRight();
                scrollView.LineRight();
            }
            e.Handled = true;
        }

        // 切换配置回调接口
        private void ProfileSelectedChanged(byte profileID, int selectedId, int oldId)
        {
            // Invoke marshals to the UI thread and waits, so the page is updated before the
            // profile-change callback returns.
            this.Dispatcher.Invoke(() =>
            {
                // 设置选项列表
                IInputDevice inputDevice = this._device as IInputDevice;
                inputDevice.GetFunctionParam();
                this.pageProduct.InitButtonInfo(this._device);

                // Recomputed from the newly loaded functions, then applied with the profile's
                // index so the comparison uses that profile rather than CurrentProfile.
                this.fuctionMode.Mode = this.pageProduct.checkFunction() ? UserModeIndex.Custom : UserModeIndex.Default;
                this.RaidoModeChanged(this.fuctionMode.Mode, selectedId);
                // Profile changes always return the page to the normal layer; this rebinds the
                // list, resets row heights and hides the Fn-only controls.
                this.btnNormalMode_Click(null, null);

                if (null != this._device as TgKeyboard)
                {
                    TgKeyboard keyboard = (TgKeyboard)this._device;
                    if (keyboard.IsSupportReport)
                    {
                        byte usbSpeed = 0;
                        byte rate = 0;
                        byte nProfileID = 0;
                        // This is the last step of the callback, so a failed read only skips the
                        // report-rate sync.
                        if (!keyboard.HidDevice.GetProfileActive(ref nProfileID))
                            return;

                        bool ret = keyboard.HidDevice.GetDevicePollingRate(nProfileID, ref usbSpeed, ref rate);
                        if (ret)
                        {
                            foreach (var item in keyboard.KeyboardReport)
                            {
                                if (item.Key == rate)
                                {
                                    _isManual = false;
                                    cmbbxReportRate.SelectedItem = string.Format("{0}Hz", item.Value);
                                    _isManual = true;
                                }
                            }
                        }
                    }
                }
            });
        }

        // 分配列表方式选择
        private void RaidoModeChanged(UserModeIndex mode)
        {
            // Handles the user's Default/Custom radio choice for the current profile. Default
            // restores the device defaults only if the profile differs from them; Custom calls
            // SetFunctionBackup only if the profile still equals the defaults. A mode that already
            // matches the profile writes nothing.
            IInputDevice device = this._device as IInputDevice;
            ProfileBase profile = this._device.CurrentProfile;
            if (mode == UserModeIndex.Default)
            {
                if (!profile.CompareKeyButtonParam(this._device.ProfileDefalut))
                {
                    this._device.SetFunctionDefault();
                    device.GetFunctionParam();
                    this.pageProduct.InitButtonInfo(this._device);

                    // Returns to the normal layer so the list and product page show the reloaded
                    // layer-0 functions.
                    btnNormalMode_Click(null, null);
                }
            }
            else
            {
                bool isDefault = profile.CompareKeyButtonParam(this._device.ProfileDefalut);
                if (isDefault)
                {
                    this._device.SetFunctionBackup();
                    device.GetFunctionParam();
                    this.pageProduct.InitButtonInfo(this._device);

                    btnNormalMode_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Profile-change version of the handler above. It compares the profile at selectedId
        /// instead of CurrentProfile and keeps the current layer, rebinding the list rather than
        /// switching layers.
        /// </summary>
        private void RaidoModeChanged(UserModeIndex mode, int selectedId)
        {
            IInputDevice device = this._device as IInputDevice;
            ProfileBase profile = _device.ObscProfiles[selectedId];
            if (mode == UserModeIndex.Default)
            {
                if (!profile.CompareKeyButtonParam(this._device.ProfileDefalut))
                {
                    this._device.SetFunctionDefault();
                    device.GetFunctionParam();

                    // Clearing ItemsSource before assigning the same collection makes the ListView
                    // rebuild its rows; assigning the same reference again would not change the
                    // property.
                    this.lvDistribution.ItemsSource = null;
                    this.lvDistribution.ItemsSource = this._device.sel_fn_layer == 0 ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons;

                    this.pageProduct.InitButtonInfo(this._device);
                }
            }
            else
            {
                bool isDefault = profile.CompareKeyButtonParam(this._device.ProfileDefalut);
                if (isDefault)
                {
                    this._device.SetFunctionBackup();
                    device.GetFunctionParam();

                    this.lvDistribution.ItemsSource = null;
                    this.lvDistribution.ItemsSource = this._device.sel_fn_layer == 0 ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons;

                    this.pageProduct.InitButtonInfo(this._device);
                }
            }
        }

        // 手势按键方式选择
        private void RaidoGestureShowChanged(GestureShowIndex mode)
        {
            // Only gesture-capable devices with a product page react: Button shows the Fn picture
            // and Gesture shows the gesture picture.
            if ((null != this._device as IGesture) && (null != this.pageProduct))
            {
                switch (mode)
                {
                    case GestureShowIndex.Button:
                        this.pageProduct.FnModeChanged(PageProduct.PAGE_MODE.Fn);
                        break;
                    case GestureShowIndex.Gesture:
                        this.pageProduct.FnModeChanged(PageProduct.PAGE_MODE.Gesture);
                        break;
                }
            }
        }

        // 设备配置按键点击事件
        private void KeyButton_Click(object sender, RoutedEventArgs e)
        {
            // The product button's Tag holds a key id. Its position in ObscKeyButtons becomes the
            // list selection, which runs LvDistribution_SelectionChanged. An id not in the list
            // leaves the selection unchanged.
            int keyId = Convert.ToInt32((sender as CheckBox).Tag);
            int index = 0;
            foreach (KeyButtonParamBase keyButton in this._device.ObscKeyButtons)
            {
                if (keyButton.KeyId == keyId)
                {
                    this.lvDistribution.SelectedIndex = index;
                    this.lvDistribution.ScrollIntoView(this.lvDistribution.SelectedItem);
                    break;
                }
                index++;
            }
        }

        // 配置列表分配栏
        private void CmbbDistribution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Filters the active layer's list by row height. With index 0 every row is 35 high;
            // with index 1 a row keeps 35 only if IsCustom, otherwise it is collapsed to 0.
            int index = (sender as ComboBox).SelectedIndex;
            if (index >= 0)
            {
                foreach (var item in this._device.sel_fn_layer == 0 ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons)
                {
                    item.ItemHight = index == 0 || item.IsCustom ? 35 : 0;
                }
            }
        }

        // 传感器模式设置
        private void CmbbSensorFnMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For gesture devices, stores the sensor Fn mode chosen in the combo and reshapes the
            // list to match.
            int index = (sender as ComboBox).SelectedIndex;
            if (index >= 0)
            {
                if (null != this._device as IGesture)
                {
                    // The gesture choice is shown only for mode index 3 in the Fn layer, and
                    // choosing it also sets Gesture display; any other case hides it and sets
                    // Button display.
                    if ((3 == index) && (1 == this._device.sel_fn_layer))
                    {
                        this.spGestureShow.Visibility = Visibility.Visible;
                        this.gestureShow.Mode = GestureShowIndex.Gesture;
                    }
                    else
                    {
                        this.spGestureShow.Visibility = Visibility.Hidden;
                        this.gestureShow.Mode = GestureShowIndex.Button;
                    }
                    foreach (var item in this.lvDistribution.ItemsSource)
                    {
                        KeyButtonParamBase keyItem = item as KeyButtonParamBase;
                        // Keys with ids 16 to 19 are collapsed unless index 3 is chosen. For
                        // example, index 2 gives those rows height 0 and every other row 36.
                        if (index != 3 && (keyItem.KeyId >= 16) && (keyItem.KeyId <= 19))
                        {
                            keyItem.ItemHight = 0;
                        }
                        else
                        {
                            keyItem.ItemHight = 36;
                        }
                    }
                    // Clears the key selection, because a selected row may just have been
                    // collapsed. The mode is then sent to the device as the combo index cast to a
                    // byte.
                    this.lvDistribution.SelectedIndex = -1;
                    ((TgMouse)this._device).SetSensorFnMode((byte)index);
                }
            }
        }

        // 设置 Default 鼠标按下事件
        public void LvDefault_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only while gdFrame is in grid column 0 and a function is selected. It opens the
            // detail column to 174 for the five direct-action items and to 350 (over 400 ms) for
            // items that have a detail menu.
            if (0 == Grid.GetColumn(this.gdFrame))
            {
                int index = this.lvBtnFunction.SelectedIndex;
                if (-1 != index)
                {
                    switch (index)
                    {
                        case (int)FunctionItem.DefaultMode:
                        case (int)FunctionItem.Led:
                        case (int)FunctionItem.Disable:
                        case (int)FunctionItem.Fn:
                        case (int)FunctionItem.AIButton:
                            AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 174, 200, new EventHandler(this.GridColumnWidthScale_Completed));
                            break;
                        default:
                            AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 350, 400, new EventHandler(this.GridColumnWidthScale_Completed));
                            break;
                    }
                }
            }
        }

        // 按键按钮列表横向排列栏
        private void LvDistribution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 clears the product highlight and collapses the detail column. Otherwise the
            // row becomes CurrentButton, its function is selected and the product picture
            // highlights the key.
            int index = (sender as ListView).SelectedIndex;
            if (-1 == index)
            {
                this.pageProduct.SetKeyButtonState(index);
                AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 0, 200, new EventHandler(this.GridColumnWidthScale_Completed));
            }
            else
            {
                // The highlight key id comes from the layer-0 list while CurrentButton comes from
                // the active layer at the same index, so both lists must share row order.
                int keyId = this._device.ObscKeyButtons[index].KeyId;

                this._device.CurrentButton = this._device.sel_fn_layer == 0 ? this._device.ObscKeyButtons[index] : this._device.ObscFnKeyButtons[index];
                // IconID doubles as the index of the key's function in lvBtnFunction. This
                // programmatic selection is ignored by LvBtnFunction_SelectionChanged unless the
                // mouse is over the list, so SetBtnFunctionItem is called explicitly.
                this.lvBtnFunction.SelectedIndex = this._device.CurrentButton.IconID;
                this.SetBtnFunctionItem(index, this._device.CurrentButton.IconID);

                this.pageProduct.SetKeyButtonState(keyId);

                // 如果支持手势设置配置的手势模式设置
                if (null != this._device as IGesture)
                {
                    // In the Fn layer of a gesture device, keys 16 to 19 switch the display to
                    // Gesture and any other key switches it to Button.
                    if (1 == this._device.sel_fn_layer)
                    {
                        this.gestureShow.Mode = this._device.CurrentButton.KeyId >= 16 && this._device.CurrentButton.KeyId <= 19 ? GestureShowIndex.Gesture : GestureShowIndex.Button;
                    }
                }
            }
        }

        // 按键功能更新
        private void KeyButtonFunctionChanged(KeyButtonParamBase paramNew, KeyButtonParamBase paramOld)
        {
            // Called after a new function has been stored for CurrentButton, either from the Set
            // methods below or through MenuBase.KeyButtonFunctionChanged. It updates the key's
            // custom flag, row height, the page's Default/Custom mode and the product picture.
            IInputDevice inputDevice = this._device as IInputDevice;
            int index = cmbbDistribution.SelectedIndex;

            // Compares against the default of the layer being edited.
            KeyButtonUnit defaultButton = inputDevice.GetKeyDefaultFunction(paramNew.KeyId, this._device.sel_fn_layer);
            // A key counts as custom when it differs from the default of the layer being edited;
            // any IsCustom value the caller set is replaced here.
            paramNew.IsCustom = !paramNew.Compare(defaultButton);

            this._device.CurrentButton.Copy(paramNew);
            // Row height follows the filter: with "all" (index 0) the row stays 36, and under the
            // custom filter a key reverted to its default collapses to 0.
            this._device.CurrentButton.ItemHight = (this._device.CurrentButton.IsCustom || index == 0) ? 36 : 0;

            // 更新基础配置
            if (this._device.CurrentButton.IsCustom)
            {
                this.fuctionMode.Mode = UserModeIndex.Custom;
            }
            else
            {
                // A custom key forces Custom mode. A non-custom key changes nothing while in
                // Custom mode. In Default mode both layers are scanned, and any custom key found
                // switches the mode to Custom.
                if (this.fuctionMode.Mode == UserModeIndex.Default)
                {
                    bool isDefault = true;
                    var keyButtons = this._device.ObscKeyButtons;
                    var functionButtons = this._device.ObscFnKeyButtons;
                    foreach (KeyButtonParamBase keyButton in keyButtons)
                    {
                        if (keyButton.IsCustom)
                        {
                            isDefault = false;
                            break;
                        }
                    }
                    foreach (KeyButtonParamBase keyButton in functionButtons)
                    {
                        if (isDefault)
                        {
                            if (keyButton.IsCustom)
                            {
                                isDefault = false;
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    this.fuctionMode.Mode = isDefault ? UserModeIndex.Default : UserModeIndex.Custom;
                }
            }

            // The product picture is refreshed last, after CurrentButton holds the new function.
            this.pageProduct.SetKeyButtonState(paramNew.KeyId);
            this.pageProduct.FunctionChanged(this._device.CurrentButton);
        }

        // 选项列表横向排列栏
        private void LvBtnFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView lvSender = sender as ListView;
            if (null != lvSender) 
            {
                // Only user selections, made with the mouse over the list, are handled; code that
                // sets SelectedIndex while the mouse is elsewhere does not reach
                // SetBtnFunctionItem.
                if(lvSender.IsMouseOver)
                {
                    int index = lvSender.SelectedIndex;
                    this.SetBtnFunctionItem(this.lvDistribution.SelectedIndex, index);
                }
            }
        }

        /// <summary>
        /// With no function selected, the detail column opens to 174. With no key selected nothing
        /// happens. The five direct-action items only open the column here and are applied on mouse
        /// release in LvMouseLeftButtonDownEvent; every other item opens its detail menu.
        /// </summary>
        private void SetBtnFunctionItem(int distriSel, int functionSel)
        {
            if (-1 == functionSel)
            {
                AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 174, 200, new EventHandler(this.GridColumnWidthScale_Completed));
            }
            else
            {
                if (-1 != distriSel)
                {
                    int keyId = this._device.ObscKeyButtons[this.lvDistribution.SelectedIndex].KeyId;
                    switch (functionSel)
                    {
                        case (int)FunctionItem.DefaultMode:
                        case (int)FunctionItem.Led:
                        case (int)FunctionItem.Disable:
                        case (int)FunctionItem.Fn:
                        case (int)FunctionItem.AIButton:
                            AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 174, 200, new EventHandler(this.GridColumnWidthScale_Completed));
                            break;
                        default:
                            this.SetDetailMenu(functionSel, keyId);
                            break;
                    }
                }
            }
        }

        // 设置子菜单
        private void SetDetailMenu(int id, int keyId)
        {
            // Direct actions are applied at once and leave detailManu null, so the frame gets an
            // empty MenuBase at width 174. Menu items open their cached menu at width 350.
            MenuBase detailManu = null;

            switch ((FunctionItem)id)
            {
                case FunctionItem.DefaultMode:
                    this.SetKeyButtonDefault();
                    break;
                case FunctionItem.Keboard:
                    detailManu = this._kbdMenu;
                    break;
                case FunctionItem.Mouse:
                    detailManu = this._btnMenu;
                    break;
                case FunctionItem.Dpi:
                    detailManu = this._dpiMenu;
                    break;
                case FunctionItem.Macro:
                    detailManu = this._macroMenu;
                    break;
                case FunctionItem.Led:
                    this.SetButtonSwitchLed();
                    break;
                case FunctionItem.Profile:
                    detailManu = this._profileMenu;
                    break;
                case FunctionItem.Media:
                    detailManu = this._multiMediaMenu;
                    break;
                case FunctionItem.Shortcut:
                    detailManu = this._shortcutMenu;
                    break;
                case FunctionItem.Disable:
                    this.SetButtonDisable();
                    break;
                case FunctionItem.Fn:
                    this.SetButtonFnFunction();
                    break;
                case FunctionItem.DigitizerTouch:
                    detailManu = this._digitizerMenu;
                    break;
                case FunctionItem.AIButton:
                    this.SetButtonAIFunction();
                    break;
                default:
                    break;
            }

            // ReLoad runs after navigation, on a menu instance reused for every key, so it is
            // called each time the menu is shown.
            if (null != detailManu)
            {
                AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 350, 400, new EventHandler(this.GridColumnWidthScale_Completed));
                frameDetailMenu.Navigate(detailManu);
                detailManu.ReLoad();
            }
            else
            {
                // Any id without a case here, such as 11 or 12, also ends in this branch and gets
                // the empty menu.
                AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 174, 200, new EventHandler(this.GridColumnWidthScale_Completed));
                this.frameDetailMenu.Navigate(new MenuBase());
            }
        }

        // 设置按键 Default
        private void SetKeyButtonDefault()
        {
            // Restores CurrentButton to the stored default for its layer. The default is rebuilt
            // as ButtonParam for a mouse or KeyParam for a keyboard; any other device type gets no
            // change.
            KeyButtonParamBase tempButton = null;
            KeyButtonParamBase paramOld = new KeyButtonParamBase(this._device);
            paramOld.Copy(this._device.CurrentButton);

            int index = this._device.sel_fn_layer;
            int keyId = this._device.CurrentButton.ID;
            // The bool asks for the Fn-layer default when sel_fn_layer is not 0.
            ProfileKeyButtonParam tempParam = this._device.ProfileDefalut.GetDefaultKeyButtonParam(keyId, index != 0);
            if (this._device.DevType == DeviceType.Mouse)
            {
                tempButton = new ButtonParam(keyId, tempParam.KeyId, tempParam.FunctionId, tempParam.Data, this._device, false, index != 0);
            }
            else if (this._device.DevType == DeviceType.Keyboard)
            {
                tempButton = new KeyParam(keyId, tempParam.KeyId, tempParam.FunctionId, tempParam.Data, this._device, false, index != 0);
            }
            if (tempButton != null)
            {
                // Nothing is written if the key already has its default, and the page is updated
                // only when SetKeyButtonFunction reports success.
                if (!tempButton.Compare(this._device.CurrentButton))
                {
                    if (this._device.SetKeyButtonFunction(tempButton,false))
                    {
                        this.KeyButtonFunctionChanged(tempButton, paramOld);
                    }
                }
            }
        }

        // 设置按键 Switch Lighting
        private void SetButtonSwitchLed()
        {
            // Builds a lighting-switch function for CurrentButton with five zero data bytes and
            // function id 30, and writes it only if it differs from the current one.
            KeyButtonParamBase paramNew = new KeyButtonParamBase(this._device);
            KeyButtonParamBase paramOld = new KeyButtonParamBase(this._device);
            paramOld.Copy(this._device.CurrentButton);

            paramNew.ID = this._device.CurrentButton.ID;
            paramNew.KeyId = this._device.CurrentButton.KeyId;
            // IsCustom set here is recomputed in KeyButtonFunctionChanged against the layer
            // default.
            paramNew.IsCustom = true;
            paramNew.Name = LangLibrary.Language.GetText(LangKey.SwitchLighting);
            paramNew.Data = new byte[5] { 0, 0, 0, 0, 0 };
            paramNew.FunctionId = 30;    // Lighting Switch

            if (!paramNew.Compare(this._device.CurrentButton))
            {
                if (this._device.SetKeyButtonFunction(paramNew,false))
                {
                    this.KeyButtonFunctionChanged(paramNew, paramOld);
                }
            }
        }

        // 设置按键 Disable
        private void SetButtonDisable()
        {
            // Assigns function id 0, named by GetKeyString(0), to CurrentButton, and writes it
            // only if it differs from the current function.
            KeyButtonParamBase paramNew = new KeyButtonParamBase(this._device);
            KeyButtonParamBase paramOld = new KeyButtonParamBase(this._device);
            paramOld.Copy(this._device.CurrentButton);

            paramNew.ID = this._device.CurrentButton.ID;
            paramNew.KeyId = this._device.CurrentButton.KeyId;
            paramNew.IsCustom = true;
            paramNew.Name = string.Format("{0}", (this._device as IInputDevice).GetKeyString(0));
            // Keeps the key's first five data bytes. Buffer.BlockCopy throws if either Data array
            // holds fewer than five bytes, so paramNew.Data must already be allocated by its
            // constructor.
            Buffer.BlockCopy(this._device.CurrentButton.Data, 0, paramNew.Data, 0, 5);
            paramNew.FunctionId = 0;

            if (!paramNew.Compare(this._device.CurrentButton))
            {
                if (this._device.SetKeyButtonFunction(paramNew,false))
                {
                    this.KeyButtonFunctionChanged(paramNew, paramOld);
                }
            }
        }

        // 设置按键 Fn外置按键
        private void SetButtonFnFunction()
        {
            // Makes CurrentButton the Fn key: function id 10, with data byte 0 chosen by device
            // type.
            KeyButtonParamBase paramNew = new KeyButtonParamBase(this._device);
            KeyButtonParamBase paramOld = new KeyButtonParamBase(this._device);
            paramOld.Copy(this._device.CurrentButton);

            paramNew.ID = this._device.CurrentButton.ID;
            paramNew.KeyId = this._device.CurrentButton.KeyId;
            paramNew.IsCustom = true;
            paramNew.Name = LangLibrary.Language.GetText(LangKey.FnExternButton);
            paramNew.Data = new byte[5] { 0, 0, 0, 0, 0 };
            // Mouse and keyboard use different data bytes; any other device type keeps all five
            // bytes at zero.
            if (this._device.DevType == DeviceType.Mouse)
            {
                paramNew.Data[0] = 77;
            }
            else if (this._device.DevType == DeviceType.Keyboard)
            {
                paramNew.Data[0] = 64;
            }
            paramNew.FunctionId = 10;    // FN

            if (!paramNew.Compare(this._device.CurrentButton))
            {
                if (this._device.SetKeyButtonFunction(paramNew,false))
                {
                    this.KeyButtonFunctionChanged(paramNew, paramOld);
                }
            }
        }

        // 设置按键 YPYL
        private void SetButtonAIFunction()
        {
            // Assigns function id 95 with the device's Ai_Website, keeping the key's first five
            // data bytes, and writes it only if the result differs from CurrentButton.
            KeyButtonParamBase paramNew = new KeyButtonParamBase(this._device);
            KeyButtonParamBase paramOld = new KeyButtonParamBase(this._device);
            paramOld.Copy(this._device.CurrentButton);

            paramNew.ID = this._device.CurrentButton.ID;
            paramNew.KeyId = this._device.CurrentButton.KeyId;
            paramNew.IsCustom = true;
            paramNew.Name = string.Format("{0}", (_device as IInputDevice).GetKeyString(0));
            Buffer.BlockCopy(this._device.CurrentButton.Data, 0, paramNew.Data, 0, 5);            
            // The chained assignment replaces the name set two lines above, so both Name and
            // Context end up holding Ai_Website.
            paramNew.Context = paramNew.Name = this._device.Ai_Website;
            paramNew.FunctionId = 95;    // AI

            if (!paramNew.Compare(this._device.CurrentButton))
            {
                if (this._device.SetKeyButtonFunction(paramNew,false))
                {
                    this.KeyButtonFunctionChanged(paramNew, paramOld);
                }
            }
        }

        // 按键设置的隐藏与显示按钮
        private void btnExtand_Click(object sender, RoutedEventArgs e)
        {
            // Opens the key settings column to 174 over 200 ms and hides the expand button;
            // btnContract_Click does the reverse.
            AnimationEffect.GridColumnWidthScale(this.gdMain.ColumnDefinitions[0], 174, 200, new EventHandler(this.GridColumnWidthScale_Completed));
            this.btnExtand.Visibility = Visibility.Hidden;
        }

        private void btnContract_Click(object sender, RoutedEventArgs e)
        {
            AnimationEffect.GridColumnWidthScale(this.gdMain.ColumnDefinitions[0], 0, 200, new EventHandler(this.GridColumnWidthScale_Completed));
            this.btnExtand.Visibility = Visibility.Visible;
        }

        // 隐藏栏动画的结束
        public void GridColumnWidthScale_Completed(object sender, EventArgs e)
        {
            // Completion handler for every column animation on this page. It detaches itself,
            // since each GridColumnWidthScale call passes a new handler, and writes the
            // animation's To value as the column's Width.
            ClockGroup clockGrp = sender as ClockGroup;
            if (null != clockGrp)
            {
                clockGrp.Completed -= this.GridColumnWidthScale_Completed;

                // Only the first child timeline is read, so each animation from AnimationEffect
                // must have its GridLengthAnimation first, with a ColumnDefinition as its
                // Storyboard target.
                GridLengthAnimation tempWidthAni = (GridLengthAnimation)clockGrp.Children[0].Timeline;
                ColumnDefinition temp = Storyboard.GetTarget(tempWidthAni) as ColumnDefinition;
                temp.Width = tempWidthAni.To;
            }
        }

        private void btnNormalMode_Click(object sender, RoutedEventArgs e)
        {
            // Switches to layer 0. Every list and height step below reads sel_fn_layer, so it must
            // be set first. ProfileSelectedChanged and RaidoModeChanged call this with null
            // arguments.
            this._device.sel_fn_layer = 0;
            this.btnTip.Visibility = Visibility.Hidden;
            ObservableCollection<FunctionItemData> functionItems = this.lvBtnFunction.ItemsSource as ObservableCollection<FunctionItemData>;
            if (null != functionItems)
            {
                // Re-enables the Fn item, which btnFnMode_Click disables.
                functionItems[(int)FunctionItem.Fn].IsEnabled = true;
            }

            this.gdFunctionConfig.Visibility = Visibility.Visible;
            this.SetFrontSideButtonState(true);

            if (null != this.pageProduct)
            {
                this.pageProduct.FnModeChanged(PageProduct.PAGE_MODE.Normal);
            }
            // Cleared first so the list rebuilds even if the same collection is assigned.
            this.lvDistribution.ItemsSource = null;
            this.lvDistribution.ItemsSource = this._device.sel_fn_layer == 0 ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons;

            int index = this.cmbbDistribution.SelectedIndex;
            foreach (var item in (this._device.sel_fn_layer == 0 ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons))
            {
                // Applies the current filter: with "all" every row is 36 high, and under the
                // custom filter only custom rows stay visible.
                item.ItemHight = item.IsCustom || index == 0 ? 36 : 0;
            }

            this.lbSensorFnMode.Visibility = Visibility.Hidden;
            this.cmbbSensorFnMode.Visibility = Visibility.Hidden;
            this.spGestureShow.Visibility = Visibility.Hidden;
            this.bdConfigArea.Visibility = Visibility.Visible;
        }

        private void btnFnMode_Click(object sender, RoutedEventArgs e)
        {
            // Switches to layer 1, shows the tip and hides the function config area. The product
            // picture shows gestures only when sensor mode 3 and Gesture display are both chosen,
            // and the Fn picture otherwise.
            this._device.sel_fn_layer = 1;
            this.btnTip.Visibility = Visibility.Visible;
            ObservableCollection<FunctionItemData> functionItems = this.lvBtnFunction.ItemsSource as ObservableCollection<FunctionItemData>;
            if (null != functionItems)
            {
                functionItems[(int)FunctionItem.Fn].IsEnabled = false;//不支持
            }

            this.SetFrontSideButtonState(false);
            this.gdFunctionConfig.Visibility = Visibility.Hidden;

            if (null != this.pageProduct)
            {
                if ((this.cmbbSensorFnMode.SelectedIndex == 3) && (this.gestureShow.Mode == GestureShowIndex.Gesture))
                {
                    this.pageProduct.FnModeChanged(PageProduct.PAGE_MODE.Gesture);
                }
                else
                {
                    this.pageProduct.FnModeChanged(PageProduct.PAGE_MODE.Fn);
                }
            }
            this.lvDistribution.ItemsSource = null;
            this.lvDistribution.ItemsSource = this._device.sel_fn_layer == 0 ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons;

            int index = this.cmbbDistribution.SelectedIndex;
            foreach (var item in (this._device.sel_fn_layer == 0 ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons))
            {
                item.ItemHight = item.IsCustom || index == 0 ? 36 : 0;
            }

            // Sensor mode controls and the config area are visible only for IGesture devices; the
            // gesture choice also needs sensor mode 3.
            this.lbSensorFnMode.Visibility = this.cmbbSensorFnMode.Visibility = (null != this._device as IGesture) ? Visibility.Visible : Visibility.Hidden;
            this.bdConfigArea.Visibility = this.lbSensorFnMode.Visibility;
            if (this.cmbbSensorFnMode.SelectedIndex == 3)
            {
                this.spGestureShow.Visibility = Visibility.Visible;
            }
            else
            {
                this.spGestureShow.Visibility = Visibility.Hidden;
            }
        }

        private void SetFrontSideButtonState(bool bFront)
        {
            // Highlights the active layer button with the theme colors and disables it, so only
            // the other layer's button can be clicked.
            if (bFront)
            {
                this.btnNormalMode.Background = new SolidColorBrush(Global.COLOR_THEME);
                this.btnNormalMode.Foreground = new SolidColorBrush(Global.COLOR_SECONDARY);
                this.btnFnMode.Background = new SolidColorBrush(Color.FromRgb(33, 33, 33));
                this.btnFnMode.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                this.btnNormalMode.IsEnabled = false;
                this.btnFnMode.IsEnabled = true;
            }
            else
            {
                this.btnNormalMode.Background = new SolidColorBrush(Color.FromRgb(33, 33, 33));
                this.btnNormalMode.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                this.btnFnMode.Background = new SolidColorBrush(Global.COLOR_THEME);
                this.btnFnMode.Foreground = new SolidColorBrush(Global.COLOR_SECONDARY);
                this.btnNormalMode.IsEnabled = true;
                this.btnFnMode.IsEnabled = false;
            }
        }

        /// <summary>
        /// Pointer position relative to the product frame at the last left-button press;
        /// UIElement_OnMouseMove measures its drag distance from this point.
        /// </summary>
        private Point _clickPoint = new Point(0, 0);
        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
            // Drag-to-scroll: while the left button is held, the horizontal offset moves by the
            // distance from the press point. For example, pressing at X 300 and moving to X 280
            // gives an offset of 20, which scrolls 20 further right.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // 鼠标左键按下状态下根据鼠标偏移量来拉去界面
                Frame temp = sender as Frame;
                double offset;
                Point point = e.MouseDevice.GetPosition(temp);
                offset = this._clickPoint.X - point.X;
                this.scvProduct.ScrollToHorizontalOffset(this.scvProduct.HorizontalOffset + offset);
            }
        }

        private void Content_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press point that UIElement_OnMouseMove measures drags from.
            this._clickPoint = e.GetPosition(sender as Frame);
        }

        private void Content_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void frameLedEffect_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void frameLedEffect_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// 更改回报率
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbbxReportRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writes the chosen report rate to the device's active profile, only when the change
            // came from the user (_isManual) and the device is a TgDeviceBase.
            string strRaptureRate = cmbbxReportRate.SelectedItem.ToString();
            TgDeviceBase dev = this._device as TgDeviceBase;
            if (null != dev && _isManual)
            {
                // Strips the unit and looks up the rate code: "500Hz" gives IndexOf('H') = 3,
                // "500", then 500, matched against each KeyboardReport Value. If no Value matches,
                // nReportRate stays 0.
                int i = strRaptureRate.IndexOf('H');
                strRaptureRate = strRaptureRate.Substring(0, i);
                int nValue = Int32.Parse(strRaptureRate);
                int nReportRate = 0;
                // The device is cast to TgKeyboard here, so only keyboards are expected to reach
                // this point.
                foreach (var item in (dev as TgKeyboard).KeyboardReport)
                {
                    if (item.Value == nValue)
                    {
                        nReportRate = item.Key;
                        break;
                    }
                }
                byte nProfileId = 0;
                // If the active profile cannot be read, nothing is sent.
                if (!dev.HidDevice.GetProfileActive(ref nProfileId))
                    return;
                dev.HidDevice.SetDevicePollingRate(nProfileId, 1, (byte)nReportRate);
            }
        }
        /// <summary>
        /// 更改回报率回调
        /// </summary>
        /// <param name="dpi"></param>
        /// <param name="dpiY"></param>
        public void ReportRateChanged(byte dpi, byte dpiY)
        {
        }
    }
}
