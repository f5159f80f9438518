// Stand-in for the product plug-in, which comes from outside this project: the product ids, the
// pictures and the mouse and keyboard layouts that the stand-in models share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using BelteTor;

namespace Products.Standin
{
    /// <summary>
    /// VID and PIDs of the stand-in models; the PIDs are the stand-in's own choice.
    /// </summary>
    internal static class Standin
    {
        public const ushort VID = 0x2605;

        public const ushort PID_TG_RECEIVER = 0xF100;
        public const ushort PID_TG_MOUSE = 0xF101;
        public const ushort PID_TG_MOUSE_WIRELESS = 0xF102;
        public const ushort PID_TG_KEYBOARD = 0xF111;
        public const ushort PID_JM_RECEIVER = 0xF120;
        public const ushort PID_JM_MOUSE = 0xF121;
        public const ushort PID_JM_MOUSE_WIRELESS = 0xF122;
        public const ushort PID_QF_RECEIVER = 0xF130;
        public const ushort PID_QF_MOUSE = 0xF131;
        public const ushort PID_QF_MOUSE_WIRELESS = 0xF132;
        public const ushort PID_WS_KEYBOARD = 0xF141;

        /// <summary>
        /// A picture of Images/, frozen so that the pages can show it whatever thread made the device.
        /// </summary>
        public static BitmapImage Picture(string fileName)
        {
            BitmapImage image = new BitmapImage();
            using (var stream = typeof(Standin).Assembly.GetManifestResourceStream("Products.Standin." + fileName))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Default lighting of the one region the models have (the profile's DEFAULT_LED_REGION_ID):
        /// static white at full brightness. The lighting pages index the profile's LedParams by
        /// region, and the Jm, Qf and Tg bases fill them only from the default profile.
        /// </summary>
        public static ProfileLedParam DefaultLed(ProfileBase profile)
        {
            return new ProfileLedParam
            {
                RegionId = profile.DEFAULT_LED_REGION_ID[0],
                ActiveEffect = (byte)LedEffectIndex.Static,
                Brightness = 255,
                ColorList = { 255, 255, 255 },
            };
        }
    }

    /// <summary>
    /// Five buttons on the 450 x 450 mouse picture: key id, the value the device reports for the
    /// button, and where its label and pointer sit.
    /// </summary>
    internal static class StandinMouse
    {
        // keyId, reported value, label left, label top, dot x, dot y
        private static readonly int[,] s_buttons =
        {
            { 1, 0x01, 10, 60, 170, 110 },
            { 2, 0x02, 340, 60, 280, 110 },
            { 3, 0x04, 340, 150, 225, 120 },
            { 4, 0x08, 10, 240, 150, 230 },
            { 5, 0x10, 10, 300, 150, 270 },
        };

        public static readonly HidKeyParameter[] HidKeyMap = Enumerable.Range(0, s_buttons.GetLength(0))
            .Select(i => new HidKeyParameter(s_buttons[i, 0], false, s_buttons[i, 1])).ToArray();

        public static readonly ButtonKeyIndex[] ButtonKeyIds = Enumerable.Range(0, s_buttons.GetLength(0))
            .Select(i => new ButtonKeyIndex(i, s_buttons[i, 0])).ToArray();

        public static int HidValueToKeyId(int value)
        {
            return HidKeyMap.Where(k => k.Value == value).Select(k => k.KeyId).DefaultIfEmpty(-1).First();
        }

        public static ButtonLablePosition[] LabelPositions()
        {
            var positions = new ButtonLablePosition[s_buttons.GetLength(0)];
            for (int i = 0; i < positions.Length; i++)
            {
                double left = s_buttons[i, 2], top = s_buttons[i, 3];
                var dot = new Point(s_buttons[i, 4], s_buttons[i, 5]);
                bool isLeft = left < dot.X;
                positions[i] = new ButtonLablePosition(i, s_buttons[i, 0], 100, isLeft ? HorizontalAlignment.Left : HorizontalAlignment.Right)
                {
                    LabelRect = new Rect(left, top, 100, 24),
                    TextPoint = new Point(left, top + 2),
                    BigPoint = new Point(dot.X - 5, dot.Y - 5),
                    SmallPoint = new Point(dot.X - 3, dot.Y - 3),
                    LinePoints = new[] { new Point(isLeft ? left + 100 : left, top + 24), dot },
                };
            }
            return positions;
        }

        /// <summary>
        /// Each button clicks itself; four DPI stages, 1000 Hz; the default lighting. The Jm and Qf
        /// families keep an X, Y pair per stage (xyPairs), the Tg family one value per stage.
        /// </summary>
        public static ProfileBase DefaultProfile(bool xyPairs = false)
        {
            var profile = new TgLedDpiMouseProfile(0, 1, "Profile 1", true);
            for (int i = 0; i < s_buttons.GetLength(0); i++)
            {
                byte keyId = (byte)s_buttons[i, 0];
                profile.ButtonsParam.Add(new ProfileKeyButtonParam(keyId, (byte)FunctionIndex.MouseButton, new byte[] { keyId, 0, 0, 0, 0 }));
                profile.FnButtonsParam.Add(new ProfileKeyButtonParam(keyId, (byte)FunctionIndex.MouseButton, new byte[] { keyId, 0, 0, 0, 0 }));
            }
            foreach (int dpi in new[] { 400, 800, 1600, 3200 })
            {
                profile.DpiParam.DpiValueList.Add(dpi);
                if (xyPairs)
                    profile.DpiParam.DpiValueList.Add(dpi);
            }
            profile.DpiParam.LevelCount = 4;
            profile.DpiParam.ActiveStage = 1;
            profile.DpiParam.Rate = 1;
            profile.LedParams.Add(Standin.DefaultLed(profile));
            return profile;
        }

        /// <summary>
        /// A profile holding the defaults, under the given id and name.
        /// </summary>
        public static ProfileBase CreateProfile(ProfileBase defaults, int id, byte profileId, string name)
        {
            return new TgLedDpiMouseProfile(defaults) { ID = id, ProfileId = profileId, Name = name };
        }

        public static ProfileBase CreateProfile(ProfileBase profile)
        {
            return new TgLedDpiMouseProfile(profile);
        }
    }

    /// <summary>
    /// A 33-key block on the 400 x 300 keyboard picture. A key's slot is column + row * 21, the
    /// order of the 21 x 6 key matrix the keyboards use.
    /// </summary>
    internal static class StandinKeyboard
    {
        public const int MATRIX_COLUMNS = 21;
        public const int MATRIX_SIZE = 126;

        // keyId, HID usage, row, column, width in keys
        private static readonly int[,] s_keys =
        {
            { 1, 0x29, 0, 0, 1 }, { 2, 0x3A, 0, 1, 1 }, { 3, 0x3B, 0, 2, 1 }, { 4, 0x3C, 0, 3, 1 }, { 5, 0x3D, 0, 4, 1 },
            { 17, 0x35, 1, 0, 1 }, { 18, 0x1E, 1, 1, 1 }, { 19, 0x1F, 1, 2, 1 }, { 20, 0x20, 1, 3, 1 }, { 21, 0x21, 1, 4, 1 }, { 22, 0x22, 1, 5, 1 },
            { 39, 0x2B, 2, 0, 1 }, { 40, 0x14, 2, 1, 1 }, { 41, 0x1A, 2, 2, 1 }, { 42, 0x08, 2, 3, 1 }, { 43, 0x15, 2, 4, 1 }, { 44, 0x17, 2, 5, 1 },
            { 60, 0x39, 3, 0, 1 }, { 61, 0x04, 3, 1, 1 }, { 62, 0x16, 3, 2, 1 }, { 63, 0x07, 3, 3, 1 }, { 64, 0x09, 3, 4, 1 }, { 65, 0x0A, 3, 5, 1 },
            { 78, 0xE1, 4, 0, 1 }, { 80, 0x1D, 4, 1, 1 }, { 81, 0x1B, 4, 2, 1 }, { 82, 0x06, 4, 3, 1 }, { 83, 0x19, 4, 4, 1 }, { 84, 0x05, 4, 5, 1 },
            { 97, 0xE0, 5, 0, 1 }, { 98, 0xE3, 5, 1, 1 }, { 99, 0xE2, 5, 2, 1 }, { 102, 0x2C, 5, 3, 3 },
        };

        private static int Count { get { return s_keys.GetLength(0); } }

        private static int Slot(int i)
        {
            return s_keys[i, 3] + s_keys[i, 2] * MATRIX_COLUMNS;
        }

        /// <summary>
        /// Key shapes as two corners on the picture, frozen so any thread can read them.
        /// </summary>
        public static KeyUnit[] KeyUnits()
        {
            var units = new KeyUnit[Count];
            for (int i = 0; i < Count; i++)
            {
                double left = 20 + s_keys[i, 3] * 60, top = 10 + s_keys[i, 2] * 48;
                units[i] = new KeyUnit((byte)s_keys[i, 0], (byte)s_keys[i, 1], "",
                    new Point(left, top), new Point(left + s_keys[i, 4] * 60 - 6, top + 42));
                units[i].PositionPoints.Freeze();
            }
            return units;
        }

        public static readonly HidKeyParameter[] HidKeyMap = Enumerable.Range(0, Count)
            .Select(i => new HidKeyParameter(s_keys[i, 0], false, s_keys[i, 1])).ToArray();

        /// <summary>
        /// Key id at each matrix slot, 0 where there is no key.
        /// </summary>
        public static int[] MatrixIds()
        {
            var ids = new int[MATRIX_SIZE];
            for (int i = 0; i < Count; i++)
            {
                ids[Slot(i)] = s_keys[i, 0];
            }
            return ids;
        }

        /// <summary>
        /// One row per matrix slot: HID usage (0 for an empty slot), key id, slot.
        /// </summary>
        public static byte[,] KeyMatrix()
        {
            var matrix = new byte[MATRIX_SIZE, 3];
            for (int i = 0; i < Count; i++)
            {
                int slot = Slot(i);
                matrix[slot, 0] = (byte)s_keys[i, 1];
                matrix[slot, 1] = (byte)s_keys[i, 0];
                matrix[slot, 2] = (byte)slot;
            }
            return matrix;
        }

        /// <summary>
        /// Each key types itself on both layers; a modifier as its modifier bit. With led, the
        /// profile keeps the default lighting too.
        /// </summary>
        public static ProfileBase DefaultProfile(bool led = false)
        {
            ProfileBase profile = led ? new TgLedKeyboardProfile(0, 1, "Profile 1", true) : new TgKeyboardProfile(0, 1, "Profile 1", true);
            for (int i = 0; i < Count; i++)
            {
                int usage = s_keys[i, 1];
                byte[] data = usage >= 0xE0 ? new byte[] { (byte)(1 << (usage - 0xE0)), 0, 0, 0, 0 } : new byte[] { 0, (byte)usage, 0, 0, 0 };
                profile.ButtonsParam.Add(new ProfileKeyButtonParam(s_keys[i, 0], (byte)FunctionIndex.CombineKey, data));
                profile.FnButtonsParam.Add(new ProfileKeyButtonParam(s_keys[i, 0], (byte)FunctionIndex.CombineKey, data));
            }
            if (led)
                profile.LedParams.Add(Standin.DefaultLed(profile));
            return profile;
        }

        public static ProfileBase CreateProfile(ProfileBase defaults, int id, byte profileId, string name, bool led = false)
        {
            ProfileBase profile = CreateProfile(defaults, led);
            profile.ID = id;
            profile.ProfileId = profileId;
            profile.Name = name;
            return profile;
        }

        public static ProfileBase CreateProfile(ProfileBase profile, bool led = false)
        {
            return led ? new TgLedKeyboardProfile(profile) : new TgKeyboardProfile(profile);
        }
    }
}
