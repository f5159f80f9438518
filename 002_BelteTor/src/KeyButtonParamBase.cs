/*
 * Models one button's assignment (key, function id and five data bytes) as a bindable object, and
 * turns those bytes into a display name, an icon path and localized shortcut text. Setters chain
 * into each other: ID rebuilds Index, KeyId fetches TrueName from the device, and FunctionId asks
 * the overridable GetSelectedFunctionItem for an icon id. The IconID setter then runs
 * RefreshIconAndName to set Name and ImgNormal, and ImgNormal in turn sets ImgSelected. That
 * refresh reads Data through GetShortcutName, GetShortcutLanguageId and the static language-key
 * tables. Copy, the Compare methods and ToKeyButtonParam exchange the same fields with other
 * instances and with KeyButtonUnit.
 */
using LangLibrary;
using ToolLibrary;
using System;
using System.Linq;
using System.Windows;

namespace BelteTor
{
    [Serializable]

    public class KeyButtonParamBase : ToolLibrary.NotificationBase
    {
        /// <summary>
        /// Excluded from serialization, so a deserialized instance has a null _device until it is
        /// assigned again, and setting KeyId in that state fails in the cast inside the KeyId
        /// setter.
        /// </summary>
        [NonSerialized]
        protected DeviceBase _device = null;

        #region ShortcutDefine

        /// <summary>
        /// Holds class names in the same order as the first six ShortcutClass members, Edit through
        /// VirtualDesktop. GetShortcutLanguageId reads the per-class arrays below by position, so
        /// reordering any array changes which byte pattern maps to which text.
        /// </summary>
        public static LangKey[] SHORTCUTCLASS_LANG_ID = { LangKey.editShortcutClass, LangKey.advOfficeShortcutClass, LangKey.winManageShortcutClass, LangKey.sysManageShortcutClass, LangKey.assistShortcutClass, LangKey.virtualDesktopShortcutClass };
        //编辑
        public static LangKey[] SHORTCUT_EDIT_LANG_ID = { LangKey.copyShortcutKey, LangKey.cutShortcutKey, LangKey.pasteShortcutKey, LangKey.save, LangKey.undoShortcutKey, LangKey.redoShortcutKey, LangKey.undoAllShortcutKey, LangKey.selectAllShortcutKey };
        //高级办公
        public static LangKey[] SHORTCUT_OFFICE_LANG_ID = { LangKey.pageDownShortcutKey, LangKey.pageUpShortcutKey, LangKey.hightlightShortcutKey, LangKey.zoomInShortcutKey, LangKey.zoomOutShortcutKey, LangKey.zoom75ShortcutKey, LangKey.zoom100ShortcutKey, LangKey.zoom150ShortcutKey, LangKey.centerShortcutKey, LangKey.backgroundColorShortcutKey };
        //窗口管理
        public static LangKey[] SHORTCUT_WINDOWS_LANG_ID = { LangKey.minimizeShortcutKey, LangKey.maximizeShortcutKey, LangKey.charmsBarShortcutKey, LangKey.closeWindowShortcutKey, LangKey.switchWindowShortcutKey, LangKey.resetWindowShortcutKey };
        //系统管理
        public static LangKey[] SHORTCUT_SYSTEM_LANG_ID = { LangKey.sysLockShortcutKey, LangKey.sysHibernationShortcutKey, LangKey.quickSippetsShortcutKey, LangKey.sysSleepShortcutKey };
        //辅助功能
        public static LangKey[] SHORTCUT_ASSIST_LANG_ID = { LangKey.taskmgrShortcutKey, LangKey.printScreenShortcutKey, LangKey.printClipboardShortcutKey, LangKey.printSaveClipboardShortcutKey };
        //虚拟桌面
        public static LangKey[] SHORTCUT_VIRTUAL_DESKTOP_LANG_ID = { LangKey.createVirtualDesktopShortcutKey, LangKey.destroyVirtualDesktopShortcutKey, LangKey.switchVirtualDesktopLeftShortcutKey, LangKey.switchVirtualDesktopRightShortcutKey, LangKey.virtualTaskViewShortcutKey };
        //其他功能
        public static LangKey[] SHORTCUT_OTHERS_LANG_ID = { LangKey.backDesktopShortcutKey, LangKey.addressBarShortcutKey, LangKey.guiShortcutKey };

        // 快捷键大类
        public enum ShortcutClass
        {
            Edit,         // 编辑
            AdvOffice,    // 高级办公
            WinManage,    // 窗口管理
            SysManage,    // 系统管理
            Assist,      // 辅助功能   
            VirtualDesktop, // 虚拟桌面
            Others      // 其他功能
        }

        /// <summary>
        /// Position of a shortcut in its class list as the shortcut menu shows it.
        /// </summary>
        public enum ShortcutEditId { SHORTCUT_CUT_ID, SHORTCUT_COPY_ID, SHORTCUT_PASTE_ID, SHORTCUT_SAVE_ID, SHORTCUT_PRINT_ID, SHORTCUT_UNDO_ID, SHORTCUT_REDO_ID, SHORTCUT_SELECT_ID }
        public enum ShortcutOfficeId { SHORTCUT_SCREEN_PROJECTION_ID, SHORTCUT_ZOOM_IN_ID, SHORTCUT_ZOOM_OUT_ID, SHORTCUT_SCREENSHOT_ID, SHORTCUT_EMOJI_PANEL_ID, SHORTCUT_VOICE_INPUT_ID, SHORTCUT_WINDOWS_EXPLORER_ID, SHORTCUT_RUN_ID }
        public enum ShortcutWindowsId { SHORTCUT_SHOW_DESKTOP_ID, SHORTCUT_TEMP_SHOW_DESKTOP_ID, SHORTCUT_MULTITASK_WINDOW_SWITCH_ID, SHORTCUT_CLOSE_WINDOW_ID, SHORTCUT_MAXIMIZE_WINDOW_ID, SHORTCUT_MINIMIZE_WINDOW_ID }
        public enum ShortcutSystemId { SHORTCUT_LOCK_PC_ID, SHORTCUT_TASK_MANAGER_ID, SHORTCUT_SLEEP_ID, SHORTCUT_QUICK_TOOLBAR_ID }
        public enum ShortcutAssistId { SHORTCUT_ON_SCREEN_KEYBOARD_ID, SHORTCUT_MAGNIFIER_ID, SHORTCUT_GAMMING_TOOLBAR_ID, SHORTCUT_TOUCHPAD_ID }
        public enum ShortcutVirtualDesktopId { SHORTCUT_VIRTUAL_DESKTOP_CREAT_ID, SHORTCUT_VIRTUAL_DESKTOP_VIEW_LEFT_ID, SHORTCUT_VIRTUAL_DESKTOP_VIEW_RIGHT_ID, SHORTCUT_VIRTUAL_DESKTOP_EXIT_ID, SHORTCUT_VIRTUAL_DESKTOP_PREVIEW_ID }

        #endregion
        /// <summary>
        /// Read only by the ID setter, so changing it after ID has been assigned leaves Index with
        /// the old prefix until ID is set again.
        /// </summary>
        protected bool FnLayer;
        //构造函数
        public KeyButtonParamBase(DeviceBase device)
        {
            // Leaves the other members at their defaults (Data zero-filled, IsEnabled false,
            // ImgNormal and Name null) because none of the chained setters run.
            _device = device;
        }

        /// <summary>
        /// Fixed five-byte argument buffer: the constructor, Copy and ToKeyButtonParam each move
        /// exactly five bytes into or out of it. Writing its bytes in place does not refresh Name
        /// or the icon; assign FunctionId afterwards to recompute them.
        /// </summary>
        public byte[] Data = new byte[5];

        /// <summary>
        /// Order matters: FnLayer must be set before ID so Index gets the "Fn-" prefix, _device
        /// before KeyId so TrueName can be looked up, and the data bytes before FunctionId, because
        /// setting FunctionId resolves the icon and name from Data. data must hold at least five
        /// bytes.
        /// </summary>
        public KeyButtonParamBase(int id, int keyId, byte functionId, byte[] data, DeviceBase device, bool isCustom = false, bool fnLayer = false)
        {
            IsEnabled = true;
            _device = device;
            // Sets the default icon, and through the ImgNormal setter its Hover path, so refresh
            // cases that never assign an image keep this one.
            ImgNormal = "/Images/ButtonFunction/Default_Normal.png";
            FnLayer = fnLayer;
            // Index is built from the fnLayer value stored just above, giving "Fn-" labels for
            // Fn-layer buttons.
            ID = id;
            KeyId = keyId;
            // Moves exactly five bytes; a shorter data array makes BlockCopy throw
            // ArgumentException, and any bytes past the fifth are ignored.
            Buffer.BlockCopy(data, 0, Data, 0, 5);
            IsCustom = isCustom;
            ItemHight = 36;
            FunctionId = functionId;
        }

        string _index;
        /// <summary>
        /// Written by the ID setter, so a value assigned directly is replaced the next time ID
        /// changes.
        /// </summary>
        public string Index
        {
            get { return _index; }
            set
            {
                SetValue<string>(ref _index, value, true, "Index");
            }
        }
        string _name;
        /// <summary>
        /// Computed by RefreshIconAndName for most function kinds. For macro, program and text
        /// icons it keeps the value held before FunctionId was assigned, which is why Copy sets
        /// Name first.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                SetValue<string>(ref _name, value, true, "Name");
            }
        }
        string _trueName;
        /// <summary>
        /// Device-supplied text for the physical key, shown as Name by the DefaultMode and default
        /// cases of RefreshIconAndName.
        /// </summary>
        public string TrueName
        {
            get { return _trueName; }
            set
            {
                SetValue<string>(ref _trueName, value, true, "TrueName");
            }
        }
        int _id;
        /// <summary>
        /// Zero-based position of the button; setting it also rebuilds the one-based Index label.
        /// </summary>
        public int ID
        {
            get { return _id; }
            set
            {
                // Produces a one-based label: ID 0 gives "1", or "Fn-1" when FnLayer is true.
                // Index is updated before the ID field itself is stored.
                Index = FnLayer ?
                    String.Format("Fn-{0}", value + 1) :
                    String.Format("{0}", value + 1);
                SetValue<int>(ref _id, value, true, "ID");
            }
        }

        int _keyId;
        /// <summary>
        /// Setting it looks up TrueName for the new key before the field is stored, so the lookup
        /// never depends on the previous KeyId.
        /// </summary>
        public int KeyId
        {
            get { return _keyId; }
            set
            {
                // Throws if _device is null or does not implement IInputDevice.
                TrueName = ((IInputDevice)_device).GetKeyString(value);
                SetValue<int>(ref _keyId, value, true, "KeyId");
            }
        }

        byte _functionId;
        public byte FunctionId
        {
            get { return _functionId; }
            set
            {
                // The field is stored first so that RefreshIconAndName, which reads the FunctionId
                // property, sees the new value. The icon lookup and refresh then run on every
                // assignment, even when the value is unchanged, so reassigning FunctionId is the
                // way to recompute Name after Data changes.
                SetValue<byte>(ref _functionId, value, true, "FunctionId");
                // The base GetSelectedFunctionItem returns -1 for all input, so only a subclass
                // override yields a real icon id here.
                IconID = GetSelectedFunctionItem(value, Data);
            }
        }

        string _context;
        /// <summary>
        /// Extra text tied to the function. The Profile case with functionId 0x19 shows it as Name,
        /// and Copy sets it before FunctionId so the copied text is the one used.
        /// </summary>
        public string Context
        {
            get { return _context; }
            set
            {
                SetValue<string>(ref _context, value, true, "Context");
            }
        }
        int _iconId;
        public int IconID
        {
            get { return _iconId; }
            set
            {
                // The refresh runs before the new id is stored, so inside RefreshIconAndName the
                // IconID property still holds the previous id; the method works from its iconId
                // argument instead.
                RefreshIconAndName(value, FunctionId, Data);
                SetValue<int>(ref _iconId, value, true, "IconID");
            }
        }

        bool _isCustom;
        public bool IsCustom
        {
            get { return _isCustom; }
            set
            {
                SetValue<bool>(ref _isCustom, value, true, "IsCustom");
            }
        }

        string _imgNormal;
        public string ImgNormal
        {
            get { return _imgNormal; }
            set
            {
                if (value != _imgNormal)
                {
                    _imgNormal = value;
                    // Derives the hover image by replacing "Normal" in the path, e.g.
                    // "/Images/ButtonFunction/DPI_Normal.png" becomes
                    // "/Images/ButtonFunction/DPI_Hover.png". A null value that differs from the
                    // current path makes Replace throw NullReferenceException.
                    ImgSelected = value.Replace("Normal", "Hover");
                    // Raised by hand because this setter assigns the field itself instead of going
                    // through SetValue.
                    NotifyPropertyChanged("ImgNormal");
                }
            }
        }

        string _imgSelected;
        public string ImgSelected
        {
            get { return _imgSelected; }
            set
            {
                SetValue<string>(ref _imgSelected, value, true, "ImgSelected");
            }
        }

        int _itemHight;
        public int ItemHight
        {
            get { return _itemHight; }
            set
            {
                SetValue<int>(ref _itemHight, value, true, "ItemHight");
            }
        }
        bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                SetValue<bool>(ref _isEnabled, value, true, "IsEnabled");
            }
        }

        /// <summary>
        /// Takes the key, function and data from another instance and sets FunctionId last, so the
        /// icon and name are recomputed from the copied Data. ID and KeyId go through their
        /// setters: Index uses this instance's FnLayer, and TrueName is first looked up on this
        /// instance's device and then overwritten by the source's TrueName. IsEnabled, FnLayer and
        /// the device are not copied.
        /// </summary>
        public void Copy(KeyButtonParamBase paramBase)
        {
            ID = paramBase.ID;
            KeyId = paramBase.KeyId;
            Buffer.BlockCopy(paramBase.Data, 0, Data, 0, 5);
            // String.Format renders a null source Name as an empty string, so the copy never
            // stores null here.
            Name = String.Format("{0}", paramBase.Name);
            TrueName = paramBase.TrueName;
            IsCustom = paramBase.IsCustom;
            ItemHight = paramBase.ItemHight;
            // Context, like Name, must be in place before FunctionId, because the Profile case
            // with functionId 0x19 copies Context into Name during the refresh.
            Context = String.Format("{0}", paramBase.Context);
            FunctionId = paramBase.FunctionId;
        }
        /// <summary>
        /// Returns true only when KeyId, FunctionId and every Data byte match; SequenceEqual also
        /// requires equal lengths. Name, ID and IsCustom are not compared, and paramBase must not
        /// be null.
        /// </summary>
        public bool Compare(KeyButtonParamBase paramBase)
        {
            bool result = false;
            if ((KeyId == paramBase.KeyId) && (FunctionId == paramBase.FunctionId))
            {
                result = Data.SequenceEqual(paramBase.Data);
            }
            return result;
        }

        /// <summary>
        /// Runs the same test as Compare but ignores KeyId, so two different keys carrying the same
        /// function and bytes compare equal.
        /// </summary>
        public bool CompareFunction(KeyButtonParamBase paramBase)
        {
            bool result = false;
            if (FunctionId == paramBase.FunctionId)
            {
                result = Data.SequenceEqual(paramBase.Data);
            }
            return result;
        }

        /// <summary>
        /// This class's int KeyId is compared with the unit's byte KeyId, so a KeyId above 255
        /// never matches. The unit's Data setter accepts any array, and one whose length is not
        /// five gives false.
        /// </summary>
        public bool Compare(KeyButtonUnit param)
        {
            bool result = false;
            if ((KeyId == param.KeyId) && (FunctionId == param.FunctionId))
            {
                result = Data.SequenceEqual(param.Data);
            }
            return result;
        }

        /// <summary>
        /// Maps a function id and its data bytes to the language key of a predefined shortcut, or
        /// returns (LangKey)(-1) when nothing matches. Results are read from the static tables by
        /// position. data must have at least three elements, because data[2] is always read.
        /// </summary>
        public static LangKey GetShortcutLanguageId(byte functionId, byte[] data)
        {
            LangKey result = (LangKey)(-1);

            // Only patterns whose third byte is zero are recognised; any other data[2] returns the
            // no-match key at once.
            if (data[2] != 0)
            {
                return result;
            }

            if (functionId == (byte)FunctionIndex.MediaKeys) // multimedia
            {
                // Combines the first two bytes high byte first: data {0x01, 0x94, 0} gives 0x194,
                // which selects SHORTCUT_OFFICE_LANG_ID[7] (zoom150ShortcutKey), while 0x223
                // selects index 6 (zoom100ShortcutKey).
                int shortcut = (data[0] << 8) | data[1];

                if (0x194 == shortcut)
                {
                    result = SHORTCUT_OFFICE_LANG_ID[7];
                }
                else if (0x223 == shortcut)
                {
                    result = SHORTCUT_OFFICE_LANG_ID[6];
                }
            }
            else if (functionId == (byte)FunctionIndex.PowerKeys) // shortcut
            {
                // Either of the first two bytes equal to 0x82 selects SHORTCUT_SYSTEM_LANG_ID[2]
                // (quickSippetsShortcutKey).
                if (0x82 == data[0]
                    || 0x82 == data[1])
                {
                    result = SHORTCUT_SYSTEM_LANG_ID[2];
                }
            }
            else if (functionId == (byte)FunctionIndex.CombineKey) // keyboard
            {
                // data[0] holds the modifier bits (bit 0 left control, 1 left shift, 2 left alt, 3
                // left win, as RefreshIconAndName decodes them), so 0x09 is control plus win. Only
                // the exact masks in the cases below are matched; a right-side modifier or any
                // other mix leaves the no-match result.
                int secondByte = data[1];
                switch (data[0])
                {
                    case 0x01: // ctrl key
                        // Example: data {0x01, 0x1B, 0} returns SHORTCUT_EDIT_LANG_ID[0],
                        // copyShortcutKey. Within each modifier case the first matching key byte
                        // wins, and unlisted bytes leave the no-match result.
                        if (secondByte == 0x1B)
                            result = SHORTCUT_EDIT_LANG_ID[0];
                        else if (secondByte == 0x06)
                            result = SHORTCUT_EDIT_LANG_ID[1];
                        else if (secondByte == 0x19)
                            result = SHORTCUT_EDIT_LANG_ID[2];
                        else if (secondByte == 0x16)
                            result = SHORTCUT_EDIT_LANG_ID[3];
                        else if (secondByte == 0x13)
                            result = SHORTCUT_EDIT_LANG_ID[4];
                        else if (secondByte == 0x1D)
                            result = SHORTCUT_EDIT_LANG_ID[5];
                        else if (secondByte == 0x1C)
                            result = SHORTCUT_EDIT_LANG_ID[6];
                        else if (secondByte == 0x04)
                            result = SHORTCUT_EDIT_LANG_ID[7];
                        else if (secondByte == 0x2E)
                            result = SHORTCUT_OFFICE_LANG_ID[1];
                        else if (secondByte == 0x2D)
                            result = SHORTCUT_OFFICE_LANG_ID[2];
                        break;
                    case 0x08: // win key
                        if (secondByte == 0x52)
                            result = SHORTCUT_WINDOWS_LANG_ID[4];
                        else if (secondByte == 0x10)
                            result = SHORTCUT_WINDOWS_LANG_ID[5];
                        else if (secondByte == 0x15)
                            result = SHORTCUT_OFFICE_LANG_ID[9];
                        else if (secondByte == 0x07)
                            result = SHORTCUT_WINDOWS_LANG_ID[0];
                        else if (secondByte == 0x0F)
                            result = SHORTCUT_SYSTEM_LANG_ID[0];
                        else if (secondByte == 0x37)
                            result = SHORTCUT_OFFICE_LANG_ID[4];
                        else if (secondByte == 0x13)
                            result = SHORTCUT_OFFICE_LANG_ID[0];
                        else if (secondByte == 0x36)
                            result = SHORTCUT_WINDOWS_LANG_ID[1];
                        else if (secondByte == 0x1B)
                            result = SHORTCUT_SYSTEM_LANG_ID[3];
                        else if (secondByte == 0x0A)
                            result = SHORTCUT_ASSIST_LANG_ID[2];
                        else if (secondByte == 0x2E)
                            result = SHORTCUT_ASSIST_LANG_ID[1];
                        else if (secondByte == 0x0B)
                            result = SHORTCUT_OFFICE_LANG_ID[5];
                        else if (secondByte == 0x2B)
                            result = SHORTCUT_VIRTUAL_DESKTOP_LANG_ID[4];
                        else if (secondByte == 0x08)
                            result = SHORTCUT_OFFICE_LANG_ID[8];

                        break;
                    case 0x09: // ctrl + win key
                        if (secondByte == 0x12)
                            result = SHORTCUT_ASSIST_LANG_ID[0];
                        else if (secondByte == 0x07)
                            result = SHORTCUT_VIRTUAL_DESKTOP_LANG_ID[0];
                        else if (secondByte == 0x50)
                            result = SHORTCUT_VIRTUAL_DESKTOP_LANG_ID[1];
                        else if (secondByte == 0x4F)
                            result = SHORTCUT_VIRTUAL_DESKTOP_LANG_ID[2];
                        else if (secondByte == 0x3D)
                            result = SHORTCUT_VIRTUAL_DESKTOP_LANG_ID[3];
                        break;
                    case 0x03: // ctrl + shift key
                        if (secondByte == 0x29)
                            result = SHORTCUT_SYSTEM_LANG_ID[1];
                        break;
                    case 0x0A: // shift + win key
                        if (secondByte == 0x16)
                            result = SHORTCUT_OFFICE_LANG_ID[3];
                        break;
                    case 0x04: // alt key
                        if (secondByte == 0x2B)
                            result = SHORTCUT_WINDOWS_LANG_ID[2];
                        else if (secondByte == 0x3D)
                            result = SHORTCUT_WINDOWS_LANG_ID[3];
                        break;
                    case 0x00: // none key
                        if ((data[1] == 0xE3) && (data[2] == 0x0f))
                        {
                            result = SHORTCUT_SYSTEM_LANG_ID[0];
                        }
                        if ((data[1] == 0xE3) && (data[2] == 0x13))
                        {
                            result = SHORTCUT_OFFICE_LANG_ID[0];
                        }
                        if ((data[1] == 0xE3) && (data[2] == 0x2B))
                        {
                            result = LangKey.TaskViewFunction;
                        }
                        break;
                }
            }
            else if (functionId == 0xD3) // extended 0xD3 
            {
                // Any data with a zero third byte maps 0xD3 to SHORTCUT_ASSIST_LANG_ID[3]
                // (printSaveClipboardShortcutKey); the first two bytes are not examined.
                result = SHORTCUT_ASSIST_LANG_ID[3];
            }

            return result;
        }

        /// <summary>
        /// For combine-key data whose modifier byte is exactly left or right shift, returns the
        /// shifted symbol character; otherwise returns the localized text for
        /// GetShortcutLanguageId's result. RefreshIconAndName treats an empty or "NULL" result as
        /// no match and then builds the key names itself.
        /// </summary>
        public static string GetShortcutName(byte functionId, byte[] data)
        {
            string ret = string.Empty;
            if (functionId == (byte)FunctionIndex.CombineKey)// keyboard
            {
                // Returns from this branch even when data[1] is not in the table, giving an empty
                // string instead of trying the language lookup. Example: data {0x02, 0x1E, 0}
                // returns "!", and data[2] is not read on this path.
                if (data[0] == 0x02 || data[0] == 0x20) // left or right shift
                {
                    byte value = data[1];

                    if (value == 0x35)
                    {
                        ret = "~";
                    }
                    else if (value == 0x1E)
                    {
                        ret = "!";
                    }
                    else if (value == 0x1F)
                    {
                        ret = "@";
                    }
                    else if (value == 0x20)
                    {
                        ret = "#";
                    }
                    else if (value == 0x21)
                    {
                        ret = "$";
                    }
                    else if (value == 0x22)
                    {
                        ret = "%";
                    }
                    else if (value == 0x23)
                    {
                        ret = "^";
                    }
                    else if (value == 0x24)
                    {
                        ret = "&";
                    }
                    else if (value == 0x25)
                    {
                        ret = "*";
                    }
                    else if (value == 0x26)
                    {
                        ret = "(";
                    }
                    else if (value == 0x27)
                    {
                        ret = ")";
                    }
                    else if (value == 0x2D)
                    {
                        ret = "_";
                    }
                    else if (value == 0x2E)
                    {
                        ret = "+";
                    }
                    else if (value == 0x2F)
                    {
                        ret = "{";
                    }
                    else if (value == 0x30)
                    {
                        ret = "}";
                    }
                    else if (value == 0x31)
                    {
                        ret = "|";
                    }
                    else if (value == 0x33)
                    {
                        ret = ":";
                    }
                    else if (value == 0x34)
                    {
                        ret = "\"";
                    }
                    else if (value == 0x36)
                    {
                        ret = "<";
                    }
                    else if (value == 0x37)
                    {
                        ret = ">";
                    }
                    else if (value == 0x38)
                    {
                        ret = "?";
                    }
                    return ret;
                }
            }
            // Input that matches nothing passes (LangKey)(-1) to Language.GetText.
            ret = Language.GetText(GetShortcutLanguageId(functionId, data));
            return ret;
        }

        /// <summary>
        /// Sets Name and ImgNormal (and through ImgNormal, ImgSelected) for the function kind
        /// chosen by iconId, using functionId and data to pick the text. A case that does not
        /// assign one of them leaves its previous value in place. It also reads TrueName, Context
        /// and KeyId, so those should hold their values before FunctionId triggers this method.
        /// </summary>
        public void RefreshIconAndName(int iconId, byte functionId, byte[] data)
        {
            switch ((FunctionItem)iconId)
            {
                // This case assigns no image; only Name changes, and only for the function ids
                // tested below.
                case FunctionItem.None:
                    if (functionId == 0x27)
                    {
                        Name = Language.GetText(LangKey.DPIIncreaseFunction);//Dpi+
                    }
                    else if (functionId == 0x28)
                    {
                        Name = Language.GetText(LangKey.DPIDecreaseFunction);//Dpi-
                    }
                    else if (functionId == 0x29)
                    {
                        Name = Language.GetText(LangKey.VolumeSettingsFunction);//音量设定
                    }
                    else if (functionId == 0x2A)
                    {
                        // Only data[0] values 0 and 1 set a name; any other byte keeps the
                        // previous Name.
                        if (data[0] == 0x00)
                        {
                            Name = Language.GetText(LangKey.VolumeIncreaseFunction);//音量+
                        }
                        else if (data[0] == 0x01)
                        {
                            Name = Language.GetText(LangKey.VolumeDecreaseFunction);//音量-
                        }
                    }
                    else if (functionId == 0x2B)
                    {
                        Name = Language.GetText(LangKey.MouseEscSetting);//鼠标ESC开关
                    }
                    else if (functionId == 0x30)
                    {
                        if (data[0] == 0x00)
                        {
                            if (data[1] == 0x00)
                            {
                                Name = Language.GetText(LangKey.BacklightUpFunction);
                            }//背光增亮
                            else if (0x01 == data[1])
                            {
                                Name = Language.GetText(LangKey.BacklightDownFunction);
                            }//背光降亮
                        }
                    }
                    else if (functionId == 0x31)
                    {
                        if (data[0] == 0x00)
                        {
                            if (data[1] == 0x00)
                            {
                                Name = Language.GetText(LangKey.BacklightUpFunction);
                            }//背光增亮
                            else if (0x01 == data[1])
                            {
                                Name = Language.GetText(LangKey.BacklightDownFunction);
                            }//背光降亮
                        }
                    }
                    else if (functionId == 0x2F)
                    {
                        Name = Language.GetText(LangKey.GroupSettingsFunction);
                    }
                    else if (functionId == 0x2C)
                    {
                        Name = Language.GetText(LangKey.CorporateLogonFunction);
                    }
                    else if (functionId == 0x2D)
                    {
                        Name = Language.GetText(LangKey.EnterpriseUnlockFunction);
                    }
                    else if (functionId == 0x2E)
                    {
                        Name = Language.GetText(LangKey.WakeWithPasswardFunction);
                    }
                    else if (functionId == 0x0A)
                    {
                        // Bytes 0x40 and 0x4D pick the single-macro record text, and the inclusive
                        // range 0xA0 to 0xA5 picks the multi-macro text; anything else gets the
                        // none text.
                        if (data[0] == 0x40 || data[0] == 0x4D)
                            Name = Language.GetText(LangKey.MonoMacroRecord);
                        else if (data[0] >= 0xA0 && data[0] <= 0xA5)
                            Name = Language.GetText(LangKey.MultiMacroRecord);
                        else
                            Name = Language.GetText(LangKey.NoneFunction);//无
                    }
                    break;
                case FunctionItem.DefaultMode:
                    // Shows the device key text looked up when KeyId was set.
                    Name = TrueName;
                    ImgNormal = "/Images/ButtonFunction/Default_Normal.png";
                    break;
                case FunctionItem.Keboard:
                    ImgNormal = "/Images/ButtonFunction/KbFunction_Normal.png";

                    // Other function ids under the keyboard icon leave Name as it was.
                    if (functionId == (byte)FunctionIndex.CombineKey || functionId == (byte)FunctionIndex.TurboKey)
                    {
                        Name = "";
                        bool buildFromModifierBits = false;
                        // No modifier bits, so the key bytes are named directly. Example: data {0,
                        // a, b} with b nonzero gives GetKeyString(a) + " + " + GetKeyString(b),
                        // unless the shortcut lookup produced text first.
                        if (data[0] == 0)
                        {
                            if (data[2] != 0)
                            {
                                Name = GetShortcutName(functionId, data);
                            }
                            // Name was cleared to "" above, so this branch runs whenever the
                            // lookup was skipped or found nothing.
                            if (Name == "" || Name == "NULL")
                            {

                                // With all three bytes zero, Name becomes the string GetKeyString
                                // returns for 0.
                                Name = String.Format("{0}", KeysOperator.GetKeyString(data[1]));

                                if (data[2] != 0)
                                {
                                    Name += " + " + String.Format("{0}", KeysOperator.GetKeyString(data[2]));
                                }
                            }
                        }
                        else if (data[1] != 0)
                        {
                            // With both a modifier and a key byte, a named shortcut (a shifted
                            // symbol or a known combination) is preferred, and the modifier names
                            // are spelled out only when none matches.
                            Name = GetShortcutName(functionId, data);
                            if (Name == "" || Name == "NULL")
                            {
                                buildFromModifierBits = true;
                            }
                        }
                        else
                        {
                            // Modifiers with no key byte are always spelled out from the bits.
                            buildFromModifierBits = true;
                        }
                        if (buildFromModifierBits)
                        {
                            int keycode = 0;
                            int flags = data[0];
                            string keystr = "";

                            // Walks the bits from 0 to 7, so names appear in the order left
                            // control, left shift, left alt, left win, then the right-side keys.
                            // Example: data[0] = 0x05 with data[1] = k gives the left-control and
                            // left-alt strings plus GetKeyString(k), joined by " + ".
                            for (int i = 0; i < 8; i++)
                            {
                                if (((flags >> i) & 0x01) == 0x01)
                                {
                                    switch (i)
                                    {
                                        case 0: keycode = (int)KeysOperator.pKeysVK.pVK_CONTROL_LEFT; break;
                                        case 1: keycode = (int)KeysOperator.pKeysVK.pVK_SHIFT_LEFT; break;
                                        case 2: keycode = (int)KeysOperator.pKeysVK.pVK_ALT_LEFT; break;
                                        case 3: keycode = (int)KeysOperator.pKeysVK.pVK_WIN_LEFT; break;
                                        case 4: keycode = (int)KeysOperator.pKeysVK.pVK_CONTROL_RIGHT; break;
                                        case 5: keycode = (int)KeysOperator.pKeysVK.pVK_SHIFT_RIGHT; break;
                                        case 6: keycode = (int)KeysOperator.pKeysVK.pVK_ALT_RIGHT; break;
                                        case 7: keycode = (int)KeysOperator.pKeysVK.pVK_WIN_RIGHT; break;
                                    }

                                    if (keystr == "")
                                    {
                                        keystr = String.Format("{0}", KeysOperator.GetKeyString((byte)keycode));
                                    }
                                    else
                                    {
                                        keystr = keystr + " + " + String.Format("{0}", KeysOperator.GetKeyString((byte)keycode));
                                    }
                                }
                            }
                            // data[0] is nonzero on every path into this block, so keystr already
                            // holds at least one modifier name and the leading " + " never starts
                            // the string.
                            if (data[1] != 0)
                            {
                                keystr = keystr + " + " + String.Format("{0}", KeysOperator.GetKeyString(data[1]));
                            }
                            if (data[2] != 0)
                            {
                                keystr = keystr + " + " + String.Format("{0}", KeysOperator.GetKeyString(data[2]));
                            }
                            Name = keystr;
                        }
                    }
                    break;
                case FunctionItem.Mouse:
                    ImgNormal = "/Images/ButtonFunction/MouseFunction_Normal.png";

                    if (functionId == 0x01 || functionId == 0x03)
                    {
                        // Names the mouse button from the first byte of the instance Data.
                        Name = MouseBase.GetMouseButtonString(Data[0]); ;
                    }
                    else if (functionId == 0x02)
                    {
                        Name = Language.GetText(LangKey.DoubleClickFunction);
                    }
                    else if (functionId == 0x04 || functionId == 0x05)//0x04 0x05
                    {
                        // 0xFF in the first byte selects the inverted jump text; any other byte
                        // selects the normal one.
                        if (Data[0] == 0xFF)
                        {
                            Name = Language.GetText(LangKey.MouseJumpInvert);
                        }
                        else
                        {
                            Name = Language.GetText(LangKey.MouseJump);
                        }
                    }
                    else if (functionId == 0x22 || functionId == 0x05)
                    {
                        if (Data[0] == 0x01)
                        {
                            Name = Language.GetText(LangKey.BatchCopyInvert);
                        }
                        else
                        {
                            Name = Language.GetText(LangKey.BatchCopy);
                        }
                    }
                    else if (functionId == 0x1F || functionId == 0x20)
                    {
                        // Two 16-bit values from bytes 0-1 and 2-3 give the X and Y wheel amounts.
                        // A name is chosen only when exactly one of them is zero, and the sign of
                        // the other picks the direction; if both are zero or both are nonzero,
                        // Name is left unchanged.
                        int iMouseWheelX = DataConvert.ByteToShort(Data[0], Data[1]);
                        int iMouseWheelY = DataConvert.ByteToShort(Data[2], Data[3]);

                        if (iMouseWheelX == 00 && iMouseWheelY < 0)
                        {
                            Name = Language.GetText(LangKey.MouseScrollDown);
                        }
                        else if (iMouseWheelX == 00 && iMouseWheelY > 0)
                        {
                            Name = Language.GetText(LangKey.MouseScrollUp);
                        }
                        else if (iMouseWheelX < 0 && iMouseWheelY == 00)
                        {
                            Name = Language.GetText(LangKey.MouseSwipeLeft);
                        }
                        else if (iMouseWheelX > 0 && iMouseWheelY == 00)
                        {
                            Name = Language.GetText(LangKey.MouseSwipeRight);
                        }
                    }
                    else if (functionId == 0x39)
                    { Name = Language.GetText(LangKey.KeyboardSwipeLeft); }
                    else if (functionId == 0x3A)
                    { Name = Language.GetText(LangKey.KeyboardSwipeRight); }
                    else if (functionId == 0x3B)
                    { Name = Language.GetText(LangKey.KeyboardSwipeUp); }
                    else if (functionId == 0x3C)
                    { Name = Language.GetText(LangKey.KeyboardSwipeDown); }
                    else if (functionId == 0x3D)
                    { Name = Language.GetText(LangKey.KeyboardMouseSystemControl); }

                    break;
                case FunctionItem.Dpi:
                    ImgNormal = "/Images/ButtonFunction/DPI_Normal.png";

                    // Function ids other than the five tested here keep the previous Name.
                    if (functionId == 0x16)
                    {
                        Name = Language.GetText(LangKey.mouseDpiSetting);//DPI设定
                    }
                    else if (functionId == 0x13)
                    {
                        Name = Language.GetText(LangKey.UpDownMouseDpi);//DPI加
                    }
                    else if (functionId == 0x14)
                    {
                        Name = Language.GetText(LangKey.DownMouseDpi);//DPI减
                    }
                    else if (functionId == 0x10)
                    {
                        Name = Language.GetText(LangKey.SwitchDpiGear);
                    }//DPI切换
                    else if (functionId == 0x11)
                    {
                        Name = Language.GetText(LangKey.SwitchDpiClass);
                    }//DPI组切换
                    break;
                case FunctionItem.Macro:
                    ImgNormal = "/Images/ButtonFunction/Macro_Normal.png";
                    // Keeps the Name assigned before the refresh, since macro names are not
                    // derived from the bytes; Copy relies on this by setting Name before
                    // FunctionId.
                    Name = Name;
                    break;
                case FunctionItem.Led:

                    Name = Language.GetText(LangKey.ChangeLedFunction);//灯光切换
                    ImgNormal = "/Images/ButtonFunction/ChangeLed_Normal.png";

                    break;
                case FunctionItem.Profile:
                    ImgNormal = "/Images/ButtonFunction/ChangeConfig_Normal.png";

                    // Function ids not listed keep the previous Name, and 0x19 shows Context
                    // instead of fixed text.
                    if (functionId == 0x17)
                    {
                        Name = Language.GetText(LangKey.GroupSwitch);//组切换
                    }
                    else if (functionId == 0x18)
                    {
                        Name = Language.GetText(LangKey.GroupUpDown);//组加减
                    }
                    else if (functionId == 0x1A)
                    {
                        Name = Language.GetText(LangKey.ConfigurationChange);//配置切换
                    }
                    else if (functionId == 0x1B)
                    {
                        Name = Language.GetText(LangKey.ConfigLockReset);//配置锁定和重置
                    }
                    else if (functionId == 0x19)
                    {
                        Name = Context;
                    }
                    break;
                case FunctionItem.Media:
                    if (functionId == (byte)FunctionIndex.MediaKeys)
                    {
                        // Builds the same high-byte-first code as GetShortcutLanguageId. Codes
                        // 0x194, 0x223 and 0x221 go through GetShortcutName, which needs data[2]
                        // to be zero to find a name, and codes not listed get the none text. This
                        // case sets no image.
                        int mediaUsage = (data[0] << 8 | data[1]);
                        if (0x194 == mediaUsage)
                            Name = GetShortcutName(functionId, Data);
                        else if (0x223 == mediaUsage)
                            Name = GetShortcutName(functionId, Data);
                        else if (0x221 == mediaUsage)
                            Name = GetShortcutName(FunctionId, Data);
                        else if (0x18A == mediaUsage)
                            Name = Language.GetText(LangKey.computerMultimediaFunction);
                        else if (0x192 == mediaUsage)
                            Name = Language.GetText(LangKey.calculatorMultimediaFunction);
                        else if (0xE9 == mediaUsage)
                            Name = Language.GetText(LangKey.voiceUpMultimediaFunction);
                        else if (0xEA == mediaUsage)
                            Name = Language.GetText(LangKey.voiceDownMultimediaFunction);
                        else if (0xE2 == mediaUsage)
                            Name = Language.GetText(LangKey.voiceMuteMultimediaFunction);
                        else if (0xCD == mediaUsage)
                            Name = Language.GetText(LangKey.playStopMultimediaFunction);
                        else if (0xB7 == mediaUsage)
                            Name = Language.GetText(LangKey.stopMultimediaFunction);
                        else if (0xB6 == mediaUsage)
                            Name = Language.GetText(LangKey.reverseMultimediaFunction);
                        else if (0xB5 == mediaUsage)
                            Name = Language.GetText(LangKey.forwardMultimediaFunction);
                        else if (0x6F == mediaUsage)
                            Name = Language.GetText(LangKey.brightnessUpMultimediaFunction);
                        else if (0x70 == mediaUsage)
                            Name = Language.GetText(LangKey.brightnessDownMultimediaFunction);
                        else if (0x194 == mediaUsage)
                            Name = Language.GetText(LangKey.zoom150ShortcutKey);
                        else if (0xFF01 == mediaUsage)
                            Name = Language.GetText(LangKey.myComputerMultimediaFunction);
                        else if (0xFF02 == mediaUsage)
                            Name = Language.GetText(LangKey.IEMultimediaFunction);
                        else if (0xFF03 == mediaUsage)
                            Name = Language.GetText(LangKey.browserChoiceMultimediaFunction);
                        else if (0x226 == mediaUsage)
                            Name = Language.GetText(LangKey.stopMultimediaFunction);
                        else if (0x183 == mediaUsage)
                            Context = Language.GetText(LangKey.emailMultimediaFunction);
                        else
                            Name = Language.GetText(LangKey.NoneFunction);
                    }
                    break;
                case FunctionItem.Shortcut:
                    // Name comes entirely from GetShortcutName applied to the argument bytes.
                    Name = GetShortcutName(functionId, data);
                    ImgNormal = "/Images/ButtonFunction/WindowsKey_Normal.png";

                    break;
                case FunctionItem.Fn:
                    Name = Language.GetText(LangKey.FnFunction);//Fn
                    ImgNormal = "/Images/ButtonFunction/Fn_Normal.png";

                    break;
                case FunctionItem.Disable:
                    Name = Language.GetText(LangKey.DefaultFunction);//禁用
                    ImgNormal = "/Images/ButtonFunction/Disable_Normal.png";


                    break;
                case FunctionItem.Program:
                    // Like the macro case, keeps the Name held before the refresh and changes only
                    // the image.
                    Name = Name;
                    ImgNormal = "/Images/ButtonFunction/RunProgram_Normal.png";

                    break;
                case FunctionItem.Text:
                    Name = Name;
                    ImgNormal = "/Images/ButtonFunction/TextFunction_Normal.png";

                    break;
                case FunctionItem.DigitizerTouch:
                    Name = Language.GetText(LangKey.digitizerTouchFunction);
                    ImgNormal = "/Images/ButtonFunction/Digitizer_Normal.png";

                    break;
                case FunctionItem.Advance:
                    Name = Language.GetText(LangKey.advFunction);//高级
                    ImgNormal = "/Images/ButtonFunction/Advance_Normal.png";

                    break;
                default:
                    // Any icon id not handled above falls back to the key's own name and the
                    // default image.
                    Name = TrueName;
                    ImgNormal = "/Images/ButtonFunction/Default_Normal.png";

                    break;
            }

            // Ensures Name is never null after a refresh, e.g. when the default case copied a
            // TrueName that was never set.
            if (Name == null)
            {
                Name = "";
            }

            // Key 15 on a ButtonParam gets the localized mouseBottomName text appended in
            // parentheses, as "Name (text)".
            if (KeyId == 15 && this is ButtonParam)
            {
                Name = String.Format("{0} ({1})", Name, Language.GetText(LangKey.mouseBottomName));
            }
        }

        /// <summary>
        /// Maps a function id and data to a FunctionItem value for IconID. The base returns -1 for
        /// all input, so subclasses override it to get real icons and names.
        /// </summary>
        public virtual int GetSelectedFunctionItem(int functionId, byte[] data)
        {
            return -1;
        }

        /// <summary>
        /// Builds a plain KeyButtonUnit holding the same custom flag, key, function and five data
        /// bytes; names, icons, ID and IsEnabled are not carried over.
        /// </summary>
        public KeyButtonUnit ToKeyButtonParam()
        {
            KeyButtonUnit paramBase = new KeyButtonUnit();
            paramBase.IsCustom = IsCustom;
            // The cast keeps only the low eight bits under C#'s default unchecked context, so a
            // KeyId of 300 becomes 44.
            paramBase.KeyId = (byte)KeyId;
            paramBase.FunctionId = FunctionId;
            Buffer.BlockCopy(Data, 0, paramBase.Data, 0, 5);

            return paramBase;
        }
    }
}
