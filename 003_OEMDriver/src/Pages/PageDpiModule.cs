/*
 * Drives a WPF page for editing a mouse's DPI stages and report rate, and leaves the page layout
 * and the three save operations to subclasses. InitParam must run before InitPage: it stores the
 * device and reads the sensor limits and the XY flag, and InitPage uses that flag to load either a
 * combined or an X/Y slider page into frameXY. On Loaded, the current profile's flat X,Y value
 * list becomes DpiDataCurrent and one stage button per level is drawn on a canvas. Handlers for
 * profile, DPI and text-box events are attached on Loaded and detached on Unloaded. User edits
 * from buttons, text boxes, sliders, the level combo and the mode radios go through the abstract
 * save methods. Stages are numbered from 1 there, while buttons and DpiDataCurrent use 0-based
 * IDs.
 */
using BelteTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// PageDpiModule.xaml 的交互逻辑
    /// </summary>
    public abstract partial class PageDpiModule : NavigationPage
    {
        #region Varible 
        /// <summary>
        /// Rate lookup tables that InitParam replaces with the mouse's own dictionaries. They are
        /// keyed by the rate byte sent to the device: the full-speed table is used when the
        /// profile's Speed is 0, and the high-speed table otherwise.
        /// </summary>
        protected Dictionary<int, int> _dictFullSpeed = new Dictionary<int, int>();
        protected Dictionary<int, int> _dictHighSpeed = new Dictionary<int, int>();

        /// <summary>
        /// Snapshot of the current profile's DPI settings, copied in SetSensorByProfileID. Choosing
        /// the Custom mode copies it back, so Custom returns to the values the profile had when it
        /// was last loaded, not to the defaults.
        /// </summary>
        protected ProfileDpiParam _TempDpi = new ProfileDpiParam();
        /// <summary>
        /// Mode model bound to the Default and Custom radio buttons; it is refreshed from
        /// _currentMode whenever the profile loads or a stage button is selected.
        /// </summary>
        public UserMode DpiMode = new UserMode();

        /// <summary>
        /// Indicator brush per stage, indexed by the 0-based button ID. CreateDpiButton reads entry
        /// i for stage i + 1, so the list has to hold at least as many brushes as there are stages.
        /// </summary>
        protected List<Brush> _dpiIndicatorColors = new List<Brush>
        {
                new SolidColorBrush(Color.FromRgb(255, 0, 0)),
                new SolidColorBrush(Color.FromRgb(0, 0, 255)),
                new SolidColorBrush(Color.FromRgb(0, 255, 0)),
                new SolidColorBrush(Color.FromRgb(255, 255, 0)),
                new SolidColorBrush(Color.FromRgb(255, 0, 255)),
                new SolidColorBrush(Color.FromRgb(0, 255, 255)),
        };

        /// <summary>
        /// Starting limits only; InitParam overwrites both with the sensor's maximum and step, and
        /// both are passed into every DpiData built on this page.
        /// </summary>
        public double MAX_DPI = 18000;
        public int DPI_INTERVAL = 100;

        public const double MIN_DPI = 200;

        private bool _isEnableXY = false;

        protected List<DpiData> _dpiDataCurrent = new List<DpiData>();

        /// <summary>
        /// Holds one entry per text box that lost focus and is still waiting for its delayed save.
        /// DpiBtn_Checked removes an entry, which cancels the pending save when a stage button is
        /// picked within the delay.
        /// </summary>
        protected Queue<int> _queueDpiTextBoxLostFocus = new Queue<int>();
        /// <summary>
        /// Non-empty only between a user-driven switch of the slider page and the frame's Navigated
        /// event, which is where the switch gets saved. The first page load in InitPage does not
        /// enqueue, so it saves nothing.
        /// </summary>
        protected Queue<bool> _waitLoadingPage = new Queue<bool>();

        /// <summary>
        /// 0-based index of the stage whose colour the picker is editing, read from the check box
        /// Tag and used by SetPickColor.
        /// </summary>
        public int PickColorBtnId;

        public delegate void ReportRateChangedEvent(int rate, bool isKey);
        /// <summary>
        /// Static, so every instance of this page raises the same handlers. The second argument is
        /// false when the first is the value looked up in a speed dictionary, and true when it is
        /// the raw rate byte.
        /// </summary>
        public static ReportRateChangedEvent ReportRateChanged;
        #endregion //Varible

        #region Properties

        public override PageIndex PageId
        {
            get { return PageIndex.Dpi; }
        }

        /// <summary>
        /// Both getters reach through the device on each call, so they follow profile switches.
        /// Member writes such as a LevelCount change act on the profile's own parameter object.
        /// </summary>
        protected ProfileDpiParam _defaultDpi
        {
            get { return _device.ProfileDefalut.DpiParam; }
        }

        protected ProfileDpiParam _currentDpi
        {
            get { return _device.CurrentProfile.DpiParam; }
        }

        /// <summary>
        /// Custom whenever the current DPI settings differ from the defaults by Compare, otherwise
        /// Default. For example, changing one stage from 800 to 900 makes it Custom until the
        /// Default mode copies the defaults back.
        /// </summary>
        protected UserModeIndex _currentMode
        {
            get
            {
                if (!_currentDpi.Compare(_defaultDpi))
                {
                    return UserModeIndex.Custom;
                }
                else
                {
                    return UserModeIndex.Default;
                }
            }
        }

        public bool IsEnableXY
        {
            get { return _isEnableXY; }
            set { this.SetValue(ref _isEnableXY, value, true, "IsEnableXY"); }
        }

        public List<DpiData> DpiDataCurrent
        {
            get { return _dpiDataCurrent; }
            set { this.SetValue(ref _dpiDataCurrent, value, true, "DpiDataCurrent"); }
        }
        #endregion //Properties

        #region Init UI

        /// <summary>
        /// Must run before InitPage, because it sets the device and the XY flag that
        /// LoadDpiSliderPage reads. The device is cast to IMouse and IDpi without a check, so it
        /// has to implement both.
        /// </summary>
        public override void InitParam(Window window, DeviceBase device)
        {
            _mainWnd = window;
            this._device = device;
            this.radioDefault.DataContext = DpiMode;
            this.radioCustom.DataContext = DpiMode;

            //mouse property data
            IMouse mouse = _device as IMouse;
            _dictFullSpeed = mouse.DictFullSpeed;
            _dictHighSpeed = mouse.DictHighSpeed;

            cmbbProfile.DataContext = this._device;

            // The level choices are the strings "1" through the default profile's level count, so
            // combo index i stands for i + 1 stages.
            List<string> stage = new List<string>();
            { 
                int maxCount = _defaultDpi.LevelCount;
                for (int i = 0; i < maxCount; i++)
                {
                    stage.Add($"{i + 1}");
                }
            }
            this.cmbbxLevel.ItemsSource = stage;
            


            IDpi dpi = _device as IDpi;
            MAX_DPI = dpi.SensorParam.MaxDpi;
            DPI_INTERVAL = dpi.SensorParam.StepDpi;
            this.chkbxIsXY.DataContext = this;
            // XY mode comes from the "EnableXY" key of the "DPI" ini section, with "0" as the
            // default. A sensor without separate X and Y hides the check box and forces the mode
            // off whatever is stored. Otherwise only 1 turns it on, and Int32.Parse throws if the
            // stored text is not a whole number.
            string value = _device.Ini.GetValue("DPI", "EnableXY", "0");
            if (!dpi.SensorParam.IsSeparetXY)
            {
                IsEnableXY = false;
                this.chkbxIsXY.Visibility = Visibility.Collapsed;
            }
            else if (Int32.Parse(value) == 1)
            {
                IsEnableXY = true;
            }
            else
            {
                IsEnableXY = false;
            }
        }

        protected abstract void SetUiLayout();

        /// <summary>
        /// Loads the slider page for the current XY flag before the layout hook runs, then attaches
        /// the page-level handlers; the Loaded and Unloaded handlers do the per-visit event wiring.
        /// </summary>
        protected void InitPage()
        {
            LoadDpiSliderPage(IsEnableXY);
            SetUiLayout();
            this.Loaded += new RoutedEventHandler(PageDpi_Loaded);
            this.Unloaded += new RoutedEventHandler(PageDpi_Unloaded);
            this.SizeChanged += new SizeChangedEventHandler(PageDpi_SizeChanged);
            this.MouseDown += PageDpi_MouseDown;
        }

        /// <summary>
        /// Called on every Loaded, so any colour chosen with the picker is replaced by this fixed
        /// set when the page is shown again.
        /// </summary>
        public void GetJmDPIStageColors()
        {
            _dpiIndicatorColors =  new List<Brush>
            {
                    new SolidColorBrush(Color.FromRgb(255, 0, 0)),
                    new SolidColorBrush(Color.FromRgb(0, 0, 255)),
                    new SolidColorBrush(Color.FromRgb(0, 255, 0)),
                    new SolidColorBrush(Color.FromRgb(255, 255, 0)),
                    new SolidColorBrush(Color.FromRgb(255, 0, 255)),
                    new SolidColorBrush(Color.FromRgb(0, 255, 255)),
            };

        }
        /// <summary>
        /// SetSensorByProfileID does not read the profile arguments; it always takes its values
        /// from the device's current profile. Every handler attached here, including the events
        /// reached through the MainWindow and TextEventSetter types, is detached in
        /// PageDpi_Unloaded. Removing a new delegate works because delegates compare equal by
        /// target and method.
        /// </summary>
        protected void PageDpi_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetSensorByProfileID(_device.sel_profile, _device.sel_profile_id);
            chkbxIsXY.Checked += new RoutedEventHandler(ChkbxIsXY_CheckChanged);
            chkbxIsXY.Unchecked += new RoutedEventHandler(ChkbxIsXY_CheckChanged);
            this._device.ProfileSelectedChanged += new DeviceBase.ProfileSelectedChangedEvent(this.ProfileSelectedChanged);
            MainWindow.DpiChangedNotification += new MainWindow.DeviceDpiChangedEvent(DpiChangedNotification);
        
            //将键盘输入事件加入到委托中
            TextEventSetter.PreviewMouseDown += this.tbDpi_PreviewMouseDown;
            TextEventSetter.PreviewTextInput += this.tbDpi_PreviewTextInput;
            TextEventSetter.TextBoxGotFocus += this.tbDpi_GotFocus;
            TextEventSetter.TextBoxLostFocus += this.tbDpi_LostFocus;

            TextEventSetter.DPIColorChanged += this.DPIColor_Changed;

            GetJmDPIStageColors();
        }



        protected void PageDpi_Unloaded(object sender, RoutedEventArgs e)
        {
            chkbxIsXY.Checked -= new RoutedEventHandler(ChkbxIsXY_CheckChanged);
            chkbxIsXY.Unchecked -= new RoutedEventHandler(ChkbxIsXY_CheckChanged);
            this._device.ProfileSelectedChanged -= new DeviceBase.ProfileSelectedChangedEvent(this.ProfileSelectedChanged);
            MainWindow.DpiChangedNotification -= new MainWindow.DeviceDpiChangedEvent(DpiChangedNotification);

            //从委托中移除键盘输入事件
            TextEventSetter.PreviewMouseDown -= this.tbDpi_PreviewMouseDown;
            TextEventSetter.PreviewTextInput -= this.tbDpi_PreviewTextInput;
            TextEventSetter.TextBoxGotFocus -= this.tbDpi_GotFocus;
            TextEventSetter.TextBoxLostFocus -= this.tbDpi_LostFocus;

            TextEventSetter.DPIColorChanged -= this.DPIColor_Changed;
        }

        /// <summary>
        /// Skipped before the page is loaded, since the controls have no size yet. A width change
        /// re-lays the stage buttons, which are placed from the canvas width, and a height change
        /// resizes the collapsible frames.
        /// </summary>
        protected void PageDpi_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                if (e.WidthChanged)
                {
                    CreateDpiButton(cvDPiButton);
                }

                if (e.HeightChanged)
                {
                    SetParamFramePageHeight(gdSensorProperty, spFrame);
                }
            }
        }

        /// <summary>
        /// Clicking empty page area moves focus to FocusHolder and out of any DPI text box, which
        /// raises that box's LostFocus and so starts its delayed save.
        /// </summary>
        private void PageDpi_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FocusHolder.Focus();
        }
        #endregion //Init UI
        
        #region SetSensorByProfileID

        /// <summary>
        /// Order matters here. DpiDataCurrent is rebuilt before CreateDpiButton because each button
        /// binds DpiDataCurrent[i]. The combo is set while its drop-down is closed, so
        /// cmbbxLevel_SelectionChanged ignores the change. _TempDpi is refreshed here, so the
        /// Custom snapshot follows each profile load.
        /// </summary>
        protected void SetSensorByProfileID(byte profileId, int selectedId)
        {
            SetParamFramePageHeight(gdSensorProperty, spFrame);
            SetParamFramePageControl(spFrame);

            IDpi dpi = _device as IDpi;
            if (dpi != null)
            {
                List<DpiData> dpiDatas;
                DpiParamListToDpiDataList(_currentDpi, out dpiDatas);
                this.DpiDataCurrent = dpiDatas;

                _TempDpi.Copy(_currentDpi);

                // LevelCount counts from 1 and the index from 0, so 4 stages selects index 3.
                cmbbxLevel.SelectedIndex = _currentDpi.LevelCount - 1;
                DpiMode.Mode = _currentMode;

                CreateDpiButton(cvDPiButton);
                InitRateCheckBoxs(_currentDpi.Speed == 0, _currentDpi.Rate);
            }
        }

        #endregion //SetSensorByProfileID

        #region Load the sub page
        /// <summary>
        /// Only new navigations are allowed. Back, forward and refresh requests to the slider frame
        /// are cancelled, so its content changes only through LoadDpiSliderPage.
        /// </summary>
        protected void frameXY_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode != NavigationMode.New)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs after every slider page load but acts only after SetEnableXY has queued a switch.
        /// The new page type decides whether X is also written as Y; then the buttons are rebuilt
        /// with the matching style and the flag is written to the ini.
        /// </summary>
        protected void frameXY_Navigated(object sender, NavigationEventArgs e)
        {
            if (_waitLoadingPage.Count > 0)
            {
                _waitLoadingPage.Clear();

                SaveAllDpiConfig(_currentDpi.ActiveStage, e.Content is DpiSliderAll, true, false);
                CreateDpiButton(cvDPiButton);
                SaveEnableXY();
            }
        }

        /// <summary>
        /// Does nothing while the grid has no height yet. Each Frame child that hosts a
        /// ParamFrameCollapsible gets the grid height as its normal size, and other children are
        /// skipped.
        /// </summary>
        protected void SetParamFramePageHeight(Grid grid, Panel panel)
        {
            if (grid.ActualHeight > 0)
            {
                foreach (var item in panel.Children)
                {
                    if (item is Frame)
                    {
                        Frame frame = item as Frame;
                        
                        ParamFrameCollapsible content = frame.Content as ParamFrameCollapsible;
                        if(content != null)
                        {
                            content.SetNormalSize(grid.ActualHeight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets each collapsible parameter frame reload itself from the profile; frames holding
        /// other content are skipped.
        /// </summary>
        protected void SetParamFramePageControl(Panel panel)
        {
            foreach (var item in panel.Children)
            {
                if (item is Frame)
                {
                    Frame frame = item as Frame;
                    ParamFrameCollapsible content = frame.Content as ParamFrameCollapsible;
                    if(content != null)
                    {
                        content.SetByProfile();
                    }
                }
            }
        }

        #endregion //Load the sub page

        #region Dpi slider
        /// <summary>
        /// DpiValueList is a flat list of X,Y pairs, so pair i sits at 2i and 2i+1. When LevelCount
        /// exceeds the pairs held, the missing pairs are appended from the defaults, which changes
        /// dpiParam itself. For example, 6 values (3 pairs) with LevelCount 5 appends default
        /// values 6 to 9, giving 10. Each DpiData gets the stage's X and Y, its 0-based index, the
        /// DPI limits and step, and that stage's default X.
        /// </summary>
        protected virtual void DpiParamListToDpiDataList(ProfileDpiParam dpiParam, out List<DpiData> dpiDatas)
        {
            dpiDatas = new List<DpiData>();

            int maxCount = dpiParam.DpiValueList.Count / 2;
            if (dpiParam.LevelCount > maxCount)
            {
                for (int i = maxCount; i < dpiParam.LevelCount; i++)
                {
                    dpiParam.DpiValueList.Add(_defaultDpi.DpiValueList[i * 2]);
                    dpiParam.DpiValueList.Add(_defaultDpi.DpiValueList[i * 2 + 1]);
                }
            }

            for (int i = 0; i < dpiParam.LevelCount; i++)
            {
                DpiData dpiData = new DpiData(dpiParam.DpiValueList[i * 2], dpiParam.DpiValueList[i * 2 + 1],
                        i, MIN_DPI, MAX_DPI, DPI_INTERVAL, _defaultDpi.DpiValueList[i * 2]);

                dpiDatas.Add(dpiData);
            }
        }

        /// <summary>
        /// Makes dpiValueList hold exactly stageCount pairs carrying the X and Y from dpiDatas.
        /// Returns true only if nothing had to be trimmed, padded or overwritten.
        /// </summary>
        protected bool DpiDataListToDpiParamList(List<DpiData> dpiDatas, ref List<int> dpiValueList, int stageCount, bool isAllXY)
        {
            bool isAvailable = true;
            int maxCount = dpiValueList.Count / 2;

            // For example, 8 values (4 pairs) with stageCount 3 removes indices 7 and 6 from the
            // end and leaves 6. A list that is too short is padded from the defaults instead.
            if(maxCount > stageCount)
            {
                for (int i = dpiValueList.Count - 1; i >= stageCount * 2; i--)
                {
                    dpiValueList.RemoveAt(i);
                }

                maxCount = dpiValueList.Count / 2;
                isAvailable = false;
            }
            else if (maxCount < stageCount)
            {
                for (int i = maxCount; i < stageCount; i++)
                {
                    dpiValueList.Add(_defaultDpi.DpiValueList[i * 2]);
                    dpiValueList.Add(_defaultDpi.DpiValueList[i * 2 + 1]);
                }

                maxCount = dpiValueList.Count / 2;
                isAvailable = false;
            }

            // Missing slider entries are filled with default-valued DpiData, so the loop below can
            // read every index up to maxCount.
            if (dpiDatas.Count < maxCount)
            {
                isAvailable = false;
                for (int i = dpiDatas.Count; i < maxCount; i++)
                {
                    dpiDatas.Add(
                        new DpiData(_defaultDpi.DpiValueList[i * 2], _defaultDpi.DpiValueList[i * 2 +1],
                        i, MIN_DPI, MAX_DPI, DPI_INTERVAL, _defaultDpi.DpiValueList[i * 2]));
                }
            }

            for (int i = 0; i < maxCount; i++)
            {
                if(dpiValueList[i * 2] != (int)dpiDatas[i].X)
                {
                    dpiValueList[i * 2] = (int)dpiDatas[i].X;
                    isAvailable = false;
                }

                // With isAllXY the Y slot takes X as well, so both axes carry the one combined
                // value; the int cast drops any fraction.
                if (isAllXY)
                {
                    if(dpiValueList[i * 2 + 1] != (int)dpiDatas[i].X)
                    {
                        dpiValueList[i * 2 + 1] = (int)dpiDatas[i].X;
                        isAvailable = false;
                    }
                }
                else
                {
                    if (dpiValueList[i * 2 + 1] != (int)dpiDatas[i].Y)
                    {
                        dpiValueList[i * 2 + 1] = (int)dpiDatas[i].Y;
                        isAvailable = false;
                    }
                }
            }

            return isAvailable;
        }
        #endregion // Dpi

        #region Click event
        /// <summary>
        /// Profile changes may be raised off the UI thread. Any managed thread ID above 1 is
        /// treated as a worker, and the reload is marshalled through Dispatcher.Invoke, which
        /// blocks until the reload has run.
        /// </summary>
        protected void ProfileSelectedChanged(byte profileID, int selectedId, int oldId)
        {
            if (Thread.CurrentThread.ManagedThreadId > 1)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.SetSensorByProfileID(profileID, selectedId);
                });
            }
            else
            {
                this.SetSensorByProfileID(profileID, selectedId);
            }
        }

        protected void SaveEnableXY()
        {
            // Stored as "1" or "0", the form InitParam reads back.
            _device.Ini.SetValue("DPI", "EnableXY", string.Format("{0}", IsEnableXY ? 1 : 0));
        }

        #endregion // Click event

        /// <summary>
        /// Acts only while the drop-down is open, so user picks are saved but changes to
        /// SelectedIndex made in code are not. Index 0 means one stage.
        /// </summary>
        protected void cmbbxLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbbx = sender as ComboBox;
            if (cmbbx != null && cmbbx.IsDropDownOpen)
            {
                DpiStageCountChanged(cmbbx.SelectedIndex + 1);
            }
        }

        /// <summary>
        /// Stages count from 1. If the active stage lies beyond the new count it is clamped, so
        /// active 5 with count 3 makes stage 3 active. The settings are then saved with backup on
        /// and no forced command, and the buttons are redrawn.
        /// </summary>
        protected void DpiStageCountChanged(int count)
        {
            IDpi dpi = _device as IDpi;
            if (dpi != null)
            {
                _currentDpi.LevelCount = count;

                if (count < _currentDpi.ActiveStage)
                {
                    _currentDpi.ActiveStage = (byte)count;
                }

                SaveAllDpiConfig(_currentDpi.ActiveStage, frameXY.Content is DpiSliderAll, true, false);
                CreateDpiButton(cvDPiButton);
            }
        }


        /// <summary>
        /// Only JmDevice devices pick stage colours. The sender's Tag holds the 0-based stage
        /// index, and the picker opens with that stage's current brush colour.
        /// </summary>
        private void DPIColor_Changed(object sender, RoutedEventArgs e)
        {
            if (_device is JmDevice)
            {
                var item = sender as CheckBox;
                PickColorBtnId = Int32.Parse(item.Tag.ToString());
                // The picker shows in frameReserved until OK hands its colour to SetPickColor.
                frameReserved.Navigate(new PageColorPicker(_mainWnd as MainWindow, ((SolidColorBrush)_dpiIndicatorColors[PickColorBtnId]).Color, null,
                    color => { SetPickColor(color); frameReserved.Content = null; }));
            }
        }


        /// <summary>
        /// The new brush is stored first so the rebuilt buttons show it, then the colour is sent to
        /// the device for that index. The loop breaks right after CreateDpiButton because the
        /// rebuild clears the canvas children being enumerated.
        /// </summary>
        public void SetPickColor(System.Windows.Media.Color color)
        {
            _dpiIndicatorColors[PickColorBtnId] = new System.Windows.Media.SolidColorBrush(color);
            foreach (var btn in cvDPiButton.Children)
            {
                var item = btn as DpiRadioButton ;
                if(item.ID==PickColorBtnId)
                {
                    CreateDpiButton(cvDPiButton);
                    (_device as JmDevice).SetDPIStageColor(color, PickColorBtnId);
                    break;
                }
            }
        }
        /// <summary>
        /// Any pending text-box save is dropped first. Checked also fires when SetSelectedDpiButton
        /// sets IsChecked in code, so only a clicked button (under the mouse and focused) saves,
        /// and only if it is not already the active stage.
        /// </summary>
        protected void DpiBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (_queueDpiTextBoxLostFocus.Count > 0)
            {
                _queueDpiTextBoxLostFocus.Dequeue();
            }

            var btn = sender as DpiRadioButton;
            if (btn != null && btn.IsMouseOver && btn.IsFocused)
            {
                if (btn.Stage != _currentDpi.ActiveStage)
                {
                    SaveSelectedDpiStage(btn.Stage);
                }
            }
        }

        protected abstract void SaveAllDpiConfig(int stage, bool isAllXY, bool backup = true, bool alwaysSetCommand = false);

        protected abstract void SaveSelectedDpiStage(int stage);

        /// <summary>
        /// Nothing is drawn until the canvas has a width; PageDpi_SizeChanged redraws when it gets
        /// one. The buttons are rebuilt from scratch and bound to DpiDataCurrent by index.
        /// </summary>
        protected void CreateDpiButton(Panel canvas)
        {
            if (canvas.ActualWidth > 0)
            {
                canvas.Children.Clear();

                for (int i = 0; i < _currentDpi.LevelCount; i++)
                {
                    DpiRadioButton btn = new DpiRadioButton();
                    btn.DataContext = DpiDataCurrent[i];
                    // The XY style is used when the axes are separate. Otherwise JmDevice gets the
                    // style with a colour picker, and other devices get the plain one.
                    btn.Style = FindResource(IsEnableXY ? "DpiXYRadioButtonStyle": _device is JmDevice? "DpiRadioButtonStyle_PickColor" : "DpiRadioButtonStyle") as Style;
                    
                    btn.DpiIndicator = _dpiIndicatorColors[i];
                    btn.SetResourceReference(DpiRadioButton.BackgroundProperty, "Theme.Color.DpiButton.Background");
                    btn.SetResourceReference(DpiRadioButton.ForegroundProperty, "Theme.Color.FontColor");
                    btn.SetResourceReference(DpiRadioButton.SelectedColorProperty, "Theme.Color.Main");
                    btn.SetResourceReference(DpiRadioButton.SelectedFontColorProperty, "Theme.Color.White");
                    btn.SetResourceReference(DpiRadioButton.StageTextProperty, "LangKey.Stage");
                    btn.Stage = i + 1;
                    btn.ID = i;
                    btn.HorizontalAlignment = HorizontalAlignment.Center;
                    btn.Checked += new RoutedEventHandler(DpiBtn_Checked);
                    canvas.Children.Add(btn);

                    // Spaces the buttons evenly across the canvas for the default level count,
                    // assuming 100 units per button: spacing = (width - n*100)/(n-1) + 100. For
                    // example, width 700 with n 6 gives 120, so the lefts are 0, 120 … 600. With
                    // fewer current stages the buttons keep those slots and the right end stays
                    // empty.
                    int maxCount = _defaultDpi.LevelCount;
                    double spacing = (canvas.ActualWidth - maxCount * 100) / (maxCount - 1) + 100;
                    double x = spacing * i;
                    Canvas.SetLeft(btn, x);
                }

                SetSelectedDpiButton(canvas, _currentDpi.ActiveStage);
            }
        }

        /// <summary>
        /// Checks the first button whose 1-based Stage matches and points the slider at that
        /// button's 0-based ID; if none matches, nothing changes. Setting IsChecked raises Checked,
        /// which DpiBtn_Checked ignores unless the button was clicked.
        /// </summary>
        protected void SetSelectedDpiButton(Panel canvas, int stage)
        {
            foreach (var item in canvas.Children)
            {
                var btn = item as DpiRadioButton;
                if (btn != null && btn.Stage == stage)
                {
                    DpiMode.Mode = _currentMode;
                    btn.IsChecked = true;
                    SetSliderDataContext(btn.ID);
                    break;
                }
            }
        }

        /// <summary>
        /// 当数字框中输入时
        /// </summary>
        protected void tbDpi_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string value = e.Text;
            // Enter moves focus to the next control, which raises LostFocus and starts the save.
            // Any other input is blocked unless it is a single digit.
            if (value == "\r")
            {
                var tb = sender as TextBox;
                if(tb != null)
                {
                    //MoveFocus takes a TraversalRequest as its argument.
                    TraversalRequest request = new
                      TraversalRequest(FocusNavigationDirection.Next);

                    // Change keyboard focus.
                    tb.MoveFocus(request);
                }
                return;
            }

            e.Handled = !Regex.IsMatch(value, @"^[0-9]$");
        }

        /// <summary>
        /// A first click on an unfocused box focuses it and stops the click there, so the selection
        /// made in tbDpi_GotFocus stays instead of the click placing the caret.
        /// </summary>
        protected void tbDpi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null && !tb.IsFocused)
            {
                tb.Focus();
                e.Handled = true;
            }
        }

        protected void tbDpi_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as DpiTextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }

        /// <summary>
        /// The Tag picks the axis: 1 is X, 2 is Y, and anything else is the combined value. If the
        /// text no longer matches the stored value, the Text binding to that property is recreated
        /// so the box shows the stored value again.
        /// </summary>
        protected void tbDpi_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as DpiTextBox;
            if (tb != null)
            {
                string sMode = null;
                double dValue;
                int mode = Convert.ToInt32(tb.Tag);
                if (mode == 1)
                    dValue = DpiDataCurrent[tb.ID].X;
                else if (mode == 2)
                    dValue = DpiDataCurrent[tb.ID].Y;
                else
                    dValue = DpiDataCurrent[tb.ID].XY;

                if (tb.Text.CompareTo(dValue.ToString()) != 0)
                {
                    if (mode == 1)
                        sMode = "X";
                    else if (mode == 2)
                        sMode = "Y";
                    else
                        sMode = "XY";
                    tb.SetBinding(TextBox.TextProperty, sMode);
                }

                // The save waits 200 ms on a background thread, then runs on the UI thread only if
                // exactly one entry is queued. A stage click in the meantime dequeues the entry
                // and cancels the save, and if several boxes queue within that window none of them
                // saves. The stage passed on is ID + 1.
                _queueDpiTextBoxLostFocus.Enqueue(tb.ID);
                new Thread(() =>
                {
                    Thread.Sleep(200);
                    this.Dispatcher.Invoke(() =>
                    {
                        if (_queueDpiTextBoxLostFocus.Count == 1)
                        {
                            _queueDpiTextBoxLostFocus.Dequeue();
                            SaveSelectedDpiValue(tb.ID + 1, mode);
                        }
                    });
                })
                { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Save the Stage value
        /// </summary>
        protected abstract void SaveSelectedDpiValue(int stage, int mode);

        /// <summary>
        /// The queued entry tells frameXY_Navigated that this navigation is a user switch that has
        /// to be saved.
        /// </summary>
        protected void SetEnableXY(bool isEnable)
        {
            LoadDpiSliderPage(isEnable);
            _waitLoadingPage.Enqueue(true);
        }

        /// <summary>
        /// IsMouseOver filters out check changes that come from the IsEnableXY binding, so only
        /// clicks switch the slider page.
        /// </summary>
        protected void ChkbxIsXY_CheckChanged(object sender, RoutedEventArgs e)
        {
            var chkbx = sender as CheckBox;
            if (chkbx != null && chkbx.IsMouseOver)
            {
                SetEnableXY(chkbx.IsChecked == true);
            }
        }

        /// <summary>
        /// IsFocused limits this to user clicks, so DpiMode updates made in code leave the saved
        /// settings alone.
        /// </summary>
        protected void radioDefault_CheckedChaged(object sender, RoutedEventArgs e)
        {
            var rdb = sender as RadioButton;
            if (rdb != null && rdb.IsFocused)
            {
                if (rdb.IsChecked == true)
                {
                    DpiSelectModeChanged(UserModeIndex.Default);
                }
            }
        }

        protected void radioCustom_CheckedChanged(object sender, RoutedEventArgs e)
        {
            var rdb = sender as RadioButton;
            if (rdb != null && rdb.IsFocused)
            {
                if (rdb.IsChecked == true)
                {
                    DpiSelectModeChanged(UserModeIndex.Custom);
                } 
            }
        }

        /// <summary>
        /// Default copies the defaults into the profile and saves with no backup and the command
        /// always sent. Custom restores the _TempDpi snapshot and saves with a backup. Both rebuild
        /// the slider data before the copy and redraw the buttons afterwards.
        /// </summary>
        protected void DpiSelectModeChanged(UserModeIndex mode)
        {
            if (mode == UserModeIndex.Default)
            {
                List<DpiData> dpiDataList;
                DpiParamListToDpiDataList(_defaultDpi, out dpiDataList);
                DpiDataCurrent = dpiDataList;

                _currentDpi.Copy(_defaultDpi);

                SaveAllDpiConfig(_currentDpi.ActiveStage, frameXY.Content is DpiSliderAll, false, true);
            }
            else
            {
                List<DpiData> dpiDataList;
                DpiParamListToDpiDataList(_TempDpi, out dpiDataList);
                DpiDataCurrent = dpiDataList;

                _currentDpi.Copy(_TempDpi);
                SaveAllDpiConfig(_currentDpi.ActiveStage, frameXY.Content is DpiSliderAll, true, false);
            }
            CreateDpiButton(cvDPiButton);
        }

        /// <summary>
        /// Each call navigates to a new page instance: separate X and Y sliders when enabled, one
        /// combined slider otherwise.
        /// </summary>
        protected void LoadDpiSliderPage(bool isEnable)
        {
            if (isEnable)
            {
                this.frameXY.Navigate(new DpiSliderXY(this, _device));
            }
            else
            {
                this.frameXY.Navigate(new DpiSliderAll(this, _device));
            }
        }

        /// <summary>
        /// id is the 0-based button ID. If the frame does not yet hold the expected page type, the
        /// slider is left unchanged.
        /// </summary>
        protected void SetSliderDataContext(int id)
        {
            if (this.IsEnableXY)
            {
                DpiSliderXY page = frameXY.Content as DpiSliderXY;
                if (page != null)
                {
                    page.SetSliderDataContext(DpiDataCurrent[id]);
                }
            }
            else
            {
                DpiSlider page = frameXY.Content as DpiSlider;
                if (page != null)
                {
                    page.SetSliderDataContext(DpiDataCurrent[id]);
                }
            }
        }

        /// <summary>
        /// value is not used; the subclass saves the active stage's stored value for the given axis
        /// mode.
        /// </summary>
        public void DpiSliderDragRelease(int mode, double value)
        {
            SaveSelectedDpiValue(_currentDpi.ActiveStage, mode);
        }

        public void DpiValueChanged(int mode, double value)
        {

        }

        /// <summary>
        /// x and y are ignored. The button for the profile's active stage is reselected, which also
        /// points the slider back at it.
        /// </summary>
        protected void DpiChangedNotification(int x, int y)
        {
            SetSelectedDpiButton(cvDPiButton, _currentDpi.ActiveStage);
        }
        #region Report rate
        /// <summary>
        /// Speed 0 selects the full-speed rate table and any other speed the high-speed table.
        /// Nothing happens unless the report rate frame and its module are loaded. The overload
        /// below also passes the glass flag.
        /// </summary>
        protected void InitRateCheckBoxs(bool fullSpeed, byte rate)
        {
            ReprotRateFrame reportRateFrame = frameReportRate.Content as ReprotRateFrame;
            if (reportRateFrame != null)
            {
                ReportRateModule UserCtrlModuleReportRate = reportRateFrame.GetControlModule() as ReportRateModule;
                if (UserCtrlModuleReportRate != null)
                {
                    if (fullSpeed)
                    {
                        UserCtrlModuleReportRate.InitRateCheckBoxs(rate, _dictFullSpeed, new RoutedEventHandler(RadioRate_Click));
                    }
                    else
                    {
                        UserCtrlModuleReportRate.InitRateCheckBoxs(rate, _dictHighSpeed, new RoutedEventHandler(RadioRate_Click));
                    }
                }
            }
        }

        protected void InitRateCheckBoxs(bool fullSpeed, byte rate, byte glassFlag)
        {
            ReprotRateFrame reportRateFrame = frameReportRate.Content as ReprotRateFrame;
            if (reportRateFrame != null)
            {
                ReportRateModule UserCtrlModuleReportRate = reportRateFrame.GetControlModule() as ReportRateModule;
                if (UserCtrlModuleReportRate != null)
                {
                    if (fullSpeed)
                    {
                        UserCtrlModuleReportRate.InitRateCheckBoxs(rate, glassFlag, _dictFullSpeed, new RoutedEventHandler(RadioRate_Click));
                    }
                    else
                    {
                        UserCtrlModuleReportRate.InitRateCheckBoxs(rate, glassFlag, _dictHighSpeed, new RoutedEventHandler(RadioRate_Click));
                    }
                }
            }
        }

        /// <summary>
        /// The radio's Tag is the rate byte, and only a different rate is sent. On success, the
        /// rate is looked up in the table for the current speed and that value is raised with
        /// false.
        /// </summary>
        protected void RadioRate_Click(object sender, RoutedEventArgs e)
        {   
            byte rate = (byte)Convert.ToInt32((sender as RadioButton).Tag);

            IDpi dpi = _device as IDpi;
            byte profileId = _currentProfile.ProfileId;
            if (this._currentDpi.Rate != rate)
            {
                if(dpi.SetReportrate(profileId, _currentDpi.Speed, rate, true))
                {
                    var dict = _currentDpi.Speed == 0 ? _dictFullSpeed : _dictHighSpeed;
                    if(ReportRateChanged != null)
                    {
                        ReportRateChanged(dict[rate], false);
                    }
                } 
            }
        }

        /// <summary>
        /// Pushes a device-reported speed and rate into the rate control, then raises the raw rate
        /// with true. Without the frame and its module nothing is raised.
        /// </summary>
        protected void ReportRateChangedNotification(byte speed, byte rate)
        {
            ReprotRateFrame reportRateFrame = frameReportRate.Content as ReprotRateFrame;
            if (reportRateFrame != null)
            {
                ReportRateModule UserCtrlModuleReportRate = reportRateFrame.GetControlModule() as ReportRateModule;
                if (UserCtrlModuleReportRate != null)
                {
                    UserCtrlModuleReportRate.ReportRateChanged(speed, rate);
                    if (ReportRateChanged != null)
                    {
                        ReportRateChanged(rate, true);
                    }
                }
            }
        }

        /// <summary>
        /// Only ISensorCalibrateV2 devices react. Speed and rate are re-read from the device into
        /// the current profile before the rate choices are rebuilt with the sensor's own glass
        /// flag, while the tip follows the flag passed in.
        /// </summary>
        protected void GlassFlagChanged(byte glassFlag)
        {
            ISensorCalibrateV2 sensorCalibrate = _device as ISensorCalibrateV2;
                
                if (sensorCalibrate != null)
                {
                    IDpi dpi = _device as IDpi;
                    dpi.GetReportRate(_currentProfile.ProfileId, ref this._currentDpi.Speed, ref this._currentDpi.Rate);
                    InitRateCheckBoxs(_currentDpi.Speed == 0, _currentDpi.Rate, sensorCalibrate.GlassFlag);
                    ShowGlassMaterialTip(glassFlag);
                }
            
        }

        private void GetCurrentPollingRate(byte glassFlag)
        {
            
        }
        /// <summary>
        /// Row 7 of gdMain is animated to 45 for flag 0 and to 0 for flag 1, with 100 as the
        /// duration argument. The animation is skipped when the row is already at that height, and
        /// other flag values change nothing.
        /// </summary>
        private void ShowGlassMaterialTip(byte glassFlag)
        {
            if (glassFlag == 0)
            {
                if (gdMain.RowDefinitions[7].Height != new GridLength(45))
                {
                    UiLibrary.AnimationEffect.GridColumnHeightScale(gdMain.RowDefinitions[7], 45, 100, GridColumnHeightScale_Completed);
                }
            }
            else if(glassFlag == 1)
            {
                if (gdMain.RowDefinitions[7].Height != new GridLength(0))
                {
                    UiLibrary.AnimationEffect.GridColumnHeightScale(gdMain.RowDefinitions[7], 0, 100, GridColumnHeightScale_Completed);
                }
            }
        }

        /// <summary>
        /// Unhooks itself from the clock group and writes the first child animation's To length
        /// onto its target row as the Height.
        /// </summary>
        public void GridColumnHeightScale_Completed(object sender, EventArgs e)
        {
            var group = sender as ClockGroup;
            if (group != null)
            {
                group.Completed -= GridColumnHeightScale_Completed;
                var gla = (GridLengthAnimation)group.Children[0].Timeline;
                (Storyboard.GetTarget(gla) as RowDefinition).Height = gla.To;
            }
        }

        #endregion //Report rate
    }
}
