/*
 * SleepTimeFrame titles a collapsible parameter frame with the sleep time label and hosts a
 * SleepTimeModule. The module maps slider positions 1..N onto SleepTimeArray minutes and keeps
 * localized labels in a SleepTimeData object bound to the slider. On mouse release it writes the
 * chosen time in seconds through BatteryInterface. The slider is placed from the device through
 * SetByProfile rather than on load, and a write only requires the current device to implement
 * IBattery. Handlers attached on load are detached on unload.
 */
using BelteTor;
using LangLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// SleepTimeModule.xaml 的交互逻辑
    /// </summary>
    public class SleepTimeFrame : ParamFrameCollapsible
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public SleepTimeFrame(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
        {
            this.InitializeComponent();
            //初始化
            this.InitControl(mainWindow, device, showTip, showToggle);
        }

        protected override void InitControl(MainWindow mainWindow, DeviceBase device, 
            bool showTip, bool showToggle)
        {
            // The base also receives showToggle, which is passed through from the constructor.
            base.InitControl(mainWindow, device, showTip, showToggle);

            this.lbTitle.SetResourceReference(Label.ContentProperty, "LangKey.SleepTime");
            this.frameModule.Navigate(new SleepTimeModule(mainWindow, device));
        }
    }

    public partial class SleepTimeModule : ParamModule
    {
        /// <summary>
        /// Labels indexed in step with SleepTimeArray and filled by LanguageChanged; only the first
        /// SleepTimeArray.Length entries are read.
        /// </summary>
        private String[] SleepTimeString = new String[10];
        /// <summary>
        /// Minutes in slider order: slider value v selects entry v-1, and an entry of 0 is shown as
        /// the never-sleep text.
        /// </summary>
        private double[] SleepTimeArray = new double[] { 1, 3, 5, 10, 20, 30, 40, 0 };

        /// <summary>
        /// A write on mouse-up needs both flags set; they are reset together after the write.
        /// </summary>
        private bool _sliderValueChanged = false;
        private bool _sliderMouseDown = false;
        /// <summary>
        /// The slider's DataContext, holding the min, max and selected labels.
        /// </summary>
        public SleepTimeData sleepTimeData = new SleepTimeData();

        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public SleepTimeModule(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            //初始化
            InitControl(mainWindow, device);

            //挂载窗体事件
            Loaded += new RoutedEventHandler(SleepTimeModule_Loaded);
            Unloaded += new RoutedEventHandler(SleepTimeModule_Unloaded);
        }

        private void SleepTimeModule_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the labels for the slider's current position, which is 1 until SetByProfile
            // moves it.
            LanguageChanged();
            Global.LanguageChanged += new Global.LanguageSelectChangedEvent(LanguageChanged);

            // Passing true for handledEventsToo keeps these handlers firing when the slider has
            // already handled the mouse event.
            sliderSleepTime.AddHandler(
                UIElement.PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(SliderSleepTime_PreviewMouseLeftButtonDown),
                true
            );
            sliderSleepTime.AddHandler(
                UIElement.PreviewMouseLeftButtonUpEvent,
                new MouseButtonEventHandler(SliderSleepTime_PreviewMouseLeftButtonUp),
                true
            );

            sliderSleepTime.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SliderSleepTime_ValueChanged);
        }
        private void SleepTimeModule_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches from the static Global event so it no longer calls into this module after
            // unload.
            Global.LanguageChanged -= new Global.LanguageSelectChangedEvent(LanguageChanged);

            sliderSleepTime.RemoveHandler(
                UIElement.PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(SliderSleepTime_PreviewMouseLeftButtonDown)
            );
            sliderSleepTime.RemoveHandler(
                UIElement.PreviewMouseLeftButtonUpEvent,
                new MouseButtonEventHandler(SliderSleepTime_PreviewMouseLeftButtonUp)
            );
            sliderSleepTime.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(SliderSleepTime_ValueChanged);
        }
        #endregion

        protected override void InitControl(MainWindow mainWindow, DeviceBase device)
        {
            base.InitControl(mainWindow, device);

            // The range is 1 to 8, so (int)Value - 1 indexes SleepTimeArray within 0..7.
            this.sliderSleepTime.Minimum = 1;
            this.sliderSleepTime.Maximum = this.SleepTimeArray.Length;
            this.sliderSleepTime.Interval = 1;
            this.sliderSleepTime.SmallChange = 1;
            this.sliderSleepTime.LargeChange = 1;
            this.sliderSleepTime.TickFrequency = 1;

            this.sliderSleepTime.DataContext = this.sleepTimeData;
        }

        private void LanguageChanged()
        {
            // English uses the fixed words "min" and "sec"; other languages take their unit words
            // from LangLibrary.
            if (LangLibrary.Language.LangId == LanguageIndex.EN)
            {
                if (this.SleepTimeArray[0] == 0.5)
                {
                    sleepTimeData.MinValue = string.Format("30 sec");
                }
                else
                {
                    sleepTimeData.MinValue = string.Format("{0} min", this.SleepTimeArray[0]);
                }
            }
            else
            {
                if (this.SleepTimeArray[0] == 0.5)
                {
                    sleepTimeData.MinValue = string.Format("30 {0}", LangLibrary.Language.GetText(LangKey.Second));
                }
                else
                {
                    sleepTimeData.MinValue = string.Format("{0} {1}", this.SleepTimeArray[0], LangLibrary.Language.GetText(LangKey.Minute));
                }
            }

            // The maximum label is the never-sleep text, matching the last entry, 0.
            sleepTimeData.MaxValue = string.Format("{0}", LangLibrary.Language.GetText(LangKey.NeverSleep));

            // For example, entry 20 becomes "20 min" in English, and entry 0 becomes the
            // never-sleep text.
            for (int i = 0; i < this.SleepTimeArray.Length; i++)
            {
                if (this.SleepTimeArray[i] == 0)
                {
                    this.SleepTimeString[i] = string.Format("{0}", LangLibrary.Language.GetText(LangKey.NeverSleep));
                }
                else if (this.SleepTimeArray[i] == 0.5)
                {
                    if (LangLibrary.Language.LangId == LanguageIndex.EN)
                    {
                        this.SleepTimeString[i] = string.Format("30 sec");
                    }
                    else
                    {
                        this.SleepTimeString[i] = string.Format("30 {0}", LangLibrary.Language.GetText(LangKey.Second));
                    }
                }
                else
                {
                    if (LangLibrary.Language.LangId == LanguageIndex.EN)
                    {
                        this.SleepTimeString[i] = string.Format("{0} min", this.SleepTimeArray[i]);
                    }
                    else
                    {
                        this.SleepTimeString[i] = string.Format("{0} {1}", this.SleepTimeArray[i], LangLibrary.Language.GetText(LangKey.Minute));
                    }
                }
            }
            // Shows the label for the current position; for example, slider value 1 shows the
            // label for 1 minute.
            int index = (int)this.sliderSleepTime.Value - 1;
            this.sleepTimeData.SelectedValue = this.SleepTimeString[index];
        }

        #region 切换方案时设置控件
        public override void SetByProfile()
        {
            // A slider move caused here fires ValueChanged and sets _sliderValueChanged. A later
            // press and release on the slider then writes the value even without dragging.
            this.SetSleepSliderValue();
        }
        #endregion

        /// <summary>
        /// 休眠时间滑动条，鼠标松开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderSleepTime_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Skips the write unless a press on the slider and a value change have both happened
            // since the last write.
            if (!this._sliderValueChanged || !this._sliderMouseDown)
                return;
            this._sliderValueChanged = false;
            this._sliderMouseDown = false;

            
            Slider slider = sender as Slider;
            // Worked case: slider value 6 gives index 5, which is 30 minutes, so 1800 seconds is
            // sent.
            int index = (int)slider.Value - 1;
            double minutes = this.SleepTimeArray[index];
            var batteryDevice = Global.CurrDevice as IBattery;
            // Writes whenever the global current device implements IBattery; the device type is
            // not checked further.
            if (batteryDevice != null)
                BatteryInterface.SetBatteryTime2Sleep(batteryDevice, Global.CurrDevice.CurrentProfile.ProfileId, (int)(minutes * 60));
        }
        /// <summary>
        /// 休眠时间滑动条，鼠标按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderSleepTime_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this._sliderMouseDown = true;
        }
        /// <summary>
        /// 休眠时间滑动条值变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderSleepTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                // Updates the label while dragging; the device is written only on release.
                int index = (int)slider.Value - 1;
                this.sleepTimeData.SelectedValue = this.SleepTimeString[index];
            }
            this._sliderValueChanged = true;
        }

        /// <summary>
        /// 设置控件滑动条的位置
        /// </summary>
        public void SetSleepSliderValue()
        {
            // Without a device or a battery, the slider keeps its current position.
            if (_currentDevice == null)
                return;
            if (!_currentDevice.HasBattery)
                return;

            // The read uses Global.CurrDevice and its current profile, not _currentDevice.
            var batteryDevice = Global.CurrDevice as IBattery;
            int value = 0;
            if (BatteryInterface.GetBatteryTime2Sleep(batteryDevice, Global.CurrDevice.CurrentProfile.ProfileId, ref value))
            {
                int index = 0;
                // Matches the stored seconds / 60 against the entries. For example, 2400 seconds
                // gives 40 at index 6, so the slider goes to 7. No match, or a failed read, leaves
                // the slider where it was.
                foreach (double n in this.SleepTimeArray)
                {
                    if (n == value / (double)60) //秒转换成分钟
                        break;
                    index++;
                }
                if (index < this.SleepTimeArray.Length)
                {
                    this.sliderSleepTime.Value = index + 1;
                }
            }
        }
    }
}
