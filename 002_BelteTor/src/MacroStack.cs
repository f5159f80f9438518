/*
 * Undo and redo history for the macro item list, kept as stacks of snapshots made with
 * ObjectOperator.Clone. MacroRecord saves the list before an edit. Undo and Redo each push the
 * caller's current list onto the opposite stack and return the popped snapshot, or null when there
 * is none. After each operation, UndoEnable and RedoEnable are recomputed from the stack counts
 * for bound controls.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ToolLibrary;

namespace BelteTor
{
	public class MacroStack : NotificationBase
	{
		private bool _undoEnable;

		private bool _redoEnable;

		public Stack<ObservableCollection<MacroData>> UndoStack = new Stack<ObservableCollection<MacroData>>();

		public Stack<ObservableCollection<MacroData>> RedoStack = new Stack<ObservableCollection<MacroData>>();

		public bool UndoEnable
		{
			get
			{
				return _undoEnable;
			}
			set
			{
				SetValue(ref _undoEnable, value, isNotify: true, "UndoEnable");
			}
		}

		public bool RedoEnable
		{
			get
			{
				return _redoEnable;
			}
			set
			{
				SetValue(ref _redoEnable, value, isNotify: true, "RedoEnable");
			}
		}

		/// <summary>
		/// Rewinds to the oldest snapshot: the current list and every popped snapshot except the
		/// bottom one go onto the redo stack, so Redo can step forward again. E.g. undo A,B,C (C on
		/// top) with current D leaves redo D,C,B (B on top) and returns A; an empty undo stack
		/// returns null.
		/// </summary>
		public ObservableCollection<MacroData> Reload(ObservableCollection<MacroData> macroSource)
		{
			RedoStack.Push(ObjectOperator.Clone(macroSource));
			ObservableCollection<MacroData> undoTemp = null;
			while (UndoStack.Count > 0)
			{
				undoTemp = ObjectOperator.Clone(UndoStack.Pop());
				if (UndoStack.Count > 0)
				{
					RedoStack.Push(ObjectOperator.Clone(undoTemp));
				}
			}
			UndoEnable = UndoStack.Count != 0;
			RedoEnable = RedoStack.Count != 0;
			return undoTemp;
		}

		public ObservableCollection<MacroData> Undo(ObservableCollection<MacroData> macroSource)
		{
			// The current list goes onto the redo stack even when there is nothing to undo, in
			// which case null is returned.
			RedoStack.Push(ObjectOperator.Clone(macroSource));
			ObservableCollection<MacroData> undoTemp = null;
			if (UndoStack.Count != 0)
			{
				undoTemp = ObjectOperator.Clone(UndoStack.Pop());
			}
			UndoEnable = UndoStack.Count != 0;
			RedoEnable = RedoStack.Count != 0;
			return undoTemp;
		}

		public ObservableCollection<MacroData> Redo(ObservableCollection<MacroData> macroSource)
		{
			// Mirror of Undo: the current list is saved for undo, and the latest redo snapshot, or
			// null, is returned.
			UndoStack.Push(ObjectOperator.Clone(macroSource));
			ObservableCollection<MacroData> redoTemp = null;
			if (RedoStack.Count != 0)
			{
				redoTemp = ObjectOperator.Clone(RedoStack.Pop());
			}
			RedoEnable = RedoStack.Count != 0;
			UndoEnable = UndoStack.Count != 0;
			return redoTemp;
		}

		/// <summary>
		/// Records a snapshot before an edit; the redo stack is cleared.
		/// </summary>
		public void MacroRecord(ObservableCollection<MacroData> macroData)
		{
			ObservableCollection<MacroData> macroClone = ObjectOperator.Clone(macroData);
			UndoStack.Push(macroClone);
			RedoStack.Clear();
			UndoEnable = UndoStack.Count != 0;
			RedoEnable = RedoStack.Count != 0;
		}

		public void Clear()
		{
			// Drops all history and sets both flags to false directly, without recounting.
			UndoStack.Clear();
			RedoStack.Clear();
			UndoEnable = false;
			RedoEnable = false;
		}
	}
}
