/*
 * Builds and maintains a mouse settings page: it turns the device's normal-layer and Fn-layer
 * button data into label parameters, places one checkbox per button on two canvases or four
 * direction grids, and colours them by theme and selection. InitButtonInfo rebuilds all of this
 * from ObscKeyButtons and ObscFnKeyButtons, while RefreshLabel only copies text and flags into
 * labels that already exist. FunctionChanged updates the label of the edited button and may mirror
 * it onto the Fn layer. CheckMouseLeftButton then locks a lone left-click button. SetUI chooses
 * the visible surfaces per mode, SetKeyButtonState marks one button as selected, and clicks and
 * hovers are forwarded to keyButtonClick, ButtonMouseEnter and ButtonMouseLeave.
 */
using System.Windows;
using UiLibrary;
using System.Collections.Generic;
using System.Windows.Controls;
using LangLibrary;
using System.Windows.Input;
using BelteTor;


namespace OEMDriver.Pages
{
    /// <summary>
    /// USB&2.4G页面
    /// </summary>
    public partial class PageMouse : PageProduct
    {
        /// <summary>
        /// Holds the gesture checkboxes. They sit in four separate grids rather than on one canvas,
        /// so SetKeyButtonState needs this list to reach them. It is cleared and refilled on every
        /// InitButtonInfo, so it only holds checkboxes of the current build.
        /// </summary>
        private List<CheckBox> listGestureCheckbox = new List<CheckBox>();

        public PageMouse(MainWindow mainWindow, DeviceBase device)
        {
            // InitializeComponent must run first because InitPage and InitButtonInfo write to XAML
            // elements such as imgProduct, cvButtons and the gesture grids.
            InitializeComponent();

            // InitPage reads _currentDevice, while InitButtonInfo is given the device directly, so
            // the device is passed to InitParam before either of them runs.
            InitParam(mainWindow, device);
            InitPage();
            InitButtonInfo(device);

            // The language subscription is added on Loaded and removed on Unloaded. Each load
            // therefore attaches the handler once, and a page that is unloaded stops receiving
            // language events.
            Loaded += PageMouse_Loaded;
            Unloaded += PageMouse_Unloaded;
        }

        private void PageMouse_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once on load so the page reflects the current language before the first change
            // event arrives.
            LanguageChanged();

            Global.LanguageChanged += LanguageChanged;
        }

        /// <summary>
        /// 页面销毁触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageMouse_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.LanguageChanged -= LanguageChanged;
        }

        /// <summary>
        /// 语言改变同时刷新
        /// </summary>
        private void LanguageChanged()
        {
        }

        private void ThemeChanged()
        {
            // Resets every normal-layer label to its theme colours. Custom labels keep the theme
            // accent colour; all others use white on dark or black on light.
            foreach (ButtonLabelParam btn in _currentDevice.ListLabelParams)
            {
                if (Global.theme.Mode == ThemeColorIndex.Dark)
                {
                    btn.FontColor = btn.IsCustom ? Global.COLOR_THEME.ToString() : Global.COLOR_WHITE.ToString();
                    btn.LineColor = "#848484";
                    btn.PointColor = btn.ToolTipForground = Global.COLOR_WHITE.ToString();
                    btn.ToolTipBackground = "#313131";
                }
                else
                {
                    btn.FontColor = btn.IsCustom ? Global.COLOR_THEME.ToString() : Global.COLOR_BLACK.ToString();
                    btn.LineColor = "#808080";
                    btn.PointColor = "#C0C0C0";
                    btn.ToolTipForground = Global.COLOR_BLACK.ToString();
                    btn.ToolTipBackground = "#F0F0F0";
                }
            }

            // Applies the same colours to the Fn-layer labels, so switching layers never shows
            // stale colours.
            foreach (ButtonLabelParam btn in _currentDevice.ListFnLabelParams)
            {
                if (Global.theme.Mode == ThemeColorIndex.Dark)
                {
                    btn.FontColor = btn.IsCustom ? Global.COLOR_THEME.ToString() : Global.COLOR_WHITE.ToString();
                    btn.LineColor = "#848484";
                    btn.PointColor = btn.ToolTipForground = Global.COLOR_WHITE.ToString();
                    btn.ToolTipBackground = "#313131";
                }
                else
                {
                    btn.FontColor = btn.IsCustom ? Global.COLOR_THEME.ToString() : Global.COLOR_BLACK.ToString();
                    btn.LineColor = "#808080";
                    btn.PointColor = "#C0C0C0";
                    btn.ToolTipForground = Global.COLOR_BLACK.ToString();
                    btn.ToolTipBackground = "#F0F0F0";
                }
            }

            // Runs after the recolouring because it may disable the lone left-click button, and
            // that state has to survive the reset above.
            CheckMouseLeftButton();
        }

        /// <summary>
        /// 初始化页面
        /// </summary>
        public void InitPage()
        {
            // The product image is shared by the button view and the gesture view.
            imgProduct.Source = _currentDevice.ProductImage;
            imgGesture.Source = _currentDevice.ProductImage;
        }

        #region 初始化按键信息
        /// <summary>
        /// 刷新普通模式按键信息（按键有自定义）
        /// </summary>
        public override void RefreshLabel<T>(T device)
        {
            // Only IMouse devices are handled; for any other device the method does nothing.
            DeviceBase deviceBase = device as DeviceBase;
            if (device is IMouse mouse)
            {
                // Copies the observable collections into new lists, since
                // ButtonParamToButtonLabelParam takes a List of the base type.
                var keyLabels = mouse.ButtonParamToButtonLabelParam(new List<KeyButtonParamBase>(deviceBase.ObscKeyButtons));
                var fnLabels = mouse.ButtonParamToButtonLabelParam(new List<KeyButtonParamBase>(deviceBase.ObscFnKeyButtons));
                // Matches labels by KeyId rather than by position, and copies only Content,
                // IsCustom and IsEnabled. Layout fields and colours of the existing labels stay
                // untouched, and if two new labels share a KeyId, the later one wins.
                foreach (ButtonLabelParam newLabel in keyLabels)
                {
                    foreach (var label in deviceBase.ListLabelParams)
                    {
                        if (newLabel.KeyId == label.KeyId)
                        {
                            label.Content = newLabel.Content;
                            label.IsCustom = newLabel.IsCustom;
                            label.IsEnabled = newLabel.IsEnabled;
                        }
                    }
                }

                foreach (ButtonLabelParam newLabel in fnLabels)
                {
                    foreach (var label in deviceBase.ListFnLabelParams)
                    {
                        if (newLabel.KeyId == label.KeyId)
                        {
                            label.Content = newLabel.Content;
                            label.IsCustom = newLabel.IsCustom;
                            label.IsEnabled = newLabel.IsEnabled;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 初始化按键信息
        /// </summary>
        public override void InitButtonInfo<T>(T device)
        {
            DeviceBase deviceBase = device as DeviceBase;

            if (device is IMouse mouse)
            {
                // The label lists are cleared and refilled in place rather than replaced, so
                // anything holding these collections sees the new items.
                deviceBase.ListLabelParams.Clear();
                foreach (ButtonLabelParam param in mouse.ButtonParamToButtonLabelParam(new List<KeyButtonParamBase>(deviceBase.ObscKeyButtons)))
                {
                    deviceBase.ListLabelParams.Add(param);
                }

                deviceBase.ListFnLabelParams.Clear();
                foreach (ButtonLabelParam param in mouse.ButtonParamToButtonLabelParam(new List<KeyButtonParamBase>(deviceBase.ObscFnKeyButtons)))
                {
                    deviceBase.ListFnLabelParams.Add(param);
                }

                // Called after both lists are filled, so it sees the complete normal and Fn label
                // sets.
                mouse.CheckButtonLabelParams();
            }

            // Every container is emptied before rebuilding; without this, repeated calls through
            // RefreshButtonInfo would stack duplicate checkboxes.
            cvButtons.Children.Clear();
            gdGestureLeft.Children.Clear();
            gdGestureUp.Children.Clear();
            gdGestureRight.Children.Clear();
            gdGestureDown.Children.Clear();
            listGestureCheckbox.Clear();

            // Index i pairs each label with the entry at the same position in ObscKeyButtons,
            // which supplies the checkbox Tag. Both lists come from the same source in the same
            // order.
            int count = deviceBase.ListLabelParams.Count;
            for (int i = 0; i < count; i++)
            {
                ButtonLabelParam param = deviceBase.ListLabelParams[i] as ButtonLabelParam;
                // Keys from CursorLeft to CursorDown are gesture directions. They get a fixed 200
                // by 50 checkbox in the matching direction grid instead of a positioned canvas
                // entry.
                if (param.KeyId >= (int)ButtonIndex.CursorLeft && param.KeyId <= (int)ButtonIndex.CursorDown)
                {
                    CheckBox chkb = new CheckBox();
                    chkb.DataContext = param;
                    chkb.Width = 200;
                    chkb.Height = 50;
                    chkb.HorizontalContentAlignment = param.TextAlign;
                    // Tag holds the key id that SetKeyButtonState later compares with the selected
                    // id.
                    chkb.Tag = deviceBase.ObscKeyButtons[i].KeyId;
                    chkb.IsEnabled = param.IsEnabled;
                    chkb.Click += Btn_Click;
                    chkb.MouseEnter += Chkb_MouseEnter;
                    chkb.MouseLeave += Chkb_MouseLeave;

                    if (param.KeyId == (int)ButtonIndex.CursorLeft)
                    {
                        chkb.Style = (Style)FindResource("GestureLeftLableStyle");
                        gdGestureLeft.Children.Add(chkb);
                    }
                    else if (param.KeyId == (int)ButtonIndex.CursorRight)
                    {
                        chkb.Style = (Style)FindResource("GestureRightLableStyle");
                        gdGestureRight.Children.Add(chkb);
                    }
                    else if (param.KeyId == (int)ButtonIndex.CursorUp)
                    {
                        chkb.Style = (Style)FindResource("GestureUpLableStyle");
                        gdGestureUp.Children.Add(chkb);
                    }
                    else if (param.KeyId == (int)ButtonIndex.CursorDown)
                    {
                        chkb.Style = (Style)FindResource("GestureDownLableStyle");
                        gdGestureDown.Children.Add(chkb);
                    }
                    // Gesture checkboxes are tracked here because they are not children of
                    // cvButtons.
                    listGestureCheckbox.Add(chkb);
                }
                else
                {
                    // Non-gesture keys are placed on cvButtons at the label's own Left and Top,
                    // with the label's own size.
                    CheckBox chkb = new CheckBox();
                    Style style = (Style)FindResource("ButtonLableStyle");
                    chkb.Style = style;
                    chkb.DataContext = param;
                    chkb.Width = param.Width;
                    chkb.Height = param.Height;
                    chkb.HorizontalContentAlignment = param.TextAlign;
                    chkb.Tag = deviceBase.ObscKeyButtons[i].KeyId;
                    chkb.IsEnabled = param.IsEnabled;
                    // A label with empty content is Hidden rather than Collapsed, so the checkbox
                    // still exists on the canvas but is not shown.
                    chkb.Visibility = "" == param.Content ? Visibility.Hidden : Visibility.Visible;
                    if (param.KeyId == (int)ButtonIndex.Keyboard)
                    {
                        // The Keyboard button is always marked disabled in the button data itself, not
                        // only on the checkbox.
                        deviceBase.ObscKeyButtons[i].IsEnabled = false;
                    }
                    chkb.Click += Btn_Click;
                    chkb.MouseEnter += Chkb_MouseEnter;   //新增鼠标进入按钮事件
                    chkb.MouseLeave += Chkb_MouseLeave;   //新增鼠标离开按钮事件
                    // Canvas coordinates come from the label data, so moving a button on the image
                    // means changing its Left and Top, not this code.
                    Canvas.SetLeft(chkb, param.Left);
                    Canvas.SetTop(chkb, param.Top);

                    cvButtons.Children.Add(chkb);
                }

            }

            cvFnButtons.Children.Clear();

            // The Fn layer skips gesture keys entirely, so cvFnButtons can hold fewer children
            // than ListFnLabelParams has entries.
            count = deviceBase.ListFnLabelParams.Count;
            for (int i = 0; i < count; i++)
            {
                ButtonLabelParam param = deviceBase.ListFnLabelParams[i] as ButtonLabelParam;
                if (param.KeyId < (int)ButtonIndex.CursorLeft || param.KeyId > (int)ButtonIndex.CursorDown)
                {
                    CheckBox chkb = new CheckBox();
                    Style style = (Style)FindResource("FnButtonLableStyle");
                    chkb.Style = style;
                    chkb.DataContext = param;
                    chkb.Width = param.Width;
                    chkb.Height = param.Height;
                    chkb.HorizontalContentAlignment = param.TextAlign;
                    // Tag comes from ObscFnKeyButtons at the same index, keeping Fn checkboxes
                    // comparable by key id in SetKeyButtonState.
                    chkb.Tag = deviceBase.ObscFnKeyButtons[i].KeyId;
                    chkb.IsEnabled = param.IsEnabled;
                    chkb.Visibility = "" == param.Content ? Visibility.Hidden : Visibility.Visible;
                    if (param.KeyId == (int)ButtonIndex.Keyboard)
                    {
                        // As on the normal layer, the Keyboard button is disabled in the Fn button
                        // data itself.
                        deviceBase.ObscFnKeyButtons[i].IsEnabled = false;
                    }
                    chkb.Click += Btn_Click;
                    chkb.MouseEnter += Chkb_MouseEnter;   //新增鼠标进入按钮事件
                    chkb.MouseLeave += Chkb_MouseLeave;   //新增鼠标离开按钮事件
                    Canvas.SetLeft(chkb, param.Left);
                    Canvas.SetTop(chkb, param.Top);

                    cvFnButtons.Children.Add(chkb);
                }
            }

            //一定要保留，不然鼠标左键off时，其它按钮是亮蓝字识图，
            //点击或拖动左右按钮才是正常的能正确显示
            ThemeChanged();
        }
        #endregion

        /// <summary>
        /// 刷新按键信息（刷新当前模式的按钮信息）
        /// </summary>
        public override void RefreshButtonInfo<T>(T device)
        {
            // No partial refresh exists here; the whole layout is rebuilt from the current device
            // data.
            InitButtonInfo(device);
        }

        /// <summary>
        /// 功能改变
        /// </summary>
        public override void FunctionChanged<T>(T t)
        {
            // param.ID is used as a position in both label lists, so it must be a valid index into
            // each of them.
            ButtonParam param = t as ButtonParam;
            ButtonLabelParam btnOrigin = _currentDevice.ListLabelParams[param.ID] as ButtonLabelParam; ;
            ButtonLabelParam btnFn = _currentDevice.ListFnLabelParams[param.ID] as ButtonLabelParam; ;
            // sel_fn_layer 0 selects the normal label and any other value selects the Fn label.
            ButtonLabelParam btn = _currentDevice.sel_fn_layer == 0 ? btnOrigin : btnFn;

            // Gesture keys have labels only on the normal layer, so they always update the normal
            // label and never copy ImgNormal.
            if (param.KeyId >= (int)ButtonIndex.CursorLeft && param.KeyId <= (int)ButtonIndex.CursorDown)
            {
                btn = _currentDevice.ListLabelParams[param.ID] as ButtonLabelParam;
            }
            else
            {
                btn.ImgNormal = param.ImgNormal;
            }

            #region 以下处理视觉功能
            btn.Content = param.Name;
            // The turbo badge is shown for the four turbo functions (button, cursor, key and
            // wheel) and hidden for all others.
            btn.ShowTurbo = param.FunctionId == (int)FunctionIndex.TurboButton || param.FunctionId == (int)FunctionIndex.TurboCursor //连发 || 特殊连发
                || param.FunctionId == (int)FunctionIndex.TurboKey || param.FunctionId == (int)FunctionIndex.TurboWheel  ? Visibility.Visible : Visibility.Hidden;
            // Tooltips are fetched in the current language each time a function changes.
            btn.ToolTipUnstorability = LangLibrary.Language.GetText(LangKey.MouseTip5);
            btn.ToolTipTurbo = LangLibrary.Language.GetText(LangKey.MouseTip18);
            btn.IsCustom = param.IsCustom;
            #endregion

            //fn模式设置为鼠标左左键时FN键自行改变导致其它功能失效(比如修改了手柄模式切换FN功能时修改为方向键1后普通模式切换到fn模式)
            if (_currentDevice.sel_fn_layer == 0)
            {
                // When a normal-layer key is set to the Fn-only vendor key, its Fn-layer
                // counterpart copies the normal label's text and image, is shown as custom and is
                // disabled. The Fn button data is given the same name and image so the two stay
                // consistent.
                if (param.FunctionId == (int)FunctionIndex.VendorKey && param.Data[0] == (int)VendorKeyIndex.FnMouseOnly) //fn键
                {
                    btnFn.IsEnabled = false;
                    btnFn.IsCustom = true;
                    btnFn.Content = btnOrigin.Content;
                    btnFn.ImgNormal = btnOrigin.ImgNormal;
                    btnFn.ShowCustomIcon = Visibility.Visible;
                    btnFn.IsEnabled = false;//fn禁用

                    //修改怎样FN功能按键信息
                    _currentDevice.ObscFnKeyButtons[param.ID].Name = btnOrigin.Content;
                    _currentDevice.ObscFnKeyButtons[param.ID].ImgNormal = btnOrigin.ImgNormal;
                }
                else
                {
                    //fn模式中普通按键功能
                    _currentDevice.ObscFnKeyButtons[param.ID].IsEnabled = true;//普通按键不是fn时重新设置是否可用属性(只更新通过设置Fn功能而修改的按键)
                    // Otherwise the Fn-layer label is enabled again and reloaded from the Fn
                    // button data. This undoes a mirror left by an earlier Fn-key assignment.
                    _currentDevice.ObscFnKeyButtons[param.ID].FunctionId = _currentDevice.ObscFnKeyButtons[param.ID].FunctionId;//强制更新全加锁
                    btnFn.IsEnabled = true;//普通按键是fn模式时重新设置是否可用属性
                    btnFn.ImgNormal = _currentDevice.ObscFnKeyButtons[param.ID].ImgNormal;
                    btnFn.Content = _currentDevice.ObscFnKeyButtons[param.ID].Name;
                    btnFn.ShowCustomIcon = _currentDevice.ObscFnKeyButtons[param.ID].IsCustom == true ? Visibility.Visible : Visibility.Hidden;
                    btnFn.IsCustom = _currentDevice.ObscFnKeyButtons[param.ID].IsCustom;//fn功能显示自定义样式序章
                }
            }

            // Checked after every change, because a remap may leave exactly one key as left click
            // or add a second one.
            CheckMouseLeftButton();
        }

        /// <summary>
        /// 检查设为鼠标左键的按键：只剩一个时禁用它，否则重新启用这些按键
        /// </summary>
        private void CheckMouseLeftButton()
        {
            // Collects normal-layer buttons mapped to mouse left click (function MouseButton with
            // Data[0] equal to LeftButton).
            List<KeyButtonParamBase> keyButtons = new List<KeyButtonParamBase>();
            foreach (var button in _currentDevice.ObscKeyButtons)
            {
                if (button.FunctionId == (int)FunctionIndex.MouseButton && button.Data[0] == (int)ButtonIndex.LeftButton) //键盘+鼠标左键
                {
                    keyButtons.Add(button);
                }
            }
            // With exactly one left-click button, that button is disabled in the data, on its
            // checkbox and on its label, so the last left click cannot be selected for remapping.
            // With zero or two or more, the else branch re-enables any left-click buttons.
            if (keyButtons.Count == 1) //找到并禁用它
            {
                // keyButtons[0].ID is used as the same index into ObscKeyButtons,
                // cvButtons.Children and ListLabelParams.
                _currentDevice.ObscKeyButtons[keyButtons[0].ID].IsEnabled = false;
                cvButtons.Children[keyButtons[0].ID].IsEnabled = false;
                _currentDevice.ListLabelParams[keyButtons[0].ID].IsEnabled = false;
            }
            else //重新启用设为鼠标左键的按键
            {
                // Counter i pairs each checkbox child of cvButtons with the ObscKeyButtons entry
                // at the same position; non-checkbox children are skipped without advancing it.
                // For example, if two buttons are left click, both end up enabled here; remapping
                // one of them makes the count 1, and the other is then locked.
                int i = 0;
                foreach (var item in cvButtons.Children)
                {
                    CheckBox chkb = item as CheckBox;
                    if (chkb == null) continue;
                    ButtonParam param = _currentDevice.ObscKeyButtons[i] as ButtonParam;
                    if (param != null && param.FunctionId == (int)FunctionIndex.MouseButton && param.Data[0] == (int)ButtonIndex.LeftButton)
                    {
                        chkb.IsEnabled = true;
                        param.IsEnabled = true;
                        if (chkb.IsChecked == false) { chkb.IsEnabled = true; }
                        _currentDevice.ListLabelParams[i].IsEnabled = true;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Fn模式改变
        /// </summary>
        public override void FnModeChanged(PAGE_MODE mode)
        {
            // The layout is switched first, then SetKeyButtonState is called with 0 so the
            // selection marks are redrawn for the newly visible surface.
            SetUI(mode);
            SetKeyButtonState(0);//取消选中
        }

        /// <summary>
        /// 设置不同模式下UI
        /// </summary>
        private void SetUI(PAGE_MODE mode)
        {
            // Modes other than these three leave the visibility untouched.
            switch (mode)
            {
                case PAGE_MODE.Normal:
                    gdFunction.Visibility      = Visibility.Visible;
                    cvButtons.Visibility       = Visibility.Visible;
                    cvFnButtons.Visibility     = Visibility.Hidden;
                    gdGesture.Visibility       = Visibility.Hidden;
                    gdMouse.Width = 450;
                    break;
                case PAGE_MODE.Fn:
                    gdFunction.Visibility      = Visibility.Visible;
                    cvButtons.Visibility       = Visibility.Hidden;
                    cvFnButtons.Visibility     = Visibility.Visible;
                    gdGesture.Visibility       = Visibility.Hidden;
                    gdMouse.Width = 450;
                    break;
                // Gesture mode hides the function panel, shows the gesture grids next to the Fn
                // canvas, and widens gdMouse from 450 to 650 to fit them.
                case PAGE_MODE.Gesture:
                    gdFunction.Visibility      = Visibility.Hidden;
                    cvButtons.Visibility       = Visibility.Hidden;
                    cvFnButtons.Visibility     = Visibility.Visible;
                    gdGesture.Visibility       = Visibility.Visible;
                    gdMouse.Width = 650;
                    break;
            }
        }

        /// <summary>
        /// 按键点击
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional call makes a click with no subscriber do nothing.
            keyButtonClick?.Invoke(sender, e);
        }

        /// <summary>
        /// 鼠标进入
        /// </summary>
        private void Chkb_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ButtonMouseEnter?.Invoke(sender, e);
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        private void Chkb_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ButtonMouseLeave?.Invoke(sender, e);
        }


        /// <summary>
        /// 设置按键状态
        /// </summary>
        public override void SetKeyButtonState(int id)
        {
            // Two passes: first the gesture checkboxes, then the canvas of the active layer. A
            // checkbox whose Tag equals id becomes the selected one.
            DeviceBase dev = _currentDevice;

            foreach (CheckBox chkb in listGestureCheckbox)
            {
                ButtonLabelParam param = chkb.DataContext as ButtonLabelParam;

                // The selected checkbox is checked and disabled, so clicking it again cannot
                // uncheck it. Every other checkbox is unchecked and gets its enabled state back
                // from its label.
                if ((int)chkb.Tag == id)
                {
                    chkb.IsChecked = true;
                    chkb.IsEnabled = false;
                    if (Global.theme.Mode == ThemeColorIndex.Dark)
                    {
                        param.FontColor = Global.COLOR_THEME.ToString();
                    }
                    else
                    {
                        param.FontColor = Global.COLOR_THEME.ToString();
                    }
                    // The direction image is refreshed for both selected and unselected gesture
                    // keys, so a previously selected one loses its checked image.
                    SetGestureImage(param, (ButtonIndex)id, Global.theme.Mode);
                }
                else
                {
                    chkb.IsChecked = false;
                    chkb.IsEnabled = param.IsEnabled; //还原按键禁用状态
                    if (Global.theme.Mode == ThemeColorIndex.Dark)
                    {
                        param.FontColor = param.IsCustom ? Global.COLOR_THEME.ToString() : Global.COLOR_WHITE.ToString();
                    }
                    else
                    {
                        param.FontColor = param.IsCustom ? Global.COLOR_THEME.ToString() : Global.COLOR_BLACK.ToString();
                    }
                    SetGestureImage(param, (ButtonIndex)chkb.Tag, Global.theme.Mode);
                }
            }

            // Only the canvas of the current layer is updated; the hidden layer keeps whatever
            // colours it had.
            Canvas cvButton = dev.sel_fn_layer == 0 ? cvButtons : cvFnButtons;
            foreach (var item in cvButton.Children)
            {
                CheckBox chkb = item as CheckBox;
                if (chkb != null)
                {
                    ButtonLabelParam param = chkb.DataContext as ButtonLabelParam;

                    if ((int)chkb.Tag == id)
                    {
                        chkb.IsChecked = true;
                        chkb.IsEnabled = false;
                        if (Global.theme.Mode == ThemeColorIndex.Dark)
                        {
                            param.FontColor = Global.COLOR_THEME.ToString();
                            // On the selected button, its leader line and point also take the
                            // accent colour.
                            param.LineColor = param.PointColor = Global.COLOR_THEME.ToString();
                        }
                        else
                        {
                            param.FontColor = Global.COLOR_THEME.ToString();
                            param.LineColor = param.PointColor = Global.COLOR_THEME.ToString();
                        }
                    }
                    else
                    {
                        chkb.IsChecked = false;
                        chkb.IsEnabled = param.IsEnabled; //还原按键禁用状态
                        if (Global.theme.Mode == ThemeColorIndex.Dark)
                        {
                            param.FontColor = param.IsCustom ? Global.COLOR_THEME.ToString() : Global.COLOR_WHITE.ToString();
                            // On the Fn layer, lines and points are the accent colour with an
                            // alpha prefix: 0x60 for dark lines, 0x80 for light lines and 0xA0 for
                            // points. For example, an accent of R=255, G=128, B=0 gives a dark
                            // line colour of #60FF8000 and a point colour of #A0FF8000.
                            param.LineColor = dev.sel_fn_layer == 0 ? "#848484" : $"#60{Global.COLOR_THEME.R:X2}{Global.COLOR_THEME.G:X2}{Global.COLOR_THEME.B:X2}";
                            param.PointColor = dev.sel_fn_layer == 0 ? Global.COLOR_WHITE.ToString() : $"#A0{Global.COLOR_THEME.R:X2}{Global.COLOR_THEME.G:X2}{Global.COLOR_THEME.B:X2}";
                        }
                        else
                        {
                            param.FontColor = param.IsCustom ? Global.COLOR_THEME.ToString() : Global.COLOR_BLACK.ToString();
                            param.LineColor = dev.sel_fn_layer == 0 ? "#808080" : $"#80{Global.COLOR_THEME.R:X2}{Global.COLOR_THEME.G:X2}{Global.COLOR_THEME.B:X2}";
                            param.PointColor = dev.sel_fn_layer == 0 ? Global.COLOR_BLACK.ToString() : $"#A0{Global.COLOR_THEME.R:X2}{Global.COLOR_THEME.G:X2}{Global.COLOR_THEME.B:X2}";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 设置手势按键图片
        /// </summary>
        public void SetGestureImage(ButtonLabelParam param, ButtonIndex id, ThemeColorIndex theme)
        {
            string str = "";
            // Only the four cursor directions get a name here.
            switch (id)
            {
                case ButtonIndex.CursorLeft:
                    str = "Left";
                    break;
                case ButtonIndex.CursorRight:
                    str = "Right";
                    break;
                case ButtonIndex.CursorUp:
                    str = "Up";
                    break;
                case ButtonIndex.CursorDown:
                    str = "Down";
                    break;
            }

            string themeColor;
            string checkColor;
            string hoverColor;
            // Only the normal image depends on the theme (White for dark, Gray for light); the
            // checked and hover images are Purple and Yellow in both themes.
            if (theme == ThemeColorIndex.Dark)
            {
                themeColor = "White";
                checkColor = "Purple";
                hoverColor = "Yellow";
            }
            else
            {
                themeColor = "Gray";
                checkColor = "Purple";
                hoverColor = "Yellow";
            }

            // For example, CursorUp in light mode gives /Images/Gesture/Up_Gray.png, Up_Purple.png
            // and Up_Yellow.png in the same folder.
            string normal = $"/Images/Gesture/{str}_{themeColor}.png";
            string check = $"/Images/Gesture/{str}_{checkColor}.png";
            string hover = $"/Images/Gesture/{str}_{hoverColor}.png";

            // The three paths are handed to the label, which carries the normal, checked and hover
            // images.
            param.SetGestureImage(normal, check, hover);
        }
    }
}
