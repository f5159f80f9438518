/*
 * Enumerations of device work modes, lift-off distance levels and LED effect IDs. Every member has
 * an explicit numeric value, so renumbering changes what each name maps to. Some numbers are
 * shared across enums. KEY_WORK_MODE and OHIDWorkModeParam both use 32 and 33 for their dynamic
 * modes. The Smart Tuning values in OHIDWorkModeParam equal the STModeIndex values.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Effects;

namespace BelteTor
{
    #region 枚举类型声明

    public enum KEY_WORK_MODE
    {
        KB_MODE_NORMAL = 0,
        KB_MODE_NORMAL_SINGLE = 1,
        KB_MODE_NORMAL_DT = 2,
        KB_MODE_MT = 3,
        KB_MODE_TGL = 4,
        KB_MODE_END = 5,
        KB_MODE_MACRO = 6,

        /// <summary>
        /// Values jump from 6 to 32, leaving 7 to 31 unnamed. 32 and 33 equal OHIDWorkModeParam.DKS
        /// and AKS.
        /// </summary>
        KB_MODE_TDKS = 32,
        KB_MODE_DDKS = 33,
    }

    public enum LiftedDistanceIndex
    {
        /// <summary>
        /// Zero is reserved as Invalid, so usable levels start at 1. ILiftedThreeJm devices reach
        /// High (3), while ILiftedJm devices reach Middle (2).
        /// </summary>
        Invalid = 0,
        Low = 1,
        Middle = 2,
        High = 3
    }

    /// <summary>
    /// 枚举 智能商城 璀璨灯效 编号ID
    /// </summary>
    public enum LedEffectIndex : byte
    {
        /// <summary>
        /// The enum is byte-backed, so every ID fits in one byte. IDs 0x00 to 0x20 run without
        /// gaps.
        /// </summary>
        Off = 0x00,
        Static = 0x01,
        Breathing = 0x02,
        Neon = 0x03,
        Reactive = 0x04,
        Wave = 0x05,
        Raindrop = 0x06,
        Gather = 0x07,
        Ripple = 0x08,
        RunnningLight = 0x09,
        Diffusion = 0x0A,
        Starlit = 0x0B,
        Heatup = 0x0C,
        /// <summary>
        /// The five custom frame slots take consecutive IDs 0x0D to 0x11, so slot n is 0x0C + n;
        /// for example, slot 3 is 0x0F.
        /// </summary>
        CustomFrame1 = 0x0D,
        CustomFrame2 = 0x0E,
        CustomFrame3 = 0x0F,
        CustomFrame4 = 0x10,
        CustomFrame5 = 0x11,
        StreamingFrame = 0x12,
        Lap = 0x13,
        RainbowW = 0x14,

        LightWave = 0x15,
        SteadyStream = 0x16,
        StartUp = 0x17,
        AreaReactive = 0x18,
        LineReactive = 0x19,
        Waterfall = 0x1a,
        Scanning = 0x1b,
        Heartbeat = 0x1c,
        Fluxay = 0x1d,
        HeartBreath = 0x1E,
        MoonBreath = 0x1F,
        StarBreath = 0x20,

        /// <summary>
        /// The Sw-prefixed IDs start at 0x80, leaving 0x21 to 0x7F unnamed, and run without gaps up
        /// to 0x93.
        /// </summary>
        SwAudioVisualizer = 0x80,
        SwEnvironment = 0x81,
        SwWaterfall = 0x82,
        SwRainScene = 0x83,
        SwScanning = 0x84,
        SwFireworks = 0x85,
        SwCollision = 0x86,
        SwSingleLightUp = 0x87,
        SwLineReactive = 0x88,
        SwSnake = 0x89,
        SwCartoon = 0x8A,
        SwFlowersBloom = 0x8B,
        SwVortex = 0x8C,
        SwWindowShades = 0x8D,
        SwFluctuate = 0x8E,
        SwRainbow = 0x8F,
        SwAreaReactive = 0x90,
        SwHeartbeat = 0x91,
        SwFluxay = 0x92,
        SwSingleOff = 0x93,

        Other = 0x94, //静效外的灯效，切换到静效中使用
    }

    /// <summary>
    /// 枚举 鼠标 工作模式 编号ID
    /// </summary>
    public enum OHIDWorkModeParam : byte
    {
        NORMAL = 0,   //淡定模式（按键上传触发值）
        MT = 1,       //抗抖模式（按键上传输入值）
        TGL = 2,      //自锁功能 （开关切换） 
        MACRO = 3,    //宏模式 附加所有宏命令
        APPEND = 4,   //追加模式（AKS下，按键松开 输出附加宏命令；支持所有宏命令）
        MOUSEL = 5,   //单连模式（AKS下，按键松开 只会输出按键值）
        MOUSEM = 6,   //双连模式（AKS下，按键松开 输出附加鼠标按键宏命令）
        MOUSER = 7,   //连发模式（AKS下，按键松开 输出连发鼠标宏命令，按键按下触发连发）
        MOUSE4 = 8,   //连发模式（AKS下，按键松开 输出连发宏命令，按键按下触发连发）
        MOUSE5 = 9,   //连发模式（AKS下，按键松开 输出连发宏命令，按键按下触发连发）

        /// <summary>
        /// Values 11 to 14 equal STModeIndex 0x0B to 0x0E. TGSTModeIndex numbers the same four
        /// modes from 0, so STMode3 is 13 here and 2 there.
        /// </summary>
        STMode1 = 11, //Smart Tuning功能模式1
        STMode2 = 12, //Smart Tuning功能模式2
        STMode3 = 13, //Smart Tuning功能模式3
        STMode4 = 14, //Smart Tuning功能模式4

        /// <summary>
        /// Values 10 and 15 have no name; numbering skips from 9 to 11 and from 14 to 16.
        /// </summary>
        SINGLE = 16,  //单发模式 按下触发一次，除非松手后再次按下
        RT = 17,      //快触模式 单键比较，不触发KeyUp,重复按下触发KeyDown
        DT = 18,      //双触模式 双键比较，触发KeyDown ，至少接近指定行程松手触发KeyUp
        DKS = 32,     //动态模式 单键比较（两个按键值一样，根据窗口切换DP）
        AKS = 33,     //动态模式 多键比较
    }

    #endregion
}
