/*
 * Adds a HoverColor brush to the image button as a dependency property, so styles and bindings can
 * set it, and gives the type its own default style key.
 */
using System.Windows;
using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// One-image button whose background turns HoverColor under the mouse (the window's system
    /// buttons).
    /// </summary>
    public class OneImageButtonEx : ImageButton
    {
        /// <summary>
        /// Defaults to null until a style, binding or caller sets a brush.
        /// </summary>
        public static readonly DependencyProperty HoverColorProperty =
            DependencyProperty.Register("HoverColor", typeof(Brush), typeof(OneImageButtonEx), new PropertyMetadata(null));

        static OneImageButtonEx()
        {
            // Makes the theme look up a style keyed by this type instead of the base button's
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OneImageButtonEx), new FrameworkPropertyMetadata(typeof(OneImageButtonEx)));
        }

        public Brush HoverColor
        {
            get { return (Brush)GetValue(HoverColorProperty); }
            set { SetValue(HoverColorProperty, value); }
        }
    }
}
