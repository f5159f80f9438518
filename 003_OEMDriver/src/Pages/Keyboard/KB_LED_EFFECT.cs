namespace OEMDriver.Pages.Keyboard
{
    /// <summary>
    /// Keyboard lighting effect codes that the LED page tests by name. STATIC up to FLUORESCENCE
    /// are the effects whose colours are set key by key.
    /// </summary>
    public enum KB_LED_EFFECT : byte
    {
        DOUBLE_WAVE = 11,
        STATIC = 13,
        FLUORESCENCE = 17,
    }
}
