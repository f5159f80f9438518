/*
 * Shows an image with a text label as a user control. The constructor fills the image, mode, label
 * text and number, then points the image button's DataContext at the control itself so its
 * bindings read these properties. An empty mode string hides the control. IdString is stored in
 * the label's Content, not in a field. Mode is written through the base class's SetValue helper,
 * while Img and ID are plain backing fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UiLibrary;

namespace OEMDriver.Controller
{
    /// <summary>
    /// Interaction logic for MenuBox.xaml
    /// </summary>
    public partial class MenuBox : NotifyUserControl
    {
        private int _id;
        private ImageSource _img;
        private string _mode;

        public double Scale = 1;

        public MenuBox(System.Windows.Media.Imaging.BitmapImage img, string mode, string idString, int id, double scale = 1)
        {
            InitializeComponent();
            // Img is set before DataContext is assigned, so the image button's bindings find it
            // already set when they first resolve.
            this.Img = img;
            this.Mode = mode;
            this.IdString = idString;
            this.ID = id;
            this.btnImg.DataContext = this;
            Scale = scale;
            // Only the exact empty string hides the control; a null mode leaves it visible, and
            // Hidden still keeps its layout space.
            if("" == mode)
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        public double rotate { get; set; }

        public string IdString
        {
            get
            {
                // Reads straight from the label, so if null was assigned the ToString call throws.
                return lb1.Content.ToString();
            }
            set
            {
                lb1.Content = value;
            }
        }

        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public ImageSource Img
        {
            get
            {
                return _img;
            }
            set
            {
                _img = value;
            }
        }

        public string Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                this.SetValue(ref _mode, value);
            }
        }
    }
}
