/*
 * Reads mouse profiles from the HID device into ProfileBase objects, covering button assignments,
 * DPI stages, sensor switches, response time and DPI LED settings, and writes changes back to the
 * device. GetMemorryProfile(s) fetch a settings buffer and a button buffer, decode the buttons
 * through ParseButtonParam, then read the remaining fields from fixed offsets and a separate DPI
 * read. Button writes convert each assignment with TogranButtonToJm and send it to the device;
 * macros also get a header and body, and a macro whose package is missing falls back to the key's
 * default function. Most setters follow one order: device call first, then, on success, the
 * in-memory profile, the ObscProfileBackup entry and the disk backup through
 * BackupHarddiskProfile. GetFunctionParam and RefreshFunctionParam turn the selected profile into
 * the ObscKeyButtons and ObscFnKeyButtons display lists, and the label helpers map key ids to
 * positions and language strings.
 */
using LangLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace BelteTor
{
    /// <summary>
    /// Abstract base for mouse devices. A subclass must supply InitButtonLabelPosition and can
    /// override the virtual tables (DpiDictionary, ButtonKeyIdArray, DictHighSpeed, DictFullSpeed)
    /// to match its hardware. State such as KeyButtonCount and KeyButtonIdList is rewritten by
    /// every profile read, so it always reflects the most recently read profile.
    /// </summary>
    public abstract class JmMouse : JmDevice, IMouse
    {
        /// <summary>
        /// Number of buttons in the last profile read. Each GetMemorryProfile(s) call sets it,
        /// together with KeyButtonIdList, from profile.ButtonsParam.Count.
        /// </summary>
        private uint _keyButtonCount = 0;
        /// <summary>
        /// Exposed through IsTemporaryDpi, which carries XmlIgnore, so XmlSerializer leaves this
        /// queue out of any XML produced for this object.
        /// </summary>
        private Queue<bool> _isTemporaryDpi = new Queue<bool>();
        /// <summary>
        /// Starts with 256 slots, one per possible byte key id. Each profile read replaces it with
        /// an array exactly KeyButtonCount long that holds each button's KeyId in list order; ids
        /// are narrowed to a byte, so ids above 255 wrap.
        /// </summary>
        private byte[] _keyButtonIdList = new byte[256];
        [XmlIgnore]
        public Queue<bool> IsTemporaryDpi { get => _isTemporaryDpi; set => _isTemporaryDpi = value; }
        /// <summary>
        /// This array and _isPressed both hold 256 entries, so any byte key id can index them
        /// directly without a range check.
        /// </summary>
        private bool[] _keyFnState = new bool[256];
        private bool[] _isPressed = new bool[256];
        public Dictionary<byte, int> Sensor_3311_Dpi;
        /// <summary>
        /// Sensor capabilities used throughout the class. IsSeparetXY picks how DPI stage bytes are
        /// decoded and sent, IsSupportSensorAdjust gates the ripple, angle-snapping, motion-sync
        /// and LP-mode fields, and Id is passed to the sensor HID calls. GetHardWare refreshes
        /// IsSupportLifted and IsSupportSensorAdjust through GetSensorAttribute.
        /// </summary>
        private SensorParameter _sensorParam = new SensorParameter();
        /// <summary>
        /// Default table returned by DictFullSpeed. Each value equals 1000 divided by its key: 1
        /// gives 1000, 2 gives 500 and 8 gives 125.
        /// </summary>
        private Dictionary<int, int> _dictFullSpeed = new Dictionary<int, int>
        {
            {1,1000 }, {2,500 }, {4,250 }, {8,125 }
        };
        /// <summary>
        /// Empty until a subclass fills it, normally in InitButtonLabelPosition, which GetHardWare
        /// calls first. While it is empty, GetButtonLableParam returns labels that carry only the
        /// KeyId.
        /// </summary>
        protected ButtonLablePosition[] LabelPositions = new ButtonLablePosition[0];

        /// <summary>
        /// Holds one region id, so GetHardWare builds a single TgLedRegion. LedRegionType and
        /// RegionNameLangId are indexed by the same loop counter, so each needs at least as many
        /// entries as this array.
        /// </summary>
        private byte[] _regionIds = new byte[] { 0X01 };
        /// <summary>
        /// Effect list given to each LED region. GetHardWare wraps it in a new List&lt;byte&gt; per
        /// region, so changing one region's list leaves this array and the other regions untouched.
        /// </summary>
        private byte[] _ledEffects = new byte[] { 0, 5, 1, 2, 3 };

        /// <summary>
        /// Constructor without a device object. It only sets the device type; unlike the other
        /// constructor, it neither adjusts picture sizes nor calls Initialize.
        /// </summary>
        public JmMouse(ushort vid, ushort pid)
            : base(vid, pid)
        {
            this.DevType = DeviceType.Mouse;
        }

        /// <summary>
        /// Constructor used with a device object. It runs after the JmDevice constructor, so
        /// IsSupportLed and the other base state are already available here.
        /// </summary>
        public JmMouse(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            this.DevType = DeviceType.Mouse;
            if (IsSupportLed)
            {
                // Only LED-capable mice get the 450 side and front picture sizes; other mice keep
                // whatever the base set.
                PicWidthSide = PicHeightSide = PicHeightFront = PicWidthFront = 450;
            }
            // Initialize is virtual and is called from this constructor, so a subclass override
            // runs before the subclass's own constructor body. The subclass's field initializers
            // have already run at that point, but anything its constructor body sets is not yet
            // available inside the override.
            Initialize();
        }
        #region unclassified
        /// <summary>
        /// Hook for subclasses; the base version does nothing.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        public uint KeyButtonCount { get => _keyButtonCount; set => _keyButtonCount = value; }
        /// <summary>
        /// The setter replaces the whole array, and every profile read replaces it again with one
        /// entry per button.
        /// </summary>
        public byte[] KeyButtonIdList { get => _keyButtonIdList; set => _keyButtonIdList = value; }
        public bool[] KeyFnState { get => _keyFnState; set => _keyFnState = value; }
        public bool[] IsPressed { get => _isPressed; set => _isPressed = value; }
        public SensorParameter SensorParam { get => _sensorParam; set => _sensorParam = value; }
        /// <summary>
        /// Subclasses fill LabelPositions here. GetHardWare calls this before anything else, so the
        /// positions are ready before labels are built.
        /// </summary>
        protected abstract void InitButtonLabelPosition();

        /// <summary>
        /// Virtual so a subclass can return its own table. The base returns the _dictFullSpeed
        /// instance itself, so a caller that edits the returned dictionary changes the table for
        /// this device.
        /// </summary>
        public virtual Dictionary<int, int> DictFullSpeed { get { return _dictFullSpeed; } }

        /// <summary>
        /// Getter-only auto-property with no initializer, so the base returns null. A subclass that
        /// needs a high-speed table must override it.
        /// </summary>
        public virtual Dictionary<int, int> DictHighSpeed { get;  }
        /// <summary>
        /// Copies a button's display fields into labelParam. GetButtonLableParam calls it after
        /// matching a label position, then adds the position data and the disable rule for keys 8
        /// and 9.
        /// </summary>
        public void SetLabelParam(KeyButtonParamBase btnParam, ref ButtonLabelParam labelParam)
        {
            labelParam.ImgNormal = btnParam.ImgNormal;
            // The turbo marker is shown for the four turbo function ids. Any other function gets
            // Visibility.Hidden, which in WPF keeps the element's layout space instead of
            // collapsing it.
            labelParam.ShowTurbo = ((btnParam.FunctionId == (byte)FunctionIndex.TurboButton) || (btnParam.FunctionId == (byte)FunctionIndex.TurboCursor)
                                || (btnParam.FunctionId == (byte)FunctionIndex.TurboKey) || (btnParam.FunctionId == (byte)FunctionIndex.TurboWheel))
                                ? Visibility.Visible : Visibility.Hidden;
            // Both tooltips are fetched from the language table on each call, so they follow a
            // language change the next time labels are built.
            labelParam.ToolTipUnstorability = GetLanguageString((int)LangKey.ButtonHelperLongPressMacrosTip);
            labelParam.ToolTipTurbo = GetLanguageString((int)LangKey.ButtonHelperLongPressTip);
            labelParam.KeyId = btnParam.KeyId;
            labelParam.IsEnabled = btnParam.IsEnabled;
            labelParam.Content = btnParam.Name;
            labelParam.IsCustom = btnParam.IsCustom;
        }
        #endregion

        /// <summary>
        /// Returns the array itself, so a caller that changes its contents changes the region ids
        /// GetHardWare uses.
        /// </summary>
        public byte[] RegionIds
        {
            get { return _regionIds; }
        }

        public byte[] LedEffects
        {
            get
            {
                return _ledEffects;
            }
        }
        /// <summary>
        /// Virtual limit with a default of 50; a subclass can override it for other hardware.
        /// </summary>
        public virtual int MaxStarlitCount
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// Maps the raw stage code read from the device to a DPI value. The read paths build the
        /// code from the stored stage bytes and look it up here; a code not in the table becomes
        /// 100. The table is also passed to HidDevice.SetSensorDpiConfig and SetStageDpiValue when
        /// stages are written. Example: code 21 reads back as 800.
        /// </summary>
        private Dictionary<int, int> _dpiDictionary = new Dictionary<int, int>()
        {
        { 3, 100    }, { 5, 200    }, { 8, 300    }, { 11, 400    }, { 13, 500    }, { 16, 600    }, { 18, 700    },
        { 21, 800   }, { 23, 900   }, { 26, 1000  }, { 29, 1100   }, { 31, 1200   }, { 34, 1300   }, { 37, 1400   },
        { 39, 1500  }, { 42, 1600  }, { 45, 1700  }, { 47, 1800   }, { 50, 1900   }, { 52, 2000   }, { 55, 2100   },
        { 58, 2200  }, { 60, 2300  }, { 63, 2400  }, { 66, 2500   }, { 68, 2600   }, { 71, 2700   }, { 74, 2800   },
        { 76, 2900  }, { 79, 3000  }, { 82, 3100  }, { 84, 3200   }, { 87, 3300   }, { 89, 3400   }, { 92, 3500   },
        { 95, 3600  }, { 97, 3700  }, { 100, 3800 }, { 103, 3900  }, { 105, 4000  },

        { 4407, 4200  }, { 4410, 4400  }, { 4412, 4600  }, { 4415, 4800   }, { 4418, 5000   }, { 4420, 5200   }, { 4423, 5400   },
        { 4426, 5600  }, { 4428, 5800  }, { 4431, 6000  }, { 4434, 6200   }, { 4436, 6400   }, { 4439, 6600   }, { 4441, 6800   },
        { 4444, 7000  }, { 4447, 7200  }, { 4449, 7400  }, { 4452, 7600   }, { 4455, 7800   }, { 4457, 8000   }
        };
        /// <summary>
        /// Virtual so a subclass with another sensor can supply its own code-to-DPI table. Every
        /// lookup and DPI write in this class goes through this property, not the field.
        /// </summary>
        public virtual Dictionary<int, int> DpiDictionary { get { return _dpiDictionary; } }
        /// <summary>
        /// Pairs of key id and language-string id used by GetKeyString; SetKeyString replaces
        /// entries in place. Several key ids share a language id. Ids 20 to 31, and any id above
        /// 39, have no entry, so GetKeyString falls back to the Button_left text for them.
        /// </summary>
        private ButtonIdString[] _standarButtonLanguageIds = new ButtonIdString[]
        {
             new ButtonIdString(0, 171),
             new ButtonIdString(1, 267),
             new ButtonIdString(2, 268),
             new ButtonIdString(3, 269),
             new ButtonIdString(4, 661),
             new ButtonIdString(5, 660),
             new ButtonIdString(6, 661),
             new ButtonIdString(7, 660),
             new ButtonIdString(8, 206),
             new ButtonIdString(9, 205),
             new ButtonIdString(10, 273),
             new ButtonIdString(11, 274),
             new ButtonIdString(12, 275),
             new ButtonIdString(13, 276),
             new ButtonIdString(14, 172),
             new ButtonIdString(15, 211),
             new ButtonIdString(16, 213),
             new ButtonIdString(17, 214),
             new ButtonIdString(18, 215),
             new ButtonIdString(19, 216),
             new ButtonIdString(32, 171),
             new ButtonIdString(33, 171),
             new ButtonIdString(34, 171),
             new ButtonIdString(35, 171),
             new ButtonIdString(36, 171),
             new ButtonIdString(37, 171),
             new ButtonIdString(38, 171),
             new ButtonIdString(39, 171),
        };
        /// <summary>
        /// Getter-only auto-property with no initializer, so it is null in the base. GetKeyIndex
        /// reads its Length and throws NullReferenceException unless a subclass overrides it.
        /// </summary>
        public virtual ButtonKeyIndex[] ButtonKeyIdArray { get; }
        /// <summary>
        /// 获取按键的索引
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public int GetKeyIndex(int keyId)
        {
            // Linear search that returns the position of the first entry whose KeyId matches, or
            // -1 when none does. The result is an index into ButtonKeyIdArray, not a key id.
            int id = -1;
            for (int i = 0; i < ButtonKeyIdArray.Length; i++)
            {
                if (ButtonKeyIdArray[i].KeyId == keyId)
                {
                    id = i;
                    break;
                }
            }
            return id;
        }

        /// <summary>
        /// The base mapping knows no HID values and returns -1 for every input; a subclass can
        /// override it to translate values into key ids.
        /// </summary>
        public virtual int HidValueToKeyId(int value)
        {
            return -1;
        }
        #region group get   
        /// <summary>
        /// Builds a collection with one profile. Both GetBuffer(0, 192) and GetBuffer(MAX_REGION,
        /// 746) must succeed, otherwise memProfiles comes back empty. Once they have, a failed DPI
        /// read only leaves the DPI fields at their CreateProfile defaults, and the profile is
        /// still added.
        /// </summary>
        public override void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            Byte[] data;
            Byte[] paramData = new Byte[0];
            // macroData stays empty and is passed through ParseButtonParam to JmButtonToTogran as
            // is.
            Byte[] macroData = new Byte[0];

            memProfiles = new ObservableCollection<ProfileBase>();
            // This settings buffer feeds the button decoding as well as the lift-off distance,
            // sensor switches, response time and DPI LED fields read further down.
            bool b = HidDevice.GetBuffer(0, 192, out data);
            if (b)
            {
                // The button buffer is requested only when the settings read succeeded, so a
                // failure there skips every later step.
                b = HidDevice.GetBuffer(MAX_REGION, 746, out paramData);
            }
            if (b)
            {
                // The single profile is created with id 0, hardware profile 1 and the name
                // "Profile 0", and is marked custom.
                ProfileBase profile = CreateProfile(0, 1, "Profile 0", true);
                // KeyButtonIdList is rebuilt from the new profile before ParseButtonParam runs, so
                // it lists the key ids in the profile's button order.
                KeyButtonCount = (uint)profile.ButtonsParam.Count;
                KeyButtonIdList = new byte[KeyButtonCount];
                for (int i = 0; i < KeyButtonCount; i++)
                {
                    KeyButtonIdList[i] = (byte)profile.ButtonsParam[i].KeyId;
                }
                // The names shift at this call: the local data (settings buffer) becomes
                // ParseButtonParam's paramData, and the local paramData (button buffer) becomes
                // its keyData.
                ParseButtonParam(data, paramData, macroData, ref profile);
                if (IsSupportDpi)
                {
                    // The loop's stage count comes from the default profile, not from the device.
                    // The device's own level count, read into byte 2 below, is stored but does not
                    // limit how many stages are decoded.
                    int dpiStaes = ProfileDefalut.DpiParam.LevelCount;
                    Byte[] dateDpi;
                    b = HidDevice.GetBuffer(0, 11, out dateDpi);
                    if (b)
                    {
                        // The device stores the active stage 0-based. Adding 1 makes it 1-based,
                        // as SetStageDpiValue expects, so a stored 0 becomes stage 1.
                        profile.DpiParam.ActiveStage = (byte)(dateDpi[4] + 1);
                        profile.DpiParam.LevelCount = dateDpi[2];
                        profile.DpiParam.Rate = dateDpi[0];
                        // The requested length is 12 plus four bytes per stage; with 6 stages that
                        // is 12 + 6 * 4 = 36. Every index read in the loop, up to (stages - 1) * 4
                        // + 2, stays inside that length.
                        int resolutionSize = 12 + dpiStaes * 4;
                        Byte[] dateResolutionData;
                        b = HidDevice.GetBuffer(12, resolutionSize, out dateResolutionData);
                        if (b)
                        {
                            // The list is cleared only after the resolution read succeeds. A
                            // failed read therefore keeps the default list, while a successful one
                            // replaces it with exactly two entries per stage, X then Y.
                            profile.DpiParam.DpiValueList.Clear();
                            for (int i = 0; i < dpiStaes; i++)
                            {
                                // With separate X/Y, stage byte 0 is the low byte of the X code
                                // and stage byte 1 the low byte of the Y code, and both use stage
                                // byte 2 as the high byte. If either code is missing from
                                // DpiDictionary, the stage gets 100 for both axes.
                                if (SensorParam.IsSeparetXY)
                                {
                                    int dpiXType = ((dateResolutionData[i * 4]) | ((dateResolutionData[i * 4+2]) << 8));
                                    int dpiYType = ((dateResolutionData[i * 4 + 1]) | ((dateResolutionData[i * 4 + 2]) << 8));
                                    if (DpiDictionary.TryGetValue(dpiXType, out int valueX) && DpiDictionary.TryGetValue(dpiYType, out int valueY))
                                    {
                                        profile.DpiParam.DpiValueList.Add(valueX);
                                        profile.DpiParam.DpiValueList.Add(valueY);
                                    }
                                    else
                                    {
                                        profile.DpiParam.DpiValueList.Add(100);
                                        profile.DpiParam.DpiValueList.Add(100);
                                    }
                                }
                                else
                                {
                                    // With shared X/Y, the code is stage byte 1 | stage byte 2 <<
                                    // 8, and the DPI found for it is added twice to keep the X,Y
                                    // pair layout. Example: stage bytes [?, 21, 0, ?] give code
                                    // 21, which maps to 800 and is stored as 800, 800.
                                    int dpiType = ((dateResolutionData[i * 4 + 1]) | ((dateResolutionData[i * 4 + 2]) << 8));
                                    if (DpiDictionary.TryGetValue(dpiType, out int value))
                                    {
                                        profile.DpiParam.DpiValueList.Add(value);
                                        profile.DpiParam.DpiValueList.Add(value);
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
                }
                if (IsSupportLed)
                {
                    // LED parameters come from LedInterface, keyed by the profile's ProfileId, not
                    // from the settings buffer.
                    LedInterface.GetLedParam(this, profile.ProfileId, ref profile.LedParams);
                }
                if (IsSupportLifted)
                {
                    // Settings byte 10 holds the lift-off distance. It is read only when the
                    // device reports lift-off support.
                    profile.DpiParam.SensorParam.LiftedDistance = data[10];
                }
                if (SensorParam.IsSupportSensorAdjust)
                {
                    // The sensor switches count as on when their byte is non-zero (bytes 177, 175
                    // and 171). LP mode is the reverse: it is on when byte 185 is 0.
                    profile.DpiParam.SensorParam.IsRippleControlOn = data[177] != 0;
                    profile.DpiParam.SensorParam.IsAngleSnappingOn = data[175] != 0;
                    profile.DpiParam.SensorParam.IsMotionSyncOn = data[171] != 0;
                    profile.DpiParam.SensorParam.IsLpMode = data[185] == 0;
                }
                if (IsSupportResponseTime)
                {
                    // The response time is taken raw from settings byte 169.
                    profile.KeyResponseTime = data[169];
                }
                if (IsSupportDpiLed)
                {
                    // DPI LED effect: byte 82 equal to 0 gives effect 0. Byte 82 equal to 1 gives
                    // effect 1 when byte 76 is 0, and effect 2 otherwise. Any other value of byte
                    // 82 leaves the effect at its CreateProfile default.
                    if (data[82] == 0)
                    {
                        profile.DpiParam.DpiLed.Effect = 0;
                    }
                    else if (data[82] == 1)
                    {
                        if (data[76] == 0)
                        {
                            profile.DpiParam.DpiLed.Effect = 1;
                        }
                        else if (data[82] == 1)
                        {
                            profile.DpiParam.DpiLed.Effect = 2;
                        }
                    }
                    // Speed and brightness are copied from bytes 80 and 78 whatever the effect
                    // byte holds.
                    profile.DpiParam.DpiLed.Speed = data[80];
                    profile.DpiParam.DpiLed.Brightness = data[78];
                }
                // Reached only when both initial buffer reads succeeded.
                memProfiles.Add(profile);
            }
        }

        /// <summary>
        /// Reads one profile the same way as GetMemorryProfiles but hands it back through profile
        /// and reports success. The profile is created before any read, so the out value is set
        /// even when the device read fails. The return value is the result of the last read
        /// attempted, so a failed DPI read makes it false even though the buttons and other fields
        /// were filled.
        /// </summary>
        public override bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            // Ids below MAX_MEMORY_PROFILE map to hardware profiles 1, 2, 3 and so on: selId 0
            // gives 1 and selId 2 gives 3. Any higher id is treated as non-custom and uses
            // hardware profile 1.
            bool isCustom = selId < MAX_MEMORY_PROFILE;
            byte hardwareProfileId = (byte)(isCustom ? selId + 1 : 1);
            profile = CreateProfile(selId, hardwareProfileId, string.Format("Profile {0}", selId), isCustom);
            Byte[] data;
            Byte[] paramData = new Byte[0];
            Byte[] macroData = new Byte[0];
            // This overload does not switch the device to hardwareProfileId before reading, unlike
            // the overload that takes curMemorryId.
            bool b = HidDevice.GetBuffer(0, 192, out data);
            if (b)
            {
                b = HidDevice.GetBuffer(MAX_REGION, 746, out paramData);
            }
            if (b)
            {
                KeyButtonCount = (uint)profile.ButtonsParam.Count;
                KeyButtonIdList = new byte[KeyButtonCount];
                for (int i = 0; i < KeyButtonCount; i++)
                {
                    KeyButtonIdList[i] = (byte)profile.ButtonsParam[i].KeyId;
                }
                ParseButtonParam(data, paramData, macroData, ref profile);
                if (IsSupportDpi)
                {
                    // Stage decoding repeats GetMemorryProfiles: the loop count comes from
                    // ProfileDefalut, each stage adds two list entries, and unknown codes become
                    // 100.
                    int dpiStaes = ProfileDefalut.DpiParam.LevelCount;
                    Byte[] dateDpi;
                    b = HidDevice.GetBuffer(0, 11, out dateDpi);
                    if (b)
                    {
                        profile.DpiParam.ActiveStage = (byte)(dateDpi[4] + 1);
                        profile.DpiParam.LevelCount = dateDpi[2];
                        profile.DpiParam.Rate = dateDpi[0];
                        int resolutionSize = 12 + dpiStaes * 4;
                        Byte[] dateResolutionData;
                        b = HidDevice.GetBuffer(12, resolutionSize, out dateResolutionData);
                        if (b)
                        {
                            profile.DpiParam.DpiValueList.Clear();
                            for (int i = 0; i < dpiStaes; i++)
                            {
                                if (SensorParam.IsSeparetXY)
                                {
                                    int dpiXType = ((dateResolutionData[i * 4]) | ((dateResolutionData[i * 4 + 2]) << 8));
                                    int dpiYType = ((dateResolutionData[i * 4 + 1]) | ((dateResolutionData[i * 4 + 2]) << 8));
                                    if (DpiDictionary.TryGetValue(dpiXType, out int valueX) && DpiDictionary.TryGetValue(dpiYType, out int valueY))
                                    {
                                        profile.DpiParam.DpiValueList.Add(valueX);
                                        profile.DpiParam.DpiValueList.Add(valueY);
                                    }
                                    else
                                    {
                                        profile.DpiParam.DpiValueList.Add(100);
                                        profile.DpiParam.DpiValueList.Add(100);
                                    }
                                }
                                else
                                {
                                    int dpiType = ((dateResolutionData[i * 4 + 1]) | ((dateResolutionData[i * 4 + 2]) << 8));
                                    if (DpiDictionary.TryGetValue(dpiType, out int value))
                                    {
                                        profile.DpiParam.DpiValueList.Add(value);
                                        profile.DpiParam.DpiValueList.Add(value);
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
                }
                if (IsSupportLed)
                {
                    LedInterface.GetLedParam(this, profile.ProfileId, ref profile.LedParams);
                }
                if (IsSupportLifted)
                {
                    profile.DpiParam.SensorParam.LiftedDistance = data[10];
                }
                if (SensorParam.IsSupportSensorAdjust)
                {
                    profile.DpiParam.SensorParam.IsRippleControlOn = data[177] != 0;
                    profile.DpiParam.SensorParam.IsAngleSnappingOn = data[175] != 0;
                    profile.DpiParam.SensorParam.IsMotionSyncOn = data[171] != 0;
                    profile.DpiParam.SensorParam.IsLpMode = data[185] == 0;
                }
                if (IsSupportResponseTime)
                {
                    profile.KeyResponseTime = data[169];
                }
                if (IsSupportDpiLed)
                {
                    // Same effect decoding from bytes 82 and 76 as in GetMemorryProfiles.
                    if (data[82] == 0)
                    {
                        profile.DpiParam.DpiLed.Effect = 0;
                    }
                    else if (data[82] == 1)
                    {
                        if (data[76] == 0)
                        {
                            profile.DpiParam.DpiLed.Effect = 1;
                        }
                        else if (data[82] == 1)
                        {
                            profile.DpiParam.DpiLed.Effect = 2;
                        }
                    }
                    profile.DpiParam.DpiLed.Speed = data[80];
                    profile.DpiParam.DpiLed.Brightness = data[78];
                }
            }
            return b;
        }
        /// <summary>
        /// Overload that first makes hardwareProfileId the device's active profile when it differs
        /// from curMemorryId, then reads in the same way as the other overload. The first GetBuffer
        /// result replaces the SetProfileActive outcome in b, so only the reads decide the return
        /// value.
        /// </summary>
        public override bool GetMemorryProfile(int selId, byte curMemorryId, out ProfileBase profile)
        {
            bool isCustom = selId < MAX_MEMORY_PROFILE;
            byte hardwareProfileId = (byte)(isCustom ? selId + 1 : 1);

            //固件基于性能考虑, 不轮询是否需要切换帐户, 需要APP在读取帐户基础数据前主动下发才能切换帐户。
            bool b = false;
            // The switch is skipped when the requested hardware profile is already the current
            // one.
            if (hardwareProfileId != curMemorryId)
            {
                b = HidDevice.SetProfileActive(hardwareProfileId); 
            }
            profile = CreateProfile(selId, hardwareProfileId, string.Format("Profile {0}", selId), isCustom);

            Byte[] data;
            Byte[] paramData = new Byte[0];
            Byte[] macroData = new Byte[0];
            b = HidDevice.GetBuffer(0, 192, out data);
            if (b)
            {
                b = HidDevice.GetBuffer(MAX_REGION, 746, out paramData);
            }
            if (b)
            {
                KeyButtonCount = (uint)profile.ButtonsParam.Count;
                KeyButtonIdList = new byte[KeyButtonCount];
                for (int i = 0; i < KeyButtonCount; i++)
                {
                    KeyButtonIdList[i] = (byte)profile.ButtonsParam[i].KeyId;
                }
                ParseButtonParam(data, paramData, macroData, ref profile);
                if (IsSupportDpi)
                {
                    // The stage count comes from ProfileDefalut here as well, so every read path
                    // decodes the same number of stages.
                    int dpiStaes = ProfileDefalut.DpiParam.LevelCount;
                    Byte[] dateDpi;
                    b = HidDevice.GetBuffer(0, 11, out dateDpi);
                    if (b)
                    {
                        profile.DpiParam.ActiveStage = (byte)(dateDpi[4] + 1);
                        profile.DpiParam.LevelCount = dateDpi[2];
                        profile.DpiParam.Rate = dateDpi[0];
                        int resolutionSize = 12 + dpiStaes * 4;
                        Byte[] dateResolutionData;
                        b = HidDevice.GetBuffer(12, resolutionSize, out dateResolutionData);
                        if (b)
                        {
                            profile.DpiParam.DpiValueList.Clear();
                            for (int i = 0; i < dpiStaes; i++)
                            {
                                if (SensorParam.IsSeparetXY)
                                {
                                    int dpiXType = ((dateResolutionData[i * 4]) | ((dateResolutionData[i * 4 + 2]) << 8));
                                    int dpiYType = ((dateResolutionData[i * 4 + 1]) | ((dateResolutionData[i * 4 + 2]) << 8));
                                    if (DpiDictionary.TryGetValue(dpiXType, out int valueX) && DpiDictionary.TryGetValue(dpiYType, out int valueY))
                                    {
                                        profile.DpiParam.DpiValueList.Add(valueX);
                                        profile.DpiParam.DpiValueList.Add(valueY);
                                    }
                                    else
                                    {
                                        profile.DpiParam.DpiValueList.Add(100);
                                        profile.DpiParam.DpiValueList.Add(100);
                                    }
                                }
                                else
                                {
                                    int dpiType = ((dateResolutionData[i * 4 + 1]) | ((dateResolutionData[i * 4 + 2]) << 8));
                                    if (DpiDictionary.TryGetValue(dpiType, out int value))
                                    {
                                        profile.DpiParam.DpiValueList.Add(value);
                                        profile.DpiParam.DpiValueList.Add(value);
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
                }
                if (IsSupportLed)
                {
                    LedInterface.GetLedParam(this, profile.ProfileId, ref profile.LedParams);
                }
                if (IsSupportLifted)
                {
                    profile.DpiParam.SensorParam.LiftedDistance = data[10];
                }
                if (SensorParam.IsSupportSensorAdjust)
                {
                    profile.DpiParam.SensorParam.IsRippleControlOn = data[177] != 0;
                    profile.DpiParam.SensorParam.IsAngleSnappingOn = data[175] != 0;
                    profile.DpiParam.SensorParam.IsMotionSyncOn = data[171] != 0;
                    profile.DpiParam.SensorParam.IsLpMode = data[185] == 0;
                }
                if (IsSupportResponseTime)
                {
                    profile.KeyResponseTime = data[169];
                }
                if (IsSupportDpiLed)
                {
                    if (data[82] == 0)
                    {
                        profile.DpiParam.DpiLed.Effect = 0;
                    }
                    else if (data[82] == 1)
                    {
                        if (data[76] == 0)
                        {
                            profile.DpiParam.DpiLed.Effect = 1;
                        }
                        else if (data[82] == 1)
                        {
                            profile.DpiParam.DpiLed.Effect = 2;
                        }
                    }
                    profile.DpiParam.DpiLed.Speed = data[80];
                    profile.DpiParam.DpiLed.Brightness = data[78];
                }
            }
            return b;
        }
        private Dictionary<byte, int> Get_Sensor_3311_Dpi()
        {
            return new Dictionary<byte, int>();
        }
        #endregion
        #region group set
        /// <summary>
        /// Rebuilds the buttons of profile from the device buffers. For each entry except key ids
        /// 10 and 11, the key id is corrected for the device and decoded into a function id and
        /// data by JmButtonToTogran. The list slot is then replaced with the Clone result of a new
        /// parameter that keeps the original KeyId. Keys 10 and 11 keep whatever CreateProfile gave
        /// them.
        /// </summary>
        public void ParseButtonParam(byte[] paramData, byte[] keyData, byte[] macroData, ref ProfileBase profile)
        {
            int n = profile.ButtonsParam.Count;
            for (int i = 0; i < n; i++)
            {
                if (profile.ButtonsParam[i].KeyId != 10 && profile.ButtonsParam[i].KeyId != 11)
                {
                    // CorrectKeyId's result is used only for decoding; the stored parameter keeps
                    // the profile's own KeyId.
                    int keyId = CorrectKeyId(profile.ButtonsParam[i].KeyId);
                    byte functionId;
                    byte[] data;
                    JmButtonToTogran(keyId, paramData, keyData, macroData, out functionId, out data);
                    ProfileKeyButtonParam param = new ProfileKeyButtonParam(profile.ButtonsParam[i].KeyId, functionId, data);
                    profile.ButtonsParam[i] = this.Clone(param);
                }
            }
        }

        /// <summary>
        /// Sets up hardware-dependent state in a fixed order: label positions, then one LED region
        /// per RegionIds entry on LED devices, then the sensor capability flags for DPI-capable
        /// mice, then long-distance mode for wireless mice. It returns true whatever these steps
        /// report.
        /// </summary>
        public override bool GetHardWare()
        {
            InitButtonLabelPosition();

            if (IsLedDevice)
            {
                int regionCount = RegionIds.Length;
                // RegionList is cleared first, so calling GetHardWare again rebuilds the regions
                // instead of appending duplicates.
                RegionList.Clear();

                for (int i = 0; i < regionCount; i++)
                {
                    TgLedRegion region = new TgLedRegion();
                    region.LedId = RegionIds[i];
                    // region.ID is the position in RegionIds, while LedId is the region id taken
                    // from RegionIds.
                    region.ID = i;
                    region.LedType = LedRegionType[i];
                    region.NameId = RegionNameLangId[i];
                    region.EffectList = new List<byte>(LedEffects);
                    RegionList.Add(region);
                }
            }

            if (IsSupportDpi)
            {
                // Fills SensorParam's lift-off and sensor-adjust flags by reference. The base
                // GetSensorAttribute sets both to false, so these features stay off unless a
                // subclass overrides it.
                GetSensorAttribute(ref SensorParam.IsSupportLifted, ref SensorParam.IsSupportSensorAdjust);
            }
            // with wireless functions
            if (this is IWireless)
            {
                bool islongcondition=false;
                // The flag returned by GetLongDistanceMode is stored in IsSupprotLongDistanceMode.
                // islongcondition is passed by reference but its value is not kept here.
                IsSupprotLongDistanceMode= GetLongDistanceMode(0, ref islongcondition);
            }

            return true;
        }


        /// <summary>
        /// Default capability report: neither lift-off nor sensor adjustment. A subclass must
        /// override this to turn on the matching read and write sections.
        /// </summary>
        protected virtual void GetSensorAttribute(ref bool isSupportLifted, ref bool isSupportSensorFeature)
        {
            isSupportLifted = isSupportSensorFeature = false;
        }
        #endregion

        #region group function project

        /// <summary>
        /// Rebuilds the two display lists from the selected profile: ObscKeyButtons from
        /// ButtonsParam and ObscFnKeyButtons from FnButtonsParam. Each entry is flagged as edited
        /// when it differs from the default at the same index, and its display name depends on its
        /// function type. A final pass links base-layer vendor-key buttons to their Fn-layer
        /// counterparts, so ObscFnKeyButtons must have at least as many entries as ObscKeyButtons.
        /// </summary>
        public void GetFunctionParam()
        {
            ObscKeyButtons.Clear();
            List<ProfileKeyButtonParam> keyButtons = ObscProfiles[sel_profile_id].ButtonsParam;
            int index = 0;

            foreach (ProfileKeyButtonParam buttonParam in keyButtons)
            {
                CommonMouseButtonParam param = null;
                bool isEdited;

                // isEdited compares by list position, so the default profile's buttons must be in
                // the same order as the selected profile's.
                isEdited = !buttonParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, false));
                param = new CommonMouseButtonParam(index, buttonParam.KeyId,
                    buttonParam.FunctionId, buttonParam.Data, this, isEdited, false);

                // A profile-switch button takes its label from the matching profile info; with no
                // match it gets the generic group text.
                if ((byte)FunctionIndex.ProfileN == buttonParam.FunctionId)
                {
                    bool foundProfile = false;
                    // When Data[0] is 0x00, Data[1] is compared with info.ID and the loop does not
                    // break, so with several matches the last one names the button. Otherwise
                    // Data[0] is compared with info.ProfileId and the loop stops at the first
                    // match.
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (buttonParam.Data[0] == 0x00)	//当字节0为0x00时，表示切换组别，需要使用严格匹配
                        {
                            if (buttonParam.Data[1] == info.ID)
                            {
                                param.Name = param.Context = info.Name;
                                foundProfile = true;
                            }
                        }
                        else
                        {
                            if (buttonParam.Data[0] == info.ProfileId)
                            {
                                param.Name = param.Context = info.Name;
                                foundProfile = true; break;
                            }
                        }
                    }
                    if (!foundProfile)
                    {
                        param.Name = param.Context = Language.GetText(LangKey.Group);
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 <= buttonParam.FunctionId && (byte)FunctionIndex.MacroType4 >= buttonParam.FunctionId)
                {
                    // Macro buttons show the stored macro name. string.Format with "{0}" turns a
                    // null name into an empty string instead of null.
                    param.Name = string.Format("{0}", buttonParam.Name);
                }
                else if ((byte)FunctionIndex.Program == buttonParam.FunctionId)
                {
                    param.Context = string.Format("{0}", buttonParam.Context);
                    param.Name = buttonParam.Name;
                }
                else if ((byte)FunctionIndex.Website == buttonParam.FunctionId)
                {
                    // Website buttons use their Context text as both name and context.
                    param.Name = param.Context = string.Format("{0}", buttonParam.Context);
                }
                else if ((byte)FunctionIndex.Text == buttonParam.FunctionId)
                {
                    param.Context = string.Format("{0}", buttonParam.Context);
                    param.Name = string.Format("{0}", buttonParam.Name);
                }

                ObscKeyButtons.Add(param);
                index++;
            }

            ObscFnKeyButtons.Clear();
            List<ProfileKeyButtonParam> fnKeyButtons = ObscProfiles[sel_profile_id].FnButtonsParam;
            index = 0;
            foreach (ProfileKeyButtonParam buttonParam in fnKeyButtons)
            {
                // Fn-layer entries are compared with the Fn-layer default, selected by the true
                // argument.
                bool isEdited = !buttonParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, true));
                CommonMouseButtonParam param = null;

                param = new CommonMouseButtonParam(index, buttonParam.KeyId,
                 buttonParam.FunctionId, buttonParam.Data, this, isEdited, true);

                if ((byte)FunctionIndex.ProfileN == buttonParam.FunctionId)
                {
                    bool foundProfile = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (buttonParam.Data[0] == 0x00)	//当字节0为0x00时，表示切换组别，需要使用严格匹配
                        {
                            if (buttonParam.Data[1] == info.ID)
                            {
                                param.Name = param.Context = info.Name;
                                foundProfile = true;
                            }
                        }
                        else
                        {
                            if (buttonParam.Data[0] == info.ProfileId)
                            {
                                param.Name = param.Context = info.Name;
                                foundProfile = true; break;
                            }
                        }
                    }
                    if (!foundProfile)
                    {
                        param.Name = param.Context = Language.GetText(LangKey.Group);
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 <= buttonParam.FunctionId && (byte)FunctionIndex.MacroType4 >= buttonParam.FunctionId)
                {
                    param.Name = string.Format("{0}", buttonParam.Name);
                }
                else if ((byte)FunctionIndex.Program == buttonParam.FunctionId)
                {
                    param.Context = string.Format("{0}", buttonParam.Context);
                    param.Name = buttonParam.Name;
                }
                else if ((byte)FunctionIndex.Website == buttonParam.FunctionId)
                {
                    param.Context = string.Format("{0}", buttonParam.Context);
                    param.Name = buttonParam.Context;
                }
                else if ((byte)FunctionIndex.Text == buttonParam.FunctionId)
                {
                    param.Context = string.Format("{0}", buttonParam.Context);
                    param.Name = string.Format("{0}", buttonParam.Name);
                }

                // After the type-specific branches, every Fn-layer entry's Context is reset to the
                // stored Context, replacing whatever a branch assigned. Names set by the branches
                // stay as they are.
                param.Context = string.Format("{0}", buttonParam.Context);
                // Keys 8 and 9 are shown disabled on the Fn layer.
                if (param.KeyId == 9 || param.KeyId == 8)
                {
                    param.IsEnabled = false;
                }

                ObscFnKeyButtons.Add(param);
                index++;
            }

            // Third pass: a base-layer VendorKey button whose first data byte is 0x40 or 0x4D
            // makes the Fn button at the same index copy its name and icon and marks that button
            // custom. The button ends up disabled, because the last IsEnabled assignment is false.
            index = 0;
            foreach (ButtonParam code in ObscKeyButtons)
            {
                if (code.FunctionId == (byte)FunctionIndex.VendorKey)
                {
                    if (code.Data[0] == 0x40 || code.Data[0] == 0x4D)
                    {
                        ObscFnKeyButtons[index].IsEnabled = true;
                        ObscFnKeyButtons[index].Name = code.Name;
                        ObscFnKeyButtons[index].IconID = code.IconID;
                        ObscFnKeyButtons[index].IsEnabled = false;
                        ObscFnKeyButtons[index].IsCustom = true;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Incremental version of GetFunctionParam for the same selected profile. An entry is
        /// rebuilt only when its FunctionId or Data differs from the displayed entry, and the
        /// rebuilt entry replaces the old one in place. The display lists must already hold one
        /// entry per button, as GetFunctionParam leaves them, or the index lookups throw.
        /// </summary>
        public void RefreshFunctionParam()
        {
            //Refresh KeyButtons
            List<ProfileKeyButtonParam> keyButtons = ObscProfiles[sel_profile_id].ButtonsParam;
            int index = 0;

            foreach (ProfileKeyButtonParam buttonParam in keyButtons)
            {
                // Unchanged entries are skipped, but index still advances so positions stay
                // aligned with the profile list.
                if (buttonParam.FunctionId == ObscKeyButtons[index].FunctionId &&
                   EqualsBytes(buttonParam.Data, ObscKeyButtons[index].Data))
                {
                    index++;
                    continue;
                }
                // Edited state is recomputed against the base-layer default at the same position,
                // as in GetFunctionParam.
                bool isEdited = !buttonParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, false));
                CommonMouseButtonParam param = new CommonMouseButtonParam(index, buttonParam.KeyId, buttonParam.FunctionId,
                    buttonParam.Data, this, isEdited, false);

                if ((byte)FunctionIndex.ProfileN == buttonParam.FunctionId)
                {
                    bool isProfile = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (buttonParam.Data[0] == 0x00)	//当字节0为0x00时，表示切换组别，需要使用严格匹配
                        {
                            if (buttonParam.Data[1] == info.ID)
                            {
                                param.Name = param.Context = info.Name;
                                isProfile = true;
                            }
                        }
                        else
                        {
                            if (buttonParam.Data[0] == info.ProfileId)
                            {
                                param.Name = param.Context = info.Name;
                                isProfile = true; break;
                            }
                        }
                    }
                    if (!isProfile)
                    {
                        param.Name = param.Context = Language.GetText(LangKey.Group);
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 <= buttonParam.FunctionId && (byte)FunctionIndex.MacroType4 >= buttonParam.FunctionId)
                {
                    param.Name = string.Format("{0}", buttonParam.Name);
                }
                else if ((byte)FunctionIndex.Program == buttonParam.FunctionId)
                {
                    param.Context = string.Format("{0}", buttonParam.Context);
                    param.Name = buttonParam.Name;
                }
                else if ((byte)FunctionIndex.Website == buttonParam.FunctionId)
                {
                    param.Name = param.Context = string.Format("{0}", buttonParam.Context);
                }
                else if ((byte)FunctionIndex.Text == buttonParam.FunctionId)
                {
                    param.Context = string.Format("{0}", buttonParam.Context);
                    param.Name = string.Format("{0}", buttonParam.Name);
                }

                // Unlike GetFunctionParam, rebuilt base-layer entries for keys 8 and 9 are
                // disabled here as well.
                if (param.KeyId == 9 || param.KeyId == 8)
                {
                    param.IsEnabled = false;
                }
                ObscKeyButtons[index] = param;
                index++;
            }

            //Refresh FnKeyButtons
            List<ProfileKeyButtonParam> fnKeyButtons = ObscProfiles[sel_profile_id].FnButtonsParam;
            index = 0;
            foreach (ProfileKeyButtonParam buttonParam in fnKeyButtons)
            {
                // The same skip rule applies on the Fn layer: matching FunctionId and data leave
                // the displayed entry, and its edits, untouched.
                if (buttonParam.FunctionId == ObscFnKeyButtons[index].FunctionId &&
                    EqualsBytes(buttonParam.Data, ObscFnKeyButtons[index].Data))
                {
                    index++;
                    continue;
                }
                bool isEdited = !buttonParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, true));
                CommonMouseButtonParam param = null;

                param = new CommonMouseButtonParam(index, buttonParam.KeyId, buttonParam.FunctionId,
                 buttonParam.Data, this, isEdited, true);

                if ((byte)FunctionIndex.ProfileN == buttonParam.FunctionId)
                {
                    bool isProfile = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (buttonParam.Data[0] == 0x00)	//当字节0为0x00时，表示切换组别，需要使用严格匹配
                        {
                            if (buttonParam.Data[1] == info.ID)
                            {
                                param.Name = param.Context = info.Name;
                                isProfile = true;
                            }
                        }
                        else
                        {
                            if (buttonParam.Data[0] == info.ProfileId)
                            {
                                param.Name = param.Context = info.Name;
                                isProfile = true; break;
                            }
                        }
                    }
                    if (!isProfile)
                    {
                        param.Name = param.Context = Language.GetText(LangKey.Group);
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 <= buttonParam.FunctionId && (byte)FunctionIndex.MacroType4 >= buttonParam.FunctionId)
                {
                    param.Name = string.Format("{0}", buttonParam.Name);
                }
                else if ((byte)FunctionIndex.Program == buttonParam.FunctionId)
                {
                    param.Context = string.Format("{0}", buttonParam.Context);
                    param.Name = buttonParam.Name;
                }
                else if ((byte)FunctionIndex.Website == buttonParam.FunctionId)
                {
                    param.Context = string.Format("{0}", buttonParam.Context);
                    param.Name = buttonParam.Context;
                }
                else if ((byte)FunctionIndex.Text == buttonParam.FunctionId)
                {
                    param.Context = string.Format("{0}", buttonParam.Context);
                    param.Name = string.Format("{0}", buttonParam.Name);
                }

                // As in GetFunctionParam, every rebuilt Fn entry's Context is reset to the stored
                // value after the branches.
                param.Context = string.Format("{0}", buttonParam.Context);
                if (param.KeyId == 9 || param.KeyId == 8)
                {
                    param.IsEnabled = false;
                }

                ObscFnKeyButtons[index] = param;
                index++;
            }

            // The vendor-key pass runs over all base entries, including unchanged ones, so the Fn
            // copy is applied again after any Fn entry was rebuilt above.
            index = 0;
            foreach (ButtonParam code in ObscKeyButtons)
            {
                if (code.FunctionId == (byte)FunctionIndex.VendorKey)
                {
                    if (code.Data[0] == 0x40 || code.Data[0] == 0x4D)
                    {
                        ObscFnKeyButtons[index].IsEnabled = true;
                        ObscFnKeyButtons[index].Name = code.Name;
                        ObscFnKeyButtons[index].IconID = code.IconID;
                        ObscFnKeyButtons[index].IsEnabled = false;
                        ObscFnKeyButtons[index].IsCustom = true;
                    }
                }
                index++;
            }
        }
        #endregion
        #region KeyButton
        /// <summary>
        /// Looks up the default assignment of keyId in the base default list (layer 0) or the Fn
        /// default list (any other layer) and returns it as a KeyButtonUnit. If the key is not
        /// found, the unit keeps only the KeyId, with FunctionId and Data as KeyButtonUnit's
        /// constructor left them. Exactly five data bytes are copied, so both Data arrays need at
        /// least five bytes or Buffer.BlockCopy throws.
        /// </summary>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            KeyButtonUnit btnUnit = new KeyButtonUnit();
            // The key id is narrowed to a byte, so ids above 255 wrap.
            btnUnit.KeyId = (byte)keyId;
            List<ProfileKeyButtonParam> list;
            if (layer == 0)
            {
                list = this.Clone(ProfileDefalut.ButtonsParam);
            }
            else
            {
                list = this.Clone(ProfileDefalut.FnButtonsParam);
            }
            foreach (ProfileKeyButtonParam item in list)
            {
                // The first entry with a matching KeyId wins; later duplicates are ignored.
                if (item.KeyId == keyId)
                {
                    btnUnit.FunctionId = item.FunctionId;
                    Buffer.BlockCopy(item.Data, 0, btnUnit.Data, 0, 5);
                    break;
                }
            }
            return btnUnit;
        }

        /// <summary>
        /// Builds the label for one button from its LabelPositions entry; a button with no entry
        /// gets a label with only KeyId set. Keys 8 and 9 come back disabled even after the
        /// button's own IsEnabled was copied.
        /// </summary>
        public virtual ButtonLabelParam GetButtonLableParam(KeyButtonParamBase btnParam)
        {
            ButtonLabelParam labelParam = new ButtonLabelParam();
            labelParam.KeyId = btnParam.KeyId;

            foreach (ButtonLablePosition item in LabelPositions)
            {
                if (item.ButtonId == btnParam.KeyId)
                {
                    SetLabelParam(btnParam, ref labelParam);
                    labelParam.ID = item.ID;
                    labelParam.SetButtonlParam(item);
                    if (item.ButtonId == 9 || item.ButtonId == 8)
                    {
                        labelParam.IsEnabled = false;
                    }
                    break;
                }
            }
            return labelParam;
        }

        /// <summary>
        /// Keeps the input order and count: one label per button, including buttons with no label
        /// position.
        /// </summary>
        public List<ButtonLabelParam> ButtonParamToButtonLabelParam(List<KeyButtonParamBase> listButtons)
        {
            List<ButtonLabelParam> list = new List<ButtonLabelParam>();
            var n = listButtons.Count;
            for (int i = 0; i < n; i++)
            {
                ButtonLabelParam item = GetButtonLableParam(listButtons[i]);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// 检查ButtonLabelParams
        /// </summary>
        public void CheckButtonLabelParams()
        {
        }
        /// <summary>
        /// Replaces the language id of the first entry for keyid. An unknown keyid is ignored, so
        /// this cannot add keys to the table.
        /// </summary>
        public void SetKeyString(byte keyid, int langId)
        {
            for (int i = 0; i < _standarButtonLanguageIds.Length; i++)
            {
                if (_standarButtonLanguageIds[i].KeyId == keyid)
                {
                    _standarButtonLanguageIds[i] = new ButtonIdString(keyid, langId);
                    break;
                }
            }
        }
        /// <summary>
        /// Returns the localized text for keyId from the first matching entry, or the Button_left
        /// text when none matches. The stored language id is cast straight to LangKey.
        /// </summary>
        public virtual string GetKeyString(int keyId)
        {
            LangKey langKey = LangKey.Button_left;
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
        /// Writes one button assignment to the selected profile on the device. On success it
        /// mirrors the change into CurrentProfile's active layer, ObscProfileBackup and the disk
        /// backup. TogranButtonToJm yields the assignment bytes (jmData), optional extra data (buf,
        /// null when there is none to write) and the slot number (bufNum). A failed conversion
        /// skips all device writes and local updates.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            bool b;
            Byte[] jmData;
            Byte[] buf;
            int bufNum;
            b = TogranButtonToJm(Param.FunctionId, Param.Data, Param.KeyId, out jmData, out buf, out bufNum);
            if (b)
            {
                // Macro path: the macro is found by matching Data[0] against each package's TheId.
                // If none matches, the key is restored to its default function instead, yet the
                // local update below still records the requested macro function when those writes
                // succeed.
                if (Param.FunctionId >= (byte)FunctionIndex.MacroType1 && Param.FunctionId <= (byte)FunctionIndex.MacroType4)
                {
                    byte[] standardMacroData = null;
                    byte[] macroName = null;
                    foreach (MacroPackage macroPkg in ObscMacroPkg)
                    {
                        if (macroPkg.macroInfo.TheId == Param.Data[0])
                        {
                            // Encoding.Default decides the name's byte length, so a character may
                            // take more than one byte and reach the 30-byte cap sooner.
                            macroName = Encoding.Default.GetBytes(macroPkg.macroInfo.Name);
                            int macroSize;
                            StandarJmMacro(macroPkg.macroData, out standardMacroData, out macroSize);
                            break;
                        }
                    }
                    if (standardMacroData != null)
                    {
                        // The assignment is written before the macro body, and the body is written
                        // only if the assignment succeeded.
                        b = HidDevice.SetButtonAssign(sel_profile, bufNum, jmData);
                        if (b)
                        {
                            // Macro write layout: a 31-byte header filled with 0xFF, then the
                            // macro body from offset 31. Byte 0 holds the name length and the name
                            // bytes start at offset 1, so a name longer than 30 bytes is cut to
                            // fit the header. For example, the name "Fire" with a 20-byte body
                            // gives 51 bytes: 4, 'F','i','r','e', 26 bytes of 0xFF, then the body.
                            byte[] dataWrite = new byte[standardMacroData.Length + 31];
                            for (int index = 0; index < 31; index++)
                            {
                                dataWrite[index] = 0xFF;
                            }
                            int nameLength = Math.Min(macroName.Length, 30);
                            dataWrite[0] = (byte)nameLength;
                            Buffer.BlockCopy(macroName, 0, dataWrite, 1, nameLength);
                            Buffer.BlockCopy(standardMacroData, 0, dataWrite, 31, standardMacroData.Length);
                            b = HidDevice.WriteMacroData((byte)bufNum, dataWrite);
                        }
                    }
                    else
                    {
                        // Fallback for a missing macro: the key's layer-0 default is converted and
                        // written like a normal assignment, except that the current assignment is
                        // not read back for comparison.
                        KeyButtonUnit btn = GetKeyDefaultFunction(Param.KeyId, 0);
                        byte[] data = null;
                        b = TogranButtonToJm(btn.FunctionId, btn.Data, btn.KeyId, out jmData, out data, out bufNum);
                        if (b)
                        {
                            b = HidDevice.SetButtonAssign(sel_profile, bufNum, jmData);
                            if (b && data != null) //数据项非全0xff或者不全为0xff时，需要写
                            {
                                b = HidDevice.SetKeyButtonData(sel_profile, bufNum, data);
                            }
                        }
                    }
                }
                else
                {
                    byte[] data;
                    // Normal functions: the current assignment is read back first and rewritten
                    // only when it differs, which saves a write when only the extra data changed.
                    // A failed read skips both writes.
                    b = HidDevice.GetButtonAssign(sel_profile, bufNum, out data);
                    if (b)
                    {
                        if (!EqualsBytes(data, jmData))
                        {
                            b = HidDevice.SetButtonAssign(sel_profile, bufNum, jmData);
                        }
                        if (b && buf != null) //数据项非全0xff或者不全为0xff时，需要写
                        {
                            b = HidDevice.SetKeyButtonData(sel_profile, bufNum, buf);
                        }
                    }
                }
            }
            if (b)
            {
                // The local update targets the layer chosen by sel_fn_layer and the slot given by
                // Param.ID, so Param.ID must be a position in that layer's list, not a key id.
                List<ProfileKeyButtonParam> keys = sel_fn_layer == 0 ? CurrentProfile.ButtonsParam : CurrentProfile.FnButtonsParam;
                int index = Param.ID;
                keys[index].FunctionId = Param.FunctionId;
                keys[index].KeyId = Param.KeyId;
                keys[index].Context = string.Format("{0}", Param.Context);
                keys[index].Name = string.Format("{0}", Param.Name);
                keys[index].CopyParam(Param.Data);

                // The backup entry is refreshed before the disk write, so both match what was just
                // written to the device.
                ObscProfileBackup[sel_profile_id] = this.Clone(CurrentProfile);
                BackupHarddiskProfile(sel_profile_id, CurrentProfile);
            }
            // The hardware result decides both the return value and whether the local profile and
            // backups are updated.
            return b;
        }

        /// <summary>
        /// Restores each default button's assignment on profile's hardware slot, writing only where
        /// the device differs; extra data (buf) is not written here. It stops at the first failed
        /// read or write. It returns false when the default list is empty or no button converts,
        /// because b starts false and only device calls set it.
        /// </summary>
        public override bool SetKeyButtonDefault(ProfileBase profile)
        {
            bool b = false;
            foreach (ProfileKeyButtonParam parmas in ProfileDefalut.ButtonsParam)
            {
                KeyButtonUnit btn = GetKeyDefaultFunction(parmas.KeyId, 0);
                byte[] jmData, buf;
                int bufNum;
                if (TogranButtonToJm(btn.FunctionId, btn.Data, btn.KeyId, out jmData, out buf, out bufNum))
                {
                    byte[] data = null;
                    b = HidDevice.GetButtonAssign(profile.ProfileId, bufNum, out data);
                    if (!b)
                    {
                        break;
                    }

                    if (!EqualsBytes(data, jmData))
                    {
                        b = HidDevice.SetButtonAssign(profile.ProfileId, bufNum, jmData);
                        if (!b)
                        {
                            break;
                        }
                    }
                }
            }
            return b;
        }
        #endregion
        #region sensor
        /// <summary>
        /// Device first, then local state: the profile flag and both backups change only if the HID
        /// call succeeds. The backups are indexed by profile.ID, while the device call uses
        /// profile.ProfileId.
        /// </summary>
        public bool SetSensorMotionSync(ProfileBase profile, byte sensorId, bool on)
        {
            bool b;
            b = HidDevice.SetSensorMotionSync(profile.ProfileId, sensorId, on);
            if (b)
            {
                profile.DpiParam.SensorParam.IsMotionSyncOn = on;
                ObscProfileBackup[profile.ID] = this.Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return b;
        }

        /// <summary>
        /// Same pattern as SetSensorMotionSync, for ripple control.
        /// </summary>
        public bool SetSensorRippleControl(ProfileBase profile, byte sensorId, bool on)
        {
            bool b;
            b = HidDevice.SetSensorRippleControl(profile.ProfileId, sensorId, on);
            if (b)
            {
                profile.DpiParam.SensorParam.IsRippleControlOn = on;
                ObscProfileBackup[profile.ID] = this.Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return b;
        }
        /// <summary>
        /// Same pattern as SetSensorMotionSync, for angle snapping.
        /// </summary>
        public bool SetSensorAngleSnapping(ProfileBase profile, byte sensorId, bool on)
        {
            bool b;
            b = HidDevice.SetSensorAngleSnapping(profile.ProfileId, sensorId, on);
            if (b)
            {
                profile.DpiParam.SensorParam.IsAngleSnappingOn = on;
                ObscProfileBackup[profile.ID] = this.Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return b;
        }
        /// <summary>
        /// isLpMode has the same meaning as on the read side, where LP mode is on when settings
        /// byte 185 is 0.
        /// </summary>
        public bool SetSensorMode(ProfileBase profile, byte sensorId, bool isLpMode)
        {
            bool b;
            b = HidDevice.SetSensorMode(profile.ProfileId, sensorId, isLpMode);
            if (b)
            {
                profile.DpiParam.SensorParam.IsLpMode = isLpMode;
                ObscProfileBackup[profile.ID] = this.Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return b;
        }
        #endregion
        #region other function
        /// <summary>
        /// Direct read; the profile's stored KeyResponseTime is not updated.
        /// </summary>
        public override bool GetKeyResponseTime(ProfileBase profile, ref byte time)
        {
            return HidDevice.GetKeyResponseTime(profile.ProfileId, ref time);
        }

        /// <summary>
        /// The local value and backups change only after the device accepts the time.
        /// </summary>
        public override bool SetKeyResponseTime(ProfileBase profile, byte time)
        {
            bool b;
            b = HidDevice.SetKeyResponseTime(profile.ProfileId, time);
            if (b)
            {
                profile.KeyResponseTime = time;
                ObscProfileBackup[profile.ID] = this.Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return b;
        }

        /// <summary>
        /// Sets effect, brightness and speed in one HID call and, on success, all three local
        /// fields. This overload passes true as the last argument, while SetParamWithoutKeyButton
        /// passes false.
        /// </summary>
        public bool SetDpiLedEffect(ProfileBase profile, byte efxId, byte brightness, byte speed)
        {
            bool b;
            b = HidDevice.SetDpiLedEffect(profile.ProfileId, efxId, brightness, speed, true);
            if (b)
            {
                profile.DpiParam.DpiLed.Effect = efxId;
                profile.DpiParam.DpiLed.Speed = speed;
                profile.DpiParam.DpiLed.Brightness = brightness;

                ObscProfileBackup[profile.ID] = this.Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return b;
        }

        /// <summary>
        /// Effect-only overload: brightness and speed keep their stored local values.
        /// </summary>
        public bool SetDpiLedEffect(ProfileBase profile, byte efxId)
        {
            bool b;
            b = HidDevice.SetDpiLedEffect(profile.ProfileId, efxId, true);
            if (b)
            {
                profile.DpiParam.DpiLed.Effect = efxId;

                ObscProfileBackup[profile.ID] = this.Clone(profile);

                BackupHarddiskProfile(profile.ID, profile);
            }
            return b;
        }

        /// <summary>
        /// Brightness-only update; the effect and speed stored in the profile are left as they are.
        /// </summary>
        public bool SetDpiLedBrightness(ProfileBase profile, byte brightness)
        {
            bool b;
            b = HidDevice.SetDpiLedBrightness(profile.ProfileId, brightness, true);
            if (b)
            {
                profile.DpiParam.DpiLed.Brightness = brightness;

                ObscProfileBackup[profile.ID] = this.Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return b;
        }

        /// <summary>
        /// Speed-only update; the effect and brightness stored in the profile are left as they are.
        /// </summary>
        public bool SetDpiLedSpeed(ProfileBase profile, byte speed)
        {
            bool b;
            b = HidDevice.SetDpiLedSpeed(profile.ProfileId, speed, true);
            if (b)
            {
                profile.DpiParam.DpiLed.Speed = speed;

                ObscProfileBackup[profile.ID] = this.Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return b;
        }
        #endregion

        /// <summary>
        /// Pushes the non-button settings of profile to the device in a fixed order: DPI stages,
        /// polling rate, lift-off, sensor switches, response time and DPI LED. Each section after
        /// the polling rate runs only when its capability flag is set. HID results are ignored, and
        /// neither the profile nor the backups change.
        /// </summary>
        public override void SetParamWithoutKeyButton(ProfileBase profile)
        {
            ProfileDpiParam dpiParam = profile.DpiParam;
            HidDevice.SetSensorDpiConfig(profile.ProfileId, SensorParam.Id,
                    dpiParam.ActiveStage, dpiParam.DpiValueList, DpiDictionary, SensorParam.IsSeparetXY);
            HidDevice.SetDevicePollingRate(profile.ProfileId, dpiParam.Speed, dpiParam.Rate);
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
                HidDevice.SetDpiLedEffect(profile.ProfileId, profile.DpiParam.DpiLed.Effect,
                    profile.DpiParam.DpiLed.Brightness, profile.DpiParam.DpiLed.Speed, false);
            }
        }

        /// <summary>
        /// Writes the macro buttons of CurrentProfile's base layer to the device; non-macro buttons
        /// are not written. It uses the same assignment-then-body order and 31-byte header as
        /// SetKeyButtonFunction, and falls back to the key's default function when the macro
        /// package is missing. It stops at the first failure and returns true when there is nothing
        /// to write.
        /// </summary>
        public override bool SaveMacros()
        {
            bool b = true;
            ProfileBase profile = CurrentProfile;

            foreach (ProfileKeyButtonParam btn in profile.ButtonsParam)
            {
                Byte[] jmData;
                Byte[] buf;
                int bufNum;

                if (TogranButtonToJm(btn.FunctionId, btn.Data, btn.KeyId, out jmData, out buf, out bufNum))
                {
                    //SetKeyButtonFunction 函数里也需要进行 宏设置
                    //而开机时需要判断有没有板载宏 是否要设置
                    if (btn.FunctionId >= (byte)FunctionIndex.MacroType1 && btn.FunctionId <= (byte)FunctionIndex.MacroType4)
                    {
                        byte[] standardMacroData = null;
                        byte[] macroName = null;
                        foreach (MacroPackage macroPkg in ObscMacroPkg)
                        {
                            if (macroPkg.macroInfo.TheId == btn.Data[0])
                            {
                                macroName = Encoding.Default.GetBytes(macroPkg.macroInfo.Name);
                                int macroSize;
                                StandarJmMacro(macroPkg.macroData, out standardMacroData, out macroSize);
                                break;
                            }
                        }
                        if (standardMacroData != null)
                        {
                            b = HidDevice.SetButtonAssign(profile.ProfileId, bufNum, jmData);
                            if (b)
                            {
                                byte[] dataWrite = new byte[standardMacroData.Length + 31];
                                for (int index = 0; index < 31; index++)
                                {
                                    dataWrite[index] = 0xFF;
                                }
                                // The name length is capped at 30 bytes, and the capped value
                                // stored in byte 0 is also used as the copy count.
                                dataWrite[0] = (byte)Math.Min(macroName.Length, 30);
                                Buffer.BlockCopy(macroName, 0, dataWrite, 1, dataWrite[0]);
                                Buffer.BlockCopy(standardMacroData, 0, dataWrite, 31, standardMacroData.Length);
                                b = HidDevice.WriteMacroData((byte)bufNum, dataWrite);
                            }
                        }
                        else
                        {
                            // Default fallback for a missing macro package, written together with
                            // its extra data when there is any.
                            KeyButtonUnit keyBtnUnit = GetKeyDefaultFunction(btn.KeyId, 0);
                            if (TogranButtonToJm(keyBtnUnit.FunctionId, keyBtnUnit.Data, keyBtnUnit.KeyId, out jmData, out buf, out bufNum))
                            {
                                b = HidDevice.SetButtonAssign(profile.ProfileId, bufNum, jmData);
                                if (b && buf != null) //数据项非全0xff或者不全为0xff时，需要写
                                {
                                    b = HidDevice.SetKeyButtonData(profile.ProfileId, bufNum, buf);
                                }
                            }
                        }
                    }
                }
                // A failed write ends the loop, so later buttons are not attempted and the failure
                // is returned.
                if (!b)
                {
                    break;
                }
            }
            return b;
        }

        /// <summary>
        /// Writes all base-layer buttons of profile, then its non-button settings. Buttons that
        /// IsUnstorability rejects are written as the key's default, macros follow the SaveMacros
        /// path, and other buttons are rewritten only where the device differs, plus any extra
        /// data. The loop stops at the first failure, yet SetParamWithoutKeyButton still runs
        /// afterwards without affecting the result. With no HidDevice, nothing is written and true
        /// is returned.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase profile)
        {
            bool b = true;
            if (HidDevice != null)
            {
                foreach (ProfileKeyButtonParam parmas in profile.ButtonsParam)
                {
                    // An unstorable assignment is replaced by the default on the device only; the
                    // profile object keeps its original assignment.
                    if (IsUnstorability(parmas.ToKeyButtonParam(), profile))
                    {
                        KeyButtonUnit keyBtnUnit = GetKeyDefaultFunction(parmas.KeyId, 0);
                        Byte[] jmData;
                        Byte[] buf;
                        int bufNum;
                        if (TogranButtonToJm(keyBtnUnit.FunctionId, keyBtnUnit.Data, keyBtnUnit.KeyId, out jmData, out buf, out bufNum))
                        {
                            b = HidDevice.SetButtonAssign(profile.ProfileId, bufNum, jmData);
                            if (b && buf != null) //数据项非全0xff或者不全为0xff时，需要写
                            {
                                b = HidDevice.SetKeyButtonData(profile.ProfileId, bufNum, buf);
                            }
                        }
                    }
                    else
                    {
                        byte[] jmData;
                        byte[] buf;
                        int bufNum;
                        if (TogranButtonToJm(parmas.FunctionId, parmas.Data, parmas.KeyId, out jmData, out buf, out bufNum))
                        {
                            //SetKeyButtonFunction 函数里也需要进行 宏设置
                            //而开机时需要判断有没有板载宏 是否要设置
                            if (parmas.FunctionId >= (byte)FunctionIndex.MacroType1 && parmas.FunctionId <= (byte)FunctionIndex.MacroType4)
                            {
                                byte[] standardMacroData = null;
                                byte[] macroName = null;
                                foreach (MacroPackage macroPkg in ObscMacroPkg)
                                {
                                    if (macroPkg.macroInfo.TheId == parmas.Data[0])
                                    {
                                        macroName = Encoding.Default.GetBytes(macroPkg.macroInfo.Name);
                                        int macroSize;
                                        StandarJmMacro(macroPkg.macroData, out standardMacroData, out macroSize);
                                        break;
                                    }
                                }
                                if (standardMacroData != null)
                                {
                                    b = HidDevice.SetButtonAssign(profile.ProfileId, bufNum, jmData);
                                    if (b)
                                    {
                                        byte[] dataWrite = new byte[standardMacroData.Length + 31];
                                        for (int index = 0; index < 31; index++)
                                        {
                                            dataWrite[index] = 0xFF;
                                        }
                                        dataWrite[0] = (byte)Math.Min(macroName.Length, 30);
                                        Buffer.BlockCopy(macroName, 0, dataWrite, 1, dataWrite[0]);
                                        Buffer.BlockCopy(standardMacroData, 0, dataWrite, 31, standardMacroData.Length);
                                        b = HidDevice.WriteMacroData((byte)bufNum, dataWrite);
                                    }
                                }
                                else
                                {
                                    KeyButtonUnit keyBtnUnit = GetKeyDefaultFunction(parmas.KeyId, 0);
                                    if (TogranButtonToJm(keyBtnUnit.FunctionId, keyBtnUnit.Data, keyBtnUnit.KeyId, out jmData, out buf, out bufNum))
                                    {
                                        b = HidDevice.SetButtonAssign(profile.ProfileId, bufNum, jmData);
                                        if (b && buf != null) //数据项非全0xff或者不全为0xff时，需要写
                                        {
                                            b = HidDevice.SetKeyButtonData(profile.ProfileId, bufNum, buf);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                byte[] data;
                                b = HidDevice.GetButtonAssign(profile.ProfileId, bufNum, out data);
                                // A failed read of the current assignment ends the whole button
                                // loop, not just this button.
                                if (!b)
                                {
                                    break;
                                }

                                if (!EqualsBytes(data, jmData))
                                {
                                    b = HidDevice.SetButtonAssign(profile.ProfileId, bufNum, jmData);
                                }

                                if (b && buf != null) //数据项非全0xff或者不全为0xff时，需要写
                                {
                                    b = HidDevice.SetKeyButtonData(profile.ProfileId, bufNum, buf);
                                }
                            }
                        }
                    }
                    if (!b)
                    {
                        break;
                    }
                }
                // Runs once after the loop, whether the loop finished or stopped on a failure.
                SetParamWithoutKeyButton(profile);
            }
            return b;
        }

        /// <summary>
        /// Direct read; activeStage and dpiList are filled by HidDevice, using the sensor id the
        /// caller passes in.
        /// </summary>
        public bool GetSensorDpi(byte profileId, byte sensorId, ref byte activeStage, ref List<int> dpiList)
        {
            return HidDevice.GetSensorDpiConfig(profileId, sensorId, ref activeStage, ref dpiList);
        }
        /// <summary>
        /// Reads the active stage using SensorParam.Id, unlike GetSensorDpi, which takes the sensor
        /// id from the caller.
        /// </summary>
        public bool GetSensorDpiStage(byte profileId, ref byte activeStage)
        {
            return HidDevice.GetSensorDpiActive(profileId, SensorParam.Id, ref activeStage);
        }

        /// <summary>
        /// Returns false for every call and leaves speed and rate unchanged.
        /// </summary>
        public bool GetReportRate(byte profileId, ref byte speed, ref byte rate)
        {
            return false;
        }

        /// <summary>
        /// Sends at most dpiCount stages, two list entries (X, Y) per stage: with dpiCount 4 and a
        /// 10-entry list the first 8 entries go out, and a shorter list goes out whole. When
        /// isCustom is true and the write succeeds, CurrentProfile's DPI fields and the backup for
        /// sel_profile_id are updated; the local copy receives the full dpiLlist, not the shortened
        /// one.
        /// </summary>
        public bool SetSensorDpi(byte profileId, byte activeStage, List<int> dpiLlist, int dpiCount, bool isCustom = true)
        {
            bool b = false;
            if (HidDevice != null)
            {
                List<int> dpiValueList = new List<int>();
                int max = dpiLlist.Count < dpiCount * 2 ? dpiLlist.Count : dpiCount * 2;
                for (int i = 0; i < max; i++)
                {
                    dpiValueList.Add(dpiLlist[i]);
                }
                b = HidDevice.SetSensorDpiConfig(profileId, SensorParam.Id,
                    activeStage, dpiValueList, DpiDictionary, SensorParam.IsSeparetXY);

                // & on two bool values evaluates both sides; both are plain values here, so the
                // result equals that of &&.
                if (b & isCustom)
                {
                    ProfileDpiParam dpiParam = CurrentProfile.DpiParam;
                    if (dpiParam != null)
                    {
                        dpiParam.ActiveStage = activeStage;
                        dpiParam.LevelCount = dpiCount;
                        dpiParam.CopyDpiList(dpiLlist);

                        // Only the DPI part of the backup entry is replaced, while the disk backup
                        // writes the whole profile at sel_profile_id.
                        ObscProfileBackup[sel_profile_id].DpiParam = this.Clone(dpiParam);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Shortens the list to dpiCount * 2 entries with a counter, as SetSensorDpi does. The
        /// device call is SetDpiActive, which takes no DpiDictionary.
        /// </summary>
        public bool SetDpiActive(byte profileId, byte activeStage, List<int> dpiLlist, int dpiCount, bool isCustom = true)
        {
            bool b = false;
            if (HidDevice != null)
            {
                List<int> dpiValueList = new List<int>();
                int n = 0;
                foreach (int value in dpiLlist)
                {
                    if (n >= dpiCount * 2)
                    {
                        break;
                    }
                    dpiValueList.Add(value);
                    n++;
                }
                b = HidDevice.SetDpiActive(profileId, SensorParam.Id, activeStage, dpiValueList);

                if (b & isCustom)
                {
                    ProfileDpiParam dpiParam = CurrentProfile.DpiParam;
                    if (dpiParam != null)
                    {
                        dpiParam.ActiveStage = activeStage;
                        dpiParam.LevelCount = dpiCount;
                        dpiParam.CopyDpiList(dpiLlist);

                        ObscProfileBackup[sel_profile_id].DpiParam = this.Clone(dpiParam);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return b;
        }


        /// <summary>
        /// Sets one stage's DPI for both axes. activeStage is 1-based: stage 2 updates list entries
        /// 2 and 3, X and Y. A stage of 0 gives index -2, which throws once the device write has
        /// succeeded.
        /// </summary>
        public bool SetStageDpiValue(byte profileId, byte activeStage, int dpiVale, bool isCustom = true)
        {
            bool b = false;
            if (HidDevice != null)
            {
                b = HidDevice.SetStageDpiValue(profileId, SensorParam.Id, activeStage, dpiVale, DpiDictionary);

                if (b & isCustom)
                {
                    ProfileDpiParam dpiParam = CurrentProfile.DpiParam;
                    if (dpiParam != null)
                    {
                        dpiParam.DpiValueList[(activeStage - 1) * 2] = dpiParam.DpiValueList[(activeStage - 1) * 2 + 1] = dpiVale;
                        ObscProfileBackup[sel_profile_id].DpiParam = this.Clone(dpiParam);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return b;
        }
        /// <summary>
        /// Separate X/Y variant: the same 1-based stage indexing, storing X at the even slot and Y
        /// at the odd slot.
        /// </summary>
        public bool SetStageDpiValue(byte profileId, byte activeStage, int dpiValeX, int dpiValeY, bool isCustom = true)
        {
            bool b = false;
            if (HidDevice != null)
            {
                b = HidDevice.SetStageDpiValue(profileId, SensorParam.Id, activeStage, dpiValeX, dpiValeY, DpiDictionary);

                if (b & isCustom)
                {
                    ProfileDpiParam dpiParam = CurrentProfile.DpiParam;
                    if (dpiParam != null)
                    {
                        dpiParam.DpiValueList[(activeStage - 1) * 2] = dpiValeX;
                        dpiParam.DpiValueList[(activeStage - 1) * 2 + 1] = dpiValeY;
                        ObscProfileBackup[sel_profile_id].DpiParam = this.Clone(dpiParam);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return b;
        }
        /// <summary>
        /// Sends speed and rate in one call; on success with isCustom, both are stored locally and
        /// in the backups.
        /// </summary>
        public bool SetReportrate(byte profileId, byte usb_speed, byte rate, bool isCustom = true)
        {
            bool b = false;
            if (HidDevice != null)
            {
                b = HidDevice.SetDevicePollingRate(profileId, usb_speed, rate);
                if (b & isCustom)
                {
                    ProfileDpiParam dpiParam = CurrentProfile.DpiParam;
                    if (dpiParam != null)
                    {
                        dpiParam.Speed = usb_speed;
                        dpiParam.Rate = rate;
                        ObscProfileBackup[sel_profile_id].DpiParam = this.Clone(dpiParam);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return b;
        }
        /// <summary>
        /// Sends a DPI as a five-byte key data record whose second byte is (dpi / 100) * 2 - 1 with
        /// integer division: 800 gives 15, 1600 gives 31 and 850 also gives 15. It goes through
        /// SetKeyButtonData with keyId as the slot number. A dpi of 0 sends nothing and returns
        /// false.
        /// </summary>
        public virtual bool SetSensorDpiActive(byte profileId, int keyId, int dpi)
        {
            bool b = false;
            if (dpi != 0)
            {
                byte data = (byte)((dpi / 100) * 2 - 1);
                byte[] buffer = new byte[] { 0xA0, data, 0, 0, 0 };
                b = HidDevice.SetKeyButtonData(profileId, keyId, buffer);
            }
            return b;
        }

        /// <summary>
        /// Local-only counterpart of SetSensorDpi: it updates CurrentProfile's DPI fields and the
        /// backups with no device write. It returns false only when CurrentProfile has no DpiParam.
        /// </summary>
        public bool SaveSensorDpiParam(byte activeStage, List<int> dpiList, int dpiCount)
        {
            ProfileDpiParam dpiParam = CurrentProfile.DpiParam;
            bool b = dpiParam != null;
            if (dpiParam != null)
            {
                dpiParam.ActiveStage = activeStage;
                dpiParam.LevelCount = dpiCount;
                dpiParam.CopyDpiList(dpiList);

                CurrentProfileBackup.DpiParam = this.Clone(dpiParam);
                BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            }
            return b;
        }

        /// <summary>
        /// Local-only counterpart of SetReportrate, with the same null rule for DpiParam and the
        /// same backup order.
        /// </summary>
        public bool SaveReportrateParam(byte usb_speed, byte rate)
        {
            ProfileDpiParam dpiParam = CurrentProfile.DpiParam;
            bool b = dpiParam != null;
            if (dpiParam != null)
            {
                dpiParam.Speed = usb_speed;
                dpiParam.Rate = rate;

                CurrentProfileBackup.DpiParam = this.Clone(dpiParam);
                BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            }
            return b;
        }

        /// <summary>
        /// Virtual with a default of true; a subclass can override it to return false.
        /// </summary>
        public virtual bool IsSensorAdjustVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Sends DefaultDpiColor[i] for each stage index from 0 to LevelCount - 1, so
        /// DefaultDpiColor must have at least LevelCount entries. The HID results are ignored and
        /// no local state changes.
        /// </summary>
        public override void ResetDPIColor(ProfileBase profile)
        {
            for (int i = 0; i < profile.DpiParam.LevelCount; i++)
            {
                HidDevice.SetDPIStageColor(DefaultDpiColor[i], i);
            }
        }
    }
}
