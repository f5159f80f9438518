/*
 * Value-type state holders for animated LED effects, plus a sequential, Ansi-layout record for a
 * virtual key function. Two delegates are also declared for LED frame callbacks;
 * VirtualLedEffectFrame is the type of ILed.VirtualLedEffectFrameFunc.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;

namespace BelteTor
{
    #region 结构体声明

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LedStaticParam
    {
        public Color Colour;
    }

    /// <summary>
    /// 灯效 Breathing 的参数列表
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LedBreathingParam
    {
        /// <summary>
        /// 颜色阶值 0.0f-1.0f
        /// </summary>
        public double Opacity;

        public int Stage;

        public int ColorId;
        public Color Colour;
    }

    /// <summary>
    /// 灯效 Neon 的参数列表
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LedNeonParam
    {
        public int Step;
        public int LoopId;
        public Color LoopColor;
    }

    /// <summary>
    /// 灯效 Wave 的参数列表
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LedWaveParam
    {
        /// <summary>
        /// 灯效 波纹起伏颜色的起始索引
        /// </summary>
        public int StartId;
        public int Flag;

        // [Wave,Gather,Waterfall,AVS,SW_AVS]
        public int Idx;
        /// <summary>
        /// Arrays are reference types, so copies of this struct share one array. In a
        /// default-initialised struct this field is null.
        /// </summary>
        public Color[] WaveColors;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LedAudioVisualizerParam
    { 
        public bool IsColorChanged;
        public Color RandColor;
        
        /// <summary>
        /// Both matrices are shared between copies of the struct and stay null until assigned.
        /// </summary>
        public Color[,] MatrixColor;
        public Color[,] MatrixBgColor;
    }


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VirtualFunctionParam
    {
        public int keyId;
        public int keyParam;
        public uint Vid;
        public uint Pid;
        public int devId;
        public byte isFn;
        public byte functionId;
        /// <summary>
        /// Fixed buffers store their bytes inline in the struct, so these fields can only be
        /// accessed in an unsafe context. param holds 6 bytes and context holds 514.
        /// </summary>
        public unsafe fixed byte param[6];
        public unsafe fixed byte context[514];
        /// <summary>
        /// This field holds a pointer-sized handle, so its width follows the process bitness.
        /// </summary>
        public IntPtr callbackFunc;
    }
    public delegate void SetVirtualLedEffectEvent(DeviceBase device);
    public delegate void VirtualLedEffectFrame(int regionId, object obj);

    #endregion

}
