using BelteTor;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace OEMDriver.Pages
{
    /// <summary>
    /// Base of the DPI slider pages shown under the stage buttons of a DPI page. The page's
    /// DataContext is the DpiData of the selected stage; releasing a slider hands the value back
    /// to the DPI page, which saves it.
    /// </summary>
    public abstract class DpiSlider : Page
    {
        protected PageDpiModule _dpiPage;
        protected DeviceBase _currentDevice;
        private List<Slider> _sliders = new List<Slider>();

        protected DpiSlider(PageDpiModule dpiPage, DeviceBase device)
        {
            _dpiPage = dpiPage;
            _currentDevice = device;
        }

        /// <summary>
        /// The range is set before the data, so that a slider never clamps a bound value to the
        /// range of its defaults.
        /// </summary>
        public void SetSliderDataContext(DpiData data)
        {
            foreach (Slider slider in _sliders)
            {
                slider.Minimum = data.Min;
                slider.Maximum = data.Max;
                slider.TickFrequency = data.Step;
            }
            this.DataContext = data;
        }

        /// <summary>
        /// mode: 0 both axes, 1 X, 2 Y. The release handler is registered with handledEventsToo,
        /// since the slider thumb marks the mouse events handled.
        /// </summary>
        protected void AddSlider(Slider slider, int mode)
        {
            _sliders.Add(slider);
            slider.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler((sender, e) =>
            {
                if (this.DataContext is DpiData)
                {
                    _dpiPage.DpiSliderDragRelease(mode, slider.Value);
                }
            }), true);
        }
    }
}
