using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace UiLibrary
{
    /// <summary>
    /// Events of list items and of the controls inside them, shared by every list, so that the
    /// page on show handles them (it adds its handlers on Loaded and removes them on Unloaded).
    /// How they are raised: a style or template sets the attached property Raise on the element,
    /// e.g. &lt;Setter Property="ui:ListViewItemEventSetter.Raise" Value="Item"/&gt; in an
    /// ItemContainerStyle, or ui:ListViewItemEventSetter.Raise="ButtonClick" on a Button of an
    /// item template. The values:
    ///   Item (ListViewItem): PreviewMouseLeftButtonDown, PreviewMouseRightButtonDown and
    ///     PreviewRightButtonUpClick;
    ///   List (ListView): lvMouseButtonDownUpEvent on the left button's press and release;
    ///   ButtonClick, DeviceResetButtonClick, DeviceUpdateButtonClick (Button): its Click;
    ///   Delay (TextBox): tbGetFocus, tbPreviewTextInput and tbLostFocus;
    ///   MacroVisbleChanged (CheckBox): its Checked and Unchecked once it is loaded.
    /// The element is the sender. A control's code may call the Raise methods instead, as
    /// FunctionListView does with RaiseLvMouseButtonDownUp.
    /// </summary>
    public static class ListViewItemEventSetter
    {
        public static event MouseButtonEventHandler PreviewMouseLeftButtonDown;
        public static event MouseButtonEventHandler PreviewMouseRightButtonDown;
        public static event MouseButtonEventHandler PreviewRightButtonUpClick;
        public static event MouseButtonEventHandler lvMouseButtonDownUpEvent;
        public static event RoutedEventHandler ButtonClick;
        public static event RoutedEventHandler DeviceResetButtonClick;
        public static event RoutedEventHandler DeviceUpdateButtonClick;
        public static event RoutedEventHandler tbGetFocus;
        public static event TextCompositionEventHandler tbPreviewTextInput;
        public static event RoutedEventHandler tbLostFocus;
        public static event RoutedEventHandler MacroVisbleChanged;

        public static readonly DependencyProperty RaiseProperty = DependencyProperty.RegisterAttached(
            "Raise", typeof(string), typeof(ListViewItemEventSetter), new PropertyMetadata(null, OnRaiseChanged));

        public static string GetRaise(DependencyObject element)
        {
            return (string)element.GetValue(RaiseProperty);
        }

        public static void SetRaise(DependencyObject element, string value)
        {
            element.SetValue(RaiseProperty, value);
        }

        public static void RaisePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PreviewMouseLeftButtonDown?.Invoke(sender, e);
        }

        public static void RaisePreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            PreviewMouseRightButtonDown?.Invoke(sender, e);
        }

        public static void RaisePreviewRightButtonUpClick(object sender, MouseButtonEventArgs e)
        {
            PreviewRightButtonUpClick?.Invoke(sender, e);
        }

        public static void RaiseLvMouseButtonDownUp(object sender, MouseButtonEventArgs e)
        {
            lvMouseButtonDownUpEvent?.Invoke(sender, e);
        }

        public static void RaiseButtonClick(object sender, RoutedEventArgs e)
        {
            ButtonClick?.Invoke(sender, e);
        }

        public static void RaiseDeviceResetButtonClick(object sender, RoutedEventArgs e)
        {
            DeviceResetButtonClick?.Invoke(sender, e);
        }

        public static void RaiseDeviceUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            DeviceUpdateButtonClick?.Invoke(sender, e);
        }

        public static void RaiseTbGetFocus(object sender, RoutedEventArgs e)
        {
            tbGetFocus?.Invoke(sender, e);
        }

        public static void RaiseTbPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            tbPreviewTextInput?.Invoke(sender, e);
        }

        public static void RaiseTbLostFocus(object sender, RoutedEventArgs e)
        {
            tbLostFocus?.Invoke(sender, e);
        }

        public static void RaiseMacroVisbleChanged(object sender, RoutedEventArgs e)
        {
            MacroVisbleChanged?.Invoke(sender, e);
        }

        private static void OnRaiseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element != null)
            {
                Hook(element, e.OldValue as string, false);
                Hook(element, e.NewValue as string, true);
            }
        }

        /// <summary>
        /// Adds (or removes) the handlers that the Raise value names.
        /// </summary>
        private static void Hook(UIElement element, string raise, bool add)
        {
            switch (raise)
            {
                case "Item":
                    Hook(element, UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(RaisePreviewMouseLeftButtonDown), add);
                    Hook(element, UIElement.PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(RaisePreviewMouseRightButtonDown), add);
                    Hook(element, UIElement.PreviewMouseRightButtonUpEvent, new MouseButtonEventHandler(RaisePreviewRightButtonUpClick), add);
                    break;
                case "List":
                    Hook(element, UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(RaiseLvMouseButtonDownUp), add);
                    Hook(element, UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(RaiseLvMouseButtonDownUp), add);
                    break;
                case "ButtonClick":
                    Hook(element, ButtonBase.ClickEvent, new RoutedEventHandler(RaiseButtonClick), add);
                    break;
                case "DeviceResetButtonClick":
                    Hook(element, ButtonBase.ClickEvent, new RoutedEventHandler(RaiseDeviceResetButtonClick), add);
                    break;
                case "DeviceUpdateButtonClick":
                    Hook(element, ButtonBase.ClickEvent, new RoutedEventHandler(RaiseDeviceUpdateButtonClick), add);
                    break;
                case "Delay":
                    Hook(element, UIElement.GotFocusEvent, new RoutedEventHandler(RaiseTbGetFocus), add);
                    Hook(element, UIElement.PreviewTextInputEvent, new TextCompositionEventHandler(RaiseTbPreviewTextInput), add);
                    Hook(element, UIElement.LostFocusEvent, new RoutedEventHandler(RaiseTbLostFocus), add);
                    break;
                case "MacroVisbleChanged":
                    // The box of a list row takes IsChecked from its binding while the row is
                    // built; only the changes after it is loaded are raised.
                    Hook(element, FrameworkElement.LoadedEvent, new RoutedEventHandler(HookMacroVisble), add);
                    Hook(element, FrameworkElement.UnloadedEvent, new RoutedEventHandler(UnhookMacroVisble), add);
                    if (!add)
                    {
                        UnhookMacroVisble(element, null);
                    }
                    break;
            }
        }

        private static void HookMacroVisble(object sender, RoutedEventArgs e)
        {
            UnhookMacroVisble(sender, e);
            Hook((UIElement)sender, ToggleButton.CheckedEvent, new RoutedEventHandler(RaiseMacroVisbleChanged), true);
            Hook((UIElement)sender, ToggleButton.UncheckedEvent, new RoutedEventHandler(RaiseMacroVisbleChanged), true);
        }

        private static void UnhookMacroVisble(object sender, RoutedEventArgs e)
        {
            Hook((UIElement)sender, ToggleButton.CheckedEvent, new RoutedEventHandler(RaiseMacroVisbleChanged), false);
            Hook((UIElement)sender, ToggleButton.UncheckedEvent, new RoutedEventHandler(RaiseMacroVisbleChanged), false);
        }

        private static void Hook(UIElement element, RoutedEvent routedEvent, System.Delegate handler, bool add)
        {
            if (add)
            {
                element.AddHandler(routedEvent, handler);
            }
            else
            {
                element.RemoveHandler(routedEvent, handler);
            }
        }
    }
}
