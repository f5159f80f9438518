/*
 * Hosts the settings dialog: a frame that shows one of four pages (General, Update, Notification,
 * About), chosen by side buttons. The pages are created once in InitDialog and reused, so each
 * instance persists between switches. SetCurrentPage disables the button of the page being shown.
 * It then hands the switch to the outgoing page's UnloadPage, which receives NavigatePageFunc to
 * navigate to and load the new page. Frame navigations other than new ones are cancelled, a
 * left-button press drags the window, and closing plays a scale-out animation before Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace OEMDriver
{
    /// <summary>
    /// 设置界面
    /// </summary>
    public partial class WndSettings : Window
    {
        /// <summary>
        /// The device passed in; it is handed only to the Update page.
        /// </summary>
        BelteTor.DeviceBase _currentDevice;

        public WndSettings(MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            InitializeComponent();
            InitDialog(mainWindow, device);

            this.SourceInitialized += new EventHandler(SettingsDlg_SourceInitialized);
            this.Loaded += new RoutedEventHandler(SettingsDlg_Loaded);
            this.Unloaded += new RoutedEventHandler(SettingsDlg_Unloaded);
        }

        /// <summary>
        /// Indexed by SettingsPageIndex. Its length comes from the Count member, which must stay
        /// last so that adding a page grows the array.
        /// </summary>
        private System.Windows.Controls.Page[] _settingsPages = new System.Windows.Controls.Page[(int)SettingsPageIndex.Count];
        private void SettingsDlg_SourceInitialized(object sender, EventArgs e)
        {
            UiLibrary.AnimationEffect.ScaleEasingAnimationShow(this, 0.5, 0.5, 0.0, 1.0, 5, new TimeSpan(0, 0, 0, 0, 250), null);
        }

        private void SettingsDlg_Loaded(object sender, RoutedEventArgs e)
        {
            this.frameSettings.Navigating += FrameSettings_Navigating;

            // A left-button press that reaches the window starts a drag of the whole dialog.
            this.MouseDown += delegate (object x, MouseButtonEventArgs y)
            {
                if (y.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
        }

        private void SettingsDlg_Unloaded(object sender, RoutedEventArgs e)
        {
            this.frameSettings.Navigating -= FrameSettings_Navigating;
        }

        private void FrameSettings_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Back, forward and refresh navigations are cancelled, so the frame changes page only
            // through the explicit Navigate calls in this class.
            e.Cancel = e.NavigationMode != NavigationMode.New;
        }
        private void InitDialog(MainWindow mainWindow, BelteTor.DeviceBase device)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Owner = mainWindow;
            this._currentDevice = device;
            this.ShowInTaskbar = false;

            this.btnUpdate.DataContext = Global.updateInfo;

            // Resource references let the close button follow later changes to theme and language
            // resources instead of keeping fixed values.
            this.btnClose.SetResourceReference(UiLibrary.OneImageButtonEx.HoverColorProperty, "Theme.Color.SecondBackground");
            this.btnClose.SetResourceReference(UiLibrary.ImageButtonBase.TipBackColorProperty, "Theme.Color.ThirdBackground");
            this.btnClose.SetResourceReference(Control.ForegroundProperty, "Theme.Color.Foreground");
            this.btnClose.SetResourceReference(UiLibrary.ImageButtonBase.TipStringProperty, "LangKey.Close");

            this._settingsPages[(int)SettingsPageIndex.General] = new PageSettingsGeneral();
            // Only the Update page receives this window and the device.
            this._settingsPages[(int)SettingsPageIndex.Update] = new PageSettingsUpdate(this, this._currentDevice);
            this._settingsPages[(int)SettingsPageIndex.Notification] = new PageSettingsNotification();
            this._settingsPages[(int)SettingsPageIndex.About] = new PageSettingsAbout();               

            // This runs from the constructor, before Loaded adds the Navigating filter; the first
            // navigation is a new one in any case.
            SetCurrentPage(SettingsPageIndex.General);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            UiLibrary.AnimationEffect.ScaleEasingAnimationShow(this, 0.5, 0.5, 1.0, 0.0, 5, new TimeSpan(0, 0, 0, 0, 250), CloseWindowScaleAnimation_Completed);
        }

        /// <summary>
        /// The same animated close as the close button, available to callers outside the window.
        /// </summary>
        public void CloseDialog()
        {
            UiLibrary.AnimationEffect.ScaleEasingAnimationShow(this, 0.5, 0.5, 1.0, 0.0, 5, new TimeSpan(0, 0, 0, 0, 250), CloseWindowScaleAnimation_Completed);
        }

        private void CloseWindowScaleAnimation_Completed(object sender, EventArgs e)
        {
            // Close rather than DialogResult, so the window works whether it was opened with Show
            // or ShowDialog.
            this.Close();
        }

        private enum SettingsPageIndex
        {
            General = 0,
            Update = 1,
            Notification = 2,
            About = 3,
            Count,
        }

        private void btnGeneral_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentPage(SettingsPageIndex.General);
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentPage(SettingsPageIndex.Update);
        }

        private void btnNotification_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentPage(SettingsPageIndex.Notification);
        }
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentPage(SettingsPageIndex.About);
        }

        /// <summary>
        /// Each case disables only the button of the page being shown, so clicking the active
        /// page's button is not possible.
        /// </summary>
        void SetCurrentPage(SettingsPageIndex page)
        {
            switch (page)
            {
                case SettingsPageIndex.General:
                    this.btnGeneral.IsEnabled = false;
                    this.btnUpdate.IsEnabled = true;
                    this.btnNotification.IsEnabled = true;
                    this.btnAboutUs.IsEnabled = true;
                    break;
                case SettingsPageIndex.Update:
                    this.btnGeneral.IsEnabled = true;
                    this.btnUpdate.IsEnabled = false;
                    this.btnNotification.IsEnabled = true;
                    this.btnAboutUs.IsEnabled = true;
                    break;
                case SettingsPageIndex.Notification:
                    this.btnGeneral.IsEnabled = true;
                    this.btnUpdate.IsEnabled = true;
                    this.btnNotification.IsEnabled = false;
                    this.btnAboutUs.IsEnabled = true;
                    break;
                case SettingsPageIndex.About:
                    this.btnGeneral.IsEnabled = true;
                    this.btnUpdate.IsEnabled = true;
                    this.btnNotification.IsEnabled = true;
                    this.btnAboutUs.IsEnabled = false;
                    break;
                default:
                    break;
            }

            //确保每次加载页面触发函数
            NavigationPage oldPage = this.frameSettings.Content as NavigationPage;
            // When a page is already shown, the old page decides when to switch by calling
            // NavigatePageFunc with the new page. The first call, with an empty frame, navigates
            // and loads directly. LoadPage runs on every switch, even for a page instance that was
            // shown before.
            if (oldPage != null)
            {
                oldPage.UnloadPage(NavigatePageFunc, _settingsPages[(int)page] as NavigationPage);
            }
            else
            {
                NavigationPage newPage = _settingsPages[(int)page] as NavigationPage;
                frameSettings.Navigate(newPage);
                newPage.LoadPage();
            }
        }

        /// <summary>
        /// Called back by the outgoing page's UnloadPage to show and load the next page.
        /// </summary>
        public void NavigatePageFunc(UiLibrary.FrameSubPage page)
        {
            frameSettings.Navigate(page);
            page.LoadPage();
        }
    }
}
