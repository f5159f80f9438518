using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelteTor;
using UsbHidDevice;
using Xunit;

namespace OEMDriver.Tests
{
    /// <summary>
    /// The Tg transport's 64-byte feature reports, with a file standing in for the device:
    /// BelteTor.dll.config maps hid.dll's HidD_SetFeature and HidD_GetFeature to libc's write
    /// and read, so each request is written into the file and each reply is read from it in
    /// turn. Only answered commands can be run: the refusal path logs through DeviceBase, which
    /// can't load under Mono.
    /// </summary>
    public class TgTransportTests
    {
        /// <summary>
        /// Mono compiles a method that names DeviceBase only once DeviceBase has failed to load.
        /// </summary>
        internal static void FailDeviceBase()
        {
            try { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DeviceBase).TypeHandle); }
            catch (TypeLoadException) { }
        }

        /// <summary>
        /// An answer with status 0 (done) for target 0.
        /// </summary>
        private static byte[] Reply(int cls, int cmd, int part, params byte[] data)
        {
            byte[] reply = new byte[64];
            reply[3] = (byte)cls;
            reply[4] = (byte)cmd;
            reply[5] = (byte)part;
            reply[6] = (byte)data.Length;
            data.CopyTo(reply, 7);
            return reply;
        }

        private static byte[] With(byte[] reply, int index, byte value)
        {
            reply[index] = value;
            return reply;
        }

        /// <summary>
        /// Each exchange is the replies that one request gets; returns the requests sent.
        /// </summary>
        private static List<byte[]> Run(Func<TgUsbHidDevice, bool> command, params byte[][][] exchanges)
        {
            FailDeviceBase();
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, exchanges.SelectMany(replies => new byte[64].Concat(replies.SelectMany(r => r))).ToArray());
            try
            {
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                {
                    TgUsbHidDevice device = new TgUsbHidDevice { Handle = file.SafeFileHandle.DangerousGetHandle().ToInt32() };
                    Assert.True(command(device));
                }
                byte[] written = File.ReadAllBytes(path);
                List<byte[]> requests = new List<byte[]>();
                int offset = 0;
                foreach (byte[][] replies in exchanges)
                {
                    requests.Add(written.Skip(offset).Take(64).ToArray());
                    offset += 64 * (1 + replies.Length);
                }
                return requests;
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static byte[] Head(byte[] request)
        {
            return request.Take(7 + request[6]).ToArray();
        }

        [Fact]
        public void DpiStagesGoOutInOneRequest()
        {
            List<byte[]> sent = Run(d => d.SetSensorDpiConfig(1, 0, 2, new List<int> { 400, 400, 1600, 1600 }),
                new[] { Reply(7, 5, 0) });

            Assert.Equal(new byte[] { 0, 0, 0, 7, 5, 0, 11, 1, 0, 2, 0x01, 0x90, 0x01, 0x90, 0x06, 0x40, 0x06, 0x40 }, Head(sent[0]));
        }

        [Fact]
        public void BlockReadRereadsBusyOrStrayRepliesAndStopsAtAShortPart()
        {
            byte[] full = Enumerable.Range(0, 57).Select(i => (byte)i).ToArray();
            byte active = 0;
            List<int> dpi = null;
            List<byte[]> sent = Run(d => d.GetSensorDpiConfig(1, 0, ref active, ref dpi),
                new[] { With(Reply(7, 4, 0), 1, 1), Reply(7, 4, 1, 9), Reply(7, 4, 0, full) },
                new[] { Reply(7, 4, 1, 0x03, 0x20) });

            Assert.Equal(new byte[] { 0, 0, 0, 7, 4, 0, 2, 1, 0 }, Head(sent[0]));
            Assert.Equal(new byte[] { 0, 0, 0, 7, 4, 1, 2, 1, 0 }, Head(sent[1]));
            Assert.Equal((0, 29), (active, dpi.Count));
            Assert.Equal((0x3738, 0x0320), (dpi[27], dpi[28]));
        }

        [Fact]
        public void BlockWriteOfWholeChunksEndsWithAnEmptyPart()
        {
            byte[] name = Enumerable.Repeat((byte)0x41, 56).ToArray();
            List<byte[]> sent = Run(d => d.SetMacroName(3, name, 56),
                new[] { Reply(5, 3, 0) }, new[] { Reply(5, 3, 1) });

            Assert.Equal(new byte[] { 0, 0, 0, 5, 3, 0, 57, 3 }.Concat(name), Head(sent[0]));
            Assert.Equal(new byte[] { 0, 0, 0, 5, 3, 1, 1, 3 }, Head(sent[1]));
        }

        [Fact]
        public void KeyEntriesAreSplitOverReportsForTheTarget()
        {
            byte[] keys = Enumerable.Range(1, 8).Select(i => (byte)i).ToArray();
            List<byte[]> sent = Run(d => { d.SetTargetDevice(2); return d.SetRTTrigger(keys, new ushort[] { 0x0102, 0x0304, 0x0506 }); },
                new[] { With(Reply(8, 0x88, 0), 2, 2) }, new[] { With(Reply(8, 0x88, 0), 2, 2) });

            Assert.Equal(new byte[] { 0, 0, 2, 8, 0x88, 0, 56, 1, 0, 1, 2, 3, 4, 5, 6, 2 }, Head(sent[0]).Take(16));
            Assert.Equal(new byte[] { 0, 0, 2, 8, 0x88, 0, 8, 8, 0, 1, 2, 3, 4, 5, 6 }, Head(sent[1]));
        }
    }
}
