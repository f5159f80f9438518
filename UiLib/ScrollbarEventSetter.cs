using System.Windows;
using System.Windows.Input;

namespace UiLibrary
{
    /// <summary>
    /// Pointer entering and leaving a scroll bar, shared by every scroll bar, so that the page on
    /// show can ignore clicks meant for the bar. The pages combine their handlers into the
    /// fields. How they are raised: a ScrollBar style sets the attached property,
    /// &lt;Setter Property="ui:ScrollbarEventSetter.Raise" Value="True"/&gt;, which makes that
    /// bar's MouseEnter and MouseLeave call RaiseMouseEnter and RaiseMouseLeave; code may call
    /// those methods directly.
    /// </summary>
    public static class ScrollbarEventSetter
    {
        public delegate void MouseEnterEvent(object sender, MouseEventArgs e);

        public delegate void MouseLeaveEvent(object sender, MouseEventArgs e);

        public static MouseEnterEvent MouseEnter;

        public static MouseLeaveEvent MouseLeave;

        public static readonly DependencyProperty RaiseProperty = DependencyProperty.RegisterAttached(
            "Raise", typeof(bool), typeof(ScrollbarEventSetter), new PropertyMetadata(false, OnRaiseChanged));

        public static bool GetRaise(DependencyObject element)
        {
            return (bool)element.GetValue(RaiseProperty);
        }

        public static void SetRaise(DependencyObject element, bool value)
        {
            element.SetValue(RaiseProperty, value);
        }

        public static void RaiseMouseEnter(object sender, MouseEventArgs e)
        {
            MouseEnter?.Invoke(sender, e);
        }

        public static void RaiseMouseLeave(object sender, MouseEventArgs e)
        {
            MouseLeave?.Invoke(sender, e);
        }

        private static void OnRaiseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null)
            {
                return;
            }

            element.MouseEnter -= RaiseMouseEnter;
            element.MouseLeave -= RaiseMouseLeave;
            if ((bool)e.NewValue)
            {
                element.MouseEnter += RaiseMouseEnter;
                element.MouseLeave += RaiseMouseLeave;
            }
        }
    }
}
