using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace UiLibrary
{
    /// <summary>
    /// Animates a GridLength (a column width or a row height) in pixels from its current value
    /// to To.
    /// </summary>
    public class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            GridLength origin = (GridLength)defaultOriginValue;
            // A star or auto length has no pixel size to start from, so it starts from 0.
            double from = origin.IsAbsolute ? origin.Value : 0;
            double progress = animationClock.CurrentProgress ?? 1;
            return new GridLength(from + (To.Value - from) * progress, GridUnitType.Pixel);
        }
    }
}
