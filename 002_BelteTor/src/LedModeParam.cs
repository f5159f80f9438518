/*
 * Holds the mutable state of LED lighting effects: an index of effect kinds, small per-effect
 * state classes whose constructors set the starting values, and MatrixYParam, which gathers one
 * state object or list per effect together with static color tables. The classes are plain
 * containers with public fields, and their only logic is in constructors and MatrixYParam's two
 * reset methods. MatrixYParam.InitReactiveParam(x, y) sizes the per-key lists to x * y fresh
 * entries, so one index points at the same cell in every list. The parameterless overload shrinks
 * only two of those lists back to a single entry.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace BelteTor
{
    /// <summary>
    /// Values are implicit from 0, so Off is 10 and CustomFrame1 to CustomFrame5 are 11 to 15;
    /// inserting a member shifts every later value.
    /// </summary>
    public enum AlexsaLedEffectIndex
    {
        Diffusion,
        Wave,
        Rotate,
        Raindrop,
        RunnningLight,
        Single,
        Reactive,
        Breathing,
        Neon,
        Record,
        Off,
        CustomFrame1,
        CustomFrame2,
        CustomFrame3,
        CustomFrame4,
        CustomFrame5
    }
    public class LedSnakeParam
    {
        /// <summary>
        /// Step of the snake's head: Left -1, Up -MatrixY, Right +1, Down +MatrixY.
        /// </summary>
        public enum LedSnakeDirection
        {
            /// <summary>
            /// The numbering starts at 1, so an int field left at its default of 0 names no
            /// direction here.
            /// </summary>
            Left = 1,
            Up = 2,
            Right = 3,
            Down = 4
        }

        public int PointId;
        public int DirectionIndex;
        /// <summary>
        /// Pairs a direction value with a length; the Direction array of these is not created by
        /// the constructor and stays null until something assigns it.
        /// </summary>
        public struct DirectionParam
        {
            public DirectionParam(int direction, int len)
            {
                this.Direction = direction;
                this.Length = len;
            }

            public int Direction;
            public int Length;
        }
        public DirectionParam[] Direction;

        public int Length;
        public int Flag;
        public int HeadId;
        public int DirectionCurrent;

        public int offset;
        public List<Color> ColorList;
        public Color PointColor;
        public List<int> RunIds;
        public Color SingleColor;
        public bool IsSingleColor;


        /// <summary>
        /// The defaults describe a one-cell run: Length 1, HeadId 0 and RunIds holding only 0 agree
        /// with each other, so changing one of them alone breaks that match.
        /// </summary>
        public LedSnakeParam()
        {
            this.PointId = 0;
            this.Length = 1;
            this.HeadId = 0;
            this.ColorList = new List<Color> { Color.FromArgb(255, 32, 48, 0) };
            this.RunIds = new List<int> { 0 };
            // 3 is the value of LedSnakeDirection.Right.
            this.DirectionCurrent = 3;
        }
    }
    public class LedSnakeParam1
    {
        public int PointId;
        public int Offset;
        public int Length;
        public List<int> RunIds;
        public int Flag;
        public List<int> RunColors;
        public int HeadId;
        public int Direction;


        /// <summary>
        /// Unlike LedSnakeParam, this starts with Length 0 and empty RunIds and RunColors, so
        /// readers must handle an empty run; Direction 2 has the value of LedSnakeDirection.Up.
        /// </summary>
        public LedSnakeParam1()
        {
            this.PointId = 0;
            this.Offset = 0;
            this.Length = 0;
            this.RunIds = new List<int>();
            this.RunColors = new List<int>();
            this.HeadId = 0;
            this.Flag = 0;
            this.Direction = 2;
        }
    }

    public class LedAllIdsParam
    {
        public int Step;
        public int Flag;
        public int ColorId;
        public int ColorCount;
        public bool isNextPoint;

        public LedAllIdsParam()
        {
            // Step and Flag start at -1 rather than 0, while ColorCount and isNextPoint keep their
            // defaults of 0 and false.
            this.Step = -1;
            this.Flag = -1;
            this.ColorId = 0;
        }
    }

    public class LedLoveParam
    {
        public List<int> Points;
        public int Step;
        public int Flag;
        public Color Colour;
        public Color BgColour;

        public LedLoveParam()
        {
            this.Points = new List<int>();
            this.Step = 0;
            this.Flag = 0;
            this.Colour = System.Windows.Media.Color.FromRgb(0, 0, 0);
            this.BgColour = System.Windows.Media.Color.FromRgb(0, 0, 0);
        }
    }

    public class LedAreaReactive
    {
        public int Flag;
        public Color Colour;
        public int Step;
        public double Opacity;

        public LedAreaReactive()
        {
            // Flag and Step start at -1 and Opacity at 100; Colour is left as the default Color
            // struct, with all four channels 0.
            this.Flag = -1;
            this.Step = -1;
            this.Opacity = 100;
        }
    }
    public class LedFluxayParam
    {
        public int DelayTmr;
        public int GradientValue;
        public LedFluxayParam()
        {
            DelayTmr = 0;
            GradientValue = 6000;
        }
    }

    public class LedHeartBeat
    {
        public List<int> RunIds;
        public List<int> LoveIds;
        public int Step;
        public int Flag;

        public LedHeartBeat()
        {
            this.RunIds = new List<int>();
            this.LoveIds = new List<int>();
            this.Step = 0;
            this.Flag = 0;
        }
    }
    public class LedHeartBeatKeyParam
    {
        public Color Colour;
        public int Flag;
        public int Step;

        public LedHeartBeatKeyParam()
        {
            this.Colour = System.Windows.Media.Color.FromRgb(0, 0, 0);
            this.Flag = 0;
            this.Step = 0;
        }
    }
    public class LedLoveKeyParam
    {
        public int Step;
        public double Opacity;
        public Color Colour;

        public LedLoveKeyParam()
        {
            // Step starts at -1 and Opacity at 0, unlike LedAreaReactive, whose Opacity starts at
            // 100.
            this.Step = -1;
            this.Opacity = 0;
            this.Colour = System.Windows.Media.Color.FromRgb(0, 0, 0);
        }
    }

    /// <summary>
    /// One instance carries the state of every effect at once; fields without an initializer, such
    /// as StaticParam or SnakeParam, are null until assigned, while the list fields start empty.
    /// </summary>
    public class MatrixYParam
    {
        /// <summary>
        /// Static readonly fixes only the array reference: writing an element changes the table for
        /// every instance. This table pairs index by index with LOOP_COLOR_STEP, both having 10
        /// entries, and unlike the other tables several of its alphas are below 255.
        /// </summary>
        public static readonly Color[] LOOP_COLOR = {
            Color.FromArgb(239,255,16,16), Color.FromArgb(223,255,128,0),Color.FromArgb(215,239,255,0),
            Color.FromArgb(215,223,255,0), Color.FromArgb(207,0,255,0), Color.FromArgb(207,0,255,0),
            Color.FromArgb(223,0,255,255), Color.FromArgb(255,24,88,255),Color.FromArgb(255,192,56,255),
            Color.FromArgb(255,255,24,255),
        };
        /// <summary>
        /// Entry i goes with LOOP_COLOR[i]; the ten steps add up to 148, and a change in the count
        /// here must be matched in LOOP_COLOR.
        /// </summary>
        public static readonly int[] LOOP_COLOR_STEP = {17,15,10,10,10,5,17,20,34,10};

        public static readonly Color[] DIFFUSION_COLOR = {
            Color.FromArgb(255, 255,    0,    0), Color.FromArgb(255, 255,   64,    0),
            Color.FromArgb(255, 239,  255,    0), Color.FromArgb(255,   0,  255,    0),
            Color.FromArgb(255,   0,  255,  255), Color.FromArgb(255,  24,   88,  255),
        };

        /// <summary>
        /// 28 colors, all fully opaque because FromRgb sets alpha to 255.
        /// </summary>
        public static readonly Color[] RAINDROP_COLOR = {
            System.Windows.Media.Color.FromRgb(255, 0, 0), System.Windows.Media.Color.FromRgb(255, 80, 0),
            System.Windows.Media.Color.FromRgb(255, 160, 0), System.Windows.Media.Color.FromRgb(255, 255, 0),
            System.Windows.Media.Color.FromRgb(255, 0, 80), System.Windows.Media.Color.FromRgb(255, 0, 160),
            System.Windows.Media.Color.FromRgb(255, 0, 255), System.Windows.Media.Color.FromRgb(0, 255, 255),
            System.Windows.Media.Color.FromRgb(0, 255, 160), System.Windows.Media.Color.FromRgb(0, 255, 80),
            System.Windows.Media.Color.FromRgb(80, 255, 0), System.Windows.Media.Color.FromRgb(160, 255, 0),
            System.Windows.Media.Color.FromRgb(80, 0, 255), System.Windows.Media.Color.FromRgb(160, 0, 255),
            System.Windows.Media.Color.FromRgb(0, 80, 255), System.Windows.Media.Color.FromRgb(0, 160, 255),
            System.Windows.Media.Color.FromRgb(80, 160, 255), System.Windows.Media.Color.FromRgb(160, 80, 255),
            System.Windows.Media.Color.FromRgb(80, 255, 160), System.Windows.Media.Color.FromRgb(160, 255, 80),
            System.Windows.Media.Color.FromRgb(255, 160, 80), System.Windows.Media.Color.FromRgb(255, 80, 160),
            System.Windows.Media.Color.FromRgb(80, 160, 0), System.Windows.Media.Color.FromRgb(160, 80, 0),
            System.Windows.Media.Color.FromRgb(80, 0, 160), System.Windows.Media.Color.FromRgb(160, 0, 80),
            System.Windows.Media.Color.FromRgb(0, 160, 80), System.Windows.Media.Color.FromRgb(0, 80, 160),
        };
        /// <summary>
        /// 10 entries, of which entry 0 is opaque black.
        /// </summary>
        public static readonly System.Windows.Media.Color[] FINGER_COLOR = {
            Color.FromArgb(255,0,0,0), Color.FromArgb(255,255,0,0), Color.FromArgb(255,255,128,0), Color.FromArgb(255,255,0,255),
            Color.FromArgb(255,255,128,128), Color.FromArgb(255,0,255,255), Color.FromArgb(255,0,255,128), Color.FromArgb(255,0,255,0),
            Color.FromArgb(255,0,128,255), Color.FromArgb(255,0,0,255),
        };

        public LedStaticParam StaticParam;
        public LedBreathingParam BreathingParam;
        public LedWaveParam WaveParam;
        public LedRainbowWParam RainbowWParam = new LedRainbowWParam();
        public LedLightwaveParam LightWaveParam = new LedLightwaveParam();
        public LedWaveParam WaterfallParam;
        public LedNeonParam NeonParam;
        public LedRunninglightParam RuninglightParam;
        public LedDisffusionParam DiffusionParam;
        public LedDisffusion2Param Diffusion2Param;
        public LedLapParam LapParam;
        public LedAudioVisualizerParam AudiovisualizerParam;
        public LedScanParam ScanParam;
        public LedSteadystreamParam SteadystreamParam = new LedSteadystreamParam();
        public LedFireworksParam FireworksParam;
        public LedCollisionParam CollisionParam;
        public List<LedReactiveParam> ReactiveParams = new List<LedReactiveParam>();
        public List<LedRaindropParam> RaindropParams = new List<LedRaindropParam>();
        public List<LedStarlitParam> StarlitParams = new List<LedStarlitParam>();
        public LedLineFingerParam LineFingerParam;
        public List<LedLineFingerParam> LineFingerParams = new List<LedLineFingerParam>();
        public List<LedSingleLightUpParam> singleLightUpParams = new List<LedSingleLightUpParam>();
        public List<LedCarParam> LedCarParams = new List<LedCarParam>();
        public List<LedAllIdsParam> LedAllIdsParams = new List<LedAllIdsParam>();
        public LedCartoonParam CartoonParam;
        public LedSnakeParam SnakeParam;
        public LedSnakeParam1 SnakeParam1;
        public LedLoveParam LoveParam;
        public List<LedLoveKeyParam> LedLoveKeyParams = new List<LedLoveKeyParam>();
        public int TimeCount;
        public int LedTimer;
        public LedAreaReactive AreaReactive;
        public List<LedAreaReactive> AreaReactiveParams = new List<LedAreaReactive>();
        public LedFluxayParam FluxayParam;
        public LedHeartBeat HeartBeatParam;
        public List<LedHeartBeatKeyParam> LedHeartBeatParams = new List<LedHeartBeatKeyParam>();
        /// <summary>
        /// 256 entries, one for each possible byte value, so any byte can index it without going
        /// out of range.
        /// </summary>
        public byte[] KeyDown = new byte[256];

        /// <summary>
        /// Resets the per-cell state for an x by y matrix. Each list is cleared in place rather
        /// than replaced, so code holding a list reference sees the new entries. Example: x = 6, y
        /// = 21 gives 126 fresh objects in each of the nine lists, and entry i in one list pairs
        /// with entry i in the others. If x * y is 0 or negative the loops do not run and every
        /// list ends empty. StarlitParams is not touched.
        /// </summary>
        public void InitReactiveParam(int x, int y)
        {
            this.ReactiveParams.Clear();
            this.LineFingerParams.Clear();
            this.singleLightUpParams.Clear();
            this.LedCarParams.Clear();
            this.LedAllIdsParams.Clear();
            this.LedLoveKeyParams.Clear();
            this.AreaReactiveParams.Clear();
            this.LedHeartBeatParams.Clear();
            for (int i = 0; i < (x * y); i++)
            {
                this.ReactiveParams.Add(new LedReactiveParam());
                this.LineFingerParams.Add(new LedLineFingerParam());
                this.singleLightUpParams.Add(new LedSingleLightUpParam());
                this.LedCarParams.Add(new LedCarParam());
                this.LedAllIdsParams.Add(new LedAllIdsParam());
                this.LedLoveKeyParams.Add(new LedLoveKeyParam());
                this.AreaReactiveParams.Add(new LedAreaReactive());
                this.LedHeartBeatParams.Add(new LedHeartBeatKeyParam());
            }
            // A second loop of the same length fills RaindropParams, so it ends the same size as
            // the other eight lists.
            this.RaindropParams.Clear();
            for (int i = 0; i < (x * y); i++)
            {
                this.RaindropParams.Add(new LedRaindropParam());
            }
        }

        /// <summary>
        /// Leaves ReactiveParams and AreaReactiveParams with one fresh entry each and touches no
        /// other list, so afterward those two no longer match the lengths set by the x, y overload.
        /// </summary>
        public void InitReactiveParam()
        {
            this.ReactiveParams.Clear();
            this.AreaReactiveParams.Clear();
            this.ReactiveParams.Add(new LedReactiveParam());
            this.AreaReactiveParams.Add(new LedAreaReactive());
        }
    }
}
