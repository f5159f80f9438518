/*
 * Shows and edits a device's on/off long-distance mode for the current profile through one check
 * box. Load sets a status label from the box's state, then hooks Checked and Unchecked to one
 * handler, which unload removes. SetByProfile reads the mode from the JmDevice into the box, and
 * the handler writes a user's change back under the current profile's ProfileId.
 */
using BelteTor;
using LangLibrary;
using System.Windows;
using System.Windows.Controls;


namespace OEMDriver.Pages
{
    /// <summary>
    /// longdistancemodule.xaml 的交互逻辑
    /// </summary>
    public partial class LongDistanceModule : ParamModule
    {
        /// <summary>
        /// Read anew on each access, so it follows whichever profile the device currently holds.
        /// </summary>
        protected ProfileBase _currentProfile { get { return _currentDevice.CurrentProfile; } }

        public LongDistanceModule(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitControl(mainWindow, device);
            Loaded += LiftedModule_Loaded;
            Unloaded += LiftedModule_Unloaded;
        }

        private void LiftedModule_Loaded(object sender, RoutedEventArgs e)
        {
            ShowStatus();

            chkbLongDistance.Checked += ChkbxLongDistance_CheckeChanged;
            chkbLongDistance.Unchecked += ChkbxLongDistance_CheckeChanged;
        }

        private void LiftedModule_Unloaded(object sender, RoutedEventArgs e)
        {
            chkbLongDistance.Checked -= ChkbxLongDistance_CheckeChanged;
            chkbLongDistance.Unchecked -= ChkbxLongDistance_CheckeChanged;
        }

        public override void SetByProfile()
        {
            bool enable = false;
            (_currentDevice as JmDevice).GetLongDistanceMode(_currentProfile.ProfileId, ref enable);
            chkbLongDistance.IsChecked = enable;
        }

        private void ShowStatus()
        {
            // The label reflects IsChecked at the moment of the call; a null IsChecked counts as
            // disabled.
            lbStatus.Content = true == chkbLongDistance.IsChecked ? LangLibrary.Language.GetText(LangKey.LongDistanceEnabled) : LangLibrary.Language.GetText(LangKey.LongDistanceDisabled);
        }

        private void ChkbxLongDistance_CheckeChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            if (checkbox != null)
            {
                // Only a focused box writes to the device, so setting IsChecked from SetByProfile
                // while the box lacks focus does not send the value back. A device that is not a
                // JmDevice is skipped.
                if (checkbox.IsFocused)
                {
                    JmDevice device = _currentDevice as JmDevice;
                    ProfileBase profile = _currentDevice.CurrentProfile;
                    if (device != null)
                    {
                        device.SetLongDistanceMode(profile.ProfileId, true == checkbox.IsChecked);
                    }
                }
            }
        }
    }
}
