using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BelteTor;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// Base and XAML root of the macro editor pages (PageMacroJm, PageMacroQf, PageMacroTg): the
    /// recording and editing state they share. Each page records and edits in its own device
    /// family's format, so it handles the record button itself.
    /// </summary>
    public abstract class PageMacro : NavigationPage
    {
        public override PageIndex PageId => PageIndex.Macro;

        /// <summary>
        /// Recording stops once the macro holds more steps than this.
        /// </summary>
        protected virtual int MAX_MACRO_ITEM { get { return 70; } }

        /// <summary>
        /// Largest delay in ms that the delay boxes take (five digits).
        /// </summary>
        protected virtual int MAX_DELAY_TIME { get { return 99999; } }

        protected DelayMode _delayMode = new DelayMode();
        protected InsertEvent _insertEvent = new InsertEvent();

        /// <summary>
        /// Undo, redo and reload history of the macro being edited.
        /// </summary>
        protected MacroStack _macroOperate = new MacroStack();
        protected ListViewDragDropManager<MacroData> _dragMgr;

        /// <summary>
        /// Raw bytes of the recording in progress, in the device's macro format.
        /// </summary>
        protected List<byte> _recodingData = new List<byte>();

        /// <summary>
        /// Steps shown while recording.
        /// </summary>
        protected ObservableCollection<MacroData> _obscMacroDataRecord = new ObservableCollection<MacroData>();

        /// <summary>
        /// Steps the macro had when recording started; the recorded ones are appended to them.
        /// </summary>
        protected List<MacroData> _macroDatasBackup = new List<MacroData>();

        /// <summary>
        /// Steps that the insert button adds.
        /// </summary>
        protected List<MacroData> _macroInsert = new List<MacroData>();

        /// <summary>
        /// Steps as they were when a step was selected, recorded for undo when it is dropped.
        /// </summary>
        protected ObservableCollection<MacroData> _selectedDatas;

        /// <summary>
        /// Press/release pairs by position (both directions), and presses still waiting for
        /// their release by position and keycode.
        /// </summary>
        protected Dictionary<int, int> _dictLink = new Dictionary<int, int>();
        protected Dictionary<int, int> _dictKeycode = new Dictionary<int, int>();

        /// <summary>
        /// Mask of the mouse buttons held while recording (MacroKeyState bits).
        /// </summary>
        protected int _mouseButtonState;
        protected int _preMouseButtonState;

        /// <summary>
        /// Time of the last recorded step, from which the real-time delay is measured.
        /// </summary>
        protected long _timePre;

        /// <summary>
        /// Usage id of the key that stops recording.
        /// </summary>
        protected int _hotKeyId;
        protected int _predragIndex;
        protected bool _linkKey;
        protected bool _isFirstLoadPage;
        protected bool _isIgnoreLostFucus;

        public abstract void btnRecord_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e);

        public abstract void btnRecord_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e);

        /// <summary>
        /// When a recording stops with nothing to add, puts the steps backed up at Ready back
        /// into the shown list, which VerifyMacroKeyData cleared.
        /// </summary>
        protected void RestoreMacroDataBackup()
        {
            foreach (var item in _macroDatasBackup)
            {
                _obscMacroDataRecord.Add(item);
            }
        }
    }
}
