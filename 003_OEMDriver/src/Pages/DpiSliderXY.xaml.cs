using BelteTor;

namespace OEMDriver.Pages
{
    /// <summary>
    /// Separate X and Y sliders for the selected stage.
    /// </summary>
    public partial class DpiSliderXY : DpiSlider
    {
        public DpiSliderXY(PageDpiModule dpiPage, DeviceBase device) : base(dpiPage, device)
        {
            InitializeComponent();
            AddSlider(sliderX, 1);
            AddSlider(sliderY, 2);
        }
    }
}
