// Stand-in for the product plug-in, which comes from outside this project: a Qf mouse (wired, and
// wireless behind the Qf receiver) and the Qf receiver.
using BelteTor;

namespace Products.Standin
{
    public class StandinQfMouse : QfMouse, IDpi, ILed
    {
        public StandinQfMouse() : this(Standin.PID_QF_MOUSE) { }

        public StandinQfMouse(object deviceObject) : this(Standin.PID_QF_MOUSE, deviceObject) { }

        protected StandinQfMouse(ushort pid) : base(Standin.VID, pid) { }

        protected StandinQfMouse(ushort pid, object deviceObject) : base(Standin.VID, pid, deviceObject)
        {
            ProfileDefalut = StandinMouse.DefaultProfile(true);
            ProductImage = Standin.Picture("Mouse.png");
        }

        public override string ProductName
        {
            get { return "Stand-in Qf Mouse"; }
        }

        /// <summary>
        /// The Qf bases read no resolution range from the device: 200 to 8000 in steps of 200, so
        /// that every value has a code in DpiDictionary (steps of 100 up to 4000, of 200 above).
        /// </summary>
        protected override void Initialize()
        {
            SensorParam.MinDpi = 200;
            SensorParam.MaxDpi = 8000;
            SensorParam.StepDpi = 200;
        }

        public override bool IsSupportResponseTime
        {
            get { return true; }
        }

        protected override void InitButtonLabelPosition()
        {
            LabelPositions = StandinMouse.LabelPositions();
        }

        public override ButtonKeyIndex[] ButtonKeyIdArray
        {
            get { return StandinMouse.ButtonKeyIds; }
        }

        public override int HidValueToKeyId(int value)
        {
            return StandinMouse.HidValueToKeyId(value);
        }

        public override ProfileBase CreateProfile(int id, byte profileId, string name, bool isOnBoard)
        {
            return StandinMouse.CreateProfile(ProfileDefalut, id, profileId, name);
        }

        public override ProfileBase CreateProfile(ProfileBase profile)
        {
            return StandinMouse.CreateProfile(profile);
        }
    }

    public class StandinQfMouseWireless : StandinQfMouse, IWireless, IBattery
    {
        public StandinQfMouseWireless() : base(Standin.PID_QF_MOUSE_WIRELESS) { }

        public StandinQfMouseWireless(object deviceObject) : base(Standin.PID_QF_MOUSE_WIRELESS, deviceObject) { }

        public override string ProductName
        {
            get { return "Stand-in Qf Mouse (wireless)"; }
        }

        public string DongleName { get; set; }

        public string DonglePath { get; set; }

        /// <summary>
        /// In minutes, the ends of the sleep-time slider (0, never, aside).
        /// </summary>
        public double MinSleepTime
        {
            get { return 1; }
        }

        public double MaxSleepTime
        {
            get { return 40; }
        }
    }

    public class StandinQfReceiver : QfDongle
    {
        private static readonly ushort[] s_connectablePid = { Standin.PID_QF_MOUSE_WIRELESS };

        public StandinQfReceiver() : base(Standin.VID, Standin.PID_QF_RECEIVER) { }

        public StandinQfReceiver(object deviceObject) : base(Standin.VID, Standin.PID_QF_RECEIVER, deviceObject) { }

        public override string ProductName
        {
            get { return "Stand-in Qf Receiver"; }
        }

        public override ushort[] ConnectablePid
        {
            get { return s_connectablePid; }
        }
    }
}
