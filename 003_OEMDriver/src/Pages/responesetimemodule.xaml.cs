/*
 * Lets the user choose the device's key response time from a combo box listing 1 ms to 20 ms,
 * where list index i stands for i+1 ms. On load, SetByProfile selects the entry for the current
 * profile's KeyResponseTime, and the selection handler is attached afterwards. A choice made with
 * the drop-down open is written through the device's GetKeyResponseTime/SetKeyResponseTime pair,
 * but only when it differs from the stored value.
 */
using BelteTor;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace OEMDriver.Pages
{
    /// <summary>
    /// ResponeseTimeModule.xaml 的交互逻辑
    /// </summary>
    public partial class ResponeseTimeModule : ParamModule
    {
        /// <summary>
        /// The list starts at this value, which is why index 0 means 1 ms.
        /// </summary>
        private const int _minResposTime = 1;

        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public ResponeseTimeModule(MainWindow mainWindow, DeviceBase device)
        {
            this.InitializeComponent();
            //初始化
            this.InitControl(mainWindow, device);

            //挂载窗体事件
            this.Loaded += new RoutedEventHandler(ResponeseTimeModule_Loaded);
            this.Unloaded += new RoutedEventHandler(ResponeseTimeModule_Unloaded);
        }

        private void ResponeseTimeModule_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetByProfile();

            this.cmbbResponseTime.SelectionChanged += new SelectionChangedEventHandler(CmbbResponseTime_SelectionChanged);
        }
        private void ResponeseTimeModule_Unloaded(object sender, RoutedEventArgs e)
        {
            this.cmbbResponseTime.SelectionChanged -= new SelectionChangedEventHandler(CmbbResponseTime_SelectionChanged);
        }
        #endregion

        #region 初始化
        protected override void InitControl(MainWindow mainWindow, DeviceBase device)
        {
            base.InitControl(mainWindow, device);
            var itemSourceList = new List<String>();
            for (int i = _minResposTime; i <= 20; i++)
            {
                itemSourceList.Add(String.Format("{0} ms", i));
            }
            this.cmbbResponseTime.ItemsSource = itemSourceList;
        }
        #endregion

        #region 切换方案时设置控件
        public override void SetByProfile()
        {
            // KeyResponseTime 5 selects index 4 ("5 ms"); a stored 0 is clamped to index 0.
            int responseTime = _currentDevice.CurrentProfile.KeyResponseTime - 1;
            if (responseTime < 0)
                responseTime = 0;
            this.cmbbResponseTime.SelectedIndex = responseTime;
        }
        #endregion

        #region 控件的改变
        private void CmbbResponseTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox == null)
                return;
            // Only selections made through the open drop-down are written. Selections set from
            // code, as in SetByProfile, are not sent back to the device.
            if (!comboBox.IsDropDownOpen)
                return;
            if (comboBox.SelectedIndex < 0)
                return;
            // Converts the index back to milliseconds: index 4 sends 5.
            this.ResponseTimeChanged((Byte)(comboBox.SelectedIndex + 1));
        }

        /// <summary>
        /// 响应时间发生改变
        /// </summary>
        /// <param name="responseTime"></param>
        private void ResponseTimeChanged(Byte responseTime)
        {
            var profile = _currentDevice.CurrentProfile;
            Byte oldRespTime = 0;
            // If the read fails nothing is written, and an unchanged value is not written again.
            if (_currentDevice.GetKeyResponseTime(profile, ref oldRespTime))
            {
                if (oldRespTime != responseTime)
                {
                    _currentDevice.SetKeyResponseTime(profile, responseTime);
                }
            }
        }

        /// <summary>
        /// 响应时间发生改变
        /// </summary>
        /// <param name="responseTime"></param>
        private void ResponseTimeChanged(Byte responseTime, Int32 selectedId)
        {
            // This overload targets the profile at selectedId in ObscProfiles rather than the
            // current profile.
            var profile = _currentDevice.ObscProfiles[selectedId];
            Byte oldRespTime = 0;
            if (_currentDevice.GetKeyResponseTime(profile, ref oldRespTime))
            {
                if (oldRespTime != responseTime)
                {
                    _currentDevice.SetKeyResponseTime(profile, responseTime);
                }
            }
        }
        #endregion
    }
}
