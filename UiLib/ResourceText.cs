using System.Windows;
using System.Windows.Controls;

namespace UiLibrary
{
    /// <summary>
    /// Shows the resource named by Key (a "LangKey.*" string) as the text of a TextBlock, so that
    /// it follows a language change. Used by the Theme.Template.ResourceKeyItem item template.
    /// </summary>
    public static class ResourceText
    {
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.RegisterAttached("Key", typeof(string), typeof(ResourceText), new PropertyMetadata(null, OnKeyChanged));

        public static string GetKey(DependencyObject obj)
        {
            return (string)obj.GetValue(KeyProperty);
        }

        public static void SetKey(DependencyObject obj, string value)
        {
            obj.SetValue(KeyProperty, value);
        }

        private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock text = d as TextBlock;
            if (text == null)
            {
                return;
            }
            if (e.NewValue == null)
            {
                text.ClearValue(TextBlock.TextProperty);
            }
            else
            {
                text.SetResourceReference(TextBlock.TextProperty, e.NewValue);
            }
        }
    }
}
