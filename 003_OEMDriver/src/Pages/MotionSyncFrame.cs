/*
 * Builds the collapsible motion-sync panel. The base setup stores the window and device and sets
 * tip and toggle visibility. The title and tip text are bound to language resources, and the frame
 * shows a MotionSyncModule for the same device.
 */
using BelteTor;
using System.Windows;
using System.Windows.Controls;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// 运动同步帧
    /// </summary>
    public class MotionSyncFrame : ParamFrameCollapsible
    {
        /// <summary>
        /// 运动同步帧
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public MotionSyncFrame(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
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

            this.lbTitle.SetResourceReference(ContentProperty, "LangKey.MotionSync");
            this.btnTip.SetResourceReference(ImageButtonBase.TipStringProperty, "LangKey.MotionSyncTip");

            this.frameModule.Navigate(new MotionSyncModule(mainWindow, device));
        }
    }
}
