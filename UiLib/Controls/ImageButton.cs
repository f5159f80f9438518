/*
 * Declares the three state images of an image button as dependency properties, so styles, bindings
 * and resources can set them. It also points the default style lookup at this type, so that a
 * style keyed by ImageButton supplies the visuals that choose among the images.
 */
using System.Windows;
using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// Button drawn as an image: NormalImage, HoverImage under the mouse, PressedImage while
    /// pressed (a state without its own image shows NormalImage).
    /// </summary>
    public class ImageButton : ImageButtonBase
    {
        /// <summary>
        /// All three images default to null and have no change callback, so setting one only
        /// changes what the style reads.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));

        public static readonly DependencyProperty HoverImageProperty =
            DependencyProperty.Register("HoverImage", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));

        public static readonly DependencyProperty PressedImageProperty =
            DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));

        static ImageButton()
        {
            // Without this override the control would be styled as a plain Button.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        public ImageSource NormalImage
        {
            get { return (ImageSource)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public ImageSource HoverImage
        {
            get { return (ImageSource)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }

        public ImageSource PressedImage
        {
            get { return (ImageSource)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }
    }
}
