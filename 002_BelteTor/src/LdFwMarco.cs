/*
 * Describes a firmware macro as an id, a name and an ordered list of items, each carrying an id, a
 * key id and the delays before and after it.
 */
using System;
using System.Collections.Generic;

namespace BelteTor
{
	[Serializable]
	public class LdFwMarco
	{
		private short _macroId;

		private List<LdMacroItem> _macroItems;

		private string _name;

		public short MacroId
		{
			get
			{
				return _macroId;
			}
			set
			{
				_macroId = value;
			}
		}

		public List<LdMacroItem> MacroItems
		{
			get
			{
				return _macroItems;
			}
			set
			{
				_macroItems = value;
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
				_name = value;
			}
		}

		public LdFwMarco()
		{
			// Starting with an empty list lets callers add items without a null check, though the
			// setter can still replace or null it.
			MacroItems = new List<LdMacroItem>();
		}

		public class LdMacroItem
		{
			public int ID;

			public int KeyId;

			public ushort PreDelay;

			public ushort PostDelay;

			public LdMacroItem(int id, int keyId, ushort preDelay, ushort postDelay)
			{
				ID = id;
				KeyId = keyId;
				PreDelay = preDelay;
				PostDelay = postDelay;
			}
		}
	}
}
