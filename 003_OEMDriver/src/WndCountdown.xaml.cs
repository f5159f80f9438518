/*
 * Shows a countdown for macro loop playback, centered on the main window, with a hint that names
 * the stop hotkey. A DispatcherTimer ticks every 500 ms but lowers the count only on odd ticks, so
 * the number drops once per second starting half a second in. At zero the timer stops, the window
 * plays a scale-out animation and then sets DialogResult to false, so it must be opened with
 * ShowDialog.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace OEMDriver
{
    /// <summary>
    /// 宏:循环回放时的倒计时
    /// </summary>
    public partial class WndCountdown : Window
    {
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so TimeCycle can update tbCountdown directly.
        /// </summary>
        DispatcherTimer _timer = new DispatcherTimer();
        int _countDownTime;
        /// <summary>
        /// Tick counter that halves the rate of decrement.
        /// </summary>
        int _temp;
        int _hotKeyId;

        public WndCountdown(Window mainWindow, int time, int keyId)
        {
            _countDownTime = time;
            _hotKeyId = keyId;

            InitializeComponent();

            InitDialog(mainWindow);

            this.SourceInitialized += new EventHandler(CountdownDlg_SourceInitialized);
            this.Loaded += new RoutedEventHandler(CountdownDlg_Loaded);
            this.Unloaded += new RoutedEventHandler(CountdownDlg_Unloaded);
        }

        private void CountdownDlg_SourceInitialized(object sender, EventArgs e)
        {
            UiLibrary.AnimationEffect.ScaleEasingAnimationShow(this, 0.5, 0.5, 0.0, 1.0, 5, new TimeSpan(0, 0, 0, 0, 250), null);
            
        }

        #region window event
        void InitDialog(Window mainWindow)
        {
            this.Owner = mainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The hotkey id is narrowed to a byte before lookup, so ids above 255 wrap around.
            string tipKey = BelteTor.KeysOperator.GetKeyString((byte)_hotKeyId);
            this.lbxStopTip.Suffix = string.Format(" : {0}", tipKey);
        }

        private void CountdownDlg_Loaded(object sender, RoutedEventArgs e)
        {
            tbCountdown.Text = _countDownTime.ToString();

            _timer.Tick += new EventHandler(TimeCycle);
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            this.Dispatcher.Invoke(() =>
            {
                _timer.Start();
            });
            this.Topmost = true;
        }

        private void CountdownDlg_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public void TimeCycle(object sender, EventArgs e)
        {
            _temp++;
            // With time 3, ticks 1, 3 and 5 give 2, 1 and 0, so closing starts about 2.5 s after
            // load. A time of 0 or less closes on the first tick after showing the decremented
            // value.
            if (_temp % 2 == 1)
                _countDownTime--;

            tbCountdown.Text = _countDownTime.ToString();

            if (_countDownTime <= 0)
            {
                _timer.Stop();

                // The thread only queues the close back onto the dispatcher, so it runs after this
                // tick handler returns.
                Thread thread = new Thread(ThreadClose);
                thread.Start();
            }
        }

        private void ThreadClose()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ToolLibrary.TimerEx.Delay(200);
                UiLibrary.AnimationEffect.ScaleEasingAnimationShow(this, 0.5, 0.5, 1.0, 0.0, 5, new TimeSpan(0, 0, 0, 0, 250), CloseWindowScaleAnimation_Completed);
            }));
        }

        private void CloseWindowScaleAnimation_Completed(object sender, EventArgs e)
        {
            // Setting DialogResult closes the window and ends ShowDialog with false; it throws if
            // the window was opened with Show.
            this.DialogResult = false;
        }
        #endregion
    }
}
