namespace UiLibrary
{
    /// <summary>
    /// Colour mode of the program. Dark is the first and default mode.
    /// </summary>
    public enum ThemeColorIndex
    {
        Dark = 0,
        Light = 1,
    }
}
