/*
 * Renders three reactive LED effects into region.LedFramMatrix and keeps all animation state in
 * region.LedDynamic between calls. Each method first turns newly reported ReactiveParams entries
 * (Step 0) into per-LED state and marks them consumed with -1. It then advances every LED, builds
 * a flat colour array indexed row * MatrixY + column, and copies that array into the matrix. The
 * line-finger and cartoon effects build their palette when LedTimer is 0. They draw only once the
 * accumulated interval reaches a speed-dependent wait and return false otherwise, and the cartoon
 * effect also runs a phase machine stored in CartoonParam.Flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media;

namespace BelteTor
{
	public partial class TgDevice : TgDeviceBase
	{
		/// <summary>
		/// Lights a triggered LED and ripples outward along its row: each LED in the row waits as
		/// many frames as its distance from the trigger, then plays the palette from slot 1 to the
		/// end and goes dark. Returns true only on calls that write a frame.
		/// </summary>
		public virtual bool MultiLedEffectLineFinger(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			int wait = 0;
			if (ledParam.Speed == LedSpeedLevel.SpeedFast)
			{
				wait = 80;
			}
			else if (ledParam.Speed == LedSpeedLevel.SpeedSlow)
			{
				wait = VA1;
			}
			else
			{
				wait = 60;
			}
			// A zero timer means a first call or a timer that came out exactly zero after the
			// subtraction below, and in both cases the palette is rebuilt.
			if (region.LedDynamic.LedTimer == 0)
			{
				List<System.Windows.Media.Color> colors = LedInterface.DataToColorArray(ledParam.ColorList);
				if (colors.Count > 0)
				{
					region.LedDynamic.LineFingerParam.MultiColours = new System.Windows.Media.Color[MAX_LINEFINGER_LED];
					region.LedDynamic.LineFingerParam.SingleColor = colors[0];
					region.LedDynamic.LineFingerParam.IsSingleColor = true;

					System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(0xFF, 0x0, 0x0, 0x0);
					region.LedDynamic.LineFingerParam.MultiColours[0] = color;
					for (int i = 0; i < MAX_LINEFINGER_LED - 1; i++)
					{
						// Slot 0 is black and slots 1 to MAX_LINEFINGER_LED-1 fade the first
						// configured colour linearly; with MAX_LINEFINGER_LED 5 the factors are 1,
						// 0.75, 0.5 and 0.25, so slot 1 is full brightness.
						double modulus = (MAX_LINEFINGER_LED - 1 - i) / ((MAX_LINEFINGER_LED - 1) * 1.0);

						color = System.Windows.Media.Color.FromArgb(0xFF,
							(byte)(region.LedDynamic.LineFingerParam.SingleColor.R * modulus),
							(byte)(region.LedDynamic.LineFingerParam.SingleColor.G * modulus),
							(byte)(region.LedDynamic.LineFingerParam.SingleColor.B * modulus));
						region.LedDynamic.LineFingerParam.MultiColours[i + 1] = color;
					}
				}
				else
				{
					// Without a configured colour, each slot after black gets a RAINDROP_COLOR
					// entry picked by a 16-bit random number modulo the table length.
					region.LedDynamic.LineFingerParam.IsSingleColor = false;
					region.LedDynamic.LineFingerParam.MultiColours = new System.Windows.Media.Color[MAX_LINEFINGER_LED];
					region.LedDynamic.LineFingerParam.MultiColours[0] = System.Windows.Media.Color.FromArgb(0xff, 0x0, 0x0, 0x0);
					for (int i = 0; i < MAX_LINEFINGER_LED - 1; i++)
					{
						byte[] buffer = new byte[2]; ;
						RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
						rng.GetBytes(buffer);
						uint integer = System.BitConverter.ToUInt16(buffer, 0);
						region.LedDynamic.LineFingerParam.MultiColours[i + 1] = MatrixYParam.RAINDROP_COLOR[integer % MatrixYParam.RAINDROP_COLOR.Length];
					}
				}
			}

			// Time is accumulated per call, and calls before wait is reached draw nothing.
			region.LedDynamic.LedTimer += interval;
			if (region.LedDynamic.LedTimer < wait)
			{
				return false;
			}
			// Subtracts wait until the remainder is below one interval and carries that remainder
			// into the next call.
			while (region.LedDynamic.LedTimer >= interval)
			{
				region.LedDynamic.LedTimer -= wait;
			}


			int ids = 0;
			foreach (LedReactiveParam reactiveParam in region.LedDynamic.ReactiveParams)
			{
				// Step 0 is a fresh trigger at the LED with this index; setting it to -1 consumes
				// it so it fires once.
				if (reactiveParam.Step == 0)
				{
					reactiveParam.Step = -1;
					// start counts LEDs from the trigger back to its row's first column and end
					// counts those after it to the last column, each given a delay equal to its
					// distance. With MatrixY 6 and ids 8 (row 1, column 2), start 3 gives indices
					// 8, 7, 6 delays 0, 1, 2, and end 3 gives indices 8 to 11 delays 0 to 3.
					int start = ids % region.MatrixY + 1;
					int end = region.MatrixY - (ids % region.MatrixY) - 1;
					for (int i = 0; i < start; i++)
					{
						region.LedDynamic.LineFingerParams[ids - i].Offset = i;
						region.LedDynamic.LineFingerParams[ids - i].ColorId = 0;
					}
					for (int i = 0; i <= end; i++)
					{
						region.LedDynamic.LineFingerParams[ids + i].Offset = i;
						region.LedDynamic.LineFingerParams[ids + i].ColorId = 0;
					}
				}
				ids++;
			}


			System.Windows.Media.Color[] colorArray = new System.Windows.Media.Color[region.MatrixX * region.MatrixY];
			int kk = 0;
			foreach (LedLineFingerParam LineFingerParam in region.LedDynamic.LineFingerParams)
			{
				// A pending delay counts down one per frame; the frame it leaves 0 sets Step 1,
				// and Offset rests at -1 when idle.
				if (LineFingerParam.Offset != -1)
				{
					if (LineFingerParam.Offset == 0)
					{
						LineFingerParam.Step = 1;
					}
					LineFingerParam.Offset--;
					LineFingerParam.Offset = LineFingerParam.Offset < -1 ? -1 : LineFingerParam.Offset;
				}
				// An LED whose delay has run out walks ColorId one slot per frame, starting at
				// slot 1 on that same frame; past the last slot it goes back to black and idle.
				if (LineFingerParam.Offset == -1 && LineFingerParam.Step == 1)
				{
					LineFingerParam.ColorId++;
					if (LineFingerParam.ColorId >= MAX_LINEFINGER_LED)
					{
						LineFingerParam.Step = -1;
						LineFingerParam.Offset = -1;
						LineFingerParam.ColorId = 0;
					}
				}

				// ColorId 0 is black, so idle LEDs render dark.
				colorArray[kk] = region.LedDynamic.LineFingerParam.MultiColours[LineFingerParam.ColorId];
				kk++;
			}

			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					// Row-major copy: LED i*MatrixY + j goes to cell [i, j], the order the per-LED
					// lists are walked in.
					region.LedFramMatrix[i, j] = colorArray[i * region.MatrixY + j];
				}
			}
			return true;
		}

		/// <summary>
		/// Gives each LED triggered on this call a new random colour, which it keeps until its next
		/// trigger. Has no timer and writes a frame on every call.
		/// </summary>
		public virtual bool MultiLedEffectSingleLightUp(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
		{
			int ids = 0;
			foreach (LedReactiveParam reactiveParam in region.LedDynamic.ReactiveParams)
			{
				if (reactiveParam.Step == 0)
				{
					reactiveParam.Step = -1;
					// LastFlag marks a trigger in this call only, while Flag counts triggers so
					// far; the loop below reads both.
					region.LedDynamic.singleLightUpParams[ids].LastFlag = 1;
					region.LedDynamic.singleLightUpParams[ids].Flag++;
				}
				else
				{
					region.LedDynamic.singleLightUpParams[ids].LastFlag = 0;
				}
				ids++;
			}

			System.Windows.Media.Color[] colorArray = new System.Windows.Media.Color[region.MatrixX * region.MatrixY];
			int kk = 0;
			foreach (LedSingleLightUpParam singleLightUp in region.LedDynamic.singleLightUpParams)
			{
				// Only LEDs triggered on this call change colour; all others keep their stored
				// Colour.
				if (singleLightUp.Flag != 0 && singleLightUp.LastFlag == 1)
				{
					singleLightUp.Colour = LedInterface.GetRandColor();
				}
				colorArray[kk] = singleLightUp.Colour;
				kk++;
			}

			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					region.LedFramMatrix[i, j] = colorArray[i * region.MatrixY + j];
				}
			}
			return true;
		}

		/// <summary>
		/// Runs phases held in CartoonParam.Flag: 0 set-up, 1 staggered sweep in the outer rows, 2
		/// colour cycling in a centre band, 3 two dots per row moving outward, 4 pause, then back
		/// to 0. The phase blocks are checked in order, so a block that changes Flag lets the next
		/// phase run in the same call.
		/// </summary>
		public virtual bool MultiLedEffectCartoon(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			int wait = 0;
			if (ledParam.Speed == LedSpeedLevel.SpeedFast)
			{
				wait = 80;
			}
			else if (ledParam.Speed == LedSpeedLevel.SpeedSlow)
			{
				wait = 40;
			}
			else
			{
				wait = 60;
			}

			if (region.LedDynamic.LedTimer == 0)
			{
				// Palette has MatrixX + 1 slots: black at 0, then the first colour scaled by
				// (MatrixX - i) / MatrixX, giving factors 1, 0.75, 0.5, 0.25 for MatrixX 4. Phase
				// 3 picks slot row + 1.
				region.LedDynamic.CartoonParam.colors = new System.Windows.Media.Color[region.MatrixX + 1];
				List<System.Windows.Media.Color> colors = LedInterface.DataToColorArray(ledParam.ColorList);
				if (colors.Count > 0)
				{
					region.LedDynamic.CartoonParam.SingleColor = colors[0];
					region.LedDynamic.CartoonParam.IsSingleColor = true;

					System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(0xFF, 0x0, 0x0, 0x0);
					region.LedDynamic.CartoonParam.colors[0] = color;
					for (int i = 0; i < region.MatrixX; i++)
					{
						double modulus = (region.MatrixX - i) / (region.MatrixX * 1.0);

						color = System.Windows.Media.Color.FromArgb(0xFF,
							(byte)(region.LedDynamic.CartoonParam.SingleColor.R * modulus),
							(byte)(region.LedDynamic.CartoonParam.SingleColor.G * modulus),
							(byte)(region.LedDynamic.CartoonParam.SingleColor.B * modulus));
						region.LedDynamic.CartoonParam.colors[i + 1] = color;
					}
				}
				else
				{
					region.LedDynamic.CartoonParam.IsSingleColor = false;
					region.LedDynamic.CartoonParam.colors[0] = System.Windows.Media.Color.FromArgb(0xff, 0x0, 0x0, 0x0);
					for (int i = 0; i < region.MatrixX; i++)
					{
						byte[] buffer = new byte[2]; ;
						RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
						rng.GetBytes(buffer);
						uint integer = System.BitConverter.ToUInt16(buffer, 0);
						DeviceBase.DebugString(string.Format("COLORIDS={0}", integer % MatrixYParam.RAINDROP_COLOR.Length));
						region.LedDynamic.CartoonParam.colors[i + 1] = MatrixYParam.RAINDROP_COLOR[integer % MatrixYParam.RAINDROP_COLOR.Length];
					}
				}
			}

			region.LedDynamic.LedTimer += interval;
			if (region.LedDynamic.LedTimer < wait)
			{
				return false;
			}
			while (region.LedDynamic.LedTimer >= interval)
			{
				region.LedDynamic.LedTimer -= wait;
			}

			System.Windows.Media.Color[] colorArray = new System.Windows.Media.Color[region.MatrixX * region.MatrixY];
			if (region.LedDynamic.CartoonParam.Flag == 0)
			{
				// AllMidIds collects four consecutive indices from MidIds-1 to MidIds+2 in every
				// row but the first and last; with MatrixY 8, row 1 gives 11, 12, 13, 14.
				region.LedDynamic.CartoonParam.MidIds = region.MatrixY / 2;
				region.LedDynamic.CartoonParam.AllMidIds = new List<int>();
				for (int i = 0; i < region.MatrixX - 2; i++)
				{
					region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (i + 1) - 1 + region.LedDynamic.CartoonParam.MidIds);
					region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (i + 1) + region.LedDynamic.CartoonParam.MidIds);
					region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (i + 1) + 1 + region.LedDynamic.CartoonParam.MidIds);
					region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (i + 1) + 2 + region.LedDynamic.CartoonParam.MidIds);
				}
				int ids = 0;
				// Starts the sweep: the first MidIds columns of rows 0 and 1, and the mirrored
				// last MidIds positions of the last two rows, get delays equal to their distance
				// from their row's end.
				foreach (LedCarParam LedCarParam in region.LedDynamic.LedCarParams)
				{
					for (int j = 0; j < region.LedDynamic.CartoonParam.MidIds; j++)
					{
						if (ids == j || ids == region.MatrixY + j)
						{
							LedCarParam.Flag = 1;
							LedCarParam.Offset = j;
						}
						if (ids == region.MatrixY * region.MatrixX - 1 - j || ids == (region.MatrixY * region.MatrixX - 1 - j) - region.MatrixY)
						{
							LedCarParam.Flag = 1;
							LedCarParam.Offset = j;
						}
					}
					ids++;
				}
				region.LedDynamic.CartoonParam.Flag = 1;
			}

			if (region.LedDynamic.CartoonParam.Flag == 1)
			{
				int kk = 0;
				int jj = 0;
				foreach (LedCarParam LedCarParam in region.LedDynamic.LedCarParams)
				{
					// Same countdown as the line-finger effect, but the fade ends before slot
					// MatrixX - 1.
					if (LedCarParam.Offset != -1)
					{
						if (LedCarParam.Offset == 0)
						{
							LedCarParam.Step = 1;
						}
						LedCarParam.Offset--;
						LedCarParam.Offset = LedCarParam.Offset < -1 ? -1 : LedCarParam.Offset;
					}
					// jj counts LEDs with no pending delay, including those still fading, and the
					// sweep ends once every LED qualifies.
					if(LedCarParam.Offset == -1)
					{
						jj++;
						if (LedCarParam.Step == 1)
						{
							LedCarParam.ColorId++;
							if (LedCarParam.ColorId >= region.MatrixX - 1)
							{
								LedCarParam.Step = -1;
								LedCarParam.Offset = -1;
								LedCarParam.ColorId = 0;
							}
						}
					}
					colorArray[kk] = region.LedDynamic.CartoonParam.colors[LedCarParam.ColorId];
					kk++;
				}
				if (jj == region.MatrixX * region.MatrixY)
				{
					region.LedDynamic.CartoonParam.Flag = 2;
					int ids = 0;
					foreach (LedCarParam LedCarParam in region.LedDynamic.LedCarParams)
					{
						foreach (int i in region.LedDynamic.CartoonParam.AllMidIds)
						{
							if (ids == i)
							{
								LedCarParam.Step = 2;
								// Each centre-band LED starts at slot index % (colors.Length - 1)
								// + 1; with MatrixX 6 and a length of 7, index 11 starts at slot
								// 6. Flag is reused as a frame counter.
								LedCarParam.ColorId = (i % (region.LedDynamic.CartoonParam.colors.Length - 1)) + 1;
								LedCarParam.Flag = 0;
							}
						}
						ids++;
					}
				}
			}

			if (region.LedDynamic.CartoonParam.Flag == 2)
			{
				int kk = 0;
				foreach (LedCarParam LedCarParam in region.LedDynamic.LedCarParams)
				{
					if (LedCarParam.Step == 2)
					{
						LedCarParam.Flag++;
						// Every third frame the slot moves on, and the increment plus the modulo
						// step two slots at a time within 1 to MatrixX; with MatrixX 6 that gives
						// 1, 3, 5, 1 or 2, 4, 6, 2.
						if (LedCarParam.Flag % 3 == 0)
						{
							LedCarParam.ColorId++;
							LedCarParam.ColorId = (LedCarParam.ColorId % (region.LedDynamic.CartoonParam.colors.Length - 1)) + 1;
						}
						// All band LEDs start counting together, so they reach frame 39 (thirteen
						// colour steps) on the same call.
						if (LedCarParam.Flag == 39)
						{
							region.LedDynamic.CartoonParam.Flag = 3;
							region.LedDynamic.CartoonParam.Offset = 0;
						}
					}
					else
					{
						// LEDs outside the band stay black during this phase.
						LedCarParam.ColorId = 0;
					}
					colorArray[kk] = region.LedDynamic.CartoonParam.colors[LedCarParam.ColorId];
					kk++;
				}
			}

			if (region.LedDynamic.CartoonParam.Flag == 3)
			{
				// colorArray is freshly allocated, so only two dots per row are lit, and pre and
				// post are their distances left and right of MidIds, clamped to the row. With
				// MatrixY 8 and MidIds 4, Offset 2 lights columns 2 and 6, and Offset 4 lights
				// columns 0 and 7.
				for (int i = 0; i < region.MatrixX; i++)
				{
					int pre = region.LedDynamic.CartoonParam.MidIds - region.LedDynamic.CartoonParam.Offset > 0 ? region.LedDynamic.CartoonParam.Offset : region.LedDynamic.CartoonParam.MidIds;
					int post = region.LedDynamic.CartoonParam.MidIds + region.LedDynamic.CartoonParam.Offset >= region.MatrixY ? region.MatrixY - 1 - region.LedDynamic.CartoonParam.MidIds : region.LedDynamic.CartoonParam.Offset;
					colorArray[region.MatrixY * i + region.LedDynamic.CartoonParam.MidIds - pre] = region.LedDynamic.CartoonParam.colors[i + 1];
					if (region.MatrixY * i + region.LedDynamic.CartoonParam.MidIds + post < colorArray.Length)
					{
						colorArray[region.MatrixY * i + region.LedDynamic.CartoonParam.MidIds + post] = region.LedDynamic.CartoonParam.colors[i + 1];
					}
				}
				// Once Offset passes MidIds, every LED is reset to idle and this frame is
				// overwritten with black, so the next phase 0 set-up starts clean.
				if (region.LedDynamic.CartoonParam.Offset > region.LedDynamic.CartoonParam.MidIds)
				{
					region.LedDynamic.CartoonParam.Flag = 4;
					int ids = 0;
					foreach (LedCarParam LedCarParam in region.LedDynamic.LedCarParams)
					{
						LedCarParam.Offset = -1;
						LedCarParam.Flag = -1;
						LedCarParam.ColorId = 0;
						LedCarParam.Step = -1;
						colorArray[ids] = region.LedDynamic.CartoonParam.colors[LedCarParam.ColorId];
						ids++;
					}
				}
				region.LedDynamic.CartoonParam.Offset++;
			}
			// Counts frames until Offset exceeds twice MidIds, then phase 0 starts again. On later
			// calls nothing is written to colorArray, so the matrix gets default all-zero colours.
			if (region.LedDynamic.CartoonParam.Flag == 4)
			{
				region.LedDynamic.CartoonParam.Offset++;
				if (region.LedDynamic.CartoonParam.Offset > region.LedDynamic.CartoonParam.MidIds * 2)
				{
					region.LedDynamic.CartoonParam.Flag = 0;
				}
			}
			// Copied row-major, matching the index arithmetic used by the phases above.
			for (int i = 0; i < region.MatrixX; i++)
			{
				for (int j = 0; j < region.MatrixY; j++)
				{
					region.LedFramMatrix[i, j] = colorArray[i * region.MatrixY + j];
				}
			}
			return true;
		}

	}
}
