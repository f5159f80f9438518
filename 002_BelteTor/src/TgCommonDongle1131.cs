/*
 * TgDongle fixed to vid 0x2605 and pid 0x1131, which can be built with or without a device object,
 * and whose ReportId override always returns 10.
 */
namespace BelteTor
{
    public class TgCommonDongle1131 : TgDongle
    {
        public TgCommonDongle1131() : 
                base(0x2605, 0x1131)
        {
        }

        public TgCommonDongle1131(object deviceObject) : 
                base(0x2605, 0x1131, deviceObject)
        {
        }

        override public int ReportId
        {
            get
            {
                return 10;
            }
        }
    }
}
