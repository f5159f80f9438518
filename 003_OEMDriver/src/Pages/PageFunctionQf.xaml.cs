/*
 * Lets the user assign a function to each key or button of a mouse or keyboard. The key list
 * lvDistribution, the product picture page in frameProduct, the function list lvBtnFunction and
 * the detail menu in frameDetailMenu all work on one shared value, _device.CurrentButton. Choosing
 * a key, by picture click or list row, sets CurrentButton and preselects its function. Choosing a
 * function then either opens a detail menu page or applies the function at once through
 * _device.SetKeyButtonFunction, followed by KeyButtonFunctionChanged, which updates the row, the
 * Default/Custom radio and the picture. _device.sel_fn_layer picks the normal (0) or Fn (1) key
 * collection everywhere. Handlers are attached on Loaded and detached on Unloaded, and InitParam
 * must run before InitPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using BelteTor;
using LangLibrary;
using OEMDriver.Pages.FunctionMenu;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// PageFunctionQf.xaml 的交互逻辑
    /// </summary>
    public partial class PageFunctionQf : PageFunction
    {
        /// <summary>
        /// Holds the Default/Custom radio state. Both radio buttons bind to it, and while the page
        /// is loaded its RadioModeChanged event drives the one-argument RaidoModeChanged.
        /// </summary>
        UserMode fuctionMode = new UserMode();
        /// <summary>
        /// Cleared while the pointer is over a product button or a scrollbar and set again when it
        /// leaves. This way scvProduct_PreviewMouseDown only reacts to presses on empty product
        /// area.
        /// </summary>
        bool _isMouseClickEnable = true;
        /// <summary>
        /// Starts at 0xFF, meaning no language has been applied yet. LanguageChanged compares it
        /// with the current language id to choose between a light refresh and a full rebuild.
        /// </summary>
        LanguageIndex _langIndex = (LanguageIndex)0xFF;
        /// <summary>
        /// Detail menu pages are created once in InitPage and then reused. SetDetailMenu navigates
        /// frameDetailMenu to one of them and calls ReLoad so it shows the current button.
        /// </summary>
        MenuKeyboardQf _kbdMenu;
        MenuButton _btnMenu;
        MenuDpi _dpiMenu;
        MenuMacroJm _macroMenu;
        MenuProfile _profileMenu;
        MenuMultiMedia _multiMediaMenu;
        MenuShortcut _shortcutMenu;
        PageProfileConfig _profileConfigPage;
        /// <summary>
        /// Position of the last left press inside the product frame, used by UIElement_OnMouseMove
        /// as the reference for horizontal dragging.
        /// </summary>
        Point _clickPoint = new Point(0,0);
        /// <summary>
        /// Product picture page, PageMouse or PageKeyboard depending on device type. It highlights
        /// keys and raises the static click and hover events handled here.
        /// </summary>
        PageProduct pageProduct;
        /// <summary>
        /// Function list shown in lvBtnFunction. Item order must follow the FunctionItem values,
        /// because SelectedIndex is compared with those values in the switches and is assigned
        /// directly from a button's IconID.
        /// </summary>
        public ObservableCollection<FunctionItemData> listFuntionItem;

        /// <summary>
        /// InitParam runs first because InitPage reads _device and _mainWnd. Event handlers are
        /// attached only on Loaded so that Unloaded can detach them again.
        /// </summary>
        public PageFunctionQf(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();
            this.Loaded += PageFunction_Loaded;
            this.Unloaded += PageFunction_Unloaded;
        }

        /// <summary>
        /// Typed view of the window stored by InitParam; it yields null when that window is not a
        /// MainWindow.
        /// </summary>
        MainWindow _mainWindow
        {
            get
            {
                return _mainWnd as MainWindow;
            }
        }

        public ObservableCollection<MenuItemData> KeyFunctionItemData
        {
            get;
            set;
        }

        #region PageBase

        /// <summary>
        /// Several of these are static events (PageProduct, MenuBase, ScrollbarEventSetter,
        /// ListViewItemEventSetter, Global). Each one must be removed in PageFunction_Unloaded,
        /// otherwise the static event keeps this page referenced and keeps calling it after it has
        /// left the view.
        /// </summary>
        private void PageFunction_Loaded(object sender, RoutedEventArgs e)
        {
            PageProduct.keyButtonClick += KeyButton_Click;
            PageProduct.ButtonMouseEnter += Chkb_MouseEnter;
            PageProduct.ButtonMouseLeave += Chkb_MouseLeave;
            MenuBase.KeyButtonFunctionChanged += KeyButtonFunctionChanged;
            fuctionMode.RadioModeChanged += RaidoModeChanged;
            ScrollbarEventSetter.MouseEnter += Chkb_MouseEnter;
            ScrollbarEventSetter.MouseLeave += Chkb_MouseLeave;
            lvDistribution.SelectionChanged += LvDistribution_SelectionChanged;
            lvBtnFunction.SelectionChanged += LvBtnFunction_SelectionChanged;
            ListViewItemEventSetter.lvMouseButtonDownUpEvent += LvMouseLeftButtonDownEvent;
            frameDetailMenu.Navigating += FrameDetailMenu_Navigating;
            scvProduct.PreviewMouseWheel += ScvProduct_PreviewMouseWheel;
            _device.ProfileSelectedChanged += ProfileSelectedChanged;

            Global.LanguageChanged += LanguageChanged;
            // Runs at Loaded priority. The page goes invisible, then a 10 ms opacity animation to
            // 0.01 runs, and its completion calls FadeOutCompleted, which fades the page in and
            // fills it with device data.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
            {
                Opacity = 0;
                DoubleAnimation animation = new DoubleAnimation(0.01, new Duration(TimeSpan.FromMilliseconds(10))); ;
                animation.Completed += FadeOutCompleted;
                BeginAnimation(Page.OpacityProperty, animation);
            }));
        }

        /// <summary>
        /// Mirrors every subscription made in PageFunction_Loaded. The device event is removed only
        /// when _device is not null.
        /// </summary>
        private void PageFunction_Unloaded(object sender, RoutedEventArgs e)            
        {
            PageProduct.keyButtonClick -= KeyButton_Click;
            PageProduct.ButtonMouseEnter -= Chkb_MouseEnter;
            PageProduct.ButtonMouseLeave -= Chkb_MouseLeave;
            MenuBase.KeyButtonFunctionChanged -= KeyButtonFunctionChanged;
            fuctionMode.RadioModeChanged -= RaidoModeChanged;
            ScrollbarEventSetter.MouseEnter -= Chkb_MouseEnter;
            ScrollbarEventSetter.MouseLeave -= Chkb_MouseLeave;
            lvDistribution.SelectionChanged -= LvDistribution_SelectionChanged;
            lvBtnFunction.SelectionChanged -= LvBtnFunction_SelectionChanged;
            ListViewItemEventSetter.lvMouseButtonDownUpEvent -= LvMouseLeftButtonDownEvent;
            frameDetailMenu.Navigating -= FrameDetailMenu_Navigating;
            Global.LanguageChanged -= LanguageChanged;
            scvProduct.PreviewMouseWheel -= ScvProduct_PreviewMouseWheel;
            if (_device != null)
            {
                _device.ProfileSelectedChanged -= ProfileSelectedChanged;
            }
        }

        #endregion

        #region PageFunction

        /// <summary>
        /// 读实际的在LoadPage之前调用
        /// </summary>
        public override void PreInit()
        {
            Thread.Sleep(200);  // 让UI背景刷新
        }

        /// <summary>
        /// 页面载入事件，真实的初始化工作在此开始
        /// </summary>
        public override void LoadPage()
        {
        }

        /// <summary>
        /// Unsubscribes from the clock so it fires once per Loaded. It then starts a 250 ms fade to
        /// full opacity at Loaded priority and calls LanguageChanged to load the button data.
        /// </summary>
        private void FadeOutCompleted(object sender, EventArgs e)
        {
            (sender as AnimationClock).Completed -= FadeOutCompleted;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
            {
                DoubleAnimation animation = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(250)));
                BeginAnimation(Page.OpacityProperty, animation);
            }));
            LanguageChanged();
        }
        /// <summary>
        /// Cancels every navigation other than a new one, so back, forward and refresh cannot
        /// replace the detail menu chosen by SetDetailMenu.
        /// </summary>
        private void FrameDetailMenu_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (NavigationMode.New != e.NavigationMode)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Product buttons and scrollbars raise this pair on hover. While the pointer is over them,
        /// the empty-area click handling below is blocked.
        /// </summary>
        void Chkb_MouseEnter(object sender, MouseEventArgs e)
        {
            _isMouseClickEnable = false;
        }

        void Chkb_MouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseClickEnable = true;
        }

        /// <summary>
        /// A press on the product area outside any button clears the key selection and collapses
        /// the function column to zero width over 200 ms.
        /// </summary>
        void scvProduct_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_isMouseClickEnable)
            {
                lvDistribution.SelectedIndex = -1;
                AnimationEffect.GridColumnWidthScale(gdSub.ColumnDefinitions[0], 0, 200, GridColumnWidthScale_Completed);
            }
        }

        /// <summary>
        /// 切换语言后，改变页面语言，须实现
        /// </summary>
        public override void LanguageChanged()
        {
            // If the language id is unchanged, the existing parameters, labels and button info are
            // refreshed, and the key selection and function column are reset. Otherwise the new id
            // is stored and parameters and button info are rebuilt from the device. The first call
            // after construction takes the rebuild branch unless the current id equals 0xFF.
            IInputDevice inputDev = _device as IInputDevice;
            if (_langIndex == LangLibrary.Language.LangId)
            {
                inputDev.RefreshFunctionParam();
                pageProduct.RefreshLabel<DeviceBase>(_device);
                pageProduct.RefreshButtonInfo<DeviceBase>(_device);
                lvDistribution.SelectedIndex = -1;
                gdSub.ColumnDefinitions[0].Width = new GridLength(0);
            }
            else
            {
                _langIndex = LangLibrary.Language.LangId;
                inputDev.GetFunctionParam();  // 页面载入只更新并不送配置
                pageProduct.InitButtonInfo<DeviceBase>(_device);
            }
        }

        protected override void ThemeChanged()
        {
        }
        #endregion

        /// <summary>
        /// Builds the fixed parts of the page once: resource-bound texts and images, the filter and
        /// function lists, the detail menus, the product page and the profile page. It ends by
        /// choosing the initial radio mode and collapsing the left panel.
        /// </summary>
        private void InitPage()
        {
            IInputDevice inputDev = _device as IInputDevice;
            // 功能设置 & 按键设置
            if (_device.DevType == DeviceType.Mouse)
            {
                lbKeyConfig.SetResourceReference(Page.ContentProperty, "LangKey.ButtonSetting");
            }
            else
            {
                lbKeyConfig.SetResourceReference(Page.ContentProperty, "LangKey.KeySetting");
            }
            // 链接菜单项下拉列表
            cmbbDistribution.DataContext = this;
            // Filter entries: value 0 shows all keys, value 1 only customized ones.
            // CmbbDistribution_SelectionChanged, KeyButtonFunctionChanged and the two mode buttons
            // treat index 0 as "all".
            ObservableCollection<KeyValuePair<string, int>> ocKvp;
            if (_device.DevType == DeviceType.Mouse)
            {
                ocKvp = new ObservableCollection<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>("LangKey.AllButtons", 0), new KeyValuePair<string, int>("LangKey.CustomButtons", 1)
                };
            }
            else
            {
                ocKvp = new ObservableCollection<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>("LangKey.AllKeys", 0), new KeyValuePair<string, int>("LangKey.CustomKeys", 1)
                };

            }
            cmbbDistribution.ItemsSource = ocKvp;
            cmbbDistribution.SelectedIndex = 0;
            lvBtnFunction.DataContext = this;
            // The last argument is fixed per item, except for Dpi, where it follows
            // _device.IsSupportDpi.
            listFuntionItem = new ObservableCollection<FunctionItemData>()
            {
                new FunctionItemData((int)FunctionItem.DefaultMode, "LangKey.Default", "Theme.FuntionItem.Default.Normal", "Theme.FuntionItem.Default.Selected", true),
                new FunctionItemData((int)FunctionItem.Keboard, "LangKey.KeyboardFunction", "Theme.FuntionItem.KeyboardFunction.Normal", "Theme.FuntionItem.KeyboardFunction.Selected", true),
                new FunctionItemData((int)FunctionItem.Mouse, "LangKey.MouseFunction", "Theme.FuntionItem.MouseFunction.Normal", "Theme.FuntionItem.MouseFunction.Selected", true),
                new FunctionItemData((int)FunctionItem.Dpi, "LangKey.DpiSetting", "Theme.FuntionItem.Dpi.Normal", "Theme.FuntionItem.Dpi.Selected", _device != null && _device.IsSupportDpi),
                new FunctionItemData((int)FunctionItem.Macro, "LangKey.Macro", "Theme.FuntionItem.Macro.Normal", "Theme.FuntionItem.Macro.Selected", true),
                new FunctionItemData((int)FunctionItem.Led, "LangKey.SwitchLighting", "Theme.FuntionItem.Lighting.Normal", "Theme.FuntionItem.Lighting.Selected", false),
                new FunctionItemData((int)FunctionItem.Profile, "LangKey.SwitchProfile", "Theme.FuntionItem.Profile.Normal", "Theme.FuntionItem.Profile.Selected", false),
                new FunctionItemData((int)FunctionItem.Media, "LangKey.Multimedia", "Theme.FuntionItem.Multimedia.Normal", "Theme.FuntionItem.Multimedia.Selected", true),
                new FunctionItemData((int)FunctionItem.Shortcut, "LangKey.WindowsShortcut", "Theme.FuntionItem.WindowsShortcut.Normal", "Theme.FuntionItem.WindowsShortcut.Selected", true),
                new FunctionItemData((int)FunctionItem.Disable, "LangKey.Disable", "Theme.FuntionItem.Disable.Normal", "Theme.FuntionItem.Disable.Selected", true),
                new FunctionItemData((int)FunctionItem.Fn, "LangKey.FnExternButton", "Theme.FuntionItem.Fn.Normal", "Theme.FuntionItem.Fn.Selected", false),
                new FunctionItemData((int)FunctionItem.Program,"LangKey.LanchProgram","Theme.FuntionItem.Program.Normal","Theme.FuntionItem.Program.Selected",false),
                new FunctionItemData((int)FunctionItem.Text,"LangKey.TextFunction","Theme.FuntionItem.Text.Normal","Theme.FuntionItem.Text.Selected",false),
                new FunctionItemData((int)FunctionItem.DigitizerTouch,"LangKey.DigitizerTouch","Theme.FuntionItem.Digitizer.Normal","Theme.FuntionItem.Digitizer.Selected",false),
            };
            lvBtnFunction.ItemsSource = listFuntionItem; // 链接菜单功能列表
            // 接口文字绑定
            btnTip.SetResourceReference(FrameworkElement.ToolTipProperty, "LangKey.FnTip");
            lbDistribution.SetResourceReference(Page.ContentProperty, "LangKey.Assignment");
            lbProfile.SetResourceReference(Page.ContentProperty, "LangKey.Profiles");
            radioDefault.SetResourceReference(Page.ContentProperty, "LangKey.Default");
            radioCustom.SetResourceReference(Page.ContentProperty, "LangKey.Custom");
            btnNormalMode.SetResourceReference(Page.ContentProperty, "LangKey.StandardMode");
            btnFnMode.SetResourceReference(Page.ContentProperty, "LangKey.FnMode");

            lbDistribution.SetResourceReference(Page.ForegroundProperty, "Theme.Color.Foreground");
            lbKeyConfig.SetResourceReference(Page.ForegroundProperty, "Theme.Color.Foreground");
            lbProfile.SetResourceReference(Page.ForegroundProperty, "Theme.Color.Foreground");
            btnContract.SetResourceReference(ImageButton.NormalImageProperty, "Theme.Common.Contract.Normal");
            btnContract.SetResourceReference(ImageButton.HoverImageProperty, "Theme.Common.Contract.Hover");
            btnContract.SetResourceReference(ImageButton.PressedImageProperty, "Theme.Common.Contract.Normal");
            btnExtand.SetResourceReference(ImageButton.NormalImageProperty, "Theme.Common.Extand.Normal");
            btnExtand.SetResourceReference(ImageButton.HoverImageProperty, "Theme.Common.Extand.Hover");
            btnExtand.SetResourceReference(ImageButton.PressedImageProperty, "Theme.Common.Extand.Normal");
            // The left panel starts open, so the expand button stays hidden until
            // btnContract_Click at the end of InitPage closes the panel and shows it.
            btnExtand.Visibility = Visibility.Hidden;
            btnTip.Visibility = Visibility.Hidden;
            // The normal layer is active at start, so its button is disabled and the Fn button
            // enabled.
            SetFrontSideButtonState(true);
            radioDefault.DataContext = fuctionMode;
            radioCustom.DataContext = fuctionMode;

            // 功能菜单页
            _kbdMenu = new MenuKeyboardQf(_mainWindow, _device);
            _btnMenu = new MenuButtonJm(_mainWindow, _device);
            _dpiMenu = new MenuDpiJm(_mainWindow, _device);
            _macroMenu = new MenuMacroJm(_mainWindow, _device);
            _profileMenu = new MenuProfile(_mainWindow, _device);
            _multiMediaMenu = new MenuMultiMedia(_mainWindow, _device);
            _shortcutMenu = new MenuShortcut(_mainWindow, _device);

            // The function column starts collapsed and opens only after a key or function is
            // chosen.
            gdSub.ColumnDefinitions[0].Width = new GridLength(0);
            inputDev.GetFunctionParam();  // 获取鼠标参数并显示
            // The normal-layer key list is bound here. Both mode buttons and the two-argument
            // RaidoModeChanged rebind it when the layer or profile changes.
            lvDistribution.ItemsSource = _device.ObscKeyButtons; // 链接按键列表

            // The scroll viewer height is set per type: 500 for a mouse, 400 for a keyboard.
            if (_device.DevType == DeviceType.Mouse)
            {
                pageProduct = new PageMouse(_mainWindow, _device);
                scvProduct.Height = 500;
            }
            else if (_device.DevType == DeviceType.Keyboard)
            {
                pageProduct = new PageKeyboard(_device);
                scvProduct.Height = 400;
            }
            // The product page starts in normal mode, matching the disabled normal-mode button set
            // above.
            pageProduct.FnModeChanged(PageProduct.PAGE_MODE.Normal);
            frameProduct.Navigate(pageProduct);
            _isMouseClickEnable = true;

            _profileConfigPage = new PageProfileConfig(_mainWindow, _device);
            framProfile.Navigate(_profileConfigPage);

            // checkFunction picks the initial radio: true gives Default, false gives Custom. This
            // runs before Loaded, so RaidoModeChanged is not yet subscribed and no device write
            // follows.
            fuctionMode.Mode = pageProduct.checkFunction() ? UserModeIndex.Default : UserModeIndex.Custom;
            // Called with null arguments to collapse the left panel to zero width and show the
            // expand button.
            btnContract_Click(null, null);
        }


        /// <summary>
        /// Turns the vertical wheel into horizontal scrolling. A positive delta moves two lines
        /// left, and any other delta, including zero, moves two lines right. Marking the event
        /// handled stops the viewer's own vertical scroll.
        /// </summary>
        private void ScvProduct_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = sender as ScrollViewer;
            if (e.Delta > 0)
            {
                scv.LineLeft();
                scv.LineLeft();
            }
            else
            {
                scv.LineRight();
                scv.LineRight();
            }
            e.Handled = true;
        }
        // profile更改的处理
        private void ProfileSelectedChanged(byte profileID, int selectedId, int oldId)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                IInputDevice inputDev = _device as IInputDevice;
                inputDev.GetFunctionParam();
                pageProduct.InitButtonInfo<DeviceBase>(_device);

                fuctionMode.Mode = pageProduct.checkFunction() ? UserModeIndex.Default : UserModeIndex.Custom;
                // Uses the overload that checks the profile at selectedId in ObscProfiles, not
                // _device.CurrentProfile.
                RaidoModeChanged(fuctionMode.Mode, selectedId);

                btnNormalMode_Click(null, null);
            }));
        }
        // 设置功能改变的处理（上下切换）
        private void RaidoModeChanged(UserModeIndex mode)
        {
            IInputDevice inputDev = _device as IInputDevice;
            ProfileBase profile = _device.CurrentProfile;
            if (mode == UserModeIndex.Default)
            {
                if (!profile.CompareKeyButtonParam(_device.ProfileDefalut))
                {
                    _device.SetFunctionDefault();
                    inputDev.GetFunctionParam();
                    pageProduct.InitButtonInfo<DeviceBase>(_device);
                    btnNormalMode_Click(null, null);
                }
            }
            else
            {
                if (profile.CompareKeyButtonParam(_device.ProfileDefalut))
                {
                    _device.SetFunctionBackup();
                    inputDev.GetFunctionParam();
                    pageProduct.InitButtonInfo<DeviceBase>(_device);
                    btnNormalMode_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Same decision as the one-argument overload, but it compares the profile at selectedId.
        /// It keeps the current layer and rebinds the key list for that layer instead of switching
        /// to normal mode.
        /// </summary>
        private void RaidoModeChanged(UserModeIndex mode, int selectedId)
        {
            IInputDevice inputDev = _device as IInputDevice;
            ProfileBase selectedProfile = _device.ObscProfiles[selectedId];
            if (mode == UserModeIndex.Default)
            {
                if (!selectedProfile.CompareKeyButtonParam(_device.ProfileDefalut))
                {
                    _device.SetFunctionDefault();
                    inputDev.GetFunctionParam();
                    // ItemsSource is set to null first so the list view rebuilds its rows even
                    // when the same collection is assigned again.
                    lvDistribution.ItemsSource = null;
                    lvDistribution.ItemsSource = _device.sel_fn_layer == 0 ? _device.ObscKeyButtons : _device.ObscFnKeyButtons;
                    pageProduct.InitButtonInfo<DeviceBase>(_device);
                }
            }
            else
            {
                if (selectedProfile.CompareKeyButtonParam(_device.ProfileDefalut))
                {
                    _device.SetFunctionBackup();
                    inputDev.GetFunctionParam();
                    lvDistribution.ItemsSource = null;
                    lvDistribution.ItemsSource = _device.sel_fn_layer == 0 ? _device.ObscKeyButtons : _device.ObscFnKeyButtons;
                    pageProduct.InitButtonInfo<DeviceBase>(_device);
                }
            }
        }

        /// <summary>
        /// 产品图点击事件
        /// </summary>
        private void KeyButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked checkbox's Tag holds the key id. The first normal-layer entry with that
            // id is found, and its ID is used as the list index, so a button's ID must equal its
            // row position. A key that is not found leaves the selection as it is.
            CheckBox chkb = sender as CheckBox;
            int keyID = Convert.ToInt32(chkb.Tag);
            // 查找同一个id的按键，因为一个id设置Fn后可能对应两个按键Data
            var item = _device.ObscKeyButtons.FirstOrDefault(tmp => { return ((tmp.KeyId == keyID)); });
            if (item != null)
            {
                lvDistribution.SelectedIndex = item.ID;
                lvDistribution.ScrollIntoView(lvDistribution.SelectedItem);
            }
        }

        /// <summary>
        /// 改变下拉列表，列表中的按键设置项该变
        /// </summary>
        private void CmbbDistribution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Row height 35 shows a row and 0 hides it. Filter 0 shows every row of the active
            // layer; filter 1 shows only custom rows. A negative index changes nothing.
            int sel = (sender as ComboBox).SelectedIndex;
            if (sel >= 0)
            {
                foreach (var btn in _device.sel_fn_layer == 0 ? _device.ObscKeyButtons : _device.ObscFnKeyButtons)
                {
                    btn.ItemHight = sel == 0 || btn.IsCustom ? 35 : 0; // 0为选择全部按键，其他（筛选出来的）都是custom=1 
                }
            }
        }


        /// <summary>
        /// 调整左右排版（设置功能所在列的宽度）
        /// </summary>
        public void LvDefault_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only while gdFrame sits in grid column 0 and a function is selected. Directly
            // applied functions (Disable, DefaultMode, Led, Fn) open the column to 174 px over 200
            // ms. Any other function opens it to 350 px over 400 ms to make room for a detail
            // menu.
            if (0 == Grid.GetColumn(gdFrame))
            {
                int funcSel = lvBtnFunction.SelectedIndex;
                if (-1 != funcSel)
                {
                    switch (funcSel)
                    {
                        case (int)FunctionItem.Disable:
                        case (int)FunctionItem.DefaultMode:
                        case (int)FunctionItem.Led:
                        case (int)FunctionItem.Fn:
                            AnimationEffect.GridColumnWidthScale(gdSub.ColumnDefinitions[0], hasOneSubWidth, 200, GridColumnWidthScale_Completed);
                            break;
                        default:
                            AnimationEffect.GridColumnWidthScale(gdSub.ColumnDefinitions[0], hasTwoSubWidth, 400, GridColumnWidthScale_Completed);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// 按键设置选择按键回调 //////////////////////////////////
        /// </summary>
        private void LvDistribution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 clears the picture highlight and collapses the function column. Otherwise
            // CurrentButton is taken from the active layer's list, its IconID becomes the function
            // selection, and the picture highlights the key.
            int distributionSel = (sender as ListView).SelectedIndex;

            //按键设置选择全部按键时，取消按键选择和页面按键选择状态
            if (-1 == distributionSel)
            {
                pageProduct.SetKeyButtonState(distributionSel);
                AnimationEffect.GridColumnWidthScale(gdSub.ColumnDefinitions[0], 0, 200, GridColumnWidthScale_Completed);
            }
            else
            {
                // The key id for the highlight is read from the normal-layer list at the same
                // index.
                int keyId = _device.ObscKeyButtons[distributionSel].KeyId;
                _device.CurrentButton = _device.sel_fn_layer == 0 ? _device.ObscKeyButtons[distributionSel] : _device.ObscFnKeyButtons[distributionSel];
                    
                int funcSel = _device.CurrentButton.IconID;
                lvBtnFunction.SelectedIndex = funcSel; // 调用LvBtnFunction_SelectionChanged设置功能块
                // Called directly because LvBtnFunction_SelectionChanged ignores selections made
                // while the mouse is not over the function list.
                SetBtnFunctionItem(distributionSel, _device.CurrentButton.IconID);
                pageProduct.SetKeyButtonState((keyId));
            }
        }

        /// <summary>
        /// 设置功能点击回调 ///////////////////////////////////////
        /// </summary>
        private void KeyButtonFunctionChanged(KeyButtonParamBase paramNew, KeyButtonParamBase paramOld)
        {
            // Applies a finished function change to CurrentButton and the UI. It is raised by
            // MenuBase and also called by the Set... helpers here, but only after the device
            // accepted the write.
            int distributionSel = cmbbDistribution.SelectedIndex;
            _device.CurrentButton.Copy(paramNew);
            // Height 36 keeps the row visible. It is 0 only when filter 1 is active and the new
            // function is not custom, so the row drops out of the filtered list.
            _device.CurrentButton.ItemHight = _device.CurrentButton.IsCustom || distributionSel == 0 ? 36 : 0;
            
            // 功能模式切换
            if (_device.CurrentButton.IsCustom)
            {
                // Any custom button forces Custom mode.
                fuctionMode.Mode = UserModeIndex.Custom;
            }
            else if (fuctionMode.Mode == UserModeIndex.Custom)
            {
                // A return to a non-custom function switches to Default only if no button in
                // either layer is custom. Example: no custom normal keys but one custom Fn key
                // keeps Custom. In Default mode the radio is left unchanged.
                bool isAllDefault = true;

                foreach (var btn in _device.ObscKeyButtons)
                {
                    if (btn.IsCustom)
                    {
                        isAllDefault = false;
                        break;
                    }
                }
                foreach (var btn in _device.ObscFnKeyButtons)
                {
                    if (!isAllDefault) break;
                    if (btn.IsCustom)
                    {
                        isAllDefault = false;
                        break;
                    }
                }
                fuctionMode.Mode = isAllDefault ? UserModeIndex.Default : UserModeIndex.Custom;
            }

            // The picture is updated last, so it highlights the key by its id and redraws it with
            // the new function.
            this.pageProduct.SetKeyButtonState(paramNew.KeyId);
            this.pageProduct.FunctionChanged(_device.CurrentButton);
        }

        /// <summary>
        /// 功能区切换(DataTemplate里的ListView回调)
        /// </summary>
        public void LvMouseLeftButtonDownEvent(object sender, MouseButtonEventArgs e)
        {
            // A shared item style raises this for any list view, so it filters to lvBtnFunction.
            // SetBtnFunctionItem only widens the column for Disable, DefaultMode, Led and Fn, so
            // this button release, with a key selected, is what actually applies those four. With
            // no function selected, the column collapses.
            ListView lv = sender as ListView;
            if (null != lv && lv == lvBtnFunction)
            {
                int funcSel = lv.SelectedIndex;

                if (funcSel >= 0)  // 有选中菜单中的项
                {
                    if (lvDistribution.SelectedIndex >= 0) // 已选择按键
                    {
                        int keyId = _device.ObscKeyButtons[lvDistribution.SelectedIndex].KeyId;
                        if (e.ButtonState == MouseButtonState.Released)  // 鼠标按键放开
                        {
                            switch (funcSel)
                            {
                                case (int)FunctionItem.Disable:
                                case (int)FunctionItem.DefaultMode:
                                case (int)FunctionItem.Led:
                                case (int)FunctionItem.Fn:
                                    SetDetailMenu(funcSel, keyId);
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    AnimationEffect.GridColumnWidthScale(gdSub.ColumnDefinitions[0], 0, 200, GridColumnWidthScale_Completed);
                }
            }
        }

        /// <summary>
        /// 设置功能菜单项打开（鼠标右键功能打开）
        /// </summary>
        private void LvBtnFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The IsMouseOver check lets only user selections through. Selections made in code,
            // such as LvDistribution_SelectionChanged assigning SelectedIndex, are skipped.
            ListView lv = sender as ListView;
            if (null != lv && lv.IsMouseOver)
            {
                int funcSel = lv.SelectedIndex;
                SetBtnFunctionItem(lvDistribution.SelectedIndex,funcSel);
            }
        }
        /// <summary>
        /// 设置功能列表项的回调
        /// </summary>
        /// <param name="distriSel"></param>
        /// <param name="functionSel"></param>
        void SetBtnFunctionItem(int distriSel,int functionSel)
        {
            // With no function selected, the narrow column opens. With a key and a function that
            // has a detail menu, SetDetailMenu opens it and returns. The four directly applied
            // functions only open the narrow column. With no key selected, nothing happens.
            if (-1 == functionSel)  //  没有选中功能菜单中的项，打开功能菜单面板
            {
                AnimationEffect.GridColumnWidthScale(gdSub.ColumnDefinitions[0], hasOneSubWidth, 200, GridColumnWidthScale_Completed);
            }
            else   // 选中功能菜单中的项
            {
                if(-1 != distriSel)  // 选择了按键
                {
                    // The key id comes from the current list selection in the normal-layer
                    // collection.
                    int keyId = _device.ObscKeyButtons[lvDistribution.SelectedIndex].KeyId;
                    switch (functionSel)                  
                    {
                        case (int)FunctionItem.Disable:
                        case (int)FunctionItem.DefaultMode:
                        case (int)FunctionItem.Led:
                        case (int)FunctionItem.Fn:
                            break;
                        default:
                            SetDetailMenu(functionSel, keyId);
                            return;
                    }                    
                    AnimationEffect.GridColumnWidthScale(gdSub.ColumnDefinitions[0], hasOneSubWidth, 200, GridColumnWidthScale_Completed);
                }
            }
        }

        /// <summary>
        /// Maps a function index to a detail page or to an immediate action. A page widens the
        /// column to 350 px over 400 ms, navigates the detail frame and reloads the page. Actions
        /// and unmatched ids narrow it to 174 px and show an empty MenuBase.
        /// </summary>
        void SetDetailMenu(int id, int keyId)
        {
            MenuBase page = null;
            switch (id)
            {
                case (int)FunctionItem.DefaultMode:
                    {
                        SetKeyButtonDefault();
                    }
                    break;
                case (int)FunctionItem.Keboard:
                    {
                        page = _kbdMenu;
                    }
                    break;
                case (int)FunctionItem.Mouse:
                    {
                        page = _btnMenu;
                    }
                    break;
                case (int)FunctionItem.Dpi:
                    {
                        page = _dpiMenu;
                    }
                    break;
                case (int)FunctionItem.Macro:
                    {
                        page = _macroMenu;
                    }
                    break;
                case (int)FunctionItem.Led:
                    {
                        SetButtonSwitchLed();
                    }
                    break;
                case (int)FunctionItem.Profile:
                    {
                        page = _profileMenu;
                    }
                    break;
                case (int)FunctionItem.Media:
                    {
                        page = _multiMediaMenu;
                    }
                    break;
                case (int)FunctionItem.Shortcut:
                    {
                        page = _shortcutMenu;
                    }
                    break;
                case (int)FunctionItem.Disable:
                    {
                        SetButtonDisable();
                    }
                    break;
                case (int)FunctionItem.Fn:
                    {
                        SetButtonFnFunction();
                    }
                    break;
            }

            if (null != page)
            {
                AnimationEffect.GridColumnWidthScale(gdSub.ColumnDefinitions[0], hasTwoSubWidth, 400, GridColumnWidthScale_Completed);
                frameDetailMenu.Navigate(page);
                page.ReLoad();
            }
            else
            {
                AnimationEffect.GridColumnWidthScale(gdSub.ColumnDefinitions[0], hasOneSubWidth, 200, GridColumnWidthScale_Completed);
                frameDetailMenu.Navigate(new MenuBase());
            }
        }

        /// <summary>
        /// Builds the default parameter for CurrentButton in the active layer from ProfileDefalut:
        /// ButtonParam for a mouse, KeyParam for a keyboard. Other device types build nothing. No
        /// write happens if the result equals the current value, and KeyButtonFunctionChanged runs
        /// only when the device accepts the write.
        /// </summary>
        void SetKeyButtonDefault()
        {
            KeyButtonParamBase newParam = null;
            // The old value is copied before the write, so the change notification receives the
            // state from before.
            KeyButtonParamBase oldParam = new KeyButtonParamBase(_device);
            oldParam.Copy(_device.CurrentButton);

            int layer = _device.sel_fn_layer;
            int btnId = _device.CurrentButton.ID;
            ProfileKeyButtonParam btnParam = _device.ProfileDefalut.GetDefaultKeyButtonParam(btnId, layer != 0);
            if (_device.DevType == DeviceType.Mouse)
            {
                newParam = new ButtonParam(btnId, btnParam.KeyId, btnParam.FunctionId, btnParam.Data, _device, false, layer != 0);
            }
            else if (_device.DevType == DeviceType.Keyboard)
            {
                newParam = new KeyParam(btnId, btnParam.KeyId, btnParam.FunctionId, btnParam.Data, _device, false, layer != 0);
            }
            if (null != newParam)
            {
                if (!newParam.Compare(_device.CurrentButton))
                {
                    if (_device.SetKeyButtonFunction(newParam, false))
                    {
                        KeyButtonFunctionChanged(newParam, oldParam);
                    }
                }
            }
        }

        /// <summary>
        /// Assigns LightingMode with a zeroed five-byte data block, marked custom and named from
        /// LangKey.FnSwitchLecture. It follows the same compare, write and notify order as the
        /// other helpers.
        /// </summary>
        void SetButtonSwitchLed()
        {
            KeyButtonParamBase newParam = new KeyButtonParamBase(_device);
            KeyButtonParamBase oldParam = new KeyButtonParamBase(_device);
            oldParam.Copy(_device.CurrentButton);

            newParam.ID = _device.CurrentButton.ID;
            newParam.KeyId = _device.CurrentButton.KeyId;
            newParam.IsCustom = true;
            newParam.Name = LangLibrary.Language.GetText(LangKey.FnSwitchLecture);
            newParam.Data = new byte[5];

            newParam.FunctionId = (byte)FunctionIndex.LightingMode;  // 跟业务要功能ID标识
            if (!newParam.Compare(_device.CurrentButton))
            {
                if (_device.SetKeyButtonFunction(newParam, false))
                {
                    KeyButtonFunctionChanged(newParam, oldParam);
                }
            }
        }

        /// <summary>
        /// 设置禁用功能回调
        /// </summary>
        void SetButtonDisable()
        {
            // Assigns FunctionIndex.Off, marked custom and named from GetKeyString(0), while
            // keeping the current button's first five data bytes.
            KeyButtonParamBase newParam = new KeyButtonParamBase(_device);
            KeyButtonParamBase oldParam = new KeyButtonParamBase(_device);
            oldParam.Copy(_device.CurrentButton);

            newParam.ID = _device.CurrentButton.ID;
            newParam.KeyId = _device.CurrentButton.KeyId;
            newParam.IsCustom = true;
            newParam.Name = string.Format("{0}", (_device as IInputDevice).GetKeyString(0)); // 菜单项禁用信息
            // Buffer.BlockCopy throws unless both Data arrays hold at least five bytes, so
            // newParam.Data must already be allocated by its constructor.
            Buffer.BlockCopy(_device.CurrentButton.Data, 0, newParam.Data, 0, 5); // 复制原始8bit
            newParam.FunctionId = (byte)FunctionIndex.Off;  // 【0是无，控制器固件使用的内部时定义为0xFF】跟业务要功能ID标识
            if (!newParam.Compare(_device.CurrentButton))
            {
                if (_device.SetKeyButtonFunction(newParam, false))
                {
                    KeyButtonFunctionChanged(newParam, oldParam);
                }
            }
        }

        /// <summary>
        /// 设置Fn外挂功能回调
        /// </summary>
        void SetButtonFnFunction()
        {
            // Assigns VendorKey with a five-byte block whose first byte depends on device type.
            // The other bytes stay zero, and for other device types all five stay zero.
            KeyButtonParamBase newParam = new KeyButtonParamBase(_device);
            KeyButtonParamBase oldParam = new KeyButtonParamBase(_device);
            oldParam.Copy(_device.CurrentButton);

            newParam.ID = _device.CurrentButton.ID;
            newParam.KeyId = _device.CurrentButton.KeyId;
            newParam.IsCustom = true;
            newParam.Name = LangLibrary.Language.GetText(LangKey.FnMode);
            newParam.Data = new byte[5];
            if (_device.DevType == DeviceType.Mouse)
            {
                newParam.Data[0] = 0x4d; // 按键key值，数据含义看协议
            }
            else if (_device.DevType == DeviceType.Keyboard)
            {
                newParam.Data[0] = 0x40; // 按键key值，数据含义看协议
            }
            newParam.FunctionId = (byte)FunctionIndex.VendorKey;  // 【0是无，控制器固件使用的内部时定义为0xFF】跟业务要功能ID标识
            if (!newParam.Compare(_device.CurrentButton))
            {
                if (_device.SetKeyButtonFunction(newParam, false))
                {
                    KeyButtonFunctionChanged(newParam, oldParam);
                }
            }
        }
        /// <summary>
        /// 展开按钮
        /// </summary>
        private void btnExtand_Click(object sender, RoutedEventArgs e)
        {
            // Opens the left panel to 174 px over 200 ms and hides the expand button.
            // btnContract_Click does the reverse.
            AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[0], 174, 200, GridColumnWidthScale_Completed);
            btnExtand.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 收缩按钮
        /// </summary>
        private void btnContract_Click(object sender, RoutedEventArgs e)
        {
            AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[0], 0, 200, GridColumnWidthScale_Completed);
            btnExtand.Visibility = Visibility.Visible;
        }

        public void GridColumnWidthScale_Completed(object sender, EventArgs e)
        {
            // Completion handler shared by every column animation. It unsubscribes from the
            // finished clock group, then writes the animation's To value into the target column's
            // Width. It expects the group's first child to be a GridLengthAnimation aimed at a
            // ColumnDefinition. Senders that are not a ClockGroup are ignored.
            var sbanimation = sender as ClockGroup;
            if (null != sbanimation)
            {
                sbanimation.Completed -= GridColumnWidthScale_Completed;
                var aniGridLength = sbanimation.Children[0].Timeline as GridLengthAnimation;
                var column = Storyboard.GetTarget(aniGridLength) as ColumnDefinition;
                column.Width = aniGridLength.To;
            }
        }

        /// <summary>
        /// 普通模式配置
        /// </summary>
        private void btnNormalMode_Click(object sender, RoutedEventArgs e)
        {
            // Switches to layer 0, so later selections and writes use ObscKeyButtons. It also
            // shows the function configuration and puts the picture back in normal mode.
            _device.sel_fn_layer = 0;
            btnTip.Visibility = Visibility.Hidden;
            gdFunctionConfig.Visibility = Visibility.Visible;
            SetFrontSideButtonState(true);
            if (null != pageProduct)
            {
                pageProduct.FnModeChanged(PageProduct.PAGE_MODE.Normal);
            }
            lvDistribution.ItemsSource = null;
            lvDistribution.ItemsSource = _device.sel_fn_layer == 0 ? _device.ObscKeyButtons : _device.ObscFnKeyButtons;

            // 重新根据分配界面的选择刷新分配界面
            int sel = cmbbDistribution.SelectedIndex;
            foreach (var btn in _device.sel_fn_layer == 0 ? _device.ObscKeyButtons : _device.ObscFnKeyButtons)
            {
                btn.ItemHight = ((btn.IsCustom || sel == 0) ? 36 : 0); // 0为选择全部按键，其他（筛选出来的）都是custom=1
            }

            bdConfigArea.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fn模式配置
        /// </summary>
        private void btnFnMode_Click(object sender, RoutedEventArgs e)
        {
            // Switches to layer 1, so later selections and writes use ObscFnKeyButtons. It shows
            // the tip button and hides the function configuration grid.
            _device.sel_fn_layer = 1;
            btnTip.Visibility = Visibility.Visible;
            SetFrontSideButtonState( false);
            gdFunctionConfig.Visibility = Visibility.Hidden;
            
            lvDistribution.ItemsSource = null;
            lvDistribution.ItemsSource = _device.sel_fn_layer == 0 ? _device.ObscKeyButtons : _device.ObscFnKeyButtons;

            // 重新根据分配界面的选择刷新分配界面
            int sel = cmbbDistribution.SelectedIndex;
            foreach (var btn in _device.sel_fn_layer == 0 ? _device.ObscKeyButtons : _device.ObscFnKeyButtons)
            {
                btn.ItemHight = ((btn.IsCustom || sel == 0) ? 36 : 0); // 0为选择全部按键，其他（筛选出来的）都是custom=1
            }

            // In Fn mode the configuration area is shown only for devices implementing IGesture;
            // normal mode always shows it.
            bdConfigArea.Visibility = (_device is IGesture ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Disables the button of the active layer, so only the other layer can be chosen.
        /// </summary>
        void SetFrontSideButtonState(bool bFront)
        {
            if (bFront)
            {
                btnNormalMode.IsEnabled = false;
                btnFnMode.IsEnabled = true;
            }
            else
            {
                btnNormalMode.IsEnabled = true;
                btnFnMode.IsEnabled = false;
            }
        }

        /// <summary>
        /// 产品界面移到左右滚动
        /// </summary>
        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
            // Drag to scroll. While the left button is held, each move adds the distance from the
            // press point to the pointer to the horizontal offset. Example: press at x=300 and
            // pointer at x=250 adds 50 px on that move event.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var con = sender as Frame;
                Point currentPoint = e.MouseDevice.GetPosition(con);
                double x = _clickPoint.X - currentPoint.X;
                scvProduct.ScrollToHorizontalOffset(scvProduct.HorizontalOffset + x);
            }
        }

        private void Content_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stores the press position in the frame's coordinates as the reference for
            // UIElement_OnMouseMove.
            _clickPoint = e.GetPosition(sender as Frame);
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
        /// Function column widths: one sub panel (function list only) or two (function list plus
        /// detail menu).
        /// </summary>
        const int hasOneSubWidth = 174;
        const int hasTwoSubWidth = 350;
    }
}
