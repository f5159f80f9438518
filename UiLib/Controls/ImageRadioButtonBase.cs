/*
 * Adds an ID, two state colors and tooltip settings to a radio button, all as dependency
 * properties. Two change callbacks turn the tooltip settings into effects: a change to TipString
 * builds a new ToolTip through TipHelper, and a change to TipPlacement or TipVerticalOffset is
 * copied into the ToolTipService attached properties on the button itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// Base of the image radio buttons: ID identifies the button to its page, the border turns
    /// BorderHoverColor under the mouse and the background BackCheckedColor when checked, and the
    /// tooltip shows TipString at TipPlacement, moved by TipVerticalOffset.
    /// </summary>
    public class ImageRadioButtonBase : RadioButton
    {
        public static readonly DependencyProperty TipStringProperty =
            DependencyProperty.Register("TipString", typeof(string), typeof(ImageRadioButtonBase), new PropertyMetadata(null, OnTipChanged));

        /// <summary>
        /// BorderHoverColor and BackCheckedColor have no change callback, so this class does
        /// nothing when they change.
        /// </summary>
        public static readonly DependencyProperty BorderHoverColorProperty =
            DependencyProperty.Register("BorderHoverColor", typeof(Brush), typeof(ImageRadioButtonBase), new PropertyMetadata(null));

        public static readonly DependencyProperty BackCheckedColorProperty =
            DependencyProperty.Register("BackCheckedColor", typeof(Brush), typeof(ImageRadioButtonBase), new PropertyMetadata(null));

        public static readonly DependencyProperty IDProperty =
            DependencyProperty.Register("ID", typeof(int), typeof(ImageRadioButtonBase), new PropertyMetadata(0));

        /// <summary>
        /// The default must be the double 0.0 rather than the int 0, because WPF rejects a default
        /// value whose type differs from the registered property type.
        /// </summary>
        public static readonly DependencyProperty TipVerticalOffsetProperty =
            DependencyProperty.Register("TipVerticalOffset", typeof(double), typeof(ImageRadioButtonBase), new PropertyMetadata(0.0, OnTipPositionChanged));

        /// <summary>
        /// Change callbacks do not run for default values, so until one of these two properties is
        /// set, ToolTipService keeps its own placement and offset.
        /// </summary>
        public static readonly DependencyProperty TipPlacementProperty =
            DependencyProperty.Register("TipPlacement", typeof(PlacementMode), typeof(ImageRadioButtonBase), new PropertyMetadata(PlacementMode.Mouse, OnTipPositionChanged));

        public string TipString
        {
            get { return (string)GetValue(TipStringProperty); }
            set { SetValue(TipStringProperty, value); }
        }

        public Brush BorderHoverColor
        {
            get { return (Brush)GetValue(BorderHoverColorProperty); }
            set { SetValue(BorderHoverColorProperty, value); }
        }

        public Brush BackCheckedColor
        {
            get { return (Brush)GetValue(BackCheckedColorProperty); }
            set { SetValue(BackCheckedColorProperty, value); }
        }

        public int ID
        {
            get { return (int)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        public double TipVerticalOffset
        {
            get { return (double)GetValue(TipVerticalOffsetProperty); }
            set { SetValue(TipVerticalOffsetProperty, value); }
        }

        public PlacementMode TipPlacement
        {
            get { return (PlacementMode)GetValue(TipPlacementProperty); }
            set { SetValue(TipPlacementProperty, value); }
        }

        private static void OnTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageRadioButtonBase radio = (ImageRadioButtonBase)d;
            // No background is passed, so this tooltip always keeps the system background; an
            // empty TipString leaves the button with no tooltip.
            radio.ToolTip = TipHelper.Create(radio.TipString, null);
        }

        private static void OnTipPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageRadioButtonBase radio = (ImageRadioButtonBase)d;
            // Both values are written on every change, so setting only the offset also applies the
            // current placement. For example, an offset of 10 with the placement left at Mouse
            // sets Mouse and 10.
            ToolTipService.SetPlacement(radio, radio.TipPlacement);
            ToolTipService.SetVerticalOffset(radio, radio.TipVerticalOffset);
        }
    }
}
