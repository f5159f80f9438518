/*
 * Lists a device's profiles and lets the user import, export, copy, rename and delete them from a
 * right-click menu, or swap two by dragging one onto another. The device holds three parallel
 * collections, ObscProfiles, ObscProfileBackup and ObscProfileInfo, which the editing operations
 * change together at the same index. RenumberProfiles keeps IDs equal to list positions, and the
 * menu and drop code use those IDs as indexes. Changed profiles are written to disk through
 * BackupHarddiskProfile, and several operations move the device selection sel_profile_id. Event
 * handlers, including class-level item-click events, are attached on load and removed on unload.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ToolLibrary;
using BelteTor;
using LangLibrary;
using UiLibrary;
using System.Windows.Media.Converters;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.IO;

namespace OEMDriver.Pages
{
    /// <summary>
    /// PageProfileConfig.xaml 的交互逻辑
    /// </summary>
    public partial class PageProfileConfig : Page
    {
        /// <summary>
        /// Created once in InitPage on lvProfile; its IndexUnderDragCursor gives the drop target
        /// row in LvOnboard_Drop.
        /// </summary>
        private ListViewDragDropManager<BelteTor.ProfileBase> _dragDefault;
        private MainWindow _mainwindow = null;
        private DeviceBase _currentDevice = null;
        /// <summary>
        /// Time of the last left press on any list item; LvOnboard_Drop measures from it how long
        /// the drag lasted.
        /// </summary>
        private long _keyDownTime = 0;

        /// <summary>
        /// Values double as context-menu item IDs: they are cast to int when the menu is built and
        /// cast back in ContextMenu_ButtonClick. The menu offers Import, Export, Copy, Rename and
        /// Delete.
        /// </summary>
        public enum ProfileOperation
        {
            Import,
            Export,
            Copy,
            Rename,
            LinkGame,
            DeleteLink,
            Delete,
            Onboard,
            UnOnboard
        }

        public PageProfileConfig(MainWindow mainwindow, DeviceBase device)
        {
            InitializeComponent();
            InitPage(mainwindow, device);
            Loaded += PageProfileConfig_Loaded;
            Unloaded += PageProfileConfig_Unloaded;
        }

        private void PageProfileConfig_Loaded(object sender, RoutedEventArgs e)
        {
            // ItemsSource is set first because LanguageChanged and ThemeChanged read it back as an
            // ObservableCollection. If it is not one, they skip the per-profile tooltip and icon
            // refresh.
            lvProfile.ItemsSource = _currentDevice.ObscProfiles;

            LanguageChanged();
            ThemeChanged();

            lvProfile.SelectionChanged += LvOnboard_SelectionChanged;
            lvProfile.DragOver += LvOnboard_DragOver;
            lvProfile.DragEnter += LvOnboard_DragEnter;
            lvProfile.Drop += LvOnboard_Drop;
            this.SizeChanged += PageProfileConfig_SizeChanged;

            // These events are raised through the class rather than this page, so the matching
            // unsubscribe in Unloaded is what stops a removed page from still reacting to item
            // clicks.
            UiLibrary.ListViewItemEventSetter.PreviewMouseRightButtonDown += LvDefault_PreviewMouseRightButtonDown;
            UiLibrary.ListViewItemEventSetter.PreviewMouseLeftButtonDown += LvDefault_PreviewMouseLeftButtonDown;
            lvProfile.Focus();
        }

        private void PageProfileConfig_Unloaded(object sender, RoutedEventArgs e)
        {
            lvProfile.SelectionChanged -= LvOnboard_SelectionChanged;
            lvProfile.DragOver -= LvOnboard_DragOver;
            lvProfile.DragEnter -= LvOnboard_DragEnter;
            lvProfile.Drop -= LvOnboard_Drop;
            this.SizeChanged -= PageProfileConfig_SizeChanged;

            UiLibrary.ListViewItemEventSetter.PreviewMouseRightButtonDown -= LvDefault_PreviewMouseRightButtonDown;
            UiLibrary.ListViewItemEventSetter.PreviewMouseLeftButtonDown -= LvDefault_PreviewMouseLeftButtonDown;
        }

        private void PageProfileConfig_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the list at the main window's height less 200, however large the page itself
            // becomes.
            lvProfile.MaxHeight = Global.MainWnd.Height - 200;
        }

        private void InitPage(MainWindow mainwindow, DeviceBase device)
        {
            _mainwindow = mainwindow;
            _currentDevice = device;
            lvProfile.DataContext = device;

            _dragDefault = new ListViewDragDropManager<ProfileBase>(lvProfile);
            _dragDefault.DisableDrop = false;
            _dragDefault.ShowDragAdorner = false;
            _dragDefault.SetDrop(true);
        }

        private void LanguageChanged()
        {
            ObservableCollection<ProfileBase> items = lvProfile.ItemsSource as ObservableCollection<ProfileBase>;
            if (null != items)
            {
                foreach (BelteTor.ProfileBase item in items)
                {
                    item.SetToolTip();
                }
            }

            if (lvProfile.SelectedItem != null)
            {
                lvProfile.ScrollIntoView(lvProfile.SelectedItem);
            }
        }

        /// <summary>
        /// Dark mode gets light text on a dark list, and any other mode gets the reverse; each
        /// profile's icon is then redrawn for the mode.
        /// </summary>
        private void ThemeChanged()
        {
            if (Global.theme.Mode == ThemeColorIndex.Dark)
            {
                lvProfile.Foreground = new SolidColorBrush(Global.COLOR_WHITE);
                lvProfile.Background = new SolidColorBrush(Color.FromRgb(0x2b, 0x2b, 0x2b));
                lvProfile.BorderBrush = new SolidColorBrush(Color.FromRgb(0x21, 0x21, 0x21));
            }
            else
            {
                lvProfile.Foreground = new SolidColorBrush(Global.COLOR_BLACK);
                lvProfile.Background = new SolidColorBrush(Color.FromRgb(0xf0, 0xf0, 0xf0));
                lvProfile.BorderBrush = new SolidColorBrush(Color.FromRgb(0xe0, 0xe0, 0xe0));
            }

            ObservableCollection<ProfileBase> items = lvProfile.ItemsSource as ObservableCollection<ProfileBase>;
            if (null != items)
            {
                foreach (BelteTor.ProfileBase item in items)
                {
                    item.SetIcon(Global.theme.Mode);
                }
            }
        }

        private void LvDefault_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            if (null != item)
            {
                ProfileBase profile = item.DataContext as ProfileBase;

                // DpiX of the screen context converts PointToScreen's device pixels into 96-DPI
                // units. For example, at 144 DPI a screen X of 300 becomes 200.
                var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                float dpi = g.DpiX;//缩放比率
                // The menu opens this far left of the item's top-left corner: -141 for English and
                // -181 for other languages. The width passed to the menu is that distance less 11,
                // that is 130 or 170.
                int length = -141;
                if (LangLibrary.Language.LangId == LanguageIndex.EN)
                {
                    length = -141;
                }
                else
                {
                    length = -181;
                }
                Point point = new Point(length, 0);
                point = item.PointToScreen(point);//开始按键的位置
                point.X = (point.X * 96.0 / dpi);
                point.Y = (point.Y * 96.0 / dpi);

                int profileID = profile.ID;

                // Each item carries the profile's list index as its Tag, so the click comes back
                // as a MutiParam; the menu is as wide as the offset leaves left of the item.
                List<ContextMenuParam> listParam = new List<ContextMenuParam>()
                {
                    new ContextMenuParam((int)ProfileOperation.Import, LangLibrary.Language.GetText(LangKey.Import), profileID),
                    new ContextMenuParam((int)ProfileOperation.Export, LangLibrary.Language.GetText(LangKey.Export), profileID),
                    new ContextMenuParam((int)ProfileOperation.Copy, LangLibrary.Language.GetText(LangKey.Copy), profileID),
                    new ContextMenuParam((int)ProfileOperation.Rename, LangLibrary.Language.GetText(LangKey.Rename), profileID),
                    new ContextMenuParam((int)ProfileOperation.Delete, LangLibrary.Language.GetText(LangKey.Delete), profileID, _currentDevice.ObscProfiles.Count > 1),
                };
                WndContextMenu menu = new WndContextMenu(point, listParam, item, -length - 11);
                menu.ContextParam = item;
                menu.ButtonClick = ContextMenu_ButtonClick;
                menu.ContextMenuClosed = ContextMenu_Closed;
                menu.Show();

                // Marking the press handled keeps the list's own right-button handling from
                // running.
                e.Handled = true;
            }
            
        }

        private void ContextMenu_ButtonClick(object sender, RoutedEventArgs e)
        {
            // param.ID holds the ProfileOperation and param.Context holds the profile index given
            // when the menu was built.
            MutiParam param = (sender as Button).Tag as MutiParam;
            int id = param.Context;
            switch ((ProfileOperation)param.ID)
            {
                case ProfileOperation.Import:
                    ProfileOperationImport(_currentDevice, id, _currentDevice.ObscProfiles[id].ProfileId);
                    break;
                case ProfileOperation.Export:
                    ProfileOperationExport(_currentDevice, id);
                    break;
                case ProfileOperation.Copy:
                    ProfileOperationCopy(_currentDevice, id);
                    break;
                case ProfileOperation.Rename:
                    ProfileOperationRename(_currentDevice, id);
                    break;
                case ProfileOperation.Delete:
                    // Delete may move id down to the new last position, and the list selection
                    // goes to that index.
                    ProfileOperationDelete(_currentDevice, ref id);
                    lvProfile.SelectedIndex = id;
                    break;
            }
        }

        private void LvDefault_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            if (null != item)
            {
                TimerEx.GetCurrentTime(out _keyDownTime);
            }
        }

        /// <summary>
        /// Expects a ListViewItem whose DataContext is the profile, and redraws that profile's icon
        /// for the current theme.
        /// </summary>
        private void ContextMenu_Closed(object sender)
        {
            ListViewItem listViewItem = sender as ListViewItem;
            ProfileBase profile = listViewItem.DataContext as ProfileBase;
            if (null != profile)
            {
                profile.SetIcon(Global.theme.Mode);
            }
        }

        public void btnCustom_Click(object sender, RoutedEventArgs e)
        {

        }

        

        /// <summary>
        /// Replaces the function settings of the profile at index id with those read from a profile
        /// XML file. The name becomes the file's profile name plus a fixed suffix.
        /// </summary>
        private void ProfileOperationImport(DeviceBase device, int id, byte profileId)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            //设置文件过滤器  
            openFileDialog.RestoreDirectory = true;
            openFileDialog.InitialDirectory = Global.AppDirectory;
            // DefaultExt and Filter both use ProfileBase.FILE_EXT, so only files with that
            // extension are listed.
            openFileDialog.DefaultExt = string.Format(".{0}", ProfileBase.FILE_EXT);
            openFileDialog.Filter = string.Format("Profile File|*.{0}", ProfileBase.FILE_EXT);
            bool? dialogResult = openFileDialog.ShowDialog();
            if (dialogResult == true)
            {
                ProfileBase profile = device.CreateProfile(XmlHelper.DecodeXml<BelteTor.ProfileBase>(openFileDialog.FileName));
                string name = string.Format("{0} - 导入", profile.Name);
                ProfileBase profileTarget = device.ObscProfiles[id];
                ProfileInfomation infomation = device.ObscProfileInfo[id];
                profileTarget.CopyFunctionParam(profile);
                profileTarget.Name = name;
                profileTarget.SetToolTip();
                profileTarget.SetIcon(Global.theme.Mode);
                // The backup is replaced by a fresh clone so it matches the imported settings; the
                // info entry and the disk copy then take the new name and settings.
                device.ObscProfileBackup[id] = device.Clone<BelteTor.ProfileBase>(profileTarget);
                infomation.Name = name;
                device.BackupHarddiskProfile(id, profileTarget);
                // A different index is made the selection. If id is already selected,
                // ProfileSelectedChanged is called with the given profileId and with id as both
                // index arguments.
                if (id != device.sel_profile_id)
                {
                    device.sel_profile_id = id;
                }
                else
                {
                    device.ProfileSelectedChanged(profileId, id, id);
                }
            }
        }

        private void ProfileOperationExport(DeviceBase device, int id)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = "";
            ProfileBase profile = device.ObscProfiles[id];
            saveDialog.FileName = profile.Name;
            saveDialog.DefaultExt = string.Format(".{0}", ProfileBase.FILE_EXT);
            saveDialog.Filter = string.Format("Profile File|*.{0}", ProfileBase.FILE_EXT);
            saveDialog.InitialDirectory = Global.AppDirectory;
            bool? dialogResult = saveDialog.ShowDialog();
            if (dialogResult == true)
            {
                // The object returned by profile.Standardization() is what gets serialized to the
                // chosen path.
                XmlHelper.SaveObjectAsXml(profile.Standardization(), saveDialog.FileName);
            }
        }

        private void ProfileOperationCopy(DeviceBase device, int id)
        {
            byte linkGameIndex = 0x00;                                                  //所有的配置文件都不跟随游戏
            // The copy takes the next index. With three profiles (0 to 2) it gets 3, is appended
            // to all three lists and is written to disk under that number, which keeps IDs equal
            // to positions.
            int deviceProfileId = device.ObscProfiles.Count;
            string name = string.Format("{0} - {1}", device.ObscProfiles[id].Name, LangLibrary.Language.GetText(LangKey.Copy));
            ProfileBase profile = device.CreateProfile(deviceProfileId, linkGameIndex, name, false);
            profile.CopyFunctionParam(device.ObscProfiles[id]);
            profile.SetToolTip();
            profile.SetIcon(Global.theme.Mode);
            device.ObscProfiles.Add(profile);
            device.ObscProfileBackup.Add(device.Clone<BelteTor.ProfileBase>(profile));

            device.ObscProfileInfo.Add(new ProfileInfomation(deviceProfileId, linkGameIndex, name));
            device.BackupHarddiskProfile(deviceProfileId, profile);

            lvProfile.SelectedIndex = deviceProfileId;
        }

        /// <summary>
        /// Asks for the new name with the program's name dialog and stores it in the profile, its
        /// backup, its info and the disk copy.
        /// </summary>
        private void ProfileOperationRename(DeviceBase device, int id)
        {
            string name = device.ObscProfiles[id].Name;
            WndNewMacro dlg = new WndNewMacro(name, LangLibrary.Language.GetText(LangKey.Rename)) { ShowInTaskbar = false, Owner = _mainwindow };
            if (dlg.ShowDialog() == true)
            {
                device.ObscProfiles[id].Name = dlg.Info;
                device.ObscProfiles[id].SetToolTip();
                device.ObscProfileBackup[id].Name = dlg.Info;
                device.ObscProfileInfo[id].Name = dlg.Info;
                // The disk copy is written from the backup entry, which already carries the new
                // name.
                device.BackupHarddiskProfile(id, device.ObscProfileBackup[id]);
            }
        }

        private void ProfileOperationLinkGame(DeviceBase device, int id, byte profileId)
        {

        }

        /// <summary>
        /// Redraws the icon, writes the profile to disk and replaces its backup with a clone, then
        /// reselects the profile the same way ProfileOperationImport does.
        /// </summary>
        private void ProfileOperationDeleteLink(DeviceBase device, int id, byte profileId)
        {
            ProfileBase profile = device.ObscProfiles[id];
            profile.SetIcon(Global.theme.Mode);
            device.BackupHarddiskProfile(id, profile);
            device.ObscProfileBackup[id] = device.Clone<BelteTor.ProfileBase>(profile);

            if (id != device.sel_profile_id)
            {
                device.sel_profile_id = id;
            }
            else
            {
                device.ProfileSelectedChanged(profileId, id, id);
            }
        }

        /// <summary>
        /// IDs of the profiles, their infos and backups become list positions, and each profile's
        /// disk copy is written under its ID.
        /// </summary>
        private static void RenumberProfiles(DeviceBase device)
        {
            int index = 0;
            foreach (ProfileBase item in device.ObscProfiles)
            {
                item.ID = index;
                // Info and backup are indexed by the profile's position, so all three collections
                // must share length and order; a shorter one throws ArgumentOutOfRangeException.
                device.ObscProfileInfo[index].ID = index;
                device.ObscProfileBackup[index].ID = index;
                device.BackupHarddiskProfile(item.ID, item);
                index++;
            }
        }

        private void ProfileOperationDelete(DeviceBase device, ref int id)
        {
            int count = device.ObscProfileInfo.Count;
            // With no profile or only one, nothing is deleted and id stays unchanged.
            if (0 >= count || 1 == count)
            {
                return;
            }

            int front_sel_profile_id = device.sel_profile_id;
            device.sel_profile_id = 0;                                                          //选第一个标签
            // The device is told to delete the profile by its ProfileId before the entry leaves
            // the three lists. All disk copies are then deleted, and RenumberProfiles rewrites the
            // remaining ones under their new positions.
            device.HidDevice.SetProfileDelete(device.ObscProfiles[id].ProfileId);
            device.ObscProfiles.Remove(device.ObscProfiles[id]);
            device.ObscProfileBackup.Remove(device.ObscProfileBackup[id]);
            device.ObscProfileInfo.Remove(device.ObscProfileInfo[id]);
            device.DeleteAllHarddiskProfile(device.profileDirectory);

            RenumberProfiles(device);

            // Keeps the selection on the same profile where possible. With four profiles and index
            // 2 selected, deleting 1 selects 1 (the old 2), deleting 2 selects 1, deleting 3
            // leaves 2, and a selected 0 stays 0.
            if (id <= front_sel_profile_id && front_sel_profile_id > 0)
            {
                device.sel_profile_id = front_sel_profile_id - 1;
            }
            else
            {
                device.sel_profile_id = front_sel_profile_id;
            }

            // Clamps id to the new last index; deleting index 3 of four leaves id at 2.
            if (id >= device.ObscProfiles.Count)
            {
                id = device.ObscProfiles.Count - 1;
            }
        }

        private void ProfileOperationOnboard(DeviceBase device, int id)
        {
            
        }

        /// <summary>
        /// Rebuilds the list from clones. A first pass clones every profile with IDs 0 to n-1, and
        /// a second pass clones them again with IDs n to 2n-1, zeroing the ProfileId of each live
        /// profile whose ProfileId matches the one at id.
        /// </summary>
        private void ProfileOperationUnonboard(DeviceBase device, int id)
        {
            byte delete_profile_display_id = device.ObscProfiles[id].ProfileId;                 //要删除的驱动显示id
            device.ObscProfiles[id].SetToolTip();
            int front_sel_profile_id = device.ObscProfiles[id].ProfileId;                       //选中的驱动显示id

            ObservableCollection<ProfileBase> profiles = new ObservableCollection<ProfileBase>();
            ObservableCollection<ProfileInfomation> profile_infos = new ObservableCollection<ProfileInfomation>();

            int offset_id = 0;
            foreach (ProfileBase profile in device.ObscProfiles)
            {
                ProfileBase temp = device.Clone<BelteTor.ProfileBase>(profile);
                temp.ID = offset_id;
                profiles.Add(temp);
                profile_infos.Add(new ProfileInfomation(offset_id, temp.ProfileId, temp.Name));
                offset_id++;
            }

            int pos_id = 0;
            foreach (ProfileBase profile in device.ObscProfiles)
            {
                if (profile.ProfileId == front_sel_profile_id)
                {
                    // pos_id is the matching profile's list position. With three profiles and a
                    // match in the second, offset_id is 4 at that point, giving 1.
                    pos_id = offset_id - device.ObscProfiles.Count;
                    profile.ProfileId = 0x00;
                }
                ProfileBase temp = device.Clone<BelteTor.ProfileBase>(profile);
                temp.ID = offset_id;
                profiles.Add(temp);
                profile_infos.Add(new ProfileInfomation(offset_id, temp.ProfileId, temp.Name));
                offset_id++;
            }

            offset_id = 0;
            // Only the first n clones, those from the first pass, are copied back into the live
            // profiles.
            foreach (ProfileBase profile in profiles)
            {
                if (offset_id >= device.ObscProfiles.Count)
                {
                    break;
                }
                device.ObscProfiles[offset_id].Copy(profile);
                device.ObscProfiles[offset_id].SetToolTip();
                device.ObscProfiles[offset_id].SetIcon(Global.theme.Mode);
                offset_id++;
            }

            // The backup becomes a clone of the updated list, the info becomes the list built over
            // both passes, and the selection becomes pos_id. The device is then told to delete the
            // ProfileId saved at the start.
            device.ObscProfileBackup = device.Clone<ObservableCollection<BelteTor.ProfileBase>>(device.ObscProfiles);
            device.ObscProfileInfo = profile_infos;
            device.sel_profile_id = pos_id;
            device.HidDevice.SetProfileDelete(delete_profile_display_id);
        }

        private void Task_OperateProfile(object obj)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                
            })).Completed += Task_OperateProfile_Completed;
        }

        public void Task_OperateProfile_Completed(object sender, EventArgs e)
        {
            
        }

        private void LvOnboard_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView item = sender as ListView;
            // Dropping is enabled once a row is selected, since LvOnboard_Drop takes the dragged
            // profile from SelectedItem.
            if (item.SelectedIndex >= 0)
            {
                item.AllowDrop = true;
            }
        }

        public void SetListViewFocus()
        {
            lvProfile.Focus();
        }

        private void LvOnboard_DragOver(object sender, DragEventArgs e)
        {
            int selectedIndex = _dragDefault.IndexUnderDragCursor;
        }

        private void LvOnboard_DragEnter(object sender, DragEventArgs e)
        {

        }

        private void LvOnboard_Drop(object sender, DragEventArgs e)
        {
            // startIndex is the selected profile's ID, which assumes IDs equal list positions, as
            // the delete and swap renumbering keep.
            ProfileBase dragged = (sender as ListView).SelectedItem as ProfileBase;
            int startIndex = dragged.ID;
            int endIndex = _dragDefault.IndexUnderDragCursor;

            // A -1 from either index, or a drop on the dragged row itself, leaves nothing to swap.
            if (-1 == endIndex || -1 == startIndex || startIndex == endIndex)
            {
                return;
            }

            // ListViewDragDropManager has already moved the dragged row from startIndex to
            // endIndex; it goes back, so the list is as before unless the swap is confirmed.
            _currentDevice.ObscProfiles.Move(endIndex, startIndex);
            lvProfile.SelectedItem = dragged;

            // A drag shorter than 300 ms since the last left press on an item counts as no swap,
            // and the restored order stays.
            int millisecond = 0;
            TimerEx.GetTimeCost(_keyDownTime, out millisecond);
            if (300 > millisecond)
            {
                return;
            }

            // After the move back, startIndex and endIndex again name the dragged and target
            // profiles, and the confirmation shows both by name.
            string msg = string.Format("{0}\"{1}\" {2}\"{3}\"", LangLibrary.Language.GetText(LangKey.Hint_WhetherExchange), _currentDevice.ObscProfiles[startIndex].Name, LangLibrary.Language.GetText(LangKey.and), _currentDevice.ObscProfiles[endIndex].Name);
            DlgMsgBox dlg = new DlgMsgBox(msg, "", 1);
            dlg.ShowInTaskbar = false;
            dlg.Owner = _mainwindow;
            if (true != dlg.ShowDialog())
            {
                return;
            }

            // Moving the lower profile to the higher place shifts the higher one down by one,
            // from where it moves to the lower place: the two change places in all three lists.
            ProfileBase current = _currentDevice.CurrentProfile;
            // Example: swapping 1 and 3 in [a, b, c, d], Move(1, 3) gives [a, c, d, b], then
            // Move(2, 1) gives [a, d, c, b].
            int low = Math.Min(startIndex, endIndex);
            int high = Math.Max(startIndex, endIndex);
            _currentDevice.ObscProfiles.Move(low, high);
            _currentDevice.ObscProfiles.Move(high - 1, low);
            _currentDevice.ObscProfileBackup.Move(low, high);
            _currentDevice.ObscProfileBackup.Move(high - 1, low);
            _currentDevice.ObscProfileInfo.Move(low, high);
            _currentDevice.ObscProfileInfo.Move(high - 1, low);

            // IDs and disk copies are renumbered to list positions, and the device's selection
            // follows its profile to the new place.
            RenumberProfiles(_currentDevice);
            _currentDevice.sel_profile_id = _currentDevice.ObscProfiles.IndexOf(current);
            lvProfile.SelectedItem = dragged;
        }

        private void lvOnboard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking every key press and release handled in the preview phase keeps the list's
            // own key handling, such as moving the selection with arrow keys, from running.
            e.Handled = true;
        }

        private void lvOnboard_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
