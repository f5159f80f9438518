using BelteTor;

namespace OEMDriver.Pages
{
    /// <summary>
    /// DPI page of the Qf mice: a stage switch and a shared stage value have their own commands;
    /// separate X and Y values go out with the whole stage list.
    /// </summary>
    public class PageDpiQf : PageDpiModule
    {
        public PageDpiQf(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();
        }

        private QfMouse _mouse => _device as QfMouse;

        protected override void SetUiLayout()
        {
            SetCommonUiLayout();
        }

        protected override void SaveAllDpiConfig(int stage, bool isAllXY, bool backup = true, bool alwaysSetCommand = false)
        {
            SaveAllDpiToDevice(stage, isAllXY, backup, alwaysSetCommand);
        }

        protected override void SaveSelectedDpiStage(int stage)
        {
            _mouse.SetDpiActive(_currentProfile.ProfileId, (byte)stage, _currentDpi.DpiValueList, _currentDpi.LevelCount);
            // On failure this checks the stage the device still has.
            SetSelectedDpiButton(cvDPiButton, _currentDpi.ActiveStage);
        }

        protected override void SaveSelectedDpiValue(int stage, int mode)
        {
            if (mode == 1 || mode == 2)
            {
                SaveAllDpiToDevice(_currentDpi.ActiveStage, false, true, false);
            }
            else
            {
                _mouse.SetStageDpiValue(_currentProfile.ProfileId, (byte)stage, (int)DpiDataCurrent[stage - 1].XY);
                DpiMode.Mode = _currentMode;
            }
        }
    }
}
