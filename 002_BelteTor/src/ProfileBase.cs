/*
 * Defines a serializable device profile and the parameter records it holds: per-key button
 * functions for a normal layer and an Fn layer, LED region settings and a DPI block, plus
 * display-only tooltip, icon and colour state that is kept out of XML. A profile can be filled
 * from a "DefaultProfile.xml" embedded in an assembly, copied from another profile, or compared
 * with one. Copies merge or replace the button and LED lists entry by entry rather than sharing
 * them. Standardization turns any derived profile into a plain ProfileBase holding independent
 * copies of its data. SavePathParam loads lists of path records from embedded XML resources by
 * name match, and the remaining small classes are notifying records for profile lists and LED
 * effects.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using UiLibrary;
using LangLibrary;
using ToolLibrary;

namespace BelteTor
{
    [Serializable]
    [XmlInclude(typeof(TgKeyboardProfile))]
    public class ProfileBase : NotificationBase
    {
        /// <summary>
        /// Extension used for profile files; marked XmlIgnore so it is not written into the profile
        /// XML.
        /// </summary>
        [XmlIgnore]
        static public readonly string FILE_EXT = "profile";

        int _id;
        byte _profileId;
        string _name;
        bool _isMacMode = false;
        byte _keyResponseTime;

        /// <summary>
        /// The display fields below are marked NonSerialized. Their starting colour values equal
        /// the ones SetIcon assigns for the Light theme.
        /// </summary>
        [NonSerialized]
        string _toolTip = null;
        [NonSerialized]
        Visibility _smallIcon = Visibility.Visible;
        [NonSerialized]
        ImageSource _linkImage = null;
        [NonSerialized]
        ImageSource _memoryImage = null;
        [NonSerialized]
        string _selectedColorString = CustomColor.COLOR_THEME.ToString();
        [NonSerialized]
        string _hoverColorString = CustomColor.COLOR_SECONDARY.ToString();
        [NonSerialized]
        string _borderColorString = "#2B2B2B";
        [NonSerialized]
        string _tooltipBgColorString = "#313131";

        /// <summary>
        /// XmlElement maps each list to the element names used in stored profiles, so renaming
        /// these fields keeps existing files readable.
        /// </summary>
        [XmlElement("KeyFunctionParameters")]
        public List<ProfileKeyButtonParam> ButtonsParam = new List<ProfileKeyButtonParam>();
        [XmlElement("FnLayerFunctionParameters")]
        public List<ProfileKeyButtonParam> FnButtonsParam = new List<ProfileKeyButtonParam>();

        public List<ProfileLedParam> LedParams = new List<ProfileLedParam>();
        public ProfileDpiParam DpiParam = new ProfileDpiParam();

		/// <summary>
		/// Backs DEFAULT_LED_REGION_ID. The getter returns this same array, so a caller that writes
		/// into it changes the value for this instance.
		/// </summary>
		private byte[] _defaultLedIds = new byte[] { 0x01 };

        /// <summary>
        /// Parameterless constructor, needed by the XML serializer and by Standardization. It sets
        /// profile slot 1 and the name "default".
        /// </summary>
        public ProfileBase()
        {
            ProfileId = 1;
            Name = "default";
        }

        /// <summary>
        /// Leaves ProfileId 0 and Name null unless a matching embedded default profile is found and
        /// copied in.
        /// </summary>
        public ProfileBase(Assembly assembly)
        {
            GetDefaultParam(assembly);
        }

        public ProfileBase(int id, byte profileId, string name, bool isOnBoard)
        {
            ID = id;
            ProfileId = profileId;
            Name = name;
        }

        /// <summary>
        /// Virtual so derived profiles can change the type; Standardization copies whatever value
        /// the instance reports.
        /// </summary>
        [XmlElement("Type")]
        public virtual DeviceType DevType { get; set; }

        [XmlElement("FW")]
        public virtual FirmwareType FwType { get; set; }

        public int ID
        {
            get { return this._id; }
            set { SetValue(ref this._id, value, true); }
        }

        public byte ProfileId
        {
            get { return this._profileId; }
            set { SetValue(ref this._profileId, value, true); }
        }

        public string Name
        {
            get { return this._name; }
            set { SetValue(ref this._name, value, true); }
        }

        public bool IsMacMode
        {
            get { return this._isMacMode; }
            set { SetValue(ref this._isMacMode, value, true); }
        }

        public byte KeyResponseTime
        {
            get { return this._keyResponseTime; }
            set { SetValue(ref this._keyResponseTime, value, true); }
        }

        [XmlIgnore]
        public string ToolTip
        {
            get { return this._toolTip; }
            set { SetValue(ref this._toolTip, value, true); }
        }

        [XmlIgnore]
        public Visibility SmallIcon
        {
            get { return this._smallIcon; }
            set { SetValue(ref this._smallIcon, value, true); }
        }

        [XmlIgnore]
        public ImageSource LinkImage
        {
            get { return this._linkImage; }
            set { SetValue(ref this._linkImage, value, true); }
        }

        [XmlIgnore]
        public ImageSource MemoryImage
        {
            get { return this._memoryImage; }
            set { SetValue(ref this._memoryImage, value, true); }
        }

        [XmlIgnore]
        public string SelectedColorString
        {
            get { return this._selectedColorString; }
            set { SetValue(ref this._selectedColorString, value); }
        }

        [XmlIgnore]
        public string HoverColorString
        {
            get { return this._hoverColorString; }
            set { SetValue(ref this._hoverColorString, value); }
        }

        [XmlIgnore]
        public string BorderColorString
        {
            get { return this._borderColorString; }
            set { SetValue(ref this._borderColorString, value); }
        }

        [XmlIgnore]
        public string TooltipBgColorString
        {
            get { return this._tooltipBgColorString; }
            set { SetValue(ref this._tooltipBgColorString, value); }
        }

        /// <summary>
        /// Virtual hooks with one region whose id is 0x01. They are XmlIgnore, so overrides never
        /// reach the stored file.
        /// </summary>
        [XmlIgnore]
        virtual public int DEFAULT_LED_REGION_COUNT { get { return 1; } }

        [XmlIgnore]
        public virtual byte[] DEFAULT_LED_REGION_ID { get { return this._defaultLedIds; } }

        /// <summary>
        /// Builds the tooltip as the localized profile-ID label, the slot number, " :", a newline
        /// and the name. For example, slot 3 named "Game" yields label + "3 :\nGame".
        /// </summary>
        public void SetToolTip()
        {
            this.ToolTip = string.Format("{0}{1} :\n{2}", Language.GetText(LangKey.ProfileID), ProfileId, Name);
        }

        /// <summary>
        /// Any theme other than Light takes the else branch, which swaps the hover and selected
        /// colours and uses light border and tooltip colours. SmallIcon is hidden in both cases.
        /// Only LinkImage gets a new bitmap; MemoryImage is not touched here.
        /// </summary>
        public void SetIcon(ThemeColorIndex theme)
        {
            if (theme == ThemeColorIndex.Light)
            {
                HoverColorString = CustomColor.COLOR_SECONDARY.ToString();
                SelectedColorString = CustomColor.COLOR_THEME.ToString();
                BorderColorString = "#2B2B2B";
                TooltipBgColorString = "#313131";
            }
            else
            {
                HoverColorString = CustomColor.COLOR_THEME.ToString();
                SelectedColorString = CustomColor.COLOR_SECONDARY.ToString();
                BorderColorString = "#E0E0E0";
                TooltipBgColorString = "#F0F0F0";
            }

            SmallIcon = Visibility.Hidden;

            if (theme == ThemeColorIndex.Light) LinkImage = new BitmapImage(Theme.GetResourceImageUri("common/memorylight.png")); else LinkImage = new BitmapImage(Theme.GetResourceImageUri("common/memorydark.png"));
        }

        /// <summary>
        /// Walks the manifest resource names in the order the assembly returns them. The first name
        /// containing "DefaultProfile.xml" that yields a non-null stream is decoded as a
        /// ProfileBase and copied into this instance. If no resource matches, nothing changes.
        /// </summary>
        protected void GetDefaultParam(Assembly assm)
        {
            // The test is a case-sensitive substring match, so a resource prefixed with a
            // namespace path still matches.
            foreach (string resName in assm.GetManifestResourceNames())
            {
                if (resName.Contains($"DefaultProfile.xml"))
                {
                    System.IO.Stream fileStream = assm.GetManifestResourceStream(resName);
                    if (fileStream != null)
                    {
                        Copy(XmlHelper.DecodeXmlFromResource<ProfileBase>(fileStream));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Empty base hooks. Derived profiles override them; the base class never calls them
        /// itself.
        /// </summary>
        public virtual void SetDefaultParam()
        { }

        public virtual ProfileKeyButtonParam GetDefaultKeyButtonParam(int Id, bool fnLayer)
        { return new ProfileKeyButtonParam(); }

        /// <summary>
        /// Copies identity, mode and response time, then the button and LED lists. DpiParam is not
        /// copied; use CopyDpiParam for that. KeyResponseTime is assigned again inside
        /// CopyKeyButtonParam with the same value.
        /// </summary>
        public virtual void Copy(ProfileBase profile)
        {
            ID = profile.ID;
            ProfileId = profile.ProfileId;
            Name = profile.Name;
            IsMacMode = profile.IsMacMode;
            KeyResponseTime = profile.KeyResponseTime;
            CopyKeyButtonParam(profile);
            CopyLedParam(profile);
        }

        /// <summary>
        /// Copies only the function data (buttons and LEDs) and keeps this profile's ID, slot, name
        /// and mode.
        /// </summary>
        public virtual void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
            CopyLedParam(profile);
        }

        public virtual void SetWinMacStatus()
        { }

        /// <summary>
        /// A null source is ignored. Key buttons are copied only when both profiles report the same
        /// DevType; KeyResponseTime is copied either way. With an empty local list, both lists are
        /// replaced by clones of the source. Otherwise the entries are merged by KeyId.
        /// </summary>
        public void CopyKeyButtonParam(ProfileBase profile)
        {
            if (profile != null)
            {
                KeyResponseTime = profile.KeyResponseTime;
                if (DevType == profile.DevType)
                {
                    // The emptiness test looks only at ButtonsParam. When it is empty,
                    // FnButtonsParam is replaced as well, even if it already held entries.
                    if (ButtonsParam.Count == 0)
                    {
                        ButtonsParam = profile.ButtonsParam.Clone<List<ProfileKeyButtonParam>>();
                        FnButtonsParam = profile.FnButtonsParam.Clone<List<ProfileKeyButtonParam>>();
                    }
                    else
                    {
                        // Merge by KeyId: each local entry takes values from the first source
                        // entry with the same KeyId. Local entries without a match stay unchanged,
                        // and source-only keys are not added. Example: local keys {1,2} and source
                        // keys {2,3} update key 2 only.
                        foreach (ProfileKeyButtonParam param in ButtonsParam)
                        {
                            foreach (ProfileKeyButtonParam param2 in profile.ButtonsParam)
                            {
                                if (param.KeyId == param2.KeyId)
                                {
                                    param.Copy(param2);
                                    break;
                                }
                            }
                        }
                        foreach (ProfileKeyButtonParam param in FnButtonsParam)
                        {
                            foreach (ProfileKeyButtonParam param2 in profile.FnButtonsParam)
                            {
                                if (param.KeyId == param2.KeyId)
                                {
                                    param.Copy(param2);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CopyKeyButtonParam, this ignores DevType and always rebuilds both lists. Each
        /// entry goes through the copy constructor, so the two profiles share no entries or Data
        /// arrays.
        /// </summary>
        public void CloneKeyButtonParam(ProfileBase profile)
        {
            if (profile != null)
            {
                ButtonsParam.Clear();
                foreach (ProfileKeyButtonParam param in profile.ButtonsParam)
                {
                    ButtonsParam.Add(new ProfileKeyButtonParam(param));
                }
                FnButtonsParam.Clear();
                foreach (ProfileKeyButtonParam param in profile.FnButtonsParam)
                {
                    FnButtonsParam.Add(new ProfileKeyButtonParam(param));
                }
                KeyResponseTime = profile.KeyResponseTime;
            }
        }

        /// <summary>
        /// Replaces the whole LED list with per-entry copies. There is no null check, so profile
        /// must be non-null. ProfileLedParam.Copy does not carry ID or ControlCode, so the new
        /// entries keep their default values for those fields.
        /// </summary>
        public void CopyLedParam(ProfileBase profile)
        {
            LedParams.Clear();
            foreach (ProfileLedParam param in profile.LedParams)
            {
                LedParams.Add(new ProfileLedParam(param));
            }
        }

        /// <summary>
        /// Copies in place into the existing DpiParam object instead of replacing the reference.
        /// </summary>
        public void CopyDpiParam(ProfileBase profile)
        {
            DpiParam.Copy(profile.DpiParam);
        }

        /// <summary>
        /// Base hook that always reports a mismatch; derived profiles supply the real comparison.
        /// </summary>
        public virtual bool CompareProfileParam(ProfileBase profile)
        {
            return false;
        }

        /// <summary>
        /// Looks up the local entry by each source entry's ID, so every source ID must be a valid
        /// index into this LedParams list. An empty source list returns false, because status
        /// starts false. Only the fields that ProfileLedParam.Compare checks count.
        /// </summary>
        public bool CompareLedParam(ProfileBase profile)
        {
            bool status = false;
            foreach (ProfileLedParam param1 in profile.LedParams)
            {
                status = param1.Compare(LedParams[param1.ID]);
                if (!status)
                    break;
            }
            return status;
        }

        /// <summary>
        /// Pairs entries by position, not by KeyId, in the source's order. The source lists must
        /// not be longer than the local ones, or the indexer throws. Extra local entries are
        /// ignored. Empty source lists return true. KeyResponseTime is not read.
        /// </summary>
        public bool CompareKeyButtonParam(ProfileBase profile)
        {
            bool status = true;
			int counter = 0;
            foreach (ProfileKeyButtonParam param1 in profile.ButtonsParam)
            {
				if (!param1.Compare(ButtonsParam[counter]))
                {
                    status = false;
					break;
                }
				counter++;
            }
            if (status)
            {
                counter = 0;
                foreach (ProfileKeyButtonParam param2 in profile.FnButtonsParam)
                {
					if (!param2.Compare(FnButtonsParam[counter]))
                    {
                        status = false;
						break;
                    }
					counter++;
                }
            }
            return status;
        }

        /// <summary>
        /// Same positional comparison as CompareKeyButtonParam. Neither method reads
        /// KeyResponseTime, so the two return the same result.
        /// </summary>
        public bool CompareKeyButtonParamWithoutResponseTime(ProfileBase profile)
        {
            bool status = true;
			int counter = 0;
            foreach (ProfileKeyButtonParam param1 in profile.ButtonsParam)
            {
				if (!param1.Compare(ButtonsParam[counter]))
                {
                    status = false;
					break;
                }
				counter++;
            }
            if (status)
            {
                counter = 0;
                foreach (ProfileKeyButtonParam param2 in profile.FnButtonsParam)
                {
					if (!param2.Compare(FnButtonsParam[counter]))
                    {
                        status = false;
						break;
                    }
					counter++;
                }
            }
            return status;
        }

        /// <summary>
        /// Always builds an exact ProfileBase, even when called on a derived profile. It copies the
        /// scalar fields, then rebuilds the button, DPI and LED data through the copy helpers.
        /// Later changes to the result's lists do not affect this profile.
        /// </summary>
        public ProfileBase Standardization()
        {
            ProfileBase profile = new ProfileBase()
            {
                FwType = FwType,
                DevType = DevType,
                ID = ID,
                ProfileId = ProfileId,
                Name = Name,
                IsMacMode = IsMacMode,
                KeyResponseTime = KeyResponseTime
            }; ;
            // CloneKeyButtonParam is used here instead of CopyKeyButtonParam. The fresh profile's
            // empty lists and its DevType would otherwise change which branch runs.
            profile.CloneKeyButtonParam(this);
            profile.CopyDpiParam(this);
            profile.CopyLedParam(this);
            return profile;
        }
    }

    /// <summary>
    /// One key's assignment: a key id, a function id and a fixed 5-byte payload, plus descriptive
    /// text.
    /// </summary>
    [Serializable]
    public class ProfileKeyButtonParam
    {
        int _keyId;
        byte _functionId;
        /// <summary>
        /// Always 5 bytes. Every copy path moves exactly 5 bytes, so a source array shorter than 5
        /// makes Buffer.BlockCopy throw.
        /// </summary>
        public byte[] Data = new byte[5];
        string _context;
        string _name;

        public ProfileKeyButtonParam()
        {
        }

        public ProfileKeyButtonParam(ProfileKeyButtonParam param)
        {
            Copy(param);
        }

        public ProfileKeyButtonParam(int keyId, byte functionId, byte[] data)
        {
            KeyId = keyId;
            Buffer.BlockCopy(data, 0, Data, 0, 5);
            FunctionId = functionId;
        }

        public int KeyId
        {
            get { return this._keyId; }
            set { this._keyId = value; }
        }

        public byte FunctionId
        {
            get { return this._functionId; }
            set { this._functionId = value; }
        }

        public string Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// string.Format("{0}", ...) turns a null Context or Name into an empty string, so copies
        /// never hold null text. Data is copied into this instance's own array rather than shared.
        /// </summary>
        public void Copy(ProfileKeyButtonParam param)
        {
            this.KeyId = param.KeyId;
            this.FunctionId = param.FunctionId;
            this.Context = string.Format("{0}", param.Context);
            this.Name = string.Format("{0}", param.Name);
            CopyParam(param.Data);
        }

        public void CopyParam(byte[] data)
        {
            Buffer.BlockCopy(data, 0, this.Data, 0, 5);
        }

        /// <summary>
        /// Two entries are equal when the function id, key id and all 5 payload bytes match.
        /// Context and Name are ignored.
        /// </summary>
        public bool Compare(ProfileKeyButtonParam param)
        {
            bool status = false;
            if (this.FunctionId == param.FunctionId && this.KeyId == param.KeyId)
            {
                status = this.Data.SequenceEqual(param.Data);
                return status;
            }

            return status;
        }

        public bool CompareParam(byte[] data)
        {
            return this.Data.SequenceEqual(data);
        }

        /// <summary>
        /// KeyId is narrowed to a byte, so ids above 255 wrap; for example, 300 becomes 44.
        /// unit.Data must hold at least 5 bytes for the copy.
        /// </summary>
        public KeyButtonUnit ToKeyButtonParam()
        {
            KeyButtonUnit unit = new KeyButtonUnit();
            unit.KeyId = (byte)KeyId;
            unit.FunctionId = FunctionId;
            Buffer.BlockCopy(Data, 0, unit.Data, 0, 5);
            return unit;
        }

        public KeyButtonParamBase ToKeyButtonParamBase(int id, DeviceBase device)
        {
            return new KeyButtonParamBase(id, KeyId, _functionId, Data, device, false, false);
        }
    }

    /// <summary>
    /// Settings for one LED region. ID is XmlIgnore, so it is not stored and reads back as 0 after
    /// deserialization unless set afterwards.
    /// </summary>
    [Serializable]
    public class ProfileLedParam
    {
        [XmlIgnore]
        public int ID;
        public byte RegionId;
        public byte ActiveEffect;
        public byte Flag;

        public byte Speed;

        public byte Brightness;

        public byte AvsMode;

        public bool IsAvsBgSynced;

        public byte ControlCode;
        public byte SleepTime;
        public byte SleepOn;
        public byte LedOn;

        public bool IsRandomColor;
        public List<byte> ColorList = new List<byte>();
        public List<byte> CustomColorList = new List<byte>();
        public HyLedParam HyLed = new HyLedParam();

        public ProfileLedParam()
        {
        }

        public ProfileLedParam(ProfileLedParam param)
        {
            Copy(param);
        }

        /// <summary>
        /// Derived only from ColorList being empty. It is independent of the stored IsRandomColor
        /// flag, and the two can disagree.
        /// </summary>
        [XmlIgnore]
        public bool IsRandom
        {
            get
            {
                return this.ColorList.Count == 0;
            }
        }

        /// <summary>
        /// Equality covers colours, effect, flag, speed, AVS mode, random and sync flags, and
        /// HyLed. Brightness, RegionId, ControlCode and the sleep and LED-on bytes are not
        /// compared.
        /// </summary>
        public bool Compare(ProfileLedParam param)
        {
            return this.ColorList.SequenceEqual(param.ColorList)
                    && this.CustomColorList.SequenceEqual(param.CustomColorList)
                    && this.ActiveEffect == param.ActiveEffect
                    && this.Flag == param.Flag
                    && this.Speed == param.Speed
                    && this.AvsMode == param.AvsMode
                    && this.IsRandomColor == param.IsRandomColor
                    && this.IsAvsBgSynced == param.IsAvsBgSynced
                    && this.HyLed.Compare(param.HyLed);
        }

        /// <summary>
        /// Copies every field except ID and ControlCode. Colour lists are rebuilt as new lists, so
        /// later changes to the source lists do not leak in.
        /// </summary>
        public void Copy(ProfileLedParam param)
        {
            RegionId = param.RegionId;
            ActiveEffect = param.ActiveEffect;
            Flag = param.Flag;
            Speed = param.Speed;
            Brightness = param.Brightness;
            AvsMode = param.AvsMode;
            IsAvsBgSynced = param.IsAvsBgSynced;
            SleepTime = param.SleepTime;
            SleepOn = param.SleepOn;
            LedOn = param.LedOn;
            this.HyLed.Copy(param.HyLed);
            this.IsRandomColor = param.IsRandomColor;
            CopyColorList(param.ColorList);
            CopyCustomColorList(param.CustomColorList);
        }

        public void CopyColorList(List<byte> colorList)
        {
            ColorList = new List<byte>(colorList);
        }
        public void CopyCustomColorList(List<byte> colorList)
        {
            CustomColorList = new List<byte>(colorList);
        }
    }

    /// <summary>
    /// Notifying record for a profile's list id, slot and name.
    /// </summary>
    [Serializable]
    public class ProfileInfomation : NotificationBase
    {
        byte _profileId;
        string _name;
        int _id;

        public ProfileInfomation(int id, byte profileid, string name)
        {
            ID = id;
            ProfileId = profileid;
            Name = name;
        }

        public byte ProfileId
        {
            get { return this._profileId; }
            set { SetValue(ref this._profileId, value); }
        }

        public string Name
        {
            get { return this._name; }
            set { SetValue(ref this._name, value); }
        }

        public int ID
        {
            get { return this._id; }
            set { SetValue(ref this._id, value); }
        }
    }

    /// <summary>
    /// One path record, which can also load a list of such records from embedded XML through its
    /// assembly constructors.
    /// </summary>
    [Serializable]
    public class SavePathParam : NotificationBase
    {
        int _pathType;
        int _saveIndex;
        int _keyIdIndex;
        string _pathData;

        /// <summary>
        /// NonSerialized. The parameterless and field constructors leave it as an empty list.
        /// </summary>
        [NonSerialized]
        public List<SavePathParam> LedPathParams = new List<SavePathParam>();

        public SavePathParam(Assembly assembly)
        {
            LedPathParams = GetLedPathParam(assembly);
        }

        public SavePathParam(Assembly assembly, string fileName)
        {
            LedPathParams = GetLedPathParam(assembly, fileName);
        }

        /// <summary>
        /// Parameterless constructor, which the XML decoding of record lists relies on to create
        /// entries.
        /// </summary>
        public SavePathParam()
        {
        }

        public SavePathParam(int pathType, int saveIndex, int keyIdIndex, string pathData)
        {
            PathType = pathType;
            SaveIndex = saveIndex;
            KeyIdIndex = keyIdIndex;
            PathData = pathData;
        }

        public int PathType
        {
            get { return this._pathType; }
            set { this._pathType = value; }
        }

        public int SaveIndex
        {
            get { return this._saveIndex; }
            set { this._saveIndex = value; }
        }

        public int KeyIdIndex
        {
            get { return this._keyIdIndex; }
            set { this._keyIdIndex = value; }
        }

        public string PathData
        {
            get { return this._pathData; }
            set { this._pathData = value; }
        }

        /// <summary>
        /// Returns the list from the first resource whose name contains "LightDataProfile.xml" and
        /// opens a non-null stream. If none matches, it returns an empty list.
        /// </summary>
        protected List<SavePathParam> GetLedPathParam(Assembly assm)
        {
            List<SavePathParam> param = new List<SavePathParam>();

            foreach (string resName in assm.GetManifestResourceNames())
            {
                if (resName.Contains($"LightDataProfile.xml"))
                {
                    System.IO.Stream fileStream = assm.GetManifestResourceStream(resName);
                    if (fileStream != null)
                    {
                        param = XmlHelper.DecodeXmlFromResource<List<SavePathParam>>(fileStream);
                        break;
                    }
                }
            }
            return param;
        }

        /// <summary>
        /// Same search with a caller-supplied substring. A short name can match an unintended
        /// resource, and only the first hit in resource order is used.
        /// </summary>
        protected List<SavePathParam> GetLedPathParam(Assembly assm, string fileName)
        {
            List<SavePathParam> param = new List<SavePathParam>();

            foreach (string resName in assm.GetManifestResourceNames())
            {
                if (resName.Contains(fileName))
                {
                    System.IO.Stream fileStream = assm.GetManifestResourceStream(resName);
                    if (fileStream != null)
                    {
                        param = XmlHelper.DecodeXmlFromResource<List<SavePathParam>>(fileStream);
                        break;
                    }
                }
            }
            return param;
        }

        /// <summary>
        /// The outer loop runs over resources and the inner loop over file names. The break leaves
        /// only the inner loop, so each resource adds at most one list, and the result follows
        /// resource order, not fileNames order. Example: for fileNames {"A.xml","B.xml"} and
        /// resources ordered B then A, the result is [B-list, A-list]. Non-matching names add
        /// nothing.
        /// </summary>
        protected List<List<SavePathParam>> GetLedPathParam(Assembly assm, string[] fileNames)
        {
            List<List<SavePathParam>> param = new List<List<SavePathParam>>();
            foreach (string resName in assm.GetManifestResourceNames())
            {
                foreach (string fileName in fileNames)
                {
                    if (resName.Contains(fileName))
                    {
                        System.IO.Stream fileStream = assm.GetManifestResourceStream(resName);
                        if (fileStream != null)
                        {
                            List<SavePathParam> paramList = XmlHelper.DecodeXmlFromResource<List<SavePathParam>>(fileStream);
                            param.Add(paramList);
                            break;
                        }
                    }
                }
            }
            return param;
        }
    }

    /// <summary>
    /// Notifying record pairing a list id and display name with an LED effect index.
    /// </summary>
    public class LedAsvEffect : NotificationBase
    {
        int _id;
        string _name;
        LedEffectIndex _effect;

        public LedAsvEffect()
        {
        }

        public LedAsvEffect(int id, LedEffectIndex effectId, string name)
        {
            ID = id;
            EffectId = effectId;
            Name = name;
        }

        public int ID
        {
            get { return this._id; }
            set { SetValue(ref this._id, value); }
        }

        public string Name
        {
            get { return this._name; }
            set { SetValue(ref this._name, value); }
        }

        public LedEffectIndex EffectId
        {
            get { return this._effect; }
            set { SetValue(ref this._effect, value); }
        }        
    }
}
