/*
 * Defines a mouse device type: both constructors set DevType to Mouse, and the constructor that
 * takes a device object also sets all four front and side picture sizes to 450 when LEDs are
 * supported, then calls Initialize.
 */
using System.Windows;

namespace BelteTor
{
    public class TgMouseV2 : TgMouse
    {
        
        public TgMouseV2(ushort vid, ushort pid)
            : base(vid, pid)
        {
            DevType = DeviceType.Mouse;
        }

        public TgMouseV2(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Mouse;
            if (IsSupportLed)
            {
                PicWidthFront = PicHeightFront = PicWidthSide = PicHeightSide = 450;
            }
            Initialize();
        }
    }
}
