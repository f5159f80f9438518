/*
 * Looks up localized UI text for the WPF application. SetLanguage finds the Generic.xaml
 * dictionary merged into the application resources, swaps the XAML in its first merged slot for
 * the chosen language, and keeps that slot in s_resourceDictionary. The GetText overloads then
 * search that captured dictionary for the entry named "LangKey." plus a LangKey member name. All
 * state is static and shared across the process: the current LanguageIndex, the captured
 * dictionary and the list of supported languages. SetLanguage must have run and found the Generic
 * dictionary before GetText returns anything other than an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace LangLibrary
{
    /// <summary>
    /// Holds no instance state; every member reads or writes the static fields, so a language
    /// change made anywhere is seen by every later caller of GetText.
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Current language. It starts as the default LanguageIndex, CN (0), and SetLanguage
        /// compares against it. Because it is a public field, code can also assign it directly,
        /// which changes that comparison and the space joining in GetText(params LangKey[]) without
        /// loading any dictionary.
        /// </summary>
        public static LanguageIndex s_langId;

        /// <summary>
        /// Dictionary that the GetText overloads search. It stays null until SetLanguage finds the
        /// Generic dictionary with at least one merged dictionary, and while it is null each
        /// GetText returns an empty string.
        /// </summary>
        private static ResourceDictionary s_resourceDictionary = null;

        /// <summary>
        /// Returns the list object itself, so changes a caller makes to it are seen by later
        /// readers; SetSupportLanguages replaces it with a new list rather than editing this one.
        /// </summary>
        public static List<LanguageIndex> AllLanguages
        {
            get { return s_allLanguages; }
        }

        /// <summary>
        /// Read-only view of s_langId, so it also reflects direct writes to the public field.
        /// </summary>
        public static LanguageIndex LangId
        {
            get { return s_langId; }
        }

        /// <summary>
        /// Display name of a language from s_LangNameKey. The Dictionary indexer throws
        /// KeyNotFoundException for a value without an entry, such as NONE or any byte that is not
        /// a declared member.
        /// </summary>
        public static string LanguageName( LanguageIndex langId )
        {
            return s_LangNameKey[langId];
        }

        /// <summary>
        /// Replaces the supported list with a new list copied from the arguments, keeping their
        /// order and any duplicates. Calling it with no arguments leaves an empty list, and a null
        /// array makes the List constructor throw ArgumentNullException. It does not touch s_langId
        /// or the loaded dictionary.
        /// </summary>
        public static void SetSupportLanguages( params LanguageIndex[] args )
        {
            s_allLanguages = new List<LanguageIndex>( args );
        }

        /// <summary>
        /// Switches the application's text to langId and needs a running WPF Application, since it
        /// reads Application.Current.Resources. When no Generic dictionary is found, or it has no
        /// merged dictionaries, the call does nothing: s_langId and s_resourceDictionary keep their
        /// old values.
        /// </summary>
        public static void SetLanguage( LanguageIndex langId )
        {
            // Searches only the application's top-level merged dictionaries, matching
            // Source.OriginalString by exact, case-sensitive equality with GENERIC_URI; a Generic
            // dictionary nested deeper, or merged under different URI text, is not found.
            var languageDict = Application.Current.Resources.MergedDictionaries.FirstOrDefault( d => d.Source.OriginalString.Equals( GENERIC_URI ) );

            // The first merged dictionary inside Generic.xaml is the slot that holds the language
            // strings; without it there is nothing to swap or capture.
            if ( languageDict != null && languageDict.MergedDictionaries.Count > 0 )
            {
                // Only reloads when the language actually changes. Because s_langId starts as CN,
                // a first call with CN skips the reload and only captures whatever the slot
                // already holds.
                if ( s_langId != langId )
                {
                    // Set before the path is built, because the format below reads s_langId rather
                    // than the parameter.
                    s_langId = langId;

                    string pathSource = string.Format( "pack://application:,,,/LangLib;Component/Themes/{0}.xaml", s_langId );

                    // Assigning Source makes WPF load that XAML into the slot, replacing the
                    // previous language's entries in place, so the Generic dictionary keeps its
                    // position among the application resources.
                    languageDict.MergedDictionaries[0].Source = new System.Uri( pathSource );
                }

                // Captured on every call that found the slot, whether the language changed or not,
                // so the first SetLanguage call enables GetText even when no reload happened.
                s_resourceDictionary = languageDict.MergedDictionaries[0];
            }
        }

        /// <summary>
        /// Returns the text for one key. GetKeyString builds the resource key, e.g. LangKey.OK
        /// becomes "LangKey.OK", and the entries are scanned in order for the first whose key's
        /// ToString() equals it, an ordinal, case-sensitive comparison. Returns an empty string
        /// before SetLanguage has captured a dictionary.
        /// </summary>
        public static string GetText( LangKey keyId )
        {
            string textValue = string.Empty;

            if ( s_resourceDictionary != null )
            {
                string key = GetKeyString( keyId );

                // DictionaryEntry is a struct, so when nothing matches FirstOrDefault yields a
                // default entry whose Value is null; the null test below therefore covers a
                // missing key as well as an entry stored with a null value.
                var result = s_resourceDictionary.Cast<System.Collections.DictionaryEntry>().FirstOrDefault( r => r.Key.ToString() == key );

                if ( result.Value != null )
                {
                    textValue = result.Value.ToString();
                }
                else
                {
                    // A lookup miss gives the literal "keyError", which keeps it distinct from the
                    // empty string returned before any language is loaded.
                    textValue = "keyError";
                }
            }

            return textValue;
        }

        /// <summary>
        /// Same lookup as GetText(LangKey), but wraps the found text between prefix and suffix:
        /// with prefix "(" and suffix ")" a value of Save gives "(Save)". A null prefix or suffix
        /// is formatted as nothing. On a miss the result is "keyError" with no prefix or suffix,
        /// and before SetLanguage it is an empty string.
        /// </summary>
        public static string GetText( LangKey keyId, string prefix, string suffix )
        {
            string textValue = string.Empty;

            if ( s_resourceDictionary != null )
            {
                string key = GetKeyString( keyId );

                var result = s_resourceDictionary.Cast<System.Collections.DictionaryEntry>().FirstOrDefault( r => r.Key.ToString() == key );

                if ( result.Value != null )
                {
                    textValue = result.Value.ToString();

                    textValue = string.Format( "{0}{1}{2}", prefix, textValue, suffix );
                }
                else
                {
                    textValue = "keyError";
                }
            }

            return textValue;
        }

        /// <summary>
        /// Joins the texts of several keys in argument order. In English the parts are separated by
        /// single spaces, in every other language they are concatenated directly: with values A and
        /// B, EN gives "A B" and JP gives "AB". Keys that are not found are skipped without a
        /// marker, so no matches, or no keys, give an empty string. A call with exactly one key
        /// binds to GetText(LangKey) instead, which returns "keyError" on a miss.
        /// </summary>
        public static string GetText( params LangKey[] args )
        {
            string textValue = string.Empty;

            if ( s_resourceDictionary != null )
            {
                // The entry sequence is enumerated again for each key, so the cost grows with the
                // number of keys times the dictionary size.
                var items = s_resourceDictionary.Cast<System.Collections.DictionaryEntry>();

                foreach ( var keyId in args )
                {
                    string key = GetKeyString( keyId );

                    var result = items.FirstOrDefault( r => r.Key.ToString() == key );

                    if ( result.Value != null )
                    {
                        // The separator follows s_langId, not the dictionary contents, so it also
                        // follows direct writes to the public field.
                        if ( s_langId == LanguageIndex.EN )
                        {
                            // No space goes before the first part. Because this tests the length
                            // rather than a count of parts, a found empty value leaves the next
                            // part without a leading space.
                            if ( textValue.Length == 0 )
                            {
                                textValue = result.Value.ToString();
                            }
                            else
                            {
                                textValue = textValue + " " + result.Value.ToString();
                            }
                        }
                        else
                        {
                            textValue += result.Value.ToString();
                        }
                    }
                }
            }

            return textValue;
        }

        /// <summary>
        /// Maps a member to its resource key by name: LangKey.Save gives "LangKey.Save". A value
        /// that is not a declared member formats as its number, so (LangKey)(-2) gives
        /// "LangKey.-2".
        /// </summary>
        public static string GetKeyString( LangKey key )
        {
            return string.Format( "LangKey.{0}", key.ToString() );
        }

        /// <summary>
        /// String form of the same mapping. The text is used as given, with no check that it names
        /// a LangKey member, so "Save" and "save" give different keys.
        /// </summary>
        public static string GetKeyString( string key )
        {
            return string.Format( "LangKey.{0}", key );
        }

        /// <summary>
        /// Display names for the languages, read only through LanguageName; NONE has no entry.
        /// </summary>
        private static Dictionary<LanguageIndex, string> s_LangNameKey = new Dictionary<LanguageIndex, string>()
        {
            { LanguageIndex.CN, "中文(简体)" },
            { LanguageIndex.EN, "English" },
            { LanguageIndex.KR, "한국어" },
            { LanguageIndex.JP, "日本語" },
            { LanguageIndex.TW, "中文繁体" }
        };

        /// <summary>
        /// Default supported languages, in this order. TW has a display name above but is absent
        /// from this list until SetSupportLanguages includes it.
        /// </summary>
        private static List<LanguageIndex> s_allLanguages = new List<LanguageIndex>() { LanguageIndex.CN, LanguageIndex.EN, LanguageIndex.JP, LanguageIndex.KR };

        /// <summary>
        /// Pack URI that identifies the Generic dictionary in SetLanguage. The comparison is exact,
        /// so the application must merge the dictionary using this same text.
        /// </summary>
        static readonly string GENERIC_URI = "pack://application:,,,/LangLib;Component/Themes/Generic.xaml";
    }

    /// <summary>
    /// Text keys. GetKeyString uses a member's name, so each member must match an entry called
    /// LangKey.&lt;name&gt; in the language XAML files, and renaming a member breaks its lookup.
    /// Numeric values come from declaration order.
    /// </summary>
    public enum LangKey
    {
        /// <summary>
        /// Explicit -1 places it below every other member; its name still forms a lookup key,
        /// LangKey.Null.
        /// </summary>
        Null = -1,

        /// <summary>
        /// First implicit value: OK is 0 and each following member is one more than the one before
        /// it, so Cancel is 1.
        /// </summary>
        OK,
        Cancel,
        Delete,
        Add,
        Save,
        Saving,
        Rename,
        Reset,
        Reseting,
        ON,
        OFF,
        Mode,

        High,
        Middle,
        Low,

        Slow,
        Normal,
        Fast,

        Brightness,
        Speed,
        Direction,

        Forward,
        Reverse,

        New,
        Edit,
        Undo,
        Redo,
        Browse,
        Preview,
        Size,
        Font,
        Select,
        Selected,
        SelectAll,

        IGotIt,
        NotReminding,
        Delay,

        Begin,
        Finished,
        Retry,

        Parameter,
        Parameters,

        Red,
        Green,
        Yellow,
        Blue,
        Purple,
        Aqua,
        Black,
        White,
        Gray,

        MS,
        Millisecond,

        Insert,
        Load,
        Loading,
        Reload,
        Import,
        Export,
        Successed,
        Failed,

        Mouse,
        Keyboard,

        Copy,
        Restore,

        Value,
        Language,
        Software,
        Setting,
        Settings,
        General,
        ResetUpdate,
        Lanuch,
        About,
        AboutUs,
        Home,
        Function,
        KeyTravel,
        KeyBinding,
        Dpi,
        Led,
        Lcd,
        Energy,
        Macro,
        Profile,
        Text,

        Calibration,
        Advance,

        Others,
        Other,

        HomePage,
        KeyFunctionSetting,
        KeyTravelSetting,
        KeyBindingSetting,
        DpiSetting,
        LedSetting,
        LcdSetting,
        MacroManager,
        TextTemplateManager,
        SensorCalibration,
        AdvanceSetting,
        Minimize,
        Maximize,
        Close,
        Exit,

        DriverProgram,
        MinimizeToTray,
        NoDevice,
        DeviceChanged,
        BatteryWarning,
        PowerManage,
        KeyPressedContinuously,
        RunMacro,
        SwithProfileTo,
        SwitchTo,
        BluetoothPairing,
        WirelessPairing,
        NoFunction,
        SwitchProgramWindow,
        FactoryReset,
        WinMacSwitch,
        ShowBatteryLevel,
        Dial,
        DialRotation,
        DialButton,
        LightingSpeedSwitching,
        LightingSpeedUp,
        LightingSpeedDown,
        LockWin,
        UnlockWin,
        Receiver,
        NewVersion,
        SleepTime,
        ConnectionWired,
        ConnectionWireless,
        ConnectionBluetooth,
        NearLink,
        ConnectionNearLink,
        Default,
        Custom,
        ShowButtonFunction,
        ShowGestureFunction,

        StandardMode,
        FnMode,
        FnTip,

        Assignment,
        Profiles,
        KeyIsNotEditable,

        SensorFnMode,
        SensorLineMode,
        WheelVHMode,
        WheelVMode,
        WheelHMode,
        GestureMode,

        UnknowFunction,
        FunctionUnstoreTip,

        ButtonSetting,
        KeySetting,
        AllButtons,
        AllKeys,
        CustomButtons,
        CustomKeys,


        KeyboardFunction,
        MouseFunction,
        SwitchLighting,
        SwitchProfile,
        Multimedia,
        WindowsShortcut,


        Disable,
        FnButton,
        FnExternButton,
        DigitizerTouch,

        KeysRecording,
        LettersNumbers,
        NumberKeyPad,
        ControlKey,
        AssistanceKey,
        Symbol,

        VolumeUp,
        VolumeDown,
        Mute,
        MicVolumeUp,
        MicVolumeDown,
        MicMute,
        PlayPause,
        Stop,
        PreviousTrack,
        NextTrack,

        ScreenBrightnessUp,
        ScreenBrightnessDown,

        ProfileSwitchMode,
        NextProfile,
        PreviousProfile,
        NextProfileLoop,
        PreviousProfileLoop,
        DesignatedProfile,
        DesignatedProfileTip,
        ProfileAlreadyDelete,

        DpiSwitchMode,

        Sniper,
        DpiStageCycleUp,
        DpiStageCycleDown,
        DpiStageUp,
        DpiStageDown,
        DpiClutch,
        DpiSettings,
        Sensitivity,
        ToppingOrCancel,

        BottomButton,
        Bottom,
        VirtualCursorLeft,
        VirtualCursorRight,
        VirtualCursorUp,
        VirtualCursorDown,
        DesignatedProfileDosNotExsit,

        MouseClickContinuously,
        VerticalScrollWheel,
        HorizontalScrollWheel,
        ScrollContinuously,
        CursorMoveContinuously,
        CursorMoveUpContinuously,
        CursorMoveDownContinuously,
        CursorMoveLeftContinuously,
        CursorMoveRightContinuously,
        CursorLineMode,//虚拟鼠标的 光标运行轨道 模式-直线
        CursorGestureMode,//虚拟鼠标的 光标运行轨道 模式-手势
        CursorWheelMode,//虚拟鼠标的 光标运行轨道 模式-摇轮

        ReportRateChange,

        Backlight,//背光
        Sidelight,//侧光

        NextLightEffect,
        PreviousLightEffect,
        LightEffectSwitch,
        LightEffectLoopUp,
        LightEffectLoopDown,
        LightEffectLoop,

        LightColorSwitch,
        LightColorUp,
        LightColorDown,
        LightColorLoopUp,
        LightColorLoopDown,
        LightColorLoop,

        BrightnessAdjust,
        BrightUp,
        BrightDown,
        BrightCycleUp,
        BrightCycleDown,
        BrightCycleChange,

        LightsAllOn,
        LightsAllOff,
        LightsAllWhite,


        LeftButtonClick,
        RightButtonClick,
        MiddleButtonClick,
        ForwardButtonClick,
        BackwardButtonClick,
        DoubleClick,
        ScrollUp,
        ScrollDown,
        ScrollLeft,
        ScrollRight,
        CursorMoveUp,
        CursorMoveDown,
        CursorMoveLeft,
        CursorMoveRight,

        SuperRepeat,
        RepeatSpeed,
        RepeatTip,

        SnapShot,
        Options,
        PlaybackTime,
        PlayWhilePressed,
        TogglePlay,
        StepPlay,

        TextFunction,
        Diameter,
        Opacity,
        LongPressed,
        SwitchByPressed,

        EditOperation,
        AdvanceOffice,
        WindowOperation,
        SystemManage,
        SystemAssist,
        VirtualDesktop,

        Cut,
        Paste,
        Print,
        Search,
        ScreenProjection,
        ZoomIn,
        ZoomOut,
        WindowsScreenshot,
        VoiceInput,

        WWW,
        MyComputer,
        WindowsExplorer,
        Run,
        ShowDesktop,
        TemporaryDesktop,
        MultitaskWindowSwitch,
        CloseWindow,
        LockPC,
        TaskManager,
        SystemSleep,
        QuickToolbar,
        OnScreenKeyboard,
        Magnifier,
        GammingToolbar,
        Focusing,

        CreateVirtualDesktop,
        VirtualDesktopViewLeft,
        VirtualDesktopViewRight,
        CloseVirtualDesktop,
        BrowseVirtualDesktop,

        CloseOpenMonitor,
        TimingShutdown,

        Email,
        Calculator,
        LanchProgram,
        OpenWebsite,
        OpenFolder,
        SelectProgram,
        ProgramName,
        ProgramPath,

        OnBoardProfile,
        LinkAPP,
        UnLink,
        ToOnBoard,
        NoOnBoard,
        InputProfileName,
        ExportSucceed,
        ReplaceProfileConfirm,
        NewProfile,
        DeleteProfileConfirm,
        NewCopy,
        NoProfileToDelete,

        SingleTrigger,
        GlobalTrigger,
        QuickTrigger,
        QuickTriggerAnnotate,

        BasicCharacter,
        ExtendCharacter,
        SpecialCharacter,
        DksTriggerPointTip,
        AnyKeyBindingTip,
        SetTriggerStroke,
        TriggerExplain,
        NotIncluded,

        SetSingleKeyStroke,
        QuickExplain,
        SensitivityExplain,
        PressButtonStroke,
        ReleaseButtonStroke,
        ResetStroke,

        SetSingleKeyQucikTrigger,
        CompetitiveMode,
        CompetitiveModeExplain,
        CompetitiveModeTips,
        SingleTriggerExplain,
        ResetAllKeyGlobal,
        SetQuickTrigger,
        QuickTriggerExplain,

        CancelAll,

        DKS,
        DksTip,
        MT,
        MtTip,
        TGL,
        TglTip,
        MPT,
        MptTip,
        END,
        EndTip,

        MacroInstruction,
        MacroTip,
        AdvanceKey,
        AdvanceKeyTip,
        Pressed,
        Click,
        MacroSelectTip,

        CurrentBindingItem,
        FnLayer,
        KeyBindingTest,
        KeyBindingDelete,
        KeyBindingDeleteTip,
        KeyBindingClear,
        KeyBindingClearTip,
        DeleteConfirm,
        ClearConfirm,

        Keyboard_WorkMode,
        AdjustableTravelMode,
        StandardModeTips,
        AdjustableTravelModeTips,

        AdjustableTravel,
        TravelModeTips,
        TravelTips,
        KeyTravelValue,
        PressTravel,
        ReleaseTravel,

        LightingDiretionSwitching,
        GotoKeyBinding,
        GameRecommend,
        WLDLGame,
        CSGOGame,
        APEXGame,
        RAINBOWGame,
        RTSensitivity,

        KeyAShutdown,
        KeyDShutdown,
        KeyWShutdown,
        KeySShutdown,

        PresetsFunc,

        BasicVersion,
        AdvancedVersion,

        SetSelectKeyReset,

        DpiStages,
        DpiStage,
        Stage,
        EnableXY,

        ReportRate,
        HighReportRateTip,
        MouseProperties,
        OpenMouseProperties,
        RippleControl,
        AngleSnapping,
        LightingMode,
        DpiLightingMode,
        MotionSync,
        MotionSyncTip,
        ModeSelect,
        ModeSelectTip,
        PowerSaveMode,
        PerformanceMode,
        NormalPerformanceMode,
        PerformanceModeSwitch,
        PerformanceModeSwitchTo,
        TrackingDistance,
        TrackingDistanceTip,
        LongDistanceMode,
        LongDistanceModeTip,
        ResponseTime,
        ResponseTimeTip,

        BatteryLevel,
        BatteryManage,

        Second,
        Seconds,
        Minute,
        Minutes,
        Never,

        RemainingBattery,
        LowBatteryLevel,
        MiddleBatteryLevel,
        HighBatteryLevel,
        BatteryLevelTip,
        BatteryManageTip,
        Charging,
        FullyCharged,

        ColorOption,
        HighPerformanceMode,
        LedHighPerformanceModeTip,
        LedChargingTip,
        LightsSleep,
        AdvanceOptions,
        SetSelectedLedOff,

        Static,
        Breathing,
        Neon,
        Reactive,
        Wave,
        Raindrop,
        Gather,
        Ripple,
        RunningLight,
        Diffusion,
        Starlit,
        Heatup,
        CustomFrame1,
        CustomFrame2,
        CustomFrame3,
        CustomFrame4,
        CustomFrame5,
        StreamingFream,

        Lap,

        RainbowW,
        LightWave,
        SteadyStream,
        StrartUp,
        AreaReactive,
        LineReactive,
        Waterfall,
        Scanning,
        Heartbeat, // 心电
        Fluxay, //光芒
        HeartBreath, //呼吸-呼吸
        MoonBreath,//呼吸-点亮
        StarBreath,//呼吸-闪烁

        AudioVisualizer,
        Environment,
        RainScene,
        Fireworks,
        Collision,
        SingleLightUp,
        Snake,
        Cartoon,
        FlowersBloom,
        Vortex,
        WindowShades,

        Fluctuate,
        Rainbow,
        Spread,
        Traceless,
        ElasticBall,
        Bubble,
        SineCurve,
        SingleSine,
        DoubleSine,
        GradientWave,
        SmoothFlicker,
        Windmill,
        VortexCircle,
        WaveForm,
        CrossBeam,
        RotatingBeam,
        Hypoload,
        NoiseMap,
        RadialRainbow,
        RotatingRainbow,
        SpectralCycling,
        Lightning,
        BreathingLoop,
        Comet,
        Overspread,
        Mosaic,
        Seesaw,
        MotionPoint,
        Heap,
        SunVisor,
        MagneticInduction,

        Synchro,
        SynchroLighting,
        TopView,
        SideView,
        RandomColor,
        CustomColor,
        ColorMode,
        BackgroundSynchro,
        LightTip,


        LcdWirelessTip,
        Frame,
        FrameCount,
        Pen,
        Eraser,
        TextInput,
        Image,
        Effect,
        ImageEdit,
        EffectPreview,

        RestoreLcd,
        UploadToDevice,
        LoadingImage,
        Current,
        Video,
        MaxFrame,
        ComfirmRestoreVideo,
        BaseParameter,
        VideoLiberary,

        LcdControl,
        LcdEnter,
        LcdLeft,
        LcdRight,
        LcdTextInputTip,
        LcdSwitch,
        LcdSwitchTips,


        BlackColor,
        WhiteColor,
        GrayColor,
        Figure,

        Sensor,
        Calibrate,
        BeginCalibrate,
        MouseMat,
        Surface,
        Rage,
        Distance,

        Lifted,
        Landing,
        ReCalibrate,

        InputName,
        CalibrateReady,
        CalibratePrepare,
        CalibrateBegin,
        CalibrateFinished,
        CalibrateFail,
        GlassMaterialTip,


        StartRecording,
        RecordingPrepareing,
        StopRecording,
        StopRecordingKey,
        RecordDelay,
        FixDelay,
        RandomDelay,
        DelayRange,
        RecordMouseCursor,

        MacroList,
        NewMacro,
        InputMacroName,
        CopySelectedItem,
        DeleteSeletedItem,
        ClearAllItems,

        LeftButton,
        RightButton,
        MiddleButton,
        ForwardButton,
        BackwardButton,
        MouseMove,
        MoveUpward,
        MoveDownward,
        MacroUnstoreTip,

        InsertEvents,
        InsertBefore,
        InsertAfter,

        KeyboardEvent,
        MouseEvent,
        CursorPosition,
        ClearMacroConfirm,
        DeleteMacroConfirm,
        Bingding,
        Item,
        MacroOverLengthTip,


        TextTemplateList,
        Emoji,
        EmojiPanel,
        WechatEmoji,
        WechatEmojiTip,
        QQEmoji,
        QQEmojiTip,
        WeiboEmoji,
        WeiboEmojiTip,
        CharacterMap,
        Send,
        TextIsTooLong,

        Binding,
        Length,

        NewText,
        InputTextNameTip,
        DeleteTextConfirm,



        WhileClosing,
        DoNotExit,
        ExitProgram,

        Theme,
        Dark,
        Light,
        StartupAuto,
        StartupMinimize,
        OpenMinimize,

        ResetAndUpdate,
        SoftwareUpdate,
        FirmwareUpdate,
        SoftwareVersion,
        FirmwareVersion,
        CheckUpdate,
        Update,
        NoUpdate,
        ComfirmReset,
        FirmwareUpdateTip,


        Notification,
        NotificationTip,
        DpiChangedNotice,
        HighEnergyConsumptionNotice,
        SleepNotice,
        HighReportRateNotice,
        LowEnergyNotice,
        LongDistanceModeNotice,
        UpdateNotice,
        WaitForSaveNotice,

        HighEnergyConsumption,
        HighReportRate,
        LowEnergy,
        DoNotRemind,


        OfficialWebsit,

        OfficialWechat,

        SinaWeibo,

        CopyrightWrangler,
        CopyrightLanbeRio,

        ManualSetPosition,
        PickPosition,
        StartPickPosition,
        PickPositionTip,

        UpdateNow,
        UpdateConfirm,

        DisconnectServer,
        NetworkUnavailable,
        WirelessUpdateTip,
        UnknownError,
        ErrorCode,
        NoAccess,
        JmFwSaveTip,
        InputInformationTip,
        MaxBrightnessTip,
        MouseSleepTip,
        KeyboardSleepTip,
        AppName,

        // The keys below follow AppName so that every key above keeps its value.
        BacklightDownFunction,
        BacklightUpFunction,
        BackswardButton,
        BatchCopy,
        BatchCopyInvert,
        BlueToothPair,
        Brightness_AllDown,
        Brightness_AllUp,
        Brightness_Cycle,
        Brightness_CycleDown,
        Brightness_CycleUp,
        Button,
        Button4Down,
        Button5Down,
        ButtonHelperLongPressMacrosTip,
        ButtonHelperLongPressTip,
        Button_left,
        ChangeLedFunction,
        CheckRGB,
        CheckUpdateButton_0,
        CheckUpdateButton_1,
        ClearMacroDatas,
        ClearMacroMessage,
        ClearMacroTip,
        ClickTheButtonToSave,
        Color,
        Colorcycle,
        Colorcyclestop,
        ConfigLockReset,
        ConfigurationChange,
        CorporateLogonFunction,
        CosmosSpecialKey,
        CursorDown,
        CursorLeft,
        CursorRight,
        CursorUp,
        CycleDown,
        CycleUp,
        DPIDecreaseFunction,
        DPIIncreaseFunction,
        DataFileHadBeenSaved,
        DefaultFunction,
        Digitizer,
        DigitizerFunctions,
        DigitizerModePositionAdjust,
        DigitizerModeTextBoxInput,
        DoubleClickFunction,
        Down,
        DownMouseDpi,
        DownToUp,
        DpiFuntion,
        DpiProfileSwitch,
        DriverTitle,
        EnterpriseUnlockFunction,
        ExportMacroFailed,
        ExportMacroSuccess,
        FeaturesNotSupported,
        FileOperationError,
        Fix_0,
        FnFunction,
        FnSwitchLecture,
        Front,
        FunctionVerify,
        Functions_Fn,
        Functions_SwitchLight,
        GLOB_MODE,
        GamingMode,
        Group,
        GroupSettingsFunction,
        GroupSwitch,
        GroupUpDown,
        HEY_SINGLE_TRIGGER,
        Hint_WhetherExchange,
        /// <summary>
        /// Differs from HomePage only by case; the ordinal comparison in GetText keeps
        /// LangKey.Homepage and LangKey.HomePage as separate resource entries.
        /// </summary>
        Homepage,
        HorizontalForward,
        HorizontalReverse,
        HorizontalWheel,
        HueAdd,
        HueMinus,
        IEMultimediaFunction,
        Index36,
        Index51,
        Index52,
        Invalid_Profile,
        ItemCount,
        KeyDisable,
        KeyUnstorabilityTips,
        KeyboardKey,
        KeyboardMouseSystemControl,
        KeyboardSwipeDown,
        KeyboardSwipeLeft,
        KeyboardSwipeRight,
        KeyboardSwipeUp,
        LD_ACTION_POINT,
        LIFT,
        Last,
        LedEffectNotStorage,
        LedOff,
        Left,
        LeftButtonDown,
        LeftToRight,
        LightingDirection,
        LightingModeDown,
        LightingModeLast,
        LightingModeNext,
        LightingModeUP,
        LightingModeV2,
        LightingParameters,
        LinkLock,
        LongDistanceDisabled,
        LongDistanceEnabled,
        MacroBinding,
        MacroBindingInfo,
        MacroExceedLimit,
        MacroItem,
        MacroItemTooMouch,
        MacroNewName,
        MediaKeys,
        MediaPlayer,
        MidButtonDown,
        ModifiedMacroName,
        Modify,
        MonoMacroRecord,
        MouseBack,
        MouseEscSetting,
        MouseJump,
        MouseJumpInvert,
        MouseLeft,
        MouseLeftButton,
        MouseMiddle,
        MouseMiddleButton,
        MouseNext,
        MouseOption,
        MouseRight,
        MouseRightButton,
        MouseScrollDown,
        MouseScrollUp,
        MouseSwipeLeft,
        MouseSwipeRight,
        MouseTip18,
        MouseTip5,
        MsgBoxUpdateFwProfileInfo,
        MultiMacroRecord,
        /// <summary>
        /// Separate from NoFunction for the same reason: the key strings differ by case.
        /// </summary>
        NOFUNCTION,
        NeverSleep,
        Next,
        NoneFunction,
        NotSupportTyping,
        /// <summary>
        /// Off and OFF produce the keys LangKey.Off and LangKey.OFF, which the case-sensitive
        /// lookup treats as different entries.
        /// </summary>
        Off,
        Offline,
        OpenAfterEffects,
        OpenPhotoshop,
        OpenPremiere,
        OpenTheWeb,
        PRESS_TRIGGER_TRAVEL,
        PleaseInputKeyName,
        PollingRateSwitch,
        PowerKeys,
        ProfileCycleDown,
        ProfileCycleUp,
        ProfileDown,
        ProfileID,
        ProfileNament,
        ProfileSwitch,
        ProfileUp,
        QIUCK_TRI_MODE,
        QucikScan,
        RESET_SENSITIVITY,
        RFTest,
        Random,
        RandomLed,
        RandomMillisecond,
        Right,
        RightButtonDown,
        RightToLeft,
        RunningAServer,
        RunningMinTray,
        ShowAllApplications,
        ShowAllWindows,
        ShowTravel,
        Side,
        SoftVersion,
        SpeedDown,
        SpeedUp,
        StripMode,
        SupportKeyNull,
        SupportLedAreaReactive,
        SupportLedBreath,
        SupportLedCollision,
        SupportLedColor,
        SupportLedCustom,
        SupportLedCustom2,
        SupportLedCustom3,
        SupportLedCustom4,
        SupportLedCustom5,
        SupportLedDiffusion,
        SupportLedFluxay,
        SupportLedHeartBreath,
        SupportLedHeartbeat,
        SupportLedHeatup,
        SupportLedLap,
        SupportLedLightWave,
        SupportLedLineReactive,
        SupportLedMoonBreath,
        SupportLedNeon,
        SupportLedRainbow,
        SupportLedRaindrop,
        SupportLedReactive,
        SupportLedRipple,
        SupportLedRunningLight,
        SupportLedScanning,
        SupportLedStarBreath,
        SupportLedStarlit,
        SupportLedStartUp,
        SupportLedSteadyStream,
        SupportLedStreamingFrame,
        SupportLedWaterfall,
        SupportLedWave,
        Support_LedAudioVisualizer,
        Support_LedCartoon,
        Support_LedCollision,
        Support_LedEnvironment,
        Support_LedFireworks,
        Support_LedFlowersBloom,
        Support_LedFluctuate,
        Support_LedRainScene,
        Support_LedRainbow,
        Support_LedSingleLightUp,
        Support_LedSingleOff,
        Support_LedSnake,
        Support_LedVortex,
        Support_LedWindowShades,
        SwitchDpiClass,
        SwitchDpiGear,
        SwitchParam1,
        SwitchParam2,
        SwitchParam3,
        SwitchParam4,
        SystemModeSwitch,
        TabletPen,
        TaskViewFunction,
        TextFunctionSwitch,
        Turbo,
        TurboCursorDown,
        TurboCursorLeft,
        TurboCursorRight,
        TurboCursorUp,
        TurboKey,
        Unbind,
        Unstorability,
        Up,
        UpDownMouseDpi,
        UpToDown,
        Version,
        VertexPositionMouseButton,
        VerticalPositionMouseButton,
        VolumeDecreaseFunction,
        VolumeIncreaseFunction,
        VolumeSettingsFunction,
        WaitNewDeviceReady,
        WaitResetProfile,
        WaitSaveSettings,
        WakeWithPasswardFunction,
        Wheel,
        WheelDown,
        WheelLeft,
        WheelRight,
        WheelUp,
        WhiteLed,
        Wireless4KPair,
        WirelessLowPair,
        addressBarShortcutKey,
        advFunction,
        advOfficeShortcutClass,
        and,
        arabic_Keyboard,
        assistShortcutClass,
        backDesktopShortcutKey,
        backgroundColorShortcutKey,
        backward,
        brightnessDownMultimediaFunction,
        brightnessUpMultimediaFunction,
        browserChoiceMultimediaFunction,
        calculatorMultimediaFunction,
        centerShortcutKey,
        change_Mode,
        charmsBarShortcutKey,
        closeWindowShortcutKey,
        computerMultimediaFunction,
        copyShortcutKey,
        createVirtualDesktopShortcutKey,
        /// <summary>
        /// cursorgesturemode and cursorwheelmode differ from CursorGestureMode and CursorWheelMode
        /// only by case. The same holds for custom, delay, delete, dpi, forward, lockwin, macro,
        /// random, save and unlockwin below, each a separate key from its capitalised counterpart
        /// above.
        /// </summary>
        cursorgesturemode,
        cursorwheelmode,
        custom,
        cutShortcutKey,
        dar_button,
        dar_mouse_backward,
        dar_mouse_forward,
        dar_mouse_left,
        dar_mouse_middle,
        dar_mouse_right,
        dar_pos,
        dar_wheel_down,
        dar_wheel_up,
        delay,
        delete,
        destroyVirtualDesktopShortcutKey,
        digitizerTouchFunction,
        dpi,
        dpi_Level,
        dpi_Level_Single,
        dpi_ascendingSwitch_btn,
        dpi_circulationSwitch_btn,
        dpi_descendingSwitch_btn,
        dpi_switchLock_btn,
        editShortcutClass,
        electric,
        emailMultimediaFunction,
        forward,
        forwardMultimediaFunction,
        guiShortcutKey,
        hightlightShortcutKey,
        left_button,
        lockwin,
        macro,
        maximizeShortcutKey,
        middle_button,
        minimizeShortcutKey,
        modelswitchCircle,
        modelswitchV2,
        mouseBottomName,
        mouseDpiSetting,
        mouse_button,
        mouse_wheel,
        myComputerMultimediaFunction,
        pMacroIndex,
        pMarcoCircle,
        pMarcoPress,
        pMarcoSwitch,
        pageDownShortcutKey,
        pageUpShortcutKey,
        pasteShortcutKey,
        playStopMultimediaFunction,
        printClipboardShortcutKey,
        printSaveClipboardShortcutKey,
        printScreenShortcutKey,
        quickSippetsShortcutKey,
        random,
        redoShortcutKey,
        resetWindowShortcutKey,
        reverseMultimediaFunction,
        right_button,
        save,
        scroll_down,
        scroll_left,
        scroll_right,
        scroll_up,
        selectAllShortcutKey,
        shortcutkeys,
        stopMultimediaFunction,
        switchVirtualDesktopLeftShortcutKey,
        switchVirtualDesktopRightShortcutKey,
        switchWindowShortcutKey,
        sysHibernationShortcutKey,
        sysLockShortcutKey,
        sysManageShortcutClass,
        sysSleepShortcutKey,
        taskmgrShortcutKey,
        turbo_mouse_button,
        turbo_mouse_cursor,
        turbo_mouse_wheel,
        uk_Keyboard,
        undoAllShortcutKey,
        undoShortcutKey,
        unit_ms,
        unlockwin,
        unused_parameter,
        us_Keyboard,
        virtualDesktopShortcutClass,
        virtualTaskViewShortcutKey,
        voiceDownMultimediaFunction,
        voiceMuteMultimediaFunction,
        voiceUpMultimediaFunction,
        winManageShortcutClass,
        zoom100ShortcutKey,
        zoom150ShortcutKey,
        zoom75ShortcutKey,
        zoomInShortcutKey,
        zoomOutShortcutKey,
        /// <summary>
        /// Last member, so it has the largest value in LangKey.
        /// </summary>
        DPICalibration

    }

    /// <summary>
    /// Languages, stored in a byte. A member's name is both the theme file name used by SetLanguage
    /// and, except for NONE, a key of s_LangNameKey.
    /// </summary>
    public enum LanguageIndex : byte
    {
        /// <summary>
        /// 0 is also the default of any LanguageIndex, which is why s_langId starts as CN.
        /// </summary>
        CN = 0,
        EN,
        /// <summary>
        /// KR is 2 and JP is 3. The default supported list names JP before KR, so AllLanguages
        /// follows the list order, not these values.
        /// </summary>
        KR,
        JP,
        TW,
        /// <summary>
        /// Sits at the top of the byte range, apart from the consecutive values 0 to 4. It has no
        /// display name, so LanguageName(NONE) throws, and SetLanguage(NONE) would point the slot
        /// at Themes/NONE.xaml.
        /// </summary>
        NONE = 255
    };

}
