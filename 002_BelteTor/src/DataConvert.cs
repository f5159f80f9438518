/*
 * Converts 16-bit values to and from bytes.
 */
namespace BelteTor
{
    public class DataConvert
    {
        public static short ByteToShort(byte byte1, byte byte2)
        {
            // byte2 is the high byte, so (0x34, 0x12) yields 0x1234.
            return (short) ((byte2 << 8) + byte1);
        }

        /// <summary>
        /// Writes the high byte first, and param needs at least four elements.
        /// </summary>
        public static void ByteFromShort(short x,short y, ref byte[] param)
        {
            param[0] = (byte)(x >> 8);
            param[1] = (byte)(x & 0xFF); //x
            param[2] = (byte)(y >> 8);
            param[3] = (byte)(y & 0xFF); // y
        }
    }
}
