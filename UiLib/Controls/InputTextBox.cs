using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UiLibrary
{
    /// <summary>
    /// Text box that raises InputFinshed when Enter ends the input. It keeps the TextBox look
    /// (its default style key stays TextBox).
    /// </summary>
    public class InputTextBox : TextBox
    {
        public event RoutedEventHandler InputFinshed;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                InputFinshed?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
