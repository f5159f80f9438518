using System.Windows;

namespace UiLibrary
{
    /// <summary>
    /// Button showing only NormalImage on a HoverColor background under the mouse.
    /// </summary>
    public class OneImageButton : OneImageButtonEx
    {
        static OneImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OneImageButton), new FrameworkPropertyMetadata(typeof(OneImageButton)));
        }
    }
}
