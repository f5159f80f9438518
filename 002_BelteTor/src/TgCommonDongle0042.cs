/*
 * TgDongle fixed to vid 0x2605 and pid 0x0042, which can be built with or without a device object.
 */
namespace BelteTor
{
    public class TgCommonDongle0042 : TgDongle
    {
        public TgCommonDongle0042() : 
                base(0x2605, 0x0042)
        {
        }

        public TgCommonDongle0042(object deviceObject) : 
                base(0x2605, 0x0042, deviceObject)
        {
        }
    }
}
