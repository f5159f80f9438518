/*
 * Static-lighting keyboard page that shows the device's mask and LED-off images in gdFront. It
 * animates gdFront to 0.9 scale when loaded and rescales it on zoom, clamped to a fixed range.
 * SetVirtualLedEffect does nothing on this page.
 */
using BelteTor;
using System.Windows;
using UiLibrary;

namespace OEMDriver.Pages.Keyboard
{
    /// <summary>
    /// PageKeyboardLedStatic.xaml 的交互逻辑
    /// </summary>
    public partial class PageKeyboardLedStatic : PageLedEffect
    {
        /// <summary>
        /// 构造
        /// </summary>
        public PageKeyboardLedStatic(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitParam(mainWindow, device);
            InitPage();

            Loaded += PageKeyboardLedEffect_Loaded;
            Unloaded += PageKeyboardLedEffect_Unloaded;
        }

        private void PageKeyboardLedEffect_Loaded(object sender, RoutedEventArgs e)
        {
            AnimationEffect.ScaleEasingAnimationShow(gdFront, 1, 0.9);

        }
        private void PageKeyboardLedEffect_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitPage()
        {
            // The device must implement ILed; otherwise the as-cast yields null and the next two
            // property reads throw.
            ILed led = _currentDevice as ILed;
            gdFront.Visibility = Visibility.Visible;
            imgMask.Source = led.ImgMask;
            imgLedOff.Source = led.ImgLedOff;
        }

        public override void SetVirtualLedEffect(DeviceBase device)
        {

        }
        /// <summary>
        /// 缩放时，调整设备比例
        /// </summary>
        /// <param name="scale"></param>
        public override void Zoom(double scale)
        {
            // The page zoom is scaled by 0.9, the same scale the load animation uses, then clamped
            // to 0.75–1.15. Zoom 1 gives 0.9; zoom 1.5 gives 1.35, capped at 1.15; zoom 0.5 gives
            // 0.45, raised to 0.75.
            scale = 0.9 * scale;
            if (scale > 1.15)
            {
                scale = 1.15;
            }
            if (scale < 0.75)
            {
                scale = 0.75;
            }

            AnimationEffect.ScaleEasingAnimationShow(gdFront, 1, scale);
        }

    }
}
