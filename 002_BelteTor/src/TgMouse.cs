/*
 * Models a configurable mouse on top of TgDevice. It reads the button IDs, sensor attributes,
 * calibration, LED regions and battery from the device through HidDevice, and it reads and writes
 * per-profile button assignments, DPI stages, polling rate and sensor feature flags. It also turns
 * the selected profile into the ObscKeyButtons and ObscFnKeyButtons display lists. GetHardWare, or
 * CopyHardWare from a sibling TgMouse, has to run first, because KeyButtonCount, KeyButtonIdList
 * and SensorParam.Id feed every later profile read and write. Most setters pair a device write
 * with a copy into ObscProfileBackup and a save to disk through BackupHarddiskProfile.
 * GetHidKeyParam decodes raw button reports against the previous report held in PreHidButtonFlag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Xml.Serialization;
using LangLibrary;
using ToolLibrary;

namespace BelteTor
{
    /// <summary>
    /// Wheel keys (IDs 0x10 to 0x13, that is 16 to 19) are kept identical on the base and Fn layers
    /// whenever assignments are read from the device, set on a profile or written back.
    /// </summary>
    public class TgMouse : TgDevice, IMouse
    {
        private Queue<bool> _isTemporaryDpi = new Queue<bool>();   //记录临时DPI;

        /// <summary>
        /// Lookup from key ID to language text ID, read by GetKeyString and patched by
        /// SetKeyString. Both take the first entry whose KeyId matches, and several key IDs share
        /// the same language ID.
        /// </summary>
        private ButtonIdString[] _standarButtonLanguageIds = {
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
        /// Cached sensor attributes, filled by GetHardWare or cloned by CopyHardWare. Its Id
        /// selects the sensor in every DPI and feature call made by this class.
        /// </summary>
        private SensorParameter _sensorParam = new SensorParameter();
        /// <summary>
        /// Each value is 1000 divided by its key, e.g. key 4 gives 250. Exposed through the
        /// overridable DictFullSpeed.
        /// </summary>
        private Dictionary<int, int> _dictFullSpeed = new Dictionary<int, int>
        {
            {1,1000},
            {2,500},
            {4,250},
            {8,125}
        };
        /// <summary>
        /// Same shape as the full-speed table, but each value is 8000 divided by its key, e.g. key
        /// 16 gives 500. Exposed through the overridable DictHighSpeed.
        /// </summary>
        private Dictionary<int, int> _dictHighSpeed = new Dictionary<int, int>
        {
            {1,8000},
            {2,4000},
            {4,2000},
            {8,1000},
            {16,500},
            {32,250},
            {64,125}
        };

        /// <summary>
        /// Lightweight constructor that only sets the device type. Unlike the three-argument form,
        /// it neither sizes the pictures nor calls Initialize.
        /// </summary>
        public TgMouse(UInt16 vid, UInt16 pid)
            : base(vid, pid)
        {
            DevType = DeviceType.Mouse;
        }

        public TgMouse(UInt16 vid, UInt16 pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Mouse;

            // For LED-capable devices the front and side pictures are all set to 450 before
            // Initialize runs, so an Initialize override sees these sizes and may replace them.
            if (IsSupportLed)
            {
                PicHeightFront = PicHeightSide = PicWidthSide = 450;
                PicWidthFront = 450;
            }
            Initialize();
        }

        /// <summary>
        /// XmlIgnore keeps this queue out of XML serialization of the device object.
        /// </summary>
        [XmlIgnore]
        public Queue<bool> IsTemporaryDpi
        {
            get { return _isTemporaryDpi; }
            set { _isTemporaryDpi = value; }
        }

        /// <summary>
        /// Hook for subclasses, called once from the three-argument constructor after the base
        /// constructor and the picture sizing. It is empty here.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Replaces the language ID of the first table entry with this key ID. A key ID that is not
        /// in the table is ignored rather than added. Entries that shared the old language ID under
        /// other key IDs are left as they were.
        /// </summary>
        public void SetKeyString(byte keyid, Int32 langId)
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
        /// Returns the text for the language ID of the first matching key ID. An unknown key falls
        /// back to the LangKey.Left text.
        /// </summary>
        public virtual string GetKeyString(Int32 keyId)
        {
            LangKey langKey = LangKey.Left;
            for (int i = 0; i < _standarButtonLanguageIds.Length; i++)
            {
                if (_standarButtonLanguageIds[i].KeyId == keyId)
                {
                    langKey = (LangKey)_standarButtonLanguageIds[i].LangId;
                    break;
                }
            }
            return LangLibrary.Language.GetText(langKey);
        }

        /// <summary>
        /// Linear search of the default profile's base-layer buttons. Returns the first position
        /// whose KeyId matches, or -1 when none does.
        /// </summary>
        public Int32 GetKeyIndex(Int32 keyId)
        {
            var index = -1;
            for (int i = 0; i < ProfileDefalut.ButtonsParam.Count; i++)
            {
                if (ProfileDefalut.ButtonsParam[i].KeyId == keyId)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Builds the factory assignment for one key: layer 0 reads the default base list and any
        /// other layer reads the default Fn list. The list is cloned first, so changing the
        /// returned unit never touches ProfileDefalut. If no entry has the key, the unit carries
        /// only the key ID, and its FunctionId and Data keep their constructed values.
        /// </summary>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            var btnAssignData = new KeyButtonUnit();
            btnAssignData.KeyId = (byte)keyId;

            List<ProfileKeyButtonParam> defButtonList;
            if (0 == layer)
            {
                defButtonList = Clone(ProfileDefalut.ButtonsParam);
            }
            else
            {
                defButtonList = Clone(ProfileDefalut.FnButtonsParam);
            }
            foreach (var btn in defButtonList)
            {
                if (btn.KeyId == keyId)
                {
                    btnAssignData.FunctionId = btn.FunctionId;
                    // Exactly five payload bytes are copied, the payload size used for button
                    // assignments throughout this class.
                    Buffer.BlockCopy(btn.Data, 0, btnAssignData.Data, 0, 5);
                    break;
                }
            }
            return btnAssignData;
        }

        /// <summary>
        /// Factory hook so subclasses can return their own ButtonParam type. GetFunctionParam and
        /// RefreshFunctionParam build every display entry through it.
        /// </summary>
        public virtual ButtonParam NewButtonParam(int id, int keyId, byte functionId, byte[] param, DeviceBase device, bool isCustom = false, bool fnLayer = false)
        {
            return new ButtonParam(id, keyId, functionId, param, device, isCustom, fnLayer);
        }

        /// <summary>
        /// Rebuilds both display lists from the selected profile. Each entry's ID is its position
        /// in the stored list, and its custom flag is set when it differs from the default at that
        /// same position, so stored and default lists must share their order. Names and contexts
        /// are then filled per function type, and a final pass copies DPI-lock functions onto the
        /// Fn layer.
        /// </summary>
        public void GetFunctionParam()
        {
            ObscKeyButtons.Clear();
            // The display list is cleared first, so its entries and their indexes come only from
            // this profile's ButtonsParam.
            var btnList = ObscProfiles[sel_profile_id].ButtonsParam;
            //按键功能
            int nIndex = 0;
            foreach (var btn in btnList)
            {
                ButtonParam buttonParam = null;
                // tag is true when the stored button differs from the default at the same
                // position, and it becomes the entry's isCustom flag.
                var tag = !btn.Compare(ProfileDefalut.GetDefaultKeyButtonParam(nIndex, false));
                buttonParam = NewButtonParam(nIndex, btn.KeyId, btn.FunctionId, btn.Data, this, tag);
                if ((byte)FunctionIndex.ProfileN == btn.FunctionId)
                {
                    bool bValid = false;
                    foreach (var pro in ObscProfileInfo)
                    {
                        // Profile switch (ProfileN): with a zero first data byte, the second
                        // byte is matched against the profile ID; otherwise the first byte is
                        // matched against ProfileId. Without a match the name shows as an invalid
                        // profile.
                        if (btn.Data[0] == 0)
                        {
                            if (btn.Data[1] == pro.ID)
                            {
                                buttonParam.Name = buttonParam.Context = pro.Name;
                                bValid = true;
                            }
                        }
                        else
                        {
                            if (btn.Data[0] == pro.ProfileId)
                            {
                                buttonParam.Name = buttonParam.Context = pro.Name;
                                bValid = true;
                                break;
                            }
                        }
                    }
                    if (!bValid)
                    {
                        buttonParam.Name = buttonParam.Context = LangLibrary.Language.GetText(LangKey.Invalid_Profile);
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 == btn.FunctionId || (byte)FunctionIndex.MacroType2 == btn.FunctionId || (byte)FunctionIndex.MacroType3 == btn.FunctionId || (byte)FunctionIndex.MacroType4 == btn.FunctionId)
                {
                    // An empty or null macro name keeps whatever name NewButtonParam produced. The
                    // Fn-layer branch further down assigns the name even when it is empty.
                    if (btn.Name != null && btn.Name.Length > 0)
                    {
                        buttonParam.Name = String.Format("{0}", btn.Name);
                    }
                }
                else if ((byte)FunctionIndex.Program == btn.FunctionId)
                {
                    // Program entries show the stored name and keep the stored context separately.
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = btn.Name;
                }
                else if ((byte)FunctionIndex.Website == btn.FunctionId)
                {
                    // Website and AI button entries use the stored context as both their name and
                    // their context.
                    buttonParam.Name = buttonParam.Context = String.Format("{0}", btn.Context);
                }
                else if ((byte)FunctionIndex.AIButton == btn.FunctionId)
                {
                    buttonParam.Name = buttonParam.Context = String.Format("{0}", btn.Context);
                }
                else if ((byte)FunctionIndex.Text == btn.FunctionId)
                {
                    // String.Format turns a null stored value into an empty string, so these two
                    // fields end up non-null.
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = String.Format("{0}", btn.Name);
                }
                // The zero item height applies only to base-layer keys 16 through 19; Fn entries
                // keep the height NewButtonParam gave them.
                if (buttonParam.KeyId >= 16 && buttonParam.KeyId <= 19)
                { //滚轮的含义不一样
                    buttonParam.ItemHight = 0;
                }

                // Appending in loop order keeps each list index equal to nIndex, which the
                // DPI-lock pass below and RefreshFunctionParam both depend on.
                ObscKeyButtons.Add((KeyButtonParamBase)buttonParam);
                nIndex++;
            }
            //Fn按键功能
            ObscFnKeyButtons.Clear();
            // Fn entries are built the same way from FnButtonsParam, with the Fn default at each
            // position deciding the custom flag and the final argument marking the entry as
            // Fn-layer.
            var fnBtnList = ObscProfiles[sel_profile_id].FnButtonsParam;
            nIndex = 0;
            foreach (var btn in fnBtnList)
            {
                ButtonParam buttonParam = null;
                var tag = !btn.Compare(ProfileDefalut.GetDefaultKeyButtonParam(nIndex, true));
                buttonParam = NewButtonParam(nIndex, btn.KeyId, btn.FunctionId, btn.Data, this, tag, true);
                if ((byte)FunctionIndex.ProfileN == btn.FunctionId)
                {
                    bool bValid = false;
                    foreach (var pro in ObscProfileInfo)
                    {
                        if (btn.Data[0] == 0)
                        {
                            if (btn.Data[1] == pro.ID)
                            {
                                buttonParam.Name = buttonParam.Context = pro.Name;
                                bValid = true;
                            }
                        }
                        else
                        {
                            if (btn.Data[0] == pro.ProfileId)
                            {
                                buttonParam.Name = buttonParam.Context = pro.Name;
                                bValid = true;
                                break;
                            }
                        }
                    }
                    if (!bValid)
                    {
                        buttonParam.Name = buttonParam.Context = LangLibrary.Language.GetText(LangKey.Invalid_Profile);
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 == btn.FunctionId || (byte)FunctionIndex.MacroType2 == btn.FunctionId || (byte)FunctionIndex.MacroType3 == btn.FunctionId || (byte)FunctionIndex.MacroType4 == btn.FunctionId)
                {
                    buttonParam.Name = String.Format("{0}", btn.Name);
                }
                else if ((byte)FunctionIndex.Program == btn.FunctionId)
                {
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = btn.Name;
                }
                else if ((byte)FunctionIndex.Website == btn.FunctionId)
                {
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = btn.Context;
                }
                else if ((byte)FunctionIndex.AIButton == btn.FunctionId)
                {
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = btn.Context;
                }
                else if ((byte)FunctionIndex.Text == btn.FunctionId)
                {
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = String.Format("{0}", btn.Name);
                }

                // After the type-specific branch, every Fn entry's context is reset to the
                // formatted stored context, whatever its function.
                buttonParam.Context = String.Format("{0}", btn.Context);
                ObscFnKeyButtons.Add((KeyButtonParamBase)buttonParam);
                nIndex++;
            }
            // The index restarts for the DPI-lock pass, which walks the base entries in order and
            // addresses the Fn entry at the same position.
            nIndex = 0;
            //切换DPI锁定状态下的DPI功能
            foreach (ButtonParam btn in ObscKeyButtons)
            {
                if (btn.FunctionId == (byte)FunctionIndex.VendorKey)
                {
                    // A DPI-lock function (VendorKey with 0x40 or 0x4D) on the base layer locks the
                    // matching Fn key: it takes the base name and icon and is disabled. This
                    // relies on both lists sharing indexes.
                    if (btn.Data[0] == 0x40 || btn.Data[0] == 0x4d)
                    {
                        ObscFnKeyButtons[nIndex].Name = btn.Name;
                        ObscFnKeyButtons[nIndex].IconID = btn.IconID;
                        ObscFnKeyButtons[nIndex].IsEnabled = false;
                        ObscFnKeyButtons[nIndex].IsCustom = true;
                    }
                }
                nIndex++;
            }
        }

        /// <summary>
        /// Incremental form of GetFunctionParam. Entries whose function ID and data still match the
        /// display list keep their current object, and only changed entries are rebuilt and
        /// replaced in place. Because it indexes the existing display lists by position,
        /// GetFunctionParam must already have filled them from a profile with at least as many
        /// buttons. The DPI-lock pass then runs again over every base entry.
        /// </summary>
        public void RefreshFunctionParam()
        {
            //按键功能
            var btnList = ObscProfiles[sel_profile_id].ButtonsParam;
            int nIndex = 0;
            foreach (var btn in btnList)
            {
                // An unchanged entry is skipped as it stands, with its current name and flags.
                if (btn.FunctionId == ObscKeyButtons[nIndex].FunctionId && EqualsBytes(btn.Data, ObscKeyButtons[nIndex].Data))
                {
                    nIndex++;
                    continue;
                }

                ButtonParam buttonParam = null;
                var tag = !btn.Compare(ProfileDefalut.GetDefaultKeyButtonParam(nIndex, false));
                buttonParam = NewButtonParam(nIndex, btn.KeyId, btn.FunctionId, btn.Data, this, tag);

                if ((byte)FunctionIndex.ProfileN == btn.FunctionId)
                {
                    bool bValid = false;
                    foreach (var pro in ObscProfileInfo)
                    {
                        if (btn.Data[0] == 0)
                        {
                            if (btn.Data[1] == pro.ID)
                            {
                                buttonParam.Name = buttonParam.Context = pro.Name;
                                bValid = true;
                            }
                        }
                        else
                        {
                            if (btn.Data[0] == pro.ProfileId)
                            {
                                buttonParam.Name = buttonParam.Context = pro.Name;
                                bValid = true;
                                break;
                            }
                        }
                    }
                    if (!bValid)
                    {
                        buttonParam.Name = buttonParam.Context = LangLibrary.Language.GetText(LangKey.Invalid_Profile);
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 == btn.FunctionId || (byte)FunctionIndex.MacroType2 == btn.FunctionId || (byte)FunctionIndex.MacroType3 == btn.FunctionId || (byte)FunctionIndex.MacroType4 == btn.FunctionId)
                {
                    if (btn.Name != null && btn.Name.Length > 0)
                    {
                        buttonParam.Name = String.Format("{0}", btn.Name);
                    }
                }
                else if ((byte)FunctionIndex.Program == btn.FunctionId)
                {
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = btn.Name;
                }
                else if ((byte)FunctionIndex.Website == btn.FunctionId)
                {
                    buttonParam.Name = buttonParam.Context = String.Format("{0}", btn.Context);
                }
                else if ((byte)FunctionIndex.AIButton == btn.FunctionId)
                {
                    buttonParam.Name = buttonParam.Context = String.Format("{0}", btn.Context);
                }
                else if ((byte)FunctionIndex.Text == btn.FunctionId)
                {
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = String.Format("{0}", btn.Name);
                }
                if (buttonParam.KeyId >= 16 && buttonParam.KeyId <= 19)
                { //滚轮的含义不一样
                    buttonParam.ItemHight = 0;
                }

                // Replacing at the same index keeps the list order and the link between index and
                // stored position intact.
                ObscKeyButtons[nIndex] = (KeyButtonParamBase)buttonParam;
                nIndex++;
            }
            //Fn按键功能
            var fnBtnList = ObscProfiles[sel_profile_id].FnButtonsParam;
            nIndex = 0;
            foreach (var btn in fnBtnList)
            {
                if (btn.FunctionId == ObscFnKeyButtons[nIndex].FunctionId && EqualsBytes(btn.Data, ObscFnKeyButtons[nIndex].Data))
                {
                    nIndex++;
                    continue;
                }
                // The Fn rebuild follows the same rules as in GetFunctionParam, including the
                // unconditional context reset after the type-specific branch.
                var tag = !btn.Compare(ProfileDefalut.GetDefaultKeyButtonParam(nIndex, true));
                ButtonParam buttonParam = NewButtonParam(nIndex, btn.KeyId, btn.FunctionId, btn.Data, this, tag, true);
                if ((byte)FunctionIndex.ProfileN == btn.FunctionId)
                {
                    bool bValid = false;
                    foreach (var pro in ObscProfileInfo)
                    {
                        if (btn.Data[0] == 0)
                        {
                            if (btn.Data[1] == pro.ID)
                            {
                                buttonParam.Name = buttonParam.Context = pro.Name;
                                bValid = true;
                            }
                        }
                        else
                        {
                            if (btn.Data[0] == pro.ProfileId)
                            {
                                buttonParam.Name = buttonParam.Context = pro.Name;
                                bValid = true;
                                break;
                            }
                        }
                    }
                    if (!bValid)
                    {
                        buttonParam.Name = buttonParam.Context = LangLibrary.Language.GetText(LangKey.Invalid_Profile);
                    }
                }
                else if ((byte)FunctionIndex.MacroType1 == btn.FunctionId || (byte)FunctionIndex.MacroType2 == btn.FunctionId || (byte)FunctionIndex.MacroType3 == btn.FunctionId || (byte)FunctionIndex.MacroType4 == btn.FunctionId)
                {
                    buttonParam.Name = String.Format("{0}", btn.Name);
                }
                else if ((byte)FunctionIndex.Program == btn.FunctionId)
                {
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = btn.Name;
                }
                else if ((byte)FunctionIndex.Website == btn.FunctionId)
                {
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = btn.Context;
                }
                else if ((byte)FunctionIndex.AIButton == btn.FunctionId)
                {
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = btn.Context;
                }
                else if ((byte)FunctionIndex.Text == btn.FunctionId)
                {
                    buttonParam.Context = String.Format("{0}", btn.Context);
                    buttonParam.Name = String.Format("{0}", btn.Name);
                }

                buttonParam.Context = String.Format("{0}", btn.Context);
                ObscFnKeyButtons[nIndex] = (KeyButtonParamBase)buttonParam;
                nIndex++;
            }
            // The DPI-lock pass is repeated so that base entries rebuilt above are reflected on
            // the matching Fn entries.
            nIndex = 0;
            //切换DPI锁定状态下的DPI功能
            foreach (ButtonParam btn in ObscKeyButtons)
            {
                if (btn.FunctionId == (byte)FunctionIndex.VendorKey)
                {
                    if (btn.Data[0] == 0x40 || btn.Data[0] == 0x4d)
                    {
                        ObscFnKeyButtons[nIndex].Name = btn.Name;
                        ObscFnKeyButtons[nIndex].IconID = btn.IconID;
                        ObscFnKeyButtons[nIndex].IsEnabled = false;
                        ObscFnKeyButtons[nIndex].IsCustom = true;
                    }
                }
                nIndex++;
            }
        }

        /// <summary>
        /// Table from HID values to key IDs used by HidValueToKeyId. It has no setter or
        /// initializer here, so its entries come from whatever an override returns.
        /// </summary>
        public virtual HidKeyParameter[] HidKeyMap
        {
            get;
        }
        /// <summary>
        /// Linear search for the first entry with this HID value. Returns -1 when none matches, and
        /// GetHidKeyParam passes that on as the key ID.
        /// </summary>
        public int HidValueToKeyId(int value)
        {
            int id = -1;
            for (int i = 0; i < HidKeyMap.Length; i++)
            {
                if (HidKeyMap[i].Value == value)
                {
                    id = HidKeyMap[i].KeyId;
                    break;
                }
            }
            return id;
        }

        public SensorParameter SensorParam
        {
            get { return _sensorParam; }
            set { _sensorParam = value; }
        }

        /// <summary>
        /// Sends the mode to the device and caches it in SensorParam.FnMode only on success, so a
        /// failed write leaves the previous cached mode.
        /// </summary>
        public bool SetSensorFnMode(byte mode)
        {
            bool ret = HidDevice.SetSensorFnMode(mode);
            if (ret)
            {
                SensorParam.FnMode = mode;
            }
            return ret;
        }
        /// <summary>
        /// 获取硬件信息 Button Id;DPI;
        /// </summary>
        public override bool GetHardWare()
        {
            // Reads the button IDs up to three times, 20 ms apart, until the device reports at
            // least as many buttons as the default profile has. For example, a read of 6 against 8
            // defaults is retried, and three short reads make the method return false before the
            // sensor is queried.
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            var count = 0;
            bool bRet;
            do
            {
                var buffer = new byte[256];
                KeyButtonCount = HidDevice.GetButtonIdList(ref buffer, 256);
                KeyButtonIdList = buffer;
                count++;
                Thread.Sleep(20);
            } while (KeyButtonCount < ProfileDefalut.ButtonsParam.Count && count < 3);

            bRet = KeyButtonCount >= ProfileDefalut.ButtonsParam.Count;

            if (bRet)
            {
                // Fills SensorParam's fields directly by reference. StepDpi is then raised to at
                // least 50: a reported step of 10 becomes 50, while 100 stays 100.
                bRet = HidDevice.GetSensorAttribute(ref SensorParam.Id, ref SensorParam.ModelId, ref SensorParam.MaxDpi, ref SensorParam.StepDpi, ref SensorParam.IsSupportLifted, ref SensorParam.IsSeparetXY,ref SensorParam.IsSupportSensorAdjust);
                //设置最小调节步进
                if (SensorParam.StepDpi < 50)
                {
                    SensorParam.StepDpi = 50;
                }
            }
            // Only IGesture devices read the Fn mode, and a failure there also ends the method
            // with false.
            if (bRet && this is IGesture)
            {
                bRet = HidDevice.GetSensorFnMode(ref SensorParam.FnMode);
            }
            if (bRet == false)
            {
                return bRet;
            }
            // Calibration-capable devices take this branch instead of the plain lifted-distance
            // one; at most one of the two runs.
            if (IsSupportSensorCalibrate)
            {
                // A failed status read leaves GlassFlag unchanged and does not stop the method.
                // Unless the LED block reassigns the result, that failure becomes the return
                // value.
                if (this is ISensorCalibrateV2)
                {
                    byte glassCount;
                    byte glassFlag;
                    bRet = ((ISensorCalibrateV2)this).GetSensorStatus(SensorParam.Id, out glassCount, out glassFlag);
                    if (bRet)
                    {
                        ((ISensorCalibrateV2)this).GlassFlag = glassFlag;
                    }
                }
                // The saved calibration is loaded from disk before the current set is requested.
                // Selection 0 maps to index 0 and any other selection maps to index 1. The
                // device's distances and extra data for that index are compared with the saved
                // set, and the saved set is written back only when they differ.
                var device = this as ISensorCalibrate;
                device.GetSensorCalibrationParameterFromHarddisk();
                var curCalibrationParam = device.GetCurrentCalibrationParam();
                var index = (byte)(device.SensorCalibritionSelectedId == 0 ? 0 : 1);
                byte landingDistance = 0;
                byte liftedDistance = 0;
                var data = new byte[device.ParamLength];
                device.GetSensorLiftedSettingV2(SensorParam.Id, index, ref landingDistance, ref liftedDistance, ref data);

                var isSaved = false;
                // Index 0 compares the two distances only. Index 1 compares the full parameter,
                // data bytes included, through a CalibrationParam with an empty name.
                if (index == 0)
                {
                    isSaved = ((curCalibrationParam.LiftedDistance == liftedDistance) && (curCalibrationParam.LandingDistance == landingDistance));
                }
                else
                {
                    isSaved = curCalibrationParam.Compare(new CalibrationParam("", landingDistance, liftedDistance, data));
                }

                if (!isSaved)
                {
                    device.SetSensorLiftedSettingV2(SensorParam.Id, index,
                        curCalibrationParam.LandingDistance, curCalibrationParam.LiftedDistance, curCalibrationParam.Data);
                }
            }
            else if (IsSupportLifted)
            {
                // The saved distances are loaded from disk, and the device is rewritten with them
                // when either value read back differs. The first value read is compared with
                // LandingDistance and the second with LiftedDistance, which is the same order the
                // write uses.
                var liftedDevice = this as ILifted;
                liftedDevice.GetSensorLiftedParameterFromHarddisk();

                byte liftedValue = 0;
                byte landedValue = 0;
                liftedDevice.GetSensorLiftedSetting(ref liftedValue, ref landedValue);//获取disabled 和 lifted_off,landed 状态
                if (liftedValue != liftedDevice.DistanceParam.LandingDistance || landedValue != liftedDevice.DistanceParam.LiftedDistance) //保存到文件的参数不一致
                {
                    liftedDevice.SetSensorLiftedSetting(liftedDevice.DistanceParam.LandingDistance, liftedDevice.DistanceParam.LiftedDistance); //写入到硬件
                }
            }

            // LED IDs are read up to five times, 20 ms apart, until at least one region is
            // reported. Having none after five tries ends the method with false.
            if (IsSupportLed)
            {

                var buffer = new byte[256];
                count = 0;
                uint ledRegionCount;
                do
                {
                    ledRegionCount = HidDevice.GetLedIdList(ref buffer, buffer.Length);
                    count++;
                    Thread.Sleep(20);
                } while (ledRegionCount <= 0 && count < 5);

                bRet = (ledRegionCount > 0);
                if (!bRet) return bRet;

                // Regions are rebuilt from scratch. A region whose attribute read fails is left
                // out, but i still advances, so RegionNameLangId and LedRegionType are indexed by
                // the device's order and not by list position.
                RegionList.Clear();
                for (int i = 0; i < ledRegionCount; i++)
                {
                    var regionLed = new TgLedRegion();
                    regionLed.LedId = buffer[i];
                    regionLed.ID = i;
                    regionLed.NameId = RegionNameLangId[i];
                    bRet = GetLedAttribution(regionLed.LedId, out regionLed.LedType, out regionLed.Fps, out regionLed.MatrixX, out regionLed.MatrixY, out regionLed.EffectList);
                    if (bRet)
                    {
                        // Devices without ILedV2 take the region type from the LedRegionType table
                        // instead of from the device.
                        if (this is ILedV2 == false)
                        {
                            regionLed.LedType = LedRegionType[i];
                        }

                        regionLed.InitLedDynamicParam();

                        ((ILed)this).SortLedEffect(i, ref regionLed.EffectList);//按LedEffect 的排序重新排列灯效清单
                        RegionList.Add(regionLed);
                    }
                }
                // bRet is reassigned for every region, so only the last region's attribute read
                // decides this check.
                if (!bRet)
                {
                    return bRet;
                }

            }
            if (bRet & this is IBattery)
            {
                var device = (IBattery)this;
                byte status = 0, level = 0, maxLevel = 0, criticalLevel = 0;
                device.GetBattery(ref status, ref level, ref maxLevel, ref criticalLevel);
            }
            // Label positions are initialised only on the paths that reach this point.
            InitButtonLabelPosition();
            return bRet;
        }

        /// <summary>
        /// Overridable so subclasses can change how a region's LED attributes are read. GetHardWare
        /// calls it once per reported LED ID.
        /// </summary>
        public virtual bool GetLedAttribution(byte ledId,out byte ledType, out byte fps, out byte matrixX, out byte matrixY, out List<byte> effectList)
        {
            return HidDevice.GetLedAttribute(ledId, out ledType, out fps, out matrixX, out matrixY, out effectList);
        }

        /// <summary>
        /// Takes hardware data from another TgMouse instead of querying the device: the button
        /// count and IDs, a clone of SensorParam and, for LED devices, the region list. Returns
        /// false for a source of another type, or for a source with zero buttons, in which case
        /// only KeyButtonCount has changed here.
        /// </summary>
        public override bool CopyHardWare(DeviceBase deviceSrc)
        {
            var deviceBase = deviceSrc as TgMouse;
            if (deviceBase == null)
            {
                return false;
            }
            KeyButtonCount = deviceBase.KeyButtonCount;
            if (KeyButtonCount == 0)
            {
                return false;
            }
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            // Copies KeyButtonCount bytes, so this device's KeyButtonIdList must be at least that
            // long.
            Buffer.BlockCopy(deviceBase.KeyButtonIdList, 0, KeyButtonIdList, 0, (int)KeyButtonCount);
            ///Copy Sensor DPI Param;
            SensorParam = Clone(deviceBase.SensorParam);

            if (IsSupportLed)
            {
                if (deviceBase.RegionList.Count > 0)
                {
                    // The new list holds the same region objects, so later changes to a region
                    // show on both devices. An empty source list leaves this device's regions as
                    // they were.
                    RegionList = new List<TgLedRegion>(deviceBase.RegionList);
                }
            }

            // The glass status still comes from this device's own hardware, not from the source.
            if (IsSupportSensorCalibrate && this is ISensorCalibrateV2)
            {
                byte glassCount;
                byte glassFlag;
                var ret = ((ISensorCalibrateV2)this).GetSensorStatus(SensorParam.Id, out glassCount, out glassFlag);
                if (ret)
                {
                    ((ISensorCalibrateV2)this).GlassFlag = glassFlag;
                }
            }
            InitButtonLabelPosition();
            return true;
        }
        /// <summary>
        /// Shares the source's data, profile and macro directories and its config file path, and
        /// opens a new IniOperator on that file. Sensor-capable devices also copy their sensor
        /// directories. It returns true in every case.
        /// </summary>
        public override bool CopyDataDirectory(DeviceBase device)
        {
            dataDirectory = device.dataDirectory;
            profileDirectory = device.profileDirectory;
            macroDirectory = device.macroDirectory;

            configFilePath = device.configFilePath;
            Ini = new IniOperator(configFilePath);

            if (IsSupportSensor)
            {
                var sensor = this as ISensor;
                sensor.CopyDataDirectory(device as ISensor);
            }
            return true;
        }

        /// <summary>
        /// Clears the caller's list and then reads the stages for one profile and sensor. When the
        /// device returns fewer values than the default profile has, the missing tail is filled
        /// from the defaults: 4 values read against 6 defaults appends default entries 4 and 5. A
        /// failed read skips the padding.
        /// </summary>
        public bool GetSensorDpi(byte profileId, byte sensorId, ref byte activeStage, ref List<int> dpiList)
        {
            dpiList.Clear();
            bool bRet = HidDevice.GetSensorDpiConfig(profileId, sensorId, ref activeStage, ref dpiList);
            if (bRet)
            {
                var dpiValues = ProfileDefalut.DpiParam.DpiValueList;
                if (dpiList.Count < dpiValues.Count)
                {
                    for (var i = dpiList.Count; i < dpiValues.Count; i++)
                    {
                        dpiList.Add(dpiValues[i]);
                    }
                }
            }
            return bRet;
        }

        public bool GetReportRate(byte profileId, ref byte speed, ref byte rate)
        {
            return HidDevice.GetDevicePollingRate(profileId, ref speed, ref rate);
        }

        /// <summary>
        /// Pushes a profile's DPI stages and polling rate to the device without saving anything,
        /// since isCustom is false. Profile ID 0 is sent as 1. The rate is written only after the
        /// DPI write succeeds, and the method returns true when there is no device or no DPI
        /// support.
        /// </summary>
        public override bool CheckAndSetSensor(ProfileBase profile)
        {
            var bRet = true;
            if (HidDevice != null && IsSupportDpi)
            {
                //Set Dpi;
                var profileId = (profile.ProfileId != 0) ? profile.ProfileId : (byte)1;
                bRet = SetSensorDpi(profileId, profile.DpiParam.ActiveStage, profile.DpiParam.DpiValueList, profile.DpiParam.DpiValueList.Count, false);
                if (bRet)
                {
                    //Set Report Rate;
                    bRet = HidDevice.SetDevicePollingRate(profileId, profile.DpiParam.Speed, profile.DpiParam.Rate);
                }
            }
            return bRet;
        }
        /// <summary>
        /// Set DPI Param to hardware and Save to Harddisk;
        /// </summary>
        /// <returns></returns>
        public bool SetSensorDpi(byte profileId, byte activeStage, List<Int32> dpiLlist, Int32 dpiCount, bool isCustom = true)
        {
            bool bRet = false;
            if (HidDevice != null)
            {
                // At most dpiCount times two values are sent. For example, dpiCount 3 keeps the
                // first six entries of a longer list, and a shorter list is sent whole.
                var list = new List<int>();
                var nCount = 0;
                foreach (var dpi in dpiLlist)
                {
                    if (nCount >= dpiCount * 2)
                    {
                        break;
                    }
                    list.Add(dpi);
                    ++nCount;
                }
                //set DPI;
                var hardDpiParam = Clone(CurrentProfile.DpiParam);
                bRet = HidDevice.GetSensorDpiConfig(profileId, SensorParam.Id, ref hardDpiParam.ActiveStage, ref hardDpiParam.DpiValueList);
                if (bRet)
                {
                    if (!hardDpiParam.CompareDpiList(list) || hardDpiParam.ActiveStage != activeStage)
                    {
                        // IsManualSetDpi is set just before the device write, whether or not the
                        // write then succeeds.
                        IsManualSetDpi = true;
                        bRet = HidDevice.SetSensorDpiConfig(profileId, SensorParam.Id, activeStage, list);
                    }
                }
                // Saving targets sel_profile_id and stores the whole dpiLlist, not the profileId
                // argument or the trimmed list. The saved level count is dpiCount.
                if (bRet & isCustom)
                {
                    var cprofile = CurrentProfile.DpiParam;
                    if (cprofile != null)
                    {
                        cprofile.ActiveStage = activeStage;
                        cprofile.LevelCount = dpiCount;
                        cprofile.CopyDpiList(dpiLlist);
                        ObscProfileBackup[sel_profile_id].DpiParam = Clone(cprofile);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return bRet;
        }
        /// <summary>
        /// Storage-only counterpart of SetSensorDpi. It updates the current profile's DPI block,
        /// copies it into CurrentProfileBackup and saves the selected profile to disk without
        /// touching the device. Returns false only when the profile has no DPI block.
        /// </summary>
        public bool SaveSensorDpiParam(byte activeStage, List<Int32> dpiList, Int32 dpiCount)
        {
            var dpiProfile = CurrentProfile.DpiParam;
            bool ret = (dpiProfile != null);
            if (dpiProfile != null)
            {
                dpiProfile.ActiveStage = activeStage;
                dpiProfile.LevelCount = dpiCount;
                dpiProfile.CopyDpiList(dpiList);
                CurrentProfileBackup.DpiParam = Clone(dpiProfile);
                BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            }
            return ret;
        }
        /// <summary>
        /// Profile 0 is sent through the temporary DPI call, and any other profile sets that
        /// profile's active DPI. X and Y are sent as separate values. Returns false when there is
        /// no device.
        /// </summary>
        public virtual bool SetSensorDpiActive(byte profileId, Int32 dpiX, Int32 dpiY)
        {
            bool bRet = false;
            if (HidDevice != null)
            {
                if (profileId == 0)
                {
                    //临时DPI;
                    bRet = HidDevice.SetSensorDpiTemporary(profileId, SensorParam.Id, dpiX, dpiY);
                }
                else
                {
                    bRet = HidDevice.SetSensorDpiActive(profileId, SensorParam.Id, dpiX, dpiY);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Writes the polling rate for the given profile. On success with isCustom, it also stores
        /// speed and rate in the current profile and its backup and saves the selected profile to
        /// disk.
        /// </summary>
        public virtual bool SetReportrate(byte profileId, byte usb_speed, byte rate, bool isCustom = true)
        {
            bool bRet = false;

            if (HidDevice != null)
            {
                bRet = HidDevice.SetDevicePollingRate(profileId, usb_speed, rate);
                if (bRet & isCustom)
                {
                    var rateProfile = CurrentProfile.DpiParam;
                    if (rateProfile != null)
                    {
                        rateProfile.Speed = usb_speed;
                        rateProfile.Rate = rate;
                        ObscProfileBackup[sel_profile_id].DpiParam = Clone(rateProfile);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return bRet;
        }
        /// <summary>
        /// Storage-only counterpart of SetReportrate. It returns false only when the current
        /// profile has no DPI block.
        /// </summary>
        public bool SaveReportrateParam(byte usb_speed, byte rate)
        {
            var dpiProfile = CurrentProfile.DpiParam;
            bool ret = (dpiProfile != null);
            if (dpiProfile != null)
            {
                dpiProfile.Speed = usb_speed;
                dpiProfile.Rate = rate;
                CurrentProfileBackup.DpiParam = Clone(dpiProfile);
                BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            }
            return ret;
        }
        public virtual Dictionary<Int32, Int32> DictFullSpeed
        {
            get { return _dictFullSpeed; }
        }

        public virtual Dictionary<Int32, Int32> DictHighSpeed
        {
            get { return _dictHighSpeed; }
        }

        /// <summary>
        /// The device takes all three feature flags in one call, so the other two are resent from
        /// the profile's stored values and only this one changes. The profile is updated, cloned
        /// into ObscProfileBackup under profile.ID and saved only after the device accepts the
        /// change. profile.ProfileId selects the device slot.
        /// </summary>
        public virtual bool SetSensorMotionSync(ProfileBase profile, byte sensorId, bool on)
        {
            var sensorParam = profile.DpiParam.SensorParam;
            var bRet = HidDevice.SetSensorFeatureControl(profile.ProfileId, sensorId, on, sensorParam.IsRippleControlOn, sensorParam.IsAngleSnappingOn);
            if (bRet)
            {
                profile.DpiParam.SensorParam.IsMotionSyncOn = on;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bRet;
        }
        /// <summary>
        /// Same pattern as SetSensorMotionSync, with only ripple control changing.
        /// </summary>
        public virtual bool SetSensorRippleControl(ProfileBase profile, byte sensorId, bool on)
        {
            var sensorParam = profile.DpiParam.SensorParam;
            var bRet = HidDevice.SetSensorFeatureControl(profile.ProfileId, sensorId, sensorParam.IsMotionSyncOn, on, sensorParam.IsAngleSnappingOn);
            if (bRet)
            {
                profile.DpiParam.SensorParam.IsRippleControlOn = on;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bRet;
        }
        /// <summary>
        /// Same pattern as SetSensorMotionSync, with only angle snapping changing.
        /// </summary>
        public virtual bool SetSensorAngleSnapping(ProfileBase profile, byte sensorId, bool on)
        {
            var sensorParam = profile.DpiParam.SensorParam;
            var bRet = HidDevice.SetSensorFeatureControl(profile.ProfileId, sensorId, sensorParam.IsMotionSyncOn, sensorParam.IsRippleControlOn, on);
            if (bRet)
            {
                profile.DpiParam.SensorParam.IsAngleSnappingOn = on;
                ObscProfileBackup[profile.ID] = Clone(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return bRet;
        }
        public bool GetSensorFeatureControl(byte profileId, byte sensorId, ref bool isMotionSyncOn, ref bool isRippleCtrlOn, ref bool isAngleSnapOn)
        {
            return HidDevice.GetSensorFeatureControl(profileId, sensorId, ref isMotionSyncOn, ref isRippleCtrlOn, ref isAngleSnapOn);
        }
        public bool SetSensorFeatureControl(byte profileId, byte sensorId, bool isMotionSyncOn, bool isRippleCtrlOn, bool isAngleSnapOn)
        {
            return HidDevice.SetSensorFeatureControl(profileId, sensorId, isMotionSyncOn, isRippleCtrlOn, isAngleSnapOn);
        }
        #region MemorryProfile

        /// <summary>
        /// Fixed at 3 here; subclasses may override it.
        /// </summary>
        public virtual int MaxStarlitCount
        {
            get { return 3; }
        }

        /// <summary>
        /// A selId below MAX_MEMORY_PROFILE maps to device profile selId + 1, so 0 reads profile 1.
        /// An out-of-range selId reads profile 1 and passes false to CreateProfile. The return
        /// value is then replaced by the button read's result, and the DPI, rate, feature and LED
        /// reads that follow do not affect it.
        /// </summary>
        public override bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            var bRet = selId < MAX_MEMORY_PROFILE;
            var profileId = (byte)(bRet ? (selId + 1) : 1);
            // The name is read into 121 bytes and decoded as UTF-16 (Encoding.Unicode) over the
            // returned length. When the first byte is zero, decoding starts one byte later. An
            // empty result becomes "Profile N", using the device profile number.
            var nameBytes = new byte[121];
            var length = HidDevice.GetProfileName(profileId, ref nameBytes, (byte)nameBytes.Length);
            var nName = "";
            if (length > 0)
            {
                if (nameBytes[0] != 0)
                {
                    nName = System.Text.Encoding.Unicode.GetString(nameBytes, 0, (Int32)length);
                }
                else
                {
                    nName = System.Text.Encoding.Unicode.GetString(nameBytes, 1, (Int32)length);
                }
            }
            if (nName == "")
            {
                nName = String.Format("Profile {0}", profileId);
            }
            // The profile is created before its buttons are read, so it reaches the caller through
            // the out parameter even when the read fails.
            profile = CreateProfile(selId, profileId, nName, bRet);
            //按键功能
            bRet = GetButtonFunctionParamList(KeyButtonCount, KeyButtonIdList, profileId, ref profile.ButtonsParam, ref profile.FnButtonsParam);
            if (bRet)
            {
                if (IsSupportDpi)
                {
                    GetSensorDpi(profileId, SensorParam.Id, ref profile.DpiParam.ActiveStage, ref profile.DpiParam.DpiValueList);
                    GetReportRate(profileId, ref profile.DpiParam.Speed, ref profile.DpiParam.Rate);
                }
                if (SensorParam.IsSupportSensorAdjust)
                {
                    GetSensorFeatureControl(profileId, SensorParam.Id, ref profile.DpiParam.SensorParam.IsMotionSyncOn, ref profile.DpiParam.SensorParam.IsRippleControlOn, ref profile.DpiParam.SensorParam.IsAngleSnappingOn);
                }
                if (IsLedDevice)
                {
                    this.GetLedParam(profileId, ref profile.LedParams);
                }

            }
            return bRet;
        }

        /// <summary>
        /// The out collection is assigned before any read, so callers get an empty collection when
        /// the device lists no profiles. Each device profile ID is read the same way as in
        /// GetMemorryProfile. A profile whose button read fails is left out, and the index passed
        /// to CreateProfile is still the position in the ID list.
        /// </summary>
        public override void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            var profileList = new ObservableCollection<ProfileBase>();
            memProfiles = profileList;
            var profileLength = GetProfileIdList(out var idList);
            if (profileLength != 0)
            {
                for (int i = 0; i < profileLength; i++)
                {
                    //Get Name
                    var nameBytes = new byte[121];
                    var length = HidDevice.GetProfileName(idList[i], ref nameBytes, (byte)nameBytes.Length);
                    var nName = "";
                    if (length > 0)
                    {
                        if (nameBytes[0] != 0)
                        {
                            nName = System.Text.Encoding.Unicode.GetString(nameBytes, 0, (Int32)length);
                        }
                        else
                        {
                            nName = System.Text.Encoding.Unicode.GetString(nameBytes, 1, (Int32)length);
                        }
                    }
                    if (nName == "")
                    {
                        nName = String.Format("Profile {0}", idList[i]);
                    }
                    var profile = CreateProfile(i, idList[i], nName, true) as TgMouseProfile;
                    //按键功能
                    var flag = GetButtonFunctionParamList(KeyButtonCount, KeyButtonIdList, idList[i], ref profile.ButtonsParam, ref profile.FnButtonsParam);

                    if (flag)
                    {
                        if (IsSupportDpi)
                        {
                            GetSensorDpi(idList[i], SensorParam.Id, ref profile.DpiParam.ActiveStage, ref profile.DpiParam.DpiValueList);
                            GetReportRate(idList[i], ref profile.DpiParam.Speed, ref profile.DpiParam.Rate);
                        }
                        if (SensorParam.IsSupportSensorAdjust)
                        {
                            GetSensorFeatureControl(idList[i], SensorParam.Id, ref profile.DpiParam.SensorParam.IsMotionSyncOn, ref profile.DpiParam.SensorParam.IsRippleControlOn, ref profile.DpiParam.SensorParam.IsAngleSnappingOn);
                        }
                        if (IsLedDevice)
                        {
                            this.GetLedParam(idList[i], ref profile.LedParams);
                        }
                        profileList.Add(profile);
                        TimerEx.Delay(1);
                    }
                }
            }
        }
        //枚举所有的按键功能;
        public bool GetButtonFunctionParamList(uint total, byte[] id_list, byte profileId, ref List<ProfileKeyButtonParam> _lisBtnParam,
                                               ref List<ProfileKeyButtonParam> _lisFnBtnParam)
        {
            // bRet starts false, so zero buttons or an all-zero ID list returns false with both
            // lists emptied. Each nonzero ID is read on layer 0 and then on layer 1. The first
            // failed read stops the loop and returns false, leaving the buttons read so far, which
            // may include a base entry without its Fn partner.
            bool bRet = false;
            _lisBtnParam.Clear();
            _lisFnBtnParam.Clear();
            for (int i = 0; i < total; i++)
            {
                // Zero IDs produce no entry, so list positions count only the nonzero IDs.
                if (id_list[i] == 0)
                {
                    continue;
                }
                var param = new byte[5];
                // The payload buffer is seeded with the button ID before the device read fills it.
                param[0] = id_list[i];
                byte functionId = 0;

                byte fnFunctionId = 0;
                bRet = HidDevice.GetButtonAssign(profileId, id_list[i], 0, ref functionId, ref param, param.Length);
                if (bRet == false)
                {
                    break;
                }

                var profileBtnParam = new ProfileKeyButtonParam((Int32)id_list[i], functionId, param);
                _lisBtnParam.Add(profileBtnParam);

                var fnParam = new byte[5];
                fnParam[0] = id_list[i];
                bRet = HidDevice.GetButtonAssign(profileId, id_list[i], 1, ref fnFunctionId, ref fnParam, fnParam.Length);
                if (bRet == false)
                {
                    break;
                }

                var profileFnBtnParam = new ProfileKeyButtonParam((Int32)id_list[i], fnFunctionId, fnParam);
                //适配滚轮上下左右键Fn层属性一致
                if (id_list[i] >= 0x10 && id_list[i] <= 0x13 && !profileBtnParam.Compare(profileFnBtnParam))
                {
                    // The Fn-layer data was read into its own buffer, so param still holds the
                    // base-layer data. This write pushes the base function and data to the Fn
                    // layer.
                    HidDevice.SetButtonAssign(profileId, id_list[i], 1, functionId, param, param.Length);
                    profileFnBtnParam.Copy(profileBtnParam);
                }
                _lisFnBtnParam.Add(profileFnBtnParam);
            }
            return bRet;
        }

        //Set Key Button Function work on Current profile;
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            // Param.ID is used as the position in the layer's list, while Param.KeyId is the
            // device key. The profile and its disk backup are updated before the device write, so
            // they hold the new function even when the write fails.
            List<ProfileKeyButtonParam> profileButtons = (sel_fn_layer != 0) ? CurrentProfile.FnButtonsParam : CurrentProfile.ButtonsParam;


            var keyId = Param.ID;
            profileButtons[keyId].FunctionId = Param.FunctionId;
            profileButtons[keyId].KeyId = Param.KeyId;
            // String.Format stores a null context or name as an empty string.
            profileButtons[keyId].Context = String.Format("{0}", Param.Context);
            profileButtons[keyId].Name = String.Format("{0}", Param.Name);
            profileButtons[keyId].CopyParam(Param.Data);

            //适配滚轮上下左右键Fn层属性一致
            if (Param.KeyId >= 0x10 && Param.KeyId <= 0x13)
            {
                // Wheel keys are mirrored into the other layer at the same position, so both
                // layers must keep the same order.
                List<ProfileKeyButtonParam> profileSyncButtons = (sel_fn_layer != 0) ? CurrentProfile.ButtonsParam : CurrentProfile.FnButtonsParam;
                profileSyncButtons[keyId].Copy(profileButtons[keyId]);
            }
            // The whole current profile is cloned into the backup slot, not just this button.
            ObscProfileBackup[sel_profile_id] = Clone(CurrentProfile);
            BackupHarddiskProfile(sel_profile_id, CurrentProfile);
            bool ret;

            // A function the device cannot store is replaced on the device by the key's default
            // function, while the profile keeps the chosen one. Wheel keys write both layers, and
            // && skips the Fn write when the base write fails.
            if (IsUnstorability(Param.ToKeyButtonParam(), CurrentProfile))
            {
                var keyData = GetKeyDefaultFunction(Param.KeyId, sel_fn_layer);
                //适配滚轮上下左右键Fn层属性一致
                if (Param.KeyId >= 0x10 && Param.KeyId <= 0x13)
                {
                    // The wheel-key default comes from the selected layer's default list but is
                    // written to both layers.
                    ret = HidDevice.SetButtonAssign(sel_profile, keyData.KeyId, (byte)0, keyData.FunctionId, keyData.Data, keyData.Data.Length)
                    && HidDevice.SetButtonAssign(sel_profile, keyData.KeyId, (byte)1, keyData.FunctionId, keyData.Data, keyData.Data.Length);
                }
                else
                {
                    ret = HidDevice.SetButtonAssign(sel_profile, keyData.KeyId, sel_fn_layer, keyData.FunctionId, keyData.Data, keyData.Data.Length);
                }
            }
            else
            {
                //适配滚轮上下左右键Fn层属性一致
                if (Param.KeyId >= 0x10 && Param.KeyId <= 0x13)
                {
                    ret = HidDevice.SetButtonAssign(sel_profile, (byte)Param.KeyId, 0, Param.FunctionId, Param.Data, Param.Data.Length)
                    && HidDevice.SetButtonAssign(sel_profile, (byte)Param.KeyId, 1, Param.FunctionId, Param.Data, Param.Data.Length);
                }
                else
                {
                    ret = HidDevice.SetButtonAssign(sel_profile, (byte)Param.KeyId, sel_fn_layer, Param.FunctionId, Param.Data, Param.Data.Length);
                }
            }
            return ret;
        }
        /// <summary>
        /// Same steps as the overload above, but for an explicit profile and layer. The backup slot
        /// is profile.ID and the device slot is profile.ProfileId.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            List<ProfileKeyButtonParam> profileButtons = (layer != 0) ? profile.FnButtonsParam : profile.ButtonsParam;

            var keyId = Param.ID;
            profileButtons[keyId].FunctionId = Param.FunctionId;
            profileButtons[keyId].KeyId = Param.KeyId;
            profileButtons[keyId].Context = String.Format("{0}", Param.Context);
            profileButtons[keyId].Name = String.Format("{0}", Param.Name);
            profileButtons[keyId].CopyParam(Param.Data);

            //适配滚轮上下左右键Fn层属性一致
            if (Param.KeyId >= 0x10 && Param.KeyId <= 0x13)
            {
                List<ProfileKeyButtonParam> profileSyncButtons = (layer != 0) ? profile.ButtonsParam : profile.FnButtonsParam;
                profileSyncButtons[keyId].Copy(profileButtons[keyId]);
            }
            ObscProfileBackup[profile.ID] = Clone(profile);
            BackupHarddiskProfile(profile.ID, profile);
            var ret = false;
            if (IsUnstorability(Param.ToKeyButtonParam(), profile))
            {
                var keyData = GetKeyDefaultFunction(Param.KeyId, layer);
                //适配滚轮上下左右键Fn层属性一致
                if (Param.KeyId >= 0x10 && Param.KeyId <= 0x13)
                {
                    ret = HidDevice.SetButtonAssign(profile.ProfileId, keyData.KeyId, (byte)0, keyData.FunctionId, keyData.Data, keyData.Data.Length)
                    && HidDevice.SetButtonAssign(profile.ProfileId, keyData.KeyId, (byte)1, keyData.FunctionId, keyData.Data, keyData.Data.Length);
                }
                else
                {
                    ret = HidDevice.SetButtonAssign(profile.ProfileId, keyData.KeyId, layer, keyData.FunctionId, keyData.Data, keyData.Data.Length);
                }
            }
            else
            {
                //适配滚轮上下左右键Fn层属性一致
                if (Param.KeyId >= 0x10 && Param.KeyId <= 0x13)
                {
                    ret = HidDevice.SetButtonAssign(profile.ProfileId, (byte)Param.KeyId, 0, Param.FunctionId, Param.Data, Param.Data.Length)
                    && HidDevice.SetButtonAssign(profile.ProfileId, (byte)Param.KeyId, 1, Param.FunctionId, Param.Data, Param.Data.Length);
                }
                else
                {
                    ret = HidDevice.SetButtonAssign(profile.ProfileId, (byte)Param.KeyId, layer, Param.FunctionId, Param.Data, Param.Data.Length);
                }
            }
            return ret;
        }
        /// <summary>
        /// 按键功能保存到鼠标或从鼠标读取按键功能
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase profile)
        {
            // Writes a whole profile to its device slot: base buttons, Fn buttons, DPI stages,
            // polling rate and, for LED devices, each region's effect and brightness. Storable
            // buttons are read back first and rewritten only when the function or data differ,
            // while unstorable ones get the layer default. Returns true with nothing written when
            // there is no device.
            var ret = true;
            if (HidDevice != null)
            {
                //设置不可存储的按键
                foreach (var button in profile.ButtonsParam)
                {
                    if (IsUnstorability(button.ToKeyButtonParam(), profile))
                    {
                        var keyData = GetKeyDefaultFunction(button.KeyId, 0);
                        ret = HidDevice.SetButtonAssign(profile.ProfileId, (byte)keyData.KeyId, 0,
                                          keyData.FunctionId, keyData.Data, keyData.Data.Length);
                    }
                    else //修改了没有保存成功的按键;
                    {
                        byte newFunctionId = 0;
                        var data = new byte[5];
                        ret = HidDevice.GetButtonAssign(profile.ProfileId, (byte)button.KeyId, 0, ref newFunctionId, ref data, 5);
                        if (ret)
                        {
                            // A failed read-back leaves ret false, and the check below ends the
                            // base loop without a write.
                            if (newFunctionId != button.FunctionId || !EqualsBytes(button.Data, data))
                            {
                                ret = HidDevice.SetButtonAssign(profile.ProfileId, (byte)button.KeyId, 0,
                                      button.FunctionId, button.Data, button.Data.Length);
                            }
                        }
                    }
                    if (!ret)
                    {
                        break;
                    }
                }
                // The Fn layer follows the same read-back rule in its own loop, and ret as it
                // stands after this loop is what the DPI step checks.
                foreach (var button in profile.FnButtonsParam)
                {
                    if (IsUnstorability(button.ToKeyButtonParam(), profile))
                    {
                        var keyData = GetKeyDefaultFunction(button.KeyId, 1);
                        ret = HidDevice.SetButtonAssign(profile.ProfileId, (byte)keyData.KeyId, 1,
                                          keyData.FunctionId, keyData.Data, keyData.Data.Length);
                    }
                    else //修改了没有保存成功的按键;
                    {
                        byte newFunctionId = 0;
                        var data = new byte[5];
                        ret = HidDevice.GetButtonAssign(profile.ProfileId, (byte)button.KeyId, 1, ref newFunctionId, ref data, 5);
                        if (ret)
                        {
                            if (newFunctionId != button.FunctionId || !EqualsBytes(button.Data, data))
                            {
                                ret = HidDevice.SetButtonAssign(profile.ProfileId, (byte)button.KeyId, 1,
                                      button.FunctionId, button.Data, button.Data.Length);
                            }
                        }
                    }
                    if (!ret)
                    {
                        break;
                    }
                }
                // DPI stages are written first, and the polling rate only after they succeed.
                if (ret)
                {
                    var dpiparam = profile.DpiParam;
                    //设置智能配置参数
                    ret = HidDevice.SetSensorDpiConfig(profile.ProfileId, SensorParam.Id, dpiparam.ActiveStage, dpiparam.DpiValueList);
                    if (ret)
                    {
                        //设置回报率
                        ret = HidDevice.SetDevicePollingRate(profile.ProfileId, dpiparam.Speed, dpiparam.Rate);
                    }
                }
                if (ret && IsLedDevice)
                {
                    foreach (var ledParam in profile.LedParams)
                    {
                        var activeEffect = ledParam.ActiveEffect;
                        // Effects at or above ADAPTIVE are not sent. The default profile's effect
                        // at the same ID is sent instead, e.g. region 1 gets
                        // ProfileDefalut.LedParams[1].ActiveEffect.
                        if (activeEffect >= (byte)LedEffect.ADAPTIVE)
                        {
                            activeEffect = ProfileDefalut.LedParams[ledParam.ID].ActiveEffect;
                        }
                        // Only the brightness result is kept in ret, and the loop stops at the
                        // first failed brightness write.
                        HidDevice.SetLedEffect(profile.ProfileId, ledParam.RegionId, activeEffect, ledParam.Flag, ledParam.Speed, ledParam.ColorList);
                        if (ret)
                        {
                            ret = HidDevice.SetLedBrigtness(profile.ProfileId, ledParam.RegionId, ledParam.Brightness);
                        }
                        if (!ret)
                        {
                            break;
                        }

                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Unconditional variant: every button is written without a read-back, unstorable ones as
        /// the layer default, followed by DPI, rate and LEDs as above. Its LED loop keeps going
        /// after a failure, and the returned result is the effect-then-brightness outcome for the
        /// last region.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase profile, ProfileBase profileOnboard)
        {
            bool ret = true;
            if (HidDevice != null)
            {
                //设置不可存储的按键
                foreach (var button in profile.ButtonsParam)
                {
                    if (IsUnstorability(button.ToKeyButtonParam(), profile))
                    {
                        var keyData = GetKeyDefaultFunction(button.KeyId, 0);
                        ret = HidDevice.SetButtonAssign(profile.ProfileId, (byte)keyData.KeyId, 0,
                                          keyData.FunctionId, keyData.Data, keyData.Data.Length);
                    }
                    else
                    {
                        ret = HidDevice.SetButtonAssign(profile.ProfileId, (byte)button.KeyId, 0,
                       button.FunctionId, button.Data, button.Data.Length);
                    }
                    if (!ret)
                    {
                        break;
                    }
                }
                foreach (var button in profile.FnButtonsParam)
                {
                    if (IsUnstorability(button.ToKeyButtonParam(), profile))
                    {
                        var keyData = GetKeyDefaultFunction(button.KeyId, 1);
                        ret = HidDevice.SetButtonAssign(profile.ProfileId, (byte)keyData.KeyId, 1,
                                          keyData.FunctionId, keyData.Data, keyData.Data.Length);
                    }
                    else
                    {
                        ret = HidDevice.SetButtonAssign(profile.ProfileId, (byte)button.KeyId, 1,
                                          button.FunctionId, button.Data, button.Data.Length);
                    }
                    if (!ret)
                    {
                        break;
                    }
                }
                if (ret)
                {
                    var dpiparam = profile.DpiParam;
                    //设置智能配置参数
                    ret = HidDevice.SetSensorDpiConfig(profile.ProfileId, SensorParam.Id, dpiparam.ActiveStage, dpiparam.DpiValueList);
                    if (ret)
                    {
                        //设置回报率
                        ret = HidDevice.SetDevicePollingRate(profile.ProfileId, dpiparam.Speed, dpiparam.Rate);
                    }
                }
                if (ret && IsLedDevice)
                {
                    foreach (var ledParam in profile.LedParams)
                    {
                        var activeEffect = ledParam.ActiveEffect;
                        if (activeEffect >= (byte)LedEffect.ADAPTIVE)
                        {
                            activeEffect = ProfileDefalut.LedParams[ledParam.ID].ActiveEffect;
                        }
                        ret = HidDevice.SetLedEffect(profile.ProfileId, ledParam.RegionId, activeEffect, ledParam.Flag, ledParam.Speed, ledParam.ColorList);
                        if (ret)
                        {
                            ret = HidDevice.SetLedBrigtness(profile.ProfileId, ledParam.RegionId, ledParam.Brightness);
                        }
                    }
                }
            }
            return ret;
        }
        #endregion
        #region 按键标签处理
        /// <summary>
        /// Table searched by GetButtonLableParam for the position of each key's label. It has no
        /// initializer here.
        /// </summary>
        protected virtual ButtonLablePosition[] LabelPositions
        {
            get;
            set;
        }

        /// <summary>
        /// Called at the end of GetHardWare and CopyHardWare once button data is known. It is empty
        /// here.
        /// </summary>
        protected virtual void InitButtonLabelPosition()
        {

        }


        /// <summary>
        /// Copies display state from a button into a label: the icon, turbo marker visibility,
        /// tooltips from the language table, key ID, enabled and custom flags, and the button name
        /// as content.
        /// </summary>
        public void SetLabelParam(KeyButtonParamBase btnParam, ref ButtonLabelParam labelParam)
        {
            labelParam.ImgNormal = btnParam.ImgNormal;
            // The turbo functions (button, wheel, key and cursor) show the turbo marker.
            labelParam.ShowTurbo = (btnParam.FunctionId == (byte)FunctionIndex.TurboButton || btnParam.FunctionId == (byte)FunctionIndex.TurboCursor || btnParam.FunctionId == (byte)FunctionIndex.TurboKey || btnParam.FunctionId == (byte)FunctionIndex.TurboWheel) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            labelParam.ToolTipUnstorability = GetLanguageString((int)LangKey.Unstorability);
            labelParam.ToolTipTurbo = GetLanguageString((int)LangKey.Turbo);

            labelParam.KeyId = btnParam.KeyId;
            labelParam.IsEnabled = btnParam.IsEnabled;
            labelParam.Content = btnParam.Name;
            labelParam.IsCustom = btnParam.IsCustom;
        }
        /// <summary>
        /// Uses the first position whose ButtonId equals the key. A key with no position returns a
        /// label holding only its KeyId, with ID and placement left unset.
        /// </summary>
        public virtual ButtonLabelParam GetButtonLableParam(KeyButtonParamBase btnParam)
        {
            var labelParam = new ButtonLabelParam();
            labelParam.KeyId = btnParam.KeyId;
            foreach (var pos in LabelPositions)
            {
                if (pos.ButtonId == btnParam.KeyId)
                {
                    SetLabelParam(btnParam, ref labelParam);
                    labelParam.ID = pos.ID;
                    labelParam.SetButtonlParam(pos);
                    break;
                }
            }
            return labelParam;
        }

        /// <summary>
        /// Produces one label per button in the same order, including bare labels for keys with no
        /// position.
        /// </summary>
        public virtual List<ButtonLabelParam> ButtonParamToButtonLabelParam(List<KeyButtonParamBase> listButtons)
        {
            var labelList = new List<ButtonLabelParam>();
            var count = listButtons.Count;
            for (var i = 0; i < count; ++i)
            {
                var buttonParam = GetButtonLableParam(listButtons[i]);
                labelList.Add(buttonParam);
            }
            return labelList;
        }
        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void CheckButtonLabelParams()
        {
        }
        #endregion
        #region Hid Key
        /// <summary>
        /// Decodes one raw button report against the previous one stored in PreHidButtonFlag. The
        /// bytes are packed little-endian into currentValue, so [0x01, 0x02] becomes 0x0201, and
        /// the change from the previous value gives the button that moved. The result carries the
        /// key ID from HidKeyMap (or -1), the press flag and the raw value.
        /// </summary>
        public HidKeyParameter GetHidKeyParam(byte[] values)
        {
            // A report that starts with 0x40 returns key -1, no press and value 0 at once, and
            // leaves PreHidButtonFlag unchanged.
            if (0x40 == values[0])
            {
                return new HidKeyParameter(-1, false, 0);
            }
            int hidValue = 0;
            bool isPress = false;
            int currentValue = 0;
            for (int i = 0; i < values.Length; i++)
            {
                currentValue |= values[i] << (i * 8);
            }
            // For a report led by 0x4D with a zero second byte, an idle previous state means 0x4D
            // was pressed. Otherwise it is a release, found by removing 0x4D from the previous
            // value and shifting the rest down: previous 0x054D gives 0x0500 and then 0x05.
            if (0x4D == values[0])
            {
                if (0 == values[1])
                {
                    if (0 == PreHidButtonFlag)
                    {
                        isPress = true;
                        hidValue = 0x4D;
                    }
                    else
                    {
                        isPress = false;
                        hidValue = PreHidButtonFlag ^ 0x4D;
                        while ((hidValue & 0xFF00) != 0)
                        {
                            hidValue >>= 8;
                        }
                    }
                }
                else
                {
                    // With a nonzero second byte, a press is found only when the previous value
                    // was exactly 0x4D. For [0x4D, 0x05], 0x054D ^ 0x4D = 0x0500, which is shifted
                    // to 0x05. Any other previous value leaves value 0 and no press.
                    if (0x4D == PreHidButtonFlag)
                    {
                        isPress = true;
                        hidValue = currentValue ^ PreHidButtonFlag;
                        while ((hidValue & 0xFF) == 0)
                        {
                            hidValue >>= 8;
                        }
                    }
                }
            }
            else if (0 != values[0])
            {
                // A first press from idle reports the first byte as the pressed value.
                if (0 == PreHidButtonFlag)
                {
                    isPress = true;
                    hidValue = values[0];
                }
                else
                {
                    // Otherwise a release is found when the new value equals the previous one
                    // shifted right by whole bytes. Previous 0x0201 and new [0x02] match at one
                    // byte, giving (0x02 << 8) ^ 0x0201 = 0x01, a release of 0x01. Without a match
                    // the value stays 0.
                    for (int i = 0; i < 4; i++)
                    {
                        if (currentValue == PreHidButtonFlag >> (i * 8))
                        {
                            hidValue = (currentValue << (i * 8)) ^ PreHidButtonFlag;
                            break;
                        }
                    }
                }

            }
            else //0 == values[0];
            {
                // An all-released report after 0x4D releases 0x4D. After anything else, the
                // previous value is shifted down while its second byte is nonzero, so 0x0201 gives
                // 0x02 and 0x030201 gives 0x03.
                if (0x4D == PreHidButtonFlag)
                {
                    isPress = false;
                    hidValue = 0x4D;
                }
                else
                {
                    hidValue = PreHidButtonFlag;
                    while ((hidValue & 0xFF00) != 0)
                    {
                        hidValue >>= 8;
                    }
                }
            }

            // The new report is stored for the next call even when no button was identified.
            PreHidButtonFlag = currentValue;
            return new HidKeyParameter(this.HidValueToKeyId(hidValue), isPress, hidValue);
        }
        #endregion

        #region Hid Data
        /// <summary>
        /// Returns true only when the previous report was 0x4D or one of 0x67 to 0x6A and
        /// IsFnButtonPressed is set.
        /// </summary>
        public bool CheckHidData(byte[] values)
        {
            bool ret = false;
            if (PreHidButtonFlag == 0x4D || PreHidButtonFlag == 0x67
                || PreHidButtonFlag == 0x68 || PreHidButtonFlag == 0x69 || PreHidButtonFlag == 0x6a)
            {
                if (IsFnButtonPressed)
                {
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// False here; subclasses may override it.
        /// </summary>
        public virtual bool IsHighSpeedDongle
        {
            get { return false; }
        }
        #endregion
    }
}
