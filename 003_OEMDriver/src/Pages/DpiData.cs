using System;
using ToolLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// DPI values of one stage, bound by the stage button and the slider page. The values read
    /// from the device are kept as they are; a value set later is kept within Min..Max and on
    /// the Step grid counted from Min. XY stands for both axes at once.
    /// </summary>
    public class DpiData : NotificationBase
    {
        private double _x;
        private double _y;

        public DpiData(double x, double y, int index, double min, double max, double step, double defaultX)
        {
            Index = index;
            Min = min;
            Max = max;
            Step = step;
            DefaultX = defaultX;
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Zero-based stage index.
        /// </summary>
        public int Index { get; private set; }

        public double Min { get; private set; }

        public double Max { get; private set; }

        public double Step { get; private set; }

        /// <summary>
        /// X of the same stage in the default profile.
        /// </summary>
        public double DefaultX { get; private set; }

        public double X
        {
            get { return _x; }
            set { SetValue(ref _x, Coerce(value), true, "X", "XY"); }
        }

        public double Y
        {
            get { return _y; }
            set { SetValue(ref _y, Coerce(value), true, "Y"); }
        }

        /// <summary>
        /// Reads X; writing sets X and Y to the same value.
        /// </summary>
        public double XY
        {
            get { return _x; }
            set
            {
                double v = Coerce(value);
                _y = v;
                SetValue(ref _x, v, true, "X", "Y", "XY");
            }
        }

        private double Coerce(double value)
        {
            if (Step > 0)
            {
                value = Min + Math.Round((value - Min) / Step) * Step;
            }
            return Math.Max(Min, Math.Min(Max, value));
        }
    }
}
