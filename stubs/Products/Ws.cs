// Stand-in for the product plug-in, which comes from outside this project: a Ws keyboard.
using BelteTor;

namespace Products.Standin
{
    public class StandinWsKeyboard : WsKeyboard
    {
        private KeyUnit[] _keyUnits;
        private byte[,] _keyMatrix;

        public StandinWsKeyboard() : base(Standin.VID, Standin.PID_WS_KEYBOARD) { }

        public StandinWsKeyboard(object deviceObject) : base(Standin.VID, Standin.PID_WS_KEYBOARD, deviceObject)
        {
            ProfileDefalut = StandinKeyboard.DefaultProfile();
            ProductImage = Standin.Picture("Keyboard.png");
            _keyUnits = StandinKeyboard.KeyUnits();
            _keyMatrix = StandinKeyboard.KeyMatrix();
        }

        /// <summary>
        /// Constant, because the base constructor already builds the serial number from it.
        /// </summary>
        public override string ProductName
        {
            get { return "Stand-in Ws Keyboard"; }
        }

        public override KeyUnit[] KeyUnitArray
        {
            get { return _keyUnits; }
        }

        public override byte[,] KeyMatrix
        {
            get { return _keyMatrix; }
        }

        public override HidKeyParameter[] HidKeyMap
        {
            get { return StandinKeyboard.HidKeyMap; }
        }

        public override ProfileBase CreateProfile(int id, byte profileId, string name, bool isOnBoard)
        {
            return StandinKeyboard.CreateProfile(ProfileDefalut, id, profileId, name);
        }

        public override ProfileBase CreateProfile(ProfileBase profile)
        {
            return StandinKeyboard.CreateProfile(profile);
        }
    }
}
