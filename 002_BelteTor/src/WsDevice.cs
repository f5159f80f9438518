/*
 * Adds LED-region handling on top of WsDeviceBase. Regions live in RegionList, and a hardware LED
 * id is mapped to a list position that also indexes the profile LedParams arrays. Each setter
 * sends the effect through HidSetLedEffectCommand first. Only if that succeeds does it update the
 * LED entry of CurrentProfile, store a clone in CurrentProfileBackup, write that backup to disk
 * and copy the same values into the matching region. A failed command leaves all of that state
 * untouched.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using ToolLibrary;

namespace BelteTor
{
    public class WsDevice : WsDeviceBase
    {
        public VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; }

        // products led mask image for led on state
        public BitmapImage ImgMask { get; set; }

        // products led mask image for led off state
        public BitmapImage ImgLedOff { get; set; }

        // products led mask image for led on state
        public BitmapImage ImgSideMask { get; set; }

        // products led mask image for led off state
        public BitmapImage ImgSideLedOff { get; set; }

        public BitmapImage ImgReserved { get; set; }

        /// <summary>
        /// The position of a region in this list is the selected id used to index LedParams.
        /// SelectedIdToRegionId reads by position while RegionIdToSelectedId returns an entry's ID,
        /// so the two agree only when every entry's ID equals its position.
        /// </summary>
        private List<TgLedRegion> _regionList = new List<TgLedRegion>();
        public List<TgLedRegion> RegionList
        {
            get { return _regionList; }
            set { _regionList = value; }
        }

        /// <summary>
        /// Defaults to a single PIC entry; derived classes can replace it through the virtual
        /// property.
        /// </summary>
        private List<byte> _ledRegionType = new List<byte>() { (byte)(BelteTor.LedRegionType.PIC) };
        public virtual List<byte> LedRegionType
        {
            get { return _ledRegionType; }
            set { _ledRegionType = value; }
        }

        /// <summary>
        /// The first region; reading it with an empty RegionList throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TgLedRegion MainRegion
        {
            get { return RegionList[0]; }
        }

        private int[] _regionNameLangId = new int[] { I18N.POINTING_DEVICE_UNMARKED };
        public virtual int[] RegionNameLangId
        {
            get { return _regionNameLangId; }
        }

        /// <summary>
        /// These virtual members are get-only auto-properties with no initializer, so they return
        /// null unless a derived class overrides them.
        /// </summary>
        public virtual List<string[,]> LedPathData { get; }

        public virtual List<string[,]> LedPathDataSide { get; }

        public virtual List<Effect> PathEffect { get; }

        public virtual List<byte[]> LedEffectOrder { get; }

        public WsDevice()
        {
        }

        public WsDevice(ushort vid, ushort pid)
            : base(vid, pid)
        {
        }

        public WsDevice(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
        }

        /// <summary>
        /// Five brightness steps from off to full; for example, index 2 gives 128.
        /// </summary>
        private byte[] _brightnessLevel = { 0, 64, 128, 192, 255 };
        public virtual byte[] BrightnessLevel
        {
            get { return _brightnessLevel; }
        }

        /// <summary>
        /// Linear search by hardware LED id. An id that matches no region returns 0, so the call
        /// falls back to the first region's entry rather than failing.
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

        /// <summary>
        /// No range check: a selectedId outside RegionList throws.
        /// </summary>
        public byte SelectedIdToRegionId(int selectedId)
        {
            return RegionList[selectedId].LedId;
        }

        /// <summary>
        /// Sends the effect while keeping the brightness and random-colour flag already stored in
        /// the profile. With setCmd false nothing goes to the device, ret stays true and only the
        /// stored state is updated. CurrentProfile's entry is changed in place, and the backup gets
        /// a clone so that later edits to the live entry do not alter it. LedTimer is reset to 0 on
        /// the region.
        /// </summary>
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true)
        {
            int selectedId = RegionIdToSelectedId(regionId);
            ProfileLedParam profileTemp = CurrentProfile.LedParams[selectedId];
            bool ret = true;

            if (setCmd)
            {
                ret = HidSetLedEffectCommand(sel_profile, regionId, effectId, profileTemp.Brightness, flag, speed, profileTemp.IsRandomColor, colorList);
            }

            if (ret)
            {
                profileTemp.ActiveEffect = effectId;
                profileTemp.Flag = flag;
                profileTemp.Speed = speed;
                profileTemp.CopyColorList(colorList);

                CurrentProfileBackup.LedParams[selectedId] = Clone(profileTemp);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

                RegionList[selectedId].ActiveEffect = effectId;
                RegionList[selectedId].Flag = flag;
                RegionList[selectedId].Speed = speed;
                RegionList[selectedId].CopyColorList(colorList);
                RegionList[selectedId].LedDynamic.LedTimer = 0;
            }
            return ret;
        }

        /// <summary>
        /// Same flow as the other overload, except that the caller's isRandomColor is sent and also
        /// stored, instead of reusing the profile's flag.
        /// </summary>
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, bool isRandomColor, List<byte> colorList, bool setCmd = true)
        {
            int selectedId = RegionIdToSelectedId(regionId);
            ProfileLedParam profileTemp = CurrentProfile.LedParams[selectedId];
            bool ret = true;

            if (setCmd)
            {
                ret = HidSetLedEffectCommand(sel_profile, regionId, effectId, profileTemp.Brightness, flag, speed, isRandomColor, colorList);
            }

            if (ret)
            {
                profileTemp.ActiveEffect = effectId;
                profileTemp.Flag = flag;
                profileTemp.Speed = speed;
                profileTemp.IsRandomColor = isRandomColor;
                profileTemp.CopyColorList(colorList);

                CurrentProfileBackup.LedParams[selectedId] = Clone(profileTemp);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

                RegionList[selectedId].ActiveEffect = effectId;
                RegionList[selectedId].Flag = flag;
                RegionList[selectedId].Speed = speed;
                RegionList[selectedId].CopyColorList(colorList);
                RegionList[selectedId].LedDynamic.LedTimer = 0;
            }
            return ret;
        }

        /// <summary>
        /// Sends every LED entry of the profile at index selectedId to the device. Effect ids at or
        /// above ADAPTIVE are replaced, for the command only, by the default profile's effect at
        /// the same position. The backup is changed only for entries whose send succeeded and which
        /// differ from it, and it receives the unreplaced effect id. The disk is written once, and
        /// only if something changed. The result reflects only the last entry sent, and an empty
        /// LedParams list returns false.
        /// </summary>
        public bool SetLedEffectByProfile(int selectedId)
        {
            ProfileBase profile = ObscProfiles[selectedId];
            bool ret = false;
            bool isSameParam = true;
            int ledParamPos = 0;
            foreach (ProfileLedParam paramIn in profile.LedParams)
            {
                byte effId = paramIn.ActiveEffect;
                if (effId >= (byte)LedEffect.ADAPTIVE)
                {
                    effId = ProfileDefalut.LedParams[ledParamPos].ActiveEffect;
                }
                ret = HidSetLedEffectCommand(ObscProfiles[selectedId].ProfileId, paramIn.RegionId, effId, paramIn.Brightness, paramIn.Flag, paramIn.Speed, paramIn.IsRandomColor, paramIn.ColorList);

                if (ret && !CurrentProfileBackup.LedParams[ledParamPos].Compare(paramIn))
                {
                    CurrentProfileBackup.LedParams[ledParamPos].Copy(paramIn);
                    isSameParam = false;
                }

                ledParamPos++;
            }

            // backup profile
            if (!isSameParam)
            {
                BackupHarddiskProfile(selectedId, CurrentProfileBackup);
            }
            return ret;
        }

        /// <summary>
        /// Resends the region's current effect with a new brightness. The command uses the given
        /// profileId, while the state written back is CurrentProfile's entry and the disk backup is
        /// stored under sel_profile_id.
        /// </summary>
        public bool SetLedBrigtness(byte profileId, byte ledId, byte level)
        {
            int selectedId =RegionIdToSelectedId(ledId);
            ProfileLedParam led = CurrentProfile.LedParams[selectedId];

            bool ret = HidSetLedEffectCommand(profileId, ledId, led.ActiveEffect, level, led.Flag, led.Speed, led.IsRandomColor, led.ColorList);

            if (ret)
            {
                led.Brightness = level;
                CurrentProfileBackup.LedParams[selectedId] = Clone(led);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                RegionList[selectedId].Brightness = level;
            }
            return ret;
        }
    }
}
