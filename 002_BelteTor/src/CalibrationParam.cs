/*
 * Serializable holders of sensor calibration values: a landing and a lifted distance, both
 * starting at 1, and on the derived type a name, a template flag and raw data bytes. Name and
 * IsTemplate are set through NotificationBase.SetValue with their property names, while the
 * distances and Data are assigned directly.
 */
using System;
using System.Linq;
using ToolLibrary;

namespace BelteTor
{
    [Serializable]
    public class LiftedDistanceParam : NotificationBase
    {
        byte _landingDistance = 1;
        byte _liftedDistance = 1;

        public byte LandingDistance
        {
            get
            {
                return _landingDistance;
            }

            set
            {
                _landingDistance = value;
            }
        }

        public byte LiftedDistance
        {
            get
            {
                return _liftedDistance;
            }

            set
            {
                _liftedDistance = value;
            }
        }
    }

    [Serializable]
    public class CalibrationParam : LiftedDistanceParam
    {
        string _name;
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                this.SetValue<string>(ref _name, value, true, new string[] { "Name" });
            }
        }

        bool _isTemplate;
        public bool IsTemplate
        {
            get
            {
                return _isTemplate;
            }

            set
            {
                this.SetValue<bool>(ref _isTemplate, value, true, new string[] { "IsTemplate" });
            }
        }

        byte[] _data;
        public byte[] Data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = value;
            }
        }

        public CalibrationParam():base()
        {

        }
        /// <summary>
        /// Assigns through the properties, so Name and IsTemplate also pass through SetValue here.
        /// </summary>
        public CalibrationParam(string name, byte landingDistance, byte liftedDistance, byte[] data, bool isTemplate = false)
        {
            Name = name;
            LiftedDistance = liftedDistance;
            LandingDistance = landingDistance;
            Data = data;
            IsTemplate = isTemplate;    
        }

        /// <summary>
        /// Equal when both distances match and Data holds the same bytes in the same order; Name
        /// and IsTemplate are not compared. A null caliParam, or a null Data on either side, throws
        /// instead of returning false.
        /// </summary>
        public bool Compare(CalibrationParam caliParam)
        {
            return LandingDistance == caliParam.LandingDistance && LiftedDistance == caliParam.LiftedDistance && Data.SequenceEqual(caliParam.Data);
        }
       

    }
}
