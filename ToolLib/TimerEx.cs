using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;

namespace ToolLibrary
{
    /// <summary>
    /// Waits and high-resolution time stamps (Stopwatch, which is QueryPerformanceCounter on
    /// Windows).
    /// </summary>
    public static class TimerEx
    {
        /// <summary>
        /// Waits ms milliseconds. On a thread that runs a dispatcher (the UI thread) the
        /// dispatcher keeps processing messages meanwhile, so the window stays responsive;
        /// elsewhere this is a plain sleep.
        /// </summary>
        public static void Delay(int ms)
        {
            Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                Sleep(ms);
                return;
            }
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                DispatcherFrame frame = new DispatcherFrame();
                dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f =>
                {
                    ((DispatcherFrame)f).Continue = false;
                    return null;
                }), frame);
                Dispatcher.PushFrame(frame);
                if (watch.ElapsedMilliseconds < ms)
                {
                    Thread.Sleep(1);
                }
            }
            while (watch.ElapsedMilliseconds < ms);
        }

        public static void Sleep(int ms)
        {
            if (ms > 0)
            {
                Thread.Sleep(ms);
            }
        }

        /// <summary>
        /// The current time stamp, in QueryPerformanceFrequency units.
        /// </summary>
        public static void GetCurrentTime(out long time)
        {
            time = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Milliseconds elapsed since start (a GetCurrentTime stamp); isPrint also writes them to
        /// the debug output.
        /// </summary>
        public static void GetTimeCost(long start, out int ms, bool isPrint = true)
        {
            ms = (int)((Stopwatch.GetTimestamp() - start) * 1000 / Stopwatch.Frequency);
            if (isPrint)
            {
                DebugEx.DebugString("TimerEx", string.Format("time cost {0} ms", ms));
            }
        }

        /// <summary>
        /// Time stamps per second.
        /// </summary>
        public static bool QueryPerformanceFrequency(ref long frequency)
        {
            frequency = Stopwatch.Frequency;
            return true;
        }
    }
}
