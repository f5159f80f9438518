/*
 * Models a lighting device's LED regions and applies lighting changes both to hardware and to
 * stored profile copies. The setters share one order of steps: map a region's LED id to an index,
 * send the command through HidDevice, and only when that returns true update the in-memory
 * profile, its backup, the disk copy via BackupHarddiskProfile, and the matching TgLedRegion.
 * RegionList and each profile's LedParams are read with that same index, so both must list regions
 * in the same order. Images, path data and brightness steps are exposed as properties, many of
 * them virtual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;


namespace BelteTor
{
    public class QfDevice : QfDeviceBase
    {
        //LED Region
        private List<TgLedRegion> _regionList = new List<TgLedRegion>();
        /// <summary>
        /// The default layout has a single region of type PIC with one matching name id.
        /// </summary>
        private List<byte> _ledRegionType = new List<byte> { (byte)(BelteTor.LedRegionType.PIC) };
        private int[] _regionNameLangId = new int[] { I18N.POINTING_DEVICE_UNMARKED };
        /// <summary>
        /// Five brightness steps rising from 0x00 to 0xff.
        /// </summary>
        private byte[] _brightnessLevel = new byte[] { 0x00, 0x40, 0x80, 0xc0, 0xff };

        public VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; }

        public BitmapImage ImgMask { get; set; }
        public BitmapImage ImgLedOff { get; set; }
        public BitmapImage ImgSideMask { get; set; }
        public BitmapImage ImgSideLedOff { get; set; }
        public BitmapImage ImgReserved { get; set; }

        //背光区域列表
        public List<TgLedRegion> RegionList
        {
            get
            {
                return _regionList;
            }
            set
            {
                _regionList = value;
            }
        }

        //背光区域类型
        public virtual List<byte> LedRegionType
        {
            get
            {
                return _ledRegionType;
            }
            set
            {
                _ledRegionType = value;
            }
        }

        //背光主区域
        public TgLedRegion MainRegion
        {
            get
            {
                // Throws ArgumentOutOfRangeException while RegionList is empty.
                return RegionList[0];
            }
        }

        //背光区域名称 Id
        public virtual int[] RegionNameLangId
        {
            get
            {
                return _regionNameLangId;
            }
        }

        /// <summary>
        /// These get-only auto-properties have no initializer, so in this class they return null
        /// unless a subclass overrides them.
        /// </summary>
        public virtual List<string[,]> LedPathData
        {
            get;
        }
        public virtual List<string[,]> LedPathDataSide
        {
            get;
        }
        public virtual List<Effect> PathEffect
        {
            get;
        }
        public virtual List<byte[]> LedEffectOrder
        {
            get;
        }
        public virtual byte[] BrightnessLevel
        {
            get
            {
                return _brightnessLevel;
            }
        }


        /// <summary>
        /// Get a valid one in Profile Param
        /// id:If it exceeds the length of Profile Param, take it
        /// </summary>
        /// <param name="ledParam"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        static private Color GetOneColorByProfile(ProfileLedParam ledParam, int id = 0)
        {
            // An out-of-range id falls back to the first color. For example, with 3 colors and id
            // 5, the method returns colorList[0]. An empty color list gives a random color
            // instead.
            Color pointerColor;
            List<Color> colorList = LedInterface.DataToColorArray(ledParam.ColorList);
            if (colorList.Count != 0)
            {
                if (id >= colorList.Count)
                {
                    id = 0;
                }
                pointerColor = colorList[id];
            }
            else
            {
                //If the custom file is wrong, set the color randomly
                pointerColor = LedInterface.GetRandColor();
            }
            return pointerColor;
        }
        /// <summary>
        /// Returns the color at id and advances id, wrapping to 0 once id reaches the count, so
        /// repeated calls cycle. With 2 colors and id starting at 0, calls return c0, c1, then c0
        /// again. When the list is empty, id is left unchanged.
        /// </summary>
        static private Color GetOneColorByProfile(ProfileLedParam ledParam, ref int id)
        {
            Color pointerColor;
            List<Color> colorList = LedInterface.DataToColorArray(ledParam.ColorList);
            if (colorList.Count != 0)
            {
                if (id >= colorList.Count)
                {
                    id = 0;
                }
                pointerColor = colorList[id];
                id++;
            }
            else
            {
                //If the custom file is wrong, set the color randomly
                pointerColor = LedInterface.GetRandColor();
            }
            return pointerColor;
        }

        public QfDevice()
        {
        }

        public QfDevice(ushort vid, ushort pid) : base(vid, pid)
        {

        }
        public QfDevice(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {

        }

        //Region ID converted to selected ID
        public int RegionIdToSelectedId(byte regionId)
        {
            // This is a linear search that stops at the first region with a matching LedId. An LED
            // id that is not found yields 0, the first region. Callers use the returned ID as a
            // list index, so each region's ID must equal its position.
            int selectedId = 0;

            for (int i = 0; i < RegionList.Count; ++i)
            {
                if (RegionList[i].LedId == regionId)
                {
                    selectedId = RegionList[i].ID;
                    break;
                }
            }

            return selectedId;
        }

        //Select ID conversion zone ID
        public byte SelectedIdToRegionId(int selectedId)
        {
            // Treats selectedId as a position in RegionList; a value outside the list throws.
            return RegionList[selectedId].LedId;
        }

        //Set Effect
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true)
        {
            //Find the region and convert it to selectedId
            int selectedId = RegionIdToSelectedId(regionId);

            //If it exceeds 128, find the default
            byte effectId_new = effectId;

            // Only the command sent to the device is replaced by the default profile's effect at
            // this index. The original effectId is still what gets stored in ledParam and in
            // RegionList below.
            if (effectId_new >= (byte)LedEffect.ADAPTIVE)
            {
                effectId_new = ProfileDefalut.LedParams[selectedId].ActiveEffect;
            }
            ProfileLedParam ledParam = CurrentProfile.LedParams[selectedId];

            //set 
            bool ret = true;
            // With setCmd false, no command is sent and ret stays true, so only the stored state
            // below is updated. Brightness always comes from the current profile.
            if (setCmd)
            {
                ret = HidDevice.SetLedEffect(sel_profile, regionId, effectId_new, ledParam.Brightness, flag, speed, colorList);
            }
            // On success, the clone goes into CurrentProfileBackup and is written to disk under
            // sel_profile_id, and then the display region receives the same values.
            if (ret == true)
            {
                ledParam.ActiveEffect = effectId;
                ledParam.Flag = flag;
                ledParam.Speed = speed;
                ledParam.CopyColorList(colorList);
                CurrentProfileBackup.LedParams[selectedId] = this.Clone(ledParam);

                //write local
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

                //DispWindow 备份灯效组参数
                RegionList[selectedId].ActiveEffect = effectId;
                RegionList[selectedId].Flag = flag;
                RegionList[selectedId].Speed = speed;
                RegionList[selectedId].CopyColorList(colorList);
                // The region's LedTimer is zeroed after its new effect fields are stored.
                RegionList[selectedId].LedDynamic.LedTimer = 0;
            }

            return ret;
        }
        public bool SetLedEffectByProfile(int selectedId)
        {
            // Here selectedId indexes ObscProfiles, not regions. Each LedParams entry is sent in
            // list order, and its position parmsCount also picks the default effect and the backup
            // entry to compare against.
            ProfileBase profile = ObscProfiles[selectedId];
            bool ret = false;
            bool check = true;
            int parmsCount = 0;
            foreach (var ledParam in profile.LedParams)
            {
                byte effect = ledParam.ActiveEffect;
                if (effect >= (byte)LedEffect.ADAPTIVE)
                {
                    effect = ProfileDefalut.LedParams[parmsCount].ActiveEffect;
                }

                //set
                ret = HidDevice.SetLedEffect(ObscProfiles[selectedId].ProfileId, ledParam.RegionId, effect, ledParam.Brightness, ledParam.Flag, ledParam.Speed, ledParam.ColorList);
                // The backup entry is only overwritten when the send succeeded and the entry
                // differs; check goes false on the first such change.
                if (ret && !CurrentProfileBackup.LedParams[parmsCount].Compare(ledParam))
                {
                    CurrentProfileBackup.LedParams[parmsCount].Copy(ledParam);
                    check = false;
                }
                parmsCount++;
            }

            //Write local profile backup
            if (!check)
            {
                // Disk is written once after the loop, and only if at least one entry changed.
                BackupHarddiskProfile(selectedId, CurrentProfileBackup);
            }

            // Returns the result of the last command only, or false when LedParams is empty.
            return ret;
        }

        //set up 
        public bool SetLedBrigtness(byte profileId, byte ledId, byte level)
        {
            //Find the region and convert it to selectedId
            int selectedId = RegionIdToSelectedId(ledId);
            //Save the set value to backup
            ProfileLedParam ledParam = CurrentProfile.LedParams[selectedId];
            //set
            bool ret = HidDevice.SetLedEffect(profileId, ledId, ledParam.ActiveEffect, level, ledParam.Flag, ledParam.Speed, ledParam.ColorList);

            // The hardware command gets the caller's profileId, but on success the backup is
            // always written to disk under sel_profile_id.
            if (ret == true)
            {
                ledParam.Brightness = level;
                CurrentProfileBackup.LedParams[selectedId] = this.Clone(ledParam);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

                //DispWindow 备份灯效组
                RegionList[selectedId].Brightness = level;
            }

            return ret;
        }

        //Save brightness parameters
        public virtual bool SaveBrightnessParam(byte profileId, byte ledId, byte level)
        {
            //Find the region and convert it to selectedId
            int selectedId = RegionIdToSelectedId(ledId);

            //Save the set value to backup
            ProfileLedParam ledParam = ObscProfiles[sel_profile_id].LedParams[selectedId];

            // Nothing is sent to the device. The level is stored in ObscProfiles[sel_profile_id],
            // a clone goes into ObscProfileBackup, and the profile itself, not the backup, is
            // written to disk.
            ledParam.Brightness = level;
            ObscProfileBackup[sel_profile_id].LedParams[selectedId] = this.Clone(ledParam);

            //write local
            BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);

            // Always reports success.
            return true;
        }

        //The device has led sleep time
        public virtual bool GetLedSleepTime(byte profileId, byte regionId, ref byte sleepTime)
        {
            //set
            bool ret = HidDevice.GetLedTimeToSleep(profileId, ref sleepTime);
            // Returns HidDevice's result unchanged, with sleepTime set through ref by that call.
            return ret;
        }
        public virtual bool SetLedSleepTime(byte profileId, byte regionId, byte sleepTime)
        {
            //set up
            bool ret = HidDevice.SetLedTimeToSleep(profileId, sleepTime);
            // Returns HidDevice's result directly; no stored profile is updated here.
            return ret;
        }
    }
}
