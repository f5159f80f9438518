/*
 * Builds the collapsible panel for picking the sensor mode. The base setup stores the window and
 * device and sets toggle and tip visibility. The title and tip text are then bound to language
 * resources, so they follow later language changes. Finally the frame is navigated to a
 * ModelSelectedModule for the same device.
 */
using BelteTor;
using System.Windows;
using System.Windows.Controls;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// 模式选择帧
    /// </summary>
    public class ModelSelectedFrame : ParamFrameCollapsible
    {
        /// <summary>
        /// 模式选择帧
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public ModelSelectedFrame(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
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

            this.lbTitle.SetResourceReference(ContentProperty, "LangKey.ModeSelect");
            this.btnTip.SetResourceReference(ImageButtonBase.TipStringProperty, "LangKey.ModeSelectTip");

            this.frameModule.Navigate(new ModelSelectedModule(mainWindow, device));
        }
    }
}
