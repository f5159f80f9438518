/*
 * Runs the macro editor page for a device, with the list of macros in lvMacro and the steps of the
 * chosen macro in lvMacroData. Recording moves Global.RecordState from Stop to Ready to Start and
 * back to Stop, driven by the record button's press and release handlers. While the state is
 * Start, raw keyboard and mouse input comes in through Global.RawInputDataArrived and is stored
 * twice: as bytes in _recodingData and as display rows in _obscMacroDataRecord. On stop, the byte
 * buffer is pruned and parsed by MacroBase into rows whose press and release halves are linked
 * through LinkId; those rows are merged into the selected macro and written to that macro's file.
 * Each edit records the list in _macroOperate, relinks it with UpdateMacroData and calls
 * SaveMacro, while CheckMacroNoChanged compares against the last device save to enable
 * btnSaveToDevice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BelteTor;
using LangLibrary;
using Microsoft.Win32;
using ToolLibrary;
using UiLibrary;

namespace OEMDriver.Pages
{
    public partial class PageMacroTg : PageMacro
    {

        /// <summary>
        /// Copies of DeviceBase.ObscMacroPkg taken by BackupMacro after the device accepted
        /// SaveMacros. CheckMacroNoChanged compares each package's byte encoding against these to
        /// decide whether btnSaveToDevice is enabled. The list stays empty until the first
        /// successful device save from this page.
        /// </summary>
        ObservableCollection<MacroPackage> _macroBackup = new ObservableCollection<MacroPackage>();
        /// <summary>
        /// Starting text of tbX and tbY. btnX_Click and btnY_Click also fall back to it when the
        /// box holds text that is not a plain integer.
        /// </summary>
        const int DEFAULT_CURSOR = 10;
        /// <summary>
        /// Lower bound for the cursor offsets stepped by the X/Y buttons. btnX_Click clamps to it
        /// and TimerX stops stepping once a value reaches it.
        /// </summary>
        const int MIN_CURSOR = -999;
        /// <summary>
        /// Upper bound paired with MIN_CURSOR, so stepping keeps offsets in -999..999. That is the
        /// same range the typing pattern in tbX_PreviewTextInput allows.
        /// </summary>
        const int MAX_CURSOR = 999;
        /// <summary>
        /// Used while tracing in realtime delay mode. Movements that arrive less than 5 ms after
        /// the last recorded event are summed here, added to the next recorded CURSOR step, and
        /// then reset to zero.
        /// </summary>
        int _preX;
        int _preY;

        /// <summary>
        /// Bound to chkbTrace: while set, relative mouse movement is recorded too.
        /// </summary>
        public bool IsTrace { get; set; }
        #region 初始化页面

        /// <summary>
        /// Named controls exist only after InitializeComponent, so it must run before
        /// InitParameters and InitPage, which set their data contexts, text and enabled state. The
        /// four handlers attached here live as long as the page object; the rest are attached on
        /// Loaded and removed on Unloaded.
        /// </summary>
        public PageMacroTg(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitParameters();
            InitPage();

            // Loaded and Unloaded bracket every subscription to events reached through type names,
            // so an unloaded page stops receiving raw input and list-item events.
            Loaded += PageMacro_Loaded;
            Unloaded += PageMacro_Unloaded;
            lvMacro.SelectionChanged += lvMacro_SelectionChanged;
            // The record button is handled on press and on release separately. The press advances
            // Global.RecordState, and the release acts on the state the press left.
            btnRecord.PreviewMouseLeftButtonDown += btnRecord_PreviewMouseLeftButtonDown;
            btnRecord.PreviewMouseLeftButtonUp += btnRecord_PreviewMouseLeftButtonUp;
        }
                

        /// <summary>
        /// Every subscription added here has a matching removal in PageMacro_Unloaded. The
        /// ListViewItemEventSetter and Global events are reached through their type names, so
        /// without the removal they would keep calling into this page after it leaves the screen. A
        /// second load would also attach a second copy of each handler.
        /// </summary>
        void PageMacro_Loaded(object sender, RoutedEventArgs e)
        {
            // Besides refreshing captions, LanguageChanged resets the random insert range and
            // clears the macro selection. Every load therefore starts with no macro chosen and an
            // empty step list.
            LanguageChanged();
            MouseDown += PageMacro_MouseDown;
            lvMacroData.DragOver += lvMacroData_DragOver;
            lvMacroData.Drop += lvMacroData_Drop;
            lvMacroData.SelectionChanged += lvMacroData_SelectionChanged;
            // These events come from controls inside each list item, and the sender carries the
            // index it belongs to. For the more button that is the macro index in Tag, for a delay
            // box the row position in Tag, and for the visibility checkbox the row position in
            // TabIndex.
            ListViewItemEventSetter.ButtonClick += btnMore_Click;
            ListViewItemEventSetter.tbGetFocus += tbDelay_GetFocus;
            ListViewItemEventSetter.tbPreviewTextInput += tbDelay_TextInput;
            ListViewItemEventSetter.tbLostFocus += tbDelay_LostFocus;
            ListViewItemEventSetter.PreviewRightButtonUpClick += MacroItem_PreviewMouseRightButtonUp;
            ListViewItemEventSetter.MacroVisbleChanged += MacroVisible_CheckedChanged;
            chkbMouse.Checked += chkbInsertEvent_Checked;
            chkbKeyboard.Checked += chkbInsertEvent_Checked;
            chkbInsertDelay.Checked += chkbInsertEvent_Checked;
            chkbCursor.Checked += chkbInsertEvent_Checked;
            chkbDelayDefalut.Checked += chkbDelayDefalut_Checked;
            chkbRandomDelay.Checked += ChkbRandomDelay_Checked;
            chkbInserRandomDelay.Checked += ChkbInserRandomDelay_Checked;
            chkbInserRandomDelay.Unchecked += ChkbInserRandomDelay_Checked;
            //app事件
            Global.RawInputDataArrived += RawInputDataArrived;
            Global.LanguageChanged += LanguageChanged;
            //判断宏编程是否使用
            DeviceBase.ClearMacroBindingCount();
            foreach (var item in Global.AllDevices)
            {
                item.CheckMacroFunction();
            }
        }

        /// <summary>
        /// Undoes each subscription made in PageMacro_Loaded, then lets each device re-check its
        /// macro bindings after the edits made on this page.
        /// </summary>
        void PageMacro_Unloaded(object sender, RoutedEventArgs e)
        {
            MouseDown -= PageMacro_MouseDown;
            lvMacroData.DragOver -= lvMacroData_DragOver;
            lvMacroData.Drop -= lvMacroData_Drop;
            lvMacroData.SelectionChanged -= lvMacroData_SelectionChanged;
            ListViewItemEventSetter.ButtonClick -= btnMore_Click;
            ListViewItemEventSetter.tbGetFocus -= tbDelay_GetFocus;
            ListViewItemEventSetter.tbPreviewTextInput -= tbDelay_TextInput;
            ListViewItemEventSetter.tbLostFocus -= tbDelay_LostFocus;
            ListViewItemEventSetter.PreviewRightButtonUpClick -= MacroItem_PreviewMouseRightButtonUp;
            ListViewItemEventSetter.MacroVisbleChanged -= MacroVisible_CheckedChanged;
            chkbMouse.Checked -= chkbInsertEvent_Checked;
            chkbKeyboard.Checked -= chkbInsertEvent_Checked;
            chkbInsertDelay.Checked -= chkbInsertEvent_Checked;
            chkbCursor.Checked -= chkbInsertEvent_Checked;
            chkbDelayDefalut.Checked -= chkbDelayDefalut_Checked;
            chkbRandomDelay.Checked -= ChkbRandomDelay_Checked;
            chkbInserRandomDelay.Checked -= ChkbInserRandomDelay_Checked;
            chkbInserRandomDelay.Unchecked -= ChkbInserRandomDelay_Checked;
            //app事件
            Global.RawInputDataArrived -= RawInputDataArrived;
            Global.LanguageChanged -= LanguageChanged;

            foreach (var item in Global.AllDevices)
            {
                item.CheckMacroFunction();
            }
        }

        /// <summary>
        /// Clicking an empty part of the page commits whichever numeric box has focus. An empty box
        /// gets its default, and focus moves to that box's own checkbox, so the box loses focus
        /// before the next action.
        /// </summary>
        void PageMacro_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Only the box that belongs to the checked recording delay option is examined. An
            // empty fixed delay becomes 10.
            if (chkbDelayDefalut.IsChecked == true)
            {
                if (tbDelay.IsFocused)
                {
                    if (tbDelay.Text == "")
                    {
                        tbDelay.Text = "10";
                    }
                    chkbDelayDefalut.Focus();
                }

            }
            else if (chkbRandomDelay.IsChecked == true)
            {
                // For the random recording delay, an empty minimum becomes 0 and an empty maximum
                // copies the minimum. A blank maximum therefore collapses the range to a fixed
                // delay: a minimum of 200 gives 200..200.
                if (tbRandomMin.IsFocused)
                {
                    if (tbRandomMin.Text == "")
                    {
                        tbRandomMin.Text = "0";
                    }
                    chkbRandomDelay.Focus();
                }
                else if (tbRandomMax.IsFocused)
                {
                    if (tbRandomMax.Text == "")
                    {
                        tbRandomMax.Text = tbRandomMin.Text;
                    }
                    chkbRandomDelay.Focus();
                }

            }
            // A fixed insert delay left empty becomes 10. The random insert boxes only lose focus
            // here; the check of that pair is left to RandomRange_LostFocus, which compares the
            // two values.
            if (chkbInsertDelay.IsChecked == true)
            {
                if (chkbInserRandomDelay.IsChecked == false)
                {
                    if (tbInsertParam.IsFocused)
                    {
                        if (tbInsertParam.Text == "")
                        {
                            tbInsertParam.Text = "10";
                        }
                        chkbInsertDelay.Focus();
                    }

                }
                else if (chkbInserRandomDelay.IsChecked == true)
                {
                    if (tbInsertRandomMin.IsFocused)
                    {
                        chkbInserRandomDelay.Focus();
                    }
                    else if (tbInsertRandomMax.IsFocused)
                    {
                        chkbInserRandomDelay.Focus();
                    }
                }
            }
            else if (chkbCursor.IsChecked == true)
            {
                if (tbX.IsFocused)
                {
                    chkbCursor.Focus();
                }
                else if (tbY.IsFocused)
                {
                    chkbCursor.Focus();
                }
            }
        }
        #endregion

        #region 初始化UI

        /// <summary>
        /// Switches the window between editing and recording. true shows the main window mask and
        /// this page's gridMask, keeps the main frame on top, and swaps the record button's image
        /// and caption; false undoes each of these. SetResourceReference keeps the image and
        /// caption tied to their resource keys, so later theme or language changes still update
        /// them.
        /// </summary>
        void SetRecordStatus(bool isRecording)
        {

            ((MainWindow)_mainWnd).ShowUiMask(isRecording);
            ((MainWindow)_mainWnd).SetMainFrameTop(isRecording);
            gridMask.Visibility = isRecording ? Visibility.Visible : Visibility.Hidden;
            btnRecord.SetResourceReference(ImageButton.NormalImageProperty, isRecording ? "Theme.Macro.StopRecord" : "Theme.Macro.StartRecord");
            btnRecord.SetResourceReference(Button.ContentProperty, isRecording ? "LangKey.StopRecording" : "LangKey.StartRecording");
        }

        /// <summary>
        /// Sets the page's starting state: realtime recording delays, keyboard as the insert type,
        /// and the recording hotkey.
        /// </summary>
        void InitParameters()
        {
            //记录上次录制起始时间
            TimerEx.GetCurrentTime(out _timePre);
            // One _delayMode object backs all delay controls, so choosing one delay option changes
            // what the others show. ParseKeyboardData and ParseMouseData read its Mode and values
            // for every recorded event.
            _delayMode.Mode = DelayModeIndex.Realtime;
            chkbDelay.DataContext = _delayMode;
            chkbDelayDefalut.DataContext = _delayMode;
            tbDelay.DataContext = _delayMode;
            chkbRandomDelay.DataContext = _delayMode;
            lbRandRange.DataContext = _delayMode;
            tbRandomMax.DataContext = _delayMode;
            tbRandomMin.DataContext = _delayMode;
            chkbTrace.DataContext = this;
            // Likewise, _insertEvent backs the four insert-type checkboxes. Its EventType decides
            // how the insert panel is laid out and which capture path RawInputDataArrived feeds.
            _insertEvent.EventType = InsertEventIndex.Keyboard;
            chkbMouse.DataContext = _insertEvent;
            chkbKeyboard.DataContext = _insertEvent;
            chkbInsertDelay.DataContext = _insertEvent;
            chkbCursor.DataContext = _insertEvent;
            // Insert stays disabled until a macro is selected and valid insert text exists. The
            // text-changed handlers and SetMacroNameFuntionButtonState enable it.
            btnInsertEvent.IsEnabled = false;
            // With _isFirstLoadPage set, the layout call below arranges the insert panel without
            // moving keyboard focus into tbInsertParam. That call clears the flag, so later
            // checkbox changes do focus the box. The method reads neither of its arguments, so
            // null is passed for both.
            _isFirstLoadPage = true;
            chkbInsertEvent_Checked(null, null);
            // The value is compared with the HID usage id of each key pressed while recording;
            // pressing that key stops the recording instead of being recorded. An ini value that
            // is not numeric makes Int32.Parse throw here.
            _hotKeyId = Int32.Parse(Global.Ini.GetValue("System", "RecordingKey", "41"));
        }

        /// <summary>
        /// Binds the toolbar buttons and both lists, and leaves the button states matching an
        /// unselected macro.
        /// </summary>
        void InitPage()
        {
            btnCopy.DataContext = this;
            btnDelete.DataContext = this;
            btnClear.DataContext = this;
            btnClear.IsEnabled = false;
            btnClear.Visibility = Visibility.Visible;
            // Reload, undo and redo bind to _macroOperate, the edit history that every list change
            // records into before altering the steps.
            btnReload.DataContext = _macroOperate;
            btnUndo.DataContext = _macroOperate;
            btnRedo.DataContext = _macroOperate;
            tbX.Text = DEFAULT_CURSOR.ToString();
            tbY.Text = DEFAULT_CURSOR.ToString();
            // The drag manager reorders lvMacroData rows. DragOver and Drop below tell it whether
            // a target row is allowed.
            _dragMgr = new ListViewDragDropManager<MacroData>(lvMacroData);
            lvMacroData.DataContext = this;
            // lvMacro shows DeviceBase.ObscMacroInfo, and code throughout this page uses the same
            // index into DeviceBase.ObscMacroPkg. The two collections must therefore keep the same
            // length and order; CreateMacro and both delete paths change them together.
            lvMacro.ItemsSource = DeviceBase.ObscMacroInfo;
            cmbbInsertPos.DataContext = this;
            // The Value of each entry is never read. cmbbInsertPos.SelectedIndex is passed
            // straight to InsertMacroItem as the insert mode, so "before" must stay at 0 and
            // "after" at 1.
            ObservableCollection<KeyValuePair<string, int>> combobox = new ObservableCollection<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("LangKey.InsertBefore",0),
                new KeyValuePair<string, int>("LangKey.InsertAfter",1),
            };

            cmbbInsertPos.ItemsSource = combobox;
            cmbbInsertPos.SelectedIndex = 0;
            // Both state methods run last, after lvMacro and tbX/tbY are set up, because they read
            // the selection and the cursor text.
            SetMacroNameFuntionButtonState();
            SetMacroDataFuntionButtonState();
        }

        /// <summary>
        /// Rebuilds captions that join two language strings, such as a label followed by the
        /// millisecond unit in parentheses, because a single resource key cannot hold them.
        /// </summary>
        void LanguageChanged()
        {
            chkbDelayDefalut.Content = string.Format("{0} ({1})", LangLibrary.Language.GetText(LangKey.Index51), LangLibrary.Language.GetText(LangKey.Millisecond));
            chkbRandomDelay.Content = string.Format("{0} ({1})", LangLibrary.Language.GetText(LangKey.Index52), LangLibrary.Language.GetText(LangKey.Millisecond));
            chkbInsertDelay.Content = string.Format("{0} ({1})", LangLibrary.Language.GetText(LangKey.Index36), LangLibrary.Language.GetText(LangKey.Millisecond));
            // Also resets the random insert range to 10..500 ms each time the language changes or
            // the page loads.
            tbInsertRandomMin.Text = "10";
            tbInsertRandomMax.Text = "500";
            // Dropping the selection makes lvMacro_SelectionChanged clear lvMacroData and disable
            // btnClear.
            lvMacro.SelectedIndex = -1;

            // These per-macro captions are plain strings on each MacroInfo, so they are rewritten
            // in the new language here. New entries get them in CreateMacro.
            foreach (var item in DeviceBase.ObscMacroInfo)
            {
                item.BindingKey = LangLibrary.Language.GetText(LangKey.MacroBinding);
                item.ItemKey = LangLibrary.Language.GetText(LangKey.MacroItem);
            }

        }

        #endregion

        #region 处理键鼠事件

        /// <summary>
        /// First half of a record click. In Stop it arms the recorder (Ready); in Start it requests
        /// a stop, after which VerifyMacroKeyData prunes the byte buffer before the release handler
        /// builds rows from it. A press while Ready does nothing. The hotkey and item-limit paths
        /// call this handler and the release handler back to back with null arguments to act as a
        /// click.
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
        /// Second half of a record click. In Ready it prepares and starts recording. In Stop it
        /// turns the pruned byte buffer into list rows, merges them with any existing steps, saves,
        /// and restores the UI.
        /// </summary>
        public override void btnRecord_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            switch (Global.RecordState)
            {
                case Global.RecordStateIndex.Stop:
                    SetRecordStatus(false);

                    // Puts back the pointer precision setting that was read when recording
                    // started.
                    TgFunction.SetMousePrecision(Global.IsHighPrecisionPointer);

                    // With an empty buffer nothing is rebuilt; the steps backed up at Ready, which
                    // VerifyMacroKeyData cleared, are put back.
                    if (_recodingData.Count > 0)
                    {
                        // The live rows shown during recording are discarded and rebuilt from the
                        // pruned byte buffer. _dictLink, _dictKeycode and _preMouseButtonState are
                        // passed by reference to MacroItem2MacroData, which keeps state in them
                        // across events, so they must start empty for every conversion.
                        _obscMacroDataRecord.Clear();
                        _dictLink.Clear();
                        _dictKeycode.Clear();
                        _preMouseButtonState = 0;
                        int datacnt = _recodingData.Count;
                        // MacroBase is given a buffer of exactly the recorded length and filled
                        // byte by byte; parse_macro_data then splits it into EventList.
                        MacroBase macroBase = new MacroBase(0, (uint)datacnt);
                        for (int i = 0; i < datacnt; i++)
                        {
                            macroBase.Data[i] = _recodingData[i];
                        }

                        macroBase.parse_macro_data();
                        //处理链接相关
                        int viewIndex = 0;
                        // Each event is converted together with the id of the event after it, or 0
                        // after the last one. Events that convert to null get no row, and
                        // viewIndex only advances when a row is added. viewIndex therefore always
                        // equals the new row's position in _obscMacroDataRecord.
                        for (int i = 0; i < macroBase.EventList.Count; i++)
                        {
                            int nextEvent = 0;//0==保留
                            if (i + 1 < macroBase.EventList.Count)
                            {
                                nextEvent = macroBase.EventList[i + 1].evt_id;
                            }
                            MacroData macroData = MacroBase.MacroItem2MacroData(macroBase.EventList[i], nextEvent, _obscMacroDataRecord, viewIndex, ref _preMouseButtonState, ref _dictLink, ref _dictKeycode, Global.theme);
                            if (macroData != null)
                            {
                                _obscMacroDataRecord.Add(macroData);
                                viewIndex++;
                            }
                        }
                        //链接
                        int record_Cnt = _macroDatasBackup.Count;

                        // Each pair is written in both directions, so either half can find its
                        // partner.
                        foreach (var item in _dictLink)
                        {
                            _obscMacroDataRecord[item.Key].LinkId = item.Value + record_Cnt;
                            _obscMacroDataRecord[item.Value].LinkId = item.Key + record_Cnt;
                        }




                        //判断是否新添加宏或添加在原有数据上
                        if (lvMacro.SelectedIndex == -1)
                        {
                            ObservableCollection<MacroInfo> macroInfos = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;
                            CreateMacro(macroInfos);
                        }
                        else
                        {
                            // The existing steps come first, then the new ones. IDs are renumbered
                            // 0..n-1 so that ID equals position, which
                            // lvMacroData_SelectionChanged relies on.
                            _macroDatasBackup.AddRange(_obscMacroDataRecord);

                            _obscMacroDataRecord.Clear();
                            int id = 0;

                            foreach (var item in _macroDatasBackup)
                            {
                                item.ID = id;
                                _obscMacroDataRecord.Add(item);
                                id++;
                            }
                        }

                        // The package and the list view each get their own clone. Edits in the
                        // view therefore reach the package only through a later WriteMacroData or
                        // tbDelay_LostFocus.
                        DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroData = ObjectOperator.Clone(_obscMacroDataRecord) as ObservableCollection<MacroData>;
                        lvMacroData.ItemsSource = ObjectOperator.Clone(_obscMacroDataRecord) as ObservableCollection<MacroData>;
                        // SaveMacro reads lvMacroData.ItemsSource, which is a separate clone, so
                        // clearing _obscMacroDataRecord right after does not empty what gets
                        // saved.
                        SaveMacro();
                        _obscMacroDataRecord.Clear();
                    }
                    else
                    {
                        RestoreMacroDataBackup();
                    }

                    break;
                case Global.RecordStateIndex.Ready:
                    // For a new recording, the byte buffer and the button bitmask start empty.
                    SetRecordStatus(true);
                    _recodingData.Clear();
                    _mouseButtonState = 0;

                    // If the step list is empty, recording goes into _obscMacroDataRecord
                    // directly. Otherwise recording continues in the collection the list already
                    // shows, so new rows appear after the old ones, and BackupMacroData keeps a
                    // separate list of the old rows for the merge at Stop. VerifyMacroKeyData
                    // clears that shared collection before the merge.
                    int cnt = lvMacroData.Items.Count;
                    if (cnt == 0)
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

                    // Pointer precision is turned off while recording, presumably so that relative
                    // mouse movement is captured unscaled; the user's setting is read first so that
                    // Stop restores it. _preX and _preY hold motion not yet written to the buffer.
                    Global.IsHighPrecisionPointer = GdiPlus.IsMousePrecisionOn();
                    TgFunction.SetMousePrecision(false);
                    _preX = _preY = 0;
                    // The state becomes Start only after setup is complete, because
                    // RawInputDataArrived ignores input for recording in any other state.
                    Global.RecordState = Global.RecordStateIndex.Start;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Walks the byte buffer record by record, using the fixed record length of each event id,
        /// and keeps only complete records: a press must find its later release. The kept records
        /// are written back into _recodingData in their original order, and their count is
        /// returned.
        /// </summary>
        int VerifyMacroKeyData()
        {
            //数据加工
            List<MacroDataCheck> macroDataChecks = new List<MacroDataCheck>();
            // ToArray makes a separate copy, so records can still be read from it after
            // _recodingData is cleared below.
            var source = _recodingData.ToArray();
            int datacnt = _recodingData.Count;
            for (int i = 0, step; i < datacnt; i += step)
            {
                step = 0;
                // Record lengths in bytes include the id byte. DELAY_1, DELAY_2 and DELAY_3 carry
                // one, two and three data bytes; CURSOR and DELAY_RND carry two 16-bit values;
                // BUTTON, WHEEL and key records carry one byte. These lengths match what
                // ParseKeyboardData and ParseMouseData write.
                switch ((EventIndex)_recodingData[i])
                {
                    case EventIndex.DELAY_1:
                        step = 2;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.DELAY_3:
                        step = 4;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.DELAY_2:
                        step = 3;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.CURSOR:
                        step = 5;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.BUTTON:
                        step = 2;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.WHEEL:
                        step = 2;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.DELAY_RND:
                        step = 5;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.DIGITIZER:
                        step = 6;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.MEDIA_MAKE:
                        step = 3;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.MEDIA_BREAK:
                        step = 3;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.KEY_MAKE:
                        step = 2;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.POWER_MAKE:
                        step = 2;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.KEY_BREAK:
                    case EventIndex.BUTTON_BREAK:
                        step = 2;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.POWER_BREAK:
                        step = 2;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    case EventIndex.BUTTON_MAKE:
                        step = 2;
                        macroDataChecks.Add(new MacroDataCheck(i, step, source));
                        break;
                    // An unknown id means the rest of the buffer cannot be split, so the walk
                    // stops and everything from that byte on is dropped.
                    default:
                        i = datacnt;
                        break;
                }
            }

            List<MacroDataCheck> macroDataList = new List<MacroDataCheck>();
            // Both outputs are emptied. _recodingData is refilled from the kept records, and the
            // live rows are rebuilt from those bytes later by the release handler.
            _recodingData.Clear();
            _obscMacroDataRecord.Clear();
            //检查数据完整
            foreach (var item in macroDataChecks)
            {
                // A record not already marked complete searches for a partner; the first one that
                // fits is taken and both are marked. The !item1.Integrity test lets each closing
                // record pair with only one opener, and openers are visited in buffer order. For
                // example, a left button press writes BUTTON with state 1 and its release writes
                // BUTTON with state 0, so the two pair.
                if (!item.Integrity)
                {
                    foreach (var item1 in macroDataChecks)
                    {
                        // For a BUTTON event, a record with a non-zero state code is closed by a
                        // later record whose state code is zero.
                        if (item.Evt == (int)EventIndex.BUTTON && item.StateCode != 0)
                        {
                            if (item1.Pos > item.Pos && item1.StateCode == 0 && !item1.Integrity)
                            {
                                item.Integrity = item1.Integrity = true;
                                break;
                            }
                        }
                        else if ((item.Evt == (int)EventIndex.KEY_MAKE || item.Evt == (int)EventIndex.POWER_MAKE || item.Evt == (int)EventIndex.MEDIA_MAKE || item.Evt == (int)EventIndex.BUTTON_MAKE) &&
                                 (item1.Pos > item.Pos && item1.Evt == item.Evt + 1 &&
                                  item1.StateCode == item.StateCode && !item1.Integrity))
                        {
                            item.Integrity = item1.Integrity = true;
                            break;
                        }
                    }
                }
                // Unmarked records that found no partner are left out. A record marked later as
                // another record's partner is still appended when the loop reaches it, so the byte
                // order does not change.
                if (item.Integrity)
                {
                    foreach (var item1 in item.Data)
                    {
                        _recodingData.Add(item1);
                    }
                    macroDataList.Add(item);
                }

            }

            return macroDataList.Count;
        }

        /// <summary>
        /// Returns at once and writes on a background thread after 20 ms. The write itself runs on
        /// the UI thread through the Dispatcher.Invoke in WriteMacroData. Each call schedules its
        /// own write of whatever lvMacroData shows at that moment.
        /// </summary>
        void SaveMacro()
        {
            //延时以确保数据写入结束
            new Thread(delegate ()
            {
                Thread.Sleep(20);
                WriteMacroData();
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stores the shown steps into the selected package and its file, keeping both lists
        /// disabled while it does so. A macro must be selected, because the selected index and item
        /// are used without checks. A macro left with no steps has its Binding set back to 0.
        /// </summary>
        void WriteMacroData()
        {
            base.Dispatcher.Invoke(new Action(() =>
            {
                ObservableCollection<MacroData> listDatas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
                MacroInfo selectedMacroInfo = lvMacro.SelectedItem as MacroInfo;
                lvMacro.IsEnabled = false;
                lvMacroData.IsEnabled = false;

                DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroData = ObjectOperator.Clone(listDatas) as ObservableCollection<MacroData>;
                selectedMacroInfo.ItemCount = listDatas.Count;

                if (selectedMacroInfo.ItemCount == 0)
                {
                    selectedMacroInfo.Binding = 0;
                }

                DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroInfo = selectedMacroInfo;
                // btnClear follows the step count only when the file was written; after a failed
                // write it keeps its previous state.
                if (ExportMacro(DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex]))
                {
                    btnClear.IsEnabled = selectedMacroInfo.ItemCount > 0;
                }

                lvMacro.IsEnabled = true;
                lvMacroData.IsEnabled = true;
                // Once the macro holds MAX_MACRO_ITEM steps, recording is turned off, and
                // inserting with it.
                btnRecord.IsEnabled = listDatas.Count < MAX_MACRO_ITEM;
                if (!btnRecord.IsEnabled)
                {
                    btnInsertEvent.IsEnabled = false;
                }
            }));
        }

        /// <summary>
        /// Builds a new list holding the same row objects as datas. Later adds to or clears of
        /// datas leave this list intact, although the rows themselves are shared.
        /// </summary>
        void BackupMacroData(ObservableCollection<MacroData> datas)
        {
            _macroDatasBackup.Clear();
            MacroData[] backup = new MacroData[datas.Count];
            datas.CopyTo(backup, 0);
            _macroDatasBackup = new List<MacroData>(backup);
        }

        /// <summary>
        /// 宏名称列表选择项更改处理事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void lvMacro_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Loads the chosen macro's steps into lvMacroData. Edit history and link state belong
            // to one macro, so they are cleared first.
            ListView lv = (ListView)sender;
            int index = lv.SelectedIndex;
            // No selection, or an index past the end of the shared list, empties the step view.
            if (-1 == index || index >= DeviceBase.ObscMacroInfo.Count)
            {
                lvMacroData.ItemsSource = null;
                btnClear.IsEnabled = false;
                return;
            }
            _macroOperate.Clear();
            SetMacroNameFuntionButtonState();
            _dictLink.Clear();
            _dictKeycode.Clear();
            _preMouseButtonState = 0;

            lvMacroData.ItemsSource = null;
            // The view gets a copy made by MacroBase.CopyMacro, so editing rows does not change
            // the stored package until a save.
            lvMacroData.ItemsSource = MacroBase.CopyMacro(DeviceBase.ObscMacroPkg[index].macroData);
            lvMacroData.SelectedIndex = -1;
            // At MAX_MACRO_ITEM steps, recording and inserting are disabled.
            btnRecord.IsEnabled = DeviceBase.ObscMacroPkg[index].macroData.Count < MAX_MACRO_ITEM;
            if (!btnRecord.IsEnabled)
            {
                btnInsertEvent.IsEnabled = false;
            }
            SetMacroDataFuntionButtonState();
        }

        /// <summary>
        /// 根据主按键是否可视参数更改相关宏延时是否隐藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MacroVisible_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Keeps the visibility of a row's linked partner in step with the row's checkbox. The
            // checkbox's TabIndex holds the row position.
            CheckBox chkb = sender as CheckBox;
            ObservableCollection<MacroData> source = lvMacroData.ItemsSource as ObservableCollection<MacroData>;

            int index = source[chkb.TabIndex].LinkId;
            if (-1 != index)
            {
                MacroData macroData = source[index];
                macroData.Show = chkb.IsChecked == true;
                // _linkKey flips on each event from a linked row, so of two consecutive linked
                // events only the second one reaches SaveMacro. A row with no link leaves the flag
                // as it is, and saves whenever the flag is false.
                if (!_linkKey)
                {
                    _linkKey = true;
                }
                else
                {
                    _linkKey = false;
                }
            }

            if (!_linkKey)
            {
                SaveMacro();
            }
        }

        /// <summary>
        /// Enter moves focus to the next control instead of typing. Other input is accepted only if
        /// the text, with the input inserted at the caret, is still a number with at most one
        /// decimal point. "12" plus "." gives "12." and is accepted; "1.2" plus "." is refused. Any
        /// selected text is not removed before the check.
        /// </summary>
        void TextBoxDelay_PreviewInputEvent(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (e.Text == "\r")
            {
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return;
            }
            var regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");    //这个是判断有没有小数点的
            e.Handled = !regex.IsMatch((textBox.Text).Insert(textBox.SelectionStart, e.Text));
            textBox.Text = textBox.Text.Trim();

        }

        /// <summary>
        /// 更改宏列表中选择项更改处理事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void lvMacroData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also called with null arguments after a drop or a move, so that button states follow
            // the new order.
            ListView lv = (ListView)sender;
            int index2 = lv.SelectedIndex;
            if (-1 < index2)
            {
                ObservableCollection<MacroData> source = lv.ItemsSource as ObservableCollection<MacroData>;
                // The clone taken here, at selection time, is the snapshot lvMacroData_Drop
                // records into the edit history, since a drag starts from the selected row.
                _selectedDatas = ObjectOperator.Clone(source);
                // After UpdateMacroData, ID equals list position, so comparing it with the
                // selected index marks exactly that one row.
                foreach (var item in source)
                {
                    item.IsSelected = index2 == item.ID;
                }

                // Shows the link marker on the partner of the selected press or release.
                if (source[index2].LinkId != -1)
                {
                    source[source[index2].LinkId].LinkVisible = Visibility.Visible;
                }

                //设置宏功能按钮状态
                SetMacroDataFuntionButtonState();

                //设置上移下移按钮状态
                btnUp.IsEnabled = (index2 != 0) && ((index2 - 1) != (source[index2].LinkId)) && IsAllowItemMove(lv, index2, index2 - 1);

                // SetMacroDataFuntionButtonState has just enabled both buttons, and these lines
                // narrow that. A move is refused at the list edge, into the partner's slot right
                // next to the row, or wherever IsAllowItemMove objects. With row 3 linked to row
                // 2, Up is off because index2 - 1 equals the LinkId.
                btnDown.IsEnabled = (lv.Items.Count != (index2 + 1)) && ((index2 + 1) != (source[index2].LinkId)) && IsAllowItemMove(lv, index2, index2 + 1);

            }
        }

        /// <summary>
        /// Enables the macro-level buttons for a valid selection and decides whether Insert is
        /// allowed. In cursor mode both offsets must be an optional minus plus 1-5 digits, not both
        /// zero, with a macro selected: "-5" and "0" enables Insert, "0" and "0" does not. Other
        /// modes need non-empty tbInsertParam text and a selection.
        /// </summary>
        void SetMacroNameFuntionButtonState()
        {
            var index = lvMacro.SelectedIndex;
            if ((-1 != index) && (index < DeviceBase.ObscMacroPkg.Count))
            {
                btnDel.IsEnabled = btnExport.IsEnabled = true;
                btnClear.IsEnabled = DeviceBase.ObscMacroPkg[index].macroData.Count > 0;
            }
            else
            {
                btnDel.IsEnabled = btnExport.IsEnabled = false;
                btnClear.IsEnabled = false;
            }

            if (_insertEvent.EventType == InsertEventIndex.Cursor)
            {
                if (tbX.Text.Length == 0 || tbY.Text.Length == 0)
                {
                    btnInsertEvent.IsEnabled = false;
                    return;
                }


                bool flag = Regex.IsMatch(tbX.Text, "^-?[0-9]{1,5}$") && Regex.IsMatch(tbY.Text, "^-?[0-9]{1,5}$");
                if (flag)
                {
                    flag = (Convert.ToInt32(tbX.Text) != 0 || Convert.ToInt32(tbY.Text) != 0) && !(lvMacro.SelectedIndex < 0);
                }
                btnInsertEvent.IsEnabled = flag;
            }
            else
            {
                btnInsertEvent.IsEnabled = tbInsertParam.Text.Length != 0 && !(lvMacro.SelectedIndex < 0);
            }
        }

        /// <summary>
        /// Enables Up and Down whenever a row is selected; lvMacroData_SelectionChanged narrows
        /// that afterwards.
        /// </summary>
        void SetMacroDataFuntionButtonState()
        {
            int index2 = lvMacroData.SelectedIndex;
            if (-1 == index2)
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
        /// Renumbers every row's ID to its position and re-pairs press and release rows (BUTTON,
        /// KEY_MAKE, KEY_BREAK) by keycode. Each press waits in _dictKeycode under its position,
        /// and a release links to a waiting press with the same keycode, which then stops waiting.
        /// Example: A down, B down, A up, B up at positions 0..3 give links 2↔0 and 3↔1.
        /// </summary>
        void UpdateMacroData(ListView lv)
        {
            int a = 0;
            _dictKeycode.Clear();
            _dictLink.Clear();
            foreach (MacroData item in lv.ItemsSource)
            {
                if ((int)EventIndex.BUTTON == item.EventId || (int)EventIndex.KEY_BREAK == item.EventId || (int)EventIndex.KEY_MAKE == item.EventId)
                {
                    if (item.Keydown)
                    {
                        _dictKeycode.Add(a, item.Keycode);
                    }
                    else
                    {
                        foreach (var item2 in _dictKeycode)
                        {
                            if (item2.Value == item.Keycode)
                            {
                                _dictLink.Add(a, item2.Key);
                                // The entry is removed just before the break, so the enumeration
                                // of _dictKeycode never continues over a changed dictionary.
                                _dictKeycode.Remove(item2.Key);
                                break;
                            }
                        }
                    }
                }
                item.ID = a;
                a++;
            }

            ObservableCollection<MacroData> source = lv.ItemsSource as ObservableCollection<MacroData>;
            // Links are written in both directions, after all IDs are final.
            foreach (var item in _dictLink)
            {
                source[item.Key].LinkId = item.Value;
                source[item.Value].LinkId = item.Key;
            }
        }

        /// <summary>
        /// Runs only when DragOver allowed the last target. The history gets the order from when
        /// the row was selected. UpdateMacroData then renumbers and relinks the order the list has
        /// now, and the result is saved.
        /// </summary>
        void lvMacroData_Drop(object sender, DragEventArgs e)
        {
            if (!_dragMgr.DisableDrop)
            {
                _macroOperate.MacroRecord(_selectedDatas);
                ListView lv = sender as ListView;
                UpdateMacroData(lv);
                lvMacroData_SelectionChanged(sender, null);
                SaveMacro();
            }
        }

        /// <summary>
        /// Decides whether the row at srcID may move to dstID without a press ending up after its
        /// own release, or crossing a neighbouring press of the same key. Rows without a link may
        /// always move.
        /// </summary>
        bool IsAllowItemMove(ListView lv, int srcID, int dstID)
        {
            ObservableCollection<MacroData> source = lv.ItemsSource as ObservableCollection<MacroData>;

            int linkId = source[srcID].LinkId;
            bool flag = true;

            if (-1 != linkId)
            {
                // Reaching or passing the partner is refused. For a row at 2 linked to 5, any
                // dstID of 5 or more is refused, while 4 is still checked below.
                if (((linkId < srcID) && (dstID <= linkId)) || ((linkId > srcID) && (dstID >= linkId)))
                {
                    flag = false;
                }
                else
                {
                    int linkIdBackup = -1;
                    flag = true;
                    // A press may not move to or before the nearest earlier release with the same
                    // keycode. With A down 0, A up 1, A down 2, A up 3, moving row 2 to 1 finds
                    // the release at 1 and is refused.
                    if (source[srcID].Keydown)//按下
                    {
                        for (int i = srcID - 1; i >= 0; i--)
                        {
                            if ((source[i].Keycode == source[srcID].Keycode) && (!source[i].Keydown))
                            {
                                linkIdBackup = i;
                                break;
                            }
                        }

                        if (dstID <= linkIdBackup)
                        {
                            flag = false;
                        }
                    }
                    else
                    {
                        // For a release, the bound is the nearest later press with the same
                        // keycode. It starts at the list length, so when no such press exists only
                        // the partner test above applies.
                        int cnt = source.Count;
                        linkIdBackup = cnt;
                        for (int i = srcID + 1; i < cnt; i++)
                        {
                            if ((source[i].Keycode == source[srcID].Keycode) && (source[i].Keydown))
                            {
                                linkIdBackup = i;
                                break;
                            }
                        }

                        if (dstID >= linkIdBackup)
                        {
                            flag = false;
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Checks each hovered row while the selected row is dragged. The row is tinted red when a
        /// drop there would be refused, and the list scrolls so the next row in the drag direction
        /// is visible.
        /// </summary>
        void lvMacroData_DragOver(object sender, DragEventArgs e)
        {
            ListView lv = sender as ListView;
            int itemIndex = lv.SelectedIndex;
            int index = _dragMgr.IndexUnderDragCursor;
            ObservableCollection<MacroData> source = lv.ItemsSource as ObservableCollection<MacroData>;
            // Below the last row there is no row to check or colour; the manager refuses the drop there.
            if (index < 0)
            {
                return;
            }

            // The verdict is stored in the drag manager; lvMacroData_Drop reads it to decide
            // whether to commit the move.
            _dragMgr.DisableDrop = !IsAllowItemMove(lv, itemIndex, index);


            if (_dragMgr.DisableDrop)
            {
                source[index].DragColorString = "#FF0000";
            }
            else
            {
                source[index].DragColorString = source[index].HoverColorString;
            }


            //拖拽滚动条调节
            if (!_dragMgr.DisableDrop)
            {
                // The target is compared with the previous allowed target: moving down brings the
                // row below into view, otherwise the row above. _predragIndex only advances on
                // allowed targets.
                if (index > _predragIndex)
                {
                    if (lv.Items.Count > (index + 1))
                    {
                        lv.ScrollIntoView(lv.Items[index + 1]);
                    }
                }
                else
                {
                    if (0 < index)
                    {
                        lv.ScrollIntoView(lv.Items[index - 1]);
                    }
                }
                _predragIndex = index;
            }
        }

        /// <summary>
        /// Appends a macro at the end of the shared list, gives it a unique name, writes its file
        /// and selects it. Selecting it loads its steps through lvMacro_SelectionChanged.
        /// </summary>
        void CreateMacro(ObservableCollection<MacroInfo> macroInfos, string newName = "", MacroPackage macroPkg = null)
        {
            int id = macroInfos.Count;
            string macroName = "";
            // A given name goes through CheckMacroName with oldName "", so a clash gets a numbered
            // suffix.
            if (newName != "")
            {
                macroName = newName;
                CheckMacroName(macroInfos, id, "", ref macroName);
            }
            else
            {
                // Without a name, the first "Macro N" not already in use is taken, counting from
                // 1. With "Macro 1" and "Macro 2" present this gives "Macro 3"; with an empty list
                // the inner loop sees no names and "Macro 1" stands.
                bool getNew = false;
                int inc = 1;
                do
                {
                    macroName = String.Format("Macro {0}", inc);
                    foreach (MacroInfo info in macroInfos)
                    {
                        if (info.Name.CompareTo(macroName) == 0)
                        {
                            getNew = true;
                            break;
                        }
                        getNew = false;
                    }
                    inc++;
                } while (getNew);
            }
            // The file name comes from TheId, which Global.AutoAssignId picks from the ids already
            // in use and which is cast to byte. ID and the displayed Index follow list position
            // instead (id and id + 1).
            List<int> keys = new List<int>();
            foreach (var item in macroInfos)
            {
                keys.Add(item.TheId);
            }
            byte themId = (byte)Global.AutoAssignId(keys);
            MacroInfo macroInfo = new MacroInfo(string.Format("{0}", id + 1), macroName, id, themId);
            macroInfo.BindingKey = LangLibrary.Language.GetText(LangKey.MacroBinding);
            macroInfo.ItemKey = LangLibrary.Language.GetText(LangKey.MacroItem);
            // An imported package keeps its steps and play settings and takes the new entry's info.
            if (macroPkg == null)
            {
                macroPkg = new MacroPackage();
            }
            macroInfo.PlayMode = macroPkg.macroInfo.PlayMode;
            macroInfo.PlayTime = macroPkg.macroInfo.PlayTime;
            macroInfo.ItemCount = macroPkg.macroData.Count;
            macroPkg.macroInfo = macroInfo;
            // Package, file and info are all in place before the selection change at the end,
            // because lvMacro_SelectionChanged reads the package at the new index.
            DeviceBase.ObscMacroPkg.Add(macroPkg);
            ExportMacro(macroPkg);
            macroInfos.Add(macroInfo);
            lvMacro.SelectedIndex = id;
        }

        /// <summary>
        /// Removes the file that ExportMacro wrote for this TheId; a missing file is skipped.
        /// </summary>
        public void DeleteMacroFile(int theId)
        {
            string path = String.Format("{0}\\{1:D}." + MacroBase.FILE_EXT, Global.MacroDirectory, theId);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Reads the whole file and lets MacroPackage.ByteToMacroPackage build the package. The
        /// result is null if that call leaves it unset, which btnImport_Click checks. Errors
        /// opening the file are not caught here.
        /// </summary>
        public MacroPackage ImportMacro(string fileName)
        {
            MacroPackage package = null;

            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                byte[] data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
                fs.Close();
                MacroPackage.ByteToMacroPackage(data, ref package, Global.theme);
            }

            return package;
        }

        /// <summary>
        /// Writes the package to the macro folder under its TheId, replacing any earlier file,
        /// encoded for the current device's firmware type. Any exception while writing returns
        /// false. On success, btnSaveToDevice is enabled when the packages now differ from the last
        /// device save.
        /// </summary>
        public bool ExportMacro(MacroPackage macroPackage)
        {
            bool flag = true;
            string path = String.Format("{0}\\{1}." + MacroBase.FILE_EXT, Global.MacroDirectory, macroPackage.macroInfo.TheId);
            byte[] data = MacroPackage.MacroPackageToByte(macroPackage, _device.FwType);

            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    fs.Write(data, 0, data.Length);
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
        /// Same as the other overload, but writes to a path the user chose; the export button uses
        /// it.
        /// </summary>
        public bool ExportMacro(string exportName, MacroPackage macroPackage)
        {
            bool flag = true;
            byte[] data = MacroPackage.MacroPackageToByte(macroPackage, _device.FwType);

            try
            {
                using (FileStream fs = new FileStream(exportName, FileMode.Create))
                {
                    fs.Write(data, 0, data.Length);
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
        /// Proposes a name built from the next free TheId, such as "Macro 3". The name the user
        /// confirms goes to CreateMacro, which still adds a suffix if it clashes.
        /// </summary>
        void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<MacroInfo> macroInfos = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;
            List<int> keys = new List<int>();
            foreach (var item in macroInfos)
            {
                keys.Add(item.TheId);
            }
            byte themId = (byte)Global.AutoAssignId(keys);
            WndNewMacro dlg = new WndNewMacro(String.Format("Macro {0}", themId), LangLibrary.Language.GetText(LangKey.ModifiedMacroName));
            dlg.ShowInTaskbar = false;
            dlg.Owner = _mainWnd;

            if (dlg.ShowDialog() == true)
            {
                CreateMacro(macroInfos, dlg.Info);
            }
        }

        /// <summary>
        /// Deletes the selected macro from both parallel collections, renumbers the rest and moves
        /// the selection. It then removes the macro's file and has each device re-check its macro
        /// bindings.
        /// </summary>
        void btnDel_Click(object sender, RoutedEventArgs e)
        {
            int index = lvMacro.SelectedIndex;
            if (-1 == index)
            {
                btnDel.IsEnabled = false;
                return;
            }

            ObservableCollection<MacroInfo> macroInfos = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;

            // TheId is read before removal, because the file to delete is named after it.
            byte themId = DeviceBase.ObscMacroInfo[index].TheId;
            macroInfos.Remove(macroInfos[index]);

            DeviceBase.ObscMacroPkg.Remove(DeviceBase.ObscMacroPkg[index]);

            // Index (shown, 1-based) and ID (0-based) follow position. Each package is given the
            // info at its new position, so the two collections stay aligned.
            int mID = 0;
            foreach (MacroInfo item in macroInfos)
            {
                item.Index = string.Format("{0}", mID + 1);
                item.ID = mID;
                DeviceBase.ObscMacroPkg[mID].macroInfo = item;
                mID++;
            }

            // The selection stays at the same position unless the last macro was removed, in which
            // case it moves to the one before. Deleting index 2 of three macros leaves two and
            // selects 1.
            if ((index != 0) && (index >= macroInfos.Count))
            {
                index--;
            }

            lvMacro.SelectedIndex = index;
            DeleteMacroFile(themId);
            foreach (DeviceBase device in Global.AllDevices)
            {
                device.CheckMacroFunction();
            }

            if (macroInfos.Count == 0)
            {
                btnDel.IsEnabled = btnExport.IsEnabled = false;
            }

            // Deleting can make the packages match or differ from the last device save, so the
            // save button is re-evaluated.
            btnSaveToDevice.IsEnabled = !CheckMacroNoChanged();
        }

        void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens in the application folder and lists only files with the macro
            // extension.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.RestoreDirectory = true;
            dlg.InitialDirectory = Global.AppDirectory;
            dlg.DefaultExt = String.Format(".{0}", MacroBase.FILE_EXT);
            dlg.Filter = String.Format("Macro File|*.{0}", MacroBase.FILE_EXT);
            if (dlg.ShowDialog(null) == true)
            {
                // The file becomes a new macro at the end of the list, as a recorded one does.
                MacroPackage macroPkg = ImportMacro(dlg.FileName);
                if (macroPkg != null)
                {
                    CreateMacro(lvMacro.ItemsSource as ObservableCollection<MacroInfo>, macroPkg.macroInfo.Name, macroPkg);
                }
            }
        }

        /// <summary>
        /// The save dialog proposes the macro's own name with the macro file extension, and the
        /// package is written to the chosen path.
        /// </summary>
        void btnExport_Click(object sender, RoutedEventArgs e)
        {
            int index = lvMacro.SelectedIndex;
            if (-1 == index)
            {
                btnExport.IsEnabled = false;
                return;
            }
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "";
            dlg.FileName = DeviceBase.ObscMacroInfo[index].Name;
            dlg.DefaultExt = String.Format(".{0}", MacroBase.FILE_EXT);
            dlg.Filter = String.Format("Macro File|*.{0}", MacroBase.FILE_EXT);
            dlg.InitialDirectory = Global.AppDirectory;
            if (dlg.ShowDialog(null) == true)
            {
                ExportMacro(dlg.FileName, DeviceBase.ObscMacroPkg[index]);
            }
        }

        /// <summary>
        /// Inserts the rows of a capture or a copy into the step list, before or after the selected
        /// row (insertMode 0 or 1), then relinks and selects a row. The list is recorded into the
        /// edit history first, so the insert can be undone.
        /// </summary>
        void InsertMacroItem(ListView listView, int insertMode, List<MacroData> listData)
        {
            int index = listView.SelectedIndex;
            ObservableCollection<MacroData> datas = listView.ItemsSource as ObservableCollection<MacroData>;
            _macroOperate.MacroRecord(datas);

            if (-1 == index)
            {
                // With no selection and no rows, the rows are appended, and row 0 or the last row
                // is selected.
                if (datas.Count == 0)
                {
                    foreach (var item in listData)
                    {
                        item.Show = true;
                        item.ID = datas.Count;
                        datas.Add(item);
                    }
                    if (insertMode == 0)
                    {
                        index = 0;
                    }
                    else if (1 == insertMode)
                    {
                        index = datas.Count - 1;
                    }
                }
                else
                {
                    // With no selection, "before" puts the block at the top: each row is appended
                    // and moved to the next slot, and the first old row is selected. A pair
                    // inserted into X, Y gives pair, X, Y and selects 2.
                    if (insertMode == 0)
                    {
                        int id = 0;
                        foreach (var item in listData)
                        {
                            item.Show = true;
                            datas.Add(item);
                            datas.Move(datas.Count - 1, id);
                            id++;
                        }
                        index = id;

                    }
                    else if (1 == insertMode)
                    {
                        // With no selection, "after" appends the rows, scrolls to the end and
                        // selects the last old row. A pair added to X, Y gives X, Y, pair and
                        // selects 1.
                        int cnt = 0;
                        foreach (var item in listData)
                        {
                            item.Show = true;
                            item.ID = datas.Count;
                            datas.Add(item);
                            cnt++;
                        }

                        listView.Dispatcher.Invoke(new Action(() =>
                        {
                            listView.ScrollIntoView(listView.Items[datas.Count - 1]);
                        }));
                        index = datas.Count - 1 - cnt;
                    }

                }
            }
            else//已经选择了某项
            {
                if (insertMode == 0)
                {
                    // With a selection, "before" starts at the selected row. When a pair of the
                    // same key is inserted while a BUTTON row or a KEY_BREAK is selected, the
                    // start moves to that row's partner, so the new pair goes in front of the
                    // existing press rather than inside its pair. With A down 0, A up 1 and row 1
                    // selected, a new A pair lands at 0 and 1.
                    int id = index;
                    if (_macroInsert.Count == 2)
                    {
                        if (datas[index].EventId == (int)EventIndex.BUTTON && _macroInsert[0].EventId == (int)EventIndex.BUTTON && datas[index].Keycode == _macroInsert[0].Keycode)
                        {
                            id = datas[index].LinkId;
                        }
                        else if (datas[index].EventId == (int)EventIndex.KEY_BREAK && _macroInsert[0].EventId == (int)EventIndex.KEY_MAKE && datas[index].Keycode == _macroInsert[0].Keycode)
                        {
                            id = datas[index].LinkId;
                        }

                    }
                    // After the loop, id points at the row that was at the start position, and
                    // that row becomes the selection.
                    foreach (var item in _macroInsert)
                    {
                        item.Show = true;
                        datas.Add(item);
                        datas.Move(datas.Count - 1, id);
                        id++;
                    }
                    index = id;
                }
                else if (index == datas.Count - 1)//选定的是最后一项在后面添加
                {
                    // When the selected row is the last one, the rows are appended and scrolled
                    // into view, and the selection index is unchanged.
                    foreach (var item in _macroInsert)
                    {
                        item.Show = true;
                        item.ID = datas.Count;
                        datas.Add(item);
                    }
                    listView.ScrollIntoView(datas[datas.Count - 1]);
                }
                else
                {
                    // "After" a middle row starts one below it. For a pair of the same key while a
                    // BUTTON or KEY_MAKE row is selected, it starts one below the partner instead.
                    // So A down 0, A up 1, X 2 with row 0 selected gives A down, A up, new pair,
                    // X.
                    int id = index + 1;
                    if (_macroInsert.Count == 2)
                    {
                        if (datas[index].EventId == (int)EventIndex.BUTTON && _macroInsert[0].EventId == (int)EventIndex.BUTTON && datas[index].Keycode == _macroInsert[0].Keycode)
                        {
                            id = datas[index].LinkId + 1;
                        }
                        else if (datas[index].EventId == (int)EventIndex.KEY_MAKE && _macroInsert[0].EventId == (int)EventIndex.KEY_MAKE && datas[index].Keycode == _macroInsert[0].Keycode)
                        {
                            id = datas[index].LinkId + 1;
                        }
                    }

                    foreach (var item in _macroInsert)
                    {
                        item.Show = true;
                        datas.Add(item);
                        datas.Move(datas.Count - 1, id);
                        id++;
                    }
                }

            }

            // Relinking runs before the selection is set, so the selection handler sees fresh IDs
            // and links.
            UpdateMacroData(listView);
            listView.SelectedIndex = index;
        }
        /// <summary>
        /// Inserts the prepared event into the selected macro. Keyboard and mouse events are
        /// already waiting in _macroInsert from capture, while cursor and delay events are built
        /// here from the box contents.
        /// </summary>
        void btnInsertEvent_Click(object sender, RoutedEventArgs e)
        {
            // A disabled record button means the macro is full, so inserting is refused as well.
            if (!btnRecord.IsEnabled)
            {
                btnInsertEvent.IsEnabled = false;
                return;
            }
            int index = lvMacro.SelectedIndex;
            int insertMode = cmbbInsertPos.SelectedIndex;
            if (-1 == index)
            {
                return;
            }

            if (_insertEvent.EventType == InsertEventIndex.Cursor)
            {
                _macroInsert.Clear();
                // The text is converted without checks here; the insert button is only enabled
                // when both boxes match the signed integer pattern.
                int PosX = Convert.ToInt32(tbX.Text);
                int PosY = Convert.ToInt32(tbY.Text);

                MacroData macro = new MacroData(Global.theme, (ushort)EventIndex.CURSOR, String.Format("{0} ({1}, {2})", LangLibrary.Language.GetText(LangKey.MouseMove), PosX, PosY));
                macro.listPoint.Add(new System.Drawing.Point(PosX, PosY));
                _macroInsert.Add(macro);

            }
            else if (_insertEvent.EventType == InsertEventIndex.Delay)
            {
                _macroInsert.Clear();
                MacroData macro = null;
                if (chkbInserRandomDelay.IsChecked == true)
                {
                    // A random delay row carries its range twice: in DelayValue and DelayValue2
                    // for display, and as one DelayParam of min and max.
                    int minValue = Convert.ToInt32(tbInsertRandomMin.Text);
                    int maxValue = Convert.ToInt32(tbInsertRandomMax.Text);
                    macro = new MacroData(Global.theme, (ushort)EventIndex.DELAY_RND, String.Format("{0} - {1} {2} {3}", minValue, maxValue, LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index52)));
                    if (null != macro)
                    {
                        macro.DelayValue = minValue;
                        macro.DelayValue2 = maxValue;
                        macro.listDelay.Add(new MacroData.DelayParam((uint)minValue, (uint)maxValue));
                        _macroInsert.Add(macro);
                    }
                }
                else
                {
                    long delayValue;
                    try
                    {
                        // The cast drops any fraction, so "12.7" gives 12; text that does not
                        // parse becomes 10 ms.
                        delayValue = (long)Convert.ToDouble(tbInsertParam.Text);
                    }
                    catch
                    {
                        delayValue = 10;
                    }

                    // The narrowest record that fits is chosen: DELAY_1 up to 255 ms, DELAY_2 up
                    // to 65535, DELAY_3 up to 16777215, so 300 gives DELAY_2. Larger values leave
                    // macro null, and nothing is added to _macroInsert.
                    if (delayValue <= 0xFF)
                    {
                        macro = new MacroData(Global.theme, (ushort)EventIndex.DELAY_1, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index36)));
                    }
                    else if (delayValue <= 0xFFFF)
                    {
                        macro = new MacroData(Global.theme, (ushort)EventIndex.DELAY_2, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index36)));
                    }
                    else if (delayValue <= 0xFFFFFF)
                    {
                        macro = new MacroData(Global.theme, (ushort)EventIndex.DELAY_3, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index36)));
                    }

                    if (null != macro)
                    {
                        macro.DelayValue = delayValue;
                        macro.DelayVisible = Visibility.Visible;
                        macro.listDelay.Add(new MacroData.DelayParam((uint)delayValue, 0));
                        _macroInsert.Add(macro);
                    }
                }

            }
            // _macroInsert holds the rows to insert: one row for a cursor move or delay, or a
            // press and release pair for a captured key or button.
            InsertMacroItem(lvMacroData, insertMode, _macroInsert);
            SaveMacro();
        }

        /// <summary>
        /// Makes newName unique among all macros except the one at index, by adding or bumping a
        /// number in parentheses, and checks the result again recursively. listKey collects the
        /// suffix numbers already seen across the recursion.
        /// </summary>
        void CheckMacroName(ObservableCollection<MacroInfo> macros, int index, string oldName, ref string newName, List<int> listKey = null)
        {
            // A name unchanged from oldName is accepted as it is.
            if (oldName.CompareTo(newName) == 0)
            {
                return;
            }

            int incNum = 1;
            string s = newName;
            int id = 0;
            foreach (var item in macros)
            {
                if (id == index)
                {
                    id++;
                    continue;
                }
                string name = item.Name.Trim();
                if (name.CompareTo(newName) == 0)
                {
                    //0.检查最后是否有符合的xxx(xx)
                    MatchCollection mc = Regex.Matches(newName, @"\(.*?\)");

                    if (mc.Count > 0)
                    {                        
                        //1.检查括号里是不是全数字，是则提取括号内数字，如2，保存
                        string lastParenGroup = mc[mc.Count - 1].Value;
                        // Keeps only the text between the last "(" and the following ")", so "(2)"
                        // gives "2".
                        string suffixDigits = Regex.Replace(lastParenGroup, @"(.*\()(.*)(\).*)", "$2");
                        try
                        {
                            // The suffix number is added to listKey, and the smallest positive
                            // number not in the sorted list replaces it: [1, 2] gives 3 and [2]
                            // gives 1. Text in the parentheses that is not a number throws here,
                            // and "(1)" is appended instead.
                            int oldExTxt = Convert.ToInt32(suffixDigits);
                            if (listKey == null)
                            {
                                listKey = new List<int>();
                            }
                            listKey.Add(oldExTxt);
                            listKey.Sort();
                            foreach (var oitem in listKey)
                            {
                                while (incNum == oitem)
                                {
                                    incNum++;
                                }
                            }
                            s = newName.Replace(lastParenGroup, String.Format("({0})", incNum));

                        }
                        catch
                        {
                            s = String.Format("{0}({1})", newName, incNum);
                        }
                    }
                    else
                    {
                        // Without parentheses, "(1)" is appended, so "Macro" becomes "Macro(1)".
                        s = String.Format("{0}({1})", newName, incNum);
                    }


                    if (listKey == null)
                    {
                        listKey = new List<int>();
                    }

                    // The candidate is checked again against the other names, skipping the entry
                    // it clashed with. If "Macro(1)" also exists, the recursion finds its "(1)",
                    // adds 1 to listKey and turns the candidate into "Macro(2)".
                    CheckMacroName(macros, id, newName, ref s, listKey);
                }
                id++;
            }
            newName = s;
        }

        /// <summary>
        /// Opens the Edit/Delete menu for a macro row at the mouse position. GetCursorPos returns
        /// screen pixels while WPF positions windows in units of 1/96 inch, so both axes are
        /// divided by the screen's horizontal DPI over 96: at 144 DPI, pixel 300 becomes 200. The
        /// one-pixel x offset places the menu just right of the pointer. Keys 0 and 1 are the
        /// values btnMore_Item_Click compares the clicked button's Tag with.
        /// </summary>
        void MacroItem_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListViewItem lvi = sender as ListViewItem;
            if (null != lvi)
            {
                Window wnd = Window.GetWindow(this);

                Win32.POINT p = new Win32.POINT();
                Win32.GetCursorPos(out p);
                Point pt = new Point();
                pt.X = p.X + 1;
                pt.Y = p.Y;
                float dpi = System.Drawing.Graphics.FromHwnd(IntPtr.Zero).DpiX;
                pt.X = pt.X * 96 / dpi;
                pt.Y = pt.Y * 96 / dpi;
                Dictionary<int, string> kvs = new Dictionary<int, string>();
                kvs.Add(0, LangLibrary.Language.GetText(LangKey.Edit));
                kvs.Add(1, LangLibrary.Language.GetText(LangKey.Delete));
                WndContextMenu dlg = new WndContextMenu(pt, kvs, 130);
                dlg.ShowInTaskbar = false;
                dlg.Owner = _mainWnd;
                dlg.ButtonClick = btnMore_Item_Click;
                dlg.Show();
            }
        }

        /// <summary>
        /// Opens the same menu from a row's more button. The button's Tag holds the macro index,
        /// which is selected first so the menu acts on that macro.
        /// </summary>
        void btnMore_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            int selectedIndex = Convert.ToInt32(btn.Tag);
            lvMacro.SelectedIndex = selectedIndex;

            Window wnd = Window.GetWindow(this);

            Win32.POINT p = new Win32.POINT();
            Win32.GetCursorPos(out p);
            Point pt = new Point();
            pt.X = p.X + 1;
            pt.Y = p.Y;
            float dpi = System.Drawing.Graphics.FromHwnd(IntPtr.Zero).DpiX;
            pt.X = pt.X * 96 / dpi;
            pt.Y = pt.Y * 96 / dpi;
            Dictionary<int, string> kvs = new Dictionary<int, string>();
            kvs.Add(0, LangLibrary.Language.GetText(LangKey.Edit));
            kvs.Add(1, LangLibrary.Language.GetText(LangKey.Delete));
            WndContextMenu dlg = new WndContextMenu(pt, kvs, 130);
            dlg.ShowInTaskbar = false;
            dlg.Owner = _mainWnd;
            dlg.ButtonClick = btnMore_Item_Click;
            dlg.Show();
        }

        /// <summary>
        /// 当重命名时更名
        /// </summary>
        /// <param name="id"></param>
        /// <param name="newName"></param>
        void RenameMacroInProfile(int id, string newName)
        {

            foreach (DeviceBase dev in Global.AllDevices)
            {

                int cnt = dev.ObscProfiles.Count;
                for (int i = 0; i < cnt; i++)
                {
                    int profileBtnCount = dev.ObscProfiles[i].ButtonsParam.Count;
                    for (int y = 0; y < profileBtnCount; y++)
                    {
                        if ((dev.ObscProfiles[i].ButtonsParam[y].FunctionId >= 12) && (dev.ObscProfiles[i].ButtonsParam[y].FunctionId <= 15) &&
                            (dev.ObscProfiles[i].ButtonsParam[y].Data[0] == DeviceBase.ObscMacroInfo[id].TheId))
                        {
                            dev.ObscProfiles[i].ButtonsParam[y].Name = newName;

                            dev.ObscProfileBackup[i] = dev.Clone(dev.ObscProfiles[i]);
                            dev.BackupHarddiskProfile(i, dev.ObscProfiles[i]);
                        }
                    }

                    profileBtnCount = dev.ObscProfiles[i].FnButtonsParam.Count;
                    for (int y = 0; y < profileBtnCount; y++)
                    {
                        if ((dev.ObscProfiles[i].FnButtonsParam[y].FunctionId >= 12) && (dev.ObscProfiles[i].FnButtonsParam[y].FunctionId <= 15) &&
                            (dev.ObscProfiles[i].FnButtonsParam[y].Data[0] == DeviceBase.ObscMacroInfo[id].TheId))
                        {
                            dev.ObscProfiles[i].FnButtonsParam[y].Name = newName;
                            dev.ObscProfileBackup[i].FnButtonsParam[y].Name = newName;
                            dev.ObscProfileBackup[i] = dev.Clone(dev.ObscProfiles[i]);
                            dev.BackupHarddiskProfile(i, dev.ObscProfiles[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the context menu choice for the selected macro: Tag 0 renames it and Tag 1
        /// deletes it.
        /// </summary>
        void btnMore_Item_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            ObservableCollection<MacroInfo> macroInfos = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;
            int selectedIndex = lvMacro.SelectedIndex;

            int tag = Convert.ToInt32(btn.Tag);
            if (0 == tag)
            {
                // The dialog starts with the current name, and Dlg_Closing reactivates the main
                // window when it closes.
                WndNewMacro dlg = new WndNewMacro(macroInfos[selectedIndex].Name, LangLibrary.Language.GetText(LangKey.ModifiedMacroName));
                dlg.ShowInTaskbar = false;
                dlg.Owner = _mainWnd;
                dlg.Closing += new CancelEventHandler(Dlg_Closing);
                if (dlg.ShowDialog() == true)
                {
                    string oldName = macroInfos[selectedIndex].Name;
                    string nName = dlg.Info;
                    // The macro's own index is skipped, so keeping the old name, or a name only it
                    // uses, never adds a suffix.
                    CheckMacroName(macroInfos, selectedIndex, oldName, ref nName);
                    macroInfos[selectedIndex].Name = nName;
                    if (selectedIndex < DeviceBase.ObscMacroPkg.Count)
                    {
                        // The package's info is updated as well, its file is rewritten, and
                        // profile buttons pointing at the macro are renamed.
                        DeviceBase.ObscMacroPkg[selectedIndex].macroInfo.Name = nName;
                        ExportMacro(DeviceBase.ObscMacroPkg[selectedIndex]);
                        RenameMacroInProfile(selectedIndex, nName);
                    }
                }
            }
            else if (1 == tag)
            {
                // Follows the same steps as btnDel_Click: remove from both collections, renumber,
                // move the selection, delete the file by TheId, and re-check bindings and the save
                // button.
                byte themId = DeviceBase.ObscMacroInfo[selectedIndex].TheId;
                macroInfos.Remove(macroInfos[selectedIndex]);


                DeviceBase.ObscMacroPkg.Remove(DeviceBase.ObscMacroPkg[selectedIndex]);
                int mID = 0;
                foreach (MacroInfo item in macroInfos)
                {
                    item.Index = string.Format("{0}", mID + 1);
                    item.ID = mID;
                    DeviceBase.ObscMacroPkg[mID].macroInfo = item;
                    mID++;
                }

                if ((selectedIndex != 0) && (selectedIndex >= macroInfos.Count))
                {
                    selectedIndex--;
                }

                lvMacro.SelectedIndex = selectedIndex;
                DeleteMacroFile(themId);
                foreach (DeviceBase device in Global.AllDevices)
                {
                    device.CheckMacroFunction();
                }

                if (macroInfos.Count == 0)
                {
                    btnDel.IsEnabled = btnExport.IsEnabled = false;
                }
                btnSaveToDevice.IsEnabled = !CheckMacroNoChanged();
            }
        }

        /// <summary>
        /// Returns activation to the main window when the rename dialog closes.
        /// </summary>
        void Dlg_Closing(object sender, CancelEventArgs e)
        {
            _mainWnd.Activate();
        }

        /// <summary>
        /// Input filter for the delay box inside each step row, using the same rule as
        /// TextBoxDelay_PreviewInputEvent.
        /// </summary>
        void tbDelay_TextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (e.Text == "\r")
            {
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return;
            }
            var regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");    //这个是判断有没有小数点的
            e.Handled = !regex.IsMatch((textBox.Text).Insert(textBox.SelectionStart, e.Text));
            textBox.Text = textBox.Text.Trim();

        }
        /// <summary>
        /// The row's Tag holds its position, so focusing its delay box selects that row. Dropping
        /// is turned off while the box has focus and back on in tbDelay_LostFocus.
        /// </summary>
        void tbDelay_GetFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            lvMacroData.SelectedIndex = (int)tb.Tag;
            _dragMgr.SetDrop(false);
        }
        /// <summary>
        /// Commits an edited row delay when the box loses focus. Accepted text is digits,
        /// optionally followed by a point and more digits: "12", "12." and "12.5" are accepted,
        /// ".5" is not.
        /// </summary>
        void tbDelay_LostFocus(object sender, RoutedEventArgs e)
        {
            _dragMgr.SetDrop(true);
            TextBox tb = sender as TextBox;
            string s = tb.Text;
            bool isDecimal = Regex.IsMatch(s, @"^([0-9]{1,}[.][0-9]*)$");
            bool isInteger = Regex.IsMatch(s, @"^([0-9]{1,})$");


            // Toolbar actions that replace or change the list set _isIgnoreLostFucus, so the focus
            // loss their click causes does not write the old text back. The flag is cleared on the
            // one call it skips.
            if (!_isIgnoreLostFucus && (isDecimal | isInteger))
            {
                int index = (int)tb.Tag;
                ObservableCollection<MacroData> list = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
                if (null != list)
                {
                    double delayValue = Convert.ToDouble(s);
                    // Only a changed value is written. DelayValue keeps the fraction, the record
                    // width follows the integer part, and the DelayParam gets the integer: "300.5"
                    // stores 300.5, DELAY_2 and 300.
                    if (index < list.Count && delayValue != list[index].DelayValue)
                    {
                        list[index].DelayValue = (float)delayValue;
                        list[index].listDelay.Clear();
                        long dValue = (long)delayValue;
                        if (dValue <= 0xFF)
                        {
                            list[index].EventId = (ushort)EventIndex.DELAY_1;
                        }
                        else if (dValue <= 0xFFFF)
                        {
                            list[index].EventId = (ushort)EventIndex.DELAY_2;
                        }
                        else if (dValue <= 0xFFFFFF)
                        {
                            list[index].EventId = (ushort)EventIndex.DELAY_3;
                        }
                        list[index].listDelay.Add(new MacroData.DelayParam((uint)dValue, 0));
                        // The value is written straight into the package and its file here,
                        // without going through SaveMacro.
                        DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroData = ObjectOperator.Clone(list) as ObservableCollection<MacroData>;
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

        #region 处理按键录入



        /// <summary>
        /// 处理裸数据
        /// </summary>
        /// <param name="raw">数据</param>
        public IntPtr RawInputDataArrived(RAWINPUT raw)
        {

            if (raw.header.dwType == (uint)RIDeviceType.Mouse)//mouse
            {
                MOUSE_INPUT_DATA mouseInputData = new MOUSE_INPUT_DATA();
                mouseInputData.LastX = raw.mouse.lLastX;
                mouseInputData.LastY = raw.mouse.lLastY;
                mouseInputData.ButtonFlags = raw.mouse.buttonsStr.usButtonFlags;
                // The wheel delta arrives in an unsigned field and is cast to short, so upward and
                // rightward turns are positive and the others negative.
                mouseInputData.ButtonData = (short)raw.mouse.buttonsStr.usButtonData;
                ParseMouseData(mouseInputData);
            }
            else if (raw.header.dwType == (uint)RIDeviceType.Keyboard)//keyboard
            {
                ushort flags = raw.keyboard.Flags;
                bool isHotKey = false;
                //e0 / e1
                bool isExtended = (flags & (ushort)RIKeyboardFlags.KeyE0) != 0;

                // KeysOperator corrects the virtual key for extended and special keys and maps it
                // to a HID usage id, which is the value key records store.
                int correctedVKey = KeysOperator.VirtualKeyCorrection((int)raw.keyboard.VKey, isExtended, (int)raw.keyboard.MakeCode, ref isHotKey, flags);
                int usageId = 0;
                KeysOperator.ASCallToUsageId((System.Windows.Forms.Keys)correctedVKey, ref usageId, isExtended);
                ParseKeyboardData(correctedVKey, usageId, flags);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// A key event either fills the keyboard capture box for inserting or, while recording,
        /// appends a delay record and a key record to the byte buffer and matching rows to the live
        /// list.
        /// </summary>
        void ParseKeyboardData(int correctedVKey, int usageId, ushort flags)
        {
            // Virtual keys 0 and 255 are ignored.
            if (correctedVKey == 255 || correctedVKey == 0)
            { return; }
            //插入类型为按键
            if (_insertEvent.EventType == InsertEventIndex.Keyboard && tbInsertParam.IsFocused)
            {
                // Capture takes priority over recording, and only key presses count. The box shows
                // the key name, and _macroInsert gets a press and release pair for that usage id,
                // ready for btnInsertEvent_Click.
                if ((flags & (ushort)RIKeyboardFlags.Up) != (ushort)RIKeyboardFlags.Up)
                {
                    string s = String.Format("{0}", KeysOperator.GetKeyString((byte)usageId));
                    tbInsertParam.Text = s;
                    _macroInsert.Clear();
                    MacroData macroData1 = new MacroData(Global.theme, (UInt16)EventIndex.KEY_MAKE, s);
                    macroData1.Keydown = true;
                    macroData1.Keycode = usageId;
                    _macroInsert.Add(macroData1);
                    MacroData macroData2 = new MacroData(Global.theme, (UInt16)EventIndex.KEY_BREAK, s);
                    macroData2.Keydown = false;
                    macroData2.Keycode = usageId;
                    _macroInsert.Add(macroData2);
                }
            }
            else if (Global.RecordStateIndex.Start == Global.RecordState)
            {
                MacroData macroData1 = null;
                MacroData macroData2 = null;

                bool keyDown = (flags & (ushort)RIKeyboardFlags.Up) != (ushort)RIKeyboardFlags.Up;

                // The recording hotkey stops recording through the same press/release pair as a
                // click, and the hotkey itself is not recorded.
                if (_hotKeyId == usageId && keyDown)
                {
                    btnRecord_PreviewMouseLeftButtonDown(null, null);
                    btnRecord_PreviewMouseLeftButtonUp(null, null);
                    return;
                }

                // Suppresses auto-repeat. Presses and releases of this key already in the live
                // list are counted, and a non-zero balance means the key is still held, so the
                // repeated press is dropped. Releases always pass.
                if (keyDown)
                {
                    int cnt = 0;
                    foreach (var item in _obscMacroDataRecord)
                    {
                        if (item.Keycode == usageId)
                        {
                            if (item.Keydown)
                            {
                                cnt++;
                            }
                            else
                            {
                                cnt--;
                            }
                        }
                    }
                    if (cnt != 0)
                    {
                        return;
                    }
                }

                // A delay record goes before each event except the first. Realtime mode measures
                // the time since the previous recorded event and picks the narrowest record: 300
                // ms gives DELAY_2, 0x01, 0x2C, high byte first. Custom mode writes its fixed
                // value the same way. Random mode writes min and max as two bytes each, high byte
                // first. A realtime gap above 16777215 ms writes no delay.
                if ((_obscMacroDataRecord.Count != 0) && (_delayMode.Mode != DelayModeIndex.None))
                {
                    if (_delayMode.Mode == DelayModeIndex.Realtime)
                    {
                        int value;
                        TimerEx.GetTimeCost(_timePre, out value, false);
                        if (value <= 0xFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_1);
                            _recodingData.Add((byte)value);
                            macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_1, String.Format("{0}毫秒延时", (double)value));
                            macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                        }
                        else if (value <= 0xFFFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_2);
                            _recodingData.Add((byte)(value >> 8));
                            _recodingData.Add((byte)value);
                            macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_2, String.Format("{0}毫秒延时", (double)value));
                            macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                        }
                        else if (value <= 0xFFFFFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_3);
                            _recodingData.Add((byte)(value >> 16));
                            _recodingData.Add((byte)(value >> 8));
                            _recodingData.Add((byte)value);
                            macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_3, String.Format("{0}毫秒延时", (double)value));
                            macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                        }
                    }
                    else if (_delayMode.Mode == DelayModeIndex.Custom)
                    {
                        long value = (long)_delayMode.DelayValue;
                        if (value <= 0xFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_1);
                            _recodingData.Add((byte)value);
                            macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_1, String.Format("{0}毫秒延时", (double)value));
                            macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                        }
                        else if (value <= 0xFFFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_2);
                            _recodingData.Add((byte)(value >> 8));
                            _recodingData.Add((byte)value);
                            macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_2, String.Format("{0}毫秒延时", (double)value));
                            macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                        }
                        else if (value <= 0xFFFFFF)
                        {
                            _recodingData.Add((byte)EventIndex.DELAY_3);
                            _recodingData.Add((byte)(value >> 16));
                            _recodingData.Add((byte)(value >> 8));
                            _recodingData.Add((byte)value);
                            macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_3, String.Format("{0}毫秒延时", (double)value));
                            macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                        }
                    }
                    else if (_delayMode.Mode == DelayModeIndex.Random)
                    {

                        _recodingData.Add((byte)EventIndex.DELAY_RND);
                        _recodingData.Add((byte)((int)_delayMode.RandomMinValue >> 8));
                        _recodingData.Add((byte)((int)_delayMode.RandomMinValue & 0x00FF));
                        _recodingData.Add((byte)((int)_delayMode.RandomMaxValue >> 8));
                        _recodingData.Add((byte)((int)_delayMode.RandomMaxValue & 0x00FF));
                        macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_RND, String.Format("{0} - {1} 毫秒随机延时", _delayMode.RandomMinValue, _delayMode.RandomMaxValue));
                        macroData1.listDelay.Add(new MacroData.DelayParam((uint)_delayMode.RandomMinValue, (uint)_delayMode.RandomMaxValue));
                    }
                }

                // The key record itself follows: KEY_MAKE or KEY_BREAK, then the usage id as one
                // byte.
                if (keyDown)
                {
                    _recodingData.Add((byte)EventIndex.KEY_MAKE);
                    _recodingData.Add((byte)usageId);
                    string s = String.Format("{0}", KeysOperator.GetKeyString((byte)usageId));
                    macroData2 = new MacroData(Global.theme, (ushort)EventIndex.KEY_MAKE, s);
                    macroData2.Keydown = true;
                }
                else
                {
                    _recodingData.Add((byte)EventIndex.KEY_BREAK);
                    _recodingData.Add((byte)usageId);
                    string s = String.Format("{0}", KeysOperator.GetKeyString((byte)usageId));
                    macroData2 = new MacroData(Global.theme, (ushort)EventIndex.KEY_BREAK, s);
                    macroData2.Keydown = false;
                }
                macroData2.Keycode = usageId;


                // At MAX_MACRO_ITEM rows, recording is stopped instead of adding rows. The bytes
                // just written for this event stay in the buffer that the stop processes.
                if (_obscMacroDataRecord.Count >= MAX_MACRO_ITEM)
                {
                    btnRecord_PreviewMouseLeftButtonDown(null, null);
                    btnRecord_PreviewMouseLeftButtonUp(null, null);
                }
                else
                {
                    if (null != macroData1)
                    {
                        _obscMacroDataRecord.Add(macroData1);
                        lvMacroData.ScrollIntoView(macroData1);
                    }
                    if (null != macroData2)
                    {
                        macroData2.Show = true;
                        _obscMacroDataRecord.Add(macroData2);
                        lvMacroData.ScrollIntoView(macroData2);
                    }
                    // The delay clock restarts only after an event is accepted, so the next delay
                    // is measured from this event.
                    TimerEx.GetCurrentTime(out _timePre);
                }
            }
        }

        /// <summary>
        /// A mouse event either fills the mouse capture box for inserting or, while recording, adds
        /// delay, movement, button and wheel records. The bits tested are the standard raw input
        /// mouse button flags.
        /// </summary>
        void ParseMouseData(MOUSE_INPUT_DATA data)
        {
            // Capture applies while the mouse insert type is chosen and the pointer is over
            // tbInsertParam. Only events without movement are considered, and only presses and
            // wheel turns.
            if (_insertEvent.EventType == InsertEventIndex.Mouse && tbInsertParam.IsMouseOver)
            {
                if (data.LastX == 0 && data.LastY == 0)
                {
                    //记录键值和键态
                    byte mouseIndex = 0xFF;
                    int mouseKeyState = 0;
                    int mouseKeyDown = 0;
                    // If one report carries several flags, the last matching test decides. The
                    // indexes are 0 left, 1 right, 2 middle, 3 button 4, 4 button 5, 5 wheel and 6
                    // horizontal wheel.
                    if ((data.ButtonFlags & 0x1) != 0)
                    {
                        tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.LeftButtonDown);
                        mouseIndex = 0;
                        mouseKeyState = 1 << 0;
                    }
                    if ((data.ButtonFlags & 0x4) != 0)
                    {
                        tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.RightButtonDown);
                        mouseIndex = 1;
                        mouseKeyState = 1 << 1;
                    }
                    if ((data.ButtonFlags & 0x10) != 0)
                    {
                        tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.MidButtonDown);
                        mouseIndex = 2;
                        mouseKeyState = 1 << 2;
                    }
                    if ((data.ButtonFlags & 0x100) != 0)
                    {
                        tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.Button5Down);
                        mouseIndex = 4;
                        mouseKeyState = 1 << 4;
                    }
                    if ((data.ButtonFlags & 0x40) != 0)
                    {
                        tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.Button4Down);
                        mouseIndex = 3;
                        mouseKeyState = 1 << 3;
                    }
                    if ((data.ButtonFlags & 0x400) != 0)
                    {
                        if (data.ButtonData > 0)
                        {
                            tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.WheelUp);
                            mouseKeyDown = 0;
                        }
                        else
                        {
                            tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.WheelDown);
                            mouseKeyDown = 1;
                        }
                        mouseIndex = 5;
                    }
                    if ((data.ButtonFlags & 0x800) != 0)
                    {
                        if (data.ButtonData > 0)
                        {
                            tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.WheelRight);
                            mouseKeyDown = 2;
                        }
                        else
                        {
                            tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.WheelLeft);
                            mouseKeyDown = 3;
                        }
                        mouseIndex = 6;
                    }

                    // A button becomes a press/release pair: the press carries that button's bit
                    // as key state and the release carries 0. Keycode is 0x100 plus the index,
                    // above the single-byte range used for keyboard usage ids. The vertical wheel
                    // becomes one WHEEL row with Keydown true for down. For index 6 only the box
                    // text changes.
                    if (mouseIndex < 5)
                    {
                        _macroInsert.Clear();
                        MacroData macroData = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[mouseIndex])));
                        macroData.Keydown = true;
                        macroData.Keycode = mouseIndex + 0x100;
                        macroData.KeyState = mouseKeyState;//鼠标按下有键态

                        MacroData macroData1 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[mouseIndex])));
                        macroData1.Keydown = false;
                        macroData1.Keycode = mouseIndex + 0x100;
                        macroData1.KeyState = 0;//鼠标笔触没有键态
                        _macroInsert.Add(macroData);
                        _macroInsert.Add(macroData1);
                    }
                    else if (mouseIndex < 6)
                    {
                        _macroInsert.Clear();
                        MacroData macroData = new MacroData(Global.theme, (ushort)EventIndex.WHEEL, String.Format("{0}", LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[mouseIndex])));
                        macroData.Keydown = mouseKeyDown == 1;
                        macroData.Keycode = mouseIndex + 0x100;
                        _macroInsert.Add(macroData);
                    }
                }
            }
            else
            {
                // Outside the Start state nothing is recorded.
                if (Global.RecordStateIndex.Start != Global.RecordState)
                {
                    return;
                }
                //录制时数量不够则结束录制
                if (_obscMacroDataRecord.Count >= MAX_MACRO_ITEM)
                {
                    // At the step limit recording stops. When this report holds a left press, the
                    // stop runs after 50 ms on a background thread, through the dispatcher, and
                    // only if recording is still on; otherwise it stops right away. Either way
                    // this report is not recorded.
                    if ((data.ButtonFlags & 0x1) != 0)
                    {
                        new Thread(delegate ()
                        {
                            Thread.Sleep(50);
                            if (Global.RecordState == Global.RecordStateIndex.Start)
                            {
                                Dispatcher.Invoke(new ThreadStart(delegate ()
                                {
                                    btnRecord_PreviewMouseLeftButtonDown(null, null);
                                    btnRecord_PreviewMouseLeftButtonUp(null, null);
                                }));
                            }
                        })
                        { IsBackground = true }.Start();
                        return;
                    }

                    btnRecord_PreviewMouseLeftButtonDown(null, null);
                    btnRecord_PreviewMouseLeftButtonUp(null, null);
                    return;
                }
                MacroData macroData1 = null;
                MacroData macroData2 = null;
                int value = 0;
                int x = data.LastX; int y = data.LastY;

                if ((x != 0) || (y != 0))//相对坐标        
                {
                    // Movement is recorded only while IsTrace is set; with tracing off, movement
                    // adds no record.
                    if (IsTrace)//追踪
                    {
                        // The first record of a recording gets no delay; the clock just starts
                        // here.
                        if (_recodingData.Count == 0)//第0个不加时间
                        {
                            TimerEx.GetCurrentTime(out _timePre);
                        }
                        else if (_delayMode.Mode != DelayModeIndex.None)
                        {
                            if (_delayMode.Mode == DelayModeIndex.Realtime)
                            {
                                TimerEx.GetTimeCost(_timePre, out value, false);
                                // In realtime mode, a movement under 5 ms after the last recorded
                                // event is held back. Example: (3,0) recorded at 0 ms, (3,0) at 2
                                // ms is held, then (2,1) at 6 ms records DELAY_1 6 and CURSOR
                                // (5,1). The early return also skips the clock restart, so the
                                // held time keeps counting.
                                if (value < 5)//小于时不记录轨迹更精准
                                {
                                    _preX += x;
                                    _preY += y;
                                    return;

                                }
                                else
                                {
                                    x += _preX;
                                    y += _preY;
                                    _preX = _preY = 0;
                                }
                                if (value <= 0xFF)
                                {
                                    _recodingData.Add((byte)EventIndex.DELAY_1);
                                    _recodingData.Add((byte)value);
                                }
                                else if (value <= 0xFFFF)
                                {
                                    _recodingData.Add((byte)EventIndex.DELAY_2);
                                    _recodingData.Add((byte)(value >> 8));
                                    _recodingData.Add((byte)value);
                                }
                                else if (value <= 0xFFFFFF)
                                {
                                    _recodingData.Add((byte)EventIndex.DELAY_3);
                                    _recodingData.Add((byte)(value >> 16));
                                    _recodingData.Add((byte)(value >> 8));
                                    _recodingData.Add((byte)value);
                                }
                            }
                            else if (_delayMode.Mode == DelayModeIndex.Custom)
                            {
                                // Custom and Random modes record every movement with the
                                // configured delay, and nothing is held back.
                                value = (int)_delayMode.DelayValue;
                                if (value <= 0xFF)
                                {
                                    _recodingData.Add((byte)EventIndex.DELAY_1);
                                    _recodingData.Add((byte)value);
                                }
                                else if (value <= 0xFFFF)
                                {
                                    _recodingData.Add((byte)EventIndex.DELAY_2);
                                    _recodingData.Add((byte)(value >> 8));
                                    _recodingData.Add((byte)value);
                                }
                                else if (value <= 0xFFFFFF)
                                {
                                    _recodingData.Add((byte)EventIndex.DELAY_3);
                                    _recodingData.Add((byte)(value >> 16));
                                    _recodingData.Add((byte)(value >> 8));
                                    _recodingData.Add((byte)value);
                                }
                            }
                            else if (_delayMode.Mode == DelayModeIndex.Random)
                            {

                                _recodingData.Add((byte)EventIndex.DELAY_RND);
                                _recodingData.Add((byte)((int)_delayMode.RandomMinValue >> 8));
                                _recodingData.Add((byte)((int)_delayMode.RandomMinValue & 0x00FF));
                                _recodingData.Add((byte)((int)_delayMode.RandomMaxValue >> 8));
                                _recodingData.Add((byte)((int)_delayMode.RandomMaxValue & 0x00FF));
                            }

                        }
                        //记录轨迹
                        _recodingData.Add((byte)EventIndex.CURSOR);
                        // x and y are written as 16-bit values, high byte first, so -3 gives 0xFF,
                        // 0xFD. Delays before movements go only into the byte buffer; the live
                        // list shows just the movement row.
                        _recodingData.Add((byte)(x >> 8));
                        _recodingData.Add((byte)x);
                        _recodingData.Add((byte)(y >> 8));
                        _recodingData.Add((byte)y);
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.CURSOR, String.Format("{0} ({1}, {2})", LangLibrary.Language.GetText(LangKey.MouseMove), x, y));
                        macroData2.PosX = (short)x;
                        macroData2.PosY = (short)y;
                        macroData2.listPoint.Add(new System.Drawing.Point(x, y));//不记录鼠标轨迹只记录鼠标大小
                    }

                }
                else//按键操作
                {
                    // Button and wheel reports get the same delay handling as key events, and
                    // their delay row is shown in the list.
                    if (_recodingData.Count == 0)//第0个不加时间
                    {
                        TimerEx.GetCurrentTime(out _timePre);
                    }
                    else if (_delayMode.Mode != DelayModeIndex.None)
                    {
                        if (_delayMode.Mode == DelayModeIndex.Realtime)
                        {
                            TimerEx.GetTimeCost(_timePre, out value, false);
                            if (value <= 0xFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_1);
                                _recodingData.Add((byte)value);
                                macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_1, String.Format("{0} {1} {2}", value, LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index36)));
                                macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                            }
                            else if (value <= 0xFFFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_2);
                                _recodingData.Add((byte)(value >> 8));
                                _recodingData.Add((byte)value);
                                macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_2, String.Format("{0} {1} {2}", value, LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index36)));
                                macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                            }
                            else if (value <= 0xFFFFFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_3);
                                _recodingData.Add((byte)(value >> 16));
                                _recodingData.Add((byte)(value >> 8));
                                _recodingData.Add((byte)value);
                                macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_3, String.Format("{0} {1} {2}", value, LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index36)));
                                macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                            }
                        }
                        else if (_delayMode.Mode == DelayModeIndex.Custom)
                        {
                            value = (int)_delayMode.DelayValue;
                            if (value <= 0xFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_1);
                                _recodingData.Add((byte)value);
                                macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_1, String.Format("{0} {1} {2}", value, LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index36)));
                                macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                            }
                            else if (value <= 0xFFFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_2);
                                _recodingData.Add((byte)(value >> 8));
                                _recodingData.Add((byte)value);
                                macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_2, String.Format("{0} {1} {2}", value, LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index36)));
                                macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                            }
                            else if (value <= 0xFFFFFF)
                            {
                                _recodingData.Add((byte)EventIndex.DELAY_3);
                                _recodingData.Add((byte)(value >> 16));
                                _recodingData.Add((byte)(value >> 8));
                                _recodingData.Add((byte)value);
                                macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_3, String.Format("{0} {1} {2}", value, LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index36)));
                                macroData1.listDelay.Add(new MacroData.DelayParam((uint)value, 0));
                            }
                        }
                        else if (_delayMode.Mode == DelayModeIndex.Random)
                        {

                            _recodingData.Add((byte)EventIndex.DELAY_RND);
                            _recodingData.Add((byte)((int)_delayMode.RandomMinValue >> 8));
                            _recodingData.Add((byte)((int)_delayMode.RandomMinValue & 0x00FF));
                            _recodingData.Add((byte)((int)_delayMode.RandomMaxValue >> 8));
                            _recodingData.Add((byte)((int)_delayMode.RandomMaxValue & 0x00FF));
                            macroData1 = new MacroData(Global.theme, (ushort)EventIndex.DELAY_RND, String.Format("{0} - {1} {2} {3}", _delayMode.RandomMinValue, _delayMode.RandomMaxValue, LangLibrary.Language.GetText(LangKey.Millisecond), LangLibrary.Language.GetText(LangKey.Index52)));
                            macroData1.listDelay.Add(new MacroData.DelayParam((uint)_delayMode.RandomMinValue, (uint)_delayMode.RandomMaxValue));
                        }

                    }
                    // _mouseButtonState is a bitmask of held buttons: bit 0 left, 1 right, 2
                    // middle, 3 button 4, 4 button 5. Each BUTTON record stores the whole mask
                    // after the change, so left down gives 1, then right down 3, left up 2 and
                    // right up 0. Each flag writes its own record, but only the last of them
                    // becomes the row macroData2.
                    if ((data.ButtonFlags & 0x1) != 0)//左键按下
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState |= 1 << 0;
                        _recodingData.Add((byte)(_mouseButtonState));
                        byte keycode = 0;
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                        macroData2.Keydown = true;
                        macroData2.Keycode = keycode + 0x100;
                        macroData2.KeyState = _mouseButtonState;
                    }
                    if ((data.ButtonFlags & 0x2) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState &= ~(1 << 0);
                        _recodingData.Add((byte)_mouseButtonState);
                        byte keycode = 0;
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                        macroData2.Keydown = false;
                        macroData2.Keycode = keycode + 0x100;
                        macroData2.KeyState = _mouseButtonState;
                    }
                    if ((data.ButtonFlags & 0x4) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState |= 1 << 1;
                        _recodingData.Add((byte)(_mouseButtonState));
                        byte keycode = 1;
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                        macroData2.Keydown = true;
                        macroData2.Keycode = keycode + 0x100;
                        macroData2.KeyState = _mouseButtonState;
                    }
                    if ((data.ButtonFlags & 0x8) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState &= ~(1 << 1);
                        _recodingData.Add((byte)(_mouseButtonState));
                        byte keycode = 1;
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                        macroData2.Keydown = false;
                        macroData2.Keycode = keycode + 0x100;
                        macroData2.KeyState = _mouseButtonState;
                    }
                    if ((data.ButtonFlags & 0x10) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState |= 1 << 2;
                        _recodingData.Add((byte)(_mouseButtonState));
                        byte keycode = 2;
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                        macroData2.Keydown = true;
                        macroData2.Keycode = keycode + 0x100;
                        macroData2.KeyState = _mouseButtonState;
                    }
                    if ((data.ButtonFlags & 0x20) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState &= ~(1 << 2);
                        _recodingData.Add((byte)(_mouseButtonState));
                        byte keycode = 2;
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                        macroData2.Keydown = false;
                        macroData2.Keycode = keycode + 0x100;
                        macroData2.KeyState = _mouseButtonState;
                    }
                    if ((data.ButtonFlags & 0x100) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState |= 1 << 4;
                        _recodingData.Add((byte)(_mouseButtonState));
                        byte keycode = 4;
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                        macroData2.Keydown = true;
                        macroData2.Keycode = keycode + 0x100;
                        macroData2.KeyState = _mouseButtonState;
                    }
                    if ((data.ButtonFlags & 0x200) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState &= ~(1 << 4);
                        _recodingData.Add((byte)(_mouseButtonState));
                        byte keycode = 4;
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                        macroData2.Keydown = false;
                        macroData2.Keycode = keycode + 0x100;
                        macroData2.KeyState = _mouseButtonState;
                    }
                    if ((data.ButtonFlags & 0x40) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState |= 1 << 3;
                        _recodingData.Add((byte)(_mouseButtonState));
                        byte keycode = 3;
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                        macroData2.Keydown = true;
                        macroData2.Keycode = keycode + 0x100;
                        macroData2.KeyState = _mouseButtonState;
                    }
                    if ((data.ButtonFlags & 0x80) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.BUTTON);
                        _mouseButtonState &= ~(1 << 3);
                        _recodingData.Add((byte)(_mouseButtonState));
                        byte keycode = 3;
                        macroData2 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                        macroData2.Keydown = false;
                        macroData2.Keycode = keycode + 0x100;
                        macroData2.KeyState = _mouseButtonState;
                    }
                    if ((data.ButtonFlags & 0x400) != 0)
                    {
                        // A wheel record stores one byte: 0xFF for up or right, 1 for down or
                        // left. Rows use Keydown true for down or left, matching the capture path.
                        _recodingData.Add((byte)EventIndex.WHEEL);
                        byte keycode = 5;
                        if (data.ButtonData > 0)
                        {
                            _recodingData.Add(0xFF);
                            macroData2 = new MacroData(Global.theme, (ushort)EventIndex.WHEEL, LangLibrary.Language.GetText(LangKey.WheelUp));
                            macroData2.Keydown = false;
                        }
                        else
                        {
                            _recodingData.Add((byte)1);
                            macroData2 = new MacroData(Global.theme, (ushort)EventIndex.WHEEL, LangLibrary.Language.GetText(LangKey.WheelDown));
                            macroData2.Keydown = true;
                        }
                        macroData2.Keycode = keycode + 0x100;
                    }
                    if ((data.ButtonFlags & 0x800) != 0)
                    {
                        _recodingData.Add((byte)EventIndex.WHEEL);
                        byte keycode = 6;
                        if (data.ButtonData > 0)
                        {
                            _recodingData.Add(0xFF);
                            macroData2 = new MacroData((ushort)EventIndex.WHEEL, LangLibrary.Language.GetText(LangKey.WheelRight));
                            macroData2.Keydown = false;
                        }
                        else
                        {
                            _recodingData.Add(1);
                            macroData2 = new MacroData(Global.theme, (ushort)EventIndex.WHEEL, LangLibrary.Language.GetText(LangKey.WheelLeft));
                            macroData2.Keydown = true;
                        }
                        macroData2.Keycode = keycode + 0x100;
                    }
                }
                // Any mouse report that reaches this point restarts the delay clock, including
                // untraced movement that recorded nothing.
                if (null != macroData1)
                {
                    _obscMacroDataRecord.Add(macroData1);
                    lvMacroData.ScrollIntoView(macroData1);
                }
                if (null != macroData2)
                {
                    macroData2.Show = true;
                    _obscMacroDataRecord.Add(macroData2);
                    lvMacroData.ScrollIntoView(macroData2);
                }
                TimerEx.GetCurrentTime(out _timePre);
            }
        }
        #endregion

        #region 处理文本框事件


        /// <summary>
        /// Moves the selected row up one place, and is only enabled when IsAllowItemMove agrees.
        /// The list is recorded into the history first.
        /// </summary>
        void btnUp_Click(object sender, RoutedEventArgs e)
        {
            int index = lvMacroData.SelectedIndex;
            ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
            _macroOperate.MacroRecord(datas);

            datas.Move(index, index - 1);
            // The selection is set before relinking, so lvMacroData_SelectionChanged is called
            // again afterwards to compute button states from the new links.
            lvMacroData.SelectedIndex = (index - 1);
            UpdateMacroData(lvMacroData);

            lvMacroData_SelectionChanged(lvMacroData, null);
            SaveMacro();
        }

        /// <summary>
        /// Mirror of btnUp_Click that moves the row down one place.
        /// </summary>
        void btnDown_Click(object sender, RoutedEventArgs e)
        {

            int index = lvMacroData.SelectedIndex;
            ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
            _macroOperate.MacroRecord(datas);

            datas.Move(index, index + 1);
            lvMacroData.SelectedIndex = (index + 1);
            UpdateMacroData(lvMacroData);

            lvMacroData_SelectionChanged(lvMacroData, null);
            SaveMacro();
        }

        /// <summary>
        /// Replaces the shown steps with the list _macroOperate returns for reload, then saves
        /// them. _isIgnoreLostFucus stops a focused row delay box from writing its text back when
        /// this click takes focus. Setting ItemsSource to null first makes the view rebind even
        /// when the same collection comes back.
        /// </summary>
        void btnReload_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;
            ObservableCollection<MacroData> macroDatas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;

            ObservableCollection<MacroData> datas = _macroOperate.Reload(macroDatas);

            lvMacroData.ItemsSource = null;
            lvMacroData.ItemsSource = datas;

            SaveMacro();
        }

        /// <summary>
        /// Undo follows the same steps, showing the previous state from the history.
        /// </summary>
        void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;
            ObservableCollection<MacroData> macroDatas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
            ObservableCollection<MacroData> datas = _macroOperate.Undo(macroDatas);

            lvMacroData.ItemsSource = null;
            lvMacroData.ItemsSource = datas;

            SaveMacro();
        }

        /// <summary>
        /// Redo follows the same steps, showing the state undone last.
        /// </summary>
        void btnRedo_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;
            ObservableCollection<MacroData> macroDatas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
            ObservableCollection<MacroData> datas = _macroOperate.Redo(macroDatas);

            lvMacroData.ItemsSource = null;
            lvMacroData.ItemsSource = datas;

            SaveMacro();
        }

        /// <summary>
        /// Duplicates the selected step after it, using insert mode 1. Key and mouse-button rows
        /// become a fresh press/release pair whichever half was copied, so the copy is always
        /// complete; other rows are cloned as they are.
        /// </summary>
        void btnCopy_Click(object sender, RoutedEventArgs e)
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

            if (data.EventId == (ushort)EventIndex.BUTTON)
            {
                // Mouse keycodes are 0x100 plus the button index, so subtracting 0x100 gives the
                // index. The press gets that button's bit as its key state.
                byte keycode = (byte)(data.Keycode - 0x100);
                if (keycode < 5)
                {
                    MacroData macroData = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                    macroData.Keydown = true;
                    macroData.Keycode = keycode + 0x100;
                    macroData.KeyState = 1 << keycode;

                    MacroData macroData1 = new MacroData(Global.theme, (ushort)EventIndex.BUTTON, String.Format("{0} {1}", LangLibrary.Language.GetText(LangKey.Mouse), LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[keycode])));
                    macroData1.Keydown = false;
                    macroData1.Keycode = keycode + 0x100;
                    macroData1.KeyState = 0;//鼠标笔触没有键态
                    _macroInsert.Add(macroData);
                    _macroInsert.Add(macroData1);
                }
                else if (keycode < 6)
                {
                    MacroData macroData = new MacroData(Global.theme, (ushort)EventIndex.WHEEL, data.Name);
                    macroData.Keydown = data.Keydown;
                    macroData.Keycode = keycode + 0x100;
                    _macroInsert.Add(macroData);
                }
            }
            else if (data.EventId == (ushort)EventIndex.KEY_MAKE || data.EventId == (ushort)EventIndex.KEY_BREAK)
            {
                int usageId = data.Keycode;
                string s = String.Format("{0}", KeysOperator.GetKeyString((byte)usageId));
                MacroData macroData1 = new MacroData(Global.theme, (ushort)EventIndex.KEY_MAKE, s);
                macroData1.Keydown = true;
                macroData1.Keycode = usageId;
                _macroInsert.Add(macroData1);
                MacroData macroData2 = new MacroData(Global.theme, (ushort)EventIndex.KEY_BREAK, s);
                macroData2.Keydown = false;
                macroData2.Keycode = usageId;
                _macroInsert.Add(macroData2);
            }
            else
            {
                _macroInsert.Add(ObjectOperator.Clone(data) as MacroData);
            }

            InsertMacroItem(lvMacroData, 1, _macroInsert);
            SaveMacro();
        }

        /// <summary>
        /// Deletes the selected step together with its linked partner, so no press is left without
        /// its release.
        /// </summary>
        void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;
            int index = lvMacroData.SelectedIndex;
            if (-1 == index)
            {
                return;
            }
            ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
            _macroOperate.MacroRecord(datas);
            int index2 = datas[index].LinkId;
            int ocCnt = 1;
            if (-1 != index2)
            {
                MacroData macroData = datas[index];
                MacroData macroData1 = datas[index2];
                // Rows are removed by object rather than by index, so removing the first does not
                // shift the second out of reach.
                datas.Remove(macroData);
                datas.Remove(macroData1);
                ocCnt = 2;
            }
            else
            {
                datas.Remove(datas[index]);
            }

            UpdateMacroData(lvMacroData);
            int id = 0;
            // The same position stays selected while it still exists; otherwise the selection
            // moves up by the number of rows removed. Deleting the last of four unlinked rows
            // selects row 2, the new last row.
            if (index < datas.Count)
            {
                id = index;
            }
            else
            {
                id = (datas.Count - ocCnt) < 0 ? -1 : (datas.Count - ocCnt);
            }
            lvMacroData.SelectedIndex = id;
            SaveMacro();
        }

        /// <summary>
        /// Empties the selected macro after confirmation. The history keeps the old list, and the
        /// save writes an empty macro, which WriteMacroData also unbinds.
        /// </summary>
        void btnClear_Click(object sender, RoutedEventArgs e)
        {
            _isIgnoreLostFucus = true;
            if (lvMacro.SelectedIndex == -1)
            {
                btnClear.IsEnabled = false;
                return;
            }
            MacroInfo macroInfo = lvMacro.SelectedItem as MacroInfo;
            DlgMsgBox msgBox = new DlgMsgBox($"{LangLibrary.Language.GetText(LangKey.ClearMacroTip)}", macroInfo.Name, 1);
            msgBox.ShowInTaskbar = false;
            msgBox.Owner = _mainWnd;
            if (msgBox.ShowDialog() == true)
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

        #region 控件功能代码

        /// <summary>
        /// Checking the fixed delay option puts the cursor in its box with the text selected, ready
        /// to type over.
        /// </summary>
        void chkbDelayDefalut_Checked(object sender, RoutedEventArgs e)
        {
            tbDelay.Focus();
            tbDelay.SelectAll();
        }

        /// <summary>
        /// The random option focuses the maximum box in the same way.
        /// </summary>
        void ChkbRandomDelay_Checked(object sender, RoutedEventArgs e)
        {
            tbRandomMax.Focus();
            tbRandomMax.SelectAll();
        }

        /// <summary>
        /// Handles both Checked and Unchecked. In delay mode it swaps between the random range and
        /// the single value box, and resets a single value that is not a plain integer to 10. The
        /// pattern allows an optional minus and up to nine digits without a leading zero, or "0".
        /// </summary>
        void ChkbInserRandomDelay_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chkb = sender as CheckBox;


            if (_insertEvent.EventType == InsertEventIndex.Delay)
            {
                gdCursor.Visibility = Visibility.Hidden;
                gdRandom.Visibility = chkb.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
                tbInsertParam.Visibility = chkb.IsChecked == true ? Visibility.Hidden : Visibility.Visible;
                bool flag = Regex.IsMatch(tbInsertParam.Text, "^-?[1-9]\\d{0,8}$|^0$");
                if (!flag)
                {
                    tbInsertParam.Text = "10";
                }

            }
            else
            {
                gdCursor.Visibility = Visibility.Hidden;
                gdRandom.Visibility = Visibility.Hidden;
                tbInsertParam.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Lays out the insert panel for the chosen insert type and resets its input. Cursor shows
        /// the X/Y grid and enables Insert when the offsets are not both zero, a macro is selected
        /// and the macro is not full. Delay shows either the single box, set to 10, or the random
        /// range. Keyboard and Mouse clear the capture box and give it the matching capture style.
        /// </summary>
        void chkbInsertEvent_Checked(object sender, RoutedEventArgs e)
        {

            if (_insertEvent.EventType == InsertEventIndex.Cursor)
            {
                gdCursor.Visibility = Visibility.Visible;
                gdRandom.Visibility = Visibility.Hidden;
                tbInsertParam.Visibility = Visibility.Hidden;
                if (tbX.Text.Length == 0 || tbY.Text.Length == 0)
                {
                    btnInsertEvent.IsEnabled = false;
                }
                else
                {
                    btnInsertEvent.IsEnabled = btnRecord.IsEnabled && (Convert.ToInt32(tbX.Text) != 0 || Convert.ToInt32(tbY.Text) != 0) && !(lvMacro.SelectedIndex < 0);
                }

            }
            else if (_insertEvent.EventType == InsertEventIndex.Delay)
            {
                gdCursor.Visibility = Visibility.Hidden;
                if (chkbInserRandomDelay.IsChecked == true)
                {
                    gdRandom.Visibility = Visibility.Visible;
                    tbInsertParam.Visibility = Visibility.Hidden;
                }
                else
                {

                    gdRandom.Visibility = Visibility.Hidden;
                    tbInsertParam.Visibility = Visibility.Visible;
                    // Focus is skipped for the call made during initialisation, and that call then
                    // clears the flag.
                    if (!_isFirstLoadPage)
                    {
                        tbInsertParam.Focus();
                    }
                    _isFirstLoadPage = false;
                    tbInsertParam.SelectAll();
                    tbInsertParam.Text = "10";
                }

            }
            else
            {
                gdCursor.Visibility = Visibility.Hidden;
                gdRandom.Visibility = Visibility.Hidden;
                tbInsertParam.Visibility = Visibility.Visible;
                if (!_isFirstLoadPage)
                {
                    tbInsertParam.Focus();
                }
                _isFirstLoadPage = false;
                tbInsertParam.SelectAll();
                tbInsertParam.Text = "";
                if (_insertEvent.EventType == InsertEventIndex.Mouse)
                {
                    tbInsertParam.Style = this.FindResource("ButtonCaptureTextBoxStyle") as Style;
                }
                else
                {
                    tbInsertParam.Style = this.FindResource("KeyCaptureTextBoxStyle") as Style;
                }
            }

            // The random option only applies to delays, so it is disabled and the divider lines
            // are dimmed for other types.
            chkbInserRandomDelay.IsEnabled = _insertEvent.EventType == InsertEventIndex.Delay;
            gdLineV.Opacity = _insertEvent.EventType == InsertEventIndex.Delay ? 1.0 : 0.3;
            gdLineH.Opacity = _insertEvent.EventType == InsertEventIndex.Delay ? 1.0 : 0.3;
        }

        /// <summary>
        /// The capture boxes are read-only so typed characters never enter them;
        /// RawInputDataArrived fills them instead. A delay is typed in directly.
        /// </summary>
        void tbInsertParam_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            switch (_insertEvent.EventType)
            {
                case InsertEventIndex.Keyboard:
                    tb.IsReadOnly = true;
                    break;
                case InsertEventIndex.Mouse:
                    tb.IsReadOnly = true;
                    break;
                case InsertEventIndex.Delay:
                    tb.IsReadOnly = false;
                    break;
            }
        }

        void tbInsertParam_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Outside cursor mode, Insert needs text, a selected macro and a macro that is not full,
        /// and a delay must also not be 0. tbInsertParam_PreviewTextInput limits the delay text to
        /// digits, so it parses.
        /// </summary>
        void tbInsertParam_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (_insertEvent.EventType != InsertEventIndex.Cursor)
            {
                bool flag = tb.Text.Length != 0 && !(lvMacro.SelectedIndex < 0);
                if (flag && _insertEvent.EventType == InsertEventIndex.Delay)
                {
                    flag = Convert.ToInt32(tb.Text) != 0;
                }
                btnInsertEvent.IsEnabled = flag && btnRecord.IsEnabled;
            }
        }

        /// <summary>
        /// Input filter for the random insert range boxes. Enter moves focus to the random option,
        /// which lets RandomRange_LostFocus check the pair. Otherwise only a single digit is
        /// accepted, and only if the text with the selection replaced stays within five digits:
        /// "6553" plus "5" passes, "65535" plus "1" is refused.
        /// </summary>
        void RandomRange_PreviewTextInput(object sender, TextCompositionEventArgs e)//插入指定事件延时随机
        {
            TextBox textBox = sender as TextBox;
            string eValue = e.Text;
            string tValue = textBox.Text;
            if (eValue == "\r")
            {
                chkbInserRandomDelay.Focus();
                return;
            }
            bool flag = Regex.IsMatch(eValue, @"^[0-9]$");
            if (flag)
            {
                flag = Regex.IsMatch(tValue.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, eValue), "^[0-9]{0,5}$");
            }
            e.Handled = !flag;


        }

        /// <summary>
        /// Input filter for the fixed recording delay box. Enter checks the text: up to five
        /// digits, clamped to MAX_DELAY_TIME, with empty or invalid text becoming 10; focus then
        /// moves to the option. Other input must be a single digit that keeps the text within five
        /// digits.
        /// </summary>
        void tbDelay_PreviewTextInput(object sender, TextCompositionEventArgs e)//延迟
        {
            TextBox textBox = sender as TextBox;
            string eValue = e.Text;
            string tValue = textBox.Text;
            if (eValue == "\r")
            {
                if (tValue != "" && Regex.IsMatch(tValue, "^[0-9]{0,5}$"))
                {
                    double dThreshold = Math.Round(Double.Parse(tValue));
                    if (dThreshold < 0)
                    {
                        textBox.Text = "10";
                    }
                    if (dThreshold > MAX_DELAY_TIME)
                    {
                        textBox.Text = MAX_DELAY_TIME.ToString();
                    }
                }
                else
                {
                    textBox.Text = "10";
                }
                chkbDelayDefalut.Focus();
                return;
            }
            bool flag = Regex.IsMatch(eValue, @"^[0-9]$");
            if (flag)
            {
                flag = Regex.IsMatch(tValue.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, eValue), "^[0-9]{0,5}$");
                e.Handled = !flag;

            }
            e.Handled = !flag;//不允许非数字
        }

        /// <summary>
        /// Same filter for the random minimum, except that empty or invalid text becomes 0.
        /// </summary>
        void tbRandomMin_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string eValue = e.Text;
            string tValue = textBox.Text;
            if (eValue == "\r")
            {
                if (tValue != "" && Regex.IsMatch(tValue, "^[0-9]{0,5}$"))
                {
                    double dThreshold = Math.Round(Double.Parse(tValue));
                    if (dThreshold < 0)
                    {
                        textBox.Text = "10";
                    }
                    if (dThreshold > MAX_DELAY_TIME)
                    {
                        textBox.Text = MAX_DELAY_TIME.ToString();
                    }
                }
                else
                {
                    textBox.Text = "0";
                }
                chkbRandomDelay.Focus();
                return;
            }
            bool flag = Regex.IsMatch(eValue, @"^[0-9]$");
            if (flag)
            {
                flag = Regex.IsMatch(tValue.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, eValue), "^[0-9]{0,5}$");
                e.Handled = !flag;
            }
            e.Handled = !flag;
        }

        /// <summary>
        /// Keeps the insert range ordered when a box loses focus. A minimum above the maximum takes
        /// the maximum's value, and a maximum below the minimum takes the minimum's. Empty or
        /// invalid text becomes 0. Example: min 600 with max 500 sets min to 500.
        /// </summary>
        void RandomRange_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == tbInsertRandomMin)
            {
                string tValueMin = tbInsertRandomMin.Text;
                string tValueMax = tbInsertRandomMax.Text;
                if (tValueMin != "" && Regex.IsMatch(tValueMin, "^[0-9]{0,5}$"))
                {
                    if (Convert.ToInt32(tValueMin) > Convert.ToInt32(tValueMax))
                    {
                        textBox.Text = tbInsertRandomMax.Text;
                    }
                }
                else
                {
                    textBox.Text = "0";
                }
            }
            else if (textBox == tbInsertRandomMax)
            {
                string tValueMin = tbInsertRandomMin.Text;
                string tValueMax = textBox.Text;
                if (tValueMax != "" && Regex.IsMatch(tValueMax, "^[0-9]{0,5}$"))
                {
                    if (Convert.ToInt32(tValueMin) > Convert.ToInt32(tValueMax))
                    {
                        textBox.Text = tbInsertRandomMin.Text;
                    }
                }
                else
                {
                    textBox.Text = "0";
                }
            }
        }

        /// <summary>
        /// Same filter for the random maximum, except that empty or invalid text copies the
        /// minimum.
        /// </summary>
        void tbRandomMax_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string eValue = e.Text;
            string tValue = textBox.Text;
            if (eValue == "\r")
            {
                if (tValue != "" && Regex.IsMatch(tValue, "^[0-9]{0,5}$"))
                {
                    double dThreshold = Math.Round(Double.Parse(tValue));
                    if (dThreshold < 0)
                    {
                        textBox.Text = "10";
                    }
                    if (dThreshold > MAX_DELAY_TIME)
                    {
                        textBox.Text = MAX_DELAY_TIME.ToString();
                    }
                }
                else
                {
                    textBox.Text = tbRandomMin.Text;
                }
                chkbRandomDelay.Focus();
                return;
            }
            bool flag = Regex.IsMatch(eValue, @"^[0-9]$");
            if (flag)
            {
                flag = Regex.IsMatch(tValue.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, eValue), "^[0-9]{0,5}$");
                e.Handled = !flag;
            }
            e.Handled = !flag;
        }

        /// <summary>
        /// Input filter for tbInsertParam. Enter has an effect only in delay mode, where it checks
        /// the value as tbDelay_PreviewTextInput does, with a default of 10. In capture modes the
        /// box is read-only.
        /// </summary>
        void tbInsertParam_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string eValue = e.Text;
            string tValue = textBox.Text;
            if (eValue == "\r")
            {
                if (_insertEvent.EventType == InsertEventIndex.Delay)
                {
                    if (tValue != "" && Regex.IsMatch(tValue, "^[0-9]{0,5}$"))
                    {
                        double dThreshold = Math.Round(Double.Parse(tValue));
                        if (dThreshold < 0)
                        {
                            textBox.Text = "10";
                        }
                        if (dThreshold > MAX_DELAY_TIME)
                        {
                            textBox.Text = MAX_DELAY_TIME.ToString();
                        }
                    }
                    else
                    {
                        textBox.Text = "10";
                    }
                    chkbInsertDelay.Focus();
                }
            }
            else
            {
                bool flag = Regex.IsMatch(eValue, @"^[0-9]$");
                if (flag)
                {
                    flag = Regex.IsMatch(tValue.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, eValue), "^[0-9]{0,5}$");
                }
                e.Handled = !flag;
            }
        }

        /// <summary>
        /// Input filter for the X offset. Enter re-evaluates Insert and moves focus to the cursor
        /// option.
        /// </summary>
        void tbX_PreviewTextInput(object sender, TextCompositionEventArgs e)//X
        {
            TextBox tb = sender as TextBox;
            string eValue = e.Text;
            string tValue = tb.Text;

            if (eValue == "\r")
            {
                if (tValue.Length == 0 || tbY.Text.Length == 0)
                {
                    btnInsertEvent.IsEnabled = false;
                }
                else
                {
                    Regex regex = new Regex("^-?[1-9]\\d{0,2}$|^0$");
                    bool flag = regex.IsMatch(tValue.Insert(tb.SelectionStart, eValue));
                    bool flag2 = regex.IsMatch(tbY.Text);
                    if (flag && flag2)
                    {
                        btnInsertEvent.IsEnabled = btnRecord.IsEnabled && (Convert.ToInt32(tValue) != 0 || Convert.ToInt32(tbY.Text) != 0) && !(lvMacro.SelectedIndex < 0);
                    }
                }
                chkbCursor.Focus();
                return;
            }
            // The candidate text is the input inserted at the caret, or the input alone when the
            // whole text is selected. A lone "-" is let through so a negative number can be
            // started. Otherwise the result must be an integer from -999 to 999 without leading
            // zeros: "99" plus "9" passes, while "999" plus "9" and "0" plus "5" do not.
            var regex2 = new Regex("^-?[1-9]\\d{0,2}$|^0$");
            string o = tValue.Insert(tb.SelectionStart, eValue);
            if (tb.SelectionLength == tb.Text.Length)
            {
                o = eValue;
            }
            if (o == "-")
            {
                e.Handled = false;
                return;
            }
            if (regex2.IsMatch(o))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = (tValue.Insert(tb.SelectionStart, eValue)) != "-";

            }
            tb.Text = tb.Text.Trim();
        }

        /// <summary>
        /// An unfinished entry ("", "-" or "-0") becomes 0, so the offset boxes hold a number once
        /// editing ends.
        /// </summary>
        void tbXY_LostFocus(object sender, RoutedEventArgs e)//lose
        {
            TextBox tb = sender as TextBox;

            if (tb.Text == "-" || tb.Text == "-0")
            {
                tb.Text = "0";
                return;
            }
            if (tb.Text == "")
            {
                tb.Text = "0";
            }
        }

        /// <summary>
        /// Same filter for the Y offset, with the X box as the other value.
        /// </summary>
        void tbY_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            string eValue = e.Text;
            string tValue = tb.Text;

            if (eValue == "\r")
            {
                if (tValue.Length == 0 || tbX.Text.Length == 0)
                {
                    btnInsertEvent.IsEnabled = false;
                }
                else
                {
                    var regex = new Regex("^-?[1-9]\\d{0,2}$|^0$");
                    bool flag = regex.IsMatch(tValue.Insert(tb.SelectionStart, eValue));
                    if (regex.IsMatch(tbX.Text) && flag)
                    {
                        btnInsertEvent.IsEnabled = btnRecord.IsEnabled && (Convert.ToInt32(tValue) != 0 || Convert.ToInt32(tbX.Text) != 0) && !(lvMacro.SelectedIndex < 0);
                    }
                }
                chkbCursor.Focus();
                return;
            }
            var regex2 = new Regex("^-?[1-9]\\d{0,2}$|^0$");
            string o = tValue.Insert(tb.SelectionStart, eValue);
            if (tb.SelectionLength == tb.Text.Length)
            {
                o = eValue;
            }
            if (o == "-")
            {
                e.Handled = false;
                return;
            }
            if (regex2.IsMatch(o))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = (tValue.Insert(tb.SelectionStart, eValue)) != "-";

            }
            tb.Text = tb.Text.Trim();
        }

        /// <summary>
        /// Re-evaluates Insert whenever X changes in cursor mode. Both offsets must be optionally
        /// signed integers of 1-5 digits and not both zero, with a macro selected and room left.
        /// </summary>
        void tbX_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (_insertEvent.EventType == InsertEventIndex.Cursor)
            {
                string tValueX = tb.Text;
                string tValueY = tbY.Text;
                bool flag = Regex.IsMatch(tValueX, "^-?[0-9]{1,5}$") && Regex.IsMatch(tValueY, "^-?[0-9]{1,5}$");
                if (flag)
                {
                    flag = (Convert.ToInt32(tValueX) != 0 || Convert.ToInt32(tValueY) != 0) && !(lvMacro.SelectedIndex < 0);
                }
                btnInsertEvent.IsEnabled = btnRecord.IsEnabled && flag;
            }

        }

        /// <summary>
        /// Same check when Y changes.
        /// </summary>
        void tbY_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (_insertEvent.EventType == InsertEventIndex.Cursor)
            {
                string tValueX = tbX.Text;
                string tValueY = tb.Text;
                bool flag = Regex.IsMatch(tValueX, "^-?[0-9]{1,5}$") && Regex.IsMatch(tValueY, "^-?[0-9]{1,5}$");
                if (flag)
                {
                    bool flag1 = Convert.ToInt32(tValueX) != 0;
                    bool flag2 = Convert.ToInt32(tValueY) != 0;
                    flag = flag1 | flag2 && !(lvMacro.SelectedIndex < 0);
                }
                btnInsertEvent.IsEnabled = btnRecord.IsEnabled && flag;
            }
        }

        /// <summary>
        /// One auto-repeat step for X, run on the UI thread by the hold loop in
        /// btnX_PreviewMouseDown. At 999 or -999 it returns without a change.
        /// </summary>
        void TimerX(object obj)
        {
            Button btn = obj as Button;
            int x = Convert.ToInt32(tbX.Text);
            if (x >= MAX_CURSOR || x <= MIN_CURSOR)
            {
                return;
            }
            if (btn == btnXUp)
            {
                x++;

            }
            else if (btn == btnXDown)
            {
                x--;
            }
            tbX.Text = x.ToString();
        }

        /// <summary>
        /// Same step for Y.
        /// </summary>
        void TimerY(object obj)
        {
            Button btn = obj as Button;

            int y = Convert.ToInt32(tbY.Text);
            if (y >= MAX_CURSOR || y <= MIN_CURSOR)
            {
                return;
            }
            if (btn == btnYUp)
            {
                y++;
            }
            else if (btn == btnYDown)
            {
                y--;
            }
            tbY.Text = y.ToString();
        }

        /// <summary>
        /// Set while an X or Y button is held down. The loops started on mouse down keep running
        /// until mouse up clears these flags.
        /// </summary>
        bool _isBtnXDown = false;
        bool _isBtnYDown = false;
        /// <summary>
        /// Press and hold: after 500 ms, the background thread steps X every 100 ms through the
        /// dispatcher until btnX_PreviewMouseUp clears the flag. The single step of an ordinary
        /// click comes from btnX_Click.
        /// </summary>
        void btnX_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _isBtnXDown = true;
            new Thread(delegate ()
            {
                Thread.Sleep(500);
                while (_isBtnXDown)
                {
                    Dispatcher.Invoke(new ThreadStart(delegate ()
                    {
                        TimerX(sender);
                    }));
                    Thread.Sleep(100);
                }
            })
            { IsBackground = true }.Start();
        }

        void btnX_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _isBtnXDown = false;
        }

        void btnY_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _isBtnYDown = true;
            new Thread(delegate ()
            {
                Thread.Sleep(500);
                while (_isBtnYDown)
                {
                    Dispatcher.Invoke(new ThreadStart(delegate ()
                    {
                        TimerY(sender);
                    }));
                    Thread.Sleep(100);
                }
            })
            { IsBackground = true }.Start();
        }

        void btnY_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _isBtnYDown = false;
        }

        /// <summary>
        /// Single step for X. Text that is not a plain integer is first reset to 10 and then
        /// stepped, so "abc" with Up gives 11. The result is clamped to -999..999.
        /// </summary>
        void btnX_Click(object sender, RoutedEventArgs e)
        {
            Regex rg = new Regex(@"^(0|[1-9][0-9]*|-[1-9][0-9]*)$");
            int x = DEFAULT_CURSOR;
            if (rg.IsMatch(tbX.Text))
            {
                x = Convert.ToInt32(tbX.Text);
            }
            else
            {
                tbX.Text = DEFAULT_CURSOR.ToString();
            }
            if (sender == btnXUp)
            {
                x++;
            }
            else if (sender == btnXDown)
            {
                x--;
            }

            if (x > MAX_CURSOR)
            {
                x = MAX_CURSOR;
            }
            if (x < MIN_CURSOR)
            {
                x = MIN_CURSOR;
            }
            tbX.Text = x.ToString();

        }

        /// <summary>
        /// Same single step for Y.
        /// </summary>
        void btnY_Click(object sender, RoutedEventArgs e)
        {
            Regex rg = new Regex(@"^(0|[1-9][0-9]*|-[1-9][0-9]*)$");
            int y = DEFAULT_CURSOR;
            if (rg.IsMatch(tbY.Text))
            {
                y = Convert.ToInt32(tbY.Text);
            }
            else
            {
                tbY.Text = DEFAULT_CURSOR.ToString();
            }
            if (sender == btnYUp)
            {
                y++;
            }
            else if (sender == btnYDown)
            {
                y--;
            }
            if (y > MAX_CURSOR)
            {
                y = MAX_CURSOR;
            }
            if (y < MIN_CURSOR)
            {
                y = MIN_CURSOR;
            }
            tbY.Text = y.ToString();

        }

        /// <summary>
        /// Caps the box at 65535 after each key, the largest value the two-byte min and max fields
        /// of DELAY_RND records can hold.
        /// </summary>
        void tbRandomM_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            int value;
            if (Int32.TryParse(textBox.Text, out value) && value >= 65535)
            {
                textBox.Text = "65535";
            }
        }

        /// <summary>
        /// Returns true only when there are as many packages as in the last device snapshot and
        /// every one encodes to the same bytes; the first difference stops the comparison. When
        /// both lists are empty the loop never runs and the result is false.
        /// </summary>
        bool CheckMacroNoChanged()
        {
            bool unchanged = false;
            if (_macroBackup.Count == DeviceBase.ObscMacroPkg.Count)
            {
                int cnt = _macroBackup.Count;
                for (int i = 0; i < cnt; i++)
                {
                    byte[] backupBytes = MacroPackage.MacroPackageToByte(_macroBackup[i]);
                    byte[] deviceBytes = MacroPackage.MacroPackageToByte(DeviceBase.ObscMacroPkg[i]);
                    unchanged = backupBytes.SequenceEqual(deviceBytes);
                    if (!unchanged)
                    {
                        break;
                    }
                }
            }
            return unchanged;
        }

        /// <summary>
        /// Replaces the snapshot with a clone of each current package.
        /// </summary>
        void BackupMacro()
        {
            _macroBackup.Clear();
            foreach (MacroPackage item in DeviceBase.ObscMacroPkg)
            {
                MacroPackage macroPackage = ObjectOperator.Clone(item) as MacroPackage;
                _macroBackup.Add(macroPackage);
            }
        }

        /// <summary>
        /// On success, the current packages become the snapshot and the button is disabled; on
        /// failure the button stays enabled.
        /// </summary>
        void btnSaveToDevice_Click(object sender, RoutedEventArgs e)
        {
            if (_device.SaveMacros())
            {
                BackupMacro();
                btnSaveToDevice.IsEnabled = false;
            }

        }

        #endregion
    }
}
