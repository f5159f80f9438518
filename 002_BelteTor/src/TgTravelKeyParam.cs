/*
 * Extends the per-key record with 16-bit unsigned travel values and a second function index, so
 * travels from 0 to 65535 can be held next to the base class's byte travels. Each ushort field is
 * separate from its byte counterpart in HyKeyParam. For example, setting Short_Global_Travel to
 * 300 leaves Global_Travel as it was.
 */
using BelteTor;
using System;

namespace BelteTor
{
    [Serializable]
    public class TgTravelKeyParam : HyKeyParam
    {
        private ushort _short_global_Travel;
        /// <summary>
        /// TgFunctionIndex is a public field rather than a property, and it is independent of the
        /// inherited FunctionId.
        /// </summary>
        public TgKeyTravelFunctionIndex TgFunctionIndex;
        private ushort _short_quickTriggerPressTravel;
        private ushort _short_quickTriggerReleaseTravel;

        private ushort _short_initTriggerTravel;
        private ushort _short_singleTriggerTravel;
        private ushort _short_singleReleaseTravel;
        public ushort Short_Global_Travel
        {
            get { return _short_global_Travel; }
            set { _short_global_Travel = value; }
        }

        public ushort Short_QuickTriggerPressTravel
        {
            get { return _short_quickTriggerPressTravel; }
            set { _short_quickTriggerPressTravel = value; }
        }

        public ushort Short_QuickTriggerReleaseTravel
        {
            get { return _short_quickTriggerReleaseTravel; }
            set { _short_quickTriggerReleaseTravel = value; }
        }

        public ushort Short_InitTriggerTravel
        {
            get { return _short_initTriggerTravel; }
            set { _short_initTriggerTravel = value; }
        }

        public ushort Short_SingleTriggerTravel
        {
            get { return _short_singleTriggerTravel; }
            set { _short_singleTriggerTravel = value; }
        }

        public ushort Short_SingleReleaseTravel
        {
            get { return _short_singleReleaseTravel; }
            set { _short_singleReleaseTravel = value; }
        }
    }
}
