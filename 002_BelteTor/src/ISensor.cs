using System.Collections.Generic;


namespace BelteTor
{
    public interface ISensor
    {
        string SensorParameterPath { get; set; }
    }

    public interface ILifted : ISensor
    {
        /// <summary>
        /// 抬升行程 当前传感器的型号
        /// </summary>
        byte DistanceRange { get; }

        LiftedDistanceParam DistanceParam { get;set; }
    }

    /// <summary>
    /// A Jm mouse whose lift-off distance is set through LiftedInterface.
    /// </summary>
    public interface ILiftedJm
    {
    }

    /// <summary>
    /// A Jm mouse with a third, higher lift-off distance (1 to 3 instead of 1 to 2).
    /// </summary>
    public interface ILiftedThreeJm : ILiftedJm
    {
    }

    public interface ISensorCalibrate : ISensor
    {
        /// <summary>
        /// Length of one sensor calibration parameter block.
        /// </summary>
        int ParamLength { get; }

        int SensorCalibritionSelectedId { get; set; }

        /// <summary>
        /// 按键行程范围
        /// Sensor_3311 = 0x00, //4mm 兼容旧的StealthX即第一代3311
        /// Sensor_3104 = 0x01, //4mm
        /// Sensor_3395 = 0x02, //4mm
        /// </summary>
        byte DistanceRange { get; }
        /// <summary>
        /// 获得当前DUFS型号所支持的校准参数（包换列表中勾选与未勾选的）
        /// </summary>
        List<CalibrationParam> CalibrationParams { get; set; }
    }

    public interface ISensorCalibrateV2 : ISensorCalibrate, ISensor
    {
        /// <summary>
        /// Flag for the glass surface setting, matching the Gloass_Surface notification.
        /// </summary>
        byte GlassFlag { get; set; }
    }

}
