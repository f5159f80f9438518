/*
 * Extension methods that read and set a device's battery values through its HID link. The level
 * read works only when the battery is a JmDevice, and the time-to-sleep get and set work only when
 * it is a QfDeviceBase; any other IBattery gets false. A successful level read also copies the
 * level and status into the battery's own properties, so later readers need no new device query.
 */
using System.Windows.Controls;
using ToolLibrary;

namespace BelteTor
{
    public static class BatteryInterface
    {
        public static bool GetBattery<T>(this T battery, ref byte status, ref byte currLevel,  ref byte maxLevel, ref byte critialLevel) where T: IBattery
        {
            bool ret = false;

            // The HID call fills the status and level refs, and on failure BatteryLevel and
            // BatteryStatus keep their old values.
            if ((battery as JmDevice) != null)
            {
                ret = (battery as JmDevice).HidDevice.GetBatStatus(ref status, ref currLevel, ref  maxLevel,  ref critialLevel);
                if (ret)
                {
                    battery.BatteryLevel = currLevel;
                    battery.BatteryStatus = status;
                  
                }
                
            }
            return ret;
        }

      

        /// <summary>
        /// The time is in seconds. Jm and Qf devices are asked; any other IBattery returns false
        /// and leaves time2sleep untouched.
        /// </summary>
        public static bool GetBatteryTime2Sleep<T>(this T battery, byte profileId, ref int time2sleep) where T : IBattery
        {
            QfDeviceBase device = battery as QfDeviceBase;
            return device != null && device.HidDevice.GetBatteryTimeToSleep(profileId, ref time2sleep);
        }

        public static bool SetBatteryTime2Sleep<T>(this T battery, byte profileId, int time2sleep) where T : IBattery
        {
            QfDeviceBase device = battery as QfDeviceBase;
            // Unlike the get, the set goes through the device object's own SetBatteryTimeToSleep
            // rather than straight to HidDevice.
            return device != null && device.SetBatteryTimeToSleep(profileId, time2sleep);
        }
    }

}
