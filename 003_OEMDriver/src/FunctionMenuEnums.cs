namespace OEMDriver
{
    /// <summary>
    /// 用户模式索引
    /// </summary>
    public enum UserModeIndex
    {
        /// <summary>
        /// The order matches the option order shown in the corresponding selector, so the numeric
        /// values act as indices.
        /// </summary>
        Custom,
        Default,
    }

    /// <summary>
    /// 宏运行模式索引
    /// </summary>
    public enum MacroRunIndex
    {
        None,
        LoopTimes,
        LoopUntilKeyDown,
        LoopUntilKeyUp,
        LoopWhilePressed
    }

    /// <summary>
    /// 鼠标延时模式索引
    /// </summary>
    public enum DelayModeIndex
    {
        None,
        Realtime,
        Custom,
        Random,
        /// <summary>
        /// PageMacroQf's name for None: only the raw input steps are recorded, no delays.
        /// </summary>
        Rawdata = None
    }

    /// <summary>
    /// 退出方式索引
    /// </summary>
    public enum ExitModeIndex
    {
        Minimised,
        Exit
    }

    /// <summary>
    /// 配置切换索引
    /// </summary>
    public enum ProfileSwitchIndex
    {
        None,
        Down,
        Up,
        CycleDown,
        CycleUp,
        /// <summary>
        /// N directly follows the four directional switch options.
        /// </summary>
        N
    }

    /// <summary>
    /// 聚焦模式索引
    /// </summary>
    public enum FocusModeIndex
    {
        Holddown,
        SwitchMode
    }

    /// <summary>
    /// 抬升距离索引
    /// </summary>
    public enum LiftedDistanceIndex
    {
        Default,
        Low,
        High
    }


    /// <summary>
    /// 拓展工具索引
    /// </summary>
    public enum ExtendFunctionIndex
    {
        Program,
        Website
    }

    /// <summary>
    /// Fixed keyboard functions (KeyButtonParamBase.FunctionId) that a key on the Fn layer keeps;
    /// they lie in the id range TgKeyboard.SetUneditableKey locks, and their order within that
    /// range is assumed. The other function ids are BelteTor.FunctionIndex.
    /// </summary>
    public enum KeyFunctionID
    {
        SHIFT = 39,
        CTRL,
        ALT,
        FN,
        LLOCKENABLE,
        GAMEENABLE,
        TRACKENABLE,
        TOUCHENABLE,
        RTTSWITCH,
    }

    /// <summary>
    /// 功能设置界面索引
    /// </summary>
    public enum PageIndex
    {
        /// <summary>
        /// The values follow the order of the function setting pages, so adding an entry in the
        /// middle shifts every later index.
        /// </summary>
        Home,
        KeyTravel,
        Function,
        KeyBinding,
        Dpi,
        Led,
        Lcd,
        Energy,
        Macro,
        Profile,
        Text,
        Calibration,
        Advance,
        DPICalibration,
        Settings,
        Others,

        /// <summary>
        /// The navigation bar holds one button per ObscPages entry: each device fills 14 slots,
        /// the last of them being the versions button.
        /// </summary>
        Versions = 13,
        Max = 14
    }

    /// <summary>
    /// 手势显示索引
    /// </summary>
    public enum GestureShowIndex
    {
        Button,
        Gesture
    }

    /// <summary>
    /// 插入事件类型索引
    /// </summary>
    public enum InsertEventIndex
    {
        /// <summary>
        /// The order gives the index of each insertable event type in a macro.
        /// </summary>
        Keyboard,
        Mouse,
        Delay,
        Cursor
    }

    /// <summary>
    /// 按键列表筛选索引
    /// </summary>
    public enum RadioFilter
    {
        All,
        Custom
    }
}
