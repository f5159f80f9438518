/*
 * Lets the user assign a DPI action to the selected device button: either a fixed X/Y DPI value
 * (the first combo box choice) or one of four DPI-stage actions. ReLoad reads the current button's
 * function into the combo box, the DPI properties and the _init* fields. The text boxes, sliders,
 * page clicks and combo box then compare the edited values with those _init* fields to decide
 * whether Save is enabled. btnSave_Click encodes the choice into a button parameter and sends it
 * to the device, keeping the previous button in buttonParamBackup so btnCancel_Click can restore
 * it.
 */
namespace OEMDriver.Pages.FunctionMenu
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using BelteTor;
    using LangLibrary;
    using UiLibrary;

    /// <summary>
    /// MenuDpiTg.xaml 的交互逻辑
    /// </summary>
    public partial class MenuDpiTg : MenuDpi
    {

        #region Fields

        /// <summary>
        /// Lower clamp for both axes; the clamping code writes the literal 200 rather than this
        /// constant, so the two must be kept equal.
        /// </summary>
        private const double MIN_DPI = 200;

        /// <summary>
        /// Upper clamp and slider maximum; the default is replaced in MenuDpi_Loaded by the sensor
        /// maximum when the device implements IDpi.
        /// </summary>
        private double MAX_DPI = 18000;

        /// <summary>
        /// Slider step; InitPage applies it during construction, before MenuDpi_Loaded may
        /// overwrite it with the sensor step.
        /// </summary>
        private int DPI_INTERVAL = 50;

        /// <summary>
        /// True when the device ini has EnableXY set to 1; read again on every LanguageChanged
        /// call. It decides whether a separate Y value is shown, compared and saved.
        /// </summary>
        private bool _isXY;

        /// <summary>
        /// X value as last loaded or saved; 0 when the button holds a stage action. Edits are
        /// compared against it to enable Save.
        /// </summary>
        private double _initDpi;

        private double _initDpiY;

        /// <summary>
        /// Mode the button had at ReLoad or after the last successful save; compared against the
        /// combo box index.
        /// </summary>
        private DpiSelectedMode _initDpiMode;

        private bool _isWheel;

        private bool _isGustureKey;

        /// <summary>
        /// False while the current button is a wheel or gesture key; ReLoad keeps it in step with
        /// those flags.
        /// </summary>
        private bool _isEnableSnip = true;

        /// <summary>
        /// Set between PreviewMouseDown and PreviewMouseUp on each slider, so mouse moves only
        /// update Save while a drag is in progress.
        /// </summary>
        private bool _sliderDpiMouseDown;
        private bool _sliderDpiMouseDownY;

        private int _dpiX;

        private int _dpiY;
        #endregion Fields

        #region Enums

        /// <summary>
        /// Values are cast to and from cmbbDpi.SelectedIndex, so their order must match the item
        /// order built in SetCommboboxItem.
        /// </summary>
        private enum DpiSelectedMode
        {
            Snipe = 0,
            DpiCycleUp = 1,
            DpiCycleDown = 2,
            DpiUp = 3,
            DpiDown = 4,
        }

        #endregion Enums

        #region Constructors

        /// <summary>
        /// InitPage must run after InitializeComponent because it wires handlers onto the XAML
        /// controls it creates.
        /// </summary>
        public MenuDpiTg(MainWindow mainWindow, DeviceBase device)
        {
            this.InitializeComponent();
            this.InitParam(mainWindow, device);
            this.InitPage();

            this.MouseDown += new MouseButtonEventHandler(this.MenuDpi_MouseDown);
            this.Loaded += new RoutedEventHandler(this.MenuDpi_Loaded);
            this.Unloaded += new RoutedEventHandler(this.MenuDpi_Unloaded);
        }

        /// <summary>
        /// Runs on every load: takes the DPI limits from the device, applies the language and
        /// theme, then subscribes to language changes until Unloaded.
        /// </summary>
        private void MenuDpi_Loaded(object sender, RoutedEventArgs e)
        {
           
           //临时获取

            if (this._currentDevice is IDpi)
            {
                this.MAX_DPI = ((IDpi)this._currentDevice).SensorParam.MaxDpi;
                this.DPI_INTERVAL = ((IDpi)this._currentDevice).SensorParam.StepDpi;
            }

            // Only the maximums are refreshed here; the minimum and step values were set on the
            // sliders by InitPage.
            sliderDpi.Maximum = MAX_DPI;


            sliderDpiY.Maximum = MAX_DPI;


            this.LanguageChanged();
            this.ThemeChanged();
            // Paired with the removal in MenuDpi_Unloaded; a new delegate for the same method and
            // target removes the earlier one.
            Global.LanguageChanged += new Global.LanguageSelectChangedEvent(this.LanguageChanged);
        }

        private void MenuDpi_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.LanguageChanged -= new Global.LanguageSelectChangedEvent(this.LanguageChanged);
        }
        /// <summary>
        /// In lock mode, a click anywhere on the page moves focus to the combo box, off the DPI
        /// text boxes, then clamps both values. For example, a typed 150 becomes 200, and 20000
        /// becomes 18000 when MAX_DPI is 18000. Save is then re-evaluated against the loaded
        /// values.
        /// </summary>
        private void MenuDpi_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.cmbbDpi.SelectedIndex == 0)
            {
                if (this._isEnableSnip)
                {
                    this.cmbbDpi.Focus();

                    if (this.DpiX < MIN_DPI)
                    {
                        this.DpiX = 200;
                    }
                    else if (this.DpiX > MAX_DPI)
                    {
                        this.DpiX = (int)MAX_DPI;
                    }

                    if (this.DpiY < MIN_DPI)
                    {
                        this.DpiY = 200;
                    }
                    else if (this.DpiY > MAX_DPI)
                    {
                        this.DpiY = (int)MAX_DPI;
                    }
                    // Only the values are compared here, not the mode, and _isXY is not consulted,
                    // so a changed Y enables Save even when a single DPI value is in use.
                    this.btnSave.IsEnabled = this.DpiX != this._initDpi || this.DpiY != this._initDpiY;
                }
            }
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Bound value for X; raises change notification by name so controls whose DataContext is
        /// this page (set in InitPage) refresh.
        /// </summary>
        public int DpiX
        {
            get
            {
                return this._dpiX;
            }

            set
            {
                this._dpiX = value;
                this.NotifyPropertyChanged("DpiX");
            }
        }

        /// <summary>
        /// 设置Dpi值
        /// </summary>
        public int DpiY
        {
            get
            {
                return this._dpiY;
            }

            set
            {
                this._dpiY = value;
                this.NotifyPropertyChanged("DpiY");
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Called once from the constructor. Both sliders get the same range and step, and each
        /// gets mouse handlers that track drags for Save enablement.
        /// </summary>
        private void InitPage()
        {
            this.cmbbDpi.SelectionChanged += new SelectionChangedEventHandler(this.CmbbDpi_SelectionChanged);

            this.sliderDpi.Minimum =  MIN_DPI;

            this.sliderDpi.Interval = DPI_INTERVAL;
            this.sliderDpi.SmallChange = DPI_INTERVAL;
            this.sliderDpi.LargeChange = DPI_INTERVAL;
            this.sliderDpi.TickFrequency = DPI_INTERVAL;
            this.sliderDpi.Tag = 0; //0-表示私包DPI调节，1-表示滚轮DPI级数调节
            this.sliderDpi.PreviewMouseDown += new MouseButtonEventHandler(this.sliderDpi_PreviewMouseDown);
            this.sliderDpi.PreviewMouseUp += new MouseButtonEventHandler(this.SliderDpi_PreviewMouseUp);
            this.sliderDpi.PreviewMouseMove += new MouseEventHandler(this.SliderDpi_PreviewMouseMove);

            this.sliderDpiY.Minimum = MIN_DPI;

            this.sliderDpiY.Interval = DPI_INTERVAL;
            this.sliderDpiY.SmallChange = DPI_INTERVAL;
            this.sliderDpiY.LargeChange = DPI_INTERVAL;
            this.sliderDpiY.TickFrequency = DPI_INTERVAL;
            this.sliderDpiY.Tag = 0; //0-表示私包DPI调节Y，1-表示滚轮DPI级数调节Y
            this.sliderDpiY.PreviewMouseDown += new MouseButtonEventHandler(this.sliderDpiY_PreviewMouseDown);
            this.sliderDpiY.PreviewMouseUp += new MouseButtonEventHandler(this.SliderDpiY_PreviewMouseUp);
            this.sliderDpiY.PreviewMouseMove += new MouseEventHandler(this.SliderDpiY_PreviewMouseMove);

            // One assignment chain makes the page the DataContext of all four DPI controls, so
            // they share DpiX and DpiY.
            this.tbDpi.DataContext = this.tbDpiY.DataContext = this.sliderDpi.DataContext = this.sliderDpiY.DataContext = this;
        }

        /// <summary>
        /// Also called from MenuDpi_Loaded, so it refreshes more than text: it re-reads the XY
        /// flag, rebuilds the combo box items, sets Y visibility from the loaded mode and redraws
        /// the stage list from the current profile.
        /// </summary>
        private void LanguageChanged()
        {
            string key = _currentDevice.Ini.GetValue("DPI", "EnableXY", "0");

            // int.Parse throws if the ini value is not an integer; the default "0" turns XY mode
            // off.
            this._isXY = 1 == int.Parse(key);


            this.lbItem.Content = this._isXY ? string.Format("{0}-X", LangLibrary.Language.GetText(LangKey.dpi)) : string.Format("{0}", LangLibrary.Language.GetText(LangKey.dpi));
            this.lbItemY.Content = string.Format("{0}-Y", LangLibrary.Language.GetText(LangKey.dpi));

            this.SetCommboboxItem(this._isEnableSnip);

            // Y visibility is based on the loaded mode rather than the current combo box
            // selection; CmbbDpi_SelectionChanged uses the selection instead.
            this.spDpiY.Visibility = this._initDpiMode == DpiSelectedMode.Snipe && this._isXY ? Visibility.Visible : Visibility.Hidden;
            this.sliderDpiY.Visibility = this._initDpiMode == DpiSelectedMode.Snipe && this._isXY ? Visibility.Visible : Visibility.Hidden;

            var profile = this._currentDevice.CurrentProfile;
            this.ShowDpiLevel(profile.DpiParam.DpiValueList, profile.DpiParam.LevelCount);
        }

        /// <summary>
        /// Picks one of two fixed palettes from Global.theme.Mode; it is called only from
        /// MenuDpi_Loaded.
        /// </summary>
        private void ThemeChanged()
        {
            if (Global.theme.Mode == ThemeColorIndex.Light)
            {
                this.sliderDpi.Background = this.sliderDpiY.Background = new SolidColorBrush(Color.FromRgb(49, 49, 49));
                this.tbDpi.Foreground = this.tbDpiY.Foreground = this.sliderDpi.Foreground = this.sliderDpiY.Foreground = new SolidColorBrush(Global.COLOR_WHITE);
                this.sliderDpi.BorderBrush = this.sliderDpiY.BorderBrush = new SolidColorBrush(Global.COLOR_THEME);

                this.tbDpi.Background = this.tbDpiY.Background = new SolidColorBrush(Color.FromRgb(43, 43, 43));
            }
            else
            {
                this.tbDpi.Background = this.tbDpiY.Background = this.sliderDpi.Background = this.sliderDpiY.Background = new SolidColorBrush(Global.COLOR_WHITE);
                this.tbDpi.Foreground = this.tbDpiY.Foreground = this.sliderDpi.Foreground = this.sliderDpiY.Foreground = new SolidColorBrush(Color.FromRgb(49, 49, 49));
                this.sliderDpi.BorderBrush = this.sliderDpiY.BorderBrush = new SolidColorBrush(Global.COLOR_SECONDARY);
            }
        }

        /// <summary>
        /// 设置组合框选项
        /// </summary>
        /// <param name="enableSnip">雪地键可用</param>
        private void SetCommboboxItem(bool enableSnip)
        {
            // The index is saved first because replacing ItemsSource resets the selection; -1
            // (nothing selected yet) becomes 0, the lock mode.
            var selectedIndex = this.cmbbDpi.SelectedIndex < 0 ? 0 : this.cmbbDpi.SelectedIndex;

            // Item order must follow DpiSelectedMode, since indices are cast straight to that
            // enum.
            var items = new List<string>();
            items.Add(LangLibrary.Language.GetText(LangKey.dpi_switchLock_btn));
            items.Add(LangLibrary.Language.GetText(LangKey.dpi_circulationSwitch_btn));
            items.Add(LangLibrary.Language.GetText(LangKey.dpi_ascendingSwitch_btn));
            items.Add(LangLibrary.Language.GetText(LangKey.dpi_descendingSwitch_btn));
            items.Add(LangLibrary.Language.GetText(LangKey.dpi_Level));

            this.cmbbDpi.ItemsSource = items;
            this.cmbbDpi.DataContext = this;
            this.cmbbDpi.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Turns the lock-mode parameter grid and Save on or off together; ReLoad calls it when the
        /// wheel or gesture state flips.
        /// </summary>
        private void SetController(bool enableSnip)
        {
            this.gdSnipParam.IsEnabled = this.btnSave.IsEnabled = enableSnip;
        }

        /// <summary>
        /// A -1 index, such as while SetCommboboxItem swaps ItemsSource, is ignored. Otherwise lock
        /// mode (index 0) shows the DPI inputs, and the other modes show the stage list.
        /// </summary>
        private void CmbbDpi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedIndex = (sender as ComboBox).SelectedIndex;
            if (selectedIndex != -1)
            {
                this.spDpi.Visibility = selectedIndex == 0 ? Visibility.Visible : Visibility.Hidden;
                this.sliderDpi.Visibility = selectedIndex == 0 ? Visibility.Visible : Visibility.Hidden;
                this.gdDpiLevel.Visibility = selectedIndex != 0 ? Visibility.Visible : Visibility.Hidden;
                this.spDpiY.Visibility = selectedIndex == 0 && this._isXY ? Visibility.Visible : Visibility.Hidden;
                this.sliderDpiY.Visibility = selectedIndex == 0 && this._isXY ? Visibility.Visible : Visibility.Hidden;

                if (selectedIndex == 0)
                {
                    // An empty or zero value gets a starting value of 500. Stage actions load DPI
                    // as 0, so switching to lock from one of them starts at 500.
                    if (this.tbDpi.Text == "" || this.DpiX == 0)
                    {
                        this.DpiX = 500;
                    }

                    if (this.tbDpiY.Text == "" || this.DpiY == 0)
                    {
                        this.DpiY = 500;
                    }

                    if (this._isXY)
                    {
                        // In lock mode Save needs snip to be allowed and either a mode change or a
                        // changed value. Y counts only in XY mode.
                        this.btnSave.IsEnabled = this._isEnableSnip && (this._initDpiMode != (DpiSelectedMode)selectedIndex || this._initDpi != this.DpiX || this._initDpiY != this.DpiY);
                    }
                    else
                    {
                        this.btnSave.IsEnabled = this._isEnableSnip && (this._initDpiMode != (DpiSelectedMode)selectedIndex || this._initDpi != this.DpiX);
                    }
                }
                else
                {
                    // Stage modes only compare the mode and do not check _isEnableSnip.
                    this.btnSave.IsEnabled = this._initDpiMode != (DpiSelectedMode)selectedIndex;
                }
            }
        }

        /// <summary>
        /// buttonParam first takes the backup's contents. Then the backup is overwritten with the
        /// button as it is on the device now, so Cancel can restore the state from before this
        /// save. Swapping these two lines would lose that earlier state.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var buttonParam = new ButtonParam(this._currentDevice);
            buttonParam.Copy(this.buttonParamBackup);

            this.buttonParamBackup.Copy(this._currentDevice.CurrentButton);

            // A fresh five-byte buffer starts at zero; stage actions leave it all zero, and lock
            // mode fills only the first four bytes.
            buttonParam.Data = new byte[5];
            var selectedIndex = this.cmbbDpi.SelectedIndex;
            buttonParam.IsCustom = true;
            switch ((DpiSelectedMode)selectedIndex)
            {
                case DpiSelectedMode.Snipe:
                    // Big-endian split: 1600 (0x0640) gives Data[0]=0x06 and Data[1]=0x40; ReLoad
                    // joins them back as 6<<8|64 = 1600.
                    buttonParam.Data[0] = (byte)(this.DpiX >> 8 & 0xFF);
                    buttonParam.Data[1] = (byte)(this.DpiX & 0xFF);

                    if (this._isXY)
                    {
                        buttonParam.Data[2] = (byte)(this.DpiY >> 8 & 0xFF);
                        buttonParam.Data[3] = (byte)(this.DpiY & 0xFF);
                    }
                    else
                    {
                        // Without XY the X value is written into the Y slots too, so both axes get
                        // the same DPI.
                        buttonParam.Data[2] = (byte)(this.DpiX >> 8 & 0xFF);
                        buttonParam.Data[3] = (byte)(this.DpiX & 0xFF);
                    }

                    buttonParam.Name = LangLibrary.Language.GetText(LangKey.dpi_switchLock_btn);
                    buttonParam.FunctionId = (byte)FunctionIndex.DpiOTF1;
                    break;
                case DpiSelectedMode.DpiCycleUp:
                    buttonParam.Name = LangLibrary.Language.GetText(LangKey.dpi_circulationSwitch_btn);
                    buttonParam.FunctionId = (byte)FunctionIndex.DpiStageCycleUp;
                    break;
                case DpiSelectedMode.DpiCycleDown:
                    buttonParam.Name = LangLibrary.Language.GetText(LangKey.dpi_ascendingSwitch_btn);
                    buttonParam.FunctionId = (byte)FunctionIndex.DpiStageCycleDown;
                    break;
                case DpiSelectedMode.DpiUp:
                    buttonParam.Name = LangLibrary.Language.GetText(LangKey.dpi_descendingSwitch_btn);
                    buttonParam.FunctionId = (byte)FunctionIndex.DpiStageUp;
                    break;
                case DpiSelectedMode.DpiDown:
                    buttonParam.Name = LangLibrary.Language.GetText(LangKey.dpi_Level);
                    buttonParam.FunctionId = (byte)FunctionIndex.DpiStageDown;
                    break;
            }

            // State changes only if the device call reports success. The saved mode then becomes
            // the new baseline, and listeners get both the new and the previous button.
            if (this._currentDevice.SetKeyButtonFunction(buttonParam, false))
            {
                this._initDpiMode = (DpiSelectedMode)selectedIndex;
                MenuBase.KeyButtonFunctionChanged.Invoke(buttonParam, this.buttonParamBackup);
                this.btnSave.IsEnabled = false;
                this.btnCancel.IsEnabled = true;
            }
        }

        /// <summary>
        /// Writes the backup back to the device and reports the button it replaces. Save is enabled
        /// again so the undone change can be re-applied.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            KeyButtonParamBase buttonParam_before = new KeyButtonParamBase(this._currentDevice);
            buttonParam_before.Copy(this._currentDevice.CurrentButton);

            if (this._currentDevice.SetKeyButtonFunction(this.buttonParamBackup, false))
            {
                MenuBase.KeyButtonFunctionChanged.Invoke(this.buttonParamBackup, buttonParam_before);
                this.btnSave.IsEnabled = true;
                this.btnCancel.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opens the device DPI page when a main window was supplied.
        /// </summary>
        private void btnDpiConfig_Click(object sender, RoutedEventArgs e)
        {
            if (this._mainWindow != null)
            {
                this._mainWindow.SetCurrentPage(PageIndex.Dpi, this._currentDevice);
            }
        }

        /// <summary>
        /// Rebuilds the page state from the device's current button; it does nothing when no button
        /// is selected.
        /// </summary>
        public override void ReLoad()
        {
            if (this._currentDevice.CurrentButton != null)
            {
                if (this._currentDevice.DevType == BelteTor.DeviceType.Mouse)
                {
                    // Wheel and gesture keys are identified only by these key ids and only on
                    // mouse devices; any other device type clears both flags.
                    this._isWheel = this._currentDevice.CurrentButton.KeyId == 10 || this._currentDevice.CurrentButton.KeyId == 11 || this._currentDevice.CurrentButton.KeyId == 12 || this._currentDevice.CurrentButton.KeyId == 13; //滚轮
                    this._isGustureKey = this._currentDevice.CurrentButton.KeyId == 16 || this._currentDevice.CurrentButton.KeyId == 18 || this._currentDevice.CurrentButton.KeyId == 17 || this._currentDevice.CurrentButton.KeyId == 19; //手势键
                }
                else
                {
                    this._isWheel = this._isGustureKey = false;
                }

                // This branch runs only when _isEnableSnip disagrees with the new key type. Both
                // are then updated together, so SetController is not called again for the same
                // state.
                if (this._isEnableSnip == (this._isWheel || this._isGustureKey))
                {
                    this._isEnableSnip = !(this._isWheel || this._isGustureKey);
                    this.SetController(this._isEnableSnip);
                }

                // Fresh copy of the button before any edit, used as the old state by Save and as
                // the restore source by Cancel.
                this.buttonParamBackup = new KeyButtonParamBase(this._currentDevice);
                this.buttonParamBackup.Copy(this._currentDevice.CurrentButton);

                this.btnSave.IsEnabled = false;
                this.btnCancel.IsEnabled = false;

                switch ((FunctionIndex)this._currentDevice.CurrentButton.FunctionId)
                {
                    case FunctionIndex.DpiOTF1:

                        this._initDpiMode = DpiSelectedMode.Snipe;
                        // Rebuilds X and Y from the big-endian bytes written by btnSave_Click. Y
                        // is read from bytes 2 and 3 even without XY, where Save stored a copy of
                        // X.
                        this.DpiX = this._currentDevice.CurrentButton.Data[0] << 8 | this._currentDevice.CurrentButton.Data[1];
                        this.DpiY = this._currentDevice.CurrentButton.Data[2] << 8 | this._currentDevice.CurrentButton.Data[3];
                        this._initDpi = this.DpiX;
                        this._initDpiY = this.DpiY;
                        break;
                    case FunctionIndex.DpiStageCycleUp:
                        this._initDpiMode = DpiSelectedMode.DpiCycleUp;
                        this._initDpi = this._initDpiY = 0;
                        break;
                    case FunctionIndex.DpiStageCycleDown:
                        this._initDpiMode = DpiSelectedMode.DpiCycleDown;
                        this._initDpi = this._initDpiY = 0;
                        break;
                    case FunctionIndex.DpiStageUp:
                        this._initDpiMode = DpiSelectedMode.DpiUp;
                        this._initDpi = this._initDpiY = 0;
                        break;
                    case FunctionIndex.DpiStageDown:
                        this._initDpiMode = DpiSelectedMode.DpiDown;
                        this._initDpi = this._initDpiY = 0;
                        break;
                    // Any other function shows lock mode with 500/500. Because the baseline stays
                    // 0, a later comparison treats 500 as a change.
                    default:
                        this._initDpiMode = DpiSelectedMode.Snipe;
                        this._initDpi = this._initDpiY = 0;
                        this.DpiX = this.DpiY = 500;
                        break;
                }

                {
                    // Setting the index runs CmbbDpi_SelectionChanged only if the index actually
                    // changes. In that case Save is recomputed against the baselines just set
                    // above.
                    this.cmbbDpi.SelectedIndex = (int)this._initDpiMode;
                    this.spDpi.Visibility = this._initDpiMode == DpiSelectedMode.Snipe ? Visibility.Visible : Visibility.Hidden;
                    this.sliderDpi.Visibility = this._initDpiMode == DpiSelectedMode.Snipe ? Visibility.Visible : Visibility.Hidden;
                    this.gdDpiLevel.Visibility = this._initDpiMode != DpiSelectedMode.Snipe ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Shows one label per stage, up to six. dpiList is read as X,Y pairs (X at i*2, Y at
        /// i*2+1), so with levelCount 3 labels 1–3 are filled and 4–6 hidden.
        /// </summary>
        private void ShowDpiLevel(List<int> dpiList, int levelCount)
        {
            Label[] array = new Label[]
            {
                this.lbLevel1, this.lbLevel2, this.lbLevel3, this.lbLevel4, this.lbLevel5, this.lbLevel6
            };

            if (this._isXY)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (i < levelCount)
                    {
                        array[i].Content = string.Format("{0}{1} - X:{2} , Y:{3}", LangLibrary.Language.GetText(LangKey.dpi_Level_Single), i + 1, dpiList[i * 2], dpiList[i * 2 + 1]);
                        array[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        array[i].Visibility = Visibility.Hidden;
                    }
                }
            }
            else
            {
                for (int i = 0; i < 6; i++)
                {
                    if (i < levelCount)
                    {
                        // Without XY only the X entry of each pair is shown.
                        array[i].Content = string.Format("{0}{1} - {2}", LangLibrary.Language.GetText(LangKey.dpi_Level_Single), i + 1, dpiList[i * 2]);
                        array[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        array[i].Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Enter commits the typed text; any other input is blocked unless it is a single digit.
        /// </summary>
        private void tbDpi_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string text = e.Text;
            if (text == "\r")
            {
                TextBox tb = sender as TextBox;
                string txt = tb.Text;

                // At most five digits keeps int.Parse within range. For example, "99999" is
                // accepted and clamped to MAX_DPI, while "123456" is rejected and the box is reset
                // to the loaded X value.
                if (Regex.IsMatch(txt, @"^[0-9]{1,5}$"))
                {
                    this.DpiX = int.Parse(txt);

                    if (this.DpiX < MIN_DPI)
                    {
                        this.DpiX = 200;
                    }
                    else if (this.DpiX > MAX_DPI)
                    {
                        this.DpiX = (int)MAX_DPI;
                    }

                    // Only X is compared here, not the mode or Y.
                    this.btnSave.IsEnabled = this.DpiX != this._initDpi;
                }
                else
                {
                    tb.Text = string.Format("{0}", this._initDpi);
                }
            }
            else
            {
                e.Handled = !Regex.IsMatch(text, @"^[0-9]$");
            }
        }

        /// <summary>
        /// Y counterpart of tbDpi_PreviewTextInput, with the same digit filter, clamp and
        /// reset-on-invalid rules applied to DpiY and _initDpiY.
        /// </summary>
        private void tbDpiY_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string text = e.Text;
            if (text == "\r")
            {
                TextBox tb = sender as TextBox;
                string txt = tb.Text;

                if (Regex.IsMatch(txt, @"^[0-9]{1,5}$"))
                {
                    this.DpiY = int.Parse(txt);

                    if (this.DpiY < MIN_DPI)
                    {
                        this.DpiY = 200;
                    }
                    else if (this.DpiY > MAX_DPI)
                    {
                        this.DpiY = (int)MAX_DPI;
                    }

                    this.btnSave.IsEnabled = this.DpiY != this._initDpiY;
                }
                else
                {
                    tb.Text = string.Format("{0}", this._initDpiY);
                }
            }
            else
            {
                e.Handled = !Regex.IsMatch(text, @"^[0-9]$");
            }
        }

        private void sliderDpi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this._sliderDpiMouseDown = true;
        }

        private void SliderDpi_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this._sliderDpiMouseDown = false;
        }

        /// <summary>
        /// The slider's value reaches DpiX through binding, so during a drag in lock mode Save
        /// follows whether X differs from the loaded value.
        /// </summary>
        private void SliderDpi_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this._sliderDpiMouseDown && this.cmbbDpi.SelectedIndex == 0)
            {
                this.btnSave.IsEnabled = this._initDpi != this.DpiX;
            }
        }

        private void sliderDpiY_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this._sliderDpiMouseDownY = true;
        }

        private void SliderDpiY_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this._sliderDpiMouseDownY = false;
        }

        /// <summary>
        /// Y counterpart: it compares only DpiY with _initDpiY while the Y slider is being dragged.
        /// </summary>
        private void SliderDpiY_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this._sliderDpiMouseDownY && this.cmbbDpi.SelectedIndex == 0)
            {
                this.btnSave.IsEnabled = this._initDpiY != this.DpiY;
            }
        }

        #endregion Methods
    }
}
