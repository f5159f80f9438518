/*
 * Drives a page where the user picks a mouse-style function for the device's current button from a
 * fixed list of 14 rows, and sets an optional turbo rate. A row release in the list builds a new
 * KeyButtonParamBase from the list index and sends it through SetKeyButtonFunction. The turbo
 * checkbox, slider, text box and Save/Cancel buttons then change only the turbo bytes and function
 * id of the current button. buttonParamBackup holds the state to revert to, lastTurboParam holds
 * the last turbo setup so its rate can be reused, and turboPre holds the loaded or saved rate that
 * decides whether Save is enabled. ReLoad must run after the current button changes to resync all
 * of these.
 */
using BelteTor;
using LangLibrary;
using ToolLibrary;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UiLibrary;
using System;

namespace OEMDriver.Pages.FunctionMenu
{
    public partial class MenuButtonTg : MenuButton
    {
        /// <summary>
        /// Last turbo assignment seen or saved. When the same row is picked again on the same key,
        /// its turbo bytes are copied into the new action.
        /// </summary>
        protected KeyButtonParamBase lastTurboParam = new ButtonParam(Global.CurrDevice);
        /// <summary>
        /// Shared with CetFunctionSelectedIndex, which overwrites it on every call, so it only
        /// holds the row index from the most recent lookup.
        /// </summary>
        private int selectedId = -1;
        private List<MenuItemDataEx> _listDetail = new List<MenuItemDataEx>();
        /// <summary>
        /// Set by ReLoad for the four mouse gesture keys. While true, the turbo area stays hidden.
        /// </summary>
        private bool isGustureKey;
        /// <summary>
        /// Set by ReLoad for mouse keys whose KeyId is one of the cursor ids. For those keys, turbo
        /// is offered only while a Wheel or TurboWheel function is assigned.
        /// </summary>
        private bool isWheel;
        /// <summary>
        /// Upper bound for the turbo rate in the slider, the text box and Save. The lower bound is
        /// 1 and is enforced separately in each handler.
        /// </summary>
        private const int maxTurbo = 100;
        /// <summary>
        /// Rate last loaded by SetTurboController or applied by Save. A typed or dragged rate
        /// enables Save only when it differs from this.
        /// </summary>
        private double turboPre;

        /// <summary>
        /// Values match the row indices built in InitPage and the list's SelectedIndex.
        /// CetFunctionSelectedIndex maps device data back onto them, so their order must not change
        /// independently of the list.
        /// </summary>
        private enum BUTTON_ITEM
        {
            leftButton,      // 0
            rightButton,     // 1
            middleButton,    // 2
            forwardButton,   // 3
            backwardButton,  // 4
            doubleClick,     // 5
            scrollUp,        // 6
            scrollDown,      // 7
            scrollLeft,      // 8
            scrollRight,     // 9
            cursorUp,        // 10
            cursorDown,      // 11
            cursorLeft,      // 12
            cursorRight,     // 13
            SnapShot,        // 14
        }
        public MenuButtonTg(MainWindow mainWindow, DeviceBase device)
        {
            // InitializeComponent must run first because InitPage writes to the named controls
            // lvFunctionDetail, chkbTurbo and sliderTurbo.
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();
            // Handlers are attached on Loaded and removed on Unloaded, so they are only active
            // while the page is in the visual tree.
            this.Loaded += MenuButton_Loaded;
            this.Unloaded += MenuButton_Unloaded;
        }

        private void MenuButton_Loaded(object sender, RoutedEventArgs e)
        {
            this.MouseDown += MenuButton_MouseDown;
            lvFunctionDetail.SelectionChanged += LvFunctionDetail_SelectionChanged;
            // The static event is raised for list views anywhere in the program. Subscribing on
            // load pairs with the removal in MenuButton_Unloaded.
            ListViewItemEventSetter.lvMouseButtonDownUpEvent += LvMouseLeftButtonDownEvent;
        }


        private void MenuButton_Unloaded(object sender, RoutedEventArgs e)
        {
            this.MouseDown -= MenuButton_MouseDown;
            lvFunctionDetail.SelectionChanged -= LvFunctionDetail_SelectionChanged;
            // Removing the static subscription stops it from keeping this page referenced and from
            // running the handler after unload.
            ListViewItemEventSetter.lvMouseButtonDownUpEvent -= LvMouseLeftButtonDownEvent;
        }

        public void LvMouseLeftButtonDownEvent(object sender, MouseButtonEventArgs e)
        {
            ListView targetListView = sender as ListView;
            // The static event reports mouse button changes from any ListView, so anything other
            // than this page's detail list is ignored.
            if (targetListView == null) return;

            //only lvFunctionDetail
            if (targetListView != lvFunctionDetail) return;

            // Acts only on the release half of the click, after the list has updated
            // SelectedIndex.
            if (e.ButtonState == MouseButtonState.Released)
            {
                int selIndex = targetListView.SelectedIndex;

                // With no row selected, only the turbo controls are refreshed from the device's
                // current button, and nothing is sent.
                if (-1 == selIndex)
                {
                    SetTurboController(_currentDevice.CurrentButton);
                    return;
                }

                // Picking the row that the backup already maps to sends nothing and just restores
                // the turbo controls for the backup.
                selectedId = CetFunctionSelectedIndex(buttonParamBackup);
                if (selIndex == selectedId)
                {
                    SetTurboController(buttonParamBackup);
                    return;
                }

                // Starts from a copy of the backup so that key identity and other fields carry
                // over. Only Data, the name, IsCustom and FunctionId are rewritten below.
                KeyButtonParamBase action = new KeyButtonParamBase(_currentDevice);
                action.Copy(buttonParamBackup);

                // A copy of the current button, used only for its KeyId in the turbo check.
                KeyButtonParamBase origin = new KeyButtonParamBase(_currentDevice);
                origin.Copy(_currentDevice.CurrentButton);

                // Turbo is kept when the chosen row is the one the last turbo setup maps to and
                // the same key is being edited. Example: the key was TurboButton on the left
                // button, and the user picks row 0 again, so the turbo bytes in Data[1..2] or
                // Data[4] are copied over.
                bool isTurboMode = selIndex == CetFunctionSelectedIndex(lastTurboParam) && origin.KeyId == lastTurboParam.KeyId;
                // Fresh zeroed 5-byte buffer, so no bytes from the previous function leak into the
                // new one.
                action.Data = new byte[5];
                switch ((BUTTON_ITEM)selIndex)
                {
                    case BUTTON_ITEM.leftButton:
                    case BUTTON_ITEM.rightButton:
                    case BUTTON_ITEM.middleButton:
                        // Rows 0 to 2 store row index + 1 as the button value. For example, row 1
                        // stores 2, and CetFunctionSelectedIndex reads that back as rightButton.
                        action.Data[0] = (byte)(selIndex + 1);
                        if (isTurboMode)
                        {
                            action.Data[1] = lastTurboParam.Data[1];
                            action.Data[2] = lastTurboParam.Data[2];
                        }
                        // The assignment is marked custom unless the key is being given its own
                        // button value without turbo.
                        action.IsCustom = (action.KeyId != (selIndex + 1) || isTurboMode);
                        action.Name = string.Format("{0}", MouseBase.GetMouseButtonString(selIndex + 1));
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboButton : (byte)FunctionIndex.MouseButton;
                        break;

                    case BUTTON_ITEM.forwardButton:
                        action.Data[0] = (byte)ButtonIndex.ForwardL;
                        if (isTurboMode)
                        {
                            action.Data[1] = lastTurboParam.Data[1];
                            action.Data[2] = lastTurboParam.Data[2];
                        }
                        action.IsCustom = (action.KeyId != (int)ButtonIndex.ForwardL || isTurboMode);
                        action.Name = string.Format("{0}", MouseBase.GetMouseButtonString((int)ButtonIndex.ForwardL));
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboButton : (byte)FunctionIndex.MouseButton;
                        break;
                    case BUTTON_ITEM.backwardButton:
                        action.Data[0] = (byte)ButtonIndex.BackwardL;
                        if (isTurboMode)
                        {
                            action.Data[1] = lastTurboParam.Data[1];
                            action.Data[2] = lastTurboParam.Data[2];
                        }
                        action.IsCustom = (action.KeyId != (int)ButtonIndex.BackwardL || isTurboMode);
                        action.Name = string.Format("{0}", MouseBase.GetMouseButtonString((int)ButtonIndex.BackwardL));
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboButton : (byte)FunctionIndex.MouseButton;
                        break;

                    // Double click always stores the left button value and is always custom. It
                    // does not take turbo, so isTurboMode is ignored here.
                    case BUTTON_ITEM.doubleClick:
                        action.Data[0] = (byte)ButtonIndex.LeftButton;
                        action.IsCustom = true;
                        action.FunctionId = (byte)FunctionIndex.DoubleClick;
                        break;

                    // Snapshot leaves Data all zero and only sets the function id.
                    case BUTTON_ITEM.SnapShot:
                        action.IsCustom = true;
                        action.FunctionId = (byte)FunctionIndex.SnapShot;
                        break;

                    // Vertical wheel rows store 1 or 255 in Data[0]. These are the same two values
                    // CetFunctionSelectedIndex tests to pick scrollUp or scrollDown.
                    case BUTTON_ITEM.scrollUp:
                        action.Data[0] = 1;
                        if (isTurboMode)
                        {
                            action.Data[1] = lastTurboParam.Data[1];
                            action.Data[2] = lastTurboParam.Data[2];
                        }
                        action.IsCustom = (action.KeyId != (int)ButtonIndex.ScrollUp || isTurboMode);
                        action.Name = string.Format("{0}", MouseBase.GetMouseButtonString((int)ButtonIndex.ScrollUp));
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboWheel : (byte)FunctionIndex.Wheel;
                        break;
                    case BUTTON_ITEM.scrollDown:
                        action.Data[0] = 255;
                        if (isTurboMode)
                        {
                            action.Data[1] = lastTurboParam.Data[1];
                            action.Data[2] = lastTurboParam.Data[2];
                        }
                        action.IsCustom = (action.KeyId != (int)ButtonIndex.ScrollDown || isTurboMode);
                        action.Name = string.Format("{0}", MouseBase.GetMouseButtonString((int)ButtonIndex.ScrollDown));
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboWheel : (byte)FunctionIndex.Wheel;
                        break;
                    // Horizontal rows use the same two Data[0] values with the opposite pairing:
                    // 255 for left, 1 for right.
                    case BUTTON_ITEM.scrollLeft:
                        action.Data[0] = 255;
                        if (isTurboMode)
                        {
                            action.Data[1] = lastTurboParam.Data[1];
                            action.Data[2] = lastTurboParam.Data[2];
                        }
                        action.IsCustom = true;
                        action.Name = string.Format("{0}", MouseBase.GetMouseButtonString((int)ButtonIndex.ScrollLeft));
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboWheel : (byte)FunctionIndex.HorizontalWheel;
                        break;
                    case BUTTON_ITEM.scrollRight:
                        action.Data[0] = 1;
                        if (isTurboMode)
                        {
                            action.Data[1] = lastTurboParam.Data[1];
                            action.Data[2] = lastTurboParam.Data[2];
                        }
                        action.IsCustom = true;
                        action.Name = string.Format("{0}", MouseBase.GetMouseButtonString((int)ButtonIndex.ScrollRight));
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboWheel : (byte)FunctionIndex.HorizontalWheel;
                        break;

                    case BUTTON_ITEM.cursorUp:
                        // The offset is written as two shorts. cursorUp passes (0, -CURSOR_UNIT),
                        // which CetFunctionSelectedIndex reads back from Data[0..1] and Data[2..3]
                        // as x equal to 0 and y negative.
                        ByteFromShort(0, (short)(-1 * CURSOR_UNIT), ref action.Data);
                        if (isTurboMode)
                        {
                            // Cursor turbo keeps its rate in the single byte Data[4], not in
                            // Data[1..2] as buttons and wheels do.
                            action.Data[4] = lastTurboParam.Data[4];
                        }
                        action.IsCustom = true;
                        action.Name = LangLibrary.Language.GetText(LangKey.CursorUp);
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboCursor : (byte)FunctionIndex.Cursor;
                        break;
                    case BUTTON_ITEM.cursorDown:
                        ByteFromShort(0, (short)(CURSOR_UNIT), ref action.Data);
                        if (isTurboMode)
                        {
                            action.Data[4] = lastTurboParam.Data[4];
                        }
                        action.IsCustom = true;
                        action.Name = LangLibrary.Language.GetText(LangKey.CursorDown);
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboCursor : (byte)FunctionIndex.Cursor;
                        break;
                    case BUTTON_ITEM.cursorLeft:
                        ByteFromShort((short)(-1 * CURSOR_UNIT), 0, ref action.Data);
                        if (isTurboMode)
                        {
                            action.Data[4] = lastTurboParam.Data[4];
                        }
                        action.IsCustom = true;
                        action.Name = LangLibrary.Language.GetText(LangKey.CursorLeft);
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboCursor : (byte)FunctionIndex.Cursor;
                        break;
                    case BUTTON_ITEM.cursorRight:
                        ByteFromShort((short)(CURSOR_UNIT), 0, ref action.Data);
                        if (isTurboMode)
                        {
                            action.Data[4] = lastTurboParam.Data[4];
                        }
                        action.IsCustom = true;
                        action.Name = LangLibrary.Language.GetText(LangKey.CursorRight);
                        action.FunctionId = isTurboMode ? (byte)FunctionIndex.TurboCursor : (byte)FunctionIndex.Cursor;
                        break;
                    
                }

                // Every assignment made on a keyboard device is treated as custom, whatever the
                // row.
                if (_currentDevice.DevType == DeviceType.Keyboard)
                {
                    action.IsCustom = true;
                }
                // The turbo controls are updated before the device call, so they show the new
                // function even if SetKeyButtonFunction returns false.
                SetTurboController(action);
                if (_currentDevice.SetKeyButtonFunction(action))
                {
                    KeyButtonFunctionChanged(action, buttonParamBackup);
                    // The backup advances only after a successful write. It copies what the device
                    // now holds, not the locally built action.
                    buttonParamBackup.Copy(_currentDevice.CurrentButton);
                }
            }
        }

        /// <summary>
        /// While turbo is on, a click anywhere on the page commits the text box value into the
        /// slider, the same way Enter does in tbTurbo_PreviewTextInput.
        /// </summary>
        private void MenuButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // IsChecked is a nullable bool, so both unchecked and indeterminate return early.
            if (true != chkbTurbo.IsChecked) return;

            string turbo = tbTurbo.Text;
            if (turbo != "" && Regex.IsMatch(turbo, "^[0-9]{1,3}$"))
            {
                // Only text of one to three digits is parsed here. Anything else falls back to 1.
                double val = Math.Round(double.Parse(turbo));
                if (val < 1)
                {
                    val = 1;
                    tbTurbo.Text = "1";
                }
                // Three digits allow up to 999, so values above maxTurbo are clamped back and the
                // text is rewritten to match.
                if (val > maxTurbo)
                {
                    val = maxTurbo;
                    tbTurbo.Text = maxTurbo.ToString();
                }
                sliderTurbo.Value = val;
                // Save is offered only when the committed rate differs from the loaded or saved
                // one.
                btnSave.IsEnabled = turboPre != val;
            }
            else
            {
                // Empty or non-numeric text resets to the minimum rate of 1.
                tbTurbo.Text = "1";
                sliderTurbo.Value = 1;
                btnSave.IsEnabled = turboPre != 1;
            }
            // Moving focus to the slider takes it off the text box after the value is committed.
            sliderTurbo.Focus();
        }

        /// <summary>
        /// Replacing the list raises a change notification. InitPage also binds the list directly
        /// as the ItemsSource.
        /// </summary>
        public List<MenuItemDataEx> listDetail
        {
            get { return _listDetail; }
            set
            {
                _listDetail = value;
                NotifyPropertyChanged("listDetail");
            }
        }

        /// <summary>
        /// Builds the 14 selectable rows in BUTTON_ITEM order and resets the turbo controls to off
        /// with the slider capped at maxTurbo.
        /// </summary>
        private void InitPage()
        {
            // Each row's third argument is its index and must equal the matching BUTTON_ITEM
            // value. The last argument is !isGustureKey for the four cursor rows and true for all
            // others.
            var detailData = new List<MenuItemDataEx>
            {
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.LeftButton), 0, false, true),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.RightButton), 1, false, true),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.MiddleButton), 2, false, true),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.ForwardButton), 3, false, true),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.BackswardButton), 4, false, true),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.DoubleClick), 5, false, true),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.ScrollUp), 6, false, true),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.ScrollDown), 7, false, true),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.ScrollLeft), 8, false, true),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.ScrollRight), 9, false, true),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.CursorUp), 10, false, !isGustureKey),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.CursorDown), 11, false, !isGustureKey),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.CursorLeft), 12, false, !isGustureKey),
                new MenuItemDataEx("",LangLibrary.Language.GetKeyString(LangKey.CursorRight), 13, false, !isGustureKey),
            };
            listDetail = detailData;
            lvFunctionDetail.ItemsSource = listDetail;
            // Turbo starts unchecked. SetTurboController sets the real state once ReLoad runs.
            chkbTurbo.IsChecked = false;
            sliderTurbo.Maximum = maxTurbo;
        }

        /// <summary>
        /// Shows, hides and fills the turbo area for a given assignment. Plain button, wheel or
        /// cursor functions show it unchecked at a default of 20. Turbo functions show it checked
        /// with the rate decoded from Data. Anything else hides it. It always ends with Save and
        /// Cancel disabled.
        /// </summary>
        private void SetTurboController(KeyButtonParamBase param)
        {
            bool chkVal = false;

            // Keys flagged isWheel only offer turbo while holding a wheel function, and gesture
            // keys never offer it.
            if ((isWheel && (param.FunctionId != (byte)FunctionIndex.Wheel && param.FunctionId != (byte)FunctionIndex.TurboWheel))
                || isGustureKey)
            {
                gdTurbo.Visibility = Visibility.Hidden;
                chkbTurbo.IsChecked = false;
            }
            else if (param.FunctionId == (byte)FunctionIndex.MouseButton || param.FunctionId == (byte)FunctionIndex.Wheel || param.FunctionId == (byte)FunctionIndex.Cursor)
            {
                gdTurbo.Visibility = Visibility.Visible;
                if (true == chkbTurbo.IsChecked)
                {
                    chkbTurbo.IsChecked = false;
                }
                else
                {
                    // The handler is called directly when the checkbox is already unchecked, so
                    // the layout and Save state are still refreshed for this assignment.
                    chkbTurbo_CheckChanged(chkbTurbo, null);
                }

                tbTurbo.Text = string.Format("20");
                sliderTurbo.Value = 20;
            }
            else if (param.FunctionId == (byte)FunctionIndex.TurboButton || param.FunctionId == (byte)FunctionIndex.TurboWheel || param.FunctionId == (byte)FunctionIndex.TurboCursor)
            {
                gdTurbo.Visibility = Visibility.Visible;
                if (false == chkbTurbo.IsChecked)
                {
                    chkbTurbo.IsChecked = true;
                }
                else
                {
                    // Same as the plain branch: when the box is already checked, the handler is
                    // run directly to refresh the layout.
                    chkbTurbo_CheckChanged(chkbTurbo, null);
                }
                if (param.FunctionId == (byte)FunctionIndex.TurboCursor)
                {
                    // Cursor turbo decodes its rate from the single byte. For example, a byte of
                    // 50 gives round(1000/50) = 20, and a byte of 255 gives round(3.92) = 4.
                    turboPre = Math.Round(1000.0 / param.Data[4]);
                }
                else
                {
                    // Button and wheel turbo read a big-endian 16-bit value from Data[1] and
                    // Data[2]. For example, 0x00 and 0x32 give 50, and 1000/50 gives a rate of 20.
                    turboPre = Math.Round(1000.0 / (param.Data[1] << 8 | param.Data[2]));
                }

                tbTurbo.Text = string.Format("{0}", turboPre);
                sliderTurbo.Value = Math.Round(turboPre);
            }
            else
            {
                gdTurbo.Visibility = Visibility.Hidden;
                chkbTurbo.IsChecked = false;
                tbTurbo.Text = string.Format("20");
                sliderTurbo.Value = 20;
            }

            // Switching assignment leaves nothing to revert or save until the user edits the rate.
            btnCancel.IsEnabled = false;
            btnSave.IsEnabled = chkVal;
        }

        private void LvFunctionDetail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Applies the checkbox and rate to the current button's function. Turbo on converts
        /// MouseButton, Cursor or Wheel into their turbo forms and encodes the rate. Turbo off
        /// strips the rate and converts back. The device call is skipped when the result matches
        /// what the button already has.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var action = new KeyButtonParamBase(_currentDevice);
            action.Copy(_currentDevice.CurrentButton);
            // The backup is taken from the device before changing anything, so Cancel restores
            // exactly the pre-save state.
            buttonParamBackup.Copy(_currentDevice.CurrentButton);

            bool isTurboMode = chkbTurbo.IsChecked == true;

            if (isTurboMode)
            {
                double val;
                // If parsing fails, val stays 0 and is clamped up to 1 below.
                double.TryParse(tbTurbo.Text, out val);
                if (val > maxTurbo)
                {
                    val = maxTurbo;
                    tbTurbo.Text = maxTurbo.ToString();
                }
                else if (val < 1)
                {
                    val = 1;
                    tbTurbo.Text = "1";
                }
                sliderTurbo.Value = Math.Round(val);
                turboPre = val;

                // The stored value is 1000 divided by the rate, truncated. For example, a rate of
                // 20 gives 50, a rate of 3 gives 333, and a rate of 100 gives 10.
                int newHz = (int)(1000 / val);
                if (action.FunctionId == (byte)FunctionIndex.MouseButton)
                {
                    action.FunctionId = (byte)FunctionIndex.TurboButton;
                }
                else if (action.FunctionId == (byte)FunctionIndex.Cursor)
                {
                    action.FunctionId = (byte)FunctionIndex.TurboCursor;
                }
                else if (action.FunctionId == (byte)FunctionIndex.Wheel)
                {
                    action.FunctionId = (byte)FunctionIndex.TurboWheel;
                }

                // Any function other than the three turbo kinds gets its id and data unchanged
                // even in turbo mode. The comparison below then usually finds no change.
                if (action.FunctionId == (byte)FunctionIndex.TurboCursor)
                {
                    // One byte holds at most 255. For a cursor, rates of 3 and below all store
                    // 255, which SetTurboController shows as 4.
                    action.Data[4] = (byte)((newHz > 255) ? 255 : newHz);
                }
                else if (action.FunctionId == (byte)FunctionIndex.TurboButton || action.FunctionId == (byte)FunctionIndex.TurboWheel)
                {
                    // Written high byte first. This is the same order SetTurboController reads
                    // back, so 333 becomes 0x01 and 0x4D.
                    action.Data[1] = (byte)((newHz & 0xff00) >> 8);
                    action.Data[2] = (byte)(newHz & 0x00ff);
                }
            }
            else
            {
                // Turning turbo off clears the rate bytes used by each function kind and returns a
                // turbo id to its plain form.
                if (action.FunctionId == (byte)FunctionIndex.TurboCursor)
                {
                    action.Data[4] = (byte)0;
                    action.FunctionId = (byte)FunctionIndex.Cursor;
                }
                else
                {
                    // For non-cursor functions, Data[1..2] are cleared even when the id was not a
                    // turbo id.
                    action.Data[1] = 0;
                    action.Data[2] = 0;
                    if (action.FunctionId == (byte)FunctionIndex.TurboButton)
                    {
                        action.FunctionId = (byte)FunctionIndex.MouseButton;
                    }
                    else if (action.FunctionId == (byte)FunctionIndex.TurboWheel)
                    {
                        action.FunctionId = (byte)FunctionIndex.Wheel;
                    }
                }

            }


            // Nothing is sent when the result matches the device's current function, and Save is
            // disabled.
            if (_currentDevice.CurrentButton.CompareFunction(action))
            {
                btnSave.IsEnabled = false;
                return;
            }

            // A turbo save becomes the template reused by the list handler. Turning turbo off
            // clears its function id instead.
            if (isTurboMode)
            {
                lastTurboParam.Copy(action);
            }
            else
            {
                lastTurboParam.FunctionId = 0;
            }
            // Only a successful write reports the change with the pre-save backup as the previous
            // state, and arms Cancel.
            if (_currentDevice.SetKeyButtonFunction(action))
            {
                KeyButtonFunctionChanged(action, buttonParamBackup);
                btnSave.IsEnabled = false;
                btnCancel.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reverts the device to buttonParamBackup and reports the change with the pre-revert state
        /// as the old value.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            KeyButtonParamBase origin = new KeyButtonParamBase(_currentDevice);
            origin.Copy(_currentDevice.CurrentButton);

            if (_currentDevice.SetKeyButtonFunction(buttonParamBackup))
            {
                KeyButtonFunctionChanged(buttonParamBackup, origin);
                // Save is re-enabled so the reverted edit can be applied again. Cancel is disabled
                // because there is nothing more to revert.
                btnSave.IsEnabled = true;
                btnCancel.IsEnabled = false;
                // SetTurboController runs last, so it disables both Save and Cancel.
                SetTurboController(buttonParamBackup);
            }
        }

        /// <summary>
        /// Dragging the slider copies its rounded value into the text box. Save is enabled here
        /// without comparing against turboPre.
        /// </summary>
        private void sliderTurbo_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            tbTurbo.Text = Math.Round(sliderTurbo.Value).ToString();
            btnSave.IsEnabled = true;
        }

        /// <summary>
        /// Enter commits the typed rate. Any other input is filtered so the text stays at most
        /// three digits.
        /// </summary>
        private void tbTurbo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string input = e.Text;
            TextBox tb = sender as TextBox;
            string turbo = tb.Text;

            if (input == "\r")
            {
                // Same parse, clamp and Save rule as MenuButton_MouseDown.
                if (turbo != "" && Regex.IsMatch(turbo, "^[0-9]{1,3}$"))
                {
                    double val = Math.Round(double.Parse(turbo));
                    if (val < 1)
                    {
                        tbTurbo.Text = "1";
                        val = 1;
                    }
                    if (val > maxTurbo)
                    {
                        tbTurbo.Text = maxTurbo.ToString();
                        val = maxTurbo;
                    }
                    sliderTurbo.Value = val;
                    btnSave.IsEnabled = val != turboPre;
                }
                else
                {
                    tbTurbo.Text = "1";
                    sliderTurbo.Value = 1;
                    btnSave.IsEnabled = 1 != turboPre;
                }
                sliderTurbo.Focus();

            }
            else
            {
                // Input is rejected unless it is a single digit and the text after replacing the
                // selection would still be at most three digits. For example, "12" with the caret
                // at the end accepts "3" to make "123", but would reject a fourth digit.
                e.Handled = !(Regex.IsMatch(input, "^[0-9]$") && Regex.IsMatch(turbo.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, input), "^[0-9]{0,3}$"));
            }

        }

        /// <summary>
        /// Keeps the layout and Save in step with the checkbox. Save is enabled only when the
        /// checked state differs from whether the current function is already turbo.
        /// </summary>
        private void chkbTurbo_CheckChanged(object sender, RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            if ((bool)ck.IsChecked == true)
            {
                // Showing the rate panel moves the button row down from row 1 to row 2 of the
                // grid.
                gdTurboParam.Visibility = Visibility.Visible;
                Grid.SetRow(gdButton, 2);
                // Checked with a non-turbo function on the device means a change is pending, so
                // Save is enabled.
                btnSave.IsEnabled = _currentDevice.CurrentButton.FunctionId != (byte)FunctionIndex.TurboButton && _currentDevice.CurrentButton.FunctionId != (byte)FunctionIndex.TurboWheel && _currentDevice.CurrentButton.FunctionId != (byte)FunctionIndex.TurboCursor;

            }
            else
            {
                gdTurboParam.Visibility = Visibility.Hidden;
                Grid.SetRow(gdButton, 1);
                // Unchecked with a function that is not plain MouseButton, Wheel or Cursor, such
                // as a turbo one, means turning turbo off is pending.
                btnSave.IsEnabled = _currentDevice.CurrentButton.FunctionId != (byte)FunctionIndex.MouseButton && _currentDevice.CurrentButton.FunctionId != (byte)FunctionIndex.Wheel && _currentDevice.CurrentButton.FunctionId != (byte)FunctionIndex.Cursor;
            }
            btnTip.Visibility = (bool)ck.IsChecked ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Maps a stored assignment back to its BUTTON_ITEM row index, or -1 when nothing matches.
        /// It also writes the result into the selectedId field.
        /// </summary>
        public int CetFunctionSelectedIndex(KeyButtonParamBase param)
        {
            selectedId = -1;
            // Button functions are matched on the button value in Data[0]. Values not listed leave
            // -1.
            if (param.FunctionId == (byte)FunctionIndex.MouseButton || param.FunctionId == (byte)FunctionIndex.TurboButton)
            {
                switch ((ButtonIndex)param.Data[0])
                {
                    case ButtonIndex.LeftButton:
                        selectedId = (int)MenuButtonTg.BUTTON_ITEM.leftButton;
                        break;
                    case ButtonIndex.RightButton:
                        selectedId = (int)MenuButtonTg.BUTTON_ITEM.rightButton;
                        break;
                    case ButtonIndex.MiddleButton:
                        selectedId = (int)MenuButtonTg.BUTTON_ITEM.middleButton;
                        break;
                    case ButtonIndex.ForwardL:
                        selectedId = (int)MenuButtonTg.BUTTON_ITEM.forwardButton;
                        break;
                    case ButtonIndex.BackwardL:
                        selectedId = (int)MenuButtonTg.BUTTON_ITEM.backwardButton;
                        break;
                    case ButtonIndex.ScrollUp:
                        selectedId = (int)MenuButtonTg.BUTTON_ITEM.scrollUp;
                        break;
                    case ButtonIndex.ScrollDown:
                        selectedId = (int)MenuButtonTg.BUTTON_ITEM.scrollDown;
                        break;
                    case ButtonIndex.ScrollLeft:
                        selectedId = (int)MenuButtonTg.BUTTON_ITEM.scrollLeft;
                        break;
                    case ButtonIndex.ScrollRight:
                        selectedId = (int)MenuButtonTg.BUTTON_ITEM.scrollRight;
                        break;

                    default: break;
                }
            }
            // This chain runs after the button switch. Because it only matches other function ids,
            // a button match is not overwritten.
            if (param.FunctionId == (byte)FunctionIndex.DoubleClick)
            {
                selectedId = (int)MenuButtonTg.BUTTON_ITEM.doubleClick;
            }
            else if (param.FunctionId == (byte)FunctionIndex.Wheel || param.FunctionId == (byte)FunctionIndex.TurboWheel)
            {
                // Vertical wheel values are the same 1 and 255 that the list handler writes for
                // scrollUp and scrollDown.
                if (param.Data[0] == 1)
                {
                    selectedId = (int)MenuButtonTg.BUTTON_ITEM.scrollUp;
                }
                else if (param.Data[0] == 255)
                {
                    selectedId = (int)MenuButtonTg.BUTTON_ITEM.scrollDown;
                }
            }
            else if (param.FunctionId == (byte)FunctionIndex.HorizontalWheel || param.FunctionId == (byte)FunctionIndex.TurboWheel)
            {
                if (param.Data[0] == 255)
                {
                    selectedId = (int)MenuButtonTg.BUTTON_ITEM.scrollLeft;
                }
                else if (param.Data[0] == 1)
                {
                    selectedId = (int)MenuButtonTg.BUTTON_ITEM.scrollRight;
                }
            }
            else if (param.FunctionId == (byte)FunctionIndex.Cursor || param.FunctionId == (byte)FunctionIndex.TurboCursor)
            {
                // Cursor offsets are read as two shorts from byte pairs. The sign on the non-zero
                // axis picks the direction, and diagonal or all-zero offsets match no row.
                int x = ByteToShort(param.Data[0], param.Data[1]);
                int y = ByteToShort(param.Data[2], param.Data[3]);

                if (x == 0 && y < 0)
                {
                    selectedId = (int)MenuButtonTg.BUTTON_ITEM.cursorUp;
                }
                else if (x == 0 && y > 0)
                {
                    selectedId = (int)MenuButtonTg.BUTTON_ITEM.cursorDown;
                }
                else if (x < 0 && y == 0)
                {
                    selectedId = (int)MenuButtonTg.BUTTON_ITEM.cursorLeft;
                }
                else if (x > 0 && y == 0)
                {
                    selectedId = (int)MenuButtonTg.BUTTON_ITEM.cursorRight;
                }
            }
            else if (param.FunctionId == (byte)FunctionIndex.SnapShot)
            {
                selectedId = (int)MenuButtonTg.BUTTON_ITEM.SnapShot;
            }
            return selectedId;
        }

        /// <summary>
        /// Resyncs the page with the device's current button: it refreshes the backup, the turbo
        /// template, the row selection, the key-type flags and the turbo controls. Nothing happens
        /// when there is no current button.
        /// </summary>
        public override void ReLoad()
        {
            if (null != _currentDevice.CurrentButton)
            {
                buttonParamBackup = new KeyButtonParamBase(_currentDevice);
                buttonParamBackup.Copy(_currentDevice.CurrentButton);

                // Only button and wheel turbo refresh the turbo template here. Cursor turbo leaves
                // lastTurboParam as it was.
                if (buttonParamBackup.FunctionId == (byte)FunctionIndex.TurboButton || buttonParamBackup.FunctionId == (byte)FunctionIndex.TurboWheel)
                {
                    lastTurboParam = new KeyButtonParamBase(_currentDevice);
                    lastTurboParam.Copy(buttonParamBackup);
                }

                selectedId = CetFunctionSelectedIndex(buttonParamBackup);
                // Wheel and gesture restrictions only apply to mouse devices. All other device
                // types clear both flags.
                if (_currentDevice.DevType == DeviceType.Mouse)
                {
                    isWheel = (_currentDevice.CurrentButton.KeyId == (int)ButtonIndex.CursorLeft || _currentDevice.CurrentButton.KeyId == (int)ButtonIndex.CursorRight || _currentDevice.CurrentButton.KeyId == (int)ButtonIndex.CursorUp || _currentDevice.CurrentButton.KeyId == (int)ButtonIndex.CursorDown);
                    isGustureKey = _currentDevice.CurrentButton.KeyId == (int)ButtonIndex.TwoFingerPinchOut || _currentDevice.CurrentButton.KeyId == (int)ButtonIndex.TwoFingerPinchIn || _currentDevice.CurrentButton.KeyId == (int)ButtonIndex.FourFingerSwipeUp || _currentDevice.CurrentButton.KeyId == (int)ButtonIndex.FourFingerSwipeDown;
                }
                else
                {
                    isWheel = isGustureKey = false;
                }

                // Setting SelectedIndex to -1 clears the list selection when the current function
                // matches no row.
                lvFunctionDetail.SelectedIndex = selectedId;
                // Runs after isWheel and isGustureKey are set, because SetTurboController reads
                // both.
                SetTurboController(_currentDevice.CurrentButton);
            }
        }

    }
}
