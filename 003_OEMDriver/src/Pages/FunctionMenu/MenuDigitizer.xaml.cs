/*
 * Lets the user pick a screen point for a key button's digitizer function, draws it as a dot on a
 * small copy of the primary screen, and writes it to the device in tablet resolution. The X and Y
 * setters cap the value at the screen size and redraw the dot through SetPointPosistion, which
 * also turns Save on or off by comparing the point with buttonParamBackup. ReLoad takes that
 * backup from the current button and sets the starting point. Save writes the new setting and
 * moves the state it replaced into the backup, so Cancel can write it back.
 */
using BelteTor;
using LangLibrary;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UiLibrary;

namespace OEMDriver.Pages.FunctionMenu
{
    public partial class MenuDigitizer : MenuBase
    {
        /// <summary>
        /// Primary screen size in pixels, read once in InitPage and used to scale between screen
        /// and tablet coordinates.
        /// </summary>
        private double _screenWidth = 0;
        private double _screenHeight = 0;
        private const double PHYSICAL_WIDTH = 1920;//数位板显示的宽高，1920*1200
        private const double PHYSICAL_HEIGHT = 1200;
        /// <summary>
        /// Pixels of preview per screen pixel; bdShow is 150 wide, so a 1920-wide screen gives
        /// 0.078125.
        /// </summary>
        private double _rate = 0;

        private int _x = 0;
        public int X
        {
            get => _x;
            set
            {
                if (_x != value)
                {
                    // Only the upper bound is capped here, at the screen width.
                    _x = value > _screenWidth ? (int)_screenWidth : value;
                    NotifyPropertyChanged(nameof(X));
                }
                // Runs even when the value is unchanged, so the dot and the Save state refresh on
                // every assignment.
                SetPointPosistion(_x, Y);
            }
        }

        private int _y = 0;
        public int Y
        {
            get => _y;
            set
            {
                if (_y != value)
                {
                    // Capped at the screen height, as X is capped at the width.
                    _y = value > _screenHeight ? (int)_screenHeight : value;
                    NotifyPropertyChanged(nameof(Y));
                }

                SetPointPosistion(X, _y);
            }
        }
        public MenuDigitizer(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();

            // The handlers are attached on Loaded rather than here because the page can be loaded
            // and unloaded more than once.
            Loaded += MenuDigitizer_Loaded;
            Unloaded += MenuDigitizer_Unloaded;
        }

        private void MenuDigitizer_Loaded(object sender, RoutedEventArgs e)
        {
            // Language and theme are applied again on each load, so the page picks up changes made
            // while it was not shown.
            LanguageChanged();
            ThemeChanged();
            Global.LanguageChanged += new Global.LanguageSelectChangedEvent(this.LanguageChanged);
            cmbbMode.SelectionChanged += CmbbMode_SelectionChanged;
            tbX.InputFinshed += TbX_InputFinshed;
            tbY.InputFinshed += TbY_InputFinshed;
        }

        private void MenuDigitizer_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.LanguageChanged -= new Global.LanguageSelectChangedEvent(this.LanguageChanged);
            cmbbMode.SelectionChanged -= CmbbMode_SelectionChanged;
        }

        private void InitPage()
        {
            _screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            _screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            // The preview keeps the screen's aspect ratio: a 1920x1080 screen gives a 150 by
            // 84.375 box.
            if (0 != _screenWidth)
            {
                _rate = 150 / _screenWidth;

                bdShow.Width = 150;
                bdShow.Height = _screenHeight * _rate;
            }
            tbX.DataContext = this;
            tbY.DataContext = this;

            pathPoint.Fill = new SolidColorBrush(Global.COLOR_THEME);
            // Starts in text-input mode, with the X and Y boxes editable.
            ModeChanged(0);
        }

        private void LanguageChanged()
        {
            List<string> mode = new List<string>()
            {
                LangLibrary.Language.GetText( LangKey.DigitizerModeTextBoxInput ),
                LangLibrary.Language.GetText( LangKey.DigitizerModePositionAdjust ),
            };
            // The index is read before ItemsSource is replaced, because replacing it clears the
            // selection; a -1 that arrives during the swap is skipped by
            // CmbbMode_SelectionChanged.
            int selcted = cmbbMode.SelectedIndex;
            cmbbMode.ItemsSource = mode;
            cmbbMode.SelectedIndex = (selcted >= 0) ? selcted : 0;
        }

        private void ThemeChanged()
        {
            // The dark theme gets a dark combo box and dark buttons with white text; any other
            // theme gets light controls with black text.
            if (Global.theme.Mode == ThemeColorIndex.Dark)
            {
                SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(49, 49, 49));
                cmbbMode.Background = brush;

                SolidColorBrush brushTxt = new SolidColorBrush(Global.COLOR_WHITE);
                lbX.Foreground = lbY.Foreground = cmbbMode.Foreground = brushTxt;

                SolidColorBrush brushBtn = new SolidColorBrush(Color.FromRgb(67, 67, 67));
                btnPosition.Background = btnSave.Background = btnCancel.Background = brushBtn;

                SolidColorBrush brushBtnTxt = new SolidColorBrush(Global.COLOR_WHITE);
                btnPosition.Foreground = btnSave.Foreground = btnCancel.Foreground = brushBtnTxt;
            }
            else
            {
                SolidColorBrush brush = new SolidColorBrush(Global.COLOR_WHITE);
                cmbbMode.Background = brush;
                SolidColorBrush brushTxt = new SolidColorBrush(Global.COLOR_BLACK);
                lbX.Foreground = lbY.Foreground = brushTxt;
                cmbbMode.Foreground = new SolidColorBrush(Color.FromRgb(49, 49, 49));

                SolidColorBrush brushBtn = new SolidColorBrush(Color.FromRgb(176, 176, 176));
                btnPosition.Background = btnSave.Background = btnCancel.Background = brushBtn;
                SolidColorBrush brushBtnTxt = new SolidColorBrush(Global.COLOR_BLACK);
                btnPosition.Foreground = btnSave.Foreground = btnCancel.Foreground = brushBtnTxt;
            }
        }

        private void CmbbMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cmbb)
            {
                // A negative index appears while the item list is being replaced, and it is
                // ignored here.
                if (cmbb.SelectedIndex >= 0)
                {
                    ModeChanged(cmbb.SelectedIndex);
                }
            }
        }

        private void ModeChanged(int sel)
        {
            // Index 0 lets the user type the coordinates; any other index makes the boxes
            // read-only and shows the position button.
            if (sel == 0)//位置输入
            {
                btnPosition.Visibility = Visibility.Hidden;
                tbX.IsReadOnly = false;
                tbY.IsReadOnly = false;
            }
            else//位置调整
            {
                btnPosition.Visibility = Visibility.Visible;
                tbX.IsReadOnly = true;
                tbY.IsReadOnly = true;
            }
        }

        //按键保存
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //保存
            KeyButtonParamBase buttonCopy = new KeyButtonParamBase(_currentDevice);
            // buttonCopy starts from the last saved state and only its function data is replaced
            // below.
            buttonCopy.Copy(buttonParamBackup);

            // The backup now holds the state this save replaces, which Cancel writes back and the
            // change event reports as the old value.
            buttonParamBackup.Copy(_currentDevice.CurrentButton);

            // Byte 0 stays zero; bytes 1-2 and 3-4 hold X and Y, high byte first.
            buttonCopy.Data = new byte[5];
            //X 坐标 转换成数位板分辨率
            int x = (int)((double)X * (PHYSICAL_WIDTH / _screenWidth));
            //Y 坐标 转换成数位板分辨率
            int y = (int)((double)Y * (PHYSICAL_HEIGHT / _screenHeight));
            // For example, X=1280 on a 2560-wide screen gives 1280*1920/2560 = 960 = 0x03C0, so
            // byte 1 is 0x03 and byte 2 is 0xC0.
            buttonCopy.Data[1] = (byte)((x & 0xFF00) >> 8);
            buttonCopy.Data[2] = (byte)((x & 0x00FF));
            buttonCopy.Data[3] = (byte)((y & 0xFF00) >> 8);
            buttonCopy.Data[4] = (byte)((y & 0x00FF));
            buttonCopy.FunctionId = (byte)FunctionIndex.Digitizer;
            buttonCopy.IsCustom = true;
            if (_currentDevice.SetKeyButtonFunction(buttonCopy, false))
            {
                // The handler receives the new setting first and the one it replaced second.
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

                if (buttonParamBackup.FunctionId == (byte)FunctionIndex.Digitizer)
                {
                    // Data bytes hold tablet-resolution values and are scaled back to screen
                    // pixels as ReLoad does.
                    X = ScreenX(buttonParamBackup.Data);
                    Y = ScreenY(buttonParamBackup.Data);
                }
            }
        }

        /// <summary>
        /// Tablet to screen scale of the stored Data bytes, the inverse of the conversion in Save;
        /// truncation can shift a round trip by one pixel.
        /// </summary>
        private int ScreenX(byte[] data) => (int)((double)((data[1] << 8) | data[2]) * (_screenWidth / PHYSICAL_WIDTH));

        /// <summary>
        /// For example, bytes 0x02,0x58 give 600, which is 720 pixels on a 1440-high screen
        /// (600*1440/1200).
        /// </summary>
        private int ScreenY(byte[] data) => (int)((double)((data[3] << 8) | data[4]) * (_screenHeight / PHYSICAL_HEIGHT));

        public override void ReLoad()
        {
            if (_currentDevice.CurrentButton != null)
            {
                buttonParamBackup = new KeyButtonParamBase(_currentDevice);
                buttonParamBackup.Copy(_currentDevice.CurrentButton);

                if (_currentDevice.CurrentButton.FunctionId == (byte)FunctionIndex.Digitizer)
                {
                    X = ScreenX(_currentDevice.CurrentButton.Data);
                    Y = ScreenY(_currentDevice.CurrentButton.Data);
                }
                else
                {
                    // A button that has no digitizer function yet starts at the centre of the
                    // screen.
                    X = (int)(_screenWidth / 2);
                    Y = (int)(_screenHeight / 2);
                }
            }
            // Cancel stays off until a save in this session creates something to undo.
            btnCancel.IsEnabled = false;
        }

        /// <summary>
        /// Maps pos from the range 0..trueH to l..h; tureL is 0 at every call site. For example, 75
        /// in a 150-wide box with h=148 and l=0 gives 74.
        /// </summary>
        private void PositionAdjust(ref int pos, double h, double l, double trueH, double tureL)
        {
            double p = (double)pos / (trueH - tureL);
            pos = (int)(p * (h - l) + l);
        }

        private void SetPointPosistion(double x, double y)
        {
            int tempX = (int)(x * _rate);
            // Two pixels are taken off the width so the dot stays inside the preview.
            PositionAdjust(ref tempX, bdShow.Width - 2, 0, bdShow.Width, 0);
            int tempY = (int)(y * _rate);
            // The vertical range is 3..Height-3, keeping the dot off the top and bottom edges.
            PositionAdjust(ref tempY, bdShow.Height - 3 * 2, 3, bdShow.Height, 0);
            int rotate = x > (_screenWidth / 2) ? 0 : 1;//当mark光球在右半边时圆弧方向
            // The path draws a 4-radius arc between two points one pixel apart, which shows as a
            // round dot; the sweep flag changes with the screen half the dot is in.
            string data = $"M {tempX},{tempY} A 4,4 0 1 {rotate} {tempX},{tempY + 1} Z";
            pathPoint.Data = Geometry.Parse(data);

            // Save turns on only when the point differs from the stored digitizer point; for any
            // other stored function it is always on.
            if (buttonParamBackup.FunctionId == (byte)FunctionIndex.Digitizer)
            {
                // Compares with the stored tablet-resolution bytes scaled to screen pixels as
                // ReLoad does.
                btnSave.IsEnabled = x != ScreenX(buttonParamBackup.Data) || y != ScreenY(buttonParamBackup.Data);
            }
            else
            {
                btnSave.IsEnabled = true;
            }
        }

        private void tbX_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // An emptied box gets the current value back instead of staying blank.
                if (tb.Text.Length == 0)
                {
                    tb.Text = $"{X}";
                }
            }
        }
        private void tbY_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                if (tb.Text.Length == 0)
                {
                    tb.Text = $"{Y}";
                }
            }
        }

        private void TbX_InputFinshed(object sender, RoutedEventArgs e)
        {
            // Moves focus to the combo box, so the text box loses focus when input finishes.
            cmbbMode.Focus();
        }

        private void TbY_InputFinshed(object sender, RoutedEventArgs e)
        {
            cmbbMode.Focus();
        }

        private void btnPosition_Click(object sender, RoutedEventArgs e)
        {
            // Starts two scale animations on the main window with the 1,0 and 0,1 arguments
            // swapped. The first one's completion hides the window, and the second one's
            // completion drops the Topmost raised here.
            AnimationEffect.ScaleEasingAnimationShow(_mainWindow, 0.5, 0.5, 1, 0, 5, new TimeSpan(0, 0, 0, 0, 250), CloseWindowScaleAnimation_Completed);
            _mainWindow.Visibility = Visibility.Visible;
            _mainWindow.Topmost = true;
            AnimationEffect.ScaleEasingAnimationShow(_mainWindow, 0.5, 0.5, 0, 1, 5, new TimeSpan(0, 0, 0, 0, 250), ShowWindowScaleAnimation_Completed);
        }

        private void CloseWindowScaleAnimation_Completed(object sender, EventArgs e)
        {
            _mainWindow.Visibility = Visibility.Hidden;
        }
        private void ShowWindowScaleAnimation_Completed(object sender, EventArgs e)
        {
            _mainWindow.Topmost = false;
        }
    }
}
