using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UiLibrary
{
    /// <summary>
    /// DPI value box of a DPI stage button: ID is the stage index and Tag the axis (0 both, 1 X,
    /// 2 Y). Its mouse, text and focus events go to the page through TextEventSetter. It keeps
    /// the TextBox look (its default style key stays TextBox).
    /// </summary>
    public class DpiTextBox : TextBox
    {
        public static readonly DependencyProperty IDProperty =
            DependencyProperty.Register("ID", typeof(int), typeof(DpiTextBox), new PropertyMetadata(0));

        public int ID
        {
            get { return (int)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            TextEventSetter.RaisePreviewMouseDown(this, e);
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            TextEventSetter.RaisePreviewTextInput(this, e);
            base.OnPreviewTextInput(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            TextEventSetter.RaiseTextBoxGotFocus(this, e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            TextEventSetter.RaiseTextBoxLostFocus(this, e);
        }
    }
}
