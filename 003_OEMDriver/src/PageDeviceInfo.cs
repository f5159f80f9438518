/*
 * Abstract page that adds a device-refresh contract on top of NavigationPage. PreInit blocks the
 * calling thread for 100 ms before the page is set up. LoadPage queues a 200 ms fade of Opacity up
 * to 1 at Loaded dispatcher priority, so the fade starts after layout. Subclasses supply
 * RefreshDeviceInfo to redraw for a given device.
 */
using BelteTor;
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace OEMDriver
{
    public abstract class PageDeviceInfo : NavigationPage
    {
        /// <summary>
        /// Null when the stored window is not a MainWindow.
        /// </summary>
        protected MainWindow _mainWindow => this._mainWnd as MainWindow;

        /// <summary>
        /// Returns the same stored device as CurrentDevice.
        /// </summary>
        public BelteTor.DeviceBase CurrDevice => this._device;

        #region Override functions
        /// <summary>
        /// The sleep runs on whatever thread calls PreInit; on the UI thread the window freezes for
        /// those 100 ms.
        /// </summary>
        public override void PreInit()
        {
            //Init all sub page;设备无信息或者鼠标无该设备或者鼠标已卸载：点击设备跳转顺序
            //1.先刷新device，然后调用NavigationWnd.RefreshPage
            //2.RefreshPage里调用PageX.RefreshDeviceInfo
            //3.RefreshDeviceInfo通过调用Navigation_BtnClick来跳转到对应页面
            //由于跳转的状态没准备好，所以加一个100ms
            System.Threading.Thread.Sleep(100);
        }

        public override void LoadPage() 
        {
            //set content visible
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Threading.ThreadStart(delegate
            {
                // Only a target value is given, so the animation runs from the current opacity to
                // 1.
                var deAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(200)));
                this.BeginAnimation(OpacityProperty, deAnimation);
            }));
        }

        #endregion

        #region Abstract functions
        public abstract void RefreshDeviceInfo(BelteTor.DeviceBase device);

        #endregion
    }

}
