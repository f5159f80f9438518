/*
 * Lets the user bind a key combination to the device's selected button, either by recording keys
 * pressed while the read-only text box has focus or by picking one key from a chosen list.
 * Recording runs from the global raw-input event through RawInputDataArrived into
 * ParseKeyboardData, which tracks held keys in dictKeys and copies the shown combination into
 * dictCurrentKeys. A list pick fills dictCurrentKeys at save time instead. btnSave_Click packs
 * dictCurrentKeys into a combine-key parameter, a modifier bitmask plus up to two usage IDs, and
 * ShowInputText unpacks the same layout for display. buttonParamBackup is set in ReLoad and
 * replaced on each save, and Cancel writes it back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BelteTor;
using System.Windows.Controls;
using ToolLibrary;
using System.Windows.Input;
using System.Linq;
using System.Collections.ObjectModel;

namespace OEMDriver.Pages.FunctionMenu
{
    public partial class MenuKeyboardJm : MenuBase
    {
        /// <summary>
        /// One selectable key: str is the list text, usageId the HID keyboard usage written to the
        /// device, and ctrlCode a modifier usage sent together with it, or 0 for none. The
        /// constructor takes the usage first and the text second.
        /// </summary>
        private struct STRUCT_KEY
        {
            public string str;
            public int usageId;
            public int ctrlCode;
            public STRUCT_KEY(int _code, string _str, int _ctrl = 0)
            {
                this.usageId = _code;
                this.str = _str;
                this.ctrlCode = _ctrl;
            }
        }
        /**********************************************************
         * 常规按键
         * **/
        private STRUCT_KEY[] Table_FunctionKeys = new STRUCT_KEY[] {
            new STRUCT_KEY(0x3A, "F1"),
            new STRUCT_KEY(0x3B, "F2"),
            new STRUCT_KEY(0x3C, "F3"),
            new STRUCT_KEY(0x3D, "F4"),
            new STRUCT_KEY(0x3E, "F5"),
            new STRUCT_KEY(0x3F, "F6"),
            new STRUCT_KEY(0x40, "F7"),
            new STRUCT_KEY(0x41, "F8"),
            new STRUCT_KEY(0x42, "F9"),
            new STRUCT_KEY(0x43, "F10"),
            new STRUCT_KEY(0x44, "F11"),
            new STRUCT_KEY(0x45, "F12")
        };
        /**********************************************************
         * 数字键盘
         * **/
        private STRUCT_KEY[] Table_NumberKeys = new STRUCT_KEY[] {
            new STRUCT_KEY(0x53, "Num Lock"),
            new STRUCT_KEY(0x62, "Num 0"),
            new STRUCT_KEY(0x59, "Num 1"),
            new STRUCT_KEY(0x5A, "Num 2"),
            new STRUCT_KEY(0x5B, "Num 3"),
            new STRUCT_KEY(0x5C, "Num 4"),
            new STRUCT_KEY(0x5D, "Num 5"),
            new STRUCT_KEY(0x5E, "Num 6"),
            new STRUCT_KEY(0x5F, "Num 7"),
            new STRUCT_KEY(0x60, "Num 8"),
            new STRUCT_KEY(0x61, "Num 9"),
            new STRUCT_KEY(0x54, "Num /"),
            new STRUCT_KEY(0x55, "Num *"),
            new STRUCT_KEY(0x56, "Num -"),
            new STRUCT_KEY(0x57, "Num +"),
            new STRUCT_KEY(0x63, "Num ."),
            new STRUCT_KEY(0x58, "Num Enter")
        };
        /**********************************************************
         * 控制键
         * **/
        private STRUCT_KEY[] Table_ContrlKeys = new STRUCT_KEY[] {
            new STRUCT_KEY(0x52, "Up"),
            new STRUCT_KEY(0x51, "Down"),
            new STRUCT_KEY(0x50, "Left"),
            new STRUCT_KEY(0x4F, "Right"),
            new STRUCT_KEY(0x4B, "Page Up"),
            new STRUCT_KEY(0x4E, "Page Down"),
            new STRUCT_KEY(0x2A, "Backspace"),
            new STRUCT_KEY(0x2B, "Tab"),
            new STRUCT_KEY(0x2C, "Space"),
            new STRUCT_KEY(0x28, "Enter"),
            new STRUCT_KEY(0x29, "Esc"),
            new STRUCT_KEY(0x49, "Insert"),
            new STRUCT_KEY(0x4A, "Home"),
            new STRUCT_KEY(0x4C, "Delete"),
            new STRUCT_KEY(0x4D, "End"),
            new STRUCT_KEY(0x46, "PrintScreen"),
            new STRUCT_KEY(0x48, "Pause")
    };
        /**********************************************************
         * 辅助键
         * **/
        private STRUCT_KEY[] Table_AssistanceKeys = new STRUCT_KEY[] {
            new STRUCT_KEY(0xE0, "Left Ctrl"),
            new STRUCT_KEY(0xE4, "Right Ctrl"),
            new STRUCT_KEY(0xE1, "Left Shift"),
            new STRUCT_KEY(0xE5, "Right Shift"),
            new STRUCT_KEY(0xE2, "Left Alt"),
            new STRUCT_KEY(0xE6, "Right Alt"),
            new STRUCT_KEY(0xE3, "Windows"),
            new STRUCT_KEY(0x39, "Caps Lock"),
            new STRUCT_KEY(0x53, "Num Lock"),
            new STRUCT_KEY(0x47, "Scroll Lock")
    };
        /**********************************************************
            * 符号键
            * **/
        private STRUCT_KEY[] Table_SymbolKeys = new STRUCT_KEY[] {
            new STRUCT_KEY(0x35, "`"),
            new STRUCT_KEY(0x35, "~", 0xE1),
            new STRUCT_KEY(0x1E, "!", 0xE1),
            new STRUCT_KEY(0x1F, "@", 0xE1),
            new STRUCT_KEY(0x20, "#", 0xE1),
            new STRUCT_KEY(0x21, "$", 0xE1),
            new STRUCT_KEY(0x22, "%", 0xE1),
            new STRUCT_KEY(0x23, "^", 0xE1),
            new STRUCT_KEY(0x24, "&", 0xE1),
            new STRUCT_KEY(0x25, "*", 0xE1),
            new STRUCT_KEY(0x26, "(", 0xE1),
            new STRUCT_KEY(0x27, ")", 0xE1),

            new STRUCT_KEY(0x2D, "-"),
            new STRUCT_KEY(0x2D, "_", 0xE1),
            new STRUCT_KEY(0x2E, "="),
            new STRUCT_KEY(0x2E, "+", 0xE1),
            new STRUCT_KEY(0x2F, "["),
            new STRUCT_KEY(0x30, "]"),
            new STRUCT_KEY(0x2F, "{", 0xE1),
            new STRUCT_KEY(0x30, "}", 0xE1),
            new STRUCT_KEY(0x31, "\\"),
            new STRUCT_KEY(0x31, "|", 0xE1),
            new STRUCT_KEY(0x33, ";"),
            new STRUCT_KEY(0x33, ":", 0xE1),
            new STRUCT_KEY(0x34, "'"),
            new STRUCT_KEY(0x34, "\"", 0xE1),
            new STRUCT_KEY(0x36, ","),
            new STRUCT_KEY(0x37, "."),
            new STRUCT_KEY(0x36, "<", 0xE1),
            new STRUCT_KEY(0x37, ">", 0xE1),
            new STRUCT_KEY(0x38, "/"),
            new STRUCT_KEY(0x38, "?", 0xE1)
    };
        /// <summary>
        /// Keys currently held down during recording, keyed by usage ID with display names as
        /// values; entries are removed on key-up, so it empties once every key is released.
        /// </summary>
        public Dictionary<int, string> dictKeys = new Dictionary<int, string>();
        /// <summary>
        /// The combination shown in tbKeyInput and written by Save, keyed by usage ID. Unlike
        /// dictKeys it is not trimmed on key-up, so a recorded combination stays after the keys are
        /// released; Save, ShowInputText and each recorded key-down rebuild it.
        /// </summary>
        public Dictionary<int, string> dictCurrentKeys = new Dictionary<int, string>();

        /// <summary>
        /// InitPage runs here, before the SelectionChanged handlers are attached in Loaded, so its
        /// initial SelectedIndex of 0 does not reach cmbbKeySource_SelectionChanged; InitPage sets
        /// the recording layout directly instead.
        /// </summary>
        public MenuKeyboardJm(MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            this.InitializeComponent();
            this.InitParam(mainWindow, device);
            this.InitPage();
            // Handlers are attached on Loaded and detached on Unloaded in pairs, so a page that is
            // loaded again has one subscription each, and the static Global.RawInputDataArrived
            // stops reaching this page once it is unloaded.
            this.Loaded += (_, __) =>
            {
                this.PreviewKeyDown += keyDownHandle;
                Global.RawInputDataArrived += this.RawInputDataArrived;
                this.tbKeyInput.GotFocus += tbKeyInput_GotFocus;
                this.tbKeyInput.LostFocus += tbKeyInput_LostFocus;
                // Recording only accepts keys while tbKeyInput has focus, so it is focused and
                // selected as soon as the page appears.
                this.tbKeyInput.Focus();
                this.tbKeyInput.SelectAll();
                this.cmbbKeySource.SelectionChanged += cmbbKeySource_SelectionChanged;
                this.cmbbKeys.SelectionChanged += cmbbKeys_SelectionChanged;
            };
            this.Unloaded += (_, __) =>
            {
                this.PreviewKeyDown -= keyDownHandle;
                Global.RawInputDataArrived -= this.RawInputDataArrived;
                this.tbKeyInput.GotFocus -= tbKeyInput_GotFocus;
                this.tbKeyInput.LostFocus -= tbKeyInput_LostFocus;
                this.cmbbKeySource.SelectionChanged -= cmbbKeySource_SelectionChanged;
                this.cmbbKeys.SelectionChanged -= cmbbKeys_SelectionChanged;
            };
        }
        /// <summary>
        /// Swallows Tab, including Tab pressed with Alt, which WPF reports as Key.System with the
        /// real key in SystemKey, so it cannot move focus out of tbKeyInput and stop recording.
        /// </summary>
        private void keyDownHandle(object sender, KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.Tab)
                e.Handled = true;
        }
        private void tbKeyInput_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void tbKeyInput_LostFocus(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Starts in recording mode with the text box read-only, so its text comes only from
        /// ShowInputText or ParseKeyboardData. The source list pairs language-key strings with
        /// indexes 0 to 6, which are the cases cmbbKeySource_SelectionChanged and btnSave_Click
        /// switch on.
        /// </summary>
        private void InitPage()
        {
            this.tbKeyInput.Visibility = Visibility.Visible;
            this.tbKeyInput.IsReadOnly = true;
            this.cmbbKeys.Visibility = Visibility.Hidden;
            this.cmbbKeySource.DataContext = this;
            ObservableCollection<KeyValuePair<string, int>> citys = new ObservableCollection<KeyValuePair<string, int>> {
                new KeyValuePair<string, int>("LangKey.KeysRecording",0),
                new KeyValuePair<string, int>("LangKey.LettersNumbers",1),
                new KeyValuePair<string, int>("LangKey.Function",2),
                new KeyValuePair<string, int>("LangKey.NumberKeyPad",3),
                new KeyValuePair<string, int>("LangKey.ControlKey",4),
                new KeyValuePair<string, int>("LangKey.AssistanceKey",5),
                new KeyValuePair<string, int>("LangKey.Symbol",6)
            };
            this.cmbbKeySource.ItemsSource = citys;
            this.cmbbKeySource.SelectedIndex = 0;
        }
        /// <summary>
        /// A pick in the key list always counts as a change, so Save is enabled without comparing
        /// against the button.
        /// </summary>
        private void cmbbKeys_SelectionChanged(object sender, EventArgs e)
        {
            this.btnSave.IsEnabled = true;
            this.cmbbKeys.Focus();
        }
        /**
         * 切换选择的按键类型
         * **/
        private void cmbbKeySource_SelectionChanged(object sender, EventArgs e)
        {
            // -1 means nothing is selected, so there is nothing to save and focus returns to the
            // text box.
            int _idx = (sender as ComboBox).SelectedIndex;
            if (_idx == -1)
            {
                this.btnSave.IsEnabled = false;
                this.tbKeyInput.Focus();
                return;
            };
            if (_idx == 0)
            {
                this.tbKeyInput.Visibility = Visibility.Visible;
                this.tbKeyInput.Focus();
                this.cmbbKeys.Visibility = Visibility.Hidden;
                // Index 0 is recording: Save is enabled only if a combination is already held in
                // dictCurrentKeys, for example from ShowInputText or an earlier recording.
                this.btnSave.IsEnabled = dictCurrentKeys.Count > 0;
                return;
            }
            this.tbKeyInput.Visibility = Visibility.Hidden;
            this.cmbbKeys.Visibility = Visibility.Visible;
            List<string> keysText = new List<string>();
            // Index 1 lists ASCII 65 to 90 and then 48 to 57, that is A to Z followed by 0 to 9;
            // btnSave_Click relies on each entry being a single ASCII character.
            if (_idx == 1)
            {
                for (byte i = 65; i <= 90; i++)
                {
                    byte[] bytes = { i };
                    keysText.Add(System.Text.Encoding.ASCII.GetString(bytes));
                }
                for (byte i = 48; i <= 57; i++)
                {
                    byte[] bytes = { i };
                    keysText.Add(System.Text.Encoding.ASCII.GetString(bytes));
                }
            }
            else if (_idx == 2)
            {
                // Each list below is built in table order, so an item's position in cmbbKeys is
                // its index into the same table in btnSave_Click; reordering one without the other
                // would save a different key.
                foreach (var item in Table_FunctionKeys)
                {
                    keysText.Add(item.str);
                }
            }
            else if (_idx == 3)
            {
                foreach (var item in Table_NumberKeys)
                {
                    keysText.Add(item.str);
                }
            }
            else if (_idx == 4)
            {
                foreach (var item in Table_ContrlKeys)
                {
                    keysText.Add(item.str);
                }
            }
            else if (_idx == 5)
            {
                foreach (var item in Table_AssistanceKeys)
                {
                    keysText.Add(item.str);
                }
            }
            else if (_idx == 6)
            {
                foreach (var item in Table_SymbolKeys)
                {
                    keysText.Add(item.str);
                }
            }
            // The first item is preselected and Save enabled, so switching the source alone is
            // enough to save that source's first key.
            this.cmbbKeys.ItemsSource = keysText;
            this.cmbbKeys.SelectedIndex = 0;
            this.cmbbKeys.Focus();
            this.btnSave.IsEnabled = true;
        }
        /**
         * 保存 touch
         * **/
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The source index decides where the combination comes from: 0 keeps the recorded
            // dictCurrentKeys, and any other value replaces it with the single picked key.
            int _idxType = this.cmbbKeySource.SelectedIndex;
            if (_idxType == 0)
            {
                // An empty recording has nothing to write, so Save is turned off and the device is
                // not touched.
                if (dictCurrentKeys.Count <= 0)
                {
                    this.btnSave.IsEnabled = false;
                    return;
                }
            }
            else
            {
                // Clearing first drops any recorded keys, so only the picked key is packed.
                dictCurrentKeys.Clear();
                if (_idxType == 1)
                {
                    string s = this.cmbbKeys.Text;
                    // The first ASCII byte of the item text is used as a Windows virtual-key code,
                    // which for A to Z and 0 to 9 equals the character code ('A' is 65, '0' is
                    // 48), and is then converted to a usage ID.
                    byte _ascll = System.Text.Encoding.ASCII.GetBytes(s)[0];
                    int _UsageId = 0x00;
                    KeysOperator.ASCallToUsageId((System.Windows.Forms.Keys)_ascll, ref _UsageId, false);

                    dictCurrentKeys.Add(_UsageId, string.Format("{0}", KeysOperator.GetKeyString((byte)_UsageId)));
                }
                else
                {
                    // A negative index means no pick, which leaves dictCurrentKeys empty, so an
                    // all-zero Data and an empty name are written.
                    int _idx = this.cmbbKeys.SelectedIndex;
                    if (_idx >= 0)
                    {
                        STRUCT_KEY[] table = null;
                        if (_idxType == 2) table = Table_FunctionKeys;
                        else if (_idxType == 3) table = Table_NumberKeys;
                        else if (_idxType == 4) table = Table_ContrlKeys;
                        else if (_idxType == 5) table = Table_AssistanceKeys;
                        else if (_idxType == 6) table = Table_SymbolKeys;

                        if (table != null)
                        {
                            var key = table[_idx];
                            // A ctrlCode is added before its key, so for "~" (usage 0x35, ctrlCode
                            // 0xE1) the entries are 0xE1 then 0x35, and the name lists the
                            // modifier first.
                            if (key.ctrlCode != 0x00) dictCurrentKeys.Add(key.ctrlCode, string.Format("{0}", KeysOperator.GetKeyString((byte)key.ctrlCode)));
                            dictCurrentKeys.Add(key.usageId, string.Format("{0}", KeysOperator.GetKeyString((byte)key.usageId)));
                        }
                    }
                }
            }
            /**重新赋值读取前按键**/
            KeyButtonParamBase param = new KeyButtonParamBase(_currentDevice);
            // param starts from the backup, which is the button as ReLoad or the previous save
            // left it. The backup then takes the device's current button, so Cancel restores the
            // state from just before this save.
            param.Copy(this.buttonParamBackup);
            this.buttonParamBackup.Copy(_currentDevice.CurrentButton);


            // Data[0] is a bitmask of modifiers 0xE0 to 0xE7, with bit n standing for 0xE0 + n.
            // Data[1] and Data[2] hold other usage IDs, and the rest stay zero; ShowInputText
            // reads the same layout.
            param.Data = new byte[5];
            int key_code = 0;
            string key_name = "";
            int i = 0;
            List<int> lists = new List<int>();
            foreach (var item in dictCurrentKeys)
            {
                if (i == 0)
                    key_name = item.Value;
                else
                    key_name += " + " + item.Value;

                // Modifier usages become bits and other keys are collected in order; for example
                // 0xE0, 0xE1 and 0x04 give key_code 0x03 and lists [0x04].
                if (item.Key == 0xE0)
                    key_code |= 1 << 0;
                else if (item.Key == 0xE1)
                    key_code |= 1 << 1;
                else if (item.Key == 0xE2)
                    key_code |= 1 << 2;
                else if (item.Key == 0xE3)
                    key_code |= 1 << 3;
                else if (item.Key == 0xE4)
                    key_code |= 1 << 4;
                else if (item.Key == 0xE5)
                    key_code |= 1 << 5;
                else if (item.Key == 0xE6)
                    key_code |= 1 << 6;
                else if (item.Key == 0xE7)
                    key_code |= 1 << 7;
                else
                    lists.Add(item.Key);
                i++;
            }
            param.Data[0] = (byte)key_code;
            // Only one or two ordinary keys are written; with none, or with more than two, Data[1]
            // and Data[2] stay zero.
            if (lists.Count == 1)
            {
                param.Data[1] = (byte)lists[0];
            }
            else if (lists.Count == 2)
            {
                param.Data[1] = (byte)lists[0];
                param.Data[2] = (byte)lists[1];
            }
            // The name joins the display names with " + " in dictionary order, the same way
            // ShowInputText formats the text box.
            param.Name = key_name;
            param.IsCustom = true;
            param.FunctionId = (byte)FunctionIndex.CombineKey;
            // The change event and button states are updated only when the device accepts the
            // parameter; the event gets the new parameter and the backup it replaces.
            if (_currentDevice.SetKeyButtonFunction(param, false))
            {
                KeyButtonFunctionChanged(param, this.buttonParamBackup);
                this.btnSave.IsEnabled = false;
                this.btnCancel.IsEnabled = true;
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // buff captures the button being undone, so listeners get both the restored parameter
            // and the one it replaces.
            KeyButtonParamBase buff = new KeyButtonParamBase(_currentDevice);
            buff.Copy(_currentDevice.CurrentButton);
            //恢复都是临时保存的
            if (_currentDevice.SetKeyButtonFunction(this.buttonParamBackup, false))
            {
                KeyButtonFunctionChanged(this.buttonParamBackup, buff);

                // After a successful undo the text box shows the backup's keys again, and Save is
                // re-enabled so the same selection can be written again.
                this.btnSave.IsEnabled = true;
                this.btnCancel.IsEnabled = false;
                //显示键盘信息
                ShowInputText(this.buttonParamBackup);
            }
        }

        /// <summary>
        /// Makes the backup a copy of the newly selected button, so later saves and Cancel work
        /// relative to it.
        /// </summary>
        public override void ReLoad()
        {
            if (_currentDevice.CurrentButton != null)
            {
                this.buttonParamBackup = new KeyButtonParamBase(_currentDevice);
                this.buttonParamBackup.Copy(_currentDevice.CurrentButton);

                //显示键盘信息
                ShowInputText(this.buttonParamBackup);

                // In recording mode Save stays off until a new key is recorded; a list source
                // already has a pick, so Save is on.
                this.btnSave.IsEnabled = this.cmbbKeySource.SelectedIndex > 0 ? true : false;
            }
            else
                this.tbKeyInput.Text = "";
            // Nothing has been saved from this page for the new button yet, so there is nothing to
            // undo.
            this.btnCancel.IsEnabled = false;
        }
        /**********************************************************
         * 显示键录制的键信息
         * **/
        private void ShowInputText(KeyButtonParamBase param)
        {
            // Both dictionaries are cleared so an old recording or a held key does not mix into
            // the decoded combination; a button without the combine-key function therefore shows
            // empty text.
            this.dictKeys.Clear();
            this.dictCurrentKeys.Clear();
            if (param.FunctionId == (byte)FunctionIndex.CombineKey)
            {
                // Each set bit n of Data[0] maps back to modifier usage 0xE0 + n, in bit order;
                // for example Data {0x02, 0x35, 0, 0, 0} gives 0xE1 and then 0x35.
                var key_ctr = param.Data[0];
                if (key_ctr != 0x00)
                {
                    int key_code = 0x00;
                    if ((key_ctr & 0x01) == 0x01)
                    {
                        key_code = 0xE0;
                        string st = string.Format("{0}", KeysOperator.GetKeyString((byte)key_code));
                        this.dictCurrentKeys.Add(key_code, st);
                    }
                    if ((key_ctr & 0x02) == 0x02)
                    {
                        key_code = 0xE1;
                        string st = string.Format("{0}", KeysOperator.GetKeyString((byte)key_code));
                        this.dictCurrentKeys.Add(key_code, st);
                    }
                    if ((key_ctr & 0x04) == 0x04)
                    {
                        key_code = 0xE2;
                        string st = string.Format("{0}", KeysOperator.GetKeyString((byte)key_code));
                        this.dictCurrentKeys.Add(key_code, st);
                    }
                    if ((key_ctr & 0x08) == 0x08)
                    {
                        key_code = 0xE3;
                        string st = string.Format("{0}", KeysOperator.GetKeyString((byte)key_code));
                        this.dictCurrentKeys.Add(key_code, st);
                    }
                    if ((key_ctr & 0x10) == 0x10)
                    {
                        key_code = 0xE4;
                        string st = string.Format("{0}", KeysOperator.GetKeyString((byte)key_code));
                        this.dictCurrentKeys.Add(key_code, st);
                    }
                    if ((key_ctr & 0x20) == 0x20)
                    {
                        key_code = 0xE5;
                        string st = string.Format("{0}", KeysOperator.GetKeyString((byte)key_code));
                        this.dictCurrentKeys.Add(key_code, st);
                    }
                    if ((key_ctr & 0x40) == 0x40)
                    {
                        key_code = 0xE6;
                        string st = string.Format("{0}", KeysOperator.GetKeyString((byte)key_code));
                        this.dictCurrentKeys.Add(key_code, st);
                    }
                    if ((key_ctr & 0x80) == 0x80)
                    {
                        key_code = 0xE7;
                        string st = string.Format("{0}", KeysOperator.GetKeyString((byte)key_code));
                        this.dictCurrentKeys.Add(key_code, st);
                    }
                }
                // Zero marks an unused key slot, matching the zero-filled array built in
                // btnSave_Click.
                if (param.Data[1] != 0x00)
                {
                    this.dictCurrentKeys.Add(param.Data[1], string.Format("{0}", KeysOperator.GetKeyString(param.Data[1])));
                }
                if (param.Data[2] != 0x00)
                {
                    this.dictCurrentKeys.Add(param.Data[2], string.Format("{0}", KeysOperator.GetKeyString(param.Data[2])));
                }
            }
            /*格式化显示键名*/
            string name = "";
            int i = 0;
            // Uses the same " + " join as btnSave_Click, so the text shown here matches the name
            // written on save.
            foreach (var v in this.dictCurrentKeys)
            {
                if (i == 0)
                    name = v.Value;
                else
                    name += " + " + v.Value;
                i++;
            }
            this.tbKeyInput.Text = name;
        }
        /// <summary>
        /// Usage ID of the last key-down handled while recording; 0xFF means no key is held.
        /// Repeated key-down events sent while a key is held carry the same usage and are skipped
        /// by comparing against it.
        /// </summary>
        private int preUsageId = 0xFF;
        /// <summary>
        /// Handler for the global raw-input event: only keyboard records are processed, and it
        /// always returns IntPtr.Zero.
        /// </summary>
        public IntPtr RawInputDataArrived(RAWINPUT raw)
        {
            //获取键盘数据
            if (raw.header.dwType == (uint)RIDeviceType.Keyboard)
            {
                uint MakeCode = raw.keyboard.MakeCode;
                ushort Flags = raw.keyboard.Flags;
                bool isHotKey = false;
                /**
                 * left ctrl: return {left alt} + left ctrl
                 * right ctrl: unknown
                 * right alt: return {left ctrl} + right alt
                 * **/
                bool isE0E1 = ((Flags & (ushort)RIKeyboardFlags.KeyE0) != 0);
                // KeyE0 marks an extended scan code, which is what separates keys such as right
                // Ctrl from left Ctrl; it feeds both the virtual-key correction and the usage
                // conversion.
                int VirtualKey = KeysOperator.VirtualKeyCorrection((int)raw.keyboard.VKey, isE0E1, (int)MakeCode, ref isHotKey, Flags);
                int UsageId = 0x00;
                KeysOperator.ASCallToUsageId((System.Windows.Forms.Keys)VirtualKey, ref UsageId, isE0E1);
                // The raw flags are passed on so ParseKeyboardData can tell key-down from key-up.
                ParseKeyboardData(VirtualKey, UsageId, Flags);
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// True while dictKeys already holds a non-modifier key; then only modifiers are added,
        /// which keeps a recording to one ordinary key plus modifiers. It persists between events
        /// and is cleared on the key-up of a key in dictKeys.
        /// </summary>
        private bool keyExsit;
        /// <summary>
        /// Records keys only when source index 0 is selected and tbKeyInput has focus; corrected
        /// virtual keys 0 and 0xFF are ignored.
        /// </summary>
        private void ParseKeyboardData(int correctedVKey, int usageId, ushort flags)
        {
            if (correctedVKey == 0xFF || correctedVKey == 0)
                return;
            int _idxType = this.cmbbKeySource.SelectedIndex;
            if (_idxType == 0 && this.tbKeyInput.IsFocused)
            {
                // Bit 0 of the raw keyboard flags is the break bit, set on key-up and clear on
                // key-down.
                if ((flags & 0x01) != 0x01)
                {
                    //KeyDown
                    string _str = string.Format("{0}", KeysOperator.GetKeyString((byte)usageId));
                    string combo = "";
                    // The same usage as the last key-down is auto-repeat of a held key, and a
                    // usage already in dictKeys is already recorded; neither changes the
                    // combination.
                    if (preUsageId != usageId)
                    {
                        var r = dictKeys.FirstOrDefault(kvp => kvp.Key == usageId);
                        if (r.Value == null)
                        {
                            preUsageId = usageId;
                            int nTest = 0;
                            // Any held key that is not one of the eight modifiers shows that an
                            // ordinary key is already recorded.
                            foreach (var item in dictKeys)
                            {
                                if (item.Key != (int)HidScanKeys.KEY_LCTRL &&
                                    item.Key != (int)HidScanKeys.KEY_LSHFT &&
                                    item.Key != (int)HidScanKeys.KEY_LALT &&
                                    item.Key != (int)HidScanKeys.KEY_LWIN &&
                                    item.Key != (int)HidScanKeys.KEY_RCTRL &&
                                    item.Key != (int)HidScanKeys.KEY_RSHFT &&
                                    item.Key != (int)HidScanKeys.KEY_RALT &&
                                    item.Key != (int)HidScanKeys.KEY_RWIN
                                    )
                                {
                                    if (nTest >= 0)
                                        keyExsit = true;
                                }
                                nTest++;
                            }
                            // With no ordinary key held, any key is added; otherwise only a
                            // modifier is. For example, holding Left Ctrl and then A records both,
                            // and pressing B while A is held leaves the combination unchanged.
                            if (!keyExsit)
                            {
                                dictKeys.Add(usageId, _str);
                            }
                            else
                            {
                                if (usageId == (int)HidScanKeys.KEY_LCTRL ||
                                                   usageId == (int)HidScanKeys.KEY_LSHFT ||
                                                   usageId == (int)HidScanKeys.KEY_LALT ||
                                                   usageId == (int)HidScanKeys.KEY_LWIN ||
                                                   usageId == (int)HidScanKeys.KEY_RCTRL ||
                                                   usageId == (int)HidScanKeys.KEY_RSHFT ||
                                                   usageId == (int)HidScanKeys.KEY_RALT ||
                                                   usageId == (int)HidScanKeys.KEY_RWIN
                                                   )
                                {
                                    dictKeys.Add(usageId, _str);
                                }
                            }

                            int i = 0;
                            // dictCurrentKeys is rebuilt from the held keys on every new key-down,
                            // so pressing a key after releasing all the others starts a fresh
                            // combination.
                            dictCurrentKeys.Clear();
                            foreach (var item in dictKeys)
                            {
                                if (i == 0)
                                    combo = item.Value;
                                else
                                    combo += " + " + item.Value;
                                dictCurrentKeys.Add(item.Key, item.Value);
                                i++;
                            }
                            this.tbKeyInput.Text = combo;
                            this.btnSave.IsEnabled = true;
                        }
                    }
                }
                else if ((flags & 0x01) != 0x00)
                {
                    // On key-up, releasing a recorded key clears keyExsit so the next key-down
                    // recomputes it from the keys still held; Remove does nothing for a key that
                    // is not in dictKeys.
                    var r = dictKeys.FirstOrDefault(kvp => kvp.Key == usageId);
                    if (r.Value != null)
                    {
                        keyExsit = false;
                    }
                    dictKeys.Remove(usageId);
                    // Resetting preUsageId lets the same key count again the next time it is
                    // pressed.
                    preUsageId = 0xFF;
                }
            }
        }
    }
}
