/*
 * Drives the LED lighting page for a keyboard or mouse. It builds one PageLedRegionTg and one
 * selector button per LED region, a preview frame holding the static effect page, and a custom
 * colour panel made of a colour-mode combo box, colour swatch buttons, a colour picker and eight
 * fixed colour blocks. Effect, brightness and speed changes arrive through static events
 * subscribed in Loaded and removed in Unloaded; they update the selected profile's LedParams and
 * refresh the region pages. For regions whose LedType is 3, colour edits pass through
 * _obscCustomColor, _currentColorId and _currentRegionId, and SaveColorToDevice writes them back
 * as RGB bytes and sends the effect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BelteTor;
using LangLibrary;
using OEMDriver.Pages.PageModule;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// PageLedTg.xaml 的互動邏輯
    /// </summary>
    public partial class PageLedTg : PageLed
    {
        #region variable

        /// <summary>
        /// Swatch button currently highlighted in wpColor. SetCustomColorButtonState sets it, and
        /// it is cleared whenever the swatches are rebuilt, so PickColorChanged can only preview on
        /// a swatch that is both present and selected.
        /// </summary>
        private Button _currenCustomButton = null;

        /// <summary>
        /// Position of the last left press, relative to the frame that raised it, as recorded by
        /// Content_OnMouseLeftButtonDown.
        /// </summary>
        private Point _clickPoint = new Point(0, 0);

        private object _lockLedColor = new object();

        /// <summary>
        /// The cast is redone on every read; because it uses 'as', the property yields null instead
        /// of throwing when _mainWnd is not a MainWindow.
        /// </summary>
        private MainWindow _mainWindow => _mainWnd as MainWindow;

        #endregion variable

        #region constructor

        /// <summary>
        /// InitializeComponent must run first so the named controls exist; InitPage then reads
        /// CurrentDevice, _currentLed and _currentProfile, so it comes after InitParam. Event
        /// subscriptions wait until Loaded.
        /// </summary>
        public PageLedTg(MainWindow mainWindow, DeviceBase device)
        {
            this.InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();

            this.Loaded += PageLed_Loaded;
            this.Unloaded += PageLed_Unloaded;
        }

        #endregion constructor

        #region event handler

        /// <summary>
        /// Every subscription made here has a matching removal in PageLed_Unloaded, so a page that
        /// is loaded again does not receive each event twice. The MainWindow and PageLedRegionTg
        /// events are reached through their type names, which means they hold a reference to this
        /// page until it unsubscribes.
        /// </summary>
        private void PageLed_Loaded(object sender, RoutedEventArgs e)
        {
            // Design width that zoom ratios are measured against: a page 1665 px wide gives 1665 /
            // 1110 = 1.5.
            _normalWidth = 1110;

            // Pushes the stored profile values into every region page and into the colour panel
            // before the change handlers below are attached.
            SetAllController();

            this.SizeChanged += PageLed_SizeChanged;
            CurrentDevice.ProfileSelectedChanged += ProfileSelectedChanged;

            PageLedRegionTg.LedEffectChanged += LedEffectChaged;
            MainWindow.LedEffectNotification += LedEffectChagedNotification;
            MainWindow.LedBrightnessChanged += LedBrightnessChanged;
            MainWindow.LedSpeedChanged += LedSpeedChanged;

            cmbbColorMode.SelectionChanged += CmbbColorMode_SelectionChanged;
            scvLedEffect.PreviewMouseWheel += ScvLedEffect_PreviewMouseWheel;

            // Lets LedInterface drive the virtual LED preview on the effect page; Unloaded
            // detaches the same delegate.
            LedInterface.SetVirtualLedEffect += _pageLedEffect.SetVirtualLedEffect;
            frameLedEffect.MouseDown += GdDevice_MouseDown;

            LanguageChanged();
            // Passing false sets the notice row height directly, so the page does not animate when
            // it first appears.
            PerformanceChanged(false);
            Global.LanguageChanged += LanguageChanged;

            // The thread does no work of its own; it only queues the zoom onto the dispatcher. The
            // zoom therefore runs as a separate dispatcher operation after Loaded has returned,
            // and it reads ActualWidth at that later moment. IsBackground keeps the thread from
            // holding the process open.
            new Thread(new ThreadStart(delegate
            {
                this.Dispatcher.Invoke(new Action(delegate {
                    //變更大小
                    var ratio = this.ActualWidth / _normalWidth;
                    var frameContent = frameLedEffect.Content as PageLedEffect;
                    if (frameContent != null)
                    {
                        frameContent.Zoom(ratio);
                    }
                }));
            })) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The profile handler is removed only while this page's device is still Global.CurrDevice;
        /// otherwise that subscription stays in place.
        /// </summary>
        private void PageLed_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Global.CurrDevice == CurrentDevice)
            {
                CurrentDevice.ProfileSelectedChanged -= ProfileSelectedChanged;
            }

            LedInterface.SetVirtualLedEffect -= _pageLedEffect.SetVirtualLedEffect;
            this.SizeChanged -= PageLed_SizeChanged;
            PageLedRegionTg.LedEffectChanged -= LedEffectChaged;
            MainWindow.LedEffectNotification -= LedEffectChagedNotification;
            MainWindow.LedBrightnessChanged -= LedBrightnessChanged;
            MainWindow.LedSpeedChanged -= LedSpeedChanged;

            cmbbColorMode.SelectionChanged -= CmbbColorMode_SelectionChanged;
            scvLedEffect.PreviewMouseWheel -= ScvLedEffect_PreviewMouseWheel;
            frameLedEffect.MouseDown -= GdDevice_MouseDown;
            Global.LanguageChanged -= LanguageChanged;
        }

        /// <summary>
        /// Uses the same ratio as the deferred zoom in Loaded, so the effect preview follows every
        /// resize.
        /// </summary>
        private void PageLed_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //變更大小
            var ratio = this.ActualWidth / _normalWidth;
            var frameContent = frameLedEffect.Content as PageLedEffect;
            if (frameContent != null)
            {
                frameContent.Zoom(ratio);
            }
        }

        /// <summary>
        /// A click anywhere on the preview frame collapses the custom colour panel.
        /// </summary>
        private void GdDevice_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HideCustomColorParam();
        }

        #endregion event handler

        #region private method

        private void InitPage()
        {
            cmbbProfile.DataContext = CurrentDevice;
            cmbbColorMode.DataContext = this;

            // Index 0 is random and index 1 is custom. SelectedIndex is assigned by casting
            // ColorSelecteMode to int, and CmbbColorMode_SelectionChanged casts the index back, so
            // this order must stay aligned with those enum values.
            ObservableCollection<KeyValuePair<string, int>> cData = new ObservableCollection<KeyValuePair<string, int>>()
                {
                    new KeyValuePair<string, int>("LangKey.RandomColor", (int)ColorSelecteMode.Random),
                    new KeyValuePair<string, int>("LangKey.CustomColor", (int)ColorSelecteMode.Custom)
                };

            cmbbColorMode.ItemsSource = cData;

            // The pressed state reuses the normal image.
            btnExtand.SetResourceReference(ImageButton.NormalImageProperty, "Theme.Common.Contract.Normal");
            btnExtand.SetResourceReference(ImageButton.HoverImageProperty, "Theme.Common.Contract.Hover");
            btnExtand.SetResourceReference(ImageButton.PressedImageProperty, "Theme.Common.Contract.Normal");

            // Region i gets a page and a button whose Tag is i. The selected region's button is
            // the disabled one, so button 0 starts disabled to match the first page shown below. A
            // single region gets a 160 px button; two or more get 120 px each.
            int regionCount = _currentLed.RegionList.Count;
            _pageRegions = new PageLedRegion[regionCount];
            for (int i = 0; i < regionCount; i++)
            {
                _pageRegions[i] = new PageLedRegionTg(_mainWindow, CurrentDevice, this, i);

                Button btnRegion = new Button();
                btnRegion.Style = (Style)FindResource("LedRegionButtonStyle");
                // A resource reference, not a fixed string, so the label follows language switches
                // without being rebuilt.
                btnRegion.SetResourceReference(Button.ContentProperty, LangLibrary.Language.GetKeyString((LangKey)_currentLed.RegionList[i].NameId));
                btnRegion.SetResourceReference(Button.ForegroundProperty, "Theme.Color.FontColor");
                btnRegion.SetResourceReference(Button.BorderBrushProperty, "Theme.Color.Foreground");
                btnRegion.Width = (regionCount == 1) ? 160 : 120;
                btnRegion.Height = 30;

                btnRegion.Tag = i;
                btnRegion.IsEnabled = (i == 0) ? false : true;
                btnRegion.Click += RegionBtn_Click;

                spRegion.Children.Add(btnRegion);
            }

            // Opens region 0, which assumes RegionList has at least one entry.
            frameRegion.Navigate(_pageRegions[0]);

            if (CurrentDevice.DevType == DeviceType.Keyboard)
            {
                // The front/side toggle is offered only when the side-off image, the side mask and
                // the side path data are all present; otherwise its grid is hidden.
                this.InitFrontSideButtonState((_currentLed.ImgSideLedOff != null) && (_currentLed.ImgSideMask != null) && (_currentLed.LedPathDataSide != null));
                _pageLedEffect = new Keyboard.PageKeyboardLedStatic(_mainWindow, CurrentDevice);
            }
            else if (CurrentDevice.DevType == DeviceType.Mouse)
            {
                this.InitFrontSideButtonState(false);
                // Mice and keyboards both use the static keyboard effect page; Loaded hooks it to
                // the virtual LED effect, so it must be set before navigating.
                _pageLedEffect = new Keyboard.PageKeyboardLedStatic(_mainWindow, CurrentDevice);
            }

            // A device that is neither a keyboard nor a mouse leaves _pageLedEffect unchanged
            // here.
            frameLedEffect.Navigate(_pageLedEffect);

            // Matches on the stored RegionId value, not on position; when several entries have
            // RegionId 1, the last one wins.
            foreach (ProfileLedParam regionParam in _currentProfile.LedParams)
            {
                if (regionParam.RegionId == 1)
                {
                    _obscCustomColor = ColorByteToCollection(regionParam.ColorList);
                }
            }

            // The picker starts on the first stored custom colour, or on the theme colour when the
            // list is empty.
            if (_obscCustomColor.Count == 0)
            {
                CurrentColor = Global.COLOR_THEME;
            }
            else
            {
                CurrentColor = _obscCustomColor[0];
            }

            // The picker reports live changes to PickColorChanged, which only repaints the
            // selected swatch, and confirmed choices to PickColorComfirm, which saves them.
            _pageColorPicker = new PageColorPicker(_mainWindow, CurrentColor, PickColorChanged, PickColorComfirm);
            frameColorPicker.Navigate(_pageColorPicker);

            wpColor.ItemWidth = 36;
            wpColor.ItemHeight = 32;

            // Eight fixed colour blocks labelled 1 to 8. btnColorBlock_Click reads the colour back
            // from Background, so each block must keep a SolidColorBrush.
            var color = new Color[] {
                Color.FromRgb(255,0,0), Color.FromRgb(255,128,0), Color.FromRgb(255,255,0), Color.FromRgb(0,255,0), Color.FromRgb(0,255,255), Color.FromRgb(0,0,255),
                Color.FromRgb(255,0,255), Color.FromRgb(255,255,255)
             };

            for (int i = 0; i < color.Length; i++)
            {
                Button btn = new Button();
                btn.Width = 18;
                btn.Height = 18;
                btn.Content = $"{i + 1}";
                btn.Background = new SolidColorBrush(color[i]);
                btn.Click += btnColorBlock_Click;
                Style sTemp = (Style)FindResource("ButtonColorBlockStyle");
                btn.Style = sTemp;
                wpColors.Children.Add(btn);
            }

            // The panel starts collapsed; HideCustomColorParam decides per device type and LED
            // type how far it closes.
            HideCustomColorParam();
        }

        /// <summary>
        /// Each region's ID is used directly as an index into both LedParams and _pageRegions, so
        /// IDs must run 0..n-1 in step with those arrays.
        /// </summary>
        private void SetAllController()
        {
            foreach (TgLedRegion ledRegion in _currentLed.RegionList)
            {
                SetLedRegionPageController(ledRegion.ID, _currentProfile.LedParams[ledRegion.ID]);
            }

            SetCustomColorController();
        }

        /// <summary>
        /// Sets the region page's effect buttons first, then its parameter sliders for the same
        /// ledParam.
        /// </summary>
        private void SetLedRegionPageController(int sel, ProfileLedParam ledParam)
        {
            _pageRegions[sel].SetEffectButtonState(ledParam.ActiveEffect);
            _pageRegions[sel].SetLedParamControllerState(ledParam);
        }

        /// <summary>
        /// Rebuilds the colour panel for _currentRegionId. SetCustomColorControllerValue reloads
        /// the swatches first; the combo box then takes its mode from IsRandom; finally the
        /// effect's colour support decides the end state. For the audio visualizer, the check uses
        /// the effect mapped from AvsEffect[AvsMode] rather than the visualizer id itself.
        /// </summary>
        public void SetCustomColorController()
        {
            ProfileLedParam currentLedParam = _currentProfile.LedParams[_currentRegionId];

            SetCustomColorControllerValue(currentLedParam.ActiveEffect, currentLedParam.ColorList);

            ColorSelecteMode currentMode = (currentLedParam.IsRandom) ? ColorSelecteMode.Random : ColorSelecteMode.Custom;
            cmbbColorMode.SelectedIndex = (int)currentMode;

            int customColorState;

            if (currentLedParam.ActiveEffect == (byte)LedEffectIndex.SwAudioVisualizer) //AVS
            {
                customColorState = CheckSupportCustomColor((byte)((ILedTg)_currentLed).AvsEffect[(int)currentLedParam.AvsMode]);
            }
            else
            {
                customColorState = CheckSupportCustomColor(currentLedParam.ActiveEffect);
            }


            //0 無色
            //1 無自訂色
            //2 只有自訂色
            if (customColorState == 0)
            {//無色
                // No colours: swatches are removed, the combo shows index 0, and
                // SetCustomColorControllerEnableState(None) raises the masks while keeping the
                // combo above them.
                currentMode = ColorSelecteMode.None;
                wpColor.Children.Clear();
                _currenCustomButton = null;
                cmbbColorMode.SelectedIndex = 0;
                cmbbColorMode.IsEnabled = true;
                spSelectedKeyCustom.Visibility = Visibility.Hidden;
            }
            else if (customColorState == 2)
            {//只有自訂色
                // Custom colours only: the combo is locked on custom and the panel is opened. If
                // _currentColorId is beyond the list, the fixed fallback colour is shown in the
                // picker only; nothing is stored or sent.
                currentMode = ColorSelecteMode.Custom;
                _currenCustomButton = null;
                cmbbColorMode.SelectedIndex = 1;
                cmbbColorMode.IsEnabled = false;
                spSelectedKeyCustom.Visibility = Visibility.Visible;
                ShowCustomColorParam();

                if (_currentColorId < _obscCustomColor.Count)
                {
                    _customColor = _obscCustomColor[_currentColorId];
                    SetCustomColorButtonState(_currentColorId);
                }
                else
                {
                    _customColor = Color.FromRgb(250, 185, 49);
                }

                _pageColorPicker.SetColorUiOnly(_customColor);
            }
            else
            {
                // The effect allows both modes, so the mode taken from IsRandom stands and the
                // combo stays usable.
                cmbbColorMode.IsEnabled = true;
                spSelectedKeyCustom.Visibility = Visibility.Hidden;
                if (_currentColorId < _obscCustomColor.Count)
                {
                    SetCustomColorButtonState(_currentColorId);
                }
            }

            SetCustomColorControllerEnableState(currentMode);
        }

        /// <summary>
        /// Acts only on regions whose LedType is 3. It resets the selection to slot 0 and creates
        /// one swatch per stored colour, with no cap from CheckCustomColorCount at this point.
        /// </summary>
        private void SetCustomColorControllerValue(byte effectId, List<byte> colorList)
        {
            var currLedRegion = _currentLed.RegionList[_currentRegionId];
            if (currLedRegion.LedType == 3)
            {
                _obscCustomColor = ColorByteToCollection(colorList);
                _currentColorId = 0;
                GenerateCustomColorButton(effectId, _obscCustomColor.Count);
                _pageColorPicker.SetColor(CurrentColor);
            }
        }

        /// <summary>
        /// Both None and Random show all five masks and differ only in z-order. None puts the combo
        /// (3) above its mask (2), so the mode can still be changed; Random puts the mask (3) above
        /// the combo (2). Custom hides every mask.
        /// </summary>
        private void SetCustomColorControllerEnableState(ColorSelecteMode mode)
        {
            if (mode == ColorSelecteMode.None)
            {
                gdMaskLabel.Visibility = Visibility.Visible;
                gdMaskWrapPanel.Visibility = Visibility.Visible;
                gdMaskMain.Visibility = Visibility.Visible;
                gdMaskCombobox.Visibility = Visibility.Visible;
                gdMaskBottom.Visibility = Visibility.Visible;
                Panel.SetZIndex(gdMaskCombobox, 2);
                Panel.SetZIndex(cmbbColorMode, 3);
            }
            else if (ColorSelecteMode.Custom == mode)
            {
                gdMaskLabel.Visibility = Visibility.Hidden;
                gdMaskWrapPanel.Visibility = Visibility.Hidden;
                gdMaskMain.Visibility = Visibility.Hidden;
                gdMaskCombobox.Visibility = Visibility.Hidden;
                gdMaskBottom.Visibility = Visibility.Hidden;
                Panel.SetZIndex(gdMaskCombobox, 3);
                Panel.SetZIndex(cmbbColorMode, 2);
            }
            else
            {
                gdMaskLabel.Visibility = Visibility.Visible;
                gdMaskWrapPanel.Visibility = Visibility.Visible;
                gdMaskMain.Visibility = Visibility.Visible;
                gdMaskCombobox.Visibility = Visibility.Visible;
                gdMaskBottom.Visibility = Visibility.Visible;
                Panel.SetZIndex(gdMaskCombobox, 3);
                Panel.SetZIndex(cmbbColorMode, 2);
            }
        }

        /// <summary>
        /// 更線燈效profile對應的值
        /// </summary>
        /// <param name="selectedId">燈效的profile ID</param>
        private void SetLedByProfileId(int selectedId)
        {
            // sel is the position in the selected profile's LedParams and is used as the region
            // index. Every region page is refreshed. Only the current region reloads
            // _obscCustomColor, and only when that region's LedType is 3 does it re-apply the
            // colour mode. That path goes through ColorSelectedModeChanged with setCmd left at
            // true.
            int sel = 0;
            foreach (ProfileLedParam regionParam in CurrentDevice.ObscProfiles[selectedId].LedParams)
            {
                if (sel == _currentRegionId)
                {
                    _obscCustomColor = ColorByteToCollection(regionParam.ColorList);
                }
                SetLedRegionPageController(sel, regionParam);

                var currLedRegion = _currentLed.RegionList[_currentRegionId];
                if (currLedRegion.LedType == 3 && sel == _currentRegionId)
                {
                    ColorSelecteMode currentMode = (regionParam.IsRandom) ? ColorSelecteMode.Random : ColorSelecteMode.Custom;
                    cmbbColorMode.SelectedIndex = (int)currentMode;

                    ColorSelectedModeChanged(currentMode);
                }

                sel++;
            }
        }

        #endregion private method

        #region event handler

        /// <summary>
        /// Tag holds the region index assigned in InitPage. The clicked button is disabled to mark
        /// it as the selection. The loop casts each child to Button, which holds because InitPage
        /// adds only Buttons to spRegion.
        /// </summary>
        private void RegionBtn_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                _currentRegionId = (int)button.Tag;
                frameRegion.Navigate(_pageRegions[_currentRegionId]);

                foreach (Button btn in spRegion.Children)
                {
                    if (btn != null)
                    {
                        btn.IsEnabled = (btn == button) ? false : true;
                    }
                }

                // The colour panel is rebuilt for the new region and then collapsed again.
                SetCustomColorController();
                HideCustomColorParam();
            }
        }

        /// <summary>
        /// Forwards the language switch to every region page that exists.
        /// </summary>
        private void LanguageChanged()
        {
            foreach (var pageRegion in _pageRegions)
            {
                if (pageRegion != null)
                {
                    pageRegion.LanguageChanged();
                }
            }
        }

        /// <summary>
        /// Only devices implementing IPerformaceInterface are checked. Status 1 shows gdDisable and
        /// opens row 1 to 45; any other status closes it to 0. With animation the change runs with
        /// a duration argument of 100, and the completion handler fixes the final height.
        /// </summary>
        public void PerformanceChanged(bool isAnimation = true)
        {
            var device = CurrentDevice as IPerformaceInterface;
            if (device != null)
            {
                gdDisable.Visibility = (device.PerformaceStatus == 1) ? Visibility.Visible : Visibility.Hidden;
                if (isAnimation)
                {
                    AnimationEffect.GridColumnHeightScale(gdMain.RowDefinitions[1], (device.PerformaceStatus == 1) ? 45 : 0, 100, GridColumnHeightScale_Completed);
                }
                else
                {
                    gdMain.RowDefinitions[1].Height = (device.PerformaceStatus == 1) ? new GridLength(45) : new GridLength(0);
                }
            }
            else
            {
                gdDisable.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Detaches itself so it runs once per animation, then writes the animation's To value onto
        /// the target row so the height persists after the clock ends. It assumes the group's first
        /// child is a GridLengthAnimation that targets a RowDefinition.
        /// </summary>
        public void GridColumnHeightScale_Completed(object sender, EventArgs e)
        {
            var clockGroup = sender as ClockGroup;
            if (clockGroup != null)
            {
                clockGroup.Completed -= GridColumnHeightScale_Completed;
                GridLengthAnimation gla = (GridLengthAnimation)clockGroup.Children[0].Timeline;

                RowDefinition target = Storyboard.GetTarget(gla) as RowDefinition;
                target.Height = gla.To;
            }
        }

        /// <summary>
        /// Turns the vertical wheel into horizontal scrolling, two lines per notch: a positive
        /// Delta moves left, anything else moves right. Setting Handled stops the ScrollViewer's
        /// own wheel handling.
        /// </summary>
        private void ScvLedEffect_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;

            if (e.Delta > 0)//視窗往左滾
            {
                scrollViewer.LineLeft();
                scrollViewer.LineLeft();
            }
            else//往右滾
            {
                scrollViewer.LineRight();
                scrollViewer.LineRight();
            }

            e.Handled = true;
        }

        /// <summary>
        /// The hardware region id is first mapped to a list index. The new effect is written into
        /// the profile and the region page is refreshed. For a LedType 3 region the colours are
        /// reloaded, the selection returns to slot 0, and the mode is re-applied with sending
        /// enabled; note that ColorSelectedModeChanged works on _currentRegionId. Result: true for
        /// LedType 3, the outcome of SetLedEffectByProfile for LedType 1, and false for any other
        /// type.
        /// </summary>
        private bool LedEffectChaged(byte regionId, byte effect)
        {
            bool res = false;

            int sel = _currentLed.RegionIdToSelectedId(regionId);

            ProfileLedParam currentLedParam = _currentProfile.LedParams[sel];

            currentLedParam.ActiveEffect = effect;

            SetLedRegionPageController(sel, currentLedParam);

            if (_currentLed.RegionList[sel].LedType == 3)
            {
                _obscCustomColor = ColorByteToCollection(currentLedParam.ColorList);
                _currentColorId = 0;

                ColorSelecteMode currentMode = (currentLedParam.IsRandom) ? ColorSelecteMode.Random : ColorSelecteMode.Custom;
                cmbbColorMode.SelectedIndex = (int)currentMode;

                ColorSelectedModeChanged(currentMode);
                res = true;
            }
            else if (_currentLed.RegionList[sel].LedType == 1)
            {
                res = _currentLed.SetLedEffectByProfile(CurrentDevice.sel_profile_id);
            }

            // Moves keyboard focus to the effect preview after the change.
            frameLedEffect.Focus();
            return res;
        }

        /// <summary>
        /// Mirrors LedEffectChaged for changes reported through MainWindow, but passes setCmd false
        /// into ColorSelectedModeChanged, has no LedType 1 branch, and always returns true.
        /// </summary>
        private bool LedEffectChagedNotification(byte regionId, byte effect)
        {
            bool res = true;

            int sel = _currentLed.RegionIdToSelectedId(regionId);

            ProfileLedParam currentLedParam = _currentProfile.LedParams[sel];

            currentLedParam.ActiveEffect = effect;

            SetLedRegionPageController(sel, currentLedParam);

            if (_currentLed.RegionList[sel].LedType == 3)
            {
                _obscCustomColor = ColorByteToCollection(currentLedParam.ColorList);
                _currentColorId = 0;

                ColorSelecteMode currentMode = (currentLedParam.IsRandom) ? ColorSelecteMode.Random : ColorSelecteMode.Custom;
                cmbbColorMode.SelectedIndex = (int)currentMode;

                ColorSelectedModeChanged(currentMode, false);
                res = true;
            }

            frameLedEffect.Focus();
            return res;
        }

        /// <summary>
        /// The slider is updated for the mapped region index; nothing is written to the profile
        /// here.
        /// </summary>
        private bool LedBrightnessChanged(byte regionId, byte level)
        {
            //刷新亮度
            int sel = _currentLed.RegionIdToSelectedId(regionId);
            _pageRegions[sel].SetBrightnessSliderValue(level);

            return true;
        }

        /// <summary>
        /// A reported speed of 0 is shown on the slider as 2; every other value is shown as it
        /// arrives.
        /// </summary>
        private bool LedSpeedChanged(byte regionId, byte speed)
        {
            //刷新速度
            int sel = _currentLed.RegionIdToSelectedId(regionId);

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
        /// On a keyboard the reopen buttons are always hidden; the column shrinks to 0 for LedType
        /// 1 and is kept at 250 for LedType 3, so the panel stays open there. On a mouse the column
        /// closes to 0 for both types, and LedType 3 shows the reopen buttons. Other LED types
        /// leave the column unchanged.
        /// </summary>
        public void HideCustomColorParam()
        {
            if (CurrentDevice.DevType == DeviceType.Keyboard)
            {
                btnShowColorParam.Visibility = btnExtand.Visibility = Visibility.Hidden;
                if (_currentLed.RegionList[_currentRegionId].LedType == 1) //不使用自訂顏色
                {
                    AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[2], 0, 200, GridColumnWidthScale_Completed);
                }
                else if (_currentLed.RegionList[_currentRegionId].LedType == 3) //自訂顏色
                {
                    AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[2], 250, 200, GridColumnWidthScale_Completed);
                }
            }
            else if (CurrentDevice.DevType == DeviceType.Mouse)
            {
                if (_currentLed.RegionList[_currentRegionId].LedType == 1) //不使用自訂顏色
                {
                    btnShowColorParam.Visibility = btnExtand.Visibility = Visibility.Hidden;
                    AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[2], 0, 200, GridColumnWidthScale_Completed);
                }
                else if (_currentLed.RegionList[_currentRegionId].LedType == 3)
                {
                    btnShowColorParam.Visibility = btnExtand.Visibility = Visibility.Visible;
                    AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[2], 0, 200, GridColumnWidthScale_Completed);
                }
            }
        }

        /// <summary>
        /// Opens column 2 to 250 only for LedType 3 regions and hides the reopen buttons while the
        /// panel is open.
        /// </summary>
        public void ShowCustomColorParam()
        {
            if (_currentLed.RegionList[_currentRegionId].LedType == 3) //自訂顏色
            {
                btnShowColorParam.Visibility = btnExtand.Visibility = Visibility.Hidden;
                AnimationEffect.GridColumnWidthScale(gdMain.ColumnDefinitions[2], 250, 200, GridColumnWidthScale_Completed);
            }
        }

        /// <summary>
        /// Same pattern as GridColumnHeightScale_Completed: detach, then write the final To width
        /// onto the ColumnDefinition.
        /// </summary>
        public void GridColumnWidthScale_Completed(object sender, EventArgs e)
        {
            var clockGroup = sender as ClockGroup;
            if (clockGroup != null)
            {
                clockGroup.Completed -= GridColumnWidthScale_Completed;
                GridLengthAnimation gla = (GridLengthAnimation)clockGroup.Children[0].Timeline;

                ColumnDefinition target = Storyboard.GetTarget(gla) as ColumnDefinition;
                target.Width = gla.To;
            }
        }

        /// <summary>
        /// Live preview only: the selected swatch is repainted, while _obscCustomColor, the profile
        /// and the device are left unchanged until the colour is confirmed.
        /// </summary>
        private void PickColorChanged(Color color)
        {
            if (_currenCustomButton != null) {
                _currenCustomButton.Background = new SolidColorBrush(color);
            }
        }

        /// <summary>
        /// Confirmation is ignored while the active effect is CustomFrame1. Otherwise the colour
        /// becomes CurrentColor and goes through the PickColor path, which writes it into the
        /// selected slot and sends it, without moving the picker again.
        /// </summary>
        private void PickColorComfirm(Color color)
        {
            ProfileLedParam currentLedParam = _currentProfile.LedParams[_currentRegionId];

            if (currentLedParam.ActiveEffect != (byte)LedEffectIndex.CustomFrame1)
            {
                CurrentColor = color;
                ColorChanged(color, ColorChangeCause.PickColor);
            }
        }

        /// <summary>
        /// The event may be raised off the UI thread. Dispatcher.Invoke runs the update
        /// synchronously on the UI thread, so the caller waits until the controls have been
        /// refreshed.
        /// </summary>
        private void ProfileSelectedChanged(byte profileID, int selectedId, int oldId)
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                SetLedByProfileId(selectedId);
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SetLedByProfileId(selectedId);
                }));
            }
        }

        /// <summary>
        /// Applies a colour mode to the current region. Colour support is checked on the raw
        /// ActiveEffect. Example: effect 14 lies in 13..17, giving state 2; effect 5 gives state 0;
        /// effect 2 gives state 1. setCmd is forwarded into SaveColorToDevice in every branch that
        /// saves. The state 2 branch does not call it; there, any send comes from
        /// SetCustomColorSelectMode.
        /// </summary>
        private void ColorSelectedModeChanged(ColorSelecteMode mode, bool setCmd = true)
        {
            ProfileLedParam currentLedParam = _currentProfile.LedParams[_currentRegionId];

            {
                int customColorState = CheckSupportCustomColor(currentLedParam.ActiveEffect);

                //0 無色
                //1 無自訂色
                //2 只有自訂色
                if (customColorState == 0)
                {//無色
                    wpColor.Children.Clear();
                    _currenCustomButton = null;
                    SetCustomColorControllerEnableState(ColorSelecteMode.None);
                    cmbbColorMode.SelectedIndex = 0;
                    cmbbColorMode.IsEnabled = true;
                    spSelectedKeyCustom.Visibility = Visibility.Hidden;
                    // No colours: the existing colour list is still saved and the effect is
                    // re-sent unchanged.
                    SaveColorToDevice(_obscCustomColor, setCmd);
                }
                else if (customColorState == 2)
                {//只有自訂色
                    mode = ColorSelecteMode.Custom;
                    cmbbColorMode.SelectedIndex = 1;
                    cmbbColorMode.IsEnabled = false;
                    spSelectedKeyCustom.Visibility = Visibility.Visible;
                    SetCustomColorControllerEnableState(mode);
                    SetCustomColorSelectMode();
                    ShowCustomColorParam();
                    // Reads _obscCustomColor[_currentColorId], which relies on
                    // SetCustomColorSelectMode having left at least one colour and a clamped
                    // index.
                    _pageColorPicker.SetColorUiOnly(_obscCustomColor[_currentColorId]);
                    _customColor = _obscCustomColor[_currentColorId];
                }
                else
                {
                    cmbbColorMode.IsEnabled = true;
                    spSelectedKeyCustom.Visibility = Visibility.Hidden;

                    SetCustomColorControllerEnableState(mode);

                    if (ColorSelecteMode.Random == mode)
                    {
                        // Random removes all swatches and saves an empty collection, which clears
                        // the profile's ColorList before the effect is sent.
                        GenerateCustomColorButton(currentLedParam.ActiveEffect, 0);
                        SaveColorToDevice(new ObservableCollection<Color>(), setCmd);
                    }
                    else
                    {
                        if (ColorSelecteMode.Custom == mode)
                        {
                            SetCustomColorSelectMode();
                            SaveColorToDevice(_obscCustomColor, setCmd);
                            _pageColorPicker.SetColorUiOnly(_obscCustomColor[_currentColorId]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure the current region has colours, then rebuilds the swatches and clamps the
        /// selection. An empty list is first reloaded from the profile. If it is still empty, the
        /// theme colour is seeded into ColorList and the whole profile is sent; one swatch appears
        /// only if that send succeeds, otherwise none do. A non-empty list is capped by
        /// CheckCustomColorCount, and only the first count colours get swatches, while the
        /// collection itself is not trimmed.
        /// </summary>
        private void SetCustomColorSelectMode()
        {
            ProfileLedParam currentLedParam = _currentProfile.LedParams[_currentRegionId];

            int count = _obscCustomColor.Count;

            if (count == 0)
            {
                _obscCustomColor = ColorByteToCollection(currentLedParam.ColorList);
                count = _obscCustomColor.Count;
            }

            if (count == 0)
            {
                currentLedParam.ColorList.Clear();
                currentLedParam.ColorList.Add(Global.COLOR_THEME.R);
                currentLedParam.ColorList.Add(Global.COLOR_THEME.G);
                currentLedParam.ColorList.Add(Global.COLOR_THEME.B);
                _obscCustomColor = ColorByteToCollection(currentLedParam.ColorList);
                _currentColorId = 0;

                if (_currentLed.SetLedEffectByProfile(CurrentDevice.sel_profile_id))
                {
                    count = 1;
                }

            }
            else
            {
                count = CheckCustomColorCount(currentLedParam.ActiveEffect, count);
            }

            GenerateCustomColorButton(currentLedParam.ActiveEffect, count);

            // Clamps into 0..count-1. Example: three colours with effect 2 and selection 2 gives
            // count 2, so the selection becomes 1; with count 0, -1 is raised back to 0.
            if (_currentColorId >= count)
            {
                _currentColorId = count - 1;
            }

            if (_currentColorId < 0)
            {
                _currentColorId = 0;
            }

            SetCustomColorButtonState(_currentColorId);
        }

        /// <summary>
        /// Changes made while the drop-down is closed come from code setting SelectedIndex, such as
        /// SetCustomColorController or LedEffectChaged, and are ignored here; only a pick from the
        /// open list re-applies the mode.
        /// </summary>
        private void CmbbColorMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;

            if (!comboBox.IsDropDownOpen)
            {
                return;
            }

            var selectedIndex = comboBox.SelectedIndex;
            if (selectedIndex >= 0)
            {
                ColorSelectedModeChanged((ColorSelecteMode)selectedIndex);
            }
        }
        #endregion event handler

        #region btn event
        /// <summary>
        /// Tag -1 marks the add button, which appends CurrentColor as a new slot; any other Tag
        /// selects that slot and moves the picker to its colour.
        /// </summary>
        private void btnCustomColor_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            int colorId = System.Convert.ToInt32(button.Tag);

            if (-1 == colorId)
            {
                ColorChanged(CurrentColor, ColorChangeCause.AddCustomColor);
            }
            else
            {
                _currentColorId = colorId;
                ColorChanged(_obscCustomColor[_currentColorId], ColorChangeCause.SelectCustomColor);
            }
        }

        /// <summary>
        /// Right-click first selects the slot. Slot 0 cannot be deleted, so no menu opens for it.
        /// The cursor position, shifted 1 px right, is converted from device pixels to 96-DPI units
        /// using the horizontal DPI for both axes. Example at 144 DPI: (300, 600) becomes (301 × 96
        /// / 144, 600 × 96 / 144) = (200.67, 400).
        /// </summary>
        private void btn_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var button = sender as Button;
            int colorId = System.Convert.ToInt32(button.Tag);

            _currentColorId = colorId;

            if (colorId == 0)
            {
                return;
            }

            SetCustomColorButtonState(colorId);

            Window wnd = Window.GetWindow(this);
            BelteTor.Win32.POINT point = new BelteTor.Win32.POINT();
            BelteTor.Win32.GetCursorPos(out point);
            Point pos = new Point();
            pos.X = point.X + 1;
            pos.Y = point.Y;

            float dpiX = System.Drawing.Graphics.FromHwnd(IntPtr.Zero).DpiX;
            pos.X = pos.X * 96 / dpiX;
            pos.Y = pos.Y * 96 / dpiX;

            Dictionary<int, string> selVal = new Dictionary<int, string>();
            selVal.Add(colorId, LangLibrary.Language.GetText(LangKey.delete));
            // The menu's only entry is keyed by colorId, and btnDeleteCustomColor_Click reads that
            // id back from the clicked button's Tag.
            new WndContextMenu(pos, selVal) { ShowInTaskbar = false, Owner = wnd, ButtonClick = btnDeleteCustomColor_Click }.Show();
        }

        /// <summary>
        /// Removes the chosen colour and keeps the selection at the same index, stepping back one
        /// when the removed colour was last. Example: deleting index 2 of three leaves two colours
        /// with the selection on 1. The Delete path of ColorChanged then rebuilds the swatches,
        /// sends the colours and moves the picker.
        /// </summary>
        public void btnDeleteCustomColor_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            int colorId = System.Convert.ToInt32(button.Tag);

            if (0 <= colorId)
            {
                _obscCustomColor.Remove(_obscCustomColor[colorId]);
                _currentColorId = colorId;
                if (_currentColorId == _obscCustomColor.Count)
                {
                    _currentColorId--;
                }
                ColorChanged(_obscCustomColor[_currentColorId], ColorChangeCause.DeleteCustomColor);
            }
        }
        #endregion btn event

        #region data convert

        /// <summary>
        /// Reads the list as consecutive R, G, B triples starting at index 0, creating one colour
        /// at every index divisible by 3. Example: [255, 0, 0, 0, 0, 255] gives red and then blue.
        /// </summary>
        private ObservableCollection<Color> ColorByteToCollection(List<byte> _colorList)
        {
            ObservableCollection<Color> color = new ObservableCollection<Color>();

            int index = 0;//代表第幾個byte
            foreach (byte ledColor in _colorList)
            {
                if (index % 3 == 0)
                {
                    Color br = Color.FromRgb(_colorList[index], _colorList[index + 1], _colorList[index + 2]);
                    color.Add(br);
                }
                ++index;
            }

            return color;
        }

        /// <summary>
        /// Packs the colours into R, G, B bytes and replaces the profile's ColorList only when its
        /// length or content differs. It then sends the region's effect, flag, speed and ColorList
        /// through SetLedEffect in every case, with setCmd forwarded. It returns false without
        /// sending when _currentLed or the region's parameters are null.
        /// </summary>
        private bool SaveColorToDevice(ObservableCollection<Color> listColor, bool setCmd = true)
        {
            bool res = false;
            ProfileLedParam currentLedParam = _currentProfile.LedParams[_currentRegionId];

            if (_currentLed != null && currentLedParam != null)
            {
                // Scratch buffer of 256 bytes, room for 85 colour triples; index ends at three
                // times the colour count, so an empty list gives a zero-length result.
                byte[] arrColorList = new byte[256];
                int index = 0;

                foreach (var color in listColor)
                {
                    arrColorList[index] = color.R;
                    arrColorList[index + 1] = color.G;
                    arrColorList[index + 2] = color.B;
                    index += 3;
                }

                byte[] resColor = new byte[index];
                Buffer.BlockCopy(arrColorList, 0, resColor, 0, index);

                if (currentLedParam.ColorList.Count != index || !currentLedParam.ColorList.SequenceEqual(resColor))
                {
                    currentLedParam.ColorList.Clear();

                    foreach (var color in listColor)
                    {
                        currentLedParam.ColorList.Add(color.R);
                        currentLedParam.ColorList.Add(color.G);
                        currentLedParam.ColorList.Add(color.B);
                    }
                }

                res = _currentLed.SetLedEffect(currentLedParam.RegionId, currentLedParam.ActiveEffect, currentLedParam.Flag, currentLedParam.Speed, currentLedParam.ColorList, setCmd);
            }

            return res;
        }

        /// <summary>
        /// Creates one swatch per slot for the first count colours, so count must not exceed
        /// _obscCustomColor.Count. Each swatch's Tag is its slot index. An add button with Tag -1
        /// is appended only for effects 2 and 11 when fewer than two swatches exist. A count of 0
        /// returns before that step, so no add button appears then.
        /// </summary>
        private void GenerateCustomColorButton(byte effect, int count)
        {
            wpColor.Children.Clear();
            _currenCustomButton = null;
            if (count == 0)
            {
                return;
            }

            int buttonCount = count;
            for (int i = 0; i < buttonCount; i++)
            {
                Button button = new Button();
                button.Style = (Style)FindResource("LedCustomColorButtonStyle");
                button.Tag = i;
                button.Click += btnCustomColor_Click;
                button.MouseRightButtonDown += btn_MouseRightButtonDown;

                button.Background = new SolidColorBrush(_obscCustomColor[i]);

                wpColor.Children.Add(button);
            }

            if (effect == 2 && count < 2)
            {
                Button buttonAdd = new Button();
                buttonAdd.Style = (Style)FindResource("LedCustomColorAddButtonStyle");
                buttonAdd.Tag = -1;
                buttonAdd.Click += btnCustomColor_Click;
                buttonAdd.Background = new SolidColorBrush(Global.COLOR_THEME);

                wpColor.Children.Add(buttonAdd);
            }
            else if (effect == 11 && count < 2)
            {
                Button buttonAdd = new Button();
                buttonAdd.Style = (Style)FindResource("LedCustomColorAddButtonStyle");
                buttonAdd.Tag = -1;
                buttonAdd.Click += btnCustomColor_Click;
                buttonAdd.Background = new SolidColorBrush(Global.COLOR_THEME);

                wpColor.Children.Add(buttonAdd);
            }
        }

        /// <summary>
        /// Highlights the swatch whose Tag equals selectedId and resets the rest. The loop stops at
        /// the add button, which GenerateCustomColorButton always places last. If no swatch
        /// matches, _currenCustomButton stays null and live preview has no target.
        /// </summary>
        private void SetCustomColorButtonState(int selectedId)
        {
            _currenCustomButton = null;
            foreach (var child in wpColor.Children)
            {
                Button button = (Button)child;
                int colorId = System.Convert.ToInt32(button.Tag);

                if (-1 == colorId)
                {
                    return;
                }
                else
                {
                    if (colorId == selectedId)
                    {
                        _currenCustomButton = button;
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
        }

        /// <summary>
        /// Central handler for colour edits, keyed by cause. PickColor skips moving the picker
        /// because the colour came from it. SelectCustomColor only changes the highlight and the
        /// picker and saves nothing. AddCustomColor appends the colour, selects the new slot and
        /// rebuilds the swatches, where the count cap applies, before sending.
        /// </summary>
        private void ColorChanged(Color color, ColorChangeCause cause)
        {
            if (ColorChangeCause.ClickColorBlock == cause)
            {
                // A colour block writes its colour into the selected slot, sends it, then moves
                // the picker to match.
                SetSelectedCustomColor(color, _currentColorId);
                SaveColorToDevice(_obscCustomColor);
                _pageColorPicker.SetColor(color);
            }
            else if (ColorChangeCause.PickColor == cause)
            {
                SetSelectedCustomColor(color, _currentColorId);
                SaveColorToDevice(_obscCustomColor);
            }
            else if (ColorChangeCause.SelectCustomColor == cause)
            {
                SetCustomColorButtonState(_currentColorId);
                _pageColorPicker.SetColor(color);
            }
            else if (ColorChangeCause.AddCustomColor == cause)
            {
                _obscCustomColor.Add(color);
                _currentColorId = _obscCustomColor.Count - 1;
                SetCustomColorSelectMode();
                SaveColorToDevice(_obscCustomColor);
            }
            else if (ColorChangeCause.DeleteCustomColor == cause)
            {
                SetCustomColorSelectMode();
                SaveColorToDevice(_obscCustomColor);
                _pageColorPicker.SetColor(color);
            }
        }

        /// <summary>
        /// Replaces one slot while keeping its position. Example: [A, B, C] with D at index 0
        /// becomes [B, C], then [B, C, D], then Move(2, 0) gives [D, B, C]. An unchanged colour
        /// skips the rewrite. An empty list or an index out of range changes nothing, including the
        /// highlight.
        /// </summary>
        private void SetSelectedCustomColor(Color color, int colorId)
        {
            int count = _obscCustomColor.Count;

            if (count > 0 && colorId < count)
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

        /// <summary>
        /// The block's colour is read back from its SolidColorBrush background set in InitPage.
        /// </summary>
        private void btnColorBlock_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var tempBrush = button.Background as SolidColorBrush;
            var color = tempBrush.Color;

            ColorChanged(color, ColorChangeCause.ClickColorBlock);
        }

        /// <summary>
        /// The button's Tag converts to true for the front face and false for the side face.
        /// </summary>
        private void btnFrontSide_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            SetFrontSideButtonState(Convert.ToBoolean(button.Tag));
        }

        /// <summary>
        /// When side LEDs are available the front face starts selected; otherwise the toggle grid
        /// is hidden.
        /// </summary>
        private void InitFrontSideButtonState(bool isSelectAble)
        {
            if (isSelectAble)
            {
                SetFrontSideButtonState(true);
            }
            else
            {
                this.gdFrontSide.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The active face gets the theme background and is disabled, so only the other face can be
        /// clicked. The choice is forwarded to the effect page when one exists.
        /// </summary>
        private void SetFrontSideButtonState(bool bFront)
        {
            if (bFront)
            {
                btnFront.Background = new SolidColorBrush(Global.COLOR_THEME);
                btnFront.Foreground = new SolidColorBrush(Global.COLOR_SECONDARY);
                btnSide.Background = new SolidColorBrush(Color.FromRgb(33, 33, 33));
                btnSide.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                btnFront.IsEnabled = false;
                btnSide.IsEnabled = true;
            }
            else
            {
                btnFront.Background = new SolidColorBrush(Color.FromRgb(33, 33, 33));
                btnFront.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                btnSide.Background = new SolidColorBrush(Global.COLOR_THEME);
                btnSide.Foreground = new SolidColorBrush(Global.COLOR_SECONDARY);
                btnFront.IsEnabled = true;
                btnSide.IsEnabled = false;
            }

            if (_pageLedEffect != null)
            {
                _pageLedEffect.SetFrontSide(bFront);
            }
        }

        /// <summary>
        /// 檢察是否支援自訂色
        /// </summary>
        /// <param name="effect">燈效</param>
        /// <returns>0 無色 1無自訂色 2只有自訂色</returns>
        private int CheckSupportCustomColor(byte effect)
        {
            int res = 0;
            if (effect == 0 || 5 == effect || 3 == effect || 9 == effect || 10 == effect ||
                129 == effect || 130 == effect || 135 == effect || 29 == effect || 28 == effect)
            {
                res = 0;
            }
            else if (13 <= effect && 17 >= effect)
            {
                res = 2;
            }
            else 
            {
                res = 1;
            }
            return res;
        }

        /// <summary>
        /// 檢查可用的自訂色數
        /// </summary>
        /// <param name="effect">燈效</param>
        /// <param name="count">自訂色數</param>
        /// <returns>可用的自訂色數</returns>
        private int CheckCustomColorCount(byte effect, int count)
        {
            if (effect == 1 || 4 == effect || 9 == effect ||
                effect == 20 || effect == 21 || effect == 22 || effect == 132)
            {
                count = 1;
            }
            else if (effect == 11 && count > 2)
            {
                count = 2;
            }
            else if (effect == 2 && count > 2)
            {//人體工學(呼吸迴圈)，最多只允許2色
                count = 2;
            }
            else
            {
                count = 1;
            }

            return count;
        }

        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var c = (Frame)sender;
                var newPoint = e.MouseDevice.GetPosition(c);
            }
        }

        /// <summary>
        /// Records the press position relative to the frame into _clickPoint.
        /// </summary>
        private void Content_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _clickPoint = e.GetPosition((Frame)sender);
        }

        private void Content_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Reopens the custom colour panel, which happens only for LedType 3 regions.
        /// </summary>
        private void btnExtand_Click(object sender, RoutedEventArgs e)
        {
            ShowCustomColorParam();
        }

        /// <summary>
        /// Hovering over the grid opens the panel in the same way as btnExtand.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowCustomColorParam();
        }

        private void btnSetSelectedLedOff_Click(object sender, RoutedEventArgs e)
        {
            ProfileLedParam currentLedParam = _currentProfile.LedParams[_currentRegionId];
            if (CurrentDevice is ICustomLed && currentLedParam != null && currentLedParam.ActiveEffect >= (byte)LedEffectIndex.CustomFrame1)
            {
                var effect = currentLedParam.ActiveEffect;
            }
        }

        private void btnSaveCustomColor_Click(object sender, RoutedEventArgs e)
        {
            ProfileLedParam currentLedParam = _currentProfile.LedParams[_currentRegionId];
            if (CurrentDevice is ICustomLed && currentLedParam != null && currentLedParam.ActiveEffect >= (byte)LedEffectIndex.CustomFrame1)
            {
                var effect = currentLedParam.ActiveEffect;
            }
        }
        #endregion btn event
    }
}
