/*
 * Shows and applies a device's DPI indicator light settings: the effect (off, static or
 * breathing), its speed and brightness, and a light sleep time chosen from a fixed list. The
 * constructor runs InitControl to set the slider bounds and fill the effect list. The Loaded
 * handler restores the sleep slider from the device, builds the localized labels, and then
 * subscribes the UI handlers. Unloaded removes those handlers again. Each slider sends its value
 * to the device only when the mouse is released after a change made while the button was down. The
 * combo box sends an effect only when the user picks from its open drop-down, so the code can set
 * the selection itself without sending anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelteTor;
using LangLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// DpiLedModule.xaml 的交互逻辑
    /// </summary>
    public partial class DpiLedModule : ParamModule
    {
        /// <summary>
        /// The sleep slider sends a command only when both of these flags are set: the value
        /// changed and the left button went down on the slider.
        /// </summary>
        bool _sliderValueChanged;
        bool _sliderMouseDown;

        /// <summary>
        /// This is the same value-changed and mouse-down pair for the speed slider.
        /// </summary>
        bool _sliderSpeedValueChanged;
        bool _sliderSpeedMouseDown;

        /// <summary>
        /// This is the same value-changed and mouse-down pair for the brightness slider.
        /// </summary>
        bool _sliderBrightnessValueChanged;
        bool _sliderBrightnessMouseDown;

        /// <summary>
        /// LanguageChanged fills these labels. Only the first SleepTimeArray.Length slots are used,
        /// one per sleep slider position.
        /// </summary>
        string[] SleepTimeString = new string[10];

        /// <summary>
        /// Each slider position v maps to entry v-1. A value of 0 means never sleep and is labelled
        /// Never. A value of 0.5 would be labelled as 30 seconds, and every other value as minutes.
        /// </summary>
        double[] SleepTimeArray = new double[] { 1, 3, 5, 10, 20, 30, 40, 0 };

        public SleepTimeData sleepTimeData = new SleepTimeData();

        /// <summary>
        /// The profile is read from the device on every access, so it follows the device's current
        /// profile.
        /// </summary>
        protected ProfileBase _currentProfile
        {
            get
            {
                return _currentDevice.CurrentProfile;
            }
        }

        public DpiLedModule(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            // InitControl runs after InitializeComponent because it configures the named controls
            // that InitializeComponent creates.
            InitControl(mainWindow, device);
            Loaded += DpiLedModule_Loaded;
            Unloaded += DpiLedModule_Unloaded;
        }

        private void DpiLedModule_Loaded(object sender, RoutedEventArgs e)
        {
            // The slider position is restored before LanguageChanged runs, because LanguageChanged
            // picks the selected label from that position.
            SetSleepSliderValue();

            LanguageChanged();
            Global.LanguageChanged += LanguageChanged;
            cmbbDpiLed.SelectionChanged += CmbbDpiLed_SelectionChanged;

            // These handlers are added with handledEventsToo set to true, so they still fire when
            // the slider's own parts mark the mouse press as handled.
            sliderSpeed.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SliderSpeed_PreviewMouseLeftButtonDown), true);
            sliderSpeed.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(SliderSpeed_PreviewMouseLeftButtonUp), true);
            sliderSpeed.ValueChanged += SliderSpeed_ValueChanged;

            sliderBrightness.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SliderBrightness_PreviewMouseLeftButtonDown), true);
            sliderBrightness.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(SliderBrightness_PreviewMouseLeftButtonUp), true);
            sliderBrightness.ValueChanged += SliderBrightness_ValueChanged;

            sliderSleepTime.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.SliderSleepTime_PreviewMouseLeftButtonDown), true);
            sliderSleepTime.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.SliderSleepTime_PreviewMouseLeftButtonUp), true);
            sliderSleepTime.ValueChanged += this.SliderSleepTime_ValueChanged;
        }

        private void DpiLedModule_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.LanguageChanged -= LanguageChanged;
            cmbbDpiLed.SelectionChanged -= CmbbDpiLed_SelectionChanged;

            sliderSpeed.RemoveHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SliderSpeed_PreviewMouseLeftButtonDown));
            sliderSpeed.RemoveHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(SliderSpeed_PreviewMouseLeftButtonUp));
            sliderSpeed.ValueChanged -= SliderSpeed_ValueChanged;

            sliderBrightness.RemoveHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SliderBrightness_PreviewMouseLeftButtonDown));
            sliderBrightness.RemoveHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(SliderBrightness_PreviewMouseLeftButtonUp));
            sliderBrightness.ValueChanged -= SliderBrightness_ValueChanged;

            sliderSleepTime.RemoveHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SliderSleepTime_PreviewMouseLeftButtonDown));
            sliderSleepTime.RemoveHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(SliderSleepTime_PreviewMouseLeftButtonUp));
            sliderSleepTime.ValueChanged -= SliderSleepTime_ValueChanged;
        }

        /// <summary>
        /// With 8 entries, the sleep slider runs from 1 to 8 in steps of 1, so (int)Value - 1 is
        /// always a valid index into SleepTimeArray.
        /// </summary>
        protected override void InitControl(MainWindow mainWindow, DeviceBase device)
        {
            base.InitControl(mainWindow, device);

            sliderSleepTime.Minimum = 1;
            sliderSleepTime.Maximum = SleepTimeArray.Length;
            sliderSleepTime.Interval = 1;

            sliderSleepTime.SmallChange = 1;
            sliderSleepTime.LargeChange = 1;
            sliderSleepTime.TickFrequency = 1;

            sliderSleepTime.DataContext = sleepTimeData;


            cmbbDpiLed.DataContext = this;
            // The list has one entry per effect that the device reports, with a localized name as
            // the key and 0 as the value.
            ObservableCollection<KeyValuePair<string, int>> list = new ObservableCollection<KeyValuePair<string, int>>();
            IDpiLed currentDevice = _currentDevice as IDpiLed;
            if (currentDevice != null)
            {
                foreach (LedEffectIndex item in currentDevice.DpiLedEffect)
                {
                    string key = LangLibrary.Language.GetKeyString(TgLedRegion.EffectLanguageId((byte)item));
                    KeyValuePair<string, int> keyValuePair = new KeyValuePair<string, int>(key, 0);
                    list.Add(keyValuePair);
                }
            }
            cmbbDpiLed.ItemsSource = list;
        }

        /// <summary>
        /// This applies the profile's effect to the combo box and sliders without sending a
        /// command. Any effect other than Off, Static or Breathing is shown as index 0.
        /// </summary>
        public override void SetByProfile()
        {
            LedEffectIndex effect = (LedEffectIndex)_currentDevice.CurrentProfile.DpiParam.DpiLed.Effect;
            switch (effect)
            {
                case LedEffectIndex.Off:
                    cmbbDpiLed.SelectedIndex = 0;
                    break;
                case LedEffectIndex.Static:
                    cmbbDpiLed.SelectedIndex = 1;
                    break;
                case LedEffectIndex.Breathing:
                    cmbbDpiLed.SelectedIndex = 2;
                    break;
                default:
                    cmbbDpiLed.SelectedIndex = 0;
                    break;
            }
            // setCmd is false because the state only mirrors the profile here. Setting
            // SelectedIndex does not send anything either, since the drop-down is closed.
            SelectedDpiLedEffect(cmbbDpiLed.SelectedIndex, false);
        }

        private void SliderSleepTime_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_sliderValueChanged == true && _sliderMouseDown == true)
            {
                _sliderValueChanged = false;
                _sliderMouseDown = false;
                Slider slider = sender as Slider;
                // For example, slider position 4 gives index 3, which is 10 in SleepTimeArray, and
                // 10 is sent to the device. Position 8 sends 0.
                int num = (int)slider.Value - 1;
                double minute = SleepTimeArray[num];

                JmDevice jmDevice = _currentDevice as JmDevice;
                if (jmDevice != null)
                {
                    // The value is sent only when the device is a JmDevice. Other devices get no
                    // sleep time command.
                    jmDevice.SetLedSleepTime(_currentDevice.CurrentProfile.ProfileId, 0, (byte)minute);
                }
            }
        }

        private void SliderSleepTime_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _sliderMouseDown = true;
        }

        private void SliderSleepTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                int num = (int)slider.Value - 1;
                // This updates only the displayed label. The device is sent the value on mouse
                // release.
                sleepTimeData.SelectedValue = SleepTimeString[num];
            }
            _sliderValueChanged = true;
        }

        /// <summary>
        /// This runs once on Loaded and again on every global language change. It re-selects the
        /// effect for the profile without sending a command, then rebuilds the minimum, maximum and
        /// per-position sleep labels.
        /// </summary>
        void LanguageChanged()
        {
            if (_currentDevice.IsSupportDpiLed)
            {
                LedEffectIndex effect = (LedEffectIndex)_currentDevice.CurrentProfile.DpiParam.DpiLed.Effect;
                switch (effect)
                {
                    case LedEffectIndex.Off:
                        cmbbDpiLed.SelectedIndex = 0;
                        break;
                    case LedEffectIndex.Static:
                        cmbbDpiLed.SelectedIndex = 1;
                        break;
                    case LedEffectIndex.Breathing:
                        cmbbDpiLed.SelectedIndex = 2;
                        break;
                    default:
                        cmbbDpiLed.SelectedIndex = 0;
                        break;
                }
                SelectedDpiLedEffect(cmbbDpiLed.SelectedIndex, false);
            }

            // English uses fixed "min" and "sec" text. Other languages take the unit words from
            // the language library.
            if (LangLibrary.Language.LangId == LanguageIndex.EN)
            {
                if (SleepTimeArray[0] == 0.5)
                {
                    sleepTimeData.MinValue = string.Format("30 sec");
                }
                else
                {
                    sleepTimeData.MinValue = string.Format("{0} min", SleepTimeArray[0]);
                }
            }
            else
            {
                if (SleepTimeArray[0] == 0.5)
                {
                    sleepTimeData.MinValue = string.Format("30 {0}", LangLibrary.Language.GetText(LangKey.Second));
                }
                else
                {
                    sleepTimeData.MinValue = string.Format("{0} {1}", SleepTimeArray[0], LangLibrary.Language.GetText(LangKey.Minute));
                }
            }
            sleepTimeData.MaxValue = string.Format("{0}", LangLibrary.Language.GetText(LangKey.Never));

            // A 0 entry becomes Never, 0.5 becomes a 30-second label, and any other value becomes
            // "<value> min" or the localized minute word.
            for (int i = 0; i < SleepTimeArray.Length; i++)
            {
                if (SleepTimeArray[i] == 0)
                {
                    SleepTimeString[i] = string.Format("{0}", LangLibrary.Language.GetText(LangKey.Never));
                }
                else if (SleepTimeArray[i] == 0.5)
                {
                    if (LangLibrary.Language.LangId == LanguageIndex.EN)
                    {
                        SleepTimeString[i] = string.Format("30 sec");
                    }
                    else
                    {
                        SleepTimeString[i] = string.Format("30 {0}", LangLibrary.Language.GetText(LangKey.Second));
                    }
                }
                else
                {
                    if (LangLibrary.Language.LangId == LanguageIndex.EN)
                    {
                        SleepTimeString[i] = string.Format("{0} min", SleepTimeArray[i]);
                    }
                    else
                    {
                        SleepTimeString[i] = string.Format("{0} {1}", SleepTimeArray[i], LangLibrary.Language.GetText(LangKey.Minute));
                    }
                }
            }
            // The selected label is refreshed for the current slider position, because the
            // ValueChanged handler does not run on a language change.
            int num = (int)sliderSleepTime.Value - 1;
            sleepTimeData.SelectedValue = SleepTimeString[num];
        }

        /// <summary>
        /// This reads the sleep time for the current profile from a JmDevice, divides it by 6, and
        /// moves the slider to the matching entry. For example, a reading of 60 gives 10, which is
        /// index 3, so the slider moves to 4. If the read fails or the device is not a JmDevice,
        /// data stays 0 and matches the last entry, so the slider moves to 8. A result that matches
        /// no entry leaves the slider where it was.
        /// </summary>
        public void SetSleepSliderValue()
        {
            byte data = 0;

            JmDevice jmDevice = _currentDevice as JmDevice;
            if (jmDevice != null && jmDevice.GetLedSleepTime(_currentProfile.ProfileId, 0, ref data))
            {
                data /= 6;
            }

            int j = 0;
            foreach (double range in SleepTimeArray)
            {
                if (range == data)
                {
                    break;
                }
                j++;
            }

            if (j < SleepTimeArray.Length)
            {
                sliderSleepTime.Value = j + 1;
            }
        }

        private void CmbbDpiLed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // IsDropDownOpen limits this to picks made by the user. Selection changes made by
            // SetByProfile or LanguageChanged leave the drop-down closed and send nothing.
            if (comboBox != null && comboBox.IsDropDownOpen && comboBox.SelectedIndex > -1)
            {
                SelectedDpiLedEffect(comboBox.SelectedIndex, true);
            }
        }

        void SliderSpeed_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_sliderSpeedValueChanged == true && _sliderSpeedMouseDown == true)
            {
                _sliderSpeedValueChanged = false;
                _sliderSpeedMouseDown = false;
                // The slider value is cast straight to the speed byte.
                double value = (sender as Slider).Value;
                IDpiLed dpiLed = _currentDevice as IDpiLed;

                if (dpiLed != null)
                {
                    DpiLedInterface.SetDpiLedSpeed(dpiLed, _currentDevice.CurrentProfile, (byte)value);
                }
            }
        }
        void SliderSpeed_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { 
            _sliderSpeedMouseDown = true;
        }
        void SliderSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _sliderSpeedValueChanged = true;
        }

        void SliderBrightness_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_sliderBrightnessValueChanged == true && _sliderBrightnessMouseDown == true)
            {
                _sliderBrightnessValueChanged = false;
                _sliderBrightnessMouseDown = false;
                double value = (sender as Slider).Value;
                IDpiLed dpiLed = _currentDevice as IDpiLed;

                if (dpiLed != null)
                {
                    // The slider value is scaled to the 0–255 byte range. For example, position 4
                    // gives 4*255/10 = 102.
                    DpiLedInterface.SetDpiLedBrightness(dpiLed, _currentDevice.CurrentProfile, (byte)(value * 255 / 10));
                }
            }
        }
        void SliderBrightness_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _sliderBrightnessMouseDown = true;
        }
        void SliderBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _sliderBrightnessValueChanged = true;
        }

        /// <summary>
        /// This maps combo index 0, 1 or 2 to Off, Static or Breathing. Off disables both sliders,
        /// Static enables only brightness, and Breathing enables only speed. Any other index keeps
        /// the profile-default effect and leaves the enabled states unchanged.
        /// </summary>
        public void SelectedDpiLedEffect(int selectedId, bool setCmd = true)
        {
            IDpiLed dpiLed = _currentDevice as IDpiLed;
            if (dpiLed != null)
            {
                var profile = _currentDevice.CurrentProfile;
                byte data = _currentDevice.ProfileDefalut.DpiParam.DpiLed.Effect;
                switch (selectedId)
                {
                    case 0:
                        data = (byte)LedEffectIndex.Off;
                        sliderSpeed.IsEnabled = sliderBrightness.IsEnabled = false;
                        break;
                    case 1:
                        data = (byte)LedEffectIndex.Static;
                        sliderSpeed.IsEnabled = false;
                        sliderBrightness.IsEnabled = true;
                        break;
                    case 2:
                        data = (byte)LedEffectIndex.Breathing;
                        sliderSpeed.IsEnabled = true;
                        sliderBrightness.IsEnabled = false;
                        break;
                }
                // The sliders are loaded from the profile. Brightness 102 becomes 102*10/255 = 4
                // on the slider, which reverses the scaling used when brightness is sent.
                sliderSpeed.Value = profile.DpiParam.DpiLed.Speed;
                sliderBrightness.Value = Math.Round(profile.DpiParam.DpiLed.Brightness * 10f / 255f, 0);
                // The sleep time slider is usable for any effect except Off.
                sliderSleepTime.IsEnabled = data != (byte)LedEffectIndex.Off;
                if (setCmd)
                {
                    // The new effect is sent together with the profile's stored brightness and
                    // speed. The slider values just set are not used here.
                    DpiLedInterface.SetDpiLedEffect(dpiLed, profile, data,
                        profile.DpiParam.DpiLed.Brightness, profile.DpiParam.DpiLed.Speed);
                }
            }
        }
    }
}
