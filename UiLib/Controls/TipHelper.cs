using System.Windows.Controls;
using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// Builds the tooltip that the image buttons show for their TipString.
    /// </summary>
    internal static class TipHelper
    {
        /// <summary>
        /// No tooltip for an empty text; the background is kept at the system default when none
        /// is given.
        /// </summary>
        public static ToolTip Create(string text, Brush background)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            ToolTip tip = new ToolTip();
            tip.Content = text;
            if (background != null)
            {
                tip.Background = background;
            }
            return tip;
        }
    }
}
