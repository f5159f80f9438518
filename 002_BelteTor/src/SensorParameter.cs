/*
 * Holds serializable capability data for one sensor: its model, DPI range and step, and feature
 * flags.
 */
using System;

namespace BelteTor
{

    [Serializable]
    public class SensorParameter
    {
        public enum SensorModelIndex : byte
        {
            Unkown = 0,
            PMW3050 = 1,
            PMW4095 = 2,
            PMW3336 = 3,
            PMW3337 = 4,
            PMW3360 = 5,
            PMW3389 = 6,
            PMW3390 = 7,
            PMW3335 = 8,
            PMW3330 = 9,
            PMW3327 = 10,
            PMW3325 = 11,
            PAW3395 = 12,
        }

        public enum SensorFnMode
        {
            Default = 0,
            Sensor_Line_Mode = 1,
            Wheel_VH_Mode = 2,
            Gesture_Mode = 3,
            Wheel_V_Mode = 4,
            Wheel_H_Mode = 5,
        }

        public byte Id;

        /// <summary>
        /// Raw byte whose known values are listed in SensorModelIndex, with 0 as Unkown.
        /// </summary>
        public byte ModelId;

        public uint MinDpi;

        public uint MaxDpi;

        public byte StepDpi;

        public bool IsSupportLifted;

        public bool IsSeparetXY;

        public bool IsSupportSensorAdjust;

        /// <summary>
        /// Stored as a byte although SensorFnMode has an int base; all its values, 0 to 5, fit in a
        /// byte.
        /// </summary>
        public byte FnMode;
    }
}
