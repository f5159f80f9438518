/*
 * Builds and drives the lighting controls for one LED region (selected by ID) of the current
 * device. The constructor runs InitPage, which makes one button per effect in
 * _currentLed.RegionList[ID] and applies themed resources to the four direction buttons. The Set…
 * overrides only push profile values into the controls and never write to the device. Effect
 * clicks update the profile parameter and raise LedEffectChanged, while slider releases and
 * focused direction clicks send brightness, speed or direction to the device through _currentLed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;

using UiLibrary;
using BelteTor;
using LangLibrary;


namespace OEMDriver.Pages.PageModule
{
    /// <summary>
    /// PageLedRegionJm.xaml 的交互逻辑
    /// </summary>
    public partial class PageLedRegionJm : PageLedRegion
    {
        /// <summary>
        /// Builds one region page; id is the index used for both _currentLed.RegionList and
        /// _currentProfile.LedParams throughout the page.
        /// </summary>
        public PageLedRegionJm(MainWindow mainWindow, DeviceBase device, PageLed mainLedPage, int id)
        {
            InitializeComponent();

            // Called before InitPage, whose button building reads _currentLed.RegionList for this
            // region.
            InitParam(mainWindow, device);

            InitPage(mainLedPage, id);

            // ----- 初始化事件 ------
            this.Loaded += new RoutedEventHandler(PageLedRegion_Loaded);
            this.Unloaded += new RoutedEventHandler(PageLedRegion_Unloaded);
        }

        #region Init

        private void PageLedRegion_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void PageLedRegion_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// 初始化界面元素
        /// </summary>
        private void InitPage(PageLed mainLedPage, int id)
        {
            // ID has to be set before CreateLedEffectButton, which indexes RegionList with it.
            _mainLedPage = mainLedPage;
            ID = id;

            CreateLedEffectButton();                       

            // 灯光速度数据绑定
            sliderSpeed.DataContext = this;
                       
            // 初始化键盘方向按钮
            this.radioLeftToRight.SetResourceReference(Page.BackgroundProperty, "Theme.Color.ThirdBackground");
            // SetResourceReference keeps a live link to the resource key, so a later theme or
            // language swap restyles these buttons without rebuilding them. The four direction
            // buttons share the same colour keys and differ only in tip text and arrow image. Each
            // button uses one image for its normal, hover and checked states.
            this.radioLeftToRight.SetResourceReference(Page.ForegroundProperty, "Theme.Color.Foreground");
            this.radioLeftToRight.SetResourceReference(ImageRadioButtonBase.TipStringProperty, "LangKey.LeftToRight");
            this.radioLeftToRight.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Right");
            this.radioLeftToRight.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Right");
            this.radioLeftToRight.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Right");
            this.radioLeftToRight.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            this.radioLeftToRight.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");
            
            this.radioRightToLeft.SetResourceReference(Page.BackgroundProperty, "Theme.Color.ThirdBackground");
            this.radioRightToLeft.SetResourceReference(Page.ForegroundProperty, "Theme.Color.Foreground");
            this.radioRightToLeft.SetResourceReference(ImageRadioButtonBase.TipStringProperty, "LangKey.RightToLeft");            
            this.radioRightToLeft.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Left");
            this.radioRightToLeft.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Left");
            this.radioRightToLeft.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Left");
            this.radioRightToLeft.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            this.radioRightToLeft.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");
           
            this.radioUpToDown.SetResourceReference(Page.BackgroundProperty, "Theme.Color.ThirdBackground");
            this.radioUpToDown.SetResourceReference(Page.ForegroundProperty, "Theme.Color.Foreground");
            this.radioUpToDown.SetResourceReference(ImageRadioButtonBase.TipStringProperty, "LangKey.UpToDown");
            this.radioUpToDown.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Down");
            this.radioUpToDown.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Down");
            this.radioUpToDown.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Down");
            this.radioUpToDown.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            this.radioUpToDown.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");

            this.radioDownToUp.SetResourceReference(Page.BackgroundProperty, "Theme.Color.ThirdBackground");
            this.radioDownToUp.SetResourceReference(Page.ForegroundProperty, "Theme.Color.Foreground");
            this.radioDownToUp.SetResourceReference(ImageRadioButtonBase.TipStringProperty, "LangKey.DownToUp");
            this.radioDownToUp.SetResourceReference(ImageRadioButton.NormalImageProperty, "Theme.Common.Up");
            this.radioDownToUp.SetResourceReference(ImageRadioButton.HoverImageProperty, "Theme.Common.Up");
            this.radioDownToUp.SetResourceReference(ImageRadioButton.CheckedImageProperty, "Theme.Common.Up");
            this.radioDownToUp.SetResourceReference(ImageRadioButtonBase.BorderHoverColorProperty, "Theme.Color.Main");
            this.radioDownToUp.SetResourceReference(ImageRadioButtonBase.BackCheckedColorProperty, "Theme.Color.Main");

        }

        #endregion   

        #region LED设置

        /// <summary>
        /// 创建LED模式按钮
        /// </summary>
        private void CreateLedEffectButton()
        {
            // **** 灯光效果
            TgLedRegion region = _currentLed.RegionList[ID];
            // Clearing first lets the method be run again without leaving duplicate buttons from
            // an earlier build.
            this.wpContent.Children.Clear();
            foreach (byte effect in region.EffectList)
            {
                // The CustomFrame1 effect never gets a button, so it cannot be picked from this list.
                if (effect == (byte)LedEffectIndex.CustomFrame1)
                {
                    // Skipped effects also get no Tag entry in wpContent, so SetEffectButtonState
                    // can never mark them as selected.
                    continue;
                }

                LedEffectButton btn = new LedEffectButton();
                // The fixed 68 by 70 size matters because SetEffectButtonState assumes the wrap
                // panel lays out four buttons per row when it scrolls.
                btn.Width = 68;
                btn.Height = 70;
                btn.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                LangKey key = region.GetLanguageId(effect);
                // The label is a resource reference whose key comes from the language key, so it
                // follows a language change. The tooltip below is fetched once as plain text and
                // stays fixed.
                btn.SetResourceReference(Page.ContentProperty, LangLibrary.Language.GetKeyString(key));
                btn.VerticalContentAlignment = VerticalAlignment.Bottom;
                btn.Padding = new Thickness(0, 0, 0, 5);
                // The Tag holds the raw effect byte. The click handler and SetEffectButtonState
                // read it back with Convert.ToByte to find out which effect a button stands for.
                btn.Tag = effect;
                btn.Click += new RoutedEventHandler(btnLedEffect_Click);

                btn.ToolTips = LangLibrary.Language.GetText(LangKey.LedEffectNotStorage);
                // The "not stored" marker is hidden when the button is created.
                btn.ShowTipsImage = Visibility.Hidden;
                btn.SetResourceReference(LedEffectButton.TipsImageProperty, "Theme.Unstorability");

                // Image keys are built from the region's image name. If GetEffcetImage returned
                // "Wave", the keys would be "Theme.Led.Wave.Normal" and "Theme.Led.Wave.Pressed".
                btn.SetResourceReference(LedEffectButton.NormalImageProperty, string.Format("Theme.Led.{0}.Normal", region.GetEffcetImage(effect)));
                btn.SetResourceReference(LedEffectButton.PressedImageProperty, string.Format("Theme.Led.{0}.Pressed", region.GetEffcetImage(effect)));

                this.wpContent.Children.Add(btn);
            }            
        }

        /// <summary>
        /// 灯光模式已保存到另外设备\另外区域
        /// </summary>
        /// <returns></returns>
        private bool IsEffectSyncedEnable()
        {
            // Result is true as soon as any other device lists the current profile's active effect
            // for this same region index.
            bool enable = false;
            ProfileLedParam param = _currentProfile.LedParams[ID];
            foreach (DeviceBase d in Global.AllDevices)
            {
                // Stops scanning further devices after the inner loop has found a match.
                if (enable)
                {
                    break;
                }

                // 如果不是当前设备
                if (d != _currentDevice)
                {
                    ILed led = d as ILed;
                    // Devices that are not ILed, or that have fewer regions than ID + 1, are
                    // skipped, so RegionList[ID] cannot go out of range.
                    if ((led != null) && (ID < led.RegionList.Count))
                    {
                        foreach (byte e in led.RegionList[ID].EffectList)
                        {
                            if (e == param.ActiveEffect)
                            {
                                enable = true;
                                break;
                            }
                        }
                    }
                }
            }

            return enable;
        }

        /// <summary>
        /// LED模式点击
        /// </summary>
        private void btnLedEffect_Click(object sender, RoutedEventArgs e)
        {
            LedEffectButton btn = sender as LedEffectButton;
            // Turns the Tag written in CreateLedEffectButton back into the effect byte.
            byte effect = Convert.ToByte(btn.Tag);
            ProfileLedParam param = _currentProfile.LedParams[ID];
            
            // Clicking the already active effect does nothing: the profile is not touched and no
            // event is raised.
            if (effect != param.ActiveEffect)
            {
                param.ActiveEffect = effect;
                if (LedEffectChanged != null)
                {
                    // The event carries the profile's RegionId rather than the page index ID. Any
                    // device write is left to the subscribers.
                    LedEffectChanged(param.RegionId, effect);
                }
            }
        }
        
        /// <summary>
        /// 设置灯光亮度的显示值
        /// </summary>
        /// <param name="level"></param>
        public override void SetBrightnessSliderValue(byte level)
        {
            // Only moves the slider. Device writes happen in the PreviewMouseUp handler, so
            // setting Value here does not send anything.
            sliderBrightness.Value = level;
        }

        /// <summary>
        /// 设置灯光速度的显示值
        /// </summary>
        /// <param name="speed"></param>
        public override void SetSpeedSliderValue(byte speed)
        {
            // Display only, like the brightness setter; the device is written only when the user
            // releases the speed slider.
            sliderSpeed.Value = speed;
        }
                
        /// <summary>
        /// 设置灯光方向的显示值
        /// </summary>
        /// <param name="dirct"></param>
        public override void SetDirection(byte dirct)
        {
        }

        /// <summary>
        /// 设置lLED灯光效果的显示值
        /// </summary>
        /// <param name="effect"></param>
        public override void SetEffectButtonState(byte effect)
        {            
            // Marks the active effect by disabling its button and enabling every other one, then
            // scrolls so the active button's row is in view.
            TgLedRegion region = _currentLed.RegionList[ID];
            int count = 0;
            foreach (LedEffectButton item in wpContent.Children)
            {
                // count is the 1-based position of the button in the panel and is used to work out
                // its row.
                ++count;
                byte iEffect = Convert.ToByte(item.Tag);
                if (effect == iEffect)
                {
                    // The disabled button is the selected one, which also stops it from being
                    // clicked again.
                    item.IsEnabled = false;
                    item.SetResourceReference(LedEffectButton.NormalImageProperty, 
                                              string.Format("Theme.Led.{0}.Normal", region.GetEffcetImage(effect)));
                    item.SetResourceReference(LedEffectButton.PressedImageProperty,
                                              string.Format("Theme.Led.{0}.Pressed", region.GetEffcetImage(effect)));
                    // 滚动条自动移动至当前项
                    int rows = count / 4;
                    // Partial rows round up. Position 9 gives 9 / 4 = 2 with remainder 1, so the
                    // button is on row 3.
                    if (count % 4 != 0)
                    {
                        ++rows;
                    }

                    if (rows > 1)
                    {
                        // Before layout ActualHeight can be 0 or very small, so any height of 100
                        // or less is treated as 250.
                        double height = scroller.ActualHeight > 100 ? scroller.ActualHeight : 250;
                        if (rows * wpContent.ItemHeight > height)
                        {
                            // Scrolls just far enough to bring the bottom of the row to the bottom
                            // of the viewport. With ItemHeight 70, row 5 needs 350 - 250 = 100;
                            // row 3 needs 210, which fits, so the offset falls back to 0.
                            scroller.ScrollToVerticalOffset(rows * wpContent.ItemHeight - height);
                        }
                        else
                        {
                            scroller.ScrollToVerticalOffset(0);
                        }
                    }
                    else
                    {
                        // Buttons on the first row always reset the scroll to the top. If no
                        // button matches the effect, the scroll position is left as it was.
                        scroller.ScrollToVerticalOffset(0);
                    }
                }
                else
                {                    
                    item.IsEnabled = true;
                    item.SetResourceReference(LedEffectButton.NormalImageProperty,
                                              string.Format("Theme.Led.{0}.Normal", region.GetEffcetImage(iEffect)));
                    item.SetResourceReference(LedEffectButton.PressedImageProperty,
                                              string.Format("Theme.Led.{0}.Pressed", region.GetEffcetImage(iEffect)));
                }
            }            
        }        

        /// <summary>
        /// slider控件滑动 - 设置灯光亮度
        /// </summary>
        /// <param name="level">1-5</param>
        public bool LedBrightnessChanged(byte regionId, byte level)
        {
            // 4级灯
            if (level >= 4)
            {
                // Brightness is capped at 4, so a slider value of 5 is sent as 4. Lower values,
                // including 0, pass through unchanged.
                level = 4;
            }

            // The write goes to the device's currently selected profile. The return value is the
            // device call's result, and _currentProfile is not updated here.
            return _currentLed.SetLedBrigtness(_currentDevice.sel_profile, regionId, level);
        }

        /// <summary>
        /// 改变灯光亮度    - 触发释放
        /// </summary>
        private void sliderBrightness_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Using PreviewMouseUp means one device write per drag rather than one for every value
            // change while the thumb moves.
            if (e.LeftButton == MouseButtonState.Released)
            {
                Slider slider = sender as Slider;
                // The cast to byte truncates the slider's double value.
                byte level = (byte)slider.Value;

                // Passes the region's LedId, not the page index ID.
                LedBrightnessChanged(_currentLed.RegionList[ID].LedId, level);            
            }
        }

        /// <summary>
        /// 设置灯光速度
        /// </summary>
        /// <param name="speed">1-5</param>
        public bool LedSpeedChanged(byte regionId, byte speed)
        {
            bool value = false;

            ProfileLedParam param = _currentProfile.LedParams[ID];
            // An unchanged speed, or a missing profile entry, sends nothing and returns false.
            if ((param != null) && (param.Speed != speed))
            {
                // Speed has no call of its own, so the whole effect is rewritten using the
                // profile's current effect, direction flag and colours together with the new
                // speed.
                value = _currentLed.SetLedEffect(param.RegionId, param.ActiveEffect, param.Flag, speed, param.ColorList, true);
            }

            return value;
        }

        /// <summary>
        /// 改变灯光速度    - 触发释放
        /// </summary>
        private void sliderSpeed_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                Slider slider = sender as Slider;
                // Fires only when the left button is released, like the brightness slider.
                LedSpeedChanged(_currentLed.RegionList[ID].LedId, (byte)slider.Value);
            }
        }

        /// <summary>
        /// 设置灯光效果方向
        /// </summary>
        public override void SetLedParamControllerState(ProfileLedParam param)
        {
            // Direction buttons are set first, then the speed and brightness controls for the same
            // effect.
            SetDirctionButtonState(param.ActiveEffect, param.Flag);

            // Speed can be changed only for the effects listed here. For any other effect the
            // speed grid is disabled, but the slider still shows the stored speed.
            gdSpeed.IsEnabled = (param.ActiveEffect == (byte)LedEffectIndex.SwSingleLightUp ||                                  
                                 param.ActiveEffect == (byte)LedEffectIndex.Diffusion ||
                                 param.ActiveEffect == (byte)LedEffectIndex.Breathing ||   
                                 param.ActiveEffect == (byte)LedEffectIndex.Wave ||                              
                                 param.ActiveEffect == (byte)LedEffectIndex.Heatup ||
                                 param.ActiveEffect == (byte)LedEffectIndex.RainbowW ||
                                 param.ActiveEffect == (byte)LedEffectIndex.Neon ||
                                 param.ActiveEffect == (byte)LedEffectIndex.SwAudioVisualizer ||
                                 param.ActiveEffect == (byte)LedEffectIndex.Raindrop ||
                                 param.ActiveEffect == (byte)LedEffectIndex.Starlit ||
                                 param.ActiveEffect == (byte)LedEffectIndex.Ripple ||
                                 param.ActiveEffect == (byte)LedEffectIndex.SwFireworks);
                                  
            this.sliderSpeed.Value = param.Speed;                        

            // ----亮度开关----            
            this.sliderBrightness.IsEnabled = (param.ActiveEffect != (byte)LedEffectIndex.Off);
            // The stored brightness is shown even when the slider is disabled for the Off effect.
            sliderBrightness.Value = param.Brightness;
        }

        private void SetDirctionButtonState(byte efxId, byte flag)
        {
            // The flag means different things depending on the effect. For SwSingleLightUp, Diffusion and SteadyStream, 0 is
            // left-to-right and 1 is right-to-left. For Raindrop, 0 is up-to-down and 1 is down-to-up.
            // This is why the XAML gives both pairs the tags 0 and 1.
            if ((efxId == (byte)LedEffectIndex.SwSingleLightUp ||
                 efxId == (byte)LedEffectIndex.Diffusion ||
                 efxId == (byte)LedEffectIndex.SteadyStream))
            {
                // Only the horizontal pair can be used for these effects.
                radioLeftToRight.IsEnabled = radioRightToLeft.IsEnabled = true;
                radioUpToDown.IsEnabled = radioDownToUp.IsEnabled = false;

                // 方向
                this.gdDirection.Visibility = Visibility.Visible;                
                // Any nonzero flag is shown as right-to-left.
                if (flag == 0)
                {
                    radioLeftToRight.IsChecked = true;
                }
                else
                {
                    radioRightToLeft.IsChecked = true;
                }
            }
            else if (efxId == (byte)LedEffectIndex.Raindrop)
            {
                // Raindrop uses only the vertical pair, with the same 0 / nonzero rule as the
                // horizontal pair.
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

                this.gdDirection.Visibility = Visibility.Visible;
            }
            else
            {
                // Effects with no direction disable all four buttons and hide the direction group.
                // Hidden still keeps its layout space.
                radioLeftToRight.IsEnabled = radioRightToLeft.IsEnabled = radioUpToDown.IsEnabled = radioDownToUp.IsEnabled = false;
                this.gdDirection.Visibility = Visibility.Hidden;
            }
        }       

        /// <summary>
        /// 设置LED方向
        /// </summary>
        private void SetLedDirection(byte direction)
        {            
            ProfileLedParam param = _currentProfile.LedParams[ID];
            // Only a changed direction is sent, so re-checking the current button does nothing.
            if ((param != null) && (param.Flag != direction))
            {
                // Speed, effect and colours are resent unchanged along with the new direction. The
                // buttons are refreshed only if the device write succeeds.
                if(_currentLed.SetLedEffect(param.RegionId, param.ActiveEffect, direction, param.Speed, param.ColorList, true))
                {
                    SetDirctionButtonState(param.ActiveEffect, direction);
                }
            }
        }

        /// <summary>
        /// 设置灯光方向
        /// </summary>        
        private void radioDirection_Checked(object sender, RoutedEventArgs e)
        {        
            RadioButton btn = sender as RadioButton;
            // Programmatic IsChecked changes from SetDirctionButtonState also raise Checked. The
            // focus test limits writes to buttons the user actually clicked.
            if ((btn != null) && btn.IsFocused)
            {
                // The Tag is 0 or 1, and each pair uses the same two values.
                byte direction = Convert.ToByte(btn.Tag);
                SetLedDirection(direction);
            }            
        }
        #endregion
    }
}
