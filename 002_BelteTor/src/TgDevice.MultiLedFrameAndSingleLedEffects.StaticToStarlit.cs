/*
 * Computes one frame of LED lighting per call for a device's regions and, on the multi-region
 * path, sends it to the hardware. SetMultiLedFrame looks up a region and its profile parameters by
 * the same index, waits out the boot animation, runs the effect transition and dispatches on the
 * active effect. When the effect succeeds, it pushes region.LedFramMatrix through SetHidLedFrame.
 * Each effect writes colours into that shared matrix and keeps its progress between calls in
 * region.LedDynamic, so repeated calls animate it. Several single-region methods return false on
 * calls where no frame is due or nothing is lit. Matrix cell [row, column] corresponds to flat LED
 * index row * MatrixY + column.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace BelteTor
{
	#region 自 建 类 型
	public partial class TgDevice : TgDeviceBase
	{
		#region 多区光效函数

		/// <summary>
		/// 心跳光效
		/// </summary>
		/// <param name="device">设备</param>
		/// <param name="region">区域</param>
		/// <param name="ledParam">光效参数</param>
		/// <param name="interval">间隔</param>
		/// <returns></returns>
		public virtual bool MultiLedEffectHeartbeat(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			#region 参数调整
			// Speed sets the pulse period in calls (Flag) and how many calls make one update
			// (Count). Speed 1 gives a 70-call period updated every 3rd call, speed 3 a 30-call
			// period updated every call, and any other value a 50-call period updated every 2nd
			// call.
			int Flag = 0;
			int Count = 0;
			if (ledParam.Speed == 1)
			{
				Flag = 70;
				Count = 3;
			}
			else if (ledParam.Speed == 3)
			{
				Flag = 30;
				Count = 1;
			}
			else
			{
				Flag = 50;
				Count = 2;
			}
			#endregion
			// The paths are built only while LedTimer is still 0. LoveIds takes the shared
			// LedLoveMatrix list, and RunIds is the ordered trail a moving light follows. The
			// indices sit around the middle row c and reach rows c-2 to c+2 and columns up to 13,
			// so the region needs at least 5 rows and 14 columns for each index to land on the
			// intended cell.
			if (region.LedDynamic.LedTimer == 0)
			{
				region.LedDynamic.HeartBeatParam.LoveIds = LedLoveMatrix;
				region.LedDynamic.HeartBeatParam.RunIds = new List<int>();
				// c is the middle row. With MatrixX = 6, c = 3, and the first trail LEDs are 3 *
				// MatrixY + 0 onward along that row.
				int c = region.MatrixX / 2;
				for (int i = 0; i < region.MatrixY; i++)
				{
					if (i < 8)
					{
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * c + i);
						if (i == 3)
						{
							// At column 3 the trail also takes column 4 in the row above and
							// column 5 in the row below, then resumes along the middle row at
							// column 4.
							region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c - 1) + 4);
							region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c + 1) + 5);
						}
					}
					if (i == 8)
					{
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c - 1) + i);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c - 2) + i + 1);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c - 2) + i + 2);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c - 1) + i + 2);
					}
					if (i == 10)
					{
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * c + i);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c + 1) + i + 1);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c + 2) + i + 1);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c + 2) + i + 2);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c + 1) + i + 3);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * c + i + 3);
						region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c - 1) + i + 3);
					}
					if (i == 14)
					{
						// From column 14 the trail runs along row c-1 to the last column. With
						// MatrixY = 20 that adds six LEDs, columns 14 to 19.
						for (int j = 0; j < region.MatrixY - 14; j++)
						{
							region.LedDynamic.HeartBeatParam.RunIds.Add(region.MatrixY * (c - 1) + 14 + j);
						}
					}
				}
			}
			// LedTimer counts calls, not milliseconds; interval plays no part in this effect.
			region.LedDynamic.LedTimer++;
			// Trail and pulse state advance only on every Count-th call, but the copy into the
			// frame matrix below runs on every call.
			if (region.LedDynamic.LedTimer % Count == 0)
			{
				int flag;
				// flag turns the position within the Flag-call period into a signed offset: the
				// first half gives 0 to Flag/2 - 1 and the second half gives -Flag/2 to -1. With
				// Flag = 50 and LedTimer = 130, 130 % 50 = 30 is not below 25, so flag = 30 - 50 =
				// -20.
				if (region.LedDynamic.LedTimer % Flag < Flag / 2)
				{
					flag = region.LedDynamic.LedTimer % Flag;
				}
				else
				{
					flag = region.LedDynamic.LedTimer % Flag - Flag;
				}


				if (region.LedDynamic.LedTimer % Count == 0)
				{
					// Step moves one trail position per update. Taken modulo RunIds.Count, it
					// wraps the head back to the start after the last entry.
					region.LedDynamic.HeartBeatParam.Step += 1;
				}
				int stepId = region.LedDynamic.HeartBeatParam.Step % region.LedDynamic.HeartBeatParam.RunIds.Count;
				// The head is placed only while HeartBeatParam.Flag is 0. The LED under it gets
				// Flag 1 and a countdown of 10 updates, so roughly the last ten trail positions
				// stay lit behind the head.
				if (stepId < region.LedDynamic.HeartBeatParam.RunIds.Count && region.LedDynamic.HeartBeatParam.Flag == 0)
				{
					region.LedDynamic.LedHeartBeatParams[region.LedDynamic.HeartBeatParam.RunIds[stepId]].Flag = 1;
					region.LedDynamic.LedHeartBeatParams[region.LedDynamic.HeartBeatParam.RunIds[stepId]].Step = 10;
					Color colour = new Color();
					// The head colour depends on its trail position: each band of four or five
					// positions ramps one channel in steps of 63 while the others stay fixed. For
					// example, stepId 2 gives R 255, G 126, B 0, and stepId 6 gives R 129, G 255,
					// B 0.
					if (stepId < 5)
					{
						colour.R = 255;
						colour.G = (byte)(63 * stepId);
						colour.B = 0;
					}
					else if (stepId < 9)
					{
						colour.R = (byte)(255 - ((stepId - 4) * 63));
						colour.G = 255;
						colour.B = 0;
					}
					else if (stepId < 13)
					{
						colour.R = 0;
						colour.G = 255;
						colour.B = (byte)(63 * (stepId - 8));
					}
					else if (stepId < 17)
					{
						colour.R = 0;
						colour.G = (byte)(63 * (stepId - 12));
						colour.B = 255;
					}
					else if (stepId < 21)
					{
						colour.R = 255;
						colour.G = 0;
						colour.B = (byte)(255 - (63 * (stepId - 16)));
					}
					else if (stepId < 25)
					{
						colour.R = 255;
						colour.G = (byte)((63 * stepId) - 20);
						colour.B = 0;
					}
					else
					{
						colour.R = 255;
						colour.G = (byte)0;
						colour.B = (byte)(255 - (63 * (stepId - 16)));
					}
					region.LedDynamic.LedHeartBeatParams[region.LedDynamic.HeartBeatParam.RunIds[stepId]].Colour = colour;
				}
				if (region.LedDynamic.LedTimer % Count == 0)
				{
					int idx = 0;
					// idx is the flat index of each per-LED state, and the inner loop matches it
					// against LoveIds to find the heart LEDs.
					foreach (LedHeartBeatKeyParam rp in region.LedDynamic.LedHeartBeatParams)
					{
						foreach (int n in region.LedDynamic.HeartBeatParam.LoveIds)
						{
							if (idx == n && rp.Flag == 0)
							{
								// Heart LEDs not lit by the trail show red only. A non-negative
								// flag gives 255 - flag * 255 / Flag, and a negative flag gives
								// -flag * 255 / Flag. With Flag = 50, flag 0 gives 255, 24 gives
								// 133, -25 gives 127 and -1 gives 5, so the red decays over each
								// period and then jumps back to full.
								region.LedDynamic.LedHeartBeatParams[n].Colour.R = (byte)(flag >= 0 ? (255 - ((flag * 255) / Flag)) : ((0 - flag) * 255 / Flag));
								region.LedDynamic.LedHeartBeatParams[n].Colour.G = region.LedDynamic.LedHeartBeatParams[n].Colour.B = (byte)0;
							}
						}
						// Lit trail LEDs count down once per update. At zero they return to Flag 0
						// and black, which also makes heart LEDs eligible for the pulse again.
						if (rp.Flag == 1)
						{
							rp.Step--;
							if (rp.Step == 0)
							{
								rp.Flag = 0;
								rp.Colour = Color.FromRgb(0x00, 0x00, 0x00);
							}
						}
						idx++;
					}
				}
			}
			// States are kept in row-major order, so state i * MatrixY + j feeds cell [i, j].
			for (int i = 0; i < region.MatrixX; ++i)
			{
				for (int j = 0; j < region.MatrixY; ++j)
				{
					region.LedFramMatrix[i, j] = region.LedDynamic.LedHeartBeatParams[i * region.MatrixY + j].Colour;
				}
			}
			return true;
		}

		/// <summary>
		/// Expands each input index into itself plus up to eight neighbours in the grid of MatrixX
		/// rows and MatrixY columns, clipped at the edges instead of wrapping. Duplicates are kept
		/// where neighbourhoods overlap. With MatrixY = 10 and MatrixX = 5, id 10 (row 1, column 0)
		/// yields 10, 11, 0, 1, 20 and 21.
		/// </summary>
		public List<int> GetAreaReactiveIds(TgLedRegion region, List<int> ids)
		{
			List<int> _ids = new List<int>();
			for (int i = 0; i < ids.Count; i++)
			{
				// 本身肯定会闪烁哒
				_ids.Add(ids[i]);
				// 如果本身正好在左侧边线上，则不加上它左侧会错位到上一行右侧
				if (ids[i] % region.MatrixY != 0)
				{
					_ids.Add(ids[i] - 1);
				}
				// 如果本身正好在右侧边线上，则不加上它右侧会错位到下一行左侧
				if ((ids[i] + 1) % region.MatrixY != 0)
				{
					_ids.Add(ids[i] + 1);
				}
				// 如果不是第一行
				if (ids[i] / region.MatrixY > 0)
				{
					_ids.Add(ids[i]-region.MatrixY);
					// 如果本身正好在左侧边线上，则不加上它左侧会错位到上一行右侧
					if (ids[i] % region.MatrixY != 0)
					{
						_ids.Add(ids[i] - region.MatrixY - 1);
					}
					// 如果本身正好在右侧边线上，则不加上它右侧会错位到下一行左侧
					if ((ids[i] + 1) % region.MatrixY != 0)
					{
						_ids.Add(ids[i] - region.MatrixY + 1);
					}
				}
				// 如果不是最后一行
				if (ids[i]/region.MatrixY< region.MatrixX-1)
				{
					_ids.Add(ids[i] + region.MatrixY);
					// 如果本身正好在左侧边线上，则不加上它左侧会错位到上一行右侧
					if (ids[i] % region.MatrixY != 0)
					{
						_ids.Add(ids[i] + region.MatrixY - 1);
					}
					// 如果本身正好在右侧边线上，则不加上它右侧会错位到下一行左侧
					if ((ids[i] + 1) % region.MatrixY != 0)
					{
						_ids.Add(ids[i] + region.MatrixY + 1);
					}
				}
			}
			return _ids;
		}

		/// <summary>
		/// Maps a position onto a three-segment colour wheel of length total, ignoring the sign of
		/// x: 0 to total fades red to green, total to 2 * total fades green to blue, and up to 3 *
		/// total fades blue to red. Beyond that, the colour stays all zero. total must be non-zero
		/// because it is an integer divisor. With total = 10 and x = -15, the result is R 0, G 128,
		/// B 127.
		/// </summary>
		public Color Calculate_rgb(int total, int x)
		{
			x = Math.Abs(x);
			Color c = new Color();
			if (x <= total)
			{
				c.R = (byte)(255 - ((x * 255) / total));
				c.G = (byte)((x * 255) / total);
				c.B = (byte)0;
			}
			else if (x <= total * 2)
			{
				c.R = 0;
				c.G = (byte)(255 - (((x - total) * 255) / total));
				c.B = (byte)(((x - total) * 255) / total);
			}
			else if (x <= total * 3)
			{
				c.R = (byte)(((x - 2 * total) * 255) / total);
				c.G = 0;
				c.B = (byte)(255 - ((x - 2 * total) * 255) / total);
			}
			return c;
		}

		/// <summary>
		/// 计算并发送多区光效帧。
		/// </summary>
		/// <param name="device">设备对象。</param>
		/// <param name="regionSortId">区域序号。</param>
		/// <param name="interval">间隔。</param>
		/// <param name="obj">附加数据。</param>
		/// <returns>如果调用成功返回true, 否则返回false。</returns>
		public bool SetMultiLedFrame(DeviceBase device, int regionSortId, int interval, object obj)
		{
			bool ret = false;
			ILed led = this as ILed;
			// regionSortId indexes both RegionList and CurrentProfile.LedParams, so both lists
			// must be in the same order.
			TgLedRegion region = led.RegionList[regionSortId];

			// x秒内执行开机动画
			ret = LedInterface.WaitforBootAnimation<ILed>(led, interval);
			// A false result from the boot-animation wait, a missing profile entry or the
			// transition ends the call before any effect runs or anything is sent.
			if (!ret)
			{
				return ret;
			}

			ProfileLedParam ledParam = CurrentProfile.LedParams[regionSortId];
			if (ledParam == null)
			{
				return false;
			}

			ret = LedEffectTransition(device, region, ledParam);
			if (!ret)
			{
				return ret;
			}
			// ret is already true here. So a case that does nothing, an unlisted effect value, or
			// a Reactive or RunningLight effect on a device that is neither keyboard nor mouse
			// leaves the matrix unchanged and still sends it.
			switch ((LedEffectIndex)ledParam.ActiveEffect)
			{
				case LedEffectIndex.Off:
					ret = LedEffectOff(region);
					break;
				case LedEffectIndex.Static:
					ret = MultiLedEffectStatic(device, region, ledParam);
					break;
				case LedEffectIndex.Breathing:
					ret = MultiLedEffectBreathing(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Neon:
					ret = MultiLedEffectNeon(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Reactive:

					// Reactive and running-light effects have separate keyboard and mouse
					// variants, chosen by DevType.
					if (DevType == DeviceType.Keyboard)
					{
						ret = MultiLedEffectKeyboardReactive(device, region, ledParam);
					}
					else if (DevType == DeviceType.Mouse)
					{
						ret = MultiLedEffectMouseReactive(device, region, ledParam);
					}
					break;
				case LedEffectIndex.Wave:
					ret = MultiLedEffectWave(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Raindrop:
					ret = MultiLedEffectRaindrop(device, region, ledParam);
					break;
				case LedEffectIndex.RunnningLight:

					if (DevType == DeviceType.Keyboard)
					{
						ret = MultiLedEffectKeyboardRunningLight(device, region, ledParam, interval);
					}
					else if (DevType == DeviceType.Mouse)
					{
						ret = MultiLedEffectMouseRunningLight(device, region, ledParam, interval);
					}
					break;
				case LedEffectIndex.Diffusion:
					ret = MultiLedEffectDiffusion(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Starlit:
					ret = MultiLedEffectStarlit(device, region, ledParam);
					break;
				// All five custom-frame slots share one handler, which also receives the current
				// profile id.
				case LedEffectIndex.CustomFrame1:
				case LedEffectIndex.CustomFrame2:
				case LedEffectIndex.CustomFrame3:
				case LedEffectIndex.CustomFrame4:
				case LedEffectIndex.CustomFrame5:
					ret = MultiLedEffectCustom(device, region, ledParam, CurrentProfile.ProfileId);
					break;
				case LedEffectIndex.Lap:
					ret = MultiLedEffectLap(device, region, ledParam, interval);
					break;
				case LedEffectIndex.RainbowW:
					ret = MultiLedEffectRainbowW(device, region, ledParam, interval);
					break;
				case LedEffectIndex.LightWave:
					ret = MultiLedEffectLightWave(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SteadyStream:
					ret = MultiLedEffectSteadyStream(device, region, ledParam, interval);
					break;
				case LedEffectIndex.AreaReactive:
				case LedEffectIndex.SwAreaReactive:
					ret = MultiLedEffectAreaReactive(device, region, ledParam, interval);
					break;
				case LedEffectIndex.LineReactive:
					ret = MultiLedEffectLineFinger(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Waterfall:
					ret = MultiLedEffectWaterfall(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Scanning:
					ret = MultiLedEffectScan(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Heartbeat:
				case LedEffectIndex.SwHeartbeat:
					ret = MultiLedEffectHeartbeat(device, region, ledParam, interval);
					break;
				case LedEffectIndex.Fluxay:
				case LedEffectIndex.SwFluxay:
					ret = MultiLedEffectFluxay(device, region, ledParam, interval);
					break;
				// The three breath effects share MultiLedEffectEmoji and differ only in the last
				// argument: 0 for heart, 1 for star and 2 for moon.
				case LedEffectIndex.HeartBreath:
					ret = MultiLedEffectEmoji(device, region, ledParam, interval, 0);
					break;
				case LedEffectIndex.MoonBreath:
					ret = MultiLedEffectEmoji(device, region, ledParam, interval, 2);
					break;
				case LedEffectIndex.StarBreath:
					ret = MultiLedEffectEmoji(device, region, ledParam, interval, 1);
					break;
				case LedEffectIndex.SwAudioVisualizer:
					ret = MultiLedEffectAudioVisualizer(device, region, ledParam, interval, obj);
					break;
				case LedEffectIndex.SwEnvironment:
					ret = MultiLedEffectEnvironment(device, region, ledParam, interval, obj);
					break;
				case LedEffectIndex.SwWaterfall:
					ret = MultiLedEffectWaterfall(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwRainScene:
					ret = MultiLedEffectRainScene(device, region, ledParam);
					break;
				case LedEffectIndex.SwScanning:
					ret = MultiLedEffectScan(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwCartoon:
					ret = MultiLedEffectCartoon(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwCollision:
					ret = MultiLedEffectCollision(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwFireworks:
					ret = MultiLedEffectFireworks(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwSingleLightUp:
					ret = MultiLedEffectSingleLightUp(device, region, ledParam);
					break;
				case LedEffectIndex.SwLineReactive:
					ret = MultiLedEffectLineFinger(device, region, ledParam, interval);
					break;
				case LedEffectIndex.SwSnake:
					ret = MultiLedEffectSnake(device, region, ledParam, interval);
					break;
				// 以下光效需要重新定义??
				case LedEffectIndex.Gather:
					break;
				case LedEffectIndex.Ripple:
					break;
				case LedEffectIndex.Heatup:
					break;
				case LedEffectIndex.StreamingFrame:
					break;
				case LedEffectIndex.StartUp:
					break;
				// 光效加入：绚光流霞
				case LedEffectIndex.SwFlowersBloom:
					break;
				// 光效加入：气旋
				case LedEffectIndex.SwVortex:
					break;
				// 光效加入：琉璃
				case LedEffectIndex.SwWindowShades:
					break;
				// 光效加入：碎光摇曳
				case LedEffectIndex.SwFluctuate:
					break;
				// 光效加入：彩虹雨
				case LedEffectIndex.SwRainbow:
					break;
			}

			// A send happens only after a successful effect, and the send result becomes the
			// return value.
			if (ret)
			{
				ret = SetHidLedFrame(region.LedId, region.LedFramMatrix, region.MatrixX, region.MatrixY);
			}
			return ret;
		}

		#endregion

		#region 单区光效函数

		/// <summary>
		/// 设置HID光效
		/// </summary>
		/// <param name="regionId">区域ID</param>
		/// <param name="matrix">数据</param>
		/// <param name="mX">行数 </param>
		/// <param name="mY">列数 </param>
		/// <returns></returns>
		public virtual bool SetHidLedFrame(byte regionId, Color[,] matrix, byte mX, byte mY)
		{
			// Virtual, so a derived device type can replace how a frame reaches the hardware. mX
			// and mY are the matrix row and column counts.
			return HidDevice.SetLedFrame(regionId, matrix, mX, mY);
		}

		/// <summary>
		/// 单静态光效函数
		/// </summary>
		/// <param name="device"></param>
		/// <param name="region"></param>
		/// <returns></returns>
		public virtual bool SingleLedEffectStatic(DeviceBase device, TgLedRegion region)
		{
			bool ret = false;
			// The region is filled with StaticParam.Colour only while LedTimer is at most 40. Only
			// the calls that bring LedTimer to 10, 20, 30 and 40 return true; from the 41st call
			// on, the matrix is left alone and false is returned.
			if (region.LedDynamic.LedTimer <= 40)
			{
				for (int i = 0; i < region.MatrixX; ++i)
				{
					for (int j = 0; j < region.MatrixY; ++j)
					{
						region.LedFramMatrix[i, j] = region.LedDynamic.StaticParam.Colour;
					}
				}
				region.LedDynamic.LedTimer++;
				if (region.LedDynamic.LedTimer % 10 == 0)
				{
					ret = true;
				}
			}

			return ret;
		}

		/// <summary>
		/// 单呼吸光效函数
		/// </summary>
		/// <param name="device"></param>
		/// <param name="region"></param>
		/// <param name="ledParam"></param>
		/// <param name="interval"></param>
		/// <returns></returns>
		public virtual bool SingleLedEffectBreathing(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// Speed scales the timer step per call: speed 1 adds two thirds of interval, speed 3
			// adds one and a half times it, and anything else adds exactly interval. With interval
			// 30, that is 20, 45 or 30.
			if (ledParam.Speed == 1)
			{
				region.LedDynamic.LedTimer += (int)(((float)interval) * 2 / 3);
			}
			else if (ledParam.Speed == 3)
			{
				region.LedDynamic.LedTimer += (int)(((float)interval) * 3 / 2);
			}
			else
			{
				region.LedDynamic.LedTimer += interval;
			}
			// Stage cycles 0 to 4 and back to 0: a dark pause of 1500 timer units, a linear rise
			// over 1500, a hold of 200, a linear fall and a final fade. The timer is reset at each
			// change, so every stage measures from its own start.
			if (region.LedDynamic.BreathingParam.Stage == 0)
			{
				if (region.LedDynamic.LedTimer >= 1500)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 1;
				}
			}
			// 亮
			else if (region.LedDynamic.BreathingParam.Stage == 1)
			{
				// Opacity is the fraction of the rise elapsed; at timer 750 it is 0.5.
				region.LedDynamic.BreathingParam.Opacity = (double)region.LedDynamic.LedTimer / 1500;
				if (region.LedDynamic.LedTimer >= 1500)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 2;
					region.LedDynamic.BreathingParam.Opacity = 1;
				}
			}
			// 明
			else if (region.LedDynamic.BreathingParam.Stage == 2)
			{
				if (region.LedDynamic.LedTimer >= 200)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 3;
				}
			}
			// 按时间暗
			else if (region.LedDynamic.BreathingParam.Stage == 3)
			{
				// The fall uses a 2000-unit scale but stops at 1900, leaving opacity at about 0.05
				// for stage 4 to remove.
				region.LedDynamic.BreathingParam.Opacity = (double)(2000 - region.LedDynamic.LedTimer) / 2000;
				if (region.LedDynamic.LedTimer >= 1900)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 4;
				}
			}
			// 渐暗
			else if (region.LedDynamic.BreathingParam.Stage == 4)
			{
				// Stage 4 lowers opacity by 0.01 per call whatever the interval, so it finishes in
				// about five calls.
				region.LedDynamic.BreathingParam.Opacity -= 0.01;
				if (region.LedDynamic.BreathingParam.Opacity <= 0)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 0;
					region.LedDynamic.BreathingParam.Opacity = 0;
				}
			}

			for (int i = 0; i < region.MatrixX; ++i)
			{
				for (int j = 0; j < region.MatrixY; ++j)
				{
					// All three channels receive the red component of the stored colour times
					// opacity; its green and blue components are not used. With R 200 and opacity
					// 0.5, each channel is 100.
					region.LedFramMatrix[i, j].G = region.LedFramMatrix[i, j].B = region.LedFramMatrix[i, j].R =
						(byte)(region.LedDynamic.BreathingParam.Colour.R * (float)region.LedDynamic.BreathingParam.Opacity);
				}
			}
			return true;
		}

		/// <summary>
		/// 单霓光光效函数
		/// </summary>
		/// <param name="device"></param>
		/// <param name="region"></param>
		/// <param name="ledParam"></param>
		/// <param name="interval"></param>
		/// <returns></returns>
		public virtual bool SingleLedEffectNeon(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// Always returns false and writes nothing to the matrix.
			return false;
		}

		/// <summary>
		/// 单按键触发光效函数
		/// </summary>
		/// <param name="device"></param>
		/// <param name="region"></param>
		/// <param name="ledParam"></param>
		/// <returns></returns>
		public virtual bool SingleLedEffectKeyboardReactive(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
		{
			// flag is the opacity lost per call while a key fades: 0.025 for speed 1, 0.07 for
			// speed 3 and 0.05 otherwise. At 0.05, a fade from full takes about 20 calls.
			double flag;
			if (ledParam.Speed == 1)
			{
				flag = 0.025;
			}
			else if (ledParam.Speed == 3)
			{
				flag = 0.07;
			}
			else
			{
				flag = 0.05;
			}
			bool ret = false;
			int i = 0;
			// Each reactive state maps to the LED at row i / MatrixY, column i % MatrixY. i must
			// advance for every entry, skipped ones included, to keep that mapping.
			foreach (LedReactiveParam rp in region.LedDynamic.ReactiveParams)
			{
				// Steps -1 and below are idle. Their cells are not written, so they keep whatever
				// the matrix last held.
				if (rp.Step == -1)
				{
					i++;
					continue;
				}
				if (rp.Step < -1)
				{
					i++;
					continue;
				}

				ret = true;
				int x = i / region.MatrixY;
				int y = i % region.MatrixY;
				// The cell is drawn with the opacity from before this call's update, so the
				// picture trails the state by one call.
				region.LedFramMatrix[x, y].R = (byte)(rp.Colour.R * (float)rp.Opacity);
				region.LedFramMatrix[x, y].G = (byte)(rp.Colour.G * (float)rp.Opacity);
				region.LedFramMatrix[x, y].B = (byte)(rp.Colour.B * (float)rp.Opacity);
				// Step 0 jumps to full opacity and moves to step 1, which holds opacity at 1. This
				// method never moves an entry from step 1 to step 2.
				if (rp.Step == 0)
				{
					rp.Opacity = 1;
					rp.Step = 1;
				}
				else if (rp.Step == 1)
				{
					rp.Opacity = rp.Opacity + 0.5;
					if (rp.Opacity >= 1)
					{
						rp.Opacity = 1;
					}
				}
				else if (rp.Step == 2)
				{
					rp.Opacity -= flag;
					if (rp.Opacity <= 0)
					{
						rp.Opacity = 0;
						rp.Step = 3;
					}
				}
				else if (rp.Step == 3)
				{
					// By step 3 the cell has just been drawn at opacity 0, so parking at -2 leaves
					// it dark.
					rp.Opacity = 0;
					rp.Step = -2;
				}

				i++;
			}
			// Returns true only if at least one entry was active.
			if (!ret)
				return ret;
			return true;
		}

		public virtual bool SingleLedEffectMouseReactive(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
		{
			double flag;
			if (ledParam.Speed == 1)
			{
				flag = 0.025;
			}
			else if (ledParam.Speed == 3)
			{
				flag = 0.07;
			}
			else
			{
				flag = 0.05;
			}
			bool ret = false;
			// Only the first reactive state is used, and it colours every cell at once. The step
			// sequence matches the keyboard variant, and false is returned while that state is
			// idle.
			LedReactiveParam rp = region.LedDynamic.ReactiveParams[0];
			if (rp.Step > -1)
			{
				ret = true;
				int X = region.MatrixX;
				int Y = region.MatrixY;
				for (int x = 0; x < X; x++)
				{
					for (int y = 0; y < Y; y++)
					{

						region.LedFramMatrix[x, y].R = (byte)(rp.Colour.R * (float)rp.Opacity);
						region.LedFramMatrix[x, y].G = (byte)(rp.Colour.G * (float)rp.Opacity);
						region.LedFramMatrix[x, y].B = (byte)(rp.Colour.B * (float)rp.Opacity);
					}
				}
				if (rp.Step == 0)
				{
					rp.Opacity = 1;
					rp.Step = 1;
				}
				else if (rp.Step == 1)
				{
					rp.Opacity = rp.Opacity + 0.5;
					if (rp.Opacity >= 1)
					{
						rp.Opacity = 1;
					}
				}
				else if (rp.Step == 2)
				{
					rp.Opacity -= flag;
					if (rp.Opacity <= 0)
					{
						rp.Opacity = 0;
						rp.Step = 3;
					}
				}
				else if (rp.Step == 3)
				{
					rp.Opacity = 0;
					rp.Step = -2;
				}
			}
			if (!ret)
				return false;
			return true;
		}

		/// <summary>
		/// 单渐变光效函数
		/// </summary>
		/// <param name="device"></param>
		/// <param name="region"></param>
		/// <param name="ledParam"></param>
		/// <param name="interval"></param>
		/// <returns></returns>
		public virtual bool SingleLedEffectWave(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			ILedTg led = this as ILedTg;
			int nSpeed;
			// Speed scales the distance added per call: speed 1 adds two thirds of interval, speed
			// 3 adds twice it, and otherwise interval itself. Interval 30 gives 20, 60 or 30.
			if (ledParam.Speed == 1)     // 慢
			{
				nSpeed = (int)(((double)interval) * 2 / 3);
			}
			else if (ledParam.Speed == 3) // 快
			{
				nSpeed = (int)(((double)interval) * 4 / 2);
			}
			else                          // 中
			{
				nSpeed = interval;
			}

			// WaveParam.Flag accumulates that distance. GetGradientSingle updates it, Idx and
			// WaveColors by reference, so the gradient position carries over between calls.
			// ledParam.Flag 0 or 1 passes direction 0, and any other value passes 1.
			region.LedDynamic.WaveParam.Flag += nSpeed;

			// 实现区域渐变, 计算发送数据范围
			if (ledParam.Flag == 1 || ledParam.Flag == 0)
			{
				// 按方向计算渐变色并发送
				LedInterface.GetGradientSingle(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 0, ref region.LedDynamic.WaveParam.Idx,
					ref region.LedDynamic.WaveParam.WaveColors, led.WaveLevelList[region.ID]);
			}
			else
			{
				// 按反向计算渐变色并发送
				LedInterface.GetGradientSingle(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 1, ref region.LedDynamic.WaveParam.Idx,
					ref region.LedDynamic.WaveParam.WaveColors, led.WaveLevelList[region.ID]);
			}

			// Column j takes WaveColors[j] in every row, so colour changes only across columns.
			// WaveColors must hold at least MatrixY entries.
			for (int j = 0; j < region.MatrixY; j++)
			{
				int i = j;

				for (int x = 0; x < region.MatrixX; x++)
				{
					region.LedFramMatrix[x, j] = region.LedDynamic.WaveParam.WaveColors[i];
				}
			}
			return true;
		}

		/// <summary>
		/// 单雨滴光效函数
		/// </summary>
		/// <param name="device"></param>
		/// <param name="region"></param>
		/// <returns></returns>
		public virtual bool SingleLedEffectRaindrop(DeviceBase device, TgLedRegion region)
		{
			ILedTg led = this as ILedTg;
			int i = 0;

			// The effect works on a fresh flat row-major array each call, so any cell the raindrop
			// helpers leave unset comes out as an all-zero Color.
			Color[] LedFramMatrix = new Color[region.MatrixX * region.MatrixY];

			// RaindropRun advances the drops held in s_randropInfo, and s_raindropTempId carries a
			// colour id from call to call.
			LedInterface.RaindropRun(ref s_randropInfo, ref LedFramMatrix, led.RaindropColorTabel[region.ID], region.MatrixX, region.MatrixY, ref s_raindropTempId);

			foreach (LedRaindropParam rp in region.LedDynamic.RaindropParams)
			{
				// 如果此按键按动过
				if (rp.Step != -1)
				{
					// Each pressed key starts one drop at its cell. The colour id passes through
					// rp.ColorId and is written back to s_raindropTempId so the next drop
					// continues from it. Resetting Step to -1 means one press starts only one
					// drop.
					int x = i / region.MatrixY;
					int y = i % region.MatrixY;

					rp.ColorId = s_raindropTempId;
					LedInterface.RaindropTrigger(ref s_randropInfo, ref LedFramMatrix, led.RaindropColorTabel[region.ID], x, y, region.MatrixX, region.MatrixY, ref rp.ColorId);
					s_raindropTempId = rp.ColorId;
					rp.Step = -1;
				}
				i++;
			}

			for (int x = 0; x < region.MatrixX; ++x)
			{
				for (int y = 0; y < region.MatrixY; ++y)
				{
					region.LedFramMatrix[x, y] = LedFramMatrix[x * region.MatrixY + y];
				}
			}

			return true;
		}

		/// <summary>
		/// 单奔跑灯光效函数
		/// </summary>
		/// <param name="device"></param>
		/// <param name="region"></param>
		/// <param name="ledParam"></param>
		/// <param name="interval"></param>
		/// <returns></returns>
		public virtual bool SingleLedEffectKeyboardRunningLight(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// Initialisation runs once, because LedTimer becomes 1 and later calls skip this
			// block.
			if (region.LedDynamic.LedTimer == 0)
			{
				region.LedDynamic.RuninglightParam.FirstId = 0;
				region.LedDynamic.LedTimer++;
			}

			int speed;
			if (ledParam.Speed == 1)
			{
				speed = 80;
			}
			else if (ledParam.Speed == 3)
			{
				speed = 40;
			}
			else
			{
				speed = 60;
			}
			// Flag accumulates interval, and the trail moves only once Flag reaches speed. The
			// loop then subtracts speed until Flag is below interval. With interval 30 and speed
			// 60, Flag goes to 30 (returning false), then 60, which drops to 0.
			region.LedDynamic.RuninglightParam.Flag += interval;
			if (region.LedDynamic.RuninglightParam.Flag < speed)
			{
				return false;
			}
			while (region.LedDynamic.RuninglightParam.Flag >= interval)
			{
				region.LedDynamic.RuninglightParam.Flag -= speed;
			}
			// ids holds the Count trail positions behind the head FirstId, looked up in the Ids
			// order table. A position past the end uses the last entry, and a negative position
			// leaves the int default 0.
			int[] ids = new int[region.LedDynamic.RuninglightParam.Count];
			for (int i = 0; i < region.LedDynamic.RuninglightParam.Count; i++)
			{
				if (region.LedDynamic.RuninglightParam.FirstId - i >= region.MatrixX * region.MatrixY)
				{
					ids[i] = region.LedDynamic.RuninglightParam.Ids[region.MatrixX * region.MatrixY - 1];
				}
				else if (region.LedDynamic.RuninglightParam.FirstId - i >= 0)
				{
					ids[i] = region.LedDynamic.RuninglightParam.Ids[region.LedDynamic.RuninglightParam.FirstId - i];
				}
			}
			int j = 0;
			for (int row = 0; row < region.MatrixX; row++)
			{
				for (int col = 0; col < region.MatrixY; col++)
				{
					// Array.IndexOf gives the LED's place l in the trail, taking the first match.
					// Brightness is the red component times (11 - l) / 10, capped at 255 and
					// applied to R, G and B alike. With R 200, l 0 gives 220 and l 3 gives 160.
					int l = Array.IndexOf(ids, j);
					if (l >= 0)
					{
						byte o;
						int n = (int)(region.LedDynamic.RuninglightParam.Colour.R * (11 - (l)) / 10F);
						o = n > 255 ? (byte)255 : (byte)n;
						region.LedFramMatrix[row, col].R = region.LedFramMatrix[row, col].G = region.LedFramMatrix[row, col].B = o;
					}
					else
					{
						region.LedFramMatrix[row, col] = Color.FromRgb(0x00, 0x00, 0x00);
					}
					j++;
				}

			}
			// The head restarts at 0 only once it is Count positions past the last LED, so the
			// tail runs off the end first. With 4 × 5 LEDs and Count 3, that happens when FirstId
			// reaches 23.
			region.LedDynamic.RuninglightParam.FirstId++;
			if (region.LedDynamic.RuninglightParam.FirstId >= region.MatrixX * region.MatrixY + region.LedDynamic.RuninglightParam.Count)
			{
				region.LedDynamic.RuninglightParam.FirstId = 0;
			}
			return true;
		}

		/// <summary>
		/// 单奔跑灯光效函数
		///    不支持自定义渐变(只支持自定义最大值，最小是0)
		///    支持渐变方向 (在写配置表中操作)
		/// </summary>
		/// <param name="device"></param>
		/// <param name="region"></param>
		/// <param name="ledParam"></param>
		/// <param name="interval"></param>
		/// <returns></returns>
		public virtual bool SingleLedEffectMouseRunningLight(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			int speed;
			if (ledParam.Speed == 1)
			{
				speed = 80;
			}
			else if (ledParam.Speed == 3)
			{
				speed = 40;
			}
			else
			{
				speed = 60;
			}
			// Uses the same pacing as the keyboard version, kept in LedTimer instead.
			region.LedDynamic.LedTimer += interval;
			if (region.LedDynamic.LedTimer < speed)
			{
				return false;
			}
			while (region.LedDynamic.LedTimer >= interval)
			{
				region.LedDynamic.LedTimer -= speed;
			}
			for (int row = 0; row < region.MatrixX; row++)
			{
				for (int col = 0; col < region.MatrixY; col++)
				{
					// Column FirstId is lit in every row with the stored colour, and every other
					// cell is black.
					if (region.LedDynamic.RuninglightParam.FirstId == col)
					{
						region.LedFramMatrix[row, col] = region.LedDynamic.RuninglightParam.Colour;
					}
					else
					{
						region.LedFramMatrix[row, col] = Color.FromRgb(0x00, 0x00, 0x00);
					}
				}
			}
			// Count serves as the direction: 0 moves right and any other value moves left. At
			// either end FirstId is clamped and the direction flips, so each end column shows for
			// two frames running. With MatrixY 3, the sequence is 0, 1, 2, 2, 1, 0, 0, 1.
			if (region.LedDynamic.RuninglightParam.Count == 0)
			{
				region.LedDynamic.RuninglightParam.FirstId++;
			}
			else
			{
				region.LedDynamic.RuninglightParam.FirstId--;
			}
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
		/// 单光波光效函数
		/// </summary>
		/// <param name="device"></param>
		/// <param name="region"></param>
		/// <param name="ledParam"></param>
		/// <param name="interval"></param>
		/// <returns></returns>
		public virtual bool SingleLedEffectDiffusion(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// The colour comes from LedColor for this region. DiffusionRun updates Offset, Flag
			// and ColorId by reference so the pattern continues across calls, and it is told
			// whether ledParam.Flag exceeds 1.
			Color colour = (this as ILedTg).LedColor[region.ID];
			Color[] LedFramMatrix = new Color[region.MatrixX * region.MatrixY];

			LedInterface.DiffusionRun(ref region.LedDynamic.DiffusionParam.Offset, ref LedFramMatrix, colour,
				region.MatrixX, region.MatrixY, ref region.LedDynamic.DiffusionParam.Flag, ref region.LedDynamic.DiffusionParam.ColorId, ledParam.Flag > 1);
			// The flat result is copied back, with index x * MatrixY + y going to cell [x, y].
			for (int x = 0; x < region.MatrixX; ++x)
			{
				for (int y = 0; y < region.MatrixY; ++y)
				{
					region.LedFramMatrix[x, y] = LedFramMatrix[x * region.MatrixY + y];
				}
			}
			return true;
		}

		/// <summary>
		/// 单星点光效函数
		/// </summary>
		/// <param name="device"></param>
		/// <param name="region"></param>
		/// <param name="ledParam"></param>
		/// <returns></returns>
		public virtual bool SingleLedEffectStarlit(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
		{
			ILedTg led = this as ILedTg;
			region.LedDynamic.LedTimer++;
			int speed;
			// Stars update once every speed calls. Speed 0 and 2 update every 2nd call, 1 every
			// 3rd call and 3 every call. A Speed of 4 or more gives 0 or less, which also updates
			// on every call.
			if (ledParam.Speed == 0)
			{
				speed = 2;
			}
			else
			{
				speed = 4 - ledParam.Speed;
			}

			if (region.LedDynamic.LedTimer >= speed)
			{
				region.LedDynamic.LedTimer = 0;
			}
			else
			{
				return false;
			}

			foreach (LedStarlitParam sp in region.LedDynamic.StarlitParams)
			{
				// At most one finished star is removed per update. The break leaves the loop right
				// after Remove, because continuing to enumerate a modified List throws
				// InvalidOperationException.
				if (sp.Step == -1)
				{
					region.LedDynamic.StarlitParams.Remove(sp);
					break;
				}
			}

			// While below MaxStarlitCount, at most one star is added per update, at a random cell
			// that may already hold a star. Its opacity step is 0.05 to 0.0999, and its peak lies
			// between about 0.48 and 0.95.
			if (region.LedDynamic.StarlitParams.Count < led.MaxStarlitCount)
			{
				Random rnd = new Random();
				int row = rnd.Next(0, 10000) % region.MatrixX;
				int col = rnd.Next(0, 10000) % region.MatrixY;
				double interval = (double)(rnd.Next(500, 1000)) / 10000;
				double maxOpacity = (double)(rnd.Next(128, 255)) / 255 * 0.95;
				region.LedDynamic.StarlitParams.Add(new LedStarlitParam(row, col, interval, maxOpacity, led.LedColor[region.ID]));
			}

			// Each star is drawn with its opacity from before the update. It rises by Interval to
			// MaxOpacity, falls to 0, is drawn black once more at step 2, then waits at -1 for
			// removal, so its cell ends dark. With Interval 0.08 and MaxOpacity 0.8, that is about
			// 10 updates up and 10 down. Cells not under a star are not written here.
			foreach (LedStarlitParam sp in region.LedDynamic.StarlitParams)
			{
				region.LedFramMatrix[sp.Row, sp.Col].R = (byte)(sp.Colour.R * sp.Opacity);
				region.LedFramMatrix[sp.Row, sp.Col].G = (byte)(sp.Colour.G * sp.Opacity);
				region.LedFramMatrix[sp.Row, sp.Col].B = (byte)(sp.Colour.B * sp.Opacity);
				if (sp.Step == 0)
				{
					sp.Opacity = sp.Opacity + sp.Interval;
					if (sp.Opacity >= sp.MaxOpacity)
					{
						sp.Opacity = sp.MaxOpacity;
						sp.Step = 1;
					}
				}
				else if (sp.Step == 1)
				{
					sp.Opacity = sp.Opacity - sp.Interval;
					if (sp.Opacity <= 0)
					{
						sp.Opacity = 0;
						sp.Step = 2;
					}
				}
				else if (sp.Step == 2)
				{
					sp.Step = -1;
				}


			}
			return true;
		}

		#endregion
	}
	#endregion
}
