// Stand-in for the product plug-in, which comes from outside this project: a Jm mouse (wired, and
// wireless behind the Jm receiver) and the Jm receiver.
using BelteTor;

namespace Products.Standin
{
    public class StandinJmMouse : JmMouse, IDpi, ILed, IDpiLed, ILiftedJm
    {
        private static readonly LedEffectIndex[] s_dpiLedEffect = { LedEffectIndex.Off, LedEffectIndex.Static, LedEffectIndex.Breathing };

        public StandinJmMouse() : this(Standin.PID_JM_MOUSE) { }

        public StandinJmMouse(object deviceObject) : this(Standin.PID_JM_MOUSE, deviceObject) { }

        protected StandinJmMouse(ushort pid) : base(Standin.VID, pid) { }

        protected StandinJmMouse(ushort pid, object deviceObject) : base(Standin.VID, pid, deviceObject)
        {
            ProfileDefalut = StandinMouse.DefaultProfile(true);
            ProductImage = Standin.Picture("Mouse.png");
        }

        public override string ProductName
        {
            get { return "Stand-in Jm Mouse"; }
        }

        /// <summary>
        /// The Jm bases read no resolution range from the device: 200 to 8000 in steps of 200, so
        /// that every value has a code in DpiDictionary (steps of 100 up to 4000, of 200 above).
        /// </summary>
        protected override void Initialize()
        {
            SensorParam.MinDpi = 200;
            SensorParam.MaxDpi = 8000;
            SensorParam.StepDpi = 200;
        }

        /// <summary>
        /// Lift-off distance and the sensor options (motion sync, ripple control, angle snapping,
        /// sensor mode); their settings are read from the device.
        /// </summary>
        protected override void GetSensorAttribute(ref bool isSupportLifted, ref bool isSupportSensorFeature)
        {
            isSupportLifted = isSupportSensorFeature = true;
        }

        public override bool IsSupportResponseTime
        {
            get { return true; }
        }

        /// <summary>
        /// In the order of the DPI light module's list: off, static, breathing.
        /// </summary>
        public LedEffectIndex[] DpiLedEffect
        {
            get { return s_dpiLedEffect; }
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

    public class StandinJmMouseWireless : StandinJmMouse, IWireless, IBattery
    {
        public StandinJmMouseWireless() : base(Standin.PID_JM_MOUSE_WIRELESS) { }

        public StandinJmMouseWireless(object deviceObject) : base(Standin.PID_JM_MOUSE_WIRELESS, deviceObject) { }

        public override string ProductName
        {
            get { return "Stand-in Jm Mouse (wireless)"; }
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

    public class StandinJmReceiver : JmDongle
    {
        private static readonly ushort[] s_connectablePid = { Standin.PID_JM_MOUSE_WIRELESS };

        public StandinJmReceiver() : base(Standin.VID, Standin.PID_JM_RECEIVER) { }

        public StandinJmReceiver(object deviceObject) : base(Standin.VID, Standin.PID_JM_RECEIVER, deviceObject) { }

        public override string ProductName
        {
            get { return "Stand-in Jm Receiver"; }
        }

        public override ushort[] ConnectablePid
        {
            get { return s_connectablePid; }
        }
    }
}
