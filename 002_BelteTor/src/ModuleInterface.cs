using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ToolLibrary;
using UsbHidDevice;

namespace BelteTor
{
    /// <summary>
    /// Identity and connection state shared by every device kind.
    /// </summary>
    public interface IDevice
    {
        ushort Vid { get; set; }
        ushort Pid { get; set; }
        DeviceType DevType { get; set; }
        FirmwareType FwType { get; set; }
        string DevicePath { get; set; }
        List<string> DevicePaths { get; set; }
        List<string> PhysicalNames { get; set; }
        bool IsNewPlug { get; set; }
        BitmapImage ProductImage { get; set; }
        string ProductName { get; set; }
        string ProductInfo { get; set; }

        int FwVersion { get; set; }
       
        /// <summary>
        /// Get-only, unlike FwVersion, which can be set.
        /// </summary>
        int SwVersion { get; }
        string SerialNumber { get; set; }
        IniOperator Ini { get; set; }
        UsbHidDeviceBase HidDevice { get; set; }
        bool IsSupportNotification { get; set; }
    }

    /// <summary>
    /// A keyboard gets IDevice members both directly and through IInputDevice.
    /// </summary>
    public interface IKeyboard:IInputDevice, IDevice
    {
        bool[] KeyFirstDown { get; set; }
        bool IsWinLock { get; set; }
        bool IsMacMode { get; set; }
        bool IsSuportWinLock { get; }
        int GetMatrixId(int keyId);
        byte GetKeyValue(int keyId);
        List<LabelParamBase> KeyParamToKeyLabelParam(List<KeyButtonParamBase> listButtons);
    }
    /// <summary>
    /// Connects a receiver to the devices paired behind it; ScanDevice and the arrival and removal
    /// calls update the caller's collections through ref.
    /// </summary>
    public interface IDongle 
    { 
        List<ConnectParameter> ConnectParam { get; set; }
        /// <summary>
        /// Product ids this receiver can connect.
        /// </summary>
        ushort[] ConnectablePid { get; }
        void ScanDevice(ref List<DeviceBase> devices, List<System.Type> types, bool isFirst);
        void DeviceArrival(ref DeviceBase device, System.Type type);
        void DeviceRemove(ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> devices, System.Type type);
    }

    public interface IBattery
    {
        double MinSleepTime { get; }
        double MaxSleepTime { get; }
        byte LowLevel { get; }
        byte BatteryLevel { get; set; }
        byte BatteryStatus { get; set; }
    }

    /// <summary>
    /// Each Get method returns bool and passes its results back through ref arguments.
    /// </summary>
    public interface IDpi
    {
        SensorParameter SensorParam { get; set; }
        Queue<bool> IsTemporaryDpi { get; set; }

        bool GetSensorDpi(byte profileId, byte sensorId, ref byte activeStage, ref List<int> dpiList);

        bool GetReportRate(byte profileId, ref byte speed, ref byte rate);

        /// <summary>
        /// dpiCount is passed separately from dpiLlist, so the two can differ; isCustom defaults to
        /// true.
        /// </summary>
        bool SetSensorDpi(byte profileId, byte activeStage, List<int> dpiLlist, int dpiCount, bool isCustom = true);

        bool SetReportrate(byte profileId, byte usb_speed, byte rate, bool isCustom = true);

        bool SetSensorDpiActive(byte profileId, int dpiX, int dpiY);

        bool SaveSensorDpiParam(byte activeStage, List<int> dpiList, int dpiCount);

        bool SaveReportrateParam(byte usb_speed, byte rate);

        bool SetSensorMotionSync(ProfileBase profile, byte sensorId, bool on);

        bool SetSensorRippleControl(ProfileBase profile, byte sensorId, bool on);

        bool SetSensorAngleSnapping(ProfileBase profile, byte sensorId, bool on);
    }

    public interface IDpiLed : IDpi
    {
        LedEffectIndex[] DpiLedEffect { get; }
    }

    /// <summary>
    /// Members shared by keyboards and mice: key ids, per-key Fn and pressed state, and picture
    /// sizes for the front and side views.
    /// </summary>
    public interface IInputDevice:IDevice
    {
        bool IsFnButtonPressed { get; set; }

        int PicWidthFront { get; set; }
        int PicHeightFront { get; set; }
        int PicWidthSide { get; set; }
        int PicHeightSide { get; set; }

        uint KeyButtonCount { get; set; }
        byte[] KeyButtonIdList { get; set; }
        bool[] KeyFnState { get; set; }
        bool[] IsPressed { get; set; }

        void GetFunctionParam();
        void RefreshFunctionParam();
        string GetKeyString(int keyId);
        int GetKeyIndex(int value);
        int HidValueToKeyId(int value);
        /// <summary>
        /// layer picks which layer's default mapping to return.
        /// </summary>
        KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer);
    }

    /// <summary>
    /// A device with an adjustable dead zone. It is set and read as a byte, while the limits and
    /// current value are doubles.
    /// </summary>
    public interface IDeadZoneAdjust
    {
        double MinValue { get; }
        double MaxValue { get; }
        double CurrentValue { get; }
        bool SetDeadZoneValue(byte value);
        byte GetDeadZoneValue();
    }

    /// <summary>
    /// HID keyboard usage codes. Several names share one value, such as LALT and LOPT, PAD_NUM and
    /// PAD_CLR, or KEY_BZ1 and KEY_JP2. Converting a value back to a name can therefore return
    /// either one.
    /// </summary>
    public enum HidScanKeys
    {
        KEY_a       = 0x04,   /* Keyboard a and A */
        KEY_b       = 0x05,   /* Keyboard b and B */
        KEY_c       = 0x06,   /* Keyboard c and C */
        KEY_d       = 0x07,   /* Keyboard d and D */
        KEY_e       = 0x08,   /* Keyboard e and E */
        KEY_f       = 0x09,   /* Keyboard f and F */
        KEY_g       = 0x0a,   /* Keyboard g and G */
        KEY_h       = 0x0b,   /* Keyboard h and H */
        KEY_i       = 0x0c,   /* Keyboard i and I */
        KEY_j       = 0x0d,   /* Keyboard j and J */
        KEY_k       = 0x0e,   /* Keyboard k and K */
        KEY_l       = 0x0f,   /* Keyboard l and L */
        KEY_m       = 0x10,   /* Keyboard m and M */
        KEY_n       = 0x11,   /* Keyboard n and N */
        KEY_o       = 0x12,   /* Keyboard o and O */
        KEY_p       = 0x13,   /* Keyboard p and P */
        KEY_q       = 0x14,   /* Keyboard q and Q */
        KEY_r       = 0x15,   /* Keyboard r and R */
        KEY_s       = 0x16,   /* Keyboard s and S */
        KEY_t       = 0x17,   /* Keyboard t and T */
        KEY_u       = 0x18,   /* Keyboard u and U */
        KEY_v       = 0x19,   /* Keyboard v and V */
        KEY_w       = 0x1a,   /* Keyboard w and W */
        KEY_x       = 0x1b,   /* Keyboard x and X */
        KEY_y       = 0x1c,   /* Keyboard y and Y */
        KEY_z       = 0x1d,   /* Keyboard z and Z */
        KEY_1       = 0x1e,   /* Keyboard 1 and ! */
        KEY_2       = 0x1f,   /* Keyboard 2 and @ */
        KEY_3       = 0x20,   /* Keyboard 3 and # */
        KEY_4       = 0x21,   /* Keyboard 4 and $ */
        KEY_5       = 0x22,   /* Keyboard 5 and % */
        KEY_6       = 0x23,   /* Keyboard 6 and ^ */
        KEY_7       = 0x24,   /* Keyboard 7 and & */
        KEY_8       = 0x25,   /* Keyboard 8 and * */
        KEY_9       = 0x26,   /* Keyboard 9 and ( */
        KEY_0       = 0x27,   /* Keyboard 0 and ) */
        KEY_RTN     = 0x28,   /* Keyboard Return (ENTER) */
        KEY_ESC     = 0x29,   /* Keyboard ESCAPE */
        KEY_BSP     = 0x2a,   /* Keyboard DELETE (Backspace) */
        KEY_TAB     = 0x2b,   /* Keyboard Tab */
        KEY_SPC     = 0x2c,   /* Keyboard Spacebar */
        KEY_MIS     = 0x2d,   /* Keyboard - and _ */
        KEY_EQU     = 0x2e,   /* Keyboard = and + */
        KEY_OQO     = 0x2f,   /* Keyboard [ and { */
        KEY_EQO     = 0x30,   /* Keyboard ] and } */
        KEY_BSL     = 0x31,   /* Keyboard \ and | */
        KEY_NUP     = 0x32,   /* Keyboard Non-US # and ~ */
        KEY_COL     = 0x33,   /* Keyboard ; and : */
        KEY_CC      = 0x34,   /* Keyboard ' and " */
        KEY_TIL     = 0x35,   /* Keyboard ` and ~ */
        KEY_CMA     = 0x36,   /* Keyboard , and < */
        KEY_DOT     = 0x37,   /* Keyboard . and > */
        KEY_SL      = 0x38,   /* Keyboard / and ? */
        KEY_CAP     = 0x39,   /* Keyboard Caps Lock */
        KEY_F1      = 0x3a,   /* Keyboard F1 */
        KEY_F2      = 0x3b,   /* Keyboard F2 */
        KEY_F3      = 0x3c,   /* Keyboard F3 */
        KEY_F4      = 0x3d,   /* Keyboard F4 */
        KEY_F5      = 0x3e,   /* Keyboard F5 */
        KEY_F6      = 0x3f,   /* Keyboard F6 */
        KEY_F7      = 0x40,   /* Keyboard F7 */
        KEY_F8      = 0x41,   /* Keyboard F8 */
        KEY_F9      = 0x42,   /* Keyboard F9 */
        KEY_F10     = 0x43,   /* Keyboard F10 */
        KEY_F11     = 0x44,   /* Keyboard F11 */
        KEY_F12     = 0x45,   /* Keyboard F12 */
        /// <summary>
        /// F13 to F24 come from 0x68 to 0x73, not straight after F12.
        /// </summary>
        KEY_F13     = 0x68,   /* Keyboard F13 */
        KEY_F14     = 0x69,   /* Keyboard F14 */
        KEY_F15     = 0x6a,   /* Keyboard F15 */
        KEY_F16     = 0x6b,   /* Keyboard F16 */
        KEY_F17     = 0x6c,   /* Keyboard F17 */
        KEY_F18     = 0x6d,   /* Keyboard F18 */
        KEY_F19     = 0x6e,   /* Keyboard F19 */
        KEY_F20     = 0x6f,   /* Keyboard F20 */
        KEY_F21     = 0x70,   /* Keyboard F21 */
        KEY_F22     = 0x71,   /* Keyboard F22 */
        KEY_F23     = 0x72,   /* Keyboard F23 */
        KEY_F24     = 0x73,   /* Keyboard F24 */
        KEY_PSC     = 0x46,   /* Keyboard Print Screen */
        KEY_SLK     = 0x47,   /* Keyboard Scroll Lock */
        KEY_PSE     = 0x48,   /* Keyboard Pause */
        KEY_INS     = 0x49,   /* Keyboard Insert */
        KEY_HOME    = 0x4a,   /* Keyboard Home */
        KEY_PUP     = 0x4b,   /* Keyboard Page Up */
        /// <summary>
        /// Page Down is 0x4e, after Delete 0x4c and End 0x4d, not next to Page Up.
        /// </summary>
        KEY_PDN     = 0x4e,   /* Keyboard Page Down */
        KEY_DEL     = 0x4c,   /* Keyboard Delete */
        KEY_END     = 0x4d,   /* Keyboard End */
        KEY_RA      = 0x4f,   /* Keyboard Right Arrow */
        KEY_LA      = 0x50,   /* Keyboard Left Arrow */
        KEY_DA      = 0x51,   /* Keyboard Down Arrow */
        KEY_UA      = 0x52,   /* Keyboard Up Arrow */
        KEY_APP     = 0x65,   /* Keyboard Application */
        KEY_LCTRL   = 0xe0,   /* Keyboard Left Control */
        KEY_LSHFT   = 0xe1,   /* Keyboard Left Shift */
        KEY_LALT    = 0xe2,   /* Keyboard Left Alt */
        KEY_LOPT    = 0xe2,
        KEY_LWIN    = 0xe3,   /* Keyboard Left GUI */
        KEY_LCMD    = 0xe3,
        KEY_RCTRL   = 0xe4,   /* Keyboard Right Control */
        KEY_RSHFT   = 0xe5,   /* Keyboard Right Shift */
        KEY_RALT    = 0xe6,   /* Keyboard Right Alt */
        KEY_ROPT    = 0xe6,
        KEY_RWIN    = 0xe7,   /* Keyboard Right GUI */
        KEY_RCMD    = 0xe7,

        /// <summary>
        /// These volume codes are keyboard usages, separate from the consumer codes in
        /// HidConsumerKeys.
        /// </summary>
        KEY_SOUND_OFF       = 0x7F,    // Keyboard Mute
        KEY_VOLUME_UP       = 0x80,    // Keyboard Volume Up
        KEY_VOLUME_DOWN     = 0x81,    // Keyboard Volume Down
        KEY_LOCKING_CAPS    = 0x82, 
        KEY_LOCKING_NUM     = 0x83,
        KEY_LOCKING_SCRL    = 0x84,

        PAD_NUM     = 0x53,
        PAD_CLR     = 0x53,
        PAD_SL      = 0x54,
        PAD_MUL     = 0x55,
        PAD_SUB     = 0x56,
        PAD_PLUS    = 0x57,
        PAD_ENT     = 0x58,
        PAD_1       = 0x59,
        PAD_2       = 0x5a,
        PAD_3       = 0x5b,
        PAD_4       = 0x5c,
        PAD_5       = 0x5d,
        PAD_6       = 0x5e,
        PAD_7       = 0x5f,
        PAD_8       = 0x60,
        PAD_9       = 0x61,
        PAD_0       = 0x62,
        PAD_DEL     = 0x63,
        PAD_EQU     = 0x67,

        NOKEY = 0x00,            /* No key pressed */

        KEY_BZ1     = 0x87,
        KEY_BZ2     = 0x85,  
        KEY_EU1     = 0x32,  
        KEY_EU2     = 0x64,            
        KEY_JP1     = 0x89,
        KEY_JP2     = 0x87,
        KEY_JP3     = 0x8b,
        KEY_JP4     = 0x8a,
        KEY_JP5     = 0x88,
        KEY_P9800   = 0x8c,
        KEY_KR1     = 0x90,
        KEY_KR2     = 0x91,
        KEY_KATAKANA= 0x92,
        KEY_HIRGANA = 0x93,
        KEY_US1     = 0x31,

    };
    /// <summary>
    /// HID consumer-page usage codes for media keys; they are wider than a byte, so they do not
    /// share the keyboard code space.
    /// </summary>
    public enum HidConsumerKeys
    {
        SCREEN_BRIGHT  = 0x006F,
        SCREEN_DIM     = 0x0070,
        NEXT_TRACK     = 0x00B5,
        PREV_TRACK     = 0x00B6,
        MEDIA_STOP     = 0x00B7,
        MEDIA_EJECT    = 0x00B8,
        PLAY_PAUSE     = 0x00CD,
        MEDIA_MUTE     = 0x00E2,
        VOL_UP         = 0x00E9,
        VOL_DOWN       = 0x00EA,
        BASS_BOOST     = 0x00E5,
        LOUDNESS       = 0x00E7,
        BASS_UP        = 0x0152,
        BASS_DOWN      = 0x0153,
        TREBLE_UP      = 0x0154,
        TREBLE_DOWN    = 0x0155,
        MEDIA_SELECT   = 0x0183,
        MAIL           = 0x018A,
        CALCULATOR     = 0x0192,
        MY_COMPUTER    = 0x0194,
        WWW_SEARCH     = 0x0221,
        WWW_HOME       = 0x0223,
        WWW_BACK       = 0x0224,
        WWW_FORWARD    = 0x0225,
        WWW_STOP       = 0x0226,
        WWW_REFRESH    = 0x0227,
        WWW_FAVORITES  = 0x022A,
    };

}
