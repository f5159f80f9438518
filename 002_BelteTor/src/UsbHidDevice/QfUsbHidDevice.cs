/*
 * Talks to a HID device through two handles: requests go out as feature reports on the write
 * handle, and replies are read as input reports from the read handle. Nearly every operation
 * builds a 17-byte report and passes it to CmdProcess. In that report, byte 0 is 0x08, byte 1 is
 * the command, bytes 3-4 are a big-endian device address, byte 5 is a length, data starts at byte
 * 6, and the last byte is a checksum. CmdProcess retries, reopens the handles when a send or read
 * fails, and passes unsolicited notifications to the listener set by InitHidUsbController. Most
 * settings live as small blocks in device memory, read and written through GetBuffer and
 * SetBuffer. Each block ends with a checksum byte that makes its bytes add up to 0x55 modulo 256.
 */
namespace UsbHidDevice
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using UsbHidCtrl = HidControl.UsbControl;
    using BelteTor;

    public class QfUsbHidDevice : UsbHidDeviceBase
    {
        /// <summary>
        /// Byte length of every request and reply report: one 0x08 byte, the command and address
        /// bytes, up to 10 data bytes starting at index 6, and a trailing checksum at index 16.
        /// </summary>
        public static readonly uint REPORT_SIZE = 17;
        /// <summary>
        /// Win32 handle values; -1 marks a closed handle, and IsHandleValid also rejects 0.
        /// </summary>
        public int HandleWrite;
        public int HandleRead;
        /// <summary>
        /// Kept so ReOpen can recreate both handles after a failed exchange.
        /// </summary>
        public string DevicePathWrite;
        public string DevicePathRead;
        /// <summary>
        /// Receives unsolicited notification reports from CmdProcess, and the last report of a
        /// failed CheckActive; may be null, and every call site checks for that.
        /// </summary>
        private Action<byte[]> _noticeAction;

        public static int USAGE => 2;
        public static int USAGE_PAGE_WRITE => 65284;
        public static int USAGE_PAGE_READ => 65282;

        /// <summary>
        /// Report id of the input reports (replies and notifications) on the read interface.
        /// </summary>
        protected virtual byte InputReportId => 0x09;

        /// <summary>
        /// Replaces any previously registered listener; call before issuing commands if
        /// notifications must not be dropped.
        /// </summary>
        public void InitHidUsbController(Action<byte[]> action)
        {
            _noticeAction = action;
        }
        
        /// <summary>
        /// Maps a button index to the device slot used to place that button's data. Indexes 4 and 5
        /// are swapped (4 maps to slot 5, 5 maps to slot 4). Valid indexes are 0-7; a larger index
        /// throws IndexOutOfRangeException.
        /// </summary>
        byte[] buttonId = { 0x00, 1, 2, 3, 5, 4, 6, 7 };
        /// <summary>
        /// Values written into byte 1 of a request; the device echoes this byte in byte 1 of its
        /// reply.
        /// </summary>
        private enum CommandType : byte
        {
            None = 0x00,
            GetCidMid = 0x01,
            SetPcDriverStatus = 0x02,
            CheckActive = 0x03,
            GetBattery = 0x04,
            SetCommand = 0x07,
            GetReprotRate = 0x08,
            FactoryReset = 0x09,
            SetDongleVidPid = 0x0b,
            GetMouseConfig = 0x0e,
            GetFirmwareVersion = 0x12,
        }
        /// <summary>
        /// Device memory addresses used with GetBuffer/SetBuffer; SetLed is the start of the 7-byte
        /// LED effect block at 0xa0-0xa6.
        /// </summary>
        private enum CommandAddress : byte
        {
            ReportRate = 0x00,
            SetLed = 0xa0,
            SetLedColor = 0xa7,
            MoveLedOff = 0xb3,
            StopLedOff = 0xad,
        }
        /// <summary>
        /// Takes over already-open handles and paths from the enumeration info and blanks the base
        /// descriptive strings.
        /// </summary>
        public QfUsbHidDevice(QfDeviceInfo qfInfo)
        {
            HandleWrite = qfInfo.HandleWrite;
            HandleRead = qfInfo.HandleRead;
            DevicePathWrite = qfInfo.DevicePathWrite;
            DevicePathRead = qfInfo.DevicePathRead;

            Manufacturer = "";
            ProductName = "";
            FilePath = "";
        }     
        
        /// <summary>
        /// Copies the handle numbers, so both instances refer to the same OS handles; closing or
        /// reopening through one leaves the other holding stale values.
        /// </summary>
        public QfUsbHidDevice(QfUsbHidDevice hidDevice) : base(hidDevice)
        {
            HandleWrite = hidDevice.HandleWrite;
            HandleRead = hidDevice.HandleRead;
            DevicePathWrite = hidDevice.DevicePathWrite;
            DevicePathRead = hidDevice.DevicePathRead;
            _noticeAction = hidDevice._noticeAction;
        }
        private enum CMD_STATUS
        {
            CMD_S_EMPTY = 0,
            CMD_S_BUSY,
            CMD_S_READY,
            CMD_S_ERROR,
            CMD_S_TIMEOUT,
            CMD_S_NOTSUPPORT
        }
        /// <summary>
        /// Sends one feature report and waits for the matching input report. A reply counts only if
        /// byte 0 is InputReportId and byte 1 echoes the command byte that was sent. On success the
        /// reply overwrites report. On failure report is left untouched and false is returned.
        /// </summary>
        public bool CmdProcess(ref byte[] report,uint size,int waitTime)
        {
            byte[] dataWrite = new byte[size];
            // The request is copied, so report is untouched until success; report must hold at
            // least size bytes.
            Buffer.BlockCopy(report, 0, dataWrite, 0, (int)size);
            bool ret = false;
            // Dispatcher.Invoke runs the whole exchange synchronously on the application's UI
            // thread. Calls from several threads are therefore serialized, and the caller blocks
            // until it finishes. This requires System.Windows.Application.Current to exist.
            System.Windows.Application.Current.Dispatcher.Invoke(() => {
                int retry = 0;
                // At most two send attempts; each failed attempt is followed by a 20 ms pause.
                do
                {
                    ret = UsbHidCtrl.HidD_SetFeature(HandleWrite, ref dataWrite[0], size);
                    if (ret)
                    {
                        ret = false;
                        byte[] data = new byte[size];
                        uint byte_rw = 0;
                        // A zero result from ReadFileAsync is treated as a completed read of one
                        // input report into data.
                        if (UsbHidCtrl.ReadFileAsync(HandleRead, data, size, ref byte_rw) == 0)
                        {
                            ret = (data[0] == InputReportId && dataWrite[1] == data[1]);
                            if (ret)
                            {
                                Buffer.BlockCopy(data, 0, dataWrite, 0, (int)size);
                                // Returning from the lambda skips the reset below, so ret stays
                                // true; this is the only path that yields success.
                                return;
                            }
                            // An InputReportId/0x0A input report is an unsolicited notification
                            // that arrived in place of the reply. It is passed to the listener and the request
                            // is resent.
                            if (data[0] == InputReportId && data[1] == 0x0A && _noticeAction != null)
                            {
                                _noticeAction(data);
                            }
                        }
                        else
                        {
                            // A PC-driver-status request whose reply cannot be read is abandoned
                            // at once, without reopening the handles.
                            if (dataWrite[0] == 8 && dataWrite[1] == (byte)CommandType.SetPcDriverStatus) //kb driver pc
                                break;
                            // After a failed read, both handles are recreated; if that succeeds,
                            // ret becomes true, which skips the second reopen below and moves to
                            // the next attempt.
                            ret = ReOpen();
                            if (!ret)
                                break;
                        }
                    }
                    // Reached after a failed SetFeature or a reply that did not match the request;
                    // a failed reopen ends the exchange.
                    if (!ret)
                    {
                        ret = ReOpen();
                        if (!ret)
                            break;
                    }
                    retry++;
                    Thread.Sleep(20);
                } while (retry < 2);
                // Loop finished without a matching reply, so the exchange fails even if the last
                // reopen succeeded.
                ret = false;
            });
            if (ret)
            {
                Buffer.BlockCopy(dataWrite, 0, report, 0, (int)size);
            }
            return ret;
        }

        /// <summary>
        /// Closes then recreates both handles with read/write access, shared read/write, overlapped
        /// I/O. Returns false if either open failed; in that case the failing handle is left as the
        /// invalid value CreateFile returned.
        /// </summary>
        public bool ReOpen()
        {
            CloseDeviceHandle();
            HandleWrite = UsbHidCtrl.CreateFile(DevicePathWrite, UsbHidCtrl.GENERIC_WRITE | UsbHidCtrl.GENERIC_READ,
                    UsbHidCtrl.FILE_SHARE_WRITE | UsbHidCtrl.FILE_SHARE_READ,
                    IntPtr.Zero, UsbHidCtrl.OPEN_EXISTING, UsbHidCtrl.FILE_FLAG_OVERLAPPED, IntPtr.Zero);

            HandleRead = UsbHidCtrl.CreateFile(DevicePathRead, UsbHidCtrl.GENERIC_WRITE | UsbHidCtrl.GENERIC_READ,
                UsbHidCtrl.FILE_SHARE_WRITE | UsbHidCtrl.FILE_SHARE_READ,
                IntPtr.Zero, UsbHidCtrl.OPEN_EXISTING, UsbHidCtrl.FILE_FLAG_OVERLAPPED, IntPtr.Zero);
            return IsHandleValid;
        }

        public override void CloseDeviceHandle()
        {
            // Resetting each handle to -1 after closing makes repeated calls harmless and lets
            // IsHandleValid report the closed state.
            if (HandleWrite != -1)
            {
                UsbHidCtrl.CloseHandle(HandleWrite);
                HandleWrite = -1;
            }
            if (HandleRead != -1)
            {
                UsbHidCtrl.CloseHandle(HandleRead);
                HandleRead = -1;
            }
        }

        public bool IsHandleValid => (HandleWrite != -1 && HandleWrite != 0) && (HandleRead != -1 && HandleRead != 0);

        /// <summary>
        /// Adds every byte except the last modulo 256, then returns (0x55 - sum) modulo 256. Both
        /// branches give that same low byte, so a buffer whose last byte is this value sums to
        /// 0x55. Example: CheckActive's report has 0x08 + 0x03 = 0x0B, giving 0x55 - 0x0B = 0x4A.
        /// Example: the two-byte setting [3, ?] gets 0x52.
        /// </summary>
        public static byte CheckSum(byte[] buffer)
        {
            byte ret = 0;
            for (int i = 0; i < buffer.Length - 1; i++)
            {
                ret += buffer[i];
            }

            if (ret < 0x37)
                ret = (byte)(0x55 - ret);
            else
                ret = (byte)(0x155 - ret);
            return ret;
        }

        /// <summary>
        /// Same rule over the range buffer[offset .. offset+len-2], with the sum kept in a byte.
        /// Example: [0x90, 0x90, 0x01] sums to 0x121, which wraps to 0x21; 0x55 - 0x21 = 0x34, and
        /// 0x90 + 0x90 + 0x01 + 0x34 = 0x155.
        /// </summary>
        public static byte CheckSum(byte[] buffer, int offset, int len)
        {
            byte ret = 0;
            for (int i = 0; i < len - 1; i++)
            {
                ret += buffer[offset + i];
            }
            ret = (byte)(0x55 - (ret & 0xff));
            return ret;
        }

        /// <summary>
        /// Asks the device whether it is responsive. Success requires a matched reply whose byte 6
        /// is 1. The loop makes retry + 1 attempts (two by default), and each attempt may itself be
        /// sent twice by CmdProcess.
        /// </summary>
        public bool CheckActive(int retry = 1)
        {
            byte[] buffer;
            bool ret;
            int i = 0;
            do
            {
                buffer = new byte[REPORT_SIZE];
                buffer[0] = 0x08;
                buffer[1] = (byte)CommandType.CheckActive;
                buffer[REPORT_SIZE - 1] = CheckSum(buffer);
                // A fresh report is built each pass because CmdProcess overwrites the buffer with
                // the reply on success.
                ret = CmdProcess(ref buffer, REPORT_SIZE, 0);
                if (ret)
                    ret = (buffer[6] == 0x01);
                if (ret)
                    break;
                i++;
            } while (i <= retry);
            // On failure the listener receives the last buffer. That is either the unanswered
            // request, or a reply whose byte 6 was not 1.
            if (!ret && _noticeAction != null)
            {
                _noticeAction(buffer);
            }
            return ret;
        }

        public bool GetDeviceInfo(ref byte cid, ref byte mid, ref byte type)
        {
            byte[] buf = new byte[REPORT_SIZE];
            buf[0] = 0x08;
            buf[1] = (byte)CommandType.GetCidMid;
            // Byte 5 is the requested reply length; the identifiers come back in reply bytes 10,
            // 11 and 12.
            buf[5] = 0x08;
            buf[REPORT_SIZE - 1] = CheckSum(buf);
            bool ret = CmdProcess(ref buf, REPORT_SIZE, 0);
            if (ret)
            {
                
                cid = buf[10];
                mid = buf[11];
                type = buf[12];
            }
            return ret;
        }


        /// <summary>
        /// Checks activity first, then copies reply bytes 6 and 7 into ver, which must have room
        /// for two bytes.
        /// </summary>
        public bool GetFirmwareVer(ref byte[] ver)
        {
            bool ret = CheckActive();
            if (ret)
            {
                if (ret)
                {
                    byte[] buf = new byte[REPORT_SIZE];
                    buf[0] = 0x08;
                    buf[1] = (byte)CommandType.GetFirmwareVersion;
                    buf[REPORT_SIZE - 1] = CheckSum(buf);
                    ret = CmdProcess(ref buf, REPORT_SIZE, 0);
                    if (ret)
                    {
                        ver[0] = buf[6];
                        ver[1] = buf[7];
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns true without sending anything; isOn and check are not used.
        /// </summary>
        public bool SetPcDriverState(bool isOn,bool check = true)
        {
            return true;
        }

        /// <summary>
        /// Takes no device round trip: splits Ver into its high and low bytes, e.g. 0x0102 becomes
        /// [0x01, 0x02].
        /// </summary>
        public bool GetDongleFirmwareVer(ref byte[] ver)
        {
            ver[0] = (byte)((Ver >> 8) & 0xFF);
            ver[1] = (byte)(Ver & 0xFF);
            return true;
        }
        /// <summary>
        /// Reads device memory from startAddr to endAddr inclusive, at most 10 bytes per report.
        /// Command 0x08 carries the chunk address in bytes 3-4 and the chunk length in byte 5; the
        /// reply data starts at byte 6. If startAddr &gt; endAddr, buffer is null and the result is
        /// false. If a chunk fails, the result is false and buffer is only partly filled.
        /// </summary>
        public bool GetBuffer(int startAddr, int endAddr, out byte[] buffer)
        {
            bool ret = false;
            if (startAddr <= endAddr)
            {
                var count = endAddr - startAddr + 1;
                buffer = new byte[count];
                int address = startAddr; int waitCount = 0;
                while (true)
                {
                    byte[] buf = new byte[REPORT_SIZE];
                    buf[0] = 0x08;
                    buf[1] = 0x08;
                    buf[3] = (byte)((address >> 8) & 0xFF);
                    buf[4] = (byte)(address & 0xFF);
                    // Example: range 0-24 is 25 bytes. It reads 10 bytes at 0, 10 at 10, then 24 -
                    // 20 + 1 = 5 at 20; address then becomes 30 and the loop stops.
                    int read_count = (endAddr - address + 1 > 10 ? 10 : endAddr - address + 1);
                    buf[5] = (byte)read_count;
                    buf[REPORT_SIZE - 1] = CheckSum(buf);
                    ret = CmdProcess(ref buf, REPORT_SIZE, 0);
                    if (!ret)
                        break;
                    Buffer.BlockCopy(buf, 6, buffer, address - startAddr, read_count);
                    address += 10;
                    if (address >= endAddr)
                        break;
                    waitCount++;
                    // Pauses 10 ms after every tenth chunk to pace long reads.
                    if (waitCount % 10 == 0)
                    {
                        ToolLibrary.TimerEx.Delay(10);
                    }
                }
            }
            else
            {
                buffer = null;
            }
            return ret;
        }
        /// <summary>
        /// Writes buffer to device memory from startAddr in chunks of at most 10 bytes using
        /// command 0x07, and stops at the first failed chunk. Example: a 31-byte block goes out as
        /// 10, 10, 10 and 1 bytes. With delay 0, it pauses 20 ms after every tenth chunk; otherwise
        /// it waits delay ms after every chunk except the last.
        /// </summary>
        public bool SetBuffer(int startAddr, byte[] buffer,int delay = 0)
        {
            int count = buffer.Length; bool ret;
            int address = startAddr; int waitCount = 0;
            while (true)
            {
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = 0x07;
                buf[3] = (byte)((address >> 8) & 0xFF);
                buf[4] = (byte)(address & 0xFF);
                int send_count = count - (address - startAddr) > 10 ? 10 : count - (address - startAddr);
                buf[5] = (byte)send_count;
                Buffer.BlockCopy(buffer, address - startAddr, buf, 6, send_count);
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
                if (!ret)
                    break;
                address += 10;
                if ((address - startAddr) >= count)
                    break;
                waitCount++;
                if (delay == 0)
                {
                    if (waitCount % 10 == 0)
                    {
                        ToolLibrary.TimerEx.Delay(20);
                    }
                }
                else
                {
                    ToolLibrary.TimerEx.Delay(delay);
                }
            }
            return ret;
        }
        /// <summary>
        /// Same chunked write, but the source starts at buffer[offset] and only count bytes are
        /// sent; it always pauses 10 ms after every tenth chunk.
        /// </summary>
        public bool SetBuffer(int startAddr, byte[] buffer, int offset, int count)
        {
            int address = startAddr; bool ret; int waitCount = 0;
            while (true)
            {
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = 0x07;
                buf[3] = (byte)((address >> 8) & 0xFF);
                buf[4] = (byte)(address & 0xFF);
                int send_count = count - (address - startAddr) > 10 ? 10 : count - (address - startAddr);
                buf[5] = (byte)send_count;
                Buffer.BlockCopy(buffer, address - startAddr + offset, buf, 6, send_count);
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
                if (!ret)
                    break;
                address += 10;
                if ((address - startAddr) >= count)
                    break;
                waitCount++;
                if (waitCount % 10 == 0)
                {
                    ToolLibrary.TimerEx.Delay(10);
                }
            }
            return ret;
        }
        public bool SetDeviceReset()
        {
            // Factory reset is only sent if the device first answers CheckActive.
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = (byte)CommandType.FactoryReset;
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
            }
            return ret;
        }

        /// <summary>
        /// Writes the rate and its complement (0x55 - rate) to address 0 in a single report;
        /// profileId and usb_speed are not sent. Example: rate 1 gives bytes 0x01, 0x54.
        /// </summary>
        public bool SetDevicePollingRate(byte profileId, byte usb_speed, byte rate)
        {
            bool ret = CheckActive(1);
            if (ret)
            {
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = 0x07;
                buf[5] = 0x02;
                buf[6] = rate;
                buf[7] = (byte)(0x55 - rate);
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
            }
            return ret;
        }
        /// <summary>
        /// Returns 0 without contacting the device.
        /// </summary>
        public uint GetKeyIdList(ref byte[] buf, int size)
        {
            return 0;
        }
        /// <summary>
        /// Each button owns a 4-byte record at 0x60 + (slot - 1) * 4. Example: id 4 maps to slot 5,
        /// giving address 0x70. The result reflects CheckActive. On a CheckActive failure, data is
        /// a zeroed 4-byte array; otherwise GetBuffer replaces it, which means a null array if the
        /// read itself fails.
        /// </summary>
        public bool GetButtonAssign(byte profileId, int id, out byte[] data)
        {
            data = new byte[4] ;
            bool ret = CheckActive(); 
            if (ret)
            {
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = (byte)0x07;
                int startAddr = 0x60 + (buttonId[id] - 1) * 4;
                buf[3] = (byte)((startAddr >> 8) & 0xFF);
                buf[4] = (byte)(startAddr & 0xFF);
                buf[5] = 0x04;
                GetBuffer(startAddr, startAddr + 3, out data);
            }
            return ret;
        }
        /// <summary>
        /// Writes the first four bytes of data into the button's 4-byte record in one report; data
        /// must hold at least four bytes.
        /// </summary>
        public bool SetButtonAssign(byte profileId, int id, byte[] data)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = (byte)0x07;
                int startAddr = 0x60 + (buttonId[id] - 1) * 4;
                buf[3] = (byte)((startAddr >> 8) & 0xFF);
                buf[4] = (byte)(startAddr & 0xFF);
                buf[5] = 0x04;
                Buffer.BlockCopy(data, 0, buf, 6, 4);
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
            }
            return ret;
        }

        /// <summary>
        /// Each button owns a 32-byte area at 0x100 + (slot - 1) * 0x20. Example: id 2 maps to slot
        /// 2, giving 0x120. Data is sent in 10-byte chunks with no pause, so 25 bytes go out as 10,
        /// 10 and 5, and the loop stops at the first failed chunk.
        /// </summary>
        public bool SetKeyButtonData(byte profileId,int id,byte[] data)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buf = new byte[REPORT_SIZE];
                int count = data.Length;
                buf[0] = 0x08;
                buf[1] = (byte)0x07;
                int offset = 0;
                do
                {
                    buf = new byte[REPORT_SIZE];
                    buf[0] = 0x08;
                    buf[1] = (byte)0x07;
                    int startAddr = 0x100 + (buttonId[id] - 1) * 0x20 + offset;
                    buf[3] = (byte)((startAddr >> 8) & 0xFF);
                    buf[4] = (byte)(startAddr & 0xFF);
                    int send_count = count - offset > 10 ? 10 : count - offset;
                    buf[5] = (byte)send_count;
                    Buffer.BlockCopy(data, offset, buf, 6, send_count);
                    buf[REPORT_SIZE - 1] = CheckSum(buf);
                    ret = CmdProcess(ref buf, REPORT_SIZE, 0);
                    if (!ret)
                        break;
                    offset += 10;
                } while (offset < count);
            }
            return ret;
        }

        /// <summary>
        /// Reads the 7-byte LED block at 0xa0-0xa6. Byte 0 is the effect code, bytes 1-3 a colour,
        /// byte 4 speed, byte 5 brightness; byte 6 is the checksum written by SetLedEffect.
        /// colorList is cleared and refilled only for codes 2 and 3. An unknown code leaves efxId
        /// unchanged. profileId, ledId and flag are not used.
        /// </summary>
        public bool GetLedEffect(byte profileId, byte ledId, ref byte efxId, ref byte brightness, ref byte flag, ref byte speed, ref List<byte> colorList)
        {
            if (GetBuffer((int)CommandAddress.SetLed, 0xa6, out byte[] buffer))
            {
                colorList.Clear();
                switch (buffer[0])
                {
                    case 0x00:
                        efxId = (byte)LedEffectIndex.Off;
                        break;
                    case 0x01:
                        efxId = (byte)LedEffectIndex.Static;
                        break;
                    case 0x02:
                        efxId = (byte)LedEffectIndex.Breathing;
                        colorList = new List<byte> {buffer[1], buffer[2], buffer[3]};
                        break;
                    case 0x03:
                        efxId = (byte)LedEffectIndex.Neon;
                        colorList = new List<byte> { buffer[1], buffer[2], buffer[3] };
                        break;
                    case 0x04:
                        efxId = (byte)LedEffectIndex.RunnningLight;
                        break;
                    case 0x05:
                        efxId = (byte)LedEffectIndex.Wave;
                        break;
                    case 0x06:
                        efxId = (byte)LedEffectIndex.Heartbeat;
                        break;
                }
                speed = buffer[4];
                brightness = buffer[5];
                return true;
            }

            return false;
        }
        /// <summary>
        /// Builds the full 7-byte LED block and writes it in one SetBuffer call. The colour is
        /// taken from colorList (which then needs at least three entries) only for Static and
        /// Breathing when the list is not empty. In every other case, the colour bytes currently
        /// stored on the device are read back and kept.
        /// </summary>
        public bool SetLedEffect(byte profileId, byte ledId, byte efxId, byte brightness, byte flag, byte speed, List<byte> colorList)
        {
            byte[] buffer = new byte[7];
            bool useColor = false;
            switch ((LedEffectIndex)efxId)
            {
                case LedEffectIndex.Off:
                    buffer[0] = 0x00;
                    break;
                case LedEffectIndex.Static:
                    buffer[0] = 0x01;
                    if (colorList.Count > 0)
                    {
                        buffer[1] = colorList[0];
                        buffer[2] = colorList[1];
                        buffer[3] = colorList[2];
                        useColor = true;
                    }
                    break;
                case LedEffectIndex.Breathing:
                    buffer[0] = 0x02;
                    if (colorList.Count > 0)
                    {
                        buffer[1] = colorList[0];
                        buffer[2] = colorList[1];
                        buffer[3] = colorList[2];
                        useColor = true;
                    }
                    break;
                case LedEffectIndex.Neon:
                    buffer[0] = 0x03;
                    break;
                case LedEffectIndex.Wave:
                    buffer[0] = 0x05;
                    break;
                case LedEffectIndex.RunnningLight:
                    buffer[0] = 0x04;
                    break;
                case LedEffectIndex.Heartbeat:
                    buffer[0] = 0x06;
                    break;
            }
            buffer[4] = speed;
            buffer[5] = brightness;
            if (!useColor)
            {
                GetBuffer((int)CommandAddress.SetLed, 0xa6, out byte[] buf);
                buffer[1] = buf[1];
                buffer[2] = buf[2];
                buffer[3] = buf[3];
            }
            // The checksum covers bytes 0-5, so the stored block sums to 0x55 modulo 256.
            buffer[6] = CheckSum(buffer);
            return SetBuffer((int)CommandAddress.SetLed, buffer);
        }

        public bool GetLedBrigtness(byte profileId, byte ledId, ref byte level)
        {
            return false;
        }
        public bool SetLedBrigtness(byte profileId, byte ledId, byte level)
        {
            return false;
        }

        /// <summary>
        /// The DPI indicator uses four 2-byte settings, each a value plus its checksum: enable at
        /// 82, mode at 76, brightness at 78, speed at 80. efxId 0 only clears the enable flag.
        /// efxId 1 enables the indicator, sets mode 1, then writes brightness. efxId 2 enables it,
        /// sets mode 2, then writes speed. Any other efxId writes nothing and returns the
        /// CheckActive result. Writes stop at the first failure.
        /// </summary>
        public bool SetDpiLedEffect(byte profileId, byte efxId,  byte brightness, byte speed,bool check = true)
        {
            // check = false skips the activity probe, for callers that have just done one.
            bool ret = check? CheckActive() : true;
            if (ret)
            {
                byte[] buffer = new byte[2];
                if (efxId == 0x00)
                {
                    buffer[0] = 0x00;
                    buffer[1] = CheckSum(buffer);
                    ret = SetBuffer(82, buffer);
                }
                else if (efxId == 0x01)
                {
                    buffer[0] = 0x01;
                    buffer[1] = CheckSum(buffer);
                    ret = SetBuffer(82, buffer);
                    if (ret)
                    {
                        buffer[0] = 0x01;
                        buffer[1] = CheckSum(buffer);
                        ret = SetBuffer(76, buffer);
                    }
                    if (ret)
                    {
                        buffer[0] = brightness;
                        buffer[1] = CheckSum(buffer);
                        ret = SetBuffer(78, buffer);
                    }
                }
                else if (efxId == 0x02)
                {
                    buffer[0] = 0x01;
                    buffer[1] = CheckSum(buffer);
                    ret = SetBuffer(82, buffer);
                    if (ret)
                    {
                        buffer[0] = 0x02;
                        buffer[1] = CheckSum(buffer);
                        ret = SetBuffer(76, buffer);
                    }
                    if (ret)
                    {
                        buffer[0] = speed;
                        buffer[1] = CheckSum(buffer);
                        ret = SetBuffer(80, buffer);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Same enable and mode writes as the overload above, without touching brightness or speed.
        /// </summary>
        public bool SetDpiLedEffect(byte profileId, byte efxId, bool check = true)
        {
            bool ret = check ? CheckActive() : true;
            if (ret)
            {
                byte[] buffer = new byte[2];
                if (efxId == 0x00)
                {
                    buffer[0] = 0x00;
                    buffer[1] = CheckSum(buffer);
                    ret = SetBuffer(82, buffer);
                }
                else if (efxId == 0x01)
                {
                    buffer[0] = 0x01;
                    buffer[1] = CheckSum(buffer);
                    ret = SetBuffer(82, buffer);
                    if (ret)
                    {
                        buffer[0] = 0x01;
                        buffer[1] = CheckSum(buffer);
                        ret = SetBuffer(76, buffer);
                    }
                }
                else if (efxId == 0x02)
                {
                    buffer[0] = 0x01;
                    buffer[1] = CheckSum(buffer);
                    ret = SetBuffer(82, buffer);
                    if (ret)
                    {
                        buffer[0] = 0x02;
                        buffer[1] = CheckSum(buffer);
                        ret = SetBuffer(76, buffer);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Writes brightness and its checksum to address 78, the same setting SetDpiLedEffect uses
        /// for mode 1.
        /// </summary>
        public bool SetDpiLedBrightness(byte profileId,byte brightness, bool check = true)
        {
            bool ret = check ? CheckActive() : true;
            if (ret)
            {
                byte[] buffer = new byte[2];
                buffer[0] = brightness;
                buffer[1] = CheckSum(buffer);
                ret = SetBuffer(78, buffer);
            }
            return ret;
        }
        /// <summary>
        /// Writes speed and its checksum to address 80, the same setting SetDpiLedEffect uses for
        /// mode 2.
        /// </summary>
        public bool SetDpiLedSpeed(byte profileId, byte speed, bool check = true)
        {
            bool ret = check ? CheckActive() : true;
            if (ret)
            {
                byte[] buffer = new byte[2];
                buffer[0] = speed;
                buffer[1] = CheckSum(buffer);
                ret = SetBuffer(80, buffer);
            }
            return ret;
        }
        /// <summary>
        /// stageList is read as pairs; only the even entries are used, as DPI values, so stageCount
        /// is Count / 2, with at most 7 stages. The method writes three things in order: the stage
        /// count to address 2, the 0-based active stage to address 4, then one 4-byte record per
        /// stage at 0x0c + i * 4. Example: four list entries give two stages, stored at 0x0C and
        /// 0x10.
        /// </summary>
        public bool SetSensorDpiConfig(byte profileId, byte sensorId, byte activeStage, List<int> stageList, Dictionary<int, int> dpiDict)
        {
            int stageCount = stageList.Count / 2;
            if (stageCount > 7)
                return false;
            byte[] buf = new byte[REPORT_SIZE];
            buf[0] = 0x08;
            buf[1] = 0x07;
            buf[4] = 0x02;
            buf[5] = 0x02;
            buf[6] = (byte)stageCount;
            buf[7] = (byte)(0x55 - buf[6]);
            bool ret = CmdProcess(ref buf, REPORT_SIZE, 0);
            if (ret)
            {
                buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = 0x07;
                buf[4] = 0x04;
                buf[5] = 0x02;
                // activeStage is 1-based on this side and 0-based on the device; activeStage 0
                // would wrap to 0xFF.
                buf[6] = (byte)(activeStage - 1);
                buf[7] = (byte)(0x55 - buf[6]);
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
            }
            if (ret)
            {
                for (int i = 0; i < stageCount; i++)
                {
                    int dpiVale = stageList[i * 2];
                    // Looks up the device code whose dictionary value equals the DPI. If no entry
                    // matches, FirstOrDefault returns a default pair, so the code becomes 0.
                    int k = dpiDict.FirstOrDefault(item => item.Value == dpiVale).Key;
                    buf = new byte[REPORT_SIZE];
                    buf[0] = 0x08;
                    buf[1] = 0x07;
                    buf[4] = (byte)(0x0c + i * 4);
                    buf[5] = 0x04;
                    // Record layout: low byte of the code twice, then the high byte, then a
                    // checksum over those three. Example: code 0x0190 gives 90 90 01 34.
                    buf[6] = (byte)(k & 0xFF);
                    buf[7] = (byte)(k & 0xFF);
                    buf[8] = (byte)((k >> 8) & 0xFF);
                    buf[9] = CheckSum(buf, 6, 4);
                    buf[REPORT_SIZE - 1] = CheckSum(buf);
                    ret = CmdProcess(ref buf, REPORT_SIZE, 0);
                    if (!ret)
                        break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Writes only the stage count and the 0-based active stage, in the same format as
        /// SetSensorDpiConfig, leaving the stage records alone.
        /// </summary>
        public bool SetDpiActive(byte profileId, byte sensorId, byte activeStage, List<int> stageList)
        {
            int stageCount = stageList.Count / 2;
            if (stageCount > 7)
                return false;
            byte[] buf = new byte[REPORT_SIZE];
            buf[0] = 0x08;
            buf[1] = 0x07;
            buf[4] = 0x02;
            buf[5] = 0x02;
            buf[6] = (byte)stageCount;
            buf[7] = (byte)(0x55 - buf[6]);           
            bool ret = CmdProcess(ref buf, REPORT_SIZE, 0);
            if (ret)
            {
                buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = 0x07;
                buf[4] = 0x04;
                buf[5] = 0x02;
                buf[6] = (byte)(activeStage - 1);
                buf[7] = (byte)(0x55 - buf[6]);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
            }
            return ret;
        }

        /// <summary>
        /// Rewrites one stage record in the same 4-byte layout, at 0x0c + (activeStage - 1) * 4.
        /// Example: stage 3 is at 0x14. An unmatched DPI value writes code 0.
        /// </summary>
        public bool SetStageDpiValue(byte profileId, byte sensorId, byte activeStage, int dpiVale, Dictionary<int, int> dpiDict)
        {
            byte[] buf = new byte[4];
            int k = dpiDict.FirstOrDefault(item => item.Value == dpiVale).Key;
            buf[0] = buf[1] = (byte)(k & 0xFF);
            buf[2] = (byte)((k >> 8) & 0xFF);
            buf[3] = CheckSum(buf, 0, 4);
            int startAddr = 0x0c + (activeStage - 1) * 4;
            return SetBuffer(startAddr, buf);
        }
        /// <summary>
        /// Returns the raw byte at address 4, which holds the 0-based stage written by
        /// SetDpiActive; no CheckActive probe is made first.
        /// </summary>
        public bool GetSensorDpiActive(byte profileId, byte sensorId, ref byte active)
        {
            bool ret = GetBuffer(0x04, 0x05, out byte[] buffer);
            if (ret)
            {
                active = buffer[0];
            }
            return ret;
        }
        /// <summary>
        /// Returns false without contacting the device.
        /// </summary>
        public bool GetSensorDpiConfig(byte profileId, byte sensorId, ref byte activeStage, ref List<int> stageList)
        {
            return false;
        }

        /// <summary>
        /// Reads the 2-byte setting at address 10 and returns its value byte; the checksum byte is
        /// ignored.
        /// </summary>
        public bool GetSensorLiftedSetting(byte profileId, byte sensorId, ref byte distance)
        {
            bool ret = CheckActive();
            if(ret)
            {
                ret = GetBuffer(10, 11, out byte[] buffer);
                if(ret)
                {
                    distance = buffer[0];
                }
            }
            return ret;
        }

        /// <summary>
        /// Stores distance with its checksum at address 10. Example: 3 is stored as 0x03, 0x52.
        /// </summary>
        public bool SetSensorLiftedSetting(byte profileId, byte sensorId, byte distance)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buffer = new byte[2];
                buffer[0] = distance;
                buffer[1] = CheckSum(buffer);
                ret = SetBuffer(10, buffer);
            }
            return ret;
        }

        /// <summary>
        /// The following sensor switches each store one value byte plus checksum: ripple control at
        /// 177, angle snapping at 175, motion sync at 171, and sensor mode at 185, where low-power
        /// mode is written as 0.
        /// </summary>
        public bool SetSensorRippleControl(byte profileId, byte sensorId, bool on)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buffer = new byte[2];
                buffer[0] = (byte)(on ? 1 : 0);
                buffer[1] = CheckSum(buffer);
                ret = SetBuffer(177, buffer);
            }
            return ret;
        }

        public bool SetSensorAngleSnapping(byte profileId, byte sensorId, bool on)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buffer = new byte[2];
                buffer[0] = (byte)(on ? 1 : 0);
                buffer[1] = CheckSum(buffer);
                ret = SetBuffer(175, buffer);
            }
            return ret;
        }
        public bool SetSensorMotionSync(byte profileId, byte sensorId, bool on)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buffer = new byte[2];
                buffer[0] = (byte)(on ? 1 : 0);
                buffer[1] = CheckSum(buffer);
                ret = SetBuffer(171, buffer);
            }
            return ret;
        }

        public bool SetSensorMode(byte profileId, byte sensorId, bool isLpMode)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buffer = new byte[2];
                buffer[0] = (byte)(isLpMode? 0 : 1);
                buffer[1] = CheckSum(buffer);
                ret = SetBuffer(185, buffer);
            }
            return ret;
        }
        /// <summary>
        /// Reads the value byte of the 2-byte setting at address 169, the same setting
        /// SetKeyResponseTime writes.
        /// </summary>
        public bool GetKeyResponseTime(byte profileId, ref byte time)
        {
            bool ret = CheckActive();
            if(ret)
            {
                ret = GetBuffer(169, 170, out byte[] buffer);
                if (ret)
                {
                    time = buffer[0];
                }
            }
            return ret;
        }

        public bool SetKeyResponseTime(byte profileId, byte time)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buffer = new byte[2];
                buffer[0] = time;
                buffer[1] = CheckSum(buffer);
                ret = SetBuffer(169, buffer);
            }
            return ret;
        }
        /// <summary>
        /// Command 0x0e returns the device's 0-based active profile in byte 6; it is returned
        /// 1-based.
        /// </summary>
        public override bool GetProfileActive(ref byte profileId)
        {
            bool ret = CheckActive();
            if (ret)
            {
                

                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = 0x0e;
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
                if(ret)
                {
                    profileId = (byte)(buf[6] + 1);
                }
            }
            return ret;
        }
        public override bool SetProfileActive(byte profileId)
        {
            bool ret = CheckActive();
            if (ret)
            {
                // Profile 0 is treated as 1, and the device receives the 0-based index. Example:
                // profile 3 is sent as 2.
                profileId = (byte)(profileId > 1 ? profileId : 1);
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = 0x0f;
                buf[5] = 0x01;
                buf[6] = (byte)(profileId - 1);
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
            }
            return ret;
        }
        
        /// <summary>
        /// Returns true without contacting the device; SetProfileDelete relies on this.
        /// </summary>
        public bool SetProfileReset(byte profileId)
        {
            return true;
        }

        public override bool SetProfileDelete(byte profileId)
        {
            return SetProfileReset(profileId);
        }
        
        /// <summary>
        /// Returns 0 without contacting the device.
        /// </summary>
        public uint GetMacroIdList(ref byte[] buf,int size)
        {
            return 0;
        }
        /// <summary>
        /// A macro name block is 31 bytes: a length byte, then the name, padded with 0xff. It is
        /// stored at 0x300 + (slot - 1) * 384. Example: key 4 maps to slot 5, giving 0x900. A size
        /// over 30 makes the copy throw.
        /// </summary>
        public override bool SetMacroName(byte keyId, byte[] buf, byte size)
        {
            byte[] nameBuf = new byte[31];
            for (int j = 0; j < 31; j++)
                nameBuf[j] = 0xff;
            nameBuf[0] = size;
            Buffer.BlockCopy(buf, 0, nameBuf, 1, size);
            int addr = 0x300 + (buttonId[keyId] - 1)*384;
            return SetBuffer(addr, nameBuf);
        }

        public override bool SetMacroName(byte keyId, string name)
        {
            // Encoding.ASCII turns characters outside ASCII into '?'; a name longer than 30 bytes
            // makes the copy throw.
            byte[] nameBuf = Encoding.ASCII.GetBytes(name);
            byte[] buf = new byte[31];
            for (int j = 0; j < 31; j++)
                buf[j] = 0xff;
            buf[0] = (byte)nameBuf.Length;
            Buffer.BlockCopy(nameBuf, 0, buf, 1, nameBuf.Length);
            int addr = 0x300 + (buttonId[keyId] - 1) * 384;
            return SetBuffer(addr, buf);
        }

        /// <summary>
        /// Writes at the same per-key base address that SetMacroName uses for the name block.
        /// </summary>
        public bool WriteMacroData(byte keyId, byte[] buf)
        {
            int addr = 0x300 + (buttonId[keyId]-1) * 384 ;
            return SetBuffer( addr, buf);
        }
        /// <summary>
        /// CreatMacro and DeleteMacro return true without contacting the device; ReadMacroData
        /// returns null.
        /// </summary>
        public override bool CreatMacro(byte macroId, ref byte[] name, byte nameLen, ref byte[] buf, uint size)
        {
            return true;
        }
        public override bool DeleteMacro(byte macro_id)
        {
            return true;
        }

        public override byte[] ReadMacroData(byte macroId, ref uint size)
        {
            return null;
        }


        /// <summary>
        /// Reply byte 6 becomes currlevel and byte 7 becomes status; maxLevel and critialLevel are
        /// left unchanged.
        /// </summary>
        public bool GetBatStatus(ref byte status, ref byte currlevel, ref byte maxLevel, ref byte critialLevel)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = (byte)(CommandType.GetBattery);
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
                if (ret)
                {
                    currlevel = buf[6];
                    status = buf[7];
                }
            }
            return ret;
        }

        /// <summary>
        /// An enable flag at address 181 and a count at 183 describe the sleep timer. A zero flag
        /// means disabled and yields 0; otherwise the result is the count times 10, e.g. count 6
        /// gives 60.
        /// </summary>
        public bool GetBatteryTimeToSleep(byte profileId, ref int time2sleep)
        {
            bool ret = CheckActive();
            if (ret)
            {
                ret = GetBuffer(181, 182, out var buffer);
                if (ret)
                {
                    if (buffer[0] == 0)
                    {
                        time2sleep = 0;
                    }
                    else
                    {
                        ret = GetBuffer(183, 184, out buffer);
                        if (ret)
                        {
                            time2sleep = buffer[0] * 10;
                        }
                    }
                }
            }
            return ret;
        }

        public bool SetBatteryTimeToSleep(byte profileId, int time2sleep)
        {
            bool ret = CheckActive();
            if (ret)
            {
                // Division truncates and the byte cast wraps. Example: 65 is stored as 6, which
                // reads back as 60; values of 2560 and above wrap.
                byte bt2slpCnt = (byte)(time2sleep / 10);
                byte[] buffer = new byte[2];
                // Disabling writes only the flag pair [0, 0x55] and leaves the stored count as it
                // was.
                if (time2sleep == 0)
                {
                    buffer[1] = CheckSum(buffer);
                    ret = SetBuffer(181, buffer);
                }
                else
                {
                    buffer[0] = 1;
                    buffer[1] = CheckSum(buffer);
                    ret = SetBuffer(181, buffer);

                    if (ret)
                    {
                        buffer[0] = bt2slpCnt;
                        buffer[1] = CheckSum(buffer);
                        ret = SetBuffer(183, buffer);
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Returns the raw stored byte, which is the count written by SetLedTimeToSleep, i.e. six
        /// times the value passed there.
        /// </summary>
        public bool GetLedTimeToSleep(byte profileId, ref byte time2sleep)
        {
            bool ret = CheckActive();
            if (ret)
            {
                ret = GetBuffer(173, 174, out var buffer);
                if(ret)
                {
                    time2sleep = buffer[0];
                }
            }
            return ret;
        }
        public bool SetLedTimeToSleep(byte profileId, int time2sleep)
        {
            bool ret = CheckActive();
            if (ret)
            {
                // Scaled by 6 and truncated to a byte. Example: 5 becomes 30; inputs above 42 wrap
                // (43 gives 2).
                byte ledslpCnt = (byte)(time2sleep * 6);
                byte[] buffer = new byte[2];
                buffer[0] = ledslpCnt;
                buffer[1] = CheckSum(buffer);
                ret = SetBuffer(173, buffer);
            }
            return ret;
        }

        /// <summary>
        /// Besides the matched echo, the reply must have byte 2 equal to 0. The mode counts as on
        /// when byte 6 is 1.
        /// </summary>
        public bool GetLongDistanceMode(byte profileId, ref bool isOn)
        {
            bool ret = CheckActive();
            if(ret)
            {
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = 0x17; //23
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
                if(ret)
                {
                    ret = (buf[2] == 0x00);
                }
                if(ret)
                {
                    isOn = (buf[6] == 0x01);
                }
            }
            return ret;
        }
        /// <summary>
        /// Uses command 0x16, with the on/off flag in byte 6; the matching read command is 0x17.
        /// </summary>
        public bool SetLongDistanceMode(byte profileId, bool isOn)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = 0x16; // 22
                buf[5] = 0x0a;
                buf[6] = (byte)(isOn ? 0x1 : 0x00);
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
            }
            return ret;
        }
    }
}
