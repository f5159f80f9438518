/*
 * Backs the general settings page, whose language, auto-start, exit-mode and theme controls write
 * their choices to shared Global state, the ini file or the BelteTor native functions. The
 * constructor runs InitPage first, filling the language list and setting every control from the
 * current settings, and only then registers the Loaded and Unloaded handlers. The change handlers
 * are attached on Loaded and removed on Unloaded. Because of that order, setting the controls
 * during start-up never triggers a save. The two auto-start check boxes together choose one of
 * three launch modes: 0, 1 or 2.
 */
using LangLibrary;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ToolLibrary;

namespace OEMDriver
{
    /// <summary>
    /// PageSettingsGeneral.xaml 的交互逻辑
    /// </summary>
    public partial class PageSettingsGeneral : NavigationPage
    {
        public override PageIndex PageId { get { return PageIndex.Settings; } }

        public PageSettingsGeneral()
        {
            this.InitializeComponent();
            // InitPage sets SelectedIndex and IsChecked before any change handler is attached, so
            // filling the controls does not write settings back or call SetAutoLanchMode.
            InitPage();

            this.Loaded += PageSettingsGeneral_Loaded;
            this.Unloaded += PageSettingsGeneral_Unloaded;
        }

        private void PageSettingsGeneral_Loaded(object sender, RoutedEventArgs e)
        {
            // Attaching here, not in the constructor, keeps the handlers away from the values
            // InitPage assigned.
            this.cmbbLanguage.SelectionChanged += CmmbLanguage_SelectionChanged;
            this.chkbAutoRun.Checked += ChkbAutoRun_CheckChanged;
            this.chkbAutoRun.Unchecked += ChkbAutoRun_CheckChanged;
            this.chkbAutoMin.Checked += ChkbAutoMin_CheckChanged;
            this.chkbAutoMin.Unchecked += ChkbAutoMin_CheckChanged;
            this.radioMin.Checked += RadioExitMode_Checked;
            this.radioExit.Checked += RadioExitMode_Checked;
            this.radioDark.Checked += RadioTheme_Checked;
            this.radioLight.Checked += RadioTheme_Checked;
        }

        private void PageSettingsGeneral_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes exactly the handlers added on Loaded, so each load of the page leaves one
            // subscription per event rather than stacking duplicates.
            this.cmbbLanguage.SelectionChanged -= CmmbLanguage_SelectionChanged;
            this.chkbAutoRun.Checked -= ChkbAutoRun_CheckChanged;
            this.chkbAutoRun.Unchecked -= ChkbAutoRun_CheckChanged;
            this.chkbAutoMin.Checked -= ChkbAutoMin_CheckChanged;
            this.chkbAutoMin.Unchecked -= ChkbAutoMin_CheckChanged;
            this.radioMin.Checked -= RadioExitMode_Checked;
            this.radioExit.Checked -= RadioExitMode_Checked;
            this.radioDark.Checked -= RadioTheme_Checked;
            this.radioLight.Checked -= RadioTheme_Checked;
        }

        private void RadioExitMode_Checked(object sender, RoutedEventArgs e)
        {
            // Only Checked is hooked, so the button that just became selected decides the mode:
            // radioExit gives Exit, and any other sender, here radioMin, gives Minimised.
            Global.exitMode.Mode = (sender == this.radioExit) ? ExitModeIndex.Exit : ExitModeIndex.Minimised;
            Global.ExitModeChanged(Global.exitMode.Mode);
        }

        private void RadioTheme_Checked(object sender, RoutedEventArgs e)
        {
            // As with the exit mode, radioDark gives Dark and the other button of the pair gives
            // Light.
            Global.theme.Mode = (sender == this.radioDark) ? UiLibrary.ThemeColorIndex.Dark : UiLibrary.ThemeColorIndex.Light;
        }

        public override void PreInit()
        {

        }

        private void CmmbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbb = sender as ComboBox;
            int index = cmbb.SelectedIndex;
            // The IsDropDownOpen test means only a pick made from the open list is acted on, and
            // the index is -1 when the selection is cleared.
            if (index >= 0 && cmbb.IsDropDownOpen)
            {
                // The index maps straight into LangLibrary.Language.AllLanguages because the combo items were
                // built from that list in the same order.
                Global.Ini.SetValue("System", "Language", LangLibrary.Language.AllLanguages[index].ToString());
                // The choice is saved to the ini file before the language is switched, and the
                // LanguageChanged listeners are told last, so they read the new language.
                LangLibrary.Language.SetLanguage(LangLibrary.Language.AllLanguages[index]);
                if (Global.LanguageChanged != null)
                {
                    Global.LanguageChanged();
                }
            }
        }

        private void ChkbAutoRun_CheckChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk.IsChecked == true)
            {
                chkbAutoMin.IsEnabled = true;
                // Auto-run on with auto-minimise checked selects launch mode 2; auto-run on with
                // it unchecked selects mode 1.
                if (chkbAutoMin.IsChecked == true)
                    BelteTor.TgFunction.SetAutoLanchMode(2, Marshal.StringToHGlobalUni(Global.DRIVER_NAME), Marshal.StringToHGlobalUni(Global.AppPath));
                else
                    BelteTor.TgFunction.SetAutoLanchMode(1, Marshal.StringToHGlobalUni(Global.DRIVER_NAME), Marshal.StringToHGlobalUni(Global.AppPath));
            }
            else
            {
                // With auto-run off, auto-minimise is greyed out and mode 0 is sent whatever its
                // check state.
                chkbAutoMin.IsEnabled = false;
                BelteTor.TgFunction.SetAutoLanchMode(0, Marshal.StringToHGlobalUni(Global.DRIVER_NAME), Marshal.StringToHGlobalUni(Global.AppPath));
            }
        }

        private void ChkbAutoMin_CheckChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            // This box is enabled only while auto-run is checked, so it picks between modes 2 and
            // 1, never 0.
            if (chk.IsChecked == true)
                BelteTor.TgFunction.SetAutoLanchMode(2, Marshal.StringToHGlobalUni(Global.DRIVER_NAME), Marshal.StringToHGlobalUni(Global.AppPath));
            else
                BelteTor.TgFunction.SetAutoLanchMode(1, Marshal.StringToHGlobalUni(Global.DRIVER_NAME), Marshal.StringToHGlobalUni(Global.AppPath));
        }

        private void InitPage()
        {
            List<string> lstLangs = new List<string>();
            // Names are added in the order of AllLanguages, which is what lets a combo index be
            // used directly as an index into that list.
            foreach (LanguageIndex index in LangLibrary.Language.AllLanguages)
            {
                lstLangs.Add(LangLibrary.Language.LanguageName(index));
            }
            this.cmbbLanguage.ItemsSource = lstLangs;
            // IndexOf gives -1 when the current language is not in AllLanguages, which leaves the
            // combo with no selection.
            this.cmbbLanguage.SelectedIndex = LangLibrary.Language.AllLanguages.IndexOf(LangLibrary.Language.LangId);

            this.radioMin.DataContext = Global.exitMode;
            this.radioExit.DataContext = Global.exitMode;

            this.radioDark.DataContext = Global.theme;
            this.radioLight.DataContext = Global.theme;
            // IsChecked is set explicitly from the current modes, in addition to the DataContext
            // assignments above.
            this.radioMin.IsChecked = Global.exitMode.Mode == ExitModeIndex.Minimised;
            this.radioExit.IsChecked = Global.exitMode.Mode == ExitModeIndex.Exit;
            this.radioDark.IsChecked = Global.theme.Mode == UiLibrary.ThemeColorIndex.Dark;
            this.radioLight.IsChecked = Global.theme.Mode == UiLibrary.ThemeColorIndex.Light;

            // The stored mode is translated back to box states: 0 means auto-run off, 1 means run,
            // 2 means run minimised. Any other value leaves both boxes as they are.
            int autoLanchMode = BelteTor.TgFunction.GetAutoLanchMode(Marshal.StringToHGlobalUni(Global.DRIVER_NAME));
            switch (autoLanchMode)
            {
                case 0:
                    this.chkbAutoRun.IsChecked = false;
                    // In mode 0 auto-minimise is shown checked but disabled, matching the rule in
                    // ChkbAutoRun_CheckChanged.
                    this.chkbAutoMin.IsChecked = true;
                    this.chkbAutoMin.IsEnabled = false;
                    break;
                case 1:
                    this.chkbAutoRun.IsChecked = true;
                    this.chkbAutoMin.IsChecked = false;
                    break;
                case 2:
                    this.chkbAutoRun.IsChecked = true;
                    this.chkbAutoMin.IsChecked = true;
                    break;
            }
        }
    }
}
