using LangLibrary;
using System;
using System.Windows;
using System.Windows.Threading;

namespace OEMDriver
{
    /// <summary>
    /// Start-up splash, shown modally while the main window initialises. It stays at least the
    /// given time on screen: CloseWindow closes it at once after that, or when the time is up.
    /// </summary>
    public partial class DlgSplash : Window
    {
        private readonly TimeSpan _minShowTime;
        private DateTime _shownTime = DateTime.Now;
        private bool _isCloseRequested = false;

        public DlgSplash(int ms)
        {
            _minShowTime = TimeSpan.FromMilliseconds(ms);
            InitializeComponent();
            tbTitle.Text = string.Format("{0} {1}", "OEM", LangLibrary.Language.GetText(LangKey.DriverTitle));
            this.Loaded += DlgSplash_Loaded;
        }

        public void CloseWindow()
        {
            if (!this.IsLoaded)
            {
                _isCloseRequested = true;
                return;
            }

            TimeSpan remain = _minShowTime - (DateTime.Now - _shownTime);
            if (remain <= TimeSpan.Zero)
            {
                this.Close();
            }
            else
            {
                DispatcherTimer timer = new DispatcherTimer { Interval = remain };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    this.Close();
                };
                timer.Start();
            }
        }

        private void DlgSplash_Loaded(object sender, RoutedEventArgs e)
        {
            _shownTime = DateTime.Now;
            if (_isCloseRequested)
            {
                CloseWindow();
            }
        }
    }
}
