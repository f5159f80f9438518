/*
 * Builds the collapsible panel titled with the mouse-properties text and shows a
 * MousePropertyModule in it. Unlike the sibling frames it sets no tip text. The module is created
 * without the window or device, while the base setup still stores both on the frame and applies
 * tip and toggle visibility.
 */
using BelteTor;
using System.Windows;
using System.Windows.Controls;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// 鼠标属性帧
    /// </summary>
    public class MousePropertyFrame : ParamFrameCollapsible
    {
        /// <summary>
        /// 鼠标属性帧
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public MousePropertyFrame(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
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

            this.lbTitle.SetResourceReference(ContentProperty, "LangKey.MouseProperties");

            this.frameModule.Navigate(new MousePropertyModule());
        }
    }
}
