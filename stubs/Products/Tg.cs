// Stand-in for the product plug-in, which comes from outside this project: a Tg mouse (wired, and
// wireless behind the Tg receiver), the Tg receiver and a Tg keyboard.
using BelteTor;

namespace Products.Standin
{
    public class StandinTgMouse : TgMouse, IDpi, ILed
    {
        public StandinTgMouse() : this(Standin.PID_TG_MOUSE) { }

        public StandinTgMouse(object deviceObject) : this(Standin.PID_TG_MOUSE, deviceObject) { }

        protected StandinTgMouse(ushort pid) : base(Standin.VID, pid) { }

        protected StandinTgMouse(ushort pid, object deviceObject) : base(Standin.VID, pid, deviceObject)
        {
            ProfileDefalut = StandinMouse.DefaultProfile();
            ProductImage = Standin.Picture("Mouse.png");
        }

        public override string ProductName
        {
            get { return "Stand-in Tg Mouse"; }
        }

        public override HidKeyParameter[] HidKeyMap
        {
            get { return StandinMouse.HidKeyMap; }
        }

        protected override ButtonLablePosition[] LabelPositions { get; set; } = StandinMouse.LabelPositions();

        public override ProfileBase CreateProfile(int id, byte profileId, string name, bool isOnBoard)
        {
            return StandinMouse.CreateProfile(ProfileDefalut, id, profileId, name);
        }

        public override ProfileBase CreateProfile(ProfileBase profile)
        {
            return StandinMouse.CreateProfile(profile);
        }
    }

    public class StandinTgMouseWireless : StandinTgMouse, IWireless
    {
        public StandinTgMouseWireless() : base(Standin.PID_TG_MOUSE_WIRELESS) { }

        public StandinTgMouseWireless(object deviceObject) : base(Standin.PID_TG_MOUSE_WIRELESS, deviceObject) { }

        public override string ProductName
        {
            get { return "Stand-in Tg Mouse (wireless)"; }
        }

        public string DongleName { get; set; }

        public string DonglePath { get; set; }
    }

    public class StandinTgReceiver : TgDongle
    {
        private static readonly ushort[] s_connectablePid = { Standin.PID_TG_MOUSE_WIRELESS };

        public StandinTgReceiver() : base(Standin.VID, Standin.PID_TG_RECEIVER) { }

        public StandinTgReceiver(object deviceObject) : base(Standin.VID, Standin.PID_TG_RECEIVER, deviceObject) { }

        public override string ProductName
        {
            get { return "Stand-in Tg Receiver"; }
        }

        public override ushort[] ConnectablePid
        {
            get { return s_connectablePid; }
        }
    }

    public class StandinTgKeyboard : TgKeyboard, ILed
    {
        private KeyUnit[] _keyUnits;
        private int[] _matrixIds;

        public StandinTgKeyboard() : base(Standin.VID, Standin.PID_TG_KEYBOARD) { }

        public StandinTgKeyboard(object deviceObject) : base(Standin.VID, Standin.PID_TG_KEYBOARD, deviceObject)
        {
            ProfileDefalut = StandinKeyboard.DefaultProfile(true);
            ProductImage = Standin.Picture("Keyboard.png");
            _keyUnits = StandinKeyboard.KeyUnits();
            _matrixIds = StandinKeyboard.MatrixIds();
        }

        public override string ProductName
        {
            get { return "Stand-in Tg Keyboard"; }
        }

        public override KeyUnit[] KeyUnitArray
        {
            get { return _keyUnits; }
        }

        public override int[] MatrixIds
        {
            get { return _matrixIds; }
        }

        public override HidKeyParameter[] HidKeyMap
        {
            get { return StandinKeyboard.HidKeyMap; }
        }

        public override ProfileBase CreateProfile(int id, byte profileId, string name, bool isOnBoard)
        {
            return StandinKeyboard.CreateProfile(ProfileDefalut, id, profileId, name, true);
        }

        public override ProfileBase CreateProfile(ProfileBase profile)
        {
            return StandinKeyboard.CreateProfile(profile, true);
        }
    }
}
