/*
 * Holds one device's LED setup tables and the logic that applies LED settings and draws animation
 * frames into each region's LedFramMatrix. The colour, level and brightness tables are virtual
 * getters over defaults, so a derived device can supply its own. The setting methods send a
 * command through HidDevice first. Only when that succeeds do they update the working profile,
 * clone it into the backup, write it to disk and mirror it into RegionList. InitLedDynamicParam
 * must run before frames are drawn, because it creates the per-region state objects and arrays.
 * SetLedFrame then routes each region to the single-colour or RGB renderer, and effect methods
 * such as the static and breathing ones move LedDynamic.LedTimer forward once per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace BelteTor
{
	public partial class TgDevice : TgDeviceBase, ICustomLed
	{
		#region Property
		/// <summary>
		/// Passed as the second constructor argument of the audiovisual parameter object that
		/// _audioParam builds.
		/// </summary>
		const int VA1 = 20;
		const int VA2 = 150;
		public Random rd = new Random();
		static int s_raindropTempId = 0;
		System.Drawing.Bitmap s_bmpCaptureResize;

		public TgDevice()
		{
		}

		public TgDevice(ushort vid, ushort pid) : base(vid, pid)
		{
		}

		public TgDevice(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
		{
		}

		public VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; }
		/// <summary>
		/// The body is empty, so calling it does nothing unless a derived type overrides it.
		/// </summary>
		public virtual void SetVirtualLedEffectFrame(int regionId, Object obj) { }

		BitmapImage _imgMask;

		public BitmapImage ImgMask
		{
			get { return _imgMask; }
			set { _imgMask = value; }
		}

		BitmapImage _imgLedOff;

		public BitmapImage ImgLedOff
		{
			get { return _imgLedOff; }
			set { _imgLedOff = value; }
		}

		BitmapImage _imgSideMask;

		public BitmapImage ImgSideMask
		{
			get { return _imgSideMask; }
			set { _imgSideMask = value; }
		}

		public BitmapImage ImgSideLedOff { get; set; }
		public BitmapImage ImgReserved { get; set; }

		List<TgLedRegion> _regionList = new List<TgLedRegion>();

		public List<TgLedRegion> RegionList
		{
			get { return _regionList; }
			set { _regionList = value; }
		}

		/// <summary>
		/// The default lists a single PIC region type.
		/// </summary>
		List<byte> _ledRegionType = new List<byte> { (byte)(BelteTor.LedRegionType.PIC) };

		public virtual List<byte> LedRegionType
		{
			get { return _ledRegionType; }
			set { _ledRegionType = value; }
		}

		public TgLedRegion MainRegion
		{
			// Throws if RegionList is empty, so at least one region must be added before this is
			// read.
			get { return RegionList[0]; }
		}

		int[] _regionNameLangId = new int[] { I18N.POINTING_DEVICE_UNMARKED };

		public virtual int[] RegionNameLangId
		{
			get { return _regionNameLangId; }
		}

		/// <summary>
		/// Has no initializer, so it holds null until it is assigned in a constructor or replaced
		/// by an override; the same holds for the other get-only virtual lists below.
		/// </summary>
		public virtual List<string[,]> LedPathData { get; }

		public virtual List<string[,]> LedPathDataSide { get; }

		public virtual List<System.Windows.Media.Effects.Effect> PathEffect { get; }

		public virtual List<byte[]> LedEffectOrder { get; }

		public virtual LedEffectIndex[] AvsEffect { get; }

		/// <summary>
		/// Five steps from off to full, spaced 64 apart, with the last step clamped to 255.
		/// </summary>
		byte[] _brightnessLevel = new byte[] { 0, 64, 128, 192, 255 };
		public virtual byte[] BrightnessLevel
		{
			get { return _brightnessLevel; }
		}

		/// <summary>
		/// InitLedDynamicParam reads this by region index for single-colour regions, so it needs
		/// one entry per such region; the default covers only region 0, in white.
		/// </summary>
		List<Color> _ledColor = new List<Color> { Color.FromRgb(255, 255, 255) };
		public virtual List<Color> LedColor
		{
			get { return _ledColor; }
		}

		public virtual List<Color[]> LedShowColor { get; }

		/// <summary>
		/// Indexed by a region's byte LedId, so all 256 possible ids fit. It stores the last effect
		/// seen per region for LedEffectTransition. Entries start at zero.
		/// </summary>
		byte[] _preLedEffect = new byte[256];

		readonly int MAX_LINEFINGER_LED = 6;

		/// <summary>
		/// Fifteen levels that rise to a peak of 225 in the middle and fall back symmetrically.
		/// </summary>
		readonly List<byte[]> _waveLevelList = new List<byte[]>
		{
			new byte[] { 5, 10, 25, 45, 80, 125, 170, 225, 170, 125, 80, 45, 25, 10, 5}
		};

		public virtual List<byte[]> WaveLevelList
		{
			get { return _waveLevelList; }
		}

		readonly List<byte[]> _waterfallList = new List<byte[]>
		{
			new byte[] { 5, 10, 25, 45, 80, 125, 170, 225, 170, 125, 80, 45, 25, 10, 5}
		};

		public virtual List<byte[]> WaterfalllList
		{
			get { return _waterfallList; }
		}

		/// <summary>
		/// Nineteen colours that step round the hue circle from red through yellow, green, cyan,
		/// blue and magenta back toward red. InitLedDynamicParam indexes this list by region, so it
		/// needs one array per region.
		/// </summary>
		List<Color[]> _waveColorTabel = new List<Color[]> {
			new Color[]{
			Color.FromRgb(255, 0, 0), Color.FromRgb(255, 20, 0), Color.FromRgb(255, 150, 0), Color.FromRgb(255, 255, 0),
			Color.FromRgb(150, 255, 0), Color.FromRgb(20, 255, 0), Color.FromRgb(0, 255, 0), Color.FromRgb(0, 255, 20),
			Color.FromRgb(0, 255, 150), Color.FromRgb(0, 255, 255), Color.FromRgb(0, 150, 255), Color.FromRgb(0, 20, 255),
			Color.FromRgb(0, 0, 255), Color.FromRgb(20, 0, 255), Color.FromRgb(150, 0, 255), Color.FromRgb(255, 0, 255),
			Color.FromRgb(255, 0, 150), Color.FromRgb(255, 0, 85), Color.FromRgb(255, 0, 20)
			}
		};

		public virtual List<Color[]> WaveColorTabel
		{
			get { return _waveColorTabel; }
		}

		public virtual List<Color[]> WaterfallColorTabel
		{
			// Returns the same list object as WaveColorTabel, so a change made through either
			// property shows up in both.
			get { return _waveColorTabel; }
		}

		/// <summary>
		/// Twenty-eight colours. For single-colour regions, InitLedDynamicParam replaces that
		/// region's entry with a one-colour array, and the replacement stays for later calls.
		/// </summary>
		List<Color[]> _raindropColorTabel = new List<Color[]> {
			new Color[]{
			Color.FromRgb(255, 0, 0), Color.FromRgb(255, 80, 0), Color.FromRgb(255, 160, 0), Color.FromRgb(255, 255, 0),
			Color.FromRgb(255, 0, 80), Color.FromRgb(255, 0, 160), Color.FromRgb(255, 0, 255), Color.FromRgb(0, 255, 255),
			Color.FromRgb(0, 255, 160), Color.FromRgb(0, 255, 80), Color.FromRgb(80, 255, 0), Color.FromRgb(160, 255, 0),
			Color.FromRgb(80, 0, 255), Color.FromRgb(160, 0, 255), Color.FromRgb(0, 80, 255), Color.FromRgb(0, 160, 255),
			Color.FromRgb(80, 160, 255), Color.FromRgb(160, 80, 255), Color.FromRgb(80, 255, 160), Color.FromRgb(160, 255, 80),
			Color.FromRgb(255, 160, 80), Color.FromRgb(255, 80, 160), Color.FromRgb(80, 160, 0), Color.FromRgb(160, 80, 0),
			Color.FromRgb(80, 0, 160), Color.FromRgb(160, 0, 80), Color.FromRgb(0, 160, 80), Color.FromRgb(0, 80, 160)
			}
		};

		public virtual List<Color[]> RaindropColorTabel
		{
			get { return _raindropColorTabel; }
		}

		/// <summary>
		/// Twelve colours around the hue circle.
		/// </summary>
		readonly Color[] _diffusionColorTable =
		{
			Color.FromRgb(255, 0, 0), Color.FromRgb(255, 64, 0),
			Color.FromRgb(255, 255, 0), Color.FromRgb(192, 255, 0),
			Color.FromRgb(0, 255, 0), Color.FromRgb(0, 255, 64),
			Color.FromRgb(0, 255, 255), Color.FromRgb(0, 192, 255),
			Color.FromRgb(0, 0, 255), Color.FromRgb(64, 0, 255),
			Color.FromRgb(255, 0, 255), Color.FromRgb(255, 0, 192)
		};

		public virtual Color[] DiffusionColorTabel
		{
			get { return _diffusionColorTable; }
		}

		readonly uint[,] _rainbowArray = new uint[,] {
			{ 0, 1 }, { 0, 2}, { 0, 3 },
			{ 1, 3 }, { 2, 3 }, { 2, 4 }, {2,3},
			{ 1, 3 }, { 1, 3 }, { 1, 3 }, { 1, 3 }, { 1, 3 }, { 1, 3 },
			{ 2, 3 }, { 2, 4 }, { 2, 3 },
			{1,3}, { 0, 3 }, { 0, 2 }, { 0, 1 }
		};

		public virtual uint[,] RainbowArray
		{
			get { return _rainbowArray; }
		}

		/// <summary>
		/// Rises from 0 to 5, holds 5 for two steps, then falls back to 0, twelve entries in all.
		/// </summary>
		readonly uint[] _lightWaveArray = new uint[] { 0, 1, 2, 3, 4, 5, 5, 4, 3, 2, 1, 0 };

		public virtual uint[] LightWaveArray
		{
			get { return _lightWaveArray; }
		}

		public virtual int[] LapMatrix { get; }

		AudiovisualDataParam _audioParam
		{
			// Builds a new object on every read, so changes made to a returned instance are not
			// kept.
			get { return new AudiovisualDataParam(8, VA1, 0.85f); }
		}

		public virtual AudiovisualDataParam AudioParam
		{
			get { return _audioParam; }
		}

		#endregion

		#region Function

		/// <summary>
		/// Converts the profile's colour data and returns the entry at id. If id is past the end it
		/// falls back to the first colour; for example, with 3 colours, id 5 gives colour 0. An
		/// empty list gives a random colour.
		/// </summary>
		protected static Color GetOneColorByProfile(ProfileLedParam ledParam, int id = 0)
		{
			Color ledColor;
			List<Color> color = LedInterface.DataToColorArray(ledParam.ColorList);

			if (color.Count != 0)
			{
				if (id >= color.Count)
				{
					id = 0;
				}
				ledColor = color[id];
			}
			else
			{
				ledColor = LedInterface.GetRandColor();
			}

			return ledColor;
		}

		/// <summary>
		/// Like the overload above, but it moves id forward after each pick, so repeated calls
		/// cycle through the list. With 3 colours, id runs 0, 1, 2, then 3 is reset to 0 on the
		/// next call. With an empty list, id is left unchanged and a random colour is returned.
		/// </summary>
		protected static Color GetOneColorByProfile(ProfileLedParam ledParam, ref int id)
		{
			Color ledColor;
			List<Color> color = LedInterface.DataToColorArray(ledParam.ColorList);

			if (color.Count != 0)
			{
				if (id >= color.Count)
				{
					id = 0;
				}
				ledColor = color[id];
				id++;
			}
			else
			{                          // random
				ledColor = LedInterface.GetRandColor();
			}

			return ledColor;
		}

		/// <summary>
		/// Searches linearly for the region whose LedId matches and returns that region's ID. If
		/// nothing matches it returns 0, so an unknown id maps to the first region. Callers use the
		/// result as an index into RegionList and into the profiles' LedParams.
		/// </summary>
		public int RegionIdToSelectedId(byte regionId)
		{
			int selectedId = 0;
			for (int i = 0; i < RegionList.Count; i++)
			{
				if (RegionList[i].LedId == regionId)
				{
					selectedId = RegionList[i].ID;
					break;
				}
			}
			return selectedId;
		}

		public byte SelectedIdToRegionId(int selectedId)
		{
			// The reverse lookup. Throws if selectedId is outside RegionList.
			return RegionList[selectedId].LedId;
		}

		/// <summary>
		/// Effect ids at or above ADAPTIVE are swapped for the default profile's effect before
		/// being sent to the device. The profile and region still store the original effectId. When
		/// setCmd is false, no command is sent and result stays true, so only the stored state is
		/// updated.
		/// </summary>
		public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true)
		{
			int selectedId = RegionIdToSelectedId(regionId);
			byte byte_effectId = effectId;

			if (byte_effectId >= (byte)LedEffect.ADAPTIVE) byte_effectId = ProfileDefalut.LedParams[selectedId].ActiveEffect;

			bool result = true;
			if (setCmd)
			{
				// Set before the device call, on every path that sends a command.
				IsManualSetLed = true;
				result = HidDevice.SetLedEffect(sel_profile, regionId, byte_effectId, flag, speed, colorList);
			}

			if (result)
			{
				ProfileLedParam ledParam = CurrentProfile.LedParams[selectedId];
				ledParam.ActiveEffect = effectId;
				ledParam.Flag = flag;
				ledParam.Speed = speed;
				ledParam.CopyColorList(colorList);
				// The backup gets a clone, so later edits to the working parameter do not change
				// it before it is written to disk.
				CurrentProfileBackup.LedParams[selectedId] = this.Clone(ledParam);
				BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

				RegionList[selectedId].ActiveEffect = effectId;
				RegionList[selectedId].Flag = flag;
				RegionList[selectedId].Speed = speed;
				RegionList[selectedId].CopyColorList(colorList);
				// Resetting the timer makes the new effect start again from its first frame.
				RegionList[selectedId].LedDynamic.LedTimer = 0;
			}
			return result;
		}

		/// <summary>
		/// Sends every region's settings from the stored profile at selectedId. Regions are matched
		/// by position, so the profile's LedParams must be in the same order as the backup and the
		/// default profile. The returned value is the result for the last region only.
		/// </summary>
		public bool SetLedEffectByProfile(int selectedId)
		{
			ProfileBase obscProfile = ObscProfiles[selectedId];
			bool ret = false;

			bool isBackuped = true;
			int regionIndex = 0;

			foreach (var ledParam in obscProfile.LedParams)
			{
				byte byte_effectId = ledParam.ActiveEffect;

				if (byte_effectId >= (byte)LedEffect.ADAPTIVE)
					byte_effectId = ProfileDefalut.LedParams[regionIndex].ActiveEffect;

				IsManualSetLed = true;
				ret = HidDevice.SetLedEffect(ObscProfiles[selectedId].ProfileId, ledParam.RegionId, byte_effectId,
					ledParam.Flag, ledParam.Speed, ledParam.ColorList);

				// Only regions whose command succeeded and whose settings differ are copied into
				// the backup. The disk write below runs once, and only if at least one region
				// changed.
				if (ret && !(CurrentProfileBackup.LedParams[regionIndex].Compare(ledParam)))
				{
					CurrentProfileBackup.LedParams[regionIndex].Copy(ledParam);
					isBackuped = false;
				}

				regionIndex++;
			}

			if (!isBackuped)
			{
				BackupHarddiskProfile(selectedId, CurrentProfileBackup);
			}
			return ret;
		}

		/// <summary>
		/// Updates the audiovisualizer mode and background-sync flag on the stored profile and
		/// copies them into its backup if they differ. The backup is written to disk even when
		/// nothing changed.
		/// </summary>
		public void SetAudiovisualizerParam(int profile_sel, int regionSelId, byte asvMode, bool avsSyncedBg)
		{
			ProfileLedParam ledParam = ObscProfiles[profile_sel].LedParams[regionSelId];
			ProfileLedParam ledParamBackup = ObscProfileBackup[profile_sel].LedParams[regionSelId];

			ledParam.AvsMode = asvMode;
			ledParam.IsAvsBgSynced = avsSyncedBg;
			if (!ledParamBackup.Compare(ledParam))
			{
				ledParamBackup.Copy(ledParam);
			}

			BackupHarddiskProfile(profile_sel, ObscProfileBackup[profile_sel]);
		}

		/// <summary>
		/// Each row Y reads datas[len - Y - Offset], so rows take values from the end of the array
		/// going backward. The value is divided by Count, Compense is added, and the result is
		/// truncated into a bar length. A column is lit when MatrixX - X is at most that length, so
		/// bars grow from the highest X. For example, with MatrixX 10 and a length of 3, columns 7
		/// to 9 are lit. The array must be long enough for every row's index. Always returns false.
		/// </summary>
		public virtual bool ParseKeyboardAudiovisualData(TgLedRegion region, double[] datas, Color[,] colors, Color[,] bgColors)
		{
			bool ret = false;

			int len = datas.Length;
			if (len > 0)
			{
				for (int Y = 0; Y < (int)region.MatrixY; Y++)
				{
					for (int X = 0; X < (int)region.MatrixX; X++)
					{
						region.LedFramMatrix[X, Y] = (region.MatrixX - X) <= (int)(datas[len - Y - AudioParam.Offset] / AudioParam.Count + AudioParam.Compense) ? colors[X, Y] : bgColors[X, Y];
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Each row's level is datas[Y] / 50, capped at 1, and it blends the foreground and
		/// background colours linearly. For example, a value of 25 gives 0.5, so a foreground R of
		/// 200 over a background R of 0 becomes 100. Alpha is forced to opaque. Always returns
		/// false.
		/// </summary>
		public virtual bool ParseMouseAudiovisualData(TgLedRegion region, double[] datas, Color[,] colors, Color[,] bgColors)
		{
			bool ret = false;

			int len = datas.Length;
			if (len > 0)
			{
				for (int Y = 0; Y < (int)region.MatrixY; Y++)
				{
					for (int X = 0; X < (int)region.MatrixX; X++)
					{
						var data = datas[Y] / 50;
						data = data > 1 ? 1 : data;
						region.LedFramMatrix[X, Y].R = (byte)(colors[X, Y].R * data + bgColors[X, Y].R * (1 - data));
						region.LedFramMatrix[X, Y].G = (byte)(colors[X, Y].G  * data + bgColors[X, Y].G * (1 - data));
						region.LedFramMatrix[X, Y].B = (byte)(colors[X, Y].B * data + bgColors[X, Y].B * (1 - data));
						region.LedFramMatrix[X, Y].A = (byte)(255);
					}
				}
			}
			return ret;
		}

		#region LED Brightness

		/// <summary>
		/// The device command uses profileId, but the profile update and disk write use
		/// sel_profile_id. Nothing is changed locally unless the device accepts the level.
		/// </summary>
		public bool SetLedBrigtness(byte profileId, byte ledId, byte level)
		{
			int selectedId = RegionIdToSelectedId(ledId);

			bool ret = HidDevice.SetLedBrigtness(profileId, ledId, level);
			if (ret)
			{
				// modify CurrentProfile
				ProfileLedParam ledParam = CurrentProfile.LedParams[selectedId];
				ledParam.Brightness = level;
				CurrentProfileBackup.LedParams[selectedId] = this.Clone(ledParam);
				BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

				RegionList[selectedId].Brightness = level;
			}

			return ret;
		}

		/// <summary>
		/// Sends no device command. It updates the selected stored profile and its backup clone,
		/// then writes the stored profile to disk. Always returns true.
		/// </summary>
		public virtual bool SaveBrightnessParam(byte profileId, byte ledId, byte level)
		{
			int selectedId = RegionIdToSelectedId(ledId);
			// modify ObscProfiles
			ProfileLedParam ledParam = ObscProfiles[sel_profile_id].LedParams[selectedId];
			ledParam.Brightness = level;
			ObscProfileBackup[sel_profile_id].LedParams[selectedId] = this.Clone(ledParam);
			BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);     // modify ObscProfile for load when startup

			return true;
		}

		/// <summary>
		/// Clones param into the backup slot for its region, writes the selected stored profile to
		/// disk, and resets that region's timer so its effect restarts. Always returns true.
		/// </summary>
		public virtual bool SaveCustomLed(ProfileLedParam param)
		{
			int selectedId = RegionIdToSelectedId(param.RegionId);
			ObscProfileBackup[sel_profile_id].LedParams[selectedId] = this.Clone(param);
			BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
			RegionList[selectedId].LedDynamic.LedTimer = 0;
			return true;
		}

		#endregion

		/// <summary>
		/// Resets every region's animation state. The loop index i is also used to index
		/// WaveColorTabel, LedColor and RaindropColorTabel, so each of those must have an entry for
		/// every region this touches.
		/// </summary>
		public virtual void InitLedDynamicParam()
		{
			for (int i = 0; i < RegionList.Count; i++)
			{
				TgLedRegion region = RegionList[i];
				region.InitLedDynamicParam();

				region.LedDynamic.TimeCount = 0;
				region.LedDynamic.LedTimer = 0;
				// 256 entries, one per possible byte key code.
				region.LedDynamic.KeyDown = new byte[256];

				region.LedDynamic.BreathingParam.Opacity = 0;
				region.LedDynamic.BreathingParam.Stage = 0;
				region.LedDynamic.BreathingParam.ColorId = 0;

				region.LedDynamic.NeonParam.LoopId = 0;
				region.LedDynamic.NeonParam.Step = 0;
				region.LedDynamic.NeonParam.LoopColor = MatrixYParam.LOOP_COLOR[0];

				region.LedDynamic.InitReactiveParam((int)region.MatrixX, (int)region.MatrixY);

				region.LedDynamic.WaveParam.StartId = 0;
				region.LedDynamic.WaveParam.Flag = 0;
				region.LedDynamic.WaveParam.WaveColors = new Color[WaveColorTabel[i].Length];

				region.LedDynamic.RuninglightParam = new LedRunninglightParam(region.MatrixX, region.MatrixY);
				region.LedDynamic.RuninglightParam.Count = 10;

				region.LedDynamic.DiffusionParam = new LedDisffusionParam();
				region.LedDynamic.Diffusion2Param = new LedDisffusion2Param();
				// Sized to twice the region's width.
				region.LedDynamic.Diffusion2Param.IdOffset = new int[region.MatrixX * 2];
				region.LedDynamic.StarlitParams.Clear();

				region.LedDynamic.LapParam = new LedLapParam();
				region.LedDynamic.LapParam.Count = 10;

				region.LedDynamic.RainbowWParam.Flag = 0;
				region.LedDynamic.RainbowWParam.Offset = 0;

				region.LedDynamic.LightWaveParam.Flag = 0;
				region.LedDynamic.LightWaveParam.Offset = 0;

				region.LedDynamic.SteadystreamParam.Flag = 0;
				region.LedDynamic.SteadystreamParam.Offset = 0;

				region.LedDynamic.AudiovisualizerParam.IsColorChanged = true;
				region.LedDynamic.AudiovisualizerParam.MatrixColor = new Color[region.MatrixX, region.MatrixY];
				region.LedDynamic.AudiovisualizerParam.MatrixBgColor = new Color[region.MatrixX, region.MatrixY];

				region.LedDynamic.WaterfallParam.StartId = 0;
				region.LedDynamic.WaterfallParam.Flag = 0;
				region.LedDynamic.WaterfallParam.WaveColors = new Color[WaveColorTabel[i].Length];

				region.LedDynamic.ScanParam = new LedScanParam();
				region.LedDynamic.FireworksParam = new LedFireworksParam();
				region.LedDynamic.CollisionParam = new LedCollisionParam();
				region.LedDynamic.LineFingerParam = new LedLineFingerParam();
				region.LedDynamic.CartoonParam = new LedCartoonParam();
				region.LedDynamic.SnakeParam = new LedSnakeParam();
				region.LedDynamic.SnakeParam1 = new LedSnakeParam1();
				region.LedDynamic.LoveParam = new LedLoveParam();
				region.LedDynamic.AreaReactive = new LedAreaReactive();
				region.LedDynamic.FluxayParam = new LedFluxayParam();
				region.LedDynamic.HeartBeatParam = new LedHeartBeat();

				// For single-colour regions, every effect colour is set to the device's fixed
				// colour for that region, because such regions cannot show any other colour.
				if (region.LedType == (byte)TgLedRegion.TgLedType.Single)
				{
					region.LedDynamic.StaticParam.Colour = region.LedDynamic.BreathingParam.Colour =
					region.LedDynamic.SteadystreamParam.Colour =
					region.LedDynamic.RuninglightParam.Colour =
					region.LedDynamic.LapParam.Colour =
					region.LedDynamic.AudiovisualizerParam.RandColor =
					region.LedDynamic.SteadystreamParam.Colour =
					region.LedDynamic.AudiovisualizerParam.RandColor =
					region.LedDynamic.ScanParam.SingleColor =
					((ILedTg)this).LedColor[i];
					region.LedDynamic.RainbowWParam.RandColor = new Color[1] { ((ILedTg)this).LedColor[i] };
					RaindropColorTabel[i] = new Color[1] { ((ILedTg)this).LedColor[i] };
					foreach (var r in region.LedDynamic.ReactiveParams)
					{
						r.Colour = ((ILedTg)this).LedColor[i];
					}
				}
				else if (region.LedType == (byte)TgLedRegion.TgLedType.Rgb)
				{
					// For RGB regions, black is a placeholder colour, the audiovisualizer gets one
					// random colour, and the scan effect gets its own copy of the shared random
					// colour array, so changes to it do not reach the original.
					region.LedDynamic.StaticParam.Colour = region.LedDynamic.BreathingParam.Colour =
					region.LedDynamic.SteadystreamParam.Colour =
					region.LedDynamic.RuninglightParam.Colour =
					region.LedDynamic.LapParam.Colour =
					region.LedDynamic.SteadystreamParam.Colour =
					Color.FromRgb(0, 0, 0);
					region.LedDynamic.AudiovisualizerParam.RandColor = LedInterface.GetRandColor();

					region.LedDynamic.ScanParam.MultiColours = new Color[LedInterface.RAND_COLOR_ARRAY.Length];
					Array.Copy(LedInterface.RAND_COLOR_ARRAY, region.LedDynamic.ScanParam.MultiColours, LedInterface.RAND_COLOR_ARRAY.Length);
				}
			}
		}

		/// <summary>
		/// Only resets each region's dynamic state; no device command is sent. Always returns
		/// false.
		/// </summary>
		public virtual bool TurnAllLedOff()
		{
			bool ret = false;
			var device = (this as ILed);
			for (int i = 0; i < device.RegionList.Count; i++)
			{
				device.RegionList[i].InitLedDynamicParam();
			}
			return ret;
		}

		public virtual bool SetLedFrame(DeviceBase device, int regionSortId, int interval, object obj)
		{
			var region = (this as ILed).RegionList[regionSortId];

			var performace = (this as IPerformaceInterface);
			// While the performance status is 1, the frame is blanked to black and no effect runs.
			// A device that does not implement the interface is never blanked here.
			if (performace != null && performace.PerformaceStatus == 1)
			{
				for (int x = 0; x < region.MatrixX; x++)
				{
					for (int y = 0; y < region.MatrixY; y++)
					{
						region.LedFramMatrix[x, y] = System.Windows.Media.Color.FromRgb(0, 0, 0);
					}
				}
				return true;
			}

			bool ret = false;
			// Region types other than Single and Rgb draw nothing and return false.
			if (region.LedType == (byte)TgLedRegion.TgLedType.Single)
			{
				ret = SetSingleLedFrame(device, regionSortId, interval, obj);
			}
			else if (region.LedType == (byte)TgLedRegion.TgLedType.Rgb)
			{
				ret = SetMultiLedFrame(device, regionSortId, interval, obj);
			}
			return ret;
		}

		/// <summary>
		/// The first call after an effect changes resets the timer, records the new effect and
		/// returns false. Later calls with the same effect return true. Because entries start at
		/// zero, effect 0 is treated as unchanged on its first call.
		/// </summary>
		public virtual bool LedEffectTransition(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
		{
			if (_preLedEffect[region.LedId] != ledParam.ActiveEffect)
			{
				region.LedDynamic.LedTimer = 0;
				_preLedEffect[region.LedId] = ledParam.ActiveEffect;
				return false;
			}

			return true;
		}

		public bool LedEffectOff(TgLedRegion region)
		{
			bool ret = false;
			// Returns true only on the first call after a timer reset. The timer then becomes 1,
			// so later calls return false until the next reset.
			if (region.LedDynamic.LedTimer == 0)
			{
				region.LedDynamic.LedTimer++;
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Fills the region once, when the timer is 0. It then returns true when the timer reaches
		/// 10, 20, 30 and 40, four times in all, and false after that until the timer is reset.
		/// </summary>
		public virtual bool MultiLedEffectStatic(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
		{
			bool ret = false;
			if (region.LedDynamic.LedTimer == 0)
			{
				region.LedDynamic.StaticParam.Colour = GetOneColorByProfile(ledParam);
				for (int x = 0; x < region.MatrixX; x++)
				{
					for (int y = 0; y < region.MatrixY; y++)
					{
						region.LedFramMatrix[x, y] = region.LedDynamic.StaticParam.Colour;
					}
				}
			}

			if (region.LedDynamic.LedTimer <= 40)
			{
				region.LedDynamic.LedTimer++;
				if (region.LedDynamic.LedTimer % 10 == 0)
				{
					ret = true;
				}
			}

			return ret;
		}

		public virtual bool MultiLedEffectBreathing(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
		{
			// A new colour is picked only at the very start of a cycle. TimeCount is used as the
			// rotating index, so each breath moves to the next profile colour.
			if (region.LedDynamic.BreathingParam.Stage == 0 && region.LedDynamic.LedTimer == 0)
			{
				region.LedDynamic.BreathingParam.Colour = GetOneColorByProfile(ledParam, ref region.LedDynamic.TimeCount);
			}

			// The timer runs slower or faster depending on speed. For example, an interval of 30
			// adds 20 at speed 1, 45 at speed 3 and 30 otherwise.
			if (ledParam.Speed == 1)
			{
				region.LedDynamic.LedTimer += (int)(interval * 2 / 3.0);		// slow, 1s, *0.67
			}
			else if (ledParam.Speed == 3)
			{
				region.LedDynamic.LedTimer += (int)(interval * 3 / 2.0);	// fast, 1s, *1.5
			}
			else
			{
				region.LedDynamic.LedTimer += interval;		// default, 1s, *1
			}

			// The stages are: 0 stays dark until the timer reaches 1500, 1 fades in linearly over
			// 1500, 2 holds full brightness for 200, 3 fades out as (2000 - t) / 2000 until t
			// reaches 1900, and 4 lowers what is left by 0.01 per call.
			if (region.LedDynamic.BreathingParam.Stage == 0)
			{
				if (region.LedDynamic.LedTimer >= 1500)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 1;
				}
			}
			else if (region.LedDynamic.BreathingParam.Stage == 1)
			{
				region.LedDynamic.BreathingParam.Opacity = (region.LedDynamic.LedTimer / 1500.0);
				if (region.LedDynamic.LedTimer >= 1500)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 2;
					region.LedDynamic.BreathingParam.Opacity = 1;
				}
			}
			else if (region.LedDynamic.BreathingParam.Stage == 2)
			{
				if (region.LedDynamic.LedTimer >= 200)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 3;
				}
			}
			else if (region.LedDynamic.BreathingParam.Stage == 3)
			{
				region.LedDynamic.BreathingParam.Opacity = (2000 - region.LedDynamic.LedTimer) / 2000.0;
				// At t = 1900 the opacity is about 0.05, so stage 4 takes roughly five more calls
				// to reach zero.
				if (region.LedDynamic.LedTimer >= 1900)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 4;
				}
			}
			else if (region.LedDynamic.BreathingParam.Stage == 4)
			{
				region.LedDynamic.BreathingParam.Opacity -= 0.01;
				if (region.LedDynamic.BreathingParam.Opacity <= 0)
				{
					region.LedDynamic.LedTimer = 0;
					region.LedDynamic.BreathingParam.Stage = 0;
					region.LedDynamic.BreathingParam.Opacity = 0;
				}
			}

			// Only R, G and B are scaled; each pixel's alpha is left as it was. Always returns
			// true.
			for (int x = 0; x < region.MatrixX; x++)
			{
				for (int y = 0; y < region.MatrixY; y++)
				{
					region.LedFramMatrix[x, y].R = (byte)(region.LedDynamic.BreathingParam.Colour.R * (float)region.LedDynamic.BreathingParam.Opacity);
					region.LedFramMatrix[x, y].G = (byte)(region.LedDynamic.BreathingParam.Colour.G * (float)region.LedDynamic.BreathingParam.Opacity);
					region.LedFramMatrix[x, y].B = (byte)(region.LedDynamic.BreathingParam.Colour.B * (float)region.LedDynamic.BreathingParam.Opacity);
				}
			}

			return true;
		}

		#endregion
	}
}
