using System.Windows;
using System.Windows.Input;

namespace UiLibrary
{
    /// <summary>
    /// Events of the DPI text boxes and colour pickers, shared by every instance, so that the
    /// page on show handles them (it adds its handlers on Loaded and removes them on Unloaded).
    /// How they are raised: a control's code calls the matching Raise method with the element as
    /// sender, as DpiTextBox does from its OnPreviewMouseDown, OnPreviewTextInput, OnGotFocus
    /// and OnLostFocus overrides and DpiRadioButton from the click of its PART_PickColor.
    /// </summary>
    public static class TextEventSetter
    {
        public static event MouseButtonEventHandler PreviewMouseDown;
        public static event TextCompositionEventHandler PreviewTextInput;
        public static event RoutedEventHandler TextBoxGotFocus;
        public static event RoutedEventHandler TextBoxLostFocus;
        public static event RoutedEventHandler DPIColorChanged;

        public static void RaisePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PreviewMouseDown?.Invoke(sender, e);
        }

        public static void RaisePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            PreviewTextInput?.Invoke(sender, e);
        }

        public static void RaiseTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            TextBoxGotFocus?.Invoke(sender, e);
        }

        public static void RaiseTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            TextBoxLostFocus?.Invoke(sender, e);
        }

        public static void RaiseDPIColorChanged(object sender, RoutedEventArgs e)
        {
            DPIColorChanged?.Invoke(sender, e);
        }
    }
}
