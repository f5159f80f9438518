/*
 * Models a keyboard whose key assignments live on the device as a block of 3-byte slots, 126 slots
 * by default, and keeps three copies in step: the software's profile lists, the cached bytes in
 * AllKeysData, and the device. Reads go from the device through GetAllKeysData and
 * ConvertMatrixData into AllKeysData, and WsKeyToTgKey then turns each slot into a function id and
 * parameters for both layers of a profile. Writes go the other way through TgKeyToWsKey,
 * PrepareMatrixData and SetAllKeysData, and the cache is updated only after the device accepts the
 * data. GetProfiles merges the device profile with copies saved on disk, picks the selected
 * profile, then pushes keys, lighting and macros. GetFunctionParam and RefreshFunctionParam build
 * the observable button collections from the selected profile, and the lookup helpers map key ids
 * to names, layout units, matrix rows and device slots by linear search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace BelteTor
{
    /// <summary>
    /// 键盘
    /// </summary>
    public class WsKeyboard : WsDevice, IKeyboard
    {
        /// <summary>
        /// Backing field for IsWinLock. RefreshFunctionParam reads it to decide whether a lock key
        /// is flagged.
        /// </summary>
        private bool _isWinLock;
        /// <summary>
        /// Backing field for IsMacMode. While the win lock is on, it chooses which lock key
        /// RefreshFunctionParam flags.
        /// </summary>
        private bool _isMacMode;
        /// <summary>
        /// Cached key data in software slot order, 3 bytes per slot. ConvertMatrixData fills it
        /// from the device, CheckAndSetKeys compares against it, and the SetKeyButtonFunction
        /// overloads patch a copy of it. Everything that indexes it assumes it has already been
        /// filled by GetKeyFunctionParamList or CopyHardWare.
        /// </summary>
        protected byte[] AllKeysData;
        /// <summary>
        /// One flag for each value a byte can hold, 256 in all. The array is exposed, and can be
        /// replaced, through KeyFirstDown.
        /// </summary>
        private bool[] _keyFirstDown = new bool[256];
        /// <summary>
        /// Display names looked up by KeyIdString.Value in GetKeyString. The values skip 115–129,
        /// 148–149 and 166–169, and any id that is not listed resolves to the first entry, "NUL".
        /// Entry 107 is "Fn", the key id that the Fn-layer pass in GetFunctionParam and
        /// RefreshFunctionParam treats separately.
        /// </summary>
        public readonly KeyIdString[] KEY_ID_STRING_ARRAY = new KeyIdString[]
        {
            new KeyIdString(0, "NUL"),/*0*/
            new KeyIdString(1, "ESC"),/*1*/
            new KeyIdString(2, "F1"),/*2*/
            new KeyIdString(3, "F2"),/*3*/
            new KeyIdString(4, "F3"),/*4*/
            new KeyIdString(5, "F4"),/*5*/
            new KeyIdString(6, "F5"),/*6*/
            new KeyIdString(7, "F6"),/*7*/
            new KeyIdString(8, "F7"),/*8*/
            new KeyIdString(9, "F8"),/*9*/
            new KeyIdString(10, "F9"),/*10*/
            new KeyIdString(11, "F10"),/*11*/
            new KeyIdString(12, "F11"),/*12*/
            new KeyIdString(13, "F12"),/*13*/
            new KeyIdString(14, "PrintScreen"),/*14*/
            new KeyIdString(15, "Scroll Lock"),/*15*/
            new KeyIdString(16, "Pause Break"),/*16*/
            new KeyIdString(17, "`"),/*17*/
            new KeyIdString(18, "1"),/*18*/
            new KeyIdString(19, "2"),/*19*/
            new KeyIdString(20, "3"),/*20*/
            new KeyIdString(21, "4"),/*21*/
            new KeyIdString(22, "5"),/*22*/
            new KeyIdString(23, "6"),/*23*/
            new KeyIdString(24, "7"),/*24*/
            new KeyIdString(25, "8"),/*25*/
            new KeyIdString(26, "9"),/*26*/
            new KeyIdString(27, "0"),/*27*/
            new KeyIdString(28, "-"),/*28*/
            new KeyIdString(29, "="),/*29*/
            new KeyIdString(30, "JP1"),/*30*/
            new KeyIdString(31, "Backspace"),/*31*/
            new KeyIdString(32, "Insert"),/*32*/
            new KeyIdString(33, "Home"),/*33*/
            new KeyIdString(34, "Page Up"),/*34*/
            new KeyIdString(35, "Num Lock"),/*35*/
            new KeyIdString(36, "Num /"),/*36*/
            new KeyIdString(37, "Num *"),/*37*/
            new KeyIdString(38, "Num -"),/*38*/
            new KeyIdString(39, "Tab"),/*39*/
            new KeyIdString(40, "Q"),/*40*/
            new KeyIdString(41, "W"),/*41*/
            new KeyIdString(42, "E"),/*42*/
            new KeyIdString(43, "R"),/*43*/
            new KeyIdString(44, "T"),/*44*/
            new KeyIdString(45, "Y"),/*45*/
            new KeyIdString(46, "U"),/*46*/
            new KeyIdString(47, "I"),/*47*/
            new KeyIdString(48, "O"),/*48*/
            new KeyIdString(49, "P"),/*49*/
            new KeyIdString(50, "["),/*50*/
            new KeyIdString(51, "]"),/*51*/
            new KeyIdString(52, @"\"),/*52*/
            new KeyIdString(53, "Delete"),/*53*/
            new KeyIdString(54, "End"),/*54*/
            new KeyIdString(55, "Page Down"),/*55*/
            new KeyIdString(56, "Num 7"),/*56*/
            new KeyIdString(57, "Num 8"),/*57*/
            new KeyIdString(58, "Num 9"),/*58*/
            new KeyIdString(59, "Num +"),/*59*/
            new KeyIdString(60, "Caps Lock"),/*60*/
            new KeyIdString(61, "A"),/*61*/
            new KeyIdString(62, "S"),/*62*/
            new KeyIdString(63, "D"),/*63*/
            new KeyIdString(64, "F"),/*64*/
            new KeyIdString(65, "G"),/*65*/
            new KeyIdString(66, "H"),/*66*/
            new KeyIdString(67, "J"),/*67*/
            new KeyIdString(68, "K"),/*68*/
            new KeyIdString(69, "L"),/*69*/
            new KeyIdString(70, ";"),/*70*/
            new KeyIdString(71, "'"),/*71*/
            new KeyIdString(72, "EU1"),/*72*/
            new KeyIdString(73, "Enter"),/*73*/
            new KeyIdString(74, "Num 4"),/*74*/
            new KeyIdString(75, "Num 5"),/*75*/
            new KeyIdString(76, "Num 6"),/*76*/
            new KeyIdString(77, "BZ2"),/*77*/
            new KeyIdString(78, "Left Shift"),/*78*/
            new KeyIdString(79, "EU2"),/*79*/
            new KeyIdString(80, "Z"),/*80*/
            new KeyIdString(81, "X"),/*81*/
            new KeyIdString(82, "C"),/*82*/
            new KeyIdString(83, "V"),/*83*/
            new KeyIdString(84, "B"),/*84*/
            new KeyIdString(85, "N"),/*85*/
            new KeyIdString(86, "M"),/*86*/
            new KeyIdString(87, ","),/*87*/
            new KeyIdString(88, "."),/*88*/
            new KeyIdString(89, "/"),/*89*/
            new KeyIdString(90, "BZ2"),/*90*/
            new KeyIdString(91, "Right Shift"),/*91*/
            new KeyIdString(92, "Up Arrow"),/*92*/
            new KeyIdString(93, "Num 1"),/*93*/
            new KeyIdString(94, "Num 2"),/*94*/
            new KeyIdString(95, "Num 3"),/*95*/
            new KeyIdString(96, "Num Enter"),/*96*/
            new KeyIdString(97, "Left Ctrl"),/*97*/
            new KeyIdString(98, "Left Win"),/*98*/
            new KeyIdString(99, "Left Alt"),/*99*/
            new KeyIdString(100, "KR2"),/*100*/
            new KeyIdString(101, "JP3"),/*101*/
            new KeyIdString(102, "Space"),/*102*/
            new KeyIdString(103, "JP4"),/*103*/
            new KeyIdString(104, "KR1"),/*104*/
            new KeyIdString(105, "JP5"),/*105*/
            new KeyIdString(106, "Right Alt"),/*106*/
            new KeyIdString(107, "Fn"),/*107*/
            new KeyIdString(108, "Menu"),/*108*/
            new KeyIdString(109, "Right Ctrl"),/*109*/
            new KeyIdString(110, "Left Arrow"),/*110*/
            new KeyIdString(111, "Down Arrow"),/*111*/
            new KeyIdString(112, "Right Arrow"),/*112*/
            new KeyIdString(113, "Num 0"),/*113*/
            new KeyIdString(114, "Num Delete"),/*114*/

            new KeyIdString(130, "V01 Vendor Key 01"),/*130*/
            new KeyIdString(131, "V02 Vendor Key 02"),/*131*/
            new KeyIdString(132, "V03 Vendor Key 03"),/*132*/
            new KeyIdString(133, "V04 Vendor Key 04"),/*133*/
            new KeyIdString(134, "V05 Vendor Key 05"),/*134*/
            new KeyIdString(135, "V06 Vendor Key 06"),/*135*/
            new KeyIdString(136, "V07 Vendor Key 07"),/*136*/
            new KeyIdString(137, "V08 Vendor Key 08"),/*137*/
            new KeyIdString(138, "V09 Vendor Key 09"),/*138*/
            new KeyIdString(139, "V10 Vendor Key 10"),/*139*/
            new KeyIdString(140, "V11 Vendor Key 11"),/*140*/
            new KeyIdString(141, "V12 Vendor Key 12"),/*141*/
            new KeyIdString(142, "V13 Vendor Key 13"),/*142*/
            new KeyIdString(143, "V14 Vendor Key 14"),/*143*/
            new KeyIdString(144, "Vendor Key"),/*144*/
            new KeyIdString(145, "Vendor Key"),/*145*/
            new KeyIdString(146, "Vendor Key"),/*146*/
            new KeyIdString(147, "V18 Vendor Key 18"),/*147*/

            new KeyIdString(150, "M01 Macro Key 01"),/*150*/
            new KeyIdString(151, "M02 Macro Key 02"),/*151*/
            new KeyIdString(152, "M03 Macro Key 03"),/*152*/
            new KeyIdString(153, "M04 Macro Key 04"),/*153*/
            new KeyIdString(154, "M05 Macro Key 05"),/*154*/
            new KeyIdString(155, "M06 Macro Key 06"),/*155*/
            new KeyIdString(156, "M07 Macro Key 07"),/*156*/
            new KeyIdString(157, "M08 Macro Key 08"),/*157*/
            new KeyIdString(158, "M09 Macro Key 09"),/*158*/
            new KeyIdString(159, "M10 Macro Key 10"),/*159*/
            new KeyIdString(160, "M11 Macro Key 11"),/*160*/
            new KeyIdString(161, "M12 Macro Key 12"),/*161*/
            new KeyIdString(162, "M13 Macro Key 13"),/*162*/
            new KeyIdString(163, "M14 Macro Key 14"),/*163*/
            new KeyIdString(164, "M15 Macro Key 15"),/*164*/
            new KeyIdString(165, "M16 Macro Key 16"),/*165*/

            new KeyIdString (170, "Mute"),/*170*/
            new KeyIdString (171, "Vol +"),/*171*/
            new KeyIdString (172, "Vol -")/*172*/
        };
        /// <summary>
        /// The region ids exposed by RegionIds. GetHardWare creates one lighting region per entry,
        /// so with this single entry there is one region, at index 0.
        /// </summary>
        private byte[] _regionIds = { 0x01 };//唯一的ID是1
        /// <summary>
        /// The effect ids offered for each lighting region. GetHardWare copies this array into a
        /// new list for every region, so editing one region's EffectList does not change this
        /// array.
        /// </summary>
        private byte[] _ledEffects= {
            0,//全部灭*
            5,//八全部亮ID5
            0x8D,//0x8D  颜色循环ID50

            10,//单色待机ID10
            3,//常亮ID3
            2,//闪烁ID2
            1,//呼吸ID1
            4,//渐亮ID4///////////////
            6,//流光ID6
            25,//涟漪
            11,//波纹
            139,//侧光带
            26,//光链
            20,//水晶
            138,//像素
            131,//繁星
            27,//同心
            147, //奇幻
            29//雨点
            };
        /// <summary>
        /// Device without a device object. It sets only the type and does not call Initialize.
        /// </summary>
        public WsKeyboard(UInt16 vid, UInt16 pid)
            : base(vid, pid)
        {
            DevType = DeviceType.Keyboard;
        }
        /// <summary>
        /// Device with a device object. It sets the type and then calls the virtual Initialize, so
        /// an override runs before the subclass constructor body.
        /// </summary>
        public WsKeyboard(UInt16 vid, UInt16 pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Keyboard;
            Initialize();
        }
        /// <summary>
        /// Hook that subclasses override. It is called only from the three-argument constructor,
        /// and this base version does nothing.
        /// </summary>
        protected virtual void Initialize()
        {
            
        }

        /// <summary>
        /// Exposes the 256-slot flag array directly. Callers share the same array instance, and the
        /// setter swaps in another array of any length.
        /// </summary>
        public bool[] KeyFirstDown
        {
            get { return _keyFirstDown; }
            set { _keyFirstDown = value; }
        }
        /// <summary>
        /// Linear search of KEY_ID_STRING_ARRAY by Value. When no entry matches, arrayId stays 0
        /// and the method returns "NUL". For example, keyId 120 falls in a gap and yields "NUL".
        /// </summary>
        public virtual string GetKeyString(int keyId)
        {
            int arrayId = 0;
            for (int i = 0; i < KEY_ID_STRING_ARRAY.Length; i++)
            {
                if (KEY_ID_STRING_ARRAY[i].Value == keyId)
                {
                    arrayId = i;
                    break;
                }
            }
            return KEY_ID_STRING_ARRAY[arrayId].KeyString;
        }
      
        /// <summary>
        /// 桌宠专用接口
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public virtual int GetWsKeyId(int keyId)
        {
            // Searches KeyMatrix for the row whose column 1 equals keyId and returns that row's
            // column 2, which callers use as the 3-byte slot index in AllKeysData. When no row
            // matches it returns -1. Only the first matching row counts.
            var matrixId = -1;
            int len = KeyMatrix.GetLength(0);
            for (int i = 0; i < len; i++)
            {
                if (KeyMatrix[i, 1] == keyId)
                {
                    matrixId = KeyMatrix[i, 2];
                    break;
                }
            }
            return matrixId;
        }
        /// <summary>
        /// 序列化布局
        /// </summary>
        public virtual KeyUnit[] KeyUnitArray { get; }
        /// <summary>
        /// 按键值=>值域数组的 索引
        /// 为了兼容键位布局
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public virtual byte GetKeyValue(int keyId)
        {
            // Finds the first KeyUnitArray entry whose Id equals keyId and returns its Value. When
            // no entry matches it falls back to entry 0, so an unknown key returns the first
            // unit's value rather than an error.
            int arrayId = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId)
                {
                    arrayId = i;
                    break;
                }
            }
            return KeyUnitArray[arrayId].Value;
        }
        public virtual PointCollection GetKeyPosition(int keyId)
        {
            // Same search as GetKeyValue, with the same fallback to entry 0. It returns that
            // unit's outline points, which SetKeyLabelParam passes on for label placement.
            int arrayId = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId)
                {
                    arrayId = i;
                    break;
                }
            }
            return KeyUnitArray[arrayId].PositionPoints;
        }
        public string GetKeyShapesData(int keyId)
        {
            // Same search and fallback to entry 0, returning the unit's path string. This method
            // is not virtual, but it reads the virtual KeyUnitArray, so a subclass layout still
            // applies.
            int arrayId = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId)
                {
                    arrayId = i;
                    break;
                }
            }
            return KeyUnitArray[arrayId].PathData;
        }

        /// <summary>
        /// 按键值=>键盘矩阵数组 的索引
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public virtual int GetMatrixId(int keyId)
        {
            // Returns the KeyMatrix row index, not column 2 as GetWsKeyId does. A miss returns 0,
            // which cannot be told apart from a match on row 0.
            int arrayId = 0;
            int len = KeyMatrix.GetLength(0);
            for (int i = 0; i < len; i++)
            {
                if (keyId == KeyMatrix[i, 1])
                {
                    arrayId = i;
                    break;
                }
            }
            return arrayId;
        }
        /// <summary>
        /// 值域=>键盘矩阵数组 的索引
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual int GetKeyIndex(int value)
        {
            // Two-step lookup. It finds the KeyUnitArray entry whose Value matches, takes that
            // entry's Id, and then returns the position of that key id in
            // ProfileDefalut.ButtonsParam, which is also its position in ObscKeyButtons. Example:
            // if the matching unit is at index 12 and its Id is found at position 40 of the
            // defaults, the result is 40. If the Id is not in the defaults, the KeyUnitArray index
            // 12 is returned unchanged. If no Value matches, the result is -1.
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
                int arrayId = 0;
                // arrayId counts the default entries as the loop walks them, so it holds the list
                // position of the match.
                foreach (ProfileKeyButtonParam param in ProfileDefalut.ButtonsParam)
                {
                    if (keyId == param.KeyId)
                    {
                        index = arrayId;
                        break;
                    }
                    arrayId++;
                }
            }
            return index;
        }
        /// <summary>
        /// 获取键位按键默认功能
        /// </summary>
        /// <param name="keyId">键位id</param>
        /// <param name="layer">层级 图层0 ，功能层1</param>
        /// <returns>KeyButtonUnit </returns>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            // Starts from a unit that carries only the key id, truncated to a byte. When the key
            // is not in the chosen default list, the function id and data keep their constructor
            // defaults.
            KeyButtonUnit unit= new KeyButtonUnit();
            unit.KeyId = (byte)keyId;
            List<ProfileKeyButtonParam> listDefaultKeyParam;
            // Layer 0 reads the base defaults and any other value reads the Fn-layer defaults. The
            // search runs on a Clone of the list, not on the default list itself.
            if (layer == 0)
            {
                listDefaultKeyParam = Clone(ProfileDefalut.ButtonsParam);
            }
            else
            {
                listDefaultKeyParam = Clone(ProfileDefalut.FnButtonsParam);
            }
            foreach (var param in listDefaultKeyParam)
            {
                if (param.KeyId == keyId)
                {
                    unit.FunctionId= param.FunctionId;
                    // Copies exactly 5 bytes, so both param.Data and unit.Data must hold at least
                    // 5. It stops at the first matching key.
                    Buffer.BlockCopy(param.Data, 0 , 
                      unit.Data , 0 , 5 );
                    break;
                }
            }
            return unit;
        }
        /// <summary>
        /// Table of HID usage values paired with key ids, supplied by subclasses. HidValueToKeyId
        /// searches it.
        /// </summary>
        public virtual HidKeyParameter[] HidKeyMap { get; }
        /// <summary>
        /// Returns the KeyId of the first HidKeyMap entry whose Value matches, or -1 when there is
        /// none.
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
        /// Factory that GetFunctionParam and RefreshFunctionParam use for every entry. A subclass
        /// can override it to return a KeyParam-derived type. The fnLayer flag is true only for the
        /// Fn-layer collections.
        /// </summary>
        public virtual KeyParam NewKeyParam(int id, int keyId, byte functionId, byte[] data, DeviceBase device, bool isCustom = false, bool fnLayer = false)
        {
            return new KeyParam(id, keyId, functionId, data, device, isCustom, fnLayer);
        }
        /// <summary>
        /// Key matrix supplied by subclasses. Column 0 marks whether a row holds a key, column 1 is
        /// the key id, and column 2 is the slot index that GetWsKeyId returns.
        /// GetKeyFunctionParamList reads one row for each of KeyButtonCount rows, so the matrix
        /// needs at least that many rows.
        /// </summary>
        public virtual byte[,] KeyMatrix { get; }

        /// <summary>
        /// Rebuilds both observable collections from the selected profile. Each entry's id is its
        /// list position, and it is marked custom when it differs from the default parameter at
        /// that same position, so the profile and default lists must be in the same key order.
        /// </summary>
        public void GetFunctionParam()
        {
            ObscKeyButtons.Clear();
            List<ProfileKeyButtonParam> listProfileKeyButtonParam = ObscProfiles[sel_profile_id].ButtonsParam;
            int id = 0;
            foreach (ProfileKeyButtonParam param in listProfileKeyButtonParam)
            {
                bool isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, false));
                KeyParam keyParam = NewKeyParam(id, param.KeyId, param.FunctionId, param.Data, this, isCustom);
                // Function 25 names the entry after another profile. param.Data[0] is matched
                // against ProfileId in ObscProfileInfo, and when no profile matches the entry gets
                // the localized "none" text.
                if (25 == param.FunctionId)       
                {
                    bool find = false;
                    foreach (var item in ObscProfileInfo)
                    {
                        if (param.Data[0] == item.ProfileId)
                        {
                            keyParam.Context = item.Name;
                            keyParam.Name = item.Name;
                            find = true;
                            break;
                        }
                    }
                    if (!find)//没有找到
                    {
                        keyParam.Context = keyParam.Name =
                            GetLanguageString((int)DefindLanguageId.ApplyToOtherProfilesNone);
                    }
                }
                else if (0x0c == param.FunctionId ||
              0x0d == param.FunctionId ||
              0x0E == param.FunctionId ||
              0x0F == param.FunctionId)//功能id ==0x0c ||0x0d||0x0E||0x0F
                {

                    // For functions 0x0C to 0x0F, the stored name replaces the default name only
                    // when it is non-empty.
                    if (param.Name != null && param.Name.Length != 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                }
                else if (0xD0 == param.FunctionId)//背光切换
                {
                    // The "{0}" format turns a null Context into an empty string, and the same
                    // holds for the other Format calls below. Name is copied as-is and may be
                    // null.
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = param.Name;
                }
                else if (0xD1 == param.FunctionId)//背光调节
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
                }
                else if (0xD2 == param.FunctionId)//背光轮换
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                ObscKeyButtons.Add(keyParam);
                id++;
            }

            ObscFnKeyButtons.Clear();
            List<ProfileKeyButtonParam> listFnProfileKeyButtonParam = ObscProfiles[sel_profile_id].FnButtonsParam;
            id = 0;
            // Same conversion for the Fn layer. Each entry is created with fnLayer true and
            // compared with the Fn-layer defaults at the same position.
            foreach (ProfileKeyButtonParam param in listFnProfileKeyButtonParam)
            {
                bool isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, true));
                KeyParam keyParam = NewKeyParam(id, param.KeyId, param.FunctionId, param.Data, this, isCustom, true);
                if (25 == param.FunctionId)
                {
                    bool find = false;
                    foreach (var item in ObscProfileInfo)
                    {
                        if (param.Data[0] == item.ProfileId)
                        {
                            keyParam.Name = keyParam.Context = item.Name;
                            find = true;
                            break;
                        }
                    }
                    if (!find)//没有找到
                    {
                        keyParam.Context = keyParam.Name =
                            GetLanguageString((int)DefindLanguageId.ApplyToOtherProfilesNone);
                    }
                }
                else if (0x0c == param.FunctionId ||
              0x0d == param.FunctionId ||
              0x0E == param.FunctionId ||
              0x0F == param.FunctionId)//功能id ==0x0c ||0x0d||0x0E||0x0F
                {

                    if (param.Name != null && param.Name.Length != 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                }
                else if (0xD0 == param.FunctionId)//背光切换
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = param.Name;
                }
                else if (0xD1 == param.FunctionId)//背光调节
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
                }
                else if (0xD2 == param.FunctionId)//背光轮换
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                ObscFnKeyButtons.Add(keyParam);
                id++;
            }
            //遍历处理 fn键禁用其他键位修改
            id = 0;
            // Applied after both lists are built. For each base-layer key with function 10 and
            // Data[0] equal to 64, the Fn-layer entry at the same position is locked. It is also
            // flagged custom unless the key id is 107, the "Fn" entry in KEY_ID_STRING_ARRAY. This
            // relies on the two collections having the same length and order.
            foreach (var item in ObscKeyButtons)
            {
                if (10 == item.FunctionId && 64 == item.Data[0])
                {
                    ObscFnKeyButtons[id].IsEnabled = false;
                    if (107 != item.KeyId) 
                    {
                        ObscFnKeyButtons[id].IsCustom = true;
                    }
                   
                }
                id++;
            }
        }
        //当层数切换的时候，修改对应的键值数据
        public void RefreshFunctionParam()
        {
            // Incremental version of GetFunctionParam. It must run after GetFunctionParam has
            // filled both collections with the same number of entries as the profile lists,
            // because it indexes ObscKeyButtons[id] directly.
            List<ProfileKeyButtonParam> listProfileKeyButtonParam = ObscProfiles[sel_profile_id].ButtonsParam;
            int id = 0;
            foreach (ProfileKeyButtonParam param in listProfileKeyButtonParam)
            {
                // An entry whose function id and data bytes both still match is kept as it is.
                // None of its flags, including the custom and lock flags, are recomputed.
                if (param.FunctionId == ObscKeyButtons[id].FunctionId &&
                    EqualsBytes(param.Data, ObscKeyButtons[id].Data))//键值没有发生变化
                {
                    ++id;
                    continue;
                }
                bool isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, false));
                bool isDisable = false;
                // While the win lock is on, the lock key's position is found through GetKeyIndex.
                // In Mac mode that is the DefineWinLock key, otherwise the DefineWinAltLock key.
                // That entry is then created with the custom flag set.
                if (IsWinLock)
                {
                    if (IsMacMode)
                    {
                        if(id == GetKeyIndex((int)DefineKeyId.DefineWinLock))
                        {
                            isDisable = true;
                        }
                    }
                    else
                    {
                        if (id == GetKeyIndex((int)DefineKeyId.DefineWinAltLock))
                        {
                            isDisable = true;
                        }
                    }
                }
                // isDisable is merged into the isCustom argument with a bitwise OR, so a locked
                // key is shown as custom even when it matches its default.
                KeyParam keyParam = NewKeyParam(id, param.KeyId, param.FunctionId, param.Data, this, isCustom | isDisable);
                if (25 == param.FunctionId)
                {
                    bool find = false;
                    foreach (var item in ObscProfileInfo)
                    {
                        if (param.Data[0] == item.ProfileId)
                        {
                            keyParam.Context = item.Name;
                            keyParam.Name = item.Name;
                            find = true;
                            break;
                        }
                    }
                    if (!find)//没有找到
                    {
                        keyParam.Context = keyParam.Name =
                            GetLanguageString((int)DefindLanguageId.ApplyToOtherProfilesNone);
                    }
                }
                else if (0x0c == param.FunctionId ||
              0x0d == param.FunctionId ||
              0x0E == param.FunctionId ||
              0x0F == param.FunctionId)//功能id ==0x0c ||0x0d||0x0E||0x0F
                {

                    if (param.Name != null && param.Name.Length != 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                }
                else if (0xD0 == param.FunctionId)//背光切换
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = param.Name;
                }
                else if (0xD1 == param.FunctionId)//背光调节
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
                }
                else if (0xD2 == param.FunctionId)//背光轮换
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                // Replaces the entry in place instead of clearing the collection, so only changed
                // positions produce collection change notifications.
                ObscKeyButtons[id] = keyParam;
                id++;
            }
            List<ProfileKeyButtonParam> listFnProfileKeyButtonParam = ObscProfiles[sel_profile_id].FnButtonsParam;
            id = 0;
            // The Fn layer is refreshed the same way, but without the win-lock check.
            foreach (ProfileKeyButtonParam param in listFnProfileKeyButtonParam)
            {
                if (param.FunctionId == ObscFnKeyButtons[id].FunctionId &&
                 EqualsBytes(param.Data, ObscFnKeyButtons[id].Data))
                {
                    ++id;
                    continue;
                }
                bool isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, true));
                KeyParam keyParam = NewKeyParam(id, param.KeyId, param.FunctionId, param.Data, this, isCustom, true);
                if (25 == param.FunctionId)
                {
                    bool find = false;
                    foreach (var item in ObscProfileInfo)
                    {
                        if (param.Data[0] == item.ProfileId)
                        {
                            keyParam.Name = keyParam.Context = item.Name;
                            find = true;
                            break;
                        }
                    }
                    if (!find)//没有找到
                    {
                        keyParam.Context = keyParam.Name =
                            GetLanguageString((int)DefindLanguageId.ApplyToOtherProfilesNone);
                    }
                }
                else if (0x0c == param.FunctionId ||
              0x0d == param.FunctionId ||
              0x0E == param.FunctionId ||
              0x0F == param.FunctionId)//功能id ==0x0c ||0x0d||0x0E||0x0F
                {

                    if (param.Name != null && param.Name.Length != 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                }
                else if (0xD0 == param.FunctionId)//背光切换
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = param.Name;
                }
                else if (0xD1 == param.FunctionId)//背光调节
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
                }
                else if (0xD2 == param.FunctionId)//背光轮换
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                ObscFnKeyButtons[id] = keyParam;
                id++;
            }
            //遍历处理 fn键禁用其他键位修改
            id = 0;
            // The Fn-layer lock pass is repeated over the full collection. Entries that were
            // skipped above keep the lock state from earlier runs, and the pass only disables
            // entries; it never re-enables them.
            foreach (var item in ObscKeyButtons)
            {
                if (10 == item.FunctionId && 64 == item.Data[0])
                {
                    ObscFnKeyButtons[id].IsEnabled = false;
                    if (107 != item.KeyId)
                    {
                        ObscFnKeyButtons[id].IsCustom = true;
                    }
                }
                id++;
            }
        }
        /// <summary>
        /// Fills one label from button id and its key: the button itself, the key's display name
        /// and its outline points from KeyUnitArray. The two numbers are passed through unchanged.
        /// </summary>
        public virtual void SetKeyLabelParam(List<KeyButtonParamBase> listButtons, KeyLabelParam keyLabelParam, int id, int keyId)
        {
            keyLabelParam.SetKeyLabelParam(id, listButtons[id], GetKeyString(keyId), this,
                    0, 3, GetKeyPosition(keyId));
        }
        /// <summary>
        /// Builds one label per button, in the same order as listButtons. Each label gets its own
        /// 5-byte copy of the button data, so every button's Data must hold at least 5 bytes.
        /// </summary>
        public virtual List<LabelParamBase> KeyParamToKeyLabelParam(List<KeyButtonParamBase> listButtons)
        {
            List<LabelParamBase> listLabelData = new List<LabelParamBase>();
            int count = listButtons.Count;
            for (int i = 0; i < count; i++)
            {
                KeyLabelParam keyLabelData = new KeyLabelParam();
                keyLabelData.FunctionId = listButtons[i].FunctionId;
                keyLabelData.Data = new byte[5];
                Buffer.BlockCopy(listButtons[i].Data, 0, keyLabelData.Data, 0, 5);
                keyLabelData.ToolTipUnstorability = GetLanguageString((int)DefindLanguageId.ToolTipUnstorability);
                keyLabelData.KeyId = listButtons[i].KeyId;
                int keyId = listButtons[i].KeyId;
                // SetUneditableKey can clear IsEnabled on listButtons[i] itself. It runs before
                // SetKeyLabelParam, which receives that same button, so the label sees the updated
                // state.
                SetUneditableKey(keyId, listButtons[i]);
                SetKeyLabelParam(listButtons, keyLabelData, i, keyId);
                // Storability is checked against CurrentProfile, whatever profile the buttons came
                // from.
                keyLabelData.Unstorable = IsUnstorability(listButtons[i].ToKeyButtonParam(), CurrentProfile);
                listLabelData.Add(keyLabelData);
            }
            return listLabelData;
        }
        #region  电竞键盘独有的属性
        /// <summary>
        /// Auto-property with no setter. Subclasses override it to report support.
        /// </summary>
        public virtual bool IsSuportWinLock
        {
            get ;
        }
        /// <summary>
        /// Raises a change notification only when the value actually changes. RefreshFunctionParam
        /// reads it when rebuilding entries.
        /// </summary>
        public bool IsWinLock
        {
            get { return _isWinLock; }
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
        /// Notifies only on change. It has an effect only while IsWinLock is true.
        /// </summary>
        public bool IsMacMode
        {
            get { return _isMacMode; }
            set
            {
                if (value != _isMacMode)
                {
                    _isMacMode = value;
                    NotifyPropertyChanged("IsMacMode");
                }
            }
        }
        #endregion
        #region  灯光相关属性
        /// <summary>
        /// Number of key slots, 126, which equals the 21 × 6 grid that ConvertMatrixData and
        /// PrepareMatrixData reorder. GetHardWare copies it into KeyButtonCount, which sizes the
        /// 378-byte buffer in GetProfileKeysData.
        /// </summary>
        public virtual int KEY_COUNT { 
            get {
                return 126;
            } }
        /// <summary>
        /// Returns the shared array itself, not a copy.
        /// </summary>
        public byte[] RegionIds
        {
            get { return _regionIds; }
        }
        /// <summary>
        /// Returns the shared array. GetHardWare copies it into a new list for each region.
        /// </summary>
        public virtual byte[] LedEffects
        {
            get { return _ledEffects; }
        }
        #endregion

        /// <summary>
        /// Disables the key with the DefineFunction id and any key assigned to functions 39 through
        /// 48 inclusive. It only ever sets IsEnabled to false and leaves other keys untouched, so
        /// an earlier false is never restored here.
        /// </summary>
        public virtual void SetUneditableKey(int keyId, KeyButtonParamBase keyButton)
        {
            if (keyId == (int) DefineKeyId.DefineFunction|| keyButton.FunctionId == 39 ||
                    keyButton.FunctionId == 40 || keyButton.FunctionId == 41 ||
                    keyButton.FunctionId == 42 || keyButton.FunctionId == 43 ||
                    keyButton.FunctionId == 48 || keyButton.FunctionId == 47 || keyButton.FunctionId == 44 ||
                    keyButton.FunctionId == 45 || keyButton.FunctionId == 46)//fn键不可编辑
            {
                keyButton.IsEnabled = false;
            }
        }
        #region  解析硬件和其他操作
        /// <summary>
        /// 测试解析 ，保存 ，导入，导出，加载数据
        /// 写死
        /// </summary>
        public override bool GetHardWare()
        {
            // Reads nothing from the device; the counts and regions come from the virtual
            // properties. It always returns true.
            KeyButtonCount = (uint)KEY_COUNT;
            if (IsLedDevice)
            {
                // The region list is rebuilt from scratch. LedRegionType and RegionNameLangId are
                // indexed in parallel with RegionIds, so each needs at least as many entries.
                int count = RegionIds.Length;
                RegionList.Clear();
                for (int i = 0; i < count; i++)
                {
                    TgLedRegion tgLed = new TgLedRegion();
                    tgLed.LedId = RegionIds[i];
                    tgLed.LedType = LedRegionType[i];
                    tgLed.ID = i;
                    tgLed.NameId = RegionNameLangId[i];
                    tgLed.EffectList = new List<byte>(LedEffects);
                    RegionList.Add(tgLed);
                }
            }
            return true;
        }
        /// <summary>
        /// Copies key and region state from another keyboard of this type, and returns false when
        /// the argument is not a WsKeyboard.
        /// </summary>
        public override bool CopyHardWare(DeviceBase device)
        {
            bool success = false;
            WsKeyboard dev = device as WsKeyboard;
            if(dev != null)
            {
                KeyButtonCount = dev.KeyButtonCount;

                if (KeyButtonCount > 0)
                {
                    // KeyButtonIdList is cleared before copying, so entries past the copied count
                    // are zero and not left over from before. AllKeysData is reallocated to the
                    // source's length.
                    Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
                    Buffer.BlockCopy(dev.KeyButtonIdList, 0, KeyButtonIdList, 0, (int)KeyButtonCount);
                    AllKeysData = new byte[dev.AllKeysData.Length];
                    Buffer.BlockCopy(dev.AllKeysData, 0, AllKeysData, 0, dev.AllKeysData.Length);
                    if (IsLedDevice)
                    {
                        // success is assigned only in this branch. For a device where IsLedDevice
                        // is false, the method returns false even after the key data has been
                        // copied. RegionList is a new list that holds the same region objects as
                        // the source.
                        success = dev.RegionList.Count > 0;
                        if (success)
                        {
                            RegionList = new List<TgLedRegion>(dev.RegionList);
                        }
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Builds software-order key bytes from a profile's base layer: 3 bytes per slot, with the
        /// slot chosen by GetWsKeyId. Example: a key whose matrix row gives slot 5 fills bytes
        /// 15–17. Slots that no button maps to stay zero. The Fn-layer list is not read.
        /// </summary>
        public virtual void GetProfileKeysData(ProfileBase profile, out byte[] keysData)
        {
            keysData = new byte[3 * KeyButtonCount];
            //键盘键值处理
            int count = profile.ButtonsParam.Count;
            for (int i = 0; i < count; i++)
            {
                int matrixId = GetWsKeyId(profile.ButtonsParam[i].KeyId);
                TgKeyToWsKey(profile.ButtonsParam[i].FunctionId,
                    profile.ButtonsParam[i].Data, out byte[] param);
                Buffer.BlockCopy(param, 0, keysData, 3 * matrixId, 3);
            }
        }
        public override bool ResetProfile(byte profileId)
        {
            // After a successful factory reset, the method waits 2 s and deletes every profile
            // file on disk. It then resets each in-memory profile to the defaults, writes it back
            // to disk, and pushes the current profile's keys with CheckAndSetKeys. On failure
            // nothing else is touched.
            bool success = HidDevice.FactoryReset();
            if (success)
            {
                System.Threading.Thread.Sleep(2000);
                DeleteAllHarddiskProfile(profileDirectory);
                for (int i = 0; i < ObscProfiles.Count; i++)
                {
                    ObscProfiles[i].CopyFunctionParam(ProfileDefalut);
                    BackupHarddiskProfile(ObscProfiles[i].ID, ObscProfiles[i]);
                }
                success = CheckAndSetKeys(CurrentProfile);
            }
            return success;
        }
        /// <summary>
        /// 对比硬件和UI最新的值 并发送给硬件，不用设置到硬盘
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public override bool CheckAndSetKeys(ProfileBase profile)
        {
            // Compares the profile's key bytes with the cache. When they are equal it returns true
            // without writing to the device. Otherwise it converts to device order, writes, and
            // refreshes the cache only if the write succeeds, so a failed write leaves the cache
            // matching the device and the next call retries.
            byte[] keysData; 
            GetProfileKeysData(profile,out keysData);
            bool success = AllKeysData.SequenceEqual(keysData);
            if (!success)
            {
                PrepareMatrixData(keysData, out byte[] dstdata);
                success = HidDevice.SetAllKeysData(profile.ProfileId, dstdata);
                if (success)
                {
                    Buffer.BlockCopy(keysData, 0, AllKeysData, 0, keysData.Length);
                }
            }
            return success;
        }
        #region  获取按键功能和灯光
        public override bool GetProfiles()
        {
            // The profile collection is cleared first, so a failure below leaves it holding only
            // what was added before the failure.
            ObscProfiles.Clear();
            bool success;

            // Device profiles come first. If reading them fails, nothing is read from disk and
            // false is returned.
            success = GetMemorryProfiles(out ObservableCollection<ProfileBase> listProfiles);
            if (success)
            {
                foreach (ProfileBase profile in listProfiles)
                {
                    ObscProfiles.Add(profile);
                }
                success = GetHardDiskProfile(out ObservableCollection<ProfileBase> listHardDiskProfiles);
                if (success)
                {
                    foreach (ProfileBase profile in listHardDiskProfiles)
                    {
                        #region  1  获取Onboard和硬盘数据不相同时的处理
                        bool find = false;
                        int index = 0;
                        // A disk copy with the same ProfileId overwrites the device profile at the
                        // same index. The index lines up with ObscProfiles because that list was
                        // filled from listProfiles in the same order just above.
                        foreach (ProfileBase obscBuffer in listProfiles)
                        {
                            if (obscBuffer.ProfileId == profile.ProfileId)
                            {
                                find = true;
                                ObscProfiles[index].Copy(profile);
                                break;
                            }
                            index++;
                        }
                        #endregion
                        if (!find)//没有找到文件哈。 新的profile 文件
                        {
                            ObscProfiles.Add(profile);
                        }
                    }
                }
                else//没有找到文件
                {
                    // No disk profiles could be read. The method still succeeds, and the profile
                    // directory is rebuilt from the profiles read from the device.
                    success = true;
                    //1 先清空之前的文件夹
                    DeleteAllHarddiskProfile(profileDirectory);
                    //保存新的数据
                    foreach (ProfileBase profile in ObscProfiles)
                    {
                        BackupHarddiskProfile(profile.ID, profile);
                    }
                }
                #region  2 备份数组
                // The backup is taken after the merge, so it holds the merged state that later
                // edits are compared and restored against.
                ObscProfileBackup = Clone(ObscProfiles);
                #endregion
                #region 3  UI页面单选切换到用户配置文件的id
                ObservableCollection<ProfileInfomation> ColProfileInfo = new ObservableCollection<ProfileInfomation>();
                for (int i = 0; i < ObscProfiles.Count; i++)
                {
                    // Each profile's ID is rewritten to its list position. Later code indexes
                    // ObscProfiles, ObscProfileBackup and the disk backups by it.
                    ObscProfiles[i].ID = i;
                    ProfileInfomation info = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                    ColProfileInfo.Add(info);
                }
                ObscProfileInfo = ColProfileInfo;
                #endregion
                #region 4  设置id 和 文件数据配置
                //设置默认配置为上一次退出前的数据
                int tempValue = Convert.ToInt32(Ini.GetValue("Profile", "ID", "0"));
                //判断ID 是否越界.
                sel_profile_id = tempValue >= ObscProfiles.Count ? 0 : tempValue;
                // The saved selection is reset to 0 when it is past the end of the list. The steps
                // then run in order: keys, then lighting, then macros, each only if the previous
                // one succeeded.
                success = CheckAndSetKeys(ObscProfiles[sel_profile_id]);
                #endregion
                if (success)
                {
                    success = CheckAndSetLed(ObscProfiles[sel_profile_id]);//设置灯光效果
                }
                if (success)
                {
                   success= SaveMacros();
                }
            }
            return success;
        }

        /// <summary>
        /// Builds one profile for each entry of a local one-element array {0x01}, which hides the
        /// RegionIds property inside this method. The result is a single profile with id 1, named
        /// "Profile 1", whose key lists are read from the device.
        /// </summary>
        public override bool GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            bool success = false;
            memProfiles = new ObservableCollection<ProfileBase>();

            byte[] RegionIds = new byte[] { 0x01};
            uint total = (uint)RegionIds.Length;
            for (int i = 0; i < total; i++)
            {
                string progileName = string.Format("Profile {0}", RegionIds[i]);
                ProfileBase progile = CreateProfile(i, RegionIds[i], progileName, true);
                //1 获取按键参数数据
                success = GetKeyFunctionParamList(KeyButtonCount, RegionIds[i],
                  ref progile.ButtonsParam, ref progile.FnButtonsParam);
                //2  是 键鼠类
                if(success&& IsSupportLed)
                {
                    //获取灯光效果
                    success = LedInterface.GetLedParam(this, RegionIds[i], ref progile.LedParams);
                }    
                if (!success)
                {
                    break;
                }
                memProfiles.Add(progile);
            }
            return success;
        }
        //获取矩阵顺序数据
        public virtual bool GetAllKeysData(byte profileId,out byte[] keysData)
        {
            // Returns the raw bytes in device slot order. Callers pass them through
            // ConvertMatrixData before indexing them by software slot.
            return HidDevice.GetAllKeysData(profileId, out keysData);
        }

        /// <summary>
        /// Reorders device-order slots into software order, 3 bytes per slot. The source is read in
        /// sequence while the target index is x + y × 21. Example: source slot 7 is x = 1, y = 1,
        /// so it lands in slot 1 + 21 = 22. Only the first 126 slots are moved; any bytes after
        /// them stay zero in dst.
        /// </summary>
        protected virtual void ConvertMatrixData(byte[] org, out byte[] dst)
        {
            dst = new byte[org.Length];
            int col = 6;
            int row = 21;
            var orgId = 0;
            for (int x = 0; x < row; x++)
            {
                for (int y = 0; y < col; y++)
                {
                    var dstId = x + y * row;
                    dst[dstId * 3] = org[orgId * 3];
                    dst[dstId * 3 + 1] = org[orgId * 3 + 1];
                    dst[dstId * 3 + 2] = org[orgId * 3 + 2];
                    orgId++;
                }
            }
        }

        //发送转换: 软件发送到硬件需要转换
        protected virtual void PrepareMatrixData(byte[] org, out byte[] dst)
        {
            // The inverse of ConvertMatrixData: target index x + y × 6 with x over 6 and y over
            // 21. Example: software slot 22 is x = 1, y = 1, so it goes to device slot 1 + 6 = 7.
            // A round trip through both methods returns the original 126 slots.
            dst = new byte[org.Length];
            int col = 6;
            int row = 21;
            var orgId = 0;
            for (int x = 0; x < col; x++)
            {
                for (int y = 0; y < row; y++)
                {
                    var dstId = x + y * col;
                    dst[dstId * 3] = org[orgId * 3];
                    dst[dstId * 3 + 1] = org[orgId * 3 + 1];
                    dst[dstId * 3 + 2] = org[orgId * 3 + 2];
                    orgId++;
                }
            }
        }
        public bool GetKeyFunctionParamList(uint total, byte profileId,
            ref List<ProfileKeyButtonParam> listKeyParam, ref List<ProfileKeyButtonParam> lisFnKeyParam)
        {
            // Both lists are cleared first, so on failure the caller's profile is left with empty
            // key lists.
            listKeyParam.Clear();
            lisFnKeyParam.Clear();
            // The profile is activated on the device before its key data is read.
            bool success = HidDevice.SetProfileActive(profileId);
            if (success)
            {
                success=GetAllKeysData(profileId, out byte[] keysData);
                if(success)
                {
                    int orgIndex = 0;
                    // AllKeysData is overwritten with this profile's data in software order, so
                    // the cache follows the last profile read.
                    ConvertMatrixData(keysData,out AllKeysData);
                    for(int i=0;i< total;i++)
                    {
                        // orgIndex advances on every row, including empty ones, so it always
                        // equals i and matrix row i reads software slot i.
                        if (KeyMatrix[i, 0] != 0) // 0 表示这是一个空键
                        {
                            int keyId = KeyMatrix[i, 1];   //取出物理键值
                            //命令值为字节流
                            byte[] data = new byte[] {
                                AllKeysData[orgIndex * 3],
                                AllKeysData[orgIndex * 3 + 1],
                                AllKeysData[orgIndex * 3 + 2] };
                            // Each occupied row adds the same decoded function and parameters to
                            // both the base layer and the Fn layer, so both lists have one entry
                            // per occupied row, in matrix order.
                            WsKeyToTgKey(data, out byte functionId, out byte[] param);//功能 
                            listKeyParam.Add(new ProfileKeyButtonParam(keyId, functionId, param));
                            lisFnKeyParam.Add(new ProfileKeyButtonParam(keyId, functionId, param));
                        }
                        orgIndex++;
                    }
                }
            }
            return success;
        }

        //设置功能
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            // Patches the key's 3 bytes in a copy of the cache and then writes the whole array to
            // the current profile. The cache is changed only after the device accepts the write,
            // so a failure leaves both the cache and the profile lists untouched. The device write
            // is the same whatever sel_fn_layer is; the layer only chooses which profile list is
            // updated.
            TgKeyToWsKey(Param.FunctionId, Param.Data, out byte[] keyparam);
            byte[] org = new byte[AllKeysData.Length];
            Buffer.BlockCopy(AllKeysData, 0, org, 0, AllKeysData.Length);
            int matrixId = GetWsKeyId(Param.KeyId);
            org[matrixId * 3] = keyparam[0];
            org[matrixId * 3 + 1] = keyparam[1];
            org[matrixId * 3 + 2] = keyparam[2];
            PrepareMatrixData(org, out byte[] dstdata);
            bool success = HidDevice.SetAllKeysData(CurrentProfile.ProfileId, dstdata);
            if (success)
            {
                // Converting the data that was just sent back to software order reproduces the
                // patched copy, so the cache now matches what the device holds.
                ConvertMatrixData(dstdata, out AllKeysData);
                // Param.ID is the entry's position in the chosen layer's list and must be within
                // range. The "{0}" format stores null Context or Name as an empty string.
                List<ProfileKeyButtonParam> listParam = (sel_fn_layer == 0) ? CurrentProfile.ButtonsParam : CurrentProfile.FnButtonsParam;
                int id = Param.ID;
                listParam[id].FunctionId = Param.FunctionId;
                listParam[id].KeyId = Param.KeyId;
                listParam[id].Context = string.Format("{0}", Param.Context);
                listParam[id].Name = string.Format("{0}", Param.Name);
                listParam[id].CopyParam(Param.Data);

                // The backup clone and the disk copy are both indexed by sel_profile_id, which
                // matches CurrentProfile only while that profile is selected.
                ObscProfileBackup[sel_profile_id] = Clone(CurrentProfile);
                BackupHarddiskProfile(sel_profile_id, CurrentProfile);
            }
            return success;
        }
        //离线设置功能
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            // Variant for any profile and layer. The device is written only when profile has the
            // same ProfileId as CurrentProfile. For any other profile, success is true without a
            // write, and only the profile list, the backup and the disk copy change.
            TgKeyToWsKey(Param.FunctionId, Param.Data, out byte[] keyparam);
            // 复制一份AllKeysData并修改需要修改的值
            byte[] org = new byte[AllKeysData.Length];
            Buffer.BlockCopy(AllKeysData, 0, org, 0, AllKeysData.Length);
            int matrixId = GetWsKeyId(Param.KeyId);
            org[matrixId * 3] = keyparam[0];
            org[matrixId * 3 + 1] = keyparam[1];
            org[matrixId * 3 + 2] = keyparam[2];
            PrepareMatrixData(org, out byte[] dstdata);
            bool isCurrent = profile.ProfileId == CurrentProfile.ProfileId;
            bool success = !isCurrent || HidDevice.SetAllKeysData(CurrentProfile.ProfileId, dstdata);
            if (success)
            {
                // The cache is rebuilt only after a write to the current profile, so editing
                // another profile leaves it describing the current one.
                if (isCurrent)
                {
                    ConvertMatrixData(dstdata, out AllKeysData);
                }
                List<ProfileKeyButtonParam> listParam = (layer == 0) ? profile.ButtonsParam : profile.FnButtonsParam;
                int id = Param.ID;
                listParam[id].FunctionId = Param.FunctionId;
                listParam[id].KeyId = Param.KeyId;
                listParam[id].Context = string.Format("{0}", Param.Context);
                listParam[id].Name = string.Format("{0}", Param.Name);
                listParam[id].CopyParam(Param.Data);
                // Uses profile.ID, the list position assigned in GetProfiles, as the index for
                // both the backup and the disk copy.
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return success;
        }
        #endregion
        #region 保存
        /// <summary>
        /// With no HID device this returns true without sending anything. Otherwise the profile is
        /// activated and then every lighting region is sent, stopping at the first failed command.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase profile)
        {
            bool success = true;
            if (HidDevice != null)
            {
                success = HidDevice.SetProfileActive(profile.ProfileId);//发送数据;有些待机模式
                if (success && IsLedDevice)
                {
                    foreach (ProfileLedParam param in profile.LedParams)
                    {
                        byte effect = param.ActiveEffect;
                        // Effects at or above ADAPTIVE are replaced with the default effect for
                        // the same region index before sending. The profile's own ActiveEffect is
                        // left unchanged.
                        if (effect >= (byte)LedEffect.ADAPTIVE)
                        {
                            effect = ProfileDefalut.LedParams[param.ID].ActiveEffect;
                        }
                        success = HidSetLedEffectCommand(profile.ProfileId, param.RegionId, effect,
                        param.Brightness, param.Flag, param.Speed, param.IsRandomColor, param.ColorList);
                        if (!success)
                        {
                            break;
                        }
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Same as the one-profile overload, except that a region is sent only when it differs from
        /// the onboard profile's entry at the same param.ID. profileOnboard.LedParams must
        /// therefore cover every region ID in profile.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase profile, ProfileBase profileOnboard)
        {
            bool success = true;
            if (HidDevice != null)
            {
                success = HidDevice.SetProfileActive(profile.ProfileId);//发送数据;有些待机模式
                if (success && IsLedDevice)
                {
                    foreach (ProfileLedParam param in profile.LedParams)
                    {
                        ProfileLedParam param2 = profileOnboard.LedParams[param.ID];
                        if (!param.Compare(param2))//数据不一样才修改
                        {
                            byte effect = param.ActiveEffect;
                            if (effect >= (byte)LedEffect.ADAPTIVE)
                            {
                                effect = ProfileDefalut.LedParams[param.ID].ActiveEffect;
                            }
                            success = HidSetLedEffectCommand(profile.ProfileId, param.RegionId, effect,
                                    param.Brightness, param.Flag, param.Speed,param.IsRandomColor, param.ColorList);
                        }
                        // Skipped regions leave success as it was, so only a failed send ends the
                        // loop early.
                        if(!success)
                        {
                            break;
                        }       
                    }
                }
            }
            return success;
        }
        #endregion
        #endregion
    }
}
