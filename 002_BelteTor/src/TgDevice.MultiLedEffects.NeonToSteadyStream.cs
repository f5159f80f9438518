/*
 * Per-frame LED effect generators for one matrix region of the device. Each method is called with
 * a region whose LedFramMatrix (MatrixX rows by MatrixY columns) it fills, and whose LedDynamic
 * holds per-effect state that carries over between calls. Several effects seed colours from the
 * profile on a first call, while LedDynamic.LedTimer is 0. Many map Speed 1 or 3 to a slower or
 * faster rate, with any other value using the default. They then gate the frame update on an
 * accumulator crossing a threshold. Several hand the pixel work to LedInterface helpers, which
 * fill a flat row-major buffer (index row * MatrixY + column) that is then copied into the frame.
 * Those helpers get their colour tables through the device cast as ILedTg. False is returned on
 * ticks where an effect skips its timed step or, for the reactive effects, has nothing still
 * animating; otherwise true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace BelteTor
{
    public partial class TgDevice:TgDeviceBase
    {
        #region Led Effect

        /// <summary>
        /// 霓虹灯
        /// </summary>
        public virtual bool MultiLedEffectNeon(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Every call repaints the whole region with the colour stored on the last advancing
            // tick, including calls for other devices and skipped ticks, so the frame stays filled
            // even when false is returned.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = region.LedDynamic.NeonParam.LoopColor;
                }
            }

            // Only calls for this device advance the colour; for any other device the frame is
            // painted with the stored colour and true is returned without touching state.
            if (device == this)
            {
                // LedTimer works as a divider here: it counts 1, 2, 3, and only the third call
                // resets it to 0 and lets the colour advance, so the neon moves one step every
                // third call.
                region.LedDynamic.LedTimer++;
                if (region.LedDynamic.LedTimer >= 3)
                {
                    region.LedDynamic.LedTimer = 0;
                }
                else
                {
                    return false;
                }

                // LoopId walks palette indices 0 to 9 and blends toward the next index, with 9
                // blending into 0. LoopId can be 10 after the previous tick's increment and is
                // wrapped here before any lookup, so LOOP_COLOR needs at least ten entries.
                int nextLoopId = region.LedDynamic.NeonParam.LoopId + 1;
                if (region.LedDynamic.NeonParam.LoopId >= 10)
                {
                    region.LedDynamic.NeonParam.LoopId = 0;
                    nextLoopId = region.LedDynamic.NeonParam.LoopId + 1;
                }
                if (nextLoopId >= 10)
                {
                    nextLoopId = 0;
                }

                // The "dist" values are the colour at LoopId and the "cur" values the colour at
                // the next index; each channel below moves linearly from the first toward the
                // second over LOOP_COLOR_STEP[LoopId] steps.
                double distAlpha = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].A;
                double distR = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].R;
                double distG = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].G;
                double distB = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].B;

                double curAlpha = MatrixYParam.LOOP_COLOR[nextLoopId].A;
                double curR = MatrixYParam.LOOP_COLOR[nextLoopId].R;
                double curG = MatrixYParam.LOOP_COLOR[nextLoopId].G;
                double curB = MatrixYParam.LOOP_COLOR[nextLoopId].B;

                // Each channel is start + (end - start) / stepCount * Step, split into two
                // branches so the difference is non-negative before the byte cast. For example,
                // start R 0, end R 200, 20 steps and Step 5 give 0 + 200 / 20 * 5 = 50, while
                // start 200 and end 0 give 200 - 10 * 5 = 150.
                byte alpha;
                if (curAlpha > distAlpha)
                {
                    alpha = (byte)((curAlpha - distAlpha) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + distAlpha);
                }
                else
                {
                    alpha = (byte)(distAlpha - (distAlpha - curAlpha) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                }
                byte r;
                if (curR > distR)
                {
                    r = (byte)((curR - distR) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + distR);
                }
                else
                {
                    r = (byte)(distR - (distR - curR) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                }
                byte g;
                if (curG > distG)
                {
                    g = (byte)((curG - distG) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + distG);
                }
                else
                {
                    g = (byte)(distG - (distG - curG) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                }
                byte b;
                if (curB > distB)
                {
                    b = (byte)((curB - distB) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + distB);
                }
                else
                {
                    b = (byte)(distB - (distB - curB) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                }
                region.LedDynamic.NeonParam.LoopColor = Color.FromArgb(alpha, r, g, b);

                // When Step reaches the step count the blend for this pair is done and the next
                // pair starts; Step is reset to 0, and the increment below makes the new pair
                // begin at Step 1.
                if (region.LedDynamic.NeonParam.Step >= MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId])
                {
                    region.LedDynamic.NeonParam.LoopId++;
                    region.LedDynamic.NeonParam.Step = 0;
                }
                region.LedDynamic.NeonParam.Step++;
            }

            return true;
        }
        
        /// <summary>
        /// 键盘受离效果
        /// </summary>
        public virtual bool MultiLedEffectKeyboardReactive(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            // The first call only stamps the profile's first colour onto every reactive entry and
            // returns true without painting; LedTimer then stays non-zero, so later calls animate.
            if (region.LedDynamic.LedTimer == 0)
            {
                Color colour = GetOneColorByProfile(ledParam, 0);

                region.LedDynamic.LedTimer++;
                foreach (LedReactiveParam reactiveParam in region.LedDynamic.ReactiveParams)
                {
                    reactiveParam.Colour = colour;
                }
            }
            else
            {
                // Speed sets the opacity lost per frame in the fade-out: 1 gives 0.025, 3 gives
                // 0.07, and any other value 0.05. For example, at 0.07 a fully lit key reaches 0
                // on the 15th frame.
                double interval;
                if (ledParam.Speed == 1)
                {
                    interval = 0.025;
                }
                else if (ledParam.Speed == 3)
                {
                    interval = 0.07;
                }
                else
                {
                    interval = 0.05;
                }


                bool hasEffecting = false;

                int i = 0;
                // ReactiveParams holds one entry per LED in row-major order, so the running index
                // i maps to row i / MatrixY and column i % MatrixY. That is why i is also
                // incremented for skipped entries.
                foreach (LedReactiveParam reactiveParam in region.LedDynamic.ReactiveParams)
                {
                    // Step -1 marks an idle LED and values below -1 a finished one; both are left
                    // unpainted and do not count as active.
                    if (reactiveParam.Step == -1)
                    {
                        i++;
                        continue;
                    }
                    else if (reactiveParam.Step < -1)
                    {
                        i++;
                        continue;
                    }
                    else
                    {
                        hasEffecting = true;
                    }

                    int row = i / region.MatrixY;
                    int col = i % region.MatrixY;

                    // Only R, G and B are scaled by the opacity, so the frame's alpha is kept; the
                    // pixel uses the opacity from before this frame's state update below.
                    region.LedFramMatrix[row, col].R = (byte)(reactiveParam.Colour.R * (float)reactiveParam.Opacity);
                    region.LedFramMatrix[row, col].G = (byte)(reactiveParam.Colour.G * (float)reactiveParam.Opacity);
                    region.LedFramMatrix[row, col].B = (byte)(reactiveParam.Colour.B * (float)reactiveParam.Opacity);


                    // Step state machine: 0 jumps to full opacity and moves to 1; 1 rises toward
                    // and holds at 1.0, and nothing in this method moves it to 2; 2 fades by
                    // interval and moves to 3 at zero; 3 ends at -2, which the check above then
                    // skips.
                    if (reactiveParam.Step == 0)
                    {
                        reactiveParam.Opacity = 1;
                        reactiveParam.Step = 1;
                    }
                    else if (reactiveParam.Step == 1)
                    {
                        reactiveParam.Opacity += 0.5;
                        if (reactiveParam.Opacity >= 1.0)
                        {
                            reactiveParam.Opacity = 1.0;
                        }
                    }
                    else if (reactiveParam.Step == 2)
                    {
                        reactiveParam.Opacity -= interval;
                        if (reactiveParam.Opacity <= 0)
                        {
                            reactiveParam.Opacity = 0;
                            reactiveParam.Step = 3;
                        }
                    }
                    else if (reactiveParam.Step == 3)
                    {
                        reactiveParam.Opacity = 0;
                        reactiveParam.Step = -2;
                    }
                    i++;
                }
                // False is returned once no entry has a Step of 0 or more, so a frame where every
                // key is idle or finished reports that nothing was drawn.
                if (hasEffecting == false)
                {
                    return hasEffecting;
                }
            }

            return true;
        }

        /// <summary>
        /// 鼠标受离效果
        /// </summary>
        public virtual bool MultiLedEffectMouseReactive(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            // Same one-time colour seeding as the keyboard version; ReactiveParams must hold at
            // least one entry, since only index 0 is read below.
            if (region.LedDynamic.LedTimer == 0)
            {
                Color colour = GetOneColorByProfile(ledParam, 0);
                region.LedDynamic.LedTimer++;
                foreach (LedReactiveParam param in region.LedDynamic.ReactiveParams)
                {
                    param.Colour = colour;
                }
            }
            else
            {
                double interval;
                if (ledParam.Speed == 1)
                {
                    interval = 0.025;
                }
                else if (ledParam.Speed == 3)
                {
                    interval = 0.07;
                }
                else
                {
                    interval = 0.05;
                }

                bool hasEffecting = false;

                // Only the first reactive entry is used, and while it is active it paints the
                // whole region uniformly instead of a single LED.
                LedReactiveParam reactiveParam = region.LedDynamic.ReactiveParams[0];

                // Step > -1 covers states 0 to 3. The state machine below matches the keyboard
                // version and ends at -2, after which the region is no longer painted and false is
                // returned.
                if (reactiveParam.Step > -1)
                {
                    hasEffecting = true;

                    int row = region.MatrixX;
                    int col = region.MatrixY;

                    for (int i = 0; i < row; i++)
                    {
                        for (int j = 0; j < col; j++)
                        {

                            region.LedFramMatrix[i, j].R = (byte)(reactiveParam.Colour.R * (float)reactiveParam.Opacity);
                            region.LedFramMatrix[i, j].G = (byte)(reactiveParam.Colour.G * (float)reactiveParam.Opacity);
                            region.LedFramMatrix[i, j].B = (byte)(reactiveParam.Colour.B * (float)reactiveParam.Opacity);
                        }
                    }

                    if (reactiveParam.Step == 0)
                    {
                        reactiveParam.Opacity = 1;
                        reactiveParam.Step = 1;
                    }
                    else if (reactiveParam.Step == 1)
                    {
                        reactiveParam.Opacity += 0.5;
                        if (reactiveParam.Opacity >= 1.0)
                        {
                            reactiveParam.Opacity = 1.0;
                        }
                    }
                    else if (reactiveParam.Step == 2)
                    {
                        reactiveParam.Opacity -= interval;
                        if (reactiveParam.Opacity <= 0)
                        {
                            reactiveParam.Opacity = 0;
                            reactiveParam.Step = 3;
                        }
                    }
                    else if (reactiveParam.Step == 3)
                    {
                        reactiveParam.Opacity = 0;
                        reactiveParam.Step = -2;
                    }
                }

                if (hasEffecting == false)
                {
                    return false;
                }
            }

            return true;
        }

        public virtual bool MultiLedEffectWave(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // The device must implement ILedTg, because the cast result is used without a null
            // check to reach WaveColorTabel.
            ILedTg ledTg = this as ILedTg;

            // Velocity scales interval by Speed: speed 1 gives two thirds (truncated), speed 3
            // twice, and others interval itself. For example, interval 30 gives 20, 60 or 30. The
            // sum accumulates in WaveParam.Flag, which GetGradient receives by ref along with Idx
            // and WaveColors.
            int wavMoveVelocity;
            if (ledParam.Speed == 1)
            {
                wavMoveVelocity = (int)(interval * 2 / 3.0);
            }
            else if (ledParam.Speed == 3)
            {
                wavMoveVelocity = (int)(interval * 4 / 2.0);
            }
            else
            {
                wavMoveVelocity = interval;
            }
            region.LedDynamic.WaveParam.Flag += wavMoveVelocity;

            // Regions with Flag 0 or 1 pass 0 as the third gradient argument and all others pass
            // 1; the colour table row is chosen by region ID.
            if (region.Flag == 1 || region.Flag == 0)
            {
                LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 0, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, ledTg.WaveColorTabel[region.ID]);
            }
            else
            {
                LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 1, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, ledTg.WaveColorTabel[region.ID]);
            }

            // Each column j takes WaveColors[j] in every row, so WaveColors needs at least MatrixY
            // entries and the gradient varies along columns only.
            for (int j = 0; j < region.MatrixY; j++)
            {
                int id = j;
                for (int i = 0; i < region.MatrixX; i++)
                {
                    region.LedFramMatrix[i, j] = (region.LedDynamic.WaveParam.WaveColors[id]);
                }
            }

            return true;
        }

        public virtual bool MultiLedEffectRaindrop(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            ILedTg ledTg = this as ILedTg;

            int i = 0;
            // A fresh row-major buffer is made each call. RaindropRun advances existing drops into
            // it using s_randropInfo and s_raindropTempId, fields that persist across calls and
            // are not kept per region.
            Color[] color = new Color[region.MatrixX * region.MatrixY];
            LedInterface.RaindropRun(ref s_randropInfo, ref color, ledTg.RaindropColorTabel[region.ID],
                region.MatrixX, region.MatrixY, ref s_raindropTempId);
            
            // RaindropParams holds one entry per LED in row-major order. An entry whose Step is
            // not -1 starts a drop at that LED, and setting Step to -1 afterwards consumes the
            // trigger so it fires once.
            foreach (LedRaindropParam raindropParam in region.LedDynamic.RaindropParams)
            {
                if (raindropParam.Step != -1)
                {
                    int row = i / region.MatrixY;
                    int col = i % region.MatrixY;
                    // The colour index chains through s_raindropTempId: each trigger starts from
                    // the value the previous one left and stores its updated value back for the
                    // next.
                    raindropParam.ColorId = s_raindropTempId;
                    LedInterface.RaindropTrigger(ref s_randropInfo, ref color, ledTg.RaindropColorTabel[region.ID],
                        row, col, region.MatrixX, region.MatrixY, ref raindropParam.ColorId);
                    s_raindropTempId = raindropParam.ColorId;
                    raindropParam.Step = -1;
                }
                i++;
            }

            // The buffer index j * MatrixY + k matches the row-major layout the LedInterface calls
            // fill.
            for (int j = 0; j < region.MatrixX; j++)
            {
                for (int k = 0; k < region.MatrixY; k++)
                {
                    region.LedFramMatrix[j, k] = color[j * region.MatrixY + k];
                }
            }

            return true;
        }

        /// <summary>
        /// 键盘流光
        /// </summary>
        public virtual bool MultiLedEffectKeyboardRunningLight(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // The first call forces the trail head to position 0, which also makes the colour
            // below get picked.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.RuninglightParam.FirstId = 0;
                region.LedDynamic.LedTimer++;
            }

            // A new profile colour is taken each time the head is at position 0, that is, at the
            // start of every pass.
            if (region.LedDynamic.RuninglightParam.FirstId == 0)
            {
                region.LedDynamic.RuninglightParam.Colour = GetOneColorByProfile(ledParam, 0);
            }

            // Speed 1 steps the light every 80 time units, 3 every 40, and any other value every
            // 60.
            int timer;
            if (ledParam.Speed == 1)
            {
                timer = 80;
            }
            else if (ledParam.Speed == 3)
            {
                timer = 40;
            }
            else
            {
                timer = 60;
            }

            // Flag accumulates the elapsed interval, and false is returned until it reaches timer;
            // then timer is subtracted until Flag falls below interval. For example, with interval
            // 30, timer 60 and Flag starting at 0, Flag goes to 30 (skip), then to 60 and is
            // reduced to 0, so the light steps on every second call.
            region.LedDynamic.RuninglightParam.Flag += interval;
            if (region.LedDynamic.RuninglightParam.Flag < timer)
            {
                return false;
            }

            while (region.LedDynamic.RuninglightParam.Flag >= interval)
            {
                region.LedDynamic.RuninglightParam.Flag -= timer;
            }

            // valueArray holds the trail of Count LED ids: entry 0 is the head at position FirstId
            // and entry i is the position i behind it, with Ids mapping positions to LED ids.
            // Positions past the last LED use the final Ids entry, and positions before 0 keep the
            // default 0.
            int[] valueArray = new int[region.LedDynamic.RuninglightParam.Count];
            for (int i = 0; i < region.LedDynamic.RuninglightParam.Count; i++)
            {
                if (region.LedDynamic.RuninglightParam.FirstId - i >= region.MatrixX * region.MatrixY)
                {
                    valueArray[i] = region.LedDynamic.RuninglightParam.Ids[region.MatrixX * region.MatrixY - 1];
                }
                else if (region.LedDynamic.RuninglightParam.FirstId - i >= 0)
                {
                    valueArray[i] = region.LedDynamic.RuninglightParam.Ids[region.LedDynamic.RuninglightParam.FirstId - i];
                }
            }

            double count = region.LedDynamic.RuninglightParam.Count;
            int id = 0;
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    // LEDs are numbered row-major by id. Array.IndexOf gives the first trail slot
                    // holding that id, and brightness falls linearly with that slot: with Count 4,
                    // slot 0 gets 4/4 of the colour and slot 3 gets 1/4.
                    int num = Array.IndexOf(valueArray, id);
                    if (num >= 0)
                    {
                        int value = (int)(region.LedDynamic.RuninglightParam.Colour.R * (count - num) / count);
                        region.LedFramMatrix[i, j].R = (byte)(value > 255 ? 255 : value);

                        value = (int)(region.LedDynamic.RuninglightParam.Colour.G * (count - num) / count);
                        region.LedFramMatrix[i, j].G = (byte)(value > 255 ? 255 : value);

                        value = (int)(region.LedDynamic.RuninglightParam.Colour.B * (count - num) / count);
                        region.LedFramMatrix[i, j].B = (byte)(value > 255 ? 255 : value);
                    }
                    else
                    {
                        // Every LED not on the trail is set to opaque black, clearing the previous
                        // frame.
                        region.LedFramMatrix[i, j] = Color.FromRgb(0, 0, 0);
                    }
                    id++;
                }
            }
            // The head runs Count steps past the last LED so the tail drains off before wrapping
            // to 0. For example, 20 LEDs with Count 4 wrap after position 23.
            region.LedDynamic.RuninglightParam.FirstId++;
            if (region.LedDynamic.RuninglightParam.FirstId >= region.MatrixX * region.MatrixY + region.LedDynamic.RuninglightParam.Count)
            {
                region.LedDynamic.RuninglightParam.FirstId = 0;
            }

            return true;
        }

        /// <summary>
        /// 鼠标流光
        /// </summary>
        public virtual bool MultiLedEffectMouseRunningLight(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // The colour is re-picked each time the dot is at column 0, including when it bounces
            // back there.
            if (region.LedDynamic.RuninglightParam.FirstId == 0)
            {
                region.LedDynamic.RuninglightParam.Colour = GetOneColorByProfile(ledParam, 0);
            }

            int timer;
            if (ledParam.Speed == 1)
            {
                timer = 80;
            }
            else if (ledParam.Speed == 3)
            {
                timer = 40;
            }
            else
            {
                timer = 60;
            }

            // Same gated stepping as the keyboard running light, but LedTimer is the accumulator
            // here.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < timer)
            {
                return false;
            }

            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= timer;
            }


            // A single column, FirstId, is lit across all rows, and every other LED is set to
            // black.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    if (region.LedDynamic.RuninglightParam.FirstId == j)
                    {
                        region.LedFramMatrix[i, j] = region.LedDynamic.RuninglightParam.Colour;
                    }
                    else
                    {
                        region.LedFramMatrix[i, j] = Color.FromRgb(0, 0, 0);
                    }
                }
            }

            // Count serves as the direction flag: 0 moves toward higher columns and any other
            // value toward lower ones.
            if (region.LedDynamic.RuninglightParam.Count == 0)
            {
                region.LedDynamic.RuninglightParam.FirstId++;
            }
            else
            {
                region.LedDynamic.RuninglightParam.FirstId--;
            }

            // At either edge the position is clamped and the direction flipped, so each end column
            // shows twice. For example, with MatrixY 3 the columns shown are 0, 1, 2, 2, 1, 0, 0,
            // 1 and so on.
            if (region.LedDynamic.RuninglightParam.FirstId >= region.MatrixY)
            {
                region.LedDynamic.RuninglightParam.FirstId = region.MatrixY - 1;
                region.LedDynamic.RuninglightParam.Count = 1;
            }
            else if (region.LedDynamic.RuninglightParam.FirstId < 0)
            {
                region.LedDynamic.RuninglightParam.FirstId = 0;
                region.LedDynamic.RuninglightParam.Count = 0;
            }
            return true;
        }

        /// <summary>
        /// 渐变
        /// </summary>
        public virtual bool MultiLedEffectDiffusion(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // The public diffusion effect runs the second variant.
            return MultiLedEffectDiffusion2(device, region, ledParam, interval);
        }

        /// <summary>
        /// 渐变
        /// </summary>
        public virtual bool MultiLedEffectDiffusion1(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            ILedTg ledTg = this as ILedTg;

            // The base colour comes from DiffusionColorTabel at the current ColorId. DiffusionRun
            // updates Offset, Flag and ColorId by ref, so the next call continues from what it
            // chose. Its last argument is true when the profile Flag is above 1.
            Color color = ledTg.DiffusionColorTabel[region.LedDynamic.DiffusionParam.ColorId];
            Color[] lineColor = new Color[region.MatrixX * region.MatrixY];

            LedInterface.DiffusionRun(ref region.LedDynamic.DiffusionParam.Offset, ref lineColor, color, region.MatrixX,
                region.MatrixY, ref region.LedDynamic.DiffusionParam.Flag, ref region.LedDynamic.DiffusionParam.ColorId,
                ledParam.Flag > 1);

            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = lineColor[i * region.MatrixY + j];
                }
            }

            return true;
        }

        /// <summary>
        /// 渐变
        /// </summary>
        public virtual bool MultiLedEffectDiffusion2(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            ILedTg ledTg = this as ILedTg;
            // width is half the column count rounded down, and num below is half rounded up; for
            // example, MatrixY 7 gives width 3 and num 4.
            int width = region.MatrixY / 2;

            // On the first call IdOffset is filled for 2 * MatrixX entries: the first MatrixX hold
            // each row's start index in the row-major buffer, and each mirror slot 2 * MatrixX - i
            // - 1 holds that start plus width. For example, MatrixX 2 and MatrixY 6 give IdOffset
            // 0, 6, 9, 3.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.LedTimer++;
                for (uint i = 0; i < region.MatrixX; i++)
                {
                    region.LedDynamic.Diffusion2Param.IdOffset[(int)i] = region.MatrixY * (int)i;
                    region.LedDynamic.Diffusion2Param.IdOffset[2 * region.MatrixX - i - 1] = region.LedDynamic.Diffusion2Param.IdOffset[i] + width;
                }
            }

            int velocity;
            if (ledParam.Speed == 1)
            {
                velocity = (int)(interval * 2 / 3.0);
            }
            else if (ledParam.Speed == 3)
            {
                velocity = (int)(interval * 4 / 2.0);
            }
            else
            {
                velocity = interval;
            }

            // Velocity accumulates, and the frame is redrawn only when Flag exceeds 100, keeping
            // the remainder; between redraws the previous frame is left as it is.
            region.LedDynamic.Diffusion2Param.Flag += velocity;
            if (region.LedDynamic.Diffusion2Param.Flag > 100)
            {
                region.LedDynamic.Diffusion2Param.Flag -= 100;

                // Idx counts down by one per redraw and is refilled with the table length once it
                // reaches 0 or below, so it cycles from Length down to 1.
                if (region.LedDynamic.Diffusion2Param.Idx <= 0)
                {
                    region.LedDynamic.Diffusion2Param.Idx = ledTg.DiffusionColorTabel.Length;
                }

                Color[] lineColor = new Color[region.MatrixX * region.MatrixY];
                uint num = (uint)(region.MatrixY / 2 + region.MatrixY % 2);
                LedInterface.DiffusionColorRun2(ledTg.DiffusionColorTabel, ref lineColor, region.MatrixX, region.MatrixY, (uint)width, num, region.LedDynamic.Diffusion2Param.Idx, region.LedDynamic.Diffusion2Param.IdOffset);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = lineColor[i * region.MatrixY + j];
                    }
                }

                region.LedDynamic.Diffusion2Param.Idx--;
            }

            return true;
        }

        /// <summary>
        /// 星光
        /// </summary>
        public virtual bool MultiLedEffectStarlit(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            ILedTg ledTg = this as ILedTg;

            // LedTimer divides the call rate: Speed 0 gives 2, otherwise 4 - Speed, so Speed 1, 2
            // and 3 update every 3, 2 or 1 calls.
            region.LedDynamic.LedTimer++;
            int interval;
            if (ledParam.Speed == 0)
            {
                interval = 2;
            }
            else
            {
                interval = 4 - ledParam.Speed;
            }

            if (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer = 0;
            }
            else
            {
                return false;
            }

            // At most one finished star (Step -1) is removed per update; the loop breaks right
            // after Remove, so enumeration does not continue over the changed collection.
            foreach (LedStarlitParam param in region.LedDynamic.StarlitParams)
            {
                if (param.Step == -1)
                {
                    region.LedDynamic.StarlitParams.Remove(param);
                    break;
                }
            }

            // At most one new star is added per update, and only while the count is under
            // MaxStarlitCount.
            if (region.LedDynamic.StarlitParams.Count < ledTg.MaxStarlitCount)
            {
                Random rand = new Random();
                int row = rand.Next(0, 10000) % region.MatrixX;
                int col = rand.Next(0, 10000) % region.MatrixY;
                // The fade step is 500 to 999 divided by 10000, i.e. 0.05 to 0.0999 per update;
                // peak opacity is 128 to 254 over 255, times 0.95, about 0.48 to 0.95.
                double interval1 = rand.Next(500, 1000) / 10000.0;
                double maxOpacity = rand.Next(128, 255) / 255.0 * 0.95;

                // The colour is drawn at random from the profile's colour list when it has
                // entries, otherwise from any colour.
                Color colour;
                var listColor = LedInterface.DataToColorArray(ledParam.ColorList);
                if (listColor.Count != 0)
                {
                    colour = LedInterface.GetRandColor(listColor.ToArray());
                }
                else
                {
                    colour = LedInterface.GetRandColor();
                }

                region.LedDynamic.StarlitParams.Add(new LedStarlitParam(row, col, interval1, maxOpacity, colour));
            }

            // Each star is painted at its current opacity and then advanced: step 0 fades in to
            // MaxOpacity, step 1 fades out to 0, and step 2 becomes -1 for removal on a later
            // update. LEDs without a star are not cleared here.
            foreach (LedStarlitParam param in region.LedDynamic.StarlitParams)
            {
                region.LedFramMatrix[param.Row, param.Col].R = (byte)(param.Colour.R * param.Opacity);
                region.LedFramMatrix[param.Row, param.Col].G = (byte)(param.Colour.G * param.Opacity);
                region.LedFramMatrix[param.Row, param.Col].B = (byte)(param.Colour.B * param.Opacity);
                if (param.Step == 0)
                {
                    param.Opacity += param.Interval;
                    if (param.Opacity >= param.MaxOpacity)
                    {
                        param.Opacity = param.MaxOpacity;
                        param.Step = 1;
                    }
                }
                else if (param.Step == 1)
                {
                    param.Opacity -= param.Interval;
                    if (param.Opacity <= 0.0)
                    {
                        param.Opacity = 0.0;
                        param.Step = 2;
                    }
                }
                else if (param.Step == 2)
                {
                    param.Step = -1;
                }
            }

            return true;
        }

        /// <summary>
        /// lap
        /// </summary>
        public virtual bool MultiLedEffectLap(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Paints nothing and reports true.
            return true;
        }

        /// <summary>
        /// 彩虹波
        /// </summary>
        public virtual bool MultiLedEffectRainbowW(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // LedTimer is both a first-call flag and an accumulator. After the first call it is at
            // least 1, and subtraction happens only above 100, so it never returns to 0 and the
            // colour setup runs once.
            if (region.LedDynamic.LedTimer == 0)
            {
                // With no profile colours the whole RAND_COLOR_ARRAY is copied in; otherwise only
                // the first listed colour is used.
                var listColor = LedInterface.DataToColorArray(ledParam.ColorList);
                if (listColor.Count == 0)
                {
                    region.LedDynamic.RainbowWParam.RandColor = new Color[LedInterface.RAND_COLOR_ARRAY.Length];
                    Array.Copy(LedInterface.RAND_COLOR_ARRAY, region.LedDynamic.RainbowWParam.RandColor, LedInterface.RAND_COLOR_ARRAY.Length);
                }
                else
                {
                    region.LedDynamic.RainbowWParam.RandColor = new Color[] { listColor[0] };
                }

                region.LedDynamic.LedTimer++;
            }

            int timer;
            if (ledParam.Speed == 1)
            {
                timer = (int)(interval * 2 / 3.0);
            }
            else if (ledParam.Speed == 3)
            {
                timer = (int)(interval * 4 / 2.0);
            }
            else
            {
                timer = interval;
            }

            // For example, with interval 30 and default speed, LedTimer goes 1, 31, 61, 91, 121;
            // on that last call the frame is redrawn and LedTimer drops to 21.
            region.LedDynamic.LedTimer += timer;
            if (region.LedDynamic.LedTimer > 100)
            {
                ILedTg ledTg = this as ILedTg;
                region.LedDynamic.LedTimer -= 100;

                Color[] color = new Color[region.MatrixX * region.MatrixY];

                // RainbowWRun fills the row-major buffer and advances Flag and Offset by ref;
                // these carry the animation between redraws.
                LedInterface.RainbowWRun(ledTg.RainbowArray, region.LedDynamic.RainbowWParam.RandColor, ref color, region.MatrixX, region.MatrixY,
                    ref region.LedDynamic.RainbowWParam.Flag, ref region.LedDynamic.RainbowWParam.Offset);

                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = color[i * region.MatrixY + j];
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// 流光
        /// </summary>
        public virtual bool MultiLedEffectLightWave(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Same one-time colour setup and accumulator gating as the rainbow wave, but a redraw
            // happens each time the accumulator passes 80.
            if (region.LedDynamic.LedTimer == 0)
            {
                var listColor = LedInterface.DataToColorArray(ledParam.ColorList);
                if (listColor.Count == 0)
                {
                    region.LedDynamic.LightWaveParam.RandColor = new Color[LedInterface.RAND_COLOR_ARRAY.Length];
                    Array.Copy(LedInterface.RAND_COLOR_ARRAY, region.LedDynamic.LightWaveParam.RandColor, LedInterface.RAND_COLOR_ARRAY.Length);
                }
                else
                {
                    region.LedDynamic.LightWaveParam.RandColor = new Color[] { listColor[0] };
                }

                region.LedDynamic.LedTimer++;
            }

            int timer;
            if (ledParam.Speed == 1)
            {
                timer = (int)(interval * 2 / 3.0);
            }
            else if (ledParam.Speed == 3)
            {
                timer = (int)(interval * 4 / 2.0);
            }
            else
            {
                timer = interval;
            }

            region.LedDynamic.LedTimer += timer;
            if (region.LedDynamic.LedTimer > 80)
            {
                ILedTg ledTg = this as ILedTg;
                region.LedDynamic.LedTimer -= 80;

                Color[] color = new Color[region.MatrixX * region.MatrixY];

                // LightWaveRun fills the buffer from LightWaveArray and the chosen colours,
                // advancing Flag and Offset by ref for the next redraw.
                LedInterface.LightWaveRun(ledTg.LightWaveArray, region.LedDynamic.LightWaveParam.RandColor, ref color, region.MatrixX, region.MatrixY,
                    ref region.LedDynamic.LightWaveParam.Flag, ref region.LedDynamic.LightWaveParam.Offset);

                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = color[i * region.MatrixY + j];
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 没有流彩
        /// </summary>
        public virtual bool MultiLedEffectSteadyStream(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // The first listed profile colour, or a random one, is fixed here and kept for as long
            // as LedTimer stays non-zero.
            if (region.LedDynamic.LedTimer == 0)
            {
                var listColor = LedInterface.DataToColorArray(ledParam.ColorList);
                if (listColor.Count != 0)
                {
                    region.LedDynamic.SteadystreamParam.Colour = listColor[0];
                }
                else
                {
                    region.LedDynamic.SteadystreamParam.Colour = LedInterface.GetRandColor();
                }

                region.LedDynamic.LedTimer++;
            }

            int velocity;
            if (ledParam.Speed == 1)
            {
                velocity = (int)(interval * 2 / 3.0);
            }
            else if (ledParam.Speed == 3)
            {
                velocity = (int)(interval * 4 / 2.0);
            }
            else
            {
                velocity = interval;
            }

            // Velocity accumulates in Flag, and a redraw happens each time it passes 70, keeping
            // the remainder; SteadyStreamRun advances Offset by ref so the stream keeps moving.
            region.LedDynamic.SteadystreamParam.Flag += velocity;
            
            if (region.LedDynamic.SteadystreamParam.Flag > 70)
            {
                region.LedDynamic.SteadystreamParam.Flag -= 70;

                Color[] color = new Color[region.MatrixX * region.MatrixY];

                LedInterface.SteadyStreamRun(region.LedDynamic.SteadystreamParam.Colour, ref color, (int)region.MatrixX,
                    (int)region.MatrixY, ref region.LedDynamic.SteadystreamParam.Offset);

                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = color[i * region.MatrixY + j];
                    }
                }
            }
            return true;
        }

        #endregion
    }
}
