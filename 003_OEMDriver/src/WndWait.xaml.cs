using System.Windows;

namespace OEMDriver
{
    /// <summary>
    /// Modal wait dialog: the caller shows it with ShowDialog while a worker thread does the work,
    /// and the worker closes it through its Dispatcher with CloseWindow.
    /// </summary>
    public partial class WndWait : Window
    {
        /// <summary>
        /// Set when CloseWindow runs before the dialog has loaded; Loaded then closes it.
        /// </summary>
        private bool _isCloseRequested = false;

        public WndWait()
        {
            InitializeComponent();
            this.Loaded += WndWait_Loaded;
        }

        /// <summary>
        /// With show false (the owner is hidden or too small) the dialog still blocks until it is
        /// closed, but stays invisible and takes no owner.
        /// </summary>
        public WndWait(Window owner, string text, bool show) : this()
        {
            tbText.Text = text;
            if (show)
            {
                this.Owner = owner;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                this.Opacity = 0;
                this.ShowActivated = false;
            }
        }

        public void CloseWindow()
        {
            if (this.IsLoaded)
            {
                this.Close();
            }
            else
            {
                _isCloseRequested = true;
            }
        }

        private void WndWait_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isCloseRequested)
            {
                this.Close();
            }
        }
    }
}
