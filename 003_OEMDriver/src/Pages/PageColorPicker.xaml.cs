using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OEMDriver.Pages
{
    /// <summary>
    /// Colour picker hosted by the LED pages: R, G and B sliders and a hex box. Each change made
    /// by the user is reported through the changed callback, OK through the confirmed one; colours
    /// set from code report nothing.
    /// </summary>
    public partial class PageColorPicker : Page
    {
        private readonly Action<Color> _colorChanged;
        private readonly Action<Color> _colorConfirmed;
        private Color _color;
        /// <summary>
        /// Set while the controls are filled from code, so that their change events are not taken
        /// for the user's.
        /// </summary>
        private bool _isSettingUi = false;

        public PageColorPicker(MainWindow mainWindow, Color color, Action<Color> colorChanged, Action<Color> colorConfirmed)
        {
            InitializeComponent();
            _colorChanged = colorChanged;
            _colorConfirmed = colorConfirmed;
            SetColor(color);
        }

        /// <summary>
        /// Makes color the picker's starting colour (the left swatch) and shows it.
        /// </summary>
        public void SetColor(Color color)
        {
            bdOriginal.Background = new SolidColorBrush(color);
            SetColorUiOnly(color);
        }

        /// <summary>
        /// Shows color as the colour being picked, keeping the starting colour.
        /// </summary>
        public void SetColorUiOnly(Color color)
        {
            _color = Color.FromRgb(color.R, color.G, color.B);
            _isSettingUi = true;
            sliderR.Value = _color.R;
            sliderG.Value = _color.G;
            sliderB.Value = _color.B;
            _isSettingUi = false;
            ShowColor();
        }

        private void ShowColor()
        {
            bdPreview.Background = new SolidColorBrush(_color);
            tbHex.Text = string.Format("#{0:X2}{1:X2}{2:X2}", _color.R, _color.G, _color.B);
        }

        private void UserChangedColor(Color color)
        {
            _color = color;
            ShowColor();
            _colorChanged?.Invoke(_color);
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The sliders exist only once InitializeComponent has created all three.
            if (!_isSettingUi && sliderR != null && sliderG != null && sliderB != null)
            {
                UserChangedColor(Color.FromRgb((byte)sliderR.Value, (byte)sliderG.Value, (byte)sliderB.Value));
            }
        }

        /// <summary>
        /// Takes "#RRGGBB" or "RRGGBB"; any other text is replaced by the current colour.
        /// </summary>
        private void ApplyHexText()
        {
            string text = tbHex.Text.Trim().TrimStart('#');
            int rgb;
            if (text.Length == 6 && int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
            {
                Color color = Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
                if (color != _color)
                {
                    _isSettingUi = true;
                    sliderR.Value = color.R;
                    sliderG.Value = color.G;
                    sliderB.Value = color.B;
                    _isSettingUi = false;
                    UserChangedColor(color);
                    return;
                }
            }
            ShowColor();
        }

        private void tbHex_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ApplyHexText();
            }
        }

        private void tbHex_LostFocus(object sender, RoutedEventArgs e)
        {
            ApplyHexText();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ApplyHexText();
            _colorConfirmed?.Invoke(_color);
        }
    }
}
