using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// Reorders the items of a ListView, whose ItemsSource is an ObservableCollection of T, by
    /// dragging them with the left mouse button. The item moves to the row under the cursor on
    /// Drop; the manager's handlers are added when it is made, so a page that adds its own
    /// DragOver and Drop handlers later sees IndexUnderDragCursor in DragOver, may set
    /// DisableDrop there to refuse the row, and finds the list already reordered in Drop.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        private readonly ListView _listView;
        private bool _canDrag = true;
        private int _indexToDrag = -1;
        private Point _startPoint;
        private Point _dragPoint;
        private DragAdorner _adorner;

        public ListViewDragDropManager(ListView listView)
        {
            _listView = listView;
            _listView.AllowDrop = true;
            _listView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
            _listView.PreviewMouseMove += ListView_PreviewMouseMove;
            _listView.PreviewDragEnter += ListView_PreviewDragOver;
            _listView.PreviewDragOver += ListView_PreviewDragOver;
            _listView.DragOver += ListView_DragOver;
            _listView.Drop += ListView_Drop;
        }

        /// <summary>
        /// Refuses a drop on the row under the cursor: the cursor shows no drop and Drop moves
        /// nothing.
        /// </summary>
        public bool DisableDrop { get; set; }

        /// <summary>
        /// Shows a see-through copy of the dragged row under the cursor.
        /// </summary>
        public bool ShowDragAdorner { get; set; } = true;

        /// <summary>
        /// Index of the row under the cursor during a drag, or -1 when there is none.
        /// </summary>
        public int IndexUnderDragCursor
        {
            get { return IndexAt(_dragPoint); }
        }

        /// <summary>
        /// Turns dragging and dropping on the list on or off, e.g. off while a text box in a row
        /// is being edited.
        /// </summary>
        public void SetDrop(bool enable)
        {
            _canDrag = enable;
            _listView.AllowDrop = enable;
            _indexToDrag = -1;
        }

        private ObservableCollection<T> Items
        {
            get { return _listView.ItemsSource as ObservableCollection<T>; }
        }

        private int IndexAt(Point point)
        {
            for (int i = 0; i < _listView.Items.Count; i++)
            {
                ListViewItem item = _listView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (item != null && item.IsVisible)
                {
                    Rect bounds = new Rect(item.TranslatePoint(new Point(), _listView), item.RenderSize);
                    if (bounds.Contains(point))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(_listView);
            _indexToDrag = _canDrag ? IndexAt(_startPoint) : -1;
        }

        private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_canDrag || _indexToDrag < 0 || e.LeftButton != MouseButtonState.Pressed || Items == null)
            {
                return;
            }

            Vector moved = e.GetPosition(_listView) - _startPoint;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            int index = _indexToDrag;
            _indexToDrag = -1;
            T data = Items[index];
            _listView.SelectedIndex = index;
            _dragPoint = _startPoint;
            DisableDrop = false;

            ListViewItem row = _listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(_listView);
            if (ShowDragAdorner && row != null && layer != null)
            {
                _adorner = new DragAdorner(_listView, row, e.GetPosition(row));
                layer.Add(_adorner);
            }

            try
            {
                DragDrop.DoDragDrop(_listView, new DataObject(typeof(T), data), DragDropEffects.Move);
            }
            finally
            {
                if (_adorner != null)
                {
                    layer.Remove(_adorner);
                    _adorner = null;
                }
            }
        }

        private void ListView_PreviewDragOver(object sender, DragEventArgs e)
        {
            _dragPoint = e.GetPosition(_listView);
            if (_adorner != null)
            {
                _adorner.MoveTo(_dragPoint);
            }
        }

        private void ListView_DragOver(object sender, DragEventArgs e)
        {
            bool ours = e.Data.GetDataPresent(typeof(T));
            e.Effects = (ours && !DisableDrop && IndexUnderDragCursor >= 0) ? DragDropEffects.Move : DragDropEffects.None;
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            _dragPoint = e.GetPosition(_listView);
            T data = e.Data.GetData(typeof(T)) as T;
            ObservableCollection<T> items = Items;
            if (data == null || items == null || DisableDrop)
            {
                return;
            }

            int oldIndex = items.IndexOf(data);
            int newIndex = IndexUnderDragCursor;
            if (oldIndex < 0 || newIndex < 0 || oldIndex == newIndex)
            {
                return;
            }

            items.Move(oldIndex, newIndex);
            _listView.SelectedItem = data;
            e.Effects = DragDropEffects.Move;
        }
    }
}
