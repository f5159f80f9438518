using BelteTor;

namespace OEMDriver.Pages
{
    /// <summary>
    /// DPI page of the Jm mice: a stage switch and a single stage value have their own
    /// commands.
    /// </summary>
    public class PageDpiJm : PageDpiModule
    {
        public PageDpiJm(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();
        }

        private JmMouse _mouse => _device as JmMouse;

        protected override void SetUiLayout()
        {
            SetCommonUiLayout();
            // Both modules cast the device to the Jm classes.
            if ((_device as IDpi).SensorParam.IsSupportSensorAdjust)
            {
                AddParamFrame(new ModelSelectedFrame(_mainWindow, _device, true, true));
            }
            if (_device.IsSupprotLongDistanceMode)
            {
                AddParamFrame(new LongDistanceFrame(_mainWindow, _device, true, true));
            }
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

        /// <summary>
        /// mode 1 or 2 (separate axes) sends X and Y, any other mode the shared value.
        /// </summary>
        protected override void SaveSelectedDpiValue(int stage, int mode)
        {
            DpiData data = DpiDataCurrent[stage - 1];
            if (mode == 1 || mode == 2)
            {
                _mouse.SetStageDpiValue(_currentProfile.ProfileId, (byte)stage, (int)data.X, (int)data.Y);
            }
            else
            {
                _mouse.SetStageDpiValue(_currentProfile.ProfileId, (byte)stage, (int)data.XY);
            }
            DpiMode.Mode = _currentMode;
        }
    }
}
