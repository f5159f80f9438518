/*
 * A parameter frame that titles itself with the localized DPI lighting mode label and hosts a
 * DpiLedModule for the given device. The constructor builds the XAML content first, and then
 * InitControl runs the shared base setup before it adjusts the title and navigates the inner
 * frame.
 */
using BelteTor;
using System.Windows;
using System.Windows.Controls;

namespace OEMDriver.Pages
{
    public class DpiLedFrame : ParamFrame
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public DpiLedFrame(MainWindow mainWindow, DeviceBase device, bool showTip)
        {
            this.InitializeComponent();
            //初始化
            this.InitControl(mainWindow, device, showTip);
        }

        protected override void InitControl(MainWindow mainWindow, DeviceBase device, bool showTip)
        {
            base.InitControl(mainWindow, device, showTip);

            this.lbTitle.Margin = new Thickness(110, 0, 0, 0);
            lbTitle.SetResourceReference(Label.ContentProperty, "LangKey.DpiLightingMode");
            // Each frame creates its own module instance for the device it was given.
            this.frameModule.Navigate(new DpiLedModule(mainWindow, device));
        }
    }
}
