/*
 * Models a keyboard device. It reads the key layout, the LED layout and the onboard profiles over
 * HID, turns each profile's two key layers (normal and Fn) into display entries for the UI, and
 * writes edited key assignments and LED settings back to the device. Key names come from
 * KEY_ID_STRING_ARRAY. KeyUnitArray, MatrixIds and HidKeyMap supply usage values, outlines, LED
 * matrix order and report mapping, and they are declared virtual here with no value of their own.
 * GetHardWare fills KeyButtonIdList, KeyButtonCount and IsVirtual, which GetKeyFunctionParamList
 * then uses when GetMemorryProfile and GetMemorryProfiles load profiles. GetFunctionParam builds
 * ObscFnKeyButtons before ObscKeyButtons from the selected profile, and RefreshFunctionParam later
 * updates those lists in place, with the Left Win and Left Alt entries handled specially for Win
 * lock and Mac mode.
 */
using System;
using LangLibrary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace BelteTor
{
    /// <summary>
    /// Adds the keyboard-specific layer on top of TgDevice: key tables, the two key layers per
    /// profile, Win/Mac state and the HID key-report decoder. KeyUnitArray, MatrixIds, HidKeyMap,
    /// KeyMap, FnKeyMap and IsSuportWinLock are get-only virtual auto-properties with no
    /// initializer, so in this class they stay null or false unless a derived class overrides them,
    /// and every lookup method below depends on them.
    /// </summary>
    public class TgKeyboard : TgDevice, IKeyboard
    {
        /// <summary>
        /// Win lock state, set from the device in GetMemorryProfiles or by callers through
        /// IsWinLock. GetFunctionParam and RefreshFunctionParam use it to decide whether the Win or
        /// Alt entry gets flagged custom.
        /// </summary>
        private bool _isWinLock = false;
        /// <summary>
        /// Mac mode flag. Together with Win lock it moves the custom flag from the Win entry to the
        /// Alt entry, and with Win lock support it makes SaveMemorryProfileFunction skip writing
        /// both entries.
        /// </summary>
        private bool _isMacMode = false;
       /// <summary>
       /// Sized 256 so any byte-valued key id indexes it directly. The KeyFirstDown setter can
       /// replace the whole array, so callers should not hold on to one instance.
       /// </summary>
       private bool[] _keyFirstDown = new bool[256];
       /// <summary>
        /// Normal layer key binding.
        /// </summary>
        public readonly KeyIdString[] KEY_ID_STRING_ARRAY = new KeyIdString[]
        {
            new KeyIdString( 0,"NUL"),new KeyIdString( 1,"ESC"),new KeyIdString( 2,"F1"),       
            new KeyIdString( 3,"F2"),new KeyIdString( 4,"F3"),new KeyIdString( 5,"F4"),           
            new KeyIdString( 6,"F5"),new KeyIdString( 7,"F6"),new KeyIdString( 8,"F7"),           
            new KeyIdString( 9,"F8"),new KeyIdString( 10,"F9"),new KeyIdString( 11,"F10"),           
            new KeyIdString( 12,"F11"),new KeyIdString( 13,"F12"),new KeyIdString( 14,"PrintScreen"),           
            new KeyIdString( 15,"Scroll Lock"),new KeyIdString( 16,"Pause Break"),new KeyIdString( 17,"`"),           
            new KeyIdString( 18,"1"),new KeyIdString(19,"2"),new KeyIdString(20,"3"),           
            new KeyIdString(21,"4"),new KeyIdString( 22,"5"),new KeyIdString( 23,"6"),           
            new KeyIdString( 24,"7"),new KeyIdString(25,"8"),new KeyIdString( 26,"9"),           
            new KeyIdString( 27,"0"),new KeyIdString(28,"-"),new KeyIdString( 29,"="),           
            new KeyIdString( 30,"JP1"),new KeyIdString( 31,"Backspace"),new KeyIdString( 32,"Insert"),           
            new KeyIdString( 33,"Home"),new KeyIdString( 34,"Page Up"),new KeyIdString( 35,"Num Lock"),           
            new KeyIdString( 36,"Num /"),new KeyIdString( 37,"Num *"),new KeyIdString( 38,"Num -"),           
            new KeyIdString( 39,"Tab"),new KeyIdString(40,"Q"),new KeyIdString( 41,"W"),           
            new KeyIdString(42,"E"),new KeyIdString( 43,"R"),new KeyIdString( 44,"T"),           
            new KeyIdString( 45,"Y"),new KeyIdString( 46,"U"),new KeyIdString(47,"I"),           
            new KeyIdString( 48,"O"),new KeyIdString( 49,"P"),new KeyIdString(50,"["),           
            new KeyIdString( 51,"]"),new KeyIdString(52,"\\"),new KeyIdString( 53,"Delete"),           
            new KeyIdString( 54,"End"),new KeyIdString( 55,"Page Down"),new KeyIdString( 56,"Num 7"),           
            new KeyIdString( 57,"Num 8"),new KeyIdString( 58,"Num 9"),new KeyIdString( 59,"Num +"),           
            new KeyIdString( 60,"Caps Lock"),new KeyIdString(61,"A"),new KeyIdString( 62,"S"),           
            new KeyIdString(63,"D"),new KeyIdString( 64,"F"),new KeyIdString( 65,"G"),           
            new KeyIdString( 66,"H"),new KeyIdString( 67,"J"),new KeyIdString(68,"K"),           
            new KeyIdString( 69,"L"),new KeyIdString( 70,";"),new KeyIdString( 71,"'"),           
            new KeyIdString( 72,"EU1"),new KeyIdString( 73,"Enter"),new KeyIdString( 74,"Num 4"),           
            new KeyIdString( 75,"Num 5"),new KeyIdString( 76,"Num 6"),new KeyIdString( 77,"BZ2"),           
            new KeyIdString( 78,"Left Shift"),new KeyIdString( 79,"EU2"),new KeyIdString( 80,"Z"),           
            new KeyIdString( 81,"X"),new KeyIdString(82,"C"),new KeyIdString( 83,"V"),           
            new KeyIdString( 84,"B"),new KeyIdString( 85,"N"),new KeyIdString( 86,"M"),           
            new KeyIdString( 87,","),new KeyIdString( 88,"."),new KeyIdString(89,"/"),           
            new KeyIdString( 90,"JP2"),new KeyIdString( 91,"Right Shift"),new KeyIdString(92,"Up Arrow"),           
            new KeyIdString(93,"Num 1"),new KeyIdString( 94,"Num 2"),new KeyIdString(95,"Num 3"),           
            new KeyIdString( 96,"Num Enter"),new KeyIdString( 97,"Left Ctrl"),new KeyIdString(98,"Left Win"),           
            new KeyIdString(99,"Left Alt"),new KeyIdString( 100,"KR2"),new KeyIdString( 101,"JP3"),           
            new KeyIdString(102,"Space"),new KeyIdString( 103,"JP4"),new KeyIdString( 104,"KR1"),           
            new KeyIdString( 105,"JP5"),new KeyIdString( 106,"Right Alt"),new KeyIdString( 107,"Fn"),           
            new KeyIdString( 108,"Menu"),new KeyIdString( 109,"Right Ctrl"),new KeyIdString(110,"Left Arrow"),           
            new KeyIdString( 111,"Down Arrow"),new KeyIdString( 112,"Right Arrow"),new KeyIdString( 113,"Num 0"),           
            new KeyIdString(114,"Num Delete"),           
            new KeyIdString(130,"V01 Vendor Key 01"),new KeyIdString( 131,"V02 Vendor Key 02"),new KeyIdString( 132,"V03 Vendor Key 03"),           
            new KeyIdString( 133,"V04 Vendor Key 04"),new KeyIdString( 134,"V05 Vendor Key 05"),new KeyIdString(135,"V06 Vendor Key 06"),           
            new KeyIdString( 136,"V07 Vendor Key 07"),new KeyIdString( 137,"V08 Vendor Key 08"),new KeyIdString( 138,"V09 Vendor Key 09"),           
            new KeyIdString( 139,"V10 Vendor Key 10"),new KeyIdString( 140,"V11 Vendor Key 11"),new KeyIdString( 141,"V12 Vendor Key 12"),           
            new KeyIdString( 142,"V13 Vendor Key 13"),new KeyIdString( 143,"V14 Vendor Key 14"),new KeyIdString( 144,"V15 Vendor Key 15"),           
            new KeyIdString( 145,"V16 Vendor Key 16"),new KeyIdString( 146,"V17 Vendor Key 17"),new KeyIdString( 147,"V18 Vendor Key 18"),           
            new KeyIdString(150,"M01 Macro Key 01"),new KeyIdString( 151,"M02 Macro Key 02"),new KeyIdString( 152,"M03 Macro Key 03"),           
            new KeyIdString( 153,"M04 Macro Key 04"),new KeyIdString( 154,"M05 Macro Key 05"),new KeyIdString( 155,"M06 Macro Key 06"),           
            new KeyIdString( 156,"M07 Macro Key 07"),new KeyIdString( 157,"M08 Macro Key 08"),new KeyIdString( 158,"M09 Macro Key 09"),           
            new KeyIdString( 159,"M10 Macro Key 10"),new KeyIdString( 160,"M11 Macro Key 11"),new KeyIdString( 161,"M12 Macro Key 12"),           
            new KeyIdString( 162,"M13 Macro Key 13"),new KeyIdString( 163,"M14 Macro Key 14"),new KeyIdString( 164,"M15 Macro Key 15"),           
            new KeyIdString( 165,"M16 Macro Key 16"),new KeyIdString( 170,"Mute"),new KeyIdString( 171,"Vol +"),           
            new KeyIdString( 172,"Vol -"),new KeyIdString( 173,"Player"),new KeyIdString( 174,"Calculator")
       };

        /// <summary>
        /// KeyId corresponds to LED matrix ID.
        /// </summary>
        private List<int> _ledLoveMatrix = new List<int>
        {
            25, 26, 28, 29,
            46, 47, 48, 49, 50, 51,
            67, 68, 69, 70, 71,
            86, 87, 88, 89,
            106
        };

        /// <summary>
        /// KeyId corresponds to LED matrix ID.
        /// </summary>
        private List<int> _ledStarMatrix = new List<int>
        {
            9, 26, 27,
            45, 46, 47, 48, 49, 50, 51,
            67, 68, 69, 70,
            85, 89
        };

       /// <summary>
        /// KeyId corresponds to LED matrix ID.
        /// </summary>
        private List<int> _ledMoonMatrix = new List<int>
        {
            3, 4, 19, 20,
            40, 41, 42,
            61, 62, 63,
            81, 82, 83
        };

        /// <summary>
        /// KeyId corresponds to LED matrix ID.
        /// </summary>
        private List<int> _ledLeafMatrix = new List<int>
        {
            3, 4, 19, 20,
            40, 41, 42,
            61, 62, 63,
            81, 82, 83
        };

       /// <summary>
       /// Creates a keyboard without a device object. Unlike the three-argument constructor, it
       /// does not call Initialize.
       /// </summary>
       public TgKeyboard(ushort vid, ushort pid)
            : base(vid, pid)
        {
            DevType = DeviceType.Keyboard;
        }

        /// <summary>
        /// Sets DevType before Initialize so an override can already see the keyboard type.
        /// Initialize is virtual and called from a constructor, so a derived override runs before
        /// the derived constructor's own body and must not rely on fields that body sets.
        /// </summary>
        public TgKeyboard(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Keyboard;
            Initialize();
        }

        /// <summary>
        /// Empty hook for derived keyboards. Only the three-argument constructor invokes it.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// The getter returns the stored array itself, so writes through it change this keyboard's
        /// flags.
        /// </summary>
        public bool[] KeyFirstDown
        {
            get
            {
                return _keyFirstDown;
            }
            set
            {
                _keyFirstDown = value;
            }
        }

        /// <summary>
        /// Linear search of KEY_ID_STRING_ARRAY by Value, where the first equal entry wins. When
        /// nothing matches, index stays 0 and the first entry's name is returned. An id in one of
        /// the gaps, such as 120 (between 114 and 130), therefore yields "NUL" rather than an
        /// error.
        /// </summary>
        public virtual string GetKeyString(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KEY_ID_STRING_ARRAY.Length; i++)
            {
                if (KEY_ID_STRING_ARRAY[i].Value == keyId)
                {
                    index = i;
                    break;
                }
            }
            return KEY_ID_STRING_ARRAY[index].KeyString;
        }

        /// <summary>
        /// Key layout table. Every KeyUnitArray lookup below falls back to element 0 on a miss, so
        /// the array must hold at least one entry or those lookups throw.
        /// </summary>
        public virtual KeyUnit[] KeyUnitArray
        {
            get;
        }

        /// <summary>
        /// Key ids in LED matrix order. A key's position in this array is its LED matrix index,
        /// which is what GetMatrixId and GetEmojiMatrixIds return.
        /// </summary>
        public virtual int[] MatrixIds
        {
            get;
        }

        /// <summary>
        /// Default limit of 50, overridable per model.
        /// </summary>
        public virtual int MaxStarlitCount
        {
            get { return 50; }
        }

        /// <summary>
        /// Returns the usage Value of the first KeyUnitArray entry whose Id equals keyId. As with
        /// GetKeyString, a miss falls back to element 0's value.
        /// </summary>
        public virtual byte GetKeyValue(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId)
                {
                    index = i;
                    break;
                }
            }
            return KeyUnitArray[index].Value;
        }

        /// <summary>
        /// Same search by Id as GetKeyValue, returning the entry's outline points that place the
        /// key label. An unknown id gives element 0's points.
        /// </summary>
        public virtual PointCollection GetKeyPosition(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId)
                {
                    index = i;
                    break;
                }
            }
            return KeyUnitArray[index].PositionPoints;
        }

        /// <summary>
        /// Same search by Id, returning the entry's path data string. It is not virtual, so derived
        /// keyboards change its result only through KeyUnitArray.
        /// </summary>
        public string GetKeyShapesData(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId)
                {
                    index = i;
                    break;
                }
            }
            return KeyUnitArray[index].PathData;
        }

        /// <summary>
        /// Returns the position of keyId in MatrixIds, which is its LED matrix index. Example: with
        /// MatrixIds {1, 2, 18}, key 18 gives 2. When keyId is absent the result is 0.
        /// </summary>
        public virtual int GetMatrixId(int keyId)
        {
            int index = 0;
            for (int i = 0; i < MatrixIds.Length; i++)
            {
                if (keyId == (MatrixIds[i]))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Key map tables for the normal and Fn layers, virtual with no value in this class.
        /// </summary>
        public virtual ProfileKeyButtonParam[] KeyMap
        {
            get;
        }

        public virtual ProfileKeyButtonParam[] FnKeyMap
        {
            get;
        }

        /// <summary>
        /// Two-step lookup that turns a HID usage value into a position in the default normal-layer
        /// list. It first finds the KeyUnitArray entry whose Value matches, then the position of
        /// that entry's Id within ProfileDefalut.ButtonsParam. Example: if the Left Win usage sits
        /// in the entry with Id 98 and the default list holds key 98 at position 75, the result is
        /// 75. An unmatched usage gives -1. Callers index profile ButtonsParam lists with the
        /// result, so those lists must follow the default order.
        /// </summary>
        public virtual int GetKeyIndex(int value)
        {
            int index = -1;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Value == value)
                {
                    index = i;
                    break;
                }
            }
            if (index >= 0)
            {
                int keyId = KeyUnitArray[index].Id;
                int j = 0;
                foreach (ProfileKeyButtonParam buttonParam in ProfileDefalut.ButtonsParam)
                {
                    if (keyId == buttonParam.KeyId)
                    {
                        index = j;
                        break;
                    }
                    j++;
                }
            }
            return index;
        }

        /// <summary>
        /// Builds the factory-default assignment of one key on one layer. Layer 0 searches the
        /// default normal list and any other layer value the default Fn list. The list is cloned
        /// before the search. When the key is not listed, the unit keeps only its KeyId and the
        /// FunctionId and Data that KeyButtonUnit starts with. keyId is cast to byte, so values
        /// above 255 wrap.
        /// </summary>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            KeyButtonUnit unit = new KeyButtonUnit();
            unit.KeyId = (byte)keyId;
            List<ProfileKeyButtonParam> listButtonParam;
            if (layer == 0)
            {
                listButtonParam = Clone<List<ProfileKeyButtonParam>>(ProfileDefalut.ButtonsParam);
            }
            else
            {
                listButtonParam = Clone<List<ProfileKeyButtonParam>>(ProfileDefalut.FnButtonsParam);
            }
            foreach (ProfileKeyButtonParam buttonParam in listButtonParam)
            {
                if (buttonParam.KeyId == keyId)
                {
                    unit.FunctionId = buttonParam.FunctionId;
                    // Copies exactly five bytes, so both the default entry's Data and unit.Data
                    // must be at least five bytes long or BlockCopy throws.
                    Buffer.BlockCopy(buttonParam.Data, 0, unit.Data, 0, 5);
                    break;
                }
            }
            return unit;
        }

        /// <summary>
        /// Table from HID report value to key id, read by HidValueToKeyId.
        /// </summary>
        public virtual HidKeyParameter[] HidKeyMap
        {
            get;
        }

        /// <summary>
        /// Returns the KeyId of the first HidKeyMap entry whose Value matches, or -1 when none
        /// does. GetHidKeyParam passes its decoded value here, so a decoded 0 maps to whichever
        /// entry, if any, has Value 0.
        /// </summary>
        public int HidValueToKeyId(int value)
        {
            int keyId = -1;
            for (int i = 0; i < HidKeyMap.Length; i++)
            {
                if (HidKeyMap[i].Value == value)
                {
                    keyId = HidKeyMap[i].KeyId;
                    break;
                }
            }
            return keyId;
        }

        /// <summary>
        /// Factory for the display entries built by GetFunctionParam and RefreshFunctionParam, so a
        /// derived keyboard can return its own KeyParam subtype. The defaults mark the entry as not
        /// custom and on the normal layer.
        /// </summary>
        public virtual KeyParam NewKeyParam(int id, int keyId, byte functionId, byte[] data, DeviceBase device, bool isCustom = false, bool fnLayer = false)
        {
            return new KeyParam(id, keyId, functionId, data, device, isCustom, fnLayer);
        }

        /// <summary>
        /// Rebuilds both display lists for the selected profile from scratch. The Fn list is built
        /// first because the normal-layer pass writes into ObscFnKeyButtons at the same index, so
        /// the Fn list must be at least as long as the normal list. Each entry's id is its position
        /// in the profile list, and isCustom is true when the entry differs from the default entry
        /// at that position.
        /// </summary>
        public void GetFunctionParam()
        {
            // Positions of the Left Win and Left Alt entries in the normal list, or -1 when the
            // keyboard lacks that usage. No loop id equals -1, so a missing key is never flagged.
            int winKeyIndex = GetKeyIndex((int)HidScanKeys.KEY_LWIN);
            int macKeyIndex = GetKeyIndex((int)HidScanKeys.KEY_LOPT);
            ObscFnKeyButtons.Clear();

            // The profile is picked by sel_profile_id as a position in ObscProfiles, so that index
            // must be valid.
            List<ProfileKeyButtonParam> listFnButtonParam = ObscProfiles[sel_profile_id].FnButtonsParam;
            var id = 0;
            foreach (ProfileKeyButtonParam buttonParam in listFnButtonParam)
            {
                // Compares against the default Fn entry at the same position, so custom status
                // depends on the profile list following the default order.
                bool isCustom = !buttonParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, true));
                var keyParam = NewKeyParam(id, buttonParam.KeyId, buttonParam.FunctionId, buttonParam.Data, this, isCustom, true);
                // ProfileN stores a profile id in Data[0]. It shows that profile's name, or a
                // "not existing" text when no such profile is listed.
                if ((byte)FunctionIndex.ProfileN == buttonParam.FunctionId)
                {
                    bool isExist = false;
                    foreach (var info in ObscProfileInfo)
                    {
                        if (buttonParam.Data[0] == info.ProfileId)
                        {
                            keyParam.Name = keyParam.Context = info.Name;
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                    {
                        keyParam.Context = keyParam.Name = GetLanguageString((int)LangKey.DesignatedProfileDosNotExsit);//"Not Existing"
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType2 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType3 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType4 == buttonParam.FunctionId)
                {
                    // Macro entries keep the name NewKeyParam gave them unless the stored name is
                    // non-empty.
                    if (buttonParam.Name != null && buttonParam.Name.Length > 0)
                    {
                        keyParam.Name = string.Format("{0}", buttonParam.Name);
                    }
                }
                else if ((byte)FunctionIndex.Program == buttonParam.FunctionId)
                {
                    // Program and Text entries take Context and Name separately. Website and
                    // AIButton use Context for both, so their label shows the stored context text.
                    keyParam.Context = string.Format("{0}", buttonParam.Context);
                    keyParam.Name = buttonParam.Name;
                }
                else if ((byte)FunctionIndex.Website == buttonParam.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", buttonParam.Context);
                }
                else if ((byte)FunctionIndex.AIButton == buttonParam.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", buttonParam.Context);
                }
                else if ((byte)FunctionIndex.Text == buttonParam.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", buttonParam.Context);
                    keyParam.Name = string.Format("{0}", buttonParam.Name);
                }
                // Entries are appended in list order, so ObscFnKeyButtons[id] matches
                // FnButtonsParam[id].
                ObscFnKeyButtons.Add(keyParam);
                id++;
            }

            ObscKeyButtons.Clear();
            // The normal layer comes from the same selected profile.
            List<ProfileKeyButtonParam> listButtonParam = ObscProfiles[sel_profile_id].ButtonsParam;
            id = 0;
            foreach (ProfileKeyButtonParam buttonParam in listButtonParam)
            {
                bool isCustom = !buttonParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, false));
                // Under Win lock one more entry is flagged custom even if it equals the default:
                // the Alt entry in Mac mode, otherwise the Win entry. Without Win lock this flag
                // stays false.
                bool isWinMacCustom = false;
                if (IsWinLock)
                {
                    if (IsMacMode)
                    {
                        isWinMacCustom = id == macKeyIndex;
                    }
                    else
                    {
                        isWinMacCustom = id == winKeyIndex;
                    }
                }
                var keyParam = NewKeyParam(id, buttonParam.KeyId, buttonParam.FunctionId, buttonParam.Data, this, isCustom || isWinMacCustom);
                // ProfileN naming works as in the Fn pass. Other function ids keep the labels
                // NewKeyParam produced.
                if ((byte)FunctionIndex.ProfileN == buttonParam.FunctionId)
                {
                    bool isExist = false;
                    foreach (var info in ObscProfileInfo)
                    {
                        if (buttonParam.Data[0] == info.ProfileId)
                        {
                            keyParam.Context = info.Name;
                            keyParam.Name = info.Name;
                            isExist = true;
                            break; ;
                        }
                    }
                    if (!isExist)
                    {
                        keyParam.Context = keyParam.Name = GetLanguageString((int)LangKey.DesignatedProfileDosNotExsit);//"Not Existing"
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType2 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType3 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType4 == buttonParam.FunctionId)
                {
                    if (buttonParam.Name != null && buttonParam.Name.Length > 0)
                    {
                        keyParam.Name = string.Format("{0}", buttonParam.Name);

                    }
                }
                else if ((byte)FunctionIndex.Program == buttonParam.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", buttonParam.Context);
                    keyParam.Name = buttonParam.Name;
                }
                else if ((byte)FunctionIndex.Website == buttonParam.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", buttonParam.Context);
                }
                else if ((byte)FunctionIndex.AIButton == buttonParam.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", buttonParam.Context);
                }
                else if ((byte)FunctionIndex.Text == buttonParam.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", buttonParam.Context);
                    keyParam.Name = string.Format("{0}", buttonParam.Name);
                }

                // A normal-layer key assigned VendorKey with data 64 disables the Fn entry at
                // the same index. The Fn entry is also marked custom, unless the key is 107
                // (listed as "Fn").
                if (keyParam.FunctionId == (byte)FunctionIndex.VendorKey && keyParam.Data[0] == 64)
                {
                    // The Fn list was built first, so this overrides the IsEnabled and IsCustom
                    // values the Fn entry got there.
                    ObscFnKeyButtons[id].IsEnabled = false;
                    if (keyParam.KeyId != 107)
                        ObscFnKeyButtons[id].IsCustom = true;
                }

                // Appended in order, so ObscKeyButtons[id] matches ButtonsParam[id] and the
                // ObscFnKeyButtons index used above.
                ObscKeyButtons.Add(keyParam);
                id++;
            }
        }

        /// <summary>
        /// Updates the display lists in place after the selected profile changed, rebuilding only
        /// entries whose FunctionId or Data differ from what is shown. It indexes ObscFnKeyButtons
        /// and ObscKeyButtons by position without appending. GetFunctionParam must therefore have
        /// filled them first from a profile with the same list lengths, or the indexer throws.
        /// </summary>
        public void RefreshFunctionParam()
        {
            int winKeyIndex = GetKeyIndex((int)HidScanKeys.KEY_LWIN);
            int macKeyIndex = GetKeyIndex((int)HidScanKeys.KEY_LOPT);

            List<ProfileKeyButtonParam> listFnButtonParam = ObscProfiles[sel_profile_id].FnButtonsParam;
            var id = 0;
            foreach (ProfileKeyButtonParam buttonParam in listFnButtonParam)
            {
                // Unchanged Fn entries are kept as they are, including any IsEnabled or IsCustom
                // value set earlier.
                if (buttonParam.FunctionId == ObscFnKeyButtons[id].FunctionId && EqualsBytes(buttonParam.Data, ObscFnKeyButtons[id].Data))
                {
                    id++;
                    continue;
                }
                bool isCustom = !buttonParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, true));
                var keyParam = NewKeyParam(id, buttonParam.KeyId, buttonParam.FunctionId, buttonParam.Data, this, isCustom, true);
                if ((byte)FunctionIndex.ProfileN == buttonParam.FunctionId)
                {
                    bool isExist = false;
                    foreach (var info in ObscProfileInfo)
                    {
                        if (buttonParam.Data[0] == info.ProfileId)
                        {
                            keyParam.Name = keyParam.Context = info.Name;
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                    {
                        keyParam.Context = keyParam.Name = GetLanguageString((int)LangKey.DesignatedProfileDosNotExsit);//"Not Existing"
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType2 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType3 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType4 == buttonParam.FunctionId)
                {
                    if (buttonParam.Name != null && buttonParam.Name.Length > 0)
                    {
                        keyParam.Name = string.Format("{0}", buttonParam.Name);
                    }
                }
                else if ((byte)FunctionIndex.Program == buttonParam.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", buttonParam.Context);
                    keyParam.Name = buttonParam.Name;
                }
                else if ((byte)FunctionIndex.Website == buttonParam.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", buttonParam.Context);
                }
                else if ((byte)FunctionIndex.AIButton == buttonParam.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", buttonParam.Context);
                }
                else if ((byte)FunctionIndex.Text == buttonParam.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", buttonParam.Context);
                    keyParam.Name = string.Format("{0}", buttonParam.Name);
                }
                // Replaces rather than appends, so positions stay aligned with FnButtonsParam.
                ObscFnKeyButtons[id] = keyParam;
                id++;
            }

            List<ProfileKeyButtonParam> listButtonParam = ObscProfiles[sel_profile_id].ButtonsParam;
            id = 0;
            foreach (ProfileKeyButtonParam buttonParam in listButtonParam)
            {
                // The Win and Alt entries are rebuilt on every refresh even when unchanged, so
                // their custom flag follows the current Win lock and Mac mode state. Example: with
                // winKeyIndex 75, the entry at position 75 is always rebuilt.
                if (buttonParam.FunctionId == ObscKeyButtons[id].FunctionId && EqualsBytes(buttonParam.Data, ObscKeyButtons[id].Data) && winKeyIndex != id && macKeyIndex != id)
                {
                    id++;
                    continue;
                }

                bool isCustom = !buttonParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, false));
                bool isWinMacCustom = false;
                if(IsWinLock)
                {
                    if(IsMacMode)
                    {
                        isWinMacCustom = id == macKeyIndex;
                    }
                    else
                    {
                        isWinMacCustom = id == winKeyIndex;
                    }
                }
                var keyParam = NewKeyParam(id, buttonParam.KeyId, buttonParam.FunctionId, buttonParam.Data, this, isCustom || isWinMacCustom);
                if ((byte)FunctionIndex.ProfileN == buttonParam.FunctionId)
                {
                    bool isExist = false;
                    foreach (var info in ObscProfileInfo)
                    {
                        if (buttonParam.Data[0] == info.ProfileId)
                        {
                            keyParam.Context = info.Name;
                            keyParam.Name = info.Name;
                            isExist = true;
                            break; ;
                        }
                    }
                    if (!isExist)
                    {
                        keyParam.Context = keyParam.Name = GetLanguageString((int)LangKey.DesignatedProfileDosNotExsit);//"Not Existing"
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType2 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType3 == buttonParam.FunctionId || (byte)FunctionIndex.MacroType4 == buttonParam.FunctionId)
                {
                    if (buttonParam.Name != null && buttonParam.Name.Length > 0)
                    {
                        keyParam.Name = string.Format("{0}", buttonParam.Name);

                    }
                }
                else if ((byte)FunctionIndex.Program == buttonParam.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", buttonParam.Context);
                    keyParam.Name = buttonParam.Name;
                }
                else if ((byte)FunctionIndex.Website == buttonParam.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", buttonParam.Context);
                }
                else if ((byte)FunctionIndex.AIButton == buttonParam.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", buttonParam.Context);
                }
                else if ((byte)FunctionIndex.Text == buttonParam.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", buttonParam.Context);
                    keyParam.Name = string.Format("{0}", buttonParam.Name);
                }

                // The VendorKey rule from GetFunctionParam runs here only for normal entries
                // rebuilt in this pass.
                if (keyParam.FunctionId == (byte)FunctionIndex.VendorKey && keyParam.Data[0] == 64)
                {
                    ObscFnKeyButtons[id].IsEnabled = false;
                    if(keyParam.KeyId != 107)
                        ObscFnKeyButtons[id].IsCustom = true;
                }

                // Replaces in place, keeping the index shared with ObscFnKeyButtons.
                ObscKeyButtons[id] = keyParam;
                id++;
            }
        }

        /// <summary>
        /// Overridable filler for one label. The default fills it from listButtons[id] with the
        /// key's name and outline, and both GetKeyString and GetKeyPosition fall back to the first
        /// table entry for an unknown key.
        /// </summary>
        public virtual void SetKeyLabelParam(List<KeyButtonParamBase> listButtons, KeyLabelParam keyLabelParam, int id, int keyId)
        {
            keyLabelParam.SetKeyLabelParam(id, listButtons[id], GetKeyString(keyId), this, 0, 3, GetKeyPosition(keyId));
        }

        /// <summary>
        /// Turns each button entry into a label in the same order, so label i belongs to
        /// listButtons[i], and an empty list gives an empty result. For each entry it copies the
        /// function and the first five data bytes. It then applies SetUneditableKey, fills the name
        /// and position, and sets Unstorable from IsUnstorability against CurrentProfile.
        /// </summary>
        public virtual List<LabelParamBase> KeyParamToKeyLabelParam(List<KeyButtonParamBase> listButtons)
        {
            List<LabelParamBase> listLabelParams = new List<LabelParamBase>();
            int len = listButtons.Count;
            for (int i = 0; i < len; i++)
            {
                var keyLabelParam = new KeyLabelParam();
                keyLabelParam.FunctionId = listButtons[i].FunctionId;
                // A fresh five-byte buffer, so the label does not share the button's Data array.
                // The source must hold at least five bytes.
                keyLabelParam.Data = new byte[5];
                Buffer.BlockCopy(listButtons[i].Data, 0, keyLabelParam.Data, 0, 5);
                keyLabelParam.ToolTipUnstorability = (GetLanguageString((int)LangKey.Unstorability));
                keyLabelParam.KeyId = listButtons[i].KeyId;
                int keyId = listButtons[i].KeyId;
                SetUneditableKey(keyId, listButtons[i]);
                SetKeyLabelParam(listButtons, keyLabelParam, i, keyId);
                keyLabelParam.Unstorable = IsUnstorability(listButtons[i].ToKeyButtonParam(),CurrentProfile);

                listLabelParams.Add(keyLabelParam);
            }

            return listLabelParams;
        }

        /// <summary>
        /// Disables editing for key 107 (listed as "Fn" in the key names), for buttons whose
        /// FunctionId is one of the listed values, and for VendorKey buttons whose first data byte
        /// is 160 through 165. It only ever sets IsEnabled to false, so an already disabled button
        /// stays disabled. Example: a VendorKey button with Data[0] 163 is disabled, while one with
        /// 166 is left unchanged.
        /// </summary>
        public virtual void SetUneditableKey(int keyId, KeyButtonParamBase keyButton)
        {
            if (keyId == 107 || keyButton.FunctionId == 39 || keyButton.FunctionId == 40 || keyButton.FunctionId == 41 || keyButton.FunctionId == 42 
                || keyButton.FunctionId == 43 || keyButton.FunctionId == 48 || keyButton.FunctionId == 47 || keyButton.FunctionId == 44
                || keyButton.FunctionId == 45 || keyButton.FunctionId == 46 || keyButton.FunctionId == 56 || keyButton.FunctionId == 58
                || keyButton.FunctionId == 59 || keyButton.FunctionId == 60 || keyButton.FunctionId == 61)
            {
                keyButton.IsEnabled = false;
            }
            else if (keyButton.FunctionId == (byte)FunctionIndex.VendorKey && keyButton.Data[0] >= 160 && keyButton.Data[0] <= 165)
            {
                keyButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// False in this class. It gates the status read in GetMemorryProfiles and the Mac-mode
        /// skip in SaveMemorryProfileFunction.
        /// </summary>
        public virtual bool IsSuportWinLock
        {

            get;
        }

        /// <summary>
        /// Notifies only on an actual change, so setting the same value twice raises one
        /// notification.
        /// </summary>
        public bool IsWinLock
        {
            get
            {
                return _isWinLock;
            }
            set
            {
                if (value != _isWinLock)
                {
                    _isWinLock = value;

                    NotifyPropertyChanged("IsWinLock");
                }
            }
        }

        /// <summary>
        /// Same change-only notification as IsWinLock.
        /// </summary>
        public bool IsMacMode
        {
            get
            {
                return _isMacMode;
            }
            set
            {
                if (value != _isMacMode)
                {
                    _isMacMode = value;

                    NotifyPropertyChanged("IsMacMode");
                }
            }
        }

        /// <summary>
        /// Reads the physical layout from the device and fills KeyButtonIdList, KeyButtonCount,
        /// IsVirtual and, for LED devices, RegionList. It must run before profiles are loaded. It
        /// returns false when no key ids come back, when an LED device returns no LED ids, or when
        /// the last LED attribute read fails.
        /// </summary>
        public override bool GetHardWare()
        {
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            // A fresh 256-entry array, so every key starts as non-virtual before AddVirtualKey
            // marks any.
            IsVirtual = new bool[256];
            bool ret;

            uint key_count = 0;
            int retry = 0;
            // Retries up to five reads while fewer ids come back than there are default buttons.
            // Example: with 104 default buttons, a read returning 98 ids is repeated. After the
            // fifth attempt the last result is kept whatever its count.
            do
            {
                byte[] press_key_id_list = new byte[256];
                key_count = HidDevice.GetKeyIdList(ref press_key_id_list, 256);
                KeyButtonIdList = press_key_id_list;
                retry++;
            } while (key_count < ProfileDefalut.ButtonsParam.Count && retry < 5);
            // Counts the non-zero bytes of the whole list rather than using key_count, so
            // KeyButtonCount is the number of non-zero ids.
            KeyButtonCount = 0;
            foreach(var id in KeyButtonIdList)
            {
                if (id != 0)
                    KeyButtonCount++;
            }
            ret = (KeyButtonCount != 0);
            // AddVirtualKey runs only when at least one id was read.
            if (ret == true)//row BZ2 matrix data
            {
                AddVirtualKey();
            }
            if (ret && IsLedDevice == true)
            {
                byte[] _led_id_list = new byte[256];
                int led_retry = 0;
                uint led_count;
                // Up to five attempts. led_count is unsigned, so the loop stops at the first
                // non-zero count.
                do
                {
                    led_count = HidDevice.GetLedIdList(ref _led_id_list, _led_id_list.Length);
                    led_retry++;
                } while (led_count <= 0 && led_retry < 5);

                ret = led_count != 0;
                if (!ret)
                    return ret;

                // Each LED id becomes a region whose ID is its position and whose name id and type
                // come from RegionNameLangId and LedRegionType at that position, so those tables
                // need at least led_count entries.
                RegionList.Clear();
                for (int i = 0; i < led_count; i++)
                {
                    TgLedRegion region = new TgLedRegion();
                    region.LedId = _led_id_list[i];
                    region.ID = i;
                    region.NameId = RegionNameLangId[i];
                    List<byte> effectList = new List<byte>();
                    // A region whose attribute read fails is left out of RegionList. ret then
                    // holds the result of the last read, and that result decides the battery and
                    // performance queries below and the return value.
                    ret = HidDevice.GetLedAttribute(region.LedId, out region.LedType, out region.Fps, out region.MatrixX, out region.MatrixY, out effectList);
                    
                    if (ret == true)
                    {
                        region.EffectList.Clear();
                        foreach (var effect in effectList)
                        {
                            // Only effect numbers 0 to 22 and 24 to 32 are kept, while 23 and
                            // anything above 32 are dropped. Example: a device list {1, 23, 27,
                            // 40} leaves {1, 27}.
                            if (effect < 23)
                            {
                                region.EffectList.Add(effect);
                            }
                            else if (effect == 25 || effect == 26 || effect == 27 ||
                                effect == 30 || effect == 31 || effect == 32 ||
                                effect == 24 || effect == 29 || effect == 28)//Additional effects
                            {
                                region.EffectList.Add(effect);
                            }
                        }
                        if (!(this is  ILedV2))
                        {
                            region.LedType = LedRegionType[i];
                        }
                        else
                        {
                            region.LedType = LedRegionType[i];
                        }
                        
                        // Dynamic parameters are initialised after the type is set. SortLedEffect
                        // then reorders the kept effects before the region is added.
                        region.InitLedDynamicParam();

                        LedInterface.SortLedEffect<ILed>((ILed)this, i, ref region.EffectList);
                        RegionList.Add(region);
                    }
                }

            }
            // Battery and performance state are read only when the earlier steps succeeded and the
            // keyboard implements the matching interface.
            if (ret && this is IBattery)
            {
                IBattery batDevice = (IBattery)this;
                byte status = 0;
                byte level = 0;
                byte maxLevel = 0;
                byte criticalLevel = 0;
                BatteryInterface.GetBattery(batDevice, ref status, ref level, ref maxLevel, ref criticalLevel);
            }

            if (ret && this is IPerformaceInterface)
            {
                byte status = 0;
                HidDevice.GetPerformaceStatus(ref status);
                IPerformaceInterface obj = this as IPerformaceInterface;
                if (obj != null)
                    obj.PerformaceStatus = status;
            }
            return ret;
        }

        /// <summary>
        /// Takes the hardware layout from another keyboard instead of reading the device. It copies
        /// KeyButtonCount bytes of the key id list and of the virtual flags, so both arrays here
        /// must already exist and be at least that long. For an LED device it also requires at
        /// least one region in the source.
        /// </summary>
        public override bool CopyHardWare(DeviceBase device)
        {
            TgKeyboard other = device as TgKeyboard;
            if (other == null)
                return false;

            KeyButtonCount = other.KeyButtonCount;
            if (KeyButtonCount == 0)
                return false;

            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            Buffer.BlockCopy(other.KeyButtonIdList, 0, KeyButtonIdList, 0, (int)KeyButtonCount);
            Buffer.BlockCopy(other.IsVirtual, 0, IsVirtual, 0, (int)KeyButtonCount);
            bool ret = false;
            if (IsLedDevice)
            {
                ret = other.RegionList.Count > 0;
                if (!ret)
                    return ret;

                // A new list holding the same region objects as the source. Changing a region
                // affects both keyboards, but adding or removing regions does not.
                RegionList = new List<TgLedRegion>(other.RegionList);
            }

            return ret;
        }

        /// <summary>
        /// Loads one profile from device memory. A selId below MAX_MEMORY_PROFILE maps to onboard
        /// id selId + 1, while any other selId reads onboard profile 1 but creates a non-onboard
        /// profile. Example: selId 2 reads onboard profile 3.
        /// </summary>
        public override bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            bool is_onboard_profile = selId < MAX_MEMORY_PROFILE;
            byte onboardProfileId = (byte)(is_onboard_profile ? selId + 1 : 1);

            byte[] _name = new byte[121];
            // The name comes back as UTF-16 bytes in a 121-byte buffer. When the first byte is
            // zero, decoding starts one byte later. Example: name_len 10 gives five characters.
            uint name_len = HidDevice.GetProfileName(onboardProfileId, ref _name, (byte)_name.Length);
            string profileName = "";
            if (name_len > 0)
            {
                if (_name[0] != 0)
                    profileName = Encoding.Unicode.GetString(_name, 0, (int)name_len);
                else
                    profileName = Encoding.Unicode.GetString(_name, 1, (int)name_len);
            }
            // An empty name or the literal "default" becomes "Profile N" with the onboard id, e.g.
            // "Profile 1".
            if ("" == profileName || profileName.CompareTo("default") == 0)
                profileName = string.Format("Profile {0}", onboardProfileId);

            profile = CreateProfile(selId, onboardProfileId, profileName, is_onboard_profile);

            // Relies on CreateProfile returning a TgKeyboardProfile, whose key lists are filled in
            // place here. LED parameters are read only after the key read succeeded.
            var profileMouse = profile as TgKeyboardProfile;
            bool ret = GetKeyFunctionParamList(KeyButtonCount, KeyButtonIdList, onboardProfileId, ref profileMouse.ButtonsParam, ref profileMouse.FnButtonsParam);
            if (ret && IsSupportLed)
            {
                LedInterface.GetLedParam(this, onboardProfileId, ref profileMouse.LedParams);
            }

            return ret;
        }

        /// <summary>
        /// Loads every profile id the device lists into a new collection, then reads the Win lock
        /// and Mac mode state. A zero count leaves the collection empty and both flags untouched. A
        /// failed key read returns the profiles loaded so far, also without updating the flags.
        /// </summary>
        public override void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            memProfiles = new ObservableCollection<ProfileBase>();
            uint count;
            byte[] Id_list;
            count = GetProfileIdList(out Id_list);
            if (count == 0)//error or timeout
                return;
            for (int i = 0; i < count; i++)
            {
                byte[] _name = new byte[121];
                uint name_len = HidDevice.GetProfileName(Id_list[i], ref _name, (byte)_name.Length);
                string profileName = "";
                if (name_len > 0)
                {
                    if (_name[0] != 0)
                        profileName = Encoding.Unicode.GetString(_name, 0, (int)name_len);
                    else
                        profileName = Encoding.Unicode.GetString(_name, 1, (int)name_len);
                }
                // Only an empty name is replaced here.
                if ("" == profileName)
                    profileName = string.Format("Profile {0}", Id_list[i]);

                // The collection index i becomes the profile's ID and the device id becomes its
                // ProfileId.
                TgKeyboardProfile profileKeyboard = CreateProfile(i, Id_list[i], profileName, true) as TgKeyboardProfile;
                if(!GetKeyFunctionParamList(KeyButtonCount, KeyButtonIdList, Id_list[i], ref profileKeyboard.ButtonsParam, ref profileKeyboard.FnButtonsParam))
                {
                    return;
                }
                if (IsSupportLed)
                {
                    LedInterface.GetLedParam(this, Id_list[i], ref profileKeyboard.LedParams);
                }

                memProfiles.Add(profileKeyboard);
            }

            // When Win lock is not supported, both flags are reset to false.
            bool isLock = false, isMac = false;
            if(IsSuportWinLock)
            {
                GetWinMacStatus(ref isLock, ref isMac);
            }
            IsWinLock = isLock;
            IsMacMode = isMac;
        }

        /// <summary>
        /// Clears both lists, then for each of the first total entries of id_list appends one
        /// normal-layer entry and one Fn-layer entry, so position i in both lists refers to the
        /// same key. Virtual keys get the default assignments without a device read. A failed read
        /// stops the loop, leaves the lists shorter than total, and returns false. A total of 0
        /// returns false with empty lists.
        /// </summary>
        public bool GetKeyFunctionParamList(uint total, byte[] id_list, byte profileId, ref List<ProfileKeyButtonParam> _listKeyParam, ref List<ProfileKeyButtonParam> _lisFnKeyParam)
        {
            _listKeyParam.Clear();
            _lisFnKeyParam.Clear();
            bool ret = false;
            for (int i = 0; i < total; i++)
            {
                if (IsVirtual[i])
                {
                    var def = GetKeyDefaultFunction(id_list[i], 0);
                    ProfileKeyButtonParam buttonParam = new ProfileKeyButtonParam(id_list[i], def.FunctionId, def.Data);
                    _listKeyParam.Add(buttonParam);

                    var def1 = GetKeyDefaultFunction(id_list[i], 1);
                    ProfileKeyButtonParam fnbuttonParam = new ProfileKeyButtonParam(id_list[i], def1.FunctionId, def1.Data);
                    _lisFnKeyParam.Add(fnbuttonParam);

                    ret = true;
                    continue;
                }
                byte[] data = new byte[5];
                byte functionId = 0;
                // Layer 0 is the normal layer and layer 1 the Fn layer. The Fn read comes after
                // the normal entry was added, so a Fn failure leaves the normal list one entry
                // longer than the Fn list.
                ret = HidDevice.GetKeyAssign(profileId, id_list[i], 0, ref functionId, ref data, data.Length);
                if (!ret)
                {
                    DebugString(string.Format("Normal Layer Get_Key_Assign Fail!!!, profileId={0}, key id={1}", profileId, id_list[i]));
                    break;
                }
                ProfileKeyButtonParam buttonParam1 = new ProfileKeyButtonParam(id_list[i], functionId, data);
                _listKeyParam.Add(buttonParam1);

                ret = HidDevice.GetKeyAssign(profileId, id_list[i], 1, ref functionId, ref data, data.Length);
                if (!ret)
                {
                    DebugString(string.Format("Fn Layer Get_Key_Assign Fail!!!, profileId={0}, key id={1}", profileId, id_list[i]));
                    break;
                }
                ProfileKeyButtonParam fnbuttonParam1 = new ProfileKeyButtonParam(id_list[i], functionId, data);
                _lisFnKeyParam.Add(fnbuttonParam1);

                // One millisecond pause before the next key's pair of reads.
                ToolLibrary.TimerEx.Delay(1);
            }
            return ret;
        }

        /// <summary>
        /// Stores one edited assignment in the current profile on the selected layer, backs the
        /// profile up in memory and on disk, then writes it to the device. Param.ID is the position
        /// in the layer list, not the key id. When IsUnstorability returns true, the device gets
        /// the key's default assignment while the profile and its backups keep the edited value.
        /// With no current profile it returns false and changes nothing.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            if (CurrentProfile == null)
            {
                return false;
            }
            // sel_fn_layer 0 picks the normal list and any other value the Fn list. The same value
            // is sent to the device as the layer.
            List<ProfileKeyButtonParam> listButtonParam = sel_fn_layer == 0 ? CurrentProfile.ButtonsParam : CurrentProfile.FnButtonsParam;

            int id = Param.ID;
            listButtonParam[id].FunctionId = Param.FunctionId;
            listButtonParam[id].KeyId = Param.KeyId;
            listButtonParam[id].Context = string.Format("{0}", Param.Context);
            listButtonParam[id].Name = string.Format("{0}", Param.Name);
            listButtonParam[id].CopyParam(Param.Data);
            // The clone is taken after the edit, so the backup holds the new value.
            ObscProfileBackup[sel_profile_id] = Clone<ProfileBase>(CurrentProfile);
            BackupHarddiskProfile(sel_profile_id, CurrentProfile);

            bool ret;
            if(IsUnstorability(Param.ToKeyButtonParam(), CurrentProfile))
            {
                var def = GetKeyDefaultFunction(Param.KeyId, sel_fn_layer);
                ret = HidDevice.SetKeyAssign(sel_profile, def.KeyId, sel_fn_layer, def.FunctionId, def.Data, def.Data.Length);

            }
            else
            {
                ret = HidDevice.SetKeyAssign(sel_profile, (byte)Param.KeyId, sel_fn_layer, Param.FunctionId, Param.Data, Param.Data.Length);
            }
            return ret;
        }

        /// <summary>
        /// Same as the other overload but for an explicit profile and layer. The device write goes
        /// to profile.ProfileId, while the backups are keyed by profile.ID.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer,bool saveImmediately = false)
        {
            List<ProfileKeyButtonParam> listButtonParam = layer == 0 ? profile.ButtonsParam : profile.FnButtonsParam;

            int id = Param.ID;
            listButtonParam[id].FunctionId = Param.FunctionId;
            listButtonParam[id].KeyId = Param.KeyId;
            listButtonParam[id].Context = string.Format("{0}", Param.Context);
            listButtonParam[id].Name = string.Format("{0}", Param.Name);
            listButtonParam[id].CopyParam(Param.Data);
            ObscProfileBackup[profile.ID] = Clone<ProfileBase>(profile);
            BackupHarddiskProfile(profile.ID, profile);

            bool ret;
            if (IsUnstorability(Param.ToKeyButtonParam(), profile))
            {
                var def = GetKeyDefaultFunction(Param.KeyId, layer);
                ret = HidDevice.SetKeyAssign(profile.ProfileId, def.KeyId, layer, def.FunctionId, def.Data, def.Data.Length);

            }
            else
            {
                ret = HidDevice.SetKeyAssign(profile.ProfileId, (byte)Param.KeyId, layer, Param.FunctionId, Param.Data, Param.Data.Length);
            }
            return ret;
        }

        /// <summary>
        /// Same in-memory update and backups as SetKeyButtonFunction, with no device write. It
        /// always returns true.
        /// </summary>
        public bool SaveKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer)
        {
            List<ProfileKeyButtonParam> listButtonParam = layer == 0 ? profile.ButtonsParam : profile.FnButtonsParam;
            
            int id = Param.ID;
            listButtonParam[id].FunctionId = Param.FunctionId;
            listButtonParam[id].KeyId = Param.KeyId;
            listButtonParam[id].Context = string.Format("{0}", Param.Context);
            listButtonParam[id].Name = string.Format("{0}", Param.Name);
            listButtonParam[id].CopyParam(Param.Data);
            ObscProfileBackup[profile.ID] = Clone<ProfileBase>(profile);
            BackupHarddiskProfile(profile.ID, profile);

            return true;
        }

        /// <summary>
        /// Writes a whole profile to the device: normal-layer keys first, then Fn-layer keys, then
        /// LED regions. The first failed call stops everything after it. For storable keys the
        /// device value is read first and written only when FunctionId or Data differ, so an
        /// unchanged key costs one read and no write.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase Param)
        {
            var pro = Param as TgKeyboardProfile;
            bool ret = true;
            // Without a HID device nothing is written and true is returned.
            if (HidDevice != null)
            {
                // The Left Win and Left Alt usages are looked up in KeyUnitArray and turned into
                // indexes into the default button list. GetKeyIndex returns -1 when the value is
                // absent, so the comparisons below then never match.
                int winKeyIndex = GetKeyIndex((int)HidScanKeys.KEY_LWIN);
                int macKeyIndex = GetKeyIndex((int)HidScanKeys.KEY_LOPT);

                // i counts positions in ButtonsParam so it can be compared with the two indexes
                // from GetKeyIndex.
                int i = 0;
                foreach (ProfileKeyButtonParam buttonParam in pro.ButtonsParam)
                {
                    // An unstorable assignment is always replaced by the default on the device,
                    // without comparing.
                    if(IsUnstorability(buttonParam.ToKeyButtonParam(), pro))
                    {
                        var def = GetKeyDefaultFunction(buttonParam.KeyId, 0);
                        ret = HidDevice.SetKeyAssign(Param.ProfileId, def.KeyId, 0, def.FunctionId, def.Data, def.Data.Length);
                    }
                    else
                    {
                        byte storedFunctionId = 0; byte[] storedData = new byte[5];
                        ret = HidDevice.GetKeyAssign(Param.ProfileId, (byte)buttonParam.KeyId, 0, ref storedFunctionId, ref storedData, 5);
                        // A failed read leaves ret false, so the loop ends at the check below.
                        if (ret)
                        {
                            if (storedFunctionId != buttonParam.FunctionId || EqualsBytes(buttonParam.Data, storedData) == false)
                            {
                                // With Win lock support and Mac mode on, the Win and Alt entries
                                // are not written even when they differ from the device, and ret
                                // keeps the successful read result.
                                if (!(IsSuportWinLock && IsMacMode && (i == winKeyIndex || i == macKeyIndex)))
                                    ret = HidDevice.SetKeyAssign(Param.ProfileId, (byte)buttonParam.KeyId, 0, buttonParam.FunctionId, buttonParam.Data, buttonParam.Data.Length);
                            }
                        }
                    }
                    // The index advances for every key, so i lines up with the list position
                    // used for winKeyIndex and macKeyIndex.
                    i++;
                    
                    if (ret == false) { break; }
                }


                // The Fn layer has no Win and Alt exception and keeps no position counter.
                foreach (ProfileKeyButtonParam buttonParam in pro.FnButtonsParam)
                {
                    if (IsUnstorability(buttonParam.ToKeyButtonParam(), pro))
                    {
                        var def = GetKeyDefaultFunction(buttonParam.KeyId, 1);
                        ret = HidDevice.SetKeyAssign(Param.ProfileId, def.KeyId, 1, def.FunctionId, def.Data, def.Data.Length);
                    }
                    else
                    {
                        byte storedFunctionId = 0; byte[] storedData = new byte[5];
                        ret = HidDevice.GetKeyAssign(Param.ProfileId, (byte)buttonParam.KeyId, 1, ref storedFunctionId, ref storedData, 5);
                        if (ret)
                        {
                            if (storedFunctionId != buttonParam.FunctionId || EqualsBytes(buttonParam.Data, storedData) == false)
                            {
                                ret = HidDevice.SetKeyAssign(Param.ProfileId, (byte)buttonParam.KeyId, 1, buttonParam.FunctionId, buttonParam.Data, buttonParam.Data.Length);
                            }
                        }
                    }
                    

                    if (ret == false) { break; }
                }

                if(ret && IsLedDevice)
                {
                    foreach (ProfileLedParam ledparam in pro.LedParams)
                    {
                        byte activeEffect = ledparam.ActiveEffect;
                        // ledparam.ID indexes the default LedParams, so the default profile and
                        // this profile must list regions in the same order.
                        if (activeEffect >= (byte)LedEffect.ADAPTIVE)
                        {
                            activeEffect = ProfileDefalut.LedParams[ledparam.ID].ActiveEffect;
                        }
                        // The effect and the brightness both go to Param.ProfileId.
                        ret = HidDevice.SetLedEffect(Param.ProfileId, ledparam.RegionId, activeEffect,
                                    ledparam.Flag, ledparam.Speed, ledparam.ColorList);
                        if (ret)
                        {
                            // Brightness is written only after the effect write succeeded.
                            ret = HidDevice.SetLedBrigtness(Param.ProfileId, ledparam.RegionId, ledparam.Brightness);
                        }
                        if (ret == false) { break; }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes only the entries that differ from profileOnboard, the profile as already stored
        /// on the device, comparing by position. The layer and LED lists of both profiles must line
        /// up, and profileOnboard's lists must be at least as long. Unlike the one-argument
        /// overload, it does not read the device and has no Win and Alt exception. It returns true
        /// when HidDevice is null or nothing differs.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase profile, ProfileBase profileOnboard)
        {
            bool ret = true;
            if (HidDevice != null)
            {

                int i = 0;
                // profileOnboard.ButtonsParam is indexed by the same position i.
                foreach (ProfileKeyButtonParam buttonParam in profile.ButtonsParam)
                {
                    if (!profileOnboard.ButtonsParam[i].Compare(buttonParam))
                    {
                        if (IsUnstorability(buttonParam.ToKeyButtonParam(), profile))
                        {
                            var def = GetKeyDefaultFunction(buttonParam.KeyId, 0);
                            ret = HidDevice.SetKeyAssign(profile.ProfileId, def.KeyId, 0, def.FunctionId, def.Data, def.Data.Length);
                        }
                        else
                        {
                            ret = HidDevice.SetKeyAssign(profile.ProfileId, (byte)buttonParam.KeyId, 0, buttonParam.FunctionId, buttonParam.Data, buttonParam.Data.Length);
                        }
                        
                    }
                    i++;
                    if (ret == false) { break; }
                }
                // The position counter restarts for the Fn list.
                i = 0;
                foreach (ProfileKeyButtonParam buttonParam in profile.FnButtonsParam)
                {
                    if (!profileOnboard.FnButtonsParam[i].Compare(buttonParam))
                    {
                        if (IsUnstorability(buttonParam.ToKeyButtonParam(), profile))
                        {
                            var def = GetKeyDefaultFunction(buttonParam.KeyId, 1);
                            ret = HidDevice.SetKeyAssign(profile.ProfileId, def.KeyId, 1, def.FunctionId, def.Data, def.Data.Length);
                        }
                        else
                        {
                            ret = HidDevice.SetKeyAssign(profile.ProfileId, (byte)buttonParam.KeyId, 1, buttonParam.FunctionId, buttonParam.Data, buttonParam.Data.Length);
                        }
                        
                    }
                    i++;
                    if (ret == false) { break; }
                }

                if (ret && IsLedDevice)
                {
                    foreach (ProfileLedParam ledparam in profile.LedParams)
                    {
                        // LED entries are matched by ledparam.ID rather than by loop position.
                        ProfileLedParam on = profileOnboard.LedParams[ledparam.ID];
                        if (!ledparam.Compare(on))
                        {
                            byte activeEffect = ledparam.ActiveEffect;
                            if (activeEffect >= (byte)LedEffect.ADAPTIVE)
                            {
                                activeEffect = ProfileDefalut.LedParams[ledparam.ID].ActiveEffect;
                            }
                            ret = HidDevice.SetLedEffect(profile.ProfileId, ledparam.RegionId, activeEffect,
                                        ledparam.Flag, ledparam.Speed, ledparam.ColorList);
                            if (ret)
                            {
                                ret = HidDevice.SetLedBrigtness(profile.ProfileId, ledparam.RegionId, ledparam.Brightness);
                            }
                            
                        }
                        if (ret == false) { break; }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Swaps the assignments of the Left Win and Left Alt entries in the selected profile and
        /// writes both to the device on the normal layer. Both indexes come from GetKeyIndex, so
        /// the keyboard must have both usages, or indexing with -1 throws.
        /// </summary>
        public virtual void WinMacSwitch()
        {
            int profileId = sel_profile_id;
            int sel_WinKeyIndex = GetKeyIndex((int)HidScanKeys.KEY_LWIN);
            int sel_MacKeyIndex = GetKeyIndex((int)HidScanKeys.KEY_LOPT);
            ProfileBase profile = ObscProfiles[profileId];

            ProfileKeyButtonParam profileButtonCpoy = new ProfileKeyButtonParam();
            ProfileKeyButtonParam winButtonParam = profile.ButtonsParam[sel_WinKeyIndex];
            ProfileKeyButtonParam macButtonParam = profile.ButtonsParam[sel_MacKeyIndex];

            // Three-way swap through a spare object. Afterwards the KeyIds are restored, so each
            // entry keeps its own key and only function and data trade places. Example: a Win
            // entry with key 98 and function A and an Alt entry with key 99 and function B end as
            // key 98 with B and key 99 with A.
            profileButtonCpoy.Copy(winButtonParam);
            winButtonParam.Copy(macButtonParam);
            macButtonParam.Copy(profileButtonCpoy);
            macButtonParam.KeyId = winButtonParam.KeyId;
            winButtonParam.KeyId = profileButtonCpoy.KeyId;

            // Each write goes through SetKeyButtonFunction, so each one also backs the profile up
            // and sends the default instead when the assignment is unstorable.
            KeyButtonParamBase keyParam = new KeyButtonParamBase(sel_WinKeyIndex, winButtonParam.KeyId, winButtonParam.FunctionId, winButtonParam.Data, this, false, false);
            SetKeyButtonFunction(keyParam, profile, 0, false);

            KeyButtonParamBase keyParamMac = new KeyButtonParamBase(sel_MacKeyIndex, macButtonParam.KeyId, macButtonParam.FunctionId, macButtonParam.Data, this, false, false);
            SetKeyButtonFunction(keyParamMac, profile, 0, false);
        }

        /// <summary>
        /// The device reports each flag as a byte, and only 1 counts as true. The returned bool is
        /// the result of the HID call.
        /// </summary>
        public virtual bool GetWinMacStatus(ref bool isLock, ref bool isMac)
        {
            byte _isLock = 0, _isMac = 0;
            bool ret = HidDevice.GetWinLockAndMacStatus(ref _isLock, ref _isMac);
            isLock = (_isLock == 1);
            isMac = (_isMac == 1);
            return ret;
        }

        /// <summary>
        /// Switches the given profile into or out of Mac mode and sets this keyboard's IsMacMode to
        /// match. The Win and Alt entries swap function and data only when the requested mode
        /// differs from profile.IsMacMode, so two calls with the same mode swap once. Changes go to
        /// memory and backups through SaveKeyButtonFunction, not to the device.
        /// </summary>
        public virtual void SetWinMacStatus(bool isLock, bool isMac, ref ProfileBase profile)
        {
            int sel_WinKeyIndex = GetKeyIndex((int)HidScanKeys.KEY_LWIN);
            int sel_MacKeyIndex = GetKeyIndex((int)HidScanKeys.KEY_LOPT);

            ProfileKeyButtonParam profileButtonCopy = new ProfileKeyButtonParam();
            ProfileKeyButtonParam winButtonParam = profile.ButtonsParam[sel_WinKeyIndex];
            ProfileKeyButtonParam macButtonParam = profile.ButtonsParam[sel_MacKeyIndex];

            // Entering Mac mode swaps the pair. If the profile is already in Mac mode, only the
            // flag and the backups are refreshed.
            if (isMac)
            {
                if (!profile.IsMacMode)
                {
                    
                    profile.IsMacMode = IsMacMode = true;
                    {
                        profileButtonCopy.Copy(winButtonParam);
                        winButtonParam.Copy(macButtonParam);
                        macButtonParam.Copy(profileButtonCopy);
                        macButtonParam.KeyId = winButtonParam.KeyId;
                        winButtonParam.KeyId = profileButtonCopy.KeyId;
                    }

                    KeyButtonParamBase keyParam = new KeyButtonParamBase(sel_WinKeyIndex, winButtonParam.KeyId, winButtonParam.FunctionId, winButtonParam.Data, this);
                    SaveKeyButtonFunction(keyParam, profile, 0);

                    KeyButtonParamBase keyParamMac = new KeyButtonParamBase(sel_MacKeyIndex, macButtonParam.KeyId, macButtonParam.FunctionId, macButtonParam.Data, this);
                    SaveKeyButtonFunction(keyParamMac, profile, 0);
                }
                else
                {
                    // The mode already matches, so only the flag is reasserted and the profile
                    // backed up.
                    profile.IsMacMode = IsMacMode = true;
                    ObscProfileBackup[profile.ID] = Clone<ProfileBase>(profile);
                    BackupHarddiskProfile(profile.ID, profile);
                }
            }
            else
            {
                // Leaving Mac mode applies the same swap again, which restores the original pair.
                if(profile.IsMacMode)
                {
                    profile.IsMacMode = IsMacMode = false;
                    winButtonParam = profile.ButtonsParam[sel_WinKeyIndex];
                    macButtonParam = profile.ButtonsParam[sel_MacKeyIndex];
                    profileButtonCopy.Copy(winButtonParam);
                    winButtonParam.Copy(macButtonParam);
                    macButtonParam.Copy(profileButtonCopy);
                    macButtonParam.KeyId = winButtonParam.KeyId;
                    winButtonParam.KeyId = profileButtonCopy.KeyId;

                    KeyButtonParamBase keyParam = new KeyButtonParamBase(sel_WinKeyIndex, winButtonParam.KeyId, winButtonParam.FunctionId, winButtonParam.Data, this);
                    SaveKeyButtonFunction(keyParam, profile, 0);

                    KeyButtonParamBase keyParamMac = new KeyButtonParamBase(sel_MacKeyIndex, macButtonParam.KeyId, macButtonParam.FunctionId, macButtonParam.Data, this);
                    SaveKeyButtonFunction(keyParamMac, profile, 0);
                }
                else
                {
                    profile.IsMacMode = IsMacMode = false;
                    ObscProfileBackup[profile.ID] = Clone<ProfileBase>(profile);
                    BackupHarddiskProfile(profile.ID, profile);
                }
                
            }
        }

        /// <summary>
        /// Decodes a raw key report into a key id, a pressed flag and a value by comparing it with
        /// the previous report kept in PreHidButtonFlag. The bytes are packed little-endian into
        /// hidValue, so {5, 4} becomes 0x0405. Every path after the first return stores hidValue as
        /// the new PreHidButtonFlag, so calls must arrive in report order.
        /// </summary>
        public HidKeyParameter GetHidKeyParam(byte[] values)
        {
            // A first byte of 0x4D returns key id -1, not pressed, and leaves PreHidButtonFlag
            // unchanged.
            if(0x4D == values[0])
            {
                return new HidKeyParameter(-1, false, 0);
            }

            int value = 0;
            bool pressFlag = false;
            int hidValue = 0;
            for (int i = 0; i < values.Length; i++)
            {
                hidValue |= values[i] << (i * 8);
            }

            // A first byte of 64 is handled apart from other keys. With the second byte zero and
            // no previous value, it is a press of 64. With a previous value, the 64 bit is removed
            // and the value is shifted right until bits 8 to 15 are clear, then reported as a
            // release. Example: previous 0x0740 gives 0x0700 and then 0x07.
            if (values[0] == 64)//LED 
            {
                if (values[1] == 0)/// led stauts all off
                {
                    if (PreHidButtonFlag == 0)
                    {
                        pressFlag = true;
                        value = 64;
                    }
                    else
                    {
                        pressFlag = false;
                        value = PreHidButtonFlag ^ 64;
                        for (; (value & 0xFF00) != 0; value >>= 8) ;
                    }
                }
                else
                {
                    // A non-zero second byte counts as a press only when the previous report was
                    // exactly 64: XOR removes it and low zero bytes are shifted out. Example: {64,
                    // 7} gives hidValue 0x0740, XOR 64 gives 0x0700, and shifting gives 0x07.
                    // After any other previous value, value stays 0 and pressFlag false.
                    if (PreHidButtonFlag == 64)
                    {
                        pressFlag = true;
                        value = hidValue ^ PreHidButtonFlag;
                        for (; (value & 0x00FF) == 0; value >>= 8) ;
                    }
                }
            }
            else if (values[0] != 0x00)
            {
                // After an empty previous report, the first byte is the pressed key. Otherwise the
                // code looks for a byte shift i at which the previous value equals the new one,
                // and XORs them to find the released key. Example: previous 0x0504 and report {5,
                // 0} give hidValue 5, which matches at i = 1, so (5 << 8) ^ 0x0504 = 4 is reported
                // released. No match leaves value 0.
                if (PreHidButtonFlag == 0)
                {
                    pressFlag = true;
                    value = values[0];
                }
                else
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (hidValue == (PreHidButtonFlag >> (i * 8)))
                        {
                            value = (hidValue << (i * 8)) ^ PreHidButtonFlag;
                            break;
                        }
                    }
                }
            }
            else
            {
                // An all-zero report after 64 releases 64. Otherwise the previous value is shifted
                // right until bits 8 to 15 are clear and reported as released, e.g. 0x0504 becomes
                // 0x05.
                if (PreHidButtonFlag == 64)
                {
                    pressFlag = false;
                    value = 64;
                }
                else
                {
                    value = PreHidButtonFlag;
                    for (; (value & 0xFF00) != 0; value >>= 8) ;
                }
            }
            // Stored before the lookup, so the next call compares against this report.
            PreHidButtonFlag = hidValue;

            return new HidKeyParameter(HidValueToKeyId(value), pressFlag,value);
        }

        /// <summary>
        /// Returns true only when the last decoded report was exactly 64 and IsFnButtonPressed is
        /// set.
        /// </summary>
        public bool CheckHidData(byte[] values)
        {
            return PreHidButtonFlag == 64 && IsFnButtonPressed;
        }

        /// <summary>
        /// Lays savePathParams out row by row in a matrix_y by matrix_x grid and returns a list
        /// holding that single grid. Example: with matrix_x 3, items 0 to 2 fill row 0 and item 3
        /// starts row 1 at column 0. matrix_x must be positive and the item count at most matrix_x
        /// times matrix_y, or the modulo or the array index throws. Unfilled cells stay null.
        /// </summary>
        public static List<string[,]> GetPathData(List<SavePathParam> savePathParams, int matrix_x, int matrix_y)
        {
            var savePathTrans = new List<string[,]>();
            var savePath = new string[matrix_y, matrix_x];
            var dataIndex = 0;
            for (var i = 0; i < savePathParams.Count; i++)
            {
                // dataIndex is the row. It advances each time i reaches a non-zero multiple of
                // matrix_x.
                if (i % matrix_x == 0 && i != 0)
                    dataIndex++;

                savePath[dataIndex, i % matrix_x] = savePathParams[i].PathData;
            }
            savePathTrans.Add(savePath);
            return savePathTrans;
        }

        /// <summary>
        /// Defaults for models without report support: false here and null for KeyboardReport.
        /// </summary>
        public virtual bool IsSupportReport
        {
            get { return false; }
        }

        public virtual Dictionary<int, int> KeyboardReport
        {
            get { return null; }
        }

        /// <summary>
        /// Converts a shape's key id list into LED matrix positions by finding each key id in
        /// MatrixIds. Ids 0, 1 and 2 select the love, star and moon lists, and any other id gives
        /// an empty result. A key id absent from MatrixIds adds nothing, and one present more than
        /// once adds each position. Example: if MatrixIds[30] is 25, the love list adds 30 first.
        /// Output order follows the shape list.
        /// </summary>
        public List<int> GetEmojiMatrixIds(int id)
        {
            List<int> iconMatrix = new List<int>();
            List<int> matrixKeyId = new List<int>();
            if (id == 0)
            {
                matrixKeyId = _ledLoveMatrix;
            }
            else if (id == 1)
            {
                matrixKeyId = _ledStarMatrix;
            }
            else if (id == 2)
            {
                matrixKeyId = _ledMoonMatrix;
            }

            foreach (int item in matrixKeyId)
            {
                for (int i = 0; i < MatrixIds.Length; i++)
                {
                    if (item == MatrixIds[i])
                    {
                        iconMatrix.Add(i);
                    }
                }
            }

            return iconMatrix;
        }

        /// <summary>
        /// Recomputed on every read, so it always reflects the current MatrixIds.
        /// </summary>
        public override List<int> LedLoveMatrix
        {
            get
            {
                return GetEmojiMatrixIds(0); ;
            }
        }

        public override List<int> LedStarMatrix
        {
            get
            {
                return GetEmojiMatrixIds(1); ;
            }
        }

        public override List<int> LedMoonMatrix
        {
            get
            {
                return GetEmojiMatrixIds(2);
            }
        }

        /// <summary>
        /// Overridable filler for a travel label. It passes the key name and outline together with
        /// the travel parameters and the page.
        /// </summary>
        public virtual  void SetKeyLabelParam(KeyTravelLabelParam keyLabelParam, int id, int keyId, TgTravelKeyParam keyParam, int pageIndex)
        {
            keyLabelParam.SetKeyLabelParamTg(keyId, GetKeyString(keyId), this, 0, 2, keyParam, pageIndex, GetKeyPosition(keyId));
        }

        /// <summary>
        /// Builds travel labels for keys that have a non-zero Id and Value, exactly two outline
        /// points and an entry in TgTravelParam.TgTravelKeyParams, using the first matching travel
        /// entry. Keys that fail any test are left out, so list positions do not match KeyUnitArray
        /// positions.
        /// </summary>
        public virtual List<KeyTravelLabelParam> KeyTravelToLabelParam(int pageIndex)
        {
            List<KeyTravelLabelParam> travelList = new List<KeyTravelLabelParam>();
            int len = KeyUnitArray.Length;
            for (int i = 0; i < len; i++)
            {
                KeyTravelLabelParam keyLabelParam = new KeyTravelLabelParam();
                if (KeyUnitArray[i].Id != 0 && KeyUnitArray[i].PositionPoints.Count == 2 && KeyUnitArray[i].Value !=0)
                {
                    keyLabelParam.KeyId = KeyUnitArray[i].Id;
                    foreach (var keyParam in TgTravelParam.TgTravelKeyParams)
                    {
                        if (keyParam.KeyId == keyLabelParam.KeyId)
                        {
                            SetKeyLabelParam(keyLabelParam, i, keyLabelParam.KeyId, keyParam, pageIndex);
                            travelList.Add(keyLabelParam);
                            break;
                        }
                    }
                }
            }

            return travelList;
        }
        
        /// <summary>
        /// Reverse of GetKeyValue: returns the Id of the first KeyUnitArray entry whose usage Value
        /// equals usageId, or 0 when none matches.
        /// </summary>
        public override byte GetTgKeyIdByUsageId(byte usageId)
        {
            byte id = 0;
            foreach (var key in KeyUnitArray)
            {
                if(usageId == key.Value)
                {
                    id = key.Id;
                    break;
                }
            }
            return id;
        }

        /// <summary>
        /// False by default.
        /// </summary>
        public virtual bool IsSupportReportChange
        {
            get
            {
                return false;
            }
        }
    }
}
