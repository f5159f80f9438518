/*
 * Holds the display state of one key in a key-travel layout and fills it from device key
 * parameters for several device families. A label is built from a KeyLabelParam's geometry, then
 * one of the SetKeyLabel* methods sets its size, mode caption (Context), description lines, tip
 * offsets and highlight color. The trigger-mode flags and IsCustom share one BackColor, and each
 * assignment to them rewrites it, so the last flag set during a call decides the color.
 * BindingType drives the hover and binding-image visibility and which image pair is shown for a
 * bound function.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using LangLibrary;
using ToolLibrary;
using UiLibrary;
using static LangLibrary.Language;

namespace BelteTor
{
    public class KeyTravelLabelParam : TravelLabelParam
    {
        /// <summary>
        /// Static, so one Theme value is shared by every instance; s_theme reads and writes it
        /// without any change notification.
        /// </summary>
        private static UiLibrary.Theme _theme = null;

        public static UiLibrary.Theme s_theme
        {
            get { return _theme; }
            set { _theme = value; }
        }

        /// <summary>
        /// These starting paths are the same pair BindingType assigns for DKS, so a label shows
        /// those images until BindingType selects another function.
        /// </summary>
        private string _bindingImage = "/Images/KeyTravel/Dks_Purple.png";
        private string _bindingIcon = "/Images/KeyTravel/Dks.png";
        private int _matrixId;
        private double _borderThickness;
        private double _cornerRadius;
        private int _tipVerticalOffset;
        private string _pathData;
        private string _context;
        private Visibility _checkMarkVisibility;
        private bool _isEnabled;
        private int _winLockImageSize;
        private string _backColor;
        private bool _isCustom;
        /// <summary>
        /// The setup methods assign DisableTipHigh and DisableTipHigh1 per work mode, using 0, 4,
        /// 30 or 40 in the code below.
        /// </summary>
        private int _disableTipHigh;
        private int _disableTipHigh1;
        private bool _isSingleTrigger;
        private bool _isQuickTrigger;
        private string _description;
        private string _description2;
        private string _description3;
        private bool _bChecked;
        private string _keyTravel;
        private bool _isSingleKeyTriggerEnabled;
        private bool _isQuickTriggerEnabled;
        private Visibility _showHoverAdd;
        private Visibility _showBindingImage;
        private HyKeyTravelFunctionIndex _bindingType;

        /// <summary>
        /// These hold the last parameter objects passed to SetKeyLabelParamOHID and
        /// SetKeyLabelParamTg; the other setup methods leave them untouched.
        /// </summary>
        public HyKeyParam HyKeyTravelParam;
        public TgTravelKeyParam TgKeyTravelParam;

        public KeyTravelLabelParam() { }

        /// <summary>
        /// Copies position, size, edges, ids, text, border, corner radius, tip offset and path data
        /// from the source label. Travel comes from the separate travel argument, not from the
        /// source. The Context copied here is replaced by whichever SetKeyLabelParam method runs
        /// next.
        /// </summary>
        public KeyTravelLabelParam(KeyLabelParam param, int matriXId, int travel)
        {
            this.MatrixId = matriXId;
            this.PosX = param.PosX;
            this.PosY = param.PosY;
            this.Width = param.Width;
            this.Height = param.Height;
            this.Left = param.Left;
            this.Top = param.Top;
            this.Right = param.Right;
            this.Bottom = param.Bottom;
            this.ID = param.ID;
            this.KeyId = param.KeyId;
            this.Travel = travel;
            this.Content = param.Content;
            this.Context = param.Context;
            this.BorderThickness = param.BorderThickness;
            this.CornerRadius = param.CornerRadius;
            this.TipVerticalOffset = param.TipVerticalOffset;
            this.PathData = param.PathData;
        }

        /// <summary>
        /// Only stores Travel. Context, KeyTravel and the description lines are not recomputed, so
        /// a SetKeyLabelParam method has to run again for them to show the new value.
        /// </summary>
        public void SetTravelValue(int travel)
        {
            Travel = travel;
        }

        /// <summary>
        /// The four trigger-flag setters and IsCustom follow one pattern: they notify only when the
        /// flag actually changes, but rewrite BackColor on every assignment, even a repeated one.
        /// Here true gives COLOR_SECONDARY at alpha 0x99 (about 60 percent opacity), and false
        /// gives Transparent.
        /// </summary>
        public bool IsQuickTriggerEnabled
        {
            get { return _isQuickTriggerEnabled; }
            set
            {
                if (value != _isQuickTriggerEnabled)
                {
                    _isQuickTriggerEnabled = value;
                    NotifyPropertyChanged("IsQuickTriggerEnabled");
                }
                if (value)
                {
                    // The format produces a #AARRGGBB string; for example R=255, G=0, B=128 gives
                    // "#99FF0080".
                    BackColor = string.Format("#99{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_SECONDARY.R, CustomColor.COLOR_SECONDARY.G, CustomColor.COLOR_SECONDARY.B);
                }
                else
                {
                    BackColor = "Transparent";
                }
            }
        }

        /// <summary>
        /// Same pattern as IsQuickTriggerEnabled, but the tint comes from COLOR_THEME at alpha
        /// 0x99.
        /// </summary>
        public bool IsSingleKeyTriggerEnabled
        {
            get { return _isSingleKeyTriggerEnabled; }
            set
            {
                if (value != _isSingleKeyTriggerEnabled)
                {
                    _isSingleKeyTriggerEnabled = value;
                    NotifyPropertyChanged("IsSingleKeyTriggerEnabled");
                }
                if (value)
                {
                    BackColor = string.Format("#99{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_THEME.R, CustomColor.COLOR_THEME.G, CustomColor.COLOR_THEME.B);
                }
                else
                {
                    BackColor = "Transparent";
                }
            }
        }
        /// <summary>
        /// KeyTravel, BChecked and the three Description properties only store their values;
        /// assigning them raises no change notification here.
        /// </summary>
        public string KeyTravel
        {
            get { return _keyTravel; }
            set { _keyTravel = value; }
        }
        public bool BChecked
        {
            get { return _bChecked; }
            set { _bChecked = value; }
        }
        public string Description { get { return _description; } set { _description = value; } }
        public string Description2 { get { return _description2; } set { _description2 = value; } }
        public string Description3 { get { return _description3; } set { _description3 = value; } }

        /// <summary>
        /// Tints from COLOR_THEME at alpha 0x60 (about 38 percent), fainter than
        /// IsSingleKeyTriggerEnabled's 0x99. When both are assigned, the one assigned last decides
        /// BackColor.
        /// </summary>
        public bool IsSingleTrigger
        {
            get => _isSingleTrigger;
            set
            {
                if (value != _isSingleTrigger)
                {
                    _isSingleTrigger = value;
                    NotifyPropertyChanged("IsSingleTrigger");
                }
                if (value)
                {
                    BackColor = string.Format("#60{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_THEME.R, CustomColor.COLOR_THEME.G, CustomColor.COLOR_THEME.B);
                }
                else
                {
                    BackColor = "Transparent";
                }
            }
        }

        /// <summary>
        /// Alpha FF makes the COLOR_SECONDARY fill fully opaque, the strongest of the trigger
        /// highlights.
        /// </summary>
        public bool IsQuickTrigger
        {
            get => _isQuickTrigger;
            set
            {
                if (value != _isQuickTrigger)
                {
                    _isQuickTrigger = value;
                    NotifyPropertyChanged("IsQuickTrigger");
                }
                if (value)
                {
                    BackColor = string.Format("#FF{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_SECONDARY.R, CustomColor.COLOR_SECONDARY.G, CustomColor.COLOR_SECONDARY.B);
                }
                else
                {
                    BackColor = "Transparent";
                }
            }
        }

        /// <summary>
        /// Holds either a "#AARRGGBB" string built by the flag setters or the named color
        /// "Transparent". Within this class, only those setters write it.
        /// </summary>
        public string BackColor
        {
            get => _backColor;
            set
            {
                SetValue(ref _backColor, value, false);
            }
        }

        /// <summary>
        /// Also rewrites BackColor on every assignment. The setup methods assign IsCustom = false
        /// early, which resets BackColor to Transparent before any mode-specific flag runs.
        /// </summary>
        public bool IsCustom
        {
            get => _isCustom;
            set
            {
                if (value != _isCustom)
                {
                    _isCustom = value;
                    NotifyPropertyChanged("IsCustom");
                }

                if (value)
                {
                    BackColor = string.Format("#60{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_THEME.R, CustomColor.COLOR_THEME.G, CustomColor.COLOR_THEME.B); ;
                }
                else
                {
                    BackColor = "Transparent";
                }
            }
        }

        /// <summary>
        /// Every setup method except the first SetKeyLabelParam overload sets this to 0.
        /// </summary>
        public int WinLockImageSize
        {
            get => _winLockImageSize;
            set
            {
                SetValue(ref _winLockImageSize, value, false);
            }
        }


        public bool IsEnabled
        {
            get => _isEnabled;
            // Raises a change notification, so bindings follow IsEnabled as it changes.
            set => SetValue(ref _isEnabled, value);
        }

        /// <summary>
        /// Plain field assignment without SetValue, unlike the neighbouring properties, so this
        /// setter raises no notification.
        /// </summary>
        public Visibility CheckMarkVisibility
        {
            get => _checkMarkVisibility;
            set
            {
                _checkMarkVisibility = value;
            }
        }

        /// <summary>
        /// Caption for the key's mode or travel. The setup methods overwrite it, falling back to
        /// "Unknow" when the work mode matches no branch.
        /// </summary>
        public string Context
        {
            get => _context;
            set
            {
                SetValue(ref _context, value, false);
            }
        }

        public double BorderThickness
        {
            get => _borderThickness;
            set
            {
                SetValue(ref _borderThickness, value, false);
            }
        }

        public int MatrixId
        {
            get => _matrixId;
            set
            {
                SetValue(ref _matrixId, value, false);
            }
        }

        public double CornerRadius
        {
            get => _cornerRadius;
            set
            {
                SetValue(ref _cornerRadius, value, false);
            }
        }

        /// <summary>
        /// The setup methods choose -55, -63, -73, -74 or -90 here, depending on the mode and on
        /// whether PathData is null.
        /// </summary>
        public int TipVerticalOffset
        {
            get => _tipVerticalOffset;
            set
            {
                SetValue(ref _tipVerticalOffset, value, false);
            }
        }

        public int DisableTipHigh
        {
            get => _disableTipHigh;
            set
            {
                SetValue(ref _disableTipHigh, value, false);
            }
        }

        public int DisableTipHigh1
        {
            get => _disableTipHigh1;
            set
            {
                SetValue(ref _disableTipHigh1, value, false);
            }
        }

        /// <summary>
        /// Only the first SetKeyLabelParam overload and the constructor assign PathData. The other
        /// setup methods read it to pick TipVerticalOffset, so they see whatever value it already
        /// holds.
        /// </summary>
        public string PathData
        {
            get => _pathData;
            set
            {
                SetValue(ref _pathData, value, false);
            }
        }

        /// <summary>
        /// The image, icon and visibility properties pass true as SetValue's third argument, where
        /// the layout properties above pass false.
        /// </summary>
        public string BindingImage
        {
            get => _bindingImage;
            set
            {
                SetValue(ref _bindingImage, value, true);
            }
        }

        public string BindingIcon
        {
            get => _bindingIcon;
            set
            {
                SetValue(ref _bindingIcon, value, true);
            }
        }

        public Visibility ShowHoverAdd
        {
            get => _showHoverAdd;
            set
            {
                SetValue(ref _showHoverAdd, value, true);
            }
        }

        public Visibility ShowBindingImage
        {
            get => _showBindingImage;
            set
            {
                SetValue(ref _showBindingImage, value, true);
            }
        }

        /// <summary>
        /// None shows the hover add prompt and hides the binding image; any other value does the
        /// reverse, then picks the image pair for DKS, MT, TGL, MACRO or ST. A non-None value
        /// outside those five keeps the previous image paths but still shows the binding image. The
        /// backing field is stored last, after the visibility and image properties are updated.
        /// </summary>
        public HyKeyTravelFunctionIndex BindingType
        {
            get => _bindingType;
            set
            {
                if (value == HyKeyTravelFunctionIndex.None)
                {
                    ShowHoverAdd = Visibility.Visible;
                    ShowBindingImage = Visibility.Hidden;
                }
                else
                {
                    ShowHoverAdd = Visibility.Hidden;
                    ShowBindingImage = Visibility.Visible;

                    if (value == HyKeyTravelFunctionIndex.DKS)
                    {
                        BindingImage = "/Images/KeyTravel/Dks_Purple.png";
                        BindingIcon = "/Images/KeyTravel/Dks.png";
                    }
                    else if (value == HyKeyTravelFunctionIndex.MT)
                    {
                        BindingImage = "/Images/KeyTravel/Mt_Purple.png";
                        BindingIcon = "/Images/KeyTravel/Mt.png";
                    }
                    else if (value == HyKeyTravelFunctionIndex.TGL)
                    {
                        BindingImage = "/Images/KeyTravel/Tgl_Purple.png";
                        BindingIcon = "/Images/KeyTravel/Tgl.png";
                    }
                    else if (value == HyKeyTravelFunctionIndex.MACRO)
                    {
                        BindingImage = "/Images/KeyTravel/Macro_Purple.png";
                        BindingIcon = "/Images/KeyTravel/Macro.png";
                    }
                    else if (value == HyKeyTravelFunctionIndex.ST)
                    {
                        BindingImage = "/Images/KeyTravel/ST_Purple.png";
                        BindingIcon = "/Images/KeyTravel/ST.png";
                    }
                }

                SetValue(ref _bindingType, value, true);
            }
        }

        /// <summary>
        /// 实体白光按键行程设置
        /// </summary>
        public void SetKeyLabelParam(int id, KeyButtonParamBase keyParam, string keyStr, DeviceBase device, double radius, double borderThinkness, string pathData, PointCollection points = null)
        {
            // Geometry is used only when exactly two points are given. Rect(Point, Point) spans
            // both corners in either order, and Width and Height are truncated to int. For
            // example, corners (10,5) and (50.8,35) give Left 10, Top 5, Width 40, Height 30.
            ID = id;
            if (null != points && 2 == points.Count && 2 == points.Count)
            {
                var rect = new Rect(points[0], points[1]);
                Width = (int)rect.Width;
                Height = (int)rect.Height;
                Left = rect.Left;
                Top = rect.Top;
            }
            // Zero means keep the current value, so a radius or thickness copied by the
            // constructor survives a call that passes 0.
            if (radius != 0) { CornerRadius = radius; }
            if (borderThinkness != 0) { BorderThickness = borderThinkness; }
            this.IsEnabled = keyParam.IsEnabled;
            Content = keyStr;
            // Travel must already be set by the constructor or SetTravelValue. It is read in
            // tenths, so Travel 25 formats as 2.5 after the prefix.
            Context = string.Format("行程:{0:f1}", Travel / 10.0);
            PathData = pathData;
        }
        /// <summary>
        /// Variant that takes IsEnabled and IsCustom from keyParam and shows the single-trigger
        /// travel with fixed tip settings.
        /// </summary>
        public void SetKeyLabelParam1(int id, KeyButtonParamBase keyParam, string keyStr, DeviceBase device,
            double radius, double borderThinkness, HyKeyParam hyKeyParam, PointCollection points = null)
        {
            ID = id;
            if (null != points && 2 == points.Count && 2 == points.Count)
            {
                var rect = new Rect(points[0], points[1]);
                Width = (int)rect.Width;
                Height = (int)rect.Height;
                Left = rect.Left;
                Top = rect.Top;
            }
            // IsCustom comes after IsEnabled and rewrites BackColor either way. A custom key ends
            // with COLOR_THEME at alpha 0x60; any other key ends Transparent.
            IsEnabled = keyParam.IsEnabled ;
            IsCustom = keyParam.IsCustom ;
            WinLockImageSize = 0;
            if (radius != 0) { CornerRadius = radius; }
            if (borderThinkness != 0) { BorderThickness = borderThinkness; }
            // Travel is replaced by the single-trigger travel before the base class's ShowTravel
            // text is copied into Context.
            Travel = hyKeyParam.SingleTriggerTravel;
            Content = keyStr;
            Context = ShowTravel;
            // These fixed values (40 and -55) differ from the mode-dependent tip settings used by
            // the overloads below.
            DisableTipHigh = 40;
            TipVerticalOffset = -55;
        }
        /// <summary>
        /// Fills the label for the normal work modes, where index picks the highlight. In
        /// single-trigger mode, index 1 raises IsSingleTrigger. In quick-trigger mode, index 2
        /// raises IsQuickTrigger, index 1 raises nothing, and any other value raises
        /// IsQuickTriggerEnabled.
        /// </summary>
        public void SetKeyLabelParam(int id, string keyStr, DeviceBase device, double radius, double borderThinkness, HyKeyParam hyKeyParam, int index, PointCollection points = null)
        {
            ID = id;
            if (null != points && 2 == points.Count && 2 == points.Count)
            {
                var rect = new Rect(points[0], points[1]);
                Width = (int)rect.Width;
                Height = (int)rect.Height;
                Left = rect.Left;
                Top = rect.Top;
            }
            // The label is always enabled and non-custom here. Setting IsCustom = false resets
            // BackColor to Transparent, the baseline the mode branches build on.
            IsEnabled = true;
            IsCustom = false;
            WinLockImageSize = 0;
            if (radius != 0) { CornerRadius = radius; }
            if (borderThinkness != 0) { BorderThickness = borderThinkness; }
            Content = keyStr;
            DisableTipHigh = 0;
            // This method never sets PathData, so the offset follows whatever PathData the label
            // already holds.
            TipVerticalOffset = PathData == null ? -63 : -74;
            // In single-trigger mode, travel is read in tenths, so a SingleTriggerTravel of 15
            // gives a KeyTravel of "1.5".
            if (hyKeyParam.WorkMode == (byte)KEY_WORK_MODE.KB_MODE_NORMAL_SINGLE)
            {
                Travel = hyKeyParam.SingleTriggerTravel;
                Context = GetText(LangKey.HEY_SINGLE_TRIGGER);
                Description = ShowTravel;
                if (1 == index)
                {
                    // IsSingleKeyTriggerEnabled is assigned right after this, and its alpha 0x99
                    // color replaces the 0x60 one set here. BackColor therefore ends the same
                    // whether or not index is 1.
                    IsSingleTrigger = true;
                }
                IsSingleKeyTriggerEnabled = true;
                KeyTravel = string.Format("{0:f1}", Travel / 10.0);
                DisableTipHigh = 4;
                return;
            }
            else if (hyKeyParam.WorkMode == (byte)KEY_WORK_MODE.KB_MODE_NORMAL)
            {
                // Global mode uses the shared Global_Travel and raises no highlight flag, so
                // BackColor stays Transparent.
                Travel = hyKeyParam.Global_Travel;
                Context = GetText(LangKey.GLOB_MODE);
                Description = ShowTravel;
                DisableTipHigh = 4;
                return;
            }

            else if (hyKeyParam.WorkMode == (byte)KEY_WORK_MODE.KB_MODE_NORMAL_DT)
            {
                // Quick-trigger mode leaves Travel as it was. The press and release travels appear
                // only in the description lines, divided by 10, so a QuickTriggerPressTravel of 3
                // shows 0.3mm.
                Context = GetText(LangKey.QIUCK_TRI_MODE);
                BChecked = true;
                if (2 == index)
                {
                    // Index 2 gives the opaque COLOR_SECONDARY fill, index 1 keeps the Transparent
                    // baseline, and any other index gives the 0x99 COLOR_SECONDARY fill.
                    IsQuickTrigger = true;
                }
                else if (1 == index)
                {

                }
                else
                {
                    IsQuickTriggerEnabled = true;
                }
                DisableTipHigh = 30;
                TipVerticalOffset = PathData == null ? -73 : -74;
                Description = $"{GetText(LangKey.PRESS_TRIGGER_TRAVEL)}：{hyKeyParam.QuickTriggerPressTravel / 10.0:f1}mm";
                Description2 = $"{GetText(LangKey.RESET_SENSITIVITY)}：{hyKeyParam.QuickTriggerReleaseTravel / 10.0:f1}mm";
            }
            else { Context = "Unknow"; }
        }
        /// <summary>
        /// Variant that records hyKeyParam in HyKeyTravelParam and matches the work mode against
        /// OHIDWorkModeParam. Travels here are in units of 0.02 mm, except the DT press and release
        /// travels, which use 0.01 mm.
        /// </summary>
        public void SetKeyLabelParamOHID(int id, string keyStr, DeviceBase device, double radius, double borderThinkness,
            HyKeyParam hyKeyParam, int index, PointCollection points = null)
        {
            this.HyKeyTravelParam = hyKeyParam;
            ID = id;
            if (null != points && 2 == points.Count && 2 == points.Count)
            {
                var rect = new Rect(points[0], points[1]);
                Width = (int)rect.Width;
                Height = (int)rect.Height;
                Left = rect.Left;
                Top = rect.Top;
            }
            IsEnabled = true;
            IsCustom = false;
            WinLockImageSize = 0;
            if (radius != 0) { CornerRadius = radius; }
            if (borderThinkness != 0) { BorderThickness = borderThinkness; }
            Content = keyStr;
            // Both tip heights start at 0 so values from an earlier call do not carry over; each
            // branch then raises the ones it needs.
            DisableTipHigh = DisableTipHigh1 = 0;
            TipVerticalOffset = PathData == null ? -63 : -74;
            if (hyKeyParam.WorkMode == (byte)OHIDWorkModeParam.SINGLE)
            {
                // A Travel of 75 becomes 75 × 0.02 = 1.50, shown with two decimals in both
                // Description and KeyTravel. Both sides of the IHighPrecisionTravel check produce
                // the same text.
                Travel = hyKeyParam.SingleTriggerTravel;
                Context = GetText(LangKey.HEY_SINGLE_TRIGGER);
                if (device is IHighPrecisionTravel)
                {
                    Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.02:f2}mm";
                }
                else
                {
                    Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.02:f2}mm";
                }
                if (1 == index)
                {
                    // As in the normal-mode overload, IsSingleKeyTriggerEnabled is assigned next
                    // and overwrites the BackColor set here.
                    IsSingleTrigger = true;
                }
                IsSingleKeyTriggerEnabled = true;
                if (device is IHighPrecisionTravel)
                {
                    KeyTravel = $"{Travel * 0.02:f2}";
                }
                else
                {
                    KeyTravel = $"{Travel * 0.02:f2}";
                }
                DisableTipHigh = 4;
                return;
            }
            else if (hyKeyParam.WorkMode == (byte)OHIDWorkModeParam.NORMAL)
            {
                // Global mode uses Global_Travel at 0.02 mm per unit and raises no highlight flag.
                Travel = hyKeyParam.Global_Travel;
                Context = GetText(LangKey.GLOB_MODE);
                if (device is IHighPrecisionTravel)
                {
                    Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.02:f2}mm";
                }
                else
                {
                    Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.02:f2}mm";
                }
                DisableTipHigh = 4;
                return;
            }
            else if (hyKeyParam.WorkMode == (byte)OHIDWorkModeParam.RT)
            {
                // RT mode leaves Travel unchanged. Only DisableTipHigh1 is raised, to 30, while
                // DisableTipHigh stays 0.
                Context = GetText(LangKey.QIUCK_TRI_MODE);
                BChecked = true;
                if (2 == index)
                {
                    IsQuickTrigger = true;
                }
                else if (1 == index)
                {

                }
                else
                {
                    IsQuickTriggerEnabled = true;
                }
                DisableTipHigh = 0;
                DisableTipHigh1 = 30;
                TipVerticalOffset = PathData == null ? -73 : -74;
                if (device is IHighPrecisionTravel)
                {
                    // Press and release travels use 0.02 mm per unit, so a value of 10 shows
                    // 0.20mm.
                    Description = $"{GetText(LangKey.PRESS_TRIGGER_TRAVEL)}：{hyKeyParam.QuickTriggerPressTravel * 0.02:f2}mm";
                    Description2 = $"{GetText(LangKey.RESET_SENSITIVITY)}：{hyKeyParam.QuickTriggerReleaseTravel * 0.02:f2}mm";
                }
                else
                {
                    Description = $"{GetText(LangKey.PRESS_TRIGGER_TRAVEL)}：{hyKeyParam.QuickTriggerPressTravel * 0.02:f2}mm";
                    Description2 = $"{GetText(LangKey.RESET_SENSITIVITY)}：{hyKeyParam.QuickTriggerReleaseTravel * 0.02:f2}mm";
                }
            }
            else if (hyKeyParam.WorkMode == (byte)OHIDWorkModeParam.DT)
            {
                // DT mode raises both tip heights to 30, uses the -90 offset when PathData is
                // null, and adds a third line for the initial action point.
                Context = GetText(LangKey.QIUCK_TRI_MODE);
                BChecked = true;
                if (2 == index)
                {
                    IsQuickTrigger = true;
                }
                else if (1 == index)
                {

                }
                else
                {
                    IsQuickTriggerEnabled = true;
                }
                DisableTipHigh = DisableTipHigh1 = 30;
                TipVerticalOffset = PathData == null ? -90 : -74;
                if (device is IHighPrecisionTravel)
                {
                    // Press and release use 0.01 mm per unit while InitTriggerTravel uses 0.02. A
                    // value of 50 therefore shows 0.50mm on the first two lines and 1.00mm on the
                    // third.
                    Description = $"{GetText(LangKey.PRESS_TRIGGER_TRAVEL)}：{hyKeyParam.QuickTriggerPressTravel * 0.01:f2}mm";
                    Description2 = $"{GetText(LangKey.RESET_SENSITIVITY)}：{hyKeyParam.QuickTriggerReleaseTravel * 0.01:f2}mm";
                    Description3 = $"{GetText(LangKey.LD_ACTION_POINT)}：{hyKeyParam.InitTriggerTravel * 0.02:f2}mm";
                }
                else
                {
                    Description = $"{GetText(LangKey.PRESS_TRIGGER_TRAVEL)}：{hyKeyParam.QuickTriggerPressTravel * 0.01:f2}mm";
                    Description2 = $"{GetText(LangKey.RESET_SENSITIVITY)}：{hyKeyParam.QuickTriggerReleaseTravel * 0.01:f2}mm";
                    Description3 = $"{GetText(LangKey.LD_ACTION_POINT)}：{hyKeyParam.InitTriggerTravel * 0.02:f2}mm";
                }
            }
            else { Context = "Unknow"; }
        }
        /// <summary>
        /// Variant for Tg devices that records keyParam in TgKeyTravelParam and branches on
        /// TgFunctionIndex. ITgTravel devices read the unprefixed fields at 0.02 mm per unit;
        /// ITgTravelV2 devices read the Short_ fields at 0.01 mm per unit. ITgTravel is tested
        /// first, so it wins if a device implements both. A device that implements neither keeps
        /// its previous Travel and description lines.
        /// </summary>
        public void SetKeyLabelParamTg(int id, string keyStr, DeviceBase device,
            double radius, double borderThinkness, TgTravelKeyParam keyParam, int index, PointCollection points = null)
        {
            this.TgKeyTravelParam = keyParam;
            ID = id;
            if (null != points && 2 == points.Count && 2 == points.Count)
            {
                var rect = new Rect(points[0], points[1]);
                Width = (int)rect.Width;
                Height = (int)rect.Height;
                Left = rect.Left;
                Top = rect.Top;
            }
            IsEnabled = true;
            IsCustom = false;
            WinLockImageSize = 0;
            if (radius != 0) { CornerRadius = radius; }
            if (borderThinkness != 0) { BorderThickness = borderThinkness; }
            Content = keyStr;
            DisableTipHigh = DisableTipHigh1 = 0;
            TipVerticalOffset = PathData == null ? -63 : -74;
            if (keyParam.TgFunctionIndex == TgKeyTravelFunctionIndex.SingleTrigger)
            {
                // A Travel of 120 shows 2.40mm on an ITgTravel device and 1.20mm on an ITgTravelV2
                // device.
                if (device is ITgTravel)
                {
                    Travel = keyParam.SingleTriggerTravel;
                }
                else if (device is ITgTravelV2)
                {
                    Travel = keyParam.Short_SingleTriggerTravel;
                }
                Context = GetText(LangKey.HEY_SINGLE_TRIGGER);
                if (device is IHighPrecisionTravel)
                {
                    if (device is ITgTravel)
                    {
                        Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.02:f2}mm";
                    }
                    else if (device is ITgTravelV2)
                    {
                        Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.01:f2}mm";
                    }
                }
                else
                {
                    if (device is ITgTravel)
                    {
                        Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.02:f2}mm";
                    }
                    else if (device is ITgTravelV2)
                    {
                        Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.01:f2}mm";
                    }
                }
                // IsSingleKeyTriggerEnabled is set right after this, and its 0x99 COLOR_THEME fill
                // replaces the one set here.
                if (1 == index)
                {
                    IsSingleTrigger = true;
                }
                IsSingleKeyTriggerEnabled = true;
                // ITgTravelV2 devices end with a Transparent background, undoing the highlight the
                // two flags above just set.
                if (device is ITgTravelV2)
                {
                    BackColor = "Transparent";
                }
                if (device is IHighPrecisionTravel)
                {
                    if (device is ITgTravel)
                    {
                        KeyTravel = $"{Travel * 0.02:f2}";
                    }
                    else if (device is ITgTravelV2)
                    {
                        KeyTravel = $"{Travel * 0.01:f2}";
                    }
                }
                else
                {
                    if (device is ITgTravel)
                    {
                        KeyTravel = $"{Travel * 0.02:f2}";
                    }
                    else if (device is ITgTravelV2)
                    {
                        KeyTravel = $"{Travel * 0.01:f2}";
                    }
                }
                DisableTipHigh = 4;
                return;
            }
            else if (keyParam.TgFunctionIndex == TgKeyTravelFunctionIndex.NormalTrigger)
            {
                // Normal trigger picks the global travel by device interface in the same way and
                // raises no highlight flag.
                if (device is ITgTravel)
                {
                    Travel = keyParam.Global_Travel;
                }
                else if (device is ITgTravelV2)
                {
                    Travel = keyParam.Short_Global_Travel;
                }
                Context = GetText(LangKey.GLOB_MODE);
                if (device is IHighPrecisionTravel)
                {
                    if (device is ITgTravel)
                    {
                        Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.02:f2}mm";
                    }
                    else if (device is ITgTravelV2)
                    {
                        Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.01:f2}mm";
                    }
                }
                else
                {
                    if (device is ITgTravel)
                    {
                        Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.02:f2}mm";
                    }
                    else if (device is ITgTravelV2)
                    {
                        Description = $"{GetText(LangKey.ShowTravel)} : {Travel * 0.01:f2}mm";
                    }
                }
                DisableTipHigh = 4;
                return;
            }
            else if (keyParam.TgFunctionIndex == TgKeyTravelFunctionIndex.RapidTrigger)
            {
                // Rapid trigger leaves Travel unchanged. It raises both tip heights to 30 and uses
                // the -90 offset when PathData is null, as in OHID DT mode.
                Context = GetText(LangKey.QIUCK_TRI_MODE);
                BChecked = true;
                // Same index rule as the other quick-trigger branches: 2 gives the opaque fill, 1
                // keeps Transparent, and any other value gives the 0x99 fill.
                if (2 == index)
                {
                    IsQuickTrigger = true;
                }
                else if (1 == index)
                {

                }
                else
                {
                    IsQuickTriggerEnabled = true;
                }
                DisableTipHigh = DisableTipHigh1 = 30;
                TipVerticalOffset = PathData == null ? -90 : -74;
                // All three lines use the device's own fields and scale. For example, an
                // InitTriggerTravel of 60 on ITgTravel shows 1.20mm, and a Short_InitTriggerTravel
                // of 60 on ITgTravelV2 shows 0.60mm.
                if (device is IHighPrecisionTravel)
                {
                    if (device is ITgTravel)
                    {
                        Description = $"{GetText(LangKey.PRESS_TRIGGER_TRAVEL)}：{keyParam.QuickTriggerPressTravel * 0.02:f2}mm";
                        Description2 = $"{GetText(LangKey.RESET_SENSITIVITY)}：{keyParam.QuickTriggerReleaseTravel * 0.02:f2}mm";
                        Description3 = $"{GetText(LangKey.LD_ACTION_POINT)}：{keyParam.InitTriggerTravel * 0.02:f2}mm";
                    }
                    else if (device is ITgTravelV2)
                    {
                        Description = $"{GetText(LangKey.PRESS_TRIGGER_TRAVEL)}：{keyParam.Short_QuickTriggerPressTravel * 0.01:f2}mm";
                        Description2 = $"{GetText(LangKey.RESET_SENSITIVITY)}：{keyParam.Short_QuickTriggerReleaseTravel * 0.01:f2}mm";
                        Description3 = $"{GetText(LangKey.LD_ACTION_POINT)}：{keyParam.Short_InitTriggerTravel * 0.01:f2}mm";
                    }
                }
                else
                {
                    if (device is ITgTravel)
                    {
                        Description = $"{GetText(LangKey.PRESS_TRIGGER_TRAVEL)}：{keyParam.QuickTriggerPressTravel * 0.02:f2}mm";
                        Description2 = $"{GetText(LangKey.RESET_SENSITIVITY)}：{keyParam.QuickTriggerReleaseTravel * 0.02:f2}mm";
                        Description3 = $"{GetText(LangKey.LD_ACTION_POINT)}：{keyParam.InitTriggerTravel * 0.02:f2}mm";
                    }
                    else if (device is ITgTravelV2)
                    {
                        Description = $"{GetText(LangKey.PRESS_TRIGGER_TRAVEL)}：{keyParam.Short_QuickTriggerPressTravel * 0.01:f2}mm";
                        Description2 = $"{GetText(LangKey.RESET_SENSITIVITY)}：{keyParam.Short_QuickTriggerReleaseTravel * 0.01:f2}mm";
                        Description3 = $"{GetText(LangKey.LD_ACTION_POINT)}：{keyParam.Short_InitTriggerTravel * 0.01:f2}mm";
                    }
                }
            }
            else { Context = "Unknow"; }
        }
    }
}
