using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace BelteTor
{
    /*****************************************************
    * 
    * regionIndex orCount 与LedArray值的对应关系
    * 0:main 主区域
    * 1:logo 区域
    * 2:side3 侧区域3
    * 3:side1 侧区域1
    * 4:side2 侧区域2
    * 5:wheelJade 滚轮翡翠区域
    * 6:liftBar 抬升指示条区域
    * 7:efficientLed 静音模式指示灯
    * 8:OHIDLed OHID模式指示灯
    * 
    ******************************************************/
    public interface ILed
    {
        /// <summary>
        /// Called with a region id and an effect-specific object to draw one virtual frame.
        /// </summary>
        VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; }

        /// <summary>
        /// Brightness levels are bytes, matching the level argument of SetLedBrigtness and
        /// SaveBrightnessParam.
        /// </summary>
        byte[] BrightnessLevel { get; }
        List<string[,]> LedPathData { get; }
        List<string[,]> LedPathDataSide { get; }
        List<Effect> PathEffect { get; }
        /// <summary>
        /// Regions are indexed by the region table above: 0 main, 1 logo, up to 8 for the OHID
        /// indicator.
        /// </summary>
        List<TgLedRegion> RegionList { get; set; }
        List<byte> LedRegionType { get; set; }
        TgLedRegion MainRegion { get; }
        int[] RegionNameLangId { get; }

        BitmapImage ImgMask { get; set; }
        BitmapImage ImgLedOff { get; set; }

        BitmapImage ImgSideMask { get; set; }
        BitmapImage ImgSideLedOff { get; set; }

        BitmapImage ImgReserved { get; set; }

        List<byte[]> LedEffectOrder { get; }

        /// <summary>
        /// With setCmd false the effect is only stored locally and no command goes to the device.
        /// </summary>
        bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true);
        bool SetLedEffectByProfile(int selectedId);
        bool SetLedBrigtness(byte profileId, byte ledId, byte level);

        bool SaveBrightnessParam(byte profileId, byte ledId, byte level);

        /// <summary>
        /// Region ids and UI selection ids differ; these two methods convert between them and
        /// should stay inverse to each other.
        /// </summary>
        int RegionIdToSelectedId(byte regionId);
        byte SelectedIdToRegionId(int selectedId);
    }

    /// <summary>
    /// A device that reports the type of each LED region itself, instead of taking it from
    /// LedRegionType.
    /// </summary>
    public interface ILedV2
    {
    }

    /// <summary>
    /// A device that stores a custom per-key LED map for a profile.
    /// </summary>
    public interface ICustomLed
    {
        bool SaveCustomLed(ProfileLedParam param);
    }

    /// <summary>
    /// A mouse with gesture buttons.
    /// </summary>
    public interface IGesture
    {
    }

    public interface ILedWs : ILed
    {
        /// <summary>
        /// Adds a random colour switch; when set, colorList may be ignored by the implementer.
        /// </summary>
        bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, bool isRandomColor, List<byte> colorList, bool setCmd = true);
    }

    public interface ILedTg : ILed
    {
        /// <summary>
        /// 璀璨12灯效开启时五个区域的颜色
        /// </summary>
        List<Color> LedColor { get; }
        /// <summary>
        /// 璀璨灯效 Raindrop 多区域显示模式的渐变色表
        /// [0-2][i] 滴落时显示的颜色
        /// [3-5][i] 环状扩散显示的颜色
        /// </summary>
        List<Color[]> RaindropColorTabel { get; }

        /// <summary>
        /// 璀璨灯效 Diffusion 多区域显示模式的渐变色表
        /// </summary>
        Color[] DiffusionColorTabel { get; }

        /// <summary>
        /// One colour array per region, used to preview the effect on screen.
        /// </summary>
        List<Color[]> LedShowColor { get; }

        /// <summary>
        /// 璀璨12灯效 外设 RainbowW 彩虹灯效参数
        /// </summary>
        uint[,] RainbowArray { get; }

        /// <summary>
        /// 璀璨12灯效，外设 LightWave 光波灯效参数
        /// </summary>
        uint[] LightWaveArray { get; }

        /// <summary>
        /// [StataLit 璀璨12灯效]
        /// StataLit 灯效最大燃烧数量
        /// </summary>
        int MaxStarlitCount { get; }

        /// <summary>
        /// [Lap 璀璨12灯效]
        /// Lap 运行轨迹表（64字节的运行表）
        /// </summary>
        int[] LapMatrix { get;}

        /// <summary>
        /// Wave peak level data, one byte array per entry.
        /// </summary>
        List<byte[]> WaveLevelList { get; }
        /// <summary>
        /// [Wave 璀璨12灯效]
        /// Wave 灯效波峰等级数据
        /// </summary>
        List<byte[]> WaterfalllList { get; }

        /// <summary>
        /// [Wave 璀璨12灯效 AvsEffect 灵动炫彩灯效]
        /// Wave 光波炫光渐变色表
        /// </summary>
        List<Color[]> WaveColorTabel { get;}
        /// <summary>
        /// [璀璨12灯效 Waterfall]
        /// Waterfall 飞流灯效渐变色表
        /// </summary>
        List<Color[]> WaterfallColorTabel { get; }

        /// <summary>
        /// 外设 AudioVisualizerE/AVS 音频律动灯效参数
        /// </summary>
        AudiovisualDataParam AudioParam { get; }

        /// <summary>
        /// 支持的灵动炫彩灯效列表
        /// </summary>
        LedEffectIndex[] AvsEffect { get; }

        /// <summary>
        /// Resets the per-effect running state before a new effect is previewed.
        /// </summary>
        void InitLedDynamicParam();

        bool TurnAllLedOff();

        /// <summary>
        /// interval is the frame period; obj carries effect-specific frame data.
        /// </summary>
        bool SetLedFrame(DeviceBase device, int regionSortId, int interval, object obj);

        /// <summary>
        /// 根据灯效类型刷新区域 灯效句
        /// </summary>
        void SetAudiovisualizerParam(int profile_sel, int regionSelId, byte asvMode, bool avsSyncedBg);
    }

    /// <summary>
    /// 此层有LedTG 分化 尽量不要在此添加方法
    /// </summary>
    public interface IOldLedTg : ILedTg, ILed
    {
        /// <summary>
        /// Maps between the old and new LedEffectIndex numbering; the two methods are expected to
        /// be inverse.
        /// </summary>
        byte GetOldLedIndex(byte newIndex);
        byte GetNewLedIndex(byte oldIndex);
    }

    public interface IMouse : IInputDevice, IDevice
    {
        /// <summary>
        /// 鼠标高速时的值类型，用于判断 是否符合当前型号的高速值
        /// </summary>
        Dictionary<int, int> DictFullSpeed { get; }
        
        /// <summary>
        /// 射频或蓝牙的高速值类型
        /// </summary>
        Dictionary<int, int> DictHighSpeed { get; }

        /// <summary>
        /// 将传感器称为按键参数转化为免拆修改按键参数，用于显示绑定
        /// </summary>
        List<ButtonLabelParam> ButtonParamToButtonLabelParam(List<KeyButtonParamBase> listButtons);

        /// <summary>
        /// 切换USB和无线时， 刷新按键显示，需手动调用
        /// </summary>
        void CheckButtonLabelParams();
    }
}
