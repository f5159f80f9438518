/*
 * Lets the user bind a device key button to a key combination, either by pressing a chord on the
 * physical keyboard (source index 0, read from raw input) or by picking one key from a fixed
 * category list (indices 1 to 6). Both paths fill dictCurrentKeys with usage IDs and display
 * names. btnSave_Click packs that dictionary into a combine-key parameter (a modifier bitmask in
 * Data[0] and up to two plain keys in Data[1] and Data[2]) and sends it to _currentDevice.
 * buttonParamBackup keeps the previous setting so btnCancel_Click can restore it, while ReLoad and
 * ShowInputText decode the device's current button back into the dictionary and the text box.
 * Handlers are attached on Loaded and detached on Unloaded, so the page only reacts to input while
 * it is shown.
 */
using BelteTor;
using OEMDriver.Pages.FunctionMenu;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolLibrary;


namespace OEMDriver.Pages.FunctionMenu
{
    public partial class MenuKeyboardQf : MenuBase
    {
        /// <summary>
        /// Usage ID of the last key-down that recording accepted. ParseKeyboardData skips a
        /// key-down whose ID equals it, which ignores auto-repeat while a key is held. Key-up
        /// resets it to 0xFF so the same key counts again when pressed next.
        /// </summary>
        private int preUsageId = 0xFF;//先前按下的按键
        
        /// <summary>
        /// Set to true during a key-down scan when dictKeys already holds a non-modifier key; while
        /// true, only modifier keys can join the chord. Only a key-up of a key found in dictKeys
        /// clears it, and the next key-down scan sets it again if a plain key is still held.
        /// </summary>
        private bool keyExsit ;//暂存无冲突按键弹起后，还存在的按键
       
        /// <summary>
        /// InitPage must run after InitializeComponent because it uses the named controls. The
        /// selection handlers are attached only in Loaded, so the SelectedIndex = 0 set in InitPage
        /// does not reach CmbbKeySource_SelectionChanged.
        /// </summary>
        public MenuKeyboardQf(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();

            this.Loaded += MenuKeyboard_Loaded;
            this.Unloaded += MenuKeyboard_Unloaded;
        }

        #region event & delegate
        /// <summary>
        /// 事件和委托
        /// </summary>
        private void MenuKeyboard_Loaded(object sender, RoutedEventArgs e)
        {
            // Raw input is delivered whether or not the text box has focus, so focusing tbKeyInput
            // here matters: ParseKeyboardData records keys only while it is focused.
            this.PreviewKeyDown += MenuKeyboard_PreviewKeyDown;//屏蔽TAB键操作
            Global.RawInputDataArrived += RawInputDataArrived;//原始数据输入
            tbKeyInput.GotFocus += TbKeyInput_GotFocus;
            tbKeyInput.LostFocus += TbKeyInput_LostFocus;
            tbKeyInput.Focus();
            tbKeyInput.SelectAll();

            cmbbKeySource.SelectionChanged += CmbbKeySource_SelectionChanged;
            cmbbKeys.SelectionChanged += CmbbKeys_SelectionChanged;
        }

        /// <summary>
        /// Removes every handler that Loaded attached, so a page that is out of view gets no raw
        /// input and loading the page again does not subscribe twice.
        /// </summary>
        private void MenuKeyboard_Unloaded(object sender, RoutedEventArgs e)
        {
            this.PreviewKeyDown -= MenuKeyboard_PreviewKeyDown;
            Global.RawInputDataArrived -= RawInputDataArrived;//原始数据输入

            tbKeyInput.GotFocus -= TbKeyInput_GotFocus;
            tbKeyInput.LostFocus -= TbKeyInput_LostFocus;

            cmbbKeySource.SelectionChanged -= CmbbKeySource_SelectionChanged;
            cmbbKeys.SelectionChanged -= CmbbKeys_SelectionChanged;
        }

        private void MenuKeyboard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // When Alt is involved, WPF reports Key.System and puts the real key in SystemKey, so
            // both forms are checked for Tab.
            Key key = (e.Key == Key.System ? e.SystemKey : e.Key);

            if (key == Key.Tab)
            {
                // Stops Tab from moving focus away from tbKeyInput, which would end recording
                // because ParseKeyboardData needs that focus.
                e.Handled = true;
            }
        }
        #endregion

        #region 文本框键盘输入界面显示
        private void TbKeyInput_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void TbKeyInput_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region 键盘选择显示
        /// <summary>
        /// One selectable key: its display text, the usage ID sent to the device, and an optional
        /// modifier usage ID (0 means none). btnSave_Click adds the modifier to dictCurrentKeys
        /// next to usageId, which is how shifted symbols are stored.
        /// </summary>
        struct STRUCT_KEY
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

        /// <summary>
        /// Entry position is what links a list item to its key: CmbbKeySource_SelectionChanged
        /// lists str values in array order, and btnSave_Click reads the same array at
        /// cmbbKeys.SelectedIndex. Reordering a table changes only the list order, but each table
        /// must stay paired with the same mode index in both methods.
        /// </summary>
        private STRUCT_KEY[] Table_FunctionKeys = new STRUCT_KEY[]
        {
            //下标对应usagId
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F1),"F1"),//F1
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F2),"F2"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F3),"F3"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F4),"F4"),//F4
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F5),"F5"),//F5
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F6),"F6"),//F6
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F7),"F7"),//F7
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F8),"F8"),//F8
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F9),"F9"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F10),"F10"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F11),"F11"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_F12),"F12"),//F12
        };

        /// <summary>
        /// Keypad entries for mode 3. Num Lock is also listed in Table_AssistanceKeys under the
        /// same usage ID.
        /// </summary>
        private STRUCT_KEY[] Table_NumberKeys = new STRUCT_KEY[]
        {
            //下标对应usagId
            new STRUCT_KEY(((byte)HidScanKeys.PAD_NUM),"Num Lock"),//数字小键盘
            new STRUCT_KEY(((byte)HidScanKeys.PAD_0),"Num 0"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_1),"Num 1"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_2),"Num 2"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_3),"Num 3"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_4),"Num 4"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_5),"Num 5"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_6),"Num 6"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_7),"Num 7"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_8),"Num 8"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_9),"Num 9"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_SL),"Num /"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_MUL),"Num *"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_SUB),"Num -"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_PLUS),"Num +"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_DEL),"Num ."),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_ENT),"Num Enter"),
        };

        /// <summary>
        /// Navigation and editing keys for mode 4. None of them are modifiers, so each one ends up
        /// in Data[1] on save.
        /// </summary>
        private STRUCT_KEY[] Table_ContrlKeys = new STRUCT_KEY[]
        {
            //下标对应usagId
            new STRUCT_KEY(((byte)HidScanKeys.KEY_UA),"Up"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_DA),"Down"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_LA),"Left"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_RA),"Right"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_PUP),"Page Up"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_PDN),"Page Down"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_BSP),"Backspace"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_TAB),"Tab"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_SPC),"Space"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_RTN),"Enter"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_ESC),"Esc"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_INS),"Insert"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_HOME),"Home"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_DEL),"Delete"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_END),"End"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_PSC),"PrintScreen"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_PSE),"Pause"),
        };

        /// <summary>
        /// Mode 5. Ctrl, Shift, Alt and Windows are modifiers, so btnSave_Click turns them into
        /// bits of Data[0] rather than key codes. For example, picking "Left Ctrl" gives Data[0] =
        /// LeftControl and Data[1] = 0. Only the left Windows usage is offered.
        /// </summary>
        private STRUCT_KEY[] Table_AssistanceKeys = new STRUCT_KEY[]
        {
            //下标对应usagId
            new STRUCT_KEY(((byte)HidScanKeys.KEY_LCTRL),"Left Ctrl"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_RCTRL),"Right Ctrl"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_LSHFT),"Left Shift"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_RSHFT),"Right Shift"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_LALT),"Left Alt"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_RALT),"Right Alt"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_LWIN),"Windows"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_CAP),"Caps Lock"),
            new STRUCT_KEY(((byte)HidScanKeys.PAD_NUM),"Num Lock"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_SLK),"Scroll Lock"),
        };

        /// <summary>
        /// Mode 6. Shifted characters reuse their base key's usage ID with KEY_LSHFT as ctrlCode.
        /// For example, "!" puts KEY_LSHFT and KEY_1 into dictCurrentKeys, and save turns them into
        /// Data[0] = LeftShift and Data[1] = KEY_1.
        /// </summary>
        private STRUCT_KEY[] Table_SymbolKeys = new STRUCT_KEY[]
        {
            //下标对应usagId
            new STRUCT_KEY(((byte)HidScanKeys.KEY_TIL),"`"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_TIL),"~",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_1),"!",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_2),"@",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_3),"#",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_4),"$",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_5),"%",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_6),"^",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_7),"&",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_8),"*",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_9),"(",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_0),")",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_MIS),"-"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_MIS),"_",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_EQU),"=" ),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_EQU),"+",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_OQO),"[" ),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_EQO),"]" ),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_OQO),"{",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_EQO),"}",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_BSL),"\\"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_BSL),"|",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_COL),";"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_COL),":",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_CC),"'"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_CC),"\"",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_CMA),","),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_DOT),"."),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_CMA),"<",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_DOT),">",(byte)(HidScanKeys.KEY_LSHFT)),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_SL),"/"),
            new STRUCT_KEY(((byte)HidScanKeys.KEY_SL),"?",(byte)(HidScanKeys.KEY_LSHFT)),
        };
        /// <summary>
        /// The page starts in recording mode. The text box is read-only because it only displays
        /// the recorded chord, and the key list stays hidden until a list mode is chosen.
        /// </summary>
        private void InitPage()
        {
            tbKeyInput.Visibility = Visibility.Visible;
            tbKeyInput.IsReadOnly = true;
            cmbbKeys.Visibility = Visibility.Hidden;

            cmbbKeySource.DataContext = this;
            // Items are localization key strings paired with their position. Every mode check in
            // this class compares cmbbKeySource.SelectedIndex against these numbers, so the order
            // must not change.
            ObservableCollection<KeyValuePair<string, int>> list = new ObservableCollection<KeyValuePair<string, int>>
            {
                //这里的key和index对应cmbbKeySource.SelectedIndex
                new KeyValuePair<string, int>("LangKey.KeysRecording", 0),
                new KeyValuePair<string, int>("LangKey.LettersNumbers", 1),
                new KeyValuePair<string, int>("LangKey.Function", 2),
                new KeyValuePair<string, int>("LangKey.NumberKeyPad", 3),
                new KeyValuePair<string, int>("LangKey.ControlKey", 4),
                new KeyValuePair<string, int>("LangKey.AssistanceKey", 5),
                new KeyValuePair<string, int>("LangKey.Symbol", 6),
            };
            cmbbKeySource.ItemsSource = list;
            cmbbKeySource.SelectedIndex = 0;
        }

        /// <summary>
        /// Any pick in the key list makes the selection savable. Focus is taken back so the arrow
        /// keys keep moving through the list.
        /// </summary>
        private void CmbbKeys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnSave.IsEnabled = true;
            cmbbKeys.Focus();//先前在combobox按下键盘上下键选择键值，获取新的焦点
        }

        /// <summary>
        /// Switches between recording mode and list modes and rebuilds the key list for the chosen
        /// category.
        /// </summary>
        private void CmbbKeySource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbb = sender as ComboBox;
            int index = cmbb.SelectedIndex;//根据空格按键说明来源

            #region 1、非法下标
            // -1 means nothing is selected, so there is nothing to save.
            if (-1 == index) //默认项
            {
                btnSave.IsEnabled = false;
                tbKeyInput.Focus();
                return;
            }
            #endregion

            #region 2、空格按键记录
            // In recording mode Save is enabled only when dictCurrentKeys already holds keys,
            // either from a recorded chord or from ShowInputText.
            if (0 == index)
            {
                tbKeyInput.Visibility = Visibility.Visible;
                tbKeyInput.Focus();
                cmbbKeys.Visibility = Visibility.Hidden;

                //仅当按键有变化时，才可保存
                if (dictCurrentKeys.Count > 0)
                    btnSave.IsEnabled = true;
                else
                    btnSave.IsEnabled = false;
                return;
            }
            //非记录模式
            tbKeyInput.Visibility = Visibility.Hidden;
            cmbbKeys.Visibility = Visibility.Visible;
            #endregion

            #region 3、非录入键盘
            // The list is built anew on every switch. Mode 1 adds 'A' to 'Z' and then '0' to '9',
            // 36 single-character entries; btnSave_Click converts the chosen text back from its
            // ASCII code.
            List<string> list = new List<string>();
            if (1 == index)
            {
                for (byte i = (byte)'A'; i <= (byte)'Z'; ++i)
                {
                    list.Add(System.Text.Encoding.ASCII.GetString(new byte[] { i }));
                }
                for (byte i = (byte)'0'; i <= (byte)'9'; ++i)
                {
                    list.Add(System.Text.Encoding.ASCII.GetString(new byte[] { i }));
                }
            }
            else if (2 == index)
            {
                foreach (var x in Table_FunctionKeys)
                    list.Add(x.str);
            }
            else if (3 == index)
            {
                foreach (var x in Table_NumberKeys)
                    list.Add(x.str);
            }
            else if (4 == index)
            {
                foreach (var x in Table_ContrlKeys)
                    list.Add(x.str);
            }
            else if (5 == index)
            {
                foreach (var x in Table_AssistanceKeys)
                    list.Add(x.str);
            }
            else if (6 == index)
            {
                foreach (var x in Table_SymbolKeys)
                    list.Add(x.str);
            }
            // Preselecting the first entry means a list mode always has a key chosen, which is why
            // Save is enabled right away.
            cmbbKeys.ItemsSource = list;
            cmbbKeys.SelectedIndex = 0;
            cmbbKeys.Focus();

            btnSave.IsEnabled = true;
            #endregion
        }
        #endregion

        #region button event
        /// <summary>
        /// Builds the new combine-key parameter from dictCurrentKeys and sends it to the device.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)//保存按键数据
        {
            int dictMode = cmbbKeySource.SelectedIndex;

            #region UpDate键值数据
            // In recording mode, dictCurrentKeys was filled by ParseKeyboardData or ShowInputText;
            // if it is empty there is nothing to save.
            if (dictMode == 0)//按键记录，数据经过设备模式和正常模式过滤后，统一保存到dictKeys，并获取当前值保存到dictCurrentKeys
            {
                if (dictCurrentKeys.Count <= 0)
                {
                    //未保存键值
                    btnSave.IsEnabled = false;
                    return;
                }
            }
            else//非按键记录，当前值保存到dictCurrentKeys
            {
                // In list modes the saved combination comes only from the current pick, so any
                // recorded keys are discarded first.
                dictCurrentKeys.Clear();

                #region 1、字母、数字
                if (1 == dictMode)
                {
                    string keys = cmbbKeys.Text;
                    // The first character's ASCII code is the System.Windows.Forms.Keys value for
                    // letters and digits. For example, "A" gives 65, which is Keys.A, and "0"
                    // gives 48, which is Keys.D0.
                    byte code = System.Text.Encoding.ASCII.GetBytes(keys)[0];
                    int usageId = 0;
                    KeysOperator.ASCallToUsageId((System.Windows.Forms.Keys)code, ref usageId, false);
                    dictCurrentKeys.Add(usageId, string.Format("{0}", KeysOperator.GetKeyString((byte)usageId)));
                }
                #endregion
                else
                {
                    int selectIndex = cmbbKeys.SelectedIndex;
                    // Guards against an empty list, where SelectedIndex is -1.
                    if (selectIndex >= 0)
                    {
                        STRUCT_KEY[] table = null;
                        #region 2、非录入键盘
                        if (2 == dictMode)
                        {
                            table = Table_FunctionKeys;
                        }
                        else if (3 == dictMode)
                        {
                            table = Table_NumberKeys;
                        }
                        else if (4 == dictMode)
                        {
                            table = Table_ContrlKeys;
                        }
                        else if (5 == dictMode)
                        {
                            table = Table_AssistanceKeys;
                        }
                        else if (6 == dictMode)
                        {
                            table = Table_SymbolKeys;
                        }
                        #endregion
                        if (table != null)
                        {
                            // Safe to index only because cmbbKeys was filled from this same table
                            // in this same mode.
                            var st_key = table[selectIndex];
                            //键值保存
                            if (st_key.ctrlCode != 0)
                                dictCurrentKeys.Add(st_key.ctrlCode, string.Format("{0}", KeysOperator.GetKeyString((byte)st_key.ctrlCode)));

                            dictCurrentKeys.Add(st_key.usageId, string.Format("{0}", KeysOperator.GetKeyString((byte)st_key.usageId)));
                        }
                    }
                }
            }
            #endregion

            #region 保存键值并同步到设备
            // KeyBtn starts as a copy of the previous backup, so fields not set below carry over.
            // The backup is then overwritten with the device's current button so Cancel can return
            // to it. The two copies must run in this order, or the old backup would be lost before
            // KeyBtn reads it.
            KeyButtonParamBase KeyBtn = new KeyButtonParamBase(_currentDevice);
            KeyBtn.Copy(buttonParamBackup);      //备份上一次的按键设置
            buttonParamBackup.Copy(_currentDevice.CurrentButton);    //记录这一次的按键设置以备恢复

            //清理按键值
            KeyBtn.Data = new byte[5];
            #region 按键数据保存
            int ctrl_code = 0;//组合键 ctrl shift alt win
            string name = "";//录入的按键信息
            int s_count = 0;//统计保存的按键数
            //大小顺序和HIB排序一致
            List<int> codeList = new List<int>();
            // Each modifier usage ID becomes one CtrlCode bit and every other key goes to
            // codeList, while all names are joined with " + ". For example, Left Ctrl, Left Shift
            // and A give ctrl_code = LeftControl | LeftShift and codeList = [A].
            foreach (var item in dictCurrentKeys)
            {
                //保存要上传设备的按键信息
                if (s_count == 0)
                {
                    name = item.Value;
                }
                else
                {
                    name = name + " + " + item.Value;
                }
                if (item.Key == (byte)HidScanKeys.KEY_LCTRL)
                {
                    ctrl_code |= (byte)CtrlCode.LeftControl;
                }
                else if (item.Key == (byte)HidScanKeys.KEY_LSHFT)
                {
                    ctrl_code |= (byte)CtrlCode.LeftShift;
                }
                else if (item.Key == (byte)HidScanKeys.KEY_LALT)
                {
                    ctrl_code |= (byte)CtrlCode.LeftAlt;
                }
                else if (item.Key == (byte)HidScanKeys.KEY_LWIN)
                {
                    ctrl_code |= (byte)CtrlCode.LeftWindow;
                }
                else if (item.Key == (byte)HidScanKeys.KEY_RCTRL)
                {
                    ctrl_code |= (byte)CtrlCode.RightControl;
                }
                else if (item.Key == (byte)HidScanKeys.KEY_RSHFT)
                {
                    ctrl_code |= (byte)CtrlCode.RightShift;
                }
                else if (item.Key == (byte)HidScanKeys.KEY_RALT)
                {
                    ctrl_code |= (byte)CtrlCode.RightAlt;
                }
                else if (item.Key == (byte)HidScanKeys.KEY_RWIN)
                {
                    ctrl_code |= (byte)CtrlCode.RightWindow;
                }
                else
                {
                    codeList.Add(item.Key);
                }
                s_count++;
            }
            KeyBtn.Data[0] = (byte)ctrl_code;//第一个字节
            // Only one or two plain keys are written. Any other count leaves Data[1] and Data[2]
            // at zero; recording normally allows just one plain key.
            if (codeList.Count == 1)
            {
                KeyBtn.Data[1] = (byte)codeList[0];
            }
            else if (codeList.Count == 2)
            {
                KeyBtn.Data[1] = (byte)codeList[0];
                KeyBtn.Data[2] = (byte)codeList[1];
            }
            KeyBtn.Name = name;
            KeyBtn.IsCustom = true;
            KeyBtn.FunctionId = (byte)FunctionIndex.CombineKey;
            #endregion
            // After a successful write, listeners get the new and the old parameter, Save turns
            // off until something changes, and Cancel becomes available.
            if (_currentDevice.SetKeyButtonFunction(KeyBtn, false))
            {
                KeyButtonFunctionChanged(KeyBtn, buttonParamBackup);
                btnSave.IsEnabled = false;
                btnCancel.IsEnabled = true;

            }
            #endregion
        }

        /// <summary>
        /// The current button is copied before the backup is written back, so
        /// KeyButtonFunctionChanged gets the new value and the replaced one in the same order Save
        /// uses. The backup is not updated here, so Cancel is disabled to keep it from being
        /// repeated.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            #region 恢复当前键的无冲突按键设置
            KeyButtonParamBase currentButton = new KeyButtonParamBase(_currentDevice);
            currentButton.Copy(_currentDevice.CurrentButton);
            if (_currentDevice.SetKeyButtonFunction(buttonParamBackup, false))
            {
                KeyButtonFunctionChanged(buttonParamBackup, currentButton);
                btnSave.IsEnabled = true;
                btnCancel.IsEnabled = false;
                ShowInputText(buttonParamBackup);
            }
            #endregion

        }
        #endregion

        #region 供外部调用
        /// <summary>
        /// Reloads the page from _currentDevice.CurrentButton, takes a fresh backup and shows its
        /// keys. Save starts enabled only in a list mode, where an entry is already selected;
        /// Cancel starts disabled because the backup equals what the device holds.
        /// </summary>
        public override void ReLoad()
        {
            if (_currentDevice.CurrentButton != null)
            {
                buttonParamBackup = new KeyButtonParamBase(_currentDevice);
                buttonParamBackup.Copy(_currentDevice.CurrentButton);    //记录这一次的按键设置以备恢复
                ShowInputText(buttonParamBackup);
                btnSave.IsEnabled = cmbbKeySource.SelectedIndex > 0;
            }
            else
            {
                tbKeyInput.Text = "";
            }
            btnCancel.IsEnabled = false;
        }
        #endregion

        #region function
        /// <summary>
        /// dictKeys holds the keys physically down during recording: a key is added on key-down and
        /// removed on key-up. dictCurrentKeys is the combination that Save sends, mapping usage ID
        /// to display name. Dictionary.Add throws on a duplicate key, so each ID can appear once.
        /// </summary>
        public Dictionary<int, string> dictKeys = new Dictionary<int, string>();
        public Dictionary<int, string> dictCurrentKeys = new Dictionary<int, string>();
        /// <summary>
        /// 将组合键键值罗列到数据集中
        /// </summary>
        /// <param name="param"></param>
        private void ShowInputText(KeyButtonParamBase param)
        {
            // Both dictionaries are reset, so after a reload the recording starts from no held
            // keys. Parameters that are not combine keys leave the text empty.
            dictKeys.Clear();
            dictCurrentKeys.Clear();
            if (param.FunctionId == (byte)FunctionIndex.CombineKey)
            {

                // Data[0] is decoded bit by bit. For example, LeftControl | RightShift adds
                // KEY_LCTRL and then KEY_RSHFT.
                byte ctrl_code = param.Data[0];
                if (ctrl_code != 0)
                {
                    int keyCode = 0;
                    // Each set bit of the modifier byte is mapped back to its key. Because Save
                    // mapped KEY_LWIN to LeftWindow, it is decoded back to KEY_LWIN here.
                    if ((ctrl_code & ((byte)CtrlCode.LeftControl)) == ((byte)CtrlCode.LeftControl))
                    {
                        keyCode = (byte)HidScanKeys.KEY_LCTRL;
                        string s_Key = string.Format("{0}", KeysOperator.GetKeyString((byte)keyCode));
                        dictCurrentKeys.Add(keyCode, s_Key);
                    }
                    if ((ctrl_code & ((byte)CtrlCode.LeftShift)) == ((byte)CtrlCode.LeftShift))
                    {
                        keyCode = (byte)HidScanKeys.KEY_LSHFT;
                        string s_Key = string.Format("{0}", KeysOperator.GetKeyString((byte)keyCode));
                        dictCurrentKeys.Add(keyCode, s_Key);
                    }
                    if ((ctrl_code & ((byte)CtrlCode.LeftAlt)) == ((byte)CtrlCode.LeftAlt))
                    {
                        keyCode = (byte)HidScanKeys.KEY_LALT;
                        string s_Key = string.Format("{0}", KeysOperator.GetKeyString((byte)keyCode));
                        dictCurrentKeys.Add(keyCode, s_Key);
                    }
                    if ((ctrl_code & ((byte)CtrlCode.LeftWindow)) == ((byte)CtrlCode.LeftWindow))
                    {
                        keyCode = (byte)HidScanKeys.KEY_LWIN;
                        string s_Key = string.Format("{0}", KeysOperator.GetKeyString((byte)keyCode));
                        dictCurrentKeys.Add(keyCode, s_Key);
                    }
                    if ((ctrl_code & ((byte)CtrlCode.RightControl)) == ((byte)CtrlCode.RightControl))
                    {
                        keyCode = (byte)HidScanKeys.KEY_RCTRL;
                        string s_Key = string.Format("{0}", KeysOperator.GetKeyString((byte)keyCode));
                        dictCurrentKeys.Add(keyCode, s_Key);
                    }
                    if ((ctrl_code & ((byte)CtrlCode.RightShift)) == ((byte)CtrlCode.RightShift))
                    {
                        keyCode = (byte)HidScanKeys.KEY_RSHFT;
                        string s_Key = string.Format("{0}", KeysOperator.GetKeyString((byte)keyCode));
                        dictCurrentKeys.Add(keyCode, s_Key);
                    }
                    if ((ctrl_code & ((byte)CtrlCode.RightAlt)) == ((byte)CtrlCode.RightAlt))
                    {
                        keyCode = (byte)HidScanKeys.KEY_RALT;
                        string s_Key = string.Format("{0}", KeysOperator.GetKeyString((byte)keyCode));
                        dictCurrentKeys.Add(keyCode, s_Key);
                    }
                    if ((ctrl_code & ((byte)CtrlCode.RightWindow)) == ((byte)CtrlCode.RightWindow))
                    {
                        keyCode = (byte)HidScanKeys.KEY_RWIN;
                        string s_Key = string.Format("{0}", KeysOperator.GetKeyString((byte)keyCode));
                        dictCurrentKeys.Add(keyCode, s_Key);
                    }
                }
                #region 单双键
                // Zero marks an empty key slot, matching the zeroed array that btnSave_Click
                // writes.
                if (param.Data[1] != 0)
                {
                    dictCurrentKeys.Add((byte)(param.Data[1]), string.Format("{0}", KeysOperator.GetKeyString((byte)(param.Data[1]))));
                }
                if (param.Data[2] != 0)
                {
                    dictCurrentKeys.Add((byte)(param.Data[2]), string.Format("{0}", KeysOperator.GetKeyString((byte)(param.Data[2]))));
                }
                #endregion
            }
            // Joins the names in dictionary order with " + " to form the text shown in tbKeyInput.
            string str = "";
            int count = 0;
            foreach (var item in dictCurrentKeys)
            {
                if (count == 0)
                {
                    str = item.Value;
                }
                else
                {
                    str = str + " + " + item.Value;
                }
                count++;
            }
            tbKeyInput.Text = str;
        }
        #endregion

        #region 数据处理
        /// <summary>
        /// 原始键数据回调
        /// RAWINPUT包括header,原始鼠标数据，键盘数据和HID数据
        /// INPUTTYPE
        /// RIM_TYPEMOUSE 0
        /// RIM_TYPEKEYBOARD 1
        /// RIM_TYPEHID 2
        /// </summary>
        /// <param name="raw"></param>
        /// <returns></returns>
        public IntPtr RawInputDataArrived(RAWINPUT raw)
        {
            // Only keyboard packets are handled. The E0 flag is passed to both the virtual-key
            // correction and the usage-ID conversion, so extended keys can map to different
            // results than their non-extended counterparts. The return value is always
            // IntPtr.Zero.
            if (raw.header.dwType == (uint)RIDeviceType.Keyboard)
            {
                ushort Flags = raw.keyboard.Flags;
                bool isHotKey = false;
                bool isExtended = (Flags & (ushort)RIKeyboardFlags.KeyE0) != 0;
                int vKey = KeysOperator.VirtualKeyCorrection((int)raw.keyboard.VKey, isExtended, (int)raw.keyboard.MakeCode, ref isHotKey, Flags);//校准虚拟键值 
                int usageId = 0;
                KeysOperator.ASCallToUsageId((System.Windows.Forms.Keys)vKey, ref usageId, isExtended);//转换为usage id
                ParseKeyboardData(vKey, usageId, Flags);
            }
            return IntPtr.Zero;
        }
        #endregion

        #region 键盘数据只能由当前所选的非录入键码任意一键按下,和ctrl ,shift,alt ,win 多键同时按下组合
        /// <summary>
        /// 键盘数据解析，只能由当前按下的非录入键配合(ctrl,shift,alt,win)多键组合，不存在多键组合情况（不处理）
        /// 系统自动键表：
        /// https://learn.microsoft.com/zh-cn/windows/win32/inputdev/about-keyboard-input
        /// 键盘消息起点：
        /// https://learn.microsoft.com/zh-cn/windows/win32/inputdev/keyboard-input-notifications?redirectedfrom=MSDN#keyboard-messages
        /// </summary>
        private void ParseKeyboardData(int correctedVKey, int usageId, ushort flags)
        {
            // Applies one raw key event to the recording. A corrected key of 0x00 or 0xFF is
            // dropped before any state changes.
            if (correctedVKey == 0xFF || correctedVKey == 0x00)
            {
                return;
            }
            int dictMode = cmbbKeySource.SelectedIndex;
            #region 1、当前按键记录
            // Raw input arrives even when the page is not focused, so keys are recorded only in
            // mode 0 while tbKeyInput holds focus.
            if (dictMode == 0 && tbKeyInput.IsFocused)
            {
                // Key-down branch: the Up bit is clear.
                if ((flags & (ushort)RIKeyboardFlags.Up) != 1)
                {
                    //按键冲突处理
                    string keystr = string.Format("{0}", KeysOperator.GetKeyString((byte)usageId));
                    string tmpStr = "";

                    // A repeated key-down of the same key while it is held is ignored.
                    if (preUsageId != usageId)
                    {
                        // On a Dictionary, FirstOrDefault returns a default pair with a null Value
                        // when the key is missing, so a null Value means this key is not already
                        // held.
                        var conflicts = dictKeys.FirstOrDefault(kvp => kvp.Key == usageId);
                        if (conflicts.Value == null)
                        {
                            //只记录第一个录入键和多个ctrl代码,根据记录中的值获取显示
                            preUsageId = usageId;
                            int i = 0;
                            // Looks for a held key that is not a modifier. Finding one sets
                            // keyExsit.
                            foreach (var item in dictKeys)
                            {
                                if (item.Key != (byte)HidScanKeys.KEY_LCTRL && item.Key != (byte)HidScanKeys.KEY_LSHFT && item.Key != (byte)HidScanKeys.KEY_LALT &&
                                    item.Key != (byte)HidScanKeys.KEY_LWIN && item.Key != (byte)HidScanKeys.KEY_RCTRL && item.Key != (byte)HidScanKeys.KEY_RSHFT &&
                                    item.Key != (byte)HidScanKeys.KEY_RALT && item.Key != (byte)HidScanKeys.KEY_RWIN)
                                {
                                    if (i >= 0)
                                    {
                                        keyExsit = true;
                                    }
                                    i++;
                                }
                            }
                            // The first plain key is always accepted; once a plain key is held,
                            // only modifiers are added. For example, holding A and then pressing B
                            // ignores B, but pressing Left Ctrl still adds it.
                            if (!keyExsit)
                            {
                                dictKeys.Add(usageId, keystr);
                            }
                            else
                            {
                                if (usageId == (byte)HidScanKeys.KEY_LCTRL || usageId == (byte)HidScanKeys.KEY_LSHFT || usageId == (byte)HidScanKeys.KEY_LALT ||
                                    usageId == (byte)HidScanKeys.KEY_LWIN || usageId == (byte)HidScanKeys.KEY_RCTRL || usageId == (byte)HidScanKeys.KEY_RSHFT ||
                                    usageId == (byte)HidScanKeys.KEY_RALT || usageId == (byte)HidScanKeys.KEY_RWIN)
                                {
                                    dictKeys.Add(usageId, keystr);
                                }
                            }
                            // dictCurrentKeys is rebuilt from the held keys, so Save sends the
                            // chord as it stood at the last accepted key-down. Key-up never
                            // touches it or the text, so the chord stays shown after all keys are
                            // released.
                            int count = 0;
                            dictCurrentKeys.Clear();

                            //保存当前界面按下的多键键位和当前键值
                            foreach (var item in dictKeys)
                            {
                                if (count == 0)
                                {
                                    tmpStr = item.Value;
                                }
                                else
                                {
                                    tmpStr = tmpStr + " + " + item.Value;
                                }
                                dictCurrentKeys.Add(item.Key, item.Value);
                                count++;
                            }

                            tbKeyInput.Text = tmpStr;
                            btnSave.IsEnabled = true;
                        }
                    }
                }
                //按键弹起
                else if ((flags & (ushort)RIKeyboardFlags.Up) == (ushort)RIKeyboardFlags.Up)
                {
                    var conflicts = dictKeys.FirstOrDefault(kvp => kvp.Key == usageId);
                    if (conflicts.Value != null)
                    {
                        keyExsit = false;
                    }
                    dictKeys.Remove(usageId);
                    preUsageId = 0xFF;
                }
            }
            #endregion
        }
        #endregion
    }
}
