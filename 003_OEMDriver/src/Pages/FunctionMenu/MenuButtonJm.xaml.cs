/*
 * Code-behind for a menu page that remaps the current device button to one of five mouse-button
 * functions and, for the left button only, edits turbo settings (interval and click count). ReLoad
 * must run first: it copies the device's current button into buttonParamBackup, which every later
 * comparison and list click works from. A list click sends a new mouse-button function to the
 * device immediately. Turbo edits only enable the Save button by comparing against the backup, and
 * btnSave_Click then writes the turbo bytes and sends them. After each accepted change the backup
 * is copied again from the device's current button.
 */
namespace OEMDriver.Pages.FunctionMenu
{
    using BelteTor;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ToolLibrary;
    using LangLibrary;

    using UiLibrary;

    public partial class MenuButtonJm : MenuButton
    {
        /// <summary>
        /// Holds the turbo values that tbInterval and cmbbClickCount are bound to through their
        /// DataContext (see InitPage), so the controls and these properties stay in step.
        /// </summary>
        private class TurboParam : NotificationBase
        {
            /// <summary>
            /// Interval starts at 20 and Count at 0. ReLoad overwrites both only when the current
            /// button is already a turbo button; otherwise they keep their earlier values.
            /// </summary>
            private byte _interval = 20;
            private byte _count;

            public byte Interval
            {
                get { return _interval; }
                set { SetValue(ref _interval, value); }
            }

            public byte Count
            {
                get { return _count; }
                set { SetValue(ref _count, value); }
            }
        }

        private TurboParam _turboParam = new TurboParam();

        public MenuButtonJm(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();

            InitParam(mainWindow, device);

            InitPage();

            Loaded += MenuButton_Loaded;
            Unloaded += MenuButton_Unloaded;
        }

        /// <summary>
        /// Resgistered after page loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the row chosen by ReLoad each time the page is shown again.
            lvFunctionDetail.SelectedIndex = _selectedId;

            // The mouse event is static and shared across pages, so it is added on load and
            // removed on unload; that keeps a hidden page from reacting to clicks on other list
            // views.
            ListViewItemEventSetter.lvMouseButtonDownUpEvent += LvMouseLeftButtonDownEvent;
            cmbbClickCount.SelectionChanged += CmbbClickCount_SelectionChanged;
        }

        /// <summary>
        /// Unregistered before page unload.
        /// 在界面卸载前取消事件注册。
        /// Unregister the event before the interface is uninstalled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuButton_Unloaded(object sender, RoutedEventArgs e)
        {
            ListViewItemEventSetter.lvMouseButtonDownUpEvent -= LvMouseLeftButtonDownEvent;
            cmbbClickCount.SelectionChanged -= CmbbClickCount_SelectionChanged;
        }


        public void LvMouseLeftButtonDownEvent(object sender, MouseButtonEventArgs e)
        {
            // Reacts only on release, after the ListView has updated SelectedIndex for the click.
            if (e.ButtonState == MouseButtonState.Released)
            {
                if (sender is ListView lv)
                {
                    if (lv == lvFunctionDetail)
                    {
                        int index = lv.SelectedIndex;
                        if (index >= 0)
                        {
                            // Recomputed from the backup, which holds the function currently
                            // applied; clicking the row that is already applied sends nothing but
                            // still refreshes the turbo controls below.
                            _selectedId = CetFunctionSelectedIndex(buttonParamBackup);
                            if (index != _selectedId)
                            {
                                KeyButtonParamBase curKeyPress = new KeyButtonParamBase(_currentDevice);
                                curKeyPress.Copy(buttonParamBackup);
                                KeyButtonParamBase backup = new KeyButtonParamBase(_currentDevice);
                                backup.Copy(_currentDevice.CurrentButton);
                                // A fresh zeroed 5-byte array drops any turbo interval or count,
                                // so switching buttons always sends a plain mouse-button function.
                                curKeyPress.Data = new byte[5];
                                switch ((BUTTON_ITEM)index)
                                {
                                    case BUTTON_ITEM.leftButton:
                                    case BUTTON_ITEM.rightButton:
                                    case BUTTON_ITEM.middleButton:
                                        // Left, right and middle are written as index + 1: for
                                        // example, row 1 (right) gives Data[0] = 2.
                                        curKeyPress.Data[0] = (byte)(index + 1);
                                        curKeyPress.Name = string.Format("{0}", MouseBase.GetMouseButtonString((byte)(index + 1)));
                                        curKeyPress.FunctionId = (byte)FunctionIndex.MouseButton;
                                        break;
                                    case BUTTON_ITEM.forwardButton:
                                        curKeyPress.Data[0] = (byte)ButtonIndex.ForwardL;
                                        curKeyPress.Name = string.Format("{0}", MouseBase.GetMouseButtonString(curKeyPress.Data[0]));
                                        curKeyPress.FunctionId = (byte)FunctionIndex.MouseButton;
                                        break;
                                    case BUTTON_ITEM.backwardButton:
                                        curKeyPress.Data[0] = (byte)ButtonIndex.BackwardL;
                                        curKeyPress.Name = string.Format("{0}", MouseBase.GetMouseButtonString(curKeyPress.Data[0]));
                                        curKeyPress.FunctionId = (byte)FunctionIndex.MouseButton;
                                        break;
                                    default:
                                        break;
                                }
                                // IsCustom is set only when the default profile has an entry for
                                // this button ID; it is true when the function or the data bytes
                                // differ from that default.
                                if (_currentDevice.ProfileDefalut.ButtonsParam.Count > curKeyPress.ID)
                                {
                                    ProfileKeyButtonParam defaultButton = _currentDevice.ProfileDefalut.ButtonsParam[curKeyPress.ID];
                                    curKeyPress.IsCustom = (defaultButton.FunctionId != curKeyPress.FunctionId) || (!DeviceBase.EqualsBytes(defaultButton.Data, curKeyPress.Data));
                                }
                                // Only on success are listeners told of the change and the backup
                                // refreshed; on failure the backup keeps the old function.
                                if (_currentDevice.SetKeyButtonFunction(curKeyPress))
                                {
                                    MenuBase.KeyButtonFunctionChanged(curKeyPress, buttonParamBackup);
                                    buttonParamBackup.Copy(_currentDevice.CurrentButton);
                                }
                            }
                            // The turbo panel appears only for the left button. Its fields are
                            // enabled only if the applied function is already turbo, so checking
                            // the box is needed to turn turbo on.
                            ShowTurboController(index == (int)BUTTON_ITEM.leftButton);
                            bool enableTurbo = (buttonParamBackup.FunctionId == (byte)FunctionIndex.TurboButton);
                            EnableTurboController(enableTurbo);
                        }
                    }
                }
            }
        }

        private void ShowTurboController(bool isVisible)
        {
            gdTurbo.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;

            // Hiding the panel also unchecks the box, so a turbo choice never stays active out of
            // sight.
            if (!isVisible)
            {
                chkbTurbo.IsChecked = false;
                EnableTurboController(false);
            }
        }

        private void EnableTurboController(bool isEnabled)
        {
            tbInterval.IsEnabled = cmbbClickCount.IsEnabled = isEnabled;

        }

        /// <summary>
        /// Data[2] holds the interval's low byte and Data[4] the click count (the same bytes ReLoad
        /// reads and btnSave_Click writes). Save is enabled when either differs from the backup.
        /// </summary>
        private bool CheckEnableSave()
        {
            Global.DebugString($"interval={_turboParam.Interval}, count={_turboParam.Count}");
            return (buttonParamBackup.Data[2] != _turboParam.Interval) || (buttonParamBackup.Data[4] != _turboParam.Count);
        }

        private void EnableSave(bool isEnabled)
        {
            btnSave.IsEnabled = isEnabled;
        }

        private void tbInterval_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            string input = e.Text;
            TextBox tb = sender as TextBox;
            string tbText = tb.Text;
            // Enter is let through only when the current text is 1 to 3 digits.
            if ("\r" == input)
            {
                if (tbText != "" && Regex.IsMatch(tbText, @"^[0-9]{1,3}$"))
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
            else
            {
                bool pre = Regex.IsMatch(input, @"^[0-9]$");
                if (pre)
                {
                    // Builds the text as it would look after the keystroke replaces the selection.
                    // For example, with "12" and the caret at the end, typing 5 gives "125", which
                    // is accepted; a fourth digit is rejected.
                    pre = Regex.IsMatch(tbText.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, input), @"^[0-9]{0,3}$");
                }
                if (pre)
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
            // This runs before the typed character reaches the text box and the binding, so
            // CheckEnableSave still sees the previous Interval value; an accepted digit or Enter
            // is therefore compared using the text as it will read after input.
            bool isEnabled = CheckEnableSave();
            if (!e.Handled)
            {
                byte newInterval;
                string newText = "\r" == input ? tbText : tbText.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, input);
                // The regex accepts values up to 999, but byte.TryParse fails above 255. In that
                // case, for example "300", only a changed click count can enable Save.
                isEnabled = (byte.TryParse(newText, out newInterval) && buttonParamBackup.Data[2] != newInterval) || (buttonParamBackup.Data[4] != _turboParam.Count);
            }
            EnableSave(isEnabled);
        }

        private void CmbbClickCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb)
            {
                // Requiring an open drop-down ignores the programmatic changes from ReLoad (new
                // ItemsSource, SelectedIndex = 0), so only a user's pick can enable Save.
                if (cb.IsDropDownOpen)
                {
                    bool isEnabled = CheckEnableSave();
                    EnableSave(isEnabled);
                }
            }
        }

        private void chkbTurbo_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb)
            {
                // Only a focused check box counts as a user action; the IsChecked assignments in
                // ReLoad and ShowTurboController do not enable Save.
                if (cb.IsFocused)
                {
                    EnableTurboController(cb.IsChecked == true);
                    // If checked and the button is already turbo, Save depends on changed values.
                    // If checked and not yet turbo, Save is always enabled. If unchecked, Save is
                    // enabled only when the button is currently turbo, since turning turbo off is
                    // the change.
                    bool isEnabled = cb.IsChecked == true ? (buttonParamBackup.FunctionId == (byte)FunctionIndex.TurboButton) ? CheckEnableSave() : true : buttonParamBackup.FunctionId == (byte)FunctionIndex.TurboButton;
                    EnableSave(isEnabled);
                }
            }
        }

        // key chart.
        public List<MenuItemDataEx> listDetail
        {
            get { return _listDetail; }
            set
            {
                _listDetail = value;
                NotifyPropertyChanged(nameof(listDetail));
            }
        }
        List<MenuItemDataEx> _listDetail = new List<MenuItemDataEx>();
        /// <summary>
        /// -1 means the applied function matched no row; ListView treats -1 as no selection.
        /// </summary>
        private int _selectedId = -1;

        /// <summary>
        /// List row positions are cast directly to this enum, so the first five members must stay
        /// in the same order as the rows built in InitPage. The later members are only produced by
        /// CetFunctionSelectedIndex.
        /// </summary>
        private enum BUTTON_ITEM
        {
            leftButton,
            rightButton,
            middleButton,
            forwardButton,
            backwardButton,
            doubleClick,
            scrollUp,
            scrollDown,
            scrollLeft,
            scrollRight,
            cursorUp,
            cursorDown,
            cursorLeft,
            cursorRight
        }
        /// <summary>
        /// Each row carries a tag, localized display text and its BUTTON_ITEM value as id.
        /// </summary>
        private void InitPage()
        {
            //Language
            List<MenuItemDataEx> buttonParam = new List<MenuItemDataEx>()
            {
                new MenuItemDataEx("leftbutton", LangLibrary.Language.GetKeyString(LangKey.left_button), (int)BUTTON_ITEM.leftButton),
                new MenuItemDataEx("rightbutton", LangLibrary.Language.GetKeyString(LangKey.right_button), (int)BUTTON_ITEM.rightButton),
                new MenuItemDataEx("middlebutton", LangLibrary.Language.GetKeyString(LangKey.middle_button), (int)BUTTON_ITEM.middleButton),
                new MenuItemDataEx("forward", LangLibrary.Language.GetKeyString(LangKey.forward), (int)BUTTON_ITEM.forwardButton),
                new MenuItemDataEx("backward", LangLibrary.Language.GetKeyString(LangKey.backward), (int)BUTTON_ITEM.backwardButton),
            };
            listDetail = buttonParam;
            lvFunctionDetail.ItemsSource = listDetail;
            tbInterval.DataContext = _turboParam;
            cmbbClickCount.DataContext = _turboParam;
        }

        private void LvFunctionDetail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only MouseButton and TurboButton functions map to a row, by the button code in Data[0];
        /// any other function or unknown code yields -1.
        /// </summary>
        public int CetFunctionSelectedIndex(KeyButtonParamBase param)
        {
            int functionIndex = -1;
            if (param.FunctionId == (byte)FunctionIndex.MouseButton ||
                param.FunctionId == (byte)FunctionIndex.TurboButton)
            {
                ButtonIndex buttonId = (ButtonIndex)param.Data[0];
                switch (buttonId)
                {
                    case ButtonIndex.LeftButton:
                        functionIndex = (int)BUTTON_ITEM.leftButton;
                        break;
                    case ButtonIndex.RightButton:
                        functionIndex = (int)BUTTON_ITEM.rightButton;
                        break;
                    case ButtonIndex.MiddleButton:
                        functionIndex = (int)BUTTON_ITEM.middleButton;
                        break;
                    case ButtonIndex.BackwardL:
                        functionIndex = (int)BUTTON_ITEM.backwardButton;
                        break;
                    case ButtonIndex.ForwardL:
                        functionIndex = (int)BUTTON_ITEM.forwardButton;
                        break;
                    case ButtonIndex.ScrollUp:
                        functionIndex = (int)BUTTON_ITEM.scrollUp;
                        break;
                    case ButtonIndex.ScrollDown:
                        functionIndex = (int)BUTTON_ITEM.scrollDown;
                        break;
                    case ButtonIndex.ScrollLeft:
                        functionIndex = (int)BUTTON_ITEM.scrollLeft;
                        break;
                    case ButtonIndex.ScrollRight:
                        functionIndex = (int)BUTTON_ITEM.scrollRight;
                        break;
                    case ButtonIndex.CursorUp:
                        functionIndex = (int)BUTTON_ITEM.cursorUp;
                        break;
                    case ButtonIndex.CursorDown:
                        functionIndex = (int)BUTTON_ITEM.cursorDown;
                        break;
                    case ButtonIndex.CursorLeft:
                        functionIndex = (int)BUTTON_ITEM.cursorLeft;
                        break;
                    case ButtonIndex.CursorRight:
                        functionIndex = (int)BUTTON_ITEM.cursorRight;
                        break;
                    default:
                        break;
                }
            }
            return functionIndex;
        }
        public override void ReLoad()
        {
            // The first click-count entry is the localized "custom" text, followed by counts 1 to
            // 3.
            ObservableCollection<string> clickCount = new ObservableCollection<string>() { LangLibrary.Language.GetText(LangKey.custom), "1", "2", "3" };
            cmbbClickCount.ItemsSource = clickCount;
            // With no current button, nothing is reset and the page keeps its previous state.
            if (_currentDevice.CurrentButton != null)
            {
                // A separate copy, so later edits to the device's current button do not change
                // this baseline.
                buttonParamBackup = new KeyButtonParamBase(_currentDevice);
                buttonParamBackup.Copy(_currentDevice.CurrentButton);

                if (buttonParamBackup.FunctionId == (byte)FunctionIndex.TurboButton)
                {
                    chkbTurbo.IsChecked = true;
                    _turboParam.Interval = buttonParamBackup.Data[2];
                    _turboParam.Count = buttonParamBackup.Data[4];
                    EnableTurboController(true);
                }
                else
                {
                    // A non-turbo button shows the first ("custom") entry and disabled turbo
                    // fields. _turboParam is left as it was.
                    cmbbClickCount.SelectedIndex = 0;
                    chkbTurbo.IsChecked = false;
                    EnableTurboController(false);
                }
                Global.DebugString($"**** count={_turboParam.Count}");
                _selectedId = CetFunctionSelectedIndex(buttonParamBackup);
                lvFunctionDetail.SelectedIndex = _selectedId;
                // Row 0 is the left button, the only one offering turbo.
                ShowTurboController(_selectedId == 0);
                // Nothing has been edited yet, so Save starts disabled.
                EnableSave(false);
            }
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Resets the box to the stored Interval. Text that never reached the byte property,
            // such as 300, is replaced by the value actually saved.
            tbInterval.Text = _turboParam.Interval.ToString();
            KeyButtonParamBase curKeyPress = new KeyButtonParamBase(_currentDevice);
            // Starts from the device's current button rather than the backup, so the comparison at
            // CompareFunction is against what is really applied.
            curKeyPress.Copy(_currentDevice.CurrentButton);
            if (chkbTurbo.IsChecked == true)
            {
                int tmp = _turboParam.Interval;
                // A plain mouse button is upgraded to a turbo button. Turbo bytes are written only
                // for MouseButton or TurboButton functions.
                if (curKeyPress.FunctionId == (byte)FunctionIndex.MouseButton)
                {
                    curKeyPress.FunctionId = (byte)FunctionIndex.TurboButton;
                }
                if (curKeyPress.FunctionId == (byte)FunctionIndex.TurboButton)
                {
                    // The interval is split high byte first into Data[1] and Data[2]. Because
                    // Interval is a byte, Data[1] is always 0; for example, 20 gives Data[1] = 0
                    // and Data[2] = 20.
                    curKeyPress.Data[1] = (byte)((tmp >> 8) & 0xFF);
                    curKeyPress.Data[2] = (byte)(tmp & 0xFF);
                    curKeyPress.Data[4] = _turboParam.Count;
                }
            }
            else
            {
                // Turning turbo off clears all three turbo bytes and turns a turbo button back
                // into a plain mouse button.
                curKeyPress.Data[1] = curKeyPress.Data[2] = curKeyPress.Data[4] = 0;
                if (curKeyPress.FunctionId == (byte)FunctionIndex.TurboButton)
                {
                    curKeyPress.FunctionId = (byte)FunctionIndex.MouseButton;
                }
            }
            // If nothing differs from the applied function, no command is sent and Save is simply
            // disabled.
            if (_currentDevice.CurrentButton.CompareFunction(curKeyPress))
            {
                btnSave.IsEnabled = false;
                return;
            }
            if (_currentDevice.ProfileDefalut.ButtonsParam.Count > curKeyPress.ID)
            {
                ProfileKeyButtonParam defaultButton = _currentDevice.ProfileDefalut.ButtonsParam[curKeyPress.ID];
                curKeyPress.IsCustom = (defaultButton.FunctionId != curKeyPress.FunctionId) || (!DeviceBase.EqualsBytes(defaultButton.Data, curKeyPress.Data));
            }
            // As with list clicks, listeners are notified and the backup refreshed only when the
            // device accepts the change.
            if (_currentDevice.SetKeyButtonFunction(curKeyPress))
            {
                MenuBase.KeyButtonFunctionChanged(curKeyPress, buttonParamBackup);
                buttonParamBackup.Copy(_currentDevice.CurrentButton);
                btnSave.IsEnabled = false;
            }
        }
    }
}
