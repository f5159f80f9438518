using System.Windows;

namespace UiLibrary
{
    /// <summary>
    /// Image radio button with an update mark; its DataContext supplies UpdateTipVisibility.
    /// </summary>
    public class ImageTipRadioButton : ImageRadioButton
    {
        static ImageTipRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageTipRadioButton), new FrameworkPropertyMetadata(typeof(ImageTipRadioButton)));
        }
    }
}
