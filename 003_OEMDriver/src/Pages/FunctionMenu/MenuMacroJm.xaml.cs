using BelteTor;

namespace OEMDriver.Pages.FunctionMenu
{
    /// <summary>
    /// MenuMacroJm.xaml 的交互逻辑: the macro menu of the JM and QF devices.
    /// </summary>
    public partial class MenuMacroJm : MenuMacro
    {
        public MenuMacroJm(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitMenu(mainWindow, device, chkbLoopTimes, chkbLoopUntilKeyDown, chkbLoopUntilKeyUp, chkbLoopWhilePressed);
        }
    }
}
