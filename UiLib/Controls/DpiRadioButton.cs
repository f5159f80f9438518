/*
 * Stores the stage's look and labels in dependency properties that its template can bind to, and
 * takes its template from the default style keyed to this type. Each time a template is applied,
 * the click handler moves from the previous PART_PickColor to the new one, so only the current
 * part reports clicks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace UiLibrary
{
    /// <summary>
    /// One DPI stage: shows StageText and Stage, the DpiIndicator colour and the stage's DPI value
    /// boxes (DataContext is the stage's DPI data). When checked it turns SelectedColor with
    /// SelectedFontColor text. A template part PART_PickColor, when present, reports a click
    /// through TextEventSetter.DPIColorChanged with the part as sender.
    /// </summary>
    public class DpiRadioButton : RadioButton
    {
        /// <summary>
        /// Brush and text properties default to null and the int properties to 0; bindings and
        /// styles set them through the dependency property system and never call the CLR wrappers
        /// below, so extra logic must not be put into those setters.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Brush), typeof(DpiRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedFontColorProperty =
            DependencyProperty.Register("SelectedFontColor", typeof(Brush), typeof(DpiRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty StageTextProperty =
            DependencyProperty.Register("StageText", typeof(string), typeof(DpiRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty IDProperty =
            DependencyProperty.Register("ID", typeof(int), typeof(DpiRadioButton), new PropertyMetadata(0));

        public static readonly DependencyProperty StageProperty =
            DependencyProperty.Register("Stage", typeof(int), typeof(DpiRadioButton), new PropertyMetadata(0));

        public static readonly DependencyProperty DpiIndicatorProperty =
            DependencyProperty.Register("DpiIndicator", typeof(Brush), typeof(DpiRadioButton), new PropertyMetadata(null));

        /// <summary>
        /// The pick-colour part of the current template, kept so its handler can be removed when
        /// the template is replaced.
        /// </summary>
        private ButtonBase _pickColor;

        static DpiRadioButton()
        {
            // Without this override the control would use RadioButton's default style and
            // template, and PART_PickColor would not exist.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DpiRadioButton), new FrameworkPropertyMetadata(typeof(DpiRadioButton)));
        }

        public Brush SelectedColor
        {
            get { return (Brush)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public Brush SelectedFontColor
        {
            get { return (Brush)GetValue(SelectedFontColorProperty); }
            set { SetValue(SelectedFontColorProperty, value); }
        }

        public string StageText
        {
            get { return (string)GetValue(StageTextProperty); }
            set { SetValue(StageTextProperty, value); }
        }

        public int ID
        {
            get { return (int)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        public int Stage
        {
            get { return (int)GetValue(StageProperty); }
            set { SetValue(StageProperty, value); }
        }

        public Brush DpiIndicator
        {
            get { return (Brush)GetValue(DpiIndicatorProperty); }
            set { SetValue(DpiIndicatorProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            // Unhooks the part of the previous template first, so a discarded button no longer
            // raises the event.
            if (_pickColor != null)
            {
                _pickColor.Click -= PickColor_Click;
            }
            base.OnApplyTemplate();
            // A template without the part, or whose part is not a ButtonBase, leaves _pickColor
            // null, and no colour click is reported.
            _pickColor = GetTemplateChild("PART_PickColor") as ButtonBase;
            if (_pickColor != null)
            {
                _pickColor.Click += PickColor_Click;
            }
        }

        private void PickColor_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the part as sender and the click's own event args; this radio button itself
            // is not passed on.
            TextEventSetter.RaiseDPIColorChanged(sender, e);
        }
    }
}
