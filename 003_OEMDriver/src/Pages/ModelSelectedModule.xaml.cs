/*
 * Shows a two-entry drop-down for power-save (0) and performance (1) mode and keeps it in step
 * with the device's sensor low-power flag. The index is read from the profile at construction and
 * again in SetByProfile. A user choice goes through the selection handler to ModeChanged, which
 * writes the mode to the device. The handler is attached only while the control is loaded.
 */
using BelteTor;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace OEMDriver.Pages
{
    /// <summary>
    /// ModelSelectedModule.xaml 的交互逻辑
    /// </summary>
    public partial class ModelSelectedModule : ParamModule
    {
        public ModelSelectedModule(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            this.InitControl(mainWindow, device);

            // InitControl sets the first index before Loaded fires, so that initial set never
            // reaches the handler; unhooking on Unloaded drops it when the page leaves the visual
            // tree.
            this.Loaded += ModelSelectedModule_Loaded;
            this.Unloaded += ModelSelectedModule_Unloaded;
        }

        private void ModelSelectedModule_Loaded(object sender, RoutedEventArgs e)
        {
            cmbbMode.SelectionChanged += CmbbMode_SelectionChanged;
        }

        private void ModelSelectedModule_Unloaded(object sender, RoutedEventArgs e)
        {
            cmbbMode.SelectionChanged -= CmbbMode_SelectionChanged;
        }

        protected override void InitControl(MainWindow mainWindow, DeviceBase device)
        {
            this._mainWindow = mainWindow;
            this._currentDevice = device;

            cmbbMode.DataContext = this;
            // List position is the mode number: index 0 means low-power on and index 1 means off,
            // matching how IsLpMode is read and written below.
            ObservableCollection<KeyValuePair<string, int>> source = new ObservableCollection<KeyValuePair<string, int>>();
            source.Add(new KeyValuePair<string, int>("LangKey.PowerSaveMode", 0));
            source.Add(new KeyValuePair<string, int>("LangKey.PerformanceMode", 1));
            cmbbMode.ItemsSource = source;

            var jmMouse = this._currentDevice as JmMouse;
            if (jmMouse!=null)
            {
                // 性能模式off 选择省电模式(0)      性能模式on 选择（1）
                cmbbMode.SelectedIndex = jmMouse.CurrentProfile.DpiParam.SensorParam.IsLpMode ? 0 : 1 ;
            }
        }

        /// <summary>
        /// 切换模式选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmbbMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbx = sender as ComboBox;
            // Only changes made while the drop-down is open count as user choices; SetByProfile
            // changes the index with it closed, so those are not sent back to the device.
            if (cbx!=null && cbx.IsDropDownOpen && cbx.SelectedIndex >= 0)
            {
                ModeChanged(cbx.SelectedIndex);
            }
        }


        public override void SetByProfile()
        {
            var jmMouse = this._currentDevice as JmMouse;
            if (jmMouse!=null)
            {
                cmbbMode.SelectedIndex = jmMouse.CurrentProfile.DpiParam.SensorParam.IsLpMode ? 0 : 1;
            }
        }

        private void ModeChanged(int sel)
        {
            var jmMouse = this._currentDevice as JmMouse;
            if (jmMouse != null)
            {
                var profile = this._currentDevice.CurrentProfile;
                // sel 0 passes true (low-power on) and sel 1 passes false, the reverse of the
                // IsLpMode-to-index mapping used when reading.
                jmMouse.SetSensorMode(profile, jmMouse.SensorParam.Id, (sel==0));
            }
        }
    }
}
