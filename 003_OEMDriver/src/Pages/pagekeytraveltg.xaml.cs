/*
 * Builds the constructor's setup and a fade-in on load. On load the page is hidden and stepped to
 * opacity 0.01 over 10 ms. When that step ends, it fades to full opacity over 250 ms and refreshes
 * its language. Three of its four overrides are empty.
 */
namespace OEMDriver.Pages
{
    using UiLibrary;
    using System.Windows;
    using System;
    using BelteTor;
    using System.Resources;
    using System.Windows.Controls;
    using System.Threading;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using LangLib;
    using OEMDriver.Pages.PageModule;

    public partial class PageKeyTravelTg : PageFunction
    {
        public PageKeyTravelTg(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();

            InitParam(mainWindow, device);

            InitPage();

            Loaded += PageFunction_Loaded;
            Unloaded += PageFunction_Unloaded;
        }

        private void PageFunction_Loaded(Object sender, RoutedEventArgs e)
        {
            // Queued at Loaded priority, so it runs after pending higher-priority dispatcher work
            // such as layout and rendering.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Threading.ThreadStart(() =>
            {
                Opacity = .0d;

                DoubleAnimation da = new(0.01, new System.Windows.Duration(TimeSpan.FromMilliseconds(10)));
                da.Completed += FadeOutCompleted;
                this.BeginAnimation(UIElement.OpacityProperty, da);
            }));
        }

        private void PageFunction_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public override void PreInit()
        {
            // Blocks the calling thread for 200 ms before the page is used.
            Thread.Sleep(200);
        }

        public override void LoadPage()
        {

        }

        protected override void ThemeChanged()
        {
        }

        private void FadeOutCompleted(object sender, EventArgs e)
        {
            (sender as AnimationClock).Completed -= FadeOutCompleted;

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Threading.ThreadStart(() =>
            {
                DoubleAnimation da = new(1.0, new System.Windows.Duration(TimeSpan.FromMilliseconds(250)));
                this.BeginAnimation(UIElement.OpacityProperty, da);
            }));

            // Runs at once, before the queued 250 ms fade-in has started.
            LanguageChanged();
        }

        public override void LanguageChanged()
        {
        }

        private void InitPage()
        {
        }
    }
}
