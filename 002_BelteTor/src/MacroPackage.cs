/*
 * Converts a macro, its MacroInfo plus the list of MacroData items, to and from a byte file. The
 * file holds a seven-byte tag, a three-byte version and header fields. These are followed by the
 * UTF-16 name with a one-byte length, a four-byte big-endian frame length, the frame built by
 * MacroBase, and one show flag per item. Reading checks the tag, version and lengths, lets
 * MacroBase parse the frame into events and converts each event into a MacroData. It then links
 * paired items and applies the show flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UiLibrary;

namespace BelteTor
{
	[Serializable]
	public class MacroPackage
	{
		/// <summary>
		/// Byte offsets of the header fields in the current layout; the Index slot holds TheId, and
		/// PlayTime spans two bytes.
		/// </summary>
		private enum MacroFilePos : byte
		{
			Start = 0,
			Version = 7,
			FwType = 10,
			Index = 11,
			PlayMode = 12,
			PlayTime = 13,
			NameLen = 15,
			Name = 16
		}

		/// <summary>
		/// Current format version; the reader packs it as 1&lt;&lt;8 | 0&lt;&lt;4 | 0 = 256, which
		/// meets its minimum.
		/// </summary>
		private static byte[] macroVer = new byte[3] { 1, 0, 0 };

		public MacroInfo macroInfo = new MacroInfo();

		public ObservableCollection<MacroData> macroData = new ObservableCollection<MacroData>();

		/// <summary>
		/// Older layout with a 12-byte header and no play mode or play time. Its version (0.0.1)
		/// packs below 256, so ByteToMacroPackage rejects it with 2.
		/// </summary>
		public static byte[] MacroPackageToByte(MacroPackage pkg)
		{
			byte[] bytes = Encoding.Unicode.GetBytes(pkg.macroInfo.Name);
			int name_len = bytes.Length;
			MacroBase macroBase = MacroBase.MacroPakege2MacroBase(pkg, false);
			int frame_len = macroBase.Data.Length;
			int cnt = pkg.macroData.Count;
			byte[] buf = new byte[12 + name_len + 4 + frame_len + cnt];
			buf[0] = 84;
			buf[1] = 71;
			buf[2] = 77;
			buf[3] = 97;
			buf[4] = 99;
			buf[5] = 114;
			buf[6] = 111;
			buf[7] = 0;
			buf[8] = 0;
			buf[9] = 1;
			buf[10] = pkg.macroInfo.TheId;
			buf[11] = (byte)name_len;
			for (int j = 0; j < name_len; j++)
			{
				buf[12 + j] = bytes[j];
			}
			buf[12 + name_len] = (byte)((frame_len >> 24) & 0xFF);
			buf[12 + name_len + 1] = (byte)((frame_len >> 16) & 0xFF);
			buf[12 + name_len + 2] = (byte)((frame_len >> 8) & 0xFF);
			buf[12 + name_len + 3] = (byte)(frame_len & 0xFF);
			for (int i = 0; i < frame_len; i++)
			{
				buf[12 + name_len + 4 + i] = macroBase.Data[i];
			}
			for (int k = 0; k < cnt; k++)
			{
				buf[12 + name_len + 4 + frame_len + k] = (byte)((pkg.macroData[k].Show ? 1u : 0u) & 0xFFu);
			}
			return buf;
		}

		public static byte[] MacroPackageToByte(MacroPackage pkg, FirmwareType fwType)
		{
			byte[] bytes = Encoding.Unicode.GetBytes(pkg.macroInfo.Name);
			int name_len = bytes.Length;
			MacroBase macroBase = MacroBase.MacroPakege2MacroBase(pkg, false);
			int frame_len = macroBase.Data.Length;
			int cnt = pkg.macroData.Count;
			byte[] tmpBuf = Encoding.ASCII.GetBytes("TGMacro");
			// The size is the header, the name, four length bytes, the frame and one flag per
			// item; e.g. a two-character name (4 bytes), a 10-byte frame and 3 items give
			// 16+4+4+10+3 = 37.
			byte[] buf = new byte[16 + name_len + 4 + frame_len + cnt];
			Buffer.BlockCopy(tmpBuf, 0, buf, 0, tmpBuf.Length);
			buf[7] = macroVer[0];
			buf[8] = macroVer[1];
			buf[9] = macroVer[2];
			buf[10] = (byte)fwType;
			buf[11] = pkg.macroInfo.TheId;
			buf[12] = pkg.macroInfo.PlayMode;
			// Play time is written big-endian in two bytes, so only its low 16 bits are kept.
			buf[13] = (byte)((pkg.macroInfo.PlayTime >> 8) & 0xFF);
			buf[14] = (byte)(pkg.macroInfo.PlayTime & 0xFF);
			// The name length takes one byte, so the UTF-16 name must encode to at most 255 bytes.
			buf[15] = (byte)name_len;
			for (int j = 0; j < name_len; j++)
			{
				buf[16 + j] = bytes[j];
			}
			buf[16 + name_len] = (byte)((frame_len >> 24) & 0xFF);
			buf[16 + name_len + 1] = (byte)((frame_len >> 16) & 0xFF);
			buf[16 + name_len + 2] = (byte)((frame_len >> 8) & 0xFF);
			buf[16 + name_len + 3] = (byte)(frame_len & 0xFF);
			for (int i = 0; i < frame_len; i++)
			{
				buf[16 + name_len + 4 + i] = macroBase.Data[i];
			}
			for (int k = 0; k < cnt; k++)
			{
				// Each item's Show state is written as 1 or 0, in list order.
				buf[16 + name_len + 4 + frame_len + k] = (byte)((pkg.macroData[k].Show ? 1u : 0u) & 0xFFu);
			}
			return buf;
		}

		public static uint ByteToMacroPackage(byte[] buf, ref MacroPackage pkg, Theme theme)
		{
			int totalBytes = buf.Length;
			// Returns 1 when the buffer is shorter than 11 bytes or lacks the seven tag bytes.
			if (totalBytes < 11 || buf[0] != 84 || buf[1] != 71 || buf[2] != 77 || buf[3] != 97 || buf[4] != 99 || buf[5] != 114 || buf[6] != 111)
			{
				return 1u;
			}
			// Version bytes are combined as major<<8 | minor<<4 | patch; 1,0,0 gives 256 and is
			// accepted, while 0,0,1 gives 1 and returns 2.
			if ((buf[7] << 8 | buf[8] << 4 | buf[9]) >= 256)
			{
				// The minimum of 20 is the 16-byte header plus the 4-byte frame length, and the
				// name must fit as well; e.g. a name length of 4 needs at least 24 bytes.
				if (totalBytes < 20 || 20 + buf[15] > totalBytes)
				{
					return 1u;
				}
				// A null pkg is replaced with a new one only after the header passes; parsed items
				// are appended to whatever pkg.macroData already holds.
				if (pkg == null)
				{
					pkg = new MacroPackage();
				}
				pkg.macroInfo.FwType = (FirmwareType)buf[10];
			}
			else
			{
				return 2u;
			}
			pkg.macroInfo.TheId = buf[11];
			pkg.macroInfo.PlayMode = buf[12];
			pkg.macroInfo.PlayTime = (buf[13] << 8) | buf[14];
			pkg.macroInfo.Name = Encoding.Unicode.GetString(buf, 16, buf[15]);
			MacroBase macroBase = new MacroBase();
			macroBase.ID = buf[11];
			macroBase.Name = new byte[buf[15]];
			Buffer.BlockCopy(buf, 16, macroBase.Name, 0, buf[15]);
			int pos = 16 + buf[15];
			macroBase.Size = (uint)((buf[pos] << 24) | (buf[pos + 1] << 16) | (buf[pos + 2] << 8) | buf[pos + 3]);
			pos += 4;
			// Returns 1 if the declared frame size runs past the end of the buffer.
			if (macroBase.Size > (uint)(totalBytes - pos))
			{
				return 1u;
			}
			macroBase.Data = new byte[macroBase.Size];
			Buffer.BlockCopy(buf, pos, macroBase.Data, 0, (int)macroBase.Size);
			macroBase.parse_macro_data();
			int eventIndex = 0;
			int durationIndex = 0;
			Dictionary<int, int> linkList = new Dictionary<int, int>();
			Dictionary<int, int> releaseLinkList = new Dictionary<int, int>();
			for (int j = 0; j < macroBase.EventList.Count; j++)
			{
				// Each event is converted together with the id of the event after it, or 0 for the
				// last one; null results are dropped, and durationIndex counts only the items that
				// were added.
				int next_evt = 0;
				if (j + 1 < macroBase.EventList.Count)
				{
					next_evt = macroBase.EventList[j + 1].evt_id;
				}
				MacroData item2 = MacroBase.MacroItem2MacroData(macroBase.EventList[j], next_evt, pkg.macroData, durationIndex, ref eventIndex, ref linkList, ref releaseLinkList, theme);
				if (item2 != null)
				{
					pkg.macroData.Add(item2);
					durationIndex++;
				}
			}
			foreach (KeyValuePair<int, int> item3 in linkList)
			{
				// Link pairs are made two-way, so each item of a pair gets the other's index.
				pkg.macroData[item3.Key].LinkId = item3.Value;
				pkg.macroData[item3.Value].LinkId = item3.Key;
			}
			pos += (int)macroBase.Size;
			// Bytes after the frame are show flags in item order; flags beyond the item count are
			// ignored, and items without a flag keep their current Show.
			for (int k = 0; k < totalBytes - pos; k++)
			{
				if (pkg.macroData.Count > k)
				{
					pkg.macroData[k].Show = buf[pos + k] != 0;
				}
			}
			return 0u;
		}
	}
}
