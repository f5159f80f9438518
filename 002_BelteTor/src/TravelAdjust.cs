
namespace BelteTor
{
    /// <summary>
    /// A keyboard with adjustable key travel.
    /// </summary>
    public interface ITravel
    {
    }

    /// <summary>
    /// A Tg keyboard with magnetic keys whose travels are bytes in 0.02 mm steps.
    /// </summary>
    public interface ITgTravel
    {
    }

    /// <summary>
    /// A Tg keyboard with magnetic keys whose travels are 16-bit values in 0.01 mm steps.
    /// </summary>
    public interface ITgTravelV2
    {
    }

    /// <summary>
    /// A magnetic keyboard with high-precision key travel.
    /// </summary>
    public interface IHighPrecisionTravel
    {
    }

    public interface ITravelAdjust
    {
        /// <summary>
        /// 鼠标 按键物理位置调整
        /// </summary>
        byte[] TravelArea { get; set; }
        /// <summary>
        /// Current travel value, read back through GetCurrentAdjust.
        /// </summary>
        byte CurrentTravel{ get; set; }
        bool SetDeadzoneAdjust();
        /// <summary>
        /// Returns false on failure; travel is only meaningful when true is returned.
        /// </summary>
        bool GetCurrentAdjust(ref byte travel);
    }

    public interface ITravelAlexsa :ITravel
    {
        bool GetTravelMode(byte profileId, out byte mode);
        bool SetTravelMode(byte profileId, byte mode);
        /// <summary>
        /// Returns false on failure, leaving data unusable.
        /// </summary>
        bool ReadTravelData(out byte[] data);
        bool WriteTravelData(byte[] data);
    }

    public interface ITravelCalibration
    {
        /// <summary>
        /// 进入按键校准模式
        /// </summary>
        bool EntryTravelCalibrationMode();

        /// <summary>
        /// 退出按键校准模式
        /// </summary>
        bool ExitTravelCalibrationMode();

        /// <summary>
        /// Tells which calibration protocol the magnetic axis uses.
        /// </summary>
        MagneticAxisType magneticAxisType { get; }
    }

}
