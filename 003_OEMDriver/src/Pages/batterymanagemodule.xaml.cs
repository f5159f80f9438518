/*
 * BatteryManageFrame sets the title, tip and layout of a parameter frame and navigates its inner
 * frame to a BatteryManageModule. The module maps slider positions 1..N onto the SleepTimeArray
 * list of minutes. It keeps localized labels in a SleepTimeData object that is bound to the
 * slider. When the mouse is released, it writes the chosen time to the device in seconds through
 * BatteryInterface. On load it reads the stored time to place the slider, builds the labels and
 * attaches its handlers, and on unload it detaches them again.
 */
using BelteTor;
using LangLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OEMDriver.Pages
{
    /// <summary>
    /// BatteryManageFrame.xaml 的交互逻辑
    /// </summary>
    public class BatteryManageFrame : ParamFrame
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public BatteryManageFrame(MainWindow mainWindow, DeviceBase device, bool showTip)
        {
            this.InitializeComponent();
            //初始化
            this.InitControl(mainWindow, device, showTip);
        }

        protected override void InitControl(MainWindow mainWindow, DeviceBase device, bool showTip)
        {
            base.InitControl(mainWindow, device, showTip);

            // The first grid row gets a 3-star proportional share of the height, relative to any
            // other star-sized rows.
            this.gdMain.RowDefinitions[0].Height = new GridLength(3, GridUnitType.Star);
            this.lbTitle.SetResourceReference(Label.ContentProperty, "LangKey.BatteryManage");
            this.btnTip.SetResourceReference(UiLibrary.ImageButtonBase.TipStringProperty, "LangKey.BatteryManageTip");
            this.frameModule.Margin = new Thickness(0, 10, 0, 0);
            this.frameModule.Navigate(new BatteryManageModule(mainWindow, device));
        }
    }

    public partial class BatteryManageModule : ParamModule
    {
        /// <summary>
        /// Labels indexed in step with SleepTimeArray and filled by LanguageChanged; only the first
        /// SleepTimeArray.Length entries are read.
        /// </summary>
        private String[] SleepTimeString = new String[10];
        /// <summary>
        /// Sleep times in minutes, in slider order: slider value v selects entry v-1. An entry of 0
        /// is shown as the never-sleep text, and an entry of 0.5 would be shown as 30 seconds.
        /// </summary>
        private double[] SleepTimeArray = new double[] { 1, 3, 5, 10, 20, 30, 40, 0 };

        /// <summary>
        /// Mouse-up writes only when both flags are true. ValueChanged sets this one and mouse-down
        /// sets the other, and both are reset after a write.
        /// </summary>
        private bool _sliderValueChanged = false;
        private bool _sliderMouseDown = false;
        /// <summary>
        /// Used as the slider's DataContext; it carries the min, max and selected labels.
        /// </summary>
        public SleepTimeData sleepTimeData = new SleepTimeData();

        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public BatteryManageModule(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            //初始化
            InitControl(mainWindow, device);

            //挂载窗体事件
            Loaded += new RoutedEventHandler(BatteryManageModule_Loaded);
            Unloaded += new RoutedEventHandler(BatteryManageModule_Unloaded);
        }

        private void BatteryManageModule_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs before LanguageChanged so that the selected label comes from the stored
            // position. It also runs before ValueChanged is hooked, so positioning the slider here
            // does not count as a user change.
            this.SetSleepSliderValue();
            LanguageChanged();
            Global.LanguageChanged += new Global.LanguageSelectChangedEvent(LanguageChanged);

            // Passing true for handledEventsToo makes the handler run even when the slider or its
            // thumb has already marked the mouse event handled.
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
        private void BatteryManageModule_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching from the static Global event stops it from calling into this module after
            // unload; a new delegate for the same method and target removes the earlier one.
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

            // The range is 1 to SleepTimeArray.Length (8 entries), so (int)Value - 1 stays within
            // 0..7 and is a valid SleepTimeArray index.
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
            // English uses the fixed words "min" and "sec" and a 115 px first column. Other
            // languages take their unit words from LangLibrary and use a 75 px column.
            if (LangLibrary.Language.LangId == LanguageIndex.EN)
            {
                this.gdContent.ColumnDefinitions[0].Width = new GridLength(115, GridUnitType.Pixel);
                // With the current first entry of 1, the minimum label becomes "1 min" in English.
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
                this.gdContent.ColumnDefinitions[0].Width = new GridLength(75, GridUnitType.Pixel);
                if (this.SleepTimeArray[0] == 0.5)
                {
                    sleepTimeData.MinValue = string.Format("30 {0}", LangLibrary.Language.GetText(LangKey.Second));
                }
                else
                {
                    sleepTimeData.MinValue = string.Format("{0} {1}", this.SleepTimeArray[0], LangLibrary.Language.GetText(LangKey.Minute));
                }
            }

            // The maximum label is the never-sleep text, which matches the last entry, 0.
            sleepTimeData.MaxValue = string.Format("{0}", LangLibrary.Language.GetText(LangKey.NeverSleep));

            // For example, entry 10 becomes "10 min" in English, and entry 0 becomes the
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
            // Refreshes the shown label for the current position; for example, slider value 4
            // shows the label for 10 minutes.
            int index = (int)this.sliderSleepTime.Value - 1;
            this.sleepTimeData.SelectedValue = this.SleepTimeString[index];
        }

        /// <summary>
        /// 休眠时间滑动条，鼠标松开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderSleepTime_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Nothing is written unless the mouse was pressed on the slider and its value changed
            // since the last write.
            if (!this._sliderValueChanged || !this._sliderMouseDown)
                return;
            this._sliderValueChanged = false;
            this._sliderMouseDown = false;

            
            Slider slider = sender as Slider;
            // Worked case: slider value 4 gives index 3, which is 10 minutes, and 600 seconds is
            // sent. The never-sleep entry 0 sends 0.
            int index = (int)slider.Value - 1;
            double minutes = this.SleepTimeArray[index];
            var batteryDevice = Global.CurrDevice as IBattery;
            // The write needs both conditions: the global current device must implement IBattery,
            // and this module's device must be a JmDevice.
            if (batteryDevice != null && _currentDevice is JmDevice)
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
                // Keeps the label in step while the user drags; the device is written only on
                // release.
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
            // Without a device or a battery, the slider stays at its initial position.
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
                // Finds the entry equal to the stored seconds / 60. For example, 600 seconds gives
                // 10, which is found at index 3, so the slider moves to 4. If no entry matches
                // (for example 90 seconds, which is 1.5), index ends equal to the array length and
                // the slider is left unchanged. A failed read also leaves the slider unchanged.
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
