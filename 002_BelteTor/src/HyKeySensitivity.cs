/*
 * Holds one set of sensitivity values: a signed 16-bit Ticks count and six bytes. The
 * seven-argument constructor copies each argument into the field of the same name, and the empty
 * one leaves all of them at zero.
 */
using System;

namespace BelteTor
{
    public class HyKeySensitivity
    {
        public Int16 Ticks;
        public byte Dbi;
        public byte Dt_dB;
        public byte Dt_RdB;
        public byte DB1;
        public byte DB2;
        public byte DB3;

        public HyKeySensitivity(Int16 ticks, byte dbi, byte dt_dB, byte dt_RdB, byte dB1, byte dB2, byte dB3)
        {
            Ticks = ticks;
            Dbi = dbi;
            Dt_dB = dt_dB;
            Dt_RdB = dt_RdB;
            DB1 = dB1;
            DB2 = dB2;
            DB3 = dB3;
        }

        public HyKeySensitivity()
        {
        }
    }
}
