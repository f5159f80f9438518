using System.Windows;
using System.Windows.Controls;
using BelteTor;
using ToolLibrary;

namespace OEMDriver.Pages.FunctionMenu
{
    public class MenuMacro : MenuBase
    {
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
            set { this._loopTime = value; this.NotifyPropertyChanged("LoopTime"); }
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
    }

}
