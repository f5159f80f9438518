using LangLibrary;

namespace BelteTor
{
    /// <summary>
    /// Key function ids, in the FunctionIndex numbering, that TgDeviceBase.IsUnstorability
    /// checks.
    /// </summary>
    public enum FunctionID : byte
    {
        /// <summary>
        /// Consumer (multimedia) key; 0xFF followed by 1 to 3 cannot be stored.
        /// </summary>
        Callmac = (byte)FunctionIndex.MediaKeys,
        /// <summary>
        /// Switch to the profile whose id is in Data[0].
        /// </summary>
        ProfileSelect = (byte)FunctionIndex.ProfileN,
        /// <summary>
        /// Sends a text; the software does it, the device cannot store it.
        /// </summary>
        SND_LIST = (byte)FunctionIndex.Text,
    }

    /// <summary>
    /// Key values (KeyUnit.Value) that keyboards treat specially.
    /// </summary>
    public enum DefineKeyId
    {
        /// <summary>
        /// The Fn key, which cannot be edited.
        /// </summary>
        DefineFunction = 107,
        /// <summary>
        /// Win lock marks this key in Mac mode, DefineWinAltLock in Windows mode.
        /// </summary>
        DefineWinLock = 226,
        DefineWinAltLock = 227,
    }

    /// <summary>
    /// Language keys of the region names, as the int that RegionNameLangId holds.
    /// </summary>
    public static class I18N
    {
        public const int POINTING_DEVICE_UNMARKED = (int)LangKey.Led;
    }

    /// <summary>
    /// Language keys, as the int that DeviceBase.GetLanguageString takes.
    /// </summary>
    public static class DefindLanguageId
    {
        /// <summary>
        /// Name shown for a profile switch whose profile no longer exists.
        /// </summary>
        public const int ApplyToOtherProfilesNone = (int)LangKey.Invalid_Profile;
        public const int ToolTipUnstorability = (int)LangKey.KeyUnstorabilityTips;
    }
}
