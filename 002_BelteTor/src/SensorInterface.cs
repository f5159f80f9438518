/*
 * Gives each sensor a folder for its parameter files and makes sure the folder exists. The path is
 * either built from the data directory and the device ids or taken over from another sensor.
 */
using System.IO;
using ToolLibrary;

namespace BelteTor
{

    public static class SensorInterface
    {
        public static readonly string FILE_EXT = "tgSensor";
        /// <summary>
        /// 创建传感器目录，用于保存一些传感器相关的参数文件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sensor"></param>
        /// <param name="dataDirectory"></param>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        public static void CreateDataDirecty<T>(this T sensor, string dataDirectory, ushort vid, ushort pid) where T : ISensor
        {
            // Each id is written as four upper-case hex digits, so vid 0x1A2B and pid 0x00C3 give
            // dataDirectory\Sensor\1A2B00C3.
            sensor.SensorParameterPath = string.Format("{0}\\Sensor\\{1:X4}{2:X4}", dataDirectory, vid, pid);
            if (!Directory.Exists(sensor.SensorParameterPath))
            {
                Directory.CreateDirectory(sensor.SensorParameterPath);
            }
        }


        /// <summary>
        /// 拷贝数据目录
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sensor"></param>
        /// <param name="oldSensor"></param>
        public static void CopyDataDirectory<T>(this T sensor, ISensor oldSensor) where T : ISensor
        {
            // The new sensor points at the old one's folder; no files are copied.
            sensor.SensorParameterPath = string.Format("{0}", oldSensor.SensorParameterPath);
            if (!Directory.Exists(sensor.SensorParameterPath))
            {
                Directory.CreateDirectory(sensor.SensorParameterPath);
            }
        }
    }

}
