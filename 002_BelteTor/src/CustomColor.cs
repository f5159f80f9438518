/*
 * Shared app colors: fixed black, white and gray, plus theme and secondary colors that any code
 * may replace at runtime for all later readers.
 */
using System.Windows.Media;

namespace BelteTor
{
    public static class CustomColor
    {
        public static readonly Color COLOR_BLACK = Color.FromRgb(0, 0, 0);
        public static readonly Color COLOR_WHITE = Color.FromRgb(255, 255, 255);
        public static readonly Color COLOR_GRAY = Color.FromRgb(128, 128, 128);
        private static Color s_color_theme = Color.FromRgb(255, 116, 21);
        /// <summary>
        /// This is the default theme RGB at alpha 96 of 255, which gives a see-through tint.
        /// </summary>
        private static Color s_color_secondary = Color.FromArgb(96, 255, 116, 21);
        public static Color COLOR_THEME
        {
            get => s_color_theme;
            set => s_color_theme = value;
        }

        public static Color COLOR_SECONDARY
        {
            get => s_color_secondary;
            set => s_color_secondary = value;
        }
    }
}
