/*
 * Static LED helpers that read a WsDevice's per-region effect settings, step through effect and
 * brightness choices, pick random colors, and compute per-frame animation steps. Each animation
 * method draws one frame into a Color buffer. It keeps its progress in counters such as timer,
 * offset, waveID and colorId, which the caller owns and passes back by ref on every frame. Most of
 * these methods address the buffer as strips of Y LEDs, with index strip*Y + position, while the
 * fireworks and bouncing-trail steps move by X per row. Two static fields, the boot-animation
 * countdown and the cycle-color index, are shared by every device that calls in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace BelteTor
{
    public static class LedInterface
    {
        /// <summary>
        /// Palette of 28 colors built from channel values 0, 80, 160 and 255. GetRandColor and
        /// GetRandColorData pick from it.
        /// </summary>
        public static readonly Color[] RAND_COLOR_ARRAY =
        {
            Color.FromRgb(255, 0, 0), Color.FromRgb(255, 80, 0), Color.FromRgb(255, 160, 0), Color.FromRgb(255, 255, 0),
            Color.FromRgb(255, 0, 80), Color.FromRgb(255, 0, 160), Color.FromRgb(255, 0, 255), Color.FromRgb(0, 255, 255),
            Color.FromRgb(0, 255, 160), Color.FromRgb(0, 255, 80), Color.FromRgb(80, 255, 0), Color.FromRgb(160, 255, 0),
            Color.FromRgb(80, 0, 255), Color.FromRgb(160, 0, 255), Color.FromRgb(0, 80, 255), Color.FromRgb(0, 160, 255),
            Color.FromRgb(80, 160, 255), Color.FromRgb(160, 80, 255), Color.FromRgb(80, 255, 160), Color.FromRgb(160, 255, 80),
            Color.FromRgb(255, 160, 80), Color.FromRgb(255, 80, 160), Color.FromRgb(80, 160, 0), Color.FromRgb(160, 80, 0),
            Color.FromRgb(80, 0, 160), Color.FromRgb(160, 0, 80), Color.FromRgb(0, 160, 80), Color.FromRgb(0, 80, 160),
        };
        /// <summary>
        /// Length of the moving tail drawn by both SteadyStreamRun overloads.
        /// </summary>
        private static readonly uint MAX_RUN_LED = 10u;
        /// <summary>
        /// 100 / 10 = 10, so tail LED i keeps i*10 % of the color: i=0 is dark and i=9 is at 90 %.
        /// </summary>
        private static readonly uint DECAY_RATE = 100u / MAX_RUN_LED;
        /// <summary>
        /// Added and then subtracted together with MAX_RUN_LED, which puts tail LED i at timer+i-5,
        /// so the brightest LED leads at timer+4.
        /// </summary>
        private static readonly uint DIFF_LED_NUM = 5u;
        /// <summary>
        /// The fireworks launch trail fades over this many LEDs, losing 20 % per LED.
        /// </summary>
        private static readonly double MAX_FIRES_LED = 5.0;
        /// <summary>
        /// Raised by SetVirtualLedEffectEventTriger with the device passed to it.
        /// </summary>
        public static event SetVirtualLedEffectEvent SetVirtualLedEffect;
        /// <summary>
        /// Fills ledParams with one entry per region of a WsDevice by querying the device for the
        /// given profile. Each ProfileLedParam field is passed by ref, so the HID call writes
        /// straight into it. Any other device type returns false and leaves the list untouched. For
        /// a WsDevice the list is cleared first. The loop stops at the first failed query, so the
        /// list then holds only the regions read before it and the result is false. A WsDevice with
        /// no regions also yields false, because status starts false.
        /// </summary>
        public static bool GetLedParam<T>(this T device, byte profileId, ref List<ProfileLedParam> ledParams) where T : DeviceBase
        {
            bool status = false;
            if (device is WsDevice)
            {
                ledParams.Clear();

                WsDevice wsDevice = device as WsDevice;
                foreach (TgLedRegion region in wsDevice.RegionList)
                {
                    ProfileLedParam ledParam = new ProfileLedParam();
                    ledParam.RegionId = region.LedId;
                    ledParam.ID = region.ID;
                    status = wsDevice.HidGetLedEffectCommand(profileId, ledParam.RegionId, ref ledParam.ActiveEffect, ref ledParam.Brightness, ref ledParam.Flag, ref ledParam.Speed, ref ledParam.IsRandomColor, ref ledParam.ColorList);
                    if (!status)
                    {
                        break;
                    }
                    ledParams.Add(ledParam);
                }
            }

            return status;
        }

        /// <summary>
        /// Reorders effects to follow LedEffectOrder[selectedId] and keeps only effects that appear
        /// in that order list. Example: order [5,1,3] with effects [1,3,4,5] gives [5,1,3]. A null
        /// effects becomes an empty list. An empty or null order table, a selectedId past its end,
        /// or a null entry leaves effects as given.
        /// </summary>
        public static void SortLedEffect<T>(this T led, int selectedId, ref List<byte> effects) where T : ILed
        {
            if (effects == null)
            {
                effects = new List<byte>();
                return;
            }
            if (led.LedEffectOrder == null || led.LedEffectOrder.Count == 0)
            {
                return;
            }
            if (selectedId < led.LedEffectOrder.Count && led.LedEffectOrder[selectedId] != null)
            {
                List<byte> effectsTemp = new List<byte>();
                foreach (byte type in led.LedEffectOrder[selectedId])
                {
                    if (effects.Contains(type))
                    {
                        effectsTemp.Add(type);
                    }
                }
                // The result is a new list assigned through ref, so the caller's variable is
                // repointed and the list object passed in is not modified.
                effects = new List<byte>(effectsTemp);
            }
        }

        /// <summary>
        /// Returns the effect after activeEffect in the region's effect list and wraps to the first
        /// entry. The region is looked up by LedId and is expected to exist. index is bumped before
        /// the comparison, so on a match it already points at the following entry. With [1,3,5],
        /// activeEffect 3 gives index 2 and returns 5, while activeEffect 5 gives 3, which wraps to
        /// 1. An activeEffect not in the list also runs index to the length and returns the first
        /// entry.
        /// </summary>
        public static byte NextLedEffect<T>(this T led, byte regionId, byte activeEffect) where T : ILed
        {
            TgLedRegion ledRegion = null;
            foreach (TgLedRegion temp in led.RegionList)
            {
                if (temp.LedId == regionId)
                {
                    ledRegion = temp;
                    break;
                }
            }
            // Works on a copy, so removing StreamingFrame leaves the region's own EffectList
            // intact. List.Remove drops only the first occurrence.
            List<byte> effects = new List<byte>(ledRegion.EffectList);
            effects.Remove((byte)LedEffectIndex.StreamingFrame);//最后一个会崩溃
            byte[] effecs = effects.ToArray();
            byte index = 0;
            foreach (byte eff in effecs)
            {
                index++;
                if (activeEffect == eff)
                {
                    break;
                }
            }
            if (index >= effecs.Length)
            {
                index = 0;
            }
            return effecs[index];
        }

        /// <summary>
        /// index starts at -1 and is bumped only for entries before the match, so a match at
        /// position k leaves k-1. With [1,3,5], activeEffect 3 returns 1. A match at the first
        /// entry leaves -1, which wraps to the last entry. With no match, index ends at Length-1
        /// and the last entry is returned as well.
        /// </summary>
        public static byte PreviousLedEffect<T>(this T led, byte regionId, byte activeEffect) where T : ILed
        {
            TgLedRegion ledRegion = null;
            foreach (TgLedRegion temp in led.RegionList)
            {
                if (temp.LedId == regionId)
                {
                    ledRegion = temp;
                    break;
                }
            }
            List<byte> effects = new List<byte>(ledRegion.EffectList);
            effects.Remove((byte)LedEffectIndex.StreamingFrame);//最后一个会崩溃
            byte[] temps = effects.ToArray();
            int index = -1;
            foreach (byte eff in temps)
            {
                if (activeEffect == eff)
                {
                    break;
                }
                index++;
            }
            if (index < 0)
            {
                index = temps.Length - 1;
            }
            return temps[index];
        }

        /// <summary>
        /// Returns the first level strictly above currentLevel and wraps to the first level when
        /// none is higher, which reads BrightnessLevel as ascending. With levels [0,25,50,100], 50
        /// gives 100, 100 gives 0, and an in-between value such as 30 gives 50. T has no
        /// constraint, so a value that is not an ILed yields 0.
        /// </summary>
        public static byte GetNextBrightnessLevelLoop<T>(this T t, byte currentLevel)
        {
            ILed led = t as ILed;
            if (led == null)
            {
                return 0;
            }
            int index = 0;
            foreach (byte i in led.BrightnessLevel)
            {
                if (currentLevel < i)
                {
                    break;
                }
                index++;
            }
            if (index >= led.BrightnessLevel.Length)
            {
                index = 0;
            }
            return led.BrightnessLevel[index];
        }

        /// <summary>
        /// Same upward search as the looping version, but it clamps at the top: with [0,25,50,100],
        /// 100 stays 100.
        /// </summary>
        public static byte GetNextBrightnessLevel<T>(this T t, byte currentLevel)
        {
            ILed led = t as ILed;
            if (led == null)
            {
                return 0;
            }
            int index = 0;
            foreach (byte i in led.BrightnessLevel)
            {
                if (currentLevel < i)
                {
                    break;
                }
                index++;
            }
            if (index >= led.BrightnessLevel.Length)
            {
                index = led.BrightnessLevel.Length - 1;
            }
            return led.BrightnessLevel[index];
        }

        /// <summary>
        /// Scans from the highest level down for the first level strictly below currentLevel and
        /// wraps to the highest level when none is lower. With [0,25,50,100], 50 gives 25, 30 gives
        /// 25, and 0 gives 100.
        /// </summary>
        public static byte GetPreviousBrightnessLevelLoop<T>(this T t, byte currentLevel)
        {
            ILed led = t as ILed;
            if (led == null)
            {
                return 0;
            }
            int length = led.BrightnessLevel.Length;
            int index = length - 1;
            for (; index >= 0; index--)
            {
                if (currentLevel > led.BrightnessLevel[index])
                {
                    break;
                }
            }
            if (index < 0)
            {
                index = length - 1;
            }
            return led.BrightnessLevel[index];
        }

        /// <summary>
        /// Downward search that clamps at the bottom: with [0,25,50,100], 0 runs index to -1, which
        /// is reset to the first entry, so 0 stays 0.
        /// </summary>
        public static byte GetPreviousBrightnessLevel<T>(this T t, byte currentLevel)
        {
            ILed led = t as ILed;
            if (led == null)
            {
                return 0;
            }
            int index = led.BrightnessLevel.Length - 1;
            for (; index >= 0; index--)
            {
                if (currentLevel > led.BrightnessLevel[index])
                {
                    break;
                }
            }
            if (index < 0)
            {
                index = 0;
            }
            return led.BrightnessLevel[index];
        }

        /// <summary>
        /// Picks a palette entry by taking a random number in 0..9999 modulo the palette length,
        /// with a new Random created on each call. The color is rebuilt from its channels through
        /// FromRgb, so its alpha is 255.
        /// </summary>
        public static Color GetRandColor()
        {
            Random rand = new Random();
            int i = rand.Next(0, 10000) % RAND_COLOR_ARRAY.Length;
            return Color.FromRgb(RAND_COLOR_ARRAY[i].R, RAND_COLOR_ARRAY[i].G, RAND_COLOR_ARRAY[i].B);
        }

        /// <summary>
        /// Returns white for a null or empty array. Otherwise it returns an entry picked the same
        /// way as the palette version.
        /// </summary>
        public static Color GetRandColor(Color[] colors)
        {
            if (colors == null || colors.Length == 0)
            {
                return Color.FromRgb(255, 255, 255);
            }
            Random rand = new Random();
            int i = rand.Next(0, 10000) % colors.Length;
            return colors[i];
        }

        /// <summary>
        /// Same pick as GetRandColor, returned as three bytes in R, G, B order, the layout
        /// DataToColorArray reads back.
        /// </summary>
        public static List<byte> GetRandColorData()
        {
            List<byte> colorData = new List<byte>();
            Random rand = new Random();
            int i = rand.Next(0, 10000) % RAND_COLOR_ARRAY.Length;
            colorData.Add(RAND_COLOR_ARRAY[i].R);
            colorData.Add(RAND_COLOR_ARRAY[i].G);
            colorData.Add(RAND_COLOR_ARRAY[i].B);
            return colorData;
        }

        /// <summary>
        /// Splits a flat byte list into colors, one per three bytes in R, G, B order:
        /// [255,0,0,0,255,0] gives red, then green. Only indices divisible by three start a color,
        /// and each reads the two bytes after it, so the count is expected to be a multiple of
        /// three. Alpha is 255 from FromRgb.
        /// </summary>
        public static List<Color> DataToColorArray(List<byte> colorData)
        {
            List<Color> colors = new List<Color>();
            for (int i = 0; i < colorData.Count; i++)
            {
                if (i % 3 == 0)
                {
                    Color color = Color.FromRgb(colorData[i], colorData[i + 1], colorData[i + 2]);
                    colors.Add(color);
                }
            }
            return colors;
        }

        #region 气息
        /// <summary>
        /// Advances a color wave by one frame. colorArray keeps the current colors between calls
        /// and is cloned from colorList on the first call, when it is null. Each entry moves the
        /// fraction timer/160 of the way toward colorList[(waveID+i) % length]: R 0, target 200 and
        /// timer 80 give 100, truncated to a byte. timer is read here and only reset, so the caller
        /// increases it between frames. Once timer passes 120 it returns to 0 and waveID shifts by
        /// one, right when mode is nonzero and left when it is zero, then wraps into 0..col-1.
        /// </summary>
        public static void GetGradient(int col, ref int timer, int mode, ref int waveID, ref Color[] colorArray, Color[] colorList)
        {
            // The col argument is replaced, so the wave always spans colorList.Length entries and
            // colorArray must have at least that many.
            col = colorList.Length;
            if (colorArray == null)
            {
                colorArray = new Color[col];
                for (int i = 0; i < col; i++)
                {
                    colorArray[i] = colorList[i];
                }
            }
            for (int i = 0; i < col; i++)
            {
                // Array elements are Color structs, so these field writes change the stored
                // entries in place.
                colorArray[i].A = 0xff;

                byte next = (byte)((waveID + i) % colorList.Length);
                // Each step starts from the current value rather than a fixed start, so over
                // repeated frames an entry approaches its target gradually.
                colorArray[i].R = (byte)(colorArray[i].R + (colorList[next].R - colorArray[i].R) * timer / 160.0);
                colorArray[i].G = (byte)(colorArray[i].G + (colorList[next].G - colorArray[i].G) * timer / 160.0);
                colorArray[i].B = (byte)(colorArray[i].B + (colorList[next].B - colorArray[i].B) * timer / 160.0);
            }

            if (timer > 120)
            {
                timer = 0;
                if (mode != 0)//向右
                {
                    waveID++;
                }
                else
                {
                    waveID--;
                }
            }


            if (waveID >= col)
            {
                waveID = 0;
            }
            if (waveID < 0)
            {
                waveID = col - 1;
            }
        }

        /// <summary>
        /// Performs the same per-frame step as GetGradient. Because col is reassigned to
        /// colorList.Length, the target index is taken modulo the same length.
        /// </summary>
        public static void GetGradientVertical(int col, ref int timer, int mode, ref int waveID, ref Color[] colorArray, Color[] colorList)
        {
            col = colorList.Length;
            if (colorArray == null)
            {
                colorArray = new Color[col];
                for (int i = 0; i < col; i++)
                {
                    colorArray[i] = colorList[i];
                }
            }
            for (int i = 0; i < col; i++)
            {
                colorArray[i].A = 0xff;

                byte next = (byte)((waveID + i) % col);
                colorArray[i].R = (byte)(colorArray[i].R + (colorList[next].R - colorArray[i].R) * timer / 160.0);
                colorArray[i].G = (byte)(colorArray[i].G + (colorList[next].G - colorArray[i].G) * timer / 160.0);
                colorArray[i].B = (byte)(colorArray[i].B + (colorList[next].B - colorArray[i].B) * timer / 160.0);
            }

            if (timer > 120)
            {
                timer = 0;
                if (mode != 0)//向右
                {
                    waveID++;
                }
                else
                {
                    waveID--;
                }
            }


            if (waveID >= col)
            {
                waveID = 0;
            }
            if (waveID < 0)
            {
                waveID = col - 1;
            }
        }

        /// <summary>
        /// Grayscale variant: levelList supplies brightness levels, each entry eases toward
        /// levelList[(waveID+i) % (col-1)] by the same timer/160 fraction, and G and B copy R.
        /// Unlike the color versions, col is used as passed. colorArray and levelList need col
        /// entries, and the targets cycle through the first col-1 levels. The array is both stored
        /// through ref and returned.
        /// </summary>
        public static Color[] GetGradientSingle(int col, ref int timer, int mode, ref int waveID, ref Color[] colorArray, byte[] levelList)
        {
            if (colorArray == null)
            {
                // Only R is seeded here; G and B start at zero and are overwritten with R in the
                // loop below.
                colorArray = new Color[col];
                for (int i = 0; i < col; i++)
                {
                    colorArray[i].R = levelList[i];
                }
            }
            for (int i = 0; i < col; i++)
            {
                colorArray[i].A = 0xff;

                byte next = (byte)((waveID + i) % (col - 1));
                colorArray[i].R = (byte)(colorArray[i].R + (levelList[next] - colorArray[i].R) * timer / 160.0);
                colorArray[i].G = colorArray[i].B = colorArray[i].R;
            }

            if (timer > 120)
            {
                timer = 0;
                if (mode != 0)//向右
                {
                    waveID++;
                }
                else
                {
                    waveID--;
                }
            }


            if (waveID >= col)
            {
                waveID = 0;
            }
            if (waveID < 0)
            {
                waveID = col - 1;
            }
            return colorArray;
        }
        #endregion

        #region 扩散
        /// <summary>
        /// Paints one half-strip of the diffusion pattern. The grid is X strips of Y LEDs, each
        /// split into a first half of Y/2 LEDs and a second half of Y-Y/2. The 2X offset positions
        /// walk out along one half of the strips and come back along the other half. Clockwise uses
        /// the first halves going out and the second halves coming back, and the default does the
        /// reverse. Example with X=4 and Y=6, clockwise: offset 1 fills LEDs 6..8, and offset 5
        /// maps to strip 2 and fills 15..17.
        /// </summary>
        private static void SetDiffusionOffsetColor(int offset, ref Color[] colors, Color c, int X, int Y, int timer, bool clockwise = false)
        {
            // Offsets wrap every 2X, so callers can pass values from their own 4X cycle or beyond
            // the path's end.
            offset = offset % (X * 2);
            int start, num;
            if (clockwise)
            {
                if (offset < X)
                {
                    start = offset * Y;
                    num = Y / 2;
                }
                else
                {
                    start = ((X * 2 - offset - 1) * Y) + Y / 2;
                    num = Y - Y / 2;
                }
            }
            else
            {
                if (offset < X)
                {
                    start = Y * offset + Y / 2;
                    num = Y - Y / 2;
                }
                else
                {
                    start = (X * 2 - offset - 1) * Y;
                    num = Y / 2;
                }
            }
            // timer*100/100 is just timer taken as a percentage, capped at 100.
            double percentage = timer * 100.0 / 100.0;
            percentage = percentage > 100.0 ? 100.0 : percentage;
            // Blends from the color already at the half's first LED toward c by that percentage:
            // existing R 40, target 200 and timer 50 give (4000 + 160*50)/100 = 120. c is a struct
            // copy, so the caller's color is not changed.
            c.R = (byte)((100 * colors[start].R + ((c.R - colors[start].R) * percentage)) / 100.0);
            c.G = (byte)((100 * colors[start].G + ((c.G - colors[start].G) * percentage)) / 100.0);
            c.B = (byte)((100 * colors[start].B + ((c.B - colors[start].B) * percentage)) / 100.0);
            for (int i = start; i < start + num; i++)
            {
                colors[i] = c;
            }
        }

        /// <summary>
        /// Draws one frame of a band sweeping along the half-strip path; colors must hold X*Y
        /// entries. Each call adds 50 to timer, and once timer exceeds 100 it drops by 100 while
        /// offset moves one position, so offset advances on every second call from the third on. At
        /// offset 0 the whole grid is first set to 20 % of color, the dim background that later
        /// frames draw over. offset runs up to 4X, twice around the 2X path, then restarts while
        /// colorId steps through 0..5.
        /// </summary>
        public static void DiffusionRun(ref int offset, ref Color[] colors, Color color, int X, int Y, ref int timer, ref int colorId, bool clockwise = false)
        {
            Color c = new Color();
            timer += 50;
            if (offset == 0)
            {
                c = color;
                c.R = (byte)(c.R * 20 / 100.0); c.G = (byte)(c.G * 20 / 100.0); c.B = (byte)(c.B * 20 / 100.0);
                for (int i = 0; i < X * Y; i++)
                {
                    colors[i] = c;
                }
            }
            // The band is brightest at offset and fades backward over five positions at 100, 80,
            // 60, 40 and 20 %, wrapping from position 0 to 2X-1.
            int off = offset; double d = 100.0;
            do
            {
                c.R = (byte)(color.R * d / 100.0); c.G = (byte)(color.G * d / 100.0); c.B = (byte)(color.B * d / 100.0);
                SetDiffusionOffsetColor(off, ref colors, c, X, Y, timer, clockwise);
                off = (off == 0 ? (X * 2 - 1) : (off - 1));
                d -= 20;
            } while (d >= 20);
            // Ahead of offset, four more positions get 80 down to 20 %. off is not wrapped here
            // because SetDiffusionOffsetColor reduces it modulo 2X.
            off = offset + 1; d = 80.0;
            do
            {
                c.R = (byte)(color.R * d / 100.0); c.G = (byte)(color.G * d / 100.0); c.B = (byte)(color.B * d / 100.0);
                SetDiffusionOffsetColor(off, ref colors, c, X, Y, timer, clockwise);
                off++;
                d -= 20;
            } while (d >= 20);
            if (timer > 100)
            {
                timer -= 100;
                offset += 1;
                if (offset >= X * 4)
                {
                    offset = 0;
                    colorId = (colorId + 1) % 6;
                }
            }
        }

        /// <summary>
        /// Same band, trail and timing as DiffusionRun, always in the default direction. The
        /// background condition holds on every call, so the 20 % fill runs each frame and every
        /// frame starts from a uniformly dim grid.
        /// </summary>
        public static void DiffusionColorRun(ref int offset, ref Color[] colors, Color color, int X, int Y, ref int timer, ref int colorId)
        {
            Color c = new Color();
            timer += 50;
            if (offset == offset)
            {
                c = color;
                c.R = (byte)(c.R * 20 / 100.0); c.G = (byte)(c.G * 20 / 100.0); c.B = (byte)(c.B * 20 / 100.0);
                for (int i = 0; i < X * Y; i++)
                {
                    colors[i] = c;
                }
            }
            int off = offset; double d = 100.0;
            do
            {
                c.R = (byte)(color.R * d / 100.0); c.G = (byte)(color.G * d / 100.0); c.B = (byte)(color.B * d / 100.0);
                SetDiffusionOffsetColor(off, ref colors, c, X, Y, timer);
                off = (off == 0 ? (X * 2 - 1) : (off - 1));
                d -= 20;
            } while (d >= 20);
            off = offset + 1; d = 80.0;
            do
            {
                c.R = (byte)(color.R * d / 100.0); c.G = (byte)(color.G * d / 100.0); c.B = (byte)(color.B * d / 100.0);
                SetDiffusionOffsetColor(off, ref colors, c, X, Y, timer);
                off++;
                d -= 20;
            } while (d >= 20);
            if (timer > 100)
            {
                timer -= 100;
                offset += 1;
                if (offset >= X * 4)
                {
                    offset = 0;
                    colorId = (colorId + 1) % 6;
                }
            }
        }

        /// <summary>
        /// Paints a static frame of 2X colored segments. Segment j starts at offsets[j] and gets
        /// diffusionColors[(j+idx) % length], so raising idx by one shifts every color one segment
        /// along. The first X segments are leftNumb LEDs long and the rest are rightNumb. offsets
        /// needs 2X entries, and every segment must fit inside colors.
        /// </summary>
        public static void DiffusionColorRun2(Color[] diffusionColors, ref Color[] colors, int X, int Y, uint leftNumb, uint rightNumb, int idx, int[] offsets)
        {
            Color c;
            uint Numb = leftNumb;
            for (uint j = 0; j < X * 2; j++)
            {
                c = diffusionColors[(j + idx) % diffusionColors.Length];
                if (j >= X)
                {
                    Numb = rightNumb;
                }
                for (uint i = 0; i < Numb; i++)
                {
                    colors[offsets[j] + i] = c;
                }
            }
        }
        #endregion

        #region 雨滴

        /// <summary>
        /// Indexes the four edges of an expanding raindrop rectangle in RaindropInfo.Info: left and
        /// right columns, then upper and lower rows. ReaInfoMax is the edge count, 4.
        /// </summary>
        public enum RaindropIndex
        {
            ColL = 0,
            ColR,
            RowU,
            RowD,
            ReaInfoMax,
        }
        /// <summary>
        /// Number of raindrop slots scanned by RaindropTrigger and RaindropRun; the raindrop array
        /// must have at least this many entries.
        /// </summary>
        public const int MAX_RAINDROP_ACTIVE_CNT = 10;
        /// <summary>
        /// One edge: val is its current row or column, and atv is nonzero while the edge is still
        /// moving outward.
        /// </summary>
        public class RaindropSingle
        {
            public byte val;
            public byte atv;
            public RaindropSingle()
            {
                val = 0;
                atv = 0;
            }
        }
        /// <summary>
        /// One raindrop slot, live while AllAtv is nonzero. Info starts as an array of four null
        /// edges, which RaindropRun fills when it creates the slot.
        /// </summary>
        public class RaindropInfo
        {
            public byte AllAtv;
            public RaindropSingle[] Info = new RaindropSingle[(int)RaindropIndex.ReaInfoMax];
            public RaindropInfo()
            {
            }
        }

        /// <summary>
        /// Starts a drop at row x, column y in the first idle slot; if all ten slots are busy, the
        /// trigger is dropped. All four edges start on that LED, so the rectangle is a single point
        /// painted with the next palette color. Slots are created lazily by RaindropRun, so it has
        /// to run once on the array before the first trigger.
        /// </summary>
        public static void RaindropTrigger(ref RaindropInfo[] raindropInfo, ref Color[] colors, Color[] randColor, int x, int y, int X, int Y, ref int colorId)
        {
            for (int i = 0, cnt = MAX_RAINDROP_ACTIVE_CNT; i < cnt; i++)
            {
                if (raindropInfo[i].AllAtv == 0)
                {
                    raindropInfo[i].AllAtv = 1;
                    raindropInfo[i].Info[(int)RaindropIndex.ColL].val = raindropInfo[i].Info[(int)RaindropIndex.ColR].val = (byte)y;
                    raindropInfo[i].Info[(int)RaindropIndex.RowU].val = raindropInfo[i].Info[(int)RaindropIndex.RowD].val = (byte)x;
                    for (int j = 0; j < (int)RaindropIndex.ReaInfoMax; j++)
                    {
                        raindropInfo[i].Info[j].atv = 1;
                    }
                    // The grid here is X rows of Y LEDs, so index = column + Y*row. colorId
                    // advances, so successive drops take successive palette colors.
                    colors[y + Y * x] = randColor[colorId++ % (randColor.Length)];
                    break;
                }
            }
        }
        /// <summary>
        /// Advances every live drop by one frame: it redraws the four edges of the rectangle, then
        /// moves each active edge one step outward and paints it in its new place. An edge stops at
        /// the border: the left column at 0, the right at Y-1, the top row at 0 and the bottom at
        /// X-1. colorId advances for every LED painted. Example with Y=8 and start column 3: the
        /// right edge goes 4, 5, 6, 7 and stops on the next frame.
        /// </summary>
        public static void RaindropRun(ref RaindropInfo[] raidropInfo, ref Color[] colors, Color[] randColors, int X, int Y, ref int colorId)
        {
            for (uint i = 0; i < LedInterface.MAX_RAINDROP_ACTIVE_CNT; i++)
            {
                // The slot and its four edges are created on first use, so a fresh array of nulls
                // can be passed in.
                if (raidropInfo[i] == null)
                {
                    raidropInfo[i] = new RaindropInfo();
                    for (int k = 0; k < (int)RaindropIndex.ReaInfoMax; k++)
                    {
                        if (raidropInfo[i].Info[k] == null)
                        {
                            raidropInfo[i].Info[k] = new RaindropSingle();
                        }
                    }
                }
                if (raidropInfo[i].AllAtv != 0)
                {
                    //1.draw 
                    if (raidropInfo[i].Info[(int)RaindropIndex.ColL].atv != 0)
                    {
                        // Column edges are drawn from RowU to RowD and row edges from ColL to
                        // ColR, so the outline includes its corners.
                        for (uint j = raidropInfo[i].Info[(int)RaindropIndex.RowU].val, cnt = raidropInfo[i].Info[(int)RaindropIndex.RowD].val; j <= cnt; j++)
                            colors[raidropInfo[i].Info[(int)RaindropIndex.ColL].val + Y * j] = randColors[colorId++ % (randColors.Length)];
                    }
                    if (raidropInfo[i].Info[(int)RaindropIndex.ColR].atv != 0)
                    {
                        for (uint j = raidropInfo[i].Info[(int)RaindropIndex.RowU].val, cnt = raidropInfo[i].Info[(int)RaindropIndex.RowD].val; j <= cnt; j++)
                            colors[raidropInfo[i].Info[(int)RaindropIndex.ColR].val + Y * j] = randColors[colorId++ % (randColors.Length)];
                    }
                    if (raidropInfo[i].Info[(int)RaindropIndex.RowU].atv != 0)
                    {
                        for (uint j = raidropInfo[i].Info[(int)RaindropIndex.ColL].val, cnt = raidropInfo[i].Info[(int)RaindropIndex.ColR].val; j <= cnt; j++)
                            colors[raidropInfo[i].Info[(int)RaindropIndex.RowU].val * Y + j] = randColors[colorId++ % (randColors.Length)];
                    }
                    if (raidropInfo[i].Info[(int)RaindropIndex.RowD].atv != 0)
                    {
                        for (uint j = raidropInfo[i].Info[(int)RaindropIndex.ColL].val, cnt = raidropInfo[i].Info[(int)RaindropIndex.ColR].val; j <= cnt; j++)
                            colors[raidropInfo[i].Info[(int)RaindropIndex.RowD].val * Y + j] = randColors[colorId++ % (randColors.Length)];
                    }


                    //2.update
                    if (raidropInfo[i].Info[(int)RaindropIndex.ColL].atv != 0)
                    {
                        // Left edge: the column value shrinks and the new column is painted; the
                        // edge stops once it sits at column 0.
                        if (raidropInfo[i].Info[(int)RaindropIndex.ColL].val > 0)
                        {
                            raidropInfo[i].Info[(int)RaindropIndex.ColL].val--;
                            for (uint j = raidropInfo[i].Info[(int)RaindropIndex.RowU].val, cnt = raidropInfo[i].Info[(int)RaindropIndex.RowD].val; j <= cnt; j++)
                                colors[raidropInfo[i].Info[(int)RaindropIndex.ColL].val + Y * j] = randColors[colorId++ % (randColors.Length)];
                        }
                        else
                        {
                            raidropInfo[i].Info[(int)RaindropIndex.ColL].atv = 0;  //3.die
                        }
                    }
                    if (raidropInfo[i].Info[(int)RaindropIndex.ColR].atv != 0)
                    {
                        if (raidropInfo[i].Info[(int)RaindropIndex.ColR].val < Y - 1)
                        {
                            raidropInfo[i].Info[(int)RaindropIndex.ColR].val++;
                            for (uint j = raidropInfo[i].Info[(int)RaindropIndex.RowU].val, cnt = raidropInfo[i].Info[(int)RaindropIndex.RowD].val; j <= cnt; j++)
                                colors[raidropInfo[i].Info[(int)RaindropIndex.ColR].val + Y * j] = randColors[colorId++ % (randColors.Length)];
                        }
                        else
                        {
                            raidropInfo[i].Info[(int)RaindropIndex.ColR].atv = 0;
                        }
                    }
                    if (raidropInfo[i].Info[(int)RaindropIndex.RowU].atv != 0)
                    {
                        if (raidropInfo[i].Info[(int)RaindropIndex.RowU].val > 0)
                        {
                            raidropInfo[i].Info[(int)RaindropIndex.RowU].val--;
                            for (uint j = raidropInfo[i].Info[(int)RaindropIndex.ColL].val, cnt = raidropInfo[i].Info[(int)RaindropIndex.ColR].val; j <= cnt; j++)
                                colors[raidropInfo[i].Info[(int)RaindropIndex.RowU].val * Y + j] = randColors[colorId++ % (randColors.Length)];
                        }
                        else
                        {
                            raidropInfo[i].Info[(int)RaindropIndex.RowU].atv = 0;
                        }
                    }
                    if (raidropInfo[i].Info[(int)RaindropIndex.RowD].atv != 0)
                    {
                        if (raidropInfo[i].Info[(int)RaindropIndex.RowD].val < X - 1)
                        {
                            raidropInfo[i].Info[(int)RaindropIndex.RowD].val++;
                            for (uint j = raidropInfo[i].Info[(int)RaindropIndex.ColL].val, cnt = raidropInfo[i].Info[(int)RaindropIndex.ColR].val; j <= cnt; j++)
                                colors[raidropInfo[i].Info[(int)RaindropIndex.RowD].val * Y + j] = randColors[colorId++ % (randColors.Length)];
                        }
                        else
                        {
                            raidropInfo[i].Info[(int)RaindropIndex.RowD].atv = 0;
                        }
                    }
                    //4.all die
                    if (raidropInfo[i].Info[(int)RaindropIndex.ColL].atv == 0 && raidropInfo[i].Info[(int)RaindropIndex.ColR].atv == 0)
                    {
                        // The slot is freed once both column edges have stopped, whether or not
                        // the row edges still move. Its LEDs stay in colors until something
                        // overwrites them.
                        raidropInfo[i].AllAtv = 0;
                    }
                }
            }
        }
        #endregion

        #region 彩虹 从左到右
        /// <summary>
        /// Paints one frame from a row table. For each of the Y positions i, rainbowArray row
        /// (i+timer) % Y gives a start strip [row,0] and a strip count [row,1], and LED j*Y+i is
        /// painted for each strip j in that range. timer rises by one per call, so the rows shift
        /// one position each frame. offset advances per painted LED so colors cycle through
        /// RandColors; with a single color, that color is used and offset is left alone.
        /// rainbowArray needs Y rows of two values.
        /// </summary>
        public static void RainbowWRun(uint[,] rainbowArray, Color[] RandColors, ref Color[] colors, int X, int Y, ref int timer, ref int offset)
        {
            uint j, i, row;
            Color c;
            int avColorCnt = RandColors.Length;
            for (i = 0; i < Y; i++)
            {
                row = (uint)((i + timer) % Y);
                for (j = rainbowArray[row, 0]; j < rainbowArray[row, 0] + rainbowArray[row, 1]; j++)
                {
                    if (avColorCnt > 1)
                    {
                        c = RandColors[(offset++) % avColorCnt];
                    }
                    else
                    {
                        c = RandColors[0];
                    }
                    colors[j * Y + i] = c;
                }
            }
            timer++;
        }
        #endregion

        #region 光波 从左到右
        /// <summary>
        /// Lights one LED per position i, on strip rowArray[(timer+i) % rowArray.Length], so the
        /// rowArray sequence traces a shape across the grid that moves one step per call. LEDs are
        /// only written, never cleared, so earlier frames stay lit unless colors is reset between
        /// calls. Colors rotate as in RainbowWRun.
        /// </summary>
        public static void LightWaveRun(uint[] rowArray, Color[] RandColors, ref Color[] colors, int X, int Y, ref int timer, ref int offset)
        {
            Color c;
            uint i, row;
            int avColorCnt = RandColors.Length;
            for (i = 0; i < Y; i++)
            {
                if (avColorCnt > 1)
                {
                    c = RandColors[(offset++) % avColorCnt];
                }
                else
                {
                    c = RandColors[0];
                }
                row = (uint)((timer + i) % rowArray.Length);
                colors[rowArray[row] * Y + i] = c;
            }
            timer++;
        }
        #endregion

        #region 头号玩家（飙车）
        /// <summary>
        /// Moves a ten-LED tail out along the first Y LEDs and back, then copies it to the other
        /// strips; colors needs 6Y entries. Tail LED i gets color minus DECAY_RATE*(10-i) %: with R
        /// 200 and i=5, 200 - 10*5*200/100 = 100. Going out (timer &lt; Y), LED i sits at
        /// timer+i-5, so timer 0 lights LEDs 0..4 at 50..90 %. Coming back, a position p =
        /// timer+i-5 in (Y, 2Y] is folded to 2Y-p. timer wraps at 2Y.
        /// </summary>
        public static void SteadyStreamRun(Color color, ref Color[] colors, int X, int Y, ref int timer)
        {
            uint i, idx;
            if (timer < Y)
            {
                for (i = 0; i < MAX_RUN_LED; i++)
                {
                    // Adding DIFF_LED_NUM and then subtracting MAX_RUN_LED keeps the unsigned idx
                    // from going below zero; positions before LED 0 fail the check and are
                    // skipped.
                    idx = (uint)(timer + i + DIFF_LED_NUM);
                    if (idx >= MAX_RUN_LED) //意思是出界了
                    {
                        idx -= MAX_RUN_LED;
                        if (idx < Y)
                        {
                            colors[idx].A = 0xff;
                            colors[idx].R = (byte)(color.R - DECAY_RATE * (MAX_RUN_LED - i) * color.R / 100);
                            colors[idx].G = (byte)(color.G - DECAY_RATE * (MAX_RUN_LED - i) * color.G / 100);
                            colors[idx].B = (byte)(color.B - DECAY_RATE * (MAX_RUN_LED - i) * color.B / 100);
                        }
                    }
                }
            }
            else
            {
                for (i = 0; i < MAX_RUN_LED; i++)
                {
                    idx = (uint)(timer + i - DIFF_LED_NUM);
                    if ((idx <= 2 * Y) && (idx > Y))
                    {
                        idx = (uint)(2 * Y - idx);
                        colors[idx].A = 0xff;
                        colors[idx].R = (byte)(color.R - DECAY_RATE * (MAX_RUN_LED - i) * color.R / 100);
                        colors[idx].G = (byte)(color.G - DECAY_RATE * (MAX_RUN_LED - i) * color.G / 100);
                        colors[idx].B = (byte)(color.B - DECAY_RATE * (MAX_RUN_LED - i) * color.B / 100);
                    }
                }
            }

            // LED 2Y-1-i repeats LED i, so the second run of Y LEDs shows the first in reverse
            // order.
            for (i = 0; i < Y; i++)
            {
                colors[2 * Y - i - 1] = colors[i];
            }
            // Strips 2 and 4 copy strip 0, and strips 3 and 5 copy strip 1, component by
            // component.
            for (i = 0; i < Y; i++)
            {
                colors[2 * Y + i].A = colors[4 * Y + i].A = colors[i].A;
                colors[2 * Y + i].R = colors[4 * Y + i].R = colors[i].R;
                colors[2 * Y + i].G = colors[4 * Y + i].G = colors[i].G;
                colors[2 * Y + i].B = colors[4 * Y + i].B = colors[i].B;
                colors[3 * Y + i].A = colors[5 * Y + i].A = colors[Y + i].A;
                colors[3 * Y + i].R = colors[5 * Y + i].R = colors[Y + i].R;
                colors[3 * Y + i].G = colors[5 * Y + i].G = colors[Y + i].G;
                colors[3 * Y + i].B = colors[5 * Y + i].B = colors[Y + i].B;
            }
            timer++;
            if (timer >= 2 * Y)
            {
                timer = 0;
            }
        }

        /// <summary>
        /// Same tail timing and brightness as the single-color version, drawn on each of the X
        /// strips with colorArray[j] as the color of strip j, so colorArray needs X entries. Even
        /// strips place position p at j*Y+p, and odd strips count from their far end at
        /// (j+1)*Y-1-p. Nothing is mirrored or copied afterwards.
        /// </summary>
        public static void SteadyStreamRun(Color[] colorArray, ref Color[] colors, int X, int Y, ref int timer)
        {
            uint i, idx;
            if (timer < Y)
            {
                for (i = 0; i < MAX_RUN_LED; i++)
                {
                    idx = (uint)(timer + i + DIFF_LED_NUM);
                    if (idx >= MAX_RUN_LED) //意思是出界了
                    {
                        idx -= MAX_RUN_LED;
                        if (idx < Y)
                        {
                            for (int j = 0; j < X; j++)
                            {
                                if (j % 2 == 0)
                                {
                                    colors[idx + j * Y].A = 0xff;
                                    colors[idx + j * Y].R = (byte)(colorArray[j].R - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].R / 100);
                                    colors[idx + j * Y].G = (byte)(colorArray[j].G - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].G / 100);
                                    colors[idx + j * Y].B = (byte)(colorArray[j].B - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].B / 100);
                                }
                                else
                                {
                                    colors[(j + 1) * Y - 1 - idx].A = 0xff;
                                    colors[(j + 1) * Y - 1 - idx].R = (byte)(colorArray[j].R - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].R / 100);
                                    colors[(j + 1) * Y - 1 - idx].G = (byte)(colorArray[j].G - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].G / 100);
                                    colors[(j + 1) * Y - 1 - idx].B = (byte)(colorArray[j].B - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].B / 100);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                for (i = 0; i < MAX_RUN_LED; i++)
                {
                    idx = (uint)(timer + i - DIFF_LED_NUM);
                    if ((idx <= 2 * Y) && (idx > Y))
                    {
                        idx = (uint)(2 * Y - idx);
                        for (int j = 0; j < X; j++)
                        {
                            if (j % 2 == 0)
                            {
                                colors[idx + j * Y].A = 0xff;
                                colors[idx + j * Y].R = (byte)(colorArray[j].R - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].R / 100);
                                colors[idx + j * Y].G = (byte)(colorArray[j].G - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].G / 100);
                                colors[idx + j * Y].B = (byte)(colorArray[j].B - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].B / 100);
                            }
                            else
                            {
                                colors[(j + 1) * Y - 1 - idx].A = 0xff;
                                colors[(j + 1) * Y - 1 - idx].R = (byte)(colorArray[j].R - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].R / 100);
                                colors[(j + 1) * Y - 1 - idx].G = (byte)(colorArray[j].G - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].G / 100);
                                colors[(j + 1) * Y - 1 - idx].B = (byte)(colorArray[j].B - DECAY_RATE * (MAX_RUN_LED - i) * colorArray[j].B / 100);
                            }
                        }
                    }
                }
            }
            timer++;
            if (timer >= 2 * Y)
            {
                timer = 0;
            }
        }
        #endregion

        #region 烟花
        /// <summary>
        /// Builds a fresh black X*Y frame, with alpha left at 0, and draws either the launch or the
        /// burst on a grid of rows of X LEDs. Flag 0 draws the rising shell: LEDs sendId+i when
        /// sendDirection is 0, or sendId-i when it is 1, for i up to sendOffset. The lead LED is at
        /// full color and each LED behind it is 20 % dimmer, reaching zero five LEDs back. Flag 1
        /// draws the burst around FirstId, with offset as its radius. timer only counts calls; the
        /// caller drives sendOffset and offset.
        /// </summary>
        public static void FireworksRun(Color color, ref Color[] colors, int Flag, int X, int Y, ref int timer, int offset, int sendOffset, int sendDirection, int FirstId, int sendId, int lineId, bool doubleY)
        {
            int idx = 0;
            double weight = 0.0;
            colors = new Color[X * Y];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i].R = 0x00;
                colors[i].G = 0x00;
                colors[i].B = 0x00;
            }
            if (Flag == 0)
            {
                for (int i = 0; i <= sendOffset; i++)
                {
                    if (sendDirection == 0)
                    {
                        idx = sendId + i;
                        // With sendOffset 3, i=3 gets weight 1, i=2 gets 0.8, i=1 gets 0.6 and i=0
                        // gets 0.4. The division is done in double because MAX_FIRES_LED is a
                        // double.
                        weight = 1.0 - (((sendOffset - i) / MAX_FIRES_LED > 1.0) ? 1.0 : (sendOffset - i) / MAX_FIRES_LED);
                    }
                    if (sendDirection == 1)
                    {
                        idx = sendId - i;
                        weight = 1.0 - (((sendOffset - i) / MAX_FIRES_LED > 1.0) ? 1.0 : (sendOffset - i) / MAX_FIRES_LED);
                    }
                    colors[idx].R = (byte)(weight * color.R);
                    colors[idx].G = (byte)(weight * color.G);
                    colors[idx].B = (byte)(weight * color.B);
                }
            }
            if (Flag == 1)
            {
                int rangLen = 3;
                int[] allLedLen = GetAllLedLen(X, rangLen, FirstId, doubleY, lineId);
                // Ray order: 0 left, 1 up, 2 right, 3 down, 4 up-left, 5 up-right, 6 down-right, 7
                // down-left, where up is a smaller index, stepping by 1, X or X±1. A ray past its
                // GetAllLedLen cap keeps its last id, so that LED is repainted rather than the ray
                // extended.
                int[] idArray = new int[8];
                for (int i = 0; i < offset; i++)
                {
                    if (i < allLedLen[0])
                    {
                        idArray[0] = FirstId - i;
                    }
                    if (i < allLedLen[1])
                    {
                        idArray[1] = FirstId - X * i;
                    }
                    if (i < allLedLen[2])
                    {
                        idArray[2] = FirstId + i;
                    }
                    if (i < allLedLen[3])
                    {
                        idArray[3] = FirstId + X * i;
                    }
                    if (i < allLedLen[4])
                    {
                        idArray[4] = FirstId - X * i - i;
                    }
                    if (i < allLedLen[5])
                    {
                        idArray[5] = FirstId - X * i + i;
                    }
                    if (i < allLedLen[6])
                    {
                        idArray[6] = FirstId + X * i + i;
                    }
                    if (i < allLedLen[7])
                    {
                        idArray[7] = FirstId + X * i - i;
                    }
                    for (int j = 0; j < 8; j++)
                    {
                        // Weight rises toward the rim: i = offset-1 gets 1 and i = 0 gets
                        // 1/offset, so with offset 4 the rings shine at 25, 50, 75 and 100 %.
                        weight = 1.0 - (offset - i - 1) / (offset * 1.0);
                        colors[idArray[j]].R = (byte)(color.R * weight);
                        colors[idArray[j]].G = (byte)(color.G * weight);
                        colors[idArray[j]].B = (byte)(color.B * weight);
                    }
                }
            }
            timer++;
        }

        /// <summary>
        /// Gives the number of LEDs each burst ray may use. Rays 0 and 2 stop at the row's ends:
        /// with X=8 and FirstId 11 (column 3), ray 0 covers 11 down to 8 and ray 2 covers 11..14.
        /// The vertical and diagonal rays use rangLen. In doubleY mode, the downward rays 3, 6 and
        /// 7 get one more LED when lineId is 0, and the upward rays 1, 4 and 5 get one more
        /// otherwise.
        /// </summary>
        private static int[] GetAllLedLen(int X, int rangLen, int FirstId, bool doubleY, int lineId)
        {
            int[] allLedLen = new int[8];
            if (doubleY)
            {
                if (lineId == 0)
                {
                    allLedLen[0] = FirstId % X + 1;
                    allLedLen[1] = rangLen;
                    allLedLen[2] = X * ((FirstId / X) + 1) - 1 - FirstId;
                    allLedLen[3] = rangLen + 1;
                    allLedLen[4] = rangLen;
                    allLedLen[5] = rangLen;
                    allLedLen[6] = rangLen + 1;
                    allLedLen[7] = rangLen + 1;
                }
                else
                {
                    allLedLen[0] = FirstId % X + 1;
                    allLedLen[1] = rangLen + 1;
                    allLedLen[2] = X * ((FirstId / X) + 1) - 1 - FirstId;
                    allLedLen[3] = rangLen;
                    allLedLen[4] = rangLen + 1;
                    allLedLen[5] = rangLen + 1;
                    allLedLen[6] = rangLen;
                    allLedLen[7] = rangLen;
                }
            }
            else
            {
                allLedLen[0] = FirstId % X + 1;
                allLedLen[1] = rangLen;
                allLedLen[2] = X * ((FirstId / X) + 1) - 1 - FirstId;
                allLedLen[3] = rangLen;
                allLedLen[4] = rangLen;
                allLedLen[5] = rangLen;
                allLedLen[6] = rangLen;
                allLedLen[7] = rangLen;
            }
            return allLedLen;
        }
        #endregion

        #region 跑碰壁
        /// <summary>
        /// Moves a diagonal trail one step per call. The current head FirstId is pushed onto the
        /// runIds queue, and GetOutDirection turns direction if the head sits on the border. The
        /// head then moves on a grid of rows of X LEDs: direction 0 by -(X+1), 1 by -(X-1), 2 by
        /// +(X+1) and 3 by +(X-1). The frame is rebuilt black and each queued id is lit at full
        /// color, so runIds.Length sets the trail length.
        /// </summary>
        public static void CollisionRun(Color color, ref Color[] colors, ref int[] runIds, int X, int Y, int[] outLineId, ref int direction, int directionType, ref int FirstId)
        {
            runIds = GetNewIdArray(runIds, FirstId);
            direction = GetOutDirection(direction, FirstId, X, Y, outLineId);
            if (direction == 0)
            {
                FirstId = FirstId - (X + 1);
            }
            else if (direction == 1)
            {
                FirstId = FirstId - (X - 1);
            }
            else if (direction == 2)
            {
                FirstId = FirstId + (X + 1);
            }
            else if (direction == 3)
            {
                FirstId = FirstId + (X - 1);
            }
            colors = new Color[X * Y];
            int cnt = 0;
            double weight = 0.0;
            // Unfilled queue slots hold 0 and sit at the front while the trail grows. With two or
            // more zeros, those leading entries are skipped, so a queue of [0,0,12,21] lights only
            // 12 and 21.
            foreach (int i in runIds)
            {
                if (i == 0)
                {
                    cnt++;
                }
            }
            if (cnt < 2)
            {
                for (int i = 0; i < runIds.Length; i++)
                {
                    weight = 1.0;
                    colors[runIds[i]].R = (byte)(color.R * weight);
                    colors[runIds[i]].G = (byte)(color.G * weight);
                    colors[runIds[i]].B = (byte)(color.B * weight);
                }
            }
            else
            {
                for (int i = cnt; i < runIds.Length; i++)
                {
                    weight = 1.0;
                    colors[runIds[i]].R = (byte)(color.R * weight);
                    colors[runIds[i]].G = (byte)(color.G * weight);
                    colors[runIds[i]].B = (byte)(color.B * weight);
                }
            }
        }

        /// <summary>
        /// Head-only variant: it moves FirstId first, lights just that LED in a new black frame,
        /// and then picks the next direction from the new position, whereas CollisionRun picks it
        /// from the position before the move.
        /// </summary>
        public static void CollisionRun1(Color color, ref Color[] colors, ref int[] runIds, int X, int Y, int[] outLineId, ref int direction, int directionType, ref int FirstId)
        {
            if (direction == 0)
            {
                FirstId = FirstId - (X + 1);
            }
            else if (direction == 1)
            {
                FirstId = FirstId - (X - 1);
            }
            else if (direction == 2)
            {
                FirstId = FirstId + (X + 1);
            }
            else if (direction == 3)
            {
                FirstId = FirstId + (X - 1);
            }
            colors = new Color[X * Y];
            colors[FirstId].R = color.R;
            colors[FirstId].G = color.G;
            colors[FirstId].B = color.B;
            direction = GetOutDirection(direction, FirstId, X, Y, outLineId);
        }

        /// <summary>
        /// Returns the bounce direction for a head at id, or fromDirection unchanged when id is not
        /// in outLineId. The index of the match decides: entries 0..x-1 are read as the top row and
        /// x..2x-1 as the bottom row, then y-2 left-side ids, then the right-side ids. With x=8 and
        /// y=5, indices 16..18 are the left side and 19 on are the right side. Corners send the
        /// head back diagonally inward. The top and bottom edges flip the vertical part of the
        /// motion, and the sides flip the horizontal part. If id appears more than once, the last
        /// match wins.
        /// </summary>
        public static int GetOutDirection(int fromDirection, int id, int x, int y, int[] outLineId)
        {
            int result = -1;
            bool isEqual = false;
            for (int i = 0; i < outLineId.Length; i++)
            {
                if (outLineId[i] == id)
                {
                    isEqual = true;
                    if (i == 0)
                    {
                        result = 2;
                    }
                    else if (i == x - 1)
                    {
                        result = 3;
                    }
                    else if (i == x)
                    {
                        result = 1;
                    }
                    else if (i == x * 2 - 1)
                    {
                        result = 0;
                    }
                    else if (i > 0 && i < x)
                    {
                        result = fromDirection == 0 ? 3 : 2;
                    }
                    else if (i >= x && i < 2 * x)
                    {
                        result = fromDirection == 2 ? 1 : 0;
                    }
                    else if (i >= x * 2 - 1 && i < x * 2 + y - 2)
                    {
                        result = fromDirection == 0 ? 1 : 2;
                    }
                    // This check is not chained to the ones above, so for right-side indices it is
                    // the one that sets the result.
                    if (i >= x * 2 + y - 2)
                    {
                        result = fromDirection == 2 ? 3 : 0;
                    }
                }
            }
            return isEqual ? result : fromDirection;
        }

        /// <summary>
        /// Shifts the array left by one in place and puts addId at the end, returning the same
        /// array: [a,b,c] with d becomes [b,c,d]. An empty array is returned unchanged.
        /// </summary>
        public static int[] GetNewIdArray(int[] array, int addId)
        {
            int cnt = array.Length;
            for (int i = 0; i < cnt; i++)
            {
                if (i == cnt - 1)
                {
                    array[cnt - 1] = addId;
                }
                else
                {
                    array[i] = array[i + 1];
                }

            }
            return array;
        }
        #endregion

        /// <summary>
        /// Raises SetVirtualLedEffect with the given device; nothing happens when no handler is
        /// attached.
        /// </summary>
        public static void SetVirtualLedEffectEventTriger<T>(this T led, DeviceBase device) where T : ILed
        {
            if (SetVirtualLedEffect != null)
                SetVirtualLedEffect(device);
        }

        /// <summary>
        /// Countdown used by WaitforBootAnimation; it is static, so it is shared by every device
        /// and region.
        /// </summary>
        private static int s_bootAnimationTime = 0;
        /// <summary>
        /// Returns false while a boot animation countdown is running and true once it is over. When
        /// a newly plugged device reports a positive BootAnimationTime, the countdown is loaded and
        /// IsNewPlug is cleared, so it is loaded only once. Each call subtracts interval divided by
        /// the region count, so the calls from all regions together use up one interval. With
        /// interval 100 and 4 regions, each call takes 25, and a time of 1000 lasts 40 calls. led
        /// is expected to also be a DeviceBase.
        /// </summary>
        public static bool WaitforBootAnimation<T>(this T led, int interval) where T : ILed
        {
            DeviceBase device = led as DeviceBase;
            if (device.BootAnimationTime > 0 && device.IsNewPlug)
            {
                s_bootAnimationTime = device.BootAnimationTime;
                device.IsNewPlug = false;
            }
            if (s_bootAnimationTime > 0)
            {
                s_bootAnimationTime -= (interval / led.RegionList.Count);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Current position in CYCLE_COLOR, shared by every caller of ChangeLedColor.
        /// </summary>
        private static int s_cycleColorIndex = 0;
        /// <summary>
        /// Nine colors. Entry 0 is black, and ChangeLedColor returns an empty list for it.
        /// </summary>
        public static Color[] CYCLE_COLOR = {Color.FromArgb(0xff, 0x00, 0x00, 0x00),Color.FromArgb(0xff, 0xff, 0x00, 0x00),Color.FromArgb(0xff, 0xff, 0xff, 0x00),
                                                Color.FromArgb(0xff,0xa7,0xf4,0x32),Color.FromArgb(0xff,0x00,0xff,0x00),Color.FromArgb(0xff,0x00,0xff,0xff),
                                                Color.FromArgb(0xff,0x00,0x00,0xff),Color.FromArgb(0xff,0xff,0x00,0xff),Color.FromArgb(0xff,0x80,0xff,0xff)};
        /// <summary>
        /// Steps the shared color index forward (dir 0) or back (dir 1) and returns the chosen
        /// color as R, G, B bytes, or an empty list at index 0. With cycle 0 the index wraps:
        /// forward from 8 gives 0, while backward from 1 gives 8 and from 0 gives 7, so stepping
        /// backward never lands on 0. With cycle 1 it clamps to 0..8. Other dir values leave the
        /// index as it is, and other cycle values return an empty list.
        /// </summary>
        public static List<byte> ChangeLedColor<T>(this T led, byte dir, byte cycle) where T : ILed
        {
            List<byte> list = new List<byte>();
            if (cycle == 0)
            {
                if (dir == 0)
                {
                    s_cycleColorIndex++;
                    s_cycleColorIndex %= CYCLE_COLOR.Length;
                }
                else if (dir == 1)
                {
                    s_cycleColorIndex--;
                    s_cycleColorIndex = s_cycleColorIndex > 0 ? s_cycleColorIndex : (s_cycleColorIndex + CYCLE_COLOR.Length - 1);
                }
                if (s_cycleColorIndex != 0)
                {
                    list.Add(CYCLE_COLOR[s_cycleColorIndex].R);
                    list.Add(CYCLE_COLOR[s_cycleColorIndex].G);
                    list.Add(CYCLE_COLOR[s_cycleColorIndex].B);
                }
            }
            else if (cycle == 1)
            {
                if (dir == 0)
                {
                    s_cycleColorIndex++;
                    if (s_cycleColorIndex >= (CYCLE_COLOR.Length - 1))
                    {
                        s_cycleColorIndex = CYCLE_COLOR.Length - 1;
                    }
                }
                else if (dir == 1)
                {
                    s_cycleColorIndex--;
                    if (s_cycleColorIndex <= 0)
                    {
                        s_cycleColorIndex = 0;
                    }
                }
                if (s_cycleColorIndex != 0)
                {
                    list.Add(CYCLE_COLOR[s_cycleColorIndex].R);
                    list.Add(CYCLE_COLOR[s_cycleColorIndex].G);
                    list.Add(CYCLE_COLOR[s_cycleColorIndex].B);
                }
            }
            return list;
        }
    }
}
