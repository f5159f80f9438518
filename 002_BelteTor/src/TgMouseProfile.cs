/*
 * Mouse profiles for the Togran firmware type, in three variants. TgMouseProfile copies and
 * compares key button parameters, TgDpiMouseProfile adds DPI parameters, and TgLedDpiMouseProfile
 * adds both DPI and LED parameters. Each variant's Copy also sets ID, profile id and name, while
 * CopyFunctionParam copies only the parameter sets. Comparisons chain with &&, so later sets are
 * checked only when earlier ones match.
 */
namespace BelteTor
{
    using System;
    using System.Reflection;
    using System.Xml.Serialization;

    /// <summary>
    /// XmlInclude lets XmlSerializer write and read the two derived types wherever TgMouseProfile
    /// is the declared type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TgDpiMouseProfile))]
    [XmlInclude(typeof(TgLedDpiMouseProfile))]
    public class TgMouseProfile : ProfileBase
    {
        #region Constructors
        public TgMouseProfile() : base()
        { }
        public TgMouseProfile(Assembly assembly) : base(assembly)
        { }
        public TgMouseProfile(int id, byte profileId, string name, bool isOnBoard) : base(id, profileId, name, isOnBoard)
        { }
        public TgMouseProfile(ProfileBase profile)
        {
            Copy(profile);
        }
        #endregion

        #region Property
        public override FirmwareType FwType
        {
            get { return FirmwareType.Togran; }
        }

        public override DeviceType DevType
        {
            get { return DeviceType.Mouse; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Unlike the keyboard profiles, IsMacMode is not copied here.
        /// </summary>
        public override void Copy(ProfileBase profile)
        {
            this.ID = profile.ID;
            this.ProfileId = profile.ProfileId;
            this.Name = profile.Name;

            // The source is passed as it is, whatever its profile type.
            CopyKeyButtonParam(profile);
        }

        public override void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
        }

        public override bool CompareProfileParam(ProfileBase profile)
        {
            return CompareKeyButtonParam(profile);
        }

        /// <summary>
        /// Chooses FnButtonsParam when isFnLayer is set; id indexes the list, and the returned
        /// entry is the live object, not a copy.
        /// </summary>
        public override ProfileKeyButtonParam GetDefaultKeyButtonParam(int id, bool isFnLayer)
        {
            if (!isFnLayer)
            {
                return ButtonsParam[id];
            }
            else
            {
                return FnButtonsParam[id];
            }
        }

        #endregion
    }

    [Serializable]
    public class TgDpiMouseProfile : TgMouseProfile
    {
        #region Constructors
        public TgDpiMouseProfile() : base()
        { }
        public TgDpiMouseProfile(Assembly assembly) : base(assembly)
        { }
        public TgDpiMouseProfile(int _id, byte _profileId, string _name, bool _isOnBoard) : base(_id, _profileId, _name, _isOnBoard)
        { }
        /// <summary>
        /// Implicitly runs TgMouseProfile's parameterless constructor, then this class's Copy.
        /// </summary>
        public TgDpiMouseProfile(ProfileBase profile)
        {
            Copy(profile);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copies key buttons, then DPI, both taken from the same ProfileBase source.
        /// </summary>
        public override void Copy(ProfileBase profile)
        {
            this.ID = profile.ID;
            this.ProfileId = profile.ProfileId;
            this.Name = profile.Name;

            CopyKeyButtonParam(profile);
            CopyDpiParam(profile);
        }

        public override void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
            CopyDpiParam(profile);
        }

        public override bool CompareProfileParam(ProfileBase profile)
        {
            return CompareKeyButtonParam(profile) && CompareDpiParam(profile);
        }

        /// <summary>
        /// Checks DPI values alone, calling Compare on this profile's DpiParam with the other's as
        /// argument.
        /// </summary>
        public bool CompareDpiParam(ProfileBase profile)
        {
            return DpiParam.Compare(profile.DpiParam);
        }

        #endregion
    }

    /// <summary>
    /// Derives from TgMouseProfile, not TgDpiMouseProfile, so it declares its own CompareDpiParam
    /// and DPI copying.
    /// </summary>
    [Serializable]
    public class TgLedDpiMouseProfile : TgMouseProfile
    {
        #region Constructors
        public TgLedDpiMouseProfile() : base()
        { }
        public TgLedDpiMouseProfile(Assembly assembly) : base(assembly)
        { }
        public TgLedDpiMouseProfile(int id, byte profileId, string name, bool isOnBoard) : base(id, profileId, name, isOnBoard)
        { }
        public TgLedDpiMouseProfile(ProfileBase profile)
        {
            Copy(profile);
        }
        #endregion

        #region Methods
        public override void Copy(ProfileBase profile)
        {
            this.ID = profile.ID;
            this.ProfileId = profile.ProfileId;
            this.Name = profile.Name;

            CopyKeyButtonParam(profile);
            CopyDpiParam(profile);
            CopyLedParam(profile);
        }

        public override void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
            CopyDpiParam(profile);
            CopyLedParam(profile);
        }

        public override bool CompareProfileParam(ProfileBase profile)
        {
            // Checks key buttons, then LED, then DPI, each only if the previous one matched.
            return CompareKeyButtonParam(profile) && CompareLedParam(profile) && CompareDpiParam(profile);
        }

        public bool CompareDpiParam(ProfileBase profile)
        {
            // Calls Compare on the other profile's DpiParam with this one as argument, the reverse
            // of TgDpiMouseProfile's version.
            return profile.DpiParam.Compare(DpiParam);
        }

        #endregion
    }
}
