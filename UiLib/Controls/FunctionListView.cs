using System.Windows.Controls;
using System.Windows.Input;

namespace UiLibrary
{
    /// <summary>
    /// List of function items (FunctionItemData) drawn as image and text. A left mouse press and
    /// release on it go to the page through ListViewItemEventSetter.lvMouseButtonDownUpEvent with
    /// the list as sender.
    /// </summary>
    public class FunctionListView : ListView
    {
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
