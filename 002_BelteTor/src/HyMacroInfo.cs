/*
 * Holds a key code, flag and delay for one macro step and packs them into one 32-bit word.
 * ComboData changes only when a pack method runs, so set the properties first.
 */
namespace BelteTor
{
	public class HyMacroInfo
	{
		private short _keyCode;

		private byte _keyFlag;

		private short _delayValue;

		private int _comboData;

		public short KeyCode
		{
			get
			{
				return _keyCode;
			}
			set
			{
				_keyCode = value;
			}
		}

		public byte KeyFlag
		{
			get
			{
				return _keyFlag;
			}
			set
			{
				_keyFlag = value;
			}
		}

		public short DelayValue
		{
			get
			{
				return _delayValue;
			}
			set
			{
				_delayValue = value;
			}
		}

		public int ComboData => _comboData;

		public HyMacroInfo(byte keyCode, byte keyFlag, short delay)
		{
			KeyCode = keyCode;
			KeyFlag = keyFlag;
			DelayValue = delay;
			GetComboData();
		}

		public HyMacroInfo()
		{
		}

		public void GetComboData()
		{
			// Bits 28-31 take the flag's low 4 bits, bits 16-27 the delay's low 12 bits, and bits
			// 0-15 the key code; e.g. flag 1, delay 5 and key 0x41 give 0x10050041.
			_comboData = (int)((KeyFlag << 28) & 0xF0000000L) | ((DelayValue << 16) & 0xFFF0000) | (KeyCode & 0xFFFF);
		}

		public void GetComboDataOHID()
		{
			// Shifting by 30 keeps only the flag's low 2 bits, in bits 30-31; e.g. flag 1 gives
			// 0x40000000 in the top bits.
			_comboData = (int)((KeyFlag << 30) & 0xF0000000L) | ((DelayValue << 16) & 0xFFF0000) | (KeyCode & 0xFFFF);
		}
	}
}
