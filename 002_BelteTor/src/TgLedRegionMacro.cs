/*
 * Per-effect state holders that animation code reads and updates between frames: counters such as
 * Flag, Offset, Step and FirstId, plus single or multiple colours. Most classes are bare public
 * fields with default values; only some constructors set starting values, such as Step = -1 or
 * fixed black or white colours. LedRunninglightParam is the only one that computes data, building
 * a back-and-forth order of LED indices.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

namespace BelteTor
{
    public class LedRunninglightParam
    {
        public int Flag;
        public int FirstId;
        public int Count;
        public Color Colour;
        public List<int> Ids;
        /// <summary>
        /// The constructor takes x columns of y LEDs and orders the indices column by column,
        /// reversing every odd column into a snake path. For x = 3 and y = 2: j = 0 adds 0, 1; j =
        /// 1 adds (1+1)*2-0-1 = 3, then 2; j = 2 adds 4, 5; so Ids is 0, 1, 3, 2, 4, 5. If x or y
        /// is 0 the list is empty. If x*y is negative, the capacity argument throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public LedRunninglightParam(int x, int y)
        {
            Ids = new List<int>(x * y);
            for (int j = 0; j < x; j++)
                if (j % 2 == 0)
                {
                    for (int i = 0; i < y; i++)
                        Ids.Add(j * y + i);
                }
                else
                    for (int i = 0; i < y; i++)
                        Ids.Add((j + 1) * y - i - 1);
        }
    }

    public class LedLapParam
    {
        public int FirstId;
        public int Count;
        public Color Colour;
    }

    public class LedStarlitParam
    {
        public int Step;
        public int Row;
        public int Col;
        public double Interval;
        public double MaxOpacity;
        public double Opacity;
        public Color Colour;
        /// <summary>
        /// Step and Opacity always start at 0; row, column, interval, peak opacity and colour come
        /// straight from the arguments.
        /// </summary>
        public LedStarlitParam(int row, int col, double interval, double maxOpacity, Color _color)
        {
            Step = 0;
            Opacity = 0;
            Row = row;
            Col = col;
            Interval = interval;
            MaxOpacity = maxOpacity;
            Colour = _color;
        }
    }

    public class LedReactiveParam
    {
        public int Step;
        public double Opacity;
        public Color Colour;
        public LedReactiveParam()
        {
            // Step starts at -1, a value below any zero-based step. Opacity starts at 0 and the
            // colour at opaque black, because FromRgb sets alpha to 255.
            Step = -1;
            Opacity = 0.0;
            Colour = Color.FromRgb((byte)0, (byte)0, (byte)0);
        }
    }

    public class LedDisffusionParam
    {
        public int Flag;
        public int Offset;
        public int ColorId;
    }

    public class LedDisffusion2Param
    {
        public int Flag;
        public int Idx;
        public int[] IdOffset;
    }

    public class LedRaindropParam
    {
        public int Step;
        public int Flag;
        public int Offset;
        public int ColorId;
        public double Opacity;
        public LedRaindropParam()
        {
            // Only Step is set, to -1. Flag, Offset, ColorId and Opacity keep their zero defaults.
            Step = -1;
        }
    }

    public class LedRainbowWParam
    {
        public int Flag;
        public int Offset;
        public Color[] RandColor;
    }

    public class LedLightwaveParam
    {
        public int Flag;
        public int Offset;
        public Color[] RandColor;
        public LedLightwaveParam()
        {
            // Gives each instance its own array of the same length, copied from the shared
            // RAND_COLOR_ARRAY. Color is a struct, so later edits to RandColor do not reach the
            // shared array.
            RandColor = new Color[LedInterface.RAND_COLOR_ARRAY.Length];
            Array.Copy(LedInterface.RAND_COLOR_ARRAY, RandColor, LedInterface.RAND_COLOR_ARRAY.Length);
        }
    }

    public class LedSteadystreamParam
    {
        public int Flag;
        public int Offset;
        public Color Colour;
        public LedSteadystreamParam()
        {
            // The default colour is opaque white (255, 255, 255 with alpha 255).
            Colour = Color.FromRgb((byte)255, (byte)255, (byte)255);
        }
    }
    
    public class LedScanParam
    {
        public int Flag;
        public int FirstId;
        public bool IsBackward;
        public bool IsSingleColor;
        public int RandOffset;
        public Color SingleColor;
        public Color[] MultiColours;
    }

    public class LedFireworksParam
    {
        public int Flag;
        public int FirstId;
        public bool IsSingleColor;
        public Color SingleColor;
        public Color[] MultiColors;
        public int SendOffset;
        public int SendDirection;
        public int Offset;
        public int timer;
        public int maxOffset;
        public int MaxSendOffset;
        public int FireFlag;
        public int SendId;
        public int[] FirstIdArray;
        public bool DoubleY;
        public int LineId;
        public int WaitTime;

        /// <summary>
        /// Pairs an X and a Y coordinate; the constructor sets both.
        /// </summary>
        public struct MatixPoint
        {
            public int X;
            public int Y;
            public MatixPoint(int x,int y)
            {
                X = x;
                Y = y;
            }
        }
    }

    public class LedCollisionParam
    {
        public int Flag;
        public int FirstId;
        public int WaitTime;
        public bool IsSingleColor;
        public Color SingleColor;
        public Color[] MultiColors;
        public int RunDirection;
        public int[] OutLineArray;
        public int RunDirectionType;
        public int[] RunLedIds;
        public Color Colour;
        public int Timer;
    }

    public class LedLineFingerParam
    {
        /// <summary>
        /// ColorId starts at 0 while Offset, Step and Flag start at -1. MultiColours holds six
        /// default Color entries until they are filled in.
        /// </summary>
        public int ColorId = 0;
        public int Offset = -1;
        public int Step = -1;
        public int Flag = -1;
        public Color[] MultiColours = new Color[6];
        public Color SingleColor;
        public bool IsSingleColor;
    }

    public class LedSingleLightUpParam
    {
        public Color Colour;
        public int Flag;
        public int LastFlag;
        public LedSingleLightUpParam()
        {
            // The colour starts as opaque black, and both Flag and LastFlag start at 0.
            Colour = Color.FromRgb((byte)0, (byte)0, (byte)0);
            Flag = 0;
            LastFlag = 0;
        }
    }

    public class LedCartoonParam
    {
        public int MidIds;
        public int Flag;
        public int ColorId;
        public int Offset;
        public Color[] colors;
        public List<int> AllMidIds;
        public Color SingleColor;
        public bool IsSingleColor;
        public LedCartoonParam()
        {
            // The chained assignment sets all four counters to 0. colors gets five default
            // entries, while AllMidIds stays null until it is assigned.
            MidIds = Flag = ColorId = Offset = 0;
            colors = new Color[5];
        }
    }

    public class LedCarParam
    {
        public int Flag;
        public int Offset;
        public int Step;
        public int ColorId;
        public Color[] colors;

        public LedCarParam()
        {
            // Flag and ColorId start at 0 and Offset and Step at -1; colors stays null, as nothing
            // here allocates it.
            Flag = 0;
            Offset = -1;
            Step = -1;
            ColorId = 0;
        }
    }
}
