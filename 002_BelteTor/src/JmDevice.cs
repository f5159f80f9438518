/*
 * Adds per-region lighting state, preview images and thin wrappers over HidDevice to JmDeviceBase.
 * The lighting setters turn a hardware region id (LedId) into a position in RegionList and then
 * send the command through HidDevice. On success they copy the values into the live profile's
 * LedParams, into CurrentProfileBackup, into the disk backup through BackupHarddiskProfile, and
 * into the matching RegionList entry. RegionList and every LedParams list are indexed by the same
 * position, so their orders must match. The remaining members pass sleep-time, DPI-colour and
 * sensor settings straight to HidDevice and return its success flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace BelteTor
{
    /// <summary>
    /// 设备类
    /// </summary>
    public class JmDevice : JmDeviceBase
    {
        /// <summary>
        /// Each constructor hands its arguments unchanged to JmDeviceBase; this class adds no setup
        /// of its own.
        /// </summary>
        public JmDevice() : base() { }
        public JmDevice(ushort vid, ushort pid) : base(vid, pid) { }
        public JmDevice(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject) { }

        public VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; } = null;
        /// <summary>
        /// 遮罩的轮廓图片
        /// </summary>
        public BitmapImage ImgMask { get; set; } //指示灯关闭的轮廓

        /// <summary>
        /// 灯关闭时的图片
        /// </summary>
        public BitmapImage ImgLedOff { get; set; } //默认状态下的跑动图片

        /// <summary>
        /// 遮罩的轮廓图片   预览图片为侧面的图片
        /// </summary>
        public BitmapImage ImgSideMask { get; set; } //指示灯关闭的轮廓

        /// <summary>
        /// 灯关闭时的图片 预览图片为侧面的图片
        /// </summary>
        public BitmapImage ImgSideLedOff { get; set; } //默认状态下的跑动图片

        public BitmapImage ImgReserved { get; set; } //预设图片

        private List<TgLedRegion> _regionList = new List<TgLedRegion>();

        /// <summary>
        /// The setters in this class read and write this list by position (the selected id), while
        /// each entry's LedId holds the hardware region id.
        /// </summary>
        public List<TgLedRegion> RegionList
        {
            get => _regionList;
            set => _regionList = value;
        }

        /// <summary>
        /// By default the device has one region of type 0x03; subclasses override the virtual
        /// property to describe more regions.
        /// </summary>
        private List<byte> _ledRegionType = new List<byte> { 0x03 };

        public virtual List<byte> LedRegionType
        {
            get => _ledRegionType;
            set => _ledRegionType = value;
        }

        /// <summary>
        /// Returns the first region, so an empty RegionList throws ArgumentOutOfRangeException
        /// here.
        /// </summary>
        public TgLedRegion MainRegion
        {
            get { return RegionList[0]; }
        }

        /// <summary>
        /// By default there is one name entry, matching the single default region type above.
        /// </summary>
        private int[] _regionNameLangId = new int[] { I18N.POINTING_DEVICE_UNMARKED };

        public virtual int[] RegionNameLangId
        {
            get => _regionNameLangId;
        }

        /// <summary>
        /// 灯光路径数据
        /// </summary>
        public virtual List<string[,]> LedPathData { get; }

        /// <summary>
        /// 灯光路径数据  预览图片为侧面的图片
        /// </summary>
        public virtual List<string[,]> LedPathDataSide { get; }

        /// <summary>
        /// 灯光增效数据
        /// </summary>
        public virtual List<Effect> PathEffect { get; }

        /// <summary>
        /// 灯光序列数据
        /// </summary>
        public virtual List<byte[]> LedEffectOrder { get; }

        /// <summary>
        /// Five steps from off to full, 64 apart, with the top step capped at 255 because 256 does
        /// not fit in a byte.
        /// </summary>
        private byte[] _brightnessLevel = new byte[] { 0, 64, 128, 192, 255 };
        public virtual byte[] BrightnessLevel
        {
            get => _brightnessLevel;
        }

        #region Led设置:设定状态
        /// <summary>
        /// 根据配置文件每次取一个颜色数据
        /// </summary>
        /// <param name="id">颜色列表中的下标</param>
        /// <returns></returns>
        private static System.Windows.Media.Color GetOneColorByProfile(ProfileLedParam ledParam, int id = 0)
        {
            // Converts ColorList anew on each call. With three colours an id of 5 falls back to
            // colors[0], and an empty list yields a random colour instead.
            Color color;
            List<Color> colors = LedInterface.DataToColorArray(ledParam.ColorList);
            if (0 != colors.Count)
            {
                if (id >= colors.Count)   //颜色ID大于列表则取第一个颜色 
                {
                    id = 0;
                }
                color = colors[id];
            }
            else
            {
                color = LedInterface.GetRandColor();
            }
            return color;
        }

        /// <summary>
        /// 根据配置文件每次取一个颜色数据
        /// </summary>
        /// <param name="id">颜色列表中的下标</param>
        /// <returns></returns>
        private static System.Windows.Media.Color GetOneColorByProfile(ProfileLedParam ledParam, ref int id)
        {
            // Each call returns the colour at id and advances id, so repeated calls go round the
            // list. With two colours, ids 0, 1, 2 give colour 0, colour 1, then colour 0 again
            // with id reset and left at 1. An empty list leaves id untouched.
            Color color;
            List<Color> colors = LedInterface.DataToColorArray(ledParam.ColorList);
            if (0 != colors.Count)
            {
                if (id >= colors.Count)   //颜色ID大于列表则取第一个颜色 
                {
                    id = 0;
                }
                color = colors[id];
                id++;
            }
            else
            {
                color = LedInterface.GetRandColor();
            }
            return color;
        }

        /// <summary>
        /// ledId 转设备的传输使用的Id, 即下拉框获得的id
        /// </summary>
        /// <param name="regionId"></param>
        /// <returns></returns>
        public int RegionIdToSelectedId(byte regionId)
        {
            // Returns the ID of the first entry whose LedId matches. An unknown region id matches
            // nothing and yields 0, the first selected id. A round trip with SelectedIdToRegionId
            // holds only when each entry's ID equals its position.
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

        /// <summary>
        /// 设备的Id id转Ledid
        /// </summary>
        /// <param name="selectedId"></param>
        /// <returns></returns>
        public byte SelectedIdToRegionId(int selectedId)
        {
            // Indexes by position, so a selected id outside RegionList throws.
            return RegionList[selectedId].LedId;
        }

        /// <summary>
        /// 设置灯光模式
        /// </summary>
        /// <param name="regionId">regionId</param>
        /// <param name="effectId">模式Id</param>
        /// <param name="flag">用于实现呼吸光的标志位</param>
        /// <param name="speed">效果值</param>
        /// <param name="colorList">颜色</param>
        /// <returns></returns>
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true)
        {
            // Every later lookup uses this position in CurrentProfile, CurrentProfileBackup,
            // ProfileDefalut and RegionList alike.
            int selectedId = RegionIdToSelectedId(regionId);
            byte effectidTmp = effectId;
            if(effectidTmp >= (byte)LedEffect.ADAPTIVE)
            {
                effectidTmp = ProfileDefalut.LedParams[selectedId].ActiveEffect;
            }

            ProfileLedParam ledParam = CurrentProfile.LedParams[selectedId];
            bool ret = true;
            // With setCmd false, no command is sent and ret stays true, so only the local profile,
            // backup and region state are updated.
            if(setCmd)
            {
                ret = HidDevice.SetLedEffect(sel_profile, regionId, effectidTmp, ledParam.Brightness, flag, speed, colorList);
            }
            if (ret)
            {
                ledParam.ActiveEffect = effectId;
                ledParam.Flag = flag;
                ledParam.Speed = speed;
                ledParam.CopyColorList(colorList);
                // The backup entry is replaced by a Clone of the updated parameters rather than
                // the live object, and the whole backup is then written under sel_profile_id.
                CurrentProfileBackup.LedParams[selectedId] = this.Clone<ProfileLedParam>(ledParam);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

                RegionList[selectedId].ActiveEffect = effectId;
                RegionList[selectedId].Flag = flag;
                RegionList[selectedId].Speed = speed;
                RegionList[selectedId].CopyColorList(colorList);
                // Resets the region's LedDynamic timer to 0 after its new effect values are
                // stored.
                RegionList[selectedId].LedDynamic.LedTimer = 0;
            }
            return ret;
        }

        /// <summary>
        /// 根据配置文件设置灯光模式
        /// </summary>
        /// <param name="selectedId">配置ID</param>
        /// <returns>true：</returns>
        public bool SetLedEffectByProfile(int selectedId)
        {
            // Sends every region's parameters of the chosen ObscProfiles entry, using that
            // profile's ProfileId. ret is overwritten in each pass, so the result reflects only
            // the last region, and a profile with no LedParams returns false.
            ProfileBase profile = ObscProfiles[selectedId];
            bool ret = false;
            bool equal = true;
            int i = 0;
            foreach (ProfileLedParam param in profile.LedParams)
            {
                byte effectId = param.ActiveEffect;
                if(effectId >= (byte)LedEffect.ADAPTIVE)
                {
                    effectId = ProfileDefalut.LedParams[i].ActiveEffect;
                }
                ret = HidDevice.SetLedEffect(ObscProfiles[selectedId].ProfileId, param.RegionId,
                    effectId, param.Brightness, param.Flag, param.Speed, param.ColorList);
                // A region's backup is updated only when its command succeeded and Compare finds a
                // difference. The disk write below happens once, and only if at least one region
                // changed.
                if (ret && !CurrentProfileBackup.LedParams[i].Compare(param))
                {
                    CurrentProfileBackup.LedParams[i].Copy(param);
                    equal = false;
                }
                i++;
            }
            if (!equal)
            {
                BackupHarddiskProfile(selectedId, CurrentProfileBackup);
            }

            return ret;
        }

        /// <summary>
        /// 设置灯光亮度
        /// </summary>
        /// <param name="profileId">配置ID</param>
        /// <param name="ledId">灯光regionId</param>
        /// <param name="level">灯光亮度等级</param>
        /// <returns>true：</returns>
        public bool SetLedBrigtness(byte profileId, byte ledId, byte level)
        {
            int selectedId = RegionIdToSelectedId(ledId);
            ProfileLedParam ledParam = CurrentProfile.LedParams[selectedId];
            // Resends the region's current effect, flag, speed and colours with only the
            // brightness replaced, because the device takes brightness as part of the effect
            // command.
            bool ret = HidDevice.SetLedEffect(profileId, ledId, ledParam.ActiveEffect, level, ledParam.Flag, ledParam.Speed, ledParam.ColorList);
            if (ret)
            {
                ledParam.Brightness = level;
                CurrentProfileBackup.LedParams[selectedId] = this.Clone<ProfileLedParam>(ledParam);
                // The device command uses the profileId argument, but the backup is written under
                // sel_profile_id.
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

                RegionList[selectedId].Brightness = level;
            }
            return ret;
        }

        public virtual bool SaveBrightnessParam(byte profileId, byte ledId, byte level)
        {
            int selectedId = RegionIdToSelectedId(ledId);
            // Sends no device command. It changes brightness only in the stored profile
            // sel_profile_id, clones it into ObscProfileBackup and writes
            // ObscProfiles[sel_profile_id] to disk, returning true in every case.
            ProfileLedParam ledParam = ObscProfiles[sel_profile_id].LedParams[selectedId];

            ledParam.Brightness = level;
            ObscProfileBackup[sel_profile_id].LedParams[selectedId] = this.Clone<ProfileLedParam>(ledParam);
            BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);

            return true;
        }

        /// <summary>
        /// 获取Led休眠时间
        /// </summary>
        /// <param name="profileId">配置ID</param>
        /// <param name="regionId">灯光regionId</param>
        /// <param name="sleepTime">休眠时间</param>
        /// <returns>true：</returns>
        public virtual bool GetLedSleepTime(byte profileId, byte regionId, ref byte sleepTime)
        {
            // Only profileId and the sleep time reach the device; the region id is not part of the
            // request.
            return HidDevice.GetLedTimeToSleep(profileId, ref sleepTime);
        }

        /// <summary>
        /// 设置Led休眠时间
        /// </summary>
        /// <param name="profileId">配置ID</param>
        /// <param name="regionId">灯光regionId</param>
        /// <param name="sleepTime">休眠时间</param>
        /// <returns>true：</returns>
        public virtual bool SetLedSleepTime(byte profileId, byte regionId, byte sleepTime)
        {
            // As with the getter, the region id is not passed to the device.
            return HidDevice.SetLedTimeToSleep(profileId, sleepTime);
        }

        /// <summary>
        /// True when the device answers the battery sleep-time query; the program then offers the
        /// sleep settings on its energy page.
        /// </summary>
        public virtual bool IsSupportSetSleep
        {
            get
            {
                // The returned sleep time is discarded; only whether profile 0 answers the query
                // matters, and the device is queried on every read.
                int time2sleep = 0;
                return HidDevice.GetBatteryTimeToSleep(0, ref time2sleep);
            }
        }
        #endregion

        /// <summary>
        /// 设置DPI灯光颜色显示
        /// </summary>
        /// <param name="color">颜色</param>
        /// <param name="stageId">阶段ID,连按DPI打的位置id</param>
        /// <returns></returns>
        public virtual bool SetDPIStageColor(System.Windows.Media.Color color, int stageId)
        {
            // Hands the colour and stage position straight to HidDevice without caching them.
            return HidDevice.SetDPIStageColor(color, stageId);
        }
        /// <summary>
        /// 获取DPI灯光颜色显示列表
        /// </summary>
        /// <param name="colors">颜色</param>
        /// <returns></returns>
        public virtual bool GetDPIStageColors(ref List<System.Windows.Media.Color> colors)
        {
            // The device returns bytes in R, G, B triples, so [255,0,0, 0,0,255] becomes a red and
            // a blue colour. The colours are appended to the caller's list, which is not cleared
            // first.
            List<byte> rgbs = new List<byte>();
            bool ret = HidDevice.GetDPIStageColors(ref rgbs);
            if (ret)
            {
                for (int i = 0; i < rgbs.Count; i += 3)
                {
                    // new Color() has alpha 0, so A is set to full opacity along with R, G and B.
                    Color color = new Color();
                    color.A = 255;
                    color.R = rgbs[i];
                    color.G = rgbs[i + 1];
                    color.B = rgbs[i + 2];
                    colors.Add(color);
                }
            }
            return ret;
        }


        #region 游戏科技
        /// <summary>
        /// 设置轨迹记录开关
        /// </summary>
        /// <param name="open"></param>
        /// <returns></returns>
        public bool SetMouseRecord(bool open)
        {
            // Like the other members of this region, forwards straight to HidDevice and returns
            // its success flag, keeping no local copy.
            return HidDevice.SetRecordMouseLifted(open);
        }
        /// <summary>
        /// 查询鼠标掉帧个数
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool GetMouseLifedCount(out int count)
        {
            // count is set before the call so the out parameter holds 0 even if the device call
            // does not assign it.
            count = 0;
            return HidDevice.GetRecordMouseCount(ref count);
        }
        /// <summary>
        /// XY轴灵敏度设置,1为x,2为y
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetXYSensitivity(int type, float value)
        {
            // The axis selector and value go to the device as they are; this method checks neither
            // the range of type nor value.
            return HidDevice.SetXYSensitivity(type, value);
        }
        /// <summary>
        /// 获取XY轴灵敏度值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetXYSensitivity(out float[] value)
        {
            value = null;
            // The device call must assign value itself, since it is passed on as an out parameter.
            return HidDevice.GetXYSensitivity(out value);
        }
        /// <summary>
        /// 自定义dpi角度校准开关
        /// </summary>
        /// <param name="open"></param>
        /// <returns></returns>
        public bool SetAngleAdjustment(bool open)
        {
            return HidDevice.SetAngleAdjustment(open);
        }
        /// <summary>
        /// 获取角度校准开关
        /// </summary>
        /// <param name="open"></param>
        /// <returns></returns>
        public bool GetAngleAdjustment(out bool open)
        {
            return HidDevice.GetAngleAdjustment(out open);
        }
        /// <summary>
        /// 获取角度校准值
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool GetAngle(out byte index)
        {
            // Reads the calibration as a single byte index rather than as an angle.
            return HidDevice.GetAngle(out index);
        }
        /// <summary>
        /// 设置角度校准值
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool SetAngle(byte index)
        {
            // Writes the calibration index as it is, with no range check in this method.
            return HidDevice.SetAngle(index);
        }
        #endregion //游戏科技
    }
}
