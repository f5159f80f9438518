/*
 * Base for function-menu pages. It holds the main window and the device passed to InitParam, and
 * reads the current profile from that device. Its static KeyButtonFunctionChanged delegate is
 * shared by every page.
 */
using BelteTor;
using System.Windows;
using UiLibrary;

namespace OEMDriver.Pages.FunctionMenu
{
    /// <summary>
    /// 功能菜单基类
    /// </summary>
    public class MenuBase : NotifyPage
    {
        protected DeviceBase _currentDevice;
        protected MainWindow _mainWindow;
        /// <summary>
        /// This is read from the device on each access, so it follows profile switches. It fails
        /// until InitParam has set _currentDevice.
        /// </summary>
        protected ProfileBase _currentProfile
        {
            get { return _currentDevice.CurrentProfile; }
        }


        public delegate void KeyButtonFunctionChangedEvent(KeyButtonParamBase paramNew, KeyButtonParamBase paramOld);

        public static KeyButtonFunctionChangedEvent KeyButtonFunctionChanged;

        public MenuBase()
        {
        }

        protected void InitParam(MainWindow mainWindow, DeviceBase device)
        {
            _mainWindow = mainWindow;
            _currentDevice = device;
        }
        public virtual void ReLoad()
        {
        }
        protected KeyButtonParamBase buttonParamBackup = new KeyButtonParamBase(Global.CurrDevice);
    }
}
