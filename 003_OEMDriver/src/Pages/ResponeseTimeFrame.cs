/*
 * Builds the collapsible response-time panel. The base setup stores the window and device and sets
 * tip and toggle visibility. The title and tip text are bound to language resources, and the frame
 * is navigated to a ResponeseTimeModule for the same window and device.
 */
using BelteTor;
using System.Windows.Controls;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// 响应时间帧
    /// </summary>
    public class ResponeseTimeFrame : ParamFrameCollapsible
    {
        /// <summary>
        /// 响应时间帧
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public ResponeseTimeFrame(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
        {
            InitializeComponent();
            this.InitControl(mainWindow, device, showTip, showToggle);
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        protected override void InitControl(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
        {
            base.InitControl(mainWindow, device, showTip, showToggle);

            this.lbTitle.SetResourceReference(ContentProperty, "LangKey.ResponseTime");
            this.btnTip.SetResourceReference(ImageButtonBase.TipStringProperty, "LangKey.ResponseTimeTip");

            this.frameModule.Navigate(new ResponeseTimeModule(mainWindow, device));
        }
    }
}
