/*
 * Defines the enumerations shared across device handling: function categories, button identifiers,
 * effect directions, macro event codes, function codes assigned to keys, device states, modes and
 * types, firmware kinds, key travel functions and two bitmask sets of device notifications. Most
 * members take implicit values, so a member's position fixes its number, and inserting one shifts
 * every later implicit value.
 */
namespace BelteTor
{
    /// <summary>
    /// None is -1, so DefaultMode starts the implicit numbering at 0 and AIButton ends at 15.
    /// </summary>
    public enum FunctionItem
    {
        None = -1,
        DefaultMode,
        Keboard,
        Mouse,
        Dpi,
        Macro,
        Led,
        Profile,
        Media,
        Shortcut,
        Disable,
        Fn,
        Program,
        Text,
        DigitizerTouch,
        Advance,
        AIButton
    }

    /// <summary>
    /// LeftButton is 1, CursorLeft 16 and FourFingerSwipeDown 23; SPadNumb08 comes out at 0x27.
    /// </summary>
    public enum ButtonIndex
    {
        None = 0,
        LeftButton,
        RightButton,
        MiddleButton,
        BackwardL,
        ForwardL,
        BackwardR,
        ForwardR,
        DpiDown,
        DpiUp,
        ScrollUp,
        ScrollDown,
        ScrollLeft,
        ScrollRight,
        FnFunction,
        BottomButton,
        CursorLeft,
        CursorRight,
        CursorUp,
        CursorDown,
        /// <summary>
        /// Touch gestures of a gesture mouse; its finger moves are CursorLeft to CursorDown.
        /// </summary>
        TwoFingerPinchOut,
        TwoFingerPinchIn,
        FourFingerSwipeUp,
        FourFingerSwipeDown,
        /// <summary>
        /// Values 24 to 31 are unused; the SPad buttons start at 0x20 and Keyboard is 0x30.
        /// </summary>
        SPadNumb01 = 0x20,
        SPadNumb02,
        SPadNumb03,
        SPadNumb04,
        SPadNumb05,
        SPadNumb06,
        SPadNumb07,
        SPadNumb08,
        Keyboard = 0x30,
    }

    /// <summary>
    /// Names share values: Default, LeftToRight, UpToDown and Clockwise are all 0, and the three
    /// reverse names are 1. A stored value does not tell which axis it was set for, == treats
    /// LeftToRight and UpToDown as equal, and ToString on 0 may return any name that shares it.
    /// </summary>
    public enum EffectDirction
    {
        Default = 0,
        LeftToRight = 0,
        RightToLeft = 1,
        UpToDown = 0,
        DownToUp = 1,
        Clockwise = 0,
        AntiClockwise = 1,
    }

    /// <summary>
    /// Values are explicit, with a gap from 16 up to END at 254; a member added after END would
    /// take 255.
    /// </summary>
    public enum EventIndex
    {
        NA = 0,
        BUTTON = 1,
        WHEEL = 2,
        CURSOR = 3,
        KEY_MAKE = 4,
        KEY_BREAK = 5,
        POWER_MAKE = 6,
        POWER_BREAK = 7,
        MEDIA_MAKE = 8,
        MEDIA_BREAK = 9,
        DELAY_1 = 10,
        DELAY_2 = 11,
        DELAY_3 = 12,
        DELAY_RND = 13,
        DIGITIZER = 14,
        BUTTON_MAKE = 15,
        BUTTON_BREAK = 16,
        END = 254,
    }
    /// <summary>
    /// Implicit numbering runs from Off at 0 to MediaKeys at 8, skips 9 to reach VendorKey at 10,
    /// and continues to RandomLed at 61. Inserting a member in that run shifts every later value
    /// before Controller at 64.
    /// </summary>
    public enum FunctionIndex
    {
        Off,
        MouseButton,
        DoubleClick,
        TurboButton,
        Wheel,
        TurboWheel,
        CombineKey,
        PowerKeys,
        MediaKeys,
        VendorKey = 10,
        TurboKey,
        MacroType1,
        MacroType2,
        MacroType3,
        MacroType4,
        DpiStageUp,
        DpiStageDown,
        DpiStageN,
        DpiStageCycleUp,
        DpiStageCycleDown,
        DpiOTF1,
        DpiOTF2,
        ProfileUp,
        ProfileDown,
        ProfileN,
        ProfileCycleUp,
        ProfileCycleDown,
        BrightnessUp,
        BrightnessDown,
        LightingMode,
        Cursor,
        TurboCursor,
        CursorLineMode,
        HorizontalWheel,
        CursorWheelMode,
        CursorGestureMode,
        CombineMouseKey,
        TurboHorizontalWheel,
        DialRotation,
        DialButton,
        BlueToothPair,
        WirelessPair,
        BrightnessCycleUp,
        SettingReset,
        WinMacSwitch,
        ShowBatteryLevel,
        LockWin,
        LightingSpeed,
        LightingDirection,
        BrightnessCycleDown,
        BrightnessStageUp,
        BrightnessStageDown,
        LightingModeV2,
        BrightnessAdjust,
        LightingColorAdjustV2,
        HighPerformanceStatus,
        SnapShot,
        GamingMode,
        PollingRateSwitch,
        WhiteLed,
        RandomLed,
        Controller = 64,
        AIButton = 95,
        Digitizer = 96,

        Program = 208,
        Website,
        Text,
        Focus,

        //虚拟按键
        ReportRateChange = 0xD4,     // 212
        SwitchLayout     = 0xD5,     // 213
        CheckRGB         = 0xD6,     // 214
        StripMode        = 0xD7,     // 215
        SwitchParam      = 0xD8,     // 216
        RFTest           = 0xD9,     // 217
        MACKeyDefine     = 0xDA,     // 218
        QuickScan        = 0xDB,     // 219
    }


    /// <summary>
    /// Link state of a wireless device behind a receiver, as ConnectParameter.Status holds it.
    /// </summary>
    public enum DeviceState
    {
        Disconnected = 0,
        Connected = 1
    }

    public enum DeviceMode
    {
        Normal,
        Driver,
        Dfu,
        Test,
        Sleep,
        Off,
        RfPair
    }

    /// <summary>
    /// Stored as a byte, so every value must fit 0 to 255; Unknown and Dfu sit at the top of that
    /// range, apart from the implicit 0 to 5.
    /// </summary>
    public enum DeviceType : byte
    {
        Mouse,
        Keyboard,
        Dongle,
        Headsets,
        Gamecontroller,
        VirtualUdisk,
        Unknown = 254,
        Dfu = 255
    }

    public enum FirmwareType
    {
        Common,
        Togran,
        Jm,
        Ws,
        Qf,
        Charger
    }

    /// <summary>
    /// None is 0, so a field of this type left at its default means no travel function.
    /// </summary>
    public enum HyKeyTravelFunctionIndex
    {
        None,
        MT,
        DKS,
        TGL,
        MACRO,
        ST,
    }

    /// <summary>
    /// Each value is a single bit, so several events can be OR-ed into one number and tested by
    /// mask; without a Flags attribute, ToString on a combined value yields the number.
    /// </summary>
    public enum HyOHIDNotificationEvent
    {
        LightModeChanged = 1,
        BrightIncrease = 2,
        BrightDecrease = 4,
        SpeedIncrease = 8,
        SpeedDecrease = 16,
        WinMacMode = 32,
        ResetFactory = 64,
        TrpsModeChanged = 128,
        LightDirctionChanged = 256,
        LockWin = 512,
        SideLedModeChange = 1024,
        SideBrightnessIncrease = 2048,
        SideBrightnessDecrease = 4096,
        ReportRateSwitch = 8192,
        SwitchParamProfile = 16384,
        PhysicalBtnChanged = 32768
    }
    /// <summary>
    /// Shares bits 1 to 4096 with HyOHIDNotificationEvent but gives 8192, 16384 and 32768 other
    /// meanings, so a value cast between the two enums reads differently for those three bits.
    /// </summary>
    public enum HyNotificationEvent
    {
        LightModeChanged = 1,
        BrightIncrease = 2,
        BrightDecrease = 4,
        SpeedIncrease = 8,
        SpeedDecrease = 16,
        WinMacMode = 32,
        ResetFactory = 64,
        TrpsModeChanged = 128,
        LightDirctionChanged = 256,
        LockWin = 512,
        SideLedModeChange = 1024,
        SideBrightnessIncrease = 2048,
        SideBrightnessDecrease = 4096,
        SwitchWinMode = 8192,
        SwitchMacMode = 16384,
        SwitchLayout = 32768,
    }
}
