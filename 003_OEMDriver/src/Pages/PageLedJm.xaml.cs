/*
 * Drives a WPF page that edits the LED lighting of a mouse or keyboard, one region at a time, for
 * the device's current profile. InitPage builds the controls once in the constructor: region
 * buttons, region sub-pages, effect preview, color mode combo box, preset swatches and color
 * picker. The Loaded handler then fills those controls from the profile and hooks events, and
 * Unloaded removes most of those hooks. Swatch, picker, custom-button and combo-box actions funnel
 * through ColorChanged and ColorSelectedModeChanged, which edit _obscCustomColor, the working
 * color list of the region in _currentRegionId. SaveColorToDevice then copies that list into the
 * profile's ColorList bytes and sends the effect through SetLedEffect. _currentColorId picks one
 * entry of that list and _currenCustomButton is its highlighted button, so every rebuild of the
 * buttons has to be followed by re-highlighting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelteTor;
using LangLibrary;
using OEMDriver.Pages.PageModule;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// PageLedJm.xaml 的交互逻辑
    /// </summary>
    public partial class PageLedJm : PageLed
    {
        /// <summary>
        /// LedType codes compared against RegionList entries. Static regions only get
        /// SetLedEffectByProfile and a collapsed color column. Glowing regions get the color list,
        /// the mode combo box and the picker. Regions of any other type fall through every LedType
        /// branch below unchanged.
        /// </summary>
        const int LedTypeStatic = 1;
        const int LedTypeGlowing = 3;

        /// <summary>
        /// Pointer position recorded when the left button is pressed over the effect frame;
        /// UIElement_OnMouseMove scrolls by the distance from this point.
        /// </summary>
        Point _clickPoint = new Point(0, 0);
        /// <summary>
        /// Custom color button currently highlighted as the selected color. PickColorChanged paints
        /// its background as a live preview, so it is reset to null whenever the buttons are
        /// cleared or rebuilt, and SetCustomColorButtonState finds it again; while it is null,
        /// previews do nothing.
        /// </summary>
        Button _currenCustomButton = null;
        object _lockLedColor = new object();

        /// <summary>
        /// Controls are built here, but their values are filled and most events attached only in
        /// the Loaded handler. InitParam runs first with the window and device, and InitPage then
        /// reads _device, _currentLed and _currentProfile.
        /// </summary>
        public PageLedJm(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();

            Loaded += PageLed_Loaded;
            Unloaded += PageLed_Unloaded;
        }

        /// <summary>
        /// Returns null when the base window reference is not a MainWindow.
        /// </summary>
        private MainWindow _mainWindow
        {
            get { return this._mainWnd as MainWindow; }
        }

        private void PageLed_Loaded(object sender, RoutedEventArgs e)
        {
            // Reference width for scaling the effect preview: zoom is ActualWidth divided by this,
            // so a page 1387.5 wide gives 1387.5 / 1110 = 1.25.
            _normalWidth = 1110;
            // Values are pushed into the controls before the change handlers below are attached.
            SetAllController();

            SizeChanged += PageLed_SizeChanged;
            _device.ProfileSelectedChanged += ProfileSelectedChanged;

            PageLedRegion.LedEffectChanged += LedEffectChaged;
            cmbbColorMode.SelectionChanged += CmbbColorMode_SelectionChanged;
            scvLedEffect.PreviewMouseWheel += ScvLedEffect_PreviewMouseWheel;

            LedInterface.SetVirtualLedEffect += _pageLedEffect.SetVirtualLedEffect;

            frameLedEffect.MouseDown += GdDevice_MouseDown;

            // Sets the disabled-overlay row height at once, without the animation used for later
            // changes.
            PerformanceChanged(false);

            // The background thread only hands the zoom back to the UI thread with
            // Dispatcher.Invoke; since the UI thread is still inside this Loaded handler, the zoom
            // runs only after the handler returns.
            new Thread(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    double zoomRate = this.ActualWidth / _normalWidth;
                    PageLedEffect pageLedEffect = this.frameLedEffect.Content as PageLedEffect;
                    if (pageLedEffect != null)
                    {
                        pageLedEffect.Zoom(zoomRate);
                    }
                });
            })
            { IsBackground = true }.Start();
        }

        private void PageLed_Unloaded(object sender, RoutedEventArgs e)
        {
            // The profile-change handler is detached only while this page's device is still
            // Global.CurrDevice; otherwise it stays attached.
            if (Global.CurrDevice == _device)
            {
                _device.ProfileSelectedChanged -= ProfileSelectedChanged;
            }

            SizeChanged -= PageLed_SizeChanged;

            PageLedRegion.LedEffectChanged -= LedEffectChaged;
            cmbbColorMode.SelectionChanged -= CmbbColorMode_SelectionChanged;
            scvLedEffect.PreviewMouseWheel -= ScvLedEffect_PreviewMouseWheel;

            frameLedEffect.MouseDown -= GdDevice_MouseDown;
        }

        private void PageLed_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Rescales the effect preview on every resize with the same ActualWidth / _normalWidth
            // ratio used on load; nothing happens if the frame does not hold a PageLedEffect.
            double zoomRate = this.ActualWidth / _normalWidth;
            PageLedEffect pageLedEffect = this.frameLedEffect.Content as PageLedEffect;

            if (pageLedEffect != null)
            {
                pageLedEffect.Zoom(zoomRate);
            }
        }

        private void GdDevice_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere on the effect preview collapses the color column.
            HideCustomColorParam();
        }

        private void InitPage()
        {
            cmbbProfile.DataContext = _device;
            cmbbColorMode.DataContext = this;

            // Index 0 is random and index 1 is custom. The code casts SelectedIndex to and from
            // ColorSelecteMode, so this order has to match that enum.
            ObservableCollection<KeyValuePair<string, int>> colorMode = new ObservableCollection<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("LangKey.RandomColor", 0),
                new KeyValuePair<string, int>("LangKey.CustomColor", 1)
            };

            cmbbColorMode.ItemsSource = colorMode;

            btnExtand.SetResourceReference(ImageButton.NormalImageProperty, "Theme.Common.Contract.Normal");
            btnExtand.SetResourceReference(ImageButton.HoverImageProperty, "Theme.Common.Contract.Hover");
            btnExtand.SetResourceReference(ImageButton.PressedImageProperty, "Theme.Common.Contract.Normal");

            // Creates one PageLedRegionJm and one tab button per region, both keyed by the
            // position i; the button's Tag keeps that position for RegionBtn_Click.
            int regionCount = _currentLed.RegionList.Count;
            this._pageRegions = new PageLedRegionJm[regionCount];
            for (int i = 0; i < regionCount; ++i)
            {
                _pageRegions[i] = new PageLedRegionJm(_mainWindow, _device, this, i);

                Button btn = new Button();
                btn.Style = (Style)FindResource("LedRegionButtonStyle");
                btn.SetResourceReference(Button.ContentProperty, LangLibrary.Language.GetKeyString((LangKey)(_currentLed.RegionList[i].NameId)));
                btn.SetResourceReference(Button.ForegroundProperty, "Theme.Color.FontColor");
                btn.SetResourceReference(Button.BorderBrushProperty, "Theme.Color.Foreground");
                // A single region gets a wider button: 160 instead of 120.
                btn.Width = regionCount == 1 ? 160 : 120;
                btn.Height = 30;
                btn.Tag = i;
                // A disabled button marks the selected region; region 0 starts selected and is the
                // one shown in frameRegion below.
                btn.IsEnabled = (i == 0) ? false : true;
                btn.Click += RegionBtn_Click;
                this.spRegion.Children.Add(btn);
            }
            this.frameRegion.Navigate(_pageRegions[0]);

            if (_device.DevType == DeviceType.Mouse)
            {
                // Front/side switching is offered only when the side-off image, side mask and side
                // LED path are all present.
                bool canUseSideLed = _currentLed.ImgSideLedOff != null && _currentLed.ImgSideMask != null && _currentLed.LedPathDataSide != null;
                InitFrontSideButtonState(canUseSideLed);
                // Both mice and keyboards use PageKeyboardLedStatic as the effect preview; for any
                // other device type _pageLedEffect is not assigned here.
                _pageLedEffect = new Keyboard.PageKeyboardLedStatic(_mainWindow, _device);
            }
            else if (_device.DevType == DeviceType.Keyboard)
            {
                InitFrontSideButtonState(false);

                _pageLedEffect = new Keyboard.PageKeyboardLedStatic(_mainWindow, _device);
            }
            frameLedEffect.Navigate(_pageLedEffect);

            // Each pass overwrites _obscCustomColor, so after the loop it holds the colors of the
            // last entry in LedParams.
            foreach (ProfileLedParam param in _currentProfile.LedParams)
            {
                this._obscCustomColor = ColorByteToCollection(param.ColorList);
            }

            // The picker starts on the theme color when that list is empty, otherwise on its first
            // color.
            if (_obscCustomColor.Count == 0)
            {
                CurrentColor = Global.COLOR_THEME;
            }
            else
            {
                CurrentColor = _obscCustomColor[0];
            }


            // PickColorChanged receives live previews and only repaints the selected button.
            // PickColorComfirm receives the committed color and writes it to the profile and the
            // device.
            _pageColorPicker = new PageColorPicker(_mainWindow, CurrentColor, this.PickColorChanged, this.PickColorComfirm);
            this.frameColorPicker.Navigate(_pageColorPicker);

            wpColor.ItemWidth = 36;
            wpColor.ItemHeight = 32;

            Color[] colors = new Color[] { 
                Color.FromRgb(0xff, 0x0, 0x0),
                Color.FromRgb(0xff,0x80,0x00),
                Color.FromRgb(0xFF,0xFF,0x00),
                Color.FromRgb(0x00,0xFF,0x00),
                Color.FromRgb(0x00,0xFF,0xFF),
                Color.FromRgb(0x00,0x00,0xFF),
                Color.FromRgb(0xFF,0x00,0xFF),
                Color.FromRgb(0xFF,0xFF,0xFF)};

            // Eight preset swatches numbered 1 to 8; clicking one sends its background color to
            // ColorChanged as ClickColorBlock.
            for (int i = 0; i < colors.Length; i++)
            {
                Button btnColorBlock = new Button();
                btnColorBlock.Width = 18;
                btnColorBlock.Height = 18;
                btnColorBlock.Content = string.Format("{0}", i + 1);
                btnColorBlock.Background = new SolidColorBrush(colors[i]);
                btnColorBlock.Click += btnColorBlock_Click;
                Style btnStyle = (Style)FindResource("ButtonColorBlockStyle");
                btnColorBlock.Style = btnStyle;
                wpColors.Children.Add(btnColorBlock);
            }

            // The page starts with the color column at the width HideCustomColorParam picks for
            // this device and region type.
            HideCustomColorParam();
        }

        /// <summary>
        /// 设置所有控件的值
        /// </summary>
        private void SetAllController()
        {
            // region.ID is used directly as an index into both _pageRegions and LedParams, whereas
            // the event handlers translate a region id with RegionIdToSelectedId. This loop
            // therefore needs each ID to equal the region's position.
            foreach (TgLedRegion region in _currentLed.RegionList)
            {
                {
                    SetLedRegionPageController(region.ID, _currentProfile.LedParams[region.ID]);
                }
            }

            // After the region pages, the color controls are set for the current region only.
            SetCustomColorController();
        }

        /// <summary>
        /// 设置灯带区域UI控件
        /// </summary>
        private void SetLedRegionPageController(int sel, ProfileLedParam ledParam)
        {
            // Highlights the region page's effect button and sets its sliders from ledParam; sel
            // is a position in _pageRegions, not a raw region id.
            this._pageRegions[sel].SetEffectButtonState(ledParam.ActiveEffect);
            this._pageRegions[sel].SetLedParamControllerState(ledParam);
        }

        /// <summary>
        /// 设置自定义颜色控件 回掉函数中已在主线程中运行，这里不需要使用Dispathcher
        /// </summary>
        public void SetCustomColorController()
        {
            // Rebuilds every color control for the region in _currentRegionId from its stored
            // profile data, without sending anything to the device.
            ProfileLedParam ledSet = _currentProfile.LedParams[_currentRegionId];

            // For glowing regions this rebuilds _obscCustomColor from the stored bytes, resets
            // _currentColorId to 0 and creates one button per stored color.
            SetCustomColorControllerValue(ledSet.ActiveEffect, ledSet.ColorList);
            ColorSelecteMode mode = ledSet.IsRandomColor ? ColorSelecteMode.Random : ColorSelecteMode.Custom;

            // CmbbColorMode_SelectionChanged acts only while the drop-down is open, so this
            // programmatic change does not normally reach ColorSelectedModeChanged.
            cmbbColorMode.SelectedIndex = (int)mode; //注意：这行代码会直接调用cmbbColorMode_SelectionChanged

            // See CheckSupportCustomColor for the three cases. 0 means the effect takes no custom
            // colors, and 2 means colors are edited in the right-hand panel. Any other value means
            // single-click color buttons.
            int supSetColor = this.CheckSupportCustomColor(ledSet.ActiveEffect);
            if (supSetColor == 0)
            {
                // No colors: the buttons are removed and the None mask covers the color area,
                // while the combo box shows index 0.
                mode = ColorSelecteMode.None;
                this.wpColor.Children.Clear();
                this._currenCustomButton = null;
                this.cmbbColorMode.SelectedIndex = 0;
                this.cmbbColorMode.IsEnabled = true;
                spSelectedKeyCustom.Visibility = Visibility.Hidden;
            }
            else if (supSetColor == 2)
            {
                // Panel mode forces custom colors, locks the combo box on index 1 and opens the
                // color column.
                mode = ColorSelecteMode.Custom;
                this._currenCustomButton = null;
                this.cmbbColorMode.SelectedIndex = 1;
                this.cmbbColorMode.IsEnabled = false;
                spSelectedKeyCustom.Visibility = Visibility.Visible;

                this.ShowCustomColorParam();

                // Reuses the selected stored color when _currentColorId is inside the list.
                // Otherwise _customColor and the picker get a fixed fallback color, and the list
                // is left as it is.
                if (_currentColorId < _obscCustomColor.Count)
                {
                    _customColor = _obscCustomColor[_currentColorId];
                    //UI表示
                    this.SetCustomColorButtonState(_currentColorId); //注意：这个函数触发_currenCustomButton的创建
                }
                else
                {
                    _customColor = Color.FromRgb(0xFA, 0xB9, 0x31);
                }
                // Only the picker's display changes here.
                _pageColorPicker.SetColorUiOnly(_customColor);
            }
            else
            {
                // Single-click mode: the combo box stays usable and the stored selection is
                // re-highlighted if it still exists.
                cmbbColorMode.IsEnabled = true;
                spSelectedKeyCustom.Visibility = Visibility.Hidden;
                if (_currentColorId < _obscCustomColor.Count)
                {
                    //UI表示
                    this.SetCustomColorButtonState(_currentColorId); //注意：这个函数触发_currenCustomButton的创建
                }
            }

            //wpColor是无法被华的控件，所以隐藏可以华色的控件遍可
            this.SetCustomColorControllerEnableState(mode);
        }

        /// <summary>
        /// 设置自定义颜色控件的UI表示 实际数据也会被修正
        /// </summary>
        private void SetCustomColorControllerValue(byte effectId, List<byte> colorList)
        {
            //这里上颜色增加按钮 
            if (_currentLed.RegionList[_currentRegionId].LedType == LedTypeGlowing)
            {
                //颜色Bye数组をObservableCollectionに変換
                this._obscCustomColor = ColorByteToCollection(colorList);
                //ビューのデータを初期化
                this._currentColorId = 0;
                //ビューに実際の数値を反応
                GenerateCustomColorButton(effectId, _obscCustomColor.Count);
                //カラーピッカーにカラーを反応
                _pageColorPicker.SetColor(this.CurrentColor);
            }
        }

        /// <summary>
        /// 设置可视灯带自定义颜色控件的状态
        /// </summary>
        private void SetCustomColorControllerEnableState(ColorSelecteMode mode)
        {
            // Random and None both hide the color buttons behind the mask grids, but they stack
            // the combo box differently. In Random the combo box sits above its mask (3 over 2),
            // so the user can still switch back. In None and Custom the mask is placed above the
            // combo box, but Custom hides the masks, so only None actually covers the combo box.
            switch (mode)
            {
                case ColorSelecteMode.Random:
                    wpColor.Visibility = Visibility.Hidden;

                    gdMaskLabel.Visibility = Visibility.Visible;
                    gdMaskWrapPanel.Visibility = Visibility.Visible;
                    gdMaskMain.Visibility = Visibility.Visible;
                    gdMaskCombobox.Visibility = Visibility.Visible;
                    gdMaskBottom.Visibility = Visibility.Visible;

                    Panel.SetZIndex(gdMaskCombobox, 2);
                    Panel.SetZIndex(cmbbColorMode, 3);
                    break;
                case ColorSelecteMode.Custom:
                    wpColor.Visibility = Visibility.Visible;

                    gdMaskLabel.Visibility = Visibility.Hidden;
                    gdMaskWrapPanel.Visibility = Visibility.Hidden;
                    gdMaskMain.Visibility = Visibility.Hidden;
                    gdMaskCombobox.Visibility = Visibility.Hidden;
                    gdMaskBottom.Visibility = Visibility.Hidden;

                    Panel.SetZIndex(gdMaskCombobox, 3);
                    Panel.SetZIndex(cmbbColorMode, 2);
                    break;
                case ColorSelecteMode.None:
                default:
                    wpColor.Visibility = Visibility.Hidden;

                    gdMaskLabel.Visibility = Visibility.Visible;
                    gdMaskWrapPanel.Visibility = Visibility.Visible;
                    gdMaskMain.Visibility = Visibility.Visible;
                    gdMaskCombobox.Visibility = Visibility.Visible;
                    gdMaskBottom.Visibility = Visibility.Visible;

                    Panel.SetZIndex(gdMaskCombobox, 3);
                    Panel.SetZIndex(cmbbColorMode, 2);
                    break;
            }
        }

        /// <summary>
        /// 设置灯带设置
        /// </summary>
        private void SetLedByProfileId(int selectedId) //该函数应在主线程中使用
        {
            // Must run on the UI thread, which ProfileSelectedChanged ensures. i counts positions
            // in the selected profile's LedParams, and every region page is updated from its
            // entry.
            int i = 0;
            foreach (ProfileLedParam ledParam in _device.ObscProfiles[selectedId].LedParams)
            {
                // Only the current region's colors are loaded into the working list.
                if (i == _currentRegionId)
                {
                    _obscCustomColor = ColorByteToCollection(ledParam.ColorList);
                }
                SetLedRegionPageController(i, ledParam);

                // For a glowing current region the color mode is re-applied. Outside panel mode,
                // ColorSelectedModeChanged also sends the colors to the device, because setCmd
                // defaults to true.
                if (_currentLed.RegionList[_currentRegionId].LedType == LedTypeGlowing && i == _currentRegionId)
                {
                    ColorSelecteMode mode = (ledParam.IsRandomColor) ? ColorSelecteMode.Random : ColorSelecteMode.Custom;
                    this.cmbbColorMode.SelectedIndex = (int)mode; //注意：这行代码会直接调用cmbbColorMode_SelectionChanged

                    ColorSelectedModeChanged(mode);
                }
                i++;
            }
        }

        private void RegionBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            if (btn != null)
            {
                // The Tag set in InitPage is the region's position, used both for _pageRegions and
                // as _currentRegionId.
                _currentRegionId = (int)btn.Tag;
                this.frameRegion.Navigate(_pageRegions[_currentRegionId]);

                // Every child of spRegion is a region button. Disabling the clicked one marks it
                // as selected and re-enables the one selected before.
                foreach (Button button in spRegion.Children)
                {
                    if (button != null)
                    {
                        button.IsEnabled = button == btn ? false : true;
                    }
                }
                // Color controls are rebuilt for the new region before the column is collapsed for
                // it.
                SetCustomColorController();
                HideCustomColorParam();
            }
        }

        /// <summary>
        /// 设备被禁用的情况下遮罩Grid
        /// </summary>
        public void PerformanceChanged(bool isAnimation = true)
        {
            // Devices without IPerformaceInterface never show the disabled overlay. A
            // PerformaceStatus of 1 shows gdDisable and opens row 1 of gdMain to 45. Any other
            // status hides the overlay and collapses the row to 0.
            if (_device is IPerformaceInterface)
            {
                IPerformaceInterface iP = _device as IPerformaceInterface;
                gdDisable.Visibility = iP.PerformaceStatus == 1 ? Visibility.Visible : Visibility.Hidden;

                if (isAnimation)
                {
                    // GridColumnHeightScale_Completed is passed along with the animation and fixes
                    // the final height when it ends.
                    AnimationEffect.GridColumnHeightScale(gdMain.RowDefinitions[1], iP.PerformaceStatus == 1 ? 45 : 0, 100, GridColumnHeightScale_Completed);
                }
                else
                {
                    gdMain.RowDefinitions[1].Height = iP.PerformaceStatus == 1 ? new GridLength(45) : new GridLength(0);
                }
            }
            else
            {
                gdDisable.Visibility = Visibility.Hidden;
            }
        }

        public void GridColumnHeightScale_Completed(object sender, EventArgs e)
        {
            // Unhooks itself, then writes the animation's To value straight to the RowDefinition
            // so the row keeps the final height as its own value. Clocks that are not a ClockGroup
            // are ignored; the first child timeline is taken to be a GridLengthAnimation targeting
            // a RowDefinition.
            var clock = sender as System.Windows.Media.Animation.ClockGroup;
            //判断是否是想要的动画
            if (clock != null)
            {
                clock.Completed -= GridColumnHeightScale_Completed;
                var anim = clock.Children[0].Timeline as GridLengthAnimation;
                var storyboard = System.Windows.Media.Animation.Storyboard.GetTarget(anim) as RowDefinition;
                storyboard.Height = anim.To;
            }
        }

        private void ScvLedEffect_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Turns the vertical wheel into horizontal scrolling of the effect strip, two lines
            // per notch; a positive Delta scrolls left. Marking the preview event handled stops
            // the ScrollViewer from also scrolling on its own.
            ScrollViewer scrollViewer = sender as ScrollViewer;

            if (e.Delta > 0)
            {
                scrollViewer.LineLeft();
                scrollViewer.LineLeft();
            }
            else
            {
                scrollViewer.LineRight();
                scrollViewer.LineRight();
            }
            e.Handled = true;
        }

        /// <summary>
        /// 灯光效果改变事件
        /// </summary>
        private bool LedEffectChaged(byte regionId, byte effect)
        {
            // Handles an effect change from a region page. regionId is translated to a position,
            // the new effect is stored in the current profile, and the region page is refreshed
            // before the device is updated.
            bool bRet = false;
            int sel = _currentLed.RegionIdToSelectedId(regionId);
            ProfileLedParam ledSet = _currentProfile.LedParams[sel];
            ledSet.ActiveEffect = effect;
            SetLedRegionPageController(sel, ledSet);

            // Glowing regions take the color path. The working colors are reloaded from the
            // profile and the selection returns to the first color. ColorSelectedModeChanged then
            // applies the mode, sending the colors with the new effect except in panel mode. The
            // result is true here whatever the device write returned.
            if (_currentLed.RegionList[sel].LedType == LedTypeGlowing)
            {
                // 颜色Bye数组をObservableCollectionに変換
                this._obscCustomColor = ColorByteToCollection(ledSet.ColorList);

                //ビューのデータを初期化
                this._currentColorId = 0;

                //ビューに実際の数値を反応
                ColorSelecteMode colorMode = ledSet.IsRandomColor ? ColorSelecteMode.Random : ColorSelecteMode.Custom;
                // ColorSelectedModeChanged reads _currentRegionId rather than sel, so this path
                // acts on the region currently shown.
                this.cmbbColorMode.SelectedIndex = (int)colorMode; //ビューを変更すればCmbbColorMode_SelectionChangedを通じて、データーも変更

                ColorSelectedModeChanged(colorMode); //モードによって、データを修正

                bRet = true;
            }
            else if (_currentLed.RegionList[sel].LedType == LedTypeStatic)
            {
                // Static regions send the selected profile's LED settings and return that call's
                // result.
                bRet = _currentLed.SetLedEffectByProfile(_device.sel_profile_id);
            }

            // Moves keyboard focus to the effect preview after the change.
            frameLedEffect.Focus();

            return bRet;
        }

        /// <summary>
        /// 灯光效果改变事件
        /// </summary>
        private bool LedEffectChagedNotification(byte regionId, byte effect)
        {
            // Does the same update as LedEffectChaged, with two differences.
            // ColorSelectedModeChanged gets setCmd false, which it passes on to SetLedEffect.
            // Non-glowing regions only get their UI refreshed. This method always returns true.
            bool bRet = true;
            int sel = _currentLed.RegionIdToSelectedId(regionId);
            ProfileLedParam ledSet = _currentProfile.LedParams[sel];
            ledSet.ActiveEffect = effect;
            SetLedRegionPageController(sel, ledSet);

            if (_currentLed.RegionList[sel].LedType == LedTypeGlowing)
            {
                //カラーピッカーにカラーを反応
                _obscCustomColor = ColorByteToCollection(ledSet.ColorList);
                _currentColorId = 0;
                ColorSelecteMode colorMode = ledSet.IsRandomColor ? ColorSelecteMode.Random : ColorSelecteMode.Custom;

                this.cmbbColorMode.SelectedIndex = (int)colorMode;

                ColorSelectedModeChanged(colorMode, false);

                bRet = true;
            }

            frameLedEffect.Focus();

            return bRet;
        }

        private bool LedBrightnessChanged(byte regionId, byte level)
        {
            // Moves the region page's brightness slider to level; nothing is written to the
            // profile or the device here.
            int sel = _currentLed.RegionIdToSelectedId(regionId);
            _pageRegions[sel].SetBrightnessSliderValue(level);

            return true;
        }

        private bool LedSpeedChanged(byte regionId, byte speed)
        {
            int sel = _currentLed.RegionIdToSelectedId(regionId);

            // A speed of 0 is shown on the slider as 2; other values pass through unchanged, e.g.
            // 5 stays 5.
            if (speed == 0)
            {
                _pageRegions[sel].SetSpeedSliderValue(2);
            }
            else
            {
                _pageRegions[sel].SetSpeedSliderValue(speed);
            }

            return true;
        }

        /// <summary>
        /// 隐藏颜色选择
        /// </summary>
        public void HideCustomColorParam()
        {
            // On a mouse the expand buttons are always hidden, and the color column goes to 0 for
            // static regions and to 250 for glowing ones, so the glowing color panel stays open.
            // On a keyboard the column always collapses to 0, and the expand buttons appear only
            // for glowing regions so the panel can be reopened. Other LedType values change
            // nothing.
            if (_device.DevType == DeviceType.Mouse) //ハイエンドマウス只有一列
            {
                this.btnShowColorParam.Visibility = this.btnExtand.Visibility = Visibility.Hidden;

                if (_currentLed.RegionList[_currentRegionId].LedType == LedTypeStatic)
                {
                    AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[2], 0, 200, GridColumnWidthScale_Completed);
                }
                else if (_currentLed.RegionList[_currentRegionId].LedType == LedTypeGlowing)
                {
                    AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[2], 250, 200, GridColumnWidthScale_Completed);
                }
            }
            else if (_device.DevType == DeviceType.Keyboard)
            {
                if (_currentLed.RegionList[_currentRegionId].LedType == LedTypeStatic)
                {
                    this.btnShowColorParam.Visibility = this.btnExtand.Visibility = Visibility.Hidden;
                    AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[2], 0, 200, GridColumnWidthScale_Completed);
                }
                else if (_currentLed.RegionList[_currentRegionId].LedType == LedTypeGlowing)
                {
                    this.btnShowColorParam.Visibility = this.btnExtand.Visibility = Visibility.Visible;
                    AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[2], 0, 200, GridColumnWidthScale_Completed);
                }
            }
        }

        /// <summary>
        /// 动画方式显示颜色选择
        /// </summary>
        public void ShowCustomColorParam()
        {
            // Opens the color column to 250 only for glowing regions and hides the expand buttons;
            // static regions are left as they are.
            if (_currentLed.RegionList[_currentRegionId].LedType == LedTypeGlowing)
            {
                btnShowColorParam.Visibility = this.btnExtand.Visibility = Visibility.Hidden;
                AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[2], 250, 200, GridColumnWidthScale_Completed);
            }
        }

        public void GridColumnWidthScale_Completed(object sender, EventArgs e)
        {
            // Same end-of-animation step as GridColumnHeightScale_Completed, for widths: unhooks
            // itself and stores To as the ColumnDefinition's Width.
            var clock = sender as System.Windows.Media.Animation.ClockGroup;
            //判断是否是想要的动画
            if (clock != null)
            {
                clock.Completed -= GridColumnWidthScale_Completed;
                var anim = clock.Children[0].Timeline as GridLengthAnimation;
                var storyboard = System.Windows.Media.Animation.Storyboard.GetTarget(anim) as ColumnDefinition;
                storyboard.Width = anim.To;
            }
        }

        private void PickColorChanged(Color color)
        {
            // Live preview from the picker: only the highlighted button is repainted, and the
            // color list and device stay unchanged until PickColorComfirm.
            if (_currenCustomButton != null)
            {
                _currenCustomButton.Background = new SolidColorBrush(color);
            }
        }

        private void PickColorComfirm(Color color)
        {
            // 如果是静态灯效时，颜色改变需要立刻应用
            if (this._currentProfile.LedParams[_currentRegionId].ActiveEffect == (byte)Keyboard.KB_LED_EFFECT.STATIC)
            {
                // For the static effect the color is applied only while the preview frame holds
                // PageKeyboardLedStatic, and CurrentColor is not updated. For other effects
                // CurrentColor also takes the color, and that is the value the plus button adds
                // next.
                if (frameLedEffect.Content is Keyboard.PageKeyboardLedStatic)
                {
                    _customColor = color;
                    this.ColorChanged(color, ColorChangeCause.PickColor);
                }
            }
            else
            {
                this.CurrentColor = color;
                this.ColorChanged(color, ColorChangeCause.PickColor);
            }
        }

        private void ProfileSelectedChanged(byte profileID, int selectedId, int oldId)
        {
            // Profile changes may be raised off the UI thread; Dispatcher.Invoke runs
            // SetLedByProfileId on the UI thread and blocks the caller until it finishes.
            if (Application.Current.Dispatcher.CheckAccess() == true)
            {
                this.SetLedByProfileId(selectedId);
            }
            else
            {
                // 当线程和调用这个方法的线程不是同一个线程时，需要通过Invoke来跨进程执行另一个方法。
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.SetLedByProfileId(selectedId);
                }));
            }
        }

        /// <summary>
        /// Applies a color mode to the region in _currentRegionId; the effect's support level can
        /// override the requested mode. In the no-color and single-click cases the result goes
        /// through SaveColorToDevice with setCmd passed on.
        /// </summary>
        private void ColorSelectedModeChanged(ColorSelecteMode mode, bool setCmd = true)
        {
            ProfileLedParam ledSet = _currentProfile.LedParams[_currentRegionId];

            int supSetColor = this.CheckSupportCustomColor(ledSet.ActiveEffect);
            // No custom colors: buttons and selection are cleared, and the existing working colors
            // are still sent so the device receives the new effect.
            if (supSetColor == 0)
            {
                this.wpColor.Children.Clear();
                this._currenCustomButton = null;
                this.SetCustomColorControllerEnableState(ColorSelecteMode.None);
                this.cmbbColorMode.SelectedIndex = 0;
                this.cmbbColorMode.IsEnabled = true;
                spSelectedKeyCustom.Visibility = Visibility.Hidden;

                SaveColorToDevice(_obscCustomColor, setCmd); //エフェクトが変わる時、カラー設置
            }
            else if (supSetColor == 2)
            {
                // Panel mode ignores the requested mode and forces Custom; IsRandomColor is left
                // as stored.
                mode = ColorSelecteMode.Custom;
                this.cmbbColorMode.SelectedIndex = 1;
                this.cmbbColorMode.IsEnabled = false;
                spSelectedKeyCustom.Visibility = Visibility.Visible;
                this.SetCustomColorControllerEnableState(mode);
                //根据颜色数量生成相应按钮
                this.SetCustomColorSelectMode();
                // SetCustomColorSelectMode has just rebuilt the buttons and clamped
                // _currentColorId into the working list, and the picker lines below rely on that
                // index.
                this.ShowCustomColorParam();

                //UIの表示を修正
                this._pageColorPicker.SetColorUiOnly(_obscCustomColor[_currentColorId]);
                // _customColor follows the selected stored color.
                _customColor = _obscCustomColor[_currentColorId];
            }
            else
            {
                // Single-click mode honours the requested mode and records it in IsRandomColor.
                cmbbColorMode.IsEnabled = true;
                spSelectedKeyCustom.Visibility = Visibility.Hidden;
                this.SetCustomColorControllerEnableState(mode);

                if (mode == ColorSelecteMode.Random)
                {
                    // Random: the buttons and the working list are emptied. SaveColorToDevice with
                    // an empty list leaves the stored ColorList bytes untouched, so the previous
                    // custom colors are kept for a later switch back and still go out with the
                    // effect.
                    ledSet.IsRandomColor = true;
                    this.GenerateCustomColorButton(ledSet.ActiveEffect, 0);
                    this._obscCustomColor = new ObservableCollection<Color>();

                    SaveColorToDevice(new ObservableCollection<Color>(), setCmd);
                }
                else if (ColorSelecteMode.Custom == mode)
                {
                    // Custom: the buttons are rebuilt from the working list, or from the stored
                    // bytes if that list is empty, before saving and showing the selected color in
                    // the picker.
                    ledSet.IsRandomColor = false;
                    this.SetCustomColorSelectMode();
                    SaveColorToDevice(_obscCustomColor, setCmd);

                    this._pageColorPicker.SetColorUiOnly(_obscCustomColor[_currentColorId]);
                }
            }
        }

        /// <summary>
        /// 根据颜色数量生成UI反映 实际数据也会被修正
        /// </summary>
        private void SetCustomColorSelectMode()
        {
            //モードによって、データを修正
            ProfileLedParam ledSet = _currentProfile.LedParams[_currentRegionId];
            // Builds the custom color buttons and settles _currentColorId. An empty working list
            // is reloaded from the profile bytes. If those are empty too, the theme color is
            // stored as the single color and pushed with SetLedEffectByProfile, and one button
            // appears only if that push returned true.
            int count = _obscCustomColor.Count;
            if (count == 0)
            {
                _obscCustomColor = ColorByteToCollection(ledSet.ColorList);
                count = _obscCustomColor.Count;
            }

            if (count == 0)
            {
                ledSet.ColorList.Clear();
                ledSet.ColorList.Add(Global.COLOR_THEME.R);
                ledSet.ColorList.Add(Global.COLOR_THEME.G);
                ledSet.ColorList.Add(Global.COLOR_THEME.B);
                this._obscCustomColor = ColorByteToCollection(ledSet.ColorList);
                //ビューのデータを初期化
                this._currentColorId = 0;

                if (_currentLed.SetLedEffectByProfile(_device.sel_profile_id))
                {
                    count = 1;
                }
            }
            else
            {
                // Non-empty lists are capped per effect, but the list itself is not trimmed. With
                // three colors and a two-color effect only the first two get buttons, while
                // SaveColorToDevice still sends all three.
                count = CheckCustomColorCount(ledSet.ActiveEffect, count);
            }
            this.GenerateCustomColorButton(ledSet.ActiveEffect, count);
            //カラーボタンが削除 ColorIdが比しくなった時
            if (_currentColorId >= count)
            {
                // Clamps the selection into 0..count-1, e.g. count 2 with selection 3 gives 1.
                // With count 0 it becomes -1, and the next check raises it to 0.
                _currentColorId = count - 1;
            }

            if (_currentColorId < 0)
            {
                _currentColorId = 0;
            }
            // Re-highlighting also sets _currenCustomButton for the picker preview.
            SetCustomColorButtonState(_currentColorId);
        }

        /// <summary>
        /// カラモード変化
        /// </summary>
        private void CmbbColorMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reacts only while the drop-down is open, that is, to a choice made in the open list,
            // so code that sets SelectedIndex does not trigger a mode change; an index of -1 is
            // ignored.
            ComboBox comboBox = sender as ComboBox;

            if (comboBox.IsDropDownOpen)
            {
                int selected = comboBox.SelectedIndex;

                if (selected >= 0)
                {
                    this.ColorSelectedModeChanged((ColorSelecteMode)selected);
                }
            }
        }

        /// <summary>
        /// 平時にPickColorUCとPickColorChangedを通じて (現在選択したのColorIdを修正)
        /// カラボタンのクリック時 一つしかないので
        /// </summary>
        private void btnCustomColor_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of -1 marks a plus button, which appends CurrentColor. Any other Tag is a
            // color index; clicking it selects the color and shows it in the picker without
            // sending anything to the device.
            int colorId = Convert.ToInt32((sender as Button).Tag);
            if (-1 == colorId) //-1はプラスボタン
            {
                this.ColorChanged(this.CurrentColor, ColorChangeCause.AddCustomColor);
            }
            else
            {
                _currentColorId = colorId;
                this.ColorChanged(_obscCustomColor[_currentColorId], ColorChangeCause.SelectCustomColor);
            }
        }

        private void btn_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // _currentColorId moves to the right-clicked color even for index 0, but the first
            // color gets no delete menu.
            int colorId = Convert.ToInt32((sender as Button).Tag);
            _currentColorId = colorId;
            if (colorId == 0) //最初のカラーは削除不可
            {
                return;
            }

            SetCustomColorButtonState(colorId);
            Window win = Window.GetWindow(this);

            Win32.POINT point;
            point = new Win32.POINT();
            // GetCursorPos gives screen pixels. They are divided by DPI/96 to get WPF units, using
            // the horizontal DPI for both axes, and the menu is shifted 1 to the right of the
            // cursor. At 144 DPI a cursor at (300, 150) becomes (301 * 96 / 144, 150 * 96 / 144),
            // about (200.7, 100).
            Win32.GetCursorPos(out point);

            Point pos = new Point();
            pos.X = point.X + 1;
            pos.Y = point.Y;

            float DpiX = System.Drawing.Graphics.FromHwnd(IntPtr.Zero).DpiX;

            pos.X = pos.X * 96 / DpiX;
            pos.Y = pos.Y * 96 / DpiX;

            // One-item menu keyed by the color index, with btnDeleteCustomColor_Click as its click
            // handler.
            Dictionary<int, string> dicMenu = new Dictionary<int, string>();
            dicMenu.Add(colorId, LangLibrary.Language.GetText(LangKey.Delete));
            new WndContextMenu(pos, dicMenu) { ShowInTaskbar = false, Owner = win, ButtonClick = btnDeleteCustomColor_Click }.Show();
        }

        /// <summary>
        /// 自定义颜色按钮右键菜单中 删除按钮点击
        /// </summary>
        public void btnDeleteCustomColor_Click(object sender, RoutedEventArgs e)
        {
            // Remove deletes the first entry equal to this color, so if an earlier entry has the
            // same color, that one goes instead. The selection keeps the same index, or steps back
            // one when the last entry was removed: deleting index 2 of 3 leaves 2 colors and
            // selects 1.
            int colorId = Convert.ToInt32((sender as Button).Tag);
            if (0 <= colorId)
            {
                _obscCustomColor.Remove(_obscCustomColor[colorId]);
                _currentColorId = colorId;
                if (_currentColorId == _obscCustomColor.Count)
                {
                    _currentColorId--;
                }

                // Rebuilds the buttons, saves the shortened list and shows the newly selected
                // color in the picker.
                this.ColorChanged(_obscCustomColor[_currentColorId], ColorChangeCause.DeleteCustomColor);
            }
        }

        /// <summary>
        /// ccbyte型タに対することをObservableCollection<Color>タに変換
        /// </summary>
        private ObservableCollection<Color> ColorByteToCollection(List<byte> _colorList)
        {
            // Reads the bytes as consecutive R, G, B triples, one Color per triple starting at
            // indexes 0, 3, 6 and so on, so 6 bytes give 2 colors. A length that is not a multiple
            // of 3 makes idx + 1 or idx + 2 run past the end and throw. An empty list gives an
            // empty collection.
            ObservableCollection<Color> listColor = new ObservableCollection<Color>();

            int idx = 0;
            foreach (byte step in _colorList)
            {
                if (idx % 3 == 0)
                {
                    Color tmpColor = new Color();
                    tmpColor = Color.FromRgb(_colorList[idx], _colorList[idx + 1], _colorList[idx + 2]);
                    listColor.Add(tmpColor);
                }

                idx++;
            }

            return listColor;
        }

        /// <summary>
        /// 观察集合转设备颜色数据(byte类型),然后设置
        /// </summary>
        /// <param name="listColor">观察集合颜色数据</param>
        private bool SaveColorToDevice(ObservableCollection<Color> listColor, bool setCmd = true)
        {
            // Copies the color list into the region's stored ColorList and sends the effect with
            // SetLedEffect; returns false without sending when _currentLed or the region's
            // parameters are null.
            bool ret = false;
            ProfileLedParam ledProfile = _currentProfile.LedParams[_currentRegionId];

            if (_currentLed != null && ledProfile != null)
            {
                // 由于进程时间差，所以使用固定长度
                // ObservableCollectionに設定された値に変換

                Byte[] colorListByte = new Byte[256];

                // The 256-byte buffer holds at most 85 colors (255 bytes). index ends as three
                // times the color count, e.g. 2 colors give 6 bytes copied into colors.
                int index = 0;

                foreach (Color color in listColor)
                {
                    colorListByte[index] = color.R;
                    colorListByte[index + 1] = color.G;
                    colorListByte[index + 2] = color.B;
                    index += 3;
                }

                Byte[] colors = new Byte[index];
                Buffer.BlockCopy(colorListByte, 0, colors, 0, index);

                //すでに記録されているのカラー数量が変わったの場合のみ、
                //同じカラー繰り返し設定、デフォルト値変更によってデバイスに影むことをすることは敌じゃない
                if (ledProfile.ColorList.Count != index || !ledProfile.ColorList.SequenceEqual(colors))
                {
                    // The stored bytes are replaced only when they differ from the new ones and
                    // the new list is not empty; an empty list keeps the old bytes. SetLedEffect
                    // is called in every case, with whatever ColorList then holds.
                    if (listColor.Count > 0)
                    {
                        ledProfile.ColorList.Clear();

                        foreach (Color color in listColor)
                        {
                            ledProfile.ColorList.Add(color.R);
                            ledProfile.ColorList.Add(color.G);
                            ledProfile.ColorList.Add(color.B);
                        }
                    }
                }

                // setCmd is passed through unchanged.
                ret = _currentLed.SetLedEffect(ledProfile.RegionId, ledProfile.ActiveEffect, ledProfile.Flag, ledProfile.Speed, ledProfile.ColorList, setCmd);
            }

            return ret;
        }

        /// <summary>
        /// 色選択モードによって、カラーボタンを生成
        /// </summary>
        private void GenerateCustomColorButton(byte effect, int count)
        {
            // Clears all color buttons and the highlight, then adds count buttons whose Tag is the
            // color index. Left click selects a color and right click opens the delete menu. count
            // must not exceed _obscCustomColor.Count, because each button's background reads that
            // entry.
            this.wpColor.Children.Clear();
            this._currenCustomButton = null;
            if (count > 0)
            {
                for (int idx = 0; idx < count; idx++)
                {
                    Button colorBtn = new Button();
                    colorBtn.Style = ((Style)(base.FindResource("LedCustomColorButtonStyle")));
                    colorBtn.Tag = idx;
                    colorBtn.Click += btnCustomColor_Click;
                    colorBtn.MouseRightButtonDown += btn_MouseRightButtonDown;
                    colorBtn.Background = new SolidColorBrush(_obscCustomColor[idx]);
                    wpColor.Children.Add(colorBtn);
                }
            }
        }

        /// <param name="selectedId">カラー選択数</param>
        private void SetCustomColorButtonState(int selectedId)
        {
            // Gives the button whose Tag equals selectedId the theme border and text and stores it
            // in _currenCustomButton; all other buttons get the plain colors. A -1 Tag ends the
            // loop and leaves later buttons untouched. With no matching button,
            // _currenCustomButton stays null.
            this._currenCustomButton = null;

            foreach (Button btn in this.wpColor.Children)
            {
                int tag = Convert.ToInt32(btn.Tag);
                if (-1 == tag)
                {
                    return;//plus button.
                }

                if (tag == selectedId)
                {
                    this._currenCustomButton = btn;

                    btn.BorderBrush = new SolidColorBrush(Global.COLOR_THEME);
                    btn.Foreground = new SolidColorBrush(Global.COLOR_THEME);
                }
                else
                {
                    btn.BorderBrush = new SolidColorBrush(Global.COLOR_WHITE);
                    btn.Foreground = new SolidColorBrush(Global.COLOR_SECONDARY);
                }
            }
        }

        /// <summary>
        /// カラーが変更する時の処理 UIとDataを両方処理
        /// </summary>
        private void ColorChanged(Color color, ColorChangeCause cause)
        {
            // Central color update. Swatch clicks and picker commits overwrite the selected color
            // and save it; a swatch also moves the picker, which already shows a picked color.
            // Selecting only re-highlights and moves the picker. Adding appends, selects the new
            // last entry and rebuilds before saving. Deleting, whose removal the caller has
            // already done, rebuilds, saves and shows the new selection.
            switch (cause)
            {
                case ColorChangeCause.ClickColorBlock:
                    this.SetSelectedCustomColor(color, this._currentColorId);
                    SaveColorToDevice(_obscCustomColor);
                    this._pageColorPicker.SetColor(color);
                    break;
                case ColorChangeCause.PickColor:
                    this.SetSelectedCustomColor(color, this._currentColorId);
                    SaveColorToDevice(_obscCustomColor);
                    break;
                case ColorChangeCause.SelectCustomColor:
                    this.SetCustomColorButtonState(_currentColorId);
                    this._pageColorPicker.SetColor(color);
                    break;
                case ColorChangeCause.AddCustomColor:
                    // If the effect caps the count, the new color gets no button. With a one-color
                    // effect, adding a second color leaves one button and pulls _currentColorId
                    // back to 0, yet both colors are still saved.
                    this._obscCustomColor.Add(color);
                    this._currentColorId = this._obscCustomColor.Count - 1;
                    this.SetCustomColorSelectMode();
                    SaveColorToDevice(_obscCustomColor);
                    break;
                case ColorChangeCause.DeleteCustomColor:
                    this.SetCustomColorSelectMode();
                    SaveColorToDevice(_obscCustomColor);

                    this._pageColorPicker.SetColor(color);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 修改观察集合的选择Color及对应按钮状态
        /// </summary>
        private void SetSelectedCustomColor(Color color, int colorId)
        {
            // Replaces the entry at colorId through RemoveAt, Add and Move, which keeps its
            // position: [A, B, C] with colorId 0 and X becomes [B, C], then [B, C, X], then [X, B,
            // C]. An equal color skips the change. An empty list or an out-of-range colorId
            // changes nothing, including the highlight.
            int colorCount = _obscCustomColor.Count;

            if (colorCount > 0 && colorId < colorCount)
            {
                if (_obscCustomColor[colorId] != color)
                {
                    _obscCustomColor.RemoveAt(colorId);
                    _obscCustomColor.Add(color);
                    if (_obscCustomColor.Count - 1 != colorId)
                    {
                        _obscCustomColor.Move(_obscCustomColor.Count - 1, colorId);
                    }
                }

                SetCustomColorButtonState(colorId);
            }
        }

        private void btnColorBlock_Click(object sender, RoutedEventArgs e)
        {
            Button btnColorBlock = sender as Button;
            // The swatch's own background brush is the color source, so it has to stay a
            // SolidColorBrush.
            SolidColorBrush selectedBrush = btnColorBlock.Background as SolidColorBrush;

            Color color = selectedBrush.Color;
            this.ColorChanged(color, ColorChangeCause.ClickColorBlock);
        }

        /// <summary>
        /// マウスとサイドLED効果を交互に表示
        /// </summary>
        private void btnFrontSide_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            // The clicked button's Tag decides the face: true selects front, false selects side.
            this.SetFrontSideButtonState(Convert.ToBoolean(btn.Tag));
        }

        /// <summary>
        /// フロントサイド 初期化
        /// </summary>
        private void InitFrontSideButtonState(bool isSelectAble)
        {
            // When side LEDs cannot be shown, the switch grid is hidden and the effect page is
            // never told a face; otherwise the front face starts selected.
            if (isSelectAble == true)
            {
                SetFrontSideButtonState(true);
            }
            else
            {
                this.gdFrontSide.Visibility = Visibility.Hidden;
            }
        }

        private void SetFrontSideButtonState(bool bFront)
        {
            // The selected face gets the theme colors and is disabled, while the other gets the
            // fixed non-theme colors and stays clickable. Each button can therefore only switch to
            // the face that is not showing.
            btnFront.Background = new SolidColorBrush(bFront ? Global.COLOR_THEME : Color.FromRgb(0x21, 0x21, 0x21));
            btnFront.Foreground = new SolidColorBrush(bFront ? Global.COLOR_SECONDARY : Color.FromRgb(0xff, 0xff, 0xff));

            btnSide.Background = new SolidColorBrush(bFront ? Color.FromRgb(0x21, 0x21, 0x21) : Global.COLOR_THEME);
            btnSide.Foreground = new SolidColorBrush(bFront ? Color.FromRgb(0xff, 0xff, 0xff) : Global.COLOR_SECONDARY);

            btnFront.IsEnabled = !bFront;
            btnSide.IsEnabled = bFront;

            // The effect preview is told which face to show when it exists.
            if (_pageLedEffect != null)
            {
                _pageLedEffect.SetFrontSide(bFront);
            }
        }

        /// <summary>
        /// 返回DareuLed.H中Led_Effct的自定义色彩的方式
        /// 0为不可选择,1为单独点击，2为右侧控制
        /// </summary>
        private int CheckSupportCustomColor(byte effect)
        {
            // Maps an effect id to how its colors are edited; any id not listed, such as 1 or 2,
            // returns 1.
            int ret = 0;
            switch (effect)
            {
                case 0: //ナシ,OK
                case 3: //ホタル
                case 11: //ダブルウェーブ
                case 26: //ドラム
                case 29: //ドラム1
                case 139: //Metor:只有一个设置颜色
                case 147: //隧道2
                    ret = 0;
                    break;

                case 13: //静态灯效
                case 14: //呼吸灯效
                case 15: //波浪渐变灯效
                case 16: //光麦浪寄灯效
                case 17: //荧光灯效
                    ret = 2;
                    break;

                default:
                    //single click colour button ok
                    ret = 1; //ブロックカラー

                    break;
            }
            return ret;
        }

        /// <summary>
        /// ダブルウェーブとリップルのみ2色対応、
        /// その他は1色だけ選択できるように修正
        /// </summary>
        private int CheckCustomColorCount(byte effect, int count)
        {
            // Caps how many custom colors an effect shows. The DOUBLE_WAVE value and 2 allow up to
            // two, so 3 becomes 2 and 1 stays 1. Every other effect, listed or not, allows one.
            // Counts only go down, never up.
            switch (effect)
            {
                case 1: //呼吸
                case 4: //点滅
                case 9: //ストリーミング
                case 20: //時計
                case 21: //音楽1
                case 22: //音楽2
                case 132: //音楽3
                    count = 1;
                    break;

                case (byte)Keyboard.KB_LED_EFFECT.DOUBLE_WAVE: //ダブルウェーブ
                    if (count > 2)
                    {
                        count = 2;
                    }
                    break;

                case 2: //ウェーブ
                    if (count > 2)
                    {
                        count = 2;
                    }
                    break;

                default:
                    count = 1;
                    break;
            }

            return count;
        }

        /// <summary>
        /// ±0マウスカーソル位置に従って画面移動
        /// </summary>
        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
            // Dragging with the left button held scrolls the effect strip by the distance between
            // the press point and the pointer, both in the frame's coordinates. Pressing at X 200
            // and moving to X 180 scrolls 20 further right.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Frame ctl = (Frame)sender;
                double iforwStep;

                Point ptNow = e.MouseDevice.GetPosition(ctl);//マウスカーソル位置を取得
                iforwStep = _clickPoint.X - ptNow.X;//移動距離を取得
                scvLedEffect.ScrollToHorizontalOffset(scvLedEffect.HorizontalOffset + iforwStep);
            }
        }

        /// <summary>
        /// +0マウスボタン動作
        /// </summary>
        private void Content_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Frame ctl = (Frame)sender;
            // Stores the anchor that UIElement_OnMouseMove measures from.
            _clickPoint = e.GetPosition(ctl);//位置を取得
        }

        /// <summary>
        /// +0マウスボタン動作
        /// </summary>
        private void Content_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// +0カラ調整選択画面を表示
        /// </summary>
        private void btnExtand_Click(object sender, RoutedEventArgs e)
        {
            // The expand button and hovering the grid both open the color column, which happens
            // only for glowing regions.
            this.ShowCustomColorParam();
        }

        /// <summary>
        /// +0カラー調整選択
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ShowCustomColorParam();
        }

        private void btnSetSelectedLedOff_Click(object sender, RoutedEventArgs e)
        {
            ProfileLedParam ledParam = _currentProfile.LedParams[_currentRegionId];
            if (CurrentDevice is ICustomLed && ledParam != null && ledParam.ActiveEffect >= (byte)Keyboard.KB_LED_EFFECT.STATIC && ledParam.ActiveEffect <= (byte)Keyboard.KB_LED_EFFECT.FLUORESCENCE)
            {
                if (this.frameLedEffect.Content is Keyboard.PageKeyboardLedStatic)
                {
                }
            }
        }

        private void btnSaveCustomColor_Click(object sender, RoutedEventArgs e)
        {
            ProfileLedParam ledParam = _currentProfile.LedParams[_currentRegionId];
            if (CurrentDevice is ICustomLed && ledParam != null && ledParam.ActiveEffect >= (byte)Keyboard.KB_LED_EFFECT.STATIC && ledParam.ActiveEffect <= (byte)Keyboard.KB_LED_EFFECT.FLUORESCENCE)
            {
                if (this.frameLedEffect.Content is Keyboard.PageKeyboardLedStatic)
                {
                }
            }
        }
    }
}
