/*
 * Per-frame animation routines for multi-LED regions: audio visualizer, screen-capture ambient
 * light, waterfall, rain, diagonal scan, fireworks and edge collision. Each method is called once
 * per tick with a region whose LedDynamic object holds that effect's state between calls (timers,
 * accumulators, step counters, random picks). Each method writes colors into the region's
 * LedFramMatrix, indexed [x, y] over MatrixX by MatrixY. A false return means the call exited
 * early without finishing a frame, usually because a speed throttle had not yet elapsed. Several
 * effects use LedDynamic.LedTimer, and the ambient-light effect shares the static
 * s_bmpCaptureResize with a background thread.
 */
using DrawingColor = System.Drawing.Color;
using Color = System.Windows.Media.Color;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Media;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// MP，音频可视化
        /// </summary>
        public virtual bool MultiLedEffectAudioVisualizer(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,
            int interval, object obj)
        {
            // LedTimer 0 marks a fresh start: the static color is taken from profile color 0 and
            // the timer is bumped so it is not picked again. The Neon branch below resets LedTimer
            // to 0 on every frame it advances, so in Neon mode this block runs again after each
            // such frame.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.AudiovisualizerParam.RandColor = GetOneColorByProfile(ledParam, 0);
                region.LedDynamic.LedTimer++;
            }

            // The sub-effect comes from the ILedTg.AvsEffect table indexed by the profile's
            // AvsMode, so this object must implement ILedTg. The chosen sub-effect only fills the
            // foreground MatrixColor; the background and the audio overlay are handled after the
            // branches.
            ILedTg iLed = this as ILedTg;
            if (iLed.AvsEffect[(int)ledParam.AvsMode] == LedEffectIndex.Static)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.AudiovisualizerParam.RandColor;
                    }
                }
            }
            else if (iLed.AvsEffect[(int)ledParam.AvsMode] == LedEffectIndex.Wave)
            {
                int revisedInterval;
                // Speed 1 slows the wave and speed 3 speeds it up. With interval 30, speed 1 adds
                // 20 to the accumulator per call, speed 3 adds 45, and any other speed adds 30.
                if (ledParam.Speed == 1)
                    revisedInterval = (int)(interval * 2 / 3.0);
                else if (ledParam.Speed == 3)
                    revisedInterval = (int)(interval * 3 / 2.0);
                else
                    revisedInterval = interval;

                // WaveParam.Flag is the time accumulator that GetGradient reads and updates by
                // ref, together with Idx and the WaveColors buffer, so the wave's phase carries
                // over between calls.
                region.LedDynamic.WaveParam.Flag += revisedInterval;

                // region.Flag 0 or 1 passes direction argument 0 to GetGradient; any other value
                // passes 1.
                if (region.Flag == 1 || region.Flag == 0)
                {
                    LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 0, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors,
                         iLed.WaveColorTabel[region.ID]);
                }
                else
                {
                    LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 1, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors,
                         iLed.WaveColorTabel[region.ID]);
                }
                // WaveColors is read by the y index, so every LED with the same y coordinate gets
                // the same color across the whole x range.
                for (int i = 0; i < region.MatrixY; i++)
                {
                    int tmpId = i;
                    for (int j = 0; j < region.MatrixX; j++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[j, i] = region.LedDynamic.WaveParam.WaveColors[tmpId];
                    }
                }
            }
            else if (iLed.AvsEffect[(int)ledParam.AvsMode] == LedEffectIndex.Neon)
            {
                // The foreground is filled with the LoopColor computed on an earlier call, so the
                // matrix always shows the previous interpolation step and the new color first
                // appears on the next call.
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.NeonParam.LoopColor;
                    }
                }
                // Only a call whose device argument is this object advances the neon color; calls
                // for other devices reuse the current LoopColor unchanged.
                if (device == this)
                {
                    // Together with the reset block at the top, this runs a two-call cycle: the
                    // timer goes 0→1 there and 1→2 here and returns false; on the next call it
                    // goes 2→3, is reset to 0 and the color advances.
                    region.LedDynamic.LedTimer++;
                    if (region.LedDynamic.LedTimer >= 3)
                    {
                        region.LedDynamic.LedTimer = 0;
                    }
                    else
                    {
                        return false;
                    }
                    // LoopId and its successor both wrap after 9, so LOOP_COLOR is read only at
                    // indexes 0 to 9 and must hold at least ten entries. A LoopId of 10 left by
                    // the step advance below is wrapped here on the following call.
                    int i1 = region.LedDynamic.NeonParam.LoopId + 1;
                    if (region.LedDynamic.NeonParam.LoopId >= 10)
                    {
                        region.LedDynamic.NeonParam.LoopId = 0;
                        i1 = region.LedDynamic.NeonParam.LoopId + 1;
                    }
                    if (i1 >= 10)
                    {
                        i1 = 0;
                    }
                    //当前颜色
                    double startA = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].A;
                    double startR = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].R;
                    double startG = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].G;
                    double startB = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].B;
                    //下一种颜色
                    double endA = MatrixYParam.LOOP_COLOR[i1].A;
                    double endR = MatrixYParam.LOOP_COLOR[i1].R;
                    double endG = MatrixYParam.LOOP_COLOR[i1].G;
                    double endB = MatrixYParam.LOOP_COLOR[i1].B;

                    // Each channel moves linearly from the current loop color to the next one over
                    // LOOP_COLOR_STEP[LoopId] steps. For example, R going from 0 to 255 over 51
                    // steps at Step 10 gives 255 / 51 × 10 + 0 = 50; the else branch handles
                    // falling channels the same way.
                    byte tmpA;
                    if (endA > startA)
                    {
                        tmpA = (byte)((endA - startA) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + startA);
                    }
                    else
                    {
                        tmpA = (byte)(startA - (startA - endA) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }
                    byte tmpR;
                    if (endR > startR)
                    {
                        tmpR = (byte)((endR - startR) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + startR);
                    }
                    else
                    {
                        tmpR = (byte)(startR - (startR - endR) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }
                    byte tmpG;
                    if (endG > startG)
                    {
                        tmpG = (byte)((endG - startG) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + startG);
                    }
                    else
                    {
                        tmpG = (byte)(startG - (startG - endG) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }
                    byte tmpB;
                    if (endB > startB)
                    {
                        tmpB = (byte)((endB - startB) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + startB);
                    }
                    else
                    {
                        tmpB = (byte)(startB - (startB - endB) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }

                    region.LedDynamic.NeonParam.LoopColor = Color.FromArgb(tmpA, tmpR, tmpG, tmpB);
                    // Once Step reaches the step count for this color, the loop moves to the next
                    // color and Step restarts. The increment that follows then makes the next step
                    // 1, so step 0 is used only before the first transition.
                    if (region.LedDynamic.NeonParam.Step >= MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId])
                    {
                        region.LedDynamic.NeonParam.LoopId++;
                        region.LedDynamic.NeonParam.Step = 0;
                    }
                    region.LedDynamic.NeonParam.Step++;
                }
            }

            // With a synced background, each LED's background and frame value is 30% of its
            // foreground color. For example, R 200 becomes 60. Only R, G and B are assigned here,
            // so alpha keeps whatever the matrices already held.
            if (ledParam.IsAvsBgSynced)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j].R = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].R * 0.3);
                        region.LedFramMatrix[i, j].G = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].G * 0.3);
                        region.LedFramMatrix[i, j].B = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].B * 0.3);
                    }
                }
            }
            else
            {
                // Without sync the background and the frame are cleared to opaque black before the
                // audio data is drawn.
                Color noneColor = Color.FromRgb(0, 0, 0);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j] = noneColor;
                    }
                }
            }

            // The payload is taken as a double array, which is null if obj is some other type. It
            // is passed with both color matrices to the mouse or keyboard parser, checked in that
            // order, so an object implementing both gets the mouse handling.
            if (obj != null)
            {
                double[] f = obj as double[];
                if (this is IMouse)
                {
                    ParseMouseAudiovisualData(region, f, region.LedDynamic.AudiovisualizerParam.MatrixColor,
                                              region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
                else if (this is IKeyboard)
                {
                    ParseKeyboardAudiovisualData(region, f, region.LedDynamic.AudiovisualizerParam.MatrixColor,
                                              region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
            }
            // This point is reached on every path except the skipped Neon frames, so a non-Neon
            // call always reports a frame.
            return true;
        }

        /// <summary>
        /// MP，环境光
        /// </summary>
        public virtual bool MultiLedEffectEnvironment(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,
            int interval, object obj)
        {
            // obj is expected to be a captured Bitmap. A non-null obj of another type still
            // returns true but leaves the frame untouched; a null obj returns false.
            if (obj != null)
            {
                Bitmap bmpCapture = obj as Bitmap;
                if (bmpCapture != null)
                {
                    // Each call starts a new background thread that resizes the capture to the
                    // region's size and stores the result in the static s_bmpCaptureResize. The
                    // method does not wait for it.
                    Thread thread = new Thread(() =>
                    {
                        Bitmap dstBmp = GdiPlus.ResizeImage(bmpCapture, region.MatrixY, region.MatrixX, 0);
                        if (dstBmp != null)
                        {
                            s_bmpCaptureResize = dstBmp;
                        }
                    });
                    thread.IsBackground = true;
                    thread.Start();

                    // The field read here is whatever resize finished most recently, normally from
                    // an earlier call, so the LEDs lag the capture by at least one frame and stay
                    // unchanged until the first resize completes. The field is static, so all
                    // regions and devices share it.
                    if (s_bmpCaptureResize != null)
                    {
                        for (int i = 0; i < region.MatrixX; i++)
                        {
                            for (int j = 0; j < region.MatrixY; j++)
                            {
                                // The resized image's x axis runs along the region's y index and
                                // its y axis along the x index, so the pixel is read as (j, i) to
                                // fill LedFramMatrix[i, j].
                                DrawingColor c = s_bmpCaptureResize.GetPixel(j, i);
                                region.LedFramMatrix[i, j] = Color.FromRgb(c.R, c.G, c.B);
                            }
                        }
                    }
                }
                // Any non-null obj reports a frame here, even when no resized image was available
                // yet.
                return true;
            }
            return false;
        }

        /// <summary>
        /// MP, 瀑布
        /// </summary>
        public virtual bool MultiLedEffectWaterfall(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // The gradient colors come from ILedTg.WaterfallColorTabel for this region's ID, so
            // this object must implement ILedTg.
            ILedTg iLed = this as ILedTg;
            int revisedInterval;
            // Unlike the audio wave, speed 3 doubles the step here. With interval 30, speed 1 adds
            // 20, speed 3 adds 60 and other speeds add 30 to the accumulator.
            if (ledParam.Speed == 1)
                revisedInterval = (int)(interval * 2 / 3.0);
            else if (ledParam.Speed == 3)
                revisedInterval = (int)(interval * 4 / 2.0);
            else
                revisedInterval = interval;

            region.LedDynamic.WaterfallParam.Flag += revisedInterval;

            // The direction comes from the profile's Flag, not the region's: values 0, 1 and 3
            // pass direction 0 to GetGradientVertical, and any other value passes 1.
            if (ledParam.Flag == 3 || ledParam.Flag == 1 || ledParam.Flag == 0)
            {
                LedInterface.GetGradientVertical(region.MatrixY, ref region.LedDynamic.WaterfallParam.Flag, 0, ref region.LedDynamic.WaterfallParam.Idx, ref region.LedDynamic.WaterfallParam.WaveColors,
                    iLed.WaterfallColorTabel[region.ID]);
            }
            else
            {
                LedInterface.GetGradientVertical(region.MatrixY, ref region.LedDynamic.WaterfallParam.Flag, 1, ref region.LedDynamic.WaterfallParam.Idx, ref region.LedDynamic.WaterfallParam.WaveColors,
                    iLed.WaterfallColorTabel[region.ID]);
            }

            // WaveColors is read by the x index, so every LED with the same x coordinate shares
            // one color across the y range.
            for (int i = 0; i < region.MatrixX; i++)
            {
                int tmpId = i;
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = region.LedDynamic.WaterfallParam.WaveColors[tmpId];
                }
            }

            return true;
        }

        /// <summary>
        /// MP，雨夜
        /// </summary>
        public virtual bool MultiLedEffectRainScene(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            // LedTimer counts calls, and a frame is drawn once it reaches 4 − Speed: every call at
            // speed 3, every second call at speeds 2 and 0, and every third call at speed 1. Other
            // calls return false.
            region.LedDynamic.LedTimer++;
            int tmpInterval;
            if (ledParam.Speed == 0)
            {
                tmpInterval = 2;
            }
            else
            {
                tmpInterval = 4 - ledParam.Speed;
            }
            if (region.LedDynamic.LedTimer >= tmpInterval)
            {
                region.LedDynamic.LedTimer = 0;
            }
            else
            {
                return false;
            }

            // Iteration runs over a copy so drops can be added and removed from the live list
            // inside the loop.
            foreach (LedStarlitParam starlitParam in new List<LedStarlitParam>(region.LedDynamic.StarlitParams))
            {
                if (starlitParam.Step == 1)
                {
                    // On every tick that a drop spends fading (Step 1), a new drop is added at the
                    // same column one row further along x, unless the drop is already in the last
                    // row. This makes the rain move along the x axis.
                    if (starlitParam.Row < region.MatrixX - 1)
                    {
                        LedStarlitParam newParam = new LedStarlitParam(starlitParam.Row + 1, starlitParam.Col, starlitParam.Interval, starlitParam.MaxOpacity, starlitParam.Colour);
                        region.LedDynamic.StarlitParams.Add(newParam);
                    }
                }
                else if (starlitParam.Step == -1)
                {
                    // Drops marked −1 by the render loop on the previous tick are removed here, so
                    // they are never drawn again.
                    region.LedDynamic.StarlitParams.Remove(starlitParam);
                }
            }

            // While fewer than three drops per LED exist, one new drop is started at x 0 in a
            // random column, rising by 0.3 opacity per tick.
            if (region.LedDynamic.StarlitParams.Count < (region.MatrixY * region.MatrixX * 3))  //设置上层雨滴产生概率
            {
                Random r = new Random();
                int firstId = 0;
                int col = r.Next(0, 10000) % region.MatrixY;
                double interval = 0.3;
                // r.Next's upper bound is exclusive, so this yields 128 to 254 out of 255, scaled
                // by 0.95, which is about 0.48 to 0.95.
                double maxopacity = (r.Next(128, 255) / 255.0) * 0.95;

                Color colour;
                List<Color> colorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (colorList.Count != 0)
                {
                    colour = LedInterface.GetRandColor(colorList.ToArray());
                }
                else
                {
                    colour = LedInterface.GetRandColor();
                }

                region.LedDynamic.StarlitParams.Add(new LedStarlitParam(firstId, col, interval, maxopacity, colour));
            }
            // Each drop's cell gets its color scaled by its current opacity before the state
            // advances. Cells with no drop are never written, so they keep their last value; a
            // drop that fades to 0 writes black and erases itself.
            foreach (LedStarlitParam param in region.LedDynamic.StarlitParams)
            {
                region.LedFramMatrix[param.Row, param.Col].R = (byte)(param.Colour.R * param.Opacity);
                region.LedFramMatrix[param.Row, param.Col].G = (byte)(param.Colour.G * param.Opacity);
                region.LedFramMatrix[param.Row, param.Col].B = (byte)(param.Colour.B * param.Opacity);
                // A rising drop jumps to full MaxOpacity once it passes two thirds of it. For
                // example, with MaxOpacity 0.9 the threshold is 0.6, so an opacity of 0.6 is
                // raised to 0.9 and the drop switches to fading.
                if (param.Step == 0)
                {
                    param.Opacity += param.Interval;
                    if (param.Opacity >= param.MaxOpacity / 1.5)
                    {
                        param.Opacity = param.MaxOpacity;
                        param.Step = 1;
                    }
                }
                else if (param.Step == 1)
                {
                    // Fading runs at twice the rising rate. With Interval 0.3, opacity 0.9 goes to
                    // 0.3 and then would go below 0, so it is clamped to 0 and the drop enters
                    // Step 2.
                    param.Opacity -= param.Interval * 2;
                    if (param.Opacity <= 0)
                    {
                        param.Opacity = 0;
                        param.Step = 2;
                    }
                }
                else if (param.Step == 2)
                {
                    // Step 2 lets the drop be drawn once at opacity 0 before it is marked for
                    // removal on the next tick.
                    param.Step = -1;
                }
            }

            return true;
        }

        /// <summary>
        /// MP，扫
        /// </summary>
        public virtual bool MultiLedEffectScan(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // For Scan, LedTimer only marks the first call, which starts the sweep at FirstId 0.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.ScanParam.FirstId = 0;
                region.LedDynamic.LedTimer++;
            }

            // At the start of each forward sweep, the first profile color becomes the single color
            // if the list has any entries. Otherwise MultiColours is used with a new random offset
            // in [0, MatrixY).
            if (region.LedDynamic.ScanParam.FirstId == 0 && !region.LedDynamic.ScanParam.IsBackward)
            {
                List<Color> colorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (colorList.Count > 0)
                {
                    region.LedDynamic.ScanParam.SingleColor = colorList[0];
                    region.LedDynamic.ScanParam.IsSingleColor = true;
                }
                else
                {
                    region.LedDynamic.ScanParam.IsSingleColor = false;
                }
                Random r = new Random();
                region.LedDynamic.ScanParam.RandOffset = r.Next(0, 10000) % region.MatrixY;
            }

            int tmpInterval;
            // These are minimum times between frames: 80 at speed 1, 40 at speed 3 and 60
            // otherwise, in the same units as interval.
            if (ledParam.Speed == 1)
                tmpInterval = 80;
            else if (ledParam.Speed == 3)
                tmpInterval = 40;
            else
                tmpInterval = 60;

            // Elapsed time builds up in ScanParam.Flag until it reaches the speed's period. For
            // example, with interval 30 and period 40, the first call leaves 30 and returns false;
            // the second reaches 60, draws, and keeps 20 after the loop below subtracts 40.
            region.LedDynamic.ScanParam.Flag += interval;
            if (region.LedDynamic.ScanParam.Flag < tmpInterval)
            {
                return false;
            }
            while (region.LedDynamic.ScanParam.Flag >= interval)
            {
                region.LedDynamic.ScanParam.Flag -= tmpInterval;
            }

            // FirstId is the position of the leading diagonal and moves by one per frame between
            // −1 and MatrixX + MatrixY.
            int maxStep = region.MatrixX + region.MatrixY;
            if (region.LedDynamic.ScanParam.IsBackward)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        // tmpId is how far LED (i, j) lies behind the leading diagonal i + j =
                        // FirstId. Only LEDs whose tmpId is in [0, MatrixX) are lit, which forms a
                        // diagonal band MatrixX wide; all others are set to black. Rows are
                        // written mirrored as MatrixX − i − 1.
                        int tmpId = region.LedDynamic.ScanParam.FirstId - j - i;
                        if (tmpId >= 0 && tmpId < region.MatrixX)
                        {
                            Color color;
                            if (region.LedDynamic.ScanParam.IsSingleColor)
                            {
                                color = region.LedDynamic.ScanParam.SingleColor;
                            }
                            else
                            {
                                // The multi-color index mixes band position, row and the random
                                // offset, and takes it modulo the palette length, so MultiColours
                                // must not be empty.
                                int offset = (tmpId + i * region.MatrixX + region.LedDynamic.ScanParam.RandOffset) % region.LedDynamic.ScanParam.MultiColours.Length;
                                color = region.LedDynamic.ScanParam.MultiColours[offset];
                            }
                            // Going backward, brightness grows with tmpId: with MatrixX 6 and R
                            // 200, tmpId 3 gives 200 × 3 / 6 = 100, and tmpId 0 gives black. The
                            // forward branch uses MatrixX − tmpId instead, so the bright edge is
                            // always at the leading side.
                            int colorTmp = color.R * tmpId / (region.MatrixX);
                            region.LedFramMatrix[region.MatrixX - i - 1, j].R = (byte)(colorTmp > 255 ? 255 : colorTmp);
                            colorTmp = color.G * tmpId / (region.MatrixX);
                            region.LedFramMatrix[region.MatrixX - i - 1, j].G = (byte)(colorTmp > 255 ? 255 : colorTmp);
                            colorTmp = color.B * tmpId / (region.MatrixX);
                            region.LedFramMatrix[region.MatrixX - i - 1, j].B = (byte)(colorTmp > 255 ? 255 : colorTmp);
                        }
                        else
                        {
                            region.LedFramMatrix[region.MatrixX - i - 1, j] = Color.FromRgb(0, 0, 0);
                        }
                    }
                }
                // After FirstId passes below 0, the sweep turns forward again and FirstId returns
                // to 0, which triggers a new color pick on the next frame.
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
                        int tmpId = region.LedDynamic.ScanParam.FirstId - j - i;
                        if (tmpId >= 0 && tmpId < region.MatrixX)
                        {
                            Color color;
                            if (region.LedDynamic.ScanParam.IsSingleColor)
                            {
                                color = region.LedDynamic.ScanParam.SingleColor;
                            }
                            else
                            {
                                int offset = (tmpId + i * region.MatrixX + region.LedDynamic.ScanParam.RandOffset) % region.LedDynamic.ScanParam.MultiColours.Length;
                                color = region.LedDynamic.ScanParam.MultiColours[offset];
                            }
                            int colorTmp = color.R * (region.MatrixX - tmpId) / (region.MatrixX);     //直接赋值colorTmp会有未被反射的颜色
                            region.LedFramMatrix[region.MatrixX - i - 1, j].R = (byte)(colorTmp > 255 ? 255 : colorTmp);
                            colorTmp = color.G * (region.MatrixX - tmpId) / (region.MatrixX);
                            region.LedFramMatrix[region.MatrixX - i - 1, j].G = (byte)(colorTmp > 255 ? 255 : colorTmp);
                            colorTmp = color.B * (region.MatrixX - tmpId) / (region.MatrixX);
                            region.LedFramMatrix[region.MatrixX - i - 1, j].B = (byte)(colorTmp > 255 ? 255 : colorTmp);
                        }
                        else
                        {
                            region.LedFramMatrix[region.MatrixX - i - 1, j] = Color.FromRgb(0, 0, 0);
                        }
                    }
                }
                // Once the diagonal reaches MatrixX + MatrixY, the sweep turns around and runs
                // backward from one less.
                if (region.LedDynamic.ScanParam.FirstId >= maxStep)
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

        /// <summary>
        /// MP，烟火
        /// </summary>
        public virtual bool MultiLedEffectFireworks(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,
            int interval)
        {
            // tmpInterval is the number of timer ticks per launch or burst step: 4 at speed 1, 2
            // at speed 3 and 3 otherwise. Every call draws a frame.
            int tmpInterval = 0;
            if (ledParam.Speed == 1)
            {
                tmpInterval = 4;
            }
            else if (ledParam.Speed == 3)
            {
                tmpInterval = 2;
            }
            else
            {
                tmpInterval = 3;
            }
            Random r = new Random();
            // Flag 0 means a new firework must be set up. Cell ids are row-major linear indexes x
            // × MatrixY + y, the same layout used by the temporary color array below.
            if (region.LedDynamic.FireworksParam.Flag == 0)
            {
                // With an even MatrixX, candidates come from the two middle x rows, stepH − 1 and
                // stepH, skipping stepH + 2 cells at each end of y. For MatrixX 6 and MatrixY 20
                // that gives ids 45–54 and 65–74. MatrixY must exceed 2 × (stepH + 2), or the
                // array size is negative or zero and the pick below throws.
                if (region.MatrixX % 2 == 0)
                {
                    int stepH = region.MatrixX / 2;
                    region.LedDynamic.FireworksParam.DoubleY = true;
                    region.LedDynamic.FireworksParam.FirstIdArray = new int[(region.MatrixY - 2 * (stepH + 2)) * 2];
                    int id = 0;
                    for (int j = 0; j < region.MatrixY - 2 * (stepH + 2); j++)
                    {
                        region.LedDynamic.FireworksParam.FirstIdArray[id] = (stepH - 1) * region.MatrixY + stepH + 2 + j;
                        region.LedDynamic.FireworksParam.FirstIdArray[id + 1] = stepH * region.MatrixY + stepH + 2 + j;
                        id += 2;
                    }
                }
                else
                {
                    // With an odd MatrixX, candidates lie in the single middle row MatrixX / 2.
                    // For MatrixX 5 and MatrixY 20, stepH is 3, giving 14 ids from 42 to 55 (y 2
                    // to 15). MatrixY must exceed 2 × stepH.
                    int stepH = region.MatrixX / 2 + 1;
                    region.LedDynamic.FireworksParam.DoubleY = false;
                    region.LedDynamic.FireworksParam.FirstIdArray = new int[region.MatrixY - 2 * (stepH)];
                    int id = 0;
                    for (int j = 0; j < region.MatrixY - 2 * stepH; j++)
                    {
                        region.LedDynamic.FireworksParam.FirstIdArray[id] = (stepH - 1) * region.MatrixY + stepH + j - 1;
                        id++;
                    }
                }

                int tmpId = r.Next(0, 10000) % region.LedDynamic.FireworksParam.FirstIdArray.Length;
                region.LedDynamic.FireworksParam.FirstId = region.LedDynamic.FireworksParam.FirstIdArray[tmpId];
                // maxOffset is the smaller of the start's distance to the two ends of its row,
                // min(y, MatrixY − 1 − y). For id 45 with MatrixY 20, y is 5, so maxOffset is
                // min(5, 14) = 5.
                region.LedDynamic.FireworksParam.maxOffset = (region.LedDynamic.FireworksParam.FirstId % (region.MatrixY) <
                    (region.MatrixY) * (region.LedDynamic.FireworksParam.FirstId / (region.MatrixY) + 1) - 1 - region.LedDynamic.FireworksParam.FirstId ?
                    region.LedDynamic.FireworksParam.FirstId % (region.MatrixY) :
                    (region.MatrixY) * (region.LedDynamic.FireworksParam.FirstId / (region.MatrixY) + 1) - 1 - region.LedDynamic.FireworksParam.FirstId);

                region.LedDynamic.FireworksParam.Flag = 1;
                region.LedDynamic.FireworksParam.FireFlag = 0;
                region.LedDynamic.FireworksParam.WaitTime = 10;
                // LineId is 1 when the start lies in the second half of the linear index range,
                // for example id 65 of 120 cells, and 0 otherwise.
                if (region.LedDynamic.FireworksParam.FirstId > region.MatrixY * region.MatrixX / 2 - 1)
                {
                    region.LedDynamic.FireworksParam.LineId = 1;
                }
                else
                {
                    region.LedDynamic.FireworksParam.LineId = 0;
                }
                r = new Random();
                // The send point is chosen at random as either the first or the last cell of the
                // start's row. MaxSendOffset is the number of cells between the send point and the
                // start; for id 45 it is 5 or 14.
                int sendTmpId = r.Next(0, 10000) % 2;
                switch (sendTmpId)
                {
                    case 0:
                        region.LedDynamic.FireworksParam.SendId = (region.LedDynamic.FireworksParam.FirstId / region.MatrixY) * region.MatrixY;
                        region.LedDynamic.FireworksParam.MaxSendOffset = region.LedDynamic.FireworksParam.FirstId - region.LedDynamic.FireworksParam.SendId;
                        break;

                    case 1:
                        region.LedDynamic.FireworksParam.SendId = (region.LedDynamic.FireworksParam.FirstId / region.MatrixY + 1) * region.MatrixY - 1;
                        region.LedDynamic.FireworksParam.MaxSendOffset = region.LedDynamic.FireworksParam.SendId - region.LedDynamic.FireworksParam.FirstId;
                        break;
                }
                region.LedDynamic.FireworksParam.SendDirection = sendTmpId;
                region.LedDynamic.FireworksParam.SingleColor = LedInterface.GetRandColor();
            }
            // FireworksRun fills a flat row-major buffer for the current phase and updates timer
            // by ref; the buffer is then copied into the frame. The pacing checks below read timer
            // after that call.
            Color[] tempCorlor = new Color[region.MatrixX * region.MatrixY];
            if (region.LedDynamic.FireworksParam.Flag < 2)
            {
                LedInterface.FireworksRun(region.LedDynamic.FireworksParam.SingleColor, ref tempCorlor, region.LedDynamic.FireworksParam.FireFlag, region.MatrixY, region.MatrixX, ref region.LedDynamic.FireworksParam.timer, region.LedDynamic.FireworksParam.Offset, region.LedDynamic.FireworksParam.SendOffset, region.LedDynamic.FireworksParam.SendDirection, region.LedDynamic.FireworksParam.FirstId, region.LedDynamic.FireworksParam.SendId, region.LedDynamic.FireworksParam.LineId, region.LedDynamic.FireworksParam.DoubleY);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = tempCorlor[i * region.MatrixY + j];
                    }
                }
            }
            // The send phase advances SendOffset by one every tmpInterval ticks until it reaches
            // MaxSendOffset. After that FireFlag 1 switches the rendering to the burst.
            if (region.LedDynamic.FireworksParam.SendOffset <= region.LedDynamic.FireworksParam.MaxSendOffset - 1)
            {
                if (region.LedDynamic.FireworksParam.timer % tmpInterval == 0)
                {
                    region.LedDynamic.FireworksParam.SendOffset += 1;
                }
            }
            else
            {
                region.LedDynamic.FireworksParam.FireFlag = 1;
            }

            // The burst radius Offset grows only after timer passes the point where sending
            // finished, (SendOffset + 1) × tmpInterval. Once it exceeds maxOffset, FireFlag is set
            // to the end state.
            if (region.LedDynamic.FireworksParam.Offset <= region.LedDynamic.FireworksParam.maxOffset)
            {
                if (region.LedDynamic.FireworksParam.timer > (region.LedDynamic.FireworksParam.SendOffset + 1) * tmpInterval && region.LedDynamic.FireworksParam.timer % tmpInterval == 0)
                {
                    region.LedDynamic.FireworksParam.Offset += 1;
                }
            }
            else
            {
                region.LedDynamic.FireworksParam.FireFlag = (int)TgFireFlag.FIREFLAG_FIREWORKS_END;
            }

            // In the end state each call counts timer, and every fifth tick takes one off
            // WaitTime. From 10, this leaves about 50 calls before the parameters are replaced and
            // Flag 0 starts a new firework.
            if (region.LedDynamic.FireworksParam.FireFlag == (int)TgFireFlag.FIREFLAG_FIREWORKS_END)
            {
                region.LedDynamic.FireworksParam.timer++;
                if (region.LedDynamic.FireworksParam.timer % 5 == 0)
                {
                    region.LedDynamic.FireworksParam.WaitTime -= 1;
                    if (region.LedDynamic.FireworksParam.WaitTime == 0)
                    {
                        region.LedDynamic.FireworksParam = new LedFireworksParam();
                        region.LedDynamic.FireworksParam.Flag = 0;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// MP，边光
        /// </summary>
        public virtual bool MultiLedEffectCollision(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,
            int interval)
        {
            // Minimum time between frames: 100 at speed 1, 40 at speed 3 and 80 otherwise.
            int tmpInterval;
            if (ledParam.Speed == 1)
                tmpInterval = 100;
            else if (ledParam.Speed == 3)
                tmpInterval = 40;
            else
                tmpInterval = 80;

            // LedTimer collects elapsed time and the method returns false until one period has
            // passed. The loop then subtracts whole periods while the remainder is at least one
            // interval. For example, with interval 30 and period 80, calls reach 30, 60 and 90,
            // and the third draws and leaves 10.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < tmpInterval)
            {
                return false;
            }
            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= tmpInterval;
            }

            // Flag 0 means setup: a random start cell (row-major linear index), a run buffer of
            // MAX_COLL_RUN_LED ids, a random color and the border table.
            if (region.LedDynamic.CollisionParam.Flag == 0)
            {
                Random r = new Random();
                region.LedDynamic.CollisionParam.FirstId = r.Next(0, 10000) % (region.MatrixY * region.MatrixX);
                // OutLineArray lists all border cells: MatrixY cells of the x = 0 row, then
                // MatrixY cells of the last row, then the inner cells of the first and last
                // columns. For MatrixX 4 and MatrixY 5, that is 0–4, 15–19, 5, 10, 9, 14, or 14
                // entries.
                region.LedDynamic.CollisionParam.OutLineArray = new int[2 * (region.MatrixY + region.MatrixX - 2)];
                region.LedDynamic.CollisionParam.RunLedIds = new int[MAX_COLL_RUN_LED];
                region.LedDynamic.CollisionParam.Colour = LedInterface.GetRandColor();
                int index = 0;
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedDynamic.CollisionParam.OutLineArray[j] = j;
                    region.LedDynamic.CollisionParam.OutLineArray[j + region.MatrixY] = ((region.MatrixY) * (region.MatrixX - 1)) + j;
                    index += 2;
                }
                // Inside cells of the first column fill the slots from 2 × MatrixY upward, and
                // those of the last column fill the slots MatrixX − 2 further on. Both share one
                // running index.
                for (int j = 1; j < region.MatrixX - 1; j++)
                {
                    region.LedDynamic.CollisionParam.OutLineArray[index] = j * (region.MatrixY);
                    region.LedDynamic.CollisionParam.OutLineArray[index + region.MatrixX - 2] = (j + 1) * (region.MatrixY) - 1;
                    index += 1;
                }

                bool tmpSetDirection = false;
                // A start on the border gets its direction from its position in OutLineArray. The
                // four row-end entries map to TOP, BOTTOM, LEFT and RIGHT, and the column entries
                // get a random pair. Other row entries mark the start as found but leave
                // RunDirection and RunDirectionType as they were.
                for (int j = 0; j < region.LedDynamic.CollisionParam.OutLineArray.Length; j++)
                {
                    if (region.LedDynamic.CollisionParam.FirstId == region.LedDynamic.CollisionParam.OutLineArray[j])
                    {
                        tmpSetDirection = true;
                        if (j == 0)
                        {
                            region.LedDynamic.CollisionParam.RunDirection = (int)TgDirection.TOP;
                        }
                        if (j == region.MatrixY - 1)
                        {
                            region.LedDynamic.CollisionParam.RunDirection = (int)TgDirection.BOTTOM;
                        }
                        if (j == region.MatrixY)
                        {
                            region.LedDynamic.CollisionParam.RunDirection = (int)TgDirection.LEFT;
                        }
                        if (j == region.MatrixY * 2 - 1)
                        {
                            region.LedDynamic.CollisionParam.RunDirection = (int)TgDirection.RIGHT;
                        }
                        // Slots from 2 × MatrixY to 2 × MatrixY + 3 choose LEFT or TOP, and every
                        // later slot chooses RIGHT or BOTTOM. The split is a fixed count of four,
                        // not derived from MatrixX.
                        if (j > region.MatrixY * 2 - 1 && j < region.MatrixY * 2 + 4)
                        {
                            r = new Random();
                            if (r.Next(0, 10000) % 2 == 0)
                            {
                                region.LedDynamic.CollisionParam.RunDirection = (int)TgDirection.LEFT;
                            }
                            else
                            {
                                region.LedDynamic.CollisionParam.RunDirection = (int)TgDirection.TOP;
                            }
                        }
                        if (j >= region.MatrixY * 2 + 4)
                        {
                            r = new Random();
                            if (r.Next(0, 10000) % 2 == 0)
                            {
                                region.LedDynamic.CollisionParam.RunDirection = (int)TgDirection.RIGHT;
                            }
                            else
                            {
                                region.LedDynamic.CollisionParam.RunDirection = (int)TgDirection.BOTTOM;
                            }
                        }
                    }
                }
                // A start inside the matrix picks any of the four directions. LEFT and BOTTOM get
                // type 0, and RIGHT and TOP get type 1.
                if (!tmpSetDirection)
                {
                    r = new Random();
                    region.LedDynamic.CollisionParam.RunDirection = r.Next(0, 10000) % 4;
                    if (region.LedDynamic.CollisionParam.RunDirection == (int)TgDirection.BOTTOM || region.LedDynamic.CollisionParam.RunDirection == (int)TgDirection.LEFT)
                    {
                        region.LedDynamic.CollisionParam.RunDirectionType = 0;
                    }
                    else
                    {
                        region.LedDynamic.CollisionParam.RunDirectionType = 1;
                    }
                }
                region.LedDynamic.CollisionParam.Flag = 1;
            }

            // CollisionRun draws into a flat row-major buffer and, through its ref arguments,
            // updates the running LED ids, the direction and the start id. Each call therefore
            // continues the previous motion before the buffer is copied into the frame.
            Color[] tempCorlor = new Color[region.MatrixX * region.MatrixY];
            LedInterface.CollisionRun(region.LedDynamic.CollisionParam.Colour, ref tempCorlor, ref region.LedDynamic.CollisionParam.RunLedIds, region.MatrixY, region.MatrixX, region.LedDynamic.CollisionParam.OutLineArray, ref region.LedDynamic.CollisionParam.RunDirection, region.LedDynamic.CollisionParam.RunDirectionType, ref region.LedDynamic.CollisionParam.FirstId);
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = tempCorlor[i * region.MatrixY + j];
                }
            }

            return true;
        }
    
    }
}
