using System.Windows;

namespace BelteTor
{
    /// <summary>
    /// 可无线降鼠标
    /// </summary>
    public interface IWireless
    {
        /// <summary>
        /// Name and device path of the wireless receiver that the mouse pairs with.
        /// </summary>
        string DongleName { get; set; }
        string DonglePath { get; set; }
    }

    /// <summary>
    /// A Bluetooth device. Device scanning looks the interface up by this name.
    /// </summary>
    public interface IBluetooth
    {
    }

    /// <summary>
    /// A device that can link over NearLink.
    /// </summary>
    public interface INearLink
    {
    }
}
