using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace UsbHidDevice
{
    /// <summary>
    /// Transport of the Jm family: the Qf protocol (17-byte reports, the same commands and device
    /// memory map, the same write and read interfaces), with these differences:
    ///
    ///   input reports   replies and notifications come as report 0x08 (0x08, 0x0A, ... for a
    ///                   notification), where Qf uses 0x09
    ///   command 0x18    trajectory record count: reply bytes 6..7, high byte first
    ///   memory map      registers Qf doesn't use, each closed by a checksum byte (0x55 minus
    ///                   the sum of the bytes before it), as every Qf register is:
    ///     0x02          stage count (Qf), also sizes the colour read
    ///     0x0C + 4*i    DPI stage i: X code low, Y code low, shared code high, checksum
    ///                   (Qf writes the one code low twice)
    ///     0x2C + 4*i    DPI stage i indicator colour: R, G, B, checksum (8 stages up to 0x4B)
    ///     0xBB          trajectory record on/off, checksum
    ///     0xBD, 0xBF    X, Y sensitivity: value x 10 (0.1 steps, 0.0 to 25.5), checksum
    ///     0xC1          angle calibration on/off, checksum
    ///     0xC3          angle calibration index, checksum
    /// </summary>
    public class JmUsbHidDevice : QfUsbHidDevice
    {
        private const int ADDR_STAGE_COUNT = 0x02;
        private const int ADDR_STAGE_DPI = 0x0C;
        private const int ADDR_STAGE_COLOR = 0x2C;
        private const int ADDR_RECORD = 0xBB;
        private const int ADDR_SENSITIVITY = 0xBD;
        private const int ADDR_ANGLE_ADJUSTMENT = 0xC1;
        private const int ADDR_ANGLE = 0xC3;
        private const byte CMD_GET_RECORD_COUNT = 0x18;

        public JmUsbHidDevice(QfDeviceInfo qfInfo) : base(qfInfo)
        {
        }

        public JmUsbHidDevice(JmUsbHidDevice hidDevice) : base(hidDevice)
        {
        }

        protected override byte InputReportId => 0x08;

        /// <summary>
        /// Writes a one-byte register with its checksum, after the device answers.
        /// </summary>
        private bool SetRegister(int address, byte value)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buffer = new byte[2];
                buffer[0] = value;
                buffer[1] = CheckSum(buffer);
                ret = SetBuffer(address, buffer);
            }
            return ret;
        }

        private bool GetRegister(int address, out byte value)
        {
            value = 0;
            bool ret = CheckActive();
            if (ret)
            {
                ret = GetBuffer(address, address + 1, out byte[] buffer);
                if (ret)
                {
                    value = buffer[0];
                }
            }
            return ret;
        }

        /// <summary>
        /// stageId is zero-based.
        /// </summary>
        public bool SetDPIStageColor(Color color, int stageId)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buffer = { color.R, color.G, color.B, 0 };
                buffer[3] = CheckSum(buffer, 0, 4);
                ret = SetBuffer(ADDR_STAGE_COLOR + stageId * 4, buffer);
            }
            return ret;
        }

        /// <summary>
        /// Replaces rgbs with R, G, B of each configured stage, in stage order.
        /// </summary>
        public bool GetDPIStageColors(ref List<byte> rgbs)
        {
            bool ret = GetRegister(ADDR_STAGE_COUNT, out byte count);
            if (ret)
            {
                rgbs.Clear();
                if (count > 0)
                {
                    ret = GetBuffer(ADDR_STAGE_COLOR, ADDR_STAGE_COLOR + count * 4 - 1, out byte[] buffer);
                    if (ret)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            rgbs.Add(buffer[i * 4]);
                            rgbs.Add(buffer[i * 4 + 1]);
                            rgbs.Add(buffer[i * 4 + 2]);
                        }
                    }
                }
            }
            return ret;
        }

        public bool SetRecordMouseLifted(bool open)
        {
            return SetRegister(ADDR_RECORD, (byte)(open ? 1 : 0));
        }

        public bool GetRecordMouseCount(ref int count)
        {
            bool ret = CheckActive();
            if (ret)
            {
                byte[] buf = new byte[REPORT_SIZE];
                buf[0] = 0x08;
                buf[1] = CMD_GET_RECORD_COUNT;
                buf[REPORT_SIZE - 1] = CheckSum(buf);
                ret = CmdProcess(ref buf, REPORT_SIZE, 0);
                if (ret)
                {
                    count = (buf[6] << 8) | buf[7];
                }
            }
            return ret;
        }

        /// <summary>
        /// type 1 is X, 2 is Y. Example: 1.5 is stored as 15.
        /// </summary>
        public bool SetXYSensitivity(int type, float value)
        {
            return SetRegister(ADDR_SENSITIVITY + (type - 1) * 2, (byte)System.Math.Round(value * 10));
        }

        /// <summary>
        /// value is { X, Y } on success, null otherwise.
        /// </summary>
        public bool GetXYSensitivity(out float[] value)
        {
            value = null;
            bool ret = CheckActive();
            if (ret)
            {
                ret = GetBuffer(ADDR_SENSITIVITY, ADDR_SENSITIVITY + 3, out byte[] buffer);
                if (ret)
                {
                    value = new float[] { buffer[0] / 10f, buffer[2] / 10f };
                }
            }
            return ret;
        }

        public bool SetAngleAdjustment(bool open)
        {
            return SetRegister(ADDR_ANGLE_ADJUSTMENT, (byte)(open ? 1 : 0));
        }

        public bool GetAngleAdjustment(out bool open)
        {
            bool ret = GetRegister(ADDR_ANGLE_ADJUSTMENT, out byte value);
            open = value != 0;
            return ret;
        }

        public bool SetAngle(byte index)
        {
            return SetRegister(ADDR_ANGLE, index);
        }

        public bool GetAngle(out byte index)
        {
            return GetRegister(ADDR_ANGLE, out index);
        }

        /// <summary>
        /// With separate X/Y, stageList holds X, Y pairs and each stage gets both codes; otherwise
        /// the Qf form, one value per stage.
        /// </summary>
        public bool SetSensorDpiConfig(byte profileId, byte sensorId, byte activeStage, List<int> stageList, Dictionary<int, int> dpiDict, bool isSeparateXY)
        {
            if (!isSeparateXY)
            {
                return SetSensorDpiConfig(profileId, sensorId, activeStage, stageList, dpiDict);
            }
            // Stage count and active stage, as Qf writes them.
            bool ret = SetDpiActive(profileId, sensorId, activeStage, stageList);
            for (int i = 0; ret && i < stageList.Count / 2; i++)
            {
                ret = SetStageDpiValue(profileId, sensorId, (byte)(i + 1), stageList[i * 2], stageList[i * 2 + 1], dpiDict);
            }
            return ret;
        }

        /// <summary>
        /// activeStage is one-based. The two codes share one high byte, so X and Y must lie in
        /// the same code range (both up to 4000 or both above); otherwise nothing is written and
        /// false is returned.
        /// </summary>
        public bool SetStageDpiValue(byte profileId, byte sensorId, byte activeStage, int dpiValueX, int dpiValueY, Dictionary<int, int> dpiDict)
        {
            int codeX = dpiDict.FirstOrDefault(item => item.Value == dpiValueX).Key;
            int codeY = dpiDict.FirstOrDefault(item => item.Value == dpiValueY).Key;
            if ((codeX >> 8) != (codeY >> 8))
                return false;
            byte[] buffer = new byte[4];
            buffer[0] = (byte)(codeX & 0xFF);
            buffer[1] = (byte)(codeY & 0xFF);
            buffer[2] = (byte)((codeX >> 8) & 0xFF);
            buffer[3] = CheckSum(buffer, 0, 4);
            return SetBuffer(ADDR_STAGE_DPI + (activeStage - 1) * 4, buffer);
        }
    }
}
