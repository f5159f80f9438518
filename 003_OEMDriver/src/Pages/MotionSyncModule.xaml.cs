/*
 * Shows a check box for the sensor motion-sync setting plus an ON/OFF label. On load it reads the
 * profile, enables the box from the report rate, and hooks the check handlers and the static
 * PageDpiModule.ReportRateChanged event; all three are unhooked on unload. A user toggle is
 * written through IDpi, and the label is refreshed only when that write returns true.
 */
using BelteTor;
using System.Windows;
using System.Windows.Controls;

namespace OEMDriver.Pages
{
    /// <summary>
    /// MotionSyncModule.xaml 的交互逻辑
    /// </summary>
    public partial class MotionSyncModule : ParamModule
    {
        public MotionSyncModule(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            this.InitControl(mainWindow, device);

            this.Loaded += MotionSyncModule_Loaded;
            this.Unloaded += MotionSyncModule_Unloaded;
        }

        private void MotionSyncModule_Loaded(object sender, RoutedEventArgs e)
        {
            // The profile value is applied before Checked/Unchecked are attached, so loading the
            // state does not write it back to the device.
            chkbMotionSync.IsChecked = this._currentDevice.CurrentProfile.DpiParam.SensorParam.IsMotionSyncOn;
            SetControllerStatus(this.GetReportRate() < 8000);
            ShowStatus();
            chkbMotionSync.Checked += ChkbMotionSync_CheckeChanged;
            chkbMotionSync.Unchecked += ChkbMotionSync_CheckeChanged;
            // The event is static, so the matching removal on Unloaded stops it from holding this
            // module and calling it after it leaves the page.
            PageDpiModule.ReportRateChanged += ReportRateChanged;
        }

        private void MotionSyncModule_Unloaded(object sender, RoutedEventArgs e)
        {
            chkbMotionSync.Checked -= ChkbMotionSync_CheckeChanged;
            chkbMotionSync.Unchecked -= ChkbMotionSync_CheckeChanged;
            PageDpiModule.ReportRateChanged -= ReportRateChanged;
        }

        public override void SetByProfile()
        {
            chkbMotionSync.IsChecked = this._currentDevice.CurrentProfile.DpiParam.SensorParam.IsMotionSyncOn;
            ShowStatus();
        }

        /// <summary>
        /// 状态提示
        /// </summary>
        private void ShowStatus()
        {
            lbStatus.SetResourceReference(Label.ContentProperty, chkbMotionSync.IsChecked == true ? "LangKey.ON" : "LangKey.OFF");
        }

        private void ChkbMotionSync_CheckeChanged(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            // IsFocused separates a user click from programmatic IsChecked changes such as
            // SetByProfile, which would otherwise be sent back to the device.
            if (cb != null && cb.IsFocused)
            {
                var profile = this._currentDevice.CurrentProfile;
                var iDpi = this._currentDevice as IDpi;
                if (iDpi != null)
                {
                    if (iDpi.SetSensorMotionSync(profile, iDpi.SensorParam.Id, cb.IsChecked == true))
                    {
                        this.ShowStatus();
                    }
                }
            }
        }

        /// <summary>
        /// 回报率低于8000时才可启用运动同步
        /// </summary>
        /// <param name="isEnable"></param>
        private void SetControllerStatus(bool isEnable)
        {
            if (isEnable != chkbMotionSync.IsEnabled)
            {
                Global.DebugString(string.Format("**** chkbMotionSync.IsEnabled={0}", chkbMotionSync.IsEnabled));
                chkbMotionSync.IsEnabled = isEnable;
            }
        }

        private int GetReportRate()
        {
            return 0;
        }

        private void ReportRateChanged(int rate, bool isKey)
        {
            // With isKey set, the passed rate is ignored and GetReportRate is used; with the 0 it
            // returns here, the box is enabled. Otherwise rate 8000 disables the box and 1000
            // enables it.
            if (isKey)
            {
                this.SetControllerStatus(this.GetReportRate() < 8000);
            }
            else
            {
                this.SetControllerStatus(rate < 8000);
            }
        }

    }
}
