/*
 * Holds a mouse profile's DPI settings: a list of DPI values with stage, speed, rate and level
 * count, plus nested sensor-feature and DPI-LED values. Each of the three serializable classes has
 * Compare for field-by-field equality and Copy for overwriting its own fields from another
 * instance. ProfileDpiParam's versions delegate to the nested classes' versions. Copy writes into
 * the existing nested objects and list rather than replacing them, so references already held to
 * them stay valid.
 */
namespace BelteTor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    [Serializable]
    public class SensorFeature
    {
        #region Data Member
        public byte LiftedDistance;
        public bool IsRippleControlOn;
        public bool IsAngleSnappingOn;
        public bool IsMotionSyncOn;
        public bool IsLpMode;
        #endregion

        #region Method
        /// <summary>
        /// True only when all five fields match; a null argument throws a NullReferenceException
        /// when its first field is read.
        /// </summary>
        public bool Compare(SensorFeature feature)
        {
            return LiftedDistance == feature.LiftedDistance &&
                IsRippleControlOn == feature.IsRippleControlOn &&
                IsAngleSnappingOn == feature.IsAngleSnappingOn &&
                IsMotionSyncOn == feature.IsMotionSyncOn && IsLpMode == feature.IsLpMode;
        }

        public void Copy(SensorFeature feature)
        {
            LiftedDistance = feature.LiftedDistance;
            IsRippleControlOn = feature.IsRippleControlOn;
            IsAngleSnappingOn = feature.IsAngleSnappingOn;
            IsMotionSyncOn = feature.IsMotionSyncOn;
            IsLpMode = feature.IsLpMode;
        }
        #endregion
    }

    [Serializable]
    public class DpiLedEffect
    {
        #region Data Member
        public byte Effect;
        public byte Speed;
        public byte Brightness;
        #endregion

        #region Method
        public bool Compare(DpiLedEffect effect)
        {
            return Effect == effect.Effect && Speed == effect.Speed && Brightness == effect.Brightness;
        }

        public void Copy(DpiLedEffect effect)
        {
            Effect = effect.Effect;
            Speed = effect.Speed;
            Brightness = effect.Brightness;
        }
        #endregion
    }

    [Serializable]
    public class ProfileDpiParam
    {
        #region Private Data Member
        /// <summary>
        /// Backing field for IsTemporary; it takes no part in Compare or Copy.
        /// </summary>
        private bool _isTemporary;
        #endregion

        #region Public Data Member
        /// <summary>
        /// Order matters, because Compare uses SequenceEqual: [400, 800] and [800, 400] are
        /// unequal.
        /// </summary>
        public List<int> DpiValueList = new List<int>();
        public byte ActiveStage;
        public byte Speed;
        public byte Rate;
        public int LevelCount;

        public SensorFeature SensorParam = new SensorFeature();
        public DpiLedEffect DpiLed = new DpiLedEffect();
        #endregion

        #region Property
        /// <summary>
        /// if true, this param is not storage in profile.
        /// </summary>
        [XmlIgnore]
        public bool IsTemporary
        {
            get { return _isTemporary; }
            set { _isTemporary = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Short-circuits in the order shown. IsTemporary is not compared, so a temporary and a
        /// stored instance holding the same values count as equal.
        /// </summary>
        public bool Compare(ProfileDpiParam param)
        {
            return DpiValueList.SequenceEqual(param.DpiValueList) &&
                LevelCount == param.LevelCount &&
                ActiveStage == param.ActiveStage &&
                Speed == param.Speed && Rate == param.Rate &&
                SensorParam.Compare(param.SensorParam) &&
                DpiLed.Compare(param.DpiLed);
        }

        public bool CompareDpiList(List<int> _dpiList)
        {
            return DpiValueList.SequenceEqual(_dpiList);
        }

        /// <summary>
        /// Copies the scalars first, then the nested values, then the DPI list through CopyDpiList;
        /// IsTemporary keeps its own value.
        /// </summary>
        public void Copy(ProfileDpiParam param)
        {
            ActiveStage = param.ActiveStage;
            Speed = param.Speed;
            Rate = param.Rate;
            LevelCount = param.LevelCount;

            SensorParam.Copy(param.SensorParam);
            DpiLed.Copy(param.DpiLed);

            CopyDpiList(param.DpiValueList);
        }

        public void CopyDpiList(List<int> _dpiList)
        {
            // Skips self-copy: if both refer to the same list, Clear would empty the source before
            // the loop reads it, leaving the list empty.
            if (DpiValueList != _dpiList)
            {
                DpiValueList.Clear();
                foreach (var item in _dpiList)
                {
                    DpiValueList.Add(item);
                }
            }
        }

        #endregion
    }
}
