/*
 * A key-binding page that assigns a predefined shortcut to the device's current button. One combo
 * box picks a shortcut class and the other lists that class's shortcuts. Save turns the pair of
 * positions into a function id plus two data bytes and writes them with SetKeyButtonFunction.
 * ReLoad reads the current button back through the same table of byte pairs to preselect both
 * boxes, and keeps a copy in buttonParamBackup. Save and Cancel swap between that backup and the
 * device's button and report each write through MenuBase.KeyButtonFunctionChanged, with the
 * written setting first and the replaced one second.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using BelteTor;
using LangLibrary;

namespace OEMDriver.Pages.FunctionMenu
{
    public partial class MenuShortcut : MenuBase
    {
        /// <summary>
        /// Class position set by ReLoad from the button's data and by btnSave_Click from cmbbClass
        /// before the write. CmbbClass_SelectionChanged compares the newly shown class with it to
        /// decide whether to restore shortcutId. After ReLoad, -1 means no shortcut was recognised,
        /// and ReLoad then resets it to 0.
        /// </summary>
        private int classId;
        /// <summary>
        /// Position within the shortcut list of classId. It can exceed that list's length, and when
        /// it does CmbbClass_SelectionChanged selects the first entry instead.
        /// </summary>
        private int shortcutId;

        /// <summary>
        /// Resource keys for the Edit class. An entry's array position is the shortcutId that
        /// btnSave_Click compares with the ShortcutEditId values and also uses to look up the name.
        /// Keep this order in step with those ids and with ReLoad's literals; for example, position
        /// 3 (LangKey.Save) goes with the pair 0x1/0x16.
        /// </summary>
        public static string[] SHORTCUT_EDIT_LANG_STRING =
        {
            "LangKey.Cut",
            "LangKey.Copy",
            "LangKey.Paste",
            "LangKey.Save",
            "LangKey.Print",
            "LangKey.Undo",
            "LangKey.Redo",
            "LangKey.SelectAll"
        };

        /// <summary>
        /// Office-class keys, indexed the same way as the Edit list. btnSave_Click compares
        /// positions here with the ShortcutOfficeId values.
        /// </summary>
        public static string[] SHORTCUT_OFFICE_LANG_STRING =
        {
            "LangKey.ScreenProjection",
            "LangKey.ZoomIn",
            "LangKey.ZoomOut",
            "LangKey.WindowsScreenshot",
            "LangKey.EmojiPanel",
            "LangKey.VoiceInput",
            "LangKey.WindowsExplorer",
            "LangKey.Run"
        };

        /// <summary>
        /// Window-management keys. ReLoad's class 2 results use positions 0 to 5 of this list.
        /// </summary>
        public static string[] SHORTCUT_WINDOWS_LANG_STRING =
        {
            "LangKey.ShowDesktop",
            "LangKey.TemporaryDesktop",
            "LangKey.MultitaskWindowSwitch",
            "LangKey.CloseWindow",
            "LangKey.Maximize",
            "LangKey.Minimize"
        };

        /// <summary>
        /// System-management keys. ReLoad yields class 3 positions 0 to 3, and position 2 comes
        /// from a PowerKeys button rather than CombineKey.
        /// </summary>
        public static string[] SHORTCUT_SYSTEM_LANG_STRING =
        {
            "LangKey.LockPC",
            "LangKey.TaskManager",
            "LangKey.SystemSleep",
            "LangKey.QuickToolbar"
        };

        /// <summary>
        /// Assist keys. ReLoad's Digitizer case yields position 3, one past this three-entry list,
        /// so the first entry is what gets shown for such a button.
        /// </summary>
        public static string[] SHORTCUT_ASSIST_LANG_STRING =
        {
            "LangKey.OnScreenKeyboard",
            "LangKey.Magnifier",
            "LangKey.GammingToolbar"
        };

        /// <summary>
        /// Returned by GetShortcutItems for ShortcutClass.VirtualDesktop. InitPage does not add
        /// this class to cmbbClass, but ReLoad can decode class 5 positions 0 to 4.
        /// </summary>
        public static string[] SHORTCUT_VIRTUAL_DESKTOP_LANG_STRING =
        {
            "LangKey.CreateVirtualDesktop",
            "LangKey.VirtualDesktopViewLeft",
            "LangKey.VirtualDesktopViewRight",
            "LangKey.CloseVirtualDesktop",
            "LangKey.BrowseVirtualDesktop"
        };

        /// <summary>
        /// Returned for ShortcutClass.Others. btnSave_Click uses these keys only to set the name.
        /// </summary>
        public static string[] SHORTCUT_OTHERS_LANG_STRING =
        {
            "LangKey.CloseOpenMonitor",
            "LangKey.TimingShutdown",
            "LangKey.ToppingOrCancel"
        };

        /// <summary>
        /// InitParam runs first so the MenuBase members are set up before InitPage fills the class
        /// box and selects position 0.
        /// </summary>
        public MenuShortcut(MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();
            Loaded += MenuShortcut_Loaded;
            Unloaded += MenuShortcut_Unloaded;
        }

        private void MenuShortcut_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Detaches both selection handlers, and ReLoad attaches them again. Removing a fresh
        /// delegate instance works because C# delegates compare equal by target and method, and
        /// removing one that is not attached does nothing.
        /// </summary>
        private void MenuShortcut_Unloaded(object sender, RoutedEventArgs e)
        {
            cmbbClass.SelectionChanged -= new SelectionChangedEventHandler(CmbbClass_SelectionChanged);
            cmbbShortcut.SelectionChanged -= new SelectionChangedEventHandler(CmbbShortcut_SelectionChanged);
        }

        /// <summary>
        /// Refills the shortcut list for the chosen class and picks an entry. A negative index
        /// clears and disables the shortcut box and Save. Otherwise it restores the stored
        /// shortcutId when this is the stored class and the id fits the new list, and picks
        /// position 0 in every other case. Example: classId 1 with shortcutId 10 from ReLoad gives
        /// an 8-entry list; 10 &lt; 8 fails, so position 0 is selected.
        /// </summary>
        private void CmbbClass_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This local hides the field of the same name; this.classId further down refers to the
            // stored class.
            int classId = (sender as ComboBox).SelectedIndex;

            if (classId < 0)
            {
                cmbbShortcut.SelectedIndex = -1;
                cmbbShortcut.IsEnabled = false;
                btnSave.IsEnabled = false;
                return;
            }
            cmbbShortcut.IsEnabled = true;

            // The cast treats the combo position as a ShortcutClass value, so InitPage's item
            // order has to match the enum.
            var kvList = GetShortcutItems((KeyButtonParamBase.ShortcutClass)classId);
            cmbbShortcut.ItemsSource = kvList;
            // Setting SelectedIndex here raises CmbbShortcut_SelectionChanged only while that
            // handler is attached.
            if (classId == this.classId && this.shortcutId < kvList.Count)
            {
                cmbbShortcut.SelectedIndex = this.shortcutId;
            }
            else
            {
                cmbbShortcut.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Save is enabled whenever a shortcut is selected and disabled when the selection is
        /// cleared. It does not check what the device already holds.
        /// </summary>
        private void CmbbShortcut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedIndex < 0)
            {
                btnSave.IsEnabled = false;
                return;
            }
            btnSave.IsEnabled = true;
        }

        /// <summary>
        /// Chooses a class's resource-key array and returns (key, position) pairs. The position
        /// equals the item's SelectedIndex, which btnSave_Click reads back as shortcutId. Every
        /// call builds a new collection, and an unlisted class falls back to the Edit list.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, int>> GetShortcutItems(KeyButtonParamBase.ShortcutClass value)
        {
            var kvList = new ObservableCollection<KeyValuePair<string, int>>();
            string[] datas;
            switch (value)
            {
                case KeyButtonParamBase.ShortcutClass.Edit:
                    datas = SHORTCUT_EDIT_LANG_STRING;
                    break;
                case KeyButtonParamBase.ShortcutClass.AdvOffice:
                    datas = SHORTCUT_OFFICE_LANG_STRING;
                    break;
                case KeyButtonParamBase.ShortcutClass.WinManage:
                    datas = SHORTCUT_WINDOWS_LANG_STRING;
                    break;
                case KeyButtonParamBase.ShortcutClass.SysManage:
                    datas = SHORTCUT_SYSTEM_LANG_STRING;
                    break;
                case KeyButtonParamBase.ShortcutClass.Assist:
                    datas = SHORTCUT_ASSIST_LANG_STRING;
                    break;
                case KeyButtonParamBase.ShortcutClass.VirtualDesktop:
                    datas = SHORTCUT_VIRTUAL_DESKTOP_LANG_STRING;
                    break;
                case KeyButtonParamBase.ShortcutClass.Others:
                    datas = SHORTCUT_OTHERS_LANG_STRING;
                    break;
                default:
                    datas = SHORTCUT_EDIT_LANG_STRING;
                    break;
            }

            for (int i = 0; i < datas.Length; i++)
            {
                kvList.Add(new KeyValuePair<string, int>(datas[i], i));
            }

            return kvList;
        }

        /// <summary>
        /// Fills the class box with (resource key, ShortcutClass value) pairs for Edit, AdvOffice,
        /// WinManage, SysManage and Assist. The rest of the page uses SelectedIndex rather than the
        /// pair value as the class id, so each item's position has to equal its enum value.
        /// </summary>
        private void InitPage()
        {
            cmbbClass.DataContext = this;

            var items = new ObservableCollection<KeyValuePair<string, int>>
            {
                new KeyValuePair<string, int>("LangKey.EditOperation", (int)KeyButtonParamBase.ShortcutClass.Edit),
                new KeyValuePair<string, int>("LangKey.AdvanceOffice", (int)KeyButtonParamBase.ShortcutClass.AdvOffice),
                new KeyValuePair<string, int>("LangKey.WindowOperation", (int)KeyButtonParamBase.ShortcutClass.WinManage),
                new KeyValuePair<string, int>("LangKey.SystemManage", (int)KeyButtonParamBase.ShortcutClass.SysManage),
                new KeyValuePair<string, int>("LangKey.SystemAssist", (int)KeyButtonParamBase.ShortcutClass.Assist)
            };
            cmbbClass.ItemsSource = items;
            // Starts on the Edit class. ReLoad later moves the selection to whichever class it
            // decodes from the device.
            cmbbClass.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a new button setting from the two selections and writes it to the device. Each
        /// class branch sets a name, the function id and up to two data bytes. Most shortcuts are
        /// CombineKey pairs; SHORTCUT_SLEEP_ID uses PowerKeys with one byte, and
        /// SHORTCUT_TOUCHPAD_ID uses Digitizer with no data. The pairs written here are the ones
        /// ReLoad matches when it reads a button back.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // These fields are updated before the write, so the next class change restores this
            // selection even if the device rejects it.
            classId = cmbbClass.SelectedIndex;
            shortcutId = cmbbShortcut.SelectedIndex;

            // Both boxes need a selection, because the array lookups below index by shortcutId.
            // Because the shortcut list is built from the same arrays, the index is in range.
            if (classId < 0 || shortcutId < 0)
            {
                btnSave.IsEnabled = false;
                return;
            }

            KeyButtonParamBase buttonParam = new KeyButtonParamBase(_currentDevice);
            // Order matters here. The new setting first takes its fields from the backup, and only
            // then is the backup refreshed from the device's current button. After that the backup
            // is what Cancel writes back and what is reported as the old value.
            buttonParam.Copy(buttonParamBackup);
            buttonParamBackup.Copy(_currentDevice.CurrentButton);

            // A new five-byte array is all zero, so only the bytes a branch sets are non-zero. For
            // example, sleep leaves Data[1] at 0.
            buttonParam.Data = new byte[5];
            buttonParam.IsCustom = true;
            // Stays 0 when no branch below assigns it, as in the Others class.
            byte functionId = 0;

            // All Edit shortcuts share Data[0] = 0x1 and differ only in Data[1].
            if (classId == (int)KeyButtonParamBase.ShortcutClass.Edit)
            {
                // The name is the text of the entry shown in the list, looked up by shortcutId.
                buttonParam.Name = TryFindResource(SHORTCUT_EDIT_LANG_STRING[shortcutId]) as string;
                if (shortcutId == (int)KeyButtonParamBase.ShortcutEditId.SHORTCUT_CUT_ID)
                {
                    buttonParam.Data[0] = 0x1;
                    buttonParam.Data[1] = 0x1B;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutEditId.SHORTCUT_COPY_ID)
                {
                    buttonParam.Data[0] = 0x1;
                    buttonParam.Data[1] = 0x6;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutEditId.SHORTCUT_PASTE_ID)
                {
                    buttonParam.Data[0] = 0x1;
                    buttonParam.Data[1] = 0x19;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutEditId.SHORTCUT_SAVE_ID)
                {
                    buttonParam.Data[0] = 0x1;
                    buttonParam.Data[1] = 0x16;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutEditId.SHORTCUT_PRINT_ID)
                {
                    buttonParam.Data[0] = 0x1;
                    buttonParam.Data[1] = 0x13;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutEditId.SHORTCUT_UNDO_ID)
                {
                    buttonParam.Data[0] = 0x1;
                    buttonParam.Data[1] = 0x1D;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutEditId.SHORTCUT_REDO_ID)
                {
                    buttonParam.Data[0] = 0x1;
                    buttonParam.Data[1] = 0x1C;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutEditId.SHORTCUT_SELECT_ID)
                {
                    buttonParam.Data[0] = 0x1;
                    buttonParam.Data[1] = 0x4;
                }
                // Set for every Edit id, after the chain, whether or not one of the branches above
                // matched.
                functionId = (byte)FunctionIndex.CombineKey;
            }
            else if (classId == (int)KeyButtonParamBase.ShortcutClass.AdvOffice)
            {
                buttonParam.Name = TryFindResource(SHORTCUT_OFFICE_LANG_STRING[shortcutId]) as string;
                // Office shortcuts use three Data[0] values: 0x1, 0x8 and 0xa. ReLoad tells them
                // apart by checking Data[0] first.
                if (shortcutId == (int)KeyButtonParamBase.ShortcutOfficeId.SHORTCUT_SCREEN_PROJECTION_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x13;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutOfficeId.SHORTCUT_ZOOM_IN_ID)
                {
                    buttonParam.Data[0] = 0x1;
                    buttonParam.Data[1] = 0x2E;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutOfficeId.SHORTCUT_ZOOM_OUT_ID)
                {
                    buttonParam.Data[0] = 0x1;
                    buttonParam.Data[1] = 0x2D;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutOfficeId.SHORTCUT_SCREENSHOT_ID)
                {
                    buttonParam.Data[0] = 0xa;
                    buttonParam.Data[1] = 0x16;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutOfficeId.SHORTCUT_EMOJI_PANEL_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x37;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutOfficeId.SHORTCUT_VOICE_INPUT_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0xB;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutOfficeId.SHORTCUT_WINDOWS_EXPLORER_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x8;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutOfficeId.SHORTCUT_RUN_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x15;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
            }
            else if (classId == (int)KeyButtonParamBase.ShortcutClass.WinManage)
            {
                buttonParam.Name = TryFindResource(SHORTCUT_WINDOWS_LANG_STRING[shortcutId]) as string;
                if (shortcutId == (int)KeyButtonParamBase.ShortcutWindowsId.SHORTCUT_SHOW_DESKTOP_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x7;
                    functionId = (byte)FunctionIndex.CombineKey;

                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutWindowsId.SHORTCUT_TEMP_SHOW_DESKTOP_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x36;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutWindowsId.SHORTCUT_MULTITASK_WINDOW_SWITCH_ID)
                {
                    buttonParam.Data[0] = 0x4;
                    buttonParam.Data[1] = 0x2B;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutWindowsId.SHORTCUT_CLOSE_WINDOW_ID)
                {
                    buttonParam.Data[0] = 0x4;
                    buttonParam.Data[1] = 0x3D;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutWindowsId.SHORTCUT_MAXIMIZE_WINDOW_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x52;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutWindowsId.SHORTCUT_MINIMIZE_WINDOW_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x10;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
            }
            else if (classId == (int)KeyButtonParamBase.ShortcutClass.SysManage)
            {
                buttonParam.Name = TryFindResource(SHORTCUT_SYSTEM_LANG_STRING[shortcutId]) as string;

                if (shortcutId == (int)KeyButtonParamBase.ShortcutSystemId.SHORTCUT_LOCK_PC_ID)
                {
                    buttonParam.Data[0] = 8;
                    buttonParam.Data[1] = 0xF;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutSystemId.SHORTCUT_TASK_MANAGER_ID)
                {
                    buttonParam.Data[0] = 0x3;
                    buttonParam.Data[1] = 0x29;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutSystemId.SHORTCUT_SLEEP_ID)
                {
                    // Only Data[0] is set here. ReLoad accepts 0x82 in either of the first two
                    // bytes for a PowerKeys button.
                    buttonParam.Data[0] = 0x82;
                    functionId = (byte)FunctionIndex.PowerKeys;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutSystemId.SHORTCUT_QUICK_TOOLBAR_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x1B;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
            }
            else if (classId == (int)KeyButtonParamBase.ShortcutClass.Assist)
            {
                buttonParam.Name = TryFindResource(SHORTCUT_ASSIST_LANG_STRING[shortcutId]) as string;

                if (shortcutId == (int)KeyButtonParamBase.ShortcutAssistId.SHORTCUT_ON_SCREEN_KEYBOARD_ID)
                {
                    buttonParam.Data[0] = 0x9;
                    buttonParam.Data[1] = 0x12;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutAssistId.SHORTCUT_MAGNIFIER_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x2E;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutAssistId.SHORTCUT_GAMMING_TOOLBAR_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0xA;
                    functionId = (byte)FunctionIndex.CombineKey;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutAssistId.SHORTCUT_TOUCHPAD_ID)
                {
                    // Digitizer is written with all-zero data. ReLoad maps any Digitizer button to
                    // Assist position 3 without reading Data.
                    functionId = (byte)FunctionIndex.Digitizer;
                }
            }
            else if (classId == (int)KeyButtonParamBase.ShortcutClass.VirtualDesktop)
            {
                // This branch sets no name, so buttonParam keeps the name it copied from the
                // backup. Every shortcut here ends up as CombineKey.
                if (shortcutId == (int)KeyButtonParamBase.ShortcutVirtualDesktopId.SHORTCUT_VIRTUAL_DESKTOP_CREAT_ID)
                {
                    buttonParam.Data[0] = 0x9;
                    buttonParam.Data[1] = 0x7;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutVirtualDesktopId.SHORTCUT_VIRTUAL_DESKTOP_VIEW_LEFT_ID)
                {
                    buttonParam.Data[0] = 0x9;
                    buttonParam.Data[1] = 0x50;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutVirtualDesktopId.SHORTCUT_VIRTUAL_DESKTOP_VIEW_RIGHT_ID)
                {
                    buttonParam.Data[0] = 0x9;
                    buttonParam.Data[1] = 0x4f;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutVirtualDesktopId.SHORTCUT_VIRTUAL_DESKTOP_EXIT_ID)
                {
                    buttonParam.Data[0] = 0x9;
                    buttonParam.Data[1] = 0x3d;
                }
                else if (shortcutId == (int)KeyButtonParamBase.ShortcutVirtualDesktopId.SHORTCUT_VIRTUAL_DESKTOP_PREVIEW_ID)
                {
                    buttonParam.Data[0] = 0x8;
                    buttonParam.Data[1] = 0x2b;
                }
                functionId = (byte)FunctionIndex.CombineKey;
            }
            else if (classId == (int)KeyButtonParamBase.ShortcutClass.Others)
            {
                // Only the name changes: FunctionId is written as 0 and Data stays all zero.
                buttonParam.Name = TryFindResource(SHORTCUT_OTHERS_LANG_STRING[shortcutId]) as string;
            }

            buttonParam.FunctionId = functionId;

            // On success, the change is reported with the new setting first and the backup second.
            // Save is then disabled until the selection changes, and Cancel is enabled. On failure
            // the buttons stay as they were, but classId, shortcutId and the backup have already
            // been updated.
            if (_currentDevice.SetKeyButtonFunction(buttonParam, false))
            {

                MenuBase.KeyButtonFunctionChanged(buttonParam, buttonParamBackup); ;
                btnSave.IsEnabled = false;
                btnCancel.IsEnabled = true;
            }
        }

        /// <summary>
        /// Undoes the last save. It snapshots the current button, writes the backup back, and on
        /// success reports the backup as the new value and the snapshot as the old one. The backup
        /// itself is not changed, so a later Save seeds its new setting from it again.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The snapshot is taken before the write so the value being replaced can be reported.
            KeyButtonParamBase buttonParam = new KeyButtonParamBase(_currentDevice);
            buttonParam.Copy(_currentDevice.CurrentButton);
            if (_currentDevice.SetKeyButtonFunction(buttonParamBackup, false))
            {

                MenuBase.KeyButtonFunctionChanged(buttonParamBackup, buttonParam);
                btnSave.IsEnabled = true;
                btnCancel.IsEnabled = false;
            }
        }

        /// <summary>
        /// Reads the device's current button and does nothing when there is none. It keeps a copy
        /// as the backup, maps FunctionId and the first two data bytes to a class and shortcut
        /// position, then sets both boxes with their handlers held off.
        /// </summary>
        public override void ReLoad()
        {
            if (_currentDevice.CurrentButton != null)
            {
                // -1 marks that no shortcut has matched yet and is tested after decoding; position
                // 0 is the default shortcut.
                classId = -1;
                shortcutId = 0;
                // Cancel writes this backup back, and btnSave_Click seeds its new setting from it.
                buttonParamBackup = new KeyButtonParamBase(_currentDevice);
                buttonParamBackup.Copy(_currentDevice.CurrentButton);


                // The CombineKey branches read Data[0] and Data[1], so such a button is expected
                // to carry at least two data bytes.
                if (_currentDevice.CurrentButton.FunctionId == (ushort)FunctionIndex.CombineKey)
                {
                    // Data[0] is checked first and Data[1] second. Example: 0x1/0x16 gives class 0
                    // position 3 (LangKey.Save), the pair btnSave_Click writes for
                    // SHORTCUT_SAVE_ID. The same Data[1] under 0x8 gives Office position 0, and
                    // under 0xa it gives Office position 4.
                    if (_currentDevice.CurrentButton.Data[0] == 0x1)
                    {

                        if (_currentDevice.CurrentButton.Data[1] == 0x1B)
                        {
                            //cut
                            classId = 0;
                            shortcutId = 0;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x06)
                        {
                            //copy
                            classId = 0;
                            shortcutId = 1;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x19)
                        {
                            //paste
                            classId = 0;
                            shortcutId = 2;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x16)
                        {
                            //save
                            classId = 0;
                            shortcutId = 3;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x13)
                        {
                            //print
                            classId = 0;
                            shortcutId = 4;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x1D)
                        {
                            //undo
                            classId = 0;
                            shortcutId = 5;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x1C)
                        {
                            //redo
                            classId = 0;
                            shortcutId = 6;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x04)
                        {
                            //select all
                            classId = 0;
                            shortcutId = 7;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x2e)
                        {
                            //放大
                            classId = 1;
                            shortcutId = 2;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x2D)
                        {
                            //缩小
                            classId = 1;
                            shortcutId = 3;
                        }
                    }
                    else if (_currentDevice.CurrentButton.Data[0] == 0x4)
                    {
                        // Written as two separate ifs rather than else-if. Data[1] holds only one
                        // value, so at most one of them matches.
                        if (_currentDevice.CurrentButton.Data[1] == 0x2b)
                        {
                            //各个窗口之间切换
                            classId = 2;
                            shortcutId = 2;
                        }
                        if (_currentDevice.CurrentButton.Data[1] == 0x3D)
                        {
                            //关闭当前窗口
                            classId = 2;
                            shortcutId = 3;
                        }
                    }
                    else if (_currentDevice.CurrentButton.Data[0] == 0x8)
                    {
                        // This block covers shortcuts from five classes. Each Data[1] value
                        // appears only once here, so the order of the checks does not change the
                        // result.
                        if (_currentDevice.CurrentButton.Data[1] == 0x52)
                        {
                            //最大化窗口
                            classId = 2;
                            shortcutId = 4;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x10)
                        {
                            //最小化窗口
                            classId = 2;
                            shortcutId = 5;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x15)
                        {
                            //打开windows“运行”
                            classId = 1;
                            // Position 10 is past the eight Office keys, so the first Office entry
                            // is shown for this button.
                            shortcutId = 10;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x08)
                        {
                            //windows文件资源管理器
                            classId = 1;
                            shortcutId = 9;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x7)
                        {
                            //显示桌面
                            classId = 2;
                            shortcutId = 0;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0xF)
                        {
                            //lockpc系统锁定
                            classId = 3;
                            shortcutId = 0;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x37)
                        {
                            //emoji表情面板
                            classId = 1;
                            shortcutId = 5;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x2b)
                        {
                            //预览全部虚拟桌面
                            classId = 5;
                            shortcutId = 4;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x13)
                        {
                            //投影
                            classId = 1;
                            shortcutId = 1;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x36)
                        {
                            //临时显示桌面
                            classId = 2;
                            shortcutId = 1;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x1B)
                        {
                            //快捷工具栏
                            classId = 3;
                            shortcutId = 3;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0xA)
                        {
                            //游戏工具栏
                            classId = 4;
                            shortcutId = 2;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x2E)
                        {
                            //放大镜
                            classId = 4;
                            shortcutId = 1;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x0b)
                        {
                            //语音输入
                            classId = 1;
                            shortcutId = 6;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x16)
                        {
                            classId = 1;
                            shortcutId = 0;
                        }
                    }
                    else if (_currentDevice.CurrentButton.Data[0] == 0x3)
                    {
                        if (_currentDevice.CurrentButton.Data[1] == 0x29)
                        {
                            //task管理器
                            classId = 3;
                            shortcutId = 1;
                        }
                    }
                    else if (_currentDevice.CurrentButton.Data[0] == 0xa)
                    {
                        if (_currentDevice.CurrentButton.Data[1] == 0x16)
                        {
                            classId = 1;
                            shortcutId = 4;
                        }
                    }
                    else if (_currentDevice.CurrentButton.Data[0] == 0x9)
                    {
                        if (_currentDevice.CurrentButton.Data[1] == 0x12)
                        {
                            //虚拟键盘
                            classId = 4;
                            shortcutId = 0;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x07)
                        {
                            //创建虚拟桌面
                            classId = 5;
                            shortcutId = 0;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x50)
                        {
                            //虚拟桌面向左切换视图
                            classId = 5;
                            shortcutId = 1;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x4f)
                        {
                            //虚拟桌面向右切换视图
                            classId = 5;
                            shortcutId = 2;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x3d)
                        {
                            //关闭当前虚拟桌面
                            classId = 5;
                            shortcutId = 3;
                        }
                    }
                }
                else if (_currentDevice.CurrentButton.FunctionId == (ushort)FunctionIndex.MediaKeys)
                {
                    // btnSave_Click never writes MediaKeys; these buttons are only recognised
                    // here, and their pairs map to Office positions 7, 0 and 8.
                    if (_currentDevice.CurrentButton.Data[0] == 0x2)
                    {
                        if (_currentDevice.CurrentButton.Data[1] == 0x23)
                        {
                            classId = 1;
                            shortcutId = 7;
                        }
                        else if (_currentDevice.CurrentButton.Data[1] == 0x21)
                        {
                            classId = 1;
                            shortcutId = 0;
                        }
                    }
                    else if (_currentDevice.CurrentButton.Data[0] == 0x1 && _currentDevice.CurrentButton.Data[1] == 0x94)
                    {
                        classId = 1;
                        shortcutId = 8;
                    }
                }
                else if (_currentDevice.CurrentButton.FunctionId == (ushort)FunctionIndex.PowerKeys)
                {
                    // Either byte may hold 0x82. Because || short-circuits, Data[1] is read only
                    // when Data[0] does not match.
                    if (_currentDevice.CurrentButton.Data[0] == 0x82 || _currentDevice.CurrentButton.Data[1] == 0x82)
                    {
                        //系统休眠
                        classId = 3;
                        shortcutId = 2;
                    }
                }
                else if (_currentDevice.CurrentButton.FunctionId == (ushort)FunctionIndex.Digitizer)
                {
                    // Any Digitizer button lands here, whatever its data bytes hold.
                    classId = 4;
                    shortcutId = 3;
                }

                // Changed cmb value will trigger cmb value changed event.
                if (classId == -1)
                {
                    // No shortcut was recognised, so Save is enabled and the Edit class is shown
                    // so one can be chosen. When a shortcut was recognised, Save starts disabled
                    // because the device already holds it.
                    btnSave.IsEnabled = true;
                    classId = 0;
                }
                else
                {
                    btnSave.IsEnabled = false;
                }

                // Right after a reload there is nothing to undo.
                btnCancel.IsEnabled = false;
                // Detaching first keeps the SelectedIndex change below from reaching the handler,
                // and it keeps the += further down from attaching a second copy.
                cmbbClass.SelectionChanged -= new SelectionChangedEventHandler(CmbbClass_SelectionChanged);
                cmbbShortcut.SelectionChanged -= new SelectionChangedEventHandler(CmbbShortcut_SelectionChanged);
                cmbbClass.SelectedIndex = classId;
                // Called directly because SelectionChanged does not fire when the index stays the
                // same. The handler reads only sender, so null event args are accepted. It
                // restores shortcutId through the stored classId.
                CmbbClass_SelectionChanged(cmbbClass, null);
                // Also run directly, so Save's final state follows whether a shortcut ended up
                // selected after the call above.
                CmbbShortcut_SelectionChanged(cmbbShortcut, null);
                // Reattached only after both boxes are set, so later selection changes by the user
                // reach the handlers.
                cmbbClass.SelectionChanged += new SelectionChangedEventHandler(CmbbClass_SelectionChanged);
                cmbbShortcut.SelectionChanged += new SelectionChangedEventHandler(CmbbShortcut_SelectionChanged);
            }

        }
    }
}
