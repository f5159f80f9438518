/*
 * Lets the user set how a key switches profiles: down, up, cycle down, cycle up, or to one profile
 * (N) picked from cmbbProfile. ReLoad reads the current button's FunctionId and Data into
 * switchMode, InitMode and initialProfileId, then fills the combo box with the device's
 * ObscProfiles, leaving out the one whose ID equals sel_profile_id. The check box and combo
 * handlers enable Save only when the choice differs from the state that was loaded or last saved.
 * Save builds a new setting and sends it to the device. Cancel sends buttonParamBackup back,
 * undoing one save.
 */
using BelteTor;
using LangLibrary;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UiLibrary;
using static BelteTor.KeyButtonParamBase;

namespace OEMDriver.Pages.FunctionMenu
{
    /// <summary>
    /// MenuProfile.xaml 的交互逻辑
    /// </summary>
    public partial class MenuProfile : MenuBase
    {
        /// <summary>
        /// switchMode is the data context shared by the five check boxes, and its Mode tells which
        /// box is on. InitMode holds the mode loaded from the device or last saved, and comparing
        /// the two decides whether Save is enabled.
        /// </summary>
        private ProfileSwitchMode switchMode = new ProfileSwitchMode();
        private ProfileSwitchMode InitMode = new ProfileSwitchMode();
        /// <summary>
        /// initialProfileId is the ProfileId of the target profile. The value 0 means the target is identified
        /// by the ID stored in Data[1] instead.
        /// </summary>
        private byte initialProfileId = 0xFF;
        /// <summary>
        /// This list is rebuilt on every ReLoad and is the combo box's ItemsSource, so an index
        /// into it equals cmbbProfile.SelectedIndex.
        /// </summary>
        private List<ProfileInfomation> listProfile = new List<ProfileInfomation>();

        public MenuProfile(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();

            // 初始化数据
            InitParam(mainWindow, device);

            // 初始化界面
            InitPage();

            //界面加载
            this.Loaded += new RoutedEventHandler(this.MenuProfile_Loaded);
            this.Unloaded += new RoutedEventHandler(this.MenuProfile_Unloaded);
        }

        /// <summary>
        /// Colors are applied on each Loaded, so the page picks up the current theme every time it
        /// is shown.
        /// </summary>
        private void MenuProfile_Loaded(object sender, RoutedEventArgs e)
        {
            ThemeChanged();

            //事件挂载
            this.cmbbProfile.SelectionChanged += new SelectionChangedEventHandler(this.CmbbProfile_SelectionChanged);
            this.chkbProfileDown.Checked += new RoutedEventHandler(this.ChkbProfile_Checked);
            this.chkbProfileUp.Checked += new RoutedEventHandler(this.ChkbProfile_Checked);
            this.chkbProfileCycleDown.Checked += new RoutedEventHandler(this.ChkbProfile_Checked);
            this.chkbProfileCycleUp.Checked += new RoutedEventHandler(this.ChkbProfile_Checked);
            this.chkbProfileN.Checked += new RoutedEventHandler(this.ChkbProfile_Checked);

        }

        private void MenuProfile_Unloaded(object sender, RoutedEventArgs e)
        {
            //事件卸载-防止内存泄漏
            this.cmbbProfile.SelectionChanged -= new SelectionChangedEventHandler(this.CmbbProfile_SelectionChanged);
            this.chkbProfileDown.Checked -= new RoutedEventHandler(this.ChkbProfile_Checked);
            this.chkbProfileUp.Checked -= new RoutedEventHandler(this.ChkbProfile_Checked);
            this.chkbProfileCycleDown.Checked -= new RoutedEventHandler(this.ChkbProfile_Checked);
            this.chkbProfileCycleUp.Checked -= new RoutedEventHandler(this.ChkbProfile_Checked);
            this.chkbProfileN.Checked -= new RoutedEventHandler(this.ChkbProfile_Checked);
        }

        private void ThemeChanged()
        {
            // Dark mode uses a dark gray background (RGB 49,49,49, which is #313131) with white
            // text. Light mode swaps these, using white background with the same gray as the text
            // color. btnTip gets the matching hex string in its Tag.
            if (Global.theme.Mode == ThemeColorIndex.Dark)
            {
                this.btnTip.Tag = "#313131";
                this.cmbbProfile.Background = new SolidColorBrush(Color.FromRgb(49, 49, 49));
                this.cmbbProfile.Foreground = new SolidColorBrush(Global.COLOR_WHITE);
            }
            else
            {
                this.btnTip.Tag = "#F0F0F0";
                this.cmbbProfile.Background = new SolidColorBrush(Global.COLOR_WHITE);
                this.cmbbProfile.Foreground = new SolidColorBrush(Color.FromRgb(49, 49, 49));
            }
        }

        /// <summary>
        /// 初始化配置文件菜单界面
        /// </summary>
        private void InitPage()
        {
            // All five check boxes share switchMode, so the Checked handler reads switchMode.Mode
            // to learn which box is on.
            this.chkbProfileDown.DataContext = this.switchMode;
            this.chkbProfileUp.DataContext = this.switchMode;
            this.chkbProfileCycleDown.DataContext = this.switchMode;
            this.chkbProfileCycleUp.DataContext = this.switchMode;
            this.chkbProfileN.DataContext = this.switchMode;
        }

        private void ChkbProfile_Checked(object sender, RoutedEventArgs e)
        {
            // The profile combo box is shown only for mode N. Hidden keeps its layout space, so
            // the page does not shift.
            this.cmbbProfile.Visibility = this.switchMode.Mode == ProfileSwitchIndex.N ? Visibility.Visible : Visibility.Hidden;
            if (this.switchMode.Mode == ProfileSwitchIndex.N)
            {
                // For N, Save is enabled if the mode changed or the picked profile's ProfileId
                // differs from initialProfileId. For example, a key loaded as N with ProfileId 3,
                // with N kept and a profile of ProfileId 3 picked, leaves Save off.
                this.btnSave.IsEnabled = this.InitMode.Mode != this.switchMode.Mode || this.initialProfileId != ((ProfileInfomation)this.cmbbProfile.SelectedItem).ProfileId;
            }
            else
            {
                this.btnSave.IsEnabled = this.InitMode.Mode != this.switchMode.Mode;
            }
        }

        private void CmbbProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ReLoad setting ItemsSource to null gives index -1, which the check below ignores.
            int index = (sender as ComboBox).SelectedIndex;
            // 下拉项改变会回调一次-走这个if
            if (index == -1)
            {
                return;
            }

            // When initialProfileId is 0, the target is matched by ID against Data[1]. Otherwise it is
            // matched by ProfileId.
            if (this.initialProfileId == 0)
            {
                // In ID mode, Save is enabled only if the key is not already ProfileN or its
                // stored Data[1] differs from the picked profile's ID. For example, Data[1] = 5
                // and picking the profile with ID 5 disables Save.
                if (this._currentDevice.CurrentButton != null)
                {
                    if (this._currentDevice.CurrentButton.FunctionId == (int)FunctionIndex.ProfileN)
                    {
                        this.btnSave.IsEnabled = this._currentDevice.CurrentButton.Data[1] != this.listProfile[index].ID;
                    }
                    else
                    {
                        this.btnSave.IsEnabled = true;
                    }
                }
                else
                {
                    this.btnSave.IsEnabled = true;
                }
            }
            else
            {
                // In the ProfileId mode, any profile whose ProfileId differs from the loaded one
                // enables Save.
                this.btnSave.IsEnabled = this.initialProfileId != this.listProfile[index].ProfileId;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // 备份当前按键信息
            KeyButtonParamBase newKeyBP = new KeyButtonParamBase(this._currentDevice);
            // The new setting is based on the previous backup. The backup is then replaced with
            // the button's current state, so the report below and Cancel both refer to the state
            // just before this save.
            newKeyBP.Copy(this.buttonParamBackup);
            this.buttonParamBackup.Copy(this._currentDevice.CurrentButton);

            // A fresh array is all zeros. Only mode N writes into it, so the other four modes send
            // five zero bytes.
            newKeyBP.Data = new byte[5];
            newKeyBP.IsCustom = true;
            // A Mode of None matches no case, so FunctionId and Name keep the backup's values.
            switch ((ProfileSwitchIndex)this.switchMode.Mode)
            {
                case ProfileSwitchIndex.Down:
                    newKeyBP.Name = LangLibrary.Language.GetText(LangKey.ProfileDown);
                    newKeyBP.FunctionId = (int)FunctionIndex.ProfileDown;
                    break;
                case ProfileSwitchIndex.Up:
                    newKeyBP.Name = LangLibrary.Language.GetText(LangKey.ProfileUp);
                    newKeyBP.FunctionId = (int)FunctionIndex.ProfileUp;
                    break;
                case ProfileSwitchIndex.CycleDown:
                    newKeyBP.Name = LangLibrary.Language.GetText(LangKey.ProfileCycleDown);
                    newKeyBP.FunctionId = (int)FunctionIndex.ProfileCycleDown;
                    break;
                case ProfileSwitchIndex.CycleUp:
                    newKeyBP.Name = LangLibrary.Language.GetText(LangKey.ProfileCycleUp);
                    newKeyBP.FunctionId = (int)FunctionIndex.ProfileCycleUp;
                    break;
                case ProfileSwitchIndex.N:
                    ProfileInfomation profile = this.cmbbProfile.SelectedItem as ProfileInfomation;
                    // Data[0] holds the target's ProfileId. When that is 0, Data[1] also carries
                    // the profile ID, which is how ReLoad finds it again; for example, ProfileId 0
                    // with ID 5 gives {0, 5, 0, 0, 0}.
                    this.initialProfileId = newKeyBP.Data[0] = profile.ProfileId;
                    if (profile.ProfileId == 0) newKeyBP.Data[1] = (byte)profile.ID;
                    newKeyBP.Context = profile.Name;
                    newKeyBP.Name = profile.Name;
                    newKeyBP.FunctionId = (int)FunctionIndex.ProfileN;
                    break;
            }
            // Only after the device accepts the setting does the page adopt it as the new
            // baseline: InitMode and initialProfileId are updated, Save is disabled and Cancel is
            // enabled.
            if (this._currentDevice.SetKeyButtonFunction(newKeyBP, false))
            {

                // 保存成功之后-初始化界面数据
                this.InitMode.Mode = this.switchMode.Mode;
                ProfileInfomation profile = this.cmbbProfile.SelectedItem as ProfileInfomation;
                // SelectedItem is null when the combo box has no profiles, and then
                // initialProfileId keeps the value set in the N case or its older value.
                if (profile != null)
                {
                    this.initialProfileId = profile.ProfileId;
                }
                KeyButtonFunctionChanged(newKeyBP, this.buttonParamBackup);
                // 保存设置按键信息成功之后-更新界面
                this.btnSave.IsEnabled = false;
                this.btnCancel.IsEnabled = true; // 可以撤销按键的更改
            }
        }

        /// <summary>
        /// Records the button's current state, then sends the backup. If that succeeds, the change
        /// from the current state back to the backup is reported. Save is re-enabled so the undone
        /// choice can be saved again, and Cancel is disabled because the backup is not refreshed
        /// here.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            KeyButtonParamBase newKeyBP = new KeyButtonParamBase(this._currentDevice);
            newKeyBP.Copy(this._currentDevice.CurrentButton);
            if (this._currentDevice.SetKeyButtonFunction(this.buttonParamBackup, false))
            {
                KeyButtonFunctionChanged(this.buttonParamBackup, newKeyBP);
                this.btnSave.IsEnabled = true;
                this.btnCancel.IsEnabled = false; // 已经撤销-撤销按钮失效
            }
        }

        //重载
        public override void ReLoad()
        {
            // 等待0.1s -> 时间不够切换函数会加载不出配置文件序号
            System.Threading.Thread.Sleep(100);

            // 先将配置文件菜单复选框选中状态为初始状态
            this.switchMode.Mode = ProfileSwitchIndex.None;
            // With no current button, only the mode reset above takes effect; the buttons, backup
            // and combo box keep their earlier state.
            if (this._currentDevice.CurrentButton != null)
            {
                // 加载按键信息前备份按键当前状态
                this.buttonParamBackup = new KeyButtonParamBase(this._currentDevice);
                this.buttonParamBackup.Copy(this._currentDevice.CurrentButton);

                // 保存按键设置按钮
                this.btnSave.IsEnabled = false;
                // 取消按键设置按钮
                this.btnCancel.IsEnabled = false;
                // Every case sets InitMode and switchMode to the same value, and any other
                // function maps both to None.
                switch ((FunctionIndex)this._currentDevice.CurrentButton.FunctionId)
                {
                    case FunctionIndex.ProfileDown:
                        this.InitMode.Mode = this.switchMode.Mode = ProfileSwitchIndex.Down;
                        break;
                    case FunctionIndex.ProfileUp:
                        this.InitMode.Mode = this.switchMode.Mode = ProfileSwitchIndex.Up;
                        break;
                    case FunctionIndex.ProfileCycleDown:
                        this.InitMode.Mode = this.switchMode.Mode = ProfileSwitchIndex.CycleDown;
                        break;
                    case FunctionIndex.ProfileCycleUp:
                        this.InitMode.Mode = this.switchMode.Mode = ProfileSwitchIndex.CycleUp;
                        break;
                    case FunctionIndex.ProfileN:
                        // initialProfileId is read from Data[0] only for ProfileSwitch. For other functions
                        // it keeps its earlier value.
                        this.initialProfileId = this._currentDevice.CurrentButton.Data[0];
                        this.InitMode.Mode = this.switchMode.Mode = ProfileSwitchIndex.N;
                        break;
                    default:
                        this.switchMode.Mode = ProfileSwitchIndex.None;
                        this.InitMode.Mode = ProfileSwitchIndex.None;
                        break;
                }
                this.cmbbProfile.Visibility = this.switchMode.Mode == ProfileSwitchIndex.N ? Visibility.Visible : Visibility.Hidden;
                // Because the switch leaves InitMode equal to switchMode, this always sets Save to
                // disabled right after a reload.
                this.btnSave.IsEnabled = this.InitMode.Mode != this.switchMode.Mode;

                // The profile whose ID equals sel_profile_id is left out of the list.
                this.listProfile.Clear();
                foreach (ProfileBase profile in this._currentDevice.ObscProfiles)
                {
                    if (profile.ID != this._currentDevice.sel_profile_id) this.listProfile.Add(new ProfileInfomation(profile.ID, profile.ProfileId, profile.Name));
                }
                // Clearing the source first raises SelectionChanged with index -1. If no profiles
                // remain, the combo box stays empty and the N check box is disabled.
                this.cmbbProfile.ItemsSource = null;
                if (this.listProfile.Count > 0)
                {
                    this.cmbbProfile.ItemsSource = this.listProfile;
                    // i counts the profiles passed without a match. The match is by ID against
                    // Data[1] when initialProfileId is 0, and by ProfileId otherwise.
                    // initialProfileId starts at 0xFF, so before any ProfileN key is loaded, only
                    // a profile with ProfileId 0xFF can match.
                    int i = 0;
                    foreach (ProfileInfomation profile in this.listProfile)
                    {
                        if (this.initialProfileId == 0)
                        {
                            if (profile.ID == this._currentDevice.CurrentButton.Data[1])
                            {
                                this.cmbbProfile.SelectedItem = profile;
                                break;
                            }
                        }
                        else
                        {
                            if (profile.ProfileId == this.initialProfileId)
                            {
                                this.cmbbProfile.SelectedItem = profile;
                                break;
                            }
                        }
                        i++;
                    }
                    // If nothing matched, i equals the list count and the first profile is
                    // selected; for example, a list of 3 with no match gives i = 3, which selects
                    // listProfile[0].
                    if (i == this.listProfile.Count) this.cmbbProfile.SelectedItem = this.listProfile[0];
                    this.chkbProfileN.IsEnabled = true;
                }
                else
                {
                    this.chkbProfileN.IsEnabled = false;
                }
            }
        }

    }
}
