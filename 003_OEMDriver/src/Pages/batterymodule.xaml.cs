/*
 * BatteryFrame titles a parameter frame with battery-level labels and hosts a BatteryModule. On
 * load, the module pushes the current status and level of an IBattery device into SetBatteryInfo.
 * It then subscribes to Global.BatteryCallback for later updates and unsubscribes on unload.
 * SetBatteryInfo clamps the level, writes the percentage label, picks a color by comparing the
 * level with the device's low threshold, and shows or hides a charging symbol whose path depends
 * on the status code. The properties are set through the base SetValue with their names, and
 * lbBattery uses this module as its DataContext.
 */
using BelteTor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OEMDriver.Pages
{
    /// <summary>
    /// BatteryFrame.xaml 的交互逻辑
    /// </summary>
    public class BatteryFrame : ParamFrame
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public BatteryFrame(MainWindow mainWindow, DeviceBase device, bool showTip)
        {
            this.InitializeComponent();
            //初始化
            this.InitControl(mainWindow, device, showTip);
        }

        protected override void InitControl(MainWindow mainWindow, DeviceBase device, bool showTip)
        {
            base.InitControl(mainWindow, device, showTip);

            this.lbTitle.SetResourceReference(Label.ContentProperty, "LangKey.BatteryLevel");
            this.btnTip.SetResourceReference(UiLibrary.ImageButtonBase.TipStringProperty, "LangKey.BatteryLevelTip");
            this.frameModule.Navigate(new BatteryModule(mainWindow, device));
        }
    }

    public partial class BatteryModule : ParamModule
    {
        #region 字段
        /// <summary>
        /// Defaults: level 0, the green color and the first charging path. The charging symbol
        /// stays hidden until a status reports charging.
        /// </summary>
        private int _batteryLevel = 0;
        private String _batteryColor = "#00C000";
        private String _chargeImageData = "M20,25 L7,40 L15,44 L7,55 L23,42 L15,37 z";
        private Visibility _showCharge = Visibility.Hidden;
        #endregion
        #region 属性

        /// <summary>
        /// 电量值
        /// </summary>
        public int BatteryLevel
        {
            get { return this._batteryLevel; }
            set { this.SetValue(ref this._batteryLevel, value, true, "BatteryLevel"); }
        }
        /// <summary>
        /// 电量颜色
        /// </summary>
        public String BatteryColor
        {
            get { return this._batteryColor; }
            set { this.SetValue(ref this._batteryColor, value, true, "BatteryColor"); }
        }
        /// <summary>
        /// 电量闪电符号Data
        /// </summary>
        public String ChargeImageData
        {
            get { return this._chargeImageData; }
            set { this.SetValue(ref this._chargeImageData, value, true, "ChargeImageData"); }
        }
        /// <summary>
        /// 电量闪电符号可见性
        /// </summary>
        public Visibility ShowCharge
        {
            get { return this._showCharge; }
            set { this.SetValue(ref this._showCharge, value, true, "ShowCharge"); }
        }
        #endregion

        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public BatteryModule(MainWindow mainWindow, DeviceBase device)
        {
            this.InitializeComponent();
            //初始化
            this.InitControl(mainWindow, device);

            //挂载窗体事件
            this.Loaded += new RoutedEventHandler(BatteryModule_Loaded);
            this.Unloaded += new RoutedEventHandler(BatteryModule_Unloaded);
        }
        private void BatteryModule_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the current state at once instead of waiting for the first callback.
            if (this._currentDevice is IBattery)
                this.SetBatteryInfo(this._currentDevice, ((IBattery)this._currentDevice).BatteryStatus, ((IBattery)this._currentDevice).BatteryLevel);
            // The callback can report any device; SetBatteryInfo ignores calls for devices other
            // than this module's.
            Global.BatteryCallback += this.SetBatteryInfo;
        }
        private void BatteryModule_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.BatteryCallback -= this.SetBatteryInfo;
        }
        #endregion

        protected override void InitControl(MainWindow mainWindow, DeviceBase device)
        {
            base.InitControl(mainWindow, device);
            this.lbBattery.DataContext = this;
        }

        /// <summary>
        /// 设置电池信息
        /// </summary>
        /// <param name="device"></param>
        /// <param name="status"></param>
        /// <param name="level"></param>
        public void SetBatteryInfo(DeviceBase device, Byte status, Byte level)
        {
            // Filters out updates meant for other devices sharing the global callback.
            if (device != this._currentDevice)
                return;

            // The level is a byte, so only the upper bound needs a check. Values above 100 are
            // logged and then shown as 100.
            if (level > 100)
            {
                Global.DebugString(String.Format("battery level={0}", level));
                level = 100;
            }
            this.BatteryLevel = level;
            // Every update resets the row span, tip visibility and font size, so the label looks
            // the same whatever state it was in before.
            Grid.SetRowSpan(this.lbBatteryLevel, 1);
            this.lbBatteryLevelTip.Visibility = Visibility.Visible;
            this.lbBatteryLevel.FontSize = 40;
            // For example, level 57 shows "≈57%".
            this.lbBatteryLevel.Content = String.Format("≈{0}%", level);
            var batteryProduct = device as IBattery;
            if (batteryProduct != null)
            {
                // With a LowLevel of 20, for example, 90 is green, 50 is blue, and 20 or below is
                // red. A device that is not IBattery keeps the previous colors.
                if (level > batteryProduct.LowLevel)
                {
                    if (level > 80)
                    {
                        //set battery color green
                        this.BatteryColor = "#00C000";
                        this.lbBatteryLevel.Foreground = new SolidColorBrush(Color.FromRgb(0, 192, 0));
                    }
                    else
                    {
                        //set batter color blue
                        this.BatteryColor = "#0000FF";
                        this.lbBatteryLevel.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 255));
                    }
                }
                else
                {
                    this.BatteryColor = "#FF0000";
                    this.lbBatteryLevel.Foreground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                }
            }

            // Status 0 hides the symbol, while 1 and 2 show it with different path data. Any other
            // status leaves the symbol as it was.
            switch (status)
            {
                case 0://not chargeing
                    this.ShowCharge = Visibility.Hidden;
                    break;
                case 1://is chargeing
                    this.ChargeImageData = "M20,25 L7,40 L15,44 L7,55 L23,42 L15,37 z";
                    this.ShowCharge = Visibility.Visible;
                    break;
                case 2:
                    this.ChargeImageData = "M25,18 L5,38 L13,38 L5,48 L13,48 L5,63 L25,43 L15,43 L25,33 L15,33z";
                    this.ShowCharge = Visibility.Visible;
                    break;
            }
        }
    }
}
