namespace BelteTor.SEMI2023
{
    /// <summary>
    /// Key values (HID usage ids) of the keys that show the Win lock mark.
    /// </summary>
    public enum eCustomKey
    {
        WIN_L = 0xE3,
        WIN_R = 0xE7,
    }

    /// <summary>
    /// Data[0] of a FunctionIndex.VendorKey assignment for the tablet pen.
    /// </summary>
    public enum eCustomVendorKey : byte
    {
        USB_PEN = 0x4E,
        NEW_USB_PEN = 0x4F,
    }

    /// <summary>
    /// Data[0] of a wheel assignment: 1 scrolls up (forward), 0xFF (-1) scrolls down.
    /// </summary>
    public enum eWheelData : byte
    {
        Reverse = 0xFF,
    }

    /// <summary>
    /// Data[0] of a horizontal wheel assignment: 1 scrolls right, 0xFF (-1) scrolls left.
    /// </summary>
    public enum eFHorizontalWheel : byte
    {
        REVERSE = 0xFF,
    }

    /// <summary>
    /// Data[0] of a FunctionIndex.LightingMode assignment.
    /// </summary>
    public enum eLightingMode : byte
    {
        LightingModeV2 = 0x01,
    }

    /// <summary>
    /// Data[0] of the lighting speed and direction assignments; 1 selects the lighting
    /// parameters, as in FunctionIndex.LightingModeV2.
    /// </summary>
    public enum eLightingSpeedDirection
    {
        LightingSpeed = 1,
    }

    /// <summary>
    /// State of one modifier bit in Data[0] of a key combination (0 released).
    /// </summary>
    public enum eWhere
    {
        On = 1,
    }

    /// <summary>
    /// Data[0] of a FunctionIndex.WirelessPair assignment.
    /// </summary>
    public enum WirelessSelectType : byte
    {
        Wireless4K = 0x00,
        WirelessLow = 0x01,
    }
}
