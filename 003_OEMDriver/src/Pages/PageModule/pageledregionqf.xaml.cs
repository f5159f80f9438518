/*
 * Shows one LED region of a device as a grid of effect buttons with speed, brightness and
 * direction controls, and sends the user's changes to the device. The constructor runs InitParam
 * before InitPage, and InitPage stores ID before it builds the buttons, because every lookup
 * indexes `_currentLed.RegionList` and `_currentProfile.LedParams` by ID. Clicking an effect
 * button writes ActiveEffect into the profile and raises LedEffectChanged. SetEffectButtonState
 * and SetLedParamControllerState refresh the controls from a given effect or parameter set. Speed
 * and direction changes resend the whole effect through SetLedEffect, reusing the profile's other
 * values, while brightness goes through SetLedBrigtness.
 */
using BelteTor;
using LangLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using UiLibrary;

namespace OEMDriver.Pages.PageModule
{
    /// <summary>
    /// PageLedRegionQf.xaml 的交互逻辑
    /// </summary>
    public partial class PageLedRegionQf : PageLedRegion
    {
        public PageLedRegionQf(MainWindow mainWindow, DeviceBase device, PageLed mainLedPage, int id)
        {
            // InitializeComponent must run first so the named controls used in InitPage exist.
            this.InitializeComponent();
            this.InitParam(mainWindow, device);
            this.InitPage(mainLedPage, id);

            this.Loaded += PageLedRegion_Loaded;
            this.Unloaded += PageLedRegion_Unloaded;
        }

        private void PageLedRegion_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void PageLedRegion_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void InitPage(PageLed mainLedPage, int id)
        {
            _mainLedPage = mainLedPage;
            ID = id;

            // ID is assigned just above because CreateLedEffectButton reads `RegionList[ID]`, so
            // ID must be a valid index into the region list.
            CreateLedEffectButton();
            // Bindings declared on the speed slider resolve against this page rather than an
            // inherited DataContext.
            sliderSpeed.DataContext = this;

            //radioLeftToRight
            radioLeftToRight.SetResourceReference(Control.BackgroundProperty, "Theme.Color.ThirdBackground");
            // Resource references, unlike one-time assignments, keep the radio buttons following
            // later theme or language resource changes; the same block repeats for each of the
            // four directions with only the tip key and arrow image varying.
            radioLeftToRight.SetResourceReference(Control.ForegroundProperty, "Theme.Color.Foreground");
            radioLeftToRight.SetResourceReference(ImageRadioButtonBase.TipStringProperty, "LangKey.LeftToRight");
            radioLeftToRight.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Right");
            radioLeftToRight.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Right");
            radioLeftToRight.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Right");
            radioLeftToRight.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            radioLeftToRight.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");
            //radioRightToLeft
            radioRightToLeft.SetResourceReference(Control.BackgroundProperty, "Theme.Color.ThirdBackground");
            radioRightToLeft.SetResourceReference(Control.ForegroundProperty, "Theme.Color.Foreground");
            radioRightToLeft.SetResourceReference(ImageRadioButtonBase.TipStringProperty, "LangKey.RightToLeft");
            radioRightToLeft.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Left");
            radioRightToLeft.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Left");
            radioRightToLeft.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Left");
            radioRightToLeft.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            radioRightToLeft.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");
            //radioUpToDown
            radioUpToDown.SetResourceReference(Control.BackgroundProperty, "Theme.Color.ThirdBackground");
            radioUpToDown.SetResourceReference(Control.ForegroundProperty, "Theme.Color.Foreground");
            radioUpToDown.SetResourceReference(ImageRadioButtonBase.TipStringProperty, "LangKey.UpToDown");
            radioUpToDown.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Down");
            radioUpToDown.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Down");
            radioUpToDown.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Down");
            radioUpToDown.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            radioUpToDown.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");
            //radioDownToUp
            radioDownToUp.SetResourceReference(Control.BackgroundProperty, "Theme.Color.ThirdBackground");
            radioDownToUp.SetResourceReference(Control.ForegroundProperty, "Theme.Color.Foreground");
            radioDownToUp.SetResourceReference(ImageRadioButtonBase.TipStringProperty, "LangKey.DownToUp");
            radioDownToUp.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Up");
            radioDownToUp.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Up");
            radioDownToUp.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Up");
            radioDownToUp.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            radioDownToUp.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");
        }

        private void CreateLedEffectButton()
        {
            // The region's EffectList decides which buttons exist and in what order, and
            // SetEffectButtonState later relies on that same order to work out rows.
            TgLedRegion ledRegion = _currentLed.RegionList[ID];
            int btnCount = 0; //记录按钮按到第几行
            // Clearing first lets a repeated call rebuild the grid without duplicating buttons.
            wpContent.Children.Clear();
            foreach (byte effect in ledRegion.EffectList)
            {
                // CustomFrame1 never gets a button, so SetEffectButtonState leaves no button
                // disabled when that effect is active.
                if (effect == (byte)LedEffectIndex.CustomFrame1) continue; //不需要显示灯光效果为  CustomFrame1

                LedEffectButton btnLedEffect = new LedEffectButton();
                btnLedEffect.Width = 68;
                btnLedEffect.Height = 70;
                btnLedEffect.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xff, 0xff, 0xff));
                LangKey langKey = ledRegion.GetLanguageId(effect);
                // The button text is a resource reference to the language key's string, so it
                // changes when the language resources change.
                btnLedEffect.SetResourceReference(System.Windows.Controls.Page.ContentProperty, LangLibrary.Language.GetKeyString(langKey));
                btnLedEffect.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
                btnLedEffect.Padding = new Thickness(0, 0, 0, 5);                      
                // The effect byte stored in Tag is what the click handler and SetEffectButtonState
                // read back with Convert.ToByte.
                btnLedEffect.Tag = effect;
                btnLedEffect.Click += btnLedEffect_Click;
                btnLedEffect.ToolTips = LangLibrary.Language.GetText(LangKey.FeaturesNotSupported);
                // The tips image is assigned below but starts hidden.
                btnLedEffect.ShowTipsImage = Visibility.Hidden;
                btnLedEffect.SetResourceReference(LedEffectButton.TipsImageProperty, "Theme.Unstorability");
                // Image keys are built from the region's image name, for example a name X gives
                // "Theme.Led.X.Normal" and "Theme.Led.X.Pressed".
                btnLedEffect.SetResourceReference(LedEffectButton.NormalImageProperty, string.Format("Theme.Led.{0}.Normal", ledRegion.GetEffcetImage(effect)));
                btnLedEffect.SetResourceReference(LedEffectButton.PressedImageProperty, string.Format("Theme.Led.{0}.Pressed", ledRegion.GetEffcetImage(effect)));

                wpContent.Children.Add(btnLedEffect);
                btnCount++;
            }
        }

        private bool IsEffectSyncedEnable()
        {
            // Returns true as soon as any other device in Global.AllDevices that implements ILed
            // has a region at the same index whose EffectList contains this profile's active
            // effect; devices without that region index are skipped.
            bool synvEnable = false;
            ProfileLedParam ledParam = _currentProfile.LedParams[ID];

            foreach (DeviceBase device in Global.AllDevices)
            {
                // Once a match is found, this check ends the outer loop on the next device.
                if (synvEnable)
                {
                    break;
                }
                if (device != _currentDevice)
                {
                    ILed iLed = device as ILed;
                    if (iLed!=null && ID < iLed.RegionList.Count)
                    {
                        foreach (byte effect in iLed.RegionList[ID].EffectList)
                        {
                            if (effect==ledParam.ActiveEffect)
                            {
                                synvEnable = true;
                                break;
                            }
                        }
                    }
                }
            }
            return synvEnable;
        }

        private void btnLedEffect_Click(object sender, RoutedEventArgs e)
        {
            LedEffectButton btn = sender as LedEffectButton;
            byte effect = Convert.ToByte(btn.Tag);
            ProfileLedParam param = _currentProfile.LedParams[ID];
            // Clicking the effect that is already active changes nothing and raises no event.
            if (effect != param.ActiveEffect)
            {
                param.ActiveEffect = effect;
                if (LedEffectChanged != null)
                {
                    // The event carries the profile's RegionId, not ID, together with the new
                    // effect.
                    LedEffectChanged(param.RegionId, effect);
                }
            }
        }

        public override void SetBrightnessSliderValue(byte level)
        {
            sliderBrightness.Value = level;
        }

        public override void SetSpeedSliderValue(byte speed)
        {
            sliderSpeed.Value = speed;
        }

        public override void SetDirection(byte dirct)
        {
        }

        public override void SetEffectButtonState(byte effect)
        {
            // Buttons are walked in the order CreateLedEffectButton added them, so btnCount
            // becomes the 1-based position of each button.
            TgLedRegion ledRegion = _currentLed.RegionList[ID];
            int btnCount = 0;
            foreach (LedEffectButton button in wpContent.Children)
            {
                btnCount++;
                byte value = Convert.ToByte(button.Tag);
                if (effect == value)
                {
                    // The active effect's button is disabled so it cannot be clicked again, and
                    // every other button is re-enabled below.
                    button.IsEnabled = false;
                    button.SetResourceReference(LedEffectButton.NormalImageProperty, string.Format("Theme.Led.{0}.Normal", ledRegion.GetEffcetImage(effect)));
                    button.SetResourceReference(LedEffectButton.PressedImageProperty, string.Format("Theme.Led.{0}.Pressed", ledRegion.GetEffcetImage(effect)));

                    // Rows are counted as if the grid holds four buttons per row, rounding up; for
                    // example position 6 gives 6 / 4 = 1 with remainder 2, so row 2.
                    int hangCnt = btnCount / 4;
                    if (btnCount % 4 != 0)
                    {
                        hangCnt++;
                    }

                    if (hangCnt > 1)//如果灯光按钮超过了一行则滚动对应的位置
                    {
                        // Before layout ActualHeight can be 0, so any height of 100 or less is
                        // replaced by 250.
                        double actualHeight = scroller.ActualHeight > 100 ? scroller.ActualHeight : 250;
                        if ((hangCnt * wpContent.ItemHeight) > actualHeight)
                        {
                            // Scrolls just far enough for the active button's row to reach the
                            // bottom edge; with ItemHeight 100, row 3 and height 250, 300 > 250
                            // gives offset 50, while row 2 gives 200 <= 250 and offset 0.
                            scroller.ScrollToVerticalOffset(hangCnt * wpContent.ItemHeight - actualHeight);
                        }
                        else
                        {
                            scroller.ScrollToVerticalOffset(0);
                        }
                    }
                    else
                    {
                        // An active button in the first row always scrolls back to the top.
                        scroller.ScrollToVerticalOffset(0);
                    }
                }
                else
                {
                    button.IsEnabled = true;
                    button.SetResourceReference(LedEffectButton.NormalImageProperty, string.Format("Theme.Led.{0}.Normal", ledRegion.GetEffcetImage(value)));
                    button.SetResourceReference(LedEffectButton.PressedImageProperty, string.Format("Theme.Led.{0}.Pressed", ledRegion.GetEffcetImage(value)));
                }
            }
        }

        public bool LedBrightnessChanged(byte regionId, byte level)
        {
            // Levels above 4 are clamped, so a slider value of 7 is sent as 4.
            if (level >= 4)
                level = 4;
            return this._currentLed.SetLedBrigtness(_currentDevice.sel_profile, regionId, level);
        }

        private void sliderBrightness_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left-button release sends brightness, so dragging does not send a value for
            // every step.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                Slider slider = sender as Slider;
                // The slider's double is truncated by the cast, for example 2.7 becomes 2.
                byte brightness = (byte)slider.Value;
                this.LedBrightnessChanged(this._currentLed.RegionList[ID].LedId, brightness);
            }
        }

        public bool LedSpeedChanged(byte regionId, byte speed)
        {
            bool result = false;
            // The region sent to the device is `param.RegionId`, not the regionId argument.
            ProfileLedParam param = _currentProfile.LedParams[ID];
            if (param != null)
            {
                // Nothing is sent, and false is returned, when the speed equals the stored one or
                // the profile entry is null.
                if (param.Speed != speed)
                {
                    // The effect, direction flag and colors are resent unchanged with only the new
                    // speed.
                    result = this._currentLed.SetLedEffect(param.RegionId, param.ActiveEffect, param.Flag, speed, param.ColorList, true);
                }
            }
            return result;
        }

        private void sliderSpeed_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bool result = false;

            if (e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                Slider slider = sender as Slider;
                // The slider value is truncated to a byte, like brightness, and the LedId of the
                // region is passed.
                result = LedSpeedChanged(_currentLed.RegionList[ID].LedId, (byte)slider.Value);
            }
        }

        public override void SetLedParamControllerState(ProfileLedParam param)
        {
            // Direction buttons are updated first from the effect and its flag.
            this.SetDirctionButtonState(param.ActiveEffect, param.Flag);

            // The speed area is enabled only for the listed effects; for any other effect it stays
            // visible but disabled while its value is still set below.
            gdSpeed.IsEnabled = param.ActiveEffect == (byte)LedEffectIndex.Wave
                               || param.ActiveEffect == (byte)LedEffectIndex.LightWave
                               || param.ActiveEffect == (byte)LedEffectIndex.Waterfall
                               || param.ActiveEffect == (byte)LedEffectIndex.Heatup
                               || param.ActiveEffect == (byte)LedEffectIndex.Breathing
                               || param.ActiveEffect == (byte)LedEffectIndex.RunnningLight
                               || param.ActiveEffect == (byte)LedEffectIndex.RainbowW
                               || param.ActiveEffect == (byte)LedEffectIndex.SwAudioVisualizer
                               || param.ActiveEffect == (byte)LedEffectIndex.SwFluctuate
                               || param.ActiveEffect == (byte)LedEffectIndex.Reactive
                               || param.ActiveEffect == (byte)LedEffectIndex.SwSingleOff;

            this.sliderSpeed.Value = param.Speed;
            // With Off active, brightness cannot be changed.
            this.sliderBrightness.IsEnabled = param.ActiveEffect == (byte)LedEffectIndex.Off ? false : true;
            this.sliderBrightness.Value = param.Brightness;
        }

        private void SetDirctionButtonState(byte efxId, byte flag)
        {
            // Wave, LightWave and Scanning allow only horizontal directions, and flag 0x00 checks
            // left-to-right while any other value checks right-to-left.
            if (efxId == (byte)LedEffectIndex.Wave
                || efxId == (byte)LedEffectIndex.LightWave
                || efxId == (byte)LedEffectIndex.Scanning)
            {
                this.radioLeftToRight.IsEnabled = this.radioRightToLeft.IsEnabled = true;
                this.radioUpToDown.IsEnabled = this.radioDownToUp.IsEnabled = false;
                this.gdDirection.Visibility = Visibility.Visible;
                if (flag == 0x00)
                    this.radioLeftToRight.IsChecked = true;
                else
                    this.radioRightToLeft.IsChecked = true;
            }
            else if (efxId == (byte)LedEffectIndex.SwFluctuate)
            {
                //设置左右上下可用
                this.radioLeftToRight.IsEnabled = this.radioRightToLeft.IsEnabled = false;
                // SwFluctuate allows only vertical directions, and flag 0x00 checks up-to-down
                // while any other value checks down-to-up.
                this.radioUpToDown.IsEnabled = this.radioDownToUp.IsEnabled = true;
                if (flag == 0x00)
                    this.radioUpToDown.IsChecked = true;
                else
                    this.radioDownToUp.IsChecked = true;
                this.gdDirection.Visibility = Visibility.Visible;
            }
            else
            {
                // For every other effect all four buttons are disabled, and Hidden rather than
                // Collapsed keeps the direction area's layout space.
                this.radioLeftToRight.IsEnabled = this.radioRightToLeft.IsEnabled = this.radioUpToDown.IsEnabled = this.radioDownToUp.IsEnabled = false;
                this.gdDirection.Visibility = Visibility.Hidden;
            }
        }

        private void SetLedDirection(byte direction)
        {
            ProfileLedParam param = _currentProfile.LedParams[ID];
            // A direction equal to the stored flag, or a null profile entry, sends nothing.
            if (param != null && param.Flag != direction)
            {
                // Radio states are refreshed only when the device call reports success.
                if (_currentLed.SetLedEffect(param.RegionId, param.ActiveEffect, direction, param.Speed, param.ColorList, true))
                {
                    this.SetDirctionButtonState(param.ActiveEffect, direction);
                }
            }
        }

        private void radioDirection_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radioDir = sender as RadioButton;
            // The focus check limits sending to user clicks, because IsChecked set from
            // SetDirctionButtonState raises Checked without focusing the button.
            if (radioDir != null && radioDir.IsFocused)
            {
                // The radio's Tag holds the direction byte that becomes the new flag.
                byte direction = Convert.ToByte(radioDir.Tag);
                this.SetLedDirection(direction);
            }
        }
    }
}
