using ToolLibrary;

namespace OEMDriver
{
    /// <summary>
    /// What closing the main window does; the two radios of the general settings page show it.
    /// </summary>
    public class ExitMode : NotificationBase
    {
        private ExitModeIndex _mode = ExitModeIndex.Minimised;

        public ExitModeIndex Mode
        {
            get { return _mode; }
            set { SetValue(ref _mode, value); }
        }
    }

    /// <summary>
    /// Default or custom settings of a page. The radios bind IsDefault and IsCustom; only a radio
    /// that the user checks raises RadioModeChanged, a Mode set from code does not.
    /// </summary>
    public class UserMode : NotificationBase
    {
        public delegate void RadioModeChangedEvent(UserModeIndex mode);
        public event RadioModeChangedEvent RadioModeChanged;

        private UserModeIndex _mode = UserModeIndex.Default;

        public UserModeIndex Mode
        {
            get { return _mode; }
            set { SetValue(ref _mode, value, true, "Mode", "IsDefault", "IsCustom"); }
        }

        public bool IsDefault
        {
            get { return _mode == UserModeIndex.Default; }
            set { if (value) { RadioChecked(UserModeIndex.Default); } }
        }

        public bool IsCustom
        {
            get { return _mode == UserModeIndex.Custom; }
            set { if (value) { RadioChecked(UserModeIndex.Custom); } }
        }

        private void RadioChecked(UserModeIndex mode)
        {
            if (mode != _mode)
            {
                Mode = mode;
                RadioModeChanged?.Invoke(mode);
            }
        }
    }

    /// <summary>
    /// Whether the function page lists the buttons or the gestures; the radios bind IsButton and
    /// IsGesture, and a user check raises RadioGestureShowChanged.
    /// </summary>
    public class GestureShow : NotificationBase
    {
        public delegate void RadioGestureShowChangedEvent(GestureShowIndex mode);
        public event RadioGestureShowChangedEvent RadioGestureShowChanged;

        private GestureShowIndex _mode = GestureShowIndex.Button;

        public GestureShowIndex Mode
        {
            get { return _mode; }
            set { SetValue(ref _mode, value, true, "Mode", "IsButton", "IsGesture"); }
        }

        public bool IsButton
        {
            get { return _mode == GestureShowIndex.Button; }
            set { if (value) { RadioChecked(GestureShowIndex.Button); } }
        }

        public bool IsGesture
        {
            get { return _mode == GestureShowIndex.Gesture; }
            set { if (value) { RadioChecked(GestureShowIndex.Gesture); } }
        }

        private void RadioChecked(GestureShowIndex mode)
        {
            if (mode != _mode)
            {
                Mode = mode;
                RadioGestureShowChanged?.Invoke(mode);
            }
        }
    }

    /// <summary>
    /// The profile switch function of a button; each radio of the profile menu binds one of the
    /// Is properties.
    /// </summary>
    public class ProfileSwitchMode : NotificationBase
    {
        private ProfileSwitchIndex _mode = ProfileSwitchIndex.None;

        public ProfileSwitchIndex Mode
        {
            get { return _mode; }
            set { SetValue(ref _mode, value, true, "Mode", "IsDown", "IsUp", "IsCycleDown", "IsCycleUp", "IsN"); }
        }

        public bool IsDown
        {
            get { return _mode == ProfileSwitchIndex.Down; }
            set { if (value) { Mode = ProfileSwitchIndex.Down; } }
        }

        public bool IsUp
        {
            get { return _mode == ProfileSwitchIndex.Up; }
            set { if (value) { Mode = ProfileSwitchIndex.Up; } }
        }

        public bool IsCycleDown
        {
            get { return _mode == ProfileSwitchIndex.CycleDown; }
            set { if (value) { Mode = ProfileSwitchIndex.CycleDown; } }
        }

        public bool IsCycleUp
        {
            get { return _mode == ProfileSwitchIndex.CycleUp; }
            set { if (value) { Mode = ProfileSwitchIndex.CycleUp; } }
        }

        public bool IsN
        {
            get { return _mode == ProfileSwitchIndex.N; }
            set { if (value) { Mode = ProfileSwitchIndex.N; } }
        }
    }

    /// <summary>
    /// The sensor's lift-off distance. Setting Mode to another value raises
    /// LiftedDistanceModeChanged.
    /// </summary>
    public class LiftedDistance : NotificationBase
    {
        public delegate void LiftedDistanceModeChangedEvent(LiftedDistanceIndex mode);
        public event LiftedDistanceModeChangedEvent LiftedDistanceModeChanged;

        private LiftedDistanceIndex _mode = LiftedDistanceIndex.Default;

        public LiftedDistanceIndex Mode
        {
            get { return _mode; }
            set
            {
                if (value != _mode)
                {
                    SetValue(ref _mode, value);
                    LiftedDistanceModeChanged?.Invoke(value);
                }
            }
        }
    }

    /// <summary>
    /// Texts of a sleep time slider: its two ends and the value it stands on.
    /// </summary>
    public class SleepTimeData : NotificationBase
    {
        private string _minValue = string.Empty;
        private string _maxValue = string.Empty;
        private string _selectedValue = string.Empty;

        public string MinValue
        {
            get { return _minValue; }
            set { SetValue(ref _minValue, value); }
        }

        public string MaxValue
        {
            get { return _maxValue; }
            set { SetValue(ref _maxValue, value); }
        }

        public string SelectedValue
        {
            get { return _selectedValue; }
            set { SetValue(ref _selectedValue, value); }
        }
    }
}
