/*
 * Keyboard profiles for the Togran firmware type. TgKeyboardProfile copies and compares only key
 * button parameters, and TgLedKeyboardProfile adds LED parameters to both operations. Both copy
 * the ID, profile id, name and mac-mode flag before the parameter sets. SetWinMacStatus exchanges
 * the functions of KeyId 98 and KeyId 99 while the profile is in mac mode.
 */
namespace BelteTor
{
    using System;
    using System.Reflection;

    [Serializable]
    public class TgKeyboardProfile : ProfileBase
    {
        #region Constructors
        public TgKeyboardProfile() : base()
        { }
        public TgKeyboardProfile(Assembly assembly) : base(assembly)
        { }
        public TgKeyboardProfile(int id, byte profileId, string name, bool isOnBoard) : base(id, profileId, name, isOnBoard)
        { }
        /// <summary>
        /// Implicitly runs ProfileBase's parameterless constructor before Copy.
        /// </summary>
        public TgKeyboardProfile(ProfileBase profile)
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
            get { return DeviceType.Keyboard; }
        }
        #endregion

        #region Methods
        public override void Copy(ProfileBase profile)
        {
            this.ID = profile.ID;
            this.ProfileId = profile.ProfileId;
            this.Name = profile.Name;
            this.IsMacMode = profile.IsMacMode;

            CopyKeyButtonParam(profile);
        }

        /// <summary>
        /// Outside mac mode nothing changes. Both keys are first copied into new objects, so the
        /// second pair of assignments reads pre-swap values. If either key is absent no swap
        /// happens, and with duplicate KeyIds the last match wins. Only the data (through
        /// CopyParam) and FunctionId are exchanged; other fields stay with their list entries.
        /// </summary>
        public override void SetWinMacStatus()
        {
            if (IsMacMode)
            {
                int winIndex = 0;
                int macIndex = 0;
                ProfileKeyButtonParam winButton = null;
                ProfileKeyButtonParam macButton = null;
                int index = 0;
                foreach (var button in this.ButtonsParam)
                {
                    if (button.KeyId == 98)
                    {
                        winButton = new ProfileKeyButtonParam();
                        winButton.Copy(button);
                        winIndex = index;
                    }
                    else if (button.KeyId == 99)
                    {
                        macButton = new ProfileKeyButtonParam();
                        macButton.Copy(button);
                        macIndex = index;
                    }
                    index++;
                }

                if (winButton != null && macButton != null)
                {
                    this.ButtonsParam[winIndex].CopyParam(macButton.Data);
                    this.ButtonsParam[winIndex].FunctionId = macButton.FunctionId;

                    this.ButtonsParam[macIndex].CopyParam(winButton.Data);
                    this.ButtonsParam[macIndex].FunctionId = winButton.FunctionId;
                }
            }
        }

        /// <summary>
        /// compare key button param
        /// </summary>
        public override bool CompareProfileParam(ProfileBase profile)
        {
            return CompareKeyButtonParam(profile);
        }

        public override void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
        }

        /// <summary>
        /// Ignores fnLayer and returns the live list entry at position id, not a copy; id is a list
        /// index, not a KeyId.
        /// </summary>
        public override ProfileKeyButtonParam GetDefaultKeyButtonParam(int id, bool fnLayer)
        {
            return ButtonsParam[id];
        }

        #endregion
    }

    [Serializable]
    public class TgLedKeyboardProfile : TgKeyboardProfile
    {
        #region Constructors
        public TgLedKeyboardProfile() : base()
        { }
        public TgLedKeyboardProfile(Assembly assembly) : base(assembly)
        { }
        public TgLedKeyboardProfile(int id, byte profileId, string name, bool isOnBoard) : base(id, profileId, name, isOnBoard)
        { }
        /// <summary>
        /// Implicitly runs TgKeyboardProfile's parameterless constructor, then this class's Copy,
        /// which adds the LED parameters.
        /// </summary>
        public TgLedKeyboardProfile(ProfileBase profile)
        {
            Copy(profile);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Same as the base Copy, followed by CopyLedParam after the key buttons.
        /// </summary>
        public override void Copy(ProfileBase param)
        {
            this.ID = param.ID;
            this.ProfileId = param.ProfileId;
            this.Name = param.Name;
            this.IsMacMode = param.IsMacMode;

            CopyKeyButtonParam(param);
            CopyLedParam(param);
        }

        /// <summary>
        /// compare key button and led param
        /// </summary>
        public override bool CompareProfileParam(ProfileBase profile)
        {
            // LED parameters are compared only when the key buttons already match.
            return CompareKeyButtonParam(profile) && CompareLedParam(profile);
        }

        public override void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
            CopyLedParam(profile as TgKeyboardProfile);
        }

        #endregion
    }
}
