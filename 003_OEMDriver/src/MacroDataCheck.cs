using System;
using BelteTor;

namespace OEMDriver
{
    /// <summary>
    /// One record of a recorded macro byte stream, as the macro pages check it when recording
    /// stops: Evt is its event byte, StateCode the byte after it (the held-button mask of a button
    /// record, the key of a key record) and Data its bytes. A press or release record starts
    /// incomplete and the pages mark it complete once they pair it; any other record, a delay for
    /// example, is complete by itself.
    /// </summary>
    public class MacroDataCheck
    {
        public MacroDataCheck(int pos, int length, byte[] data)
        {
            // A record cut off by the end of the stream keeps the bytes that are there.
            int count = Math.Min(length, data.Length - pos);
            Pos = pos;
            Data = new byte[count];
            Array.Copy(data, pos, Data, 0, count);
            Evt = data[pos];
            StateCode = (count > 1) ? data[pos + 1] : 0;
            Integrity = !IsPressOrRelease(Evt);
        }

        public int Pos { get; private set; }

        public int Evt { get; private set; }

        public int StateCode { get; private set; }

        public byte[] Data { get; private set; }

        public bool Integrity { get; set; }

        private static bool IsPressOrRelease(int evt)
        {
            switch ((EventIndex)evt)
            {
                case EventIndex.BUTTON:
                case EventIndex.KEY_MAKE:
                case EventIndex.KEY_BREAK:
                case EventIndex.POWER_MAKE:
                case EventIndex.POWER_BREAK:
                case EventIndex.MEDIA_MAKE:
                case EventIndex.MEDIA_BREAK:
                case EventIndex.BUTTON_MAKE:
                case EventIndex.BUTTON_BREAK:
                    return true;
                default:
                    return false;
            }
        }
    }
}
