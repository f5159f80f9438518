/*
 * TgDongle for vid 0x2605, pid 0x0037; the second constructor also takes the device object.
 */
namespace BelteTor {
    public class TgCommonDongle0037 : TgDongle, IDongle {
        public TgCommonDongle0037() : 
                base(0x2605, 0x0037) {
        }

        public TgCommonDongle0037(object deviceObject) : 
                base(0x2605, 0x0037, deviceObject) {
        }
    }
}
