using System.Windows;

namespace UiLibrary
{
    /// <summary>
    /// Small question-mark button whose tooltip shows TipString.
    /// </summary>
    public class TipButton : ImageButtonBase
    {
        static TipButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TipButton), new FrameworkPropertyMetadata(typeof(TipButton)));
        }
    }
}
