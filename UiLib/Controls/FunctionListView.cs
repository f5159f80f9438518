using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace UiLibrary
{
    /// <summary>
    /// List of function items (FunctionItemData): each row shows the item's normal image (its
    /// selected image while selected) and its text, both looked up by resource key, and is
    /// enabled by the item's IsEnabled. A left mouse press and release on the list go to the page
    /// through ListViewItemEventSetter.lvMouseButtonDownUpEvent with the list as sender.
    /// </summary>
    public class FunctionListView : ListView
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ListViewItem container = element as ListViewItem;
            FunctionItemData data = item as FunctionItemData;
            if (container == null || data == null)
            {
                return;
            }

            Image image = new Image();
            image.Width = 24;
            image.Height = 24;
            image.Margin = new Thickness(0, 0, 8, 0);
            image.SetResourceReference(Image.SourceProperty, container.IsSelected ? data.SelectedImageKey : data.NormalImageKey);
            TextBlock text = new TextBlock();
            text.VerticalAlignment = VerticalAlignment.Center;
            text.SetResourceReference(TextBlock.TextProperty, data.TextKey);
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Add(image);
            panel.Children.Add(text);

            container.Content = panel;
            container.MinHeight = 36;
            container.SetBinding(IsEnabledProperty, new Binding("IsEnabled") { Source = data });
            container.Selected += (sender, e) => image.SetResourceReference(Image.SourceProperty, data.SelectedImageKey);
            container.Unselected += (sender, e) => image.SetResourceReference(Image.SourceProperty, data.NormalImageKey);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            ListViewItemEventSetter.RaiseLvMouseButtonDownUp(this, e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            ListViewItemEventSetter.RaiseLvMouseButtonDownUp(this, e);
        }
    }
}
