using System.Windows;

namespace UiLibrary
{
    /// <summary>
    /// Small image radio button that picks a lighting direction.
    /// </summary>
    public class DirectionRadioButton : ImageRadioButton
    {
        static DirectionRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DirectionRadioButton), new FrameworkPropertyMetadata(typeof(DirectionRadioButton)));
        }
    }
}
