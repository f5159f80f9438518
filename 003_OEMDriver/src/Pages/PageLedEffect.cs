/*
 * Base page for LED effect views: it holds the shown device, the main window and the current LED
 * parameters, and provides empty virtual hooks for side selection, virtual LED preview and zoom
 * that derived pages may override.
 */
using BelteTor;
using static OEMDriver.Global;

namespace OEMDriver.Pages
{
    public class PageLedEffect : System.Windows.Controls.Page
    {
        public ProfileLedParam currentParam;
        protected BelteTor.DeviceBase _currentDevice;
        protected MainWindow _mainWindow;

        public PageLedEffect()
        {
        }

        public virtual void SetFrontSide( bool setFront ) 
        {

        }

        public virtual void SetVirtualLedEffect( DeviceBase device ) 
        {

        }

        public virtual void Zoom( double scale ) 
        {

        }

        protected void InitParam( MainWindow mainWindow, DeviceBase device)
        {
            _mainWindow = mainWindow;
            _currentDevice = device;
        }
    }
}
