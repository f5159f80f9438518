/*
 * Keeps the button's ToolTip in step with two dependency properties, building a fresh tooltip
 * through TipHelper whenever either one changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// Base of the image buttons: a button whose tooltip shows TipString on TipBackColor.
    /// </summary>
    public class ImageButtonBase : Button
    {
        /// <summary>
        /// Both properties share OnTipChanged, so the order in which they are set does not matter:
        /// setting TipBackColor first yields a null ToolTip because there is no text yet, and
        /// setting TipString afterwards builds one with both values.
        /// </summary>
        public static readonly DependencyProperty TipStringProperty =
            DependencyProperty.Register("TipString", typeof(string), typeof(ImageButtonBase), new PropertyMetadata(null, OnTipChanged));

        public static readonly DependencyProperty TipBackColorProperty =
            DependencyProperty.Register("TipBackColor", typeof(Brush), typeof(ImageButtonBase), new PropertyMetadata(null, OnTipChanged));

        public string TipString
        {
            get { return (string)GetValue(TipStringProperty); }
            set { SetValue(TipStringProperty, value); }
        }

        public Brush TipBackColor
        {
            get { return (Brush)GetValue(TipBackColorProperty); }
            set { SetValue(TipBackColorProperty, value); }
        }

        private static void OnTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageButtonBase button = (ImageButtonBase)d;
            // The whole ToolTip is replaced each time, so an empty TipString removes it.
            button.ToolTip = TipHelper.Create(button.TipString, button.TipBackColor);
        }
    }
}
