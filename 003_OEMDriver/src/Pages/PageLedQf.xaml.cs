/*
 * Drives an LED lighting settings page: one sub-page per lighting region for effect, brightness
 * and speed, plus a colour area with a random/custom mode combo box, a row of custom-colour
 * buttons, eight preset swatches and a colour picker. Every colour handler shares the working list
 * _obscCustomColor, together with _currentRegionId and _currentColorId. Edits land in that list
 * first and are highlighted through SetCustomColorButtonState. SaveColorToDevice then copies them
 * as RGB byte triples into the current region's ProfileLedParam and sends the effect through
 * _currentLed. The constructor builds all controls, Loaded syncs them with the profile and
 * subscribes to change events, and Unloaded detaches them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BelteTor;
using LangLibrary;
using OEMDriver.Pages.Keyboard;
using OEMDriver.Pages.PageModule;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// 灯效设置 的界面
    /// </summary>
    public partial class PageLedQf : PageLed
    {
        /// <summary>
        /// The custom-colour button currently highlighted; the colour picker's live preview paints
        /// its background, and it is reset to null whenever the button row is rebuilt or no button
        /// index matches the selection.
        /// </summary>
        private Button _currenCustomButton;

        /// <summary>
        /// Pointer position recorded on left-button press over the effect frame;
        /// UIElement_OnMouseMove measures the drag distance from it.
        /// </summary>
        private Point _clickPoint = new Point(0, 0);

        private object _lockLedColor = new object();

        /// <summary>
        /// 灯效设置 构造函数
        /// </summary>
        /// <param name="mainWindow">主窗口</param>
        public PageLedQf(MainWindow mainWindow, DeviceBase device)
        {
            // InitializeComponent must run first so the named controls exist; InitParam comes
            // before InitPage because InitPage reads CurrentDevice, _currentLed and
            // _currentProfile to build the region buttons and colour state.
            this.InitializeComponent();
            this.InitParam(mainWindow, device);
            this.InitPage();


            // 指定Page的事件 指定成员方法
            Loaded += this.PageLed_Loaded;
            Unloaded += PageLed_Unloaded;
        }

        /// <summary>
        /// Typed view of the base page's _mainWnd; it yields null if that reference is not a
        /// MainWindow, and that value is what the region pages and colour picker receive.
        /// </summary>
        private MainWindow _mainWindow
        {
            get { return this._mainWnd as MainWindow; }
        }
     

        
        /// <summary>
        /// 页面加载 初始化及界面初始化
        /// </summary>
        private void PageLed_Loaded(object sender, RoutedEventArgs e)
        {
            // Reference width for zooming the effect preview: a page 1665 wide gives a zoom of
            // 1665 / 1110 = 1.5, one 555 wide gives 0.5.
            _normalWidth = 1110;

            // 当设备Profile改变时 更新灯效设置
            SetAllController();
            // Resizing re-applies the same width ratio to the effect preview through
            // PageLed_SizeChanged.
            SizeChanged += PageLed_SizeChanged;
            // Profile switches on the device rebuild every region page and the colour area through
            // SetLedByProfileId.
            this.CurrentDevice.ProfileSelectedChanged +=
                ProfileSelectedChanged;
            // 控件变化通知
            PageLedRegion.LedEffectChanged += LedEffectChaged;
            // User choices in the colour mode combo box go to ColorSelectedModeChanged, which also
            // writes to the device.
            cmbbColorMode.SelectionChanged += CmbbColorMode_SelectionChanged;
            this.scvLedEffect.PreviewMouseWheel += ScvLedEffect_PreviewMouseWheel;

            // Routes virtual LED effect requests from LedInterface to the effect preview page
            // created in InitPage.
            LedInterface.SetVirtualLedEffect += this._pageLedEffect.SetVirtualLedEffect;

            this.frameLedEffect.MouseDown += this.GdDevice_MouseDown;

            // Sets the performance-mode overlay and row height immediately, without the row
            // animation, so the page opens in its final layout.
            this.PerformanceChanged(false);

            // The thread only calls Dispatcher.Invoke, so the zoom itself runs on the UI thread,
            // where ActualWidth and the frame content can be read; IsBackground stops the thread
            // from keeping the process alive.
            new Thread(() =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    double Zoom = this.ActualWidth / this._normalWidth;
                    PageLedEffect p = this.frameLedEffect.Content as PageLedEffect;
                    // The frame may hold a different page or none; only a PageLedEffect is zoomed.
                    if (p is PageLedEffect)
                    {
                        p.Zoom(Zoom);
                    }
                }));
            })
            {
                IsBackground = true
            }.Start();
        }
        

        /// <summary>
        /// 页面卸载
        /// </summary>
        private void PageLed_Unloaded(object sender, RoutedEventArgs e)
        {
            // The profile handler is removed only while this page's device is still the global
            // current device; the other subscriptions below are removed unconditionally.
            if (Global.CurrDevice == this.CurrentDevice)
            {
                this.CurrentDevice.ProfileSelectedChanged -=
                    this.ProfileSelectedChanged;
            }

            SizeChanged -= this.PageLed_SizeChanged;

            PageLedRegion.LedEffectChanged -= this.LedEffectChaged;
            this.cmbbColorMode.SelectionChanged -= this.CmbbColorMode_SelectionChanged; 
            this.scvLedEffect.PreviewMouseWheel -= this.ScvLedEffect_PreviewMouseWheel;

            this.frameLedEffect.MouseDown -= this.GdDevice_MouseDown;
        }

        /// <summary>
        /// Same ratio as the initial zoom in PageLed_Loaded, recomputed on every size change.
        /// </summary>
        private void PageLed_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double Zoom = this.ActualWidth / this._normalWidth;
            PageLedEffect p = this.frameLedEffect.Content as PageLedEffect;
            if (p is PageLedEffect)
            {
                p.Zoom(Zoom);
            }
        }

        /// <summary>
        /// 鼠标按下 灯颜色UI取消焦点
        /// </summary>
        private void GdDevice_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any click on the preview frame resets the colour panel to the layout chosen by
            // device type and the current region's LED type.
            this.HideCustomColorParam();
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitPage()
        {
            // DataContext
            this.cmbbProfile.DataContext = this.CurrentDevice;
            // The mode combo box binds to this page, while the profile combo box binds to the
            // device object itself.
            this.cmbbColorMode.DataContext = this;
            // Item order matters: SelectedIndex is cast straight to ColorSelecteMode elsewhere, so
            // the position of each item must equal the enum value stored with it.
            ObservableCollection<KeyValuePair<string, int>> listColorMode =
                new ObservableCollection<KeyValuePair<string, int>>
           {
               new KeyValuePair<string, int>("LangKey.RandomColor", (int)ColorSelecteMode.Random),
               new KeyValuePair<string, int>("LangKey.CustomColor",
               (int)ColorSelecteMode.Custom)
           };
            this.cmbbColorMode.ItemsSource = listColorMode;

            // The expand button uses the same theme image for its normal and pressed states;
            // SetResourceReference keeps all three following theme changes.
            this.btnExtand.SetResourceReference(ImageButton.NormalImageProperty, "Theme.Common.Contract.Normal");
            this.btnExtand.SetResourceReference(ImageButton.HoverImageProperty, "Theme.Common.Contract.Hover");
            this.btnExtand.SetResourceReference(ImageButton.PressedImageProperty, "Theme.Common.Contract.Normal");

            // One PageLedRegionQf and one selector button per region; each button's Tag carries
            // the region index that RegionBtn_Click copies into _currentRegionId.
            int regionCount = this._currentLed.RegionList.Count;
            this._pageRegions = new PageLedRegionQf[regionCount];
            for (int i = 0; i < regionCount; i++)
            {
                this._pageRegions[i] =
                    new PageLedRegionQf(this._mainWindow, this.CurrentDevice, this, i);

                // 分区按键
                Button newButton = new Button();
                newButton.Style = (Style)this.FindResource("LedRegionButtonStyle");
                // The caption is bound as a resource key derived from the region's NameId, so the
                // text follows the loaded language resources.
                newButton.SetResourceReference(ContentProperty, LangLibrary.Language.GetKeyString((LangKey)this._currentLed.RegionList[i].NameId));
                newButton.SetResourceReference(ForegroundProperty, "Theme.Color.FontColor");
                newButton.SetResourceReference(Control.BorderBrushProperty, "Theme.Color.Foreground");
                // A lone region gets a wider button of 160; with several regions each button is
                // 120.
                newButton.Width = regionCount == 1 ? 160 : 120;
                newButton.Height = 30;
                newButton.Tag = i;
                // Region 0 starts selected, and the selected region's button is the disabled one;
                // RegionBtn_Click keeps that rule.
                newButton.IsEnabled = i == 0 ? false : true;
                newButton.Click += this.RegionBtn_Click;
                this.spRegion.Children.Add(newButton);
            }
            // Shows the first region page, matching the disabled first button.
            this.frameRegion.Navigate(this._pageRegions[0]);

            // 前侧
            if (this.CurrentDevice.DevType == DeviceType.Mouse)
            {
                // Mice get the front/side toggle only when the side-off image, side mask and side
                // LED path data are all present; keyboards never get it. Both device types use the
                // same static preview page.
                this.InitFrontSideButtonState(this._currentLed.ImgSideLedOff != null && this._currentLed.ImgSideMask != null
                   && this._currentLed.LedPathDataSide != null);
                this._pageLedEffect = new PageKeyboardLedStatic(this._mainWindow, this.CurrentDevice);
            }
            else if (this.CurrentDevice.DevType == DeviceType.Keyboard)
            {
                this.InitFrontSideButtonState(false);
                this._pageLedEffect = new PageKeyboardLedStatic(this._mainWindow, this.CurrentDevice);
            }
            this.frameLedEffect.Navigate(this._pageLedEffect);

            // 颜色选择
            foreach (ProfileLedParam param in this._currentProfile.LedParams)
            {
                // Each pass overwrites the collection, so after the loop it holds the last
                // region's colours converted from RGB byte triples.
                this._obscCustomColor = this.ColorByteToCollection(param.ColorList);
            }

            // The picker starts on the first stored colour, or on the theme colour when no colours
            // are stored.
            if (this._obscCustomColor.Count == 0)
            {
                this.CurrentColor = Global.COLOR_THEME;
            }
            else
            {
                this.CurrentColor = this._obscCustomColor[0];
            }

            // The picker reports live changes to PickColorChanged and confirmed choices to
            // PickColorComfirm.
            this._pageColorPicker = new PageColorPicker(
                this._mainWindow,
                this.CurrentColor,
                this.PickColorChanged,
                this.PickColorComfirm);
            this.frameColorPicker.Navigate(this._pageColorPicker);

            // 色块初始化
            this.wpColor.ItemWidth = 36;
            this.wpColor.ItemHeight = 32;

            // Eight fixed swatches labelled 1 to 8; a click sends the swatch brush colour through
            // ColorChanged as ClickColorBlock, which overwrites the selected custom colour and
            // saves it.
            Color[] colors = new[]
            {
                Color.FromRgb(0xff, 0x00, 0x00),
                Color.FromRgb(0xff, 0x80, 0x00),
                Color.FromRgb(0xff, 0xff, 0x00),
                Color.FromRgb(0x00, 0xff, 0x00),
                Color.FromRgb(0x00, 0xff, 0xff),
                Color.FromRgb(0x00, 0x00, 0xff),
                Color.FromRgb(0xff, 0x00, 0xff),
                Color.FromRgb(0xff, 0xff, 0xff)
            };
            for (int i = 0; i < colors.Length; i++)
            {
                Button btnColorBlock = new Button();
                btnColorBlock.Width = 18;
                btnColorBlock.Height = 18;
                btnColorBlock.Content = string.Format("{0}", i + 1);
                btnColorBlock.Background = new SolidColorBrush(colors[i]);
                btnColorBlock.Click += this.btnColorBlock_Click;
                Style style = (Style)this.FindResource("ButtonColorBlockStyle");
                btnColorBlock.Style = style;
                this.wpColors.Children.Add(btnColorBlock);
            }

            // Leaves the colour panel in its default layout for the device type and the first
            // region's LED type.
            this.HideCustomColorParam();
        }

        /// <summary>
        /// 通过控件状态，手动更新UI 控件和灯效设置分开
        /// </summary>
        private void SetAllController()
        {
            // 设置PageLedSetting的控件状态 灯效 亮度 速度
            foreach (var region in this._currentLed.RegionList)
            {
                // region.ID indexes both LedParams and _pageRegions, so region IDs are expected to
                // equal their list positions 0 to n-1.
                this.SetLedRegionPageController(region.ID, this._currentProfile.LedParams[region.ID]);
            }

            // Only the current region's colour area is refreshed; other regions are reflected only
            // in their own pages.
            this.SetCustomColorController();
        }

        /// <summary>
        /// 设置灯效区域界面状态
        /// </summary>
        private void SetLedRegionPageController(int sel, ProfileLedParam ledParam)
        {
            // Updates only the region page's controls from the stored parameters; nothing is sent
            // to the device here.
            this._pageRegions[sel].SetEffectButtonState(ledParam.ActiveEffect);
            this._pageRegions[sel].SetLedParamControllerState(ledParam);
        }

        /// <summary>
        /// Rebuilds the colour area for _currentRegionId from its stored ProfileLedParam without
        /// sending anything to the device. CheckSupportCustomColor selects the layout: 0 clears the
        /// buttons and masks the panel, 2 forces Custom with the combo box locked and the panel
        /// opened, 1 leaves the combo box usable with the stored random or custom choice.
        /// </summary>
        public void SetCustomColorController()
        {
            int regionid = this._currentRegionId;
            ProfileLedParam ledparam = this._currentProfile.LedParams[regionid];
            // For RGB regions this reloads the working list and resets _currentColorId to 0, so
            // the selection restarts at the first colour.
            this.SetCustomColorControllerValue(
              ledparam.ActiveEffect,
              ledparam.ColorList);
            ColorSelecteMode state =
                ledparam.IsRandomColor
                ? ColorSelecteMode.Random
                : ColorSelecteMode.Custom;

            // Set before the support check; the 0 and 2 branches below override it.
            this.cmbbColorMode.SelectedIndex = (int)state;
            int check = this.CheckSupportCustomColor(ledparam.ActiveEffect);
            if (check == 0)
            {
                state = ColorSelecteMode.None;
                this.wpColor.Children.Clear();
                this._currenCustomButton = null;
                this.cmbbColorMode.SelectedIndex = 0;
                this.cmbbColorMode.IsEnabled = true;
                this.spSelectedKeyCustom.Visibility = Visibility.Hidden;
            }
            else if (check == 2)
            {
                state = ColorSelecteMode.Custom;
                this._currenCustomButton = null;
                this.cmbbColorMode.SelectedIndex = (int)ColorSelecteMode.Custom;
                this.cmbbColorMode.IsEnabled = false;
                this.spSelectedKeyCustom.Visibility = Visibility.Visible;
                this.ShowCustomColorParam();
                // Example: with three stored colours and _currentColorId 0 the first colour is
                // selected and loaded into the picker; with none stored the picker falls back to a
                // fixed colour and no button is highlighted.
                if (this._currentColorId < this._obscCustomColor.Count)
                {
                    this._customColor = this._obscCustomColor[this._currentColorId];
                    this.SetCustomColorButtonState(this._currentColorId);
                }
                else
                { this._customColor = Color.FromRgb(0xfa, 0xb9, 0x31); }

                this._pageColorPicker.SetColorUiOnly(this._customColor);
            }
            else
            {
                this.cmbbColorMode.IsEnabled = true;
                this.spSelectedKeyCustom.Visibility = Visibility.Hidden;
                if (this._currentColorId < this._obscCustomColor.Count)
                {
                    this.SetCustomColorButtonState(this._currentColorId);
                }
            }


            // state is the stored random/custom choice unless the support check forced None or
            // Custom.
            this.SetCustomColorControllerEnableState(state);
        }

        /// <summary>
        /// Non-RGB regions leave the working list, the selection and the button row untouched.
        /// </summary>
        private void SetCustomColorControllerValue(byte effectId, List<byte> colorList)
        {
            TgLedRegion region = this._currentLed.RegionList[this._currentRegionId];
            if (region.LedType == (int)TgLedRegion.TgLedType.Rgb)
            {
                this._obscCustomColor = this.ColorByteToCollection(colorList);
                this._currentColorId = 0;
                this.GenerateCustomColorButton(effectId, this._obscCustomColor.Count);
                // The picker is set to CurrentColor, not the first custom colour;
                // SetCustomColorController may move it again in its Custom branch.
                this._pageColorPicker.SetColor(this.CurrentColor);
            }
        }

        /// <summary>
        /// Applies the masks over the colour panel. Random: palette hidden, all masks shown, combo
        /// box raised above its mask (3 over 2) so it stays usable. Custom: palette shown, masks
        /// hidden. Any other mode, such as None: everything masked with the combo box below its
        /// mask.
        /// </summary>
        private void SetCustomColorControllerEnableState(ColorSelecteMode mode)
        {
            switch (mode)
            {
                case ColorSelecteMode.Random:
                {
                    this.wpColor.Visibility = Visibility.Hidden;

                    this.gdMaskLabel.Visibility = Visibility.Visible;
                    this.gdMaskWrapPanel.Visibility = Visibility.Visible;
                    this.gdMaskMain.Visibility = Visibility.Visible;

                    this.gdMaskCombobox.Visibility = Visibility.Visible;
                    this.gdMaskBottom.Visibility = Visibility.Visible;

                    Panel.SetZIndex(this.gdMaskCombobox, 2);
                    Panel.SetZIndex(this.cmbbColorMode, 3);

                    break;
                }

                case ColorSelecteMode.Custom:
                {
                    this.wpColor.Visibility = Visibility.Visible;

                    this.gdMaskLabel.Visibility = Visibility.Hidden;
                    this.gdMaskWrapPanel.Visibility = Visibility.Hidden;
                    this.gdMaskMain.Visibility = Visibility.Hidden;

                    this.gdMaskCombobox.Visibility = Visibility.Hidden;
                    this.gdMaskBottom.Visibility = Visibility.Hidden;

                    Panel.SetZIndex(this.gdMaskCombobox, 3);
                    Panel.SetZIndex(this.cmbbColorMode, 2);

                    break;
                }

                default:
                {
                    this.wpColor.Visibility = Visibility.Hidden;

                    this.gdMaskLabel.Visibility = Visibility.Visible;
                    this.gdMaskWrapPanel.Visibility = Visibility.Visible;
                    this.gdMaskMain.Visibility = Visibility.Visible;

                    this.gdMaskCombobox.Visibility = Visibility.Visible;
                    this.gdMaskBottom.Visibility = Visibility.Visible;

                    Panel.SetZIndex(this.gdMaskCombobox, 3);
                    Panel.SetZIndex(this.cmbbColorMode, 2);

                    break;
                }
            }
        }

        /// <summary>
        /// Profile改变 设置界面
        /// </summary>
        private void SetLedByProfileId(int selectedId)
        {
            // regionId counts positions in the selected profile's LedParams, so it also serves as
            // the index into _pageRegions and RegionList.
            int regionId = 0;
            foreach (ProfileLedParam param in this.CurrentDevice.ObscProfiles[selectedId].LedParams)
            {
                // The working collection is loaded only from the current region's colours.
                if (regionId == this._currentRegionId)
                {
                    this._obscCustomColor = this.ColorByteToCollection(param.ColorList);
                }
                // Every region page is refreshed, but only the current region touches the combo
                // box and colour buttons.
                this.SetLedRegionPageController(regionId, param);
                // Mode handling runs only for the current region and only when that region is RGB;
                // ColorSelectedModeChanged then also sends the colours to the device.
                if (this._currentLed.RegionList[this._currentRegionId].LedType == (int)TgLedRegion.TgLedType.Rgb
                    && regionId == this._currentRegionId)
                {
                    ColorSelecteMode state =
                    param.IsRandomColor
                  ? ColorSelecteMode.Random
                  : ColorSelecteMode.Custom;
                    this.cmbbColorMode.SelectedIndex = (int)state;
                    this.ColorSelectedModeChanged(state);
                }

                regionId++;
            }
        }

        /// <summary>
        /// 选择灯效区域
        /// </summary>
        private void RegionBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the region index set in InitPage.
            Button btnCurrent = sender as Button;

            if (btnCurrent != null)
            {
                // 切换灯光区域
                this._currentRegionId = (int)btnCurrent.Tag;

                // 更新显示区域
                this.frameRegion.Navigate(this._pageRegions[this._currentRegionId]);

                // 更新按钮状态
                foreach (Button btn in this.spRegion.Children)
                {
                    if (btn != null)
                    {
                        // Only the clicked button is disabled, marking it as the selected region.
                        btn.IsEnabled = btn != btnCurrent;
                    }
                }

                // The colour area is rebuilt for the new region before the panel width is reset
                // for its LED type.
                this.SetCustomColorController();
                this.HideCustomColorParam();
            }
        }

        /// <summary>
        /// 当前模式发生变化时
        /// </summary>
        /// <param name="isAnimation">是否需要动画</param>
        public void PerformanceChanged(bool isAnimation = true)
        {
            // Devices without IPerformaceInterface never show the disabled overlay.
            // PerformaceStatus 1 shows it and opens row 1 to 45; any other value hides it and
            // closes the row to 0.
            IPerformaceInterface performance = this.CurrentDevice as IPerformaceInterface;
            if (performance != null)
            {
                this.gdDisable.Visibility = performance.PerformaceStatus == 1 ? Visibility.Visible : Visibility.Hidden;

                // With animation the row is resized by AnimationEffect with a duration argument of
                // 100, and GridColumnHeightScale_Completed then writes the final height; without
                // it the height is set at once.
                if (isAnimation)
                {
                    // 动画状态变化
                    AnimationEffect.GridColumnHeightScale(this.gdMain.RowDefinitions[1], performance.PerformaceStatus == 1 ? 45 : 0, 100, this.GridColumnHeightScale_Completed);
                }
                else
                {
                    this.gdMain.RowDefinitions[1].Height = performance.PerformaceStatus == 1 ? new GridLength(45) : new GridLength(0);
                }
            }
            else
            {
                this.gdDisable.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 功能列表宽度变化 完成事件
        /// </summary>
        public void GridColumnHeightScale_Completed(object sender, EventArgs e)
        {
            // Detaches itself from the clock, then writes the animation's To value into the row so
            // the row's own Height matches where the animation ended. It expects the first child
            // timeline to be a GridLengthAnimation targeting a RowDefinition.
            ClockGroup clock = sender as ClockGroup;
            if (clock != null)
            {
                clock.Completed -= this.GridColumnHeightScale_Completed;
                GridLengthAnimation l = (GridLengthAnimation)clock.Children[0].Timeline;
                RowDefinition column = Storyboard.GetTarget(l) as RowDefinition;
                column.Height = l.To;
            }
        }

        /// <summary>
        /// 灯效滚动条鼠标滚轮事件
        /// </summary>
        private void ScvLedEffect_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch scrolls the effect strip two lines horizontally: positive Delta
            // moves left, zero or negative moves right. Marking it handled stops the same wheel
            // input from also scrolling vertically.
            ScrollViewer scroll = sender as ScrollViewer;
            if (e.Delta > 0)
            {
                scroll.LineLeft();
                scroll.LineLeft();
            }
            else
            {
                scroll.LineRight();
                scroll.LineRight();
            }

            e.Handled = true;
        }

        #region 通知方法 控件值发生变化 切换设备

        /// <summary>
        /// 灯效改变事件
        /// </summary>
        private bool LedEffectChaged(byte regionId, byte effect)
        {
            // Handles an effect picked in a region page: stores it, refreshes that region page,
            // and for RGB regions reapplies the colour mode, which saves and sends the colours.
            // Single-colour regions are sent as the whole selected profile. Returns true after the
            // RGB path, the SetLedEffectByProfile result for single regions, and false for any
            // other LED type.
            bool result = false;
            // Converts the device region id to the list position used for LedParams, RegionList
            // and _pageRegions.
            int sel = this._currentLed.RegionIdToSelectedId(regionId);
            ProfileLedParam ledParam = this._currentProfile.LedParams[sel];

            // 切换灯效
            ledParam.ActiveEffect = effect;

            // 更新灯效分区 按钮状态
            this.SetLedRegionPageController(sel, ledParam);

            // 更新灯效颜色按钮
            if (this._currentLed.RegionList[sel].LedType == (byte)TgLedRegion.TgLedType.Rgb)
            {
                this._obscCustomColor = this.ColorByteToCollection(ledParam.ColorList); 
                // The selection restarts at the first colour of the new effect.
                this._currentColorId = 0;
                ColorSelecteMode state =
                  ledParam.IsRandomColor
                ? ColorSelecteMode.Random
                : ColorSelecteMode.Custom;
                this.cmbbColorMode.SelectedIndex = (int)state;
                // ColorSelectedModeChanged reads and saves the parameters of _currentRegionId.
                this.ColorSelectedModeChanged(state);
                result = true;
            }
            else if (this._currentLed.RegionList[sel].LedType == (byte)TgLedRegion.TgLedType.Single)
            {
                result = this._currentLed.SetLedEffectByProfile(this.CurrentDevice.sel_profile_id);
            }

            this.frameLedEffect.Focus();

            return result;
        }

        /// <summary>
        /// 灯效改变事件，不通知硬盘刷新灯效
        /// </summary>
        private bool LedEffectChagedNotification(byte regionId, byte effect)
        {
            // Same steps as LedEffectChaged, except that the colour mode is reapplied with setCmd
            // false, single-colour regions trigger no device call, and the result starts true, so
            // it returns true for every LED type.
            bool result = true;
            int sel = this._currentLed.RegionIdToSelectedId(regionId);
            ProfileLedParam ledParam = this._currentProfile.LedParams[sel];

            // 切换灯效
            ledParam.ActiveEffect = effect;

            // 更新灯效分区 按钮状态
            this.SetLedRegionPageController(sel, ledParam);

            // 更新灯效颜色按钮
            if (this._currentLed.RegionList[sel].LedType == (byte)TgLedRegion.TgLedType.Rgb)
            {
                this._obscCustomColor = this.ColorByteToCollection(ledParam.ColorList);
                this._currentColorId = 0;
                ColorSelecteMode state =
                  ledParam.IsRandomColor
                ? ColorSelecteMode.Random
                : ColorSelecteMode.Custom;
                this.cmbbColorMode.SelectedIndex = (int)state;
                this.ColorSelectedModeChanged(state, false);
                result = true;
            }

            this.frameLedEffect.Focus();

            return result;
        }

        /// <summary>
        /// 亮度发生变化
        /// </summary>
        private bool LedBrightnessChanged(byte regionId, byte level)
        {
            int sel = this._currentLed.RegionIdToSelectedId(regionId);
     
            // Only the slider is moved; no device write happens here.
            this._pageRegions[sel].SetBrightnessSliderValue(level);

            return true;
        }

        /// <summary>
        /// 速度发生了改变
        /// </summary>
        private bool LedSpeedChanged(byte regionId, byte speed)
        {
            int sel = this._currentLed.RegionIdToSelectedId(regionId);
            // SpeedLevelZ3.None maps to slider value 2; any other speed byte is used directly as
            // the slider value.
            if (speed == (byte)SpeedLevelZ3.None)
            {
                this._pageRegions[sel].SetSpeedSliderValue(2);
            }
            else
            {
                this._pageRegions[sel].SetSpeedSliderValue(speed);
            }


            return true;
        }

        #endregion

        /// <summary>
        /// 隐藏自定义颜色参数
        /// </summary>
        public void HideCustomColorParam()
        {
            // Sets the colour-panel column (gdMain column 2) by device type and LED type. Mouse:
            // toggle buttons hidden, column closed to 0 for single-colour regions and kept open at
            // 250 for RGB. Keyboard: column closed to 0 either way, with the toggle buttons shown
            // only for RGB so the panel can be reopened. Other device types are left unchanged.
            if (this.CurrentDevice.DevType == DeviceType.Mouse)
            {
                this.btnShowColorParam.Visibility = this.btnExtand.Visibility = Visibility.Hidden;

                if (this._currentLed.RegionList[this._currentRegionId].LedType == (int)TgLedRegion.TgLedType.Single)
                {
                    AnimationEffect.GridColumnWidthScale(this.gdMain.ColumnDefinitions[2], 0, 200, this.GridColumnWidthScale_Completed);
                }
                else if (this._currentLed.RegionList[this._currentRegionId].LedType == (int)TgLedRegion.TgLedType.Rgb)
                {
                    AnimationEffect.GridColumnWidthScale(this.gdMain.ColumnDefinitions[2], 250, 200, this.GridColumnWidthScale_Completed);
                }
            }
            else if(CurrentDevice.DevType == DeviceType.Keyboard)
            {
                // 禁用(区域不可选中)
                if (this._currentLed.RegionList[this._currentRegionId].LedType == (int)TgLedRegion.TgLedType.Single)
                {
                    this.btnShowColorParam.Visibility = this.btnExtand.Visibility = Visibility.Hidden;
                    AnimationEffect.GridColumnWidthScale(this.gdMain.ColumnDefinitions[2], 0, 200, this.GridColumnWidthScale_Completed);
                }
           
                // 静态
                else if (this._currentLed.RegionList[this._currentRegionId].LedType == (int)TgLedRegion.TgLedType.Rgb)
                {
                    this.btnShowColorParam.Visibility = this.btnExtand.Visibility = Visibility.Visible;
                    AnimationEffect.GridColumnWidthScale(this.gdMain.ColumnDefinitions[2], 0, 200, this.GridColumnWidthScale_Completed);

                }
            }


        }

        /// <summary>
        /// 展示自定义颜色参数
        /// </summary>
        public void ShowCustomColorParam()
        {
                    
            // 静态
            if (this._currentLed.RegionList[this._currentRegionId].LedType == (int)TgLedRegion.TgLedType.Rgb)
            {
                // Only RGB regions open the panel: the toggle buttons hide and column 2 animates
                // to 250.
                this.btnShowColorParam.Visibility = this.btnExtand.Visibility = Visibility.Hidden;
                AnimationEffect.GridColumnWidthScale(this.gdMain.ColumnDefinitions[2], 250, 200, this.GridColumnWidthScale_Completed);
            }
        }

        /// <summary>
        /// 功能列表宽度发化 完成事件
        /// </summary>
        public void GridColumnWidthScale_Completed(object sender, EventArgs e)
        {
            // Same step as the row version: detaches the handler and writes the animation's To
            // value into the ColumnDefinition's Width.
            ClockGroup clock = sender as ClockGroup;
            if (clock != null)
            {
                clock.Completed -= this.GridColumnWidthScale_Completed;
                GridLengthAnimation l = (GridLengthAnimation)clock.Children[0].Timeline;
                ColumnDefinition column = Storyboard.GetTarget(l) as ColumnDefinition;
                column.Width = l.To;
            }
        }

        #region 界面响应

        #region Color

        /// <summary>
        /// 选择颜色
        /// </summary>
        private void PickColorChanged(Color color)
        {
            // Live preview only: the highlighted custom button is repainted, but the working list
            // and the device stay unchanged until PickColorComfirm.
            if (this._currenCustomButton != null)
            {
                this._currenCustomButton.Background =
                        new SolidColorBrush(color);
            }
        }

        /// <summary>
        /// 自定义颜色控件中“OK”事件
        /// </summary>
        private void PickColorComfirm(Color color)
        {
           
            // For the CustomFrame1 effect the confirmed colour goes only to the selected slot and
            // _customColor, and only while the preview is a PageKeyboardLedStatic; CurrentColor
            // stays unchanged. For other effects CurrentColor also takes the colour, which
            // btnCustomColor_Click appends when a button tagged -1 is clicked.
            if (this._currentProfile.LedParams[this._currentRegionId].ActiveEffect == (byte)LedEffectIndex.CustomFrame1)
            {
                if (this.frameLedEffect.Content is PageKeyboardLedStatic)
                {
                    this._customColor = color;
                    this.ColorChanged(color, ColorChangeCause.PickColor);
                }
            }
            else
            {
                this.CurrentColor = color;

                this.ColorChanged(color, ColorChangeCause.PickColor);
            }
        }

        /// <summary>
        /// Profile改变响应
        /// </summary>
        private void ProfileSelectedChanged(
            byte profileID,
            int selectedId,
            int oldId)
        {
            // The handler may be called from any thread; the page's controls are touched only on
            // the application dispatcher thread.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                this.SetLedByProfileId(selectedId);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.SetLedByProfileId(selectedId);
                });
            }
        }

        /// <summary>
        /// 颜色模式发生变化
        /// </summary>
        private void ColorSelectedModeChanged(
            ColorSelecteMode mode,
            bool setCmd = true)
        {
            // Applies a colour mode to the current region and saves it; setCmd is passed through
            // SaveColorToDevice to SetLedEffect. The same support check as
            // SetCustomColorController chooses the path.
            ProfileLedParam param = this._currentProfile.LedParams[this._currentRegionId];
            int check = this.CheckSupportCustomColor(param.ActiveEffect);
            if (check == 0)
            {
                this.wpColor.Children.Clear();
                this._currenCustomButton = null;

                this.SetCustomColorControllerEnableState(ColorSelecteMode.None);
                this.cmbbColorMode.SelectedIndex = 0;
                this.cmbbColorMode.IsEnabled = true;
                this.spSelectedKeyCustom.Visibility = Visibility.Hidden;
                // With colours unsupported the working list is still saved unchanged, so the
                // effect itself is sent.
                this.SaveColorToDevice(this._obscCustomColor, setCmd);//发送COMMAND
            }
            else if (check == 2)
            {
                // Custom-frame effects force Custom whatever mode was requested.
                mode = ColorSelecteMode.Custom;
                this.cmbbColorMode.SelectedIndex = (int)ColorSelecteMode.Custom;
                this.cmbbColorMode.IsEnabled = false;
                this.spSelectedKeyCustom.Visibility = Visibility.Visible;
               
                this.SetCustomColorControllerEnableState(mode);
                this.SetCustomColorSelectMode();
                this.ShowCustomColorParam();
                // Indexes the working list with _currentColorId after SetCustomColorSelectMode has
                // clamped it and made sure the list holds at least one colour.
                this._pageColorPicker.SetColorUiOnly(this._obscCustomColor[this._currentColorId]);
                this._customColor = this._obscCustomColor[this._currentColorId];
            }
            else
            {
                this.cmbbColorMode.IsEnabled = true;
                this.spSelectedKeyCustom.Visibility = Visibility.Hidden;

                this.SetCustomColorControllerEnableState(mode);

                if (mode == ColorSelecteMode.Random)
                {
                    // Random clears the button row and empties the working list; SaveColorToDevice
                    // with an empty list leaves the stored ColorList as it was, so switching back
                    // to Custom reloads those colours.
                    param.IsRandomColor = true;
                    this.GenerateCustomColorButton(param.ActiveEffect, 0);
                    this._obscCustomColor = new ObservableCollection<Color>();
                    this.SaveColorToDevice(new ObservableCollection<Color>(), setCmd);//发送COMMAND
                }
                else if (ColorSelecteMode.Custom == mode)
                {
                    // Custom rebuilds the buttons, reloading from the profile if Random emptied
                    // the working list, then saves and shows the selected colour in the picker.
                    param.IsRandomColor = false;
                    this.SetCustomColorSelectMode();
                    this.SaveColorToDevice(this._obscCustomColor, setCmd);//发送COMMAND
                    this._pageColorPicker.SetColorUiOnly(this._obscCustomColor[this._currentColorId]);
                }
            }
        }

        /// <summary>
        /// Rebuilds the custom-colour buttons for the current region. An empty working list is
        /// reloaded from the stored bytes; if those are empty too, the theme colour is stored, sent
        /// as the whole profile, and shown as one button only when that send succeeds. Otherwise
        /// CheckCustomColorCount limits how many buttons appear, and _currentColorId is clamped
        /// into range.
        /// </summary>
        private void SetCustomColorSelectMode()
        {
            ProfileLedParam param = this._currentProfile.LedParams[this._currentRegionId];
            int colorCount = this._obscCustomColor.Count;
            int customCount = 0;

            if (colorCount == 0)
            {
                this._obscCustomColor = this.ColorByteToCollection(param.ColorList);
                colorCount = this._obscCustomColor.Count;
            }

            if(colorCount == 0)
            {
                param.ColorList.Clear();
                param.ColorList.Add(Global.COLOR_THEME.R);
                param.ColorList.Add(Global.COLOR_THEME.G);
                param.ColorList.Add(Global.COLOR_THEME.B);
                this._obscCustomColor = this.ColorByteToCollection(param.ColorList);
                this._currentColorId = 0;

                if( this._currentLed.SetLedEffectByProfile(this.CurrentDevice.sel_profile_id))
                {
                    customCount = 1;
                }
            }
            else
            {
                customCount = this.CheckCustomColorCount(
                param.ActiveEffect,
                colorCount);
            }


            this.GenerateCustomColorButton(param.ActiveEffect, customCount);
            // Example: customCount 1 with _currentColorId 3 gives 0; customCount 0 gives -1, which
            // the next check raises to 0.
            if (this._currentColorId >= customCount)
            {
                this._currentColorId = customCount - 1;
            }

            if (this._currentColorId < 0)
            {
                this._currentColorId = 0;
            }

            this.SetCustomColorButtonState(this._currentColorId);
        }

        /// <summary>
        /// 颜色模式发生变化
        /// </summary>
        private void CmbbColorMode_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // Acts only while the drop-down is open; SelectedIndex writes made by this page while
            // it is closed are ignored, so they do not re-enter ColorSelectedModeChanged or send
            // to the device.
            ComboBox box = sender as ComboBox;
            if (box.IsDropDownOpen)
            {
                int selectedIndex = box.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    // The index maps straight to ColorSelecteMode, following the item order built
                    // in InitPage.
                    this.ColorSelectedModeChanged((ColorSelecteMode)selectedIndex);
                }
            }
        }

        /// <summary>
        /// 选择自定义颜色按钮
        /// </summary>
        private void btnCustomColor_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Tag -1 is handled as an add request that appends CurrentColor; any other Tag selects
            // that index. GenerateCustomColorButton creates tags 0 to count-1.
            int colorId = Convert.ToInt32(btn.Tag);
            if (-1 == colorId)
            {
                this.ColorChanged(this.CurrentColor, ColorChangeCause.AddCustomColor);
            }
            else
            {
                this._currentColorId = colorId;
                this.ColorChanged(this._obscCustomColor[this._currentColorId], ColorChangeCause.SelectCustomColor);
            }
        }

        /// <summary>
        /// 自定义颜色鼠标右键按下
        /// </summary>
        private void btn_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button btn = sender as Button;
            int colorId = Convert.ToInt32(btn.Tag);
            this._currentColorId = colorId;
            // Index 0 is selected but opens no delete menu, so the first colour cannot be removed
            // through this menu.
            if (colorId == 0)
            {
                return;
            }

            this.SetCustomColorButtonState(colorId);

            // 获取鼠标位置
            Win32.POINT cursorPosition = new Win32.POINT();
            Win32.GetCursorPos(out cursorPosition);


            Point dropMenuPosition = new Point();
            dropMenuPosition.X = cursorPosition.X + 1;
            dropMenuPosition.Y = cursorPosition.Y;

            // GetCursorPos gives device pixels while WPF places windows in units of 1/96 inch; at
            // DpiX 144 a cursor at x 300 becomes 200.
            float ratio = System.Drawing.Graphics.FromHwnd(IntPtr.Zero).DpiX;
            dropMenuPosition.X = dropMenuPosition.X * 96 / ratio;
            dropMenuPosition.Y = dropMenuPosition.Y * 96 / ratio;

            // The menu entry is keyed by the colour index; btnDeleteCustomColor_Click reads the
            // index from its sender's Tag.
            Dictionary<int, string> menus = new Dictionary<int, string>();
            menus.Add(colorId, LangLibrary.Language.GetText(LangKey.Delete));
            new WndContextMenu(dropMenuPosition, menus) { ShowInTaskbar = false, Owner = this._mainWindow, ButtonClick = this.btnDeleteCustomColor_Click }.Show();
        }

        /// <summary>
        /// 删除当前自定义按键
        /// </summary>
        public void btnDeleteCustomColor_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            int colorId = Convert.ToInt32(btn.Tag);
            // Removes the colour and keeps the same index selected, stepping back one when the
            // removed colour was last: in [A, B, C], deleting 2 leaves [A, B] with B selected,
            // while deleting 1 leaves [A, C] with C selected.
            if (0 <= colorId)
            {
                this._obscCustomColor.Remove(this._obscCustomColor[colorId]);

                this._currentColorId = colorId;
                if (this._currentColorId == this._obscCustomColor.Count)
                {
                    this._currentColorId--;
                }

                // Rebuilds the buttons, saves the shorter list and shows the newly selected colour
                // in the picker.
                this.ColorChanged(this._obscCustomColor[this._currentColorId], ColorChangeCause.DeleteCustomColor);
            }
        }

      

        #endregion

        #endregion

        /// <summary>
        /// Reads the list as consecutive R, G, B triples from index 0: [255, 0, 0, 0, 0, 255] gives
        /// red then blue. Each position divisible by 3 starts a colour, and an empty list gives an
        /// empty collection.
        /// </summary>
        private ObservableCollection<Color> ColorByteToCollection(List<byte> _colorList)
        {
            ObservableCollection<Color> collection = new ObservableCollection<Color>();
            int num = 0;
            foreach (byte item in _colorList)
            {
                if (num % 3 == 0)
                {
                    Color color = Color.FromRgb(_colorList[num], _colorList[num + 1], _colorList[num + 2]);
                    collection.Add(color);
                }
                num++;
            }
            return collection;
        }

        /// <summary>
        /// 保存颜色至设备
        /// </summary>
        private bool SaveColorToDevice(ObservableCollection<Color> listColor, bool setCmd = true)
        {
            // Writes the given colours into the current region's ProfileLedParam and sends the
            // region's effect, flag, speed and colours through _currentLed.SetLedEffect, returning
            // its result; returns false when there is no LED object or parameter set.
            bool result = false;
            ProfileLedParam ledParam = this._currentProfile.LedParams[this._currentRegionId];
            if (this._currentLed != null && ledParam != null)
            {
                // 存储至本地
                byte[] colorsTemp = new byte[256];
                // Flattens the colours to R, G, B bytes: two colours give colorLen 6.
                int colorLen = 0;
                foreach (Color color in listColor)
                {
                    colorsTemp[colorLen + 0] = color.R;
                    colorsTemp[colorLen + 1] = color.G;
                    colorsTemp[colorLen + 2] = color.B;
                    colorLen += 3;
                }

                byte[] colors = new byte[colorLen];
                Buffer.BlockCopy(colorsTemp, 0, colors, 0, colorLen);
                // ColorList is rewritten only when it differs and the new list is non-empty; an
                // empty list leaves the stored bytes as they are, and the stored bytes are what
                // gets sent.
                if (ledParam.ColorList.Count != colorLen
                    || !ledParam.ColorList.SequenceEqual(colors))
                {
                    if (listColor.Count > 0) // 用于解决在自定义随机时后面返回0的问题
                    {
                        ledParam.ColorList.Clear();
                        foreach (Color color in listColor)
                        {
                            ledParam.ColorList.Add(color.R);
                            ledParam.ColorList.Add(color.G);
                            ledParam.ColorList.Add(color.B);
                        }
                    }
                }

                // The send happens on every call, even when the stored colours were already equal.
                result = this._currentLed.SetLedEffect(
                ledParam.RegionId,
                ledParam.ActiveEffect,
                ledParam.Flag,
                ledParam.Speed,
                ledParam.ColorList, setCmd);
            }

            

            return result;
        }

        /// <summary>
        /// 自定义颜色
        /// </summary>
        private void GenerateCustomColorButton(byte effect, int count)
        {
            // 生成自定义颜色UI
            this.wpColor.Children.Clear();
            // Clearing the row also drops the highlighted button; callers re-highlight through
            // SetCustomColorButtonState.
            this._currenCustomButton = null;
            if (count > 0)
            {
                // count must not exceed the working list, since button i is painted with colour i;
                // its Tag is i, which the click and right-click handlers read back.
                for (int i = 0; i < count; i++)
                {
                    Button newButton = new Button();
                    newButton.Style = (Style)this.FindResource("LedCustomColorButtonStyle");

                    newButton.Tag = i;
                    newButton.Click += this.btnCustomColor_Click;
                    newButton.MouseRightButtonDown += this.btn_MouseRightButtonDown;
                    newButton.Background = new SolidColorBrush(this._obscCustomColor[i]);
                    this.wpColor.Children.Add(newButton);
                }
            }
        }

        /// <summary>
        /// 自定义颜色选项更新
        /// </summary>
        private void SetCustomColorButtonState(int selectedId)
        {
            // Highlights the button whose Tag equals selectedId in theme colours and resets the
            // rest; a Tag of -1 stops the pass. If no Tag matches, _currenCustomButton stays null
            // and picker previews paint nothing.
            this._currenCustomButton = null;
            foreach (Button button in this.wpColor.Children)
            {
                int buttonId = Convert.ToInt32(button.Tag);
                if (-1 == buttonId)
                {
                    return;
                }

                if (buttonId == selectedId)
                {
                    this._currenCustomButton = button;
                    button.BorderBrush = new SolidColorBrush(Global.COLOR_THEME);
                    button.Foreground = new SolidColorBrush(Global.COLOR_THEME);
                }
                else
                {
                    button.BorderBrush = new SolidColorBrush(Global.COLOR_WHITE);
                    button.Foreground = new SolidColorBrush(Global.COLOR_SECONDARY);
                }
            }
        }

        /// <summary>
        /// 颜色发生变化（换色）
        /// </summary>
        private void ColorChanged(Color color, ColorChangeCause cause)
        {
            // Dispatches by cause. Swatch clicks and picker confirmations overwrite the selected
            // colour and save; selecting only moves the highlight and the picker; adding or
            // deleting rebuilds the buttons and saves. Swatch clicks also move the picker, while
            // picker confirmations leave it as it is.
            if (ColorChangeCause.ClickColorBlock == cause)
            {
                this.SetSelectedCustomColor(color, this._currentColorId);
                this.SaveColorToDevice(this._obscCustomColor);
                this._pageColorPicker.SetColor(color);
            }
            else if (ColorChangeCause.PickColor == cause)
            {
                this.SetSelectedCustomColor(color, this._currentColorId);
                this.SaveColorToDevice(this._obscCustomColor);
            }
            else if (ColorChangeCause.SelectCustomColor == cause)
            {
                this.SetCustomColorButtonState(this._currentColorId);
                this._pageColorPicker.SetColor(color);
            }
            else if (ColorChangeCause.AddCustomColor == cause)
            {
                this._obscCustomColor.Add(color);
                // The new colour becomes selected, but CheckCustomColorCount may show fewer
                // buttons than the list holds, in which case SetCustomColorSelectMode clamps the
                // selection back into the visible range.
                this._currentColorId = this._obscCustomColor.Count - 1;
                this.SetCustomColorSelectMode();
                this.SaveColorToDevice(this._obscCustomColor);
            }
            else if (ColorChangeCause.DeleteCustomColor == cause)
            {
                this.SetCustomColorSelectMode();
                this.SaveColorToDevice(this._obscCustomColor);
                this._pageColorPicker.SetColor(color);
            }
        }

        /// <summary>
        /// 改变选中的色块颜色
        /// </summary>
        private void SetSelectedCustomColor(Color color, int colorId)
        {
            // Replaces the colour at colorId by removing it, appending the new one and moving it
            // back. Example: [A, B, C], colorId 1, colour X gives [A, C], then [A, C, X], then
            // Move(2, 1) gives [A, X, C]; with colorId 2 the appended X is already in place. An
            // equal colour or an out-of-range index leaves the list unchanged.
            int customCount = this._obscCustomColor.Count;
            if (customCount > 0 && colorId < customCount)
            {
                // 以前的删除
                if (this._obscCustomColor[colorId] != color)
                {
                    this._obscCustomColor.RemoveAt(colorId);
                    this._obscCustomColor.Add(color);

                    // 被删除的不为最后一个色块
                    if (this._obscCustomColor.Count - 1 != colorId)
                    {
                        this._obscCustomColor.Move(this._obscCustomColor.Count - 1, colorId);
                    }
                }

                // The highlight is refreshed even when the colour was unchanged.
                this.SetCustomColorButtonState(colorId);
            }
        }

        /// <summary>
        /// 色块点击更换颜色
        /// </summary>
        private void btnColorBlock_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Swatch backgrounds are the SolidColorBrush values set in InitPage.
            SolidColorBrush scb = btn.Background as SolidColorBrush;
            Color color = scb.Color;
            this.ColorChanged(color, ColorChangeCause.ClickColorBlock);
        }

        /// <summary>
        /// 选择 前侧/侧 （处于亮度与速度控件之上）
        /// </summary>
        private void btnFrontSide_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Tag is converted to a boolean: true selects front, false selects side.
            bool bFront = Convert.ToBoolean(btn.Tag);
            this.SetFrontSideButtonState(bFront);
        }

        /// <summary>
        /// 设置前、侧按钮是否显示
        /// </summary>
        private void InitFrontSideButtonState(bool isSelectAble)
        {
            // Without the side assets the toggle grid is hidden and the preview is not told which
            // side to show here.
            if (isSelectAble)
            {
                this.SetFrontSideButtonState(true);
            }
            else
            {
                this.gdFrontSide.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 设置前侧 按钮状态
        /// </summary>
        private void SetFrontSideButtonState(bool bFront)
        {
            // The selected side's button takes theme colours and is disabled so it cannot be
            // reselected; the other returns to dark and becomes clickable. The preview page is
            // then switched to match.
            if (bFront)
            {
                this.btnFront.Background = new SolidColorBrush(Global.COLOR_THEME);
                this.btnFront.Foreground = new SolidColorBrush(Global.COLOR_SECONDARY);
                this.btnSide.Background = new SolidColorBrush(Color.FromRgb(0x21, 0x21, 0x21));
                this.btnSide.Foreground = new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
                this.btnFront.IsEnabled = false;
                this.btnSide.IsEnabled = true;
            }
            else
            {
                this.btnFront.Background = new SolidColorBrush(Color.FromRgb(0x21, 0x21, 0x21));
                this.btnFront.Foreground = new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
                this.btnSide.Background = new SolidColorBrush(Global.COLOR_THEME);
                this.btnSide.Foreground = new SolidColorBrush(Global.COLOR_SECONDARY);
                this.btnFront.IsEnabled = true;
                this.btnSide.IsEnabled = false;
            }

            if (this._pageLedEffect != null)
            {
                this._pageLedEffect.SetFrontSide(bFront);
            }
        }

        /// <summary>
        /// 检查是否支持自定义颜色
        /// </summary>
        private int CheckSupportCustomColor(byte effect)
        {
            // Classifies an effect id: 0 for the listed ids, for which callers clear the colour
            // buttons; 2 for CustomFrame1 through CustomFrame5, which force Custom mode; 1 for
            // every other id, which allows either mode.
            int result = 0;

            switch (effect)
            {
                case 0:
                case 3:
                case 11:
                case 139:
                case 26:
                case 147:
                case 29:
                    {
                        result = 0;
                        break;
                    }

                default:
                    {
                        if (effect >= (byte)LedEffectIndex.CustomFrame1 && effect <= (byte)LedEffectIndex.CustomFrame5)
                        {
                            result = 2;
                        }
                        else
                        {
                            result = 1;
                        }

                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// 检查自定义颜色颜色数量
        /// </summary>
        private int CheckCustomColorCount(byte effect, int count)
        {
            // Returns how many custom-colour buttons to show, always 1 or 2: ids 11 and 2 allow 2
            // when more than two colours are stored (5 stored gives 2, 2 stored gives 1); every
            // other id gives 1.
            switch (effect)
            {
                case 1:
                case 4:
                case 9:
                case 20:
                case 21:
                case 22:
                case 132: {
                        count = 1;
                        break;
                    }

                case 11:
                    {
                        if (count > 2) { count = 2; } else { count = 1; }
                        break;
                    }
                case 2:
                    {
                        if (count > 2) { count = 2; } else { count = 1; }
                        break;
                    }
                default:
                    {
                        count = 1;
                        break;
                    }
            }

            return count;
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
            // 鼠标左键按下并拖动
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Drag distance is measured from the press point, not from the previous move:
                // pressed at x 200 and now at 150 gives offset 50, which is added to the current
                // scroll offset on each move event.
                Frame f = (Frame)sender;
                double offset;

                Point p = e.MouseDevice.GetPosition(f);
                offset = this._clickPoint.X - p.X;

                this.scvLedEffect.ScrollToHorizontalOffset(this.scvLedEffect.HorizontalOffset + offset);
            }
        }

        /// <summary>
        /// 鼠标左键按下
        /// </summary>
        private void Content_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stores the press position in the frame's own coordinates for UIElement_OnMouseMove.
            this._clickPoint = e.GetPosition((Frame)sender);
        }

        /// <summary>
        /// 鼠标左键弹起
        /// </summary>
        private void Content_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Both the expand button and hovering the grid open the colour panel; ShowCustomColorParam
        /// does nothing for non-RGB regions.
        /// </summary>
        private void btnExtand_Click(object sender, RoutedEventArgs e)
        {
            this.ShowCustomColorParam();
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            
            this.ShowCustomColorParam();
        }

        private void btnSetSelectedLedOff_Click(object sender, RoutedEventArgs e)
        {
            ProfileLedParam ledParam = this._currentProfile.LedParams[this._currentRegionId];

            // The guard needs a device implementing ICustomLed and an active effect from
            // CustomFrame1 to CustomFrame5.
            if (this.CurrentDevice is ICustomLed && ledParam != null
                && ledParam.ActiveEffect >= (byte)LedEffectIndex.CustomFrame1
                && ledParam.ActiveEffect <= (byte)LedEffectIndex.CustomFrame5)
            {
                PageKeyboardLedStatic pageKeyboardLedStatic = this.frameLedEffect.Content as PageKeyboardLedStatic;
            }
        }

        private void btnSaveCustomColor_Click(object sender, RoutedEventArgs e)
        {
            ProfileLedParam ledParam = this._currentProfile.LedParams[this._currentRegionId];

            // Same guard as btnSetSelectedLedOff_Click.
            if (this.CurrentDevice is ICustomLed && ledParam != null
                && ledParam.ActiveEffect >= (byte)LedEffectIndex.CustomFrame1
                && ledParam.ActiveEffect <= (byte)LedEffectIndex.CustomFrame5)
            {
                PageKeyboardLedStatic pageKeyboardLedStatic = this.frameLedEffect.Content as PageKeyboardLedStatic;

                
            }
        }
    }
}
