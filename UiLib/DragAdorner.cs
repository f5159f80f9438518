using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// See-through picture of a dragged row, drawn over the list where the cursor is; the cursor
    /// keeps the spot of the row that was grabbed.
    /// </summary>
    internal class DragAdorner : Adorner
    {
        private readonly VisualBrush _brush;
        private readonly Size _size;
        private readonly Point _grabOffset;
        private Point _position;

        public DragAdorner(UIElement adornedElement, FrameworkElement row, Point grabOffset)
            : base(adornedElement)
        {
            _brush = new VisualBrush(row) { Opacity = 0.7 };
            _size = row.RenderSize;
            _grabOffset = grabOffset;
            IsHitTestVisible = false;
        }

        public void MoveTo(Point position)
        {
            _position = position;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(_brush, null, new Rect(_position - (Vector)_grabOffset, _size));
        }
    }
}
