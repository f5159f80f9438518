namespace BelteTor
{
    /// <summary>
    /// Effect codes from ADAPTIVE up are rendered by the software (LedEffectIndex 0x80 and
    /// above); the device itself is sent the default profile's effect instead.
    /// </summary>
    public enum LedEffect : byte
    {
        ADAPTIVE = 0x80
    }

    /// <summary>
    /// TgLedRegion.LedType: a PIC region is a multi-colour matrix drawn as a picture (type 3),
    /// as opposed to a single-colour region (type 1).
    /// </summary>
    public enum LedRegionType : byte
    {
        PIC = 0x03
    }

    /// <summary>
    /// ProfileLedParam.Speed for the three-step effects: 1 fast, 3 slow, any other value normal;
    /// None (0) is an effect that has no speed.
    /// </summary>
    public enum SpeedLevelZ3
    {
        None = 0,
        Fast = 1,
        Slow = 3
    }

    /// <summary>
    /// The same speed steps as SpeedLevelZ3, as byte constants to compare with
    /// ProfileLedParam.Speed directly.
    /// </summary>
    public static class LedSpeedLevel
    {
        public const byte SpeedFast = 1;
        public const byte SpeedSlow = 3;
    }

    /// <summary>
    /// Run direction of the collision effect, as LedInterface.CollisionRun takes it.
    /// </summary>
    public enum TgDirection
    {
        RIGHT = 0,
        LEFT = 1,
        TOP = 2,
        BOTTOM = 3
    }

    /// <summary>
    /// LedFireworksParam.FireFlag: 1 once the rocket has reached the launch cell, 2 once the
    /// burst has spread past maxOffset.
    /// </summary>
    public enum TgFireFlag
    {
        FIREFLAG_FIREWORKS_END = 2
    }
}
