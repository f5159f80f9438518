using System.Windows;
using System.Windows.Controls;

namespace OEMDriver.Pages
{
    /// <summary>
    ///     PageAdvance: the sensor options, one frame for each option the device supports.
    /// </summary>
    public partial class PageAdvance
    {
        #region Property

        public override PageIndex PageId => PageIndex.Advance;

        /// <summary>
        /// False when the device supports none of the options; CreateSubPage then leaves the slot
        /// empty.
        /// </summary>
        public bool HasFrame { get; private set; }

        #endregion

        #region private
        public PageAdvance( MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            InitializeComponent();
            InitPage(mainWindow,device);
            Loaded += PageAdvance_Loaded;
            Unloaded += PageAdvance_Unloaded;
        }
        #endregion

        private MainWindow _mainWindow => _mainWnd as MainWindow;

        #region Advance Events

        /// <summary>
        /// The modules show the current profile when the page is shown and whenever another
        /// profile is selected while it is.
        /// </summary>
        private void PageAdvance_Loaded( object sender, RoutedEventArgs e )
        {
            SetFramesByProfile(bj.sel_profile, bj.sel_profile_id, bj.sel_profile_id);
            bj.ProfileSelectedChanged += SetFramesByProfile;
        }

        private void PageAdvance_Unloaded( object sender, RoutedEventArgs e )
        {
            bj.ProfileSelectedChanged -= SetFramesByProfile;
        }

        private void SetFramesByProfile(byte profileId, int selectedId, int oldId)
        {
            foreach (Frame frame in spFrame.Children)
            {
                (frame.Content as ParamFrameCollapsible)?.SetByProfile();
            }
        }

        private void InitPage(MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            _mainWnd = mainWindow;
            bj = device;
            ShowFrame(frameLifted, bj.IsSupportLifted ? new LiftedFrame(_mainWindow, bj, true, false) : null);
            ShowFrame(frameLongDistance, bj.IsSupprotLongDistanceMode ? new LongDistanceFrame(_mainWindow, bj, true, false) : null);
            ShowFrame(frameMotionSync, (bj.IsSupportDpi && (bj as BelteTor.IDpi).SensorParam.IsSupportSensorAdjust) ? new MotionSyncFrame(_mainWindow, bj, true, false) : null);
            ShowFrame(frameModelSelected, bj is BelteTor.JmMouse ? new ModelSelectedFrame(_mainWindow, bj, true, false) : null);
            ShowFrame(frameResponseTime, bj.IsSupportResponseTime ? new ResponeseTimeFrame(_mainWindow, bj, true, false) : null);
        }

        /// <summary>
        /// An option the device lacks leaves its frame collapsed.
        /// </summary>
        private void ShowFrame(Frame frame, ParamFrameCollapsible content)
        {
            if (content != null)
            {
                frame.Navigate(content);
                HasFrame = true;
            }
            else
            {
                frame.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
