/*
 * Hosts a LiftedModule in a collapsible parameter frame. After the base setup, the title and tip
 * are bound to language resource keys, and the inner frame navigates to a new module for the same
 * window and device.
 */
using BelteTor;
using LangLibrary;
using System.Windows;
using System.Windows.Controls;


namespace OEMDriver.Pages
{
    public class LiftedFrame : ParamFrameCollapsible
    {
        public LiftedFrame(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
        {
            InitializeComponent();

            InitControl(mainWindow, device, showTip, showToggle);
        }

        protected override void InitControl(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
        {
            base.InitControl(mainWindow, device, showTip, showToggle);

            // Resource references follow changes to the resources, so the text updates when the
            // language resources are swapped.
            lbTitle.SetResourceReference(ContentProperty, "LangKey.TrackingDistance");
            btnTip.SetResourceReference(UiLibrary.ImageButtonBase.TipStringProperty, "LangKey.TrackingDistanceTip");

            frameModule.Navigate(new LiftedModule(mainWindow, device));
        }
    }
}
