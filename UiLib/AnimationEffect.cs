using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace UiLibrary
{
    /// <summary>
    /// The program's animations. The size animations run in a Storyboard, so their Completed
    /// handler gets the ClockGroup, whose first child's Timeline is the animation; they stop at
    /// the end and leave the final size as the local value. The opacity and scale animations
    /// hold their end value, and their Completed handler gets the AnimationClock.
    /// </summary>
    public static class AnimationEffect
    {
        private const double DEFAULT_SCALE_POWER = 5;
        private static readonly TimeSpan DEFAULT_SCALE_TIME = TimeSpan.FromMilliseconds(250);

        /// <summary>
        /// Scales the element from one factor to another around a point given relative to its
        /// size (0.5, 0.5 is the centre), easing out with the given power. A window scales its
        /// content, since a window itself takes no transform.
        /// </summary>
        public static void ScaleEasingAnimationShow(FrameworkElement element, double centerX, double centerY, double from, double to, double power, TimeSpan time, EventHandler completed = null)
        {
            Window window = element as Window;
            UIElement target = (window != null) ? window.Content as UIElement : element;
            if (target == null)
            {
                return;
            }

            ScaleTransform scale = target.RenderTransform as ScaleTransform;
            if (scale == null || scale.IsFrozen)
            {
                scale = new ScaleTransform();
                target.RenderTransform = scale;
            }
            target.RenderTransformOrigin = new Point(centerX, centerY);

            IEasingFunction easing = new PowerEase { Power = power, EasingMode = EasingMode.EaseOut };
            DoubleAnimation scaleX = new DoubleAnimation(from, to, new Duration(time)) { EasingFunction = easing };
            DoubleAnimation scaleY = new DoubleAnimation(from, to, new Duration(time)) { EasingFunction = easing };
            if (completed != null)
            {
                scaleX.Completed += completed;
            }
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleX);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleY);
        }

        /// <summary>
        /// Scales the element about its centre from one factor to another in the default time.
        /// </summary>
        public static void ScaleEasingAnimationShow(FrameworkElement element, double from, double to)
        {
            ScaleEasingAnimationShow(element, 0.5, 0.5, from, to, DEFAULT_SCALE_POWER, DEFAULT_SCALE_TIME);
        }

        /// <summary>
        /// Fades a notification banner from one opacity to another in the given milliseconds.
        /// </summary>
        public static void AnimationShowNotification(UIElement element, double from, double to, double milliseconds, EventHandler completed = null)
        {
            OpacityAnimationShow(element, from, to, milliseconds, completed);
        }

        /// <summary>
        /// Fades the element from one opacity to another in the given milliseconds.
        /// </summary>
        public static void OpacityAnimationShow(UIElement element, double from, double to, double milliseconds, EventHandler completed = null)
        {
            DoubleAnimation animation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
            if (completed != null)
            {
                animation.Completed += completed;
            }
            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        /// <summary>
        /// Changes the element's height from one value to another in the given milliseconds.
        /// </summary>
        public static void HeightScale(FrameworkElement element, double from, double to, double milliseconds, EventHandler completed = null)
        {
            DoubleAnimation animation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, new PropertyPath(FrameworkElement.HeightProperty));

            Storyboard storyboard = CreateStoryboard(animation, completed, (sender, e) => element.Height = to);
            storyboard.Begin(element);
        }

        /// <summary>
        /// Changes the column's width from its current value to the given pixels.
        /// </summary>
        public static void GridColumnWidthScale(ColumnDefinition column, double to, double milliseconds, EventHandler completed = null)
        {
            GridLength length = new GridLength(to);
            Storyboard storyboard = CreateGridLengthStoryboard(column, ColumnDefinition.WidthProperty, length, milliseconds, completed, (sender, e) => column.Width = length);
            storyboard.Begin(column);
        }

        /// <summary>
        /// Changes the row's height from its current value to the given pixels.
        /// </summary>
        public static void GridColumnHeightScale(RowDefinition row, double to, double milliseconds, EventHandler completed = null)
        {
            GridLength length = new GridLength(to);
            Storyboard storyboard = CreateGridLengthStoryboard(row, RowDefinition.HeightProperty, length, milliseconds, completed, (sender, e) => row.Height = length);
            storyboard.Begin(row);
        }

        private static Storyboard CreateGridLengthStoryboard(DependencyObject target, DependencyProperty property, GridLength to, double milliseconds, EventHandler completed, EventHandler keepFinalValue)
        {
            GridLengthAnimation animation = new GridLengthAnimation
            {
                To = to,
                Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds))
            };
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
            return CreateStoryboard(animation, completed, keepFinalValue);
        }

        /// <summary>
        /// A storyboard of the one animation that stops at its end; keepFinalValue, run first on
        /// Completed, writes the final value so the target keeps it.
        /// </summary>
        private static Storyboard CreateStoryboard(AnimationTimeline animation, EventHandler completed, EventHandler keepFinalValue)
        {
            Storyboard storyboard = new Storyboard { FillBehavior = FillBehavior.Stop };
            storyboard.Children.Add(animation);
            storyboard.Completed += keepFinalValue;
            if (completed != null)
            {
                storyboard.Completed += completed;
            }
            return storyboard;
        }
    }
}
