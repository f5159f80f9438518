/*
 * Declares the normal, hover and checked images of an image radio button as dependency properties
 * that styles and bindings can set. It points the default style lookup at this type, so a style
 * keyed by ImageRadioButton shows them, while the ID, colors and tooltip come from the base class.
 */
using System.Windows;
using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// Radio button drawn as an image: NormalImage, HoverImage under the mouse, CheckedImage when
    /// checked.
    /// </summary>
    public class ImageRadioButton : ImageRadioButtonBase
    {
        /// <summary>
        /// Each image defaults to null and has no change callback; this class only stores them for
        /// the style to read.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(ImageRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty HoverImageProperty =
            DependencyProperty.Register("HoverImage", typeof(ImageSource), typeof(ImageRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty CheckedImageProperty =
            DependencyProperty.Register("CheckedImage", typeof(ImageSource), typeof(ImageRadioButton), new PropertyMetadata(null));

        static ImageRadioButton()
        {
            // Without this override the control would be styled as a plain RadioButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRadioButton), new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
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

        public ImageSource CheckedImage
        {
            get { return (ImageSource)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }
    }
}
