/*
 * Holds the settings of one key as a serializable record. These are its byte KeyId, four short ids
 * F0 to F3, a work mode, a function index, travel distances, four DKS keys with four trigger
 * conditions, two delays, a sensitivity byte and macro details. Every member is a private field
 * behind a get/set property that stores and returns the value unchanged. There are no range checks
 * and no links between properties, so callers must keep the values consistent themselves. A new
 * instance holds zero in every numeric and enum field and null in MacroName. TgTravelKeyParam
 * derives from it and adds wider travel values.
 */
using BelteTor;
using System;
using System.Xml.Serialization;

namespace BelteTor
{
    /// <summary>
    /// The Serializable attribute lets runtime serializers store the private fields. The derived
    /// TgTravelKeyParam carries it too, so its extra fields are stored along with these.
    /// </summary>
    [Serializable]
    public class HyKeyParam
    {
        private byte _global_Travel;
        private byte _keyId;
        /// <summary>
        /// The four F ids are short, wider than the byte KeyId, so they can hold values above 255.
        /// Their properties pass values through without a range check.
        /// </summary>
        private short _key_Id_F0;
        private short _key_Id_F1;
        private short _key_Id_F2;
        private short _key_Id_F3;
        private byte _workMode;
        private short _macroAddress;
        private short _macroLen;
        /// <summary>
        /// The setter does not check this field against the names in HyKeyTravelFunctionIndex, so
        /// any value of the enum's underlying type can be stored. A new instance starts at the
        /// enum's zero value.
        /// </summary>
        private HyKeyTravelFunctionIndex _functionId;

        /// <summary>
        /// DKS_Key1 to 4 and TriggerCondition1 to 4 are eight separate fields with their own
        /// properties, and setting one never changes another.
        /// </summary>
        private byte _dks_key1;
        private byte _dks_key2;
        private byte _dks_key3;
        private byte _dks_key4;

        private byte _triggerCondition1;
        private byte _triggerCondition2;
        private byte _triggerCondition3;
        private byte _triggerCondition4;

        /// <summary>
        /// Both delays are signed shorts, so a larger number forced in by a cast wraps to a
        /// negative one: (short)40000 stores -25536.
        /// </summary>
        private short _delay_MT;
        private short _delay_TGL;

        private byte _sensitivity_DKS;

        /// <summary>
        /// In TgTravelKeyParam these byte travels have ushort counterparts that are stored
        /// separately, so writing one side does not update the other.
        /// </summary>
        private byte _singleTriggerTravel;
        private byte _quickTriggerPressTravel;
        private byte _quickTriggerReleaseTravel;

        private byte _ohidWorkParam;
        private byte _initTriggerTravel;
        private byte _singleReleaseTravel;

        private byte _stKey;
        private byte _stMode;

        private byte _macroId;
        /// <summary>
        /// MacroName is the only reference-typed field and stays null until set, so readers must
        /// handle null.
        /// </summary>
        private string _macroName;

        public byte STMode
        {
            get { return _stMode; }
            set { _stMode = value; }
        }

        public byte STKey
        {
            get { return _stKey; }
            set { _stKey = value; }
        }

        public byte SingleReleaseTravel
        {
            get { return _singleReleaseTravel; }
            set { _singleReleaseTravel = value; }
        }


        public byte InitTriggerTravel
        {
            get { return _initTriggerTravel; }
            set { _initTriggerTravel = value; }
        }

        public byte OHIDWorkParam
        {
            get { return _ohidWorkParam; }
            set { _ohidWorkParam = value; }
        }

        public byte Global_Travel
        {
            get { return _global_Travel; }
            set { _global_Travel = value; }
        }

        public byte SingleTriggerTravel
        {
            get { return _singleTriggerTravel; }
            set { _singleTriggerTravel = value; }
        }

        public byte QuickTriggerPressTravel
        {
            get { return _quickTriggerPressTravel; }
            set { _quickTriggerPressTravel = value; }
        }

        public byte QuickTriggerReleaseTravel
        {
            get { return _quickTriggerReleaseTravel; }
            set { _quickTriggerReleaseTravel = value; }
        }

        public byte KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        public short Key_Id_F0
        {
            get { return _key_Id_F0; }
            set { _key_Id_F0 = value; }
        }

        public short Key_Id_F1
        {
            get { return _key_Id_F1; }
            set { _key_Id_F1 = value; }
        }

        public short Key_Id_F2
        {
            get { return _key_Id_F2; }
            set { _key_Id_F2 = value; }
        }

        public short Key_Id_F3
        {
            get { return _key_Id_F3; }
            set { _key_Id_F3 = value; }
        }

        public short MacroAddress
        {
            get { return _macroAddress; }
            set { _macroAddress = value; }
        }

        public short MacroLen
        {
            get { return _macroLen; }
            set { _macroLen = value; }
        }

        public byte MacroId
        {
            get { return _macroId; }
            set { _macroId = value; }
        }

        public string MacroName
        {
            get { return _macroName; }
            set { _macroName = value; }
        }

        public byte WorkMode
        {
            get { return _workMode; }
            set { _workMode = value; }
        }

        public HyKeyTravelFunctionIndex FunctionId
        {
            get { return _functionId; }
            set { _functionId = value; }
        }

        public byte DKS_Key1
        {
            get { return _dks_key1; }
            set { _dks_key1 = value; }
        }

        public byte DKS_Key2
        {
            get { return _dks_key2; }
            set { _dks_key2 = value; }
        }

        public byte DKS_Key3
        {
            get { return _dks_key3; }
            set { _dks_key3 = value; }
        }

        public byte DKS_Key4
        {
            get { return _dks_key4; }
            set { _dks_key4 = value; }
        }

        public byte TriggerCondition1
        {
            get { return _triggerCondition1; }
            set { _triggerCondition1 = value; }
        }

        public byte TriggerCondition2
        {
            get { return _triggerCondition2; }
            set { _triggerCondition2 = value; }
        }

        public byte TriggerCondition3
        {
            get { return _triggerCondition3; }
            set { _triggerCondition3 = value; }
        }

        public byte TriggerCondition4
        {
            get { return _triggerCondition4; }
            set { _triggerCondition4 = value; }
        }

        public short Delay_MT
        {
            get { return _delay_MT; }
            set { _delay_MT = value; }
        }

        public short Delay_TGL
        {
            get { return _delay_TGL; }
            set { _delay_TGL = value; }
        }

        public byte Sensitivity_DKS
        {
            get { return _sensitivity_DKS; }
            set { _sensitivity_DKS = value; }
        }

        /// <summary>
        /// The public parameterless constructor leaves every field at its default. XmlSerializer
        /// needs such a constructor to create instances when reading.
        /// </summary>
        public HyKeyParam()
        {
        }
    }
}
