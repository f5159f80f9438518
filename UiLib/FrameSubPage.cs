using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace UiLibrary
{
    /// <summary>
    /// Page shown in a Frame of a window. A switch goes through the page on show: UnloadPage fades
    /// it out, runs PreInit of the next page and hands that page to the window's navigate
    /// function, which shows it in the frame and calls its LoadPage.
    /// </summary>
    public class FrameSubPage : NotifyPage
    {
        public delegate void NavigatePageHandler(FrameSubPage page);

        private const double UNLOAD_MILLISECONDS = 200;

        protected Window _mainWnd;

        /// <summary>
        /// Runs before the page is navigated to, while the previous page is already faded out.
        /// </summary>
        public virtual void PreInit()
        {
        }

        /// <summary>
        /// Runs after the frame has been navigated to this page.
        /// </summary>
        public virtual void LoadPage()
        {
        }

        /// <summary>
        /// Leaves this page for next: fades this page out, then runs next.PreInit and calls
        /// navigate with next. Reloading the same page, or a null next, skips the fade. The faded
        /// page gets its opacity back once the frame has removed it, so it shows again on its
        /// next visit.
        /// </summary>
        public void UnloadPage(NavigatePageHandler navigate, FrameSubPage next)
        {
            if (next == null || next == this)
            {
                next?.PreInit();
                navigate(next);
                return;
            }

            DoubleAnimation fadeOut = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(UNLOAD_MILLISECONDS)));
            fadeOut.Completed += (sender, e) =>
            {
                RoutedEventHandler restore = null;
                restore = (s, a) =>
                {
                    Unloaded -= restore;
                    BeginAnimation(OpacityProperty, null);
                };
                Unloaded += restore;

                next.PreInit();
                navigate(next);
            };
            BeginAnimation(OpacityProperty, fadeOut);
        }
    }
}
