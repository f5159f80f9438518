/*
 * Adds a Suffix string dependency property to a Label and points the default style lookup at
 * LabelEx, so a style keyed by this type decides how Suffix is drawn.
 */
using System.Windows;
using System.Windows.Controls;

namespace UiLibrary
{
    /// <summary>
    /// Label that shows Suffix right after its Content.
    /// </summary>
    public class LabelEx : Label
    {
        /// <summary>
        /// Suffix defaults to null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty SuffixProperty =
            DependencyProperty.Register("Suffix", typeof(string), typeof(LabelEx), new PropertyMetadata(null));

        static LabelEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabelEx), new FrameworkPropertyMetadata(typeof(LabelEx)));
        }

        public string Suffix
        {
            get { return (string)GetValue(SuffixProperty); }
            set { SetValue(SuffixProperty, value); }
        }
    }
}
