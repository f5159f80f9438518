/*
 * Groups small lighting data holders. HyLedParam holds a control byte, sleep settings and
 * fixed-size colour buffers, which it allocates in its constructor as 4 and 32 bytes. Copy fills
 * those existing arrays instead of replacing them. Alongside it are per-LED parameter and colour
 * records and an offset/count/factor struct.
 */
using System;

namespace BelteTor
{
    [Serializable]
    public class HyLedParam
    {
        public byte ControlByte;
        public byte SleepTime;

        public byte[] BackColor;
        public byte[] Colors;
        public byte ColorId;

        public byte LedOn;
        public byte SleepOn;
        public  HyLedParam()
        {
            BackColor = new byte[4];
            Colors = new byte[32];
        }

        /// <summary>
        /// Copy throws if param is null. Buffer.BlockCopy also throws if either array is null or
        /// shorter than 4 or 32 bytes. ColorId is left unchanged.
        /// </summary>
        public void Copy(HyLedParam param)
        {
            ControlByte = param.ControlByte;
            SleepTime = param.SleepTime;

            LedOn = param.LedOn;
            SleepOn = param.SleepOn;

            Buffer.BlockCopy(param.BackColor, 0, BackColor, 0, 4);
            Buffer.BlockCopy(param.Colors, 0, Colors, 0, 32);
        }

        /// <summary>
        /// Only ControlByte and SleepTime are compared, so two params with different colours or
        /// LedOn values still return true.
        /// </summary>
        public bool Compare(HyLedParam param)
        {
            return ControlByte == param.ControlByte && SleepTime == param.SleepTime;
        }
    }

    public class HySingleLedParam
    {
        public byte Id;
        public byte Bright;
        public byte Speed;
        public byte Direction;
        public HySingleLedParam(byte id, byte bright,byte speed, byte direction)
        {
            Id = id;
            Bright = bright;
            Speed = speed;
            Direction = direction;
        }
    }
    public class HySingleLedRGB
    {
        public byte Id;
        public System.Windows.Media.Color Icolor;
        public HySingleLedRGB(byte id, System.Windows.Media.Color color)
        {
            Id = id;
            Icolor = color;
        }
    }

    /// <summary>
    /// Being a struct, each assignment copies all three values.
    /// </summary>
    public struct AudiovisualDataParam
    {
        public int Offset;
        public int Count;
        public float Compense;
        public AudiovisualDataParam(int offset, int count, float compense)
        {
            Offset = offset; Count = count; Compense = compense;
        }
    }


}
