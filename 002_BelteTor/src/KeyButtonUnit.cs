/*
 * Plain serializable record of one button assignment (custom flag, byte key id, function id and
 * data bytes) with no change notification or derived text. KeyButtonParamBase fills one in
 * ToKeyButtonParam and compares against it in Compare.
 */
using LangLibrary;
using System;
using System.Windows;
using ToolLibrary;

namespace BelteTor
{
    [Serializable]
    public class KeyButtonUnit
    {
        private bool _isCustom;
        private byte _keyId;
        private byte _functionId;
        private byte[] _data;

        public KeyButtonUnit()
        {
            IsCustom = false;
            KeyId = 0;
            FunctionId = 0;
            // Starts with a zeroed five-byte buffer to match the five bytes KeyButtonParamBase
            // copies in; the Data setter accepts any array, including null.
            Data = new byte[5];
        }

        public bool IsCustom
        {
            get
            {
                return _isCustom;
            }
            set
            {
                _isCustom = value;
            }
        }
        public byte KeyId
        {
            get
            {
                return _keyId;
            }
            set
            {
                _keyId = value;
            }
        }
        public byte FunctionId
        {
            get
            {
                return _functionId;
            }
            set
            {
                _functionId = value;
            }
        }
        public byte[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }
    }
}
