/*
 * Renders frames for one region's LED matrix and sends them to the device. SetSingleLedFrame waits
 * out the boot animation, fetches the region's profile parameters and runs the effect transition.
 * It then dispatches on the active effect; when the handler returns true, region.LedFramMatrix
 * goes out through HidDevice.SetLedFrameSingle, and when it returns false nothing is sent on that
 * tick. The light-up, cartoon and snake handlers build a flat colour array indexed row * MatrixY +
 * column, with MatrixX as the row count and MatrixY as the column count, then copy it into
 * LedFramMatrix[row, column]. Their progress lives in region.LedDynamic between calls, so each
 * call advances the animation by at most one step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// Lights a cell white once its matching ReactiveParams entry reports Step 0, and keeps it
        /// white afterwards. The colour is stored in the cell's singleLightUpParams entry and read
        /// back on every call. ReactiveParams and singleLightUpParams are walked in parallel by
        /// index, so ReactiveParams must not be longer than singleLightUpParams, and
        /// singleLightUpParams must not exceed MatrixX * MatrixY entries. It returns true on every
        /// call, so the caller sends a frame every tick; device and ledParam are not read.
        /// </summary>
        public virtual Boolean SingleLedEffectSingleLightUp(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            int id = 0;
            foreach (var reactive in region.LedDynamic.ReactiveParams)
            {
                // Setting Step to -1 consumes the event, so one Step 0 report raises Flag only
                // once. LastFlag records that the raise happened on this call.
                if (reactive.Step == 0)
                {
                    reactive.Step = -1;
                    region.LedDynamic.singleLightUpParams[id].LastFlag = 1;
                    region.LedDynamic.singleLightUpParams[id].Flag += 1;
                }
                else
                {
                    // An entry without a fresh event clears LastFlag, so the white assignment
                    // below fires only on the call that consumed the event.
                    region.LedDynamic.singleLightUpParams[id].LastFlag = 0;
                }
                id++;
            }

            // Cells beyond the length of singleLightUpParams keep the default Color, with every
            // channel 0.
            var pictures = new System.Windows.Media.Color[region.MatrixX * region.MatrixY];
            int i = 0;
            foreach (var singleUp in region.LedDynamic.singleLightUpParams)
            {
                // Flag counts consumed events and LastFlag limits the write to this call. A cell
                // that was never triggered keeps whatever Colour its entry already holds.
                if (singleUp.Flag != 0 && singleUp.LastFlag == 1)
                {
                    singleUp.Colour = System.Windows.Media.Colors.White;
                }
                pictures[i] = singleUp.Colour;
                i++;
            }
            // Row-major copy into the matrix: posY walks the MatrixX rows and posX walks the
            // MatrixY columns. With MatrixY 8, the cell at row 1, column 3 comes from
            // pictures[11].
            for (int posY = 0; posY < region.MatrixX; posY++)
            {
                for (int posX = 0; posX < region.MatrixY; posX++)
                {
                    region.LedFramMatrix[posY, posX] = pictures[posY * region.MatrixY + posX];
                }
            }
            return true;
        }
        /// <summary>
        /// Runs a looped animation in five phases held in CartoonParam.Flag. Phase 0 builds the
        /// palette and start delays. Phase 1 sweeps fading grey across the left half of the first
        /// two rows and the right half of the last two. Phase 2 cycles greys in the four middle
        /// columns of the inner rows. Phase 3 draws two lines moving outward from the middle
        /// column, and phase 4 sends blank frames until the loop restarts. The phase tests are
        /// separate ifs, not else-ifs, so a phase that ends runs the next one in the same call.
        /// </summary>
        public virtual Boolean SingleLedEffectCartoon(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Speed 1 waits 80, speed 3 waits 40 and any other value waits 60, in the same units
            // as interval.
            int delayTime = 0;
            if (ledParam.Speed == 1)
            {
                delayTime = 80;
            }
            else if (ledParam.Speed == 3)
            {
                delayTime = 40;
            }
            else
            {
                delayTime = 60;
            }
            // LedTimer accumulates interval across calls. Until it reaches delayTime the method
            // returns false, so the caller sends no frame.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < delayTime)
            {
                return false;
            }
            // Subtracts delayTime while the remainder is at least interval. With delayTime 60 and
            // interval 20, a timer of 60 drops to 0 and the next step needs three more calls. A
            // timer of 80 becomes 20 and then -40, which lengthens the wait before the following
            // step.
            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= delayTime;
            }

            // A fresh array starts every cell at the default Color with all channels 0, so any
            // cell that no phase writes is sent as zero.
            var pictures = new System.Windows.Media.Color[region.MatrixX * region.MatrixY];
            // Phase 0 rebuilds the palette, the middle-cell index list and each car's start delay,
            // then falls into phase 1 in this same call.
            if (region.LedDynamic.CartoonParam.Flag == 0)
            {
                // The palette has MatrixX + 1 entries. Index 0 is all-zero, and indices 1 to
                // MatrixX are grey levels that fall as the index rises, one per row.
                region.LedDynamic.CartoonParam.colors = new Color[region.MatrixX + 1];
                region.LedDynamic.CartoonParam.MidIds = region.MatrixY / 2;
                region.LedDynamic.CartoonParam.AllMidIds = new List<int>();
                for (var posX = 0; posX < region.MatrixX + 1; posX++)
                {
                    if (posX == 0)
                    {
                        region.LedDynamic.CartoonParam.colors[posX] = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
                    }
                    else
                    {
                        var tmpColor = new System.Windows.Media.Color();
                        Byte tmp;
                        // The grey level is 255 * (MatrixX - posX + 1) / MatrixX in integer
                        // arithmetic before the double multiply. With MatrixX 6, index 1 gives
                        // 255, index 3 gives 170 and index 6 gives 42. Alpha keeps the 0 of the
                        // default-constructed Color.
                        tmpColor.B = tmp = (byte)(System.Windows.Media.Colors.White.R * (region.MatrixX - posX + 1) / region.MatrixX * 1.0);
                        tmpColor.G = tmp;
                        tmpColor.R = tmp;
                        region.LedDynamic.CartoonParam.colors[posX] = tmpColor;
                    }
                }
                // Collects four flat indices for each inner row 1 to MatrixX - 2, at columns
                // MidIds - 1 to MidIds + 2. With MatrixY 8 (MidIds 4), row 1 yields 11, 12, 13 and
                // 14. With fewer than three rows the list stays empty, and phase 2 animates only
                // the cells listed here.
                for (int posX = 0; posX < region.MatrixX - 2; posX++)
                {
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (posX + 1) - 1 + region.LedDynamic.CartoonParam.MidIds);
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (posX + 1) + region.LedDynamic.CartoonParam.MidIds);
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (posX + 1) + 1 + region.LedDynamic.CartoonParam.MidIds);
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (posX + 1) + 2 + region.LedDynamic.CartoonParam.MidIds);
                }
                int i = 0;
                // Staggers the sweep start. A car in columns 0 to MidIds - 1 of row 0 or 1 gets
                // Offset equal to its column. A car in the last two rows gets Offset equal to its
                // distance from the right end of its row, so cells at the edges start first. Cars
                // outside these ranges keep their existing Offset. LedCarParams is walked in flat
                // pixel order.
                foreach (var car in region.LedDynamic.LedCarParams)
                {
                    for (int posY = 0; posY < region.LedDynamic.CartoonParam.MidIds; posY++)
                    {
                        if (i == posY || i == region.MatrixY + posY)
                        {
                            car.Flag = 1;
                            car.Offset = posY;
                        }
                        if (i == (region.MatrixY * region.MatrixX - 1 - posY) ||
                            i == (region.MatrixY * region.MatrixX - 1 - posY - region.MatrixY))
                        {
                            car.Flag = 1;
                            car.Offset = posY;
                        }
                    }
                    i++;
                }
                // Marks initialisation done, so the rebuild runs once per loop.
                region.LedDynamic.CartoonParam.Flag = 1;
            }
            // Phase 1: each car counts its Offset down by one per step. On the step it passes 0 it
            // sets Step 1, and from then on its ColorId climbs through the palette. A car with
            // Offset 2 shows its first colour on the third step.
            if (region.LedDynamic.CartoonParam.Flag == 1)
            {
                int outId = 0;
                int i = 0;
                foreach (var car in region.LedDynamic.LedCarParams)
                {
                    if (car.Offset != -1)
                    {
                        if (car.Offset == 0)
                        {
                            car.Step = 1;
                        }
                        car.Offset--;
                        // The clamp holds Offset at -1 once reached, so -1 means the car has
                        // either started or was never staggered.
                        car.Offset = car.Offset < -1 ? -1 : car.Offset;
                    }
                    // outId counts cars whose Offset is -1, whether started or never staggered,
                    // for the phase-end test below.
                    if (car.Offset == -1)
                    {
                        outId++;
                        if (car.Step == 1)
                        {
                            car.ColorId += 1;
                            // With MatrixX 6, a car shows palette indices 1 to 4 and then returns
                            // to 0 with Step -1, so the sweep never draws entries 5 and 6.
                            if (car.ColorId >= (region.MatrixX - 1))
                            {
                                car.Step = -1;
                                car.Offset = -1;
                                car.ColorId = 0;
                            }
                        }
                    }
                    pictures[i] = region.LedDynamic.CartoonParam.colors[car.ColorId];
                    i++;
                }
                // The phase ends when the count of cars at Offset -1 equals MatrixX * MatrixY,
                // which requires LedCarParams to hold exactly one car per cell. Cars still
                // mid-sweep are drawn with palette index 0 from phase 2 onward.
                if (outId == (region.MatrixX * region.MatrixY))
                {
                    region.LedDynamic.CartoonParam.Flag = 2;
                    int id = 0;
                    foreach (var car in region.LedDynamic.LedCarParams)
                    {
                        // Each car whose flat index is in AllMidIds gets Step 2 and a starting
                        // palette index of mid % MatrixX + 1, with Flag reset to 0 and reused as a
                        // step counter. With MatrixX 6, indices 11 to 14 start at 6, 1, 2 and 3,
                        // so neighbouring cells show different greys.
                        foreach (var mid in region.LedDynamic.CartoonParam.AllMidIds)
                        {
                            if (id == mid)
                            {
                                car.Step = 2;
                                car.ColorId = mid % (region.LedDynamic.CartoonParam.colors.Length - 1) + 1;
                                car.Flag = 0;
                            }
                        }
                        id++;
                    }
                }
            }
            // Phase 2: cars with Step 2 change colour every third step, and all other cars are
            // forced to palette index 0.
            if (region.LedDynamic.CartoonParam.Flag == 2)
            {
                int i = 0;
                foreach (var car in region.LedDynamic.LedCarParams)
                {
                    if (car.Step == 2)
                    {
                        car.Flag += 1;
                        if (car.Flag % 3 == 0)
                        {
                            car.ColorId += 1;
                            // Wraps into 1 to MatrixX, never reaching 0. With MatrixX 6, the
                            // increment plus wrap moves a car 1 → 3 → 5 → 1, two entries per
                            // change.
                            car.ColorId = car.ColorId % (region.LedDynamic.CartoonParam.colors.Length - 1) + 1;
                        }
                        // All Step 2 cars start their counters together, so they reach 39
                        // (thirteen colour changes) on the same step. That step switches to phase
                        // 3 with the line offset at 0.
                        if (car.Flag == 39)
                        {
                            region.LedDynamic.CartoonParam.Flag = 3;
                            region.LedDynamic.CartoonParam.Offset = 0;
                        }
                    }
                    else
                    {
                        car.ColorId = 0;
                    }
                    pictures[i] = region.LedDynamic.CartoonParam.colors[car.ColorId];
                    i++;
                }
            }
            // Phase 3 lights two cells in every row, at MidIds - Offset and MidIds + Offset, in
            // that row's grey, brightest at the top. Both columns are clamped to the matrix: with
            // MatrixY 8 (MidIds 4), Offset 2 lights columns 2 and 6, and Offset 4 or 5 lights
            // columns 0 and 7.
            if (region.LedDynamic.CartoonParam.Flag == 3)
            {
                int offsetDown = 0;
                int offsetUp = 0;
                for (int poxX = 0; poxX < region.MatrixX; poxX++)
                {
                    offsetDown = region.LedDynamic.CartoonParam.MidIds - region.LedDynamic.CartoonParam.Offset > 0 ? region.LedDynamic.CartoonParam.Offset : region.LedDynamic.CartoonParam.MidIds;
                    offsetUp = region.LedDynamic.CartoonParam.MidIds + region.LedDynamic.CartoonParam.Offset >= region.MatrixY ? region.MatrixY - 1 - region.LedDynamic.CartoonParam.MidIds : region.LedDynamic.CartoonParam.Offset;

                    pictures[region.MatrixY * poxX + region.LedDynamic.CartoonParam.MidIds - offsetDown] = region.LedDynamic.CartoonParam.colors[poxX + 1];
                    pictures[region.MatrixY * poxX + region.LedDynamic.CartoonParam.MidIds + offsetUp] = region.LedDynamic.CartoonParam.colors[poxX + 1];
                }

                // Once Offset passes MidIds, every car is reset to Offset -1, Flag -1, ColorId 0
                // and Step -1. The whole frame is filled with palette index 0, overwriting the
                // lines just drawn.
                if (region.LedDynamic.CartoonParam.Offset > region.LedDynamic.CartoonParam.MidIds)
                {
                    region.LedDynamic.CartoonParam.Flag = 4;
                    int i = 0;
                    foreach (var car in region.LedDynamic.LedCarParams)
                    {
                        car.Offset = -1;
                        car.Flag = -1;
                        car.ColorId = 0;
                        car.Step = -1;
                        pictures[i] = region.LedDynamic.CartoonParam.colors[car.ColorId];
                        i++;
                    }
                }
                // This also runs on the step that switches to phase 4. With MidIds 4 the switch
                // happens at Offset 5; this line raises it to 6 and phase 4 raises it to 7 in the
                // same call.
                region.LedDynamic.CartoonParam.Offset++;
            }
            // Phase 4 sends all-zero frames while Offset climbs. With MidIds 4 it reads 7, 8 and
            // then 9, which exceeds 8 and returns to phase 0, so the next loop is built on the
            // following step.
            if (region.LedDynamic.CartoonParam.Flag == 4)
            {
                region.LedDynamic.CartoonParam.Offset++;
                if (region.LedDynamic.CartoonParam.Offset > region.LedDynamic.CartoonParam.MidIds * 2)
                {
                    region.LedDynamic.CartoonParam.Flag = 0;
                }
            }
            // Same row-major copy as in the light-up effect.
            for (int posY = 0; posY < region.MatrixX; posY++)
            {
                for (int posX = 0; posX < region.MatrixY; posX++)
                {
                    region.LedFramMatrix[posY, posX] = pictures[posY * region.MatrixY + posX];
                }
            }
            return true;
        }
        /// <summary>
        /// Moves a short white trail toward a randomly chosen free cell, then picks a new target.
        /// SnakeParam.Flag 0 picks the target and plans the route as an array of direction and
        /// length segments. Flag 1 moves the head one cell per step along the current segment, ages
        /// the trail and renders. Cells are addressed by flat index, with row = id / MatrixY and
        /// column = id % MatrixY. The same timer gate as the cartoon effect applies, with delays of
        /// 100, 40 and 80.
        /// </summary>
        public virtual Boolean SingleLedEffectSnake(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            int delayTime = 0;
            if (ledParam.Speed == 1)
            {
                delayTime = 100;
            }
            else if (ledParam.Speed == 3)
            {
                delayTime = 40;
            }
            else
            {
                delayTime = 80;
            }
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < delayTime)
            {
                return false;
            }
            // Same remainder handling as in the cartoon effect; the remainder can end below zero.
            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= delayTime;
            }

            var pictures = new System.Windows.Media.Color[region.MatrixX * region.MatrixY];
            // Planning only considers cells whose LedAllIdsParams Flag is -1, which excludes every
            // cell the trail currently lights.
            if (region.LedDynamic.SnakeParam.Flag == 0)
            {
                List<int> pointList = new List<int>();
                int id = 0;
                foreach (var param in region.LedDynamic.LedAllIdsParams)
                {
                    if (param.Flag == -1)
                    {
                        pointList.Add(id);
                    }
                    id++;
                }
                //生成随机下一个点位
                var rd = new System.Random();
                // Requires at least one candidate: with an empty list, Count is 0 and the modulo
                // throws DivideByZeroException.
                region.LedDynamic.SnakeParam.PointId = pointList[rd.Next(0, 10000) % pointList.Count];
                // isNextPoint is raised here and cleared when the head completes the route.
                region.LedDynamic.LedAllIdsParams[region.LedDynamic.SnakeParam.PointId].isNextPoint = true;
                region.LedDynamic.SnakeParam.PointColor = System.Windows.Media.Colors.White;
                //生成贪吃蛇移动路劲
                int trainLength = 0;
                //在同一行中
                if (region.LedDynamic.SnakeParam.PointId / region.MatrixY == region.LedDynamic.SnakeParam.HeadId / region.MatrixY)
                {
                    // Same row, target to the right: trainLength is the plain index difference,
                    // because both ids share a row. If the snake currently faces Left, the
                    // opposite of Right, the route detours instead: one row off, across, then one
                    // row back. Otherwise a single Right segment is enough.
                    if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > region.LedDynamic.SnakeParam.HeadId % region.MatrixY)
                    {
                        trainLength = region.LedDynamic.SnakeParam.PointId - region.LedDynamic.SnakeParam.HeadId;
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Left)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            // The detour goes Up first when the target row exceeds MatrixX / 2,
                            // and Down otherwise. With MatrixX 6, rows 4 and 5 go Up and rows 0 to
                            // 3 go Down.
                            if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > (region.MatrixX / 2))
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                                region.LedDynamic.SnakeParam.Direction[1].Length = trainLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                                region.LedDynamic.SnakeParam.Direction[1].Length = trainLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                            region.LedDynamic.SnakeParam.Direction[0].Length = trainLength;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                    else
                    {
                        // Same row, target to the left, mirroring the case above and detouring
                        // when the snake faces Right. A target equal to the head also lands here,
                        // with trainLength 0.
                        trainLength = region.LedDynamic.SnakeParam.HeadId - region.LedDynamic.SnakeParam.PointId;
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Right)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > (region.MatrixX / 2))
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                                region.LedDynamic.SnakeParam.Direction[1].Length = trainLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                                region.LedDynamic.SnakeParam.Direction[1].Length = trainLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                            region.LedDynamic.SnakeParam.Direction[0].Length = trainLength;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                }
                else if (region.LedDynamic.SnakeParam.PointId % region.MatrixY == region.LedDynamic.SnakeParam.HeadId % region.MatrixY)
                {
                    // Same column, target below: trainLength is the row difference. If the snake
                    // faces Up, the route first steps one column sideways, Left when the target
                    // column exceeds MatrixY / 2 and Right otherwise, then runs Down and steps
                    // back.
                    if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > region.LedDynamic.SnakeParam.HeadId / region.MatrixY)
                    {
                        trainLength = region.LedDynamic.SnakeParam.PointId / region.MatrixY - region.LedDynamic.SnakeParam.HeadId / region.MatrixY;
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Up)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > (region.MatrixY / 2))
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                                region.LedDynamic.SnakeParam.Direction[1].Length = trainLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                                region.LedDynamic.SnakeParam.Direction[1].Length = trainLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                            region.LedDynamic.SnakeParam.Direction[0].Length = trainLength;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                    else
                    {
                        // Same column, target above, mirroring the case above and detouring when
                        // the snake faces Down.
                        trainLength = region.LedDynamic.SnakeParam.HeadId / region.MatrixY - region.LedDynamic.SnakeParam.PointId / region.MatrixY;
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Down)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > (region.MatrixY / 2))
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                                region.LedDynamic.SnakeParam.Direction[1].Length = trainLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                                region.LedDynamic.SnakeParam.Direction[1].Length = trainLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                            region.LedDynamic.SnakeParam.Direction[0].Length = trainLength;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                }
                else
                {
                    // Different row and column: an L-shaped route of two segments whose lengths
                    // are the absolute column and row differences. The order is chosen so the
                    // first move is never the opposite of DirectionCurrent. For a target to the
                    // right and below, a snake facing Left or Down goes Down first, and one facing
                    // Right or Up goes Right first.
                    int distanceX = region.LedDynamic.SnakeParam.PointId % region.MatrixY - region.LedDynamic.SnakeParam.HeadId % region.MatrixY;
                    int distanceY = region.LedDynamic.SnakeParam.PointId / region.MatrixY - region.LedDynamic.SnakeParam.HeadId / region.MatrixY;
                    region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[2];
                    if (distanceX > 0)
                    {
                        if (distanceY > 0)
                        {
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Left || region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Down)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                                region.LedDynamic.SnakeParam.Direction[0].Length = distanceY;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                                region.LedDynamic.SnakeParam.Direction[1].Length = distanceX;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Right || region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Up)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                                region.LedDynamic.SnakeParam.Direction[0].Length = distanceX;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                                region.LedDynamic.SnakeParam.Direction[1].Length = distanceY;
                            }
                        }
                        else
                        {
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Left || region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Up)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -distanceY;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                                region.LedDynamic.SnakeParam.Direction[1].Length = distanceX;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Right || region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Down)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Right;
                                region.LedDynamic.SnakeParam.Direction[0].Length = distanceX;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -distanceY;
                            }
                        }
                    }
                    else
                    {
                        if (distanceY > 0)
                        {
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Left || region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Up)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -distanceX;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                                region.LedDynamic.SnakeParam.Direction[1].Length = distanceY;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Right || region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Down)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Down;
                                region.LedDynamic.SnakeParam.Direction[0].Length = distanceY;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -distanceX;
                            }
                        }
                        else
                        {
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Right || region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Up)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -distanceY;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -distanceX;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Left || region.LedDynamic.SnakeParam.DirectionCurrent == (int)LedSnakeParam.LedSnakeDirection.Down)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = (int)LedSnakeParam.LedSnakeDirection.Left;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -distanceX;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = (int)LedSnakeParam.LedSnakeDirection.Up;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -distanceY;
                            }
                        }
                    }
                    region.LedDynamic.SnakeParam.DirectionIndex = 0;
                }
                // Planning is finished; phase 1 runs in this same call.
                region.LedDynamic.SnakeParam.Flag = 1;
            }
            // Phase 1, one move per step: while the current segment still has cells left, the
            // trail ages and the head advances.
            if (region.LedDynamic.SnakeParam.Flag == 1)
            {
                if (region.LedDynamic.SnakeParam.offset < (region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Length))
                {
                    int i = 0;
                    // The cell the head is leaving is marked lit with age 0, and every lit cell
                    // then ages by one. A cell whose age already reached 5 is freed back to Flag
                    // -1. Each cell therefore renders white for five steps (ages 1 to 5), so the
                    // visible trail is at most five cells long.
                    foreach (var reactive in region.LedDynamic.LedAllIdsParams)
                    {
                        if (i == region.LedDynamic.SnakeParam.HeadId)
                        {
                            reactive.Flag = 1;
                            reactive.ColorId = 0;
                        }
                        if (reactive.Flag == 1)
                        {
                            if (reactive.ColorId >= 5)
                            {
                                reactive.Flag = -1;
                                reactive.ColorId = 0;
                            }
                            else
                            {
                                reactive.ColorId += 1;
                            }
                        }
                        i++;
                    }
                    // Up and Down change the flat index by a whole row, MatrixY; Left and Right
                    // change it by one. Staying inside the matrix depends on the planned segments.
                    // A direction matching none of the four leaves the head in place but still
                    // uses up one cell of the segment.
                    int direction = region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Direction;
                    //向左移动
                    if (direction == (int)LedSnakeParam.LedSnakeDirection.Left)
                    {
                        region.LedDynamic.SnakeParam.HeadId -= 1;
                    }
                    else if (direction == (int)LedSnakeParam.LedSnakeDirection.Up)
                    {
                        region.LedDynamic.SnakeParam.HeadId -= region.MatrixY;
                    }
                    else if (direction == (int)LedSnakeParam.LedSnakeDirection.Right)
                    {
                        region.LedDynamic.SnakeParam.HeadId += 1;
                    }
                    else if (direction == (int)LedSnakeParam.LedSnakeDirection.Down)
                    {
                        region.LedDynamic.SnakeParam.HeadId += region.MatrixY;
                    }
                    region.LedDynamic.SnakeParam.offset++;
                }
                else if (region.LedDynamic.SnakeParam.offset == (region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Length))
                {
                    // End of a segment: on this step the head does not move and the trail does not
                    // age. After the last segment, the final heading becomes DirectionCurrent for
                    // the next plan, Flag returns to 0 so a new target is chosen on the next step,
                    // and the target's isNextPoint is cleared. Length and ColorList each grow by
                    // one per target reached; the rendering below does not read them.
                    if (region.LedDynamic.SnakeParam.DirectionIndex == region.LedDynamic.SnakeParam.Direction.Length - 1)
                    {
                        //更新当前方向
                        region.LedDynamic.SnakeParam.DirectionCurrent = region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Direction;
                        //更新方向数组id
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                        //重置当前flag
                        region.LedDynamic.SnakeParam.Flag = 0;
                        //重置当前步
                        region.LedDynamic.SnakeParam.offset = 0;
                        //增加贪吃蛇长度
                        region.LedDynamic.SnakeParam.Length++;
                        //添加颜色
                        region.LedDynamic.SnakeParam.ColorList.Add(region.LedDynamic.SnakeParam.PointColor);
                        region.LedDynamic.LedAllIdsParams[region.LedDynamic.SnakeParam.PointId].isNextPoint = false;
                    }
                    else
                    {
                        // Any earlier segment simply hands over to the next one, with its own
                        // count starting at 0.
                        region.LedDynamic.SnakeParam.offset = 0;
                        region.LedDynamic.SnakeParam.DirectionIndex++;
                    }
                }
                // Rendering: lit cells draw white, or black if their age is negative. Free cells
                // draw black, except the target cell, which draws PointColor. A cell with any
                // other Flag keeps the all-zero default.
                int index = 0;
                foreach (var reactive in region.LedDynamic.LedAllIdsParams)
                {
                    if (reactive.Flag == 1)
                    {
                        if (reactive.ColorId < 0)
                        {
                            pictures[index] = System.Windows.Media.Colors.Black;
                        }
                        else
                        {
                            pictures[index] = System.Windows.Media.Colors.White;
                        }
                    }
                    else if (reactive.Flag == -1)
                    {
                        if (index == region.LedDynamic.SnakeParam.PointId)
                        {
                            pictures[index] = region.LedDynamic.SnakeParam.PointColor;
                        }
                        else
                        {
                            pictures[index] = System.Windows.Media.Colors.Black;
                        }
                    }
                    index++;
                }
            }

            for (int posY = 0; posY < region.MatrixX; posY++)
            {
                for (int posX = 0; posX < region.MatrixY; posX++)
                {
                    region.LedFramMatrix[posY, posX] = pictures[posY * region.MatrixY + posX];
                }
            }
            return true;
        }
        /// <summary>
        /// Static, so one ten-entry array is shared by every TgDevice instance.
        /// </summary>
        private static LedInterface.RaindropInfo[] s_randropInfo = new LedInterface.RaindropInfo[10];
        public static readonly Int32 MAX_COLL_RUN_LED = 3;
        /// <summary>
        /// Produces and sends one frame for the region at regionSortId. interval is the elapsed
        /// time passed to the timed effects, and obj goes only to the audio visualiser and
        /// environment handlers. The method returns false without sending when the boot animation
        /// is still running, when the profile has no parameters for this region, or when the
        /// transition step reports false. regionSortId indexes both the ILed region list and
        /// CurrentProfile.LedParams.
        /// </summary>
        public Boolean SetSingleLedFrame(DeviceBase device, int regionSortId, int interval, object obj)
        {
            ILed iLed = this as ILed;
            var region = iLed.RegionList[regionSortId];
            var ret = LedInterface.WaitforBootAnimation(iLed, interval);
            if (!ret)
            {
                return ret;
            }
            var ledParam = CurrentProfile.LedParams[regionSortId];
            if (ledParam == null)
            {
                return false;
            }

            // The transition handler runs before every effect. When it returns false, no effect
            // runs and nothing is sent.
            ret = LedEffectTransition(device, region, ledParam);
            if (!ret)
            {
                return ret;
            }


            // Several effects share a handler: AreaReactive and SwLineReactive, Waterfall and
            // SwWaterfall, Scanning and SwScanning. Reactive and RunningLight pick a keyboard or
            // mouse variant from DevType. For any other device type, and for every case that only
            // breaks, ret keeps the true from the transition, so the region's existing matrix is
            // sent unchanged.
            switch ((LedEffectIndex)ledParam.ActiveEffect)
            {
                case LedEffectIndex.Off:
                    ret = LedEffectOff(region);
                    break;
                case LedEffectIndex.Static:
                    ret = SingleLedEffectStatic(device, region);
                    break;
                case LedEffectIndex.Breathing:
                    ret = SingleLedEffectBreathing(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Neon:
                    ret = SingleLedEffectNeon(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Reactive:
                    if (DevType == DeviceType.Keyboard)
                        ret = SingleLedEffectKeyboardReactive(device, region, ledParam);
                    else if (DevType == DeviceType.Mouse)
                        ret = SingleLedEffectMouseReactive(device, region, ledParam);
                    break;
                case LedEffectIndex.Wave:
                    ret = SingleLedEffectWave(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Raindrop:
                    ret = SingleLedEffectRaindrop(device, region);
                    break;
                case LedEffectIndex.RunnningLight:
                    if (DevType == DeviceType.Keyboard)
                        ret = SingleLedEffectKeyboardRunningLight(device, region, ledParam, interval);
                    else if (DevType == DeviceType.Mouse)
                        ret = SingleLedEffectMouseRunningLight(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Diffusion:
                    ret = SingleLedEffectDiffusion(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Starlit:
                    ret = SingleLedEffectStarlit(device, region, ledParam);
                    break;
                case LedEffectIndex.Lap:
                    ret = SingleLedEffectLap(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.RainbowW:
                    ret = SingleLedEffectRainbowW(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.LightWave:
                    ret = SingleLedEffectLightWave(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SteadyStream:
                    ret = SingleLedEffectSteadyStream(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.AreaReactive:
                    ret = SingleLedEffectLineFinger(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Waterfall:
                    ret = SingleLedEffectLightWaterfall(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Scanning:
                    ret = SingleLedEffectScan(device, region, ledParam, interval);
                    break;
                //通效
                case LedEffectIndex.SwAudioVisualizer:
                    ret = SingleLedEffectAudioVisualizer(device, region, ledParam, interval, obj);
                    break;
                case LedEffectIndex.SwEnvironment:
                    ret = SingleLedEffectEnvironment(device, region, ledParam, interval, obj);
                    break;
                case LedEffectIndex.SwWaterfall:
                    ret = SingleLedEffectLightWaterfall(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SwRainScene:
                    ret = SingleLedEffectRainScene(device, region, ledParam);
                    break;
                case LedEffectIndex.SwScanning:
                    ret = SingleLedEffectScan(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SwFireworks:
                    ret = SingleLedEffectFireworks(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SwCollision:
                    ret = SingleLedEffectCollision(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SwSingleLightUp:
                    ret = SingleLedEffectSingleLightUp(device, region, ledParam);
                    break;
                case LedEffectIndex.SwCartoon:
                    ret = SingleLedEffectCartoon(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SwLineReactive:
                    ret = SingleLedEffectLineFinger(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SwSnake:
                    ret = SingleLedEffectSnake(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Gather:
                    break;
                case LedEffectIndex.Ripple:
                    break;
                case LedEffectIndex.Heatup:
                    break;
                case LedEffectIndex.CustomFrame1:
                    break;
                case LedEffectIndex.CustomFrame2:
                    break;
                case LedEffectIndex.CustomFrame3:
                    break;
                case LedEffectIndex.CustomFrame4:
                    break;
                case LedEffectIndex.CustomFrame5:
                    break;
                case LedEffectIndex.StreamingFrame:
                    break;
                case LedEffectIndex.StartUp:
                    break;
                case LedEffectIndex.LineReactive:
                    break;
                case LedEffectIndex.Heartbeat:
                    break;
                case LedEffectIndex.Fluxay:
                    break;
                case LedEffectIndex.HeartBreath:
                    break;
                case LedEffectIndex.MoonBreath:
                    break;
                case LedEffectIndex.StarBreath:
                    break;
                default:

                    break;
            }

            // The frame is sent only when the handler returned true, so a timed effect whose delay
            // has not elapsed causes no device write. The send's result becomes the method's
            // result.
            if (ret)
                ret = HidDevice.SetLedFrameSingle(region.LedId, region.LedFramMatrix, region.MatrixX, region.MatrixY);
            return ret;
        }

        /// <summary>
        /// Forwards isApp to HidDevice unchanged and returns its result.
        /// </summary>
        public virtual Boolean SetFlashMemoryAccess(bool isApp)
        {
            return HidDevice.SetFlashMemoryAccess(isApp);
        }
        /// <summary>
        /// Forwards open and bright to HidDevice unchanged and returns its result.
        /// </summary>
        public virtual Boolean SetLcdBrightness(byte open, byte bright)
        {
            return HidDevice.SetLcdBrightness(open, bright);
        }

        /// <summary>
        /// HidDevice writes both values through the ref parameters, and its boolean is returned as
        /// is.
        /// </summary>
        public virtual Boolean GetLcdBrightness(ref byte open, ref byte bright)
        {
            return HidDevice.GetLcdBrightness(ref open, ref bright);
        }
    }
}
