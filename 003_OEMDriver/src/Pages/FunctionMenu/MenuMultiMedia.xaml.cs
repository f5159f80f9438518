/*
 * Lists eleven multimedia functions in lvFunctionDetail and turns the chosen row into a key
 * setting that is sent to the device. ReLoad does the reverse: it reads the current button's
 * Data[0] and Data[1] back into a row index. Both list handlers build a new KeyButtonParamBase
 * from buttonParamBackup, fill Data and a localized Name, and pass it to SetKeyButtonFunction.
 * ReLoad must run before any selection, because buttonParamBackup is the base for every new
 * setting and is also reported as the previous state. The byte pairs appear three times, in the
 * two handler switches and in ReLoad, and all three copies must stay in step.
 */
using BelteTor;
using LangLibrary;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UiLibrary;

namespace OEMDriver.Pages.FunctionMenu
{
    /// <summary>
    /// MenuMultiMedia.xaml 的交互逻辑
    /// </summary>
    public partial class MenuMultiMedia : MenuBase
    {
        /// <summary>
        /// 功能菜单多媒体菜单类型枚举
        /// </summary>
        private enum MultiMedia
        {
            /// <summary>
            /// The handlers cast ListView.SelectedIndex straight to this enum, so each value must
            /// equal the position of its row in the list built by InitPage; reordering either one
            /// sends the wrong code.
            /// </summary>
            VolumeUp = 0,
            VolumeDown = 1,
            Mute = 2,
            PlayPause = 3,
            Stop = 4,
            PreviousTrack = 5,
            NextTrack = 6,
            Calculator = 7,
            EMail = 8,
            MyComputer = 9,
            WWWHome = 10,
        }

        /// <summary>
        /// This is the row ReLoad selects after reading the button. It stays -1 when the button is
        /// not a media key or its code is unknown, and -1 clears the list selection.
        /// </summary>
        private int _selectedId = -1;

        /// <summary>
        /// 功能菜单多媒体界面构造函数
        /// </summary>
        /// <param name="mainWindow">主界面</param>
        /// <param name="device">设备</param>
        public MenuMultiMedia(MainWindow mainWindow, DeviceBase device)
        {
            // This must come before InitPage, which uses lvFunctionDetail, a control created by
            // the XAML.
            this.InitializeComponent();

            // 初始化数据
            InitParam(mainWindow, device);

            // 初始化页面
            InitPage();

            //事件挂载
            this.Loaded += new RoutedEventHandler(this.MenuMultiMedia_Loaded);
            // SelectionChanged is attached on Loaded and detached on Unloaded rather than here, so
            // the list drives the device only while the page is shown.
            this.Unloaded += new RoutedEventHandler(this.MenuMultiMedia_Unloaded);
        }

        /// <summary>
        /// Each Loaded adds one handler and each Unloaded removes one, so repeated show and hide
        /// cycles do not pile up duplicate handlers.
        /// </summary>
        private void MenuMultiMedia_Loaded(object sender, RoutedEventArgs e)
        {
            //选择项改变事件挂载
            this.lvFunctionDetail.SelectionChanged += new SelectionChangedEventHandler(this.LvFunctionDetail_SelectionChanged);
        }

        /// <summary>
        /// The removal uses a new delegate for the same target and method, which .NET treats as
        /// equal to the one added, so the attached handler is found and removed.
        /// </summary>
        private void MenuMultiMedia_Unloaded(object sender, RoutedEventArgs e)
        {
            //选择项改变事件卸载-防止内存泄漏
            this.lvFunctionDetail.SelectionChanged -= new SelectionChangedEventHandler(this.LvFunctionDetail_SelectionChanged);
        }

        /// <summary>
        /// Sends the selected media function to the device, but only for changes to
        /// lvFunctionDetail made while the pointer is over it. A change made elsewhere, such as
        /// ReLoad setting SelectedIndex, is not written back to the device.
        /// </summary>
        private void LvFunctionDetail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListView lv && lv == this.lvFunctionDetail && lv.IsMouseOver)
            {
                int id = lv.SelectedIndex;
                // SelectedIndex is -1 when the selection is cleared, for example by ReLoad for a
                // non-media key, and then nothing is sent.
                if (id >= 0)
                {
                    KeyButtonParamBase newKeyBP = new KeyButtonParamBase(this._currentDevice);
                    // Starting from the backup keeps every field not overwritten below as it was
                    // when ReLoad captured the button.
                    newKeyBP.Copy(this.buttonParamBackup);
                    newKeyBP.IsCustom = true;
                    // A new array starts as all zeros, and only Data[0] and Data[1] are set below.
                    // For example, VolumeUp gives {0x00, 0xE9, 0, 0, 0}, which ReLoad reads back
                    // as 0x00E9.
                    newKeyBP.Data = new byte[5];
                    // An index with no matching case leaves Data all zero and keeps the Name
                    // copied from the backup.
                    switch ((MultiMedia)id)
                    {
                        case MultiMedia.VolumeUp:
                            newKeyBP.Data[1] = 0xE9;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.VolumeUp);
                            break;
                        case MultiMedia.VolumeDown:
                            newKeyBP.Data[1] = 0xEA;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.VolumeDown);
                            break;
                        case MultiMedia.Mute:
                            newKeyBP.Data[1] = 0xE2;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.Mute);
                            break;
                        case MultiMedia.PlayPause:
                            newKeyBP.Data[1] = 0xCD;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.PlayPause);
                            break;
                        case MultiMedia.Stop:
                            newKeyBP.Data[1] = 0xB7;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.Stop);
                            break;
                        case MultiMedia.PreviousTrack:
                            newKeyBP.Data[1] = 0xB6;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.PreviousTrack);
                            break;
                        case MultiMedia.NextTrack:
                            newKeyBP.Data[1] = 0xB5;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.NextTrack);
                            break;
                        case MultiMedia.Calculator:
                            // These last four entries also set the high byte. ReLoad combines the
                            // two bytes as Data[0] << 8 | Data[1], so 0x01 and 0x92 become 0x0192,
                            // which maps back to Calculator.
                            newKeyBP.Data[0] = 0x01;
                            newKeyBP.Data[1] = 0x92;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.Calculator);
                            break;
                        case MultiMedia.EMail:
                            newKeyBP.Data[0] = 0x01;
                            newKeyBP.Data[1] = 0x8A;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.Email);
                            break;
                        case MultiMedia.MyComputer:
                            newKeyBP.Data[0] = 0x01;
                            newKeyBP.Data[1] = 0x94;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.MyComputer);
                            break;
                        case MultiMedia.WWWHome:
                            newKeyBP.Data[0] = 0x02;
                            newKeyBP.Data[1] = 0x23;
                            newKeyBP.Name = LangLibrary.Language.GetText(LangKey.WWW);
                            break;
                    }
                    // FunctionId is set after the switch for every row. ReLoad decodes Data only
                    // when FunctionId equals MediaKeys.
                    newKeyBP.FunctionId = (byte)FunctionIndex.MediaKeys;
                    // If the button already has this exact function, nothing is sent and no change
                    // is reported.
                    if (!this._currentDevice.CurrentButton.CompareFunction(newKeyBP))
                    {
                        if (this._currentDevice.SetKeyButtonFunction(newKeyBP, false))
                        {
                            // A change is reported only when the device accepts the setting. The
                            // backup is passed as the state before the change.
                            KeyButtonFunctionChanged(newKeyBP, this.buttonParamBackup);
                        }
                    }
                }
            }
        }

        //鼠标按下-功能更改
        public void LvMouseLeftButtonDownEvent(object sender, MouseButtonEventArgs e)
        {
            // Runs the same build-and-send steps as the selection handler, with no mouse-over
            // check, and acts only when the event reports the button as Released. Any change to
            // the byte pairs must be made here, in the selection handler and in ReLoad.
            if (sender is ListView lv && lv == this.lvFunctionDetail)
            {
                if (e.ButtonState == MouseButtonState.Released)
                {
                    int id = lv.SelectedIndex;
                    if (id >= 0)
                    {
                        KeyButtonParamBase newKeyBP = new KeyButtonParamBase(this._currentDevice);
                        newKeyBP.Copy(this.buttonParamBackup);
                        newKeyBP.IsCustom = true;
                        // A fresh zeroed array is used here too, so the unused bytes are 0 just as
                        // in the selection handler.
                        newKeyBP.Data = new byte[5];
                        switch ((MultiMedia)id)
                        {
                            case MultiMedia.VolumeUp:
                                newKeyBP.Data[1] = 0xE9;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.VolumeUp);
                                break;
                            case MultiMedia.VolumeDown:
                                newKeyBP.Data[1] = 0xEA;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.VolumeDown);
                                break;
                            case MultiMedia.Mute:
                                newKeyBP.Data[1] = 0xE2;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.Mute);
                                break;
                            case MultiMedia.PlayPause:
                                newKeyBP.Data[1] = 0xCD;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.PlayPause);
                                break;
                            case MultiMedia.Stop:
                                newKeyBP.Data[1] = 0xB7;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.Stop);
                                break;
                            case MultiMedia.PreviousTrack:
                                newKeyBP.Data[1] = 0xB6;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.PreviousTrack);
                                break;
                            case MultiMedia.NextTrack:
                                newKeyBP.Data[1] = 0xB5;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.NextTrack);
                                break;
                            case MultiMedia.Calculator:
                                newKeyBP.Data[0] = 0x01;
                                newKeyBP.Data[1] = 0x92;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.Calculator);
                                break;
                            case MultiMedia.EMail:
                                newKeyBP.Data[0] = 0x01;
                                newKeyBP.Data[1] = 0x8A;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.Email);
                                break;
                            case MultiMedia.MyComputer:
                                newKeyBP.Data[0] = 0x01;
                                newKeyBP.Data[1] = 0x94;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.MyComputer);
                                break;
                            case MultiMedia.WWWHome:
                                newKeyBP.Data[0] = 0x02;
                                newKeyBP.Data[1] = 0x23;
                                newKeyBP.Name = LangLibrary.Language.GetText(LangKey.WWW);
                                break;
                        }
                        newKeyBP.FunctionId = (byte)FunctionIndex.MediaKeys;
                        // Reselecting the function the button already has is skipped here as well.
                        if (!this._currentDevice.CurrentButton.CompareFunction(newKeyBP))
                        {
                            if (this._currentDevice.SetKeyButtonFunction(newKeyBP, false))
                            {
                                KeyButtonFunctionChanged(newKeyBP, this.buttonParamBackup);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 初始化功能菜单多媒体界面
        /// </summary>
        private void InitPage()
        {
            // The list's DataContext is this page, and its rows come from the ItemsSource set
            // below.
            this.lvFunctionDetail.DataContext = this;
            // Rows are added in enum order. The handlers decide the code from the row's position
            // (SelectedIndex), not from the id passed to FunctionItemData.
            ObservableCollection<FunctionItemData> lstItems = new ObservableCollection<FunctionItemData>
            {
                new FunctionItemData((int)MultiMedia.VolumeUp, "LangKey.VolumeUp", "Theme.MultiMedia.VolumeUp.Normal", "Theme.MultiMedia.VolumeUp.Selected", true),
                new FunctionItemData((int)MultiMedia.VolumeDown, "LangKey.VolumeDown", "Theme.MultiMedia.VolumeDown.Normal", "Theme.MultiMedia.VolumeDown.Selected", true),
                new FunctionItemData((int)MultiMedia.Mute, "LangKey.Mute", "Theme.MultiMedia.Mute.Normal", "Theme.MultiMedia.Mute.Selected", true),
                new FunctionItemData((int)MultiMedia.PlayPause, "LangKey.PlayPause", "Theme.MultiMedia.PlayPause.Normal", "Theme.MultiMedia.PlayPause.Selected", true),
                new FunctionItemData((int)MultiMedia.Stop, "LangKey.Stop", "Theme.MultiMedia.Stop.Normal", "Theme.MultiMedia.Stop.Selected", true),
                new FunctionItemData((int)MultiMedia.PreviousTrack, "LangKey.PreviousTrack", "Theme.MultiMedia.PreviousTrack.Normal", "Theme.MultiMedia.PreviousTrack.Selected", true),
                new FunctionItemData((int)MultiMedia.NextTrack, "LangKey.NextTrack", "Theme.MultiMedia.NextTrack.Normal", "Theme.MultiMedia.NextTrack.Selected", true),
                new FunctionItemData((int)MultiMedia.Calculator, "LangKey.Calculator", "Theme.MultiMedia.Calculator.Normal", "Theme.MultiMedia.Calculator.Selected", true),
                new FunctionItemData((int)MultiMedia.EMail, "LangKey.Email", "Theme.MultiMedia.Email.Normal", "Theme.MultiMedia.Email.Selected", true),
                new FunctionItemData((int)MultiMedia.EMail, "LangKey.MyComputer", "Theme.MultiMedia.MyComputer.Normal", "Theme.MultiMedia.MyComputer.Selected", true),
                new FunctionItemData((int)MultiMedia.EMail, "LangKey.WWW", "Theme.MultiMedia.WWWHome.Normal", "Theme.MultiMedia.WWWHome.Selected", true),
            };
            this.lvFunctionDetail.ItemsSource = lstItems;
        }

        /// <summary>
        /// 重新加载-用来加载当前选择按键的对应的数据信息
        /// </summary>
        public override void ReLoad()
        {
            // With no current button, both the backup and the list selection keep their previous
            // values.
            if (this._currentDevice.CurrentButton != null)
            {
                // 备份按键信息-出现错误-恢复初始信息
                this.buttonParamBackup = new KeyButtonParamBase(this._currentDevice);
                // This snapshot is the base that both handlers copy from, and it is reported as
                // the state before a change.
                this.buttonParamBackup.Copy(this._currentDevice.CurrentButton);
                // Resetting first means a key with any other function ends up with no row
                // selected.
                this._selectedId = -1;
                if (this._currentDevice.CurrentButton.FunctionId == (int)FunctionIndex.MediaKeys)
                {
                    // Data[0] and Data[1] are combined into one 16-bit value, and Data[2..4] are
                    // ignored. For example, {0x02, 0x23} gives 0x0223, which selects WWWHome.
                    switch (this._currentDevice.CurrentButton.Data[0] << 8 | this._currentDevice.CurrentButton.Data[1])
                    {
                        case 0x00E9:
                            this._selectedId = (int)MultiMedia.VolumeUp;
                            break;
                        case 0x00EA:
                            this._selectedId = (int)MultiMedia.VolumeDown;
                            break;
                        case 0x00E2:
                            this._selectedId = (int)MultiMedia.Mute;
                            break;
                        case 0x00CD:
                            this._selectedId = (int)MultiMedia.PlayPause;
                            break;
                        case 0x00B7:
                            this._selectedId = (int)MultiMedia.Stop;
                            break;
                        case 0x00B6:
                            this._selectedId = (int)MultiMedia.PreviousTrack;
                            break;
                        case 0x00B5:
                            this._selectedId = (int)MultiMedia.NextTrack;
                            break;
                        case 0x0192:
                            this._selectedId = (int)MultiMedia.Calculator;
                            break;
                        case 0x018A:
                            this._selectedId = (int)MultiMedia.EMail;
                            break;
                        case 0x0194:
                            this._selectedId = (int)MultiMedia.MyComputer;
                            break;
                        case 0x0223:
                            this._selectedId = (int)MultiMedia.WWWHome;
                            break;
                        // An unrecognized code leaves _selectedId at -1.
                        default:
                            break;
                    }
                }
                // Setting -1 clears the selection. The selection handler ignores this change
                // unless the pointer is over the list.
                this.lvFunctionDetail.SelectedIndex = this._selectedId;
            }
        }
    }
}
