/*
 * Builds the collapsible report-rate panel. The base setup stores the window and device and sets
 * tip and toggle visibility. The title and tip text are bound to language resources, and the frame
 * shows a ReportRateModule created with the device the base setup stored, which is the device
 * passed in.
 */
using BelteTor;
using System.Windows;
using System.Windows.Controls;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// 报告刷新率帧
    /// </summary>
    public class ReprotRateFrame : ParamFrameCollapsible
    {
        /// <summary>
        /// 模块报告刷新率帧
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public ReprotRateFrame(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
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

            this.lbTitle.SetResourceReference(ContentProperty, "LangKey.ReportRate");
            this.btnTip.SetResourceReference(ImageButtonBase.TipStringProperty, "LangKey.HighReportRateTip");

            this.frameModule.Navigate(new ReportRateModule(mainWindow, this._currentDevice));
        }
    }
}
