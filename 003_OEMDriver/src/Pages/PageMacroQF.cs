/*
 * Records keyboard and mouse input as macros, lets the user edit them, and saves each one to a
 * per-macro file. While Global.RecordState is Start, raw input is encoded as event bytes in
 * _recodingData and shown as MacroData rows in _obscMacroDataRecord. On stop, the bytes are
 * trimmed by VerifyMacroKeyData, parsed by MacroBase and appended to the selected macro or a new
 * one. Every edit takes an undo snapshot in _macroOperate, relinks press/release pairs in
 * UpdateMacroData and calls SaveMacro. macroBackup holds the last state sent to the device, and
 * btnSaveToDevice is enabled only while the packages differ from it.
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
using System.Windows.Input;

using LangLibrary;

using BelteTor;

using ToolLibrary;
using UiLibrary;
using Win32 = BelteTor.Win32;

namespace OEMDriver.Pages
{
	/// <summary>
	/// PageMacroQF.xaml 的交互逻辑
	/// </summary>
	public partial class PageMacroQf : PageMacro
	{
		/// <summary>
		/// Holds one clone per entry of DeviceBase.ObscMacroPkg, in the same order. It is taken in
		/// InitPage and again after a successful device save, and CheckMacroNoChanged compares
		/// against it.
		/// </summary>
		ObservableCollection<MacroPackage> macroBackup = new();

		/// <summary>
		/// The handlers attached here stay for the page's lifetime. The handlers on shared and
		/// global events are attached in PageMacro_Loaded and removed in PageMacro_Unloaded.
		/// </summary>
		public PageMacroQf(MainWindow mainWindow, DeviceBase device)
		{
			InitializeComponent();

			InitParam(mainWindow, device);
			InitParameters();
			InitPage();
			base.Loaded += PageMacro_Loaded;
			base.Unloaded += PageMacro_Unloaded;
			lvMacro.SelectionChanged += lvMacro_SelectionChanged;
			btnRecord.PreviewMouseLeftButtonDown += btnRecord_PreviewMouseLeftButtonDown;
			btnRecord.PreviewMouseLeftButtonUp += btnRecord_PreviewMouseLeftButtonUp;
		}

		/// <summary>
		/// Recording stops once WsDeviceBase.GetValidActionCount of the recorded rows is greater
		/// than this value.
		/// </summary>
		protected override int MAX_MACRO_ITEM => 70;

		/// <summary>
		/// Upper bound applied to the delay text boxes when Enter is pressed. It matches their
		/// five-digit input limit.
		/// </summary>
		protected override int MAX_DELAY_TIME => 99999;

		/// <summary>
		/// Each subscription made here has a matching removal in PageMacro_Unloaded, so loading the
		/// page again does not attach the handlers twice. LanguageChanged is called at once so the
		/// macro texts follow the current language before any change event arrives.
		/// </summary>
		private void PageMacro_Loaded(object sender, RoutedEventArgs e)
		{
			Global.LanguageChanged += LanguageChanged;
			LanguageChanged();
			this.MouseDown += PageMacro_MouseDown;
			lvMacroData.DragOver += lvMacroData_DragOver;
			lvMacroData.Drop += lvMacroData_Drop;
			lvMacroData.SelectionChanged += lvMacroData_SelectionChanged;
			ListViewItemEventSetter.ButtonClick += btnMore_Click;
			ListViewItemEventSetter.tbGetFocus += tbDelay_GetFocus;
			ListViewItemEventSetter.tbPreviewTextInput += tbDelay_TextInput;
			ListViewItemEventSetter.tbLostFocus += tbDelay_LostFocus;
			ListViewItemEventSetter.MacroVisbleChanged += MacroVisible_CheckedChanged;

			chkbMouse.Checked += chkbInsertEvent_Checked;
			chkbKeyboard.Checked += chkbInsertEvent_Checked;
			chkbInsertDelay.Checked += chkbInsertEvent_Checked;
			chkbDelayDefalut.Checked += chkbDelayDefalut_Checked;
			Global.RawInputDataArrived += RawInputDataArrived;

			// The binding counts are reset before every device recounts them through
			// CheckMacroFunction, so the counts from an earlier visit are not added on top.
			DeviceBase.ClearMacroBindingCount();
			foreach (var d in Global.AllDevices) {
				d.CheckMacroFunction();
			}
		}

		/// <summary>
		/// Reverses every subscription made in PageMacro_Loaded. It does not reset the binding
		/// counts, but it still lets each device re-check its macro functions.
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

			foreach (var d in Global.AllDevices) {
				d.CheckMacroFunction();
			}
		}

		/// <summary>
		/// Clicking anywhere on the page commits the delay boxes. An empty box becomes "10", and
		/// focus moves to the matching checkbox so the text box's lost-focus logic runs.
		/// </summary>
		private void PageMacro_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (chkbDelayDefalut.IsChecked == true && tbDelay.IsFocused) {
				if (tbDelay.Text == "") {
					tbDelay.Text = "10";
				}
				chkbDelayDefalut.Focus();
			}
			if (chkbInsertDelay.IsChecked == true && tbInsertParam.IsFocused) {
				if (tbInsertParam.Text == "") {
					tbInsertParam.Text = "10";
				}
				chkbInsertDelay.Focus();
			}
		}

		/// <summary>
		/// 设置IU状态为录制状态或停止录制状态
		/// </summary>
		/// <param name="isRecording">true=录制状态，false=停止录制</param>
		private void SetRecordStatus(bool isRecording)
		{
			((MainWindow)_mainWnd).ShowUiMask(isRecording);
			((MainWindow)_mainWnd).SetMainFrameTop(isRecording);
			// The mask grid is visible only while recording. Otherwise it is hidden rather than
			// collapsed, so it keeps its layout space.
			gridMask.Visibility = isRecording ? Visibility.Visible : Visibility.Hidden;

			//设置录制状态的控件样式
			btnRecord.SetResourceReference(ImageButton.NormalImageProperty, isRecording ? "Theme.Macro.StopRecord" : "Theme.Macro.StartRecord");
			// The caption is a resource reference to a language key, so it follows later language
			// changes without being set again.
			btnRecord.SetResourceReference(Page.ContentProperty, isRecording ? "LangKey.StopRecording" : "LangKey.StartRecording");
		}

		/// <summary>
		/// 开始录制
		/// </summary>
		public override void btnRecord_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Mouse-down half of the record button's state machine. The idle state is Stop; a
			// press in Stop arms Ready, a press while recording (Start) stops it, and a second
			// press in Ready is ignored.
			switch (Global.RecordState) {
				case Global.RecordStateIndex.Ready:
					return;
				// Stopping sets the state before the buffer is checked. This makes
				// ParseKeyboardData and ParseMouseData drop any input that arrives while
				// _recodingData is being rebuilt.
				case Global.RecordStateIndex.Start:
					Global.RecordState = Global.RecordStateIndex.Stop;
					// The returned count is not used. The call matters for its side effect:
					// _recodingData keeps only complete events before the mouse-up half parses it.
					VerifyMacroKeyData();
					return;
				case Global.RecordStateIndex.Stop:
					// Moving to Ready lets the following mouse-up start a recording.
					Global.RecordState = Global.RecordStateIndex.Ready;
					break;
			}
		}

		/// <summary>
		/// 停止录制
		/// </summary>
		public override void btnRecord_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Mouse-up half of the state machine. In Ready it starts recording; in Stop it turns
			// the recorded bytes into rows. The hot key and the item limit drive both halves in
			// order to stop a recording.
			int cnt;
			switch (Global.RecordState) {
				case Global.RecordStateIndex.Start:
					return;
				case Global.RecordStateIndex.Stop:
					this.SetRecordStatus(false);
					// An empty buffer means nothing was recorded, so the rows present before
					// recording are put back instead.
					if (_recodingData.Count > 0) {
						//删除录制缓冲
						_obscMacroDataRecord.Clear();
						_dictLink.Clear();
						_dictKeycode.Clear();
						_preMouseButtonState = 0;

						//录制数据存放到缓冲
						cnt = _recodingData.Count;
						// Copies the checked bytes into a MacroBase. parse_macro_data then splits
						// them into EventList, which is walked below.
						MacroBase macroBase = new((byte)0, (uint)cnt);
						for (int i = 0; i < cnt; i++) {
							macroBase.Data[i] = _recodingData[i];
						}
						macroBase.parse_macro_data();

						//转换成UI界面带的宏数据类型
						int id = 0;
						// Each event is converted with the next event's id as a lookahead (0 for
						// the last one). Conversions that return null add no row, so id counts
						// only the rows kept.
						for (int i = 0; i < macroBase.EventList.Count; i++) {
							int nextEvtId = 0;
							if (i + 1 < macroBase.EventList.Count) {
								nextEvtId = macroBase.EventList[i + 1].evt_id;
							}
							MacroData macroData = MacroBase.MacroItem2MacroData(macroBase.EventList[i], nextEvtId, _obscMacroDataRecord, id, ref _preMouseButtonState, ref _dictLink, ref _dictKeycode, Global.theme);
							if (macroData != null) {
								_obscMacroDataRecord.Add(macroData);
								++id;
							}
						}
						// Recorded rows are later appended after the existing ones, so pair links
						// are shifted by the number of existing rows. For example, with 4 existing
						// rows and a recorded pair at 0 and 1, the links become 5 and 4.
						int length = _macroDatasBackup.Count;
						foreach (KeyValuePair<int, int> pair in _dictLink) {
							_obscMacroDataRecord[pair.Key].LinkId = pair.Value + length;
							_obscMacroDataRecord[pair.Value].LinkId = pair.Key + length;
						}

						//将缓存数据增加到macro
						if (lvMacro.SelectedIndex == -1) {
							//没选中宏，自动创建一个新宏
							var macroInfos = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;
							this.CreateMacro(macroInfos);
						}
						else {
							// The existing rows come first and the recorded rows follow. IDs are
							// then renumbered 0..n-1 so they match list positions, which
							// lvMacroData_SelectionChanged relies on.
							_macroDatasBackup.AddRange(_obscMacroDataRecord);
							_obscMacroDataRecord.Clear();
							int id2 = 0;
							foreach (MacroData macroData in _macroDatasBackup) {
								macroData.ID = id2;
								_obscMacroDataRecord.Add(macroData);
								++id2;
							}
						}

						// The package and the list each get their own Clone result. Edits made in
						// the list later reach the package only through WriteMacroData.
						DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroData = _obscMacroDataRecord.Clone();
						lvMacroData.ItemsSource = _obscMacroDataRecord.Clone();
						// SaveMacro reads the list on a later dispatcher call, so clearing the
						// record buffer right after does not affect what is written.
						SaveMacro();
						_obscMacroDataRecord.Clear();
					}
					else {
						RestoreMacroDataBackup();
					}
					return;
				case Global.RecordStateIndex.Ready:
					// Starting a recording: the byte buffer and the live mouse-button mask are
					// cleared so button bytes start from no buttons held.
					_recodingData.Clear();
					_mouseButtonState = 0;
					cnt = lvMacroData.Items.Count;
					// An empty list is replaced by the record collection directly. Otherwise the
					// current collection becomes the record collection and a copy of its items is
					// kept in _macroDatasBackup, so the stop step can rebuild "old rows + new
					// rows" or restore them.
					if (cnt == 0) {
						lvMacroData.ItemsSource = _obscMacroDataRecord;
						_macroDatasBackup.Clear();
					}
					else {
						_obscMacroDataRecord = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
						this.BackupMacroData(lvMacroData.ItemsSource as ObservableCollection<MacroData>);
						lvMacroData.ItemsSource = _obscMacroDataRecord;
					}
					this.SetRecordStatus(true);

					// In real-time delay mode, a modal countdown window is shown first. Because
					// ShowDialog blocks, the Start state, and with it event capture, begins only
					// after the window closes.
					if (_delayMode.Mode == DelayModeIndex.Realtime) {
						WndCountdown wndCountdown = new(_mainWnd, 3, _hotKeyId) {
							ShowInTaskbar = false,
							Owner = _mainWnd
						};
						wndCountdown.ShowDialog();
					}
					Global.RecordState = Global.RecordStateIndex.Start;
					break;
			}
		}

		/// <summary>
		/// 初始化参数
		/// </summary>
		private void InitParameters()
		{
			// Sets the time baseline that real-time delays are measured from.
			TimerEx.GetCurrentTime(out _timePre);

			//设置延时录制设定参数
			_delayMode.Mode = DelayModeIndex.Custom;
			chkbDelay.DataContext = _delayMode;
			chkbDelayDefalut.DataContext = _delayMode;
			tbDelay.DataContext = _delayMode;

			//设置插入事件设定参数
			_insertEvent.EventType = InsertEventIndex.Keyboard;
			chkbMouse.DataContext = _insertEvent;
			chkbKeyboard.DataContext = _insertEvent;
			chkbInsertDelay.DataContext = _insertEvent;
			btnInsertEvent.IsEnabled = false;
			// The flag tells chkbInsertEvent_Checked not to take focus during this first call at
			// construction.
			_isFirstLoadPage = true;
			chkbInsertEvent_Checked(null, null);

			//设置插入位置
			cmbbInsertPos.DataContext = this;
			// Combo index 0 means insert before and 1 means insert after. These match the
			// insertMode values that InsertMacroItem checks.
			ObservableCollection<KeyValuePair<string, int>> listItem = new() {
				new("LangKey.InsertBefore", 0),
				new("LangKey.InsertAfter", 1)
			};
			cmbbInsertPos.ItemsSource = listItem;
			cmbbInsertPos.SelectedIndex = 0;

			// The record hot key is a usage id read from the ini file, defaulting to the text
			// "41". int.Parse throws if the stored value is not an integer.
			_hotKeyId = int.Parse(Global.Ini.GetValue("System", "RecordingKey", "41"));
		}

		/// <summary>
		/// 初始化页面布局和控件/对象绑定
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
			// The drag manager reorders rows in lvMacroData. Its DisableDrop flag, set in
			// lvMacroData_DragOver, decides whether lvMacroData_Drop accepts the move.
			_dragMgr = new ListViewDragDropManager<MacroData>(lvMacroData);
			lvMacroData.DataContext = this;

			lvMacro.ItemsSource = DeviceBase.ObscMacroInfo;
			SetMacroNameFuntionButtonState();
			SetMacroDataFuntionButtonState();
			// Takes the first device snapshot so btnSaveToDevice can be judged against it.
			this.BackupMacro();
		}

		/// <summary>
		/// Returns true only when the counts match and every package serializes to the same bytes
		/// as its snapshot at the same index. With zero packages the loop never runs and the result
		/// is false. Callers enable btnSaveToDevice on the negation of this result.
		/// </summary>
		bool CheckMacroNoChanged()
		{
			bool result = false;
			int num = macroBackup.Count;
			if (num == DeviceBase.ObscMacroPkg.Count) {
				for (int i = 0; i < num; i++) {
					byte[] a = MacroPackage.MacroPackageToByte(macroBackup[i]);
					byte[] b = MacroPackage.MacroPackageToByte(DeviceBase.ObscMacroPkg[i]);
					result = a.SequenceEqual(b);
					if (!result) break;
				}
			}
			return result;
		}

		/// <summary>
		/// Replaces the snapshot with one clone per current package, in the same order, for
		/// CheckMacroNoChanged to compare index by index.
		/// </summary>
		void BackupMacro()
		{
			macroBackup.Clear();
			foreach (var it in DeviceBase.ObscMacroPkg) {
				var back = ObjectOperator.Clone(it);
				macroBackup.Add(back);
			}
		}

		/// <summary>
		/// Setting the selection to -1 runs lvMacro_SelectionChanged, which clears the data list.
		/// The list is then shown again in the new language when a macro is selected.
		/// </summary>
		private void LanguageChanged()
		{
			//先取消选择再重新选择macro（为了更新到底部显示的数据记录）
			lvMacro.SelectedIndex = -1;
			foreach (MacroInfo item in DeviceBase.ObscMacroInfo) {
				item.BindingKey = LangLibrary.Language.GetText(LangKey.Unbind);
				item.ItemKey = LangLibrary.Language.GetText(LangKey.ItemCount);
			}
		}

		/// <summary>
		/// 核对录制的宏数据完整性，保留完整的宏数据，并存储到成员 _recodingData 中
		/// </summary>
		/// <returns>完整的宏数据个数</returns>
		private int VerifyMacroKeyData()
		{
			List<MacroDataCheck> checkList = [];  //宏数据完整性核对列表
			byte[] arrData = _recodingData.ToArray();

			//遍历录制的宏数据，根据每种数据取得其长度，创建数据核对对象，然后加入列表中
			int len = _recodingData.Count;
			int checkItem = 0;
			// checkItem is set to 0 before each switch, so when a case sets i to len the loop
			// advances by 0 and ends.
			for (int i = 0; i < len; i += checkItem)
			{
				checkItem = 0;
				switch ((EventIndex)_recodingData[i])
				{
					case EventIndex.BUTTON:
						checkItem = 2;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.CURSOR:
						checkItem = 5;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.DELAY_1:
						checkItem = 2;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.DELAY_2:
						checkItem = 3;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.DELAY_3:
						checkItem = 4;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.DELAY_RND:
						checkItem = 5;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.DIGITIZER:
						checkItem = 6;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.NA:
					case EventIndex.END:
						// NA, END and any unknown type code stop the scan. Bytes after that point
						// are not checked and are lost when the buffer is rebuilt.
						i = len;
						break;
					case EventIndex.KEY_BREAK:
						checkItem = 2;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.KEY_MAKE:
						checkItem = 2;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.MEDIA_BREAK:
						checkItem = 3;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.MEDIA_MAKE:
						checkItem = 3;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.POWER_BREAK:
						checkItem = 2;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.POWER_MAKE:
						checkItem = 2;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.WHEEL:
						checkItem = 2;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.BUTTON_MAKE:
						checkItem = 2;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					case EventIndex.BUTTON_BREAK:
						checkItem = 2;
						checkList.Add(new MacroDataCheck(i, checkItem, arrData));
						break;
					default:
						i = len;
						break;
				}
			}

			//核对每条数据的完整性，只保留完整的数据加入到 _recodingData 中
			List<MacroDataCheck> checkListCorrect = [];  //正确数据核对列表
			// Both buffers are emptied here. _recodingData is refilled below with only the
			// complete events, and the rows are rebuilt from those bytes by the mouse-up handler.
			_recodingData.Clear();
			_obscMacroDataRecord.Clear();
			foreach (var check in checkList)
			{
				// An incomplete entry looks for a later, still-incomplete partner. For BUTTON with
				// a non-zero state, that is the first later entry with state 0. For a make event,
				// it is the entry whose type is one above it with the same state code. Both are
				// then marked complete, so a partner already paired is not used again.
				if (!check.Integrity)
				{
					foreach (MacroDataCheck item in checkList)
					{
						if (check.Evt == (int)EventIndex.BUTTON && check.StateCode != 0)
						{
							if (item.Pos > check.Pos && item.StateCode == 0 && !item.Integrity)
							{
								check.Integrity = item.Integrity = true;
								break;
							}
						}
						else if (check.Evt == (int)EventIndex.KEY_MAKE ||
								 check.Evt == (int)EventIndex.POWER_MAKE ||
								 check.Evt == (int)EventIndex.MEDIA_MAKE ||
								 check.Evt == (int)EventIndex.BUTTON_MAKE)
						{
							if (item.Pos > check.Pos && item.Evt == check.Evt + 1 && item.StateCode == check.StateCode && !item.Integrity)
							{
								check.Integrity = item.Integrity = true;
								break;
							}
						}
					}
				}
				// Entries are appended in their original order. A key still held when recording
				// stopped finds no release, stays incomplete and is dropped.
				if (check.Integrity)
				{
					foreach (byte b in check.Data)
					{
						_recodingData.Add(b);
					}
					checkListCorrect.Add(check);
				}
			}

			//返回有效数据个数
			return checkListCorrect.Count;
		}

		/// <summary>
		/// 异步保存宏到内核。
		/// </summary>
		private void SaveMacro()
		{
			new Thread(() => {
				Thread.Sleep(20);
				WriteMacroData();
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// 保存宏数据到键盘内核
		/// </summary>
		private void WriteMacroData()
		{
			// Everything runs on the UI thread. It needs a selected macro and a list source;
			// disabling both lists for the duration keeps them from changing mid-write.
			Dispatcher.Invoke(() => {
				var data = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
				var info = lvMacro.SelectedItem as MacroInfo;
				//暂时禁用宏的列表和内容列表，防止修改宏时修改宏内容
				lvMacro.IsEnabled = false;
				lvMacroData.IsEnabled = false;
				//将录制的数据保存到序列的宏内容中
				DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroData = data.Clone();
				//更新宏名后面的项数
				info.ItemCount = data.Count;
				// A macro with no rows is reset to binding 0.
				if (info.ItemCount == 0)
					info.Binding = 0;
				DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroInfo = info;
				// btnClear is updated only if the file write succeeded.
				if (ExportMacro(DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex])) {
					btnClear.IsEnabled = info.ItemCount > 0;
				}
				//设置完毕，重新启用宏的列表和内容列表
				lvMacro.IsEnabled = true;
				lvMacroData.IsEnabled = true;
			});
		}

		/// <summary>
		/// Keeps a new list holding the same MacroData objects as the current rows. The stop step
		/// appends recorded rows after them, or restores them when nothing was recorded.
		/// </summary>
		private void BackupMacroData(ObservableCollection<MacroData> datas)
		{
			_macroDatasBackup.Clear();
			MacroData[] tmp = new MacroData[datas.Count];
			datas.CopyTo(tmp, 0);
			_macroDatasBackup = [.. tmp];
		}

		/// <summary>
		/// 选中的宏变化
		/// </summary>
		private void lvMacro_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// An index of -1, or one beyond the macro list, clears the data list. This covers the
			// -1 set by LanguageChanged and the index left after deletions.
			int id = (sender as ListView).SelectedIndex;
			//清除原先选中宏的所有数据
			if (-1 == id || id >= DeviceBase.ObscMacroInfo.Count) {
				lvMacroData.ItemsSource = null;
				btnClear.IsEnabled = false;
				return;
			}

			// Undo history and pair state belong to one macro, so they are reset when the
			// selection moves to another.
			_macroOperate.Clear();
			SetMacroNameFuntionButtonState();
			_dictLink.Clear();
			_dictKeycode.Clear();
			_preMouseButtonState = 0;

			// Clearing ItemsSource first forces the list to rebind even if the new source compares
			// equal. The list shows the result of MacroBase.CopyJmMacro, and edits reach the
			// package only through WriteMacroData.
			lvMacroData.ItemsSource = null;
			lvMacroData.ItemsSource = MacroBase.CopyJmMacro(DeviceBase.ObscMacroPkg[id].macroData);
			lvMacroData.SelectedIndex = -1;
		}

		/// <summary>
		/// 宏项是否显示的选中状态变化
		/// </summary>
		private void MacroVisible_CheckedChanged(object sender, RoutedEventArgs e)
		{
			// The checkbox's TabIndex holds the row index. A linked row takes the same Show value
			// as its partner.
			CheckBox chkb = sender as CheckBox;
			int index = chkb.TabIndex;
			//确保选中子项，取消选中也选中子项
			var datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
			int linkId = datas[index].LinkId;
			if (-1 != linkId) {
				datas[linkId].Show = chkb.IsChecked == true;
				//让主项选中状态变化事件触发子项选中状态变化事件
				if (!_linkKey) {
					_linkKey = true;
				}
				else {
					_linkKey = false;
				}
			}
			if (!_linkKey) {
				SaveMacro();
			}
		}

		/// <summary>
		/// 选中的宏项变化
		/// </summary>
		private void lvMacroData_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Also called with a null event argument after moves, drops and inserts to refresh
			// selection-dependent state.
			var lv = sender as ListView;
			int id = lv.SelectedIndex;
			if (-1 < id) {
				var datas = lv.ItemsSource as ObservableCollection<MacroData>;
				//复制选中的宏数据项
				_selectedDatas = datas.Clone();
				//设置选中before成员为true，同时其他置为false
				foreach (MacroData md in datas) {
					// IsSelected is matched by ID, which works because UpdateMacroData keeps each
					// ID equal to its list position.
					md.IsSelected = (md.ID == lv.SelectedIndex);
				}
				//将选中行的子项也设置为选中状态
				if (datas[id].LinkId != -1)
					datas[datas[id].LinkId].LinkVisible = Visibility.Visible;
				SetMacroDataFuntionButtonState();
				// Moving is blocked at the list edges, when the neighbour is the row's own
				// partner, and whenever IsAllowItemMove rejects the target. For example, row 3
				// linked to row 2 cannot move up.
				btnUp.IsEnabled = (id != 0) && (id - 1 != datas[id].LinkId) && IsAllowItemMove(lv, id, id - 1);
				btnDown.IsEnabled = (lv.Items.Count != id + 1) && (id + 1 != datas[id].LinkId) && IsAllowItemMove(lv, id, id + 1);
			}
		}

		/// <summary>
		/// 设置对宏名操作的功能按钮启用状态
		/// </summary>
		private void SetMacroNameFuntionButtonState()
		{
			// The delete, export and clear buttons follow whether a valid macro is selected; clear
			// also needs at least one row. The insert button also needs text in the parameter box.
			int id = lvMacro.SelectedIndex;
			if (-1 != id && id < DeviceBase.ObscMacroPkg.Count) {
				btnDel.IsEnabled = btnExport.IsEnabled = true;
				btnClear.IsEnabled = DeviceBase.ObscMacroPkg[id].macroData.Count > 0;
			}
			else {
				btnDel.IsEnabled = btnExport.IsEnabled = false;
				btnClear.IsEnabled = false;
			}
			btnInsertEvent.IsEnabled = tbInsertParam.Text.Length != 0 && lvMacro.SelectedIndex >= 0;
		}

		/// <summary>
		/// 设置对宏内容操作的功能按钮启用状态
		/// </summary>
		private void SetMacroDataFuntionButtonState()
		{
			// Only enables Up and Down when a row is selected; lvMacroData_SelectionChanged then
			// narrows them further.
			int index = lvMacroData.SelectedIndex;
			if (-1 == index) {
				btnUp.IsEnabled = false;
				btnDown.IsEnabled = false;
			}
			else {
				btnUp.IsEnabled = true;
				btnDown.IsEnabled = true;
			}
		}

		/// <summary>
		/// Renumbers row IDs to their positions and rebuilds press/release links. Each press of a
		/// BUTTON, KEY_MAKE or KEY_BREAK row waits in _dictKeycode. A later release with the same
		/// Keycode links to the first waiting entry found and removes it. For [A down, delay, A
		/// up], the links become 0 and 2.
		/// </summary>
		private void UpdateMacroData(ListView lv)
		{
			//更新索引号
			int index = 0;

			//清除临时数据
			_dictKeycode.Clear();
			_dictLink.Clear();
			foreach (MacroData item in lv.ItemsSource) {
				if (item.EventId == (int)EventIndex.BUTTON || item.EventId == (int)EventIndex.KEY_BREAK || item.EventId == (int)EventIndex.KEY_MAKE) {
					//如果按下则将当前按键码加入到局部变量
					if (item.Keydown) {
						_dictKeycode.Add(index, item.Keycode);
					}
					//如果放开则检查同键盘 Code 的按下码是否在局部变量，如果有则加入到内容变量中
					else {
						foreach (KeyValuePair<int, int> pair in _dictKeycode)
						{
							if (pair.Value == item.Keycode) {
								_dictLink.Add(index, pair.Key);
								_dictKeycode.Remove(pair.Key);
								break;
							}
						}
					}
				}
				item.ID = index;
				++index;
			}

			//更新每个按键的联动位置
			var itemsSource = lv.ItemsSource as ObservableCollection<MacroData>;
			// Links are written in both directions, so either row of a pair can find the other.
			foreach (KeyValuePair<int, int> pair in _dictLink) {
				itemsSource[pair.Key].LinkId = pair.Value;
				itemsSource[pair.Value].LinkId = pair.Key;
			}
		}

		/// <summary>
		/// If DragOver marked the target as disallowed, nothing happens. Otherwise the
		/// selection-time snapshot becomes the undo state, and links, IDs and button states are
		/// rebuilt before saving.
		/// </summary>
		private void lvMacroData_Drop(object sender, DragEventArgs e)
		{
			if (_dragMgr.DisableDrop) return;
			_macroOperate.MacroRecord(_selectedDatas);
			var lv = sender as ListView;
			UpdateMacroData(lv);
			lvMacroData_SelectionChanged(sender, null);
			SaveMacro();
		}

		/// <summary>
		/// Rows with no partner can always move. A linked row cannot cross its partner. For
		/// example, a press at 5 linked to a release at 8 cannot go to 8 or beyond.
		/// </summary>
		private bool IsAllowItemMove(ListView lv, int srcID, int dstID)
		{
			var dataList = lv.ItemsSource as ObservableCollection<MacroData>;
			int linkId = dataList[srcID].LinkId;
			bool allow = true;
			if (-1 != linkId) {
				//选中项拖动位置在子项之外，子项禁止拖动
				if (linkId < srcID && dstID <= linkId || linkId > srcID && dstID >= linkId) {
					allow = false;
				}
				//选中项拖动位置在子项内部，并且存在不配对的按键，按键禁止拖动
				else {
					// Inside its pair, a press also cannot move to or before the nearest earlier
					// release of the same key. A release cannot move to or after the nearest later
					// press, so pairs of the same key never interleave.
					int correspondID = -1;  //与当前拖动项配对的按键索引位置
					allow = true;
					if (dataList[srcID].Keydown) {
						//如果是按下动作，则从当前拖动项逐个往前扫描，查找配对
						for (int i = srcID - 1; i >= 0; i--) {
							if (dataList[i].Keycode == dataList[srcID].Keycode && !dataList[i].Keydown) {
								correspondID = i;
								break;
							}
						}
						//如果配对的动作比拖动位置还靠后，则禁止拖动
						if (dstID <= correspondID) {
							allow = false;
						}
					}
					else {
						//如果是松开动作，则从当前拖动项逐个往后扫描，查找配对
						int length = dataList.Count;
						correspondID = length;
						for (int i = srcID + 1; i < length; i++) {
							if (dataList[i].Keycode == dataList[srcID].Keycode && dataList[i].Keydown) {
								correspondID = i;
								break;
							}
						}
						//如果配对的动作比拖动位置还靠前，则禁止拖动
						if (dstID >= correspondID) {
							allow = false;
						}
					}
				}
			}
			return allow;
		}

		/// <summary>
		/// 宏内容拖动过程中
		/// </summary>
		private void lvMacroData_DragOver(object sender, DragEventArgs e)
		{
			// Shows whether the hovered row is a valid target: red when IsAllowItemMove rejects
			// it, the row's hover colour when it allows it. Then it scrolls one row further in the
			// direction of travel.
			var lv = sender as ListView;
			var index = lv.SelectedIndex;
			int overIndex = _dragMgr.IndexUnderDragCursor;
			var itemsSource = lv.ItemsSource as ObservableCollection<MacroData>;
			// Below the last row there is no row to check or colour; the manager refuses the drop there.
			if (overIndex < 0) return;
			_dragMgr.DisableDrop = !IsAllowItemMove(lv, index, overIndex);
			if (_dragMgr.DisableDrop)
				itemsSource[overIndex].DragColorString = "#FF0000";
			else
				itemsSource[overIndex].DragColorString = itemsSource[overIndex].HoverColorString;
			//动态滚动ListBox
			if (!_dragMgr.DisableDrop) {
				if (overIndex > _predragIndex) {
					if (lv.Items.Count > overIndex + 1)
						lv.ScrollIntoView(lv.Items[overIndex + 1]);
				}
				else if (0 < overIndex) {
					lv.ScrollIntoView(lv.Items[overIndex - 1]);
				}
				// Only allowed positions update the last hover index, so the direction is judged
				// against the last valid row.
				_predragIndex = overIndex;
			}
		}

		/// <summary>
		/// 创建新宏到项列表
		/// </summary>
		/// <param name="macroInfos">宏项列表类型</param>
		/// <param name="newName">宏名字</param>
		/// <param name="macroPackage">An imported package, or null for an empty one</param>
		private void CreateMacro(ObservableCollection<MacroInfo> macroInfos, string newName = "", MacroPackage macroPackage = null)
		{
			// Without a given name, the first "Macro i" not in use is chosen; for example, with
			// "Macro 1" and "Macro 2" present it gives "Macro 3". A given name is made unique by
			// CheckMacroName; passing the current count as the index means no existing entry is
			// skipped.
			int id = macroInfos.Count;
			string macroName = "";
			if (newName != "") {
				macroName = newName;
				this.CheckMacroName(macroInfos, id, "", ref macroName);
			}
			else {
				//按数量自动创建Macro数量
				bool isSame = false;
				for (int i = 1; ; ++i) {
					macroName = $"Macro {i}";
					foreach (MacroInfo info in macroInfos) {
						if (info.Name.CompareTo(macroName) == 0) {
							isSame = true;
							break;
						}
						else {
							isSame = false;
						}
					}
					if (!isSame) break;
				}
			}
			//自动分配编号
			List<int> usedIds = [];
			foreach (MacroInfo usedId in macroInfos) {
				usedIds.Add(usedId.TheId);
			}
			// The file name and the profile bindings use this id. It is chosen from the ids
			// already in use and stored as a byte.
			byte uid = (byte)Global.AutoAssignId(usedIds);
			//创建macroInfo对象
			MacroInfo info2 = new($"{id + 1}", macroName, id, uid);
			info2.BindingKey = LangLibrary.Language.GetText(LangKey.Unbind);
			info2.ItemKey = LangLibrary.Language.GetText(LangKey.ItemCount);
			//创建macro对象，并保存到固件数据记录
			// An imported package keeps its steps and play settings and takes the new entry's info.
			macroPackage ??= new();
			info2.PlayMode = macroPackage.macroInfo.PlayMode;
			info2.PlayTime = macroPackage.macroInfo.PlayTime;
			info2.ItemCount = macroPackage.macroData.Count;
			macroPackage.macroInfo = info2;
			// The package is added before the info and before the selection change.
			// lvMacro_SelectionChanged then finds DeviceBase.ObscMacroPkg[id] already present when
			// it loads the rows.
			DeviceBase.ObscMacroPkg.Add(macroPackage);
			//保存新增的宏到硬盘
			ExportMacro(macroPackage);
			//将macroInfo对象加到显示列表中
			macroInfos.Add(info2);
			//选择新创建的Macro
			lvMacro.SelectedIndex = id;
		}

		/// <summary>
		/// 从硬盘中的临时目录删除宏文件
		/// </summary>
		/// <param name="theId">硬盘中临时目录中的宏文件名</param>
		public void DeleteMacroFile(int theId)
		{
			//检查此同名文件是否存在
			string tmp = $"{Global.MacroDirectory}\\{theId:D}.{MacroBase.FILE_EXT}";
			if (File.Exists(tmp)) {
				//存在则删除
				File.Delete(tmp);
			}
		}

		/// <summary>
		/// Reads the whole file and lets MacroPackage.ByteToMacroPackage fill the package. Callers
		/// must handle a null result. A missing or locked file throws, because the open is not
		/// inside a try.
		/// </summary>
		public MacroPackage ImportMacro(string fileName)
		{
			MacroPackage macroPackage = null;
			using (FileStream fs = new(fileName, FileMode.Open))
			{
				byte[] arrData = new byte[fs.Length];
				fs.Read(arrData, 0, arrData.Length);
				fs.Close();
				MacroPackage.ByteToMacroPackage(arrData, ref macroPackage, Global.theme);
			}
			return macroPackage;
		}

		/// <summary>
		/// Writes to the working file named by TheId, overwriting any earlier one. Serialization
		/// happens outside the try, so only the write and the change check return false on failure.
		/// Every successful save also refreshes btnSaveToDevice.
		/// </summary>
		public bool ExportMacro(MacroPackage macroPackage)
		{
			bool result = true;
			string file = $"{Global.MacroDirectory}\\{macroPackage.macroInfo.TheId}.{MacroBase.FILE_EXT}";
			byte[] arrData = MacroPackage.MacroPackageToByte(macroPackage, _device.FwType);
			try {
				using (FileStream fsWrite = new(file, FileMode.Create))
				{
					fsWrite.Write(arrData, 0, arrData.Length);
					fsWrite.Close();
				}
				btnSaveToDevice.IsEnabled = !CheckMacroNoChanged();
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Same as the working-file export, but writes to a path the user chose.
		/// </summary>
		public bool ExportMacro(string exportName, MacroPackage macroPackage)
		{
			bool result = true;
			byte[] arrData = MacroPackage.MacroPackageToByte(macroPackage, _device.FwType);
			try {
				using (FileStream fsWrite = new(exportName, FileMode.Create))
				{
					fsWrite.Write(arrData, 0, arrData.Length);
					fsWrite.Close();
				}
				btnSaveToDevice.IsEnabled = !CheckMacroNoChanged();
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// The dialog's default name uses the next free id. The name entered is then passed to
		/// CreateMacro, which makes it unique.
		/// </summary>
		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			var macroInfos = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;
			List<int> usedIds = [];
			foreach (MacroInfo usedId in macroInfos) {
				usedIds.Add(usedId.TheId);
			}
			byte uid = (byte)Global.AutoAssignId(usedIds);
			WndNewMacro dlg = new($"Macro {uid}", LangLibrary.Language.GetText(LangKey.PleaseInputKeyName));
			dlg.ShowInTaskbar = false;
			dlg.Owner = _mainWnd;
			if (dlg.ShowDialog() == true)
			{
				//显示名称并检查重名
				CreateMacro(macroInfos, dlg.Info);
			}
		}

		/// <summary>
		/// TheId is read before removal because the file is named after it. The remaining infos are
		/// renumbered: Index is 1-based text and ID is 0-based. Each package is given the
		/// renumbered info, so the two collections stay aligned by index.
		/// </summary>
		private void btnDel_Click(object sender, RoutedEventArgs e)
		{
			int id = lvMacro.SelectedIndex;
			if (-1 == id) {
				btnDel.IsEnabled = false;
				return;
			}
			var macroInfos = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;
			byte theId = DeviceBase.ObscMacroInfo[id].TheId;
			//删除该宏
			macroInfos.Remove(macroInfos[id]);
			DeviceBase.ObscMacroPkg.Remove(DeviceBase.ObscMacroPkg[id]);
			//更新项索引号
			int i = 0;
			foreach (MacroInfo info in macroInfos) {
				info.Index = $"{i + 1}";
				info.ID = i;
				DeviceBase.ObscMacroPkg[i].macroInfo = info;
				++i;
			}
			//选择下一项或上一项
			if (id != 0 && id >= macroInfos.Count) id--;
			lvMacro.SelectedIndex = id;
			//删除保存的文件
			DeleteMacroFile(theId);
			//更新可编辑宏的设备按键可选项
			foreach (var dev in Global.AllDevices) {
				dev.CheckMacroFunction();
			}
			//根据宏项数重新判断删除和保存按钮的禁用
			if (macroInfos.Count == 0) {
				btnDel.IsEnabled = btnExport.IsEnabled = false;
			}
			btnSaveToDevice.IsEnabled = !CheckMacroNoChanged();
		}

		/// <summary>
		/// An imported file becomes a new macro with a fresh id. Its stored name is made unique by
		/// CreateMacro.
		/// </summary>
		private void btnImport_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new Microsoft.Win32.OpenFileDialog
			{
				RestoreDirectory = true,
				InitialDirectory = Global.AppDirectory,
				DefaultExt = $".{MacroBase.FILE_EXT}",
				Filter = $"Macro File|*.{MacroBase.FILE_EXT}"
			};
			if (dlg.ShowDialog(null) == true) {
				// The file becomes a new macro at the end of the list, as a recorded one does.
				MacroPackage macroPackage = ImportMacro(dlg.FileName);
				if (macroPackage != null) {
					CreateMacro(lvMacro.ItemsSource as ObservableCollection<MacroInfo>, macroPackage.macroInfo.Name, macroPackage);
				}
			}
		}

		/// <summary>
		/// The save dialog defaults to the macro's name. ExportMacro writes the serialized package
		/// to the chosen path.
		/// </summary>
		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
			int id = lvMacro.SelectedIndex;
			if (-1 == id) {
				btnExport.IsEnabled = false;
				return;
			}
			var dlg = new Microsoft.Win32.SaveFileDialog
			{
				Title = "",
				FileName = DeviceBase.ObscMacroInfo[id].Name,
				DefaultExt = $".{MacroBase.FILE_EXT}",
				Filter = $"Macro File|*.{MacroBase.FILE_EXT}",
				InitialDirectory = Global.AppDirectory
			};
			if (dlg.ShowDialog(null) == true) {
				if (!ExportMacro(dlg.FileName, DeviceBase.ObscMacroPkg[id])) {
					LangLibrary.Language.GetText(LangKey.FileOperationError);
				}
				else {
					LangLibrary.Language.GetText(LangKey.DataFileHadBeenSaved);
				}
			}
		}

		/// <summary>
		/// 插入一个或多个宏事件到宏内容，根据插入方式和是否有已选中项进行处理
		/// </summary>
		/// <param name="listView">内容列表视图</param>
		/// <param name="insertMode">插入方式，0=插入到上面，1=插入到下面</param>
		/// <param name="listData">待插入的宏事件列表</param>
		private void InsertMacroItem(ListView listView, int insertMode, List<MacroData> listData)
		{
			int index = listView.SelectedIndex;
			var datas = listView.ItemsSource as ObservableCollection<MacroData>;
			this._macroOperate.MacroRecord(datas);
			if (-1 == index) {  //若无选中项
				//若无事件
				if (datas.Count == 0) {
					foreach (MacroData item in _macroInsert) {
						item.Show = true;
						item.ID = datas.Count;
						datas.Add(item);
					}
					//插入到上面
					if (insertMode == 0)
					{
						index = 0;
					}
					//插入到下面
					else if (1 == insertMode)
					{
						index = datas.Count - 1;
					}
				}
				//若有事件
				else {
					//插入到上面
					if (insertMode == 0)
					{
						// Each new row is appended and then moved to position i, so the block
						// keeps its order at the top. index then points at the first original row.
						int i = 0;
						foreach (MacroData tmp in _macroInsert)
						{
							tmp.Show = true;
							datas.Add(tmp);
							datas.Move(datas.Count - 1, i);
							++i;
						}
						index = i;
					}
					//插入到下面
					else if (1 == insertMode)
					{
						int len = 0;
						foreach (MacroData item in _macroInsert)
						{
							item.Show = true;
							item.ID = datas.Count;
							datas.Add(item);
							++len;
						}
						
						listView.Dispatcher.Invoke(() => {
							listView.ScrollIntoView(listView.Items[datas.Count - 1]);
						});
						// Selects the old last row, which sits just above the appended block.
						index = (datas.Count - 1) - len;
					}
				}
			}
			else {
				//插入到上面
				if (insertMode == 0)
				{
					// If a pair is inserted for the same key as the selected row, the start moves
					// to the row's partner. For example, with [A down, A up], selecting "A up" and
					// inserting an A pair before it gives [new down, new up, A down, A up], so the
					// new pair does not land inside the existing one.
					int sel = index;
					if (_macroInsert.Count == 2)
					{
						if (datas[index].EventId == (int)EventIndex.BUTTON && _macroInsert[0].EventId == (int)EventIndex.BUTTON)
						{
							if (datas[index].Keycode == _macroInsert[0].Keycode)
							{
								sel = datas[index].LinkId;
							}
						}
						else if (datas[index].EventId == (int)EventIndex.KEY_BREAK && _macroInsert[0].EventId == (int)EventIndex.KEY_MAKE && datas[index].Keycode == _macroInsert[0].Keycode)
						{
							sel = datas[index].LinkId;
						}
					}
					foreach (MacroData it in _macroInsert)
					{
						it.Show = true;
						datas.Add(it);
						datas.Move(datas.Count - 1, sel);
						++sel;
					}
					index = sel;
				}
				//插入到下面
				else
				{
					if (index == datas.Count - 1)
					{
						foreach (MacroData it in _macroInsert)
						{
							it.Show = true;
							it.ID = datas.Count;
							datas.Add(it);
						}
						listView.ScrollIntoView(datas[datas.Count - 1]);
					}
					else
					{
						// Inserting after a row of the same key moves the start just past the
						// partner. This keeps the new pair outside the existing one.
						int sel = index + 1;
						if (_macroInsert.Count == 2)
						{
							if (datas[index].EventId == (int)EventIndex.BUTTON && _macroInsert[0].EventId == (int)EventIndex.BUTTON)
							{
								if (datas[index].Keycode == _macroInsert[0].Keycode)
								{
									sel = datas[index].LinkId + 1;
								}
							}
							else if (datas[index].EventId == (int)EventIndex.KEY_MAKE && _macroInsert[0].EventId == (int)EventIndex.KEY_MAKE && datas[index].Keycode == _macroInsert[0].Keycode)
							{
								sel = datas[index].LinkId + 1;
							}
						}
						foreach (MacroData it in _macroInsert)
						{
							it.Show = true;
							datas.Add(it);
							datas.Move(datas.Count - 1, sel);
							++sel;
						}
					}
				}
			}
			//更新列表数据中的动作匹配
			UpdateMacroData(listView);
			listView.SelectedIndex = index;
		}

		/// <summary>
		/// While recording, the record button is disabled, so insert is refused and its button
		/// turned off.
		/// </summary>
		private void btnInsertEvent_Click(object sender, RoutedEventArgs e)
		{
			//录制中禁用插入数据
			if (btnRecord.IsEnabled == false) {
				btnInsertEvent.IsEnabled = false;
				return;
			}
			int macroId = lvMacro.SelectedIndex;
			int mode = cmbbInsertPos.SelectedIndex;
			if (-1 == macroId) {
				return;
			}
			// A delay is built here from the text box, while key and mouse pairs were already
			// placed in _macroInsert by ParseKeyboardData or ParseMouseData. Text that does not
			// parse becomes 10.
			if (_insertEvent.EventType == InsertEventIndex.Delay) {
				_macroInsert.Clear();
				MacroData md = null;
				long delay = 0;
				try {
					delay = (long)Convert.ToDouble(tbInsertParam.Text);
				}
				catch {
					delay = 10;
				}
				// The event size follows the value. For example, 200 gives DELAY_1, 300 gives
				// DELAY_2 and 70000 gives DELAY_3. Above 0xFFFFFF no event is built, and since
				// _macroInsert was cleared nothing is inserted.
				if (delay <= 255) {
					md = new(Global.theme, (int)EventIndex.DELAY_1,
								$"{LangLibrary.Language.GetText(LangKey.Delay)} {LangLibrary.Language.GetText(LangKey.MS)}");
				}
				else if (delay <= 0xFFFF) {
					md = new(Global.theme, (int)EventIndex.DELAY_2,
								$"{LangLibrary.Language.GetText(LangKey.Delay)} {LangLibrary.Language.GetText(LangKey.MS)}");
				}
				else if (delay <= 0xFFFFFF) {
					md = new(Global.theme, (int)EventIndex.DELAY_3,
								$"{LangLibrary.Language.GetText(LangKey.Delay)} {LangLibrary.Language.GetText(LangKey.MS)}");
				}
				if (md != null) {
					md.DelayValue = (float)delay;
					md.DelayVisible = Visibility.Visible;
					md.listDelay.Add(new MacroData.DelayParam((uint)delay));
					_macroInsert.Add(md);
				}
			}
			this.InsertMacroItem(lvMacroData, mode, _macroInsert);
			SaveMacro();
		}

		/// <summary>
		/// 检查宏对象的名字，确保没有重名的
		/// </summary>
		/// <param name="macros">宏列表</param>
		/// <param name="index">要检查的宏对象在数组列表中的位置</param>
		/// <param name="oldName">不做检查的旧名字，如果此名已存在不做任何处理</param>
		/// <param name="newName">检查的新名字，如果重复则会修改此名字再返回</param>
		/// <param name="listKey">重名字的编号列表</param>
		private void CheckMacroName(ObservableCollection<MacroInfo> macros, int index, string oldName, ref string newName, List<int> listKey = null)
		{
			//如果和原来的名字一样则无需进一步检查
			if (oldName.CompareTo(newName) == 0) return;
			int key = 1;
			string resultName = newName;
			//遍历宏列表
			int i = 0;
			foreach (MacroInfo info in macros)
			{
				//跳过要检查的宏对象
				if (i == index) {
					i++;
					continue;
				}
				//和其它宏名字是否重复
				string tmp = info.Name.Trim();
				//如果重复
				if (tmp.CompareTo(newName) == 0)
				{
					//检查名字是否包含类似于 “(65536)” 这样的字符
					MatchCollection mc = Regex.Matches(newName, @"\(.*?\)");
					if (mc.Count > 0)
					{
						string endKey = mc[mc.Count - 1].Value;
						// Keeps only the text inside the last pair of parentheses. If it is not a
						// number, Convert.ToInt32 throws and the catch appends "(key)" instead.
						string num = Regex.Replace(endKey, @"(.*\()(.*)(\).*)", "$2");
						try
						{
							int n = Convert.ToInt32(num);
							if (listKey == null) listKey = new List<int>();
							listKey.Add(n);
							listKey.Sort();
							foreach (int item in listKey)
							{
								while (key == item) key++;
							}
							resultName = newName.Replace(endKey, $"({key})");
						}
						catch
						{
							resultName = $"{newName}({key})";
						}
					}
					else
					{
						resultName = $"{newName}({key})";
						if (listKey == null) listKey = new List<int>();
					}
					CheckMacroName(macros, i, newName, ref resultName, listKey);
				}
				i++;
			}
			newName = resultName;
		}

		///<summary>
		///左键操作列表项上的按钮
		///</summary>
		private void btnMore_Click(object sender, RoutedEventArgs e)
		{
			//当前选中项
			int itemId = Convert.ToInt32((sender as Button).Tag);

			//选中正在操作的宏列表项
			lvMacro.SelectedIndex = itemId;

			#region 设置菜单位置
			Win32.POINT pt;
			Win32.GetCursorPos(out pt);
			Point p = default;
			p.X = (double)(pt.X + 1);
			p.Y = (double)(pt.Y);
			// Cursor pixels are turned into WPF units by scaling by 96 over the screen DPI; the X
			// DPI is used for both axes. For example, at 144 DPI a pixel position of 300 becomes
			// 200.
			float DI = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero).DpiX;
			p.X = p.X * 96 / DI;
			p.Y = p.Y * 96 / DI;
			#endregion

			// The menu keys 0 and 1 are the idMenu values that btnMore_Item_Click checks.
			Dictionary<int, string> tips = new() {
				{ 0, LangLibrary.Language.GetText(LangKey.Rename) },
				{ 1, LangLibrary.Language.GetText(LangKey.Delete) }
			};
			WndContextMenu menu = new(p, tips, 130) {
				ShowInTaskbar = false,
				Owner = _mainWnd,
				ButtonClick = btnMore_Item_Click,
			};
			menu.Show();
		}

		/// <summary>
		/// 当宏名称被修改后，同步修改其对应的按键名称
		/// </summary>
		/// <param name="id">被修改的宏索引号</param>
		/// <param name="newName">修改后的宏名称</param>
		void RenameMacroInProfile(int id, string newName)
		{
			foreach (var dev in Global.AllDevices) {
				for (int pi = 0; pi < dev.ObscProfiles.Count; pi++) {
					//检查入口数值与当前选中的宏编号，如果一致则执行更新
					int cnt = dev.ObscProfiles[pi].ButtonsParam.Count;
					for (int i = 0; i < cnt; i++) {
						if (dev.ObscProfiles[pi].ButtonsParam[i].FunctionId >= 12 &&
							dev.ObscProfiles[pi].ButtonsParam[i].FunctionId <= 15 &&
							dev.ObscProfiles[pi].ButtonsParam[i].Data[0] == DeviceBase.ObscMacroInfo[id].TheId) 
						{
							dev.ObscProfiles[pi].ButtonsParam[i].Name = newName;
							dev.ObscProfileBackup[pi] = dev.Clone<ProfileBase>(dev.ObscProfiles[pi]);
							dev.BackupHarddiskProfile(pi, dev.ObscProfiles[pi]);
						}
					}
					cnt = dev.ObscProfiles[pi].FnButtonsParam.Count;
					for (int i = 0; i < cnt; i++) {
						if (dev.ObscProfiles[pi].FnButtonsParam[i].FunctionId >= 12 &&
							dev.ObscProfiles[pi].FnButtonsParam[i].FunctionId <= 15 &&
							dev.ObscProfiles[pi].FnButtonsParam[i].Data[0] == DeviceBase.ObscMacroInfo[id].TheId) 
						{
							dev.ObscProfiles[pi].FnButtonsParam[i].Name = newName;
							dev.ObscProfileBackup[pi].FnButtonsParam[i].Name = newName;
							dev.ObscProfileBackup[pi] = dev.Clone<ProfileBase>(dev.ObscProfiles[pi]);
							dev.BackupHarddiskProfile(pi, dev.ObscProfiles[pi]);
						}
					}
				}
			}
		}

		///<summary>
		///弹出菜单项的点击事件
		///</summary>
		private void btnMore_Item_Click(object sender, RoutedEventArgs e)
		{
			// The sender's Tag gives the chosen menu entry. The macro it acts on is the one
			// btnMore_Click selected.
			Button button = sender as Button;
			var macroInfos = lvMacro.ItemsSource as ObservableCollection<MacroInfo>;
			int itemId = lvMacro.SelectedIndex;
			int idMenu = Convert.ToInt32(button.Tag);
			//重命名宏项
			if (idMenu == 0) {
				WndNewMacro dlg = new(macroInfos[itemId].Name, LangLibrary.Language.GetText(LangKey.PleaseInputKeyName));
				dlg.ShowInTaskbar = false;
				dlg.Owner = _mainWnd;
				dlg.Closing += Dlg_Closing;
				if (dlg.ShowDialog() == true) {
					//备份动作记录
					string oldName = macroInfos[itemId].Name;
					//检查是否有重复名称
					string tmpName = dlg.Info;
					// The old name is passed as the exempt name, so confirming an unchanged name
					// skips the uniqueness check.
					CheckMacroName(macroInfos, itemId, oldName, ref tmpName);
					macroInfos[itemId].Name = tmpName;
					//修改命令中序列宏信息的名称
					if (itemId < DeviceBase.ObscMacroPkg.Count) {
						DeviceBase.ObscMacroPkg[itemId].macroInfo.Name = tmpName;

						//保存宏到硬盘
						var pkg = DeviceBase.ObscMacroPkg[itemId];
						ExportMacro(pkg);
						this.RenameMacroInProfile(itemId, tmpName);
					}
				}
			}
			//删除宏项
			else if (1 == idMenu) {
				// Delete follows the same steps as btnDel_Click: read TheId, remove, renumber,
				// reselect, delete the file and re-check the devices.
				byte theId = DeviceBase.ObscMacroInfo[itemId].TheId;
				//删除该宏
				macroInfos.Remove(macroInfos[itemId]);
				DeviceBase.ObscMacroPkg.Remove(DeviceBase.ObscMacroPkg[itemId]);
				//更新项索引号
				int i = 0;
				foreach (MacroInfo info in macroInfos) {
					info.Index = $"{i + 1}";
					info.ID = i;
					DeviceBase.ObscMacroPkg[i].macroInfo = info;
					++i;
				}
				if (itemId != 0 && itemId >= macroInfos.Count) itemId--;
				//选择下一项或上一项
				lvMacro.SelectedIndex = itemId;
				//删除保存的文件
				DeleteMacroFile(theId);
				//更新可编辑宏的设备按键可选项
				foreach (var dev in Global.AllDevices) {
					dev.CheckMacroFunction();
				}
				//根据宏项数重新判断删除和保存按钮的禁用
				if (macroInfos.Count == 0)
				{
					btnDel.IsEnabled = btnExport.IsEnabled = false;
				}
				btnSaveToDevice.IsEnabled = !CheckMacroNoChanged();
			}
		}

		/// <summary>
		/// 多窗口弹出对话框关闭后，原来的窗体被本窗体切换掉了，此处将主窗体重新激活
		/// </summary>
		private void Dlg_Closing(object sender, CancelEventArgs e)
		{
			// Reactivates the main window so it comes back to the front once the dialog closes.
			_mainWnd.Activate();
		}

		/// <summary>
		/// 编辑Tb播放延时的文本框位置变动的处理
		/// </summary>
		private void tbDelay_TextInput(object sender, TextCompositionEventArgs e)
		{
			// Enter moves focus to the next control, which commits the value through
			// tbDelay_LostFocus. Other input is accepted only if the text with the character
			// inserted at the caret is a number with at most one dot. For example, "12." is
			// allowed, but a second dot in "1.2" is refused.
			TextBox t = sender as TextBox;
			//如果输入回车则取消当前控件的焦点
			if (e.Text == "\r") {
				t.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));//转移焦点
				return;
			}
			Regex reg = new(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
			e.Handled = !reg.IsMatch(t.Text.Insert(t.SelectionStart, e.Text));
			t.Text = t.Text.Trim();
		}

		/// <summary>
		/// The box's Tag holds its row index. Dropping is disabled while the box has focus and
		/// enabled again when it loses focus.
		/// </summary>
		private void tbDelay_GetFocus(object sender, RoutedEventArgs e)
		{
			TextBox t = sender as TextBox;
			int id = (int)t.Tag;
			lvMacroData.SelectedIndex = id;
			_dragMgr.SetDrop(false);
		}

		/// <summary>
		/// 编辑TB播放延时的文本框失去焦点后的处理
		/// </summary>
		private void tbDelay_LostFocus(object sender, RoutedEventArgs e)
		{
			// Toolbar actions set _isIgnoreLostFucus so that the next lost focus, caused by
			// rebuilding the list, does not commit old text; that one skip also clears the flag. A
			// changed value updates DelayValue, picks the delay size and exports the package
			// directly.
			_dragMgr.SetDrop(true);
			//找出原来的文本框
			TextBox t = sender as TextBox;
			string delay = t.Text;
			//只能输入浮点数和整数数值
			bool isDecimal = Regex.IsMatch(delay, @"^([0-9]{1,}[.][0-9]*)$");
			bool isInteger = Regex.IsMatch(delay, @"^([0-9]{1,})$");
			if (_isIgnoreLostFucus == false && (isDecimal || isInteger)) {
				//找出ListBox行索引
				int id = (int)t.Tag;
				//找出原延时数值
				ObservableCollection<MacroData> datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
				if (datas != null) {
					double dlyValue = Convert.ToDouble(delay);
					if (dlyValue != datas[id].DelayValue)
					{
						datas[id].DelayValue = (float)dlyValue;
						datas[id].listDelay.Clear();
						// The stored parameter is the whole-millisecond part. For example, 300.5
						// shows as 300.5 but is saved as DELAY_2 with 300.
						long value = (long)dlyValue;
						if (value <= 255)
						{
							datas[id].EventId = (int)EventIndex.DELAY_1;
						}
						else if (value <= 0xFFFF)
						{
							datas[id].EventId = (int)EventIndex.DELAY_2;
						}
						else if (value <= 0xFFFFFF)
						{
							datas[id].EventId = (int)EventIndex.DELAY_3;
						}
						datas[id].listDelay.Add(new MacroData.DelayParam((uint)value));
						DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex].macroData = datas.Clone();
						ExportMacro(DeviceBase.ObscMacroPkg[lvMacro.SelectedIndex]);
					}
				}
			}
			else {
				_isIgnoreLostFucus = false;
			}
		}

		/// <summary>
		/// 原始输入设备数据到来响应事件
		/// </summary>
		/// <param name="raw">Raw Input 返回的控制结构</param>
		public IntPtr RawInputDataArrived(RAWINPUT raw)
		{
			//鼠标数据
			if (raw.header.dwType == (int)RIDeviceType.Mouse)
			{
				MOUSE_INPUT_DATA md = default;
				md.LastX = raw.mouse.lLastX;
				md.LastY = raw.mouse.lLastY;
				md.ButtonFlags = raw.mouse.buttonsStr.usButtonFlags;
				ParseMouseData(md);
			}
			//键盘数据
			else if (raw.header.dwType == (int)RIDeviceType.Keyboard)
			{
				//键盘虚拟码矫正
				var flg = raw.keyboard.Flags;
				bool isHotKey = false;
				bool isE0 = (flg & (ushort)RIKeyboardFlags.KeyE0) != 0;
				// The E0 flag and make code are passed so that keys sharing a virtual key can be
				// told apart before the usage id is looked up.
				int vkey = KeysOperator.VirtualKeyCorrection(raw.keyboard.VKey, isE0, raw.keyboard.MakeCode, ref isHotKey, flg);
				//键盘 Virtual key transfer to usage code
				int usageId = 0;
				KeysOperator.ASCallToUsageId((System.Windows.Forms.Keys)vkey, ref usageId, isE0);
				//解析数据
				ParseKeyboardData(vkey, usageId, flg);
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// 解析键盘数据
		/// </summary>
		/// <param name="correctedVKey">虚拟键码</param>
		/// <param name="usageId">GetKeyString可以识别的ID值，此值可能重复，需要经过vkey转换一次 </param>
		/// <param name="flags">RAWKEYBOARD.Flags，抬起还是按下，按键是左还是右，这些动作都在此值</param>
		private void ParseKeyboardData(int correctedVKey, int usageId, ushort flags)
		{
			//过滤无效的虚拟键码
			if (correctedVKey == 0xFF || correctedVKey == 0)
			{
				return;
			}
			//延时录制模式，如果鼠标焦点在自定义键位，并且选择为键盘按键
			if (_insertEvent.EventType == InsertEventIndex.Keyboard && tbInsertParam.IsFocused)
			{
				//只响应按下
				bool isPressed = ((RIKeyboardFlags)flags & RIKeyboardFlags.Up) != RIKeyboardFlags.Up;
				if (isPressed)
				{
					string keyName = $"{KeysOperator.GetKeyString((byte)usageId)}";
					tbInsertParam.Text = $"{keyName}";
					_macroInsert.Clear();
					var mdDown = new MacroData(Global.theme, (int)EventIndex.KEY_MAKE, $"{keyName}")
					{
						Keydown = true,
						Keycode = usageId
					};
					_macroInsert.Add(mdDown);
					//放开事件需要一起记录上来，所以已经此处将放开也记录
					var mdUp = new MacroData(Global.theme, (int)EventIndex.KEY_BREAK, $"{keyName}")
					{
						Keydown = false,
						Keycode = usageId
					};
					_macroInsert.Add(mdUp);
				}
			}
			else if (Global.RecordStateIndex.Start == Global.RecordState)
			{
				MacroData mdDelayEvt = null;
				MacroData mdKbdEvt = null;
				bool isPressed = ((RIKeyboardFlags)flags & RIKeyboardFlags.Up) != RIKeyboardFlags.Up;
				//检测是否为录制快捷键，如果是则停止录制
				if (_hotKeyId == usageId && isPressed)
				{
					btnRecord_PreviewMouseLeftButtonDown(null, null);
					btnRecord_PreviewMouseLeftButtonUp(null, null);
					return;
				}
				//如果是长按事件，则需要判断当前按键是否已经按下，如果已经按下则丢弃本次采集的数据
				if (isPressed)
				{
					//计算此按键的按下或放开数量
					int count = 0;
					foreach (MacroData md in _obscMacroDataRecord)
					{
						if (md.Keycode == usageId)
						{
							if (md.Keydown) ++count;
							else --count;
						}
					}
					if (count != 0) return;

				}
				//计算出当前按键的实时按下时间并加入到宏数据中
				if (_obscMacroDataRecord.Count != 0 && _delayMode.Mode != DelayModeIndex.Rawdata)
				{
					//根据延时设定进行添加延时数据
					if (_delayMode.Mode == DelayModeIndex.Realtime)
					{
						// The real-time delay is the time since the last accepted event.
						// Multi-byte delays are stored high byte first; for example, 1000 ms is
						// written as DELAY_2, 0x03, 0xE8.
						TimerEx.GetTimeCost(_timePre, out int tmpDly);
						if (tmpDly <= 255)
						{
							byte option = (byte)tmpDly;
							_recodingData.Add((byte)EventIndex.DELAY_1);
							_recodingData.Add(option);
							mdDelayEvt = new MacroData(Global.theme, (byte)EventIndex.DELAY_1, $"{(double)tmpDly}毫秒延时");
							mdDelayEvt.listDelay.Add(new MacroData.DelayParam((uint)tmpDly));
						}
						else if (tmpDly <= 0xFFFF)
						{
							int wParam = tmpDly;
							_recodingData.Add((byte)EventIndex.DELAY_2);
							_recodingData.Add((byte)((wParam >> 8) & 0xFF));
							_recodingData.Add((byte)(wParam & 0xFF));
							mdDelayEvt = new MacroData(Global.theme, (byte)EventIndex.DELAY_2, $"{(double)tmpDly}毫秒延时");
							mdDelayEvt.listDelay.Add(new MacroData.DelayParam((uint)tmpDly));
						}
						else if (tmpDly <= 0xFFFFFF)
						{
							int wParam = tmpDly;
							_recodingData.Add((byte)EventIndex.DELAY_3);
							_recodingData.Add((byte)((wParam >> 16) & 255));
							_recodingData.Add((byte)((wParam >> 8) & 255));
							_recodingData.Add((byte)(wParam & 255));
							mdDelayEvt = new MacroData(Global.theme, (byte)EventIndex.DELAY_3, $"{(double)tmpDly}毫秒延时");
							mdDelayEvt.listDelay.Add(new MacroData.DelayParam((uint)tmpDly));
						}
					}
					else if (_delayMode.Mode == DelayModeIndex.Custom)
					{
						long tmpDly = (long)_delayMode.DelayValue;
						if (tmpDly <= 255)
						{
							byte option = (byte)tmpDly;
							_recodingData.Add((byte)EventIndex.DELAY_1);
							_recodingData.Add(option);
							mdDelayEvt = new MacroData(Global.theme, (byte)EventIndex.DELAY_1, $"{(double)tmpDly}毫秒延时");
							mdDelayEvt.listDelay.Add(new MacroData.DelayParam((uint)tmpDly));
						}
						else if (tmpDly <= 0xFFFF)
						{
							_recodingData.Add((byte)EventIndex.DELAY_2);
							_recodingData.Add((byte)((tmpDly >> 8) & 255));
							_recodingData.Add((byte)(tmpDly & 255));
							mdDelayEvt = new MacroData(Global.theme, (byte)EventIndex.DELAY_2, $"{(double)tmpDly}毫秒延时");
							mdDelayEvt.listDelay.Add(new MacroData.DelayParam((uint)tmpDly));
						}
						else if (tmpDly <= 0xFFFFFF)
						{
							_recodingData.Add((byte)EventIndex.DELAY_3);
							_recodingData.Add((byte)((tmpDly >> 16) & 255));
							_recodingData.Add((byte)((tmpDly >> 8) & 255));
							_recodingData.Add((byte)(tmpDly & 255));
							mdDelayEvt = new MacroData(Global.theme, (byte)EventIndex.DELAY_3, $"{(double)tmpDly}毫秒延时");
							mdDelayEvt.listDelay.Add(new MacroData.DelayParam((uint)tmpDly));
						}
					}
					else if (_delayMode.Mode == DelayModeIndex.Random)
					{
						// A random delay stores the minimum and then the maximum, each as two
						// bytes high first. For example, 100–300 ms is 0x00, 0x64, 0x01, 0x2C.
						_recodingData.Add((byte)EventIndex.DELAY_RND);
						_recodingData.Add((byte)((int)_delayMode.RandomMinValue >> 8));
						_recodingData.Add((byte)((int)_delayMode.RandomMinValue & 255));
						_recodingData.Add((byte)((int)_delayMode.RandomMaxValue >> 8));
						_recodingData.Add((byte)((int)_delayMode.RandomMaxValue & 255));
						mdDelayEvt = new MacroData(Global.theme, (byte)EventIndex.DELAY_RND, $"{_delayMode.RandomMinValue} - {_delayMode.RandomMaxValue} 毫秒随机延时");
						mdDelayEvt.listDelay.Add(new MacroData.DelayParam((uint)_delayMode.RandomMinValue, (uint)_delayMode.RandomMaxValue));
					}
				}
				//设置为按下状态
				if (isPressed)
				{
					// A key event is two bytes: the event type, then the usage id truncated to a
					// byte.
					_recodingData.Add((byte)EventIndex.KEY_MAKE);
					_recodingData.Add((byte)usageId);
					string keyName = $"{KeysOperator.GetKeyString((byte)usageId)}";
					mdKbdEvt = new MacroData(Global.theme, (int)EventIndex.KEY_MAKE, $"{keyName}")
					{
						Keydown = true,
						Keycode = usageId
					};
				}
				//设置为抬起状态
				else
				{
					_recodingData.Add((byte)EventIndex.KEY_BREAK);
					_recodingData.Add((byte)usageId);
					string keyName = $"{KeysOperator.GetKeyString((byte)usageId)}";
					mdKbdEvt = new(Global.theme, (int)EventIndex.KEY_BREAK, $"{keyName}")
					{
						Keydown = false,
						Keycode = usageId
					};
				}

				//检查保存的数据大小是否超出固件可编辑宏的大小，如果是则停止录制
				int iValidDataCnt = WsDeviceBase.GetValidActionCount(_obscMacroDataRecord);
				Global.DebugString($"macro item={_obscMacroDataRecord.Count}, item count={iValidDataCnt}");
				if (iValidDataCnt > MAX_MACRO_ITEM)
				{
					this.btnRecord_PreviewMouseLeftButtonDown(null, null);
					this.btnRecord_PreviewMouseLeftButtonUp(null, null);
					new Thread(() => {
						Dispatcher.Invoke(() => {
							DlgMsgBox dlg = new(LangLibrary.Language.GetText(LangKey.MacroItemTooMouch), "", 0);
							dlg.Topmost = true;
							dlg.Owner = _mainWnd;
							dlg.ShowDialog();
						});
					}) { IsBackground = true }.Start();
					return;
				}

				//将新增事件加入到列表中
				if (mdDelayEvt != null)
				{
					_obscMacroDataRecord.Add(mdDelayEvt);
					lvMacroData.ScrollIntoView(mdDelayEvt);
				}
				if (mdKbdEvt != null)
				{
					mdKbdEvt.Show = true;
					_obscMacroDataRecord.Add(mdKbdEvt);
					lvMacroData.ScrollIntoView(mdKbdEvt);
				}
				//记录实时时间
				TimerEx.GetCurrentTime(out _timePre);
			}
		}

		/// <summary>
		/// 解析鼠标数据
		/// </summary>
		/// <param name="data">鼠标原始数据</param>
		private void ParseMouseData(MOUSE_INPUT_DATA data)
		{
			//延时录制模式，如果鼠标焦点在自定义键位，并且选择为鼠标按键
			if (_insertEvent.EventType == InsertEventIndex.Mouse && tbInsertParam.IsMouseOver)
			{
				//只响应按下
				if (data.LastX == 0 && data.LastY == 0)
				{
					// The value 255 means no button was found. If one packet holds several
					// presses, the last match wins. Keycode adds 256 to the button id so mouse
					// buttons do not collide with key usage ids, and KeyState is the button's
					// single bit.
					byte id = 255;
					int state = 0;
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.LeftButtonDown) != 0)
					{
						tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.MouseLeft);
						id = (int)MacroBase.MOUSE_BUTTON.left;
						state = 1 << id;
					}
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.RightButtonDown) != 0)
					{
						tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.MouseRight);
						id = (int)MacroBase.MOUSE_BUTTON.right;
						state = 1 << id;
					}
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.MiddleButtonDown) != 0)
					{
						tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.MouseMiddle);
						id = (int)MacroBase.MOUSE_BUTTON.middle;
						state = 1 << id;
					}
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.Button5Down) != 0)
					{
						tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.MouseNext);
						id = (int)MacroBase.MOUSE_BUTTON.forward;
						state = 1 << id;
					}
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.Button4Down) != 0)
					{
						tbInsertParam.Text = LangLibrary.Language.GetText(LangKey.MouseBack);
						id = (int)MacroBase.MOUSE_BUTTON.backward;
						state = 1 << id;
					}
					if (id < (int)MacroBase.MOUSE_BUTTON.wheel)
					{
						_macroInsert.Clear();
						//创建要插入的动作数据        
						//放开事件需要一起记录上来，所以已经此处将放开也记录
						MacroData evtDown = new(Global.theme, (int)EventIndex.BUTTON
															, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = true,
							Keycode = id + 256,
							KeyState = state
						};
						MacroData evtUp = new(Global.theme, (int)EventIndex.BUTTON
															, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = false,
							Keycode = id + 256,
							KeyState = 0
						};
						_macroInsert.Add(evtDown);
						_macroInsert.Add(evtUp);
					}
				}
			}
			else if (Global.RecordStateIndex.Start == Global.RecordState)
			{
				if (WsDeviceBase.GetValidActionCount(_obscMacroDataRecord) > MAX_MACRO_ITEM)
				{
					// When the limit is reached on a left press, the stop waits 50 ms and runs
					// only if still recording. Other packets stop recording at once and show the
					// message from a background thread if the state is Stop.
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.LeftButtonDown) != 0)
					{
						new Thread(() => {
							//延时一会保证停止后的延时计算不会把此处也计入
							Thread.Sleep(50);
							if (Global.RecordState == Global.RecordStateIndex.Start)
							{
								Dispatcher.Invoke(() => {
									btnRecord_PreviewMouseLeftButtonDown(null, null);
									btnRecord_PreviewMouseLeftButtonUp(null, null);
									DlgMsgBox dlg = new(LangLibrary.Language.GetText(LangKey.MacroItemTooMouch), "", 0);
									dlg.Topmost = true;
									dlg.Owner = _mainWnd;
									dlg.ShowDialog();
								});
							}
						}) { IsBackground = true }.Start();
					}
					else
					{
						this.btnRecord_PreviewMouseLeftButtonDown(null, null);
						this.btnRecord_PreviewMouseLeftButtonUp(null, null);
						new Thread(() => {
							if (Global.RecordState == Global.RecordStateIndex.Stop)
							{
								Dispatcher.Invoke(() => {
									DlgMsgBox dlg = new(LangLibrary.Language.GetText(LangKey.MacroItemTooMouch), "", 0);
									dlg.Topmost = true;
									dlg.Owner = _mainWnd;
									dlg.ShowDialog();
								});
							}
						}) { IsBackground = true }.Start();
					}
					return;
				}

				MacroData mdTime = null, mdMse = null;
				int len = 0;
				int x = data.LastX;
				int y = data.LastY;
				// Only packets with no movement and no wheel flags produce events. Movement and
				// wheel packets add nothing, but they still reset _timePre at the end, so the next
				// delay is measured from the last packet of any kind.
				if (x == 0 && y == 0 && ((RIMouseButtonFlags)data.ButtonFlags & (RIMouseButtonFlags.MouseHorizontalWheel | RIMouseButtonFlags.MouseWheel)) == 0)
				{
					// The first event of a recording only sets the time baseline, so no delay
					// comes before it.
					if (_recodingData.Count == 0)
					{
						TimerEx.GetCurrentTime(out _timePre);
					}
					//计算出当前按键的实时按下时间并加入到宏数据中
					else if (_delayMode.Mode != DelayModeIndex.Rawdata)
					{
						//根据延时设定进行添加延时数据
						if (_delayMode.Mode == DelayModeIndex.Realtime)
						{
							TimerEx.GetTimeCost(_timePre, out len);
							if (len <= 255)
							{
								_recodingData.Add((byte)EventIndex.DELAY_1);
								_recodingData.Add((byte)len);
								mdTime = new MacroData(Global.theme, (int)EventIndex.DELAY_1
																			, $"{(double)len} {LangLibrary.Language.GetText(LangKey.Delay)} {LangLibrary.Language.GetText(LangKey.MS)}");
								mdTime.listDelay.Add(new MacroData.DelayParam((uint)len));
							}
							else if (len <= 0xFFFF)
							{
								_recodingData.Add((byte)EventIndex.DELAY_2);
								_recodingData.Add((byte)(len >> 8));
								_recodingData.Add((byte)len);
								mdTime = new MacroData(Global.theme, (int)EventIndex.DELAY_2
																			, $"{(double)len} {LangLibrary.Language.GetText(LangKey.Delay)} {LangLibrary.Language.GetText(LangKey.MS)}");
								mdTime.listDelay.Add(new MacroData.DelayParam((uint)len));
							}
							else if (len <= 0xFFFFFF)
							{
								_recodingData.Add((byte)EventIndex.DELAY_3);
								_recodingData.Add((byte)((len >> 16) & 255));
								_recodingData.Add((byte)((len >> 8) & 255));
								_recodingData.Add((byte)(len & 255));
								mdTime = new MacroData(Global.theme, (int)EventIndex.DELAY_3
																			, $"{(double)len} {LangLibrary.Language.GetText(LangKey.Delay)} {LangLibrary.Language.GetText(LangKey.MS)}");
								mdTime.listDelay.Add(new MacroData.DelayParam((uint)len));
							}
						}
						else if (_delayMode.Mode == DelayModeIndex.Custom)
						{
							len = (int)_delayMode.DelayValue;
							if (len <= 255)
							{
								_recodingData.Add((byte)EventIndex.DELAY_1);
								_recodingData.Add((byte)len);
								mdTime = new MacroData(Global.theme, (int)EventIndex.DELAY_1
																			, $"{(double)len} {LangLibrary.Language.GetText(LangKey.Delay)} {LangLibrary.Language.GetText(LangKey.MS)}");
								mdTime.listDelay.Add(new MacroData.DelayParam((uint)len));
							}
							else if (len <= 0xFFFF)
							{
								_recodingData.Add((byte)EventIndex.DELAY_2);
								_recodingData.Add((byte)(len >> 8));
								_recodingData.Add((byte)len);
								mdTime = new MacroData(Global.theme, (int)EventIndex.DELAY_2
																			, $"{(double)len} {LangLibrary.Language.GetText(LangKey.Delay)} {LangLibrary.Language.GetText(LangKey.MS)}");
								mdTime.listDelay.Add(new MacroData.DelayParam((uint)len));
							}
							else if (len <= 0xFFFFFF)
							{
								_recodingData.Add((byte)EventIndex.DELAY_3);
								_recodingData.Add((byte)((len >> 16) & 255));
								_recodingData.Add((byte)((len >> 8) & 255));
								_recodingData.Add((byte)(len & 255));
								mdTime = new MacroData(Global.theme, (int)EventIndex.DELAY_3
																			, $"{(double)len} {LangLibrary.Language.GetText(LangKey.Delay)} {LangLibrary.Language.GetText(LangKey.MS)}");
								mdTime.listDelay.Add(new MacroData.DelayParam((uint)len));
							}
						}
						else if (_delayMode.Mode == DelayModeIndex.Random)
						{
							_recodingData.Add((byte)EventIndex.DELAY_RND);
							_recodingData.Add((byte)((int)_delayMode.RandomMinValue >> 8));
							_recodingData.Add((byte)((int)_delayMode.RandomMinValue & 255));
							_recodingData.Add((byte)((int)_delayMode.RandomMaxValue >> 8));
							_recodingData.Add((byte)((int)_delayMode.RandomMaxValue & 255));
							mdTime = new MacroData(Global.theme, (int)EventIndex.DELAY_RND
																			, $"{_delayMode.RandomMinValue} - {_delayMode.RandomMaxValue} {LangLibrary.Language.GetText(LangKey.Delay)} {LangLibrary.Language.GetText(LangKey.Random)}");
							mdTime.listDelay.Add(new MacroData.DelayParam((uint)_delayMode.RandomMinValue, (uint)_delayMode.RandomMaxValue));
						}
					}
					//左键按下
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.LeftButtonDown) != 0)
					{
						// A button event writes BUTTON followed by the whole button mask after the
						// change. For example, pressing left and then right writes the mask with
						// both bits set. _mouseButtonState keeps that mask for the whole
						// recording.
						int id = (int)MacroBase.MOUSE_BUTTON.left;
						_recodingData.Add((byte)EventIndex.BUTTON);
						_mouseButtonState |= 1 << id;
						_recodingData.Add((byte)_mouseButtonState);
						mdMse = new MacroData(Global.theme, (int)EventIndex.BUTTON
																	, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = true,
							Keycode = id + 256,
							KeyState = _mouseButtonState
						};
					}
					//左键抬起
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.LeftButtonUp) != 0)
					{
						int id = (int)MacroBase.MOUSE_BUTTON.left;
						_recodingData.Add((byte)EventIndex.BUTTON);
						_mouseButtonState &= ~(1 << id);
						_recodingData.Add((byte)_mouseButtonState);
						mdMse = new MacroData(Global.theme, (int)EventIndex.BUTTON
																	, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = false,
							Keycode = id + 256,
							KeyState = _mouseButtonState
						};
					}
					//右键按下
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.RightButtonDown) != 0)
					{
						int id = (int)MacroBase.MOUSE_BUTTON.right;
						_recodingData.Add((byte)EventIndex.BUTTON);
						_mouseButtonState |= 1 << id;
						_recodingData.Add((byte)_mouseButtonState);
						mdMse = new MacroData(Global.theme, (int)EventIndex.BUTTON
																	, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = true,
							Keycode = id + 256,
							KeyState = _mouseButtonState
						};
					}
					//右键抬起
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.RightButtonUp) != 0)
					{
						int id = (int)MacroBase.MOUSE_BUTTON.right;
						_recodingData.Add((byte)EventIndex.BUTTON);
						_mouseButtonState &= ~(1 << id);
						_recodingData.Add((byte)_mouseButtonState);
						mdMse = new MacroData(Global.theme, (int)EventIndex.BUTTON
																	, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = false,
							Keycode = id + 256,
							KeyState = _mouseButtonState
						};
					}
					//中键按下
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.MiddleButtonDown) != 0)
					{
						int id = (int)MacroBase.MOUSE_BUTTON.middle;
						_recodingData.Add((byte)EventIndex.BUTTON);
						_mouseButtonState |= 1 << id;
						_recodingData.Add((byte)_mouseButtonState);
						mdMse = new MacroData(Global.theme, (int)EventIndex.BUTTON
																	, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = true,
							Keycode = id + 256,
							KeyState = _mouseButtonState
						};
					}
					//中键抬起
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.MiddleButtonUp) != 0)
					{
						int id = (int)MacroBase.MOUSE_BUTTON.middle;
						_recodingData.Add((byte)EventIndex.BUTTON);
						_mouseButtonState &= ~(1 << id);
						_recodingData.Add((byte)_mouseButtonState);
						mdMse = new MacroData(Global.theme, (int)EventIndex.BUTTON
																	, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = false,
							Keycode = id + 256,
							KeyState = _mouseButtonState
						};
					}
					//前进键按下
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.Button5Down) != 0)
					{
						int id = (int)MacroBase.MOUSE_BUTTON.forward;
						_recodingData.Add((byte)EventIndex.BUTTON);
						_mouseButtonState |= 1 << id;
						_recodingData.Add((byte)_mouseButtonState);
						mdMse = new MacroData(Global.theme, (int)EventIndex.BUTTON
																	, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = true,
							Keycode = id + 256,
							KeyState = _mouseButtonState
						};
					}
					//前进键抬起
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.Button5Up) != 0)
					{
						int id = (int)MacroBase.MOUSE_BUTTON.forward;
						_recodingData.Add((byte)EventIndex.BUTTON);
						_mouseButtonState &= ~(1 << id);
						_recodingData.Add((byte)_mouseButtonState);
						mdMse = new MacroData(Global.theme, (int)EventIndex.BUTTON
																	, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = false,
							Keycode = id + 256,
							KeyState = _mouseButtonState
						};
					}
					//后退键按下
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.Button4Down) != 0)
					{
						int id = (int)MacroBase.MOUSE_BUTTON.backward;
						_recodingData.Add((byte)EventIndex.BUTTON);
						_mouseButtonState |= 1 << id;
						_recodingData.Add((byte)_mouseButtonState);
						mdMse = new MacroData(Global.theme, (int)EventIndex.BUTTON
																	, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = true,
							Keycode = id + 256,
							KeyState = _mouseButtonState
						};
					}
					//后退键抬起
					if (((RIMouseButtonFlags)data.ButtonFlags & RIMouseButtonFlags.Button4Up) != 0)
					{
						int id = (int)MacroBase.MOUSE_BUTTON.backward;
						_recodingData.Add((byte)EventIndex.BUTTON);
						_mouseButtonState &= ~(1 << id);
						_recodingData.Add((byte)_mouseButtonState);
						mdMse = new MacroData(Global.theme, (int)EventIndex.BUTTON
																	, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id])}")
						{
							Keydown = false,
							Keycode = id + 256,
							KeyState = _mouseButtonState
						};
					}
				}
				// If a packet has several button flags, each one writes bytes, but only the last
				// built row is shown.
				if (mdTime != null)
				{
					_obscMacroDataRecord.Add(mdTime);
					lvMacroData.ScrollIntoView(mdTime);
				}
				if (mdMse != null)
				{
					mdMse.Show = true;
					_obscMacroDataRecord.Add(mdMse);
					lvMacroData.ScrollIntoView(mdMse);
				}
				//记录实时时间
				TimerEx.GetCurrentTime(out _timePre);
			}
		}

		///<summary>
		///macro 上移
		///</summary>
		private void btnUp_Click(object sender, RoutedEventArgs e)
		{
			//先获取选中下标
			int id = lvMacroData.SelectedIndex;
			var datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
			this._macroOperate.MacroRecord(datas);
			//进行对datas的排序零时工作
			datas.Move(id, id - 1);
			lvMacroData.SelectedIndex = id - 1;
			//更新列表中的动作匹配
			UpdateMacroData(lvMacroData);
			lvMacroData_SelectionChanged(lvMacroData, null);
			SaveMacro();
		}

		/// <summary>
		/// macro 下移
		/// </summary>
		private void btnDown_Click(object sender, RoutedEventArgs e)
		{
			//先获取选中下标
			int id = lvMacroData.SelectedIndex;
			//进行对datas的排序零时工作
			var datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
			this._macroOperate.MacroRecord(datas);
			datas.Move(id, id + 1);
			lvMacroData.SelectedIndex = id + 1;
			//更新列表中的动作匹配
			UpdateMacroData(lvMacroData);
			lvMacroData_SelectionChanged(lvMacroData, null);
			SaveMacro();
		}

		//重载按键
		private void btnReload_Click(object sender, RoutedEventArgs e)
		{
			// Reload, undo and redo each replace the list with the collection returned by
			// _macroOperate. The flag makes the next delay-box lost focus skip its commit of old
			// text.
			_isIgnoreLostFucus = true;
			var datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
			var tmp = _macroOperate.Reload(datas);
			lvMacroData.ItemsSource = null;
			lvMacroData.ItemsSource = tmp;
			SaveMacro();
		}

		/// <summary>
		/// 撤消（左）
		/// </summary>
		private void btnUndo_Click(object sender, RoutedEventArgs e)
		{
			_isIgnoreLostFucus = true;
			var datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
			var tmp = _macroOperate.Undo(datas);
			lvMacroData.ItemsSource = null;
			lvMacroData.ItemsSource = tmp;
			SaveMacro();
		}

		//重做
		private void btnRedo_Click(object sender, RoutedEventArgs e)
		{
			_isIgnoreLostFucus = true;
			var datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
			var tmp = _macroOperate.Redo(datas);
			lvMacroData.ItemsSource = null;
			lvMacroData.ItemsSource = tmp;
			SaveMacro();
		}

		//复制
		private void btnCopy_Click(object sender, RoutedEventArgs e)
		{
			// The copy goes below the selected row through InsertMacroItem with mode 1. Mouse
			// buttons and keys are copied as a new press/release pair, even if a release row was
			// selected; other events are cloned as they are.
			_isIgnoreLostFucus = true;
			int id = lvMacroData.SelectedIndex;
			if (-1 == id) return;

			//记忆复制前的内容
			var datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
			this._macroOperate.MacroRecord(datas);
			_macroInsert.Clear();
			//复制的数据
			MacroData md = datas[id];
			//如果复制的数据是鼠标按键，需要一个一对动作，把该鼠标按键转换为新的一对动作为目前录制动作类型
			if (md.EventId == (int)EventIndex.BUTTON) {
				// Mouse keycodes are stored with 256 added. Below wheel the value is a
				// button and is copied as a fresh press and release pair. Up to horizontalWheel it
				// is a wheel and is copied as one event.
				byte id2 = (byte)(md.Keycode - 256);
				if (id2 < (int)MacroBase.MOUSE_BUTTON.wheel) {
					MacroData m1 = new(Global.theme, (int)EventIndex.BUTTON
															, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id2])}")
					{
						Keydown = true,
						Keycode = id2 + 256,
						KeyState = 1 << id2
					};
					MacroData m2 = new(Global.theme, (int)EventIndex.BUTTON
															, $"{LangLibrary.Language.GetText(LangKey.MouseOption)} {LangLibrary.Language.GetText(MacroBase.MouseButtonLangKey[id2])}")
					{
						Keydown = false,
						Keycode = id2 + 256,
						KeyState = 0
					};
					_macroInsert.Add(m1);
					_macroInsert.Add(m2);
				}
				//如果复制的数据是滚轮，只需要一个滚轮动作转换为目前录制的动作类型
				else if (id2 <= (int)MacroBase.MOUSE_BUTTON.horizontalWheel) {
					// A wheel copy keeps the original row's name and direction flag as a single
					// WHEEL event.
					MacroData m1 = new(Global.theme, (int)EventIndex.WHEEL, md.Name)
					{
						Keydown = md.Keydown,
						Keycode = id2 + 256
					};
					_macroInsert.Add(m1);
				}
			}
			else if (md.EventId == (int)EventIndex.KEY_MAKE || md.EventId == (int)EventIndex.KEY_BREAK) {
				int keycode = md.Keycode;
				string keyname = $"{KeysOperator.GetKeyString((byte)keycode)}";
				MacroData mdDown = new(Global.theme, (int)EventIndex.KEY_MAKE, keyname)
				{
					Keydown = true,
					Keycode = keycode
				};
				_macroInsert.Add(mdDown);
				//放开事件需要一起记录上来，所以已经此处将放开也记录
				MacroData mdUp = new(Global.theme, (int)EventIndex.KEY_BREAK, keyname)
				{
					Keydown = false,
					Keycode = keycode
				};
				_macroInsert.Add(mdUp);
			}
			else {
				_macroInsert.Add(ObjectOperator.Clone(md));
			}
			//将录制的数据插入到下方
			InsertMacroItem(lvMacroData, 1, _macroInsert);
			SaveMacro();
		}

		//删除
		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			// A linked row is deleted together with its partner. Afterwards, the same index stays
			// selected if it still exists; otherwise numDec rows are stepped back from the end.
			// For example, deleting the pair at 2 and 3 of 4 rows selects 0, and deleting the
			// single last row of 3 selects 1.
			_isIgnoreLostFucus = true;
			int id = lvMacroData.SelectedIndex;
			if (-1 == id) return;
			//记忆复制前的内容
			var datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
			this._macroOperate.MacroRecord(datas);
			//如果存在配对项，一起删除
			int linkId = datas[id].LinkId;
			int numDec = 1;
			if (-1 != linkId) {
				MacroData mdSel = datas[id];
				MacroData mdLink = datas[linkId];
				datas.Remove(mdSel);
				datas.Remove(mdLink);
				numDec = 2;
			}
			//如果只是一项，直接删除
			else {
				datas.Remove(datas[id]);
			}
			//检查配对关系是否一致
			UpdateMacroData(lvMacroData);

			//重新指向索引号
			int i = 0;
			if (id < datas.Count) {
				i = id;
			}
			else {
				i = datas.Count - numDec < 0 ? -1 : datas.Count - numDec;
			}
			lvMacroData.SelectedIndex = i;
			SaveMacro();
		}

		//清除
		private void btnClear_Click(object sender, RoutedEventArgs e)
		{
			// Clearing needs confirmation. It is recorded for undo, so the rows can be brought
			// back with undo before another macro is selected.
			_isIgnoreLostFucus = true;
			int id = lvMacro.SelectedIndex;
			string title = LangLibrary.Language.GetText(LangKey.ClearMacroDatas);
			if (-1 == id) {
				btnClear.IsEnabled = false;
				return;
			}
			MacroInfo info = lvMacro.SelectedItem as MacroInfo;
			DlgMsgBox dlg = new($"{title}", info.Name, 1);
			dlg.ShowInTaskbar = false;
			dlg.Owner = _mainWnd;
			if (dlg.ShowDialog() == true) {
				var datas = lvMacroData.ItemsSource as ObservableCollection<MacroData>;
				this._macroOperate.MacroRecord(datas);
				datas.Clear();
				//检查配对关系是否一致
				UpdateMacroData(lvMacroData);
				//重新指向索引号
				lvMacroData.SelectedIndex = -1;
				SaveMacro();
				btnClear.IsEnabled = false;
			}
		}
		//左键单击复选框
		private void chkbDelayDefalut_Checked(object sender, RoutedEventArgs e)
		{
			// Checking the default-delay box puts the cursor in the delay box with its text
			// selected, ready to type.
			tbDelay.Focus();
			tbDelay.SelectAll();
		}

		//左键单击插入独立事件中的选中状态
		private void chkbInsertEvent_Checked(object sender, RoutedEventArgs e)
		{
			//延时模式
			if (_insertEvent.EventType == InsertEventIndex.Delay) {
				tbInsertParam.Visibility = Visibility.Visible;
				if (!_isFirstLoadPage)
					tbInsertParam.Focus();
				_isFirstLoadPage = false;
				tbInsertParam.SelectAll();
				tbInsertParam.Text = "10";
			}
			//按键和鼠标模式
			else {
				tbInsertParam.Visibility = Visibility.Visible;
				if (!_isFirstLoadPage)
					tbInsertParam.Focus();
				_isFirstLoadPage = false;
				tbInsertParam.SelectAll();
				tbInsertParam.Text = "";
				if (_insertEvent.EventType == InsertEventIndex.Mouse) {
					tbInsertParam.Style = (Style)FindResource("ButtonCaptureTextBoxStyle");
				}
				else {
					tbInsertParam.Style = (Style)FindResource("KeyCaptureTextBoxStyle");
				}
			}
		}

		//文本框获取焦点响应函数
		private void tbInsertParam_GotFocus(object sender, RoutedEventArgs e)
		{
			TextBox t = sender as TextBox;
			// For Keyboard and Mouse the box is read-only, because its text comes from captured
			// input; only Delay allows typing.
			switch (_insertEvent.EventType) {
				//键盘和鼠标，禁用编辑，为了释放数据显示标头
				case InsertEventIndex.Keyboard:
					t.IsReadOnly = true;
					break;
				case InsertEventIndex.Mouse:
					t.IsReadOnly = true;
					break;
				//延时模式，允许编辑
				case InsertEventIndex.Delay:
					t.IsReadOnly = false;
					break;
				default: break;
			}
		}

		//文本框失去焦点响应函数
		private void tbInsertParam_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Insert is enabled only with text, a selected macro and an enabled record button; a delay
		/// must also be non-zero. The input filters allow only digits, so Convert.ToInt32 sees a
		/// number of at most five digits.
		/// </summary>
		private void tbInsertParam_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			TextBox t = sender as TextBox;
			//如果主界面为延时录制模式，则不进入本分支
			if (_insertEvent.EventType != InsertEventIndex.Cursor) {
				bool bEnable = (t.Text.Length != 0 && lvMacro.SelectedIndex >= 0);
				//延时录制模式，必须为大于0的数值
				if (bEnable && _insertEvent.EventType == InsertEventIndex.Delay) {
					bEnable = Convert.ToInt32(t.Text) != 0;
				}
				//插入按钮的有效性和开始录制按钮一致
				btnInsertEvent.IsEnabled = bEnable && btnRecord.IsEnabled;
			}
		}

		/// <summary>
		/// 编辑Tb播放延时的文本框位置变动的处理
		/// </summary>
		private void tbDelay_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Enter checks the delay box and sets it to "10" unless it holds at most five digits,
			// then moves focus. Other input must be one digit, and the text after replacing the
			// selection with it must stay within five digits. For example, typing into "12345" is
			// refused unless part of it is selected.
			TextBox t = sender as TextBox;
			var key = e.Text;
			var dly = t.Text;
			//如果输入回车则取消当前控件的焦点
			if (key == "\r") {
				if (dly != "" && Regex.IsMatch(dly, @"^[0-9]{0,5}$")) {
					double tmp = Math.Round(Double.Parse(dly));
					if (tmp < 0) t.Text = "10";
					if (tmp > MAX_DELAY_TIME) t.Text = $"{MAX_DELAY_TIME}";
				}
				else {
					t.Text = "10";
				}
				chkbDelayDefalut.Focus();//转移焦点
				return;
			}
			//如果是正则表达式检查通过，但是插入后的数据超出范围，则禁止输入
			bool result = Regex.IsMatch(key, @"^[0-9]$");
			if (result) {
				result = Regex.IsMatch(dly.Remove(t.SelectionStart, t.SelectionLength).Insert(t.SelectionStart, key), @"^[0-9]{0,5}$");
			}
			e.Handled = !result;
		}

		/// <summary>
		/// 编辑快捷定义自定义键位时文本框位置变动的处理
		/// </summary>
		private void tbInsertParam_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Same check as the delay box, but Enter acts only in Delay mode. Typed characters are
			// filtered in every mode.
			TextBox t = sender as TextBox;
			var key = e.Text;
			var dly = t.Text;
			//如果输入回车则取消当前控件的焦点
			if (key == "\r") {
				if (_insertEvent.EventType == InsertEventIndex.Delay) {
					if (dly != "" && Regex.IsMatch(dly, @"^[0-9]{0,5}$")) {
						double tmp = Math.Round(double.Parse(dly));
						if (tmp < 0) t.Text = "10";
						if (tmp > MAX_DELAY_TIME) t.Text = MAX_DELAY_TIME.ToString();
					}
					else {
						t.Text = "10";
					}
					chkbInsertDelay.Focus();//转移焦点
				}
			}
			else {
				//如果是正则表达式检查通过，但是插入后的数据超出范围，则禁止输入
				bool result = Regex.IsMatch(key, @"^[0-9]$");
				if (result) {
					result = Regex.IsMatch(dly.Remove(t.SelectionStart, t.SelectionLength).Insert(t.SelectionStart, key), @"^[0-9]{0,5}$");
				}
				e.Handled = !result;
			}
		}

		/// <summary>
		/// Only a successful device save makes the current packages the new snapshot and disables
		/// the button until something changes again.
		/// </summary>
		private void btnSaveToDevice_Click(object sender, RoutedEventArgs e)
		{
			if (_device.SaveMacros()) {
				this.BackupMacro();
				btnSaveToDevice.IsEnabled = false;
			}
		}
	}
}
