using System;
using ToolLibrary;

namespace UiLibrary
{
    /// <summary>
    /// The program's colour mode, and where the theme images of this assembly lie.
    /// </summary>
    public class Theme : NotificationBase
    {
        private const string IMAGE_URI = "pack://application:,,,/UiLib;component/Images/";

        private ThemeColorIndex _mode = ThemeColorIndex.Dark;

        public ThemeColorIndex Mode
        {
            get { return _mode; }
            set { SetValue(ref _mode, value); }
        }

        /// <summary>
        /// Pack URI of an image under Images/ of this assembly, e.g. "common/memorylight.png".
        /// </summary>
        public static Uri GetResourceImageUri(string name)
        {
            return new Uri(IMAGE_URI + name, UriKind.Absolute);
        }
    }
}
