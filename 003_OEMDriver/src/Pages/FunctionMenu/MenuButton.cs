/*
 * Key-button menu base that adds a cursor-unit constant and helpers to pack or unpack shorts into
 * bytes.
 */
using BelteTor;
using System.Windows;
using ToolLibrary;
using UiLibrary;

namespace OEMDriver.Pages.FunctionMenu
{
    /// <summary>
    /// 按键功能菜单
    /// </summary>
    public class MenuButton : MenuBase
    {
        /// <summary>
        /// XY命令的参数是有符号，对每次的单位值进行调整
        /// </summary>
        protected readonly static int CURSOR_UNIT = 3;

        /// <summary>
        /// byte1 is the low byte: (0x34, 0x12) gives 0x1234.
        /// </summary>
        protected static short ByteToShort(byte byte1, byte byte2)
        {
            return (short)((byte2 << 8) + byte1);
        }

        /// <summary>
        /// Writes the high byte first into param, which needs at least four elements. For example,
        /// x = 0x1234 gives param[0] = 0x12 and param[1] = 0x34.
        /// </summary>
        protected static void ByteFromShort(short x, short y, ref byte[] param)
        {
            param[0] = (byte)(x >> 8);
            param[1] = (byte)(x & 0xFF);
            param[2] = (byte)(y >> 8);
            param[3] = (byte)(y & 0xFF);
        }
    }
}
