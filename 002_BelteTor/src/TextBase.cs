/*
 * Holds a named text entry with change notification, and converts it to and from a byte buffer.
 * Properties route through NotificationBase's SetValue, except ID, which also refreshes Index.
 * TextBaseToByte writes a header, the UTF-16 name, a four-byte big-endian text length and the
 * UTF-16 text. ByteToTextBase checks the header's signature and version and reads the same layout
 * back.
 */
namespace BelteTor
{
    using System;
    using System.Text;
    using ToolLibrary;

    public class TextBase : NotificationBase
    {
        #region Public Static Member
        public static readonly string FILE_EXT = "tgtext";
        #endregion

        #region Private Member
        private string _index;
        private string _name;
        private int _id;
        private string _text = "";
        private bool _sendText;
        private int _binding;
        private string _bindingKey;
        private int _length;
        private string _lengthKey;
        #endregion

        #region Private Static Member
        /// <summary>
        /// Version written at bytes 6 to 8; ByteToTextBase rejects a buffer whose version differs
        /// in any of the three bytes.
        /// </summary>
        private static byte[] s_textVer = new byte[] { 1, 0, 0 };
        #endregion

        #region Constructor
        public TextBase()
        { }
        public TextBase(int id, string name)
        {
            this.ID = id;
            this.Name = name;
        }
        #endregion

        #region Public Property
        public string Index
        {
            get { return _index; }
            set { SetValue(ref _index, value, true, "Index"); }
        }
        public string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value, true, "Name"); }
        }
        public int ID
        {
            get { return _id; }
            // Index is set to the one-based ID text on every assignment, even when the ID is
            // unchanged; ID 0 gives Index "1".
            set
            {
                this.Index = string.Format("{0}", value + 1);
                if (value != _id)
                {
                    _id = value;
                    NotifyPropertyChanged("ID");
                }
            }
        }
        public string Text
        {
            get { return _text; }
            set { SetValue(ref _text, value, true, "Text"); }
        }
        public bool SendText
        {
            get { return _sendText; }
            set { SetValue(ref _sendText, value, false, "SendText"); }
        }
        public int Binding
        {
            get { return _binding; }
            set { SetValue(ref _binding, value, true, "Binding"); }
        }
        public string BindingKey
        {
            get { return _bindingKey; }
            set { SetValue(ref _bindingKey, value, true, "BindingKey"); }
        }
        public int Length
        {
            get { return _length; }
            set { SetValue(ref _length, value, true, "Length"); }
        }
        public string LengthKey
        {
            get { return _lengthKey; }
            set { SetValue(ref _lengthKey, value, true, "LengthKey"); }
        }
        #endregion

        #region Public Static Method
        /// <summary>
        /// Size is 13 header bytes (six signature bytes, three version bytes, a zero, ID, send
        /// flag, name length), then the name, 4 length bytes and the text. Example: name "AB" and
        /// text "Hi" are 4 UTF-16 bytes each, so the buffer is 13 + 4 + 4 + 4 = 25 bytes. The ID
        /// and the name byte count are each stored in one byte, keeping only their low 8 bits.
        /// </summary>
        public static byte[] TextBaseToByte(TextBase textBase)
        {
            byte[] nameBuf = Encoding.Unicode.GetBytes(textBase.Name);
            byte[] textBuf = Encoding.Unicode.GetBytes(textBase.Text);

            int nameLen = nameBuf.Length;
            int textLen = textBuf.Length;

            byte[] buf = new byte[13 + nameLen + 4 + textLen];

            buf[0] = 0x54;
            buf[1] = 0x47;
            buf[2] = 0x54;
            buf[3] = 0x65;
            buf[4] = 0x78;
            buf[5] = 0x74;
            buf[6] = s_textVer[0];
            buf[7] = s_textVer[1];
            buf[8] = s_textVer[2];
            buf[9] = 0x00;
            buf[10] = (byte)textBase.ID;
            buf[11] = (byte)(textBase.SendText == true ? 0x01 : 0x00);
            buf[12] = (byte)nameLen;
            for (int i = 0; i < nameLen; i++)
            {
                buf[13 + i] = nameBuf[i];
            }
            // Text length is written most significant byte first: 300 becomes 0, 0, 1, 44.
            buf[13 + nameLen] = (byte)(textLen >> 24);
            buf[13 + nameLen + 1] = (byte)(textLen >> 16);
            buf[13 + nameLen + 2] = (byte)(textLen >> 8);
            buf[13 + nameLen + 3] = (byte)(textLen & 0xff);
            for (int i = 0; i < textLen; i++)
            {
                buf[13 + nameLen + 4 + i] = textBuf[i];
            }

            return buf;
        }

        /// <summary>
        /// Returns 1 for a buffer shorter than 10 bytes or with a wrong signature, 2 for a version
        /// mismatch, and 0 on success. textBase is touched only after both checks pass, and a null
        /// one is then replaced with a new instance.
        /// </summary>
        public static uint ByteToTextBase(byte[] buf, ref TextBase textBase)
        {
            if (buf.Length < 10 || buf[0] != 0x54 || buf[1] != 0x47 || buf[2] != 0x54 || buf[3] != 0x65 || buf[4] != 0x78 || buf[5] != 0x74)
            {
                return 1;
            }

            if (buf[6] != s_textVer[0] || buf[7] != s_textVer[1] || buf[8] != s_textVer[2])
            {
                return 2;
            }

            if (textBase == null)
            {
                textBase = new TextBase();
            }

            textBase.ID = buf[10];
            // SendText and Text are written to their fields directly, not through their setters,
            // so no SetValue call runs for them; Length is then set through its property to the
            // character count.
            textBase._sendText = (buf[11] == 0x01 ? true : false);
            int nameLen = buf[12];
            textBase.Name = Encoding.Unicode.GetString(buf, 13, buf[12]);
            // Reassembles the big-endian length written by TextBaseToByte: bytes 0, 0, 1, 44 give
            // 300.
            int textLen = ((buf[13 + buf[12]]) << 24 | (buf[13 + buf[12] + 1]) << 16 | (buf[13 + buf[12] + 2]) << 8 | (buf[13 + buf[12] + 3]));
            textBase._text = Encoding.Unicode.GetString(buf, 13 + nameLen + 4, textLen);
            textBase.Length = textBase._text.Length;

            return 0;
        }
        #endregion
    }
}
