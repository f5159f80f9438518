/*
 * Wraps a HID keyboard or mouse behind DeviceBase. The three-argument constructor runs Initialize,
 * which prepares the HID controller, reads or generates a serial number and reads the firmware
 * version. CreateDataDirectory then builds the per-device folders and the INI file that
 * GetProfiles reads. Profiles move between device memory, disk copies and two collections:
 * ObscProfiles holds edits and ObscProfileBackup holds the last snapshot. Free saves profiles and
 * macros before closing the handle. Devices implementing ITgTravel or ITgTravelV2 also keep one
 * TgTravelInformation object, whose per-key list ReadTravelInformation fills and the batch Set
 * methods update after each accepted device write.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using ToolLibrary;
using System.Threading;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using UsbHidDevice;

namespace BelteTor
{
    /// <summary>
    /// Derived types choose behaviour through interface checks (IDongle, IWireless, ITgTravel,
    /// ITgTravelV2, IKeyboard, IMouse, INearLink) and by overriding the virtual hooks. Here those
    /// hooks return neutral defaults such as false, 0 or empty collections, for example
    /// GetMemorryProfile, GetTgKeyIdByUsageId, ReportId and CmdDelay.
    /// </summary>
    public class TgDeviceBase : DeviceBase
    {
        /// <summary>
        /// Sets the size of the per-key arrays below and of the id buffers passed to
        /// GetProfileIdList and GetMacroIdList. The loops over those buffers are bounded by the
        /// count the device returns, not by this size.
        /// </summary>
        protected const int MAX_KEY = 256;
        /// <summary>
        /// Starts at zero and nothing in this class changes it, so it holds whatever a caller
        /// assigns through KeyButtonCount.
        /// </summary>
        private uint _keyButtonCount = 0;
        protected const int MAX_REGION = 256;
        protected const int RETRY_TIME = 5;

        /// <summary>
        /// Each per-key array is allocated with MAX_KEY entries and indexed by key position. The
        /// setters replace the whole array, so a caller may install an array of another length, and
        /// any indexing must follow the array actually installed.
        /// </summary>
        private byte[] _keyButtonIdList = new byte[MAX_KEY];
        private bool[] _isVirtual = new bool[MAX_KEY];
        private bool[] _keyFnState = new bool[MAX_KEY];
        private bool[] _isPressed = new bool[MAX_KEY];
        /// <summary>
        /// Set only by Initialize after the serial-number retries. CreateDataDirectory does nothing
        /// without it and returns it, so a device whose serial could not be read gets no folders
        /// and no Ini object.
        /// </summary>
        private bool _isSNReady;

        /// <summary>
        /// Every device call goes through this transport. It is assigned only in Initialize, so
        /// objects built with the first two constructors keep it null: methods that test for null
        /// then do nothing, and the others would throw NullReferenceException.
        /// </summary>
        public TgUsbHidDevice HidDevice;

        private BitmapImage _imgTravel;


        /// <summary>
        /// Holds travel ranges, steps and per-key state for travel-capable devices.
        /// ReadTravelInformation replaces it as a whole, and the batch Set methods change it in
        /// place by looking entries up by KeyId.
        /// </summary>
        private TgTravelInformation _tgTravelInformation;

        /// <summary>
        /// Maximum keys per device request. It is 28 for function-index reads and byte
        /// single-travel writes, 13 for int RT writes and 57 for normal-trigger writes. The ushort
        /// RT and single writes use 6 and 14. Longer key lists are split into full batches of this
        /// size and then one remainder batch.
        /// </summary>
        private const int MAX_MA_FUNC_COUNT = 28;
        private const int MAX_MA_SINGLE_COUNT = 28;
        private const int MAX_MA_RT_COUNT = 13;
        private const int MAX_MA_GLOBAL_COUNT = 57;
        private const int MAX_SHORT_RT_COUNT = 6;
        private const int MAX_SHORT_SINGLE_COUNT = 14;

        /// <summary>
        /// Only sets the firmware type. HidDevice stays null, and no serial number, firmware
        /// version or travel data is read.
        /// </summary>
        public TgDeviceBase()
        {
            this.FwType = FirmwareType.Togran;
        }

        public TgDeviceBase(UInt16 vid, UInt16 pid)
            : base(vid, pid)
        {
            this.FwType = FirmwareType.Togran;
        }

        /// <summary>
        /// This is the only constructor that talks to the device, because Initialize runs inside
        /// it. The virtual members Initialize reads (ReportId, CmdDelay, InitTgTravelInformation)
        /// resolve to derived overrides before the derived constructor body has run. Overrides must
        /// therefore not depend on fields that body sets.
        /// </summary>
        public TgDeviceBase(UInt16 vid, UInt16 pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {

            Initialize(deviceObject);
        }

        public uint KeyButtonCount
        {
            get { return _keyButtonCount; }
            set
            { _keyButtonCount = value; }
        }

        public byte[] KeyButtonIdList
        {
            get { return _keyButtonIdList; }
            set
            { _keyButtonIdList = value; }
        }

        public bool[] IsVirtual
        {
            get { return _isVirtual; }
            set { _isVirtual = value; }
        }

        public bool[] KeyFnState
        {
            get { return _keyFnState; }
            set { _keyFnState = value; }
        }

        public bool[] IsPressed
        {
            get { return _isPressed; }
            set { _isPressed = value; }
        }
        /// <summary>
        /// Read once in Initialize and copied to HidDevice.ReportId before InitHidUsbController
        /// runs. Derived devices override it to pick their report.
        /// </summary>
        public virtual int ReportId
        {
            get
            {
                return 0;
            }
        }

        public BitmapImage ImgTravel
        {
            get { return _imgTravel; }
            set { _imgTravel = value; }
        }

        /// <summary>
        /// Delay value handed to InitHidUsbController during Initialize. It is zero unless a
        /// derived device overrides it.
        /// </summary>
        public virtual int CmdDelay
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Binds the device object and prepares the controller. It then picks the travel defaults
        /// for the device's travel interface, reads the serial number with retries, repairs it if
        /// needed and reads the firmware version. The version is read only when the serial read
        /// succeeded.
        /// </summary>
        private void Initialize(object deviceObject)
        {
            this.FwType = FirmwareType.Togran;

            // deviceObject must be a TgUsbHidDevice. For anything else the as-cast yields null,
            // and the next line throws NullReferenceException.
            HidDevice = deviceObject as TgUsbHidDevice;
            HidDevice.ReportId = ReportId;



            // Dongles and plain wired devices both initialise the controller with CmdDelay, while
            // non-dongle IWireless devices skip it. IDongle is tested first, so a type
            // implementing both interfaces takes the dongle path.
            if (this is IDongle)
            {
                HidDevice.InitHidUsbController(this.CmdDelay);
            }
            else if (this is IWireless)
            {

            }
            else
            {
                HidDevice.InitHidUsbController(this.CmdDelay);
            }
            // ITgTravel is checked first, so a type implementing both travel interfaces gets the
            // first layout. Other devices leave _tgTravelInformation null, and TgTravelParam then
            // returns null for them.
            if (this is ITgTravel)
            {
                _tgTravelInformation = InitTgTravelInformation();
            }
            else if (this is ITgTravelV2)
            {
                _tgTravelInformation = InitTgTravelInformationV2();
            }
            // SerialNumber stays empty if every read fails. CreateDataDirectory returns false in
            // that case before it ever uses the serial.
            this.SerialNumber = "";
            byte[] sn = new byte[128];
            _isSNReady = false;


            int retry_index = 0;
            // Makes up to four GetSN attempts. retry_index runs 0 to 3 and the loop ends once it
            // reaches 4, with a 500 ms sleep after every failure, so a silent device costs about
            // two seconds here.
            do
            {
                _isSNReady = HidDevice.GetSN(ref sn);
                if (_isSNReady == true)
                    break;
                Thread.Sleep(500);
                retry_index++;
            } while (retry_index <= 3);
            if (_isSNReady == true)
            {

                bool result = false;
                // When the first byte is 0xff, decoding is skipped. result stays false, and the
                // time-based serial below replaces whatever the device returned.
                if (sn[0] != 0xff)
                {

                    // The length is the index of the first zero byte, or all 128 bytes if there is
                    // none. For example, the bytes 'A','B','1',0 give length 3 and the serial AB1.
                    int length = 128;
                    for (int i = 0; i < 128; i++)
                    {
                        if (sn[i] == 0)
                        {
                            length = i;
                            break;
                        }
                    }
                    // Decodes the first length bytes as ASCII. Bytes above 127 become '?', which
                    // the pattern check on the next line then rejects.
                    this.SerialNumber = string.Format("{0}", Encoding.ASCII.GetString(sn, 0, length));
                    // Only a non-empty run of ASCII letters and digits passes. An empty string
                    // (first byte zero), spaces or punctuation all fall through to the generated
                    // serial.
                    result = System.Text.RegularExpressions.Regex.IsMatch(this.SerialNumber, @"^[A-Za-z0-9]+$");
                }

                if (result == false)
                {
                    // Builds a fallback serial from the current time. It takes four hex digits of
                    // the millisecond, then two hex digits each for second, minute, hour, day,
                    // month and two-digit year, 16 characters in all. A millisecond of 300 starts
                    // it with 012C.
                    this.SerialNumber = string.Format("{0:X4}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}", DateTime.Now.Millisecond, DateTime.Now.Second, DateTime.Now.Minute, DateTime.Now.Hour, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year - 2000);
                    // SetSN's return value is not checked, so SerialNumber keeps the generated
                    // text whether or not the device stored it.
                    HidDevice.SetSN(Encoding.ASCII.GetBytes(this.SerialNumber));


                }
                byte[] Fw_version = new byte[8];
                // Packs the first three version bytes big-endian into one int: bytes 1, 2, 3 give
                // 0x010203, which is 66051. FwVersion keeps its earlier value when the read fails.
                result = HidDevice.GetFirmwareVer(ref Fw_version);
                if (result == true)
                    this.FwVersion = (Fw_version[0] << 16) | (Fw_version[1] << 8) | Fw_version[2];

                if (this.IsSupportDeviceColor)
                {
                }
            }
            else
            {

                // Only logged. The object is still usable for the calls that do not need a serial,
                // but CreateDataDirectory will report false for it.
                DeviceBase.DebugString(string.Format("XXXXXXXXX Get SN Fail!!! Device={0}", this));
            }
        }
        /// <summary>
        /// Creates &lt;home&gt;\&lt;serial&gt;&lt;pid&gt;\Profile, a &lt;home&gt;\Macro folder and
        /// the config.dat INI file, then returns _isSNReady. The pid is written as four hex digits,
        /// so serial AB12 with Pid 0x05A3 gives folder AB1205A3. Callers need a true result before
        /// GetProfiles, which reads Ini.
        /// </summary>
        public override bool CreateDataDirectory(string homeDirectiory)
        {
            if (this.HidDevice != null && _isSNReady == true)
            {
                string dir_name;
                // Initialize leaves SerialNumber non-empty whenever _isSNReady is true. This
                // branch therefore regenerates a time-based serial only if something cleared it
                // since, and also pushes the new value to the device.
                if ((this.SerialNumber.CompareTo("") != 0))
                {
                    dir_name = string.Format("{0}{1:X4}", this.SerialNumber, this.Pid);
                }
                else
                {
                    this.SerialNumber = string.Format("{0:X4}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}", DateTime.Now.Millisecond, DateTime.Now.Second, DateTime.Now.Minute, DateTime.Now.Hour, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year - 2000);
                    HidDevice.SetSN(Encoding.ASCII.GetBytes(this.SerialNumber));
                    dir_name = string.Format("{0}{1:X4}", this.SerialNumber, this.Pid);
                }


                this.dataDirectory = string.Format("{0}\\{1}", homeDirectiory, dir_name);
                if (!Directory.Exists(this.dataDirectory))
                {
                    Directory.CreateDirectory(this.dataDirectory);

                }

                this.profileDirectory = string.Format("{0}\\Profile", this.dataDirectory);
                if (!Directory.Exists(this.profileDirectory))
                {
                    Directory.CreateDirectory(this.profileDirectory);
                }
                // The macro folder sits directly under the home directory, not under the device
                // folder. Every device sharing this home directory reads and writes the same macro
                // files in SaveMacros.
                this.macroDirectory = string.Format("{0}\\Macro", homeDirectiory);
                if (!Directory.Exists(this.macroDirectory))
                {
                    Directory.CreateDirectory(this.macroDirectory);
                }
                this.configFilePath = string.Format("{0}\\config.dat", this.dataDirectory);
                // Ini is created only here. GetProfiles and GetProfiles_Backup read the selected
                // profile index from its Profile/ID key, so they need this method to have run
                // first.
                this.Ini = new ToolLibrary.IniOperator(this.configFilePath);

                if (this.IsSupportSensor)
                    SensorInterface.CreateDataDirecty((this as ISensor), homeDirectiory, this.Vid, this.Pid);
            }
            // Returned even when HidDevice is null, in which case no folders were made and Ini was
            // not set.
            return _isSNReady;
        }
        /// <summary>
        /// Resets the profile on the device first. For travel devices the returned value is then
        /// replaced by ResetTravelProfile's result, so the caller sees only the travel outcome.
        /// </summary>
        public override bool ResetProfile(byte profileId)
        {
            bool result = this.HidDevice.SetProfileReset(profileId);
            if ((this is ITgTravel) || (this is ITgTravelV2))
            {
                result = ResetTravelProfile();
            }
            return result;
        }

        public override bool NoticeResetProfile(byte profileId)
        {
            return true;
        }

        /// <summary>
        /// Returns false here. CopyHardWare forwards to it, so copying hardware settings from
        /// another device reports false unless a derived class overrides GetHardWare.
        /// </summary>
        public override bool GetHardWare()
        {
            return false;
        }

        public virtual void AddVirtualKey()
        {

        }
        public override bool CopyHardWare(DeviceBase device)
        {

            return this.GetHardWare();
        }

        /// <summary>
        /// These are thin pass-throughs to HidDevice. UnlokFnKey uses the pair to read the Fn
        /// status and clear it when it is 1.
        /// </summary>
        public bool GetKeyFnStatus(ref byte status)
        {

            return this.HidDevice.GetKeyFnStatus(ref status);
        }
        public bool SetKeyFnStatus(byte status)
        {

            return this.HidDevice.SetKeyFnStatus(status);
        }
        /// <summary>
        /// Wireless devices keep their handle open here. For every other device, HidDevice.Free
        /// runs before CloseDeviceHandle.
        /// </summary>
        public override void CloseDevice()
        {
            if (this.HidDevice != null && this.IsWirelessDevice == false)
            {
                this.HidDevice.Free();
                this.HidDevice.CloseDeviceHandle();
            }
        }

        /// <summary>
        /// The order matters. SaveProfiles and SaveMacros both talk to HidDevice, so they must run
        /// before CloseDevice releases the handle.
        /// </summary>
        public override void Free()
        {
            this.SaveProfiles();
            this.SaveMacros();
            this.CloseDevice();
        }

        /// <summary>
        /// Fills a MAX_KEY buffer with profile ids and returns how many the device reported. A
        /// count above 40 shows a message box, sets id_list[0] to 1 and asks the device once more.
        /// Whatever that second call returns becomes the result.
        /// </summary>
        public UInt32 GetProfileIdList(out byte[] id_list)
        {

            id_list = new byte[MAX_KEY];

            UInt32 result = HidDevice.GetProfileIdList(ref id_list, MAX_KEY);

            if (result > 40)
            {
                System.Windows.MessageBox.Show(string.Format("Get_Profile_Id_List Error, count={0}", result));
                result = 1;
                id_list[0] = 1;
                result = HidDevice.GetProfileIdList(ref id_list, MAX_KEY);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds ObscProfiles from disk, treating the device's profile id list as the authority.
        /// Each device id needs a disk profile whose button and Fn-button counts match
        /// ProfileDefalut; otherwise the profile is read from device memory and written to disk.
        /// Next the Ini index picks the active profile, the device's active profile is aligned with
        /// it and Win-lock/Mac state is applied. IDs are then renumbered and travel data reloaded.
        /// It returns false on an empty id list, a failed active read, a failed memory read or no
        /// disk profiles.
        /// </summary>
        public override bool GetProfiles()
        {

            int count;
            byte[] profileIdList;
            // The uint count is cast to int. A count of zero means the device listed no profiles,
            // and the load stops before anything changes.
            count = (int)this.GetProfileIdList(out profileIdList);
            if (count == 0)
                return false;

            byte profileIdActive = 1;
            // profileIdActive starts at 1. A failed read returns here, before the disk list is
            // loaded.
            bool result = HidDevice.GetProfileActive(ref profileIdActive);
            if (result == false)
                return result;

            // The disk list is loaded first. The loop below only adds missing profiles to disk,
            // and the reload after it picks those additions up.
            GetHardDiskProfile(out _obscProfiles);
            bool hardisk_modify = false;
            for (int i = 0; i < count; i++)
            {
                ProfileBase p = null;
                foreach (ProfileBase p2 in this.ObscProfiles)
                {
                    if (p2.ProfileId == profileIdList[i])
                    {
                        // A disk profile whose button lists differ in length from the defaults
                        // counts as absent. For example, a file saved with fewer keys than
                        // ProfileDefalut makes the device copy be read and backed up for that
                        // position.
                        if ((p2.ButtonsParam.Count != ProfileDefalut.ButtonsParam.Count) || (p2.FnButtonsParam.Count != ProfileDefalut.FnButtonsParam.Count))
                        {
                            break;
                        }
                        p = p2;
                        break;
                    }
                }


                if (p == null)
                {
                    // Allows two attempts at most. A read counts only if it succeeds and its
                    // button lists match the default lengths. GetMemorryProfile and
                    // BackupHarddiskProfile receive the loop index i, not profileIdList[i].
                    int try_time = 0;
                    do
                    {
                        result = this.GetMemorryProfile(i, out p);
                        result = result && (p.ButtonsParam.Count == ProfileDefalut.ButtonsParam.Count) && (p.FnButtonsParam.Count == ProfileDefalut.FnButtonsParam.Count);
                        if (result)
                            break;
                        try_time++;
                    } while (try_time < 2);
                    // One unreadable profile stops the whole loop. The check after the loop then
                    // returns false without touching the backup or the selection.
                    if (result == false)
                    {
                        break;
                    }


                    // hardisk_modify records that disk content changed, so the disk list is read
                    // again once the loop ends.
                    this.BackupHarddiskProfile(i, p);
                    hardisk_modify = true;
                }
            }
            if (result == false)
            {
                return result;
            }

            if (hardisk_modify)
            {
                GetHardDiskProfile(out _obscProfiles);
            }

            if (this.ObscProfiles.Count == 0)
            {
                return false;
            }

            // Takes a snapshot before selection and Mac-mode changes. SetFunctionBackup and
            // SaveProfiles_Backup compare against it, and it is taken again if the Mac-mode sync
            // below changes any profile.
            this.ObscProfileBackup = Clone<ObservableCollection<ProfileBase>>(this.ObscProfiles);

            //get sel_profile_id
            int sel_profile_id = Convert.ToInt32(this.Ini.GetValue("Profile", "ID", "0"));
            // The stored value is matched against the profiles' ID fields, which still hold what
            // the disk files carried at this point. Renumbering happens further down.
            _sel_profile_id = sel_profile_id;

            ProfileBase activeProfile = null;
            foreach (ProfileBase p3 in this.ObscProfiles)
            {
                if (p3.ID == sel_profile_id)
                {
                    activeProfile = p3;
                    break;
                }
            }
            // An index with no matching profile falls back to the first profile and to index 0.
            if (activeProfile == null)
            {
                sel_profile_id = 0;
                activeProfile = this.ObscProfiles[0];
            }
            // The device's active profile changes only when it differs from the chosen profile's
            // ProfileId. The pair device-active 1 and ProfileId 0 is treated as matching, the same
            // pairing SaveProfiles uses when it activates profile 1 for ProfileId 0.
            if ((profileIdActive != 1) || (activeProfile.ProfileId != 0))
            {
                if (profileIdActive != activeProfile.ProfileId)
                {
                    HidDevice.SetProfileActive(activeProfile.ProfileId);
                }

            }
            _sel_profile_id = sel_profile_id;
            // For Win-lock keyboards, the device's current lock and Mac state become the
            // keyboard's flags. Every profile whose IsMacMode disagrees is then rewritten, and the
            // backup is cloned again so it matches the adjusted profiles.
            if (this is TgKeyboard)
            {
                TgKeyboard tg = this as TgKeyboard;
                if (tg != null && tg.IsSuportWinLock)
                {
                    bool wasLock = false;
                    bool wasMacMode = false;
                    if (tg.IsSuportWinLock)
                    {
                        // The return value of GetWinMacStatus is ignored. If it leaves the two
                        // locals untouched, both flags end up false.
                        tg.GetWinMacStatus(ref wasLock, ref wasMacMode);
                    }
                    tg.IsWinLock = wasLock;
                    tg.IsMacMode = wasMacMode;

                    bool syncToolLibDatFile = false;
                    int profileCount = this.ObscProfiles.Count;
                    for (int i = 0; i < profileCount; i++)
                    {
                        // Each profile is cloned and adjusted through SetWinMacStatus by ref. Copy
                        // is then called on the original with the clone, so the list keeps the
                        // same ProfileBase instances.
                        ProfileBase p = Clone<ProfileBase>(this.ObscProfiles[i]);
                        if (p != null && tg.IsMacMode != p.IsMacMode)
                        {
                            tg.SetWinMacStatus(tg.IsWinLock, tg.IsMacMode, ref p);
                            this.ObscProfiles[i].Copy(p);
                            syncToolLibDatFile = true;
                        }
                    }
                    if (syncToolLibDatFile)
                    {
                        this.ObscProfileBackup = Clone<ObservableCollection<ProfileBase>>(this.ObscProfiles);
                    }
                }
            }
            // After CheckMacroFunction, IDs are rewritten to list positions and ObscProfileInfo is
            // rebuilt from them. From here each profile's ID equals its index in ObscProfiles.
            this.CheckMacroFunction();
            ObservableCollection<ProfileInfomation> profileInfo = new ObservableCollection<ProfileInfomation>();
            for (int i = 0; i < this.ObscProfiles.Count; i++)
            {
                this.ObscProfiles[i].ID = i;
                ProfileInfomation info = new ProfileInfomation(i, this.ObscProfiles[i].ProfileId, this.ObscProfiles[i].Name);
                profileInfo.Add(info);
            }
            this.ObscProfileInfo = profileInfo;


            // Travel devices reload the whole travel table from the device on every profile load.
            if ((this is ITgTravel) || (this is ITgTravelV2))
            {
                this.ReadTravelInformation();
            }

            return result;

        }

        /// <summary>
        /// Starts from device memory. Memory profiles fill ObscProfiles, disk profiles with a
        /// matching ProfileId are copied onto them, and disk-only profiles are appended. It then
        /// activates sel_profile, applies sensor and LED settings for the stored index, and
        /// rewrites the disk copies from the merged list.
        /// </summary>
        public bool GetProfiles_Backup()
        {
            ObservableCollection<ProfileBase> _mem_profiles;
            this.GetMemorryProfiles(out _mem_profiles);
            // Retries once when device memory returns no profiles. A second empty result returns
            // false before ObscProfiles is touched.
            if (_mem_profiles.Count == 0)
            {
                DeviceBase.DebugString(string.Format("<iiiii> Get Memorry Profile Fail!, device={0}, retry...", this));
                this.GetMemorryProfiles(out _mem_profiles);
            }
            if (_mem_profiles.Count == 0)
            {
                DeviceBase.DebugString(string.Format("<!!!!!> Get Memorry Profile Fail!, device={0}", this));
                return false;
            }

            ObservableCollection<ProfileBase> _hd_profiles;
            this.GetHardDiskProfile(out _hd_profiles);


            // ObscProfiles is cleared in place rather than replaced, so anything bound to the
            // observable collection is notified of the reload.
            this.ObscProfiles.Clear();
            foreach (ProfileBase p in _mem_profiles)
            {
                this.ObscProfiles.Add(p);
            }

            if (_hd_profiles.Count != 0)
            {

                foreach (ProfileBase profile in _hd_profiles)
                {
                    bool is_valid_profile = false;
                    int id = 0;
                    // id counts positions in _mem_profiles. Those were added to ObscProfiles first
                    // and in the same order, so ObscProfiles[id] is the matching memory profile.
                    foreach (ProfileBase p in _mem_profiles)
                    {
                        if (p.ProfileId == profile.ProfileId)
                        {
                            is_valid_profile = true;
                            ObscProfiles[id].Copy(profile);
                            break;
                        }
                        id++;
                    }

                    // Disk profiles whose ProfileId is absent from device memory are appended
                    // after all memory profiles.
                    if (is_valid_profile == false)
                    {
                        this.ObscProfiles.Add(profile);
                    }
                }
            }

            this.ObscProfileBackup = Clone<ObservableCollection<ProfileBase>>(this.ObscProfiles);

            // Unlike GetProfiles, this path uses the keyboard's IsWinLock and IsMacMode as they
            // stand rather than reading them from the device.
            if (this is TgKeyboard)
            {
                TgKeyboard tg = this as TgKeyboard;
                if (tg != null && tg.IsSuportWinLock)
                {
                    bool syncToolLibDatFile = false;
                    int profileCount = this.ObscProfiles.Count;
                    for (int i = 0; i < profileCount; i++)
                    {
                        ProfileBase p = Clone<ProfileBase>(this.ObscProfiles[i]);
                        if (p != null && tg.IsMacMode != p.IsMacMode)
                        {
                            tg.SetWinMacStatus(tg.IsWinLock, tg.IsMacMode, ref p);
                            this.ObscProfiles[i].Copy(p);
                            syncToolLibDatFile = true;
                        }
                    }
                    if (syncToolLibDatFile)
                    {
                        this.ObscProfileBackup = Clone<ObservableCollection<ProfileBase>>(this.ObscProfiles);
                    }
                }
            }
            this.CheckMacroFunction();
            ObservableCollection<ProfileInfomation> profileInfo = new ObservableCollection<ProfileInfomation>();
            for (int i = 0; i < this.ObscProfiles.Count; i++)
            {
                this.ObscProfiles[i].ID = i;
                ProfileInfomation info = new ProfileInfomation(i, this.ObscProfiles[i].ProfileId, this.ObscProfiles[i].Name);
                profileInfo.Add(info);
            }
            this.ObscProfileInfo = profileInfo;
            // The disk rewrite below runs only when the device accepts this active-profile change.
            // Otherwise the method skips to the travel reload and returns false.
            bool result = HidDevice.SetProfileActive(this.sel_profile);


            if (result == true)
            {
                int sel_id = Convert.ToInt32(this.Ini.GetValue("Profile", "ID", "0"));

                // An out-of-range stored index resets to 0 and skips the sensor and LED checks.
                // The conditional on the else branch repeats the same bound.
                if (sel_id >= this.ObscProfiles.Count)
                {
                    this.sel_profile_id = 0;
                }
                else
                {
                    this.sel_profile_id = sel_id >= ObscProfiles.Count ? 0 : sel_id;
                    this.CheckAndSetSensor(ObscProfiles[sel_profile_id]);
                    this.CheckAndSetLed(ObscProfiles[sel_profile_id]);
                }
                // Disk copies are deleted first and then written back one by one from the merged
                // list, with a 1 ms delay between files. The folder ends up holding the merged
                // list keyed by the new IDs.
                this.DeleteAllHarddiskProfile(this.profileDirectory);


                foreach (ProfileBase profile in this.ObscProfiles)
                {

                    // profile.ID was just renumbered, so disk files are keyed by list position.
                    this.BackupHarddiskProfile(profile.ID, profile);
                    TimerEx.Delay(1);
                }
            }

            if ((this is ITgTravel) || (this is ITgTravelV2))
            {
                this.ReadTravelInformation();
            }
            return result;

        }

        /// <summary>
        /// Takes a cloned copy of another device's profiles, applies this keyboard's Win-lock and
        /// Mac state read from the device, renumbers IDs and copies the source's selected index.
        /// Nothing is written to the device here, and the method returns true.
        /// </summary>
        public override bool CopyProfiles(DeviceBase deviceSrc)
        {

            // ObscProfiles becomes a fresh clone, so later edits on this device do not reach
            // deviceSrc's profiles.
            this.ObscProfiles = this.Clone<ObservableCollection<ProfileBase>>(deviceSrc.ObscProfiles);
            this.ObscProfileBackup = this.Clone<ObservableCollection<ProfileBase>>(this._obscProfiles);

            if (this is TgKeyboard)
            {
                TgKeyboard tg = this as TgKeyboard;
                if (tg != null && tg.IsSuportWinLock)
                {
                    bool wasLock = false;
                    bool wasMacMode = false;
                    if (tg.IsSuportWinLock)
                    {
                        tg.GetWinMacStatus(ref wasLock, ref wasMacMode);
                    }
                    tg.IsWinLock = wasLock;
                    tg.IsMacMode = wasMacMode;
                    bool syncToolLibDatFile = false;
                    int profileCount = this.ObscProfiles.Count;
                    for (int i = 0; i < profileCount; i++)
                    {
                        ProfileBase p = Clone<ProfileBase>(this.ObscProfiles[i]);
                        if (p != null && tg.IsMacMode != p.IsMacMode)
                        {
                            tg.SetWinMacStatus(tg.IsWinLock, tg.IsMacMode, ref p);
                            this.ObscProfiles[i].Copy(p);
                            syncToolLibDatFile = true;
                        }
                    }
                    if (syncToolLibDatFile)
                    {
                        this.ObscProfileBackup = Clone<ObservableCollection<ProfileBase>>(this.ObscProfiles);
                    }
                }
            }
            this.CheckMacroFunction();
            int i1 = 0;
            ObservableCollection<ProfileInfomation> profileInfo = new ObservableCollection<ProfileInfomation>();
            foreach (ProfileBase profile in this.ObscProfiles)
            {
                profile.ID = i1;
                ProfileInfomation info = new ProfileInfomation(i1, profile.ProfileId, profile.Name);
                profileInfo.Add(info);
                i1++;
            }
            this.ObscProfileInfo = profileInfo;


            // Only the selected index is copied. The device's active profile is not changed here.
            sel_profile_id = deviceSrc.sel_profile_id;
            return true;
        }

        /// <summary>
        /// For LED devices, brings each region of the sel_profile slot in line with the given
        /// profile. It reads the effect with one retry and writes it if it differs, then reads and
        /// writes brightness the same way. The first failure stops the loop and is returned.
        /// Non-LED devices and a null HidDevice return true.
        /// </summary>
        public override bool CheckAndSetLed(ProfileBase profile)
        {

            bool result = true;
            if (this.HidDevice != null && this.IsLedDevice == true)
            {


                foreach (ProfileLedParam led in profile.LedParams)
                {

                    // Uses two clones of the same entry. srcLed is filled with what the device
                    // reports and obscLed holds the wanted values, so their Compare decides
                    // whether a write is needed without changing the profile itself.
                    ProfileLedParam srcLed = this.Clone<ProfileLedParam>(led);
                    ProfileLedParam obscLed = this.Clone<ProfileLedParam>(led);

                    // The device is read for the sel_profile slot, not for the ProfileId of the
                    // profile argument.
                    result = HidDevice.GetLedEffect(this.sel_profile, srcLed.RegionId, ref srcLed.ActiveEffect, ref srcLed.Flag, ref srcLed.Speed, ref srcLed.ColorList);


                    if (!result)
                    {
                        // Retries once with the same arguments. Only the retry's outcome is
                        // logged.
                        result = HidDevice.GetLedEffect(this.sel_profile, srcLed.RegionId, ref srcLed.ActiveEffect, ref srcLed.Flag, ref srcLed.Speed, ref srcLed.ColorList);

                        DeviceBase.DebugString(string.Format("=======> Retry Get LED Effect ,result={0}", result));
                    }
                    // Effect values at or above ADAPTIVE are replaced by the default effect for
                    // the same LED ID from ProfileDefalut. SaveProfiles_Backup makes the same
                    // substitution.
                    if (obscLed.ActiveEffect >= (byte)LedEffect.ADAPTIVE)
                    {
                        obscLed.ActiveEffect = ProfileDefalut.LedParams[led.ID].ActiveEffect;
                    }
                    if (result == true && srcLed.Compare(obscLed) == false)
                    {
                        result = HidDevice.SetLedEffect(this.sel_profile, obscLed.RegionId, obscLed.ActiveEffect, obscLed.Flag, obscLed.Speed, obscLed.ColorList);
                    }
                    if (result == true)
                    {
                        // When brightness values differ, the write's result replaces the read's.
                        // When they match, a failed read still leaves result false and ends the
                        // loop.
                        result = HidDevice.GetLedBrigtness(this.sel_profile, srcLed.RegionId, ref srcLed.Brightness);
                        if (srcLed.Brightness != obscLed.Brightness)
                        {

                            result = HidDevice.SetLedBrigtness(this.sel_profile, obscLed.RegionId, obscLed.Brightness);
                        }
                    }

                    if (result == false)
                    {
                        break;
                    }


                }

            }
            return result;
        }

        /// <summary>
        /// Default hooks that yield no profiles and failure. GetProfiles needs a derived
        /// GetMemorryProfile for any device id missing on disk, and GetProfiles_Backup returns
        /// false with these defaults.
        /// </summary>
        public virtual void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            memProfiles = new ObservableCollection<ProfileBase>();
        }
        public virtual bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            profile = null;

            return false;
        }

        /// <summary>
        /// Write hooks used by both save paths. The defaults write nothing and report false.
        /// </summary>
        public virtual bool SaveMemorryProfileFunction(ProfileBase Param)
        {
            return false;
        }
        public virtual bool SaveMemorryProfileFunction(ProfileBase Param, ProfileBase ParamOnboard)
        {
            return false;
        }
        /// <summary>
        /// Saves only CurrentProfileBackup. A ProfileId of 0 just makes sure profile 1 is active.
        /// Any other id writes that profile to device memory through SaveMemorryProfileFunction and
        /// then activates it. The result of the active-profile read is ignored.
        /// </summary>
        public override bool SaveProfiles()
        {
            bool result = true;


            byte active_profile_id = 1;
            this.HidDevice.GetProfileActive(ref active_profile_id);
            // CurrentProfileBackup must be non-null. A ProfileId of 0 writes nothing to device
            // memory.
            if (this.CurrentProfileBackup.ProfileId == 0)
            {
                if (1 != active_profile_id)
                {
                    result = this.HidDevice.SetProfileActive(1);
                }
            }
            else
            {
                // The write's return value is discarded. Only the SetProfileActive outcome reaches
                // the caller, and it stays true when no switch was needed.
                this.SaveMemorryProfileFunction(this.CurrentProfileBackup);
                if (this.CurrentProfileBackup.ProfileId != active_profile_id)
                {
                    result = HidDevice.SetProfileActive(this.CurrentProfileBackup.ProfileId);
                }
            }


            return result;

        }
        /// <summary>
        /// Writes every backup profile to the device and to disk. Profiles missing from device
        /// memory are written in full, differing ones through the two-argument
        /// SaveMemorryProfileFunction, and both then get their UTF-16 name. Unchanged ones only
        /// have LED settings re-sent. Each profile is saved to disk with the keyboard's Mac flag,
        /// and the selected profile is activated at the end.
        /// </summary>
        public bool SaveProfiles_Backup()
        {

            ObservableCollection<ProfileBase> memProfiles;
            this.GetMemorryProfiles(out memProfiles);
            if (memProfiles.Count == 0)
            {

                return false;
            }
            foreach (ProfileBase p in this.ObscProfileBackup)
            {
                ProfileBase pHardware = null;
                bool hardwareCompare = true;
                if (memProfiles != null)
                {
                    foreach (ProfileBase p2 in memProfiles)
                    {
                        if (p2.ID == p.ID)
                        {
                            // The match is by ID, the list position, not by ProfileId.
                            // hardwareCompare stays true when no memory profile matches, but that
                            // case takes the full-write branch regardless.
                            hardwareCompare = p2.CompareProfileParam(p);
                            pHardware = p2;
                            break;
                        }
                    }
                }

                if (pHardware == null)
                {
                    this.SaveMemorryProfileFunction(p);
                    if (p.Name != null)
                    {
                        // The name is sent as UTF-16 bytes with the length cast to byte; for
                        // example, a 5-character name is sent as 10 bytes.
                        byte[] name = Encoding.Unicode.GetBytes(p.Name);
                        HidDevice.SetProfileName(p.ProfileId, ref name, (byte)name.Length);
                    }
                    else
                    {
                        DeviceBase.DebugString(string.Format("Error! ProfileName=null, profile id={0}", p.ProfileId));
                    }
                }
                else
                {
                    if (hardwareCompare == false)
                    {
                        this.SaveMemorryProfileFunction(p, pHardware);
                        if (p.Name != null)
                        {
                            byte[] name = Encoding.Unicode.GetBytes(p.Name);
                            HidDevice.SetProfileName(p.ProfileId, ref name, (byte)name.Length);
                        }
                        else
                        {
                            DeviceBase.DebugString(string.Format("Error! ProfileName=null, profile id={0}", p.ProfileId));
                        }
                    }
                    else
                    {
                        // Unchanged profiles still have every LED region's effect and brightness
                        // re-sent to that profile slot. Brightness is skipped for a region whose
                        // effect write failed, and the first failure ends the LED loop.
                        if (this.IsLedDevice == true)
                        {
                            foreach (ProfileLedParam led in p.LedParams)
                            {
                                System.Byte active_effect = led.ActiveEffect;
                                if (active_effect >= (byte)LedEffect.ADAPTIVE)
                                {
                                    active_effect = ProfileDefalut.LedParams[led.ID].ActiveEffect;
                                }
                                bool wResult = HidDevice.SetLedEffect(p.ProfileId, led.RegionId, active_effect, led.Flag, led.Speed, led.ColorList);
                                if (wResult == true)
                                {
                                    wResult = HidDevice.SetLedBrigtness(p.ProfileId, led.RegionId, led.Brightness);
                                }
                                if (!wResult)
                                {
                                    break;
                                }
                            }
                        }
                    }

                }
                // The keyboard's current Mac mode is stamped on the backup profile before it is
                // written to disk.
                if (this is TgKeyboard)
                {
                    p.IsMacMode = ((TgKeyboard)this).IsMacMode;
                }
                this.BackupHarddiskProfile(p.ID, p);

            }

            // ObscProfiles, not the backup, decides the final active profile, so it must hold at
            // least sel_profile_id + 1 entries.
            this.HidDevice.SetProfileActive(this.ObscProfiles[this.sel_profile_id].ProfileId);

            return true;
        }

        /// <summary>
        /// Returns true for a Callmac assignment with Data[0] of 0xff and Data[1] of 1, 2 or 3, for
        /// any SND_LIST, for any FunctionId of 208 or more, and for a ProfileSelect naming a
        /// ProfileId no loaded profile has. Everything else is false. The checks run in order, so a
        /// Callmac value never reaches the threshold test. Example: ProfileSelect with Data[0] = 4
        /// is true unless some profile has ProfileId 4.
        /// </summary>
        public override bool IsUnstorability(KeyButtonUnit Param, ProfileBase profile)
        {
            bool result = false;
            if (Param.FunctionId == (byte)FunctionID.Callmac)
            {
                if (Param.Data[0] == 0xff)
                {
                    if (Param.Data[1] == 0x01 || Param.Data[1] == 0x02 || Param.Data[1] == 0x03)
                        result = true;
                    else
                    {
                        result = false;
                    }
                }

            }
            else if (Param.FunctionId == (byte)FunctionID.SND_LIST)
            {
                result = true;
            }
            else if (Param.FunctionId >= 208)
            {
                result = true;
            }

            else if (Param.FunctionId == (byte)FunctionID.ProfileSelect)
            {
                result = true;
                // The loop runs over all profiles without breaking, and any match sets the result
                // to false.
                foreach (ProfileBase p in this.ObscProfiles)
                {
                    if (p.ProfileId == Param.Data[0])
                    {
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Both SetKeyButtonFunction overloads report false here. Derived devices supply the real
        /// writes.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            return false;
        }
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            return false;
        }

        /// <summary>
        /// Restores the selected profile's key assignments to ProfileDefalut, writing only changed
        /// main-layer keys to the device and updating both layers in the working profile. Travel
        /// devices of the first kind also get their travel reset, and the base class runs last.
        /// </summary>
        public override bool SetFunctionDefault()
        {
            bool result = false;

            // Both lists belong to the selected working profile and are edited in place, so no new
            // profile object is created.
            List<ProfileKeyButtonParam> src_buttonList = this.ObscProfiles[this.sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> src_fnButtonList = this.ObscProfiles[this.sel_profile_id].FnButtonsParam;


            int index = 0;
            if (this.HidDevice != null)
            {
                // Defaults and current buttons are paired by position, so the selected profile
                // must hold at least as many entries as ProfileDefalut. Only differing entries are
                // sent: keyboards through SetKeyAssign and mice through SetButtonAssign, on the
                // selected profile and Fn layer.
                foreach (ProfileKeyButtonParam button in ProfileDefalut.ButtonsParam)
                {
                    if (!(button.Compare(src_buttonList[index])))
                    {
                        if (this is IKeyboard)
                        {
                            result = this.HidDevice.SetKeyAssign(this.sel_profile, (byte)button.KeyId, this.sel_fn_layer, button.FunctionId, button.Data, button.Data.Length);
                        }
                        else if (this is IMouse)
                        {
                            result = this.HidDevice.SetButtonAssign(this.sel_profile, (byte)button.KeyId, this.sel_fn_layer, button.FunctionId, button.Data, button.Data.Length);
                        }
                        src_buttonList[index].FunctionId = button.FunctionId;
                        src_buttonList[index].KeyId = button.KeyId;
                        src_buttonList[index].Context = string.Format("{0}", button.Context);
                        src_buttonList[index].Name = string.Format("{0}", button.Name);
                        src_buttonList[index].CopyParam(button.Data);
                    }
                    index++;
                }



                index = 0;
                // Fn-layer entries are only updated in the working profile. No device write is
                // made for them here.
                foreach (ProfileKeyButtonParam fnButton in ProfileDefalut.FnButtonsParam)
                {
                    if (!(fnButton.Compare(src_fnButtonList[index])))
                    {
                        src_fnButtonList[index].FunctionId = fnButton.FunctionId;
                        src_fnButtonList[index].KeyId = fnButton.KeyId;
                        src_fnButtonList[index].Context = string.Format("{0}", fnButton.Context);
                        src_fnButtonList[index].Name = string.Format("{0}", fnButton.Name);
                        src_fnButtonList[index].CopyParam(fnButton.Data);
                    }
                    index++;
                }
                // Only ITgTravel devices reset travel here. ITgTravelV2 devices keep their travel
                // settings.
                if (this is ITgTravel)
                    this.ResetTravelProfile();

                base.SetFunctionDefault();
            }
            // result reflects only the last key written. It is false when every button already
            // matched, or when the device is neither IKeyboard nor IMouse.
            return result;
        }
        /// <summary>
        /// Does the same comparison and write as SetFunctionDefault, but the source is
        /// ObscProfileBackup at the selected index, which restores the snapshot's key assignments.
        /// Here base.SetFunctionBackup runs first, while SetFunctionDefault calls its base last.
        /// </summary>
        public override bool SetFunctionBackup()
        {
            bool result = false;

            if (this.HidDevice != null)
            {

                base.SetFunctionBackup();
                int index = 0;

                // The working lists are indexed by the backup loop's position, so they need at
                // least as many entries as the backup lists.
                List<ProfileKeyButtonParam> src_buttonList = this.ObscProfiles[this.sel_profile_id].ButtonsParam;
                List<ProfileKeyButtonParam> src_fnButtonList = this.ObscProfiles[this.sel_profile_id].FnButtonsParam;
                List<ProfileKeyButtonParam> backup_buttonList = this.ObscProfileBackup[this.sel_profile_id].ButtonsParam;
                List<ProfileKeyButtonParam> backup_fnButtonList = this.ObscProfileBackup[this.sel_profile_id].FnButtonsParam;


                foreach (ProfileKeyButtonParam button in backup_buttonList)
                {
                    if (!(button.Compare(src_buttonList[index])))
                    {
                        if (this is IKeyboard)
                        {
                            result = this.HidDevice.SetKeyAssign(this.sel_profile, (byte)button.KeyId, this.sel_fn_layer, button.FunctionId, button.Data, button.Data.Length);
                        }
                        else if (this is IMouse)
                        {
                            result = this.HidDevice.SetButtonAssign(this.sel_profile, (byte)button.KeyId, this.sel_fn_layer, button.FunctionId, button.Data, button.Data.Length);
                        }
                        src_buttonList[index].FunctionId = button.FunctionId;
                        src_buttonList[index].KeyId = button.KeyId;
                        src_buttonList[index].Context = string.Format("{0}", button.Context);
                        src_buttonList[index].Name = string.Format("{0}", button.Name);
                        src_buttonList[index].CopyParam(button.Data);
                    }
                    index++;
                }



                index = 0;
                foreach (ProfileKeyButtonParam fnButton in backup_fnButtonList)
                {
                    if (!(fnButton.Compare(src_fnButtonList[index])))
                    {
                        src_fnButtonList[index].FunctionId = fnButton.FunctionId;
                        src_fnButtonList[index].KeyId = fnButton.KeyId;
                        src_fnButtonList[index].Context = string.Format("{0}", fnButton.Context);
                        src_fnButtonList[index].Name = string.Format("{0}", fnButton.Name);
                        src_fnButtonList[index].CopyParam(fnButton.Data);
                    }
                    index++;
                }
            }


            return result;
        }
        /// <summary>
        /// Builds one MacroBase per id the device lists, with its raw name buffer, size and data.
        /// It returns an empty collection when HidDevice is null. A macro whose name cannot be read
        /// is still added, with a zeroed 128-byte name.
        /// </summary>
        public ObservableCollection<MacroBase> ReadMemorryMacros()
        {
            ObservableCollection<MacroBase> macros = new ObservableCollection<MacroBase>();
            if (this.HidDevice != null)
            {

                byte[] id_list = new byte[MAX_KEY];

                //wait macro 
                TimerEx.Sleep(20);

                // The returned count bounds the loop. Only the first id_count entries of the
                // MAX_KEY buffer are used.
                UInt32 id_count = HidDevice.GetMacroIdList(ref id_list, MAX_KEY);
                for (int i = 0; i < id_count; i++)
                {
                    byte the_id = id_list[i];

                    MacroBase m = new MacroBase();

                    byte[] mname = new byte[128];
                    int name_count = 0;
                    int retry_index = 0;
                    // Makes two name reads at most. retry_index is 1 after the first read, which
                    // still passes the <= 1 test, and 2 after the second.
                    do
                    {
                        name_count = this.HidDevice.GetMacroName(the_id, ref mname, (UInt32)mname.Length);
                        retry_index++;
                    } while ((name_count == 0) && (retry_index <= 1));
                    if (name_count == 0)
                    {

                        DeviceBase.DebugString(string.Format("!!! Get Macro {0} Name Fail !!!, Thread id={1}", the_id, Thread.CurrentThread.ManagedThreadId));
                    }

                    UInt32 size = 0;
                    // ReadMacroData fills size by ref, and it becomes the macro's Size even when
                    // no data came back.
                    byte[] data = HidDevice.ReadMacroData(the_id, ref size);

                    m.Size = size;
                    m.Name = mname;
                    m.ID = the_id;
                    // Data is assigned only for a non-null, non-empty read, so a zero-size macro
                    // keeps MacroBase's default Data.
                    if ((data != null) && (size > 0))
                    {
                        m.Data = data;
                    }
                    macros.Add(m);



                }
            }
            return macros;
        }
        /// <summary>
        /// Replaces a device macro by deleting the old id and creating it again; the delete is
        /// skipped for new macros. If the delete fails, nothing is created and only a debug line is
        /// written.
        /// </summary>
        public void WriteMemorryMacro(MacroBase the_macro, bool newMacro = false)
        {

            bool result = true;

            if (newMacro == false)
            {
                result = this.HidDevice.DeleteMacro(the_macro.ID);
                if (result == false)
                {
                    DeviceBase.DebugString(string.Format("<xxxxx> Delete Macro {0} Result={1}", the_macro.ID, result));
                }
            }

            if (result == true)
            {
                string StrMacroName = System.Text.Encoding.Unicode.GetString(the_macro.Name);
                int name_length = 0;
                if (StrMacroName != null)
                {

                    string[] strMacroSplit_Name = StrMacroName.Split(new char[] { '\0' });
                    if (strMacroSplit_Name != null && strMacroSplit_Name.Length != 0)
                    {
                        // The name length in bytes is the UTF-16 text before the first NUL, at two
                        // bytes per character, capped at 23. For example, Fire gives 8, and a
                        // 15-character name gives 30, which is capped at 23.
                        name_length = strMacroSplit_Name[0].Length * 2 > 23 ? 23 : strMacroSplit_Name[0].Length * 2;
                    }
                }
                // A name whose text starts with NUL falls back to the byte array's length, also
                // capped at 23.
                if (name_length == 0)
                {
                    name_length = the_macro.Name.Length > 23 ? 23 : the_macro.Name.Length;
                }
                // CreatMacro receives the full Name buffer with the computed length, and the full
                // Data array with the_macro.Size. The result is only logged.
                result = this.HidDevice.CreatMacro(the_macro.ID, ref the_macro.Name, (byte)name_length, ref the_macro.Data, the_macro.Size);
                DeviceBase.DebugString(string.Format("<----> Creat Macro {0} Result={1}", the_macro.ID, result));


            }
        }
        public bool SetMacroName(byte the_id, byte[] name, int len)
        {
            return this.HidDevice.SetMacroName(the_id, name, (byte)len);
        }

        /// <summary>
        /// Syncs the shared macro folder into the device. Each macro file that parses is compared
        /// by ID with the device's macros: it is rewritten when its events differ, renamed when
        /// only the name differs, and created when the ID is absent. Wireless devices other than
        /// INearLink skip the sync. The method returns true in every case.
        /// </summary>
        public override bool SaveMacros()
        {
            if (this.IsWirelessDevice == true)
            {
                if (!(this is INearLink))
                {
                    return true;
                }
            }


            // Device macros are read once up front. Macros written below are not added to
            // memMacros, so a second file with the same ID is compared against the old device
            // content.
            ObservableCollection<MacroBase> memMacros = this.ReadMemorryMacros();


            List<string> files;
            FileOperator.FindFiles(out files, macroDirectory, MacroBase.FILE_EXT, true, true);
            foreach (string file in files)
            {
                string fileName = FileOperator.GetFileBaseName(file);
                // The whole file is read into memory and parsed by ByteToMacroPackage. A non-zero
                // result skips the file without any log.
                using (FileStream fs = new FileStream(file, FileMode.Open))
                {
                    byte[] fileByte = new byte[fs.Length];
                    fs.Read(fileByte, 0, fileByte.Length);
                    fs.Close();
                    MacroPackage pkg = new MacroPackage();
                    uint result = MacroPackage.ByteToMacroPackage(fileByte, ref pkg, null);
                    if (result == 0)
                    {

                        MacroBase macroToWrite = MacroBase.MacroPakege2MacroBase(pkg, true);

                        byte[] nameByte = Encoding.Unicode.GetBytes(pkg.macroInfo.Name);
                        // The UTF-16 name is laid over the start of the Name buffer from
                        // MacroPakege2MacroBase. ConstrainedCopy throws if the encoded name is
                        // longer than that buffer, and bytes past the name keep their earlier
                        // content.
                        Array.ConstrainedCopy(nameByte, 0, macroToWrite.Name, 0, nameByte.Length);

                        bool macroExits = false;
                        foreach (MacroBase m in memMacros)
                        {
                            if (m.ID == macroToWrite.ID)
                            {
                                macroExits = true;
                                // Parsing the device copy may throw. The exception is only logged,
                                // and the event comparison still runs on whatever EventList holds.
                                try
                                {
                                    m.parse_macro_data();
                                }
                                catch (Exception ex)
                                {
                                    DeviceBase.DebugString(ex.Message);
                                }
                                // SequenceEqual compares events with their own equality. A changed
                                // event list triggers a full delete and create through
                                // WriteMemorryMacro.
                                if (!m.EventList.SequenceEqual(macroToWrite.EventList))
                                {
                                    WriteMemorryMacro(macroToWrite);
                                }
                                else
                                {
                                    if (!macroToWrite.Name.AsEnumerable().SequenceEqual(m.Name.AsEnumerable()))
                                    {

                                        // Unlike WriteMemorryMacro, the length here is the whole
                                        // buffer length capped at 23, not the text length.
                                        int char_len = macroToWrite.Name.Length > 23 ? 23 : macroToWrite.Name.Length;
                                        SetMacroName(macroToWrite.ID, macroToWrite.Name, char_len);
                                    }
                                }
                            }
                        }
                        // A file whose ID has no device macro is created without a delete first.
                        if (!macroExits)
                        {
                            WriteMemorryMacro(macroToWrite, true);
                        }
                    }
                }

            }
            return true;

        }

        /// <summary>
        /// Writes the mode only when it differs from what the device reports. old_mode starts at 0,
        /// which is the value compared if the read leaves it untouched.
        /// </summary>
        public override void SetDeviceMode(DeviceMode mode)
        {
            if (this.HidDevice != null)
            {
                byte old_mode = 0;
                this.HidDevice.GetDeviceMode(ref old_mode);
                if (((byte)mode != old_mode))
                {
                    this.HidDevice.SetDeviceMode((byte)mode);
                }
            }
        }

        /// <summary>
        /// Clears the Fn status only when the device reports exactly 1. A failed read or any other
        /// value leaves it alone.
        /// </summary>
        public void UnlokFnKey()
        {
            if (this.HidDevice != null)
            {
                byte status = 0;
                if (GetKeyFnStatus(ref status))
                {
                    if (status == 1)
                    {
                        SetKeyFnStatus(0);
                    }
                }
            }
        }
        public override void GetDeviceMode(ref byte mode)
        {
            if (this.HidDevice != null)
            {
                this.HidDevice.GetDeviceMode(ref mode);

            }
        }

        public virtual byte LowLevel
        {
            get
            {
                return 20;
            }
        }

        public byte BatteryLevel { get; set; }

        public byte BatteryStatus { get; set; }

        public virtual bool IsSupportDeviceColor
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when the device read leaves color unchanged. HidDevice must not be null here.
        /// </summary>
        public virtual byte GetDeviceColor()
        {
            byte color = 0;
            HidDevice.GetDeviceColor(ref color);

            return color;
        }
        /// <summary>
        /// Second travel layout: RT runs from 0.01 to 2.8 and global and single from 0.2 to 3.4,
        /// every step 0.01, with default global 1.2 and both RT defaults 0.3. SetRecomendTravel and
        /// ResetAllTravelInformation divide by these steps to get the integers sent to the device,
        /// so the default global travel 1.2 becomes about 120.
        /// </summary>
        public virtual TgTravelInformation InitTgTravelInformationV2()
        {
            var info = new TgTravelInformation();

            info.Global_Min = info.Single_Min = 0.2;
            info.RT_Min = 0.01;
            info.Global_Max = info.Single_Max = 3.4;
            info.RT_Max = 2.8;
            info.Global_Step = 0.01;
            info.RT_Step = 0.01;
            info.Single_Step = 0.01;
            info.DefaultRtTravel_Pressed = 0.3;
            info.DefaultRtTravel_Release = 0.3;
            info.DefaultGlobalTravel = 1.2;
            return info;

        }
        /// <summary>
        /// First travel layout: one range from 0.3 to 3.8 and one step of 0.02 for all three kinds,
        /// with every default 1.5. Dividing 1.5 by 0.02 gives about 75, which ResetTravelProfile
        /// sends as a byte.
        /// </summary>
        public virtual TgTravelInformation InitTgTravelInformation()
        {
            var info = new TgTravelInformation();

            info.Global_Min = info.Single_Min = info.RT_Min = 0.3;
            info.Global_Max = info.Single_Max = info.RT_Max = 3.8;
            info.Global_Step = 0.02;
            info.RT_Step = 0.02;
            info.Single_Step = 0.02;
            info.DefaultRtTravel_Pressed = 1.5;
            info.DefaultRtTravel_Release = 1.5;
            info.DefaultGlobalTravel = 1.5;
            return info;

        }
        /// <summary>
        /// Returns the shared object itself, so callers that change its list or fields change this
        /// device's cached state. It is null for non-travel devices.
        /// </summary>
        public virtual TgTravelInformation TgTravelParam
        {
            get
            {
                return _tgTravelInformation;
            }
        }

        /// <summary>
        /// Starts from a fresh defaults object, so the key list never piles up across reloads. It
        /// then reads the global travel and the per-key settings from the device. If the global
        /// read fails the key list stays empty, and the batch Set methods look keys up with First,
        /// which throws when no entry matches.
        /// </summary>
        public virtual void ReadTravelInformation()
        {
            if (this is ITgTravel)
            {
                _tgTravelInformation = InitTgTravelInformation();
            }
            else if (this is ITgTravelV2)
            {
                _tgTravelInformation = InitTgTravelInformationV2();
            }
            if (this is ITgTravel)
            {
                byte globalTravel = 0;
                var result = this.GetGlobalTravel(ref globalTravel);
                if (result)
                {
                    // GlobalTravel must be stored before GetMAFunction runs, because keys in
                    // normal-trigger mode copy it into their own entry during that read.
                    TgTravelParam.GlobalTravel = globalTravel;
                    List<TgTravelKeyParam> tgTravelParams = null;
                    result = this.GetMAFunction(out tgTravelParams);
                    if (result)
                    {
                        foreach (var item in tgTravelParams)
                        {
                            TgTravelParam.TgTravelKeyParams.Add(item);
                        }
                    }
                }

            }
            else if (this is ITgTravelV2)
            {
                ushort globalTravel = 0;
                var result = this.GetGlobalTravel(ref globalTravel);
                if (result)
                {
                    TgTravelParam.Short_GlobalTravel = globalTravel;
                    List<TgTravelKeyParam> tgTravelParams = null;
                    result = this.GetMAFunction(out tgTravelParams);
                    if (result)
                    {
                        foreach (var item in tgTravelParams)
                        {
                            TgTravelParam.TgTravelKeyParams.Add(item);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Asks the device which travel function each default key uses, MAX_MA_FUNC_COUNT keys per
        /// request, then reads that function's details for each key. With 100 default keys that is
        /// three full requests of 28 (84 keys) and one of 16. A failed full request stops the full
        /// batches; the remainder request still runs, and its result is returned.
        /// </summary>
        public virtual bool GetMAFunction(out List<TgTravelKeyParam> tgTravelParams)
        {
            bool result = true;
            tgTravelParams = new List<TgTravelKeyParam>();
            byte[] keyIds = new byte[MAX_MA_FUNC_COUNT];
            byte[] tgFuncitonIds = new byte[MAX_MA_FUNC_COUNT];

            int fullBatchCount = ProfileDefalut.ButtonsParam.Count / MAX_MA_FUNC_COUNT;
            int remainderCount = ProfileDefalut.ButtonsParam.Count % MAX_MA_FUNC_COUNT;
            List<byte> srcButtonList = new List<byte>();
            foreach (var item in ProfileDefalut.ButtonsParam)
            {
                // Key order follows ProfileDefalut.ButtonsParam, and the per-key list is built in
                // that same order.
                srcButtonList.Add((byte)item.KeyId);
            }
            for (int i = 0; i < fullBatchCount; i++)
            {
                // keyIds is reused across full batches, and each copy overwrites all 28 slots with
                // that batch's keys.
                Array.Copy(srcButtonList.ToArray(), i * MAX_MA_FUNC_COUNT, keyIds, 0, MAX_MA_FUNC_COUNT);
                result = this.HidDevice.GetKeyFunction_MA(keyIds, ref tgFuncitonIds);

                if (!result)
                {
                    break;
                }
                for (int j = 0; j < MAX_MA_FUNC_COUNT; j++)
                {
                    TgTravelKeyParam p = new TgTravelKeyParam();
                    p.KeyId = keyIds[j];
                    p.TgFunctionIndex = (TgKeyTravelFunctionIndex)tgFuncitonIds[j];
                    GetMAAllKeyInformation(ref p);
                    tgTravelParams.Add(p);

                }
            }
            if (remainderCount != 0)
            {
                // The remainder gets arrays of exactly remainderCount, so the request carries no
                // padding.
                keyIds = new byte[remainderCount];
                tgFuncitonIds = new byte[remainderCount];
                Array.Copy(srcButtonList.ToArray(), fullBatchCount * MAX_MA_FUNC_COUNT, keyIds, 0, remainderCount);
                result = this.HidDevice.GetKeyFunction_MA(keyIds, ref tgFuncitonIds);
                if (result)
                {
                    for (int j = 0; j < remainderCount; j++)
                    {
                        TgTravelKeyParam p = new TgTravelKeyParam();
                        p.KeyId = keyIds[j];
                        p.TgFunctionIndex = (TgKeyTravelFunctionIndex)tgFuncitonIds[j];
                        GetMAAllKeyInformation(ref p);
                        tgTravelParams.Add(p);
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Fills one key's entry from the device according to TgFunctionIndex, choosing byte or
        /// ushort fields by travel interface. Failures are only logged and leave the entry as it
        /// was. The single, RT and normal-trigger cases leave FunctionId untouched. MT, DKS, TGL
        /// and ST set it to the matching HyKeyTravelFunctionIndex value.
        /// </summary>
        public virtual void GetMAAllKeyInformation(ref TgTravelKeyParam tgTravelParam)
        {
            byte[] keyId = new byte[] { tgTravelParam.KeyId };

            switch (tgTravelParam.TgFunctionIndex)
            {
                case TgKeyTravelFunctionIndex.SingleTrigger:
                    {
                        if (this is ITgTravel)
                        {
                            byte[] triggerTravel = new byte[1];
                            var result = HidDevice.GetSingleTrigger(keyId, ref triggerTravel);
                            if (result)
                            {
                                // Release and trigger travel both take the single value the device
                                // returns.
                                tgTravelParam.SingleReleaseTravel = tgTravelParam.SingleTriggerTravel = triggerTravel[0];
                                DebugStringMAFunction_SUCCESS(tgTravelParam);
                            }
                            else
                            {
                                DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, false);
                            }
                        }
                        else if (this is ITgTravelV2)
                        {
                            // V2 devices answer with a ushort and fill the Short_ fields. The byte
                            // fields keep their values.
                            ushort[] triggerTravel = new ushort[1];
                            var result = HidDevice.GetSingleTrigger(keyId, ref triggerTravel);
                            if (result)
                            {
                                tgTravelParam.Short_SingleReleaseTravel = tgTravelParam.Short_SingleTriggerTravel = triggerTravel[0];
                                DebugStringMAFunction_SUCCESS(tgTravelParam);
                            }
                            else
                            {
                                DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, false);
                            }
                        }
                    }
                    break;
                case TgKeyTravelFunctionIndex.RapidTrigger:
                    {
                        if (this is ITgTravel)
                        {
                            int[] triggerTravel = new int[1];
                            var result = HidDevice.GetRTTrigger(keyId, ref triggerTravel);
                            if (result)
                            {
                                // The device returns the three RT travels packed in one int,
                                // lowest byte first: 0x000F0A05 gives initial 5, press 10 and
                                // release 15. SetMultiKeyRTFunction unpacks its argument the same
                                // way.
                                tgTravelParam.InitTriggerTravel = (byte)(triggerTravel[0] & 0x000000ff);
                                tgTravelParam.QuickTriggerPressTravel = (byte)((triggerTravel[0] >> 8) & 0x000000ff);
                                tgTravelParam.QuickTriggerReleaseTravel = (byte)((triggerTravel[0] >> 16) & 0x000000ff);
                                DebugStringMAFunction_SUCCESS(tgTravelParam);
                            }
                            else
                            {
                                DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, false);
                            }
                        }
                        else if (this is ITgTravelV2)
                        {
                            // V2 devices return the three travels as separate ushorts in the same
                            // order: initial, press, release.
                            ushort[] triggerTravel = new ushort[3];
                            var result = HidDevice.GetRTTrigger(keyId, ref triggerTravel);
                            if (result)
                            {
                                tgTravelParam.Short_InitTriggerTravel = (ushort)(triggerTravel[0]);
                                tgTravelParam.Short_QuickTriggerPressTravel = (ushort)(triggerTravel[1]);
                                tgTravelParam.Short_QuickTriggerReleaseTravel = (ushort)(triggerTravel[2]);
                                DebugStringMAFunction_SUCCESS(tgTravelParam);
                            }
                            else
                            {
                                DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, false);
                            }
                        }
                    }
                    break;
                case TgKeyTravelFunctionIndex.MTFunction:
                    {
                        byte key1 = 0, key2 = 0;
                        short delay = 0;
                        bool isok = false;
                        if (this is ITgTravel)
                        {
                            isok = HidDevice.GetMTFunction(tgTravelParam.KeyId, ref key1, ref key2, ref delay);
                        }
                        else if (this is ITgTravelV2)
                        {
                            isok = HidDevice.GetMTFunctionV2(tgTravelParam.KeyId, ref key1, ref key2, ref delay);
                        }
                        if (isok)
                        {
                            // FunctionId is set only when the read succeeds, so a failed MT read
                            // leaves the earlier function id.
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.MT;

                            // MT reuses DKS_Key1 and DKS_Key2 for its two keys, and TGL keeps its
                            // key in DKS_Key1. SetKeyMAFunction reads these same fields back when
                            // writing.
                            tgTravelParam.DKS_Key1 = key1;
                            tgTravelParam.DKS_Key2 = key2;

                            tgTravelParam.Delay_MT = delay;
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.MTError, false);
                        }
                    }
                    break;
                case TgKeyTravelFunctionIndex.DKSFunction:
                    {
                        byte key1 = 0, key2 = 0, key3 = 0, key4 = 0;
                        byte triggerConditon1 = 0, triggerConditon2 = 0, triggerConditon3 = 0, triggerConditon4 = 0;
                        // DKS uses one call for both travel interfaces. Four keys and four trigger
                        // conditions come back separately.
                        var result = HidDevice.GetDKSFunction(tgTravelParam.KeyId, ref key1, ref key2, ref key3, ref key4, ref triggerConditon1, ref triggerConditon2, ref triggerConditon3, ref triggerConditon4);
                        if (result)
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.DKS;

                            tgTravelParam.DKS_Key1 = key1;
                            tgTravelParam.DKS_Key2 = key2;
                            tgTravelParam.DKS_Key3 = key3;
                            tgTravelParam.DKS_Key4 = key4;

                            tgTravelParam.TriggerCondition1 = triggerConditon1;
                            tgTravelParam.TriggerCondition2 = triggerConditon2;
                            tgTravelParam.TriggerCondition3 = triggerConditon3;
                            tgTravelParam.TriggerCondition4 = triggerConditon4;

                            DebugStringMAFunction_SUCCESS(tgTravelParam);
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.DKSError, false);
                        }
                    }
                    break;
                case TgKeyTravelFunctionIndex.TGLFunction:
                    {
                        byte key1 = 0;
                        short delay = 0;
                        bool isok = false;
                        if (this is ITgTravel)
                        {
                            isok = HidDevice.GetTGLFunction(tgTravelParam.KeyId, ref key1, ref delay);
                        }
                        else if (this is ITgTravelV2)
                        {
                            isok = HidDevice.GetTGLFunctionV2(tgTravelParam.KeyId, ref key1, ref delay);
                        }
                        if (isok)
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.TGL;

                            tgTravelParam.DKS_Key1 = key1;

                            tgTravelParam.Delay_TGL = delay;
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.TGLError, false);
                        }
                    }
                    break;
                case TgKeyTravelFunctionIndex.STFunction:
                    {
                        byte mode = 0;
                        var result = HidDevice.GetSTFunction(tgTravelParam.KeyId, ref mode);
                        if (result)
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.ST;

                            // ST stores the key itself as STKey, together with the mode read from
                            // the device.
                            tgTravelParam.STKey = tgTravelParam.KeyId;

                            tgTravelParam.STMode = mode;

                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.STError, false);
                        }
                    }
                    break;
                case TgKeyTravelFunctionIndex.NormalTrigger:
                    {
                        // Normal-trigger keys copy the current global travel into both width
                        // fields. That is why ReadTravelInformation reads the global value first.
                        tgTravelParam.Global_Travel = this.TgTravelParam.GlobalTravel;

                        tgTravelParam.Short_Global_Travel = this.TgTravelParam.Short_GlobalTravel;
                    }
                    break;
            }
        }
        /// <summary>
        /// Writes one key's setting, chosen by FunctionId rather than TgFunctionIndex; None resets
        /// the key to normal trigger. It does not touch TgTravelParam, so the cached list changes
        /// only through the batch methods or a reload. Any other FunctionId returns false without a
        /// device call.
        /// </summary>
        public virtual bool SetKeyMAFunction(TgTravelKeyParam param)
        {

            bool result = false;
            switch (param.FunctionId)
            {
                case HyKeyTravelFunctionIndex.MT:
                    {
                        if (this is ITgTravel)
                        {
                            result = HidDevice.SetMTFunction(param.KeyId, param.DKS_Key1, param.DKS_Key2, param.Delay_MT);
                        }
                        else if (this is ITgTravelV2)
                        {
                            result = HidDevice.SetMTFunctionV2(param.KeyId, param.DKS_Key1, param.DKS_Key2, param.Delay_MT);
                        }
                        if (result == false)
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.MTError, true);
                        }
                    }
                    break;
                case HyKeyTravelFunctionIndex.DKS:
                    {
                        result = HidDevice.SetDKSFunction(param.KeyId,
                            param.DKS_Key1, param.DKS_Key2, param.DKS_Key3, param.DKS_Key4,
                            param.TriggerCondition1, param.TriggerCondition2, param.TriggerCondition3, param.TriggerCondition4);
                        if (result == false)
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.DKSError, true);
                        }
                    }
                    break;
                case HyKeyTravelFunctionIndex.TGL:
                    {

                        if (this is ITgTravel)
                        {
                            result = HidDevice.SetTGLFunction(param.KeyId, param.DKS_Key1, param.Delay_TGL);
                        }
                        else if (this is ITgTravelV2)
                        {
                            result = HidDevice.SetTGLFunctionV2(param.KeyId, param.DKS_Key1, param.Delay_TGL);
                        }
                        if (result == false)
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.TGLError, true);
                        }
                    }
                    break;
                case HyKeyTravelFunctionIndex.ST:
                    {
                        result = HidDevice.SetSTFunction(param.KeyId, param.STMode);
                        if (result == false)
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.STError, true);
                        }
                    }
                    break;
                // None sends a one-key normal-trigger request, the same call the batch reset
                // methods use.
                case HyKeyTravelFunctionIndex.None:
                    {
                        byte[] keyId = new byte[] { param.KeyId };
                        result = HidDevice.SetKeyNoramlTrigger(keyId);
                        if (result == false)
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.NormarTriggerError, true);
                        }

                    }
                    break;
            }


            return result;
        }



        /// <summary>
        /// Gives every listed key the same byte single travel, MAX_MA_SINGLE_COUNT keys per
        /// request, and mirrors each accepted request into the cached key entries. With 30 keys
        /// that is one request of 28, then one of 2 starting at index 28. A failed full request
        /// ends the loop and skips the remainder.
        /// </summary>
        public virtual bool SetMultiKeySingleFunction(byte[] keyIds, byte travel)
        {
            int fullBatchCount = keyIds.Length / MAX_MA_SINGLE_COUNT;
            int remainderCount = keyIds.Length % MAX_MA_SINGLE_COUNT;

            byte[] keys = new byte[MAX_MA_SINGLE_COUNT];
            bool result = true;
            for (int i = 0; i < fullBatchCount; i++)
            {
                Array.Copy(keyIds, i * MAX_MA_SINGLE_COUNT, keys, 0, MAX_MA_SINGLE_COUNT);
                result = HidDevice.SetSingleTrigger(keys, travel);
                // The cache is updated only after the device accepted the whole request, so a
                // failed batch leaves its keys' cached entries as they were.
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        // First throws InvalidOperationException when no cached entry has the key
                        // id, so every key must already be in TgTravelParam.TgTravelKeyParams, as
                        // ReadTravelInformation puts them.
                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            item.SingleReleaseTravel = item.SingleTriggerTravel = travel;
                        }

                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainderCount];
                // countAll equals fullBatchCount * MAX_MA_SINGLE_COUNT either way. With no full
                // batches it is 0, and the remainder starts at the first key.
                int countAll = fullBatchCount == 0 ? 0 : fullBatchCount * MAX_MA_SINGLE_COUNT;
                Array.Copy(keyIds, countAll, keys, 0, remainderCount);
                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {

                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            item.SingleReleaseTravel = item.SingleTriggerTravel = travel;
                        }

                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                }
            }


            return result;
        }
        /// <summary>
        /// Uses the same batching for V2 single travel, with MAX_SHORT_SINGLE_COUNT (14) keys per
        /// request, so 30 keys go out as 14, 14 and 2. The ushort travel fills the Short_ fields of
        /// each cached entry.
        /// </summary>
        public virtual bool SetMultiKeySingleFunction(byte[] keyIds, ushort travel)
        {
            int fullBatchCount = keyIds.Length / MAX_SHORT_SINGLE_COUNT;
            int remainderCount = keyIds.Length % MAX_SHORT_SINGLE_COUNT;

            byte[] keys = new byte[MAX_SHORT_SINGLE_COUNT];
            bool result = true;
            for (int i = 0; i < fullBatchCount; i++)
            {
                Array.Copy(keyIds, i * MAX_SHORT_SINGLE_COUNT, keys, 0, MAX_SHORT_SINGLE_COUNT);
                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            item.Short_SingleReleaseTravel = item.Short_SingleTriggerTravel = travel;
                        }
                        ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainderCount];
                int countAll = fullBatchCount == 0 ? 0 : fullBatchCount * MAX_SHORT_SINGLE_COUNT;
                Array.Copy(keyIds, countAll, keys, 0, remainderCount);
                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {

                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            item.Short_SingleReleaseTravel = item.Short_SingleTriggerTravel = travel;
                        }

                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                }
            }


            return result;
        }
        /// <summary>
        /// Applies per-key byte travels, where travels[k] belongs to keyIds[k]. Both arrays are
        /// sliced with the same offsets, so travels must be at least as long as keyIds.
        /// </summary>
        public virtual bool SetMultiKeySingleFunction(byte[] keyIds, byte[] travels)
        {
            int fullBatchCount = keyIds.Length / MAX_MA_SINGLE_COUNT;
            int remainderCount = keyIds.Length % MAX_MA_SINGLE_COUNT;

            byte[] keys = new byte[MAX_MA_SINGLE_COUNT];
            byte[] _travels = new byte[MAX_MA_SINGLE_COUNT];
            bool result = true;
            for (int i = 0; i < fullBatchCount; i++)
            {
                Array.Copy(keyIds, i * MAX_MA_SINGLE_COUNT, keys, 0, MAX_MA_SINGLE_COUNT);
                Array.Copy(travels, i * MAX_MA_SINGLE_COUNT, _travels, 0, MAX_MA_SINGLE_COUNT);
                result = HidDevice.SetSingleTrigger(keys, _travels);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            item.SingleReleaseTravel = item.SingleTriggerTravel = _travels[j];
                        }
                        ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainderCount];
                _travels = new byte[remainderCount];
                int countAll = fullBatchCount == 0 ? 0 : fullBatchCount * MAX_MA_SINGLE_COUNT;
                Array.Copy(keyIds, countAll, keys, 0, remainderCount);
                Array.Copy(travels, countAll, _travels, 0, remainderCount);
                result = HidDevice.SetSingleTrigger(keys, _travels);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {

                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            item.SingleReleaseTravel = item.SingleTriggerTravel = _travels[j];
                        }
                        ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                }
            }

            return result;
        }
        /// <summary>
        /// Applies per-key ushort travels to the V2 Short_ fields, batched by MAX_MA_SINGLE_COUNT.
        /// SetRecomendTravel uses it for ITgTravelV2 devices.
        /// </summary>
        public virtual bool SetMultiKeySingleFunction(byte[] keyIds, ushort[] travels)
        {
            int fullBatchCount = keyIds.Length / MAX_MA_SINGLE_COUNT;
            int remainderCount = keyIds.Length % MAX_MA_SINGLE_COUNT;

            byte[] keys = new byte[MAX_MA_SINGLE_COUNT];
            ushort[] _travels = new ushort[MAX_MA_SINGLE_COUNT];
            bool result = true;
            for (int i = 0; i < fullBatchCount; i++)
            {
                Array.Copy(keyIds, i * MAX_MA_SINGLE_COUNT, keys, 0, MAX_MA_SINGLE_COUNT);
                Array.Copy(travels, i * MAX_MA_SINGLE_COUNT, _travels, 0, MAX_MA_SINGLE_COUNT);
                result = HidDevice.SetSingleTrigger(keys, _travels);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            item.Short_SingleReleaseTravel = item.Short_SingleTriggerTravel = _travels[j];
                        }

                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainderCount];
                _travels = new ushort[remainderCount];
                int countAll = fullBatchCount == 0 ? 0 : fullBatchCount * MAX_MA_SINGLE_COUNT;
                Array.Copy(keyIds, countAll, keys, 0, remainderCount);
                Array.Copy(travels, countAll, _travels, 0, remainderCount);
                result = HidDevice.SetSingleTrigger(keys, _travels);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {

                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            item.Short_SingleReleaseTravel = item.Short_SingleTriggerTravel = _travels[j];
                        }

                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                }
            }

            return result;
        }
        /// <summary>
        /// Sends one packed RT value for all keys, 13 keys per request. The value unpacks lowest
        /// byte first into initial, press and release, so 0x000F0A05 stores 5, 10 and 15 on every
        /// accepted key.
        /// </summary>
        public virtual bool SetMultiKeyRTFunction(byte[] keyIds, int travel)
        {
            int fullBatchCount = keyIds.Length / MAX_MA_RT_COUNT;
            int remainderCount = keyIds.Length % MAX_MA_RT_COUNT;

            byte[] keys = new byte[MAX_MA_RT_COUNT];
            bool result = true;
            for (int i = 0; i < fullBatchCount; i++)
            {
                Array.Copy(keyIds, i * MAX_MA_RT_COUNT, keys, 0, MAX_MA_RT_COUNT);
                result = HidDevice.SetRTTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            item.InitTriggerTravel = (byte)(travel & 0x000000ff);
                            item.QuickTriggerPressTravel = (byte)((travel >> 8) & 0x000000ff);
                            item.QuickTriggerReleaseTravel = (byte)((travel >> 16) & 0x000000ff);
                        }
                        ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainderCount];
                int countAll = fullBatchCount == 0 ? 0 : fullBatchCount * MAX_MA_RT_COUNT;
                Array.Copy(keyIds, countAll, keys, 0, remainderCount);
                result = HidDevice.SetRTTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {

                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            item.InitTriggerTravel = (byte)(travel & 0x000000ff);
                            item.QuickTriggerPressTravel = (byte)((travel >> 8) & 0x000000ff);
                            item.QuickTriggerReleaseTravel = (byte)((travel >> 16) & 0x000000ff);
                        }

                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }


            return result;
        }

        /// <summary>
        /// V2 RT: travel is one triple (initial, press, release) shared by all keys, sent 6 keys
        /// per request. The array needs at least three elements.
        /// </summary>
        public virtual bool SetMultiKeyRTFunction(byte[] keyIds, ushort[] travel)
        {
            int fullBatchCount = keyIds.Length / MAX_SHORT_RT_COUNT;
            int remainderCount = keyIds.Length % MAX_SHORT_RT_COUNT;

            byte[] keys = new byte[MAX_SHORT_RT_COUNT];
            bool result = true;
            for (int i = 0; i < fullBatchCount; i++)
            {
                Array.Copy(keyIds, i * MAX_SHORT_RT_COUNT, keys, 0, MAX_SHORT_RT_COUNT);
                result = HidDevice.SetRTTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            item.Short_InitTriggerTravel = travel[0];
                            item.Short_QuickTriggerPressTravel = travel[1];
                            item.Short_QuickTriggerReleaseTravel = travel[2];
                        }
                        ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainderCount];
                int countAll = fullBatchCount == 0 ? 0 : fullBatchCount * MAX_SHORT_RT_COUNT;
                Array.Copy(keyIds, countAll, keys, 0, remainderCount);
                result = HidDevice.SetRTTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {

                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            item.Short_InitTriggerTravel = travel[0];
                            item.Short_QuickTriggerPressTravel = travel[1];
                            item.Short_QuickTriggerReleaseTravel = travel[2];
                        }

                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }


            return result;
        }
        /// <summary>
        /// Sends one packed int per key, sliced in step with keyIds. SetRecomendTravel builds these
        /// values for ITgTravel devices.
        /// </summary>
        public virtual bool SetMultiKeyRTFunction(byte[] keyIds, int[] travels)
        {
            int fullBatchCount = keyIds.Length / MAX_MA_RT_COUNT;
            int remainderCount = keyIds.Length % MAX_MA_RT_COUNT;

            byte[] keys = new byte[MAX_MA_RT_COUNT];
            int[] _travels = new int[MAX_MA_RT_COUNT];
            bool result = true;
            for (int i = 0; i < fullBatchCount; i++)
            {
                Array.Copy(keyIds, i * MAX_MA_RT_COUNT, keys, 0, MAX_MA_RT_COUNT);
                Array.Copy(travels, i * MAX_MA_RT_COUNT, _travels, 0, MAX_MA_RT_COUNT);
                result = HidDevice.SetRTTrigger(keys, _travels);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            item.InitTriggerTravel = (byte)(_travels[j] & 0x000000ff);
                            item.QuickTriggerPressTravel = (byte)((_travels[j] >> 8) & 0x000000ff);
                            item.QuickTriggerReleaseTravel = (byte)((_travels[j] >> 16) & 0x000000ff);
                        }
                        ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainderCount];
                _travels = new int[remainderCount];
                int countAll = fullBatchCount == 0 ? 0 : fullBatchCount * MAX_MA_RT_COUNT;
                Array.Copy(keyIds, countAll, keys, 0, remainderCount);
                Array.Copy(travels, countAll, _travels, 0, remainderCount);
                result = HidDevice.SetRTTrigger(keys, _travels);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {

                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            item.InitTriggerTravel = (byte)(_travels[j] & 0x000000ff);
                            item.QuickTriggerPressTravel = (byte)((_travels[j] >> 8) & 0x000000ff);
                            item.QuickTriggerReleaseTravel = (byte)((_travels[j] >> 16) & 0x000000ff);
                        }

                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }

            return result;
        }
        /// <summary>
        /// Raises a zero travel to 1 before sending. On success, every cached key in normal-trigger
        /// mode takes the new value. TgTravelParam.GlobalTravel itself is left as it was.
        /// </summary>
        public virtual bool SetGlobalTravel(byte travel)
        {
            travel = (byte)(travel == 0 ? 1 : travel);
            bool result = HidDevice.SetGlobalTriggerTravel(travel);
            if (result == false)
            {
                DebugStringMAFunction(TgMADebugStringErrorIndex.GlobalError, true);
            }
            else
            {
                foreach (var item in TgTravelParam.TgTravelKeyParams)
                {
                    if (item.TgFunctionIndex == TgKeyTravelFunctionIndex.NormalTrigger)
                    {
                        item.Global_Travel = travel;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Applies the same clamp and cache update to the V2 field Short_Global_Travel.
        /// </summary>
        public virtual bool SetGlobalTravel(ushort travel)
        {
            travel = (ushort)(travel == 0 ? 1 : travel);
            bool result = HidDevice.SetGlobalTriggerTravel(travel);
            if (result == false)
            {
                DebugStringMAFunction(TgMADebugStringErrorIndex.GlobalError, true);
            }
            else
            {
                foreach (var item in TgTravelParam.TgTravelKeyParams)
                {
                    if (item.TgFunctionIndex == TgKeyTravelFunctionIndex.NormalTrigger)
                    {
                        item.Short_Global_Travel = travel;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Only reads the value. The caller stores it, as ReadTravelInformation does.
        /// </summary>
        public virtual bool GetGlobalTravel(ref byte travel)
        {

            bool result = HidDevice.GetGlobalTriggerTravel(ref travel);
            if (result == false)
            {
                DebugStringMAFunction(TgMADebugStringErrorIndex.GlobalError, false);
            }
            return result;
        }
        public virtual bool GetGlobalTravel(ref ushort travel)
        {

            bool result = HidDevice.GetGlobalTriggerTravel(ref travel);
            if (result == false)
            {
                DebugStringMAFunction(TgMADebugStringErrorIndex.GlobalError, false);
            }
            return result;
        }
        /// <summary>
        /// Puts every cached key not already in normal-trigger mode back into it, 57 keys per
        /// request. It then marks those entries and gives them the stored global travel for the
        /// device's interface. With 60 such keys that is one request of 57 and one of 3.
        /// </summary>
        public virtual bool SetAllKeyGlobalTrigger()
        {
            bool result = true;
            List<TgTravelKeyParam> tgTravelParams = new List<TgTravelKeyParam>();
            for (int i = 0; i < TgTravelParam.TgTravelKeyParams.Count; i++)
            {
                // The list holds the cached entries themselves, not copies, so the updates below
                // change TgTravelParam directly.
                if (TgTravelParam.TgTravelKeyParams[i].TgFunctionIndex != TgKeyTravelFunctionIndex.NormalTrigger)
                {
                    tgTravelParams.Add(TgTravelParam.TgTravelKeyParams[i]);
                }
            }

            int fullBatchCount = tgTravelParams.Count / MAX_MA_GLOBAL_COUNT;
            int remainderCount = tgTravelParams.Count % MAX_MA_GLOBAL_COUNT;

            byte[] keys = new byte[MAX_MA_GLOBAL_COUNT];
            for (int i = 0; i < fullBatchCount; i++)
            {


                for (int j = 0; j < MAX_MA_GLOBAL_COUNT; j++)
                {
                    keys[j] = tgTravelParams[i * MAX_MA_GLOBAL_COUNT + j].KeyId;
                }
                // keys is reused across full batches, and each batch overwrites all 57 slots.
                result = HidDevice.SetKeyNoramlTrigger(keys);

                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });

                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                            // ITgTravel keys take the byte GlobalTravel, and V2 keys take the
                            // ushort Short_GlobalTravel.
                            if (this is ITgTravel)
                            {
                                item.Global_Travel = TgTravelParam.GlobalTravel;
                            }
                            else if (this is ITgTravelV2)
                            {
                                item.Short_Global_Travel = TgTravelParam.Short_GlobalTravel;
                            }

                        }
                        ; ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainderCount];
                for (int j = 0; j < remainderCount; j++)
                {
                    keys[j] = tgTravelParams[j + fullBatchCount * MAX_MA_GLOBAL_COUNT].KeyId;
                }
                result = HidDevice.SetKeyNoramlTrigger(keys);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {

                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                            if (this is ITgTravel)
                            {
                                item.Global_Travel = TgTravelParam.GlobalTravel;
                            }
                            else if (this is ITgTravelV2)
                            {
                                item.Short_Global_Travel = TgTravelParam.Short_GlobalTravel;
                            }

                        }
                        ; ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }

            return result;
        }
        /// <summary>
        /// Follows the same steps as the parameterless overload on the cached key list.
        /// </summary>
        public virtual bool SetAllKeyGlobalTrigger(HyTravelProfile hyTravelProfile)
        {
            bool result = true;
            List<TgTravelKeyParam> tgTravelParams = new List<TgTravelKeyParam>();
            for (int i = 0; i < TgTravelParam.TgTravelKeyParams.Count; i++)
            {
                if (TgTravelParam.TgTravelKeyParams[i].TgFunctionIndex != TgKeyTravelFunctionIndex.NormalTrigger)
                {
                    tgTravelParams.Add(TgTravelParam.TgTravelKeyParams[i]);
                }
            }

            int fullBatchCount = tgTravelParams.Count / MAX_MA_GLOBAL_COUNT;
            int remainderCount = tgTravelParams.Count % MAX_MA_GLOBAL_COUNT;

            byte[] keys = new byte[MAX_MA_GLOBAL_COUNT];
            for (int i = 0; i < fullBatchCount; i++)
            {


                for (int j = 0; j < MAX_MA_GLOBAL_COUNT; j++)
                {
                    keys[j] = tgTravelParams[i * MAX_MA_GLOBAL_COUNT + j].KeyId;
                }
                result = HidDevice.SetKeyNoramlTrigger(keys);

                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });

                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                            if (this is ITgTravel)
                            {
                                item.Global_Travel = TgTravelParam.GlobalTravel;
                            }
                            else if (this is ITgTravelV2)
                            {
                                item.Short_Global_Travel = TgTravelParam.Short_GlobalTravel;
                            }

                        }
                        ; ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainderCount];
                for (int j = 0; j < remainderCount; j++)
                {
                    keys[j] = tgTravelParams[j + fullBatchCount * MAX_MA_GLOBAL_COUNT].KeyId;
                }
                result = HidDevice.SetKeyNoramlTrigger(keys);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {

                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                            if (this is ITgTravel)
                            {
                                item.Global_Travel = TgTravelParam.GlobalTravel;
                            }
                            else if (this is ITgTravelV2)
                            {
                                item.Short_Global_Travel = TgTravelParam.Short_GlobalTravel;
                            }

                        }
                        ; ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }

            return result;
        }
        /// <summary>
        /// Turns an error kind and a direction into one log line, where isSet picks the Set or Get
        /// wording.
        /// </summary>
        public void DebugStringMAFunction(TgMADebugStringErrorIndex index, bool isSet)
        {
            string str = "";
            switch (index)
            {
                case TgMADebugStringErrorIndex.SingleError:

                    if (isSet)
                    {
                        str = "MA Single Trigger Set Fail !!!";
                    }
                    else
                    {
                        str = "MA Single Trigger Get Fail !!!";
                    }
                    break;
                case TgMADebugStringErrorIndex.RTError:
                    if (isSet)
                    {
                        str = "MA RT Trigger Set Fail !!!";
                    }
                    else
                    {
                        str = "MA RT Trigger Get Fail !!!";
                    }
                    break;
                case TgMADebugStringErrorIndex.GlobalError:
                    if (isSet)
                    {
                        str = "MA Global Trigger Set Fail !!!";
                    }
                    else
                    {
                        str = "MA Global Trigger Get Fail !!!";
                    }
                    break;
                case TgMADebugStringErrorIndex.MTError:
                    if (isSet)
                    {
                        str = "MA MT Set Fail !!!";
                    }
                    else
                    {
                        str = "MA MT Get Fail !!!";
                    }
                    break;
                case TgMADebugStringErrorIndex.TGLError:
                    if (isSet)
                    {
                        str = "MA TGL Set Fail !!!";
                    }
                    else
                    {
                        str = "MA TGL Get Fail !!!";
                    }
                    break;
                case TgMADebugStringErrorIndex.DKSError:
                    if (isSet)
                    {
                        str = "MA DKS Set Fail !!!";
                    }
                    else
                    {
                        str = "MA DKS Get Fail !!!";
                    }
                    break;
                case TgMADebugStringErrorIndex.STError:
                    if (isSet)
                    {
                        str = "MA ST Set Fail !!!";
                    }
                    else
                    {
                        str = "MA ST Get Fail !!!";
                    }
                    break;
                case TgMADebugStringErrorIndex.NormarTriggerError:
                    if (isSet)
                    {
                        str = "MA NormalTrigger Set Fail !!!";
                    }
                    else
                    {
                        str = "MA NormalTrigger Get Fail !!!";
                    }
                    break;

            }
            DebugEx.DebugString(str);
        }
        /// <summary>
        /// Logs the values just read for single and RT keys. A DKS FunctionId replaces that text,
        /// and other functions log an empty string.
        /// </summary>
        public void DebugStringMAFunction_SUCCESS(TgTravelKeyParam param)
        {

            string str = "";
            switch (param.TgFunctionIndex)
            {
                case TgKeyTravelFunctionIndex.SingleTrigger:
                    str = string.Format("SingleTrigger KeyId = {0},TriggerTravel = {1}", (int)param.KeyId, (int)param.SingleTriggerTravel);
                    break;
                case TgKeyTravelFunctionIndex.RapidTrigger:
                    str = string.Format("RTTrigger KeyId = {0},InitTriggerTravel = {1},PressTriggerTravel = {2},ReleaseTriggerTravel = {3}", (int)param.KeyId, (int)param.InitTriggerTravel, (int)param.QuickTriggerPressTravel, (int)param.QuickTriggerReleaseTravel);
                    break;
            }
            if (param.FunctionId == HyKeyTravelFunctionIndex.DKS)
            {
                str = string.Format(
@"DKS KeyId = {0},KeyId ={1},DKS_Keys=[0x{2:X2},0x{3:X2}，0x{4:X2}，0x{5:X2}],Trigger=[0x{6:X2},0x{7:X2},0x{8:X2},0x{9:X2}]",
param.KeyId,
param.KeyId,
param.DKS_Key1, param.DKS_Key2, param.DKS_Key3, param.DKS_Key4,
param.TriggerCondition1, param.TriggerCondition2, param.TriggerCondition3, param.TriggerCondition4);
            }
            DebugEx.DebugString(str);
        }
        /// <summary>
        /// Resets the global travel to the default divided by Global_Step: 1.5 / 0.02, about 75,
        /// for the first layout and 1.2 / 0.01, about 120, for V2, with the cast truncating. Only
        /// if that succeeds does it move every non-normal key back to normal trigger in batches of
        /// 57, stamping the new global value on each entry.
        /// </summary>
        public void ResetAllTravelInformation()
        {
            ushort globalTravel = (ushort)(TgTravelParam.DefaultGlobalTravel / (TgTravelParam.Global_Step));
            bool result = false;
            if (this is ITgTravel)
            {
                result = SetGlobalTravel((byte)globalTravel);
            }
            else if (this is ITgTravelV2)
            {
                result = SetGlobalTravel(globalTravel);
            }
            if (!result)
            {
                return;
            }

            List<TgTravelKeyParam> tgTravelParams = new List<TgTravelKeyParam>();
            for (int i = 0; i < TgTravelParam.TgTravelKeyParams.Count; i++)
            {
                if (TgTravelParam.TgTravelKeyParams[i].TgFunctionIndex != TgKeyTravelFunctionIndex.NormalTrigger)
                {
                    tgTravelParams.Add(TgTravelParam.TgTravelKeyParams[i]);
                }
            }

            int fullBatchCount = tgTravelParams.Count / MAX_MA_GLOBAL_COUNT;
            int remainderCount = tgTravelParams.Count % MAX_MA_GLOBAL_COUNT;

            byte[] keys = new byte[MAX_MA_GLOBAL_COUNT];
            for (int i = 0; i < fullBatchCount; i++)
            {


                for (int j = 0; j < MAX_MA_GLOBAL_COUNT; j++)
                {
                    keys[j] = tgTravelParams[i * MAX_MA_GLOBAL_COUNT + j].KeyId;
                }
                result = HidDevice.SetKeyNoramlTrigger(keys);

                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                            if (this is ITgTravel)
                            {
                                item.Global_Travel = (byte)globalTravel;
                            }
                            else if (this is ITgTravelV2)
                            {
                                item.Short_Global_Travel = globalTravel;
                            }
                        }
                        ; ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainderCount];
                for (int j = 0; j < remainderCount; j++)
                {
                    keys[j] = tgTravelParams[j + fullBatchCount * MAX_MA_GLOBAL_COUNT].KeyId;
                }
                result = HidDevice.SetKeyNoramlTrigger(keys);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {

                        var item = TgTravelParam.TgTravelKeyParams.First(p => { return (p.KeyId == keys[j]); });
                        if (item != null)
                        {
                            item.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                            if (this is ITgTravel)
                            {
                                item.Global_Travel = (byte)globalTravel;
                            }
                            else if (this is ITgTravelV2)
                            {
                                item.Short_Global_Travel = globalTravel;
                            }
                        }
                        ; ;
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }

        }
        /// <summary>
        /// Applies a preset from HyTravelProfile.GetGameProfile. All keys return to normal trigger,
        /// then the preset's single-travel keys and RT keys are set, with key ids from
        /// GetTgKeyIdByUsageId. An unknown preset returns true with no change. A failed single step
        /// returns false before any RT key is set.
        /// </summary>
        public bool SetRecomendTravel(ProfileType type)
        {
            bool result = true;
            var travel = new HyTravelProfile();
            // GetGameProfile supplies the preset or null. The instance created on the line before
            // only serves to make the call.
            travel = travel.GetGameProfile(type);
            if (travel == null)
            {
                return result;
            }
            if (this is ITgTravel)
            {


                // The result of SetAllKeyGlobalTrigger is not checked, and the single-travel step
                // runs regardless.
                SetAllKeyGlobalTrigger();


                // SingleTravelKeys and SingleTravels are indexed together, so the travel list must
                // be at least as long as the key list.
                byte[] keyIds = new byte[travel.SingleTravelKeys.Count];
                byte[] singleTravels = new byte[travel.SingleTravelKeys.Count];
                for (int i = 0; i < travel.SingleTravelKeys.Count; i++)
                {
                    keyIds[i] = (byte)GetTgKeyIdByUsageId((byte)travel.SingleTravelKeys[i]);
                    // Preset travels are divided by RT_Step * 10 and truncated to bytes. With the
                    // first layout's step of 0.02 the divisor is 0.2, so 1.0 becomes 5.
                    singleTravels[i] = (byte)(travel.SingleTravels[i] / (TgTravelParam.RT_Step * 10));
                }
                result = SetMultiKeySingleFunction(keyIds, singleTravels);
                if (!result)
                {
                    return false;
                }
                keyIds = new byte[travel.QuickTravelList.Count];
                int[] RTTravels = new int[travel.QuickTravelList.Count];
                for (int i = 0; i < travel.QuickTravelList.Count; i++)
                {
                    keyIds[i] = (byte)GetTgKeyIdByUsageId((byte)travel.QuickTravelList[i]);
                    RTTravels[i] = (int)(travel.QuickTReleaseTravel / (TgTravelParam.RT_Step * 10))
                        | (int)(travel.QuickTPressedTravel / (TgTravelParam.RT_Step * 10)) << 8
                        | (int)(travel.QuickTReleaseTravel / (TgTravelParam.RT_Step * 10)) << 16;
                }

                result = SetMultiKeyRTFunction(keyIds, RTTravels);
            }
            else if (this is ITgTravelV2)
            {
                // V2 scales by step * 100 instead of step * 10, and it also sets the global travel
                // from the preset before resetting keys. That result is replaced by the
                // single-travel result without being checked.
                ushort globaTravel = (ushort)(travel.GlobalTravel / (TgTravelParam.Global_Step * 100));
                result = SetGlobalTravel(globaTravel);

                SetAllKeyGlobalTrigger();

                byte[] keyIds = new byte[travel.SingleTravelKeys.Count];
                ushort[] singleTravels = new ushort[travel.SingleTravelKeys.Count];
                for (int i = 0; i < travel.SingleTravelKeys.Count; i++)
                {
                    keyIds[i] = (byte)GetTgKeyIdByUsageId((byte)travel.SingleTravelKeys[i]);
                    singleTravels[i] = (ushort)(travel.SingleTravels[i] / (TgTravelParam.RT_Step * 100));
                }
                result = SetMultiKeySingleFunction(keyIds, singleTravels);
                if (!result)
                {
                    return false;
                }
                keyIds = new byte[travel.QuickTravelList.Count];
                // RT keys are sent one per request with the same three-value triple, so only the
                // last key's result is returned.
                ushort[] RTTravels = new ushort[3];
                for (int i = 0; i < travel.QuickTravelList.Count; i++)
                {
                    byte[] keys = new byte[1];
                    // Each RT key is looked up from its usage id and sent alone through
                    // SetRTTrigger directly, so the cached key list is not updated for these keys.
                    keys[0] = (byte)GetTgKeyIdByUsageId((byte)travel.QuickTravelList[i]);

                    RTTravels[0] = (ushort)(travel.QuickInitTravel / (TgTravelParam.RT_Step * 100));
                    RTTravels[1] = (ushort)(travel.QuickTPressedTravel / (TgTravelParam.RT_Step * 100));
                    RTTravels[2] = (ushort)(travel.QuickTReleaseTravel / (TgTravelParam.RT_Step * 100));
                    result = HidDevice.SetRTTrigger(keys, RTTravels);
                }
            }
            return result;
        }

        /// <summary>
        /// Maps a usage id to this device's key id. The default returns 0 for every input, so
        /// presets reach real keys only on devices that override it.
        /// </summary>
        public virtual byte GetTgKeyIdByUsageId(byte usageId)
        {


            return 0;
        }


        public virtual Thickness PresetDksMargin
        {
            get
            {
                return new Thickness(0, 0, 0, 0);
            }
        }
        public enum TgMADebugStringErrorIndex
        {
            SingleError,
            RTError,
            GlobalError,
            MTError,
            TGLError,
            DKSError,
            NormarTriggerError,
            STError
        }

        public virtual bool IsSupportAddProfile
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Plain holder for one device's travel ranges, steps and defaults, filled by the Init
        /// methods. It also holds the global travel in byte and ushort form and the per-key list,
        /// which the constructor creates empty.
        /// </summary>
        public class TgTravelInformation
        {

            public double Global_Min;
            public double Global_Max;
            public double Single_Max;
            public double Single_Min;
            public double RT_Max;
            public double RT_Min;
            public double Global_Step;
            public double Single_Step;
            public double RT_Step;
            public byte GlobalTravel;
            public UInt16 Short_GlobalTravel;
            public double DefaultRtTravel_Pressed;
            public double DefaultRtTravel_Release;
            public double DefaultGlobalTravel;

            private List<TgTravelKeyParam> _tgTraverKeyParams;
            public TgTravelInformation()
            {
                this.TgTravelKeyParams = new List<TgTravelKeyParam>();
            }
            public List<TgTravelKeyParam> TgTravelKeyParams
            {
                get
                {
                    return _tgTraverKeyParams;
                }
                set
                {
                    _tgTraverKeyParams = value;
                }
            }
        }
        /// <summary>
        /// Resets all keys and the global travel, then writes the global default a second time. For
        /// selected indices 1 and 2 it applies a preset through SetRecomendTravel on both travel
        /// interfaces; for index 3 it does so only on ITgTravel devices. Other indices keep the
        /// plain reset. Non-travel devices return false without any device call.
        /// </summary>
        public virtual bool ResetTravelProfile()
        {
            bool result = false;
            if (this is ITgTravel)
            {
                ResetAllTravelInformation();
                // The global default is written again here, after ResetAllTravelInformation has
                // already sent it once.
                var travel = (byte)(TgTravelParam.DefaultGlobalTravel / (TgTravelParam.Global_Step));
                result = SetGlobalTravel(travel);
            }
            else if (this is ITgTravelV2)
            {
                ResetAllTravelInformation();
                var travel = (ushort)(TgTravelParam.DefaultGlobalTravel / (TgTravelParam.Global_Step));
                result = SetGlobalTravel(travel);
            }
            if (result)
            {
                // Preset choice depends on sel_profile_id, the selected list index, not on the
                // profile's ProfileId.
                if (this.sel_profile_id == 1)
                {
                    if (this is ITgTravel)
                    {
                        result = SetRecomendTravel(ProfileType.Game_WLDL);
                    }
                    else if (this is ITgTravelV2)
                    {
                        result = SetRecomendTravel(ProfileType.Game_FPS);
                    }
                }
                else if (this.sel_profile_id == 2)
                {
                    if (this is ITgTravel)
                    {
                        result = SetRecomendTravel(ProfileType.Game_CSGO);
                    }
                    else if (this is ITgTravelV2)
                    {
                        result = SetRecomendTravel(ProfileType.Game_AdvanceFPS);
                    }
                }
                else if (this.sel_profile_id == 3)
                {
                    if (this is ITgTravel)
                    {
                        result = SetRecomendTravel(ProfileType.Game_Rainbow);
                    }
                }


            }
            return result;
        }
        public virtual bool IsSupportAiFunction
        {
            get { return false; }
        }

        /// <summary>
        /// Starts a process for Ai_Website and reports whether Process.Start returned a Process
        /// object.
        /// </summary>
        public virtual bool OpenAiWebSite()
        {
            System.Diagnostics.Process result = System.Diagnostics.Process.Start(Ai_Website);

            return result != null;
        }


        public virtual bool IsSupportSTFunction
        {
            get
            {
                return false;
            }
        }
    }
}
