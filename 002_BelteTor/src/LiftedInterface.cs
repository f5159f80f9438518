/*
 * Extension methods for the lift-off distance. Two of them keep the landing and lifted distances
 * in the Lifted section of a config.ini inside the sensor's parameter folder, and the others talk
 * to the device. Only a JmMouse reaches hardware; the two-byte overloads and other devices return
 * false. A successful set also updates the current profile, its in-memory backup slot and the disk
 * backup, so all three match the device.
 */
using ToolLibrary;

namespace BelteTor
{
    public static class LiftedInterface
    {
        public static void GetSensorLiftedParameterFromHarddisk<T>(this T lifted) where T : ILifted
        {
            IniOperator ini = new IniOperator(string.Format("{0}\\config.ini ", lifted.SensorParameterPath));
            string sectionName = "Lifted";
            string valueStr;
            // Missing keys default to "1", the same as the LiftedDistanceParam defaults. int.Parse
            // throws on text that is not a number, and the byte cast keeps only the low 8 bits, so
            // 300 becomes 44.
            valueStr = ini.GetValue(sectionName, "LandingDistance", "1");
            lifted.DistanceParam.LandingDistance = (byte)int.Parse(valueStr);
            valueStr = ini.GetValue(sectionName, "LiftedDistance", "1");
            lifted.DistanceParam.LiftedDistance = (byte)int.Parse(valueStr);
        }

        public static void SaveSensorLiftedParameterToHarddisk<T>(this T lifted) where T : ILifted
        {
            IniOperator ini = new IniOperator(string.Format("{0}\\config.ini ", lifted.SensorParameterPath));
            string sectionName = "Lifted";
            // Written as decimal text, the form the load method parses back.
            ini.SetValue(sectionName, "LandingDistance", lifted.DistanceParam.LandingDistance.ToString());
            ini.SetValue(sectionName, "LiftedDistance", lifted.DistanceParam.LiftedDistance.ToString());
        }


        public static bool GetSensorLiftedSetting<T>(this T lifted, ref byte distanceL, ref byte distanceH) where T : ILifted
        {
            return false;

        }

        /// <summary>
        /// 获取到的是移动设备组的调整高度
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lifted"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static bool GetSensorLiftedSetting<T>(this T lifted, ref byte distance) where T : ILiftedJm
        {
            bool ret = false;
            if ((lifted as JmDevice) != null)
            {
                // The JmDevice check lets any JmDevice through, but only a JmMouse supplies the
                // profile and sensor ids the HID call needs; any other JmDevice returns false.
                JmMouse mouse = (lifted as JmMouse);
                if (mouse != null)
                {
                    ret = mouse.HidDevice.GetSensorLiftedSetting(mouse.CurrentProfile.ProfileId, mouse.SensorParam.Id,  ref distance);
                   
                }
            }
            return ret;
        }


        public static bool SetSensorLiftedSetting<T>(this T lifted, byte distanceL, byte distanceH) where T : ILifted
        {
            return false;
        }

        /// <summary>
        /// 设置移动设备组的传感调整高度
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lifted"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static bool SetSensorLiftedSetting<T>(this T lifted, byte distance) where T : ILiftedJm
        {
            bool ret = false;
            if ((lifted as JmDevice) != null)
            {
                JmMouse mouse = (lifted as JmMouse);
                if (mouse != null)
                {
                    ret = mouse.HidDevice.SetSensorLiftedSetting(mouse.CurrentProfile.ProfileId, mouse.SensorParam.Id, distance);
                    if (ret)
                    {
                        // Order matters: the new distance goes into CurrentProfile first, so the
                        // clone stored in ObscProfileBackup and the disk backup both contain it.
                        DeviceBase device = (lifted as DeviceBase);
                        device.CurrentProfile.DpiParam.SensorParam.LiftedDistance = distance;
                        device.ObscProfileBackup[device.sel_profile_id] = device.Clone<ProfileBase>(device.CurrentProfile);
                        device.BackupHarddiskProfile(device.sel_profile_id, device.CurrentProfile);
                    }
                }
            }
            return ret;
        }
    }
}
