using System.Windows;

namespace UiLibrary
{
    /// <summary>
    /// One-image button with an update mark; its DataContext supplies UpdateTipVisibility.
    /// </summary>
    public class OneImageUpdateTipButton : OneImageButtonEx
    {
        static OneImageUpdateTipButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OneImageUpdateTipButton), new FrameworkPropertyMetadata(typeof(OneImageUpdateTipButton)));
        }
    }
}
