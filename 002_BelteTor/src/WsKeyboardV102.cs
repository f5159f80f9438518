/*
 * Adapts WsKeyboard so LED effect calls use the V102 HID commands and key data is reordered for a
 * 6 by 21 grid. Key data is a flat array of 3-byte entries for 126 keys. PrepareMatrixData turns
 * key-id order (id = 21*col + row) into 6-wide sort order, then stamps fixed bytes for a few
 * special keys. ConvertMatrixData stamps those keys first and then reverses the order.
 * CheckAndSetKeys sends the prepared form.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BelteTor
{
    public class WsKeyboardV102 : WsKeyboard
    {
        /// <summary>
        /// Effect ids this model offers, returned through LedEffects.
        /// </summary>
        private byte[] _ledEffects = {0, 5, 141, 10, 3, 2, 1, 4, 6, 25, 11, 139, 26, 20, 138, 131, 27, 29};

        public WsKeyboardV102(ushort vid, ushort pid) : base(vid, pid)
        {
        }

        public WsKeyboardV102(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {
        }

        public override byte[] LedEffects => _ledEffects;

        /// <summary>
        /// Passes every argument straight to the V102 setter and returns its result.
        /// </summary>
        public override bool HidSetLedEffectCommand(byte profileId, byte ledId, byte efxId, byte brightness, byte flag, byte speed, bool isRandomColor,
            List<byte> colorList)
        {
            return HidDevice.SetLedEffectV102(profileId, ledId, efxId, brightness, flag, speed, isRandomColor, colorList);
        }

        public override bool HidGetLedEffectCommand(byte profileId, byte ledId, ref byte efxId, ref byte brightness, ref byte flag, ref byte speed,
            ref bool isRandomColor, ref List<byte> colorList)
        {
            return HidDevice.GetLedEffectV102(profileId, ledId, ref efxId, ref brightness, ref flag, ref speed, ref isRandomColor, ref colorList);
        }
        
        /// <summary>
        /// convert wsKeyId to sortId
        /// ws设备的数据按21列排列，而UI上按6列排列，这里做行列转换
        /// </summary>
        /// <param name="wsKeyId"></param>
        /// <returns></returns>
        private int ConvertWsKeyIdToSortId(int wsKeyId)
        {
            // For key 110: col 5, row 5, so sortId is 35; ids 0 to 125 map one-to-one onto 0 to
            // 125.
            int col = wsKeyId / 21;
            int row = wsKeyId % 21;
            return 6 * row + col;
        }
        /// <summary>
        /// Stamps fixed bytes into keys 110, 83, 17, 18 and 19, which sit at sortIds 35, 123, 102,
        /// 108 and 114. The array must be in sort order and at least 372 bytes long, and bytes not
        /// written keep their values.
        /// </summary>
        private void SetSpecialKeysData(ref byte[] keysData)
        {
            var spaceKeyId = 110;
            int sortId = ConvertWsKeyIdToSortId(spaceKeyId);
            if (sortId >= 0)
            {
                keysData[3 * sortId] = 160;
                keysData[3 * sortId + 1] = 1;
            }

            //背光调节
            var brightnessDownId = 83;
            sortId = ConvertWsKeyIdToSortId(brightnessDownId);
            if (sortId >= 0)
            {
                keysData[3 * sortId] = 32;
                keysData[3 * sortId + 2] = 133;
            }

            //VOL-
            var volDownId = 17;
            sortId = ConvertWsKeyIdToSortId(volDownId);
            if (sortId >= 0)
            {
                keysData[3 * sortId] = 0x30;
                keysData[3 * sortId + 1] = 0xcd;
            }

            //VOL+
            var volUpId = 18;
            sortId = ConvertWsKeyIdToSortId(volUpId);
            if (sortId >= 0)
            {
                keysData[3 * sortId] = 0x30;
                keysData[3 * sortId + 1] = 0xb6;
            }

            //静音
            var muteKeyId = 19;
            sortId = ConvertWsKeyIdToSortId(muteKeyId);
            if (sortId >= 0)
            {
                keysData[3 * sortId] = 0x30;
                keysData[3 * sortId + 1] = 0xb5;
            }
        }
        protected override void ConvertMatrixData(byte[] org, out byte[] dst)
        {
            dst = new byte[org.Length];

            // Stamps the special keys into org itself, so the caller's array changes too, before
            // reordering.
            SetSpecialKeysData(ref org);
            int cols = 6;
            int rows = 21;
            int sortId = 0;
            // Reads rows of 6 and writes key-id order: sortId 35 (j = 5, i = 5) lands at 5 + 5*21
            // = 110. Only 126 entries are copied, so org needs 378 bytes and any later dst bytes
            // stay zero.
            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < cols; i++)
                {
                    int index = j + i * rows;
                    dst[index * 3] = org[sortId * 3];
                    dst[index * 3 + 1] = org[sortId * 3 + 1];
                    dst[index * 3 + 2] = org[sortId * 3 + 2];
                    sortId++;
                }
            }
        }

        protected override void PrepareMatrixData(byte[] org, out byte[] dst)
        {
            dst = new byte[org.Length];

            int cols = 6;
            int rows = 21;
            int sortId = 0;
            // Reads org in key-id order and writes sort order: entry 110 (j = 5, i = 5) goes to 5
            // + 5*6 = 35.
            for (int j = 0; j < cols; j++)
            {
                for (int i = 0; i < rows; i++)
                {
                    int index = j + i * cols;
                    dst[index * 3] = org[sortId * 3];
                    dst[index * 3 + 1] = org[sortId * 3 + 1];
                    dst[index * 3 + 2] = org[sortId * 3 + 2];
                    sortId++;
                }
            }

            // Special keys are stamped after reordering, so they override whatever the profile
            // held at those entries.
            SetSpecialKeysData(ref dst);
        }

        /// <summary>
        /// Only disables, never enables: listed key ids and function ids turn IsEnabled off.
        /// </summary>
        public override void SetUneditableKey(int keyId, KeyButtonParamBase keyButton)
        {
            if (keyId == 107  //ScrollLock ,scroll lock
                || keyId == 77 //PrtScr 打印
                || keyId == 144 //mouse button
                || keyId == 145 //mouse wheel
                || keyId == 146 //mouse wheel
                || keyButton.FunctionId == 39 //hotkey
                || keyButton.FunctionId == 40
                || keyButton.FunctionId == 41
                || keyButton.FunctionId == 42
                || keyButton.FunctionId == 43
                || keyButton.FunctionId == 48
                || keyButton.FunctionId == 47
                || keyButton.FunctionId == 44 //Multimedia
                || keyButton.FunctionId == 45
                || keyButton.FunctionId == 46
                )
            {
                keyButton.IsEnabled = false;
            }
        }
        public override bool CheckAndSetKeys(ProfileBase profile)
        {
            // Fills the inherited AllKeysData, reorders it, and returns the device write's result
            // for this profile id.
            GetProfileKeysData(profile,out AllKeysData);
            byte[] dest;
            PrepareMatrixData(AllKeysData, out dest);
            return HidDevice.SetAllKeysData(profile.ProfileId, dest);
        }
    }
}
