/*
 * Translates Windows key information into USB HID keyboard terms and then into display labels.
 * VirtualKeyCorrection takes a raw-input virtual key code, its E0 prefix state, make code and
 * flags. It returns a refined virtual key code that separates left from right modifiers and keypad
 * keys from navigation keys, and reports whether the key counts as a hot key. ASCallToUsageId
 * turns a Keys value into a HID usage page, as the return value, and a usage id, through a ref
 * parameter. GetKeyString looks up a label for a keyboard-page usage id in a fixed table.
 * VirtualKeyCorrection keeps one static flag across calls for the multi-event Pause sequence, so
 * events must reach it in the order they arrive.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;


namespace BelteTor
{
    /// <summary>
    /// The methods are static and share two static fields: the Pause flag used by
    /// VirtualKeyCorrection and the usage-id label table used by GetKeyString.
    /// </summary>
    public class KeysOperator
    {
        /// <summary>
        /// For More aboust USAGE PAGE NA
        /// </summary>
        public const int USAGE_PAGE_NA = -1;
        /// <summary>
        /// For More aboust USAGE PAGE KEYBOARD
        /// </summary>
        public const int USAGE_PAGE_KEY = 0x07;
        /// <summary>
        /// For More aboust USAGE PAGE CONSUMER
        /// </summary>
        public const int USAGE_PAGE_CONSUMER = 0x0C;
        /// <summary>
        /// For More aboust USAGE PAGE BUTTON
        /// </summary>
        public const int USAGE_PAGE_BTN = 0x09;
        /// <summary>
        /// For More aboust USAGE PAGE SYS_CTRL
        /// </summary>
        public const int USAGE_PAGE_SYS_CTRL = 0x01;

        /// <summary>
        /// HID usage ids of the modifier keys, in the bit order of a modifier byte.
        /// </summary>
        public enum pKeysVK
        {
            /// <summary>
            /// The eight ids run contiguously from 0xE0 to 0xE7, so subtracting 0xE0 gives the
            /// matching CtrlCode bit index; for example pVK_ALT_RIGHT is 0xE6, 0xE6 - 0xE0 = 6, and
            /// 1 &lt;&lt; 6 = 0x40, which is CtrlCode.RightAlt.
            /// </summary>
            pVK_CONTROL_LEFT = 0xE0,
            pVK_SHIFT_LEFT = 0xE1,
            pVK_ALT_LEFT = 0xE2,
            pVK_WIN_LEFT = 0xE3,
            /// <summary>
            /// The right-hand modifiers start at index 4, so they fill the high nibble of the
            /// modifier byte (0x10 to 0x80), while the left-hand ones at 0xE0 to 0xE3 fill the low
            /// nibble (0x01 to 0x08).
            /// </summary>
            pVK_CONTROL_RIGHT = 0xE4,
            pVK_SHIFT_RIGHT = 0xE5,
            pVK_ALT_RIGHT = 0xE6,
            pVK_WIN_RIGHT = 0xE7,
        }

        /// <summary>
        /// Set when a Ctrl event arrives with flags 4 or 5, and cleared only by a NumLock event
        /// whose flags are exactly 1; while it is set, every NumLock event is reported as 0xFF.
        /// Because it is static, every caller shares it and it survives between calls, so the Ctrl
        /// event and the NumLock events that follow it must reach VirtualKeyCorrection in order.
        /// </summary>
        private static bool s_isPauseKey = false;

        /// <summary>
        /// Windows VK
        /// may be Virtual Key Code has left or right, but it's no need.
        /// </summary>
        /// <param name="vkCode"></param>
        /// <param name="isE0BitSet"></param>
        /// <param name="makeCode"></param>
        /// <param name="isHotKey"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static int VirtualKeyCorrection(int vkCode, bool isE0BitSet, int makeCode, ref bool isHotKey, ushort flags)
        {
            // Because the result starts as the input code, any case that assigns nothing, such as
            // Delete with the E0 bit set, returns vkCode unchanged.
            int keyVal = vkCode;
            // The ref argument is cleared first because it may still hold the previous call's
            // value; only the Ctrl, Alt, Shift, Win and (Keys)0xF1 cases set it back to true.
            isHotKey = false;

            Win32.GetKeyState((uint)Keys.NumLock);
            // Both the generic and the left-hand Keys values for Ctrl, Alt and Shift are matched,
            // so whichever of them arrives, the side is worked out here from the E0 bit or the
            // make code.
            switch ((System.Windows.Forms.Keys)vkCode)
            {
                case Keys.ControlKey:
                case Keys.LControlKey:
                    if (flags == 4 || flags == 5) // Pause-Break below command (RI_KEY_E1, with or without RI_KEY_BREAK).
                    {
                        keyVal = 0x13; // VK_PAUSE;
                        s_isPauseKey = true;
                        isHotKey = true;
                    }
                    else
                    {
                        // Worked case: a Ctrl event with the E0 bit and flags 2 yields 0xA3
                        // (Keys.RControlKey), and one without E0 and with flags 0 yields 0xA2
                        // (Keys.LControlKey); both count as hot keys.
                        keyVal = isE0BitSet ? 0xA3 : 0xA2;
                        isHotKey = true;
                    }
                    break;
                // A NumLock event seen while the Pause flag is set belongs to the Pause sequence
                // and is reported as 0xFF, with isHotKey left false from the reset above; without
                // the flag, this case leaves keyVal at vkCode.
                case Keys.NumLock:
                    if (s_isPauseKey)
                    {
                        keyVal = 0xFF;

                        // Only flags exactly 1 (the break bit alone) end the sequence, so a
                        // NumLock press, or a release that carries E0 or E1, keeps the flag set.
                        // The releasing event itself still returns 0xFF, because keyVal was
                        // assigned before the flag is cleared.
                        if (flags == 1) // KEY BREAK (BIT 0)
                            s_isPauseKey = false;
                    }
                    break;

                // With the E0 bit, Alt yields 0xA5 (Keys.RMenu); otherwise it yields 0xA4
                // (Keys.LMenu).
                case Keys.Menu:
                case Keys.LMenu:
                    keyVal = isE0BitSet ? 0xA5 : 0xA4;
                    isHotKey = true;
                    break;

                // Shift has its side taken from the make code rather than from E0: make code 0x36
                // gives 0xA1 (Keys.RShiftKey), and any other make code gives 0xA0
                // (Keys.LShiftKey). A Shift event with the E0 bit becomes 0xFF. All three branches
                // flag a hot key.
                case Keys.ShiftKey:
                case Keys.LShiftKey:
                    if (isE0BitSet) // EXTENDED CODE
                        keyVal = 0xFF;
                    else
                        keyVal = makeCode == 0x36 ? 0xA1 : 0xA0;

                    isHotKey = true;
                    break;

                // With the E0 bit, this code yields 0x5B (Keys.LWin); otherwise it yields 0x5C
                // (Keys.RWin). Either way it is flagged as a hot key.
                case (Keys)0xF1:
                    keyVal = isE0BitSet ? 0x5B : 0x5C;
                    isHotKey = true;
                    break;

                // The Win key codes already carry their side, so they pass through unchanged and
                // are only flagged as hot keys.
                case Keys.LWin:
                case Keys.RWin:
                    keyVal = vkCode;
                    isHotKey = true;
                    break;

                // With the E0 bit, this code becomes 0x6F (Keys.Divide); without it, it stays
                // Keys.OemQuestion.
                case Keys.OemQuestion:
                    keyVal = isE0BitSet ? 0x6F : vkCode;
                    break;

                // Without the E0 bit, these navigation codes come from the numeric keypad, so each
                // is remapped to the keypad key in the same place: Delete to 0x6E (Keys.Decimal),
                // Insert to 0x60 (Keys.NumPad0), End to 0x61 (Keys.NumPad1), and so on up to Prior
                // at 0x69 (Keys.NumPad9). With E0 they keep vkCode.
                case Keys.Delete:
                    if (!isE0BitSet)
                        keyVal = 0x6E;
                    break;

                case Keys.Insert:
                    if (!isE0BitSet)
                        keyVal = 0x60;
                    break;

                case Keys.End:
                    if (!isE0BitSet)
                        keyVal = 0x61;
                    break;

                // Worked case: keypad 2 with NumLock off arrives as Keys.Down without E0 and
                // leaves as 0x62 (Keys.NumPad2), while the arrow key arrives with E0 and stays
                // Keys.Down.
                case Keys.Down:
                    if (!isE0BitSet)
                        keyVal = 0x62;
                    break;

                // Keys.Next and Keys.Prior are the Page Down and Page Up codes; without E0 they
                // become 0x63 (Keys.NumPad3) and 0x69 (Keys.NumPad9).
                case Keys.Next:
                    if (!isE0BitSet)
                        keyVal = 0x63;
                    break;

                case Keys.Left:
                    if (!isE0BitSet)
                        keyVal = 0x64;
                    break;

                // Clear without E0 becomes 0x65 (Keys.NumPad5), the key in the centre of the
                // keypad grid.
                case Keys.Clear:
                    if (!isE0BitSet)
                        keyVal = 0x65;
                    break;

                case Keys.Right:
                    if (!isE0BitSet)
                        keyVal = 0x66;
                    break;

                case Keys.Home:
                    if (!isE0BitSet)
                        keyVal = 0x67;
                    break;

                case Keys.Up:
                    if (!isE0BitSet)
                        keyVal = 0x68;
                    break;

                case Keys.Prior:
                    if (!isE0BitSet)
                        keyVal = 0x69;
                    break;

                // With the E0 bit, Multiply becomes 0x2C (Keys.Snapshot). Without it, the value is
                // 0x6A, which is Keys.Multiply itself, so that branch returns the input unchanged.
                case Keys.Multiply:
                    keyVal = isE0BitSet ? 0x2C : 0x6A;
                    break;

                // Any key not listed, including letters and digits, is returned as it is and never
                // flagged as a hot key.
                default:
                    keyVal = vkCode;
                    isHotKey = false;
                    break;
            }

            return keyVal;
        }

        /// <summary>
        /// Windows key to HID usage page and usage id
        /// </summary>
        /// <param name="vkCode"></param>
        /// <param name="usageId"></param>
        /// <param name="isE0BitSet"></param>
        /// <returns></returns>
        public static int ASCallToUsageId(System.Windows.Forms.Keys vkCode, ref int usageId, bool isE0BitSet = false)
        {
            // -1 is returned for any key that the switch does not list; in that case usageId keeps
            // whatever the caller passed in, so callers must check the returned page before they
            // use usageId.
            int usagePage = USAGE_PAGE_NA;

            // Keyboard keys map to page 0x07; browser, media, mail and volume keys map to page
            // 0x0C; mouse buttons map to page 0x09; and Sleep maps to page 0x01. Cases are ordered
            // roughly by Keys name, not by usage id.
            switch (vkCode)
            {
                // Letters map to consecutive ids, so Keys.A gives 0x04 and each next letter adds
                // one, up to Keys.Z at 0x1D.
                case Keys.A:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x04;
                    break;

                // The keypad operators map to 0x54 Divide, 0x55 Multiply, 0x56 Subtract and 0x57
                // Add, which GetKeyString labels "Num /", "Num *", "Num -" and "Num +".
                case Keys.Add:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x57;
                    break;

                // Apps gets 0x65, which GetKeyString labels "Menu".
                case Keys.Apps:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x65;
                    break;

                #region Brower Keys

                // Browser keys go to the consumer page with ids from 0x221 (Search) to 0x22A
                // (Favorites), all larger than one byte.
                case Keys.BrowserBack:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0x224;
                    break;

                case Keys.BrowserFavorites:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0x22A;
                    break;

                case Keys.BrowserForward:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0x225;
                    break;

                case Keys.BrowserHome:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0x223;
                    break;

                case Keys.BrowserRefresh:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0x227;
                    break;

                case Keys.BrowserSearch:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0x221;
                    break;

                case Keys.BrowserStop:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0x226;
                    break;

                #endregion Brower Keys

                case Keys.B:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x05;
                    break;

                case Keys.Back:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x2A;
                    break;

                case Keys.C:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x06;
                    break;

                case Keys.CapsLock:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x39;
                    break;

                case Keys.Clear:
                    usageId = 0x53;
                    break;

                case Keys.D:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x07;
                    break;

                // D1 to D9 map to 0x1E to 0x26, and D0 follows them at 0x27, so zero comes after
                // nine rather than before one.
                case Keys.D0:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x27;
                    break;

                case Keys.D1:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x1E;
                    break;

                case Keys.D2:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x1F;
                    break;

                case Keys.D3:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x20;
                    break;

                case Keys.D4:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x21;
                    break;

                case Keys.D5:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x22;
                    break;

                case Keys.D6:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x23;
                    break;

                case Keys.D7:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x24;
                    break;

                case Keys.D8:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x25;
                    break;

                case Keys.D9:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x26;
                    break;

                case Keys.Decimal:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x63;
                    break;

                case Keys.Delete:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x4C;
                    break;

                case Keys.Divide:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x54;
                    break;

                case Keys.Down:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x51;
                    break;

                case Keys.E:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x08;
                    break;

                case Keys.End:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x4D;
                    break;

                // With E0 set, Enter gives 0x58, which GetKeyString labels "Num Enter"; without
                // it, Enter gives 0x28, labelled "Enter". Since isE0BitSet defaults to false,
                // callers that omit the argument always get 0x28.
                case Keys.Enter:
                    usagePage = USAGE_PAGE_KEY;
                    if (isE0BitSet)
                        usageId = 0x58;
                    else
                        usageId = 0x28;
                    break;

                case Keys.Escape:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x29;
                    break;

                case Keys.F:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x09;
                    break;

                // F1 to F12 run from 0x3A to 0x45, while F13 to F24 continue at 0x68 to 0x73, so
                // the two groups are not one contiguous range.
                case Keys.F1:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x3A;
                    break;

                case Keys.F10:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x43;
                    break;

                case Keys.F11:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x44;
                    break;

                case Keys.F12:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x45;
                    break;

                case Keys.F13:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x68;
                    break;

                case Keys.F14:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x69;
                    break;

                case Keys.F15:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x6A;
                    break;

                case Keys.F16:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x6B;
                    break;

                case Keys.F17:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x6C;
                    break;

                case Keys.F18:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x6D;
                    break;

                case Keys.F19:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x6E;
                    break;

                case Keys.F2:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x3B;
                    break;

                case Keys.F20:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x6F;
                    break;

                case Keys.F21:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x70;
                    break;

                case Keys.F22:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x71;
                    break;

                case Keys.F23:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x72;
                    break;

                case Keys.F24:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x73;
                    break;

                case Keys.F3:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x3C;
                    break;

                case Keys.F4:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x3D;
                    break;

                case Keys.F5:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x3E;
                    break;

                case Keys.F6:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x3F;
                    break;

                case Keys.F7:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x40;
                    break;

                case Keys.F8:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x41;
                    break;

                case Keys.F9:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x42;
                    break;

                case Keys.G:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x0A;
                    break;

                case Keys.H:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x0B;
                    break;

                case Keys.Home:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x4A;
                    break;

                case Keys.I:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x0C;
                    break;

                case Keys.Insert:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x49;
                    break;

                case Keys.J:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x0D;
                    break;

                case Keys.K:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x0E;
                    break;

                case Keys.L:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x0F;
                    break;

                #region Laungh Keys

                case Keys.LaunchMail:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0x18A;
                    break;

                #endregion Laungh Keys

                // Mouse buttons use page 0x09, with ids 1, 2 and 3 for LButton, RButton and
                // MButton.
                case Keys.LButton:
                    usagePage = USAGE_PAGE_BTN;
                    usageId = 0x01;
                    break;

                // The side-specific modifiers map to ids 0xE0 to 0xE7, the same values as pKeysVK.
                // ShiftKey, which has no side, is mapped further down to the left Shift id 0xE1.
                case Keys.LControlKey:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0xE0;
                    break;

                case Keys.Left:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x50;
                    break;

                case Keys.LMenu:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0xE2;
                    break;

                case Keys.LShiftKey:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0xE1;
                    break;

                case Keys.LWin:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0xE3;
                    break;

                case Keys.M:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x10;
                    break;

                case Keys.MButton:
                    usagePage = USAGE_PAGE_BTN;
                    usageId = 0x03;
                    break;

                // The media transport keys use consumer ids 0xB5 for Next, 0xB6 for Previous, 0xB7
                // for Stop and 0xCD for Play/Pause.
                case Keys.MediaNextTrack:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0xB5;
                    break;

                case Keys.MediaPlayPause:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0xCD;
                    break;

                case Keys.MediaPreviousTrack:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0xB6;
                    break;

                case Keys.MediaStop:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0xB7;
                    break;

                case Keys.Multiply:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x55;
                    break;

                case Keys.N:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x11;
                    break;

                case Keys.Next:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x4E;
                    break;

                // Keys.None maps to page 0x07 with id 0x00, which GetKeyString labels "No key", so
                // None gets a real page here rather than the -1 result.
                case Keys.None:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x00;
                    break;

                // NumLock gets 0x53. GetKeyString returns "Num Lock" for that id because its entry
                // comes before "Clear" in the table.
                case Keys.NumLock:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x53;
                    break;

                // Keypad digits follow the same order as the top row: NumPad1 to NumPad9 are 0x59
                // to 0x61, and NumPad0 comes after them at 0x62.
                case Keys.NumPad0:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x62;
                    break;

                case Keys.NumPad1:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x59;
                    break;

                case Keys.NumPad2:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x5A;
                    break;

                case Keys.NumPad3:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x5B;
                    break;

                case Keys.NumPad4:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x5C;
                    break;

                case Keys.NumPad5:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x5D;
                    break;

                case Keys.NumPad6:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x5E;
                    break;

                case Keys.NumPad7:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x5F;
                    break;

                case Keys.NumPad8:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x60;
                    break;

                case Keys.NumPad9:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x61;
                    break;

                case Keys.O:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x12;
                    break;

                // This code maps to 0x87, and GetKeyString returns the first 0x87 entry,
                // "Brazilian Key1".
                case (Keys)0xC1:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x87;
                    break;

                case Keys.OemBackslash:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x64;
                    break;

                case Keys.OemCloseBrackets:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x30;
                    break;

                case Keys.Oemcomma:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x36;
                    break;

                case Keys.OemMinus:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x2D;
                    break;

                case Keys.OemOpenBrackets:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x2F;
                    break;

                case Keys.OemPeriod:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x37;
                    break;

                case Keys.OemPipe:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x31;
                    break;

                case Keys.Oemplus:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x2E;
                    break;

                case Keys.OemQuestion:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x38;
                    break;

                case Keys.OemQuotes:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x34;
                    break;

                case Keys.OemSemicolon:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x33;
                    break;

                case Keys.Oemtilde:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x35;
                    break;

                case Keys.P:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x13;
                    break;

                // 0x13, the value that VirtualKeyCorrection returns for the Pause sequence, equals
                // Keys.Pause and lands here with id 0x48, which GetKeyString labels "Pause Break".
                case Keys.Pause:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x048;
                    break;

                case Keys.Prior:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x4B;
                    break;

                case Keys.Q:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x14;
                    break;

                case Keys.R:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x15;
                    break;

                case Keys.RButton:
                    usagePage = USAGE_PAGE_BTN;
                    usageId = 0x02;
                    break;

                case Keys.RControlKey:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0xE4;
                    break;

                case Keys.Right:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x4F;
                    break;

                case Keys.RMenu:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0xE6;
                    break;

                case Keys.RShiftKey:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0xE5;
                    break;

                case Keys.RWin:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0xE7;
                    break;

                case Keys.S:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x16;
                    break;

                case Keys.Scroll:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x47;
                    break;

                case Keys.Select:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x49;
                    break;

                // The generic ShiftKey has no side, so it takes the left Shift id 0xE1, the same
                // id as LShiftKey.
                case Keys.ShiftKey:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0xE1;
                    break;

                case Keys.Sleep:
                    // Sleep is the only key mapped to page 0x01, with id 0x82.
                    usagePage = USAGE_PAGE_SYS_CTRL;
                    usageId = 0x82;
                    break;

                case Keys.Snapshot:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x46;
                    break;

                case Keys.Space:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x2C;
                    break;

                case Keys.Subtract:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x56;
                    break;

                case Keys.T:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x17;
                    break;

                case Keys.Tab:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x2B;
                    break;

                case Keys.U:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x18;
                    break;

                case Keys.Up:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x52;
                    break;

                case Keys.V:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x19;
                    break;

                case Keys.VolumeDown:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0xEA;
                    break;

                // Consumer ids reuse numbers that are keyboard ids on page 0x07: 0xE2 here is
                // VolumeMute, while on page 0x07 it is the LMenu id. A usage id therefore only has
                // meaning together with the returned page.
                case Keys.VolumeMute:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0xE2;
                    break;

                case Keys.VolumeUp:
                    usagePage = USAGE_PAGE_CONSUMER;
                    usageId = 0xE9;
                    break;

                case Keys.W:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x1A;
                    break;

                case Keys.X:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x1B;
                    break;

                case Keys.XButton1:
                    usagePage = USAGE_PAGE_BTN;
                    usageId = 0x01;
                    break;

                case Keys.XButton2:
                    usagePage = USAGE_PAGE_BTN;
                    usageId = 0x03;
                    break;

                case Keys.Y:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x1C;
                    break;

                case Keys.Z:
                    usagePage = USAGE_PAGE_KEY;
                    usageId = 0x1D;
                    break;
            }
            // The page is returned and the id goes out through the ref parameter, so one call
            // yields both parts of the usage.
            return usagePage;
        }

        /// <summary>
        /// Scans the table from the start and returns the label of the first entry whose id
        /// matches, or an empty string when none does; for example, 0x74 has no entry and returns
        /// "". Some ids appear more than once, so the earlier entry always wins: 0xE2 gives "Left
        /// Alt" rather than "LOption", 0x31 gives the backslash rather than "U.S.key1", and 0x32
        /// gives "#" rather than "European Key1". Adding an entry above an existing one with the
        /// same id changes that id's label.
        /// </summary>
        public static string GetKeyString(byte usageId)
        {
            // i is declared outside the loop so that its final value shows whether the loop
            // stopped on a match (i below the length) or ran past the end (i equal to the length).
            int i = 0;
            for (i = 0; i < usage_id_str_list.Length; i++)
            {
                if (usage_id_str_list[i].usageId == usageId)
                {
                    break;
                }
            }
            if (i < usage_id_str_list.Length)
            {
                return usage_id_str_list[i].str;
            }
            return "";
        }

        /// <summary>
        /// One row of the label table: a keyboard usage id and the text that GetKeyString returns
        /// for it.
        /// </summary>
        private struct LIST_KEY_STRING_PARAM
        {
            /// <summary>
            /// Compared with GetKeyString's argument; the value need not be unique within the
            /// table.
            /// </summary>
            public byte usageId;
            public string str;

            /// <summary>
            /// The first parameter is stored as usageId; because it is a byte, only ids from 0x00
            /// to 0xFF can be labelled.
            /// </summary>
            public LIST_KEY_STRING_PARAM(byte value, string str)
            {
                this.usageId = value;
                this.str = str;
            }
        }

        // See https://www.usb.org/sites/default/files/documents/hut1_12v2.pdf, page 53
        private static LIST_KEY_STRING_PARAM[] usage_id_str_list = 
        {
            new LIST_KEY_STRING_PARAM(0x04, "A"),
            new LIST_KEY_STRING_PARAM(0x05, "B"),
            new LIST_KEY_STRING_PARAM(0x06, "C"),
            new LIST_KEY_STRING_PARAM(0x07, "D"),
            new LIST_KEY_STRING_PARAM(0x08, "E"),
            new LIST_KEY_STRING_PARAM(0x09, "F"),
            new LIST_KEY_STRING_PARAM(0x0a, "G"),
            new LIST_KEY_STRING_PARAM(0x0b, "H"),
            new LIST_KEY_STRING_PARAM(0x0c, "I"),
            new LIST_KEY_STRING_PARAM(0x0d, "J"),
            new LIST_KEY_STRING_PARAM(0x0e, "K"),
            new LIST_KEY_STRING_PARAM(0x0f, "L"),
            new LIST_KEY_STRING_PARAM(0x10, "M"),
            new LIST_KEY_STRING_PARAM(0x11, "N"),
            new LIST_KEY_STRING_PARAM(0x12, "O"),
            new LIST_KEY_STRING_PARAM(0x13, "P"),
            new LIST_KEY_STRING_PARAM(0x14, "Q"),
            new LIST_KEY_STRING_PARAM(0x15, "R"),
            new LIST_KEY_STRING_PARAM(0x16, "S"),
            new LIST_KEY_STRING_PARAM(0x17, "T"),
            new LIST_KEY_STRING_PARAM(0x18, "U"),
            new LIST_KEY_STRING_PARAM(0x19, "V"),
            new LIST_KEY_STRING_PARAM(0x1a, "W"),
            new LIST_KEY_STRING_PARAM(0x1b, "X"),
            new LIST_KEY_STRING_PARAM(0x1c, "Y"),
            new LIST_KEY_STRING_PARAM(0x1d, "Z"),
            new LIST_KEY_STRING_PARAM(0x1e, "1"),
            new LIST_KEY_STRING_PARAM(0x1f, "2"),
            new LIST_KEY_STRING_PARAM(0x20, "3"),
            new LIST_KEY_STRING_PARAM(0x21, "4"),
            new LIST_KEY_STRING_PARAM(0x22, "5"),
            new LIST_KEY_STRING_PARAM(0x23, "6"),
            new LIST_KEY_STRING_PARAM(0x24, "7"),
            new LIST_KEY_STRING_PARAM(0x25, "8"),
            new LIST_KEY_STRING_PARAM(0x26, "9"),
            new LIST_KEY_STRING_PARAM(0x27, "0"),
            new LIST_KEY_STRING_PARAM(0x28, "Enter"),
            new LIST_KEY_STRING_PARAM(0x29, "Esc"),
            new LIST_KEY_STRING_PARAM(0x2a, "Backspace"),
            new LIST_KEY_STRING_PARAM(0x2b, "Tab"),
            new LIST_KEY_STRING_PARAM(0x2c, "Space"),
            new LIST_KEY_STRING_PARAM(0x2d, "-"),
            new LIST_KEY_STRING_PARAM(0x2e, "="),
            new LIST_KEY_STRING_PARAM(0x2f, "["),
            new LIST_KEY_STRING_PARAM(0x30, "]"),
            new LIST_KEY_STRING_PARAM(0x31, "\\"),
            new LIST_KEY_STRING_PARAM(0x32, "#"),
            new LIST_KEY_STRING_PARAM(0x33, ";"),
            new LIST_KEY_STRING_PARAM(0x34, "'"),
            new LIST_KEY_STRING_PARAM(0x35, "`"),
            new LIST_KEY_STRING_PARAM(0x36, ","),
            new LIST_KEY_STRING_PARAM(0x37, "."),
            new LIST_KEY_STRING_PARAM(0x38, "/"),
            new LIST_KEY_STRING_PARAM(0x39, "Caps lock"),
            new LIST_KEY_STRING_PARAM(0x3a, "F1"),
            new LIST_KEY_STRING_PARAM(0x3b, "F2"),
            new LIST_KEY_STRING_PARAM(0x3c, "F3"),
            new LIST_KEY_STRING_PARAM(0x3d, "F4"),
            new LIST_KEY_STRING_PARAM(0x3e, "F5"),
            new LIST_KEY_STRING_PARAM(0x3f, "F6"),
            new LIST_KEY_STRING_PARAM(0x40, "F7"),
            new LIST_KEY_STRING_PARAM(0x41, "F8"),
            new LIST_KEY_STRING_PARAM(0x42, "F9"),
            new LIST_KEY_STRING_PARAM(0x43, "F10"),
            new LIST_KEY_STRING_PARAM(0x44, "F11"),
            new LIST_KEY_STRING_PARAM(0x45, "F12"),
            new LIST_KEY_STRING_PARAM(0x68, "F13"),
            new LIST_KEY_STRING_PARAM(0x69, "F14"),
            new LIST_KEY_STRING_PARAM(0x6a, "F15"),
            new LIST_KEY_STRING_PARAM(0x6b, "F16"),
            new LIST_KEY_STRING_PARAM(0x6c, "F17"),
            new LIST_KEY_STRING_PARAM(0x6d, "F18"),
            new LIST_KEY_STRING_PARAM(0x6e, "F19"),
            new LIST_KEY_STRING_PARAM(0x6f, "F20"),
            new LIST_KEY_STRING_PARAM(0x70, "F21"),
            new LIST_KEY_STRING_PARAM(0x71, "F22"),
            new LIST_KEY_STRING_PARAM(0x72, "F23"),
            new LIST_KEY_STRING_PARAM(0x73, "F24"),
            new LIST_KEY_STRING_PARAM(0x46, "PrintScreen"),
            new LIST_KEY_STRING_PARAM(0x47, "Scroll Lock"),
            new LIST_KEY_STRING_PARAM(0x48, "Pause Break"),
            new LIST_KEY_STRING_PARAM(0x49, "Insert"),
            new LIST_KEY_STRING_PARAM(0x4a, "Home"),
            new LIST_KEY_STRING_PARAM(0x4b, "Page Up"),
            new LIST_KEY_STRING_PARAM(0x4e, "Page Down"),
            new LIST_KEY_STRING_PARAM(0x4c, "Delete"),
            new LIST_KEY_STRING_PARAM(0x4d, "End"),
            new LIST_KEY_STRING_PARAM(0x4f, "Right"),
            new LIST_KEY_STRING_PARAM(0x50, "Left"),
            new LIST_KEY_STRING_PARAM(0x51, "Down"),
            new LIST_KEY_STRING_PARAM(0x52, "Up"),
            new LIST_KEY_STRING_PARAM(0x65, "Menu"),
            new LIST_KEY_STRING_PARAM(0xe0, "Left Ctrl"),
            new LIST_KEY_STRING_PARAM(0xe1, "Left Shift"),
            new LIST_KEY_STRING_PARAM(0xe2, "Left Alt"),
            new LIST_KEY_STRING_PARAM(0xe2, "LOption"),
            new LIST_KEY_STRING_PARAM(0xe3, "Left Win"),
            new LIST_KEY_STRING_PARAM(0xe3, "LCommand"),
            new LIST_KEY_STRING_PARAM(0xe4, "Right Ctrl"),
            new LIST_KEY_STRING_PARAM(0xe5, "Right Shift"),
            new LIST_KEY_STRING_PARAM(0xe6, "Right Alt"),
            new LIST_KEY_STRING_PARAM(0xe6, "ROption"),
            new LIST_KEY_STRING_PARAM(0xe7, "Right Win"),
            new LIST_KEY_STRING_PARAM(0xe7, "RCommand"),

            // Aditional Codes
            new LIST_KEY_STRING_PARAM(0x7f, "KBMute"),
            new LIST_KEY_STRING_PARAM(0x80, "KBVolume up"),
            new LIST_KEY_STRING_PARAM(0x81, "KBVolume down"),
            new LIST_KEY_STRING_PARAM(0x82, "LockCapslock"),
            new LIST_KEY_STRING_PARAM(0x83, "LockNumlock"),
            new LIST_KEY_STRING_PARAM(0x84, "LockScrolllock"),
            new LIST_KEY_STRING_PARAM(0x53, "Num Lock"),
            new LIST_KEY_STRING_PARAM(0x53, "Clear"),
            new LIST_KEY_STRING_PARAM(0x54, "Num /"),
            new LIST_KEY_STRING_PARAM(0x55, "Num *"),
            new LIST_KEY_STRING_PARAM(0x56, "Num -"),
            new LIST_KEY_STRING_PARAM(0x57, "Num +"),
            new LIST_KEY_STRING_PARAM(0x58, "Num Enter"),
            new LIST_KEY_STRING_PARAM(0x59, "Num 1"),
            new LIST_KEY_STRING_PARAM(0x5a, "Num 2"),
            new LIST_KEY_STRING_PARAM(0x5b, "Num 3"),
            new LIST_KEY_STRING_PARAM(0x5c, "Num 4"),
            new LIST_KEY_STRING_PARAM(0x5d, "Num 5"),
            new LIST_KEY_STRING_PARAM(0x5e, "Num 6"),
            new LIST_KEY_STRING_PARAM(0x5f, "Num 7"),
            new LIST_KEY_STRING_PARAM(0x60, "Num 8"),
            new LIST_KEY_STRING_PARAM(0x61, "Num 9 "),
            new LIST_KEY_STRING_PARAM(0x62, "Num 0"),
            new LIST_KEY_STRING_PARAM(0x63, "Num ."),
            new LIST_KEY_STRING_PARAM(0x67, "Num ="),
            new LIST_KEY_STRING_PARAM(0x00, "No key"),

            // New
            new LIST_KEY_STRING_PARAM(0x87, "Brazilian Key1"),
            new LIST_KEY_STRING_PARAM(0x85, "Brazilian Key2"),    
            new LIST_KEY_STRING_PARAM(0x32, "European Key1"),
            new LIST_KEY_STRING_PARAM(0x64, "European Key2"),
            new LIST_KEY_STRING_PARAM(0x89, "Japanese Key1"),    
            new LIST_KEY_STRING_PARAM(0x87, "Japanese Key2"),    
            new LIST_KEY_STRING_PARAM(0x8b, "Japanese Key3"),
            new LIST_KEY_STRING_PARAM(0x8a, "Japanese Key4"),
            new LIST_KEY_STRING_PARAM(0x88, "Japanese Key5"),
            new LIST_KEY_STRING_PARAM(0x8c, "PC9800keypad,"),
            new LIST_KEY_STRING_PARAM(0x90, "Korean Key1"),
            new LIST_KEY_STRING_PARAM(0x91, "Korean Key2"),
            new LIST_KEY_STRING_PARAM(0x92, "Katakana"),
            new LIST_KEY_STRING_PARAM(0x93, "Hiagana"),
            new LIST_KEY_STRING_PARAM(0x31, "U.S.key1"),
        };
    }

    /// <summary>
    /// Bits of a key report's modifier byte, in the order of KeysOperator.pKeysVK.
    /// </summary>
    [Flags]
    public enum CtrlCode : byte
    {
        /// <summary>
        /// As a Flags enum, the bits of held modifiers combine with |: left Ctrl plus right Shift
        /// gives 0x01 | 0x20 = 0x21, and all eight together fill the byte as 0xFF.
        /// </summary>
        LeftControl = 0x01,
        LeftShift = 0x02,
        LeftAlt = 0x04,
        LeftWindow = 0x08,
        RightControl = 0x10,
        RightShift = 0x20,
        RightAlt = 0x40,
        RightWindow = 0x80,
    }
}
