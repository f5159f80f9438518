/*
 * Abstract base for pages that edit one lighting region of a device. Subclasses implement the
 * setters that update their effect buttons, sliders and direction control, while the base keeps
 * the window, the device and the region ID. InitParam must be called before _currentProfile is
 * read, because that property dereferences the stored device.
 */
using BelteTor;

namespace OEMDriver.Pages.PageModule
{
    /// <summary>
    /// 灯效区域
    /// </summary>
    public abstract class PageLedRegion : UiLibrary.NotifyPage
    {
        public delegate bool LedParamChangedEvent(byte regionId, byte papram);
        /// <summary>
        /// Static, so a single delegate is shared by every region page; handlers receive a region
        /// ID and a parameter and return a bool.
        /// </summary>
        public static LedParamChangedEvent LedEffectChanged;

        protected BelteTor.DeviceBase _currentDevice;
        protected MainWindow _mainWindow;
        protected PageLed _mainLedPage;

        public abstract void SetEffectButtonState(byte effectId);
        public abstract void SetLedParamControllerState(ProfileLedParam param);
        public abstract void SetBrightnessSliderValue(byte level);
        public abstract void SetSpeedSliderValue(byte speed);
        public abstract void SetDirection(byte dirct);

        /// <summary>
        /// Relabels the effect buttons after a language switch. Pages whose labels follow the
        /// language resources by themselves have nothing to do.
        /// </summary>
        public virtual void LanguageChanged()
        {
        }
        public PageLedRegion() : base() { }

        protected void InitParam(MainWindow mainWindow, DeviceBase device)
        {
            this._mainWindow = mainWindow;
            this._currentDevice = device;
        }

        /// <summary>
        /// Yields null when the device does not implement ILed; virtual so a subclass can supply
        /// the LED from elsewhere.
        /// </summary>
        protected virtual ILed _currentLed { get { return this._currentDevice as ILed; } }
        protected ProfileBase _currentProfile { get { return this._currentDevice.CurrentProfile; } }

        private int _id;
        public int ID
        {
            get { return this._id; }
            set { this._id = value; }
        }
    }
}
