/*
 * Base for the content shown inside a collapsible frame. InitControl stores the window and device
 * for subclasses, and SetByProfile is an empty hook that subclasses override to reload their
 * controls from the current profile; the frame's SetByProfile calls it.
 */
using BelteTor;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// 参数功能模块基类
    /// </summary>
    public abstract class ParamModule : NotifyUserControl
    {
        protected MainWindow _mainWindow;
        protected DeviceBase _currentDevice;

        /// <summary>
        /// 设置当前配置的信息
        /// </summary>
        public virtual void SetByProfile()
        {
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        protected virtual void InitControl(MainWindow mainWindow, DeviceBase device)
        {
            this._mainWindow = mainWindow;
            this._currentDevice = device;
        }
    }
}
