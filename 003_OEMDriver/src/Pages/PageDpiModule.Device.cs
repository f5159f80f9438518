using BelteTor;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace OEMDriver.Pages
{
    /// <summary>
    /// The layout and the device writes that the Jm and Qf DPI pages share.
    /// </summary>
    public abstract partial class PageDpiModule
    {
        protected MainWindow _mainWindow => _mainWnd as MainWindow;

        /// <summary>
        /// Texts, the report rate and mouse property frames, and the sensor frames of the features
        /// the device reports.
        /// </summary>
        protected void SetCommonUiLayout()
        {
            tbProfile.SetResourceReference(TextBlock.TextProperty, "LangKey.Profile");
            radioDefault.SetResourceReference(ContentControl.ContentProperty, "LangKey.Default");
            radioCustom.SetResourceReference(ContentControl.ContentProperty, "LangKey.Custom");
            chkbxIsXY.Content = "X / Y";

            frameReportRate.Navigate(new ReprotRateFrame(_mainWindow, _device, true, false));
            frameMouseProperty.Navigate(new MousePropertyFrame(_mainWindow, _device, false, false));

            if (_device.IsSupportLifted)
            {
                AddParamFrame(new LiftedFrame(_mainWindow, _device, true, true));
            }
            if ((_device as IDpi).SensorParam.IsSupportSensorAdjust)
            {
                AddParamFrame(new MotionSyncFrame(_mainWindow, _device, true, true));
            }
            if (_device.IsSupportResponseTime)
            {
                AddParamFrame(new ResponeseTimeFrame(_mainWindow, _device, true, true));
            }
        }

        /// <summary>
        /// Adds a collapsible frame to spFrame, where SetParamFramePageHeight and
        /// SetParamFramePageControl find it.
        /// </summary>
        protected void AddParamFrame(ParamFrameCollapsible paramFrame)
        {
            Frame frame = new Frame();
            frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
            frame.Navigate(paramFrame);
            spFrame.Children.Add(frame);
        }

        /// <summary>
        /// Writes every stage through IDpi when the values shown differ from the profile, or
        /// always when alwaysSetCommand is set. backup (isCustom of the device) keeps the values in
        /// the profile and its backup; the Default mode sends without it.
        /// </summary>
        protected void SaveAllDpiToDevice(int stage, bool isAllXY, bool backup, bool alwaysSetCommand)
        {
            IDpi dpi = _device as IDpi;
            List<int> dpiList = new List<int>(_currentDpi.DpiValueList);
            bool isSame = DpiDataListToDpiParamList(DpiDataCurrent, ref dpiList, _currentDpi.LevelCount, isAllXY);
            if (dpi != null && (!isSame || alwaysSetCommand))
            {
                dpi.SetSensorDpi(_currentProfile.ProfileId, (byte)stage, dpiList, _currentDpi.LevelCount, backup);
            }
            DpiMode.Mode = _currentMode;
        }
    }
}
