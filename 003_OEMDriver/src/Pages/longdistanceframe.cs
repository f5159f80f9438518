/*
 * Hosts a LongDistanceModule in a collapsible parameter frame, with a title and tip bound to
 * language resource keys so they follow changes of language.
 */
using BelteTor;
using LangLibrary;
using System.Windows;
using System.Windows.Controls;


namespace OEMDriver.Pages
{
    public class LongDistanceFrame : ParamFrameCollapsible
    {
        public LongDistanceFrame(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
        {
            // InitializeComponent must run first, since InitControl uses the named controls
            // lbTitle, btnTip and frameModule.
            InitializeComponent();

            InitControl(mainWindow, device, showTip, showToggle);
        }

        protected override void InitControl(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
        {
            base.InitControl(mainWindow, device, showTip, showToggle);

            lbTitle.SetResourceReference(ContentProperty, "LangKey.LongDistanceMode");
            btnTip.SetResourceReference(UiLibrary.ImageButtonBase.TipStringProperty, "LangKey.LongDistanceModeTip");

            frameModule.Navigate(new LongDistanceModule(mainWindow, device));
        }
    }
}
