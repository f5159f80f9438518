using BelteTor;

namespace OEMDriver.Pages.FunctionMenu
{
    /// <summary>
    /// MenuMacroTg.xaml 的交互逻辑: the macro menu of the TG devices.
    /// </summary>
    public partial class MenuMacroTg : MenuMacro
    {
        public MenuMacroTg(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitMenu(mainWindow, device, chkbLoopTimes, chkbLoopUntilKeyDown, chkbLoopUntilKeyUp, chkbLoopWhilePressed);
        }
    }
}
