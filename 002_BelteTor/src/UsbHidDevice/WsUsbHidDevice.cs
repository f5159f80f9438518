/*
 * Talks to a USB HID device through fixed 64-byte reports. Each command packet holds a report ID,
 * a 16-bit additive checksum, a command byte, a payload length, a little-endian address and up to
 * 56 payload bytes. Most builders call the synchronous CmdProcess(ref, size), which writes a
 * packet and reads the device reply back into the same buffer. Bulk key and macro transfers loop
 * over that call in 56-byte chunks, with 20 ms pauses between chunks. Macro selection and content
 * instead go through feature reports in CmdSetProcess and CmdGetProcess, which take a shared mutex
 * and hand the work to the nested CommandParameter. The LED methods translate LedEffectIndex
 * values to and from device effect codes, using two different code tables.
 */
using BelteTor;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using ToolLibrary;
using UsbHidCtrl = HidControl.UsbControl;

namespace UsbHidDevice
{
    public class WsUsbHidDevice : UsbHidDeviceBase
    {

        #region Property

        /// <summary>
        /// HID usage and usage page that identify this device's interface. The page 0xFF1C falls in
        /// the vendor-defined range 0xFF00–0xFFFF of the HID usage tables.
        /// </summary>
        public static int USAGE
        {
            get { return 146; }
        }
        public static int USAGE_PAGE { get { return 0xFF1C; } }

        #endregion

        /// <summary>
        /// Macro slot limit: GetMacroIdList returns IDs 0 to 9, and CreatMacro rejects any ID of 10
        /// or more without touching the device.
        /// </summary>
        private int MAX_MACRO_COUNT = 10;

        /// <summary>
        /// Length of every report built in this class; CmdProcess(ref, size) does no I/O for any
        /// other size.
        /// </summary>
        public static readonly byte REPORT_SIZE = 64;


        /// <summary>
        /// Payload bytes per report: 64 minus the 8 header bytes before IDX_DATA. Chunked transfers
        /// never put more than this into one packet.
        /// </summary>
        private const int MAX_DATA_LENGTH = 56;
        public const byte REPORT_ID = 4;

        /// <summary>
        /// Packet layout: byte 0 report ID, bytes 1–2 checksum (low, high), byte 3 command, byte 4
        /// payload length, bytes 5–6 address (low, high), byte 7 ack byte, payload from byte 8.
        /// Byte 2 has no constant of its own; SetCs writes it as IDX_CS + 1.
        /// </summary>
        public const byte IDX_REPORT_ID = 0;
        public const byte IDX_CS = 1;
        public const byte IDX_COMMAND = 3;
        public const byte IDX_LENGTH = 4;
        public const byte IDX_ADDRESS_L = 5;
        public const byte IDX_ADDRESS_H = 6;
        public const byte IDX_ACK = 7;
        public const byte IDX_DATA = 8;

        /// <summary>
        /// Shared by CmdGetProcess and CmdSetProcess so that two feature-report exchanges from
        /// different threads run one after the other; the CmdProcess overloads do not take it.
        /// </summary>
        Mutex _mutex = new Mutex();

        /// <summary>
        /// Sets the descriptive strings to empty so they are non-null on a device created without a
        /// copy source.
        /// </summary>
        public WsUsbHidDevice()
        {
            Manufacturer = "";
            ProductName = "";
            FilePath = "";
        }

        /// <summary>
        /// Copy constructor; all state is copied by the base class.
        /// </summary>
        public WsUsbHidDevice(WsUsbHidDevice hidDevice) : base(hidDevice)
        {
        }

        /// <summary>
        /// Profiles are laid out 64 bytes apart, which matches the Profile1 (0x40) and profile2
        /// (0x80) entries below. Example: profileId 1 gives 64, so L=0x40 and H=0x00; profileId 4
        /// gives 256, so L=0x00 and H=0x01. Callers pass a profile they have already decremented,
        /// so a 1-based profile 0 wraps to 255 and addresses 16320 (0x3FC0).
        /// </summary>
        private void SetAddress(byte profileId, ref byte[] data)
        {
            int addr = 64 * profileId;

            data[IDX_ADDRESS_L] = (byte)(addr & 0xff);
            data[IDX_ADDRESS_H] = (byte)(addr >> 8 & 0xff);
        }

        /// <summary>
        /// Adds every byte from index 3 (the command) to the end, so the report ID and the checksum
        /// bytes are left out, and stores the sum little-endian in bytes 1–2. For a 64-byte report
        /// the sum is at most 61×255 = 15555, so it fits in 16 bits. Example: command 0x09, length
        /// 56, address 0 and a zero payload give 65, so byte 1 is 0x41 and byte 2 is 0x00. The call
        /// must come after every other field is written, because any later change makes the stored
        /// sum stale.
        /// </summary>
        private void SetCs(ref byte[] data)
        {
            int cs = 0;
            for (int i = 3; i < data.Length; i++) cs += data[i];

            data[IDX_CS] = (byte)(cs & 0xff);
            data[IDX_CS + 1] = (byte)(cs >> 8);
        }

        /// <summary>
        /// Treats both -1 and 0 as "no handle". Resetting to -1 means a second call does nothing.
        /// </summary>
        public override void CloseDeviceHandle()
        {
            if (Handle != -1 && Handle != 0)
            {
                UsbHidCtrl.CloseHandle(Handle);
                Handle = -1;
            }
        }

        /// <summary>
        /// Works on a private copy of the report and runs the write and the reply reads on the WPF
        /// application dispatcher. The I/O goes to the inherited Handle.
        /// </summary>
        public bool CmdProcess(int handle, ref byte[] report, uint size, int waitTime = 0)
        {
            bool result = false;
            uint lenOut = 0;
            byte[] temRpt = new byte[size];
            Buffer.BlockCopy(report, 0, temRpt, 0, (int)size);

            // Invoke blocks until the lambda finishes, so result and temRpt, captured by the
            // lambda, hold its outcome once the call returns. It needs a running WPF Application,
            // because Application.Current is dereferenced.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                result = UsbHidCtrl.WriteFileAsync(Handle, temRpt, size, ref lenOut);
                if (result)
                {
                    result = false;

                    byte[] rsp = new byte[size];
                    int readCount = 0;
                    do
                    {
                        // A reply is accepted only when its first two bytes (report ID and
                        // checksum low byte) equal the ones sent. On a mismatch readCount becomes
                        // 1 and the loop reads again. On a timeout readCount becomes 0 and the
                        // loop ends with result false. Any other read status leaves readCount as
                        // it was, so a first read with that status also ends the loop.
                        UsbHidCtrl.ReadWriteResult readResult = UsbHidCtrl.ReadFileAsync(Handle, rsp, size, ref lenOut);
                        if (readResult == UsbHidCtrl.ReadWriteResult.OK)
                        {
                            result = rsp[0] == temRpt[0] && temRpt[1] == rsp[1];
                            if (!result) readCount = 1;
                        }
                        else if (readResult == UsbHidCtrl.ReadWriteResult.Timeout)
                        {
                            readCount = 0;
                        }
                        if (result)
                        {
                            Buffer.BlockCopy(rsp, 0, temRpt, 0, (int)size);
                            break;
                        }
                    }
                    while (readCount > 0);
                }
            }));
            // The caller's buffer changes only when a matching reply arrived; after a failure it
            // still holds the request.
            if (result) Buffer.BlockCopy(temRpt, 0, report, 0, (int)size);
            return result;
        }

        /// <summary>
        /// Copies the report into a CommandParameter, issues a get-feature while holding the mutex,
        /// and then copies the parameter's buffer over the caller's whole array. That copy happens
        /// whether or not the get succeeded, so check the return value before using the data.
        /// </summary>
        public bool CmdGetProcess(int handle, ref byte[] report, int waitTime = 0)
        {
            _mutex.WaitOne();
            CommandParameter param = new CommandParameter(handle, report, waitTime);

            param.CmdGet();
            Buffer.BlockCopy(param.Report, 0, report, 0, report.Length);
            _mutex.ReleaseMutex();

            return param.Result;
        }
        /// <summary>
        /// Synchronous path used by every packet builder below. A size other than 64 returns false
        /// with no I/O. The device reply is read into the same pkt, so afterwards the caller finds
        /// the reply header in bytes 0–7 and the reply payload from IDX_DATA. The read runs only if
        /// the write succeeded.
        /// </summary>
        public bool CmdProcess(ref byte[] pkt, uint size)
        {
            bool result = false;

            if (size == REPORT_SIZE)
            {
                // Byte 0 is forced to REPORT_ID whatever the caller wrote there.
                pkt[0] = REPORT_ID;

                uint n = 0;
                result = UsbHidCtrl.WriteFile(Handle, pkt, REPORT_SIZE, ref n, IntPtr.Zero);

                if (result)
                {
                    result = UsbHidCtrl.ReadFile(Handle, pkt, REPORT_SIZE, ref n, IntPtr.Zero);
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the report as a feature report from a private copy while holding the mutex. The
        /// caller's array is never written back despite the ref parameter.
        /// </summary>
        public bool CmdSetProcess(int handle, ref byte[] report, int waitTime = 0)
        {
            _mutex.WaitOne();
            CommandParameter param = new CommandParameter(handle, report, waitTime);

            param.CmdSet();
            _mutex.ReleaseMutex();

            return param.Result;
        }

        /// <summary>
        /// State for one feature-report exchange: a copy of the report sized to the caller's array,
        /// the handle, an optional delay and the outcome in Result. Its REPORT_SIZE field is that
        /// array's length, not the outer 64-byte constant.
        /// </summary>
        private class CommandParameter
        {
            private int _waitTime;
            private int _handle;
            public byte[] Report;
            public bool Result;

            private uint REPORT_SIZE;

            public CommandParameter(int handle, byte[] report, int waitTime)
            {
                _handle = handle;
                _waitTime = waitTime;
                REPORT_SIZE = (UInt32)report.Length;
                Report = new byte[REPORT_SIZE];
                Buffer.BlockCopy(report, 0, Report, 0, (int)REPORT_SIZE);
            }

            private string CommandInfo(byte classId, byte cmd)
            {
                return "Unknow";
            }


            /// <summary>
            /// Sends a set-feature from a backup copy of Report, waits waitTime + 10 ms if waitTime
            /// is positive, and then issues a get-feature into a fresh zeroed buffer of the same
            /// size. Because count is incremented before the loop test count &lt;= 0, the body runs
            /// once.
            /// </summary>
            public void Cmd_Process()
            {
                byte[] bakReport = new byte[REPORT_SIZE];
                Buffer.BlockCopy(Report, 0, bakReport, 0, (int)REPORT_SIZE);
                var count = 0;

                do
                {
                    Buffer.BlockCopy(bakReport, 0, Report, 0, (int)REPORT_SIZE);
                    Result = UsbHidCtrl.HidD_SetFeature(_handle, ref Report[0], REPORT_SIZE);
                    count++;

                    if (Result)
                    {

                        if (_waitTime > 0)
                            TimerEx.Sleep(_waitTime + 10);

                        Report = new byte[REPORT_SIZE];

                        Result = UsbHidCtrl.HidD_GetFeature(_handle, ref Report[0], REPORT_SIZE);

                        if (!Result)
                        {
                            // The debug text reads Report[1] from the buffer that was just used,
                            // and CommandInfo returns the fixed text "Unknow" for any input.
                            DeviceBase.DebugString($"===> ReadFile Fail, Status=0x{Report[1]:X2}, Command Info: {CommandInfo(0, 0)}\n");
                        }
                    }
                    else
                    {
                        DeviceBase.DebugString($"<=============> Write Fail!!!, Status=0x{Report[1]:X2}, Command Info: {CommandInfo(0, 0)}\n");
                        break;
                    }
                } while (count <= 0 && !Result);

            }
            /// <summary>
            /// Single set-feature call. Passing ref Report[0] hands the native call the start of
            /// the array, with REPORT_SIZE as its length.
            /// </summary>
            public void CmdSet()
            {
                Result = UsbHidCtrl.HidD_SetFeature(_handle, ref Report[0], REPORT_SIZE);
            }

            /// <summary>
            /// Single get-feature call into Report, which was filled with the caller's bytes in the
            /// constructor.
            /// </summary>
            public void CmdGet()
            {
                Result = UsbHidCtrl.HidD_GetFeature(_handle, ref Report[0], REPORT_SIZE);
            }
        }




        /// <summary>
        /// Offsets of settings inside one profile's block. Profile1 and profile2 sit at the same
        /// 64-byte stride that SetAddress computes.
        /// </summary>
        enum CommandAddress : ushort
        {
            Profile = 0x0000,
            LightingMode = 0x0001,
            LightingLevel = 0x0002,
            LightingSpeed = 0x0003,
            LightingDirection = 0x0004,
            TriColor = 0x0005,
            R = 0x0006,
            G = 0x0007,
            B = 0x0008,
            BackgroundColor = 0x0009,
            BackgroundR = 0x000a,
            BackgroundG = 0x000b,
            BackgroundB = 0x000c,
            CustomR = 0x000d,
            CustomG = 0x000e,
            CustomB = 0x000f,
            TriggerColorIndex = 0x0012,
            WasdSetting = 0x0013,
            RolloverSetting = 0x0014,
            WinLock = 0x0015,
            PollingRate = 0x0016,
            RepeatRate = 0x0017,
            RepeatDelay = 0x0018,
            CustomGroup = 0x0019,
            Ret2 = 0x001A,
            Ret3 = 0x001B,
            Ret4 = 0x001C,
            KeyLatency = 0x001D,

            Profile1 = 0x0040,
            profile2 = 0x0080
        }

        /// <summary>
        /// Splits the inherited Ver into its high byte and then its low byte, with no device I/O;
        /// for example, 0x0102 gives {0x01, 0x02}. It returns true in every case.
        /// </summary>
        public bool FirmwareVer(out byte[] ver)
        {
            ver = new byte[2] { (byte)((Ver >> 8) & 0xFF), (byte)(Ver & 0xFF) };
            return true;
        }

        public struct WsProfileInfo
        {
            public byte ProfileId;
            public byte LedBlink;
            public UInt16 FwVer;
            public byte MacroAddr;
            public byte FlagBit;
        }

        /// <summary>
        /// Reports profile 1 without asking the device.
        /// </summary>
        public override bool GetProfileActive(ref byte profileId)
        {
            profileId = 1;
            return true;
        }

        /// <summary>
        /// Accepts any profile ID and returns true without sending anything.
        /// </summary>
        public override bool SetProfileActive(byte profileId)
        {
            return true;
        }

        /// <summary>
        /// Command 0x0D with zero length and address. SetCs is not called, so checksum bytes 1–2
        /// stay zero.
        /// </summary>
        public bool FactoryReset()
        {
            byte[] data = new byte[REPORT_SIZE];

            data[IDX_REPORT_ID] = REPORT_ID;
            data[IDX_COMMAND] = 0x0d;

            return CmdProcess(ref data, REPORT_SIZE);
        }

        /// <summary>
        /// Reads 378 bytes with command 0x08. Since 378 = 6×56 + 42, it sends seven requests at
        /// offsets 0, 56, …, 336, and the last one asks for 42 bytes. Each request carries the
        /// chunk length and the byte offset as its address. The reply payload from IDX_DATA is
        /// copied to the same offset in keysData. On a failed exchange the loop stops and returns
        /// false, leaving keysData filled only up to that chunk.
        /// </summary>
        public bool GetAllKeysData(byte profileId, out byte[] keysData)
        {
            bool res;
            int len = 378;
            keysData = new byte[len];

            int offset = 0;
            do
            {
                byte[] data = new byte[REPORT_SIZE];

                data[IDX_REPORT_ID] = REPORT_ID;
                data[IDX_COMMAND] = 0x08;

                // Chunk length is whatever remains, capped at 56. For example, at offset 336 it is
                // 378 − 336 = 42.
                byte l = (byte)((len - offset) > MAX_DATA_LENGTH ? MAX_DATA_LENGTH : (len - offset));

                data[IDX_LENGTH] = l;
                data[IDX_ADDRESS_L] = (byte)(offset & 0xff);
                data[IDX_ADDRESS_H] = (byte)((offset >> 8) & 0xff);

                res = CmdProcess(ref data, REPORT_SIZE);
                if (!res) break;

                Buffer.BlockCopy(data, IDX_DATA, keysData, offset, (int)l);

                offset += l;
                if (len <= offset) break;

                // The pause comes between chunks; the break above skips it after the final chunk.
                Thread.Sleep(20);

            } while (true);

            return res;
        }

        /// <summary>
        /// Writes 378 bytes with command 0x09, in the same seven-chunk pattern as GetAllKeysData.
        /// keyData must hold at least 378 bytes, or Buffer.BlockCopy throws on the last chunk.
        /// </summary>
        public bool SetAllKeysData(byte profileId, byte[] keyData)
        {
            bool res;
            int len = 378;
            int offset = 0;
            do
            {
                byte[] data = new byte[REPORT_SIZE];

                data[IDX_REPORT_ID] = REPORT_ID;
                data[IDX_COMMAND] = 0x09;

                byte l = (byte)((len - offset) > MAX_DATA_LENGTH ? MAX_DATA_LENGTH : (len - offset));

                data[IDX_LENGTH] = l;
                data[IDX_ADDRESS_L] = (byte)(offset & 0xff);
                data[IDX_ADDRESS_H] = (byte)((offset >> 8) & 0xff);

                Buffer.BlockCopy(keyData, offset, data, IDX_DATA, (int)l);

                // The checksum is computed after the payload copy, so it covers that chunk's data.
                SetCs(ref data);

                res = CmdProcess(ref data, REPORT_SIZE);
                if (!res) break;

                offset += l;
                if (len <= offset) break;
                else Thread.Sleep(20);

            } while (true);

            return res;
        }

        /// <summary>
        /// profileId is taken as 1-based and decremented before it sets both the address and
        /// payload byte 8. The payload continues with the effect code at 9, brightness at 10,
        /// inverted speed at 11, flag at 12, the random-colour flag at 13 and RGB at 14–16, and the
        /// ack byte is set to 0x55.
        /// </summary>
        public bool SetLedEffect(
            byte profileId, byte ledId, byte efxId, byte brightness,
            byte flag, byte speed, bool isRandomColor, List<byte> colorList)
        {
            profileId -= 1;
            byte[] data = new byte[REPORT_SIZE];

            data[IDX_REPORT_ID] = REPORT_ID;
            data[IDX_COMMAND] = 0x06;
            data[IDX_LENGTH] = MAX_DATA_LENGTH;
            SetAddress(profileId, ref data);
            
            data[IDX_ACK] = 0x55;
            data[8] = profileId;
            // Table that maps each LedEffectIndex value to a device code from 0x00 to 0x12.
            // Unlisted IDs fall back to code 0x06, the Static code.
            switch ((LedEffectIndex)efxId)
            {
                case LedEffectIndex.Off: data[9] = 0x00; break;
                case LedEffectIndex.Wave: data[9] = 0x01; break;
                case LedEffectIndex.SwWindowShades: data[9] = 0x02; break;
                case LedEffectIndex.Diffusion: data[9] = 0x03; break;
                case LedEffectIndex.Neon: data[9] = 0x04; break;
                case LedEffectIndex.Breathing: data[9] = 0x05; break;
                case LedEffectIndex.Static: data[9] = 0x06; break;
                case LedEffectIndex.Reactive: data[9] = 0x07; break;
                case LedEffectIndex.Raindrop: data[9] = 0x08; break;
                case LedEffectIndex.LineReactive: data[9] = 0x09; break;
                case LedEffectIndex.Starlit: data[9] = 0x0A; break;
                case LedEffectIndex.SwFlowersBloom: data[9] = 0x0B; break;
                case LedEffectIndex.Waterfall: data[9] = 0x0c; break;
                case LedEffectIndex.RainbowW: data[9] = 0x0d; break;
                case LedEffectIndex.SwCartoon: data[9] = 0x0E; break;
                case LedEffectIndex.SwRainScene: data[9] = 0x0F; break;
                case LedEffectIndex.Scanning: data[9] = 0x10; break;
                case LedEffectIndex.SwSingleOff: data[9] = 0x11; break;
                case LedEffectIndex.Fluxay: data[9] = 0x12; break;
                default: data[9] = 0x06; break;
            }

            data[10] = brightness;
            // Speed is inverted on the wire: 0 becomes 4, 1 becomes 3, 4 becomes 0, and anything
            // above 4 becomes 0.
            data[11] = (byte)(speed > 4 ? 0 : (4 - speed));
            data[12] = flag;
            data[13] = (byte)(isRandomColor ? 1 : 0);

            // A list with fewer than three entries leaves bytes 14–16 at zero, which sends black.
            if (colorList.Count >= 3)
            {
                data[14] = colorList[0];
                data[15] = colorList[1];
                data[16] = colorList[2];
            }

            SetCs(ref data);

            return CmdProcess(ref data, REPORT_SIZE);
        }

        /// <summary>
        /// Sends command 0x05 with the same address and profile byte as SetLedEffect and decodes
        /// the reply payload. The ref outputs change only when the exchange succeeds.
        /// </summary>
        public bool GetLedEffect(
            byte profileId, byte ledId, ref byte efxId, ref byte brightness,
            ref byte flag, ref byte speed, ref bool isRandomColor, ref List<byte> colorList)
        {
            profileId -= 1;
            byte[] data = new byte[REPORT_SIZE];

            data[IDX_REPORT_ID] = REPORT_ID;
            data[IDX_COMMAND] = 0x05;
            data[IDX_LENGTH] = MAX_DATA_LENGTH;
            SetAddress(profileId, ref data);

            data[8] = profileId;
            SetCs(ref data);

            bool res = CmdProcess(ref data, REPORT_SIZE);
            if (res)
            {
                switch (data[9])
                {
                    case 0x0: efxId = (byte)LedEffectIndex.Off; break;
                    case 0x1: efxId = (byte)LedEffectIndex.Wave; break;
                    case 0x2: efxId = (byte)LedEffectIndex.SwWindowShades; break;
                    case 0x3: efxId = (byte)LedEffectIndex.Diffusion; break;
                    case 0x4: efxId = (byte)LedEffectIndex.Neon; break;
                    case 0x5: efxId = (byte)LedEffectIndex.Breathing; break;
                    case 0x6: efxId = (byte)LedEffectIndex.Static; break;
                    case 0x7: efxId = (byte)LedEffectIndex.Reactive; break;
                    case 0x8: efxId = (byte)LedEffectIndex.Raindrop; break;
                    case 0x9: efxId = (byte)LedEffectIndex.LineReactive; break;
                    case 0x0A: efxId = (byte)LedEffectIndex.Starlit; break;
                    case 0x0B: efxId = (byte)LedEffectIndex.SwFlowersBloom; break;
                    case 0x0C: efxId = (byte)LedEffectIndex.Waterfall; break;
                    case 0x0D: efxId = (byte)LedEffectIndex.RainbowW; break;
                    case 0x0E: efxId = (byte)LedEffectIndex.SwCartoon; break;
                    case 0x0F: efxId = (byte)LedEffectIndex.SwRainScene; break;
                    case 0x10: efxId = (byte)LedEffectIndex.Scanning; break;
                    case 0x11: efxId = (byte)LedEffectIndex.SwSingleOff; break;
                    case 0x12: efxId = (byte)LedEffectIndex.Fluxay; break;
                    default: efxId = (byte)LedEffectIndex.Static; break;
                }

                // Brightness is clamped to at most 4 and flag keeps only its low nibble. Speed
                // reverses the write mapping: a device value of 1 gives 3, and 4 or more gives 0.
                brightness = (byte)(data[10] > 4 ? 4 : data[10]);
                speed = (byte)(data[11] >= 4 ? 0 : (4 - data[11]));
                flag = (byte)(data[12] & 0x0F);
                isRandomColor = data[13] != 0;
                colorList = new List<byte>() { data[14], data[15], data[16] };
            }

            return res;
        }

        /// <summary>
        /// Builds the same packet as SetLedEffect, but with this code table: most effects sit one
        /// lower, Off moves to 0x13 and unknown IDs map to 0x05, the Static code here.
        /// </summary>
        public bool SetLedEffectV102(
            byte profileId, byte ledId, byte efxId, byte brightness,
            byte flag, byte speed, bool isRandomColor, List<byte> colorList)
        {
            profileId -= 1;
            byte[] data = new byte[REPORT_SIZE];

            data[IDX_REPORT_ID] = REPORT_ID;
            data[IDX_COMMAND] = 0x06;
            data[IDX_LENGTH] = MAX_DATA_LENGTH;
            SetAddress(profileId, ref data);

            data[IDX_ACK] = 0x55;
            data[8] = profileId;
            switch ((LedEffectIndex)efxId)
            {
                case LedEffectIndex.Off: data[9] = 0x13; break;
                case LedEffectIndex.Wave: data[9] = 0x00; break;
                case LedEffectIndex.SwWindowShades: data[9] = 0x01; break;
                case LedEffectIndex.Diffusion: data[9] = 0x02; break;
                case LedEffectIndex.Neon: data[9] = 0x03; break;
                case LedEffectIndex.Breathing: data[9] = 0x04; break;
                case LedEffectIndex.Static: data[9] = 0x05; break;
                case LedEffectIndex.Reactive: data[9] = 0x06; break;
                case LedEffectIndex.Raindrop: data[9] = 0x07; break;
                case LedEffectIndex.LineReactive: data[9] = 0x08; break;
                case LedEffectIndex.Starlit: data[9] = 0x09; break;
                case LedEffectIndex.SwFlowersBloom: data[9] = 0x0a; break;
                case LedEffectIndex.Waterfall: data[9] = 0x0b; break;
                case LedEffectIndex.RainbowW: data[9] = 0x0c; break;
                case LedEffectIndex.SwCartoon: data[9] = 0x0d; break;
                case LedEffectIndex.SwRainScene: data[9] = 0x0e; break;
                case LedEffectIndex.Scanning: data[9] = 0x0f; break;
                case LedEffectIndex.SwSingleOff: data[9] = 0x10; break;
                case LedEffectIndex.Fluxay: data[9] = 0x11; break;
                default: data[9] = 0x05; break;
            }
            data[10] = brightness;
            data[11] = (byte)(speed > 4 ? 0 : (4 - speed));
            data[12] = flag;
            data[13] = (byte)(isRandomColor ? 1 : 0);
            if (colorList.Count >= 3)
            {
                data[14] = colorList[0];
                data[15] = colorList[1];
                data[16] = colorList[2];
            }

            SetCs(ref data);

            return CmdProcess(ref data, REPORT_SIZE);
        }


        /// <summary>
        /// Decodes with the table used by SetLedEffectV102. Code 0x12 has no entry, so it falls to
        /// Static along with any other unknown code.
        /// </summary>
        public bool GetLedEffectV102(
            byte profileId, byte ledId, ref byte efxId, ref byte brightness,
            ref byte flag, ref byte speed, ref bool isRandomColor, ref List<byte> colorList)
        {
            profileId -= 1;
            byte[] data = new byte[REPORT_SIZE];

            data[IDX_REPORT_ID] = REPORT_ID;
            data[IDX_COMMAND] = 0x05;
            data[IDX_LENGTH] = MAX_DATA_LENGTH;
            SetAddress(profileId, ref data);

            data[8] = profileId;

            SetCs(ref data);

            bool res = CmdProcess(ref data, REPORT_SIZE);
            if (res)
            {
                switch (data[9])
                {
                    case 0x00: efxId = (byte)LedEffectIndex.Wave; break;
                    case 0x01: efxId = (byte)LedEffectIndex.SwWindowShades; break;
                    case 0x02: efxId = (byte)LedEffectIndex.Diffusion; break;
                    case 0x03: efxId = (byte)LedEffectIndex.Neon; break;
                    case 0x04: efxId = (byte)LedEffectIndex.Breathing; break;
                    case 0x05: efxId = (byte)LedEffectIndex.Static; break;
                    case 0x06: efxId = (byte)LedEffectIndex.Reactive; break;
                    case 0x07: efxId = (byte)LedEffectIndex.Raindrop; break;
                    case 0x08: efxId = (byte)LedEffectIndex.LineReactive; break;
                    case 0x09: efxId = (byte)LedEffectIndex.Starlit; break;
                    case 0x0A: efxId = (byte)LedEffectIndex.SwFlowersBloom; break;
                    case 0x0B: efxId = (byte)LedEffectIndex.Waterfall; break;
                    case 0x0C: efxId = (byte)LedEffectIndex.RainbowW; break;
                    case 0x0D: efxId = (byte)LedEffectIndex.SwCartoon; break;
                    case 0x0E: efxId = (byte)LedEffectIndex.SwRainScene; break;
                    case 0x0F: efxId = (byte)LedEffectIndex.Scanning; break;
                    case 0x10: efxId = (byte)LedEffectIndex.SwSingleOff; break;
                    case 0x11: efxId = (byte)LedEffectIndex.Fluxay; break;
                    case 0x13: efxId = (byte)LedEffectIndex.Off; break;
                    default: efxId = (byte)LedEffectIndex.Static; break;
                }

                brightness = (byte)(data[10] > 4 ? 4 : data[10]);
                speed = (byte)(data[11] >= 4 ? 0 : (4 - data[11]));
                flag = (byte)(data[12] & 0x0F);
                isRandomColor = data[13] != 0;
                colorList = new List<byte>() { data[14], data[15], data[16] };
            }
            return res;
        }

        /// <summary>
        /// Sends a header-only command with zero address and no payload, with the checksum computed
        /// over the command and length bytes.
        /// </summary>
        private bool SetCommand(byte cmd, byte len)
        {
            byte[] data = new byte[REPORT_SIZE];

            data[IDX_REPORT_ID] = REPORT_ID;
            data[IDX_COMMAND] = cmd;
            data[IDX_LENGTH] = len;

            SetCs(ref data);

            return CmdProcess(ref data, REPORT_SIZE);
        }

        /// <summary>
        /// Uses a different packet from the 64-byte command format: report ID 3 in byte 0, 0x4D in
        /// byte 1 and the macro ID in byte 2. It is sent as a feature report through CmdSetProcess,
        /// and it is the selection step that GetMacroContent and SetMacroContent rely on.
        /// </summary>
        public bool SetMacroAddress(byte macroId)
        {
            byte[] data = new byte[REPORT_SIZE];

            data[0] = 3;
            data[1] = 0x4d;
            data[2] = macroId;
            return CmdSetProcess(Handle, ref data);
        }

        /// <summary>
        /// Asks the device nothing: it fills the buffer with 0 to 9 and returns the count, 10.
        /// </summary>
        public uint GetMacroIdList(out byte[] buf)
        {
            buf = new byte[MAX_MACRO_COUNT];
            for (int i = 0; i < buf.Length; ++i)
            {
                buf[i] = (byte)i;
            }
            return (uint)buf.Length;
        }

        /// <summary>
        /// Selects the macro slot and then reads one 64-byte feature report. size is set to 64 on
        /// success and to 0 otherwise. The returned array is always 64 bytes long and is all zero
        /// when either step failed.
        /// </summary>
        public override byte[] ReadMacroData(byte macroId, ref uint size)
        {
            byte[] data = new byte[REPORT_SIZE];

            bool ret = SetMacroAddress(macroId);
            if (ret) ret = GetMacroContent(ref data);

            size = (uint)(ret ? data.Length : 0);

            return (data);
        }

        /// <summary>
        /// 一次性刷新64个字节
        /// </summary>
        /// <param name="count">备份文件里的条数</param>
        /// <param name="data">备份数据</param>
        /// <returns></returns>
        public bool GetAllMacroData_backup(out int count, out byte[] data)
        {
            // The first request, at offset 0, also serves as a header. Reply bytes 10–11 give the
            // total length and bytes 12–13 the entry count, both little-endian. Because those
            // bytes sit inside the payload, which starts at byte 8, they are copied into data
            // along with the rest of the first chunk.
            count = 0;
            int len = 0;
            int offset = 0;
            byte[] dataBuffer = new byte[REPORT_SIZE];

            dataBuffer[0] = REPORT_ID;
            dataBuffer[IDX_COMMAND] = 0x14;
            byte l = MAX_DATA_LENGTH;
            dataBuffer[IDX_LENGTH] = l;
            dataBuffer[IDX_ADDRESS_L] = (byte)(offset & 0xff);
            dataBuffer[IDX_ADDRESS_H] = (byte)((offset >> 8) & 0xff);
            SetCs(ref dataBuffer);
            bool res = CmdProcess(ref dataBuffer, REPORT_SIZE);
            if (res)
            {
                len = (dataBuffer[IDX_ADDRESS_H + 5] << 8) | dataBuffer[IDX_ADDRESS_H + 4];
                count = (dataBuffer[IDX_ADDRESS_H + 7] << 8) | dataBuffer[IDX_ADDRESS_H + 6];

                // A reported length or count of zero gives an empty array while res stays true.
                if (len > 0 && count > 0)
                {
                    data = new byte[len];
                    // The first copy takes min(56, len) bytes. Example: len 130 copies 56 here,
                    // then the loop fetches 56 at offset 56 and 18 at offset 112. With len 30,
                    // offset jumps to 56 and the loop is skipped.
                    Buffer.BlockCopy(dataBuffer, IDX_DATA, data, offset, l > len ? len : l);
                    offset += l;

                    while (offset < len)
                    {
                        dataBuffer = new byte[REPORT_SIZE];
                        dataBuffer[0] = REPORT_ID;
                        dataBuffer[IDX_COMMAND] = 0x14;
                        l = (byte)((len - offset) > MAX_DATA_LENGTH ? MAX_DATA_LENGTH : (len - offset));
                        dataBuffer[IDX_LENGTH] = l;
                        dataBuffer[IDX_ADDRESS_L] = (byte)(offset & 0xff);
                        dataBuffer[IDX_ADDRESS_H] = (byte)((offset >> 8) & 0xff);

                        SetCs(ref dataBuffer);
                        res = CmdProcess(ref dataBuffer, REPORT_SIZE);
                        // A failure mid-transfer returns false with data sized to len but filled
                        // only up to the last good chunk.
                        if (!res) break;

                        Buffer.BlockCopy(dataBuffer, IDX_DATA, data, offset, l);

                        offset += l;
                        if (len <= offset) break;
                        else Thread.Sleep(20);
                    }
                }
                else
                {
                    data = new byte[0];
                }
            }
            else
            {
                data = new byte[0];
            }

            return res;
        }

        /// <summary>
        /// 往上拉就判断总长度，一次拉64个字节
        /// </summary>
        /// <param name="count">备份文件里的条数</param>
        /// <param name="data">备份数据</param>
        /// <returns></returns>
        public bool GetAllMacroData(out int count, out byte[] data)
        {
            // Same protocol as GetAllMacroData_backup. Here the loop ends only through its while
            // test, so the 20 ms pause also follows the last chunk.
            count = 0;
            int len = 0;
            int offset = 0;
            byte[] dataBuffer = new byte[REPORT_SIZE];

            dataBuffer[0] = REPORT_ID;
            dataBuffer[IDX_COMMAND] = 0x14;
            byte l = MAX_DATA_LENGTH;
            dataBuffer[IDX_LENGTH] = l;
            dataBuffer[IDX_ADDRESS_L] = (byte)(offset & 0xff);
            dataBuffer[IDX_ADDRESS_H] = (byte)((offset >> 8) & 0xff);
            SetCs(ref dataBuffer);
            bool res = CmdProcess(ref dataBuffer, REPORT_SIZE);
            if (res)
            {
                len = (dataBuffer[IDX_ADDRESS_H + 5] << 8) | dataBuffer[IDX_ADDRESS_H + 4];
                count = (dataBuffer[IDX_ADDRESS_H + 7] << 8) | dataBuffer[IDX_ADDRESS_H + 6];

                if (len > 0 && count > 0)
                {
                    data = new byte[len];
                    Buffer.BlockCopy(dataBuffer, IDX_DATA, data, offset, l > len ? len : l);
                    offset += l;

                    while (offset < len)
                    {
                        dataBuffer = new byte[REPORT_SIZE];
                        dataBuffer[0] = REPORT_ID;
                        dataBuffer[IDX_COMMAND] = 0x14;
                        l = (byte)((len - offset) > MAX_DATA_LENGTH ? MAX_DATA_LENGTH : (len - offset));
                        dataBuffer[IDX_LENGTH] = l;
                        dataBuffer[IDX_ADDRESS_L] = (byte)(offset & 0xff);
                        dataBuffer[IDX_ADDRESS_H] = (byte)((offset >> 8) & 0xff);

                        SetCs(ref dataBuffer);
                        res = CmdProcess(ref dataBuffer, REPORT_SIZE);
                        if (!res) break;

                        Buffer.BlockCopy(dataBuffer, IDX_DATA, data, offset, l);

                        offset += l;
                        Thread.Sleep(20);
                    }
                }
                else
                {
                    data = new byte[0];
                }
            }
            else
            {
                data = new byte[0];
            }

            return res;
        }

        /// <summary>
        /// Writes data with command 0x15 in chunks of up to 56 bytes, using the byte offset as the
        /// address. An empty array still sends one request with length 0, and then breaks because 0
        /// &lt;= 0.
        /// </summary>
        public bool SetAllMacroData(byte[] data)
        {
            bool res;

            int len = data.Length;
            int offset = 0;
            do
            {
                byte[] dataBuffer = new byte[REPORT_SIZE];

                dataBuffer[0] = REPORT_ID;
                dataBuffer[IDX_COMMAND] = 0x15;

                byte l = (byte)((len - offset) > MAX_DATA_LENGTH ? MAX_DATA_LENGTH : (len - offset));

                dataBuffer[IDX_LENGTH] = l;
                dataBuffer[IDX_ADDRESS_L] = (byte)(offset & 0xff);
                dataBuffer[IDX_ADDRESS_H] = (byte)((offset >> 8) & 0xff);

                Buffer.BlockCopy(data, offset, dataBuffer, IDX_DATA, l);

                SetCs(ref dataBuffer);

                res = CmdProcess(ref dataBuffer, REPORT_SIZE);
                if (!res) break;

                offset += l;
                if (len <= offset) break;
                else Thread.Sleep(20);

            } while (true);

            return res;
        }


        /// <summary>
        /// Replaces macroData with a new 64-byte array if it is null or the wrong size. It reads
        /// one feature report whose byte 0 is REPORT_ID, and copies it into macroData only on
        /// success. The slot read is the one chosen earlier by SetMacroAddress.
        /// </summary>
        public bool GetMacroContent(ref byte[] macroData)
        {
            if (macroData == null || macroData.Length != REPORT_SIZE)
                macroData = new byte[REPORT_SIZE];

            byte[] dataBuf = new byte[REPORT_SIZE];
            dataBuf[0] = REPORT_ID;

            bool res = CmdGetProcess(Handle, ref dataBuf);
            if (res)
            {
                Buffer.BlockCopy(dataBuf, 0, macroData, 0, REPORT_SIZE);
            }

            return res;
        }


        /// <summary>
        /// Sends macroData unchanged as a feature report whose length is the array's length, so
        /// byte 0 must already hold the report ID.
        /// </summary>
        public bool SetMacroContent(byte[] macroData)
        {
            return CmdSetProcess(Handle, ref macroData);
        }

        /// <summary>
        /// Accepts only macro IDs 0 to 9; any other ID returns false without I/O. It selects the
        /// slot first and sends buf only if the selection succeeded.
        /// </summary>
        public override bool CreatMacro(byte macroId, ref byte[] name, byte nameSize, ref byte[] buf, uint bufSize)
        {
            bool res = false;
            if (macroId < MAX_MACRO_COUNT)
            {
                res = SetMacroAddress(macroId);

                if (res) res = SetMacroContent(buf);
            }

            return res;
        }
    }
}
