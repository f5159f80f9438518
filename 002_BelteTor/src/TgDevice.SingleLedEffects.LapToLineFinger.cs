/*
 * Renders the next frame of each single-colour lighting effect for a region of a TgDevice. Each
 * method is called once per tick with the region, its profile parameters and usually the elapsed
 * interval, and writes into region.LedFramMatrix, indexed [row, column] with MatrixX rows and
 * MatrixY columns. State that must survive between ticks lives in region.LedDynamic: timers,
 * offsets, particle lists and first-run flags. The same region must therefore be passed on every
 * call for an animation to progress. Most effects gate frames with a speed-dependent accumulator,
 * and several hand the pixel work to LedInterface routines that fill a flat row-major array, which
 * is copied back with index row * MatrixY + column.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

using System.Threading;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// 单色流光
        /// </summary>
        public virtual bool SingleLedEffectLap(
            DeviceBase device,
            TgLedRegion region,
            ProfileLedParam ledParam,
            int interval)
        {
            // The frame threshold is in the same units as interval: Fast 80, Slow 40, any other
            // level 60. A frame is drawn once the accumulated time reaches it.
            int speedT;
            if (ledParam.Speed == (int)SpeedLevelZ3.Fast)
            {
                speedT = 80;
            }
            else if (ledParam.Speed == (int)SpeedLevelZ3.Slow)
            {
                speedT = 40;
            }
            else
            {
                speedT = 60;
            }

            region.LedDynamic.LedTimer += interval;

            // Below the threshold nothing is drawn, false is returned and LedFramMatrix keeps the
            // previous frame.
            if(region.LedDynamic.LedTimer < speedT)
            {
                return false;
            }
            // Removes whole speedT steps until the timer is below interval, so one frame is drawn
            // per call however far the timer overran, and the timer may end negative. With
            // interval 20, speedT 60 and timer 70, one subtraction leaves 10.
            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= speedT;
            }

            // ledSteps[i] holds the LED index of the tail element i steps behind the head at
            // FirstId, looked up through LapMatrix. Steps past the last lap position clamp to the
            // final entry, and steps with FirstId - i below zero keep the array default 0.
            int[] ledSteps = new int[region.LedDynamic.LapParam.Count];
            for (int i = 0; i < region.LedDynamic.LapParam.Count; i++)
            {
                if (region.LedDynamic.LapParam.FirstId - i >= (region.MatrixX * region.MatrixY))
                {
                    ledSteps[i] = LapMatrix[(region.MatrixX * region.MatrixY) - 1];
                }
                else if ((region.LedDynamic.LapParam.FirstId - i) >= 0)
                {
                    ledSteps[i] = LapMatrix[(region.LedDynamic.LapParam.FirstId - i)];
                }
            }
            
            // ledIndex counts cells in row-major order so it can be compared with the LED indices
            // taken from LapMatrix.
            int ledIndex = 0;
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    // Array.IndexOf returns the first matching tail position, so when several tail
                    // entries map to one LED, the one nearest the head sets its brightness.
                    int tailPosition = Array.IndexOf(ledSteps, ledIndex);
                    if (tailPosition >= 0)
                    {
                        // Brightness drops by a tenth of the colour's red channel per step behind
                        // the head, clamped to 255. With R 200, position 0 gives 220 and position
                        // 4 gives 140. Only red is read, and it is written to all three channels,
                        // so the lap is grey.
                        int level = (int)(region.LedDynamic.LapParam.Colour.R * (11 - tailPosition) / 10.0);
                        byte bt = (byte)(level > 255 ? 255 : level);
                        region.LedFramMatrix[i, j].R =
                            region.LedFramMatrix[i, j].G = region.LedFramMatrix[i, j].B = bt;
                    }
                    else
                    {
                        // Every cell outside the tail is cleared on each frame.
                        region.LedFramMatrix[i, j] = Color.FromRgb((byte)0, (byte)0, (byte)0);
                    }
                    ledIndex += 1;
                }
            }
            // The head advances one lap position per frame and wraps only after MatrixX * MatrixY
            // + Count, so the tail fully leaves the lap before the restart. With 20 cells and
            // Count 5, FirstId runs from 0 to 24.
            region.LedDynamic.LapParam.FirstId += 1;
            if ((region.LedDynamic.LapParam.FirstId) >= (region.MatrixX * region.MatrixY + region.LedDynamic.LapParam.Count))
            {
                region.LedDynamic.LapParam.FirstId = 0;
            }
            return true;
        }

        /// <summary>
        /// 单色波浪
        /// </summary>
        public virtual bool SingleLedEffectRainbowW(DeviceBase device,TgLedRegion region,
            ProfileLedParam ledParam, int interval)
        {
            // ILedTg supplies the device's RainbowArray. The as cast yields null when this object
            // does not implement that interface.
            ILedTg ledTg = this as ILedTg;
            int speedT;
            // Fast scales the added time to two thirds of interval and Slow doubles it. With
            // interval 30, a Fast tick adds 20 and a Slow tick adds 60.
            if (ledParam.Speed == (int)SpeedLevelZ3.Fast)
            {
                speedT = (int)(interval * 2.0 / 3);
            }
            else if (ledParam.Speed == (int)SpeedLevelZ3.Slow)
            {
                speedT = (int)(interval * 4.0 / 2);

            }
            else
            {
                speedT = interval;
            }

            region.LedDynamic.LedTimer += speedT;
            // A frame is made each time the sum passes 100, and the remainder is kept. Adding 60
            // per tick gives 60, 120 (draw, 20 kept), 80, 140 (draw, 40 kept), then 100, which
            // does not draw because the test is strictly greater.
            if(region.LedDynamic.LedTimer > 100)
            {
                region.LedDynamic.LedTimer -= 100;
                Color[] gcbMatrix = new Color[region.MatrixX * region.MatrixY];
                // RainbowWRun fills the flat array and updates Flag and Offset through ref. Those
                // two fields carry the animation from one frame to the next.
                LedInterface.RainbowWRun(
                    ledTg.RainbowArray,
                    region.LedDynamic.RainbowWParam.RandColor,
                    ref gcbMatrix, region.MatrixX, region.MatrixY,
                    ref region.LedDynamic.RainbowWParam.Flag,
                    ref region.LedDynamic.RainbowWParam.Offset);
                // Copies the flat result back, treating it as row-major with MatrixY entries per
                // row.
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = gcbMatrix[i * region.MatrixY + j];
                    }
                }
            }
            // Returns true even on ticks that drew nothing.
            return true; ;
        }

        /// <summary>
        /// Uses the same accumulator scheme as SingleLedEffectRainbowW but with a threshold of 80.
        /// It renders through LedInterface.LightWaveRun with the device's LightWaveArray and the
        /// region's LightWaveParam state.
        /// </summary>
        public virtual bool SingleLedEffectLightWave(DeviceBase device, TgLedRegion region,
            ProfileLedParam ledParam, int interval)
        {
            ILedTg ledTg = this as ILedTg;
            int speedT;
            if (ledParam.Speed == (int)SpeedLevelZ3.Fast)
            {
                speedT = (int)(interval * 2.0 / 3);
            }
            else if (ledParam.Speed == (int)SpeedLevelZ3.Slow)
            {
                speedT = (int)(interval * 4.0 / 2);

            }
            else
            {
                speedT = interval;
            }
            region.LedDynamic.LedTimer += speedT;
            // At normal speed with interval 30, the sum runs 30, 60, then 90, which draws and
            // keeps 10. A frame therefore appears on every third tick.
            if (region.LedDynamic.LedTimer > 80)
            {
                region.LedDynamic.LedTimer -= 80;
                Color[] gcbMatrix = new Color[region.MatrixX * region.MatrixY];
            
                // Flag and Offset of LightWaveParam are passed by ref, so the wave position
                // persists into the next frame.
                LedInterface.LightWaveRun(
                    ledTg.LightWaveArray,
                    region.LedDynamic.LightWaveParam.RandColor,
                    ref gcbMatrix, region.MatrixX, region.MatrixY,
                    ref region.LedDynamic.LightWaveParam.Flag,
                    ref region.LedDynamic.LightWaveParam.Offset);
           
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = gcbMatrix[i * region.MatrixY + j];
                    }
                }
            }
            return true; ;
        }

        /// <summary>
        /// Uses SteadystreamParam.Flag rather than LedTimer as its accumulator, with a threshold of
        /// 70. It always returns true.
        /// </summary>
        public virtual bool SingleLedEffectSteadyStream(DeviceBase device,TgLedRegion region, 
            ProfileLedParam ledParam, int interval)
        {
            int speedT;
            if (ledParam.Speed == (int)SpeedLevelZ3.Fast)
            {
                speedT = (int)(interval * 2.0 / 3);
            }
            else if (ledParam.Speed == (int)SpeedLevelZ3.Slow)
            {
                speedT = (int)(interval * 4.0 / 2);

            }
            else
            {
                speedT = interval;
            }
            region.LedDynamic.SteadystreamParam.Flag += speedT;
            if (region.LedDynamic.SteadystreamParam.Flag > 70)
            {
                region.LedDynamic.SteadystreamParam.Flag -= 70;
                Color[] gcbMatrix = new Color[region.MatrixX * region.MatrixY];
                // Only the colour and the Offset state go to SteadyStreamRun. Offset is passed by
                // ref so the stream position persists, while Flag serves only as the timer.
                LedInterface.SteadyStreamRun(region.LedDynamic.SteadystreamParam.Colour, ref gcbMatrix, (int)region.MatrixX,
                   (int)region.MatrixY, ref region.LedDynamic.SteadystreamParam.Offset);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = gcbMatrix[i * region.MatrixY + j];
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a foreground colour matrix and a background matrix in AudiovisualizerParam, then
        /// hands both, with the band levels, to a device-specific parser. The foreground comes from
        /// the mode that AvsEffect selects and is kept across calls.
        /// </summary>
        public virtual bool SingleLedEffectAudioVisualizer(DeviceBase device,
            TgLedRegion region, ProfileLedParam ledParam, int interval, object obj)
        {
            ILedTg ledTg = this as ILedTg;
            // AvsMode indexes the device's AvsEffect table. Static fills every foreground cell
            // with RandColor and Wave builds a gradient. Any other entry leaves the foreground as
            // the previous call left it.
            if (ledTg.AvsEffect[(int)ledParam.AvsMode] == LedEffectIndex.Static)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] =
                            region.LedDynamic.AudiovisualizerParam.RandColor;
                    }
                }
            }
            else if (ledTg.AvsEffect[(int)ledParam.AvsMode] == LedEffectIndex.Wave)
            {
                // In this branch Slow scales interval by 1.5 rather than doubling it.
                int speedT;
                if (ledParam.Speed == (int)SpeedLevelZ3.Fast)
                {
                    speedT = (int)(interval * 2.0 / 3);
                }
                else if (ledParam.Speed == (int)SpeedLevelZ3.Slow)
                {
                    speedT = (int)(interval * 3.0 / 2);

                }
                else
                {
                    speedT = interval;
                }

                region.LedDynamic.WaveParam.Flag += speedT;
                // A region Flag of 0 or 1 passes 0 as the third argument of GetGradientSingle, and
                // any other value passes 1. WaveLevelList[region.ID] supplies this region's level
                // list.
                if (region.Flag == 1 || region.Flag == 0)
                {
                    // The wave timer, index and colour array are passed by ref, so changes made by
                    // GetGradientSingle carry into the next call.
                    LedInterface.GetGradientSingle(region.MatrixY,
                      ref region.LedDynamic.WaveParam.Flag, 0,
                      ref region.LedDynamic.WaveParam.Idx,
                      ref region.LedDynamic.WaveParam.WaveColors,
                      ledTg.WaveLevelList[region.ID]);

                }
                else
                {
                    LedInterface.GetGradientSingle(region.MatrixY,
                        ref region.LedDynamic.WaveParam.Flag, 1,
                        ref region.LedDynamic.WaveParam.Idx,
                        ref region.LedDynamic.WaveParam.WaveColors,
                        ledTg.WaveLevelList[region.ID]);
                }
                // Each column J takes WaveColors[J] for all of its rows, so the gradient runs
                // across the columns.
                for (int J = 0; J < region.MatrixY; J++)
                {
                    int Index = J;
                    for (int I = 0; I < region.MatrixX; I++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[I, J] =
                            region.LedDynamic.WaveParam.WaveColors[Index];
                    }
                }
            }
            // With the background synced, the frame and the background both become a grey at 30
            // percent of the foreground's red channel; a red of 200 gives 60.
            if (ledParam.IsAvsBgSynced)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j].R =
                            region.LedFramMatrix[i, j].G =
                            region.LedFramMatrix[i, j].B =
                            region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].R =
                            region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].B =
                            region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].G =
                                (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].R * 0.3);
                    }
                }
            }
            else
            {
                // Without syncing, the frame and the background are both black before the parser
                // runs.
                Color gcbColor = Color.FromRgb((byte)0, (byte)0, (byte)0);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i,j] =
                        region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j] = gcbColor;
                    }
                }
            }

            // obj is read as band levels of type double[]. Any other type becomes null through as
            // and is passed on as null.
            if (obj != null)
            {
                var bands = obj as double[];
                // Mouse is tested before keyboard, so a device implementing both interfaces uses
                // the mouse parser. A device implementing neither gets no audio overlay.
                if (this is IMouse)
                {
                    // The parser receives the band levels together with the foreground and
                    // background matrices built above.
                    ParseMouseAudiovisualData(region, bands, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
                else if (this is IKeyboard)
                {
                    ParseKeyboardAudiovisualData(region, bands, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
            }

            // Returns true whether or not band data arrived.
            return true;
        }

        /// <summary>
        /// Turns a captured Bitmap passed in obj into a grey frame. It returns false only when obj
        /// is null, and true whenever obj is present, even if obj is not a Bitmap.
        /// </summary>
        public virtual bool SingleLedEffectEnvironment(DeviceBase device,
            TgLedRegion region, ProfileLedParam ledParam,
            int interval,object obj)
        {
            if (obj != null)
            {
                System.Drawing.Bitmap ssBitmap = obj as System.Drawing.Bitmap;
                if (ssBitmap != null)
                {
                    // The resize runs on a thread that this call does not wait for. The loop below
                    // reads s_bmpCaptureResize as it stands now, which holds the result of an
                    // earlier resize, and draws nothing while that field is null.
                    var thread = new Thread(() =>
                    {
                        // Resizes using MatrixY and MatrixX so that each pixel maps to one LED. A
                        // null result leaves the previous image in place.
                        System.Drawing.Bitmap resizePic = GdiPlus.ResizeImage(ssBitmap, region.MatrixY,
                            region.MatrixX, 0);
                        if (resizePic != null)
                        {
                            s_bmpCaptureResize = resizePic;
                        }
                    });
                    // A background thread does not keep the process alive.
                    thread.IsBackground = true;
                    thread.Start();

                    if (s_bmpCaptureResize != null)
                    {
                        for (int i = 0; i < region.MatrixX; i++)
                        {
                            for (int j = 0; j < region.MatrixY; j++)
                            {
                                // GetPixel takes x first and then y, so column j comes first and
                                // row i second.
                                var pixelColor = s_bmpCaptureResize.GetPixel(j, i);
                                // The weights 0.299, 0.587 and 0.114 give the standard luma. Pure
                                // red 255 gives about 76.
                                double c = pixelColor.R * 0.299 + pixelColor.G * 0.587 + pixelColor.B * 0.114;
                                
                                // The cast truncates, so the grey level is the luma rounded down.
                                region.LedFramMatrix[i, j] = Color.FromRgb((byte)c, (byte)c, (byte)c);
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the gated effects, this one redraws on every call and leaves the timing to
        /// GetGradientSingle through WaterfallParam.Flag.
        /// </summary>
        public virtual bool SingleLedEffectLightWaterfall(DeviceBase device,TgLedRegion region,
            ProfileLedParam ledParam,int interval)
        {
            ILedTg ledTg = this as ILedTg;
            int speedT;

            if (ledParam.Speed == (int)SpeedLevelZ3.Fast)
            {
                speedT = (int)(interval * 2.0 / 3);
            }
            else if (ledParam.Speed == (int)SpeedLevelZ3.Slow)
            {
                speedT = (int)(interval * 4.0 / 2);

            }
            else
            {
                speedT = interval;
            }
            region.LedDynamic.WaterfallParam.Flag += speedT;
            // The direction argument comes from the profile's Flag, not the region's. Values 3, 1
            // and 0 pass 0, and any other value passes 1.
            if (ledParam.Flag == 3 || ledParam.Flag == 1 || ledParam.Flag == 0)
            {
                LedInterface.GetGradientSingle(region.MatrixY,
                      ref region.LedDynamic.WaterfallParam.Flag, 0,
                      ref region.LedDynamic.WaterfallParam.Idx,
                      ref region.LedDynamic.WaterfallParam.WaveColors,
                      ledTg.WaterfalllList[region.ID]);
            }
            else
            {
                LedInterface.GetGradientSingle(region.MatrixY, ref region.LedDynamic.WaterfallParam.Flag, 1,
                    ref region.LedDynamic.WaterfallParam.Idx,
                    ref region.LedDynamic.WaterfallParam.WaveColors,
                    ledTg.WaterfalllList[region.ID]);
            }

            // Each row i takes WaveColors[i] across all of its columns, so this gradient runs down
            // the rows, the opposite axis from the audio visualizer wave.
            for (int i = 0; i < region.MatrixX; i++)
            {
                int index = i;
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] =
                        region.LedDynamic.WaterfallParam.WaveColors[index];
                }
            }
            return true;
        }

        /// <summary>
        /// 雨幕
        /// </summary>
        public virtual bool SingleLedEffectRainScene(DeviceBase device,
            TgLedRegion region, ProfileLedParam ledParam)
        {
            // Counts calls rather than time. step is 2 when Speed is 0 and 4 - Speed otherwise, so
            // Speed 1 draws every third call and Speed 3 draws every call.
            ILedTg ledTg = this as ILedTg;
            region.LedDynamic.LedTimer += 1;
            int step;
            if (ledParam.Speed == 0)
            {
                step = 2;
            }
            else
            {
                step = 4 - ledParam.Speed;
            }

            if (region.LedDynamic.LedTimer >= step)
            {
                region.LedDynamic.LedTimer = 0;
            }
            else
            {
                return false;
            }

            // Iterates over a copy so that drops can be added to and removed from StarlitParams
            // inside the loop.
            foreach (LedStarlitParam element in new List<LedStarlitParam>(region.LedDynamic.StarlitParams))
            {
                // While a drop is fading (Step 1), it adds a drop one row lower on each tick until
                // the last row is reached, which leaves a falling trail.
                if (element.Step == 1)
                {
                    if (element.Row < region.MatrixX - 1)
                    {
                        LedStarlitParam param = new LedStarlitParam(element.Row + 1, element.Col,
                          element.Interval, element.MaxOpacity, element.Colour);
                       
                        region.LedDynamic.StarlitParams.Add(param);
                    }
                }
                else if (element.Step == -1)
                {
                    // Drops marked -1 on the previous tick are removed here, one tick after their
                    // fade ended.
                    region.LedDynamic.StarlitParams.Remove(element);
                }
            }

            // One new drop is added at row 0, in a random column, on each tick while the list
            // holds fewer than three drops per cell.
            if (region.LedDynamic.StarlitParams.Count <
                region.MatrixY * region.MatrixX * 3)
            {
                Random random = new Random();
                int row = 0;
                int col = random.Next(0, 10000) % region.MatrixY;
                double interval = 0.3;
                // Random.Next excludes its upper bound, so the peak opacity lies between 128/255
                // and 254/255, scaled by 0.95.
                double maxOpacity = random.Next(128, 255) / 255.0 * 0.95;
                LedStarlitParam param =
                    new LedStarlitParam(row, col, interval, maxOpacity, ledTg.LedColor[region.ID]);
                region.LedDynamic.StarlitParams.Add(param);
            }

            // Drops are drawn before their opacity is updated, so each frame shows the value from
            // the previous step. Cells without a drop are never cleared here and keep their last
            // colour.
            foreach (LedStarlitParam element in region.LedDynamic.StarlitParams)
            {
                region.LedFramMatrix[element.Row, element.Col].R =
                (byte)(element.Colour.R * element.Opacity);
                region.LedFramMatrix[element.Row, element.Col].G =
                  (byte)(element.Colour.G * element.Opacity);
                region.LedFramMatrix[element.Row, element.Col].B =
                  (byte)(element.Colour.B * element.Opacity);
                if (element.Step == 0)
                {
                    element.Opacity += element.Interval;
                    // A drop brightens by Interval per tick and jumps to MaxOpacity once it passes
                    // two thirds of that value. With Interval 0.3 and MaxOpacity 0.9, the
                    // threshold is 0.6.
                    if (element.Opacity >= element.MaxOpacity / 1.5)
                    {
                        element.Opacity = element.MaxOpacity;
                        element.Step = 1;
                    }
                }
                else if (element.Step == 1)
                {
                    // Fading runs at twice the rise rate. From 0.9 with Interval 0.3 the opacity
                    // goes to 0.3, then below zero, where it clamps to 0 and moves to Step 2.
                    element.Opacity -= element.Interval * 2;
                    if (element.Opacity <= 0)
                    {
                        element.Opacity = 0;
                        element.Step = 2;
                    }
                }
                else if (element.Step == 2)
                {
                    // Step 2 lasts one tick and then marks the drop for removal.
                    element.Step = -1;
                }
            }
            return true;
        }

        public virtual bool SingleLedEffectScan(DeviceBase device,
            TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // A LedTimer of 0 marks the first run. FirstId restarts at 0 and the timer is set to 1
            // so this reset does not repeat.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.ScanParam.FirstId = 0;
                region.LedDynamic.LedTimer += 1;
            }

            int speedT;
            // Uses the same thresholds as the lap effect, but accumulates in ScanParam.Flag.
            if (ledParam.Speed == (int)SpeedLevelZ3.Fast)
            {
                speedT = 80;
            }
            else if (ledParam.Speed == (int)SpeedLevelZ3.Slow)
            {
                speedT = 40;
            }
            else
            {
                speedT = 60;
            }
            region.LedDynamic.ScanParam.Flag += interval;
             if (region.LedDynamic.ScanParam.Flag < speedT)
            {
                return false;
            }
            while (region.LedDynamic.ScanParam.Flag >= interval)
            {
                region.LedDynamic.ScanParam.Flag -= speedT;
            }

            // num is the forward limit for FirstId. With MatrixX 4 and MatrixY 6, the band moves
            // forward until FirstId reaches 10.
            int num = region.MatrixX + region.MatrixY;
            if (region.LedDynamic.ScanParam.IsBackward == true)
            {

                // Rows are written mirrored at MatrixX - i - 1, so loop row i lands at the
                // opposite end of the frame.
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        // The lit band is a diagonal: bandOffset is how far FirstId is past the
                        // cell's row + column. Only bandOffset values 0 to MatrixX - 1 are lit.
                        int bandOffset = region.LedDynamic.ScanParam.FirstId - j - i;
                        if (bandOffset >= 0 && bandOffset < region.MatrixX)
                        {
                            System.Windows.Media.Color colour = region.LedDynamic.ScanParam.SingleColor;
                            // On the backward pass brightness rises with bandOffset. For example,
                            // with MatrixX 4 and bandOffset 3, R is 3/4 of the colour.
                            int channel = (colour.R) * (bandOffset) / region.MatrixX;
                            region.LedFramMatrix[(region.MatrixX - i - 1), j].R = (byte)(channel > 255 ? 255 : channel);
                            channel = (colour.G) * (bandOffset) / region.MatrixX;
                            region.LedFramMatrix[(region.MatrixX - i - 1), j].G = (byte)(channel > 255 ? 255 : channel);
                            channel = (colour.B) * (bandOffset) / region.MatrixX;
                            region.LedFramMatrix[(region.MatrixX - i - 1), j].B = (byte)(channel > 255 ? 255 : channel);

                        }
                        else
                        {
                            region.LedFramMatrix[(region.MatrixX - i - 1), j] = Color.FromRgb((byte)0, (byte)0, (byte)0);
                        }

                    }
                }

                // The backward pass runs FirstId down to -1 and draws that frame with nothing lit.
                // It then turns forward and steps to 0.
                if (region.LedDynamic.ScanParam.FirstId < 0)
                {
                    region.LedDynamic.ScanParam.IsBackward = false;
                    region.LedDynamic.ScanParam.FirstId += 1;
                }
                else
                {
                    region.LedDynamic.ScanParam.FirstId -= 1;
                }
            }
            else
            {

                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        int bandOffset = region.LedDynamic.ScanParam.FirstId - j - i;
                        if (bandOffset >= 0 && bandOffset < region.MatrixX)
                        {
                            System.Windows.Media.Color colour = region.LedDynamic.ScanParam.SingleColor;
                            // On the forward pass brightness falls with bandOffset. With MatrixX 4,
                            // bandOffset 0 is full colour and bandOffset 3 is a quarter.
                            int channel = (colour.R) * (region.MatrixX - bandOffset) / region.MatrixX;
                            region.LedFramMatrix[(region.MatrixX - i - 1), j].R = (byte)(channel > 255 ? 255 : channel);
                            channel = (colour.G) * (region.MatrixX - bandOffset) / region.MatrixX;
                            region.LedFramMatrix[(region.MatrixX - i - 1), j].G = (byte)(channel > 255 ? 255 : channel);
                            channel = (colour.B) * (region.MatrixX - bandOffset) / region.MatrixX;
                            region.LedFramMatrix[(region.MatrixX - i - 1), j].B = (byte)(channel > 255 ? 255 : channel);

                        }
                        else
                        {
                            region.LedFramMatrix[(region.MatrixX - i - 1), j] = Color.FromRgb((byte)0, (byte)0, (byte)0);
                        }

                    }
                }

                // The forward pass draws the frame at num, then turns backward and steps to num -
                // 1, so the band sweeps there and back without stopping.
                if (region.LedDynamic.ScanParam.FirstId >= num)
                {
                    region.LedDynamic.ScanParam.IsBackward = true;
                    region.LedDynamic.ScanParam.FirstId -= 1;
                }
                else
                {
                    region.LedDynamic.ScanParam.FirstId += 1;
                }
            }

            return true;
        }

        public virtual bool SingleLedEffectFireworks(DeviceBase device,
            TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Here speedT is a tick divisor rather than a time threshold: Fast 3, normal 2, Slow
            // 1. The launch and the burst advance only when timer is a multiple of it.
            int speedT = 0;
            if (ledParam.Speed == (int)SpeedLevelZ3.Fast)
            {
                speedT = 3;
            }
            else if (ledParam.Speed == (int)SpeedLevelZ3.Slow)
            {
                speedT = 1;
            }
            else
            {
                speedT = 2;
            }

            Random random = new Random();
            Color[] gcbMatrix;
            // Flag 0 means a new firework must be set up. Setup sets Flag to 1, and a finished
            // firework resets it to 0.
            if (region.LedDynamic.FireworksParam.Flag == 0)
            {
                // With an even row count, launch points come in pairs from the middle rows hard -
                // 1 and hard, columns hard + 2 to MatrixY - hard - 3. With MatrixX 6 and MatrixY
                // 22, that gives columns 5 to 16 and 24 entries.
                if (region.MatrixX % 2 == 0)
                {
                    int hard = region.MatrixX / 2;
                    region.LedDynamic.FireworksParam.DoubleY = true;
                    region.LedDynamic.FireworksParam.
                        FirstIdArray = new int[(region.MatrixY - (hard + 2) * 2) * 2];
                    int i = 0;
                    for (int j = 0; j < region.MatrixY - (hard + 2) * 2; j++)
                    {
                        region.LedDynamic.FireworksParam.FirstIdArray[i] =
                            (hard - 1) * region.MatrixY + (hard + 2) + j;
                        region.LedDynamic.FireworksParam.FirstIdArray[i + 1] =
                            hard * region.MatrixY + (hard + 2) + j;
                        i += 2;
                    }
                }
                else
                {
                    // With an odd row count, launch points lie on row hard - 1, starting at column
                    // hard - 1, and there are MatrixY - 2 * hard of them. A single-row region
                    // (hard 0) uses every column of row 0.
                    int hard = region.MatrixX / 2;
                    region.LedDynamic.FireworksParam.DoubleY = false;
                    region.LedDynamic.FireworksParam.
                        FirstIdArray = new int[region.MatrixY - (hard * 2)];
                    int i = 0;
                    for (int j = 0; j < region.MatrixY - (hard) * 2; j++)
                    {
                        region.LedDynamic.FireworksParam.FirstIdArray[i] = hard == 0 ? j :
                            (hard - 1) * region.MatrixY + hard + j - 1;
                        i++;
                    }
                }
                // Picks a random launch point from the list. The list must be non-empty, which in
                // the even case needs MatrixY greater than 2 * (hard + 2).
                int sizeID = random.Next(0, 10000) % region.LedDynamic.FireworksParam.FirstIdArray.Length;
                region.LedDynamic.FireworksParam.FirstId =
                    region.LedDynamic.FireworksParam.FirstIdArray[sizeID];

                // maxOffset is the smaller of the launch column's distances to the left and right
                // edges. FirstId % MatrixY is the column, and MatrixY * (row + 1) - 1 - FirstId
                // equals MatrixY - 1 - column, so column 5 of 22 gives 5.
                region.LedDynamic.FireworksParam.maxOffset =
                region.LedDynamic.FireworksParam.FirstId % region.MatrixY <
                region.MatrixY *
                (region.LedDynamic.FireworksParam.FirstId / region.MatrixY + 1) - 1 -
                region.LedDynamic.FireworksParam.FirstId ?
                region.LedDynamic.FireworksParam.FirstId % region.MatrixY :
                region.MatrixY * (region.LedDynamic.FireworksParam.FirstId / region.MatrixY + 1)
                - 1 - region.LedDynamic.FireworksParam.FirstId;
                // FireFlag 0 starts the launch phase, and Flag 1 keeps this setup from running
                // again.
                region.LedDynamic.FireworksParam.Flag = 1;
                region.LedDynamic.FireworksParam.FireFlag = 0;
                // WaitTime counts the pause after the burst, in steps of five timer ticks.
                region.LedDynamic.FireworksParam.WaitTime = 10;
                // LineId is 1 when the launch point lies in the second half of the flat cell
                // range, and 0 otherwise.
                if (region.LedDynamic.FireworksParam.FirstId >
                  ((region.MatrixY * region.MatrixX) / 2) - 1)
                {
                    region.LedDynamic.FireworksParam.LineId = 1;
                }
                else
                {
                    region.LedDynamic.FireworksParam.LineId = 0;
                }
                random = new Random();
                // A random direction chooses where the launch starts. Direction 0 starts at the
                // beginning of the launch row, so MaxSendOffset is the column. Direction 1 starts
                // at the end of the row, so MaxSendOffset is MatrixY - 1 - column.
                int dic = random.Next(0, 10000) % 2;
                switch (dic)
                {
                    case 0:
                        region.LedDynamic.FireworksParam.SendId =
                            (region.LedDynamic.FireworksParam.FirstId / region.MatrixY) * region.MatrixY;
                        region.LedDynamic.FireworksParam.MaxSendOffset =
                            region.LedDynamic.FireworksParam.FirstId - region.LedDynamic.FireworksParam.SendId;
                        break;
                    default:
                        region.LedDynamic.FireworksParam.SendId =
                            (region.LedDynamic.FireworksParam.FirstId / region.MatrixY + 1) * region.MatrixY - 1;
                        region.LedDynamic.FireworksParam.MaxSendOffset =
                            region.LedDynamic.FireworksParam.SendId - region.LedDynamic.FireworksParam.FirstId;
                        break;
                }
                region.LedDynamic.FireworksParam.SendDirection = dic;
                // The launch and the burst are drawn in full white.
                region.LedDynamic.FireworksParam.SingleColor =
                    Color.FromArgb(255, 255, 255, 255);
            }
            gcbMatrix = new Color[region.MatrixX * region.MatrixY];
            if (region.LedDynamic.FireworksParam.Flag < 2)
            {
                // FireworksRun draws from the current launch and burst offsets and advances timer
                // through ref. Its output is copied back row-major.
                LedInterface.FireworksRun(region.LedDynamic.FireworksParam.SingleColor,
                 ref gcbMatrix, region.LedDynamic.FireworksParam.FireFlag,
                  region.MatrixY, region.MatrixX,
                  ref region.LedDynamic.FireworksParam.timer, region.LedDynamic.FireworksParam.Offset,
                  region.LedDynamic.FireworksParam.SendOffset,
                  region.LedDynamic.FireworksParam.SendDirection,
                  region.LedDynamic.FireworksParam.FirstId,
                  region.LedDynamic.FireworksParam.SendId,
                  region.LedDynamic.FireworksParam.LineId,
                  region.LedDynamic.FireworksParam.DoubleY);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] =
                            gcbMatrix[i * region.MatrixY + j];
                    }
                }
            }
            // The launch moves one cell each time timer is a multiple of speedT. Once SendOffset
            // reaches MaxSendOffset, FireFlag becomes 1.
            if (region.LedDynamic.FireworksParam.SendOffset <=
              region.LedDynamic.FireworksParam.MaxSendOffset - 1)
            {
                if ((region.LedDynamic.FireworksParam.timer % (speedT)) == 0)
                {
                    region.LedDynamic.FireworksParam.SendOffset += 1;
                }
            }
            else
            {
                region.LedDynamic.FireworksParam.FireFlag = 1;
            }
            // The burst grows only after the launch time of (SendOffset + 1) * speedT ticks has
            // passed, and FireFlag becomes 2 once Offset exceeds maxOffset. This check runs after
            // the launch check, so within one call 2 overrides 1.
            if (region.LedDynamic.FireworksParam.Offset <=
                region.LedDynamic.FireworksParam.maxOffset)
            {
                if ((region.LedDynamic.FireworksParam.timer >
                  (region.LedDynamic.FireworksParam.SendOffset + 1) * (speedT)) &&
                  (region.LedDynamic.FireworksParam.timer % (speedT) == 0))
                {
                    region.LedDynamic.FireworksParam.Offset += 1;
                }
            }
            else
            {
                region.LedDynamic.FireworksParam.FireFlag = 2;
            }
            // In the end phase this method also increments timer. Each time timer lands on a
            // multiple of 5, WaitTime drops by one, and at zero the parameters are replaced so
            // that the next call sets up a new firework.
            if (region.LedDynamic.FireworksParam.FireFlag ==
              (int)TgFireFlag.FIREFLAG_FIREWORKS_END)
            {
                region.LedDynamic.FireworksParam.timer++;
                if ((region.LedDynamic.FireworksParam.timer % 5) == 0)
                {
                    region.LedDynamic.FireworksParam.WaitTime--;
                    if (region.LedDynamic.FireworksParam.WaitTime == 0)
                    {
                        region.LedDynamic.FireworksParam =
                          new LedFireworksParam();

                        region.LedDynamic.FireworksParam.Flag = 0;
                    }
                }
            }
            return true;
        }

        public virtual bool SingleLedEffectCollision(DeviceBase device,
            TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Thresholds are 100 for Fast, 40 for Slow and 80 otherwise, in interval units. Gating
            // and draining work as in the lap effect.
            int speedT;
            if (ledParam.Speed == (int)SpeedLevelZ3.Fast)
            {
                speedT = 100;

            }
            else if (ledParam.Speed == (int)SpeedLevelZ3.Slow)
            {
                speedT = 40;

            }
            else
            {
                speedT = 80;

            }
            region.LedDynamic.LedTimer += interval;

            if (region.LedDynamic.LedTimer < speedT)
            {
                return false;
            }

            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= speedT;
            }

            if (region.LedDynamic.CollisionParam.Flag == 0)
            {
                // Setup picks a random start cell anywhere in the region.
                Random random = new Random();
                region.LedDynamic.CollisionParam.FirstId = random.Next(0, 10000) % (region.MatrixY * region.MatrixX);
                // OutLineArray lists the border cells: the top row at 0 to MatrixY - 1, the bottom
                // row at MatrixY to 2 * MatrixY - 1, then the side cells of the inner rows. With
                // MatrixX 4 and MatrixY 6, entries 0-5 are cells 0-5, 6-11 are cells 18-23, 12-13
                // are cells 6 and 12, and 14-15 are cells 11 and 17.
                region.LedDynamic.CollisionParam.OutLineArray = new int[2 * (region.MatrixY +
           region.MatrixX - 2)];
                region.LedDynamic.CollisionParam.RunLedIds = new int[MAX_COLL_RUN_LED];
                // The moving cells are drawn in full white.
                region.LedDynamic.CollisionParam.Colour = Color.FromArgb(255, 255, 255, 255);

                int j = 0;
                for (int col = 0; col < region.MatrixY; col++)
                {
                    region.LedDynamic.CollisionParam.OutLineArray[col] = col;
                    region.LedDynamic.CollisionParam.OutLineArray
                        [col + region.MatrixY] = region.MatrixY * (region.MatrixX - 1) + col;
                    // Adding 2 per column leaves j at 2 * MatrixY, the index of the first side
                    // entry.
                    j += 2;
                }
                for (int k = 1; k < region.MatrixX - 1; k++)
                {
                    region.LedDynamic.CollisionParam.OutLineArray[j] = (k) * region.MatrixY;
                    region.LedDynamic.CollisionParam.OutLineArray[j + region.MatrixX - 2] =
                      (k + 1) * region.MatrixY - 1;
                    j++;
                }

                bool bFlag = false;
                // For a border start cell, its position in OutLineArray picks the direction:
                // top-left corner TOP, top-right BOTTOM, bottom-left LEFT, bottom-right RIGHT.
                // Entries 2 * MatrixY to 2 * MatrixY + 3 pick LEFT or TOP at random, and later
                // entries pick RIGHT or BOTTOM. Other top and bottom row cells set no direction
                // here.
                for (int i = 0; i < region.LedDynamic.CollisionParam.OutLineArray.Length; i++)
                {
                    if (region.LedDynamic.CollisionParam.FirstId ==
                      region.LedDynamic.CollisionParam.OutLineArray[i])
                    {
                        bFlag = true;
                        if (i == 0)
                        {
                            region.LedDynamic.CollisionParam.RunDirection = (int)(TgDirection.TOP);
                        }
                        if (i == region.MatrixY - 1)
                        {
                            region.LedDynamic.CollisionParam.RunDirection = (int)(TgDirection.BOTTOM);
                        }
                        if (i == region.MatrixY)
                        {
                            region.LedDynamic.CollisionParam.RunDirection = (int)(TgDirection.LEFT);
                        }
                        if (i == region.MatrixY * 2 - 1)
                        {
                            region.LedDynamic.CollisionParam.RunDirection = (int)(TgDirection.RIGHT);
                        }
                        if (i > region.MatrixY * 2 - 1 && i < region.MatrixY * 2 + 4)
                        {
                            random = new Random();
                            if ((random.Next(0, 10000) % 2) == 0)
                            {
                                region.LedDynamic.CollisionParam.RunDirection = (int)(TgDirection.LEFT);
                            }
                            else
                            {
                                region.LedDynamic.CollisionParam.RunDirection = (int)(TgDirection.TOP);
                            }
                        }
                        if (i >= region.MatrixY * 2 + 4)
                        {
                            random = new Random();
                            if ((random.Next(0, 10000) % 2) == 0)
                            {
                                region.LedDynamic.CollisionParam.RunDirection = (int)(TgDirection.RIGHT);
                            }
                            else
                            {
                                region.LedDynamic.CollisionParam.RunDirection = (int)(TgDirection.BOTTOM);
                            }
                        }

                    }
                }
                // An interior start cell gets one of four directions at random. BOTTOM and LEFT
                // set RunDirectionType to 0, and the others set it to 1.
                if (bFlag == false)
                {
                    random = new Random();
                    region.LedDynamic.CollisionParam.RunDirection = random.Next(0, 10000) % 4;
                    if (region.LedDynamic.CollisionParam.RunDirection
                      == (int)(TgDirection.BOTTOM) ||
                      region.LedDynamic.CollisionParam.RunDirection ==
                      (int)(TgDirection.LEFT))
                    {
                        region.LedDynamic.CollisionParam.RunDirectionType = 0;

                    }
                    else
                    {
                        region.LedDynamic.CollisionParam.RunDirectionType = 1;

                    }
                }
                // Flag 1 keeps this setup from running again.
                region.LedDynamic.CollisionParam.Flag = 1;
            }

            Color[] gcbMatrix = new Color[region.MatrixX * region.MatrixY];
            // CollisionRun receives the moving cells, the direction and the current cell by ref,
            // so the motion state carries over to the next frame.
            LedInterface.CollisionRun(region.LedDynamic.CollisionParam.Colour, ref gcbMatrix,
           ref region.LedDynamic.CollisionParam.RunLedIds, region.MatrixY,
           region.MatrixX, region.LedDynamic.CollisionParam.OutLineArray,
           ref region.LedDynamic.CollisionParam.RunDirection,
           region.LedDynamic.CollisionParam.RunDirectionType,
           ref region.LedDynamic.CollisionParam.FirstId);
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = gcbMatrix[i * region.MatrixY + j];
                }
            }

            return true;
        }

        public virtual bool SingleLedEffectLineFinger(DeviceBase device,
            TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Thresholds are 80 for Fast, VA1 for Slow and 60 otherwise, gated as in the lap
            // effect.
            int speedT = 0;
            if (ledParam.Speed == (int)SpeedLevelZ3.Fast)
            {
                speedT = 80;
            }
            else if (ledParam.Speed == (int)SpeedLevelZ3.Slow)
            {
                speedT = VA1;
            }
            else
            {
                speedT = 60;
            }
            region.LedDynamic.LedTimer += interval;

            if (region.LedDynamic.LedTimer < speedT)
            {
                return false;
            }

            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= speedT;
            }

            int i = 0;
            // ReactiveParams is walked together with a flat row-major cell index i, so entry i
            // describes cell i.
            foreach (LedReactiveParam item in region.LedDynamic.ReactiveParams)
            {
                // Step 0 marks a fresh press. Setting it to -1 consumes the press so that it
                // starts exactly one ripple.
                if (item.Step == 0)
                {
                    item.Step = -1;

                    // cellsToLeft counts the pressed cell and the cells to its left in the same
                    // row, and cellsToRight counts the cells to its right. With MatrixY 6 and i 8
                    // (column 2), cells 8, 7 and 6 get Offset 0, 1 and 2, and cells 8 to 11 get 0
                    // to 3. The pressed cell is written twice with the same values.
                    int cellsToLeft = i % region.MatrixY + 1;
                    int cellsToRight = region.MatrixY - i % region.MatrixY - 1;

                    for (int j = 0; j < cellsToLeft; j++)
                    {
                        region.LedDynamic.LineFingerParams[i - j].Offset = j;
                        region.LedDynamic.LineFingerParams[i - j].ColorId = 0;
                    }
                    for (int k = 0; k <= cellsToRight; k++)
                    {
                        region.LedDynamic.LineFingerParams[i + k].Offset = k;
                        region.LedDynamic.LineFingerParams[i + k].ColorId = 0;
                    }
                }

                i++;
            }

            Color[] gcbMatrix = new Color[region.MatrixX * region.MatrixY];
            int index = 0;
            // LineFingerParams is read in the same row-major order and written to gcbMatrix by
            // position.
            foreach (LedLineFingerParam item in region.LedDynamic.LineFingerParams)
            {
                // Offset is a countdown in frames. When it passes 0, Step becomes 1 and Offset
                // settles at -1, so the pressed cell lights on the same frame and a cell d away
                // lights d frames later.
                if (item.Offset != -1)
                {
                    if (item.Offset == 0)
                    {
                        item.Step = 1;
                    }
                    item.Offset--;
                    item.Offset = item.Offset < -1 ? -1 : item.Offset;
                }
                // A lit cell steps ColorId from 1 to 5 over successive frames. When it would reach
                // 6, the cell goes dark and idle again.
                if (item.Offset == -1 && item.Step == 1)
                {
                    item.ColorId++;
                    if (item.ColorId >= 6)
                    {
                        item.Step = -1;
                        item.Offset = -1;
                        item.ColorId = 0;
                    }
                }

                Color temp = default(Color);
                if (item.ColorId == 0)
                {
                    temp = Colors.Black;
                }
                else
                {
                    // The grey falls from full white in fifths: ColorId 1 gives 255, 2 gives 204,
                    // 3 gives 153, 4 gives 102 and 5 gives 51.
                    temp.R = temp.G = temp.B =
                        (byte)(Colors.White.R *
                        (6 - item.ColorId) / 5d);
                }

                gcbMatrix[index] = temp;

                index++;
            }

            // i is reused here as the row counter for the copy into the frame.
            for (i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = gcbMatrix[i * region.MatrixY + j];
                }
            }

            return true;
        }

      
    }
}
