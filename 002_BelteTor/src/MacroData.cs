/*
 * View-model for one entry in a macro editor list: an event id, key data and delay values, plus
 * the icons, visibility flags and colours the UI binds to. Most setters go through SetValue and
 * raise change notifications, but the image paths do not; they are refreshed when Show calls
 * SetImages and then notifies every property at once. SetTheme picks the selected and hover
 * colours, IsSelected drives LinkVisible through SetLinkVisible, and DelayVisible drives the delay
 * box's minimum width.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ToolLibrary;
using UiLibrary;

namespace BelteTor
{
	[Serializable]
	public class MacroData : NotificationBase, ICloneable
	{
		/// <summary>
		/// Pair of delay values; building it with one argument leaves Value2 at 0.
		/// </summary>
		[Serializable]
		public struct DelayParam
		{
			public uint Value1;

			public uint Value2;

			public DelayParam(uint x, uint y = 0)
			{
				Value1 = x;
				Value2 = y;
			}
		}

		private int _id;

		private int _eventId;

		private bool _keydown;

		private string _name;

		private bool _show;

		/// <summary>
		/// Visibility fields start at Visible, the enum's zero value, until a constructor assigns
		/// them; _invalidVisible is the one given Hidden up front.
		/// </summary>
		private Visibility _eyeVisible;

		private Visibility _linkVisible;

		private Visibility _delayVisible;

		private Visibility _invalidVisible = Visibility.Hidden;

		private string _invalidTip;

		public List<System.Drawing.Point> listPoint = new List<System.Drawing.Point>();

		public List<DelayParam> listDelay = new List<DelayParam>();

		private int _linkId;

		private string _imgVisible;

		private string _imgLink;

		private string _imgType;

		private string _imgKeydown;

		private string _delayText;

		private float _delayValue;

		private float _delayValue2;

		private ThemeColorIndex ThisTheme;

		private int _keyCode;

		private int _keyState;

		private byte _rawData;

		private int delayTextBoxMinWidth;

		private bool _isSelected;

		private short _posX;

		private short _posY;

		private string _dragColorString;

		private string _selectedColorString;

		private string _hoverColorString;

		/// <summary>
		/// The four image paths have plain setters with no notification, so bindings see new values
		/// only through the empty-name notification in Show.
		/// </summary>
		public string ImgVisible
		{
			get
			{
				return _imgVisible;
			}
			set
			{
				_imgVisible = value;
			}
		}

		public string ImgLink
		{
			get
			{
				return _imgLink;
			}
			set
			{
				_imgLink = value;
			}
		}

		public string ImgType
		{
			get
			{
				return _imgType;
			}
			set
			{
				_imgType = value;
			}
		}

		public string ImgKeydown
		{
			get
			{
				return _imgKeydown;
			}
			set
			{
				_imgKeydown = value;
			}
		}

		public int ID
		{
			get
			{
				return _id;
			}
			set
			{
				SetValue(ref _id, value, isNotify: true, "ID");
			}
		}

		public int EventId
		{
			get
			{
				return _eventId;
			}
			set
			{
				SetValue(ref _eventId, value, isNotify: true, "EventId");
			}
		}

		public bool Keydown
		{
			get
			{
				return _keydown;
			}
			set
			{
				SetValue(ref _keydown, value, isNotify: true, "Keydown");
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetValue(ref _name, value, isNotify: true, "Name");
			}
		}

		public int Keycode
		{
			get
			{
				return _keyCode;
			}
			set
			{
				SetValue(ref _keyCode, value, isNotify: true, "Keycode");
			}
		}

		public int KeyState
		{
			get
			{
				return _keyState;
			}
			set
			{
				SetValue(ref _keyState, value, isNotify: true, "KeyState");
			}
		}

		public byte RawData
		{
			get
			{
				return _rawData;
			}
			set
			{
				SetValue(ref _rawData, value, isNotify: true, "RawData");
			}
		}

		public bool Show
		{
			get
			{
				return _show;
			}
			set
			{
				_show = value;
				SetImages(value);
				// Notifying with an empty name makes bindings re-read every property, including
				// the silent image paths that SetImages just set.
				NotifyPropertyChanged("");
			}
		}

		public Visibility EyeVisible
		{
			get
			{
				return _eyeVisible;
			}
			set
			{
				SetValue(ref _eyeVisible, value, isNotify: true, "EyeVisible");
			}
		}

		public Visibility LinkVisible
		{
			get
			{
				return _linkVisible;
			}
			set
			{
				SetValue(ref _linkVisible, value, isNotify: true, "LinkVisible");
			}
		}

		public Visibility DelayVisible
		{
			get
			{
				return _delayVisible;
			}
			set
			{
				// The equality guard means the width is adjusted only on a real change: Visible
				// gives the delay box a minimum width of 50, and any other value gives 0.
				if (value != _delayVisible)
				{
					_delayVisible = value;
					if (value == Visibility.Visible)
					{
						DelayTextBoxMinWidth = 50;
					}
					else
					{
						DelayTextBoxMinWidth = 0;
					}
					NotifyPropertyChanged("DelayVisible");
				}
			}
		}

		public Visibility InvalidVisible
		{
			get
			{
				return _invalidVisible;
			}
			set
			{
				SetValue(ref _invalidVisible, value, isNotify: true, "InvalidVisible");
			}
		}

		public string InvalidTip
		{
			get
			{
				return _invalidTip;
			}
			set
			{
				SetValue(ref _invalidTip, value, isNotify: true, "InvalidTip");
			}
		}

		public int DelayTextBoxMinWidth
		{
			get
			{
				return delayTextBoxMinWidth;
			}
			set
			{
				SetValue(ref delayTextBoxMinWidth, value, isNotify: true, "DelayTextBoxMinWidth");
			}
		}

		public string DelayText
		{
			get
			{
				return _delayText;
			}
			set
			{
				SetValue(ref _delayText, value, isNotify: true, "DelayText");
			}
		}

		public float DelayValue
		{
			get
			{
				return _delayValue;
			}
			set
			{
				SetValue(ref _delayValue, value, isNotify: true, "DelayValue");
				// Keeps the text copy in step, e.g. 2.5f gives "2.5"; writing DelayText directly
				// does not update DelayValue.
				DelayText = $"{value}";
			}
		}

		public float DelayValue2
		{
			get
			{
				return _delayValue2;
			}
			set
			{
				SetValue(ref _delayValue2, value, isNotify: true, "DelayValue2");
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// Link visibility is set from the incoming value before it is stored, so it is
				// refreshed on every assignment.
				SetLinkVisible(value);
				SetValue(ref _isSelected, value, isNotify: true, "IsSelected");
			}
		}

		public int LinkId
		{
			get
			{
				return _linkId;
			}
			set
			{
				SetValue(ref _linkId, value, isNotify: true, "LinkId");
			}
		}

		public short PosX
		{
			get
			{
				return _posX;
			}
			set
			{
				// Position and the colour strings are stored without notifying bindings.
				SetValue(ref _posX, value, isNotify: false, "PosX");
			}
		}

		public short PosY
		{
			get
			{
				return _posY;
			}
			set
			{
				SetValue(ref _posY, value, isNotify: false, "PosY");
			}
		}

		public string DragColorString
		{
			get
			{
				return _dragColorString;
			}
			set
			{
				SetValue(ref _dragColorString, value, isNotify: false, "DragColorString");
			}
		}

		public string SelectedColorString
		{
			get
			{
				return _selectedColorString;
			}
			set
			{
				SetValue(ref _selectedColorString, value, isNotify: false, "SelectedColorString");
			}
		}

		public string HoverColorString
		{
			get
			{
				return _hoverColorString;
			}
			set
			{
				SetValue(ref _hoverColorString, value, isNotify: false, "HoverColorString");
			}
		}

		public MacroData()
		{
			EyeVisible = Visibility.Collapsed;
			LinkVisible = Visibility.Collapsed;
			LinkId = -1;
			// Without a theme, drag and hover share the secondary colour and selection uses the
			// theme colour, which is the same pair SetTheme gives Light mode.
			HoverColorString = (DragColorString = CustomColor.COLOR_SECONDARY.ToString());
			SelectedColorString = CustomColor.COLOR_THEME.ToString();
			DelayValue = 0f;
			// Because _delayVisible starts at Visible, this assignment passes the change check and
			// sets the minimum width to 0.
			DelayVisible = Visibility.Collapsed;
		}

		public MacroData(Theme theme)
		{
			EyeVisible = Visibility.Collapsed;
			LinkVisible = Visibility.Collapsed;
			LinkId = -1;
			DragColorString = CustomColor.COLOR_SECONDARY.ToString();
			DelayValue = 0f;
			DelayVisible = Visibility.Collapsed;
			SetTheme(theme);
		}

		public MacroData(Theme theme, int eventId, string name)
		{
			EyeVisible = Visibility.Collapsed;
			LinkVisible = Visibility.Collapsed;
			LinkId = -1;
			EventId = eventId;
			Name = name;
			// EventId is assigned before Show so that SetImages picks the icons for this event
			// type; the parameterless and theme-only constructors never set Show, which leaves the
			// image paths null.
			Show = true;
			DelayValue = 0f;
			DelayVisible = Visibility.Collapsed;
			SetTheme(theme);
		}

		public MacroData(int eventId, string name)
		{
			EyeVisible = Visibility.Collapsed;
			LinkVisible = Visibility.Collapsed;
			LinkId = -1;
			EventId = eventId;
			Name = name;
			Show = true;
			DelayValue = 0f;
			DelayVisible = Visibility.Collapsed;
		}

		public object Clone()
		{
			return null;
		}

		public void SetTheme(Theme theme)
		{
			ThisTheme = theme.Mode;
			// Light mode uses the theme colour for selection and the secondary colour for hover;
			// every other mode swaps them.
			SelectedColorString = ((ThisTheme == ThemeColorIndex.Light) ? CustomColor.COLOR_THEME.ToString() : CustomColor.COLOR_SECONDARY.ToString());
			HoverColorString = ((ThisTheme == ThemeColorIndex.Light) ? CustomColor.COLOR_SECONDARY.ToString() : CustomColor.COLOR_THEME.ToString());
		}

		private string GetIcon(string key, bool isEnable)
		{
			// Builds a WPF pack URI into the item icon folder as key plus normal.png or
			// disable.png; e.g. key Mouse with isEnable false ends in Mousedisable.png.
			string uriString = (isEnable ? $"pack://application:,,,/UiLib;Component/images/macro/item/{key}normal.png" : $"pack://application:,,,/UiLib;Component/images/macro/item/{key}disable.png");
			return uriString;
		}

		private void SetLinkVisible(bool isSelected)
		{
			// Only event ids 1, 4 and 5 can show the link icon, and only while selected; for all
			// other ids it stays Hidden.
			if (1 == EventId || EventId == 4 || EventId == 5)
			{
				LinkVisible = ((!isSelected) ? Visibility.Hidden : Visibility.Visible);
			}
			else
			{
				LinkVisible = Visibility.Hidden;
			}
		}

		public void SetImages(bool isVisible)
		{
			_show = isVisible;
			// EventId is cast to EventIndex; cases with no body, and ids outside the listed cases,
			// keep whatever icon paths were set before.
			switch ((EventIndex)EventId)
			{
			case EventIndex.BUTTON:
				ImgType = GetIcon("Mouse", isVisible);
				// For button and wheel events, the stored key-down flag picks between the press
				// and release icons.
				ImgKeydown = (_keydown ? GetIcon("Keydown", isVisible) : GetIcon("KeyUp", isVisible));
				// The link icon is written straight to the field, so no notification comes from
				// here.
				_imgLink = GetIcon("Link", isVisible);
				break;
			case EventIndex.WHEEL:
				ImgType = GetIcon("Mouse", isVisible);
				ImgKeydown = (_keydown ? GetIcon("ScrollDown", isVisible) : GetIcon("ScrollUp", isVisible));
				break;
			case EventIndex.CURSOR:
				ImgType = GetIcon("Mouse", isVisible);
				ImgKeydown = GetIcon("MouseMove", isVisible);
				break;
			case EventIndex.KEY_MAKE:
				ImgType = GetIcon("Keyboard", isVisible);
				ImgKeydown = GetIcon("Keydown", isVisible);
				_imgLink = GetIcon("Link", isVisible);
				break;
			case EventIndex.KEY_BREAK:
				ImgType = GetIcon("Keyboard", isVisible);
				ImgKeydown = GetIcon("Keyup", isVisible);
				_imgLink = GetIcon("Link", isVisible);
				break;
			case EventIndex.DELAY_1:
			case EventIndex.DELAY_2:
			case EventIndex.DELAY_3:
			case EventIndex.DELAY_RND:
				ImgType = GetIcon("Delay", isVisible);
				break;
			case EventIndex.NA:
				break;
			case EventIndex.POWER_MAKE:
				break;
			case EventIndex.POWER_BREAK:
				break;
			case EventIndex.MEDIA_MAKE:
				break;
			case EventIndex.MEDIA_BREAK:
				break;
			case EventIndex.DIGITIZER:
				break;
			case EventIndex.END:
				break;
			}
			ImgVisible = (_show ? $"pack://application:,,,/UiLib;Component/images/macro/item/visiblenormal.png" : $"pack://application:,,,/UiLib;Component/images/macro/item/visibledisable.png");
			// The eye toggle is hidden after every icon refresh, whatever isVisible is.
			EyeVisible = Visibility.Hidden;
		}
	}
}
