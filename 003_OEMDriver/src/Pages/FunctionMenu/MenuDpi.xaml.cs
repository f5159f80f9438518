/*
 * Lets the user set a key button to one of four DPI functions: a sniper DPI chosen from 100 to
 * 1200, cycle up, step up or step down. MenuDpi is an empty MenuBase subclass, and MenuDpiJm holds
 * the whole page. ReLoad copies the current button into buttonParamBackup, works out the starting
 * mode from its FunctionId, selects the combo boxes, reads the isXY flag from the device ini, and
 * lists the profile's DPI levels. The selection handlers act only while a drop-down is open, so
 * the selections set in ReLoad leave the Save state as ReLoad set it. Save sends the encoded
 * choice and keeps the replaced state so Cancel can restore it.
 */
using BelteTor;
using LangLibrary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using UiLibrary;

namespace OEMDriver.Pages.FunctionMenu
{
    public class MenuDpi : MenuBase
    {
        public MenuDpi()
        {

        }
    }

    public partial class MenuDpiJm : MenuDpi
    {
        /// <summary>
        /// Whether the profile stores separate X and Y values for each DPI level; ShowDpiLevel uses
        /// it to pick the label format.
        /// </summary>
        private bool _isXY = false;

        /// <summary>
        /// Ordered like DpiSelectedMode and the cmbbDpi item values, so one index selects both the
        /// mode and its function id.
        /// </summary>
        private FunctionIndex[] _dpiFunctionIndex = new FunctionIndex[4]
        {
            FunctionIndex.DpiOTF1,FunctionIndex.DpiStageCycleUp,FunctionIndex.DpiStageUp,FunctionIndex.DpiStageDown
        };

        private enum DpiSelectedMode
        {
            Sniper = 0,
            DpiCycleUp,
            DpiUp,
            DpiDown,
        }

        /// <summary>
        /// Mode of the button as last loaded or saved; the handlers compare the selection with it
        /// to decide whether Save is on.
        /// </summary>
        private DpiSelectedMode _initDpiMode = DpiSelectedMode.Sniper;
        private int _dpiX = 0;
        public int DpiX
        {
            get => _dpiX;
            set
            {
                // Notifies on every assignment, even when the value is unchanged. Save writes DpiX
                // into Data bytes 2-3.
                _dpiX = value;
                NotifyPropertyChanged(nameof(DpiX));
            }
        }
        private int _dpiY = 0;
        public int DpiY
        {
            get => _dpiY;
            set
            {
                _dpiY = value;
                NotifyPropertyChanged(nameof(DpiY));
            }
        }
        public MenuDpiJm(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();

            // The handlers are attached on Loaded and removed on Unloaded, so they exist only
            // while the page is shown.
            Loaded += MenuDpi_Loaded;
            Unloaded += MenuDpi_Unloaded;
        }

        private void MenuDpi_Loaded(object sender, RoutedEventArgs e)
        {
            cmbbDpi.SelectionChanged += CmbbDpi_SelectionChanged;
            cmbbSniper.SelectionChanged += CmbbSniper_SelectionChanged;
        }

        private void MenuDpi_Unloaded(object sender, RoutedEventArgs e)
        {
            cmbbDpi.SelectionChanged -= CmbbDpi_SelectionChanged;
            cmbbSniper.SelectionChanged -= CmbbSniper_SelectionChanged;
        }

        private void InitPage()
        {
            // Only cmbbDpi gets this page as its DataContext; cmbbSniper is filled directly below.
            cmbbDpi.DataContext = this;

            // The XAML item template shows the language resource each key names.
            ObservableCollection<KeyValuePair<string, int>> source = new ObservableCollection<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("LangKey.Sniper",0 ),
                new KeyValuePair<string, int>("LangKey.DpiStageCycleUp",1 ),
                new KeyValuePair<string, int>("LangKey.DpiStageUp",2 ),
                new KeyValuePair<string, int>("LangKey.DpiStageDown",3 ),
            };

            cmbbDpi.ItemsSource = source;

            // Entry i holds (i+1)*100, so the index of a sniper value is value/100-1.
            List<string> sniperValueList = new List<string>();
            for (int i = 1; i <= 12; i++)
            {
                sniperValueList.Add($"{i * 100}");
            }

            cmbbSniper.ItemsSource = sniperValueList;
            // Index 3 is 400, the default until ReLoad selects the stored value.
            cmbbSniper.SelectedIndex = 3;
        }

        private void CmbbDpi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cmbb)
            {
                int seletced = cmbb.SelectedIndex;
                if (seletced != -1)
                {
                    if (cmbb.IsDropDownOpen)
                    {
                        // Save turns on when the chosen mode differs from the loaded one, or when
                        // the backup's function is not the one the mode maps to, for example when
                        // the button held a non-DPI function that ReLoad shows as Sniper.
                        if (_initDpiMode != (DpiSelectedMode)seletced ||
                            buttonParamBackup.FunctionId != (byte)_dpiFunctionIndex[seletced])
                        {
                            btnSave.IsEnabled = true;
                        }
                        else
                        {
                            btnSave.IsEnabled = false;
                        }

                        SetControllerVisiable(seletced);
                    }
                }
            }
        }

        private void CmbbSniper_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cmbb)
            {
                int seletced = cmbb.SelectedIndex;
                if (seletced != -1)
                {
                    if (cmbb.IsDropDownOpen)
                    {
                        // Turns the stored big-endian sniper value back into a list index:
                        // 0x01,0x90 is 400, which gives index 3.
                        int oldSniperValue = ((_currentDevice.CurrentButton.Data[0] << 8) | _currentDevice.CurrentButton.Data[1]) / 100 - 1;
                        int dpiMode = cmbbDpi.SelectedIndex;
                        if (_initDpiMode != (DpiSelectedMode)dpiMode ||
                            buttonParamBackup.FunctionId != (byte)_dpiFunctionIndex[dpiMode] ||
                            seletced != oldSniperValue)
                        {
                            btnSave.IsEnabled = true;
                        }
                        else
                        {
                            btnSave.IsEnabled = false;
                        }
                    }
                }
            }
        }

        //按键保存
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //保存
            ButtonParam buttonCopy = new ButtonParam(_currentDevice);
            buttonCopy.Copy(buttonParamBackup);

            // The backup now holds the state this save replaces, which Cancel writes back.
            buttonParamBackup.Copy(_currentDevice.CurrentButton);

            buttonCopy.Data = new byte[5];

            int dpiMode = cmbbDpi.SelectedIndex;
            buttonCopy.IsCustom = true;
            switch (dpiMode)
            {
                case (int)DpiSelectedMode.Sniper:
                    // Index 3 gives 400 = 0x0190, stored high byte first as 0x01,0x90.
                    int sniperValue = (cmbbSniper.SelectedIndex + 1) * 100;
                    buttonCopy.Data[0] = (byte)((sniperValue >> 8) & 0xFF);
                    buttonCopy.Data[1] = (byte)((sniperValue) & 0xFF);
                    buttonCopy.Data[2] = (byte)((DpiX >> 8) & 0xFF);
                    buttonCopy.Data[3] = (byte)((DpiX) & 0xFF);
                    buttonCopy.Name = LangLibrary.Language.GetText(LangKey.Sniper);
                    // The three stage modes carry no data bytes and set only a name and a function
                    // id.
                    buttonCopy.FunctionId = (byte)BelteTor.FunctionIndex.DpiOTF1;
                    break;
                case (int)DpiSelectedMode.DpiCycleUp:
                    buttonCopy.Name = LangLibrary.Language.GetText(LangKey.DpiStageCycleUp);
                    buttonCopy.FunctionId = (byte)FunctionIndex.DpiStageCycleUp;
                    break;
                case (int)DpiSelectedMode.DpiUp:
                    buttonCopy.Name = LangLibrary.Language.GetText(LangKey.DpiStageUp);
                    buttonCopy.FunctionId = (byte)FunctionIndex.DpiStageUp;
                    break;
                case (int)DpiSelectedMode.DpiDown:
                    buttonCopy.Name = LangLibrary.Language.GetText(LangKey.DpiStageDown);
                    buttonCopy.FunctionId = (byte)FunctionIndex.DpiStageDown;
                    break;
            }
            if (_currentDevice.SetKeyButtonFunction(buttonCopy, false))
            {
                // The saved mode becomes the new reference for the Save checks in the selection
                // handlers.
                _initDpiMode = (DpiSelectedMode)dpiMode;
                KeyButtonFunctionChanged.Invoke(buttonCopy, buttonParamBackup);
                btnSave.IsEnabled = false;
                btnCancel.IsEnabled = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            KeyButtonParamBase buttonCopy = new KeyButtonParamBase(_currentDevice);
            buttonCopy.Copy(_currentDevice.CurrentButton);

            // Writes the state from before the last save back to the device, then reports it as
            // new and the current one as old.
            if (_currentDevice.SetKeyButtonFunction(buttonParamBackup, false))
            {
                KeyButtonFunctionChanged.Invoke(buttonParamBackup, buttonCopy);

                btnSave.IsEnabled = true;
                btnCancel.IsEnabled = false;
            }
        }

        private void btnDpiConfig_Click(object sender, RoutedEventArgs e)
        {
            // Opens the DPI page, where the levels listed here can be edited.
            _mainWindow?.SetCurrentPage(PageIndex.Dpi, _currentDevice);
        }

        private void SetControllerVisiable(int dpiMode)
        {
            // Mode 0 (Sniper) shows the sniper value picker; the other modes show the read-only
            // level list.
            if (dpiMode == 0)
            {
                gdSniper.Visibility = Visibility.Visible;
                gdDpiLevel.Visibility = Visibility.Collapsed;
            }
            else
            {
                gdSniper.Visibility = Visibility.Collapsed;
                gdDpiLevel.Visibility = Visibility.Visible;
            }
        }

        public override void ReLoad()
        {
            if (_currentDevice.CurrentButton != null)
            {
                buttonParamBackup = new KeyButtonParamBase(_currentDevice);
                buttonParamBackup.Copy(_currentDevice.CurrentButton);

                FunctionIndex functionIndex = (FunctionIndex)_currentDevice.CurrentButton.FunctionId;

                switch (functionIndex)
                {
                    case FunctionIndex.DpiOTF1:
                        _initDpiMode = DpiSelectedMode.Sniper;
                        // Same index formula as in CmbbSniper_SelectionChanged, so the picker
                        // shows the stored value.
                        int sniperValue = ((_currentDevice.CurrentButton.Data[0] << 8) | _currentDevice.CurrentButton.Data[1]) / 100 - 1;
                        cmbbSniper.SelectedIndex = sniperValue;
                        btnSave.IsEnabled = false;
                        break;
                    case FunctionIndex.DpiStageCycleUp:
                        _initDpiMode = DpiSelectedMode.DpiCycleUp;
                        btnSave.IsEnabled = false;
                        break;
                    case FunctionIndex.DpiStageUp:
                        _initDpiMode = DpiSelectedMode.DpiUp;
                        btnSave.IsEnabled = false;
                        break;
                    case FunctionIndex.DpiStageDown:
                        _initDpiMode = DpiSelectedMode.DpiDown;
                        btnSave.IsEnabled = false;
                        break;
                    default:
                        // A button with no DPI function is shown in Sniper mode with Save on, so
                        // one click assigns it.
                        _initDpiMode = DpiSelectedMode.Sniper;
                        btnSave.IsEnabled = true;
                        break;
                }
                btnCancel.IsEnabled = false;

                // The drop-down is closed here, so CmbbDpi_SelectionChanged leaves the Save state
                // set above.
                cmbbDpi.SelectedIndex = (int)_initDpiMode;

                string isXY = _currentDevice.Ini.GetValue("DPI", "isXY", "0");
                // Only the value 1 turns on X/Y display; any other number means a single value per
                // level.
                _isXY = 1 == int.Parse(isXY);

                ProfileBase profile = _currentDevice.CurrentProfile;
                ShowDpiLevel(profile.DpiParam.DpiValueList, profile.DpiParam.LevelCount);
                SetControllerVisiable((int)_initDpiMode);
            }
        }

        private void ShowDpiLevel(List<int> dpiList, int levelCount)
        {
            Label[] labels = new Label[6]
            {
                lbLevel1,
                lbLevel2,
                lbLevel3,
                lbLevel4,
                lbLevel5,
                lbLevel6,
            };

            // Both formats read the list at even indexes, so it holds two entries per level; the
            // single-value format skips each odd entry.
            if (_isXY)
            {
                for (int i = 0; i < 6; i++)
                {
                    // Only the first levelCount labels are shown, up to the six that exist; the
                    // rest are collapsed.
                    if (i < levelCount)
                    {
                        labels[i].Content = $"{i + 1} - X:{dpiList[i * 2]} , Y:{dpiList[i * 2 + 1]}";
                        labels[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        labels[i].Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                for (int i = 0; i < 6; i++)
                {
                    if (i < levelCount)
                    {
                        labels[i].Content = $"{i + 1} - {dpiList[i * 2]}";
                        labels[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        labels[i].Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
    }
}
