using System.Windows;
using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// Lighting effect button: NormalImage, or PressedImage while pressed or disabled (the pages
    /// disable the active effect's button), the effect name as Content, and a corner mark
    /// (TipsImage, shown by ShowTipsImage) with the ToolTips text.
    /// </summary>
    public class LedEffectButton : ImageButton
    {
        public static readonly DependencyProperty TipsImageProperty =
            DependencyProperty.Register("TipsImage", typeof(ImageSource), typeof(LedEffectButton), new PropertyMetadata(null));

        public static readonly DependencyProperty ToolTipsProperty =
            DependencyProperty.Register("ToolTips", typeof(string), typeof(LedEffectButton), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowTipsImageProperty =
            DependencyProperty.Register("ShowTipsImage", typeof(Visibility), typeof(LedEffectButton), new PropertyMetadata(Visibility.Hidden));

        static LedEffectButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LedEffectButton), new FrameworkPropertyMetadata(typeof(LedEffectButton)));
        }

        public ImageSource TipsImage
        {
            get { return (ImageSource)GetValue(TipsImageProperty); }
            set { SetValue(TipsImageProperty, value); }
        }

        public string ToolTips
        {
            get { return (string)GetValue(ToolTipsProperty); }
            set { SetValue(ToolTipsProperty, value); }
        }

        public Visibility ShowTipsImage
        {
            get { return (Visibility)GetValue(ShowTipsImageProperty); }
            set { SetValue(ShowTipsImageProperty, value); }
        }
    }
}
