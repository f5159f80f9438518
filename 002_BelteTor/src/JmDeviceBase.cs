using System.Collections.ObjectModel;
using System.Windows.Media;

namespace BelteTor
{
    /// <summary>
    /// The Jm family speaks the Qf protocol: JmDevice, JmMouse and JmDongle mirror QfDevice,
    /// QfMouse and QfDongle. This class adds only what the Jm files use and QfDeviceBase lacks;
    /// the Jm-named helpers forward to their Qf counterparts.
    /// </summary>
    public class JmDeviceBase : QfDeviceBase
    {
        public JmDeviceBase()
        {
            FwType = FirmwareType.Jm;
        }

        public JmDeviceBase(ushort vid, ushort pid)
            : base(vid, pid)
        {
            FwType = FirmwareType.Jm;
        }

        public JmDeviceBase(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            FwType = FirmwareType.Jm;
            // QfDeviceBase's listener reads report 0x09 and acts only for a QfDongle; a receiver's
            // wireless devices get copies of its transport, listener included.
            if (this is JmDongle)
            {
                HidDevice.InitHidUsbController(DeviceNotificationFunc);
            }
        }

        /// <summary>
        /// The off-line notice is the report 0x08/0x03 whose byte 6 is 0, the reply CheckActive
        /// passes on when the device isn't awake: each connected device of the receiver is
        /// reported gone, as QfDeviceBase does for a QfDongle.
        /// </summary>
        void DeviceNotificationFunc(byte[] data)
        {
            JmDongle dongle = this as JmDongle;
            if (data[0] == 0x08 && data[1] == 0x03 && data[6] == 0 && dongle.WirelessDeviceChangedNotifycation != null)
            {
                foreach (ConnectParameter param in dongle.ConnectParam)
                {
                    if (param.Status == (int)DeviceState.Connected)
                    {
                        dongle.WirelessDeviceChangedNotifycation(Vid, (ushort)param.Pid, false);
                    }
                }
            }
        }

        /// <summary>
        /// The transport QfDeviceBase keeps, seen as the Jm transport.
        /// </summary>
        public new UsbHidDevice.JmUsbHidDevice HidDevice
        {
            get { return base.HidDevice as UsbHidDevice.JmUsbHidDevice; }
        }

        /// <summary>
        /// Device type code that a dongle compares with its paired devices' codes.
        /// </summary>
        public virtual byte JmDevType
        {
            get { return QfDevType; }
        }

        private Color[] _defaultDpiColor = new Color[]
        {
            Color.FromRgb(255, 0, 0),
            Color.FromRgb(0, 0, 255),
            Color.FromRgb(0, 255, 0),
            Color.FromRgb(255, 255, 0),
            Color.FromRgb(255, 0, 255),
            Color.FromRgb(0, 255, 255),
        };

        /// <summary>
        /// DPI stage indicator colours in stage order, the same ones the DPI page shows for Jm
        /// devices. A device with more stages overrides this.
        /// </summary>
        public virtual Color[] DefaultDpiColor
        {
            get { return _defaultDpiColor; }
        }

        /// <summary>
        /// Puts the DPI stage colours back to DefaultDpiColor. A device without DPI colours has
        /// nothing to reset; JmMouse overrides it.
        /// </summary>
        public virtual void ResetDPIColor(ProfileBase profile)
        {
        }

        public void StandarJmMacro(ObservableCollection<MacroData> macroDatas, out byte[] buf, out int count)
        {
            StandarQfMacro(macroDatas, out buf, out count);
        }

        public void JmButtonToTogran(int keyId,
            byte[] paramData, byte[] keyData, byte[] macroData,
            out byte functionId, out byte[] param)
        {
            QfButtonToTogran(keyId, paramData, keyData, macroData, out functionId, out param);
        }

        protected bool TogranButtonToJm(byte functionId, byte[] data, int keyId,
            out byte[] paramData, out byte[] keyData,
            out int newKeyId)
        {
            return TogranButtonToQf(functionId, data, keyId, out paramData, out keyData, out newKeyId);
        }
    }
}
