/*
 * Summary of one macro for lists and for the package file: index and name for display, ids, key
 * binding, item count, firmware type and play settings. Every property except FwType raises a
 * change notification through SetValue.
 */
using System;
using ToolLibrary;

namespace BelteTor
{
	[Serializable]
	public class MacroInfo : NotificationBase
	{
		private string _index;

		private string _name;

		private int _id;

		/// <summary>
		/// MacroPackage stores this value as byte 11 of a package file and reads it back from
		/// there.
		/// </summary>
		private byte _theId;

		private int _binding;

		private string _bindingKey;

		private int _itemCount;

		private string _itemKey;

		private FirmwareType _fwType;

		private byte _playMode;

		/// <summary>
		/// Only the low 16 bits survive a package round trip, written big-endian; e.g. 300 is
		/// stored as 0x01 0x2C.
		/// </summary>
		private int _playTime;

		public string Index
		{
			get
			{
				return _index;
			}
			set
			{
				SetValue(ref _index, value, isNotify: true, "Index");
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

		public byte TheId
		{
			get
			{
				return _theId;
			}
			set
			{
				SetValue(ref _theId, value, isNotify: true, "TheId");
			}
		}

		public int Binding
		{
			get
			{
				return _binding;
			}
			set
			{
				SetValue(ref _binding, value, isNotify: true, "Binding");
			}
		}

		public string BindingKey
		{
			get
			{
				return _bindingKey;
			}
			set
			{
				SetValue(ref _bindingKey, value, isNotify: true, "BindingKey");
			}
		}

		public int ItemCount
		{
			get
			{
				return _itemCount;
			}
			set
			{
				SetValue(ref _itemCount, value, isNotify: true, "ItemCount");
			}
		}

		public string ItemKey
		{
			get
			{
				return _itemKey;
			}
			set
			{
				SetValue(ref _itemKey, value, isNotify: true, "ItemKey");
			}
		}

		/// <summary>
		/// The firmware type is set without notifying bindings.
		/// </summary>
		public FirmwareType FwType { get => _fwType; set => _fwType = value; }

		public byte PlayMode
		{
			get
			{
				return _playMode;
			}
			set
			{
				SetValue(ref _playMode, value, isNotify: true, "PlayMode");
			}
		}

		public int PlayTime
		{
			get
			{
				return _playTime;
			}
			set
			{
				SetValue(ref _playTime, value, isNotify: true, "PlayTime");
			}
		}

		/// <summary>
		/// Leaves every field at its default; MacroPackage creates one this way and fills it while
		/// reading a file.
		/// </summary>
		public MacroInfo()
		{
		}

		public MacroInfo(string index, string name, int id, byte theId)
		{
			Index = index;
			Name = name;
			ID = id;
			TheId = theId;
		}
	}
}
