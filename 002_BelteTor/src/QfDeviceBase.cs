/*
 * Drives a family of USB HID devices through a QfUsbHidDevice handle. Construction binds that
 * handle, subscribes to device reports unless the device is wireless, and reads the firmware
 * version. Profile loading merges profiles stored on disk under a per-device folder with what the
 * device reports, and key bindings are translated both ways between the device's fixed byte
 * records and the function-id and parameter form used elsewhere. CreateDataDirectory must run
 * before any profile work, because it creates the Ini that GetProfilesQf and
 * ProfileSelectedChangedFunc use. ObscProfiles holds the working profiles and ObscProfileBackup
 * holds a clone of them. The device-memory profile hooks return false or nothing here, so without
 * an override GetProfilesQf fails whenever no disk profile matches.
 */
using ToolLibrary;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.IO;
using System.Windows.Forms;

namespace BelteTor
{
	public class QfDeviceBase : DeviceBase
	{
		/// <summary>
		/// Set only by Initialize from the constructor's deviceObject. It stays unset with the two
		/// constructors that take no deviceObject, and every device call below dereferences it.
		/// </summary>
		public UsbHidDevice.QfUsbHidDevice HidDevice;
		/// <summary>
		/// Offset subtracted from a BUTTON macro event's Keycode to get a bit index, so Keycode 258
		/// becomes bit 2, mask 0x04.
		/// </summary>
		protected const int MAX_REGION = 256;

		public delegate void QfDeviceNotification(DeviceBase device, byte[] data);

		/// <summary>
		/// Receives unchanged every raw report whose first two bytes are 0x09 and 0x0a, with this
		/// device as sender.
		/// </summary>
		public QfDeviceNotification DeviceNotificationAction;

		public QfDeviceBase()
		{
			FwType = FirmwareType.Qf;
		}

		public QfDeviceBase(ushort vid, ushort pid)
			: base(vid, pid)
		{
			FwType = FirmwareType.Qf;
		}

		/// <summary>
		/// Unlike the other two constructors, this one sets FwType through Initialize, which also
		/// starts the report listener and reads the firmware version.
		/// </summary>
		public QfDeviceBase(ushort vid, ushort pid, object deviceObject)
			: base(vid, pid, deviceObject)
		{
			Initialize(deviceObject);
		}

		public virtual byte Cid { get; }

		public virtual byte Mid { get; }

		public virtual byte QfDevType { get; }

		/// <summary>
		/// Only one on-device profile slot, so GetProfilesQf guarantees a disk profile for index 0
		/// alone.
		/// </summary>
		public override uint MAX_MEMORY_PROFILE
		{
			get { return 1; }
		}

		public override string FwUpdateTool
		{
			get
			{
				return "LANBERIO_Device_FirmwareUpdater_Qf.exe";
			}
		}

		/// <summary>
		/// Requires deviceObject to be a QfUsbHidDevice, because a failed cast gives null and the
		/// next line dereferences it. SerialNumber is VID and PID as two four-digit upper-case hex
		/// fields; for example, VID 0x1234 and PID 0x00AB give "123400AB".
		/// </summary>
		void Initialize(object deviceObject)
		{
			FwType = FirmwareType.Qf;
			HidDevice = deviceObject as UsbHidDevice.QfUsbHidDevice;
			SerialNumber = $"{HidDevice.Vid:X4}{HidDevice.Pid:X4}";

			// Only the first two bytes are used, as a big-endian version; for example, {0x01,
			// 0x23} gives FwVersion 0x0123.
			var ver = new byte[128];
			// 若设备子类为dongle
			if (this is IDongle)
			{
				// The dongle test comes first, so a device that is both IDongle and IWireless
				// still registers the listener; only a wireless non-dongle is skipped.
				HidDevice.InitHidUsbController(DeviceNotificationFunc);
			}
			//当设备子类是无线设备时，不开启监听
			else if (this is IWireless) { }
			else
			{
				HidDevice.InitHidUsbController(DeviceNotificationFunc);
			}
			// 获得固件版本
			if (GetFirmwareVer(ref ver))
			{
				FwVersion = (ver[0] << 8) | ver[1];
			}
			ProductInfo = HidDevice.ProductName;
		}
		/// <summary>
		/// qf设备监测函数
		/// </summary>
		/// <param name="data">设备上报的数据</param>
		void DeviceNotificationFunc(byte[] data)
        {
			// Reports starting 0x09, 0x03 are read up to index 6, so they are assumed to be at
			// least 7 bytes long.
			if (data[0] == 0x09)
            {
				if(data[1] == 0x03)
                {
					// When byte 6 is 0, a QfDongle with a subscriber gets one call per
					// ConnectParameter whose Status is 1, passing the Vid, that entry's Pid and
					// false; other device types ignore the report.
					if(data[6]== 0)
                    {
						var dongle = this as QfDongle;
						if (dongle != null && dongle.WirelessDeviceChangedNotifycation != null)
						{
							foreach (ConnectParameter param in dongle.ConnectParam)
							{
								if (param.Status == 1)
								{
									dongle.WirelessDeviceChangedNotifycation(Vid, (ushort)param.Pid, false);
								}
							}
						}
					}
				}
				else if (data[1] == 0x0a)
                {
					DeviceNotificationAction?.Invoke(this, data);
                }
            }
        }
		#region general

		public virtual bool GetFirmwareVer(ref byte[] ver)
		{
			return HidDevice.GetFirmwareVer(ref ver);
		}

		#endregion general

		#region instance method

		/// <summary>
		/// A null HidDevice makes this a no-op, and wireless devices leave the handle open.
		/// </summary>
		public override void CloseDevice()
		{
			if (HidDevice != null)
			{
				//dongle在 由其自行处理
				if (!IsWirelessDevice)
					HidDevice.CloseDeviceHandle();
			}
		}
		/// <summary>
		/// SetPcDriverState sends through HidDevice, so CloseDevice has to come after it; unsaved
		/// profile changes are written before the driver state is reset.
		/// </summary>
		public override void Free()
		{
			// 保存若变更的配置文件
			SaveProfiles();
			// 还原PC软件驱动   
			SetPcDriverState(false);
			CloseDevice();
		}

		public bool SetPcDriverState(bool isOn, bool check = true)
		{
			return HidDevice.SetPcDriverState(isOn, check);
		}

		#region methods for file

		/// <summary>
		/// Creates the folders homeDirectiory\SN\Profile and homeDirectiory\Macro, with the Macro
		/// folder shared by every device, and points config.dat at homeDirectiory\SN. A null or
		/// empty SerialNumber is first rebuilt from Vid and Pid in the same format Initialize uses.
		/// Returns true whenever it completes, and directory errors surface as exceptions.
		/// </summary>
		public override bool CreateDataDirectory(string homeDirectiory)
		{
			string sn;
			if (SerialNumber != null && SerialNumber.CompareTo("") != 0)
			{
				sn = $"{SerialNumber}";
			}
			else
			{
				SerialNumber = $"{Vid:X4}{Pid:X4}";
				sn = $"{SerialNumber}";
			}

			dataDirectory = string.Format("{0}\\{1}", homeDirectiory, sn);
			if (!Directory.Exists(dataDirectory))
			{
				Directory.CreateDirectory(dataDirectory);
			}

			// 配置文件路径初始化
			profileDirectory = string.Format("{0}\\Profile", dataDirectory);
			if (!Directory.Exists(profileDirectory))
			{
				Directory.CreateDirectory(profileDirectory);
			}

			// 宏目录
			macroDirectory = $"{homeDirectiory}\\Macro";
			if (!Directory.Exists(macroDirectory))
			{
				Directory.CreateDirectory(macroDirectory);
			}

			// 配置文件路径初始化
			configFilePath = $"{dataDirectory}\\config.dat";
			// GetProfilesQf reads this Ini and ProfileSelectedChangedFunc writes it, so both
			// depend on this method having run.
			Ini = new IniOperator(configFilePath);
			return true;
		}

		/// <summary>
		/// Hook for writing a profile into device memory; this class never writes and reports
		/// false.
		/// </summary>
		public virtual bool SaveMemorryProfileFunction(ProfileBase Param)
		{
			return false;
		}

		/// <summary>
		/// Acts only when sel_profile_id indexes ObscProfileBackup. Device memory is rewritten only
		/// if it could be read and differs from the backup, but the backup goes to disk in every
		/// case. The result reflects only the memory read, so with the base GetMemorryProfile it is
		/// false even though the disk copy was saved.
		/// </summary>
		public override bool SaveProfiles()
		{
			var ret = true;
			if (ObscProfileBackup.Count > sel_profile_id)
			{
				ProfileBase memorryProfile;
				ret = GetMemorryProfile(sel_profile_id, out memorryProfile);
				if (ret && !memorryProfile.CompareProfileParam(ObscProfileBackup[sel_profile_id]))
				{
					SaveMemorryProfileFunction(ObscProfileBackup[sel_profile_id]);
				}
				BackupHarddiskProfile(sel_profile_id, ObscProfileBackup[sel_profile_id]);
			}
			return ret;
		}

		public override bool SaveMacros()
		{
			return true;
		}

		/// <summary>
		/// Packs a macro into a count byte, up to 70 five-byte action records and a trailing
		/// checksum. Only BUTTON, KEY_MAKE and KEY_BREAK events create records. Delay events fill
		/// the record before them, and wheel, cursor and unknown events are dropped. With no
		/// countable event, buf is null and count is 0.
		/// </summary>
		public virtual void StandarQfMacro(ObservableCollection<MacroData> macroDatas, out byte[] buf, out int count)
		{
			count = 0;
			foreach (var md in macroDatas)
			{
				switch ((EventIndex)md.EventId)
				{
					case EventIndex.BUTTON:
						count++;
						break;
					case EventIndex.KEY_MAKE:
						count++;
						break;
					case EventIndex.KEY_BREAK:
						count++;
						break;
					default:
						break;
				}
			}
			//大于70条 或 没有的情况
			if (count == 0)
			{
				buf = null;
				return;
			}
			if (count > 70) { count = 70; }//动作最大数
			// Length is count*5+2; for example, count 2 gives 12 bytes, with records at 1..5 and
			// 6..10 and the checksum at 11. Within a record, offset 0 is the action type, 1 is the
			// key, 2 stays zero, and 3..4 hold the following delay.
			buf = new byte[count * 5 + 2];
			//有几条动作
			buf[0] = (byte)count;
			int actCount = 0;
            foreach (MacroData md in macroDatas)
            {
                // Stopping at the 70-record cap keeps writes inside buf. Events after the cap,
                // delays included, are ignored.
                if (actCount >= 70) { break; }
                switch (((EventIndex)md.EventId))
                {
                    case EventIndex.BUTTON:
                        {
                            // The button is stored as a single bit: Keycode minus MAX_REGION is
                            // the bit index, so 256 gives 0x01 and 259 gives 0x08.
                            buf[actCount * 5 + 1] = (byte)((md.KeyState == 0) ? 0x44 : 0x84);
                            buf[actCount * 5 + 2] = (byte)Math.Pow(2, (md.Keycode - MAX_REGION));
                            ++actCount;
                            break;
                        }
                    case EventIndex.KEY_MAKE:
                        {
                            // Key press and release use types 0x81 and 0x41, the same pair
                            // TogranButtonToQf produces for ordinary keys in combo records.
                            buf[actCount * 5 + 1] = 0x81;
                            buf[actCount * 5 + 2] = (byte)md.Keycode;
                            ++actCount;
                            break;
                        }
                    case EventIndex.KEY_BREAK:
                        {
                            buf[actCount * 5 + 1] = 0x41;
                            buf[actCount * 5 + 2] = (byte)md.Keycode;
                            ++actCount;
                            break;
                        }

                    case EventIndex.DELAY_1:
                        {
                            // A delay attaches to the latest record, so a delay before any action
                            // is dropped. DELAY_1 writes only the low byte and leaves any high
                            // byte from an earlier delay.
                            if (actCount > 0)
                                buf[(actCount - 1) * 5 + 5] = (byte)md.DelayValue;
                            break;
                        }
                    case EventIndex.DELAY_2:
                        {
                            if (actCount > 0)
                            {
                                // Big-endian 16-bit delay: 300 becomes 0x01 at offset 3 and 0x2C
                                // at offset 4.
                                buf[(actCount - 1) * 5 + 4] = (byte)((int)md.DelayValue >> 8);
                                buf[(actCount - 1) * 5 + 5] = (byte)(md.DelayValue);
                            }
                            break;
                        }
                    case EventIndex.DELAY_3:
                        {
                            if (actCount > 0)
                            {
                                buf[(actCount - 1) * 5 + 4] = 0xff;
                                buf[(actCount - 1) * 5 + 5] = 0xff;
                            }
                            break;
                        }
                    case EventIndex.WHEEL:
                        {
                            break;
                        }
                    case EventIndex.CURSOR:
                        {
                            //鼠标只有按键 不需要记录光标信号
                            break;
                        }
                    default:
                        break;
                }
            }
            // The checksum is computed over the whole buffer while its last byte is still zero.
            buf[count * 5 + 1] = UsbHidDevice.JmUsbHidDevice.CheckSum(buf);
        }

		/// <summary>
		/// Counts the same three event kinds as StandarQfMacro but without the 70 cap, so the
		/// result can exceed what StandarQfMacro writes.
		/// </summary>
		public static int GetValidActionCount(ObservableCollection<MacroData> macroDatas)
		{
			int ret = 0;
			foreach (var md in macroDatas)
			{
				switch ((EventIndex)md.EventId)
				{
					case EventIndex.BUTTON:
						ret++;
						break;
					case EventIndex.KEY_MAKE:
						ret++;
						break;
					case EventIndex.KEY_BREAK:
						ret++;
						break;
					default:
						break;
				}
			}
			return ret;
		}
		#endregion

		#region methods for profile

		/// <summary>
		/// Reapplies the non-button settings of the first profile whose ProfileId matches, a no-op
		/// in this class. Returns true even when nothing matches.
		/// </summary>
		public override bool ResetProfile(byte profileId)
		{
			foreach (var profile in ObscProfiles)
			{
				if (profile.ProfileId == profileId)
				{
					SetParamWithoutKeyButton(profile);
					break;
				}
			}
			return true;
		}

		public override bool NoticeResetProfile(byte profileId)
		{
			return true;
		}

		#endregion

		public override bool GetHardWare()
		{
			return false;
		}

		public override bool CopyHardWare(DeviceBase device)
		{
			return GetHardWare();
		}
		#endregion instance method
		#region methods for key

		/// <summary>
		/// 修正键位id，将qf固件的键位传递值转换为正确id
		/// </summary>
		/// <param name="keyId">键位id</param>
		/// <returns>修正后的键位id</returns>
		protected virtual int CorrectKeyId(int keyId)
		{
			// Identity here. TogranButtonToQf uses the result as the reported key id and, minus
			// one, as the macro index.
			return keyId;
		}

		#region static for key
		/// <summary>
		/// 从qf格式转换为togran格式
		/// </summary>
		/// <param name="keyId"></param>
		/// <param name="paramData"></param>
		/// <param name="keyData"></param>
		/// <param name="macroData"></param>
		/// <param name="functionId"></param>
		/// <param name="param"></param>
		public void QfButtonToTogran(int keyId,
			byte[] paramData, byte[] keyData, byte[] macroData,
			out byte functionId, out byte[] param)
		{
			// Each key has a 4-byte record starting at 0x60, with keyId counted from 1, so key 1
			// is at 0x60 and key 3 at 0x68. Byte 0 picks the case below and bytes 1..2 carry its
			// values.
			int pos = 0x60 + (keyId - 1) * 4;
			// A record type not matched below, and type 0x07, keep functionId 1 with five zero
			// parameter bytes.
			functionId = 1;
			param = new byte[5];
			switch (paramData[pos])
			{
				case 0x00:      //同按键值0x00禁用
					functionId = 0x00;
					break;

				case 0x01:			// 同0x01，标准按键
									//qf里面按键值2对应togran keymap上是1，按键值1对应keymap上是2
					if (keyId == 5) { param[0] = 0x05; }
					else if (keyId == 4) { param[0] = 0x04; }
					else
						param[0] = (byte)((Math.Log(paramData[pos + 1], 2)) + 1);
					// In the standard-button case, the bit mask becomes a 1-based button number,
					// log2(mask)+1, so 0x04 gives 3; this reverses TogranButtonToQf's 2^(n-1).
					// Keys 4 and 5 get fixed numbers instead.
					functionId = 0x01;
					break;

				case 0x02:      //滚轮轴向
					// Axis values 1, 2 and 3 map to 0x13, 0x10 and 0x11, the reverse of
					// TogranButtonToQf's branches for those ids. Any other value leaves functionId
					// 1.
					functionId = paramData[pos + 1] == 0x01 ? (byte)0x13
								 : paramData[pos + 1] == 0x02 ? (byte)0x10
								 : paramData[pos + 1] == 0x03 ? (byte)0x11
								 : functionId;
					break;
				case 0x03:      //滚动速度
					{
						functionId = 0x22;
						// 0x02 becomes 0x01 and anything else becomes 0xFF. TogranButtonToQf maps
						// 0xFF back to 0x01 and everything else to 0x02, so both device values
						// round-trip.
						param[0] = paramData[pos + 1] == 0x02 ? (byte)0x01 : (byte)0xff;
					}
					break;


				case 0x04:      //滚轮数
					{
						param[0] = 0x01;
						// A second byte of 0x02 matches the fixed record that TogranButtonToQf
						// writes for 0x02. Otherwise the count goes to param[2] and byte 2 to
						// param[4], the positions its 0x03 branch reads back.
						if (paramData[pos + 2] == 0x02)
						{
							functionId = 0x02;
						}
						else
						{
							functionId = 0x03;
							param[2] = paramData[pos + 1];
							param[4] = paramData[pos + 2];
						}
					}
					break;

				case 0x05:		// 组合键
					{
						// keyData holds 32 bytes per key. Its first byte is twice the number of
						// 3-byte entries that follow: 0x02, 0x04 or 0x06 for one to three entries,
						// each starting with a type byte and then a code. Any other length leaves
						// functionId 1.
						int keyPos = (keyId - 1) * 32;
						if (keyData[keyPos] == 0x02)
						{// 键盘            
							if (keyData[keyPos + 1] == 0x80)
							{// ctrl shift alt win
								functionId = 0x06;
								param[0] = keyData[keyPos + 2];
							}
							else if (keyData[keyPos + 1] == 0x81)
							{// 普通键
								functionId = 0x06;
								param[1] = keyData[keyPos + 2];
							}
							else if (keyData[keyPos + 1] == 0x82)
							{// 多媒体键
								// Only a single-entry record can give a multimedia key: the code
								// goes to param[1] and the byte after it to param[0].
								functionId = 0x08;
								param[0] = keyData[keyPos + 3];
								param[1] = keyData[keyPos + 2];
							}
						}
						else if (keyData[keyPos] == 0x04)
						{// 组合键2个
							functionId = 0x06;
							// Modifier entries are ORed into param[0], so entries 0x01 and 0x04
							// give 0x05. Ordinary keys fill param[1] and then param[2], and other
							// entry types, 0x82 included, are skipped.
							for (int i = 0; i < 2; i++)
							{
								if (keyData[keyPos + i * 3 + 1] == 0x80)
								{// ctrl shift alt win
									param[0] |= keyData[keyPos + i * 3 + 2];
								}
								else if (keyData[keyPos + i * 3 + 1] == 0x81)
								{// 普通键
									functionId = 0x06;
									if (param[1] == 0)
									{
										param[1] = keyData[keyPos + i * 3 + 2];
									}
									else
									{
										param[2] = keyData[keyPos + i * 3 + 2];
									}
								}
							}
						}
						else if (keyData[keyPos] == 0x06)
						{// 组合键3个
							functionId = 0x06;
							// Same merge for three entries, with a third ordinary key in param[3].
							for (int i = 0; i < 3; i++)
							{
								if (keyData[keyPos + i * 3 + 1] == 0x80)
								{// ctrl shift alt win
									param[0] |= keyData[keyPos + i * 3 + 2];
								}
								else if (keyData[keyPos + i * 3 + 1] == 0x81)
								{// 普通键
									functionId = 0x06;
									if (param[1] == 0)
									{
										param[1] = keyData[keyPos + i * 3 + 2];
									}
									else if (param[2] == 0)
									{
										param[2] = keyData[keyPos + i * 3 + 2];
									}
									else
									{
										param[3] = keyData[keyPos + i * 3 + 2];
									}
								}
							}
						}
					}
					break;

				case 0x06:      // 宏
					// 0xFF keeps the default functionId 1.
					if (paramData[pos + 1] == 0xff) break;
					if (paramData[pos + 1] == 0xfe)//宏循环
					{
						functionId = 0x0d;
					}
					else if (paramData[pos + 1] == 0xfd)//单次宏
					{
						functionId = 0x0e;
					}
					else //区域宏
					{
						functionId = 0x0c;
						param[2] = paramData[pos + 2];
					}
					break;

				case 0x08:
					functionId = 0x1e;
					break;

				case 0x09:
					functionId = 0x1b;
					break;

				case 0x0a:
					functionId = 0x16;
					// Step n becomes 100 + (n-1)*50, so n = 3 gives 200 (0x00C8). It is written
					// big-endian into param[0..1] and again into param[2..3].
					int time = 100 + (paramData[pos + 1] - 1) * 50;
					param[0] = (byte)((time >> 8) & 0xff);
					param[1] = (byte)(time & 0xff);
					param[2] = (byte)((time >> 8) & 0xff);
					param[3] = (byte)(time & 0xff);
					break;

				case 0x0b:
					{
						functionId = 0x04;
						// 0x02 becomes 0xFF and anything else 0x01, the inverse of
						// TogranButtonToQf's 0x04 branch.
						param[0] = (byte)((paramData[pos + 1] == 0x02) ? 0xff : 0x01);
						break;
					}
				case 0x07:
					break;
			}
		}


		/// <summary>
		/// 将togran格式数据转换为qf格式
		/// </summary>
		/// <param name="functionId"></param>
		/// <param name="data"></param>
		/// <param name="paramData"></param>
		/// <param name="keyData"></param>
		protected bool TogranButtonToQf(byte functionId, byte[] data, int keyId,
			out byte[] paramData, out byte[] keyData,
			out int newKeyId)
		{
			// paramData is always a new record of three value bytes and a checksum. keyData stays
			// null unless a combo or a listed multimedia code needs a key record.
			paramData = new byte[4];
			keyData = null;
			// Keys 10 and 11 get no record, so the call returns false with newKeyId -1.
			if (keyId == 11 || keyId == 10)
			{
				newKeyId = -1;
				return false;
			}
			newKeyId = CorrectKeyId(keyId);
			// 0x00, 0x07 and every id not listed below leave bytes 0..2 zero, which
			// QfButtonToTogran reads back as disabled.
			if (functionId == 0x0)
			{
				//禁用
			}
			else if (functionId == 0x01)
			{
				//标准按键
				paramData[0] = 0x01;
				// Button number n becomes bit n-1, so 3 gives 0x04; a data[0] of 0 gives 0.5,
				// which truncates to 0.
				paramData[1] = (byte)Math.Pow(2, data[0] - 1);
			}
			else if (functionId == 0x02)
			{
				//上滚轮
				paramData[0] = 0x04;
				paramData[1] = 0x0a;
				paramData[2] = 0x02;
			}
			else if (functionId == 0x03)
			{
				//过轮数
				if (data[0] == 1)
				{
					paramData[0] = 0x04;
					// The big-endian count is clamped to one byte, so 0x0105 (261) is stored as
					// 0xFF. Other data[0] values leave the record zeroed, and IsUnstorability
					// rejects them too.
					int value = (data[1] << 8) | (data[2]);
					paramData[1] = (byte)(value > 0xff ? 0xff : value);
					paramData[2] = data[4];
				}
			}
			else if (functionId == 0x04)
			{
				// fire last button
				paramData[0] = 0x0b;
				paramData[1] = (byte)(data[0] == 0xff ? 0x02 : 0x01);
			}

			else if (functionId == 0x06)
			{
				//组合键
				int index = 0;
				// Entry types go in data1 and codes in key1. Both nibbles of data[0] yield codes
				// 0x01, 0x02, 0x04 and 0x08, so bits 0x01 and 0x10 each add an entry with code
				// 0x01.
				byte[] data1 = new byte[10];
				byte[] key1 = new byte[10];
				if (data[0] != 0)
				{//控制键
					if ((data[0] & 0x01) == 0x01)
					{
						key1[index] = 0x01;
						data1[index] = 0x80;
						++index;
					}
					if ((data[0] & 0x02) == 0x02)
					{
						key1[index] = 0x02;
						data1[index] = 0x80;
						++index;
					}
					if ((data[0] & 0x04) == 0x04)
					{
						key1[index] = 0x04;
						data1[index] = 0x80;
						++index;
					}
					if ((data[0] & 0x08) == 0x08)
					{
						key1[index] = 0x08;
						data1[index] = 0x80;
						++index;
					}

					if ((data[0] & 0x10) == 0x10)
					{
						key1[index] = 0x01;
						data1[index] = 0x80;
						++index;
					}
					if ((data[0] & 0x20) == 0x20)
					{
						key1[index] = 0x02;
						data1[index] = 0x80;
						++index;
					}
					if ((data[0] & 0x40) == 0x40)
					{
						key1[index] = 0x04;
						data1[index] = 0x80;
						++index;
					}
					if ((data[0] & 0x80) == 0x80)
					{
						key1[index] = 0x08;
						data1[index] = 0x80;
						++index;
					}
				}
				if (data[1] != 0)
				{//普通按键
					key1[index] = data[1];
					data1[index] = 0x81;//第一个普通按键
					++index;
				}
				if (data[2] != 0)
				{
					key1[index] = data[2];
					data1[index] = 0x81;
					++index;
				}

				if (index > 3)
				{// the three entries can't hold every key: the modifiers share one entry as their
				 // bits, the way QfButtonToTogran ORs the entries back
					int keys = (data[1] != 0 ? 1 : 0) + (data[2] != 0 ? 1 : 0);
					// For example, data[0] = 0x0F and data[1] = 0x04 give index 5. The key entry
					// moves to slot 1, slot 0 becomes code 0x0F with its 0x80 type, and index
					// becomes 2.
					Array.Copy(key1, index - keys, key1, 1, keys);
					Array.Copy(data1, index - keys, data1, 1, keys);
					key1[0] = (byte)((data[0] | (data[0] >> 4)) & 0x0F);
					index = 1 + keys;
				}
				if (index > 0)
				{// 有
					paramData[0] = 0x05;
					// Byte 0 is 2*index, press entries fill from byte 1, release entries mirror
					// them in reverse order from the end, and the last byte is the checksum. With
					// three entries, nLen is 20: presses are at 1..9, releases at 16..18, 13..15
					// and 10..12, and the checksum at 19; the third byte of each entry stays zero.
					int nLen = index * 6 + 2;
					keyData = new byte[nLen];
					keyData[0] = (byte)(2 * index);
					for (int i = 0; i < index; i++)
					{
						// A zero code or type ends the entries early and leaves the rest of the
						// record zero.
						if (key1[i] == 0 || data1[i] == 0) break;
						keyData[i * 3 + 1] = data1[i];
						keyData[i * 3 + 2] = key1[i];
						// The release type keeps the press type's low nibble and adds 0x40, so
						// 0x80 becomes 0x40 and 0x81 becomes 0x41.
						keyData[nLen - ((i + 1) * 3) - 1] = (byte)((data1[i] & 0x0f) | 0x40);
						keyData[nLen - ((i + 1) * 3)] = key1[i];
					}
					keyData[nLen - 1] = UsbHidDevice.JmUsbHidDevice.CheckSum(keyData);
				}
			}
			else if (functionId == 0x07)
			{
				//标准宏
			}
			else if (functionId == 0x08)
			{
				//多媒体
				paramData[0] = 0x05;
				// Each recognised code maps to a fixed 8-byte key record, matched on data[1] and,
				// for some codes, also on data[0]. An unmatched code leaves keyData null while
				// byte 0 still says 0x05, so code that writes keyData must allow for null.
				if (data[0] == 0x01 && data[1] == 0x83)
				{//音量减少
					keyData = new byte[] { 0x02, 0x82, 0x83, 0x01, 0x42, 0x83, 0x01, 0x87 };
				}
				else if (data[1] == 0xe2)
				{//静音
					keyData = new byte[] { 0x02, 0x82, 0xe2, 00, 0x42, 0xe2, 00, 0xcb };
				}
				else if (data[1] == 0xe9)
				{//音量增加
					keyData = new byte[] { 0x02, 0x82, 0xe9, 00, 0x42, 0xe9, 00, 0xbd };
				}
				else if (data[1] == 0xea)
				{//音量减少
					keyData = new byte[] { 0x02, 0x82, 0xea, 00, 0x42, 0xea, 00, 0xbb };
				}
				else if (data[1] == 0xcd)
				{//播放 暂停
					keyData = new byte[] { 0x02, 0x82, 0xcd, 00, 0x42, 0xcd, 00, 0xf5 };
				}
				else if (data[1] == 0xb7)
				{//停止
					keyData = new byte[] { 0x02, 0x82, 0xb7, 00, 0x42, 0xb7, 00, 0x21 };
				}
				else if (data[1] == 0xb5)
				{//上一首
					keyData = new byte[] { 0x02, 0x82, 0xb5, 00, 0x42, 0xb5, 00, 0x25 };
				}
				else if (data[1] == 0xb6)
				{//下一首
					keyData = new byte[] { 0x02, 0x82, 0xb6, 00, 0x42, 0xb6, 00, 0x23 };
				}
				else if (data[0] == 0x01 && data[1] == 0x8a)
				{//计算机
					keyData = new byte[] { 0x02, 0x82, 0x8a, 0x01, 0x42, 0x8a, 0x01, 0x79 };
				}
				else if (data[0] == 0x01 && data[1] == 0x92)
				{//浏览器
					keyData = new byte[] { 0x02, 0x82, 0x92, 0x01, 0x42, 0x92, 0x01, 0x69 };
				}
				else if (data[0] == 0x01 && data[1] == 0x94)
				{//主页
					keyData = new byte[] { 0x02, 0x82, 0x94, 0x01, 0x42, 0x94, 0x01, 0x65 };
				}
				else if (data[0] == 0x02 && data[1] == 0x23)
				{//后退
					keyData = new byte[] { 0x02, 0x82, 0x23, 0x02, 0x42, 0x23, 0x02, 0x45 };
				}
				else if (data[0] == 0x02 && data[1] == 0x21)
				{//搜索
					keyData = new byte[] { 0x02, 0x82, 0x21, 0x02, 0x42, 0x21, 0x02, 0x49 };
				}
				else if (data[0] == 0x02 && data[1] == 0x27)
				{//收藏夹
					keyData = new byte[] { 0x02, 0x82, 0x27, 0x02, 0x42, 0x27, 0x02, 0x3d };
				}
				else if (data[0] == 0x02 && data[1] == 0x2a)
				{//刷新
					keyData = new byte[] { 0x02, 0x82, 0x2a, 0x02, 0x42, 0x2a, 0x02, 0x37 };
				}
				else if (data[0] == 0x02 && data[1] == 0x26)
				{//带宽
					keyData = new byte[] { 0x02, 0x82, 0x26, 0x02, 0x42, 0x26, 0x02, 0x3f };
				}
				else if (data[0] == 0x02 && data[1] == 0x25)
				{//前进

					keyData = new byte[] { 0x02, 0x82, 0x25, 0x02, 0x42, 0x25, 0x02, 0x41 };
				}
			}
			else if (functionId == 0x0c)
			{//区域宏
				// Macro records store the key's 0-based index in byte 1. The big-endian delay in
				// data[1..2] is capped at 250, so 300 is stored as 250.
				paramData[0] = 0x6;
				paramData[1] = (byte)(newKeyId - 1);
				int delay = (data[1] << 8) + data[2];
				delay = delay > 250 ? 250 : delay;
				paramData[2] = (byte)delay;
			}
			else if (functionId == 0xd)
			{//宏循环
				paramData[0] = 0x6;
				paramData[1] = (byte)(newKeyId - 1);
				// Loop, single-shot and 0x0F macros differ only in byte 2: 0xFE, 0xFD and 0xFF.
				paramData[2] = 0xfe;
			}
			else if (functionId == 0xe)
			{//单次宏
				paramData[0] = 0x6;
				paramData[1] = (byte)(newKeyId - 1);
				paramData[2] = 0xfd;
			}
			else if (functionId == 0xf)
			{//鼠标停止宏
				paramData[0] = 0x6;
				paramData[1] = (byte)(newKeyId - 1);
				paramData[2] = 0xff;
			}
			else if (functionId == 0x10)
			{//上滚轮
				paramData[0] = 0x02;
				paramData[1] = 0x02;
			}
			else if (functionId == 0x11)
			{//下滚轮
				paramData[0] = 0x02;
				paramData[1] = 0x03;
			}
			else if (functionId == 0x13)
			{
				paramData[0] = 0x02;
				paramData[1] = 0x01;
			}
			else if (functionId == 0x1e)
			{//同dpi循环
				paramData[0] = 0x08; paramData[1] = 0x04;
			}
			else if (functionId == 0x22)
			{//滚轮速度
				paramData[0] = 0x03;
				paramData[1] = (byte)(data[0] == 0xff ? 0x01 : 0x02);
			}
			else if (functionId == 0x16)
			{//组合黏连延迟
				paramData[0] = 0x0a;
				int value = (data[0] << 8) + data[1];
				// Inverse of QfButtonToTogran's 0x0A case: 200 gives (200-100)/50+1 = 3, and
				// values between steps truncate, so 230 also gives 3.
				paramData[1] = (byte)((value - 100) / 50 + 1);
			}
			// Byte 3 is filled last, so bytes 0..2 are final when the checksum runs.
			paramData[3] = UsbHidDevice.JmUsbHidDevice.CheckSum(paramData, 0, 4);
			return true;
		}
		#endregion
		#endregion methods for key
		#region others
		/// <summary>
		/// Returns true when a binding cannot be stored on this device. Key 10 is storable only as
		/// 0x04 with data 0x01, and key 11 only as 0x04 with 0xFF; those keys never reach the
		/// function-id checks. For other keys, ids not listed below, 0x06 combos among them, are
		/// storable.
		/// </summary>
		public override bool IsUnstorability(KeyButtonUnit param, ProfileBase profile)
		{
			bool ret = false;
			if (param.KeyId == 10)
			{  //wpl
			   //滚轮向下
				 if (param.FunctionId != 0x04 || param.Data[0] != 0x01)
				 {
					 return true;
				 }
			}
			else if (param.KeyId == 11)
			{ //wpr
			  //滚轮向上
				if (param.FunctionId != 0x04 || param.Data[0] != 0xff)
				{
					return true;
				}
			}
			else if (param.FunctionId == 0x03)
			{//过轮数
				// A wheel count is storable only with data[0] of 1, the only case that
				// TogranButtonToQf encodes.
				if (param.Data[0] != 0x01)
					ret = true;
			}
			else if (param.FunctionId == 0x05) //组合键
			{
				ret = true;
			}
			else if (param.FunctionId == 0x06)
			{
				//组合键可存储
			}
			else if (param.FunctionId == 0x08)// 多媒体
			{
				//屏蔽鼠标不支持的多媒体键
				if (param.Data[0] == 0xFF)
				{
					// With data[0] 0xFF, multimedia codes 1, 2 and 3 are rejected.
					if (param.Data[1] == 01 || param.Data[1] == 02 || param.Data[1] == 03)
					{
						ret = true;
						return ret;
					}
				}
				if (param.Data[1] == 111 || param.Data[1] == 112)               //关闭功能和亮度键不支持
				{
					ret = true;
					return ret;
				}
			}
			else if (param.FunctionId == 0x07) //标准宏不支持
			{
				ret = true;
			}
			else if (param.FunctionId == 0x0a) //grid不支持
			{
				ret = true;
			}
			else if (param.FunctionId == 0x0b) //发射
			{
				ret = true;
			}
			else if (param.FunctionId >= 0x17 && param.FunctionId <= 0x1b)  //混击
			{
				ret = true;
			}
			else if (param.FunctionId == 0x1b || param.FunctionId == 0x1a)  //冲刺
			{
				ret = true;
			}
			else if (param.FunctionId == 0x1f || param.FunctionId == 0x20)  //xy轴向
			{
				ret = true;
			}
			else if (param.FunctionId == 0x60)  //多轴ue
			{
				ret = true;
			}
			else if (param.FunctionId == 0x19)  //用户自定义码
			{
				ret = true;
			}
			else if (param.FunctionId >= 0xd0)  //扩展功能
			{
				// Every id from 0xD0 upward is rejected.
				ret = true;
			}
			return ret;
		}
		/// <summary>
		/// Both overloads report success and change nothing, so in this class CheckMacroFunction's
		/// resets touch only the in-memory parameter.
		/// </summary>
		public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
		{
			return true;
		}
		public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
		{
			return true;
		}

		/// <summary>
		/// CheckMacroFunction runs before renumbering; it resets bindings to missing macros and
		/// clones the backup again. IDs are then rewritten as 0, 1, 2 in list order, and the info
		/// list is rebuilt.
		/// </summary>
		public override bool CopyProfiles(DeviceBase deviceSrc)
		{
			ObscProfiles = Clone(deviceSrc.ObscProfiles);
			ObscProfileBackup = Clone(_obscProfiles);
			CheckMacroFunction();
			int id = 0;
			ObservableCollection<ProfileInfomation> prInfos = new ObservableCollection<ProfileInfomation>();
			foreach (var profile in ObscProfiles)
			{
				profile.ID = id;
				var prInfo = new ProfileInfomation(id, profile.ProfileId, profile.Name);
				prInfos.Add(prInfo);
				id++;
			}
			ObscProfileInfo = prInfos;
			sel_profile_id = deviceSrc.sel_profile_id;
			return true;
		}

		/// <summary>
		/// GetProfilesQf runs on a background STA thread while this thread polls a flag with
		/// TimerEx.Delay(100) between checks. The caller waits until loading ends and then gets the
		/// thread's result.
		/// </summary>
		public override bool GetProfiles()
		{
			// 耗时较长，使用线程防止界面死亡
			bool ret = false;
			bool getting = true;
			var worker = new Thread(() =>
			{
				ret = GetProfilesQf();
				getting = false;
			});
			worker.IsBackground = true;
			worker.SetApartmentState(ApartmentState.STA);
			worker.Start();
			while (getting)
			{
				TimerEx.Delay(100);
			}
			return ret;
		}

		/// <summary>
		/// A negative selectedId is ignored. Without a previous selection, SetProfileActive is
		/// called with profileKeyId 0. In both cases sel_fn_layer is reset first and
		/// ProfileSelectedChanged is raised after the device work.
		/// </summary>
		protected override void ProfileSelectedChangedFunc(byte profileId, int selectedId, int oldSelId)
		{
			if (selectedId >= 0)
			{
				//界面功能层同步 为0 
				sel_fn_layer = 0;
				byte profileKeyId = 0;
				if (oldSelId >= 0)
				{
					Ini.SetValue("Profile", "ID", selectedId.ToString());                   // 记录选择的配置文件id
																							// 如果配置发生变化
					if (selectedId != oldSelId && ObscProfiles.Count > selectedId && ObscProfiles.Count > oldSelId)
					{
						// The old profile is written to device memory before the device switches
						// to profileId, and only when the selection changed and both indexes fall
						// within ObscProfiles.
						SaveMemorryProfileFunction(ObscProfiles[oldSelId]);                 // 进行保存
						HidDevice.SetProfileActive(profileId);                              // 修改激活的配置文件
					}
					profileKeyId = ObscProfiles[oldSelId].ProfileId;
				}
				else
				{
					SetProfileActive(profileId, profileKeyId);
				}
				// 配置文件id发生变化
				if (ProfileSelectedChanged != null)
				{
					ProfileSelectedChanged(profileId, selectedId, oldSelId);
				}
			}
		}

		/// <summary>
		/// Reads the disk profiles and the index saved under Profile/ID in Ini, defaulting to 0,
		/// and then the device's active profile key; if that read fails, the method returns false.
		/// A matching disk profile wins: the device is switched to its ProfileId when they differ,
		/// and its non-button settings are applied. Otherwise the profile is read from device
		/// memory and backed up to disk.
		/// </summary>
		public bool GetProfilesQf()
		{
			ObservableCollection<ProfileBase> harddiskProfiles;
			GetHardDiskProfile(out harddiskProfiles);

			// 查找当前激活配置id
			int profileId = Convert.ToInt32(Ini.GetValue("Profile", "ID", "0"));
			_sel_profile_id = profileId;
			byte profileKeyId = 0x01;
			bool ret = HidDevice.GetProfileActive(ref profileKeyId);
			if (!ret) return false;
			//根据存储再鼠标上的配置来取得配置文件
			ProfileBase currentSelectedProfile = null;
			foreach (var pf in harddiskProfiles)
			{
				if (pf.ID == profileId)
				{
					currentSelectedProfile = pf;
					break;
				}
			}
			if (currentSelectedProfile == null)
			{
				ret = GetMemorryProfile(profileId, profileKeyId, out currentSelectedProfile);
				if (ret)
				{
					BackupHarddiskProfile(profileId, currentSelectedProfile);
					harddiskProfiles.Add(currentSelectedProfile);
				}
			}
			else
			{
				//mouse是001，qf的mouse和dongle看首加1字段的内容表示profileid
				if (!(profileKeyId == 0x01 && currentSelectedProfile.ProfileId == 0x00))
				{
					if (profileKeyId != currentSelectedProfile.ProfileId)
					{//还需要读取配置激活在 遥控器上
						HidDevice.SetProfileActive(currentSelectedProfile.ProfileId);
					}
				}
				SetParamWithoutKeyButton(currentSelectedProfile);
			}
			if (!ret) return false;
			// Creates "Profile i" with ProfileId i+1 for each missing slot below
			// MAX_MEMORY_PROFILE. These go only to disk, which is why the list is reloaded from
			// disk next.
			for (int i = 0; i < MAX_MEMORY_PROFILE; i++)
			{//索引键不低于硬盘上的
				ProfileBase findProfile = null;
				foreach (var pf in harddiskProfiles)
				{
					if (pf.ID == i)
					{
						findProfile = pf;
						break;
					}
				}
				if (findProfile == null)
				{
					findProfile = CreateProfile(i, (byte)(i + 1), $"Profile {i}", true);
					BackupHarddiskProfile(i, findProfile);
				}
			}
			// The reload replaces _obscProfiles. The backup is cloned here and cloned again by
			// CheckMacroFunction after its resets, and IDs are then renumbered by position.
			GetHardDiskProfile(out _obscProfiles);
			ObscProfileBackup = Clone(ObscProfiles);
			CheckMacroFunction();

			// 组织配置文件展示信息
			ObservableCollection<ProfileInfomation> prInfos = new ObservableCollection<ProfileInfomation>();
			for (int i = 0; i < ObscProfiles.Count; ++i)
			{
				ObscProfiles[i].ID = i;
				var prInfo = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
				prInfos.Add(prInfo);
			}

			ObscProfileInfo = prInfos;
			return ret;
		}

		public virtual void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
		{
			memProfiles = new ObservableCollection<ProfileBase>();
		}

		/// <summary>
		/// Base hooks with no device-memory access. Without overrides, SaveProfiles returns false,
		/// and GetProfilesQf fails when no disk profile matches.
		/// </summary>
		public virtual bool GetMemorryProfile(int selId, out ProfileBase profile)
		{
			profile = null;
			return false;
		}

		public virtual bool GetMemorryProfile(int selId, byte curMemorryId, out ProfileBase profile)
		{
			profile = null;
			return false;
		}

		public virtual bool SetKeyButtonDefault(ProfileBase profile)
		{
			return false;
		}
		/// <summary>
		/// Applies everything but key bindings; used by ResetProfile and GetProfilesQf and empty
		/// here.
		/// </summary>
		public virtual void SetParamWithoutKeyButton(ProfileBase profile)
		{//单独分离参数设置，除开按键
		}
		#endregion
		// 处理宏相关的事情
		public override void CheckMacroFunction()
		{
			// 处理宏 为了使指向的是一个宏
			foreach (var profile in ObscProfiles)
			{
				// kId is the button's list position and indexes ProfileDefalut at the same
				// position, so the default lists must be at least as long as each profile's lists.
				int kId = 0;
				foreach (var param in profile.ButtonsParam)
				{
					// Ids 0x0C to 0x0F are macro bindings, and Data[0] must name a macro in
					// ObscMacroInfo that has items. A match renames the binding after the macro
					// and adds one to its Binding count. No match resets the button to its default
					// and pushes it to layer 0, or layer 1 for FnButtonsParam.
					if (param.FunctionId >= 0x0c && param.FunctionId <= 0x0f)
					{
						// 宏id要在列表中
						bool findMacro = false;
						foreach (var macro in ObscMacroInfo)
						{
							if (macro.TheId == param.Data[0] && macro.ItemCount > 0)
							{//宏id为0-199
								findMacro = true;
								param.Name = $"{macro.Name}";
								macro.Binding += 1;
								break;
							}
						}
						if (!findMacro)
						{
							// 宏随机值为0
							param.Copy(ProfileDefalut.ButtonsParam[kId]);
							SetKeyButtonFunction(param.ToKeyButtonParamBase(kId, this), profile, 0);
						}
					}
					kId++;
				}
				//层按键宏参数
				kId = 0;
				foreach (var param in profile.FnButtonsParam)
				{
					if (param.FunctionId >= 0x0c && param.FunctionId <= 0x0f)
					{
						// 宏id要在列表中
						bool findMacro = false;
						foreach (var macro in ObscMacroInfo)
						{
							if (macro.TheId == param.Data[0] && macro.ItemCount > 0)
							{//宏id为0-199
								findMacro = true;
								param.Name = $"{macro.Name}";
								macro.Binding += 1;
								break;
							}
						}
						if (!findMacro)
						{
							// 宏随机值为0
							param.Copy(ProfileDefalut.FnButtonsParam[kId]);
							SetKeyButtonFunction(param.ToKeyButtonParamBase(kId, this), profile, 1);
						}
					}
					kId++;
				}
			}
			// The backup is cloned after the resets, so a later restore from it keeps them.
			ObscProfileBackup = Clone(_obscProfiles);//要备份处理后的参数

		}

		#region standard function
		/// <summary>
		/// 改变器件工作模式
		/// </summary>
		/// <param name="mode">工作模式参数 </param>
		public override void SetDeviceMode(DeviceMode mode)
		{
		}

		/// <summary>
		/// 读取器件工作模式
		/// </summary>
		/// <param name="mode"></param>
		public override void GetDeviceMode(ref byte mode)
		{
		}



		#region set extended function custom key

		/// <summary>
		/// Copies ProfileDefalut's bindings into the selected profile wherever a button differs, on
		/// both layers, then runs the base reset. Only main-layer differences set the result, so a
		/// change confined to Fn buttons returns false.
		/// </summary>
		public override bool SetFunctionDefault()
		{
			bool changed = false;
			var currentButtons = ObscProfiles[sel_profile_id].ButtonsParam;
			var currentFnButtons = ObscProfiles[sel_profile_id].FnButtonsParam;
			int keyId = 0;
			foreach (var param in ProfileDefalut.ButtonsParam)
			{
				if (!param.Compare(currentButtons[keyId]))
				{
					changed = true;
					currentButtons[keyId].FunctionId = param.FunctionId;
					currentButtons[keyId].KeyId = param.KeyId;
					currentButtons[keyId].Context = $"{param.Context}";
					currentButtons[keyId].Name = $"{param.Name}";
					currentButtons[keyId].CopyParam(param.Data);
				}
				++keyId;
			}

			keyId = 0;
			foreach (var param in ProfileDefalut.FnButtonsParam)
			{
				if (!param.Compare(currentFnButtons[keyId]))
				{
					currentFnButtons[keyId].FunctionId = param.FunctionId;
					currentFnButtons[keyId].KeyId = param.KeyId;
					currentFnButtons[keyId].Context = $"{param.Context}";
					currentFnButtons[keyId].Name = $"{param.Name}";
					currentFnButtons[keyId].CopyParam(param.Data);
				}
				++keyId;
			}
			base.SetFunctionDefault();
			return changed;
		}

		/// <summary>
		/// The base class runs first; then the selected profile's buttons are restored from
		/// ObscProfileBackup where they differ. As in SetFunctionDefault, only main-layer
		/// differences set the result.
		/// </summary>
		public override bool SetFunctionBackup()
		{
			base.SetFunctionBackup();
			bool changed = false;
			int keyId = 0;
			var currentButtons = ObscProfiles[sel_profile_id].ButtonsParam;
			var currentFnButtons = ObscProfiles[sel_profile_id].FnButtonsParam;
			var backupButtons = ObscProfileBackup[sel_profile_id].ButtonsParam;
			var backupFnButtons = ObscProfileBackup[sel_profile_id].FnButtonsParam;
			foreach (var param in backupButtons)
			{
				if (!param.Compare(currentButtons[keyId]))
				{
					changed = true;
					currentButtons[keyId].FunctionId = param.FunctionId;
					currentButtons[keyId].KeyId = param.KeyId;
					currentButtons[keyId].Context = $"{param.Context}";
					currentButtons[keyId].Name = $"{param.Name}";
					currentButtons[keyId].CopyParam(param.Data);
				}
				++keyId;
			}
			keyId = 0;
			foreach (var param in backupFnButtons)
			{
				if (!param.Compare(currentFnButtons[keyId]))
				{
					currentFnButtons[keyId].FunctionId = param.FunctionId;
					currentFnButtons[keyId].KeyId = param.KeyId;
					currentFnButtons[keyId].Context = $"{param.Context}";
					currentFnButtons[keyId].Name = $"{param.Name}";
					currentFnButtons[keyId].CopyParam(param.Data);
				}
				++keyId;
			}

			return changed;
		}
		#endregion set extended function custom key

		#region set power function

		/// <summary>
		/// 设置电池的省电保护时间
		/// </summary>
		/// <param name="profileId">配置文件id</param>
		/// <param name="time2sleep">逾时进入沉睡状态的时间</param>
		/// <returns></returns>
		public virtual bool SetBatteryTimeToSleep(byte profileId, int time2sleep)
		{
			return HidDevice.SetBatteryTimeToSleep(profileId, time2sleep);
		}



		#endregion set power function
		public virtual byte LowLevel
		{
			get
			{
				return 20;
			}
		}

		#region set debug function
		public virtual bool SetLongDistanceMode(byte profileId, bool isOn)
		{
			return HidDevice.SetLongDistanceMode(profileId, isOn);
		}

		public virtual bool GetLongDistanceMode(byte profileId, ref bool isOn)
		{
			return HidDevice.GetLongDistanceMode(profileId, ref isOn);
		}
		#endregion set debug function

		public byte BatteryLevel { get; set; } // 电池电量等级
		public byte BatteryStatus { get; set; } // 电池电量状态

		#region support flag of extended function

		/// <summary> 是否支持狙击模式 </summary>
		public virtual bool IsSupportSnipe
		{
			get { return false; }
		}

		/// <summary> 是否支对应滚轮功能 </summary>
		public virtual bool IsSupportWheel
		{
			get { return true; }
		}
		#endregion
		#endregion standard function
	}
}
