using System;
using ToolLibrary;

namespace OEMDriver
{
    /// <summary>
    /// Delay that the macro pages record between two steps. The delay check boxes bind to the Is*
    /// properties: checking one selects its mode, unchecking the selected one records no delay.
    /// The values are bound to the delay boxes (ms).
    /// </summary>
    public class DelayMode : NotificationBase
    {
        private DelayModeIndex _mode = DelayModeIndex.None;
        private int _delayValue = 10;
        private int _randomMinValue = 10;
        private int _randomMaxValue = 500;

        public DelayModeIndex Mode
        {
            get { return _mode; }
            set { SetValue(ref _mode, value, true, "Mode", "IsRealtime", "IsCustom", "IsRandom"); }
        }

        public bool IsRealtime
        {
            get { return _mode == DelayModeIndex.Realtime; }
            set { Select(DelayModeIndex.Realtime, value); }
        }

        public bool IsCustom
        {
            get { return _mode == DelayModeIndex.Custom; }
            set { Select(DelayModeIndex.Custom, value); }
        }

        public bool IsRandom
        {
            get { return _mode == DelayModeIndex.Random; }
            set { Select(DelayModeIndex.Random, value); }
        }

        /// <summary>
        /// Fixed delay of the Custom mode.
        /// </summary>
        public int DelayValue
        {
            get { return _delayValue; }
            set { SetValue(ref _delayValue, value); }
        }

        /// <summary>
        /// Range of the Random mode; the recorded step stores both bounds in 2 bytes each.
        /// </summary>
        public int RandomMinValue
        {
            get { return _randomMinValue; }
            set { SetValue(ref _randomMinValue, value); }
        }

        public int RandomMaxValue
        {
            get { return _randomMaxValue; }
            set { SetValue(ref _randomMaxValue, value); }
        }

        private void Select(DelayModeIndex mode, bool isChecked)
        {
            if (isChecked)
            {
                Mode = mode;
            }
            else if (_mode == mode)
            {
                Mode = DelayModeIndex.None;
            }
        }
    }

    /// <summary>
    /// Kind of step that the insert box of the macro pages captures; its radio buttons bind to
    /// the Is* properties.
    /// </summary>
    public class InsertEvent : NotificationBase
    {
        private InsertEventIndex _eventType = InsertEventIndex.Keyboard;

        public InsertEventIndex EventType
        {
            get { return _eventType; }
            set { SetValue(ref _eventType, value, true, "EventType", "IsKeyboard", "IsMouse", "IsDelay", "IsCursor"); }
        }

        // A radio button that is unchecked because another one of its group was checked changes
        // nothing: the checked one sets the type.
        public bool IsKeyboard
        {
            get { return _eventType == InsertEventIndex.Keyboard; }
            set { if (value) EventType = InsertEventIndex.Keyboard; }
        }

        public bool IsMouse
        {
            get { return _eventType == InsertEventIndex.Mouse; }
            set { if (value) EventType = InsertEventIndex.Mouse; }
        }

        public bool IsDelay
        {
            get { return _eventType == InsertEventIndex.Delay; }
            set { if (value) EventType = InsertEventIndex.Delay; }
        }

        public bool IsCursor
        {
            get { return _eventType == InsertEventIndex.Cursor; }
            set { if (value) EventType = InsertEventIndex.Cursor; }
        }
    }

    /// <summary>
    /// How a key bound to a macro runs it; the radio buttons of the macro menus bind to the Is*
    /// properties.
    /// </summary>
    public class MacroRunMode : NotificationBase
    {
        private MacroRunIndex _mode = MacroRunIndex.None;

        public MacroRunIndex Mode
        {
            get { return _mode; }
            set { SetValue(ref _mode, value, true, "Mode", "IsLoopTimes", "IsLoopUntilKeyDown", "IsLoopUntilKeyUp", "IsLoopWhilePressed"); }
        }

        public bool IsLoopTimes
        {
            get { return _mode == MacroRunIndex.LoopTimes; }
            set { if (value) Mode = MacroRunIndex.LoopTimes; }
        }

        public bool IsLoopUntilKeyDown
        {
            get { return _mode == MacroRunIndex.LoopUntilKeyDown; }
            set { if (value) Mode = MacroRunIndex.LoopUntilKeyDown; }
        }

        public bool IsLoopUntilKeyUp
        {
            get { return _mode == MacroRunIndex.LoopUntilKeyUp; }
            set { if (value) Mode = MacroRunIndex.LoopUntilKeyUp; }
        }

        public bool IsLoopWhilePressed
        {
            get { return _mode == MacroRunIndex.LoopWhilePressed; }
            set { if (value) Mode = MacroRunIndex.LoopWhilePressed; }
        }
    }

    /// <summary>
    /// Bits of the held-button mask that a recorded mouse button step carries.
    /// </summary>
    [Flags]
    public enum MacroKeyState : byte
    {
        LeftButton = 1 << 0,
        RightButton = 1 << 1,
        MiddleButton = 1 << 2,
        Button3 = 1 << 3,
        Button4 = 1 << 4,
    }
}
