/*
 * Checks MacroBase's two macro parsers against each other and against the readable step text, and
 * checks KeysOperator's mapping from a Windows Forms key to a HID usage page and id, and from an
 * id to a name. Each macro case is a hand-built byte array: a tag byte, then its arguments, with
 * multi-byte values high byte first. Parsing stops at 0xFE.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BelteTor;
using Xunit;

namespace OEMDriver.Tests
{
    /// <summary>
    /// The macro byte stream the device stores and the recorder fills (MacroBase), and the key
    /// codes a recorded key becomes (KeysOperator). The macro editor's rows (MacroData) and the
    /// macro file (MacroPackage) hold WPF types and can't load under Mono.
    /// </summary>
    public class MacroTests
    {
        /// <summary>
        /// Sizes the macro to the input, then copies the bytes into Data before parse_macro_data
        /// runs, because the parser reads Data and fills EventList from it. CopyTo throws if Data
        /// is shorter than the input.
        /// </summary>
        private static MacroBase Parse(params byte[] data)
        {
            MacroBase macro = new MacroBase(1, (uint)data.Length);
            data.CopyTo(macro.Data, 0);
            macro.parse_macro_data();
            return macro;
        }

        [Fact]
        public void RecordedMacroReadsBackAsItsSteps()
        {
            // 0x04 0x04 makes key A, and 0x0B 0x01 0x2C is a two-byte delay (0x012C = 300 ms).
            // 0x05 0x04 breaks A, and 0xFE ends the macro.
            MacroBase macro = Parse(0x04, 0x04, 0x0B, 0x01, 0x2C, 0x05, 0x04, 0xFE);

            Assert.Equal(new[] { "Key Make A", "Delay = 300ms", "Key Break A", "The End" }, macro.EventList.Select(e => e.str));
        }

        [Fact]
        public void EveryRecordKeepsItsLengthInBothParsers()
        {
            // Traces: 0x03 then FF FE and 01 2C gives cursor [-2, 300]. 0x0A takes one delay byte
            // (0xC8 = 200), 0x0B takes two, and 0x0C takes three (01 00 00 = 65536). 0x0D gives
            // the random range [1, 258] from 00 01 and 01 02. The 0x04 0x04 after 0xFE is never
            // read, since the list ends at "The End".
            byte[] data =
            {
                0x01, 0x05, 0x02, 0xFF, 0x03, 0xFF, 0xFE, 0x01, 0x2C, 0x04, 0xE2, 0x05, 0xE2,
                0x06, 0x81, 0x07, 0x81, 0x08, 0x00, 0xE9, 0x09, 0x00, 0xE9, 0x0A, 0xC8,
                0x0B, 0x01, 0x2C, 0x0C, 0x01, 0x00, 0x00, 0x0D, 0x00, 0x01, 0x01, 0x02,
                0x0E, 0x01, 0x00, 0x10, 0x00, 0x20, 0x0F, 0x01, 0x10, 0x01,
                0xFE, 0x04, 0x04,
            };
            MacroBase macro = Parse(data);
            // Seeds the list with one entry before the static parser runs. The element-by-element
            // comparison below then also requires that no stale entry is left ahead of the parsed
            // steps.
            List<MacroBase.MacroRecodrItem> items = new List<MacroBase.MacroRecodrItem> { new MacroBase.MacroRecodrItem() };
            MacroBase.parse_macro_data(data.ToList(), ref items);

            Assert.Equal(new[]
            {
                "Mouse Button 5", "Scroll Wheel 255", "Cursor [x, y] = [-2 , 300]", "Key Make Left Alt",
                "Key Break Left Alt", "Power Make 129", "Power Break 129", "Media Make233", "Media Break233",
                "Delay = 200ms", "Delay = 300ms", "Delay = 65536ms", "Delay Random = [1 , 258]ms",
                "Digitizer: tip = 1 at [16 , 32]ms", "Mouse Button 1Down", "Mouse Button 1Up", "The End",
            }, macro.EventList.Select(e => e.str));
            // Compares only the id and data fields, because the static parser need not fill str.
            // The unknown-tag test shows it leaves str null for a key step.
            Assert.Equal(macro.EventList.Select(e => new { e.evt_id, e.d1, e.d2, e.d3, e.d4, e.d5 }),
                items.Select(e => new { e.evt_id, e.d1, e.d2, e.d3, e.d4, e.d5 }));
        }

        [Fact]
        public void UnknownTagEndsBothParsersWithAnErrorStep()
        {
            // 0x20 is no known tag, so both parsers stop there with one error step. The trailing
            // 0x04 0x04 never becomes a second Key Make.
            byte[] data = { 0x04, 0x04, 0x20, 0x04, 0x04 };
            List<MacroBase.MacroRecodrItem> items = new List<MacroBase.MacroRecodrItem>();
            MacroBase.parse_macro_data(data.ToList(), ref items);

            Assert.Equal(new[] { "Key Make A", "Some Error in the Data" }, Parse(data).EventList.Select(e => e.str));
            Assert.Equal(new[] { null, "Some Error in the Data" }, items.Select(e => e.str));
        }

        [Fact]
        public void RecordedKeyBecomesItsUsageAndName()
        {
            int usageId = 0;
            // The usage page is the return value, and the usage id comes back through the ref
            // argument.
            int page = KeysOperator.ASCallToUsageId(Keys.A, ref usageId);

            Assert.Equal((KeysOperator.USAGE_PAGE_KEY, 0x04), (page, usageId));
            Assert.Equal("A", KeysOperator.GetKeyString((byte)usageId));
        }

        [Theory]
        [InlineData(Keys.Enter, false, KeysOperator.USAGE_PAGE_KEY, 0x28)]
        [InlineData(Keys.Enter, true, KeysOperator.USAGE_PAGE_KEY, 0x58)]
        [InlineData(Keys.BrowserBack, false, KeysOperator.USAGE_PAGE_CONSUMER, 0x224)]
        [InlineData(Keys.RButton, false, KeysOperator.USAGE_PAGE_BTN, 0x02)]
        [InlineData(Keys.Sleep, false, KeysOperator.USAGE_PAGE_SYS_CTRL, 0x82)]
        [InlineData(Keys.Attn, false, KeysOperator.USAGE_PAGE_NA, 77)]
        public void KeyMapsToItsUsagePage(Keys key, bool isE0, int page, int usageId)
        {
            // Starts the id at 77 so the Attn case shows that an unmapped key returns the NA page
            // and leaves the ref value untouched. The isE0 flag switches Enter from 0x28 to 0x58.
            int id = 77;
            Assert.Equal((page, usageId), (KeysOperator.ASCallToUsageId(key, ref id, isE0), id));
        }

        [Theory]
        [InlineData(0xE2, "Left Alt")]
        [InlineData(0x87, "Brazilian Key1")]
        [InlineData(0xFF, "")]
        public void KeyNameIsTheFirstListedOrEmpty(byte usageId, string name)
        {
            // 0xFF has no listed name and gives an empty string, not null.
            Assert.Equal(name, KeysOperator.GetKeyString(usageId));
        }
    }
}
