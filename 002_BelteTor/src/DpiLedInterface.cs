using BelteTor;

namespace BelteTor
{
    /// <summary>
    /// Every method here only acts when the device is a JmMouse or a QfMouse; any other IDpiLed
    /// type is ignored and false comes back, so false does not tell a refused command from an
    /// unsupported device.
    /// </summary>
    public static class DpiLedInterface
    {
        /// <summary>
        /// 设置Led灯效果
        /// </summary>
        public static bool SetDpiLedEffect<T>(this T device, ProfileBase profile, byte efxId, byte brightness, byte speed)
             where T : IDpiLed
        {
            bool result = false;
            // The type test runs on the boxed generic value, so a null device fails the test and
            // returns false rather than throwing.
            if (device is JmMouse)
            {
                result = (device as JmMouse).SetDpiLedEffect(profile, efxId, brightness, speed);
            }
            else if (device is QfMouse)
            {
                result = (device as QfMouse).SetDpiLedEffect(profile, efxId, brightness, speed);
            }
            return result;
        }

        /// <summary>
        /// Effect-only overload; brightness and speed are not passed, so whatever the mouse applies
        /// for them is decided inside JmMouse.
        /// </summary>
        public static bool SetDpiLedEffect<T>(this T device, ProfileBase profile, byte efxId)
             where T : IDpiLed
        {
            bool result = false;
            if (device is JmMouse)
            {
                result = (device as JmMouse).SetDpiLedEffect(profile, efxId);
            }
            else if (device is QfMouse)
            {
                result = (device as QfMouse).SetDpiLedEffect(profile, efxId);
            }
            return result;
        }


        /// <summary>
        /// 设置设备亮度
        /// </summary>
        public static bool SetDpiLedBrightness<T>(this T device, ProfileBase profile, byte brightness)
             where T : IDpiLed
        {
            bool result = false;
            if (device is JmMouse)
            {
                result = (device as JmMouse).SetDpiLedBrightness(profile, brightness);
            }
            else if (device is QfMouse)
            {
                result = (device as QfMouse).SetDpiLedBrightness(profile, brightness);
            }
            return result;
        }


        /// <summary>
        /// 设置设备速度
        /// </summary>
        public static bool SetDpiLedSpeed<T>(this T device, ProfileBase profile, byte speed)
             where T : IDpiLed
        {
            bool result = false;
            if (device is JmMouse)
            {
                result = (device as JmMouse).SetDpiLedSpeed(profile, speed);
            }
            else if (device is QfMouse)
            {
                result = (device as QfMouse).SetDpiLedSpeed(profile, speed);
            }
            return result;
        }



    }
}
