/*
 * Edits the device's macros: the left list shows DeviceBase.ObscMacroInfo, which is kept
 * index-parallel with DeviceBase.ObscMacroPkg, and the right list shows the selected macro's steps
 * as MacroData rows. The record button's press and release handlers move Global.RecordState
 * through Stop, Ready and Start. While the state is Start, raw input from RawInputDataArrived is
 * encoded into _recodingData and mirrored as rows in _obscMacroDataRecord; on stop, the checked
 * bytes are parsed back into rows. Each edit records the rows in _macroOperate, calls
 * UpdateMacroData to renumber rows and relink press/release pairs, and then SaveMacro writes one
 * file per macro. Save-to-device stays enabled while the packages differ from the last snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using BelteTor;
using LangLibrary;
using ToolLibrary;
using UiLibrary;
using Microsoft.Win32;

namespace OEMDriver.Pages
{
    /// <summary>
    /// PageMacroJm.xaml 的交互逻辑
    /// </summary>
    public partial class PageMacroJm : PageMacro
    {
        /// <summary>
        /// Builds the page in a fixed order. InitializeComponent must create the named controls
        /// before InitParameters binds them, and InitPage then binds lvMacro to
        /// DeviceBase.ObscMacroInfo and takes the first package snapshot. Loaded and Unloaded are
        /// subscribed here once for the page's life. The other handlers are attached in
        /// PageMacro_Loaded and removed in PageMacro_Unloaded, so they are active only while the
        /// page is shown.
        /// </summary>
        public PageMacroJm(MainWindow mainWindow, DeviceBase device)
            : base()
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitParameters();
            InitPage();

            //Page_Loaded事件已经在父类注册, 所以这里不能在再次注册了.
            //否则Page_Loaded会在第一次进入时候执行两次
            this.Loaded += PageMacro_Loaded;
            this.Unloaded += PageMacro_Unloaded;
            lvMacro.SelectionChanged += lvMacro_SelectionChanged;

            // The record button is driven by its preview press and release rather than Click. The
            // press moves Global.RecordState one step and the release acts on the new state, so
            // one click from Stop ends in Start and one click during Start ends recording.
            // ParseKeyboardData and ParseMouseData call both handlers back to back with null
            // arguments to stop recording from code.
            btnRecord.PreviewMouseLeftButtonDown += this.btnRecord_PreviewMouseLeftButtonDown;
            btnRecord.PreviewMouseLeftButtonUp += this.btnRecord_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// Upper bound on the count that WsDeviceBase.GetValidActionCount returns for the recorded
        /// rows. When that count exceeds 70, ParseKeyboardData and ParseMouseData stop recording
        /// and show the limit message.
        /// </summary>
        override protected int MAX_MACRO_ITEM { get { return 70; } } //最多70条指令
        /// <summary>
        /// Clamp applied when Enter commits a default or inserted delay. The five-digit input
        /// filters already keep typed values at or below it.
        /// </summary>
        override protected int MAX_DELAY_TIME { get { return 99999; } }

        /// <summary>
        /// Holds clones of every package, taken by BackupMacro when the page is built and after
        /// each successful device save. CheckMacroNoChanged compares the live packages against it
        /// byte for byte to decide whether Save-to-device is enabled.
        /// </summary>
        private ObservableCollection<MacroPackage> _macroBackup = new ObservableCollection<MacroPackage>();

        #region private method - Page operate
        /// <summary>
        /// Attaches the per-visit handlers, and every subscription made here has a matching removal
        /// in PageMacro_Unloaded. Calling LanguageChanged right away also clears the macro
        /// selection, so every visit starts with an empty step list.
        /// </summary>
        private void PageMacro_Loaded(object sender, RoutedEventArgs e)
        {
            Global.LanguageChanged += LanguageChanged;
            LanguageChanged();
            MouseDown += PageMacro_MouseDown;
            
            lvMacroData.DragOver += lvMacroData_DragOver;
            lvMacroData.Drop += lvMacroData_Drop;

            lvMacroData.SelectionChanged += lvMacroData_SelectionChanged;

            // ListViewItemEventSetter events are reached through the type name, so they are
            // static. Without the removal on unload they would keep this page alive and fire twice
            // after a revisit. They deliver the row menu buttons, the per-row delay text boxes and
            // the per-row visibility checkboxes.
            ListViewItemEventSetter.ButtonClick += btnMore_Click;
            ListViewItemEventSetter.tbGetFocus += tbDelay_GetFocus;
            ListViewItemEventSetter.tbPreviewTextInput += tbDelay_TextInput;
            ListViewItemEventSetter.tbLostFocus += tbDelay_LostFocus;
            ListViewItemEventSetter.MacroVisbleChanged += MacroVisible_CheckedChanged;

            chkbMouse.Checked += chkbInsertEvent_Checked;
            chkbKeyboard.Checked += chkbInsertEvent_Checked;
            chkbInsertDelay.Checked += chkbInsertEvent_Checked;
            chkbDelayDefalut.Checked += chkbDelayDefalut_Checked;

            // Raw keyboard and mouse input arrives only while this subscription exists. It is
            // needed both for recording and for capturing a key or button to insert.
            Global.RawInputDataArrived += RawInputDataArrived;


            // Resets the shared binding count and then lets every device recount which of its
            // buttons refer to a macro. PageMacro_Unloaded and both delete paths repeat the device
            // pass, so the counts follow edits made here.
            DeviceBase.ClearMacroBindingCount();
            foreach (DeviceBase device in Global.AllDevices)//頻道共用相同宏
            {
                device.CheckMacroFunction();
            }
        }

        /// <summary>
        /// Removes, one for one, every handler that PageMacro_Loaded attached, and then has every
        /// device recheck its macro functions after the page is left.
        /// </summary>
        private void PageMacro_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.LanguageChanged -= LanguageChanged;

            MouseDown -= PageMacro_MouseDown;

            lvMacroData.DragOver -= lvMacroData_DragOver;
            lvMacroData.Drop -= lvMacroData_Drop;
            lvMacroData.SelectionChanged -= lvMacroData_SelectionChanged;

            ListViewItemEventSetter.ButtonClick -= btnMore_Click;
            ListViewItemEventSetter.tbGetFocus -= tbDelay_GetFocus;
            ListViewItemEventSetter.tbPreviewTextInput -= tbDelay_TextInput;
            ListViewItemEventSetter.tbLostFocus -= tbDelay_LostFocus;
            ListViewItemEventSetter.MacroVisbleChanged -= MacroVisible_CheckedChanged;

            chkbMouse.Checked -= chkbInsertEvent_Checked;
            chkbKeyboard.Checked -= chkbInsertEvent_Checked;
            chkbInsertDelay.Checked -= chkbInsertEvent_Checked;
            chkbDelayDefalut.Checked -= chkbDelayDefalut_Checked;

            Global.RawInputDataArrived -= RawInputDataArrived;

            foreach (DeviceBase device in Global.AllDevices)//频道共用相同宏
            {
                device.CheckMacroFunction();
            }
        }

        /// <summary>
        /// A click anywhere on the page commits an emptied delay box. If the default-delay or
        /// insert-delay option is checked and its text box has focus with no text, the text becomes
        /// "10" and focus moves to the option's checkbox, which ends editing in the box.
        /// </summary>
        private void PageMacro_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (true == chkbDelayDefalut.IsChecked)
            {
                if (true == tbDelay.IsFocused)
                {
                    if (tbDelay.Text == "")
                    {
                        tbDelay.Text = "10";
                    }
                    chkbDelayDefalut.Focus();
                }
            }

            if (true == chkbInsertDelay.IsChecked)
            {
                if (true == tbInsertParam.IsFocused)
                {
                    if (tbInsertParam.Text == "")
                    {
                        tbInsertParam.Text = "10";
                    }
                    chkbInsertDelay.Focus();
                }
            }
        }

        /// <summary>
        /// Switches the window between editing and recording. The main window's mask and topmost
        /// state follow isRecording, the page's own mask covers the editor, and the record button's
        /// image and caption resource keys switch between start and stop.
        /// </summary>
        private void SetRecordStatus(bool isRecording)
        {
            ((MainWindow)_mainWnd).ShowUiMask(isRecording);
            ((MainWindow)_mainWnd).SetMainFrameTop(isRecording);

            gridMask.Visibility = isRecording ? Visibility.Visible : Visibility.Hidden;
            btnRecord.SetResourceReference(ImageButton.NormalImageProperty, (isRecording) ? "Theme.Macro.StopRecord" : "Theme.Macro.StartRecord");
            btnRecord.SetResourceReference(ContentProperty, (isRecording) ? "LangKey.StopRecording" : "LangKey.StartRecording");
        }

        /// <summary>
        /// Press half of the record toggle. From Stop it only arms the Ready state. From Start it
        /// stops and runs VerifyMacroKeyData, which rewrites _recodingData and empties
        /// _obscMacroDataRecord, so the release handler rebuilds the rows from the checked bytes. A
        /// press while the state is Ready does nothing.
        /// </summary>
        public override void btnRecord_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (Global.RecordState)
            {
                case Global.RecordStateIndex.Stop:
                    Global.RecordState = Global.RecordStateIndex.Ready;
                    break;
                case Global.RecordStateIndex.Start:
                    Global.RecordState = Global.RecordStateIndex.Stop;
                    VerifyMacroKeyData();
                    break;
                case Global.RecordStateIndex.Ready:
                default:
                    break;
            }
        }

        /// <summary>
        /// Release half of the record toggle, acting on the state the press left behind: Stop
        /// finishes a recording and Ready starts one.
        /// </summary>
        public override void btnRecord_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            switch (Global.RecordState)
            {
                case Global.RecordStateIndex.Stop:
                    SetRecordStatus(false);
                    // When bytes were recorded, the rows are rebuilt from scratch. The link and
                    // keycode dictionaries and the previous mouse-button state are reset first,
                    // because MacroItem2MacroData fills them while converting.
                    if (_recodingData.Count > 0)
                    {
                        _obscMacroDataRecord.Clear();
                        _dictLink.Clear();
                        _dictKeycode.Clear();
                        _preMouseButtonState = 0;

                        int count = _recodingData.Count;
                        // Copies the recorded bytes into a MacroBase sized to fit them, and
                        // parse_macro_data splits them into EventList entries.
                        var macro = new MacroBase(0, (uint)count);
                        for (int i = 0; i < count; i++)
                        {
                            macro.Data[i] = _recodingData[i];
                        }
                        macro.parse_macro_data();

                        int index = 0;
                        // Each event is converted knowing the id of the event after it, or 0 for
                        // the last one. index counts only events that produced a row, so it always
                        // equals that row's position in _obscMacroDataRecord.
                        for (int i = 0; i < macro.EventList.Count; i++)
                        {
                            int next_evtId = 0;
                            if (i + 1 < macro.EventList.Count)
                            {
                                next_evtId = macro.EventList[i + 1].evt_id;
                            }

                            MacroData data = MacroBase.MacroItem2MacroData(macro.EventList[i], next_evtId, _obscMacroDataRecord, index, ref _preMouseButtonState, ref _dictLink, ref _dictKeycode, Global.theme);
                            if (data != null)
                            {
                                _obscMacroDataRecord.Add(data);
                                index++;
                            }
                        }

                        // The recorded rows end up after the rows kept in _macroDatasBackup, so
                        // each pair in _dictLink gets LinkId values shifted by the backup count.
                        // Example: with 3 kept rows, a recorded press at 0 linked to a release at
                        // 1 gets links 4 and 3, which are the final positions of the partners.
                        int backupMacroDatasCount = _macroDatasBackup.Count;
                        foreach (KeyValuePair<int, int> kv in _dictLink)
                        {
                            _obscMacroDataRecord[kv.Key].LinkId = kv.Value + backupMacroDatasCount;
                            _obscMacroDataRecord[kv.Value].LinkId = kv.Key + backupMacroDatasCount;
                        }

                        // With no macro selected, CreateMacro adds a new macro and selects it,
                        // which gives lvMacro.SelectedIndex a valid value for the store below.
                        // Otherwise the kept rows and the new rows are joined and renumbered so
                        // that each ID equals its position.
                        if (lvMacro.SelectedIndex == -1)
                        {
                            ObservableCollection<MacroInfo> collList = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;
                            CreateMacro(collList);
                        }
                        else
                        {
                            _macroDatasBackup.AddRange(_obscMacroDataRecord);
                            _obscMacroDataRecord.Clear();

                            int macroId = 0;
                            foreach (MacroData md in _macroDatasBackup)
                            {
                                md.ID = macroId;
                                _obscMacroDataRecord.Add(md);
                                macroId++;
                            }
                        }

                        // The package and the list each receive their own clone, so edits in the
                        // list reach the package only when SaveMacro writes it back. The working
                        // collection is then emptied for the next recording.
                        DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroData = _obscMacroDataRecord.Clone<ObservableCollection<MacroData>>();
                        lvMacroData.ItemsSource = _obscMacroDataRecord.Clone<ObservableCollection<MacroData>>();
                        SaveMacro();

                        _obscMacroDataRecord.Clear();
                    }
                    else
                    {
                        // Nothing was recorded, so the rows shown before recording are handed back
                        // through RestoreMacroDataBackup.
                        RestoreMacroDataBackup();
                    }
                    break;
                case Global.RecordStateIndex.Ready:
                    // Starts a recording by resetting the byte buffer and the mask of held mouse
                    // buttons.
                    _recodingData.Clear();
                    _mouseButtonState = 0;
                    int dataCnt = lvMacroData.Items.Count;
                    // An empty macro shows the working collection directly, so recorded rows
                    // appear as they arrive. For a non-empty macro, the shown collection itself
                    // becomes the working collection, and its rows are also kept in
                    // _macroDatasBackup. That backup is needed because VerifyMacroKeyData later
                    // empties the working collection, and the stop branch rebuilds it from the
                    // backup plus the new rows.
                    if (dataCnt == 0)
                    {
                        lvMacroData.ItemsSource = _obscMacroDataRecord;
                        _macroDatasBackup.Clear();
                    }
                    else
                    {
                        _obscMacroDataRecord = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
                        BackupMacroData(lvMacroData.ItemsSource as ObservableCollection<MacroData>);
                        lvMacroData.ItemsSource = _obscMacroDataRecord;
                    }

                    SetRecordStatus(true);

                    // In real-time delay mode a modal three-second countdown runs first and is
                    // given the recording hot key id. Global.RecordState is still Ready during the
                    // countdown, so the parse methods ignore any input made then.
                    if (_delayMode.Mode == DelayModeIndex.Realtime)
                    {
                        WndCountdown dlgCountdown = new WndCountdown(_mainWnd, 3, _hotKeyId) 
                        { 
                            ShowInTaskbar = false, Owner = _mainWnd 
                        };
                        dlgCountdown.ShowDialog();
                    }
                    Global.RecordState = Global.RecordStateIndex.Start;
                    break;
                case Global.RecordStateIndex.Start:
                default:
                    break;
            }
        }


        /// <summary>
        /// Sets the starting state of the editor: custom delay mode for recording, keyboard capture
        /// for inserting, and the insert button disabled. _timePre gets a first timestamp, so the
        /// first real-time delay has a base to measure from.
        /// </summary>
        private void InitParameters()
        {
            TimerEx.GetCurrentTime(out _timePre); //記錄宏開始錄製時間

            _delayMode.Mode = DelayModeIndex.Custom;
            chkbDelay.DataContext = _delayMode;
            chkbDelayDefalut.DataContext = _delayMode;
            tbDelay.DataContext = _delayMode;

            _insertEvent.EventType = InsertEventIndex.Keyboard;
            chkbMouse.DataContext = _insertEvent;
            chkbKeyboard.DataContext = _insertEvent;
            chkbInsertDelay.DataContext = _insertEvent;

            btnInsertEvent.IsEnabled = false;
            _isFirstLoadPage = true; //對插入延時界面設定防止第一次載入界面時搶走焦點的重要標記

            //執行文本框文字改變事件，防止初始狀態時無法使插入加入的按鍵滑鼠按鈕反白
            chkbInsertEvent_Checked(null, null);

            cmbbInsertPos.DataContext = this;
            // The order of these items matters. The combo's SelectedIndex is passed straight to
            // InsertMacroItem as insertMode, where 0 inserts before the selected row and 1 inserts
            // after it.
            var collValues = new ObservableCollection<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("LangKey.InsertBefore", 0),
                new KeyValuePair<string, int>("LangKey.InsertAfter", 1),
            };
            cmbbInsertPos.ItemsSource = collValues;
            cmbbInsertPos.SelectedIndex = 0;

            // The recording hot key is read from the ini file as a number and compared with
            // keyboard usage ids in ParseKeyboardData. Pressing that key during recording stops
            // the recording instead of being recorded.
            _hotKeyId = Int32.Parse(Global.Ini.GetValue("System", "RecordingKey", "41"));
        }

        /// <summary>
        /// Wires the toolbar buttons and the lists. Copy, delete and clear bind to this page;
        /// reload, undo and redo bind to the undo history in _macroOperate; and the drag manager
        /// takes over reordering in lvMacroData. BackupMacro runs last, so the first snapshot holds
        /// the packages as they were loaded.
        /// </summary>
        private void InitPage()
        {
            btnCopy.DataContext = this;
            btnDelete.DataContext = this;
            btnClear.DataContext = this;
            btnClear.IsEnabled = false;
            btnClear.Visibility = Visibility.Visible;

            btnReload.DataContext = _macroOperate;
            btnUndo.DataContext = _macroOperate;
            btnRedo.DataContext = _macroOperate;

            _dragMgr = new ListViewDragDropManager<MacroData>(lvMacroData);
            lvMacroData.DataContext = this;

            lvMacro.ItemsSource = DeviceBase.ObscMacroInfo;
            SetMacroNameFuntionButtonState();
            SetMacroDataFuntionButtonState();

            BackupMacro();
        }

        /// <summary>
        /// Serializes each live package and its snapshot in _macroBackup and compares the bytes in
        /// order, stopping at the first difference. A different package count counts as a change.
        /// ExportMacro and both delete paths set Save-to-device to the negated result.
        /// </summary>
        private bool CheckMacroNoChanged()
        {
            // a flag to indicate whether the headers are same
            bool headersAreSame = false;

            if (_macroBackup.Count == DeviceBase.ObscMacroPkg.Count)
            {
                // loop to compare individual headers of the packets
                for (int i = 0, count = _macroBackup.Count; i < count; i++)
                {
                    byte[] header1 = MacroPackage.MacroPackageToByte(_macroBackup[i]);
                    byte[] header2 = MacroPackage.MacroPackageToByte(DeviceBase.ObscMacroPkg[i]);

                    headersAreSame = header1.SequenceEqual(header2);

                    // break the loop if header don't match
                    if (!headersAreSame)
                    {
                        break;
                    }
                }
            }

            return headersAreSame;
        }
        /// <summary>
        /// Replaces the snapshot with clones of every package, so later edits to the live packages
        /// leave it untouched.
        /// </summary>
        private void BackupMacro()
        {
            _macroBackup.Clear();
            foreach (MacroPackage item in DeviceBase.ObscMacroPkg)
            {
                MacroPackage item2 = item.Clone<MacroPackage>();
                _macroBackup.Add(item2);
            }
        }

        /// <summary>
        /// Setting SelectedIndex to -1 makes lvMacro_SelectionChanged clear the step list. Each
        /// macro entry then receives its binding and item captions in the current language.
        /// </summary>
        private void LanguageChanged()
        {
            lvMacro.SelectedIndex = -1;
            foreach (MacroInfo info in DeviceBase.ObscMacroInfo)
            {
                info.BindingKey = LangLibrary.Language.GetText(LangKey.MacroBindingInfo);
                info.ItemKey = LangLibrary.Language.GetText(LangKey.MacroItem);
            }
        }

        //宏数据有效性验证, 如果当前宏数据中有按下没抬起或抬起没按下的数据则结束录制
        private int VerifyMacroKeyData()
        {
            // Walks the raw recording as a sequence of events, each one an event byte followed by
            // its payload, where step is the event's total length in bytes. Example: a DELAY_2
            // entry takes 3 bytes, the event byte plus a two-byte value, so the next event starts
            // 3 bytes later.
            List<MacroDataCheck> listData = new List<MacroDataCheck>();
            byte[] dataArray = _recodingData.ToArray();
            int count = _recodingData.Count;
            for (int i = 0, step = 0; i < count; i += step)
            {
                switch ((EventIndex)_recodingData[i])
                {
                    case EventIndex.BUTTON:
                        step = 2;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.WHEEL:
                        step = 2;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.CURSOR:
                        step = 5;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.DELAY_1:
                        step = 2;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.DELAY_2:
                        step = 3;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.DELAY_3:
                        step = 4;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.DELAY_RND:
                        step = 5;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.DIGITIZER:
                        step = 6;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.BUTTON_MAKE:
                        step = 2;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.BUTTON_BREAK:
                        step = 2;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.KEY_MAKE:
                        step = 2;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.KEY_BREAK:
                        step = 2;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.POWER_MAKE:
                        step = 2;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.POWER_BREAK:
                        step = 2;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.MEDIA_MAKE:
                        step = 3;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    case EventIndex.MEDIA_BREAK:
                        step = 3;
                        listData.Add(new MacroDataCheck(i, step, dataArray));
                        break;
                    // An END byte, an NA byte or any unknown byte sets i to count, which ends the
                    // walk. Everything after it is left out of the rebuilt data.
                    case EventIndex.NA:
                    case EventIndex.END:
                        i = count;
                        break;
                    default:
                        i = count;
                        break;
                }
            }
            // In the second pass, each event that MacroDataCheck does not already mark as whole is
            // matched with a later partner. Only whole events are written back to _recodingData,
            // in their original order. The working rows are emptied because the release handler
            // rebuilds them from the rewritten bytes.
            List<MacroDataCheck> listDataResult = new List<MacroDataCheck>();
            _recodingData.Clear();
            _obscMacroDataRecord.Clear();
            foreach (MacroDataCheck item1 in listData)
            {
                if (!item1.Integrity)
                {
                    foreach (MacroDataCheck item2 in listData)
                    {
                        // A BUTTON event with a non-zero StateCode pairs with the first later
                        // BUTTON event that is still unpaired and has a StateCode of zero.
                        if (item1.Evt == (int)EventIndex.BUTTON && item1.StateCode != 0)
                        {
                            //处理一个点击只一个抬起事件的滑鼠按钮
                            if (item2.Pos <= item1.Pos || item2.StateCode != 0 || item2.Integrity)
                            {
                                continue;
                            }
                            item1.Integrity = item2.Integrity = true;
                            break;
                        }
                        else if (item1.Evt == (int)EventIndex.KEY_MAKE || item1.Evt == (int)EventIndex.POWER_MAKE || item1.Evt == (int)EventIndex.MEDIA_MAKE || item1.Evt == (int)EventIndex.BUTTON_MAKE)
                        {
                            //处理一对按下抬起事件
                            if (item2.Pos > item1.Pos && item2.Evt == item1.Evt + 1 && item2.StateCode == item1.StateCode && !item2.Integrity)
                            {
                                // A press pairs with the first later unpaired event whose id is
                                // the press id plus one and whose StateCode matches, so each break
                                // id must stay exactly one above its make id. Example: a KEY_MAKE
                                // matches the next KEY_BREAK for the same key, while a press with
                                // no release after it stays incomplete and is dropped.
                                item1.Integrity = item2.Integrity = true;
                                break;
                            }
                        }
                    }
                }
                // Only events now marked as whole are copied back byte for byte and counted in the
                // returned total.
                if (item1.Integrity)
                {
                    foreach (byte element in item1.Data)
                    {
                        _recodingData.Add(element);
                    }
                    listDataResult.Add(item1);
                }
            }
            return listDataResult.Count;
        }

        /// <summary>
        /// Saves outside the caller's path. A background thread waits 20 ms, and then
        /// WriteMacroData runs on the UI thread once the calling handler has returned. The write
        /// therefore reads whatever lvMacroData and lvMacro show at that moment.
        /// </summary>
        private void SaveMacro()
        {
            new Thread(() =>
            {
                Thread.Sleep(20);
                WriteMacroData();
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Copies the shown rows into the selected package, updates the entry's step count and
        /// writes the package file. Both lists are disabled during the write, so the selection
        /// cannot change part way through.
        /// </summary>
        private void WriteMacroData()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                ObservableCollection<MacroData> dataColl = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
                MacroInfo info = lvMacro.SelectedItem as MacroInfo;
                lvMacro.IsEnabled = false;
                lvMacroData.IsEnabled = false;
                DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroData = dataColl.Clone<ObservableCollection<MacroData>>();
                info.ItemCount = dataColl.Count;

                // An emptied macro also has its Binding reset to 0 before the package is written.
                if (info.ItemCount == 0)
                {
                    info.Binding = 0;
                }
                DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroInfo = info;
                if (ExportMacro(DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex]))
                {
                    btnClear.IsEnabled = info.ItemCount > 0;
                }
                lvMacro.IsEnabled = true;
                lvMacroData.IsEnabled = true;
            }));
        }

        //备份宏数据列表
        private void BackupMacroData(ObservableCollection<MacroData> datas)
        {
            // The backup is a new list over the same row objects in their current order; the rows
            // themselves are not cloned.
            _macroDatasBackup.Clear();
            MacroData[] mds = new MacroData[datas.Count];
            datas.CopyTo(mds, 0);
            _macroDatasBackup = new List<MacroData>(mds);
        }

        /// <summary>
        /// Loads the steps of the newly selected macro. An out-of-range selection, including the -1
        /// set by LanguageChanged, leaves the step list empty and Clear disabled.
        /// </summary>
        private void lvMacro_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int id = (sender as ListView).SelectedIndex;
            if (-1 == id || id >= DeviceBase.ObscMacroInfo.Count)
            {
                lvMacroData.ItemsSource = null;
                btnClear.IsEnabled = false;
                return;
            }

            // A newly selected macro starts with an empty undo history and fresh link bookkeeping,
            // because both refer to the previous macro's rows.
            _macroOperate.Clear();
            SetMacroNameFuntionButtonState();
            _dictLink.Clear();
            _dictKeycode.Clear();
            _preMouseButtonState = 0;

            lvMacroData.ItemsSource = null;
            // The list receives the collection that MacroBase.CopyJmMacro builds from the
            // package's rows. ItemsSource is set to null first, so the ListView drops its old rows
            // before it binds.
            lvMacroData.ItemsSource = MacroBase.CopyJmMacro(DeviceBase.ObscMacroPkg[id].macroData);

            lvMacroData.SelectedIndex = -1;
        }

        /// <summary>
        /// Shows or hides a press and its release together. The checkbox's TabIndex holds the row
        /// index, and the linked row's Show follows the checkbox.
        /// </summary>
        private void MacroVisible_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chkb = sender as CheckBox;
            ObservableCollection<MacroData> dataColl = lvMacroData.ItemsSource as ObservableCollection<MacroData>;

            int link_id = dataColl[chkb.TabIndex].LinkId;
            if (-1 != link_id)
            {
                dataColl[link_id].Show = true == chkb.IsChecked;
                // _linkKey flips on every linked change, so a pair is saved only once. Example:
                // unchecking row 2, which is linked to row 5, hides row 5 and sets _linkKey to
                // true, so nothing is saved yet. When row 5's checkbox raises this handler in
                // turn, the flag goes back to false and SaveMacro runs. Rows without a link save
                // immediately while the flag is false.
                if (_linkKey == false)
                {
                    _linkKey = true;
                }
                else
                {
                    _linkKey = false;//联动发生，配对的第二个宏项不保存
                }
            }
            if (_linkKey == false)
            {
                SaveMacro();
            }
        }

        /// <summary>
        /// Also called directly with null arguments after moves and drops, once IDs and links have
        /// been updated.
        /// </summary>
        private void lvMacroData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            int id = listView.SelectedIndex;

            if (-1 < id)
            {
                ObservableCollection<MacroData> dataColl = listView.ItemsSource as ObservableCollection<MacroData>;           
                // Clones the rows as they stand when a row is selected; lvMacroData_Drop records
                // this clone for undo.
                _selectedDatas = dataColl.Clone<ObservableCollection<MacroData>>();
                foreach (MacroData data in dataColl)
                {
                    // Depends on each row's ID matching its position, which UpdateMacroData keeps
                    // true.
                    data.IsSelected = (data.ID == listView.SelectedIndex);
                }

                // The selected row's partner is revealed by setting its LinkVisible.
                if (dataColl[id].LinkId != -1)
                {
                    dataColl[dataColl[id].LinkId].LinkVisible = Visibility.Visible;
                }

                SetMacroDataFuntionButtonState();

                // Up and Down are enabled only when the move stays inside the list, does not land
                // on the row's own partner, and passes IsAllowItemMove. Example: a release at row
                // 3 linked to a press at row 2 cannot move up.
                btnUp.IsEnabled = (0 != id && (id - 1) != dataColl[id].LinkId && IsAllowItemMove(listView, id, id - 1));
                btnDown.IsEnabled = (listView.Items.Count != (id + 1) && (id + 1) != dataColl[id].LinkId && IsAllowItemMove(listView, id, id + 1));
            }
        }

        /// <summary>
        /// Delete and Export need a valid macro selection, and Clear also needs that macro to have
        /// steps. Insert needs a selection plus some text in tbInsertParam.
        /// </summary>
        private void SetMacroNameFuntionButtonState()
        {
            int id = lvMacro.SelectedIndex;
            if (-1 != id && id < DeviceBase.ObscMacroPkg.Count)
            {
                btnDel.IsEnabled = btnExport.IsEnabled = true;
                btnClear.IsEnabled = DeviceBase.ObscMacroPkg[id].macroData.Count > 0;
            }
            else
            {
                btnDel.IsEnabled = btnExport.IsEnabled = false;
                btnClear.IsEnabled = false;
            }

            btnInsertEvent.IsEnabled = (0 != tbInsertParam.Text.Length && !(lvMacro.SelectedIndex < 0));
        }
        /// <summary>
        /// Enables Up and Down whenever a row is selected; lvMacroData_SelectionChanged then
        /// narrows them by position and links.
        /// </summary>
        private void SetMacroDataFuntionButtonState()
        {
            int id = lvMacroData.SelectedIndex;

            if (-1 == id)
            {
                btnUp.IsEnabled = false;
                btnDown.IsEnabled = false;
            }
            else
            {
                btnUp.IsEnabled = true;
                btnDown.IsEnabled = true;
            }
        }

        /// <summary>
        /// Renumbers every row so that its ID equals its position, then rebuilds the press/release
        /// links. _dictKeycode maps row index to keycode for presses still open, and a release
        /// links to an open press with the same keycode, which closes that press. Example: rows A
        /// down, B down, A up, B up give links 2↔0 and 3↔1. Only BUTTON, KEY_MAKE and KEY_BREAK
        /// rows take part.
        /// </summary>
        private void UpdateMacroData(ListView lv)
        {
            int id = 0;
            _dictKeycode.Clear();
            _dictLink.Clear();

            foreach (MacroData md in lv.ItemsSource)
            {
                if ((int)EventIndex.BUTTON == md.EventId ||
                    (int)EventIndex.KEY_BREAK == md.EventId ||
                    (int)EventIndex.KEY_MAKE == md.EventId)
                {
                    if (md.Keydown)
                    {
                        _dictKeycode.Add(id, md.Keycode);
                    }
                    else
                    {
                        foreach (KeyValuePair<int, int> kv in _dictKeycode)
                        {
                            if (kv.Value == md.Keycode)
                            {
                                _dictLink.Add(id, kv.Key);
                                _dictKeycode.Remove(kv.Key);
                                break;
                            }
                        }
                    }
                }
                md.ID = id;
                id++;
            }
            // Links are written to both partners after the scan, because a press's partner is
            // known only once its release is reached.
            ObservableCollection<MacroData> dataColl = lv.ItemsSource as ObservableCollection<MacroData>;
            foreach (KeyValuePair<int, int> kv in _dictLink)
            {
                dataColl[kv.Key].LinkId = kv.Value;
                dataColl[kv.Value].LinkId = kv.Key;
            }
        }

        /// <summary>
        /// Completes a drag reorder unless DragOver refused the target. It records for undo the
        /// clone taken when the row was selected, renumbers and relinks the rows, refreshes the
        /// button states and saves.
        /// </summary>
        private void lvMacroData_Drop(object sender, DragEventArgs e)
        {
            if (_dragMgr.DisableDrop)
            {
                return;
            }

            _macroOperate.MacroRecord(_selectedDatas);

            ListView lv = sender as ListView;
            UpdateMacroData(lv);
            lvMacroData_SelectionChanged(sender, null);
            SaveMacro();
        }

        /// <summary>
        /// Decides whether row srcID may move to dstID without breaking press/release order. A
        /// linked row cannot reach or pass its partner. A press also cannot move to or above the
        /// nearest earlier release of the same keycode, and a release cannot move to or below the
        /// nearest later press of it. Example: in rows A up, X, A down (linked to 4), Y, A up, row
        /// 2 may move only to row 1 or 3.
        /// </summary>
        private bool IsAllowItemMove(ListView lv, int srcID, int dstID)
        {
            ObservableCollection<MacroData> datas = lv.ItemsSource as ObservableCollection<MacroData>;

            //判断是否联动
            int linkID = datas[srcID].LinkId;
            if (-1 != linkID)//有按键联动
            {
                if ((linkID < srcID && dstID <= linkID) || (linkID > srcID && dstID >= linkID))
                {
                    return false;
                }

                int limitID = -1;
                if (true == datas[srcID].Keydown)
                {
                    //计算srcID之前离最近的虚拟键或键盘抬起事件
                    for (int i = (srcID - 1); i >= 0; i--)
                    {
                        if (true == (datas[i].Keycode == datas[srcID].Keycode && false == datas[i].Keydown))
                        {
                            limitID = i;
                            break;
                        }
                    }

                    if (dstID <= limitID)
                    {
                        return false;
                    }
                }
                else
                {
                    //计算srcID之后离最近的虚拟键或键盘按下事件
                    int maxID = datas.Count;
                    // A release with no later press of its key has the list length as its limit,
                    // so only its partner bounds the move.
                    limitID = maxID;
                    for (int i = (srcID + 1); i < maxID; i++)
                    {
                        if ((datas[i].Keycode == datas[srcID].Keycode && true == datas[i].Keydown))
                        {
                            limitID = i;
                            break;
                        }
                    }

                    if (dstID >= limitID)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        //推拽事件
        private void lvMacroData_DragOver(object sender, DragEventArgs e)
        {
            // Runs repeatedly while a row is dragged. It checks the row under the cursor with
            // IsAllowItemMove and paints it red when the move is refused, or in its hover colour
            // otherwise. The manager's DisableDrop flag then blocks the drop in lvMacroData_Drop.
            ListView lv = sender as ListView;
            int srcID = lv.SelectedIndex;
            int dstID = _dragMgr.IndexUnderDragCursor;
            
            ObservableCollection<MacroData> datas = lv.ItemsSource as ObservableCollection<MacroData>;
            // Below the last row there is no row to check or colour; the manager refuses the drop there.
            if (dstID < 0)
            {
                return;
            }
            _dragMgr.DisableDrop = !IsAllowItemMove(lv, srcID, dstID);
            if (_dragMgr.DisableDrop)
            {
                datas[dstID].DragColorString = "#FF0000";
            }
            else
            {
                datas[dstID].DragColorString = datas[dstID].HoverColorString;
            }

            //自动滚动ListView
            if (!_dragMgr.DisableDrop)
            {
                // Auto-scroll reveals one more row in the direction of travel, judged against the
                // previous hover index. Example: hovering down from row 4 to row 5 scrolls row 6
                // into view, and moving up scrolls the row above into view.
                if (dstID > _predragIndex)
                {
                    if (lv.Items.Count > (dstID + 1))
                    {
                        lv.ScrollIntoView(lv.Items[dstID + 1]);
                    }
                }
                else
                {
                    if (0 < dstID)
                    {
                        lv.ScrollIntoView(lv.Items[dstID - 1]);
                    }
                }
                _predragIndex = dstID;
            }
        }

        /// <summary>
        /// Adds a macro at the end of both lists and selects it. A given name is made unique by
        /// CheckMacroName; otherwise the first free "Macro N" name, counting from N = 1, is used.
        /// </summary>
        private void CreateMacro(ObservableCollection<MacroInfo> macroInfos, string newName = "", MacroPackage package = null)
        {
            int index = macroInfos.Count;
            string name = "";

            if (newName != "")
            {
                name = newName;
                CheckMacroName(macroInfos, index, "", ref name, null);
            }
            else
            {
                // flag ends up true only if an existing name equals the candidate. Example: with
                // "Macro 1" and "Macro 2" taken, the loop tries 1 and 2 and settles on "Macro 3".
                // With no macros at all, the inner loop never runs, flag stays false and "Macro 1"
                // is used.
                bool flag = false;
                int result = 1;
                do
                {
                    name = string.Format("Macro {0}", result);

                    foreach (MacroInfo info in macroInfos)
                    {
                        if (info.Name.CompareTo(name) == 0)
                        {
                            flag = true;
                            break;
                        }
                        else
                        {
                            flag = false;
                        }
                    }

                    result++;
                } while (flag);
            }

            // The new macro's TheId, which also names its file, comes from Global.AutoAssignId
            // over the ids in use and is stored as a byte. The Index text is one-based, so the
            // fourth macro shows "4".
            List<int> keyList = new List<int>();
            foreach (MacroInfo info in macroInfos)
            {
                keyList.Add(info.TheId);
            }
            byte theId = (byte)Global.AutoAssignId(keyList);
            MacroInfo macroInfo = new MacroInfo(string.Format("{0}", index + 1), name, index, theId);
            macroInfo.BindingKey = LangLibrary.Language.GetText(LangKey.MacroBindingInfo);
            macroInfo.ItemKey = LangLibrary.Language.GetText(LangKey.MacroItem);
            // An imported package keeps its steps and play settings and takes the new entry's info.
            if (package == null)
            {
                package = new MacroPackage();
            }
            macroInfo.PlayMode = package.macroInfo.PlayMode;
            macroInfo.PlayTime = package.macroInfo.PlayTime;
            macroInfo.ItemCount = package.macroData.Count;
            package.macroInfo = macroInfo;
            // The package is added to ObscMacroPkg before the entry joins the shown list and is
            // selected, because lvMacro_SelectionChanged reads ObscMacroPkg at the selected index.
            DeviceBase.ObscMacroPkg.Add(package);
            ExportMacro(package);
            macroInfos.Add(macroInfo);

            lvMacro.SelectedIndex = index;
        }
        /// <summary>
        /// Removes the file that ExportMacro wrote for this id. The path is built the same way, and
        /// a missing file is skipped.
        /// </summary>
        public void DeleteMacroFile(int theId)
        {
            string filePath = string.Format("{0}\\{1:D}.{2}", Global.MacroDirectory, theId, MacroBase.FILE_EXT);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        /// <summary>
        /// Reads the whole file and lets MacroPackage.ByteToMacroPackage build the package. The
        /// result can be null, which btnImport_Click checks before using it.
        /// </summary>
        public MacroPackage ImportMacro(string fileName)
        {
            MacroPackage macroPackage = null;

            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                fs.Close();
                MacroPackage.ByteToMacroPackage(buffer, ref macroPackage, Global.theme);
            }
            return macroPackage;
        }
        /// <summary>
        /// Writes the package to MacroDirectory under its TheId, encoded for the current device's
        /// FwType, and replaces any earlier file. Any exception while opening or writing returns
        /// false and leaves Save-to-device unchanged.
        /// </summary>
        public bool ExportMacro(MacroPackage macroPackage)
        {
            bool flag = true;
            string filePath = string.Format("{0}\\{1}.{2}", Global.MacroDirectory, macroPackage.macroInfo.TheId, MacroBase.FILE_EXT);
            byte[] buffer = MacroPackage.MacroPackageToByte(macroPackage, _device.FwType);
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    fs.Write(buffer, 0, buffer.Length);
                    fs.Close();
                }
                // After a successful write, Save-to-device is enabled exactly when the packages
                // differ from the last snapshot.
                btnSaveToDevice.IsEnabled = !CheckMacroNoChanged();
            }
            catch
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Works like the other ExportMacro overload but writes to the path the user chose in
        /// btnExport_Click.
        /// </summary>
        public bool ExportMacro(string exportName, MacroPackage macroPackage)
        {
            bool flag = true;
            string filePath = exportName;
            byte[] buffer = MacroPackage.MacroPackageToByte(macroPackage, _device.FwType);            
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {                    
                    fs.Write(buffer, 0, buffer.Length);
                    fs.Close();
                }

                btnSaveToDevice.IsEnabled = !CheckMacroNoChanged();
            }
            catch
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Offers a default "Macro N" name built from the next free TheId. Confirming the dialog
        /// creates the macro with the entered name, which CreateMacro makes unique.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<MacroInfo> collInfoNew = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;

            List<int> keyList = new List<int>();
            foreach (MacroInfo info in collInfoNew)
            {
                keyList.Add(info.TheId);
            }

            byte theId = (byte)Global.AutoAssignId(keyList);
            WndNewMacro dlg = new WndNewMacro(String.Format("Macro {0}", theId), LangLibrary.Language.GetText(LangKey.MacroNewName)) { ShowInTaskbar = false, Owner = _mainWnd };
            if (true == dlg.ShowDialog())
            {

                CreateMacro(collInfoNew, dlg.Info);
            }

            return;
        }

        /// <summary>
        /// Deletes the selected macro from both index-parallel collections. It then renumbers the
        /// remaining entries and reattaches each one to the package at the same position.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            int id = lvMacro.SelectedIndex;
            if (-1 == id)
            {
                btnDel.IsEnabled = false;
                return;
            }

            ObservableCollection<MacroInfo> collInfo = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;
            // TheId is read before removal, because it names the file deleted further down.
            byte thisId = DeviceBase.ObscMacroInfo[id].TheId;
            collInfo.Remove(collInfo[id]);
            DeviceBase.ObscMacroPkg.Remove(DeviceBase.ObscMacroPkg[id]);

            //ListView的Index属性改变
            int macroIndex = 0;
            foreach (MacroInfo info in collInfo)
            {
                info.Index = String.Format("{0}", macroIndex + 1);
                info.ID = macroIndex;
                DeviceBase.ObscMacroPkg[macroIndex].macroInfo = info;
                macroIndex++;
            }

            // The selection stays at the same position unless the deleted macro was the last one,
            // in which case it moves back one. Example: deleting the third of three macros selects
            // the second.
            if (id != 0 && id >= collInfo.Count)
            {
                id--;
            }

            lvMacro.SelectedIndex = id;

            DeleteMacroFile(thisId);
            foreach (DeviceBase device in Global.AllDevices)//频道共用相同宏
            {
                device.CheckMacroFunction();
            }

            if (collInfo.Count == 0)
            {
                btnDel.IsEnabled = btnExport.IsEnabled = false;
            }

            btnSaveToDevice.IsEnabled = !CheckMacroNoChanged();
        }

        /// <summary>
        /// An imported file becomes a new macro that keeps its steps and play settings. Its stored
        /// name goes through the uniqueness check in CreateMacro.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog()
            {
                RestoreDirectory = true,
                InitialDirectory = Global.AppDirectory,
                DefaultExt = string.Format(".{0}", MacroBase.FILE_EXT),
                Filter = string.Format("Macro File|*.{0}", MacroBase.FILE_EXT)

            };
            if (true == dlg.ShowDialog())
            {
                // The file becomes a new macro at the end of the list, as a recorded one does.
                MacroPackage package = ImportMacro(dlg.FileName);
                if (package != null)
                {
                    CreateMacro(lvMacro.ItemsSource as ObservableCollection<MacroInfo>, package.macroInfo.Name, package);
                }
            }
        }

        /// <summary>
        /// Writes the selected package to a file the user chooses, named after the macro by
        /// default.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            int id = lvMacro.SelectedIndex;
            if (-1 == id)
            {
                btnExport.IsEnabled = false;
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "";
            dlg.FileName = DeviceBase.ObscMacroInfo[id].Name;
            dlg.DefaultExt = string.Format(".{0}", MacroBase.FILE_EXT);
            dlg.Filter = string.Format("Macro File|*.{0}", MacroBase.FILE_EXT);
            dlg.InitialDirectory = Global.AppDirectory;
            if (true == dlg.ShowDialog())
            {
                if (!ExportMacro(dlg.FileName, DeviceBase.ObscMacroPkg[id]))
                {
                    string msg = LangLibrary.Language.GetText(LangKey.ExportMacroFailed);//Export macro failed
                }
                else
                {
                    string msg = LangLibrary.Language.GetText(LangKey.ExportMacroSuccess);//Export macro success
                }
            }
        }

        /// <summary>
        /// Inserts the rows in _macroInsert before or after the selected row, with insertMode 0 for
        /// before and 1 for after, after recording the current rows for undo. A captured
        /// press/release pair is placed so that it does not split an existing pair of the same key.
        /// UpdateMacroData then relinks all rows, and id becomes the new selection.
        /// </summary>
        private void InsertMacroItem(ListView listView, int insertMode, List<MacroData> listData)
        {
            int id = listView.SelectedIndex;
            ObservableCollection<MacroData> datas = listView.ItemsSource as ObservableCollection<MacroData>;
            _macroOperate.MacroRecord(datas);

            // With nothing selected, an empty macro simply receives the rows; insertMode 0 then
            // selects the first new row and 1 selects the last.
            if (-1 == id)
            {
                if (datas.Count == 0)
                {
                    foreach (MacroData item in _macroInsert)
                    {
                        item.Show = true;
                        item.ID = datas.Count;
                        datas.Add(item);
                    }

                    if (0 == insertMode)
                    {
                        id = 0;
                    }
                    else if (1 == insertMode)
                    {
                        id = datas.Count - 1;
                    }
                }
                else if (0 == insertMode)//前插
                {
                    // Inserting before with no selection appends each row and moves it to the next
                    // top position, so the new rows keep their order at the start. id then points
                    // at the first original row. Example: two rows inserted into five leave the
                    // original first row at index 2.
                    int move_index = 0;
                    foreach (MacroData item in _macroInsert)
                    {
                        item.Show = true;
                        datas.Add(item);
                        datas.Move(datas.Count - 1, move_index);
                        move_index++;
                    }
                    id = move_index;
                }
                else if (1 == insertMode)//后插
                {
                    int appendedCount = 0;
                    foreach (MacroData item in _macroInsert)
                    {
                        item.Show = true;
                        item.ID = datas.Count;
                        datas.Add(item);
                        appendedCount++;
                    }
                    listView.Dispatcher.Invoke(new Action(() => listView.ScrollIntoView(listView.Items[datas.Count - 1])));

                    // Inserting after with no selection puts the rows at the end and scrolls
                    // there, and id becomes the last original row. Example: two rows appended to
                    // five give id 4.
                    id = datas.Count - 1 - appendedCount;
                }
            }
            else
            {
                if (0 == insertMode)//前插
                {
                    int start_index = id;
                    // When a two-row pair is inserted before a release of the same key or button,
                    // the start moves to that release's partner, so the new pair lands before the
                    // whole existing pair. Example: with rows A down, X, A up and row 2 selected,
                    // the new A pair goes to rows 0 and 1.
                    if (2 == _macroInsert.Count)
                    {
                        if (datas[id].EventId == (int)EventIndex.BUTTON && _macroInsert[0].EventId == (int)EventIndex.BUTTON)//MouseButton
                        {
                            if (datas[id].Keycode == _macroInsert[0].Keycode)
                            {
                                start_index = datas[id].LinkId;
                            }
                        }
                        else if (datas[id].EventId == (int)EventIndex.KEY_BREAK && _macroInsert[0].EventId == (int)EventIndex.KEY_MAKE)//Keyboard
                        {
                            if (datas[id].Keycode == _macroInsert[0].Keycode)
                            {
                                start_index = datas[id].LinkId;
                            }
                        }
                    }

                    int move_to_index = start_index;
                    foreach (MacroData item in _macroInsert)
                    {
                        item.Show = true;
                        datas.Add(item);
                        datas.Move(datas.Count - 1, move_to_index);
                        move_to_index++;
                    }
                    id = move_to_index;
                }
                else if (1 == insertMode)//后插
                {
                    // After the last row, the new rows are appended and the view scrolls to them;
                    // id stays unchanged.
                    if (id == datas.Count - 1)//当前选中的为末项时
                    {
                        foreach (MacroData item in _macroInsert)
                        {
                            item.Show = true;
                            item.ID = datas.Count;
                            datas.Add(item);
                        }
                        listView.ScrollIntoView(datas[datas.Count - 1]);
                    }
                    else
                    {
                        // After a middle row, the new rows go directly below it. A same-key pair
                        // inserted after a press goes below that press's partner instead. Example:
                        // with rows A down (linked to 2), X, A up, Y and row 0 selected, the new
                        // pair goes to rows 3 and 4, pushing Y to row 5.
                        int dstId = id + 1;
                        if (2 == _macroInsert.Count)
                        {
                            if (datas[id].EventId == (int)EventIndex.BUTTON && _macroInsert[0].EventId == (int)EventIndex.BUTTON)//MouseButton
                            {
                                if (datas[id].Keycode == _macroInsert[0].Keycode)
                                {
                                    dstId = datas[id].LinkId + 1;
                                }
                            }
                            else if (datas[id].EventId == (int)EventIndex.KEY_MAKE && _macroInsert[0].EventId == (int)EventIndex.KEY_MAKE)//KeyboardDown
                            {
                                if (datas[id].Keycode == _macroInsert[0].Keycode)
                                {
                                    dstId = datas[id].LinkId + 1;
                                }
                            }
                        }

                        foreach (MacroData item in _macroInsert)
                        {
                            item.Show = true;
                            datas.Add(item);
                            datas.Move(datas.Count - 1, dstId);
                            dstId++;
                        }
                    }
                }
            }

            // Rows are relinked and renumbered before the selection is restored, so the selection
            // handler sees correct IDs.
            UpdateMacroData(listView);
            listView.SelectedIndex = id;
        }

        /// <summary>
        /// Inserts what tbInsertParam holds at the position chosen in cmbbInsertPos, then saves.
        /// Key and mouse button pairs are already in _macroInsert, placed there by
        /// ParseKeyboardData or ParseMouseData; only delays are built here.
        /// </summary>
        private void btnInsertEvent_Click(object sender, RoutedEventArgs e)
        {
            // When the record button is disabled, inserting is disabled and blocked as well.
            if (btnRecord.IsEnabled == false)
            {
                btnInsertEvent.IsEnabled = false;
                return;
            }

            int macroId = lvMacro.SelectedIndex;
            int instPos = cmbbInsertPos.SelectedIndex;
            if (-1 == macroId)
            {
                return;
            }

            if (_insertEvent.EventType == InsertEventIndex.Delay)
            {
                _macroInsert.Clear();
                MacroData data = null;
                long delay = 0;
                try
                {
                    // Text that does not parse becomes a 10 ms delay, and a fractional value is
                    // truncated.
                    delay = (long)Convert.ToDouble(tbInsertParam.Text);
                }
                catch
                {
                    delay = 10;
                }
                // The delay uses the smallest event that holds the value: up to 255 is DELAY_1, up
                // to 65535 is DELAY_2 and up to 16777215 is DELAY_3. Example: 300 gives DELAY_2. A
                // larger value builds nothing, which leaves _macroInsert empty.
                if (delay <= 0xFF)//eg: 10
                {
                    data = new MacroData(Global.theme, (int)EventIndex.DELAY_1, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Delay), LangLibrary.Language.GetText(LangKey.Millisecond)));
                }
                else if (delay <= 0xFFFF)//eg: 10000
                {
                    data = new MacroData(Global.theme, (int)EventIndex.DELAY_2, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Delay), LangLibrary.Language.GetText(LangKey.Millisecond)));
                }
                else if (delay <= 0xFFFFFF)//eg: 10000000
                {
                    data = new MacroData(Global.theme, (int)EventIndex.DELAY_3, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Delay), LangLibrary.Language.GetText(LangKey.Millisecond)));
                }
                if (data != null)
                {
                    data.DelayValue = delay;
                    data.DelayVisible = Visibility.Visible;
                    data.listDelay.Add(new MacroData.DelayParam((UInt32)delay, 0));
                    _macroInsert.Add(data);
                }
            }

            InsertMacroItem(lvMacroData, instPos, _macroInsert);
            SaveMacro();
        }

        /// <summary>
        /// Makes newName unique among the macros other than the one at index. It adds or advances a
        /// trailing number in parentheses and checks the result again by recursion. If the name is
        /// unchanged it returns at once. listKey collects the numbers already tried across the
        /// recursion.
        /// </summary>
        private void CheckMacroName(ObservableCollection<MacroInfo> macros, int index, string oldName, ref string newName, List<int> listKey)
        {
            if (oldName.CompareTo(newName) == 0)
            {
                return;
            }

            int value = 1;
            string resultName = newName;

            int count = 0;
            foreach (MacroInfo info in macros)
            {
                if (count == index)
                {
                    count++;
                    continue;
                }
                string str = info.Name.Trim();
                if (str.CompareTo(newName) == 0)
                {
                    // Takes the last "(...)" group and its inner text. A numeric inner value is
                    // added to listKey, and value is advanced past every used number; any other
                    // inner text gets "(value)" appended. Example: if "Jump" is taken the result
                    // is "Jump(1)", and if that is also taken, 1 joins listKey and the name
                    // becomes "Jump(2)". A taken "Jump(a)" becomes "Jump(a)(1)".
                    MatchCollection matchs = Regex.Matches(newName, @"\(.*?\)");
                    if (matchs.Count > 0)
                    {
                        string pattern1 = matchs[matchs.Count - 1].Value;
                        string pattern2 = Regex.Replace(pattern1, @"(.*\()(.*)(\).*)", "$2");

                        try
                        {
                            int flag = Convert.ToInt32(pattern2);

                            if (listKey == null)
                            {
                                listKey = new List<int>();
                            }

                            listKey.Add(flag);
                            listKey.Sort();
                            foreach (int name in listKey)
                            {
                                while (value == name)
                                {
                                    value++;
                                }
                            }
                            resultName = newName.Replace(pattern1, string.Format("({0})", value));
                        }
                        catch
                        {
                            resultName = string.Format("{0}({1})", newName, value);
                        }
                    }
                    else
                    {
                        resultName = string.Format("{0}({1})", newName, value);
                        if (listKey == null)
                        {
                            listKey = new List<int>();
                        }
                    }
                    // The candidate is checked against the list again, and the final name comes
                    // back through resultName.
                    CheckMacroName(macros, count, newName, ref resultName, listKey);
                }
                count++;
            }
            newName = resultName;
        }

        /// <summary>
        /// Opens the Modify/Delete menu for the macro whose index is in the button's Tag. The macro
        /// is selected first, so btnMore_Item_Click acts on it.
        /// </summary>
        private void btnMore_Click(object sender, RoutedEventArgs e)
        {
            int id = Convert.ToInt32((sender as Button).Tag);
            lvMacro.SelectedIndex = id;

            //获取光标的虚实坐标
            Win32.POINT tmpPoint = new Win32.POINT();
            Win32.GetCursorPos(out tmpPoint);
            Point point = new Point(tmpPoint.X + 1, tmpPoint.Y);

            //获取屏幕的虚实坐标比例
            float dpiX = System.Drawing.Graphics.FromHwnd(IntPtr.Zero).DpiX;
            // The cursor position comes in device pixels and is scaled to WPF units using the
            // horizontal DPI for both axes. Example: at 144 DPI, a cursor at (299, 150) becomes
            // (200, 100), after X has first been shifted by one pixel.
            point.X = point.X * 96d / dpiX;
            point.Y = point.Y * 96d / dpiX;

            // These keys are what btnMore_Item_Click reads from the clicked button's Tag: 0
            // renames and 1 deletes.
            Dictionary<int, string> items = new Dictionary<int, string>() { { 0, LangLibrary.Language.GetText(LangKey.Modify) }, { 1, LangLibrary.Language.GetText(LangKey.Delete) } };
            WndContextMenu contextMenu = new WndContextMenu(point, items, 130) 
            { 
                ShowInTaskbar = false, 
                Owner = _mainWnd, 
                ButtonClick = btnMore_Item_Click 
            };
            contextMenu.Show();
        }

        /*
            宏重命名会影响当前的按键功能、快捷键功能，需要诶将符合条件的重命名宏名称一并变更
        */
        private void RenameMacroInProfile(int id, string newName)
        {
            // On every device, any profile button whose FunctionId lies in 12 to 15 and whose
            // first data byte equals this macro's TheId refers to the macro. That button's name
            // follows the rename, and the changed profile is cloned again into ObscProfileBackup
            // and stored through BackupHarddiskProfile. id must still index the renamed entry in
            // ObscMacroInfo.
            foreach (DeviceBase device in Global.AllDevices)
            {
                for (int i = 0, max1 = device.ObscProfiles.Count; i < max1; i++)
                {
                    int max = device.ObscProfiles[i].ButtonsParam.Count;
                    for (int j = 0; j < max; j++)
                    {
                        if (device.ObscProfiles[i].ButtonsParam[j].FunctionId >= 12
                            && device.ObscProfiles[i].ButtonsParam[j].FunctionId <= 15
                            && device.ObscProfiles[i].ButtonsParam[j].Data[0] == DeviceBase.ObscMacroInfo[id].TheId)
                        {
                            device.ObscProfiles[i].ButtonsParam[j].Name = newName;
                            device.ObscProfileBackup[i] = device.Clone<ProfileBase>(device.ObscProfiles[i]);
                            device.BackupHarddiskProfile(i, device.ObscProfiles[i]);
                        }
                    }

                    // The same match is applied to the Fn-layer buttons of each profile.
                    max = device.ObscProfiles[i].FnButtonsParam.Count;
                    for (int j = 0; j < max; j++)
                    {
                        if (device.ObscProfiles[i].FnButtonsParam[j].FunctionId >= 12
                            && device.ObscProfiles[i].FnButtonsParam[j].FunctionId <= 15
                            && device.ObscProfiles[i].FnButtonsParam[j].Data[0] == DeviceBase.ObscMacroInfo[id].TheId)
                        {
                            device.ObscProfiles[i].FnButtonsParam[j].Name = newName;
                            device.ObscProfileBackup[i].FnButtonsParam[j].Name = newName;
                            device.ObscProfileBackup[i] = device.Clone<ProfileBase>(device.ObscProfiles[i]);
                            device.BackupHarddiskProfile(i, device.ObscProfiles[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the menu item chosen for the selected macro. Renaming leaves the entry's own
        /// name out of the uniqueness check, writes the package file and updates button names in
        /// profiles. Deleting follows the same steps as btnDel_Click.
        /// </summary>
        private void btnMore_Item_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            ObservableCollection<MacroInfo> infos = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;
            int id = lvMacro.SelectedIndex;
            int subIndex = Convert.ToInt32(btn.Tag);

            if (0 == subIndex)//修改
            {
                WndNewMacro dlg = new WndNewMacro(infos[id].Name, LangLibrary.Language.GetText(LangKey.MacroNewName)) 
                { 
                    ShowInTaskbar = false, 
                    Owner = _mainWnd 
                };
                // Dlg_Closing reactivates the main window when the rename dialog closes.
                dlg.Closing += Dlg_Closing;
                if (true == dlg.ShowDialog())
                {
                    string oldName = infos[id].Name;
                    string newName = dlg.Info;

                    CheckMacroName(infos, id, oldName, ref newName, null);
                    infos[id].Name = newName;

                    if (id < DeviceBase.ObscMacroPkg.Count)
                    {
                        DeviceBase.ObscMacroPkg[id].macroInfo.Name = newName;
                        ExportMacro(DeviceBase.ObscMacroPkg[id]);

                        //联动更新
                        RenameMacroInProfile(id, newName);
                    }
                }
            }
            else if (1 == subIndex)//删除
            {
                byte thisId = DeviceBase.ObscMacroInfo[id].TheId;
                infos.Remove(infos[id]);
                DeviceBase.ObscMacroPkg.Remove(DeviceBase.ObscMacroPkg[id]);

                //ListView的Index属性改变
                int macroIndex = 0;
                foreach (MacroInfo info in infos)
                {
                    info.Index = String.Format("{0}", macroIndex + 1);
                    info.ID = macroIndex;
                    DeviceBase.ObscMacroPkg[macroIndex].macroInfo = info;
                    macroIndex++;
                }

                if (id != 0 && id >= infos.Count)
                {
                    id--;
                }

                lvMacro.SelectedIndex = id;

                DeleteMacroFile(thisId);
                foreach (DeviceBase device in Global.AllDevices)//频道共用相同宏
                {
                    device.CheckMacroFunction();
                }

                if (infos.Count == 0)
                {
                    btnDel.IsEnabled = btnExport.IsEnabled = false;
                }

                btnSaveToDevice.IsEnabled = !CheckMacroNoChanged();
            }
        }

        private void Dlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _mainWnd.Activate();
        }
        #endregion

        #region private method - lvMacroData items

        /// <summary>
        /// Filters typing in a row's delay box. Enter moves focus on, which commits the value
        /// through tbDelay_LostFocus. Any other input is rejected unless the text, with the input
        /// inserted at the caret, is digits with at most one point. Example: "12" plus "." is
        /// accepted, but "12." plus "." is rejected.
        /// </summary>
        private void tbDelay_TextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;

            //屏蔽Enter按键
            if (e.Text == "\r")
            {
                tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return;
            }

            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch(tb.Text.Insert(tb.SelectionStart, e.Text));
            tb.Text = tb.Text.Trim();
        }

        /// <summary>
        /// Focusing a row's delay box selects that row, whose index is in Tag, and turns dropping
        /// off in the drag manager while the box is edited. tbDelay_LostFocus turns it back on.
        /// </summary>
        private void tbDelay_GetFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            lvMacroData.SelectedIndex = (int)tb.Tag;
            _dragMgr.SetDrop(false);
        }

        private void tbDelay_LostFocus(object sender, RoutedEventArgs e)
        {
            _dragMgr.SetDrop(true);

            TextBox tb = sender as TextBox;
            string str = tb.Text;
            bool isDecimal = System.Text.RegularExpressions.Regex.IsMatch(str, @"^([0-9]{1,}[.][0-9]*)$");//小数
            bool isInteger = System.Text.RegularExpressions.Regex.IsMatch(str, @"^([0-9]{1,})$");//整数
            // Commits a row's edited delay only when the text is a plain integer or decimal and
            // the focus loss was not caused by a toolbar command that set _isIgnoreLostFucus. Any
            // skipped commit also clears that flag, so the flag suppresses at most one commit.
            if (!_isIgnoreLostFucus && (isDecimal | isInteger))
            {
                int index = (int)tb.Tag;
                ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
                if (datas != null)
                {
                    double delay = Convert.ToDouble(str);
                    if (delay != datas[index].DelayValue)
                    {
                        datas[index].DelayValue = (float)delay;
                        datas[index].listDelay.Clear();
                        UInt64 uDelay = (UInt64)delay;
                        // A new value is written only when it differs from the old one, and its
                        // event size follows the same rule as in btnInsertEvent_Click: 1000
                        // becomes DELAY_2. DelayValue keeps the fraction but the stored parameter
                        // is truncated, so 12.7 is stored as 12. A value above 16777215 keeps the
                        // old event id. The package is written directly through ExportMacro rather
                        // than through SaveMacro.
                        if (uDelay <= 0xFF)
                        {
                            datas[index].EventId = (int)EventIndex.DELAY_1;
                        }
                        else if (uDelay <= 0xFFFF)
                        {
                            datas[index].EventId = (int)EventIndex.DELAY_2;
                        }
                        else if (uDelay <= 0xFFFFFF)
                        {
                            datas[index].EventId = (int)EventIndex.DELAY_3;
                        }
                        datas[index].listDelay.Add(new MacroData.DelayParam((UInt32)uDelay, 0));
                        DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroData = datas.Clone<ObservableCollection<MacroData>>();
                        ExportMacro(DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex]);
                    }
                }
            }
            else
            {
                _isIgnoreLostFucus = false;
            }
        }

        #endregion

        #region private method - Record virtual key
        //Raw input 回调函数
        public IntPtr RawInputDataArrived(RAWINPUT raw)
        {
            //只接收设备类型为键盘、滑鼠的信息
            if (raw.header.dwType == (uint)RIDeviceType.Mouse) // Mouse Input
            {
                // Called for each raw input packet. Mouse packets pass their relative motion and
                // button flags on to ParseMouseData.
                MOUSE_INPUT_DATA mData = new MOUSE_INPUT_DATA();
                mData.LastX = raw.mouse.lLastX;
                mData.LastY = raw.mouse.lLastY;
                mData.ButtonFlags = raw.mouse.buttonsStr.usButtonFlags;

                ParseMouseData(mData);
            }
            else if (raw.header.dwType == (uint)RIDeviceType.Keyboard) // Keyboard Input
            {
                // For a key, the E0 flag and the make code let KeysOperator correct the virtual
                // key, which is then converted to the usage id stored in macros. The callback
                // always returns IntPtr.Zero.
                ushort flags = raw.keyboard.Flags;
                bool isHotKey = false;
                bool isE0 = ((flags & Win32.RI_KEY_E0) != 0) ? true : false;
                // get true vkey code(user can change the key-mapping)
                int correctedVKey = KeysOperator.VirtualKeyCorrection(raw.keyboard.VKey, isE0, raw.keyboard.MakeCode, ref isHotKey, flags);

                int usageId = 0;
                KeysOperator.ASCallToUsageId((System.Windows.Forms.Keys)correctedVKey, ref usageId, isE0);
                ParseKeyboardData(correctedVKey, usageId, flags);

            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles one key packet in one of two modes. While keyboard capture is chosen and
        /// tbInsertParam has focus, a press fills _macroInsert with a press/release pair for
        /// btnInsertEvent_Click. Otherwise, and only while recording, it appends an optional delay
        /// and the key event to both _recodingData and the shown rows.
        /// </summary>
        private void ParseKeyboardData(int correctedVKey, int usageId, ushort flags)
        {
            if (correctedVKey == 0xFF || correctedVKey == (int)System.Windows.Forms.Keys.None)
            {
                return;
            }

            if (_insertEvent.EventType == InsertEventIndex.Keyboard && true == tbInsertParam.IsFocused)
            {
                if ((flags & Win32.RI_KEY_BREAK) != Win32.RI_KEY_BREAK)
                {
                    string key = string.Format("{0}", KeysOperator.GetKeyString((byte)usageId));
                    tbInsertParam.Text = key;

                    _macroInsert.Clear();
                    MacroData data = new MacroData(Global.theme, (int)EventIndex.KEY_MAKE, key);
                    data.Keydown = true;
                    data.Keycode = usageId;
                    _macroInsert.Add(data);

                    data = new MacroData(Global.theme, (int)EventIndex.KEY_BREAK, key);
                    data.Keydown = false;
                    data.Keycode = usageId;
                    _macroInsert.Add(data);
                }
            }
            else
            {
                if (Global.RecordStateIndex.Start != Global.RecordState)
                {
                    return;
                }

                MacroData keyBoardData = null;
                MacroData dataItem = null;

                bool isPress = ((flags & Win32.RI_KEY_BREAK) != Win32.RI_KEY_BREAK);

                // The recording hot key stops recording when pressed and is not recorded. Its
                // release arrives after the state has left Start, so it is dropped as well.
                if (_hotKeyId == usageId && isPress)
                {
                    btnRecord_PreviewMouseLeftButtonDown(null, null);
                    btnRecord_PreviewMouseLeftButtonUp(null, null);
                    return;
                }

                // A repeated press while the key is held is ignored. The count of this key's
                // presses minus its releases among the shown rows must be zero before a new press
                // is recorded. Example: after A down the count is 1, so repeated A downs are
                // skipped until A up brings it back to 0.
                if (isPress)
                {
                    int flag = 0;
                    foreach (MacroData data in _obscMacroDataRecord)
                    {
                        if (data.Keycode == usageId)
                        {
                            if (data.Keydown == false)
                            {
                                flag--;
                            }
                            else
                            {
                                flag++;
                            }
                        }
                    }

                    if (flag != 0)
                    {
                        return;
                    }
                }

                // A delay row comes before the key only when rows already exist and a delay mode
                // is chosen. The delay is written big-endian after its event byte, using the
                // smallest form: 300 ms gives DELAY_2, 0x01, 0x2C. Real-time mode measures the
                // time since _timePre, and custom mode uses the configured value. An interval
                // above 16777215 adds no delay.
                if (_obscMacroDataRecord.Count != 0 && _delayMode.Mode != DelayModeIndex.None)
                {
                    if (_delayMode.Mode == DelayModeIndex.Realtime)
                    {
                        int interval = 0;
                        TimerEx.GetTimeCost(_timePre, out interval, false);
                        if (interval <= 0xFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_1);
                            _recodingData.Add((byte)interval);
                            keyBoardData = new MacroData(Global.theme, (int)EventIndex.DELAY_1, string.Format("{0}毫秒延时", (float)interval));
                            keyBoardData.listDelay.Add(new MacroData.DelayParam((UInt32)interval, 0));
                        }
                        else if (interval <= 0xFFFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_2);
                            _recodingData.Add((byte)(interval >> 8));
                            _recodingData.Add((byte)interval);
                            keyBoardData = new MacroData(Global.theme, (int)EventIndex.DELAY_2, string.Format("{0}毫秒延时", (float)interval));
                            keyBoardData.listDelay.Add(new MacroData.DelayParam((UInt32)interval, 0));
                        }
                        else if (interval <= 0xFFFFFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_3);
                            _recodingData.Add((byte)(interval >> 16));
                            _recodingData.Add((byte)(interval >> 8));
                            _recodingData.Add((byte)interval);
                            keyBoardData = new MacroData(Global.theme, (int)EventIndex.DELAY_3, string.Format("{0}毫秒延时", (float)interval));
                            keyBoardData.listDelay.Add(new MacroData.DelayParam((UInt32)interval, 0));
                        }
                    }
                    else if (_delayMode.Mode == DelayModeIndex.Custom)
                    {
                        long delay = (long)_delayMode.DelayValue;
                        if (delay <= 0xFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_1);
                            _recodingData.Add((byte)delay);
                            keyBoardData = new MacroData(Global.theme, (int)EventIndex.DELAY_1, string.Format("{0}毫秒延时", (float)delay));
                            keyBoardData.listDelay.Add(new MacroData.DelayParam((UInt32)delay, 0));
                        }
                        else if (delay <= 0xFFFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_2);
                            _recodingData.Add((byte)(delay >> 8));
                            _recodingData.Add((byte)delay);
                            keyBoardData = new MacroData(Global.theme, (int)EventIndex.DELAY_2, string.Format("{0}毫秒延时", (float)delay));
                            keyBoardData.listDelay.Add(new MacroData.DelayParam((UInt32)delay, 0));
                        }
                        else if (delay <= 0xFFFFFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_3);
                            _recodingData.Add((byte)(delay >> 16));
                            _recodingData.Add((byte)(delay >> 8));
                            _recodingData.Add((byte)delay);
                            keyBoardData = new MacroData(Global.theme, (int)EventIndex.DELAY_3, string.Format("{0}毫秒延时", (float)delay));
                            keyBoardData.listDelay.Add(new MacroData.DelayParam((UInt32)delay, 0));
                        }
                    }
                    else if (_delayMode.Mode == DelayModeIndex.Random)
                    {
                        // A random delay stores its minimum and maximum as two big-endian 16-bit
                        // values after DELAY_RND, so only the low 16 bits of each bound are
                        // encoded.
                        _recodingData.Add((byte)EventIndex.DELAY_RND);
                        _recodingData.Add((byte)(_delayMode.RandomMinValue >> 8));
                        _recodingData.Add((byte)(_delayMode.RandomMinValue & 0xFF));
                        _recodingData.Add((byte)(_delayMode.RandomMaxValue >> 8));
                        _recodingData.Add((byte)(_delayMode.RandomMaxValue & 0xFF));
                        keyBoardData = new MacroData(Global.theme, (int)EventIndex.DELAY_RND, string.Format("{0} - {1} 毫秒随机延时", _delayMode.RandomMinValue, _delayMode.RandomMaxValue));
                        keyBoardData.listDelay.Add(new MacroData.DelayParam((UInt32)_delayMode.RandomMinValue, (UInt32)_delayMode.RandomMaxValue));
                    }
                }

                if (isPress)
                {
                    _recodingData.Add((byte)EventIndex.KEY_MAKE);
                    _recodingData.Add((byte)usageId);
                    string key = string.Format("{0}", KeysOperator.GetKeyString((byte)usageId));
                    dataItem = new MacroData(Global.theme, (int)EventIndex.KEY_MAKE, key);
                    dataItem.Keydown = true;
                    dataItem.Keycode = usageId;
                }
                else
                {
                    _recodingData.Add((byte)EventIndex.KEY_BREAK);
                    _recodingData.Add((byte)usageId);
                    string key = string.Format("{0}", KeysOperator.GetKeyString((byte)usageId));
                    dataItem = new MacroData(Global.theme, (int)EventIndex.KEY_BREAK, key);
                    dataItem.Keydown = false;
                    dataItem.Keycode = usageId;
                }

                // The limit is checked against the rows shown before this event is added. The
                // event's bytes are already in _recodingData, and stopping runs VerifyMacroKeyData
                // over them.
                int length = WsDeviceBase.GetValidActionCount(_obscMacroDataRecord);
                Global.DebugString(string.Format("macro item={0}, item count={1}", _obscMacroDataRecord.Count, length));
                if (length > MAX_MACRO_ITEM)
                {
                    this.btnRecord_PreviewMouseLeftButtonDown(null, null);
                    this.btnRecord_PreviewMouseLeftButtonUp(null, null);
                    // The limit message is shown from a background thread through the dispatcher.
                    // It therefore opens only after this input handler has returned, as a topmost
                    // modal box owned by the main window.
                    new Thread(() =>
                    {
                        this.Dispatcher.Invoke(new ThreadStart(() =>
                        {
                            Window dlgw = new DlgMsgBox(LangLibrary.Language.GetText(LangKey.MacroExceedLimit), "", 0);
                            dlgw.Topmost = true;
                            dlgw.Owner = _mainWnd;
                            dlgw.ShowDialog();
                        }));
                    })
                    { IsBackground = true }.Start();
                    return;
                }

                if (keyBoardData != null)
                {
                    _obscMacroDataRecord.Add(keyBoardData);
                    lvMacroData.ScrollIntoView(keyBoardData);
                }

                if (dataItem != null)
                {
                    dataItem.Show = true;
                    _obscMacroDataRecord.Add(dataItem);
                    lvMacroData.ScrollIntoView(dataItem);
                }

                // Every recorded key resets _timePre, so the next real-time delay is measured from
                // this event.
                TimerEx.GetCurrentTime(out _timePre);
            }
        }

        /// <summary>
        /// Handles one mouse packet in the same two modes as ParseKeyboardData. With mouse capture
        /// chosen and the pointer over tbInsertParam, a button press fills _macroInsert with a
        /// press/release pair. Otherwise, and only while recording, button changes are encoded,
        /// with an optional delay before them.
        /// </summary>
        private void ParseMouseData(MOUSE_INPUT_DATA data)
        {
            if (_insertEvent.EventType == InsertEventIndex.Mouse && tbInsertParam.IsMouseOver)
            {
                // Packets that carry motion are ignored here. When several button flags arrive
                // together, the last matching check decides the label and buttonCode.
                if (data.LastX == 0 && data.LastY == 0)
                {
                    byte buttonCode = 0xFF;
                    int keyState = 0;
                    if ((data.ButtonFlags & (ushort)RIMouseButtonFlags.LeftButtonDown) != 0)
                    {
                        tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.MouseLeftButton);
                        buttonCode = 0x00;
                        keyState = 1 << 0;
                    }

                    if ((data.ButtonFlags & (ushort)RIMouseButtonFlags.RightButtonDown) != 0)
                    {
                        tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.MouseRightButton);
                        buttonCode = 0x01;
                        keyState = 1 << 1;
                    }

                    if ((data.ButtonFlags & (ushort)RIMouseButtonFlags.MiddleButtonDown) != 0)
                    {
                        tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.MouseMiddleButton);
                        buttonCode = 0x02;
                        keyState = 1 << 2;
                    }

                    if ((data.ButtonFlags & 0x0100) != 0)
                    {
                        tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.VertexPositionMouseButton);
                        buttonCode = 0x04;
                        keyState = 1 << 4;
                    }

                    if ((data.ButtonFlags & 0x0040) != 0)
                    {
                        tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.VerticalPositionMouseButton);
                        buttonCode = 0x03;
                        keyState = 1 << 3;
                    }

                    if (buttonCode < 0x05)
                    {
                        _macroInsert.Clear();
                        MacroData df = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        df.Keydown = true;
                        // Mouse buttons use keycodes from 256 up, at 256 plus buttonCode, and a
                        // press carries the single-button mask 1 << buttonCode. Example: the right
                        // button, code 1, gets keycode 257 and mask 2.
                        df.Keycode = buttonCode + 256;
                        df.KeyState = keyState;

                        MacroData dl = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dl.Keydown = false;
                        dl.Keycode = buttonCode + 256;
                        dl.KeyState = 0;

                        _macroInsert.Add(df);
                        _macroInsert.Add(dl);
                    }
                }
            }
            else
            {
                if (Global.RecordStateIndex.Start != Global.RecordState)
                {
                    return;
                }
                
                // Past the step limit, recording stops and the limit message appears. For a left
                // press, the stop waits 50 ms on a background thread and happens only if recording
                // is still running. Any other packet stops recording at once, and the message is
                // shown only if the state is then Stop.
                if (WsDeviceBase.GetValidActionCount(_obscMacroDataRecord) > MAX_MACRO_ITEM)
                {
                    if ((data.ButtonFlags & (ushort)RIMouseButtonFlags.LeftButtonDown) != 0)
                    {
                        new Thread(() =>
                        {
                            Thread.Sleep(50);

                            if (Global.RecordState == Global.RecordStateIndex.Start)
                            {
                                this.Dispatcher.Invoke(new ThreadStart(() =>
                                {
                                    this.btnRecord_PreviewMouseLeftButtonDown(null, null);
                                    this.btnRecord_PreviewMouseLeftButtonUp(null, null);

                                    Window dlgw = new DlgMsgBox(LangLibrary.Language.GetText(LangKey.MacroExceedLimit), "", 0);
                                    dlgw.Topmost = true;
                                    dlgw.Owner = _mainWnd;
                                    dlgw.ShowDialog();
                                }));
                            }
                        })
                        { IsBackground = true }.Start();
                    }
                    else
                    {
                        this.btnRecord_PreviewMouseLeftButtonDown(null, null);
                        this.btnRecord_PreviewMouseLeftButtonUp(null, null);

                        new Thread(() =>
                        {
                            if (Global.RecordStateIndex.Stop == Global.RecordState)
                            {
                                this.Dispatcher.Invoke(new ThreadStart(() =>
                                {
                                    Window dlgw = new DlgMsgBox(LangLibrary.Language.GetText(LangKey.MacroExceedLimit), "", 0);
                                    dlgw.Topmost = true;
                                    dlgw.Owner = _mainWnd;
                                    dlgw.ShowDialog();
                                }));
                            }
                        })
                        { IsBackground = true }.Start();
                    }
                    return;
                }

                MacroData delayData = null;
                MacroData dataItem = null;

                int interval = 0;
                int x = data.LastX;
                int y = data.LastY;

                // Only button changes from a packet with no motion and no wheel flags are
                // recorded. Moves and wheel turns add nothing, but they still reset _timePre
                // further down.
                if (x == 0 && y == 0 
                    && (data.ButtonFlags & (ushort)RIMouseButtonFlags.MouseWheel) == 0 
                    && (data.ButtonFlags & (ushort)RIMouseButtonFlags.MouseHorizontalWheel) == 0)
                {
                    // When nothing has been recorded yet, no delay is added and the clock simply
                    // restarts.
                    if (_recodingData.Count == 0)
                    {
                        TimerEx.GetCurrentTime(out _timePre);
                    }
                    else if (_delayMode.Mode != DelayModeIndex.None)
                    {
                        if (_delayMode.Mode == DelayModeIndex.Realtime)
                        {
                            TimerEx.GetTimeCost(_timePre, out interval, false);
                            if (interval <= 0xFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_1);
                                _recodingData.Add((byte)interval);
                                delayData = new MacroData(Global.theme, (int)EventIndex.DELAY_1, string.Format("{0} {1} {2}", (float)interval, LangLibrary.Language.GetText(LangKey.Delay), LangLibrary.Language.GetText(LangKey.Millisecond)));
                                delayData.listDelay.Add(new MacroData.DelayParam((UInt32)interval, 0));
                            }
                            else if (interval <= 0xFFFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_2);
                                _recodingData.Add((byte)(interval >> 8));
                                _recodingData.Add((byte)interval);
                                delayData = new MacroData(Global.theme, (int)EventIndex.DELAY_2, string.Format("{0} {1} {2}", (float)interval, LangLibrary.Language.GetText(LangKey.Delay), LangLibrary.Language.GetText(LangKey.Millisecond)));
                                delayData.listDelay.Add(new MacroData.DelayParam((UInt32)interval, 0));
                            }
                            else if (interval <= 0xFFFFFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_3);
                                _recodingData.Add((byte)(interval >> 16));
                                _recodingData.Add((byte)(interval >> 8));
                                _recodingData.Add((byte)interval);
                                delayData = new MacroData(Global.theme, (int)EventIndex.DELAY_3, string.Format("{0} {1} {2}", (float)interval, LangLibrary.Language.GetText(LangKey.Delay), LangLibrary.Language.GetText(LangKey.Millisecond)));
                                delayData.listDelay.Add(new MacroData.DelayParam((UInt32)interval, 0));
                            }
                        }
                        else if (_delayMode.Mode == DelayModeIndex.Custom)
                        {
                            // Custom mode uses the configured DelayValue truncated to an int,
                            // encoded with the same size rules as the real-time case.
                            interval = (int)_delayMode.DelayValue;
                            if (interval <= 0xFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_1);
                                _recodingData.Add((byte)interval);
                                delayData = new MacroData(Global.theme, (int)EventIndex.DELAY_1, string.Format("{0} {1} {2}", (float)interval, LangLibrary.Language.GetText(LangKey.Delay), LangLibrary.Language.GetText(LangKey.Millisecond)));
                                delayData.listDelay.Add(new MacroData.DelayParam((UInt32)interval, 0));
                            }
                            else if (interval <= 0xFFFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_2);
                                _recodingData.Add((byte)(interval >> 8));
                                _recodingData.Add((byte)interval);
                                delayData = new MacroData(Global.theme, (int)EventIndex.DELAY_2, string.Format("{0} {1} {2}", (float)interval, LangLibrary.Language.GetText(LangKey.Delay), LangLibrary.Language.GetText(LangKey.Millisecond)));
                                delayData.listDelay.Add(new MacroData.DelayParam((UInt32)interval, 0));
                            }
                            else if (interval <= 0xFFFFFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_3);
                                _recodingData.Add((byte)(interval >> 16));
                                _recodingData.Add((byte)(interval >> 8));
                                _recodingData.Add((byte)interval);
                                delayData = new MacroData(Global.theme, (int)EventIndex.DELAY_3, string.Format("{0} {1} {2}", (float)interval, LangLibrary.Language.GetText(LangKey.Delay), LangLibrary.Language.GetText(LangKey.Millisecond)));
                                delayData.listDelay.Add(new MacroData.DelayParam((UInt32)interval, 0));
                            }
                        }
                        else if (_delayMode.Mode == DelayModeIndex.Random)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_RND);
                            _recodingData.Add((byte)(_delayMode.RandomMinValue >> 8));
                            _recodingData.Add((byte)(_delayMode.RandomMinValue & 0xFF));
                            _recodingData.Add((byte)(_delayMode.RandomMaxValue >> 8));
                            _recodingData.Add((byte)(_delayMode.RandomMaxValue & 0xFF));
                            delayData = new MacroData(Global.theme, (int)EventIndex.DELAY_RND, string.Format("{0} - {1} {2} {3}", _delayMode.RandomMinValue, _delayMode.RandomMaxValue, LangLibrary.Language.GetText(LangKey.Delay), LangLibrary.Language.GetText(LangKey.RandomMillisecond)));
                            delayData.listDelay.Add(new MacroData.DelayParam((UInt32)_delayMode.RandomMinValue, (UInt32)_delayMode.RandomMaxValue));
                        }
                    }

                    // _mouseButtonState is the mask of held buttons, and each BUTTON event stores
                    // the whole mask after the change. Example: left down, right down, left up
                    // record the masks Left, Left|Right and Right. A release row keeps the
                    // remaining mask as its KeyState.
                    if ((data.ButtonFlags & (ushort)RIMouseButtonFlags.LeftButtonDown) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState |= (byte)MacroKeyState.LeftButton;
                        _recodingData.Add((byte)_mouseButtonState);
                        byte buttonCode = 0;
                        dataItem = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dataItem.Keydown = true;
                        dataItem.Keycode = buttonCode + 256;
                        dataItem.KeyState = _mouseButtonState;
                    }

                    if ((data.ButtonFlags & (ushort)RIMouseButtonFlags.LeftButtonUp) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState &= (byte)(~MacroKeyState.LeftButton);
                        _recodingData.Add((byte)_mouseButtonState);
                        byte buttonCode = 0;
                        dataItem = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dataItem.Keydown = false;
                        dataItem.Keycode = buttonCode + 256;
                        dataItem.KeyState = _mouseButtonState;
                    }

                    if ((data.ButtonFlags & (ushort)RIMouseButtonFlags.RightButtonDown) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState |= (byte)MacroKeyState.RightButton;
                        _recodingData.Add((byte)_mouseButtonState);
                        byte buttonCode = 1;
                        dataItem = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dataItem.Keydown = true;
                        dataItem.Keycode = buttonCode + 256;
                        dataItem.KeyState = _mouseButtonState;
                    }

                    if ((data.ButtonFlags & (ushort)RIMouseButtonFlags.RightButtonUp) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState &= (byte)(~MacroKeyState.RightButton);
                        _recodingData.Add((byte)_mouseButtonState);
                        byte buttonCode = 1;
                        dataItem = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dataItem.Keydown = false;
                        dataItem.Keycode = buttonCode + 256;
                        dataItem.KeyState = _mouseButtonState;
                    }

                    if ((data.ButtonFlags & (ushort)RIMouseButtonFlags.MiddleButtonDown) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState |= (byte)MacroKeyState.MiddleButton;
                        _recodingData.Add((byte)_mouseButtonState);
                        byte buttonCode = 2;
                        dataItem = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dataItem.Keydown = true;
                        dataItem.Keycode = buttonCode + 256;
                        dataItem.KeyState = _mouseButtonState;
                    }

                    if ((data.ButtonFlags & (ushort)RIMouseButtonFlags.MiddleButtonUp) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState &= (byte)(~MacroKeyState.MiddleButton);
                        _recodingData.Add((byte)_mouseButtonState);
                        byte buttonCode = 2;
                        dataItem = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dataItem.Keydown = false;
                        dataItem.Keycode = buttonCode + 256;
                        dataItem.KeyState = _mouseButtonState;
                    }

                    // The two remaining buttons use the flag pairs 0x0100/0x0200 and
                    // 0x0040/0x0080, with button codes 4 and 3 and their own mask bits.
                    if ((data.ButtonFlags & 0x0100) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState |= (byte)MacroKeyState.Button4;
                        _recodingData.Add((byte)_mouseButtonState);
                        byte buttonCode = 4;
                        dataItem = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dataItem.Keydown = true;
                        dataItem.Keycode = buttonCode + 256;
                        dataItem.KeyState = _mouseButtonState;
                    }

                    if ((data.ButtonFlags & 0x0200) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState &= (byte)(~MacroKeyState.Button4);
                        _recodingData.Add((byte)_mouseButtonState);
                        byte buttonCode = 4;
                        dataItem = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dataItem.Keydown = false;
                        dataItem.Keycode = buttonCode + 256;
                        dataItem.KeyState = _mouseButtonState;
                    }

                    if ((data.ButtonFlags & 0x0040) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState |= (byte)MacroKeyState.Button3;
                        _recodingData.Add((byte)_mouseButtonState);
                        byte buttonCode = 3;
                        dataItem = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dataItem.Keydown = true;
                        dataItem.Keycode = buttonCode + 256;
                        dataItem.KeyState = _mouseButtonState;
                    }

                    if ((data.ButtonFlags & 0x0080) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState &= (byte)(~MacroKeyState.Button3);
                        _recodingData.Add((byte)_mouseButtonState);
                        byte buttonCode = 3;
                        dataItem = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                        dataItem.Keydown = false;
                        dataItem.Keycode = buttonCode + 256;
                        dataItem.KeyState = _mouseButtonState;
                    }
                }

                // The delay row is added before the button row, matching the byte order in
                // _recodingData.
                if (delayData != null)
                {
                    _obscMacroDataRecord.Add(delayData);
                    lvMacroData.ScrollIntoView(delayData);
                }

                if (dataItem != null)
                {
                    dataItem.Show = true;
                    _obscMacroDataRecord.Add(dataItem);
                    lvMacroData.ScrollIntoView(dataItem);
                }

                TimerEx.GetCurrentTime(out _timePre);
            }
        }
        #endregion

        #region private method - function operate
        /// <summary>
        /// Moves the selected row up one place. The old order goes to undo, and IDs and links are
        /// rebuilt. The selection handler is then run again by hand, because setting SelectedIndex
        /// fired it before the IDs were updated. btnUp is enabled only when
        /// lvMacroData_SelectionChanged allowed the move.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            int sourceIndex = lvMacroData.SelectedIndex;
            ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;

            _macroOperate.MacroRecord(datas);
            datas.Move(sourceIndex, sourceIndex - 1);
            lvMacroData.SelectedIndex = sourceIndex - 1;
            UpdateMacroData(lvMacroData);
            lvMacroData_SelectionChanged(lvMacroData, null);

            SaveMacro();
        }

        /// <summary>
        /// Same steps as btnUp_Click, in the other direction.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            int sourceIndex = lvMacroData.SelectedIndex;
            ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;

            _macroOperate.MacroRecord(datas);
            datas.Move(sourceIndex, sourceIndex + 1);
            lvMacroData.SelectedIndex = sourceIndex + 1;
            UpdateMacroData(lvMacroData);
            lvMacroData_SelectionChanged(lvMacroData, null);

            SaveMacro();
        }

        /// <summary>
        /// Reload, undo and redo replace the shown collection with one from _macroOperate and then
        /// save. _isIgnoreLostFucus stops a row's delay box that loses focus to the click from
        /// committing into the old rows.
        /// </summary>
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;
            ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
            ObservableCollection<MacroData> newDatas = _macroOperate.Reload(datas);
            // ItemsSource is set to null first, so the ListView drops its old rows even when the
            // same collection instance comes back.
            lvMacroData.ItemsSource = null;
            lvMacroData.ItemsSource = newDatas;

            SaveMacro();
        }

        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;
            ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
            ObservableCollection<MacroData> newDatas = _macroOperate.Undo(datas);
            lvMacroData.ItemsSource = null;
            lvMacroData.ItemsSource = newDatas;

            SaveMacro();
        }

        private void btnRedo_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;
            ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
            ObservableCollection<MacroData> newDatas = _macroOperate.Redo(datas);
            lvMacroData.ItemsSource = null;
            lvMacroData.ItemsSource = newDatas;

            SaveMacro();
        }

        /// <summary>
        /// Duplicates the selected row below itself. A button or key row, from either half of a
        /// pair, becomes a fresh press/release pair. A button code of 5 becomes a single WHEEL row
        /// copying Keydown, and any other row is cloned as is.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;
            int index = lvMacroData.SelectedIndex;
            if (-1 == index)
            {
                return;
            }

            ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;

            _macroOperate.MacroRecord(datas);
            _macroInsert.Clear();
            MacroData data = datas[index];
            if (data.EventId == (int)EventIndex.BUTTON)
            {
                byte buttonCode = (byte)(data.Keycode - 256);
                if (buttonCode < 5)
                {
                    MacroData md = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                    md.Keydown = true;
                    md.Keycode = buttonCode + 256;
                    // A fresh press gets the single-button mask, so the middle button, code 2,
                    // gets 4.
                    md.KeyState = 1 << buttonCode;
                    MacroData mu = new MacroData(Global.theme, (int)EventIndex.BUTTON, string.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Button), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[buttonCode])));
                    mu.Keydown = false;
                    mu.Keycode = buttonCode + 256;
                    mu.KeyState = 0;
                    _macroInsert.Add(md);
                    _macroInsert.Add(mu);
                }
                else if (buttonCode < 6)
                {
                    MacroData md = new MacroData(Global.theme, (int)EventIndex.WHEEL, data.Name);
                    md.Keydown = data.Keydown;
                    md.Keycode = buttonCode + 256;
                    _macroInsert.Add(md);
                }
            }
            else if (data.EventId == (int)EventIndex.KEY_MAKE || data.EventId == (int)EventIndex.KEY_BREAK)
            {
                int key = data.Keycode;
                string str = string.Format("{0}", KeysOperator.GetKeyString((byte)key));
                MacroData d = new MacroData(Global.theme, (int)EventIndex.KEY_MAKE, str);
                d.Keydown = true;
                d.Keycode = key;
                _macroInsert.Add(d);
                MacroData k = new MacroData(Global.theme, (int)EventIndex.KEY_BREAK, str);
                k.Keydown = false;
                k.Keycode = key;
                _macroInsert.Add(k);
            }
            else
            {
                _macroInsert.Add(data.Clone<MacroData>());
            }

            // The copy is inserted after the selected row (mode 1), so a pair copied from a
            // selected press lands after that press's release.
            InsertMacroItem(lvMacroData, 1, _macroInsert);

            SaveMacro();
        }

        /// <summary>
        /// Deletes the selected row, and its partner too when it is linked, then picks the next
        /// selection. Example: with rows A down, X, A up and row 0 selected, only X remains and is
        /// selected at 0. Deleting the last of two rows selects the first.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;

            int index = lvMacroData.SelectedIndex;
            if (-1 == index)
            {
                return;
            }

            ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
            _macroOperate.MacroRecord(datas);

            //处理按键联动
            int linkID = datas[index].LinkId;
            int step = 1;
            if (-1 != linkID)
            {
                MacroData data1 = datas[index];
                MacroData data2 = datas[linkID];
                datas.Remove(data1);
                datas.Remove(data2);
                step = 2;
            }
            else
            {
                datas.Remove(datas[index]);
            }
            UpdateMacroData(lvMacroData);
            int result = 0;
            if (index < datas.Count)
            {
                result = index;
            }
            else
            {
                // When the old index is past the end, the selection backs off by one row, or by
                // two for a removed pair, and becomes -1 once the list is empty.
                result = (datas.Count - step) < 0 ? -1 : (datas.Count - step);
            }

            lvMacroData.SelectedIndex = result;

            SaveMacro();
        }

        /// <summary>
        /// Empties the selected macro after a confirmation that names it. The old rows are recorded
        /// for undo first.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;
            if (lvMacro.SelectedIndex == -1)
            {
                btnClear.IsEnabled = false;
                return;
            }

            MacroInfo curInfo = lvMacro.SelectedItem as MacroInfo;
            DlgMsgBox dlg = new DlgMsgBox(String.Format("{0}", LangLibrary.Language.GetText(LangKey.ClearMacroMessage)), curInfo.Name, 1);
            dlg.ShowInTaskbar = false;
            dlg.Owner = _mainWnd;

            if (true == dlg.ShowDialog())
            {
                ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
                _macroOperate.MacroRecord(datas);
                datas.Clear();
                UpdateMacroData(lvMacroData);
                lvMacroData.SelectedIndex = -1;

                SaveMacro();

                btnClear.IsEnabled = false;
            }
        }
        #endregion


        #region private method - inputEvent operater

        /// <summary>
        /// Checking the default-delay option puts the cursor in its box with the text selected.
        /// </summary>
        private void chkbDelayDefalut_Checked(object sender, RoutedEventArgs e)
        {
            tbDelay.Focus();
            tbDelay.SelectAll();
        }

        /// <summary>
        /// Prepares tbInsertParam for the chosen insert type. A delay starts at "10", while key and
        /// mouse captures start empty with a matching capture style. The first call, from
        /// InitParameters, does not take focus.
        /// </summary>
        private void chkbInsertEvent_Checked(object sender, RoutedEventArgs e)
        {
            if (_insertEvent.EventType == InsertEventIndex.Delay)
            {
                tbInsertParam.Visibility = Visibility.Visible;
                if (_isFirstLoadPage == false)//解决插入页面进入时区域页面时文本框焦点丢失的问题
                {
                    tbInsertParam.Focus();
                }
                _isFirstLoadPage = false;
                tbInsertParam.SelectAll();
                tbInsertParam.Text = "10";
            }
            else
            {
                tbInsertParam.Visibility = Visibility.Visible;
                if (_isFirstLoadPage == false)//解决插入页面进入时区域页面时文本框焦点丢失的问题
                {
                    tbInsertParam.Focus();
                }
                _isFirstLoadPage = false;
                tbInsertParam.SelectAll();
                tbInsertParam.Text = "";

                if (_insertEvent.EventType == InsertEventIndex.Mouse)
                {
                    tbInsertParam.Style = FindResource("ButtonCaptureTextBoxStyle") as Style;
                }
                else
                {
                    tbInsertParam.Style = FindResource("KeyCaptureTextBoxStyle") as Style;
                }
            }
        }

        /// <summary>
        /// Key and mouse captures are filled by the raw input parsers, so the box is read-only for
        /// them and editable only for delays.
        /// </summary>
        private void tbInsertParam_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            switch (_insertEvent.EventType)
            {
                case InsertEventIndex.Keyboard:
                    tb.IsReadOnly = true;//禁用文本框输入事件
                    break;
                case InsertEventIndex.Mouse:
                    tb.IsReadOnly = true;//禁用文本框输入事件
                    break;
                case InsertEventIndex.Delay:
                    tb.IsReadOnly = false;
                    break;

            }
        }

        private void tbInsertParam_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb.IsFocused)
            {
                return;
            }
        }

        private void tbInsertParam_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            // 只读模式不刷新按钮状态
            if (_insertEvent.EventType == InsertEventIndex.Cursor)
            {
                return;
            }

            // Enables Insert when tbInsertParam holds text, a macro is selected, a delay is not
            // zero and the record button is enabled. The cursor type returns early and leaves the
            // button as it is.
            bool enable = (0 != tb.Text.Length && !(lvMacro.SelectedIndex < 0));

            if (enable && _insertEvent.EventType == InsertEventIndex.Delay)
            {
                enable = Convert.ToInt32(tb.Text) != 0;
            }

            btnInsertEvent.IsEnabled = enable && btnRecord.IsEnabled;
        }

        /// <summary>
        /// Enter normalizes the default delay and moves focus to its checkbox, turning empty or
        /// non-numeric text into "10". Any other input must be a single digit that leaves at most
        /// five digits once it replaces the selection. Example: "1234" accepts "5", but "12345"
        /// accepts a digit only when some text is selected.
        /// </summary>
        private void tbDelay_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            string strInput = e.Text;
            string strText = tb.Text;

            //屏蔽Enter按键
            if (e.Text == "\r")
            {
                //对延时值作界面显示处理
                if (strText != "" && Regex.IsMatch(strText, @"^[0-9]{0,5}$"))
                {
                    double value = Math.Round(double.Parse(strText));
                    if (value < 0)
                    {
                        tb.Text = "10";
                    }
                    if (value > MAX_DELAY_TIME)
                    {
                        tb.Text = MAX_DELAY_TIME.ToString();
                    }
                }
                else
                {
                    tb.Text = "10";
                }

                chkbDelayDefalut.Focus();
                return;
            }

            bool isMatch = Regex.IsMatch(strInput, @"^[0-9]$");
            if (isMatch)
            {
                isMatch = Regex.IsMatch(strText.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text), @"^[0-9]{0,5}$");
            }
            //禁止非法字符输入
            e.Handled = !isMatch;
        }

        //插入文本框默认例外文本格式处理
        private void tbInsertParam_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Applies the same filtering to the insert box. Enter is handled only for delays; in
            // other modes it passes through unchanged.
            TextBox tb = sender as TextBox;
            string strInput = e.Text;
            string strText = tb.Text;

            //插入延时前对延时值作界面显示处理
            if (strInput == "\r")
            {
                if (_insertEvent.EventType == InsertEventIndex.Delay)
                {
                    //对延时值作界面显示处理
                    if (strText != "" && Regex.IsMatch(strText, @"^[0-9]{0,5}$"))
                    {
                        double value = Math.Round(double.Parse(strText));
                        if (value < 0)
                        {
                            tb.Text = "10";
                        }
                        if (value > MAX_DELAY_TIME)
                        {
                            tb.Text = MAX_DELAY_TIME.ToString();
                        }
                    }
                    else
                    {
                        tb.Text = "10";
                    }

                    chkbInsertDelay.Focus();
                    return;
                }
            }
            else
            {
                bool isMatch = Regex.IsMatch(strInput, @"^[0-9]$");
                if (isMatch)
                {
                    isMatch = Regex.IsMatch(strText.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text), @"^[0-9]{0,5}$");
                }
                //禁止非法字符输入
                e.Handled = !isMatch;
            }
        }

        #endregion

        /// <summary>
        /// 保存至设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveToDevice_Click(object sender, RoutedEventArgs e)
        {
            // Once the device accepts the macros, the snapshot is taken again, so Save-to-device
            // stays off until the next change.
            if (_device.SaveMacros())
            {
                BackupMacro();
                btnSaveToDevice.IsEnabled = false;
            }
        }
    }
}
