using BelteTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using UsbHidCtrl = HidControl.UsbControl;

namespace UsbHidDevice
{
    /// <summary>
    /// Transport of the Tg family. Every command is one request and one reply, each a 64-byte
    /// feature report:
    ///
    ///   byte 0      report id (ReportId: 0, or 10 on receivers that number their reports)
    ///   byte 1      status: 0 in a request; in a reply 0 = done, 1 = busy (read it again),
    ///               anything else = refused
    ///   byte 2      target: 0 = the device itself, 1..n = the device paired in that receiver slot
    ///   byte 3      class id, byte 4 command id (the Cmd values below: class in the high byte)
    ///   byte 5      part: block number of a transfer longer than one report
    ///   byte 6      length: payload bytes used (at most 57)
    ///   bytes 7..63 payload
    ///
    /// Exchange: set feature with the request, wait the controller's command delay, get feature.
    /// The reply must echo target, class, command and part; a busy reply or one that does not
    /// echo yet is read again, up to MAX_POLL times. Values wider than a byte are big-endian (high
    /// byte first), as the callers decode the firmware version, the DFU PID and the receiver slots.
    ///
    /// Blocks (names, serial number, id lists, macro data, colour lists, frames, DPI stages,
    /// calibration data): the same command goes out with part 0, 1, 2... A part whose payload is
    /// not full ends the transfer, so a block of an exact multiple of the chunk ends with an empty
    /// part. A block read repeats its arguments in every request and gets 57 data bytes a part; a
    /// block write repeats its arguments in front of every chunk.
    ///
    /// Per-key travel commands carry fixed entries that start with the key id; a longer list is
    /// split over as many reports as it needs. Entries, with the keys one report holds:
    ///   normal trigger   key                                            1 byte   57
    ///   function list    request key; reply key, function               2 bytes  28
    ///   single V1        key, travel                                    2 bytes  28
    ///   single V2        key, 0, travel16                               4 bytes  14
    ///   rapid V1         key, init, press, release                      4 bytes  14
    ///   rapid V2         key, 0, init16, press16, release16             8 bytes   7
    /// The payload of every other command is written beside its Cmd value: request -> reply.
    /// </summary>
    public class TgUsbHidDevice : UsbHidDeviceBase
    {
        private const int REPORT_SIZE = 64;
        private const int IDX_STATUS = 1;
        private const int IDX_TARGET = 2;
        private const int IDX_CLASS = 3;
        private const int IDX_COMMAND = 4;
        private const int IDX_PART = 5;
        private const int IDX_LENGTH = 6;
        private const int IDX_DATA = 7;
        private const int MAX_DATA = REPORT_SIZE - IDX_DATA;
        private const int MAX_BLOCK = 256 * MAX_DATA;
        private const byte STATUS_OK = 0;
        private const byte STATUS_BUSY = 1;
        private const int MAX_POLL = 10;

        private enum Cmd : ushort
        {
            // Device, class 0x01.
            HostState = 0x0101,         // 1 = configurator attached, 0 = released ->
            SnGet = 0x0102,             // -> block: ASCII serial number
            SnSet = 0x0103,             // block: ASCII serial number ->
            FirmwareVer = 0x0104,       // -> major, minor, revision
            DfuAttribute = 0x0105,      // -> version[3], PID16 of the firmware, further attributes
            DeviceModeGet = 0x0106,     // -> mode
            DeviceModeSet = 0x0107,     // mode ->
            DeviceColor = 0x0108,       // -> colour id
            FnStatusGet = 0x0109,       // -> Fn lock status
            FnStatusSet = 0x010A,       // status ->
            WinLockMac = 0x010B,        // -> Win lock, Mac mode (1 = on)
            Performance = 0x010C,       // -> performance status
            LcdGet = 0x010D,            // -> on, brightness
            LcdSet = 0x010E,            // on, brightness ->
            FlashAccess = 0x010F,       // 1 = application area, 0 = boot area ->
            // Receiver, class 0x02.
            WirelessStatus = 0x0201,    // -> slot count, then per slot: status, PID16
            // Profiles, class 0x03.
            ProfileIdList = 0x0301,     // -> block: profile ids
            ProfileNameGet = 0x0302,    // profile -> block: UTF-16 name
            ProfileNameSet = 0x0303,    // profile + block: UTF-16 name ->
            ProfileReset = 0x0304,      // profile ->
            ProfileActiveGet = 0x0305,  // -> profile
            ProfileActiveSet = 0x0306,  // profile ->
            // Keys and buttons, class 0x04.
            ButtonIdList = 0x0401,      // -> block: button ids
            KeyIdList = 0x0402,         // -> block: key ids
            ButtonAssignGet = 0x0403,   // profile, key, layer -> function, data
            ButtonAssignSet = 0x0404,   // profile, key, layer, function, data ->
            KeyAssignGet = 0x0405,      // profile, key, layer -> function, data
            KeyAssignSet = 0x0406,      // profile, key, layer, function, data ->
            // Macros, class 0x05.
            MacroIdList = 0x0501,       // -> block: macro ids
            MacroNameGet = 0x0502,      // macro -> block: name
            MacroNameSet = 0x0503,      // macro + block: name ->
            MacroCreate = 0x0504,       // macro, size32 ->
            MacroRead = 0x0505,         // macro -> block: macro data
            MacroWrite = 0x0506,        // macro + block: macro data ->
            MacroDelete = 0x0507,       // macro ->
            // Lighting, class 0x06.
            LedIdList = 0x0601,         // -> block: region ids
            LedAttribute = 0x0602,      // region -> block: type, fps, rows, columns, effect ids
            LedEffectGet = 0x0603,      // profile, region -> block: effect, flag, speed, colours
            LedEffectSet = 0x0604,      // profile, region, effect, flag, speed + block: colours ->
            LedBrightnessGet = 0x0605,  // profile, region -> level
            LedBrightnessSet = 0x0606,  // profile, region, level ->
            LedFrame = 0x0607,          // region, rows, columns + block: R, G, B per cell, row by row ->
            LedFrameSingle = 0x0608,    // as LedFrame, for a region running a single-region effect ->
            LedSaveCustom = 0x0609,     // profile, region -> (stores the last frame as its custom map)
            // Sensor, class 0x07.
            SensorAttribute = 0x0701,   // -> sensor, model, max DPI32, DPI step, flags (1 lift-off, 2 separate XY, 4 adjustable)
            SensorFnGet = 0x0702,       // -> Fn mode
            SensorFnSet = 0x0703,       // Fn mode ->
            DpiGet = 0x0704,            // profile, sensor -> block: active stage, then X16, Y16 per stage
            DpiSet = 0x0705,            // profile, sensor, active stage + block: X16, Y16 per stage ->
            DpiActive = 0x0706,         // profile, sensor, X16, Y16 ->
            DpiTemporary = 0x0707,      // profile, sensor, X16, Y16 -> (not stored)
            PollingGet = 0x0708,        // profile -> USB speed, rate
            PollingSet = 0x0709,        // profile, USB speed, rate ->
            FeatureGet = 0x070A,        // profile, sensor -> flags (1 motion sync, 2 ripple control, 4 angle snapping)
            FeatureSet = 0x070B,        // profile, sensor, flags ->
            LiftGet = 0x070C,           // sensor, mode -> block: landing, lift-off, data
            LiftSet = 0x070D,           // sensor, mode, landing, lift-off + block: data ->
            CalibrationGet = 0x070E,    // sensor, stage -> block: data
            CalibrationSet = 0x070F,    // sensor, stage + block: data ->
            SensorStatus = 0x0710,      // sensor -> lift status, glass flag
            // Key travel, class 0x08.
            FunctionList = 0x0801,      // key entries -> key, function entries
            NormalTrigger = 0x0802,     // key entries ->
            GlobalGet = 0x0803,         // -> travel
            GlobalSet = 0x0804,         // travel ->
            SingleGet = 0x0805,         // key entries -> single V1 entries
            SingleSet = 0x0806,         // single V1 entries ->
            RtGet = 0x0807,             // key entries -> rapid V1 entries
            RtSet = 0x0808,             // rapid V1 entries ->
            MtGet = 0x0809,             // key -> key1, key2, delay16
            MtSet = 0x080A,             // key, key1, key2, delay16 ->
            TglGet = 0x080B,            // key -> key1, delay16
            TglSet = 0x080C,            // key, key1, delay16 ->
            DksGet = 0x080D,            // key -> key1..key4, condition1..condition4
            DksSet = 0x080E,            // key, key1..key4, condition1..condition4 ->
            StGet = 0x080F,             // key -> mode
            StSet = 0x0810,             // key, mode ->
            // Key travel V2 (16-bit travels; replies start with the key id).
            GlobalGetV2 = 0x0883,       // -> travel16
            GlobalSetV2 = 0x0884,       // travel16 ->
            SingleGetV2 = 0x0885,       // key entries -> single V2 entries
            SingleSetV2 = 0x0886,       // single V2 entries ->
            RtGetV2 = 0x0887,           // key entries -> rapid V2 entries
            RtSetV2 = 0x0888,           // rapid V2 entries ->
            MtGetV2 = 0x0889,           // key -> key, key1, key2, 0, delay16
            MtSetV2 = 0x088A,           // key, key1, key2, 0, delay16 ->
            TglGetV2 = 0x088B,          // key -> key, key1, delay16
            TglSetV2 = 0x088C,          // key, key1, delay16 ->
        }

        /// <summary>
        /// Shared by the copies made for the slots of one receiver, because they use one handle.
        /// </summary>
        private object _sync = new object();
        private int _cmdDelay;
        private byte _target;

        public int ReportId { get; set; }

        /// <summary>
        /// The vendor collection that carries the command reports; the scanner opens it.
        /// </summary>
        public static int USAGE_PAGE { get { return 0xFF00; } }
        public static int USAGE { get { return 0x01; } }

        public TgUsbHidDevice()
        {
            Manufacturer = "";
            ProductName = "";
            FilePath = "";
        }

        /// <summary>
        /// Copy for one paired device behind a receiver: same handle, report id, command delay and
        /// lock; the caller aims it with SetTargetDevice.
        /// </summary>
        public TgUsbHidDevice(TgUsbHidDevice hidDevice) : base(hidDevice)
        {
            ReportId = hidDevice.ReportId;
            _cmdDelay = hidDevice._cmdDelay;
            _target = hidDevice._target;
            _sync = hidDevice._sync;
        }

        #region Exchange

        /// <summary>
        /// Sends one request and returns the reply payload, or null when the device refused it or
        /// did not answer.
        /// </summary>
        private byte[] Exchange(Cmd cmd, int part, byte[] args)
        {
            byte[] request = new byte[REPORT_SIZE];
            request[0] = (byte)ReportId;
            request[IDX_TARGET] = _target;
            request[IDX_CLASS] = (byte)((ushort)cmd >> 8);
            request[IDX_COMMAND] = (byte)cmd;
            request[IDX_PART] = (byte)part;
            request[IDX_LENGTH] = (byte)args.Length;
            Buffer.BlockCopy(args, 0, request, IDX_DATA, args.Length);

            byte status = 0xFF;
            lock (_sync)
            {
                if (UsbHidCtrl.HidD_SetFeature(Handle, ref request[0], REPORT_SIZE))
                {
                    for (int poll = 0; poll < MAX_POLL; poll++)
                    {
                        Thread.Sleep(poll == 0 ? _cmdDelay : _cmdDelay + 10);
                        byte[] reply = new byte[REPORT_SIZE];
                        reply[0] = request[0];
                        if (!UsbHidCtrl.HidD_GetFeature(Handle, ref reply[0], REPORT_SIZE))
                            break;
                        status = reply[IDX_STATUS];
                        bool echo = reply[IDX_TARGET] == request[IDX_TARGET] && reply[IDX_CLASS] == request[IDX_CLASS]
                            && reply[IDX_COMMAND] == request[IDX_COMMAND] && reply[IDX_PART] == request[IDX_PART];
                        if (status == STATUS_BUSY || !echo)
                            continue;
                        if (status != STATUS_OK || reply[IDX_LENGTH] > MAX_DATA)
                            break;
                        byte[] data = new byte[reply[IDX_LENGTH]];
                        Buffer.BlockCopy(reply, IDX_DATA, data, 0, data.Length);
                        return data;
                    }
                }
            }
            DeviceBase.DebugString($"===> Tg command 0x{(ushort)cmd:X4} part {part} target {_target} failed, status=0x{status:X2}\n");
            return null;
        }

        private bool Send(Cmd cmd, params byte[] args)
        {
            return Exchange(cmd, 0, args) != null;
        }

        /// <summary>
        /// A one-report reply of at least min bytes, else null.
        /// </summary>
        private byte[] Query(Cmd cmd, int min, params byte[] args)
        {
            byte[] r = Exchange(cmd, 0, args);
            return (r != null && r.Length >= min) ? r : null;
        }

        private bool QueryByte(Cmd cmd, ref byte value, params byte[] args)
        {
            byte[] r = Query(cmd, 1, args);
            if (r != null)
                value = r[0];
            return r != null;
        }

        private bool QueryBytes(Cmd cmd, ref byte first, ref byte second, params byte[] args)
        {
            byte[] r = Query(cmd, 2, args);
            if (r != null)
            {
                first = r[0];
                second = r[1];
            }
            return r != null;
        }

        /// <summary>
        /// Reads a block, at most max bytes of it; null when a part fails.
        /// </summary>
        private byte[] ReadBlock(Cmd cmd, int max, params byte[] args)
        {
            List<byte> data = new List<byte>();
            for (int part = 0; part < 256 && data.Count < max; part++)
            {
                byte[] r = Exchange(cmd, part, args);
                if (r == null)
                    return null;
                data.AddRange(r);
                if (r.Length < MAX_DATA)
                    break;
            }
            return data.Take(max).ToArray();
        }

        /// <summary>
        /// Reads a block into buf and returns what was read (null on failure).
        /// </summary>
        private byte[] ReadInto(Cmd cmd, byte[] buf, int max, params byte[] args)
        {
            byte[] r = ReadBlock(cmd, Math.Min(max, buf.Length), args);
            if (r != null)
                Buffer.BlockCopy(r, 0, buf, 0, r.Length);
            return r;
        }

        private bool WriteBlock(Cmd cmd, byte[] head, byte[] data, int length)
        {
            int chunk = MAX_DATA - head.Length;
            for (int part = 0, offset = 0; ; part++)
            {
                int n = Math.Min(chunk, length - offset);
                byte[] args = new byte[head.Length + n];
                head.CopyTo(args, 0);
                if (n > 0)
                    Buffer.BlockCopy(data, offset, args, head.Length, n);
                if (Exchange(cmd, part, args) == null)
                    return false;
                offset += n;
                if (n < chunk)
                    return true;
            }
        }

        /// <summary>
        /// Sends the keys as entries of entry bytes; fill(key index, buffer, offset after the key
        /// id) writes the rest of each entry.
        /// </summary>
        private bool SendKeys(Cmd cmd, byte[] keys, int entry, Action<int, byte[], int> fill)
        {
            int first = 0;
            do
            {
                int n = Math.Min(MAX_DATA / entry, keys.Length - first);
                byte[] args = new byte[n * entry];
                for (int k = 0; k < n; k++)
                {
                    args[k * entry] = keys[first + k];
                    fill?.Invoke(first + k, args, k * entry + 1);
                }
                if (Exchange(cmd, 0, args) == null)
                    return false;
                first += n;
            } while (first < keys.Length);
            return true;
        }

        /// <summary>
        /// Asks for the keys by id and hands each reply entry to take(key index, reply, offset
        /// after the key id). A reply whose entries do not match the keys asked for fails.
        /// </summary>
        private bool QueryKeys(Cmd cmd, byte[] keys, int entry, Action<int, byte[], int> take)
        {
            for (int first = 0; first < keys.Length; first += MAX_DATA / entry)
            {
                int n = Math.Min(MAX_DATA / entry, keys.Length - first);
                byte[] args = new byte[n];
                Buffer.BlockCopy(keys, first, args, 0, n);
                byte[] r = Query(cmd, n * entry, args);
                if (r == null)
                    return false;
                for (int k = 0; k < n; k++)
                {
                    if (r[k * entry] != keys[first + k])
                        return false;
                    take(first + k, r, k * entry + 1);
                }
            }
            return true;
        }

        private static ushort U16(byte[] data, int offset)
        {
            return (ushort)(data[offset] << 8 | data[offset + 1]);
        }

        private static void Put16(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 8);
            data[offset + 1] = (byte)value;
        }

        private static byte Flags(bool bit0, bool bit1, bool bit2)
        {
            return (byte)((bit0 ? 1 : 0) | (bit1 ? 2 : 0) | (bit2 ? 4 : 0));
        }

        #endregion

        #region Controller

        /// <summary>
        /// Sets the wait between a request and its reply, and tells the device a configurator is
        /// attached.
        /// </summary>
        public void InitHidUsbController(int cmdDelay)
        {
            _cmdDelay = cmdDelay;
            Send(Cmd.HostState, 1);
        }

        /// <summary>
        /// Tells the device the configurator let it go, then closes the handle, which the copies
        /// of a receiver share.
        /// </summary>
        public override void Free()
        {
            Send(Cmd.HostState, 0);
            base.Free();
        }

        /// <summary>
        /// Slot of the paired device behind a receiver that the commands go to; 0 is the receiver.
        /// </summary>
        public void SetTargetDevice(int slot)
        {
            _target = (byte)slot;
        }

        #endregion

        #region Device

        public bool GetSN(ref byte[] sn) => ReadInto(Cmd.SnGet, sn, sn.Length) != null;

        public bool SetSN(byte[] sn) => WriteBlock(Cmd.SnSet, new byte[0], sn, sn.Length);

        public bool GetFirmwareVer(ref byte[] ver) => ReadInto(Cmd.FirmwareVer, ver, ver.Length)?.Length >= 3;

        public bool GetDfuAttribute(ref byte[] attribute) => ReadInto(Cmd.DfuAttribute, attribute, attribute.Length)?.Length >= 5;

        public bool GetDeviceMode(ref byte mode) => QueryByte(Cmd.DeviceModeGet, ref mode);

        public bool SetDeviceMode(byte mode) => Send(Cmd.DeviceModeSet, mode);

        public bool GetDeviceColor(ref byte color) => QueryByte(Cmd.DeviceColor, ref color);

        public bool GetKeyFnStatus(ref byte status) => QueryByte(Cmd.FnStatusGet, ref status);

        public bool SetKeyFnStatus(byte status) => Send(Cmd.FnStatusSet, status);

        public bool GetWinLockAndMacStatus(ref byte isLock, ref byte isMac) => QueryBytes(Cmd.WinLockMac, ref isLock, ref isMac);

        public bool GetPerformaceStatus(ref byte status) => QueryByte(Cmd.Performance, ref status);

        public bool GetLcdBrightness(ref byte open, ref byte bright) => QueryBytes(Cmd.LcdGet, ref open, ref bright);

        public bool SetLcdBrightness(byte open, byte bright) => Send(Cmd.LcdSet, open, bright);

        public bool SetFlashMemoryAccess(bool isApp) => Send(Cmd.FlashAccess, (byte)(isApp ? 1 : 0));

        public bool GetWirelessConnectStatus(ref byte[] data, int length) => ReadInto(Cmd.WirelessStatus, data, length) != null;

        #endregion

        #region Profiles

        public uint GetProfileIdList(ref byte[] idList, int size) => (uint)(ReadInto(Cmd.ProfileIdList, idList, size)?.Length ?? 0);

        public uint GetProfileName(byte profileId, ref byte[] name, byte size) => (uint)(ReadInto(Cmd.ProfileNameGet, name, size, profileId)?.Length ?? 0);

        public bool SetProfileName(byte profileId, ref byte[] name, byte length) => WriteBlock(Cmd.ProfileNameSet, new[] { profileId }, name, length);

        public bool SetProfileReset(byte profileId) => Send(Cmd.ProfileReset, profileId);

        public override bool SetProfileDelete(byte profileId) => SetProfileReset(profileId);

        public override bool GetProfileActive(ref byte profileId) => QueryByte(Cmd.ProfileActiveGet, ref profileId);

        public override bool SetProfileActive(byte profileId) => Send(Cmd.ProfileActiveSet, profileId);

        #endregion

        #region Keys and buttons

        public uint GetButtonIdList(ref byte[] idList, int size) => (uint)(ReadInto(Cmd.ButtonIdList, idList, size)?.Length ?? 0);

        public uint GetKeyIdList(ref byte[] idList, int size) => (uint)(ReadInto(Cmd.KeyIdList, idList, size)?.Length ?? 0);

        private bool GetAssign(Cmd cmd, byte profileId, byte keyId, byte layer, ref byte functionId, byte[] data, int length)
        {
            byte[] r = Query(cmd, 1 + length, profileId, keyId, layer);
            if (r != null)
            {
                functionId = r[0];
                Buffer.BlockCopy(r, 1, data, 0, length);
            }
            return r != null;
        }

        private bool SetAssign(Cmd cmd, byte profileId, byte keyId, byte layer, byte functionId, byte[] data, int length)
        {
            byte[] args = new byte[4 + length];
            args[0] = profileId;
            args[1] = keyId;
            args[2] = layer;
            args[3] = functionId;
            Buffer.BlockCopy(data, 0, args, 4, length);
            return Send(cmd, args);
        }

        public bool GetButtonAssign(byte profileId, byte keyId, byte layer, ref byte functionId, ref byte[] data, int length)
            => GetAssign(Cmd.ButtonAssignGet, profileId, keyId, layer, ref functionId, data, length);

        public bool SetButtonAssign(byte profileId, byte keyId, byte layer, byte functionId, byte[] data, int length)
            => SetAssign(Cmd.ButtonAssignSet, profileId, keyId, layer, functionId, data, length);

        public bool GetKeyAssign(byte profileId, byte keyId, byte layer, ref byte functionId, ref byte[] data, int length)
            => GetAssign(Cmd.KeyAssignGet, profileId, keyId, layer, ref functionId, data, length);

        public bool SetKeyAssign(byte profileId, byte keyId, byte layer, byte functionId, byte[] data, int length)
            => SetAssign(Cmd.KeyAssignSet, profileId, keyId, layer, functionId, data, length);

        #endregion

        #region Macros

        public uint GetMacroIdList(ref byte[] idList, int size) => (uint)(ReadInto(Cmd.MacroIdList, idList, size)?.Length ?? 0);

        public int GetMacroName(byte macroId, ref byte[] name, uint size) => ReadInto(Cmd.MacroNameGet, name, (int)size, macroId)?.Length ?? 0;

        public override bool SetMacroName(byte macroId, byte[] name, byte size) => WriteBlock(Cmd.MacroNameSet, new[] { macroId }, name, size);

        public override bool CreatMacro(byte macroId, ref byte[] name, byte nameLen, ref byte[] data, uint size)
        {
            return Send(Cmd.MacroCreate, macroId, (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size)
                && SetMacroName(macroId, name, nameLen)
                && WriteBlock(Cmd.MacroWrite, new[] { macroId }, data, (int)size);
        }

        public override bool DeleteMacro(byte macroId) => Send(Cmd.MacroDelete, macroId);

        public override byte[] ReadMacroData(byte macroId, ref uint size)
        {
            byte[] data = ReadBlock(Cmd.MacroRead, MAX_BLOCK, macroId);
            size = (uint)(data?.Length ?? 0);
            return data;
        }

        #endregion

        #region Lighting

        public uint GetLedIdList(ref byte[] idList, int size) => (uint)(ReadInto(Cmd.LedIdList, idList, size)?.Length ?? 0);

        public bool GetLedAttribute(byte ledId, out byte ledType, out byte fps, out byte matrixX, out byte matrixY, out List<byte> effectList)
        {
            byte[] r = ReadBlock(Cmd.LedAttribute, MAX_BLOCK, ledId);
            byte[] v = (r != null && r.Length >= 4) ? r : new byte[4];
            ledType = v[0];
            fps = v[1];
            matrixX = v[2];
            matrixY = v[3];
            effectList = v.Skip(4).ToList();
            return v == r;
        }

        public bool GetLedEffect(byte profileId, byte regionId, ref byte effectId, ref byte flag, ref byte speed, ref List<byte> colorList)
        {
            byte[] r = ReadBlock(Cmd.LedEffectGet, MAX_BLOCK, profileId, regionId);
            if (r == null || r.Length < 3)
                return false;
            effectId = r[0];
            flag = r[1];
            speed = r[2];
            colorList = r.Skip(3).ToList();
            return true;
        }

        public bool SetLedEffect(byte profileId, byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList)
            => WriteBlock(Cmd.LedEffectSet, new[] { profileId, regionId, effectId, flag, speed }, colorList.ToArray(), colorList.Count);

        public bool GetLedBrigtness(byte profileId, byte regionId, ref byte level) => QueryByte(Cmd.LedBrightnessGet, ref level, profileId, regionId);

        public bool SetLedBrigtness(byte profileId, byte regionId, byte level) => Send(Cmd.LedBrightnessSet, profileId, regionId, level);

        private bool SendFrame(Cmd cmd, byte regionId, Color[,] matrix, byte matrixX, byte matrixY)
        {
            byte[] data = new byte[matrixX * matrixY * 3];
            for (int i = 0, k = 0; i < matrixX; i++)
            {
                for (int j = 0; j < matrixY; j++, k += 3)
                {
                    data[k] = matrix[i, j].R;
                    data[k + 1] = matrix[i, j].G;
                    data[k + 2] = matrix[i, j].B;
                }
            }
            return WriteBlock(cmd, new[] { regionId, matrixX, matrixY }, data, data.Length);
        }

        public bool SetLedFrame(byte regionId, Color[,] matrix, byte matrixX, byte matrixY) => SendFrame(Cmd.LedFrame, regionId, matrix, matrixX, matrixY);

        public bool SetLedFrameSingle(byte regionId, Color[,] matrix, byte matrixX, byte matrixY) => SendFrame(Cmd.LedFrameSingle, regionId, matrix, matrixX, matrixY);

        public bool SaveCustomLed(byte profileId, byte regionId) => Send(Cmd.LedSaveCustom, profileId, regionId);

        #endregion

        #region Sensor

        public bool GetSensorAttribute(ref byte sensorId, ref byte modelId, ref uint maxDpi, ref byte stepDpi,
                                       ref bool isSupportLifted, ref bool isSeparateXY, ref bool isSupportAdjust)
        {
            byte[] r = Query(Cmd.SensorAttribute, 8);
            if (r != null)
            {
                sensorId = r[0];
                modelId = r[1];
                maxDpi = (uint)(r[2] << 24 | r[3] << 16 | r[4] << 8 | r[5]);
                stepDpi = r[6];
                isSupportLifted = (r[7] & 1) != 0;
                isSeparateXY = (r[7] & 2) != 0;
                isSupportAdjust = (r[7] & 4) != 0;
            }
            return r != null;
        }

        public bool GetSensorFnMode(ref byte mode) => QueryByte(Cmd.SensorFnGet, ref mode);

        public bool SetSensorFnMode(byte mode) => Send(Cmd.SensorFnSet, mode);

        /// <summary>
        /// dpiList gets X and Y of each stage in turn.
        /// </summary>
        public bool GetSensorDpiConfig(byte profileId, byte sensorId, ref byte activeStage, ref List<int> dpiList)
        {
            byte[] r = ReadBlock(Cmd.DpiGet, MAX_BLOCK, profileId, sensorId);
            if (r == null || r.Length < 1)
                return false;
            activeStage = r[0];
            dpiList = new List<int>();
            for (int k = 1; k + 1 < r.Length; k += 2)
                dpiList.Add(U16(r, k));
            return true;
        }

        public bool SetSensorDpiConfig(byte profileId, byte sensorId, byte activeStage, List<int> dpiList)
        {
            byte[] data = new byte[dpiList.Count * 2];
            for (int i = 0; i < dpiList.Count; i++)
                Put16(data, i * 2, dpiList[i]);
            return WriteBlock(Cmd.DpiSet, new[] { profileId, sensorId, activeStage }, data, data.Length);
        }

        public bool SetSensorDpiActive(byte profileId, byte sensorId, int dpiX, int dpiY)
            => Send(Cmd.DpiActive, profileId, sensorId, (byte)(dpiX >> 8), (byte)dpiX, (byte)(dpiY >> 8), (byte)dpiY);

        public bool SetSensorDpiTemporary(byte profileId, byte sensorId, int dpiX, int dpiY)
            => Send(Cmd.DpiTemporary, profileId, sensorId, (byte)(dpiX >> 8), (byte)dpiX, (byte)(dpiY >> 8), (byte)dpiY);

        public bool GetDevicePollingRate(byte profileId, ref byte usbSpeed, ref byte rate) => QueryBytes(Cmd.PollingGet, ref usbSpeed, ref rate, profileId);

        public bool SetDevicePollingRate(byte profileId, byte usbSpeed, byte rate) => Send(Cmd.PollingSet, profileId, usbSpeed, rate);

        public bool GetSensorFeatureControl(byte profileId, byte sensorId, ref bool isMotionSyncOn, ref bool isRippleCtrlOn, ref bool isAngleSnapOn)
        {
            byte[] r = Query(Cmd.FeatureGet, 1, profileId, sensorId);
            if (r != null)
            {
                isMotionSyncOn = (r[0] & 1) != 0;
                isRippleCtrlOn = (r[0] & 2) != 0;
                isAngleSnapOn = (r[0] & 4) != 0;
            }
            return r != null;
        }

        public bool SetSensorFeatureControl(byte profileId, byte sensorId, bool isMotionSyncOn, bool isRippleCtrlOn, bool isAngleSnapOn)
            => Send(Cmd.FeatureSet, profileId, sensorId, Flags(isMotionSyncOn, isRippleCtrlOn, isAngleSnapOn));

        public bool GetSensorLiftedSettingV2(byte sensorId, byte mode, ref byte distanceL, ref byte distanceH, ref byte[] data)
        {
            byte[] r = ReadBlock(Cmd.LiftGet, 2 + data.Length, sensorId, mode);
            if (r == null || r.Length < 2)
                return false;
            distanceL = r[0];
            distanceH = r[1];
            Buffer.BlockCopy(r, 2, data, 0, r.Length - 2);
            return true;
        }

        public bool SetSensorLiftedSettingV2(byte sensorId, byte mode, byte distanceL, byte distanceH, byte[] data)
            => WriteBlock(Cmd.LiftSet, new[] { sensorId, mode, distanceL, distanceH }, data, data.Length);

        public bool GetSensorManualCalibration(byte sensorId, byte stage, ref byte[] data) => ReadInto(Cmd.CalibrationGet, data, data.Length, sensorId, stage) != null;

        public bool SetSensorManualCalibration(byte sensorId, byte stage, byte[] data) => WriteBlock(Cmd.CalibrationSet, new[] { sensorId, stage }, data, data.Length);

        public bool GetSensorStatus(byte sensorId, out byte liftedStatus, out byte glassFlag)
        {
            byte[] r = Query(Cmd.SensorStatus, 2, sensorId);
            liftedStatus = r?[0] ?? 0;
            glassFlag = r?[1] ?? 0;
            return r != null;
        }

        #endregion

        #region Key travel

        public bool GetKeyFunction_MA(byte[] keyIds, ref byte[] functionIds)
        {
            byte[] functions = functionIds;
            return QueryKeys(Cmd.FunctionList, keyIds, 2, (i, r, o) => functions[i] = r[o]);
        }

        public bool SetKeyNoramlTrigger(byte[] keyIds) => SendKeys(Cmd.NormalTrigger, keyIds, 1, null);

        public bool GetGlobalTriggerTravel(ref byte travel) => QueryByte(Cmd.GlobalGet, ref travel);

        public bool GetGlobalTriggerTravel(ref ushort travel)
        {
            byte[] r = Query(Cmd.GlobalGetV2, 2);
            if (r != null)
                travel = U16(r, 0);
            return r != null;
        }

        public bool SetGlobalTriggerTravel(byte travel) => Send(Cmd.GlobalSet, travel);

        public bool SetGlobalTriggerTravel(ushort travel) => Send(Cmd.GlobalSetV2, (byte)(travel >> 8), (byte)travel);

        public bool GetSingleTrigger(byte[] keyIds, ref byte[] travels)
        {
            byte[] t = travels;
            return QueryKeys(Cmd.SingleGet, keyIds, 2, (i, r, o) => t[i] = r[o]);
        }

        public bool GetSingleTrigger(byte[] keyIds, ref ushort[] travels)
        {
            ushort[] t = travels;
            return QueryKeys(Cmd.SingleGetV2, keyIds, 4, (i, r, o) => t[i] = U16(r, o + 1));
        }

        public bool SetSingleTrigger(byte[] keyIds, byte travel) => SendKeys(Cmd.SingleSet, keyIds, 2, (i, b, o) => b[o] = travel);

        public bool SetSingleTrigger(byte[] keyIds, byte[] travels) => SendKeys(Cmd.SingleSet, keyIds, 2, (i, b, o) => b[o] = travels[i]);

        public bool SetSingleTrigger(byte[] keyIds, ushort travel) => SendKeys(Cmd.SingleSetV2, keyIds, 4, (i, b, o) => Put16(b, o + 1, travel));

        public bool SetSingleTrigger(byte[] keyIds, ushort[] travels) => SendKeys(Cmd.SingleSetV2, keyIds, 4, (i, b, o) => Put16(b, o + 1, travels[i]));

        /// <summary>
        /// Each value is packed as init | press &lt;&lt; 8 | release &lt;&lt; 16.
        /// </summary>
        public bool GetRTTrigger(byte[] keyIds, ref int[] travels)
        {
            int[] t = travels;
            return QueryKeys(Cmd.RtGet, keyIds, 4, (i, r, o) => t[i] = r[o] | r[o + 1] << 8 | r[o + 2] << 16);
        }

        /// <summary>
        /// travels gets init, press and release of each key in turn.
        /// </summary>
        public bool GetRTTrigger(byte[] keyIds, ref ushort[] travels)
        {
            ushort[] t = travels;
            return QueryKeys(Cmd.RtGetV2, keyIds, 8, (i, r, o) =>
            {
                t[i * 3] = U16(r, o + 1);
                t[i * 3 + 1] = U16(r, o + 3);
                t[i * 3 + 2] = U16(r, o + 5);
            });
        }

        private static void PutRt(byte[] b, int o, int travel)
        {
            b[o] = (byte)travel;
            b[o + 1] = (byte)(travel >> 8);
            b[o + 2] = (byte)(travel >> 16);
        }

        public bool SetRTTrigger(byte[] keyIds, int travel) => SendKeys(Cmd.RtSet, keyIds, 4, (i, b, o) => PutRt(b, o, travel));

        public bool SetRTTrigger(byte[] keyIds, int[] travels) => SendKeys(Cmd.RtSet, keyIds, 4, (i, b, o) => PutRt(b, o, travels[i]));

        /// <summary>
        /// travel holds init, press and release, applied to every key.
        /// </summary>
        public bool SetRTTrigger(byte[] keyIds, ushort[] travel) => SendKeys(Cmd.RtSetV2, keyIds, 8, (i, b, o) =>
        {
            Put16(b, o + 1, travel[0]);
            Put16(b, o + 3, travel[1]);
            Put16(b, o + 5, travel[2]);
        });

        public bool GetMTFunction(byte keyId, ref byte key1, ref byte key2, ref short delay)
        {
            byte[] r = Query(Cmd.MtGet, 4, keyId);
            if (r != null)
            {
                key1 = r[0];
                key2 = r[1];
                delay = (short)U16(r, 2);
            }
            return r != null;
        }

        public bool GetMTFunctionV2(byte keyId, ref byte key1, ref byte key2, ref short delay)
        {
            byte[] r = Query(Cmd.MtGetV2, 6, keyId);
            bool ok = r != null && r[0] == keyId;
            if (ok)
            {
                key1 = r[1];
                key2 = r[2];
                delay = (short)U16(r, 4);
            }
            return ok;
        }

        public bool SetMTFunction(byte keyId, byte key1, byte key2, short delay)
            => Send(Cmd.MtSet, keyId, key1, key2, (byte)(delay >> 8), (byte)delay);

        public bool SetMTFunctionV2(byte keyId, byte key1, byte key2, short delay)
            => Send(Cmd.MtSetV2, keyId, key1, key2, 0, (byte)(delay >> 8), (byte)delay);

        public bool GetTGLFunction(byte keyId, ref byte key1, ref short delay)
        {
            byte[] r = Query(Cmd.TglGet, 3, keyId);
            if (r != null)
            {
                key1 = r[0];
                delay = (short)U16(r, 1);
            }
            return r != null;
        }

        public bool GetTGLFunctionV2(byte keyId, ref byte key1, ref short delay)
        {
            byte[] r = Query(Cmd.TglGetV2, 4, keyId);
            bool ok = r != null && r[0] == keyId;
            if (ok)
            {
                key1 = r[1];
                delay = (short)U16(r, 2);
            }
            return ok;
        }

        public bool SetTGLFunction(byte keyId, byte key1, short delay) => Send(Cmd.TglSet, keyId, key1, (byte)(delay >> 8), (byte)delay);

        public bool SetTGLFunctionV2(byte keyId, byte key1, short delay) => Send(Cmd.TglSetV2, keyId, key1, (byte)(delay >> 8), (byte)delay);

        public bool GetDKSFunction(byte keyId, ref byte key1, ref byte key2, ref byte key3, ref byte key4,
                                   ref byte condition1, ref byte condition2, ref byte condition3, ref byte condition4)
        {
            byte[] r = Query(Cmd.DksGet, 8, keyId);
            if (r != null)
            {
                key1 = r[0];
                key2 = r[1];
                key3 = r[2];
                key4 = r[3];
                condition1 = r[4];
                condition2 = r[5];
                condition3 = r[6];
                condition4 = r[7];
            }
            return r != null;
        }

        public bool SetDKSFunction(byte keyId, byte key1, byte key2, byte key3, byte key4,
                                   byte condition1, byte condition2, byte condition3, byte condition4)
            => Send(Cmd.DksSet, keyId, key1, key2, key3, key4, condition1, condition2, condition3, condition4);

        public bool GetSTFunction(byte keyId, ref byte mode) => QueryByte(Cmd.StGet, ref mode, keyId);

        public bool SetSTFunction(byte keyId, byte mode) => Send(Cmd.StSet, keyId, mode);

        #endregion
    }
}
