using BelteTor;

namespace OEMDriver.Pages
{
    /// <summary>
    /// One slider for both axes of the selected stage.
    /// </summary>
    public partial class DpiSliderAll : DpiSlider
    {
        public DpiSliderAll(PageDpiModule dpiPage, DeviceBase device) : base(dpiPage, device)
        {
            InitializeComponent();
            AddSlider(sliderXY, 0);
        }
    }
}
