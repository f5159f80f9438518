/*
 * Maps a key's stored function id and raw data bytes to an integer item number.
 * GetSelectedFunctionItem switches on the function id, and most ids map to a fixed number.
 * Combination keys, power keys, media keys, vendor keys and lighting functions go instead to
 * protected virtual parsers that a subclass may override. The combination-key parser inspects the
 * modifier byte, main-key byte and third byte. It compares against the device's own code for this
 * key through GetKeyValue, which asks the device only when it implements IKeyboard.
 */
namespace BelteTor
{
    using System;

    [Serializable]
    public class KeyParam : KeyButtonParamBase
    {
        #region Constructors
        public KeyParam(DeviceBase device) : base(device)
        { }
        public KeyParam(int id, int keyId, byte functionId, byte[] data, DeviceBase device, bool isCustom = false, bool fnLayer = false) : base(id, keyId, functionId, data, device, isCustom, fnLayer)
        { }
        #endregion

        /// <summary>
        /// Reads data[0] as the modifier byte and data[1] as the main key, and requires data[2] to
        /// be zero for the modifier-specific branches. It returns 8 for listed modifier and
        /// main-key pairs, 0 when the data is just this key itself, and 1 for any other
        /// combination. A -1 remains only in the 0x09 branch for unlisted main keys. Example:
        /// {0x01, 0x06, 0x00} gives 8. At least two bytes are always read, and a third whenever
        /// data[0] is one of the values tested together with data[2].
        /// </summary>
        protected virtual int ParseCombineKeyFunction(byte[] data)
        {
            int functionItem = -1;

            if ((data[0] == 0x01 || data[0] == 0x10) && data[2] == 0x00)
            {
                    switch (data[1])
                    {
                        case 0x1B: //27
                        case 0x06: //6
                        case 0x19: //25
                        case 0x16: //22

                        case 0x13: //19
                        case 0x1D: //29
                        case 0x1C: //28
                        case 0x04: //4

                        case 0x2E: //46
                        case 0x2D: //45

                            // These main keys, under modifier 0x01 or 0x10 with a zero third byte,
                            // are the special combinations that give 8.
                            functionItem = 8;
                            break;
                        // An unlisted non-zero main key gives 1. With no main key, the result is 0
                        // when the modifier is this key's own (KeyId 97 with 0x01, or KeyId 109
                        // with 0x10) or when the device reports 0 as this key's value; otherwise
                        // it is 1. Example: KeyId 97 with {0x01, 0x00, 0x00} gives 0.
                        default:
                            if (data[1] == 0x00)
                            {
                                if ((KeyId == 97 && data[0] == 0x01) || GetKeyValue(KeyId) == data[1])
                                {
                                    functionItem = 0;
                                }
                                else if ((KeyId == 109 && data[0] == 0x10) || GetKeyValue(KeyId) == data[1])
                                {
                                    functionItem = 0;
                                }
                                else
                                    functionItem = 1;
                            }
                            else
                                functionItem = 1;
                            break;
                    }
            }
            else if ((data[0] == 0x08 || data[0] == 0x80) && data[2] == 0x00)
            {
                    switch (data[1])
                    {
                        case 0x16:      //22
                        case 0x52:      //82
                        case 0x10:      //16
                        case 0x15:      //21
                        case 0x07:      //7
                        case 0x0F:      //15
                        case 0x37:      //55
                        case 0x2B:      //43
                        case 0x13:      //19
                        case 0x36:      //54
                        case 0x1B:      //27
                        case 0x0A:      //10
                        case 0x2E:      //46
                        case 0x0B:      //11
                        case 0x29:      //41
                        case 0x08:      //8
                            functionItem = 8;
                            break;
                        default:
                            if (data[1] == 0x00)
                            {
                                // Same pattern for modifier 0x08, owned by KeyId 98; 0x80 with no
                                // main key gives 1 unless the device value for this key is 0.
                                if ((KeyId == 98 && data[0] == 0x08) || GetKeyValue(KeyId) == data[1])
                                {
                                    functionItem = 0;
                                }
                                else
                                    functionItem = 1;
                            }
                            else
                                functionItem = 1;

                            break;
                    }
            }
            else if (data[0] == 0x09 && data[2] == 0x00)
            {
                // No default case here: main keys other than those listed leave the result at -1.
                switch (data[1])
                {
                    case 0x12:       //18
                    case 0x07:       //7
                    case 0x50:       //80
                    case 0x4F:       //79                          

                    case 0x3D:       //61
                        functionItem = 8;
                        break;
                }
            }
            else if (data[0] == 0x03 && data[2] == 0x00)
            {
                // Only this one main key gives 8; anything else, including no main key, gives 1.
                if (data[1] == 0x29)       //41
                {
                    functionItem = 8;
                }
                else
                    functionItem = 1;
            }
            else if (data[0] == 0x0A && data[2] == 0x00)
            {
                if (data[1] == 0x16)       //22
                {
                    functionItem = 8;
                }
                else
                    functionItem = 1;
            }
            else if ((data[0] == 0x04 || data[0] == 0x40) && data[2] == 0x00)
            {
                    switch (data[1])
                    {
                        case 0x2B:       //43
                        case 0x3D:       //61
                            functionItem = 8;
                            break;

                        default:
                            if (data[1] == 0x00)
                            {
                                // KeyId 99 owns 0x04 and KeyId 106 owns 0x40, the same pairs the
                                // generic modifier branch below checks.
                                if ((KeyId == 99 && data[0] == 0x04) || GetKeyValue(KeyId) == data[1])
                                {
                                    functionItem = 0;
                                }
                                else if ((KeyId == 106 && data[0] == 0x40) || GetKeyValue(KeyId) == data[1])
                                {
                                    functionItem = 0;
                                }
                                else
                                    functionItem = 1;
                            }
                            else
                                functionItem = 1;
                            break;
                    }
            }
            else if (data[0] != 0x00 && data[1] == 0x00)//data[0] is the modifier key, data[1] is the main key
            {
                if (KeyId == 78 && data[0] == 0x02) //left shift
                {
                    functionItem = 0;
                }
                else if (KeyId == 91 && data[0] == 32) //right shift
                {
                    functionItem = 0;
                }
                else if (KeyId == 99 && data[0] == 0x04) //left alt
                {
                    functionItem = 0;
                }
                else if (KeyId == 106 && data[0] == 0x40) //right alt
                {
                    functionItem = 0;
                }
                else
                    functionItem = 1;
            }
            else if (data[0] == 0x00 && data[1] != 0x00)//data[0] is the modifier key, data[1] is the main key
            {
                // With the base GetKeyValue and no IKeyboard device, -1 never equals a non-zero
                // byte, so this branch then gives 1.
                if (GetKeyValue(KeyId) == data[1])                      //Main Key
                {
                    functionItem = 0;
                }
                else
                    functionItem = 1;
            }
            else
                functionItem = 1;

            return functionItem;
        }

        /// <summary>
        /// Returns 8 when either of the first two bytes is 0x82, else -1; data[1] is read only when
        /// data[0] is not 0x82.
        /// </summary>
        protected virtual int ParsePowerKeysFunction(byte[] data)
        {
            int functionItem = -1;
            if (0x82 == data[0] || 0x82 == data[1])
            {
                functionItem = 8;
            }
            else
                functionItem = -1;

            return functionItem;
        }

        /// <summary>
        /// Returns 7 whatever the data holds, without reading it.
        /// </summary>
        protected virtual int ParseMediaKeysFunction(byte[] data)
        {
            return 7;
        }

        protected virtual int ParseVendorKeysFunction(byte[] data)
        {
            int functionItem = -1;
            switch (data[0])
            {
                default:
                    break;
            }
            return functionItem;
        }

        /// <summary>
        /// Returns 5 for brightness up, brightness down and lighting mode alike, without reading
        /// data.
        /// </summary>
        protected virtual int ParseLightingModeFunction(byte[] data)
        {
            return 5;
        }

        /// <summary>
        /// Function ids not listed in the switch, including values not defined in FunctionIndex,
        /// return -1. Several ids share a number: the mouse-button, wheel, cursor and snapshot ids
        /// all give 2, and Program and Website both give 11. Only the parser cases pass data on.
        /// </summary>
        public override int GetSelectedFunctionItem(int functionId, byte[] data)
        {
            int cmbItem = -1;
            switch ((FunctionIndex)functionId)
            {
                case FunctionIndex.Off:
                    cmbItem = 9;
                    break;
                case FunctionIndex.MouseButton:
                case FunctionIndex.DoubleClick:
                case FunctionIndex.TurboButton:
                case FunctionIndex.Wheel:
                case FunctionIndex.TurboWheel:
                    cmbItem = 2;
                    break;
                case FunctionIndex.CombineKey:
                    cmbItem = ParseCombineKeyFunction(data);
                    break;
                case FunctionIndex.PowerKeys:
                    cmbItem = ParsePowerKeysFunction(data);
                    break;
                case FunctionIndex.MediaKeys:
                    cmbItem = ParseMediaKeysFunction(data);
                    break;
                case FunctionIndex.VendorKey:
                    cmbItem = ParseVendorKeysFunction(data);
                    break;
                case FunctionIndex.TurboKey:
                    cmbItem = 1;
                    break;
                case FunctionIndex.MacroType1:
                case FunctionIndex.MacroType2:
                case FunctionIndex.MacroType3:
                case FunctionIndex.MacroType4:
                    cmbItem = 4;
                    break;
                case FunctionIndex.DpiStageUp:
                case FunctionIndex.DpiStageDown:
                case FunctionIndex.DpiStageN:
                case FunctionIndex.DpiStageCycleUp:
                case FunctionIndex.DpiStageCycleDown:
                case FunctionIndex.DpiOTF1:
                case FunctionIndex.DpiOTF2:
                    cmbItem = 3;
                    break;
                case FunctionIndex.ProfileUp:
                case FunctionIndex.ProfileDown:
                case FunctionIndex.ProfileN:
                case FunctionIndex.ProfileCycleUp:
                case FunctionIndex.ProfileCycleDown:
                    cmbItem = 6;
                    break;
                case FunctionIndex.BrightnessUp:
                case FunctionIndex.BrightnessDown:
                case FunctionIndex.LightingMode:
                    cmbItem = ParseLightingModeFunction(data);
                    break;
                case FunctionIndex.Cursor:
                case FunctionIndex.TurboCursor:
                    cmbItem = 2;
                    break;
                case FunctionIndex.HorizontalWheel:
                    cmbItem = 2;
                    break;
                case FunctionIndex.Digitizer:
                    cmbItem = 13;
                    break;

                case FunctionIndex.Program:
                    cmbItem = 11;
                    break;
                case FunctionIndex.Website:
                    cmbItem = 11;
                    break;
                case FunctionIndex.Text:
                    cmbItem = 12;
                    break;
                case FunctionIndex.Focus:
                    cmbItem = 8;
                    break;
                case FunctionIndex.SnapShot:
                    cmbItem = 2;
                    break;
            }

            return cmbItem;
        }

        /// <summary>
        /// Returns -1 when the inherited _device is not an IKeyboard; otherwise returns the
        /// keyboard's value for the given key id.
        /// </summary>
        public virtual int GetKeyValue(int id)
        {
            int keyValue = -1;

            IKeyboard keyboard = _device as IKeyboard;
            if (keyboard != null)
            {
                keyValue = keyboard.GetKeyValue(id);
            }

            return keyValue;
        }
    }
}
