/*
 * Hosts a parameter module page inside a frame, together with a tip button whose visibility can be
 * bound. InitControl stores the main window and device for derived frames and sets the tip's
 * starting visibility. SetByProfile passes the profile refresh on to whatever ParamModule the
 * frame currently shows.
 */
using BelteTor;
using System.Windows;
using System.Windows.Controls;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// ParamFrame.xaml 的交互逻辑
    /// </summary>
    public partial class ParamFrame : NotifyUserControl
    {
        protected MainWindow _mainWindow;
        protected DeviceBase _currentDevice;

        Visibility _isTipVisible;

        protected virtual void InitControl(MainWindow mainWindow, DeviceBase device, bool showTip)
        {
            _mainWindow = mainWindow;
            _currentDevice = device;

            // The tip button binds to this control, so it can read IsTipVisible.
            btnTip.DataContext = this;
            IsTipVisible = showTip ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 取得frame内的page(Module)
        /// </summary>
        /// <returns></returns>
        public ParamModule GetControlModule()
        {
            // The result is null when the frame is empty or holds something other than a
            // ParamModule.
            return frameModule.Content as ParamModule;
        }

        public void SetByProfile()
        {
            ParamModule module = GetControlModule();
            if (module != null)
            {
                // When no module is loaded, nothing is refreshed.
                module.SetByProfile();
            }
        }

        public Visibility IsTipVisible
        {
            get
            {
                return _isTipVisible;
            }
            set
            {
                // The new value is stored through the base class SetValue helper.
                SetValue(ref _isTipVisible, value);
            }
        }
    }
}
