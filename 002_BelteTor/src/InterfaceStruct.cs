using System;
using System.Runtime.InteropServices;

namespace BelteTor
{
    #region 枚举类型声明

    /// <summary>
    /// Zero-based index into the four smart tuning modes; add 0x0B to get the STModeIndex wire
    /// value.
    /// </summary>
    public enum TGSTModeIndex
    {
        STMode1 = 0,
        STMode2 = 1,
        STMode3 = 2,
        STMode4 = 3
    }

    /// <summary>
    /// Wire values for smart tuning modes, equal to OHIDWorkModeParam STMode1 to STMode4.
    /// </summary>
    public enum STModeIndex
    {
        STMode1 = 0x0B,
        STMode2 = 0x0C,
        STMode3 = 0x0D,
        STMode4 = 0x0E
    }

    public enum SensorIndex
    {
        /// <summary>
        /// All three sensors cover a 4 mm travel; the value is used as a DistanceRange byte.
        /// </summary>
        Sensor_3311 = 0x00, //4mm 兼容旧的StealthX即第一代3311
        Sensor_3104 = 0x01, //4mm
        Sensor_3395 = 0x02, //4mm
    }

    public enum VendorKeyIndex
    {
        /// <summary>
        /// Zero means no vendor function is bound.
        /// </summary>
        NaBreak = 0x00,

        FnPrimary = 0x40,
        FnSecondary = 0x41,

        GameModeKey = 0x42,
        MacroModeKey = 0x43,

        KeyboardBrigntnessUp = 0x44,
        KeyboardBrigntnessDown = 0x45,

        ProfileKey = 0x46,

        EncoderClick = 0x47,
        EncoderUp = 0x48,
        EncoderDown = 0x49,

        BrightnessCycleUp = 0x4A,

        SettingResetKey = 0x4B,

        WinMacSwitch = 0x4C,

        FnMouseOnly = 0x4D,    //针对鼠标开发，将某些按键映射为辅助按键  

        /// <summary>
        /// Mouse button functions start at 0x60, audio at 0x80 and UI navigation at 0xA0.
        /// </summary>
        ButtonDpiUp = 0x60,
        ButtonDpiDown = 0x61,
        RightBackwardButton = 0x62,  //DPI+
        RightForwardButton = 0x63,   //DPI-
        LightModeSwitchButton = 0x64,
        WheelLeftButton = 0x65,
        WheelRightButton = 0x66,
        GestureMoveLeft = 0x67,
        GestureMoveRight = 0x68,
        GestureMoveUp = 0x69,
        GestureMoveDown = 0x6A,

        //00不切换,01正常模式,02增强按键层,03自定义层1,04自定义层2
        LayoutSwitch = 0x6B, //0x81 键盘按键切换布局

        ButtonSpeakerMute = 0x80,
        ButtonSpeakerVolUp = 0x81,
        ButtonSpeakerVolDown = 0x82,
        ButtonMicMute = 0x83,
        ButtonMicVolUp = 0x84,
        ButtonMicVolDown = 0x85,

        UiNext = 0xA0,
        UiPrevious = 0xA1,
        UiUp = 0xA2,
        UiDown = 0xA3,
        UiLeft = 0xA4,
        UiRight = 0xA5,
    }

    public enum TgKeyTravelFunctionIndex
    {
        NormalTrigger = 0x00,

        SingleTrigger = 0x01,
        RapidTrigger = 0x02,

        MTFunction = 0x03,
        TGLFunction = 0x04,
        DKSFunction = 0x05,
        STFunction = 0x06,
        MacroFunction = 0x07,
    }

    public enum MagneticAxisType
    {
        /// <summary>
        /// 通天
        /// </summary>
        Sky,

        /// <summary>
        /// 磁翡
        /// </summary>
        MagneticJade,

        /// <summary>
        /// 主控协议
        /// </summary>
        Master
    }

    public enum RIMouseFlags : ushort
    {
        None = 0,
        MoveAbsolute = 1,
        VirtualDesktop = 2,
        AttributesChanged = 4
    }

    public enum RIMouseButtonFlags : ushort
    {
        None = 0,
        LeftButtonDown = 0x0001, // Left Button changed to down.
        LeftButtonUp = 0x0002, // Left Button changed to up.
        RightButtonDown = 0x0004, // Right Button changed to down.
        RightButtonUp = 0x0008, // Right Button changed to up.
        MiddleButtonDown = 0x0010, // Middle Button changed to down.
        MiddleButtonUp = 0x0020, // Middle Button changed to up.
        Button4Down = 0x0040, // XButton 1 changed to down.
        Button4Up = 0x0080, // XButton 1 changed to up.
        Button5Down = 0x0100, // XButton 2 changed to down.
        Button5Up = 0x0200, // XButton 2 changed to up.
        MouseWheel = 0x0400, // Raw Input came from a mouse wheel. The wheel delta is stored in usButtonData.
        MouseHorizontalWheel = 0x0800, // Raw input came from a horizontal mouse wheel. The wheel delta is stored in usButtonData.
    }

    public enum RIKeyboardFlags : ushort
    {
        None = 0,
        Up = 0x0001,    // If not set, key is down. If RI_KEY_BREAK is not set, the key is down; otherwise, it is up.
        KeyE0 = 0x0002, // If set, the scan code has the e0 prefix
        KeyE1 = 0x0004, // If set, the scan code has the e1 prefix
    }

    public enum RIHidButtonFlags : ushort
    {
        None = 0,
        LeftButtonDown = 0x0001,
        LeftButtonUp = 0x0002,
        RightButtonDown = 0x0004,
        RightButtonUp = 0x0008,
        MiddleButtonDown = 0x0010,
        MiddleButtonUp = 0x0020,
        Button4Down = 0x0040,
        Button4Up = 0x0080,
        Button5Down = 0x0100,
        Button5Up = 0x0200,
        MouseWheel = 0x0400,
        MouseHorizontalWheel = 0x0800,
    }

    public enum RIDeviceType : uint
    {
        Mouse = 0,
        Keyboard = 1,
        Hid = 2
    }

    public enum NotificationEvent
    {
        None = 0,
        Dpi,
        Profile,
        Backlit,
        LightMode,
        Lifted,
        Power,
        Wireless,
        Calibration,
        ReplaceableModules,
        ReportRate, // 回报率
        VirtualZ,
        WinLock,
        BtConnectStatus,
        /// <summary>
        /// AdcTest is pinned at 0x20 and the two members after it continue from there.
        /// </summary>
        AdcTest = 0x20, // adc和霍尔校准测试使用
        TravelTest, // 行程测试使用
        TravelCalibration, // 行程校准
        /// <summary>
        /// Gif restarts numbering at 14, so it shares value 14 with BtConnectStatus and the
        /// following members collide with earlier ones; compare by value, not name, with care.
        /// </summary>
        Gif = 14, // gif更新
        SwitchLightingMod, // 在切换当前Profile下的灯效模式
        ResetLightingMode, // 恢复该模式下的出厂灯效
        HighPerformanceStatus, // 高性能模式状态
        Lcd_Status,
        Led_Status,
        Gloass_Surface,
        GameModeStatus,// windows模式
        NumModeOrFMode,// numlock或者fn区域开关模式
    }

    /// <summary>
    /// 请在此类使用以下命名规范：
    /// eg: ProfileType.Game_*
    /// </summary>
    [Serializable]
    public enum ProfileType
    {
        /// <summary>
        /// Profile types are serialized by name or value, so existing values must not change.
        /// </summary>
        Normal = 0,
        Game_WLLT_BASIC = 1,
        Game_CSGO_BASIC = 2,
        Game_WLDL = 3,
        Game_CSGO = 4,
        Game_APEX = 5,
        Game_Rainbow = 6,
        Game_FPS = 7,
        Game_AdvanceFPS = 8,
    }
    #endregion


    #region 结构体声明
    /// <summary>
    /// Sequential layout keeps fields in declared order for native interop.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct InterceptionData
    {
        public int type;
        public int id;
        public int tgId;
        public int vid;
        public int pid;
        public int keyParam;

        /// <summary>
        /// The fixed buffer needs unsafe code and keeps the struct blittable at a fixed size.
        /// </summary>
        public unsafe fixed byte stoke[24];
    }

    /// <summary>
    /// Sequential layout matching the native keyboard input record: four 16-bit fields then a
    /// 32-bit extra value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KEYBOARD_INPUT_DATA
    {
        public ushort UnitId;
        public ushort MakeCode;
        public ushort Flags;
        public ushort Reserved;
        public int ExtraInformation;
    }

    /// <summary>
    /// Sequential layout matching the native mouse input record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MOUSE_INPUT_DATA
    {
        public ushort UnitId;
        public ushort Flags;

        // Any button Flags.
        public ushort ButtonFlags;

        // If usButtonFlags has RI_MOUSE_WHEEL, this is the wheel delta.
        public short ButtonData;

        // This value is normally zero, but it can contain
        // extra, device-specific data.
        public int RawButtons;

        // If this value contains 0, it is a relative mouse movement.
        // If this value contains 1, it is an absolute movement.
        public int LastX;
        public int LastY;

        // This varies by mouse driver.
        // This is important if you are using a vendor specific mouse.
        public int ExtraInformation;
    }

    /// <summary>
    /// Sequential layout for raw mouse input; the enum fields are ushort so their sizes match the
    /// native fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RIMouseData
    {
        public RIMouseFlags Flags;
        public RIMouseButtonFlags Buttons;
        public short ButtonData;
        public uint RawButtons;
        public int LastX;
        public int LastY;
        public uint ExtraInformation;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RIKeyboardData
    {
        public int ScanCode;
        public RIKeyboardFlags Flags;
        public int VirutalKey;
        public uint WindowMessage;
        public uint ExtraInformation;
    }

    /// <summary>
    /// count gives how many of the 256 data bytes are valid.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RIHidData
    {
        public uint count;
        public unsafe fixed byte data[256];
    }

    #endregion

}
