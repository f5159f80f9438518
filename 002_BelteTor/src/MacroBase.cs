/*
 * Converts macros between three forms: a packed byte stream of variable-length records, each led
 * by an EventIndex byte; flat MacroRecodrItem lists decoded from that stream; and MacroData
 * entries shown and edited in the UI. MacroPakege2MacroBase encodes a MacroPackage into Data and
 * then calls parse_macro_data, so EventList mirrors the bytes. The MacroItem2MacroData methods
 * turn decoded items back into MacroData, threading a mouse-button state and two dictionaries
 * through successive calls so that key and button releases are paired with their presses. The Copy
 * methods clone a MacroData collection and rebuild its language-dependent names, and three of them
 * also set InvalidVisible per entry. MacroData2HyMacroInfoFormat maps entries to HyMacroInfo
 * records, and every multi-byte value in the stream is stored high byte first.
 */
using LangLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text;
using System.Windows;
using ToolLibrary;
using UiLibrary;
using Point = System.Drawing.Point;

namespace BelteTor
{
    /// <summary>
    /// Holds one macro: its id, a name buffer, the raw record bytes in Data with their count in
    /// Size, play settings, and the decoded EventList. EventList is only current after
    /// parse_macro_data has run over Data.
    /// </summary>
    public class MacroBase
    {
        private byte _id;
        /// <summary>
        /// Number of bytes of Data that parse_macro_data walks. Every constructor sets it to Data's
        /// length, so changing one without the other puts decoding out of step with the buffer.
        /// </summary>
        private uint _size;
        private List<MacroRecodrItem> _eventList;
        private byte _playMode;
        private int _playTime;

        /// <summary>
        /// Extension for saved macro files, given without a leading dot.
        /// </summary>
        public static readonly string FILE_EXT = "macro"; 
        /// <summary>
        /// One decoded record. evt_id is the EventIndex byte, and d1 to d5 are the payload bytes in
        /// stream order, with any unused ones left at zero. str is a readable summary; the instance
        /// parser always fills it, while the static parser fills it only for the error item.
        /// </summary>
        public struct MacroRecodrItem
        {
            public byte evt_id;
            public byte d1;
            public byte d2;
            public byte d3;
            public byte d4;
            public byte d5;

            public string str;
        }

        /// <summary>
        /// Text keys indexed by button number. The first five entries follow MOUSE_BUTTON order
        /// (left, right, middle, backward, forward), so the index produced by GetPowers or by
        /// Keycode - 0x100 picks the label. An index of nine or more falls outside the array.
        /// </summary>
        public static LangKey[] MouseButtonLangKey= new LangKey[]
        {
          LangKey.dar_mouse_left, LangKey.dar_mouse_right, LangKey.dar_mouse_middle, LangKey.dar_mouse_backward, LangKey.dar_mouse_forward,
          LangKey.scroll_up,LangKey.scroll_down, LangKey.scroll_left, LangKey.scroll_right
        };

        /// <summary>
        /// Pairs a byte value with its display string.
        /// </summary>
        private struct LIST_TRING_PARAM
        {
            public byte value;
            public string str;

            public LIST_TRING_PARAM(byte value, string str)
            {
                this.value = value;
                this.str = str;
            }
        }

        /// <summary>
        /// Button numbers double as bit positions in the button-state byte: left is bit 0 (value
        /// 1), right bit 1 (2), middle bit 2 (4), backward bit 3 (8) and forward bit 4 (16).
        /// MacroPakege2MacroBase sets these bits and GetPowers reads them back, so reordering the
        /// members changes the encoding.
        /// </summary>
        public enum MOUSE_BUTTON
        {
            left,
            right,
            middle,
            backward,
            forward,
            wheel,
            horizontalWheel,
        }

        /// <summary>
        /// Macro name bytes. By default this is a zeroed 128-byte buffer; otherwise it holds the
        /// UTF-16 little-endian encoding of the given name, two bytes per code unit and not padded
        /// to 128.
        /// </summary>
        public byte[] Name;
        /// <summary>
        /// Packed record stream decoded by parse_macro_data. Its length equals Size after any
        /// constructor.
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// Empty macro: Size is 0 and Data is empty, so parse_macro_data adds no items.
        /// </summary>
        public MacroBase()
        {
            this.ID = 0;
            this.Name = new byte[128];
            this.EventList = new List<MacroRecodrItem>();
            this.Size = 0;
            this.Data = new byte[0];
        }

        /// <summary>
        /// Allocates a zero-filled Data of size bytes, which the caller fills before calling
        /// parse_macro_data.
        /// </summary>
        public MacroBase(byte id, uint size)
        {
            this.ID = id;
            this.Data = new byte[size];
            this.Name = new byte[128];
            this.EventList = new List<MacroRecodrItem>();
            this.Size = size;
        }
        /// <summary>
        /// Same as the two-argument constructor, but a non-empty name is encoded as UTF-16; a null
        /// or empty name leaves the zeroed 128-byte buffer.
        /// </summary>
        public MacroBase(byte id, uint size, string name)
        {
            this.ID = id;
            this.Data = new byte[size];
            if(name != null && name.Length > 0)
                this.Name = Encoding.Unicode.GetBytes(name);
            else
                this.Name = new byte[128];
            this.EventList = new List<MacroRecodrItem>();
            this.Size = size;
        }
        public byte ID { get => _id; set => _id = value; }
        public uint Size { get => _size; set => _size = value; }
        public List<MacroRecodrItem> EventList { get => _eventList; set => _eventList = value; }
        /// <summary>
        /// MacroPakege2MacroBase copies PlayMode and PlayTime from the package's macroInfo after
        /// building the macro.
        /// </summary>
        public byte PlayMode { get => _playMode; set => _playMode = value; }
        public int PlayTime { get => _playTime; set => _playTime = value; }

        /// <summary>
        /// Rebuilds EventList by walking Data from index 0. Each step reads the event byte, copies
        /// the payload into an item, formats str and advances by the record length: 2 for buttons,
        /// keys, wheel, power and DELAY_1; 3 for DELAY_2 and media; 4 for DELAY_3; 5 for CURSOR and
        /// DELAY_RND; 6 for DIGITIZER. Each record must fit inside Data, or the payload indexing
        /// throws. Example: the bytes DELAY_2, 0x01, 0x2C give one item reading "Delay = 300ms".
        /// </summary>
        public void parse_macro_data()
        {
            // Cleared first, so a repeated call replaces the list instead of appending to it.
            this.EventList.Clear();
            uint idx = 0;
            while (idx < this.Size)
            {
                uint len = 0;
                MacroRecodrItem item = new MacroRecodrItem();

                // The byte is cast straight to EventIndex. A value that matches no case goes to
                // default, which records an error item and ends the walk.
                switch ((EventIndex)this.Data[idx])
                {
                    case EventIndex.BUTTON:
                        {
                            len = 2;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.str = $"Mouse Button {item.d1}";
                            break;
                        }
                    case EventIndex.CURSOR:
                        {
                            len = 5;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.d2 = this.Data[idx + 2];
                            item.d3 = this.Data[idx + 3];
                            item.d4 = this.Data[idx + 4];
                            // Coordinates are signed 16-bit big-endian values. The Int16 cast
                            // makes anything at or above 0x8000 negative: d1=0xFF, d2=0xFE gives
                            // (Int16)0xFFFE = -2, which round-trips the encoder's output for -2.
                            Int16 pos_x = (Int16)((item.d1 << 8) | item.d2);
                            Int16 pos_y = (Int16)((item.d3 << 8) | item.d4);
                            item.str = $"Cursor [x, y] = [{pos_x} , {pos_y}]";
                            break;
                        }

                    case EventIndex.DELAY_1:
                        {
                            len = 2;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];

                            UInt32 v = item.d1;
                            item.str = $"Delay = {v}ms";
                            break;
                        }
                    case EventIndex.DELAY_2:
                        {
                            len = 3;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.d2 = this.Data[idx + 2];

                            // Big-endian 16-bit value: d1=0x01 and d2=0x2C give 256 + 44 = 300.
                            UInt32 v = (UInt32)item.d1 << 8 | item.d2;
                            item.str = $"Delay = {v}ms";
                            break;
                        }
                    case EventIndex.DELAY_3:
                        {
                            len = 4;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.d2 = this.Data[idx + 2];
                            item.d3 = this.Data[idx + 3];

                            // Big-endian 24-bit value: the bytes 0x01, 0x11, 0x70 give 65536 +
                            // 4352 + 112 = 70000.
                            UInt32 v = (UInt32)(item.d1 << 16) | (UInt32)item.d2 << 8 | item.d3;
                            item.str = $"Delay = {v}ms";
                            break;
                        }
                    case EventIndex.DELAY_RND:
                        {
                            len = 5;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.d2 = this.Data[idx + 2];
                            item.d3 = this.Data[idx + 3];
                            item.d4 = this.Data[idx + 4];

                            // The first bound comes from d1 and d2, the second from d3 and d4.
                            // This matches the order in which the encoder writes Value1 and then
                            // Value2.
                            UInt32 v1 = (UInt32)item.d1 << 8 | item.d2;
                            UInt32 v2 = (UInt32)item.d3 << 8 | item.d4;
                            item.str = $"Delay Random = [{v1} , {v2}]ms";
                            break;
                        }
                    case EventIndex.DIGITIZER:
                        {
                            len = 6;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.d2 = this.Data[idx + 2];
                            item.d3 = this.Data[idx + 3];
                            item.d4 = this.Data[idx + 4];
                            item.d5 = this.Data[idx + 5];

                            // d1 is the tip byte; d2-d3 and d4-d5 are two unsigned 16-bit
                            // big-endian coordinates.
                            UInt32 v1 = (UInt32)item.d2 << 8 | item.d3;
                            UInt32 v2 = (UInt32)item.d4 << 8 | item.d5;
                            item.str = $"Digitizer: tip = {item.d1} at [{v1} , {v2}]ms";
                            break;
                        }
                    // Terminator: len stays 0 and idx jumps to Size, so the loop exits after this
                    // pass. The item is still added with evt_id left at its default, so a
                    // terminated stream leaves a "The End" item last in EventList.
                    case EventIndex.NA:
                    case EventIndex.END:
                        {
                            item.str = "The End";
                            idx = this.Size;
                        }
                        break;

                    case EventIndex.KEY_BREAK:
                        {
                            len = 2;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.str = $"Key Break {KeysOperator.GetKeyString(item.d1)}";
                        }
                        break;

                    case EventIndex.KEY_MAKE:
                        {
                            len = 2;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.str = $"Key Make {KeysOperator.GetKeyString(item.d1)}";
                        }
                        break;

                    case EventIndex.MEDIA_BREAK:
                        {
                            len = 3;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.d2 = this.Data[idx + 2];

                            UInt32 v = (UInt32)item.d1 << 8 | item.d2;
                            item.str = $"Media Break{v}";
                        }
                        break;

                    case EventIndex.MEDIA_MAKE:
                        {
                            len = 3;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.d2 = this.Data[idx + 2];

                            UInt32 v = (UInt32)item.d1 << 8 | item.d2;
                            item.str = $"Media Make{v}";
                        }
                        break;

                    case EventIndex.POWER_BREAK:
                        {
                            len = 2;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.str = $"Power Break {item.d1}";
                        }
                        break;

                    case EventIndex.POWER_MAKE:
                        {
                            len = 2;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.str = $"Power Make {item.d1}";
                        }
                        break;

                    case EventIndex.WHEEL:
                        {
                            len = 2;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.str = $"Scroll Wheel {item.d1}";
                        }
                        break;

                    case EventIndex.BUTTON_MAKE:
                        {
                            len = 2;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.str = $"Mouse Button {item.d1}Down";
                        }
                        break;

                    case EventIndex.BUTTON_BREAK:
                        {
                            len = 2;
                            item.evt_id = this.Data[idx];
                            item.d1 = this.Data[idx + 1];
                            item.str = $"Mouse Button {item.d1}Up";
                        }
                        break;

                    // An unknown event byte has no known length, so nothing after it can be
                    // framed. Parsing stops here, but the error item is still appended.
                    default:
                        item.str = "Some Error in the Data";
                        idx = this.Size;
                        break;
                }
                // In the terminator and error cases len is 0, but idx was already set to Size, so
                // the loop condition fails.
                idx += len;

                this.EventList.Add(item);
            }
        }

        /// <summary>
        /// Uses the same framing and record lengths as the instance parser, but reads a
        /// List&lt;byte&gt; and fills the caller's list with only evt_id and payload bytes. str
        /// stays null except on the error item. NA or END appends an item whose fields are all
        /// default and then stops.
        /// </summary>
        public static void parse_macro_data(List<byte> data, ref List<MacroRecodrItem> evt_List)
        {
            // The caller's list is cleared and refilled in place.
            evt_List.Clear();
            int Length = data.Count;
            int idx = 0;
            while (idx < Length)
            {
                int len = 0;
                MacroRecodrItem item = new MacroRecodrItem();

                switch ((EventIndex)data[idx])
                {
                    case EventIndex.BUTTON:
                        {
                            len = 2;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                            break;
                        }
                    case EventIndex.CURSOR:
                        {
                            len = 5;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                            item.d2 = data[idx + 2];
                            item.d3 = data[idx + 3];
                            item.d4 = data[idx + 4];
                            break;
                        }

                    case EventIndex.DELAY_1:
                        {
                            len = 2;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                            break;
                        }
                    case EventIndex.DELAY_2:
                        {
                            len = 3;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                            item.d2 = data[idx + 2];
                            break;
                        }
                    case EventIndex.DELAY_3:
                        {
                            len = 4;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                            item.d2 = data[idx + 2];
                            item.d3 = data[idx + 3];
                            break;
                        }
                    case EventIndex.DELAY_RND:
                        {
                            len = 5;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                            item.d2 = data[idx + 2];
                            item.d3 = data[idx + 3];
                            item.d4 = data[idx + 4];
                            break;
                        }
                    case EventIndex.DIGITIZER:
                        {
                            len = 6;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                            item.d2 = data[idx + 2];
                            item.d3 = data[idx + 3];
                            item.d4 = data[idx + 4];
                            item.d5 = data[idx + 5];
                            break;
                        }
                    case EventIndex.NA:
                    case EventIndex.END:
                        {
                            idx = Length;
                        }
                        break;

                    case EventIndex.KEY_BREAK:
                        {
                            len = 2;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                        }
                        break;

                    case EventIndex.KEY_MAKE:
                        {
                            len = 2;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                        }
                        break;

                    case EventIndex.MEDIA_BREAK:
                        {
                            len = 3;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                            item.d2 = data[idx + 2];
                        }
                        break;

                    case EventIndex.MEDIA_MAKE:
                        {
                            len = 3;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                            item.d2 = data[idx + 2];
                        }
                        break;

                    case EventIndex.POWER_BREAK:
                        {
                            len = 2;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                        }
                        break;

                    case EventIndex.POWER_MAKE:
                        {
                            len = 2;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                        }
                        break;

                    case EventIndex.WHEEL:
                        {
                            len = 2;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                        }
                        break;

                    case EventIndex.BUTTON_MAKE:
                        {
                            len = 2;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                        }
                        break;

                    case EventIndex.BUTTON_BREAK:
                        {
                            len = 2;
                            item.evt_id = data[idx];
                            item.d1 = data[idx + 1];
                        }
                        break;

                    default:
                        item.str = "Some Error in the Data";
                        idx = Length;
                        break;
                }
                idx += len;

                evt_List.Add(item);
            }
        }
        /// <summary>
        /// 求一个整数在2的幂次方下的前一个数
        /// </summary>
        private static int GetPowers(int n)
        {
            // Returns the index of the highest set bit: n of 1 or less gives 0, n of 2 or 3 gives
            // 1, and n of 16 gives 4. It is applied to the XOR of two button-state bytes, so it
            // names the highest-numbered button whose bit changed. Zero or a negative diff yields
            // 0, the left button.
            if (n <= 1)
                return 0;

            int t = n;
            int v = 0;
            // Finds the first shift that empties t. For n=5 (binary 101), t>>3 is 0, so v=3 and
            // the result is 2. For any positive int such a shift is found by i=31.
            for (int i = 1; i < 32; i++)
            {
                if ((t >> i) == 0)
                {
                    v = i;
                    break;
                }
            }
            return v - 1;
        }

        /// <summary>
        /// Encodes a MacroPackage's MacroData entries into the record stream, builds a MacroBase
        /// with the package's id and name, parses it, then copies PlayMode and PlayTime. Entries
        /// with Show false are skipped unless ignoreHideData is false. NA, power, media, digitizer
        /// and END entries emit no bytes. A button entry does not store a single button: it emits
        /// the running state of all tracked buttons after applying that entry's change.
        /// </summary>
        public static MacroBase MacroPakege2MacroBase(MacroPackage macroPkg, bool ignoreHideData = true)
        {
            ObservableCollection<MacroData> rawdata = macroPkg.macroData;
            byte id = macroPkg.macroInfo.TheId;

            int n = rawdata.Count;
            // An empty package still yields a one-byte, zeroed Data, so the result always has Size
            // 1 or more.
            if (n == 0)
            {
                MacroBase m = new MacroBase(id, 1, macroPkg.macroInfo.Name);
                m.parse_macro_data();
                m.PlayMode = macroPkg.macroInfo.PlayMode;
                m.PlayTime = macroPkg.macroInfo.PlayTime;
                return m;
            }

            // Running bitmask of held buttons, carried across entries in order, so each BUTTON
            // record holds the full state after that change. Example: left down, then right down,
            // then right up emits the state bytes 1, 3, 1.
            int btn_state = 0;
            List<byte> lData = new List<byte>();

            for (int i = 0; i < n; i++)
            {
                int evtID = rawdata[i].EventId;
                if (rawdata[i].Show == false && ignoreHideData == true)
                    continue;

                switch ((EventIndex)evtID)
                {
                    case EventIndex.NA:
                    case EventIndex.POWER_MAKE:
                    case EventIndex.POWER_BREAK:
                    case EventIndex.MEDIA_MAKE:
                    case EventIndex.MEDIA_BREAK:
                    case EventIndex.DIGITIZER:
                    case EventIndex.END:
                        break;

                    case EventIndex.BUTTON:
                        {
                            lData.Add((byte)evtID);
                            // Only keycodes whose bits 8 to 15 equal 0x01 (Keycode 0x100 to 0x1FF)
                            // are treated as mouse buttons, with the low byte holding a
                            // MOUSE_BUTTON value. Any other keycode emits the current btn_state
                            // unchanged.
                            if ((rawdata[i].Keycode & 0xFF00) == 0x100)
                            {
                                if ((rawdata[i].Keycode & 0xFF) == (int)MacroBase.MOUSE_BUTTON.left)
                                {
                                    // KeyState holds a full state mask, but only this button's own
                                    // bit is copied into btn_state. Other held buttons keep
                                    // whatever earlier entries set.
                                    if ((rawdata[i].KeyState & 1) == 1)
                                        btn_state |= 1;
                                    else
                                        btn_state &= ~1;
                                }
                                else if ((rawdata[i].Keycode & 0xFF) == (int)MacroBase.MOUSE_BUTTON.right)
                                {
                                    if ((rawdata[i].KeyState & 2) == 2)
                                        btn_state |= 2;
                                    else
                                        btn_state &= ~2;
                                }
                                else if ((rawdata[i].Keycode & 0xFF) == (int)MacroBase.MOUSE_BUTTON.middle)
                                {
                                    if ((rawdata[i].KeyState & 4) == 4)
                                        btn_state |= 4;
                                    else
                                        btn_state &= ~4;
                                }
                                else if ((rawdata[i].Keycode & 0xFF) == (int)MacroBase.MOUSE_BUTTON.forward)
                                {
                                    // Forward tests bit value 16 and backward tests 8, because
                                    // their MOUSE_BUTTON values 4 and 3 serve as bit positions.
                                    if ((rawdata[i].KeyState & 16) == 16)
                                        btn_state |= 16;
                                    else
                                        btn_state &= ~16;
                                }
                                else if ((rawdata[i].Keycode & 0xFF) == (int)MacroBase.MOUSE_BUTTON.backward)
                                {
                                    if ((rawdata[i].KeyState & 8) == 8)
                                        btn_state |= 8;
                                    else
                                        btn_state &= ~8;
                                }
                            }
                            lData.Add((byte)btn_state);
                        }
                        break;

                    case EventIndex.CURSOR:
                        {
                            // One cursor entry can hold several points and delays. Each point
                            // becomes its own 5-byte CURSOR record with X and Y as 16-bit
                            // big-endian values, so coordinates outside -32768..32767 lose their
                            // upper bits.
                            int moveCnt = rawdata[i].listPoint.Count;
                            int delayCnt = rawdata[i].listDelay.Count;
                            // With no delays, only points are written. With equal counts, each
                            // point is followed by its own delay. Otherwise the loop runs to the
                            // longer list and writes point i and then delay i wherever each
                            // exists.
                            if (delayCnt == 0)
                            {
                                for (int moveIndex = 0; moveIndex < moveCnt; moveIndex++)
                                {
                                    lData.Add((byte)evtID);
                                    lData.Add((byte)(rawdata[i].listPoint[moveIndex].X >> 8));
                                    lData.Add((byte)(rawdata[i].listPoint[moveIndex].X));
                                    lData.Add((byte)(rawdata[i].listPoint[moveIndex].Y >> 8));
                                    lData.Add((byte)(rawdata[i].listPoint[moveIndex].Y));
                                }
                            }
                            else if (moveCnt == delayCnt)
                            {
                                for (int moveIndex = 0; moveIndex < moveCnt; moveIndex++)
                                {
                                    lData.Add((byte)evtID);
                                    lData.Add((byte)(rawdata[i].listPoint[moveIndex].X >> 8));
                                    lData.Add((byte)(rawdata[i].listPoint[moveIndex].X));
                                    lData.Add((byte)(rawdata[i].listPoint[moveIndex].Y >> 8));
                                    lData.Add((byte)(rawdata[i].listPoint[moveIndex].Y));

                                    // A Value2 of zero marks a fixed delay, encoded with the
                                    // smallest record that fits Value1: up to 255 uses DELAY_1, up
                                    // to 65535 uses DELAY_2, and up to 16777215 uses DELAY_3.
                                    // Example: 300 is written as DELAY_2, 0x01, 0x2C.
                                    if (rawdata[i].listDelay[moveIndex].Value2 == 0)
                                    {
                                        long delayValue = rawdata[i].listDelay[moveIndex].Value1;
                                        if (delayValue <= 0xFF)
                                        {
                                            lData.Add((byte)EventIndex.DELAY_1);
                                            lData.Add((byte)delayValue);
                                        }
                                        else if (delayValue <= 0xFFFF)
                                        {
                                            lData.Add((byte)EventIndex.DELAY_2);
                                            lData.Add((byte)(delayValue >> 8));
                                            lData.Add((byte)(delayValue));
                                        }
                                        else if (delayValue <= 0xFFFFFF)
                                        {
                                            lData.Add((byte)EventIndex.DELAY_3);
                                            lData.Add((byte)(delayValue >> 16));
                                            lData.Add((byte)(delayValue >> 8));
                                            lData.Add((byte)(delayValue));
                                        }
                                    }
                                    else
                                    {
                                        // A nonzero Value2 makes a random range. Only the low 16
                                        // bits of each bound are written, high byte first.
                                        lData.Add((byte)EventIndex.DELAY_RND);
                                        lData.Add((byte)(rawdata[i].listDelay[moveIndex].Value1 >> 8));
                                        lData.Add((byte)((rawdata[i].listDelay[moveIndex].Value1) & 0xFF));
                                        lData.Add((byte)(rawdata[i].listDelay[moveIndex].Value2 >> 8));
                                        lData.Add((byte)((rawdata[i].listDelay[moveIndex].Value2) & 0xFF));
                                    }
                                }
                            }
                            else
                            {
                                // Mismatched counts, such as 3 points and 1 delay, emit point 0,
                                // delay 0, point 1, point 2; surplus delays likewise trail after
                                // the last point.
                                int moveMaxCnt = System.Math.Max(moveCnt, delayCnt);
                                for (int moveIndex = 0; moveIndex < moveMaxCnt; moveIndex++)
                                {
                                    if (moveCnt > moveIndex)
                                    {
                                        lData.Add((byte)evtID);
                                        lData.Add((byte)(rawdata[i].listPoint[moveIndex].X >> 8));
                                        lData.Add((byte)(rawdata[i].listPoint[moveIndex].X));
                                        lData.Add((byte)(rawdata[i].listPoint[moveIndex].Y >> 8));
                                        lData.Add((byte)(rawdata[i].listPoint[moveIndex].Y));
                                    }
                                    if (delayCnt > moveIndex)
                                    {
                                        if (rawdata[i].listDelay[moveIndex].Value2 == 0)
                                        {
                                            long delayValue = rawdata[i].listDelay[moveIndex].Value1;
                                            if (delayValue <= 0xFF)
                                            {
                                                lData.Add((byte)EventIndex.DELAY_1);
                                                lData.Add((byte)delayValue);
                                            }
                                            else if (delayValue <= 0xFFFF)
                                            {
                                                lData.Add((byte)EventIndex.DELAY_2);
                                                lData.Add((byte)(delayValue >> 8));
                                                lData.Add((byte)(delayValue));
                                            }
                                            else if (delayValue <= 0xFFFFFF)
                                            {
                                                lData.Add((byte)EventIndex.DELAY_3);
                                                lData.Add((byte)(delayValue >> 16));
                                                lData.Add((byte)(delayValue >> 8));
                                                lData.Add((byte)(delayValue));
                                            }
                                        }
                                        else
                                        {
                                            lData.Add((byte)EventIndex.DELAY_RND);
                                            lData.Add((byte)(rawdata[i].listDelay[moveIndex].Value1 >> 8));
                                            lData.Add((byte)((rawdata[i].listDelay[moveIndex].Value1) & 0xFF));
                                            lData.Add((byte)(rawdata[i].listDelay[moveIndex].Value2 >> 8));
                                            lData.Add((byte)((rawdata[i].listDelay[moveIndex].Value2) & 0xFF));
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    case EventIndex.DELAY_1:
                        {
                            // A standalone delay keeps the entry's own EventId as its width, and
                            // the width is not re-chosen from the value. Value1 must fit that
                            // width: 300 stored under DELAY_1 would come out as 44.
                            lData.Add((byte)evtID);
                            if (rawdata[i].listDelay.Count == 1)
                            {
                                lData.Add((byte)rawdata[i].listDelay[0].Value1);
                            }
                        }
                        break;

                    case EventIndex.DELAY_2:
                        {
                            lData.Add((byte)evtID);
                            if (rawdata[i].listDelay.Count == 1)
                            {
                                lData.Add((byte)(rawdata[i].listDelay[0].Value1 >> 8));
                                lData.Add((byte)rawdata[i].listDelay[0].Value1);
                            }
                        }
                        break;

                    case EventIndex.DELAY_3:
                        {
                            lData.Add((byte)evtID);
                            if (rawdata[i].listDelay.Count == 1)
                            {
                                lData.Add((byte)(rawdata[i].listDelay[0].Value1 >> 16));
                                lData.Add((byte)(rawdata[i].listDelay[0].Value1 >> 8));
                                lData.Add((byte)rawdata[i].listDelay[0].Value1);
                            }
                        }
                        break;

                    case EventIndex.DELAY_RND:
                        {
                            // Reads listDelay[0], so a random-delay entry needs at least one delay
                            // pair.
                            lData.Add((byte)evtID);
                            lData.Add((byte)(rawdata[i].listDelay[0].Value1 >> 8));
                            lData.Add((byte)((rawdata[i].listDelay[0].Value1) & 0xFF));
                            lData.Add((byte)(rawdata[i].listDelay[0].Value2 >> 8));
                            lData.Add((byte)((rawdata[i].listDelay[0].Value2) & 0xFF));
                        }
                        break;

                    case EventIndex.KEY_BREAK:
                        {
                            // Keycode is cast to a byte, so keyboard codes occupy 0..255, while
                            // mouse buttons use 0x100 and up.
                            lData.Add((byte)evtID);
                            lData.Add((byte)(rawdata[i].Keycode));
                        }
                        break;

                    case EventIndex.KEY_MAKE:
                        {
                            lData.Add((byte)evtID);
                            lData.Add((byte)(rawdata[i].Keycode));
                        }
                        break;

                    case EventIndex.WHEEL:
                        {
                            // Direction is a single byte: 0x01 when Keydown is true and 0xFF when
                            // it is false. The MacroItem2MacroData methods map these back to wheel
                            // up and wheel down.
                            lData.Add((byte)evtID);
                            if (rawdata[i].Keydown == false)
                            {
                                lData.Add(0xff);
                            }
                            else
                            {
                                lData.Add(0x01);
                            }
                        }
                        break;
                }
            }
            // An empty byte list falls back to a one-byte Data, as an empty package does.
            // Otherwise the list is copied byte for byte into Data before parse_macro_data fills
            // EventList; no END record is appended.
            int Length = lData.Count;
            MacroBase mb;
            if (Length < 1)
            {
                mb = new MacroBase(id, 1, macroPkg.macroInfo.Name);
            }
            else
            {
                mb = new MacroBase(id, (uint)Length, macroPkg.macroInfo.Name);
                for (int i = 0; i < Length; i++)
                {
                    mb.Data[i] = lData[i];
                }
            }
            mb.parse_macro_data();
            mb.PlayMode = macroPkg.macroInfo.PlayMode;
            mb.PlayTime = macroPkg.macroInfo.PlayTime;
            return mb;
        }

        /// <summary>
        /// Converts one decoded record into a MacroData, folding cursor moves and their delays into
        /// the preceding cursor entry. It returns null both when the record was merged into datas
        /// and for NA or END, so a null result means there is no new entry to add. nextEvent is the
        /// following record's evt_id. preMouseBtnState, dictLink and dictKeycode carry state
        /// between calls, so records must be fed in stream order.
        /// </summary>
        public static MacroData MacroItem2MacroDataMergeMove(MacroBase.MacroRecodrItem macroItem, int nextEvent, ObservableCollection<MacroData> datas, int id,
            ref int preMouseBtnState, ref Dictionary<int, int> dictLink, ref Dictionary<int, int> dictKeycode)
        {
            int cnt = datas.Count;

            // Merging happens only when datas ends with a CURSOR entry and the record is either
            // another CURSOR or a delay followed by a delay or a CURSOR. A delay followed by
            // anything else becomes an entry of its own.
            if (cnt != 0 && datas[cnt - 1].EventId == (int)EventIndex.CURSOR && (macroItem.evt_id == (int)EventIndex.CURSOR || ((macroItem.evt_id == (int)EventIndex.DELAY_1 || macroItem.evt_id == (int)EventIndex.DELAY_2
                || macroItem.evt_id == (int)EventIndex.DELAY_3 || macroItem.evt_id == (int)EventIndex.DELAY_RND) && (nextEvent == (int)EventIndex.DELAY_1
                || nextEvent == (int)EventIndex.DELAY_2 || nextEvent == (int)EventIndex.DELAY_3 || nextEvent == (int)EventIndex.DELAY_RND || nextEvent == (int)EventIndex.CURSOR))))
            {
                if (macroItem.evt_id == (int)EventIndex.CURSOR)
                {
                    Int16 pos_x = (Int16)((macroItem.d1 << 8) | macroItem.d2);
                    Int16 pos_y = (Int16)((macroItem.d3 << 8) | macroItem.d4);

                    // The new values are added to the previous entry's PosX and PosY, treating
                    // each move as an offset: PosX 10 plus a move of 5 gives 15. The Int16 cast
                    // wraps sums beyond 32767. Name shows only the latest step, while listPoint
                    // keeps every step.
                    Int16 pos_x_get = (Int16)(datas[cnt - 1].PosX + pos_x);
                    Int16 pos_y_get = (Int16)(datas[cnt - 1].PosY + pos_y);
                    datas[cnt - 1].PosX = pos_x_get;
                    datas[cnt - 1].PosY = pos_y_get;

                    datas[cnt - 1].Name = $"{Language.GetText(LangKey.dar_pos)} ({pos_x}, {pos_y})";
                    datas[cnt - 1].listPoint.Add(new Point(pos_x, pos_y));
                }
                else if (nextEvent == (int)EventIndex.DELAY_1 || nextEvent == (int)EventIndex.DELAY_2 || nextEvent == (int)EventIndex.DELAY_3 || nextEvent == (int)EventIndex.DELAY_RND || nextEvent == (int)EventIndex.CURSOR)
                {
                    if (macroItem.evt_id == (int)EventIndex.DELAY_1)
                    {
                        // Delays are appended to the cursor entry's listDelay in stream order,
                        // with values rebuilt from their bytes as in parse_macro_data.
                        // MacroPakege2MacroBase can then write them out again between the points.
                        datas[cnt - 1].listDelay.Add(new MacroData.DelayParam(macroItem.d1, 0));
                    }
                    else if (macroItem.evt_id == (int)EventIndex.DELAY_2)
                    {
                        datas[cnt - 1].listDelay.Add(new MacroData.DelayParam((uint)macroItem.d1 << 8 | (uint)macroItem.d2, 0));
                    }
                    else if (macroItem.evt_id == (int)EventIndex.DELAY_3)
                    {
                        datas[cnt - 1].listDelay.Add(new MacroData.DelayParam((uint)macroItem.d1 << 16 | (uint)macroItem.d2 << 8 | (uint)macroItem.d3, 0));
                    }
                    else if (macroItem.evt_id == (int)EventIndex.DELAY_RND)
                    {
                        datas[cnt - 1].listDelay.Add(new MacroData.DelayParam((uint)macroItem.d1 << 8 | (uint)macroItem.d2, (uint)macroItem.d3 << 8 | (uint)macroItem.d4));
                    }
                }
                return null;
            }
            // A record that was not merged becomes a new entry. Its Name starts as the record's
            // str and is replaced per type below.
            MacroData mData = new MacroData();

            mData.EventId = macroItem.evt_id;
            mData.Name = macroItem.str;
            mData.ID = id;
            switch ((EventIndex)macroItem.evt_id)
            {
                case EventIndex.BUTTON:
                    {
                        // Compares the new state byte with the previous one: the highest set bit
                        // of the XOR picks the button, and a larger state means a press. Example:
                        // previous 1 (left held) and new 3 give diff 2, so right is pressed; a
                        // later state of 1 gives diff 2 again, and since 1 < 3 it is a release.
                        // When several bits change in one record, only the highest-numbered button
                        // is reported.
                        int diff = macroItem.d1 ^ preMouseBtnState;
                        mData.KeyState = macroItem.d1;

                        MacroBase.MOUSE_BUTTON btnIndex = MOUSE_BUTTON.left;
                        btnIndex = (MacroBase.MOUSE_BUTTON)GetPowers(diff);
                        string tmp = Language.GetText(MouseButtonLangKey[(int)btnIndex]);
                        mData.Name = $"{Language.GetText(LangKey.dar_button)} {tmp}";

                        bool keydown = macroItem.d1 > preMouseBtnState;
                        mData.Keydown = keydown;
                        // Mouse keycodes are offset by 0x100 to match the encoding
                        // MacroPakege2MacroBase reads and to keep them apart from the byte-sized
                        // keyboard codes in dictKeycode.
                        mData.Keycode = ((int)btnIndex + 0x100);

                        // A press is recorded in dictKeycode under this entry's id, and
                        // Dictionary.Add throws if that id is already pending. A release links its
                        // own id to the first pending press with the same code in dictLink and
                        // removes that press. The break right after Remove ends the loop before
                        // the changed dictionary is enumerated again. A release with no pending
                        // press adds no link.
                        if (keydown)
                        {
                            dictKeycode.Add(id, ((int)btnIndex + 0x100));
                        }
                        else
                        {
                            foreach (KeyValuePair<int, int> kvp in dictKeycode)
                            {
                                if (kvp.Value == ((int)btnIndex + 0x100))
                                {
                                    dictLink.Add(id, kvp.Key);
                                    dictKeycode.Remove(kvp.Key);
                                    break;
                                }
                            }
                        }
                        // Saved for the comparison made by the next BUTTON record.
                        preMouseBtnState = macroItem.d1;
                    }
                    break;

                case EventIndex.CURSOR:
                    {
                        Int16 pos_x = (Int16)((macroItem.d1 << 8) | macroItem.d2);
                        Int16 pos_y = (Int16)((macroItem.d3 << 8) | macroItem.d4);

                        mData.Name = $"{Language.GetText(LangKey.dar_pos)} ({pos_x}, {pos_y})";
                        mData.PosX = pos_x;
                        mData.PosY = pos_y;
                        mData.listPoint.Add(new Point(pos_x, pos_y));
                    }
                    break;

                case EventIndex.DELAY_1:
                    {
                        // DelayValue holds the value for display. listDelay holds the same value
                        // with a zero second bound, which is the fixed-delay form the encoder
                        // expects.
                        mData.DelayValue = (float)macroItem.d1;
                        mData.DelayVisible = Visibility.Visible;
                        mData.Name = $"{Language.GetText(LangKey.delay)} {Language.GetText(LangKey.unit_ms)}";
                        mData.listDelay.Add(new MacroData.DelayParam(macroItem.d1, 0));
                    }
                    break;

                case EventIndex.DELAY_2:
                    {
                        mData.DelayValue = (float)((uint)macroItem.d1 << 8 | (uint)macroItem.d2);
                        mData.DelayVisible = Visibility.Visible;
                        mData.Name = $"{Language.GetText(LangKey.delay)} {Language.GetText(LangKey.unit_ms)}";
                        mData.listDelay.Add(new MacroData.DelayParam((uint)macroItem.d1 << 8 | (uint)macroItem.d2, 0));
                    }
                    break;

                case EventIndex.DELAY_3:
                    {
                        mData.DelayValue = (float)((uint)macroItem.d1 << 16 | (uint)macroItem.d2 << 8 | (uint)macroItem.d3);
                        mData.DelayVisible = Visibility.Visible;
                        mData.Name = $"{Language.GetText(LangKey.delay)} {Language.GetText(LangKey.unit_ms)}";
                        mData.listDelay.Add(new MacroData.DelayParam((uint)macroItem.d1 << 16 | (uint)macroItem.d2 << 8 | (uint)macroItem.d3, 0));
                    }
                    break;

                // Only Name and listDelay are set here; DelayValue and DelayValue2 keep their
                // defaults.
                case EventIndex.DELAY_RND:
                    {
                        mData.Name = $"{(uint)macroItem.d1 << 8 | (uint)macroItem.d2} - {(uint)macroItem.d3 << 8 | (uint)macroItem.d4} {Language.GetText(LangKey.delay)} {Language.GetText(LangKey.random)}";
                        mData.listDelay.Add(new MacroData.DelayParam((uint)macroItem.d1 << 8 | (uint)macroItem.d2, (uint)macroItem.d3 << 8 | (uint)macroItem.d4));
                    }
                    break;

                case EventIndex.DIGITIZER:
                    {
                        mData.Name = macroItem.str;
                    }
                    break;

                // NA and END produce no entry.
                case EventIndex.NA:
                case EventIndex.END:
                    mData.Name = macroItem.str;
                    return null;

                case EventIndex.KEY_BREAK:
                    {
                        // Pairs this release with the first pending KEY_MAKE of the same byte code
                        // and records release id to press id in dictLink.
                        mData.Name = $"{KeysOperator.GetKeyString(macroItem.d1)}";
                        mData.Keycode = macroItem.d1;
                        mData.Keydown = false;
                        foreach (KeyValuePair<int, int> kvp in dictKeycode)
                        {
                            if (kvp.Value == macroItem.d1)
                            {
                                dictLink.Add(id, kvp.Key);
                                dictKeycode.Remove(kvp.Key);
                                break;
                            }
                        }
                    }
                    break;
                case EventIndex.KEY_MAKE:
                    {
                        mData.Name = $"{KeysOperator.GetKeyString(macroItem.d1)}";
                        mData.Keycode = macroItem.d1;
                        mData.Keydown = true;
                        // Throws if this id is already a pending key in dictKeycode.
                        dictKeycode.Add(id, macroItem.d1);
                    }
                    break;
                case EventIndex.WHEEL:
                    {
                        // A d1 other than 0x01 or 0xFF keeps the record's str as Name and leaves
                        // Keydown at its default.
                        if (macroItem.d1 == 0xff)
                        {
                            mData.Name = Language.GetText(LangKey.dar_wheel_down);
                            mData.Keydown = false;
                        }
                        else if (macroItem.d1 == 0x01)
                        {
                            mData.Name = Language.GetText(LangKey.dar_wheel_up);
                            mData.Keydown = true;
                        }
                    }
                    break;
                // Power and media records keep the record's str as Name and set no other fields.
                case EventIndex.POWER_MAKE:

                    break;
                case EventIndex.POWER_BREAK:

                    break;
                case EventIndex.MEDIA_MAKE:

                    break;
                case EventIndex.MEDIA_BREAK:

                    break;
                default:
                    mData.Name = macroItem.str;
                    break;
            }
            mData.Show = true;
            return mData;
        }
        /// <summary>
        /// Performs the same per-record conversion as MacroItem2MacroDataMergeMove, but without
        /// merging, so every record except NA and END yields its own entry. The given Theme is
        /// applied first when it is not null. Button and key pairing through preMouseBtnState,
        /// dictKeycode and dictLink works the same way.
        /// </summary>
        public static MacroData MacroItem2MacroData(MacroBase.MacroRecodrItem macroItem, int nextEvent, ObservableCollection<MacroData> datas, int id,
            ref int preMouseBtnState, ref Dictionary<int, int> dictLink, ref Dictionary<int, int> dictKeycode, Theme theme)
        {
            MacroData mData = new MacroData();
            if (theme != null)
                mData.SetTheme(theme);

            mData.EventId = macroItem.evt_id;
            mData.Name = macroItem.str;
            mData.ID = id;
            switch ((EventIndex)macroItem.evt_id)
            {
                case EventIndex.BUTTON:
                    {
                        int diff = macroItem.d1 ^ preMouseBtnState;
                        mData.KeyState = macroItem.d1;

                        MacroBase.MOUSE_BUTTON btnIndex = MOUSE_BUTTON.left;
                        btnIndex = (MacroBase.MOUSE_BUTTON)GetPowers(diff);
                        string tmp = Language.GetText(MouseButtonLangKey[(int)btnIndex]);
                        mData.Name = $"{Language.GetText(LangKey.dar_button)} {tmp}";

                        bool keydown = macroItem.d1 > preMouseBtnState;
                        mData.Keydown = keydown;
                        mData.Keycode = ((int)btnIndex + 0x100);

                        if(keydown)
                        {
                            dictKeycode.Add(id, ((int)btnIndex + 0x100));
                        }
                        else
                        {
                            foreach(KeyValuePair<int, int> kvp in dictKeycode)
                            {
                                if (kvp.Value == ((int)btnIndex + 0x100))
                                {
                                    dictLink.Add(id,kvp.Key);
                                    dictKeycode.Remove(kvp.Key);
                                    break;
                                }
                            }
                        }
                        preMouseBtnState = macroItem.d1;
                    }
                    break;

                case EventIndex.CURSOR:
                    {
                        // Each move stands alone: PosX and PosY come from this record only and are
                        // not added to earlier ones.
                        Int16 pos_x = (Int16)((macroItem.d1 << 8) | macroItem.d2);
                        Int16 pos_y = (Int16)((macroItem.d3 << 8) | macroItem.d4);

                        mData.Name = $"{Language.GetText(LangKey.dar_pos)} ({pos_x}, {pos_y})";
                        mData.PosX = pos_x;
                        mData.PosY = pos_y;
                        mData.listPoint.Add(new Point(pos_x, pos_y));
                    }
                    break;

                case EventIndex.DELAY_1:
                    {
                        mData.DelayValue = (float)macroItem.d1;
                        mData.DelayVisible = Visibility.Visible;
                        mData.Name = $"{Language.GetText(LangKey.delay)} {Language.GetText(LangKey.unit_ms)}";
                        mData.listDelay.Add(new MacroData.DelayParam(macroItem.d1, 0));
                    }
                    break;

                case EventIndex.DELAY_2:
                    {
                        mData.DelayValue = (float)((uint)macroItem.d1 << 8 | (uint)macroItem.d2);
                        mData.DelayVisible = Visibility.Visible;
                        mData.Name = $"{Language.GetText(LangKey.delay)} {Language.GetText(LangKey.unit_ms)}";
                        mData.listDelay.Add(new MacroData.DelayParam((uint)macroItem.d1 << 8 | (uint)macroItem.d2, 0));
                    }
                    break;

                case EventIndex.DELAY_3:
                    {
                        mData.DelayValue = (float)((uint)macroItem.d1 << 16 | (uint)macroItem.d2 << 8 | (uint)macroItem.d3);
                        mData.DelayVisible = Visibility.Visible;
                        mData.Name = $"{Language.GetText(LangKey.delay)} {Language.GetText(LangKey.unit_ms)}";
                        mData.listDelay.Add(new MacroData.DelayParam((uint)macroItem.d1 << 16 | (uint)macroItem.d2 << 8 | (uint)macroItem.d3, 0));
                    }
                    break;

                case EventIndex.DELAY_RND:
                    {
                        // Unlike the merging variant, both bounds are kept in the DelayValue
                        // fields, and Name is built from them.
                        mData.DelayValue = (float)((uint)macroItem.d1 << 8 | (uint)macroItem.d2);
                        mData.DelayValue2 = (float)((uint)macroItem.d3 << 8 | (uint)macroItem.d4);
                        mData.Name = $"{mData.DelayValue} - {mData.DelayValue2} {Language.GetText(LangKey.delay)} {Language.GetText(LangKey.random)}";
                        mData.listDelay.Add(new MacroData.DelayParam((uint)macroItem.d1 << 8 | (uint)macroItem.d2, (uint)macroItem.d3 << 8 | (uint)macroItem.d4));
                    }
                    break;

                case EventIndex.DIGITIZER:
                    {
                        mData.Name = macroItem.str;                     
                    }
                    break;

                case EventIndex.NA:
                case EventIndex.END:
                    mData.Name = macroItem.str;
                    return null;

                case EventIndex.KEY_BREAK:
                    {
                        mData.Name = $"{KeysOperator.GetKeyString(macroItem.d1)}";
                        mData.Keycode = macroItem.d1;
                        mData.Keydown = false;
                        foreach (KeyValuePair<int, int> kvp in dictKeycode)
                        {
                            if (kvp.Value == macroItem.d1)
                            {
                                dictLink.Add(id , kvp.Key);
                                dictKeycode.Remove(kvp.Key);
                                break;
                            }
                        }
                    }
                    break;
                case EventIndex.KEY_MAKE:
                    {
                        mData.Name = $"{KeysOperator.GetKeyString(macroItem.d1)}";
                        mData.Keycode = macroItem.d1;
                        mData.Keydown = true;
                        dictKeycode.Add(id,macroItem.d1);
                    }
                    break;
                case EventIndex.WHEEL:
                    {
                        if(macroItem.d1== 0xff)
                        {
                            mData.Name = Language.GetText(LangKey.dar_wheel_down);
                            mData.Keydown = false;
                        }
                        else if (macroItem.d1 == 0x01)
                        {
                            mData.Name = Language.GetText(LangKey.dar_wheel_up);
                            mData.Keydown = true;
                        }
                        break;
                    }
                case EventIndex.POWER_MAKE:

                    break;
                case EventIndex.POWER_BREAK:

                    break;
                case EventIndex.MEDIA_MAKE:

                    break;
                case EventIndex.MEDIA_BREAK:

                    break;

                default:
                    mData.Name = macroItem.str;
                    break;
            }
            mData.Show = true;
            return mData;
        }
        /// <summary>
        /// Clones the collection with ObjectOperator.Clone and rewrites each entry's Name from its
        /// stored fields using the current Language text, so names follow a language change. As
        /// soon as an NA or END entry is met, the result is null, even though earlier entries were
        /// already updated.
        /// </summary>
        public static ObservableCollection<MacroData> CopyMacro(ObservableCollection<MacroData> macroSrc)
        {
            ObservableCollection<MacroData> macroDatas = ObjectOperator.Clone<ObservableCollection<MacroData>>(macroSrc);

            foreach (var mData in macroDatas)
            {
                switch ((EventIndex)mData.EventId)
                {
                    case EventIndex.BUTTON:
                        {
                            // Keycode - 0x100 undoes the mouse offset added when the entry was
                            // built. A BUTTON entry needs a Keycode in 0x100..0x108 for the label
                            // lookup to succeed.
                            MacroBase.MOUSE_BUTTON btnIndex = (MacroBase.MOUSE_BUTTON)(mData.Keycode - 0x100);
                            string tmp = Language.GetText(MouseButtonLangKey[(int)btnIndex]);
                            mData.Name = $"{Language.GetText(LangKey.dar_button)} {tmp}";
                        }
                        break;

                    case EventIndex.CURSOR:
                        {
                            mData.Name = $"{Language.GetText(LangKey.dar_pos)} ({mData.PosX}, {mData.PosY})";
                        }
                        break;

                    case EventIndex.DELAY_1:
                    case EventIndex.DELAY_2:
                    case EventIndex.DELAY_3:
                        mData.Name = $"{Language.GetText(LangKey.delay)} {Language.GetText(LangKey.unit_ms)}";
                        break;

                    case EventIndex.DELAY_RND:
                        {
                            // Restores both bounds from the first delay pair, since the merging
                            // converter does not store them in the DelayValue fields. With an
                            // empty listDelay, the existing values are shown.
                            if(mData.listDelay.Count>0)
                            {
                                mData.DelayValue = (float)mData.listDelay[0].Value1;
                                mData.DelayValue2 = (float)mData.listDelay[0].Value2;
                            }
                            mData.Name = $"{mData.DelayValue} - {mData.DelayValue2} {Language.GetText(LangKey.delay)} {Language.GetText(LangKey.random)}";
                        }
                        break;
                    case EventIndex.NA:
                    case EventIndex.END:
                        return null;

                    case EventIndex.KEY_BREAK:
                    case EventIndex.KEY_MAKE:
                        {
                            // Keycode is narrowed to a byte, the range KEY records use.
                            mData.Name = $"{KeysOperator.GetKeyString((byte)mData.Keycode)}";
                        }
                        break;
                    // Direction comes from Keydown, which the converters set from the 0x01 and
                    // 0xFF wheel bytes.
                    case EventIndex.WHEEL:
                        {
                            if (mData.Keydown == false)
                            {
                                mData.Name = Language.GetText(LangKey.dar_wheel_down);                                
                            }
                            else
                            {
                                mData.Name = Language.GetText(LangKey.dar_wheel_up);
                            }
                            break;
                        }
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
                }
            }
            return macroDatas;
        }
        /// <summary>
        /// Works like CopyMacro, but each entry also gets the unused-parameter tip and an
        /// InvalidVisible flag. Buttons, fixed delays and keys are set to Hidden, while cursor
        /// moves, random delays, digitizer and wheel entries are set to Visible. Power and media
        /// entries keep whatever InvalidVisible the clone carried.
        /// </summary>
        public static ObservableCollection<MacroData> CopyJmMacro(ObservableCollection<MacroData> macroSrc)
        {
            ObservableCollection<MacroData> macroDatas = ObjectOperator.Clone<ObservableCollection<MacroData>>(macroSrc);

            foreach (var mData in macroDatas)
            {
                // Every entry gets the same tip text; InvalidVisible decides whether it shows.
                mData.InvalidTip = $"{Language.GetText(LangKey.unused_parameter)}";
                switch ((EventIndex)mData.EventId)
                {
                    case EventIndex.BUTTON:
                        {
                            MacroBase.MOUSE_BUTTON btnIndex = (MacroBase.MOUSE_BUTTON)(mData.Keycode - 0x100) ;
                            string tmp = Language.GetText(MouseButtonLangKey[(int)btnIndex]);
                            mData.Name = $"{Language.GetText(LangKey.dar_button)} {tmp}";
                            mData.InvalidVisible = Visibility.Hidden;
                        }
                        break;

                    case EventIndex.CURSOR:
                        {
                            mData.Name = $"{Language.GetText(LangKey.dar_pos)} ({mData.PosX}, {mData.PosY})";
                            mData.InvalidVisible = Visibility.Visible;
                        }
                        break;

                    case EventIndex.DELAY_1:
                    case EventIndex.DELAY_2:
                    case EventIndex.DELAY_3:
                        {
                            mData.Name = $"{Language.GetText(LangKey.delay)} {Language.GetText(LangKey.unit_ms)}";
                            mData.InvalidVisible = Visibility.Hidden;
                        }
                        break;

                    case EventIndex.DELAY_RND:
                        {
                            // Name is built from the DelayValue fields as stored, without
                            // restoring them from listDelay as CopyMacro does.
                            mData.Name = $"{mData.DelayValue} - {mData.DelayValue2} {Language.GetText(LangKey.delay)} {Language.GetText(LangKey.random)}";
                            mData.InvalidVisible = Visibility.Visible;
                        }
                        break;
                    case EventIndex.DIGITIZER:
                        {
                            mData.InvalidVisible = Visibility.Visible;
                        }
                        break;
                    // An NA or END entry sets its flag and then makes the whole result null.
                    case EventIndex.NA:
                    case EventIndex.END:
                        {
                            mData.InvalidVisible = Visibility.Visible;
                            return null;
                        }
                    case EventIndex.KEY_BREAK:
                    case EventIndex.KEY_MAKE:
                        {
                            mData.Name = $"{KeysOperator.GetKeyString((byte)mData.Keycode)}";
                            mData.InvalidVisible = Visibility.Hidden;
                        }
                        break;
                    case EventIndex.WHEEL:
                        {
                            if (mData.Keydown == false)
                            {
                                mData.Name = Language.GetText(LangKey.dar_wheel_down);
                            }
                            else
                            {
                                mData.Name = Language.GetText(LangKey.dar_wheel_up);
                            }
                            mData.InvalidVisible = Visibility.Visible;
                            break;
                        }
                    case EventIndex.POWER_MAKE:

                        break;
                    case EventIndex.POWER_BREAK:

                        break;
                    case EventIndex.MEDIA_MAKE:

                        break;
                    case EventIndex.MEDIA_BREAK:

                        break;
                }
            }
            return macroDatas;
        }
        /// <summary>
        /// Sets the same flags as CopyJmMacro, except that forward and backward buttons are also
        /// set to Visible; left, right and middle stay Hidden.
        /// </summary>
        public static ObservableCollection<MacroData> CopyLdMacro(ObservableCollection<MacroData> macroSrc)
        {
            ObservableCollection<MacroData> macroDatas = ObjectOperator.Clone<ObservableCollection<MacroData>>(macroSrc);

            foreach (var mData in macroDatas)
            {
                mData.InvalidTip = $"{Language.GetText(LangKey.unused_parameter)}";
                switch ((EventIndex)mData.EventId)
                {
                    case EventIndex.BUTTON:
                        {
                            MacroBase.MOUSE_BUTTON btnIndex = (MacroBase.MOUSE_BUTTON)(mData.Keycode - 0x100);
                            string tmp = Language.GetText(MouseButtonLangKey[(int)btnIndex]);
                            mData.Name = $"{Language.GetText(LangKey.dar_button)} {tmp}";
                            // Forward and backward are the only buttons flagged in this variant.
                            if(btnIndex == MOUSE_BUTTON.forward||btnIndex == MOUSE_BUTTON.backward)
                                mData.InvalidVisible = Visibility.Visible;
                            else
                                mData.InvalidVisible = Visibility.Hidden;
                        }
                        break;

                    case EventIndex.CURSOR:
                        {
                            mData.Name = $"{Language.GetText(LangKey.dar_pos)} ({mData.PosX}, {mData.PosY})";
                            mData.InvalidVisible = Visibility.Visible;
                        }
                        break;

                    case EventIndex.DELAY_1:
                    case EventIndex.DELAY_2:
                    case EventIndex.DELAY_3:
                        {
                            mData.Name = $"{Language.GetText(LangKey.delay)} {Language.GetText(LangKey.unit_ms)}";
                            mData.InvalidVisible = Visibility.Hidden;
                        }
                        break;

                    case EventIndex.DELAY_RND:
                        {
                            mData.Name = $"{mData.DelayValue} - {mData.DelayValue2} {Language.GetText(LangKey.delay)} {Language.GetText(LangKey.random)}";
                            mData.InvalidVisible = Visibility.Visible;
                        }
                        break;
                    case EventIndex.DIGITIZER:
                        {
                            mData.InvalidVisible = Visibility.Visible;
                        }
                        break;
                    case EventIndex.NA:
                    case EventIndex.END:
                        {
                            mData.InvalidVisible = Visibility.Visible;
                            return null;
                        }
                    case EventIndex.KEY_BREAK:
                    case EventIndex.KEY_MAKE:
                        {
                            mData.Name = $"{KeysOperator.GetKeyString((byte)mData.Keycode)}";
                            mData.InvalidVisible = Visibility.Hidden;
                        }
                        break;
                    case EventIndex.WHEEL:
                        {
                            if (mData.Keydown == false)
                            {
                                mData.Name = Language.GetText(LangKey.dar_wheel_down);
                            }
                            else
                            {
                                mData.Name = Language.GetText(LangKey.dar_wheel_up);
                            }
                            mData.InvalidVisible = Visibility.Visible;
                            break;
                        }
                    case EventIndex.POWER_MAKE:

                        break;
                    case EventIndex.POWER_BREAK:

                        break;
                    case EventIndex.MEDIA_MAKE:

                        break;
                    case EventIndex.MEDIA_BREAK:

                        break;
                }
            }
            return macroDatas;
        }
        /// <summary>
        /// Sets the same Name text and InvalidVisible flags as CopyJmMacro for every entry type.
        /// </summary>
        public static ObservableCollection<MacroData> CopyHyMacro(ObservableCollection<MacroData> macroSrc)
        {
            ObservableCollection<MacroData> macroDatas = ObjectOperator.Clone<ObservableCollection<MacroData>>(macroSrc);

            foreach (var mData in macroDatas)
            {
                mData.InvalidTip = $"{Language.GetText(LangKey.unused_parameter)}";
                switch ((EventIndex)mData.EventId)
                {
                    case EventIndex.BUTTON:
                        {
                            MacroBase.MOUSE_BUTTON btnIndex = (MacroBase.MOUSE_BUTTON)(mData.Keycode - 0x100);
                            string tmp = Language.GetText(MouseButtonLangKey[(int)btnIndex]);
                            mData.Name = $"{Language.GetText(LangKey.dar_button)} {tmp}";
                            mData.InvalidVisible = Visibility.Hidden;
                        }
                        break;

                    case EventIndex.CURSOR:
                        {
                            mData.Name = $"{Language.GetText(LangKey.dar_pos)} ({mData.PosX}, {mData.PosY})";
                            mData.InvalidVisible = Visibility.Visible;
                        }
                        break;

                    case EventIndex.DELAY_1:
                    case EventIndex.DELAY_2:
                    case EventIndex.DELAY_3:
                        {
                            mData.Name = $"{Language.GetText(LangKey.delay)} {Language.GetText(LangKey.unit_ms)}";
                            mData.InvalidVisible = Visibility.Hidden;
                        }
                        break;

                    case EventIndex.DELAY_RND:
                        {
                            mData.Name = $"{mData.DelayValue} - {mData.DelayValue2} {Language.GetText(LangKey.delay)} {Language.GetText(LangKey.random)}";
                            mData.InvalidVisible = Visibility.Visible;
                        }
                        break;
                    case EventIndex.DIGITIZER:
                        {
                            mData.InvalidVisible = Visibility.Visible;
                        }
                        break;
                    case EventIndex.NA:
                    case EventIndex.END:
                        {
                            mData.InvalidVisible = Visibility.Visible;
                            return null;
                        }
                    case EventIndex.KEY_BREAK:
                    case EventIndex.KEY_MAKE:
                        {
                            mData.Name = $"{KeysOperator.GetKeyString((byte)mData.Keycode)}";
                            mData.InvalidVisible = Visibility.Hidden;
                        }
                        break;
                    case EventIndex.WHEEL:
                        {
                            if (mData.Keydown == false)
                            {
                                mData.Name = Language.GetText(LangKey.dar_wheel_down);
                            }
                            else
                            {
                                mData.Name = Language.GetText(LangKey.dar_wheel_up);
                            }
                            mData.InvalidVisible = Visibility.Visible;
                            break;
                        }
                    case EventIndex.POWER_MAKE:

                        break;
                    case EventIndex.POWER_BREAK:

                        break;
                    case EventIndex.MEDIA_MAKE:

                        break;
                    case EventIndex.MEDIA_BREAK:

                        break;
                }
            }
            return macroDatas;
        }

        /// <summary>
        /// Builds one HyMacroInfo per entry, in order. Fixed delays carry DelayValue narrowed to
        /// short. Key releases and presses carry the byte keycode with KeyFlag 0x08 and 0x01. Every
        /// other type, random delays included, yields a HyMacroInfo left at its defaults.
        /// GetComboData runs on each one before it is added, and an NA or END entry makes the whole
        /// result null.
        /// </summary>
        public static List<HyMacroInfo> MacroData2HyMacroInfoFormat(ObservableCollection<MacroData> datas)
        {
            List<HyMacroInfo> macroInfos = new List<HyMacroInfo>();
            foreach (var data in datas)
            {
                HyMacroInfo hyInfo = new HyMacroInfo();
                switch ((EventIndex)data.EventId)
                {
                    case EventIndex.DELAY_1:
                    case EventIndex.DELAY_2:
                    case EventIndex.DELAY_3:
                        // DelayValue is a float; a fixed delay needs to be at most 32767 to fit
                        // the short.
                        hyInfo.DelayValue = (short)data.DelayValue;
                        break;
                    case EventIndex.DELAY_RND:
                        break;
                    case EventIndex.NA:
                    case EventIndex.END:
                        return null;
                    case EventIndex.KEY_BREAK:
                        hyInfo.KeyCode = (byte)data.Keycode;
                        hyInfo.KeyFlag = 0x08;
                        break;
                    case EventIndex.KEY_MAKE:
                        hyInfo.KeyCode = (byte)data.Keycode;
                        hyInfo.KeyFlag = 0x01;
                        break;
                    case EventIndex.BUTTON:

                        break;
                    case EventIndex.WHEEL:

                        break;
                    case EventIndex.CURSOR:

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
                }
                hyInfo.GetComboData();
                macroInfos.Add(hyInfo);
            }
            return macroInfos;
        }

    }
}
