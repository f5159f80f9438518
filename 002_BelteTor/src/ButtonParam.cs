/*
 * Maps a key's assigned function id and parameter bytes to the index of the function menu item to
 * select, with -1 meaning no item. GetSelectedFunctionItem switches on FunctionIndex. Many
 * functions map to a fixed index, and the rest go to protected virtual Parse methods that look at
 * the data bytes, KeyId, the Data field or FnLayer. Subclasses override single Parse methods to
 * change one function's mapping, as CommonMouseButtonParam does for the wheel.
 */
using System;

namespace BelteTor
{
    /// <summary>
    /// 按键功能菜单项参数
    /// </summary>
    [Serializable]
    public class ButtonParam : KeyButtonParamBase
    {
        /// <summary>
        /// Both constructors only forward their arguments to KeyButtonParamBase.
        /// </summary>
        public ButtonParam(DeviceBase device):base(device)
        {
        }

        public ButtonParam(int id, int keyId, byte functionId, byte[] data, DeviceBase device, bool isCustom = false,bool fnLayer=false) : base(id,keyId,functionId, data, device, isCustom, fnLayer)
        {           
        }
        /// <summary>
        /// Returns 0 when the first data byte equals this key's KeyId, and 2 for any other byte.
        /// Example: KeyId 3 with data[0] 3 gives 0, and data[0] 4 gives 2. data must hold at least
        /// one byte.
        /// </summary>
        protected virtual int ParseMouseButtonFunction(byte[] data)
        {
            int result;
            if (KeyId == data[0])
            {
                result = 0;
            }
            else  
            {
                result = 2;
            }
            return result;
        }
        /// <summary>
        /// Reads the Data field and FnLayer rather than the data argument. Returns 0 only for KeyId
        /// 10 with Data[0] 0x01 or KeyId 11 with Data[0] 0xFF, and only off the fn layer.
        /// Everything else gives 2, including those same pairs on the fn layer.
        /// </summary>
        protected virtual int ParseWheelFunction(byte[] data)
        {
            int result;
            if ((KeyId == 10 && Data[0] == 0x01 && !FnLayer  ) || (KeyId == 11 && Data[0] == 0xFF && !FnLayer))
            {
                result = 0;
            }
            else 
            {
                result = 2;
            }
            return result;
        }
        /// <summary>
        /// Both OTF functions map to 3 whatever the data.
        /// </summary>
        protected virtual int ParseDpiOTFFunction(byte[] data)
        {
            return 3;
        }

        /// <summary>
        /// data[0] is matched against groups of values and data[1] against a list for each group,
        /// while data[2] must be 0 for any group to match, so data needs at least three bytes. A
        /// listed data[1] gives 8 and an unlisted one gives 1. A data[0] in no group, or a nonzero
        /// data[2], also gives 1.
        /// </summary>
        protected virtual int ParseCombineKeyFunction(byte[] data)
        {
            int result = -1;  //没有选中项
            byte val = data[0];
            if ((val == 0x01 || val == 0x10) && data[2] == 0)    //组合键
            {
                switch (data[1])
                {
                    case 27:
                    case 6:
                    case 25:
                    case 22:
                    case 19:
                    case 29:
                    case 28:
                    case 4:
                    case 46:
                    case 45:
                        result = 8;
                        break;
                    default:
                        result = 1;
                        break;
                }
            }
            else if ((val == 0x08 || val == 0x80) && data[2] == 0)      //修饰键组合键
            {
                switch (data[1])
                {
                    case 22:  //cntr+s, cntr+f
                    case 82:  //cntr+home
                    case 16:  //win+m
                    case 21:  //win+r
                    case 7:   //win+d
                    case 15:  //win+l
                    case 55:  //win+PrintScreen
                    case 43:  //win+tab
                    case 19:  //win+p
                    case 54:  //win+,
                    case 27: //win+x
                    case 10: //win+g
                    case 46: //win+=
                    case 11: //win+h
                    case 41: //win+esc
                    case 8: // win+e
                        result = 8;
                        break;
                    default:
                        result = 1;
                        break;
                }
            }
            else if (val == 0x09 && data[2] == 0) //win + 字母
            {
                // This group has no default case, so an unlisted data[1] keeps the initial -1:
                // data {0x09, 18, 0} gives 8, but {0x09, 5, 0} gives -1.
                switch (data[1])
                {
                    case 18:
                    case 7:
                    case 80:
                    case 79:
                    case 61: //win+\
                        result = 8;
                        break;
                }
            }
            else if (val == 3 && data[2] == 0)
            {
                if (data[1] == 41)                          //Ctrl+esc
                {
                    result = 8;
                }
                else
                {
                    result = 1;
                }
            }
            else if (val == 10 && data[2] == 0)
            {
                // Example: data {10, 22, 0} gives 8, and {10, 23, 0} gives 1.
                if (data[1] == 22)                          //alt+f4
                {
                    result = 8;
                }
                else
                {
                    result = 1;
                }
            }
            else if ((val == 4 || val == 0x40) && data[2] == 0)
            {
                switch (data[1])
                {
                    case 43:
                    case 61:
                        result = 8;
                        break;
                    default:
                        result = 1;
                        break;
                }
            }
            else
            {
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Gives 8 when either of the first two bytes is 0x82, otherwise -1. The non-short-circuit
        /// | reads both bytes, so data needs at least two.
        /// </summary>
        protected virtual int ParsePowerKeysFunction(byte[] data)
        {
            int result;
            if ((0x82 == data[0]) | (0x82 == data[1]))
            {
                result = 8;
            }
            else 
            {
                result = -1;
            }
            return result;
        }

        protected virtual int ParseMediaKeysFunction(byte[] data)
        {
            int result;
            // data[0] is the high byte. For example, {0x01, 0x94} gives 0x194 and selects 8, while
            // {0x00, 0xE9} gives 0xE9 and falls through to 7.
            int tempInt = (data[0] << 8) | data[1]; //将两个字节组合在一起，16比特
            if (0x194 == tempInt)  //聆听（外部程序）
            {
                result = 8;
            }
            else if (0x223 == tempInt)  //浏览器收藏夹
            {
                result = 8;
            }
            else if (0x221 == tempInt)  //浏览器搜索
            {
                result = 8;
            }
            else 
            {
                result = 7;
            }
            return result;
        }

        /// <summary>
        /// Returns -1 for every input, so a vendor key selects no item.
        /// </summary>
        protected virtual int ParseVendorKeysFunction(byte[] data)
        {
            int result = -1;
            byte val = data[0];
            return result;
        }

        /// <summary>
        /// DpiStageUp on KeyId 9 returns 0 and on any other key returns 3. ParseDpiDownFunction
        /// does the same for KeyId 8. Neither reads the data argument.
        /// </summary>
        protected virtual int ParseDpiUpFunction(byte[] data)
        {
            int result;
            if (KeyId == 9)
            {
                result = 0;
            }
            else   
            {
                result = 3;
            }
            return result;
        }

        protected virtual int ParseDpiDownFunction(byte[] data)
        {
            int result;
            if (KeyId == 8)
            {
                result = 0;
            }
            else  
            {
                result = 3;
            }
            return result;
        }

        /// <summary>
        /// Shared by BrightnessUp, BrightnessDown and LightingMode: KeyId 15 gives 0 and any other
        /// key gives 5.
        /// </summary>
        protected virtual int ParseLightingModeFunction(byte[] data)
        {
            int result;
            if (KeyId == 15)
            {
                result = 0;
            }
            else 
            {
                result = 5;
            }
            return result;
        }

        /// <summary>
        /// Casts functionId to FunctionIndex. A value with no case below, including one outside the
        /// enum, returns -1, and -1 from a Parse method is passed back unchanged.
        /// </summary>
        public override int GetSelectedFunctionItem(int functionId, byte[] data)
        {
            int result = -1;
            switch ((FunctionIndex)functionId)
            {
                case FunctionIndex.Off:
                    {
                        result = 9;
                        break;
                    }
                case FunctionIndex.MouseButton:
                    {
                        result = ParseMouseButtonFunction(data);
                        break;
                    }
                case FunctionIndex.DoubleClick:
                    {
                        result = 2;
                        break;
                    }
                case FunctionIndex.TurboButton:
                    {
                        result = 2;
                        break;
                    }
                case FunctionIndex.Wheel:
                    {
                        result = ParseWheelFunction(data);
                        break;
                    }
                case FunctionIndex.TurboWheel:
                    {
                        result = 2;
                        break;
                    }
                case FunctionIndex.CombineKey:
                    {
                        result = ParseCombineKeyFunction(data);
                        break;
                    }
                case FunctionIndex.PowerKeys:
                    {
                        result = ParsePowerKeysFunction(data);
                        break;
                    }
                case FunctionIndex.MediaKeys:
                    {
                        result = ParseMediaKeysFunction(data);
                        break;
                    }
                case FunctionIndex.VendorKey:
                    {
                        result = ParseVendorKeysFunction(data);
                        break;
                    }
                case FunctionIndex.TurboKey:
                    result = 1;
                    break;
                // All four macro types share index 4, whatever the data.
                case FunctionIndex.MacroType1:
                case FunctionIndex.MacroType2:
                case FunctionIndex.MacroType3:
                case FunctionIndex.MacroType4:
                    {
                        result = 4;
                        break;
                    }
                case FunctionIndex.DpiStageUp:
                    {
                        result = ParseDpiUpFunction(data);
                        break;
                    }
                case FunctionIndex.DpiStageDown:
                    {
                        result = ParseDpiDownFunction(data);
                        break;
                    }
                case FunctionIndex.DpiStageN:
                case FunctionIndex.DpiStageCycleUp:
                case FunctionIndex.DpiStageCycleDown:
                    {
                        result = 3;
                        break;
                    }
                case FunctionIndex.DpiOTF1:
                case FunctionIndex.DpiOTF2:
                    {
                        result = ParseDpiOTFFunction(data);
                        break;
                    }
                case FunctionIndex.ProfileUp:
                case FunctionIndex.ProfileDown:
                case FunctionIndex.ProfileN:
                case FunctionIndex.ProfileCycleUp:
                case FunctionIndex.ProfileCycleDown:
                    {
                        result = 6;
                        break;
                    }
                case FunctionIndex.BrightnessUp:
                case FunctionIndex.BrightnessDown:
                case FunctionIndex.LightingMode:
                    {
                        result = ParseLightingModeFunction(data);
                        break;
                    }
                case FunctionIndex.Cursor:
                case FunctionIndex.TurboCursor:
                    result = 2;
                    break;
                case FunctionIndex.HorizontalWheel:
                    {
                        result = 2;
                        break;
                    }
                case FunctionIndex.Digitizer:
                    {
                        result = 13;
                        break;
                    }
                case FunctionIndex.Program:
                    {
                        result = 11;
                        break;
                    }
                case FunctionIndex.Website:
                    {
                        result = 11;
                        break;
                    }
                case FunctionIndex.Text:
                    {
                        result = 12;
                        break;
                    }
                case FunctionIndex.Focus:
                    {
                        result = 8;
                        break;
                    }
                case FunctionIndex.SnapShot:
                    {
                        result = 2;
                        break;
                    }
            }
            return result;
        }
    }
}
