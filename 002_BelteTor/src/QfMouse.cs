/*
 * Reads the mouse's profiles over HID, turns them into button, DPI, sensor and DPI-LED settings,
 * and writes user changes back to the device. The read path pulls a 192-byte parameter block and a
 * 746-byte key block. ParseButtonParam converts each button through QfButtonToTogran, and DPI
 * stages come from separate reads mapped through DpiDictionary. The write path runs the other way:
 * TogranButtonToQf builds device buffers and a slot index for one button, and most setters update
 * the cached profile, its ObscProfileBackup copy and the disk backup only after the device call
 * succeeds. GetHardWare must run before label lookups because it fills LabelPositions, and
 * GetFunctionParam must build the display lists before RefreshFunctionParam patches them in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

using LangLibrary;
using System.Windows;

namespace BelteTor
{
    /// <summary>
    /// Abstract base for concrete mouse models. A subclass must supply InitButtonLabelPosition and
    /// can replace the virtual tables (DpiDictionary, ButtonKeyIdArray, DictHighSpeed) and hooks
    /// such as Initialize, GetSensorAttribute and HidValueToKeyId.
    /// </summary>
    public abstract class QfMouse : QfDevice, IMouse
    {
        
        /// <summary>
        /// Number of buttons in the profile most recently read. Each GetMemorryProfile overload
        /// resets it to ButtonsParam.Count before parsing the buttons.
        /// </summary>
        uint _keyButtonCount = 0;
        protected abstract void InitButtonLabelPosition();
        /// <summary>
        /// Backing queue for IsTemporaryDpi. This class only creates it and hands it out.
        /// </summary>
        private Queue<Boolean> _isTemporaryDpi = new Queue<bool>();/*存储是否为临时DPI*/

        /// <summary>
        /// Starts with 256 entries so any byte key id fits. Each profile read replaces it with an
        /// array sized to the button count that holds the profile's key ids in button order.
        /// </summary>
        private byte[] _keyButtonIdList = new byte[256];

        /// <summary>
        /// One flag per possible byte key id (0–255).
        /// </summary>
        private bool[] _keyFnState = new bool[256];

        /// <summary>
        /// One pressed flag per possible byte key id (0–255).
        /// </summary>
        private bool[] _isPressed = new bool[256];

        /// <summary>
        /// Holds the sensor capability flags that GetHardWare fills through GetSensorAttribute, and
        /// the Id that every sensor and DPI command sends to the device.
        /// </summary>
        SensorParameter _sensorParam = new SensorParameter();

        //全速
        Dictionary<int, int> _dictFullSpeed = new Dictionary<int, int>
        {
            {1, 1000 },{2, 500 },{4, 250 },{8, 125 }
        };

        /// <summary>
        /// Empty until a subclass fills it in InitButtonLabelPosition, which GetHardWare calls.
        /// GetButtonLableParam searches it by ButtonId, so before that only KeyId is set on each
        /// label.
        /// </summary>
        protected ButtonLablePosition[] LabelPositions = new ButtonLablePosition[0];

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        public QfMouse(ushort vid, ushort pid) : base(vid, pid)
        {
            // This constructor does not call Initialize, unlike the three-argument one.
            DevType = DeviceType.Mouse; //所有子类继承的设备类型为Mouse
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <param name="deviceObject"></param>
        public QfMouse(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            // Fixes the device type for every subclass, whichever constructor runs.
            DevType = DeviceType.Mouse;
            // IsSupportLed is read here, during base construction, so it must already give the
            // right answer before any subclass constructor body runs.
            if (IsSupportLed)
            {
                // All four picture dimensions are set to 450 together, and only for LED-capable
                // mice.
                PicWidthSide = PicHeightSide = PicHeightFront = PicWidthFront = 450;
            }

            // Initialize is virtual and is called from the base constructor, so a subclass
            // override runs before that subclass's own constructor body and field setup after
            // base().
            Initialize();
        }

        //临时dpi
        [XmlIgnore]
        public Queue<bool> IsTemporaryDpi
        {
            // Returns the same queue instance each time, so callers that enqueue or dequeue share
            // state with every other caller.
            get => _isTemporaryDpi;
            // Replacing the queue swaps the shared instance for all later readers.
            set => _isTemporaryDpi = value;
        }

        /// <summary>
        /// Empty hook for subclasses, run at the end of the three-argument constructor.
        /// </summary>
        protected virtual void Initialize() { }

        #region perpheral interfaces

        /// <summary>
        /// 按键数量
        /// </summary>
        public uint KeyButtonCount { get => _keyButtonCount; set => _keyButtonCount = value; }

        /// <summary>
        /// The setter replaces the whole array. Profile reads also reallocate it, so callers should
        /// not keep an old reference.
        /// </summary>
        public byte[] KeyButtonIdList { get => _keyButtonIdList; set => _keyButtonIdList = value; }

        /// <summary>
        /// Indexed by key id, like IsPressed.
        /// </summary>
        public bool[] KeyFnState { get => _keyFnState; set => _keyFnState = value; }

        /// <summary>
        /// Indexed by key id. It stays at 256 entries unless a caller replaces it.
        /// </summary>
        public bool[] IsPressed { get => _isPressed; set => _isPressed = value; }

        /// <summary>
        /// 传感器参数
        /// </summary>
        public SensorParameter SensorParam { get => _sensorParam; set => _sensorParam = value; }

        /// <summary>
        /// 针对不支持高低速切换自动切换高速（1&lt;&lt;Rate）
        /// </summary>
        public virtual Dictionary< int,int> DictFullSpeed
        {
            // Keys are the powers of two 1, 2, 4 and 8. Each value is 1000 divided by its key, for
            // example key 4 gives 1000 / 4 = 250. Subclasses can override to supply their own
            // table.
            get => _dictFullSpeed;
        }

        /// <summary>
        /// 针对支持高低速切换自动获取当前速度对应的关系，比如：
        /// 高速：Key=1,Value=1    低速：Key=0,Value=1
        /// </summary>
        public virtual Dictionary<int, int> DictHighSpeed { get; }

        /// <summary>
        /// Copies the display fields of one button into a label. GetButtonLableParam calls it only
        /// when a matching LabelPositions entry exists, and then applies the position on top.
        /// </summary>
        public void SetLabelParam(KeyButtonParamBase btnParam, ref ButtonLabelParam labelParam)
        {
            labelParam.ImgNormal = btnParam.ImgNormal;
            // The turbo badge is shown only for the four turbo function ids. Every other function
            // id hides it, using Hidden rather than Collapsed, so the badge keeps its layout
            // space.
            labelParam.ShowTurbo = (btnParam.FunctionId == (byte)FunctionIndex.TurboButton || btnParam.FunctionId == (byte)FunctionIndex.TurboCursor || btnParam.FunctionId == (byte)FunctionIndex.TurboKey || btnParam.FunctionId == (byte)FunctionIndex.TurboWheel) ? Visibility.Visible : Visibility.Hidden;
            // Both tooltips are fetched on every call, so they follow the current language each
            // time a label is rebuilt.
            labelParam.ToolTipUnstorability = GetLanguageString((int)LangKey.Unstorability);
            labelParam.ToolTipTurbo = GetLanguageString((int)LangKey.Turbo);
            labelParam.KeyId = btnParam.KeyId;
            labelParam.IsEnabled = btnParam.IsEnabled;
            labelParam.Content = btnParam.Name;
            labelParam.IsCustom = btnParam.IsCustom;
        }

        /// <summary>
        /// A single LED region by default. GetHardWare builds one RegionList entry for each id
        /// here.
        /// </summary>
        byte[] _regionIds = new byte[] { 0x01 };

        public byte[] RegionIds { get => _regionIds; }

        /// <summary>
        /// Effect ids offered for every region. GetHardWare gives each region its own List copy, so
        /// editing one region's list does not change this array.
        /// </summary>
        byte[] _ledEffects = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x09, 0x05, 0x1C };

        public byte[] LedEffects { get => _ledEffects; }

        /// <summary>
        /// Subclasses override this to change the limit. The base value is 50.
        /// </summary>
        public virtual int MaxStarlitCount { get => 50; }

        /// <summary>
        /// DPI与值对应字典
        /// </summary>
        Dictionary<int, int> _dpiDictionary = new Dictionary<int, int>
        {
            { 3,100 },{ 5,200 },{ 8,300 },{ 11,400 },{ 13,500 },{ 16,600 },{ 18,700 },{ 21,800 },{ 23,900 },{ 26,1000 },
            {29,1100 },{ 31,1200 },{ 34,1300 },{ 37,1400 },{ 39,1500 },{ 42,1600 },{ 45,1700 },{ 47,1800 },{ 50,1900 },{ 52,2000 },
            {55,2100 },{ 58,2200 },{ 60,2300 },{ 63,2400 },{ 66,2500 },{ 68,2600 },{ 71,2700 },{ 74,2800 },{ 76,2900 },{ 79,3000 },
            {82,3100 },{ 84,3200 },{ 87,3300 },{ 89,3400 },{ 92,3500 },{ 95,3600 },{ 97,3700 },{ 100,3800 },{ 103,3900 },{ 105,4000 },
            { 4407,4200 },{ 4410,4400 },{ 4412,4600 },{ 4415,4800 },{ 4418,5000 },{ 4420,5200 },{ 4423,5400 },{ 4426,5600 },{ 4428,5800 },{ 4431,6000 },
            {4434,6200 },{ 4436,6400 },{ 4439,6600 },{ 4441,6800 },{ 4444,7000 },{ 4447,7200 },{ 4449,7400 },{ 4452,7600 },{ 4455,7800 },{ 4457,8000 },
        };
        /// <summary>
        /// Maps the raw DPI code read from the device to the DPI shown to the user. The values run
        /// from 100 to 4000 in steps of 100 (40 entries), then from 4200 to 8000 in steps of 200
        /// (20 entries). The raw keys are unevenly spaced, so a raw code between two keys has no
        /// match. The table is also passed to the HID layer whenever DPI is written.
        /// </summary>
        public virtual Dictionary<int, int> DpiDictionary { get => _dpiDictionary; }

        /// <summary>
        /// Builds a single profile (index 0, memory slot 1) from the device's current buffers. It
        /// adds the profile to memProfiles only when both base buffer reads succeed. Failed DPI
        /// reads still add it, with default DPI data.
        /// </summary>
        public override void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            memProfiles = new ObservableCollection<ProfileBase>();

            byte[] bufferParam = null;
            byte[] bufferKey = new byte[0];
            byte[] bufferMacro = new byte[0];
            // The 192-byte block is the source of the lifted distance, the sensor toggles, the
            // response time and the DPI-LED bytes read further down.
            var bSuc = HidDevice.GetBuffer(0, 192, out bufferParam);
            if (bSuc)
            {
                // The key block is read only if the parameter read succeeded. Without it nothing
                // is parsed and the collection stays empty.
                bSuc = HidDevice.GetBuffer(MAX_REGION, 746, out bufferKey);
            }
            if (bSuc)
            {
                // CreateProfile supplies the default button list, and ParseButtonParam then
                // overwrites its entries from the device data.
                ProfileBase memProfile = CreateProfile(0, 1, "Profile 0", true);
                // The button count and id list follow the profile's button list, so they are set
                // before parsing.
                KeyButtonCount = (uint)memProfile.ButtonsParam.Count;
                KeyButtonIdList = new byte[KeyButtonCount];
                // The loop index is compared as long because KeyButtonCount is uint. Each KeyId is
                // truncated to a byte.
                for (int j = 0; j < (long)KeyButtonCount; j++)
                {
                    KeyButtonIdList[j] = (byte)memProfile.ButtonsParam[j].KeyId;
                }
                // No macro data is read here, so an empty array is passed as macroData.
                ParseButtonParam(bufferParam, bufferKey, bufferMacro, ref memProfile);

                if (IsSupportDpi)
                {
                    // The stage loop size comes from the default profile's LevelCount, not from
                    // the level count the device reports just below.
                    int dpinum = ProfileDefalut.DpiParam.LevelCount;
                    byte[] bufferDpi;
                    // An 11-byte read from offset 0. Only bytes 0, 2 and 4 are used: rate, level
                    // count and active stage.
                    bSuc = HidDevice.GetBuffer(0, 11, out bufferDpi);
                    if (bSuc)
                    {
                        // The device byte is one lower than the stored stage. A raw 0 becomes
                        // stage 1, which matches the one-based stage that SetStageDpiValue turns
                        // back into an index with (activeStage-1)*2.
                        memProfile.DpiParam.ActiveStage = (byte)(bufferDpi[4] + 1);
                        memProfile.DpiParam.LevelCount = bufferDpi[2];
                        memProfile.DpiParam.Rate = bufferDpi[0];

                        // Each stage takes four bytes after a 12-byte lead. For example, 6 default
                        // levels give 12 + 6*4 = 36 bytes read from offset 12.
                        var lenDpi = 12 + dpinum * 4;
                        byte[] dpilist;
                        bSuc = HidDevice.GetBuffer(12, lenDpi, out dpilist);
                        if (bSuc)
                        {
                            memProfile.DpiParam.DpiValueList.Clear();
                            for (int i = 0; i < dpinum; i++)
                            {
                                // The shift binds tighter than |, so byte i*4+2 is the high byte
                                // and byte i*4+1 the low byte of a 16-bit little-endian code.
                                // Bytes 1A 00 give 26, which DpiDictionary maps to 1000.
                                int value = dpilist[i * 4 + 1] | dpilist[i * 4 + 2] << 8;
                                // Each stage is stored twice in a row, so the list ends with 2 *
                                // dpinum entries. Later code reads stage n at indexes 2(n-1) and
                                // 2(n-1)+1.
                                if (DpiDictionary.TryGetValue(value, out int _value))
                                {
                                    memProfile.DpiParam.DpiValueList.Add(_value);
                                    memProfile.DpiParam.DpiValueList.Add(_value);
                                }
                                else
                                {
                                    // A raw code that is not in DpiDictionary falls back to 100
                                    // for both entries of that stage.
                                    memProfile.DpiParam.DpiValueList.Add(100);
                                    memProfile.DpiParam.DpiValueList.Add(100);
                                }
                            }
                        }
                    }
                }

                if (IsSupportLed)
                {
                    // LED parameters come from a separate interface call keyed by ProfileId, and
                    // are filled into the profile by ref.
                    LedInterface.GetLedParam<QfMouse>(this, memProfile.ProfileId, ref memProfile.LedParams);
                }

                if (IsSupportLifted)
                {
                    // The lifted distance is taken as the raw byte at offset 10.
                    memProfile.DpiParam.SensorParam.LiftedDistance = bufferParam[10];
                }
                if (SensorParam.IsSupportSensorAdjust)
                {
                    // Each toggle is on when its byte is nonzero.
                    memProfile.DpiParam.SensorParam.IsRippleControlOn = bufferParam[177] != 0;
                    memProfile.DpiParam.SensorParam.IsAngleSnappingOn = bufferParam[175] != 0;
                    memProfile.DpiParam.SensorParam.IsMotionSyncOn = bufferParam[171] != 0;
                    // The low-power flag is inverted: a zero byte means LP mode is on.
                    memProfile.DpiParam.SensorParam.IsLpMode = bufferParam[185] == 0;
                }
                if (IsSupportResponseTime)
                {
                    // The response time is stored as the raw byte at offset 169.
                    memProfile.KeyResponseTime = bufferParam[169];
                }
                if (IsSupportDpiLed)
                {
                    // Byte 82 equal to 0 gives effect 0. Byte 82 equal to 1 gives effect 1 when
                    // byte 76 is 0 and effect 2 otherwise. Any other value of byte 82 leaves
                    // Effect as CreateProfile set it. Speed and brightness are copied in every
                    // case.
                    if (bufferParam[82] == 0)
                    {
                        memProfile.DpiParam.DpiLed.Effect = 0;
                    }
                    else if (bufferParam[82] == 1)
                    {
                        if (bufferParam[76] == 0)
                        {
                            memProfile.DpiParam.DpiLed.Effect = 1;
                        }
                        else if (bufferParam[82] == 1)
                        {
                            memProfile.DpiParam.DpiLed.Effect = 2;
                        }
                    }
                    memProfile.DpiParam.DpiLed.Speed = bufferParam[80];
                    memProfile.DpiParam.DpiLed.Brightness = bufferParam[78];
                }
                // The profile is added only inside the success branch, so a failed base read
                // leaves memProfiles empty rather than null.
                memProfiles.Add(memProfile);
            }
        }

        /// <summary>
        /// Reads one profile without switching the device's active slot first. It returns the
        /// result of the last read attempted, so a failed DPI read returns false even though the
        /// profile is already filled with the button data.
        /// </summary>
        public override bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            bool bUseSimParam;
            // Indexes below MAX_MEMORY_PROFILE map to device memory slots, and larger indexes fall
            // back to slot 1. For example, selId 0 gives slot 1 and selId 2 gives slot 3.
            if (selId < MAX_MEMORY_PROFILE)
            {
                bUseSimParam = true;
            }
            else
            {
                bUseSimParam = false;
            }

            byte memoryId = (byte)(bUseSimParam ? (selId + 1) : 1);

            // The profile is created before any read, so the out parameter is set even when every
            // HID read fails. It then holds CreateProfile's defaults.
            profile = CreateProfile(selId, memoryId, string.Format("Profile {0}", selId), bUseSimParam);

            byte[] bufferParam = null;
            byte[] bufferKey = new byte[0];
            byte[] bufferMacro = new byte[0];

            // Same buffer reads and decoding steps as GetMemorryProfiles, here applied to the
            // caller's slot index.
            bool bSuc = HidDevice.GetBuffer(0, 192, out bufferParam);
            if (bSuc)
            {
                bSuc = HidDevice.GetBuffer(MAX_REGION, 746, out bufferKey);
            }
            if (bSuc)
            {
                KeyButtonCount = (uint)profile.ButtonsParam.Count;
                KeyButtonIdList = new byte[KeyButtonCount];
                for (int j = 0; j < (long)KeyButtonCount; j++)
                {
                    KeyButtonIdList[j] = (byte)profile.ButtonsParam[j].KeyId;
                }
                ParseButtonParam(bufferParam, bufferKey, bufferMacro, ref profile);

                if (IsSupportDpi)
                {
                    // The loop count again comes from the default profile. The device's own level
                    // count is stored but does not size the list.
                    int dpinum = ProfileDefalut.DpiParam.LevelCount;
                    byte[] bufferDpi;
                    bSuc = HidDevice.GetBuffer(0, 11, out bufferDpi);
                    if (bSuc)
                    {
                        profile.DpiParam.ActiveStage = (byte)(bufferDpi[4] + 1);
                        profile.DpiParam.LevelCount = bufferDpi[2];
                        profile.DpiParam.Rate = bufferDpi[0];

                        var lenDpi = 12 + dpinum * 4;
                        byte[] dpilist;
                        bSuc = HidDevice.GetBuffer(12, lenDpi,out dpilist);
                        if (bSuc)
                        {
                            profile.DpiParam.DpiValueList.Clear();
                            for (int i = 0; i < dpinum; i++)
                            {
                                // The same little-endian DPI code and double entry per stage as in
                                // GetMemorryProfiles.
                                int value = dpilist[i * 4 + 1] | dpilist[i * 4 + 2] << 8;
                                if (DpiDictionary.TryGetValue(value, out int _value))
                                {
                                    profile.DpiParam.DpiValueList.Add(_value);
                                    profile.DpiParam.DpiValueList.Add(_value);
                                }
                                else
                                {
                                    profile.DpiParam.DpiValueList.Add(100);
                                    profile.DpiParam.DpiValueList.Add(100);
                                }
                            }
                        }
                    }
                }

                if (IsSupportLed)
                {
                    LedInterface.GetLedParam<QfMouse>(this, profile.ProfileId, ref profile.LedParams);
                }

                if(IsSupportLifted)
                {
                    // The same byte offsets as GetMemorryProfiles. The sensor flags apply only
                    // when GetHardWare has found the sensor adjustable.
                    profile.DpiParam.SensorParam.LiftedDistance = bufferParam[10];
                }
                if (SensorParam.IsSupportSensorAdjust)
                {
                    profile.DpiParam.SensorParam.IsRippleControlOn = bufferParam[177] != 0;
                    profile.DpiParam.SensorParam.IsAngleSnappingOn = bufferParam[175] != 0;
                    profile.DpiParam.SensorParam.IsMotionSyncOn = bufferParam[171] != 0;
                    profile.DpiParam.SensorParam.IsLpMode = bufferParam[185] == 0;
                }
                if (IsSupportResponseTime)
                {
                    profile.KeyResponseTime = bufferParam[169];
                }
                if (IsSupportDpiLed)
                {
                    // The same three-way DPI-LED effect choice as in GetMemorryProfiles, driven by
                    // bytes 82 and 76.
                    if (bufferParam[82] == 0)
                    {
                        profile.DpiParam.DpiLed.Effect = 0;
                    }
                    else if (bufferParam[82] == 1)
                    {
                        if (bufferParam[76] == 0)
                        {
                            profile.DpiParam.DpiLed.Effect = 1;
                        }
                        else if (bufferParam[82] == 1)
                        {
                            profile.DpiParam.DpiLed.Effect = 2;
                        } 
                    }
                    profile.DpiParam.DpiLed.Speed = bufferParam[80];
                    profile.DpiParam.DpiLed.Brightness = bufferParam[78];
                }
            }

            // True only when every read that ran succeeded. If IsSupportDpi is false, the two base
            // reads alone decide the result.
            return bSuc;
        }

        /// <summary>
        /// Like the two-argument overload, but it first makes the requested slot active on the
        /// device when it differs from curMemorryId.
        /// </summary>
        public override bool GetMemorryProfile(int selId, byte curMemorryId, out ProfileBase profile)
        {
            bool bUseSimParam;
            if (selId < MAX_MEMORY_PROFILE)
            {
                bUseSimParam = true;
            }
            else
            {
                bUseSimParam = false;
            }

            // The same slot mapping as the other overload: selId+1 below MAX_MEMORY_PROFILE, slot
            // 1 otherwise.
            byte memoryId = (byte)(bUseSimParam ? (selId + 1) : 1);

            bool bSuc = false;
            // A profile that is already active sends no switch command.
            if(memoryId!= curMemorryId)
            {
                bSuc = HidDevice.SetProfileActive(memoryId);
            }

            profile = CreateProfile(selId, memoryId, string.Format("Profile {0}", selId), bUseSimParam);

            byte[] bufferParam = null;
            byte[] bufferKey = new byte[0];
            byte[] bufferMacro = new byte[0];

            // bSuc is reassigned here, so only the reads decide the return value from this point
            // on.
            bSuc = HidDevice.GetBuffer(0, 192, out bufferParam);
            if (bSuc)
            {
                bSuc = HidDevice.GetBuffer(MAX_REGION, 746, out bufferKey);
            }
            if (bSuc)
            {
                KeyButtonCount = (uint)profile.ButtonsParam.Count;
                KeyButtonIdList = new byte[KeyButtonCount];
                for (int j = 0; j < (long)KeyButtonCount; j++)
                {
                    KeyButtonIdList[j] = (byte)profile.ButtonsParam[j].KeyId;
                }
                // From here the decoding matches the other overloads step for step.
                ParseButtonParam(bufferParam, bufferKey, bufferMacro, ref profile);

                if (IsSupportDpi)
                {
                    int dpinum = ProfileDefalut.DpiParam.LevelCount;
                    byte[] bufferDpi;
                    bSuc = HidDevice.GetBuffer(0, 11, out bufferDpi);
                    if (bSuc)
                    {
                        // The raw active-stage byte plus one, as in the other read paths.
                        profile.DpiParam.ActiveStage = (byte)(bufferDpi[4] + 1);
                        profile.DpiParam.LevelCount = bufferDpi[2];
                        profile.DpiParam.Rate = bufferDpi[0];

                        var lenDpi = 12 + dpinum * 4;
                        byte[] dpilist;
                        bSuc = HidDevice.GetBuffer(12, lenDpi, out dpilist);
                        if (bSuc)
                        {
                            profile.DpiParam.DpiValueList.Clear();
                            for (int i = 0; i < dpinum; i++)
                            {
                                // Each stage's 16-bit code is looked up in DpiDictionary. Unknown
                                // codes become 100.
                                int value = dpilist[i * 4 + 1] | dpilist[i * 4 + 2] << 8;
                                if (DpiDictionary.TryGetValue(value,out int _value))
                                {
                                    profile.DpiParam.DpiValueList.Add(_value);
                                    profile.DpiParam.DpiValueList.Add(_value);
                                }
                                else
                                {
                                    profile.DpiParam.DpiValueList.Add(100);
                                    profile.DpiParam.DpiValueList.Add(100);
                                }
                            }
                        }
                    }
                }

                if (IsSupportLed)
                {
                    LedInterface.GetLedParam<QfMouse>(this, profile.ProfileId, ref profile.LedParams);
                }

                if (IsSupportLifted)
                {
                    // The lifted distance is read from byte 10 of the parameter block, the same
                    // offset SetParamWithoutKeyButton later writes back through
                    // SetSensorLiftedSetting.
                    profile.DpiParam.SensorParam.LiftedDistance = bufferParam[10];
                }
                if (SensorParam.IsSupportSensorAdjust)
                {
                    profile.DpiParam.SensorParam.IsRippleControlOn = bufferParam[177] != 0;
                    profile.DpiParam.SensorParam.IsAngleSnappingOn = bufferParam[175] != 0;
                    profile.DpiParam.SensorParam.IsMotionSyncOn = bufferParam[171] != 0;
                    // A zero byte at offset 185 means LP mode, the reverse of the three toggles
                    // above.
                    profile.DpiParam.SensorParam.IsLpMode = bufferParam[185] == 0;
                }
                if (IsSupportResponseTime)
                {
                    profile.KeyResponseTime = bufferParam[169];
                }

                if (IsSupportDpiLed)
                {
                    // Effect is changed only when byte 82 is 0 or 1. Brightness and speed below
                    // are copied whatever that byte holds.
                    if (bufferParam[82] == 0)
                    {
                        profile.DpiParam.DpiLed.Effect = 0;
                    }
                    else if (bufferParam[82] == 1)
                    {
                        if (bufferParam[76] == 0)
                        {
                            profile.DpiParam.DpiLed.Effect = 1;
                        }
                        else if (bufferParam[82] == 1)
                        {
                            profile.DpiParam.DpiLed.Effect = 2;
                        }
                    }
                    profile.DpiParam.DpiLed.Speed = bufferParam[80];
                    profile.DpiParam.DpiLed.Brightness = bufferParam[78];
                }
            }
            // If IsSupportDpi is true, this is the result of the last DPI read rather than of the
            // button reads.
            return bSuc;
        }

        #endregion

        /// <summary>
        /// Rewrites each button of the profile from the raw device blocks. It replaces list entries
        /// in place, so the list keeps its count and order. Its three callers all pass an empty
        /// macroData.
        /// </summary>
        public void ParseButtonParam(byte[] paramData, byte[] keyData, byte[] macroData, ref ProfileBase profile)
        {
            int count = profile.ButtonsParam.Count;
            for (int i = 0; i < count; i++)
            {
                // CorrectKeyId maps the stored key id before the skip test and the conversion. The
                // new entry, though, keeps the original uncorrected KeyId.
                int keyId = CorrectKeyId(profile.ButtonsParam[i].KeyId);
                // Buttons whose corrected id is 10 or 11 keep whatever CreateProfile put there.
                if (10 != keyId && 11 != keyId)
                {
                    QfButtonToTogran(keyId, paramData, keyData, macroData, out byte _funcId, out byte[] _funcData);
                    ProfileKeyButtonParam param = new ProfileKeyButtonParam(profile.ButtonsParam[i].KeyId, _funcId, _funcData);
                    // The new entry is cloned, so the profile never shares an object with the
                    // local param.
                    profile.ButtonsParam[i] = Clone<ProfileKeyButtonParam>(param);
                }
            }
        }

        /// <summary>
        /// Sets up the hardware description: label positions, LED regions, sensor capabilities and,
        /// for wireless models, the long-distance flag. It returns true whatever the individual
        /// steps find.
        /// </summary>
        public override bool GetHardWare()
        {
            // Runs first so that LabelPositions is filled before any label lookup.
            InitButtonLabelPosition();
            if (IsLedDevice)
            {
                // The region list is rebuilt from scratch. LedRegionType and RegionNameLangId are
                // indexed with the same i, so each must have at least RegionIds.Length entries.
                int count = RegionIds.Length;
                RegionList.Clear();
                for (int i = 0; i < count; i++)
                {
                    RegionList.Add(new TgLedRegion
                    {
                        LedId = RegionIds[i],
                        ID = i,
                        LedType = LedRegionType[i],
                        NameId = RegionNameLangId[i],
                        EffectList = new List<byte>(LedEffects),
                    });
                }
            }
            if (IsSupportDpi)
            {
                // SensorParam's two capability flags are passed by ref. The base
                // GetSensorAttribute clears both, so only a subclass override can turn sensor
                // features on.
                GetSensorAttribute(ref SensorParam.IsSupportLifted, ref SensorParam.IsSupportSensorAdjust);
            }
            // Only models that also implement IWireless query the long-distance mode. The dongle
            // flag filled in by ref is not used afterwards.
            if(this is IWireless)
            {
                bool dongleMode = false;
                IsSupprotLongDistanceMode = GetLongDistanceMode(0, ref dongleMode);
            }

            return true;
        }

        /// <summary>
        /// Base behavior: no lifted-distance support and no sensor adjustment. Subclasses override
        /// to report their real capabilities.
        /// </summary>
        protected virtual void GetSensorAttribute(ref bool isSupportLifted, ref bool isSupportSensorFeature)
        {
            isSupportLifted = isSupportSensorFeature = false;
        }

        /// <summary>
        /// Rebuilds both display lists, ObscKeyButtons and ObscFnKeyButtons, from the selected
        /// profile. needAlert marks buttons that differ from the default at the same list position.
        /// The final pass copies certain main-layer assignments onto the Fn layer.
        /// </summary>
        public void GetFunctionParam()
        {
            ObscKeyButtons.Clear();
            // Indexes ObscProfiles with sel_profile_id, so a valid profile must already be
            // selected.
            List<ProfileKeyButtonParam> param = ObscProfiles[sel_profile_id].ButtonsParam;
            int i = 0;
            foreach (ProfileKeyButtonParam keyParam in param)
            {
                CommonMouseButtonParam kp = null;
                // Defaults are compared by position i, not by KeyId, so the profile and default
                // lists must share their order.
                bool needAlert = (!(keyParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(i, false))));
                ProfileDefalut.GetDefaultKeyButtonParam(i, false);
                // The list position i becomes the entry's ID, which SetKeyButtonFunction later
                // uses as Param.ID to find the profile entry it updates.
                kp = new CommonMouseButtonParam(i, keyParam.KeyId, keyParam.FunctionId, keyParam.Data, this, needAlert, false);

                // ProfileN points at a profile. When Data[0] is 0, Data[1] is matched against
                // info.ID and the loop keeps scanning, so the last match wins. Otherwise Data[0]
                // is matched against info.ProfileId and the first match wins. With no match, the
                // default label is shown.
                if ((byte)FunctionIndex.ProfileN == keyParam.FunctionId)
                {
                    // Tracks whether any profile matched, so the default label is used only when
                    // none did.
                    bool occur = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (keyParam.Data[0] == 0x00)
                        {
                            if (keyParam.Data[1] == info.ID)
                            {
                                kp.Name = kp.Context = info.Name;
                                occur = true;
                            }
                        }
                        else
                        {
                            if (keyParam.Data[0] == info.ProfileId)
                            {
                                kp.Name = kp.Context = info.Name;
                                occur = true;
                                break;
                            }
                        }
                    }
                    if (!occur)
                    {
                        kp.Name = kp.Context = Language.GetText(LangKey.Default);
                    }
                }
                else if (0x0c <= keyParam.FunctionId && 0x0f >= keyParam.FunctionId)
                {
                    // string.Format turns a null Name into an empty string, so the label is never
                    // null.
                    kp.Name = string.Format("{0}", keyParam.Name);
                }
                else if (0xD0 == keyParam.FunctionId)  //Windows Io
                {
                    kp.Context = string.Format("{0}", keyParam.Context);
                    kp.Name = keyParam.Name;
                }
                else if (0xD1 == keyParam.FunctionId) //Media Data
                {
                    kp.Name = kp.Context = string.Format("{0}", keyParam.Context);
                }
                else if (0xD2 == keyParam.FunctionId) //App Launch
                {
                    kp.Context = string.Format("{0}", keyParam.Context);
                    kp.Name = string.Format("{0}", keyParam.Name);
                }

                // Key ids 8, 9 and 15 are always shown disabled, whatever function they carry.
                if (9 == kp.KeyId
                  || 8 == kp.KeyId
                  || 15 == kp.KeyId)
                {
                    kp.IsEnabled = false;
                }


                // Entries are appended in profile order, so index i here matches index i in
                // ButtonsParam.
                ObscKeyButtons.Add(kp);
                i++;
            }

            // The Fn layer is built the same way, with the Fn defaults used for needAlert.
            ObscFnKeyButtons.Clear();
            List<ProfileKeyButtonParam> paramFn = ObscProfiles[sel_profile_id].FnButtonsParam;
            i = 0;
            foreach (ProfileKeyButtonParam keyFnParam in paramFn)
            {
                bool needAlert = (!(keyFnParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(i, true))));
                CommonMouseButtonParam kp = null;
                kp = new CommonMouseButtonParam(i, keyFnParam.KeyId, keyFnParam.FunctionId, keyFnParam.Data, this, needAlert, true);

                if ((byte)FunctionIndex.ProfileN == keyFnParam.FunctionId)
                {
                    bool occur = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (keyFnParam.Data[0] == 0x00)
                        {
                            if (keyFnParam.Data[1] == info.ID)
                            {
                                kp.Name = kp.Context = info.Name;
                                occur = true;
                            }
                        }
                        else
                        {
                            if (keyFnParam.Data[0] == info.ProfileId)
                            {
                                kp.Name = kp.Context = info.Name;
                                occur = true;
                                break;
                            }
                        }
                    }
                    if (!occur)
                    {
                        kp.Name = kp.Context = Language.GetText(LangKey.Default);
                    }
                }
                else if (0x0c <= keyFnParam.FunctionId && 0x0f >= keyFnParam.FunctionId)
                {
                    kp.Name = string.Format("{0}", keyFnParam.Name);
                }
                else if (0xD0 == keyFnParam.FunctionId)  //Windows Io
                {
                    kp.Context = string.Format("{0}", keyFnParam.Context);
                    kp.Name = keyFnParam.Name;
                }
                else if (0xD1 == keyFnParam.FunctionId) //Media Data
                {
                    // Unlike the main layer, Name takes Context directly without string.Format, so
                    // a null Context stays null in Name.
                    kp.Context = string.Format("{0}", keyFnParam.Context);
                    kp.Name = keyFnParam.Context;
                }
                else if (0xD2 == keyFnParam.FunctionId) //App Launch
                {
                    kp.Context = string.Format("{0}", keyFnParam.Context);
                    kp.Name = string.Format("{0}", keyFnParam.Name);
                }


                // Context is reset from the stored param for every Fn button after the branches.
                // For a ProfileN button the Fn entry therefore keeps the profile name only in
                // Name.
                kp.Context = string.Format("{0}", keyFnParam.Context);
                if (9 == kp.KeyId
                    || 8 == kp.KeyId
                    || 15 == kp.KeyId)
                {
                    kp.IsEnabled = false;
                }

                ObscFnKeyButtons.Add(kp);
                i++;
            }

            // The mirror pass indexes ObscFnKeyButtons by the main-layer position, so the Fn list
            // needs at least as many entries as the main list.
            i = 0;
            foreach (ButtonParam param1 in ObscKeyButtons)
            {
                if (param1.FunctionId == 0x0A)
                {
                    // A main button with function 0x0A and first data byte 0x40 or 0x4D makes the
                    // Fn button at the same position copy its Name and IconID. It ends up disabled
                    // and marked custom; the two IsEnabled writes leave it false.
                    if (param1.Data[0] == 0x40 || param1.Data[0] == 0x4d)
                    {
                        ObscFnKeyButtons[i].IsEnabled = true;
                        ObscFnKeyButtons[i].Name = param1.Name;
                        ObscFnKeyButtons[i].IconID = param1.IconID;
                        ObscFnKeyButtons[i].IsEnabled = false;
                        ObscFnKeyButtons[i].IsCustom = true;
                    }
                }
                i++;
            }
        }


        /// <summary>
        /// Updates the display lists in place after profile changes, rebuilding only the entries
        /// whose FunctionId or Data differ. It needs lists already built by GetFunctionParam with
        /// the same count as the profile, because it assigns by index instead of appending.
        /// </summary>
        public void RefreshFunctionParam()
        {
            List<ProfileKeyButtonParam> param = ObscProfiles[sel_profile_id].ButtonsParam;
            int i = 0;
            foreach (ProfileKeyButtonParam keyParam in param)
            {
                // Unchanged entries are skipped, so their Name, Context and alert state stay as
                // they were.
                if (keyParam.FunctionId == ObscKeyButtons[i].FunctionId
                    && EqualsBytes(keyParam.Data, ObscKeyButtons[i].Data))
                {
                    i++;
                    continue;
                }

                // Changed entries get the same default comparison, labeling and disabling rules as
                // in GetFunctionParam.
                bool needAlert = (!(keyParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(i, false))));

                CommonMouseButtonParam kp = new CommonMouseButtonParam(i, keyParam.KeyId, keyParam.FunctionId, keyParam.Data, this, needAlert, false);

                if ((byte)FunctionIndex.ProfileN == keyParam.FunctionId)
                {
                    bool occur = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (keyParam.Data[0] == 0x00)
                        {
                            if (keyParam.Data[1] == info.ID)
                            {
                                kp.Name = kp.Context = info.Name;
                                occur = true;
                            }
                        }
                        else
                        {
                            if (keyParam.Data[0] == info.ProfileId)
                            {
                                kp.Name = kp.Context = info.Name;
                                occur = true;
                                break;
                            }
                        }
                    }
                    if (!occur)
                    {
                        kp.Name = kp.Context = Language.GetText(LangKey.Default);
                    }
                }
                else if (0x0c <= keyParam.FunctionId && 0x0f >= keyParam.FunctionId)
                {
                    kp.Name = string.Format("{0}", keyParam.Name);
                }
                else if (0xD0 == keyParam.FunctionId)  //Windows Io
                {
                    kp.Context = string.Format("{0}", keyParam.Context);
                    kp.Name = keyParam.Name;
                }
                else if (0xD1 == keyParam.FunctionId) //Media Data
                {
                    kp.Name = kp.Context = string.Format("{0}", keyParam.Context);
                }
                else if (0xD2 == keyParam.FunctionId) //App Launch
                {
                    kp.Context = string.Format("{0}", keyParam.Context);
                    kp.Name = string.Format("{0}", keyParam.Name);
                }

                if (9 == kp.KeyId
                    || 8 == kp.KeyId
                    || 15 == kp.KeyId)
                {
                    kp.IsEnabled = false;
                }


                // The whole entry is replaced, not patched, so UI bindings to the old object will
                // not see the new values.
                ObscKeyButtons[i] = kp;
                i++;
            }

            List<ProfileKeyButtonParam> paramFn = ObscProfiles[sel_profile_id].FnButtonsParam;
            i = 0;
            foreach (ProfileKeyButtonParam keyFnParam in paramFn)
            {
                // The Fn layer uses the same change test against ObscFnKeyButtons.
                if (keyFnParam.FunctionId == ObscFnKeyButtons[i].FunctionId
                    && EqualsBytes(keyFnParam.Data, ObscFnKeyButtons[i].Data))
                {
                    i++;
                    continue;
                }

                bool needAlert = (!(keyFnParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(i, true))));

                CommonMouseButtonParam kp = null;
                kp = new CommonMouseButtonParam(i, keyFnParam.KeyId, keyFnParam.FunctionId, keyFnParam.Data, this, needAlert, true);

                if ((byte)FunctionIndex.ProfileN == keyFnParam.FunctionId)
                {
                    bool occur = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (keyFnParam.Data[0] == 0x00)
                        {
                            if (keyFnParam.Data[1] == info.ID)
                            {
                                kp.Name = kp.Context = info.Name;
                                occur = true;
                            }
                        }
                        else
                        {
                            if (keyFnParam.Data[0] == info.ProfileId)
                            {
                                kp.Name = kp.Context = info.Name;
                                occur = true;
                                break;
                            }
                        }
                    }
                    if (!occur)
                    {
                        kp.Name = kp.Context = Language.GetText(LangKey.Default);
                    }
                }
                else if (0x0c <= keyFnParam.FunctionId && 0x0f >= keyFnParam.FunctionId)
                {
                    kp.Name = string.Format("{0}", keyFnParam.Name);
                }
                else if (0xD0 == keyFnParam.FunctionId)  //Windows Io
                {
                    kp.Context = string.Format("{0}", keyFnParam.Context);
                    kp.Name = keyFnParam.Name;
                }
                else if (0xD1 == keyFnParam.FunctionId) //Media Data
                {
                    kp.Context = string.Format("{0}", keyFnParam.Context);
                    kp.Name = keyFnParam.Context;
                }
                else if (0xD2 == keyFnParam.FunctionId) //App Launch
                {
                    kp.Context = string.Format("{0}", keyFnParam.Context);
                    kp.Name = string.Format("{0}", keyFnParam.Name);
                }


                // As in GetFunctionParam, Fn Context is finally taken from the stored param.
                kp.Context = string.Format("{0}", keyFnParam.Context);
                if (9 == kp.KeyId
                    || 8 == kp.KeyId
                    || 15 == kp.KeyId)
                {
                    kp.IsEnabled = false;
                }

                ObscFnKeyButtons[i] = kp;
                i++;
            }

            // The mirror pass runs over every main button again, including unchanged ones, so the
            // Fn mirrors are reapplied each refresh.
            i = 0;
            foreach (ButtonParam param1 in ObscKeyButtons)
            {
                if (param1.FunctionId == 0x0A)
                {
                    if (param1.Data[0] == 0x40 || param1.Data[0] == 0x4d)
                    {
                        ObscFnKeyButtons[i].IsEnabled = true;
                        ObscFnKeyButtons[i].Name = param1.Name;
                        ObscFnKeyButtons[i].IconID = param1.IconID;
                        ObscFnKeyButtons[i].IsEnabled = false;
                        ObscFnKeyButtons[i].IsCustom = true;
                    }
                }
                i++;
            }

        }


        /// <summary>
        /// Looks up the default function of one key in the main layer (layer 0) or the Fn layer
        /// (any other value). An unknown keyId returns a unit with only KeyId set and whatever
        /// FunctionId and Data KeyButtonUnit starts with.
        /// </summary>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            KeyButtonUnit btnUnit = new KeyButtonUnit();
            btnUnit.KeyId = (byte)keyId;
            List<ProfileKeyButtonParam> list = null;

            if (layer == 0)
            {
                // The whole default list is cloned before the search, so nothing done to the
                // result can alter ProfileDefalut.
                list = Clone(ProfileDefalut.ButtonsParam);
            }
            else
            {
                list = Clone(ProfileDefalut.FnButtonsParam);
            }

            foreach (ProfileKeyButtonParam key in list)
            {
                if (keyId == key.KeyId)
                {
                    btnUnit.FunctionId = key.FunctionId;
                    // Copies exactly five data bytes, so both the default's Data and btnUnit.Data
                    // must hold at least five.
                    Buffer.BlockCopy(key.Data, 0, btnUnit.Data, 0, 5);
                    break;
                }
            }
            return btnUnit;
        }

        /// <summary>
        /// Builds the label for one button from its LabelPositions entry. Without a matching entry
        /// the label carries only KeyId, with no position, content or tooltips.
        /// </summary>
        public virtual ButtonLabelParam GetButtonLableParam(KeyButtonParamBase btnParam)
        {
            ButtonLabelParam labelParam = new ButtonLabelParam();
            labelParam.KeyId = btnParam.KeyId;
            foreach (ButtonLablePosition item in LabelPositions)
            {
                if (item.ButtonId == btnParam.KeyId)
                {
                    // SetLabelParam runs before SetButtonlParam, so position data is applied on
                    // top of the copied button fields.
                    SetLabelParam(btnParam, ref labelParam);
                    labelParam.ID = item.ID;
                    labelParam.SetButtonlParam(item);

                    // The same three key ids that the display lists disable are disabled on the
                    // label, whatever the button's own IsEnabled.
                    if (item.ButtonId == 9
                        || item.ButtonId == 8
                        || item.ButtonId == 15)
                    {
                        labelParam.IsEnabled = false;
                    }
                    // Only the first entry with a matching ButtonId is used.
                    break;
                }
            }
            return labelParam;
        }

        /// <summary>
        /// Converts a button list to labels one to one, keeping its order and count. Buttons with
        /// no label position still get a bare label.
        /// </summary>
        public List<ButtonLabelParam> ButtonParamToButtonLabelParam(List<KeyButtonParamBase> listButtons)
        {
            List<ButtonLabelParam> listLabels = new List<ButtonLabelParam>();
            int count = listButtons.Count;
            for (int i = 0; i < count; i++)
            {
                ButtonLabelParam btnLabelParam = GetButtonLableParam(listButtons[i]);
                listLabels.Add(btnLabelParam);
            }
            return listLabels;
        }

        public void CheckButtonLabelParams()
        {
        }

        /// <summary>
        /// Changes the language id used for one key's name. An unknown keyid is ignored, and the
        /// change affects only this instance's table.
        /// </summary>
        public void SetKeyString(byte keyid, int langId)
        {
            for (int i = 0; i < _standarButtonLanguageIds.Length; i++)
            {
                if (_standarButtonLanguageIds[i].KeyId == keyid)
                {
                    _standarButtonLanguageIds[i] = new ButtonIdString(keyid,langId);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the localized name of a key. A key id missing from the table, such as 20 to 31,
        /// falls back to LangKey.Fix_0.
        /// </summary>
        public virtual string GetKeyString(int keyId)
        {
            LangKey langKey = LangKey.Fix_0;
            for (int i = 0; i < _standarButtonLanguageIds.Length; i++)
            {
                if (_standarButtonLanguageIds[i].KeyId == keyId)
                {
                    langKey = (LangKey)_standarButtonLanguageIds[i].LangId;
                    break;
                }
            }
            return Language.GetText(langKey);
        }

        /// <summary>
        /// No base value is set, so this is null unless a subclass overrides it. GetKeyIndex needs
        /// it to be non-null.
        /// </summary>
        public virtual ButtonKeyIndex[] ButtonKeyIdArray { get; }

        /// <summary>
        /// Returns the position of keyId in ButtonKeyIdArray, or -1 when it is absent.
        /// </summary>
        public int GetKeyIndex(int keyId)
        {
            int index = -1;
            for (int i = 0; i < ButtonKeyIdArray.Length; i++)
            {
                if (ButtonKeyIdArray[i].KeyId == keyId)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Default language ids for key ids 0–19 and 32–39, searched linearly by SetKeyString and
        /// GetKeyString.
        /// </summary>
        private ButtonIdString[] _standarButtonLanguageIds = new ButtonIdString[]
        {
            new ButtonIdString(0,0xAB),
            new ButtonIdString(1,0x10B),
            new ButtonIdString(2,0x10C),
            new ButtonIdString(3,0x10D),
            new ButtonIdString(4,0x295),
            new ButtonIdString(5,0x294),
            new ButtonIdString(6,0x295),
            new ButtonIdString(7,0x294),
            new ButtonIdString(8,0xCE),
            new ButtonIdString(9,0xCD),
            new ButtonIdString(10,0x111),
            new ButtonIdString(11,0x112),
            new ButtonIdString(12,0x113),
            new ButtonIdString(13,0x114),
            new ButtonIdString(14,0xAC),
            new ButtonIdString(15,0xD3),
            new ButtonIdString(16,0xD5),
            new ButtonIdString(17,0xD6),
            new ButtonIdString(18,0xD7),
            new ButtonIdString(19,0xD8),
            new ButtonIdString(32,0xAB),
            new ButtonIdString(33,0xAB),
            new ButtonIdString(34,0xAB),
            new ButtonIdString(35,0xAB),
            new ButtonIdString(36,0xAB),
            new ButtonIdString(37,0xAB),
            new ButtonIdString(38,0xAB),
            new ButtonIdString(39,0xAB),
        };

        /// <summary>
        /// The base mapping knows no HID values and returns -1 for all input. Subclasses override
        /// it.
        /// </summary>
        public virtual int HidValueToKeyId(int value)
        {
            return -1;
        }

        /// <summary>
        /// Writes one button assignment to the selected profile. Macro functions 12–15 also upload
        /// the macro body. If the macro cannot be found, the key's default is written instead. The
        /// method returns the device result; the local cache and the disk backup are updated only
        /// on success.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            // TogranButtonToQf yields the assignment buffer, the optional key-data buffer and the
            // device slot index. If it fails, no device call is made and nothing local changes.
            bool bSuc = TogranButtonToQf(Param.FunctionId, Param.Data, Param.KeyId, out byte[] bufferParam, out byte[] bufferKey, out int index);
            if (bSuc)
            {
                if (Param.FunctionId >= 12 && Param.FunctionId <= 15)//macro
                {
                    byte[] bufferMacro = null;
                    byte[] title = null;
                    // The macro package is found by matching its TheId against the first data byte
                    // of the assignment.
                    foreach (MacroPackage pkg in DeviceBase.ObscMacroPkg)
                    {
                        if (pkg.macroInfo.TheId == Param.Data[0])
                        {
                            // The title is turned into bytes with Encoding.Default, so the 30-byte
                            // cap below counts bytes, not characters.
                            title = System.Text.Encoding.Default.GetBytes(pkg.macroInfo.Name);
                            StandarQfMacro(pkg.macroData, out bufferMacro, out int macroRealSize);
                            break;
                        }
                    }//end foreach
                    if (bufferMacro != null)
                    {
                        // The assignment is written before the macro body, and the body is sent
                        // only if the assignment succeeds.
                        bSuc = HidDevice.SetButtonAssign(sel_profile, index, bufferParam);
                        if (bSuc)
                        {
                            // Pauses 200 ms between the assignment and the macro upload.
                            // SaveMemorryProfileFunction waits 100 ms at the same step.
                            System.Threading.Thread.Sleep(200);
                            // Macro upload layout: a 32-byte header filled with 0xFF, where byte 0
                            // is the title length and the title starts at byte 1. The macro body
                            // starts at byte 31. A title longer than 30 bytes is cut to its first
                            // 30 bytes.
                            byte[] writeData = new byte[bufferMacro.Length + 32];
                            for (int i = 0; i < 32; i++)
                            {
                                writeData[i] = 0xff;
                            }
                            writeData[0] = (byte)Math.Min(title.Length, 30);
                            Buffer.BlockCopy(title, 0, writeData, 1, writeData[0]);
                            Buffer.BlockCopy(bufferMacro, 0, writeData, 31, bufferMacro.Length);
                            // The macro is stored under the button's slot index, cast to a byte.
                            bSuc = HidDevice.WriteMacroData((byte)index, writeData);
                        }
                    }
                    else
                    {
                        // With no matching macro package, the key's main-layer default is written
                        // in its place.
                        KeyButtonUnit unit = GetKeyDefaultFunction(Param.KeyId, 0);
                        if (TogranButtonToQf(unit.FunctionId, unit.Data, unit.KeyId, out bufferParam, out bufferKey, out index))
                        {
                            bSuc = HidDevice.SetButtonAssign(sel_profile, index, bufferParam);
                            if (bSuc)
                            {
                                if(bufferKey!=null)
                                    bSuc = HidDevice.SetKeyButtonData(sel_profile, index, bufferKey);
                            }
                        }
                    }
                }//end if
                else
                {
                    byte[] bufferChecking;
                    // The current assignment is read back and rewritten only if it differs. A
                    // failed read-back skips every write and fails the call.
                    bSuc = HidDevice.GetButtonAssign(sel_profile, index, out bufferChecking);
                    if (bSuc)
                    {
                        if (!EqualsBytes(bufferChecking, bufferParam))
                        {
                            bSuc = HidDevice.SetButtonAssign(sel_profile, index, bufferParam);
                        }
                        if (bSuc)
                        {
                            // Key data is written whenever the conversion produced it, even if the
                            // assignment was already correct.
                            if (bufferKey != null)
                                bSuc = HidDevice.SetKeyButtonData(sel_profile, index, bufferKey);
                        }
                    }
                }
            }
            if (bSuc)
            {
                // sel_fn_layer chooses which layer list to update, and Param.ID indexes it, so ID
                // must be the list position that GetFunctionParam assigned.
                var keyList = sel_fn_layer == 0 ? CurrentProfile.ButtonsParam : CurrentProfile.FnButtonsParam;
                int i = Param.ID;
                keyList[i].FunctionId = Param.FunctionId;
                keyList[i].KeyId = Param.KeyId;
                // string.Format turns a null Context or Name into an empty string in the cached
                // profile.
                keyList[i].Context = string.Format("{0}", Param.Context);
                keyList[i].Name = string.Format("{0}", Param.Name);
                keyList[i].CopyParam(Param.Data);

                // Both the in-memory backup and the disk copy are refreshed from CurrentProfile
                // after the device accepted the change.
                ObscProfileBackup[sel_profile_id] = Clone(CurrentProfile);
                BackupHarddiskProfile(sel_profile_id, CurrentProfile);
            }
            return bSuc;
        }


        /// <summary>
        /// Rewrites each main-layer button of the given device profile to its default, touching
        /// only those whose current assignment differs. It stops at the first failed read or write.
        /// Only assignment buffers are written; no key data is sent.
        /// </summary>
        public override bool SetKeyButtonDefault(ProfileBase profile)
        {
            // Starts false, so an empty default list, or one where no button converts, returns
            // false.
            bool bSuc = false;
            foreach (ProfileKeyButtonParam key in ProfileDefalut.ButtonsParam)
            {
                KeyButtonUnit unit = GetKeyDefaultFunction(key.KeyId, 0);
                if (TogranButtonToQf(unit.FunctionId, unit.Data, unit.KeyId, out byte[] bufferParam, out byte[] bufferKey, out int index))
                {
                    // Reads from profile.ProfileId. Every write in this method goes to that same
                    // device slot.
                    bSuc = HidDevice.GetButtonAssign(profile.ProfileId, index, out byte[] bufferChecking);
                    if (!bSuc)
                    {
                        break;
                    }
                    if (!EqualsBytes(bufferChecking, bufferParam))
                    {
                        bSuc = HidDevice.SetButtonAssign(profile.ProfileId, index, bufferParam);
                        if (!bSuc)
                        {
                            break;
                        }
                    }
                }
            }

            return bSuc;
        }

        /// <summary>
        /// The device is updated first, then the profile flag, the ObscProfileBackup entry at
        /// profile.ID and the disk copy, but only on success. profile.ID indexes the local lists
        /// and profile.ProfileId addresses the device.
        /// </summary>
        public bool SetSensorMotionSync(ProfileBase profile, byte sensorId, bool on)
        {
            bool bSuc = HidDevice.SetSensorMotionSync(profile.ProfileId, sensorId, on);
            if (bSuc)
            {
                profile.DpiParam.SensorParam.IsMotionSyncOn = on;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bSuc;
        }

        /// <summary>
        /// Same device-first, then-cache pattern as SetSensorMotionSync, for ripple control.
        /// </summary>
        public bool SetSensorRippleControl(ProfileBase profile, byte sensorId, bool on)
        {
            bool bSuc = HidDevice.SetSensorRippleControl(profile.ProfileId, sensorId, on);
            if (bSuc)
            {
                profile.DpiParam.SensorParam.IsRippleControlOn = on;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bSuc;
        }

        /// <summary>
        /// Same pattern, for angle snapping.
        /// </summary>
        public bool SetSensorAngleSnapping(ProfileBase profile, byte sensorId, bool on)
        {
            bool bSuc = HidDevice.SetSensorAngleSnapping(profile.ProfileId, sensorId, on);
            if (bSuc)
            {
                profile.DpiParam.SensorParam.IsAngleSnappingOn = on;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bSuc;
        }

        /// <summary>
        /// Same pattern. isLpMode is stored as given, and the read path sets it from a zero byte at
        /// offset 185.
        /// </summary>
        public bool SetSensorMode(ProfileBase profile, byte sensorId, bool isLpMode)
        {
            bool bSuc = HidDevice.SetSensorMode(profile.ProfileId, sensorId, isLpMode);
            if (bSuc)
            {
                profile.DpiParam.SensorParam.IsLpMode = isLpMode;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bSuc;
        }

        /// <summary>
        /// Goes straight to the device and leaves the cached profile untouched.
        /// </summary>
        public override bool GetKeyResponseTime(ProfileBase profile, ref byte time)
        {
            return HidDevice.GetKeyResponseTime(profile.ProfileId, ref time);
        }

        /// <summary>
        /// On success the time is cached and backed up the same way as the sensor toggles.
        /// </summary>
        public override bool SetKeyResponseTime(ProfileBase profile, byte time)
        {
            bool bSuc = HidDevice.SetKeyResponseTime(profile.ProfileId, time);
            if (bSuc)
            {
                profile.KeyResponseTime = time;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bSuc;
        }

        /// <summary>
        /// Sets effect, brightness and speed in one device call, and caches all three only if it
        /// succeeds.
        /// </summary>
        public bool SetDpiLedEffect(ProfileBase profile, byte efxId, byte brightness, byte speed)
        {
            bool bSuc = HidDevice.SetDpiLedEffect(profile.ProfileId, efxId, brightness, speed, true);
            if (bSuc)
            {
                profile.DpiParam.DpiLed.Effect = efxId;
                profile.DpiParam.DpiLed.Speed = speed;
                profile.DpiParam.DpiLed.Brightness = brightness;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bSuc;
        }

        /// <summary>
        /// Changes only the effect. The cached brightness and speed keep their old values.
        /// </summary>
        public bool SetDpiLedEffect(ProfileBase profile, byte efxId)
        {
            bool bSuc = HidDevice.SetDpiLedEffect(profile.ProfileId, efxId,true);
            if (bSuc)
            {
                profile.DpiParam.DpiLed.Effect = efxId;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bSuc;
        }

        /// <summary>
        /// Changes only the brightness and leaves the effect and speed as cached.
        /// </summary>
        public bool SetDpiLedBrightness(ProfileBase profile, byte brightness)
        {
            bool bSuc = HidDevice.SetDpiLedBrightness(profile.ProfileId, brightness, true);
            if (bSuc)
            {
                profile.DpiParam.DpiLed.Brightness = brightness;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bSuc;
        }

        /// <summary>
        /// Changes only the speed and leaves the effect and brightness as cached.
        /// </summary>
        public bool SetDpiLedSpeed(ProfileBase profile, byte speed)
        {
            bool bSuc = HidDevice.SetDpiLedSpeed(profile.ProfileId, speed, true);
            if (bSuc)
            {
                profile.DpiParam.DpiLed.Speed = speed;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bSuc;
        }

        /// <summary>
        /// Pushes every non-button setting of the profile to the device: DPI stages, polling rate,
        /// and, where supported, lifted distance, sensor toggles, response time and DPI LED. The
        /// result of each HID call is ignored, so a failed step does not stop the next one.
        /// </summary>
        public override void SetParamWithoutKeyButton(ProfileBase profile)
        {
            ProfileDpiParam dpiParam = profile.DpiParam;
            // The full DpiValueList, with two entries per stage, is sent together with
            // DpiDictionary for translation.
            HidDevice.SetSensorDpiConfig(profile.ProfileId, SensorParam.Id, dpiParam.ActiveStage, dpiParam.DpiValueList, DpiDictionary);
            HidDevice.SetDevicePollingRate(profile.ProfileId,dpiParam.Speed,dpiParam.Rate);

            if (IsSupportLifted)
            {
                HidDevice.SetSensorLiftedSetting(profile.ProfileId, SensorParam.Id, profile.DpiParam.SensorParam.LiftedDistance);
            }
            if (SensorParam.IsSupportSensorAdjust)
            {
                HidDevice.SetSensorRippleControl(profile.ProfileId, SensorParam.Id, profile.DpiParam.SensorParam.IsRippleControlOn);
                HidDevice.SetSensorAngleSnapping(profile.ProfileId, SensorParam.Id, profile.DpiParam.SensorParam.IsAngleSnappingOn);
                HidDevice.SetSensorMotionSync(profile.ProfileId, SensorParam.Id, profile.DpiParam.SensorParam.IsMotionSyncOn);
                HidDevice.SetSensorMode(profile.ProfileId, SensorParam.Id, profile.DpiParam.SensorParam.IsLpMode);
            }
            if (IsSupportResponseTime)
            {
                HidDevice.SetKeyResponseTime(profile.ProfileId, profile.KeyResponseTime);
            }
            if (IsSupportDpiLed)
            {
                // This bulk path passes false as the last argument, while the single-setting
                // DPI-LED methods pass true.
                HidDevice.SetDpiLedEffect(profile.ProfileId, profile.DpiParam.DpiLed.Effect
                    , profile.DpiParam.DpiLed.Brightness, profile.DpiParam.DpiLed.Speed, false);
            }
        }

        /// <summary>
        /// Writes every button of the profile to its device slot, then the rest of its settings.
        /// Buttons that IsUnstorability rejects get their key's default. Macro buttons also upload
        /// their macro, and other buttons are written only when the read-back differs. It stops at
        /// the first failed write, and the result reflects only the button writes.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase profile)
        {
            bool bSuc = true;
            // Without a HID device nothing is sent and the method returns true.
            if (null != HidDevice)
            {
                foreach (ProfileKeyButtonParam key in profile.ButtonsParam)
                {
                    if (IsUnstorability(key.ToKeyButtonParam(), profile))
                    {
                        KeyButtonUnit unit = GetKeyDefaultFunction(key.KeyId, 0);
                        // An unstorable button is written with the main-layer default for its key,
                        // using the same assignment and key-data steps as any other write.
                        if (TogranButtonToQf(unit.FunctionId, unit.Data, unit.KeyId, out byte[] bufferParam, out byte[] bufferKey, out int index))
                        {
                            bSuc = HidDevice.SetButtonAssign(profile.ProfileId, index, bufferParam);
                            if (bSuc)
                            {
                                if (bufferKey != null)
                                    bSuc = HidDevice.SetKeyButtonData(profile.ProfileId, index, bufferKey);
                            }
                        }
                    }
                    else
                    {
                        // If conversion fails, the button is skipped and bSuc keeps its previous
                        // value.
                        if (TogranButtonToQf(key.FunctionId, key.Data, key.KeyId, out byte[] bufferParam, out byte[] bufferKey, out int index))
                        {
                            if (key.FunctionId >= 12 && key.FunctionId <= 15)//macro
                            {
                                byte[] bufferMacro = null;
                                byte[] title = null;
                                foreach (MacroPackage pkg in DeviceBase.ObscMacroPkg)
                                {
                                    // Matched by TheId against the first data byte, as in
                                    // SetKeyButtonFunction.
                                    if (pkg.macroInfo.TheId == key.Data[0])
                                    {
                                        title = System.Text.Encoding.Default.GetBytes(pkg.macroInfo.Name);
                                        StandarQfMacro(pkg.macroData, out bufferMacro, out int macroRealSize);
                                        break;
                                    }
                                }//end foreach
                                if (bufferMacro != null)
                                {
                                    bSuc = HidDevice.SetButtonAssign(profile.ProfileId, index, bufferParam);
                                    if (bSuc)
                                    {
                                        System.Threading.Thread.Sleep(100);
                                        // Same 32-byte header layout as in SetKeyButtonFunction:
                                        // 0xFF filler, title length at byte 0, title from byte 1,
                                        // and the body starting at byte 31.
                                        byte[] writeData = new byte[bufferMacro.Length + 32];
                                        for (int i = 0; i < 32; i++)
                                        {
                                            writeData[i] = 0xff;
                                        }
                                        writeData[0] = (byte)Math.Min(title.Length, 30);
                                        Buffer.BlockCopy(title, 0, writeData, 1, writeData[0]);
                                        Buffer.BlockCopy(bufferMacro, 0, writeData, 31, bufferMacro.Length);
                                        bSuc = HidDevice.WriteMacroData((byte)index, writeData);
                                    }
                                }
                                else
                                {
                                    KeyButtonUnit unit = GetKeyDefaultFunction(key.KeyId, 0);
                                    if (TogranButtonToQf(unit.FunctionId, unit.Data, unit.KeyId, out bufferParam, out bufferKey, out index))
                                    {
                                        bSuc = HidDevice.SetButtonAssign(profile.ProfileId, index, bufferParam);
                                        if (bSuc)
                                        {
                                            if(bufferKey!=null)
                                                bSuc = HidDevice.SetKeyButtonData(profile.ProfileId, index, bufferKey);
                                        }
                                    }
                                }
                            }//end if
                            else
                            {
                                bSuc = HidDevice.GetButtonAssign(profile.ProfileId, index, out byte[] bufferChecking);
                                if (!bSuc)
                                {
                                    // A failed read-back stops the whole loop right away.
                                    break;
                                }
                                if (!EqualsBytes(bufferChecking, bufferParam))
                                {
                                    bSuc = HidDevice.SetButtonAssign(profile.ProfileId, index, bufferParam);
                                }
                                if (bSuc)
                                {
                                    if (bufferKey != null)
                                        bSuc = HidDevice.SetKeyButtonData(profile.ProfileId, index, bufferKey);
                                }
                            }
                        }
                    }
                    if (!bSuc)
                    {
                        break;
                    }
                }

                // Runs after the loop even if it stopped early, so the DPI and sensor settings are
                // written either way.
                SetParamWithoutKeyButton(profile);
            }
            return bSuc;
        }


        /// <summary>
        /// Straight pass-through to the device. The cached profile is not touched.
        /// </summary>
        public bool GetSensorDpi(byte profileId, byte sensorId, ref byte activeStage, ref List<int> dpiList)
        {
            return HidDevice.GetSensorDpiConfig(profileId, sensorId, ref activeStage, ref dpiList);
        }

        /// <summary>
        /// Uses the sensor id from SensorParam and the caller's profile id.
        /// </summary>
        public bool GetSensorDpiStage(byte profileId, ref byte activeStage)
        {
            return HidDevice.GetSensorDpiActive(profileId, SensorParam.Id, ref activeStage);
        }

        /// <summary>
        /// Not supported at this level. It returns false and leaves speed and rate untouched.
        /// </summary>
        public bool GetReportRate(byte profileId, ref byte speed, ref byte rate)
        {
            return false;
        }

        /// <summary>
        /// Sends at most dpiCount stages, two list entries each. With dpiCount 4 and a 10-entry
        /// list, l = min(10, 8) = 8 entries are sent.
        /// </summary>
        public bool SetSensorDpi(byte profileId, byte activeStage, List<int> dpiLlist, int dpiCount, bool isCustom = true)
        {
            bool bSuccess = false;
            if (null != HidDevice)
            {
                List<int> _dpiList = new List<int>();
                int l = dpiLlist.Count < dpiCount * 2 ? dpiLlist.Count : dpiCount * 2;
                for (int i = 0; i < l; i++)
                {
                    _dpiList.Add(dpiLlist[i]);
                }

                bSuccess = HidDevice.SetSensorDpiConfig(profileId, SensorParam.Id, activeStage, _dpiList, DpiDictionary);
                // The & operator evaluates both flags, but both are plain values here, so the
                // result equals &&. With isCustom false the device changes but the cache and
                // backups do not.
                if (bSuccess & isCustom)
                {
                    var DpiParam = CurrentProfile.DpiParam;
                    if (null != DpiParam)
                    {
                        DpiParam.ActiveStage = activeStage;
                        DpiParam.LevelCount = dpiCount;
                        // The cache receives the caller's full list, not the truncated copy sent
                        // to the device.
                        DpiParam.CopyDpiList(dpiLlist);

                        // Only the DPI part of the backup is replaced. The disk copy is written
                        // from ObscProfiles at the selected index.
                        ObscProfileBackup[sel_profile_id].DpiParam = Clone(DpiParam);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Same truncation to dpiCount*2 entries as SetSensorDpi, done with a counter, but sent
        /// through SetDpiActive without the DPI dictionary.
        /// </summary>
        public bool SetDpiActive(byte profileId, byte activeStage, List<int> dpiLlist, int dpiCount,bool isCustom = true)
        {
            bool bSuccess = false;
            if (null != HidDevice)
            {
                List<int> _dpiList = new List<int>();
                int i = 0;
                foreach (int dpi in dpiLlist)
                {
                    if (i >= dpiCount * 2)
                    {
                        break;
                    }
                    _dpiList.Add(dpi);
                    i++;
                }

                bSuccess = HidDevice.SetDpiActive(profileId, SensorParam.Id, activeStage, _dpiList);
                if (bSuccess&isCustom)
                {
                    var DpiParam = CurrentProfile.DpiParam;
                    if (null != DpiParam)
                    {
                        DpiParam.ActiveStage = activeStage;
                        DpiParam.LevelCount = dpiCount;
                        DpiParam.CopyDpiList(dpiLlist);

                        ObscProfileBackup[sel_profile_id].DpiParam = Clone(DpiParam);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Changes one stage's DPI on the device, then both list entries of that stage in the
        /// cache.
        /// </summary>
        public bool SetStageDpiValue(byte profileId, byte activeStage, int dpiVale, bool isCustom = true)
        {
            bool bSuc = false;
            if (null != HidDevice)
            {
                bSuc = HidDevice.SetStageDpiValue(profileId, SensorParam.Id, activeStage,dpiVale, DpiDictionary);
                if (bSuc&isCustom)
                {
                    var DpiParam = CurrentProfile.DpiParam;
                    if (null != DpiParam)
                    {
                        // activeStage is one-based. Stage 3 writes indexes 4 and 5, and a stage of
                        // 0 or above LevelCount indexes outside the list and throws.
                        DpiParam.DpiValueList[(activeStage-1)*2] = DpiParam.DpiValueList[(activeStage - 1) * 2+1] = dpiVale;
                        ObscProfileBackup[sel_profile_id].DpiParam = Clone(DpiParam);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return bSuc;
        }

        /// <summary>
        /// Sets both speed and rate on the device, and caches them only when isCustom is true and
        /// the call succeeded.
        /// </summary>
        public bool SetReportrate(byte profileId, byte usb_speed, byte rate, bool isCustom = true)
        {
            bool bSuc = false;
            if (null != HidDevice)
            {
                bSuc = HidDevice.SetDevicePollingRate(profileId, usb_speed, rate);
                if (bSuc&isCustom)
                {
                    var DpiParam = CurrentProfile.DpiParam;
                    if (null != DpiParam)
                    {
                        DpiParam.Speed = usb_speed;
                        DpiParam.Rate = rate;
                        ObscProfileBackup[sel_profile_id].DpiParam = Clone(DpiParam);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return bSuc;
        }

        /// <summary>
        /// Sends a 5-byte key-data command whose second byte comes from the DPI. 800 gives
        /// 800/100*2-1 = 15, and 850 also gives 15 because the division is integer. A dpi under 100
        /// gives -1, which the byte cast wraps to 255. A dpi of 0 sends nothing and returns false.
        /// </summary>
        public virtual bool SetSensorDpiActive(byte profileId, int keyId, int dpi)
        {
            bool bSuc = false;
            if (dpi != 0)
            {
                byte headCount = (byte)(dpi / 100 * 2 - 1);
                byte[] bufferBtn = new byte[] { 0xA0, headCount, 0x00, 0x00, 0x00 };
                bSuc = HidDevice.SetKeyButtonData(profileId, keyId,bufferBtn);
            }
            return bSuc;
        }

        /// <summary>
        /// Updates only the cache and backups, with no device call. It returns false only when
        /// CurrentProfile has no DpiParam.
        /// </summary>
        public bool SaveSensorDpiParam(byte activeStage, List<int> dpiList, int dpiCount)
        {
            var DpiParam = CurrentProfile.DpiParam;
            bool bSuccess = (null != DpiParam);
            if (null != DpiParam)
            {
                DpiParam.ActiveStage = activeStage;
                DpiParam.LevelCount = dpiCount;
                DpiParam.CopyDpiList(dpiList);

                // CurrentProfileBackup receives a clone, so later edits to the live DpiParam do
                // not reach the backup.
                CurrentProfileBackup.DpiParam = Clone(DpiParam);
                BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            }
            return bSuccess;
        }

        /// <summary>
        /// Cache-only counterpart of SetReportrate. It returns false only when DpiParam is null.
        /// </summary>
        public bool SaveReportrateParam(byte usb_speed, byte rate)
        {
            var DpiParam = CurrentProfile.DpiParam;
            bool bSuccess = (null != DpiParam);
            if (null != DpiParam)
            {
                DpiParam.Speed = usb_speed;
                DpiParam.Rate = rate;

                CurrentProfileBackup.DpiParam = Clone(DpiParam);
                BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            }
            return bSuccess;
        }

        /// <summary>
        /// Resets the first cached profile whose ProfileId matches: defaults go to the device, then
        /// the cached copy takes the default functions and is saved to disk. It returns true even
        /// when no profile matches or a device write fails.
        /// </summary>
        public override bool ResetProfile(byte profileId)
        {
            for (int i = 0; i < ObscProfiles.Count; i++)
            {
                if (ObscProfiles[i].ProfileId == profileId)
                {
                    // The device calls take ProfileDefalut itself, so they address the slot named
                    // by ProfileDefalut's own ProfileId.
                    SetKeyButtonDefault(ProfileDefalut);
                    SetParamWithoutKeyButton(ProfileDefalut);

                    // CopyFunctionParam runs after the device writes, and the disk backup uses the
                    // list index i, not profileId.
                    ObscProfiles[i].CopyFunctionParam(ProfileDefalut);
                    BackupHarddiskProfile(i, ObscProfiles[i]);
                    break;
                }
            }
            return true;       
        }
    }
}
