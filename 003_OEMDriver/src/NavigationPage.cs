/*
 * Abstract base for pages that show one device. InitParam stores the owning window and the device.
 * CurrentDevice and _currentProfile then read through that stored device, so the profile always
 * follows the device's current one. PageStringKey holds sixteen string keys, one per page.
 */
using System.Windows;

namespace OEMDriver
{
    public abstract class NavigationPage : UiLibrary.FrameSubPage
    {
        protected BelteTor.DeviceBase _device;

        

        public NavigationPage()
        {
        }

        public static string[] PageStringKey = new string[16]
        {
            "HomePage",
            "KeyTravelSetting",
            "KeyFunctionSetting",
            "KeyBindingSetting",
            "DpiSetting",
            "LedSetting",
            "LcdSetting",
            "Energy",
            "MacroManager",
            "Profile",
            "TextTemplateManager",
            "SensorCalibration",
            "AdvanceSetting",
            "DPICalibration",
            "Settings",
            "Others"
        };

        /// <summary>
        /// Getter-only virtual auto-property: unless a subclass overrides it, it returns
        /// default(PageIndex).
        /// </summary>
        public virtual PageIndex PageId
        {
            get;
        }

        public BelteTor.DeviceBase CurrentDevice => this._device;

        /// <summary>
        /// Re-read on every access, so it reflects whichever profile the device has selected at
        /// that moment.
        /// </summary>
        protected BelteTor.ProfileBase _currentProfile => this._device.CurrentProfile;

        /// <summary>
        /// Must run before CurrentDevice or _currentProfile is used; until then _device is null and
        /// _currentProfile throws.
        /// </summary>
        public virtual void InitParam(Window window, BelteTor.DeviceBase device)
        {
            this._mainWnd = window;
            _device = device;
        }
    }
}
