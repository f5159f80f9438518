using System.Windows;

namespace UiLibrary
{
    /// <summary>
    /// Button showing NormalImage beside its Content text.
    /// </summary>
    public class OneImageTextButton : ImageButton
    {
        static OneImageTextButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OneImageTextButton), new FrameworkPropertyMetadata(typeof(OneImageTextButton)));
        }
    }
}
