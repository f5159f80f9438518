using System.Linq;
using BelteTor;
using UsbHidDevice;
using Xunit;

namespace OEMDriver.Tests
{
    /// <summary>
    /// What of the device reports can be built without a device: the Qf/Jm checksum and the
    /// cursor-move data of a button. The transports' send paths (Qf, Jm, Ws on the WPF
    /// dispatcher, Tg through DeviceBase) can't load under Mono.
    /// </summary>
    public class ReportTests
    {
        [Theory]
        [InlineData(new byte[] { 0x08, 0x03, 0, 0, 0 }, 0x4A)]
        [InlineData(new byte[] { 0x08, 0x07, 0x00, 0x00, 0x30, 0x01, 0x99 }, 0x15)]
        public void ReportSumsTo0x55WithItsChecksum(byte[] report, byte checksum)
        {
            byte sum = QfUsbHidDevice.CheckSum(report);
            report[report.Length - 1] = sum;

            Assert.Equal((checksum, 0x55), (sum, report.Sum(b => b) & 0xFF));
        }

        [Fact]
        public void RegisterChecksumCoversOnlyItsBlock()
        {
            byte[] buffer = { 0xAA, 0xAA, 0x10, 0x20, 0x30, 0xEE, 0xBB };

            Assert.Equal(0xF5, JmUsbHidDevice.CheckSum(buffer, 2, 4));
        }

        [Fact]
        public void CursorMoveIsWrittenHighByteFirst()
        {
            byte[] data = new byte[4];
            DataConvert.ByteFromShort(-2, 300, ref data);

            Assert.Equal(new byte[] { 0xFF, 0xFE, 0x01, 0x2C }, data);
        }
    }
}
