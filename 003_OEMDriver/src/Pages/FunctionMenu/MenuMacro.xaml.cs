using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelteTor;
using ToolLibrary;

namespace OEMDriver.Pages.FunctionMenu
{
    /// <summary>
    /// Base of the macro menus (MenuMacroJm, MenuMacroTg): lists the saved macros and binds the
    /// chosen one to the selected button through the device. The button's function is
    /// FunctionIndex.MacroType1 to MacroType4, in the order of the run modes from LoopTimes on;
    /// Data[0] is the macro's TheId and, for LoopTimes, Data[1] and Data[2] the count, big-endian.
    /// </summary>
    public class MenuMacro : MenuBase
    {
        public MenuMacro()
        {
            RadioLoop.PropertyChanged += (sender, e) =>
            {
                EnableInput = RadioLoop.Mode == MacroRunIndex.LoopTimes;
                RefreshSaveState();
            };
        }

        /// <summary>
        /// Run-mode selection for the macro.
        /// </summary>
        public MacroRunMode RadioLoop = new MacroRunMode();

        private int _loopTime;
        /// <summary>
        /// Setter always raises the change notification, even when the value is unchanged.
        /// </summary>
        public int LoopTime
        {
            get { return _loopTime; }
            set { this._loopTime = value; this.NotifyPropertyChanged("LoopTime"); RefreshSaveState(); }
        }

        private bool _enableInput = true;
        public bool EnableInput
        {
            get { return _enableInput; }
            set
            {
                _enableInput = value;
                this.NotifyPropertyChanged("EnableInput");
            }
        }

        private string _selectedText;
        public string SelectedText
        {
            get { return _selectedText; }
            set
            {
                // Notification is raised only when the text actually changes.
                if (value != _selectedText)
                {
                    _selectedText = value;
                    this.NotifyPropertyChanged("SelectedText");
                }
            }
        }

        /// <summary>
        /// The saved macros; every device shares them.
        /// </summary>
        public ObservableCollection<MacroInfo> Macros
        {
            get { return DeviceBase.ObscMacroInfo; }
        }

        private MacroInfo _selectedMacro;
        public MacroInfo SelectedMacro
        {
            get { return _selectedMacro; }
            set
            {
                _selectedMacro = value;
                this.NotifyPropertyChanged("SelectedMacro");
                SelectedText = (value != null) ? value.Name : "";
                RefreshSaveState();
            }
        }

        private bool _canSave;
        /// <summary>
        /// A macro with steps and a run mode are chosen, and they differ from the button's
        /// function.
        /// </summary>
        public bool CanSave
        {
            get { return _canSave; }
            set
            {
                _canSave = value;
                this.NotifyPropertyChanged("CanSave");
            }
        }

        private bool _canCancel;
        /// <summary>
        /// A save made here can be undone with Cancel.
        /// </summary>
        public bool CanCancel
        {
            get { return _canCancel; }
            set
            {
                _canCancel = value;
                this.NotifyPropertyChanged("CanCancel");
            }
        }

        /// <summary>
        /// Sets the device, shows the menu's own values and points the run mode buttons at
        /// RadioLoop.
        /// </summary>
        protected void InitMenu(MainWindow mainWindow, DeviceBase device, params FrameworkElement[] runModeButtons)
        {
            InitParam(mainWindow, device);
            this.DataContext = this;
            foreach (FrameworkElement button in runModeButtons)
            {
                button.DataContext = RadioLoop;
            }
        }

        private KeyButtonParamBase CreateMacroParam()
        {
            KeyButtonParamBase param = new KeyButtonParamBase(_currentDevice);
            param.Copy(buttonParamBackup);
            param.IsCustom = true;
            param.Data = new byte[5];
            param.Data[0] = SelectedMacro.TheId;
            if (RadioLoop.Mode == MacroRunIndex.LoopTimes)
            {
                // The count takes two bytes, so it is kept within 1 to 65535.
                int times = Math.Max(1, Math.Min(LoopTime, 0xFFFF));
                param.Data[1] = (byte)(times >> 8);
                param.Data[2] = (byte)times;
            }
            param.FunctionId = (byte)(FunctionIndex.MacroType1 + (RadioLoop.Mode - MacroRunIndex.LoopTimes));
            param.Name = SelectedMacro.Name;
            param.Context = SelectedMacro.Name;
            return param;
        }

        private void RefreshSaveState()
        {
            if (_currentDevice == null || _currentDevice.CurrentButton == null
                || SelectedMacro == null || SelectedMacro.ItemCount == 0 || RadioLoop.Mode == MacroRunIndex.None)
            {
                CanSave = false;
                return;
            }
            CanSave = !CreateMacroParam().CompareFunction(_currentDevice.CurrentButton);
        }

        protected void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!CanSave)
            {
                return;
            }
            KeyButtonParamBase newKeyBP = CreateMacroParam();
            // The backup becomes the button as it is before this save, which Cancel restores.
            this.buttonParamBackup.Copy(this._currentDevice.CurrentButton);
            if (this._currentDevice.SetKeyButtonFunction(newKeyBP, false))
            {
                KeyButtonFunctionChanged?.Invoke(newKeyBP, this.buttonParamBackup);
                CanCancel = true;
            }
            RefreshSaveState();
        }

        protected void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            KeyButtonParamBase newKeyBP = new KeyButtonParamBase(this._currentDevice);
            newKeyBP.Copy(this._currentDevice.CurrentButton);
            if (this._currentDevice.SetKeyButtonFunction(this.buttonParamBackup, false))
            {
                KeyButtonFunctionChanged?.Invoke(this.buttonParamBackup, newKeyBP);
                CanCancel = false;
            }
            RefreshSaveState();
        }

        /// <summary>
        /// The loop count box takes digits only.
        /// </summary>
        protected void tbLoopTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]$");
        }

        /// <summary>
        /// Shows the selected button's macro, run mode and count. A button without a macro
        /// starts from LoopTimes once.
        /// </summary>
        public override void ReLoad()
        {
            KeyButtonParamBase button = this._currentDevice.CurrentButton;
            if (button == null)
            {
                return;
            }
            this.buttonParamBackup = new KeyButtonParamBase(this._currentDevice);
            this.buttonParamBackup.Copy(button);
            CanCancel = false;

            MacroInfo bound = null;
            if (button.FunctionId >= (byte)FunctionIndex.MacroType1 && button.FunctionId <= (byte)FunctionIndex.MacroType4)
            {
                RadioLoop.Mode = MacroRunIndex.LoopTimes + (button.FunctionId - (byte)FunctionIndex.MacroType1);
                LoopTime = (button.FunctionId == (byte)FunctionIndex.MacroType1) ? Math.Max(1, (button.Data[1] << 8) | button.Data[2]) : 1;
                bound = Macros.FirstOrDefault(info => info.TheId == button.Data[0]);
            }
            else
            {
                RadioLoop.Mode = MacroRunIndex.LoopTimes;
                LoopTime = 1;
            }
            SelectedMacro = bound;
        }
    }

}
