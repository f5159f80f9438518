/*
 * Turns one key's stored binding into the display data for its key cap: text, a localized category
 * and detail, colors, shape, size and tooltip offsets, with each change passed on through the base
 * class's SetValue or NotifyPropertyChanged. A caller fills a label through one of the
 * SetKeyLabelParam overloads. Each overload copies the id, optional geometry, the enabled and
 * custom flags and the key text, then calls GetContextDescription to decode the key's FunctionId
 * and Data bytes into Description and Context, and last sets WinLockImageSize from the device's
 * Win-lock and Mac-mode flags. Some setters derive other properties: IsCustom rewrites BackColor,
 * and Unstorable rewrites DisableTipHigh and TipVerticalOffset using whatever PathData holds at
 * that moment, so PathData has to be set before Unstorable for the offsets to match the shape.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LangLibrary;
using BelteTor.SEMI2023;
using System.Windows.Media.Media3D;

namespace BelteTor
{
    /// <summary>
    /// Bindable state for a single key cap label; the text fields are rebuilt from a
    /// KeyButtonParamBase each time a SetKeyLabelParam overload runs.
    /// </summary>
    public class KeyLabelParam : LabelParamBase
    {
        #region 字段

        /// <summary>
        /// Backing field of Context, the detail line; GetContextDescription writes it, and the
        /// overloads clear it to "" first.
        /// </summary>
        private string _context;
        /// <summary>
        /// Backing field of Description, the category line; unlike Context, the overloads do not
        /// clear it before decoding.
        /// </summary>
        private string _description;
        /// <summary>
        /// Color text, either "Transparent" or the "#60RRGGBB" form built by the IsCustom setter,
        /// where the leading 60 is the alpha byte.
        /// </summary>
        private string _backColor;
        private bool _isCustom;
        private double _cornerRadius;
        private double _borderThickness;
        private int _disableTipHigh; //禁用遮罩mask的高度
        private int _tipVerticalOffset; //sp封包提示窗口垂直偏移 -64 -84 初始位置64加10是避免封包提示窗口和禁用mask重叠
        /// <summary>
        /// Backing field of Unstorable; its setter also drives DisableTipHigh and
        /// TipVerticalOffset.
        /// </summary>
        private bool _unstorable;
        /// <summary>
        /// Shape geometry string; null means a plain key, and a non-null value moves the tip
        /// offsets chosen by Unstorable 10 units further.
        /// </summary>
        private string _pathData;
        /// <summary>
        /// Set to 20 on the key that matches the locked Win key and to 0 on every other key, and
        /// only when the device is an IKeyboard.
        /// </summary>
        private int _winLockImageSize;
        /// <summary>
        /// Starts as Visibility.Visible, because that is the enum's zero value and no constructor
        /// code assigns this field.
        /// </summary>
        private Visibility _checkMarkVisibility;
        #endregion

        /// <summary>
        /// 构造函数 初始化键帽默认宽度40 高度40
        /// </summary>
        public KeyLabelParam()
        {

            // Square default size; a two-point call to SetKeyLabelParam overwrites both Width and
            // Height with the size of the rectangle.
            this.Width = 40;

            this.Height = 40;

            // Goes through the property setter, so the default raises a change notification and
            // matches the value that IsCustom = false gives.
            this.BackColor = "Transparent";
        }
        public Visibility CheckMarkVisibility
        {
            get
            {
                return _checkMarkVisibility;
            }
            set
            {
                // The only property in this class that passes true as SetValue's third argument;
                // all the others pass false.
                SetValue(ref _checkMarkVisibility, value, true, "CheckMarkVisibility");
            }
        }
        /// <summary>
        /// 获取或设置内容
        /// </summary>
        public string Context
        {
            get
            {
                return this._context;
            }

            set
            {
                // All of GetContextDescription's text results reach the view through this setter.
                this.SetValue(ref _context, value, false, "Context");
            }
        }

        /// <summary>
        /// 获取或设置介绍
        /// </summary>
        public string Description
        {
            get
            {
                return this._description;
            }

            set
            {
                this.SetValue(ref _description, value, false, "Description");
            }
        }

        /// <summary>
        /// 获取或设置背景色
        /// </summary>
        public string BackColor
        {
            get
            {
                return this._backColor;
            }

            set
            {
                this.SetValue(ref _backColor, value, false, "BackColor");
            }
        }

        /// <summary>
        /// 获取或设置是否可修改
        /// </summary>
        public bool IsCustom
        {
            get
            {
                return this._isCustom;
            }

            set
            {
                // Raises IsCustom only on a real change. The BackColor line below still runs on
                // every assignment, so setting the same value again rebuilds the color from the
                // current theme.
                if (value != this._isCustom)
                {
                    this._isCustom = value;
                    this.NotifyPropertyChanged("IsCustom");
                }
                // Example: theme R=0x12, G=0x34, B=0x5 gives "#6012345" + "05" = "#60123405",
                // because X2 pads each channel to two hex digits; false gives "Transparent", the
                // same value the constructor sets.
                this.BackColor = value ? string.Format("#60{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_THEME.R, CustomColor.COLOR_THEME.G, CustomColor.COLOR_THEME.B) : "Transparent";
            }
        }

        /// <summary>
        /// 圆角半径
        /// </summary>
        public double CornerRadius
        {
            get
            {
                return _cornerRadius;
            }
            set
            {
                // Assigns and notifies directly on every set, even when the value is unchanged,
                // instead of going through SetValue as the sibling properties do.
                _cornerRadius = value;
                NotifyPropertyChanged("CornerRadius");
            }
        }

        /// <summary>
        /// 边框的厚度
        /// </summary>
        public double BorderThickness
        {
            get
            {
                return _borderThickness;
            }
            set
            {
                // The overloads only reach this setter with a nonzero value; zero keeps the
                // current thickness.
                this.SetValue(ref _borderThickness, value, false, "BorderThickness");
            }
        }

        /// <summary>
        /// 禁用遮罩mask的高度
        /// </summary>
        public int DisableTipHigh
        {
            get
            {
                return this._disableTipHigh;
            }

            set
            {
                // Written from the Unstorable setter as 60 or 0; the existing mask-height meaning
                // is described at the field.
                this.SetValue(ref _disableTipHigh, value, false, "DisableTipHigh");
            }
        }

        /// <summary>
        /// sp封包提示窗口垂直偏移 -64 -84 初始位置64加10是避免封包提示窗口和禁用mask重叠
        /// </summary>
        public int TipVerticalOffset
        {
            get
            {
                return this._tipVerticalOffset;
            }

            set
            {
                // Written only from the Unstorable setter in this class, as one of -64, -74 or
                // -84.
                this.SetValue(ref _tipVerticalOffset, value, false, "TipVerticalOffset");
            }
        }

        /// <summary>
        /// 设置是禁用状态还是设置状态
        /// </summary>
        public bool Unstorable
        {
            get
            {
                return this._unstorable;
            }

            set
            {
                // Notification is sent only on change, but the derived values below are recomputed
                // on every assignment, so setting the same value again after a PathData change
                // refreshes the offset.
                if (value != this._unstorable)
                {
                    this._unstorable = value;
                    this.NotifyPropertyChanged("Unstorable");
                }
                // Trace: true with no PathData gives 60 and -74, true with PathData gives 60 and
                // -84, false gives 0 and -64 or -74; a shaped key always sits 10 units further up
                // than a plain key in the same state.
                if (value)
                {
                    this.DisableTipHigh = 60;
                    this.TipVerticalOffset = PathData == null ? -74 : -84;

                }
                else
                {
                    this.DisableTipHigh = 0;
                    this.TipVerticalOffset = PathData == null ? -64 : -74;
                }

            }
        }
        /// <summary>
        /// 控件外形
        /// </summary>
        public string PathData
        {
            get
            {
                return _pathData;
            }
            set
            {
                // Changing PathData later does not touch TipVerticalOffset; only the next
                // Unstorable assignment reads it again.
                SetValue(ref _pathData, value, false, "PathData");
            }
        }
        public int WinLockImageSize
        {
            get
            {
                return this._winLockImageSize;
            }
            set
            {
                // Only 20 and 0 are assigned in this file, and only through the overloads'
                // Win-lock branch.
                this.SetValue(ref this._winLockImageSize, value, false, "WinLockImageSize");
            }
        }
        /// <summary>
        /// 设置所有属性
        /// </summary>
        /// <param name="keyParam"></param>
        /// <param name="keyStr"></param>
        /// <param name="device"></param>
        public void SetKeyLabelParam(int id, KeyButtonParamBase keyParam, string keyStr, DeviceBase device, double radius, double borderThinkness, PointCollection points = null)
        {
            // Radius overload: applies the id, optional geometry, CornerRadius and
            // BorderThickness, then the key flags and text, then decodes the binding and sets the
            // Win-lock size. It leaves PathData untouched, so a shape set earlier stays in place.
            this.ID = id;

            // Rect accepts its two corners in any order. Example: (50,60) and (10,20) give Left
            // 10, Top 20, Width 40 and Height 40. The int casts truncate, so a width of 40.7
            // becomes 40. Null or any count other than two keeps the current position and size.
            if (points != null && points.Count == 2 && points.Count == 2)
            {
                Rect temp = new Rect(points[0], points[1]);
                Width = (int)temp.Width;
                Height = (int)temp.Height;
                Left = temp.Left;
                Top = temp.Top;
            }
            // Zero means "keep the current radius", so this overload cannot reset CornerRadius to
            // 0.
            if (radius != 0)
            {
                CornerRadius = radius;
            }
            // Same zero-means-keep rule as the radius; the parameter name is kept as it stands.
            if(borderThinkness!=0)
            {
                BorderThickness = borderThinkness;
            }
            // This assignment also rewrites BackColor through the IsCustom setter, which replaces
            // any color set earlier.
            this.IsCustom = keyParam.IsCustom;
            this.IsEnabled = keyParam.IsEnabled;
            this.Content = keyStr;
            // Clears Context so that function cases which assign only Description, such as the DPI
            // group, show an empty detail instead of the previous key's text. Description is not
            // cleared, so a case that assigns neither keeps the old category.
            this.Context = "";
            // Reads keyParam.Data by fixed index; cursor functions read indices 0 to 3, so Data
            // must be long enough for the stored function.
            GetContextDescription(keyParam, device);
            // The as-cast yields null for devices that are not keyboards, so for them
            // WinLockImageSize keeps whatever value it had before.
            IKeyboard tempKeyboard = device as IKeyboard;
            if (tempKeyboard != null)
            {
                // KeyId is compared here, not the id parameter just stored in ID. With Win lock on
                // in Mac mode only the WIN_R key gets 20; in the other mode only WIN_L gets 20.
                if (tempKeyboard.IsWinLock)
                {
                    if (tempKeyboard.IsMacMode)
                    {
                        if (KeyId == (int)eCustomKey.WIN_R)
                        {
                            WinLockImageSize = 20;
                        }
                        else
                        {
                            WinLockImageSize = 0;

                        }
                    }
                    else
                    {
                        if (KeyId == (int)eCustomKey.WIN_L)
                        {
                            WinLockImageSize = 20;
                        }
                        else
                        {
                            WinLockImageSize = 0;

                        }
                    }
                }
                else
                {
                    WinLockImageSize = 0;
                }
            }


        }
        /// <summary>
        /// Path overload: like the radius overload, but it stores a shape instead of a corner
        /// radius. PathData is assigned first and unconditionally, so passing null clears an
        /// earlier shape, and CornerRadius is left as it was.
        /// </summary>
        public void SetKeyLabelParam(int id, KeyButtonParamBase keyParam, string keyStr, DeviceBase device, double borderThinkness, string pathData, PointCollection points = null)
        {
            this.ID = id;
            this.PathData = pathData;
            // Same corner-to-rectangle rule as the radius overload: two points set Left, Top and a
            // truncated size, and anything else keeps the current geometry.
            if (points != null && points.Count == 2 && points.Count == 2)
            {
                Rect temp = new Rect(points[0], points[1]);
                Width = (int)temp.Width;
                Height = (int)temp.Height;
                Left = temp.Left;
                Top = temp.Top;
            }
            // Zero keeps the current thickness here too.
            if (borderThinkness != 0)
            {
                BorderThickness = borderThinkness;
            }
            // Same sequence as the radius overload from this point on: IsCustom also rewrites
            // BackColor, and Context is cleared before decoding.
            this.IsCustom = keyParam.IsCustom;
            this.IsEnabled = keyParam.IsEnabled;
            this.Content = keyStr;
            this.Context = "";
            GetContextDescription(keyParam, device);
            // Non-keyboard devices skip the Win-lock block, so the earlier WinLockImageSize stays
            // in place.
            IKeyboard tempKeyboard = device as IKeyboard;
            if (tempKeyboard != null)
            {
                if (tempKeyboard.IsWinLock)
                {
                    if (tempKeyboard.IsMacMode)
                    {
                        if (KeyId == (int)eCustomKey.WIN_R)
                        {
                            WinLockImageSize = 20;
                        }
                        else
                        {
                            WinLockImageSize = 0;

                        }
                    }
                    else
                    {
                        if (KeyId == (int)eCustomKey.WIN_L)
                        {
                            WinLockImageSize = 20;
                        }
                        else
                        {
                            WinLockImageSize = 0;

                        }
                    }
                }
                else
                {
                    WinLockImageSize = 0;
                }
            }


        }
        /// <summary>
        /// Minimal overload: touches no geometry, radius, border or PathData, and only refreshes
        /// the id, flags, text, decoded strings and Win-lock size.
        /// </summary>
        public void SetKeyLabelParam(int id, KeyButtonParamBase keyParam, string keyStr, DeviceBase device)
        {
            this.ID = id;
            this.IsCustom = keyParam.IsCustom;
            this.IsEnabled = keyParam.IsEnabled;
            this.Content = keyStr;
            // Cleared for the same reason as in the other overloads: cases that set only
            // Description would otherwise keep the previous detail text.
            this.Context = "";
            GetContextDescription(keyParam, device);
            // The same Win-lock rule as the other overloads: only an IKeyboard device updates the
            // size.
            IKeyboard tempKeyboard = device as IKeyboard;
            if (tempKeyboard != null)
            {
                if (tempKeyboard.IsWinLock)
                {
                    if (tempKeyboard.IsMacMode)
                    {
                        if (KeyId == (int)eCustomKey.WIN_R)
                        {
                            WinLockImageSize = 20;
                        }
                        else
                        {
                            WinLockImageSize = 0;

                        }
                    }
                    else
                    {
                        if (KeyId == (int)eCustomKey.WIN_L)
                        {
                            WinLockImageSize = 20;
                        }
                        else
                        {
                            WinLockImageSize = 0;

                        }
                    }
                }
                else
                {
                    WinLockImageSize = 0;
                }
            }
        }

        /// <param name="keyParam"></param>
        /// <param name="device"></param>
        public void GetContextDescription(KeyButtonParamBase keyParam, DeviceBase device)
        {


            // The cast to FunctionIndex does not validate the value, so any FunctionId with no
            // matching case, named or not, falls to default. Each case sets Description as the
            // category and Context as the detail, reading only the Data bytes that function uses.
            // Cases that assign nothing leave both fields as they were.
            switch ((FunctionIndex)keyParam.FunctionId)
            {
                case FunctionIndex.Off:
                    // The chained assignment puts the same localized text into both lines.
                    this.Context = this.Description = Language.GetText(LangKey.Disable);
                    break;
                case FunctionIndex.MouseButton:
                    this.Description = Language.GetText(LangKey.mouse_button);
                    // Data[0] holds the button code, which MouseBase formats.
                    this.Context = MouseBase.GetMouseButtonString(keyParam.Data[0]);
                    break;
                case FunctionIndex.DoubleClick:
                    this.Description = Language.GetText(LangKey.mouse_button);
                    this.Context = Language.GetText(LangKey.DoubleClick);

                    break;
                case FunctionIndex.TurboButton:
                    this.Description = Language.GetText(LangKey.turbo_mouse_button);
                    this.Context = MouseBase.GetMouseButtonString(keyParam.Data[0]);
                    break;
                case FunctionIndex.Wheel:
                    this.Description = Language.GetText(LangKey.mouse_wheel);
                    // Only the Reverse value is singled out; every other byte, including 0, is
                    // shown as Forward.
                    if (keyParam.Data[0] == (byte)eWheelData.Reverse)
                    {
                        this.Context = Language.GetText(LangKey.Reverse);
                    }
                    else
                    {
                        this.Context = Language.GetText(LangKey.Forward);
                    }
                    break;
                case FunctionIndex.TurboWheel:
                    this.Description = Language.GetText(LangKey.turbo_mouse_wheel);
                    if (keyParam.Data[0] == (byte)eWheelData.Reverse)
                    {
                        this.Context = Language.GetText(LangKey.Reverse);
                    }
                    else
                    {
                        this.Context = Language.GetText(LangKey.Forward);
                    }
                    break;
                case FunctionIndex.Cursor:
                    this.Description = Language.GetText(LangKey.Down);
                    // x comes from Data[0..1] and y from Data[2..3], with the byte order defined
                    // by DataConvert.ByteToShort. Only straight moves get a label: x=0, y=-5 shows
                    // Up, and x=3, y=0 shows Right. A diagonal or (0,0) leaves Context unchanged,
                    // which is "" when called through the overloads.
                    int x = DataConvert.ByteToShort(keyParam.Data[0], keyParam.Data[1]);
                    int y = DataConvert.ByteToShort(keyParam.Data[2], keyParam.Data[3]);
                    if (x == 0 && y < 0)
                    {
                        this.Context = Language.GetText(LangKey.Up);
                    }
                    else if (x == 0 && y > 0)
                    {
                        this.Context = Language.GetText(LangKey.Down);
                    }
                    else if (x < 0 && y == 0)
                    {
                        this.Context = Language.GetText(LangKey.Left);
                    }
                    else if (x > 0 && y == 0)
                    {
                        this.Context = Language.GetText(LangKey.Right);
                    }
                    break;
                case FunctionIndex.TurboCursor:
                    this.Description = Language.GetText(LangKey.turbo_mouse_cursor);
                    // Same axis test as the plain cursor, but with turbo labels; a diagonal again
                    // leaves Context unchanged.
                    int xt = DataConvert.ByteToShort(keyParam.Data[0], keyParam.Data[1]);
                    int yt = DataConvert.ByteToShort(keyParam.Data[2], keyParam.Data[3]);
                    if (xt == 0 && yt < 0)
                    {
                        this.Context = Language.GetText(LangKey.TurboCursorUp);
                    }
                    else if (xt == 0 && yt > 0)
                    {
                        this.Context = Language.GetText(LangKey.TurboCursorDown);
                    }
                    else if (xt < 0 && yt == 0)
                    {
                        this.Context = Language.GetText(LangKey.TurboCursorLeft);
                    }
                    else if (xt > 0 && yt == 0)
                    {
                        this.Context = Language.GetText(LangKey.TurboCursorRight);
                    }
                    break;
                case FunctionIndex.CursorLineMode:
                    // Only the category is set, so Context keeps the "" set by the caller.
                    this.Description = Language.GetText(LangKey.CursorLineMode);
                    break;
                case FunctionIndex.HorizontalWheel:
                    this.Description = Language.GetText(LangKey.HorizontalWheel);
                    // Only REVERSE is checked; any other byte shows the forward label.
                    if (keyParam.Data[0] == (byte)eFHorizontalWheel.REVERSE)
                    {
                        this.Context = Language.GetText(LangKey.HorizontalReverse);
                    }
                    else
                    {
                        this.Context = Language.GetText(LangKey.HorizontalForward);
                    }
                    break;
                case FunctionIndex.CursorWheelMode:
                    // Mode functions carry no detail text, so only Description is set.
                    this.Description = Language.GetText(LangKey.cursorwheelmode);
                    break;
                case FunctionIndex.CursorGestureMode:
                    this.Description = Language.GetText(LangKey.cursorgesturemode);
                    break;
                case FunctionIndex.CombineMouseKey:
                    // Only the category is set; Context stays as the caller left it.
                    this.Description = Language.GetText(LangKey.mouse_button);
                    break;
                case FunctionIndex.CombineKey:
                    // Cleared here so that the "" and "NULL" checks below see only what the
                    // shortcut lookup returns in this case.
                    this.Context = "";
                    this.Description = Language.GetText(LangKey.KeyboardKey);
                    bool buildFromModifierBits = false;
                    // Data[0] is a modifier bitmask, and Data[1] and Data[2] are key codes. With
                    // no modifiers, a named shortcut is tried only when a second key exists;
                    // otherwise the keys are listed directly.
                    if (keyParam.Data[0] == 0)
                    {
                        if (keyParam.Data[2] != 0)
                        {
                            this.Description = Language.GetText(LangKey.shortcutkeys);
                            this.Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
                        }
                        // Fallback for an unnamed shortcut or a single key. Example: Data {0, K,
                        // 0} gives Context = the text for K and Description = KeyboardKey; Data
                        // {0, K, J} with no name gives "K + J".
                        if (this.Context == "" || this.Context == "NULL")
                        {
                            this.Description = Language.GetText(LangKey.KeyboardKey);
                            this.Context = $"{KeysOperator.GetKeyString(keyParam.Data[1])}";
                            if (keyParam.Data[2] != 0)
                            {
                                this.Context += " + " + $"{KeysOperator.GetKeyString(keyParam.Data[2])}";
                            }
                        }
                    }
                    else
                    {
                        // With modifiers and a key, a named shortcut wins; a lookup that returns
                        // "" or "NULL" moves on to spelling out the modifiers.
                        if (keyParam.Data[1] != 0)
                        {
                            this.Description = Language.GetText(LangKey.shortcutkeys);
                            this.Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
                            if (this.Context == "" || this.Context == "NULL")
                            {
                                buildFromModifierBits = true;
                                this.Description = Language.GetText(LangKey.KeyboardKey);
                            }
                        }
                        else
                        {
                            // Modifiers without a main key are always spelled out from the bits.
                            buildFromModifierBits = true;
                        }
                    }
                    // Description is forced back to KeyboardKey here, even on paths that had set
                    // shortcutkeys.
                    if (buildFromModifierBits)
                    {
                        this.Description = Language.GetText(LangKey.KeyboardKey);

                        Int32 modifyKey = 0;
                        // Only the low byte of Data[0] is scanned, and the bits are tested from 0
                        // upward, so left-hand modifiers (bits 0 to 3) are listed before
                        // right-hand ones (bits 4 to 7).
                        int modifyTemp = keyParam.Data[0];
                        string name="";
                        for (Int32 i = 0; i < 8; ++i)
                        {
                            // Each shifted bit is masked to 0 or 1 and compared with eWhere.On. If
                            // On is 1, Data[0] = 0x05 lists bits 0 and 2: left Control, then left
                            // Alt.
                            if ((1 & (Int16)(modifyTemp >> i)) == (int)eWhere.On)
                            {
                                switch (i)
                                {
                                    case 0:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_CONTROL_LEFT;
                                        break;
                                    case 1:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_SHIFT_LEFT;
                                        break;
                                    case 2:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_ALT_LEFT;
                                        break;
                                    case 3:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_WIN_LEFT;
                                        break;
                                    case 4:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_CONTROL_RIGHT;
                                        break;
                                    case 5:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_SHIFT_RIGHT;
                                        break;
                                    case 6:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_ALT_RIGHT;
                                        break;
                                    case 7:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_WIN_RIGHT;
                                        break;
                                }
                                // The first modifier is written without a separator, and each
                                // later one is prefixed with " + ".
                                if(name=="")
                                {
                                    // The virtual-key value is cast to byte before lookup, since
                                    // GetKeyString is called with a byte.
                                    name=$"{KeysOperator.GetKeyString((byte)modifyKey)}";

                                }
                                else
                                {
                                    name +=" + "+$"{KeysOperator.GetKeyString((byte)modifyKey)}";
                                }
                            }
                        }
                        // buildFromModifierBits is only set when Data[0] is nonzero, so name
                        // already starts with a modifier and the " + " joins onto it. A 0 key code
                        // is left out.
                        if(keyParam.Data[1]!=0)
                        {
                         name += " + " + $"{KeysOperator.GetKeyString(keyParam.Data[1])}";

                        }
                        // The second key is appended the same way, and a 0 code is skipped.
                        if (keyParam.Data[2] != 0)
                        {
                    name += " + " + $"{KeysOperator.GetKeyString(keyParam.Data[2])}";

                        }
                        // This replaces any shortcut or lookup text set earlier in this case.
                        Context = name;
                    }

                    break;
                case FunctionIndex.PowerKeys:
                    // Power keys always go through the shortcut-name lookup, whatever the Data
                    // bytes hold.
                    this.Description = Language.GetText(LangKey.PowerKeys);
                    this.Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
                    break;
                case FunctionIndex.TurboKey:
                    // Description stays TurboKey only when there are no modifiers and the key text
                    // is not empty; every other path replaces it with shortcutkeys or KeyboardKey.
                    this.Description = Language.GetText(LangKey.TurboKey);
                    bool buildFromModifiers = false;
                    if (keyParam.Data[0] == 0)
                    {
                        // With no modifiers, only Data[1] is shown. Unlike CombineKey, Data[2] is
                        // not added and no shortcut name is tried.
                        this.Context = $"{KeysOperator.GetKeyString(keyParam.Data[1])}";
                        if (this.Context == "")
                        {
                            buildFromModifiers = true;
                        }
                    }
                    else
                    {
                        // Same rule as CombineKey: a named shortcut is used when a main key
                        // exists, and an empty or "NULL" name falls through to the modifier
                        // spelling.
                        if (keyParam.Data[1] != 0)
                        {
                            this.Description = Language.GetText(LangKey.shortcutkeys);
                            this.Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
                            if (this.Context == "" || this.Context == "NULL")
                            {
                                buildFromModifiers = true;
                                this.Description = Language.GetText(LangKey.KeyboardKey);
                            }
                        }
                        else
                        {
                            buildFromModifiers = true;
                        }
                    }
                    if (buildFromModifiers)
                    {
                        // The modifier spelling below follows the same bit order and joining rules
                        // as in CombineKey.
                        this.Description = Language.GetText(LangKey.KeyboardKey);

                        Int32 modifyKey = 0;
                        int modifyTemp = keyParam.Data[0];
                        string name = "";
                        // Bits 0 to 7 map to left Control, Shift, Alt and Win, then right Control,
                        // Shift, Alt and Win, in that order.
                        for (Int32 i = 0; i < 8; ++i)
                        {
                            if ((1 & (Int16)(modifyTemp >> i)) == (int)eWhere.On)
                            {
                                switch (i)
                                {
                                    case 0:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_CONTROL_LEFT;
                                        break;
                                    case 1:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_SHIFT_LEFT;
                                        break;
                                    case 2:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_ALT_LEFT;
                                        break;
                                    case 3:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_WIN_LEFT;
                                        break;
                                    case 4:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_CONTROL_RIGHT;
                                        break;
                                    case 5:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_SHIFT_RIGHT;
                                        break;
                                    case 6:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_ALT_RIGHT;
                                        break;
                                    case 7:
                                        modifyKey = (Int32)KeysOperator.pKeysVK.pVK_WIN_RIGHT;
                                        break;
                                }
                                if (name == "")
                                {
                                    name = $"{KeysOperator.GetKeyString((byte)modifyKey)}";

                                }
                                else
                                {
                                    name += " + " + $"{KeysOperator.GetKeyString((byte)modifyKey)}";
                                }
                            }
                        }
                        // Data[1] and then Data[2] are appended after the modifiers, and zero
                        // codes are skipped.
                        if (keyParam.Data[1] != 0)
                        {
                            name += " + " + $"{KeysOperator.GetKeyString(keyParam.Data[1])}";

                        }
                        if (keyParam.Data[2] != 0)
                        {
                            name += " + " + $"{KeysOperator.GetKeyString(keyParam.Data[2])}";

                        }
                        // Assigned through the property, replacing any shortcut text set above in
                        // this case.
                        Context = name;
                    }
                    break;
                case FunctionIndex.MediaKeys:
                    this.Description = Language.GetText(LangKey.MediaKeys);
                    // mediaUsage joins Data[0] as the high byte and Data[1] as the low byte. For
                    // example, 0x02 and 0x21 give 0x221, the only value sent to the shortcut-name
                    // lookup. Any code not listed shows Off.
                    int mediaUsage = (keyParam.Data[0] << 8) | keyParam.Data[1];
                    // The checks run in order and the first match wins. Both 0xB7 and 0x226 show
                    // the Stop text, and only 0x221 also changes Description to shortcutkeys.
                    if (0x221 == mediaUsage)
                    {
                        Description = Language.GetText(LangKey.shortcutkeys);
                        this.Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);

                    }
                    else if (0x194 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.MyComputer);
                    }
                    else if (0x223 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.Homepage);
                    }
                    else if (0x18A == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.Email);
                    }
                    else if (0x192 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.Calculator);
                    }
                    else if (0xE9 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.VolumeUp);
                    }
                    else if (0xEA == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.VolumeDown);
                    }
                    else if (0xE2 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.Mute);
                    }
                    else if (0xCD == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.PlayPause);
                    }
                    else if (0xB7 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.Stop);
                    }
                    else if (0xB6 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.PreviousTrack);
                    }
                    else if (0xB5 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.NextTrack);
                    }
                    else if (0x6F == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.ScreenBrightnessUp);
                    }
                    else if (0x70 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.ScreenBrightnessDown);
                    }
                    else if (0xFF01 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.LinkLock);
                    }
                    else if (0xFF02 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.Notification);
                    }
                    else if (0xFF03 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.OpenWebsite);
                    }
                    else if (0x226 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.Stop);
                    }
                    else if (0x183 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.MediaPlayer);
                    }
                    else if (0x29F == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.ShowAllWindows);
                    }
                    else if (0x2A2 == mediaUsage)
                    {
                        this.Context = Language.GetText(LangKey.ShowAllApplications);
                    }
                    else
                    {
                        // Any unlisted code, including 0, shows the Off text under the MediaKeys
                        // category.
                        this.Context = Language.GetText(LangKey.Off);
                    }
                    break;
                case FunctionIndex.VendorKey:
                    // Both pen codes show the same tablet-pen label.
                    if (keyParam.Data[0] == (byte)eCustomVendorKey.USB_PEN || keyParam.Data[0] == (byte)eCustomVendorKey.NEW_USB_PEN)
                    {
                        this.Description = Language.GetText(LangKey.DigitizerFunctions);
                        this.Context = Language.GetText(LangKey.TabletPen);
                    }
                    else if (keyParam.Data[0] == 0xa3)
                    {
                        // Codes 0xa3, 0xa4 and 0xa5 each map to their own app-launch label, all
                        // under the same special-key category.
                        this.Description = Language.GetText(LangKey.CosmosSpecialKey);
                        this.Context = Language.GetText(LangKey.OpenPhotoshop);

                    }
                    else if (keyParam.Data[0] == 0xa4)
                    {
                        this.Description = Language.GetText(LangKey.CosmosSpecialKey);
                        this.Context = Language.GetText(LangKey.OpenPremiere);

                    }
                    else if (keyParam.Data[0] == 0xa5)
                    {
                        this.Description = Language.GetText(LangKey.CosmosSpecialKey);
                        this.Context = Language.GetText(LangKey.OpenAfterEffects);

                    }
                    else
                    {
                        // Any other vendor byte shows Off under the digitizer category.
                        this.Description = Language.GetText(LangKey.DigitizerFunctions);
                        this.Context = Language.GetText(LangKey.Off);
                    }
                    break;
                case FunctionIndex.MacroType1:
                    // The macro number joins Data[1] as the high byte and Data[2] as the low byte;
                    // Data[0] is not read. Example: 0x01 and 0x02 give 258, shown as "(…:258)"
                    // after the macro label.
                    int macroIndex1 = (keyParam.Data[1] << 8) | keyParam.Data[2];
                    this.Description = $"{Language.GetText(LangKey.macro)}({Language.GetText(LangKey.pMacroIndex)}:{macroIndex1})";
                    // Every macro type shows the stored binding name as its detail.
                    this.Context = keyParam.Name;
                    break;
                case FunctionIndex.MacroType2:
                    // Types 2 to 4 differ only in the mode label inside the parentheses; none of
                    // them shows an index.
                    this.Description = $"{Language.GetText(LangKey.macro)}({Language.GetText(LangKey.pMarcoCircle)})";
                    this.Context = keyParam.Name;
                    break;
                case FunctionIndex.MacroType3:
                    this.Description = $"{Language.GetText(LangKey.macro)}({Language.GetText(LangKey.pMarcoSwitch)})";
                    this.Context = keyParam.Name;
                    break;
                case FunctionIndex.MacroType4:
                    this.Description = $"{Language.GetText(LangKey.macro)}({Language.GetText(LangKey.pMarcoPress)})";
                    this.Context = keyParam.Name;
                    break;
                case FunctionIndex.DpiStageUp:
                case FunctionIndex.DpiStageDown:
                case FunctionIndex.DpiStageN:
                case FunctionIndex.DpiStageCycleUp:
                case FunctionIndex.DpiStageCycleDown:
                    // The DPI stage functions set only the category, so Context keeps the "" set
                    // by the caller.
                    this.Description = Language.GetText(LangKey.DpiProfileSwitch);
                    break;
                case FunctionIndex.DpiOTF1:
                case FunctionIndex.DpiOTF2:
                    // The on-the-fly DPI functions also set only the category.
                    this.Description = Language.GetText(LangKey.DpiFuntion);
                    break;
                case FunctionIndex.ProfileUp:
                    this.Description = Language.GetText(LangKey.ProfileSwitch);
                    this.Context = Language.GetText(LangKey.Next);
                    break;
                case FunctionIndex.ProfileDown:
                    this.Description = Language.GetText(LangKey.ProfileSwitch);
                    this.Context = Language.GetText(LangKey.Last);
                    break;
                case FunctionIndex.ProfileN:
                    this.Description = Language.GetText(LangKey.ProfileSwitch);
                    // Wraps the stored profile name in double quotes after a localized prefix.
                    this.Context = $"{Language.GetText(LangKey.ProfileNament)}\"{keyParam.Name}\"";
                    break;
                case FunctionIndex.ProfileCycleUp:
                    this.Description = Language.GetText(LangKey.ProfileSwitch);
                    this.Context = Language.GetText(LangKey.CycleUp);
                    break;
                case FunctionIndex.ProfileCycleDown:
                    this.Description = Language.GetText(LangKey.ProfileSwitch);
                    this.Context = Language.GetText(LangKey.CycleDown);
                    break;
                case FunctionIndex.BrightnessUp:
                    // The plain and stage variants of brightness up share the same text, and the
                    // same holds for brightness down below.
                    this.Context = this.Description = Language.GetText(LangKey.Brightness_AllUp);
                    break;
                case FunctionIndex.BrightnessStageUp:
                    this.Context = this.Description = Language.GetText(LangKey.Brightness_AllUp);
                    break;
                case FunctionIndex.BrightnessCycleUp:
                    this.Context = this.Description = Language.GetText(LangKey.Brightness_CycleUp);
                    break;
                case FunctionIndex.BrightnessDown:
                    this.Context = this.Description = Language.GetText(LangKey.Brightness_AllDown);
                    break;
                case FunctionIndex.BrightnessStageDown:
                    this.Context = this.Description = Language.GetText(LangKey.Brightness_AllDown);
                    break;
                case FunctionIndex.BrightnessCycleDown:
                    this.Context = this.Description = Language.GetText(LangKey.Brightness_CycleDown);
                    break;
                case FunctionIndex.LightingMode:
                    this.Description = Language.GetText(LangKey.LightingParameters);
                    // Only the V2 lighting mode byte sets a detail; any other value leaves Context
                    // as it was.
                    if (keyParam.Data[0] == (byte)eLightingMode.LightingModeV2)
                    {
                        this.Context = Language.GetText(LangKey.modelswitchCircle);
                    }
                    break;
                case FunctionIndex.Controller:
                    // A fixed literal, so this category is not translated by Language.GetText.
                    this.Description = "Controller";
                    break;
                case FunctionIndex.Digitizer:
                    this.Context = this.Description = Language.GetText(LangKey.Digitizer);
                    break;
                case FunctionIndex.Program:
                    this.Description = Language.GetText(LangKey.RunningAServer);
                    this.Context = keyParam.Name;
                    break;
                case FunctionIndex.Website:
                    this.Description = Language.GetText(LangKey.OpenTheWeb);
                    // Reads keyParam.Context, not Name as the Program and Text cases do.
                    this.Context = keyParam.Context;
                    break;
                case FunctionIndex.Text:
                    this.Description = Language.GetText(LangKey.TextFunctionSwitch);
                    this.Context = keyParam.Name;
                    break;
                case FunctionIndex.Focus:
                    this.Description = Language.GetText(LangKey.shortcutkeys);
                    this.Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
                    break;
                case FunctionIndex.DialRotation:
                    // Both dial functions share the Wheel category and differ only in the detail
                    // text.
                    this.Description = Language.GetText(LangKey.Wheel);
                    this.Context = Language.GetText(LangKey.DialRotation);
                    break;
                case FunctionIndex.DialButton:
                    this.Description = Language.GetText(LangKey.Wheel);
                    this.Context = Language.GetText(LangKey.DialButton);
                    break;
                case FunctionIndex.BlueToothPair:
                    this.Description = Language.GetText(LangKey.BlueToothPair);
                    // Data[0] is zero-based and shown one-based, with no space after the label: 0
                    // shows "…1". The int addition means 255 shows 256.
                    this.Context = $"{Language.GetText(LangKey.BlueToothPair)}{keyParam.Data[0] + 1}";
                    break;
                case FunctionIndex.WirelessPair:
                    // Only the two listed wireless types set text; any other byte leaves both
                    // Description and Context unchanged.
                    if (keyParam.Data[0] == (byte)WirelessSelectType.Wireless4K)
                    {
                        this.Context = this.Description = Language.GetText(LangKey.Wireless4KPair);
                    }
                    else if (keyParam.Data[0] == (byte)WirelessSelectType.WirelessLow)
                    {
                        this.Context = this.Description = Language.GetText(LangKey.WirelessLowPair);
                    }
                    break;
                case FunctionIndex.SettingReset:
                    this.Context = this.Description = Language.GetText(LangKey.FunctionVerify);
                    break;
                case FunctionIndex.WinMacSwitch:
                    this.Context = this.Description = Language.GetText(LangKey.SystemModeSwitch);
                    break;
                case FunctionIndex.ShowBatteryLevel:
                    this.Context = this.Description = Language.GetText(LangKey.electric);
                    break;
                case FunctionIndex.LockWin:
                    this.Context = this.Description = Language.GetText(LangKey.LockWin);
                    break;
                case FunctionIndex.LightingSpeed:
                    this.Description = Language.GetText(LangKey.LightingParameters);
                    // Context is set only when Data[0] equals the LightingSpeed value and Data[1]
                    // is 0 (speed up) or 1 (speed down); otherwise only the category is set.
                    if (keyParam.Data[0] == (int)eLightingSpeedDirection.LightingSpeed)
                    {
                        if (keyParam.Data[1] == 0)
                        {
                            this.Context = Language.GetText(LangKey.SpeedUp);
                        }
                        else if (1 == keyParam.Data[1])
                        {
                            this.Context = Language.GetText(LangKey.SpeedDown);
                        }
                    }
                    break;
                case FunctionIndex.LightingDirection:
                    this.Description = Language.GetText(LangKey.LightingParameters);
                    // Uses the same guard as the speed case; both 0 and 1 in Data[1] show the same
                    // direction text.
                    if (keyParam.Data[0] == (int)eLightingSpeedDirection.LightingSpeed)
                    {
                        if (keyParam.Data[1] == 0)
                        {
                            this.Context = Language.GetText(LangKey.LightingDirection);
                        }
                        else if (1 == keyParam.Data[1])
                        {
                            this.Context = Language.GetText(LangKey.LightingDirection);
                        }
                    }
                    break;
                case FunctionIndex.LightingModeV2:
                    // Data[0] = 1 selects the lighting-parameters category, and any other value
                    // selects the V2 category.
                    if (1 == keyParam.Data[0])
                    {
                        Description = Language.GetText(LangKey.LightingParameters);
                    }
                    else
                    {
                        Description = Language.GetText(LangKey.LightingModeV2);
                    }
                    // Data[1] picks next/last versus up/down, and Data[2] = 0 picks the first of
                    // each pair. Example: {1, 0, 1} gives LightingParameters and LightingModeLast.
                    if (keyParam.Data[1] == 0)
                    {
                        if (keyParam.Data[2] == 0)
                        {
                            Context = Language.GetText(LangKey.LightingModeNext);
                        }
                        else
                        {
                            Context = Language.GetText(LangKey.LightingModeLast);
                        }
                    }
                    else
                    {
                        if (keyParam.Data[2] == 0)
                        {
                            Context = Language.GetText(LangKey.LightingModeUP);
                        }
                        else
                        {
                            Context = Language.GetText(LangKey.LightingModeDown);
                        }
                    }
                    break;
                case FunctionIndex.BrightnessAdjust:
                    // The category is chosen exactly as in LightingModeV2.
                    if (1 == keyParam.Data[0])
                    {
                        Description = Language.GetText(LangKey.LightingParameters);
                    }
                    else
                    {
                        Description = Language.GetText(LangKey.LightingModeV2);
                    }
                    // Data[1] = 0 makes Data[2] choose between up (0) and down (nonzero); any
                    // nonzero Data[1] shows the cycle text, whatever Data[2] holds.
                    if (keyParam.Data[1] == 0)
                    {
                        if (keyParam.Data[2] == 0)
                        {
                            Context = Language.GetText(LangKey.Brightness_AllUp);
                        }
                        else
                        {
                            Context = Language.GetText(LangKey.Brightness_AllDown);
                        }
                    }
                    else
                    {
                        Context = Language.GetText(LangKey.Brightness_Cycle);
                    }
                    break;
                case FunctionIndex.LightingColorAdjustV2:
                    // The category is chosen exactly as in LightingModeV2.
                    if (1 == keyParam.Data[0])
                    {
                        Description = Language.GetText(LangKey.LightingParameters);
                    }
                    else
                    {
                        Description = Language.GetText(LangKey.LightingModeV2);
                    }
                    // Data[1] = 0 makes Data[2] choose hue add (0) or hue minus; 255 starts the
                    // color cycle; any other nonzero value shows the stop-cycle text.
                    if (keyParam.Data[1] == 0)
                    {
                        if (keyParam.Data[2] == 0)
                        {
                            Context = Language.GetText(LangKey.HueAdd);
                        }
                        else
                        {
                            Context = Language.GetText(LangKey.HueMinus);
                        }
                    }
                    else
                    {
                        if (keyParam.Data[1] == 255)
                        {
                            Context = Language.GetText(LangKey.Colorcycle);
                        }
                        else
                        {
                            Context = Language.GetText(LangKey.Colorcyclestop);
                        }
                    }
                    break;
                case FunctionIndex.HighPerformanceStatus:
                    // Single-purpose functions like this one show the same text as both category
                    // and detail.
                    this.Description = this.Context = Language.GetText(LangKey.HighPerformanceMode);
                    break;
                case FunctionIndex.SnapShot:
                    this.Description = this.Context = Language.GetText(LangKey.SnapShot);
                    break;
                case FunctionIndex.GamingMode:
                    this.Description = this.Context = Language.GetText(LangKey.GamingMode);
                    break;
                case FunctionIndex.PollingRateSwitch:
                    this.Description = this.Context = Language.GetText(LangKey.PollingRateSwitch);
                    break;
                case FunctionIndex.WhiteLed:
                    this.Description = this.Context = Language.GetText(LangKey.WhiteLed);
                    break;
                case FunctionIndex.RandomLed:
                    this.Description = this.Context = Language.GetText(LangKey.RandomLed);
                    break;
                case FunctionIndex.ReportRateChange:
                    this.Description = this.Context = Language.GetText(LangKey.modelswitchV2);
                    break;
                case FunctionIndex.SwitchLayout:
                    // The layout is read from Data[2], not Data[0]. Values 0, 1 and 2 are
                    // labelled, and any other value leaves both fields unchanged.
                    if (keyParam.Data[2] == 0)
                    {
                        this.Description = this.Context = Language.GetText(LangKey.us_Keyboard);
                    }
                    else if (keyParam.Data[2] == 1)
                    {
                        this.Description = this.Context = Language.GetText(LangKey.uk_Keyboard);
                    }
                    else if (keyParam.Data[2] == 2)
                    {
                        this.Description = this.Context = Language.GetText(LangKey.arabic_Keyboard);

                    }
                    break;
                case FunctionIndex.CheckRGB:
                    this.Description = this.Context = Language.GetText(LangKey.CheckRGB);
                    break;
                case FunctionIndex.StripMode:
                    this.Description = this.Context = Language.GetText(LangKey.StripMode);
                    break;
                case FunctionIndex.SwitchParam:
                    // Parameters 1 to 4 get their own text; anything else, including 0, shows
                    // NOFUNCTION in both fields.
                    if (keyParam.Data[0] == 1)
                    {
                        this.Description = this.Context = Language.GetText(LangKey.SwitchParam1);
                    }
                    else if (keyParam.Data[0] == 2)
                    {
                        this.Description = this.Context = Language.GetText(LangKey.SwitchParam2);
                    }
                    else if (keyParam.Data[0] == 3)
                    {
                        this.Description = this.Context = Language.GetText(LangKey.SwitchParam3);
                    }
                    else if (keyParam.Data[0] == 4)
                    {
                        this.Description = this.Context = Language.GetText(LangKey.SwitchParam4);
                    }
                    else
                    {
                        this.Context = this.Description = Language.GetText(LangKey.NOFUNCTION);
                    }
                    break;
                case FunctionIndex.RFTest:
                    this.Description = this.Context = Language.GetText(LangKey.RFTest);
                    break;
                case FunctionIndex.QuickScan:
                    // The LangKey member name is used exactly as it is spelled.
                    this.Description = this.Context = Language.GetText(LangKey.QucikScan);
                    break;
                default:

                    // Also reached for integer FunctionIds that have no enum member, because the
                    // cast above accepts any value.
                    this.Context = this.Description = Language.GetText(LangKey.NOFUNCTION);

                    break;
            }
        }
    }
}
