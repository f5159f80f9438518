/*
 * Per-frame renderers for the LED matrix of one region: snake, custom, emoji, area-reactive and
 * flowing-gradient effects, plus a refresh stub. Each call is one tick, and each renderer keeps
 * its progress in region.LedDynamic, mostly using LedTimer equal to zero as the cue to reload
 * colours from ledParam. The snake, emoji and area-reactive renderers add interval into LedTimer
 * and only produce a frame once a speed-dependent threshold is reached. A frame is built in a flat
 * Color array indexed row * MatrixY + column, matching the order of the per-LED state lists, and
 * is then copied into LedFramMatrix[row, column]. The bool result tells the caller whether a new
 * frame was written.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// Moves a snake one cell per frame towards a randomly placed point on the grid of
        /// LedAllIdsParams, where Flag -1 marks a free LED and Flag 1 a lit trail cell.
        /// SnakeParam.Flag switches between planning (0: pick a free point and build a list of
        /// straight legs in Direction) and moving (1: walk the current leg one cell per frame, with
        /// offset counting the steps). Returns false while the frame threshold has not yet been
        /// reached.
        /// </summary>
        public virtual bool MultiLedEffectSnake(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Speed 1 gives the slowest step (100) and speed 3 the fastest (40); any other value,
            // 2 or 0 included, uses 80. The value is compared with the accumulated interval total,
            // so with interval 20 a step happens every fifth, second or fourth call.
            int ledSnakeMoveInterval = 0;
            if (ledParam.Speed == 1)
            {
                ledSnakeMoveInterval = 100;
            }
            else if (ledParam.Speed == 3)
            {
                ledSnakeMoveInterval = 40;
            }
            else
            {
                ledSnakeMoveInterval = 80;
            }

            Color[] curColorMatrix;

            // Colour setup runs whenever the timer is exactly zero: on the first call, and again
            // whenever the reduction loop below brings the timer back to exactly zero (interval
            // 20, threshold 80: 20, 40, 60, 80, then 0).
            if (region.LedDynamic.LedTimer == 0)
            {
                List<Color> baseColorList = LedInterface.DataToColorArray(ledParam.ColorList);
                // With at least one user colour, the trail fades from the first one.
                if (baseColorList.Count > 0)
                {
                    // ColorList is rebuilt with eight entries: black at index 0, then seven
                    // dimming copies of the first user colour.
                    region.LedDynamic.SnakeParam.ColorList = new List<Color>();
                    region.LedDynamic.SnakeParam.SingleColor = baseColorList[0];
                    region.LedDynamic.SnakeParam.IsSingleColor = true;
                    Color minColor = Color.FromArgb(0xFF, 0x00, 0x00, 0x00);
                    region.LedDynamic.SnakeParam.ColorList.Add(minColor);
                    for (int i = 0; i < 7; i++)
                    {                        
                        // valueSize runs 1, 6/7, … 1/7 as i goes from 0 to 6, so a red channel of
                        // 210 gives roughly 210, 180, 150, 120, 90, 60, 30; the byte cast
                        // truncates any fraction.
                        double valueSize = (double)(7 - i) / 7;
                        minColor = Color.FromArgb(0xFF, (byte)(region.LedDynamic.SnakeParam.SingleColor.R * valueSize),
                            (byte)(region.LedDynamic.SnakeParam.SingleColor.G * valueSize),
                            (byte)(region.LedDynamic.SnakeParam.SingleColor.B * valueSize));
                        region.LedDynamic.SnakeParam.ColorList.Add(minColor); 
                    }
                }
                else
                {
                    region.LedDynamic.LineFingerParam.IsSingleColor = false;
                    region.LedDynamic.SnakeParam.ColorList = new List<Color>();
                    region.LedDynamic.SnakeParam.SingleColor = Color.FromArgb(0xFF, 0x00, 0x00, 0x00);
                    // With no user colours, seven random palette colours are used instead, with no
                    // black entry at index 0; the trail only reads indexes 1 to 5, so each lit
                    // cell shows the entry for its age.
                    for (int i = 0; i < 7; i++)
                    {
                        byte[] b = new byte[2];
                        // Two random bytes give a value from 0 to 65535, reduced modulo the
                        // palette length to choose an entry; the same index is logged first.
                        RNGCryptoServiceProvider p = new RNGCryptoServiceProvider();
                        p.GetBytes(b);
                        uint randNum = BitConverter.ToUInt16(b, 0);
                        DeviceBase.DebugString(string.Format("COLORIDS={0}", randNum % MatrixYParam.RAINDROP_COLOR.Length));
                        region.LedDynamic.SnakeParam.ColorList.Add(MatrixYParam.RAINDROP_COLOR[((long)(ulong)randNum) % MatrixYParam.RAINDROP_COLOR.Length]);
                    }
                }
            }

            // Accumulate elapsed time; until it reaches the speed threshold the frame is left
            // untouched and false tells the caller nothing new was drawn.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < ledSnakeMoveInterval)
            {
                return false;
            }
            // Keeps subtracting the threshold while the total is still at least one interval; with
            // interval 20 and threshold 80 the total 80 drops to 0 after one pass.
            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= ledSnakeMoveInterval;
            }

            // Fresh frame each tick: cells not written below stay default(Color), with all
            // channels zero.
            curColorMatrix = new Color[region.MatrixX * region.MatrixY];

            // Planning step: runs on the first frame and again after each point is reached.
            if (region.LedDynamic.SnakeParam.Flag == 0)
            {
                // Indexes of all free LEDs (Flag -1); the new point is placed on one of them.
                List<int> pointIds = new List<int>();
                int i = 0;
                foreach (LedAllIdsParam it in region.LedDynamic.LedAllIdsParams)
                {
                    if (it.Flag == -1)
                    {
                        pointIds.Add(i);
                    }
                    i++;
                }
                Random r = new Random();
                // With no free LED, pointIds.Count is 0 and the modulo throws
                // DivideByZeroException.
                region.LedDynamic.SnakeParam.PointId = pointIds[r.Next(0, 10000) % pointIds.Count];
                // isNextPoint marks the target cell until it is reached; PointColor is drawn there
                // and appended to ColorList once the point is eaten.
                region.LedDynamic.LedAllIdsParams[region.LedDynamic.SnakeParam.PointId].isNextPoint = true;
                region.LedDynamic.SnakeParam.PointColor = LedInterface.GetRandColor();

                // A flat index splits into a row (id / MatrixY, 0 to MatrixX - 1) and a column (id
                // % MatrixY). Direction codes step HeadId as follows: 1 is column - 1, 3 is column
                // + 1, 2 is row - 1, 4 is row + 1. A plan is a list of legs, each a direction and
                // a number of steps.
                int difValue = 0;
                // Point on the same row as the head: the plan is one run along the row, unless the
                // head is moving the opposite way; then it steps one row aside, runs the length
                // and steps back, so it never turns straight round.
                if (region.LedDynamic.SnakeParam.PointId / region.MatrixY == region.LedDynamic.SnakeParam.HeadId / region.MatrixY)
                {
                    if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > region.LedDynamic.SnakeParam.HeadId % region.MatrixY)
                    {
                        // Same row, so the index difference equals the column difference.
                        difValue = region.LedDynamic.SnakeParam.PointId - region.LedDynamic.SnakeParam.HeadId;
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 1)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            // The detour side follows the point's row: past the middle (row >
                            // MatrixX / 2) it steps to row - 1 first, otherwise to row + 1.
                            // Example: MatrixX 6, head at row 1 column 2 heading 1, point at row 1
                            // column 6; row 1 is not above 3, so the legs are 4×1, 3×4, 2×1.
                            if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > region.MatrixX / 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = difValue;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = difValue;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                            region.LedDynamic.SnakeParam.Direction[0].Length = difValue;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                    else
                    {
                        // Point in a lower column on the same row: the mirror of the case above,
                        // with direction 1 for the run and a detour only when the head is heading
                        // 3.
                        difValue = region.LedDynamic.SnakeParam.HeadId - region.LedDynamic.SnakeParam.PointId;

                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 3)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > region.MatrixX / 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Length = difValue;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Length = difValue;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                            region.LedDynamic.SnakeParam.Direction[0].Length = difValue;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                }
                else if (region.LedDynamic.SnakeParam.PointId % region.MatrixY == region.LedDynamic.SnakeParam.HeadId % region.MatrixY)
                {
                    // Point in the same column: the same scheme along rows, with direction 4 or 2
                    // for the run and a sideways detour through columns (1 then 3, or 3 then 1)
                    // only when the head is heading the opposite way.
                    if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > region.LedDynamic.SnakeParam.HeadId / region.MatrixY)
                    {
                        // Row difference, each step being MatrixY in flat-index terms.
                        difValue = (region.LedDynamic.SnakeParam.PointId / region.MatrixY - region.LedDynamic.SnakeParam.HeadId / region.MatrixY);
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 2)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            // The detour side follows the point's column: past the middle column
                            // it steps to column - 1 first, otherwise to column + 1.
                            if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > region.MatrixY / 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = difValue;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = difValue;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                            region.LedDynamic.SnakeParam.Direction[0].Length = difValue;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                    else
                    {
                        // Point in an earlier row: the run uses direction 2, with a detour only
                        // when the head is heading 4.
                        difValue = (region.LedDynamic.SnakeParam.HeadId / region.MatrixY - region.LedDynamic.SnakeParam.PointId / region.MatrixY);

                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 4)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > region.MatrixY / 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[1].Length = difValue;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[1].Length = difValue;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                            region.LedDynamic.SnakeParam.Direction[0].Length = difValue;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                }
                else
                {
                    // Point on a different row and column: two legs, one per axis. yDiff is the
                    // column change and xDiff the row change; both are non-zero here because the
                    // earlier branches caught equal rows and equal columns. Negative differences
                    // are negated into lengths, and for headings 1 to 4 the leg order is chosen so
                    // the first leg is never the reverse of DirectionCurrent.
                    int yDiff = (region.LedDynamic.SnakeParam.PointId % region.MatrixY - region.LedDynamic.SnakeParam.HeadId % region.MatrixY);
                    int xDiff = (region.LedDynamic.SnakeParam.PointId / region.MatrixY - region.LedDynamic.SnakeParam.HeadId / region.MatrixY);
                    region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[2];

                    if (yDiff > 0)
                    {
                        if (xDiff > 0)
                        {
                            // Example: head at row 2 column 1, point at row 4 column 5, so yDiff 4
                            // and xDiff 2. Heading 3 gives legs 3×4 then 4×2; heading 1 gives 4×2
                            // then 3×4, turning onto the row axis first.
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 4)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = xDiff;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = yDiff;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == 2 || region.LedDynamic.SnakeParam.DirectionCurrent == 3)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = yDiff;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = xDiff;
                            }
                        }
                        else
                        {
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -xDiff;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = yDiff;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == 3 || region.LedDynamic.SnakeParam.DirectionCurrent == 4)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = yDiff;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -xDiff;
                            }
                        }
                    }
                    else
                    {
                        if (xDiff > 0)
                        {
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -yDiff;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = xDiff;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == 3 || region.LedDynamic.SnakeParam.DirectionCurrent == 4)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = xDiff;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -yDiff;
                            }
                        }
                        else
                        {
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 4)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -yDiff;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -xDiff;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == 2 || region.LedDynamic.SnakeParam.DirectionCurrent == 3)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -xDiff;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -yDiff;
                            }
                        }
                    }

                    region.LedDynamic.SnakeParam.DirectionIndex = 0;
                }
                // The moving block below runs in this same call, so the first step of the new plan
                // is taken at once.
                region.LedDynamic.SnakeParam.Flag = 1;

            }
            if (region.LedDynamic.SnakeParam.Flag == 1)
            {
                // Still inside the current leg: age the trail, then advance the head one cell.
                if (region.LedDynamic.SnakeParam.offset < region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Length)
                {
                    int i = 0;
                    // The cell at HeadId is lit with age 0 and aged to 1 in the same pass, before
                    // HeadId moves, so the lit head lags the stored HeadId by one step. Every lit
                    // cell's ColorId rises by one per step, and a cell already at 5 is freed (Flag
                    // -1), so each cell stays lit for five steps with ColorId 1 to 5 before it can
                    // take a new point.
                    foreach (LedAllIdsParam it in region.LedDynamic.LedAllIdsParams)
                    {
                        if (i == region.LedDynamic.SnakeParam.HeadId)
                        {
                            it.Flag = 1;
                            it.ColorId = 0;
                        }

                        if (it.Flag == 1)
                        {
                            if (it.ColorId >= 5)
                            {
                                it.Flag = -1;
                                it.ColorId = 0;
                            }
                            else
                            {
                                it.ColorId += 1;
                            }
                        }
                        i += 1;
                    }

                    // HeadId is a flat index: row moves add or subtract MatrixY, column moves add
                    // or subtract 1.
                    int direction = region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Direction;
                    if (direction == 1)
                    {
                        region.LedDynamic.SnakeParam.HeadId -= 1;
                    }
                    else if (direction == 2)
                    {
                        region.LedDynamic.SnakeParam.HeadId -= region.MatrixY;
                        if (region.LedDynamic.SnakeParam.HeadId < 0)
                        {
                            region.LedDynamic.SnakeParam.HeadId = region.LedDynamic.SnakeParam.HeadId;
                        }
                    }
                    else if (direction == 3)
                    {
                        region.LedDynamic.SnakeParam.HeadId += 1;
                    }
                    else if (direction == 4)
                    {
                        region.LedDynamic.SnakeParam.HeadId += region.MatrixY;
                        if (region.LedDynamic.SnakeParam.HeadId > region.MatrixX * region.MatrixY)
                        {
                            region.LedDynamic.SnakeParam.HeadId = region.LedDynamic.SnakeParam.HeadId;
                        }
                    }
                    // offset counts the steps taken in the current leg.
                    region.LedDynamic.SnakeParam.offset += 1;
                }
                else if (region.LedDynamic.SnakeParam.offset == region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Length)
                {
                    // Leg finished, and no cell moves in this frame. After the last leg the point
                    // is reached: the final heading becomes DirectionCurrent for the next plan,
                    // Flag 0 starts planning on the next frame, and the eaten point's colour is
                    // appended to ColorList. Any other leg just hands over to the next one from
                    // offset 0.
                    if (region.LedDynamic.SnakeParam.DirectionIndex == region.LedDynamic.SnakeParam.Direction.Length - 1)
                    {
                        region.LedDynamic.SnakeParam.DirectionCurrent = region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Direction;
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                        region.LedDynamic.SnakeParam.Flag = 0;
                        region.LedDynamic.SnakeParam.offset = 0;
                        region.LedDynamic.SnakeParam.Length += 1;
                        region.LedDynamic.SnakeParam.ColorList.Add(region.LedDynamic.SnakeParam.PointColor);
                        region.LedDynamic.LedAllIdsParams[region.LedDynamic.SnakeParam.PointId].isNextPoint = false;
                    }
                    else
                    {
                        region.LedDynamic.SnakeParam.offset = 0;
                        region.LedDynamic.SnakeParam.DirectionIndex++;
                    }
                }
                // Draw: lit cells take ColorList[ColorId] (black for a negative id), free cells
                // are black except the target point in PointColor, and cells with any other Flag
                // keep default(Color).
                int count = 0;
                foreach (LedAllIdsParam it in region.LedDynamic.LedAllIdsParams)
                {
                    if (it.Flag == 1)
                    {
                        if (it.ColorId < 0)
                        {
                            curColorMatrix[count] = Colors.Black;
                        }
                        else
                        {
                            curColorMatrix[count] = region.LedDynamic.SnakeParam.ColorList[it.ColorId];
                        }
                    }
                    else if (it.Flag == -1)
                    {
                        if (count == region.LedDynamic.SnakeParam.PointId)
                        {
                            curColorMatrix[count] = region.LedDynamic.SnakeParam.PointColor;
                        }
                        else
                        {
                            curColorMatrix[count] = Colors.Black;
                        }
                    }
   
                    count += 1;
                }
            }

            // Row-major copy: LedFramMatrix[i, j] reads flat index i * MatrixY + j.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = curColorMatrix[i * region.MatrixY + j];
                }
            }

            return true;
        }
        /// <summary>
        /// Does nothing to the frame and always reports a new one.
        /// </summary>
        public virtual bool MultiLedEffectRefresh(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            return true;
        }
        /// <summary>
        /// Shows the user's per-LED colours and then asks the device to store them. LedTimer counts
        /// calls here, not milliseconds: the frame is loaded on the first call from a zero timer,
        /// true is returned on the 10th, 20th and 30th calls, the 40th call runs SaveCustomLed
        /// once, and from the 42nd call on the timer stays at 41 and every call returns false.
        /// </summary>
        public virtual bool MultiLedEffectCustom(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, byte profileId)
        {
            bool drawCurMatrix = false;

            if (region.LedDynamic.LedTimer == 0)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        // Three list entries (R, G, B) per LED in row-major order; with MatrixY
                        // 10, row 1 column 2 starts at (1 * 10 + 2) * 3 = 36. The list must hold
                        // at least MatrixX * MatrixY * 3 entries.
                        int keyIndex = (i * region.MatrixY + j) * 3;
                        region.LedFramMatrix[i, j] = Color.FromRgb((byte)ledParam.CustomColorList[keyIndex], (byte)ledParam.CustomColorList[keyIndex + 1], (byte)ledParam.CustomColorList[keyIndex + 2]);
                    }
                }
            }

            if (region.LedDynamic.LedTimer <= 30)
            {
                region.LedDynamic.LedTimer++;
                if (region.LedDynamic.LedTimer % 10 == 0)
                {
                    drawCurMatrix = true;
                }
            }
            else if (region.LedDynamic.LedTimer <= 40)
            {
                region.LedDynamic.LedTimer++;
                // On the 40th counted call, SaveCustomLed gets profileId and the region's LedId;
                // the cast throws InvalidCastException if device is not a TgDevice.
                if (region.LedDynamic.LedTimer % 10 == 0)
                {
                    ((TgDevice)device).HidDevice.SaveCustomLed(profileId, region.LedId);
                }
            }

            return drawCurMatrix;
        }

        /// <summary>
        /// Index lists for the three emoji shapes; each entry is an index into
        /// region.LedDynamic.LedLoveKeyParams, picked by emojiId 0, 1 and 2 below.
        /// </summary>
        public virtual List<int> LedLoveMatrix { get; set; }
        public virtual List<int> LedStarMatrix { get; set; }
        public virtual List<int> LedMoonMatrix { get; set; }
        /// <summary>
        /// Pulses one emoji shape over a background colour. Shape LEDs cycle between Step 2
        /// (brightening) and Step 3 (dimming) in 0.05 opacity steps, so one full pulse takes about
        /// 40 frames, while LEDs with Step -1 show the background. Frame timing works as in the
        /// snake effect, with the same thresholds of 100, 40 and 80.
        /// </summary>
        public virtual bool MultiLedEffectEmoji(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, int emojiId)
        {
            int LedEmojiInterval = 0;
            if (ledParam.Speed == 1)
            {
                LedEmojiInterval = 100;
            }
            else if (ledParam.Speed == 3)
            {
                LedEmojiInterval = 40;
            }
            else
            {
                LedEmojiInterval = 80;
            }

            // One-time shape setup, gated by LoveParam.Flag rather than the timer. emojiId 3 and
            // unknown ids leave Points as an empty list, so no LED enters the pulse; a null shape
            // property makes the foreach below throw NullReferenceException.
            if (region.LedDynamic.LoveParam.Flag == 0)
            {
                List<Color> baseColorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (baseColorList.Count > 0)
                {
                    region.LedDynamic.LoveParam.BgColour = baseColorList[0];
                }
                else
                {
                    // Without a user colour the background falls back to opaque blue.
                    region.LedDynamic.LoveParam.BgColour = Color.FromArgb(0xFF, 0, 0, 0xFF);
                }
                region.LedDynamic.LoveParam.Points = new List<int>();

                switch (emojiId)
                {
                    case 0:
                        region.LedDynamic.LoveParam.Points = LedLoveMatrix;
                        region.LedDynamic.LoveParam.Colour = Color.FromArgb(0xFF, 0xFF, 0, 0);
                        break;
                    case 1:
                        region.LedDynamic.LoveParam.Points = LedStarMatrix;
                        region.LedDynamic.LoveParam.Colour = Color.FromArgb(0xFF, 0xFF, 0x80, 0);
                        break;
                    case 2:
                        region.LedDynamic.LoveParam.Points = LedMoonMatrix;
                        region.LedDynamic.LoveParam.Colour = Color.FromArgb(0xFF, 0x00, 0x00, 0xFF);
                        break;
                    case 3:
                        //暂时保留
                        break;
                    default:
                        break;
                }

                // Each shape index starts pulsing at Step 2; every index must lie within
                // LedLoveKeyParams.
                foreach (var item in region.LedDynamic.LoveParam.Points)
                {
                    region.LedDynamic.LedLoveKeyParams[item].Step = 2;
                }
                region.LedDynamic.LoveParam.Flag = 1;
            }

            // The background is reloaded each time the timer is zero, so colour changes reach this
            // effect without repeating the shape setup.
            if (region.LedDynamic.LedTimer == 0)
            {
                List<Color> baseColorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (baseColorList.Count > 0)
                {
                    region.LedDynamic.LoveParam.BgColour = baseColorList[0];
                }
                else
                {
                    region.LedDynamic.LoveParam.BgColour = Color.FromArgb(0xFF, 0, 0, 0xFF);
                }
            }

            // Same accumulation and reduction as in the snake effect.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < LedEmojiInterval)
            {
                return false;
            }
            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= LedEmojiInterval;
            }

            int sindex = 0;
            Color[] curColorMatrix = new Color[region.MatrixX * region.MatrixY];

            // LedLoveKeyParams is walked in row-major order, so the position sindex is the flat
            // frame index.
            foreach (LedLoveKeyParam loveKey in region.LedDynamic.LedLoveKeyParams)
            {
                if (loveKey.Step == 2)
                {
                    // Opacity rises by 0.05 and is clamped to 1 once it reaches or passes it,
                    // which flips the key to dimming. The drawn colour scales each channel of
                    // Colour: opacity 0.5 on the emojiId 1 colour (255, 128, 0) gives (127, 64,
                    // 0).
                    if (loveKey.Opacity < 1)
                    {
                        loveKey.Opacity += 0.05;
                    }
                    if (loveKey.Opacity >= 1)
                    {
                        loveKey.Opacity = 1.00;
                        loveKey.Step = 3;
                    }

                    curColorMatrix[sindex] = Color.FromArgb(0xFF, (byte)(loveKey.Opacity * region.LedDynamic.LoveParam.Colour.R),
                        (byte)(loveKey.Opacity * region.LedDynamic.LoveParam.Colour.G), (byte)(loveKey.Opacity * region.LedDynamic.LoveParam.Colour.B));
                }
                else if (loveKey.Step == 3)
                {
                    // Mirror of brightening: down by 0.05 to a floor of 0, then back to Step 2.
                    // Keys whose Step is not 2, 3 or -1 keep default(Color).
                    if (loveKey.Opacity > 0)
                    {
                        loveKey.Opacity -= 0.05;
                    }
                    if (loveKey.Opacity <= 0)
                    {
                        loveKey.Opacity = 0.00;
                        loveKey.Step = 2;
                    }
                    curColorMatrix[sindex] = Color.FromArgb(0xFF, (byte)(loveKey.Opacity * region.LedDynamic.LoveParam.Colour.R),
                        (byte)(loveKey.Opacity * region.LedDynamic.LoveParam.Colour.G), (byte)(loveKey.Opacity * region.LedDynamic.LoveParam.Colour.B));
                }
                else if (loveKey.Step == -1)
                {
                    curColorMatrix[sindex] = region.LedDynamic.LoveParam.BgColour;
                }

                sindex++;
            }

            // Same row-major copy as in the other effects.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = curColorMatrix[i * region.MatrixY + j];
                }
            }

            return true;
        }
        /// <summary>
        /// Reacts to per-LED Step markers. The LEDs that GetAreaReactiveIds returns for the Step 0
        /// indexes are lit steadily in the effect colour (Step 2); those it returns for the Step 1
        /// indexes are put into a fade (Step 4) that ends at Step -1. Thresholds are 80, 40 and 60
        /// for speed 1, speed 3 and any other speed.
        /// </summary>
        public virtual bool MultiLedEffectAreaReactive(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            int LedEmojiInterval = 0;
            if (ledParam.Speed == 1)
            {
                LedEmojiInterval = 80;
            }
            else if (ledParam.Speed == 3)
            {
                LedEmojiInterval = 40;
            }
            else
            {
                LedEmojiInterval = 60;
            }

            // Effect colour: the first user colour, or else a random palette entry picked as in
            // the snake effect; reloaded each time the timer is zero.
            if (region.LedDynamic.LedTimer == 0)
            {
                List<Color> baseColorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (baseColorList.Count > 0)
                {
                    region.LedDynamic.AreaReactive.Colour = baseColorList[0];
                }
                else
                {
                    byte[] arr_b = new byte[2];
                    RNGCryptoServiceProvider rNGCryptoServiceProvider = new RNGCryptoServiceProvider();
                    rNGCryptoServiceProvider.GetBytes(arr_b);
                    uint randNum = BitConverter.ToUInt16(arr_b, 0);
                    region.LedDynamic.AreaReactive.Colour = MatrixYParam.RAINDROP_COLOR[((long)(ulong)randNum) % MatrixYParam.RAINDROP_COLOR.Length];
                }
            }

            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < LedEmojiInterval)
            {
                return false;
            }
            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= LedEmojiInterval;
            }

            int sindex = 0;
            // Flat indexes grouped by marker, captured before this frame changes any Step.
            List<int> step0Ids = new List<int>();
            List<int> step1Ids = new List<int>();
            foreach (LedAreaReactive it in region.LedDynamic.AreaReactiveParams)
            {
                if (it.Step == 0)
                {
                    step0Ids.Add(sindex);
                }
                if (it.Step == 1)
                {
                    step1Ids.Add(sindex);
                }
                sindex++;
            }

            // Start from opaque black, so LEDs with other Step values show black rather than
            // default(Color).
            Color[] curColorMatrix = new Color[region.MatrixX * region.MatrixY];
            for (int i = 0; i < curColorMatrix.Length; i++)
            {
                curColorMatrix[i] = Color.FromArgb(0xFF, 0x00, 0x00, 0x00);
            }

            // Both lookups use the snapshots above. Steps change before drawing, so an LED
            // switched to Step 2 or 4 is drawn in this same frame; an id returned by both calls
            // ends at Step 4, since that loop runs last.
            List<int> reactiveIds = GetAreaReactiveIds(region, step0Ids);
            List<int> outLineActiveIds = GetAreaReactiveIds(region, step1Ids);
            foreach (int it in reactiveIds)
            {
                region.LedDynamic.AreaReactiveParams[it].Colour = region.LedDynamic.AreaReactive.Colour;
                region.LedDynamic.AreaReactiveParams[it].Opacity = 100;
                region.LedDynamic.AreaReactiveParams[it].Step = 2;
            }
            foreach (int it in outLineActiveIds)
            {
                region.LedDynamic.AreaReactiveParams[it].Opacity = 100;
                region.LedDynamic.AreaReactiveParams[it].Step = 4;
            }

            int count = 0;
            foreach (LedAreaReactive it in region.LedDynamic.AreaReactiveParams)
            {
                // Fading LED: drawn with Colour scaled by Opacity / 100, then Opacity drops by 5.
                // Unless selected again, it is drawn at 100, 95, … 0 over 21 frames; the next drop
                // goes below zero and resets it to Step -1, black Colour and Opacity 100.
                if (it.Step == 4)
                {
                    Color rtColor = new Color();
                    rtColor.A = 0xFF;
                    rtColor.R = (byte)(it.Colour.R * (float)(it.Opacity / 100));
                    rtColor.G = (byte)(it.Colour.G * (float)(it.Opacity / 100));
                    rtColor.B = (byte)(it.Colour.B * (float)(it.Opacity / 100));
                    it.Opacity -= 5;
                    curColorMatrix[count] = rtColor;

                    if (it.Opacity < 0)
                    {
                        it.Opacity = 100;
                        it.Step = -1;
                        it.Colour = Color.FromArgb(0xFF, 0, 0, 0);
                    }
                }
                // Steady LED: Opacity is not changed here, so it keeps the value set on activation
                // (100) until its Step is changed.
                if (it.Step == 2)
                {
                    Color rtColor = new Color();
                    rtColor.A = 0xFF;
                    rtColor.R = (byte)(it.Colour.R * (float)(it.Opacity / 100));
                    rtColor.G = (byte)(it.Colour.G * (float)(it.Opacity / 100));
                    rtColor.B = (byte)(it.Colour.B * (float)(it.Opacity / 100));
                    curColorMatrix[count] = rtColor;
                }
                count++;
            }

            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = curColorMatrix[i * region.MatrixY + j];
                }
            }

            return true;
        }
        /// <summary>
        /// Draws a moving gradient. Each LED's phase grows with its distance from the middle column
        /// plus a per-row offset, shifted by a delay that falls by 140 on every call, and is passed
        /// to Calculate_rgb. There is no frame threshold, so every call draws and returns true.
        /// </summary>
        public virtual bool MultiLedEffectFluxay(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            int ledFluxayMoveInterval = 140;
            if (ledParam.Speed == 1)
            {
                region.LedDynamic.FluxayParam.GradientValue = 12000;
            }
            else if (ledParam.Speed == 3)
            {
                // C# has no octal literals, so 03000 and 08000 are the decimal values 3000 and
                // 8000.
                region.LedDynamic.FluxayParam.GradientValue = 03000;
            }
            else
            {
                region.LedDynamic.FluxayParam.GradientValue = 08000;
            }

            // DelayTmr restarts at zero with the timer and then falls by 140 per call, whatever
            // the interval. Because the phase is taken modulo GradientValue, it repeats every
            // GradientValue / 140 calls, about 57 calls for 8000.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.FluxayParam.DelayTmr = 0;
            }
            region.LedDynamic.LedTimer += interval;
            region.LedDynamic.FluxayParam.DelayTmr -= ledFluxayMoveInterval;

            Color[] curColorMatrix = new Color[region.MatrixX * region.MatrixY];

            // sIndex is the middle column. verticleIndex holds one offset per row and is indexed
            // by row, so a MatrixX above 6 runs past its end and throws IndexOutOfRangeException.
            int sIndex = region.MatrixY / 2;
            int[] verticleIndex = { 6, 4, 2, 0, 2, 4 };
            // Here y is the row (up to MatrixX) and x the column (up to MatrixY); the flat index
            // is still row * MatrixY + column.
            for (int y = 0; y < region.MatrixX; y++)
            {
                for (int x = 0; x < region.MatrixY; x++)
                {
                    // The phase is ((delayPos * G / 12 + DelayTmr) % G) * 3, since % and * bind
                    // equally and group left to right. With G 8000, middle column 5, column 7 and
                    // row 0 on the first call: delayPos 2 + 6 = 8, 8 * 8000 / 12 ≈ 5333, minus 140
                    // ≈ 5193, times 3 ≈ 15579. Once DelayTmr outweighs the offset the sum turns
                    // negative, and because C# % keeps the dividend's sign, the phase passed on is
                    // then negative.
                    int delayPos = Math.Abs(x - sIndex) + verticleIndex[y];
                    curColorMatrix[y * region.MatrixY + x] = Calculate_rgb(region.LedDynamic.FluxayParam.GradientValue,
                        (delayPos * region.LedDynamic.FluxayParam.GradientValue / 12 +
                        region.LedDynamic.FluxayParam.DelayTmr) % region.LedDynamic.FluxayParam.GradientValue * 3);
                }
            }

            // Same row-major copy into LedFramMatrix as in the other effects.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = curColorMatrix[i * region.MatrixY + j];
                }
            }
            return true;
        }
    }
}
