/*
 * Settings page for one LED region of a device. It builds a button for each effect the region
 * offers, and drives brightness and speed sliders and four direction radios from the active
 * profile's LED parameters for that region. Effect clicks only update the profile and raise
 * LedEffectChanged. Slider releases and direction changes call _currentLed directly to send values
 * to the device. ID indexes both _currentLed.RegionList and _currentProfile.LedParams, so both
 * must hold an entry for it. Each effect button's Tag carries its effect byte, which clicking,
 * relabelling and the enable-state logic all read back.
 */
using BelteTor;
using LangLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UiLibrary;

namespace OEMDriver.Pages.PageModule
{
    /// <summary>
    /// PageLedRegionTg.xaml 的交互逻辑
    /// </summary>
    public partial class PageLedRegionTg : PageLedRegion
    {
        /// <summary>
        /// 构造
        /// </summary>
        public PageLedRegionTg(MainWindow mainWindow, DeviceBase device, PageLed mainLedPage, int id)
        {
            // InitPage touches named XAML controls and the device state set by InitParam, so this
            // order must be kept.
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage(mainLedPage, id);

            Loaded += PageLedRegion_Loaded;
            Unloaded += PageLedRegion_Unloaded;
        }

        private void PageLedRegion_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void PageLedRegion_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitPage(PageLed mainLedPage, int id)
        {
            _mainLedPage = mainLedPage;
            // ID must be set before CreateLedEffectButton runs, because that method indexes
            // RegionList with it.
            ID = id;

            //LEDEFFECT按钮列表
            CreateLedEffectButton();

            sliderSpeed.DataContext = this;
            // SetResourceReference resolves keys dynamically, so theme or language switches
            // restyle the radios without rebuilding the page. All four radios get the same
            // colours, plus a direction-specific tip and one arrow image for the normal, hover and
            // checked states.
            radioLeftToRight.SetResourceReference(RadioButton.BackgroundProperty, "Theme.Color.ThirdBackground");
            radioLeftToRight.SetResourceReference(RadioButton.ForegroundProperty, "Theme.Color.Foreground");
            radioLeftToRight.SetResourceReference(ImageRadioButton.TipStringProperty, "LangKey.LeftToRight");
            radioLeftToRight.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Right");
            radioLeftToRight.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Right");
            radioLeftToRight.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Right");
            radioLeftToRight.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            radioLeftToRight.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");


            radioRightToLeft.SetResourceReference(RadioButton.BackgroundProperty, "Theme.Color.ThirdBackground");
            radioRightToLeft.SetResourceReference(RadioButton.ForegroundProperty, "Theme.Color.Foreground");
            radioRightToLeft.SetResourceReference(ImageRadioButton.TipStringProperty, "LangKey.RightToLeft");
            radioRightToLeft.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Left");
            radioRightToLeft.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Left");
            radioRightToLeft.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Left");
            radioRightToLeft.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            radioRightToLeft.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");

            radioUpToDown.SetResourceReference(RadioButton.BackgroundProperty, "Theme.Color.ThirdBackground");
            radioUpToDown.SetResourceReference(RadioButton.ForegroundProperty, "Theme.Color.Foreground");
            radioUpToDown.SetResourceReference(ImageRadioButton.TipStringProperty, "LangKey.UpToDown");
            radioUpToDown.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Down");
            radioUpToDown.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Down");
            radioUpToDown.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Down");
            radioUpToDown.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            radioUpToDown.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");

            radioDownToUp.SetResourceReference(RadioButton.BackgroundProperty, "Theme.Color.ThirdBackground");
            radioDownToUp.SetResourceReference(RadioButton.ForegroundProperty, "Theme.Color.Foreground");
            radioDownToUp.SetResourceReference(ImageRadioButton.TipStringProperty, "LangKey.DownToUp");
            radioDownToUp.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Up");
            radioDownToUp.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Up");
            radioDownToUp.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Up");
            radioDownToUp.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            radioDownToUp.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");
        }

        /// <summary>
        /// 语言切换，更新按钮文字
        /// </summary>
        public override void LanguageChanged()
        {
            // Relabels existing buttons in place rather than recreating them. (byte)button.Tag
            // unboxes because CreateLedEffectButton stores the effect as a byte; non-button
            // children are skipped.
            TgLedRegion curLed = _currentLed.RegionList[ID];

            foreach (object child in wpContent.Children)
            {
                if (child is LedEffectButton)
                {
                    LedEffectButton button = child as LedEffectButton;
                    LangKey textId = curLed.GetLanguageId((byte)button.Tag);
                    button.Content = LangLibrary.Language.GetText(textId);
                }
            }
        }

        /// <summary>
        /// 创建LedEffect按钮
        /// </summary>
        private void CreateLedEffectButton()
        {
            TgLedRegion curLed = _currentLed.RegionList[ID];

            // Clearing first keeps a repeated call from adding duplicate buttons.
            wpContent.Children.Clear();

            foreach (byte efx in curLed.EffectList)
            {
                // StreamingFrame never gets a button; every other effect in EffectList gets one,
                // in list order.
                if (efx != (byte)LedEffectIndex.StreamingFrame)
                {
                    LedEffectButton button = new LedEffectButton();
                    button.Width = 68;
                    button.Height = 70;
                    button.Foreground = new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
                    LangKey textId = curLed.GetLanguageId(efx);
                    button.Content = LangLibrary.Language.GetText(textId); ;
                    button.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
                    button.Padding = new Thickness(0, 0, 0, 5);
                    // The effect byte stored here is what the click handler, LanguageChanged and
                    // SetEffectButtonState read back.
                    button.Tag = efx;
                    button.Click += new System.Windows.RoutedEventHandler(this.btnLedEffect_Click);
                    button.ToolTips = LangLibrary.Language.GetText(LangKey.ClickTheButtonToSave);
                    // Effects numbered at or above ADAPTIVE show the Theme.Unstorability marker
                    // image; lower ones keep it hidden.
                    button.ShowTipsImage = efx >= (byte)LedEffect.ADAPTIVE ? Visibility.Visible : Visibility.Hidden;
                    button.SetResourceReference(LedEffectButton.TipsImageProperty, "Theme.Unstorability");

                    #region 设置背景色
                    // The region's image key builds two theme keys; for example, key K gives
                    // Theme.Led.K.Normal and Theme.Led.K.Pressed.
                    string key = curLed.GetEffcetImage(efx);
                    button.SetResourceReference(LedEffectButton.NormalImageProperty, $"Theme.Led.{key}.Normal");
                    button.SetResourceReference(LedEffectButton.PressedImageProperty, $"Theme.Led.{key}.Pressed");
                    #endregion

                    wpContent.Children.Add(button);
                }
            }
        }

        private void btnLedEffect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LedEffectButton button = sender as LedEffectButton;
            byte value = Convert.ToByte(button.Tag);
            ProfileLedParam param = _currentProfile.LedParams[ID];
            // Clicking the already-active effect does nothing. Otherwise the profile parameter is
            // changed and subscribers receive the region id and new effect; this method itself
            // sends nothing to the device.
            if (value != param.ActiveEffect)
            {
                param.ActiveEffect = value;     //修改当前配置文件LEDEFFECT参数
                if (LedEffectChanged != null)
                {
                    LedEffectChanged(param.RegionId, value);
                }
            }
        }

        /// <summary>
        /// 设置灯效按钮状态
        /// </summary>
        public override void SetEffectButtonState(byte effectId)
        {
            // The active effect's button is disabled so it cannot be picked again, and scrolled
            // into view; all other buttons are enabled.
            foreach (object child in wpContent.Children)
            {
                LedEffectButton button = child as LedEffectButton;
                if (button != null)
                {
                    bool isActive = Convert.ToByte(button.Tag) == effectId;
                    button.IsEnabled = !isActive;
                    if (isActive)
                    {
                        button.BringIntoView();
                    }
                }
            }
        }

        /// <summary>
        /// 滑块设置值
        /// </summary>
        /// <param name="level"></param>
        public override void SetBrightnessSliderValue(byte level)
        {
            // Maps the device's 0–255 level onto the slider range, truncating. With Maximum 100,
            // level 127 gives 127/255*100 ≈ 49.8, shown as 49.
            sliderBrightness.Value = (int)((float)level / 255 * sliderBrightness.Maximum);
        }

        public override void SetSpeedSliderValue(byte speed)
        {
            // Speed goes to the slider as is, without the scaling that brightness gets.
            sliderSpeed.Value = speed;
        }
        public override void SetDirection(byte dirct)
        {

        }
        /// <summary>
        /// 设置LED亮度
        /// </summary>
        /// <param name="level"></param>
        public bool LedBrightnessChanged(byte regionId, byte level)
        {
            //值过小且不为0
            if (level <= 2)
            {
                level = 0;
            }
            //值过大且不为255
            else if (level >= 0xFE)
            {
                level = 0xFF;
            }

            // Sent for the device's selected profile rather than through _currentProfile; the set
            // call's result is returned to the caller.
            return _currentLed.SetLedBrigtness(_currentDevice.sel_profile, regionId, level);
        }

        /// <summary>
        /// 松开滑块更新值
        /// </summary>
        private void sliderBrightness_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseUp fires at release, so one value is sent per drag rather than one per
            // slider step.
            if (e.LeftButton == MouseButtonState.Released)
            {
                // Inverse of the display mapping, truncated. With Maximum 100, slider 50 gives
                // 127.5, sent as 127; the value then passes through the end snapping in
                // LedBrightnessChanged.
                byte value = (byte)((sender as Slider).Value * (255.0 / sliderBrightness.Maximum) + 0.0);
                LedBrightnessChanged(_currentLed.RegionList[ID].LedId, value);
            }
        }
        /// <summary>
        /// 设置LED速度
        /// </summary>
        public bool LedSpeedChanged(byte regionId, byte speed)
        {
            // Returns false without contacting the device when the region has no parameter entry
            // or the speed is unchanged. Otherwise it returns SetLedEffect's result, resending the
            // active effect, flag and colours with the new speed.
            bool ret = false;
            ProfileLedParam param = _currentProfile.LedParams[ID];
            if (param != null && param.Speed != speed)
            {
                //返回给设备，让固件同步修改速度
                ret = _currentLed.SetLedEffect(param.RegionId, param.ActiveEffect, param.Flag, speed, param.ColorList, true);
            }
            return ret;
        }
        private void sliderSpeed_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                // The slider value is truncated to a byte; for example, 7.6 becomes 7.
                byte value = (byte)(sender as Slider).Value;
                LedSpeedChanged(_currentLed.RegionList[ID].LedId, value);
            }
        }
        /// <summary>
        /// 设置Led的基本参数控件状态
        /// </summary>
        public override void SetLedParamControllerState(ProfileLedParam param)
        {
            // The direction radios are updated first, for every effect.
            SetDirctionButtonState(param.ActiveEffect, param.Flag);

            // The audio visualizer disables speed and shows row 3 at a height of 100 only on
            // keyboards; on other devices the row is collapsed to zero.
            if (param.ActiveEffect == (byte)LedEffectIndex.SwAudioVisualizer)
            {
                gdSpeed.IsEnabled = false;
                gdLedParam.RowDefinitions[3].Height = (_currentDevice is IKeyboard)
                    ? new GridLength(100) : new GridLength(0);
            }
            //其它
            else
            {
                //仅以下效果可设置速度
                gdSpeed.IsEnabled = (
                        param.ActiveEffect == 2 ||
                        param.ActiveEffect == 5 ||
                        param.ActiveEffect == 11 ||
                        param.ActiveEffect == 4 ||
                        param.ActiveEffect == 9 ||
                        param.ActiveEffect == 10 ||
                        param.ActiveEffect == 3 ||
                        param.ActiveEffect == 19 ||
                        param.ActiveEffect == 10 ||
                        param.ActiveEffect == 20 ||
                        param.ActiveEffect == 21 ||
                        param.ActiveEffect == 22 ||
                        param.ActiveEffect == 26 ||
                        param.ActiveEffect == 25 ||
                        param.ActiveEffect == 27 ||
                        param.ActiveEffect == 130 ||
                        param.ActiveEffect == 131 ||
                        param.ActiveEffect == 132 ||
                        param.ActiveEffect == 133 ||
                        param.ActiveEffect == 134 ||
                        param.ActiveEffect == 136 ||
                        param.ActiveEffect == 137 ||
                        param.ActiveEffect == 138 ||
                        param.ActiveEffect == 28 ||
                        param.ActiveEffect == 29 ||
                        param.ActiveEffect == 24);

                // Every effect other than the visualizer collapses row 3.
                gdLedParam.RowDefinitions[3].Height = new GridLength(0);

                // A stored speed of 0 is displayed as 2; the stored value itself is not changed
                // here.
                if (param.Speed == 0)
                {
                    sliderSpeed.Value = 2;
                }
                else
                {
                    sliderSpeed.Value = param.Speed;
                }
            }

            //亮度
            sliderBrightness.IsEnabled = (param.ActiveEffect != 0);
            // Brightness is always refreshed with the same truncating 0–255 mapping as
            // SetBrightnessSliderValue, and the slider is disabled only for effect 0.
            sliderBrightness.Value = (int)((float)param.Brightness / 255 * sliderBrightness.Maximum);
        }
        /// <summary>
        /// 设置方向参数有效性
        /// </summary>
        private void SetDirctionButtonState(byte efxId, byte flag)
        {
            // Effects 5 and 141 allow left/right and effect 130 allows up/down. Any other effect
            // disables all four radios and hides the group, which keeps its layout space because
            // the visibility is Hidden. A flag of 0 checks the first direction; any other value
            // checks the second.
            if (efxId == 5 ||
                efxId == 141)
            {
                radioLeftToRight.IsEnabled = radioRightToLeft.IsEnabled = true;
                radioUpToDown.IsEnabled = radioDownToUp.IsEnabled = false;
                gdDirection.Visibility = Visibility.Visible;

                if (flag == 0)
                {
                    radioLeftToRight.IsChecked = true;
                }
                else
                {
                    radioRightToLeft.IsChecked = true;
                }
            }
            else if (efxId == 130)
            {
                radioLeftToRight.IsEnabled = radioRightToLeft.IsEnabled = false;
                radioUpToDown.IsEnabled = radioDownToUp.IsEnabled = true;
                if (flag == 0)
                {
                    radioUpToDown.IsChecked = true;
                }
                else
                {
                    radioDownToUp.IsChecked = true;
                }
                gdDirection.Visibility = Visibility.Visible;
            }
            else
            {
                radioLeftToRight.IsEnabled = radioRightToLeft.IsEnabled = radioUpToDown.IsEnabled = radioDownToUp.IsEnabled = false;
                gdDirection.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// 设置方向Direction
        /// </summary>
        private void SetLedDirection(byte direction)
        {
            // Only a changed flag is sent, together with the same effect, speed and colours. The
            // radios are refreshed only when SetLedEffect reports success.
            ProfileLedParam param = _currentProfile.LedParams[ID];
            if (param != null)
            {
                if (param.Flag != direction)
                {
                    if (_currentLed.SetLedEffect(param.RegionId, param.ActiveEffect, direction, param.Speed, param.ColorList, true))
                    {
                        SetDirctionButtonState(param.ActiveEffect, direction);
                    }
                }
            }
        }

        private void radioDirection_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rad = sender as RadioButton;
            // IsFocused screens out Checked events raised when SetDirctionButtonState sets
            // IsChecked from code without focusing the radio, so only a user's click sends a
            // direction. The radio's Tag holds the flag value.
            if (rad != null && rad.IsFocused)
            {
                byte direction = Convert.ToByte(rad.Tag);

                SetLedDirection(direction);
                return;
            }
        }
    }
}
