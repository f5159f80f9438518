/*
 * Lets the user give the device's current button a single key, a key combination or a repeating
 * (turbo) key, and writes the choice to the device as a five-byte parameter. Keys come from one of
 * two places: a recording mode, where raw keyboard input that arrives while tbKeyInput has focus
 * fills dictKeys and the displayed dictCurrentKeys, or fixed lists chosen through cmbbKeySource
 * and cmbbKeys. btnSave_Click turns dictCurrentKeys into modifier bits plus usage ids and, when
 * turbo is checked, a delay derived from the rate. SetTurboController does the reverse when ReLoad
 * loads a button. buttonParamBackup holds the previous setting, so btnCancel_Click can restore it,
 * and both paths raise KeyButtonFunctionChanged with the new and the old value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BelteTor;
using ToolLibrary;

using Keys = System.Windows.Forms.Keys;

namespace OEMDriver.Pages.FunctionMenu
{
    /// <summary>
    /// MenuKeyboardTg.xaml 的交互逻辑
    /// </summary>
    public partial class  MenuKeyboardTg : MenuBase
    {
        /// <summary>
        /// Turbo rate of the setting last loaded or saved; committing the rate box compares against
        /// it, so Save is enabled only when the typed rate differs.
        /// </summary>
        private double turboPre = 0;
        /// <summary>
        /// Upper bound for the turbo rate; the slider maximum, both text validations and
        /// btnSave_Click clamp to it, with 1 as the lower bound.
        /// </summary>
        private const int maxTurbo = 100;
        /// <summary>
        /// Set by ReLoad for mouse buttons whose KeyId is 10 to 13; while set, CheckTurboIsEnabled
        /// keeps turbo disabled.
        /// </summary>
        private bool isWheel = false;
        /// <summary>
        /// Set by ReLoad for mouse buttons whose KeyId is 16 to 19; it blocks turbo in the same way
        /// as isWheel.
        /// </summary>
        private bool isGustureKey = false;

        /// <summary>
        /// Becomes true during recording once dictKeys already holds two non-modifier keys, so
        /// further plain keys are ignored; it is cleared when a held key is released.
        /// </summary>
        private bool keyExsit = false;
        /// <summary>
        /// Keys currently held down while recording, keyed by usage id with the display name as
        /// value; each entry is removed again on key release.
        /// </summary>
        public Dictionary<int, string> dictKeys = new Dictionary<int, string>();
        /// <summary>
        /// Combination shown in tbKeyInput and written by btnSave_Click, keyed by usage id; unlike
        /// dictKeys it keeps released keys until the next press rebuilds it.
        /// </summary>
        public Dictionary<int, string> dictCurrentKeys = new Dictionary<int, string>();

        public MenuKeyboardTg(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            // InitPage sets cmbbKeySource.SelectedIndex before CmbbKeySource_SelectionChanged is
            // attached in Loaded, so the list-building handler does not run during construction.
            InitPage();
            // Only the mouse handler is attached here; the keyboard, raw input and selection
            // handlers follow the page's Loaded and Unloaded events.
            MouseDown += MenuKeyboard_MouseDown;
            Loaded += MenuKeyboard_Loaded;
            Unloaded += MenuKeyboard_Unloaded;
        }

        /// <summary>
        /// 点击界面空白处，使延时TextBox失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuKeyboard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The rate text is committed only while turbo is checked; Enter in
            // tbTurbo_PreviewTextInput runs the same validation, so the two copies must be changed
            // together.
            if (chkbTurbo.IsChecked == true)
            {
                string tbStr = tbTurbo.Text;
                // Text of one to three digits is rounded and clamped into 1..maxTurbo, and the box
                // is rewritten to match, e.g. "250" becomes 100 and "0" becomes 1.
                if ((tbStr != "") && Regex.IsMatch(tbStr, @"^[0-9]{1,3}$"))
                {
                    // Only up to three digits pass this check, so this parse sees a
                    // whole number from 0 to 999.
                    double value = double.Parse(tbStr);
                    value = Math.Round(value);
                    if (value < 1)
                    {
                        tbTurbo.Text = "1";
                        value = 1;
                    }
                    if (value > maxTurbo)
                    {
                        tbTurbo.Text = maxTurbo.ToString();
                        value = maxTurbo;
                    }
                    sliderTurbo.Value = value;
                    // Save is enabled only if the committed rate differs from turboPre.
                    btnSave.IsEnabled = value == turboPre ? false : true;
                }
                else
                {
                    // Empty or non-numeric text falls back to a rate of 1.
                    tbTurbo.Text = "1";
                    sliderTurbo.Value = 1;
                    btnSave.IsEnabled = 1 == turboPre ? false : true;
                }
                // Moving focus to the slider takes it away from the rate box.
                sliderTurbo.Focus();
            }
        }

        private void MenuKeyboard_Loaded(object sender, RoutedEventArgs e)
        {
            // Every handler attached here is removed in MenuKeyboard_Unloaded; keep the two lists
            // matched, or a page loaded again would run its handlers twice and a page off screen
            // would keep receiving raw keyboard input.
            PreviewKeyDown += MenuKeyboard_PreviewKeyDown;
            Global.RawInputDataArrived += RawInputDataArrived;
            tbKeyInput.GotFocus += TbKeyInput_GotFocus;
            tbKeyInput.LostFocus += TbKeyInput_LostFocus;

            // ParseKeyboardData records keys only while tbKeyInput has focus, so focus goes there
            // as soon as the page is shown.
            tbKeyInput.Focus();
            tbKeyInput.SelectAll();

            cmbbKeySource.SelectionChanged += CmbbKeySource_SelectionChanged;
            cmbbKeys.SelectionChanged += CmbbKeys_SelectionChanged;
        }

        private void MenuKeyboard_Unloaded(object sender, RoutedEventArgs e)
        {
            PreviewKeyDown -= MenuKeyboard_PreviewKeyDown;
            Global.RawInputDataArrived -= RawInputDataArrived;
            tbKeyInput.GotFocus -= TbKeyInput_GotFocus;
            tbKeyInput.LostFocus -= TbKeyInput_LostFocus;

            cmbbKeySource.SelectionChanged -= CmbbKeySource_SelectionChanged;
            cmbbKeys.SelectionChanged -= CmbbKeys_SelectionChanged;
        }

        private void MenuKeyboard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so both
            // Tab and Alt+Tab are caught here.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Tab is swallowed so that it cannot move focus off tbKeyInput, which would stop
            // recording.
            if (key == Key.Tab)
            {
                e.Handled = true;
            }
        }

        private void TbKeyInput_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void TbKeyInput_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void InitPage()
        {
            // Recording mode is the starting state: tbKeyInput is read-only because its text comes
            // only from recorded keys, and the key list stays hidden.
            tbKeyInput.Visibility = Visibility.Visible;
            tbKeyInput.IsReadOnly = true;
            cmbbKeys.Visibility = Visibility.Hidden;
            cmbbKeySource.DataContext = this;
            // The int values match the list positions, and CmbbKeySource_SelectionChanged and
            // btnSave_Click branch on the selected index, so any reordering must be matched in
            // both methods.
            ObservableCollection<KeyValuePair<string, int>> keyList = new ObservableCollection<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("LangKey.KeysRecording", 0),
                new KeyValuePair<string, int>("LangKey.LettersNumbers", 1),
                new KeyValuePair<string, int>("LangKey.Function", 2),
                new KeyValuePair<string, int>("LangKey.NumberKeyPad", 3),
                new KeyValuePair<string, int>("LangKey.ControlKey", 4),
                new KeyValuePair<string, int>("LangKey.AssistanceKey", 5),
                new KeyValuePair<string, int>("LangKey.Symbol", 6),
            };
            cmbbKeySource.ItemsSource = keyList;
            cmbbKeySource.SelectedIndex = 0;

            chkbTurbo.IsChecked = false;
            // Called directly so the unchecked layout and the Save state are applied even if
            // setting IsChecked raised no event; the handler reads only sender, so a null event
            // argument is accepted.
            chkbTurbo_CheckChanged(chkbTurbo, null);
            sliderTurbo.Maximum = maxTurbo;
        }

        private void CmbbKeys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any pick from the key list counts as saveable, so Save is enabled without comparing
            // against the stored setting.
            btnSave.IsEnabled = true;
            cmbbKeys.Focus();
        }

        private void CmbbKeySource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = (sender as ComboBox).SelectedIndex;
            // With no source selected, Save is disabled and focus returns to the recording box.
            if (-1 == index)
            {
                btnSave.IsEnabled = false;
                tbKeyInput.Focus();
                return;
            }
            if (index == 0)
            {
                tbKeyInput.Visibility = Visibility.Visible;
                tbKeyInput.Focus();
                cmbbKeys.Visibility = Visibility.Hidden;

                // Back in recording mode, Save depends on whether a combination is already held in
                // dictCurrentKeys.
                btnSave.IsEnabled = dictCurrentKeys.Count <= 0 ? false : true;
            }
            else
            {
                tbKeyInput.Visibility = Visibility.Hidden;
                cmbbKeys.Visibility = Visibility.Visible;
                List<string> keys = new List<string>();
                // The letter and digit entries are built from ASCII codes, giving A to Z followed
                // by 0 to 9; btnSave_Click relies on each entry being a single ASCII character.
                if (1 == index)
                {
                    // 字母
                    for (byte i = 65; i <= 90; i++)
                    {
                        byte[] bytes = { i };
                        keys.Add(ASCIIEncoding.ASCII.GetString(bytes));
                    }
                    // 数字
                    for (byte i = 48; i <= 57; i++)
                    {
                        byte[] bytes = { i };
                        keys.Add(ASCIIEncoding.ASCII.GetString(bytes));
                    }
                }
                else if (2 == index)
                {
                    // 功能键
                    foreach (var item in Table_FunctionKeys)
                    {
                        keys.Add(item.str);
                    }
                }
                else if (3 == index)
                {
                    // 数字键盘
                    foreach (var item in Table_NumberKeys)
                    {
                        keys.Add(item.str);
                    }
                }
                else if (4 == index)
                {
                    // 控制键盘
                    foreach (var item in Table_ContrlKeys)
                    {
                        keys.Add(item.str);
                    }
                }
                else if (5 == index)
                {
                    // 辅助键
                    foreach (var item in Table_AssistanceKeys)
                    {
                        keys.Add(item.str);
                    }
                }
                else if (6 == index)
                {
                    // 符号
                    foreach (var item in Table_SymbolKeys)
                    {
                        keys.Add(item.str);
                    }
                }
                // Items keep the order of their source table, so in btnSave_Click
                // cmbbKeys.SelectedIndex indexes that same table; the letters and digits list is
                // read back through cmbbKeys.Text instead.
                cmbbKeys.ItemsSource = keys;
                cmbbKeys.SelectedIndex = 0;
                cmbbKeys.Focus();

                btnSave.IsEnabled = true;
            }

            // Turbo availability is checked again against dictCurrentKeys and the wheel and
            // gesture flags after every source change.
            CheckTurboIsEnabled();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int kbSrcIndex = cmbbKeySource.SelectedIndex;
            // In recording mode the combination already recorded in dictCurrentKeys is saved as it
            // is; if nothing is recorded, Save is disabled and nothing is written.
            if (kbSrcIndex == 0)
            {
                if (dictCurrentKeys.Count <= 0)
                {
                    btnSave.IsEnabled = false;
                    return;
                }
            }
            else
            {
                // 组合键
                dictCurrentKeys.Clear();
                // In list modes dictCurrentKeys is cleared and refilled from the chosen entry, so
                // the chosen entry replaces any recorded combination.
                if (1 == kbSrcIndex)
                {
                    string key = cmbbKeys.Text;
                    // For letters and digits the ASCII code equals the Windows virtual-key code,
                    // so the first byte is cast to Keys and converted to a usage id; for example
                    // "A" gives virtual key 0x41.
                    byte[] asciiBytes = ASCIIEncoding.ASCII.GetBytes(key);
                    int outUsageId = 0;
                    KeysOperator.ASCallToUsageId((Keys)asciiBytes[0], ref outUsageId, false);
                    dictCurrentKeys.Add(outUsageId, String.Format("{0}", KeysOperator.GetKeyString((byte)(outUsageId))));
                }
                else 
                {
                    // Only a non-negative selection is used; with -1, dictCurrentKeys stays empty
                    // and the save below writes no keys.
                    int seconedIndex = cmbbKeys.SelectedIndex;
                    if (seconedIndex >= 0)
                    {
                        STRUCT_KEY[] keyTable = null;
                        if (2 == kbSrcIndex)
                        {
                            keyTable = Table_FunctionKeys;
                        }
                        else if (3 == kbSrcIndex)
                        {
                            keyTable = Table_NumberKeys;
                        }
                        else if (4 == kbSrcIndex)
                        {
                            keyTable = Table_ContrlKeys;
                        }
                        else if (5 == kbSrcIndex)
                        {
                            keyTable = Table_AssistanceKeys;
                        }
                        else if (6 == kbSrcIndex)
                        {
                            keyTable = Table_SymbolKeys;
                        }
                        if (keyTable != null)
                        {
                            STRUCT_KEY curKey = keyTable[seconedIndex];
                            // Entries that carry a ctrlCode add that modifier first. For example,
                            // "!" stores 0xE1 and 0x1E, which the loop below turns into Data[0] =
                            // 0x02 and Data[1] = 0x1E.
                            if (curKey.ctrlCode != 0)
                            {
                                dictCurrentKeys.Add(curKey.ctrlCode, String.Format("{0}", KeysOperator.GetKeyString((byte)(curKey.ctrlCode))));
                            }
                            dictCurrentKeys.Add(curKey.usageId, String.Format("{0}", KeysOperator.GetKeyString((byte)(curKey.usageId))));
                        }
                    }
                }
                
            }
            // param starts as a copy of the previous backup and then gets a new Data array. The
            // backup is refreshed from the current button before the new setting is written, so it
            // holds the replaced setting for KeyButtonFunctionChanged and btnCancel_Click.
            KeyButtonParamBase param = new KeyButtonParamBase(_currentDevice);
            param.Copy(buttonParamBackup);
            buttonParamBackup.Copy(_currentDevice.CurrentButton);
            // Data layout: byte 0 is a modifier bitmask, and bytes 1 and 2 are key usage ids. With
            // turbo, byte 1 is the key and bytes 2 and 3 hold the repeat delay. Byte 4 stays 0.
            param.Data = new byte[5];
            bool isTurboOn = chkbTurbo.IsChecked == true ? true : false;
            int delayValue = 0;
            string keyStr = "";
            int index = 0;
            List<int> usageIds = new List<int>();
            // Joins the key names with " + " and sorts the keys. Usage ids 0xE0 to 0xE7, the HID
            // modifier keys, each set bit (id - 0xE0) of delayValue, and every other id goes to
            // usageIds. For example, Left Ctrl (0xE0) plus Left Shift (0xE1) plus one letter gives
            // delayValue 0x03 and one usage id.
            foreach (var keyV in dictCurrentKeys)
            {
                if (index == 0)
                {
                    keyStr = keyV.Value;
                }
                else
                {
                    keyStr += " + " + keyV.Value;
                }
                if (keyV.Key == 0xE0)
                {
                    delayValue |= 1 << 0;
                }
                else if (keyV.Key == 0xE1)
                {
                    delayValue |= 1 << 1;
                }
                else if (keyV.Key == 0xE2)
                {
                    delayValue |= 1 << 2;
                }
                else if (keyV.Key == 0xE3)
                {
                    delayValue |= 1 << 3;
                }
                else if (keyV.Key == 0xE4)
                {
                    delayValue |= 1 << 4;
                }
                else if (keyV.Key == 0xE5)
                {
                    delayValue |= 1 << 5;
                }
                else if (keyV.Key == 0xE6)
                {
                    delayValue |= 1 << 6;
                }
                else if (keyV.Key == (0xE7))
                {
                    delayValue |= 1 << 7;
                }
                else
                {
                    usageIds.Add(keyV.Key);
                }
                ++index;
            }
            param.Data[0] = (byte)delayValue;
            // With turbo on, only the first non-modifier key is stored, in byte 1; any second one
            // is dropped.
            if (isTurboOn)
            {
                if (usageIds.Count > 0)
                {
                    param.Data[1] = (byte)usageIds[0];
                }
                double value;
                // Text that does not parse counts as 0 and is then raised to 1 by the clamp below.
                if (!double.TryParse(tbTurbo.Text, out value))
                {
                    value = 0;
                }
                if (value > maxTurbo)
                {
                    value = maxTurbo;
                    tbTurbo.Text = maxTurbo.ToString();
                }
                else if (value < 1)
                {
                    value = 1;
                    tbTurbo.Text = "1";
                }
                sliderTurbo.Value = value;
                // turboPre takes the saved rate, so later edits of the box are compared against
                // it.
                turboPre = value;
                // The rate becomes a delay of 1000 / rate, truncated and stored high byte first.
                // Rate 20 gives 50 (0x00, 0x32), rate 3 gives 333 (0x01, 0x4D) and rate 1 gives
                // 1000 (0x03, 0xE8).
                int delay = (int)(1000 / value);
                param.Data[2] = (byte)(delay >> 8 & 0xFF);
                param.Data[3] = (byte)(delay & 0xFF);
            }
            else
            {
                // Without turbo, one or two plain keys go into bytes 1 and 2; with none, or with
                // more than two, only the modifier byte carries keys.
                if (usageIds.Count != 1)
                {
                    if (usageIds.Count == 2)
                    {
                        param.Data[1] = (byte)usageIds[0];
                        param.Data[2] = (byte)usageIds[1];
                    }
                }
                else
                {
                    param.Data[1] = (byte)usageIds[0];
                }
            }
            // The button is named after the joined key names, and the function id selects whether
            // the device reads Data as the turbo layout or the combination layout.
            param.Name = keyStr;
            param.IsCustom = true;
            param.FunctionId = isTurboOn ? (byte)FunctionIndex.TurboKey : (byte)FunctionIndex.CombineKey;
            // Only when the device accepts the setting is the change announced as (new, previous)
            // and are the Save and Cancel buttons switched.
            if (_currentDevice.SetKeyButtonFunction(param))
            {
                KeyButtonFunctionChanged.Invoke(param, buttonParamBackup);
                btnSave.IsEnabled = false;
                btnCancel.IsEnabled = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // back captures the setting being undone, so the change event can report it as the
            // previous value.
            KeyButtonParamBase back = new KeyButtonParamBase(_currentDevice);
            back.Copy(_currentDevice.CurrentButton);
            // Writes the backup back to the device. On success the controls are reloaded from it
            // through SetTurboController, and Save is enabled again so the undone setting can be
            // reapplied.
            if (_currentDevice.SetKeyButtonFunction(buttonParamBackup))
            {
                KeyButtonFunctionChanged.Invoke(buttonParamBackup, back);
                btnSave.IsEnabled = true;
                btnCancel.IsEnabled = false;

                SetTurboController(buttonParamBackup);
            }
        }

        public void CheckTurboIsEnabled()
        {
            // Usage ids 0xE3 and 0xE7 are the left and right Windows keys; a combination with
            // either of them cannot use turbo, so the box is also unchecked.
            bool isWindows = false;
            foreach (var pair in dictCurrentKeys)
            {
                if (pair.Key == 0xE3 || pair.Key == 0xE7)
                {
                    isWindows = true;
                    break;
                }
            }
            if (isWindows)
            {
                chkbTurbo.IsChecked = false;
            }
            // Turbo also stays unavailable for the wheel and gesture buttons flagged by ReLoad.
            chkbTurbo.IsEnabled = (!isWindows) && (!isWheel) && (!isGustureKey);
        }

        public override void ReLoad()
        {
            // With no current button, only the key text is cleared and the backup is left as it
            // was.
            if(_currentDevice.CurrentButton != null)
            {
                // A new backup is taken each time the page is reloaded, so Cancel restores the
                // setting from load time until a save replaces the backup.
                buttonParamBackup = new KeyButtonParamBase(_currentDevice);
                buttonParamBackup.Copy(_currentDevice.CurrentButton);
                SetTurboController(buttonParamBackup);
                // In recording mode a freshly loaded setting cannot be saved yet; in list modes
                // the current pick can be saved at once.
                btnSave.IsEnabled = cmbbKeySource.SelectedIndex <= 0 ? false : true;

                // The wheel and gesture flags are worked out after SetTurboController has set
                // chkbTurbo.IsEnabled, so the check below can override it; for devices that are
                // not mice, both flags are reset.
                if (_currentDevice.DevType == DeviceType.Mouse)
                {
                    isWheel = (_currentDevice.CurrentButton.KeyId == 10) || (_currentDevice.CurrentButton.KeyId == 11) || (_currentDevice.CurrentButton.KeyId == 12) || (_currentDevice.CurrentButton.KeyId == 13);
                    isGustureKey = (_currentDevice.CurrentButton.KeyId == 16) || (_currentDevice.CurrentButton.KeyId == 18) || (_currentDevice.CurrentButton.KeyId == 17) || (_currentDevice.CurrentButton.KeyId == 19);
                }
                else
                {
                    isWheel = isGustureKey = false;
                }
                if (isWheel || isGustureKey) { chkbTurbo.IsEnabled = false; };
            }
            else
            {
                tbKeyInput.Text = "";
            }
            btnCancel.IsEnabled = false;
        }

        private void SetTurboController(KeyButtonParamBase param)
        {
            // Both dictionaries are cleared, so the loaded setting replaces any recording in
            // progress and any held-key state.
            dictKeys.Clear();
            dictCurrentKeys.Clear();

            // Function id 6 is decoded as a combination, the inverse of the non-turbo branch of
            // btnSave_Click: bits 0 to 7 of byte 0 become usage ids 0xE0 to 0xE7, and nonzero
            // bytes 1 and 2 are plain keys. For example, Data[0] = 0x05 yields 0xE0 and 0xE2.
            if (param.FunctionId == 6)
            {
                byte ctrlValue = param.Data[0];
                if (ctrlValue != 0)
                {
                    int usageId = 0;
                    if ((ctrlValue & (0x01 << 0)) == (0x01 << 0))
                    {
                        usageId = 0xE0;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 1)) == (0x01 << 1))
                    {
                        usageId = 0xE1;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 2)) == (0x01 << 2))
                    {
                        usageId = 0xE2;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 3)) == (0x01 << 3))
                    {
                        usageId = 0xE3;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 4)) == (0x01 << 4))
                    {
                        usageId = 0xE4;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 5)) == (0x01 << 5))
                    {
                        usageId = 0xE5;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 6)) == (0x01 << 6))
                    {
                        usageId = 0xE6;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 7)) == (0x01 << 7))
                    {
                        usageId = 0xE7;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                }
                if (param.Data[1] != 0)
                {
                    dictCurrentKeys.Add(param.Data[1], String.Format("{0}", KeysOperator.GetKeyString((byte)(param.Data[1]))));
                }
                if (param.Data[2] != 0)
                {
                    dictCurrentKeys.Add(param.Data[2], String.Format("{0}", KeysOperator.GetKeyString((byte)(param.Data[2]))));
                }
            }
            else if (param.FunctionId == 11)
            {
                // Function id 11 is decoded as turbo: the same modifier bits plus one key in byte
                // 1, with bytes 2 and 3 read further down as the delay.
                if (param.Data[0] != 0)
                {
                    int usageId = 0;
                    byte ctrlValue = param.Data[0];
                    if ((ctrlValue & (0x01 << 0)) == (0x01 << 0))
                    {
                        usageId = 0xE0;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 1)) == (0x01 << 1))
                    {
                        usageId = 0xE1;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 2)) == (0x01 << 2))
                    {
                        usageId = 0xE2;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 3)) == (0x01 << 3))
                    {
                        usageId = 0xE3;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 4)) == (0x01 << 4))
                    {
                        usageId = 0xE4;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 5)) == (0x01 << 5))
                    {
                        usageId = 0xE5;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 6)) == (0x01 << 6))
                    {
                        usageId = 0xE6;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                    if ((ctrlValue & (0x01 << 7)) == (0x01 << 7))
                    {
                        usageId = 0xE7;
                        string str = string.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        dictCurrentKeys.Add(usageId, str);
                    }
                }
                if (param.Data[1] != 0)
                {
                    dictCurrentKeys.Add(param.Data[1], String.Format("{0}", KeysOperator.GetKeyString((byte)(param.Data[1]))));
                }
            }
            string keyStr = "";
            int index = 0;
            foreach (var keyV in dictCurrentKeys)
            {
                if (index == 0)
                {
                    keyStr = keyV.Value;
                }
                else
                {
                    keyStr += " + " + keyV.Value;
                }
                ++index;
            }
            tbKeyInput.Text = keyStr;
            // Turbo becomes available once a key has been decoded or a list source is selected;
            // ReLoad may still disable it for wheel and gesture buttons.
            chkbTurbo.IsEnabled = (index > 0 || cmbbKeySource.SelectedIndex > 0) ? true : false;
            if (param.FunctionId == 11)
            {
                chkbTurbo.IsChecked = true;
                // Inverse of the save conversion: the delay in bytes 2 and 3, high byte first,
                // becomes 1000 / delay, rounded. For example, 0x01 and 0x4D give 333 and a rate of
                // 3.
                turboPre = Math.Round(1000 / (double)(param.Data[2] << 8 | param.Data[3]));
                tbTurbo.Text = String.Format("{0}", turboPre);
                sliderTurbo.Value = turboPre;
            }
            else
            {
                // Any other setting shows turbo unchecked with a default rate of 20 in the box and
                // the slider; turboPre keeps its previous value.
                chkbTurbo.IsChecked = false;
                tbTurbo.Text = String.Format("{0}", 20);
                sliderTurbo.Value = 20;
            }
        }

        public IntPtr RawInputDataArrived(RAWINPUT raw)
        {
            // Only keyboard raw input is handled, and other device records are ignored;
            // IntPtr.Zero is returned in every case.
            if (raw.header.dwType == RawInput.RIM_TYPEKEYBOARD)
            {
                ushort flags = raw.keyboard.Flags;
                bool isHotKey = false;
                // Flag bit 0x0002 marks an E0-prefixed (extended) scan code and is passed to both
                // conversions below; bit 0x0001, tested in ParseKeyboardData, marks a key release.
                bool isExtended = ((flags & 0x0002) != 0);
                int correctedVKey = KeysOperator.VirtualKeyCorrection(
                    (int)raw.keyboard.VKey,
                    isExtended,
                    (int)raw.keyboard.MakeCode,
                    ref isHotKey,
                    flags);

                int usageId = 0;
                KeysOperator.ASCallToUsageId((Keys)correctedVKey, ref usageId, isExtended);
                ParseKeyboardData(correctedVKey, usageId, flags);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Usage id of the last accepted key press, or 0xFF for none; a repeated key-down with the
        /// same id, as keyboard auto-repeat sends, is ignored.
        /// </summary>
        private int preUsageId = 0xFF;
        private void ParseKeyboardData(int correctedVKey, int usageId, ushort flags)
        {
            // Corrected codes 0 and 0xFF are dropped before any state changes.
            if (correctedVKey == 0xFF || correctedVKey == 0)
            {
                return;
            }

            int kbSrcIndex = cmbbKeySource.SelectedIndex;
            // Keys are recorded only in recording mode and only while tbKeyInput has focus;
            // presses at other times are dropped.
            if (kbSrcIndex == 0)
            {
                // 录制
                if ((tbKeyInput.IsFocused))
                {
                    // 获取按键串
                    if ((flags & 0x0001) == 0)
                    {
                        // 按键按下
                        string keyStr = String.Format("{0}", KeysOperator.GetKeyString((byte)(usageId)));
                        string str = "";
                        // A press is ignored if it repeats the previous press or if the key is
                        // already held in dictKeys.
                        if (preUsageId == usageId)
                        {
                            return;
                        }
                        foreach (KeyValuePair<int, string> kvp in dictKeys)
                        {
                            if (kvp.Key == usageId)
                            {
                                return;
                            }
                        }
                        preUsageId = usageId;
                        // 超过一个则为连发按钮
                        int countWithoutCtrl = 0;
                        // Counts the non-modifier keys already held; finding a second one sets
                        // keyExsit, after which new plain keys are dropped but modifiers are still
                        // added. For example, with A and B held, pressing C adds nothing, while
                        // pressing Ctrl still adds it.
                        foreach (KeyValuePair<int, string> kvp in dictKeys)
                        {
                            if ( (kvp.Key != (0xE0))
                                && (kvp.Key != (0xE1))
                                && (kvp.Key != (0xE2))
                                && (kvp.Key != (0xE3))
                                && (kvp.Key != (0xE4))
                                && (kvp.Key != (0xE5))
                                && (kvp.Key != (0xE6))
                                && (kvp.Key != (0xE7)) )
                            {
                                if (countWithoutCtrl >= 1)
                                {
                                    keyExsit = true;
                                }
                                ++countWithoutCtrl;
                            }
                        }
                        if (!keyExsit)
                        {
                            dictKeys.Add(usageId, keyStr);
                        }
                        else
                        {
                            if (usageId == (0xE0)
                                || (usageId == (0xE1))
                                || (usageId == (0xE2))
                                || (usageId == (0xE3))
                                || (usageId == (0xE4))
                                || (usageId == (0xE5))
                                || (usageId == (0xE6))
                                || (usageId == (0xE7)))
                            {
                                // 录制的过是辅助键，需要显示
                                dictKeys.Add(usageId, keyStr);
                            }
                        }
                        int index = 0;
                        // dictCurrentKeys and the text box are rebuilt from the keys held at this
                        // moment, so the last combination stays displayed after all keys are
                        // released.
                        dictCurrentKeys.Clear();
                        foreach (KeyValuePair<int, string> kvp in dictKeys)
                        {
                            if (index == 0)
                            {
                                str = kvp.Value;
                            }
                            else
                            {
                                str += " + " + kvp.Value;
                            }
                            dictCurrentKeys.Add(kvp.Key, kvp.Value);
                            ++index;
                        }
                        tbKeyInput.Text = str;
                        // Save is enabled on every accepted press, whether or not the result
                        // matches the stored setting.
                        btnSave.IsEnabled = true;
                        // 动态检查连发
                        CheckTurboIsEnabled();
                    }
                    else
                    {
                        // On release, keyExsit is cleared if the key was held, the key leaves
                        // dictKeys, and preUsageId is reset so the same key can be pressed again;
                        // Remove does nothing for a key that was not held.
                        if ((flags & 0x0001) != 0)
                        {
                            foreach (KeyValuePair<int, string> kvp in dictKeys)
                            {
                                if (kvp.Key == usageId)
                                {
                                    keyExsit = false;
                                }
                            }
                            dictKeys.Remove(usageId);
                            preUsageId = 0xFF;
                        }
                    }
                }
            }
        }

        private void tbTurbo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string insertStr = e.Text;
            TextBox textBox = sender as TextBox;
            // Enter commits the rate by the same rules as a click on the page background. Other
            // input is let through only if it is a single digit and the text, with the selection
            // replaced, has at most three digits; for example, typing 5 into "12" gives "125", but
            // typing into "125" with nothing selected is refused.
            string oldStr = textBox.Text;
            if (insertStr == "\r")
            {
                // Enter按键
                if ((oldStr != "") && Regex.IsMatch(oldStr, @"^[0-9]{1,3}$"))
                {
                    double value = double.Parse(oldStr);
                    value = Math.Round(value);
                    if (value < 1)
                    {
                        tbTurbo.Text = "1";
                        value = 1;
                    }
                    if (value > maxTurbo)
                    {
                        tbTurbo.Text = maxTurbo.ToString();
                        value = maxTurbo;
                    }
                    sliderTurbo.Value = value;
                    btnSave.IsEnabled = value == turboPre ? false : true;
                }
                else
                {
                    tbTurbo.Text = "1";
                    sliderTurbo.Value = 1;
                    btnSave.IsEnabled = 1 == turboPre ? false : true;
                }
                sliderTurbo.Focus();
            }
            else
            {
                // 其他按键
                e.Handled = !(Regex.IsMatch(insertStr, @"^[0-9]$")
                    && Regex.IsMatch(oldStr.Remove(textBox.SelectionStart, textBox.SelectionLength)
                                .Insert(textBox.SelectionStart, insertStr), @"^[0-9]{0,3}$"));
            }

        }

        private void sliderTurbo_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the mouse on the slider copies its rounded value into the box and always
            // enables Save, without comparing against turboPre.
            tbTurbo.Text = Math.Round(sliderTurbo.Value).ToString();
            btnSave.IsEnabled = true;
        }

        private void chkbTurbo_CheckChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chkb = sender as CheckBox;
            if (chkb.IsChecked == true)
            {
                // Checking turbo moves the button row down to make room for the turbo controls.
                // Save is then enabled when a combination exists and the button does not already
                // hold function id 11, or when a list source is selected.
                Grid.SetRow(gdButton, 1);
                Grid.SetRowSpan(gdButton, 1);
                gdTurboParam.Visibility = Visibility.Visible;
                btnSave.IsEnabled = (dictCurrentKeys.Count != 0 && _currentDevice.CurrentButton.FunctionId != 11) || cmbbKeySource.SelectedIndex > 0;
            }
            else
            {
                // Unchecking reverses the layout and applies the same Save test against function
                // id 6.
                Grid.SetRow(gdButton, 0);
                Grid.SetRowSpan(gdButton, 1);
                gdTurboParam.Visibility = Visibility.Hidden;
                btnSave.IsEnabled = (dictCurrentKeys.Count != 0 && _currentDevice.CurrentButton.FunctionId != 6) || cmbbKeySource.SelectedIndex > 0;
            }
            btnTip.Visibility = chkb.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Each table fills one cmbbKeys list in order; the first value is a HID keyboard usage id,
        /// which btnSave_Click stores unchanged.
        /// </summary>
        private STRUCT_KEY[] Table_FunctionKeys = new STRUCT_KEY[]{
            new ( 0x3a, "F1" ),
            new ( 0x3b, "F2" ),
            new ( 0x3c, "F3" ),
            new ( 0x3d, "F4" ),
            new ( 0x3e, "F5" ),
            new ( 0x3f, "F6" ),
            new ( 0x40, "F7" ),
            new ( 0x41, "F8" ),
            new ( 0x42, "F9" ),
            new ( 0x43, "F10" ),
            new ( 0x44, "F11" ),
            new ( 0x45, "F12" ),
        };

        /// <summary>
        /// Num Lock also appears in Table_AssistanceKeys with the same usage id.
        /// </summary>
        private STRUCT_KEY[] Table_NumberKeys = new STRUCT_KEY[]{
            new ( 0x53, "Num Lock" ),
            new ( 0x62, "Num 0" ),
            new ( 0x59, "Num 1" ),
            new ( 0x5a, "Num 2" ),
            new ( 0x5b, "Num 3" ),
            new ( 0x5c, "Num 4" ),
            new ( 0x5d, "Num 5" ),
            new ( 0x5e, "Num 6" ),
            new ( 0x5f, "Num 7" ),
            new ( 0x60, "Num 8" ),
            new ( 0x61, "Num 9" ),
            new ( 0x54, "Num /" ),
            new ( 0x55, "Num *" ),
            new ( 0x56, "Num -" ),
            new ( 0x57, "Num +" ),
            new ( 0x63, "Num ." ),
            new ( 0x58, "Num Enter" ),
        };

        private STRUCT_KEY[] Table_ContrlKeys = new STRUCT_KEY[]{
            new ( 0x52, "Up" ),
            new ( 0x51, "Down" ),
            new ( 0x50, "Left" ),
            new ( 0x4f, "Right" ),
            new ( 0x4b, "Page Up" ),
            new ( 0x4e, "Page Down" ),
            new ( 0x2a, "Backspace" ),
            new ( 0x2b, "Tab" ),
            new ( 0x2c, "Space" ),
            new ( 0x28, "Enter" ),
            new ( 0x29, "Esc" ),
            new ( 0x49, "Insert" ),
            new ( 0x4a, "Home" ),
            new ( 0x4c, "Delete" ),
            new ( 0x4d, "End" ),
            new ( 0x46, "PrintScreen" ),
            new ( 0x48, "Pause" ),
        };

        /// <summary>
        /// Modifier entries use ids 0xE0 to 0xE7, so choosing one saves only a bit in byte 0; for
        /// example, Right Ctrl (0xE4) sets bit 4 and leaves the key bytes at 0.
        /// </summary>
        private STRUCT_KEY[] Table_AssistanceKeys = new STRUCT_KEY[]{
            new ( 0xe0, "Left Ctrl" ),
            new ( 0xe4, "Right Ctrl" ),
            new ( 0xe1, "Left Shift" ),
            new ( 0xe5, "Right Shift" ),
            new ( 0xe2, "Left Alt" ),
            new ( 0xe6, "Right Alt" ),
            new ( 0xe3, "Windows" ),
            new ( 0x39, "Caps Lock" ),
            new ( 0x53, "Num Lock" ),
            new ( 0x47, "Scroll Lock" ),
        };

        /// <summary>
        /// Shifted symbols share the usage id of their unshifted key and carry 0xE1 as ctrlCode, so
        /// "~" saves Left Shift plus 0x35, while "`" saves 0x35 alone.
        /// </summary>
        private STRUCT_KEY[] Table_SymbolKeys = new STRUCT_KEY[]{
            new ( 0x35, "`" ),
            new ( 0x35, "~", 0xe1 ),
            new ( 0x1e, "!", 0xe1 ),
            new ( 0x1f, "@", 0xe1 ),
            new ( 0x20, "#", 0xe1 ),
            new ( 0x21, "$", 0xe1 ),
            new ( 0x22, "%", 0xe1 ),
            new ( 0x23, "^", 0xe1 ),
            new ( 0x24, "&", 0xe1 ),
            new ( 0x25, "*", 0xe1 ),
            new ( 0x26, "(", 0xe1 ),
            new ( 0x27, ")", 0xe1 ),
            new ( 0x2d, "-" ),
            new ( 0x2d, "_", 0xe1 ),
            new ( 0x2e, "=" ),
            new ( 0x2e, "+", 0xe1 ),
            new ( 0x2f, "[" ),
            new ( 0x30, "]" ),
            new ( 0x2f, "{", 0xe1 ),
            new ( 0x30, "}", 0xe1 ),
            new ( 0x31, @"\" ),
            new ( 0x31, "|", 0xe1 ),
            new ( 0x33, ";" ),
            new ( 0x33, ":", 0xe1 ),
            new ( 0x34, "'" ),
            new ( 0x34, "\"", 0xe1 ),
            new ( 0x36, "," ),
            new ( 0x37, "." ),
            new ( 0x36, "<", 0xe1 ),
            new ( 0x37, ">", 0xe1 ),
            new ( 0x38, "/" ),
            new ( 0x38, "?", 0xe1 ),
        };

        /// <summary>
        /// One selectable key: its display text, its usage id, and an optional modifier usage id
        /// that is stored before it on save, where 0 means none.
        /// </summary>
        private struct STRUCT_KEY
        {
            public string str;
            public int usageId;
            public int ctrlCode;         // 常为左shift，0xe1
            public STRUCT_KEY(int _code, string _str, int _ctrl = 0)
            {
                usageId = _code;
                str = _str;
                ctrlCode = _ctrl;
            }
        }
    }
}
